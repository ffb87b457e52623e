/*
 * A Frame subclass whose empty constructor adds no behavior of its own.
 */
using Xamarin.Forms;
namespace ElraVo.Views
{
    public class InputViewContainer : Frame
    {
        public InputViewContainer()
        {
        }
    }
}

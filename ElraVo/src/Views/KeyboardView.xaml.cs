/*
 * A Grid subclass whose empty constructor adds no rows, columns or children.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace ElraVo.Views
{
    public class KeyboardView : Grid
    {
        public KeyboardView()
        {
        }
    }
}

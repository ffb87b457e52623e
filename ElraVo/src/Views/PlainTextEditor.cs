/*
 * Subclasses the Xamarin.Forms multi-line Editor and adds no behaviour of its own.
 */
namespace ElraVo.Views
{
    public class PlainTextEditor : Xamarin.Forms.Editor
    {
        public PlainTextEditor()
        {
        }
    }
}

/*
 * Subclasses the Xamarin.Forms single-line Entry and adds no behaviour of its own.
 */
namespace ElraVo.Views
{
    public class PlainTextInput : Xamarin.Forms.Entry
    {
        public PlainTextInput()
        {
        }
    }
}

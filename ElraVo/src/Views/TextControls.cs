/*
 * Declares two empty subclasses of Entry that behave like Entry but are separate types.
 */
using Xamarin.Forms;

namespace ElraVo.Views
{
    public class TextInputWithoutBorderOniOS : Entry
    {
        public TextInputWithoutBorderOniOS()
        {
        }
    }
    
    public class TextInputWithoutLineOnAndroid : Entry
    {
        public TextInputWithoutLineOnAndroid()
        {
        }
    }
}

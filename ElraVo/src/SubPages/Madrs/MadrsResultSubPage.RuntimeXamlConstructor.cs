/*
 * Gives the Madrs result subpage a parameterless constructor that builds its XAML components at
 * runtime, and declares two private boolean flags.
 */
using ElraVo.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.SubPages.Madrs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MadrsResultSubPage : BaseSubPage
    {

        bool skipToday;
        bool suicidalThoughts;

        public MadrsResultSubPage()
		{
			this.__InitComponentRuntime();
        }
    }
}

/*
 * A Label subclass whose appearance comes from its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using ElraVo.SubPages;

namespace ElraVo.Views.Cells.ProgramOverview
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProgramOverviewHeader : global::Xamarin.Forms.Label
	{
		public ProgramOverviewHeader ()
		{
			// Applies the XAML-declared settings; without this call the label keeps default Label
			// values.
			InitializeComponent ();
		}
	}
}

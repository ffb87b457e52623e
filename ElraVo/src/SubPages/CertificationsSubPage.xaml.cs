/*
 * Shows the certification labels behind a back button with the menu button hidden; BasicUdi gets
 * fixed text and FullUdi the result of AppUdi.GetFullUdi().
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ElraVo.Views;
using ElraVo.Utils;
using ElraVo.Localization;

namespace ElraVo.SubPages;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CertificationsSubPage : BaseSubPage
{
	public CertificationsSubPage()
	{
		InitializeComponent();

		Title = Lang.CertificationsPage_title;
		AllowNativeBackButton = true;
		ShowToolbarBackButton = true;
		ShowToolbarMenuButton = false;

		BasicUdi.Text = "731458FL-APPYU";
		FullUdi.Text = AppUdi.GetFullUdi();
	}
}

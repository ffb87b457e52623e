using ElraVo.Localization;
using Xamarin.Forms.Xaml;

namespace ElraVo.SubPages
{
    /// <summary>
    /// In-app browsing: the website in a web view inside the app, for users whose program allows
    /// browsing in the app rather than leaving it.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebViewSubPage : BaseSubPage
    {
        public WebViewSubPage()
        {
            InitializeComponent();

            Title = Lang.ProgramOverviewWebBrowsing_Title;
            ShowToolbarBackButton = true;
            ShowToolbarMenuButton = false;

            WebView.Source = Lang.WebsiteProductUrl;
        }
    }
}

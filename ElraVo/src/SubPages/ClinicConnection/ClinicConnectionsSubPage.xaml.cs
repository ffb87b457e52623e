/*
 * Builds a back-navigable sub page with a localized title and no menu button, and on every
 * appearance binds and initializes a new clinic connections view model.
 */
using ElraVo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.SubPages.ClinicConnection
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClinicConnectionsSubPage : BaseSubPage
    {
        public ClinicConnectionsSubPage()
        {
            InitializeComponent();
            Title = Localization.Lang.ClinicPage_Title;

            AllowNativeBackButton = true;
            ShowToolbarBackButton = true;
            ShowToolbarMenuButton = false;
        }


        public override void OnAppearing()
        {
            var viewModel = new ClinicConnectionsViewModel(App.AppManager.UserManager.PatientClinicConnectionsResponseCacher, ParentContainer);

            BindingContext = viewModel;

            // Init runs after the binding context is assigned, so the page is already bound to
            // this view model when it loads.
            viewModel.Init();
        }
    }
}

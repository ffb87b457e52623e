/*
 * Constructs the XAML-compiled sub-page: builds its markup elements, then loads its data template.
 */
using ElraVo.ViewModels;
using Xamarin.Forms;
using SubPage = ElraVo.SubPages.BaseSubPage;

namespace ElraVo.SubPages.Licensing;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class HeadsetAccountSubPage : SubPage
{
    public HeadsetAccountSubPage()
    {
        InitializeComponent();

        // Runs after InitializeComponent, so the page's XAML elements already exist here.
        LoadDataTemplate();
    }
}

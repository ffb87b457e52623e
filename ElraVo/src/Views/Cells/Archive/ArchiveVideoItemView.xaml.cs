/*
 * Code-behind for an archive video cell view; its constructor only loads the compiled XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ElraVo.SubPages;

namespace ElraVo.Views.Cells.Archive
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArchiveVideoItemView : ContentView
    {
        public ArchiveVideoItemView()
        {
            InitializeComponent();
        }
    }
}

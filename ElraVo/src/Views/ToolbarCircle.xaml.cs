/*
 * Frame subclass whose content and layout come from its build-time compiled XAML.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.Views {

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ToolbarCircle : Frame {

        public ToolbarCircle() {
            // Builds the XAML-declared children; without this call the frame renders empty.
            InitializeComponent();
        }

    }

}

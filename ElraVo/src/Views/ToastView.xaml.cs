/*
 * A rounded shadow frame built from compiled XAML, whose Text passes straight through to
 * TextLabel.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ToastView : RoundedShadowFrame
    {
        public string Text
        {
            get { return TextLabel.Text; }
            set { TextLabel.Text = value; }
        }

        public ToastView()
        {
            // Loads the XAML that assigns TextLabel, which Text relies on.
            InitializeComponent();
        }
    }
}

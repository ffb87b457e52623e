/*
 * Builds a Frame from compiled XAML. Its Title property passes straight through to the text of the
 * TitleLabel element.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsHeader : Frame
    {
        public SettingsHeader()
        {
            // Title must not be used before this runs, because this call creates TitleLabel from
            // the XAML.
            InitializeComponent();
        }
        public String Title
        {
            get
            {
                return TitleLabel.Text;
            }
            set
            {
                TitleLabel.Text = value;
            }
        }
    }
}

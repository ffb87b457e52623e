/*
 * ScrollView code-behind whose content comes from the paired XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.Views
{
    public partial class OnboardingItemView : ScrollView
    {
        public OnboardingItemView()
        {
            // Named XAML elements stay unset until this call runs.
            InitializeComponent();
        }
    }
}

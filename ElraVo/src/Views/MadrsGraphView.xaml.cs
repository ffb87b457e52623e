/*
 * Compiled XAML view that, when its binding context becomes a MadrsGraphViewModel, hands that same
 * view model to its Plot element.
 */
using ElraVo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MadrsGraphView : ContentView
    {
        public MadrsGraphView()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The `is` pattern fails for null and for other types, so Plot is assigned nothing in
            // those cases.
            if (BindingContext is MadrsGraphViewModel vm)
            {
                Plot.BindingContext = vm;
            }
        }
    }
}

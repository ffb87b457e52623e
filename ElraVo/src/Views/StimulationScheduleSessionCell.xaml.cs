/*
 * Shows a schedule session as a cell with a background image and an icon, taken from the bound
 * session view model's URLs. The last applied URLs are cached so that rebinding to the same URLs
 * leaves the image sources untouched.
 */
using ElraVo.ViewModels;


using Xamarin.Forms.Xaml;

namespace ElraVo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class StimulationScheduleSessionCell : Xamarin.Forms.ContentView
	{
		private string backgroundUrl = "";
		private string iconUrl = "";

		public StimulationScheduleSessionCell()
		{
			InitializeComponent();
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			// Any other binding context, including null, leaves both images as they were.
			if (BindingContext is StimulationScheduleSessionViewModel sessionViewModel)
			{
				if (backgroundUrl != sessionViewModel.BackgroundImageUrl)
				{
					backgroundUrl = sessionViewModel.BackgroundImageUrl;
					BackgroundImageView.Source = backgroundUrl;
				}

				if (iconUrl != sessionViewModel.IconUrl)
				{
					iconUrl = sessionViewModel.IconUrl;
					IconImageView.Source = iconUrl;
				}
			}
		}
	}
}

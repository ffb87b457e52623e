/*
 * Fills seven session cells from a week view model whenever the binding context changes, and sizes
 * the frame to two rows, or three when the week has more than five sessions.
 */
using System.Linq;

using ElraVo.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class StimulationScheduleWeekCell : ContentView
	{
		public StimulationScheduleWeekCell()
		{
			InitializeComponent();
		}

		protected override void OnBindingContextChanged()
		{
			if (BindingContext is StimulationScheduleWeekViewModel weekViewModel)
			{
				InitSessions(weekViewModel);
			}

			base.OnBindingContextChanged();
		}

		private void InitSessions(StimulationScheduleWeekViewModel weekViewModel)
		{
			var cells = new[] { SessionCell0, SessionCell1, SessionCell2, SessionCell3, SessionCell4, SessionCell5, SessionCell6 };

			for (int i = 0; i < cells.Length; i++)
			{
				// ElementAtOrDefault returns the default value for indexes past the end, so a week
				// with four sessions still gets view models for cells four to six.
				cells[i].BindingContext = new StimulationScheduleSessionViewModel(weekViewModel.Sessions.ElementAtOrDefault(i));
			}

			Frame.HeightRequest = Row1.Height.Value + Row2.Height.Value;

			// Six or seven sessions spill into the third row, so its height is added.
			if(weekViewModel.Sessions.Count > 5)
			{
				Frame.HeightRequest += Row3.Height.Value;
			}
		}
	}
}

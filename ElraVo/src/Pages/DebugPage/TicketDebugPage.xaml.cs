using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.Pages.DebugPage {
	/// <summary>
	/// Shows the stimulation ticket stored on the connected headset.
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TicketDebugPage : ContentPage {
		public TicketDebugPage() {
			InitializeComponent();
		}

		private async void ReadTicket_Clicked(object sender, EventArgs e) {
			if (!App.AppManager.Headset.IsConnected) {
				TicketLabel.Text = "Ticket: no headset connected";
				return;
			}

			// ReadTicket returns null when the read fails.
			var ticket = await App.AppManager.Headset.ReadTicket();
			TicketLabel.Text = ticket?.ToString() ?? "Ticket: could not be read";
		}
	}
}

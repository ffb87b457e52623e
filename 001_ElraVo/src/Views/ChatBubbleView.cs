using System;
using Xamarin.Forms;

namespace ElraVo.Views
{
	/// <summary>
	/// One chat bubble: a rounded frame around the text, grey for messages and blue for the
	/// user's responses. A tappable bubble raises Tapped while it is Enabled and shows its Selected
	/// state in green.
	/// </summary>
	public class ChatBubbleView : Frame
	{
		readonly Label textLabel;
		bool isResponse;
		bool selected;

		public event Action Tapped;

		public string Text
		{
			get => textLabel.Text;
			set => textLabel.Text = value;
		}

		public bool IsResponse
		{
			get => isResponse;
			set
			{
				isResponse = value;
				UpdateColor();
			}
		}

		public bool IsTappable { get; set; }

		public bool Selected
		{
			get => selected;
			set
			{
				selected = value;
				UpdateColor();
			}
		}

		/// <summary>
		/// A disabled bubble ignores taps; it is still shown.
		/// </summary>
		public bool Enabled { get; set; } = true;

		public ChatBubbleView()
		{
			HasShadow = false;
			CornerRadius = 12;
			Padding = new Thickness(12, 8);

			textLabel = new Label
			{
				Style = (Style)Application.Current.Resources["TextLabelBlack"]
			};
			Content = textLabel;

			var tapGestureRecognizer = new TapGestureRecognizer();
			tapGestureRecognizer.Tapped += (sender, e) =>
			{
				if (IsTappable && Enabled)
				{
					Tapped?.Invoke();
				}
			};
			GestureRecognizers.Add(tapGestureRecognizer);

			UpdateColor();
		}

		void UpdateColor()
		{
			// The colours come from Application.Current.Resources, so those keys must exist.
			var key = selected ? "FlowGreenLightColor" : isResponse ? "LightBlue" : "DefaultBackgroundColorDark";
			BackgroundColor = (Color)Application.Current.Resources[key];
		}
	}
}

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
		readonly TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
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

		/// <summary>
		/// Only a tappable bubble takes taps; a tap on any other goes to the list row that holds it.
		/// </summary>
		public bool IsTappable
		{
			get => GestureRecognizers.Contains(tapGestureRecognizer);
			set
			{
				if (!value)
				{
					GestureRecognizers.Remove(tapGestureRecognizer);
				}
				else if (!IsTappable)
				{
					GestureRecognizers.Add(tapGestureRecognizer);
				}
			}
		}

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

			tapGestureRecognizer.Tapped += (sender, e) =>
			{
				if (Enabled)
				{
					Tapped?.Invoke();
				}
			};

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

/*
 * A tappable answer view. Its bindable Text property copies each new value into TextLabel, and a
 * tap on the frame is raised again as Tapped, with this view as the sender.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.SubPages.ActivationProgress
{
	/// <summary>
	/// One answer of the activation progress question: a framed text that raises Tapped.
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ActivationProgressQuestionButton : ContentView
	{
		/// <summary>
		/// The property is one-way with an empty default. The change callback runs only when the
		/// value actually changes, so the label keeps its XAML text until Text is set.
		/// </summary>
		public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(ActivationProgressQuestionButton), "", BindingMode.OneWay, null, TextPropertyChanged);

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		static void TextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			((ActivationProgressQuestionButton)bindable).TextLabel.Text = (string)newValue;
		}

		public event EventHandler Tapped;

		public ActivationProgressQuestionButton()
		{
			InitializeComponent();
		}

		void Frame_Tapped(object sender, EventArgs e)
		{
			// With no subscriber, a tap does nothing.
			Tapped?.Invoke(this, e);
		}
	}
}

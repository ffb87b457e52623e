using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.Views
{
    public partial class LargeRadioButton : Frame
    {
        bool isChecked;

        /// <summary>
        /// Every set restyles the control, even to the same value; clicking only ever sets true, so
        /// unchecking has to come from outside this class.
        /// </summary>
        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                isChecked = value;
                UpdateImage();
            }
        }

        public int Value { get; set; }

        public Button Button { get { return OptionButton; } }

        public string Text { get { return OptionButton.Text; } set { OptionButton.Text = value; } }

        public event EventHandler Tapped;

        public LargeRadioButton()
        {
            InitializeComponent();

            OptionButton.Clicked += OptionButton_Clicked;
            // Button clicks and taps on the frame share one handler, so either one checks the
            // control.
            FrameGestureRecognizer.Tapped += OptionButton_Clicked;
        }

        private void OptionButton_Clicked(object sender, EventArgs e)
        {
            IsChecked = true;
            // Tapped is raised after IsChecked is already true, and its event args are null.
            Tapped?.Invoke(this, null);
        }

        private void UpdateImage()
        {
            // When checked, the background fills and the border turns transparent; when unchecked,
            // the reverse.
            BackgroundColor = IsChecked ? (Color)Application.Current.Resources["LightBlue"] : Color.Transparent;
            Frame.BorderColor = IsChecked ? Color.Transparent : (Color)Application.Current.Resources["FlowDefaultDarkTextColor"];
        }
    }
}

/*
 * Acts as a check-style button. A click on CheckButton sets IsChecked to true and then raises
 * CheckedChanged with the button as sender. Each IsChecked assignment recolours BackgroundView
 * from the ActiveCheckBox or InactiveCheckBox application resources and sets the button text to
 * white or black.
 */
using System;
using ElraVo.Views.Cells;
using ElraVo.Views.Cells.Chat;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckBox : Grid
    {
        bool isChecked;
        public bool IsChecked
        {
            get
            {
                return isChecked;
            }
            set
            {
                isChecked = value;
                UpdateImage();
            }
        }

        public int Value { get; set; }

        public Xamarin.Forms.Button Button => CheckButton;

        public event EventHandler CheckedChanged;

        public string Text { get => CheckButton.Text; set => CheckButton.Text = value; }

        public CheckBox()
        {
            InitializeComponent();
            CheckButton.Clicked += CheckButton_Clicked;
        }

        private void CheckButton_Clicked(object sender, EventArgs e)
        {
            // A click only ever checks the box. Unchecking happens only when code sets IsChecked
            // to false, and the event fires even if the box was already checked.
            IsChecked = true;
            CheckedChanged?.Invoke(sender, e);
        }

        private void UpdateImage()
        {
            // Both resource keys must exist and hold Color values, or the lookup or cast throws.
            BackgroundView.BackgroundColor = IsChecked ? (Color)Application.Current.Resources["ActiveCheckBox"] : (Color)Application.Current.Resources["InactiveCheckBox"];
            Button.TextColor = IsChecked ? Color.White : Color.Black;
        }
    }
}

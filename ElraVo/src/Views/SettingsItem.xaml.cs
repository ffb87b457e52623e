using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.Views
{
    /// <summary>
    /// A settings row: a header, a description below it and an optional caret; tapping anywhere on
    /// the row raises Tapped.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsItem : Grid
    {
        public event Action Tapped;

        public SettingsItem()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Plain properties, like SettingsHeader.Title: they take literal or translated values.
        /// </summary>
        public string Header
        {
            get => HeaderLabel.Text;
            set => HeaderLabel.Text = value;
        }

        public string Description
        {
            get => DescriptionLabel.Text;
            set => DescriptionLabel.Text = value;
        }

        public bool ShowCaret
        {
            get => CaretLabel.IsVisible;
            set => CaretLabel.IsVisible = value;
        }

        void Item_Tapped(object sender, EventArgs e)
        {
            Tapped?.Invoke();
        }
    }
}

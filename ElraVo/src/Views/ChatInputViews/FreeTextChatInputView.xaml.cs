/*
 * Lets the user type and send a free-text reply. The send button is enabled only while there is
 * text, and the view reports a needed height taken from the taller of the text box and the send
 * button. Sending disables input, sets the height to zero and passes the text to
 * NotifyOptionSelected as a response value. It then detaches the text and size handlers, so later
 * edits or resizes do nothing. Focus is requested when the view appears and released when it
 * disappears.
 */
using System;
using ElraVo.Models;
using Xamarin.Forms;

namespace ElraVo.Views.ChatInputViews
{
    public partial class FreeTextChatInputView
    {
        private const int ExtraHeight = 5;

        /// <summary>
        /// Backing field for IsInputEnabled; the setter also copies the value to
        /// TextInput.IsEnabled.
        /// </summary>
        private bool enabled;

        public override bool IsInputEnabled
        {
            get => enabled;
            set
            {
                enabled = value;
                TextInput.IsEnabled = value;
            }
        }

        public FreeTextChatInputView()
        {
            InitializeComponent();
            TextInput.SizeChanged += OnTextInputOnSizeChanged;
            SendButton.IsEnabled = false;
            TextInput.TextChanged += OnTextInputOnTextChanged;
        }

        private double CalcNeededHeight()
        {
            var buttonHeight = SendButton.Height;
            var textInputHeight = TextInput.Height;
            // With a 40 button and a 36 text box the needed height is 45.
            return Math.Max(buttonHeight, textInputHeight) + ExtraHeight;
        }
        
        private void OnTextInputOnTextChanged(object sender, TextChangedEventArgs args)
        {
            // Whitespace-only text still enables the button; SendButton_Clicked rejects it.
            SendButton.IsEnabled = TextInput.Text.Length > 0;
        }
        
        private void OnTextInputOnSizeChanged(object sender, EventArgs args)
        {
            // The height is recalculated only while input is enabled, so the zero set on send is
            // not overwritten by a later resize.
            if (IsInputEnabled)
            {
                NeededHeight = CalcNeededHeight();
            }
        }

        private void SendButton_Clicked(object sender, EventArgs e)
        {
            if (!IsInputEnabled || string.IsNullOrWhiteSpace(TextInput.Text)) return;
            // Input is disabled before the text is cleared, so resizes caused by clearing leave
            // the height at zero.
            IsInputEnabled = false;
            NeededHeight = 0;
            var responseValue = new FreeTextResponseValueModel()
            {
                FreeText = TextInput.Text!
            };
            TextInput.Text = string.Empty;
            NotifyOptionSelected(null, responseValue);
            // The handlers are only detached here, so after one send the view stops reacting to
            // edits and resizes.
            TextInput.TextChanged -= OnTextInputOnTextChanged;
            TextInput.SizeChanged -= OnTextInputOnSizeChanged;
        }

        protected override void OnMessageSet()
        {
            NeededHeight = CalcNeededHeight();
        }
        
        public override void OnAppeared()
        {
            base.OnAppeared();
            TextInput.KeepFocus = true;
            TextInput.Focus();
        }
        
        public override void OnDisappearing()
        {
            base.OnDisappearing();
            TextInput.KeepFocus = false;
            TextInput.Unfocus();
        }
    }
}

/*
 * Base for chat input controls that collect a reply to a chat message. Subclasses react when
 * Message is assigned, report their height through NeededHeight, and pass a chosen reply to
 * NotifyOptionSelected, which raises OptionSelected with the current message. Hosts call
 * OnAppeared so that input is enabled only for messages that still lack a response.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElraVo.Models;
using Xamarin.Forms;

namespace ElraVo.Views.ChatInputViews
{
    public abstract class BaseChatInputView : ContentView
    {
        /// <summary>
        /// Starts at -1, so the first real height that is set differs from it and raises
        /// NeededHeightChanged.
        /// </summary>
        private double neededHeight = -1;
        private UserMessageModel message;

        protected BaseChatInputView()
        {
            BackgroundColor= Color.White;
        }

        public event OptionSelectedEventHandler OptionSelected;
        protected abstract void OnMessageSet();

        public UserMessageModel Message
        {
            get => message;
            set
            {
                message = value;
                OnMessageSet();
            }
        }

        public delegate Task NeededHeightChangedEventHandler(double neededHeight);
        public event NeededHeightChangedEventHandler NeededHeightChanged;

        public double NeededHeight
        {
            get => neededHeight;
            protected set
            {
                // Rounding to one decimal suppresses tiny changes: if the height is 50.0, setting
                // 50.04 rounds to 50.0 and raises nothing.
                var roundedValue = Math.Round(value, 1);
                if (roundedValue.Equals(neededHeight))
                    return;
                neededHeight = roundedValue;
                NeededHeightChanged?.Invoke(neededHeight);
            }
        }

        public delegate void OptionSelectedEventHandler(IList<MessageResponseOptionModel> responseOptions, object responseValue, UserMessageModel message);

        public abstract bool IsInputEnabled { get; set; }

        protected void NotifyOptionSelected(MessageResponseOptionModel[] options, object responseValue)
        {
            OptionSelected?.Invoke(options, responseValue, message);
        }

        public virtual void OnAppeared()
        {
            // A null message yields null, which does not equal false, so input stays disabled.
            IsInputEnabled = Message?.HasResponse == false;
        }

        public virtual void OnDisappearing()
        {
        }
    }
}

/*
 * Shows the current message's response options as tappable reply bubbles stacked in a layout, and
 * reports the height this view needs, capped at 220. When the message is set, the height is first
 * estimated from the number of options. Each later size change of the layout replaces that
 * estimate with the layout's actual height. Tapping a bubble reports its option as the selection
 * and disables all the bubbles.
 */
using System;
using ElraVo.Models;
using ElraVo.Views.Cells.Chat;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace ElraVo.Views.ChatInputViews
{
    public partial class SingleOptionChatInputView : BaseChatInputView
    {
        bool enabled = true;
        public override bool IsInputEnabled
        {
            get => enabled;
            set
            {
                enabled = value;
                BubbleStackLayout.Children.ForEach(obj =>
                {
                    // Only containers that hold a bubble are toggled; any other children are
                    // skipped.
                    if (obj is ChatBubbleViewContainer container && container.Bubble != null)
                    {
                        container.Bubble.Enabled = value;
                    }
                });
            }
        }

        public SingleOptionChatInputView()
        {
            InitializeComponent();

            BubbleStackLayout.SizeChanged += BubbleStackLayout_SizeChanged;
        }

        protected override void OnMessageSet()
        {
            BubbleStackLayout.Children.Clear();

            if (Message?.Options != null && Message.Options.Count > 0)
            {
                foreach (MessageResponseOptionModel option in Message.Options)
                {
                    ChatBubbleView bubbleView = new ChatBubbleView
                    {
                        IsResponse = true,
                        IsTappable = true,
                        Text = option.text ?? "",
                    };
                    ChatBubbleViewContainer container = new ChatBubbleViewContainer
                    {
                        Bubble = bubbleView
                    };
                    bubbleView.Tapped += () =>
                    {
                        NotifyOptionSelected(new MessageResponseOptionModel[] { option }, null);
                        // The setter disables every bubble after the selection has been reported.
                        IsInputEnabled = false;
                    };
                    BubbleStackLayout.Children.Add(container);
                }

                // The estimate allows 42 units per option plus 10. For example, 3 options give
                // 136, while 6 options give 262, which is capped to 220.
                UpdateNeededHeight(Message.Options.Count * (40 + 2) + 10);
            }
        }

        private void BubbleStackLayout_SizeChanged(object sender, EventArgs e)
        {
            // Once layout has run, the real height overrides the estimate from OnMessageSet.
            UpdateNeededHeight(BubbleStackLayout.Height);
        }

        private void UpdateNeededHeight(double height)
        {
            // The cap applies to both the estimate and the measured height.
            if (height > 220)
            {
                height = 220;
            }
            NeededHeight = height;
        }
    }
}

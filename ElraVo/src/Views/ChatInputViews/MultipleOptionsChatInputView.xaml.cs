/*
 * Offers a message's options as tappable bubbles and lets the user pick several before confirming.
 * Each tap toggles the bubble and adds its option to the shared selection set or removes it. The
 * confirm button is enabled only when Message.ValidateNumResponses accepts the current count. An
 * instruction label is built from the message's minimum and maximum. The needed height is the
 * bubble area plus a bottom bar, capped at 250. Confirming disables the bubbles, sends the
 * selected options and sets the height to zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElraVo.Localization;
using ElraVo.Models;
using ElraVo.Views.Cells.Chat;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ElraVo.Views.ChatInputViews
{
    public partial class MultipleOptionsChatInputView
    {
        private bool enabled = true;
        
        /// <summary>
        /// Fixed amount added to the bubble area's height whenever NeededHeight is computed.
        /// </summary>
        private const int bottomBarHeight = 50;

        /// <summary>
        /// Holds the options currently selected; each bubble's tap handler adds or removes its own
        /// option.
        /// </summary>
        private readonly HashSet<MessageResponseOptionModel> selectedOptions = new();

        public override bool IsInputEnabled
        {
            get => enabled;
            set
            {
                enabled = value;
                // Children that are not ChatBubbleViewContainer, or that have no bubble, are
                // skipped.
                BubbleStackLayout.Children.ForEach(obj =>
                {
                    var cell = obj as ChatBubbleViewContainer;
                    if (cell?.Bubble != null)
                    {
                        cell.Bubble.Enabled = value;
                    }
                });
            }
        }
        
        public MultipleOptionsChatInputView()
        {
            InitializeComponent();
            BubbleStackLayout.SizeChanged += BubbleStackLayout_SizeChanged;
            ConfirmButton.IsEnabled = false;
        }

        protected override void OnMessageSet()
        {
            BubbleStackLayout.Children.Clear();
            SetInstructionLabel();

            if (Message?.Options != null && Message.Options.Count > 0)
            {
                SetOptionsInBubbles(Message.Options);
                
                var optionsCount = Message.Options.Count;
                // This is an estimate of 40 per option: 3 options give 170, and 6 give 290, which
                // is capped to 250. The real height replaces it once BubbleStackLayout raises
                // SizeChanged.
                UpdateNeededHeight((optionsCount * 40) + bottomBarHeight);
            }
        }

        private void SetOptionsInBubbles(IEnumerable<MessageResponseOptionModel> messageOptions)
        {
            foreach (var option in messageOptions)
            {
                var bubbleView = new ChatBubbleView
                {
                    IsResponse = true,
                    IsTappable = true,
                    Text = option.text ?? "",
                    Selected = false,
                };
                var bubbleViewContainer = new ChatBubbleViewContainer()
                {
                    Bubble = bubbleView,
                };
                // The handler captures this bubble and option, so each tap toggles only its own
                // entry in the set.
                bubbleView.Tapped += () =>
                {
                    bubbleView.Selected = !bubbleView.Selected;
                    if (bubbleView.Selected)
                    {
                        selectedOptions.Add(option);
                    }
                    else
                    {
                        selectedOptions.Remove(option);
                    }
                    // A null Message leaves confirm disabled.
                    ConfirmButton.IsEnabled = Message?.ValidateNumResponses(selectedOptions.Count) ?? false;
                };
                BubbleStackLayout.Children.Add(bubbleViewContainer);
            }
        }

        private void SetInstructionLabel()
        {
            var min = 1;
            var max = Message?.MaxNumResponses;
            // A minimum of -1 leaves min at 1. For example, min -1 and max -1 show the
            // at-least-one text, min 2 and max 4 show the range text, and min 3 and max -1 show
            // the at-least-N text.
            if (Message?.MinNumResponses != -1)
            {
                min = Message?.MinNumResponses ?? -1;
            }

            if (min != -1 && max != -1)
            {
                InstructionLabel.Text = string.Format(Lang.MultipleChoiceInputView_OnMessageSet_Select__0__to__1__options, min, max);
            }
            else if (min == 1)
            {
                InstructionLabel.Text = Lang.MultipleChoiceInputView_OnMessageSet_Select_at_least_one_option;
            }
            else
            {
                InstructionLabel.Text = string.Format(Lang.MultipleChoiceInputView_OnMessageSet_Select_at_least__0__options, min);
            }
        }

        private void ConfirmButton_Clicked(object sender, EventArgs e)
        {
            // Everything is disabled before notifying, so the set passed on cannot be changed by
            // further taps or clicks.
            ConfirmButton.IsEnabled = false;
            IsInputEnabled = false;
            NotifyOptionSelected(selectedOptions.ToArray(), null);
            NeededHeight = 0;
        }
        
        private void BubbleStackLayout_SizeChanged(object sender, EventArgs e)
        {
            UpdateNeededHeight(BubbleStackLayout.Height + bottomBarHeight);
        }

        private void UpdateNeededHeight(double height)
        {
            // For example, 8 bubbles at 40 each plus 50 would be 370, which is reported as 250.
            if (height > 250)
            {
                height = 250;
            }
            NeededHeight = height;
        }
    }
}

/*
 * Lays out one chat bubble in a one-row, two-column grid, putting it in the right column when its
 * IsResponse is true and in the left column otherwise. Assigning Bubble removes the previous
 * bubble from Children, stores the new one and calls UpdateAlignment. UpdateAlignment sizes the
 * bubble's column to its content (Auto), gives the other column the remaining width (Star), and
 * adds the bubble to its column.
 */
using System.Collections.Generic;
using ElraVo.Views.Cells.Chat;
using Xamarin.Forms;

namespace ElraVo.Views
{
    public class ChatBubbleViewContainer : Grid
    {
        public static readonly GridLength GridLayoutEmpty = new GridLength(1, GridUnitType.Star);
        public static readonly GridLength GridLayoutBubbleFill = new GridLength(1, GridUnitType.Auto);
        public static readonly Thickness BubblePadding = new Thickness(5, 5, 5, 5);

        public const int HorizontalBubbleMargin = 40;

        ChatBubbleView bubble;
        public ChatBubbleView Bubble
        {
            get
            {
                return bubble;
            }
            set
            {
                // UpdateAlignment adds the bubble without removing anything, so the old one must
                // be taken out here or two bubbles would share the grid.
                if (bubble != null)
                {
                    Children.Remove(bubble);
                }

                bubble = value;
                UpdateAlignment();
            }
        }

        public ChatBubbleViewContainer()
        {
            // The 40-unit gap between the columns keeps the bubble at least that far from the
            // empty side, on top of the 5-unit padding.
            ColumnSpacing = HorizontalBubbleMargin;
            Padding = BubblePadding;

            // Prepare grid
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLayoutEmpty });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLayoutBubbleFill });
        }

        public void UpdateAlignment()
        {
            // A null bubble counts as not a response and takes the left-side branch.
            if (bubble?.IsResponse ?? false)
            {
                // Bubble goes on right side
                ColumnDefinitions[0].Width = GridLayoutEmpty;
                ColumnDefinitions[1].Width = GridLayoutBubbleFill;

                Children.Add(bubble, 1, 0);
            }
            else
            {
                // Bubble goes on left side
                ColumnDefinitions[0].Width = GridLayoutBubbleFill;
                ColumnDefinitions[1].Width = GridLayoutEmpty;

                Children.Add(bubble, 0, 0);
            }
        }
    }
}

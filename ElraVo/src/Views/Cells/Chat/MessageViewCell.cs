/*
 * Shows a text chat message in a bubble that is built in code as the cell's view. On rebinding,
 * the cell copies the text, marks responses, and enables itself only for response view models.
 */
using ElraVo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.Views.Cells.Chat
{
    /// <summary>
    /// A chat message view cell
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessageViewCell : NoSelectListViewCell
    {
        /// <summary>
        /// The <see cref="ChatBubbleView"/>
        /// </summary>
        protected readonly ChatBubbleView BubbleView;
        private readonly ChatBubbleViewContainer bubbleContainer;

        public MessageViewCell()
        {
            this.InitializeComponent();

            // The cell stays disabled until a response view model is bound.
            this.IsEnabled = false;

            // Set up the bubble field
            this.BubbleView = new ChatBubbleView();
            this.bubbleContainer = new ChatBubbleViewContainer
            {
                Bubble = this.BubbleView,
            };

            this.View = this.bubbleContainer;
        }

        /// <inheritdoc />
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (this.BindingContext is ChatMessageViewModel messageViewModel)
            {
                this.BubbleView.Text = messageViewModel.Text;
                // IsResponse must be set before UpdateAlignment so the container aligns by the new
                // value rather than the previous item's.
                this.BubbleView.IsResponse = messageViewModel is ChatResponseViewModel;
                this.IsEnabled = messageViewModel is ChatResponseViewModel;
                this.bubbleContainer.UpdateAlignment();
            }
        }
    }
}

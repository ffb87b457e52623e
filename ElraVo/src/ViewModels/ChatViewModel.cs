using System.Linq;
using ElraVo.Models;

namespace ElraVo.ViewModels
{
    /// <summary>
    /// One entry of the chat list. The list's template selector picks the cell by the entry's
    /// type.
    /// </summary>
    public abstract class ChatViewModel
    {
    }

    /// <summary>
    /// The typing indicator shown while the next message is on its way.
    /// </summary>
    public class ChatLoadingViewModel : ChatViewModel
    {
    }

    /// <summary>
    /// A message from the chat session, shown as a bubble with its text.
    /// </summary>
    public class ChatMessageViewModel : ChatViewModel
    {
        public UserMessageModel Message { get; set; }

        public virtual string Text => Message?.Text ?? "";

        public virtual MessageMediaContent Media => Message?.Media;
    }

    public class ChatMediaMessageViewModel : ChatMessageViewModel
    {
    }

    public class ChatLinkMessageViewModel : ChatMessageViewModel
    {
    }

    public class ChatMadrsResultsMessageViewModel : ChatMessageViewModel
    {
    }

    public class ChatRetryMessageViewModel : ChatMessageViewModel
    {
    }

    /// <summary>
    /// The user's answer to a message: the typed text, the chosen time, or the chosen options.
    /// </summary>
    public class ChatResponseViewModel : ChatMessageViewModel
    {
        public override string Text
        {
            get
            {
                switch (Message?.ResponseValue)
                {
                    case FreeTextResponseValueModel freeText:
                        return freeText.FreeText ?? "";
                    case DatetimeResponseValueModel datetime:
                        return datetime.Datetime.ToLocalTime().ToString("g");
                    default:
                        return string.Join(", ", Message?.SelectedOptions?.Select(option => option.text) ?? Enumerable.Empty<string>());
                }
            }
        }

        public override MessageMediaContent Media => Message?.SelectedOption?.Media;
    }

    /// <summary>
    /// An answer given by choosing an image, shown as that image.
    /// </summary>
    public class ChatMediaResponseViewModel : ChatResponseViewModel
    {
    }
}

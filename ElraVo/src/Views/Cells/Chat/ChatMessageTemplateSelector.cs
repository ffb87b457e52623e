using ElraVo.ViewModels;

using Xamarin.Forms;

namespace ElraVo.Views.Cells.Chat
{
    /// <summary>
    /// Maps each chat view model to its cell: images and videos to the media cell, everything else
    /// (messages, responses, the loading placeholder) to the bubble cell.
    /// </summary>
    public class ChatMessageTemplateSelector : DataTemplateSelector
    {
        readonly DataTemplate messageDataTemplate;
        readonly DataTemplate mediaDataTemplate;

        /// <summary>
        /// Both templates are built once and reused for every row.
        /// </summary>
        public ChatMessageTemplateSelector()
        {
            messageDataTemplate = new DataTemplate(typeof(MessageViewCell));

            mediaDataTemplate = new DataTemplate(typeof(MediaViewCell));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return item switch
            {
                ChatMediaMessageViewModel _ => mediaDataTemplate,
                ChatMediaResponseViewModel _ => mediaDataTemplate,
                _ => messageDataTemplate,
            };
        }
    }
}

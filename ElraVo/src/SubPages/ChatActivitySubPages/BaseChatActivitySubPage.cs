/*
 * A base for sub pages shown inside the chat that hand a result back through a callback the chat
 * sets. Nested activity pages get that same callback, so any page in the chain can answer.
 */
using System;
using System.Threading.Tasks;
using ElraVo.Views;

namespace ElraVo.SubPages.ChatActivitySubPages
{
    public abstract class BaseChatActivitySubPage : BaseSubPage
    {
        public Action<object> RespondCallback { get; set; }

        protected void Respond(object responseValue = null)
        {
            if (RespondCallback == null) 
                throw new Exception(
                    "Cannot respond to activity subpage without a response callback. Is the subpage run outside the chat?");
            RespondCallback.Invoke(responseValue);
        }

        protected async Task PresentActivitySubPage(BaseChatActivitySubPage activitySubPage)
        {
            // Without a container the nested page is not shown and gets no callback.
            if (ParentContainer == null) return;
            // Handing on the callback makes the nested page's Respond reach this page's receiver.
            activitySubPage.RespondCallback = RespondCallback;
            await ParentContainer.PresentSubPage(activitySubPage, SubPageTransition.SlideHorizontal);
        }
    }
}

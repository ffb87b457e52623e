using System.Threading.Tasks;
using ElraVo.SubPages;

namespace ElraVo.Utils
{
    public static class SessionFactory
    {
        /// <summary>
        /// Creates the SubPage the type of the provided session.
        /// </summary>
        public static async Task<BaseSubPage> CreateSubPage(string sessionId, string type)
        {
            // The type is checked only for null; every non-null type gets a chat sub-page.
            if (sessionId == null || type == null)
                return null;
            return await ChatSubPage.InitStartedSessionChatSubPage(sessionId);
        }
    }
}

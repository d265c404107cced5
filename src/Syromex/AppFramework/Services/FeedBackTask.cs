/*
 * A WAS request to "support.feedback.send" that carries member, email, content, app and language
 * fields plus an image file and a log file.
 */
using Syromex.AppFramework.Common;
namespace Syromex.AppFramework.Services
{
    internal class FeedBackTask : WasRequestTask
    {
        /// <summary>
        /// Both attachments use the same array-style field name "upload_attach[]", so they are sent
        /// as entries of one list.
        /// </summary>
        public FeedBackTask(string memberId, string email, string content, string appId, string language, string imagePath, string logPath, object userState)
            : base("support.feedback.send",true,new RequestParameter("member_id", memberId, true),
            new RequestParameter("email", email, true),
            new RequestParameter("content", content, true),
            new RequestParameter("app_id", appId, true),
            new RequestParameter("language_code", language, true),
            new RequestFileParameter("upload_attach[]", null, imagePath),
            new RequestFileParameter("upload_attach[]", null, logPath))
        {
            // Kept on the base request so callers get it back with the result.
            this.userState = userState;

        }
    }
}

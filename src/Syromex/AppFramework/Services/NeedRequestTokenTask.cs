/*
 * Base for tasks that need a request token. RequestToken runs WasRequestTokenTask through
 * ExecuteTask and keeps its token in requestToken, which subclasses pass on to their login
 * requests.
 */
using Newtonsoft.Json.Linq;
using Syromex.AppFramework.Common;
using Syromex.AppFramework.Tasks;

namespace Syromex.AppFramework.Services
{
    class NeedRequestTokenTask
        : AsyncTask
    {
        public NeedRequestTokenTask(object userState)
            : base(userState)
        {
        }

        protected bool RequestToken()
        {
            WasRequestTokenTask requestTokenTask = new WasRequestTokenTask();
            if (this.ExecuteTask(requestTokenTask))
            {
                requestToken = requestTokenTask.RequestToken; 

                return true;
            }

            return false;
        }

        /// <summary>
        /// Stays null until RequestToken succeeds.
        /// </summary>
        protected WasToken requestToken;
    }
}

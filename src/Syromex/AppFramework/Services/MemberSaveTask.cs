/*
 * Sends the member's nickname, first name and last name as the member.info.update request; on
 * success the member is saved locally before the base completion handlers run.
 */
using System;
using Newtonsoft.Json.Linq;
using Syromex.AppFramework.Tasks;
using Syromex.AppFramework.Common;

namespace Syromex.AppFramework.Services
{
    internal class MemberSaveTask : WasClassBTask
    {
        public MemberSaveTask(Member member, Object userState)
            : base("member.info.update", member, new RequestParameter("nickname", member.NickName, true), new RequestParameter("firstname", member.FirstName, true), new RequestParameter("lastname", member.LastName, true))
        {
            this.userState = userState;
        }

        protected override void OnCompleted(AsyncTaskCompletedEventArgs e)
        {
            if (e.Status == TaskCompletedStatus.Success)
            {
                member.Save();
            }
            base.OnCompleted(e);
        }

    }
}

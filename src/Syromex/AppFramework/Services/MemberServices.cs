using System;
using Syromex.AppFramework.Tasks;

namespace Syromex.AppFramework.Services
{
    /// <summary>
    /// The member account service. One member per process: the one whose tokens are kept in the
    /// token store, shared by every product; the instance methods hand on to it.
    /// </summary>
    public class MemberServices : MarshalByRefLifetimeObject, IMemberServices
    {
        private static readonly object sync = new object();
        private static Member currentMember;

        internal static Member CurrentMember
        {
            get
            {
                lock (sync)
                {
                    if (currentMember == null)
                        currentMember = new Member();
                    return currentMember;
                }
            }
        }

        internal static bool HasLogon
        {
            get { return CurrentMember.HasLogon; }
        }

        /// <summary>
        /// The logged-on member's id, empty when nobody is logged on.
        /// </summary>
        internal static string LogonMemberId
        {
            get { return HasLogon ? CurrentMember.MemberId : string.Empty; }
        }

        /// <summary>
        /// The member id, or the temporary one given to an anonymous user.
        /// </summary>
        internal static string DataCollectionMemberId
        {
            get { return CurrentMember.DataCollectionID; }
        }

        /// <summary>
        /// Restores the stored session; a machine with no stored member gets the temporary member
        /// id of an anonymous user once.
        /// </summary>
        internal static void AutoLoginInternal()
        {
            if (!string.IsNullOrEmpty(CurrentMember.MemberId))
                CurrentMember.AutoLogon(null);
            else if (string.IsNullOrEmpty(CurrentMember.TempMemberId))
                CurrentMember.GetTmpMemberId(null);
        }

        #region IMemberServices

        public IMember LogonMember
        {
            get { return CurrentMember; }
        }

        public void LoadLocalToken()
        {
            CurrentMember.Load();
        }

        public IAsyncTask Register(string userName, string password, string nickName, string email, object userState)
        {
            return CurrentMember.Register(userName, password, nickName, email, userState);
        }

        public IAsyncTask Login(string userName, string password, object userState)
        {
            return CurrentMember.Login(userName, password, userState);
        }

        public IAsyncTask Login(int pid, string email, string regcode, object userState)
        {
            return CurrentMember.Login(pid, email, regcode, userState);
        }

        public IAsyncTask GetLoginLinkUri(ThirdPartyLoginType loginType, object userState)
        {
            ThirdPartyLoginTask task = new ThirdPartyLoginTask(loginType, userState);
            WasRequestTask.Scheduler.Add(task);
            return task;
        }

        public IAsyncTask Login(string loginresult, object userState)
        {
            return CurrentMember.Login(loginresult, userState);
        }

        public IAsyncTask AutoLogin(object userState)
        {
            return CurrentMember.AutoLogon(userState);
        }

        #endregion
    }
}

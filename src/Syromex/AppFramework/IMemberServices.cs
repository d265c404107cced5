/*
 * Entry point for member sessions, exposed as a COM-alive disposable service. LoadLocalToken reads
 * a stored token, Register, the three Login overloads and AutoLogin run asynchronously, and
 * LogonMember returns the current member.
 */
using System;
using Syromex.AppFramework.Tasks;
using Syromex.AppFramework.Remoting;
using Syromex.AppFramework.Services;

namespace Syromex.AppFramework
{
    public interface IMemberServices : IComObjectAlive, IDisposable
	{
		IMember LogonMember { get; }
		void LoadLocalToken();
    	IAsyncTask Register(string userName, string password, string nickName, string email, object userState);
        IAsyncTask Login(string userName, string password, object userState);
        /// <summary>
        /// Overload taking an int pid, an email and regcode instead of user name and password.
        /// </summary>
        IAsyncTask Login(int pid, string email, string regcode, object userState);
        IAsyncTask GetLoginLinkUri(ThirdPartyLoginType loginType, object userState);
        IAsyncTask Login(string loginresult, object userState);
        IAsyncTask AutoLogin(object userState);
	}
}

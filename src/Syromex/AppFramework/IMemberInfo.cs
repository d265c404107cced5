/*
 * Profile of a member; only NickName, FirstName and LastName are settable, while id, user name,
 * email, avatar URL, creation date, forum links and flags are read-only.
 */
using System;
using Syromex.AppFramework.Tasks;

namespace Syromex.AppFramework
{
	public interface IMemberInfo
	{
        bool HasLogon { get; }

        string Id { get; }
		string UserName { get; }
		string Email { get; }
		string NickName { get; set; }
        string FirstName { get; set; }
        string LastName { get; set; }
		string AvatarUrl { get; }
		DateTime CreateDate { get; }

        string ForumLoginUrl {
            get;
        }

        string ForumLogoutUrl {
            get;
        }

        bool Blacklist { get; }
        bool IsThirdPartyLogin { get; }
	}

}

/*
 * Fetches a member's profile as the member.info.get request through the base task, keeping the
 * caller's userState.
 */
using System;
using Syromex.AppFramework.Common;

namespace Syromex.AppFramework.Services
{
    internal class MemberInfoLoadTask : WasClassBTask
    {
        public MemberInfoLoadTask(Member member, Object userState)
            : base("member.info.get", member)
        {
            this.userState = userState;
        }
    }
}

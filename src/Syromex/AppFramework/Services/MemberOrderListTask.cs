using Syromex.AppFramework.Common;

namespace Syromex.AppFramework.Services
{
    /// <summary>
    /// Lists the member's orders: one object per ordered function, with its licence name.
    /// </summary>
    internal class MemberOrderListTask : WasRequestTask
    {
        public MemberOrderListTask(string memberId)
            : base("member.order.list", true, new RequestParameter("member_id", memberId))
        {
        }
    }
}

/*
 * COM-alive source of pop-ups for an app id at start and uninstall, a bubble pop collection, and
 * ForbidSystemPop.
 */
using Syromex.AppFramework.Remoting;

namespace Syromex.AppFramework.Services
{
    /// <summary>
    /// 用户打开软件时的推荐操作
    /// </summary>
    public interface IUserOperationManager : IComObjectAlive
    {
        IPopUp GetUnInstallPopUp(string appid);
        IPopUp GetStartPopUp(string appid);
        void ForbidSystemPop();
        IBubblePopCollection BubblePops { get; }
    }
}

#region Using Directives

using System;
using System.Drawing;
using Syromex.AppFramework.Common;
using Syromex.AppFramework.Remoting;
using Syromex.AppFramework.Tasks;

#endregion

namespace Syromex.AppFramework.Services
{
    /// <summary>
    /// 提供 Syromex Application Framework 的 Services 的功能，用于用户界面操作。
    /// </summary>
    public interface IWAFServices : IComObjectAlive
    {
        /// <summary>
        /// 执行自动登录。
        /// </summary>
        /// <param name="hwnd">父容器句柄。</param>
        /// <param name="productionId">产品ID。</param>
        /// <returns>返回异步任务对象。</returns>
        IAsyncTask AutoLogin(IntPtr hwnd, string productionId, bool immediately);
    
        /// <summary>
        /// 显示登录窗口。
        /// </summary>
        /// <param name="hwnd">父容器句柄。</param>
        /// <param name="productionId">产品ID。</param>
        /// <returns>返回操作结果。</returns>
        ModalResult ShowLoginForm(IntPtr hwnd, string productionId);
        
        /// <summary>
        /// 显示登录窗口。
        /// </summary>
        /// <param name="hwnd">父容器句柄。</param>
        /// <param name="productionId">产品ID。</param>
        /// <returns>返回操作结果。</returns>
        ModalResult ShowStartLoginForm(IntPtr hwnd, string productionId);

        /// <summary>
        /// 显示注册用户窗口。
        /// </summary>
        /// <param name="hwnd">父容器句柄。</param>
        /// <param name="productionId">产品ID。</param>
        /// <returns>返回操作结果。</returns>
        ModalResult ShowRegisterForm(IntPtr hwnd, string productionId);

        /// <summary>
        /// 显示我的授权窗口。
        /// </summary>
        /// <param name="hwnd">父容器句柄。</param>
        /// <param name="productionId">产品ID。</param>
        /// <returns>返回操作结果。</returns>
        ModalResult ShowLicensesForm(IntPtr hwnd, string productionId);

        /// <summary>
        /// 显示购买产品窗口。
        /// </summary>
        /// <param name="hwnd">父容器句柄。</param>
        /// <param name="productionId">产品ID。</param>
        ModalResult ShowPurchaseForm(IntPtr hwnd, string productionId, string purchaseId);
        /// <summary>
        /// 显示购买产品窗口。
        /// </summary>
        /// <param name="hwnd">父容器句柄。</param>
        /// <param name="productionId">产品ID。</param>
        ModalResult ShowPurchaseForm(IntPtr hwnd, string productionId, string purchaseId, bool canTrail, bool showFeature);
        

        /// <summary>
        /// 显示购买产品窗口。
        /// </summary>
        /// <param name="hwnd">父容器句柄。</param>
        /// <param name="productionId">产品ID。</param>
        ModalResult ShowPurchaseForm(IntPtr hwnd, string productionId, string purchaseId,bool canTrail, bool showFeature,string priceType);
        
        /// <summary>
        /// 显示购买产品窗口。
        /// </summary>
        /// <param name="hwnd">父容器句柄。</param>
        /// <param name="productionId">产品ID。</param>
        ModalResult ShowPurchaseHintForm(IntPtr hwnd, string productionId, string purchaseId);
        /// <summary>
        /// Unlike the Show members this takes no parent handle and returns nothing, so the caller
        /// gets no ModalResult back. The product is named by pid and paired with an int orderId.
        /// </summary>
        void LaunchProduction(string pid,int orderId);
        /// <summary>
        /// 显示软件更新窗口。
        /// </summary>
        /// <param name="hwnd">父容器句柄。</param>
        /// <param name="productionId">产品ID。</param>
        /// <param name="immediately">是否立即显示。</param>
        ModalResult ShowUpdateForm(IntPtr hwnd, string productionId, bool immediately);

        /// <summary>
        /// 自动的执行软件更新。
        /// </summary>
        /// <param name="productionId">产品Id。</param>
        /// <param name="immediately">是否立即执行。</param>
        /// <returns>返回异步任务对象。</returns>
        IAsyncTask ShowAutoUpdateForm(IntPtr hwnd, string productionId, object userState, bool immediately);
        
        /// <summary>
        /// 显示会员特权窗口。
        /// </summary>
        /// <param name="hwnd">父容器句柄。</param>
        /// <param name="productionId">产品ID。</param>
        ModalResult ShowMemberForm(IntPtr hwnd, string productionId);
        
        /// <summary>
        /// The product is named by appid rather than productionId, and there is no hwnd, so no
        /// parent window is supplied for what it shows and no ModalResult comes back.
        /// </summary>
        void ShowStartPopForm( string appid);
        
        /// <summary>
        /// 显示软件反馈窗口。
        /// </summary>
        /// <param name="hwnd">父容器句柄。</param>
        /// <param name="productionId">产品ID。</param>
        ModalResult ShowFeedBackForm(IntPtr hwnd, string productionId);

        /// <summary>
        /// Despite the Is prefix this returns nothing; it passes the ishandle flag in for the given
        /// productionId rather than reading one back.
        /// </summary>
        void IsHandleFeatureShowing(string productionId, bool ishandle);

        /// <summary>
        /// 显示推荐软件窗口。
        /// </summary>
        /// <param name="hwnd">父容器句柄。</param>
        /// <param name="productionId">产品ID。</param>
        ModalResult ShowRecommendForm(IntPtr hwnd, string productionId, string recommondLocation);

        /// <summary>
        /// Readable and writable string; no format is enforced here, so callers must agree on the
        /// language identifier they pass.
        /// </summary>
        string ActiveLanguage
        {
            set;
            get;
        }


        /// <summary>
        /// This takes a productionId, so the color is given per product rather than for the service
        /// as a whole.
        /// </summary>
        void SetColor(string productionId, Color color);
        /// <summary>
        /// Write-only: there is no getter, so code that needs the current member id must keep its
        /// own copy.
        /// </summary>
        String MemberId
        {
            set;
        }

        int ProductLogo
        {
            get;
            set;
        }
    }
}

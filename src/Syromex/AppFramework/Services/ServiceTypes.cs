#region Using Directives

using System;
using Syromex.AppFramework.Tasks;

#endregion

namespace Syromex.AppFramework.Services
{
    /// <summary>
    /// 取消某个功能操作时的事件委托。
    /// </summary>
    /// <param name="hwnd">父容器句柄。</param>
    /// <param name="functionId">功能ID。</param>
    /// <param name="e">事件的数据。</param>
    public delegate void IWsCancelEventHandler(IntPtr hwnd, string functionId, ICancelEventArgs e);

    /// <summary>
    /// 授权的类型。
    /// </summary>
    public enum LicenseType
    {
        /// <summary>未知。</summary>
        Unknown,
        /// <summary>不限制。</summary>
        Unlimit,
        /// <summary>按数量。</summary>
        Number,
        /// <summary>按设备。</summary>
        Devices,
        /// <summary>按期限。</summary>
        Period,
        /// <summary>按计算机。</summary>
        Computer,
    }

    /// <summary>
    /// 授权的单位。
    /// </summary>
    public enum LicenseUnit
    {
        /// <summary>未知。</summary>
        Unknown,
        /// <summary>数量。</summary>
        Number,
        /// <summary>设备。</summary>
        Devices,
        /// <summary>计算机。</summary>
        Computer,
        /// <summary>天。</summary>
        Day,
        /// <summary>周。</summary>
        Week,
        /// <summary>月。</summary>
        Month,
        /// <summary>季度。</summary>
        Quarter,
        /// <summary>年。</summary>
        Year,
    }

    /// <summary>
    /// 软件包的状态。
    /// </summary>
    public enum PackageState
    {
        /// <summary>无效。</summary>
        Invalid,
        /// <summary>正常。</summary>
        Normal,
        /// <summary>新的。</summary>
        New,
    }

    /// <summary>
    /// 软件包的类型。
    /// </summary>
    public enum PackageType
    {
        /// <summary>未知。</summary>
        Unknown,
        /// <summary>可执行程序。</summary>
        Executable,
        /// <summary>程序库。</summary>
        Library,
        /// <summary>资源。</summary>
        Resource,
        /// <summary>链接。</summary>
        Link,
        /// <summary>产品。</summary>
        Product,
    }

    /// <summary>
    /// 支付方式。
    /// </summary>
    public enum PayWay
    {
        /// <summary>默认。</summary>
        Default,
        /// <summary>PayPal。</summary>
        PayPal,
        /// <summary>内嵌。</summary>
        Embed,
    }

    /// <summary>
    /// 产品链接的类型。
    /// </summary>
    public enum ProductionLinkType
    {
        /// <summary>
        /// Members carry implicit values from 0 in declaration order, so HomePage is 0 and is also
        /// what default(ProductionLinkType) yields. Inserting or reordering members changes the
        /// number of every later one.
        /// </summary>
        HomePage,
        ProductionPage,
        HelpPage,
        SupportPage,
        GuidePage,
        FaqPage,
        ReviewPage,
        DemandPage,
        AdPage,
        OrderPage,
        /// <summary>
        /// CustomizeHomePage is 10, the last value; its number depends on all ten members above it.
        /// </summary>
        CustomizeHomePage,
    }

    /// <summary>
    /// 产品运行的平台。
    /// </summary>
    public enum ProductionPlatform
    {
        /// <summary>
        /// Unknown is 0, so an unset ProductionPlatform field or default value reads as Unknown
        /// rather than as a real platform.
        /// </summary>
        Unknown,
        Windows,
        Mac,
        iOS,
        Android,
        /// <summary>
        /// Values are implicit, so new platforms belong after WinPhone to keep the existing numbers
        /// unchanged.
        /// </summary>
        WinPhone,
    }

    /// <summary>
    /// 同步加载的方式。
    /// </summary>
    public enum SyncLoadKind
    {
        /// <summary>加载。</summary>
        Load,
        /// <summary>刷新。</summary>
        Refresh,
    }

    /// <summary>
    /// 同步加载的状态。
    /// </summary>
    public enum SyncLoadState
    {
        /// <summary>没有状态。</summary>
        None,
        /// <summary>正在加载。</summary>
        Loading,
        /// <summary>已经加载。</summary>
        Loaded,
        /// <summary>正在保存。</summary>
        Saving,
        /// <summary>出错。</summary>
        Error,
    }

    /// <summary>
    /// 第三方登录的类型。
    /// </summary>
    public enum ThirdPartyLoginType
    {
        /// <summary>
        /// Unknown is 0 and is what an unassigned value holds; Google, Facebook and Twitter follow
        /// as 1, 2 and 3.
        /// </summary>
        Unknown,
        Google,
        Facebook,
        Twitter,
    }

    /// <summary>
    /// 更新包的类型。
    /// </summary>
    public enum UpdatePackageType
    {
        /// <summary>未知。</summary>
        Unknown,
        /// <summary>完整包。</summary>
        Full,
        /// <summary>增量包。</summary>
        Increment,
        /// <summary>补丁。</summary>
        Patch,
        /// <summary>组件。</summary>
        Component,
    }
}

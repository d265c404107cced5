#region Using Directives


#endregion

namespace Syromex.AppFramework.Services
{
    /// <summary>
    /// Module 的类型。
    /// </summary>
    enum ModuleType
    {
        /// <summary>
        /// 产品。
        /// </summary>
        Production,
        /// <summary>
        /// 软件包。
        /// </summary>
        Package,
    }
}

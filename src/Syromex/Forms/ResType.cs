#region Using Directives


#endregion Using Directives

namespace Syromex.Forms
{
    /// <summary>
    /// 定义系统资源类型的预定义资源类型。
    /// </summary>
    /// <remarks>
    /// ResourceType 类型指定一个整数值，该整数值标识可读取的数据类型。“预定义资源类型”是专门为标识由系统资源生成的结构而创建的类型。
    /// 可以在 WinUser.h 头文件以及用于生成资源文件的 Resource Description 文件中使用 ResourceType 类型。
    /// </remarks>
    public enum ResType
    {
        /// <summary>空</summary>
        None,
        /// <summary>光标资源</summary>
        Cursor,
        /// <summary>位图资源</summary>
        Bitmap,
        /// <summary>图标资源</summary>
        Icon,
        /// <summary>字体资源</summary>
        Font = 8,
        /// <summary>用应用程序定义的格式存储在资源文件中</summary>
        RCData = 10,
        /// <summary>包含 ResType 类型值 RT_CURSOR 的独立光标资源的光标目录</summary>
        GroupCursor = 12,
        /// <summary>包含 ResType 类型值 RT_ICON 的独立图标资源的图标目录</summary>
        GroupIcon = 14,
        /// <summary>应用程序清单资源。供加载的操作系统针对该应用程序使用特定样式控件来检查程序清单数据。</summary>
        Manifest = 24
    }
}

using System.Runtime.InteropServices;
using System.ComponentModel;

namespace A
{
    /// <summary>
    /// 通知事件(COM)参数
    /// </summary>
    /// <remarks>
    /// 2011-10-17
    /// </remarks>
    [ComVisible(false)]
    public class TaskProgressChangedEventArgs : ProgressChangedEventArgs, XPI
    {
        #region private variable
        /// <summary>
        /// 取消标志的默认值.
        /// 该值指示任务触发"正在取消"事件时,事件处理时是否允许取消
        /// </summary>
        private bool defaultCancel;

        /// <summary>
        /// 以设置给任务 的取舍值,任务依据该参数判断是继续任务,还是退出任务
        /// </summary>
        private bool cancel;

        #endregion

        #region Constructors and Destructors
        /// <summary>
        /// Initializes a new instance of the TaskProgressChangedEventArgs 
        /// <para> class.</para>
        /// 构造函数
        /// </summary>
        /// <param name="progressPercentage">
        /// 0,任务进度,0至100
        /// <para><see cref="ProgressChangedEventArgs.ProgressPercentage" /></para>
        /// </param>
        /// <param name="userState">
        /// 1,用户状态对象任务中返回的对象.
        /// <para><see cref="ProgressChangedEventArgs.UserState" /></para>
        /// </param>
        public TaskProgressChangedEventArgs(int progressPercentage, object userState)
            : base(progressPercentage, userState)
        {
            ;
        }

        #endregion

        #region public method
        /// <summary>
        /// 取消标志的默认值.
        /// </summary>
        public bool GetDefaultCancel()
        {
            return this.defaultCancel;
        }

        /// <summary>
        /// 设定取消标志的默认值.
        /// </summary>
        /// <param name="value">The defaultCancel value.</param>
        public void SetDefaultCancel(bool value)
        {
            this.defaultCancel = value;
        }

        /// <summary>
        /// 设置给任务 是否取消任务
        /// </summary>
        public bool GetCancel()
        {
            return this.cancel;
        }

        /// <summary>
        /// <see cref="GetCancel()"/>
        /// 根据需要orcancel重置
        /// </summary>
        public void SetCancel(bool value)
        {
            this.cancel = value;
        }
        #endregion

        #region XPI 成员
        /// <summary>
        /// XPI.I and XPI.Z return the base ProgressPercentage and UserState without copying them.
        /// </summary>
        int XPI.I
        {
            get
            {
                return this.ProgressPercentage;
            }
        }
        object XPI.Z
        {
            get
            {
                return this.UserState;
            }
        }
        #endregion

    }

}

using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace A
{
    /// <summary>
    /// 任务执行完毕后通知的参数
    /// </summary>
    [ComVisible(false)]
    [Guid("CA7390C7-A711-4D2D-AEA0-89067C13E788")]
    public class TaskCompletedEventArgs : AsyncCompletedEventArgs, IPI
    {
        #region private member
        /// <summary>
        /// 任务标识
        /// </summary>
        private QPI taskId;

        /// <summary>
        /// 任务返回的结果
        /// </summary>
        private object result;

        /// <summary>
        /// 任务状态
        /// </summary>
        private RPI resultCode;

        /// <summary>
        /// 任务进度,0至100
        /// </summary>
        private int progressPercentage;

        /// <summary>
        /// 任务输出的字符串
        /// </summary>
        private string terminalInfo;
        #endregion
        #region Constructors and Destructors

        /// <summary>
        /// 任务执行完毕后通知的参数
        /// Initializes a new instance of the <see cref="TaskCompletedEventArgs"/> class.
        /// 构造函数
        /// </summary>
        /// <param name="taskId">
        /// 0,任务ID,无需执行后无用
        /// </param>
        /// <param name="userState">
        /// 1,任务异步的状态参数,开始任务时指定的.
        /// </param>
        /// <param name="result">
        /// 2,异步任务执行后的自返回参数
        /// </param>
        /// <param name="resultCode">
        /// 3,任务状态代码
        /// </param>
        /// <param name="progressPercentage">
        /// 4,任务进度,0至100
        /// </param>
        /// <param name="terminalInfo">
        /// 5,任务执行后的状态说明,可能为null.
        /// </param>
        /// <param name="ex">
        /// 6,有可能的话,任务执行期间产生的异常信息
        /// </param>
        public TaskCompletedEventArgs(
        QPI taskId,
        object userState,
        object result,
        RPI resultCode,
        int progressPercentage,
        string terminalInfo,
        Exception ex)
            : base(ex, resultCode == RPI.CANCELLED, userState)
        {
            // The remaining fields are stored as given, with no range check. A progress value
            // outside 0 to 100 is kept as is.
            OII.I(this, Type.GetTypeFromHandle(IpiTypeHandle.Get()));
            this.taskId = taskId;
            this.result = result;
            this.resultCode = resultCode;
            this.progressPercentage = progressPercentage;
            this.terminalInfo = terminalInfo;
        }

        #endregion

        #region IPI Members
        /// <summary>
        /// 任务标识-无需任务后无用...
        /// </summary>
        QPI IPI.I
        {
            get
            {
                return this.taskId;
            }
        }
        /// <summary>
        /// 任务状态代码
        /// </summary>
        /// 获取一个任务状态代码指示任务的状态. 
        public RPI GetResultCode()
        {
            return this.resultCode;
        }
        /// <summary>
        /// 任务运行返回的顶级参数
        /// </summary>
        object IPI.DL
        {
            get
            {
                return this.result;
            }
        }
        /// <summary>
        /// 任务进度,0至100
        /// </summary>
        /// 获取一个百分比的进度,完成的任务的执行.
        public int GetProgressPercentage()
        {
            return this.progressPercentage;
        }
        /// <summary>
        /// 任务完成或者回滚后的状态说明 ..
        /// </summary>
        /// 获取任务的状态说明.
        string IPI.QL
        {
            get
            {
                // An empty terminal text counts as absent, so it falls through to the error or
                // code message.
                if (!string.IsNullOrEmpty(this.terminalInfo))
                {
                    return this.terminalInfo;
                }

                if (base.Error != null)
                {
                    return base.Error.Message;
                }

                switch (this.resultCode)
                {
                    case RPI.SUCCESSFUL:
                        return NAI.I(9088);
                    case RPI.FAILED:
                        return NAI.I(9054);
                    case RPI.CANCELLED:
                        return NAI.I(9069);
                    // For an unrecognised code this returns the null or empty terminal text
                    // already rejected above, so callers must handle null or empty.
                    default:
                        return this.terminalInfo;
                }
            }
        }
        /// <summary>
        /// <see cref="AsyncCompletedEventArgs.Error"/>
        /// 任务执行过程中产生的异常信息
        /// </summary>
        System.Exception IPI.LL
        {
            get
            {
                return base.Error;
            }
        }
        /// <summary>
        /// 与任务启动时指定的用户状态对象
        /// </summary>
        object IPI.BL
        {
            get
            {
                return this.UserState;
            }
        }

        #endregion
    }

}

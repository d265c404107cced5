using System.ComponentModel;

namespace A
{
    /// <summary>
    /// 任务触发“正在取消”事件的参数
    /// </summary>
    public class TaskCancelingEventArgs : System.ComponentModel.CancelEventArgs, PPI
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the TaskCancelingEventArgs class.
        /// </summary>
        public TaskCancelingEventArgs()
        {
        }

        #endregion

        #region PPI Members

        /// <summary>
        /// Gets or sets a value 时间处理取消是否成功.
        /// </summary>
        bool PPI.I
        {
            // Reads and writes go straight to CancelEventArgs.Cancel, so both views always agree.
            get
            {
                return this.Cancel;
            }
            set
            {
                this.Cancel = value;
            }
        }

        #endregion
    }

}

/*
 * Event argument holding a Cancel flag, false by default, that a handler can set and the raiser
 * can read back; it is marked Serializable.
 */
using System;

namespace Syromex.AppFramework.Tasks
{
    [Serializable]
    public class CancelableEventArgs : ICancelEventArgs
    {
        #region ### 构造析构 ###

        public CancelableEventArgs()
            : this(false) { }

        public CancelableEventArgs(bool cancel)
        {
            this.cancel = cancel;
        }

        #endregion

        #region ### 属性 ###

        public bool Cancel
        {
            get { return cancel; }
            set { cancel = value; }
        }

        bool cancel;

        #endregion
    }
}

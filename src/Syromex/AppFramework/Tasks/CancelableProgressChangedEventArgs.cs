/*
 * Progress notification that handlers can write back to: Cancel and Pause are plain flags the
 * raising code reads after each call. DownloadFileTask raises the same instance again while Pause
 * stays true, and cancels the task when Cancel is set.
 */
using System;
using System.Runtime.InteropServices;
namespace Syromex.AppFramework.Tasks
{
    [Serializable, ComVisible(false)]
    public class CancelableProgressChangedEventArgs : IProgressChangedEventArgs
    {
        public CancelableProgressChangedEventArgs(int progressPercentage, object userState)
        {
            this.progressPercentage = progressPercentage;
            this.userState = userState;
        }

        /// <summary>
        /// Stored as given, with no range check.
        /// </summary>
        private int progressPercentage = 0;

        /// <summary>
        /// <para>gets the asynchronous task's progress percentage</para>
        /// </summary>
        public int ProgressPercentage
        {
            get
            {
                return progressPercentage;
            }
        }

        private object userState;

        public object UserState
        {
            get
            {
                return userState;
            }
        }

        private bool cancel;
        public bool Cancel
        {
            get
            {
                return cancel;
            }
            set
            {
                cancel = value;
            }
        }

        private bool pause;
        public bool Pause
        {
            get
            {
                return pause;
            }
            set
            {
                pause = value;
            }
        }
    }
}

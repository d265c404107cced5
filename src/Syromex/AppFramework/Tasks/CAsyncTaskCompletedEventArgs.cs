/*
 * Carries the outcome of an asynchronous task: the task, its result, a completion status, an error
 * code and text, an exception and the caller's user state. Cancelled is derived from the status,
 * and ErrorText falls back to the exception message or a status word when no text was given.
 */
using System;
using System.Runtime.InteropServices;

namespace Syromex.AppFramework.Tasks
{
    [Serializable, ComVisible(false), Guid("0793A28C-773C-4008-B4C1-B659FD4CD6AA")]
    public class CAsyncTaskCompletedEventArgs : AsyncTaskCompletedEventArgs
    {

        private IAsyncTask task;       
        private object result;
        private TaskCompletedStatus status;
        private int errorCode;
        private string errorText;

        /// <summary>
        /// Every value is fixed here except Result and Cancelled, which keep public setters
        /// afterwards.
        /// </summary>
        public CAsyncTaskCompletedEventArgs(IAsyncTask task, object userState, object result, TaskCompletedStatus status, int errorCode, string errorText, Exception error)
        {
            COM.InProcComObjectHelper.HandleQueryInterface(this, typeof(AsyncTaskCompletedEventArgs));
            this.task = task;           
            this.result = result;
            this.status = status;
            this.errorCode = errorCode;
            this.errorText = errorText;
            this.Error = error;
            // True exactly when the status is TaskCompletedStatus.Cancelled at construction; it
            // can later be overwritten without changing Status.
            this.Cancelled = (status == TaskCompletedStatus.Cancelled);
            this.UserState = userState;
        }

        /// <summary>
        /// <para>acquires a boolean value indicating whether an asynchronous operation was cancelled</para>
        /// </summary>
        public bool Cancelled { get; set; }

        /// <summary>
        /// <para>gets an exception indicating an error that occurred during the execution of the asynchronous operation,
        /// or null if no error occurred</para>
        /// </summary>
        public Exception Error { get; private set; }

        /// <summary>
        /// <para>gets the state passed into an asynchronous method as UserState, which 
        /// represents the condition of a given asynchronous operation</para>
        /// </summary>
        public object UserState { get; private set; }

        public IAsyncTask Task
        {
            get
            {
                return task;
            }
        }

     

        public TaskCompletedStatus Status
        {
            get
            {
                return status;
            }
        }

        public object Result
        {
            get
            {
                return result;
            }
            set
            {
                result = value;
            }
        }

        public int ErrorCode
        {
            get
            {
                return errorCode;
            }
        }

        /// <summary>
        /// Resolution order: a non-empty errorText wins, then Error.Message, then "Timeout",
        /// "Error" or "Cancelled" for those statuses. Any other status with no text and no
        /// exception returns the stored errorText unchanged. Example: status Failed with null text
        /// and null Error yields "Error".
        /// </summary>
        public string ErrorText
        {
            get
            {
                if (string.IsNullOrEmpty(errorText))
                {
                    if (Error != null)
                    {
                        return Error.Message;
                    }
                    else
                    {
                        switch (status)
                        {
                            case TaskCompletedStatus.Timeout:
                                return "Timeout";
                            case TaskCompletedStatus.Failed:
                                return "Error";
                            case TaskCompletedStatus.Cancelled:
                                return "Cancelled";
                        }
                    }
                   
                }
                return errorText;
            }
        }
    }
}

/*
 * A task whose outcome is fixed at construction: IsSuccess and Result are set up front. The task
 * starts itself on the first wait, completion-handler hookup or Result read, if it has not started
 * yet. Without a result argument, Result is the success flag boxed as a bool.
 */
using System;

using Syromex.AppFramework.Common;
using Syromex.AppFramework.COM;

namespace Syromex.AppFramework.Tasks
{
    public class DummyAsyncTask : AsyncTask
    {
        object result;

        public DummyAsyncTask(bool isSuccess, object userState)
        {
            this.result = isSuccess;
            IsSuccess = isSuccess;
            this.userState = userState;
        }

        public DummyAsyncTask(bool isSuccess, object result, object userState)
        {
            this.result = result;
            IsSuccess = isSuccess;
            this.userState = userState;
        }

        public DummyAsyncTask(bool isSuccess, string errorText, AsyncTaskCompletedEventHandler completed, object userState)
        {
            result = isSuccess;
            IsSuccess = isSuccess;
            this.userState = userState;
            this.completed += completed;
        }

        public DummyAsyncTask(bool isSuccess, AsyncCallback callback, object userState)
        {
            result = isSuccess;
            IsSuccess = isSuccess;
            this.userState = userState;
            asyncCompleted = callback;
        }

        protected override void OnWaiting(EventArgs e)
        {
            base.OnWaiting(e);
            CheckStart();
        }

        protected override void OnHandleCompletedEvent(AsyncTaskCompletedEventHandler e)
        {
            base.OnHandleCompletedEvent(e);
            CheckStart();
        }

        /// <summary>
        /// Starts only from the None state, so later waits or Result reads do not start the task
        /// again.
        /// </summary>
        private void CheckStart()
        {
            if (State == AsyncTaskState.None)
                this.Start();
        }

        public override object Result
        {
            get
            {
                CheckStart();
                return result;
            }
        }
    }
}

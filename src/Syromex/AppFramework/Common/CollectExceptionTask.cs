/*
 * Reports a login-time exception in the background. OnWork initialises the tracker and sends one
 * event tagged with the user name. It then collects the .log files from the shared WAF log folder
 * and emails them with the exception text. Any exception on this path is logged and swallowed, and
 * the task still reports success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Syromex.AppFramework.Common;
using Syromex.AppFramework.Services;
using Syromex.AppFramework.Tasks;

namespace Syromex.AppFramework.Common
{
    class CollectExceptionTask : AsyncTask
    {
        string exceptionStr;
        string userName;

        public CollectExceptionTask(string userName, string exceptionStr, AsyncTaskCompletedEventHandler complete, object userState)
            : base(complete, userState)
        {
            this.exceptionStr = exceptionStr;
            this.userName = userName;
        }

        protected override bool OnWork(object workUserState)
        {
            //统计ga
            try
            {
                WafGATracker.Init("UA-XXXXXXXXX-X", string.Empty);
                string encodeUserName = userName;
                // An '@' in the user name is replaced with a fixed token before the name goes to
                // the tracker. The email subject still uses the unmodified name.
                if (userName.Contains("@"))
                {
                    encodeUserName = userName.Replace("@", "drfone5828472f07333ba148c60c21b500at");
                }
                WafGATracker.Instance.TrackEvent("WAF_Error", "LoginIntercept", encodeUserName);
                string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                string logPath = PathUtils.Combine(appDataPath, Application.CompanyName, "WAF", "Log");
                List<string> logPathList = new List<string>();
                // GetFiles lists only the top level of the folder, and the EndsWith filter is
                // case-sensitive, so a file ending in ".LOG" is not attached. If the folder does
                // not exist, GetFiles throws and no email is sent.
                string[] paths = Directory.GetFiles(logPath);
                if (paths.Length != 0)
                {
                    foreach (var item in paths)
                    {
                        if (item.EndsWith(".log"))
                        {
                            logPathList.Add(item);
                        }
                    }
                }

                SendEmailHelper.SendEmail("WAF_Error:" + userName, exceptionStr, logPathList);
            }
            catch (Exception ex)
            {
                // A failure while tracking, listing logs or sending ends up here and is not
                // rethrown.
                Loger.WriteLine("CollectExceptionTask Exception:" + ex.ToString(), LogLevel.Error);
            }

            // Returns true whether or not the report went out, so the caller cannot learn the
            // outcome from the task.
            return true;
        }
    }
}

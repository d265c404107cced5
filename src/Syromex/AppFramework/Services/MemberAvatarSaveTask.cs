/*
 * Uploads a member's avatar image as the member.avatar.set request, sending the stream's length as
 * file_size and the stream itself as the avatar file. On success it deletes the cached image for
 * the current avatar URL. It then stores the URL returned under "avatar" and saves the member,
 * before the base completion runs.
 */
using System;
using System.Runtime.InteropServices.ComTypes;
using Syromex.AppFramework.Common;
using Syromex.AppFramework.Services;
using Syromex.AppFramework.Tasks;
using Syromex.AppFramework.COM;

namespace Syromex.AppFramework.Services
{
    internal class MemberAvatarSaveTask : WasClassBTask
    {
        public MemberAvatarSaveTask(Member member, IStream stream, string fileName, Object userState)
            : base("member.avatar.set", member, new RequestParameter("file_size", stream.Length().ToString()), new RequestFileParameter("avatar", stream, fileName))
        {
            this.userState = userState;
        }

        protected override void OnCompleted(AsyncTaskCompletedEventArgs e)
        {
            if (e.Status == TaskCompletedStatus.Success)
            {
                string avatarUrl = member.AvatarUrl;
                if (!string.IsNullOrEmpty(avatarUrl))
                {
                    try
                    {
                        // The cache path is derived from the old URL, so the file is deleted
                        // before AvatarUrl is replaced; a failure is logged and does not stop the
                        // update.
                        string path = DownloadImageFileTask.GetImageCacheFilePath(member.AvatarUrl);
                        FileUtils.SafeDeleteFile(path);
                    }
                    catch (Exception ex)
                    {
                        Loger.Write("Delete Image Cache Error:", ex);
                    }
                }

                if (this.ResultObject != null)
                {
                    string avatar = ResultObject.Value<string>("avatar");
                    member.AvatarUrl = avatar;
                    member.Save();
                }
            }
            base.OnCompleted(e);
        }
    }
}

/*
 * Recommendations of a production, loaded through ISyncService, found by location, cleared or
 * indexed; GetImage fetches a location's image as a download-file task.
 */
using System.Collections.Generic;
using System.Collections;
using Syromex.AppFramework.Tasks;

namespace Syromex.AppFramework
{
    public interface IProductRecommendCollection : ICollection ,ISyncService
    {
        IProductRecommend Find(string location);
        IDownloadFileTask GetImage(string location, object userState);

        void Clear();
        IProductRecommend this[int index] { get; }
    }
}

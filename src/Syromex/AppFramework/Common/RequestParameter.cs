/*
 * Models request parameters as Json.NET properties. A plain parameter is a name/value pair with a
 * flag for posting. A file parameter takes its content from a COM IStream or from a file on disk.
 * RequestFileParameter.CopyTo runs a copy into a destination stream through the caller's task and
 * returns ExecuteTask's result.
 */
using System.Runtime.InteropServices.ComTypes;
using System.IO;
using Syromex.AppFramework.Tasks;
using Syromex.AppFramework.COM;
using Newtonsoft.Json.Linq;

namespace Syromex.AppFramework.Common
{
    public class RequestParameter : JProperty
    {
        // Methods
        public RequestParameter(string name, string value) : this(name, value, false)
        {
        }
        public RequestParameter(string name, string value, bool post) : base(name, value)
        {
            this.Post = post;
        }
       
        /// <summary>
        /// A plain parameter never counts as empty, even with a null or empty value; only the file
        /// subclass overrides this.
        /// </summary>
        public virtual bool IsEmpty
        {
            get { return false; }
        }

        public bool Post;
    }

    public class RequestFileParameter : RequestParameter
    {
        public IStream Stream;
        public string FileName;
        /// <summary>
        /// The JProperty value is null because the content lives in Stream or FileName; file
        /// parameters are always posted.
        /// </summary>
        public RequestFileParameter(string name, IStream stream, string fileName) : base(name, null)
        {
            this.Post = true;
            this.Stream = stream;
            this.FileName = fileName;
        }
        /// <summary>
        /// The stream takes precedence. The file path is used only when Stream is null and the file
        /// exists at call time. With neither source, nothing is copied and false is returned.
        /// </summary>
        public bool CopyTo(AsyncTask task, Stream destination)
        {
            if (this.Stream != null)
            {
                AsyncTask copyTask = COMStreamHelper.CopyToAsync(this.Stream, destination);
                return task.ExecuteTask(copyTask);
            }
            else if (!string.IsNullOrEmpty(this.FileName) && File.Exists(this.FileName))
            {
                AsyncCopyFileToStream copyTask = new AsyncCopyFileToStream(this.FileName, destination, 81920, null, null);
                return task.ExecuteTask(copyTask);
            }
            return false;
        }
        public override bool IsEmpty
        {
            get
            {
                return string.IsNullOrEmpty(this.FileName) && this.Stream == null;
            }
        }
    }
}

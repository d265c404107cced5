using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Runtime.InteropServices.ComTypes;

namespace A
{
    /// <summary>
    /// Resource based tag
    /// </summary>
    public class ResourceTag : BaseTag
    {
        #region variables

        /// <summary>
        /// Contains IStream interface for working with resource stream
        /// </summary>
        public IStream ResourceStream;

        /// <summary>
        /// Bind path to container for write action
        /// </summary>
        public string BinderPath;

        #endregion

        #region constructors

        /// <summary>
        /// Base tag constructor (resource based)
        /// </summary>
        public ResourceTag(String name, IStream iStream, String binderPath) : base(name, CAI.I)
        {
            // The two-argument base constructor sets IsResource to false, so it is set to true
            // here afterwards.
            IsResource = true;
            ResourceStream = iStream;
            BinderPath = binderPath;
        }

        #endregion

        #region output operations

        /// <summary>
        /// Get inner content
        /// </summary>
        public Boolean GetContent(TPI output, Stream stream)
        {
            // The resource stream takes precedence. BinderPath is used only when no stream is set
            // and the file exists.
            if (ResourceStream != null)
            {
                TPI iStreamWrapper = KNI.vc(ResourceStream, stream);

                return output.DL(iStreamWrapper);
            }
            else if (!string.IsNullOrEmpty(BinderPath) && File.Exists(BinderPath))
            {
                TSI bind = new TSI(BinderPath, stream, 81920, null, JAI.I);

                return output.DL(bind);
            }

            // The method returns false when neither source is available, and output is not called.
            return false;
        }

        #endregion

        /// <summary>
        /// Only a non-null but empty BinderPath leads to the comparison of ResourceStream with
        /// OZI.I. Any other BinderPath gives false.
        /// </summary>
        public override bool IsEmpty() => BinderPath != null && string.IsNullOrEmpty(BinderPath) ? ResourceStream == OZI.I : false;
    }
}

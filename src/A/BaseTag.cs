using Newtonsoft.Json.Linq;
using System;
using System.Runtime.InteropServices.ComTypes;

namespace A
{
    /// <summary>
    /// Base tag with a name and a path
    /// </summary>
    public class BaseTag : JProperty
    {
        #region variables

        /// <summary>
        /// Is tag a resource
        /// </summary>
        public bool IsResource;

        #endregion

        #region constructors

        /// <summary>
        /// Base tag constructor (file based)
        /// </summary>
        public BaseTag(String name, String path) : this(name, path, false) { }

        /// <summary>
        /// Base tag constructor (resource based)
        /// </summary>
        public BaseTag(String name, String path, Boolean isRes) : base(name, path) => IsResource = isRes;

        #endregion

        /// <summary>
        /// A base tag never reports empty. ResourceTag overrides this so it can check its stream
        /// and binder path.
        /// </summary>
        public virtual Boolean IsEmpty() => false;
    }
}

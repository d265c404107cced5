using System;
using System.Runtime.InteropServices.ComTypes;
using System.IO.Compression;

namespace A
{
    /// <summary>
    /// Raw tag
    /// </summary>
    public class RawTag : ONI
    {
        #region variables

        protected Int16 id;
        private Byte[] tagData;

        #endregion

        #region constructors

        /// <summary>
        /// Base constructor
        /// </summary>
        public RawTag(Int16 id) => this.id = id;

        #endregion

        #region ONI member implementation

        /// <summary>
        /// Id of tag
        /// </summary>
        public Int16 GetId() => id;

        Int16 ONI.I() => GetId();

        /// <summary>
        /// Set id of tag
        /// </summary>
        public void SetId(Int16 id) => this.id = id;

        /// <summary>
        /// Parse tag
        /// </summary>
        public void I(byte[] source, int start, int count)
        {
            // Only null is checked here. If start or count fall outside source, Array.Copy throws.
            if (source == null) throw new ArgumentNullException(nameof(source));

            tagData = ByteArrayFactory.Create(count);
            // Each parse replaces the stored data rather than appending to it.
            Array.Copy(source, start, tagData, 0, count);
        }

        /// <summary>
        /// Get byte representation of tag, returns container
        /// </summary>
        public Byte[] GetData() => tagData;

        /// <summary>
        /// GetData and GetContainer both return the stored array itself. Changes made through it by
        /// a caller show in the tag.
        /// </summary>
        Byte[] ONI.Z() => GetData();

        /// <summary>
        /// Get container
        /// </summary>
        public Byte[] GetContainer() => tagData;

        /// <summary>
        /// Set container to byte array
        /// </summary>
        public void SetContainer(Byte[] value) => tagData = value;

        #endregion
    }
}

using System;
using System.IO;

namespace A
{
    /// <summary>
    /// Summary description for ExtendedTimestamp.
    /// </summary>
    public class ExtendedTimestampTag : ONI
    {
        #region constructors

        /// <summary>
        /// Initialise a default instance.
        /// </summary>
        public ExtendedTimestampTag() { }

        #endregion

        #region public member functions

        /// <summary>
        /// Get the Id.
        /// </summary>
        /// <returns>Returns the Id for this <see cref="ONI"/>.</returns>
        public Int16 GetId() => (Int16)0x5455;

        /// <summary>
        /// The id is fixed at 0x5455 and does not depend on the tag's content.
        /// </summary>
        short ONI.I() => GetId();

        /// <summary>
        /// Set the tag data from its byte[] form.
        /// </summary>
        public void I(Byte[] data, Int32 offset, Int32 count)
        {
            using (MemoryStream ms = new MemoryStream(data, offset, count, false))
            using (XMI pZDataReader = new XMI(ms))
            {
                // The first byte holds the flags. The values that follow are read in the fixed
                // order modification, access, create, and this order must match GetData.
                _flags = (TimeFlags)(Byte)pZDataReader.ReadByte();

                // The modification time is read only when at least 5 bytes are present: the flag
                // byte plus the seconds value.
                if ((_flags & TimeFlags.ModificationTime) != 0 && count >= 5)
                {
                    DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0);

                    // The stored seconds are added to the 1970 epoch and kept as local time. For
                    // example, 86400 gives one day after the epoch.
                    _time = DateTimeAdd.Add(dt.ToUniversalTime(), new TimeSpan(0, 0, 0, pZDataReader.QL()))
                          .ToLocalTime();
                }

                // A central-header tag keeps only the modification time, whatever the flags say, so
                // each further value is read only when its 4 bytes are there.
                if ((_flags & TimeFlags.AccessTime) != 0 && ms.Position + 4 <= count)
                {
                    DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0);

                    _acessTime = DateTimeAdd.Add(dt.ToUniversalTime(), new TimeSpan(0, 0, 0, pZDataReader.QL()))
                        .ToLocalTime();
                }

                if ((_flags & TimeFlags.CreateTime) != 0 && ms.Position + 4 <= count)
                {
                    DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0);

                    _createTime = DateTimeAdd.Add(dt.ToUniversalTime(), new TimeSpan(0, 0, 0, pZDataReader.QL()))
                        .ToLocalTime();
                }
            }
        }

        Byte[] ONI.Z() => GetData();

        /// <summary>
        /// Get the tag data in byte[] form.
        /// </summary>
        /// <returns>Returns the tag data in byte[] form.</returns>
        public Byte[] GetData()
        {
            Byte[] tagData;
            using (MemoryStream ms = new MemoryStream())
            using (XMI pZDataWriter = new XMI(ms))
            {
                // Flags, always one byte in length
                pZDataWriter.LL(false);
                // The flags go first so a reader knows which time values follow.
                pZDataWriter.WriteByte((Byte)_flags);

                if ((_flags & TimeFlags.ModificationTime) != 0)
                {
                    // Write value in unix time format
                    DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0);
                    // The cast truncates to whole seconds. For example, 1970-01-02 00:00:30.9 UTC
                    // is written as 86430.
                    Int32 timeSeconds = (Int32)DateTimeSubtract.Subtract(_time.ToUniversalTime(), dt.ToUniversalTime()).TotalSeconds;
                    pZDataWriter.LL(timeSeconds);
                }

                if ((_flags & TimeFlags.AccessTime) != 0)
                {
                    // Write value in unix time format
                    DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0);
                    Int32 timeSeconds = (Int32)DateTimeSubtract.Subtract(_acessTime.ToUniversalTime(), dt.ToUniversalTime()).TotalSeconds;
                    pZDataWriter.LL(timeSeconds);
                }

                if ((_flags & TimeFlags.CreateTime) != 0)
                {
                    // Write value in unix time format
                    DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0);
                    Int32 timeSeconds = (Int32)DateTimeSubtract.Subtract(_createTime.ToUniversalTime(), dt.ToUniversalTime()).TotalSeconds;
                    pZDataWriter.LL(timeSeconds);
                }

                // The bytes are taken before the writer and stream are disposed.
                tagData = ms.ToArray();
            }

            return tagData;
        }

        #endregion

        #region compare times

        /// <summary>
        /// Check that the value lies in the supported timestamp range
        /// </summary>
        public static bool IsValidValue(DateTime value)
        {
            // TIMESTAMP_MIN -> TIMESTAMP_MAX
            return DateTimeGreaterOrEqual.Compare(value, new DateTime(1901, 12, 13, 20, 45, 52)) && DateTimeLessOrEqual.Compare(value, new DateTime(2038, 1, 19, 3, 14, 7));
        }

        #endregion

        #region properties

        /// <summary>
        /// Gets the <see cref="DateTime"/> representing this instances Time value.
        /// </summary>
        public DateTime GetModificationTime() => _time;

        /// <summary>
        /// Sets the <see cref="DateTime"/> representing this instances Time value.
        /// </summary>
        public void SetModificationTime(DateTime newVal)
        {
            // The check runs before anything is changed, so a rejected value leaves both the flag
            // and the stored time untouched.
            if (!IsValidValue(newVal)) throw new ArgumentOutOfRangeException(nameof(newVal));

            // Setting a value also sets its flag, so GetData includes it. These setters only ever
            // add flags and never clear them.
            _flags |= TimeFlags.ModificationTime;
            _time = newVal;
        }

        /// <summary>
        /// Gets the AcessTime
        /// </summary>
        public DateTime GetAccessTime() => _acessTime;

        /// <summary>
        /// Sets the AcessTime
        /// </summary>
        public void SetAccessTime(DateTime newVal)
        {
            if (!IsValidValue(newVal)) throw new ArgumentOutOfRangeException(nameof(newVal));

            _flags |= TimeFlags.AccessTime;
            _acessTime = newVal;
        }

        /// <summary>
        /// Gets the CreateTime
        /// </summary>
        public DateTime GetCreateTime() => _createTime;

        /// <summary>
        /// Sets the CreateTime
        /// </summary>
        public void SetCreateTime(DateTime newVal)
        {
            if (!IsValidValue(newVal)) throw new ArgumentOutOfRangeException(nameof(newVal));

            _flags |= TimeFlags.CreateTime;
            _createTime = newVal;
        }

        /// <summary>
        /// Gets the flags for this tag.
        /// </summary>
        private TimeFlags GetInclude() => _flags;

        /// <summary>
        /// Sets the flags for this tag.
        /// </summary>
        private void SetInclude(TimeFlags value) => _flags = value;

        #endregion

        #region fields

        private TimeFlags _flags;
        /// <summary>
        /// The times default to 1 Jan 1970 and are written only when their flag is set.
        /// </summary>
        private DateTime _time = new DateTime(1970, 1, 1);
        private DateTime _acessTime = new DateTime(1970, 1, 1);
        private DateTime _createTime = new DateTime(1970, 1, 1);

        #endregion

        /// <summary>
        /// Defines which values are included in the tag.
        /// </summary>
        [Flags]
        public enum TimeFlags : Byte
        {
            /// <summary>
            /// Each value is a separate bit, so the flags combine within the single flag byte.
            /// </summary>
            ModificationTime = 0x0001,
            AccessTime = 0x0002,
            CreateTime = 0x0004,
        }
    }
}

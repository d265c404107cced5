/*
 * A serializable info type that adds a settable integer Id to BaseInfo for IIntIdInfo; the field
 * is protected, so subclasses can set it directly.
 */
using System;
using Newtonsoft.Json.Linq;
using Syromex.AppFramework.Common;

namespace Syromex.AppFramework.Services
{
    [Serializable]
    internal class IntIdInfo : BaseInfo, IIntIdInfo
    {
        protected int id;

        public int Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }
    }
}

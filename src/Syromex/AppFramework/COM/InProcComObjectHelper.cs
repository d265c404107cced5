using System;

namespace Syromex.AppFramework.COM
{
    /// <summary>
    /// Helpers for managed objects that are handed to in-process COM clients.
    /// </summary>
    public static class InProcComObjectHelper
    {
        /// <summary>
        /// Makes sure that obj answers a QueryInterface for interfaceType, which the COM client
        /// that receives it relies on; otherwise the call fails as E_NOINTERFACE would.
        /// </summary>
        public static void HandleQueryInterface(object obj, Type interfaceType)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            if (!interfaceType.IsInstanceOfType(obj))
            {
                throw new InvalidCastException(string.Format("{0} does not implement {1}.", obj.GetType().FullName, interfaceType.FullName));
            }
        }
    }
}

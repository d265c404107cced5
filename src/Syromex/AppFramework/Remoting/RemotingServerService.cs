/*
 * Forwards remote Lock and UnLock calls to the static RemotingServer, reached by reference as a
 * MarshalByRefObject.
 */
using System;

namespace Syromex.AppFramework.Remoting
{
    class RemotingServerService : MarshalByRefObject, IRemotingServer 
    {
        public void Lock()
        {
            RemotingServer.Lock();
        }

        public void UnLock()
        {
            RemotingServer.UnLock();
        }
    }
}

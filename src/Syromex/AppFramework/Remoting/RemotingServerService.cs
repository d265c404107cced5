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
            // Off the channel's request thread, after the reply: stopping the channel aborts that thread under Mono.
            RemotingServer.UnLock(1000);
        }
    }
}

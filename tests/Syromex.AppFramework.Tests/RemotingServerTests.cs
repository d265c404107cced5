/*
 * Tests RemotingServer's IPC hosting and its release counting. Two tests compile and run a child
 * program through CommonChildProgram with /embedding and a unique /port: argument. In the first,
 * the child prints the URI of its "ipc server" channel. In the second, this process connects
 * through an IpcClientChannel and calls Lock then UnLock on the marshalled server, and the child
 * reports whether LastRelease fired. The third runs in-process and shows that LastRelease is
 * raised only when both the lock count and the object count have returned to zero, whichever
 * reaches zero last.
 */
using System;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using Syromex.AppFramework.Remoting;
using Xunit;

namespace Syromex.AppFramework.Tests
{
    public class RemotingServerTests
    {
        [Fact]
        public void EmbeddingWithPortRegistersTheIpcChannel()
        {
            // A GUID in the port name keeps concurrent or repeated runs from colliding on the same
            // IPC endpoint.
            string port = "waf_" + Guid.NewGuid().ToString("N");
            string output = CommonChildProgram.Run(@"
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using Syromex.AppFramework.Remoting;
static class Program
{
    static void Main()
    {
        RemotingServer.Initialize(20000);
        IpcServerChannel channel = ChannelServices.GetChannel(""ipc server"") as IpcServerChannel;
        System.Console.WriteLine(channel == null ? ""no channel"" : channel.GetChannelUri());
        RemotingServer.CleanUp();
    }
}", "/embedding", "/port:" + port);
            Assert.Equal("ipc://" + port, output);

            // This process was not started with /embedding, so it does not serve.
            Assert.False(RemotingServer.Initialize(port, 0));
        }

        [Fact]
        public void RemoteUnLockReturnsAndRaisesLastRelease()
        {
            string port = "waf_" + Guid.NewGuid().ToString("N");
            Exception error = null;
            string output = CommonChildProgram.Run(@"
using System;
using System.Runtime.Remoting;
using System.Threading;
using Syromex.AppFramework.Remoting;
static class Program
{
    static void Main()
    {
        ManualResetEvent released = new ManualResetEvent(false);
        RemotingServer.LastRelease += delegate { released.Set(); };
        RemotingServer.Initialize(20000);
        RemotingServices.Marshal((MarshalByRefObject)RemotingServer.ServerInstance, ""server"");
        Console.WriteLine(""listening"");
        Console.WriteLine(released.WaitOne(20000) ? ""released"" : ""not released"");
    }
}", child =>
            {
                // Reading "listening" first ensures the child has marshalled the server object
                // before this process connects to it.
                Assert.Equal("listening", child.StandardOutput.ReadLine());
                IpcClientChannel channel = new IpcClientChannel();
                ChannelServices.RegisterChannel(channel, false);
                try
                {
                    IRemotingServer server = (IRemotingServer)Activator.GetObject(typeof(IRemotingServer), "ipc://" + port + "/server");
                    // Any remoting failure is captured rather than thrown here, and checked only
                    // after the child has exited.
                    error = Record.Exception(() => { server.Lock(); server.UnLock(); });
                }
                finally
                {
                    // Unregistered in finally, so a later test can register a client channel of
                    // its own.
                    ChannelServices.UnregisterChannel(channel);
                }
            }, "/embedding", "/port:" + port);
            Assert.Null(error);
            // The child prints "released" only if LastRelease fired within its 20-second wait
            // after the remote UnLock.
            Assert.Equal("released", output);
        }

        [Fact]
        public void LastReleaseWaitsForBothLocksAndObjects()
        {
            int released = 0;
            // Counts raises of the static LastRelease event; the handler is removed in finally so
            // other tests do not increment it.
            EventHandler handler = delegate { released++; };
            RemotingServer.LastRelease += handler;
            try
            {
                RemotingServer.Lock();
                RemotingServer.CountObject(true);
                RemotingServer.CountObject(false);
                Assert.Equal(0, released);
                RemotingServer.UnLock();
                // The object count reached zero first, so the release fires on the UnLock.
                Assert.Equal(1, released);

                RemotingServer.Lock();
                RemotingServer.CountObject(true);
                RemotingServer.UnLock();
                Assert.Equal(1, released);
                RemotingServer.CountObject(false);
                // This time the lock was released first, so the release fires when the last object
                // is uncounted.
                Assert.Equal(2, released);
            }
            finally
            {
                RemotingServer.LastRelease -= handler;
            }
        }
    }
}

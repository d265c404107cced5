// STAND-IN, not a mail server: a plain SMTP stand-in on 127.0.0.1 for the crash-report mail
// (Common/SendEmailHelper). It accepts one plain (no TLS) SMTP session, answers every command
// with success, and keeps the raw message that DATA carried, so a test can read it back.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs
{
    public class SmtpStub
    {
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        readonly ManualResetEvent received = new ManualResetEvent(false);

        public string Message { get; private set; }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        public SmtpStub()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public bool WaitMessage(int timeout)
        {
            return received.WaitOne(timeout);
        }

        void Serve()
        {
            using (TcpClient client = listener.AcceptTcpClient())
            using (NetworkStream stream = client.GetStream())
            {
                StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                StreamWriter writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                writer.WriteLine("220 127.0.0.1 SMTP stand-in");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string command = line.Length < 4 ? line.ToUpperInvariant() : line.Substring(0, 4).ToUpperInvariant();
                    if (command == "EHLO" || command == "HELO")
                    {
                        writer.WriteLine("250 127.0.0.1");
                    }
                    else if (command == "DATA")
                    {
                        writer.WriteLine("354 end with <CRLF>.<CRLF>");
                        StringBuilder message = new StringBuilder();
                        while ((line = reader.ReadLine()) != null && line != ".")
                        {
                            message.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
                        }
                        Message = message.ToString();
                        writer.WriteLine("250 queued");
                        received.Set();
                    }
                    else if (command == "QUIT")
                    {
                        writer.WriteLine("221 bye");
                        break;
                    }
                    else
                    {
                        writer.WriteLine("250 ok");
                    }
                }
            }
            // Listening ends with the first session, so a second client is refused, unlike a real
            // mail server, which keeps accepting connections.
            listener.Stop();
        }
    }
}

/*
 * Checks that the crash-report task sends a mail whose attachment holds the zipped log folder. The
 * test writes a uniquely named log into Config.RootFolder's Log folder, points TEMP at a fresh
 * folder, and aims SendEmailHelper's static host and port at a local SmtpStub. It then runs
 * CollectExceptionTask and parses the captured raw message. That message must contain the text
 * given to the task, and a base64 part after "waflog.zip" that unzips to the log with its original
 * content.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using ICSharpCode.SharpZipLib.Zip;
using Stubs;
using Syromex.AppFramework.Common;
using Syromex.AppFramework.Configuration;
using Xunit;

namespace Syromex.AppFramework.Tests
{
    public class CrashReportTests
    {
        [Fact]
        public void CollectExceptionTaskMailsTheZippedLogs()
        {
            string logFolder = PathUtils.Combine(Config.RootFolder, "Log");
            Directory.CreateDirectory(logFolder);
            // A GUID in the name keeps the file apart from any real log, and lets the test look up
            // exactly this entry in the zip.
            string logName = "crash-" + Guid.NewGuid().ToString("N") + ".log";
            File.WriteAllText(Path.Combine(logFolder, logName), "the log line");
            string temp = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(temp);
            // Restored afterwards: child processes of later tests (IPC sockets) take their temp folder from it.
            string oldTemp = Environment.GetEnvironmentVariable("TEMP");
            Environment.SetEnvironmentVariable("TEMP", temp);

            SmtpStub smtp = new SmtpStub();
            SendEmailHelper.email_host = "127.0.0.1";
            SendEmailHelper.email_port = smtp.Port;
            SendEmailHelper.isSSL = false;
            try
            {
                CollectExceptionTask task = new CollectExceptionTask("someone@mail.example", "raw login answer", null, null);
                task.Start(true);
                Assert.True(task.IsSuccess);
                Assert.True(smtp.WaitMessage(10000));
            }
            finally
            {
                File.Delete(Path.Combine(logFolder, logName));
                Environment.SetEnvironmentVariable("TEMP", oldTemp);
            }

            Assert.Contains("raw login answer", smtp.Message);
            // Lazily skips from the attachment name to the first blank line, which ends the part's
            // headers. It then captures the base64 lines that follow, including their CRLF breaks.
            Match attachment = Regex.Match(smtp.Message, "waflog\\.zip.*?\\r\\n\\r\\n([A-Za-z0-9+/=\\r\\n]+)", RegexOptions.Singleline);
            Assert.True(attachment.Success);
            // The base64 body is wrapped over several CRLF-separated lines, so the breaks are
            // removed before decoding.
            byte[] zip = Convert.FromBase64String(attachment.Groups[1].Value.Replace("\r\n", ""));
            using (ZipFile file = new ZipFile(new MemoryStream(zip)))
            {
                ZipEntry entry = file.GetEntry(logName);
                Assert.NotNull(entry);
                Assert.Equal("the log line", new StreamReader(file.GetInputStream(entry)).ReadToEnd());
            }
        }
    }
}

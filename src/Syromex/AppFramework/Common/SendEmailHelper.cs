/*
 * Sends a mail over SMTP with optional attachments zipped into a single temporary archive, which
 * is deleted after the send. The public overload sends from a fixed account to that same address.
 * The static lock lets only one send run at a time, which also keeps two calls from racing on the
 * shared temp zip name. Only SmtpException is caught and turned into a false result; any other
 * exception propagates after the cleanup in finally has run.
 */
using System;
using System.IO;
using System.Net.Mail;
using System.Collections.Generic;
using System.Net;
using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.Zip;

namespace Syromex.AppFramework.Common
{
	public class SendEmailHelper
	{
		/// <summary>
		/// Host, port and SSL flag are shared by every send and read when each SmtpClient is
		/// created.
		/// </summary>
		internal static string email_host = "smtp.gmail.com";

		internal static int email_port = 587;

		internal static bool isSSL = true;

		internal static object lockObj = new object();

		public static bool SendEmail(string emailTitle, string emialContent, List<string> attachfiles)
		{
			int errorCode = 0;
			string errorString = string.Empty;
			string emailaddress = "applogs@mail.example";
			string password = "YOUR_SMTP_PASSWORD";
			List<string> receivers = new List<string>();
			receivers.Add(emailaddress);
			return SendEmail(emailaddress, password, receivers, emailTitle, emialContent, attachfiles, out errorCode, out errorString);
		}

		private static bool SendEmail(string sendEmailaddress, string sendEmailpassword, List<string> receiveEmails, string emailTitle, string emialContent, List<string> attachfiles, out int errorCode, out string errorString)
		{
			Loger.WriteLine("SendEmail start. ", LogLevel.Trace);
			lock (lockObj)
			{
				errorCode = 0;
				errorString = string.Empty;
				// An empty recipient list is rejected before any message is built. Null or empty
				// entries inside the list are logged and skipped instead.
				if (receiveEmails == null || receiveEmails.Count == 0)
				{
					errorCode = -1;
					errorString = "receiveEmails is null or count == 0";
					Loger.WriteLine("SendEmail receiveEmails is null or count == 0 .", LogLevel.Error);
					return false;
				}
				string path = string.Empty;
				MailMessage mailMessage = null;
				bool result;
				try
				{
					mailMessage = new MailMessage();
					MailAddress from = new MailAddress(sendEmailaddress);
					mailMessage.From = from;
					foreach (string item in receiveEmails)
					{
						if (item != null && !string.IsNullOrEmpty(item))
						{
							mailMessage.To.Add(item);
							continue;
						}
						Loger.WriteLine("SendEmail <Add> receive Emailaddress is null or Empty. ", LogLevel.Error);
					}
					mailMessage.Subject = emailTitle;
					mailMessage.Body = emialContent;
					if (attachfiles != null && 0 < attachfiles.Count)
					{
						// All attachment paths are folded into one zip file, so the mail always
						// carries at most one attachment.
						path = ZipAttachmentFile(attachfiles);
						mailMessage.Attachments.Add(new Attachment(path));
					}
					SmtpClient smtpClient = new SmtpClient(email_host, email_port);
					string userName = sendEmailaddress;
					// The login name is the text before '@', so a sender of name@host logs in as
					// "name". A sender with no '@' makes IndexOf return -1, and Substring throws
					// an exception that the SmtpException handler does not catch.
					userName = sendEmailaddress.Substring(0, sendEmailaddress.IndexOf("@"));
					smtpClient.Credentials = new NetworkCredential(userName, sendEmailpassword);
					if (isSSL)
					{
						smtpClient.EnableSsl = true;
					}
					smtpClient.Send(mailMessage);
					errorString = "SendEmail success.";
					Loger.WriteLine("SendEmail success.", LogLevel.Trace);
					result = true;
				}
				catch (SmtpException ex)
				{
					errorCode = (int)ex.StatusCode;
					errorString = ex.ToString();
					Loger.WriteLine("SendEmail error:" + ex.ToString(), LogLevel.Error);
					result = false;
				}
				finally
				{
					if (mailMessage != null)
					{
						mailMessage.Dispose();
					}
					try
					{
						// The mail is disposed before the delete, and failures to delete are
						// ignored so they cannot change the result.
						if (!string.IsNullOrEmpty(path) && File.Exists(path))
						{
							File.Delete(path);
						}
					}
					catch
					{
					}
				}
				Loger.WriteLine("SendEmail end. isSendOk:" + result, LogLevel.Trace);
				return result;
			}
		}

		private static string ZipAttachmentFile(List<string> attachfiles)
		{
			// Builds the archive under the TEMP directory with a fixed name. If a leftover file
			// cannot be deleted, a name prefixed with whole seconds since 1970 is used instead.
			// Missing files are filtered out, and zip errors are swallowed, so the returned path
			// may not point to a file.
			string tempDir = Environment.GetEnvironmentVariable("TEMP");
			string path = Path.Combine(tempDir, "waflog.zip");
			if (!string.IsNullOrEmpty(path) && File.Exists(path))
			{
				try
				{
					File.Delete(path);
				}
				catch
				{
					long seconds = (long)(DateTime.Now - TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1))).TotalSeconds;
					path = Path.Combine(tempDir, seconds + "_waflog.zip");
				}
			}
			List<string> existingFiles = new List<string>();
			foreach (string attachfile in attachfiles)
			{
				if (File.Exists(attachfile))
				{
					existingFiles.Add(attachfile);
				}
			}
			try
			{
				ZipFileList(existingFiles.ToArray(), path);
			}
			catch (Exception)
			{
			}
			return path;
		}

		/// <summary>
		/// Creates the target directory if needed and writes one entry per existing file at
		/// compression level 6. Finish writes the zip's central directory before the stream is
		/// closed.
		/// </summary>
		private static void ZipFileList(string[] fileList, string zipedFile)
		{
			string directoryName = Path.GetDirectoryName(zipedFile);
			if (!Directory.Exists(directoryName))
			{
				Directory.CreateDirectory(directoryName);
			}
			Crc32 crc = new Crc32();
			ZipOutputStream zipOutputStream = new ZipOutputStream((Stream)File.Create(zipedFile));
			zipOutputStream.SetLevel(6);
			foreach (string file in fileList)
			{
				if (File.Exists(file))
				{
					AppendZipFile(file, crc, zipOutputStream);
				}
			}
			zipOutputStream.Finish();
			zipOutputStream.Close();
		}

		/// <summary>
		/// Each entry is named by the file name alone, so folder structure is dropped. The whole
		/// file is read into memory and its CRC is computed from that buffer. Any failure skips the
		/// file silently.
		/// </summary>
		private static void AppendZipFile(string filePath, Crc32 crc, ZipOutputStream OutPutStream)
		{
			try
			{
				FileStream fileStream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				byte[] data = new byte[fileStream.Length];
				fileStream.Read(data, 0, data.Length);
				ZipEntry zipEntry = new ZipEntry(Path.GetFileName(filePath));
				zipEntry.DateTime = DateTime.Now;
				zipEntry.Size = fileStream.Length;
				fileStream.Close();
				crc.Reset();
				crc.Update(data);
				zipEntry.Crc = crc.Value;
				OutPutStream.PutNextEntry(zipEntry);
				OutPutStream.Write(data, 0, data.Length);
			}
			catch
			{
			}
		}
	}
}

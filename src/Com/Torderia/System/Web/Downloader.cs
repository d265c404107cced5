/*
 * Downloads one URL into a file under a base directory as a resumable task, writing to a side file
 * derived from the target path and moving it into place once the copy ends. doWork calls download,
 * which sends the request through request (range resume, redirect, error handling), lets
 * negotiateFileName replace the name from a response header, fixes the final path with
 * prepareFilePath and streams the body through saveResponse and copyResponseStream. The counters
 * m_lReceived and m_lTotal survive between runs, so a later Download after an abort can continue
 * with a range request. Timing fields feed ElapsedTime and RemainingTime, and onAbort uses the
 * request and response kept in fields to interrupt work in progress.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Threading;
using System.Net;
using System.Diagnostics;


namespace Com.Torderia.System.Web
{
	/// <summary>
	/// Defines procedure for handling file download.
	/// </summary>
	public class Downloader: Task
		,Com.Torderia.System.Web.ISaveableWebContent
	{
		private string m_BaseDirectoryName;
		/// <summary>
		/// Cleared in request when the server answers 403, 404, 410 or 503, so a later download
		/// returns before sending anything.
		/// </summary>
		private string m_sUriAddressString;
		private string m_sReferer;
		/// <summary>
		/// Decides whether an existing target is reported, skipped when unchanged, or avoided by
		/// numbering a new name.
		/// </summary>
		private ExistingFileMode m_ExistingFileMode;
		private object m_Data;
		/// <summary>
		/// Minimum gap in milliseconds, measured with Environment.TickCount, between two progress
		/// reports.
		/// </summary>
		private int m_iProgressInterval;

		/// <summary>
		/// Cookies sent with every request.
		/// </summary>
		protected string m_EmbededCookies;
		/// <summary>
		/// User agent sent with every request.
		/// </summary>
		protected string m_sUserAgent;

		private string m_oFileName;
		private string m_oFileExtension;
		private string m_FilePath;
		/// <summary>
		/// Target path plus a suffix from the string resources; the body is written here and moved
		/// to m_FilePath only after copying.
		/// </summary>
		private string m_sPreliminaryFilePath;

		private DateTime m_StartTime;
		/// <summary>
		/// DateTime.MinValue means no transfer segment is running; RemainingTime adds the running
		/// segment only when this is set.
		/// </summary>
		private DateTime m_SegmentStart;
		/// <summary>
		/// Sum of finished segments; doWork adds each segment once it ends.
		/// </summary>
		private TimeSpan m_oTime;

		/// <summary>
		/// Total size in bytes; zero or less means the size is unknown.
		/// </summary>
		private long m_lTotal;
		/// <summary>
		/// Bytes already written to the side file, kept across runs so request can ask only for the
		/// rest.
		/// </summary>
		private long m_lReceived;
		private int m_iBytesPerSecond;

		/// <summary>
		/// Held only while a request is pending so onAbort can call Abort on it.
		/// </summary>
		private HttpWebRequest m_oHttpWebRequest;
		private HttpWebResponse m_oHttpWebResponse;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="baseDirectoryName">Name of the directory for saving downloaded files.</param>
		/// <param name="fileName">Optional. Name of the target file.
		/// When empty, it is taken from the URL.</param>
		/// <param name="url">URL for download.</param>
		/// <param name="sReferer">Optional. Referer value for all requests.</param>
		/// <param name="existingFileMode">Handling of an already existing target file.</param>
		/// <param name="Data">Additional data.</param>
		public Downloader( 
			  	string baseDirectoryName
			, string fileName
			, string url
			, string sReferer
			, ExistingFileMode existingFileMode
			, object Data
			)
		{
			this.m_EmbededCookies = string.Empty;
			this.m_iProgressInterval = 200;
			this.m_BaseDirectoryName = baseDirectoryName;
			this.m_sUriAddressString = url;
			this.m_sReferer = sReferer;
			this.m_ExistingFileMode = existingFileMode;
			this.m_Data = Data;
			this.m_StartTime = DateTime.Now;

			fileName = Torderia.Formatting.String.save( fileName, '_' );
			if( string.IsNullOrEmpty( fileName ) && !string.IsNullOrEmpty( url ) )
			{
				Uri UriForUrl = new Uri( url );
				if 
					( 0
					<
						UriForUrl.Segments.Length
					)
				{
					fileName = Uri.UnescapeDataString( UriForUrl.Segments[UriForUrl.Segments.Length-1]);
				}
				else
				{
					fileName = UriForUrl.GetComponents( UriComponents.Path, UriFormat.Unescaped );
				}
			}

			// With "a b.zip" the extension becomes "zip" and FilePath also sets the side-file
			// path; with no name both stay unset until a later prepareFilePath call.
			this.m_oFileName = fileName;
			if( !string.IsNullOrEmpty( m_oFileName ) )
			{
				// first determine extension, then assign path.

				this.m_oFileExtension = Path.GetExtension( m_oFileName ).TrimStart( '.' );

				FilePath = Path.Combine( baseDirectoryName, m_oFileName );
			}

			m_sUserAgent = StringResources.Get( 8343 );

			m_oTime = TimeSpan.Zero;
		}

		/// <summary>
		/// Work of the task: downloads the URL. Do not extend.
		/// </summary>
		protected override bool doWork( object oState )
		{
			// A cleared start time is set again when a run begins.
			if( DateTime.MinValue == m_StartTime )
			{
				m_StartTime = DateTime.Now;
			}

			download( m_sUriAddressString );

			// Closes the timing segment opened in download, so ElapsedTime grows only by time
			// spent receiving and RemainingTime stops adding a live segment.
			if( DateTime.MinValue != m_SegmentStart )
			{
				m_oTime = m_oTime.Add( ( DateTime.Now - m_SegmentStart ) );

				m_SegmentStart = DateTime.MinValue;
			}

			return base.doWork( oState );
		}

		/// <summary>
		/// Method called in event <see cref="Task.OnAbort"/>. Do not extend.
		/// </summary>
		protected override void onAbort( EventArgs e )
		{
			// Aborting the pending request and closing the response makes a blocked GetResponse or
			// stream read end, so the worker can leave download.
			if( null != m_oHttpWebRequest )
			{
				m_oHttpWebRequest.Abort();
			}

			if( null != m_oHttpWebResponse )
			{
				m_oHttpWebResponse.Close();
			}

			base.onAbort(e);
		}

		/// <summary>
		/// Execute this method to run the downloader.
		/// Do not extend.
		/// </summary>
		public bool Download()
		{
			// An aborted run is reset before Run, while the byte counters stay in fields, so the
			// next request can ask for a range.
			if( FinishStatus == FinishingStatus.Aborted )
			{
				resetState();
			}
			return Run();
		}

		/// <summary>
		/// Finishes the download as failed.
		/// </summary>
		public void Fail()
		{
			Finish( false );
		}

		/// <summary>
		/// Terminates the download with an exception.
		/// </summary>
		public void Fail( Exception e )
		{
			((ITask)this).Terminate( false, e );
		}

		/// <summary>
		/// Called when the target file already exists.
		/// </summary>
		protected virtual void onExistingFile()
		{

		}

		/// <summary>
		/// Downloads the given URL into the target file.
		/// </summary>
		private void download( string sUrl )
		{
			// An existing target counts only in Default mode; it triggers onExistingFile and later
			// stops request failures from failing the task.
			bool bExists = ExistingFileMode.Default == m_ExistingFileMode && File.Exists( m_FilePath );

			if( bExists )
			{
				onExistingFile();
			}

			// An empty URL, e.g. cleared after a 404, ends the attempt with nothing sent.
			if( string.IsNullOrEmpty( sUrl ) )
			{
				return;
			}

			WebRequest oWebRequest = WebRequest.Create( sUrl );
			// A scheme that does not yield an HttpWebRequest is saved in one pass, with no range
			// resume, redirect handling or unchanged-file check.
			if( null == ( oWebRequest as HttpWebRequest ) )
			{
				WebResponse oWebResponse = getResponse( oWebRequest );
				try
				{
					string sPath = prepareFilePath();
					if( ensureDirectory( sPath ) )
					{
						saveResponse( oWebResponse, sPath, false );
					}
				}
				finally
				{
					m_oHttpWebResponse = null;
					if( null != oWebResponse )
					{
						oWebResponse.Close();
					}
				}
				return;
			}

			// Null means nothing to save: either the file was already complete or request has
			// already handled the error.
			HttpWebResponse oHWebResponse = request( (HttpWebRequest)oWebRequest );
			if( null == oHWebResponse )
			{
				// Fails only when the target was not already present and the download is
				// incomplete or of unknown size; e.g. received 500 of 500 gives no failure.
				if( !bExists
				&&	( m_lReceived < m_lTotal || 0 >= m_lTotal )
				)
				{
					Fail();
				}
				return;
			}

			m_oHttpWebResponse = oHWebResponse;
			try
			{
				// Opens the timing segment that doWork closes after download returns.
				m_SegmentStart = DateTime.Now;
				string sPath = prepareFilePath();

				// A previous download counts as unchanged when its creation time equals the
				// server's Last-Modified and its length equals the content length; saveResponse
				// sets that creation time, so a repeated run skips the transfer.
				if( ExistingFileMode.SkipUnchanged == m_ExistingFileMode
				||	ExistingFileMode.Default == m_ExistingFileMode
				)
				{
					if( !string.IsNullOrEmpty( sPath ) && File.Exists( sPath ) )
					{
						FileInfo oFileInfoPreviousDownload = new FileInfo( sPath );
						if 
							( oFileInfoPreviousDownload.CreationTime
								== oHWebResponse.LastModified
							&&	oHWebResponse.ContentLength
								== oFileInfoPreviousDownload.Length
							)
						{
							return ;
						}
					}
				}

				if( ensureDirectory( sPath ) )
				{
					// A 206 reply means the body holds only the rest of the file, so it is
					// appended to the side file instead of replacing it.
					saveResponse( oHWebResponse, sPath, HttpStatusCode.PartialContent == oHWebResponse.StatusCode );
				}
			}
			finally
			{
				oHWebResponse.Close();
				m_oHttpWebResponse = null;
			}
		}

		/// <summary>
		/// Requests the given location, resolved against the URL of the download.
		/// </summary>
		protected HttpWebResponse requestLocation( string sLocation )
		{
			// The location is resolved against the original download URL, so relative redirect
			// targets work.
			WebRequest oWebRequest = WebRequest.Create( new Uri( new Uri( m_sUriAddressString ), sLocation ) );
			return request( (HttpWebRequest)oWebRequest );
		}

		/// <summary>
		/// Prepares and sends the request, continuing an interrupted download if possible.
		/// </summary>
		protected HttpWebResponse request( HttpWebRequest oWebRequest )
		{
			HttpWebResponse oWebResponse = null;

			// A complete download (received equals a positive total) sends no request and returns
			// null.
			if( m_lReceived == m_lTotal && 0 < m_lTotal )
			{
				return oWebResponse;
			}

			// A count above the total cannot be continued, so the download restarts from zero.
			if( m_lReceived > m_lTotal )
			{
				m_lReceived = 0;
			}

			try
			{
				try
				{
					oWebRequest.Timeout = 10000;
					oWebRequest.Method = StringResources.Get( 8482 );
					oWebRequest.KeepAlive = false;

					if( !string.IsNullOrEmpty( m_sUserAgent ) )
					{
						oWebRequest.UserAgent = m_sUserAgent;
					}

					if( !string.IsNullOrEmpty( m_sReferer ) )
					{
						oWebRequest.Referer = Uri.EscapeUriString( m_sReferer );
					}
					else
					{
						oWebRequest.Referer = oWebRequest.RequestUri.GetLeftPart( UriPartial.Path );
					}

					if( !string.IsNullOrEmpty( m_EmbededCookies ) )
					{
						oWebRequest.Headers.Add( HttpRequestHeader.Cookie, m_EmbededCookies );
					}

					// A range is requested only when both counters are positive; a total above
					// int.MaxValue does not fit the int overload, so the download restarts from
					// zero instead.
					if( 0 < m_lReceived && 0 < m_lTotal )
					{
						if( m_lTotal <= int.MaxValue )
						{
							oWebRequest.AddRange( (int)m_lReceived, (int)m_lTotal );
						}
						else
						{
							m_lReceived = 0;
						}
					}

					m_oHttpWebRequest = oWebRequest;
					oWebResponse = getResponse( oWebRequest ) as HttpWebResponse;

					// A running task whose content type contains the string from the resources is
					// failed and gets no body.
					if( ((ITask)this).IsRunning()
					&&	null != oWebResponse.ContentType
					&&	oWebResponse.ContentType.Contains( StringResources.Get( 9978 ) )
					)
					{
						Fail();
						oWebResponse.Close();
						oWebResponse = null;
						return null;
					}

					// May replace m_oFileName and m_oFileExtension before download calls
					// prepareFilePath.
					this.negotiateFileName( oWebResponse );
					m_oHttpWebRequest = null;

					long lContentLength = oWebResponse.ContentLength;
					// On a resumed 206 reply the content length covers only the rest, so the total
					// is taken from it only on a fresh start or while unknown.
					if( 0 < lContentLength
					&&	( 0 == m_lReceived || 0 == m_lTotal )
					)
					{
						TotalLength = lContentLength;
					}

					HttpStatusCode eStatusCode = oWebResponse.StatusCode;
					// A full 200 reply means the server ignored the range, so counting starts
					// again from zero.
					if( HttpStatusCode.OK == eStatusCode )
					{
						m_lReceived = 0;
					}
					else if( HttpStatusCode.PartialContent != eStatusCode )
					{
						// A 302 reply is followed by a new request to the address in the header
						// named by the resources, recursively, so chained redirects are followed
						// too.
						if( HttpStatusCode.Found == eStatusCode )
						{
							string sLocation = oWebResponse.GetResponseHeader( StringResources.Get( 9997 ) );
							oWebResponse.Close();
							return requestLocation( sLocation );
						}

						setStatusMessage( oWebResponse.StatusDescription );
						Fail();
						oWebResponse.Close();
						oWebResponse = null;
					}
				}
				catch( WebException e )
				{
					m_oHttpWebRequest = null;
					oWebResponse = e.Response as HttpWebResponse;
					if( null != oWebResponse )
					{
						setStatusMessage( e.Message );
						HttpStatusCode eStatusCode = oWebResponse.StatusCode;
						// These statuses clear the URL and the count so later runs do not retry;
						// other HTTP errors keep them for a retry.
						if( HttpStatusCode.Forbidden == eStatusCode
						||	HttpStatusCode.NotFound == eStatusCode
						||	HttpStatusCode.Gone == eStatusCode
						||	HttpStatusCode.ServiceUnavailable == eStatusCode
						)
						{
							m_lReceived = 0;
							m_sUriAddressString = string.Empty;
						}
						Fail( e );
					}
					oWebResponse = null;
				}
				catch( Exception e )
				{
					m_oHttpWebRequest = null;
					Log.Error( StringResources.Get( 10014 ), e );
					Fail( e );
				}
			}
			finally
			{
				// Clears the request in every path so onAbort never aborts a request that has
				// already finished.
				m_oHttpWebRequest = null;
			}

			return oWebResponse;
		}

		/// <summary>
		/// Gets the response of a prepared request.
		/// </summary>
		protected virtual WebResponse getResponse( WebRequest oWebRequest )
		{
			WebResponse oWebResponse = oWebRequest.GetResponse();
			return oWebResponse;
		}

		#region Aggregate WebResponse Streaming

		/// <summary>
		/// Copies the response stream into the target, reporting progress.
		/// </summary>
		private void copyResponseStream( WebResponse oWebResponse, Stream oTarget, bool bResume )
		{
			using( Stream oSource = oWebResponse.GetResponseStream() )
			{
				// The expected size comes from the response only on a fresh, non-resumed copy with
				// a known total; otherwise the stored total is used.
				long lExpected = oWebResponse.ContentLength;
				if( !bResume && 0 < m_lTotal )
				{
					TotalLength = lExpected;
				}
				else
				{
					lExpected = m_lTotal;
				}

				// A fixed expectation of 20971520 bytes keeps the percentage division defined when
				// the size is unknown.
				if( 0 == lExpected )
				{
					lExpected = 20971520L;
				}

				long lReceived = m_lReceived;
				long lLastReceived = lReceived;
				int iLastTick = Environment.TickCount;
				byte[] aBuffer = new byte[4096];
				int iRead;

				do
				{
					try
					{
						iRead = oSource.Read( aBuffer, 0, 4096 );
					}
					catch( IOException e )
					{
						iRead = 0;
						Fail();
						if( !isStopping() )
						{
							Log.Error( StringResources.Get( 10053 ), e );
						}
					}

					if( 0 < iRead )
					{
						oTarget.Write( aBuffer, 0, iRead );
						lReceived += iRead;
						m_lReceived = lReceived;
						int iNow = Environment.TickCount;
						// E.g. 1048576 of 4194304 bytes gives 25 percent.
						int iPercent = (int)( lReceived * 100L / lExpected );

						if( 0 >= lExpected && 50 <= iPercent )
						{
							lExpected *= 2;
						}

						// Reports at 100 percent or once m_iProgressInterval milliseconds have
						// passed; e.g. 81920 bytes in 200 ms gives 409600 bytes per second.
						if( 100 == iPercent || iNow - iLastTick >= m_iProgressInterval )
						{
							if( 0 < iNow - iLastTick )
							{
								m_iBytesPerSecond = (int)( ( lReceived - lLastReceived ) * 1000L / ( iNow - iLastTick ) );
								lLastReceived = lReceived;
							}

							DownloadProgress oProgress = new DownloadProgress( iPercent, this );
							// While a pause is requested, progress is reported again after each
							// wait; a cancel or stop request ends the wait at once.
							do
							{
								((ITask)this).ReportProgress( oProgress );

								if( oProgress.IsCancelRequested() )
								{
									cancel();
									break;
								}

								if( isStopping() )
								{
									break;
								}

								if( oProgress.IsPauseRequested() )
								{
									Wait( 3 );
								}
							}
							while( oProgress.IsPauseRequested() );

							iLastTick = iNow;
						}
					}
				}
				while( !isStopping() && 0 < iRead );

				// With an unknown total, what was received becomes the total and a final 100
				// percent report is sent.
				if( ((ITask)this).IsRunning() && 0 >= m_lTotal )
				{
					TotalLength = m_lReceived;
					((ITask)this).ReportProgress( new DownloadProgress( 100, this ) );
				}
			}
		}

		/// <summary>
		/// Saves the response into the incomplete download file,
		/// then moves it to <paramref name="sPath"/>.
		/// </summary>
		private void saveResponse( WebResponse oWebResponse, string sPath, bool bResume )
		{
			try
			{
				long lContentLength = oWebResponse.ContentLength;
				if( !bResume && 0 < lContentLength )
				{
					TotalLength = lContentLength;
				}

				// A known total is checked against free space before the side file is opened.
				if( 0 < m_lTotal && !hasEnoughFreeSpace() )
				{
					Fail();
					return;
				}

				FileMode eFileMode;
				if( bResume )
				{
					eFileMode = FileMode.OpenOrCreate;
				}
				else
				{
					eFileMode = FileMode.Create;
				}

				using( FileStream oFileStream = new FileStream( m_sPreliminaryFilePath, eFileMode ) )
				{
					// If the side file is shorter than the count, e.g. 500 bytes against 800, the
					// count drops to 500 and writing continues at the end of the file.
					if( bResume )
					{
						if( oFileStream.Length < m_lReceived )
						{
							oFileStream.Position = oFileStream.Length;
							m_lReceived = oFileStream.Position;
						}
						oFileStream.Position = m_lReceived;
					}

					this.copyResponseStream( oWebResponse, oFileStream, bResume );

					HttpWebResponse oHWebResponse = oWebResponse as HttpWebResponse;
					if( null != oHWebResponse )
					{
						// Copying Last-Modified onto the file lets the unchanged check in download
						// match on a later run.
						FileHelper.SetCreationTime( oFileStream, oHWebResponse.LastModified );
						FileHelper.SetLastWriteTime( oFileStream, oHWebResponse.LastModified );
					}
				}

				// If the old target cannot be deleted, the side file stays where it is and no move
				// is attempted.
				if( File.Exists( sPath ) && !FileHelper.TryDelete( sPath ) )
				{
					return;
				}

				File.Move( m_sPreliminaryFilePath, sPath );
			}
			catch( Exception e )
			{
				if( !isStopping() )
				{
					// Errors while stopping are not reported; otherwise a complete count does not
					// fail the task.
					if( m_lReceived != m_lTotal )
					{
						Fail();
					}

					if( e is IOException )
					{
						hasEnoughFreeSpace();
					}

					Log.Error( StringResources.Get( 10053 ), e );
				}
			}
		}

		#endregion // Aggregate WebResponse Streaming

		/// <summary>
		/// Checks whether the drive of the target file can hold the whole download.
		/// </summary>
		private bool hasEnoughFreeSpace()
		{
			try
			{
				DriveInfo oDriveInfo = new DriveInfo( Path.GetPathRoot( m_FilePath ) );
				// An unknown total passes; any error reading the drive counts as not enough space.
				if( 0 < m_lTotal && oDriveInfo.AvailableFreeSpace < m_lTotal )
				{
					return false;
				}
			}
			catch( Exception )
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Creates the directory of the file if it doesn't exist.
		/// </summary>
		private bool ensureDirectory( string sPath )
		{
			FileInfo oFileInfo = new FileInfo( sPath );
			bool bExists = oFileInfo.Directory.Exists;
			if( !bExists )
			{
				// A missing directory is created only when its drive root exists and the directory
				// is not that root; otherwise the task records DriveNotFoundException and fails.
				if( oFileInfo.Directory.Root.Exists
				&&	!oFileInfo.Directory.Equals( oFileInfo.Directory.Root )
				)
				{
					oFileInfo.Directory.Create();
					bExists = true;
				}
				else
				{
					((ITask)this).SetError( new DriveNotFoundException() );
					Fail();
				}
			}
			return bExists;
		}

		/// <summary>
		/// Builds a valid path for the target file and assigns <see cref="FilePath"/>.
		/// </summary>
		private string prepareFilePath()
		{
			string sName = m_oFileName;
			char[] aInvalidChars = Path.GetInvalidFileNameChars();
			// Invalid file name characters become spaces and the name is cut to 250 characters;
			// e.g. "a/b.txt" becomes "a b.txt".
			int iLength = Math.Min( 250, sName.Length );
			StringBuilder oBuilder = new StringBuilder( iLength );
			for( int i = 0; i < iLength; i++ )
			{
				char ch = sName[i];
				if( 0 <= Array.IndexOf( aInvalidChars, ch ) )
				{
					oBuilder.Append( ' ' );
				}
				else
				{
					oBuilder.Append( ch );
				}
			}

			sName = oBuilder.ToString();
			string sExtension = m_oFileExtension;
			if( string.IsNullOrEmpty( sExtension ) )
			{
				sExtension = Path.GetExtension( sName );
			}
			else
			{
				sExtension = '.' + sExtension;
			}

			// Drops an extension already in the name so it is not added twice; "a b.txt" with
			// "txt" gives "a b", then the path ends in "a b.txt".
			if( sName.EndsWith( sExtension, StringComparison.CurrentCultureIgnoreCase ) )
			{
				sName = Path.GetFileNameWithoutExtension( sName );
			}

			string sDirectory = m_BaseDirectoryName;
			string sPath = Path.Combine( sDirectory, sName + sExtension );
			if( 255 < sPath.Length )
			{
				// Shortens the name so directory, separator, name and extension fit within 255
				// characters.
				int iNameLength = 255 - sExtension.Length - 1 - sDirectory.Length;
				sName = sName.Substring( 0, iNameLength );
				sPath = Path.Combine( sDirectory, Path.ChangeExtension( sName, sExtension ) );
			}

			if( ExistingFileMode.Rename == m_ExistingFileMode )
			{
				int iNumber = 1;
				// Numbered names are tried only on a fresh start; a resumed download keeps its
				// path, so the side file still matches.
				if( 0 == m_lReceived )
				{
					while( File.Exists( sPath ) )
					{
						sPath = Path.Combine( sDirectory, string.Format( StringResources.Get( 10086 ), sName, iNumber, sExtension ) );
						iNumber++;
					}
				}
			}

			// Setting FilePath also moves the side-file path, so saveResponse writes next to the
			// chosen target.
			FilePath = sPath;
			return m_FilePath;
		}

		/// <summary>
		/// Takes the file name from the response header, decoding it when needed.
		/// </summary>
		private void negotiateFileName( HttpWebResponse oWebResponse )
		{
			string sDisposition = oWebResponse.GetResponseHeader( StringResources.Get( 10109 ) );
			if( string.IsNullOrEmpty( sDisposition ) )
			{
				return;
			}

			Trace.WriteLine( StringResources.Get( 10180 ) + BitConverter.ToString( Encoding.Unicode.GetBytes( sDisposition ), 0 ) );

			// Characters of 256 or more mean the header is already decoded text and is used as it
			// is.
			bool bUnicode = false;
			byte[] aBytes = new byte[sDisposition.Length];
			for( int i = 0; i < sDisposition.Length; i++ )
			{
				char ch = sDisposition[i];
				if( 256 <= ch )
				{
					bUnicode = true;
				}
				else
				{
					// Otherwise each character is taken as one raw byte, so the header can be
					// decoded again with a real encoding.
					aBytes[i] = (byte)sDisposition[i];
				}
			}

			string sHeader;
			if( bUnicode )
			{
				sHeader = sDisposition;
			}
			else
			{
				// The primary decoding uses the response character set, or UTF-8 when it is
				// missing or unknown; the alternative is Encoding.Default, or UTF-8 when the
				// primary already is Default.
				Encoding oEncoding = Encoding.UTF8;
				string sCharacterSet = string.Empty;
				if( !string.IsNullOrEmpty( oWebResponse.CharacterSet ) )
				{
					sCharacterSet = oWebResponse.CharacterSet;
				}

				if( !string.IsNullOrEmpty( sCharacterSet ) )
				{
					try
					{
						oEncoding = Encoding.GetEncoding( sCharacterSet );
					}
					catch( Exception )
					{
					}
				}

				string sPrimary = oEncoding.GetString( aBytes );
				Encoding oAlternativeEncoding = Encoding.Default;
				if( oEncoding.Equals( Encoding.Default ) )
				{
					oAlternativeEncoding = Encoding.UTF8;
				}

				string sAlternative = oAlternativeEncoding.GetString( aBytes );
				// If the alternative only reproduces the raw header, a third encoding from the
				// resources is tried and kept when it yields no '?'.
				if( sAlternative.Equals( sDisposition ) )
				{
					try
					{
						Encoding oFallbackEncoding = Encoding.GetEncoding( StringResources.Get( 10148 ) );
						if( !oAlternativeEncoding.Equals( oFallbackEncoding ) )
						{
							string sFallback = oFallbackEncoding.GetString( aBytes );
							if( sFallback.IndexOf( '?' ) < 0 )
							{
								sAlternative = sFallback;
							}
						}
					}
					catch
					{
					}
				}

				Trace.WriteLine( string.Format( StringResources.Get( 10221 ), oEncoding.WebName ) + sPrimary );
				Trace.WriteLine( string.Format( StringResources.Get( 10221 ), oAlternativeEncoding.WebName ) + sAlternative );

				// The alternative wins only when the primary has replacement or '?' characters and
				// the alternative has no '?'.
				if( ( 0 <= sPrimary.IndexOf( '\uFFFD' ) || 0 <= sPrimary.IndexOf( '?' ) )
				&&	sAlternative.IndexOf( '?' ) < 0
				)
				{
					sHeader = sAlternative;
				}
				else
				{
					sHeader = sPrimary;
				}
			}

			foreach( string sPart in sHeader.Split( ';' ) )
			{
				if( !sPart.Trim().StartsWith
					(	 StringResources.Get( 10161 )
					, StringComparison.InvariantCultureIgnoreCase
					)
				)
				{
					continue;
				}

				// Skips the token and one more character after it, then strips quotes and spaces;
				// the first part with a non-empty value sets the name.
				string sName =
					sPart.Trim().Substring( StringResources.Get( 10161 ).Length + 1 ).Trim( '"' ).Trim( );
				if( string.IsNullOrEmpty( sName ) )
				{
					continue;
				}

				string sExtension = Path.GetExtension( sName ).TrimStart( '.' );
				if( !string.IsNullOrEmpty( sExtension ) )
				{
					m_oFileExtension = sExtension;
				}

				m_oFileName = sName;
				return;
			}
		}

		string ISaveableWebContent.Url { get { return m_sUriAddressString; } }

		string ISaveableWebContent.FilePath { get { return m_FilePath; } }

		/// <summary>
		/// Path of the downloaded file; also sets the path of the incomplete download.
		/// </summary>
		public string FilePath
		{
			set
			{
				m_FilePath = value;
				m_sPreliminaryFilePath = m_FilePath + StringResources.Get( 10272 );
			}
		}

		long ISaveableWebContent.TotalBytes { get { return m_lTotal; } }

		private long TotalLength
		{
			set
			{
				// The total is written only when it actually changes.
				if( value != m_lTotal )
				{
					m_lTotal = value;
				}
			}
		}

		long ISaveableWebContent.ReceivedBytes { get { return m_lReceived; } }

		int ISaveableWebContent.BytesPerSecond { get { return m_iBytesPerSecond; } }

		DateTime ISaveableWebContent.StartTime { get { return m_StartTime; } }

		/// <summary>
		/// Time spent downloading.
		/// </summary>
		public TimeSpan ElapsedTime { get { return m_oTime; } }

		TimeSpan ISaveableWebContent.RemainingTime
		{
			get
			{
				// Gives zero until both counters are positive, which also avoids a zero rate in
				// the division below.
				if( 0 >= m_lReceived || 0 >= m_lTotal )
				{
					return TimeSpan.Zero;
				}

				TimeSpan oElapsed = m_oTime;
				if( DateTime.MinValue != m_SegmentStart )
				{
					oElapsed = oElapsed.Add( DateTime.Now.Subtract( m_SegmentStart ) );
				}

				double dSeconds = oElapsed.TotalSeconds;
				TimeSpan oRemaining;
				try
				{
					// Remaining bytes divided by the average rate so far; e.g. 2000000 of 10000000
					// bytes in 20 s gives 100000 bytes per second and 80 seconds.
					oRemaining = TimeSpan.FromSeconds( ( m_lTotal - m_lReceived ) / ( m_lReceived / dSeconds ) );
				}
				catch( OverflowException )
				{
					oRemaining = TimeSpan.Zero;
				}
				return oRemaining;
			}
		}
	}
}

/*
 * Runs a static message loop for one thread and exposes lazily cached facts about the running
 * application: its startup, executable and library paths and its company and product names. Run
 * records the thread id, then calls ProcessMessage until exitRequested is set, either by a message
 * whose code is WmQuit or by ExitThread, which passes the recorded id and WmQuit to SRI.I.
 * ProcessMessage raises Idle when its first SRI.I call returns false. The name properties fall
 * back from assembly attributes to file version info to the main type's namespace, and share
 * critSection with the version and main-type caches.
 */
namespace A;

using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Text;
using System.Threading;

public static class MessageLoopApplication
{
	private const int WmQuit = 18;

	/// <summary>
	/// Set by ExitThread or by a WmQuit message and never cleared, so once set, any later Run
	/// returns without processing anything.
	/// </summary>
	private static bool exitRequested;

	/// <summary>
	/// Filled by InitializeThread or Run; ExitThread reads it, so calling ExitThread before either
	/// passes 0.
	/// </summary>
	private static int threadId;

	private static string executablePath;

	private static string libraryPath;

	private static string startupPath;

	private static string companyName;

	private static string productName;

	private static FileVersionInfo appFileVersion;

	private static Type mainType;

	/// <summary>
	/// Guards the caches for file version, main type and both names; Monitor locks are re-entrant,
	/// so CompanyName can call ProductName and GetAppFileVersion can call GetAppMainType while
	/// already holding it.
	/// </summary>
	private static object critSection = new object();

	public static event ThreadExceptionEventHandler ThreadException;

	public static event EventHandler Idle;

	public static void InitializeThread()
	{
		threadId = SRI.vq();
	}

	public static void ExitThread()
	{
		exitRequested = true;
		bool flag = SRI.I(threadId, WmQuit, 0, 0);
	}

	public static void ProcessMessage()
	{
		SRI.c msg = default(SRI.c);
		// A false result raises Idle and calls SRI.I() before returning, so each such pass reaches
		// Idle subscribers once.
		if (!SRI.I(ref msg, SRI.nj, 0, 0, 0))
		{
			OnIdle(EventArgs.Empty);
			SRI.I();
			return;
		}
		bool unicode;
		// A message whose a field compares equal to IntPtr.Zero skips the SRI.I(HandleRef) check
		// and takes the Z path.
		if (!IntPtrInequality.Compare(msg.a, IntPtr.Zero))
		{
			unicode = false;
		}
		else
		{
			unicode = SRI.I(new HandleRef(null, msg.a));
		}
		// The flag picks the DL or Z call both here and again after SRI.I(ref msg), so both calls
		// for one message follow the same path.
		if (unicode)
		{
			SRI.DL(ref msg, SRI.nj, 0, 0);
		}
		else
		{
			SRI.Z(ref msg, SRI.nj, 0, 0);
		}
		// A WmQuit message ends the loop in Run and is not passed to the later calls.
		if (msg.b == WmQuit)
		{
			exitRequested = true;
			return;
		}
		SRI.I(ref msg);
		if (unicode)
		{
			SRI.DL(ref msg);
		}
		else
		{
			SRI.Z(ref msg);
		}
	}

	public static void Run()
	{
		// Overwrites any id set by InitializeThread, so ExitThread targets the thread that last
		// entered Run.
		threadId = SRI.vq();
		do
		{
			if (exitRequested)
			{
				break;
			}
			ProcessMessage();
		}
		while (!exitRequested);
	}

	public static void OnThreadException(Exception exception)
	{
		// Copying the delegate first means a subscriber removed on another thread between the null
		// check and the call cannot cause a null invocation.
		ThreadExceptionEventHandler handler = ThreadException;
		if (handler != null)
		{
			handler(Thread.CurrentThread, new ThreadExceptionEventArgs(exception));
		}
	}

	public static void OnIdle(EventArgs e)
	{
		EventHandler handler = Idle;
		if (handler != null)
		{
			handler(Thread.CurrentThread, e);
		}
	}

	internal static string GetFullPath(string path)
	{
		string result = path;
		// The all-files path discovery assert covers only the GetFullPath call; RevertAssert in
		// finally undoes it even when GetFullPath throws.
		FileIOPermission obj = new FileIOPermission(PermissionState.None);
		obj.AllFiles = FileIOPermissionAccess.PathDiscovery;
		obj.Assert();
		try
		{
			result = Path.GetFullPath(path);
		}
		finally
		{
			CodeAccessPermission.RevertAssert();
		}
		return result;
	}

	private static FileVersionInfo GetAppFileVersion()
	{
		lock (critSection)
		{
			// Cached after the first success; with no main type it reads version info of
			// ExecutablePath, otherwise of the module declaring the entry point, asserting read
			// and path discovery only around that call.
			if (appFileVersion == null)
			{
				Type type = GetAppMainType();
				if (type == null)
				{
					appFileVersion = FileVersionInfo.GetVersionInfo(ExecutablePath);
				}
				else
				{
					FileIOPermission obj = new FileIOPermission(PermissionState.None);
					obj.AllFiles = FileIOPermissionAccess.Read | FileIOPermissionAccess.PathDiscovery;
					obj.Assert();
					try
					{
						appFileVersion = FileVersionInfo.GetVersionInfo(type.Module.FullyQualifiedName);
					}
					finally
					{
						CodeAccessPermission.RevertAssert();
					}
				}
			}
		}
		return appFileVersion;
	}

	private static Type GetAppMainType()
	{
		lock (critSection)
		{
			if (mainType == null)
			{
				Assembly entryAssembly = Assembly.GetEntryAssembly();
				// With no entry assembly mainType stays null and the lookup repeats on the next
				// call, so callers must handle null.
				if (entryAssembly != null)
				{
					mainType = entryAssembly.EntryPoint.ReflectedType;
				}
			}
		}
		return mainType;
	}

	public static string StartupPath
	{
		get
		{
			if (startupPath == null)
			{
				// A 260-character buffer is filled by SRI.I and only its directory part is cached;
				// the PathDiscovery demand runs on every get, not only the first.
				StringBuilder stringBuilder = new StringBuilder(260);
				int errorCode = SRI.I(SRI.nj, stringBuilder, stringBuilder.Capacity);
				startupPath = Path.GetDirectoryName(stringBuilder.ToString());
			}
			new FileIOPermission(FileIOPermissionAccess.PathDiscovery, startupPath).Demand();
			return startupPath;
		}
	}

	public static string ExecutablePath
	{
		get
		{
			if (executablePath == null)
			{
				Assembly entryAssembly = Assembly.GetEntryAssembly();
				if (entryAssembly == null)
				{
					StringBuilder stringBuilder = new StringBuilder(260);
					int errorCode = SRI.I(SRI.nj, stringBuilder, stringBuilder.Capacity);
					executablePath = GetFullPath(stringBuilder.ToString());
				}
				else
				{
					string text = entryAssembly.EscapedCodeBase;
					Uri uri = new Uri(text);
					// When the code base's scheme equals the string from NAI.I(10308), the path
					// comes from SRI.I(text); any other scheme keeps the full URI text.
					if (uri.Scheme.Equals(NAI.I(10308)))
					{
						executablePath = SRI.I(text);
					}
					else
					{
						executablePath = uri.ToString();
					}
				}
			}
			// The demand applies only when the cached value has that same scheme, so other URIs
			// return without a permission check.
			Uri uri2 = new Uri(executablePath);
			if (uri2.Scheme.Equals(NAI.I(10308)))
			{
				new FileIOPermission(FileIOPermissionAccess.PathDiscovery, executablePath).Demand();
			}
			return executablePath;
		}
	}

	public static string LibraryPath
	{
		get
		{
			if (libraryPath == null)
			{
				// Uses the assembly holding this code rather than the entry assembly, so the
				// result can differ from ExecutablePath when this class lives in a library.
				Assembly executingAssembly = Assembly.GetExecutingAssembly();
				if (executingAssembly == null)
				{
					StringBuilder stringBuilder = new StringBuilder(260);
					int errorCode = SRI.I(SRI.nj, stringBuilder, stringBuilder.Capacity);
					executablePath = GetFullPath(stringBuilder.ToString());
				}
				else
				{
					string text = executingAssembly.EscapedCodeBase;
					Uri uri = new Uri(text);
					if (uri.Scheme.Equals(NAI.I(10308)))
					{
						libraryPath = SRI.I(text);
					}
					else
					{
						libraryPath = uri.ToString();
					}
				}
			}
			Uri uri2 = new Uri(libraryPath);
			if (uri2.Scheme.Equals(NAI.I(10308)))
			{
				new FileIOPermission(FileIOPermissionAccess.PathDiscovery, libraryPath).Demand();
			}
			return libraryPath;
		}
	}

	public static string CompanyName
	{
		get
		{
			lock (critSection)
			{
				// Tried in order: company attribute, trimmed file-version company, then the first
				// namespace segment of the main type, so Alpha.Beta.Gamma gives Alpha; an empty
				// namespace falls back to ProductName. If every step gives null, nothing is cached
				// and the search repeats on the next get.
				if (companyName == null)
				{
					Assembly entryAssembly = Assembly.GetEntryAssembly();
					if (entryAssembly != null)
					{
						object[] customAttributes = entryAssembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), inherit: false);
						if (customAttributes != null && customAttributes.Length > 0)
						{
							companyName = ((AssemblyCompanyAttribute)customAttributes[0]).Company;
						}
					}
					if (companyName == null || companyName.Length == 0)
					{
						companyName = GetAppFileVersion().CompanyName;
						if (companyName != null)
						{
							companyName = companyName.Trim();
						}
					}
					if (companyName == null || companyName.Length == 0)
					{
						Type type = GetAppMainType();
						if (type != null)
						{
							string text = type.Namespace;
							if (string.IsNullOrEmpty(text))
							{
								companyName = ProductName;
							}
							else
							{
								int num = text.IndexOf(".");
								if (num == -1)
								{
									companyName = text;
								}
								else
								{
									companyName = text.Substring(0, num);
								}
							}
						}
					}
				}
			}
			return companyName;
		}
	}

	public static string ProductName
	{
		get
		{
			lock (critSection)
			{
				// Same order as CompanyName but taking the last namespace segment:
				// Alpha.Beta.Gamma gives Gamma, a namespace with no dot or ending in a dot is used
				// whole, and an empty one gives the type name.
				if (productName == null)
				{
					Assembly entryAssembly = Assembly.GetEntryAssembly();
					if (entryAssembly != null)
					{
						object[] customAttributes = entryAssembly.GetCustomAttributes(typeof(AssemblyProductAttribute), inherit: false);
						if (customAttributes != null && customAttributes.Length > 0)
						{
							productName = ((AssemblyProductAttribute)customAttributes[0]).Product;
						}
					}
					if (productName == null || productName.Length == 0)
					{
						productName = GetAppFileVersion().ProductName;
						if (productName != null)
						{
							productName = productName.Trim();
						}
					}
					if (productName == null || productName.Length == 0)
					{
						Type type = GetAppMainType();
						if (type != null)
						{
							string text = type.Namespace;
							if (string.IsNullOrEmpty(text))
							{
								productName = type.Name;
							}
							else
							{
								int num = text.LastIndexOf(".");
								if (num != -1 && num < text.Length - 1)
								{
									productName = text.Substring(num + 1);
								}
								else
								{
									productName = text;
								}
							}
						}
					}
				}
			}
			return productName;
		}
	}
}

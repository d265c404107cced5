/*
 * Builds the application's directory paths once, when the class is first touched, and hands them
 * out through read-only static properties and a few path-building methods. Apart from the bin
 * directory, which comes from the executable's location, every path hangs off one root under the
 * machine-wide common application data folder, in a folder named by CompanyName() and then by
 * NAI.I(1005). Static readonly initializers run in textual order, so rootDirectory must stay
 * declared above every field that combines with it; moved below them, those fields would be built
 * from null.
 */
using System;
using System.IO;
using System.Reflection;
using A;

namespace renmeRen
{
	/// <summary>
	/// Basic directory and file system of a application.
	/// </summary>
	public static class AppDirectories
	{
		/// <summary>
		/// Taken from MessageLoopApplication.ExecutablePath, so it follows wherever the program
		/// runs from and is unrelated to rootDirectory.
		/// </summary>
		private static readonly string binDirectory = Path.GetDirectoryName(MessageLoopApplication.ExecutablePath);
		/// <summary>
		/// CompanyName() is called here during type initialization, so the root depends on the
		/// assembly's AssemblyCompany attribute as compiled.
		/// </summary>
		private static readonly string rootDirectory = PathHelper.CombinePath(
			Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
			CompanyName(), NAI.I(1005)
			);
		private static readonly string dataDirectory = PathHelper.CombinePath(rootDirectory, NAI.I(1012));
		/// <summary>
		/// This is the one field nested under dataDirectory rather than directly under
		/// rootDirectory.
		/// </summary>
		private static readonly string dataSubDirectory = PathHelper.CombinePath(dataDirectory, NAI.I(1029));
		private static readonly string sharedDirectory = PathHelper.CombinePath(rootDirectory, NAI.I(1064));
		private static readonly string commonDirectory = PathHelper.CombinePath(rootDirectory, NAI.I(1103));
		/// <summary>
		/// Each web* field is combined with rootDirectory itself, not with webDirectory, so any
		/// nesting between them rests only on the NAI.I values.
		/// </summary>
		private static readonly string webDirectory = PathHelper.CombinePath(rootDirectory, NAI.I(1156));
		private static readonly string webDataDirectory = PathHelper.CombinePath(rootDirectory, NAI.I(1185));
		private static readonly string webImagesDirectory = PathHelper.CombinePath(rootDirectory, NAI.I(1216));
		private static readonly string runtimeFileDirectory = PathHelper.CombinePath(rootDirectory, NAI.I(1253));
		private static readonly string dataFileDirectory = PathHelper.CombinePath(rootDirectory, NAI.I(1278));
		private static readonly string webTemplatesDirectory = PathHelper.CombinePath(rootDirectory, NAI.I(1295));
		private static readonly string webCommonDirectory = PathHelper.CombinePath(rootDirectory, NAI.I(1316));
		private static readonly string webResourceDirectory = PathHelper.CombinePath(rootDirectory, NAI.I(1357));
		private static readonly string webContentDirectory = PathHelper.CombinePath(rootDirectory, NAI.I(1398));
		private static readonly string webOutputDirectory = PathHelper.CombinePath(rootDirectory, NAI.I(1425));
		private static readonly string languageFileDirectory = PathHelper.CombinePath(rootDirectory, NAI.I(1438));
		private static readonly string dataTempDirectory = PathHelper.CombinePath(rootDirectory, NAI.I(1465));
		private static readonly string companyTempDirectory = PathHelper.CombinePath(rootDirectory, NAI.I(1500));

		/// <summary>
		/// Reads the AssemblyCompanyAttribute of the assembly running this code, without inherited
		/// attributes, and uses the first one found. Only when no such attribute exists does it
		/// fall back to MessageLoopApplication.CompanyName; an attribute declared with an empty
		/// company is returned as it is.
		/// </summary>
		static public string CompanyName()
		{
			Assembly instance = Assembly.GetExecutingAssembly();
			if (instance != null)
			{
				object[] results = instance.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
				if (results != null && results.Length > 0)
				{
					return ((AssemblyCompanyAttribute)results[0]).Company;
				}			
			}
			// not declared as assembly CompanyName.
			return MessageLoopApplication.CompanyName;
		}

		static public string RootDirectory
		{
			get { return rootDirectory; }
		}

		// bin folder
		static public string BinDirectory
		{
			get { return binDirectory; }
		}
		
		static public string BinSubDirectory
		{
			// Unlike the cached fields, this path is rebuilt on every read with Path.Combine.
			get { return Path.Combine(binDirectory, NAI.I(938)); }
		}

		static public string DataDirectory
		{
			get { return dataDirectory; }
		}

		static public string DataSubDirectory
		{
			get { return dataSubDirectory; }
		}

		static public string SharedDirectory
		{
			get { return sharedDirectory; }
		}

		static public string CommonDirectory
		{
			get { return commonDirectory; }
		}

		static public string DataFilePath(string name)
		{
			// The NAI.I(957) value is appended to the name before joining. RuntimeFilePath and
			// LanguageFilePath below add the same suffix, so one name maps to a file in each of
			// three directories.
			return PathHelper.CombinePath(dataFileDirectory, StringConcat2.Concat(name, NAI.I(957)));
		}

		static public string RuntimeFilePath(string name)
		{
			return PathHelper.CombinePath(runtimeFileDirectory, StringConcat2.Concat(name, NAI.I(957)));
		}

		static public string LanguageFilePath(string name)
		{
			return PathHelper.CombinePath(languageFileDirectory, StringConcat2.Concat(name, NAI.I(957)));
		}

		static public string DataTempDirectory
		{
			get { return dataTempDirectory; }
		}

		static public string CompanyTempDirectory
		{
			get { return companyTempDirectory; }
		}

		static public string DataItemPath(string name)
		{
			// The name is substituted into the composite format from NAI.I(966) by String.Format,
			// and the result goes under dataDirectory, not dataFileDirectory.
			return PathHelper.CombinePath(dataDirectory, String.Format(NAI.I(966), name));
		}

		static public string WebTemplatePath(string name)
		{
			// Path.Combine returns name alone when name is a rooted path, so an absolute name
			// escapes WebTemplatesDirectory.
			return Path.Combine(WebTemplatesDirectory, name);
		}

		static public string WebDirectory
		{
			get { return webDirectory; }
		}

		static public string WebDataDirectory
		{
			get { return webDataDirectory; }
		}

		static public string WebImagesDirectory
		{
			get { return webImagesDirectory; }
		}

		// web templates
		static public string WebTemplatesDirectory
		{
			get { return webTemplatesDirectory; }
		}

		static public string WebCommonDirectory
		{
			get { return webCommonDirectory; }
		}

		static public string WebResourceDirectory
		{
			get { return webResourceDirectory; }
		}

		static public string WebContentDirectory
		{
			get { return webContentDirectory; }
		}

		static public string WebOutputDirectory
		{
			get { return webOutputDirectory; }
		}

	}
}

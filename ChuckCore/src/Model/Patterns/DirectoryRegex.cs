using System;
using ChuckCore.Model.Datatypes;

namespace ChuckCore.Model.Patterns
{
	/// <summary>
	/// This class contains all information that is needed to find a directory based on
	/// a regex for this directory.
	/// </summary>
	public class DirectoryRegex
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DirectoryRegex"/> class.
		/// </summary>
		public DirectoryRegex()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DirectoryRegex"/> class.
		/// </summary>
		public DirectoryRegex(CRegistryPattern cRegistryKeyRegex)
		{
			RegistryKeyRegex = cRegistryKeyRegex;
		}

		/// <summary>
		/// overloaded constructor that passes both file and registry paths (optional)
		/// </summary>
		/// <param name="filePathRegex"></param>
		/// <param name="registryPartOfPath"></param>
		public DirectoryRegex(string filePathRegex, string registryPartOfPath = null)
		{
			if(string.IsNullOrEmpty(registryPartOfPath))
				foreach (RegistryHiveTypes registryHiveTypes in RegistryHives.AllRegistryHiveTypes)
				{
					if (filePathRegex.StartsWith(registryHiveTypes.ToString(), StringComparison.CurrentCultureIgnoreCase))
					{
						int i = filePathRegex.IndexOf('\\');
						string s = filePathRegex.Remove(0, i + 1);
						string[] split = s.Split('|');
						var cKeyRegex = new CRegistryKeyRegex(registryHiveTypes, split[0]);
						var cRegistryPattern = new CRegistryPattern(filePathRegex, cKeyRegex, split.Length > 1 ? split[1] : null);
                    	RegistryKeyRegex = cRegistryPattern;
						return;
					}
				}
			else
				foreach (RegistryHiveTypes registryHiveTypes in RegistryHives.AllRegistryHiveTypes)
				{
					if (registryPartOfPath.StartsWith(registryHiveTypes.ToString(), StringComparison.CurrentCultureIgnoreCase))
					{
						int i = registryHiveTypes.ToString().Length;
						string s = registryPartOfPath.Remove(0, i + 1);
						string[] split = s.Split('|');
						var cKeyRegex = new CRegistryKeyRegex(registryHiveTypes, split[0]);
						var cRegistryPattern = new CRegistryPattern(filePathRegex, cKeyRegex, split.Length > 1 ? split[1] : null);
                    	RegistryKeyRegex = cRegistryPattern;
						break;
					}
				}

			DirectoryFilesystemPathRegex = string.IsNullOrEmpty(filePathRegex) ? null : filePathRegex.Replace("/", "\\");
			if (DirectoryFilesystemPathRegex != null && !DirectoryFilesystemPathRegex.StartsWith("\\"))
				DirectoryFilesystemPathRegex = "\\" + DirectoryFilesystemPathRegex;
		}

		/// <summary>
		/// Gets or sets the directory filesystem path regex.
		/// </summary>
		/// <value>The directory filesystem path regex.</value>
		public string DirectoryFilesystemPathRegex { get; set; }

		/// <summary>
		/// Gets a value indicating whether [is filesystem regex].
		/// </summary>
		/// <value><c>true</c> if [is file system regex]; otherwise, <c>false</c>.</value>
		public bool IsFileSystemRegex
		{
			get
			{
				return !string.IsNullOrEmpty(DirectoryFilesystemPathRegex);
			}
		}

		/// <summary>
		/// Gets a value indicating whether [is registry regex].
		/// </summary>
		/// <value><c>true</c> if [is registry regex]; otherwise, <c>false</c>.</value>
		public bool IsRegistryRegex
		{
			get
			{
				return RegistryKeyRegex != null;
			}
		}

		/// <summary>
		/// Gets or sets the registry key regex.
		/// </summary>
		public CRegistryPattern RegistryKeyRegex { get; set; }

		public override string ToString()
		{
			if(IsRegistryRegex)
				return RegistryKeyRegex + (IsFileSystemRegex ? "/" + DirectoryFilesystemPathRegex : "");
			return DirectoryFilesystemPathRegex;
		}

        /// <summary>
        /// Generates the file path.
        /// </summary>
        /// <returns></returns>
	    public string GenerateFilePath()
	    {
            string s = "";
	        if (IsRegistryRegex)
                s = RegistryKeyRegex.GetKeyValue();
		    if (IsFileSystemRegex)
                s += DirectoryFilesystemPathRegex;

	        return s;
	    }
	}
}

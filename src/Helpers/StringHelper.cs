using System;

namespace PizzaCommander.Helpers
{
	/// <summary>
	/// Helpers for strings and file names.
	/// </summary>
	public static class StringHelper
	{
		/// <summary>
		/// Are both strings equal, ignoring their case?
		/// </summary>
		public static bool Compare(string stringA, string stringB)
		{
			return string.Equals(stringA, stringB, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// File name without its folder; both \ and / separate folders.
		/// </summary>
		/// <param name="pathFile">Path and file name, may be null</param>
		/// <param name="cutExtension">Remove the extension too?</param>
		/// <returns>File name, empty for a null or empty path</returns>
		public static string ExtractFilename(string pathFile, bool cutExtension)
		{
			if (string.IsNullOrEmpty(pathFile))
				return "";
			string filename = pathFile.Substring(pathFile.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
			int dot = filename.LastIndexOf('.');
			return cutExtension && dot >= 0 ? filename.Substring(0, dot) : filename;
		}

		/// <summary>
		/// Extension of a file name without its dot, empty when there is none.
		/// </summary>
		public static string GetExtension(string filename)
		{
			string name = ExtractFilename(filename, false);
			int dot = name.LastIndexOf('.');
			return dot < 0 ? "" : name.Substring(dot + 1);
		}
	}
}

using System;
using System.IO;

namespace PizzaCommander.Helpers
{
	/// <summary>
	/// Folders of the program's files, beside the program whatever the working directory.
	/// </summary>
	public static class Directories
	{
		/// <summary>
		/// Folder of the program itself.
		/// </summary>
		public static string ProgramDirectory
		{
			get { return AppDomain.CurrentDomain.BaseDirectory; }
		}

		/// <summary>
		/// Folder of the .x models.
		/// </summary>
		public static string ModelsDirectory
		{
			get { return Path.Combine(ProgramDirectory, "Models"); }
		}
	}
}

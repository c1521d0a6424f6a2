using System;
using System.IO;

namespace PizzaCommander.Helpers
{
	/// <summary>
	/// Writes the program's log to Log.txt beside the program.
	/// </summary>
	public static class Log
	{
		/// <summary>
		/// Appends a line with the time to the log.
		/// </summary>
		public static void Write(string text)
		{
			File.AppendAllText(Path.Combine(Directories.ProgramDirectory, "Log.txt"),
				DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text + Environment.NewLine);
		}
	}
}

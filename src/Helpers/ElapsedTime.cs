using System;
using System.Diagnostics;

namespace PizzaCommander.Helpers
{
	/// <summary>
	/// Time since the program started.
	/// </summary>
	public static class ElapsedTime
	{
		/// <summary>
		/// When the program started.
		/// </summary>
		private static readonly DateTime startTime = Process.GetCurrentProcess().StartTime;

		/// <summary>
		/// Milliseconds since the program started.
		/// </summary>
		public static float MsTotal
		{
			get { return (float)(DateTime.Now - startTime).TotalMilliseconds; }
		}
	}
}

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
		/// Milliseconds since the program started.
		/// </summary>
		public static float MsTotal
		{
			get { return (float)(DateTime.Now - Process.GetCurrentProcess().StartTime).TotalMilliseconds; }
		}
	}
}

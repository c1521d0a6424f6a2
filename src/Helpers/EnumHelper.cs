using System;
using System.Collections;
using System.Reflection;

namespace PizzaCommander.Helpers
{
	/// <summary>
	/// Helpers for enums.
	/// </summary>
	public static class EnumHelper
	{
		/// <summary>
		/// Members of an enum in their declared order, for foreach.
		/// </summary>
		/// <param name="enumType">Type of the enum</param>
		public static IEnumerable GetEnumerator(Type enumType)
		{
			foreach (FieldInfo field in enumType.GetFields(BindingFlags.Public | BindingFlags.Static))
				yield return field.GetValue(null);
		}
	}
}

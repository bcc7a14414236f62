#nullable enable

using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;


namespace Enterprise.Extensions
{
	public static class ListExtensions
	{


		/// <summary>
		/// Determines if this is a sublist of provided list.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="sublist"></param>
		/// <param name="list"></param>
		/// <returns></returns>
		public static bool IsSubsetOf<T>(this IEnumerable<T>? sublist, IEnumerable<T>? list)
		{
			if (sublist == null || list == null)
				return false;
			return !sublist.Except(list).Any();
		}
	}
}

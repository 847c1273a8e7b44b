using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Ordered selections of length items from a list, each item used at most once.
/// </summary>
public static class Permutations
{
	public static IEnumerable<IEnumerable<T>> GetPermutations<T>(IEnumerable<T> list, int length)
	{
		if (length == 1)
		{
			return list.Select(t => (IEnumerable<T>)new T[] { t });
		}
		return GetPermutations(list, length - 1).SelectMany(t => list.Where(e => !t.Contains(e)), (t1, t2) => t1.Concat(new T[] { t2 }));
	}
}

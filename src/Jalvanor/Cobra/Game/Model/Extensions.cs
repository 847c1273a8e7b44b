/*
 * Extension helpers for lists: an in-place cryptographic Fisher–Yates shuffle, random picks and
 * removals from one shared System.Random, front and back pops, and in-place replacement.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace JalvaNor.Cobra.Game.Model
{
	public static class Extensions
	{
		private static System.Random rnd = new System.Random();

		/// <summary>
		/// Fisher–Yates with cryptographic bytes. Four-byte draws at or above n*(uint.MaxValue/n) are
		/// redrawn so every remainder is equally likely, for lists of any size.
		/// </summary>
		public static void Shuffle<T>(this IList<T> list)
		{
			RNGCryptoServiceProvider provider = new RNGCryptoServiceProvider();
			int n = list.Count;
			while (n > 1)
			{                	
				byte[] box = new byte[4];
				uint draw;
				// With n = 3 the limit is 3 * 1431655765 = 4294967295, so only a draw of
				// uint.MaxValue is redrawn and each remainder keeps 1431655765 values.
				do { provider.GetBytes(box); draw = BitConverter.ToUInt32(box, 0); }
				while (!(draw < (uint)n * (UInt32.MaxValue / (uint)n)));

				int k = (int)(draw % (uint)n);
				n--;

				T value = list[k];
				list[k] = list[n];
				list[n] = value;
			}
		}

		/// <summary>
		/// Throws for an empty list: Next(0, 0) returns 0, and list[0] is out of range.
		/// </summary>
		public static T GetRandom<T>(this IList<T> list)
		{
			int randomIndex = rnd.Next(0, list.Count);
			return list[randomIndex];
		}

		public static T PopBack<T>(this IList<T> list)
		{
			// An empty list gives default(T) rather than an exception, the same as a stored
			// default value.
			T value = default(T);
			if (list.Count > 0)
			{
				value = list[list.Count - 1];
				list.RemoveAt(list.Count - 1);
			}

			return value;
		}

		public static T PopFront<T>(this IList<T> list)
		{
			T value = default(T);
			if (list.Count > 0)
			{
				value = list[0];
				list.RemoveAt(0);
			}

			return value;
		}

		public static T PopRandom<T>(this IList<T> list)
		{
			T value = default(T);
			if (list.Count > 0)
			{
				int index = rnd.Next(0, list.Count);
				value = list[index];
				list.RemoveAt(index);
			}

			return value;
		}

        /// <summary>
        /// Remove takes out the first occurrence, the same one IndexOf found, so newItem lands in
        /// that slot.
        /// </summary>
        public static bool Replace<T>(this IList<T> list, T newItem, T oldItem)
        {
            int oldIndex = list.IndexOf(oldItem);
            if (oldIndex >= 0)
            {
                list.Remove(oldItem);
                list.Insert(oldIndex, newItem);
                return true;
            }
            return false;
        }
	}
}

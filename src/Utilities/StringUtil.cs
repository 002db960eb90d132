using System;

namespace Sims3.Gameplay.Utilities
{
	public static class StringUtil
	{
		private const int kContainsAnyMaxStrings = 4;

		private static int[] sContainsAnyLengths = new int[kContainsAnyMaxStrings];
		private static string[] sContainsAnyFakeParams = new string[kContainsAnyMaxStrings];

		public static bool ContainsAny(string a, string b0)
		{
			// unfortunate hack since cannot pass empty strings as params
			sContainsAnyFakeParams[0] = b0;

			bool result = ContainsAny(a, sContainsAnyFakeParams, 1);

			// continues horrible hack to release refs to strings.
			sContainsAnyFakeParams[0] = null;

			return result;
		}

		public static bool ContainsAny(string a, string b0, string b1)
		{
			// unfortunate hack since cannot pass empty strings as params
			sContainsAnyFakeParams[0] = b0;
			sContainsAnyFakeParams[1] = b1;

			bool result = ContainsAny(a, sContainsAnyFakeParams, 2);

			// continues horrible hack to release refs to strings.
			sContainsAnyFakeParams[0] = null;
			sContainsAnyFakeParams[1] = null;

			return result;
		}

		public static bool ContainsAny(string a, string b0, string b1, string b2)
		{
			// unfortunate hack since cannot pass empty strings as params
			sContainsAnyFakeParams[0] = b0;
			sContainsAnyFakeParams[1] = b1;
			sContainsAnyFakeParams[2] = b2;

			bool result = ContainsAny(a, sContainsAnyFakeParams, 3);

			// continues horrible hack to release refs to strings.
			sContainsAnyFakeParams[0] = null;
			sContainsAnyFakeParams[1] = null;
			sContainsAnyFakeParams[2] = null;

			return result;
		}

		public static bool ContainsAny(string a, string b0, string b1, string b2, string b3)
		{
			// unfortunate hack since cannot pass empty strings as params
			sContainsAnyFakeParams[0] = b0;
			sContainsAnyFakeParams[1] = b1;
			sContainsAnyFakeParams[2] = b2;
			sContainsAnyFakeParams[3] = b3;

			bool result = ContainsAny(a, sContainsAnyFakeParams, 4);

			// continues horrible hack to release refs to strings.
			sContainsAnyFakeParams[0] = null;
			sContainsAnyFakeParams[1] = null;
			sContainsAnyFakeParams[2] = null;
			sContainsAnyFakeParams[3] = null;

			return result;
		}

		/// <summary>
		/// Passes the caller's array straight through. The matcher compacts usable strings toward
		/// the front of that array, so its contents can change.
		/// </summary>
		public static bool ContainsAny(string a, params string[] b)
		{
			return ContainsAny(a, b, b.Length);
		}

		/// <summary>
		/// Returns true if any of the first itemsToUse strings in b occurs in a. Matching ignores
		/// case for ASCII letters only. Null or empty strings in b, and strings longer than a, are
		/// skipped. An array longer than kContainsAnyMaxStrings throws even if itemsToUse is
		/// smaller.
		/// </summary>
		public static bool ContainsAny(string a, string[] b, int itemsToUse)
		{
			if (string.IsNullOrEmpty(a))
			{
				return false;
			}

			int toZlen = a.Length;

			int bLen = b.Length;

			if (bLen > kContainsAnyMaxStrings)
			{
				throw new ArgumentException("Too many strings.  " + kContainsAnyMaxStrings + " is the limit.");
			}

			if (bLen < itemsToUse)
			{
				itemsToUse = bLen;
			}

			int numItems = 0;

			// remove empty or too short strings from array,
			int z = 0;
			int minSearchStringLen = int.MaxValue;
			for (; z < itemsToUse; z++)
			{
				string special = b[z];

				if (!string.IsNullOrEmpty(special))
				{
					// allow for trailing null
					int specialLen = special.Length - 1;

					if (toZlen > specialLen)
					{
						b[numItems] = special;
						sContainsAnyLengths[numItems] = specialLen;

						if (specialLen < minSearchStringLen)
						{
							minSearchStringLen = specialLen;
						}

						++numItems;
					}
				}
			}

			// zero length list?
			if (numItems == 0)
			{
				return false;
			}

			int activeItemsMatch = 0;
			// z is the candidate end position in a, scanned from the end of a. It cannot be lower
			// than the last index of the shortest string.
			for (z = toZlen - 1; z >= minSearchStringLen; z--)
			{
				int i = 0;

				// unset bit in activeItemsMatch for any string longer than the string we are currently matching.
				activeItemsMatch = (1 << numItems) - 1;

				// Walks backward from z. Each string stays in the bit mask while its characters
				// keep matching, and it matches once its first character is reached. For example,
				// a = "Hello" and b = "LO": at z = 4, 'o' matches 'O' and 'l' matches 'L', so the
				// result is true.
				for (; (z - i) >= 0; i++)
				{
					char matchSample = a[z - i];
					char weldedCase = matchSample;

					// weldedCase is the sample with its ASCII case swapped, so a character in b
					// matches either case.
					if ((matchSample >= 'A') && (matchSample <= 'Z'))
					{
						weldedCase = (char) (matchSample + 'a' - 'A');
					}
					else if ((matchSample >= 'a') && (matchSample <= 'z'))
					{
						weldedCase = (char) (matchSample + 'A' - 'a');
					}

					for (int j = 0; j < numItems; j++)
					{
						int mask = 1 << j;
						int bLenTrailNull = sContainsAnyLengths[j];

						// if item is greater in length, it cannot be a match, ignore it
						if ((activeItemsMatch & mask) != 0)
						{
							if (i > bLenTrailNull)
							{
								activeItemsMatch -= mask;
							}
							else
							{
								char boldOrCase = b[j][bLenTrailNull - i];

								// check for type mismatch
								if ((boldOrCase != matchSample) && (boldOrCase != weldedCase))
								{
									// clear match item
									activeItemsMatch -= mask;
								}
								else if (i == bLenTrailNull) // only true if all preceding matched to get this far
								{
									// hey, they all matched!
									return true;
								}
							}
						}
					}

					// leave early due to lack of match
					if (activeItemsMatch == 0)
					{
						break;
					}
				}
			}

			// no match
			return false;
		}
	}
}

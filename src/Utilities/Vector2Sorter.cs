namespace Sims3.Gameplay.Utilities
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using Sims3.SimIFace;

	/// <summary>
	/// Compares only the x component, so y never affects the order.
	/// </summary>
	public class Vector2Sorter : IComparer<Vector2>
	{
		protected Vector2Sorter(){}

		/// <summary>
		///  Dec x various size. Usually used with x = z.
		/// </summary>
		public static List<Vector2> SortDescending(List<Vector2> list)
		{
			Vector2Sorter compare = new Vector2Sorter();
			// Sorts in place and returns the same list. List.Sort is unstable, so points with
			// equal x may come out in any order.
			list.Sort(compare);

			return list;
		}

		/// <summary>
		///  Asc x various size. Usually used with x = z.
		/// </summary>
		public static List<Vector2> SortAscending(List<Vector2> list)
		{
			// Ascending order is the descending sort reversed in place, so the caller's list is
			// changed too.
			list = Vector2Sorter.SortDescending(list);
			list.Reverse();

			return list;
		}

		#region IComparer Members
		public int Compare(object x, object y)
		{
			float val__x = ((Vector2)x).x;
			float val__y = ((Vector2)y).x;

			// A larger x returns -1 so that it sorts first, which gives descending order.
			if (val__x > val__y)
			{
				return -1;
			}
			if (val__x < val__y)
			{
				return 1;
			}
			return 0;
		}

		public int Compare(Vector2 x, Vector2 y)
		{
			float val__x = x.x;
			float val__y = y.x;
			
			if (val__x > val__y)
			{
				return -1;
			}
			if (val__x < val__y)
			{
				return 1;
			}
			return 0;
		}
		#endregion
	}
}

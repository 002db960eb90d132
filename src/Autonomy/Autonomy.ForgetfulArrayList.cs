/*
 * Keeps at most mMaxNumEntries objects in a ring. Add appends until the list is full, then
 * overwrites the slot at mInsertAt, which advances and wraps to zero, so each new entry replaces
 * the oldest. GetElement counts backward from mInsertAt, so index 0 is the newest entry. Clear
 * empties the list and rewinds mInsertAt.
 */
using System;
using Sims3.UI;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.TuningValues;
using Sims3.UI.CAS;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI.GameEntry;

namespace Sims3.Gameplay.Autonomy
{
	/// <summary>
	/// A fixed size array that automatically throws away the oldest
	/// element if a new one overflows it.
	/// </summary>
	[Persistable]
	public class ForgetfulArrayList
	{
		public ForgetfulArrayList(int n)
		{
			mMaxNumEntries = n;
		}

		public object GetElement(int n)
		{
			// An index past the stored count yields the oldest entry: slot 0 while the list is
			// filling, or the next slot to be overwritten once it is full. An empty list yields
			// null.
			if (n >= mMembers.Count)
			{
				if (mMembers.Count > 0)
				{
					if (mMembers.Count < mMaxNumEntries)
					{
						return mMembers[0];
					}
					else
					{
						return mMembers[mInsertAt];
					}
				}
				else
				{
					return null;
				}
			}
			else
			{
				// With room for 3, after adding A, B, C, D the list is [D, B, C] and mInsertAt is
				// 1. n = 0 gives 0 (D), and n = 1 gives -1 + 3 = 2 (C).
				int which = mInsertAt - (n + 1);
				if (which < 0)
				{
					which += mMaxNumEntries;
				}
				return mMembers[which];
			}
		}

		public void Add(object x)
		{
			if (mMembers.Count < mMaxNumEntries)
			{
				mMembers.Add(x);
			}
			else
			{
				mMembers[mInsertAt] = x;
			}
			mInsertAt++;
			if (mInsertAt >= mMaxNumEntries)
			{
				mInsertAt = 0;
			}
		}

		public int Count
		{
			get { return mMembers.Count; }
		}

		public void Clear()
		{
			mMembers.Clear();
			mInsertAt = 0;
		}

		private ForgetfulArrayList()
		{
		}

		private int mMaxNumEntries;
		/// <summary>
		/// Slot the next Add writes once the list is full; at that point it also holds the oldest
		/// entry.
		/// </summary>
		private int mInsertAt;
		private System.Collections.ArrayList mMembers = new System.Collections.ArrayList();
	}
}

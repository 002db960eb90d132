/*
 * Keeps one shared registry, sInstance, that builds Tradeoff objects and indexes them by the
 * commodity kinds they output. New forwards to Create. Create constructs the Tradeoff, appends it
 * to the list GetTradeoffsOutputting returns for each flagged output commodity, marks labor values
 * as needing recomputation and bumps a running count. GetTradeoffsOutputting creates lists on
 * demand, so lookups and registration share the same list objects. The ChangeList and
 * TimeBasedOnDistance helpers build the input and output lists that callers pass to New.
 */
using System.Collections.Generic;

using Sims3.UI;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Roles;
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
	public class Tradeoffs
	{
		/// <summary>
		/// Raised once for each Tradeoff that Create builds; Clear leaves it unchanged.
		/// </summary>
		private int mTotalNumTradeoffs;

		public static Tradeoffs Instance
		{
			get { return sInstance; }
		}

		public static Tradeoff New(string name, int numParameters, 
			List<CommodityChange> input, List<CommodityChange> output)
		{
			// Callers of this overload always get the non-game-code path below.
			return New(name, numParameters, input, output, false);
		}

		// When not called from game code, this sets AddRouteToTime = false, TimeEstimate = 0.0.
		public static Tradeoff New(string name, int numParameters, 
			List<CommodityChange> input, List<CommodityChange> output, bool fromGameCode)
		{
			// Create is given no variable restrictions here. By the time the flags below are set,
			// the Tradeoff is already in the per-commodity lists.
			Tradeoff result = sInstance.Create(name, numParameters, input, output, null);
			if (!fromGameCode)
			{
				result.AddRouteToTime = false;
				result.TimeEstimate = 0.0f;
			}
			return result;
		}

		private Tradeoff Create(string name, int numParameters, List<CommodityChange> input, 
			List<CommodityChange> output, System.Collections.ArrayList variableRestrictions)
		{
			if (Validate(input, output))
			{
				Tradeoff result = new Tradeoff(name, numParameters, input, output, variableRestrictions);
				// Only outputs flagged AddCommodityChangeToSolver are indexed. A Tradeoff with two
				// such outputs appears in two lists, and a commodity listed twice adds it twice to
				// the same list.
				foreach (CommodityChange c in output)
				{
					if (c.AddCommodityChangeToSolver)
					{
						List<Tradeoff> tradeoffs = GetTradeoffsOutputting(c.Commodity);
						tradeoffs.Add(result);
					}
				}
				// Set on every successful creation, even when no output was indexed.
				Commodities.NeedsToComputeLaborValues = true;
				++mTotalNumTradeoffs;
				return result;
			}
			else
			{
				Autonomy.AssertFail("Tradeoff fails to meet our exacting standards of correctness. Come and see me.");
				return null;
			}
		}

		private bool Validate(List<CommodityChange> input, List<CommodityChange> output)
		{
			return true;
		}

		public static void Clear()
		{
			sInstance.mTradeoffs.Clear();
			ClearCommodityTypeTradeoffs();
		}

		public static void ClearCommodityTypeTradeoffs()
		{
			sInstance.mCommodityTypeTradeoffs.Clear();
		}

		public static List<Tradeoff> GetTradeoffsOutputting(CommodityKind t)
		{
			List<Tradeoff> result;
			// A miss stores a new empty list, so even a lookup for a commodity nobody outputs
			// leaves an entry. The returned list is live: adding to it changes the index, which is
			// how Create registers producers.
			if (!sInstance.mCommodityTypeTradeoffs.TryGetValue(t, out result))
			{
				result = new List<Tradeoff>();
				sInstance.mCommodityTypeTradeoffs[t] = result;
			}
			return result;
		}
		
		public static List<CommodityChange> TimeBasedOnDistance()
		{
			List<CommodityChange> inputs = new List<CommodityChange>();
			// Time input with an amount of 1.0; the overload below takes the amount instead.
			CommodityChange c  = new CommodityChange(CommodityKind.Time, 1.0f);
			inputs.Add(c);
			return inputs;
		}

		public static List<CommodityChange> TimeBasedOnDistance(float time)
		{
			List<CommodityChange> inputs = new List<CommodityChange>();
			CommodityChange c = new CommodityChange(CommodityKind.Time, time);
			inputs.Add(c);
			return inputs;
		}

		public static CommodityChange TimeDistanceCommodityChange(float time)
		{
			return new CommodityChange(CommodityKind.Time, time);
		}

		public static List<CommodityChange> ChangeList()
		{
			List<CommodityChange> inputs = new List<CommodityChange>();
			return inputs;
		}

		/// <summary>
		/// Each ChangeList overload returns a new List holding its arguments in order.
		/// </summary>
		public static List<CommodityChange> ChangeList(CommodityChange c1)
		{
			return new List<CommodityChange> { c1 };
		}

		public static List<CommodityChange> ChangeList(CommodityChange c1, CommodityChange c2)
		{
			return new List<CommodityChange> { c1, c2 };
		}

		public static List<CommodityChange> ChangeList(CommodityChange c1, CommodityChange c2,
			CommodityChange c3)
		{
			return new List<CommodityChange> { c1, c2, c3 };
		}

		public static List<CommodityChange> ChangeList(CommodityChange c1, CommodityChange c2,
			CommodityChange c3, CommodityChange c4)
		{
			return new List<CommodityChange> { c1, c2, c3, c4 };
		}

		public static List<CommodityChange> ChangeList(CommodityChange c1, CommodityChange c2,
			CommodityChange c3, CommodityChange c4, CommodityChange c5)
		{
			return new List<CommodityChange> { c1, c2, c3, c4, c5 };
		}

		public static List<CommodityChange> ChangeList(CommodityChange c1, CommodityChange c2,
			CommodityChange c3, CommodityChange c4, CommodityChange c5, CommodityChange c6)
		{
			return new List<CommodityChange> { c1, c2, c3, c4, c5, c6 };
		}

		/// <summary>
		/// Returns a non-generic ArrayList copied from the array, not a
		/// List&lt;CommodityChange&gt;.
		/// </summary>
		public static System.Collections.ArrayList ChangeList(CommodityChange[] x)
		{
			System.Collections.ArrayList result =
				new System.Collections.ArrayList(x);
			return result;
		}
		
		private System.Collections.Hashtable mTradeoffs =
			new System.Collections.Hashtable();

		private Dictionary<CommodityKind, List<Tradeoff>> mCommodityTypeTradeoffs =
			new Dictionary<CommodityKind, List<Tradeoff>>();

		public Tradeoffs()
		{
		}

		/// <summary>
		/// Created by the static initializer. The public constructor can build other instances, but
		/// every static member here works only on sInstance.
		/// </summary>
		static Tradeoffs sInstance = new Tradeoffs();
	}

}

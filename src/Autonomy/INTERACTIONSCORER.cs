/*
 * Scores interactions for a Sim by valuing the commodity changes they produce against that Sim's
 * desires. Desires are held both in a list and in a commodity-keyed map, and AddDesire and
 * RemoveDesire keep the two in step. ScoreCommodityChange values each change through
 * HowMuchCommodityChangeIsValued, which mixes a stored use value with the desire curve's response.
 * ScoreList then sums these, with special handling for trait commodities. Desire edits raise dirty
 * flags that CalculateUseValues checks before making sure shared labor values are computed.
 * TimeToRoute estimates travel hours from distance and floor difference, and DecisionSnapshot
 * records scores for inspection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Objects;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI;

namespace Sims3.Gameplay.Autonomy
{
	/// <summary>
	/// A class containing methods associated with scoring and evaluating interactions.
	/// </summary>
	[Persistable]
	public class InteractionScorer
	{
		[Tunable, TunableComment("In Sim hours.  This value is added to route time estimates during interaction scoring.  Added as many times as the difference in house levels between Actor & Target.")]
		private static float kRouteTimePerLevel = 0.25f;
		[Tunable, TunableComment("In Sim hours.  This value is added to route time estimates during interaction scoring.  Added as many times as the difference in levels between actor and target on downtown commercial lots.")]
		private static float kRouteTimePerLevelOnDowntownCommunityLots = 0.75f;
		[Tunable, TunableComment("In meters per hour. Autonomy's estimate of how fast a Sim can route (used to calculate route-time attenuation)")]
		private static float kRouteDistancePerHourEstimate = 100f;
		[Tunable, TunableComment("The distance autonomy considers an item in the inventory to be")]
		private static float kRouteDistancePenaltyForObjectInInventory = 100f;
		[Tunable, TunableComment("Range:  Motive intensity.  Description:  Negative intensity value to add to the score of an interaction if it outputs to a conflicting trait to one that your Sim has.  For example,  Slob Sims shouldn't want to autonomously choose interactions that output the Neat Trait commodity.")]
		public static float kDiscourageTraitScore = -50f;
		/// <summary>
		/// The Sim whose commodity values are read when changes are valued; set by the constructor
		/// or the Actor property.
		/// </summary>
		private Sim mActor;
		[Persistable(false)]
		public string mName;
		public EvaluateInteraction InteractionModifier;
		[Persistable(false)]
		private bool mNeedToCreateTokens = true;
		/// <summary>
		/// Keyed by the commodity cast to int, so it holds at most one desire per commodity;
		/// mDesires must hold the same desires.
		/// </summary>
		private Dictionary<int,Desire> mCommodityDesireMap = new Dictionary<int, Desire>();
		/// <summary>
		/// Per-kind token lists, rebuilt from scratch by InitializeTokens.
		/// </summary>
		private CreateTokenData mCreateTokenData = new CreateTokenData();

		/// <summary>
		/// Use values consulted for output-side changes; InitializeUseValues empties them.
		/// </summary>
		private UseValueData mUseValues = new UseValueData();

		public ArrayList mDesires = new ArrayList();

		/// <summary>
		/// Snapshot history created with 10; ClearDecisionSnapshots leaves exactly one empty
		/// snapshot in it, and OnLoadFixup appends one.
		/// </summary>
		public ForgetfulArrayList mDecisionSnapshots = new ForgetfulArrayList(10);

		/// <summary>
		/// Raised by every desire add or remove; CalculateUseValues skips all work while
		/// mUseValuesDirty is false.
		/// </summary>
		[Persistable(false)]
		public bool mCommodityTokensNeedRefresh = true;
		public bool mUseValuesDirty = true;
		public delegate float EvaluateInteraction(InteractionObjectPair iop);

		enum ProcessTask
		{
			kCreateTokens,
			kCalculateUseValues,
		}

		/// <summary>
		/// Groups commodity tokens by kind in Hashtables whose entries are created lazily as empty
		/// lists.
		/// </summary>
		class CreateTokenData
		{
			private Hashtable mCommodityTypeTokensMap = new Hashtable();
			private Hashtable mCommoditiesToTheRight = new Hashtable();

			public void Clear()
			{
				mCommodityTypeTokensMap.Clear();
				mCommoditiesToTheRight.Clear();
			}

			public ArrayList GetCommodityTypeTokensMap(CommodityKind t) 
			{
				// A Hashtable returns null for a missing key, so the list is made on demand;
				// lookups never return null but do add keys.
				if (mCommodityTypeTokensMap[t] == null)
				{
					mCommodityTypeTokensMap[t] = new ArrayList();
				}
				return mCommodityTypeTokensMap[t] as ArrayList;
			}

			public ArrayList GetCommoditiesToTheRight(CommodityKind c)
			{
				if (mCommoditiesToTheRight[c] == null)
				{
					mCommoditiesToTheRight[c] = new ArrayList();
				}
				return mCommoditiesToTheRight[c] as ArrayList;
			}

			/// <summary>
			/// Counts entries across all kind lists, so a token added twice counts twice.
			/// </summary>
			public int NumCommodities
			{
				get 
				{
					int result = 0;
					foreach(ArrayList x in mCommodityTypeTokensMap.Values)
					{
						result += x.Count;
					}
					return result;
				}
			}

			/// <summary>
			/// Counts keys, not entries, so a kind that was merely looked up still counts even with
			/// an empty list.
			/// </summary>
			public int NumIntermediateCommodities
			{
				get 
				{
					return mCommoditiesToTheRight.Count;
				}
			}

			/// <summary>
			/// Flattens every token list into one list; order follows Hashtable enumeration, which
			/// is unspecified.
			/// </summary>
			public ArrayList GetAllCommodities()
			{
				ArrayList result = new ArrayList();
				foreach (ArrayList a in mCommodityTypeTokensMap.Values)
				{
					foreach (CommodityKind c in a)
					{
						result.Add(c);
					}
				}
				return result;
			}
		};

		class UseValueData
		{
			//this->kind value dictionary.
			public Dictionary<int, float> mUseValue = new Dictionary<int, float>();

			/// <summary>
			/// Input-side values come from the shared labor value table; output-side values come
			/// from this scorer's own use values, and are 0 when unset.
			/// </summary>
			public float GetValue(CommodityKind c, TradeoffSide side) 
			{
				if (side == TradeoffSide.kInput) 
				{
					return Commodities.GetLaborValue(c);
				}
				return GetUseValue(c);
			}

			public float GetUseValue(CommodityKind c) 
			{
				float result = 0.0f;
				if (mUseValue.TryGetValue((int)c, out result))
				{
					return result;
				}
				else
				{
					return 0.0f;
				}
				
			}

			public void SetUseValue(CommodityKind c, float value) 
			{
				mUseValue[(int)c] = value;
			}

			public bool HasAlreadyBeenAssignedUseValue(CommodityKind c) 
			{
				return mUseValue.ContainsKey((int)c);
			}

			/// <summary>
			/// Keeps whichever value has the larger magnitude, sign included. With an existing -3,
			/// a price of 2 keeps -3, and a later price of -5 replaces it.
			/// </summary>
			public void UpdateUseValue(CommodityKind c, float price)
			{
				float existingUse = 0.0f;
				if (!mUseValue.TryGetValue((int)c, out existingUse))
				{
					mUseValue[(int)c] = price;
				}
				else
				{
					if (Math.Abs(price) > Math.Abs(existingUse))
					{
						mUseValue[(int)c] = price;
					}
				}
			}

			public void Clear()
			{
				mUseValue.Clear();
			}

			/// <summary>
			/// Returns an empty string when no use value is set.
			/// </summary>
			public string Log()
			{
				string results = "";
				if (mUseValue.Count > 0)
				{
					results = "Use Values: \n";
					foreach (KeyValuePair<int,float> value in mUseValue)
					{
						CommodityKind c = (CommodityKind) value.Key;
						float useValue = (float) value.Value;
						results += c.ToString() + ": " + useValue.ToString("n2");
					}
					return results;
				}
				return results;
			}
		};


		/// <summary>
		/// Leaves name and actor null until they are assigned.
		/// </summary>
		private InteractionScorer() { }
		public InteractionScorer(string name, Sim x)
		{
			mName = name;
			mActor = x;
		}

		/// <summary>
		/// mName is not persisted, so it is restored here. An empty snapshot is appended and
		/// desires are re-synced with current tuning, which needs mActor set because that step
		/// dereferences it.
		/// </summary>
		public void OnLoadFixup(string name)
		{
			mName = name;

			mDecisionSnapshots.Add(new DecisionSnapshot());

			UpdateDesiresWhenTuningsChange();
		}

		/// <summary>
		/// The total value of a list of commodity changes.
		/// </summary>
		public float ScoreList(List<CommodityChange> commodityChangeList, TradeoffSide side, out string results, float multiplier, CommodityKind onlyAppliesToCommodity)
		{
			float result = 0f;

			// Non-trait changes are summed. Among traits, only the largest positive score counts,
			// plus the most negative raw ConstantChange of any later trait whose score is nonzero
			// and doesn't beat the running maximum. E.g. trait scores 5, then -2 with
			// ConstantChange -4, plus a non-trait 1, give 5 + -4 + 1 = 2.
			float maxTraitChange = 0f;
			float worstTraitChange = 0f;
			CommodityKind worstTraitKind = CommodityKind.None;

			#region Foreach loop
			foreach (CommodityChange c in commodityChangeList)
			{
				float change = ScoreCommodityChange(c, side);

				// The multiplier scales only entries whose commodity matches
				// onlyAppliesToCommodity.
				if (c.Commodity == onlyAppliesToCommodity)
					change *= multiplier;

				if (CommodityTest.IsTrait(c.Commodity))
				{
					if (change > maxTraitChange) 
					{
					    maxTraitChange = change;
						CommodityKind kind = c.Commodity;
					}
					else if ((change != 0) && (c.ConstantChange < worstTraitChange))
					{
						worstTraitChange = c.ConstantChange;
						worstTraitKind = c.Commodity;
					}
				}
				else
				{
					result += change;
				}
			}
			#endregion

			// This adds the raw ConstantChange, not a scored value.
			if (worstTraitKind != CommodityKind.None)
			{
				result += worstTraitChange;
			}

			if (maxTraitChange > 0)
			{
				result += maxTraitChange;
			}

			results = null;
			
			return result;
		}

		/// <summary>
		/// Returns hours: distance / 100 m per hour, so 50 m gives 0.5. On the same lot, targets on
		/// different floors add 0.25 per floor, so 50 m and two floors give 1.0. Inputs that aren't
		/// game objects give 0.
		/// </summary>
		public float TimeToRoute(object actor, object target)
		{
			IGameObject obj = actor as IGameObject;
			IGameObject target2 = target as IGameObject;
			if ((obj == null) || (target2 == null))
			{
				return 0f;
			}
			// An item in the actor's own inventory is charged a fixed distance: 100 / 100 = 1 hour
			// with default tunings.
			if (target2.InInventory)
			{
				Inventory inventoryActor = obj.Inventory;
				if ((inventoryActor != null) && obj.Inventory.Contains(target2))
				{
					return (kRouteDistancePenaltyForObjectInInventory / kRouteDistancePerHourEstimate);
				}
			}
			float dist = obj.GetDistanceToObject(target2);
			float denom = kRouteDistancePerHourEstimate;
			float result = dist / denom;
			// A target that is itself a lot gets no floor penalty.
			if (!(target2 is Lot))
			{
				Lot objLot = obj.LotCurrent;
				Lot targetLot = target2.LotCurrent;
				if (objLot == targetLot)
				{
					long levelDiff = 0;
					// Levels equal to int.MinValue are excluded; widening to long keeps the
					// difference from overflowing.
					if (!objLot.IsWorldLot && !targetLot.IsWorldLot && ((obj.Level != int.MinValue) && (target2.Level != int.MinValue)))
					{
						levelDiff = Math.Abs((long)obj.Level - (long)target2.Level);
					}
					if (levelDiff != 0)
					{
						if (GameUtils.IsDowntownWorld() && objLot.IsCommunityLot && (obj.Level != 0)) //Only increase time for community lots if the Sim isn't currently on the ground floor;
						{
							result += levelDiff * kRouteTimePerLevelOnDowntownCommunityLots;
						}
						else
						{
							result += levelDiff * kRouteTimePerLevel;
						}
					}
				}
			}
			// A zero or negative estimate, such as from zero distance, is raised to
			// Autonomy.MinWalkTime.
			if (result <= 0f)
			{
				result = Autonomy.MinWalkTime;
			}
			return result;
		}

		/// <summary>
		/// Any desire already held for the same commodity is removed first, because Dictionary.Add
		/// throws on a duplicate key. Tokens and use values are then marked for rebuilding.
		/// </summary>
		public void AddDesire(Desire d)
		{
			mCommodityTokensNeedRefresh = true;

			mUseValuesDirty = true;

			//We want to override this desire with any new one we add, so first replace the old one
			//	with the new.
			Desire oldDesire;
			mCommodityDesireMap.TryGetValue((int)d.Commodity, out oldDesire);
			if (oldDesire != null)
			{
				RemoveDesire(oldDesire);
			}

			mDesires.Add(d);
			mCommodityDesireMap.Add((int)d.Commodity, d);
			mNeedToCreateTokens = true;
		}

		/// <summary>
		/// Removes from the list by reference but from the map by commodity. Passing a desire that
		/// isn't in the list still drops whatever desire the map holds for that commodity.
		/// </summary>
		public void RemoveDesire(Desire d)
		{
			mCommodityTokensNeedRefresh = true;

			mUseValuesDirty = true;

			mDesires.Remove(d);
			mCommodityDesireMap.Remove((int)d.Commodity);
			mNeedToCreateTokens = true;
		}

		/// <summary>
		/// Stops at the first desire with commodity 0 or no tuning and rebuilds motives instead.
		/// Desires before it have already been updated; those after it are not.
		/// </summary>
		public void UpdateDesiresWhenTuningsChange()
		{
			mActor.UpdateMotiveTunings();
			bool recreateMotives = false;
			foreach(Desire d in mDesires)
			{
				if (d.Commodity == 0 || MotiveTuning.GetTuning(d.Commodity) == null)
				{
					recreateMotives = true;
					break;
				}

				d.UpdateTuning(mActor);
			}

			mUseValuesDirty = true;

			if (recreateMotives)
				mActor.Autonomy.Motives.RecreateMotives(mActor);
		}

		/// <summary>
		/// Empties both collections together so they stay in step; only the use-value flag is
		/// raised.
		/// </summary>
		public void ClearDesires()
		{
			mDesires.Clear();
			mCommodityDesireMap.Clear();

			mUseValuesDirty = true;
		}

		/// <summary>
		/// Runs ValidateData at most once per change, gated by the flag that desire edits and
		/// tuning updates set.
		/// </summary>
		public void CalculateUseValues()
		{
			if (!mUseValuesDirty) return;

			ValidateData();

			mUseValuesDirty = false;
		}

		/// <summary>
		/// Returns the live dictionary, so edits by callers affect scoring directly.
		/// </summary>
		public Dictionary<int, float> UseValues
		{
			get
			{
				return mUseValues.mUseValue;
			}
		}

		/// <summary>
		/// On the input side, Time returns the change as is, while other inputs get only the desire
		/// response. On the output side, the use value is multiplied by the actor's difference
		/// after the change. The zero-crossing cap runs after the use-value term is computed, so
		/// only the desire term sees the capped change.
		/// </summary>
		public float HowMuchCommodityChangeIsValued(CommodityKind c, float change, TradeoffSide whichSide, CommodityChange commodityChange)
		{
			float tradeOffValue = 0f;
			if (whichSide == TradeoffSide.kInput) 
			{
				if (c == CommodityKind.Time) 
				{
					return change;
				}
			}
			else
			{
				float useValue = mUseValues.GetValue(c, whichSide);
				if (useValue != 0f)
				{
					float diff = Commodities.GetDifferenceAfterChange(mActor, c, change);
					tradeOffValue = useValue * diff;
				}
			}
			if (commodityChange != null)
			{
				float actorNow;
				switch(commodityChange.mUpdateAboveAndBelowZero)
				{
					case UpdateAboveAndBelowZeroType.DontIncreaseAboveZero:
						// Helper code to make sure that 'change' doesn't cross zero, above (cap it so it doesn't)
						actorNow = Sims3.Gameplay.Autonomy.Commodities.GetValue(mActor, c);
						// E.g. an actor at -10 with change +25 gets +10, landing exactly on zero;
						// at 5 the change becomes 0.
						if (actorNow + change > 0)
						{
							if (actorNow >= 0)
							{
								change = 0;
							}
							else
							{
								change = -actorNow;
							}
						}
						break;
					case UpdateAboveAndBelowZeroType.DontDecreaseBelowZero:
						// Helper code to make sure that 'change' doesn't cross zero, below (cap it so it doesn't)
						actorNow = Commodities.GetValue(mActor, c);
						if (actorNow + change < 0)
						{
							if (actorNow <= 0)
							{
								change = 0;
							}
							else
							{
								change = -actorNow;
							}
						}
						break;
				}
			}

			float cv = HowMuchCommodityChangeIsDesired(c, change);
			return CombineDesireAndUseValue(tradeOffValue, cv);
		}

		public float ScoreCommodityChange(CommodityChange c)
		{
			return ScoreCommodityChange (c, TradeoffSide.kOutput);
		}

		public float ScoreCommodityChange(CommodityChange c, TradeoffSide side)
		{
			CommodityKind kind = c.Commodity;
			float change = c.GetActualChange();
			float cv = HowMuchCommodityChangeIsValued(kind, change, side, c);
			return cv;
		}

		public bool IsInspectedSim()
		{
			return false;
		}


		/// <summary>
		/// Same-sign values don't stack: 3 and 5 give 5, and -3 and -5 give -5. Mixed or zero signs
		/// add, so 3 and -5 give -2.
		/// </summary>
		private float CombineDesireAndUseValue(float desireValue, float useValue)
		{
			if (desireValue > 0 && useValue > 0)
			{
				return Math.Max(desireValue, useValue);
			}
			if (desireValue < 0 && useValue < 0)
			{
				return Math.Min(desireValue, useValue);
			}
			return desireValue + useValue;
		}

		public Sim Actor
		{
			get
			{
				return mActor;
			}
			set
			{
				mActor = value;
			}
		}

		public float GetDesireValue(Desire d)
		{
			return GetDesireYFromX(d.Commodity);
		}

		/// <summary>
		/// Maps the actor's current value through the desire curve; returns 0 when no desire exists
		/// for c.
		/// </summary>
		public float GetDesireYFromX(CommodityKind c)
		{
			Desire d;
			if (mCommodityDesireMap.TryGetValue((int)c, out d))
			{
				float x = Commodities.GetValue(mActor, c);
				return d.GetYFromX(x);
			}
			return 0;
		}

		public float GetDesireYFromX(CommodityKind c, float currentValue)
		{
			Desire d;
			if (mCommodityDesireMap.TryGetValue((int)c, out d))
			{
				return d.GetYFromX(currentValue);
			}
			return 0;
		}

		public Desire GetDesire(CommodityKind c)
		{
			Desire d;
			mCommodityDesireMap.TryGetValue((int)c, out d);
			return d;
		}

		public float GetUseValue(CommodityKind c)
		{
			return mUseValues.GetUseValue(c);
		}

		public void SetUseValue(CommodityKind c, float value)
		{
			mUseValues.SetUseValue(c, value);
		}

		public void UpdateUseValue(CommodityKind c, float price)
		{
			mUseValues.UpdateUseValue(c, price);
		}

		/// <summary>
		/// Desire gained by filling c from its current value to the commodity max; e.g. a value of
		/// 40 with max 100 asks the curve about dx 60 starting from 40.
		/// </summary>
		public float HowMuchCommoditySetToMaxIsDesired(CommodityKind c) 
		{
			Desire d;
			if (mCommodityDesireMap.TryGetValue((int)c, out d))
			{
				float value = Commodities.GetValue(mActor, c);
				float max = Commodities.Max(d.Commodity);
				float dx = max - value;
				float dySetToMax = d.GetDYFromDX(value, dx);
				return dySetToMax;
			}
			return 0;
		}

		public float HowMuchCommoditySetToMaxIsDesiredNormalized(CommodityKind c)
		{
			Desire d;
			if (mCommodityDesireMap.TryGetValue((int)c, out d))
			{
				float preResult = HowMuchCommoditySetToMaxIsDesired(c);
				float desireRange = d.MaxY - d.MinY;
				// Scales by the desire's MaxY - MinY span.
				float result = preResult / desireRange; // normalize the value returned, from [0, Autonomy.MAX_DESIRE_POINT_VALUE] to [0, 1]
				return result;
			}
			return 0;
		}

		/// <summary>
		/// Takes the curve's response to moving from the current value up to 100 and scales it by
		/// change * 0.005, so dy 40 with change 10 gives 2. Temperature measures distance from zero
		/// instead: at 30 the curve is asked about dx 30 from 0, and at -20 about dx 20 from -20.
		/// </summary>
		public float HowMuchCommodityChangeIsDesired(CommodityKind c, float change)
		{
			Desire d;
			if (mCommodityDesireMap.TryGetValue((int)c, out d))
			{
				float currentValue = Commodities.GetValue(mActor, c);

				float dx = 100 - currentValue;
				if (c == CommodityKind.Temperature)
				{
					if (currentValue > 0)
					{
						dx = currentValue;
						currentValue = 0;
					}
					else
					{
						dx = -currentValue;
					}
				}

				float dy = d.GetDYFromDX(currentValue, dx);
				// The fixed desire returned here skips the change scaling below.
				if (dy == 0f && c == CommodityKind.Energy && mActor.Autonomy.ConsiderSleepingEvenWhenNotSleepy())
				{
					// Special Case For Motive -> Energy -> Sleep, since when our Sims are not tired, sleep is unlikely
					// to be chosen over other actions with otherwise-equal priorities.
					return Autonomy.kDesireToGoToSleepWhenSleepy;
				}

				float result = dy * change * 0.005f; // normalize the value returned, from [0, Autonomy.MAX_DESIRE_POINT_VALUE] to [0, 1]
				return result;
			}
			return 0;
		}

		/// <summary>
		/// Writes one line per desire with its commodity, current value and curve output, followed
		/// by the use-value listing.
		/// </summary>
		public string Log()
		{
			string result = "Desires: \n";

			foreach(Desire d in mDesires)
			{
				float value = Commodities.GetValue(mActor, d.Commodity);
				result = result + d.Commodity.ToString() + ": " + value.ToString("n1") + ", " + d.GetYFromX(value).ToString("n1");
				result += "\n";
			}
			result += mUseValues.Log();
			
			return result;
		}

		public ArrayList GetAllCommodities()
		{
			return mCreateTokenData.GetAllCommodities();
		}
		
		public void ClearDecisionSnapshots()
		{
			mDecisionSnapshots.Clear();
			mDecisionSnapshots.Add(new DecisionSnapshot());
		}

		/// <summary>
		/// Returns false instead of throwing when no actor is attached.
		/// </summary>
		public bool OverriddenPrioritizeDistance
		{
			get
			{
				if (Actor == null)
				{
					return false;
				}
				return Actor.Autonomy.OverriddenPrioritizeDistance;
			}
		}

		public int NumCommodities
		{
			get
			{
				return mCreateTokenData.NumCommodities;
			}
		}

		public int NumIntermediateCommodities
		{
			get
			{
				return mCreateTokenData.NumIntermediateCommodities;
			}
		}

		public int NumTradeoffsConsidered
		{
			get
			{
				return 0;
			}
		}

		/// <summary>
		/// The flag is static, so the first scorer to validate after it is raised recomputes labor
		/// values for all scorers.
		/// </summary>
		private void ValidateData()
		{
			if (Commodities.NeedsToComputeLaborValues) //should be okay as is because it's static.
			{
				Commodities.CalculateLaborValueOfAllCommodities();
				Commodities.NeedsToComputeLaborValues = false;
			}

			if (mNeedToCreateTokens)
			{
				mNeedToCreateTokens = false;
			}
		}

		/// <summary>
		/// Rebuilds tokens from scratch: Time first, then one per desire, and each desire's
		/// commodity is also appended to results.
		/// </summary>
		private void InitializeTokens(List<CommodityKind> results)
		{
			mCreateTokenData.Clear();
			AddCommodityToken(CommodityKind.Time);
			AddCommoditiesForAllDesires(results, ProcessTask.kCreateTokens);
			mCommodityTokensNeedRefresh = true;
		}

		/// <summary>
		/// Every desire's commodity goes into results for either task; only kCreateTokens also
		/// registers tokens.
		/// </summary>
		private void AddCommoditiesForAllDesires(List<CommodityKind> results, ProcessTask task) 
		{
			foreach(Desire d in mDesires)
			{
				CommodityKind c = d.Commodity;
				results.Add(c);
				if (task == ProcessTask.kCreateTokens) {
					AddCommodityToken(c);
				}
			}
		}

		/// <summary>
		/// Clearing lets UpdateUseValue's keep-the-larger rule start fresh.
		/// </summary>
		private void InitializeUseValues(List<CommodityKind> results) 
		{
			mUseValues.Clear();
			AddCommoditiesForAllDesires(results, ProcessTask.kCalculateUseValues);
		}

		private void InitializeData(ProcessTask task, List<CommodityKind> results)
		{
			if (task == ProcessTask.kCreateTokens) 
			{
				InitializeTokens(results);
				return;
			}
			InitializeUseValues(results);
		}

		private void AddCommodityToken(CommodityKind c)
		{
			ArrayList commodities = mCreateTokenData.GetCommodityTypeTokensMap(c);
			commodities.Add(c);
			mCommodityTokensNeedRefresh = true;
		}

		/// <summary>
		/// Scans that kind's token list; the lookup itself creates an empty list if none existed.
		/// </summary>
		private bool AlreadyExists(CommodityKind c)
		{
			ArrayList commodities = mCreateTokenData.GetCommodityTypeTokensMap(c);
			foreach(CommodityKind x in commodities)
			{
				if (object.Equals(c, x))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Gathers tradeoffs that output any given commodity, keeping first-seen order and using
		/// the dictionary to drop duplicates.
		/// </summary>
		private List<Tradeoff> TradeoffsOutputting(List<CommodityKind> commodityTokens) 
		{
			Dictionary<Tradeoff,bool> tradesSet = new Dictionary<Tradeoff,bool>();
			List<Tradeoff> results = new List<Tradeoff>();
			foreach (CommodityKind c in commodityTokens) 
			{
				foreach(Tradeoff t in Tradeoffs.GetTradeoffsOutputting(c))
				{
					if (!tradesSet.ContainsKey(t))
					{
						tradesSet.Add(t,true);
						results.Add(t);;
					}
				}
			}
			return results;
		}

		public void AddSnapshot()
		{
		}

		private class CommodityValuePair
		{
			public float mValue;
			public CommodityKind mCommodity;
			public CommodityValuePair(CommodityKind c, float value)
			{
				mCommodity = c;
				mValue = value;
			}
		}

		/// <summary>
		/// Sorts pairs by descending value, largest first; equal values compare as 0.
		/// </summary>
		private class CommodityValueComparer : IComparer
		{
			public int Compare(object x, object y) 
			{
				CommodityValuePair prop1 = (CommodityValuePair)x;
				CommodityValuePair prop2 = (CommodityValuePair)y;

				if (prop1.mValue > prop2.mValue)
				{
					// Note: These should be in reverse order
					return -1;
				}
				else if (prop1.mValue < prop2.mValue)
				{
					// Note: These should be in reverse order
					return 1;
				}
				else
				{
					return 0;
				}
			}
		}
	}

	/// <summary>
	/// Records scores both in order and keyed by the pair's hash code. A later score whose hash
	/// matches replaces the map entry, while the list keeps both.
	/// </summary>
	public class DecisionSnapshot
	{
		public List<ScoreDebugInfo> mScores = new List<ScoreDebugInfo>();
		public Dictionary<int, ScoreDebugInfo> mScoreMap = new Dictionary<int, ScoreDebugInfo>();
		
		public InteractionObjectPair ChosenInteraction;

		public Hashtable mCommodityValues = new Hashtable();
		
		public void Clear()
		{
			mScores.Clear();
			mScoreMap.Clear();
			mCommodityValues.Clear();
		}

		public void AddScore(InteractionObjectPair iop, ScoreDebugInfo s)
		{
			mScores.Add(s);
			int hashCode = iop.GetHashCode();
			mScoreMap[hashCode] = s;
		}
		
		/// <summary>
		/// For each motive that has a desire, stores how far the curve output sits below its
		/// maximum; MaxY 100 with output 70 stores 30. Motives without a desire are skipped.
		/// </summary>
		public void AddCommodityValues(InteractionScorer interactionScorer)
		{
			foreach (Motive c in interactionScorer.Actor.Autonomy.Motives.AllMotives)
			{
				Desire d = interactionScorer.GetDesire(c.Commodity);
				if (d != null)
				{
					float value = (d.MaxY - d.GetYFromX(c.Value));
					mCommodityValues[c.Commodity] = value;
				}
			}
		}

	}
}

/*
 * Keeps a process-wide registry of commodity kinds behind a static singleton. It stores per-kind
 * type data (parameter count, range, decay), stored values clamped to that range, optional get/set
 * delegates, and a labor value per kind. CreateCommodityTypes rebuilds the table, with ClearTypes
 * re-adding Time first. Labor values come from a search over tradeoffs: each commodity becomes a
 * min node whose slots are the costs of the tradeoffs producing it, and each tradeoff becomes a
 * plus node summing its input costs. Finished costs flow up to parents until reachable commodities
 * are priced in units of Time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.Autonomy
{
	#region CommodityTypeDefinitions
    public class Commodities
    {
		#region Variables

		/// <summary>
		/// This single instance sits behind every static member, so all registry state is shared.
		/// </summary>
		static Commodities sInstance = new Commodities();
		Dictionary<int, CommodityTypeData> mTypeData = new Dictionary<int, CommodityTypeData>();
		Dictionary<int, CommodityValue> mValues = new Dictionary<int, CommodityValue>();
		/// <summary>
		/// Holds only values whose type has a nonzero decay, keyed by CommodityKind; this class
		/// only fills and clears it.
		/// </summary>
		Hashtable mDecayingValues = new Hashtable();
		Hashtable mLaborValue = new Hashtable();
		bool mNeedsToComputeLaborValues = true;

		Hashtable mCommodityKindGetValueDelegates = new Hashtable();
		Hashtable mCommodityKindSetValueDelegates = new Hashtable();

		public static float kMaxCommodityValue = 10000f;
		public static float kMaxTimeInMinutesToCare = 2880f;
		/// <summary>
		/// Computed once when the type loads: 2 × 2880 = 5760 minutes. Changing
		/// kMaxTimeInMinutesToCare later does not update it.
		/// </summary>
		public static float kTotalTimeInMinutes = 2f * kMaxTimeInMinutesToCare;

		#endregion

		#region Methods

		/// <summary>
		/// ClearTypes must run first, because it wipes types and values and re-adds Time.
		/// RelieveNausea and postures take one parameter; posture checks take two.
		/// </summary>
		public static void CreateCommodityTypes()
		{
			ClearTypes();
			NewType(CommodityKind.RelieveNausea, 1, 0f, 100f, 0f, true, 0f, 0f);
			foreach (CommodityKind lCommodity in CommodityLists.AllPostures)
			{
				NewType(lCommodity, 1, 0f, 100f, 0f, true, 0f, 0f);
			}
			foreach (CommodityKind lCommodity in CommodityLists.AllPostureChecks)
			{
				NewType(lCommodity, 2, 0f, 100f, 0f, true, 0f, 0f);
			}
		}

		public static void ClearTypes()
		{
			sInstance.mTypeData.Clear();
			Tradeoffs.ClearCommodityTypeTradeoffs();
			// Time is the base unit for labor values: it ranges from 0 to kMaxCommodityValue, has
			// an initial range of 0 to 1, and does not decay.
			NewType(CommodityKind.Time, 0, 0f, Commodities.kMaxCommodityValue, 0f, true, 0f, 1f);
			ClearValues();
			NewValue(CommodityKind.Time, 0f);
		}

		/// <summary>
		/// Overwrites any earlier entry for the same id, and this constructor always sets
		/// mCanValueBeOverwritten to true.
		/// </summary>
		public static void NewType(CommodityKind id, int numParameters, float min, float max, float decay, bool isGenerallyPositive, float initialMin, float initialMax)
		{
			sInstance.mTypeData[(int)id] = new CommodityTypeData(id, numParameters, min, max, decay, isGenerallyPositive, initialMin, initialMax);
		}

		public static int NumParameters(CommodityKind id)
		{
			// Throws KeyNotFoundException if the kind was never registered; Min, Max and
			// CanValueBeOverwritten behave the same way.
			return sInstance.mTypeData[(int)id].mNumParameters;
		}

		public static bool IsCommodityGenerallyPositive(CommodityKind id)
		{
			// Returns true for every kind and ignores the stored mIsGenerallyPositive, so
			// AddTradeoff counts only negative side-effect outputs as costs.
			return true;
		}

		public static float Min(CommodityKind id)
		{
			return sInstance.mTypeData[(int)id].mMin;
		}

		public static float Max(CommodityKind id)
		{
			return sInstance.mTypeData[(int)id].mMax;
		}

		public static bool CanValueBeOverwritten(CommodityKind id)
		{
			return sInstance.mTypeData[(int)id].mCanValueBeOverwritten;
		}

		public static void NewValue(CommodityKind c, float newValue)
        {
            NewValue(c, newValue, 0f);
        }

        /// <summary>
        /// No stored value is created when a get delegate is registered for the kind. Otherwise the
        /// value is stored unclamped, because the constructor bypasses the clamping setter, and it
        /// is also tracked as decaying when the type's decay is nonzero.
        /// </summary>
        public static void NewValue(CommodityKind c, float newValue, float delta)
		{
			GetCommodityValue getValueDelegate = sInstance.mCommodityKindGetValueDelegates[c] as GetCommodityValue;
			if (getValueDelegate == null)
			{
				float decay = sInstance.mTypeData[(int)c].mDecay;
				CommodityValue value = new CommodityValue(c, newValue, decay);
				sInstance.mValues[(int)c] = value;
				if (decay != 0)
				{
					sInstance.mDecayingValues[c] = value;
				}
			}
		}

		/// <summary>
		/// Both kinds then share one CommodityValue object, so a ChangeValue on either moves both;
		/// a missing source throws.
		/// </summary>
		public static void AssignValue(CommodityKind destination, CommodityKind source)
		{
			sInstance.mValues[(int)destination] = sInstance.mValues[(int)source];
		}

		/// <summary>
		/// Writes only motive kinds, through the Sim's motives; other kinds are left unchanged and
		/// the registered set delegates are not consulted.
		/// </summary>
		public static void SetValue(Sim sim, CommodityKind c, float newValue)
		{
			// Motive-based commodities need to be updated in the motive subsystem
			if (CommodityTest.IsMotive(c))
			{
				sim.Autonomy.Motives.SetValue(c, newValue);
				return;
			}
		}

		/// <summary>
		/// The first registration wins; a later delegate for the same kind is ignored.
		/// </summary>
		public static void SetCommodityKindGetValueDelegate(CommodityKind k, GetCommodityValue f)
		{
			if (sInstance.mCommodityKindGetValueDelegates.ContainsKey(k))
			{
				return;
			}
			sInstance.mCommodityKindGetValueDelegates[k] = f;
		}

		public static void SetCommodityKindSetValueDelegate(CommodityKind k, SetCommodityValue f)
		{
			if (sInstance.mCommodityKindSetValueDelegates.ContainsKey(k))
			{
				return;
			}
			sInstance.mCommodityKindSetValueDelegates[k] = f;
		}

		/// <summary>
		/// An existing value moves by change and is clamped, so with range 0 to 100 a value of 95
		/// plus 10 ends at 100. A missing value is created with change as its unclamped start.
		/// </summary>
		public static void ChangeValue(CommodityKind c, float change)
		{
			CommodityValue value = null;
			if (sInstance.mValues.TryGetValue((int)c, out value))
			{
				value.Value += change;
			}
			else
			{
				NewValue(c, change, 0f);
			}
		}

		public static void ClearValues()
        {
            sInstance.mValues.Clear();
            sInstance.mDecayingValues.Clear();
        }

		/// <summary>
		/// Only motive kinds read real data; every other kind reads as 0, not as its stored global
		/// value.
		/// </summary>
		public static float GetValue(Sim sim, CommodityKind c)
		{
			// Motive-based commodities are read from the motive subsystem
			if (CommodityTest.IsMotive(c))
			{
				return sim.Autonomy.Motives.GetValue(c);
			}
			return 0f;
		}

		/// <summary>
		/// A motive at 90 in a 0 to 100 range with change +20 gives currentValue 90 and
		/// changedValue 100, so GetDifferenceAfterChange returns 10.
		/// </summary>
		public static void GetValueAndChangedValue(Sim sim, CommodityKind c, float change, out float currentValue, out float changedValue)
		{
			currentValue = GetValue(sim, c);
			float min = Min(c);
			float max = Max(c);
			changedValue = currentValue + change;
			changedValue = Math.Min(max, Math.Max(changedValue, min));
		}

		public static float GetDifferenceAfterChange(Sim sim, CommodityKind c, float change)
		{
			float before, after;
			GetValueAndChangedValue(sim, c, change, out before, out after);
			return after - before;
		}

		public static bool NeedsToComputeLaborValues 
		{
			get 
			{
				return sInstance.mNeedsToComputeLaborValues;
			}
			set 
			{
				sInstance.mNeedsToComputeLaborValues = value;
			}
		}

		public static ICollection Types
		{
			get 
			{
				return sInstance.mTypeData.Keys;
			}
		}

		public static bool TypeExists(CommodityKind t)
		{
			return sInstance.mTypeData.ContainsKey((int)t);
		}

		/// <summary>
		/// Resets both the labor results and the shared node table, then prices each registered
		/// type. A type already reached while pricing an earlier one reuses its node from the
		/// table.
		/// </summary>
		public static void CalculateLaborValueOfAllCommodities()
		{
			sInstance.mLaborValue.Clear();
			MinLaborNode.sTable.Clear();
			foreach (int typeId in sInstance.mTypeData.Keys)
			{
				CommodityKind type = (CommodityKind)typeId;
				sInstance.CalculateLaborValueOfCommodity(type);
			}
		}

		/// <summary>
		/// Time always costs 1; a kind not yet priced returns 0, which is also what callers get
		/// before CalculateLaborValueOfAllCommodities runs.
		/// </summary>
		public static float GetLaborValue(CommodityKind t)
		{
			if (t == CommodityKind.Time)
			{
				return 1f;
			}
			if (sInstance.mLaborValue.ContainsKey(t))
			{
				return (float)sInstance.mLaborValue[t];
			}
			return 0f;
		}
		#endregion

		#region Labor_Nodes_Methods
		/// <summary>
		/// Expands breadth-first: the agenda holds min nodes whose producing tradeoffs are still
		/// unexplored. A node already in sTable skips the search, and its current value, possibly
		/// float.MaxValue, is stored.
		/// </summary>
		void CalculateLaborValueOfCommodity(CommodityKind t)
		{
			Queue agenda = new Queue();
			MinLaborNode minNode = MinLaborNode.sTable[t] as MinLaborNode;
			if (minNode == null)
			{
				// The constructor registers the node in sTable, so a tradeoff cycle reaching this
				// commodity again reuses the node instead of queuing a new one.
				minNode = new MinLaborNode(t, 1f);
				agenda.Enqueue(minNode);

				while (agenda.Count > 0)
				{
					MinLaborNode node = agenda.Dequeue() as MinLaborNode;
					node.Expand(agenda);
				}
			}
			SetLaborValueOfCommodity(t, minNode.GetValue());
		}

		void SetLaborValueOfCommodity(CommodityKind t, float newValue)
		{
			mLaborValue[t] = newValue;
		}
		#endregion

		#region CommodityValue
		/// <summary>
		/// Each assignment through Value is clamped to the type's Min and Max, which are looked up
		/// on every set.
		/// </summary>
		class CommodityValue
		{
			CommodityKind mType;
			float mValue;
			public float mDecay;

			public CommodityValue(CommodityKind id, float newValue, float decay)
			{
				mType = id;
				mValue = newValue;
				mDecay = decay;
			}

			public float Value
			{
				get
				{
					return mValue;
				}
				set
				{
					float min = Commodities.Min(mType);
					float max = Commodities.Max(mType);
					mValue = Math.Min(max, Math.Max(value, min));
				}
			}
		}
		#endregion

		#region CommodityTypeData
		/// <summary>
		/// The two delegate constructors leave decay and the initial range at zero, and the
		/// get-only form marks the value as not overwritable.
		/// </summary>
		class CommodityTypeData
		{
			public CommodityKind mID;
			public int mNumParameters;
			public float mMin;
			public float mMax;
			public float mDecay;
			public bool mIsGenerallyPositive;
			public float mInitialMin;
			public float mInitialMax;
			public bool mCanValueBeOverwritten;

			public CommodityTypeData(CommodityKind id, int numParameters, float min, float max, float decay, bool isGenerallyPositive, float initialMin, float initialMax)
			{
				mID = id;
				mNumParameters = numParameters;
				mMin = min;
				mMax = max;
				mDecay = decay;
				mIsGenerallyPositive = isGenerallyPositive;
				mInitialMin = initialMin;
				mInitialMax = initialMax;
				mCanValueBeOverwritten = true;
			}

			public CommodityTypeData(CommodityKind id, int numParameters, float min, float max, bool isGenerallyPositive, GetCommodityValue getValueFunction)
			{
				mID = id;
				mNumParameters = numParameters;
				mMin = min;
				mMax = max;
				mIsGenerallyPositive = isGenerallyPositive;
				mCanValueBeOverwritten = false;
				Commodities.SetCommodityKindGetValueDelegate(mID, getValueFunction);
			}

			public CommodityTypeData(CommodityKind id, int numParameters, float min, float max, bool isGenerallyPositive, GetCommodityValue getValueFunction, SetCommodityValue setValueFunction)
			{
				mID = id;
				mNumParameters = numParameters;
				mMin = min;
				mMax = max;
				mIsGenerallyPositive = isGenerallyPositive;
				mCanValueBeOverwritten = true;
				Commodities.SetCommodityKindGetValueDelegate(mID, getValueFunction);
				Commodities.SetCommodityKindSetValueDelegate(mID, setValueFunction);
			}
		}
		#endregion

		#region Labor_Nodes
		/// <summary>
		/// A node in the labor search graph. mValues holds one cost per slot, UNDEFINED_TIME_VALUE
		/// (-1) until filled. A node is complete when no slot is undefined, and only then does its
		/// value reach its parents.
		/// </summary>
		abstract class LaborNode
		{
			protected const float UNDEFINED_TIME_VALUE = -1f;
			protected const float MAX_TIME_VALUE = float.MaxValue;

			protected int mNumUndefinedSlots;
			protected List<float> mValues = new List<float>();
			protected ArrayList mParents = new ArrayList();

			public abstract float GetValue();

			public LaborNode()
			{
			}

			public LaborNode(LaborNode parent, int parentSlot)
			{
				AddParent(parent, parentSlot);
			}

			public bool IsCompleted()
			{
				return mNumUndefinedSlots == 0;
			}

			/// <summary>
			/// Takes a slot's first cost, or keeps the lower of the old and new costs. Once
			/// complete, a value seen for the first time or lowered is pushed to every parent slot
			/// recursively. For example, a min node with slots 5 and 3 is worth 3; filling slot 0
			/// with 2 lowers it to 2 and notifies its parents.
			/// </summary>
			public void FillSlot(int slot, float amountOfTimeNeeded)
			{
				float oldValue = UNDEFINED_TIME_VALUE;
				if (IsCompleted())
				{
					oldValue = GetValue();
				}
				bool changed = false;
				float currentValue = mValues[slot];
				if (currentValue == UNDEFINED_TIME_VALUE)
				{
					mNumUndefinedSlots--;
					changed = true;
					mValues[slot] = amountOfTimeNeeded;
				}
				else if (amountOfTimeNeeded < currentValue)
				{
					changed = true;
					mValues[slot] = amountOfTimeNeeded;
				}
				if (IsCompleted())
				{
					if (changed)
					{
						float newValue = GetValue();
						if (newValue < oldValue || oldValue == UNDEFINED_TIME_VALUE)
						{
							// pass the improved value on to every parent
							foreach (ParentAndSlot parent in mParents)
							{
								parent.mNode.FillSlot(parent.mSlot, newValue);
							}
						}
					}
				}
			}

			public void AddUndefinedSlot()
			{
				mNumUndefinedSlots++;
				mValues.Add(UNDEFINED_TIME_VALUE);
			}

			/// <summary>
			/// Appends rather than replaces; PlusLaborNode's constructor calls it on an empty list.
			/// </summary>
			public void SetNumUndefinedSlots(int numUndefinedSlots)
			{
				mNumUndefinedSlots = numUndefinedSlots;
				for (int i = 0; i < numUndefinedSlots; i++)
				{
					mValues.Add(UNDEFINED_TIME_VALUE);
				}
			}

			protected void AddParent(LaborNode parent, int parentSlot)
			{
				mParents.Add(new ParentAndSlot(parent, parentSlot));
			}

			/// <summary>
			/// Adds a float.MaxValue slot without counting it as undefined, so a min node with no
			/// producers completes at float.MaxValue.
			/// </summary>
			protected void ForceMaxValue()
			{
				mValues.Add(MAX_TIME_VALUE);
			}

			protected class ParentAndSlot
			{
				public LaborNode mNode;
				public int mSlot;

				public ParentAndSlot(LaborNode parent, int slot)
				{
					mNode = parent;
					mSlot = slot;
				}
			}
		}

		/// <summary>
		/// Prices one tradeoff: slot i holds the per-unit cost of input i, and AmountsNeeded[i]
		/// holds the quantity.
		/// </summary>
		class PlusLaborNode : LaborNode
		{
			public float[] AmountsNeeded;

			public PlusLaborNode(LaborNode parent, int parentSlot, int numUndefinedSlots)
				: base(parent, parentSlot)
			{
				SetNumUndefinedSlots(numUndefinedSlots);
				AmountsNeeded = new float[numUndefinedSlots];
			}

			/// <summary>
			/// Needing 2 units of a commodity priced 3 plus 0.5 Time gives |3×2| + |1×0.5| = 6.5.
			/// An input still at float.MaxValue dominates the total.
			/// </summary>
			public override float GetValue()
			{
				float total = 0f;
				int index = 0;
				foreach (float value in mValues)
				{
					float amountNeeded = AmountsNeeded[index];
					total += Math.Abs(value * amountNeeded);
					index++;
				}
				return total;
			}
		}

		class MinLaborNode : LaborNode
		{
			/// <summary>
			/// Shared across one whole calculation so each commodity gets a single min node; only
			/// CalculateLaborValueOfAllCommodities clears it.
			/// </summary>
			public static Hashtable sTable = new Hashtable();

			CommodityKind mCommodity;
			float mAmountNeeded;

			public MinLaborNode(CommodityKind t, float amountNeeded)
			{
				mCommodity = t;
				mAmountNeeded = amountNeeded;
				sTable[t] = this;
			}

			/// <summary>
			/// Adds one slot per tradeoff output that makes a positive constant amount of this
			/// commodity, so a tradeoff listing it twice gets two slots.
			/// </summary>
			public void Expand(Queue agenda)
			{
				List<Tradeoff> tradeoffs = Tradeoffs.GetTradeoffsOutputting(mCommodity);
				int slot = 0;
				if (tradeoffs.Count > 0)
				{
					foreach (Tradeoff tradeoff in tradeoffs)
					{
						int outputIndex = 0;
						foreach (CommodityChange output in tradeoff.mOutputs)
						{
							CommodityKind outputCommodity = output.Commodity;
							if (outputCommodity == mCommodity && output.ConstantChange > 0f)
							{
								AddUndefinedSlot();
								AddTradeoff(agenda, tradeoff, outputIndex, slot);
								slot++;
							}
							outputIndex++;
						}
					}
				}
				// With no producer, the parents receive float.MaxValue and this node completes at
				// that value.
				if (slot == 0)
				{
					// nothing produces this commodity
					foreach (ParentAndSlot parent in mParents)
					{
						parent.mNode.FillSlot(parent.mSlot, MAX_TIME_VALUE);
					}
					ForceMaxValue();
				}
			}

			public override float GetValue()
			{
				float minValue = MAX_TIME_VALUE;
				foreach (float value in mValues)
				{
					if (value < minValue)
					{
						minValue = value;
					}
				}
				return minValue;
			}

			/// <summary>
			/// Builds the cost list for one tradeoff: its inputs, plus any other output that lowers
			/// a commodity, each scaled by mAmountNeeded / amountProduced. Producing 4 units from 2
			/// of X, for 1 unit needed, puts 0.5 of X in the list.
			/// </summary>
			void AddTradeoff(Queue agenda, Tradeoff t, int whichIndex, int slot)
			{
				ArrayList needed = new ArrayList();
				if (t.mInputs == null)
				{
					// Stores the empty list on the tradeoff object itself, so later passes find
					// non-null inputs.
					t.mInputs = new List<CommodityChange>();
				}
				foreach (CommodityChange input in t.mInputs)
				{
					needed.Add(new CommodityFloatPair(input.Commodity, input.ConstantChange));
				}

				float amountProduced = 0f;
				int index = 0;
				foreach (CommodityChange output in t.mOutputs)
				{
					if (index == whichIndex)
					{
						amountProduced = output.ConstantChange;
					}
					else
					{
						// side effects that work against a commodity have to be paid for too
						bool isPositive = Commodities.IsCommodityGenerallyPositive(output.Commodity);
						if ((isPositive && output.ConstantChange < 0f) || (!isPositive && output.ConstantChange > 0f))
						{
							needed.Add(new CommodityFloatPair(output.Commodity, -output.ConstantChange));
						}
					}
					index++;
				}

				// A tradeoff with no costs is treated as taking one unit of Time.
				if (needed.Count == 0)
				{
					needed.Add(new CommodityFloatPair(CommodityKind.Time, 1f));
				}

				// A tradeoff costing only Time fills this node's slot directly without a plus
				// node; 1 Time making 4 units gives 0.25.
				if (needed.Count == 1 && ((CommodityFloatPair)needed[0]).mType == CommodityKind.Time)
				{
					float timeNeeded = ((CommodityFloatPair)needed[0]).mChange * (mAmountNeeded / amountProduced);
					FillSlot(slot, timeNeeded);
					return;
				}

				PlusLaborNode plusNode = new PlusLaborNode(this, slot, needed.Count);
				int i = 0;
				foreach (CommodityFloatPair pair in needed)
				{
					CommodityKind type = pair.mType;
					float amountNeeded = pair.mChange * (mAmountNeeded / amountProduced);
					plusNode.AmountsNeeded[i] = amountNeeded;
					if (pair.mType == CommodityKind.Time)
					{
						// A Time slot is priced at 1 per unit, with AmountsNeeded supplying the
						// quantity.
						plusNode.FillSlot(i, 1f);
					}
					else
					{
						MinLaborNode node = sTable[type] as MinLaborNode;
						if (node != null)
						{
							node.AddParent(plusNode, i);
							// A finished node contributes its value now. An unfinished one puts
							// float.MaxValue in the slot and lowers it through FillSlot once it
							// completes.
							if (node.IsCompleted())
							{
								plusNode.FillSlot(i, node.GetValue());
							}
							else
							{
								plusNode.FillSlot(i, MAX_TIME_VALUE);
							}
						}
						else
						{
							// A new commodity gets its own node and is queued; its slot stays
							// undefined, so the plus node cannot complete until that node reports.
							node = new MinLaborNode(type, 1f);
							node.AddParent(plusNode, i);
							agenda.Enqueue(node);
						}
					}
					i++;
				}
			}

			class CommodityFloatPair
			{
				public CommodityKind mType;
				public float mChange;

				public CommodityFloatPair(CommodityKind t, float change)
				{
					mType = t;
					mChange = change;
				}
			}
		}
		#endregion
	} // class Commodities
	#endregion

}

/*
 * Keeps the trait chips installed in one sim and loads the shared chip catalogue.
 * CreateTraitChipTable fills the static sDictionary from a spreadsheet, and CreateTraitChip builds
 * chip objects from those entries. Each manager holds its chips in two views: mValues keyed by
 * chip name, and mTraitChipSlots indexed by slot. Each chip's TraitChipSlot ties the two together,
 * and mNumTraitChipSlots marks how many slots are unlocked. AddTraitChip, SwapTraitChipSlots and
 * RemoveTraitChip keep both views in step and apply chips to the owner, which is found lazily from
 * a stored description id. ImportContent rebuilds only mValues, so OnLoadFixup must run afterwards
 * to refill the slot array and re-apply the chips.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using System;
using System.Collections.Generic;

namespace Sims3.Gameplay.ActorSystems
{
	public class TraitChipManager : GenericManager<TraitChipName, TraitChipStaticData, TraitChip>, IExportableContent
	{
		#region Utility Methods

		private const string kTraitChipSpreadsheet = "TraitChips";
		private const string kTraitChipTabName = "Chips";
		private const string kTraitChipColumnName = "Name";

		// Columns in the spreadsheets that will attempt to parse an enum as a string
		private const string kTraitChipNameColumnName = "TraitChipName";
		private const string kTraitChipTypeColumnName = "TraitChipType";
		private const string kTraitChipHiddenTrait = "TraitName";

		// Columns in the spreadsheets that are read as strings or integers
		private const string kTraitChipNameKeyColumnName = "NameHalKey";
		private const string kTraitChipDescKeyColumnName = "DescHalKey";
		private const string kTraitChipMedatorNameColumnName = "MedatorName";
		private const string kTraitChipLevelToCreateColumnName = "LevelToCreate";
		private const string kTraitChipComponent1ColumnName = "Component1";
		private const string kTraitChipComponent2ColumnName = "Component2";
		private const string kTraitChipComponent3ColumnName = "Component3";
		private const string kTraitChipIconNameColumnName = "IconName";
		private const string kTraitChipInstalledValueColumnName = "InstalledValue";
		private const string kTraitChipSellValue = "Price";


        /// <summary>
        /// These are tunable counts, but the slot array itself is sized by kNumTraitChipSlots.
        /// Unlocked slots run from 0 up to mNumTraitChipSlots minus one.
        /// </summary>
        [Tunable, TunableComment("Range:  Integer.  Description:  Starting number of trait chip slots")]
        public static int kStartingNumTraitChipSlots = 2;
        [Tunable, TunableComment("Range:  Integer.  Description:  Max number of trait chip slots")]
		public static int kMaxNumTraitChipSlots = 7;
		public const int kNumTraitChipSlots = 7;

		/// <summary>
		/// Property keys for export and import. Each chip's child record is keyed by
		/// kHashNumTraitChips plus its index, so three chips use that key plus 0, 1 and 2.
		/// </summary>
		private const UInt32 kHashNumTraitChips = 0x0F44789D;
		private const UInt32 kHashNumTraitChipSlots = 0xD3852F9E;

		/// <summary>
		/// Keys for the name and slot values written inside each chip's child record.
		/// </summary>
		private const UInt32 kTraitChipName = 0x0F447900;
		private const UInt32 kTraitChipSlot = 0x0F448000;

		/// <summary>
		/// Count of unlocked slots; every slot bounds check below compares against this, not
		/// against the array length.
		/// </summary>
		private int mNumTraitChipSlots = 0;
		private ulong mSimDescriptionId;
		public string mNonSentientName;
		/// <summary>
		/// Slot view of the installed chips. Entries at or past mNumTraitChipSlots are never
		/// returned by GetTraitChip.
		/// </summary>
		private TraitChip[] mTraitChipSlots = new TraitChip[kNumTraitChipSlots];

		public static void CreateTraitChipTable()
		{
			XmlDbData data = XmlDbData.ReadData(TraitChipManager.kTraitChipSpreadsheet);

			if ((data == null) || (data.Tables == null))
			{
				// Data not read or loaded
				return;
			}

			XmlDbTable table;
			if (!data.Tables.TryGetValue(kTraitChipTabName, out table))
			{
				return;
			}

			// A row is skipped unless all three enum columns parse. The remaining columns are read
			// as strings or integers and stored unchanged in the static data, keyed by the chip
			// name cast to ulong.
			foreach (XmlDbRow row in table.Rows)
			{
				TraitChipName traitChipName;
				TraitChipType traitChipType;
				TraitNames trait;

				if ((row.TryGetEnum<TraitChipName>(TraitChipManager.kTraitChipNameColumnName, out traitChipName, TraitChipName.Undefined)) && 
					row.TryGetEnum<TraitChipType>(TraitChipManager.kTraitChipTypeColumnName, out traitChipType, TraitChipType.Undefined) &&
					row.TryGetEnum<TraitNames>(TraitChipManager.kTraitChipHiddenTrait, out trait, TraitNames.Unknown))
				{
					string descStrHashKey = row.GetString(TraitChipManager.kTraitChipDescKeyColumnName);
					string nameStrHashKey = row.GetString(TraitChipManager.kTraitChipNameKeyColumnName);
					string mediatorName = row.GetString(TraitChipManager.kTraitChipMedatorNameColumnName);
					string iconName = row.GetString(TraitChipManager.kTraitChipIconNameColumnName);
					int desiredLevel = row.GetInt(TraitChipManager.kTraitChipLevelToCreateColumnName);
					string component1 = row.GetString(TraitChipManager.kTraitChipComponent1ColumnName);
					string component2 = row.GetString(TraitChipManager.kTraitChipComponent2ColumnName);
					string component3 = row.GetString(TraitChipManager.kTraitChipComponent3ColumnName);
					int chipInstalledValue = row.GetInt(TraitChipManager.kTraitChipInstalledValueColumnName);
					int chipSellValue = row.GetInt(TraitChipManager.kTraitChipSellValue);

					TraitChipStaticData tcData = new TraitChipStaticData(
						traitChipName,
						traitChipType,
						trait,
						nameStrHashKey,
						descStrHashKey,
						mediatorName,
						iconName,
						desiredLevel,
						component1,
						component2,
						component3,
						chipInstalledValue, 
						chipSellValue);
					sDictionary.Add((ulong)traitChipName, tcData);
				}
			}
		}

		/// <summary>
		/// Returns null for a name that is not in the table rather than throwing; the ulong
		/// overload below takes the raw key as stored in sDictionary.
		/// </summary>
		public static TraitChipStaticData GetStaticElement(TraitChipName guid)
		{
			if (sDictionary.ContainsKey((ulong)guid))
			{
				return sDictionary[(ulong)guid];
			}

			return null;
		}

		public static TraitChipStaticData GetStaticElement(ulong guid)
		{
			if (sDictionary.ContainsKey(guid))
			{
				return sDictionary[guid];
			}

			return null;
		}

		public static TraitChip CreateTraitChip(TraitChipName traitChipName)
		{
			TraitChipStaticData data = GetStaticElement(traitChipName);

			// An unknown name has no static data and creates no chip.
			if (data == null)
			{
				return null;
			}
			// The object is created from the static data's mediator name. If the result is not a
			// TraitChip, the as-cast gives null and no chip is returned; otherwise the chip is
			// initialized with that static data.
			TraitChip traitChip = GlobalFunctions.CreateObjectOutOfWorld( data.MedatorName, ProductVersion.EP11) as TraitChip;
			if (traitChip != null)
			{
				traitChip.InitializeTraitChip(data);
				return traitChip;
			}

			return null;
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Leaves mSimDescriptionId at 0, so Owner returns null until ResetOwnerSimDescription sets
		/// an id.
		/// </summary>
		protected TraitChipManager() { }

		public TraitChipManager(SimDescription desc)
		{
			mSimDescriptionId = desc.SimDescriptionId;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Both this and OnSimDisposed destroy every chip through CleanupTraitChips.
		/// </summary>
		public void Dispose()
		{
			CleanupTraitChips();
		}

        public void OnSimDisposed()
        {
            CleanupTraitChips();
        }

		/// <summary>
		/// Clearing the cached owner makes the next Owner read look up the new id.
		/// </summary>
		public void ResetOwnerSimDescription(ulong simDescriptionId)
		{
			mSimDescriptionId = simDescriptionId;
			mOwner = null;
		}

		/// <summary>
		/// Sets the unlocked count back to the tuned starting value, which is 2 by default.
		/// </summary>
		public void InitializeTraitChips()
		{
			mValues.Clear();
			mNumTraitChipSlots = TraitChipManager.kStartingNumTraitChipSlots;
		}

		/// <summary>
		/// Raises the number of trait chip slots to the specified count
		/// </summary>
		public void UpgradeNumTraitChips(int mGoalChipCount)
		{
			// Only ever raises the count, and never past kMaxNumTraitChipSlots. With 2 slots, a
			// goal of 4 gives 4. A goal of 2, a goal of 8 when the max is 7, or any goal once the
			// count is already 7 leaves it unchanged.
			if (this.mNumTraitChipSlots >= TraitChipManager.kMaxNumTraitChipSlots)
			{
			}
			else if (mGoalChipCount > TraitChipManager.kMaxNumTraitChipSlots)
			{
			}
			else if (mGoalChipCount <= mNumTraitChipSlots)
			{
			}
			else
			{
				mNumTraitChipSlots = mGoalChipCount;
			}
		}
		
		public int GetOpenTraitChipSlot()
		{
			// Scans only unlocked slots and returns the first empty index. With slots 0 and 1
			// filled and 3 unlocked it returns 2; -1 means every unlocked slot is full.
			for (int i = 0; i < NumTraitSlots; i++)
			{
				if (mTraitChipSlots[i] == null)
				{
					return i;
				}
			}
			return -1;
		}

		public void ResetAllInstalledChips()
		{
			// Re-applies every chip in List to the current Owner.
			foreach(TraitChip traitChip in this.List)
			{
				traitChip.AddTraitChipToSim(Owner);
			}
		}

		/// <summary>
		/// Returns currently installed chips as a list
		/// </summary>
		/// <returns>List of Installed Chip Slots</returns>
		public List<TraitChip> GetInstalledTraitChips()
		{
			// Builds a new list, so callers may change it without altering mValues; its order
			// follows the dictionary's enumeration.
			List<TraitChip> list = new List<TraitChip>();
			foreach (KeyValuePair<ulong, TraitChip> item in mValues)
			{
				list.Add(item.Value);
			}
			return list;
		}

		public TraitChip GetTraitChip(int slot)
		{
			// The check allows only the unlocked range.
			if ((slot < 0) || (slot >= mNumTraitChipSlots))
			{
				return null;
			}
			else
			{
				return mTraitChipSlots[slot];
			}
		}

		/// <summary>
		/// Returns the internal array itself, with all kNumTraitChipSlots entries including locked
		/// ones, so writes to it change this manager's slot state.
		/// </summary>
		public TraitChip[] GetAllTraitChips()
		{
			return mTraitChipSlots;
		}

		public bool AddTraitChip(TraitChip traitChip, int slot)
		{
			if (traitChip != null)
			{
				// A null chip or a slot outside the unlocked range makes the method return false.
				bool bResult = (slot >= 0) && (slot < mNumTraitChipSlots);

				if (bResult)
				{
					// Only one chip per name is kept. An existing chip with this name has its slot
					// cleared (only if the array still points to it), is removed, and is destroyed
					// unless it is the same object. Adding a chip again to another slot therefore
					// just moves it: chip X in slot 1 added again to slot 3 leaves slot 1 empty
					// and X in slot 3.
					TraitChip oldChip = GetElement(traitChip.TraitChipName);
					if ((oldChip != null) && (oldChip.TraitChipSlot >= 0) && (oldChip.TraitChipSlot < kNumTraitChipSlots) && (mTraitChipSlots[oldChip.TraitChipSlot] == oldChip))
					{
						mTraitChipSlots[oldChip.TraitChipSlot] = null;
					}
					RemoveElement((ulong)traitChip.TraitChipName);
					if ((oldChip != null) && (oldChip != traitChip))
					{
						oldChip.Destroy();
					}
					mValues.Add((ulong)traitChip.TraitChipName, traitChip);

					// The chip's own slot field and the array entry are set together so the two
					// views agree, then the chip is applied to the owner.
					traitChip.TraitChipSlot = slot;
					mTraitChipSlots[slot] = traitChip;
					traitChip.AddTraitChipToSim(Owner);

					return true;
				}
			}

			return false;
		}

		public void SwapTraitChipSlots(int slotA, int slotB)
		{
			TraitChip traitChipA = null;
			TraitChip traitChipB = null;

			// Both slots must be distinct and unlocked, but either may be empty, which turns this
			// into a move. With A in slot 0 and slot 3 empty, the result is slot 0 empty and A in
			// slot 3 with TraitChipSlot 3. mValues is keyed by name, so it needs no change.
			if ((slotA != slotB) && (slotA >= 0) && (slotA < mNumTraitChipSlots) && (slotB >= 0) && (slotB < mNumTraitChipSlots))
			{
				traitChipA = mTraitChipSlots[slotA];
				traitChipB = mTraitChipSlots[slotB];

				if (traitChipA != null)
				{
					traitChipA.TraitChipSlot = slotB;
				}

				if (traitChipB != null)
				{
					traitChipB.TraitChipSlot = slotA;
				}

				mTraitChipSlots[slotA] = traitChipB;
				mTraitChipSlots[slotB] = traitChipA;
			}
		}

		public TraitChip RemoveTraitChip(int slot)
		{
			// Returns the removed chip without destroying it, or null if the slot is empty or out
			// of range. The caller decides what happens to it; MergeTravelData and
			// CleanupTraitChips destroy it.
			TraitChip traitChip = null;

			if ((slot >= 0) && (slot < mNumTraitChipSlots))
			{
				traitChip = mTraitChipSlots[slot];

				if (traitChip != null)
				{
					RemoveElement((ulong)traitChip.TraitChipName);
					mTraitChipSlots[slot] = null;
				}
			}

			return traitChip;
		}

		public void MergeTravelData(TraitChipManager traitChipManager)
		{
			// Makes this manager match another one. Chips the other lacks are destroyed, shared
			// chips move to the other's slot, and chips only the other has are created here.
			// Removal is deferred to the second loop so the chips being enumerated are not removed
			// mid-loop.
			List<TraitChip> removeList = new List<TraitChip>();

			// Destroy chips that are no longer wanted and move other chips to their new slot.
			foreach (TraitChip chip in List)
			{
				TraitChip newChip = traitChipManager.GetElement((ulong)chip.TraitChipName);

				if (newChip == null)
				{
					removeList.Add(chip);
				}
				else
				{
					// A swap also moves whatever held the target slot into this chip's old slot.
					// For example, with A in slot 0 and B in slot 2, and A in slot 2 on the other
					// side, B ends up in slot 0.
					if (chip.TraitChipSlot != newChip.TraitChipSlot)
					{
						// Swap the chips
						this.SwapTraitChipSlots(chip.TraitChipSlot, newChip.TraitChipSlot);
					}
				}
			}

			foreach (TraitChip chip in removeList)
			{
				this.RemoveTraitChip(chip.TraitChipSlot);
				chip.Destroy();
			}

			// Add the new chips that this TraitChipManager lacks.
			foreach (TraitChip newChip in traitChipManager.List)
			{
				// A new chip takes the other manager's slot number; AddTraitChip returns false if
				// that slot is not unlocked here.
				int slot = newChip.TraitChipSlot;
				TraitChip chip = GetElement((ulong)newChip.TraitChipName);

				if (chip == null)
				{
					chip = CreateTraitChip(newChip.TraitChipName);
					if (chip != null)
					{
						this.AddTraitChip(chip, slot);
					}
				}
			}
		}

		public bool OnLoadFixup()
		{
			bool bResult = true;
			foreach (TraitChip traitChip in mValues.Values)
			{
				// Results are combined with &=, so one failing chip makes the whole result false
				// while the loop still fixes up the rest.
				bResult &= traitChip.OnLoadFixup();

				int slot = traitChip.TraitChipSlot;

				// Rebuilds the slot array from mValues, which ImportContent does not fill, and
				// re-applies each slotted chip to the owner. Chips with a negative slot stay only
				// in mValues.
				if (slot >= 0)
				{
					traitChip.AddTraitChipToSim( Owner );
					mTraitChipSlots[slot] = traitChip;
				}
			}

			return bResult;
		}

		protected override void OnRemoved(TraitChip traitChip)
		{
			// Takes the removed chip's effect off the sim; the chip object itself is not destroyed
			// here.
			traitChip.RemoveTraitChipFromSim();
		}

		public new TraitChip GetElement(TraitChipName guid)
		{
			// Hides the base overload so callers can pass the enum name, which is cast to the
			// ulong key.
			return base.GetElement((ulong)guid);
		}
		#endregion

		#region Properties

		public int NumTraitSlots
		{
			get { return mNumTraitChipSlots; }
		}

        public int MaxNumTraitSlots
        {
            // Reports the tunable maximum, not the size of the slot array.
            get { return kMaxNumTraitChipSlots; }
        }

		/// <summary>
		/// Not persisted; Owner refills it from mSimDescriptionId.
		/// </summary>
		[Persistable(false)]
		private SimDescription mOwner = null;
		public SimDescription Owner
		{
			get
			{
				// The cached description is reused only while it is still valid; otherwise it is
				// looked up again. An id of 0 yields null without any lookup.
				if (mOwner != null && mOwner.IsValid && mOwner.IsValidDescription)
				{
					return mOwner;
				}
				if (mSimDescriptionId == 0)
				{
					return null;
				}
				mOwner = SimDescription.Find(mSimDescriptionId);
				return mOwner;
			}
		}

		public Sim OwnerSim
		{
			get
			{
				SimDescription desc = Owner;
				if (desc == null)
				{
					return null;
				}
				// Null when there is no owner; otherwise the description's CreatedSim.
				return desc.CreatedSim;
			}
		}
		#endregion

		#region IExportableContent Members

		public bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			// The count written is mValues.Count, but children are written only for non-null chips
			// and are numbered consecutively, so ImportContent skips any child index that is
			// missing.
			writer.WriteUint32(TraitChipManager.kHashNumTraitChips, (uint) mValues.Count);
			writer.WriteUint32(TraitChipManager.kHashNumTraitChipSlots, (uint) mNumTraitChipSlots);
			uint count = 0;
			Dictionary<ulong, TraitChip>.Enumerator enumerator = mValues.GetEnumerator();
			while (enumerator.MoveNext())
			{
				KeyValuePair<ulong, TraitChip> item = enumerator.Current;
				if (item.Value != null)
				{
					IPropertyStreamWriter child = writer.CreateChild(TraitChipManager.kHashNumTraitChips + count);
					child.WriteUint64(TraitChipManager.kTraitChipName, (ulong)item.Value.TraitChipName);
					child.WriteInt32(TraitChipManager.kTraitChipSlot, item.Value.TraitChipSlot);
					writer.CommitChild();
					count++;
				}
			}
			return true;
		}

		public bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			// Read number of chips;
			uint numTraitChips;
			reader.ReadUint32(TraitChipManager.kHashNumTraitChips, out numTraitChips, 0);

			// Read number of slots.
			uint numTraitChipSlots;
			// A missing slot count falls back to the tuned starting value, and a missing chip
			// count falls back to 0.
			reader.ReadUint32(TraitChipManager.kHashNumTraitChipSlots, out numTraitChipSlots, (UInt32)TraitChipManager.kStartingNumTraitChipSlots);
			mNumTraitChipSlots = (int) numTraitChipSlots;

			for (UInt32 i = 0; i < numTraitChips; i++)
			{
				IPropertyStreamReader child = reader.GetChild(TraitChipManager.kHashNumTraitChips + i);
				if (child != null)
				{
					ulong traitChipNameGuid;
					child.ReadUint64(TraitChipManager.kTraitChipName, out traitChipNameGuid, 0);

					int slot;
					child.ReadInt32(TraitChipManager.kTraitChipSlot, out slot, 0);

					// Chips are recreated from the catalogue, and names without static data are
					// dropped. The slot array and the sim are left for OnLoadFixup.
					TraitChip traitChip = TraitChipManager.CreateTraitChip((TraitChipName)traitChipNameGuid);
					if (traitChip != null)
					{
						this.mValues.Add((ulong)traitChip.TraitChipName, traitChip);
						traitChip.TraitChipSlot = slot;
					}
				}
			}
			return true;
		}
		#endregion

		public void CleanupTraitChips()
		{
			// The chips are copied out first because RemoveTraitChip calls RemoveElement during
			// the slot loop. Every copied chip, slotted or not, is then destroyed and mValues
			// cleared.
			List<TraitChip> traitChips = new List<TraitChip>();

			foreach (TraitChip traitChip in mValues.Values)
			{
				traitChips.Add(traitChip);
			}

			for (int i = 0; i < mNumTraitChipSlots; i++)
			{
				if (mTraitChipSlots[i] != null)
				{
					RemoveTraitChip(i);
				}
			}

			foreach (TraitChip traitChip in traitChips)
			{
				traitChip.Destroy();
			}

			mValues.Clear();
		}
	}
}

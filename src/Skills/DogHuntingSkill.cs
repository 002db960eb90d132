/*
 * Decides what a dog digs up when hunting, creates that object and tracks the dog's finds for the
 * skill journal. GetHuntable rolls a success chance that grows with skill level. On success it
 * gathers fragment entries and rock, gem and metal entries whose level range contains the current
 * level, makes a weighted pick and builds the object. On failure it builds a random failure object
 * instead. Every real find updates the per-type or unique-find counters, which drive the journal
 * stats and the three finder opportunities and are saved and loaded through ExportContent and
 * ImportContent.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.PetObjects;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.Skills
{
	public class DogHuntingSkill : Skill
	{
		public static string sLocalizationKey = "Gameplay/Skills/DogHunting";

		/// <summary>
		/// Journal entry for reaching kNumGemsForGemFinder gems. It holds no state of its own:
		/// Completed and IsNew read and write fields on the owning skill, so the flag is persisted
		/// with the skill.
		/// </summary>
		private class OppGemFinder : ILifetimeOpportunity
		{
			private DogHuntingSkill mSkill;

			public string Title
			{
				get
				{
					return mSkill.LocalizeString("GemFinderTitle", new object[0]);
				}
			}

			public string RewardDescription
			{
				get
				{
					return mSkill.LocalizeString("GemFinderDescription", new object[0]);
				}
			}

			public bool Completed
			{
				get
				{
					return mSkill.OppGemFinderCompleted;
				}
			}

			public string AchievedDescription
			{
				get
				{
					return mSkill.LocalizeString("GemFinderAchieved", mSkill.mSkillOwner);
				}
			}

			public bool IsNew
			{
				get
				{
					return mSkill.mOppGemFinderIsNew;
				}
				set
				{
					mSkill.mOppGemFinderIsNew = value;
				}
			}

			public OppGemFinder(DogHuntingSkill skill)
			{
				mSkill = skill;
			}
		}

		/// <summary>
		/// Same pattern as OppGemFinder, driven by the metal count and kNumMetalsForMetalFinder.
		/// </summary>
		private class OppMetalFinder : ILifetimeOpportunity
		{
			private DogHuntingSkill mSkill;

			public string Title
			{
				get
				{
					return mSkill.LocalizeString("MetalFinderTitle", new object[0]);
				}
			}

			public string RewardDescription
			{
				get
				{
					return mSkill.LocalizeString("MetalFinderDescription", new object[0]);
				}
			}

			public bool Completed
			{
				get
				{
					return mSkill.OppMetalFinderCompleted;
				}
			}

			public string AchievedDescription
			{
				get
				{
					return mSkill.LocalizeString("MetalFinderAchieved", mSkill.mSkillOwner);
				}
			}

			public bool IsNew
			{
				get
				{
					return mSkill.mOppMetalFinderIsNew;
				}
				set
				{
					mSkill.mOppMetalFinderIsNew = value;
				}
			}

			public OppMetalFinder(DogHuntingSkill skill)
			{
				mSkill = skill;
			}
		}

		/// <summary>
		/// Same pattern as OppGemFinder, driven by the rock count and kNumRocksForRockFinder.
		/// </summary>
		private class OppRockFinder : ILifetimeOpportunity
		{
			private DogHuntingSkill mSkill;

			public string Title
			{
				get
				{
					return mSkill.LocalizeString("RockFinderTitle", new object[0]);
				}
			}

			public string RewardDescription
			{
				get
				{
					return mSkill.LocalizeString("RockFinderDescription", new object[0]);
				}
			}

			public bool Completed
			{
				get
				{
					return mSkill.OppRockFinderCompleted;
				}
			}

			public string AchievedDescription
			{
				get
				{
					return mSkill.LocalizeString("RockFinderAchieved", mSkill.mSkillOwner);
				}
			}

			public bool IsNew
			{
				get
				{
					return mSkill.mOppRockFinderIsNew;
				}
				set
				{
					mSkill.mOppRockFinderIsNew = value;
				}
			}

			public OppRockFinder(DogHuntingSkill skill)
			{
				mSkill = skill;
			}
		}

		/// <summary>
		/// Journal stat showing how many objects of one rock, gem or metal type the dog has found.
		/// </summary>
		private class NumRGMFound : ITrackedStat
		{
			private CollectedRgmType mRGMType;

			private DogHuntingSkill mSkill;

			public string Description
			{
				get
				{
					int value = 0;
					int value2 = 0;
					int value3 = 0;
					// A type with no entry yet leaves the count at 0. The default branch covers
					// Rock and any other value.
					switch (mRGMType)
					{
					case CollectedRgmType.Gem:
						mSkill.mNumRGMFound.TryGetValue(CollectedRgmType.Gem, out value);
						return mSkill.LocalizeString("NumGemsFound", value);
					case CollectedRgmType.Metal:
						mSkill.mNumRGMFound.TryGetValue(CollectedRgmType.Metal, out value2);
						return mSkill.LocalizeString("NumMetalsFound", value2);
					default:
						mSkill.mNumRGMFound.TryGetValue(CollectedRgmType.Rock, out value3);
						return mSkill.LocalizeString("NumRocksFound", value3);
					}
				}
			}

			public NumRGMFound(DogHuntingSkill skill, CollectedRgmType rgmType)
			{
				mSkill = skill;
				mRGMType = rgmType;
			}
		}

		/// <summary>
		/// Journal stat for the counter that FragmentedObjectAssembled increments.
		/// </summary>
		private class NumFragmentedObjectsCompleted : ITrackedStat
		{
			private DogHuntingSkill mSkill;

			public string Description => mSkill.LocalizeString("NumFragmentedObjectsCompleted", mSkill.mNumFragmentedItemsCompelted);

			public NumFragmentedObjectsCompleted(DogHuntingSkill skill)
			{
				mSkill = skill;
			}
		}

		/// <summary>
		/// Journal stat for the counter that SendFoundHuntableEventsAndTNS increments for finds
		/// that are not rocks, gems or metals.
		/// </summary>
		private class NumUniqueCollectablesFound : ITrackedStat
		{
			private DogHuntingSkill mSkill;

			public string Description => mSkill.LocalizeString("NumUniqueCollectablesFound", mSkill.mNumUniqueCollectablesFound);

			public NumUniqueCollectablesFound(DogHuntingSkill skill)
			{
				mSkill = skill;
			}
		}

		/// <summary>
		/// Index 0 is the percent chance at skill level 0 and index 1 is the chance at
		/// MaxSkillLevel. ShouldGiveSucceedObject scales both by the AlphaPet multiplier.
		/// </summary>
		[TunableAttribute]
		[TunableCommentAttribute("Range 0-100, Min/Max chance of dog succesfully finding huntable linearly interpolated based on dog's hunting skill level.")]
		private static int[] kMinMaxChanceFindHuntable = new int[2]
		{
			20,
			80
		};

		[TunableAttribute]
		[TunableCommentAttribute("Range 0.0 - 1.0.  The chance a spawner will attempt to spawn a dig spot instead of the normally spawned objects.")]
		public static float kChanceOfSpawningDigSpot = 0.2f;

		[TunableCommentAttribute("Range 0-10. Skill level required to dig up spawnable dig spots")]
		[TunableAttribute]
		private static int kSkillLevelNeededToDigUpDigSpots = 1;

		/// <summary>
		/// Compared against SkillLevel by CanFetchDates.
		/// </summary>
		[TunableCommentAttribute("Range 0-10. Skill level required to dig up spawnable dig spots")]
		[TunableAttribute]
		private static int kSkillLevelNeededToFetchDates = 5;

		[TunableCommentAttribute("Time until dog hunting map tags fade after locate collectible interaction is run")]
		[TunableAttribute]
		public static int kMinsUntilMaptagsFade = 60;

		/// <summary>
		/// Read by OppGemFinderCompleted. Once the count reaches this number, gem entries also get
		/// their bonus weight in GetHuntable.
		/// </summary>
		[TunableAttribute]
		[TunableCommentAttribute("Number of gems needed for Gem Finder LifetimeOpp")]
		public static int kNumGemsForGemFinder = 50;

		[TunableCommentAttribute("Number of metals needed for Metal Finder LifetimeOpp")]
		[TunableAttribute]
		public static int kNumMetalsForMetalFinder = 50;

		[TunableCommentAttribute("Number of rocks needed for Rock Finder LifetimeOpp")]
		[TunableAttribute]
		public static int kNumRocksForRockFinder = 50;

		/// <summary>
		/// Static and shared by every dog. Filled only by ParseData and filtered by level in
		/// GetFragmentData.
		/// </summary>
		private static List<HunatbleFragmentData> sHuntableFragments = new List<HunatbleFragmentData>();

		/// <summary>
		/// Not saved. Rebuilt by CreateSkillJournalInfo and null until that runs.
		/// </summary>
		[Persistable(false)]
		private List<ITrackedStat> mTrackedStats;

		[Persistable(false)]
		private List<ILifetimeOpportunity> mLifetimeOpportunities;

		private int mNumUniqueCollectablesFound;

		private int mNumFragmentedItemsCompelted;

		/// <summary>
		/// Holds kInvalidHandle whenever no fade alarm is pending.
		/// </summary>
		private AlarmHandle mRemoveMapTagsHandle = AlarmHandle.kInvalidHandle;

		/// <summary>
		/// Count of finds per collected type. A type is added on its first find, so a missing key
		/// means zero.
		/// </summary>
		private Dictionary<CollectedRgmType, int> mNumRGMFound = new Dictionary<CollectedRgmType, int>();

		/// <summary>
		/// Backing fields for the opportunities' IsNew. They start true and fall back to true on
		/// import when the key is absent.
		/// </summary>
		private bool mOppGemFinderIsNew = true;

		private bool mOppMetalFinderIsNew = true;

		private bool mOppRockFinderIsNew = true;

		/// <summary>
		/// Property-stream keys used by ExportContent and ImportContent. Changing a value means
		/// saves written under the old key are no longer read back.
		/// </summary>
		private const uint kHashOppGemFinderIsNew = 203968136u;

		private const uint kHashOppMetalFinderIsNew = 203968434u;

		private const uint kHashOppRockFinderIsNew = 203968651u;

		private const uint kHashNumUniqueCollectablesFound = 203975548u;

		private const uint kHashNumFragmentedCollectablesCompleted = 209064791u;

		private const uint kHashRGMHuntableFoundType = 203975912u;

		private const uint kHashRGMHuntableFoundInt = 203975935u;

		public override List<ITrackedStat> TrackedStats => mTrackedStats;

		public override List<ILifetimeOpportunity> LifetimeOpportunities => mLifetimeOpportunities;

		/// <summary>
		/// True once the gem count reaches the tunable threshold. With 50 as the threshold, 49 gems
		/// gives false and 50 gives true.
		/// </summary>
		private bool OppGemFinderCompleted
		{
			get
			{
				int value = 0;
				mNumRGMFound.TryGetValue(CollectedRgmType.Gem, out value);
				return value >= kNumGemsForGemFinder;
			}
		}

		private bool OppMetalFinderCompleted
		{
			get
			{
				int value = 0;
				mNumRGMFound.TryGetValue(CollectedRgmType.Metal, out value);
				return value >= kNumMetalsForMetalFinder;
			}
		}

		private bool OppRockFinderCompleted
		{
			get
			{
				int value = 0;
				mNumRGMFound.TryGetValue(CollectedRgmType.Rock, out value);
				return value >= kNumRocksForRockFinder;
			}
		}

		public DogHuntingSkill(SkillNames guid)
			: base(guid)
		{
		}

		private DogHuntingSkill()
		{
		}

		/// <summary>
		/// Builds the key "Gameplay/Skills/DogHunting:" plus name and localizes it using the
		/// owner's gender.
		/// </summary>
		public string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(SkillOwner.IsFemale, sLocalizationKey + ":" + name, parameters);
		}

		/// <summary>
		/// Loads the HuntableFragmentObjectData table into sHuntableFragments. Each call appends
		/// rows without clearing, and a missing file or table simply leaves the list unchanged.
		/// </summary>
		public static void ParseData()
		{
			XmlDbData xmlDbData = XmlDbData.ReadData("FragmentedObjects");
			if (xmlDbData == null || xmlDbData.Tables == null)
			{
				return;
			}
			XmlDbTable value = null;
			xmlDbData.Tables.TryGetValue("HuntableFragmentObjectData", out value);
			if (value == null)
			{
				return;
			}
			foreach (XmlDbRow row in value.Rows)
			{
				ProductVersion minProductVersion = ProductVersion.BaseGame;
				// A row is kept only if its CodeVersion parses and that product is installed. A
				// row whose CodeVersion fails to parse is skipped.
				if (ParserFunctions.TryParseEnum(row["CodeVersion"], out minProductVersion, ProductVersion.BaseGame) && GameUtils.IsInstalled(minProductVersion))
				{
					HunatbleFragmentData hunatbleFragmentData = new HunatbleFragmentData();
					hunatbleFragmentData.ParseRow(row);
					sHuntableFragments.Add(hunatbleFragmentData);
				}
			}
		}

		/// <summary>
		/// Raises skill gain for HunterPet dogs by the multiplier minus one. For example, a
		/// multiplier of 1.5 adds 0.5 to the gain modifier.
		/// </summary>
		public override void OnSkillAddition(bool suppressTNS)
		{
			if (SkillOwner.TraitManager.HasElement(TraitNames.HunterPet))
			{
				SkillOwner.SkillManager.AddToSkillGainModifier(SkillNames.DogHunting, TraitTuning.HunterPetTraitDogHuntingSkillMultiplier - 1f);
			}
		}

		/// <summary>
		/// Gives the copy its own empty find dictionary and zeroed counters, so finds recorded on
		/// the source do not carry over to the new owner.
		/// </summary>
		public override Skill Clone(SimDescription owner)
		{
			DogHuntingSkill dogHuntingSkill = base.Clone(owner) as DogHuntingSkill;
			dogHuntingSkill.mNumRGMFound = new Dictionary<CollectedRgmType, int>();
			dogHuntingSkill.mNumUniqueCollectablesFound = 0;
			dogHuntingSkill.mNumFragmentedItemsCompelted = 0;
			return dogHuntingSkill;
		}

		public override void SkillLeveledUp()
		{
			base.SkillLeveledUp();
			// The tutorial lesson fires only when level 1 is reached and the Sim is instantiated.
			if (base.SkillLevel == 1 && SkillOwner.CreatedSim != null)
			{
				Tutorialette.TriggerLesson(Lessons.DogHunting, SkillOwner.CreatedSim);
			}
		}

		/// <summary>
		/// Must run before TrackedStats or LifetimeOpportunities are read. Each stat and
		/// opportunity reads live values from this skill, so the lists never need refreshing.
		/// </summary>
		public override void CreateSkillJournalInfo()
		{
			mTrackedStats = new List<ITrackedStat>();
			mTrackedStats.Add(new NumRGMFound(this, CollectedRgmType.Gem));
			mTrackedStats.Add(new NumRGMFound(this, CollectedRgmType.Metal));
			mTrackedStats.Add(new NumRGMFound(this, CollectedRgmType.Rock));
			mTrackedStats.Add(new NumUniqueCollectablesFound(this));
			mTrackedStats.Add(new NumFragmentedObjectsCompleted(this));
			mLifetimeOpportunities = new List<ILifetimeOpportunity>();
			mLifetimeOpportunities.Add(new OppGemFinder(this));
			mLifetimeOpportunities.Add(new OppMetalFinder(this));
			mLifetimeOpportunities.Add(new OppRockFinder(this));
		}

		/// <summary>
		/// The literal keys equal the kHash constants above. ImportContent reads the same keys, so
		/// both methods must change together.
		/// </summary>
		public override bool ExportContent(IPropertyStreamWriter writer)
		{
			ExportRGMHuntablesFoundStats(writer);
			writer.WriteBool(203968136u, mOppGemFinderIsNew);
			writer.WriteBool(203968434u, mOppMetalFinderIsNew);
			writer.WriteBool(203968651u, mOppRockFinderIsNew);
			writer.WriteInt32(209064791u, mNumFragmentedItemsCompelted);
			writer.WriteInt32(203975548u, mNumUniqueCollectablesFound);
			return base.ExportContent(writer);
		}

		/// <summary>
		/// Missing keys fall back to true for the flags and 0 for the counters. The result of the
		/// rock, gem and metal import is ignored, so an absent block just leaves the dictionary
		/// empty.
		/// </summary>
		public override bool ImportContent(IPropertyStreamReader reader)
		{
			ImportRGMHuntablesFoundStats(reader);
			reader.ReadBool(203968136u, out mOppGemFinderIsNew, true);
			reader.ReadBool(203968434u, out mOppMetalFinderIsNew, true);
			reader.ReadBool(203968651u, out mOppRockFinderIsNew, true);
			reader.ReadInt32(209064791u, out mNumFragmentedItemsCompelted, 0);
			reader.ReadInt32(203975548u, out mNumUniqueCollectablesFound, 0);
			return base.ImportContent(reader);
		}

		/// <summary>
		/// Writes the dictionary as two parallel arrays, type bytes and counts, at matching
		/// indices. When the dictionary is empty nothing is written.
		/// </summary>
		private bool ExportRGMHuntablesFoundStats(IPropertyStreamWriter writer)
		{
			if (mNumRGMFound.Count == 0)
			{
				return true;
			}
			// Each collected type is stored as a byte, so the enum values must fit in 0 to 255.
			byte[] array = new byte[mNumRGMFound.Count];
			int[] array2 = new int[mNumRGMFound.Count];
			int num = 0;
			foreach (KeyValuePair<CollectedRgmType, int> item in mNumRGMFound)
			{
				array[num] = (byte)item.Key;
				array2[num] = item.Value;
				num++;
			}
			writer.WriteByte(203975912u, array);
			writer.WriteInt32(203975935u, array2);
			return true;
		}

		/// <summary>
		/// Rebuilds the dictionary from the parallel arrays. It returns false without adding
		/// anything when either key is absent, which is the case for a save made while the
		/// dictionary was empty.
		/// </summary>
		private bool ImportRGMHuntablesFoundStats(IPropertyStreamReader reader)
		{
			bool flag = true;
			if (mNumRGMFound == null)
			{
				mNumRGMFound = new Dictionary<CollectedRgmType, int>();
			}
			byte[] value;
			// The types array is read first and its length drives the loop, so the counts array
			// must be at least as long.
			flag = reader.ReadByte(203975912u, out value);
			if (!flag)
			{
				return flag;
			}
			int[] value2;
			flag = reader.ReadInt32(203975935u, out value2);
			if (!flag)
			{
				return flag;
			}
			// The entries are added with Add, so the dictionary must not already hold these types
			// when import runs.
			for (int i = 0; i < value.Length; i++)
			{
				mNumRGMFound.Add((CollectedRgmType)value[i], value2[i]);
			}
			return flag;
		}

		/// <summary>
		/// Appends a candidate for each loaded fragment whose skill range includes the current
		/// level. The weight passed along moves between MinWeight and MaxWeight according to where
		/// the level falls in that range.
		/// </summary>
		private void GetFragmentData(ref List<WeightedHuntingData> weightedData)
		{
			foreach (HunatbleFragmentData sHuntableFragment in sHuntableFragments)
			{
				if (sHuntableFragment != null && base.SkillLevel >= sHuntableFragment.MinSkillLevel && base.SkillLevel <= sHuntableFragment.MaxSkillLevel)
				{
					WeightedHuntingData weightedHuntingData = new WeightedHuntingData(sHuntableFragment.MetadorName, base.SkillLevel, sHuntableFragment.MinSkillLevel, sHuntableFragment.MaxSkillLevel, sHuntableFragment.MinWeight, sHuntableFragment.MaxWeight);
					weightedData.Add(weightedHuntingData);
				}
			}
		}

		private IGameObject MakeHuntableFromData(WeightedHuntingData data)
		{
			IGameObject result = null;
			if (data != null)
			{
				// An entry with a StringID is a fragment and is created by name out of the world.
				// Otherwise its ID is cast back to a RockGemMetal.
				result = ((!string.IsNullOrEmpty(data.StringID)) ? GlobalFunctions.CreateObjectOutOfWorld(data.StringID, ProductVersion.EP5) : RockGemMetalBase.Make((RockGemMetal)data.ID, true));
			}
			// Runs even when data is null. The null check inside then skips the notices, and the
			// caller receives null.
			SendFoundHuntableEventsAndTNS(result);
			return result;
		}

		/// <summary>
		/// Sends the find events, shows the notice and bumps the matching counter. Rocks, gems and
		/// metals count by type, and anything else counts as a unique collectable.
		/// </summary>
		private void SendFoundHuntableEventsAndTNS(IGameObject huntable)
		{
			if (huntable == null)
			{
				return;
			}
			RockGemMetalBase rockGemMetalBase = huntable as RockGemMetalBase;
			if (rockGemMetalBase != null)
			{
				CollectedRgmType collectedType = rockGemMetalBase.CollectedType;
				int value = 0;
				switch (collectedType)
				{
				case CollectedRgmType.Gem:
					EventTracker.SendEvent(EventTypeId.kHuntingFoundGem, SkillOwner.CreatedSim);
					ShowRGMTNS(CollectedRgmType.Gem, huntable);
					break;
				case CollectedRgmType.Metal:
					EventTracker.SendEvent(EventTypeId.kHuntingFoundMetal, SkillOwner.CreatedSim);
					ShowRGMTNS(CollectedRgmType.Metal, huntable);
					break;
				default:
					EventTracker.SendEvent(EventTypeId.kHuntingFoundRock, SkillOwner.CreatedSim);
					ShowRGMTNS(CollectedRgmType.Rock, huntable);
					break;
				}
				// The count increments after the events are sent, so listeners see the count from
				// before this find. For example, the 50th gem turns OppGemFinderCompleted true
				// only after this line.
				mNumRGMFound.TryGetValue(collectedType, out value);
				value++;
				mNumRGMFound[collectedType] = value;
			}
			else
			{
				// Any non-null object that is not a RockGemMetalBase lands here, which includes
				// fragment objects.
				EventTracker.SendEvent(EventTypeId.kHuntingFoundSpecial, SkillOwner.CreatedSim);
				SkillOwner.CreatedSim.ShowTNSIfSelectable(LocalizeString("FoundSpecialHuntable", SkillOwner.CreatedSim), StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, SkillOwner.CreatedSim.ObjectId);
				mNumUniqueCollectablesFound++;
			}
			EventTracker.SendEvent(EventTypeId.kHuntingDugUpSomething, SkillOwner.CreatedSim);
		}

		/// <summary>
		/// Sends the generic dug-up event without updating any counter, shows a negative notice and
		/// creates a random failure object from the cat hunting list.
		/// </summary>
		private IGameObject MakeFailureObject()
		{
			EventTracker.SendEvent(EventTypeId.kHuntingDugUpSomething, SkillOwner.CreatedSim);
			SkillOwner.CreatedSim.ShowTNSIfSelectable(LocalizeString("FoundFailureObject", SkillOwner.CreatedSim), StyledNotification.NotificationStyle.kGameMessageNegative, ObjectGuid.InvalidObjectGuid, SkillOwner.CreatedSim.ObjectId);
			string randomStringFromList = RandomUtil.GetRandomStringFromList(ObjectComponents.CatHuntingComponent.kFailureObjects);
			return GlobalFunctions.CreateObject(randomStringFromList, ProductVersion.EP5, Vector3.OutOfWorld);
		}

		/// <summary>
		/// With no AlphaPet trait the multiplier is 1. For example, at half of MaxSkillLevel the
		/// chance falls halfway between 20 and 80, which is 50 percent.
		/// </summary>
		private bool ShouldGiveSucceedObject()
		{
			float num = 1f;
			if (SkillOwner.TraitManager.HasElement(TraitNames.AlphaPet))
			{
				num = TraitTuning.AlphaPetTraitHuntingSkillMultiplier;
			}
			return RandomUtil.InterpolatedChance(0f, MaxSkillLevel, (float)kMinMaxChanceFindHuntable[0] * num, (float)kMinMaxChanceFindHuntable[1] * num, base.SkillLevel);
		}

		/// <summary>
		/// If the inventory rejects the object, it is removed and destroyed. After a false result
		/// the caller must not use it.
		/// </summary>
		public bool AddHuntableToInventory(IGameObject huntable)
		{
			if (huntable != null)
			{
				bool result = SkillOwner.CreatedSim.Inventory.TryToAdd(huntable);
				if (!result)
				{
					huntable.RemoveFromWorld();
					huntable.Destroy();
				}
				return result;
			}
			return false;
		}

		/// <summary>
		/// Cancels any pending fade alarm first so that only one is ever scheduled, then fades the
		/// map tags kMinsUntilMaptagsFade minutes from now. The alarm is persisted with the save.
		/// </summary>
		public void StartMapTagAlarm()
		{
			if (mRemoveMapTagsHandle != AlarmHandle.kInvalidHandle)
			{
				mSkillOwner.CreatedSim.RemoveAlarm(mRemoveMapTagsHandle);
			}
			mRemoveMapTagsHandle = mSkillOwner.CreatedSim.AddAlarm(kMinsUntilMaptagsFade, TimeUnit.Minutes, RemoveMapTagsAlarmCallback, "Remove dog hunting map tags", AlarmType.AlwaysPersisted);
		}

		/// <summary>
		/// Clears the handle first so that StartMapTagAlarm does not try to remove an alarm that
		/// has already fired.
		/// </summary>
		private void RemoveMapTagsAlarmCallback()
		{
			mRemoveMapTagsHandle = AlarmHandle.kInvalidHandle;
			mSkillOwner.CreatedSim.MapTagManager.RemoveMapTagsOfType(MapTagType.DogHuntable);
		}

		/// <summary>
		/// True when the finder opportunity for this type is completed. Types other than Gem, Metal
		/// and Rock get no bonus.
		/// </summary>
		private bool GiveOppBasedWeightBonus(CollectedRgmType type)
		{
			switch (type)
			{
			case CollectedRgmType.Gem:
				return OppGemFinderCompleted;
			case CollectedRgmType.Metal:
				return OppMetalFinderCompleted;
			case CollectedRgmType.Rock:
				return OppRockFinderCompleted;
			default:
				return false;
			}
		}

		private void ShowRGMTNS(CollectedRgmType type, IGameObject huntable)
		{
			switch (type)
			{
			case CollectedRgmType.Gem:
				SkillOwner.CreatedSim.ShowTNSIfSelectable(LocalizeString("FoundGem", SkillOwner.CreatedSim), StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, SkillOwner.CreatedSim.ObjectId);
				break;
			case CollectedRgmType.Metal:
				SkillOwner.CreatedSim.ShowTNSIfSelectable(LocalizeString("FoundMetal", SkillOwner.CreatedSim), StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, SkillOwner.CreatedSim.ObjectId);
				break;
			case CollectedRgmType.Rock:
				SkillOwner.CreatedSim.ShowTNSIfSelectable(LocalizeString("FoundRock", SkillOwner.CreatedSim), StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, SkillOwner.CreatedSim.ObjectId);
				break;
			}
		}

		/// <summary>
		/// The roll happens before any candidates are built, so a failed roll never consults the
		/// tables. If no candidate fits the current level, the weighted pick is presumably null,
		/// and in that case nothing is created and the result is null.
		/// </summary>
		public IGameObject GetHuntable()
		{
			List<WeightedHuntingData> list = new List<WeightedHuntingData>();
			if (ShouldGiveSucceedObject())
			{
				GetFragmentData(ref list);
				foreach (KeyValuePair<RockGemMetal, RockGemMetalData> item in RockGemMetalBase.sData)
				{
					RGMHuntableData huntingData = item.Value.HuntingData;
					if (huntingData != null && base.SkillLevel >= huntingData.MinSkillLevel && base.SkillLevel <= huntingData.MaxSkillLevel)
					{
						// After the type's lifetime opportunity is completed, the entry's
						// BonusWeightAfterLifetimeOpp is added, so that type is picked more often.
						int bonusWeight = GiveOppBasedWeightBonus(item.Value.Type) ? huntingData.BonusWeightAfterLifetimeOpp : 0;
						WeightedHuntingData item2 = new WeightedHuntingData((ulong)item.Key, base.SkillLevel, huntingData.MinSkillLevel, huntingData.MaxSkillLevel, huntingData.MaxWeight, huntingData.MaxWeight, bonusWeight);
						list.Add(item2);
					}
				}
				WeightedHuntingData weightedRandomObjectFromList = RandomUtil.GetWeightedRandomObjectFromList(list);
				return MakeHuntableFromData(weightedRandomObjectFromList);
			}
			return MakeFailureObject();
		}

		/// <summary>
		/// Same as GetHuntable, except that rock, gem and metal candidates are limited to the
		/// requested type.
		/// </summary>
		public IGameObject GetHuntable(CollectedRgmType type)
		{
			List<WeightedHuntingData> list = new List<WeightedHuntingData>();
			if (ShouldGiveSucceedObject())
			{
				// Fragment candidates are added regardless of type, so a fragment can still be
				// returned for any requested type.
				GetFragmentData(ref list);
				foreach (KeyValuePair<RockGemMetal, RockGemMetalData> item in RockGemMetalBase.sData)
				{
					if (item.Value.Type == type)
					{
						RGMHuntableData huntingData = item.Value.HuntingData;
						if (huntingData != null && base.SkillLevel >= huntingData.MinSkillLevel && base.SkillLevel <= huntingData.MaxSkillLevel)
						{
							int bonusWeight = GiveOppBasedWeightBonus(item.Value.Type) ? huntingData.BonusWeightAfterLifetimeOpp : 0;
							WeightedHuntingData item2 = new WeightedHuntingData((ulong)item.Key, base.SkillLevel, huntingData.MinSkillLevel, huntingData.MaxSkillLevel, huntingData.MaxWeight, huntingData.MaxWeight, bonusWeight);
							list.Add(item2);
						}
					}
				}
				WeightedHuntingData weightedRandomObjectFromList = RandomUtil.GetWeightedRandomObjectFromList(list);
				return MakeHuntableFromData(weightedRandomObjectFromList);
			}
			return MakeFailureObject();
		}

		/// <summary>
		/// Returns false both when nothing was created and when the inventory rejects the object.
		/// In the rejection case the object is destroyed.
		/// </summary>
		public bool GetHuntableAndAddToInventory()
		{
			IGameObject huntable = GetHuntable();
			return AddHuntableToInventory(huntable);
		}

		public bool GetHuntableAndAddToInventory(CollectedRgmType type)
		{
			IGameObject huntable = GetHuntable(type);
			return AddHuntableToInventory(huntable);
		}

		/// <summary>
		/// Lists each collected type, once, that has at least one rock, gem or metal entry whose
		/// level range contains the current skill level. Fragments are not considered.
		/// </summary>
		public List<CollectedRgmType> GetValidHuntableTypes()
		{
			List<CollectedRgmType> list = new List<CollectedRgmType>();
			foreach (KeyValuePair<RockGemMetal, RockGemMetalData> item in RockGemMetalBase.sData)
			{
				RGMHuntableData huntingData = item.Value.HuntingData;
				if (!list.Contains(item.Value.Type) && huntingData != null && base.SkillLevel >= huntingData.MinSkillLevel && base.SkillLevel <= huntingData.MaxSkillLevel)
				{
					list.Add(item.Value.Type);
				}
			}
			return list;
		}

		/// <summary>
		/// Both checks compare the current level against their tunable, inclusive. With a threshold
		/// of 1, a level 0 dog cannot dig up dig spots.
		/// </summary>
		public bool CanDigUpDigSpots()
		{
			return base.SkillLevel >= kSkillLevelNeededToDigUpDigSpots;
		}

		public bool CanFetchDates()
		{
			return base.SkillLevel >= kSkillLevelNeededToFetchDates;
		}

		/// <summary>
		/// Only increments the counter. Its caller decides when an assembly counts, and the total
		/// is saved by ExportContent.
		/// </summary>
		public void FragmentedObjectAssembled()
		{
			mNumFragmentedItemsCompelted++;
		}
	}
}

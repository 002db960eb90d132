/*
 * Tracks a Sim's bot-building progress as counters and learned-recipe lists. Gameplay code updates
 * them through the On*, Notify* and Add* methods, and the skill journal, the lifetime challenges
 * and the save system read them back. Per-level tables loaded by ParseSkillData set how many small
 * blank chips each level-up grants and how many trait chip slots the Sim may use. Learning a
 * recipe takes two steps: a LearnNew* method picks a random eligible recipe without recording it,
 * then the caller records it with OnLearnedNaniteRecipe or OnLearnedTraitChipSchematic.
 * ExportContent and ImportContent save and restore the same keyed fields.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Insect;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.UI.ObjectPicker;

namespace Sims3.Gameplay.Skills
{
	public class BotBuildingSkill : Skill
	{
		/// <summary>
		/// Compared against the lifetime sum of tune-up earnings, not against any single tune-up.
		/// </summary>
		[Tunable]
		[TunableComment("Range 0-10000: Total Simoleons needed to earn Domo Arigato Mr Roboto Challenge.")]
		private static int kNumSimoleonsForDomoArigato = 5000;

		/// <summary>
		/// Compared against mNanitesCreated, which only NotifyNaniteCreated raises.
		/// </summary>
		[Tunable]
		[TunableComment("Range 0-1000: Total number of nanites the user must create to earn Micro-Master.")]
		private static int kNumNanitesNeededForMicroMaster = 200;

		/// <summary>
		/// Compared against the count of distinct schematics in mTraitChipSchematicsLearned, so
		/// learning the same chip twice counts once.
		/// </summary>
		[Tunable]
		[TunableComment("Range 0-1000: Total number of Trait Chip recipes the user must discover to earn Chipping In.")]
		private static int kNumRecipesOfTraitChipsForChippingIn = 40;

		/// <summary>
		/// Not applied here; GetDomoArigatoModifier hands it to callers.
		/// </summary>
		[Tunable]
		[TunableComment("Range:  0.0f - 100.0f  Description:  What multiplier should be applied to Well Tuned when Domo Arigato is true")]
		private static float kDomoArigatoBuffTimeoutModifier = 5.0f;

		[Tunable]
		[TunableComment("Range:  0-1.0 float;  Description:  The percentage discount to the cost of items purchased at the Bot Shop after achieving Chipping In Challenge; 0.25 is 25% off")]
		private static float kChippingInPotionShopDiscount = 0.25f;

		/// <summary>
		/// Filled by ParseSkillData from one table row per index and read by skill level, so its 11
		/// entries cover levels 0 through 10.
		/// </summary>
		public static int[] MaxTraitChipSlots = new int[11];

		/// <summary>
		/// Read by SkillLeveledUp at the new skill level; for example, a value of 2 at index 3
		/// gives two small blank chips on reaching level 3.
		/// </summary>
		public static int[] SmallBlankChipRewardCounts = new int[11];

		/// <summary>
		/// Lifetime total of tune-up earnings, added to by NotifyTuneUpComplete and compared to
		/// kNumSimoleonsForDomoArigato.
		/// </summary>
		private uint mSimoleonsEarnedViaTuneUp;

		/// <summary>
		/// Read and written only through the DomoArigatoMrRoboto journal entry's IsNew property;
		/// the two flags below work the same way for their entries.
		/// </summary>
		private bool mDomoArigatoIsNew;

		private uint mNanitesCreated;

		private bool mMicroMasterIsNew;

		private bool mChippingInIsNew;

		/// <summary>
		/// Distinct nanite types collected; OnCollectedNanite adds a type only once.
		/// </summary>
		private List<InsectType> mNanitesCollected;

		/// <summary>
		/// Distinct nanite recipes known; every add goes through a Contains check, so entries stay
		/// unique.
		/// </summary>
		private List<InsectType> mNaniteRecipiesLearned;

		/// <summary>
		/// Distinct trait chip schematics known; its Count drives IsChippingIn and the journal's
		/// discovered count.
		/// </summary>
		private List<TraitChipName> mTraitChipSchematicsLearned;

		/// <summary>
		/// Raised together with each new entry in mNanitesCollected, so it matches that list's
		/// count unless a load drops undefined types.
		/// </summary>
		private int mNanitesCollectedCount;

		private int mNumTraitChipsCreated;

		/// <summary>
		/// Highest BaseCost among collected nanite types that have NaniteData; stays 0 until one is
		/// found.
		/// </summary>
		private int mHighestValueNaniteFound;

		/// <summary>
		/// Counts only reverse engineering that taught a recipe the Sim did not already know.
		/// </summary>
		private int mNumberOfTimesReverseEngineered;

		private int mBotsCreated;

		private int mBotsSold;

		/// <summary>
		/// Stored as a float and raised by 1 per AddSuperTuneUp call; saved under its own key.
		/// </summary>
		private float mNumberSuperTuneUps;

		private float mNumberPromotedCompetition;

		/// <summary>
		/// Null until CreateSkillJournalInfo builds it; TrackedStats returns whatever is here.
		/// </summary>
		[Persistable(false)]
		private List<ITrackedStat> mTrackedStats;

		[Persistable(false)]
		private List<ILifetimeOpportunity> mLifetimeOpportunities;

		/// <summary>
		/// Prefix joined with a colon to each key in LocalizeString.
		/// </summary>
		private const string sLocalizationKey = "Gameplay/Skills/BotBuildingSkill";

		/// <summary>
		/// Hash keys for the property stream: each field saved in ExportContent has a distinct key,
		/// and ImportContent must use the same key to read the value back.
		/// </summary>
		private const uint kHashBotBuildingSkill = 256841648u;

		private const uint kSimoleonsEarnedFromTuneUp = 256841649u;

		private const uint kNanitesCreated = 256841650u;

		private const uint kRecipiesKnown = 256841651u;

		private const uint kCollectedNaniteCount = 256841652u;

		private const uint kHighestValueNaniteFound = 256841654u;

		private const uint kNumberOfTimesReverseEngineered = 256841655u;

		private const uint kNanitesCollected = 256841656u;

		private const uint kNaniteRecipiesLearned = 256841658u;

		private const uint kNumTraitChipsCreated = 256841659u;

		private const uint kBotsCreated = 256841660u;

		private const uint kBotsSold = 256841661u;

		private const uint kNumberProfessionalTuneUps = 2359993738u;

		private const uint kNumberPromotedCompetition = 2782067080u;

		private const uint kTraitChipRecipiesLearned = 2782067081u;

		/// <summary>
		/// Exclusive upper bound for the TraitChipName values scanned in
		/// LearnNewTraitChipSchematic.
		/// </summary>
		private const ulong kTraitChipNameCount = 22uL;

		/// <summary>
		/// Turns true once tune-up earnings reach the tunable; for example, 4800 plus a 300 tip
		/// gives 5100, which is at least 5000.
		/// </summary>
		public bool IsDomoArigato
		{
			get
			{
				if (mSimoleonsEarnedViaTuneUp >= kNumSimoleonsForDomoArigato)
				{
					return true;
				}
				return false;
			}
		}

		public bool IsMicroMaster
		{
			get
			{
				if (mNanitesCreated >= kNumNanitesNeededForMicroMaster)
				{
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Counts distinct schematics, so the default threshold is met on the 40th different chip
		/// learned.
		/// </summary>
		public bool IsChippingIn
		{
			get
			{
				if (mTraitChipSchematicsLearned.Count >= kNumRecipesOfTraitChipsForChippingIn)
				{
					return true;
				}
				return false;
			}
		}

		public List<InsectType> NanitesCollected => mNanitesCollected;

		public List<InsectType> NaniteRecipiesLearned => mNaniteRecipiesLearned;

		public int NanitesCollectedCount => mNanitesCollectedCount;

		public int HighestValueNaniteFound => mHighestValueNaniteFound;

		public int NumberOfTimesReverseEngineered => mNumberOfTimesReverseEngineered;

		public List<TraitChipName> TraitChipSchematicsLearned => mTraitChipSchematicsLearned;

		public float NumberSuperTuneUps => mNumberSuperTuneUps;

		public void AddSuperTuneUp()
		{
			mNumberSuperTuneUps += 1f;
		}

		public float NumberPromotedCompetition => mNumberPromotedCompetition;

		public void AddPromotedCompetition()
		{
			mNumberPromotedCompetition += 1f;
		}

		/// <summary>
		/// Both constructors start with empty lists so that the Contains and Count calls below
		/// never see null.
		/// </summary>
		public BotBuildingSkill()
		{
			mNanitesCollected = new List<InsectType>();
			mNaniteRecipiesLearned = new List<InsectType>();
			mTraitChipSchematicsLearned = new List<TraitChipName>();
		}

		public BotBuildingSkill(SkillNames guid)
			: base(guid)
		{
			mNanitesCollected = new List<InsectType>();
			mNaniteRecipiesLearned = new List<InsectType>();
			mTraitChipSchematicsLearned = new List<TraitChipName>();
		}

		/// <summary>
		/// Picks the gendered variant from the owner's sex and prefixes the key with this skill's
		/// localization path.
		/// </summary>
		public string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(SkillOwner.IsFemale, "Gameplay/Skills/BotBuildingSkill:" + name, parameters);
		}

		public override void OnSkillAddition(bool suppressTNS)
		{
			// The lesson is triggered before the base addition runs.
			Tutorialette.TriggerLesson(Lessons.BotBuildingSkill, SkillOwner.CreatedSim);
			base.OnSkillAddition(suppressTNS);
		}

		/// <summary>
		/// Chip rewards go only to an instantiated, selectable Sim, but the event is sent every
		/// time; SkillLevel is read after the base level-up has run.
		/// </summary>
		public override void SkillLeveledUp()
		{
			base.SkillLeveledUp();
			if (SkillOwner.CreatedSim != null && SkillOwner.CreatedSim.IsSelectable)
			{
				for (int i = 0; i < SmallBlankChipRewardCounts[SkillLevel]; i++)
				{
					SkillOwner.CreatedSim.Inventory.TryToAdd(GlobalFunctions.CreateObjectOutOfWorld("chipBlankSmall", ProductVersion.EP11));
				}
			}
			EventTracker.SendEvent(new IncrementalEvent(EventTypeId.kMoreMachine, SkillOwner.CreatedSim, null, 0f));
		}

		protected override void SkillLevelUpText()
		{
			base.SkillLevelUpText();
		}

		/// <summary>
		/// The clone gets new empty recipe lists, so it starts with no known recipes and shares
		/// neither list with this instance.
		/// </summary>
		public override Skill Clone(SimDescription owner)
		{
			BotBuildingSkill botBuildingSkill = base.Clone(owner) as BotBuildingSkill;
			botBuildingSkill.mTraitChipSchematicsLearned = new List<TraitChipName>();
			botBuildingSkill.mNaniteRecipiesLearned = new List<InsectType>();
			return botBuildingSkill;
		}

		public override void SetupAmbientRabbitholeSkillClassSounds(ObjectGuid targetGuid, ref ObjectSound classSound1, ref ObjectSound classSound2)
		{
			// Both sounds are started as loops, including the one named as a one-shot.
			classSound1 = new ObjectSound(targetGuid, "rhole_bot_arena_class_loop");
			classSound1.StartLoop();
			classSound2 = new ObjectSound(targetGuid, "rhole_bot_arena_class_build_oneshot");
			classSound2.StartLoop();
		}

		/// <summary>
		/// Keeps the list free of duplicates; repeating a call with a known nanite changes nothing.
		/// </summary>
		public void OnLearnedNaniteRecipe(InsectType nanite)
		{
			if (!mNaniteRecipiesLearned.Contains(nanite))
			{
				mNaniteRecipiesLearned.Add(nanite);
			}
		}

		public void OnLearnedTraitChipSchematic(TraitChipName chip)
		{
			if (!mTraitChipSchematicsLearned.Contains(chip))
			{
				mTraitChipSchematicsLearned.Add(chip);
			}
		}

		/// <summary>
		/// Only the first collection of a type counts. It also raises the record value when this
		/// type's BaseCost is higher, for example going from 40 to 120 when a nanite costing 120 is
		/// collected.
		/// </summary>
		public void OnCollectedNanite(InsectType nanite)
		{
			if (!mNanitesCollected.Contains(nanite))
			{
				mNanitesCollected.Add(nanite);
				mNanitesCollectedCount++;
				int totalNumber = NaniteData.TotalNumber;
				// Types missing from InsectData, or not NaniteData, still count as collected but
				// leave the record value alone.
				if (InsectData.sData.ContainsKey(nanite))
				{
					NaniteData naniteData = InsectData.sData[nanite] as NaniteData;
					if (naniteData != null)
					{
						int baseCost = naniteData.BaseCost;
						if (baseCost > mHighestValueNaniteFound)
						{
							mHighestValueNaniteFound = baseCost;
						}
					}
				}
			}
		}

		public void OnTraitChipCreated()
		{
			mNumTraitChipsCreated++;
		}

		public void OnBotCreated()
		{
			mBotsCreated++;
		}

		public void OnBotsSold()
		{
			mBotsSold++;
		}

		/// <summary>
		/// Checked before OnLearnedNaniteRecipe adds the recipe, so the counter rises only when the
		/// recipe is new.
		/// </summary>
		public void OnReverseEngineeredSuccess(InsectType nanite)
		{
			if (!mNaniteRecipiesLearned.Contains(nanite))
			{
				mNumberOfTimesReverseEngineered++;
				OnLearnedNaniteRecipe(nanite);
			}
		}

		/// <summary>
		/// Returns the live list, not a copy; changes made by callers change this skill's state.
		/// </summary>
		public List<InsectType> GetKnownNaniteRecipes()
		{
			return NaniteRecipiesLearned;
		}

		/// <summary>
		/// Returns 0 when the type has no data or its data is not NaniteData.
		/// </summary>
		public int GetNaniteCost(InsectType nanite)
		{
			int result = 0;
			if (InsectData.sData.ContainsKey(nanite))
			{
				NaniteData naniteData = InsectData.sData[nanite] as NaniteData;
				if (naniteData != null)
				{
					result = naniteData.BaseCost;
				}
			}
			return result;
		}

		public List<TraitChipName> GetKnownTraitChipRecipes()
		{
			return mTraitChipSchematicsLearned;
		}

		/// <summary>
		/// Builds the common nanites not yet known and picks one at random. The result is not
		/// recorded, so the caller must call OnLearnedNaniteRecipe. Returns false with Undefined
		/// once every common recipe is known.
		/// </summary>
		public bool LearnNewCommonNanite(out InsectType naniteLearned)
		{
			naniteLearned = InsectType.Undefined;
			List<InsectType> list = new List<InsectType>(NaniteData.CommonNanites);
			foreach (InsectType mNaniteRecipiesLearned in this.mNaniteRecipiesLearned)
			{
				if (list.Contains(mNaniteRecipiesLearned))
				{
					list.Remove(mNaniteRecipiesLearned);
				}
			}
			if (list.Count > 0)
			{
				naniteLearned = RandomUtil.GetRandomObjectFromList(list);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Same as LearnNewCommonNanite but draws from the uncommon pool.
		/// </summary>
		public bool LearnNewUncommonNanite(out InsectType naniteLearned)
		{
			naniteLearned = InsectType.Undefined;
			List<InsectType> list = new List<InsectType>(NaniteData.UncommonNanites);
			foreach (InsectType mNaniteRecipiesLearned in this.mNaniteRecipiesLearned)
			{
				if (list.Contains(mNaniteRecipiesLearned))
				{
					list.Remove(mNaniteRecipiesLearned);
				}
			}
			if (list.Count > 0)
			{
				naniteLearned = RandomUtil.GetRandomObjectFromList(list);
				return true;
			}
			return false;
		}

		public bool KnowsNaniteRecipe(InsectType nanite)
		{
			return mNaniteRecipiesLearned.Contains(nanite);
		}

		/// <summary>
		/// Scans TraitChipName values upward from ArtisticAlgorithms. It keeps chips that are
		/// unknown, have static data and can be made at the current skill level, then picks one at
		/// random without recording it. A chip whose LevelToCreate is 5 is only eligible once
		/// SkillLevel is at least 5.
		/// </summary>
		public bool LearnNewTraitChipSchematic(out TraitChipName chip)
		{
			chip = TraitChipName.Undefined;
			List<TraitChipName> list = new List<TraitChipName>();
			for (TraitChipName traitChipName = TraitChipName.ArtisticAlgorithms; (ulong)traitChipName < kTraitChipNameCount; traitChipName++)
			{
				if (!mTraitChipSchematicsLearned.Contains(traitChipName))
				{
					TraitChipStaticData staticElement = TraitChipManager.GetStaticElement(traitChipName);
					if (staticElement != null && staticElement.LevelToCreate <= SkillLevel)
					{
						list.Add(traitChipName);
					}
				}
			}
			if (list.Count > 0)
			{
				chip = RandomUtil.GetRandomObjectFromList(list);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Indexes the parsed slot table by the current level.
		/// </summary>
		public int GetSimMaxAllowedUpgradeSlots()
		{
			return MaxTraitChipSlots[SkillLevel];
		}

		public float GetDomoArigatoModifier()
		{
			return kDomoArigatoBuffTimeoutModifier;
		}

		public int GetNumberTraitChipsCreated()
		{
			return mNumTraitChipsCreated;
		}

		public int GetNumberRobotsCreated()
		{
			return mBotsCreated;
		}

		/// <summary>
		/// True as soon as any common nanite recipe is still unknown; it gives the same answer as
		/// LearnNewCommonNanite returning true.
		/// </summary>
		public bool CanLearnCommonNaniteRecipe()
		{
			List<InsectType> list = new List<InsectType>(NaniteData.CommonNanites);
			foreach (InsectType nanite in list)
			{
				if (!mNaniteRecipiesLearned.Contains(nanite))
				{
					return true;
				}
			}
			return false;
		}

		public bool CanLearnUncommonNaniteRecipe()
		{
			List<InsectType> list = new List<InsectType>(NaniteData.UncommonNanites);
			foreach (InsectType nanite in list)
			{
				if (!mNaniteRecipiesLearned.Contains(nanite))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Walks every defined TraitChipName value with the same three conditions as
		/// LearnNewTraitChipSchematic, stopping at the first match.
		/// </summary>
		public bool CanLearnTraitChipRecipe()
		{
			foreach (TraitChipName item in Enum.GetValues(typeof(TraitChipName)))
			{
				TraitChipStaticData staticElement = TraitChipManager.GetStaticElement(item);
				if (staticElement != null && !mTraitChipSchematicsLearned.Contains(item) && staticElement.LevelToCreate <= SkillLevel)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Row i fills index i of both static tables. An empty table returns false and leaves them
		/// unchanged.
		/// </summary>
		public override bool ParseSkillData(XmlDbTable skillData)
		{
			if (skillData.Rows.Count > 0)
			{
				for (int i = 0; i < skillData.Rows.Count; i++)
				{
					XmlDbRow xmlDbRow = skillData.Rows[i];
					MaxTraitChipSlots[i] = xmlDbRow.GetInt("MaxTraitChipSlot");
					SmallBlankChipRewardCounts[i] = xmlDbRow.GetInt("RewardSmallChip");
				}
				return true;
			}
			return false;
		}

		public override List<ITrackedStat> TrackedStats => mTrackedStats;

		public override List<ILifetimeOpportunity> LifetimeOpportunities => mLifetimeOpportunities;

		/// <summary>
		/// Built fresh on each access: one row per learned schematic that has static data. The
		/// columns are the creation level (its sort value is the number), the chip thumbnail with
		/// its name, and the component thumbnails with names and counts.
		/// </summary>
		public override List<TabInfo> SecondaryTabs
		{
			get
			{
				List<RowInfo> list = new List<RowInfo>();
				foreach (TraitChipName mTraitChipSchematicsLearned in this.mTraitChipSchematicsLearned)
				{
					TraitChipStaticData staticElement = TraitChipManager.GetStaticElement(mTraitChipSchematicsLearned);
					if (staticElement != null)
					{
						List<ColumnInfo> list2 = new List<ColumnInfo>();
						list2.Add(new TextColumn(staticElement.LevelToCreate.ToString()));
						list2[0].SortValue = staticElement.LevelToCreate;
						ThumbnailKey thumbnailKey = staticElement.GetThumbnailKey(ThumbnailSize.Medium);
						string text = Localization.LocalizeString(staticElement.TraitChipNameKey);
						list2.Add(new ThumbAndTextColumn(thumbnailKey, text));
						// Three slots to match the three-thumbnail column; component i goes into
						// slot i.
						ThumbnailKey[] array = new ThumbnailKey[3];
						string[] array2 = new string[3];
						int[] array3 = new int[3];
						List<ThumbnailKey> componentThumbnailKeys = staticElement.GetComponentThumbnailKeys(ThumbnailSize.Medium);
						List<string> componentLocalizedNames = staticElement.GetComponentLocalizedNames();
						List<uint> componentCounts = staticElement.GetComponentCounts();
						for (int i = 0; i < componentThumbnailKeys.Count; i++)
						{
							array[i] = componentThumbnailKeys[i];
							array2[i] = componentLocalizedNames[i];
							array3[i] = Convert.ToInt32(componentCounts[i]);
						}
						list2.Add(new ThreeThumbWithCountColumn(array, array2, array3));
						list.Add(new RowInfo(null, list2));
					}
				}
				return new List<TabInfo>
				{
					new TabInfo("coupon", LocalizeString("RecipesTabName"), list)
				};
			}
		}

		/// <summary>
		/// Only page 1 has headers, one for each of the three columns built in SecondaryTabs; any
		/// other page gets an empty list.
		/// </summary>
		public override List<HeaderInfo> HeaderInfo(int page)
		{
			List<HeaderInfo> list = new List<HeaderInfo>();
			if (page == 1)
			{
				list.Add(new HeaderInfo("Gameplay/Skills/BotBuildingSkill/SkillJournal:SkillLevelName", "Gameplay/Skills/BotBuildingSkill/SkillJournal:SkillLevelTooltip", 80));
				list.Add(new HeaderInfo("Gameplay/Skills/BotBuildingSkill/SkillJournal:TraitChipRecipeName", "Gameplay/Skills/BotBuildingSkill/SkillJournal:TraitChipRecipeTooltip", 200));
				list.Add(new HeaderInfo("Gameplay/Skills/BotBuildingSkill/SkillJournal:IngredientsName", "Gameplay/Skills/BotBuildingSkill/SkillJournal:IngredientsTooltip", 102));
			}
			return list;
		}

		/// <summary>
		/// The only place that assigns the two journal lists. Each entry holds this skill and reads
		/// its values each time it is displayed, so no refresh is needed when counters change.
		/// </summary>
		public override void CreateSkillJournalInfo()
		{
			mTrackedStats = new List<ITrackedStat>();
			mTrackedStats.Add(new NumberOfNanitesCreated(this));
			mTrackedStats.Add(new NumberOfTraitChipsDiscovered(this));
			mTrackedStats.Add(new NumberOfTraitChipsCreated(this));
			mTrackedStats.Add(new TipsEarnedFromTuneUps(this));
			mTrackedStats.Add(new NumberOfBotsCreated(this));
			mTrackedStats.Add(new NumberOfBotsSold(this));
			mLifetimeOpportunities = new List<ILifetimeOpportunity>();
			mLifetimeOpportunities.Add(new DomoArigatoMrRoboto(this));
			mLifetimeOpportunities.Add(new MicroMaster(this));
			mLifetimeOpportunities.Add(new ChippingIn(this));
		}

		/// <summary>
		/// Adds to the running total before the lifetime challenges are tested, so a tip that
		/// crosses the threshold is seen by that same test.
		/// </summary>
		public void NotifyTuneUpComplete(uint simoleonsEarned)
		{
			mSimoleonsEarnedViaTuneUp += simoleonsEarned;
			TestForNewLifetimeOpp();
		}

		/// <summary>
		/// Counts the nanite before testing, so the creation that reaches the threshold also
		/// triggers the check.
		/// </summary>
		public void NotifyNaniteCreated()
		{
			mNanitesCreated++;
			TestForNewLifetimeOpp();
		}

		public float GetChippingInShopDiscount()
		{
			return kChippingInPotionShopDiscount;
		}

		public override uint GetSkillHash()
		{
			return kHashBotBuildingSkill;
		}

		/// <summary>
		/// Base data is written first. Enum lists are written as ulong arrays of their numeric
		/// values, and ImportContent reads the same keys.
		/// </summary>
		public override bool ExportContent(IPropertyStreamWriter writer)
		{
			base.ExportContent(writer);
			writer.WriteUint32(kSimoleonsEarnedFromTuneUp, mSimoleonsEarnedViaTuneUp);
			writer.WriteUint32(kNanitesCreated, mNanitesCreated);
			writer.WriteInt32(kCollectedNaniteCount, mNanitesCollectedCount);
			writer.WriteInt32(kHighestValueNaniteFound, mHighestValueNaniteFound);
			writer.WriteInt32(kNumberOfTimesReverseEngineered, mNumberOfTimesReverseEngineered);
			writer.WriteInt32(kNumTraitChipsCreated, mNumTraitChipsCreated);
			writer.WriteInt32(kBotsCreated, mBotsCreated);
			writer.WriteInt32(kBotsSold, mBotsSold);
			ulong[] value = new ulong[mNanitesCollected.Count];
			for (int i = 0; i < mNanitesCollected.Count; i++)
			{
				value[i] = (ulong)mNanitesCollected[i];
			}
			writer.WriteUint64(kNanitesCollected, value);
			value = new ulong[mNaniteRecipiesLearned.Count];
			for (int j = 0; j < mNaniteRecipiesLearned.Count; j++)
			{
				value[j] = (ulong)mNaniteRecipiesLearned[j];
			}
			writer.WriteUint64(kNaniteRecipiesLearned, value);
			value = new ulong[mTraitChipSchematicsLearned.Count];
			for (int k = 0; k < mTraitChipSchematicsLearned.Count; k++)
			{
				value[k] = (ulong)mTraitChipSchematicsLearned[k];
			}
			writer.WriteUint64(kTraitChipRecipiesLearned, value);
			writer.WriteFloat(kNumberProfessionalTuneUps, mNumberSuperTuneUps);
			writer.WriteFloat(kNumberPromotedCompetition, mNumberPromotedCompetition);
			return true;
		}

		/// <summary>
		/// Each scalar falls back to 0 when its key is absent. Each list is rebuilt from scratch,
		/// stays empty when its array is missing, and skips numbers that are not defined enum
		/// values.
		/// </summary>
		public override bool ImportContent(IPropertyStreamReader reader)
		{
			base.ImportContent(reader);
			reader.ReadUint32(kSimoleonsEarnedFromTuneUp, out mSimoleonsEarnedViaTuneUp, 0u);
			reader.ReadUint32(kNanitesCreated, out mNanitesCreated, 0u);
			reader.ReadInt32(kCollectedNaniteCount, out mNanitesCollectedCount, 0);
			reader.ReadInt32(kHighestValueNaniteFound, out mHighestValueNaniteFound, 0);
			reader.ReadInt32(kNumberOfTimesReverseEngineered, out mNumberOfTimesReverseEngineered, 0);
			reader.ReadInt32(kNumTraitChipsCreated, out mNumTraitChipsCreated, 0);
			reader.ReadInt32(kBotsCreated, out mBotsCreated, 0);
			reader.ReadInt32(kBotsSold, out mBotsSold, 0);
			reader.ReadUint64(kNanitesCollected, out ulong[] value);
			mNanitesCollected = new List<InsectType>();
			if (value != null)
			{
				ulong[] array = value;
				foreach (ulong num in array)
				{
					if (Enum.IsDefined(typeof(InsectType), (InsectType)num))
					{
						InsectType item = (InsectType)num;
						mNanitesCollected.Add(item);
					}
				}
			}
			reader.ReadUint64(kNaniteRecipiesLearned, out value);
			mNaniteRecipiesLearned = new List<InsectType>();
			if (value != null)
			{
				ulong[] array = value;
				foreach (ulong num2 in array)
				{
					if (Enum.IsDefined(typeof(InsectType), (InsectType)num2))
					{
						InsectType item2 = (InsectType)num2;
						mNaniteRecipiesLearned.Add(item2);
					}
				}
			}
			reader.ReadUint64(kTraitChipRecipiesLearned, out value);
			mTraitChipSchematicsLearned = new List<TraitChipName>();
			if (value != null)
			{
				ulong[] array = value;
				foreach (ulong num3 in array)
				{
					if (Enum.IsDefined(typeof(TraitChipName), (TraitChipName)num3))
					{
						TraitChipName item3 = (TraitChipName)num3;
						mTraitChipSchematicsLearned.Add(item3);
					}
				}
			}
			reader.ReadFloat(kNumberProfessionalTuneUps, out mNumberSuperTuneUps, 0f);
			reader.ReadFloat(kNumberPromotedCompetition, out mNumberPromotedCompetition, 0f);
			return true;
		}

		/// <summary>
		/// Expects a BotBuildingSkill, since the result of the as-cast is used without a null
		/// check. Counters are overwritten with the incoming values, the trait chip list reference
		/// is taken as is, and the nanite recipe list is copied into a new list.
		/// </summary>
		public override void MergeTravelData(Skill skill)
		{
			base.MergeTravelData(skill);
			BotBuildingSkill botBuildingSkill = skill as BotBuildingSkill;
			mSimoleonsEarnedViaTuneUp = botBuildingSkill.mSimoleonsEarnedViaTuneUp;
			mNanitesCreated = botBuildingSkill.mNanitesCreated;
			mNanitesCollectedCount = botBuildingSkill.NanitesCollectedCount;
			mHighestValueNaniteFound = botBuildingSkill.HighestValueNaniteFound;
			mNumberOfTimesReverseEngineered = botBuildingSkill.NumberOfTimesReverseEngineered;
			mTraitChipSchematicsLearned = botBuildingSkill.mTraitChipSchematicsLearned;
			mNumTraitChipsCreated = botBuildingSkill.mNumTraitChipsCreated;
			mBotsCreated = botBuildingSkill.mBotsCreated;
			mBotsSold = botBuildingSkill.mBotsSold;
			mNumberSuperTuneUps = botBuildingSkill.mNumberSuperTuneUps;
			mNumberPromotedCompetition = botBuildingSkill.mNumberPromotedCompetition;
			mNaniteRecipiesLearned = new List<InsectType>(botBuildingSkill.mNaniteRecipiesLearned.ToArray());
		}

		/// <summary>
		/// Adds the owner's VGnome modifier on top of the base value; with no owner the base value
		/// is returned unchanged.
		/// </summary>
		public override float ComputeSkillGainMod()
		{
			float num = base.ComputeSkillGainMod();
			if (SkillOwner != null)
			{
				num += GetVGnomeSkillModifier(SkillOwner.CreatedSim);
			}
			return num;
		}

		/// <summary>
		/// Journal line for lifetime nanites created. Like the other tracked stats below, it reads
		/// the skill's current value each time Description is read.
		/// </summary>
		private class NumberOfNanitesCreated : ITrackedStat
		{
			private BotBuildingSkill mSkill;

			public string Description => mSkill.LocalizeString("NumberOfNanitesCreated", mSkill.mNanitesCreated);

			public NumberOfNanitesCreated(BotBuildingSkill skill)
			{
				mSkill = skill;
			}
		}

		private class NumberOfTraitChipsDiscovered : ITrackedStat
		{
			private BotBuildingSkill mSkill;

			public string Description => mSkill.LocalizeString("NumberOfTraitChipsDiscovered", mSkill.mTraitChipSchematicsLearned.Count);

			public NumberOfTraitChipsDiscovered(BotBuildingSkill skill)
			{
				mSkill = skill;
			}
		}

		private class NumberOfTraitChipsCreated : ITrackedStat
		{
			private BotBuildingSkill mSkill;

			public string Description => mSkill.LocalizeString("NumberOfTraitChipsCreated", mSkill.mNumTraitChipsCreated);

			public NumberOfTraitChipsCreated(BotBuildingSkill skill)
			{
				mSkill = skill;
			}
		}

		private class TipsEarnedFromTuneUps : ITrackedStat
		{
			private BotBuildingSkill mSkill;

			public string Description => mSkill.LocalizeString("TipsEarnedFromTuneUps", mSkill.mSimoleonsEarnedViaTuneUp);

			public TipsEarnedFromTuneUps(BotBuildingSkill skill)
			{
				mSkill = skill;
			}
		}

		private class NumberOfBotsCreated : ITrackedStat
		{
			private BotBuildingSkill mSkill;

			public string Description => mSkill.LocalizeString("NumberOfBotsCreated", mSkill.mBotsCreated);

			public NumberOfBotsCreated(BotBuildingSkill skill)
			{
				mSkill = skill;
			}
		}

		private class NumberOfBotsSold : ITrackedStat
		{
			private BotBuildingSkill mSkill;

			public string Description => mSkill.LocalizeString("NumberOfBotsSold", mSkill.mBotsSold);

			public NumberOfBotsSold(BotBuildingSkill skill)
			{
				mSkill = skill;
			}
		}

		/// <summary>
		/// Journal challenge entry: Completed is recomputed from the tune-up total each time it is
		/// read, and IsNew is stored in the skill's own flag field.
		/// </summary>
		private class DomoArigatoMrRoboto : ILifetimeOpportunity
		{
			private BotBuildingSkill mSkill;

			public string Title => mSkill.LocalizeString("DomoArigatoMrRobotoTitle");

			/// <summary>
			/// Shows the tunable threshold, so changing the tunable also changes this text.
			/// </summary>
			public string RewardDescription => mSkill.LocalizeString("DomoArigatoMrRobotoDesc", kNumSimoleonsForDomoArigato);

			public string AchievedDescription => mSkill.LocalizeString("DomoArigatoMrRobotoAcheived", mSkill.mSkillOwner);

			public bool Completed => mSkill.IsDomoArigato;

			public bool IsNew
			{
				get
				{
					return mSkill.mDomoArigatoIsNew;
				}
				set
				{
					mSkill.mDomoArigatoIsNew = value;
				}
			}

			public DomoArigatoMrRoboto(BotBuildingSkill skill)
			{
				mSkill = skill;
			}
		}

		/// <summary>
		/// Challenge entry completed when nanites created reach kNumNanitesNeededForMicroMaster.
		/// </summary>
		private class MicroMaster : ILifetimeOpportunity
		{
			private BotBuildingSkill mSkill;

			public string Title => mSkill.LocalizeString("MicroMasterTitle");

			public string RewardDescription => mSkill.LocalizeString("MicroMasterDesc", kNumNanitesNeededForMicroMaster);

			public string AchievedDescription => mSkill.LocalizeString("MicroMasterAchieved", mSkill.mSkillOwner);

			public bool Completed => mSkill.IsMicroMaster;

			public bool IsNew
			{
				get
				{
					return mSkill.mMicroMasterIsNew;
				}
				set
				{
					mSkill.mMicroMasterIsNew = value;
				}
			}

			public MicroMaster(BotBuildingSkill skill)
			{
				mSkill = skill;
			}
		}

		/// <summary>
		/// Challenge entry completed when distinct schematics learned reach
		/// kNumRecipesOfTraitChipsForChippingIn.
		/// </summary>
		private class ChippingIn : ILifetimeOpportunity
		{
			private BotBuildingSkill mSkill;

			public string Title => mSkill.LocalizeString("ChippingInTitle");

			public string RewardDescription => mSkill.LocalizeString("ChippingInDesc", kNumRecipesOfTraitChipsForChippingIn);

			public string AchievedDescription => mSkill.LocalizeString("ChippingInAchieved", mSkill.mSkillOwner);

			public bool Completed => mSkill.IsChippingIn;

			public bool IsNew
			{
				get
				{
					return mSkill.mChippingInIsNew;
				}
				set
				{
					mSkill.mChippingInIsNew = value;
				}
			}

			public ChippingIn(BotBuildingSkill skill)
			{
				mSkill = skill;
			}
		}
	}
}

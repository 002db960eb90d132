/*
 * Keeps two kinds of trait state: a shared catalogue of trait definitions, and the traits one sim
 * description holds. CreateTraitTable and the hot-install handler feed rows through ParseTraitData
 * into sDictionary and the super-set enum, and a store row replaces a catalogue entry only when
 * its version is higher. Each manager stores clones of catalogue traits in mValues. AddElement,
 * RemoveElement and OnRemoved keep the commodity lists, reward list, listeners, desire alarm and
 * motives in step with mValues. Until SetSimDescription supplies a description, Actor is null and
 * all Sim-side steps are skipped; the gameplay helpers make their changes through the
 * description's AddTrait and RemoveTrait.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.WorldBuilderUtil;
using Sims3.Gameplay.UI;
using Sims3.UI.Hud;
namespace Sims3.Gameplay.ActorSystems
{
	/// <summary>
	/// Per-sim trait set keyed by the trait guid cast to ulong. Static members work on the shared
	/// catalogue sDictionary, and instance members work on this sim's mValues.
	/// </summary>
	public class TraitManager : GenericManager<TraitNames, Trait, Trait>, ITraitManager, IExportableContent
	{
		/// <summary>
		/// Suffix added to a type name from a store row to make an assembly-qualified name.
		/// ParseTraitData tries this before the assembly written in the row.
		/// </summary>
		private const string kStoreObjectsAssembly = ",Sims3StoreObjects";

		/// <summary>
		/// One entry for each desired commodity that each held trait contributes, so duplicates are
		/// kept on purpose. OnRemoved uses List.Remove, which drops only the first match, so a
		/// commodity shared by two traits stays listed until both are gone.
		/// </summary>
		[PersistableAttribute(false)]
		private List<CommodityTypes> mAutonomousCommodities = new List<CommodityTypes>();
		/// <summary>
		/// Avoided commodities, counted the same way as mAutonomousCommodities. IsAvoidedCommodity
		/// answers by membership, so one remaining contributor is enough.
		/// </summary>
		[PersistableAttribute(false)]
		private List<CommodityTypes> mAvoidedCommodities = new List<CommodityTypes>();

		/// <summary>
		/// Property-stream keys for ExportContent and ImportContent. Each value must be read back
		/// under the same key it was written with, so these pairs have to stay identical on both
		/// sides.
		/// </summary>
		private const uint kInBookClub = 155067641u;
		private const uint kUniversityTraitEnabled = 2647244379u;
		private const uint kUniversityTrait = 2615704128u;
		private const uint kSocialGroupTraitEnabled = 3467901149u;
		private const uint kSocialGroupTrait = 1102104110u;

		/// <summary>
		/// Catalogue guids known at runtime, extended by ParseTraitData for each newly seen guid.
		/// The position of a value in this set is the index that GetIndexForTraitName and
		/// GetTraitNameForIndex exchange.
		/// </summary>
		public static SuperSetEnum<TraitNames> sTraitEnumValues = new SuperSetEnum<TraitNames>();

		/// <summary>
		/// NumTraitsForAge picks one of these four limits by age, then adds one for each enabled
		/// academic slot. For example, a teen with both slots enabled gets 4 + 1 + 1 = 6.
		/// </summary>
		[TunableCommentAttribute("Range:  Integer.  Description:  Number of traits allowed for Young Adult and older.")]
		[Tunable]
		public static int kTraitsForYoungAdultAndOlder = 5;
		[Tunable]
		[TunableCommentAttribute("Range:  Integer.  Description:  Number of traits allowed for Teens.")]
		public static int kTraitsForTeens = 4;

		[TunableCommentAttribute("Range:  Integer.  Description:  Number of traits allowed for Children.")]
		[Tunable]
		public static int kTraitsForChildren = 3;

		[Tunable]
		[TunableCommentAttribute("Range:  Integer.  Description:  Number of traits allowed for Babies and Toddlers.")]
		public static int kTraitsForBabiesAndToddlers = 2;
		
		/// <summary>
		/// Exposed read-only through HorribleScore.
		/// </summary>
		[TunableCommentAttribute("Scoring for \"Horrible\" traits.  Valid range [-100, 100].")]
		[Tunable]
		private static float kHorribleScore = -20f;
		/// <summary>
		/// Reward traits held, as the same object references stored in mValues. RemoveElement and
		/// OnRemoved therefore find them by reference.
		/// </summary>
		private List<Trait> mRewardTraits = new List<Trait>();
		/// <summary>
		/// Handle of the repeating desired-item alarm; kInvalidHandle means none is set. Only
		/// AddDesireAlarm starts or replaces it.
		/// </summary>
		Sims3.Gameplay.Utilities.AlarmHandle mTraitDesiredItemsAlarm = Sims3.Gameplay.Utilities.AlarmHandle.kInvalidHandle;

		/// <summary>
		/// Used as both the first delay and the repeat interval of the desired-item alarm.
		/// </summary>
		[Tunable]
		[TunableCommentAttribute("Range:  Sim hours.  Description:  Hours for Sims to check for desired objects to have thought balloons about.")]
		private static float kHoursToCheckForDesiredItem = 3f;
		/// <summary>
		/// Set by AddElement when a trait with a non-empty preferred genre is added, and carried
		/// over by the copy constructor.
		/// </summary>
		bool mHasAnyPreferredGenres = false;

		/// <summary>
		/// Fixup copies this array for each call. ReplaceTrait takes candidates out of the copy, so
		/// each fallback is tried at most once per Fixup pass.
		/// </summary>
		[Tunable]
		[TunableCommentAttribute("Description: List of BaseGame traits we will randomly choose from to replace EP traits when that EP is uninstalled.")]
		private static TraitNames[] kFallbackTraits =
		{
			TraitNames.Ambitious,
			TraitNames.Artistic,
			TraitNames.Athletic,
			TraitNames.Brave,
			TraitNames.Genius,
			TraitNames.Good,
			TraitNames.GreenThumb,
			TraitNames.Handy,
			TraitNames.Neat,
			TraitNames.Virtuoso
		};

		/// <summary>
		/// RemoveAllNonOccultTraitsForCAS adds these back as hidden traits after clearing
		/// everything.
		/// </summary>
		[Tunable]
		[TunableCommentAttribute("Description: Traits that should not be cleared when clearing idendtity in CAS.")]
		private static TraitNames[] kOccultTraitsToKeepWhenClearIdentity =
		{
			TraitNames.VampireHiddenTrait,
			TraitNames.UnicornHiddenTrait
		};

		/// <summary>
		/// Owning description. Actor, the age-based limit and the gameplay helpers all read it.
		/// </summary>
		private Sims3.Gameplay.CAS.SimDescription mSimDescription;
		public bool InBookClub;
		public Sims3.Gameplay.Utilities.DateAndTime LastTimeHackIntoClubListings;
		/// <summary>
		/// Guids recorded by AddTraitEffects with isTrained set, created lazily through Lazy. Null
		/// means none has been recorded.
		/// </summary>
		private List<TraitNames> mTrainedTraits;

		/// <summary>
		/// The instantiated Sim for the description, or null when there is no description or no
		/// Sim. Nearly every side effect on autonomy, alarms and social state depends on this being
		/// non-null.
		/// </summary>
		private Sims3.Gameplay.Actors.Sim Actor
		{
			get
			{
				if (mSimDescription != null)
				{
					return mSimDescription.CreatedSim;
				}

				return null;
			}
		}

		/// <summary>
		/// Values of the shared catalogue, not this sim's traits.
		/// </summary>
		public static IEnumerable<Trait> GetDictionaryTraits
		{
			get { return sDictionary.Values; }
		}

		public static float HorribleScore
		{
			get { return kHorribleScore; }
		}

		/// <summary>
		/// Returns the adult limit only; it leaves out the extra academic slots that
		/// NumTraitsForAge adds.
		/// </summary>
		public static int MaxNumTraits
		{
			get { return kTraitsForYoungAdultAndOlder; }
		}

		/// <summary>
		/// Builds a new list each call from the held traits in List order. Traits with no facial
		/// idles are skipped, and repeated names are kept.
		/// </summary>
		public List<string> FacialIdleForTraits
		{
			get
			{
				List<string> facialIdles = new List<string>();
				foreach (Trait trait in List)
				{
					if (trait.FacialIdles != null)
					{
						facialIdles.AddRange(trait.FacialIdles);
					}
				}
				return facialIdles;
			}
		}

		/// <summary>
		/// Linear search through the super-set enum values that returns the position of the match,
		/// or -1 when none matches. For example, a guid that is the third value returns 2.
		/// </summary>
		public static int GetIndexForTraitName(ulong traitGuid)
		{
			TraitNames[] values = sTraitEnumValues.GetValues() as TraitNames[];
			int index = 0;

			foreach (TraitNames guid in values)
			{
				ulong value = (ulong)guid;

				if (traitGuid == value)
				{
					return index;
				}

				index++;
			}

			return -1;
		}

		/// <summary>
		/// Inverse of GetIndexForTraitName. An index outside 0 to Length - 1 makes the array access
		/// throw.
		/// </summary>
		public static TraitNames GetTraitNameForIndex(int index)
		{
			TraitNames[] values = sTraitEnumValues.GetValues() as TraitNames[];
			return values[index];
		}

		/// <summary>
		/// Reads the shared catalogue definition and returns Invalid when the stored entry is null.
		/// </summary>
		public static TraitTipsManager.TraitTipCounterIndex GetTraitTipIndex(TraitNames traitGuid)
		{
			Trait trait = sDictionary[(ulong)traitGuid];

			if (trait != null)
			{
				return trait.TraitTipIndex();
			}

			return TraitTipsManager.TraitTipCounterIndex.Invalid;
		}

		public List<Trait> RewardTraits
		{
			get { return mRewardTraits; }
		}

		/// <summary>
		/// Guid recorded by AddUniversityGraduateTrait, or Unknown when none. The property below
		/// resolves it through mValues, so it returns null once the trait is no longer held.
		/// </summary>
		TraitNames mUniversityGraduateTraitGuid = TraitNames.Unknown;
		public Trait UniversityGraduateTrait
		{
			get
			{
				Trait trait = null;
				mValues.TryGetValue((ulong)mUniversityGraduateTraitGuid, out trait);
				return trait;
			}
		}

		/// <summary>
		/// Guid recorded by AddSocialGroupTrait, resolved through mValues the same way as the
		/// university trait.
		/// </summary>
		TraitNames mSocialGroupTraitGuid = TraitNames.Unknown;
		public Trait SocialGroupTrait
		{
			get
			{
				Trait trait = null;
				mValues.TryGetValue((ulong)mSocialGroupTraitGuid, out trait);
				return trait;
			}
		}

		/// <summary>
		/// When true, NumTraitsForAge raises the limit by one so that the social group trait has a
		/// slot.
		/// </summary>
		bool mSocialGroupTraitEnabled;
		public bool SocialGroupTraitEnabled
		{
			get { return mSocialGroupTraitEnabled; }
			set { mSocialGroupTraitEnabled = value; }
		}

		/// <summary>
		/// When true, NumTraitsForAge raises the limit by one for the university graduate trait.
		/// </summary>
		bool mUniversityGraduateTraitEnabled;
		public bool UniversityGraduateTraitEnabled
		{
			get { return mUniversityGraduateTraitEnabled; }
			set { mUniversityGraduateTraitEnabled = value; }
		}

		public bool HasAnyPreferredGenres
		{
			get { return mHasAnyPreferredGenres; }
		}

		/// <summary>
		/// True when any held trait's PreferredBookGenre equals the argument under string equality,
		/// which is case-sensitive. With no traits held it returns false.
		/// </summary>
		public bool PrefersGenre(string genre)
		{
			foreach (Trait trait in List)
			{
				if (trait.PreferredBookGenre == genre)
				{
					return true;
				}
			}

			return false;
		}

		public TraitManager() { }

		/// <summary>
		/// Copies state for another manager. Each trait is cloned so the two managers never share
		/// Trait objects, and reward membership is carried to the clone by checking whether the
		/// source instance is in copy.RewardTraits. The description reference is shared; the alarm
		/// handle, trained list and event subscribers keep their defaults.
		/// </summary>
		public TraitManager(TraitManager copy)
		{
			mAutonomousCommodities.AddRange(copy.mAutonomousCommodities);
			mAvoidedCommodities.AddRange(copy.mAvoidedCommodities);

			mHasAnyPreferredGenres = copy.mHasAnyPreferredGenres;

			// Makes sure the new map starts empty, so the copy loop's Add calls cannot meet an
			// existing key.
			mValues.Clear();
			foreach (KeyValuePair<ulong, Trait> pair in copy.mValues)
			{
				Trait trait = pair.Value.Clone();
				mValues.Add(pair.Key, trait);

				if (copy.RewardTraits.Contains(pair.Value))
				{
					mRewardTraits.Add(trait);
				}
			}

			mUniversityGraduateTraitEnabled = copy.mUniversityGraduateTraitEnabled;
			mUniversityGraduateTraitGuid = copy.mUniversityGraduateTraitGuid;
			mSocialGroupTraitEnabled = copy.mSocialGroupTraitEnabled;
			mSocialGroupTraitGuid = copy.mSocialGroupTraitGuid;
			mSimDescription = copy.mSimDescription;
			InBookClub = copy.InBookClub;
		}

		/// <summary>
		/// Validates held traits, typically after load. It walks a snapshot because RemoveElement
		/// and ReplaceTrait change List during the loop. It ends by rebuilding the desire alarm for
		/// whatever set is left.
		/// </summary>
		public void Fixup()
		{
			List<Trait> traits = new List<Trait>(List);
			List<TraitNames> fallbackTraits = new List<TraitNames>(kFallbackTraits);
			foreach (Trait trait in traits)
			{
				// Trait.Fixup reports the trait unusable for this Sim, so it is dropped without a
				// replacement.
				if (!trait.Fixup(Actor))
				{
					// Invalid:  Remove trait
					RemoveElement(trait.Guid);
				}
				else if (!GameUtils.IsInstalled(trait.ProductVersion))
				{
					// Traits from content that is not installed: hidden and reward traits are removed,
					// the others are replaced by a fallback trait.
					if (trait.CasGroup == default(TraitGroup) || trait.IsReward)
					{
						// A default CasGroup marks a hidden trait, the same test AddElement uses,
						// so hidden and reward traits from missing content are dropped rather than
						// replaced.
						RemoveElement(trait.Guid);
					}
					else
					{
						// fallbackTraits is shared across the loop, so two replaced traits in one
						// pass never receive the same fallback.
						ReplaceTrait(trait.Guid, fallbackTraits);
					}

					// The removed trait object still carries its commodity and guid, which are
					// used here to undo its motive, social effectiveness and idles on the live
					// Sim.
					if (Actor != null)
					{
						if (trait.Commodity != CommodityKind.None)
						{
							if (Actor.Autonomy != null && Actor.Autonomy.Motives != null)
							{
								Actor.Autonomy.Motives.RemoveMotive(trait.Commodity);
							}
						}

						if (Actor.SocialComponent != null)
						{
							RemoveEffectiveness(Actor.SocialComponent, trait.Guid);
						}

						if (Actor.IdleManager != null)
						{
							Actor.IdleManager.NotifyTraitRemoved(trait);
						}
					}
				}
				else if (trait.Guid == TraitNames.Rebellious)
				{
					// An installed, valid Rebellious trait gets its commodity motive ensured on a
					// live Sim.
					Sim s = this.Actor;
					if (s != null && s.Motives != null)
					{
						this.AddDesireIfNecessary(s, trait);
					}
				}
			}

			// Called after every change above so that the alarm matches the final set of traits.
			AddDesireAlarm();
		}

		// Replaces a trait with a random fallback trait that can be added.
		private void ReplaceTrait(TraitNames trait, List<TraitNames> fallbackTraits)
		{
			RemoveElement(trait);

			// Tries random candidates until AddElement accepts one or the list is empty. A
			// candidate that fails (conflicting, not installed, already held, or over the limit)
			// is discarded. If every candidate fails, the original trait stays removed with no
			// replacement.
			while (fallbackTraits.Count > 0)
			{
				TraitNames newTrait = RandomUtil.GetRandomObjectFromList(fallbackTraits);
				// Removing before trying means each candidate is attempted once. Because the list
				// belongs to the caller, the removal also carries over to the next ReplaceTrait
				// call.
				fallbackTraits.Remove(newTrait);

				if (AddElement(newTrait))
				{
					break;
				}
			}
		}

		/// <summary>
		/// With no alarm running, starts one repeating alarm if any current trait wants items. With
		/// an alarm already set, the call removes it and then starts a new one if any current trait
		/// still wants items. A sim with no instantiated Sim gets no alarm.
		/// </summary>
		public void AddDesireAlarm()
		{
			// With no Sim, the handle is only reset; no RemoveAlarm call is made.
			Sim s = Actor;
			if (s == null)
			{
				mTraitDesiredItemsAlarm = Sims3.Gameplay.Utilities.AlarmHandle.kInvalidHandle;
				return;
			}

			if (mTraitDesiredItemsAlarm == Sims3.Gameplay.Utilities.AlarmHandle.kInvalidHandle)
			{
				foreach (Trait item in List)
				{
					if (item.ItemsWanted != null)
					{
						// The first run and the repeat are both kHoursToCheckForDesiredItem hours
						// away. NeverPersisted means the alarm is not saved, so it exists only
						// after a call to this method.
						mTraitDesiredItemsAlarm = s.AddAlarmRepeating(
							kHoursToCheckForDesiredItem, 
							TimeUnit.Hours,
							new AlarmTimerCallback(CheckDesiredItem),
							kHoursToCheckForDesiredItem,
							TimeUnit.Hours,
							"Traits: Think about Desired Objects",
							AlarmType.NeverPersisted);
						// One alarm covers every trait; CheckDesiredItem chooses which trait's
						// wish to act on.
						break;
					}
				}
			}
			else
			{
				s.RemoveAlarm(mTraitDesiredItemsAlarm);
				mTraitDesiredItemsAlarm = Sims3.Gameplay.Utilities.AlarmHandle.kInvalidHandle;
				// The handle is now invalid, so this recursive call takes the first branch and
				// recursion goes only one level deep.
				AddDesireAlarm();
			}
		}

		/// <summary>
		/// Alarm callback. It acts only for a selectable Sim in the world on its home lot. Traits
		/// are visited in random order, and the first wanted item type with no objects on the home
		/// lot queues one hidden TraitDesire interaction, then the method returns. At most one
		/// desire is queued per tick.
		/// </summary>
		private void CheckDesiredItem()
		{
			Sims3.Gameplay.Actors.Sim s = this.Actor;
			if (s == null || !s.InWorld || !s.IsSelectable || s.LotCurrent != s.LotHome)
			{
				return;
			}

			List<Trait> traits = new List<Trait>(this.List);
			while (traits.Count > 0)
			{
				Trait trait = Sims3.Gameplay.Core.RandomUtil.GetRandomObjectFromList<Trait>(traits);
				if (trait.ItemsWanted != null)
				{
					foreach (Trait.ItemType item in trait.ItemsWanted)
					{
						// Counts objects of the wanted type on the home lot only; items on other
						// lots do not satisfy the desire.
						if (Sims3.SimIFace.Queries.CountObjects(item.Type, s.LotHome.LotId) == 0)
						{
							Sims3.Gameplay.Actors.Sim.TraitDesire.Definition definition = new Sims3.Gameplay.Actors.Sim.TraitDesire.Definition(item, trait);
							// The Sim is both actor and target and uses its inherited priority.
							InteractionInstance interactionInstance = definition.CreateInstance(s, s, s.InheritedPriority(), false, true);
							interactionInstance.Hidden = true;
							// AddNext places the hidden interaction right after the current one
							// instead of at the end of the queue.
							s.InteractionQueue.AddNext(interactionInstance);
							return;
						}
					}
				}
				// This trait wants nothing, or all its wanted types are present, so it leaves the
				// candidate pool and another random trait is tried.
				traits.Remove(trait);
			}
		}

		/// <summary>
		/// Builds the catalogue: base rows first, then store rows, which replace base entries only
		/// when their Version is higher. It then subscribes to hot installs so that later store
		/// data goes through the same merge.
		/// </summary>
		public static void CreateTraitTable()
		{
			XmlDbData traitData = XmlDbData.ReadData("Traits");
			ParseTraitData(traitData, false);

			// Key of the store trait table, built from the hashed name "traits_store", a fixed
			// type id and the store group. A missing table leaves traitDataStore null.
			SimIFace.ResourceKey keyRK = new SimIFace.ResourceKey(ResourceUtils.HashString64("traits_store"), 0xE5105060u, ResourceUtils.kStoreGroupId);
			XmlDbData traitDataStore = XmlDbData.ReadData(keyRK, false);

			if (traitDataStore != null)
			{
				ParseTraitData(traitDataStore, true);
			}

			// Each call adds one more subscription, since += does not check for an existing
			// handler.
			UIManager.NewHotInstallStoreTraitsData += new UIManager.NewHotInstallStoreTraitsCallback(LoadNewlyAddedTraitsRecords);
		}

		/// <summary>
		/// Rereads the whole store table. Existing catalogue entries change only when a row's
		/// Version beats the stored one, and new guids are added.
		/// </summary>
		public static void LoadNewlyAddedTraitsRecords(SimIFace.ResourceKey[] keys)
		{
			SimIFace.ResourceKey keyRK = new SimIFace.ResourceKey(ResourceUtils.HashString64("traits_store"), 0xE5105060u, ResourceUtils.kStoreGroupId);
			XmlDbData traitDataStore = XmlDbData.ReadData(keyRK, false);

			if (traitDataStore != null)
			{
				ParseTraitData(traitDataStore, true);
			}
		}

		/// <summary>
		/// Base rows hold a guid that ParseGuid reads. Store rows hold text of the form name=hex,
		/// and the part after '=' is read as base 16; for example "x=1A" gives 26. Any other split
		/// returns 0. Invalid hex makes Convert.ToUInt64 throw a FormatException, and
		/// ParseTraitData does not catch it.
		/// </summary>
		private static ulong GetGuid(string guid_key, bool isStore)
		{
			if (!isStore)
			{
				return (ulong)ParseGuid(guid_key);
			}

			string[] tokens = guid_key.Split('=');
			if (tokens.Length == 2)
			{
				// This is a hex number, we need to convert it to a decimal number
				return Convert.ToUInt64(tokens[1], 16);
			}
			else
			{
				return 0;
			}
		}

		/// <summary>
		/// Turns each table row into a Trait and merges it into the catalogue. Any parse failure
		/// sets filterOut, which skips the row without stopping the loop. The table named
		/// "TraitList" is preferred, with "Traits" as the fallback.
		/// </summary>
		public static void ParseTraitData(XmlDbData traitData, bool bStore)
		{
			XmlDbTable traitList = null;
			traitData.Tables.TryGetValue("TraitList", out traitList);
			if (traitList == null)
			{
				traitList = traitData.Tables["Traits"];
			}

			foreach (XmlDbRow traitRow in traitList.Rows)
			{
				// Has the trait should be filtered out?
				bool filterOut = false;

				string tmpString = traitRow["Name"];
				// Names, descriptions and predicates are stored as localization keys under this
				// prefix.
				tmpString = "Gameplay/Excel/traits/TraitList:" + tmpString;
				
				// A store row without a localized name string is skipped before any other column
				// is read.
				if (bStore && !Localization.HasLocalizationString(tmpString))
				{
					continue;
				}

				string description = traitRow["Description"];
				description = "Gameplay/Excel/traits/TraitList:" + description;

				LifetimeRewardCategories lifetimeRewardCategory = GetLifeTimeRewardCategory(traitRow["LifetimeRewardCategory"]);

				bool showLHRIfDisabled = traitRow.GetBool("HideLHRIfDisabled");

				string tipDescription = traitRow["TraitTipDescription"];
				// An empty tip stays empty instead of becoming a bare prefix, so a missing tip
				// never turns into a lookup key.
				if (tipDescription != string.Empty)
				{
					tipDescription = "Gameplay/Excel/traits/TraitList:" + tipDescription;
				}

				string predicate = traitRow.GetString("Predicate");
				predicate = "Gameplay/Excel/traits/TraitList:" + predicate;

				TraitNames traitGuid = (TraitNames)GetGuid(traitRow["Hex"], bStore);
				if (traitGuid == TraitNames.Unknown)
				{
					filterOut = true;
				}

				ProductVersion productVersion;
				// A CodeVersion that does not parse filters the row out, which keeps rows from
				// unknown content out of the catalogue.
				if (!ParserFunctions.TryParseEnum(
					traitRow["CodeVersion"],
					out productVersion,
					ProductVersion.BaseGame))
				{
					filterOut = true;
				}

				// SetNumbers is a comma list of integers; for example "3,7" gives {3, 7}. A blank
				// cell leaves the array null, and a token that is not a number raises a
				// FormatException that filters the row.
				int[] setNumbers = null;
				try
				{
					string[] tmp_set_numbers = traitRow["SetNumbers"].Split(new char[] { ',' });
					if (tmp_set_numbers.Length > 0 && tmp_set_numbers[0] != "")
					{
						setNumbers = new int[tmp_set_numbers.Length];
						int i = 0;
						foreach (string num in tmp_set_numbers)
						{
							setNumbers[i] = int.Parse(num);
							i++;
						}
					}
				}
				catch (FormatException e)
				{
					if ((e != null))
					{
						filterOut = true;
					}
				}

				Trait trait = null;

				// Base rows keep version 0, so a store row with any positive Version replaces a
				// base entry that has the same guid.
				double version = 0;

				if (!filterOut)
				{
					// The columns below are parsed only for rows that have passed the checks so
					// far.
					CASAGSAvailabilityFlags ageGenderFlags = ParserFunctions.ParseAllowableAgeSpecies(traitRow, "AgeSpeciesVisible");
					OccultTypes validOccultTypes = ParserFunctions.ParseOccultTypes(traitRow, "OccultsTypesValidForTrait");
					TraitGroup group;

					// A Category that does not parse filters the row; the group value is later
					// stored as the trait's category.
					if (!ParserFunctions.TryParseEnum(
						traitRow["Category"],
						out group,
						TraitGroup.kNumGroups, true))
					{
						filterOut = true;
					}

					string[] facialIdles = null;
					ParserFunctions.ParseCommaSeparatedString(traitRow["FacialIdle"], out facialIdles);
					CommodityTypes[] AutonomousDesiredCommodity = ParseCommodityRow(traitRow["AutonomousDesiredCommodity"]);
					CommodityTypes[] AutonomousAvoidedCommodity = ParseCommodityRow(traitRow["AutonomousAvoidedCommodity"]);

					List<SocialManager.SocialEffectiveness> increasedEffectiveness = null;
					string incEffString = traitRow["IncreasedEffectiveness"];
					// A blank column leaves the list null. A list containing an unknown
					// effectiveness filters the row.
					if (incEffString != "" && incEffString != null)
					{
						if (!ParserFunctions.TryParseCommaSeparatedList(
							incEffString,
							out increasedEffectiveness,
							SocialManager.SocialEffectiveness.None))
						{
							filterOut = true;
						}
					}

					List<SocialManager.SocialEffectiveness> reducedEffectiveness = null;
					string redEffString = traitRow["ReducedEffectiveness"];
					if (redEffString != "" && redEffString != null)
					{
						if (!ParserFunctions.TryParseCommaSeparatedList(
							redEffString,
							out reducedEffectiveness,
							SocialManager.SocialEffectiveness.None))
						{
							filterOut = true;
						}
					}

					String itemsWantedString = traitRow["ItemsWanted"];
					string[] itemsWantedList;
					ParserFunctions.ParseCommaSeparatedString(itemsWantedString, out itemsWantedList);
					List<Trait.ItemType> itemsWanted = null;
					if (itemsWantedList != null)
					{
						itemsWanted = new List<Trait.ItemType>();

						// ItemsWanted comes in groups of three tokens: type name, assembly and
						// mediator name. For example, "A,B,M,C,D,N" gives the groups (A,B,M) and
						// (C,D,N). Store rows first try the type with the store-objects suffix.
						// The first group whose type cannot be resolved ends the loop, and only
						// the groups before it are kept.
						for (int i = 0; i < itemsWantedList.Length; i += 3)
						{
							string itemTypeNameString = "";
							Trait.ItemType itemsType = new Trait.ItemType();
							itemsType.Type = null;
							if (bStore)
							{
								itemTypeNameString = itemsWantedList[i] + kStoreObjectsAssembly;
								itemsType.Type = System.Type.GetType(itemTypeNameString);
							}

							if (itemsType.Type == null)
							{
								itemTypeNameString = itemsWantedList[i] + "," + itemsWantedList[i + 1];
								itemsType.Type = System.Type.GetType(itemTypeNameString);
							}

							if (itemsType.Type == null)
							{
								break;
							}

							itemsType.MedatorName = itemsWantedList[i + 2];

							itemsWanted.Add(itemsType);
						}
					}

					TraitTipsManager.TraitTipCounterIndex traitTipIndex;
					// A missing or unknown tip index leaves Invalid.
					traitRow.TryGetEnum("TraitTipIndex", out traitTipIndex, TraitTipsManager.TraitTipCounterIndex.Invalid);

					// Reads the four columns TraitToolTipText0 to TraitToolTipText3 in order.
					string[] traitToolTipText = new string[4];

					for (int i = 0; i < 4; i++)
					{
						traitToolTipText[i] = traitRow.GetString("TraitToolTipText" + i);
					}

					TraitReinforcementAxis reinforcableAxis = TraitReinforcementAxis.Undefined;
					float reinforcableThreshold = 0f;
					TraitNames reinforcableOppositeTraitName = TraitNames.Unknown;
					string tmpReinforcable = traitRow["ReinforcableAxis"];
					// The threshold and opposite trait are read only when the axis parses.
					// Otherwise the axis stays Undefined, the threshold 0 and the opposite
					// Unknown.
					if (!string.IsNullOrEmpty(tmpReinforcable))
					{
						if (ParserFunctions.TryParseEnum(
							tmpReinforcable,
							out reinforcableAxis,
							TraitReinforcementAxis.Undefined, true))
						{
							reinforcableThreshold = traitRow.GetFloat("ReinforcableThreshold");
							tmpReinforcable = traitRow["ReinforcableOppositeTrait"];
							if (!string.IsNullOrEmpty(tmpReinforcable))
							{
								ParserFunctions.TryParseEnum(
									tmpReinforcable,
									out reinforcableOppositeTraitName,
									TraitNames.Unknown, true);
							}
						}
					}

					string affectedAcademicDegreeTooltip = traitRow.GetString("EffectOnAcademicDegreeTooltip");

					int descendantFamilySizeModifier = traitRow.GetInt("DescendantFamilySizeModifier");
					float descendantFamilyValueModifier = traitRow.GetFloat("DescendantFamilyValueModifier");
					bool allowedOnRobots = traitRow.GetBool("AllowedOnRobots");
					bool robotOnly = traitRow.GetBool("RobotOnly");

					TraitChipName requiredTraitChip = TraitChipName.Undefined;
					string chipName = traitRow["RequiredTraitChip"];

					// Optional column; an unparsed chip name leaves Undefined without filtering
					// the row.
					if (!string.IsNullOrEmpty(chipName))
					{
						ParserFunctions.TryParseEnum(chipName, out requiredTraitChip, TraitChipName.Undefined, true);
					}

					CommodityKind commodityName = CommodityKind.None;
					string commodityNameString = traitRow["CommodityName"];
					// A blank CommodityName means None, but a value that does not parse filters
					// the row.
					if (!string.IsNullOrEmpty(commodityNameString))
					{
						if (!ParserFunctions.TryParseEnum(
							commodityNameString,
							out commodityName,
							CommodityKind.None, true))
						{
							filterOut = true;
						}
					}

					if (!filterOut)
					{
						bool canBeLearnedThroughConversation = traitRow.GetBool("CanBeLearnedThroughConversation");

						// Points goes through int.Parse outside the earlier try block, so a
						// non-numeric Points value throws out of ParseTraitData rather than
						// filtering the row.
						trait = new Trait(
							traitGuid,
							tmpString,
							description,
							tipDescription,
							productVersion,
							ageGenderFlags,
							validOccultTypes,
							setNumbers,
							int.Parse(traitRow["Points"]),
							traitRow.GetFloat("RandomWeight"),
							group,
							commodityName,
							facialIdles,
							AutonomousDesiredCommodity,
							AutonomousAvoidedCommodity,
							increasedEffectiveness,
							reducedEffectiveness,
							predicate,
							traitRow.GetBool("CanBeLearnedRandomly"),
							traitRow.GetInt("IntimacyLevel"),
							traitRow.GetString("ActiveTopic"),
							traitRow.GetString("PreferredBookGenre"),
							traitRow.GetString("ThumbFilename"),
							traitRow.GetString("ThumbPieMenu"),
							traitRow.GetString("ThumbDislikePieMenu"),
							traitRow.GetString("ThumbPose"),
							itemsWanted,
							traitRow.GetString("AddListenerFunction"),
							traitTipIndex,
							traitToolTipText,
							canBeLearnedThroughConversation,
							lifetimeRewardCategory,
							showLHRIfDisabled,
							reinforcableAxis,
							reinforcableThreshold,
							reinforcableOppositeTraitName,
							affectedAcademicDegreeTooltip,
							descendantFamilySizeModifier,
							descendantFamilyValueModifier,
							allowedOnRobots,
							robotOnly,
							requiredTraitChip);

						if (bStore)
						{
							// Only store rows read a Version column, and it becomes the trait's
							// TraitVersion for the merge below.
							version = System.Convert.ToDouble(traitRow.GetString("Version"));
						}

						trait.TraitVersion = version;
					}
				}

				if (!filterOut)
				{
					// On a duplicate guid, the stored entry is replaced only when the new version
					// is strictly higher; equal versions keep the first one loaded. For example,
					// base 0 then store 1.5 replaces it, and a second store row at 1.5 does not.
					if (sDictionary.ContainsKey((ulong)traitGuid))
					{
						if (sDictionary[(ulong)traitGuid].TraitVersion < trait.TraitVersion)
						{
							sDictionary[(ulong)traitGuid] = trait;
						}
					}
					else
					{
						sDictionary.Add((ulong)traitGuid, trait);

						// Add to the Supersetenum so we don't have an unknown enum issue
						sTraitEnumValues.AddNewEnumValue(tmpString, traitGuid);
					}
				}

			} // End of Rows Iterations
		}

		/// <summary>
		/// Maps each comma-separated token to a commodity through
		/// Relationship.GetCommodityEnumValue. It returns null when the parser yields no tokens,
		/// and every caller handles that case.
		/// </summary>
		private static CommodityTypes[] ParseCommodityRow(string rowValue)
		{
			string[] tokens = null;
			ParserFunctions.ParseCommaSeparatedString(rowValue, out tokens);
			if (tokens != null)
			{
				CommodityTypes[] commodities = new CommodityTypes[tokens.Length];
				for (int i = 0; i < tokens.Length; i++)
				{
					commodities[i] = Relationship.GetCommodityEnumValue(tokens[i]);
				}
				return commodities;
			}
			else
			{
				return null;
			}
		}

		public bool HasElement(TraitNames guid)
		{
			return base.HasElement((ulong)guid);
		}

		/// <summary>
		/// True when at least one guid is held; an empty argument list gives false.
		/// </summary>
		public bool HasAnyElement(params TraitNames[] guids)
		{
			for (int i = 0; i < guids.Length; i++)
			{
				if (base.HasElement((ulong)guids[i]))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Counts matches per argument, so a guid passed twice counts twice if it is held.
		/// </summary>
		public int HasHowManyElements(params TraitNames[] guids)
		{
			int numberOfTraitsInList = 0;

			for (int i = 0; i < guids.Length; i++)
			{
				if (base.HasElement((ulong)guids[i]))
				{
					numberOfTraitsInList++;
				}
			}

			return numberOfTraitsInList;
		}

		/// <summary>
		/// False as soon as one guid is missing; an empty argument list gives true.
		/// </summary>
		public bool HasAllElements(params TraitNames[] guids)
		{
			for (int i = 0; i < guids.Length; i++)
			{
				if (!base.HasElement((ulong)guids[i]))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Exclusions are checked first. Any held excluded trait, or any missing required trait,
		/// gives false, and two empty sequences give true.
		/// </summary>
		public bool MatchesExcludedAndRequiredRequirements(
			IEnumerable<TraitNames> excluded, 
			IEnumerable<TraitNames> required)
		{
			foreach (TraitNames trait in excluded)
			{
				if (this.HasElement(trait))
				{
					return false;
				}
			}

			foreach (TraitNames trait in required)
			{
				if (!this.HasElement(trait))
				{
					return false;
				}
			}
			
			return true;
		}

		public void RemoveElement(TraitNames guid)
		{
			RemoveElement((ulong)guid);
		}

		/// <summary>
		/// Returns null when nothing is held. Otherwise it draws count from RandomUtil.GetInt(sum -
		/// 1) and returns the value at that position in the dictionary's enumeration order.
		/// </summary>
		public Trait GetRandomElement()
		{
			int sum = mValues.Count;

			if (sum == 0)
			{
				return null;
			}

			int count = Sims3.Gameplay.Core.RandomUtil.GetInt(sum - 1);

			Dictionary<ulong, Trait>.ValueCollection.Enumerator enumerator =
				mValues.Values.GetEnumerator();

			while (enumerator.MoveNext())
			{
				if (count == 0)
				{
					return enumerator.Current;
				}

				count -= 1;
			}

			return null;
		}

		/// <summary>
		/// Same approach as GetRandomElement, but only visible traits count toward the position.
		/// Hidden traits are passed over without decrementing count.
		/// </summary>
		public Trait GetRandomVisibleElement()
		{
			int sum = CountVisibleTraits();

			if (sum == 0)
			{
				return null;
			}

			int count = Sims3.Gameplay.Core.RandomUtil.GetInt(sum - 1);

			foreach (Trait item in List)
			{
				if (item.IsVisible)
				{
					if (count <= 0)
					{
						return item;
					}

					count--;
				}
			}

			return null;
		}

		/// <summary>
		/// Removal hook for the base manager. It takes away one occurrence of each commodity the
		/// trait contributed and refreshes motive tunings, except during character import. It
		/// raises OnRewardTraitsChanged for reward traits only.
		/// </summary>
		protected override void OnRemoved(Trait trait)
		{
			if (trait != null)
			{
				if (trait.AutonomousDesiredCommodity != null)
				{
					foreach (CommodityTypes type in trait.AutonomousDesiredCommodity)
					{
						mAutonomousCommodities.Remove(type);
					}
				}
				if (trait.AutonomousAvoidedCommodity != null)
				{
					foreach (CommodityTypes type2 in trait.AutonomousAvoidedCommodity)
					{
						mAvoidedCommodities.Remove(type2);
					}
				}
			}

			Sim sim = Actor;

			if (sim != null && !CharacterImportOnGameLoad.InProgress)
			{
				sim.UpdateMotiveTunings();
			}

			// Let's send an event!
			if (OnRewardTraitsChanged != null && trait != null)
			{
				if (trait.IsReward)
				{
					OnRewardTraitsChanged();
				}
			}
		}

		/// <summary>
		/// Adds the trait only while the university slot is enabled and AddElement accepts it, and
		/// records the guid only on success so that RemoveUniversityGraduateTrait knows what to
		/// remove.
		/// </summary>
		public bool AddUniversityGraduateTrait(TraitNames guid)
		{
			if (mUniversityGraduateTraitEnabled)
			{
				if (AddElement(guid))
				{
					mUniversityGraduateTraitGuid = guid;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Same pattern as AddUniversityGraduateTrait, using the social group slot.
		/// </summary>
		public bool AddSocialGroupTrait(TraitNames guid)
		{
			if (mSocialGroupTraitEnabled)
			{
				if (AddElement(guid))
				{
					mSocialGroupTraitGuid = guid;
					return true;
				}
			}
			
			return false;
		}

		/// <summary>
		/// This method is called prior to gameplay. 
		/// </summary>
		public void AddRandomTrait(int NumberToAdd)
		{
			AddRandomTrait(NumberToAdd, false);
		}
		/// <summary>
		/// Used to add random traits to a sim outside the normal CAS process. This method should be used when the traits are added
		/// during gameplay
		/// </summary>
		public void AddRandomTrait(int NumberToAdd, bool duringGameplay)
		{
			// Draws catalogue traits without replacement. It stops when NumberToAdd reaches 0, the
			// visible limit is hit, or the pool is empty, so fewer traits than asked may be added.
			// With duringGameplay and a description, additions go through the description's
			// AddTrait; otherwise they go straight to AddElement.
			bool result = false;
			bool anyAdded = false;
			List<Trait> traitList = new List<Trait>();

			traitList.AddRange(sDictionary.Values);

			Sim s = Actor;

			// Age and species are combined into one flag set, and each candidate is tested against
			// it.
			CASAGSAvailabilityFlags ageGenderFlags = Sims3.SimIFace.CAS.CASUtils.CASAGSAvailabilityFlagsFromCASAgeGenderFlags(
				mSimDescription.Age | mSimDescription.Species);

			while ((NumberToAdd > 0) && !TraitsMaxed() && (traitList.Count > 0))
			{
				Trait trait = RandomUtil.GetRandomObjectFromList(traitList);
				traitList.Remove(trait);

				if (trait.IsVisible && (trait.TraitGuid != 0) &&
					trait.TraitValidForAgeSpecies(ageGenderFlags))
				{
					if (mSimDescription == null || trait.TraitValidForSimOccultType(mSimDescription))
					{
						Trait conflict = null;
						// Conflicts are tested here before adding. AddElement tests them again on
						// the path that calls it.
						if (!IsConflictingTrait((TraitNames)trait.TraitGuid, out conflict))
						{
							if (duringGameplay && mSimDescription != null)
							{
								result = mSimDescription.AddTrait(trait);
							}
							else
							{
								result = AddElement((TraitNames)trait.TraitGuid);
							}

							if (result)
							{
								if (s != null)
								{
									// Social effectiveness is applied here only for a live Sim;
									// AddElement does not apply it.
									AddEffectiveness(s.SocialComponent, (TraitNames)trait.TraitGuid);
								}

								anyAdded = true;
								NumberToAdd--;
							}
						}
					}
				}
			}

			// Motives are rebuilt when any trait was added.
			if (anyAdded && s != null)
			{
				// Motives and topics are rebuilt once after all additions, not once per trait.
				s.Autonomy.RecreateAllMotives();
				s.SocialComponent.UpdateTopicsForTraits();
			}
		}

		public bool AddElement(TraitNames guid)
		{
			return AddElement(guid, false);
		}

		public bool AddHiddenElement(TraitNames traitName)
		{
			return AddElement(traitName, true);
		}

		/// <summary>
		/// Overloads pass hidden = false by default. AddHiddenElement passes true for traits with
		/// no CAS category.
		/// </summary>
		public bool AddElement(TraitNames traitName, bool hidden)
		{
			return AddElement(traitName, hidden, false);
		}

		/// <summary>
		/// Central add path. The checks run in order: present in the catalogue, installed, hidden
		/// flag matching the category, no conflict, not already held, under the limit. Any failure
		/// returns false with nothing changed. On success the manager stores a clone of the
		/// catalogue trait, so each sim has its own object.
		/// </summary>
		public bool AddElement(TraitNames guid, bool hidden, bool doFail)
		{
			Trait trait = GetTraitFromDictionary(guid);
			if (trait == null)
			{
				return false;
			}

			if (GameUtils.IsInstalled(trait.ProductVersion) == false)
			{
				return false;
			}

			// hidden must equal (CasGroup is default). A hidden-category trait can only be added
			// as hidden, and any other only as visible; for example, AddElement with hidden false
			// on a hidden-category trait returns false.
			if (hidden != (trait.CasGroup == default(TraitGroup)))
			{
				return false;
			}

			Trait existingTrait;
			if (IsConflictingTrait(trait.Guid, out existingTrait))
			{
				return false;
			}

			if (HasElement(trait.Guid))
			{
				return false;
			}

			// The limit applies only to human sims, or when there is no description. Traits with
			// zero age-species flags and reward traits skip the limit.
			if (mSimDescription == null || mSimDescription.IsHuman)
			{
				if (TraitsMaxed() && (trait.AgeSpeciesAvailabiltiyFlag != 0L) && !trait.IsReward)
				{
					return false;
				}
			}
			if (trait.PreferredBookGenre != "")
			{
				mHasAnyPreferredGenres = true;
			}
			if (trait.AutonomousDesiredCommodity != null)
			{
				foreach (CommodityTypes type in trait.AutonomousDesiredCommodity)
				{
					// Default commodity entries are skipped, so the lists hold only real
					// commodities.
					if (type != default(CommodityTypes))
					{
						mAutonomousCommodities.Add(type);
					}
				}
			}
			if (trait.AutonomousAvoidedCommodity != null)
			{
				foreach (CommodityTypes type2 in trait.AutonomousAvoidedCommodity)
				{
					if (type2 != default(CommodityTypes))
					{
						mAvoidedCommodities.Add(type2);
					}
				}
			}
			// The HasElement check above guarantees the key is new, so Add cannot throw on a
			// duplicate.
			mValues.Add((ulong)trait.Guid, trait);

			if (trait.IsReward)
			{
				mRewardTraits.Add(trait);
			}

			Sim s = Actor;
			if (s != null)
			{
				// Event, animation parameters, listener, alarm and special-case traits are handled
				// only when a Sim exists.
				EventTracker.SendEvent(new TraitGainedEvent(trait.Guid, Actor));

				if (OnRewardTraitsChanged != null)
				{
					if (trait.IsReward)
					{
						OnRewardTraitsChanged();
					}
				}
				Actor.UpdateSacsParametersForTraitOrBuff(typeof(TraitNames), (ulong)trait.Guid, YesOrNo.yes);

				if (trait.AddListenerFunction != null)
				{
					// The listener is created by invoking AddListenerFunction statically with the
					// Sim as its argument. RemoveElement later calls Remove on the listener stored
					// here.
					trait.TraitListener = (TraitListener)trait.AddListenerFunction.Invoke(null, new object[] { Actor });
				}

				// Rebuilt so that a trait with ItemsWanted starts the desired-item alarm.
				AddDesireAlarm();

				if (trait.Guid == TraitNames.FutureSim)
				{
					// The Future bonus is added only while that skill's gain modifier is at or
					// below 1, so a sim already above 1 gets no second bonus.
					if (Actor.SkillManager.GetSkillGainModifier(SkillNames.Future) <= 1f)
					{
						Actor.SkillManager.AddToSkillGainModifier(SkillNames.Future, BuffEmbracingTheFuture.kEmbracingFutureSkillMultiplier - 1f);
					}
				}
				if (trait.Guid == TraitNames.FutureSimLHR)
				{
					// The FutureSimLHR trait also brings a hidden FutureSim trait. RemoveElement
					// removes FutureSim again when FutureSimLHR is removed.
					Actor.TraitManager.AddHiddenElement(TraitNames.FutureSim);
				}
			}

			// Skipped during character import.
			if (!CharacterImportOnGameLoad.InProgress)
			{
				OnTraitAddition();

				Sim sim = Actor;
				if (sim != null)
				{
					Motives m = Actor.Motives;

					if (trait.Commodity != CommodityKind.None)
					{
						// A commodity motive is created only if the Sim does not already have it.
						if (!m.HasMotive(trait.Commodity))
						{
							m.CreateMotive(sim, sim.Autonomy.InteractionScorer, trait.Commodity);
						}
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Refreshes motive tunings and the social component's trait data. Venue preferences are
		/// skipped during character import.
		/// </summary>
		public void OnTraitAddition()
		{
			Sim s = Actor;
			if (s != null)
			{
				s.UpdateMotiveTunings();
				s.SocialComponent.UpdateTraits();

				if (!CharacterImportOnGameLoad.InProgress)
				{
					MetaAutonomyManager.UpdatePreferredVenuesForSim(s);
				}
			}
		}

		/// <summary>
		/// Picks the base limit by age, then adds one per enabled academic slot. With no
		/// description it uses the adult limit; for example, an adult with the university slot
		/// enabled gets 5 + 1 = 6.
		/// </summary>
		public int NumTraitsForAge()
		{
			//base on age
			int max_traits = kTraitsForYoungAdultAndOlder;
			if (mSimDescription != null)
			{
				if (mSimDescription.YoungAdultOrAbove)
				{
					max_traits = kTraitsForYoungAdultAndOlder;
				}
				else if (mSimDescription.Teen)
				{
					max_traits = kTraitsForTeens;
				}
				else if (mSimDescription.Child)
				{
					max_traits = kTraitsForChildren;
				}
				else if (mSimDescription.ToddlerOrBelow)
				{
					max_traits = kTraitsForBabiesAndToddlers;
				}
			}

			if (mUniversityGraduateTraitEnabled)
			{
				max_traits++;
			}

			if (mSocialGroupTraitEnabled)
			{
				max_traits++;
			}

			return max_traits;
		}

		/// <summary>
		/// Only visible traits count, so hidden and occult traits never use up a slot.
		/// </summary>
		public int CountVisibleTraits()
		{
			int count = 0;

			foreach (Trait trait in List)
			{
				if (trait.IsVisible)
				{
					count++;
				}
			}

			return count;
		}

		public bool TraitsMaxed()
		{
			int visibleTraits = CountVisibleTraits();
			int maxTraits = NumTraitsForAge();

			// For example, an adult holding 5 visible traits with the university slot enabled has
			// limit 6, so this returns false and one more trait fits.
			return visibleTraits >= maxTraits;
		}

		/// <summary>
		/// Raised by AddElement (with a live Sim) and OnRemoved when a reward trait enters or
		/// leaves. Subscribers are not saved.
		/// </summary>
		[PersistableAttribute(false)]
		public event RewardTraitsChangedDelegate OnRewardTraitsChanged;

		public void AddTraitEffects(CAS.SimDescription actor, TraitNames guid)
		{
			AddTraitEffects(actor, guid, false);
		}

		/// <summary>
		/// Applies a trait's effects using the catalogue definition. It records training, creates
		/// the commodity motive and applies skill modifiers, which need only the description. After
		/// that, per-trait setup runs only when a Sim exists.
		/// </summary>
		public void AddTraitEffects(CAS.SimDescription actor, TraitNames guid, bool isTrained)
		{
			Trait trait = sDictionary[(ulong)guid];

			if (trait == null || actor == null)
			{
				return;
			}

			// A guid is recorded only once even if it is trained repeatedly.
			if (isTrained && !Lazy.Contains(mTrainedTraits, guid))
			{
				Lazy.Add(ref mTrainedTraits, guid);
			}

			if (trait.Commodity != CommodityKind.None)
			{
				Sim sim = actor.CreatedSim;

				if (sim != null)
				{
					sim.Autonomy.Motives.CreateMotive(
						sim,
						actor.CreatedSim.Autonomy.InteractionScorer,
						trait.Commodity);
				}
			}

			// Skill Multipliers
			AddTraitSkillGainModifiers(actor, guid);

			// Sim added as well.  Let's add the stuff that only pertains to sims.

			Sim attachedSim = actor.CreatedSim;
			if (attachedSim == null)
			{
				return;
			}

			switch (guid)
			{
				case TraitNames.AbsentMinded:
					attachedSim.AbsentMindedAlarm();
					break;
				// Adds the three skills and raises each to its maximum level.
				case TraitNames.AllWeatherChampion:
					{
						SkillManager skillManager = actor.SkillManager;
						Skill skill = skillManager.AddElement(SkillNames.Skating);
						skill.ForceSkillLevelUp(skill.MaxSkillLevel);

						skill = skillManager.AddElement(SkillNames.Snowboarding);
						skill.ForceSkillLevelUp(skill.MaxSkillLevel);

						skill = skillManager.AddElement(SkillNames.BallFighting);
						skill.ForceSkillLevelUp(skill.MaxSkillLevel);
					}
					break;
				case TraitNames.Ambitious:
					// Add the anxious-to-advance alarm
					if (attachedSim.AmbitiousToAdvanceHandle == AlarmHandle.kInvalidHandle)
					{
						attachedSim.AmbitiousToAdvanceHandle = attachedSim.AddAlarmRepeating(
							TraitTuning.AmbitiousTraitAnxietyDays, TimeUnit.Days, 
							new AlarmTimerCallback(attachedSim.AddAnxiousToAdvance),
							TraitTuning.AmbitiousTraitAnxietyDays, TimeUnit.Days,
							"Ambitious Trait: Anxious To Advance",
							AlarmType.AlwaysPersisted);
					}
					break;

				case TraitNames.AvantGarde:
					attachedSim.GrantTagBag();
					break;
				case TraitNames.EyeCandy:
					attachedSim.TryStartEyeCandy();
					break;
				case TraitNames.NervousPet:
					attachedSim.NervousPetAlarm();
					break;
			}
		}

		/// <summary>
		/// Each case shifts gain modifiers by (multiplier - 1), and RemoveTraitSkillGainModifiers
		/// applies the reverse, so adding and then removing restores the original value. For
		/// example, a multiplier of 1.5 adds 0.5. Penalty traits subtract (1 - multiplier), so 0.8
		/// takes away 0.2.
		/// </summary>
		public void AddTraitSkillGainModifiers(CAS.SimDescription actor, TraitNames guid)
		{
			if (actor.SkillManager == null)
			{
				return;
			}

			switch (guid)
			{
				case TraitNames.AbsentMinded:
					// AbsentMinded lowers four skills by the same amount, and the removal case
					// adds the same four back.
					actor.SkillManager.SubtractFromSkillGainModifier(SkillNames.Logic, 1f - TraitTuning.AbsentMindedTraitSimSkillMultiplier);
					actor.SkillManager.SubtractFromSkillGainModifier(SkillNames.Hacking, 1f - TraitTuning.AbsentMindedTraitSimSkillMultiplier);
					actor.SkillManager.SubtractFromSkillGainModifier(SkillNames.Writing, 1f - TraitTuning.AbsentMindedTraitSimSkillMultiplier);
					actor.SkillManager.SubtractFromSkillGainModifier(SkillNames.Handiness, 1f - TraitTuning.AbsentMindedTraitSimSkillMultiplier);
					break;

				case TraitNames.AgilePet:
					actor.SkillManager.AddToSkillGainModifier(SkillNames.Jumping, (TraitTuning.AgilePetJumpingSkillMultiplier - 1f));
					break;

				case TraitNames.AnimalLover:
					actor.SkillManager.AddToSkillGainModifier(SkillNames.WildlifeFriend, (TraitTuning.kAnimalLoverTraitWildlifeFriendSkillMultiplier - 1f));
					break;

				case TraitNames.Artistic:
					actor.SkillManager.AddToSkillGainModifier(SkillNames.Painting, (TraitTuning.ArtisticTraitSimPaintingSkillMultiplier - 1f));
					actor.SkillManager.AddToSkillGainModifier(SkillNames.Guitar, (TraitTuning.ArtisticTraitSimGuitarSkillMultiplier - 1f));
					actor.SkillManager.AddToSkillGainModifier(SkillNames.Writing, (TraitTuning.ArtisticTraitSimWritingSkillMultiplier - 1f));
					actor.SkillManager.AddToSkillGainModifier(SkillNames.Xylophone, (TraitTuning.ArtisticTraitSimXylophoneSkillMultiplier - 1f));
					break;

				case TraitNames.Athletic:
					actor.SkillManager.AddToSkillGainModifier(SkillNames.Athletic, (TraitTuning.AthleticTraitSimSkillMultiplier - 1f));
					break;

				case TraitNames.AvantGarde:
					actor.SkillManager.AddToSkillGainModifier(SkillNames.StreetArt, TraitTuning.BoostEarningStreetArtSkillWithAvantGardeTrait - 1f);
					break;

				case TraitNames.BroodingTrait:
					actor.SkillManager.AddToSkillGainModifier(SkillNames.Painting, (TraitTuning.BroodingTraitPaintingSkillMultiplier - 1f));
					actor.SkillManager.AddToSkillGainModifier(SkillNames.Cooking, (TraitTuning.BroodingTraitCookingSkillMultiplier - 1f));
					actor.SkillManager.AddToSkillGainModifier(SkillNames.Writing, (TraitTuning.BroodingTraitWritingSkillMultiplier - 1f));
					break;

				case TraitNames.Charismatic:
					actor.SkillManager.AddToSkillGainModifier(SkillNames.Charisma, (TraitTuning.CharismaticTraitSimSkillMultiplier - 1f));
					break;

				case TraitNames.Disciplined:
					actor.SkillManager.AddToSkillGainModifier(SkillNames.MartialArts, (TraitTuning.kDisciplinedTraitsMartialArtsSkillMultiplier - 1f));
					break;

				case TraitNames.Eccentric:
					actor.SkillManager.AddToSkillGainModifier(SkillNames.Inventing, (TraitTuning.EccentricSkillMultiplier - 1f));
					break;

				case TraitNames.Equestrian:
					actor.SkillManager.AddToSkillGainModifier(SkillNames.Riding, (TraitTuning.kEquestrianRidingSkillMultiplier - 1f));
					break;

				case TraitNames.FastPet:
					actor.SkillManager.AddToSkillGainModifier(SkillNames.Racing, (TraitTuning.FastPetRacingSkillMultiplier - 1f));
					break;

				case TraitNames.Genius:
					// Genius changes the category modifier, so every mental skill is affected at
					// once.
					actor.SkillManager.AddToCategoryGainModifier(SkillCategory.Mental, (TraitTuning.GeniusTraitSimSkillMultiplier - 1f));
					break;

				case TraitNames.GreenThumb:
					actor.SkillManager.AddToSkillGainModifier(SkillNames.Gardening, (TraitTuning.GardeningTraitSimSkillMultiplier - 1f));
					break;

				case TraitNames.Handy:
					actor.SkillManager.AddToSkillGainModifier(SkillNames.Handiness, (TraitTuning.HandyTraitSimHandinessSkillMultiplier - 1f));
					break;

				case TraitNames.HatesJumpingPet:
					// 1 minus the multiplier is subtracted here, and the removal path adds the
					// same amount back.
					actor.SkillManager.SubtractFromSkillGainModifier(SkillNames.Jumping, (1f - TraitTuning.HatesJumpingSkillMultiplier));
					break;

				case TraitNames.HunterPet:
					actor.SkillManager.AddToSkillGainModifier(SkillNames.CatHunting, (TraitTuning.HunterPetTraitCatHuntingSkillMultiplier - 1f));
					actor.SkillManager.AddToSkillGainModifier(SkillNames.DogHunting, (TraitTuning.HunterPetTraitDogHuntingSkillMultiplier - 1f));
					break;

				case TraitNames.LazyHorse:
					actor.SkillManager.SubtractFromSkillGainModifier(SkillNames.Racing, (1f - TraitTuning.LazyPetRacingSkillMultiplier));
					break;

				case TraitNames.LovesTheOutdoors:
					actor.SkillManager.AddToSkillGainModifier(SkillNames.WildlifeFriend, (TraitTuning.LovesOutdoorsTraitWildlifeFriendSkillMultiplier - 1f));
					break;

				case TraitNames.LovesToSwim:
					actor.SkillManager.AddToSkillGainModifier(SkillNames.ScubaDiving, (TraitTuning.kLovesToSwimScubaDivingSkillMultiplier - 1f));
					break;

				case TraitNames.LycanthropyHuman:
					actor.SkillManager.AddToSkillGainModifier(SkillNames.Athletic, (TraitTuning.LycanthropyHumanTraitSimSkillMultiplier - 1f));
					break;

				case TraitNames.Perceptive:
					actor.SkillManager.AddToSkillGainModifier(SkillNames.Logic, (TraitTuning.PerceptiveLogicSkillMultiplier - 1f));
					break;

				case TraitNames.PhotographersEye:
					actor.SkillManager.AddToSkillGainModifier(SkillNames.Photography, (TraitTuning.PhotographersEyeSkillMultiplier - 1f));
					break;

				case TraitNames.SavvySculptor:
					actor.SkillManager.AddToSkillGainModifier(SkillNames.Sculpting, (TraitTuning.SavvySculptorSkillMultiplier - 1f));
					break;

				case TraitNames.Virtuoso:
					actor.SkillManager.AddToSkillGainModifier(SkillNames.Guitar, (TraitTuning.VirtuosoTraitSimGuitarSkillMultiplier - 1f));
					actor.SkillManager.AddToSkillGainModifier(SkillNames.Xylophone, (TraitTuning.VirtuosoTraitSimXylophoneSkillMultiplier - 1f));
					break;

				case TraitNames.BotFan:
					actor.SkillManager.AddToSkillGainModifier(SkillNames.BotBuilding, TraitTuning.BoostEarningBotBuildingWithBotFanTrait - 1f);
					break;
			}
		}

		/// <summary>
		/// Reverses AddTraitEffects: it drops the training record, removes the commodity motive,
		/// undoes skill modifiers, and cleans up buffs or alarms for specific traits. The skill
		/// part runs even without a Sim.
		/// </summary>
		public void RemoveTraitEffects(CAS.SimDescription actor, TraitNames guid)
		{
			Trait trait = sDictionary[(ulong)guid];

			if (trait == null || actor == null)
			{
				return;
			}

			Lazy.Remove(ref mTrainedTraits, guid);

			if (trait.Commodity != CommodityKind.None)
			{
				if (actor.CreatedSim != null)
				{
					actor.CreatedSim.Autonomy.Motives.RemoveMotive(trait.Commodity);
				}
			}

			RemoveTraitSkillGainModifiers(actor, guid);

			switch (guid)
			{
				// A Loner loses both its solitude-related buffs when the trait goes.
				case TraitNames.Loner:
					// Stop TooManyPeople Buffs from this lone wolf trait
					if (actor.CreatedSim != null)
					{
						if (actor.CreatedSim.BuffManager != null)
						{
							actor.CreatedSim.BuffManager.RemoveElement(BuffNames.TooManyPeople);
						}
						if (actor.CreatedSim.BuffManager != null)
						{
							actor.CreatedSim.BuffManager.RemoveElement(BuffNames.EnjoyingSolitude);
						}
					}
					break;
				case TraitNames.Workaholic:
					// Stop Workaholic Buffs from this Workaholic trait
					if (actor.CreatedSim != null)
					{
						if (actor.CreatedSim.BuffManager != null)
						{
							actor.CreatedSim.BuffManager.RemoveElement(BuffNames.MissingWork);
						}
						if (actor.CreatedSim.BuffManager != null)
						{
							actor.CreatedSim.BuffManager.RemoveElement(BuffNames.LikesWork);
						}
					}
					break;

				case TraitNames.Ambitious:
					// Remove the anxious-to-advance alarm
					if (actor.CreatedSim != null && actor.CreatedSim.AmbitiousToAdvanceHandle != AlarmHandle.kInvalidHandle)
					{
						actor.CreatedSim.RemoveAlarm(actor.CreatedSim.AmbitiousToAdvanceHandle);
						actor.CreatedSim.AmbitiousToAdvanceHandle = AlarmHandle.kInvalidHandle;
					}
					break;

				case TraitNames.EyeCandy:
					// Remove the aesthetic buffs
					if (actor.CreatedSim != null)
					{
						actor.CreatedSim.TryStopEyeCandy();
					}
					break;

				default:
					break;
			}
		}

		/// <summary>
		/// Mirror of AddTraitSkillGainModifiers. Every case here must use the same amount as its
		/// add case, or repeated add and remove cycles drift the modifier.
		/// </summary>
		public void RemoveTraitSkillGainModifiers(CAS.SimDescription actor, TraitNames guid)
		{
			if (actor.SkillManager == null)
			{
				return;
			}

			switch (guid)
			{
				case TraitNames.AbsentMinded:
					actor.SkillManager.AddToSkillGainModifier(SkillNames.Logic, 1f - TraitTuning.AbsentMindedTraitSimSkillMultiplier);
					actor.SkillManager.AddToSkillGainModifier(SkillNames.Hacking, 1f - TraitTuning.AbsentMindedTraitSimSkillMultiplier);
					actor.SkillManager.AddToSkillGainModifier(SkillNames.Writing, 1f - TraitTuning.AbsentMindedTraitSimSkillMultiplier);
					actor.SkillManager.AddToSkillGainModifier(SkillNames.Handiness, 1f - TraitTuning.AbsentMindedTraitSimSkillMultiplier);
					break;

				case TraitNames.AgilePet:
					actor.SkillManager.SubtractFromSkillGainModifier(SkillNames.Jumping, (TraitTuning.AgilePetJumpingSkillMultiplier - 1f));
					break;

				case TraitNames.AnimalLover:
					actor.SkillManager.SubtractFromSkillGainModifier(SkillNames.WildlifeFriend, (TraitTuning.kAnimalLoverTraitWildlifeFriendSkillMultiplier - 1f));
					break;

				case TraitNames.Artistic:
					actor.SkillManager.SubtractFromSkillGainModifier(SkillNames.Painting, (TraitTuning.ArtisticTraitSimPaintingSkillMultiplier - 1f));
					actor.SkillManager.SubtractFromSkillGainModifier(SkillNames.Guitar, (TraitTuning.ArtisticTraitSimGuitarSkillMultiplier - 1f));
					actor.SkillManager.SubtractFromSkillGainModifier(SkillNames.Writing, (TraitTuning.ArtisticTraitSimWritingSkillMultiplier - 1f));
					actor.SkillManager.SubtractFromSkillGainModifier(SkillNames.Xylophone, (TraitTuning.ArtisticTraitSimXylophoneSkillMultiplier - 1f));
					break;

				case TraitNames.Athletic:
					actor.SkillManager.SubtractFromSkillGainModifier(SkillNames.Athletic, (TraitTuning.AthleticTraitSimSkillMultiplier - 1f));
					break;

				case TraitNames.AvantGarde:
					actor.SkillManager.SubtractFromSkillGainModifier(SkillNames.StreetArt, TraitTuning.BoostEarningStreetArtSkillWithAvantGardeTrait - 1f);
					break;

				case TraitNames.BroodingTrait:
					actor.SkillManager.SubtractFromSkillGainModifier(SkillNames.Painting, (TraitTuning.BroodingTraitPaintingSkillMultiplier - 1f));
					actor.SkillManager.SubtractFromSkillGainModifier(SkillNames.Cooking, (TraitTuning.BroodingTraitCookingSkillMultiplier - 1f));
					actor.SkillManager.SubtractFromSkillGainModifier(SkillNames.Writing, (TraitTuning.BroodingTraitWritingSkillMultiplier - 1f));
					break;

				case TraitNames.Charismatic:
					actor.SkillManager.SubtractFromSkillGainModifier(SkillNames.Charisma, (TraitTuning.CharismaticTraitSimSkillMultiplier - 1f));
					break;

				case TraitNames.Disciplined:
					actor.SkillManager.SubtractFromSkillGainModifier(SkillNames.MartialArts, (TraitTuning.kDisciplinedTraitsMartialArtsSkillMultiplier - 1f));
					break;

				case TraitNames.Eccentric:
					actor.SkillManager.SubtractFromSkillGainModifier(SkillNames.Inventing, (TraitTuning.EccentricSkillMultiplier - 1f));
					break;

				case TraitNames.Equestrian:
					actor.SkillManager.SubtractFromSkillGainModifier(SkillNames.Riding, (TraitTuning.kEquestrianRidingSkillMultiplier - 1f));
					break;

				case TraitNames.FastPet:
					actor.SkillManager.SubtractFromSkillGainModifier(SkillNames.Racing, (TraitTuning.FastPetRacingSkillMultiplier - 1f));
					break;

				case TraitNames.Genius:
					actor.SkillManager.SubtractFromCategoryGainModifier(SkillCategory.Mental, (TraitTuning.GeniusTraitSimSkillMultiplier - 1f));
					break;

				case TraitNames.GreenThumb:
					actor.SkillManager.SubtractFromSkillGainModifier(SkillNames.Gardening, (TraitTuning.GardeningTraitSimSkillMultiplier - 1f));
					break;

				case TraitNames.Handy:
					actor.SkillManager.SubtractFromSkillGainModifier(SkillNames.Handiness, (TraitTuning.HandyTraitSimHandinessSkillMultiplier - 1f));
					break;

				case TraitNames.HatesJumpingPet:
					actor.SkillManager.AddToSkillGainModifier(SkillNames.Jumping, 1f - TraitTuning.HatesJumpingSkillMultiplier);
					break;

				case TraitNames.HunterPet:
					actor.SkillManager.SubtractFromSkillGainModifier(SkillNames.CatHunting, (TraitTuning.HunterPetTraitCatHuntingSkillMultiplier - 1f));
					actor.SkillManager.SubtractFromSkillGainModifier(SkillNames.DogHunting, (TraitTuning.HunterPetTraitDogHuntingSkillMultiplier - 1f));
					break;

				case TraitNames.LazyHorse:
					actor.SkillManager.AddToSkillGainModifier(SkillNames.Racing, 1f - TraitTuning.LazyPetRacingSkillMultiplier);
					break;

				case TraitNames.LovesTheOutdoors:
					actor.SkillManager.SubtractFromSkillGainModifier(SkillNames.WildlifeFriend, (TraitTuning.LovesOutdoorsTraitWildlifeFriendSkillMultiplier - 1f));
					break;

				case TraitNames.LovesToSwim:
					actor.SkillManager.SubtractFromSkillGainModifier(SkillNames.ScubaDiving, TraitTuning.kLovesToSwimScubaDivingSkillMultiplier - 1f);
					break;

				case TraitNames.LycanthropyHuman:
					actor.SkillManager.SubtractFromSkillGainModifier(SkillNames.Athletic, (TraitTuning.LycanthropyHumanTraitSimSkillMultiplier - 1f));
					break;

				case TraitNames.Perceptive:
					actor.SkillManager.SubtractFromSkillGainModifier(SkillNames.Logic, (TraitTuning.PerceptiveLogicSkillMultiplier - 1f));
					break;

				case TraitNames.PhotographersEye:
					actor.SkillManager.SubtractFromSkillGainModifier(SkillNames.Photography, (TraitTuning.PhotographersEyeSkillMultiplier - 1f));
					break;

				case TraitNames.SavvySculptor:
					actor.SkillManager.SubtractFromSkillGainModifier(SkillNames.Sculpting, (TraitTuning.SavvySculptorSkillMultiplier - 1f));
					break;

				case TraitNames.Virtuoso:
					actor.SkillManager.SubtractFromSkillGainModifier(SkillNames.Guitar, (TraitTuning.VirtuosoTraitSimGuitarSkillMultiplier - 1f));
					actor.SkillManager.SubtractFromSkillGainModifier(SkillNames.Xylophone, (TraitTuning.VirtuosoTraitSimXylophoneSkillMultiplier - 1f));
					break;

				case TraitNames.BotFan:
					actor.SkillManager.SubtractFromSkillGainModifier(SkillNames.BotBuilding, TraitTuning.BoostEarningBotBuildingWithBotFanTrait - 1f);
					break;
			}
		}

		/// <summary>
		/// Copies the trait's increased and reduced social effectiveness from the catalogue
		/// definition into the component. A null component or definition is a no-op.
		/// </summary>
		public void AddEffectiveness(SocialComponent socialComponent, TraitNames guid)
		{
			Trait trait = sDictionary[(ulong)guid];

			if (trait == null || socialComponent == null)
			{
				return;
			}

			if (trait.IncreasedEffectiveness != null)
			{
				foreach (SocialManager.SocialEffectiveness increasedEffectiveness in trait.IncreasedEffectiveness)
				{
					socialComponent.AddIncreasedEffectiveness(increasedEffectiveness);
				}
			}

			if (trait.ReducedEffectiveness != null)
			{
				foreach (SocialManager.SocialEffectiveness reducedEffectiveness in trait.ReducedEffectiveness)
				{
					socialComponent.AddReducedEffectiveness(reducedEffectiveness);
				}
			}
		}

		/// <summary>
		/// Removes what AddEffectiveness added for the same guid, using the same catalogue lists.
		/// </summary>
		public void RemoveEffectiveness(SocialComponent socialComponent, TraitNames guid)
		{
			Trait trait = sDictionary[(ulong)guid];

			if (trait == null || socialComponent == null)
			{
				return;
			}

			if (trait.IncreasedEffectiveness != null)
			{
				foreach (SocialManager.SocialEffectiveness increasedEffectiveness in trait.IncreasedEffectiveness)
				{
					socialComponent.RemoveIncreasedEffectiveness(increasedEffectiveness);
				}
			}

			if (trait.ReducedEffectiveness != null)
			{
				foreach (SocialManager.SocialEffectiveness reducedEffectiveness in trait.ReducedEffectiveness)
				{
					socialComponent.RemoveReducedEffectiveness(reducedEffectiveness);
				}
			}
		}

		public void UpdateEffectiveness(Sim actor)
		{
			UpdateEffectiveness(actor.SocialComponent);
		}

		/// <summary>
		/// Only adds effectiveness for every held trait and removes nothing first.
		/// </summary>
		public void UpdateEffectiveness(SocialComponent socialComponent)
		{
			foreach (Trait trait in this.List)
			{
				AddEffectiveness(socialComponent, trait.Guid);
			}
		}

		/// <summary>
		/// Undoes effects, effectiveness and idles for every held trait and empties the reward
		/// list, but leaves the traits in mValues.
		/// </summary>
		public void ClearTraitData(Sims3.Gameplay.Actors.Sim actor)
		{
			foreach (Trait current in List)
			{
				RemoveTraitEffects(actor.SimDescription, current.Guid);
				RemoveEffectiveness(actor.SocialComponent, current.Guid);
				mRewardTraits.Remove(current);
				actor.IdleManager.NotifyTraitRemoved(current);
			}
		}

		/// <summary>
		/// Makes sure each held trait's commodity motive exists on the Sim.
		/// </summary>
		public void AddDesires(Sim s)
		{
			foreach (Trait trait in List)
			{
				AddDesireIfNecessary(s, trait);
			}
		}

		/// <summary>
		/// Calls CreateMotive without checking HasMotive first, unlike AddElement.
		/// </summary>
		private void AddDesireIfNecessary(Sim s, Trait newTrait)
		{
			if (newTrait.Commodity != CommodityKind.None)
			{
				s.Autonomy.Motives.CreateMotive(s, s.Autonomy.InteractionScorer, newTrait.Commodity);
			}
		}

		/// <summary>
		/// No-op when nothing is recorded. Otherwise it removes the held trait and clears the
		/// record so that IsAcademicTrait no longer matches it.
		/// </summary>
		public void RemoveUniversityGraduateTrait()
		{
			if (mUniversityGraduateTraitGuid != TraitNames.Unknown)
			{
				RemoveElement(mUniversityGraduateTraitGuid);
				mUniversityGraduateTraitGuid = TraitNames.Unknown;
			}
		}

		public void RemoveSocialGroupTrait()
		{
			if (mSocialGroupTraitGuid != TraitNames.Unknown)
			{
				RemoveElement(mSocialGroupTraitGuid);
				mSocialGroupTraitGuid = TraitNames.Unknown;
			}
		}

		/// <summary>
		/// The held instance is used when present, otherwise a dictionary clone. A reward
		/// trait adds its Score to lifetime happiness when removed. An unknown guid with a live Sim
		/// throws on trait.Guid.
		/// </summary>
		public int Count
		{
			// Counts all held traits, hidden and visible.
			get { return mValues.Count; }
		}

		public void RemoveAllElements()
		{
			// Iterates a snapshot of the keys because RemoveElement changes mValues.
			foreach (ulong guid in new List<ulong>(mValues.Keys))
			{
				RemoveElement(guid);
			}
		}

		public void ClearElements()
		{
			RemoveAllElements();
		}

		public override void RemoveElement(ulong guid)
		{
			Trait trait;
			// A guid that is not held falls back to a fresh catalogue clone for the listener and
			// reward steps.
			if (!mValues.TryGetValue(guid, out trait))
			{
				trait = GetTraitFromDictionary((TraitNames)guid);
			}
			
			if (trait != null && trait.TraitListener != null)
			{
				trait.TraitListener.Remove();
			}

			if (trait != null && trait.IsReward)
			{
				mRewardTraits.Remove(trait);
				// Removing a reward trait adds its Score to the description's lifetime happiness.
				mSimDescription.IncrementLifetimeHappiness(trait.Score);
			}

			Sim s = Actor;
			if (s != null)
			{
				s.UpdateSacsParametersForTraitOrBuff(typeof(TraitNames), guid, YesOrNo.no);
				s.SocialComponent.UpdateTraits();

				// The Future gain bonus is taken away only if the EmbracingTheFuture buff is not
				// active, which pairs with the conditional add in AddElement.
				if (trait.Guid == TraitNames.FutureSim && !Actor.BuffManager.HasElement(BuffNames.EmbracingTheFuture))
				{
					Actor.SkillManager.SubtractFromSkillGainModifier(SkillNames.Future, BuffEmbracingTheFuture.kEmbracingFutureSkillMultiplier - 1f);
				}

				if (trait.Guid == TraitNames.FutureSimLHR)
				{
					Actor.TraitManager.RemoveElement(TraitNames.FutureSim);
				}
			}

			// The base removal comes after the Sim-side updates, which read the trait data.
			base.RemoveElement(guid);

			// Skipped during character import, like the matching steps on the add path.
			if (!CharacterImportOnGameLoad.InProgress)
			{
				AddDesireAlarm();
				MetaAutonomyManager.UpdatePreferredVenuesForSim(s);
			}
		}

		/// <summary>
		/// Returns a clone of the catalogue entry, so callers may change it freely, or null for an
		/// unknown guid.
		/// </summary>
		public static Trait GetTraitFromDictionary(TraitNames guid)
		{
			Trait trait;
			sDictionary.TryGetValue((ulong)guid, out trait);
			if (trait != null)
			{
				trait = trait.Clone();
			}
			return trait;
		}

		public static bool IsTraitVisible(TraitNames name)
		{
			Trait trait = GetTraitFromDictionary(name);
			if (trait != null)
			{
				return trait.IsVisible;
			}

			return false;
		}

		/// <summary>
		/// Matches either recorded academic guid. Because an empty slot holds Unknown, passing
		/// Unknown returns true while either slot is empty.
		/// </summary>
		public bool IsAcademicTrait(TraitNames name)
		{
			if (mUniversityGraduateTraitGuid == name || mSocialGroupTraitGuid == name)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Only a candidate with AdditionalSetNumbers can conflict. It reports the first held trait
		/// for which DoTraitsConflict(held, candidate) is true, and conflictingTrait stays null
		/// otherwise.
		/// </summary>
		public bool IsConflictingTrait(TraitNames traitName, out Trait conflictingTrait)
		{
			Trait trait = GetTraitFromDictionary(traitName);
			conflictingTrait = null;
			if (trait != null && trait.AdditionalSetNumbers != null)
			{
				foreach (Trait curTrait in List)
				{
					if (TraitManager.DoTraitsConflict(curTrait.Guid, trait.Guid))
					{
						conflictingTrait = curTrait;
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// True when any of t1's AdditionalSetNumbers is a set that t2 belongs to. Only t1's list
		/// is read, so swapping the arguments can change the answer; for example, t1 with {4}
		/// conflicts with a t2 in set 4.
		/// </summary>
		public static bool DoTraitsConflict(TraitNames t1, TraitNames t2)
		{
			Trait tr1 = GetTraitFromDictionary(t1);
			Trait tr2 = GetTraitFromDictionary(t2);
			if (tr1 != null && tr2 != null && tr1.AdditionalSetNumbers != null)
			{
				foreach (int setNum in tr1.AdditionalSetNumbers)
				{
					if (tr2.IsSet(setNum))
						return true;
				}
			}
			return false;
		}

		public List<Trait> GetDictionaryConflictingTraits(TraitNames traitName)
		{
			Trait traitToCompare = GetTraitFromDictionary(traitName);
			return GetDictionaryConflictingTraits(traitToCompare);
		}

		/// <summary>
		/// Searches the whole catalogue for traits that conflict with the given one and belong to
		/// installed content. Traits without AdditionalSetNumbers give an empty list.
		/// </summary>
		public List<Trait> GetDictionaryConflictingTraits(Trait trait)
		{
			List<Trait> conflictingTraits = new List<Trait>();
			if (trait != null && trait.AdditionalSetNumbers != null)
			{
				foreach (Trait curTrait in TraitManager.sDictionary.Values)
				{
					if (TraitManager.DoTraitsConflict(curTrait.Guid, trait.Guid) 
						&& curTrait != trait 
						&& GameUtils.IsInstalled(curTrait.ProductVersion))
					{
						conflictingTraits.Add(curTrait);
					}
				}
			}
			return conflictingTraits;
		}

		public List<Trait> GetConflictingTraitsWithCurrentTraits(TraitNames traitName)
		{
			Trait traitToCompare = GetTraitFromDictionary(traitName);
			return GetConflictingTraitsWithCurrentTraits(traitToCompare);
		}

		/// <summary>
		/// Same test as the catalogue search, restricted to traits this sim holds.
		/// </summary>
		public List<Trait> GetConflictingTraitsWithCurrentTraits(Trait trait)
		{
			List<Trait> conflictingTraits = new List<Trait>();
			if (trait != null && trait.AdditionalSetNumbers != null)
			{
				foreach (Trait curTrait in this.List)
				{
					if (TraitManager.DoTraitsConflict(curTrait.Guid, trait.Guid) && curTrait != trait)
						conflictingTraits.Add(curTrait);
				}
			}
			return conflictingTraits;
		}

		/// <summary>
		/// Returns the catalogue icon, or an empty string for an unknown guid.
		/// </summary>
		public static string GetIcon(TraitNames t)
		{
			Trait trait;
			if (sDictionary.TryGetValue((ulong)t, out trait))
			{
				return trait.ThumbnailIcon;
			}

			return String.Empty;
		}

		public static ResourceKey GetIconKey(TraitNames t)
		{
			Trait trait;
			if (sDictionary.TryGetValue((ulong)t, out trait))
			{
				return trait.IconKey;
			}

			return ResourceKey.kInvalidResourceKey;
		}

		/// <summary>
		/// Maps each commodity to a trait and returns the dislike icon of the first held trait that
		/// conflicts with it and is not in restrictedTraits.
		/// </summary>
		public ResourceKey GetAntiTraitIcon(List<CommodityKind> c, List<TraitNames> restrictedTraits)
		{
			foreach (CommodityKind com in c)
			{
				TraitNames traitName = Trait.GetTraitFromCommodity(com);
				Trait trait;
				if (IsConflictingTrait(traitName, out trait) && !restrictedTraits.Contains(trait.Guid))
				{
					return trait.DislikePieMenuKey;
				}
			}

			return ResourceKey.kInvalidResourceKey;
		}

		/// <summary>
		/// Returns the pie-menu icon of the first held trait that drives the commodity, or an
		/// invalid key.
		/// </summary>
		public ResourceKey GetTraitIcon(CommodityKind c)
		{
			foreach (Trait trait in List)
			{
				if (trait.Commodity == c)
				{
					return trait.PieMenuKey;
				}
			}

			return ResourceKey.kInvalidResourceKey;
		}

		public ResourceKey GetDislikeTraitIcon(CommodityKind c)
		{
			foreach (Trait trait in List)
			{
				if (trait.Commodity == c)
				{
					return trait.DislikePieMenuKey;
				}
			}

			return ResourceKey.kInvalidResourceKey;
		}

		/// <summary>
		/// Returns the live list itself, so changes made by a caller change this manager's state.
		/// </summary>
		public List<CommodityTypes> GetAutonomousDesiredCommodities()
		{
			return mAutonomousCommodities;
		}

		public bool IsAvoidedCommodity(CommodityTypes commodity)
		{
			return mAvoidedCommodities.Contains(commodity);
		}

		public void SetSimDescription(CAS.SimDescription simDescription)
		{
			mSimDescription = simDescription;
		}

		/// <summary>
		/// Writes only the book club flag and the academic slot state, not the trait list itself.
		/// </summary>
		public bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			writer.WriteBool(kInBookClub, InBookClub);
			writer.WriteBool(kUniversityTraitEnabled, mUniversityGraduateTraitEnabled);
			writer.WriteUint64(kUniversityTrait, (ulong)mUniversityGraduateTraitGuid);
			writer.WriteBool(kSocialGroupTraitEnabled, mSocialGroupTraitEnabled);
			writer.WriteUint64(kSocialGroupTrait, (ulong)mSocialGroupTraitGuid);
			return true;
		}

		/// <summary>
		/// Missing keys read as false or 0, so the academic guids become whatever 0 casts to.
		/// </summary>
		public bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			reader.ReadBool(kInBookClub, out InBookClub, false);
			reader.ReadBool(kUniversityTraitEnabled, out mUniversityGraduateTraitEnabled, false);
			ulong guid;
			reader.ReadUint64(kUniversityTrait, out guid, 0UL);
			mUniversityGraduateTraitGuid = (TraitNames)guid;
			reader.ReadBool(kSocialGroupTraitEnabled, out mSocialGroupTraitEnabled, false);
			reader.ReadUint64(kSocialGroupTrait, out guid, 0UL);
			mSocialGroupTraitGuid = (TraitNames)guid;
			return true;
		}

		public bool CanAddTrait(ulong traitGuid)
		{
			Trait newTrait = GetTraitFromDictionary((TraitNames)traitGuid);

			return CanAddTrait(newTrait, true);
		}

		/// <summary>
		/// Checks the candidate is installed and not held. Any held trait in one of the candidate's
		/// AdditionalSetNumbers blocks it; this reads the candidate's list, the opposite direction
		/// from IsConflictingTrait. The limit is tested only when asked, and a null candidate gives
		/// false.
		/// </summary>
		public bool CanAddTrait(Trait newTrait, bool shouldTestTraitsMaxed)
		{
			if (newTrait != null)
			{
				if (!GameUtils.IsInstalled(newTrait.ProductVersion))
				{
					return false;
				}

				if (newTrait.AdditionalSetNumbers != null)
				{
					foreach (int num in newTrait.AdditionalSetNumbers)
					{
						foreach (Trait trait in this.List)
						{
							if (trait.IsSet(num))
							{
								return false;
							}
						}
					}
				}

				if (this.HasElement(newTrait.Guid))
				{
					return false;
				}

				if (shouldTestTraitsMaxed && this.TraitsMaxed() && (newTrait.AgeSpeciesAvailabiltiyFlag != 0L) && !newTrait.IsReward)
				{
					return false;
				}

				return true;
			}
			return false;
		}

		/// <summary>
		/// Draws with replacement until CanAddTrait accepts a guid. It gives up and returns null
		/// after more than 100 draws.
		/// </summary>
		public ITraitEntryInfo SelectRandomAvailableTrait(List<ITraitEntryInfo> availableTraits)
		{
			int infLoopCount = 0;
			ITraitEntryInfo result = null;
			do
			{
				result = RandomUtil.GetRandomObjectFromList(availableTraits);
				infLoopCount++;
				if (infLoopCount > 100)
				{
					result = null;
					break;
				}
			} while (!CanAddTrait(result.TraitGuid));
			return result;
		}

		/// <summary>
		/// Writes one Trait element per held trait, holding the guid's enum name.
		/// </summary>
		public void DnPExport(CustomXmlWriter writer)
		{
			writer.WriteStartElement("Traits");

			foreach (Trait trait in List)
			{
				writer.WriteElementString("Trait", trait.Guid.ToString());
			}

			writer.WriteEndElement();
		}

		/// <summary>
		/// Falls back to LifetimeRewardCategories.Count when the text does not parse.
		/// </summary>
		private static LifetimeRewardCategories GetLifeTimeRewardCategory(string inString)
		{
			LifetimeRewardCategories result;
			ParserFunctions.TryParseEnum(inString, out result, LifetimeRewardCategories.Count);
			return result;
		}

		public bool HasTraitBeenTrained(TraitNames guid)
		{
			return Lazy.Contains(mTrainedTraits, guid);
		}

		/// <summary>
		/// Records which of the kept occult traits are held, removes everything, then adds those
		/// back as hidden. The re-add goes through AddElement, so listeners and alarms are rebuilt.
		/// </summary>
		public void RemoveAllNonOccultTraitsForCAS()
		{
			List<TraitNames> traitsToKeep = new List<TraitNames>();
			foreach (TraitNames name in kOccultTraitsToKeepWhenClearIdentity)
			{
				if (HasElement(name))
				{
					traitsToKeep.Add(name); 
				}
			}

			RemoveAllElements();

			foreach (TraitNames name in traitsToKeep)
			{
				AddElement(name, true);
			}
		}

		/// <summary>
		/// Works on a snapshot because each swap changes mValues. AddElement can refuse the chosen
		/// conflicting trait, for example when it conflicts with another held trait, and the
		/// original is then simply gone.
		/// </summary>
		internal void MakeOpposite()
		{
			// Replaces each trait that has conflicting traits with a random one of them.
			Dictionary<ulong, Trait> tmpDict = new Dictionary<ulong, Trait>(this.mValues);
			foreach (Trait curTr in tmpDict.Values)
			{
				Trait newTrait = null;
				List<Trait> conflictingTraits = GetDictionaryConflictingTraits(curTr.Guid);
				if (conflictingTraits.Count > 0)
				{
					newTrait = conflictingTraits[RandomUtil.GetInt(conflictingTraits.Count - 1)];
					RemoveElement(curTr.Guid);
					AddElement(newTrait.Guid);
				}
			}
		}

		/// <summary>
		/// Validates the new trait first. With no conflicts, it frees a slot by removing a random
		/// visible trait when at the limit. With exactly one conflict, it swaps that trait out.
		/// With two or more conflicts it changes nothing and returns false.
		/// </summary>
		public bool AddReplaceTraitDuringGameplay(TraitNames newTraitName)
		{
			bool result = false;

			Trait newTrait = GetTraitFromDictionary(newTraitName);

			if (newTrait == null)
			{
				return false;
			}

			if (mSimDescription == null)
			{
				return false;
			}

			if (GameUtils.IsInstalled(newTrait.ProductVersion) == false)
			{
				return false;
			}

			if (HasElement(newTraitName))
			{
				return false;
			}

			if (!newTrait.TraitValidForAgeSpecies(mSimDescription.GetCASAGSAvailabilityFlags()))
			{
				return false;
			}

			if (!newTrait.TraitValidForSimOccultType(mSimDescription))
			{
				return false;
			}

			List<Trait> conflictingTraits = GetConflictingTraitsWithCurrentTraits(newTraitName);
			if (conflictingTraits.Count == 0)
			{
				if (TraitsMaxed())
				{
					Trait removeTrait = this.GetRandomVisibleElement();
					if (removeTrait != null)
					{
						mSimDescription.RemoveTrait(removeTrait);
					}
				}

				mSimDescription.AddTrait(newTrait);
				result = true;
			}
			else if (conflictingTraits.Count == 1)
			{
				mSimDescription.RemoveTrait(conflictingTraits[0]);
				mSimDescription.AddTrait(newTrait);
				result = true;
			}

			return result;
		}

		public bool RandomizeTraitsDuringGameplay(int numberToRandomize)
		{
			bool result = false;

			List<Trait> traitList = new List<Trait>();

			traitList.AddRange(sDictionary.Values);

			// With no description, NumTraitsForAge gives the adult limit, but the steps below
			// still read mSimDescription.
			int maxFallaciesAllowed = NumTraitsForAge();
			int visibleTraits = CountVisibleTraits();

			// Never randomize more traits than the sim can have
			if (numberToRandomize > maxFallaciesAllowed)
			{
				numberToRandomize = maxFallaciesAllowed;
			}

			// Remove as many visible traits as will be randomized
			int removeCount = 0;
			if (numberToRandomize > visibleTraits)
			{
				removeCount = visibleTraits;
			}
			else
			{
				removeCount = numberToRandomize;
			}

			// Each pass removes one random visible trait through the description, so
			// description-side effects run too.
			while (removeCount > 0)
			{
				Trait removeTrait = this.GetRandomVisibleElement();
				if (removeTrait != null)
				{
					mSimDescription.RemoveTrait(removeTrait);
				}
				removeCount--;
			}

			CASAGSAvailabilityFlags ageGenderFlags = Sims3.SimIFace.CAS.CASUtils.CASAGSAvailabilityFlagsFromCASAgeGenderFlags(
				mSimDescription.Age | mSimDescription.Species);

			// The draw loop works like AddRandomTrait, but every addition goes through the
			// description.
			while ((numberToRandomize > 0) && !TraitsMaxed() && (traitList.Count > 0))
			{
				Trait trait = RandomUtil.GetRandomObjectFromList(traitList);
				traitList.Remove(trait);

				if (trait.IsVisible
					&& (trait.TraitGuid != 0)
					&& trait.TraitValidForAgeSpecies(ageGenderFlags)
					&& trait.TraitValidForSimOccultType(mSimDescription)
					&& mSimDescription.AddTrait(trait)
					)
				{
					result = true;
					numberToRandomize--;
				}
			}

			// If  we did result in new traits, recreate our autonomy motives
			if (result && Actor != null)
			{
				Actor.Autonomy.RecreateAllMotives();
				Actor.SocialComponent.UpdateTopicsForTraits();
			}

			return result;
		}

		/// <summary>
		/// Swaps held traits for random conflicting ones through the description, putting the
		/// original back whenever the new one is refused. It returns the number of successful swaps
		/// and stops once that reaches numberToChange. A value of 0 or less still allows one swap,
		/// because the check runs after the first success.
		/// </summary>
		public int MakeOppositeDuringGameplay(int numberToChange)
		{
			int numChanged = 0;
			bool result = false;

			// Replaces each trait that has conflicting traits with a random one of them,
			// up to the given number of changes.
			Dictionary<ulong, Trait> tmpDict = new Dictionary<ulong, Trait>(mValues);
			foreach (Trait curTrait in tmpDict.Values)
			{
				Trait newTrait = null;
				List<Trait> conflictingTraits = GetDictionaryConflictingTraits(curTrait.Guid);
				if (conflictingTraits.Count > 0)
				{
					newTrait = conflictingTraits[RandomUtil.GetInt(conflictingTraits.Count - 1)];
					mSimDescription.RemoveTrait(curTrait);
					// Set on any removal, so motives are rebuilt even when every swap was rolled
					// back.
					result = true;
					if (mSimDescription.AddTrait(newTrait, false, false))
					{
						numChanged++;
						if (numChanged >= numberToChange)
						{
							break;
						}
					}
					else
					{
						mSimDescription.AddTrait(curTrait);
					}
				}
			}

			// If  we did result in new traits, recreate our autonomy motives
			if (result && Actor != null)
			{
				Actor.Autonomy.RecreateAllMotives();
				Actor.SocialComponent.UpdateTopicsForTraits();
			}

			return numChanged;
		}

		/// <summary>
		/// Solo interaction that plays a trait idle chosen for the Sim's age and species. It
		/// returns false without entering when TraitIdle is Unknown.
		/// </summary>
		public class PlayTraitIdle : Interaction<Sim, Sim>
		{
			public static readonly ISoloInteractionDefinition Singleton = new Definition();
			public TraitNames TraitIdle;

			protected override bool Run()
			{
				if (TraitIdle == TraitNames.Unknown)
				{
					return false;
				}
				// Entry, commodity updates and exit wrap the animation, even when no idle name is
				// found.
				StandardEntry();
				BeginCommodityUpdates();
				bool flag;
				ProductVersion productVersion;
				string text = IdleManager.ChooseTraitIdle(TraitIdle, base.Actor.SimDescription.Age, base.Actor.SimDescription.Species, out flag, out productVersion);
				if (!string.IsNullOrEmpty(text))
				{
					// The flag from ChooseTraitIdle selects between the state-machine path (Enter,
					// Loop, Animate) and a single solo animation.
					if (flag)
					{
						EnterStateMachine(text, "Enter", "x");
						AnimateSim("Loop");
						AnimateSim("Animate");
					}
					else
					{
						base.Actor.PlaySoloAnimation(text, productVersion);
					}
				}
				EndCommodityUpdates(true);
				StandardExit();
				return true;
			}
			/// <summary>
			/// Always passes its test; the menu name comes from a localization key.
			/// </summary>
			[DoesntRequireTuning]
			private sealed class Definition : SoloSimInteractionDefinition<PlayTraitIdle>
			{
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
				{
					return Localization.LocalizeString("Gameplay/TraitManager:PlayTraitIdle", new object[0]);
				}
			}
		}

		/// <summary>
		/// Signature for OnRewardTraitsChanged; subscribers receive no arguments and must read
		/// RewardTraits themselves.
		/// </summary>
		public delegate void RewardTraitsChangedDelegate();
	}
}

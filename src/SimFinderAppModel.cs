/*
 * Backs a phone app that gathers gender, age, zodiac sign and trait criteria from combo boxes and
 * brings a matching Sim to the searcher. The Populate methods fill each box with an untagged
 * "SurpriseMe" entry at index 0 followed by tagged choices, and the methods ending in ForFinder
 * store the selected tag in a field, turning index 0 into a random choice for gender, age and
 * sign. FindASim looks for a matching stranger among lot actors, creates a townie from the same
 * fields if none qualifies, and queues a visit on the result. Criteria live on the singleton and
 * persist between searches.
 */
using System;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Passport;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using System.Collections.Generic;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Socializing;

namespace Sims3.Gameplay
{
	public class SimFinderAppModel : SmartPhoneBaseModel, ISimFinderAppModel
	{
		const string sLocalizationKey = "UI/Caption/SimFinderApp";
		static ISimFinderAppModel sSingleton;
		/// <summary>
		/// Starts at Zodiac.COUNT, a value no entry of the sign combo box carries, and keeps it
		/// until ChangeAstrologicalSignForFinder reads a tagged entry; FindableSims and
		/// CreateTownieForVisit both use it as it stands.
		/// </summary>
		Zodiac mSearchForAstrology = Zodiac.COUNT;
		/// <summary>
		/// Trait guids that a found Sim must all have; it grows with each ChangeTraitsForFinder
		/// call and with the filler traits CreateTownieForVisit adds, and only
		/// ClearSearchFortraitList empties it.
		/// </summary>
		List<TraitNames> mSearchForTraits = new List<TraitNames>();
		List<Trait> mAllPossibleTraitList;
		/// <summary>
		/// Sorted subset whose order fixes the trait combo box layout: box entry i + 1 is
		/// mVisibleTraits[i], which ChangeGendersOfTraits, ChangeTraitsForFinder and FindNextTrait
		/// all depend on.
		/// </summary>
		List<Trait> mVisibleTraits;
		/// <summary>
		/// Seeded by a coin flip in the constructor, so "SurpriseMe" for gender resolves to this
		/// value; it also selects the gendered forms of labels.
		/// </summary>
		bool mSearchForFemale;
		/// <summary>
		/// Left at the enum's zero value until ChangeAgesForFinder stores a tag, and compared by
		/// exact equality in FindableSims.
		/// </summary>
		CASAgeGenderFlags mSearchForAge;

		/// <summary>
		/// Prefixes the app key, so "SurpriseMe" is looked up as
		/// "UI/Caption/SimFinderApp:SurpriseMe"; any parameters pass through to the localization
		/// model.
		/// </summary>
		protected static string LocalizeString(string name, params object[] parameters)
		{
			return Responder.Instance.LocalizationModel.LocalizeString(sLocalizationKey + ":" + name, parameters);
		}

		/// <summary>
		/// Creates the model on first read and returns the same object afterwards, which is why
		/// search criteria carry over from one use of the app to the next.
		/// </summary>
		public static ISimFinderAppModel Instance
		{
			get
			{
				if (sSingleton == null)
				{
					sSingleton = new SimFinderAppModel();
				}
				return sSingleton;
			}
		}

		/// <summary>
		/// The gender flag is set before sorting because GetLocalizedString, the sort key, reads
		/// it; the alphabetical order therefore follows the gender drawn here and is not redone
		/// when the gender changes later.
		/// </summary>
		public SimFinderAppModel()
		{
			mAllPossibleTraitList = new List<Trait>(TraitManager.GetDictionaryTraits);
			mVisibleTraits = new List<Trait>();
			mSearchForFemale = RandomUtil.CoinFlip();

			foreach (Trait trait in mAllPossibleTraitList)
			{
				// Keeps traits that are visible and whose availability flag has at least one of
				// its seven lowest bits set, which is what the 0x7F mask tests.
				if (trait.IsVisible && ((long)trait.AgeSpeciesAvailabiltiyFlag & 0x7F) != 0)
				{
					mVisibleTraits.Add(trait);
				}
			}
			// Alphabeticalize the traits list.
			UIUtils.SortListAlphabetically<Trait>(ref mVisibleTraits, GetLocalizedString);
		}

		/// <summary>
		/// The tags false and true on entries 1 and 2 are what ChangeGenderForFinder casts to bool,
		/// and its "SurpriseMe" branch relies on Male sitting at 1 and Female at 2.
		/// </summary>
		public void PopulateGenderComboBox(ref ComboBox genderTypes)
		{
			genderTypes.ValueList.Clear();
			genderTypes.ValueList.Add(LocalizeString("SurpriseMe"));
			genderTypes.ValueList.Add(Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/CAS/Basics:Male"), false);
			genderTypes.ValueList.Add(Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/CAS/Basics:Female"), true);
		}

		/// <summary>
		/// Each age entry is tagged with a single CASAgeGenderFlags value, which
		/// ChangeAgesForFinder stores and FindableSims compares for equality.
		/// </summary>
		public void PopulateAgeComboBox(ref ComboBox ageTypes)
		{
			ageTypes.ValueList.Clear();
			ageTypes.ValueList.Add(LocalizeString("SurpriseMe"));
			ageTypes.ValueList.Add(Responder.Instance.LocalizationModel.LocalizeString("UI/Feedback/CAS:YoungAdult"), CASAgeGenderFlags.YoungAdult);
			ageTypes.ValueList.Add(Responder.Instance.LocalizationModel.LocalizeString("UI/Feedback/CAS:Adult"), CASAgeGenderFlags.Adult);
			ageTypes.ValueList.Add(Responder.Instance.LocalizationModel.LocalizeString("UI/Feedback/CAS:Elder"), CASAgeGenderFlags.Elder);
		}

		/// <summary>
		/// Overwrites only the labels at indexes 1 to 3 with forms for the current gender and
		/// leaves tags alone, so PopulateAgeComboBox must have run first to create those entries.
		/// </summary>
		public void ChangeGendersOfAges(ref ComboBox ageTypes)
		{
			ageTypes.ValueList[1] = Responder.Instance.LocalizationModel.LocalizeString(mSearchForFemale, "UI/Feedback/CAS:YoungAdult");
			ageTypes.ValueList[2] = Responder.Instance.LocalizationModel.LocalizeString(mSearchForFemale, "UI/Feedback/CAS:Adult");
			ageTypes.ValueList[3] = Responder.Instance.LocalizationModel.LocalizeString(mSearchForFemale, "UI/Feedback/CAS:Elder");
		}

		public void PopulateSignComboBox(ref ComboBox astrologyTypes)
		{
			astrologyTypes.ValueList.Clear();
			astrologyTypes.ValueList.Add(LocalizeString("SurpriseMe"));
			// Each label key is built from the enum name, for example
			// "Ui/Caption/HUD/KnownInfoDialog:Aries", and the entry is tagged with the sign
			// itself.
			astrologyTypes.ValueList.Add(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD/KnownInfoDialog:" + Zodiac.Aries.ToString()), Zodiac.Aries);
			astrologyTypes.ValueList.Add(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD/KnownInfoDialog:" + Zodiac.Taurus.ToString()), Zodiac.Taurus);
			astrologyTypes.ValueList.Add(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD/KnownInfoDialog:" + Zodiac.Gemini.ToString()), Zodiac.Gemini);
			astrologyTypes.ValueList.Add(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD/KnownInfoDialog:" + Zodiac.Cancer.ToString()), Zodiac.Cancer);
			astrologyTypes.ValueList.Add(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD/KnownInfoDialog:" + Zodiac.Leo.ToString()), Zodiac.Leo);
			astrologyTypes.ValueList.Add(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD/KnownInfoDialog:" + Zodiac.Virgo.ToString()), Zodiac.Virgo);
			astrologyTypes.ValueList.Add(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD/KnownInfoDialog:" + Zodiac.Libra.ToString()), Zodiac.Libra);
			astrologyTypes.ValueList.Add(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD/KnownInfoDialog:" + Zodiac.Scorpio.ToString()), Zodiac.Scorpio);
			astrologyTypes.ValueList.Add(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD/KnownInfoDialog:" + Zodiac.Sagittarius.ToString()), Zodiac.Sagittarius);
			astrologyTypes.ValueList.Add(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD/KnownInfoDialog:" + Zodiac.Capricorn.ToString()), Zodiac.Capricorn);
			astrologyTypes.ValueList.Add(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD/KnownInfoDialog:" + Zodiac.Aquarius.ToString()), Zodiac.Aquarius);
			astrologyTypes.ValueList.Add(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD/KnownInfoDialog:" + Zodiac.Pisces.ToString()), Zodiac.Pisces);
		}

		/// <summary>
		/// Entries are tagged with trait guids in mVisibleTraits order after the untagged entry 0.
		/// </summary>
		public void PopulateTraitComboBox(ref ComboBox traitTypes)
		{
			traitTypes.ValueList.Clear();
			traitTypes.ValueList.Add(LocalizeString("SurpriseMe"));

			foreach (Trait trait in mVisibleTraits)
			{
				traitTypes.ValueList.Add(trait.TraitName(mSearchForFemale), trait.Guid);
			}
		}

		public void ChangeGendersOfTraits(ref ComboBox traitTypes)
		{
			for (int i = 0; i < mVisibleTraits.Count; i++)
			{
				// The + 1 skips the "SurpriseMe" entry; only labels change, so indexes and tags
				// still line up with mVisibleTraits.
				traitTypes.ValueList[i + 1] = mVisibleTraits[i].TraitName(mSearchForFemale); 
			}
		}

		/// <summary>
		/// Index 0 does not change mSearchForFemale: it moves the selection to the entry matching
		/// the flag already held, true to 2 (Female) and false to 1 (Male), and returns before
		/// reading any tag.
		/// </summary>
		public void ChangeGenderForFinder(ref ComboBox genderTypes)
		{
			if (genderTypes.CurrentSelection == 0)
			{
				// Choosing random value.
				genderTypes.CurrentSelection = (uint)(mSearchForFemale ? 2 : 1);
				return;
			}

			if (genderTypes.EntryTags[(int)genderTypes.CurrentSelection] != null)
			{
				mSearchForFemale = (bool)genderTypes.EntryTags[(int)genderTypes.CurrentSelection];
			}
		}

		/// <summary>
		/// For "SurpriseMe" it draws an index between 1 and Count - 1, so index 0 is never kept,
		/// then falls through and stores the tag of that new selection.
		/// </summary>
		public void ChangeAgesForFinder(ref ComboBox agesTypes)
		{
			if (agesTypes.CurrentSelection == 0)
			{
				// Choosing random value.
				agesTypes.CurrentSelection = (uint)RandomUtil.GetInt(1, agesTypes.ValueList.Count - 1);
			}

			if (agesTypes.EntryTags[(int)agesTypes.CurrentSelection] != null)
			{
				mSearchForAge = (CASAgeGenderFlags)agesTypes.EntryTags[(int)agesTypes.CurrentSelection];
			}
		}

		/// <summary>
		/// Works like ChangeAgesForFinder: "SurpriseMe" becomes a random sign entry, whose tag then
		/// overwrites mSearchForAstrology.
		/// </summary>
		public void ChangeAstrologicalSignForFinder(ref ComboBox astrologyTypes)
		{
			if (astrologyTypes.CurrentSelection == 0)
			{
				// Choosing random value.
				astrologyTypes.CurrentSelection = (uint)RandomUtil.GetInt(1, astrologyTypes.ValueList.Count - 1);
			}

			if (astrologyTypes.EntryTags[(int)astrologyTypes.CurrentSelection] != null)
			{
				mSearchForAstrology = (Zodiac)astrologyTypes.EntryTags[(int)astrologyTypes.CurrentSelection];
			}
		}

		/// <summary>
		/// Each call past index 0 appends one guid; picking a trait already listed instead appends
		/// the next visible trait not yet chosen, searched from that trait's position.
		/// </summary>
		public void ChangeTraitsForFinder(ref ComboBox traitTypes)
		{
			if (traitTypes.CurrentSelection == 0)
			{
				// Don't add anything.
				return;
			}
			if (traitTypes.EntryTags[(int)traitTypes.CurrentSelection] != null)
			{
				// CurrentSelection - 1 below converts the box index back to an mVisibleTraits
				// index; for example selection 5 starts the search after mVisibleTraits[4].
				TraitNames trait = (TraitNames)traitTypes.EntryTags[(int)traitTypes.CurrentSelection];

				// If we don't have this trait then add it.
				if (!mSearchForTraits.Contains(trait))
				{
					mSearchForTraits.Add(trait);
				}
				else
				{
					// Add the "closest" trait if we already have this trait.
					mSearchForTraits.Add(FindNextTrait(traitTypes.CurrentSelection - 1));
				}
			}
		}

		public void ClearSearchFortraitList()
		{
			mSearchForTraits.Clear();
		}

		/// <summary>
		/// Scans forward from fromIndex + 1, wrapping, and returns the first visible trait not
		/// already in mSearchForTraits; fromIndex must index mVisibleTraits. If a full lap finds
		/// none, the loop stops on reaching fromIndex and returns mVisibleTraits[fromIndex]
		/// although it is already listed. Example: with three traits and fromIndex 2, it checks 0,
		/// then 1, then 2.
		/// </summary>
		public TraitNames FindNextTrait(uint fromIndex)
		{
			bool found = false;
			uint index = fromIndex;
			TraitNames traitName = TraitNames.Unknown;
			while (!found)
			{
				index++;
				// Wraps at Count and restarts at 0, so every visible trait can be returned after
				// a step.
				if (index >= mVisibleTraits.Count)
				{
					index = 0;
				}

				traitName = mVisibleTraits[(int)index].Guid;
				if (!mSearchForTraits.Contains(traitName))
				{
					found = true;
				}

				// Came back around and no one found so ignore and move on.
				if (index == fromIndex)
				{
					found = true;
				}

			}
			return traitName;
		}

		/// <summary>
		/// Returns without effect when the guid does not resolve to a Sim; both visit branches
		/// below target simFinder.LotCurrent and differ only in interaction type.
		/// </summary>
		public void FindASim(ObjectGuid simGuid)
		{
			Sim simFinder = GameObject.GetObject<Sim>(simGuid);
			if (simFinder == null)
			{
				return;
			}
			Sim foundSim = null;

			// First find sims in the sim pool.
			List<Sim> findableSims = FindableSims(simFinder);

			if (findableSims.Count > 0)
			{
				foundSim = RandomUtil.GetRandomObjectFromList(findableSims);
			}

			// If we haven't found a sim then simply create a townie.
			if (foundSim == null)
			{
				// Reached only when no stranger matches; it may return null, in which case nothing
				// is queued and no notification appears.
				foundSim = CreateTownieForVisit(simFinder);
			}

			if (foundSim != null)
			{
				// Found sim to interact with.
				bool wasAdded = false;

				// VisitLot is used when the searcher stands on its own home lot that is not a
				// community lot, GoToCommunityLot everywhere else.
				if (simFinder.LotCurrent == simFinder.LotHome && !simFinder.LotCurrent.IsCommunityLot)
				{
					VisitLot.Definition visitInteractionDef = new VisitLot.Definition();
					if (visitInteractionDef != null)
					{
						// Records which Sim searched on the definition before the instance is
						// created from it.
						visitInteractionDef.mSimFinderActorID = simFinder.SimDescription.SimDescriptionId;
                        VisitLot visitInteraction = visitInteractionDef.CreateInstance(simFinder.LotCurrent, foundSim, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), false, false) as VisitLot;
						if (visitInteraction != null)
						{
							// wasAdded reflects whether the queue accepted the interaction; the
							// relationship and notification below depend on it.
							wasAdded = foundSim.InteractionQueue.Add(visitInteraction);
						}
					}
				}
				else
				{
					GoToCommunityLot.Definition visitInteractionDef = new GoToCommunityLot.Definition();
					if (visitInteractionDef != null)
					{
						visitInteractionDef.mSimFinderActorID = simFinder.SimDescription.SimDescriptionId;
                        GoToCommunityLot visitInteraction = visitInteractionDef.CreateInstance(simFinder.LotCurrent, foundSim, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), false, false) as GoToCommunityLot;
						if (visitInteraction != null)
						{
							wasAdded = foundSim.InteractionQueue.Add(visitInteraction);
						}
					}
				}

				// Now validate the visit.
				if (wasAdded)
				{
					// Setup so we always have a relationship with the found sim.
					Relationship.Get(simFinder, foundSim, true);
					// Since the relationship now exists, FindableSims, which keeps only Sims with
					// no relationship to the searcher, skips this Sim in later searches; foundSim
					// is passed as the message parameter.
					string messageText = LocalizeString("SimFound", foundSim);
					StyledNotification.Format notification = new StyledNotification.Format(messageText, simFinder.ObjectId, StyledNotification.NotificationStyle.kSystemMessage);
					StyledNotification.Show(notification);
				}
			}
		}

		/// <summary>
		/// Sort key for mVisibleTraits; it reads mSearchForFemale, so that field must be set before
		/// it is used.
		/// </summary>
		string GetLocalizedString(Trait data)
		{
			return data.TraitName(mSearchForFemale);
		}

		/// <summary>
		/// Candidates are lot actors other than the searcher that are human, awake, not at work,
		/// without a School, not attending class, not passport Sims, not performing a service,
		/// without an active role, not running an IShowSlave interaction, and alive unless a
		/// playable ghost. Only strangers then qualify, and each must match gender, exact age and
		/// sign and carry every listed trait; an empty trait list accepts any such stranger.
		/// </summary>
		List<Sim> FindableSims(Sim actor)
		{
			List<Sim> possibilities = new List<Sim>();

			foreach (Sim otherSim in LotManager.Actors)
			{
				if (otherSim != actor && otherSim.IsHuman && !otherSim.IsPerformingAService && (otherSim.SimDescription.DeathStyle == SimDescription.DeathType.None || otherSim.SimDescription.IsPlayableGhost) && !otherSim.SimDescription.HasActiveRole && !otherSim.IsSleeping && !Passport.Passport.IsPassportSim(otherSim) && !(otherSim.InteractionQueue.GetCurrentInteraction() is IShowSlave) && !otherSim.IsAtWork && otherSim.School == null && !(otherSim.CurrentInteraction is Abstracts.RabbitHole.AttendClassInRabbitHole))
				{
					// Any existing relationship, including one created by an earlier FindASim,
					// rules the Sim out.
					Relationship relation = Relationship.Get(actor, otherSim, false);
					if (relation == null)
					{
						// They are a stranger, go ahead and check their stats.
						if (otherSim.IsFemale == mSearchForFemale && otherSim.SimDescription.Age == mSearchForAge && otherSim.SimDescription.Zodiac == mSearchForAstrology)
						{
							// Head into checking if we found all our traits. So first confirm the potential sim is a potential.
							bool found = true;
							// Now search for the traits.
							TraitNames[] searchTraits = mSearchForTraits.ToArray();

							foreach (TraitNames trait in searchTraits)
							{
								if (!otherSim.TraitManager.HasElement(trait))
								{
									found = false;
									break;
								}
							}
							// We've got our Sim.
							if (searchTraits.Length == 0 || found)
							{
								possibilities.Add(otherSim);
							}
						}
					}
				}
			}
			return possibilities;
		}

		/// <summary>
		/// Builds a townie from the current criteria: gender, age and sign are copied, its
		/// generated traits are removed, and the searched traits plus random fillers are added.
		/// </summary>
		Sim CreateTownieForVisit(Sim simToVisit)
		{
			// Setup basic information for the creation spec like gender age, home world etc.
			WorldName simWorld = GameUtils.GetCurrentWorld();
			SimUtils.SimCreationSpec townieSpec = new SimUtils.SimCreationSpec();
			// If we are going to search for a male townie then female will be false. Do the reverse calculation.
			townieSpec.Gender = mSearchForFemale ? CASAgeGenderFlags.Female : CASAgeGenderFlags.Male;
			townieSpec.Age = mSearchForAge;
			townieSpec.GivenName = SimUtils.GetRandomGivenName(townieSpec.IsMale, simWorld);
			townieSpec.Normalize();

			// Create the sim, step 1.
			Sim createdTownie = null;
			SimDescription tsimDesc = townieSpec.Instantiate(simWorld, 2u);

			if (tsimDesc != null)
			{
				tsimDesc.Zodiac = mSearchForAstrology;
                // The traits are copied first so removal happens outside the enumeration of
                // TraitManager.List.
                List<Trait> preserveTraits = new List<Trait>( );
				foreach (Trait trait in tsimDesc.TraitManager.List)
				{
                    preserveTraits.Add( trait );
				}
				foreach (Trait trait in preserveTraits)
				{
					tsimDesc.TraitManager.RemoveElement(trait.Guid);
				}

				// Add the traits that are needed.
				int numNeeded = 5 - mSearchForTraits.Count;
				for (int i = 0; i < numNeeded; i++)
				{
					uint index = (uint)RandomUtil.GetInt(0, mVisibleTraits.Count - 1);
					mSearchForTraits.Add(FindNextTrait(index));
				}

				var traits = mSearchForTraits.ToArray();
				foreach (TraitNames trait in traits)
				{
					tsimDesc.TraitManager.AddElement(trait);
				}

				// Step 3.
				tsimDesc.HomeWorld = simWorld;
				// The description joins the NPC household before it is instantiated off the visited
				// sim's lot, where services' sims start, so it is sent there; CreatedSim below is read
				// after both steps.
				Household.NpcHousehold.Add(tsimDesc);
				tsimDesc.Instantiate(Services.Service.GetPositionInRandomLot(simToVisit.LotCurrent));
				tsimDesc.ShowSocialsOnSim = true;
				tsimDesc.MotivesDontDecay = false;

				// Finalize and return the created sim.
				createdTownie = tsimDesc.CreatedSim;
			}

			// Null when the spec could not be instantiated; FindASim then queues no visit.
			return createdTownie;
		}

		/// <summary>
		/// Opens the app dialog keyed by the actor's ObjectId.
		/// </summary>
		public static void ShowSimFinderApp(Sim actor)
		{
			SimFinderAppDialog.Show(actor.ObjectId);
		}
	}
}

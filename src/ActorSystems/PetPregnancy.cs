/*
 * Runs a pet's pregnancy from start to litter. A repeating hourly alarm drives HourlyCallback,
 * which advances mHourOfPregnancy and, as it reaches the tuned hours, starts the motive changes,
 * then the pregnancy buff, notice and walk style, and at full term calls HaveTheBaby to queue the
 * litter interaction. CreateNewborns rolls the litter size and builds each baby, with a seeded
 * random source so the same pregnancy gives the same rolls. PregnancyComplete and
 * ClearPregnancyData undo the buff, motive and walk-style state. Continue rebuilds all effects for
 * hours already passed when the mother is loaded or re-created.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.Hud;
using System;
using System.Collections.Generic;

namespace Sims3.Gameplay.ActorSystems
{
	/// <summary>
	/// Pet version of Pregnancy; the motives, walk style and buffs it sets are paired with matching
	/// removals in PregnancyComplete and ClearPregnancyData.
	/// </summary>
	public class PetPregnancy : Pregnancy
	{
		private const string sLocalizationKey = "Gameplay/ActorSystems/PetPregnancy";
		/// <summary>
		/// The species name from GetSpeciesString is appended to these bases to form the active
		/// topic key.
		/// </summary>
		private const string sPetPregnancyActiveTopicBase = "Pet Pregnancy ";
		private const string sPetRecentlyHadActiveTopicBase = "Recently Had Baby ";
		[Tunable]
		[TunableComment("Which hour of pregnancy that a pet has the baby.")]
		public static int kHoursOfPetPregnancy = 72;
		[Tunable]
		[TunableComment("(less than kHoursOfPetPregnancy) Which hour of pregnancy the pet will have their energy and hunger decay faster and their social, fun and hygiene be locked.")]
		private static int kHourToStartPetPregnantMotives = 8;
		[Tunable]
		[TunableComment("(less than kHoursOfPetPregnancy) Which hour of pregnancy the pet gets the pet pregnancy buff, is shown TNS, gets walkstyle clamped, and gets certain interactions disabled.")]
		private static int kHourToShowPetPregnantBuff = 24;
		[Tunable]
		[TunableComment("Parameters for the camera when it zooms in on the pet who is pregnant.")]
		public static Camera.LerpParams kShowPetPregnancyCameraLerp = new Camera.LerpParams(1f, 6f, -45f);
		[Tunable]
		[TunableComment("Params passed to broadcaster attached to pet who just had the litter")]
		public static ReactionBroadcasterParams kHadLitterCelebrationBroadcasterParams = new ReactionBroadcasterParams();
		[Tunable]
		[TunableComment("Tuning for how witnesses of the new litter birth (aka human sims in the household) will behave")]
		public static Sim.Celebrate.Tuning kHadLitterCelebrationWitnessTuning = new Sim.Celebrate.Tuning();
		[Tunable]
		[TunableComment("(0-1) chance of getting a litter size of 2.")]
		private static float kChanceOfTwoOffspring = 0.7f;
		[Tunable]
		[TunableComment("(0-1) chance of getting a litter size of 3, must be less than chance of kChanceOfTwoOffspring.")]
		private static float kChanceOfThreeOffspring = 0.3f;
		[Tunable]
		[TunableComment("(0-1) chance of getting a litter size of 4, must be less than chance of kChanceOfThreeOffspring.")]
		private static float kChanceOfFourOffspring = 0.2f;
		[Tunable]
		[TunableComment("Chance to get a ghost baby pet if one of the parents is a ghost. Range 0.0 - 100.0")]
		private static float kChanceForGhostPet = 20f;
		[Tunable]
		[TunableComment("Chance you get 2 offspring that share the same egg")]
		private static float kChanceEggSizeTwo = 0.7f;
		[Tunable]
		[TunableComment("Chance you get 3 offspring that share the same egg")]
		private static float kChanceEggSizeThree = 0.3f;
		[Tunable]
		[TunableComment("Chance you get 4 offspring that share the same egg")]
		private static float kChanceEggSizeFour = 0.2f;

		/// <summary>
		/// Persistable holder that remembers which buff, with which origin, goes to the humans of
		/// the litter's household.
		/// </summary>
		[Persistable]
		public class ReactToPetBirthHelper
		{
			private BuffNames mBuffToAdd;

			private Origin mBuffToAddOrigin = Origin.FromUnknown;

			private ulong mOffspringHouseholdId;

			private ReactToPetBirthHelper()
			{
			}

			public ReactToPetBirthHelper(BuffNames buffToAdd, Origin buffToAddOrigin, ulong offspringHouseholdId)
			{
				mBuffToAdd = buffToAdd;
				mBuffToAddOrigin = buffToAddOrigin;
				mOffspringHouseholdId = offspringHouseholdId;
			}

			public void OnLitterCelebrationStarted(Sim s, float x)
			{
				// Only humans whose household id matches the stored one get the buff, so pets and
				// visitors are skipped.
				if (s.IsHuman && s.Household.HouseholdId == mOffspringHouseholdId)
				{
					s.BuffManager.AddElement(mBuffToAdd, mBuffToAddOrigin);
				}
			}
		}

		public PetPregnancy()
		{
		}

		public PetPregnancy(Sim mom, SimDescription dadDesc)
			: base(mom, dadDesc)
		{
		}

		protected override void Initialize()
		{
			// Any nonzero death type is turned into PetOldAgeGood, so a ghost baby from
			// CheckForGhostBaby takes that style and not the parent's own.
			if (mMomDeathType != 0)
			{
				mMomDeathType = SimDescription.DeathType.PetOldAgeGood;
			}
			if (mDadDeathType != 0)
			{
				mDadDeathType = SimDescription.DeathType.PetOldAgeGood;
			}
			AddPetActiveTopicToSim(mMom, "Pet Pregnancy ");
		}

		public static string LocalizePetPregnancyString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, "Gameplay/ActorSystems/PetPregnancy:" + name, parameters);
		}

		public static string LocalizePetPregnancyString(bool[] isFemaleArray, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemaleArray, "Gameplay/ActorSystems/PetPregnancy:" + name, parameters);
		}

		private void AddPetActiveTopicToSim(Sim sim, string activeTopicBaseString)
		{
			ActiveTopic.AddToSim(sim, activeTopicBaseString + GetSpeciesString(), mMom.SimDescription);
		}

		private void RemovePetPregnancyActiveTopicFromSim(Sim sim)
		{
			ActiveTopic.RemoveTopicFromSim(sim, "Pet Pregnancy " + GetSpeciesString());
		}

		private string GetSpeciesString()
		{
			// Dog is the fallback for every species that is neither cat nor horse.
			string text = "Dog";
			if (mMom.IsCat)
			{
				text = "Cat";
			}
			else if (mMom.IsHorse)
			{
				text = "Horse";
			}
			return text;
		}

		protected override void HaveTheBaby()
		{
			// The hourly alarm is removed first so the counter stops advancing while the birth is
			// pending.
			mMom.RemoveAlarm(PreggersAlarm);
			// The litter is queued as an interaction on the mother at Pregnancy priority; the
			// pregnancy topic stays until PregnancyComplete.
			InteractionInstance interactionInstance = Pregnancy.HaveLitter.Singleton.CreateInstance(Mom.LotHome, mMom, new InteractionPriority(InteractionPriorityLevel.Pregnancy), false, false);
			mMom.InteractionQueue.Add(interactionInstance);
			AddPetActiveTopicToSim(mMom, "Recently Had Baby ");
		}

		protected override int GetNumForBirth(SimDescription dadDescription, Random pregoRandom, int numSimMembers, int numPetMembers)
		{
			int num = 1;
			SimDescription simDescription = mMom.SimDescription;
			// Horses skip the roll and keep a count of one before the household check.
			if (simDescription.Species != CASAgeGenderFlags.Horse)
			{
				double num2 = pregoRandom.NextDouble();
				float num3 = 1f;
				// Either parent's fertility trait sets the same multiplier, so having both does
				// not compound it.
				if (mMom.HasTrait(TraitNames.FertilityTreatmentPet))
				{
					num3 = TraitTuning.kFertilityLargeLitterMultiplier;
				}
				if (dadDescription != null && dadDescription.HasTrait(7744221293964775472uL))
				{
					num3 = TraitTuning.kFertilityLargeLitterMultiplier;
				}
				// Example with a multiplier of 1.5: the thresholds become 1.05, 0.45 and 0.3, so a
				// roll of 0.35 gives three babies.
				if (num2 < (double)(kChanceOfTwoOffspring * num3))
				{
					num++;
					if (num2 < (double)(kChanceOfThreeOffspring * num3))
					{
						num++;
						if (num2 < (double)(kChanceOfFourOffspring * num3))
						{
							num++;
						}
					}
				}
			}
			// The final count is whatever GetAllowableNumChildren returns for the rolled count and
			// the household's current sim and pet numbers.
			return Household.GetAllowableNumChildren(simDescription, num, numSimMembers, numPetMembers);
		}

		protected override List<Sim> CreateNewborns(float bonusMoodPoints, bool interactive, bool homeBirth)
		{
			// The father is looked up in order: the live sim, then a full description by id, then
			// a mini description unpacked into a new temporary household so genetics can use it.
			SimDescription dad = null;
			if (mDad != null && !mDad.HasBeenDestroyed)
			{
				dad = mDad.SimDescription;
			}
			// A non-null value marks that the father was unpacked here and must be torn down after
			// the loop.
			MiniSimDescription dad2 = null;
			if (dad == null)
			{
				dad = SimDescription.Find(DadDescriptionId);
				if (dad == null)
				{
					dad2 = MiniSimDescription.Find(DadDescriptionId);
					if (dad2 != null)
					{
						dad = dad2.UnpackSim();
						if (dad != null)
						{
							Household temporary = Household.Create(false);
							if (temporary != null)
							{
								temporary.AddTemporary(dad);
								dad.Genealogy.SetSimDescription(dad);
							}
						}
						else
						{
							dad2 = null;
						}
					}
				}
			}
			SimDescription momSim = mMom.SimDescription;
			// Both generators use the same seed: rand drives the litter size, egg, species and
			// genetics rolls, and random drives gender.
			Random rand = new Random(mRandomGenSeed);
			int numSimMembers = 0;
			int numPetMembers = 0;
			mMom.Household.GetNumberOfSimsAndPets(true, out numSimMembers, out numPetMembers);
			int numForBirth = GetNumForBirth(dad, rand, numSimMembers, numPetMembers);
			Random random = new Random(mRandomGenSeed);
			List<Sim> list = new List<Sim>();
			GeneticsPet.SetName setName = GeneticsPet.SetName.SetNameNonInteractive;
			if (interactive)
			{
				setName = GeneticsPet.SetName.SetNameInteractive;
			}
			// Egg-chain thresholds indexed by i, the baby's place in the current shared-egg chain;
			// index 0 is 1 so the first baby never joins a chain.
			float[] array = new float[4]
			{
				1f,
				kChanceEggSizeTwo,
				kChanceEggSizeThree,
				kChanceEggSizeFour
			};
			// Example: the first baby starts an egg with i=0, then i=1. A second roll of 0.5 is
			// not above 0.7, so it becomes the first baby's same-egg sibling. A third roll of 0.4
			// is above 0.3, which resets i and starts a new egg.
			int i = 0;
			for (int j = 0; j < numForBirth; j++)
			{
				OccultTypes inheritableOccult = OccultToInherit();
				DetermineGenderOfBaby(random);
				CASAgeGenderFlags gender = mGender;
				mGender = CASAgeGenderFlags.None;
				SimDescription simDescription = null;
				double num = rand.NextDouble();
				if (num > (double)array[i])
				{
					i = 0;
				}
				SimDescription eggBaby = null;
				CASAgeGenderFlags species;
				if (i == 0)
				{
					species = momSim.Species;
					// With a known father, a coin flip on rand chooses whether the baby takes his
					// species instead of the mother's.
					if (dad != null && rand.NextDouble() > 0.5)
					{
						species = dad.Species;
					}
					simDescription = GeneticsPet.MakePetDescendant(dad, momSim, CASAgeGenderFlags.Child, gender, species, rand, true, setName, j, inheritableOccult);
				}
				else
				{
					// Same-egg babies copy from the last baby added, which is the previous member
					// of the chain.
					eggBaby = list[list.Count - 1].SimDescription;
					simDescription = GeneticsPet.MakeSameEggDescendant(eggBaby, dad, momSim, gender, rand, true, setName, j);
				}
				i++;
				simDescription.WasCasCreated = false;
				// Each baby joins the mother's household and is spawned hidden at her position, to
				// be shown later by the birth flow.
				mMom.Household.Add(simDescription);
				Sim sim = simDescription.Instantiate(Vector3.Empty);
				TotallyHideBaby(sim);
				sim.SetPosition(mMom.Position);
				list.Add(sim);
				// Same-egg siblings take the previous baby's death style so ghost status matches;
				// other babies roll their own in CheckForGhostBaby.
				if (eggBaby != null)
				{
					simDescription.SetDeathStyle(eggBaby.DeathStyle, sim.IsSelectable);
					if (simDescription.DeathStyle != 0)
					{
						Urnstone.SimToPlayableGhost(sim);
					}
				}
				else
				{
					CheckForGhostBaby(sim);
				}
				// kNewBaby is sent once per litter, while the offspring and new-pet events are
				// sent for every baby.
				if (j == 0)
				{
					EventTracker.SendEvent(new SimDescriptionEvent(EventTypeId.kNewBaby, simDescription));
				}
				EventTracker.SendEvent(EventTypeId.kNewOffspringPet, mMom, sim);
				if (mDad != null)
				{
					EventTracker.SendEvent(EventTypeId.kNewOffspringPet, mDad, sim);
				}
				Household household = momSim.Household;
				if (household != null)
				{
					List<Sim> sims = momSim.Household.Sims;
					foreach (Sim item in sims)
					{
						if (item.IsHuman)
						{
							EventTracker.SendEvent(EventTypeId.kNewPet, item, sim);
						}
					}
				}
			}
			// Only a father unpacked from a mini description is torn down; live or fully loaded
			// fathers are left as they are.
			if (dad2 != null)
			{
				dad.Household.Destroy();
				dad.Household.RemoveTemporary(dad);
				dad.Dispose(true, true);
				dad2 = null;
			}
			if (mMom.Household != null)
			{
				mMom.Household.InvalidateThumbnail();
			}
			return list;
		}

		public override void HourlyCallback()
		{
			// Vacation and university worlds pause the pregnancy: the hour does not advance there.
			if (GameUtils.IsOnVacation() || GameUtils.IsUniversityWorld())
			{
				return;
			}
			mHourOfPregnancy++;
			// The == checks fire each stage once, on the hour the counter first reaches it.
			if (mHourOfPregnancy == kHourToShowPetPregnantBuff)
			{
				SimDescription simDescription = mMom.SimDescription;
				if (mMom.IsSelectable)
				{
					Audio.StartObjectSound(mMom.ObjectId, "sting_pet_pregnant", false);
				}
				switch (simDescription.Species)
				{
				case CASAgeGenderFlags.Cat:
					mMom.ShowTNSIfSelectable(TNSNames.PetPregnancyFoundOutCatPregnantTNS, null, mMom, new object[1]
					{
						mMom
					});
					break;
				case CASAgeGenderFlags.Dog:
				case CASAgeGenderFlags.LittleDog:
					mMom.ShowTNSIfSelectable(TNSNames.PetPregnancyFoundOutDogPregnantTNS, null, mMom, new object[1]
					{
						mMom
					});
					break;
				case CASAgeGenderFlags.Horse:
					mMom.ShowTNSIfSelectable(TNSNames.PetPregnancyFoundOutHorsePregnantTNS, null, mMom, new object[1]
					{
						mMom
					});
					break;
				}
				// Marks the description as pregnant, adds the buff and requests the pregnant walk
				// style.
				simDescription.SetPetPregnant(true);
				mMom.BuffManager.AddElement(BuffNames.PregnantPet, Origin.FromPregnancy);
				RequestPregnantWalkStyle();
				Sim sim = mDad;
				if (sim != null && !sim.HasBeenDestroyed)
				{
					AddPetActiveTopicToSim(sim, "Pet Pregnancy ");
				}
				EventTracker.SendEvent(new PregnancyEvent(EventTypeId.kFindOutPetPregnant, mMom, mDad, this, null));
			}
			if (mHourOfPregnancy == kHourToStartPetPregnantMotives)
			{
				SetPregnantMotiveDecay(true);
			}
			if (mHourOfPregnancy == kHoursOfPetPregnancy)
			{
				HaveTheBaby();
			}
		}

		public override bool Continue(Sim mom, bool momJustCreated)
		{
			if (mom == null)
			{
				return false;
			}
			if (momJustCreated)
			{
				// A freshly created mother has no walk-style request yet, so the flag is reset to
				// let RequestPregnantWalkStyle request again.
				mHasRequestedWalkStyle = false;
			}
			mMom = mom;
			mDad = null;
			SimDescription simDescription = SimDescription.Find(DadDescriptionId);
			// The father is linked only if his description is male and young adult or older;
			// CreatedSim can still leave mDad null.
			if (simDescription != null && simDescription.IsMale && simDescription.YoungAdultOrAbove)
			{
				mDad = simDescription.CreatedSim;
			}
			AddPetActiveTopicToSim(mMom, "Pet Pregnancy ");
			if (momJustCreated)
			{
				// Only a newly created mother gets a new hourly alarm here; HaveTheBaby removes it
				// again.
				PreggersAlarm = mom.AddAlarmRepeating(1f, TimeUnit.Hours, HourlyCallback, 1f, TimeUnit.Hours, "Hourly Pregnancy Update Alarm", AlarmType.AlwaysPersisted);
			}
			mom.SimDescription.Pregnancy = this;
			// Uses >= so every stage already reached is applied again after a load.
			if (mHourOfPregnancy >= kHourToStartPetPregnantMotives)
			{
				SetPregnantMotiveDecay(true);
			}
			if (mHourOfPregnancy >= kHourToShowPetPregnantBuff)
			{
				mMom.BuffManager.AddElement(BuffNames.PregnantPet, Origin.FromPregnancy);
				EventTracker.SendEvent(new PregnancyEvent(EventTypeId.kFindOutPetPregnant, mMom, mDad, this, null));
				RequestPregnantWalkStyle();
				Sim sim = mDad;
				if (sim != null && !sim.HasBeenDestroyed)
				{
					AddPetActiveTopicToSim(sim, "Pet Pregnancy ");
				}
			}
			if (mHourOfPregnancy >= kHoursOfPetPregnancy)
			{
				// A pregnancy saved at or past full term runs HaveTheBaby one minute after
				// loading.
				mMom.AddAlarm(1f, TimeUnit.Minutes, HaveTheBaby, "Re-have the baby.", AlarmType.AlwaysPersisted);
			}
			return true;
		}

		protected override void PregnancyComplete(List<Sim> newborns, List<Sim> followers)
		{
			// Birth wrap-up: sends offspring events for both parents, undoes the pregnancy
			// effects, then gives the species' litter buff.
			Tutorialette.TriggerLesson(Lessons.BabyPets, mMom);
			EventTracker.SendEvent(new PregnancyEvent(EventTypeId.kPetHadOffspring, mMom, mDad, this, newborns));
			if (mDad != null)
			{
				EventTracker.SendEvent(new PregnancyEvent(EventTypeId.kPetHadOffspring, mDad, mMom, this, newborns));
			}
			SetPregnantMotiveDecay(false);
			mMom.BuffManager.RemoveElement(BuffNames.PregnantPet);
			UnrequestPregnantWalkStyle();
			RemovePetPregnancyActiveTopicFromSim(mMom);
			// Cats keep the kittens default, dogs get puppies with the same origin, and horses get
			// the foal buff and foal origin.
			BuffNames buffNames = BuffNames.NewKittensPet;
			Origin origin = Origin.FromNewLitter;
			if (mMom.IsHorse)
			{
				buffNames = BuffNames.NewFoalPet;
				origin = Origin.FromNewFoal;
			}
			else if (mMom.IsADogSpecies)
			{
				buffNames = BuffNames.NewPuppiesPet;
			}
			mMom.BuffManager.AddElement(buffNames, origin);
			if (mDad != null && !mDad.HasBeenDestroyed)
			{
				RemovePetPregnancyActiveTopicFromSim(mDad);
				// The father gets a notice only if he accepted the buff, is selectable and lives
				// outside the mother's household.
				if (mDad.BuffManager.AddElement(buffNames, origin) && mDad.IsSelectable && !mMom.Household.Contains(mDad.SimDescription))
				{
					string text = null;
					switch (buffNames)
					{
					case BuffNames.NewKittensPet:
						text = LocalizePetPregnancyString(new bool[2]
						{
							mDad.IsFemale,
							mMom.IsFemale
						}, "DadPetBuffNewKittens", mDad, mMom);
						break;
					case BuffNames.NewPuppiesPet:
						text = LocalizePetPregnancyString(new bool[2]
						{
							mDad.IsFemale,
							mMom.IsFemale
						}, "DadPetBuffNewPuppies", mDad, mMom);
						break;
					case BuffNames.NewFoalPet:
						// The foal message also names the first newborn, so it depends on newborns
						// holding at least one sim.
						text = LocalizePetPregnancyString(new bool[3]
						{
							mDad.IsFemale,
							mMom.IsFemale,
							newborns[0].IsFemale
						}, "DadPetBuffNewFoal", mDad, mMom, newborns[0]);
						break;
					}
					StyledNotification.Format format = new StyledNotification.Format(text, StyledNotification.NotificationStyle.kGameMessagePositive);
					StyledNotification.Show(format, "glb_tns_baby_coming_r2");
				}
			}
			// Clearing the description's pregnancy is left for last because the steps above still
			// use this object's state.
			mMom.SimDescription.NullOutPregnancy();
		}

		public override void SetHourOfPregnancy(int hour)
		{
			// Hours outside 0 to kHoursOfPetPregnancy-1 are ignored silently; with the defaults,
			// 72 leaves the counter unchanged.
			if (hour >= 0 && hour < kHoursOfPetPregnancy)
			{
				mHourOfPregnancy = hour;
			}
		}

		protected override void CheckForGhostBaby(Sim s)
		{
			// With two dead parents the baby is always a ghost, and a coin flip picks whose death
			// style it takes.
			if (mMomDeathType != 0 && mDadDeathType != 0)
			{
				if (RandomUtil.CoinFlip())
				{
					s.SimDescription.SetDeathStyle(mMomDeathType, s.IsSelectable);
				}
				else
				{
					s.SimDescription.SetDeathStyle(mDadDeathType, s.IsSelectable);
				}
			}
			else if (mMomDeathType != 0 || mDadDeathType != 0)
			{
				// With one dead parent the baby becomes a ghost with a kChanceForGhostPet percent
				// chance, taking that parent's style.
				if (RandomUtil.RandomChance(kChanceForGhostPet))
				{
					if (mMomDeathType != 0)
					{
						s.SimDescription.SetDeathStyle(mMomDeathType, s.IsSelectable);
					}
					else
					{
						s.SimDescription.SetDeathStyle(mDadDeathType, s.IsSelectable);
					}
				}
			}
			// Any death style set above, or set earlier by the caller, turns the baby into a
			// playable ghost.
			if (s.SimDescription.DeathStyle != 0)
			{
				Urnstone.SimToPlayableGhost(s);
			}
		}

		private void SetPregnantMotiveDecay(bool isPregnant)
		{
			// Hunger and bladder keep decaying with the pregnant flag, while the motives below are
			// frozen. Passing false reverses exactly the same set.
			Motive motive = mMom.Motives.GetMotive(CommodityKind.Hunger);
			if (motive != null)
			{
				motive.PregnantMotiveDecay = isPregnant;
			}
			Motive motive2 = mMom.Motives.GetMotive(CommodityKind.Bladder);
			if (motive2 != null)
			{
				motive2.PregnantMotiveDecay = isPregnant;
			}
			if (isPregnant)
			{
				// Horses have exercise frozen instead of fun.
				if (mMom.IsHorse)
				{
					mMom.Motives.FreezeDecay(CommodityKind.HorseExercise, true);
				}
				else
				{
					mMom.Motives.FreezeDecay(CommodityKind.Fun, true);
				}
				mMom.Motives.FreezeDecay(CommodityKind.Hygiene, true);
				mMom.Motives.FreezeDecay(CommodityKind.Social, true);
			}
			else
			{
				if (mMom.IsHorse)
				{
					mMom.Motives.RestoreDecay(CommodityKind.HorseExercise);
				}
				else
				{
					mMom.Motives.RestoreDecay(CommodityKind.Fun);
				}
				mMom.Motives.RestoreDecay(CommodityKind.Hygiene);
				mMom.Motives.RestoreDecay(CommodityKind.Social);
			}
		}

		protected override void RequestPregnantWalkStyle()
		{
			if (!mHasRequestedWalkStyle)
			{
				// The flag keeps whether the request was granted, so repeat calls from
				// HourlyCallback and Continue do not stack. The unrequest then only follows a
				// granted request.
				mHasRequestedWalkStyle = mMom.RequestWalkStyle(Sim.WalkStyle.PetWalk);
			}
		}

		protected override void UnrequestPregnantWalkStyle()
		{
			if (mHasRequestedWalkStyle)
			{
				mMom.UnrequestWalkStyle(Sim.WalkStyle.PetWalk);
				mHasRequestedWalkStyle = false;
			}
		}

		public override void ClearPregnancyData()
		{
			// Does nothing without a mother. Buffs and motives are only touched if her sim still
			// exists, while the alarm, flags and description are always cleared.
			if (mMom != null)
			{
				mMom.RemoveAlarm(PreggersAlarm);
				mMom.SimDescription.SetPetPregnant(false);
				UnrequestPregnantWalkStyle();
				if (!mMom.HasBeenDestroyed)
				{
					mMom.BuffManager.RemoveElement(BuffNames.PregnantPet);
					SetPregnantMotiveDecay(false);
				}
				mMom.SimDescription.NullOutPregnancy();
			}
		}
	}
}

/*
 * Keeps a Sim's motives in a dictionary keyed by the integer value of CommodityKind. It builds
 * that set from the Sim's species, age, occult state, household pets and current season, then
 * rebuilds or prunes it after loading. The per-tick update walks a snapshot of the motives, yields
 * to the simulator when a time budget runs out, and then raises MotiveChanged. Moodlet helpers map
 * a motive's value onto the buff trigger ranges in its tuning to find the active moodlet, estimate
 * the time left or push the value into a range. Stress and fun exit checks compare values with
 * tunable thresholds in a fixed order and queue a hidden MotiveFail interaction next. mSim must be
 * set, by the constructor or CreateMotives, before nearly every other method, because they read
 * its autonomy, buffs and description.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Utilities;
using SkillNames = Sims3.Gameplay.Skills.SkillNames;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Objects;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.CelebritySystem;


namespace Sims3.Gameplay.Autonomy
{
	/// <summary>
	/// Holds all of the motives for a Sim.
	/// </summary>
	[Persistable]
	public class Motives
	{

		/// <summary>
		/// Commodities that SetMotivesToTimedDefaultsAndRemoveBuffs resets from their auto-satisfy
		/// curves. An entry the Sim has no motive for, such as Temperature on a Sim without that
		/// motive, is skipped there because GetMotive returns null.
		/// </summary>
		public static CommodityKind[] kPermaMotivesChildAndAbove = new CommodityKind[]
		{
			CommodityKind.Hunger,
			CommodityKind.Hygiene,
			CommodityKind.Energy,
			CommodityKind.Fun,
			CommodityKind.Bladder,
			CommodityKind.Social,
				
			CommodityKind.Temperature
		};

		/// <summary>
		/// Number of motives updated between checks of the time spent updating.
		/// </summary>
		private const int kMotivesToUpdatePerTick = 10;
		/// <summary>
		/// Static, so every Motives instance shares one timer. UpdateMotives restarts it at the
		/// start of each call and after each yield, so it measures the time since the last restart
		/// by whichever Sim is updating.
		/// </summary>
		private static StopWatch sUpdateTimer = StopWatch.Create(StopWatch.TickStyles.Milliseconds);
		/// <summary>
		/// The time budget compared against sUpdateTimer, which was created to tick in
		/// milliseconds. Once more than this has elapsed at a checkpoint, UpdateMotives yields.
		/// </summary>
		private const float kMotivesUpdateTimePerTick = 1f;

		[Persistable(false)]
		public delegate void MotiveChangedCallback();

		/// <summary>
		/// Raised once at the end of each complete UpdateMotives pass. It is not raised per motive,
		/// not by SetValue or ChangeValue, and not when the pass ends early because the Sim was
		/// destroyed.
		/// </summary>
		public event MotiveChangedCallback MotiveChanged
		{
			add
			{
				mMotiveChanged += value;
			}
			remove
			{
				mMotiveChanged -= value;
			}
		}
		private MotiveChangedCallback mMotiveChanged;
		/// <summary>
		/// The season-transition listener is kept so that later setups re-add this same object
		/// instead of creating another one. It is set to null when the listener removes itself, or
		/// when OnLoadFixup finds seasons unavailable.
		/// </summary>
		private EventListener mSeasonsChangedEventListener;
		private Sim mSim;

		public float EnergyGainRate = float.MinValue;

		/// <summary>
		/// Holds at most one Motive per commodity, because CreateMotive checks ContainsKey before
		/// adding. Code that iterates this dictionary while motives may be added or removed copies
		/// the values first.
		/// </summary>
		private Dictionary<int, Motive> mMotives = new Dictionary<int, Motive>();

		public static uint kBedSleepTuningSignature = ResourceUtils.HashString32("Sims3.Gameplay.Objects.Beds.BedSleep+DefinitionSims3.Gameplay.Objects.Beds.Bed");
		[TunableComment("Range:  Sim hours.  Description:  Number of Sim hours to subtract from when setting sleep cycles.  Setting this to 23 means that the Sims are on a 23-hour cycle.")]
		[Tunable]
		public static float kEnergyHoursInDay = 23;
		
		#region Stress Exits
		/// <summary>
		/// If a motive value is <= this, then they will exit the interaction.
		/// </summary>
		[Tunable, TunableComment("Bladder motive exit condition for stress exit interactions.")]
		private static float kStressExitBladder = -80f;
		/// <summary>
		/// Each stress threshold is met when a motive's value is less than or equal to it. For
		/// example, Energy at -92 meets -90, while Energy at -89 does not.
		/// </summary>
		[Tunable, TunableComment("Energy motive exit condition for stress exit interactions.")]
		private static float kStressExitEnergy = -90f;
		[Tunable, TunableComment("Fun motive exit condition for stress exit interactions.")]
		private static float kStressExitFun = -80f;
		[Tunable, TunableComment("Hunger motive exit condition for stress exit interactions.")]
		private static float kStressExitHunger = -80f;
		[Tunable, TunableComment("Social motive exit condition for stress exit interactions.")]
		private static float kStressExitSocial = -80f;
		[Tunable, TunableComment("Horse Thirst motive exit condition for stress exit interactions.")]
		private static float kStressExitHorseThirst = -80f;
		[Tunable, TunableComment("Alien Brain Power motive exit condition for stress exit interactions.")]
		private static float kStressExitAlienBrainPower = -90f;
		[Tunable, TunableComment("Sim Temperature exit condition for stress exit interactions if sim is too cold.")]
		private static float kStressExitSimTemperatureCold = -85f;
		/// <summary>
		/// The only positive stress threshold. Temperature runs both ways, so the hot side is met
		/// with &gt;= and the cold side with &lt;=.
		/// </summary>
		[Tunable, TunableComment("Sim Temperature exit condition for stress exit interactions if sim is too hot.")]
		public static float kStressExitSimTemperatureHot = 85f;
		[Tunable, TunableComment("Battery Power motive exit condition for stress exit interactions.")]
		public static float kStressExitBatteryPower = -90f;
		[Tunable, TunableComment("Maintenence motive exit condition for stress exit interactions.")]
		public static float kStressExitMaintenence = -80f;

		/// <summary>
		/// Motive levels for exiting interactions with neat.
		/// </summary>
		[Tunable, TunableComment("Bladder motive exit condition for stress exit on interactions that a trait prevents exiting (Neat sim and clean interactions).")]
		private static float kStressExitTraitResistantBladder = -90f;
		/// <summary>
		/// StressExitCheck uses the trait-resistant values in place of the plain ones only when the
		/// Sim has the Neat trait and is running a cleaning interaction.
		/// StressInteractionTestPrivate always uses the plain values.
		/// </summary>
		[Tunable, TunableComment("Energy motive exit condition for stress exit on interactions that a trait prevents exiting (Neat sim and clean interactions).")]
		private static float kStressExitTraitResistantEnergy = -90f;
		[Tunable, TunableComment("Fun motive exit condition for stress exit on interactions that a trait prevents exiting (Neat sim and clean interactions).")]
		private static float kStressExitTraitResistantFun = -70f;
		[Tunable, TunableComment("Hunger motive exit condition for stress exit on interactions that a trait prevents exiting (Neat sim and clean interactions).")]
		private static float kStressExitTraitResistantHunger = -70f;
		[Tunable, TunableComment("Social motive exit condition for stress exit on interactions that a trait prevents exiting (Neat sim and clean interactions).")]
		private static float kStressExitTraitResistantSocial = -100f;
		[Tunable, TunableComment("Alien Brain Power motive exit condition for stress exit on interactions that a trait prevents exiting (Neat sim and clean interactions).")]
		private static float kStressExitTraitResistantAlienBrainPower = -90f;
		[Tunable, TunableComment("Sim Temperature exit condition for stress exit when too cold on interactions that a trait prevents exiting (Neat sim and clean interactions).")]
		private static float kStressExitTraitResistantSimTemperatureCold = -90f;
		[Tunable, TunableComment("Sim Temperature exit condition for stress exit when too hot on interactions that a trait prevents exiting (Neat sim and clean interactions).")]
		private static float kStressExitTraitResistantSimTemperatureHot = 90f;
		[Tunable, TunableComment("Battery Power motive exit condition for stress exit on interactions that a trait prevents exiting (Neat sim and clean interactions).")]
		public static float kStressExitTraitResistantBatteryPower = -90f;
		[Tunable, TunableComment("Maintenence motive exit condition for stress exit on interactions that a trait prevents exiting (Neat sim and clean interactions).")]
		public static float kStressExitTraitResistantMaintenence = -70f;

		#endregion


		#region Fun Exits

		/// <summary>
		/// If a motive value is <= this, then they will exit the interaction (fun not maxed).
		/// </summary>
		[Tunable, TunableComment("Bladder motive exit condition for fun exit with fun not maxed interactions.")]
		private static float kFunExitBladder = -80f;
		/// <summary>
		/// Used by CheckMotivesForTimeToLeave for humans when the exit is not autonomous and the
		/// check is graceful. Pets use the kPetFunExit values, and the hot temperature value is
		/// compared with &gt;=.
		/// </summary>
		[Tunable, TunableComment("Energy motive exit condition for fun exit with fun not maxed interactions.")]
		private static float kFunExitEnergy = -90f;
		[Tunable, TunableComment("Hunger motive exit condition for fun exit with fun not maxed interactions.")]
		private static float kFunExitHunger = -80f;
		[Tunable, TunableComment("Social motive exit condition for fun exit with fun not maxed interactions.")]
		private static float kFunExitSocial = -80f;
		[Tunable, TunableComment("Alien Brain Power motive exit condition for fun exit with fun not maxed interactions.")]
		private static float kFunExitAlienBrainPower = -90f;
		[Tunable, TunableComment("Sim Temperature motive exit condition for fun exit when too cold with fun not maxed interactions.")]
		private static float kFunExitSimTemperatureCold = -90f;
		[Tunable, TunableComment("Sim Temperature motive exit condition for fun exit when too hot with fun not maxed interactions.")]
		private static float kFunExitSimTemperatureHot = 90f;
		[Tunable, TunableComment("Battery Power motive exit condition for fun exit with fun not maxed interactions.")]
		private static float kFunExitBatteryPower = -90f;
		[Tunable, TunableComment("Maintenence motive exit condition for fun exit with fun not maxed interactions.")]
		private static float kFunExitMaintenence = -80f;

		/// <summary>
		/// Autonomous thresholds replace the directed ones when the autonomous flag is set. For
		/// example, human Hunger at -65 triggers an exit here (-60) but not under the directed -80.
		/// </summary>
		[Tunable, TunableComment("Bladder motive exit condition for autonomous fun exit with fun not maxed interactions.")]
		private static float kAutonomousFunExitBladder = -80f;
		[Tunable, TunableComment("Energy motive exit condition for autonomous fun exit with fun not maxed interactions.")]
		private static float kAutonomousFunExitEnergy = -90f;
		[Tunable, TunableComment("Hunger motive exit condition for autonomous fun exit with fun not maxed interactions.")]
		private static float kAutonomousFunExitHunger = -60f;
		[Tunable, TunableComment("Social motive exit condition for autonomous fun exit with fun not maxed interactions.")]
		private static float kAutonomousFunExitSocial = -101f;
		[Tunable, TunableComment("Alien Brain Power motive exit condition for autonomous fun exit with fun not maxed interactions.")]
		private static float kAutonomousFunExitAlienBrainPower = -90f;
		[Tunable, TunableComment("Sim Temperature motive exit condition for autonomous fun exit when too cold with fun not maxed interactions.")]
		private static float kAutonomousFunExitSimTemperatureCold = -90f;
		[Tunable, TunableComment("Sim Temperature motive exit condition for autonomous fun exit when too hot with fun not maxed interactions.")]
		private static float kAutonomousFunExitSimTemperatureHot = 90f;
		[Tunable, TunableComment("Battery Power motive exit condition for autonomous fun exit with fun not maxed interactions.")]
		private static float kAutonomousFunExitBatteryPower = -90f;
		[Tunable, TunableComment("Maintenence motive exit condition for autonomous fun exit with fun not maxed interactions.")]
		private static float kAutonomousFunExitMaintenence = -60f;

		/// <summary>
		/// Pet thresholds are used for any non-human Sim. Horse thirst uses the pet tables even in
		/// FunInteractionTest, which otherwise uses the human values.
		/// </summary>
		[Tunable, TunableComment("[PETS] Bladder motive exit condition for fun exit with fun not maxed interactions.")]
		private static float kPetFunExitBladder = -80f;
		[Tunable, TunableComment("[PETS] Energy motive exit condition for fun exit with fun not maxed interactions.")]
		private static float kPetFunExitEnergy = -90f;
		[Tunable, TunableComment("[PETS] Hunger motive exit condition for fun exit with fun not maxed interactions.")]
		private static float kPetFunExitHunger = -80f;
		[Tunable, TunableComment("[PETS] Social motive exit condition for fun exit with fun not maxed interactions.")]
		private static float kPetFunExitSocial = -80f;
		[Tunable, TunableComment("[PETS] Horse Thirst motive exit condition for fun exit with fun not maxed interactions.")]
		private static float kPetFunExitHorseThirst = -80f;

		[Tunable, TunableComment("[PETS] Bladder motive exit condition for autonomous fun exit with fun not maxed interactions.")]
		private static float kAutonomousPetFunExitBladder = -80f;
		[Tunable, TunableComment("[PETS] Energy motive exit condition for autonomous fun exit with fun not maxed interactions.")]
		private static float kAutonomousPetFunExitEnergy = -90f;
		[Tunable, TunableComment("[PETS] Hunger motive exit condition for autonomous fun exit with fun not maxed interactions.")]
		private static float kAutonomousPetFunExitHunger = -60f;
		[Tunable, TunableComment("[PETS] Social motive exit condition for autonomous fun exit with fun not maxed interactions.")]
		private static float kAutonomousPetFunExitSocial = -101f;
		[Tunable, TunableComment("[PETS] Horse Thirst motive exit condition for autonomous fun exit with fun not maxed interactions.")]
		private static float kAutonomousPetFunExitHorseThirst = -60f;

		/// <summary>
		/// If a motive value is <= this, then they will exit the interaction (fun maxed).
		/// </summary>
		[Tunable, TunableComment("Bladder motive exit condition for fun exit with fun maxed interactions.")]
		private static float kFunExitMaxedBladder = -70f;
		/// <summary>
		/// The maxed thresholds apply only when fun is maxed and the current interaction provides
		/// no benefit. They are less negative than the normal ones, so a Sim who has had enough fun
		/// leaves sooner.
		/// </summary>
		[Tunable, TunableComment("Energy motive exit condition for fun exit with fun maxed interactions.")]
		private static float kFunExitMaxedEnergy = -80f;
		[Tunable, TunableComment("Hunger motive exit condition for fun exit with fun maxed interactions.")]
		private static float kFunExitMaxedHunger = -70f;
		[Tunable, TunableComment("Social motive exit condition for fun exit with fun maxed interactions.")]
		private static float kFunExitMaxedSocial = -70f;
		[Tunable, TunableComment("HorseThirst motive exit condition for fun exit with fun maxed interactions.")]
		private static float kFunExitMaxedHorseThirst = -70f;
		[Tunable, TunableComment("Alien Brain Power motive exit condition for fun exit with fun maxed interactions.")]
		private static float kFunExitMaxedAlienBrainPower = -80f;
		[Tunable, TunableComment("Sim Temperature exit condition for fun exit when too cold with fun maxed interactions.")]
		private static float kFunExitMaxedSimTemperatureCold = -80f;
		[Tunable, TunableComment("Sim Temperature exit condition for fun exit when too hot with fun maxed interactions.")]
		private static float kFunExitMaxedSimTemperatureHot = 80f;
		[Tunable, TunableComment("Battery Power motive exit condition for fun exit with fun maxed interactions.")]
		private static float kFunExitMaxedBatteryPower = -80f;
		[Tunable, TunableComment("Maintenence motive exit condition for fun exit with fun maxed interactions.")]
		private static float kFunExitMaxedMaintenence = -70f;

		#endregion

		#region Toddlers

		/// <summary>
		/// IsSimLeavingInfantUnattended compares an infant's motives with these values. Hunger at
		/// -35 trips far sooner than the others, and the Alien Brain Power value is checked only
		/// for alien infants.
		/// </summary>
		[Tunable, TunableComment("Hygiene motive exit condition for toddlers to force being taken care of.")]
		private static float kToddlerCauseExitHygiene = -80f;
		[Tunable, TunableComment("Energy motive exit condition for toddlers to force being taken care of.")]
		private static float kToddlerCauseExitEnergy = -101f;
		[Tunable, TunableComment("Hunger motive exit condition for toddlers to force being taken care of.")]
		private static float kToddlerCauseExitHunger = -35f;
		[Tunable, TunableComment("Social motive exit condition for toddlers to force being taken care of.")]
		private static float kToddlerCauseExitSocial = -60f;
		[Tunable, TunableComment("Alien Brain Power motive exit condition for toddlers to force being taken care of.")]
		private static float kToddlerCauseExitAlienBrainPower = -101f;

		#endregion

		// Indexed by the season index from SeasonsManager.GetIndexFromSeason.
		private static readonly CommodityKind[] kSeasonAppropriatenessCommodities = new CommodityKind[] {
			CommodityKind.SummerAppropriateness,
			CommodityKind.FallAppropriateness,
			CommodityKind.WinterAppropriateness,
			CommodityKind.SpringAppropriateness
		};

		#region Initialization
		/// <summary>
		/// Leaves mSim null. Any method that reads the Sim needs it to be set first, for example by
		/// CreateMotives.
		/// </summary>
		public Motives ()
		{}

		/// <summary>
		/// Stores only the Sim and ignores the scorer. No motives exist until CreateMotives runs.
		/// </summary>
		public Motives(Sim s, InteractionScorer scorer)
		{
			this.mSim = s;
		}

		/// <summary>
		/// Creates all of the motives.
		/// </summary>
		public void CreateMotives(Sim sim, InteractionScorer scorer)
		{
			// Set first, because every branch below reads mSim, and the one-argument CreateMotive
			// overload calls go through mSim.Motives.
			mSim = sim;

			// When EP5 is installed, pets get a species-specific set and return early. Occult,
			// university, alien, daycare and look-after-pet motives below are never added on this
			// path.
			if (GameUtils.IsInstalled(ProductVersion.EP5) && mSim.SimDescription.IsPet)
			{
				CreateMotive(this.mSim, scorer, CommodityKind.Bladder);
				CreateMotive(this.mSim, scorer, CommodityKind.Hunger);
				CreateMotive(this.mSim, scorer, CommodityKind.Energy);
				CreateMotive(this.mSim, scorer, CommodityKind.Social);
				CreateMotive(this.mSim, scorer, CommodityKind.PetSkillFatigue);
				CreateMotive(this.mSim, scorer, CommodityKind.PetStartle);
				CreateMotive(this.mSim, scorer, CommodityKind.ComeAndSee);
				// Child pets get no Hygiene, and child horses also get no HorseThirst.
				bool isChild = sim.SimDescription.Age == CASAgeGenderFlags.Child;
				if (!isChild)
				{
					// Goes through the Sim's own Motives and its autonomy scorer, not the scorer
					// passed in. This requires mSim.Autonomy to be non-null.
					mSim.Motives.CreateMotive(CommodityKind.Hygiene);
				}
				// A species with no case here keeps only the common motives created above.
				switch (mSim.SimDescription.Species)
				{
					case CASAgeGenderFlags.Dog:
					case CASAgeGenderFlags.LittleDog:
						{
							CreateMotive(this.mSim, scorer, CommodityKind.Fun);
							CreateMotive(this.mSim, scorer, CommodityKind.LieDown);
							CreateMotive(this.mSim, scorer, CommodityKind.DogDestruction);
							CreateMotive(this.mSim, scorer, CommodityKind.BeDog);
							CreateMotive(this.mSim, scorer, CommodityKind.BeDog);
							break;
						}
					case CASAgeGenderFlags.Cat:
						{
							CreateMotive(this.mSim, scorer, CommodityKind.Fun);
							CreateMotive(this.mSim, scorer, CommodityKind.LieDown);
							CreateMotive(this.mSim, scorer, CommodityKind.CatScratch);
							CreateMotive(this.mSim, scorer, CommodityKind.BeCat);
							CreateMotive(this.mSim, scorer, CommodityKind.CatPresentPrey);
							break;
						}
					case CASAgeGenderFlags.Horse:
						{
							CreateMotive(this.mSim, scorer, CommodityKind.HorseExercise);
							CreateMotive(this.mSim, scorer, CommodityKind.BeHorse);
							if (!isChild)
							{
								CreateMotive(this.mSim, scorer, CommodityKind.HorseThirst);
							}
							break;
						}
					case CASAgeGenderFlags.Deer:
						{
							CreateMotive(this.mSim, scorer, CommodityKind.HorseThirst);
							break;
						}
					case CASAgeGenderFlags.Raccoon:
						{
							CreateMotive(this.mSim, scorer, CommodityKind.Fun);
							break;
						}
				}
				// Trait and skill desires are added only after the motives exist. The household
				// then recomputes the pet-care motives of its members.
				this.mSim.TraitManager.AddDesires(this.mSim);
				this.mSim.SkillManager.AddDesires(this.mSim);
				this.mSim.Household.UpdateMotivesToLookAfterPets();
				return;
			}

			SimDescription simDescription = sim.SimDescription;
			// Babies and toddlers get a fixed list. Every other age takes the data-driven path in
			// the default case.
			switch (simDescription.Age)
			{
				case CASAgeGenderFlags.Baby:
					{
						CreateMotive(this.mSim, scorer, CommodityKind.Bladder);
						CreateMotive(this.mSim, scorer, CommodityKind.Hygiene);
						CreateMotive(this.mSim, scorer, CommodityKind.Hunger);
						CreateMotive(this.mSim, scorer, CommodityKind.Energy);
						CreateMotive(this.mSim, scorer, CommodityKind.Social);
						break;
					}
				case CASAgeGenderFlags.Toddler:
					{
						CreateMotive(this.mSim, scorer, CommodityKind.Bladder);
						CreateMotive(this.mSim, scorer, CommodityKind.Hygiene);
						CreateMotive(this.mSim, scorer, CommodityKind.Hunger);
						CreateMotive(this.mSim, scorer, CommodityKind.Energy);
						CreateMotive(this.mSim, scorer, CommodityKind.Social);
						CreateMotive(this.mSim, scorer, CommodityKind.Fun);
						CreateMotive(this.mSim, scorer, CommodityKind.Politeness);
						break;
					}
				default:
					{
						// Every commodity whose tuning for this Sim is Universal is created. A
						// null tuning means the commodity does not apply to this Sim, so it is
						// skipped.
						foreach (CommodityKind commodityKind in CommodityLists.AllMotives)
						{
							MotiveTuning motiveTuning = mSim.GetMotiveTuning(commodityKind);
							if (motiveTuning != null)
							{
								if (motiveTuning.Universal)
								{
									CreateMotive(this.mSim, scorer, commodityKind);
								}
							}
						}
						this.mSim.TraitManager.AddDesires(this.mSim);
						this.mSim.SkillManager.AddDesires(this.mSim);
						this.mSim.Household.UpdateMotivesToLookAfterBabiesAndToddlers();
						// Keeps only the current season's appropriateness motive. The listener is
						// created once and re-added on later calls, as happens when
						// RecreateMotives runs this again.
						if (SeasonsManager.Enabled)
						{
							FixupSeasonAppropriatenessMotives(SeasonsManager.CurrentSeason);
							if (mSeasonsChangedEventListener == null)
							{
								mSeasonsChangedEventListener = EventTracker.AddListener(EventTypeId.kSeasonTransition, new ProcessEventDelegate(OnSeasonTransition));
							}
							else
							{
								EventTracker.AddListener(mSeasonsChangedEventListener);
							}
						}
						break;
					}
			}
			// Runs for every human age, after the base motives, so the occult manager works on a
			// populated dictionary.
			simDescription.OccultManager.CreateMotives(this.mSim, scorer);
			// With EP9 installed, teens and older get Juiced, and Sims with an academic career
			// also get the two university motives.
			if (GameUtils.IsInstalled(ProductVersion.EP9) && !mSim.SimDescription.IsPet && simDescription.TeenOrAbove)
			{
				CreateMotive(this.mSim, scorer, CommodityKind.Juiced);
				if (mSim.OccupationAsAcademicCareer != null)
				{
					CreateMotive(this.mSim, scorer, CommodityKind.AcademicPerformance);
					CreateMotive(this.mSim, scorer, CommodityKind.UniversityStudy);
				}
			}
			// Energy stays in the dictionary but is disabled, and AlienBrainPower takes its place.
			// RemoveMotive re-enables Energy if AlienBrainPower is later removed.
			if (simDescription.IsAlienEvolved)
			{
				mSim.Motives.DisableMotive(CommodityKind.Energy);
				mSim.Motives.CreateMotive(CommodityKind.AlienBrainPower);
			}
			if (Daycare.IsProblemChildStatic(simDescription.SimDescriptionId))
			{
				mSim.Motives.CreateMotive(CommodityKind.BeDaycareProblemChild);
			}
			// Household pets add one look-after motive per species present, for teens and older
			// only. Children get none.
			bool hasDog = false;
			bool hasHorse = false;
			bool hasCat = false;
			mSim.Household.HasPetsOfType(out hasDog, out hasHorse, out hasCat);
			bool isTeenOrAbove = simDescription.TeenOrAbove;
			if (isTeenOrAbove)
			{
				Motives motives = this.mSim.Motives;
				if (hasDog)
				{
					motives.CreateMotive(CommodityKind.LookAfterDog);
				}
				if (hasCat)
				{
					motives.CreateMotive(CommodityKind.LookAfterCat);
				}
				if (hasHorse)
				{
					motives.CreateMotive(CommodityKind.LookAfterHorse);
				}
			}
		}

		public void RecreateMotives(Sim sim)
		{
			// Clears the desires first, so that none stay behind for motives that are about to be
			// removed.
			sim.Autonomy.InteractionScorer.ClearDesires();
			// Copied to a list because RemoveMotive deletes from mMotives. Deleting while
			// enumerating the live Values collection would throw InvalidOperationException.
			List<Motive> list = new List<Motive>(this.mMotives.Values);
			foreach (Motive motive in list)
			{
				this.RemoveMotive(motive.Commodity);
			}
			// Rebuilds with the Sim's own scorer. Since the dictionary is now empty, every motive
			// the Sim qualifies for is created fresh.
			this.CreateMotives(sim, sim.Autonomy.InteractionScorer);
		}
		#endregion Initialization

		/// <summary>
		/// Runs after loading a Sim.
		/// </summary>
		public void OnLoadFixup()
		{
			// Motives whose tuning is null after their own fixup are collected here and removed
			// after the loop. Removing them during the enumeration of Values would throw.
			List<Motive> list = new List<Motive>();
			foreach (Motive motive in mMotives.Values)
			{
				motive.OnLoadFixup(mSim);
				if (motive.Tuning == null)
				{
					list.Add(motive);
				}
			}
			foreach (Motive motive in list)
			{
				RemoveMotive(motive.Commodity);
			}

			if (Gameflow.sGameLoadedFromWorldFile)
			{
				OnWorldLoadFixUp();
			}

			// Human children and older also get any Universal motive flagged
			// AddIfUniversalOnLoadFixUp that the saved data lacks. CreateMotive skips the ones
			// already present, and nothing is added when there is no scorer.
			if (mSim.IsHuman && mSim.SimDescription.ChildOrAbove)
			{
				InteractionScorer scorer = mSim.Autonomy == null ? null : mSim.Autonomy.InteractionScorer;
				if (scorer != null)
				{
					foreach (CommodityKind commodityKind in CommodityLists.AllMotives)
					{
						MotiveTuning motiveTuning = mSim.GetMotiveTuning(commodityKind);
						if (motiveTuning != null)
						{
							if (motiveTuning.Universal && motiveTuning.AddIfUniversalOnLoadFixUp)
							{
								CreateMotive(this.mSim, scorer, commodityKind);
							}
						}
					}
				}
			}

			// With EP8 installed, the listener is registered or re-added. When seasons are
			// disabled, the season is treated as Spring, so only the spring appropriateness motive
			// is kept.
			if (GameUtils.IsInstalled(ProductVersion.EP8))
			{
				if (mSeasonsChangedEventListener == null)
				{
					mSeasonsChangedEventListener = EventTracker.AddListener(EventTypeId.kSeasonTransition, new ProcessEventDelegate(OnSeasonTransition));
				}
				else
				{
					EventTracker.AddListener(mSeasonsChangedEventListener);
				}
				Season currentSeason = Season.Spring;
				if (SeasonsManager.Enabled)
				{
					currentSeason = SeasonsManager.CurrentSeason;
				}
				FixupSeasonAppropriatenessMotives(currentSeason);
			}
			else
			{
				// Without EP8, any listener kept from a save is detached and cleared, so no season
				// callbacks arrive.
				if (mSeasonsChangedEventListener != null)
				{
					EventTracker.RemoveListener(mSeasonsChangedEventListener);
					mSeasonsChangedEventListener = null;
				}
			}
		}

		/// <summary>
		/// Runs after loading into a world.
		/// </summary>
		public void OnWorldLoadFixUp()
		{
			foreach (Motive motive in mMotives.Values)
			{
				motive.OnWorldLoadFixup(mSim);
			}
		}

		/// <summary>
		/// Removes perma moodlets and sets the timed motives to the values
		/// of their auto satisfy curves for the current hour, offset by each
		/// motive's time delta.
		/// </summary>
		public void SetMotivesToTimedDefaultsAndRemoveBuffs(bool fromTravel)
		{
			BuffManager buffManager = this.mSim.BuffManager;
			if (buffManager != null)
			{
				// Removing a buff changes the collection, so a fresh enumerator is taken after
				// each removal. The loop ends after a pass that finds nothing left to remove.
				IEnumerator<BuffInstance> enumerator = buffManager.Buffs.GetEnumerator();
				while (enumerator.MoveNext())
				{
					BuffInstance instance = enumerator.Current;
					if (instance.PermaMoodlet)
					{
						// During travel, perma moodlets whose buff is marked Travel are kept.
						// Outside travel, every perma moodlet is removed.
						if (!fromTravel || !instance.mBuff.Travel)
						{
							buffManager.RemoveElement(instance.Guid);
							enumerator = buffManager.Buffs.GetEnumerator();
						}
					}
				}
			}

			DateAndTime time = SimClock.CurrentTime();
			float hour = time.Hour;
			for (int i = 0; i < kPermaMotivesChildAndAbove.Length; i++)
			{
				CommodityKind commodityKind = kPermaMotivesChildAndAbove[i];
				Motive motiveInformation = this.GetMotive(commodityKind);
				if (motiveInformation != null && motiveInformation.Tuning != null)
				{
					MotiveSatisfactionCurve curve = motiveInformation.Tuning.AutoSatisfyCurve;
					if (curve != null)
					{
						// Adding 24 before the modulo keeps the hour in 0 to 24 for negative
						// deltas. With a delta of -3 at 1 o'clock, (-3 + 1 + 24) % 24 = 22. With a
						// delta of 5 at 22 o'clock, 51 % 24 = 3.
						float curveHour = (motiveInformation.MotiveTimeDelta + hour + 24f ) % 24f; // Added 24 to prevent negative hours.
						float curveValue = curve.Fx(curveHour);
						// SetValue clamps the curve value to the tuning's Min and Max. The UI is
						// then refreshed immediately, because SetValue alone does not do that.
						SetValue(commodityKind, curveValue);
						UpdateUIValue(commodityKind);
					}
				}
			}
		}

		public void UpdateMotiveLerp(float simMinutesPassed)
		{
			// Only the commodities listed in the switch are lerped. The break falls through to the
			// call after the switch, and the default case skips every other motive.
			List<Motive> list = new List<Motive>(this.mMotives.Values);
			foreach (Motive motive in list)
			{
				CommodityKind commodity = motive.Commodity;
				switch (commodity)
				{
					case CommodityKind.Bladder:
					case CommodityKind.Hunger:
					case CommodityKind.Energy:
					case CommodityKind.Hygiene:
					case CommodityKind.Fun:
					case CommodityKind.Social:
					case CommodityKind.MagicFatigue:
					case CommodityKind.VampireThirst:
					case CommodityKind.AlienBrainPower:
					case CommodityKind.MermaidDermalHydration:
					case CommodityKind.AuraPower:
						break;

					default:
						continue;
				}
				motive.UpdateMotiveLerp(simMinutesPassed);
			}
		}

		/// <summary>
		/// Updates the motives per tick.
		/// 
		/// Takes into account of yield to performance by having a stop watch and counting the 
		/// number updated per Sim.
		/// </summary>
		public void UpdateMotives(float simMinutesPassed, Sim sim)
		{
			// Restarted here so that this Sim's budget starts from zero, whatever the previous
			// caller left on the shared timer.
			sUpdateTimer.Restart();
			int index = 0;
			// Motive.Update takes hours. For example, 30 Sim minutes pass as 0.5.
			float hoursPassed = simMinutesPassed / 60f;
			float simTimeOfDay = SimClock.HoursPassedOfDay;
			// A snapshot, so that changes to mMotives made by other code while this loop yields
			// cannot break the enumeration.
			List<Motive> list = new List<Motive>(this.mMotives.Values);
			foreach (Motive motive in list)
			{
				motive.Update(hoursPassed, simTimeOfDay, sim);
				// Only yield if too much time has passed after a few iterations
				index++;
				// The timer is checked only after every tenth motive. With 25 motives it is
				// checked after the 10th and the 20th, and the loop yields only if more than the 1
				// ms budget has elapsed.
				if (index % kMotivesToUpdatePerTick == 0 && sUpdateTimer.GetElapsedTimeFloat() > kMotivesUpdateTimePerTick)
				{
					Simulator.Sleep(0);
					// The Sim can be destroyed while yielded. In that case the pass stops without
					// updating the rest or raising MotiveChanged.
					if (sim.HasBeenDestroyed)
					{
						return;
					}
					sUpdateTimer.Restart();
				}
			}

			if(mMotiveChanged != null)
				mMotiveChanged();
		}

		#region Motive Interactions

		/// <summary>
		/// Update the motive only if it is defined in the interaction
		/// to update that motive.
		/// </summary>
		public void UpdateFromInteraction(CommodityKind commodity, InteractionInstance interactionInstance)
		{
			// Every output of the tradeoff that matches the commodity is applied. ImmediateDelta
			// changes the value now, clamped, through ChangeValue. First adds the amount as a
			// delta on the interaction, and any other update type is skipped.
			InteractionTuning tuning = interactionInstance.InteractionObjectPair.Tuning;
			if (tuning.mTradeoff != null)
			{
				foreach (CommodityChange commodityChange in tuning.mTradeoff.mOutputs)
				{
					if (commodityChange.Commodity == commodity)
					{
						OutputUpdateType mUpdateType = commodityChange.mUpdateType;
						if (mUpdateType != OutputUpdateType.ImmediateDelta)
						{
							if (mUpdateType != OutputUpdateType.First)
							{
								continue;
							}
							interactionInstance.AddMotiveDelta(commodity, commodityChange.mActualValue);
						}
						else
						{
							ChangeValue(commodity, commodityChange.mActualValue);
						}
					}
				}
			}
		}

		/// <summary>
		/// Consecutive values from -3 to 3, so None is 0 and each arrow count equals its magnitude.
		/// </summary>
		public enum MotiveChangeArrows
		{
			ThreeNegativeArrow = -3,
			TwoNegativeArrow,
			OneNegativeArrow,
			None,
			OnePositiveArrow,
			TwoPositiveArrow,
			ThreePositiveArrow
		}

		/// <summary>
		/// Finds the motive that is scored the highest out of the physical or trait motives.
		/// </summary>
		/// <param name="tradeoff"></param>
		/// <returns></returns>
		public CommodityKind GetPhysicalOrTraitMotive(Tradeoff tradeoff)
		{
			// Only a score strictly above 0 is counted. If every score is 0 or less the result
			// stays None, and on a tie the earlier output wins.
			float max = 0f;
			CommodityKind result = CommodityKind.None;

			foreach (CommodityChange commodityChange in tradeoff.mOutputs)
			{
				// Social, Hygiene and Fun are never candidates, whatever their score.
				if(commodityChange.Commodity != CommodityKind.Social && commodityChange.Commodity != CommodityKind.Hygiene && commodityChange.Commodity != CommodityKind.Fun)
				{
					float score = mSim.Autonomy.InteractionScorer.ScoreCommodityChange(commodityChange);
					if (score > max)
					{
						max = score;
						result = commodityChange.Commodity;
					}
				}
			}

			// A physical motive is returned as is. A trait commodity is returned only if the Sim
			// has that motive, and anything else becomes None.
			if(CommodityTest.IsPhysicalMotive(result))
			{
				return result;
			}
			if(CommodityTest.IsTrait(result))
			{
				if(GetMotive(result) != null)
					return result;
			}
			return CommodityKind.None;
		}
		#endregion

		#region Motive Operations

		public void CreateMotive(CommodityKind commodity)
		{
			// Uses the Sim's own autonomy scorer, so mSim and its Autonomy must be non-null.
			CreateMotive(mSim, mSim.Autonomy.InteractionScorer, commodity);
		}

		public void CreateMotive(Sim s, InteractionScorer scorer, CommodityKind commodity)
		{
			// A duplicate request is ignored. A commodity with no tuning for this Sim is not
			// created at all.
			if (!mMotives.ContainsKey((int)commodity))
			{
				MotiveTuning tuning = s.GetMotiveTuning(commodity);
				if (tuning != null)
				{
					float initialValue = SimClock.HoursPassedOfDay;
					Motive newMotive = new Motive(tuning, initialValue, commodity);
					Desire desire = new Desire(scorer, commodity);
					mMotives[(int)commodity] = newMotive;
				}
			}
		}

		public void RemoveMotive(CommodityKind m)
		{
			// Does nothing when the motive is absent. Otherwise it removes the motive and its
			// desire from the scorer.
			if (mMotives.ContainsKey((int)m))
			{
				mMotives.Remove((int)m);
				Desire desire = mSim.Autonomy.InteractionScorer.GetDesire(m);
				if (desire != null)
				{
					mSim.Autonomy.InteractionScorer.RemoveDesire(desire);
				}

				// Restores Energy, which CreateMotives disabled for evolved aliens when it added
				// AlienBrainPower.
				if (m == CommodityKind.AlienBrainPower)
				{
					Motive energyMotive = GetMotive(CommodityKind.Energy);

					if (energyMotive != null)
					{
						energyMotive.EnableMotive();
					}
				}
			}
		}

		/// <summary>
		/// Calculates the amount of time left until the Sim gets the
		/// given buff (in sim minutes).
		/// 
		/// If the moodlet doesn't appear because the motive doesn't decay,
		/// then return -1.
		/// 
		/// If the Sim currently has the moodlet, then it finds the end of the threshold
		/// used.
		/// </summary>
		public float CalculateTimeLeft(BuffNames buff, CommodityKind commodity)
		{
			// Returns -1 for None, for a missing motive, for zero decay, and when no trigger
			// matches.
			if (commodity == CommodityKind.None)
			{
				return -1;
			}

			Motive m = null;
			if (mMotives.TryGetValue((int)commodity, out m))
			{
				// The decay is treated as a rate per hour, and each result is multiplied by 60 to
				// give Sim minutes. For example, Max 100, value 40 and decay 15 give (60 / 15) *
				// 60 = 240 minutes.
				float decay = m.CalculateDecayValue(SimClock.HoursPassedOfDay, mSim);

				if (decay == 0)
				{
					return -1;
				}

				float currentValue = m.Value;
				
				// If it's fatigued and we want tired, find when fatigued is triggered
				if (buff == BuffNames.Fatigued || buff == BuffNames.PetSkillFatigue)
				{
					// For these buffs, returns the time for the value to climb to the tuning's
					// Max.
					return (m.Tuning.Max - currentValue) / (decay) * 60.0f;
				}
				else if(buff == Sims3.Gameplay.ActorSystems.BuffNames.WellRested)
				{
					// Uses the first trigger whose remove list contains WellRested, and returns
					// the time to fall to that range's upper bound. For example, value 80, bound
					// 50 and decay -10 give (30 / 10) * 60 = 180 minutes.
					foreach (MotiveTuning.MotiveBuffTrigger buffy in m.Tuning.BuffTriggers)
					{
						if(buffy.mRemoveBuff.Count > 0 && buffy.mRemoveBuff.Contains(buff))
						{
							float max = Math.Max(buffy.mTriggerValueEnd, buffy.mTriggerValueStart);
							float half = (currentValue - max) / (-decay) * 60.0f;
							
							return half;
						}
					}
				}
				else if(buff == BuffNames.SqueakyClean || buff == BuffNames.PurrfectlyManicured)
				{
					// Uses the first trigger that adds no buff, measured to the upper bound of its
					// range.
					foreach (MotiveTuning.MotiveBuffTrigger buffy in m.Tuning.BuffTriggers)
					{
						if(buffy.mAddBuff == BuffNames.Undefined)
						{
							float min = Math.Max(buffy.mTriggerValueEnd, buffy.mTriggerValueStart);
							float badge = (currentValue - min) / (-decay) * 60.0f;
							
							return badge;
						}
					}
				}

				// For the trigger that adds the buff, rising decay measures the time to its upper
				// bound and falling decay the time to its lower bound. For example, value 20,
				// range [-60,-20] and decay -8 give (20 - -60) / 8 * 60 = 600 minutes.
				foreach (MotiveTuning.MotiveBuffTrigger buffy in m.Tuning.BuffTriggers)
				{
					if (buffy.mAddBuff == buff)
					{
						float min = Math.Min(buffy.mTriggerValueEnd, buffy.mTriggerValueStart);
						float max = Math.Max(buffy.mTriggerValueEnd, buffy.mTriggerValueStart);
						
						float rate;
						float rateOfChange;
						
						if (decay > 0)
						{
							rate = decay;
							rateOfChange = (max - currentValue) / rate * 60.0f;

							return rateOfChange;
						}
						else if (decay < 0)
						{
							rate = -decay;
							rateOfChange = (currentValue - min) / rate * 60.0f;

							return rateOfChange;
						}   
					}
				}
			}

			return -1;
		}

		#endregion

		#region Moodlets

		public BuffNames GetCurrentMoodlet(CommodityKind commodity)
		{
			BuffManager buffSystem = this.mSim.BuffManager;

			// Energy check
			if (commodity == CommodityKind.Energy)
			{
				// While the Sim is sleepy, the first of these energy buffs it has wins, checked in
				// this fixed order. If it has none, the trigger lookup below runs.
				if (IsSleepy())
				{
					if (buffSystem.HasElement(BuffNames.OrganicCatCreationBuzz))
					{
						return BuffNames.OrganicCatCreationBuzz;
					}
					else if (buffSystem.HasElement(BuffNames.OrganicKonaLiftBuzz))
					{
						return BuffNames.OrganicKonaLiftBuzz;
					}
					else if (buffSystem.HasElement(BuffNames.OrganicOldJoeBuzz))
					{
						return BuffNames.OrganicOldJoeBuzz;
					}
					else if (buffSystem.HasElement(BuffNames.OrganicSlappucinoBuzz))
					{
						return BuffNames.OrganicSlappucinoBuzz;
					}
					else if (buffSystem.HasElement(BuffNames.OrganicMidnightMudBuzz))
					{
						return BuffNames.OrganicMidnightMudBuzz;
					}
					else if (buffSystem.HasElement(BuffNames.Buzzed))
						return BuffNames.Buzzed;
					else if (this.mSim.BuffManager.HasElement(BuffNames.HadANiceNap))
						return BuffNames.HadANiceNap;
					else if (buffSystem.HasElement(BuffNames.Pumped))
						return BuffNames.Pumped;
					else if (buffSystem.HasElement(BuffNames.WideAwake))
						return BuffNames.WideAwake;
					else if (buffSystem.HasElement(BuffNames.HerbGinseng))
						return BuffNames.HerbGinseng;
				}
			}

			Motive m = null;
			if (mMotives.TryGetValue((int)commodity, out m))
			{
				// Truncated toward zero, so -40.7 is compared as -40.
				int value = (int)m.Value;

				foreach (MotiveTuning.MotiveBuffTrigger buffy in m.Tuning.BuffTriggers)
				{
					// A trigger matches if the Sim already has its buff, or if the value lies in
					// its range and its buff is a perma moodlet. The first match in tuning order
					// is returned, and Undefined is returned if nothing matches.
					if (buffSystem.HasElement(buffy.mAddBuff) || (value <= Math.Max(buffy.mTriggerValueEnd, buffy.mTriggerValueStart)
						&& value >= Math.Min(buffy.mTriggerValueEnd, buffy.mTriggerValueStart)
						&& buffSystem.IsPermaMoodlet(buffy.mAddBuff)))
					{
						return buffy.mAddBuff;
					}
				}
			}

			return BuffNames.Undefined;
		}

		/// <summary>
		/// Gets the amount of time until the sim would be considered in Mood Distress
		/// for a perma moodlet whose motive buff trigger reaches -100.
		/// </summary>
		public float GetTimeUntilMoodDistress(CommodityKind commodity)
		{
			Motive motive = null;
			if (mMotives.TryGetValue((int)commodity, out motive))
			{
				// Only triggers with one bound at exactly -100 are considered, and only those
				// whose buff is a perma moodlet.
				int value = (int)motive.Value;
				foreach (MotiveTuning.MotiveBuffTrigger buffyTrigger in motive.Tuning.BuffTriggers)
				{
					// We don't know which of the trigger value start and end is the bound.
					if (buffyTrigger.mTriggerValueEnd == -100 || buffyTrigger.mTriggerValueStart == -100)
					{
						if(mSim.BuffManager.IsPermaMoodlet(buffyTrigger.mAddBuff))
						{
							float max = Math.Max(buffyTrigger.mTriggerValueEnd, buffyTrigger.mTriggerValueStart);
							float min = Math.Min(buffyTrigger.mTriggerValueEnd, buffyTrigger.mTriggerValueStart);

							// A value already inside the range returns 0. The same 0 is returned
							// when there is no motive or no such trigger.
							if(value >= min && value <= max)
							{
								return 0;
							}

							// The distance to the upper bound divided by the motive's Delta. For
							// example, value 20, max -60 and Delta -8 give -80 / -8 = 10.
							float diff = max - value;
							return diff / motive.Delta;
						}
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// Returns the energy motive value when sim goes from full to sleepy.
		/// Failing to find that, return 0.
		/// </summary>
		/// <returns></returns>
		public float EnergyFromFullToSleepy()
		{
			Motive motive = null;
			if (mMotives.TryGetValue((int)CommodityKind.Energy, out motive))
			{
				// Humans use the Sleepy trigger and pets the SleepyPet trigger. For example, Max
				// 100 and an upper bound of -20 return 120.
				foreach (MotiveTuning.MotiveBuffTrigger buffyTrigger in motive.Tuning.BuffTriggers)
				{
					if(!mSim.IsPet && buffyTrigger.mAddBuff == BuffNames.Sleepy)
						return GetMax(CommodityKind.Energy) - Math.Max(buffyTrigger.mTriggerValueEnd, buffyTrigger.mTriggerValueStart);
					else if(mSim.IsPet && buffyTrigger.mAddBuff == BuffNames.SleepyPet)
						return GetMax(CommodityKind.Energy) - Math.Max(buffyTrigger.mTriggerValueEnd, buffyTrigger.mTriggerValueStart);
				}
			}

			return 0;
		}
		#region Sleepy
		/// <summary>
		/// Is the Sim at the point of being able to go to bed?
		/// </summary>
		/// <returns></returns>
		public bool IsSleepy()
		{
			Motive motive = null;
			if(mMotives.TryGetValue((int)CommodityKind.Energy, out motive))
			{
				// The first trigger whose range holds the value and whose buff is defined decides
				// the answer. True only if that buff is one of the three sleepy stages for the
				// Sim's kind.
				int value2 = (int)motive.Value;
				foreach (MotiveTuning.MotiveBuffTrigger buffy in motive.Tuning.BuffTriggers)
				{
					if (value2 <= Math.Max(buffy.mTriggerValueEnd, buffy.mTriggerValueStart) && 
						value2 >= Math.Min(buffy.mTriggerValueEnd, buffy.mTriggerValueStart) &&
						buffy.mAddBuff != BuffNames.Undefined)
					{
						if(mSim.IsPet)
						{
							return buffy.mAddBuff == BuffNames.SleepyPet || buffy.mAddBuff == BuffNames.TiredPet || buffy.mAddBuff == BuffNames.ExhaustedPet;
						}
						else
						{
							return buffy.mAddBuff == BuffNames.Sleepy || buffy.mAddBuff == BuffNames.Tired || buffy.mAddBuff == BuffNames.Exhausted;
						}
					}
				}
			}

			return false;
		}
		#endregion

		/// <summary>
		/// Do you need brain power?
		/// </summary>
		/// <returns></returns>
		public bool NeedsBrainPower()
		{
			return true;
		}

		/// <summary>
		/// Are you stuffed?
		/// </summary>
		/// <returns></returns>
		public bool IsFullEnoughForStuffedBuff()
		{
			CommodityKind mComm;
			// Young adult and older vampires are judged by VampireThirst, and everyone else, teen
			// vampires included, by Hunger. A missing motive reads 0.
			if(!this.mSim.SimDescription.IsVampire || !this.mSim.SimDescription.YoungAdultOrAbove)
				mComm = CommodityKind.Hunger;
			else
				mComm = CommodityKind.VampireThirst;
				
			return GetValue(mComm) >= BuffStuffed.MotiveValueForStuffed;
		}

		public bool IsHungry()
		{
			Motive motive = null;
			if(mMotives.TryGetValue((int)CommodityKind.Hunger, out motive))
			{
				foreach (MotiveTuning.MotiveBuffTrigger buffy in motive.Tuning.BuffTriggers)
				{
					// The first trigger whose range holds the value decides, even when its buff is
					// Undefined, in which case the result is false. Unlike IsSleepy, undefined
					// buffs are not skipped.
					if (motive.Value <= Math.Max(buffy.mTriggerValueEnd, buffy.mTriggerValueStart) && 
						motive.Value >= Math.Min(buffy.mTriggerValueEnd, buffy.mTriggerValueStart))
					{
						if(mSim.IsPet)
						{
							return buffy.mAddBuff == BuffNames.HungryPet || buffy.mAddBuff == BuffNames.VeryHungryPet || buffy.mAddBuff == BuffNames.StarvingPet;
						}
						else
						{
							return buffy.mAddBuff == BuffNames.Hungry || buffy.mAddBuff == BuffNames.VeryHungry || buffy.mAddBuff == BuffNames.Starving;
						}
					}
				}
			}

			return false;
		}

		public bool IsVampireThirsty()
		{
			Motive motive = null;
			if(mMotives.TryGetValue((int)CommodityKind.VampireThirst, out motive))
			{
				foreach (MotiveTuning.MotiveBuffTrigger buffy in motive.Tuning.BuffTriggers)
				{
					// The first trigger whose range holds the value decides, with no separate pet
					// branch.
					if (motive.Value <= Math.Max(buffy.mTriggerValueEnd, buffy.mTriggerValueStart) &&
						motive.Value >= Math.Min(buffy.mTriggerValueEnd, buffy.mTriggerValueStart))
					{
						return buffy.mAddBuff == BuffNames.Thirsty || buffy.mAddBuff == BuffNames.VeryThirsty || buffy.mAddBuff == BuffNames.MadlyThirsty;
					}
				}
			}
			
			return false;
		}

		public void SetDecay(CommodityKind c, bool decay)
		{
			Motive m = null;
			if (mMotives.TryGetValue((int)c, out m))
			{
				m.SetDecay(decay);
			}
		}

		/// <summary>
		/// Determines if the sim is lonely.
		/// </summary>
		public bool IsLonely()
		{
			Motive motive = null;
			if(mMotives.TryGetValue((int)CommodityKind.Social, out motive))
			{
				foreach (MotiveTuning.MotiveBuffTrigger buffy in motive.Tuning.BuffTriggers)
				{
					// The same first-match rule as IsHungry, with separate buff names for pets and
					// humans.
					if (motive.Value <= Math.Max(buffy.mTriggerValueEnd, buffy.mTriggerValueStart) && 
						motive.Value >= Math.Min(buffy.mTriggerValueEnd, buffy.mTriggerValueStart))
					{
						if(mSim.IsPet)
						{
							return buffy.mAddBuff == BuffNames.LonelyPet || buffy.mAddBuff == BuffNames.DesolatePet;
						}
						else
						{
							return buffy.mAddBuff == BuffNames.Lonely || buffy.mAddBuff == BuffNames.Desolate;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Makes the Sim lonely.
		/// </summary>
		public void SetLonely()
		{
			Motive motive = null;
			if(mMotives.TryGetValue((int)CommodityKind.Social, out motive))
			{
				foreach (MotiveTuning.MotiveBuffTrigger buffy in motive.Tuning.BuffTriggers)
				{
					if (buffy.mAddBuff == BuffNames.Lonely && !mSim.IsPet)
					{
						// Sets the value to the middle of the Lonely range, calling
						// Motive.SetValue directly, so the Min and Max clamp in this class is not
						// applied. For example, a range from -40 to -80 gives -60.
						motive.SetValue(mSim, (buffy.mTriggerValueEnd + buffy.mTriggerValueStart) / 2, 0.01f);
					}
					else if (buffy.mAddBuff == BuffNames.LonelyPet && mSim.IsPet)
					{
						motive.SetValue(mSim, (buffy.mTriggerValueEnd + buffy.mTriggerValueStart) / 2, 0.01f);
					}
				}
			}
		}

		/// <summary>
		/// Makes the Sim exhausted.
		/// </summary>
		public void SetExhausted()
		{
			Motive motive = null;
			if(mMotives.TryGetValue((int)CommodityKind.Energy, out motive))
			{
				foreach (MotiveTuning.MotiveBuffTrigger buffy in motive.Tuning.BuffTriggers)
				{
					if (!mSim.IsPet && buffy.mAddBuff == BuffNames.Exhausted)
					{
						// Sets Energy to the upper bound of the Exhausted range, the highest value
						// that still lies inside it. If several triggers match, the last one
						// applied wins.
						motive.SetValue(mSim, Math.Max(buffy.mTriggerValueEnd, buffy.mTriggerValueStart), 0.01f);
					}
					else if (mSim.IsPet && buffy.mAddBuff == BuffNames.ExhaustedPet)
					{
						motive.SetValue(mSim, Math.Max(buffy.mTriggerValueEnd, buffy.mTriggerValueStart), 0.01f);
					}
				}
			}
		}

		/// <summary>
		/// Lerps the given motive to be max in the time given.
		/// </summary>
		public void LerpToFill(InteractionInstance instance, CommodityKind kind, float time)
		{
			// The gap to Max divided by time, times 60, becomes the delta rate. For example, Max
			// 100, value 40 and time 30 give 60 / 30 * 60 = 120.
			float res = ((GetMax(kind) - GetValue(kind)) / time) * 60.0f;
			instance.AddMotiveDelta(kind, res);
		}

		/// <summary>
		/// Tries to grow a permanent moodlet in the given commodity kind.
		/// </summary>
		public bool CheatPermaMoodlet(CommodityKind kind, bool improve)
		{
			MotiveTuning.MotiveBuffTrigger trigger = null;
			MotiveTuning.MotiveBuffTrigger currentTrigger = null;
			Motive motive = null;
			if (this.mMotives.TryGetValue((int)kind, out motive))
			{
				float min;
				float max;
				foreach (MotiveTuning.MotiveBuffTrigger motiveBuffTrigger in motive.Tuning.BuffTriggers)
				{
					min = Math.Min(motiveBuffTrigger.mTriggerValueStart, motiveBuffTrigger.mTriggerValueEnd);
					max = Math.Max(motiveBuffTrigger.mTriggerValueStart, motiveBuffTrigger.mTriggerValueEnd);
					if (improve)
					{
						// When improving, the code picks the trigger with the lowest lower bound
						// that is still above the current value, which is the next range up.
						if (min > motive.Value && (trigger == null || min <= Math.Min(trigger.mTriggerValueEnd, trigger.mTriggerValueStart)))
						{
							trigger = motiveBuffTrigger;
						}
					}
					else if (max < motive.Value)
					{
						// When worsening, the code picks the trigger with the highest upper bound
						// that is still below the current value, which is the next range down.
						if (trigger == null || max >= Math.Max(trigger.mTriggerValueEnd, trigger.mTriggerValueStart))
						{
							trigger = motiveBuffTrigger;
						}
					}
					if (motive.Value >= min && motive.Value <= max)
					{
						currentTrigger = motiveBuffTrigger;
					}
				}
				// At the top or bottom there is no next range, so the range holding the current
				// value is used instead. The value is then pushed to its edge.
				if (trigger == null)
				{
					trigger = currentTrigger;
				}
				if (trigger != null)
				{
					if (improve)
					{
						// For example, with ranges [-100,-50], [-50,0] and [0,50] and a value of
						// 10, improving finds no higher range, falls back to [0,50] and sets 50.
						// Worsening picks [-50,0] and sets -50.
						SetValue(kind, Math.Max(trigger.mTriggerValueEnd, trigger.mTriggerValueStart));
					}
					else
					{
						SetValue(kind, Math.Min(trigger.mTriggerValueEnd, trigger.mTriggerValueStart));
					}
					return true;
				}
			}
			return false;
		}

		#endregion Moodlets

		#region Accessors and Mutators
		public float GetValue(CommodityKind commodity)
		{
			Motive motive = null;
			if (mMotives.TryGetValue((int)commodity, out motive))
			{
				// A missing motive reads 0, the same as a real zero, so use HasMotive to tell the
				// two apart.
				return motive.Value;
			}
			else
			{
				return 0f;
			}
		}

		public void ChangeValue(CommodityKind motive, float delta)
		{
			// Has no effect on a missing motive, because SetValue ignores it.
			float val = GetValue(motive);
			SetValue(motive, val + delta);
		}

		public void ChangeValue(CommodityKind motive, float delta, UpdateAboveAndBelowZeroType aboveAndBelow)
		{
			float currentVal = GetValue(motive);
			float newVal = currentVal + delta;

			switch (aboveAndBelow)
			{
				// Any result below zero becomes 0, even when the value was already below zero. For
				// example, -20 with a delta of +5 gives 0, not -15.
				case UpdateAboveAndBelowZeroType.DontDecreaseBelowZero:
					if (newVal < 0)
					{
						newVal = 0;
					}
					break;

				case UpdateAboveAndBelowZeroType.DontIncreaseAboveZero:
					if (newVal > 0)
					{
						newVal = 0;
					}
					break;
			}

			SetValue(motive, newVal);
		}

		public void CheatValue(CommodityKind commodity, float value)
		{
			// Unlike SetValue, it also pushes the new value to the UI.
			SetValue(commodity, value);
			UpdateUIValue(commodity);
		}

		public void SetValue(CommodityKind commodity, float value)
		{
			Motive motive = null;
			mMotives.TryGetValue((int)commodity, out motive);

			if (motive != null)
			{
				// The value is clamped to the tuning's range before it is stored. For example, 130
				// with Max 100 stores 100, and the update is reported as one hour.
				if (value > motive.Tuning.Max)
				{
					value = motive.Tuning.Max;
				}
				
				if (value < motive.Tuning.Min)
				{
					value = motive.Tuning.Min;
				}

				motive.SetValue(mSim, value, 1);
			}
		}

		public void SetValue(CommodityKind commodity, float value, float hoursPassed)
		{
			Motive motive = null;
			mMotives.TryGetValue((int)commodity, out motive);

			if (motive != null)
			{
				if (value > motive.Tuning.Max)
				{
					value = motive.Tuning.Max;
				}

				if (value < motive.Tuning.Min)
				{
					value = motive.Tuning.Min;
				}

				// The same clamp as the two-argument overload, but the caller's hoursPassed is
				// passed on.
				motive.SetValue(mSim, value, hoursPassed);
			}
		}

		/// <summary>
		/// Freezes the motive, but lerps to the ideal motive
		/// value given the current timestamp.
		/// </summary>
		public void FreezeDecay(CommodityKind commodity, bool setToIdeal)
		{
			Motive motive = null;
			mMotives.TryGetValue((int)commodity, out motive);

			if (motive != null)
			{
				motive.FreezeDecay(setToIdeal);
			}
		}

		/// <summary>
		/// Restores the decay back to what it was before
		/// we froze it.
		/// 
		/// Will only do something if the motive was frozen
		/// earlier, otherwise it will do nothing.
		/// </summary>
		public void RestoreDecay(CommodityKind commodity)
		{
			Motive motive = null;
			mMotives.TryGetValue((int)commodity, out motive);

			if (motive != null)
			{
				motive.RestoreDecay();
			}
		}

		/// <summary>
		/// Prevents the given motive from being updated.
		/// </summary>
		public void DisableMotive(CommodityKind commodity)
		{
			Motive motive = null;
			mMotives.TryGetValue((int)commodity, out motive);

			if (motive != null)
			{
				motive.DisableMotive();
			}
		}

		/// <summary>
		/// Turns on the given motive so that it can be updated.
		/// </summary>
		public void EnableMotive(CommodityKind commodity)
		{
			Motive motive = null;
			mMotives.TryGetValue((int)commodity, out motive);

			if (motive != null)
			{
				motive.EnableMotive();
			}
		}

		private void UpdateUIValue(CommodityKind commodity)
		{
			Motive motive = null;
			mMotives.TryGetValue((int)commodity, out motive);

			if (motive != null)
			{
				// Used by CheatValue and SetMotivesToTimedDefaultsAndRemoveBuffs, which change
				// values outside the normal update.
				motive.UpdateUIValue();
			}
		}

		public bool IsMax(CommodityKind commodityKind)
		{
			// A motive the Sim does not have counts as maxed, so this returns true.
			bool isMax = true;

			Motive motive = GetMotive(commodityKind);
			if (motive != null)
			{
				isMax = GetValue(commodityKind) >= motive.Tuning.Max;
			}

			return isMax;
		}
		#endregion

		#region Stress Exit Operations

		public bool InMotiveDistress
		{
			get
			{
				return MotiveInDistress != null;
			}
		}

		public BuffInstance MotiveInDistress
		{
			get
			{
				// Returns the first buff, in the buff manager's order, that is both a perma
				// moodlet and extreme.
				foreach (BuffInstance instance in mSim.BuffManager.Buffs)
				{
					if (instance.mBuff.PermaMoodlet && instance.mBuff.IsExtreme)
					{
						return instance;
					}
				}
				return null;
			}
		}

        public bool HasMotive(CommodityKind motive)
        {
            return mMotives.ContainsKey((int)motive);
        }

        public Motive GetMotive(CommodityKind motive)
        {
            Motive m = null;
            mMotives.TryGetValue((int)motive, out m);
            return m;
        }

        public float GetMotiveValue(CommodityKind motive)
        {
            Motive m = null;
            mMotives.TryGetValue((int)motive, out m);

            if (m != null)
            {
                return m.Value;
            }

            return 0.0f;
        }

		public void UpdateWhenTuningsChange()
		{
			foreach(KeyValuePair<int, Motive> kvp in this.mMotives)
			{
				// Swaps each motive's tuning in place, which leaves the dictionary's keys
				// untouched. A motive whose tuning becomes null stays in the dictionary here.
				kvp.Value.Tuning = this.mSim.GetMotiveTuning((CommodityKind)kvp.Key);
			}
		}

		public bool SimIsAWereWolf()
		{
			if (mSim != null)
			{
				// The werewolf trait, or a Lycanthropy skill at its maximum level, counts. A null
				// mSim returns false.
				if (mSim.HasTrait(TraitNames.LycanthropyWerewolf))
				{
					return true;
				}

				if (mSim.SkillManager.GetElement(SkillNames.Lycanthropy) != null)
				{
					if (mSim.SkillManager.GetElement(SkillNames.Lycanthropy).ReachedMaxLevel())
					{
						return true;
					}
				}
			}
			return false;
		}

		public IEnumerable<Motive> AllMotives
		{
			get
			{
				// A live view of the dictionary's values. Adding or removing motives while a
				// caller enumerates it throws.
				return mMotives.Values;
			}
		}

		/// <summary>
		/// Builds a sorted listing of the Sim's motives and their values.
		/// </summary>
		public string MotiveLogInformation()
		{
			StringBuilder builder = new StringBuilder();
			builder.AppendFormat("\n Motive Information for: {0}", mSim.FullName);
			List<string> lines = new List<string>();
			foreach (Motive motive in AllMotives)
			{
				// Insatiable motives show "--" in place of a number. Lines are sorted by their
				// text, so by motive name.
				if (motive.Tuning != null && motive.Tuning.Insatiable)
				{
					lines.Add(string.Format("\n {0}: --", motive.ToString()));
				}
				else
				{
					lines.Add(string.Format("\n {0}: {1}", motive.ToString(), motive.Value));
				}
			}
			lines.Sort();
			foreach (string line in lines)
			{
				builder.Append(line);
			}
			return builder.ToString();
		}

		#endregion

		#region Seasons

		private ListenerAction OnSeasonTransition(Event e)
		{
			// Removes itself when the Sim or its autonomy is gone or EP8 is not installed. The
			// field is cleared so that a later setup registers a new listener.
			if (mSim == null || mSim.Autonomy == null || !GameUtils.IsInstalled(ProductVersion.EP8))
			{
				mSeasonsChangedEventListener = null;
				return ListenerAction.Remove;
			}
			SeasonTransitionEvent seasonEvent = e as SeasonTransitionEvent;
			// Events that are not season transitions are ignored, but the listener is kept.
			if (seasonEvent != null)
			{
				FixupSeasonAppropriatenessMotives(seasonEvent.CurrentSeason);
			}
			return ListenerAction.Keep;
		}

		/// <summary>
		/// Keeps only the season appropriateness motive of the current season.
		/// </summary>
		private void FixupSeasonAppropriatenessMotives(Season currentSeason)
		{
			int seasonIndex = SeasonsManager.GetIndexFromSeason(currentSeason);
			// Stops early without autonomy, because CreateMotive reads the autonomy scorer.
			if (mSim.Autonomy == null)
			{
				return;
			}
			// For example, a season index of 2 keeps WinterAppropriateness and removes the other
			// three.
			for (int i = 0; i < kSeasonAppropriatenessCommodities.Length; i++)
			{
				if (i == seasonIndex)
				{
					CreateMotive(kSeasonAppropriatenessCommodities[i]);
				}
				else
				{
					RemoveMotive(kSeasonAppropriatenessCommodities[i]);
				}
			}
		}

		#endregion

		#region Stress Exit Tests

		/// <summary>
		/// Determines if the sim needs to exit an interaction because of stress.
		/// </summary>
		/// <returns></returns>
		public bool StressExitCheck()
		{
			// Local copies start at the plain thresholds, so the trait-resistant set can replace
			// them all at once.
			float stressExitBladder = kStressExitBladder;
			float stressExitEnergy = kStressExitEnergy;
			float stressExitFun = kStressExitFun;
			float stressExitHunger = kStressExitHunger;
			float stressExitSocial = kStressExitSocial;
			float stressExitAlienBrainPower = kStressExitAlienBrainPower;
			float stressExitSimTemperatureCold = kStressExitSimTemperatureCold;
			float stressExitSimTemperatureHot = kStressExitSimTemperatureHot;
			float stressExitBatteryPower = kStressExitBatteryPower;
			float stressExitMaintenence = kStressExitMaintenence;
			Motives simMotives = this.mSim.Motives;
			// Reads CurrentInteraction without a null check, so the Sim must be running an
			// interaction.
			if (this.mSim.HasTrait(TraitNames.Neat) && this.mSim.CurrentInteraction.InteractionDefinition is CleanableComponent.ICleaningInteractionDefinition){
				stressExitBladder = kStressExitTraitResistantBladder;
				stressExitEnergy = kStressExitTraitResistantEnergy;
				stressExitFun = kStressExitTraitResistantFun;
				stressExitHunger = kStressExitTraitResistantHunger;
				stressExitSocial = kStressExitTraitResistantSocial;
				stressExitAlienBrainPower = kStressExitTraitResistantAlienBrainPower;
				stressExitSimTemperatureCold = kStressExitTraitResistantSimTemperatureCold;
				stressExitSimTemperatureHot = kStressExitTraitResistantSimTemperatureHot;
				stressExitBatteryPower = kStressExitTraitResistantBatteryPower;
				stressExitMaintenence = kStressExitTraitResistantMaintenence;
			}
			
			// The checks run in a fixed order. The first one that fails queues one hidden
			// MotiveFail at user-directed priority as the next interaction and returns true. A
			// motive the current interaction is already satisfying never fails.
			if (simMotives.GetValue(CommodityKind.Bladder) <= stressExitBladder && !this.mSim.CurrentInteraction.IsInteractionProvidingSatiableMotive(CommodityKind.Bladder))
			{
				Sim.MotiveFail motiveFail = Sim.MotiveFail.Singleton.CreateInstance(this.mSim, this.mSim, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, false) as Sim.MotiveFail;
				motiveFail.MotiveFailReaction = ReactionTypes.MotiveFailBladder;
				motiveFail.BalloonIcon = "balloon_moodlet_hasToPee";
				motiveFail.Hidden = true;
				this.mSim.InteractionQueue.AddNext(motiveFail);
				return true;
			}
			
			// Energy is also excused while the Sim has buffs that prevent sleepiness.
			if (simMotives.GetValue(CommodityKind.Energy) <= stressExitEnergy && !this.mSim.CurrentInteraction.IsInteractionProvidingSatiableMotive(CommodityKind.Energy) && !this.mSim.HasBuffsToPreventSleepiness())
			{
				Sim.MotiveFail motiveFail = Sim.MotiveFail.Singleton.CreateInstance(this.mSim, this.mSim, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, false) as Sim.MotiveFail;
				motiveFail.MotiveFailReaction = ReactionTypes.MotiveFailEnergy;
				motiveFail.BalloonIcon = "balloon_moodlet_tired";
				motiveFail.Hidden = true;
				this.mSim.InteractionQueue.AddNext(motiveFail);
				return true;
			}
			
			if (simMotives.GetValue(CommodityKind.Fun) <= stressExitFun && !this.mSim.CurrentInteraction.IsInteractionProvidingSatiableMotive(CommodityKind.Fun))
			{
				Sim.MotiveFail motiveFail = Sim.MotiveFail.Singleton.CreateInstance(this.mSim, this.mSim, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, false) as Sim.MotiveFail;
				motiveFail.MotiveFailReaction = ReactionTypes.TantrumIntense;
				motiveFail.BalloonIcon = "balloon_moodlet_stressed";
				motiveFail.Hidden = true;
				this.mSim.InteractionQueue.AddNext(motiveFail);
				return true;
			}
			
			if (simMotives.GetValue(CommodityKind.Hunger) <= stressExitHunger && !this.mSim.CurrentInteraction.IsInteractionProvidingSatiableMotive(CommodityKind.Hunger))
			{
				Sim.MotiveFail motiveFail = Sim.MotiveFail.Singleton.CreateInstance(this.mSim, this.mSim, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, false) as Sim.MotiveFail;
				motiveFail.MotiveFailReaction = ReactionTypes.MotiveFailHunger;
				motiveFail.BalloonIcon = "balloon_moodlet_veryHungry";
				motiveFail.Hidden = true;
				this.mSim.InteractionQueue.AddNext(motiveFail);
				return true;
			}
			
			if (simMotives.GetValue(CommodityKind.Social) <= stressExitSocial && !this.mSim.CurrentInteraction.IsInteractionProvidingSatiableMotive(CommodityKind.Social))
			{
				Sim.MotiveFail motiveFail = Sim.MotiveFail.Singleton.CreateInstance(this.mSim, this.mSim, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, false) as Sim.MotiveFail;
				motiveFail.MotiveFailReaction = ReactionTypes.MotiveFailSocial;
				motiveFail.BalloonIcon = "balloon_moodlet_desolate";
				motiveFail.Hidden = true;
				this.mSim.InteractionQueue.AddNext(motiveFail);
				return true;
			}
			
			// Horse thirst always uses its plain threshold, even when the trait-resistant set is
			// active.
			if (this.mSim.IsHorse && simMotives.GetValue(CommodityKind.HorseThirst) <= kStressExitHorseThirst && !this.mSim.CurrentInteraction.IsInteractionProvidingSatiableMotive(CommodityKind.HorseThirst))
			{
				Sim.MotiveFail motiveFail = Sim.MotiveFail.Singleton.CreateInstance(this.mSim, this.mSim, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, false) as Sim.MotiveFail;
				motiveFail.MotiveFailReaction = ReactionTypes.MotiveFailureHorseThirst;
				ResourceKey keyFromItem = ResourceKey.CreatePNGKey("w_buy_water_trough", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP5));
				motiveFail.IconTumbnailKey = new ThumbnailKey(keyFromItem, ThumbnailSize.Medium);
				motiveFail.Hidden = true;
				this.mSim.InteractionQueue.AddNext(motiveFail);
				return true;
			}
			
			// Aliens low on brain power reuse the energy failure reaction and the tired balloon.
			if (this.mSim.SimDescription.IsAlien && simMotives.GetValue(CommodityKind.AlienBrainPower) <= stressExitAlienBrainPower && !this.mSim.CurrentInteraction.IsInteractionProvidingSatiableMotive(CommodityKind.AlienBrainPower))
			{
				Sim.MotiveFail motiveFail = Sim.MotiveFail.Singleton.CreateInstance(this.mSim, this.mSim, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, false) as Sim.MotiveFail;
				motiveFail.MotiveFailReaction = ReactionTypes.MotiveFailEnergy;
				motiveFail.BalloonIcon = "balloon_moodlet_tired";
				motiveFail.Hidden = true;
				this.mSim.InteractionQueue.AddNext(motiveFail);
				return true;
			}
			
			if (this.mSim.SimDescription.IsEP11Bot)
			{
				if (simMotives.GetValue(CommodityKind.BatteryPower) <= stressExitBatteryPower && !this.mSim.CurrentInteraction.IsInteractionProvidingSatiableMotive(CommodityKind.BatteryPower))
				{
					Sim.MotiveFail motiveFail = Sim.MotiveFail.Singleton.CreateInstance(this.mSim, this.mSim, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, false) as Sim.MotiveFail;
					motiveFail.MotiveFailReaction = ReactionTypes.MotiveFailBatteryPower;
					motiveFail.BalloonIcon = "ep11_balloon_battery_low";
					motiveFail.Hidden = true;
					this.mSim.InteractionQueue.AddNext(motiveFail);
					return true;
				}
				
				if (simMotives.GetValue(CommodityKind.Maintenence) <= stressExitMaintenence && !this.mSim.CurrentInteraction.IsInteractionProvidingSatiableMotive(CommodityKind.Maintenence))
				{
					Sim.MotiveFail motiveFail = Sim.MotiveFail.Singleton.CreateInstance(this.mSim, this.mSim, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, false) as Sim.MotiveFail;
					motiveFail.MotiveFailReaction = ReactionTypes.MotiveFailMaintenence;
					motiveFail.BalloonIcon = "ep11_balloon_maintenance_low";
					motiveFail.Hidden = true;
					this.mSim.InteractionQueue.AddNext(motiveFail);
					return true;
				}
			}
			
			if (GameUtils.IsInstalled(ProductVersion.EP8))
			{
				float value = simMotives.GetValue(CommodityKind.Temperature);
				// A value of -85 or lower fails as cold, and 85 or higher as hot. The sign of the
				// value picks the reaction and the balloon.
				if ((value <= stressExitSimTemperatureCold || value >= stressExitSimTemperatureHot) && !this.mSim.CurrentInteraction.IsInteractionProvidingSatiableMotive(CommodityKind.Temperature))
				{
					Sim.MotiveFail motiveFail = Sim.MotiveFail.Singleton.CreateInstance(this.mSim, this.mSim, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, false) as Sim.MotiveFail;
					motiveFail.MotiveFailReaction = (value > 0f) ? ReactionTypes.MotiveFailTooHot : ReactionTypes.MotiveFailTooCold;
					motiveFail.BalloonIcon = ((value > 0f) ? "ep8_balloon_sweatingprofusely" : "ep8_balloon_moodlet_teethchattering");
					motiveFail.Hidden = true;
					this.mSim.InteractionQueue.AddNext(motiveFail);
					return true;
				}
			}
			// A strong negative mood returns true without queuing anything.
			if (this.mSim.MoodManager.IsInStrongNegativeMood)
			{
				return true;
			}
			return false;
		}

		public bool StressInteractionTest()
		{
			// With no tradeoff, no commodity is excused, so any failing threshold makes this true.
			return this.StressInteractionTestPrivate(null) != CommodityKind.None;
		}

		public bool StressInteractionTest(ref GreyedOutTooltipCallback greyedOutTooltipCallback, Tradeoff tradeoff)
		{
			GreyedOutTooltipCallback callback = null;
			string failureText = null;
			// BatteryPower and Maintenence have no case here, so for them this overload returns
			// false and leaves the callback unchanged.
			switch (this.StressInteractionTestPrivate(tradeoff))
			{
				case CommodityKind.Bladder:
					failureText = Localization.LocalizeString(this.mSim.IsFemale, "Gameplay/Actors/Sim:BladderFailureTooltip", new object[0]);
					break;
				case CommodityKind.Energy:
					failureText = Localization.LocalizeString(this.mSim.IsFemale, "Gameplay/Actors/Sim:EnergyFailureTooltip", new object[0]);
					break;
				case CommodityKind.Fun:
					failureText = Localization.LocalizeString(this.mSim.IsFemale, "Gameplay/Actors/Sim:FunFailureTooltip", new object[0]);
					break;
				case CommodityKind.Hunger:
					failureText = Localization.LocalizeString(this.mSim.IsFemale, "Gameplay/Actors/Sim:HungerFailureTooltip", new object[0]);
					break;
				case CommodityKind.Social:
					failureText = Localization.LocalizeString(this.mSim.IsFemale, "Gameplay/Actors/Sim:SocialFailureTooltip", new object[0]);
					break;
				case CommodityKind.Temperature:
					if (this.GetValue(CommodityKind.Temperature) < 0f)
					{
						failureText = Localization.LocalizeString(this.mSim.IsFemale, "Gameplay/Actors/Sim:SimTooColdFailureTooltip", new object[0]);
					}
					else
					{
						failureText = Localization.LocalizeString(this.mSim.IsFemale, "Gameplay/Actors/Sim:SimTooHotFailureTooltip", new object[0]);
					}
					break;
				case CommodityKind.AlienBrainPower:
					failureText = Localization.LocalizeString(this.mSim.IsFemale, "Gameplay/Actors/Sim:AlienBrainPowerFailureTooltip", new object[0]);
					break;
				case CommodityKind.HorseThirst:
					failureText = Localization.LocalizeString(this.mSim.IsFemale, "Gameplay/Actors/Sim:HorseThirstFailureTooltip", new object[0]);
					break;
				default:
					break;
			}
			if (failureText != null)
			{
				// The lambda captures failureText and returns the localized tooltip whenever the
				// greyed-out option asks for it.
				greyedOutTooltipCallback = (callback ?? (callback = (() => failureText)));
				return true;
			}
			return false;
		}

		/// <summary>
		/// The same order as StressExitCheck, but always with the plain thresholds and without
		/// reading the current interaction. A tradeoff that satisfies the commodity excuses it.
		/// </summary>
		private CommodityKind StressInteractionTestPrivate(Tradeoff tradeoff)
		{
			Motives simMotives = this.mSim.Motives;
			if (simMotives.GetValue(CommodityKind.Bladder) <= kStressExitBladder) // "BladderFailureTooltip"
			{
				if (tradeoff == null || !tradeoff.SatisfiesCommodity(CommodityKind.Bladder))
				{
					return CommodityKind.Bladder;
				}
			}
			if (simMotives.GetValue(CommodityKind.Energy) <= kStressExitEnergy) // "EnergyFailureTooltip"
			{
				if (tradeoff == null || !tradeoff.SatisfiesCommodity(CommodityKind.Energy))
				{
					if (!this.mSim.HasBuffsToPreventSleepiness())
					{
						return CommodityKind.Energy;
					}
				}
			}
			if (simMotives.GetValue(CommodityKind.Fun) <= kStressExitFun)
			{
				if (tradeoff == null || !tradeoff.SatisfiesCommodity(CommodityKind.Fun))
				{
					return CommodityKind.Fun;
				}
			}
			if (simMotives.GetValue(CommodityKind.Hunger) <= kStressExitHunger) // "HungerFailureTooltip"
			{
				if (tradeoff == null || !tradeoff.SatisfiesCommodity(CommodityKind.Hunger))
				{
					return CommodityKind.Hunger;
				}
			}
			if (simMotives.GetValue(CommodityKind.Social) <= kStressExitSocial) // "SocialFailureTooltip"
			{
				if (tradeoff == null || !tradeoff.SatisfiesCommodity(CommodityKind.Social))
				{
					return CommodityKind.Social;
				}
			}
			if (this.mSim.IsHorse && simMotives.GetValue(CommodityKind.HorseThirst) <= kStressExitHorseThirst) // "HorseThirstFailureTooltip"
			{
				if (tradeoff == null || !tradeoff.SatisfiesCommodity(CommodityKind.HorseThirst))
				{
					return CommodityKind.HorseThirst;
				}
			}
			if (this.mSim.SimDescription.IsAlien && simMotives.GetValue(CommodityKind.AlienBrainPower) <= kStressExitAlienBrainPower) // "AlienBrainPowerFailureTooltip"
			{
				if (tradeoff == null || !tradeoff.SatisfiesCommodity(CommodityKind.AlienBrainPower))
				{
					return CommodityKind.AlienBrainPower;
				}
			}
			if (this.mSim.SimDescription.IsEP11Bot)
			{
				if (simMotives.GetValue(CommodityKind.BatteryPower) <= kStressExitBatteryPower)
				{
					if (tradeoff == null || !tradeoff.SatisfiesCommodity(CommodityKind.BatteryPower))
					{
						return CommodityKind.BatteryPower;
					}
				}
				if (simMotives.GetValue(CommodityKind.Maintenence) <= kStressExitMaintenence)
				{
					if (tradeoff == null || !tradeoff.SatisfiesCommodity(CommodityKind.Maintenence))
					{
						return CommodityKind.Maintenence;
					}
				}
			}
			if (GameUtils.IsInstalled(ProductVersion.EP8))
			{
				float value = simMotives.GetValue(CommodityKind.Temperature);
				if (value <= kStressExitSimTemperatureCold || value >= kStressExitSimTemperatureHot)
				{
					if (tradeoff == null)
					{
						return CommodityKind.Temperature;
					}
					// Only the first Temperature output counts, and it must push the right way: a
					// cold Sim needs a positive change and a hot Sim a negative one. For example,
					// value 90 with change -5 is satisfied, while value 90 with change +5 breaks
					// out unsatisfied.
					bool temperatureMotiveSatisfied = false;
					foreach (CommodityChange commodityChange in tradeoff.mOutputs)
					{
						if (commodityChange.Commodity == CommodityKind.Temperature)
						{
							if (value < 0f && commodityChange.ConstantChange > 0f)
							{
								temperatureMotiveSatisfied = true;
							}
							if (value <= 0f || commodityChange.ConstantChange >= 0f)
							{
								break;
							}
							temperatureMotiveSatisfied = true;
							break;
						}
					}
					if (!temperatureMotiveSatisfied)
					{
						return CommodityKind.Temperature;
					}
				}
			}
			return CommodityKind.None;
		}
		#endregion

		#region Fun Exit Operations

		public bool FunExitCheck(InteractionInstance interaction, bool funMaxed, bool autonomous)
		{
			// Motive thresholds are checked first. Autonomous runs also end when any infant the
			// Sim is responsible for has an unmet need.
			if (CheckMotivesForTimeToLeave(mSim.Motives, interaction, funMaxed, autonomous))
			{
				return true;
			}

			if (autonomous)
			{
				List<Sim> babiesAndToddlersIAmCurrentlyResponsibleFor = mSim.BabiesAndToddlersIAmCurrentlyResponsibleFor;
				foreach (Sim infant in babiesAndToddlersIAmCurrentlyResponsibleFor)
				{
					if (Motives.IsSimLeavingInfantUnattended(mSim, infant))
					{
						return true;
					}
				}
			}
			return false;
		}

		public static bool IsSimLeavingInfantUnattended(Sim actor, Sim infant)
		{
			// The infant must be on the same lot, awake, and not in a linked interaction, which
			// means no one is tending it. Any need at or below the toddler thresholds then counts
			// as unattended.
			if (infant.LotCurrent == actor.LotCurrent)
			{
				if (!infant.IsSleeping)
				{
					if (infant.CurrentInteraction == null || infant.CurrentInteraction.LinkedInteractionInstance == null)
					{
						if (infant.Motives.GetValue(CommodityKind.Hunger) <= kToddlerCauseExitHunger || infant.Motives.GetValue(CommodityKind.Social) <= kToddlerCauseExitSocial || infant.Motives.GetValue(CommodityKind.Hygiene) <= kToddlerCauseExitHygiene || infant.Motives.GetValue(CommodityKind.Energy) <= kToddlerCauseExitEnergy || (infant.SimDescription.IsAlien && infant.Motives.GetValue(CommodityKind.AlienBrainPower) <= kToddlerCauseExitAlienBrainPower))
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		private bool CheckMotivesForTimeToLeave(Motives motives, InteractionInstance interaction, bool funMaxed, bool autonomous)
		{
			// A long-enough autonomous run with fun maxed returns true at once, without checking
			// motives or queuing a MotiveFail.
			bool longEnough = interaction.HasInteractionBeenRunningLongEnoughToConsiderFunExit;
			if (autonomous)
			{
				if (longEnough)
				{
					if (funMaxed)
					{
						return true;
					}
				}
			}
			// Humans and pets use separate tables, and the autonomous flag swaps in the autonomous
			// variants of each.
			float funExitBladder = (mSim.IsHuman) ? kFunExitBladder : kPetFunExitBladder;
			float funExitHunger = (mSim.IsHuman) ? kFunExitHunger : kPetFunExitHunger;
			float funExitEnergy = (mSim.IsHuman) ? kFunExitEnergy : kPetFunExitEnergy;
			float funExitSocial = (mSim.IsHuman) ? kFunExitSocial : kPetFunExitSocial;
			if (autonomous)
			{
				funExitBladder = ((mSim.IsHuman) ? kAutonomousFunExitBladder : kAutonomousPetFunExitBladder);
				funExitHunger = ((mSim.IsHuman) ? kAutonomousFunExitHunger : kAutonomousPetFunExitHunger);
				funExitEnergy = ((mSim.IsHuman) ? kAutonomousFunExitEnergy : kAutonomousPetFunExitEnergy);
				funExitSocial = ((mSim.IsHuman) ? kAutonomousFunExitSocial : kAutonomousPetFunExitSocial);
			}

			// Checked in order: bladder, energy, hunger, social, then horse, alien, bot and
			// temperature extras. The first one met ends the check.
			if (CheckIfTimeToLeave(motives, longEnough, funMaxed, CommodityKind.Bladder, funExitBladder, kFunExitMaxedBladder, ReactionTypes.MotiveFailBladder))
			{
				return true;
			}
			if (!mSim.HasBuffsToPreventSleepiness() && CheckIfTimeToLeave(motives, longEnough, funMaxed, CommodityKind.Energy, funExitEnergy, kFunExitMaxedEnergy, ReactionTypes.MotiveFailEnergy))
			{
				return true;
			}
			if (CheckIfTimeToLeave(motives, longEnough, funMaxed, CommodityKind.Hunger, funExitHunger, kFunExitMaxedHunger, ReactionTypes.MotiveFailHunger))
			{
				return true;
			}
			if (CheckIfTimeToLeave(motives, longEnough, funMaxed, CommodityKind.Social, funExitSocial, kFunExitMaxedSocial, ReactionTypes.MotiveFailSocial))
			{
				return true;
			}
			if (mSim.IsHorse)
			{
				// Horses use the pet horse-thirst values, autonomous or directed.
				float funExitHorseThirst = (autonomous) ? kAutonomousPetFunExitHorseThirst : kPetFunExitHorseThirst;
				if (CheckIfTimeToLeave(motives, longEnough, funMaxed, CommodityKind.HorseThirst, funExitHorseThirst, kFunExitMaxedHorseThirst, ReactionTypes.MotiveFailureHorseThirst))
				{
					return true;
				}
			}
			if (mSim.SimDescription.IsAlien)
			{
				// Aliens use the human brain-power tables.
				float funExitAlienBrainPower = (autonomous) ? kAutonomousFunExitAlienBrainPower : kFunExitAlienBrainPower;
				if (CheckIfTimeToLeave(motives, longEnough, funMaxed, CommodityKind.AlienBrainPower, funExitAlienBrainPower, kFunExitMaxedAlienBrainPower, ReactionTypes.MotiveFailEnergy))
				{
					return true;
				}
			}
			if (mSim.SimDescription.IsEP11Bot)
			{
				float funExitBatteryPower = (autonomous) ? kAutonomousFunExitBatteryPower : kFunExitBatteryPower;
				float funExitMaintenence = (autonomous) ? kAutonomousFunExitMaintenence : kFunExitMaintenence;
				if (CheckIfTimeToLeave(motives, longEnough, funMaxed, CommodityKind.BatteryPower, funExitBatteryPower, kFunExitMaxedBatteryPower, ReactionTypes.MotiveFailBatteryPower))
				{
					return true;
				}
				if (CheckIfTimeToLeave(motives, longEnough, funMaxed, CommodityKind.Maintenence, funExitMaintenence, kFunExitMaxedMaintenence, ReactionTypes.MotiveFailMaintenence))
				{
					return true;
				}
			}
			if (GameUtils.IsInstalled(ProductVersion.EP8))
			{
				float funExitSimTemperatureCold = (autonomous) ? kAutonomousFunExitSimTemperatureCold : kFunExitSimTemperatureCold;
				float funExitSimTemperatureHot = (autonomous) ? kAutonomousFunExitSimTemperatureHot : kFunExitSimTemperatureHot;
				// Temperature is checked twice: the cold check compares with <=, and the hot check
				// with negateValue compares with >= against the positive thresholds.
				if (CheckIfTimeToLeave(motives, longEnough, funMaxed, CommodityKind.Temperature, funExitSimTemperatureCold, kFunExitMaxedSimTemperatureCold, ReactionTypes.MotiveFailTooCold))
				{
					return true;
				}
				if (CheckIfTimeToLeave(motives, longEnough, funMaxed, CommodityKind.Temperature, funExitSimTemperatureHot, kFunExitMaxedSimTemperatureHot, ReactionTypes.MotiveFailTooHot, true))
				{
					return true;
				}
			}
			return false;
		}

		private bool CheckIfTimeToLeave(Motives simMotives, bool longEnough, bool funMaxed, CommodityKind commodity, float funExitNormal, float funExitMaxed, ReactionTypes reaction)
		{
			return CheckIfTimeToLeave(simMotives, longEnough, funMaxed, commodity, funExitNormal, funExitMaxed, reaction, false);
		}

		private bool CheckIfTimeToLeave(Motives simMotives, bool longEnough, bool funMaxed, CommodityKind commodity, float funExitNormal, float funExitMaxed, ReactionTypes reaction, bool negateValue)
		{
			Motive motive = null;
			mMotives.TryGetValue((int)commodity, out motive);
			if (motive != null)
			{
				float value = motive.Value;
				// Graceful means fun is not maxed, or the current interaction still gives a
				// benefit. A graceful check uses the normal threshold; otherwise the maxed
				// threshold applies unless the interaction satisfies this commodity.
				bool graceful = !funMaxed || this.mSim.CurrentInteraction.IsInteractionProvidingBenefit();
				// For example, a non-graceful Bladder at -75 meets the maxed -70. A graceful
				// Bladder at -75 does not meet the normal -80.
				if ((graceful && (negateValue ? (value >= funExitNormal) : (value <= funExitNormal))) 
					|| (!graceful && (negateValue ? (value >= funExitMaxed) : (value <= funExitMaxed)) && !mSim.CurrentInteraction.IsInteractionProvidingSatiableMotive(commodity)))
				{
					// Only a graceful exit queues a MotiveFail, at High priority. A non-graceful
					// exit returns true with nothing queued.
					if (graceful)
					{
						// The value comes from this instance's dictionary. simMotives only decides
						// whether the MotiveFail is queued, which happens only when it is the
						// Sim's own collection.
						bool isPlayer = simMotives == this.mSim.Motives;
						if (isPlayer)
						{
							Sim.MotiveFail motiveFail = Sim.MotiveFail.Singleton.CreateInstance(this.mSim, this.mSim, new InteractionPriority(InteractionPriorityLevel.High), false, false) as Sim.MotiveFail;
							motiveFail.MotiveFailReaction = reaction;
							motiveFail.Hidden = true;
							ResourceKey iconPNGKey = default(ResourceKey);
							// Commodities without a case, such as BatteryPower, Maintenence and
							// AlienBrainPower, keep the MotiveFail's default icon.
							switch (commodity)
							{
								case CommodityKind.Energy:
									motiveFail.BalloonIcon = "balloon_moodlet_tired";
									break;
								case CommodityKind.Social:
									motiveFail.BalloonIcon = "balloon_moodlet_desolate";
									break;
								case CommodityKind.Bladder:
									motiveFail.BalloonIcon = "balloon_moodlet_hasToPee";
									break;
								case CommodityKind.Hunger:
									motiveFail.BalloonIcon = "balloon_moodlet_veryHungry";
									break;
								case CommodityKind.Fun:
									motiveFail.BalloonIcon = "balloon_moodlet_stressed";
									break;
								case CommodityKind.HorseThirst:
									iconPNGKey = ResourceKey.CreatePNGKey("w_buy_water_trough", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP5));
									motiveFail.IconTumbnailKey = new ThumbnailKey(iconPNGKey, ThumbnailSize.Medium);
									break;
								case CommodityKind.Temperature:
									motiveFail.BalloonIcon = ((reaction == ReactionTypes.MotiveFailTooCold) ? "ep8_balloon_moodlet_teethchattering" : "ep8_balloon_sweatingprofusely");
									break;
							}
							mSim.InteractionQueue.AddNext(motiveFail);
						}
					}
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Determines if the sim needs to start an interaction
		/// to exit one because of FUN.
		/// </summary>
		/// <param name="funMaxed"></param>
		/// <returns></returns>
		public bool FunInteractionTest(bool funMaxed)
		{
			// Always uses the human directed and maxed tables, except for horse thirst. A
			// commodity the Sim lacks reads 0, which never meets these negative cold-side
			// thresholds nor the positive hot ones.
			Motives simMotives = this.mSim.Motives;

			float bladder = simMotives.GetValue(CommodityKind.Bladder);
			float energy = simMotives.GetValue(CommodityKind.Energy);
			float hunger = simMotives.GetValue(CommodityKind.Hunger);
			float social = simMotives.GetValue(CommodityKind.Social);

			// && binds tighter than ||, so funMaxed selects exactly one of the two thresholds in
			// each test.
			if (!funMaxed && bladder <= kFunExitBladder || funMaxed && bladder <= kFunExitMaxedBladder)
			{
				return true;
			}

			if (!this.mSim.HasBuffsToPreventSleepiness())
			{
				if (!funMaxed && energy <= kFunExitEnergy || funMaxed && energy <= kFunExitMaxedEnergy)
				{
					return true;
				}
			}

			if (!funMaxed && hunger <= kFunExitHunger || funMaxed && hunger <= kFunExitMaxedHunger)
			{
				return true;
			}

			if (!funMaxed && social <= kFunExitSocial || funMaxed && social <= kFunExitMaxedSocial)
			{
				return true;
			}

			if (this.mSim.IsHorse)
			{
				float hungerHorse = simMotives.GetValue(CommodityKind.HorseThirst);
				if (!funMaxed && hungerHorse <= kPetFunExitHorseThirst || funMaxed && hungerHorse <= kFunExitMaxedHorseThirst)
				{
					return true;
				}
			}

			if (this.mSim.SimDescription.IsAlien)
			{
				float alienBrainPower = simMotives.GetValue(CommodityKind.AlienBrainPower);
				if (!funMaxed && alienBrainPower <= kFunExitAlienBrainPower || funMaxed && alienBrainPower <= kFunExitMaxedAlienBrainPower)
				{
					return true;
				}
			}
			if (this.mSim.SimDescription.IsEP11Bot)
			{
				float simBatteryPower = simMotives.GetValue(CommodityKind.BatteryPower);

				if(!funMaxed && simBatteryPower <= kFunExitBatteryPower || funMaxed && simBatteryPower <= kFunExitMaxedBatteryPower)
				{
					return true;
				}

				float simMaintenence = simMotives.GetValue(CommodityKind.Maintenence);

				if(!funMaxed && simMaintenence <= kFunExitMaintenence || funMaxed && simMaintenence <= kFunExitMaxedMaintenence)
				{
					return true;
				}
			}

			if (GameUtils.IsInstalled(ProductVersion.EP8))
			{
				float hungerSimTemperature = simMotives.GetValue(CommodityKind.Temperature);
				if ((!funMaxed && (hungerSimTemperature <= kFunExitSimTemperatureCold || hungerSimTemperature >= kFunExitSimTemperatureHot)) || (funMaxed && (hungerSimTemperature <= kFunExitMaxedSimTemperatureCold || hungerSimTemperature >= kFunExitMaxedSimTemperatureHot)))
				{
					return true;
				}
			}
			return false;
		}
		#endregion Fun Exit Operations

		#region Utilities
		/// <summary>
		/// Set the given motive to its ideal value as of now.
		/// 
		/// Motives values are set with the current time.
		/// </summary>
		/// <param name="commodity">The motive type</param>
		public void SetMax(CommodityKind commodity)
		{
			Motive m = GetMotive(commodity);
			if (m == null)
			{
				return;
			}

			// Set the rate in terms of this current instant.
			float rate = m.GetIdealMotiveValue();
			// SetValue clamps the ideal value to the tuning range and reports it as one hour.
			SetValue(commodity, rate);
		}

		/// <summary>
		/// Sets the given commodity to the maximum ideal value now,
		/// and immediately removes the buff if any was found from
		/// passing this value.
		/// </summary>
		public void ForceSetMax(CommodityKind commodity)
		{
			Motive m = GetMotive(commodity);
			if (m == null)
			{
				return;
			}

			float rate = m.GetIdealMotiveValue();

			// Does nothing when the value is already ideal. Otherwise the buffs are updated for
			// the value truncated to an int, for example 87.6 as 87, before the value is stored
			// unclamped.
			if (m.Value != rate)
			{
				// Remove the buff as well..
				m.UpdateMotiveBuffs(mSim, commodity, (int)rate);
				m.SetValue(mSim, rate, 1, false);
			}
		}

		/// <summary>
		/// Sets every motive to max.
		/// </summary>
		public void MaxEverything()
		{
			foreach (KeyValuePair<int, Motive> motivePair in mMotives)
			{
				// Applies SetMax to every motive the Sim has.
				SetMax((CommodityKind)motivePair.Key);
			}
		}

		/// <summary>
		/// Returns max value based on motive.
		/// </summary>
		/// <param name="motive">Motive</param>
		/// <returns>Value</returns>
		public float GetMax(CommodityKind motive)
		{
			Motive m = GetMotive(motive);
			// A missing motive gives 0, as GetMin does.
			return m == null ? 0.0f : m.Tuning.Max;
		}

		/// <summary>
		/// Returns min value based on motive.
		/// </summary>
		/// <param name="motive">Motive</param>
		/// <returns>Value</returns>
		public float GetMin(CommodityKind motive)
		{
			Motive m = GetMotive(motive);
			return m == null ? 0.0f : m.Tuning.Min;
		}

		/// <summary>
		/// Freeze the decay of all motives except the ones given.
		/// </summary>
		public void FreezeDecayEverythingExcept(params CommodityKind[] exceptions)
		{
			// This overload always moves frozen motives to their ideal value.
			FreezeDecayEverythingExcept(true, exceptions);
		}

		/// <summary>
		/// Freeze the decay of all motives except the ones give, and possibly don't set
		/// to the ideal value.
		/// </summary>
		public void FreezeDecayEverythingExcept(bool setToIdeal, params CommodityKind[] exceptions)
		{
			foreach (KeyValuePair<int, Motive> motiveInformation in mMotives)
			{
				CommodityKind commodity = (CommodityKind)motiveInformation.Key;
				bool foundException = false;
				// A linear scan, so duplicate exceptions are harmless. An empty list freezes every
				// motive.
				foreach (CommodityKind m in exceptions)
				{
					if (commodity == m)
					{
						foundException = true;
					}
				}

				if (foundException)
				{
					continue;
				}

				motiveInformation.Value.FreezeDecay(setToIdeal);
			}
		}

		/// <summary>
		/// Restores all the decay values from before we froze them.
		/// </summary>
		public void RestoreDecays()
		{
			foreach (KeyValuePair<int, Motive> motivePair in mMotives)
			{
				// Calls RestoreDecay on every motive, including ones that were never frozen.
				motivePair.Value.RestoreDecay();
			}
		}
		#endregion
	}
}

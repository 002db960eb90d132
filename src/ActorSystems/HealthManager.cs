/*
 * Tracks one sim's seasonal health: whether it inherits allergies, when it catches a cold, and how
 * vaccinations and allergy shots block both for a while. Each sim with a created body runs a
 * repeating sick-check alarm whose interval shrinks in cold; every roll to get sick, whether from
 * that alarm, dirty objects, proximity or romance, funnels through PossiblyGetSick into GetSick.
 * GetSick only starts an incubation alarm, and the Germy buff is added later by ActivateSickness.
 * Going outdoors, reported by a shared static event listener, may roll for allergy symptoms in
 * spring. Startup must run before contagion checks so the shared list of dirty object types
 * exists.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Sims3.Gameplay.ActorSystems
{
	[Persistable]
	public class HealthManager : IExportableContent
	{
		/// <summary>
		/// Stored as a byte on export; Undefined (0) means the allergy roll has not been made yet,
		/// which is also what a missing value reads back as on import.
		/// </summary>
		private enum AllergyTypes : byte
		{
			Undefined,
			HasAllergies,
			NoAllergies
		}

		private const string kGotSickSting = "sting_get_sick";

		private const string kFluShotSting = "sting_get_immunized";

		private const uint kHasAllergies = 222522764u;

		[Tunable]
		[TunableComment("allergy cooldown in hours")]
		public static float kAllergyCooldown = 48f;

		[TunableComment("sickness cooldown in hours")]
		[Tunable]
		public static float kSicknessCooldown = 48f;

		[Tunable]
		[TunableComment("Odds of allergy symptoms when go outside")]
		public static float kAllergyOdds = 0.1f;

		[Tunable]
		[TunableComment("Max normal interval for sick check (minutes)")]
		public static float kMaxSickCheckInterval = 65f;

		[TunableComment("Min normal interval for sick check (minutes)")]
		[Tunable]
		public static float kMinSickCheckInterval = 45f;

		[Tunable]
		[TunableComment("Max chilly interval for sick check (minutes)")]
		public static float kMaxSickCheckChillyInterval = 55f;

		[TunableComment("Min chilly interval for sick check (minutes)")]
		[Tunable]
		public static float kMinSickCheckChillyInterval = 45f;

		[TunableComment("Max freezing interval for sick check (minutes)")]
		[Tunable]
		public static float kMaxSickCheckFreezingInterval = 35f;

		[TunableComment("Min freezing interval for sick check (minutes)")]
		[Tunable]
		public static float kMinSickCheckFreezingInterval = 25f;

		[TunableComment("Odds of getting sick during the periodic checks")]
		[Tunable]
		public static float kAmbientSicknessOdds = 0.05f;

		[TunableComment("Odds of getting sick from using a particular type of item")]
		[Tunable]
		public static float kInteractSicknessOdds = 0.1f;

		[Tunable]
		[TunableComment("Odds of getting sick from romantic social with a sick sim")]
		public static float kRomanticSicknessOdds = 0.6f;

		[Tunable]
		[TunableComment("Odds of getting sick from being in proximity to a sick sim")]
		public static float kProximitySicknessOdds = 0.1f;

		[TunableComment("Coldblooded modifier")]
		[Tunable]
		public static float kColdBloodedModifier = 0.9f;

		[TunableComment("Warmblooded modifier")]
		[Tunable]
		public static float kWarmbloodedModifier = 1.1f;

		[Tunable]
		[TunableComment("Min cold incubation time (Hours)")]
		public static float kMinIncubationTime = 24f;

		[Tunable]
		[TunableComment("Max cold incubation time (Hours)")]
		public static float kMaxIncubationTime = 48f;

		[TunableComment("List of ObjectTypes that can trigger a cold")]
		[Tunable]
		public static string[] kSickObjects = new string[]
		{
			"KissingBooth"
		};

		[Tunable]
		[TunableComment("Odds of having allergies based on number of parents with allergies")]
		public static float[] kAllergyGeneticOdds = new float[]
		{
			0.1f,
			0.4f,
			0.8f
		};

		[TunableComment("Odds of having allergies based on no genetic history")]
		[Tunable]
		public static float kAllergyNoGeneticOdds = 0.4f;

		[TunableComment("Odds of having allergies based on number of parents with allergies with only 1 known parent")]
		[Tunable]
		public static float[] kAllergyGeneticOneParentOdds = new float[]
		{
			0.3f,
			0.6f
		};

		[TunableComment("Allergy odds multiplier if loves outdoors")]
		[Tunable]
		public static float kLovesOutdoorsModifier = 0.9f;

		[Tunable]
		[TunableComment("Allergy odds multiplier if hates outdoors")]
		public static float kHatesOutdoorsModifier = 0.9f;

		[TunableComment("Warm Interaction sickness delta in minutes")]
		[Tunable]
		public static float kWarmInteractionDelta = -4f;

		[Tunable]
		[TunableComment("Cold Interaction sickness delta in minutess")]
		public static float kColdInteractionDelta = 4f;

		/// <summary>
		/// Shared by every instance and created once in Startup, so only one listener forwards
		/// inside/outside events to all sims.
		/// </summary>
		private static EventListener sOnInsideOutsideStatusChangeEvent = null;

		/// <summary>
		/// Resolved from kSickObjects once in Startup; stays null until then, so
		/// PossibleDirtyObjectContagion needs Startup to have run first.
		/// </summary>
		private static List<Type> sDirtyObjectTypes = null;

		/// <summary>
		/// Holds the repeating sick-check alarm; kInvalidHandle means none is scheduled, which lets
		/// Startup avoid adding a second one.
		/// </summary>
		private AlarmHandle mSickCheckAlarm = AlarmHandle.kInvalidHandle;

		/// <summary>
		/// Valid only while a cold is incubating; GetSick refuses to start another incubation while
		/// it is set.
		/// </summary>
		private AlarmHandle mSickIncubationAlarm = AlarmHandle.kInvalidHandle;

		private SimDescription mOwnerDescription;

		/// <summary>
		/// The four dates below default to zero ticks, which the cooldown checks read as never
		/// having happened.
		/// </summary>
		private DateAndTime mVaccinationDate;

		private DateAndTime mAllergyShotDate;

		private DateAndTime mSickDate;

		private DateAndTime mAllergyDate;

		private HealthManager.AllergyTypes mAllergyType;

		private HealthManager.AllergyTypes AllergyType
		{
			get
			{
				return this.mAllergyType;
			}
			set
			{
				this.mAllergyType = value;
			}
		}

		/// <summary>
		/// Drops the shared listener and type list so the next Startup rebuilds them.
		/// </summary>
		public static void ClearStatics()
		{
			if (HealthManager.sOnInsideOutsideStatusChangeEvent != null)
			{
				HealthManager.sOnInsideOutsideStatusChangeEvent = null;
			}
			if (HealthManager.sDirtyObjectTypes != null)
			{
				HealthManager.sDirtyObjectTypes = null;
			}
		}

		public HealthManager(SimDescription simDescription, bool createInitialState)
		{
			this.mOwnerDescription = simDescription;
			// Only new sims roll allergies here; sims built without initial state keep whatever
			// ImportContent or the parent's recursion sets.
			if (createInitialState)
			{
				this.CreateAllergyType();
			}
			this.Startup();
		}

		private HealthManager()
		{
			this.Startup();
		}

		public bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			// Allergy type is the only health state written to exported content; dates and alarms
			// are not included.
			writer.WriteByte(222522764u, (byte)this.AllergyType);
			return true;
		}

		public bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			byte value;
			// A missing key reads as 0, leaving the sim Undefined so a later CreateAllergyType can
			// still roll.
			reader.ReadByte(222522764u, out value, 0);
			AllergyType = (AllergyTypes)value;
			return true;
		}

		public void CreateAllergyType()
		{
			// Runs at most once per sim: any decided type, with or without allergies, stops the
			// roll.
			if ((byte)this.AllergyType != 0)
			{
				return;
			}
			int num = 0;
			int num2 = 0;
			// num counts parents with allergies and num2 counts every parent entry, including ones
			// with no description, which then select the odds table below.
			foreach (Genealogy current in this.mOwnerDescription.Genealogy.Parents)
			{
				SimDescription simDescription = current.SimDescription;
				num2++;
				if (simDescription != null)
				{
					if (simDescription.HealthManager == null)
					{
						// If any known parent is not decided yet, the roll is postponed and this
						// sim stays Undefined; the parent's own CreateAllergyType later reaches
						// this sim through its children loop.
						return;
					}
					switch (simDescription.HealthManager.AllergyType)
					{
					case HealthManager.AllergyTypes.Undefined:
						return;
					// NoAllergies falls out of the switch and just moves on to the next parent.
					case HealthManager.AllergyTypes.HasAllergies:
						num++;
						continue;
					}
				}
			}
			// No parents uses kAllergyNoGeneticOdds; more than two also keeps it. Example: two
			// parents with one allergic gives kAllergyGeneticOdds[1] = 0.4, and one parent who is
			// allergic gives kAllergyGeneticOneParentOdds[1] = 0.6.
			float num3 = HealthManager.kAllergyNoGeneticOdds;
			switch (num2)
			{
			case 1:
				num3 = HealthManager.kAllergyGeneticOneParentOdds[num];
				break;
			case 2:
				num3 = HealthManager.kAllergyGeneticOdds[num];
				break;
			}
			if (RandomUtil.RandomChance01(num3))
			{
				this.AllergyType = HealthManager.AllergyTypes.HasAllergies;
			}
			else
			{
				this.AllergyType = HealthManager.AllergyTypes.NoAllergies;
			}
			// Children that were waiting on this sim can roll now; children that are already
			// decided return at once.
			foreach (Genealogy current2 in this.mOwnerDescription.Genealogy.Children)
			{
				SimDescription simDescription2 = current2.SimDescription;
				if (simDescription2 != null && simDescription2.HealthManager != null)
				{
					simDescription2.HealthManager.CreateAllergyType();
				}
			}
		}

		private void PossiblyTriggerAllergies()
		{
			// Allergies need that product version, the HasAllergies type and an age of child or
			// above, and only roll in spring when seasons are on.
			if (!GameUtils.IsInstalled(ProductVersion.EP8))
			{
				return;
			}
			if (AllergyType != HealthManager.AllergyTypes.HasAllergies)
			{
				return;
			}
			if (!this.mOwnerDescription.ChildOrAbove)
			{
				return;
			}
			if (SeasonsManager.Enabled && SeasonsManager.CurrentSeason == Season.Spring)
			{
				Sim createdSim = this.mOwnerDescription.CreatedSim;
				if (createdSim != null)
				{
					// Trait multipliers scale the base odds, e.g. 0.1 with kLovesOutdoorsModifier
					// 0.9 gives a 9% chance per outdoor transition.
					float num = HealthManager.kAllergyOdds;
					if (createdSim.TraitManager.HasElement(TraitNames.LovesTheOutdoors))
					{
						num *= HealthManager.kLovesOutdoorsModifier;
					}
					else if (createdSim.TraitManager.HasElement(TraitNames.HatesOutdoors))
					{
						num *= HealthManager.kHatesOutdoorsModifier;
					}
					if (RandomUtil.RandomChance01(num))
					{
						PossiblyGiveSimAllergyHazeBuff(Origin.FromSpringTime);
					}
				}
			}
		}

		private static ListenerAction OnSimInsideOutside(Event e)
		{
			// Event handler shared by all sims; it forwards to the actor's own manager and keeps
			// listening.
			Sim sim = e.Actor as Sim;
			if (sim.SimDescription.HealthManager != null)
			{
				sim.SimDescription.HealthManager.UpdateInsideOutside();
			}
			return ListenerAction.Keep;
		}

		private void UpdateInsideOutside()
		{
			Sim createdSim = mOwnerDescription.CreatedSim;
			if (createdSim == null)
			{
				return;
			}
			// flag means indoors: a rabbit-hole posture or a nonzero room counts as inside.
			bool flag = createdSim.SimInRabbitHolePosture;
			if (!flag)
			{
				flag = createdSim.RoomId != 0;
				if (flag && createdSim.IsSelectable)
				{
					Vector3 position = createdSim.Position;
					LotLocation lotLoc = LotLocation.Invalid;
					ulong lotId = World.GetLotLocationAtFloor(position, ref lotLoc);
					// For selectable sims, standing at a pool with no roof overhead counts as
					// outside even inside a room.
					if (World.HasPool(lotId, lotLoc) && !World.HasAnyRoofAtPos(position))
					{
						flag = false;
					}
				}
			}
			if (!flag)
			{
				// Only moving outdoors rolls for allergy symptoms.
				PossiblyTriggerAllergies();
			}
			// Both buffs are told the new indoor state so they can react to where the sim now is.
			if (createdSim.BuffManager.GetElement(BuffNames.Germy) is BuffGermy.BuffInstanceGermy buffInstanceGermy)
			{
				buffInstanceGermy.IsIndoors = flag;
			}
			if (createdSim.BuffManager.GetElement(BuffNames.AllergyHaze) is BuffAllergyHaze.BuffInstanceAllergyHaze buffInstanceAllergyHaze)
			{
				buffInstanceAllergyHaze.IsIndoors = flag;
			}
		}

		public void Startup()
		{
            if (mOwnerDescription != null)
            {
                Sim createdSim = mOwnerDescription.CreatedSim;
                // The alarm check keeps a second Startup call from scheduling a duplicate periodic
                // check.
                if (createdSim != null && mSickCheckAlarm == AlarmHandle.kInvalidHandle)
                {
                    // First delay is kMin plus a random offset up to kMax minus kMin, e.g. 45 plus
                    // an offset of 12 gives 57 minutes.
                    mSickCheckAlarm = createdSim.AddAlarm(RandomUtil.GetFloat(kMaxSickCheckInterval - kMinSickCheckInterval) + kMinSickCheckInterval, TimeUnit.Minutes, TimedSickCheck, "Periodic Sick Alarm", AlarmType.AlwaysPersisted);
                }
            }
            if (sOnInsideOutsideStatusChangeEvent == null)
            {
                sOnInsideOutsideStatusChangeEvent = EventTracker.AddListener(EventTypeId.kChangedInsideOutsideStatus, OnSimInsideOutside);
            }
            if (sDirtyObjectTypes == null)
            {
                sDirtyObjectTypes = [];
                for (int i = 0; i < kSickObjects.Length; i++)
                {
                    // Names that resolve to no type are skipped, so the list can be shorter than
                    // kSickObjects.
                    Type type = InteriorDesigner.GetTypeForTask(kSickObjects[i]);
                    if (type != null)
                    {
                        sDirtyObjectTypes.Add(type);
                    }
                }
            }
        }

        private void ActivateSickness()
		{
			// Cleared first so GetSick can start a new incubation later, even if the buff is not
			// added here.
			mSickIncubationAlarm = AlarmHandle.kInvalidHandle;
			if (GameUtils.IsInstalled(ProductVersion.EP8))
			{
				Sim createdSim = mOwnerDescription.CreatedSim;
				if (createdSim != null && createdSim.BuffManager.AddElement(BuffNames.Germy, Origin.None))
				{
					// The sickness cooldown in GetSick counts from this moment, and it is only
					// stamped when the Germy buff was actually added.
					mSickDate = SimClock.CurrentTime();
					createdSim.ShowTNSAndPlayStingIfSelectable(kGotSickSting, TNSNames.StingGotSick, createdSim, null, null, null, new bool[] { createdSim.IsFemale }, false, createdSim);
				}
			}
		}

		private void TimedSickCheck()
		{
			Sim createdSim = this.mOwnerDescription.CreatedSim;
			if (createdSim != null && GameUtils.IsInstalled(ProductVersion.EP8))
			{
				// Each check removes its own alarm and schedules the next, so the chain stops if
				// the sim has no body or that product version is missing.
				createdSim.RemoveAlarm(this.mSickCheckAlarm);
				float num = HealthManager.kMaxSickCheckInterval;
				float num2 = HealthManager.kMinSickCheckInterval;
				// Freezing buffs take priority over chilly; e.g. with TeethChattering the next
				// check comes 25 to 35 minutes later instead of 45 to 65.
				if (createdSim.BuffManager.HasAnyElement(new BuffNames[]
				{
					BuffNames.Frostbitten,
					BuffNames.TeethChattering
				}))
				{
					num = HealthManager.kMaxSickCheckFreezingInterval;
					num2 = HealthManager.kMinSickCheckFreezingInterval;
				}
				else if (createdSim.BuffManager.HasElement(BuffNames.GettingChilly))
				{
					num = HealthManager.kMaxSickCheckChillyInterval;
					num2 = HealthManager.kMinSickCheckChillyInterval;
				}
				this.PossiblyGetSick(HealthManager.kAmbientSicknessOdds);
				this.mSickCheckAlarm = createdSim.AddAlarm(RandomUtil.GetFloat(num - num2) + num2, TimeUnit.Minutes, new AlarmTimerCallback(this.TimedSickCheck), "Periodic Sick Alarm", AlarmType.AlwaysPersisted);
			}
		}

		private void PossiblyGetSick(float odds)
		{
			Sim createdSim = mOwnerDescription.CreatedSim;
			if (createdSim != null)
			{
				TraitManager traitManager = createdSim.TraitManager;
				// Heat-loving raises the odds by kWarmbloodedModifier and cold-loving lowers them
				// by kColdBloodedModifier; only one applies. Example: 0.05 ambient odds become
				// 0.055 or 0.045.
				if (traitManager.HasElement(TraitNames.LovesTheHeat))
				{
					odds *= HealthManager.kWarmbloodedModifier;
				}
				else if (traitManager.HasElement(TraitNames.LovesTheCold))
				{
					odds *= HealthManager.kColdBloodedModifier;
				}
			}
			// With no created sim the odds are used unmodified, and GetSick then does nothing
			// anyway.
			if (RandomUtil.RandomChance01(odds))
			{
				GetSick();
			}
		}

		public void Vaccinate()
		{
			// Stamped even without a created sim, so immunity lasts one year length from now in
			// GetSick.
			mVaccinationDate = SimClock.CurrentTime();
			Sim createdSim = mOwnerDescription.CreatedSim;
			if (createdSim != null)
			{
				EventTracker.SendEvent(EventTypeId.kGotFluShot, createdSim);
				createdSim.BuffManager.RemoveElement(BuffNames.Germy);
				createdSim.ShowTNSAndPlayStingIfSelectable(kFluShotSting, TNSNames.StingGotImmunized, createdSim, null, null, null, new bool[] { createdSim.IsFemale }, false, createdSim);
				// Cancels any incubating cold as well as removing a current one.
				createdSim.RemoveAlarm(mSickIncubationAlarm);
				mSickIncubationAlarm = AlarmHandle.kInvalidHandle;
			}
		}

		public void AllergyShot()
		{
			// Blocks allergy haze for one year length, checked in PossiblyGiveSimAllergyHazeBuff.
			mAllergyShotDate = SimClock.CurrentTime();
			Sim createdSim = mOwnerDescription.CreatedSim;
			if (createdSim != null)
			{
				createdSim.BuffManager.RemoveElement(BuffNames.AllergyHaze);
				EventTracker.SendEvent(EventTypeId.kGotAllergyShot, createdSim);
				createdSim.ShowTNSAndPlayStingIfSelectable("", TNSNames.StingGotAllergyShot, createdSim, null, null, null, new bool[] { createdSim.IsFemale }, false, createdSim);
			}
		}

		public void GetSick()
		{
			// Gate order: product version installed, child or above, not immune, a created sim, no
			// incubation pending and not already Germy.
			if (GameUtils.IsInstalled(ProductVersion.EP8) && this.mOwnerDescription.ChildOrAbove && !this.mOwnerDescription.IsImmuneToAllergiesAndSickness())
			{
				Sim createdSim = this.mOwnerDescription.CreatedSim;
				if (createdSim != null && this.mSickIncubationAlarm == AlarmHandle.kInvalidHandle && !createdSim.BuffManager.HasElement(BuffNames.Germy))
				{
					// Example: sick 30 hours ago with kSicknessCooldown 48 blocks a new cold;
					// after 49 hours it is allowed.
					if (this.mSickDate.Ticks == 0L || SimClock.ElapsedTime(TimeUnit.Hours, this.mSickDate) > HealthManager.kSicknessCooldown)
					{
						// Vaccination age is measured in days against the season manager's year
						// length.
						if (this.mVaccinationDate.Ticks == 0L || SimClock.ElapsedTime(TimeUnit.Days, this.mVaccinationDate) > (float)SeasonsManager.GetYearLength())
						{
							// The cold shows up after 24 to 48 hours of incubation, when
							// ActivateSickness runs.
							mSickIncubationAlarm = mOwnerDescription.CreatedSim.AddAlarm(RandomUtil.GetFloat(kMaxIncubationTime - kMinIncubationTime) + kMinIncubationTime, TimeUnit.Hours, ActivateSickness, "sickness incubation alarm", AlarmType.AlwaysPersisted);
						}
                    }
                }
            }
		}

		public void PossibleDirtyObjectContagion(object targetObject)
		{
			if (targetObject == null)
			{
				return;
			}
			
			// A sim target is replaced by the container of its current posture, so touching a sim
			// sitting in a kissing booth counts as using the booth.
			if (targetObject is Sim sim && sim.Posture is Posture posture)
			{
				targetObject = posture.Container;
			}

			Type type = targetObject.GetType();
			foreach (Type current in sDirtyObjectTypes)
			{
				// IsAssignableFrom also matches subclasses; break keeps one interaction to a
				// single roll even if several types match.
				if (current.IsAssignableFrom(type))
				{
					PossiblyGetSick(kInteractSicknessOdds);
					break;
				}
			}
		}

		public void PossibleProximityContagion()
		{
			PossiblyGetSick(HealthManager.kProximitySicknessOdds);
		}

		public void PossibleRomanticContagion()
		{
			PossiblyGetSick(kRomanticSicknessOdds);
		}

		public void TemperatureChange(bool isWarm)
		{
			// Does nothing unless the sim is already Germy.
			BuffGermy.BuffInstanceGermy buffInstanceGermy = mOwnerDescription.CreatedSim.BuffManager.GetElement(BuffNames.Germy) as BuffGermy.BuffInstanceGermy;
			if (buffInstanceGermy != null)
			{
			    if (isWarm)
			    {
				    // A warm interaction applies kWarmInteractionDelta (-4) to the Germy buff's
				    // duration and a cold one applies kColdInteractionDelta (4).
				    buffInstanceGermy.ModifyDuration(kWarmInteractionDelta);
				    return;
			    }
			
				buffInstanceGermy.ModifyDuration(kColdInteractionDelta);
            }
		}

		public void PossiblyGiveSimAllergyHazeBuff(Origin buffOrigin)
		{
			Sim createdSim = this.mOwnerDescription.CreatedSim;
			// Requires a created sim not already hazy and not immune, at least kAllergyCooldown
			// hours since the last haze, and no allergy shot within a year length; it does not
			// check AllergyType, so callers must.
			if (createdSim != null && !createdSim.BuffManager.HasElement(BuffNames.AllergyHaze) && !this.mOwnerDescription.IsImmuneToAllergiesAndSickness() && (this.mAllergyDate.Ticks == 0L || SimClock.ElapsedTime(TimeUnit.Hours, this.mAllergyDate) > HealthManager.kAllergyCooldown) && (this.mAllergyShotDate.Ticks == 0L || SimClock.ElapsedTime(TimeUnit.Days, this.mAllergyShotDate) > (float)SeasonsManager.GetYearLength()))
			{
				// Stamped before adding the buff, so the cooldown starts even if AddElement
				// refuses it.
				this.mAllergyDate = SimClock.CurrentTime();
				createdSim.BuffManager.AddElement(BuffNames.AllergyHaze, buffOrigin);
			}
		}
	}
}

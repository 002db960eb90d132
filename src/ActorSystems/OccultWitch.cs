/*
 * Gives a sim the witch occult. On addition it grants a hidden trait; once the sim exists in the
 * world it also gets a wand, a broom, a conversation topic and a full magic motive, and removal
 * takes those pieces back. OnAddition and FixUpOccult cache the owning sim in mOwningSim, and
 * SetupSimHandlers reads that cache to schedule a repeating tutorial alarm. The alarm's callback
 * cancels itself once the lesson has fired. CanBecomeWitch is a static eligibility test that needs
 * no instance.
 */
using System;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI.Hud;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;

namespace Sims3.Gameplay.ActorSystems
{
	public class OccultWitch : OccultBaseClass
	{
		/// <summary>
		/// Null while the description has no created sim. OnAddition and FixUpOccult refresh it; if
		/// it is still null when SetupSimHandlers runs, no tutorial alarm is scheduled.
		/// </summary>
		private Sim mOwningSim;

		/// <summary>
		/// kInvalidHandle means no tutorial alarm is pending. SetupSimHandlers schedules only from
		/// that state and the callback puts it back there.
		/// </summary>
		private AlarmHandle mWitchTutorialAlarm = AlarmHandle.kInvalidHandle;

		private bool mIsCastingSpell;

		public bool IsCastingSpell
		{
			get
			{
				return this.mIsCastingSpell;
			}
			set
			{
				this.mIsCastingSpell = value;
			}
		}

		public override bool CanAdd(SimDescription simDes, bool fromRestore)
		{
			// Witches can be added only when EP7 is installed, on top of whatever the base class
			// requires.
			return GameUtils.IsInstalled(ProductVersion.EP7) && base.CanAdd(simDes, fromRestore);
		}

		public override void OnAddition(SimDescription simDes, bool addOutfit, bool isReward, bool fromRestore)
		{
			// Without EP7 the addition does nothing at all, not even the hidden trait.
			bool flag = !GameUtils.IsInstalled(ProductVersion.EP7);
			if (!flag)
			{
				this.mOwningSim = simDes.CreatedSim;
				// Checking first keeps a repeated addition from adding the trait twice.
				if (!simDes.TraitManager.HasElement(TraitNames.WitchHiddenTrait))
				{
					simDes.TraitManager.AddElement(TraitNames.WitchHiddenTrait, true);
				}
				// A description with no created sim gets only the trait here.
				if (this.mOwningSim != null)
				{
					this.SetupInstantiatedSim(this.mOwningSim);
				}
			}
		}

		public override void SetupInstantiatedSim(Sim owningSim)
		{
			// Base setup runs first. The magic motive is created before SetValue so there is a
			// motive to fill.
			base.SetupInstantiatedSim(owningSim);
			bool flag = owningSim != null;
			if (flag)
			{
				owningSim.GrantMagicWand(true);
				owningSim.GrantWitchTraitBroom(true);
				ActiveTopic.AddToSim(owningSim, "Witch Topic");
				Tutorialette.TriggerLesson(Lessons.WitchAbilities, owningSim);
				owningSim.Motives.CreateMotive(CommodityKind.MagicFatigue);
				// The magic motive starts at its maximum, so a new witch begins with full magic.
				owningSim.Motives.SetValue(CommodityKind.MagicFatigue, owningSim.Motives.GetMax(CommodityKind.MagicFatigue));
			}
		}

		public override void SetupSimHandlers()
		{
			base.SetupSimHandlers();
			// Schedules the tutorial only for the active sim, only when no alarm is pending and
			// only if the lesson has not fired yet.
			bool flag = this.mOwningSim != null && this.mWitchTutorialAlarm == AlarmHandle.kInvalidHandle && this.mOwningSim.IsActiveSim && !Tutorialette.HasLessonBeenTriggered(Lessons.WitchAbilities);
			if (flag)
			{
				// Repeats every kWitchAbilitiesTutorialDelay game minutes (20 by default) until
				// the callback sees the lesson as triggered.
				this.mWitchTutorialAlarm = this.mOwningSim.AddAlarmRepeating((float)OccultWitch.kWitchAbilitiesTutorialDelay, TimeUnit.Minutes, new AlarmTimerCallback(this.WitchAbilitiesTutorialCallback), "WitchAbilitiesTutorialAlarm", AlarmType.AlwaysPersisted);
			}
		}

		public override void OnRemoval(SimDescription simDes)
		{
			// The trait is removed even when no sim is instantiated; every step after it needs the
			// created sim.
			simDes.TraitManager.RemoveElement(TraitNames.WitchHiddenTrait);
			bool flag = simDes.CreatedSim != null;
			if (flag)
			{
				GameObject gameObject = null;
				// Children carry the child broom and everyone else the adult one, so the inventory
				// lookup type follows the age.
				bool flag2 = simDes.Child;
				if (flag2)
				{
					gameObject = simDes.CreatedSim.Inventory.Find<HiddenChildBroom>();
				}
				else
				{
					gameObject = simDes.CreatedSim.Inventory.Find<HiddenAdultBroom>();
				}
				bool flag3 = gameObject != null;
				if (flag3)
				{
					simDes.CreatedSim.Inventory.TryToRemove(gameObject);
				}
				// The topic string must match the one SetupInstantiatedSim adds for the topic to
				// be removed.
				ActiveTopic.RemoveTopicFromSim(simDes.CreatedSim, "Witch Topic");
				simDes.CreatedSim.Motives.RemoveMotive(CommodityKind.MagicFatigue);
				// With the magic motive gone, the three low-magic buffs are cleared too, but only
				// when the sim has a buff manager.
				bool flag4 = simDes.CreatedSim.BuffManager != null;
				if (flag4)
				{
					simDes.CreatedSim.BuffManager.RemoveElement(BuffNames.DepletedMagic);
					simDes.CreatedSim.BuffManager.RemoveElement(BuffNames.DangerouslyLowOnMagic);
					simDes.CreatedSim.BuffManager.RemoveElement(BuffNames.LowOnMagic);
				}
			}
		}

		public override OccultTypes ClassOccultType
		{
			get
			{
				return OccultTypes.Witch;
			}
		}

		public override void UpdateSimOccultInfo(ref SimInfo.SimOccultInfo info)
		{
			info.OccultType = this.ClassOccultType;
			info.OccultProductVersion = ProductVersion.EP7;
			info.ShowGenderIcon = true;
		}

		public override void FixUpOccult(SimDescription simDescription)
		{
			// Only rebinds the cached sim; no trait, items or motive are granted here.
			this.mOwningSim = simDescription.CreatedSim;
		}

		public override void CreateMotives(Sim sim, InteractionScorer scorer)
		{
			// Creates the motive without setting its value, unlike SetupInstantiatedSim, which
			// fills it to the maximum.
			sim.Motives.CreateMotive(CommodityKind.MagicFatigue);
		}

		private void WitchAbilitiesTutorialCallback()
		{
			// If the lesson has not fired yet, the alarm stays and this callback runs again after
			// the next delay.
			Tutorialette.TriggerLesson(Lessons.WitchAbilities, PlumbBob.SelectedActor);
			bool flag = Tutorialette.HasLessonBeenTriggered(Lessons.WitchAbilities);
			if (flag)
			{
				PlumbBob.SelectedActor.RemoveAlarm(this.mWitchTutorialAlarm);
				this.mWitchTutorialAlarm = AlarmHandle.kInvalidHandle;
			}
		}

		public static bool CanBecomeWitch(SimDescription simDes, bool forImmediateChange)
		{
			// Same as the three-argument form with ignoreWitchCheck false.
			return OccultWitch.CanBecomeWitch(simDes, forImmediateChange, false);
		}

		public static bool CanBecomeWitch(SimDescription simDes, bool forImmediateChange, bool ignoreWitchCheck)
		{
			// Ghosts are refused unless ignoreWitchCheck is set.
			bool flag = simDes.IsGhost && !ignoreWitchCheck;
			if (flag)
			{
				return false;
			}
			// The other listed occult kinds are always refused. Existing witches and pregnant sims
			// are refused only when ignoreWitchCheck is false.
			bool flag2 = simDes.IsMummy || simDes.IsGenie || simDes.IsRobot || simDes.IsImaginaryFriend || simDes.IsWerewolf || simDes.IsFairy || simDes.IsVampire || (simDes.IsWitch && !ignoreWitchCheck) || (simDes.IsPregnant && !ignoreWitchCheck);
			bool flag3 = flag2;
			// An immediate change also refuses teens and younger: a teen passes with
			// forImmediateChange false but fails with true.
			return !flag3 && (!forImmediateChange || !simDes.TeenOrBelow);
		}

		[Tunable]
		[TunableComment("Range: 20-XXX. Description: Time that should pass before the Witch Abilities tutorial should fire after a Witch Sim is created in CAS.")]
		public static int kWitchAbilitiesTutorialDelay = 20;
	}
}

/*
 * Turns a sim into a robot occult and back. On addition it gives the sim a robot body outfit,
 * swaps the hunger, energy, bladder and hygiene motives for battery, maintenance and servo
 * motives, adds hidden robot traits and starts hover and face effects; on removal it reverses
 * those steps and builds fresh human outfits. The face effect has two sources that share state:
 * UpdateFaceVFXStateFromSTC shows a conversation effect and records its commodity in
 * mLastSTCCommodityType, while UpdateFacialVFXFromMood, hooked to the mood manager's
 * RobotMoodChanged event, picks an effect from mood. Leaving a conversation arms an alarm that
 * clears the recorded commodity, handing the face back to mood. Static helpers build robot
 * descriptions and find or cache robot outfits.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Environment;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Visa;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace;
using Sims3.UI.Hud;
using Sims3.SimIFace.CAS;
using Sims3.UI;

namespace Sims3.Gameplay.ActorSystems
{
	public class OccultRobot : OccultBaseClass
	{
		/// <summary>
		/// Live sim taken from the description's created sim in OnAddition and FixUpOccult; null
		/// when only the description exists.
		/// </summary>
		private Sim mOwningSim = null;
		/// <summary>
		/// Running face and hover effects; each is stopped and disposed before it is replaced or
		/// cleared, so at most one of each stays parented to the sim.
		/// </summary>
		private VisualEffect mFacialVFX = null;
		private VisualEffect mHoverVFX = null;
		/// <summary>
		/// Social commodity of the conversation effect last shown; Undefined means the face follows
		/// mood. While it is set and no conversation end has been seen, mood updates leave the face
		/// alone, and a repeat of the same commodity is skipped instead of restarting the effect.
		/// </summary>
		private CommodityTypes mLastSTCCommodityType = CommodityTypes.Undefined;
		/// <summary>
		/// Besides receiving left-conversation events, a non-null value tells SetupSimHandlers that
		/// the mood handler is already hooked.
		/// </summary>
		private EventListener mLeaveConversationListener = null;
		/// <summary>
		/// Set when the sim leaves a conversation; while true, conversation effects are ignored and
		/// mood may replace the recorded conversation face.
		/// </summary>
		private bool mReceivedConversationEnd = false;
		private bool mIsShutdown = false;

		/// <summary>
		/// Used by OnConversationLeft as the alarm delay, so 2.0 hands the face back to mood two
		/// game minutes after the sim leaves a conversation.
		/// </summary>
		[Tunable]
		[TunableComment("STC Timeout duration in minutes - after this the robot stc changes will re-enable")]
		private static float kMinutesToSTCTimeout = 2.0f;

		/// <summary>
		/// The three thresholds are tested from the top with &gt;=, so with 30, 0 and -30 a mood of
		/// 30 picks the Funny effect, 10 Neutral, -30 Awkward and -31 Steamed.
		/// </summary>
		[Tunable]
		[TunableComment("Mood value over which the robot displays happy facial vfx")]
		private static int kMoodLevelHappy = 30;

		[Tunable]
		[TunableComment("Mood value over which the robot displays neutral facial vfx")]
		private static int kMoodLevelNeutral = 0;

		[Tunable]
		[TunableComment("Mood value over which the robot displays sad facial vfx")]
		private static int kMoodLevelSad = -30;

		/// <summary>
		/// Eleven entries, indexed by build quality 0 through 10.
		/// </summary>
		[Tunable]
        [TunableComment("Motive Battery Power Decay per hour values based on build quality.")]
		public static float[] kQualityModifiersBatteryPower = { 1.0f, 1.0f, .90f, .90f, .70f, .60f, .50f, .40f, .30f, .20f, .10f };

		[Tunable]
        [TunableComment("Motive Maintenance Decay per hour values based on build quality.")]
        public static float[] kQualityModifiersMaintenance = { 1.0f, 1.0f, .90f, .90f, .70f, .60f, .50f, .40f, .30f, .20f, .10f };

        [Tunable]
        [TunableComment("Total Elements: 11 (0 - 10): Weight that each level is reached during creation.")]
        public static float[] kCreationLevelWeights = { 10.0f, 20.0f,  20.0f, 30.0f,  35.0f, 40.0f,  55.0f,  45.0f, 40.0f, 40.0f, 30.0f};

        /// <summary>
        /// Alarm armed by OnConversationLeft; kInvalidHandle when none is pending. It is removed
        /// before a new one is armed, in SwitchToMoodDrivenVFX and in OnRemoval, so at most one is
        /// pending.
        /// </summary>
        AlarmHandle mSTCTimeoutAlarmHandle = AlarmHandle.kInvalidHandle;

		private static Slot kRobotFaceVFXJoint = Sim.FXJoints.Head;
		private static Slot kRobotHoverVFXJoint = Sim.FXJoints.Pelvis;

		DateAndTime mLastTimeSelfDiagnoseRun;

		public bool IsShutdown
		{
			get
			{
				return mIsShutdown;
			}
		}

		public DateAndTime LastTimeSelfDiagnoseRun
		{
			get
			{
				return mLastTimeSelfDiagnoseRun;
			}
			set
			{
				mLastTimeSelfDiagnoseRun = value;
			}
		}

		/// <summary>
		/// Refuses the occult unless the EP11 product is installed and the sim passes
		/// CanBecomeRobot, which here only checks for an adult; after that the base class decides.
		/// </summary>
		public override bool CanAdd(SimDescription simDes, bool fromRestore)
		{
            if (!GameUtils.IsInstalled(ProductVersion.EP11))
            {
                return false;
            }

            if(CanBecomeRobot(simDes, false, false) == false)
            {
                return false;
            }

			return base.CanAdd(simDes, fromRestore);
		}

		public override void OnAddition(SimDescription simDes, bool overrideDefaultOutfit, bool isReward, bool fromRestore)
		{
            // Without the EP11 product the sim is left unchanged.
            if (!GameUtils.IsInstalled(ProductVersion.EP11))
            {
                return;
            }
            // Null when the description has no created sim; the final SetupInstantiatedSim call is
            // then skipped.
            mOwningSim = simDes.CreatedSim;

            RobotForms robotForms;
            ResourceKey robotOutfitKey;
            string robotOutfitName;
            SimOutfit genericOutfit;

			// A manager is created only when missing, so chips already on the description are
			// kept.
			if (simDes.TraitChipManager == null)
			{
				simDes.TraitChipManager = new TraitChipManager(simDes);
				simDes.TraitChipManager.InitializeTraitChips();
			}

			simDes.AgingEnabled = false;

			robotOutfitKey = simDes.DefaultOutfitKey;
			// With no robot data on the description, fresh data is created for outfit selection;
			// if even that fails the method stops before any outfit change.
			CASRobotData robotData = simDes.SupernaturalData as CASRobotData;
			if (robotData == null)
			{
				robotData = CASSupernaturalData.Create(OccultTypes.Robot) as CASRobotData;
				if (robotData == null)
				{
					return;
				}
			}

			// An invalid default outfit forces the override path so that a robot outfit gets
			// chosen.
			genericOutfit = new SimOutfit(robotOutfitKey);
			if (!genericOutfit.IsValid)
			{
				overrideDefaultOutfit = true;
			}

			if (overrideDefaultOutfit)
			{
				robotOutfitName = null;
				robotForms = RobotForms.Random;
				if (robotData != null)
				{
					robotOutfitName = robotData.CustomOutfitName;
					robotForms = robotData.Form;
				}

				// A custom outfit name wins. Otherwise a Random form becomes Bipedal or Hovering
				// by coin flip, and a numbered outfit of that form is picked.
				if (String.IsNullOrEmpty(robotOutfitName))
				{
					if (robotForms == RobotForms.Random)
					{
						robotForms = RobotForms.Bipedal;
						if (RandomUtil.CoinFlip())
						{
							robotForms = RobotForms.Hovering;
						}
					}

					robotOutfitName = GetRobotRandomOutfitName(simDes.Age, simDes.Gender, robotForms);
				}

				// A null name or a missing resource gives kInvalidResourceKey here.
				robotOutfitKey = GetRobotOutfitKey(robotOutfitName);
			}

			// Only EP11 outfit keys are cached into a per-sim outfit; any other key keeps the
			// generic outfit built above from the original default key.
			if (ResourceUtils.GroupIdToProductVersion(robotOutfitKey.GroupId) == ProductVersion.EP11)
			{
				genericOutfit = CreateRobotOutfit(simDes, robotOutfitKey);
			}

			// Naked outfits are replaced when overriding or when the sim has none; AddRobotOutfit
			// does nothing with an invalid outfit.
			if (overrideDefaultOutfit || simDes.GetOutfitCount(OutfitCategories.Naked) == 0)
			{
				AddRobotOutfit(simDes, genericOutfit);
			}

			robotData.SetupVFXDataIfNeeded(simDes);

			simDes.VoicePitchModifier = RandomUtil.GetFloat(1.2f, 1.6f);
			simDes.VoiceVariation = (VoiceVariationType)RandomUtil.GetInt(2);

			if (mOwningSim != null)
			{
				SetupInstantiatedSim(mOwningSim);
			}
		}

		public override void SetupInstantiatedSim(Sim owningSim)
		{
			base.SetupInstantiatedSim(owningSim);

            if (owningSim != null)
            {
                // Replaces human needs with robot needs; the battery and maintenance motives are
                // filled to max, so a newly set-up robot starts fully charged and maintained.
                Motives cachedMotives = owningSim.Motives;
                {
                    cachedMotives.RemoveMotive(CommodityKind.Hunger);
                    cachedMotives.RemoveMotive(CommodityKind.Energy);
                    cachedMotives.RemoveMotive(CommodityKind.Bladder);
                    cachedMotives.RemoveMotive(CommodityKind.Hygiene);

                    cachedMotives.CreateMotive(CommodityKind.BatteryPower);
                    cachedMotives.CreateMotive(CommodityKind.Maintenence);
                    cachedMotives.CreateMotive(CommodityKind.ServoBot);

                    cachedMotives.SetMax(CommodityKind.BatteryPower);
                    cachedMotives.SetMax(CommodityKind.Maintenence);
                }

                // These traits and the Future skill override are taken off again in OnRemoval.
                owningSim.SimDescription.TraitManager.AddHiddenElement(TraitNames.FutureSim);
                owningSim.SimDescription.TraitManager.AddHiddenElement(TraitNames.RobotHiddenTrait);

                owningSim.SimDescription.SkillManager.AddRobotOverrideSkill(SkillNames.Future);

                CASRobotData robotData = owningSim.SimDescription.SupernaturalData as CASRobotData;
                if (robotData != null)
                {
                    // The mood-driven face is hooked only when an idle face effect exists, since
                    // UpdateFacialVFXFromMood changes only an effect that is already running.
                    if (!String.IsNullOrEmpty(robotData.IdleFaceVFXName))
                    {
                        if (mOwningSim.MoodManager != null)
                        {
                            mOwningSim.MoodManager.RobotMoodChanged += UpdateFacialVFXFromMood;


                            mLeaveConversationListener = EventTracker.AddListener(EventTypeId.kLeftConversation, OnConversationLeft);
                        }
                    }

                    // The form decides which hidden trait is added; OnRemoval removes the matching
                    // one.
                    if (robotData.Form == RobotForms.Hovering)
                    {
                        owningSim.SimDescription.TraitManager.AddHiddenElement(TraitNames.HoverBot);
                    }
                    else
                    {
                        owningSim.SimDescription.TraitManager.AddHiddenElement(TraitNames.BipedBot);
                    }
                }

                if (owningSim.DreamsAndPromisesManager != null)
                {
                    owningSim.DreamsAndPromisesManager.RemoveExistingLifetimeWish();
                }

                if (owningSim.SimDescription.TraitChipManager != null)
                {
                    owningSim.SimDescription.TraitChipManager.ResetAllInstalledChips();
                }

                // Runs after the motive swap, so the new robot motives are raised as well.
                foreach (Motive motive in cachedMotives.AllMotives)
                {
                    motive.Value += 1.0f;
                }

                ActiveTopic.AddToSim(owningSim, "Trait Chips");

                {
                    // The first naked outfit, which AddRobotOutfit sets to the robot body, goes
                    // onto the in-game object before the effects are parented to its head and
                    // pelvis.
                    SimOutfit currentOutfit = mOwningSim.SimDescription.GetOutfit(OutfitCategories.Naked, 0);
                    if (currentOutfit != null)
                    {
                        CASUtils.SetOutfitInGameObject(currentOutfit.Key, owningSim.ObjectId);
                    }

                    StartRobotVFX();
                }
            }
		}

		/// <summary>
		/// Rebuilds the hover and idle face effects from the robot data. StopVFX runs first, so
		/// repeated calls such as those from FixUpOccult do not stack effects; an empty effect name
		/// leaves that effect off.
		/// </summary>
		private void StartRobotVFX()
		{
			StopVFX();

			CASRobotData robotData = mOwningSim.SimDescription.SupernaturalData as CASRobotData;
			if (robotData != null)
			{
				if (!String.IsNullOrEmpty(robotData.HoverVFXName))
				{
					mHoverVFX = VisualEffect.Create(robotData.HoverVFXName);
					if (mHoverVFX != null)
					{
						mHoverVFX.ParentTo(mOwningSim, kRobotHoverVFXJoint);
						mHoverVFX.Start();
					}
				}

				if (!String.IsNullOrEmpty(robotData.IdleFaceVFXName))
				{
					mFacialVFX = VisualEffect.Create(robotData.IdleFaceVFXName);
					if (mFacialVFX != null)
					{
						mFacialVFX.ParentTo(mOwningSim, kRobotFaceVFXJoint);
						mFacialVFX.Start();
					}
				}

				robotData.SetupVFXDataIfNeeded(mOwningSim.SimDescription);
			}
		}

		public override void SetupSimHandlers()
		{
			base.SetupSimHandlers();

			if (mOwningSim != null && mOwningSim.SimDescription.SupernaturalData != null)
			{
				CASRobotData robotData = mOwningSim.SimDescription.SupernaturalData as CASRobotData;
				if (robotData != null)
				{
					robotData.SetupVFXDataIfNeeded(mOwningSim.SimDescription);

					if (!String.IsNullOrEmpty(robotData.IdleFaceVFXName))
					{
						if (mOwningSim.MoodManager != null)
						{
							// The null listener check skips hooking when SetupInstantiatedSim has
							// already done it; the -= before += keeps a single subscription even
							// if the handler was left attached.
							if (mLeaveConversationListener == null)
							{
                                mOwningSim.MoodManager.RobotMoodChanged -= UpdateFacialVFXFromMood;
								mOwningSim.MoodManager.RobotMoodChanged += UpdateFacialVFXFromMood;

								mLeaveConversationListener = EventTracker.AddListener(EventTypeId.kLeftConversation, OnConversationLeft);
							}
						}
					}
				}
			}
		}

		public override void OnRemoval(SimDescription simDes)
		{
			Sim owningSim = simDes.CreatedSim;

			// Description-level resets run even when no sim is instantiated.
			simDes.TraitChipManager = null;

			simDes.AgingEnabled = true;

			// Drops the robot body stored as the first naked outfit.
			if (simDes.GetOutfitCount(OutfitCategories.Naked) > 0)
			{
				simDes.RemoveOutfit(OutfitCategories.Naked, 0, true);
			}

			// Every remaining step needs the live sim; with no created sim only the steps above
			// run.
			if (owningSim != null)
			{
				// Gives new random traits and a random human first and last name from the current
				// world.
				Genetics.AssignRandomTraits(simDes);

				simDes.FirstName = SimUtils.GetRandomGivenName(simDes.IsMale, GameUtils.GetCurrentWorld());
				simDes.LastName = SimUtils.GetRandomFamilyName(GameUtils.GetCurrentWorld());

				// Random human outfits are built before the sim switches to its naked outfit and
				// its walk style is cleared.
				FixupOutfits_OnRemoval(simDes);

				owningSim.SwitchToOutfitWithoutSpin(OutfitCategories.Naked);
				owningSim.SimRoutingComponent.ClearWalkStyle(RequestedWalkStyle);

				simDes.TraitManager.RemoveElement(TraitNames.RobotHiddenTrait);
				simDes.TraitManager.RemoveElement(TraitNames.FutureSim);

				simDes.SkillManager.RemoveRobotOverrideSkill(SkillNames.Future);

				simDes.VoicePitchModifier = 0.0f;
				simDes.VoiceVariation = VoiceVariationType.None;

				// The form tells which trait SetupInstantiatedSim added; with no robot data, the
				// biped trait is the one removed.
				CASRobotData robotData = simDes.SupernaturalData as CASRobotData;
				if (robotData != null && robotData.Form == RobotForms.Hovering)
				{
					simDes.TraitManager.RemoveElement(TraitNames.HoverBot);
				}
				else
				{
					simDes.TraitManager.RemoveElement(TraitNames.BipedBot);
				}

				if (mFacialVFX != null)
				{
					mFacialVFX.Stop(VisualEffect.TransitionType.HardTransition);
					mFacialVFX.Dispose();
					mFacialVFX = null;
				}

				if (mHoverVFX != null)
				{
					mHoverVFX.Stop(VisualEffect.TransitionType.HardTransition);
					mHoverVFX.Dispose();
					mHoverVFX = null;
				}

				ActiveTopic.RemoveTopicFromSim(owningSim, "Trait Chips");
				
                // Restores the human motives, including social and fun, and then drops the robot
                // ones.
                Motives cachedMotives = owningSim.Motives;
                {
                    cachedMotives.CreateMotive(CommodityKind.Hunger);
                    cachedMotives.CreateMotive(CommodityKind.Energy);
                    cachedMotives.CreateMotive(CommodityKind.Bladder);
                    cachedMotives.CreateMotive(CommodityKind.Hygiene);
                    cachedMotives.CreateMotive(CommodityKind.Social);
                    cachedMotives.CreateMotive(CommodityKind.Fun);

                    cachedMotives.RemoveMotive(CommodityKind.BatteryPower);
                    cachedMotives.RemoveMotive(CommodityKind.Maintenence);
                    cachedMotives.RemoveMotive(CommodityKind.ServoBot);
                }

				// The mood handler is unhooked, any pending timeout alarm is cancelled and the
				// listener is removed, so none of them reaches this instance after removal.
				if (owningSim.MoodManager != null)
				{
					owningSim.MoodManager.RobotMoodChanged -= UpdateFacialVFXFromMood;
				}

				if (mSTCTimeoutAlarmHandle != AlarmHandle.kInvalidHandle)
				{
					owningSim.RemoveAlarm(mSTCTimeoutAlarmHandle);
					mSTCTimeoutAlarmHandle = AlarmHandle.kInvalidHandle;
				}

				if (mLeaveConversationListener != null)
				{
					EventTracker.RemoveListener(mLeaveConversationListener);
					mLeaveConversationListener = null;
				}
			}
		}

		public override OccultTypes ClassOccultType
		{
			get
			{
				return OccultTypes.Robot;
			}
		}

		/// <summary>
		/// Fills the HUD data: gender and age icons are hidden; captions and descriptions are
		/// replaced for motive slots 0, 1 and 4; two icons each are set for slots 0, 1, 3 and 4,
		/// with slots 0 and 1 showing battery and maintenance.
		/// </summary>
		public override void UpdateSimOccultInfo(ref SimInfo.SimOccultInfo info)
		{
			info.OccultType = ClassOccultType;
			info.OccultProductVersion = ProductVersion.EP11;
			info.ShowGenderIcon = false;
			info.ShowAgeIcon = false;
			info.MotiveNameID[0] = "Ui/Caption/HUD/MotivesPanel:MotiveHungerRobot";
			info.MotiveNameID[1] = "Ui/Caption/HUD/MotivesPanel:MotiveBladderRobot";
			info.MotiveNameID[4] = "Ui/Caption/HUD/MotivesPanel:MotiveFun";
			info.MotiveDescriptionID[0] = "Ui/Caption/HUD/MotivesPanel:MotiveDescriptionHungerRobot";
			info.MotiveDescriptionID[1] = "Ui/Caption/HUD/MotivesPanel:MotiveDescriptionBladderRobot";
			info.MotiveDescriptionID[4] = "Ui/Caption/HUD/MotivesPanel:MotiveDescriptionFun";
			info.MotiveIconPNGKey[0, 0] = ResourceKey.CreatePNGKey("motivebattery_robot1", 0);
			info.MotiveIconPNGKey[0, 1] = ResourceKey.CreatePNGKey("motivebattery_robot2", 0);
			info.MotiveIconPNGKey[1, 0] = ResourceKey.CreatePNGKey("motivemaintenance_robot1", 0);
			info.MotiveIconPNGKey[1, 1] = ResourceKey.CreatePNGKey("motivemaintenance_robot2", 0);
			info.MotiveIconPNGKey[4, 0] = ResourceKey.CreatePNGKey("motivefun_robot1", 0);
			info.MotiveIconPNGKey[4, 1] = ResourceKey.CreatePNGKey("motivefun_robot2", 0);
			info.MotiveIconPNGKey[3, 0] = ResourceKey.CreatePNGKey("motivesocial_robot1", 0);
			info.MotiveIconPNGKey[3, 1] = ResourceKey.CreatePNGKey("motivesocial_robot2", 0);
		}

		/// <summary>
		/// Rebinds the live sim and restarts its effects; the mood handler and the listener are
		/// left as they are.
		/// </summary>
		public override void FixUpOccult(SimDescription simDescription)
		{
			mOwningSim = simDescription.CreatedSim;
			if (mOwningSim != null)
			{
				StartRobotVFX();
			}
		}

		/// <summary>
		/// Performs the same motive swap as SetupInstantiatedSim, and also fills Social and Fun to
		/// max.
		/// </summary>
		public override void CreateMotives(Sim sim, InteractionScorer scorer)
		{
			sim.Motives.RemoveMotive(CommodityKind.Hunger);
			sim.Motives.RemoveMotive(CommodityKind.Energy);
			sim.Motives.RemoveMotive(CommodityKind.Bladder);
			sim.Motives.RemoveMotive(CommodityKind.Hygiene);

			sim.Motives.CreateMotive(CommodityKind.BatteryPower);
			sim.Motives.CreateMotive(CommodityKind.Maintenence);
			sim.Motives.CreateMotive(CommodityKind.ServoBot);

			sim.Motives.SetMax(CommodityKind.BatteryPower);
			sim.Motives.SetMax(CommodityKind.Maintenence);
			sim.Motives.SetMax(CommodityKind.Social);
			sim.Motives.SetMax(CommodityKind.Fun);
		}

		public static bool CanBecomeRobot(SimDescription simDes, bool forImmediateChange)
		{
            return CanBecomeRobot(simDes, forImmediateChange, false);
        }

		/// <summary>
		/// True only for an adult with forImmediateChange false; an adult with forImmediateChange
		/// true gets false, and so does a teen either way.
		/// </summary>
		public static bool CanBecomeRobot(SimDescription simDes, bool forImmediateChange, bool ignoreWitchCheck)
		{
			if (simDes.Age != CASAgeGenderFlags.Adult)
                return false;
			if (forImmediateChange)
                return false;

			return true;
		}

		/// <summary>
		/// When no numbered outfit exists for the age, gender and form, the null name becomes
		/// kInvalidResourceKey further down the chain.
		/// </summary>
		public static SimDescription MakeRobot(CASAgeGenderFlags age, CASAgeGenderFlags gender, RobotForms form)
		{
			string outfitName = GetRobotRandomOutfitName(age, gender, form);
			return MakeRobot(outfitName);
		}

		public static SimDescription MakeRobot(string outfitName)
		{
			ResourceKey robotOutfitKey = GetRobotOutfitKey(outfitName);

			return MakeRobot(robotOutfitKey);
		}

		/// <summary>
		/// Builds a description from the outfit, gives it a robot first name and an empty last
		/// name, defaults a missing age to Adult, then adds the Robot occult. addAllOutfits is true
		/// only when the outfit is invalid.
		/// </summary>
		public static SimDescription MakeRobot(ResourceKey outfitKey)
		{
			SimOutfit genericOutfit = new SimOutfit(outfitKey);
			SimDescription simDescription = new SimDescription(genericOutfit);
			simDescription.HomeWorld = GameUtils.GetCurrentWorld();

			simDescription.FirstName = SimUtils.GetRandomRobotGivenName(simDescription.Gender == CASAgeGenderFlags.Male);
			simDescription.LastName = String.Empty;

			if (simDescription.Age == CASAgeGenderFlags.None)
			{
				simDescription.Age = CASAgeGenderFlags.Adult;
			}

			bool addAllOutfits = !genericOutfit.IsValid;
			simDescription.OccultManager.AddOccultType(OccultTypes.Robot, addAllOutfits, false, false);

			return simDescription;
		}

		/// <summary>
		/// Probes numbered EP11 outfit names from 1 upward, stops at the first missing one and
		/// picks one of those found at random. For an adult female bipedal robot it tries
		/// "afRobotBipedal1", "afRobotBipedal2" and so on; if 1 and 2 exist, the probe stops at 3
		/// and one of those two is returned. If 1 is missing it returns null, even when higher
		/// numbers exist.
		/// </summary>
		public static string GetRobotRandomOutfitName(CASAgeGenderFlags age, CASAgeGenderFlags gender, RobotForms form)
		{
			bool exists = false;
            string outfitName;
			int counter = 1;
			ResourceKey outfitKey = ResourceKey.kInvalidResourceKey;

			if (age == CASAgeGenderFlags.None)
			{
				age = CASAgeGenderFlags.Adult;
			}

			if (gender == CASAgeGenderFlags.None)
			{
				gender = RandomUtil.CoinFlip() ? CASAgeGenderFlags.Male : CASAgeGenderFlags.Female;
			}

			List<string> possibleOutfitNames = new List<string>();

			do
			{
				outfitName = String.Format("{0}{1}Robot{2}{3}", new object[] { age.ToString().ToLower()[0], gender.ToString().ToLower()[0], form.ToString(), counter++});
				outfitKey = ResourceKey.CreateOutfitKeyFromProductVersion(outfitName, ProductVersion.EP11);
				exists = World.ResourceExists(outfitKey);
				if (exists)
				{
					possibleOutfitNames.Add(outfitName);
				}
			}
			while (exists);

			if (possibleOutfitNames.Count > 0)
			{
				return RandomUtil.GetRandomObjectFromList<string>(possibleOutfitNames);
			}

			return null;
		}

		/// <summary>
		/// Uses the default stop transition; the removal and face-change paths use a hard
		/// transition instead.
		/// </summary>
		public void StopVFX()
		{
            if (mFacialVFX != null)
            {
                mFacialVFX.Stop();
                mFacialVFX.Dispose();
                mFacialVFX = null;
            }

            if (mHoverVFX != null)
            {
            	mHoverVFX.Stop();
            	mHoverVFX.Dispose();
            	mHoverVFX = null;
            }
        }

		/// <summary>
		/// Shutting down removes only the face effect, and the hover effect stays. Turning on again
		/// recreates the idle face only after a real shutdown, so two calls with false do not
		/// create two effects. While shut down, both face update paths return early.
		/// </summary>
		public void SetShutDown(bool setTo)
		{
			bool wasShutdown = mIsShutdown;
			mIsShutdown = setTo;

			if (mIsShutdown)
			{
				if (mFacialVFX != null)
				{
					mFacialVFX.Stop();
					mFacialVFX.Dispose();
					mFacialVFX = null;
				}
			}
			else
			{
				if (wasShutdown)
				{
					CASRobotData robotData = mOwningSim.SimDescription.SupernaturalData as CASRobotData;
					if (robotData != null)
					{
						if (!String.IsNullOrEmpty(robotData.IdleFaceVFXName))
						{
							mFacialVFX = VisualEffect.Create(robotData.IdleFaceVFXName);
							if (mFacialVFX != null)
							{
								mFacialVFX.ParentTo(mOwningSim, kRobotFaceVFXJoint);
								mFacialVFX.Start();
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Looks the name up under the base game first and then under EP11. It returns
		/// kInvalidResourceKey when neither has it or the name is null or empty.
		/// </summary>
		public static ResourceKey GetRobotOutfitKey(string sourceOutfitName)
		{
			ResourceKey outfitKey = ResourceKey.kInvalidResourceKey;
			if (!String.IsNullOrEmpty(sourceOutfitName))
			{
				outfitKey = ResourceKey.CreateOutfitKeyFromProductVersion(sourceOutfitName, ProductVersion.BaseGame);
				if (!World.ResourceExists(outfitKey))
				{
					outfitKey = ResourceKey.CreateOutfitKeyFromProductVersion(sourceOutfitName, ProductVersion.EP11);
				}

				if (!World.ResourceExists(outfitKey))
				{
					outfitKey = ResourceKey.kInvalidResourceKey;
				}
			}
			else
			{
				sourceOutfitName = "NullOutfitName";
			}

			return outfitKey;
		}

		public static void AddRobotOutfit(SimDescription simDescription, ResourceKey outfitKey)
		{
			SimOutfit newOutfit = CreateRobotOutfit(simDescription, outfitKey);

			AddRobotOutfit(simDescription, newOutfit);
		}

		/// <summary>
		/// An invalid outfit is ignored and existing outfits stay. Otherwise every naked outfit is
		/// replaced by this one, the description is updated from it, the effect data is refreshed
		/// with the extra true argument, and a live sim switches to it.
		/// </summary>
		public static void AddRobotOutfit(SimDescription simDescription, SimOutfit outfit)
		{
			if (outfit.IsValid)
			{
				simDescription.RemoveOutfits(OutfitCategories.Naked, true);
				simDescription.AddOutfit(outfit, OutfitCategories.Naked, true);
				simDescription.UpdateFromOutfit(OutfitCategories.Naked);
				CASRobotData robotData = simDescription.SupernaturalData as CASRobotData;
				if (robotData != null)
				{
					robotData.SetupVFXDataIfNeeded(simDescription, true);
				}

				if (simDescription.CreatedSim != null)
				{
					simDescription.CreatedSim.SwitchToOutfitWithoutSpin(OutfitCategories.Naked);
				}
			}
		}

		/// <summary>
		/// Caches the outfit under a name built from the description id, so description 42 gives
		/// "RobotOutfitInstance_42". When the key does not resolve, the invalid generic outfit is
		/// returned as is, and callers test IsValid.
		/// </summary>
		private static SimOutfit CreateRobotOutfit(SimDescription simDescription, ResourceKey outfitKey)
		{
			string resourceName = "RobotOutfitInstance_" + simDescription.SimDescriptionId;
			SimOutfit gernericOutfit = new SimOutfit(outfitKey);
			if (gernericOutfit.IsValid)
			{
				SimBuilder builder = new SimBuilder();
				builder.UseCompression = true;
				OutfitUtils.SetOutfit(builder, gernericOutfit, simDescription);

				ResourceKey resourceKey = builder.CacheOutfit(resourceName);
				SimOutfit newOutfit = new SimOutfit(resourceKey);

				return newOutfit;
			}

			return gernericOutfit;
		}

		/// <summary>
		/// One builder serves every category. Everyday is built first with a random skin tone,
		/// which stays set on the builder for the later categories. Cache names join the full name
		/// and the category, for example "CASCore.CloneOutfits_" + name + "Everyday".
		/// </summary>
		private void FixupOutfits_OnRemoval(SimDescription des)
		{
			SimBuilder builder = new SimBuilder();

			builder.Age = des.Age;
			builder.Gender = des.Gender;
			builder.Species = CASAgeGenderFlags.Human;

			Genetics.MakeRandomOutfit(builder, OutfitCategories.Everyday, false);
			OutfitUtils.AddMissingParts(builder, OutfitCategories.Everyday, des);

			Genetics.GetGeneticHairColor(GameUtils.GetCurrentWorld());
			float colorIndex = 0.0f;
			// RandomSkin fills colorIndex through ref, and it is stored with the skin key.
			ResourceKey skinKey = Genetics.RandomSkin(false, GameUtils.GetCurrentWorld(), ref colorIndex);
			builder.SkinTone = skinKey;
			builder.SkinToneIndex = colorIndex;

			{
				string key = des.FullName;
				string resourceKey = "CASCore.CloneOutfits_" + key + OutfitCategories.Everyday.ToString();
				ResourceKey res = builder.CacheOutfit(resourceKey);
				SimOutfit fullSet = new SimOutfit(res);
				des.AddOutfit(fullSet, OutfitCategories.Everyday);
			}

			// The listed values get no outfit in this loop; Everyday already has one from the
			// block above, and the rest are added with the true flag.
			Array allOutfits = Enum.GetValues(typeof(OutfitCategories));
			foreach (OutfitCategories cat in allOutfits)
			{
				switch (cat)
				{
					case OutfitCategories.None:
					case OutfitCategories.Everyday:
					case OutfitCategories.PrimaryCategories:
					case OutfitCategories.PrimaryHorseCategories:
					case OutfitCategories.Special:
					case OutfitCategories.Supernatural:
					case OutfitCategories.All:
					case OutfitCategories.CurrentOutfitCategory:
						continue;
					default:
						Genetics.MakeRandomOutfit(builder, cat, true);
						OutfitUtils.AddMissingParts(builder, cat, des);
						string key = des.FullName;
						string resourceKey = "CASCore.CloneOutfits_" + key + cat.ToString();
						ResourceKey res = builder.CacheOutfit(resourceKey);
						SimOutfit fullSet = new SimOutfit(res);
						des.AddOutfit(fullSet, cat, true);
						break;
				}
			}
		}

		/// <summary>
		/// Skips when there is no sim, after a conversation end that has not timed out, for the
		/// commodity already shown, or while shut down. The commodity is recorded before the effect
		/// lookup, so one with no effect still holds off mood updates.
		/// </summary>
		public void UpdateFaceVFXStateFromSTC(CommodityTypes stc)
		{
			if (mOwningSim == null || mReceivedConversationEnd == true || mLastSTCCommodityType == stc || mIsShutdown)
			{
				return;
			}

			mLastSTCCommodityType = stc;

			CASRobotData robotData = mOwningSim.SimDescription.SupernaturalData as CASRobotData;
			if (robotData != null)
			{
				string vfxName = robotData.GetVFXName(stc);
				if (!String.IsNullOrEmpty(vfxName))
				{
					ChangeVFX(vfxName);
				}
			}
		}

		/// <summary>
		/// Alarm callback: clears the handle and the recorded commodity but does not redraw. The
		/// next UpdateFacialVFXFromMood call then resets mReceivedConversationEnd; until it runs,
		/// conversation effects stay blocked.
		/// </summary>
		private void SwitchToMoodDrivenVFX()
		{
			if (mSTCTimeoutAlarmHandle != AlarmHandle.kInvalidHandle)
			{
				mOwningSim.RemoveAlarm(mSTCTimeoutAlarmHandle);
				mSTCTimeoutAlarmHandle = AlarmHandle.kInvalidHandle;
			}

			mLastSTCCommodityType = CommodityTypes.Undefined;
		}

		/// <summary>
		/// Receives left-conversation events for every sim and ignores other actors while keeping
		/// the listener. A pending alarm is replaced, so the timeout counts from the latest exit.
		/// </summary>
		private ListenerAction OnConversationLeft(Event e)
		{
			if (e.Actor != mOwningSim)
			{
				return ListenerAction.Keep;
			}

			if (mSTCTimeoutAlarmHandle != AlarmHandle.kInvalidHandle)
			{
				mOwningSim.RemoveAlarm(mSTCTimeoutAlarmHandle);
			}

			mSTCTimeoutAlarmHandle = mOwningSim.AddAlarm(kMinutesToSTCTimeout, TimeUnit.Minutes, SwitchToMoodDrivenVFX, "mSTCTimeoutAlarmHandle", AlarmType.AlwaysPersisted); 

			// With this flag set and the commodity still recorded, the mood face replaces the
			// conversation face at once, while the flag reset waits for the alarm.
			mReceivedConversationEnd = true;
			UpdateFacialVFXFromMood();
			return ListenerAction.Keep;
		}

		private void UpdateFacialVFXFromMood()
		{
			if (mOwningSim == null || mOwningSim.MoodManager == null || mIsShutdown)
			{
				return;
			}

			// Blocks mood changes while a conversation effect is showing and the sim is still in
			// that conversation.
			if (mLastSTCCommodityType != CommodityTypes.Undefined && mReceivedConversationEnd == false)
			{
				return;
			}

			if (mLastSTCCommodityType == CommodityTypes.Undefined && mReceivedConversationEnd == true)
			{
				mReceivedConversationEnd = false;
			}

			CASRobotData robotData = mOwningSim.SimDescription.SupernaturalData as CASRobotData;
			if (robotData == null)
			{
				return;
			}

			string requestedVFXName = String.Empty;

			// A mood-mode trait overrides the mood value: happy first, then sad, and otherwise
			// angry.
			if (mOwningSim.TraitManager.HasAnyElement(TraitNames.BotHappyModeHiddenTrait, TraitNames.BotSadModeHiddenTrait, TraitNames.BotAngryModeHiddenTrait))
			{
				if (mOwningSim.TraitManager.HasElement(TraitNames.BotHappyModeHiddenTrait))
				{
					requestedVFXName = robotData.GetVFXName(CommodityTypes.Funny);
				}
				else if (mOwningSim.TraitManager.HasElement(TraitNames.BotSadModeHiddenTrait))
				{
					requestedVFXName = robotData.GetVFXName(CommodityTypes.Awkward);
				}
				else
				{
					requestedVFXName = robotData.GetVFXName(CommodityTypes.Steamed);
				}
			}
			else
			{
				int moodValue = mOwningSim.MoodManager.MoodValue;
				if (moodValue >= kMoodLevelHappy)
				{
					requestedVFXName = robotData.GetVFXName(CommodityTypes.Funny);
				}
				else if (moodValue >= kMoodLevelNeutral)
				{
					requestedVFXName = robotData.GetVFXName(CommodityTypes.Neutral);
				}
				else if (moodValue >= kMoodLevelSad)
				{
					requestedVFXName = robotData.GetVFXName(CommodityTypes.Awkward);
				}
				else
				{
					requestedVFXName = robotData.GetVFXName(CommodityTypes.Steamed);
				}
			}

			// Changes the face only when a name was found, a face effect is running and the name
			// differs, so with no running face nothing is created here.
			if (requestedVFXName != String.Empty && mFacialVFX != null)
			{
				if (mFacialVFX.EffectName != requestedVFXName)
				{
					ChangeVFX(requestedVFXName);
				}
			}
		}

		/// <summary>
		/// Swaps the face effect with hard transitions on both ends. If creation returns null the
		/// field stays null, and UpdateFacialVFXFromMood then makes no change until something
		/// recreates the face.
		/// </summary>
		private void ChangeVFX(string newName)
		{
			if (mFacialVFX != null)
			{
				mFacialVFX.Stop(VisualEffect.TransitionType.HardTransition);
				mFacialVFX.Dispose();
			}


			mFacialVFX = VisualEffect.Create(newName);
			if (mFacialVFX != null)
			{
				mFacialVFX.ParentTo(mOwningSim, kRobotFaceVFXJoint);
				mFacialVFX.Start(VisualEffect.TransitionType.HardTransition);
			}
		}
	}
}

/*
 * Implements the firefighter active career: the career's timing, coworker, carpool, uniform and
 * alarm rules, plus the interactions a firefighter uses (upgrading the extinguisher, heading to
 * the current job alone or with others, smashing a burning object). Static tables are filled once
 * by ParseStaticData from the "FireFighting" data and then read by level, job id or rescue kind. A
 * static map ties each fire station lot to one registered worker, and new or transferred
 * firefighters join that worker's coworker group. A static emergency job is shared by every
 * selectable firefighter through CurrentJob. Per-sim alarm handles drive the emergency response,
 * the return to the station and a later thank-you phone call.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.FireFightingObjects;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Tutorial;
using Sims3.UI.ObjectPicker;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
	/// <summary>
	/// Firefighter active career
	/// </summary>
	public partial class ActiveFireFighter : ActiveCareer
	{
		#region Inner Classes

		/// <summary>
		/// Solo interaction that upgrades the extinguisher over several sessions. Progress lives in
		/// the career's UpgradeTracker, so stopping early keeps the partial progress for the next
		/// run.
		/// </summary>
		public class UpgradeExtinguisher : Interaction<Sim, Sim>
		{
			public override string GetInteractionName()
			{
				return Localization.LocalizeString("Gameplay/ObjectComponents/Upgrade:CompletePercentZero", new object[]
				{
					UpgradableComponent.GetUpgradeTypeString(Upgrade.UpgradedExtinguisher)
				});
			}

			/// <summary>
			/// When a tracker exists, it builds the stages from the remaining progress. On a first
			/// attempt there is no tracker yet, so a single timed stage of the full UpgradeTime is
			/// used.
			/// </summary>
			public override void ConfigureInteraction()
			{
				ActiveFireFighter activeFirefighter = this.Actor.Occupation as ActiveFireFighter;
				if (activeFirefighter == null)
				{
					return;
				}
				if (activeFirefighter.UpgradeTracker != null)
				{
					activeFirefighter.UpgradeTracker.ConfigureStages(this, UpgradeExtinguisher.UpgradeTime);
					return;
				}
				TimedStage secondStage = new TimedStage(this.GetInteractionName(), UpgradeExtinguisher.UpgradeTime, false, true, true);
				base.Stages = new List<Stage>(new Stage[]
				{
					secondStage
				});
			}

			/// <summary>
			/// Skill points scale with time actually spent, not with completion. For example,
			/// stopping after 30 of 60 minutes gives 30 / 60 * 5 = 2.5 Handiness points. The
			/// upgrade itself is granted only when the tracker reports completion.
			/// </summary>
			protected override bool Run()
			{
				ActiveFireFighter activeFirefighter = this.Actor.Occupation as ActiveFireFighter;
				if (activeFirefighter == null)
				{
					return false;
				}
				// Adds the Handiness skill if the Sim lacks it, so the AddPoints and
				// UpgradeSuccess calls below always have a skill object.
				Handiness skill = this.Actor.SkillManager.GetSkill<Handiness>(SkillNames.Handiness) ?? this.Actor.SkillManager.AddElement(SkillNames.Handiness) as Handiness;
				base.StandardEntry();
				base.BeginCommodityUpdates();
				base.EnterStateMachine("ExtinguisherUpgrade", "Enter", "x");
				// Chooses the bar-stool animation variant from the Sim's current seat.
				base.mCurrentStateMachine.SetParameter("onBarStool", this.Actor.Posture.Container is IChairBarStool);
				DateAndTime time = SimClock.CurrentTime();
				// StartProgress reuses the existing tracker, so progress from earlier sessions
				// carries over into this one.
				ProgressTracker progress = activeFirefighter.StartProgress(this, UpgradeExtinguisher.UpgradeTime, UpgradeExtinguisher.kUpgradeGlow);
				base.AnimateSim("Upgrade");
				bool success = this.DoLoop(ExitReason.Default);
				base.AnimateSim("Exit");
				// The meter is stopped before elapsed time is measured and before completion is
				// checked.
				progress.Stop(this.Actor);
				float elapsedTime = SimClock.ElapsedTime(TimeUnit.Minutes, time);
				float skillPoints = elapsedTime / UpgradeExtinguisher.UpgradeTime * UpgradeExtinguisher.SkillGainRate;
				skill.AddPoints(skillPoints);
				if (progress.IsComplete())
				{
					skill.UpgradeSuccess(Upgrade.UpgradedExtinguisher, this.Actor);
					EventTracker.SendEvent(EventTypeId.kFirefighterUpgradeExtinguisher, this.Actor);
				}
				base.EndCommodityUpdates(success);
				base.StandardExit();
				return success;
			}

			/// <summary>
			/// Stops the tracker on every exit path, including cancellation, after base cleanup has
			/// run.
			/// </summary>
			public override void Cleanup()
			{
				base.Cleanup();
				ActiveFireFighter activeFirefighter = this.Actor.Occupation as ActiveFireFighter;
				if (activeFirefighter == null || activeFirefighter.UpgradeTracker == null)
				{
					return;
				}
				activeFirefighter.UpgradeTracker.Stop(this.Actor);
			}

			public static readonly ISoloInteractionDefinition Singleton = new UpgradeExtinguisher.Definition();

			[Tunable]
			[TunableComment("The amount of time it takes to do the upgrade in minutes")]
			public static float UpgradeTime = 60f;

			[Tunable]
			[TunableComment("Skill points gained when for one upgrade.  We figure out your progress from 0-1 and multiply by this to give you skill points.")]
			public static float SkillGainRate = 5f;

			[Tunable]
			[TunableComment("Glow on progress meter during upgrade. (None, Weak, Strong)")]
			private static ProgressMeter.GlowType kUpgradeGlow = ProgressMeter.GlowType.Weak;

			private sealed class Definition : SoloSimInteractionDefinition<UpgradeExtinguisher>
			{
				/// <summary>
				/// Shows the percentage reached so far once progress is non-zero. Otherwise it
				/// falls back to the same zero-percent text that GetInteractionName uses.
				/// </summary>
				protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
				{
					ActiveFireFighter activeFirefighter = a.Occupation as ActiveFireFighter;
					if (activeFirefighter != null && activeFirefighter.UpgradeTracker != null)
					{
						int percentComplete = activeFirefighter.UpgradeTracker.PercentComplete();
						if (percentComplete != 0)
						{
							return Localization.LocalizeString("Gameplay/ObjectComponents/Upgrade:CompletePercent", new object[]
							{
								UpgradableComponent.GetUpgradeTypeString(Upgrade.UpgradedExtinguisher),
								percentComplete
							});
						}
					}
					return Localization.LocalizeString("Gameplay/ObjectComponents/Upgrade:CompletePercentZero", new object[]
					{
						UpgradableComponent.GetUpgradeTypeString(Upgrade.UpgradedExtinguisher)
					});
				}

				/// <summary>
				/// Hidden for non-firefighters and once the upgrade is complete. Greyed out with a
				/// tooltip when the current lot has no sittable object, since the animation is
				/// played while seated.
				/// </summary>
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					GreyedOutTooltipCallback callback = null;
					ActiveFireFighter activeFirefighter = a.Occupation as ActiveFireFighter;
					if (activeFirefighter != null)
					{
						if (activeFirefighter.ExtinguisherUpgraded)
						{
							return false;
						}
						if (a.LotCurrent.CountObjects<ISittable>() == 0U)
						{
							if (callback == null)
							{
								callback = (() => Localization.LocalizeString(a.IsFemale, "Gameplay/ActiveCareer/ActiveCareers/Firefighter:CantUpgradeExtinguish", new object[0]));
							}
							greyedOutTooltipCallback = callback;
							return false;
						}
						return true;
					}
					return false;
				}
			}
		}

		/// <summary>
		/// Sends a firefighter to the location of the current job. The picker variant GoToJobWith
		/// also records which Sims go along.
		/// </summary>
		public class GoToJob : Interaction<Sim, IGameObject>
		{
			/// <summary>
			/// Passes when the Sim has a current job on a lot other than the target's, or when any
			/// of its jobs is a map-tagged FireFightingJob.
			/// </summary>
			public static bool IsInteractionValid(Sim s, IGameObject target)
			{
				Occupation occupation = s.Occupation;
				if (occupation != null)
				{
					Job currentJob = occupation.CurrentJob;
					if (currentJob != null && target.LotCurrent != currentJob.Lot)
					{
						return true;
					}
					IEnumerable<Job> allJobs = occupation.Jobs;
					if (allJobs != null)
					{
						foreach (Job job in allJobs)
						{
							if (job is FireFightingJob && job.MapTagEnabled)
							{
								return true;
							}
						}
					}
				}
				return false;
			}

			/// <summary>
			/// Pushes the career's own go-to-job interaction as a continuation. Only if that push
			/// succeeds and Sims were picked are they stored as the job's InitialFirefighters;
			/// RespondToEmergencyCallback later skips Sims in that list.
			/// </summary>
			protected override bool Run()
			{
				ActiveCareer ambitionCareer = this.Actor.OccupationAsActiveCareer;
				if (ambitionCareer != null)
				{
					Job job = ambitionCareer.CurrentJob;
					InteractionDefinition interaction = ambitionCareer.GetInteractionToTakeSimToJobLocation(job);
					// Priority is inherited from this interaction. The job's lot is the target.
					InteractionInstance instance = interaction.CreateInstance(job.Lot, this.Actor, this.GetPriority(), false, true);
					if (this.Actor.InteractionQueue.PushAsContinuation(instance, true) && base.SelectedObjects != null && base.SelectedObjects.Count > 0)
					{
						FireFightingJob ffj = job as FireFightingJob;
						if (ffj != null)
						{
							List<Sim> simList = new List<Sim>();
							foreach (object o in base.SelectedObjects)
							{
								Sim sim = o as Sim;
								if (sim != null)
								{
									simList.Add(sim);
								}
							}
							ffj.InitialFirefighters = simList;
						}
					}
					return true;
				}
				return false;
			}

			public static readonly InteractionDefinition Singleton = new GoToJob.Definition();

			private sealed class Definition : InteractionDefinition<Sim, IGameObject, GoToJob>
			{
				protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Never offered on world lots.
					return !target.LotCurrent.IsWorldLot && GoToJob.IsInteractionValid(a, target);
				}
			}
		}

		/// <summary>
		/// Picker variant of GoToJob that lets the player choose firefighters on the same lot to
		/// come along.
		/// </summary>
		public class GoToJobWith : GoToJob, ISyncViaGroupId
		{
			/// <summary>
			/// Followers are other selectable active firefighters on the target's lot who are not
			/// visually pregnant. World lots always yield an empty list.
			/// </summary>
			private static List<Sim> GetValidFirefighterFollowers(IGameObject target, Sim excludeSim)
			{
				List<Sim> validFollowers = new List<Sim>();
				Lot lot = target.LotCurrent;
				if (!lot.IsWorldLot)
				{
					IEnumerable<Sim> sims = lot.GetSims();
					foreach (Sim sim in sims)
					{
						if (sim != excludeSim && sim.IsActiveFirefighter && sim.IsSelectable && !sim.SimDescription.IsVisuallyPregnant)
						{
							validFollowers.Add(sim);
						}
					}
				}
				return validFollowers;
			}

			public static readonly InteractionDefinition SingletonWithOthers = new GoToJobWith.Definition();

			private sealed class Definition : InteractionDefinition<Sim, IGameObject, GoToJobWith>
			{
				protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return !target.LotCurrent.IsWorldLot && GoToJob.IsInteractionValid(a, target);
				}

				/// <summary>
				/// On top of the basic test, it fails when nobody could be picked, so the menu
				/// entry never opens an empty picker.
				/// </summary>
				public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					InteractionTestResult result = base.Test(ref parameters, ref greyedOutTooltipCallback);
					if (result != InteractionTestResult.Pass)
					{
						return result;
					}
					List<Sim> validFollowers = GoToJobWith.GetValidFirefighterFollowers(parameters.Target, parameters.Actor as Sim);
					if (validFollowers.Count == 0)
					{
						return InteractionTestResult.GenericFail;
					}
					return InteractionTestResult.Pass;
				}

				public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<TabInfo> listObjs, out List<HeaderInfo> headers, out int NumSelectableRows)
				{
					NumSelectableRows = -1;
					List<Sim> validFollowers = GoToJobWith.GetValidFirefighterFollowers(parameters.Target, parameters.Actor as Sim);
					base.PopulateSimPicker(ref parameters, out listObjs, out headers, validFollowers, false);
				}
			}
		}

		/// <summary>
		/// Interaction that smashes a burning object: route to it, play a smash loop, then put out
		/// nearby fires and remove the object.
		/// </summary>
		public sealed class SmashObject : Interaction<Sim, GameObject>
		{
			protected override bool Run()
			{
				// The radius is the object's horizontal footprint diagonal, at least 1. A 2 by 1
				// footprint gives sqrt(5), about 2.24, which selects the "Medium" effect. A 0.5 by
				// 0.5 footprint is clamped to 1 and selects "Small".
				Vector3 size = base.Target.BoundingBox.max - base.Target.BoundingBox.min;
				size.y = 0f;
				float radius = Math.Max(size.Length(), 1f);
				Route route = base.Actor.CreateRoute();
				route.SetOption(Route.RouteOption.DesireFacePointA, true);
				// Plans a route to a ring between radius and radius + 0.5 around the object,
				// facing it.
				route.PlanToPointRadialRange(base.Target.Position, radius, radius + 0.5f);
				if (!base.Actor.DoRoute(route) && !base.Target.InUse)
				{
					return false;
				}
				// Appending to the field changes it for this instance. The loop effect handler
				// reads the same field with "Loop" appended.
				mVFXName += ((radius > 1f) ? "Medium" : "Small");
				base.StandardEntry();
				base.EnterStateMachine("smashObjects", "Enter", "x");
				// Animation event 2001 from the smashObjects state machine triggers the looping
				// smash effect.
				base.AddPersistentScriptEventHandler(2001U, TriggerSmashVisualEffect);
				base.AnimateSim("Loop");
				// Loop length is picked at random between the two tunable bounds, in Sim minutes.
				float time = RandomUtil.GetFloat(kSmashLoopTimeRange[0], kSmashLoopTimeRange[1]);
				base.BeginCommodityUpdates();
				bool success = base.DoTimedLoop(time, ExitReason.Default);
				base.EndCommodityUpdates(success);
				base.AnimateSim("Stop");
				base.StandardExit();
				if (success)
				{
					// Only a completed loop extinguishes fires, and only those within
					// kFireExtinguishRadius of the object's position.
					Fire[] fires = Queries.GetObjects<Fire>(base.Target.Position, kFireExtinguishRadius);
					foreach (Fire fire in fires)
					{
						fire.ExtinguishFire();
					}
					// Yields once so the fire manager's counts reflect the fires just extinguished
					// before they are read.
					Simulator.Sleep(0U);
					// When no fires remain on the lot, both fire tasks are marked done for the
					// job. The window task completes separately, once no major window fires
					// remain.
					if (base.Target.LotCurrent.FireManager.FireCount == 0)
					{
						Occupation.SimCompletedTask(base.Actor, TaskId.Fires, null);
						Occupation.SimCompletedTask(base.Actor, TaskId.IsolatedFires, null);
					}
					if (!base.Target.LotCurrent.FireManager.HasMajorWindowFires())
					{
						Occupation.SimCompletedTask(base.Actor, TaskId.WindowFires, null);
					}
					VisualEffect vfx = VisualEffect.Create(mVFXName);
					vfx.SetPosAndOrient(base.Target.Position, base.Target.ForwardVector, base.Target.UpVector);
					vfx.SubmitOneShotEffect(VisualEffect.TransitionType.SoftTransition);
					// The smashed object fades out after its final effect is submitted.
					base.Target.FadeOut(true, true);
				}
				return success;
			}

			/// <summary>
			/// Animation event handler that plays the looping effect at the target, using the size
			/// suffix chosen in Run.
			/// </summary>
			public void TriggerSmashVisualEffect(StateMachineClient sender, IEvent evt)
			{
				VisualEffect vfx = VisualEffect.Create(this.mVFXName + "Loop");
				vfx.SetPosAndOrient(base.Target.Position, base.Target.ForwardVector, base.Target.UpVector);
				vfx.SubmitOneShotEffect(VisualEffect.TransitionType.SoftTransition);
			}

			/// <summary>
			/// Index 0 is the minimum and index 1 the maximum loop time, in Sim minutes.
			/// </summary>
			[Tunable]
			[TunableComment("Will choose a random time in sim minutes in between these two values to play the smash animation for.")]
			private static float[] kSmashLoopTimeRange = new float[]
			{
				2f,
				10f
			};

			[Tunable]
			[TunableComment("Fires within this radius around the object will be extinguished.")]
			private static float kFireExtinguishRadius = 3f;

			public static readonly InteractionDefinition Singleton = new SmashObject.Definition();

			/// <summary>
			/// Base effect name. Run appends "Medium" or "Small", and the event handler appends
			/// "Loop".
			/// </summary>
			private string mVFXName = "ep2Smash";

			private sealed class Definition : InteractionDefinition<Sim, GameObject, SmashObject>, IUsableDuringFire
			{
				protected override string GetInteractionName(Sim actor, GameObject target, InteractionObjectPair iop)
				{
					return Localization.LocalizeString("Gameplay/ActiveCareer/ActiveCareers/FirefighterInteractions/SmashObject:InteractionName", new object[0]);
				}

				/// <summary>
				/// Offered only to an ActiveFireFighter who is working a job on the object's lot,
				/// while the object is burning and implements ISmashableObjectWhileBurning.
				/// </summary>
				protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (!(a.Occupation is ActiveFireFighter))
					{
						return false;
					}
					if (!Occupation.SimIsWorkingAtJobOnLot(a, target.LotCurrent))
					{
						return false;
					}
					if (!FireManager.IsObjectBurning(target))
					{
						return false;
					}
					return target is ISmashableObjectWhileBurning;
				}
			}
		}

		public enum EpicRabbitholeRescueTnsIndexes
		{
			Science,
			Hospital,
			Criminal
		}
		#endregion Inner Classes

		#region Constants

		public static readonly ulong kIconNameHash = ResourceUtils.HashString64("w_fire_engine");

		/// <summary>
		/// Prefix of the update notification keys built in GetRabbithHoleTnsInfo.
		/// </summary>
		private const string kExcelFirefightingTnsKey = "Gameplay/Excel/FireFighting/RabbitholeRescueTNS:";

		private const string kFirefighterCareerTopic = "Firefighter Career";

		private const string kTooltipGradeHeader = "GradesTooltipInfoHeader";

		private const string kTooltipGradeInfo = "GradesTooltipInfo";

		/// <summary>
		/// Property key for CompletedAJob in ExportContent and ImportContent.
		/// </summary>
		private const uint kHashCompletedAJob = 2780568966u;

		/// <summary>
		/// Property key for the upgrade tracker's remaining progress in ExportContent and
		/// ImportContent. A value of -1 there means no tracker.
		/// </summary>
		private const uint kHashUpgradeTrackerProgress = 2380001284u;

		[Tunable]
		[TunableComment("Number of hours before career start time the carpool arrives.")]
		public static float kHoursBeforeStartCarpoolArrives = 1f;

		[Tunable]
		[TunableComment("Range: Positive floats under 1.0f.  Description: Sims with firefighting career have shorter  (less than 1.0f means time is shortened).")]
		public static float kFirefighterExtinguishFireSpeedMultiplier = 0.5f;

		/// <summary>
		/// Picked by ExtinguishMultiplier in place of the normal multiplier once
		/// ExtinguisherUpgraded is true.
		/// </summary>
		[Tunable]
		[TunableComment("Range: Positive floats under 1.0f.  Description: Sims with firefighting career and have upgraded extinguisher have shorter  (less than 1.0f means time is shortened).")]
		public static float kFirefighterUpgradedExtinguishFireSpeedMultiplier = 0.4f;

		[Tunable]
		[TunableComment("The number of hours early a Sim can show up for work and wait outside")]
		public static float kNumHoursEarlyCanShowUpForWork = 2f;

		/// <summary>
		/// Returned by MinCoworkers and MaxCoworkers to bound the coworker group size.
		/// </summary>
		[Tunable]
		[TunableComment("The min number of coworkes job can have")]
		public static int kMinNumCoworkers = 2;

		[Tunable]
		[TunableComment("The max number of coworkes job can have")]
		public static int kMaxNumCoworkers = 4;

		[Tunable]
		[TunableComment("Range:  float  Description:  Timeout for grateful sim call")]
		private static float kTimeoutForGratefulSimCall = 15f;

		[Tunable]
		[TunableComment("Range:  float  Description: hours after completion of job a sim calls firefighter")]
		private static float kHoursTillSimCalls = 5f;

		[Tunable]
		[TunableComment("Range:  float  Description: LTR increase when grateful sim calls to thank you")]
		public static float kRelIncFromGratefulSim = 5f;

		[Tunable]
		[TunableComment("Range:  float  Description:  Num Hours before job times out if sim is not on the lot")]
		public static float kJobTimeOutTime = 5f;

		[Tunable]
		[TunableComment("Range:  float  Description:  Num minutes after job sim will then return home")]
		private static float kReturnToStationInXMinutes = 20f;

		/// <summary>
		/// Together with kMaxLevelForFirefighterNpc, bounds the random starting level that
		/// SetAttributesForNewJob picks for firefighters created by the Firefighter service.
		/// </summary>
		[Tunable]
		[TunableComment("Range:  0 - max  Description:  The minimum level that Firefighter NPCs will have when becoming active")]
		private static int kMinLevelForFirefighterNpc = 3;

		[Tunable]
		[TunableComment("Range:  0 - max  Description:  The maximum level that Firefighter NPCs will have when becomeing active")]
		private static int kMaxLevelForFirefighterNpc = 5;

		[Tunable]
		[TunableComment("Range: Number of objects.  Description:  Number of objects an active firefighter Sim is allowed to swipe per day.")]
		public static int kFireFighterTraitObjectsStealPerDay = 3;

		[Tunable]
		[TunableComment("Range:  float  Description:  Minutes before sim gets pushed to go to emergency")]
		private static float kMinutesTillSimGoToEmergency = 60f;

		/// <summary>
		/// Non-selectable firefighters use kCoworkerStartTime and kCoWorkerEndTime as their work
		/// hours instead of the level data; see StartTime and FinishTime.
		/// </summary>
		[Tunable]
		[TunableComment("Range:  float  Description:  THis is used to determine when a coworker should go to work")]
		private static float kCoworkerStartTime = 3f;

		[Tunable]
		[TunableComment("Range:  float  Description:  This is used to determine when a coworker should go home")]
		private static float kCoWorkerEndTime = 23f;

		/// <summary>
		/// One entry per career level, in table row order. GetCurrentFireFightingLevelStaticData
		/// reads it at index CareerLevel - 1, so row order must match level order.
		/// </summary>
		public static List<FireFightingLevelStaticData> sLevelData = new List<FireFightingLevelStaticData>();

		/// <summary>
		/// Grade time thresholds per job, filled by ParseScoringData. Because Dictionary.Add throws
		/// on a duplicate key, each JobId may appear once in the table.
		/// </summary>
		public static Dictionary<JobId, FirefightingScoringData> sScoringData = new Dictionary<JobId, FirefightingScoringData>();

		public static List<RabbitholeTnsInfo> sRabbitholeRescueTnsInfo = new List<RabbitholeTnsInfo>();

		public static List<RabbitholeTnsInfo> sEpicRabbitholeRescueTnsInfo = new List<RabbitholeTnsInfo>();

		/// <summary>
		/// Maps a fire station lot id to the description id of the one worker that new staff join.
		/// It is created lazily and reset to null when it becomes empty, and GetWorkerFromLotId
		/// returns 0 in both the null and missing cases.
		/// </summary>
		private static Dictionary<ulong, ulong> sLotToWorkerIds = null;

		/// <summary>
		/// The emergency job shared by all selectable firefighters. CurrentJob returns it whenever
		/// it is set.
		/// </summary>
		public static FireFightingJob sActiveJob = null;

		/// <summary>
		/// Non-null only while OnGrabAngryGnome is running its task completion.
		/// </summary>
		public static GameObject sGrabbedGnome = null;
		#endregion Constants

		#region Fields

		/// <summary>
		/// Extinguisher upgrade progress. It is null until the first upgrade session, or until a
		/// load finds saved progress.
		/// </summary>
		public ProgressTracker UpgradeTracker = null;

		/// <summary>
		/// Set once by StartAlarms, which makes repeated calls do nothing. UpdateMapTag acts only
		/// when it is true.
		/// </summary>
		public bool ActivateAlarm = false;

		public bool CompletedAJob = false;

		/// <summary>
		/// The vehicle assigned for the current emergency. InvalidObjectGuid means none, and
		/// GetEmergencyVehicle then returns null.
		/// </summary>
		public ObjectGuid mEmergencyVehicleGuid = ObjectGuid.InvalidObjectGuid;

		/// <summary>
		/// The three alarm fields hold kInvalidHandle when no alarm is pending. The methods that
		/// start these alarms check for that value to avoid scheduling a second one.
		/// </summary>
		private Sims3.Gameplay.Utilities.AlarmHandle mGratefulSimAlarm = Sims3.Gameplay.Utilities.AlarmHandle.kInvalidHandle;

		private Sims3.Gameplay.Utilities.AlarmHandle mGoToEmergencyAlarm = Sims3.Gameplay.Utilities.AlarmHandle.kInvalidHandle;

		public bool HasReturnToStationAlarm
		{
			get
			{
				return this.mReturnToStationAlarm != Sims3.Gameplay.Utilities.AlarmHandle.kInvalidHandle;
			}
		}

		private Sims3.Gameplay.Utilities.AlarmHandle mReturnToStationAlarm = Sims3.Gameplay.Utilities.AlarmHandle.kInvalidHandle;

		private bool mBeenToFireStation = false;

		/// <summary>
		/// The fire station lot this firefighter belongs to. It is set by SetAttributesForNewJob
		/// and TransferToLot.
		/// </summary>
		protected ulong mLotId = 0UL;

		/// <summary>
		/// The rescued Sim picked to call later. 0 means no call is pending.
		/// </summary>
		private ulong mGratefuleSimDescriptionId = 0UL;

		public int FirefighterLastObjectStolenDay = 0;

		public int FirefighterObjectsStolenToday = 0;

		/// <summary>
		/// Pending deferred call to UpdateCoworkers. It is cleared when it runs and destroyed if
		/// the job is left first.
		/// </summary>
		private OneShotFunction mUpdateCoworkers = null;

		/// <summary>
		/// A value below 1 shortens extinguishing. With the defaults, the multiplier is 0.5
		/// normally and 0.4 once upgraded.
		/// </summary>
		public float ExtinguishMultiplier
		{
			get
			{
				if (!this.ExtinguisherUpgraded)
				{
					return ActiveFireFighter.kFirefighterExtinguishFireSpeedMultiplier;
				}
				return ActiveFireFighter.kFirefighterUpgradedExtinguishFireSpeedMultiplier;
			}
		}
		#endregion Fields

		#region Constructors

		public ActiveFireFighter()
		{
		}

		public ActiveFireFighter(OccupationNames guid) : base(guid)
		{
		}
		#endregion Constructors

		#region Install

		/// <summary>
		/// Fills all static tables from the "FireFighting" data: level uniforms and XP bonus first,
		/// then scoring and both rescue notification tables. Rows are appended, so each table is
		/// read once per load.
		/// </summary>
		public static void ParseStaticData()
		{
			XmlDbData xmlDbData = XmlDbData.ReadData("FireFighting");
			XmlDbTable xmlDbTable = null;
			if (xmlDbData.Tables.TryGetValue("LevelData", out xmlDbTable))
			{
				foreach (XmlDbRow row in xmlDbTable.Rows)
				{
					ResourceKey resourceKey = ParseUniformOutfitKey(row.GetString("FemaleUniform"));
					ResourceKey resourceKey2 = ParseUniformOutfitKey(row.GetString("MaleUniform"));
					ResourceKey resourceKey3 = ParseUniformOutfitKey(row.GetString("FemaleElderlyUniform"));
					ResourceKey resourceKey4 = ParseUniformOutfitKey(row.GetString("MaleElderlyUniform"));
					float xpIncreaseForMaxRel = row.GetFloat("XpIncreaseForMaxRel");

					ActiveFireFighter.sLevelData.Add(new FireFightingLevelStaticData(resourceKey, resourceKey2, resourceKey3, resourceKey4, xpIncreaseForMaxRel));
				}
			}
			ActiveFireFighter.ParseScoringData(xmlDbData);
			ActiveFireFighter.ParseRabbitholeRescueTnsInfo(xmlDbData);
			ActiveFireFighter.ParseEpicRabbitholeRescueTnsInfo(xmlDbData);
		}

		/// <summary>
		/// The column holds an outfit name and a product version separated by a comma. An empty
		/// column, or a version that does not parse, gives kInvalidResourceKey.
		/// </summary>
		private static ResourceKey ParseUniformOutfitKey(string columnData)
		{
			if (string.IsNullOrEmpty(columnData))
			{
				return ResourceKey.kInvalidResourceKey;
			}
			string[] array = columnData.Split(new char[]
			{
				','
			});
			ProductVersion productVersion;
			if (ParserFunctions.TryParseEnum<ProductVersion>(array[1], out productVersion, ProductVersion.BaseGame))
			{
				return ResourceKey.CreateOutfitKeyFromProductVersion(array[0], productVersion);
			}
			return ResourceKey.kInvalidResourceKey;
		}

		/// <summary>
		/// Rows whose JobId does not parse are skipped. The completion notification key is the
		/// Scoring prefix plus the row's CompletionTNS value.
		/// </summary>
		private static void ParseScoringData(XmlDbData db)
		{
			XmlDbTable xmlDbTable = null;
			if (db.Tables.TryGetValue("Scoring", out xmlDbTable))
			{
				foreach (XmlDbRow xmlDbRow in xmlDbTable.Rows)
				{
					JobId jobId;
					if (ParserFunctions.TryParseEnum<JobId>(xmlDbRow["JobId"], out jobId, JobId.Invalid))
					{
						float time = xmlDbRow.GetFloat("GradeATime");
						float time2 = xmlDbRow.GetFloat("GradeBTime");
						float time3 = xmlDbRow.GetFloat("GradeCTime");
						float time4 = xmlDbRow.GetFloat("GradeDTime");
						string tnsKey = "Gameplay/Excel/FireFighting/Scoring:" + xmlDbRow["CompletionTNS"];
						FirefightingScoringData value = new FirefightingScoringData(time, time2, time3, time4, tnsKey);
						ActiveFireFighter.sScoringData.Add(jobId, value);
					}
				}
			}
		}

		/// <summary>
		/// The regular and epic rescue tables share the row format and differ only in the start
		/// notification prefix.
		/// </summary>
		private static void ParseRabbitholeRescueTnsInfo(XmlDbData db)
		{
			XmlDbTable xmlDbTable = null;
			if (db.Tables.TryGetValue("RabbitholeRescue", out xmlDbTable))
			{
				const string startTnsLocKey = "Gameplay/Excel/FireFighting/RabbitholeRescue:";
				foreach (XmlDbRow row in xmlDbTable.Rows)
				{
					ActiveFireFighter.sRabbitholeRescueTnsInfo.Add(ActiveFireFighter.GetRabbithHoleTnsInfo(row, startTnsLocKey));
				}
			}
		}

		private static void ParseEpicRabbitholeRescueTnsInfo(XmlDbData db)
		{
			XmlDbTable xmlDbTable = null;
			if (db.Tables.TryGetValue("EpicRabbitholeRescue", out xmlDbTable))
			{
				const string startTnsLocKey = "Gameplay/Excel/FireFighting/EpicRabbitholeRescue:";
				foreach (XmlDbRow row in xmlDbTable.Rows)
				{
					ActiveFireFighter.sEpicRabbitholeRescueTnsInfo.Add(ActiveFireFighter.GetRabbithHoleTnsInfo(row, startTnsLocKey));
				}
			}
		}

		/// <summary>
		/// Returns null for jobs without a scoring row. The tooltip members use that null to hide
		/// the grade tooltip.
		/// </summary>
		public static FirefightingScoringData GetScoringData(JobId jobid)
		{
			FirefightingScoringData result;
			if (ActiveFireFighter.sScoringData.TryGetValue(jobid, out result))
			{
				return result;
			}
			return null;
		}

		/// <summary>
		/// Update notifications are looked up from the shared prefix plus the row's UpdateTnsKey,
		/// with NumUpdateTns of them available.
		/// </summary>
		private static RabbitholeTnsInfo GetRabbithHoleTnsInfo(XmlDbRow row, string startTnsLocKey)
		{
			string startTnsKey = startTnsLocKey + row["StartTns"];
			string updateTnsPrefix = "Gameplay/Excel/FireFighting/RabbitholeRescueTNS:" + row["UpdateTnsKey"];
			int numUpdateTns = row.GetInt("NumUpdateTns");
			return new RabbitholeTnsInfo(startTnsKey, updateTnsPrefix, numUpdateTns);
		}

		/// <summary>
		/// The first registration for a lot wins. Later calls for the same lot leave the existing
		/// worker in place.
		/// </summary>
		internal static void AddEntryToLotToWorkerIds(ulong lotId, ulong descId)
		{
			if (ActiveFireFighter.sLotToWorkerIds == null)
			{
				ActiveFireFighter.sLotToWorkerIds = new Dictionary<ulong, ulong>();
			}
			if (!ActiveFireFighter.sLotToWorkerIds.ContainsKey(lotId))
			{
				ActiveFireFighter.sLotToWorkerIds.Add(lotId, descId);
			}
		}

		/// <summary>
		/// Acts only when the departing Sim is the lot's registered worker. The first of the
		/// supplied replacements takes over the entry, and an emptied map is reset to null.
		/// </summary>
		internal static void RemoveEntryFromMap(ulong lotId, ulong toBeRemovedId, List<SimDescription> possibleReplacement)
		{
			if (ActiveFireFighter.sLotToWorkerIds == null)
			{
				return;
			}
			ulong num;
			if (ActiveFireFighter.sLotToWorkerIds.TryGetValue(lotId, out num) && num == toBeRemovedId)
			{
				ActiveFireFighter.sLotToWorkerIds.Remove(lotId);
				if (possibleReplacement != null && possibleReplacement.Count > 0)
				{
					ActiveFireFighter.sLotToWorkerIds.Add(lotId, possibleReplacement[0].SimDescriptionId);
				}
				if (ActiveFireFighter.sLotToWorkerIds.Count == 0)
				{
					ActiveFireFighter.sLotToWorkerIds = null;
				}
			}
		}

		/// <summary>
		/// Returns 0 when the lot has no registered worker, and callers treat 0 as meaning that.
		/// </summary>
		internal static ulong GetWorkerFromLotId(ulong lotId)
		{
			if (ActiveFireFighter.sLotToWorkerIds == null)
			{
				return 0UL;
			}
			ulong result = 0UL;
			if (ActiveFireFighter.sLotToWorkerIds.TryGetValue(lotId, out result))
			{
				return result;
			}
			return 0UL;
		}

		/// <summary>
		/// Moves the registered worker of the given lot and all of that worker's coworkers to other
		/// stations. Anyone who cannot be placed leaves the job. The lot's entry is then dropped.
		/// </summary>
		public static void RepairActiveFirefighterCareer(ulong lotId)
	{
		ulong num = 0UL;
		if (ActiveFireFighter.sLotToWorkerIds != null && ActiveFireFighter.sLotToWorkerIds.TryGetValue(lotId, out num))
		{
			List<Lot> possibleTransferLots = ActiveFireFighter.GetPossibleTransferLots(lotId);
			SimDescription simDescription = SimDescription.Find(num);
			if (simDescription != null && simDescription.CareerManager != null)
			{
				Occupation occupation = simDescription.Occupation;
				if (occupation != null)
				{
					List<SimDescription> list = new List<SimDescription>(occupation.Coworkers);
					list.Add(simDescription);
					foreach (SimDescription simDescription2 in list)
					{
						// The best lot is chosen again for each Sim, because each TransferToLot
						// can register a worker on a previously empty station and so change the
						// counts.
						Lot lot = ActiveFireFighter.FindBestLotToTransferTo(possibleTransferLots);
						if (lot == null)
						{
							simDescription2.Occupation.LeaveJob(false, Career.LeaveJobReason.kDebug);
						}
						else
						{
							ActiveFireFighter activeFirefighter = simDescription2.CareerManager.Occupation as ActiveFireFighter;
							if (activeFirefighter != null)
							{
								activeFirefighter.TransferToLot(lot);
							}
						}
					}
				}
			}
			if (ActiveFireFighter.sLotToWorkerIds != null)
			{
				ActiveFireFighter.sLotToWorkerIds.Remove(lotId);
			}
		}
	}

		/// <summary>
		/// Candidates are fire station lots other than ignoreLot that contain at least one
		/// FireStationAlarm. Passing 0 excludes no lot by id.
		/// </summary>
		private static List<Lot> GetPossibleTransferLots(ulong ignoreLot)
		{
			List<Lot> list = new List<Lot>();
			List<Lot> commercialLots = LotManager.GetCommercialLots(CommercialLotSubType.kFireStation);
			if (commercialLots != null && commercialLots.Count > 0)
			{
				foreach (Lot lot in commercialLots)
				{
					if (lot.LotId != ignoreLot)
					{
						FireStationAlarm[] objects = lot.GetObjects<FireStationAlarm>();
						if (objects.Length > 0)
						{
							list.Add(lot);
						}
					}
				}
			}
			return list;
		}

		/// <summary>
		/// A station with no registered worker is taken at once. Otherwise the station whose worker
		/// group (coworkers + 1) is smallest wins. For groups of sizes 4 and 2, the size-2 station
		/// is chosen. Returns null for an empty list.
		/// </summary>
		private static Lot FindBestLotToTransferTo(List<Lot> validLots)
		{
			Lot result = null;
			int num = int.MaxValue;
			foreach (Lot lot in validLots)
			{
				ulong descriptionId = 0UL;
				if (ActiveFireFighter.sLotToWorkerIds != null && ActiveFireFighter.sLotToWorkerIds.TryGetValue(lot.LotId, out descriptionId))
				{
					SimDescription simDescription = SimDescription.Find(descriptionId);
					if (simDescription != null && simDescription.CareerManager != null)
					{
						Occupation occupation = simDescription.CareerManager.Occupation;
						if (occupation != null)
						{
							int num2 = occupation.Coworkers.Count + 1;
							if (num2 < num)
							{
								num = num2;
								result = lot;
							}
						}
					}
				}
				else
				{
					result = lot;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Exposes the grabbed gnome through sGrabbedGnome for the duration of the task completion,
		/// then clears it.
		/// </summary>
		public static void OnGrabAngryGnome(Sim actor, GameObject target)
		{
			ActiveFireFighter.sGrabbedGnome = target;
			Occupation.SimCompletedTask(actor, TaskId.AngryGnomes, target);
			ActiveFireFighter.sGrabbedGnome = null;
		}

		/// <summary>
		/// Returns false only for locations that the active emergency job lists as invalid. With no
		/// active job, every location is valid.
		/// </summary>
		public static bool IsValidFireLocation(LotLocation location)
	{
			if (ActiveFireFighter.sActiveJob != null)
			{
				List<LotLocation> invalidFireLocations = ActiveFireFighter.sActiveJob.InvalidFireLocations;
				if (invalidFireLocations != null)
				{
					return !invalidFireLocations.Contains(location);
				}
			}
			return true;
		}
		#endregion Install

		#region ActiveCareer

		/// <summary>
		/// Schedules the carpool on startup only when it is enabled, level data exists and no
		/// pickup is already scheduled.
		/// </summary>
		public override void OnStartup()
		{
			base.OnStartup();
			if (this.GetCurrentLevelStaticDataForActiveCareer() != null && this.mbCarpoolEnabled && this.mPickUpCarpool == null)
			{
				this.ScheduleCarpool(false);
			}
		}

		public override void OnDispose()
		{
			base.OnDispose();
			this.RemoveCarpool();
		}

		/// <summary>
		/// Registers this Sim as the station's worker after a successful load, unless the career is
		/// being quit.
		/// </summary>
		public override bool OnLoadFixup(bool isQuitCareer)
		{
			bool flag = base.OnLoadFixup(isQuitCareer);
			if (flag && !isQuitCareer)
			{
				ActiveFireFighter.AddEntryToLotToWorkerIds(this.mLotId, base.OwnerDescription.SimDescriptionId);
			}
			return flag;
		}

		/// <summary>
		/// Gives the clone its own empty coworker list rather than the original's coworkers.
		/// </summary>
		public override Occupation Clone()
		{
			Occupation occupation = base.Clone();
			List<SimDescription> coworkers = new List<SimDescription>();
			occupation.Coworkers = coworkers;
			return occupation;
		}

		/// <summary>
		/// Keeps the current station if it is a fire station with an alarm object. Otherwise it
		/// transfers to the best other station, or leaves the job when none exists.
		/// </summary>
		public override void RepairLocation()
		{
			Lot lot = LotManager.GetLot(this.mLotId);
			if (lot != null && lot.CommercialLotSubType == CommercialLotSubType.kFireStation)
			{
				FireStationAlarm[] objects = lot.GetObjects<FireStationAlarm>();
				if (objects.Length > 0)
				{
					return;
				}
			}
			List<Lot> possibleTransferLots = ActiveFireFighter.GetPossibleTransferLots(0UL);
			Lot lot2 = ActiveFireFighter.FindBestLotToTransferTo(possibleTransferLots);
			if (lot2 == null)
			{
				this.LeaveJob(false, Career.LeaveJobReason.kDebug);
			}
			else
			{
				this.TransferToLot(lot2);
			}
			base.RepairLocation();
		}

		public override float NumHoursEarlyCanShowUpForWork
		{
			get
			{
				return ActiveFireFighter.kNumHoursEarlyCanShowUpForWork;
			}
		}

		public override bool WaitOneDayBeforeStartingJob
		{
			get
			{
				return this.IsOwnerSelectable();
			}
		}

		public override bool UseGotoWorkButton
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// No failure notification is shown while the Sim is already on a fire station lot.
		/// Elsewhere it is shown only when the Sim is not allowed to work.
		/// </summary>
		public override bool ShowFailureToGoToWorkTns(InteractionInstance interaction)
		{
			Lot lotCurrent = base.OwnerSim.LotCurrent;
			if (lotCurrent != null)
			{
				CommercialLotSubType required = this.RequiredLotType;
				if (lotCurrent.CommercialLotSubType == required)
				{
					return false;
				}
			}
			return !this.IsAllowedToWork();
		}

		public override string GetTextForFailureToGoToWork()
		{
			return Localization.LocalizeString("Gameplay/Careers/WorkInRabbitHole:Closed", new object[]
			{
				base.GetHoursUntilWorkStringRaw()
			});
		}

		/// <summary>
		/// Selectable Sims use the level's hours. Coworker NPCs work kCoworkerStartTime to
		/// kCoWorkerEndTime every day, so they are on hand around the clock.
		/// </summary>
		public override float StartTime
		{
			get
			{
				if (this.IsOwnerSelectable())
				{
					return base.StartTime;
				}
				return ActiveFireFighter.kCoworkerStartTime;
			}
		}

		public override float FinishTime
		{
			get
			{
				if (this.IsOwnerSelectable())
				{
					return base.FinishTime;
				}
				return ActiveFireFighter.kCoWorkerEndTime;
			}
		}

		public override DaysOfTheWeek DaysOfWeekToWork
		{
			get
			{
				if (this.IsOwnerSelectable())
				{
					return base.DaysOfWeekToWork;
				}
				return DaysOfTheWeek.All;
			}
		}

		public override int MinCoworkers
		{
			get
			{
				return ActiveFireFighter.kMinNumCoworkers;
			}
		}

		public override int MaxCoworkers
		{
			get
			{
				return ActiveFireFighter.kMaxNumCoworkers;
			}
		}

		/// <summary>
		/// Reports 1 only when the current job is map-tagged, meaning the emergency has been
		/// announced.
		/// </summary>
		public override int NumActiveJobs
		{
			get
			{
				Job currentJob = this.CurrentJob;
				if (currentJob != null && currentJob.MapTagEnabled)
				{
					return 1;
				}
				return 0;
			}
		}

		/// <summary>
		/// A selectable Sim counts as at work when standing on the current job's lot; in every
		/// other case the base check decides.
		/// </summary>
		public override bool IsAtWork
		{
			get
			{
				if (this.IsOwnerSelectable() && this.CurrentJob != null)
				{
					Sim ownerSim = base.OwnerSim;
					if (ownerSim == null)
					{
						return false;
					}
					if (this.CurrentJob.Lot == ownerSim.LotCurrent)
					{
						return true;
					}
				}
				return base.IsAtWork;
			}
		}

		/// <summary>
		/// Completion updates are allowed when the target is the job's lot, or when any of the
		/// job's tasks has been force-completed.
		/// </summary>
		protected override bool CanUpdateJobOfCompletion(IGameObject targetObject)
		{
			Job currentJob = this.CurrentJob;
			if (currentJob != null)
			{
				Lot targetLot = targetObject as Lot;
				if (targetLot != null && currentJob.Lot == targetLot)
				{
					return true;
				}
			}
			FireFightingJob fireFightingJob = currentJob as FireFightingJob;
			if (fireFightingJob != null)
			{
				foreach (TaskId taskId in fireFightingJob.Tasks)
				{
					if (Lazy.Contains<List<TaskId>, TaskId>(fireFightingJob.ForceCompletedTasks, taskId))
					{
						return true;
					}
				}
			}
			return base.CanUpdateJobOfCompletion(targetObject);
		}

		/// <summary>
		/// Coworkers are created into the same station lot as this firefighter.
		/// </summary>
		protected override AcquireOccupationParameters OccupationParametersForCoworker()
		{
			return new AcquireOccupationParameters(OccupationNames.Firefighter, false, true)
			{
				LotId = this.mLotId
			};
		}

		/// <summary>
		/// Besides the carpool and topic, it makes sure the Sim owns the uniform for the current
		/// level.
		/// </summary>
		public override void OnOwnerBecameSelectable()
		{
			base.OnOwnerBecameSelectable();
			ActiveCareerLevelStaticData currentLevelStaticDataForActiveCareer = this.GetCurrentLevelStaticDataForActiveCareer();
			this.UpdateCoworkers();
			if (currentLevelStaticDataForActiveCareer != null && this.mbCarpoolEnabled)
			{
				this.ScheduleCarpool(false);
			}
			this.AddActiveTopic();

			SimDescription OwnerDescription = this.OwnerDescription;
			ResourceKey resourceKey = this.GetOutfitForCurrentLevel(OwnerDescription.Age, OwnerDescription.IsFemale);
			int index;
			if (OwnerDescription.GetOutfitCategoryFromResKey(resourceKey, out index) != OutfitCategories.FireFighter)
			{
				OutfitUtils.CreateOutfitForSim(OwnerDescription, resourceKey, OutfitCategories.FireFighter, true);
			}
		}

		/// <summary>
		/// On becoming an NPC, the Sim drops the carpool and follows the NPC schedule, with an
		/// immediate go-to-work push if it is currently a work hour.
		/// </summary>
		public override void OnOwnerBecameUnselectable()
		{
			base.OnOwnerBecameUnselectable();
			RemoveCarpool();
			SetupWorkDayAlarms();
			SendNpcToWork();
		}

		/// <summary>
		/// NPC firefighters start at a random level, expressed as that level's GoalXp.
		/// Service-created ones use the kMinLevelForFirefighterNpc..kMaxLevelForFirefighterNpc
		/// range, and others use 1 up to the career's highest level. Level 1 keeps 0 XP. The XP is
		/// applied after the base setup.
		/// </summary>
		public override void SetAttributesForNewJob(CareerLocation location, ulong lotId, bool bRequestFromCharacterImport)
		{
			int nLevel = 0;
			bool wasOwnerSelectable = this.IsOwnerSelectable();
			if (!wasOwnerSelectable)
			{
				ActiveCareerStaticData activeCareerStaticData = ActiveCareer.GetActiveCareerStaticData(OccupationNames.Firefighter);
				int num = 1;
				int num2 = activeCareerStaticData.HighestLevel;
				if (base.OwnerDescription.CreatedByService is Firefighter)
				{
					num = ActiveFireFighter.kMinLevelForFirefighterNpc;
					num2 = ActiveFireFighter.kMaxLevelForFirefighterNpc;
				}
				int @int = RandomUtil.GetInt(num, num2);
				if (@int != 1)
				{
					OccupationLevelStaticData occupationLevelStaticData = null;
					OccupationStaticData occupationStaticData = base.GetOccupationStaticData();
					if (occupationStaticData != null)
					{
						occupationStaticData.LevelStaticDataMap.TryGetValue(@int, out occupationLevelStaticData);
					}
					ActiveCareerLevelStaticData activeCareerLevelStaticData = occupationLevelStaticData as ActiveCareerLevelStaticData;
					nLevel = activeCareerLevelStaticData.GoalXp;
				}
			}
			base.SetAttributesForNewJob(location, lotId, bRequestFromCharacterImport);
			base.UpdateXp((float)nLevel);
			SimDescription OwnerDescription = this.OwnerDescription;
			if (wasOwnerSelectable)
			{
				ResourceKey resourceKey = this.GetOutfitForCurrentLevel(OwnerDescription.Age, OwnerDescription.IsFemale);
				OutfitUtils.CreateOutfitForSim(OwnerDescription, resourceKey, OutfitCategories.FireFighter, true);
			}
			// Lot choice: the given lot, else the only fire station, else a random one. With no
			// station list at all, the home lot is used.
			if (lotId != 0UL)
			{
				this.mLotId = lotId;
			}
			else
			{
				List<Lot> commercialLots = LotManager.GetCommercialLots(CommercialLotSubType.kFireStation);
				if (commercialLots == null)
				{
					this.mLotId = OwnerDescription.LotHomeId;
				}
				else if (commercialLots.Count == 1)
				{
					this.mLotId = commercialLots[0].LotId;
				}
				else
				{
					this.mLotId = RandomUtil.GetRandomObjectFromList<Lot>(commercialLots).LotId;
				}
			}
			// The first firefighter placed at a station becomes its registered worker. Later ones
			// join that worker's group below.
			ActiveFireFighter.AddEntryToLotToWorkerIds(this.mLotId, OwnerDescription.SimDescriptionId);
			if (wasOwnerSelectable)
			{
				ulong workerFromLotId = ActiveFireFighter.GetWorkerFromLotId(this.mLotId);
				if (workerFromLotId != OwnerDescription.SimDescriptionId)
				{
					this.AddOwnerDescriptionToMainCoworkList(workerFromLotId);
				}
				// Coworker linking is deferred to a one-shot object, which LeaveJobNow destroys if
				// the job ends before it runs.
				this.mUpdateCoworkers = new OneShotFunction(UpdateCoworkersFromOneShot);
				Simulator.AddObject(this.mUpdateCoworkers);
			}
			else
			{
				this.SendNpcToWork();
			}
			this.ScheduleCarpool(false);
			this.AddActiveTopic();
		}

		/// <summary>
		/// Only selectable Sims get a uniform, and only when they have no firefighter outfit at
		/// all.
		/// </summary>
		public override void EnsureSimHasOccupationOutfit()
		{
			base.EnsureSimHasOccupationOutfit();
			SimDescription ownerDescription = this.OwnerDescription;
			if (this.IsOwnerSelectable())
			{
				if (ownerDescription.GetOutfitCount(OutfitCategories.FireFighter) == 0)
				{
					ResourceKey outfitForCurrentLevel = this.GetOutfitForCurrentLevel(ownerDescription.Age, ownerDescription.IsFemale);
					OutfitUtils.CreateOutfitForSim(ownerDescription, outfitForCurrentLevel, OutfitCategories.FireFighter, true);
				}
			}
		}

		/// <summary>
		/// Returns an empty string when the career has no static data.
		/// </summary>
		protected override string GetOccupationJoiningTnsTextPrefix()
		{
			ActiveCareerStaticData activeCareerStaticData = ActiveCareer.GetActiveCareerStaticData(this.mCareerGuid);
			if (activeCareerStaticData == null)
			{
				return string.Empty;
			}
			DaysOfTheWeek nextWorkDay = this.GetNextWorkDay(SimClock.CurrentDayOfWeek);
			string careerDescriptionLocalizationKey = activeCareerStaticData.CareerDescriptionLocalizationKey;
			return Localization.LocalizeString(this.OwnerDescription.IsFemale, careerDescriptionLocalizationKey, new object[]
			{
				this.OwnerDescription,
				SimClockUtils.GetText(this.StartTime),
				SimClockUtils.GetDayAsText(nextWorkDay)
			});
		}

		/// <summary>
		/// Order matters here. The pending coworker update is cancelled first, and the map entry is
		/// handed to a coworker before ClearCoworkers empties that list.
		/// </summary>
		protected override void LeaveJobNow(Career.LeaveJobReason reason)
		{
			if (this.mUpdateCoworkers != null)
			{
				this.mUpdateCoworkers.Destroy();
				this.mUpdateCoworkers = null;
			}
			base.LeaveJobNow(reason);
			ActiveFireFighter.RemoveEntryFromMap(this.mLotId, base.OwnerDescription.SimDescriptionId, this.Coworkers);
			this.ClearCoworkers();
			this.RemoveCarpool();
			base.OwnerDescription.RemoveOutfits(OutfitCategories.FireFighter, true);
			Sim ownerSim = base.OwnerSim;
			if (ownerSim != null)
			{
				ownerSim.Motives.RemoveMotive(CommodityKind.BeAFireFighter);
				ActiveTopic.RemoveTopicFromSim(ownerSim, "Firefighter Career");
				// A community fire engine is stopped or finished in place. An owned one goes back
				// into the Sim's inventory if it is not already there.
				if (this.mEmergencyVehicleGuid != ObjectGuid.InvalidObjectGuid)
				{
					FireEngine fireEngine = this.GetEmergencyVehicle() as FireEngine;
					if (fireEngine.CommunityVehicle)
					{
						if (fireEngine.RoutingComponent.IsRouting)
						{
							fireEngine.RoutingComponent.KillRoute(false);
						}
						else
						{
							fireEngine.OnRouteFinished(null, false, false);
						}
					}
					else if (!fireEngine.InInventory)
					{
						ownerSim.Inventory.TryToAdd(fireEngine);
					}
					this.mEmergencyVehicleGuid = ObjectGuid.InvalidObjectGuid;
				}
			}
			this.CleanUpFirefighterAlarmHandles();
			this.mGratefuleSimDescriptionId = 0UL;
		}

		/// <summary>
		/// Visually pregnant Sims have no job. Selectable Sims see the shared emergency job
		/// whenever one exists.
		/// </summary>
		public override Job CurrentJob
		{
			get
			{
				if (base.OwnerDescription.IsVisuallyPregnant)
				{
					return null;
				}
				if (ActiveFireFighter.sActiveJob != null && this.IsOwnerSelectable())
				{
					return ActiveFireFighter.sActiveJob;
				}
				return base.CurrentJob;
			}
		}

		public override bool ShouldBeAtWork()
		{
			return this.IsWorkHour(SimClock.CurrentTime());
		}

		/// <summary>
		/// Any current job counts as a work hour, so ShouldBeAtWork is true for the whole of an
		/// emergency.
		/// </summary>
		public override bool IsWorkHour(DateAndTime queryTime)
		{
			return this.CurrentJob != null || base.IsWorkHour(queryTime);
		}

		public override void UpdateCareer(float hoursPassed)
		{
			base.UpdateCareer(hoursPassed);
			this.SetHoursUntilWork();
		}

		/// <summary>
		/// No new random job is created while a FireFightingJob already exists, which keeps it to
		/// one emergency at a time.
		/// </summary>
		protected override bool ChooseNewRandomJobToCreate(OccupationStaticData careerStaticData, OccupationLevelStaticData levelStaticData, out JobCreationSpec jobCreationSpec)
		{
			IEnumerable<Job> jobs = this.Jobs;
			if (jobs != null)
			{
				foreach (Job job in jobs)
				{
					if (job is FireFightingJob)
					{
						jobCreationSpec = null;
						return false;
					}
				}
			}
			return base.ChooseNewRandomJobToCreate(careerStaticData, levelStaticData, out jobCreationSpec);
		}

		public override Job FindJobForLot(Lot lot, bool playerVisible)
		{
			Job currentJob = this.CurrentJob;
			if (currentJob != null && currentJob.Lot == lot)
			{
				return currentJob;
			}
			return null;
		}

		/// <summary>
		/// Adds a map tag for the current job's lot when the base set lacks one, creating the
		/// dictionary if needed.
		/// </summary>
		public override Dictionary<ObjectGuid, ActiveCareerMapTag> GetMapTags()
		{
			Dictionary<ObjectGuid, ActiveCareerMapTag> dictionary = base.GetMapTags();
			Sim ownerSim = base.OwnerSim;
			Job currentJob = this.CurrentJob;
			if (currentJob != null && ownerSim != null)
			{
				ObjectGuid objectId = currentJob.Lot.ObjectId;
				if (dictionary == null)
				{
					dictionary = new Dictionary<ObjectGuid, ActiveCareerMapTag>();
					ActiveCareerMapTag value = new ActiveCareerMapTag(ownerSim, currentJob);
					dictionary.Add(objectId, value);
				}
				else if (!dictionary.ContainsKey(objectId))
				{
					ActiveCareerMapTag value2 = new ActiveCareerMapTag(ownerSim, currentJob);
					dictionary.Add(objectId, value2);
				}
			}
			return dictionary;
		}

		/// <summary>
		/// The work motive is added only when the base handler did not abort the start-of-day
		/// logic.
		/// </summary>
		protected override void RegularWorkDayStartAlarmHandler()
		{
			base.RegularWorkDayStartAlarmHandler();
			if (base.ShouldAbortStartOfDayLogic)
			{
				return;
			}
			Sim ownerSim = base.OwnerSim;
			if (ownerSim != null)
			{
				ownerSim.Motives.CreateMotive(CommodityKind.BeAFireFighter);
			}
		}

		/// <summary>
		/// Coworkers are refreshed before the jobs are removed. NPC firefighters are then sent
		/// home.
		/// </summary>
		protected override void RegularWorkDayEndAlarmHandler()
		{
			this.SetHoursUntilWork();
			this.UpdateCoworkers();
			base.RemoveAllJobs(ActiveFireFighter.sActiveJob);
			base.RegularWorkDayEndAlarmHandler();
			Sim ownerSim = base.OwnerSim;
			if (ownerSim != null && ownerSim.IsNPC)
			{
				Sim.MakeSimGoHome(ownerSim, false);
			}
		}

		protected override void OnSetupWorkDayAlarms(bool removeJobCreationAlarms)
		{
			base.OnSetupWorkDayAlarms(removeJobCreationAlarms);
			this.SetHoursUntilWork();
			if (this.mRegularWorkDayEndHandle != AlarmHandle.kInvalidHandle)
			{
				AlarmManager.Global.RemoveAlarm(this.mRegularWorkDayTwoHoursBeforeStartHandle);
			}
			this.SetupTwoHourBeforeStartHandle();
		}

		/// <summary>
		/// Does nothing for a selectable Sim whose home lot has a fire station alarm. A work day
		/// 2.1 hours ahead that falls on a holiday is taken as paid time off. Without an owner Sim
		/// or a carpool, a go-to-work alarm is scheduled instead.
		/// </summary>
		protected override void RegularWorkDayTwoHourBeforeStartAlarmHandler()
		{
			if (base.OwnerSim != null && base.OwnerSim.IsSelectable && base.OwnerSim.LotHome != null && base.OwnerSim.LotHome.CountObjects<FireStationAlarm>() > 0U)
			{
				return;
			}
			DateAndTime dateAndTime = SimClock.Add(SimClock.CurrentTime(), TimeUnit.Hours, 2.1f);
			if (this.IsWorkHour(dateAndTime))
			{
				HolidayManager instance = HolidayManager.Instance;
				if (instance != null && instance.IsThisDayAHoliday(dateAndTime))
				{
					this.TakePaidTimeOff(1);
					return;
				}
			}
			if (base.OwnerSim == null || !this.mbCarpoolEnabled || !this.HasCarpool)
			{
				base.CreateGoToWorkHandle();
				return;
			}
			base.RegularWorkDayTwoHourBeforeStartAlarmHandler();
		}

		/// <summary>
		/// If the NPC is not instantiated, it is created on a random lot and given the work motive.
		/// The visit to the station is queued only at medium autonomy or above, or for an NPC not
		/// hosting an NPC party.
		/// </summary>
		protected override void RegularWorkDayGoToWorkHandle()
		{
			Sim sim = base.OwnerSim;
			if (sim == null)
			{
				Lot lot = LotManager.SelectRandomLotForNPCMoveIn(null);
				sim = base.OwnerDescription.Instantiate(lot);
				sim.Motives.CreateMotive(CommodityKind.BeAFireFighter);
			}
			if (sim != null && (AutonomyRestrictions.GetLevel() >= AutonomyLevel.Medium || (sim.IsNPC && !NpcParty.IsHostAtNpcParty(sim))))
			{
				this.EnsureSimHasOccupationOutfit();
				if (!sim.InteractionQueue.HasInteractionOfType(VisitCommunityLot.Singleton))
				{
					VisitSituation.AnnounceTimeToGoToWork(sim);
					sim.PushSwitchToOutfitInteraction(Sim.ClothesChangeReason.GoingToWork, OutfitCategories.Career);
					InteractionInstance interactionInstance = VisitCommunityLot.Singleton.CreateInstance(this.CarpoolLotEndLocation, sim, new InteractionPriority(InteractionPriorityLevel.Autonomous), false, true);
					sim.InteractionQueue.Add(interactionInstance);
				}
			}
		}

		public override bool ShouldShowJobTrackerTooltip
		{
			get
			{
				if (this.CurrentJob != null)
				{
					FirefightingScoringData scoringData = ActiveFireFighter.GetScoringData(this.CurrentJob.Id);
					return scoringData != null;
				}
				return false;
			}
		}

		/// <summary>
		/// Lists the four grade time thresholds of the current job as relative times.
		/// </summary>
		public override Tooltip JobTrackerTooltip()
		{
			if (this.CurrentJob != null)
			{
				FirefightingScoringData scoringData = ActiveFireFighter.GetScoringData(this.CurrentJob.Id);
				if (scoringData != null)
				{
					string description = FireFightingJob.LocalizeString("GradesTooltipInfo", new object[]
					{
						SimClockUtils.GetTextRelative(scoringData.GradeATime, false),
						SimClockUtils.GetTextRelative(scoringData.GradeBTime, false),
						SimClockUtils.GetTextRelative(scoringData.GradeCTime, false),
						SimClockUtils.GetTextRelative(scoringData.GradeDTime, false)
					});
					return new TitleDescriptionTooltip(FireFightingJob.LocalizeString("GradesTooltipInfoHeader", new object[0]), description);
				}
			}
			return null;
		}

		public override List<string> ActiveJobExtraInfo()
		{
			FireFightingJob fireFightingJob = this.CurrentJob as FireFightingJob;
			if (fireFightingJob != null)
			{
				return fireFightingJob.GetCurrentProgressText();
			}
			return null;
		}

		/// <summary>
		/// On level up, a selectable Sim's uniform is replaced when the new level's outfit differs.
		/// A level with an invalid outfit key skips the rest, carpool rescheduling included.
		/// </summary>
		protected override void OnLevelUp()
		{
			base.OnLevelUp();
			if (this.IsOwnerSelectable())
			{
				SimDescription OwnerDescription = this.OwnerDescription;
				ResourceKey resourceKey = this.GetOutfitForCurrentLevel(OwnerDescription.Age, OwnerDescription.IsFemale);
				if (resourceKey == ResourceKey.kInvalidResourceKey)
				{
					return;
				}
				int index;
				OutfitCategories outfitCategoryFromResKey = OwnerDescription.GetOutfitCategoryFromResKey(resourceKey, out index);
				if (outfitCategoryFromResKey != OutfitCategories.FireFighter)
				{
					OwnerDescription.RemoveOutfits(OutfitCategories.FireFighter, true);
					OutfitUtils.CreateOutfitForSim(OwnerDescription, resourceKey, OutfitCategories.FireFighter, true);
					// NOTE: Changing currently worn outfit if required.
					Sim createdSim = OwnerDescription.CreatedSim;
					if (createdSim != null && createdSim.CurrentOutfitCategory == OutfitCategories.FireFighter)
					{
						createdSim.SwitchToOutfitWithoutSpin(OutfitCategories.FireFighter);
					}
				}
			}
			if (this.mbCarpoolEnabled)
			{
				this.ScheduleCarpool(false);
			}
		}

        public override bool IsActiveCareerAvailable()
        {
            return IsFireFighterActiveCareerAvailable();
        }

		/// <summary>
		/// True when at least one fire station lot contains a FireStationAlarm.
		/// </summary>
		public static bool IsFireFighterActiveCareerAvailable()
		{
			List<Lot> commercialLots = LotManager.GetCommercialLots(CommercialLotSubType.kFireStation);
			if (commercialLots != null)
			{
				foreach (Lot lot in commercialLots)
				{
					if (lot.CountObjects<FireStationAlarm>() > 0U)
					{
						return true;
					}
				}
			}
			return false;
		}

		public override CommercialLotSubType RequiredLotType
		{
			get
			{
				return CommercialLotSubType.kFireStation;
			}
		}

		/// <summary>
		/// The four rescue job ids get the rabbithole variant. Every other job id becomes a plain
		/// FireFightingJob.
		/// </summary>
		protected override Job CreateJob(JobCreationSpec spec)
		{
			JobId mJobId = spec.mJobId;
			if (mJobId == JobId.GenericRabbitholeRescue || mJobId == JobId.EpicScienceRescue || mJobId == JobId.EpicHospitalRescue || mJobId == JobId.EpicCriminalRescue)
			{
				return new RabbitholeFirefightingJob(spec);
			}
			return new FireFightingJob(spec);
		}

		/// <summary>
		/// The Sim counts as working when it is on a station lot or the job's lot, when the job has
		/// been announced, or while a return-to-station alarm is pending.
		/// </summary>
		private bool CanWorkFromCurrentLot()
		{
			Sim ownerSim = base.OwnerSim;
			if (ownerSim != null)
			{
				Lot lotCurrent = ownerSim.LotCurrent;
				if (lotCurrent != null && !lotCurrent.IsWorldLot)
				{
					if (lotCurrent.CountObjects<FireStationAlarm>() > 0U)
					{
						return true;
					}
					if (this.CurrentJob != null && this.CurrentJob.Lot == lotCurrent)
					{
						return true;
					}
				}
			}
			Job currentJob = this.CurrentJob;
			if (currentJob != null)
			{
				if (currentJob.MapTagEnabled)
				{
					return true;
				}
			}
			return this.mReturnToStationAlarm != AlarmHandle.kInvalidHandle;
		}

		/// <summary>
		/// Outside work hours it shows the start time. During work hours it shows "on the job",
		/// then "going to work" (including when the current interaction targets the station lot),
		/// and finally "missing work".
		/// </summary>
		public override string GetHoursUntilWorkString()
		{
			if (!this.ShouldBeAtWork())
			{
				return Localization.LocalizeString("Ui/Caption/Hud/CareerPanel:StartsIn", new object[]
				{
					this.GetHoursUntilWorkStringRaw()
				});
			}
			if (this.CanWorkFromCurrentLot())
			{
				return Localization.LocalizeString("Ui/Caption/Hud/CareerPanel:OnTheJob", new object[0]);
			}
			if (this.IsSimGoingToWork())
			{
				return this.GetGoingToWorkText();
			}
			InteractionInstance currentInteraction = base.OwnerSim.CurrentInteraction;
			if (currentInteraction != null)
			{
				Lot targetLot = currentInteraction.GetTargetLot();
				if (targetLot != null && targetLot.LotId == this.mLotId)
				{
					return this.GetGoingToWorkText();
				}
			}
			return this.GetMissingWorkText();
		}

		public override bool MissingWork
		{
			get
			{
				if (!this.ShouldBeAtWork())
				{
					return base.MissingWork;
				}
				// Mirrors GetHoursUntilWorkString: missing work only when none of the on-the-job
				// or going-to-work cases hold.
				return !this.CanWorkFromCurrentLot() && !this.IsSimGoingToWork() && (base.OwnerSim == null || base.OwnerSim.CurrentInteraction == null || base.OwnerSim.CurrentInteraction.GetTargetLot() == null || base.OwnerSim.CurrentInteraction.GetTargetLot().LotId != this.mLotId);
			}
		}

		/// <summary>
		/// Adds a bonus only for positive, non-skill XP of a selectable Sim with coworkers. The
		/// bonus scales the level's XpIncreaseForMaxRel by the average career rating divided by
		/// 100. Ratings of 60 and 40 average 50, so an XpIncreaseForMaxRel of 10 adds 5. A total
		/// rating of 0 or less adds nothing.
		/// </summary>
		protected override void ApplyCareerSpecificModifiersToXp(ref float xp, bool fromSkillGain)
		{
			if (!this.IsOwnerSelectable())
			{
				return;
			}
			if (this.Coworkers.Count == 0)
			{
				return;
			}
			if (xp < 0f)
			{
				return;
			}
			if (fromSkillGain)
			{
				return;
			}
			float num = 0f;
			SimDescription ownerDescription = this.OwnerDescription;
			foreach (SimDescription other in this.Coworkers)
			{
				Relationship relationship = ownerDescription.GetRelationship(other, false);
				if (relationship != null)
				{
					num += relationship.GetCareerRating();
				}
			}
			float num2 = 0f;
			if (num > 0f)
			{
				float num3 = num / (float)this.Coworkers.Count;
				FireFightingLevelStaticData currentFireFightingLevelStaticData = this.GetCurrentFireFightingLevelStaticData();
				num2 = currentFireFightingLevelStaticData.XpIncreaseForMaxRel * (num3 / 100f);
			}
			xp += num2;
		}

		public override GameObject OfficeLocation
		{
			get
			{
				return this.CarpoolLotEndLocation;
			}
		}

		/// <summary>
		/// Jobs that are set up and are fire or earthquake jobs use the firefighter travel
		/// interaction.
		/// </summary>
		public override InteractionDefinition GetInteractionToTakeSimToJobLocation(Job job)
		{
			if (job.HasBeenSetup)
			{
				switch (job.Id)
				{
				case JobId.SmallFires:
				case JobId.LargeFires:
				case JobId.Earthquake:
				case JobId.EarthquakeSubJob:
					return GoToOccupationJobLocation.FirefighterSingleton;
				}
			}
			return GoToOccupationJobLocation.Singleton;
		}

		/// <summary>
		/// Saves CompletedAJob and the remaining upgrade progress. When there is no tracker, -1 is
		/// written in place of the progress.
		/// </summary>
		public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			if (base.ExportContent(resKeyTable, objIdTable, writer))
			{
				writer.WriteBool(ActiveFireFighter.kHashCompletedAJob, this.CompletedAJob);
				float value;
				if (this.UpgradeTracker != null)
				{
					value = this.UpgradeTracker.ProgressPercentageRemaining;
				}
				else
				{
					value = -1f;
				}
				writer.WriteFloat(ActiveFireFighter.kHashUpgradeTrackerProgress, value);
				return true;
			}
			return false;
		}

		/// <summary>
		/// A tracker is recreated only when saved progress is 0 or more.
		/// </summary>
		public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			if (base.ImportContent(resKeyTable, objIdTable, reader))
			{
				reader.ReadBool(ActiveFireFighter.kHashCompletedAJob, out this.CompletedAJob, false);
				float num = -1f;
				reader.ReadFloat(ActiveFireFighter.kHashUpgradeTrackerProgress, out num, -1f);
				if (num >= 0f)
				{
					this.UpgradeTracker = new ProgressTracker();
					this.UpgradeTracker.ProgressPercentageRemaining = num;
				}
				return true;
			}
			return false;
		}

		public override bool AllowScheduleCarpool()
		{
			return true;
		}

		public override CarNpcManager.NpcCars CarpoolType
		{
			get
			{
				return CarNpcManager.NpcCars.CarServiceFiretruck;
			}
		}

		/// <summary>
		/// The pickup is kHoursBeforeStartCarpoolArrives before the level's start time, using the
		/// downtown times in a downtown world. With defaults, a 9.0 start gives 8.0.
		/// </summary>
		public override float CarpoolPickUpTimeToWork
		{
			get
			{
				ActiveCareerLevelStaticData currentLevelStaticDataForActiveCareer = this.GetCurrentLevelStaticDataForActiveCareer();
				if (currentLevelStaticDataForActiveCareer != null)
				{
					if (GameUtils.IsDowntownWorld())
					{
						return currentLevelStaticDataForActiveCareer.DowntownStartTime - ActiveFireFighter.kHoursBeforeStartCarpoolArrives;
					}
					return currentLevelStaticDataForActiveCareer.StartTime - ActiveFireFighter.kHoursBeforeStartCarpoolArrives;
				}
				return base.CarpoolPickUpTimeToWork;
			}
		}

		public override float CarpoolPickUpTimeDropAtWork
		{
			get
			{
				ActiveCareerLevelStaticData currentLevelStaticDataForActiveCareer = this.GetCurrentLevelStaticDataForActiveCareer();
				if (currentLevelStaticDataForActiveCareer != null)
				{
					if (GameUtils.IsDowntownWorld())
					{
						return currentLevelStaticDataForActiveCareer.DowntownStartTime;
					}
					return currentLevelStaticDataForActiveCareer.StartTime;
				}
				else
				{
					return base.CarpoolPickUpTimeToWork;
				}
			}
		}

		/// <summary>
		/// The ride home comes at the level's start time plus the day length, for example 9 + 8 =
		/// 17.
		/// </summary>
		public override float CarpoolPickUpTimeToHome
		{
			get
			{
				ActiveCareerLevelStaticData currentLevelStaticDataForActiveCareer = this.GetCurrentLevelStaticDataForActiveCareer();
				if (currentLevelStaticDataForActiveCareer != null)
				{
					if (GameUtils.IsDowntownWorld())
					{
						return currentLevelStaticDataForActiveCareer.DowntownStartTime + currentLevelStaticDataForActiveCareer.DowntownDayLength;
					}
					return currentLevelStaticDataForActiveCareer.StartTime + (float)currentLevelStaticDataForActiveCareer.DayLength;
				}
				else
				{
					return base.CarpoolPickUpTimeToWork;
				}
			}
		}

		public override Lot CarpoolLotEndLocation
		{
			get
			{
				return LotManager.GetLot(this.mLotId);
			}
		}

		public override bool HasCarpool
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Allowed only in the Sim's home world and, when the Sim is on a lot, only on the station
		/// lot. The moved time lands 0.1 hours before FinishTime on the current day. At 18.0 with a
		/// finish at 17, 1.1 hours are subtracted to reach 16.9, and take-home is allowed if 16.9
		/// is a work hour.
		/// </summary>
		protected override bool AllowToTakeHome()
		{
			if (base.OwnerDescription.HomeWorld != GameUtils.GetCurrentWorld())
			{
				return false;
			}
			Sim ownerSim = base.OwnerSim;
			if (ownerSim != null && ownerSim.LotCurrent != null && ownerSim.LotCurrent.LotId != this.mLotId)
			{
				return false;
			}
			ActiveCareerLevelStaticData currentLevelStaticDataForActiveCareer = this.GetCurrentLevelStaticDataForActiveCareer();
			float finishTime = this.FinishTime;
			if (currentLevelStaticDataForActiveCareer != null && finishTime != -1f)
			{
				DateAndTime time = SimClock.CurrentTime();
				float num = time.Hour - finishTime;
				num += 0.1f;
				time.Ticks -= SimClock.ConvertToTicks(num, TimeUnit.Hours);
				return this.IsWorkHour(time);
			}
			return false;
		}

		protected override OnArrivedDelegate GetWorkDelegate()
		{
			return new OnArrivedDelegate(this.StartWorking);
		}

		/// <summary>
		/// Nobody is picked up from a lot that has a fire station alarm.
		/// </summary>
		protected override List<Sim> GetWorkersForPickup(Lot startLot, Lot destLot, bool bCheckCurrentLot)
		{
			FireStationAlarm[] objects = startLot.GetObjects<FireStationAlarm>();
			if (objects.Length > 0)
			{
				return new List<Sim>();
			}
			return base.GetWorkersForPickup(startLot, destLot, bCheckCurrentLot);
		}

		/// <summary>
		/// Queues a visit to the lot next unless one for that lot is already in the queue. Returns
		/// true in that case.
		/// </summary>
		public bool StartWorking(Sim sim, Lot lot, bool bFromOnEntered)
		{
			if (!sim.InteractionQueue.HasInteractionOfTypeAndTarget(VisitCommunityLot.Singleton, lot))
			{
				InteractionInstance interactionInstance = VisitCommunityLot.Singleton.CreateInstance(lot, sim, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);
				return sim.InteractionQueue.AddNext(interactionInstance);
			}
			return true;
		}

		public ResourceKey GetOutfitForCurrentLevel(CASAgeGenderFlags age, bool isFemale)
		{
			FireFightingLevelStaticData currentFireFightingLevelStaticData = this.GetCurrentFireFightingLevelStaticData();
			return currentFireFightingLevelStaticData.GetOutfitResourceKey(isFemale, age);
		}

		private FireFightingLevelStaticData GetCurrentFireFightingLevelStaticData()
		{
			return ActiveFireFighter.sLevelData[this.CareerLevel - 1];
		}

		public void UpdateCoworkersFromOneShot()
		{
			this.mUpdateCoworkers = null;
			this.UpdateCoworkers();
		}

		/// <summary>
		/// Gives every coworker the owner and every other coworker as coworkers. With three
		/// coworkers, each gains the owner and the two others.
		/// </summary>
		public void UpdateCoworkers()
		{
			this.CheckCoworkers();
			foreach (SimDescription simDescription in this.Coworkers)
			{
				simDescription.Occupation.AddCoworker(base.OwnerDescription);
				foreach (SimDescription simDescription2 in this.Coworkers)
				{
					if (simDescription != simDescription2)
					{
						simDescription.Occupation.AddCoworker(simDescription2);
					}
				}
			}
		}

		/// <summary>
		/// Joins the group of the given station worker both ways: the owner is added to each member
		/// and each member to the owner, the worker included.
		/// </summary>
		private void AddOwnerDescriptionToMainCoworkList(ulong simId)
		{
			SimDescription simDescription = SimDescription.Find(simId);
			if (simDescription == null)
			{
				return;
			}
			List<SimDescription> coworkers = simDescription.Occupation.Coworkers;
			foreach (SimDescription simDescription2 in coworkers)
			{
				if (simDescription2 != simDescription)
				{
					simDescription2.Occupation.AddCoworker(base.OwnerDescription);
				}
				this.AddCoworker(simDescription2);
			}
			simDescription.Occupation.AddCoworker(base.OwnerDescription);
			this.AddCoworker(simDescription);
		}

		public void StartAlarms()
		{
			if (this.ActivateAlarm)
			{
				return;
			}
			this.ActivateAlarm = true;
			Sim ownerSim = base.OwnerSim;
			if (ownerSim != null && ownerSim.LotCurrent != null && FireStationAlarm.StartAlarms(ownerSim.LotCurrent))
			{
				this.UpdateMapTag();
			}
		}

		/// <summary>
		/// Once the alarm is active and an emergency job exists, it announces the job on the map,
		/// resets game speed to normal and starts the respond-to-emergency countdown.
		/// </summary>
		public void UpdateMapTag()
		{
			if (!this.ActivateAlarm)
			{
				return;
			}
			if (ActiveFireFighter.sActiveJob == null)
			{
				return;
			}
			ActiveFireFighter.sActiveJob.MapTagEnabled = true;
			Gameflow.SetGameSpeed(Gameflow.GameSpeed.Normal, Gameflow.SetGameSpeedContext.Gameplay);
			this.StartRespondToEmergencyAlarm();
			Sim ownerSim = base.OwnerSim;
			Tutorialette.TriggerLesson(Lessons.FirefighterEmergency, ownerSim);
			if (ownerSim != null)
			{
				MapTagManager mapTagManager = ownerSim.MapTagManager;
				if (mapTagManager != null)
				{
					mapTagManager.Reset();
				}
			}
		}

		/// <summary>
		/// Clears the old group and moves to the lot. The Sim then joins the registered worker's
		/// group there, or becomes the registered worker if the station has none.
		/// </summary>
		public void TransferToLot(Lot lot)
		{
			this.ClearCoworkers();
			this.mLotId = lot.LotId;
			this.RescheduleCarpool();
			ulong workerFromLotId = ActiveFireFighter.GetWorkerFromLotId(lot.LotId);
			if (workerFromLotId != 0UL)
			{
				this.AddOwnerDescriptionToMainCoworkList(workerFromLotId);
				return;
			}
			ActiveFireFighter.AddEntryToLotToWorkerIds(lot.LotId, this.OwnerDescription.SimDescriptionId);
		}

		public void AddActiveTopic()
		{
			Sim ownerSim = base.OwnerSim;
			if (ownerSim != null)
			{
				ActiveTopic.AddToSim(ownerSim, "Firefighter Career");
			}
		}

		/// <summary>
		/// Creates the tracker on first use. Later sessions restart the same tracker, so progress
		/// accumulates.
		/// </summary>
		internal ProgressTracker StartProgress(InteractionInstance inst, float time, ProgressMeter.GlowType glowType)
		{
			if (this.UpgradeTracker == null)
			{
				this.UpgradeTracker = new ProgressTracker();
			}
			this.UpgradeTracker.Start(inst, time, glowType);
			return this.UpgradeTracker;
		}

		/// <summary>
		/// Does nothing while an alarm is already pending or when the Sim is not instantiated.
		/// </summary>
		internal void StartReturnToStationAlarm(float minutes)
		{
			if (this.mReturnToStationAlarm != AlarmHandle.kInvalidHandle)
			{
				return;
			}
			Sim ownerSim = base.OwnerSim;
			if (ownerSim != null)
			{
				this.mReturnToStationAlarm = ownerSim.AddAlarm(minutes, TimeUnit.Minutes, new AlarmTimerCallback(this.ReturnToStation), "Active Firefighter return to station", AlarmType.AlwaysPersisted);
			}
		}

		/// <summary>
		/// Sims without an emergency vehicle wait two extra minutes: 20 + 2 = 22 with defaults.
		/// </summary>
		internal void StartReturnToStationAlarm()
		{
			float num = (this.mEmergencyVehicleGuid != ObjectGuid.InvalidObjectGuid) ? 0f : 2f;
			this.StartReturnToStationAlarm(ActiveFireFighter.kReturnToStationInXMinutes + num);
		}

		/// <summary>
		/// During work hours it returns to the station, taking along selectable firefighters on the
		/// same lot who have no emergency vehicle. Their own return alarms are removed so they do
		/// not head back separately. Outside work hours the Sim goes home.
		/// </summary>
		public void ReturnToStation()
		{
			this.mReturnToStationAlarm = AlarmHandle.kInvalidHandle;
			Sim ownerSim = base.OwnerSim;
			if (ownerSim != null)
			{
				InteractionPriority priority = new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior);
				if (this.ShouldBeAtWork())
				{
					Lot lot = LotManager.GetLot(this.mLotId);
					List<object> list = new List<object>();
					Lot lotCurrent = ownerSim.LotCurrent;
					if (lotCurrent != null && !lotCurrent.IsWorldLot)
					{
						foreach (Sim sim in ownerSim.LotCurrent.GetSims())
						{
							if (sim != ownerSim && sim.IsSelectable)
							{
								ActiveFireFighter activeFireFighter = sim.Occupation as ActiveFireFighter;
								if (activeFireFighter != null && activeFireFighter.mEmergencyVehicleGuid == ObjectGuid.InvalidObjectGuid)
								{
									activeFireFighter.RemoveReturnToStationAlarm();
									list.Add(sim);
								}
							}
						}
					}
					InteractionInstance interactionInstance;
					if (list.Count > 0)
					{
						interactionInstance = VisitCommunityLotWith.VisitWithSingleton.CreateInstance(lot, ownerSim, priority, false, true);
						interactionInstance.SelectedObjects = list;
					}
					else
					{
						interactionInstance = VisitCommunityLot.Singleton.CreateInstance(lot, ownerSim, priority, false, true);
					}
					ownerSim.InteractionQueue.AddAfterCheckingForDuplicates(interactionInstance);
				}
				else
				{
					Sim.MakeSimGoHome(ownerSim, true, priority);
				}
			}
		}

		public void RemoveReturnToStationAlarm()
		{
			AlarmManager.Global.RemoveAlarm(this.mReturnToStationAlarm);
			this.mReturnToStationAlarm = AlarmHandle.kInvalidHandle;
		}

		public void StartRespondToEmergencyAlarm()
		{
			if (this.mGoToEmergencyAlarm != AlarmHandle.kInvalidHandle)
			{
				return;
			}
			this.mGoToEmergencyAlarm = AlarmManager.Global.AddAlarm(ActiveFireFighter.kMinutesTillSimGoToEmergency, TimeUnit.Minutes, new AlarmTimerCallback(this.RespondToEmergencyCallback), "Firefighter-RespondToEmergency", AlarmType.AlwaysPersisted, this.OwnerSim);
		}

		public void RemoveRespondToEmergencyCallback()
		{
			AlarmManager.Global.RemoveAlarm(this.mGoToEmergencyAlarm);
			this.mGoToEmergencyAlarm = AlarmHandle.kInvalidHandle;
		}

		/// <summary>
		/// Fires after kMinutesTillSimGoToEmergency. It only sends a Sim who is still on a fire
		/// station lot other than the job lot and was not among the initial responders. Eligible
		/// firefighters there are recorded as the new initial group.
		/// </summary>
		private void RespondToEmergencyCallback()
		{
			this.mGoToEmergencyAlarm = AlarmHandle.kInvalidHandle;
			FireFightingJob fireFightingJob = this.CurrentJob as FireFightingJob;
			if (fireFightingJob == null)
			{
				return;
			}
			Sim ownerSim = base.OwnerSim;
			if (ownerSim == null)
			{
				return;
			}
			if (fireFightingJob.InitialFirefighters != null && fireFightingJob.InitialFirefighters.Contains(ownerSim))
			{
				return;
			}
			Lot lotCurrent = ownerSim.LotCurrent;
			if (lotCurrent == null || lotCurrent.IsWorldLot)
			{
				return;
			}
			if (lotCurrent == fireFightingJob.Lot || lotCurrent.CountObjects<FireStationAlarm>() <= 0U)
			{
				return;
			}
			List<Sim> list = null;
			foreach (Sim sim in lotCurrent.GetSims())
			{
				if (sim != ownerSim && sim.IsSelectable && sim.IsActiveFirefighter && !sim.SimDescription.IsVisuallyPregnant && !sim.InteractionQueue.HasInteractionOfType(RespondToEmegency.Singleton) && !sim.InteractionQueue.HasInteractionOfType(GetInCarPassenger.Singleton) && !(sim.Posture is SittingInVehicle))
				{
					if (list == null)
					{
						list = new List<Sim>();
					}
					list.Add(sim);
				}
			}
			fireFightingJob.InitialFirefighters = list;
			InteractionInstance instance = this.CreateGoToActiveCareerJobInteraction();
			instance.RaisePriority();
			ownerSim.InteractionQueue.AddAfterCheckingForDuplicates(instance);
		}

		/// <summary>
		/// Picks one rescued Sim to call after kHoursTillSimCalls. Candidates must be reachable,
		/// older than a toddler, from another household, not dead unless a playable ghost, and of a
		/// gender the firefighter is open to romancing. Requires a phone, and no call already
		/// pending.
		/// </summary>
		internal void StartGratefulSimAlarm(Dictionary<SimDescription, FirefighterEmergencySituation.VictimState> simsDescriptions)
		{
			Sim ownerSim = base.OwnerSim;
			if (this.mGratefulSimAlarm == AlarmHandle.kInvalidHandle && ownerSim != null && simsDescriptions != null && simsDescriptions.Count > 0)
			{
				IPhone iphone = ownerSim.Inventory.Find<IPhone>();
				if (iphone != null)
				{
					List<SimDescription> list = new List<SimDescription>();
					foreach (SimDescription simDescription in simsDescriptions.Keys)
					{
						if ((!simDescription.IsDead || simDescription.IsPlayableGhost) && simDescription.IsContactable && !simDescription.ToddlerOrBelow && simDescription.Household != ownerSim.Household && base.OwnerDescription.NotOpposedToRomanceWithGender(simDescription.Gender))
						{
							list.Add(simDescription);
						}
					}
					if (list.Count > 0)
					{
						SimDescription randomObjectFromList = RandomUtil.GetRandomObjectFromList<SimDescription>(list);
						this.mGratefuleSimDescriptionId = randomObjectFromList.SimDescriptionId;
						this.mGratefulSimAlarm = ownerSim.AddAlarm(ActiveFireFighter.kHoursTillSimCalls, TimeUnit.Hours, new AlarmTimerCallback(this.PlaceGratefulCall), "Active Firefighter Gets Thanks", AlarmType.AlwaysPersisted);
					}
				}
			}
		}

		/// <summary>
		/// Calls only when the owner is selectable and the caller still exists. The pending call
		/// state is cleared either way.
		/// </summary>
		public void PlaceGratefulCall()
		{
			Sim ownerSim = base.OwnerSim;
			if (ownerSim.IsSelectable && this.mGratefuleSimDescriptionId != 0UL)
			{
				SimDescription simDescription = SimDescription.Find(this.mGratefuleSimDescriptionId);
				if (simDescription != null && simDescription.IsValidDescription)
				{
					PhoneService.PlaceCall(new GratefulPhoneCall(ownerSim, simDescription), ActiveFireFighter.kTimeoutForGratefulSimCall);
				}
			}
			this.mGratefuleSimDescriptionId = 0UL;
			this.mGratefulSimAlarm = AlarmHandle.kInvalidHandle;
		}

		/// <summary>
		/// If it is currently a work hour, replaces the go-to-work alarm with one that fires in an
		/// hour and is not saved.
		/// </summary>
		private void SendNpcToWork()
		{
			DateAndTime time = SimClock.CurrentTime();
			if (this.IsWorkHour(time))
			{
				AlarmManager.Global.RemoveAlarm(this.mRegularWorkDayGoToWorkHandle);
				this.mRegularWorkDayGoToWorkHandle = AlarmManager.Global.AddAlarm(1f, TimeUnit.Hours, new AlarmTimerCallback(this.RegularWorkDayGoToWorkHandle), "Career: time to push go to work", AlarmType.NeverPersisted, this.OwnerDescription);
			}
		}

		/// <summary>
		/// Search order: the assigned emergency vehicle, a reserved fire engine, one in inventory,
		/// at home the preferred vehicle or a usable engine on the home lot, and finally a usable
		/// engine at the station. Apart from the assigned vehicle, only a selectable Sim with a
		/// current job searches. bAddPending marks the vehicle as pending use, where this method or
		/// GetFireEngineOnLot returns it.
		/// </summary>
		internal Car GetVehicle(bool bAddPending)
		{
			CarOwnable carOwnable = this.GetEmergencyVehicle() as CarOwnable;
			if (carOwnable != null)
			{
				if (bAddPending)
				{
					carOwnable.PendingUse = true;
				}
				return carOwnable;
			}
			Sim ownerSim = base.OwnerSim;
			if (ownerSim != null && ownerSim.IsSelectable && this.CurrentJob != null)
			{
				Vehicle reservedVehicle = ownerSim.GetReservedVehicle();
				if (reservedVehicle != null && reservedVehicle is FireEngine)
				{
					return reservedVehicle as Car;
				}
				List<FireEngine> list = ownerSim.Inventory.FindAll<FireEngine>(true);
				if (list != null && list.Count > 0)
				{
					return list[0];
				}
				if (ownerSim.IsAtHome)
				{
					FireEngine fireEngine = ownerSim.GetPreferredVehicle() as FireEngine;
					if (fireEngine != null)
					{
						return fireEngine;
					}
					fireEngine = this.GetFireEngineOnLot(ownerSim, ownerSim.LotHome, bAddPending);
					if (fireEngine != null)
					{
						return fireEngine;
					}
				}
				Lot lot = LotManager.GetLot(this.mLotId);
				if (lot.CommercialLotSubType == CommercialLotSubType.kFireStation)
				{
					return this.GetFireEngineOnLot(ownerSim, lot, bAddPending);
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the first fire engine on the lot that the Sim can use right now, or null when
		/// none can be used.
		/// </summary>
		private FireEngine GetFireEngineOnLot(Sim s, Lot lot, bool pendingUse)
		{
			FireEngine[] objects = lot.GetObjects<FireEngine>();
			if (objects != null && objects.Length > 0)
			{
				foreach (FireEngine fireEngine in objects)
				{
					if (s.CanUseVehicleRightNow(fireEngine, false, false))
					{
						if (pendingUse)
						{
							fireEngine.PendingUse = true;
						}
						return fireEngine;
					}
				}
			}
			return null;
		}

		private void CleanUpFirefighterAlarmHandles()
		{
			AlarmManager global = AlarmManager.Global;
			global.RemoveAlarm(this.mGoToEmergencyAlarm);
			this.mGoToEmergencyAlarm = AlarmHandle.kInvalidHandle;
			global.RemoveAlarm(this.mReturnToStationAlarm);
			this.mReturnToStationAlarm = AlarmHandle.kInvalidHandle;
			global.RemoveAlarm(this.mGratefulSimAlarm);
			this.mGratefulSimAlarm = AlarmHandle.kInvalidHandle;
		}

		/// <summary>
		/// Creates an earthquake sub-job starting now and carries over the count of jobs already
		/// completed.
		/// </summary>
		public void PushEarthquakeSubJob(int numJobsAlreadyCompleted)
		{
			JobStaticData jobStaticData = Occupation.GetJobStaticData(OccupationNames.Firefighter, JobId.EarthquakeSubJob);
			JobCreationSpec jobCreationSpec = null;
			base.InitializeBaseJobCreationSpec(ref jobCreationSpec, JobId.EarthquakeSubJob, jobStaticData);
			jobCreationSpec.mStartTime = SimClock.CurrentTime();
			Job job;
			this.TryCreateJobForCustomer(jobCreationSpec, base.GetCurrentLevelStaticData(), out job);
			(job as FireFightingJob).NumJobsCompleted = numJobsAlreadyCompleted;
		}

		/// <summary>
		/// Shows the arrival notification once per career, and only when working is allowed. The
		/// flag is set only after the notification has been shown.
		/// </summary>
		public void OnEnteredFirestation()
		{
			if (!this.mBeenToFireStation)
			{
				Sim ownerSim = base.OwnerSim;
				if (ownerSim.IsSelectable)
				{
					if (this.IsAllowedToWork())
					{
						string text = Localization.LocalizeString(ownerSim.IsFemale, "Gameplay/ActiveCareer/ActiveCareers/Firefighter:OnEnteredFireStation", new object[]
						{
							ownerSim
						});
						Occupation.ShowOccupationTNS(text, ownerSim, false, false);
						this.mBeenToFireStation = true;
					}
				}
			}
		}
		#endregion ActiveCareer
	}
}

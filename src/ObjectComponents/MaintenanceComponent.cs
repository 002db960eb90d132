/*
 * Keeps a maintenance level on objects; the level drops on a shared timer and sims raise it with a
 * maintain interaction. Each component joins a static list on startup and leaves it on Dispose.
 * PostWorldStartup installs one repeating ten-minute alarm whose callback lowers every level, with
 * a per-object delegate able to veto that. The callback sends an event and shows a notification
 * the first time a level falls below the tuning threshold. MaintainObject routes to the object,
 * loops an animation that adds repair until the maximum is reached, then grants handiness points
 * for the time spent. LootComponent sends a looted event and removes itself once its object enters
 * a sim's inventory.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.FireFightingObjects;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Core;
using System.Collections.Generic;

namespace Sims3.Gameplay.ObjectComponents
{
    public class MaintenanceComponent : StaticObjectComponent
    {
        [Persistable]
        public class Tuning
        {
            /// <summary>
            /// Percentage points lost per game hour; each ten-minute tick of DecayCallback applies
            /// one sixth of it.
            /// </summary>
            [TunableComment("How much the maintence will go down in an hour, a percentage")]
            public float kPercentDecayPerHour = 3;

            /// <summary>
            /// Percentage points gained per hour while maintaining, scaled by each loop tick's
            /// delta in minutes.
            /// </summary>
            [TunableComment("Rate at which you raise the maintenance level.")]
            public float kPercentRepairPerHour = 50;

            [TunableComment("Rate at which your sim gets handiness skill while maintanining")]
            public float kHandinessSkillGainPerHour = 40;

            /// <summary>
            /// The notification shows only on the tick that crosses from at or above this value to
            /// below it.
            /// </summary>
            [TunableComment("when the maintenence level folls below this value you'll get a TNS")]
            public float kShowTnsLevel = 40;

            /// <summary>
            /// Added once a repair reaches the maximum, so a fully maintained level can exceed 100.
            /// </summary>
            [TunableComment("Description:  This is maintence level addition added if sim maintains to 100 percent")]
            public float kFullMaintanceAddition = 20;
        };

        public struct MaintenenceData
        {
            /// <summary>
            /// Per-object settings: where the sim stands, which animation to play, optional hooks,
            /// and the localization key of the low-level notification.
            /// </summary>
            public MaintenenceData(Slot s, string stateMachine, string loopState, string targetName, PreRouteTestDelegate preRouteTest, OnDecayAlarmDelgate onDecayAlarm, LoopCallbackDelegate loopCallback, string tnsKey)
            {
                RoutingSlot = s;
                StateMachine = stateMachine;
                LoopState = loopState;
                PreRouteTest = preRouteTest;
                OnDecayAlarm = onDecayAlarm;
                LoopCallback = loopCallback;
                TNSLocKey = tnsKey;
                TargetName = targetName;
            }
            public readonly Slot RoutingSlot;
            public readonly string StateMachine;
            public readonly string LoopState;
            public readonly string TargetName;
            public readonly PreRouteTestDelegate PreRouteTest;
            public readonly OnDecayAlarmDelgate OnDecayAlarm;
            public readonly LoopCallbackDelegate LoopCallback;
            public readonly string TNSLocKey;
        }

        /// <summary>
        /// Checked before routing; a null delegate always allows the maintain interaction.
        /// </summary>
        public delegate bool PreRouteTestDelegate();
        /// <summary>
        /// Decides whether this object decays on the current tick. It receives the list of
        /// components already decayed earlier in the same pass.
        /// </summary>
        public delegate bool OnDecayAlarmDelgate(List<MaintenanceComponent> alreadyUpdatedObjects);
        /// <summary>
        /// Called on every loop tick of MaintainObject, after the level has been raised.
        /// </summary>
        public delegate void LoopCallbackDelegate(MaintenanceComponent beingWorkedOn);

        /// <summary>
        /// The minimum floors the level while repairing, and reaching the maximum ends the repair
        /// loop.
        /// </summary>
        public const float kMinMantenanceLevel = 0;
        public const float kMaxMantenanceLevel = 100;

        private Tuning mTuning;
        private MaintenenceData mMaintenenceData;
        private const float kTimerRepeatMinutes = 10;
        /// <summary>
        /// Registry that the decay alarm walks; it is filled in OnStartup and emptied in Dispose.
        /// </summary>
        private static List<MaintenanceComponent> sAllMaintenceComponents = new List<MaintenanceComponent>();
        /// <summary>
        /// Holds kInvalidHandle whenever no decay alarm is installed.
        /// </summary>
        private static AlarmHandle sDecayAlarm = AlarmHandle.kInvalidHandle;

        public static IEnumerable<MaintenanceComponent> AllMaintenceComponents
        {
            get { return sAllMaintenceComponents; }
        }

        /// <summary>
        /// Starts at 100; decay floors it at 0, and repair can push it past 100 through the
        /// full-maintenance bonus.
        /// </summary>
        public float MaintenanceLevel = 100;

        private MaintenanceComponent() { }
        public MaintenanceComponent(GameObject o, Tuning tuning, MaintenenceData data)
            : base(o)
        {
            mTuning = tuning;
            mMaintenenceData = data;
        }

        public override Type BaseType
        {
            get { return typeof(MaintenanceComponent); }
        }

        public override void OnStartup()
        {
            Owner.AddInteraction(MaintainObject.Singleton);
            sAllMaintenceComponents.Add(this);
        }

        public override void Dispose()
        {
            sAllMaintenceComponents.Remove(this);
            base.Dispose();
        }

        /// <summary>
        /// An existing alarm is removed first, so repeated calls leave exactly one repeating alarm.
        /// </summary>
        public static void PostWorldStartup()
        {
            if (sDecayAlarm != AlarmHandle.kInvalidHandle)
            {
                AlarmManager.Global.RemoveAlarm(sDecayAlarm);
            }
            // First fires after 10 minutes, then every 10 minutes. It is never persisted, so it
            // must be recreated on each world startup.
            sDecayAlarm = AlarmManager.Global.AddAlarmRepeating(kTimerRepeatMinutes, TimeUnit.Minutes, DecayCallback, kTimerRepeatMinutes, TimeUnit.Minutes, "MaintenanceComponent Decay Alarm", AlarmType.NeverPersisted, null);
        }

        public static void PostWorldShutdown()
        {
            if (sDecayAlarm != AlarmHandle.kInvalidHandle)
            {
                AlarmManager.Global.RemoveAlarm(sDecayAlarm);
            }
            sDecayAlarm = AlarmHandle.kInvalidHandle;
        }

        private static void DecayCallback()
        {
            // Shared with every OnDecayAlarm delegate in this pass. It lets a delegate see which
            // objects have already decayed on this tick.
            List<MaintenanceComponent> AlreadUpdated = new List<MaintenanceComponent>();

            foreach (MaintenanceComponent m in sAllMaintenceComponents)
            {
                // A null delegate means the object always decays; otherwise the delegate's return
                // value decides for this tick.
                if (m.mMaintenenceData.OnDecayAlarm == null || m.mMaintenenceData.OnDecayAlarm(AlreadUpdated))
                {
                    float oldMaintenceVal = m.MaintenanceLevel;

                    // 10 minute intervals, so (60 / 10) = 6 invocations of this alarm, per hour
                    m.MaintenanceLevel -= m.mTuning.kPercentDecayPerHour * (1 / 6f);
                    m.MaintenanceLevel = Math.Max(0, m.MaintenanceLevel);

                    AlreadUpdated.Add(m);
                    EventTracker.SendEvent(EventTypeId.kMaintenenceLevelDropped, null, m.Owner);

                    // Example with a threshold of 40: a drop from 40.2 to 39.7 shows the
                    // notification, but the next drop from 39.7 to 39.2 does not.
                    if (m.MaintenanceLevel < m.mTuning.kShowTnsLevel && oldMaintenceVal >= m.mTuning.kShowTnsLevel)
                    {
                        // An empty or null key means the object has no notification.
                        if (!String.IsNullOrEmpty(m.mMaintenenceData.TNSLocKey))
                        {
                            string tns = Localization.LocalizeString(m.mMaintenenceData.TNSLocKey);
                            StyledNotification.Format format = new StyledNotification.Format(tns, StyledNotification.NotificationStyle.kGameMessagePositive);
                            StyledNotification.Show(format);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True when the active household has a firefighter and the owner's lot is that sim's
        /// active career lot or home lot. It is also true for any firefighter when the owner is a
        /// FireStationAlarm.
        /// </summary>
        public bool DoesActiveHouseholdHaveFirefighterWithJobOnLot()
        {
            Household activeHousehold = Household.ActiveHousehold;

            if (activeHousehold != null)
            {
                foreach (SimDescription sim in activeHousehold.SimDescriptions)
                {
                    Occupation job = sim.Occupation;
                    if (job != null && job.Guid == OccupationNames.Firefighter)
                    {
                        // Make it so the FireEngine and FireStationAlarm object are always maintained (even if the Career job isn't on that lot)
                        if (Owner is FireStationAlarm)
                            return true;

                        Lot lotOfOwner = Owner.GetOwnerLot();
                        if (lotOfOwner != null)
                        {
                            if (lotOfOwner.LotId == job.ActiveCareerLotID || lotOfOwner == sim.LotHome)
                                return true;
                        }
                    }
                }
            }

            return false;
        }

        public bool IsMaintenanceAboveMinTnsLevel()
        {
            // Inclusive: a level exactly at the threshold counts as above it.
            return MaintenanceLevel >= mTuning.kShowTnsLevel;
        }

        public sealed class MaintainObject : Interaction<Sim, GameObject>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                // finished stays false if the pre-route test or the routing fails, and no
                // animation or skill gain happens then.
                bool finished = false;

                MaintenenceData data = Target.MaintenenceComponent.mMaintenenceData;

                if (data.PreRouteTest == null || data.PreRouteTest())
                {
                    if (Actor.RouteToSlotAndCheckInUse(Target, data.RoutingSlot))
                    {
                        // Prepare the sim for the animation.
                        StandardEntry();
                        BeginCommodityUpdates();

                        float startTime = SimClock.ElapsedTime(TimeUnit.Minutes);
                        EnterStateMachine(data.StateMachine, "Enter", "x", data.TargetName);
                        // The meter starts at the current level as a fraction of 100.
                        ProgressMeter.ShowProgressMeter(Actor, Target.MaintenenceComponent.MaintenanceLevel / kMaxMantenanceLevel, ProgressMeter.GlowType.Weak);
                        AnimateSim(data.LoopState);

                        // Do work
                        finished = DoLoop(ExitReason.Default, LoopDel, null); // now loop

                        ProgressMeter.HideProgressMeter(Actor, finished);

                        // Reset the sim
                        AnimateSim("Exit");

                        Skill handiness = Actor.SkillManager.AddElement(SkillNames.Handiness);
                        float deltaTime = SimClock.ElapsedTimeInMinutes(ref startTime);
                        // deltaTime is in minutes while the rate is per hour, so it is divided by
                        // 60. At 40 per hour, 30 minutes gives 20 points.
                        handiness.AddPoints((deltaTime / 60.0f) * Target.MaintenenceComponent.mTuning.kHandinessSkillGainPerHour, false);

                        EndCommodityUpdates(finished); // in case it succeeded.
                        StandardExit();
                    }
                }
                return finished;
            }

            private void LoopDel(StateMachineClient smc, LoopData loopData)
            {
                MaintenanceComponent c = Target.MaintenenceComponent;
                // Example: at 50 per hour, a 6-minute tick adds 5 points.
                c.MaintenanceLevel += c.mTuning.kPercentRepairPerHour * (loopData.mDeltaTime / 60.0f);
                c.MaintenanceLevel = Math.Max(c.MaintenanceLevel, kMinMantenanceLevel);
                // Reaching the maximum clamps to 100, then adds the bonus and stops the loop.
                // Example: 98 plus 5 becomes 100, then 120 with the default bonus of 20.
                if (c.MaintenanceLevel >= kMaxMantenanceLevel)
                {
                    c.MaintenanceLevel = Math.Min(c.MaintenanceLevel, kMaxMantenanceLevel);
                    c.MaintenanceLevel += c.mTuning.kFullMaintanceAddition;
                    Actor.AddExitReason(ExitReason.Finished);
                }
                else
                {
                    ProgressMeter.UpdateProgressMeter(Actor, c.MaintenanceLevel / kMaxMantenanceLevel, ProgressMeter.GlowType.Weak);
                }

                // Sent on every tick, including the final one.
                EventTracker.SendEvent(EventTypeId.kMaintainedObject, Actor, Target);

                if (c.mMaintenenceData.LoopCallback != null)
                {
                    c.mMaintenenceData.LoopCallback(c);
                }
            }

            private sealed class Definition : InteractionDefinition<Sim, GameObject, MaintainObject>
            {
                protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // A FireEngine can be maintained only while it is parented to a ParkingSpace.
                    if (target is FireEngine && !(target.Parent is ParkingSpace))
                    {
                        return false;
                    }

                    // Only offered below 100, so an object raised past 100 by the bonus is not
                    // offered again until it decays below 100.
                    return (target.MaintenenceComponent != null &&
                            target.MaintenenceComponent.MaintenanceLevel < kMaxMantenanceLevel);
                }

                protected override string GetInteractionName(Sim actor, GameObject target, InteractionObjectPair iop)
                {
                    // The level shown in the name is truncated to an integer.
                    return Localization.LocalizeString("Gameplay/ObjectComponents/MaintenanceComponent/MaintainObject:InteractionName",
                        (int)target.MaintenenceComponent.MaintenanceLevel);
                }
            }
        }
    }

    public class LootComponent : DynamicObjectComponent
    {
        public override Type BaseType
        {
            get { return typeof(LootComponent); }
        }

        private LootComponent() { }
        public LootComponent(GameObject o)
            : base(o)
        {
            // The subscription is made when the component is built and undone in Dispose.
            Owner.ItemComp.OnAddToInventoryEvent += OnAddedToInventoryEvent;
        }

        public override void Dispose()
        {
            Owner.ItemComp.OnAddToInventoryEvent -= OnAddedToInventoryEvent;
        }

        public void OnAddedToInventoryEvent(IGameObject objAdded, Inventory inventory)
        {
            // Only inventories owned by a Sim count; other inventories leave the component in
            // place.
            Sim s = inventory.Owner as Sim;

            if (s != null)
            {
                // The component removes itself after sending the event, so the looted event fires
                // once per object.
                EventTracker.SendEvent(EventTypeId.kLooted, s, objAdded);
                ((GameObject)objAdded).RemoveComponent<LootComponent>();
            }
        }
    }
}

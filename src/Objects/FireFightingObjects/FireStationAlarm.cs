/*
 * Runs a fire alarm whose on/off state, maintenance level and upgrade are shared across alarms.
 * The static StartAlarms and StopAlarms switch every alarm on a lot. Each alarm's StartAlarm
 * creates a visual effect and a reaction broadcaster; the broadcaster wakes sleeping Sims and
 * queues ReactToAlarm on non-selectable active firefighters. Each alarm listens to
 * Sim.OnLotChangedEvent, so a lot's alarms start when a selectable firefighter with ActivateAlarm
 * arrives and stop when none is left. OnStartup, the maintenance callbacks, SetOwnerLot and
 * UpgradeFireAlarm copy maintenance and upgrade state between FireStationAlarm objects.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Vehicles;
using static Sims3.Gameplay.Skills.Handiness;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.FireFightingObjects
{
    /// <summary>
    /// An alarm counts as ringing while mAlarmEffect exists, and bShouldBeOn records whether it
    /// should ring so the state can be rebuilt after a reset.
    /// </summary>
    public class FireStationAlarm : GameObject
    {
        // Cached localization key base
        static readonly string sLocalizationKey = "Gameplay/Objects/FireFightingObjects/FireStationAlarm";

        // Defines what the fire alarm does when upgraded
        [Tunable]
        static UpgradeTuning kImprovedFireAlarmTuning = new UpgradeTuning();

        /// <summary>
        /// Passed to the ReactionBroadcaster built in StartBroadcast, with FireAlarmBroadcast as
        /// the callback for each Sim it reaches.
        /// </summary>
        [Tunable]
        [TunableComment("Broadcaster params for alarm going of when sims are around the alarm. Room only variant.")]
        static ReactionBroadcasterParams kSoundBroadcastParams = new ReactionBroadcasterParams();

        /// <summary>
        /// Compared against the maintenance level only when the effect is created; a level of 49.9
        /// picks the fail effect, while exactly 50 picks the normal one.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  0 - 100  Description:  When the Alarm's maintenence falls below this it starts making the crappy alarm sound with the bad visual fx")]
        static float kPoorlyMaintainedAlarmThreshold = 50;

        /// <summary>
        /// Handed to the MaintenanceComponent added in OnStartup.
        /// </summary>
        [Tunable]
        static MaintenanceComponent.Tuning kMaintenanceTuning = new MaintenanceComponent.Tuning();

        /// <summary>
        /// StartEffect picks one of these two effect names.
        /// </summary>
        const string kFireAlarmEffect = "ep2firealarm";
        const string kPoorlyMaintainedFireAlarmEffect = "ep2FireAlarmFail";
        /// <summary>
        /// Set by StartAlarm and cleared by StopAlarm; DoReset tears down the effect without
        /// touching it, so OnStartup can restart an alarm that should still be ringing.
        /// </summary>
        bool bShouldBeOn;
        /// <summary>
        /// Non-null only while the alarm is broadcasting; StartBroadcast will not build a second
        /// one, and DoResetInternal disposes it and sets it back to null.
        /// </summary>
        ReactionBroadcaster mAlarmBroadcaster;

        /// <summary>
        /// Its presence is what IsAlarmOn reports, so it must be nulled whenever the effect is
        /// stopped.
        /// </summary>
        VisualEffect mAlarmEffect;

        /// <summary>
        /// Builds the full key as the class key, a colon, then the name, so "DebugStartAlarm"
        /// becomes sLocalizationKey + ":DebugStartAlarm".
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }

        /// <summary>
        /// Returns true only when the lot holds at least one alarm; a null lot, a lot whose LotId
        /// is ulong.MaxValue, or a lot without alarms gives false. Calling it again on a ringing
        /// lot adds no second effect or broadcaster, because the per-alarm start methods check for
        /// them first.
        /// </summary>
        public static bool StartAlarms(Lot lot)
        {
            bool result = false;

            if (lot != null && lot.LotId != ulong.MaxValue)
            {
                FireStationAlarm[] alarms = lot.GetObjects<FireStationAlarm>();

                if (alarms != null && alarms.Length > 0)
                {
                    foreach (FireStationAlarm alarm in alarms)
                    {
                        alarm.StartAlarm();
                        result = true;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Stop every fire alarm on the lot.
        /// </summary>
        /// <param name="lot"></param>
        public static void StopAlarms(Lot lot)
        {
            // Uses the same lot checks as StartAlarms and clears bShouldBeOn on every alarm it
            // finds.
            if (lot != null && lot.LotId != ulong.MaxValue)
            {
                FireStationAlarm[] alarms = lot.GetObjects<FireStationAlarm>();

                if (alarms != null && alarms.Length > 0)
                {
                    foreach (FireStationAlarm alarm in alarms)
                    {
                        alarm.StopAlarm();
                    }
                }
            }
        }

        /// <summary>
        /// Exposes the shared static upgrade tuning.
        /// </summary>
        public UpgradeTuning ImprovedFireAlarmTuning
        {
            get { return kImprovedFireAlarmTuning; }
        }

        /// <summary>
        /// Adds the maintenance and upgrade components, registers the interactions and subscribes
        /// to lot changes. It then restarts the alarm if bShouldBeOn survived, and copies the
        /// maintenance level from another alarm.
        /// </summary>
        public override void OnStartup()
        {
            // FireStationAlarm supports maintenance and improvements
            AddComponent<MaintenanceComponent>(
                kMaintenanceTuning, new MaintenanceComponent.MaintenenceData((Slot)0x31229A4C, "FireAlarm", "Fix", "firealarm", null,
                    OnMaintainenceDecayAlarm, MaintainLoopCallback, "Gameplay/ObjectComponents/MaintenanceComponent:FireAlarmTNS"));
            List<Upgrade> upgrades = new List<Upgrade>();
            upgrades.Add(Upgrade.ImprovedFireAlarm);
            AddComponent<UpgradableComponent>(upgrades);

            AddInteraction(UpgradeFireAlarm.Singleton);
            AddInteraction(ActiveFireFighter.GoToJob.Singleton);
            AddInteraction(ActiveFireFighter.GoToJobWith.SingletonWithOthers);

            Sim.OnLotChangedEvent += OnSimChangedLot;

            // StartEffect and StartBroadcast do nothing while their objects already exist, so
            // stopping first forces a fresh effect and broadcaster. StopAlarm clears bShouldBeOn,
            // and StartAlarm sets it again.
            if (bShouldBeOn)
            {
                StopAlarm();
                StartAlarm();
            }

            //The maintenence level affects all alarms on the lot, so set each of the alarm's current maintenence level to be the same.
            foreach (MaintenanceComponent maintenence in MaintenanceComponent.AllMaintenceComponents)
            {
                GameObject owner = maintenence.Owner;

                if (owner == this)
                {
                    continue;
                }

                // Only the first other alarm whose level differs is copied; the loop then stops,
                // because matching one alarm is taken as matching them all.
                if (owner is FireStationAlarm && maintenence.MaintenanceLevel != MaintenenceComponent.MaintenanceLevel)
                {
                    MaintenenceComponent.MaintenanceLevel = maintenence.MaintenanceLevel;
                    break;
                }
            }
        }

        public override bool PackForMovingOverride()
        {
            return true;
        }

        /// <summary>
        /// When a firefighter with a job on the lot is in the active household, this copies the
        /// level of the first decayed alarm and returns false. If the list holds no alarm it
        /// returns true. Without such a firefighter, the level is forced to 100 and false is
        /// returned.
        /// </summary>
        bool OnMaintainenceDecayAlarm(System.Collections.Generic.List<MaintenanceComponent> decayedObjs)
        {
            if (MaintenenceComponent.DoesActiveHouseholdHaveFirefighterWithJobOnLot())
            {
                // A maintenence record will re-trigger this method if multiple FireStationAlarms on a lot decayed.
                foreach (MaintenanceComponent maintainableObj in decayedObjs)
                {
                    if (maintainableObj.Owner is FireStationAlarm)
                    {
                        // The maintenence level affects all alarms on the lot, so set each of the alarm's current maintenence level to be the same.
                        MaintenenceComponent.MaintenanceLevel = maintainableObj.MaintenanceLevel;
                        return false;
                    }
                }
                return true;
            }
            else
            {
                // The Firefighter hasn't been created yet so set the MaintenanceLevel to be 100% to allow the Firefighter to be
                // created.
                MaintenenceComponent.MaintenanceLevel = 100;
                return false;
            }
        }

        /// <summary>
        /// The function is for if current maintenence objects maintenence level changes, then set all the remaining objects to have the same maintenence level.
        /// </summary>
        /// <param name="beingRepaired"></param>
        void MaintainLoopCallback(MaintenanceComponent beingRepaired)
        {
            // Also writes the level back to beingRepaired itself, which changes nothing. Every
            // registered component whose owner is a FireStationAlarm receives the level.
            foreach (MaintenanceComponent maintenence in MaintenanceComponent.AllMaintenceComponents)
            {
                if (maintenence.Owner is FireStationAlarm)
                {
                    maintenence.MaintenanceLevel = beingRepaired.MaintenanceLevel;
                }
            }
        }

        /// <summary>
        /// Unsubscribes first so a disposed alarm no longer reacts to lot changes. It then releases
        /// the effect and broadcaster before the base dispose.
        /// </summary>
        public override void Dispose()
        {
            Sim.OnLotChangedEvent -= OnSimChangedLot;
            DoResetInternal();
            base.Dispose();

            Lot currentLot = LotManager.GetBuildBuyLot(null);
            // If the build/buy lot no longer holds any FireStationAlarm, the active firefighter
            // career is repaired for that lot's id.
            if (currentLot != null)
            {
                FireStationAlarm[] array = currentLot.GetObjects<FireStationAlarm>();
                if (array.Length == 0)
                {
                    ActiveFireFighter.RepairActiveFirefighterCareer(currentLot.LotId);
                }
            }
        }

        /// <summary>
        /// Copies CurrentUpgrade from the first other alarm on the lot that has an
        /// UpgradableComponent. An alarm placed next to upgraded ones therefore starts upgraded,
        /// and a lone alarm keeps its own state.
        /// </summary>
        public override void SetOwnerLot(Lot lot)
        {
            base.SetOwnerLot(lot);

            // Upgrades need to apply to every FireStationAlarm on a lot. New alarms, such as ones that are purchased from BuildBuy, need
            // to have the upgrade applied to them when placed on the lot.
            FireStationAlarm[] alarms = lot.GetObjects<FireStationAlarm>();
            if (alarms.Length > 0)
            {
                foreach (FireStationAlarm alarm in alarms)
                {
                    if (alarm != this)
                    {
                        UpgradableComponent upgradeComponent = alarm.UpgradableComponent;
                        if (upgradeComponent != null)
                        {
                            UpgradableComponent.CurrentUpgrade = upgradeComponent.CurrentUpgrade;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A reset clears only the effect and broadcaster; bShouldBeOn is kept.
        /// </summary>
        protected override void DoReset(ResetInformation resetInformation)
        {
            base.DoReset(resetInformation);
            DoResetInternal();
        }

        protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
        {
            base.AddDebugInteractions(debugInteractions);

            // Adds DebugStartAlarm to the debug menu only.
            debugInteractions.Add(DebugStartAlarm.Singleton);
        }



        /// <summary>
        /// Returns true when the alarm is going off.
        /// </summary>
        /// <returns></returns>
        public bool IsAlarmOn()
        {
            // Reflects the visual effect, not bShouldBeOn, so it reads false after a reset even
            // while the alarm is meant to be on. ReactToAlarm.LoopDel relies on this to end the
            // response.
            return mAlarmEffect != null;
        }

        /// <summary>
        /// Shared by StopAlarm, DoReset and Dispose. Each part is guarded by a null check, so
        /// calling it twice is harmless.
        /// </summary>
        void DoResetInternal()
        {
            StopEffects();

            if (mAlarmBroadcaster != null)
            {
                mAlarmBroadcaster.Dispose();
                mAlarmBroadcaster = null;
            }
        }

        /// <summary>
        /// Call this method when an alarm needs to go off For Instance:  A firefighting situation
        /// started or there is a simulated fire in the gameworld and we need those little alarms going off to get
        /// the firefighter to respond.
        /// </summary>
        public void StartAlarm()
        {
            // The flag is set before the objects are built so a later OnStartup knows to restore
            // them.
            bShouldBeOn = true;
            StartBroadcast();
            StartEffect();
        }

        /// <summary>
        /// Call this method to stop a fire alarm that is going off.
        /// </summary>
        public void StopAlarm()
        {
            bShouldBeOn = false;
            DoResetInternal();
        }

        /// <summary>
        /// Every alarm is subscribed, so one Sim's move runs this once per alarm. StartAlarms and
        /// StopAlarms then act on the whole lot, and repeated calls are harmless because the start
        /// and stop steps are idempotent.
        /// </summary>
        void OnSimChangedLot(Sim sim, Lot oldLot, Lot newLot)
        {
            // Don't do anything while the game is shutting down
            if (GameStates.IsGameShuttingDown) return;

            // Checks the departure branch first, so a move that reports this lot as both old and
            // new lot is treated only as leaving.
            if (oldLot == LotCurrent)
            {
                bool stillThereIsOtherFirefighters = false;
                // Turn off the alarm if the only selectable firefighter leaves the active firefighter's lot.
                List<Sim> allActors = LotCurrent.GetSims();
                // Counts the Sims still on this lot; one selectable Sim whose ActiveFireFighter
                // occupation has ActivateAlarm set is enough to keep the alarms ringing.
                foreach (Sim sim2 in allActors)
                {
                    // Only selectable Sims count as possible firefighters.
                    if (!sim2.IsSelectable) continue;

                    ActiveFireFighter firefighter = sim2.Occupation as ActiveFireFighter;

                    if (firefighter != null && firefighter.ActivateAlarm)
                    {
                        // There is still a Sim on the lot that has the Firefighter Occupation with a selectable job.
                        stillThereIsOtherFirefighters = true;
                        break;
                    }
                }
                if (!stillThereIsOtherFirefighters)
                {
                    StopAlarms(oldLot);
                }
            }
            else if (newLot == LotCurrent && sim.IsSelectable)
            {
                ActiveFireFighter firefighter = sim.Occupation as ActiveFireFighter;

                if (firefighter != null && firefighter.ActivateAlarm)
                {
                    StartAlarms(newLot);
                    firefighter.UpdateMapTag();
                }
            }
        }

        /// <summary>
        /// A null maintenance component counts as well maintained. The effect is chosen once at
        /// creation, so a later change in level does not switch effects until the alarm is stopped
        /// and started again.
        /// </summary>
        void StartEffect()
        {
            if (mAlarmEffect == null)
            {
                string alarmFx;

                //depending on the maintenence, set the alarm fx used
                if (MaintenenceComponent == null || MaintenenceComponent.MaintenanceLevel >= kPoorlyMaintainedAlarmThreshold)
                {
                    alarmFx = kFireAlarmEffect;
                }
                else
                {
                    alarmFx = kPoorlyMaintainedFireAlarmEffect;
                }

                mAlarmEffect = VisualEffect.Create(alarmFx);

                // The effect is attached to a fixed slot on the alarm before it starts.
                mAlarmEffect.ParentTo(this, (Slot)0x318A282C);
                mAlarmEffect.Start();
            }
        }

        void StopEffects()
        {
            if (mAlarmEffect != null)
            {
                // The effect is stopped before it is disposed, and the field is nulled so
                // IsAlarmOn turns false.
                mAlarmEffect.Stop();
                mAlarmEffect.Dispose();
                mAlarmEffect = null;
            }
        }

        /// <summary>
        /// Returns early instead of replacing an existing broadcaster, so only one broadcaster runs
        /// per alarm.
        /// </summary>
        void StartBroadcast()
        {
            if (mAlarmBroadcaster != null)
            {
                return;
            }

            mAlarmBroadcaster = new ReactionBroadcaster(this, kSoundBroadcastParams, FireAlarmBroadcast);
        }

        /// <summary>
        /// Sleeping Sims go to the shared disturbance callback and nothing else happens to them.
        /// Non-selectable active firefighters get ReactToAlarm queued at NonCriticalNPCBehavior
        /// priority. Selectable Sims get nothing here.
        /// </summary>
        void FireAlarmBroadcast(Sim s, ReactionBroadcaster rb)
        {
            // If the Sim is sleeping, wake them up instantly, and move on
            if (s.IsSleeping)
            {
                Sims3.Gameplay.InteractionsShared.ReactToDisturbance.NoiseBroadcastCallback(s, rb);
                return;
            }

            if (s.IsSelectable == false && s.IsActiveFirefighter)
            {
                InteractionInstance intr = FireStationAlarm.ReactToAlarm.Singleton.CreateInstance(this, s,
                    new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior), true, true);

                s.InteractionQueue.AddAfterCheckingForDuplicates(intr);
            }
        }

        /// <summary>
        /// Player upgrade that runs the Fix loop at the maintenance slot, then copies the result to
        /// every other alarm on the lot.
        /// </summary>
        sealed class UpgradeFireAlarm : Interaction<Sim, FireStationAlarm>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            public override string GetInteractionName()
            {
                return Target.Upgradable.GetInteractionQueueName(Upgrade.ImprovedFireAlarm);
            }

            public override void ConfigureInteraction()
            {
                Target.Upgradable.ConfigureStages(this, kImprovedFireAlarmTuning, Upgrade.ImprovedFireAlarm);
            }

            protected override bool Run()
            {
                bool result = false;

                // If the route to the slot fails, the interaction returns false without entering.
                // StandardEntry, BeginCommodityUpdates and their matching exits therefore stay
                // inside this branch.
                if (Actor.RouteToSlotAndCheckInUse(Target, (Slot)0x31229A4C))
                {
                    StandardEntry();
                    BeginCommodityUpdates();

                    EnterStateMachine("FireAlarm", "Enter", "x", "firealarm");
                    // The upgrade starts before the Fix loop and is stopped after the Exit
                    // animation, so progress made during DoLoop counts.
                    Target.Upgradable.StartUpgrade(Upgrade.ImprovedFireAlarm, this, kImprovedFireAlarmTuning);

                    AnimateSim("Fix");

                    result = DoLoop(ExitReason.Default);

                    AnimateSim("Exit");

                    // Only an UpgradeResult.Success counts as finished.
                    bool stopResult = Target.Upgradable.StopUpgrade(this, kImprovedFireAlarmTuning) == UpgradeResult.Success;

                    // Make sure that all alarms are still set to the same upgrade (that may not be the case if the upgrade failed.
                    FireStationAlarm[] alarms = Target.LotCurrent.GetObjects<FireStationAlarm>();
                    float percentageRemaining = Target.Upgradable.mUpgradePercentageRemaining;
                    // On success each other alarm gets ImprovedFireAlarm as its current upgrade.
                    // Otherwise the target's mUpgradePercentageRemaining value is passed to each
                    // one through SetPercentageComplete. The target itself is skipped by object
                    // id.
                    foreach (FireStationAlarm alarm in alarms)
                    {
                        if(alarm.ObjectId == Target.ObjectId)
                        {
                            continue;
                        }

                        UpgradableComponent upgradeComponent = alarm.UpgradableComponent;
                        if(upgradeComponent != null)
                        {
                            if (stopResult)
                            {
                                upgradeComponent.CurrentUpgrade = Upgrade.ImprovedFireAlarm;
                            }
                            else
                            {
                                upgradeComponent.SetPercentageComplete(Upgrade.ImprovedFireAlarm, percentageRemaining);
                            }
                        }
                    }

                    EndCommodityUpdates(result);
                    StandardExit();
                }
                return result;
            }

            sealed class Definition : InteractionDefinition<Sim, FireStationAlarm, UpgradeFireAlarm>
            {
                protected override string GetInteractionName(Sim a, FireStationAlarm target, InteractionObjectPair interaction)
                {
                    return target.Upgradable.GetInteractionName(Upgrade.ImprovedFireAlarm);
                }

                protected override bool Test(Sim a, FireStationAlarm target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // An already-improved alarm returns false with no tooltip. Low maintenance
                    // also returns false but sets a greyed-out tooltip.
                    if (target.Upgradable.ImprovedFireAlarm) return false;

                    MaintenanceComponent maintenenceComponent = target.MaintenenceComponent;
                    if (maintenenceComponent != null && maintenenceComponent.IsMaintenanceAboveMinTnsLevel() == false)
                    {
                        greyedOutTooltipCallback = delegate { return Localization.LocalizeString("Gameplay/Dreams/099a1060:GenericName"); };
                        return false;
                    }
                    return true;
                }
            }
        }

        /// <summary>
        /// NPC firefighter response: run to a random parking space on the lot, or to the alarm if
        /// there is none, then play one weighted reaction animation.
        /// </summary>
        sealed class ReactToAlarm : Interaction<Sim, FireStationAlarm>
        {
            [Tunable]
            [TunableComment("Range:  float  Description:  How long sims will loop in minutes.")]
            static float[] kLoopRange = new float[] {5.0f, 15.0f};

            [Tunable]
            [TunableComment("Range:  float  Description:  How far away sims will route before playing their animations.")]
            static float[] kRoutingRange = new float[] { 0.0f, 5.0f };

            [Tunable]
            [TunableComment("Range:  float  Description:  Weight table for choosing the 'Walkie Talkie, Look at Map, or Point' animations (in that order) while responding.")]
            static float[] kAnimationWeightTable = new float[] { 2, 2, 1 };
            /// <summary>
            /// Each name is joined with Enter, Loop or Exit to form state names in the
            /// FirefighterRespond state machine. Renaming an entry needs matching states there.
            /// </summary>
            static string[] kReactionStateNames = new string[] { "WalkieTalkie", "Map", "Point" };

            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// The loop length for this run, drawn from kLoopRange and checked by LoopDel.
            /// </summary>
            float mTotalTime;

            protected override bool Run()
            {
                bool result = true;

                GameObject targetPos = Target;

                ParkingSpace[] spaces = Target.LotCurrent.GetObjects<ParkingSpace>();

                if (spaces.Length > 0)
                {
                    targetPos = RandomUtil.GetRandomObjectFromList<ParkingSpace>(spaces);
                }

                // The run walk style is requested only for this route and released right after
                // DoRoute.
                RequestWalkStyle(Sim.WalkStyle.Run);
                Route route = Actor.CreateRoute();
                route.SetOption((Route.RouteOption)2048L, true);
                route.SetOption((Route.RouteOption)1024L, true);
                route.PlanToPointRadialRangeFromPoint(Actor.Position, targetPos.Position, kRoutingRange[0], kRoutingRange[1]);
                Actor.DoRoute(route);
                UnrequestWalkStyle(Sim.WalkStyle.Run);

                string choice = kReactionStateNames[RandomUtil.GetWeightedIndex(kAnimationWeightTable)];

                // This will cause the Sim to call for back-up.  So Let's point to the Fire Alarm just so the player can
                // check it out.
                switch (choice)
                {
                    // Point faces the alarm; the other choices face a random horizontal direction.
                    case "Point":
                        Actor.RouteTurnToFace(Target.Position);
                        break;
                    default:
                        Actor.RouteTurnToFace(Actor.Position + RandomUtil.GetRandomDirXZ());
                        break;
                }

                StandardEntry();
                EnterStateMachine("FirefighterRespond", choice + "Enter", "x");
                BeginCommodityUpdates();

                // Pointing plays no loop
                if (choice != "Point")
                {
                    AnimateSim(choice + "Loop");
                    mTotalTime = RandomUtil.GetFloat(kLoopRange[0], kLoopRange[1]);
                    result = DoLoop(ExitReason.Default, new InsideLoopFunction(LoopDel), null);
                }

                EndCommodityUpdates(result);

                AnimateSim(choice + "Exit");

                StandardExit();



                return result;
            }

            // Routine called by DoLoop
            public void LoopDel(StateMachineClient smc, LoopData loopData)
            {
                // Ends the loop early as soon as the alarm stops ringing, even before the drawn
                // time is up.
                if (loopData.mLifeTime >= mTotalTime || Target.IsAlarmOn() == false)
                {
                    Actor.AddExitReason(ExitReason.Finished);
                }
            }

            sealed class Definition : InteractionDefinition<Sim, FireStationAlarm, ReactToAlarm>
            {
                protected override bool Test(Sim a, FireStationAlarm target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Allowed only when the alarm's lot has the commercial subtype cast from 31.
                    return target.LotCurrent.CommercialLotSubType == (CommercialLotSubType)31;
                }
            }
        }

        /// <summary>
        /// Starts just this alarm, not the lot's other alarms, and always reports success.
        /// </summary>
        sealed class DebugStartAlarm : ImmediateInteraction<Sim, FireStationAlarm>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                Target.StartAlarm();

                return true;
            }

            [Autonomy.DoesntRequireTuning]
            sealed class Definition : ActorlessInteractionDefinition<Sim, FireStationAlarm, DebugStartAlarm>
            {
                protected override string GetInteractionName(Sim a, FireStationAlarm target, InteractionObjectPair interaction)
                {
                    return LocalizeString("DebugStartAlarm");
                }

                protected override bool Test(Sim a, FireStationAlarm target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }
    }
}

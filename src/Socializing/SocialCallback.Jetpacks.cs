/*
 * Holds static social callbacks that run side effects when a social starts or ends. Each takes the
 * actor, target, interaction name, topic and running interaction. The effects include
 * cause-and-effect world-state notifications and opportunities, trash piles, jetpack equipping and
 * flight, servo bot instructions, beam buffs and bug offers. Some callbacks only set
 * PostGetStateMachineCallback on a SocialInteractionA, so InitJetPackEvents, OfferBugInit or
 * OfferBugInitNoDestroy runs later, once the interaction has its state machine. InitJetPackEvents
 * then registers StartJetPackFX and StopJetPackFX as one-shot animation event handlers. Shared
 * state comes from the CauseEffectService instance and from each sim's active or inventory
 * jetpack.
 */
using System;
using Sims3.UI.Hud;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI.CAS;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Rewards;
using Sims3.Gameplay.TimeTravel;
using Sims3.Gameplay.Tutorial;
using Sims3.UI;
using Sims3.Gameplay.Objects.Gardening;
using Responder = Sims3.Gameplay.UI.Responder;

// used as the class for our reduced/aggregrated Callback methods
// which are used in many of the interaction thread files.

namespace Sims3.Gameplay.Socializing
{
    public partial class SocialCallback
    {
        /// <summary>
        /// Acts only on SocialInteractionA instances. The Dumpster world state adds the
        /// undo-dystopia opportunity to the actor at once, and Rainbow adds the undo-utopia one.
        /// Any other state, or any other interaction type, leaves the actor's opportunities
        /// untouched.
        /// </summary>
        public static void AfterFutureRepair(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            SocialInteractionA socialInteraction = i as SocialInteractionA;
            if (socialInteraction != null)
            {
                CauseEffectService cause = CauseEffectService.GetInstance();
                switch (cause.GetCurrentCauseEffectWorldState())
                {
                    case CauseEffectWorldState.Dumpster:
                        {
                            actor.OpportunityManager.AddOpportunityNow(Sims3.Gameplay.Opportunities.OpportunityNames.EP11_Undo_DystopiaFuture, true, false);
                            return;
                        }
                    case CauseEffectWorldState.Rainbow:
                        {
                            actor.OpportunityManager.AddOpportunityNow(Sims3.Gameplay.Opportunities.OpportunityNames.EP11_Undo_UtopiaFuture, true, false);
                            return;
                        }
                }
            }
        }

        /// <summary>
        /// Queues a fly-around on the actor, who is both the object and the actor of the new
        /// instance. The social target goes to the definition's constructor along with true. The
        /// instance runs at user-directed priority.
        /// </summary>
        public static void TriggerFlyAround(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            Jetpack.FlyAround.Definition newDef = new Sims3.Gameplay.Objects.Jetpack.FlyAround.Definition(true, target);
            InteractionInstance flyAround = newDef.CreateInstance(actor, actor, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);
            actor.InteractionQueue.AddAfterCheckingForDuplicates(flyAround);
        }

        /// <summary>
        /// Has no body, so a social wired to this callback gets no extra effect from it.
        /// </summary>
        public static void OnWowMoment(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
        }

        /// <summary>
        /// Picks a notification key by comparing the previous and current cause-and-effect world
        /// states. A move from Normal into Dumpster or Rainbow picks a Caused key, and a move from
        /// either back to Normal picks the matching Fixed key. For example, previous Normal and
        /// current Rainbow gives CausedRainbowTNS. Any other pair, such as Normal to Normal or
        /// Dumpster to Rainbow, leaves the key null and shows nothing.
        /// </summary>
        public static void OnCEChat(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            CauseEffectService cause = CauseEffectService.GetInstance();
            string localizedString = null;
            if ((cause.GetPreviousCauseEffectWorldState() == CauseEffectWorldState.Normal) && (cause.GetCurrentCauseEffectWorldState() != CauseEffectWorldState.Normal))
            {
                CauseEffectWorldState currentState = cause.GetCurrentCauseEffectWorldState();
                switch (currentState)
                {
                    case CauseEffectWorldState.Dumpster:
                        {
                            localizedString = "CausedDumpsterTNS";
                            break;
                        }
                    case CauseEffectWorldState.Rainbow:
                        {
                            localizedString = "CausedRainbowTNS";
                            break;
                        }
                }
            }
            else if (cause.GetPreviousCauseEffectWorldState() != CauseEffectWorldState.Normal && cause.GetCurrentCauseEffectWorldState() == CauseEffectWorldState.Normal)
            {
                // Switches on the previous state, because the current one is Normal here and would
                // match neither case.
                CauseEffectWorldState currentState = cause.GetPreviousCauseEffectWorldState();
                switch (currentState)
                {
                    case CauseEffectWorldState.Dumpster:
                        {
                            localizedString = "FixedDumpsterTNS";
                            break;
                        }
                    case CauseEffectWorldState.Rainbow:
                        {
                            localizedString = "FixedRainbowTNS";
                            break;
                        }
                }
            }
            if (localizedString != null)
            {
                // The chosen key is appended to the notifications table path to form the full
                // localization key.
                string notification = Localization.LocalizeString("Gameplay/Excel/Notifications/Notifications:" + localizedString, new object[0]);
                // The message is tied to the actor's object id and is shown only if the actor is
                // selectable.
                actor.ShowTNSIfSelectable(notification, StyledNotification.NotificationStyle.kGameMessageNegative, ObjectGuid.InvalidObjectGuid, actor.ObjectId);
            }
            // Runs whether or not a notification was shown, so this chat always puts the target
            // into its leaving state.
            ServiceSituation.SetToLeavingState(target);
        }

        public static void LearnMoreAboutAlmanacCallback(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // A roll of 0, 1 or 2 picks one almanac topic. Any other value keeps the
            // CauseAndEffect default set before the switch.
            int learnMoreRoll = RandomUtil.GetInt(3);
            string notification = "CauseAndEffect";
            switch (learnMoreRoll)
            {
                case 0:
                    {
                        notification = "CauseAndEffect";
                        break;
                    }
                case 1:
                    {
                        notification = "Descendants";
                        break;
                    }
                case 2:
                    {
                        notification = "TimeStatues";
                        break;
                    }
            }
            string notificationMsg = Localization.LocalizeString("Gameplay/Services/TimeTraveler/LearnMoreAboutAlmanac:" + notification, new object[0]);
            // Unlike OnCEChat, this notification is tied to the target's object id.
            actor.ShowTNSIfSelectable(notificationMsg, StyledNotification.NotificationStyle.kGameMessageNegative, ObjectGuid.InvalidObjectGuid, target.ObjectId);
        }

        /// <summary>
        /// Builds the key from whether the current world is the future world and from the current
        /// cause-and-effect state. In the future world every key has a Future prefix, so Rainbow
        /// gives FutureRainbow and an unmatched state gives FutureNormal. Elsewhere Rainbow gives
        /// Rainbow, Dumpster gives Dumpster, and any other state keeps Normal.
        /// </summary>
        public static void TellMeAboutOutcomeFutureCallback(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            string notification = "Normal";
            CauseEffectService cause = CauseEffectService.GetInstance();
            if (GameUtils.IsFutureWorld())
            {
                // Overrides the outer Normal default, so a future world in an unmatched state
                // still gets the future-specific message.
                notification = "FutureNormal";
                CauseEffectWorldState currentState = cause.GetCurrentCauseEffectWorldState();
                switch (currentState)
                {
                    case CauseEffectWorldState.Dumpster:
                        {
                            notification = "FutureDumpster";
                            break;
                        }
                    case CauseEffectWorldState.Rainbow:
                        {
                            notification = "FutureRainbow";
                            break;
                        }
                }
            }
            else
            {
                switch (cause.GetCurrentCauseEffectWorldState())
                {
                    case CauseEffectWorldState.Dumpster:
                        {
                            notification = "Dumpster";
                            break;
                        }
                    case CauseEffectWorldState.Rainbow:
                        {
                            notification = "Rainbow";
                            break;
                        }
                }
            }
            string notificationMsg = Localization.LocalizeString("Gameplay/Services/TimeTraveler/TellMeAboutFutureOutcome:" + notification, new object[0]);
            actor.ShowTNSIfSelectable(notificationMsg, StyledNotification.NotificationStyle.kGameMessageNegative, ObjectGuid.InvalidObjectGuid, target.ObjectId);
        }

        public static void ExplainFuctionSuccess(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // Passes true to Relationship.Get. If the result is still null, nothing is learned.
            Relationship rel = Relationship.Get(actor, target, true);
            if (rel != null)
            {
                // The actor's information about the target learns every trait chip listed in the
                // target's description.
                rel.InformationAbout(actor).LearnAllTraitChips(target.SimDescription, actor.SimDescription);
            }
        }

        /// <summary>
        /// Drops a small trash pile near each sim, then raises the trash-talk event. The target
        /// gets the AlreadyLittered buff only while the actor holds the dystopia-future trigger
        /// opportunity.
        /// </summary>
        public static void OnTrashTalkEnvironmentFunny(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            PlaceTrashpile(actor);
            PlaceTrashpile(target);
            EventTracker.SendEvent(EventTypeId.kTrashTalkedEnvironment, actor, target);
            if (actor.OpportunityManager.HasOpportunity(Opportunities.OpportunityNames.EP11_Trigger_DystopiaFuture4))
            {
                target.BuffManager.AddElement(BuffNames.AlreadyLittered, Origin.FromTrashTalk);
            }
        }

        /// <summary>
        /// The insulting variant litters only near the actor and sends no event.
        /// </summary>
        public static void OnTrashTalkEnvironmentInsulting(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            PlaceTrashpile(actor);
        }

        /// <summary>
        /// Creates the pile outside the world so it can be sized and positioned before it appears.
        /// If creation returns null, nothing happens.
        /// </summary>
        public static void PlaceTrashpile(Sim simThrowingTrash)
        {
            IGameObject obj = GlobalFunctions.CreateObjectOutOfWorld("TrashpileIndoor");
            if (obj != null)
            {
                obj.SetGeometryState("Small");
                World.FindGoodLocationParams fglParams = new World.FindGoodLocationParams(simThrowingTrash.Position);
                // Only a successful search for a good location near the thrower puts the pile into
                // the world.
                if (GlobalFunctions.PlaceAtGoodLocation(obj, fglParams, true))
                {
                    obj.AddToWorld();
                    obj.SetOpacity(1f, 2f);
                }
                else
                {
                    // A pile that could not be placed is disposed, so no unplaced object is left
                    // behind.
                    obj.Dispose();
                    obj = null;
                }
            }
        }

        /// <summary>
        /// Looks for a jetpack only when the actor is not already in the wearing-jetpack posture,
        /// trying the active one first and then the inventory. If one is found, it is marked in
        /// use, the JetPack topic is added, and a Jetpack state machine is acquired and passed to
        /// the new posture before Hold is requested. If the actor already wears one, the method
        /// skips straight to setting the callback.
        /// </summary>
        public static void EquipJetPack(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            Sims3.Gameplay.Objects.Jetpack jetpack = actor.GetActiveJetpack();
            if (!(actor.Posture is Jetpack.WearingJetpackPosture))
            {
                if (jetpack == null)
                {
                    jetpack = actor.Inventory.Find<Jetpack>();
                }

                if (jetpack == null)
                {
                    // This return also skips the callback setup below. A sim with no jetpack
                    // therefore gets no jetpack animation events from this interaction.
                    return;
                }
                else
                {
                    jetpack.UsingJetpack = true;
                }

                ActiveTopic.AddToSim(actor, "JetPack");
                StateMachineClient stateMachineClient = StateMachineClient.Acquire(actor, "Jetpack");
                actor.Posture = new Jetpack.WearingJetpackPosture(actor, jetpack, stateMachineClient);
                stateMachineClient.RequestState("x", "Hold");
            }

            SocialInteractionA socInter = i as SocialInteractionA;
            if (socInter != null)
            {
                // Setting the callback, rather than calling InitJetPackEvents now, delays that
                // work until the interaction has its state machine. InitJetPackEvents reads that
                // state machine.
                socInter.PostGetStateMachineCallback = new SocialInteractionA.SocialInteractionSetupCallback(InitJetPackEvents);
            }
        }

        /// <summary>
        /// Binds the actor's active jetpack to the state machine as the Jetpack actor. For
        /// FlyAroundWith it also binds the target's jetpack as jetpackY and sets both sims' future
        /// skill levels as the X and Y parameters. It then registers one-shot handlers: event 101
        /// hides the actor, 102 shows it, 201 starts jetpack effects and 202 stops them.
        /// </summary>
        public static void InitJetPackEvents(SocialInteractionA ii)
        {
            ii.mCurrentStateMachine.SetActor("Jetpack", ii.Actor.GetActiveJetpack());
            if (ii.InteractionDefinition == Jetpack.FlyAroundWith.Singleton)
            {
                ii.mCurrentStateMachine.SetActor("jetpackY", ii.Target.GetActiveJetpack());
                ii.mCurrentStateMachine.SetParameter("X:skillLevel", Jetpack.FlyAround.FutureSkillLevel(ii.Actor));
                ii.mCurrentStateMachine.SetParameter("Y:skillLevel", Jetpack.FlyAround.FutureSkillLevel(ii.Target));
            }

            ii.AddOneShotScriptEventHandler(101u, new SacsEventHandler(ii.Actor.HideSim));
            ii.AddOneShotScriptEventHandler(102u, new SacsEventHandler(ii.Actor.ShowSim));
            ii.AddOneShotScriptEventHandler(201u, new SacsEventHandler(StartJetPackFX));
            ii.AddOneShotScriptEventHandler(202u, new SacsEventHandler(StopJetPackFX));
        }

        /// <summary>
        /// Reads the sims from the state machine's x and y actors. Effects start on the x sim's
        /// active jetpack. When the x sim's current interaction is FlyAroundWith, they also start
        /// on the y sim's jetpack. Any sim without an active jetpack is skipped.
        /// </summary>
        public static void StartJetPackFX(StateMachineClient sender, IEvent evt)
        {
            Sim actor = sender.GetActor("x") as Sim;
            if (actor != null)
            {
                Jetpack jetpack = actor.GetActiveJetpack();
                if (jetpack != null)
                {
                    jetpack.StartFX();
                }
            }
            if (actor.CurrentInteraction.InteractionDefinition == Jetpack.FlyAroundWith.Singleton)
            {
                Sim otherSim = sender.GetActor("y") as Sim;
                if (otherSim != null)
                {
                    Jetpack jetpack = otherSim.GetActiveJetpack();
                    if (jetpack != null)
                    {
                        jetpack.StartFX();
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors StartJetPackFX, calling StopFX on the same one or two jetpacks chosen by the
        /// same rule.
        /// </summary>
        public static void StopJetPackFX(StateMachineClient sender, IEvent evt)
        {
            Sim actor = sender.GetActor("x") as Sim;
            if (actor != null)
            {
                Jetpack jetpack = actor.GetActiveJetpack();
                if (jetpack != null)
                {
                    jetpack.StopFX();
                }
            }
            if (actor.CurrentInteraction.InteractionDefinition == Jetpack.FlyAroundWith.Singleton)
            {
                Sim otherSim = sender.GetActor("y") as Sim;
                if (otherSim != null)
                {
                    Jetpack jetpack = otherSim.GetActiveJetpack();
                    if (jetpack != null)
                    {
                        jetpack.StopFX();
                    }
                }
            }
        }

        public static void BeginUseJetPack(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            Sims3.Gameplay.Objects.Jetpack jetpack = actor.GetActiveJetpack();
            if (jetpack == null)
            {
                jetpack = actor.Inventory.Find<Jetpack>();
            }
            // Equips the actor first.
            EquipJetPack(actor, target, interaction, topic, i);

            jetpack = target.GetActiveJetpack();
            if (jetpack == null)
            {
                jetpack = target.Inventory.Find<Jetpack>();
            }
            // Then equips the target, with the roles swapped. Each EquipJetPack call sets
            // InitJetPackEvents on this same interaction.
            EquipJetPack(target, actor, interaction, topic, i);

            Jetpack.WearingJetpackPosture wearingJetpackPosture = actor.Posture as Jetpack.WearingJetpackPosture;
            if (wearingJetpackPosture != null)
            {
                // The amazed-reaction broadcast is set up only on the actor's jetpack, and only if
                // the actor ended up in the wearing posture.
                FutureSkill.SetupReactToFutureTech(wearingJetpackPosture.MyJetpack, Jetpack.kAmazedBroadcastParams);
            }

            // Only FlyAroundWith starts skill gain, and only the target gains.
            if (i is Jetpack.FlyAroundWith)
            {
                InteractionTuning interactionTuning = i.InteractionObjectPair.Tuning;
                float skillPointsPerHour = 0f;
                if (interactionTuning != null)
                {
                    foreach (CommodityChange commodityChange in interactionTuning.mTradeoff.mOutputs)
                    {
                        if (commodityChange.Commodity == CommodityKind.SkillFuture)
                        {
                            // The tuning output value is divided by 60 to get the rate passed to
                            // StartSkillGain. For example, an output of 30 gives 0.5. With no
                            // tuning or no SkillFuture output, the target still starts gaining, at
                            // 0.
                            skillPointsPerHour = (commodityChange.Value / 60f);
                            break;
                        }
                    }
                }
                target.SkillManager.StartSkillGain(SkillNames.Future, skillPointsPerHour);
            }
        }

        public static void BeginSlowDance(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // Only the actor is equipped here. The reaction broadcast then uses whatever
            // GetActiveJetpack returns afterwards.
            EquipJetPack(actor, target, interaction, topic, i);
            FutureSkill.SetupReactToFutureTech(actor.GetActiveJetpack(), Jetpack.kAmazedBroadcastParams);
        }

        /// <summary>
        /// Stops the watchers of the actor's jetpack. A watcher gets a Finished exit reason only if
        /// it is an interaction and is still its own sim's current interaction. Watchers that have
        /// moved on are left alone, and nothing happens if the actor has no active jetpack.
        /// </summary>
        public static void AfterSlowDance(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            Jetpack jetpack = actor.GetActiveJetpack();
            if (jetpack == null) return;
            foreach (IGenericWatchInteraction watcher in jetpack.mWatchers)
            {
                InteractionInstance ii = watcher as InteractionInstance;
                if (ii != null)
                {
                    if (ii.InstanceActor.CurrentInteraction == ii)
                    {
                        ii.InstanceActor.AddExitReason(ExitReason.Finished);   // force target to stop
                    }
                }
            }
        }

        public static void AfterFlyingWith(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // AddElement is used to get each sim's FutureSkill. Its skill level indexes
            // kNauseousChance for the nausea roll, so level 3 reads kNauseousChance[3].
            FutureSkill actorSkill = actor.SkillManager.AddElement(SkillNames.Future) as FutureSkill;
            // Only the actor's JetPackTravel count goes up, even though both sims flew.
            actorSkill.JetPackTravel += 1;
            if (RandomUtil.RandomChance(Jetpack.FlyAround.kNauseousChance[actorSkill.SkillLevel]))
            {
                actor.BuffManager.AddElement(BuffNames.Nauseous, Origin.FromJetpack);
            }

            FutureSkill targetSkill = target.SkillManager.AddElement(SkillNames.Future) as FutureSkill;
            if (RandomUtil.RandomChance(Jetpack.FlyAround.kNauseousChance[targetSkill.SkillLevel]))
            {
                target.BuffManager.AddElement(BuffNames.Nauseous, Origin.FromJetpack);
            }

            // Both sims then get the per-ride future skill points.
            if (actor.SkillManager != null)
            {
                actor.SkillManager.AddSkillPoints(SkillNames.Future, Jetpack.kFutureSkillGainPerRide);
            }
            if (target.SkillManager != null)
            {
                target.SkillManager.AddSkillPoints(SkillNames.Future, Jetpack.kFutureSkillGainPerRide);
            }

            // Fun decay is set to true for both sims before the ride's Fun gain is added to each.
            actor.Motives.SetDecay(CommodityKind.Fun, true);
            target.Motives.SetDecay(CommodityKind.Fun, true);
            actor.Motives.ChangeValue(CommodityKind.Fun, Jetpack.kFunGainPerRide);
            target.Motives.ChangeValue(CommodityKind.Fun, Jetpack.kFunGainPerRide);
        }

        /// <summary>
        /// Handles Fun the same way as AfterFlyingWith but with the woohoo amount. It then hands
        /// both sims and the actor's active jetpack to RunPostWoohoo.
        /// </summary>
        public static void AfterJetPackWoohoo(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            actor.Motives.SetDecay(CommodityKind.Fun, true);
            target.Motives.SetDecay(CommodityKind.Fun, true);
            actor.Motives.ChangeValue(CommodityKind.Fun, Jetpack.kFunGainJetPackWoohoo);
            target.Motives.ChangeValue(CommodityKind.Fun, Jetpack.kFunGainJetPackWoohoo);
            RunPostWoohoo(actor, target, actor.GetActiveJetpack());
        }

        /// <summary>
        /// Chooses the menu text for using the beam. An actor with the EvilChip trait sees the
        /// sadness-beam wording, and any other actor sees the happiness-beam wording, localized by
        /// the actor's gender.
        /// </summary>
        public static string UseHappinessBeamTextFunction(string key, Sim actor, Sim target, SimDescription parameter)
        {
            if (actor.TraitManager.HasElement(TraitNames.EvilChip))
            {
                return Localization.LocalizeString(actor.IsFemale, "Gameplay/Excel/Socializing/Action:UseSadnessBeam", new object[0]);
            }
            else
            {
                return Localization.LocalizeString(actor.IsFemale, "Gameplay/Excel/Socializing/Action:UseHappinessBeam", new object[0]);
            }
        }
		
        /// <summary>
        /// Uses the same check with the receiving wording. The actor's trait decides the text, not
        /// the target's.
        /// </summary>
        public static string BeHappinessBeamedTextFunction(string key, Sim actor, Sim target, SimDescription parameter)
        {
            if (actor.TraitManager.HasElement (TraitNames.EvilChip)) {
                return Localization.LocalizeString (actor.IsFemale, "Gameplay/Excel/Socializing/Action:GetSadnessBeam", new object[0]);
            } else {
                return Localization.LocalizeString (actor.IsFemale, "Gameplay/Excel/Socializing/Action:GetHappinessBeam", new object[0]);
            }
        }

        /// <summary>
        /// The happiness and sadness outcomes differ only in the buff put on the target and the
        /// event sent.
        /// </summary>
        public static void OnUsedHappinessBeam(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            target.BuffManager.AddElement(BuffNames.ArtificiallyOverjoyed, Origin.FromSocialization);
            EventTracker.SendEvent(EventTypeId.kUsedHappinessBeam, actor, target);
        }

        public static void OnUsedSadnessBeam(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            target.BuffManager.AddElement(BuffNames.SyntheticSadness, Origin.FromSocialization);
            EventTracker.SendEvent(EventTypeId.kUsedSadnessBeam, actor, target);
        }

        public static void InstructToEntertainSuccess(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // The target runs the robot dance aimed at the actor, at user-directed priority.
            InteractionInstance robotDance = Sim.RobotDance.Singleton.CreateInstance(actor, target, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);
            target.InteractionQueue.AddAfterCheckingForDuplicates(robotDance);
        }

        public static void InstructServoBotToGarden(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // If no plant needs tending for the target, nothing is queued.
            Plant plantToTend = Plant.GetAPlantThatNeedsTending (target);
            if (plantToTend != null) 
            {
                InteractionInstance tendGarden = Plant.TendGarden<Plant>.Singleton.CreateInstance(plantToTend, target, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);
                target.InteractionQueue.AddAfterCheckingForDuplicates(tendGarden);
            }
        }

        public static void InstructServoBotToRepair(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // Needs both a home lot for the target and a broken object on that lot.
            if (target.LotHome != null)
            {
                GameObject brokenObj = target.LotHome.FindBrokenObject();
                if (brokenObj != null)
                {
                    RepairableComponent.ServoBotRepair servoRepair = RepairableComponent.ServoBotRepair.Singleton.CreateInstance(brokenObj, target, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true) as RepairableComponent.ServoBotRepair;
                    // Marks the repair as coming from this social before it is queued on the
                    // target.
                    servoRepair.mFromSocial = true;
                    target.InteractionQueue.AddAfterCheckingForDuplicates(servoRepair);
                }
            }
        }

        public static void InstructToExplainFuctionSuccess(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            EventTracker.SendEvent(EventTypeId.kInstructedExplainFunction, actor, target);
            // Swapping the roles in ForceSocial makes the instructed target start the named social
            // back toward the actor, at High priority.
            Sim.ForceSocial(target, actor, "Instructed To Explain Function", InteractionPriorityLevel.High, true);
        }

        public static void InstructServoBotToUseHappyBeam(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // Like the other instruction callbacks below, this one selects the target's follow-up
            // social by its name string.
            Sim.ForceSocial(target, actor, "Instructed to Use Happiness Beam", InteractionPriorityLevel.High, true);
        }

        public static void InstructServoBotToGiveBodyMassage(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            Sim.ForceSocial(target, actor, "Instructed to Give Body Massage", InteractionPriorityLevel.High, true);
        }

        public static void InstructServoBotToGiveShoulderMassage(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            Sim.ForceSocial(target, actor, "Servo Shoulder Massage", InteractionPriorityLevel.High, true);
        }

        public static void ProjectHoloSimSucess(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // Queues the instructed hologram projection on the target, aimed at the actor.
            InteractionInstance robotDance = Sim.ProjectHologram.InstructedSingleton.CreateInstance(actor, target, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);
            target.InteractionQueue.AddAfterCheckingForDuplicates(robotDance);
        }

        public static void PreGiveAlmanacCallback(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // Shown to the target, with both sims passed to the gender-localized string, and tied
            // to the actor's object id.
            target.ShowTNSIfSelectable(Localization.LocalizeGenderString("Gameplay/Situations/TimeTravelerSituation:HereIsTimeAlmanac", new object[]{actor, target}), StyledNotification.NotificationStyle.kSystemMessage, actor.ObjectId);
        }

        public static void GiveAlmanacCallback(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // The almanac button and HUD refresh happen only when the service instance exists. The
            // tutorial lesson below is triggered for the target either way.
            CauseEffectService cause = CauseEffectService.GetInstance();
            if (cause != null)
            {
                cause.EnableTimeAlmanacButton();
                HudModel model = Responder.Instance.HudModel as HudModel;
                model.RequestUiTimeAlmanacUpdate();
            }

            Tutorialette.TriggerLesson(Lessons.TimeAlmanac, target);
            // The opportunity goes to the currently active sim, who may be neither participant. It
            // is skipped if there is no active sim or that sim has no opportunity manager.
            if (Sim.ActiveActor != null && Sim.ActiveActor.OpportunityManager != null)
            {
                Sim.ActiveActor.OpportunityManager.AddOpportunityNow(Opportunities.OpportunityNames.EP11_HelpingTheTimeTraveler01, true, false);
            }
        }

        /// <summary>
        /// Delays bug creation until the interaction has its state machine. This variant and
        /// BeforeOfferBugNoDestroy differ only in the flag later passed to CreateBug: true here,
        /// false there.
        /// </summary>
        public static void BeforeOfferBug(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            SocialInteractionA socInter = i as SocialInteractionA;
            if (socInter != null)
            {
                socInter.PostGetStateMachineCallback = new SocialInteractionA.SocialInteractionSetupCallback(OfferBugInit);
            }
        }

        public static void BeforeOfferBugNoDestroy(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            SocialInteractionA socInter = i as SocialInteractionA;
            if (socInter != null)
            {
                socInter.PostGetStateMachineCallback = new SocialInteractionA.SocialInteractionSetupCallback(OfferBugInitNoDestroy);
            }
        }

        /// <summary>
        /// Ignores any interaction that is not an OfferBug.
        /// </summary>
        public static void OfferBugInit(SocialInteractionA ii)
        {
            Sim.OfferBug bugSIA = ii as Sim.OfferBug;
            if (bugSIA == null) return;
            bugSIA.CreateBug(true);
        }

        public static void OfferBugInitNoDestroy(SocialInteractionA ii)
        {
            Sim.OfferBug bugSIA = ii as Sim.OfferBug;
            if (bugSIA == null) return;
            bugSIA.CreateBug(false);
        }
    }
}

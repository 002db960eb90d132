/*
 * Handles the outdoor trash can's player and autonomous actions: knocking it over, setting it
 * upright again, rummaging through it for items, and a fairy booby trap. For a rummage, Rummage
 * routes the sim to the can, records the can's rummaging sim and opens a reaction broadcaster. The
 * broadcaster's callback queues RummageReaction on nearby sims, while a loop hands out items
 * through GiveObject at a fixed minute interval. Each item's value tier comes from the lot
 * household's net worth, read once when the rummage starts. The interactions share state through
 * IsTippedOver, HasBeenRummagedByPlayer and the rummaging sim, and a daily alarm clears the
 * player-rummage flag. For the trap, PreSetTrap enters the fairy animation state and PostSetTrap
 * leaves it, so SetTrap or FailSettingTrap runs between them.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Objects.HobbiesSkills.Inventing;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.PetSystems;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Objects.Miscellaneous
{
    /// <summary>
    /// Supports only fairy traps: CanSetTrap always refuses, and CanSetFairyTrap decides whether a
    /// fairy may trap this can.
    /// </summary>
    public class TrashcanOutside : Trashcan, IResidentialTrashCan, IAcceptsGarbage, IOutdoorAcceptsGarbage, IBoobyTrap, IScriptLogic, IFairyBoobyTrap, ICannotBeEyedropperPicked, ICannotBeDestroyedByMeteor
    {
        #region Nested Types

        /// <summary>
        /// Object names GiveObject draws from for cheap, medium and high tiers; the tier index it
        /// picks (0, 1, 2) also indexes kRummageNumScrapsPerHouseholdCateogory.
        /// </summary>
        private static readonly string[] ListCheap = new string[] {"TrashPileIndoor", "TrashpileOutdoor", "Newspaper"};
        private static readonly string[] ListMedium = new string[] { "RubberDucky", "BubbleBath", "CandleSingle", "TeddyBear" };
        private static readonly string[] ListHigh = new string[] { "Laptop", "VRGoggles" };

        /// <summary>
        /// A sim tips the upright can over; once IsTippedOver is set, this test fails and PickUp
        /// becomes available.
        /// </summary>
        public sealed class KnockOver : Interaction<Sim, TrashcanOutside>
        {
            private sealed class Definition : InteractionDefinition<Sim, TrashcanOutside, KnockOver>
            {
                /// <summary>
                /// Checks run in order and the first match decides. For example, a Neat werewolf
                /// can knock the can over only when the player directs it, and a mean-spirited sim
                /// on any lot but its own always can.
                /// </summary>
                protected override bool Test(Sim a, TrashcanOutside target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.IsTippedOver)
                    {
                        return false;
                    }
                    // Mail carriers may always knock the can over, whatever their traits.
                    if ((a.Service != null) && (a.Service.ServiceType == ServiceType.MailCarrier))
                    {
                        return true;
                    }
                    if (a.TraitManager.HasElement(TraitNames.LycanthropyWerewolf))
                    {
                        if (a.TraitManager.HasElement(TraitNames.Neat))
                        {
                            if (isAutonomous)
                            {
                                return false;
                            }
                        }
                        return true;
                    }
                    if (a.GetSituationOfType<TrickOrTreatSituation>() != null)
                    {
                        return true;
                    }
                    if (a.TraitManager.HasElement(TraitNames.Insane))
                    {
                        return true;
                    }
                    if ((target.LotCurrent != a.LotHome) && (a.TraitManager.HasElement(TraitNames.MeanSpirited) || a.TraitManager.HasElement(TraitNames.Evil) || a.TraitManager.HasElement(TraitNames.Inappropriate)))
                    {
                        return true;
                    }
                    // Last check: the actor qualifies if any other member of the household owning
                    // the can's lot has the actor as a nemesis.
                    if ((target.LotCurrent != null) && (target.LotCurrent.Household != null))
                    {
                        foreach (Sim sim in target.LotCurrent.Household.AllActors)
                        {
                            if (sim != a)
                            {
                                Relationship relationship = Relationship.Get(sim, a, false);
                                if ((relationship != null) && (relationship.LTR.CurrentLTR == LongTermRelationshipTypes.Nemesis))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                    return false;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                // Route first; if another sim started using the can during routing, give up before
                // entering.
                if (!Actor.RouteToSlot(Target, Slot.RoutingSlot_4) || Target.InUse)
                {
                    return false;
                }
                StandardEntry();
                BeginCommodityUpdates();
                StateMachineClient smc = Target.GetStateMachine(Actor, false);
                // Animation event 103 takes the lid off as the can falls.
                smc.AddOneShotScriptEventHandler(103, Target.EventCallbackRemoveLid);
                smc.RequestState("x", "KnockOver");
                List<Sim> reactionBroadcastTargetList = new List<Sim> {
                    Actor
                };
                // Nearby sims react with shock within a radius of 10 around the can; the list
                // passed is built from the actor alone.
                ReactionInteraction.OneShotReaction(Target, 10f, ReactionTypes.Shocked, ReactionSpeed.AfterInteraction, true, reactionBroadcastTargetList);
                // Set before the exit state, so other tests see the tipped can straight away.
                Target.IsTippedOver = true;
                smc.RequestState("x", "Exit");
                EndCommodityUpdates(true);
                StandardExit();
                return true;
            }
        }

        /// <summary>
        /// Pet version: the animal tips the can, spills a medium trash pile beside it and then goes
        /// on to dig or rummage through that pile.
        /// </summary>
        private sealed class KnockOverPet : Interaction<Sim, TrashcanOutside>
        {
            private Jig mRaccoonJig;

            public static readonly InteractionDefinition Singleton = new Definition();
            private sealed class Definition : InteractionDefinition<Sim, TrashcanOutside, KnockOverPet>
            {
                /// <summary>
                /// Raccoons are kept away once a jig placement check has failed on this can,
                /// because Run then sets CanBeKnockedOverByRaccoon to false for good.
                /// </summary>
                protected override bool Test(Sim a, TrashcanOutside target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.IsTippedOver)
                    {
                        return false;
                    }
                    if (a.IsRaccoon && !target.CanBeKnockedOverByRaccoon)
                    {
                        return false;
                    }
                    return true;
                }
            }

            protected override bool Run()
            {
                // Full-size dogs route to their own slot; other pets use slot 4.
                if (!Actor.RouteToSlotAndCheckInUse(Target, Actor.IsFullSizeDog ? (Slot)0xA678E707 : Slot.RoutingSlot_4))
                {
                    return false;
                }
                StandardEntry();
                // Test ran before routing, so the can may have been tipped by someone else on the
                // way; check again.
                if (Target.IsTippedOver)
                {
                    return false;
                }

                if (Actor.IsRaccoon)
                {
                    // The jig exists only to test whether the raccoon's animation fits where it
                    // stands; Cleanup destroys it.
                    mRaccoonJig = GlobalFunctions.CreateObjectOutOfWorld("racoon_trashcan_jig", ProductVersion.EP5) as Jig;
                    if(mRaccoonJig == null)
                    {
                        return false;
                    }

                    ObjectGuid[] ignoreGuids = new ObjectGuid[2] { Target.ObjectId, Actor.ObjectId };

                    const TestObjectPlacementBooleans placementFlags = TestObjectPlacementBooleans.IgnoreAllObjects | 
                                                                       TestObjectPlacementBooleans.MustBeWithinFootprint |
                                                                       TestObjectPlacementBooleans.SnapToGroundAlways;

                    // Placement ignores the can and the raccoon and must fit within the footprint.
                    // On failure this can is closed to raccoons and the actor shows a route-fail
                    // balloon.
                    if (!World.TestObjectPlacement(mRaccoonJig.ObjectId, placementFlags, ignoreGuids, Actor.Position, Actor.ForwardVector))
                    {
                        Target.CanBeKnockedOverByRaccoon = false;
                        Actor.PlayRouteFailThoughtBalloon(Target.GetThumbnailKey());
                        return false;
                    }
                }

                BeginCommodityUpdates();
                StateMachineClient smc = Trashcan.GetStateMachine(Actor, Target, "trashcanpet", "trash", false);
                smc.AddOneShotScriptEventHandler(103, Target.EventCallbackRemoveLid);
                smc.RequestState("x", "knockover");
                List<Sim> reactionBroadcastTargetList = new List<Sim> {
                    Actor
                };
                ReactionInteraction.OneShotReaction(Target, 10f, ReactionTypes.Shocked, ReactionSpeed.AfterInteraction, true, reactionBroadcastTargetList);
                Target.IsTippedOver = true;
                Vector3 postion, forward;
                // The search for a free spot for the spilled pile starts at the can's position.
                World.FindGoodLocationParams fglParams = new World.FindGoodLocationParams(Target.Position);
                // The pile starts with the medium amount of trash, and its visual is refreshed
                // before it is placed.
                TrashPile trashPile = GlobalFunctions.CreateObjectOutOfWorld("TrashPileIndoor") as TrashPile; 
                trashPile.TrashUnits = TrashPile.kTrashUnitsMedium;
                trashPile.UpdateVisualState();
                smc.RequestState("x", "exit");
                // result becomes false when no spot can be found for the pile, which is then
                // destroyed. Otherwise the pile is placed, and dogs and cats continue with
                // PetDigThrough and raccoons with RaccoonRummage, pushed as continuations so they
                // run straight after this.
                bool result = true;

                if (trashPile == null)
                {
                    result = false;
                }
                else if (GlobalFunctions.FindGoodLocation(trashPile, fglParams, out postion, out forward))
                {
                    trashPile.SetPosition(postion);
                    trashPile.SetForward(forward);
                    trashPile.AddToWorld();
                    if (Actor.IsADogSpecies || Actor.IsCat)
                    {
                        InteractionInstance interaction = TrashPile.PetDigThrough.Singleton.CreateInstance(trashPile, Actor, Actor.InheritedPriority(), Autonomous, CancellableByPlayer);
                        Actor.InteractionQueue.PushAsContinuation(interaction, false);
                    }
                    else if (Actor.IsRaccoon)
                    {
                        InteractionInstance interaction = TrashPile.RaccoonRummage.Singleton.CreateInstance(trashPile, Actor, Actor.InheritedPriority(), Autonomous, CancellableByPlayer);
                        Actor.InteractionQueue.PushAsContinuation(interaction, false);
                    }
                }
                else
                {
                    trashPile.Destroy();
                    result = false;
                }

                EndCommodityUpdates(result);
                StandardExit();
                return result;
            }

            /// <summary>
            /// Destroys the jig whether Run finished or left early.
            /// </summary>
            public override void Cleanup()
            {
                if(mRaccoonJig != null)
                {
                    mRaccoonJig.Destroy();
                }

                base.Cleanup();
            }
        }

        /// <summary>
        /// Sets a tipped-over can upright again; Test requires IsTippedOver and that the sim is
        /// able to service the can.
        /// </summary>
        private sealed class PickUp : Interaction<Sim, TrashcanOutside>
        {
            public static readonly InteractionDefinition Singleton = new Definition();
            private sealed class Definition : InteractionDefinition<Sim, TrashcanOutside, PickUp>
            {
                protected override bool Test(Sim a, TrashcanOutside target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if(!target.IsServiceableBySim(a))
                    {
                        return false;
                    }
                    return target.IsTippedOver;
                }
            }

            protected override bool Run()
            {
                if (!Actor.RouteToSlot(Target, Slot.RoutingSlot_4) || Target.InUse)
                {
                    return false;
                }
                StandardEntry();
                BeginCommodityUpdates();
                StateMachineClient smc = Target.GetStateMachine(Actor, false);
                Target.PickUpCan(Actor, smc);
                smc.RequestState("x", "Exit");
                EndCommodityUpdates(true);
                StandardExit();
                return true;
            }
        }

        /// <summary>
        /// Queued on bystanders by the rummage broadcaster. The target is the can, and the sim
        /// being reacted to is the can's current rummaging sim.
        /// </summary>
        private sealed class RummageReaction : Interaction<Sim, IOutdoorAcceptsGarbage>
        {
            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, IOutdoorAcceptsGarbage, RummageReaction>
            {
                protected override string GetInteractionName(Sim a, IOutdoorAcceptsGarbage target, InteractionObjectPair interaction)
                {
                    return Localization.LocalizeString(a.IsFemale, "Gameplay/Objects/Miscellaneous/TrashcanOutside/RummageReaction:InteractionName", new object[0]);
                }

                protected override bool Test(Sim a, IOutdoorAcceptsGarbage target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // The rummager never reacts to itself.
                    if (a == target.GetRummagingSim())
                    {
                        return false;
                    }
                    return true;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                Sim actr = Target.GetRummagingSim();
                // Every reaction reports the rummager as having committed a disgraceful action.
                DisgracefulActionEvent data = new DisgracefulActionEvent(EventTypeId.kSimCommittedDisgracefulAction, actr, DisgracefulActionType.RummageReaction);
                EventTracker.SendEvent(data);
                // Residents of the can's lot force an Insult social on the rummager at high
                // priority; everyone else reacts from where they stand.
                if (Actor.LotHome == Target.LotCurrent)
                {
                    Sim.ForceSocial(Actor, actr, "Insult", InteractionPriorityLevel.High, true);
                }
                else
                {
                    ReactionTypes[] curReactions = new ReactionTypes[3] {
                     ReactionTypes.Retch,
                     ReactionTypes.Repel,
                     ReactionTypes.Smelly
                    };
                    // Random index into the three reactions.
                    int index = RandomUtil.GetInt(curReactions.Length - 1);

                    Actor.RouteTurnToFace(Target.Position);
                    ThoughtBalloonManager.BalloonData bd = new ThoughtBalloonManager.BalloonData(actr.GetThumbnailKey()) {
                        BalloonType = ThoughtBalloonTypes.kSpeechBalloon
                    };
                    Actor.ThoughtBalloonManager.ShowBalloon(bd);
                    Actor.PlayReaction(curReactions[index], ReactionSpeed.ImmediateWithoutOverlay);
                    // The relationship is created if missing, then the insulting short-term
                    // context moves by RummageSTCInsultingChange, which is 5 unless tuned.
                    Relationship relationship = Relationship.Get(Actor, actr, true);
                    relationship.STC.Update(actr, Actor, CommodityTypes.Insulting, Target.RummageSTCInsultingChange);
                }

                return true;
            }
        }

        /// <summary>
        /// Rummages through a can on a lot with a household. Player-directed runs hand out items;
        /// autonomous runs only play the loop for a fixed time.
        /// </summary>
        public sealed class Rummage : Interaction<Sim, IOutdoorAcceptsGarbage>
        {
            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, IOutdoorAcceptsGarbage, Rummage>
            {
                /// <summary>
                /// The name key depends only on whether the actor has the Inventing skill at any
                /// level.
                /// </summary>
                protected override string GetInteractionName(Sim actor, IOutdoorAcceptsGarbage target, InteractionObjectPair iop)
                {
                    string baseKey = "Gameplay/Objects/Miscellaneous/TrashcanOutside";
                    if (actor.SkillManager.HasElement(SkillNames.Inventing))
                    {
                        baseKey += ":RummageForScrap";
                    }
                    else
                    {
                        baseKey += "/Rummage:InteractionName";
                    }
                    return Sims3.Gameplay.Utilities.Localization.LocalizeString(actor.IsFemale, baseKey, new object[0]);
                }

                /// <summary>
                /// Tipped-over cans and lots with no household fail. On the actor's own lot, only
                /// Insane sims or werewolves without Neat pass. Neat sims with a career need
                /// CanInterview. Autonomous requests then pass, while player requests need
                /// HasBeenRummagedByPlayer to be clear, so the player gets one rummage per can
                /// until the daily alarm resets it.
                /// </summary>
                protected override bool Test(Sim a, IOutdoorAcceptsGarbage target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.IsTippedOver || target.LotCurrent.Household == null)
                    {
                        return false;
                    }
                    if (target.LotCurrent == a.LotHome)
                    {
                        bool result = false;
                        result |= a.TraitManager.HasElement(TraitNames.Insane);
                        result |= a.TraitManager.HasElement(TraitNames.LycanthropyWerewolf) && !a.TraitManager.HasElement(TraitNames.Neat);
                        if (!result)
                        {
                            return false;
                        }
                    }
                    if (a.TraitManager.HasElement(TraitNames.Neat))
                    {
                        if (a.OccupationAsCareer != null)
                        {
                            if (!a.OccupationAsCareer.CanInterview())
                            {
                                return false;
                            }
                        }
                    }
                    if (isAutonomous)
                    {
                        return true;
                    }
                    return !target.HasBeenRummagedByPlayer;
                }
            }

            /// <summary>
            /// Items handed out so far; the player-directed loop ends at kRummageMaxItems.
            /// </summary>
            private int mNumItemsFound;
            /// <summary>
            /// Household net worth, read once before the loop and used for every item.
            /// </summary>
            private float mNetWorth;
            /// <summary>
            /// Lid prop made for the animation; Cleanup destroys it and resets the guid so it is
            /// destroyed only once.
            /// </summary>
            private ObjectGuid mLidGuid = ObjectGuid.InvalidObjectGuid;

            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                if(!Target.RouteToCan(Actor, true))
                {
                    return false;
                }
                StateMachineClient smc = Target.GetStateMachine(Actor, false);
                // Events 101 and 102 take the lid off and put it back during the animation.
                smc.AddOneShotScriptEventHandler(101, Target.EventCallbackRemoveLid);
                smc.AddOneShotScriptEventHandler(102, Target.EventCallbackAddLid);
                Trashcan can = Target as Trashcan;
                if (can != null)
                {
                    mLidGuid = can.SetupLidProp(smc);
                }

                IFairyBoobyTrap trap = Target as IFairyBoobyTrap;
                if(trap != null)
                {
                    // A fairy trap whose component allows this sim fires before the rummage
                    // begins. If it triggers, this outdoor can spills fairy trap piles and Run
                    // returns false without StandardEntry.
                    bool triggerTrap = trap.BoobyTrapComponent != null ? trap.BoobyTrapComponent.CanTriggerTrap(Actor.SimDescription) : false;
                    if(triggerTrap)
                    {
                        if(trap.TriggerTrap(Actor))
                        {
                            TrashcanOutside trashCanOutside = Target as TrashcanOutside;
                            if(trashCanOutside != null)
                            {
                                TrashPile.CreateFairyTrapTrashPiles(trashCanOutside);
                            }
                            return false;
                        }
                    }                    
                }

                StandardEntry();
                BeginCommodityUpdates();
                if (!Autonomous)
                {
                    // Only player-directed runs lock out further player rummaging.
                    Target.HasBeenRummagedByPlayer = true;
                }
                // The rummaging sim is set before the broadcaster exists, because the broadcaster
                // callback queues reactions only while a rummaging sim is set.
                Target.SetRummagingSim(Actor);
                Target.RummageBroadcasterCreate();
                smc.RequestState("x", "LoopRummage");
                // For a player-directed rummage by the active sim, the HUD switches to the
                // inventory view so found items can be seen as they arrive.
                if(!Autonomous && HudController.InfoState != InfoState.Inventory && Actor.IsActiveSim)
                {
                    HudController.SetInfoState(InfoState.Inventory);
                }
                mNetWorth = Target.LotCurrent.Household.NetWorth();
                // DoLoop keeps calling LoopDel until an exit reason is added.
                DoLoop(ExitReason.Default, new InsideLoopFunction(LoopDel), smc);
                Target.RummageBroadcasterDestroy();
                smc.RequestState("x", "Exit");
                if(!Autonomous)
                {
                    Sims3.Gameplay.UI.HudModel.OpenObjectInventoryForOwner(null);
                }
                EndCommodityUpdates(true);
                // If the sim has the Smelly buff now, its origin is marked as dumpster diving.
                BuffInstance buffInstance = Actor.BuffManager.GetElement(BuffNames.Smelly);
                if(buffInstance != null)
                {
                    buffInstance.mBuffOrigin = Origin.FromDumpsterDiving;
                }
                StandardExit();
                return true;
            }

            public override void Cleanup()
            {
                if (mLidGuid != ObjectGuid.InvalidObjectGuid)
                {
                    Simulator.DestroyObject(mLidGuid);
                    mLidGuid = ObjectGuid.InvalidObjectGuid;
                }

                base.Cleanup();
            }

            /// <summary>
            /// Uses the loop's lifetime truncated to whole minutes. With defaults, an autonomous
            /// run ends at 3 * 5 = 15 minutes with no items. A player run gives an item whenever
            /// the minute count is a multiple of 3, and finishes after the fifth item.
            /// </summary>
            private void LoopDel(StateMachineClient smc, LoopData loopData)
            {
                int lifeTimeVal = (int)loopData.mLifeTime;
                if (Autonomous)
                {
                    if (lifeTimeVal >= kRevealItemEveryXMinutes * kRummageMaxItems)
                    {
                        Actor.AddExitReason(ExitReason.Finished);
                    }
                }
                else if (lifeTimeVal % Target.RevealItemEveryXMinutes == 0)
                {
                    // GiveObject receives the net worth captured at the start, not a fresh value.
                    Target.GiveObject(mNetWorth, Actor);
                    mNumItemsFound++;
                    if (mNumItemsFound >= kRummageMaxItems)
                    {
                        Actor.AddExitReason(ExitReason.Finished);
                        // After the last item, on another household's lot, journalists and law
                        // enforcement sims who can interview also learn about one resident.
                        if((Target.LotCurrent != Actor.LotHome) && (Target.LotCurrent.Household != null))
                        {
                            Career occupation = Actor.OccupationAsCareer;
                            if(occupation is Journalism)
                            {
                                if(occupation.CanInterview())
                                {
                                    JournalismRummage(Actor, Target);
                                }
                            }
                            else if(occupation is LawEnforcement)
                            {
                                if(occupation.CanInterview())
                                {
                                    LawEnforcementRummage(Actor, Target);
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Picks a random young adult or older resident not yet in SimsTrashScoped and records
            /// them, so each resident is scoped once. It then shows one of the numbered
            /// RummageForInfo notices naming that resident. If no resident qualifies, nothing
            /// happens.
            /// </summary>
            private void JournalismRummage(Sim rummager, IOutdoorAcceptsGarbage can)
            {
                List<Sim> validSims = new List<Sim>();
                Journalism occupation = rummager.Occupation as Journalism;
                foreach (Sim sim in can.LotCurrent.Household.Sims)
                {
                    if (sim.SimDescription.YoungAdultOrAbove && !occupation.SimsTrashScoped.Contains(sim.SimDescription))
                    {
                        validSims.Add(sim);
                    }
                }

                if(validSims.Count == 0)
                {
                    return;
                }
                Sim chosenSim = RandomUtil.GetRandomObjectFromList(validSims);
                occupation.SimsTrashScoped.Add(chosenSim.SimDescription);
                // The random number is appended to the key to choose the message variant.
                int temp = RandomUtil.GetInt(1, 3);
                string key = "Gameplay/Objects/Miscellaneous/TrashcanOutside:RummageForInfo" + temp;
                string msg = Localization.LocalizeString(key, rummager, chosenSim);
                rummager.ShowTNSIfSelectable(msg, Sims3.UI.StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, rummager.ObjectId);
            }

            /// <summary>
            /// Same steps as JournalismRummage, but it tracks residents in the law enforcement
            /// SimsInterviewed list.
            /// </summary>
            private void LawEnforcementRummage(Sim rummager, IOutdoorAcceptsGarbage can)
            {
                List<Sim> validSims = new List<Sim>();
                LawEnforcement occupation = rummager.Occupation as LawEnforcement;
                foreach (Sim sim in can.LotCurrent.Household.Sims)
                {
                    if (sim.SimDescription.YoungAdultOrAbove && !occupation.SimsInterviewed.Contains(sim.SimDescription))
                    {
                        validSims.Add(sim);
                    }
                }

                if (validSims.Count == 0)
                {
                    return;
                }
                Sim chosenSim = RandomUtil.GetRandomObjectFromList(validSims);
                occupation.SimsInterviewed.Add(chosenSim.SimDescription);
                int temp = RandomUtil.GetInt(1, 3);
                string key = "Gameplay/Objects/Miscellaneous/TrashcanOutside:RummageForInfo" + temp;
                string msg = Localization.LocalizeString(key, rummager, chosenSim);
                rummager.ShowTNSIfSelectable(msg, Sims3.UI.StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, rummager.ObjectId);
            }
        }

        /// <summary>
        /// Debug action, offered only while the player-rummage flag is set; clearing the flag lets
        /// the player rummage the can again.
        /// </summary>
        private sealed class DEBUG_ResetRummage : ImmediateInteraction<Sim, TrashcanOutside>
        {
            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, TrashcanOutside, DEBUG_ResetRummage>
            {
                protected override string GetInteractionName(Sim a, TrashcanOutside target, InteractionObjectPair interaction)
                {
                    return "DEBUG - Reset Rummage";
                }
                protected override bool Test(Sim a, TrashcanOutside target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return target.HasBeenRummagedByPlayer;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                Target.HasBeenRummagedByPlayer = false;
                return true;
            }
        }
        #endregion Nested Types

        public TrashcanOutside() { }

        // Fields
        [Tunable]
        private static int kTrashUnitCapacity = -1;
        /// <summary>
        /// Minutes between items in a player rummage, and, multiplied by kRummageMaxItems, the
        /// length of an autonomous one.
        /// </summary>
        [Tunable]
        private static int kRevealItemEveryXMinutes = 3;
        [Tunable, TunableComment("A household with a networth of X will be considered to have a 'medium' net worth.")]
        private static float kNetWorthMedium = 5000f;
        [Tunable, TunableComment("A household with a networth of X will be considered to have a 'high' net worth.")]
        private static float kNetWorthHigh = 10000f;
        [Tunable, TunableComment("The chance to pull a medium valued item from a medium networth household.")]
        private static float kNetWorthMedChanceForMedList = 20f;
        [Tunable, TunableComment("The chance to pull a medium valued item from a high networth household.")]
        private static float kNetWorthHighChanceForMedList = 20f;
        [Tunable, TunableComment("The chance to pull a high valued item from a high networth household.")]
        private static float kNetWorthHighChanceForHighList = 5f;
        [Tunable, TunableComment("The chance, regardless of household networth, the item will be a flop quailty book, an insect, a rock/gem/metal or a plant")]
        private static float kChanceNonListItem = 15f;
        [Tunable]
        private static float kRummageSTCInsultingChange = 5f;
        [Tunable, TunableComment("Max number of items to be found while rummaging.")]
        private static int kRummageMaxItems = 5;
        /// <summary>
        /// Has no initializer, so it is 0 unless tuned.
        /// </summary>
        [Tunable, TunableComment("Environment hit for an outdoor can outside.")]
        private static float kEnvironmentOutside;
        [Tunable, TunableComment("Environment hit for an outdoor can inside.")]
        private static float kEnvironmentInside = -15f;
        [Tunable, TunableComment("Broadcaster for rummaging through trash.")]
        private static ReactionBroadcasterParams kRummageBroadcastParams = new ReactionBroadcasterParams();
        /// <summary>
        /// Indexed by the tier GiveObject picks: tier 0 gives 2 scrap units, tier 1 gives 5 and
        /// tier 2 gives 8, before any Scrapper bonus.
        /// </summary>
        [Tunable, TunableComment("Num units of scrap can be found while rummaging for cheap, Medium, High networth households.")]
        private static int[] kRummageNumScrapsPerHouseholdCateogory = new int[]{2,5,8};

        /// <summary>
        /// Exists only between RummageBroadcasterCreate and RummageBroadcasterDestroy.
        /// </summary>
        private ReactionBroadcaster mRummageBroadcast;
        private bool RummagedByPlayer;
        /// <summary>
        /// Set by Rummage and never cleared in this class; RummageReaction reads it to know whom to
        /// react to.
        /// </summary>
        private Sim RummagingSim;

        public bool HasBeenRummagedByPlayer
        {
            get
            {
                return RummagedByPlayer;
            }
            set
            {
                RummagedByPlayer = value;
            }
        }

        public Sim GetRummagingSim()
        {
            return RummagingSim;
        }
        public void SetRummagingSim(Sim value)
        {
            RummagingSim = value;
        }

        /// <summary>
        /// Eight routing slots, 0 to 7, in a new array on every read.
        /// </summary>
        public override Slot[] RouteEnterSlots
        {
            get
            {
                return new[] { Slot.RoutingSlot_0, Slot.RoutingSlot_1, Slot.RoutingSlot_2, Slot.RoutingSlot_3, Slot.RoutingSlot_4, Slot.RoutingSlot_5, Slot.RoutingSlot_6, Slot.RoutingSlot_7 };
            }
        }
        /// <summary>
        /// Returns the tunable unchanged, which is -1 by default.
        /// </summary>
        public override int TrashUnitCapacity
        {
            get
            {
                return kTrashUnitCapacity;
            }
        }
        public int RevealItemEveryXMinutes
        {
            get
            {
                return kRevealItemEveryXMinutes;
            }
        }
        public float RummageSTCInsultingChange
        {
            get
            {
                return kRummageSTCInsultingChange;
            }
        }

        /// <summary>
        /// A persisted alarm at time 0 on every day of the week clears the player-rummage flag, so
        /// the player can rummage each can once a day.
        /// </summary>
        public override void OnCreation()
        {
            base.OnCreation();
            AddAlarmDay(0f, DaysOfTheWeek.All, new AlarmTimerCallback(RummageAlarmCallback), "TrashcanOutdoor Rummage Alarm", AlarmType.AlwaysPersisted);
            SetGeoStates();
        }

        /// <summary>
        /// KnockOverPet is offered only when EP5 is installed. The booby trap component is added
        /// when EP7 is installed and removed otherwise. base.OnStartup runs after these.
        /// </summary>
        public override void OnStartup()
        {
            AddInteraction(TrashcanOutside.KnockOver.Singleton);
            AddInteraction(TrashcanOutside.PickUp.Singleton);
            AddInteraction(TrashcanOutside.Rummage.Singleton);
            if (GameUtils.IsInstalled(ProductVersion.EP5))
            {
                AddInteraction(TrashcanOutside.KnockOverPet.Singleton);
            }
            if (GameUtils.IsInstalled(ProductVersion.EP7))
            {
                AddComponent<Sims3.Gameplay.ObjectComponents.BoobyTrapComponent>(BoobyTrapTuning);
            }
            else
            {
                RemoveComponent<Sims3.Gameplay.ObjectComponents.BoobyTrapComponent>();
            }

            base.OnStartup();
        }

        public override void OnLoad()
        {
            base.OnLoad();
            // Restores the full-can geometry after loading, but only for an upright can that no
            // one is using.
            if (!IsTippedOver && (ActorsUsingMe.Count == 0))
            {
                SetGeometryState("FullTrashCan");
            }
        }

        protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
        {
            base.AddDebugInteractions(debugInteractions);
            debugInteractions.Add(DEBUG_ResetRummage.Singleton);
        }

        #region Alarm related methods

        public void RummageAlarmCallback()
        {
            HasBeenRummagedByPlayer = false;
        }
        #endregion

        /// <summary>
        /// With defaults, the can scores 0 outdoors and -15 indoors.
        /// </summary>
        public override float GetEnvironmentScore(Sim sim)
        {
            if(IsOutside)
            {
                return kEnvironmentOutside;
            }
            return kEnvironmentInside;
        }

        #region IFairyBoobyTrap Interface

        public bool CanSetTrap(Sim sim, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return false;
        }

        /// <summary>
        /// Needs EP7, a non-null fairy sim with FairyMagic at least kRequiredFairySkillLevel, a can
        /// that isn't broken, and nobody using the can.
        /// </summary>
        public bool CanSetFairyTrap(Sim sim, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if(sim != null && GameUtils.IsInstalled(ProductVersion.EP7))
            {
                if(sim.SkillManager.GetSkillLevel(SkillNames.FairyMagic) < kRequiredFairySkillLevel)
                {
                    return false;
                }

                if(Repairable != null && Repairable.Broken)
                {
                    return false;
                }

                if(ActorsUsingMe.Count == 0 && sim.SimDescription.IsFairy)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Skips null sims, pets and sims still holding TrickedByAFairy, so a sim can't be tricked
        /// again while that buff lasts. Otherwise it animates, informs the component, lowers
        /// hygiene by HygieneLossFromFairyTrap and adds Pranked if the sim has a trait from the
        /// component's PositivePrankTraits, or Crinkled if not. It then adds TrickedByAFairy.
        /// Returns true only when the trap took effect, which makes Rummage stop.
        /// </summary>
        public bool TriggerTrap(Sim sim)
        {
            if(sim != null && (!sim.IsPet && !sim.BuffManager.HasElement(BuffNames.TrickedByAFairy)))
            {
                AnimateTrapTriggeringSim(sim);
                BoobyTrapComponent.OnTrapTriggered(sim);
                
                
                sim.Motives.SetValue(CommodityKind.Hygiene,
                sim.Motives.GetValue(CommodityKind.Hygiene) - HygieneLossFromFairyTrap);

                BuffNames buff = sim.TraitManager.HasAnyElement(BoobyTrapComponent.TrapTuning.PositivePrankTraits) ? BuffNames.Pranked : BuffNames.Crinkled;
                sim.BuffManager.AddElement(buff, Origin.FromFairy);
                sim.BuffManager.AddElement(BuffNames.TrickedByAFairy, Origin.FromFairy);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Plays the trigger on the sim alone. Lid events 104 and 105 are hooked, then the states
        /// run EnterFairy, TriggerBoobyTrap and ExitFairy in sequence. Does nothing for a null sim
        /// or when no state machine is acquired.
        /// </summary>
        public void AnimateTrapTriggeringSim(Sim sim)
        {
            if(sim != null)
            {
                IAcceptsGarbage can = this;

                StateMachineClient smc = StateMachineClient.Acquire(sim.ObjectId, StateMachineName);
                if(smc != null && can != null)
                {
                    smc.AddOneShotScriptEventHandler(104, EventCallbackRemoveLid);
                    smc.AddOneShotScriptEventHandler(105, EventCallbackAddLid);
                    smc.SetParameter("hasLid", can.HasLid());
                    smc.SetParameter("isIndoor", can is TrashcanIndoor);
                    smc.SetActor("x", sim);
                    smc.EnterState("x", "EnterFairy");
                    smc.RequestState("x", "TriggerBoobyTrap");
                    smc.EnterState("x", "ExitFairy");
                }
            }
        }

        /// <summary>
        /// Sets up the same parameters as AnimateTrapTriggeringSim but also binds the can as the
        /// trashcan actor. It enters no state, leaving that to PreSetTrap and the calls after it.
        /// Returns null for a null sim.
        /// </summary>
        public StateMachineClient GetSetTrapStateMachine(Sim sim)
        {
            StateMachineClient smc = null;
            if (sim != null)
            {
                IAcceptsGarbage can = this;
                smc = StateMachineClient.Acquire(sim, StateMachineName);
                if (smc != null && can != null)
                {
                    smc.SetParameter("hasLid", can.HasLid());
                    smc.SetParameter("isIndoor", can is TrashcanIndoor);
                    smc.SetActor("x", sim);
                    smc.SetActor(TrashcanActorName, can);
                }
            }
            return smc;
        }

        public string SetTrapInteractionName
        {
            get
            {
                return LocalizeString("SetBoobyTrap");
            }
        }

        public string SetTrapInteractionTooltip
        {
            get
            {
                return LocalizeString("SetBoobyTrapTooltip");
            }
        }

        /// <summary>
        /// Same slot EventCallbackFailedTrapping parents the failure effect to.
        /// </summary>
        public Slot TrapFxSlot
        {
            get
            {
                return (Slot)0x318A282C;
            }
        }

        public Origin PrankedBuffOrigin
        {
            get
            {
                return Origin.FromFairy;
            }
        }

        public InteractionInstance GetSetTrapInteraction(Sim sim)
        {
            return null;                                  
        }
        
        public InteractionInstance GetSetTrapForInteraction(Sim sim)
        {
            return null;
        }
        
        /// <summary>
        /// Routes to the can, adds the sim to the use list and enters EnterFairy. PostSetTrap is
        /// the matching step that leaves the state and frees the can, so it belongs after every
        /// true result.
        /// </summary>
        public bool PreSetTrap(Sim sim, StateMachineClient smc)
        {
            if(sim != null && smc != null)
            {
                if(RouteToCan(sim, true))
                {
                    AddToUseList(sim);
                    smc.EnterState("x", "EnterFairy");
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// Plays only the set animation; it relies on PreSetTrap having entered EnterFairy on this
        /// state machine.
        /// </summary>
        public bool SetTrap(Sim sim, StateMachineClient smc)
        {
            smc.RequestState("x", "SetBoobyTrap");
            return true;
        }
        
        /// <summary>
        /// Leaves the fairy state, frees the can and stops and disposes of any failure effect left
        /// by FailSettingTrap.
        /// </summary>
        public void PostSetTrap(Sim sim, StateMachineClient smc)
        {
            smc.RequestState("x", "ExitFairy");

            RemoveFromUseList(sim);

            if(mFailedTrapVFX != null)
            {
                mFailedTrapVFX.Stop();
                mFailedTrapVFX.Dispose();
                mFailedTrapVFX = null;
            }
        }

        /// <summary>
        /// The effect is created here but only attached and started on animation event 101. Hygiene
        /// above FailedFairyTrapHygieneLoss is set to that value, clamped to the motive's range,
        /// rather than reduced by it; lower hygiene is left as is. Smelly is always added.
        /// </summary>
        public void FailSettingTrap(Sim sim, StateMachineClient smc)
        {
            mFailedTrapVFX = VisualEffect.Create("ep7FairyBackfireTrash_main");
            smc.AddOneShotScriptEventHandler(101, EventCallbackFailedTrapping);
            smc.RequestState("x", "FailSetBoobyTrap");

            if(sim.Motives.GetValue(CommodityKind.Hygiene) > FailedFairyTrapHygieneLoss)
            {
                MotiveTuning hygieneTuning = sim.GetMotiveTuning(CommodityKind.Hygiene);
                if(hygieneTuning != null)
                {
                    float newHygieneValue = MathUtils.Clamp((float)FailedFairyTrapHygieneLoss, hygieneTuning.Min, hygieneTuning.Max);
                    sim.Motives.SetValue(CommodityKind.Hygiene, newHygieneValue, 0.01f);
                }
            }

            sim.BuffManager.AddElement(BuffNames.Smelly, Origin.FromFailedFairyTrap);
        }

        /// <summary>
        /// Runs on event 101 of the failed-trap animation; does nothing if no effect was created.
        /// </summary>
        public void EventCallbackFailedTrapping(StateMachineClient sender, IEvent evt)
        {
            if(mFailedTrapVFX != null)
            {
                mFailedTrapVFX.ParentTo(this, (Slot)0x318A282C);
                mFailedTrapVFX.Start();
                Audio.StartObjectSound(ObjectId, "fx_fairy_trap_trash", false);
            }
        }

        #endregion

        #region Misc


        #region Rummage

        /// <summary>
        /// Uses kRummageBroadcastParams; RummageReactionCallback runs for each sim the broadcaster
        /// picks up.
        /// </summary>
        public void RummageBroadcasterCreate()
        {
            mRummageBroadcast = new ReactionBroadcaster(this, kRummageBroadcastParams, new ReactionBroadcaster.BroadcastCallback(RummageReactionCallback));
        }

        /// <summary>
        /// Valid only after RummageBroadcasterCreate, and it leaves the field null.
        /// </summary>
        public void RummageBroadcasterDestroy()
        {
            mRummageBroadcast.Dispose();
            mRummageBroadcast = null;
        }

        /// <summary>
        /// Static, so the can is read from the broadcaster. Reactions are queued only while a
        /// rummaging sim is set. Humans get RummageReaction and pets a neutral pet reaction, both
        /// at UserDirected priority, non-autonomous and placed next in the queue.
        /// </summary>
        static void RummageReactionCallback(Sim s, ReactionBroadcaster rb)
        {
            TrashcanOutside can = rb.BroadcastingObject as TrashcanOutside;
            if (can.RummagingSim != null)
            {
                if (!s.IsPet)
                {
                    InteractionInstance interaction = RummageReaction.Singleton.CreateInstance(can, s, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);
                    s.InteractionQueue.AddNext(interaction);
                }
                else
                {
                    InteractionInstance interaction = PetReactions.ReactNeutralPet.Singleton.CreateInstance(can, s, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);
                    s.InteractionQueue.AddNext(interaction);
                }
            }
        }

        /// <summary>
        /// Makes one item for the rummager: sometimes a special object, otherwise a name from a
        /// tier list chosen by net worth, or scrap when EP2 is installed. The item is owned by the
        /// rummager's home lot and goes into the rummager's inventory.
        /// </summary>
        public void GiveObject(float netWorth, Sim actor)
        {
            IGameObject obj = null;
            // With the default 15 percent chance a special object is tried first; if that gives
            // null, the tier lists are used instead.
            if (RandomUtil.RandomChance(kChanceNonListItem))
            {
                obj = CreateSpecailObject(actor);
            }

            if (obj == null)
            {
                List<string> pool = new List<string>();
                int listToUse = 0;
                string s = null;

                // With defaults, 4000 is the cheap tier. 7500 is the medium tier with a 20 percent
                // chance, otherwise cheap. 12000 first has a 5 percent chance of the high tier,
                // then a 20 percent chance of medium, otherwise cheap.
                if (netWorth < kNetWorthMedium)
                {
                    listToUse = 0;
                }
                else if (netWorth >= kNetWorthHigh)
                {
                    if (RandomUtil.RandomChance(kNetWorthHighChanceForHighList))
                    {
                        listToUse = 2;
                    }
                    else if (RandomUtil.RandomChance(kNetWorthHighChanceForMedList))
                    {
                        listToUse = 1;
                    }
                    else
                    {
                        listToUse = 0;
                    }
                }
                else if (RandomUtil.RandomChance(kNetWorthMedChanceForMedList))
                {
                    listToUse = 1;
                }
                else
                {
                    listToUse = 0;
                }

                if (listToUse == 0)
                {
                    pool.AddRange(ListCheap);
                }
                else if (listToUse == 1)
                {
                    pool.AddRange(ListMedium);
                }
                else
                {
                    pool.AddRange(ListHigh);
                }

                // With EP2 installed, a pick equal to poolCount means scrap and any other pick
                // indexes the pool; for example, with the four medium names, a pick of 4 gives
                // scrap.
                if (GameUtils.IsInstalled(ProductVersion.EP2))
                {
                    int poolCount = pool.Count;
                    int pick = RandomUtil.GetInt(0, poolCount);
                    if (pick == poolCount)
                    {
                        int numScrapUnits = kRummageNumScrapsPerHouseholdCateogory[listToUse];

                        // When the Scrapper opportunity is done, units grow by the ceiling of
                        // units times kTheScraperScrapMultiplier; for example, a multiplier of 0.5
                        // turns 5 units into 5 + 3 = 8.
                        if (actor.SkillManager.GetSkill<InventingSkill>(SkillNames.Inventing) is InventingSkill inventingSkill && inventingSkill.OppTheScrapperCompleted)
                        {
                            numScrapUnits += (int)Math.Ceiling(numScrapUnits * Sims3.Gameplay.Skills.InventingSkill.kTheScraperScrapMultiplier);
                        }

                        ScrapInitParameters parameters = new ScrapInitParameters(numScrapUnits);
                        obj = GlobalFunctions.CreateObjectOutOfWorld("scrapPile", ProductVersion.EP2, null, parameters);
                        actor.ShowTNSIfSelectable(TNSNames.FoundScrapDuringRummage, actor, this, (StyledNotification.ButtonPressed)null, actor.IsFemale, false, new object[] { actor.SimDescription });
                    }
                    else
                    {
                        s = pool[pick];
                        obj = GlobalFunctions.CreateObjectOutOfWorld(s);
                    }
                }
                else
                {
                    s = RandomUtil.GetRandomStringFromList(pool.ToArray());
                    obj = GlobalFunctions.CreateObjectOutOfWorld(s);
                }

                // Newspapers found in the trash are made old.
                if (obj is INewspaper newPaper)
                {
                    newPaper.MakeOld();
                }
            }

            obj.SetOwnerLot(actor.LotHome);

            // An item that doesn't fit into the rummager's inventory is destroyed rather than
            // dropped.
            if (!actor.Inventory.TryToAdd(obj))
            {
                obj.Destroy();
            }
        }

        /// <summary>
        /// A roll up to 33 gives a flop-quality book, 34 to 66 a random rock, gem or metal, and
        /// anything higher a random plantable.
        /// </summary>
        private IGameObject CreateSpecailObject(Sim actor)
        {
            IGameObject item = null;
            int rand = RandomUtil.GetInt(100);
            if (rand <= 33)
            {
                item = BookWritten.CreateRandomBookOfQuality(Sims3.Gameplay.Skills.Writing.WrittenBookQuality.Flop);
            }
            else if (rand <= 66)
            {
                item = RockGemMetalBase.MakeRandomRockGemOrMetal(actor);
            }
            else
            {
                // Rarity, quality and the rare flag are random; a rare plant whose rarity isn't
                // common is created concealed, and all others exposed.
                PlantRarity rarity = (PlantRarity)RandomUtil.GetInt(0, 2);
                Quality quality = (Quality)(RandomUtil.GetInt(1, 11));
                bool isRare = RandomUtil.CoinFlip();
                PlayerDisclosure disclosure = PlayerDisclosure.Exposed;
                if (isRare && rarity != PlantRarity.kCommon)
                {
                    disclosure = PlayerDisclosure.Concealed;
                }

                item = PlantHelper.CreateRandomPlantable(rarity, quality, isRare, false, disclosure);
            }
            return item;
        }

        #endregion Rummage

        #endregion Misc
    }
}

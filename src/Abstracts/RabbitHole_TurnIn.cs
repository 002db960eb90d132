/*
 * Runs an opportunity's turn-in at a rabbit hole, optionally with followers such as band members
 * for a gig. The definition is bound to one sim and one opportunity, and it only passes its test
 * while that opportunity is still the sim's active one in its category. Inside, the leader checks
 * the opportunity again and waits until every follower is in the same lot's rabbit hole. It then
 * sets HasStarted, which releases each follower's own wait loop. Leader and followers each run a
 * timed stage: an early end on any side calls CancelOnActorAndFollowers so the whole group stops,
 * while a completed stay sends the visited events for that sim alone.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.Gameplay.CAS;
using Sims3.UI;

namespace Sims3.Gameplay.Abstracts
{
    public abstract partial class RabbitHole : GameObject, IMetaObject, IHasGuid<RabbitHoleType>, IGenerateCarTraffic, ISupportMapTags, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
    {
        public partial class TurnInAtRabbitHole : RabbitHoleInteraction<Sim, RabbitHole>, ITakeSimToWorkLocation
        {
            /// <summary>
            /// Carries what the turn-in needs: the sim it was made for, the opportunity, and the
            /// timing values passed in when it is created.
            /// </summary>
            [DoesntRequireTuning]
            public sealed class Definition : InteractionDefinition<Sim, RabbitHole, TurnInAtRabbitHole>, IOverridesVisualType
            {
                /// <summary>
                /// Only this sim passes Test; any other sim is refused even when it holds the same
                /// opportunity.
                /// </summary>
                public Sim Actor;

                public Opportunity Opportunity;

                public float TimeToWaitInside;

                public float StartTime;

                public float EndTime;

                public Definition()
                {
                }

                public Definition(Sim actor, Opportunity o, string interactionName, float timeToWaitInside, float startTime, float endTime)
                {
                    Actor = actor;
                    Opportunity = o;
                    TimeToWaitInside = timeToWaitInside;
                    StartTime = startTime;
                    EndTime = endTime;
                }

                protected override string GetInteractionName(Sim actor, RabbitHole target, InteractionObjectPair iop)
                {
                    // The menu text comes from the opportunity, so it matches whatever the
                    // opportunity calls its target action.
                    return Opportunity.TargetInteractionName;
                }

                protected override bool Test(Sim a, RabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Looks up the sim's active opportunity in the same category; with no
                    // opportunity manager this is null and the test fails.
                    Opportunity activeOpportunity = ((a.OpportunityManager != null) ? a.OpportunityManager.GetActiveOpportunity(Opportunity.OpportunityCategory) : null);
                    // Guids are compared rather than instances, so a different opportunity that is
                    // active in the same category fails the test.
                    return a == Actor && activeOpportunity != null && activeOpportunity.Guid == Opportunity.Guid && StaticTestForTurnInAtRabbitHole(a, target, ref greyedOutTooltipCallback, activeOpportunity);
                }

                public static bool StaticTestForTurnInAtRabbitHole(Sim a, RabbitHole target, ref GreyedOutTooltipCallback greyedOutTooltipCallback, Opportunity op)
                {
                    // Passes only when the sim hasn't already visited this rabbit hole for the
                    // opportunity and the opportunity is valid here; either call may fill in the
                    // tooltip for a greyed-out entry.
                    if (!op.AlreadyVisitedRabbitHole(a, target, ref greyedOutTooltipCallback) && op.IsValid(a, target, ref greyedOutTooltipCallback))
                    {
                        return true;
                    }
                    return false;
                }

                public InteractionVisualTypes GetVisualType
                {
                    get
                    {
                        return InteractionVisualTypes.Opportunity;
                    }
                }
            }

            protected override bool InRabbitHole()
            {
                Definition definition = InteractionDefinition as Definition;
                Opportunity opp = definition.Opportunity;
                // The opportunity can become invalid between queueing and arriving, so it is
                // checked again, without the time window, before anything starts.
                if (!opp.IsValid(Actor, Target, false))
                {
                    Actor.AddExitReason(ExitReason.FailedToStart);
                    return false;
                }

                // Returns once every follower is inside. It returns early when the group was
                // canceled or a follower dropped its interaction, and in those cases the actor
                // already carries an exit reason.
                WaitForFollowers();

                AmbientSoundObject ambientSoundObject = null;
                AmbientSoundObject ambientSoundObject2 = null;
                // Up to two ambient sound objects are chosen by opportunity Guid, and for two of
                // the Guids also by the actor's sex; any other opportunity plays none.
                if (opp.Guid == OpportunityNames.EP9_SportsAgentCareer_SpeakAtPressConferenceEvent)
                {
                    if (Actor.IsFemale)
                    {
                        ambientSoundObject = new AmbientSoundObject("rhole_stad_pconf_female_oneshot", Target.RabbitHoleProxy);
                    }
                    else
                    {
                        ambientSoundObject = new AmbientSoundObject("rhole_stad_pconf_male_oneshot", Target.RabbitHoleProxy);
                    }
                }
                else if (opp.Guid == OpportunityNames.EP9_SportsAgentCareer_InterviewAfterAGame)
                {
                    if (Actor.IsFemale)
                    {
                        ambientSoundObject = new AmbientSoundObject("rhole_stad_inter_female_oneshot", Target.RabbitHoleProxy);
                    }
                    else
                    {
                        ambientSoundObject = new AmbientSoundObject("rhole_stad_inter_male_oneshot", Target.RabbitHoleProxy);
                    }
                }
                else if (opp.Guid == OpportunityNames.EP9_GameDeveloperCareer_AttendingTradeConference)
                {
                    ambientSoundObject = new AmbientSoundObject("rhole_vgame_conf_oneshot", Target.RabbitHoleProxy);
                    ambientSoundObject2 = new AmbientSoundObject("rhole_vgame_conf_loop", Target.RabbitHoleProxy);
                }
                else if (opp.Guid == OpportunityNames.EP9_SportsAgentCareer_HostACharityGame)
                {
                    ambientSoundObject2 = new AmbientSoundObject("rhole_stadium_loop", Target.RabbitHoleProxy);
                    ambientSoundObject = new AmbientSoundObject("rhole_stadium_oneshot", Target.RabbitHoleProxy);
                }
                else if (opp.Guid == OpportunityNames.EP9_GameDeveloperCareer_ShippingParty)
                {
                    ambientSoundObject2 = new AmbientSoundObject("rhole_vgame_conf_loop", Target.RabbitHoleProxy);
                }
                else if (opp.Guid == OpportunityNames.EP9_GameDeveloperCareer_PromotingNewGame)
                {
                    ambientSoundObject = new AmbientSoundObject("rhole_vgame_conf_oneshot", Target.RabbitHoleProxy);
                }
                // Sounds start before the stages and are stopped only after the loop, so they
                // cover the whole stay.
                if (ambientSoundObject != null)
                {
                    ambientSoundObject.StartSound();
                }
                if (ambientSoundObject2 != null)
                {
                    ambientSoundObject2.StartSound();
                }

                StartStages();

                CommodityKind targetCommodity = opp.TargetCommodity;
                // A commodity kind of 0 skips this step, so no motive delta is added.
                if (targetCommodity != 0)
                {
                    float value = Actor.Motives.GetValue(targetCommodity);
                    float targetCommodityDesiredValue = opp.TargetCommodityDesiredValue;
                    // The gap between the current and desired motive values is spread over the
                    // stage's remaining time divided by 60; for example a current 40, a desired
                    // 100 and a remaining 120 give 60 / (120 / 60) = 30.
                    float num = targetCommodityDesiredValue - value;
                    // When the motive already has the desired value, no delta is added.
                    if (num != 0f)
                    {
                        mMotiveDelta = AddMotiveDelta(targetCommodity, num / (ActiveStage.TimeRemaining(this) / 60f));
                    }
                }

                // Commodity updates are started just before the loop and ended with its result
                // right after, so they cover only the time spent looping.
                BeginCommodityUpdates();
                bool result = DoLoop(ExitReason.Default);
                EndCommodityUpdates(result);

                // Each object collected in mObjsToRemove has the actor taken off its use list, and
                // the list is then cleared so this happens once.
                if (mObjsToRemove != null)
                {
                    foreach (IGameObject objToRemove in mObjsToRemove)
                    {
                        objToRemove.RemoveFromUseList(Actor);
                    }
                    mObjsToRemove = null;
                }

                // StageComplete means the timed stage ran out normally, and only then is the visit
                // reported; any other exit reason is passed on so the followers leave as well.
                if (Actor.HasExitReason(ExitReason.StageComplete))
                {
                    SendCompletionEvent(Actor, Target, opp.TargetType);
                }
                else
                {
                    CancelOnActorAndFollowers(Actor.ExitReason);
                }

                // The sounds are stopped and disposed whether the stay completed or was canceled.
                if (ambientSoundObject != null)
                {
                    ambientSoundObject.StopSound();
                    ambientSoundObject.Dispose();
                }
                if (ambientSoundObject2 != null)
                {
                    ambientSoundObject2.StopSound();
                    ambientSoundObject2.Dispose();
                }

                return result;
            }

            /// <summary>
            /// Marks this turn-in as taking the sim to a work location, which SetUpFollowersForGig
            /// also does for gigs.
            /// </summary>
            public void SetTakingSimToWork()
            {
                mbTakeSimToWorkLocation = true;
            }

            public bool IsTakingSimToWork()
            {
                return mbTakeSimToWorkLocation;
            }

            /// <summary>
            /// For a gig, the followers are the actor's band: every member of the actor's RockBand
            /// skill except the actor. A member with no created sim is instantiated on the rabbit
            /// hole's lot, and a member that can't be instantiated is left out. Without the skill,
            /// or for other target types, mFollowers isn't touched.
            /// </summary>
            private void SetUpFollowersForGig()
            {
                List<SimDescription> list = null;
                Definition definition = InteractionDefinition as Definition;
                if (definition.Opportunity.TargetType == OpportunityTargetTypes.RabbitHoleForGig)
                {
                    mbTakeSimToWorkLocation = true;
                    SkillManager skillManager = Actor.SkillManager;
                    RockBand skill = skillManager.GetSkill<RockBand>(SkillNames.RockBand);
                    if (skill != null)
                    {
                        list = skill.GetBandMembers();
                        // The actor's own description is removed so the leader isn't listed as its
                        // own follower.
                        list.Remove(Actor.SimDescription);
                    }
                }
                if (list != null)
                {
                    mFollowers = new List<Sim>();
                    foreach (SimDescription item in list)
                    {
                        Sim sim = item.CreatedSim;
                        if (sim == null)
                        {
                            sim = item.Instantiate(Target.LotCurrent);
                        }
                        if (sim != null)
                        {
                            mFollowers.Add(sim);
                        }
                    }
                }
            }

            /// <summary>
            /// Each follower gets a follower interaction on the opportunity's target object that
            /// points back at this turn-in and carries the opportunity's name, length and target
            /// type. The follower's queue is cleared first, so the forced interaction isn't left
            /// waiting behind older ones.
            /// </summary>
            private void PushFollowersToRabbitHole()
            {
                if (mFollowers != null)
                {
                    Definition definition = InteractionDefinition as Definition;
                    Opportunity opportunity = definition.Opportunity;
                    GameObject targetObject = opportunity.TargetObject;
                    string targetInteractionName = opportunity.TargetInteractionName;
                    float targetInteractionLength = opportunity.TargetInteractionLength;
                    OpportunityTargetTypes targetType = opportunity.TargetType;
                    foreach (Sim mFollower in mFollowers)
                    {
                        TurnInAtRabbitHoleFollower.Definition definition2 = new TurnInAtRabbitHoleFollower.Definition(this, targetInteractionName, targetInteractionLength, targetType);
                        InteractionInstance interactionInstance = definition2.CreateInstance(targetObject, mFollower, mFollower.ForcePushPriority(), false, true);
                        mFollower.InteractionQueue.CancelAllInteractions();
                        mFollower.InteractionQueue.AddAfterCheckingForDuplicates(interactionInstance);
                    }
                }
            }

            /// <summary>
            /// Polls once per simulator tick. Each pass starts by assuming all followers are ready,
            /// then goes back to waiting at the first follower that isn't on the target's lot or
            /// isn't in the rabbit hole posture.
            /// </summary>
            private void WaitForFollowers()
            {
                if (mFollowers == null)
                {
                    return;
                }

                Lot lotCurrent = Target.LotCurrent;
                bool flag = true;
                while (flag)
                {
                    // A cancel from any group member sets mFollowerHasCanceled, which ends the
                    // wait without setting HasStarted.
                    if (mFollowerHasCanceled || Actor.HasExitReason())
                    {
                        return;
                    }

                    flag = false;
                    foreach (Sim mFollower in mFollowers)
                    {
                        // A follower whose queue no longer holds the follower interaction can
                        // never arrive, so the leader cancels itself instead of waiting forever.
                        if (!mFollower.InteractionQueue.HasInteractionOfType(TurnInAtRabbitHoleFollower.Singleton))
                        {
                            Actor.AddExitReason(ExitReason.CanceledByScript);
                            return;
                        }
                        if (mFollower.LotCurrent != lotCurrent || !(mFollower.Posture is InRabbitHolePosture))
                        {
                            flag = true;
                            Simulator.Sleep(0u);
                            break;
                        }
                    }
                }

                // This is set only after all followers are inside, and the followers' InRabbitHole
                // loops wait on it.
                HasStarted = true;
            }

            /// <summary>
            /// The leader and each follower call this when a stay ends early, and with no followers
            /// it does nothing. Otherwise it marks the group as canceled, which ends
            /// WaitForFollowers, and gives the reason to the actor. It also gives the reason to
            /// every follower whose current interaction is a follower turn-in; followers doing
            /// anything else are left alone.
            /// </summary>
            public void CancelOnActorAndFollowers(ExitReason reason)
            {
                if (mFollowers == null)
                {
                    return;
                }

                mFollowerHasCanceled = true;
                Actor.AddExitReason(reason);
                foreach (Sim mFollower in mFollowers)
                {
                    TurnInAtRabbitHoleFollower turnInAtRabbitHoleFollower = mFollower.CurrentInteraction as TurnInAtRabbitHoleFollower;
                    if (turnInAtRabbitHoleFollower != null)
                    {
                        mFollower.AddExitReason(reason);
                    }
                }
            }

            /// <summary>
            /// Leader and followers share this, so both report completion the same way: every
            /// completed stay sends the visited-rabbit-hole event, and a gig also sends the
            /// gig-started event.
            /// </summary>
            public static void SendCompletionEvent(Sim actor, RabbitHole target, OpportunityTargetTypes opType)
            {
                EventTracker.SendEvent(EventTypeId.kVisitedRabbitHole, (IActor)actor, (IGameObject)target);
                if (opType == OpportunityTargetTypes.RabbitHoleForGig)
                {
                    EventTracker.SendEvent(EventTypeId.kSimStartedGig, actor);
                }
            }
        }
    }
}

/*
 * Lets a sim at a callbox pick a resident of the callbox's lot and call up, which ends one of
 * three ways: the resident comes down, the caller is buzzed in, or the caller is told the resident
 * is not home. CallUp is added at startup, and its test and its picker both use
 * GetVisitableSimsOnLot; its Run picks the outcome after the callbox animation. RouteToSim is the
 * shared follow-up: it is queued on the sim that must walk over, waits a random tunable delay,
 * routes to within 2 units of its target and waves. CallboxPhoneCall handles the opposite
 * direction, letting a called resident buzz in a visitor or a whole welcome wagon.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Situations;
using Sims3.UI;
using Sims3.UI.ObjectPicker;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.ActorSystems;
using Sims3.SimIFace;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CelebritySystem;

namespace Sims3.Gameplay.Objects.Electronics
{
    public class Callbox : GameObject
    {
        /// <summary>
        /// Drops "Sims3." and turns dots into slashes, giving
        /// "Gameplay/Objects/Electronics/Callbox"; LocalizeString then appends ":" and the entry
        /// name.
        /// </summary>
        private static readonly string sLocalizationKey = ("Sims3.Gameplay.Objects.Electronics".Substring("Sims3.".Length).Replace('.', '/') + "/Callbox");
        public Callbox()
        {
        }
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }
        [TunableAttribute, TunableCommentAttribute("Time in minutes before a sim will come down and greet the player sim.")]
        private static float[] kSimMinutesToWaitUntilComingDown = new float[]{ 4f, 10f };

        [TunableAttribute, TunableCommentAttribute("Time in sim minutes that a callbox phone call will time out if not answered.")]
        public static float kSimMinutesPhoneCallTimeout = 15f;

        public static string kBuzzInSound = "callbox_buzz_in";

        public override void OnStartup()
        {
            this.AddInteraction(CallUp.Singleton);
        }

        public sealed  class RouteToSim : Interaction<Sim, Sim>
        {
            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, RouteToSim>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return Localization.LocalizeString("Gameplay/Excel/Socializing/Action:Greet", new object[]
                    {
                        actor.IsFemale
                    });
                }
            }

            public static readonly InteractionDefinition Singleton = new RouteToSim.Definition();

            /// <summary>
            /// Idles for a random time between the two tunable bounds (4 to 10 minutes by default)
            /// before routing to within 2 units of the target. If routing fails, Run returns false
            /// and no wave plays.
            /// </summary>
            protected override bool Run()
            {
                Actor.LoopIdle();
                DoTimedLoop(RandomUtil.GetFloat(Callbox.kSimMinutesToWaitUntilComingDown[0], Callbox.kSimMinutesToWaitUntilComingDown[1]));
                if (!Actor.RouteToDynamicObjectRadius(Target, 2f, null, new Route.RouteOption[]
                {
                    Route.RouteOption.ContainDynamicObjectPath
                }))
                {
                    return false;
                }
                Actor.PlayReaction(ReactionTypes.Wave, ReactionSpeed.Immediate);
                return true;
            }
        }

        private sealed class CallUp : Interaction<Sim, Callbox>
        {
            public static readonly InteractionDefinition Singleton =
                new CallUp.Definition();

            private sealed class Definition : InteractionDefinition<Sim, Callbox, Callbox.CallUp>
            {
                /// <summary>
                /// Lateness is checked first, so after visiting hours the tooltip reports that it
                /// is too late even when visitable sims exist.
                /// </summary>
                protected override bool Test(Sim a, Callbox target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (VisitSituation.IsTooLateToVisit())
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Callbox.LocalizeString("TooLateToVisit", new object[]
                        {
                            a
                        }));
                        return false;
                    }
                    bool result;
                    if (!Callbox.HasVisitableSimsOnLot(target, a))
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Callbox.LocalizeString("NoVisitableSims", new object[]
                        {
                            a
                        }));
                        result = false;
                    }
                    else
                    {
                        result = true;
                    }
                    return result;
                }

                /// <summary>
                /// NumSelectableRows of 1 allows only one pick, matching Run, which reads only
                /// SelectedObjects[0]; with no visitable sims, listObjs and headers stay null.
                /// </summary>
                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<TabInfo> listObjs, out List<HeaderInfo> headers, out int NumSelectableRows)
                {
                    Sim actor = parameters.Actor as Sim;
                    Callbox callbox = parameters.Target as Callbox;
                    headers = null;
                    listObjs = null;
                    NumSelectableRows = 1;
                    List<SimDescription> visitableSimsOnLot = Callbox.GetVisitableSimsOnLot(callbox, actor);
                    if (visitableSimsOnLot.Count > 0)
                    {
                        base.PopulateSimPicker(ref parameters, out listObjs, out headers, visitableSimsOnLot, false);
                    }
                }
            }

            /// <summary>
            /// Routes to the callbox slot, reads the picked resident, instantiates them on the
            /// callbox's lot if they have no sim, then plays the callbox animation. Every early
            /// false return happens before StandardEntry, so no commodity updates are begun.
            /// </summary>
            protected override bool Run()
            {
                if (SelectedObjects == null)
                {
                    return false;
                }
                if (!Actor.RouteToSlot(Target, Slot.RoutingSlot_0))
                {
                    return false;
                }
                SimDescription simDescription = SelectedObjects[0] as SimDescription;
                if (simDescription == null)
                {
                    return false;
                }
                if (simDescription.CreatedSim == null)
                {
                    simDescription.Instantiate(Target.LotCurrent);
                }
                Sim createdSim = simDescription.CreatedSim;
                StandardEntry();
                BeginCommodityUpdates();
                EnterStateMachine("callbox", "Enter", "x");
                SetActor("callbox", Target);
                AnimateSim("Exit");
                // A resident already instantiated on some other lot skips instantiation and falls
                // through to the not-home notification.
                if (createdSim.LotCurrent == Target.LotCurrent)
                {
                    // A resident with a VirtualLotHome, or one that CelebrityManager keeps from
                    // socializing with the caller, walks down instead of buzzing the caller in; in
                    // a public residential room the lot greeting is skipped, but the walk is still
                    // queued.
                    if (simDescription.VirtualLotHome != null || !CelebrityManager.CanSocialize(Actor, createdSim))
                    {
                        Actor.ShowTNSIfSelectable(TNSNames.CallboxImComingDown, createdSim, Actor, new object[0]);
                        if (!Target.IsInPublicResidentialRoom)
                        {
                            createdSim.GreetSimOnLot(Target.LotCurrent);
                        }
                        // Queued next on the resident with the caller as target, at
                        // RequiredNPCBehavior priority.
                        InteractionInstance interactionInstance = Callbox.RouteToSim.Singleton.CreateInstance(Actor, createdSim, new InteractionPriority(InteractionPriorityLevel.RequiredNPCBehavior), false, true);
                        createdSim.InteractionQueue.AddNext(interactionInstance);
                    }
                    else
                    {
                        Actor.ShowTNSIfSelectable(TNSNames.CallboxComeOnUp, createdSim, Actor, new object[0]);
                        // The caller is let in directly: the resident greets the caller and the
                        // buzz sound plays on the callbox, and no one walks down.
                        createdSim.GreetSimOnMyLotIfPossible(Actor);
                        Audio.StartObjectSound(Target.ObjectId, Callbox.kBuzzInSound, false);
                    }
                }
                else
                {
                    Actor.ShowTNSIfSelectable(TNSNames.CallboxSimNotHome, Target, createdSim, new object[]
                    {
                        createdSim
                    });
                }
                // All three outcomes reach this point, so every StandardEntry is matched by its
                // exit.
                EndCommodityUpdates(true);
                StandardExit();
                return true;
            }
        }
        /// <summary>
        /// A resident qualifies when they are a teen or older, human, outside the asking sim's
        /// household, and either not instantiated or in a different room from the callbox. A
        /// resident standing in the callbox's own room is left out. The list is empty, not null,
        /// when no one qualifies.
        /// </summary>
        public static List<SimDescription> GetVisitableSimsOnLot(Callbox callbox, Sim sim)
        {
            List<SimDescription> list = new List<SimDescription>();
            Lot lotCurrent = callbox.LotCurrent;
            List<SimDescription> allSimDescriptionsThatLiveOnThisLot = lotCurrent.GetAllSimDescriptionsThatLiveOnThisLot();
            foreach (SimDescription current in allSimDescriptionsThatLiveOnThisLot)
            {
                if (current.TeenOrAbove && current.IsHuman && !sim.Household.Contains(current))
                {
                    Sim createdSim = current.CreatedSim;
                    if (createdSim == null || createdSim.RoomId != callbox.RoomId)
                    {
                        list.Add(current);
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// Builds the full list only to test its count.
        /// </summary>
        public static bool HasVisitableSimsOnLot(Callbox callbox, Sim sim)
        {
            return Callbox.GetVisitableSimsOnLot(callbox, sim).Count > 0;
        }
    }

    internal class CallboxPhoneCall : SimPhoneCall
    {
        private SimDescription mCaller;

        private Callbox mCallbox;

        /// <summary>
        /// Set only when the answering sim is selectable, which is why OnClose checks for null.
        /// </summary>
        private StyledNotification mStyledNotification;

        protected CallboxPhoneCall()
        {
        }

        public CallboxPhoneCall(Sim sim, SimDescription caller, Callbox callbox)
            : base(sim)
        {
            this.mCaller = caller;
            this.mCallbox = callbox;
        }
        /// <summary>
        /// A selectable resident gets a notification whose buzz-in and close buttons call OnBuzzIn
        /// and OnClose; an unselectable resident buzzes the visitor in at once.
        /// </summary>
        protected override void OnAnswered()
        {
            if (this.TargetSim.IsSelectable)
            {
                this.mStyledNotification = this.TargetSim.ShowTNSIfSelectable(TNSNames.CallboxVisitorCall, this.mCaller.CreatedSim, null, new StyledNotification.ButtonPressed(this.OnBuzzIn), new StyledNotification.ButtonPressed(this.OnClose), this.TargetSim.IsFemale, this.TargetSim.IsFemale, new object[]
                {
                    this.mCaller.CreatedSim
                });
                return;
            }
            this.OnBuzzIn();
        }
        /// <summary>
        /// A missed call is treated as answered, so the visitor is still buzzed in or offered to
        /// the player.
        /// </summary>
        protected override void OnMissed()
        {
            this.OnAnswered();
        }
        public override PhoneCall.AnswerType GetAnswerType()
        {
            return PhoneCall.AnswerType.JustHangUp;
        }
        /// <summary>
        /// Collects the caller and, if the first welcome wagon situation that contains the caller
        /// is found, every other sim in that wagon. Each collected sim is greeted onto the
        /// resident's lot and given an interaction next in its queue: for a lone visitor, its best
        /// social toward the resident, and otherwise, or when no social is found, a RouteToSim
        /// toward the resident. The notification is closed last.
        /// </summary>
        public void OnBuzzIn()
        {
            Sim createdSim = this.mCaller.CreatedSim;
            if (createdSim != null)
            {
                createdSim.ShowTNSIfSelectable(TNSNames.CallboxComeOnUp, this.TargetSim, createdSim, new object[0]);
            }
            if (this.mCallbox != null && this.TargetSim.IsSelectable)
            {
                Audio.StartObjectSound(this.mCallbox.ObjectId, Callbox.kBuzzInSound, false);
            }
            // True once the caller is found in a welcome wagon; wagon members then skip the
            // best-social search and always get RouteToSim.
            bool flag = false;
            List<Sim> list = new List<Sim>();
            // createdSim is added only when instantiated, so later calls on it can assume the
            // caller exists.
            if (createdSim != null)
            {
                list.Add(createdSim);
            }
            foreach (Situation current in Situation.sAllSituations)
            {
                WelcomeWagonSituation welcomeWagonSituation = current as WelcomeWagonSituation;
                if (welcomeWagonSituation != null && welcomeWagonSituation.Wagon.Contains(createdSim))
                {
                    flag = true;
                    foreach (Sim current2 in welcomeWagonSituation.Wagon)
                    {
                        if (current2 != createdSim)
                        {
                            list.Add(current2);
                        }
                    }
                    break;
                }
            }
            foreach (Sim current3 in list)
            {
                this.TargetSim.GreetSimOnMyLotIfPossible(current3);
                InteractionInstance interactionInstance = null;
                if (!flag)
                {
                    interactionInstance = current3.Autonomy.FindBestSocial(this.TargetSim);
                }
                if (interactionInstance == null)
                {
                    interactionInstance = Callbox.RouteToSim.Singleton.CreateInstance(this.TargetSim, current3, new InteractionPriority(InteractionPriorityLevel.RequiredNPCBehavior), false, true);
                }
                current3.InteractionQueue.AddNext(interactionInstance);
            }
            this.OnClose();
        }
        /// <summary>
        /// Does nothing when no notification was shown, so OnBuzzIn can call it for unselectable
        /// residents too.
        /// </summary>
        public void OnClose()
        {
            if (this.mStyledNotification != null)
            {
                this.mStyledNotification.CloseNow();
            }
        }
    }
}

using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Objects.Rewards
{
    /// <summary>
    /// Inventory object whose fields carry the genie's description, remaining wish count and the
    /// alarm and listener handles that RubLamp, ReturnToLamp and the alarm callback all read and
    /// reset.
    /// </summary>
    public class GenieLamp : GameObject
    {
        #region Attributes
        /// <summary>
        /// Compared in CheckGenieReturnToLampCallback against the minutes since the last social
        /// with the genie; with the default 30, a genie left unengaged for 30 or more Sim minutes
        /// is sent back on the next per-minute check.
        /// </summary>
        [Tunable, TunableComment("Time in Sim minutes that genie checks to see if they go back into their lamp.  Default 30")]
        private static float kTimeToCheckIfGenieReturnsToLamp = 30; //30 Sim Minutes
        #endregion

        #region Methods
        public GenieLamp()
        {
        }

        public override void OnStartup()
        {
            // Makes the lamp a Sim inventory item; DoesNotStack keeps each lamp in its own slot
            // rather than stacking with other lamps.
            AddComponent<ItemComponent>(ItemComponent.SimInventoryItem);
            AddFlags(GameObject.FlagField.DoesNotStack);
            // Both interactions are added to the world and to the inventory so they show whether
            // the lamp is on the lot or carried; each RunFromInventory simply forwards to Run.
            base.AddInteraction(RubLamp.Singleton);
            base.AddInteraction(ReturnToLamp.Singleton);
            base.AddInventoryInteraction(RubLamp.Singleton);
            base.AddInventoryInteraction(ReturnToLamp.Singleton);
        }

        public override bool CanBeSold()
        {
            return false;
        }

        /// <summary>
        /// Cancels a pending GenieCanMakeWishAlarm and resets the handle to invalid so a later
        /// check sees no alarm; does nothing when none is pending.
        /// </summary>
        public void SetGenieCanWishAgain()
        {
            if (GenieCanMakeWishAlarm != AlarmHandle.kInvalidHandle)
            {
                RemoveAlarm(GenieCanMakeWishAlarm);
                GenieCanMakeWishAlarm = AlarmHandle.kInvalidHandle;
            }
        }

        /// <summary>
        /// Adds delta to the wish count and marks that a wish was made, which changes the name from
        /// GetMakeWishInteractionName. Example: from 3 with delta -1 the count becomes 2 and
        /// GenieGrantedWishTNS shows 2; the call that lands on exactly 0 takes the finishing
        /// branch, while any other value, including a negative one, takes the granted branch.
        /// </summary>
        public void AdjustRemainingWishes(Sim a, Sim genie, int delta)
        {
            mHasMadeAWish = true;
            mRemainingWishes += delta;
            if (mRemainingWishes == 0)
            {
                // If the actor holds any of the four release-genie opportunities, the genie is
                // sent back but the lamp stays, no finish TNS is shown and the genie's
                // relationships are kept.
                OpportunityManager opMgr = a.OpportunityManager;
                if (opMgr != null)
                {
                    if ((opMgr.HasOpportunity(OpportunityNames.EP6_ReleaseGenie_FreezeLamp))
                        || (opMgr.HasOpportunity(OpportunityNames.EP6_ReleaseGenie_HeatLamp))
                        || (opMgr.HasOpportunity(OpportunityNames.EP6_ReleaseGenie_TakeUnderground))
                        || (opMgr.HasOpportunity(OpportunityNames.EP6_ReleaseGenie_SummonGenie)))
                    {
                        PlayReturnToLamp();
                        return;
                    }
                }

                // The spent lamp leaves wherever it is: forced out of the actor's inventory, or
                // taken out of the world when it sits on the lot.
                if (InInventory)
                {
                    a.Inventory.RemoveByForce(this);
                }
                else
                {
                    RemoveFromWorld();
                }

                a.ShowTNSIfSelectable(LocalizeString("FinishedWishesTNS", new object[] { }), StyledNotification.NotificationStyle.kSystemMessage, genie.ObjectId, a.ObjectId);
                SimIFace.Audio.StartSound("sting_make_wish_final");
                // The genie is still queued to return after the lamp is removed; PlayReturnToLamp
                // reads only mGenieDescription, which is still set.
                PlayReturnToLamp();

                //get rid of the genie's relationships
                IEnumerable<Relationship> relationships = Relationship.Get(genie);
                if (relationships != null)
                {
                    // Relationships are copied into a list first so removing them does not alter
                    // the sequence being walked.
                    List<Relationship> relationshipsList = new List<Relationship>(relationships);
                    foreach (Relationship relationship in relationshipsList)
                    {
                        if (relationship != null)
                        {
                            Relationship.RemoveRelationship(relationship);
                        }
                    }
                }
            }
            else
            {
                a.ShowTNSIfSelectable(LocalizeString("GenieGrantedWishTNS", new object[] { mRemainingWishes }), StyledNotification.NotificationStyle.kSystemMessage, genie.ObjectId, a.ObjectId);
                SimIFace.Audio.StartSound("sting_make_wish");
            }
        }

        /// <summary>
        /// Puts ReturnToLamp at the front of the genie's queue at RequiredNPCBehavior priority and
        /// returns whether AddNext accepted it. The genie is the actor, so ReturnToLamp.Run takes
        /// its own-genie path instead of re-queuing. Needs mGenieDescription and its CreatedSim to
        /// be non-null, which this method does not check.
        /// </summary>
        public bool PlayReturnToLamp()
        {
            Sim genie = mGenieDescription.CreatedSim;

            InteractionObjectPair iop = new InteractionObjectPair(new GenieLamp.ReturnToLamp.Definition(), this);
            InteractionInstanceParameters parameters = new InteractionInstanceParameters(iop, genie, new InteractionPriority (InteractionPriorityLevel.RequiredNPCBehavior));

            return genie.InteractionQueue.AddNext(GenieLamp.ReturnToLamp.Singleton.CreateInstanceFromParameters (ref parameters));
        }

        /// <summary>
        /// Wording follows the count and whether a wish was made: above 1 with no wish yet gives
        /// FirstWishUse, above 1 after a wish gives SecondWishUse, 1 or less gives FinalWishUse.
        /// With the default 3: 3 gives first, 2 gives second, 1 gives final.
        /// </summary>
        public string GetMakeWishInteractionName()
        {
            if (mRemainingWishes > 1)
            {
                if (!mHasMadeAWish)
                {
                    return LocalizeString("FirstWishUse", new object[] { });
                }
                else
                {
                    return LocalizeString("SecondWishUse", new object[] { });
                }
            }
            else
            {
                return LocalizeString("FinalWishUse", new object[] { });
            }
        }

        /// <summary>
        /// Runs each Sim minute from the alarm set in RubLamp. Once the time since the last social
        /// reaches the tunable, the alarm is removed before queuing so the return is queued only
        /// once; if the genie description or Sim is gone, the alarm is removed so polling stops.
        /// </summary>
        public void CheckGenieReturnToLampCallback()
        {
            if ((mGenieDescription != null) && (mGenieDescription.CreatedSim != null))
            {
                // mTimeSinceLastSocialWithGenie is set when the genie is summoned and refreshed by
                // RubLamp.OnSocialization.
                float elapsedTime = SimClock.ElapsedTime(TimeUnit.Minutes, mTimeSinceLastSocialWithGenie);
                if (elapsedTime >= kTimeToCheckIfGenieReturnsToLamp)
                {
                    RemoveAlarm(CheckGenieReturnToLamp);
                    CheckGenieReturnToLamp = AlarmHandle.kInvalidHandle;
                    PlayReturnToLamp();
                }
            }
            else
            {
                RemoveAlarm(CheckGenieReturnToLamp);
                CheckGenieReturnToLamp = AlarmHandle.kInvalidHandle;
            }
        }
        #endregion

        #region Fields
        /// <summary>
        /// Counted down by AdjustRemainingWishes; only reaching exactly zero ends the lamp.
        /// </summary>
        public int mRemainingWishes = 3; // # of wishes a Genie will grant before going back into lamp
        /// <summary>
        /// Set on the first AdjustRemainingWishes call; only affects the make-wish interaction
        /// name.
        /// </summary>
        private bool mHasMadeAWish = false;
        /// <summary>
        /// Null until the first rub; afterwards kept so later rubs re-instantiate the same genie.
        /// CreatedSim is null while the genie is in the lamp.
        /// </summary>
        public SimDescription mGenieDescription = null; // The genie who stays in the lamp between wishes
        private DateAndTime mTimeSinceLastSocialWithGenie; // Timer to know if the genie should come back to lamp
        /// <summary>
        /// Registered on the genie Sim by RubLamp; set back to invalid by the callback and by
        /// ReturnToLamp.
        /// </summary>
        public AlarmHandle CheckGenieReturnToLamp = AlarmHandle.kInvalidHandle;  // Alarm that checks every minute to see if the genie should return to his lamp.
        public AlarmHandle GenieCanMakeWishAlarm = AlarmHandle.kInvalidHandle;
        /// <summary>
        /// Added by RubLamp for social interaction events and removed and nulled by ReturnToLamp.
        /// </summary>
        private EventListener mGenieSocializingEvent;

        /// <summary>
        /// Substring(6) drops "Sims3." to leave "Gameplay.Objects.Rewards", dots become slashes,
        /// giving "Gameplay/Objects/Rewards/GenieLamp".
        /// </summary>
        private static readonly string sLocalizationKey = "Sims3.Gameplay.Objects.Rewards".Substring(6).Replace('.', '/') + "/GenieLamp";

        #endregion
        #region Localization
        /// <summary>
        /// The key is the prefix, a colon and the name, e.g.
        /// "Gameplay/Objects/Rewards/GenieLamp:CleanLamp".
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }
        /// <summary>
        /// Gendered variant, used for the SummonGenie name with the genie's IsFemale.
        /// </summary>
        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
        }
        #endregion

        #region Interactions
        /// <summary>
        /// Sends the genie back into the lamp; the genie Sim must be the actor for the cleanup to
        /// run, so other actors only hand the interaction over.
        /// </summary>
        public sealed class ReturnToLamp : Interaction<Sim, GenieLamp>
        {
            #region Interaction Methods
            protected override bool RunFromInventory()
            {
                return Run();
            }

            protected override bool Run()
            {
                // When the genie Sim does not exist, Run does nothing and returns false;
                // mGenieDescription itself is not null-checked here.
                if (Target.mGenieDescription.CreatedSim != null)
                {
                    // Just in case the timer runs out while the summoner is still interacting with the lamp..
                    Target.mGenieDescription.CreatedSim.InteractionQueue.CancelAllInteractions();

                    // When someone other than the genie runs this, hand the interaction to the genie.
                    if (Actor.SimDescription != Target.mGenieDescription)
                    {
                        Sim genie = Target.mGenieDescription.CreatedSim;

                        InteractionObjectPair iop = new InteractionObjectPair(new Definition(), Target);
                        InteractionInstanceParameters parameters = new InteractionInstanceParameters(iop, genie, new InteractionPriority (InteractionPriorityLevel.RequiredNPCBehavior));

                        genie.InteractionQueue.AddNext(Singleton.CreateInstanceFromParameters (ref parameters));

                        // This instance ends once the copy is queued; the real work happens when
                        // the genie runs that copy as actor.
                        return true;
                    }

                    StandardEntry(false);

                    BeginCommodityUpdates();

                    Sim genieSim = Target.mGenieDescription.CreatedSim;
                    // The summoner comes from the genie's OccultGenie; if the summoner is dead,
                    // the selected Sim receives the items instead. The cast result is used without
                    // a null check.
                    OccultGenie summonerOccultGenie2 = Target.mGenieDescription.OccultManager.GetOccultType(OccultTypes.Genie) as OccultGenie;
                    Sim summoner2 = summonerOccultGenie2.Summoner.SimDescription.CreatedSim;
                    if (summonerOccultGenie2.Summoner.SimDescription.IsDead)
                    {
                        summoner2 = PlumbBob.SelectedActor;
                    }

                    // Give the Summoner the genie's inventory items.
                    foreach (GameObject obj in genieSim.Inventory.FindAll<GameObject>(false))
                    {
                        // Phones stay with the genie; every other item moves only if TryToRemove
                        // succeeds, and is then force-added to the summoner.
                        if (!(obj is Sims3.Gameplay.Controllers.IPhoneCell))
                        {
                            if (genieSim.Inventory.TryToRemove(obj))
                            {
                                summoner2.Inventory.ForceAdd(obj);
                            }
                        }
                    }

                    // Clap animation, then a one-shot disappear effect on the spine joint, then
                    // the fade-out, in that order.
                    Target.mGenieDescription.CreatedSim.PlaySoloAnimation("a_genie_clap_x", true, Sims3.SimIFace.ProductVersion.EP6);

                    // Create VFX
                    {
                        VisualEffect disappearEffect = VisualEffect.Create("ep6GenieTargetSimDisappear_main");
                        disappearEffect.ParentTo(Target.mGenieDescription.CreatedSim, Sim.FXJoints.Spine0);
                        disappearEffect.SubmitOneShotEffect(VisualEffect.TransitionType.Normal);
                    }

                    Target.mGenieDescription.CreatedSim.FadeOut(false, true);


                    // Destroying the Genie before his relationships are removed will leave behind dangling references.
                    Relationship.RemoveReferencesToSim(Target.mGenieDescription.CreatedSim);

                    // Remove the Alarm for checking if Genie should return to lamp, because we are forcing this.
                    if (Target.CheckGenieReturnToLamp != AlarmHandle.kInvalidHandle)
                    {
                        // The alarm was registered on the genie Sim, so it is removed through that
                        // Sim.
                        Target.mGenieDescription.CreatedSim.RemoveAlarm(Target.CheckGenieReturnToLamp);
                        Target.CheckGenieReturnToLamp = AlarmHandle.kInvalidHandle;
                    }

                    // Commodity updates end, the lamp's use list is cleared and the interaction
                    // exits before the listener is dropped, after which social events no longer
                    // refresh the lamp's timer.
                    EndCommodityUpdates(true);
                    Target.ClearUseList();
                    StandardExit(false, false);

                    if (Target.mGenieSocializingEvent != null)
                    {
                        EventTracker.RemoveListener(Target.mGenieSocializingEvent);
                        Target.mGenieSocializingEvent = null;
                    }

                    return true;
                }

                return false;
            }
            #endregion

            #region Definitions
            /// <summary>
            /// Shared definition registered in OnStartup and used by PlayReturnToLamp.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition();
            public sealed class Definition : InteractionDefinition<Sim, GenieLamp, GenieLamp.ReturnToLamp>
            {
                /// <summary>
                /// Offered only while the genie Sim exists and carries an OccultGenie, and then
                /// only to its summoner or the genie itself, or to any Sim once the summoner is
                /// dead. Example: another household member with a living summoner gets false.
                /// </summary>
                protected override bool Test(Sim a, GenieLamp target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if ((target.mGenieDescription != null) && (target.mGenieDescription.CreatedSim != null))
                    {
                        OccultGenie summonerOccultGenie = target.mGenieDescription.OccultManager.GetOccultType(OccultTypes.Genie) as OccultGenie;
                        if (summonerOccultGenie != null)
                        {
                            if ((summonerOccultGenie.Summoner == a) || (a.SimDescription == target.mGenieDescription))
                            {
                                return true;
                            }

                            if (summonerOccultGenie.Summoner.SimDescription.IsDead)
                            {
                                return true;
                            }
                        }
                    }

                    return false;
                }
            }
            #endregion
        }

        /// <summary>
        /// Summons the genie: picks the lamp up if needed, places a temporary two-person jig by the
        /// actor, routes the actor to its slot, and brings the genie in at the other slot.
        /// </summary>
        private sealed class RubLamp : Interaction<Sim, GenieLamp>
        {
            #region Attributes
            /// <summary>
            /// Used to build the broadcaster in Run; Sims the broadcaster reaches play a startled
            /// reaction through SummonGenieBroadcastCallback.
            /// </summary>
            [Tunable, TunableComment("Broadcaster for summon genie reactions.")]
            private static ReactionBroadcasterParams kSummonGenieBroadcastParams = new ReactionBroadcasterParams();
            #endregion

            #region Members
            private ReactionBroadcaster mSummonGenieBroadcast;
            #endregion

            #region Interaction Methods
            protected override bool RunFromInventory()
            {
                return Run();
            }

            private void SummonGenieBroadcastCallback(Sim s, ReactionBroadcaster broadcaster)
            {
                s.PlayReaction(ReactionTypes.Startled, ReactionSpeed.Immediate);
            }

            /// <summary>
            /// Runs for every social interaction event but refreshes the lamp's timestamp only when
            /// the event's target object is the genie Sim, so socials aimed at the genie postpone
            /// its return. Keep leaves the listener registered until ReturnToLamp removes it.
            /// </summary>
            private ListenerAction OnSocialization(Event e)
            {
                if (Target.mGenieDescription != null)
                {
                    Sim s = e.TargetObject as Sim;
                    if ((s != null) && (s.SimDescription == Target.mGenieDescription))
                    {
                        Target.mTimeSinceLastSocialWithGenie = SimClock.CurrentTime();
                    }
                }

                return ListenerAction.Keep;
            }

            protected override bool Run()
            {
                // A lamp not in the inventory is approached to within 0.7 and picked up with a
                // swipe; a failed route returns before StandardEntry, and a failed pick-up ends
                // updates and exits before returning false.
                if (!Actor.Inventory.Contains(Target))
                {
                    if (!Actor.RouteToObjectRadiusAndCheckInUse(Target, 0.7f))
                    {
                        return false;
                    }
                    StandardEntry();
                    BeginCommodityUpdates();
                    Actor.PlaySoloAnimation("a2o_object_genericSwipe_x", true);
                    if (!Actor.Inventory.TryToAdd(Target))
                    {
                        EndCommodityUpdates(false);
                        StandardExit();
                        return false;
                    }
                }
                else
                {
                    StandardEntry();
                    BeginCommodityUpdates();
                }

                // The jig is made out of world with the actor as its only participant; the finally
                // block destroys it on every path, including failed placement or routing.
                SocialJigTwoPerson onlySim = GlobalFunctions.CreateObjectOutOfWorld(SocialJig.SocialJigMedatorNames.SocialJigTwoPerson.ToString()) as SocialJigTwoPerson;
                onlySim.RegisterParticipants(Actor, null);
                Sim genieSim = null;
                try
                {
                    World.FindGoodLocationParams findGoodLocationParams = new World.FindGoodLocationParams(Actor.Position);
                    // Lets the jig be placed where it would intersect platform walls.
                    findGoodLocationParams.BooleanConstraints |= FindGoodLocationBooleans.AllowIntersectionWithPlatformWalls;
                    if (GlobalFunctions.PlaceAtGoodLocation(onlySim, findGoodLocationParams, true))
                    {
                        Route r = Actor.CreateRoute();
                        r.PlanToSlot(onlySim, onlySim.GetSlotForActor(Actor, true));
                        r.DoRouteFail = true;
                        if (Actor.DoRoute(r))
                        {
                            bool bIsFirstTimeSummonedGenie = false;

                            // Create Broadcaster
                            mSummonGenieBroadcast = new ReactionBroadcaster(Actor, kSummonGenieBroadcastParams, SummonGenieBroadcastCallback);

                            // Return to normal game speed
                            Gameflow.SetGameSpeed(Sims3.SimIFace.Gameflow.GameSpeed.Normal, Gameflow.SetGameSpeedContext.Gameplay);

                            // First rub: CreateGenie builds the genie, kCleanLamp is sent, and
                            // isFirstTime later feeds the summon animation.
                            if (Target.mGenieDescription == null)
                            {
                                Target.mGenieDescription = OccultGenie.CreateGenie(Actor, Target);
                                genieSim = Target.mGenieDescription.CreatedSim;

                                // Tell the event system that we cleaned the Genie Lamp
                                EventTracker.SendEvent(EventTypeId.kCleanLamp, Actor, Target);
                                bIsFirstTimeSummonedGenie = true;
                            }
                            else
                            {
                                // NOTE: CreateGenie is generally instantiating Genie
                                genieSim = Target.mGenieDescription.Instantiate(Vector3.OutOfWorld, false);

                                // Wait till OccultGenie OnAdd, so that we can get legit Relationships.
                                OccultGenie newGenieOccultGenie = null;
                                // Polls with short sleeps until the instantiated genie reports an
                                // OccultGenie, giving up after 120 Sim minutes.
                                DateAndTime timeStarted = SimClock.CurrentTime();
                                do
                                {
                                    // wait for the game to instantiate the Genie.
                                    Simulator.Sleep(10);
                                    newGenieOccultGenie = genieSim.OccultManager.GetOccultType(OccultTypes.Genie) as OccultGenie;

                                } while ((newGenieOccultGenie == null) && (SimClock.ElapsedTime(TimeUnit.Minutes, timeStarted) < 2 * 60)); // Sim Clock 2 Hours, just in case.

                                if (newGenieOccultGenie != null)
                                {
                                    newGenieOccultGenie.SetGenieLampRelations(Actor, genieSim, Target);
                                }
                                else
                                {
                                    // On timeout the genie is destroyed and genieSim stays null,
                                    // so the placement below is skipped.
                                    genieSim.Destroy();
                                    genieSim = null;
                                }
                            }

                            if (genieSim != null)
                            {
                                // The genie is kept faded out while it is added to the world and
                                // put at the jig's second slot facing along it, then faded in
                                // after the summon animation.
                                genieSim.FadeOut(false, false, 0f);
                                genieSim.GreetSimOnLot(Actor.LotCurrent);
                                genieSim.AddToWorld();
                                Slot slot = onlySim.GetSlotForActor(genieSim, false);
                                genieSim.SetPosition(onlySim.GetSlotPosition(slot));
                                genieSim.SetForward(onlySim.GetForwardOfSlot(slot));
                                // A temporary lamp is created out of world to act as "lamp" in the
                                // summon state machine, then destroyed once the animation
                                // finishes.
                                IGameObject lamp = GlobalFunctions.CreateObject("GenieLamp", ProductVersion.EP6, Vector3.OutOfWorld, 0, Vector3.UnitZ, null, null);
                                if (!(lamp as GameObject).IsActorUsingMe(Actor))
                                {
                                    (lamp as GameObject).AddToUseList(Actor);
                                }
                                EnterStateMachine("GenieLampSummon", "Enter", "x");
                                SetActor("lamp", lamp);
                                SetParameter("isFirstTime", bIsFirstTimeSummonedGenie);
                                AnimateSim("Exit");
                                (lamp as GameObject).Destroy();
                                genieSim.FadeIn();

                                VisualEffect effect = VisualEffect.Create("ep6GenieAppearSmoke_main");
                                effect.SetPosAndOrient(genieSim.Position, Vector3.UnitX, Vector3.UnitZ);
                                effect.SubmitOneShotEffect(VisualEffect.TransitionType.Normal);

                                // If the Sim is on the opportunity to summon and free the Genie, release him now.
                                OpportunityManager opportunityManager = Actor.OpportunityManager;
                                // With the summon-and-release opportunity, the genie is freed at
                                // once: no listener or return alarm is set, the opportunity is
                                // cleared if it is the last special one, and the lamp is removed.
                                if ((opportunityManager != null) && (opportunityManager.HasOpportunity(OpportunityNames.EP6_ReleaseGenie_SummonGenie)))
                                {
                                    // Figure out if the Genie is a valid OccultGenie type.
                                    OccultGenie summonerOccultGenie = genieSim.OccultManager.GetOccultType(OccultTypes.Genie) as OccultGenie;
                                    if (summonerOccultGenie == null)
                                    {
                                        genieSim.Destroy();
                                        genieSim = null;
                                    }
                                    else
                                    {
                                        summonerOccultGenie.OnFreedFromLamp(Actor, genieSim, true);

                                        if (opportunityManager.GetLastOpportunity(OpportunityCategory.Special) == OpportunityNames.EP6_ReleaseGenie_SummonGenie)
                                        {
                                            opportunityManager.ClearLastOpportunity(OpportunityCategory.Special);
                                        }

                                        EventTracker.SendEvent(EventTypeId.kGrantedWishToFreeGenie, Actor, Target);

                                        if (Target.InInventory)
                                        {
                                            Actor.Inventory.RemoveByForce(Target);
                                            // A lamp on the hand tool is also taken out of the
                                            // world after leaving the inventory.
                                            if (Target.IsOnHandTool)
                                            {
                                                Target.RemoveFromWorld();
                                            }
                                        }
                                        else
                                        {
                                            Target.RemoveFromWorld();
                                        }

                                        EnterStateMachine("FreeTheGenie", "Enter", "x");
                                        SetActor("x", genieSim);
                                        AnimateSim("Exit");
                                    }
                                }
                                else
                                {
                                    // Onward with Normal Genie Lamp Summon.
                                    Target.mGenieSocializingEvent = EventTracker.AddListener(EventTypeId.kSocialInteraction, new ProcessEventDelegate(OnSocialization));

                                    Target.CheckGenieReturnToLamp = genieSim.AddAlarmRepeating(1.0f, TimeUnit.Minutes, Target.CheckGenieReturnToLampCallback, "Genie Check to return to lamp", AlarmType.AlwaysPersisted);
                                    // The timer starts at summon time, so the first return check
                                    // counts from now.
                                    Target.mTimeSinceLastSocialWithGenie = SimClock.CurrentTime();
                                }
                            }
                        }
                    }
                }
                finally
                {
                    onlySim.Destroy();
                }
                EndCommodityUpdates(true);
                // Passes whether no genie was produced to both exit flags; Run returns true either
                // way once past the pick-up.
                StandardExit(genieSim == null, genieSim == null);
                return true;
            }

            /// <summary>
            /// Disposes the broadcaster when the interaction ends so the startled reactions stop;
            /// the null check covers runs that never created it.
            /// </summary>
            public override void Cleanup()
            {
                base.Cleanup();
                if (mSummonGenieBroadcast != null)
                {
                    mSummonGenieBroadcast.Dispose();
                    mSummonGenieBroadcast = null;
                }
            }
            #endregion

            #region Definitions
            public static readonly InteractionDefinition Singleton = new Definition();
            private sealed class Definition : InteractionDefinition<Sim, GenieLamp, RubLamp>
            {
                protected override bool Test(Sim a, GenieLamp target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Offered only while no genie Sim is out, either never summoned or back in the
                    // lamp, and the actor lacks the Ensorcelled buff.
                    return ((target.mGenieDescription == null || target.mGenieDescription.CreatedSim == null) && !(a.BuffManager.HasElement(BuffNames.Ensorcelled)));
                }

                protected override string GetInteractionName(Sim actor, GenieLamp target, InteractionObjectPair iop)
                {
                    // Before the first summon the lamp offers CleanLamp; afterwards the gendered
                    // SummonGenie name.
                    if (target.mGenieDescription != null)
                    {
                        return LocalizeString(target.mGenieDescription.IsFemale, "SummonGenie", new object[] { });
                    }
                    else
                    {
                        return LocalizeString("CleanLamp", new object[] { });
                    }
                }
            }
            #endregion
        }
        #endregion
    }
}
namespace Sims3.Gameplay.Objects.Miscellaneous {
    using System;
    using System.Collections.Generic;
    using Sims3.Gameplay.Abstracts;
    using Sims3.Gameplay.Actors;
    using Sims3.Gameplay.Interfaces;
    using Sims3.Gameplay.UI;
    using Sims3.SimIFace;
    using Sims3.SimIFace.CustomContent;

    // Summary:
    //     An Object that the Sims can throw rubish into.
    public abstract class RecycleBin : GameObject, IAcceptsGarbage, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent {
        #region Attributes
        /// <summary>
        /// Caps TrashUnitsUsed: with the default 8, setting 10 stores 8.
        /// </summary>
        [Tunable]
        [TunableComment("Description: This is the amount of stuff that the bin can hold, once it hits this you can add more stuff but when you empty it you only get this much out")]
        private static int kRecycleBinCapacity = 8; // Maximum amounts of stuff allowed in the recycle bin
        #endregion

        #region Members
        /// <summary>
        /// Read and written through TrashUnitsUsed so each change refreshes the geometry state.
        /// </summary>
        int mTrashUnits = 0;
        #endregion

        #region Properties
        /// <summary>
        /// Each concrete bin supplies its own route-enter slots.
        /// </summary>
        public abstract Slot[] RouteEnterSlots { get; }

        /// <summary>
        /// Returns the nearest bin to the Sim, skipping any in ignoreList.
        /// </summary>
        public static RecycleBin FindBestRecycleBin(Sim sim, List<RecycleBin> ignoreList)
        {
            return GlobalFunctions.GetClosestObject<RecycleBin>(sim, false, true, ignoreList, null);
        }

        /// <summary>
        /// Routing and the state machine are delegated to Trashcan's static helpers with this bin
        /// passed in.
        /// </summary>
        public bool RouteToCan(Sim sim, bool checkInUse)
        {
            return Trashcan.RouteToCan(sim, this, checkInUse);
        }

        public StateMachineClient GetStateMachine(Sim s, bool enterBroken)
        {
            return Trashcan.GetStateMachine(s, this, "recyclebin", "trashcan", enterBroken);
        }

        /// <summary>
        /// Only RecycleBinOutdoor instances report a lid.
        /// </summary>
        public bool HasLid()
        {
            return this is RecycleBinOutdoor;
        }

        /// <summary>
        /// Returns false on every call.
        /// </summary>
        public bool CheckForBreakage(Sim sim)
        {
            return false;
        }
        #endregion

        #region Protected Methods
        protected RecycleBin()
            : base()
        { }
        #endregion

        public int TrashUnitsUsed
        {
            get
            {
                return mTrashUnits;
            }
            set
            {
                // Only the upper bound is applied: 9 becomes 8 at the default capacity, while
                // smaller values are stored as given; geometry then follows the stored count.
                mTrashUnits = Math.Min(value, kRecycleBinCapacity);
                UpdateGeometryState();
            }
        }

        public void EventCallbackRemoveLid(StateMachineClient sender, IEvent evt)
        { }

        public void EventCallbackAddLid(StateMachineClient sender, IEvent evt)
        { }

        /// <summary>
        /// The base bin returns false; subclasses may override.
        /// </summary>
        public virtual bool CanBeEmptiedNowBySim(Sim s, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return false;
        }

        public bool IsTippedOver
        {
            // The base bin never reports being tipped over or full, and reports a capacity of -1,
            // whatever TrashUnitsUsed holds.
            get { return false; }
        }

        public void PickUpCan(Sim s, StateMachineClient smc)
        { }

        public bool IsCanFull()
        {
            return false;
        }

        public int TrashUnitCapacity
        {
            get { return -1; }
        }
        public override void OnStartup()
        {
            // The bin offers only FreakOutAtObject here.
            AddInteraction(Sim.FreakOutAtObject.Singleton);
        }

        public override bool HandToolAllowDragDrop(IGameObject objectToDrop)
        {
            // Accepts a dragged object only when it is throw-awayable and marked recycleable.
            IThrowAwayable throwAwayable = objectToDrop as IThrowAwayable;
            return ((throwAwayable != null) && throwAwayable.IsRecycleable);
        }

        public override void OnHandToolDragDrop()
        {
            //Destroy the trash 
            TrashUnitsUsed++;
            IGameObject trash = LiveDragHelperModel.Singleton.ConsumeDraggedObjectsTopObject(true);
            trash.Destroy();
        }

        public void UpdateGeometryState()
        {
            // Any count above zero shows Full; zero or less shows Empty.
            if (TrashUnitsUsed > 0)
            {
                SetStateFull();
            }
            else
            {
                SetStateEmpty();
            }
        }

        public void SetStateFull()
        {
            SetGeometryState("Full");
        }

        public void SetStateEmpty()
        {
            SetGeometryState("Empty");
        }
    }
}

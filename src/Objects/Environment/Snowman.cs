/*
 * Models a snowman object and every sim and pet interaction around it: building it alone, with a
 * helper, or from a social; destroying it; pets scratching or chewing it; autonomous and debug
 * entry points; and melting driven by world weather events. A build starts when MakeSnowman.Run
 * places an invisible mound through CreateAndPlaceSnowman. The builder's LoopCallback then counts
 * down mTimeToNextState, and animation events call SetVisualState to advance one tier at a time.
 * At the props stage FinalizeSnowmanType settles the type, and the sim's known types, kept as bit
 * flags on its SimDescription, are updated. mCurrentState is the shared state: it gates which
 * interactions pass their tests and selects the model, footprint and melting transitions.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.StoryProgression;
using Sims3.Gameplay.Utilities;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Objects;
using Sims3.UI;
using ObjectPicker = Sims3.UI.ObjectPicker;
using Vector3 = Sims3.SimIFace.Vector3;
using StyledNotification = Sims3.UI.StyledNotification;
using PlantHeight = Sims3.Gameplay.Objects.Gardening.PlantHeight;

namespace Sims3.Gameplay.Objects.Environment
{
    /// <summary>
    /// Snowman state lives in mCurrentState and mSnowmanType and only changes through
    /// SetVisualState and the type assignments below. Every interaction test and every melting step
    /// reads these fields.
    /// </summary>
    public class Snowman : GameObject
    {
        /// <summary>
        /// Targets a GameObject rather than a Snowman so one definition covers both cases. A
        /// terrain hit starts a new snowman, and a hit on an existing Snowman continues or helps
        /// with it.
        /// </summary>
        public class MakeSnowman : InteractionGameObjectHit<Sim, GameObject>
        {
            /// <summary>
            /// Besides offering the build entries, this definition answers ask-to-join requests. A
            /// sim who joins someone who is building is handed the same interaction aimed at that
            /// sim's snowman.
            /// </summary>
            private sealed class Definition : InteractionDefinition<Sim, GameObject, Snowman.MakeSnowman>, Sim.IAskToJoinCustomIOP, Sim.IAskToJoinCustomTest
            {
                /// <summary>
                /// Type the sim asked for. Random leaves the choice to FinalizeSnowmanType when
                /// props are added.
                /// </summary>
                public Snowman.SnowmanType ChosenType;
                /// <summary>
                /// Set on the entry offered for an existing snowman, where the sim continues or
                /// helps rather than starting fresh.
                /// </summary>
                public bool IsContinuation;
                /// <summary>
                /// Set on the single entry offered to a sim that knows no snowman types yet.
                /// </summary>
                public bool IsFirstTime;
                /// <summary>
                /// Used by Singleton: a random, non-continuation, non-first-time entry.
                /// </summary>
                public Definition()
                {
                    ChosenType = Snowman.SnowmanType.Random;
                    IsContinuation = false;
                    IsFirstTime = false;
                }
                public Definition(Snowman.SnowmanType chosenType, bool isContinuation, bool isFirstTime)
                {
                    ChosenType = chosenType;
                    IsContinuation = isContinuation;
                    IsFirstTime = isFirstTime;
                }
                /// <summary>
                /// Any non-snowman target passes here, because terrain checks happen in the other
                /// Test overload. For a snowman the build must still be unfinished (Nothing through
                /// TopComplete), with at most one sim already using it and the actor not among
                /// them. An autonomous sim is also kept off a snowman whose single user, or single
                /// sim still routing to it, is running a user-directed build.
                /// </summary>
                protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    Snowman snowman = target as Snowman;
                    if (snowman != null)
                    {
                        if (!snowman.IsPartiallyCompleted())
                        {
                            return false;
                        }
                        // UseCount of two means a builder and a helper are already present, so a
                        // third sim is refused.
                        if (snowman.UseCount >= 2 || target.ActorsUsingMe.Contains(a))
                        {
                            return false;
                        }
                        if (isAutonomous)
                        {
                            Snowman.MakeSnowman makeSnowman = null;
                            // ActorsUsingMe covers sims that have arrived. RoutingReferenceList
                            // covers a sim still walking to its slot, because Run adds sims to the
                            // use list only after routing.
                            if (snowman.ActorsUsingMe.Count == 1)
                            {
                                makeSnowman = (snowman.ActorsUsingMe[0].CurrentInteraction as Snowman.MakeSnowman);
                            }
                            else if (snowman.RoutingReferenceList != null && snowman.RoutingReferenceList.Count == 1)
                            {
                                makeSnowman = (snowman.RoutingReferenceList[0].CurrentInteraction as Snowman.MakeSnowman);
                            }
                            // A player-directed build is protected from autonomous joiners.
                            // Another autonomous build is not.
                            if (makeSnowman != null && !makeSnowman.Autonomous)
                            {
                                return false;
                            }
                        }
                    }
                    return true;
                }
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Bad hit points such as water, indoors or an ungreeted residential lot fail
                    // here with a specific result before the per-sim test runs.
                    InteractionTestResult interactionTestResult = Snowman.SharedTerrainTests(ref parameters);
                    if (InteractionDefinitionUtilities.IsPass(interactionTestResult))
                    {
                        return base.Test(ref parameters, ref greyedOutTooltipCallback);
                    }
                    return interactionTestResult;
                }
                /// <summary>
                /// Continuation and first-time entries appear directly in the pie menu. Entries for
                /// a chosen type sit under a shared submenu path.
                /// </summary>
                public override string[] GetPath(bool isFemale)
                {
                    if (this.IsFirstTime || this.IsContinuation)
                    {
                        return new string[0];
                    }
                    return new string[]
					{
						Snowman.LocalizeString(isFemale, "MakeSnowmanPath", new object[0])
					};
                }
                protected override string GetInteractionName(Sim actor, GameObject target, InteractionObjectPair iop)
                {
                    // The key is built from the enum name, so ChosenType Evil gives "MakeEvil" and
                    // Random gives "MakeRandom". These keys must exist in the localization table
                    // under sLocalizationKey.
                    string text = "Make" + this.ChosenType.ToString();
                    if (this.IsContinuation)
                    {
                        // On an existing snowman the label reads as helping when someone is
                        // already building, and as continuing an abandoned snowman when no one is.
                        if (target.ActorsUsingMe.Count > 0)
                        {
                            text = "HelpBuild";
                        }
                        else
                        {
                            text = "Continue";
                        }
                    }
                    else if (this.IsFirstTime)
                    {
                        text = "MakeSnowman";
                    }
                    return Snowman.LocalizeString(actor.IsFemale, text, new object[0]);
                }
                /// <summary>
                /// On a snowman this offers one continuation entry with its current type. On
                /// terrain, a sim with no known types gets one first-time Random entry. Otherwise
                /// the sim gets one entry per known type plus a Random entry; for example, a sim
                /// knowing Classic and Evil sees three entries.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, GameObject target, List<InteractionObjectPair> results)
                {
                    Snowman snowman = target as Snowman;
                    if (snowman != null)
                    {
                        results.Add(new InteractionObjectPair(new Snowman.MakeSnowman.Definition(snowman.mSnowmanType, true, false), iop.Target));
                        return;
                    }
                    if (actor.SimDescription.KnownSnowmanTypes == Snowman.SnowmanFlagType.None)
                    {
                        results.Add(new InteractionObjectPair(new Snowman.MakeSnowman.Definition(Snowman.SnowmanType.Random, false, true), iop.Target));
                        return;
                    }
                    List<Snowman.SnowmanType> knownSnowmanTypesFromSim = Snowman.GetKnownSnowmanTypesFromSim(actor);
                    using (List<Snowman.SnowmanType>.Enumerator enumerator = knownSnowmanTypesFromSim.GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            Snowman.SnowmanType current = enumerator.Current;
                            results.Add(new InteractionObjectPair(new Snowman.MakeSnowman.Definition(current, false, false), iop.Target));
                        }
                    }
                    results.Add(new InteractionObjectPair(new Snowman.MakeSnowman.Definition(Snowman.SnowmanType.Random, false, false), iop.Target));
                }
                /// <summary>
                /// The sim already building is the actor when asking to join and the target
                /// otherwise. The join is the default Singleton aimed at that sim's snowman, so the
                /// joiner's Test and AddInteractions take the snowman path. This relies on
                /// AskToJoinTest having found a MakeSnowman with a snowman.
                /// </summary>
                public InteractionObjectPair GetInteractionForJoin(IActor actor, Sim target, InteractionObjectPair interactionToJoin, bool isAskToJoin)
                {
                    Sim sim = isAskToJoin ? (actor as Sim) : target;
                    Snowman.MakeSnowman makeSnowman = sim.CurrentInteraction as Snowman.MakeSnowman;
                    Snowman snowmanToJoin = makeSnowman.mSnowman;
                    return new InteractionObjectPair(Snowman.MakeSnowman.Singleton, snowmanToJoin);
                }
                /// <summary>
                /// Joining is allowed only while the relevant sim's current interaction is a
                /// MakeSnowman whose Run has already bound a snowman.
                /// </summary>
                public bool AskToJoinTest(Sim actor, Sim target, InteractionObjectPair interaction, bool isAskToJoin)
                {
                    Sim sim = isAskToJoin ? actor : target;
                    Snowman.MakeSnowman makeSnowman = sim.CurrentInteraction as Snowman.MakeSnowman;
                    return makeSnowman != null && makeSnowman.mSnowman != null;
                }
            }
            public static readonly InteractionDefinition Singleton = new Snowman.MakeSnowman.Definition();
            /// <summary>
            /// Bound in Run. It is either the targeted snowman or one newly created, and Cleanup
            /// clears it when it destroys an empty mound.
            /// </summary>
            private Snowman mSnowman;
            /// <summary>
            /// Sim time of the builder's last progress tick. LoopCallback measures elapsed time
            /// from here and then resets it.
            /// </summary>
            private DateAndTime mStartTime;
            /// <summary>
            /// A helper never advances the timer or tiers; it only plays waiting or helper loops.
            /// It is preset by PushMakeSnowmanOnSims, otherwise computed in Run.
            /// </summary>
            public bool IsHelper;
            /// <summary>
            /// When set, Run keeps the IsHelper value chosen by the pusher instead of deriving it
            /// from who is already at the snowman.
            /// </summary>
            public bool PushedFromSocial;
            /// <summary>
            /// Set by FinalizeSnowmanType when the type came from the discovery candidates, so Run
            /// shows the learned-type notification.
            /// </summary>
            private bool mLearnedNewType;
            /// <summary>
            /// True while a helper is playing the wait loop on a mound with no tier yet.
            /// LoopCallback restarts its animation once a tier appears.
            /// </summary>
            private bool mHelperWaiting;
            public override ThumbnailKey GetIconKey()
            {
                return new ThumbnailKey(ResourceKey.CreatePNGKey("iq_snowman", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP8)), ThumbnailSize.Large);
            }
            public override string GetInteractionName()
            {
                return Snowman.LocalizeString(base.Actor.IsFemale, "MakeSnowman", new object[0]);
            }
            /// <summary>
            /// Without a Snowman target, a new snowman is placed at the clicked point, or at the
            /// actor's position when autonomous. The actor then routes to its slot, joins the use
            /// list and runs the looping state machine. If the loop ends with props added, the type
            /// is recorded as known. The loop result is returned, and placement or routing failure
            /// returns false.
            /// </summary>
            protected override bool Run()
            {
                Snowman.MakeSnowman.Definition definition = base.InteractionDefinition as Snowman.MakeSnowman.Definition;
                this.mSnowman = (base.Target as Snowman);
                if (this.mSnowman == null)
                {
                    Vector3 pos = base.Autonomous ? base.Actor.Position : base.Hit.mPoint;
                    Vector3 fwd = base.Actor.ForwardVector;
                    if (!Snowman.MakeSnowman.CreateAndPlaceSnowman(definition.ChosenType, pos, fwd, out this.mSnowman, base.Actor.HasTrait(TraitNames.AllWeatherChampion)))
                    {
                        // Only user-directed attempts report lack of space. Autonomous failures
                        // fail quietly.
                        if (!base.Autonomous)
                        {
                            base.Actor.ShowTNSIfSelectable(TNSNames.NotEnoughSpaceToBuildSnowman);
                        }
                        return false;
                    }
                }
                if (this.PushedFromSocial)
                {
                    // The pushed pair was linked when queued. The link is dropped here, and
                    // IsHelper keeps the value the pusher assigned.
                    this.LinkedInteractionInstance = null;
                }
                else
                {
                    // Without a push, the first sim at the snowman is the builder and anyone
                    // arriving while it is in use is the helper.
                    this.IsHelper = (this.mSnowman.ActorsUsingMe.Count > 0);
                }
                // Builder and helper use different slots, and child-or-younger sims use their own
                // pair of slots, so four routing slots exist in all.
                Slot slot = (Slot)(this.IsHelper ? 824351309u : 824351308u);
                if (base.Actor.SimDescription.ChildOrBelow)
                {
                    slot = (Slot)(this.IsHelper ? 824351304u : 824351311u);
                }
                if (!base.Actor.RouteToSlot(this.mSnowman, slot, false, this.mSnowman.ObjectId))
                {
                    return false;
                }
                // Added only after routing succeeds, so UseCount and ActorsUsingMe count sims that
                // are physically at the snowman. Test, IsHelper and the helper multiplier read
                // these.
                this.mSnowman.AddToUseList(base.Actor);
                base.EnterStateMachine("Snowman", "Enter", "x");
                base.SetActor("snowman", this.mSnowman);
                // True when at least the bottom tier already exists, so the state machine can skip
                // the start of the build.
                base.SetParameter("isContinuation", this.mSnowman.mCurrentState != Snowman.SnowmanState.Nothing);
                // Helpers use the "_1" IK variant to match their separate slot.
                base.SetParameter("IKSuffix", this.IsHelper ? "_1" : "");
                // Synchronises the height parameter for every sim already using the snowman, not
                // just this actor.
                this.UpdateStateMachineHeightParam(this.mSnowman.mCurrentState);
                base.Actor.RegisterGroupTalk();
                base.BeginCommodityUpdates();
                this.StartAnimating();
                // Runs until an exit reason appears. LoopCallback adds Finished when props are
                // added or when a helper is left alone.
                bool flag = base.DoLoop(ExitReason.Default, new InteractionInstance.InsideLoopFunction(this.LoopCallback), base.mCurrentStateMachine);
                base.EndCommodityUpdates(flag);
                base.Actor.UnregisterGroupTalk();
                base.AnimateSim("Exit");
                // Only a finished snowman teaches its type. Setting the flag again for an already
                // known type changes nothing.
                if (this.mSnowman.mCurrentState == Snowman.SnowmanState.PropsAdded)
                {
                    Snowman.UpdateKnownSnowmanTypesForSim(base.Actor, this.mSnowman.mSnowmanType);
                    if (this.mLearnedNewType)
                    {
                        string text = Snowman.LocalizeString(base.Actor.IsFemale, "Learned" + this.mSnowman.mSnowmanType, new object[]
						{
							base.Actor
						});
                        base.Actor.ShowTNSIfSelectable(text, StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, this.mSnowman.ObjectId);
                    }
                }
                // Removed here on the normal path. Cleanup repeats the check for runs that end
                // early.
                this.mSnowman.RemoveFromUseList(base.Actor);
                return flag;
            }
            /// <summary>
            /// Covers interrupted runs too: the actor leaves the use list if still on it. A snowman
            /// still at Nothing with no users is destroyed, so a mound that never reached its first
            /// tier is not left behind.
            /// </summary>
            public override void Cleanup()
            {
                if (this.mSnowman != null)
                {
                    if (this.mSnowman.ActorsUsingMe.Contains(base.Actor))
                    {
                        this.mSnowman.RemoveFromUseList(base.Actor);
                    }
                    if (this.mSnowman.mCurrentState == Snowman.SnowmanState.Nothing && this.mSnowman.ActorsUsingMe.Count == 0)
                    {
                        this.mSnowman.Destroy();
                        this.mSnowman = null;
                    }
                }
                base.Cleanup();
            }
            /// <summary>
            /// The helper plays the wait loop while nothing is built, otherwise the helper loop.
            /// The builder registers the handler for event 100 only on a fresh mound, a persistent
            /// handler for event 101, starts the loop for the current tier and resets the progress
            /// clock.
            /// </summary>
            private void StartAnimating()
            {
                if (this.IsHelper)
                {
                    if (this.mSnowman.mCurrentState == Snowman.SnowmanState.Nothing)
                    {
                        this.mHelperWaiting = true;
                        base.AnimateSim("Loop Wait");
                        return;
                    }
                    this.mHelperWaiting = false;
                    base.AnimateSim("Loop Helper");
                    return;
                }
                else
                {
                    if (this.mSnowman.mCurrentState == Snowman.SnowmanState.Nothing)
                    {
                        // Event 100 makes the mound visible. It is needed only when the build
                        // starts from Nothing, because SetVisualState hides that state.
                        base.AddOneShotScriptEventHandler(100u, new SacsEventHandler(this.OnAnimationEvent));
                    }
                    // Every later event 101 advances the snowman one state, so the handler stays
                    // registered for the whole loop.
                    base.AddPersistentScriptEventHandler(101u, new SacsEventHandler(this.OnAnimationEvent));
                    base.AnimateSim(this.GetAnimLoopName(this.mSnowman.mCurrentState));
                    this.mStartTime = SimClock.CurrentTime();
                    return;
                }
            }
            /// <summary>
            /// Nothing and BottomComplete share the bottom loop. PropsAdded resolves the final type
            /// before naming the props animation, so the colour parameter and effects are set
            /// before it plays. Other states yield an empty name.
            /// </summary>
            private string GetAnimLoopName(Snowman.SnowmanState state)
            {
                string empty = string.Empty;
                switch (state)
                {
                    case Snowman.SnowmanState.Nothing:
                    case Snowman.SnowmanState.BottomComplete:
                        empty = "Loop Bottom";
                        break;
                    case Snowman.SnowmanState.MiddleComplete:
                        empty = "Loop Middle";
                        break;
                    case Snowman.SnowmanState.TopComplete:
                        empty = "Loop Top";
                        break;
                    case Snowman.SnowmanState.PropsAdded:
                        this.FinalizeSnowmanType();
                        empty = "Add Props";
                        break;
                }
                return empty;
            }
            /// <summary>
            /// Minutes of patting before the next tier, taken from the regular or All Weather
            /// Champion table. Nothing and BottomComplete both read index 0, so a regular sim gets
            /// 10 minutes both when the mound is placed and when the bottom tier is reached, and a
            /// champion gets 8. States after TopComplete return 0.
            /// </summary>
            private static int GetTimeToNextTier(Snowman.SnowmanState state, bool isAllWeatherChampion)
            {
                switch (state)
                {
                    case Snowman.SnowmanState.Nothing:
                    case Snowman.SnowmanState.BottomComplete:
                        if (!isAllWeatherChampion)
                        {
                            return Snowman.kPatSnowmanTime[0];
                        }
                        return Snowman.kPatSnowmanTimeAllWeatherChamp[0];
                    case Snowman.SnowmanState.MiddleComplete:
                        if (!isAllWeatherChampion)
                        {
                            return Snowman.kPatSnowmanTime[1];
                        }
                        return Snowman.kPatSnowmanTimeAllWeatherChamp[1];
                    case Snowman.SnowmanState.TopComplete:
                        if (!isAllWeatherChampion)
                        {
                            return Snowman.kPatSnowmanTime[2];
                        }
                        return Snowman.kPatSnowmanTimeAllWeatherChamp[2];
                }
                return 0;
            }
            /// <summary>
            /// Event 100 fades the snowman fully visible at once. Any other event registered here
            /// advances the state by one and updates every user's height parameter to match.
            /// </summary>
            public void OnAnimationEvent(StateMachineClient sender, IEvent evt)
            {
                if (evt.EventId == 100u)
                {
                    this.mSnowman.SetOpacity(1f, 0f);
                    return;
                }
                Snowman.SnowmanState state = this.mSnowman.mCurrentState + 1;
                this.mSnowman.SetVisualState(state);
                this.UpdateStateMachineHeightParam(state);
            }
            /// <summary>
            /// Maps tiers to the PlantHeight values the animation uses: short for Nothing and
            /// Bottom, medium for Middle, tall from Top onward. The value is pushed to every sim
            /// using the snowman whose current interaction is a MakeSnowman with a state machine,
            /// so builder and helper stay aligned.
            /// </summary>
            private void UpdateStateMachineHeightParam(Snowman.SnowmanState snowmanState)
            {
                PlantHeight plantHeight = PlantHeight.ShortFacingCamera;
                switch (snowmanState)
                {
                    case Snowman.SnowmanState.MiddleComplete:
                        plantHeight = PlantHeight.Medium;
                        break;
                    case Snowman.SnowmanState.TopComplete:
                    case Snowman.SnowmanState.PropsAdded:
                        plantHeight = PlantHeight.Tall;
                        break;
                    default:
                        plantHeight = PlantHeight.ShortFacingCamera;
                        break;
                }
                foreach (Sim current in this.mSnowman.ActorsUsingMe)
                {
                    Snowman.MakeSnowman makeSnowman = current.CurrentInteraction as Snowman.MakeSnowman;
                    if (makeSnowman != null && makeSnowman.mCurrentStateMachine != null)
                    {
                        makeSnowman.mCurrentStateMachine.SetParameter("snowmanHeight", plantHeight);
                    }
                }
            }
            /// <summary>
            /// Called on every loop tick. A helper finishes when props are added, takes over when
            /// left alone, or leaves the wait loop once a tier appears. The builder subtracts
            /// elapsed minutes from the shared timer, multiplied by
            /// kTimeProgressMultiplierForHelper when another sim is present. When the timer runs
            /// out, the builder starts the next tier's animation or finishes the snowman.
            /// </summary>
            private void LoopCallback(StateMachineClient smc, InteractionInstance.LoopData loopData)
            {
                if (this.IsHelper)
                {
                    if (this.mSnowman.mCurrentState == Snowman.SnowmanState.PropsAdded)
                    {
                        // Recorded so the helper, like the maker, is treated as an owner by the
                        // destroy test, reactions and scoring.
                        this.mSnowman.mHelperSimID = base.Actor.SimDescription.SimDescriptionId;
                        base.Actor.AddExitReason(ExitReason.Finished);
                    }
                    else if (this.mSnowman.ActorsUsingMe.Count == 1)
                    {
                        base.Actor.AddExitReason(ExitReason.Finished);
                        Snowman.MakeSnowman.Definition interactionDefinition = new Snowman.MakeSnowman.Definition(this.mSnowman.mSnowmanType, true, false);
                        base.Actor.InteractionQueue.TryPushAsContinuation(this, interactionDefinition, this.mSnowman);
                    }
                    else if (this.mHelperWaiting && this.mSnowman.mCurrentState != Snowman.SnowmanState.Nothing)
                    {
                        this.StartAnimating();
                    }
                }
                else
                {
                    DateAndTime t = SimClock.CurrentTime() - this.mStartTime;
                    float num = t.Minute;
                    // With a builder and a helper present, the elapsed minutes are tripled at the
                    // default multiplier of 3 before being subtracted.
                    if (this.mSnowman.UseCount > 1)
                    {
                        num *= Snowman.kTimeProgressMultiplierForHelper;
                    }
                    // Each tick subtracts only the time since the last tick, because mStartTime is
                    // reset afterwards on every path that continues building.
                    this.mSnowman.mTimeToNextState -= num;
                    if (this.mSnowman.mTimeToNextState <= 0f)
                    {
                        // The state is not changed here. The upcoming state only selects the timer
                        // and animation, and the animation's event 101 performs the actual
                        // SetVisualState.
                        Snowman.SnowmanState snowmanState = this.mSnowman.mCurrentState + 1;
                        // Finishing ends the loop for every user, credits this builder as maker
                        // and sends build events. No new timer is set because the build is over.
                        if (snowmanState == Snowman.SnowmanState.PropsAdded)
                        {
                            using (List<Sim>.Enumerator enumerator = this.mSnowman.ActorsUsingMe.GetEnumerator())
                            {
                                while (enumerator.MoveNext())
                                {
                                    Sim current = enumerator.Current;
                                    current.AddExitReason(ExitReason.Finished);
                                }
                            }
                            this.mSnowman.mMakerSimID = base.Actor.SimDescription.SimDescriptionId;
                            this.SendBuildEvents();
                        }
                        else
                        {
                            // The timer is reloaded for the tier that starts now. The champion
                            // trait is read from the current builder, not from whoever placed the
                            // mound.
                            this.mSnowman.mTimeToNextState = Snowman.MakeSnowman.GetTimeToNextTier(snowmanState, base.Actor.HasTrait(TraitNames.AllWeatherChampion));
                            this.mStartTime = SimClock.CurrentTime();
                        }
                        // For PropsAdded, GetAnimLoopName also calls FinalizeSnowmanType.
                        this.AnimateSim(this.GetAnimLoopName(snowmanState));
                    }
                    else
                    {
                        this.mStartTime = SimClock.CurrentTime();
                    }
                }
                // Paired with RegisterGroupTalk in Run, so sims can chat while building.
                base.Actor.TryGroupTalk();
            }
            /// <summary>
            /// Creates the object out of the world and gives it its type, the Nothing state and the
            /// first tier timer before searching near pos for a free spot, where spots in front of
            /// doors are allowed. If no spot is found the object is destroyed and snowman is null.
            /// Otherwise it is positioned, made fully transparent and added to the world, and event
            /// 100 reveals it later.
            /// </summary>
            public static bool CreateAndPlaceSnowman(Snowman.SnowmanType snowmanType, Vector3 pos, Vector3 fwd, out Snowman snowman, bool isAllWeatherChamp)
            {
                snowman = (GlobalFunctions.CreateObject("snowman", ProductVersion.EP8, Vector3.OutOfWorld, 0, Vector3.UnitZ, null, null) as Snowman);
                if (snowman == null)
                {
                    return false;
                }
                snowman.mSnowmanType = snowmanType;
                snowman.SetVisualState(Snowman.SnowmanState.Nothing);
                snowman.mTimeToNextState = Snowman.MakeSnowman.GetTimeToNextTier(Snowman.SnowmanState.Nothing, isAllWeatherChamp);
                FindGoodLocationBooleans findGoodLocationBooleans = FindGoodLocationBooleans.AllowInFrontOfDoors;
                if (!GlobalFunctions.FindGoodLocationNearby(snowman, ref pos, ref fwd, 0f, GlobalFunctions.FindGoodLocationStrategies.All, findGoodLocationBooleans))
                {
                    snowman.Destroy();
                    snowman = null;
                    return false;
                }
                snowman.SetPosition(pos);
                snowman.SetForward(fwd);
                snowman.SetOpacity(0f, 0f);
                snowman.AddToWorld();
                return true;
            }
            /// <summary>
            /// Acts only while the type is Random. known collects each type that at least one user
            /// knows, once each. If all six are known, or some are known and the
            /// kChanceDiscoverNewType roll fails, a known type is picked uniformly. Otherwise
            /// unknown types that some user could learn become weighted candidates.
            /// </summary>
            private void FinalizeSnowmanType()
            {
                if (this.mSnowman.mSnowmanType == Snowman.SnowmanType.Random)
                {
                    List<Snowman.SnowmanType> list = new List<Snowman.SnowmanType>();
                    // Iterates type values 0 to 5, Classic to Hockey, matching the six real types.
                    // The inner break stops a type being added twice when both users know it.
                    for (int i = 0; i < 6; i++)
                    {
                        using (List<Sim>.Enumerator enumerator = this.mSnowman.ActorsUsingMe.GetEnumerator())
                        {
                            while (enumerator.MoveNext())
                            {
                                Sim current = enumerator.Current;
                                if (Snowman.DoesSimKnowSnowmanType(current, (Snowman.SnowmanType)i))
                                {
                                    list.Add((Snowman.SnowmanType)i);
                                    break;
                                }
                            }
                        }
                    }
                    // Example: a sim knowing only Classic has a 50 percent chance with default
                    // tuning to stay with Classic. Otherwise discovery is attempted.
                    if (list.Count == 6 || (list.Count > 0 && !RandomUtil.RandomChance(Snowman.kChanceDiscoverNewType)))
                    {
                        this.mSnowman.mSnowmanType = RandomUtil.GetRandomObjectFromList<Snowman.SnowmanType>(list);
                    }
                    else
                    {
                        List<Snowman.SnowmanType> list2 = new List<Snowman.SnowmanType>();
                        List<float> list3 = new List<float>();
                        float weight = 0f;
                        for (int j = 0; j < 6; j++)
                        {
                            // Each unknown type is tried against the users in order, and the first
                            // user who could learn it supplies its weight. Because
                            // CouldLearnSnowmanType rolls chances on each call, the outcome varies
                            // between calls.
                            if (!list.Contains((Snowman.SnowmanType)j))
                            {
                                using (List<Sim>.Enumerator enumerator2 = this.mSnowman.ActorsUsingMe.GetEnumerator())
                                {
                                    while (enumerator2.MoveNext())
                                    {
                                        Sim current2 = enumerator2.Current;
                                        if (this.CouldLearnSnowmanType((Snowman.SnowmanType)j, current2, out weight))
                                        {
                                            list2.Add((Snowman.SnowmanType)j);
                                            list3.Add(weight);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        // Classic is always learnable, so when no user knows any type the
                        // candidate list holds at least Classic. The fallback to the known list
                        // therefore runs only when known is not empty.
                        if (list2.Count > 0)
                        {
                            this.mSnowman.mSnowmanType = RandomUtil.GetWeightedRandomObjectFromList<Snowman.SnowmanType>(list3, list2);
                            this.mLearnedNewType = true;
                        }
                        else
                        {
                            this.mSnowman.mSnowmanType = RandomUtil.GetRandomObjectFromList<Snowman.SnowmanType>(list);
                        }
                    }
                }
                // Runs for preset types too, so colour effects are set for every finished snowman.
                this.SetColorParameterAndFX();
            }
            /// <summary>
            /// The weight starts at the tuned entry for the type, and some paths replace it.
            /// Classic is unconditionally learnable. Each trait path rolls its tuned chance, and
            /// when that roll fails the method returns false without trying later paths, except for
            /// Reaper and Hockey, which go on to other checks. Random and any other value return
            /// false.
            /// </summary>
            private bool CouldLearnSnowmanType(Snowman.SnowmanType snowmanType, Sim s, out float weight)
            {
                weight = Snowman.kDiscoveryWeights[(int)snowmanType];
                switch (snowmanType)
                {
                    case Snowman.SnowmanType.Classic:
                        {
                            return true;
                        }
                    case Snowman.SnowmanType.Evil:
                        {
                            if (s.TraitManager.HasAnyElement(Snowman.kTraitsToLearnEvilSnowman))
                            {
                                return RandomUtil.RandomChance(Snowman.kChanceDiscoverEvilSnowmanFromTraits);
                            }
                            break;
                        }
                    case Snowman.SnowmanType.Alien:
                        {
                            // An alien sim, or one with an alien parent, learns Alien without a
                            // roll and at the higher override weight.
                            if (s.SimDescription.IsAlien)
                            {
                                weight = Snowman.kDiscoveryWeightOverrideAlien;
                                return true;
                            }
                            if (this.HasAlienParent(s))
                            {
                                weight = Snowman.kDiscoveryWeightOverrideAlien;
                                return true;
                            }
                            if (s.TraitManager.HasAnyElement(Snowman.kTraitsToLearnAlienSnowman))
                            {
                                return RandomUtil.RandomChance(Snowman.kChanceDiscoverAlienSnowmanFromTraits);
                            }
                            break;
                        }
                    case Snowman.SnowmanType.Clown:
                        {
                            // The comparison is at or below the threshold, so a mood of exactly
                            // -40 qualifies with default tuning.
                            if (s.MoodManager.MoodValue <= Snowman.kMoodThresholdToLearnClownSnowman)
                            {
                                weight = Snowman.kDiscoveryWeightOverrideClown;
                                return true;
                            }
                            if (s.TraitManager.HasAnyElement(Snowman.kTraitsToLearnClownSnowman))
                            {
                                return RandomUtil.RandomChance(Snowman.kChanceDiscoverClownSnowmanFromTraits);
                            }
                            break;
                        }
                    case Snowman.SnowmanType.Reaper:
                        {
                            if (s.Service is GrimReaper)
                            {
                                // A sim serving as the Grim Reaper gets the largest possible
                                // weight, so Reaper dominates the weighted pick.
                                weight = float.MaxValue;
                                return true;
                            }
                            if (s.CareerManager.Occupation != null && s.CareerManager.Occupation.mCareerGuid == OccupationNames.PTMausoleum)
                            {
                                weight = Snowman.kDiscoveryWeightOverrideReaper;
                                return true;
                            }
                            if (s.SimDescription.Elder && RandomUtil.RandomChance(Snowman.kChanceElderDiscoverReaperSnowman))
                            {
                                return true;
                            }
                            if (s.TraitManager.HasAnyElement(Snowman.kTraitsToLearnReaperSnowman) && RandomUtil.RandomChance(Snowman.kChanceDiscoverReaperSnowmanFromTraits))
                            {
                                return true;
                            }
                            // Counts urnstones on the snowman's lot plus those carried by every
                            // user of the snowman, not only s. With the default of 3, two on the
                            // lot and one in a helper's inventory are enough.
                            uint num = Queries.CountObjects<Urnstone>(this.mSnowman.LotCurrent);
                            using (List<Sim>.Enumerator enumerator = this.mSnowman.ActorsUsingMe.GetEnumerator())
                            {
                                while (enumerator.MoveNext())
                                {
                                    Sim current = enumerator.Current;
                                    num += (uint)current.Inventory.AmountIn<Urnstone>();
                                }
                            }
                            if (num >= Snowman.kNumTombstonesDiscoverReaperSnowman)
                            {
                                return true;
                            }
                            break;
                        }
                    case Snowman.SnowmanType.Hockey:
                        {
                            if (s.TraitManager.HasAnyElement(Snowman.kTraitsToLearnHockeySnowman) && RandomUtil.RandomChance(Snowman.kChanceDiscoverHockeySnowmanFromTraits))
                            {
                                return true;
                            }
                            // The rink check runs only after the trait path fails or is absent,
                            // and it rolls its own chance.
                            if (this.HaveSkatingRinkOnLot())
                            {
                                return RandomUtil.RandomChance(Snowman.kChanceDiscoverHockeySnowmanFromRink);
                            }
                            break;
                        }
                }
                return false;
            }
            private bool HaveSkatingRinkOnLot()
            {
                // Only skating rinks that report IsIceRink count.
                foreach (SkatingRink current in Queries.GetObjects<SkatingRink>(this.mSnowman.LotCurrent))
                {
                    if (current.IsIceRink)
                    {
                        return true;
                    }
                }
                return false;
            }
            /// <summary>
            /// True when any genealogy parent's mini description is marked alien.
            /// </summary>
            private bool HasAlienParent(Sim s)
            {
                foreach (Genealogy current in s.Genealogy.Parents)
                {
                    if (current.IMiniSimDescription.IsAlien)
                    {
                        return true;
                    }
                }
                return false;
            }
            /// <summary>
            /// A solo build sends one event for the builder. With others present, one event is sent
            /// in each direction for every other user; a builder and one helper produce two events.
            /// </summary>
            private void SendBuildEvents()
            {
                if (this.mSnowman.ActorsUsingMe.Count == 1)
                {
                    EventTracker.SendEvent(EventTypeId.kBuiltSnowman, base.Actor);
                    return;
                }
                foreach (Sim current in this.mSnowman.ActorsUsingMe)
                {
                    if (current != base.Actor)
                    {
                        EventTracker.SendEvent(EventTypeId.kBuiltSnowman, base.Actor, current);
                        EventTracker.SendEvent(EventTypeId.kBuiltSnowman, current, base.Actor);
                    }
                }
            }
            /// <summary>
            /// Only Alien and Reaper snowmen change colour. Effect names are composed from age and
            /// colour, so an adult building an Alien gets "ep8SnowmanColorAdultGreen". Only Child
            /// sims use "Child"; all other ages use "Adult". Every other type clears the colour
            /// parameter.
            /// </summary>
            private void SetColorParameterAndFX()
            {
                switch (this.mSnowman.mSnowmanType)
                {
                    case Snowman.SnowmanType.Alien:
                    case Snowman.SnowmanType.Reaper:
                        {
                            this.SetParameter("hasColorChange", true);
                            string text = base.Actor.SimDescription.Child ? "Child" : "Adult";
                            string arg = (this.mSnowman.mSnowmanType == Snowman.SnowmanType.Alien) ? "Green" : "Black";
                            this.SetEffectActor("snowmanColorFx", string.Concat(new object[]
							{
								"ep8SnowmanColor",
								text,
								arg
							}));
                            this.SetEffectActor("snowmanColorHandFx", string.Concat(new object[]
							{
								"ep8SnowmanColorHand",
								text,
								arg
							}));
                            return;
                        }
                    default:
                        this.SetParameter("hasColorChange", false);
                        break;
                }
            }
        }
        /// <summary>
        /// A sim kicks apart a finished snowman, which provokes reactions from nearby sims.
        /// </summary>
        public class DestroySnowman : Interaction<Sim, Snowman>
        {
            private sealed class Definition : InteractionDefinition<Sim, Snowman, Snowman.DestroySnowman>
            {
                /// <summary>
                /// When acting autonomously, the sim who made or helped build the snowman will not
                /// destroy it unless that sim has the Insane trait. User-directed destroys skip
                /// that rule. Every case still requires CanDestroy.
                /// </summary>
                protected override bool Test(Sim a, Snowman target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    ulong simDescriptionId = a.SimDescription.SimDescriptionId;
                    if (isAutonomous && (simDescriptionId == target.mMakerSimID || simDescriptionId == target.mHelperSimID) && !a.HasTrait(TraitNames.Insane))
                    {
                        return false;
                    }
                    return target.CanDestroy();
                }
            }
            public static readonly InteractionDefinition Singleton = new Snowman.DestroySnowman.Definition();
            /// <summary>
            /// Created just before the destroy animation so onlookers react while it plays.
            /// Disposed after Exit and again in Cleanup for interrupted runs.
            /// </summary>
            private ReactionBroadcaster mDestroyReactionBroadcaster;
            /// <summary>
            /// CanDestroy is checked again after routing because the snowman may have changed
            /// state, for example by melting, while the sim walked. The destroyed event is sent
            /// after the destroy animation, and the sim then steps clear of the wreck.
            /// </summary>
            protected override bool Run()
            {
                if (!base.Actor.RouteToSlotAndCheckInUse(base.Target, (Slot)824351310u))
                {
                    return false;
                }
                if (!base.Target.CanDestroy())
                {
                    return false;
                }
                base.StandardEntry();
                base.EnterStateMachine("Snowman", "Enter", "x");
                base.SetActor("snowman", base.Target);
                this.SetFXActor();
                base.AddPersistentScriptEventHandler(100u, new SacsEventHandler(this.OnAnimationEvent));
                base.AddPersistentScriptEventHandler(101u, new SacsEventHandler(this.OnAnimationEvent));
                base.BeginCommodityUpdates();
                this.mDestroyReactionBroadcaster = new ReactionBroadcaster(base.Actor, Snowman.kReactToDestroySnowmanBroadcastParams, new ReactionBroadcaster.BroadcastCallback(this.OnEnterReactToDestroySnowmanBroadcaster));
                base.AnimateSim("Destroy");
                base.EndCommodityUpdates(true);
                Sims3.Gameplay.EventSystem.EventTracker.SendEvent(Sims3.Gameplay.EventSystem.EventTypeId.kDestroyedSnowman, base.Actor);
                base.AnimateSim("Exit");
                this.KillBroadcaster();
                // The route result is ignored, so failing to step away does not fail the
                // interaction.
                this.RouteOutOfSnowman();
                base.StandardExit();
                return true;
            }
            public override void Cleanup()
            {
                this.KillBroadcaster();
                base.Cleanup();
            }
            /// <summary>
            /// Plans to any point one to two metres from the sim's own position and ignores the
            /// snowman object, so its footprint does not block the plan.
            /// </summary>
            private bool RouteOutOfSnowman()
            {
                Route route = base.Actor.CreateRoute();
                route.AddObjectToIgnoreForRoute(base.Target.ObjectId);
                route.PlanToPointRadialRange(base.Actor.Position, 1f, 2f, RouteDistancePreference.PreferNearestToRouteOrigin, RouteOrientationPreference.NoPreference, base.Actor.LotCurrent.LotId, null);
                return base.Actor.DoRoute(route);
            }
            /// <summary>
            /// Event 100 switches to the destroyed model. Event 101 switches to the TopComplete
            /// model. Other events are ignored.
            /// </summary>
            public void OnAnimationEvent(StateMachineClient sender, IEvent evt)
            {
                switch (evt.EventId)
                {
                    case 100u:
                        base.Target.SetVisualState(Snowman.SnowmanState.Destroyed);
                        return;
                    case 101u:
                        base.Target.SetVisualState(Snowman.SnowmanState.TopComplete);
                        return;
                    default:
                        return;
                }
            }
            /// <summary>
            /// The maker or helper reacts personally: children and younger throw a tantrum, while
            /// older sims get angry and, with the default 80 percent chance, are forced into a
            /// fight with the destroyer. Either way liking drops by 10, and a relationship is
            /// created if needed. Other onlookers cheer when their existing liking of the destroyer
            /// is at least -20, and boo otherwise, including when they have no relationship.
            /// </summary>
            private void OnEnterReactToDestroySnowmanBroadcaster(Sim s, ReactionBroadcaster broadcaster)
            {
                ulong simDescriptionId = s.SimDescription.SimDescriptionId;
                if (simDescriptionId == base.Target.mMakerSimID || simDescriptionId == base.Target.mHelperSimID)
                {
                    if (s.SimDescription.ChildOrBelow)
                    {
                        s.PlayReaction(ReactionTypes.TantrumIntense, base.Actor, ReactionSpeed.Immediate);
                    }
                    else
                    {
                        s.PlayReaction(ReactionTypes.Angry, base.Actor, ReactionSpeed.Immediate);
                        if (RandomUtil.RandomChance(Snowman.kChanceToPushFightAfterDestroy))
                        {
                            Sim.ForceSocial(s, base.Actor, "Fight!", InteractionPriorityLevel.UserDirected, true);
                        }
                    }
                    Relationship relationship = s.GetRelationship(base.Actor, true);
                    if (relationship != null)
                    {
                        relationship.LTR.SetLiking(relationship.LTR.Liking + Snowman.kLTRDecreaseForDestroy);
                        return;
                    }
                }
                else
                {
                    Relationship relationship2 = s.GetRelationship(base.Actor, false);
                    if (relationship2 != null && relationship2.CurrentLTRLiking >= Snowman.kLTRToReactPositiveToDestroySnowman)
                    {
                        s.PlayReaction(ReactionTypes.Cheer, base.Actor, ReactionSpeed.Immediate);
                        return;
                    }
                    s.PlayReaction(ReactionTypes.Boo, base.Actor, ReactionSpeed.Immediate);
                }
            }
            /// <summary>
            /// Safe to call twice, because it nulls the field after disposing, and Run and Cleanup
            /// both call it.
            /// </summary>
            private void KillBroadcaster()
            {
                if (this.mDestroyReactionBroadcaster != null)
                {
                    this.mDestroyReactionBroadcaster.Dispose();
                    this.mDestroyReactionBroadcaster = null;
                }
            }
            /// <summary>
            /// The suffix comes from kSnowmanTypeModelNames, so an Evil snowman uses
            /// "ep8SnowmanDestroyMean".
            /// </summary>
            private void SetFXActor()
            {
                string effect = "ep8SnowmanDestroy" + Snowman.kSnowmanTypeModelNames[(int)base.Target.mSnowmanType];
                base.SetEffectActor("snowmanDestroyFx", effect);
            }
        }
        /// <summary>
        /// A cat scratches or a dog chews a finished snowman for a random time, then the snowman
        /// collapses.
        /// </summary>
        private sealed class ScratchChewSnowman : Interaction<Sim, Snowman>
        {
            private sealed class Definition : InteractionDefinition<Sim, Snowman, Snowman.ScratchChewSnowman>
            {
                protected override bool Test(Sim a, Snowman target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Only offered with the pets expansion installed, only on a destroyable
                    // snowman, and never autonomously for a pet with the best-behaviour trait.
                    if (!GameUtils.IsInstalled(ProductVersion.EP5))
                    {
                        return false;
                    }
                    if (!target.CanDestroy())
                    {
                        return false;
                    }
                    if (isAutonomous && a.TraitManager.HasElement(TraitNames.BestBehaviorPet))
                    {
                        return false;
                    }
                    return true;
                }
                protected override string GetInteractionName(Sim actor, Snowman target, InteractionObjectPair iop)
                {
                    if (!actor.IsADogSpecies)
                    {
                        return Snowman.LocalizeString(actor.IsFemale, "ScratchSnowman", new object[0]);
                    }
                    return Snowman.LocalizeString(actor.IsFemale, "ChewSnowman", new object[0]);
                }
            }
            public static readonly InteractionDefinition Singleton = new Snowman.ScratchChewSnowman.Definition();
            private VisualEffect mDestroyFX;
            /// <summary>
            /// After routing, the chew effect and the species effects are attached and the scratch
            /// loop plays. A cat sends the scratch-furniture event and any other pet the chew
            /// event. The loop lasts a random 10 to 15 minutes by default. The collapse handler is
            /// registered only when the loop completes, so an interrupted session leaves the
            /// snowman standing.
            /// </summary>
            protected override bool Run()
            {
                if (!this.RouteToSnowmanAndCheckInUse())
                {
                    return false;
                }
                base.StandardEntry();
                base.EnterStateMachine("Snowman", "Enter", "x");
                base.SetActor("snowman", base.Target);
                this.CreateFX();
                base.AnimateSim("Scratch Loop");
                if (base.Actor.IsCat)
                {
                    EventTracker.SendEvent(EventTypeId.kScratchFurniture, base.Actor, base.Target);
                }
                else
                {
                    EventTracker.SendEvent(EventTypeId.kChewFurniture, base.Actor, base.Target);
                }
                base.BeginCommodityUpdates();
                bool flag = base.DoTimedLoop((float)RandomUtil.GetInt(Snowman.kChewScratchTimeMinMax[0], Snowman.kChewScratchTimeMinMax[1]));
                base.EndCommodityUpdates(flag);
                if (flag)
                {
                    base.AddPersistentScriptEventHandler(100u, new SacsEventHandler(this.OnAnimationEvent));
                }
                base.AnimateSim("Exit");
                base.StandardExit();
                return flag;
            }
            /// <summary>
            /// mDestroyFX is created by this interaction and parented to the snowman, so it is
            /// disposed here on every exit path.
            /// </summary>
            public override void Cleanup()
            {
                if (this.mDestroyFX != null)
                {
                    this.mDestroyFX.Dispose();
                    this.mDestroyFX = null;
                }
                base.Cleanup();
            }
            /// <summary>
            /// The stand-off radius depends on species and age, for example 1 for a large adult dog
            /// and 0.25 for a kitten. Any species other than the two dog kinds uses the cat values.
            /// After routing, the snowman must still be free and destroyable.
            /// </summary>
            private bool RouteToSnowmanAndCheckInUse()
            {
                Route route = base.Actor.CreateRoute();
                route.SetOption(Route.RouteOption.PlanForVehicle, true);
                route.SetOption(Route.RouteOption.UseDefaultTerrain, true);
                // Only full-size adult dogs may route as a vehicle onto a different lot.
                route.SetOption(Route.RouteOption.AllowVehicleRouteToDifferentLot, !base.Actor.IsPuppy && base.Actor.IsFullSizeDog);
                float radius = 0.5f;
                switch (base.Actor.SimDescription.Species)
                {
                    case CASAgeGenderFlags.Dog:
                        radius = ((!base.Actor.IsPuppy) ? Snowman.kLargeDogScratchMinRoutingDistance : Snowman.kPuppyScratchMinRoutingDistance);
                        break;
                    case CASAgeGenderFlags.LittleDog:
                        radius = ((!base.Actor.IsPuppy) ? Snowman.kLittleDogScratchMinRoutingDistance : Snowman.kPuppyScratchMinRoutingDistance);
                        break;
                    default:
                        radius = ((!base.Actor.IsKitten) ? Snowman.kCatScratchMinRoutingDistance : Snowman.kKittenScratchMinRoutingDistance);
                        break;
                }
                route.PlanToPointRadius(base.Target.Position, radius);
                return base.Actor.DoRoute(route) && !base.Target.InUse && base.Target.CanDestroy();
            }
            /// <summary>
            /// The collapse happens on the exit animation's event. A one-shot transition effect
            /// plays at a snowman slot, coloured black for Reaper, green for Alien and uncoloured
            /// for other types.
            /// </summary>
            public void OnAnimationEvent(StateMachineClient sender, IEvent evt)
            {
                base.Target.SetVisualState(Snowman.SnowmanState.Destroyed);
                string text = "";
                switch (base.Target.mSnowmanType)
                {
                    case Snowman.SnowmanType.Reaper:
                        text = "Black";
                        break;
                    case Snowman.SnowmanType.Alien:
                        text = "Green";
                        break;
                }
                string name = "ep8SnowmanTrans" + text;
                VisualEffect.FireOneShotEffect(name, base.Target, (Slot)831137836u, VisualEffect.TransitionType.SoftTransition);
            }
            /// <summary>
            /// The chew effect is kept in mDestroyFX for disposal in Cleanup, then species-specific
            /// effects are set for the state machine.
            /// </summary>
            private void CreateFX()
            {
                string text = "";
                switch (base.Target.mSnowmanType)
                {
                    case Snowman.SnowmanType.Reaper:
                        text = "Black";
                        break;
                    case Snowman.SnowmanType.Alien:
                        text = "Green";
                        break;
                }
                string name = "ep8SnowmanChew" + text;
                this.mDestroyFX = VisualEffect.Create(name);
                this.mDestroyFX.ParentTo(base.Target, (Slot)831137837u);
                base.SetEffectActor("snowmanDestroyFx", this.mDestroyFX);
                if (base.Actor.IsCat)
                {
                    this.CreateCatSpecificFX(text);
                    return;
                }
                this.CreateDogSpecificFX(text);
            }
            /// <summary>
            /// Puppies are checked before size, so a little-dog puppy uses the puppy effect.
            /// </summary>
            private void CreateDogSpecificFX(string color)
            {
                string text;
                if (base.Actor.IsPuppy)
                {
                    text = "ep8PuppieScratchSnowman" + color;
                }
                else if (base.Actor.SimDescription.IsLittleDog)
                {
                    text = "ep8SmallDogScratchSnowman" + color;
                }
                else
                {
                    text = "ep8DogScratchSnowman" + color;
                }
                base.SetEffectActor("snowmanDestroyDogFx", text);
            }
            /// <summary>
            /// Kittens and cats each set six paw effect actors, three per side, all with the same
            /// colour-suffixed effect.
            /// </summary>
            private void CreateCatSpecificFX(string color)
            {
                string text;
                if (base.Actor.IsKitten)
                {
                    text = "ep8KittenScratchSnowman" + color;
                    base.SetEffectActor("kittenScratchSnowman_L0", text);
                    base.SetEffectActor("kittenScratchSnowman_L1", text);
                    base.SetEffectActor("kittenScratchSnowman_L2", text);
                    base.SetEffectActor("kittenScratchSnowman_R0", text);
                    base.SetEffectActor("kittenScratchSnowman_R1", text);
                    base.SetEffectActor("kittenScratchSnowman_R2", text);
                    return;
                }
                text = "ep8CatScratchSnowman" + color;
                base.SetEffectActor("catScratchSnowman_L0", text);
                base.SetEffectActor("catScratchSnowman_L1", text);
                base.SetEffectActor("catScratchSnowman_L2", text);
                base.SetEffectActor("catScratchSnowman_R0", text);
                base.SetEffectActor("catScratchSnowman_R1", text);
                base.SetEffectActor("catScratchSnowman_R2", text);
            }
        }
        /// <summary>
        /// Lets a sim pick someone on its lot and invite them to build a snowman through the "Ask
        /// To Make Snowman" social.
        /// </summary>
        public class MakeSnowmanWith : InteractionGameObjectHit<Sim, GameObject>
        {
            private sealed class Definition : InteractionDefinition<Sim, GameObject, Snowman.MakeSnowmanWith>
            {
                protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Passes only if the actor can show socials and at least one other sim on its
                    // lot passes the social tests.
                    return a.SimDescription.ShowSocialsOnSim && Snowman.MakeSnowmanWith.Definition.DoesSimExistToMakeSnowmanWith(a, isAutonomous, ref greyedOutTooltipCallback);
                }
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    InteractionTestResult interactionTestResult = Snowman.SharedTerrainTests(ref parameters);
                    if (InteractionDefinitionUtilities.IsPass(interactionTestResult))
                    {
                        return base.Test(ref parameters, ref greyedOutTooltipCallback);
                    }
                    return interactionTestResult;
                }
                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out int NumSelectableRows)
                {
                    // The picker allows one selection, drawn from the same candidate filter the
                    // test uses.
                    NumSelectableRows = 1;
                    List<Sim> simsCanMakeSnowmanWith = Snowman.MakeSnowmanWith.Definition.GetSimsCanMakeSnowmanWith((Sim)parameters.Actor, parameters.Autonomous);
                    this.PopulateSimPicker(ref parameters, out listObjs, out headers, simsCanMakeSnowmanWith, false);
                }
                /// <summary>
                /// Collects every sim on the actor's lot other than the actor that passes the
                /// social tests. The tooltip callback is local and is not reported.
                /// </summary>
                private static List<Sim> GetSimsCanMakeSnowmanWith(Sim actor, bool isAutonomous)
                {
                    List<Sim> list = new List<Sim>();
                    GreyedOutTooltipCallback greyedOutTooltipCallback = null;
                    foreach (Sim current in actor.LotCurrent.GetSims())
                    {
                        if (current != actor && Snowman.MakeSnowmanWith.Definition.DoesSimPassSocialTests(actor, current, isAutonomous, ref greyedOutTooltipCallback))
                        {
                            list.Add(current);
                        }
                    }
                    return list;
                }
                /// <summary>
                /// Stops at the first qualifying sim, so it is cheaper than building the full list.
                /// </summary>
                private static bool DoesSimExistToMakeSnowmanWith(Sim actor, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    foreach (Sim current in actor.LotCurrent.GetSims())
                    {
                        if (current != actor && Snowman.MakeSnowmanWith.Definition.DoesSimPassSocialTests(actor, current, isAutonomous, ref greyedOutTooltipCallback))
                        {
                            return true;
                        }
                    }
                    return false;
                }
                private static bool DoesSimPassSocialTests(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Sims performing a service qualify only while socializing during a visit, and
                    // the social itself must pass CanSocializeWith.
                    return (!target.IsPerformingAService || VisitSituation.IsSocializing(target)) && InteractionDefinitionUtilities.IsPass(SocialInteractionA.Definition.CanSocializeWith("Ask To Make Snowman", actor, target, isAutonomous, ref greyedOutTooltipCallback));
                }
            }
            public static readonly InteractionDefinition Singleton = new Snowman.MakeSnowmanWith.Definition();
            public override ThumbnailKey GetIconKey()
            {
                return new ThumbnailKey(ResourceKey.CreatePNGKey("iq_snowman", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP8)), ThumbnailSize.Large);
            }
            /// <summary>
            /// Returns false when nothing was picked. Otherwise success means the social was
            /// forced.
            /// </summary>
            protected override bool Run()
            {
                Sim sim = this.GetSelectedObject() as Sim;
                bool result = false;
                if (sim != null)
                {
                    result = Sim.ForceSocial(base.Actor, sim, "Ask To Make Snowman", this.GetPriority().Level, base.CancellableByPlayer, true, true);
                }
                return result;
            }
        }
        [Tunable]
        [TunableComment("Range[0-100] Chance of sims with tuned traits kTraitsToLearnHockeySnowman learning to make Snowman of type Hockey")]
        private static int kChanceDiscoverHockeySnowmanFromTraits = 20;
        [Tunable]
        [TunableComment("Range[0-100] Chance of sim learning how to make hockey snowman if there is an ice rink on the lot")]
        private static int kChanceDiscoverHockeySnowmanFromRink = 20;
        /// <summary>
        /// Read by AutonomousMakeSnowman with a strict less-than, so at the default of 5 a lot with
        /// five snowmen blocks autonomous building.
        /// </summary>
        [Tunable]
        [TunableComment("int > 0: After this many snowmen are on the lot sims will stop autonomously choosing to build snowmen until one melts bringing the number back below this tunable.")]
        private static int kNumSnowmenToDisallowAutonomy = 5;
        /// <summary>
        /// Applied in LoopCallback whenever UseCount exceeds one.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Floats > 1. Description: If 2 sims are working on the snowman this multiplier is applied to amount of time that has passed each time we update the progress made on the snowman.")]
        private static float kTimeProgressMultiplierForHelper = 3f;
        /// <summary>
        /// Indexed by the SnowmanType value, so the six entries must stay in enum order.
        /// CouldLearnSnowmanType reads this as the weight unless an override applies.
        /// </summary>
        [Tunable]
        [TunableComment("[Classic, Evil, Alien, Clown, Reaper, Hockey]: Normal weighted chance of discovering new snowman type.  Weight will be 0 if already discovered")]
        private static float[] kDiscoveryWeights = new float[]
		{
			1f,
			1f,
			1f,
			1f,
			1f,
			1f
		};
        [Tunable]
        [TunableComment("Discovery Weight for Alien if Sim is Alien.  Replaces kDiscoveryWeights for type alien")]
        private static float kDiscoveryWeightOverrideAlien = 5f;
        [Tunable]
        [TunableComment("Discovery Weight for Tragic Clown if Mood below kMoodThresholdToLearnClownSnowman.  Replaces kDiscoveryWeights for type Clown")]
        private static float kDiscoveryWeightOverrideClown = 5f;
        [Tunable]
        [TunableComment("Discovery Weight for Reaper if Sim has part time job at Mausoleum.  Replaces kDiscoveryWeights for type Reaper")]
        private static float kDiscoveryWeightOverrideReaper = 5f;
        /// <summary>
        /// Debug command that forces the snowman into a chosen state.
        /// </summary>
        private sealed class DEBUG_SetSnowmanState : ImmediateInteraction<Sim, Snowman>
        {
            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, Snowman, Snowman.DEBUG_SetSnowmanState>
            {
                public Snowman.SnowmanState ChosenState = Snowman.SnowmanState.PropsAdded;
                public Definition()
                {
                }
                public Definition(Snowman.SnowmanState state)
                {
                    this.ChosenState = state;
                }
                public override string[] GetPath(bool isFemale)
                {
                    return new string[]
					{
						Snowman.LocalizeString(isFemale, "DebugSetState", new object[0])
					};
                }
                protected override string GetInteractionName(Sim a, Snowman target, InteractionObjectPair interaction)
                {
                    return Snowman.LocalizeString(a.IsFemale, "DebugState" + this.ChosenState.ToString(), new object[0]);
                }
                protected override bool Test(Sim a, Snowman target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Snowman target, List<InteractionObjectPair> results)
                {
                    // Offers states 1 to 7, BottomComplete through Destroyed. Nothing is not
                    // offered.
                    for (int i = 1; i < 8; i++)
                    {
                        results.Add(new InteractionObjectPair(new Snowman.DEBUG_SetSnowmanState.Definition((Snowman.SnowmanState)i), iop.Target));
                    }
                }
            }
            public static readonly InteractionDefinition Singleton = new Snowman.DEBUG_SetSnowmanState.Definition();
            protected override bool Run()
            {
                Snowman.DEBUG_SetSnowmanState.Definition definition = base.InteractionDefinition as Snowman.DEBUG_SetSnowmanState.Definition;
                // A Random type is replaced with Classic because the finished and melted states
                // build model names by indexing kSnowmanTypeModelNames with the type.
                if (base.Target.mSnowmanType == Snowman.SnowmanType.Random)
                {
                    base.Target.mSnowmanType = Snowman.SnowmanType.Classic;
                }
                base.Target.SetVisualState(definition.ChosenState);
                return true;
            }
        }
        /// <summary>
        /// Debug command that changes the type and reapplies the model for the current state so the
        /// new type shows at once.
        /// </summary>
        private sealed class DEBUG_SetSnowmanType : ImmediateInteraction<Sim, Snowman>
        {
            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, Snowman, Snowman.DEBUG_SetSnowmanType>
            {
                public Snowman.SnowmanType ChosenType;
                public Definition()
                {
                }
                public Definition(Snowman.SnowmanType chosenType)
                {
                    this.ChosenType = chosenType;
                }
                public override string[] GetPath(bool isFemale)
                {
                    return new string[]
					{
						Snowman.LocalizeString(isFemale, "DebugSetType", new object[0])
					};
                }
                protected override string GetInteractionName(Sim a, Snowman target, InteractionObjectPair interaction)
                {
                    return Snowman.LocalizeString(a.IsFemale, "Make" + this.ChosenType.ToString(), new object[0]);
                }
                protected override bool Test(Sim a, Snowman target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Snowman target, List<InteractionObjectPair> results)
                {
                    // Offers the six real types, 0 to 5. Random is left out.
                    for (int i = 0; i < 6; i++)
                    {
                        results.Add(new InteractionObjectPair(new Snowman.DEBUG_SetSnowmanType.Definition((Snowman.SnowmanType)i), iop.Target));
                    }
                }
            }
            public static readonly InteractionDefinition Singleton = new Snowman.DEBUG_SetSnowmanType.Definition();
            protected override bool Run()
            {
                Snowman.DEBUG_SetSnowmanType.Definition definition = base.InteractionDefinition as Snowman.DEBUG_SetSnowmanType.Definition;
                base.Target.mSnowmanType = definition.ChosenType;
                base.Target.SetVisualState(base.Target.mCurrentState);
                return true;
            }
        }
        /// <summary>
        /// Debug command that marks all six types as known for the actor.
        /// </summary>
        private sealed class DEBUG_LearnAllSnowmen : ImmediateInteraction<Sim, Snowman>
        {
            [DoesntRequireTuning]
            private sealed class Definition : ImmediateInteractionDefinition<Sim, Snowman, Snowman.DEBUG_LearnAllSnowmen>
            {
                protected override string GetInteractionName(Sim a, Snowman target, InteractionObjectPair interaction)
                {
                    return Snowman.LocalizeString(a.IsFemale, "DebugLearnAll", new object[0]);
                }
                protected override bool Test(Sim a, Snowman target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Limited to human sims of child age or older.
                    return a.IsHuman && a.SimDescription.ChildOrAbove;
                }
            }
            public static readonly InteractionDefinition Singleton = new Snowman.DEBUG_LearnAllSnowmen.Definition();
            protected override bool Run()
            {
                for (int i = 0; i < 6; i++)
                {
                    Snowman.UpdateKnownSnowmanTypesForSim(base.Actor, (Snowman.SnowmanType)i);
                }
                return true;
            }
        }
        /// <summary>
        /// Solo autonomous entry that queues a MakeSnowman on terrain at the sim's own spot when
        /// the lot is not already crowded with snowmen.
        /// </summary>
        public class AutonomousMakeSnowman : ImmediateInteraction<Sim, Sim>
        {
            private class Definition : SoloSimInteractionDefinition<Snowman.AutonomousMakeSnowman>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return Queries.CountObjects<Snowman>(a.LotCurrent) < Snowman.kNumSnowmenToDisallowAutonomy;
                }
            }
            public static ISoloInteractionDefinition Singleton = new Snowman.AutonomousMakeSnowman.Definition();
            protected override bool Run()
            {
                // Targets the terrain singleton with a terrain hit at the actor's position, so
                // MakeSnowman.Run creates a new snowman there.
                Snowman.MakeSnowman makeSnowman = Snowman.MakeSnowman.Singleton.CreateInstance(Sims3.Gameplay.Core.Terrain.Singleton, base.Actor, this.GetPriority(), base.Autonomous, base.CancellableByPlayer) as Snowman.MakeSnowman;
                makeSnowman.Hit = new GameObjectHit(GameObjectHitType.Terrain);
                makeSnowman.Hit.mPoint = base.Actor.Position;
                return base.Actor.InteractionQueue.PushAsContinuation(makeSnowman, false);
            }
        }
        /// <summary>
        /// Stored per sim in a byte. Each real type has its own bit, starting at 2 for Classic, and
        /// None means nothing known. DoesSimKnowSnowmanType, UpdateKnownSnowmanTypesForSim and
        /// GetKnownSnowmanTypesFromSim each map between these flags and SnowmanType.
        /// </summary>
        [Flags]
        public enum SnowmanFlagType : byte
        {
            None = 0,
            Classic = 2,
            Evil = 4,
            Alien = 8,
            Clown = 16,
            Reaper = 32,
            Hockey = 64
        }
        /// <summary>
        /// The order is significant: building advances by adding one to the state, and the integer
        /// value indexes kSnowmanSharedModelNames, which has one entry per state.
        /// </summary>
        private enum SnowmanState : int
        {
            Nothing,
            BottomComplete,
            MiddleComplete,
            TopComplete,
            PropsAdded,
            SlightlyMelted,
            FullyMelted,
            Destroyed
        }
        /// <summary>
        /// Values 0 to 5 index kSnowmanTypeModelNames and kDiscoveryWeights. Random sits outside
        /// those tables and is resolved when props are added.
        /// </summary>
        public enum SnowmanType : int
        {
            Classic,
            Evil,
            Alien,
            Clown,
            Reaper,
            Hockey,
            Random
        }
        private static readonly string sLocalizationKey = "Gameplay/Objects/Environment/Snowman:";
        private const int kNumSnowmanTypes = 6;
        private const int kNumStates = 8;
        private const string kSnowmanFootprintDestroyed = "snowman_jig_ftp_destroyed_pathing";
        private const string kSnowmanFootprintPlacement = "snowman_jig_ftp_placementShape";
        private const string kSnowmanFootprintPathing = "snowman_jig_ftp_pathingShape1";
        private const string kSnowmanFootprintPathingMelted = "snowman_jig_ftp_pathingShape";
        /// <summary>
        /// Indexed by SnowmanState. The tier states use these names alone. Finished states append
        /// them to "snowman" plus the type name, so PropsAdded, with an empty suffix, gives
        /// "snowmanClassic" and SlightlyMelted gives "snowmanClassicMelted".
        /// </summary>
        private static string[] kSnowmanSharedModelNames = new string[]
		{
			"snowmanMoundSmall",
			"snowmanStageOne",
			"snowmanStageTwo",
			"snowmanStageThree",
			"",
			"Melted",
			"VeryMelted",
			"Destroyed"
		};
        /// <summary>
        /// Indexed by SnowmanType and used for both model names and destroy effect names. An
        /// entry's spelling may differ from the enum name, as Evil maps to "Mean".
        /// </summary>
        private static string[] kSnowmanTypeModelNames = new string[]
		{
			"Classic",
			"Mean",
			"Alien",
			"TragicClown",
			"Reaper",
			"Hockey"
		};
        /// <summary>
        /// Index 0 serves both the Nothing and BottomComplete states in GetTimeToNextTier.
        /// </summary>
        [Tunable]
        [TunableComment("[Bottom, Middle, Top] Num sim minutes pat animations must play before building the next tier of snowman")]
        private static int[] kPatSnowmanTime = new int[]
		{
			10,
			8,
			5
		};
        [Tunable]
        [TunableComment("[Bottom, Middle, Top] Num sim minutes pat animations must play before building the next tier of snowman for All Weather Champions")]
        private static int[] kPatSnowmanTimeAllWeatherChamp = new int[]
		{
			8,
			5,
			3
		};
        /// <summary>
        /// The melt listener checks this only in states other than PropsAdded and SlightlyMelted.
        /// </summary>
        [Tunable]
        [TunableComment("Positive float.  How many points of melting before snowman is replaced with a puddle")]
        private static float kFullyMeltedAmount = 100f;
        /// <summary>
        /// Also written into mMeltedAmount by SetVisualState, so after a transition the meter
        /// resumes from that threshold.
        /// </summary>
        [Tunable]
        [TunableComment("Range 0-kFullyMeltedAmount, [Slightly Melted, Mostly Melted] How many points of melting before snowman switches to each visual state")]
        private static float[] kMeltingPoints = new float[]
		{
			40f,
			80f
		};
        [Tunable]
        [TunableComment("Broadcaster parameters for when a sim destroys a snowman.")]
        private static ReactionBroadcasterParams kReactToDestroySnowmanBroadcastParams = new ReactionBroadcasterParams();
        /// <summary>
        /// Compared with at-or-below in DestroySnowmanScoringFunction.
        /// </summary>
        [Tunable]
        [TunableComment("LTR below which a sim is more likely to choose to do the destroy snowman interaction")]
        private static int kLTRToIncreaseDestroyChance = -20;
        [Tunable]
        [TunableComment("Scoring multiplier applied to Destroy snowman interaction if relationship between destroyer and maker is below tunable level")]
        private static float kDestroyScoringMultiplier = 5f;
        [Tunable]
        [TunableComment("Range[0-100] Chance of pushing fight interaction between sim that made snowman and sim that destroyed it if sim that made it is nearby when its destroyed")]
        private static int kChanceToPushFightAfterDestroy = 80;
        [Tunable]
        [TunableComment("Range [int < 0] Amount of LTR to add to relationship between destroyer and sim who made snowman if maker is reacting")]
        private static int kLTRDecreaseForDestroy = -10;
        /// <summary>
        /// Observers with liking at or above this cheer. Those below it, or with no relationship,
        /// boo.
        /// </summary>
        [Tunable]
        [TunableComment("LTR between Destroyer and observer above which observer will react positively to snowman being destroyed and below which will act negatively")]
        private static int kLTRToReactPositiveToDestroySnowman = -20;
        /// <summary>
        /// Bounds passed to RandomUtil.GetInt for the scratch or chew loop length.
        /// </summary>
        [Tunable]
        [TunableComment("[Min,Max] Num Sim Mins a pet will chew/scratch object for. Actual will be randomly picked between the 2")]
        private static int[] kChewScratchTimeMinMax = new int[]
		{
			10,
			15
		};
        [Tunable]
        [TunableComment("Range: Positive Float. Description: Min distance away from Snowman that adult/elder large dogs will route to for scratch/chew interaction.")]
        private static float kLargeDogScratchMinRoutingDistance = 1f;
        [Tunable]
        [TunableComment("Range: Positive Floats. Description: Min distance away from Snowman that adult/elder little dogs will route to for scratch/chew interaction.")]
        private static float kLittleDogScratchMinRoutingDistance = 0.7f;
        [Tunable]
        [TunableComment("Range: Positive Floats. Description: Min distance away from Snowman that puppies will route to for scratch/chew interaction.")]
        private static float kPuppyScratchMinRoutingDistance = 0.3f;
        [Tunable]
        [TunableComment("Range: Positive Floats. Description: Min distance away from Snowman that adult/elder cats will route to for scratch/chew interaction.")]
        private static float kCatScratchMinRoutingDistance = 0.5f;
        [Tunable]
        [TunableComment("Range: Positive Floats. Description: Min distance away from Snowman that kittens will route to for scratch/chew interaction.")]
        private static float kKittenScratchMinRoutingDistance = 0.25f;
        [Tunable]
        [TunableComment("Range[0-100] Chance of sim discovering a new type when making snowman")]
        private static int kChanceDiscoverNewType = 50;
        [Tunable]
        [TunableComment("Sims with these traits have tunable chance to learn Alien Snowman")]
        private static TraitNames[] kTraitsToLearnAlienSnowman = new TraitNames[]
		{
			TraitNames.Insane,
			TraitNames.ComputerWhiz
		};
        [Tunable]
        [TunableComment("Range[0-100] Chance of sims with tuned traits kTraitsToLearnAlienSnowman learning to make Snowman of type Alien")]
        private static int kChanceDiscoverAlienSnowmanFromTraits = 20;
        [Tunable]
        [TunableComment("Sims with these traits have tunable chance to learn Clown Snowman")]
        private static TraitNames[] kTraitsToLearnClownSnowman = new TraitNames[]
		{
			TraitNames.Grumpy,
			TraitNames.HatesOutdoors
		};
        [Tunable]
        [TunableComment("Range[0-100] Chance of sims with tuned traits kTraitsToLearnClownSnowman learning to make Snowman of type Tragic Clown")]
        private static int kChanceDiscoverClownSnowmanFromTraits = 20;
        [Tunable]
        [TunableComment("If sim's Mood level is below this level when finishing the snowman they can learn how to make the Tragic Clown Snowman")]
        public static int kMoodThresholdToLearnClownSnowman = -40;
        [Tunable]
        [TunableComment("Sims with these traits have tunable chance to learn Reaper Snowman")]
        private static TraitNames[] kTraitsToLearnReaperSnowman = new TraitNames[]
		{
			TraitNames.Unlucky,
			TraitNames.Evil
		};
        [Tunable]
        [TunableComment("Range[0-100] Chance of sims with tuned traits kTraitsToLearnReaperSnowman learning to make Snowman of type Grim Reaper")]
        private static int kChanceDiscoverReaperSnowmanFromTraits = 20;
        [Tunable]
        [TunableComment("Range[0-100] Chance of Elder sims learning to make Snowman of type Grim Reaper, chance is added to existing trait and tombstone chances")]
        private static int kChanceElderDiscoverReaperSnowman = 20;
        [Tunable]
        [TunableComment("Range int > 0: When finishing snowman if this Number of tombstones/urns are on the lot and/or sim's inventory, sim might learn Grim Reaper Snowman")]
        private static int kNumTombstonesDiscoverReaperSnowman = 3;
        [Tunable]
        [TunableComment("Sims with these traits have tunable chance to learn Evil Snowman")]
        private static TraitNames[] kTraitsToLearnEvilSnowman = new TraitNames[]
		{
			TraitNames.Daredevil,
			TraitNames.Evil,
			TraitNames.MeanSpirited,
			TraitNames.HotHeaded,
			TraitNames.Pyromaniac
		};
        [Tunable]
        [TunableComment("Range[0-100] Chance of sims with tuned traits kTraitsToLearnEvilSnowman learning to make Snowman of type Evil")]
        private static int kChanceDiscoverEvilSnowmanFromTraits = 20;
        [Tunable]
        [TunableComment("Sims with these traits have tunable chance to learn Hockey Snowman")]
        private static TraitNames[] kTraitsToLearnHockeySnowman = new TraitNames[]
		{
			TraitNames.Athletic,
			TraitNames.LovesTheOutdoors
		};
        /// <summary>
        /// Stays Random until FinalizeSnowmanType resolves it, unless a specific type was chosen or
        /// set by debug.
        /// </summary>
        private SnowmanType mSnowmanType = SnowmanType.Random;
        /// <summary>
        /// Written only by SetVisualState, which also swaps the model and footprint.
        /// </summary>
        private SnowmanState mCurrentState;
        /// <summary>
        /// Minutes of patting left before the next tier. It is shared by the builder's ticks and
        /// reloaded per tier.
        /// </summary>
        private float mTimeToNextState;
        /// <summary>
        /// SimDescriptionIds of the finishing builder and the helper present at the finish. They
        /// stay zero until a build completes and feed the destroy test, reactions and scoring.
        /// </summary>
        private ulong mMakerSimID;
        private ulong mHelperSimID;
        /// <summary>
        /// Melting points accumulated from weather events. SetVisualState resets it when the state
        /// changes.
        /// </summary>
        private float mMeltedAmount;
        /// <summary>
        /// Null whenever the listener is not registered, which lets Create and Remove be called
        /// safely in any order.
        /// </summary>
        private EventListener mMeltingListener;
        public Snowman()
        {
        }
        /// <summary>
        /// Every snowman offers build, destroy and pet interactions and starts listening for
        /// melting as soon as it starts up.
        /// </summary>
        public override void OnStartup()
        {
            base.AddInteraction(Snowman.MakeSnowman.Singleton);
            base.AddInteraction(Snowman.DestroySnowman.Singleton);
            base.AddInteraction(Snowman.ScratchChewSnowman.Singleton);
            this.CreateFreezeMeltListener();
        }
        protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
        {
            base.AddDebugInteractions(debugInteractions);
            debugInteractions.Add(Snowman.DEBUG_SetSnowmanState.Singleton);
            debugInteractions.Add(Snowman.DEBUG_SetSnowmanType.Singleton);
            debugInteractions.Add(Snowman.DEBUG_LearnAllSnowmen.Singleton);
        }
        /// <summary>
        /// The weather listener is removed before disposal so events no longer reach this object.
        /// </summary>
        public override void Dispose()
        {
            this.RemoveFreezeMeltListener();
            base.Dispose();
        }
        /// <summary>
        /// Classic and any unresolved Random type share the classic thumbnail.
        /// </summary>
        public override ThumbnailKey GetThumbnailKey()
        {
            string group = string.Empty;
            switch (this.mSnowmanType)
            {
                case Snowman.SnowmanType.Evil:
                    group = "gp_object_Snowman_Evil";
                    break;
                case Snowman.SnowmanType.Alien:
                    group = "gp_object_Snowman_Alien";
                    break;
                case Snowman.SnowmanType.Clown:
                    group = "gp_object_Snowman_Clown";
                    break;
                case Snowman.SnowmanType.Reaper:
                    group = "gp_object_Snowman_Reaper";
                    break;
                case Snowman.SnowmanType.Hockey:
                    group = "gp_object_Snowman_Hockey";
                    break;
                default:
                    group = "gp_object_Snowman_Classic";
                    break;
            }
            return new ThumbnailKey(ResourceKey.CreatePNGKey(group, ResourceUtils.ProductVersionToGroupId(ProductVersion.EP8)), ThumbnailSize.Medium);
        }
        /// <summary>
        /// Returns 1 unless the actor's liking of the maker is at or below -20, in which case it
        /// returns 5 with default tuning. The helper is consulted only when the maker's description
        /// cannot be found, for example a snowman finished by no one yet with a helper recorded.
        /// </summary>
        [Autonomy.ScoringFunction]
        public static float DestroySnowmanScoringFunction(Sim Actor, InteractionObjectPair interactionObjectPair)
        {
            float result = 1f;
            Snowman snowman = interactionObjectPair.Target as Snowman;
            if (snowman != null)
            {
                SimDescription simDescription = SimDescription.Find(snowman.mMakerSimID);
                if (simDescription != null)
                {
                    Relationship relationship = Actor.GetRelationship(simDescription, false);
                    if (relationship != null && relationship.CurrentLTRLiking <= Snowman.kLTRToIncreaseDestroyChance)
                    {
                        result = Snowman.kDestroyScoringMultiplier;
                    }
                }
                else if (snowman.mHelperSimID != 0uL)
                {
                    simDescription = SimDescription.Find(snowman.mHelperSimID);
                    if (simDescription != null)
                    {
                        Relationship relationship2 = Actor.GetRelationship(simDescription, false);
                        if (relationship2 != null && relationship2.CurrentLTRLiking <= Snowman.kLTRToIncreaseDestroyChance)
                        {
                            result = Snowman.kDestroyScoringMultiplier;
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Prefixes every key with the snowman localization path and localizes for the given
        /// gender.
        /// </summary>
        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, Snowman.sLocalizationKey + name, parameters);
        }
        /// <summary>
        /// True while the snowman is still being built, from the bare mound through the top tier.
        /// </summary>
        private bool IsPartiallyCompleted()
        {
            switch (this.mCurrentState)
            {
                case Snowman.SnowmanState.Nothing:
                case Snowman.SnowmanState.BottomComplete:
                case Snowman.SnowmanState.MiddleComplete:
                case Snowman.SnowmanState.TopComplete:
                    return true;
                case Snowman.SnowmanState.PropsAdded:
                case Snowman.SnowmanState.SlightlyMelted:
                case Snowman.SnowmanState.FullyMelted:
                case Snowman.SnowmanState.Destroyed:
                    return false;
            }
            return false;
        }
        /// <summary>
        /// Only finished snowmen, intact or slightly melted, can be destroyed or scratched.
        /// </summary>
        public bool CanDestroy()
        {
            switch (this.mCurrentState)
            {
                case Snowman.SnowmanState.PropsAdded:
                case Snowman.SnowmanState.SlightlyMelted:
                    return true;
                case Snowman.SnowmanState.Nothing:
                case Snowman.SnowmanState.MiddleComplete:
                case Snowman.SnowmanState.TopComplete:
                case Snowman.SnowmanState.FullyMelted:
                case Snowman.SnowmanState.Destroyed:
                    return false;
            }
            return false;
        }
        /// <summary>
        /// Records the previous state, sets the new one and picks the model name. It resets the
        /// melt meter to the value matching the state and enables exactly one pathing footprint.
        /// When the previous state used a type-specific model, design patterns are saved before
        /// swapping the model and reapplied afterwards. Only Nothing is left transparent.
        /// </summary>
        private void SetVisualState(Snowman.SnowmanState state)
        {
            Snowman.SnowmanState snowmanState = this.mCurrentState;
            this.mCurrentState = state;
            string empty = string.Empty;
            bool opaque = true;
            switch (state)
            {
                case Snowman.SnowmanState.Nothing:
                    empty = Snowman.kSnowmanSharedModelNames[(int)state];
                    opaque = false;
                    break;
                case Snowman.SnowmanState.BottomComplete:
                case Snowman.SnowmanState.MiddleComplete:
                case Snowman.SnowmanState.TopComplete:
                    empty = Snowman.kSnowmanSharedModelNames[(int)state];
                    this.mMeltedAmount = 0f;
                    break;
                case Snowman.SnowmanState.PropsAdded:
                    this.mMeltedAmount = 0f;
                    // For example, a Hockey snowman at PropsAdded loads "snowmanHockey", and at
                    // SlightlyMelted it loads "snowmanHockeyMelted".
                    empty = "snowman" + Snowman.kSnowmanTypeModelNames[(int)this.mSnowmanType] + Snowman.kSnowmanSharedModelNames[(int)state];
                    break;
                case Snowman.SnowmanState.SlightlyMelted:
                    this.mMeltedAmount = Snowman.kMeltingPoints[0];
                    empty = "snowman" + Snowman.kSnowmanTypeModelNames[(int)this.mSnowmanType] + Snowman.kSnowmanSharedModelNames[(int)state];
                    break;
                case Snowman.SnowmanState.FullyMelted:
                case Snowman.SnowmanState.Destroyed:
                    this.mMeltedAmount = Snowman.kMeltingPoints[1];
                    empty = "snowman" + Snowman.kSnowmanTypeModelNames[(int)this.mSnowmanType] + Snowman.kSnowmanSharedModelNames[(int)state];
                    break;
            }
            Snowman.SnowmanState snowmanState2 = state;
            // The fully melted and destroyed shapes get their own footprints. Every other state
            // uses the standing-snowman footprint.
            if (snowmanState2 == Snowman.SnowmanState.FullyMelted)
            {
                base.EnableFootprint("snowman_jig_ftp_pathingShape");
                base.DisableFootprint("snowman_jig_ftp_pathingShape1");
                base.DisableFootprint("snowman_jig_ftp_destroyed_pathing");
            }
            else if (snowmanState2 != Snowman.SnowmanState.Destroyed)
            {
                base.EnableFootprint("snowman_jig_ftp_pathingShape1");
                base.DisableFootprint("snowman_jig_ftp_pathingShape");
                base.DisableFootprint("snowman_jig_ftp_destroyed_pathing");
            }
            else
            {
                base.EnableFootprint("snowman_jig_ftp_destroyed_pathing");
                base.DisableFootprint("snowman_jig_ftp_pathingShape1");
                base.DisableFootprint("snowman_jig_ftp_pathingShape");
            }
            // Only previous states with a finished model carry colour patterns worth preserving
            // across the model swap.
            bool flag = false;
            switch (snowmanState)
            {
                case Snowman.SnowmanState.PropsAdded:
                case Snowman.SnowmanState.SlightlyMelted:
                case Snowman.SnowmanState.FullyMelted:
                case Snowman.SnowmanState.Destroyed:
                    flag = true;
                    break;
            }
            SortedList<string, bool> sortedList = new SortedList<string, bool>();
            SortedList<string, Complate> sortedList2 = null;
            if (flag)
            {
                sortedList2 = Complate.ExtractPatterns(this.ObjectId, sortedList);
            }
            base.SetModel(empty, ProductVersion.EP8);
            if (flag)
            {
                ObjectDesigner.ClearObjectDesignPreset(this.ObjectId);
                DesignModeSwap designModeSwap = Complate.SetupDesignSwap(this.ObjectId, sortedList2, false, sortedList);
                if (designModeSwap != null)
                {
                    designModeSwap.ApplyToObject();
                }
            }
            base.SetOpacity(opaque ? 1 : 0, 0f);
        }
        /// <summary>
        /// The first call registers a new listener. Later calls re-add the stored one instead of
        /// creating another.
        /// </summary>
        private void CreateFreezeMeltListener()
        {
            if (this.mMeltingListener == null)
            {
                this.mMeltingListener = EventTracker.AddListener(EventTypeId.kWorldFreezingOrMelting, new ProcessEventDelegate(this.OnWorldFreezingOrMeltingListener));
                return;
            }
            EventTracker.AddListener(this.mMeltingListener);
        }
        private void RemoveFreezeMeltListener()
        {
            if (this.mMeltingListener != null)
            {
                EventTracker.RemoveListener(this.mMeltingListener);
                this.mMeltingListener = null;
            }
        }
        /// <summary>
        /// Handles only melting events for a snowman not in an inventory. PropsAdded becomes
        /// SlightlyMelted at 40 points and SlightlyMelted becomes FullyMelted at 80. Any other
        /// state is replaced by a puddle once the meter reaches kFullyMeltedAmount. Every
        /// transition waits while the snowman is in use. For example, 25 then 20 points turn a
        /// finished snowman slightly melted, and the meter is set back to 40.
        /// </summary>
        private ListenerAction OnWorldFreezingOrMeltingListener(Event e)
        {
            WorldFreezingOrMeltingEvent worldFreezingOrMeltingEvent = e as WorldFreezingOrMeltingEvent;
            if (worldFreezingOrMeltingEvent != null && worldFreezingOrMeltingEvent.IsMelting && !base.InInventory)
            {
                this.mMeltedAmount += worldFreezingOrMeltingEvent.MeltAmount;
                Snowman.SnowmanState snowmanState = this.mCurrentState;
                if (snowmanState != Snowman.SnowmanState.PropsAdded)
                {
                    if (snowmanState != Snowman.SnowmanState.SlightlyMelted)
                    {
                        if (this.mMeltedAmount >= Snowman.kFullyMeltedAmount && !base.InUse)
                        {
                            PuddleManager.AddPuddle(base.Position);
                            this.FadeOut(false, true);
                            // Returning Remove unregisters the listener, so the field is cleared
                            // to stop RemoveFreezeMeltListener from removing it again.
                            this.mMeltingListener = null;
                            return ListenerAction.Remove;
                        }
                    }
                    else if (this.mMeltedAmount >= Snowman.kMeltingPoints[1] && !base.InUse)
                    {
                        this.SetVisualState(Snowman.SnowmanState.FullyMelted);
                    }
                }
                else if (this.mMeltedAmount >= Snowman.kMeltingPoints[0] && !base.InUse)
                {
                    this.SetVisualState(Snowman.SnowmanState.SlightlyMelted);
                }
            }
            return ListenerAction.Keep;
        }
        /// <summary>
        /// Walks the flag values in ascending order. None masks to zero and is skipped, so the list
        /// runs Classic to Hockey; flags Classic and Reaper give [Classic, Reaper].
        /// </summary>
        private static List<Snowman.SnowmanType> GetKnownSnowmanTypesFromSim(Sim sim)
        {
            List<Snowman.SnowmanType> list = new List<Snowman.SnowmanType>();
            Snowman.SnowmanFlagType knownSnowmanTypes = sim.SimDescription.KnownSnowmanTypes;
            Snowman.SnowmanType item = Snowman.SnowmanType.Classic;
            foreach (Snowman.SnowmanFlagType snowmanFlagType in Enum.GetValues(typeof(Snowman.SnowmanFlagType)))
            {
                if ((knownSnowmanTypes & snowmanFlagType) > Snowman.SnowmanFlagType.None)
                {
                    switch (snowmanFlagType)
                    {
                        case Snowman.SnowmanFlagType.Classic:
                            item = Snowman.SnowmanType.Classic;
                            break;
                        case Snowman.SnowmanFlagType.Evil:
                            item = Snowman.SnowmanType.Evil;
                            break;
                        case Snowman.SnowmanFlagType.Alien:
                            item = Snowman.SnowmanType.Alien;
                            break;
                        case Snowman.SnowmanFlagType.Clown:
                            item = Snowman.SnowmanType.Clown;
                            break;
                        case Snowman.SnowmanFlagType.Reaper:
                            item = Snowman.SnowmanType.Reaper;
                            break;
                        case Snowman.SnowmanFlagType.Hockey:
                            item = Snowman.SnowmanType.Hockey;
                            break;
                        default:
                            item = Snowman.SnowmanType.Classic;
                            break;
                    }
                    list.Add(item);
                }
            }
            return list;
        }
        /// <summary>
        /// Random, or any value outside the six types, counts as not known.
        /// </summary>
        private static bool DoesSimKnowSnowmanType(Sim s, Snowman.SnowmanType snowmanType)
        {
            switch (snowmanType)
            {
                case Snowman.SnowmanType.Classic:
                    return (s.SimDescription.KnownSnowmanTypes & Snowman.SnowmanFlagType.Classic) > Snowman.SnowmanFlagType.None;
                case Snowman.SnowmanType.Evil:
                    return (s.SimDescription.KnownSnowmanTypes & Snowman.SnowmanFlagType.Evil) > Snowman.SnowmanFlagType.None;
                case Snowman.SnowmanType.Alien:
                    return (s.SimDescription.KnownSnowmanTypes & Snowman.SnowmanFlagType.Alien) > Snowman.SnowmanFlagType.None;
                case Snowman.SnowmanType.Clown:
                    return (s.SimDescription.KnownSnowmanTypes & Snowman.SnowmanFlagType.Clown) > Snowman.SnowmanFlagType.None;
                case Snowman.SnowmanType.Reaper:
                    return (s.SimDescription.KnownSnowmanTypes & Snowman.SnowmanFlagType.Reaper) > Snowman.SnowmanFlagType.None;
                case Snowman.SnowmanType.Hockey:
                    return (s.SimDescription.KnownSnowmanTypes & Snowman.SnowmanFlagType.Hockey) > Snowman.SnowmanFlagType.None;
            }
            return false;
        }
        /// <summary>
        /// Random maps to None, so OR-ing it in leaves the sim's known types unchanged.
        /// </summary>
        private static void UpdateKnownSnowmanTypesForSim(Sim sim, Snowman.SnowmanType learnedType)
        {
            Snowman.SnowmanFlagType snowmanFlagType = Snowman.SnowmanFlagType.None;
            switch (learnedType)
            {
                case Snowman.SnowmanType.Classic:
                    snowmanFlagType = Snowman.SnowmanFlagType.Classic;
                    break;
                case Snowman.SnowmanType.Evil:
                    snowmanFlagType = Snowman.SnowmanFlagType.Evil;
                    break;
                case Snowman.SnowmanType.Alien:
                    snowmanFlagType = Snowman.SnowmanFlagType.Alien;
                    break;
                case Snowman.SnowmanType.Clown:
                    snowmanFlagType = Snowman.SnowmanFlagType.Clown;
                    break;
                case Snowman.SnowmanType.Reaper:
                    snowmanFlagType = Snowman.SnowmanFlagType.Reaper;
                    break;
                case Snowman.SnowmanType.Hockey:
                    snowmanFlagType = Snowman.SnowmanFlagType.Hockey;
                    break;
            }
            SimDescription simDescription = sim.SimDescription;
            simDescription.KnownSnowmanTypes |= snowmanFlagType;
        }
        /// <summary>
        /// Places a Random snowman at the actor's position. The actor is queued next as builder and
        /// the target as helper, both marked PushedFromSocial so Run keeps these roles. Priority
        /// and autonomy come from the pushing social. If placement fails, only a user-directed
        /// social notifies the actor.
        /// </summary>
        public static void PushMakeSnowmanOnSims(Sim actor, Sim target, InteractionInstance pushingSocial)
        {
            Snowman snowman;
            if (Snowman.MakeSnowman.CreateAndPlaceSnowman(Snowman.SnowmanType.Random, actor.Position, actor.ForwardVector, out snowman, actor.HasTrait(TraitNames.AllWeatherChampion)))
            {
                Snowman.MakeSnowman makeSnowman = (Snowman.MakeSnowman)Snowman.MakeSnowman.Singleton.CreateInstance(snowman, actor, pushingSocial.GetPriority(), pushingSocial.Autonomous, true);
                makeSnowman.IsHelper = false;
                makeSnowman.PushedFromSocial = true;
                Snowman.MakeSnowman makeSnowman2 = (Snowman.MakeSnowman)Snowman.MakeSnowman.Singleton.CreateInstance(snowman, target, pushingSocial.GetPriority(), pushingSocial.Autonomous, true);
                makeSnowman2.IsHelper = true;
                makeSnowman2.PushedFromSocial = true;
                makeSnowman.LinkedInteractionInstance = makeSnowman2;
                actor.InteractionQueue.AddNext(makeSnowman);
                target.InteractionQueue.AddNext(makeSnowman2);
                return;
            }
            if (!pushingSocial.Autonomous)
            {
                actor.ShowTNSIfSelectable(TNSNames.NotEnoughSpaceToBuildSnowman);
            }
        }
        /// <summary>
        /// Object hits pass only on a Snowman. Water, roof and excluded terrain types fail. Any
        /// other terrain hit must be outdoors and routable for the actor, and on a residential lot
        /// the actor must be greeted there. Every hit that gets past these checks, including a None
        /// hit, finally fails if the floor location at the point has a pool.
        /// </summary>
        private static InteractionTestResult SharedTerrainTests(ref InteractionInstanceParameters parameters)
        {
            GameObjectHit hit = parameters.Hit;
            GameObjectHitType mType = hit.mType;
            Vector3 mPoint = hit.mPoint;
            if (mType != GameObjectHitType.Object)
            {
                if (mType != GameObjectHitType.None)
                {
                    switch (mType)
                    {
                        case GameObjectHitType.WaterSea:
                        case GameObjectHitType.WaterPond:
                        case GameObjectHitType.WaterPool:
                        case GameObjectHitType.RoofSimAccess:
                        case GameObjectHitType.TerrainMisc:
                        case GameObjectHitType.TerrainExclude:
                        case GameObjectHitType.TerrainNonFertile:
                            return InteractionTestResult.Gen_BadTerrainType;
                        default:
                            if (!World.IsPositionOutside(mPoint))
                            {
                                return InteractionTestResult.Common_DisallowedInRoom;
                            }
                            Route route = parameters.Actor.CreateRoute();
                            if (!route.IsPointRoutable(mPoint))
                            {
                                return InteractionTestResult.Gen_BadTerrainType;
                            }
                            Lot lotAtPoint = LotManager.GetLotAtPoint(parameters.Hit.mPoint);
                            if (lotAtPoint.IsResidentialLot && !(parameters.Actor as Sim).IsGreetedOnLot(lotAtPoint))
                            {
                                return InteractionTestResult.Tuning_LotAvailability;
                            }
                            break;
                    }
                }
            }
            else if (!(parameters.Target is Snowman))
            {
                return InteractionTestResult.GenericBlocked;
            }
            LotLocation invalid = LotLocation.Invalid;
            ulong lotLocationAtFloor = World.GetLotLocationAtFloor(mPoint, ref invalid);
            if (World.HasPool(lotLocationAtFloor, invalid))
            {
                return InteractionTestResult.Gen_BadTerrainType;
            }
            return InteractionTestResult.Pass;
        }
    }
}

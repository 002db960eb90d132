/*
 * Models a Sim seated on a container object and supplies the posture logic the Sim needs while
 * seated. The constructor records the container, its ObjectId and the seat part, hooks animation
 * state handlers, turns off the Sim's dynamic footprint and, on ice sculptures, adds a paused
 * Chilly buff; OnExitPosture and OnReset undo these. Satisfaction scores each commodity check from
 * 0 to 1 against the container, its seating group or its parent. GetTransition uses those scores
 * to ask the sittable for a sit-angle transition before falling back to the base class. The
 * group-talk methods share one pattern: consume any pending BridgeOrigin, rebind the state machine
 * actors, then request the "Talk" or "Listen" state, or loop an idle.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.InteractionsShared;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Seating;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.SACS;

namespace Sims3.Gameplay.ActorSystems
{
    public class SittingPosture : Posture, ISeatedSocialPosture, ISeatPosture, ICountsAsSittingForCarry
    {
        /// <summary>
        /// The seat part the Sim occupies. It is set in the constructor and by the Seat setter, and
        /// read for the IK suffix in GetPostureStateMachine and when clearing occupancy in OnReset.
        /// </summary>
        public PartReference<SitData> Part;
        private IGameObject mContainer;
        /// <summary>
        /// Kept so Container can find the object again through the Simulator when mContainer is
        /// null.
        /// </summary>
        private ObjectGuid mContainerGuid;
        private Sim mSim;

        public Sim Sim => mSim;

        /// <summary>
        /// Goes through Container rather than mContainer, so it can re-resolve the object from its
        /// guid.
        /// </summary>
        public bool ContainerIsBarStool => Container is IChairBarStool;
        protected SittingPosture()
        {
            // Do Nothing
        }

        /// <summary>
        /// The container must be non-null, because its ObjectId is read directly. It is also passed
        /// as a GameObject to SittingHelpers.CastToSittable to get the idle state name.
        /// </summary>
        public SittingPosture(IGameObject container, Sim sim, StateMachineClient smc, Sims3.Gameplay.ObjectComponents.SitData sitPart)
            : base(smc)
        {
            mContainer = container;
            mContainerGuid = container.ObjectId;
            mSim = sim;
            Part.SetTarget(sitPart);

            // Entering "motiveDistress" starts the distress idle. Entering the sittable's idle
            // state leaves it again through TriggerFacialIdle. Entering "Sit" stops any overlays.
            smc.AddPersistentStateEnteredEventHandler("motiveDistress", sim.IdleManager.OnEnterDistressIdle);
            smc.AddPersistentStateEnteredEventHandler(SittingHelpers.CastToSittable(container as GameObject).GetIdleStateName(mSim), TriggerFacialIdle);
            smc.AddPersistentStateEnteredEventHandler("Sit", CancelSittingOverlay);

            // Stays disabled for as long as the Sim is seated; OnExitPosture turns it back on.
            mSim.SimRoutingComponent.DisableDynamicFootprint();
            if (container.SculptureComponent != null && container.SculptureComponent.Material == SculptureComponent.SculptureMaterial.Ice)
            {
                // Added paused; OnExitPosture unpauses Chilly when the Sim leaves the posture.
                mSim.BuffManager.AddElementPaused(BuffNames.Chilly, Origin.FromSittingOnIce);
            }
        }

        /// <summary>
        /// Handler for entering the sittable's idle state. It ends any distress idle first, so the
        /// facial idle is not played over it.
        /// </summary>
        public void TriggerFacialIdle(StateMachineClient smc, IEvent evt)
        {
            mSim.IdleManager.OnExitDistressIdle(smc, evt);
            mSim.PlayFacialIdle(smc, evt);
        }

        public void CancelSittingOverlay(StateMachineClient smc, IEvent evt)
        {
            mSim.OverlayComponent.StopAllOverlays();
        }

        public override bool PerformIdleLogic => false;

        /// <summary>
        /// The AddSocialInteraction entries go into the seated social list. The AddInteraction
        /// entries are paired with mSim as the target. MakeMoveSimA is registered both ways when
        /// EP5 is installed.
        /// </summary>
        protected override void PopulateInteractions()
        {
            AddSocialInteraction(Sims3.Gameplay.Objects.Seating.StartSeatedCuddleA.Singleton);
            AddSocialInteraction(Sims3.Gameplay.Objects.Seating.CallOver_Seated.Singleton);

            if (Sims3.SimIFace.GameUtils.IsInstalled(ProductVersion.EP5))
            {
                AddSocialInteraction(Sims3.Gameplay.Objects.Seating.MakeMoveSimA.Singleton);
                AddInteraction(Sims3.Gameplay.Objects.Seating.MakeMoveSimA.Singleton, mSim);
            }

            AddInteraction(Sims3.Gameplay.Objects.Seating.StartSeatedCuddleA.Singleton, mSim);
            AddInteraction(Sims3.Gameplay.Objects.Seating.CuddleSeatedKiss.Singleton, mSim);
            AddInteraction(Sims3.Gameplay.Objects.Seating.CuddleSeatedMakeOut.Singleton, mSim);

            if (Sims3.SimIFace.GameUtils.IsInstalled(ProductVersion.EP9))
            {
                AddInteraction(Sims3.Gameplay.Objects.Seating.SitOnSim.Singleton, mSim);
            }
        }

        public override bool AllowsReactionOverlay()
        {
            return true;
        }
        public override bool AllowsNormalSocials()
        {
            return true;
        }
        public override bool AllowsRouting()
        {
            return false;
        }
        /// <summary>
        /// This posture always allows normal socials, so in effect only the actor's own posture
        /// decides whether the seated socials are offered.
        /// </summary>
        public override void AddInteractions(IActor actor, IActor target, List<InteractionObjectPair> results)
        {
            if (AllowsNormalSocials() && actor.Posture.AllowsNormalSocials())
            {
                Sims3.Gameplay.Socializing.SocialComponent.AddInteractionsForSeatedSocialPosture(actor, target, results, this.Interactions);
            }
        }
        /// <summary>
        /// Resolves the container lazily. If the cached reference is null and the guid is valid,
        /// the object is looked up through its proxy. A missing proxy returns null without caching
        /// anything. If the proxy target is not an IGameObject, mContainer stays null and the
        /// lookup is tried again on the next read.
        /// </summary>
        public override Sims3.Gameplay.Interfaces.IGameObject Container
        {
            get
            {
                if (mContainer == null && mContainerGuid.IsValid)
                {
                    IScriptProxy proxy = Simulator.GetProxy(mContainerGuid);
                    if (proxy == null)
                        return null;
                    mContainer = proxy.Target as IGameObject;
                }
                return mContainer;
            }
        }
        public override string Name
        {
            get
            {
                return Localization.LocalizeString("Gameplay/Actors/Postures:Sitting", new object[0]);
            }
        }
        /// <summary>
        /// Any of the four carrying postures counts as compatible, so a Sim can sit down while
        /// carrying a child, object, pet or holo pet; anything else goes to the base rule.
        /// </summary>
        public override bool Compatible(Posture currentPosture)
        {
            if (currentPosture.Satisfies(CommodityKind.CarryingChild, null) ||
                currentPosture.Satisfies(CommodityKind.CarryingObject, null) ||
                currentPosture.Satisfies(CommodityKind.CarryingPet, null) ||
                currentPosture.Satisfies(CommodityKind.CarryingHoloPet, null))
            {
                return true;
            }
            return base.Compatible(currentPosture);
        }
        /// <summary>
        /// If the Sim sat down while carrying an object, the check fails for any non-null options
        /// that lack a CarryingObject check. If the Sim sat down while carrying a holo pet, the
        /// MayCarryChild requirement is dropped to None before the base check.
        /// </summary>
        public override bool Satisfies(PreconditionOptions options, Sims3.Gameplay.Interfaces.IGameObject target, Sims3.Gameplay.Autonomy.CommodityKind requiredCheck)
        {
            if (PreviousPosture != null)
            {
                if (PreviousPosture is SimCarryingObjectPosture)
                {
                    if (options != null && !options.ContainsCheck(CommodityKind.CarryingObject))
                        return false;
                }
                else if (requiredCheck == CommodityKind.MayCarryChild
                    && PreviousPosture.Satisfies(CommodityKind.CarryingHoloPet, null))
                {
                    requiredCheck = CommodityKind.None;
                }
            }
            return base.Satisfies(options, target, requiredCheck);
        }
        /// <summary>
        /// Scores how well this seated posture meets a condition, from 0 to 1. Any kind not listed
        /// here scores 0.
        /// </summary>
        public override float Satisfaction(Sims3.Gameplay.Autonomy.CommodityKind condition, Sims3.Gameplay.Interfaces.IGameObject target)
        {
            switch (condition)
            {
                case CommodityKind.Sitting:
                    return 1.0f;
                case CommodityKind.MayCarryChild:
                    return 1.0f;
                case CommodityKind.InFrontOfSurfaceForTarget:
                    if (target.IsObjectInFrontOfMe(Container))
                        return 1.0f;
                    return 0.0f;
                case CommodityKind.ChairNotScootedIntoSurface:
                    {
                        IChairDining chair = Container as IChairDining;
                        if (chair != null && !chair.IsScootedIn())
                            return 1.0f;
                    }
                    return 1.0f;
                // Bar stools count as scooted in. A dining chair counts only if IsScootedIn
                // reports true, and any other container scores 0.
                case CommodityKind.ChairScootedIntoSurface:
                    if (Container is IChairBarStool)
                        return 1.0f;
                    {
                        IChairDining chair = Container as IChairDining;
                        if (chair != null && chair.IsScootedIn())
                            return 1.0f;
                    }
                    return 0.0f;
                case CommodityKind.ChairIsNotBarstool:
                    if (Container is IChairBarStool)
                        return 0.0f;
                    return 1.0f;
                case CommodityKind.IsTarget:
                    if (target == Container)
                        return 1.0f;
                    return 0.0f;
                // Both the target and the container must have seating groups, and the groups must
                // be the same object.
                case CommodityKind.IsTargetGroup:
                    IHasSeatingGroup containerTargetGroup = target as IHasSeatingGroup;
                    IHasSeatingGroup containerGroup = Container as IHasSeatingGroup;
                    if (containerTargetGroup != null && containerGroup != null
                        && containerTargetGroup.SeatingGroup == containerGroup.SeatingGroup)
                    {
                        return 1.0f;
                    }
                    return 0.0f;
                // Same test as IsTargetGroup, but it also needs a usable neighbour seat. mSim's
                // seat is looked up in the group, and the check passes if its left or right part
                // can be used by mSim. For example, a Sim in the middle of a three-seat couch with
                // the left seat taken and the right seat free scores 1.
                case CommodityKind.IsTargetGroupAndHasTwoSeats:
                    {
                        IHasSeatingGroup containerTargetGroup2 = target as IHasSeatingGroup;
                        IHasSeatingGroup containerGroup2 = Container as IHasSeatingGroup;

                        if (containerTargetGroup2 != null && containerGroup2 != null
                            && containerTargetGroup2.SeatingGroup == containerGroup2.SeatingGroup)
                        {
                            Seat seat = containerGroup2.SeatingGroup[mSim];
                            if (PartData.CanBeUsedBy(seat.Left, mSim) || PartData.CanBeUsedBy(seat.Right, mSim))
                                return 1.0f;
                        }
                        return 0.0f;
                    }
                case CommodityKind.NextToTarget:
                    // If the target is not a Sim, the seating group is indexed with null.
                    IHasSeatingGroup destGroup = Container as IHasSeatingGroup;
                    // if there is a target for the chair then we take that into account when evaluateing nearbyness.
                    if (destGroup != null && destGroup.SeatingGroup[(target as Sim)] != null)
                        return 1.0f;
                    return 0.0f;
                case CommodityKind.MutualFacing:
                    return GameObject.MutuallyFacing(Container, target);
                // If the head interaction is a long-range seated social, the only test is whether
                // mSim's current posture is on this container. Otherwise there are three passing
                // cases: the target Sim sits on the same container; both containers share the same
                // non-null parent; or the target is in the same room, closer than
                // MaxDistanceForGroupTalk, inside the container's vision cone, and is either a
                // standing Sim or sees the container in its own vision cone.
                case CommodityKind.CanGroupChat:
                    InteractionInstance headInteraction = mSim.InteractionQueue.GetHeadInteraction();
                    if (headInteraction != null)
                    {
                        SeatedSocialInteractionA.SeatedDefinition interaction = headInteraction.InteractionDefinition as SeatedSocialInteractionA.SeatedDefinition;
                        if (interaction != null && interaction.IsLongRange)
                        {
                            if (mSim.Posture != null && mSim.Posture.Container == Container)
                                return 1.0f;
                            else
                                return 0.0f;
                        }
                    }
                    IGameObject targetContainer = null;
                    Sim targetSim = target as Sim;
                    if (targetSim != null)
                    {
                        targetContainer = targetSim.Posture.Container;
                    }
                    if (targetContainer == Container)
                    {
                        return 1.0f;
                    }
                    else if (targetContainer != null && targetContainer.Parent == Container.Parent && Container.Parent != null)
                    {
                        return 1.0f;
                    }
                    else if (Container.RoomId == target.RoomId
                        && Container.GetDistanceToObject(target) < Sim.MaxDistanceForGroupTalk
                        && Container.PointIsInVisionCone(target.Position)
                        && ((targetSim != null && targetSim.Posture is Sim.StandingPosture) || target.PointIsInVisionCone(Container.Position)))
                    {
                        return 1.0f;
                    }
                    return 0.0f;
                // A null target scores 1; otherwise the container's parent must be the target
                // itself.
                case CommodityKind.ContainerParentedToTarget:
                    if (target != null && Container.Parent != target)
                    {
                        return 0.0f;
                    }
                    else
                    {
                        return 1.0f;
                    }
                case CommodityKind.ContainerParentedToExtendedTarget:
                    if(target is IExtendableObject &&  ((IExtendableObject)target).IsParentedExtended(Container))
                    {
                        return 1.0f;
                    }
                    else
                    {
                        return 0.0f;
                    } 
                // Checks the Sim's live posture, not this instance, so any sitting posture the Sim
                // is in right now scores 1.
                case CommodityKind.PreferIfCurrentPosture:
                    if (mSim.Posture is SittingPosture)
                    {
                        return 1.0f;
                    }
                    else 
                    {
                        return 0.0f;
                    }
                    
                case CommodityKind.FacingTarget:
                    return Container.ObjectFacingMe(target);
                // Returns 0.5 instead of 0 when the test cannot pass, so a failed match lowers the
                // score without ruling the seat out. A score of 1 needs the container's parent to
                // be an IChairOwningEatingSurface, the target's parent to be a Sim, and that Sim
                // to have a relative sitting at the surface.
                case CommodityKind.NextToSim:
                    // code to check that the target sims are next to each other.
                    Sims3.Gameplay.Interfaces.IChairOwningEatingSurface chairOwner = Container.Parent as Sims3.Gameplay.Interfaces.IChairOwningEatingSurface;
                    Sim targetSimToBeNearTo = target.Parent as Sim;

                    if (chairOwner == null || targetSimToBeNearTo == null || !chairOwner.HasRelativeSittingAtSurface(targetSimToBeNearTo))
                        return 0.5f;
                    else
                        return 1.0f;
            }
            return 0.0f;
        }
        /// <summary>
        /// Delegates to the container's sittable. Returns null when there is no sittable or it
        /// offers no transition.
        /// </summary>
        private InteractionInstance GetSitAngleTransition(InteractionInstance interaction)
        {
            ISittable sittable = SittingHelpers.CastToSittable(Container as GameObject);

            if (sittable != null)
            {
                return sittable.GetSitAngleTransition(interaction);
            }
            return null;
        }
        /// <summary>
        /// A Sim who sat down while carrying an object, facing an interaction that does not allow
        /// carrying, gets the previous posture's standing transition. Otherwise each Sitting
        /// precondition set is checked. If all its conditions are satisfied against the interaction
        /// target (an empty list passes), the sittable's sit-angle transition is tried, and the
        /// first non-null one wins. If none is found, the base transition is used.
        /// </summary>
        public override InteractionInstance GetTransition(InteractionInstance interaction)
        {
            if (PreviousPosture is SimCarryingObjectPosture)
                if (!(interaction.PosturePreconditions.ContainsCheck(CommodityKind.CarryingObject)))
                    return PreviousPosture.GetStandingTransition();

            foreach (PreconditionSet set in interaction.PosturePreconditions.Sets)
            {
                if (set.Commodity == CommodityKind.Sitting)
                {
                    // Check for valid sit angles.
                    bool found = true;
                    foreach (CommodityKind check in set.Conditions)
                    {
                        // Special cases of sitting
                        if (check == CommodityKind.ChairNotScootedIntoSurface ||
                            check == CommodityKind.ChairScootedIntoSurface)
                        {
                            continue;
                        }

                        found = Satisfies(check, interaction.Target);
                        if (!found)
                            break;
                    }
                    if (found)
                    {
                        InteractionInstance tran = GetSitAngleTransition(interaction);
                        if (tran != null)
                            return tran;
                    }
                }
            }
            return base.GetTransition(interaction);
        }
        /// <summary>
        /// Builds a Stand interaction on the container with the Sim's inherited priority and
        /// returns it already initialised for the caller to run.
        /// </summary>
        public override InteractionInstance GetStandingTransition()
        {
            Stand stand = new Stand();
            InteractionObjectPair iop = new InteractionObjectPair(Stand.Singleton, Container);
            InteractionInstanceParameters parameters = new InteractionInstanceParameters(iop, mSim, mSim.InheritedPriority(), false, false);
            stand.Init(ref parameters);
            return stand;
        }
        /// <summary>
        /// Falls back to the Sim's current BridgeOrigin when the container is gone or has no
        /// sittable. Otherwise it passes the EnjoyingMusic buff state to the animation, requests
        /// the sittable's idle state with MaintainPreviousStateEntries, and returns a bridge origin
        /// that leads back to the sit state.
        /// </summary>
        public override BridgeOrigin Idle()
        {
            base.Idle();

            GameObject container = Container as GameObject;

            if (container == null)
                return mSim.BridgeOrigin;

            ISittable sittable = SittingHelpers.CastToSittable(container);

            // Runs before the sittable check, so the tutorial step is completed even when the
            // couch has no sittable.
            if (mSim == Sims3.Gameplay.Tutorial.IntroTutorial.TutorialSim
                && container is ICouch)
                Sims3.Gameplay.Tutorial.IntroTutorial.StateComplete(TutorialStates.SatOnCouch);

            if (sittable == null)
                return mSim.BridgeOrigin;

            CurrentStateMachine.SetParameter("EnjoyingMusic", mSim.BuffManager.HasElement(BuffNames.EnjoyingMusic));

            CurrentStateMachine.RequestState(true, "x", sittable.GetIdleStateName(mSim), DriverRequestFlags.MaintainPreviousStateEntries);
            return new BridgeOrigin(CurrentStateMachine, "x", true, new string[] { sittable.GetSitStateName() });
        }
        public override ScriptPosture GetSacsPostureParameter()
        {
            return ScriptPosture.Sit;
        }
        public override void Shoo(bool yield, List<Sim> shooedSims)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        /// <summary>
        /// Binds the container as "sitTemp" and passes the seat's IK suffix. Part.Target has to be
        /// set, since its IKSuffix is read without a null check.
        /// </summary>
        public override StateMachineClient GetPostureStateMachine(PostureInteractions interaction, GetStateMachineDelegate GetInteractionStateMachine)
        {
            StateMachineClient stateMachine = GetInteractionStateMachine();
            stateMachine.SetActor("sitTemp", Container);
            stateMachine.SetParameter("sitTemplateSuffix", Part.Target.IKSuffix);

            return stateMachine;
        }
        /// <summary>
        /// Clears the seat's occupant, resets the container if the Sim was using it, disposes the
        /// state machine and removes Comfy. It returns null rather than a follow-up posture.
        /// </summary>
        public override Posture OnReset(IGameObject objectBeingReset)
        {
            SitData spot = Part.Target;
            if (spot != null && Container != null && Container.PartComponent != null)
            {
                spot.SetContainedSim(null, Container.PartComponent);
            }
            if (Container != null && Container.IsActorUsingMe(Sim))
            {
                Container.SetObjectToReset();
            }
            if (CurrentStateMachine != null)
            {
                CurrentStateMachine.Dispose();
                CurrentStateMachine = null;
            }

            mSim.BuffManager.RemoveElement(BuffNames.Comfy);

            return null;
        }

        /// <summary>
        /// Undoes what the constructor set up: the dynamic footprint comes back and the paused
        /// Chilly buff resumes. The base exit runs last.
        /// </summary>
        public override void OnExitPosture()
        {
            IntroTutorial.StateComplete(TutorialStates.ActionCancelled);
            mSim.SimRoutingComponent.EnableDynamicFootprint();
            mSim.BuffManager.UnpauseBuff(BuffNames.Chilly);
            base.OnExitPosture();
        }

        /// <summary>
        /// Only distress idles are handled. The facial idle is stopped, then the Sim is locked into
        /// "motiveDistress", whose entry the constructor hooked to the distress idle handler. Other
        /// scheduled idles are ignored.
        /// </summary>
        public override void PlayScheduledIdle(IdleAnimationData idleAnimData, string jazzStateNamePrefix, bool isDistressIdle)
        {
            if ( isDistressIdle )
            {
                mSim.IdleManager.StopFacialIdle(true);
                mSim.Posture.CurrentStateMachine.RequestState(true, "x", "motiveDistress", DriverRequestFlags.LockDown);
            }
        }

        public override bool ReactionAllowed()
        {
            return mSim.IsPet;
        }

        /// <summary>
        /// Reads mContainer directly, so it does not re-resolve the container from its guid.
        /// </summary>
        public override string ToString()
        {
            return "Sitting on " + mContainer.ToString();
        }

        public virtual void OnSeatVacated()
        {
        }

        /// <summary>
        /// Does nothing unless the posture satisfies Sitting. Any pending BridgeOrigin is cleared
        /// from the Sim before it is run, so it is used only once and ahead of the locked
        /// "sitting_living" request.
        /// </summary>
        public void EnsureSeatPosture()
        {
            if (!Satisfies(CommodityKind.Sitting, null))
                return;

            BridgeOrigin origin = mSim.BridgeOrigin;
            if (origin != null)
            {
                mSim.BridgeOrigin = null;
                origin.MakeOrSkipRequest(true, CurrentStateMachine);
            }

            CurrentStateMachine.RequestState(true, "x", "sitting_living", DriverRequestFlags.LockDown);
        }

        /// <summary>
        /// The setter moves the posture to the seat's host and rebinds the animation actors.
        /// mContainerGuid keeps the value set in the constructor. CurrentStateMachine must exist
        /// when this is called.
        /// </summary>
        public Seat Seat
        {
            get
            {
                return Part.Target as Seat;
            }
            set
            {
                mContainer = value.Host;
                CurrentStateMachine.SetActor("sitTemplate", mContainer);
                CurrentStateMachine.SetActor("seatOrigin", mContainer);
                CurrentStateMachine.SetActor("surface", mSim);

                Part.Target = value;
            }
        }

        /// <summary>
        /// True when either the current speaker or the Sim being talked to is someone other than
        /// mSim. For example, speaker mSim and talk-to B gives true; if both are mSim the result is
        /// false.
        /// </summary>
        private bool SimIsTalkingToOtherSim
        {
            get
            {
                return mSim.GroupTalkCurrentSpeaker != mSim || mSim.GroupTalkSimToTalkTo != mSim;
            }
        }

        /// <summary>
        /// Animated sofa chats need the sittable's idle state to be "sitting_idle_living" and a
        /// running interaction whose target does not implement
        /// ICantUseAnimatedSittingSocialsWhenUsing. A missing container or sittable gives false.
        /// </summary>
        private bool SimCanUseSofaChats
        {
            get
            {
                GameObject container = Container as GameObject;
                if (container != null)
                {
                    ISittable sittable = SittingHelpers.CastToSittable(container);
                    if (sittable != null && sittable.GetIdleStateName(mSim) == "sitting_idle_living")
                    {
                        InteractionInstance interaction = mSim.InteractionQueue.RunningInteraction;
                        if (interaction != null && interaction.Target is ICantUseAnimatedSittingSocialsWhenUsing)
                        {
                            return false;
                        }
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Returns true only after a blocking, immediate, locked-down "Talk" request. If the Sim is
        /// not talking to another Sim, it loops an idle and returns false.
        /// </summary>
        public override bool GroupTalkStartTalking()
        {
            if (!SimCanUseSofaChats)
            {
                return false;
            }

            if (SimIsTalkingToOtherSim)
            {
                BridgeOrigin origin = mSim.BridgeOrigin;
                if (origin != null)
                {
                    mSim.BridgeOrigin = null;
                    origin.MakeOrSkipRequest(true, CurrentStateMachine);
                }

                CurrentStateMachine.SetActor("sitTemplate", mContainer);
                CurrentStateMachine.SetActor("seatOrigin", mContainer);
                CurrentStateMachine.SetActor("surface", mSim);
                CurrentStateMachine.RequestState(true, "x", "Talk", DriverRequestFlags.Immediate | DriverRequestFlags.Blocking | DriverRequestFlags.LockDown);
                return true;
            }
            else
            {
                mSim.LoopIdle();
            }

            return false;
        }

        /// <summary>
        /// Requests "Listen" without blocking. It returns false on every path, even after the
        /// request.
        /// </summary>
        public override bool GroupTalkStartListening()
        {
            if (!SimCanUseSofaChats)
            {
                return false;
            }

            if (SimIsTalkingToOtherSim)
            {
                BridgeOrigin origin = mSim.BridgeOrigin;
                if (origin != null)
                {
                    mSim.BridgeOrigin = null;
                    origin.MakeOrSkipRequest(true, CurrentStateMachine);
                }

                CurrentStateMachine.SetActor("sitTemplate", mContainer);
                CurrentStateMachine.SetActor("seatOrigin", mContainer);
                CurrentStateMachine.SetActor("surface", mSim);
                CurrentStateMachine.RequestState("x", "Listen");
            }
            else
            {
                mSim.LoopIdle();
            }

            return false;
        }

        /// <summary>
        /// Only reports whether a response may play; the response itself is not animated here.
        /// </summary>
        public override bool GroupTalkPlayResponse(ReactionTypes response)
        {
            if (SimCanUseSofaChats && SimIsTalkingToOtherSim)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Puts the Sim back into "Listen" after talking, instead of going to an idle, while the
        /// conversation involves another Sim.
        /// </summary>
        public override void GroupTalkStopTalking()
        {
            if (!SimCanUseSofaChats)
            {
                return;
            }

            if (SimIsTalkingToOtherSim)
            {
                BridgeOrigin origin = mSim.BridgeOrigin;
                if (origin != null)
                {
                    mSim.BridgeOrigin = null;
                    origin.MakeOrSkipRequest(true, CurrentStateMachine);
                }

                CurrentStateMachine.SetActor("sitTemplate", mContainer);
                CurrentStateMachine.SetActor("seatOrigin", mContainer);
                CurrentStateMachine.SetActor("surface", mSim);
                CurrentStateMachine.RequestState("x", "Listen");
            }
            else
            {
                mSim.LoopIdle();
            }
        }

        /// <summary>
        /// Loops an idle only when the Sim is not talking to another Sim. Otherwise it leaves the
        /// current animation state as it is.
        /// </summary>
        public override void GroupTalkStopListening()
        {
            if (!SimCanUseSofaChats)
            {
                return;
            }

            if (!SimIsTalkingToOtherSim)
            {
                mSim.LoopIdle();
                return;
            }
        }
    }
}

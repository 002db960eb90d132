/*
 * An interaction in which a Sim puts out fires on a lot with an extinguisher prop. Init sets the
 * priority from whether the actor is a selectable active firefighter working at the target's lot.
 * Run creates the props, sets up the animation state machine and calls RemoveFire on the target
 * first. After a first success it keeps calling RemoveFire on the nearest remaining fire that
 * subclasses supply through GetObjects. Script events from the state machine drive the spray
 * effect and the hose prop, and Cleanup destroys the props. mCurrentExtinguishable is shared by
 * Run, RemoveFire, the effect handlers and Cleanup.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Services;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.Objects.FireFightingObjects
{
    public abstract class ExtinguishBase : InteractionGameObjectHit<Sim, IExtinguishable>
    {
        /// <summary>
        /// Base spray effect name. The suffix below is appended when the extinguisher is upgraded,
        /// and "fx" is added when the effect is created.
        /// </summary>
        private const string kNormalExtiguishEffectName = "ep2fireextinguisher";

        private const string kUpgradedEffectNameSuffix = "Orange";

        public const string kExtinguishAnimName = "Extinguish";

        public const string kLowAnimName = "Low";

        public const string kMediumAnimName = "Medium";

        public const string kHighAnimName = "High";

        /// <summary>
        /// Both prop guids start invalid, so Cleanup destroys only the props that Run actually
        /// created.
        /// </summary>
        private ObjectGuid mFireHoseProp = ObjectGuid.InvalidObjectGuid;

        private ObjectGuid mExtinguisherGuid = ObjectGuid.InvalidObjectGuid;

        private VisualEffect mExtinguishEffect;

        private static readonly ulong kIconNameHash = ResourceUtils.HashString64("hud_interactions_object_extinguisher");

        /// <summary>
        /// Set in ConfigureInteraction. While it is still Vector3.Empty, GetTargetPosition falls
        /// back to the base position.
        /// </summary>
        private Vector3 mTargetPosition = Vector3.Empty;

        /// <summary>
        /// Set in Run when the actor's occupation is ActiveFireFighter. It selects the jazz graph
        /// and the extinguish animation names.
        /// </summary>
        private bool IsFirefighter;

        private bool mbUpgrade;

        /// <summary>
        /// The object being worked on right now. When it is null, RemoveFire searches the lot for
        /// the closest object it can extinguish.
        /// </summary>
        private IExtinguishable mCurrentExtinguishable;

        /// <summary>
        /// Candidate objects for a lot. RemoveFire copies them into a list and tries the closest
        /// first.
        /// </summary>
        protected abstract IExtinguishable[] GetObjects(Lot lot);

        public override void ConfigureInteraction()
        {
            // Captured here so GetTargetPosition returns this position instead of the base value.
            mTargetPosition = ((IGameObject)Target).Position;
            base.ConfigureInteraction();
        }

        public override Vector3 GetTargetPosition()
        {
            if (mTargetPosition != Vector3.Empty)
            {
                return mTargetPosition;
            }
            return base.GetTargetPosition();
        }

        public override void Init(ref InteractionInstanceParameters parameters)
        {
            Sim sim = parameters.Actor as Sim;
            // A selectable active firefighter working at the target's lot keeps a user-directed
            // priority and is otherwise set to Autonomous. Any other Sim, and any firefighter away
            // from their job lot, gets Fire priority with value 5.
            if (sim.IsActiveFirefighter && sim.IsSelectable)
            {
                Job currentJob = sim.Occupation.CurrentJob;
                if (currentJob != null && currentJob.Lot == parameters.Target.LotCurrent)
                {
                    if (parameters.Priority.Level != InteractionPriorityLevel.UserDirected)
                    {
                        parameters.Priority = new InteractionPriority(InteractionPriorityLevel.Autonomous);
                    }
                }
                else
                {
                    parameters.Priority = new InteractionPriority(InteractionPriorityLevel.Fire, 5f);
                }
            }
            else
            {
                parameters.Priority = new InteractionPriority(InteractionPriorityLevel.Fire, 5f);
            }
            base.Init(ref parameters);
        }

        /// <summary>
        /// Called from Run after the extinguisher prop is created. By default it lowers the
        /// interaction's priority.
        /// </summary>
        protected virtual void InteractionStarted()
        {
            LowerPriority();
        }

        /// <summary>
        /// Returning true lets Run keep removing further fires after the first one. An override
        /// that returns false stops after a single fire.
        /// </summary>
        protected virtual bool LookForNextExguishable()
        {
            return true;
        }

        protected override bool Run()
        {
            if (Actor.Occupation is ActiveFireFighter activeFireFighter)
            {
                IsFirefighter = true;
                mbUpgrade = activeFireFighter.ExtinguisherUpgraded;
            }
            // Upgraded firefighters get a different prop, and GetExtinguishEffectName adds the
            // Orange suffix for them.
            string propName = (mbUpgrade ? "fireExtinguisherUpgraded" : "fireExtinguisher");
            // Created out of the world and then bound to the state machine as the
            // "fireextinguisher" prop actor.
            mExtinguisherGuid = GlobalFunctions.CreateProp(propName, Vector3.OutOfWorld, 0, Vector3.UnitZ);
            InteractionStarted();
            BeginCommodityUpdates();
            mCurrentStateMachine = StateMachineClient.Acquire(Actor, Target.JazzGraphName(IsFirefighter));
            mCurrentStateMachine.SetActor("x", Actor);
            if (mExtinguisherGuid != ObjectGuid.InvalidObjectGuid)
            {
                mCurrentStateMachine.SetPropActor("fireextinguisher", mExtinguisherGuid);
            }
            if (Target.UsesFireHoseProp)
            {
                // The hose stays out of the world until script event 201 moves it to the actor.
                mFireHoseProp = GlobalFunctions.CreateProp("fireHosePortable", ProductVersion.EP3, Vector3.OutOfWorld, 0, Vector3.UnitZ);
                mCurrentStateMachine.SetPropActor("fireHose", mFireHoseProp);
            }
            AddOtherParameters();
            Lot lotCurrent = ((IGameObject)Target).LotCurrent;
            bool checkForBurningSims = Target.CheckForBurningSims;
            if (Actor.HasTrait(TraitNames.Daredevil) || Actor.BuffManager.HasElement(BuffNames.Blizzard))
            {
                Actor.PlayReaction(ReactionTypes.Cheer, "TraitDaredevilFire", ThoughtBalloons.ThoughtBalloonAxis.kLike, ReactionSpeed.ImmediateWithoutOverlay);
            }
            // RemoveFire tries the interaction target first. If no route to it can be planned, it
            // falls back to searching the lot.
            mCurrentExtinguishable = Target;
            // Taken before any fire is removed, so the comparison after the loop can tell whether
            // the major-window-fire state changed during this run.
            bool hasMajorWindowFires = lotCurrent.FireManager.HasMajorWindowFires();
            bool flag = RemoveFire(lotCurrent, checkForBurningSims);
            if (flag)
            {
                // RemoveFire also returns true when another Sim is already using the object, and
                // in that case it does not clear the field. Clearing it here makes each later pass
                // search for the closest remaining fire.
                mCurrentExtinguishable = null;
                // The loop ends when a subclass declines to continue, when no fire gets removed,
                // or when the actor has one of the listed exit reasons.
                while (LookForNextExguishable() && RemoveFire(lotCurrent, checkForBurningSims))
                {
                    mCurrentExtinguishable = null;
                    if (Actor.HasExitReason(ExitReason.HigherPriorityNext | ExitReason.UserCanceled | ExitReason.CanceledByScript | ExitReason.CancelledByPosture))
                    {
                        break;
                    }
                }
            }
            // When no fires are left on the lot, the actor completes both the general and the
            // isolated fire tasks.
            if (lotCurrent.FireManager.FireCount == 0)
            {
                Occupation.SimCompletedTask(Actor, TaskId.Fires);
                Occupation.SimCompletedTask(Actor, TaskId.IsolatedFires);
            }
            if (hasMajorWindowFires != lotCurrent.FireManager.HasMajorWindowFires())
            {
                Occupation.SimCompletedTask(Actor, TaskId.WindowFires, lotCurrent);
            }
            // Both the commodity updates and the return value reflect only the first RemoveFire
            // call, not the later loop passes.
            EndCommodityUpdates(flag);
            return flag;
        }

        /// <summary>
        /// Routes to the current or closest extinguishable object and animates for that object's
        /// extinguish time. It returns true when the fire is put out or the object is already in
        /// use by someone else. It returns false when nothing is reachable, the timed loop fails,
        /// or burning Sims were found and handed off.
        /// </summary>
        private bool RemoveFire(Lot lot, bool checkForBurningSims)
        {
            bool result = false;
            Route route = null;
            RequestWalkStyle(Sim.WalkStyle.Run);
            if (mCurrentExtinguishable != null)
            {
                route = mCurrentExtinguishable.PlanRouteToExtinguish(Actor);
                RoutePlanResult planResult = route.PlanResult;
                // An unreachable object raises its extinguish alarm and is dropped, so the lot
                // search below runs instead.
                if (!planResult.Succeeded())
                {
                    mCurrentExtinguishable.StartExtinguishAlarm();
                    mCurrentExtinguishable = null;
                }
            }
            if (mCurrentExtinguishable == null)
            {
                // The objects are copied into a list so each can be removed once tried. If none is
                // reachable, the field stays null and only the burning-Sim check runs, with the
                // result still false.
                List<IExtinguishable> list = new List<IExtinguishable>(GetObjects(lot));
                while (list.Count > 0)
                {
                    // Objects that cannot be extinguished are skipped without an alarm. Objects
                    // with no route raise their alarm. Every object tried is removed, so the loop
                    // always ends.
                    IExtinguishable closestObject = GlobalFunctions.GetClosestObject(list, Actor);
                    if (closestObject.CanExtinguish())
                    {
                        route = closestObject.PlanRouteToExtinguish(Actor);
                        if (route.PlanResult.Succeeded())
                        {
                            mCurrentExtinguishable = closestObject;
                            break;
                        }
                        closestObject.StartExtinguishAlarm();
                    }
                    list.Remove(closestObject);
                }
            }
            if (mCurrentExtinguishable != null && route != null && Actor.DoRoute(route))
            {
                // If the object already has a user, this counts as success and the Sim does not
                // animate or join the use list.
                if (((IGameObject)mCurrentExtinguishable).UseCount != 0)
                {
                    result = true;
                }
                else
                {
                    if (Actor.TraitManager.HasElement(TraitNames.Daredevil) || Actor.BuffManager.HasElement(BuffNames.Blizzard))
                    {
                        Actor.PlayReaction(ReactionTypes.Cheer, ReactionSpeed.Immediate);
                    }
                    try
                    {
                        ((IGameObject)mCurrentExtinguishable).AddToUseList(Actor);
                        mCurrentStateMachine.EnterState("x", "Enter");
                        string extinguishAnimName = mCurrentExtinguishable.ExtinguishAnimName(Actor, IsFirefighter);
                        AnimateSim(extinguishAnimName);
                        // The timed loop runs for the time the object reports, and its result
                        // decides whether the fire is put out.
                        result = DoTimedLoop(mCurrentExtinguishable.TimeToExtinguish(Actor));
                        ((IGameObject)mCurrentExtinguishable).RemoveFromUseList(Actor);
                        if (result)
                        {
                            // When the object is the interaction's own target, the interaction
                            // detaches from it before its fire is put out.
                            if (mCurrentExtinguishable == Target)
                            {
                                DetachFromTarget();
                            }
                            // Clearing the field right after ExtinguishFire keeps the finally
                            // block from reigniting a fire that is already out.
                            mCurrentExtinguishable.ExtinguishFire();
                            mCurrentExtinguishable = null;
                            EventTracker.SendEvent(EventTypeId.kFirefighterPutOutFire, Actor);
                        }
                    }
                    finally
                    {
                        // A non-null object here means the timed loop failed or an exception
                        // escaped, so the object tries to burst back into flames.
                        if (mCurrentExtinguishable != null)
                        {
                            mCurrentExtinguishable.TryBurstIntoFlames();
                        }
                    }
                    // Plays after both success and failure, but is skipped if an exception left
                    // the try block.
                    AnimateSim("Exit");
                }
            }
            if (checkForBurningSims)
            {
                // Finding and handing off burning Sims turns a success into false, and Run's loop
                // continues only on true.
                result &= !CheckForBurningSims();
            }
            return result;
        }

        public override void Cleanup()
        {
            // The guids are reset after their objects are destroyed, so a repeated call does not
            // destroy them again.
            base.Cleanup();
            StopEffect();
            if (mExtinguisherGuid != ObjectGuid.InvalidObjectGuid)
            {
                Simulator.DestroyObject(mExtinguisherGuid);
                mExtinguisherGuid = ObjectGuid.InvalidObjectGuid;
            }
            if (mFireHoseProp != ObjectGuid.InvalidObjectGuid)
            {
                Simulator.DestroyObject(mFireHoseProp);
                mFireHoseProp = ObjectGuid.InvalidObjectGuid;
            }
            // The actor is removed from the use list only if it is still on it, for example when
            // the interaction stopped mid-animation.
            if (mCurrentExtinguishable != null && ((IGameObject)mCurrentExtinguishable).IsActorUsingMe(Actor))
            {
                ((IGameObject)mCurrentExtinguishable).RemoveFromUseList(Actor);
            }
        }

        /// <summary>
        /// Returns true when burning Sims with no one helping them are handed off. A service
        /// firefighter records newly burning Sims in the lot's firefighter information and switches
        /// situation. Any other Sim acts only with the Brave trait, by pushing an extinguish
        /// interaction on the first burning Sim.
        /// </summary>
        private bool CheckForBurningSims()
        {
            bool result = false;
            List<Sim> objects = Actor.LotCurrent.GetObjects<Sim>(FirefighterSituation.IsSimOnFireAndNotBeingHelped);
            if (objects != null && objects.Count > 0)
            {
                bool flag = true;
                // For a service firefighter the Brave path is never taken, even when no new Sim
                // was recorded.
                if (Actor.Service is Firefighter)
                {
                    flag = false;
                    Firefighter.FirefighterInformation value = null;
                    if (Firefighter.sFirefighterDictionary.TryGetValue(Actor.LotCurrent.LotId, out value))
                    {
                        foreach (Sim item in objects)
                        {
                            // Sims already listed as burning or being extinguished are skipped, so
                            // each Sim is recorded only once.
                            if (!item.HasBeenDestroyed && !value.SimsThatAreBurning.Contains(item) && !value.SimsThatAreBeingExtinguished.Contains(item))
                            {
                                value.SimsThatAreBurning.Add(item);
                                result = true;
                            }
                        }
                    }
                    if (result)
                    {
                        FirefighterSituation.SetSituationToExtinguishSim(Actor, null);
                    }
                }
                if (flag && Actor.HasTrait(TraitNames.Brave))
                {
                    result = Fire.PushExtinguishSim(Actor, objects[0]);
                }
            }
            return result;
        }

        protected virtual void AddOtherParameters()
        {
            // isFireman checks for the Firefighter service, unlike IsFirefighter, which checks the
            // ActiveFireFighter occupation.
            mCurrentStateMachine.SetParameter("isFireman", Actor.Service is Firefighter);
            // Events 201 and 202 show and hide the hose. The spray-effect events 101 and 102 are
            // registered only when the target requests them.
            mCurrentStateMachine.AddPersistentScriptEventHandler(201u, ShowFireHoseProp);
            mCurrentStateMachine.AddPersistentScriptEventHandler(202u, HideFireHoseProp);
            if (Target.AddExtinguishEventHandle(IsFirefighter))
            {
                mCurrentStateMachine.AddPersistentScriptEventHandler(101u, StartExtinguisherEffects);
                mCurrentStateMachine.AddPersistentScriptEventHandler(102u, StopExtinguisherEffects);
            }
        }

        public override ThumbnailKey GetIconKey()
        {
            return new ThumbnailKey(new ResourceKey(kIconNameHash, 796721156u, 0u), ThumbnailSize.Medium);
        }

        private void StartExtinguisherEffects(StateMachineClient sender, IEvent evt)
        {
            // This guard keeps repeated start events from stacking effects.
            if (mExtinguishEffect == null)
            {
                string extinguishEffectName = GetExtinguishEffectName(mCurrentExtinguishable);
                IScriptProxy proxy = Simulator.GetProxy(mExtinguisherGuid);
                // The effect is created only when the extinguisher prop resolves to a proxy with a
                // live target to parent to.
                if (proxy != null && proxy.Target != null)
                {
                    // Normal spray becomes "ep2fireextinguisherfx", and upgraded spray becomes
                    // "ep2fireextinguisherOrangefx".
                    mExtinguishEffect = VisualEffect.Create(extinguishEffectName + "fx");
                    mExtinguishEffect.ParentTo(proxy.Target, Slot.FXJoint_0);
                    mExtinguishEffect.Start();
                }
            }
        }

        private void StopExtinguisherEffects(StateMachineClient sender, IEvent evt)
        {
            StopEffect();
        }

        private void ShowFireHoseProp(StateMachineClient sender, IEvent evt)
        {
            if (mFireHoseProp != ObjectGuid.InvalidObjectGuid)
            {
                // The hose is placed at the actor, facing the same way as the actor.
                Sims3.SimIFace.Objects.SetPosition(mFireHoseProp, Actor.Position);
                Sims3.SimIFace.Objects.SetForward(mFireHoseProp, Actor.ForwardVector);
            }
        }

        private void HideFireHoseProp(StateMachineClient sender, IEvent evt)
        {
            if (mFireHoseProp != ObjectGuid.InvalidObjectGuid)
            {
                Vector3 position = Sims3.SimIFace.Objects.GetPosition(mFireHoseProp);
                // A puddle is left where the hose lay, unless the hose was never moved into the
                // world.
                if (position != Vector3.OutOfWorld)
                {
                    PuddleManager.AddPuddle(position);
                }
                Sims3.SimIFace.Objects.SetPosition(mFireHoseProp, Vector3.OutOfWorld);
            }
        }

        private void StopEffect()
        {
            if (mExtinguishEffect != null)
            {
                // After a hard stop and dispose, the field is reset to null so
                // StartExtinguisherEffects can create a fresh effect on the next event.
                mExtinguishEffect.Stop(VisualEffect.TransitionType.HardTransition);
                mExtinguishEffect.Dispose();
                mExtinguishEffect = null;
            }
        }

        /// <summary>
        /// By default the extinguishable is ignored, and only the upgrade state changes the name.
        /// </summary>
        protected virtual string GetExtinguishEffectName(IExtinguishable extinguishable)
        {
            string text = kNormalExtiguishEffectName;
            if (mbUpgrade)
            {
                text += kUpgradedEffectNameSuffix;
            }
            return text;
        }

        protected virtual void PostFireDeleted()
        {
        }
    }
}

/*
 * Tracks one sim's misbehavior as decaying trouble points and turns it into escalating punishments
 * given by a nearby adult. Misdeeds are queued with a 24-hour expiry. TryToScold retries on a
 * 30-minute alarm, and whenever a sim arrives on the owner's lot, until a valid punisher is
 * present; it then turns the queue into points and forces a scold social. The point total picks
 * the tier: a plain scolding, a time out, a banned object type or grounding, each stored as a buff
 * that later checks read back. Grounded sims who leave home are tracked by sneak-out listeners and
 * broadcasters, while chores, forgiveness and decay over time lower the points.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.InteractionsShared;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.Controller;
using static Sims3.UI.StyledNotification;
using Sims3.Gameplay.Visa;
using Sims3.Gameplay.Moving;

namespace Sims3.Gameplay.ChildAndTeenUpdates
{
    [Persistable]
    public partial class Punishment
    {
        #region Constructors

        private Punishment() { }
        /// <summary>
        /// Binds the manager to its sim. Every instance method reads mOwner, so it has to stay set
        /// until Cleanup clears it.
        /// </summary>
        internal Punishment(Sim owner)
        {
            mOwner = owner;
        }

        /// <summary>
        /// Re-registers the stored lot-change listener, if one is held, so a pending scold retry
        /// keeps working. The missed-work listener is static, so it is added once for all instances
        /// until ClearStatics nulls it.
        /// </summary>
        public void OnStartup()
        {
            if (mSimsChangedLotsListener != null)
            {
                EventTracker.AddListener(mSimsChangedLotsListener);
            }

            if (sSimMissedWorkListener == null)
            {
                sSimMissedWorkListener = EventTracker.AddListener(EventTypeId.kSkippingWork, new ProcessEventDelegate(OnSimMissedWork));
            }
        }

        /// <summary>
        /// Releases everything the manager holds. ClearPunishment and the alarm removal both go
        /// through mOwner, so they must run before mOwner is set to null at the end.
        /// </summary>
        public void Cleanup()
        {
            ClearPunishment();

            ClearEventListener(ref mSimsChangedLotsListener);
            ClearEventListener(ref mSneakingFromHomeLotListener);
            ClearEventListener(ref mSneakingOnHomeLotListener);

            ClearReactionBroadcaster(ref mUsingBannedObjectBroadcaster);
            ClearReactionBroadcaster(ref mSetBoobyTrapBroadcaster);
            ClearReactionBroadcaster(ref mSneakOutBroadcaster);

            ClearAlarmHandle(mOwner, ref mScoldTryAgainAlarm);
            ClearAlarmHandle(mOwner, ref mTroublePointsDecayAlarm);

            mBannedObjectBeingUsed = null;
            mOwner = null;
        }

        /// <summary>
        /// Only forgets the static listener reference and does not unregister it. The next
        /// OnStartup will then register a new one.
        /// </summary>
        public static void ClearStatics()
        {
            sSimMissedWorkListener = null;
        }

        /// <summary>
        /// Disposes the broadcaster and nulls the caller's field through the ref, so later null
        /// checks treat it as gone. A null broadcaster is a no-op.
        /// </summary>
        private static void ClearReactionBroadcaster(ref ReactionBroadcaster broadcaster)
        {
            if (broadcaster != null)
            {
                broadcaster.Dispose();
                broadcaster = null;
            }
        }

        /// <summary>
        /// Unregisters the listener from EventTracker and nulls the caller's field. Calling it
        /// again on the same field does nothing.
        /// </summary>
        private static void ClearEventListener(ref EventListener listener)
        {
            if (listener != null)
            {
                EventTracker.RemoveListener(listener);
                listener = null;
            }
        }

        /// <summary>
        /// Removes an alarm from the owner and resets the handle to kInvalidHandle. The other code
        /// tests that value to decide whether an alarm is still pending.
        /// </summary>
        private static void ClearAlarmHandle(Sim owner, ref AlarmHandle handle)
        {
            if (handle != AlarmHandle.kInvalidHandle)
            {
                owner.RemoveAlarm(handle);
                handle = AlarmHandle.kInvalidHandle;
            }
        }

        #endregion
     
        #region LocalizeString

        /// <summary>
        /// Prefixes the key with the punishment interactions path. For example, "TimeOut" is looked
        /// up as "Gameplay/Punishment/Interactions:TimeOut", gendered by isFemale.
        /// </summary>
        public static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, kLocalizationKeyPunishment + name, parameters);
        }

        /// <summary>
        /// Looks the key up under the ban-fun-object spreadsheet path. The banned-object TNS and
        /// buff texts read from the static data are resolved this way.
        /// </summary>
        public static string LocalizeSpreadsheetString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, kLocalizationKeySpreadsheet + name, parameters);
        }

        /// <summary>
        /// Overload that takes one gender flag per sim named in the text. TriggerMediumPunishment
        /// passes the owner first and the punisher second.
        /// </summary>
        public static string LocalizeSpreadsheetString(bool[] isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, kLocalizationKeySpreadsheet + name, parameters);
        }

        public static string LocalizeDebugString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, kLocalizationKeyDebugInteraction + name, parameters);
        }

        /// <summary>
        /// Builds the debug pie-menu folder name from the debug string table and appends the
        /// localized ellipsis.
        /// </summary>
        public static string GetLocalizedDebugPieMenuPath(bool isFemale)
        {
            return LocalizeDebugString(isFemale, kLocalizationKeyDebugInteractionPath) + Localization.Ellipsis;
        }

        #endregion

        #region Static util functions

        /// <summary>
        /// Each static Apply...ToSim wrapper resolves, or lazily creates, the sim's manager. It
        /// returns false when the sim cannot be punished, so callers can tell whether anything was
        /// recorded.
        /// </summary>
        public static bool ApplyTroublePointsToSim(Sim sim, float troublePoints)
        {
            Punishment punishment = GetPunishmentManagerFromSim(sim);
            if (punishment == null)
            {
                return false;
            }

            punishment.ApplyTroublePoints(troublePoints);
            return true;
        }

        public static bool ApplyDeviantBehaviorToSim(Sim sim, DeviantBehaviorType type)
        {
            Punishment punishment = GetPunishmentManagerFromSim(sim);
            if (punishment == null)
            {
                return false;
            }

            punishment.ApplyDeviantBehavior(type);
            return true;
        }

        public static bool ApplyAbsolvingActionToSim(Sim sim, AbsolvingActionType type)
        {
            Punishment punishment = GetPunishmentManagerFromSim(sim);
            if (punishment == null)
            {
                return false;
            }

            punishment.ApplyAbsolvingAction(type);
            return true;
        }

        /// <summary>
        /// Entry point for running a scold's consequences on the sim. It silently does nothing for
        /// sims that cannot be punished.
        /// </summary>
        public static void ApplyPunishmentToSim(Sim sim, Sim punisher)
        {
            Punishment punishment = GetPunishmentManagerFromSim(sim);
            if (punishment == null)
            {
                return;
            }

            punishment.ApplyPunishment(punisher);
        }

        /// <summary>
        /// Decides whether the interaction counts as using a revoked privilege. The order of the
        /// checks matters, because the video-game case is judged by the buff alone before the
        /// target is ever looked at.
        /// </summary>
        public static bool IsInteractionBanned(Sim sim, IGameObject target, InteractionDefinition definition)
        {
            Punishment punishment = GetPunishmentManagerFromSim(sim);
            if (punishment == null)
            {
                return false;
            }

            // We always want to ban interactions on vcr/teletron/video decks when they have a BuffPrivilegeRevoked buff matching that BannedFunObjectType, 
            // even if the target they own is not banned because if they interact with the new dish/cable deck, they can then unban the object and end 
            // when their punishment ends early).
            if (definition is IPlayVideoGameSystemOnTV)
            {
                // For video-game-on-TV interactions, only the revoked buff's type decides. The
                // deck object itself may not implement the bannable interface, or may carry a
                // different type.
                BuffPrivilegeRevoked.BuffInstancePrivilegeRevoked buff = sim.BuffManager.GetElement(BuffNames.PrivilegeRevoked)
                    as BuffPrivilegeRevoked.BuffInstancePrivilegeRevoked;
                if (buff == null)
                {
                    return false;
                }

                return buff.BannedFunObjectType == BannedFunObjectType.VideoGameSystem;
            }
            // We should never worry about banning immediate/ instantaneous interactions/ interaction starters
            else if (definition is IImmediateInteractionDefinition)
            {
                return false;
            }
            // Buddy Walk fires the GiveGiftOwnsObject interaction which we don't want to treat as if we're interacting with the owned object.
            else if (definition is Sim.GiveGiftObjectVersion.Definition)
            {
                return false;
            }

            // In every other case, the target object's bannable type must match the revoked buff's
            // type.
            return punishment.IsObjectBanned(target);
        }

        /// <summary>
        /// Compares a type directly against the PrivilegeRevoked buff. It is false when the sim has
        /// no manager or no such buff.
        /// </summary>
        public static bool IsObjectTypeBanned(Sim sim, BannedFunObjectType objType)
        {
            Punishment punishment = GetPunishmentManagerFromSim(sim);
            if (punishment == null)
            {
                return false;
            }

            BuffPrivilegeRevoked.BuffInstancePrivilegeRevoked buff = sim.BuffManager.GetElement(BuffNames.PrivilegeRevoked)
                as BuffPrivilegeRevoked.BuffInstancePrivilegeRevoked;
            if (buff == null)
            {
                return false;
            }

            return buff.BannedFunObjectType == objType;
        }

        /// <summary>
        /// Runs before an interaction starts. It starts the banned-use broadcaster when the
        /// interaction is banned. Then it either starts sneaking, if a grounded sim is about to
        /// leave home, or marks a sim that is already away as having snuck out.
        /// </summary>
        public static void PunishmentPreRun(Sim actor, InteractionInstance interactionInstance)
        {
            Punishment punishment = GetPunishmentManagerFromSim(actor);
            if (punishment == null)
            {
                return;
            }

            IGameObject target = interactionInstance.Target;
            Lot targetLot = interactionInstance.GetTargetLot();

            if (IsInteractionBanned(actor, target, interactionInstance.InteractionDefinition))
            {
                punishment.OnStartUsingBannedObject(target);
            }

            // Sneaking only applies while the sim is still on its home lot. The else branch covers
            // grounded sims who begin the interaction elsewhere.
            if (punishment.DoesSimNeedToSneak(targetLot))
            {
                punishment.SneakOut();
            }
            else if (punishment.ShouldApplySnuckOutMoodlet(targetLot))
            {
                punishment.ApplySnuckOutMoodlets();
            }
        }

        /// <summary>
        /// Runs after an interaction ends. It drops the sneak walk style without re-planning the
        /// route and stops broadcasting banned use, so both effects last only as long as one
        /// interaction.
        /// </summary>
        public static void PunishmentPostRun(Sim actor)
        {
            Punishment punishment = GetPunishmentManagerFromSim(actor);
            if (punishment == null)
            {
                return;
            }

            if (punishment.mIsSneaking)
            {
                punishment.StopSimSneaking(false);
            }

            if (punishment.mUsingBannedObjectBroadcaster != null)
            {
                punishment.OnStopUsingBannedObject();
            }
        }

        /// <summary>
        /// Begging is offered only while the actor holds GotInTrouble and the target is an awake,
        /// selectable adult.
        /// </summary>
        public static bool CanSimBegForForgiveness(Sim actor, Sim target)
        {
            Punishment punishment = GetPunishmentManagerFromSim(actor);
            if (punishment == null)
            {
                return false;
            }

            return punishment.HasLowPunishment() && Punishment.IsSimValidPunisher(target);
        }

        /// <summary>
        /// Same test as CanSimBegForForgiveness with the roles swapped: the punished sim is the
        /// target and the forgiver is the actor.
        /// </summary>
        public static bool CanSimForgivePunishedSim(Sim actor, Sim target)
        {
            Punishment punishment = GetPunishmentManagerFromSim(target);
            if (punishment == null)
            {
                return false;
            }

            return punishment.HasLowPunishment() && Punishment.IsSimValidPunisher(actor);
        }

        /// <summary>
        /// The beg is denied when the sim's current, already decayed points are strictly above the
        /// threshold. With the default of 10, a sim at exactly 10 points is not denied.
        /// </summary>
        public static bool ShouldSimBeDeniedWhenBeggingForForgiveness(Sim actor)
        {
            Punishment punishment = GetPunishmentManagerFromSim(actor);
            if (punishment == null)
            {
                return false;
            }

            return punishment.GetTroublePoints() > kTroublePointsThresholdToDenyBegForForgiveness;
        }

        /// <summary>
        /// A successful beg shows a notice, gives Rebellious sims SellOut, and removes 75 points by
        /// default. ForgiveSim then clears every punishment buff.
        /// </summary>
        public static void BegForForgivenessSuccess(Sim actor, Sim target)
        {
            NotificationSystem.Show(TNSNames.BegForForgivenessSuccess, target, actor, null, null, new bool[] { actor.IsFemale, target.IsFemale });

            ApplyRebelliousBuff(actor, BuffNames.SellOut, Origin.FromSuckingUp);

            ForgiveSim(actor, kTroublePointsRemovedFromSuccessfulBegForForgiveness);
        }

        /// <summary>
        /// A failed beg still costs a Rebellious sim the SellOut buff but leaves points and
        /// punishments unchanged.
        /// </summary>
        public static void BegForForgivenessFailure(Sim actor, Sim target)
        {
            NotificationSystem.Show(TNSNames.BegForForgivenessFailure, target, actor, null, null, new bool[] { actor.IsFemale, target.IsFemale });

            ApplyRebelliousBuff(actor, BuffNames.SellOut, Origin.FromSuckingUp);
        }

        /// <summary>
        /// The buff is added only when the sim has the Rebellious trait. Every other sim is left
        /// unchanged.
        /// </summary>
        private static void ApplyRebelliousBuff(Sim actor, BuffNames buffName, Origin buffOrigin)
        {
            if (actor.TraitManager.HasElement(TraitNames.Rebellious))
            {
                actor.BuffManager.AddElement(buffName, buffOrigin);
            }
        }

        /// <summary>
        /// Forgiveness from a parent removes 10 points by default and clears all punishment buffs
        /// from the target.
        /// </summary>
        public static void OnPunishmentForgive(Sim actor, Sim target)
        {
            ForgiveSim(target, kTroublePointsRemovedFromBeingForgiven);
        }

        /// <summary>
        /// Returns 0 for sims without a manager. Otherwise it returns the decayed value, which also
        /// commits the decay.
        /// </summary>
        public static float GetTroublePointsForSim(Sim sim)
        {
            Punishment punishment = GetPunishmentManagerFromSim(sim);
            if (punishment == null)
            {
                return 0.0f;
            }

            return punishment.GetTroublePoints();
        }

        /// <summary>
        /// Grounded here means holding either Grounded or SnuckOut, the two buffs of the high tier.
        /// </summary>
        public static bool IsSimGrounded(Sim sim)
        {
            Punishment punishment = GetPunishmentManagerFromSim(sim);
            if (punishment == null)
            {
                return false;
            }

            if (punishment.HasHighPunishment())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Requires a PrivilegeRevoked buff on the owner and a target that implements
        /// IPunishmentBannableFunObject with the same banned type. A null or non-bannable target is
        /// never banned.
        /// </summary>
        private bool IsObjectBanned(IGameObject obj)
        {
            if (obj == null)
            {
                return false;
            }

            BuffPrivilegeRevoked.BuffInstancePrivilegeRevoked buff = mOwner.BuffManager.GetElement(BuffNames.PrivilegeRevoked)
                as BuffPrivilegeRevoked.BuffInstancePrivilegeRevoked;
            if (buff == null)
            {
                return false;
            }
            
            IPunishmentBannableFunObject objToCheck = obj as IPunishmentBannableFunObject;
            if (objToCheck == null)
            {
                return false;
            }

            return buff.BannedFunObjectType == objToCheck.BannedFunObjectType;
        }

        /// <summary>
        /// Remembers the object and starts broadcasting, so a punisher or snitch who comes into
        /// range calls OnEnterUsingBannedObjectBroadcaster. Rebellious sims also get FightThePower.
        /// </summary>
        private void OnStartUsingBannedObject(IGameObject obj)
        {
            mBannedObjectBeingUsed = obj;

            ApplyRebelliousBuff(mOwner, BuffNames.FightThePower, Origin.FromUsingBannedObject);

            mUsingBannedObjectBroadcaster = new ReactionBroadcaster(mOwner, kUsingBannedObjectBroadcasterParams, OnEnterUsingBannedObjectBroadcaster);
        }

        /// <summary>
        /// Ends the banned-use state. The broadcaster is disposed here, whereas the enter callback
        /// only ends the broadcast.
        /// </summary>
        private void OnStopUsingBannedObject()
        {
            mBannedObjectBeingUsed = null;

            if (mUsingBannedObjectBroadcaster != null)
            {
                mUsingBannedObjectBroadcaster.Dispose();
                mUsingBannedObjectBroadcaster = null;
            }
        }

        /// <summary>
        /// Starts a broadcaster so that onlookers can catch the owner while the trap is being set.
        /// OnStopSetBoobyTrap must be called to dispose it.
        /// </summary>
        public void OnStartSetBoobyTrap()
        {
            mSetBoobyTrapBroadcaster = new ReactionBroadcaster(mOwner, kSetBoobyTrapBroadcasterParams, OnEnterSetBoobyTrapBroadcaster);
        }

        public void OnStopSetBoobyTrap()
        {
            if (mSetBoobyTrapBroadcaster != null)
            {
                mSetBoobyTrapBroadcaster.Dispose();
                mSetBoobyTrapBroadcaster = null;
            }
        }

        /// <summary>
        /// A snitch must be awake, standing idle with nothing running, and not an imaginary friend
        /// that is not real. Adults qualify unless Evil or Childish. Children and teens qualify
        /// only with Good, NoSenseOfHumor or MeanSpirited. Every other age returns false.
        /// </summary>
        private bool IsSimValidSnitcher(Sim sim)
        {
            if (sim.IsSleeping)
            {
                return false;
            }

            if (!sim.IsStandingIdle || sim.InteractionQueue.RunningInteraction != null)
            {
                return false;
            }

            OccultImaginaryFriend imgFriend;
            if (OccultImaginaryFriend.TryGetOccultFromSim(sim, out imgFriend))
            {
                if (!imgFriend.IsReal)
                {
                    return false;
                }
            }

            CAS.SimDescription description = sim.SimDescription;
            if (description.YoungAdultOrAbove)
            {
                return !description.TraitManager.HasAnyElement(TraitNames.Evil, TraitNames.Childish);
            }
            else if (description.Child || description.Teen)
            {
                return description.TraitManager.HasAnyElement(TraitNames.Good, TraitNames.NoSenseOfHumor, TraitNames.MeanSpirited);
            }

            return false;
        }

        /// <summary>
        /// Decides whether an onlooker gets the owner in trouble. A valid punisher always does. A
        /// valid snitch does only when a punisher is on the lot and the Snitch interaction could be
        /// queued. Anyone else just giggles.
        /// </summary>
        private bool ShouldApplyDeviantBehaviorFromBroadcaster(Sim s)
        {
            if (Punishment.IsSimValidPunisher(s))
            {
                return true;
            }
            else if (IsSimValidSnitcher(s))
            {
                Sim punisher = GetValidPunisher();
                if (punisher != null)
                {
                    // The snitch is the actor and the punisher is the target, so the snitch turns
                    // toward the punisher and calls them over.
                    Snitch snitch = Snitch.Singleton.CreateInstance(punisher, s, new InteractionPriority(InteractionPriorityLevel.Autonomous), true, false) as Snitch;
                    if (!s.InteractionQueue.AddNextIfPossible(snitch))
                    {
                        // When the snitch's queue refuses the interaction, nothing is recorded and
                        // no giggle plays.
                        return false;
                    }

                    // Tattling costs liking between the owner and the snitch, 10 by default. The
                    // long-term relationship before and after is captured so both sims can show
                    // feedback if the change crosses a relationship level.
                    Relationship rel = Relationship.Get(mOwner, s, true);
                    LongTermRelationshipTypes oldLTR = rel.CurrentLTR;
                    rel.LTR.UpdateLiking(-kLrtLossForTattling);
                    LongTermRelationshipTypes newLTR = rel.CurrentLTR;

                    Sims3.Gameplay.Socializing.SocialComponent.SetSocialFeedback(CommodityTypes.RelationshipChange, mOwner, false, 0, oldLTR, newLTR);
                    Sims3.Gameplay.Socializing.SocialComponent.SetSocialFeedback(CommodityTypes.RelationshipChange, s, false, 0, oldLTR, newLTR);
                    return true;
                }
            }

            // Reached by onlookers who are neither punishers nor snitches, and by snitches when no
            // punisher is on the lot.
            s.PlayReaction(ReactionTypes.Giggle, mOwner, ReactionSpeed.Immediate);
            return false;
        }

        /// <summary>
        /// Ignores onlookers who arrive after the owner has stopped using the object. Once someone
        /// catches the owner, the broadcast is ended so the same use is reported only once.
        /// </summary>
        private void OnEnterUsingBannedObjectBroadcaster(Sim s, ReactionBroadcaster broadcaster)
        {
            if (!mBannedObjectBeingUsed.IsActorUsingMe(mOwner))
            {
                return;
            }

            if (ShouldApplyDeviantBehaviorFromBroadcaster(s))
            {
                ApplyDeviantBehavior(DeviantBehaviorType.UsedBannedObject);

                if (mUsingBannedObjectBroadcaster != null)
                {
                    mUsingBannedObjectBroadcaster.EndBroadcast();
                    mUsingBannedObjectBroadcaster = null;
                }
            }
        }

        /// <summary>
        /// Catching a trap being set cancels the owner's current interaction with CanceledByScript
        /// before the behavior is recorded. The broadcast is then ended, so it is reported once.
        /// </summary>
        private void OnEnterSetBoobyTrapBroadcaster(Sim s, ReactionBroadcaster broadcaster)
        {
            if (ShouldApplyDeviantBehaviorFromBroadcaster(s))
            {
                mOwner.AddExitReason(ExitReason.CanceledByScript);
                ApplyDeviantBehavior(DeviantBehaviorType.SetupBoobyTrap);

                if (mSetBoobyTrapBroadcaster != null)
                {
                    mSetBoobyTrapBroadcaster.EndBroadcast();
                    mSetBoobyTrapBroadcaster = null;
                }
            }
        }

        /// <summary>
        /// Each misdeed is queued with its time and tries to get scolded at once. When no punisher
        /// is around, it waits in the queue until TryToScold succeeds or the entry expires.
        /// </summary>
        private void ApplyDeviantBehavior(DeviantBehaviorType type)
        {
            DeviantBehaviorInstance behavior = new DeviantBehaviorInstance(type, SimClock.CurrentTime());

            if (mUnpunishedDeviantBehaviors == null)
            {
                mUnpunishedDeviantBehaviors = new Queue<DeviantBehaviorInstance>();
            }
            mUnpunishedDeviantBehaviors.Enqueue(behavior);

            TryToScold();
        }

        /// <summary>
        /// Prunes expired entries first. That pass nulls an emptied queue, so a non-null queue
        /// always holds at least one live entry.
        /// </summary>
        private bool HasUnpunishedDeviantBehaviors()
        {
            RemoveExpiredDeviantBehaviorsFromQueue();
            return mUnpunishedDeviantBehaviors != null;
        }

        /// <summary>
        /// Entries are enqueued in time order and all expire after the same number of hours, so the
        /// oldest is always at the front. Dequeuing stops at the first entry that is still live.
        /// </summary>
        private void RemoveExpiredDeviantBehaviorsFromQueue()
        {
            if (mUnpunishedDeviantBehaviors == null)
            {
                return;
            }

            DateAndTime currentTime = SimClock.CurrentTime();

            while (mUnpunishedDeviantBehaviors.Count > 0)
            {
                if (mUnpunishedDeviantBehaviors.Peek().ExpirationTime < currentTime)
                {
                    mUnpunishedDeviantBehaviors.Dequeue();
                }
                else
                {
                    break;
                }
            }

            // An empty queue is turned back into null, which is the state
            // HasUnpunishedDeviantBehaviors tests for.
            if (mUnpunishedDeviantBehaviors.Count == 0)
            {
                mUnpunishedDeviantBehaviors = null;
            }
        }

        /// <summary>
        /// Drains the queue into trouble points just before a scold.
        /// mLastKnownDeviantBehaviorOrigin ends up as the origin of the last entry drained, and
        /// that origin is the one ApplyPunishmentBuff uses for the scold's buffs.
        /// </summary>
        private void ApplyPendingDeviantBehaviors()
        {
            if (!HasUnpunishedDeviantBehaviors())
            {
                return;
            }

            while (mUnpunishedDeviantBehaviors.Count > 0)
            {
                DeviantBehaviorInstance behavior = mUnpunishedDeviantBehaviors.Dequeue();
                mLastKnownDeviantBehaviorOrigin = behavior.BuffOrigin;

                float troublePoints;
                // Behaviors missing from the spreadsheet add no points but still update the origin
                // and the prank time.
                if (TryGetTroublePointsForDeviantBehavior(behavior.Type, out troublePoints))
                {
                    ApplyTroublePoints(troublePoints);
                }

                if (behavior.Type == DeviantBehaviorType.SetupBoobyTrap)
                {
                    // Records when a booby trap was punished. This public time is kept separately
                    // from mLastScoldTime.
                    LastScoldTimeFromPrank = SimClock.CurrentTime();
                }
            }

            mUnpunishedDeviantBehaviors = null;
        }

        /// <summary>
        /// A punisher must be selectable, young adult or older, and awake.
        /// </summary>
        public static bool IsSimValidPunisher(Sim sim)
        {
            return sim.IsSelectable && sim.SimDescription.YoungAdultOrAbove && !sim.IsSleeping;
        }

        /// <summary>
        /// Returns no one on the world lot. Otherwise it returns the best-placed valid punisher on
        /// the owner's current lot, ranked by CandidatePunisherSort.
        /// </summary>
        private Sim GetValidPunisher()
        {
            if (mOwner.LotCurrent.IsWorldLot)
            {
                return null;
            }

            List<Sim> uncorruptedPunishers = new List<Sim>();
            foreach (Sim sim in mOwner.LotCurrent.GetSims())
            {
                if (Punishment.IsSimValidPunisher(sim))
                {
                    uncorruptedPunishers.Add(sim);
                }
            }

            if (uncorruptedPunishers.Count > 0)
            {
                uncorruptedPunishers.Sort(CandidatePunisherSort);
                return uncorruptedPunishers[0];
            }

            return null;
        }

        // Sort function.
        private int CandidatePunisherSort(Sim first, Sim second)
        {
            bool firstSimInMyRoom = first.RoomId == mOwner.RoomId;
            bool secondSimInMyRoom = second.RoomId == mOwner.RoomId;
            if (firstSimInMyRoom == secondSimInMyRoom)
            {
                Vector3 pos = mOwner.Position;
                float firstDistance = (pos - first.Position).LengthSqr();
                float secondDistance = (pos - second.Position).LengthSqr();

                return firstDistance.CompareTo(secondDistance);
            }
            else if (!firstSimInMyRoom)
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Scolds right away when possible; otherwise arms two retry triggers. Both are torn down
        /// once the queue is empty or a scold has been forced.
        /// </summary>
        private void TryToScold()
        {
            if (!HasUnpunishedDeviantBehaviors())
            {
                ClearEventListener(ref mSimsChangedLotsListener);
                ClearAlarmHandle(mOwner, ref mScoldTryAgainAlarm);
                return;
            }

            
            // A sleeping or swimming owner cannot be scolded now, so control falls through to
            // arming the retries.
            if (!mOwner.IsSleeping && mOwner.Posture is SwimmingInPool == false)
            {
                Sim punisher = GetValidPunisher();
                if (punisher != null)
                {
                    // If a sim is already scolding us, don't worry about it.
                    foreach (var interaction in punisher.InteractionQueue.InteractionList)
                    {
                        SocialInteractionA socialInteraction = interaction as SocialInteractionA;

                        if (socialInteraction != null && socialInteraction.Target == mOwner)
                        {
                            SocialInteractionA.Definition definition = socialInteraction.InteractionDefinition as SocialInteractionA.Definition;
                            if (definition != null && definition.ActionKey == kPunishmentSocialName)
                            {
                                // An earlier scold is still queued. Returning here keeps the queue
                                // and any retry triggers untouched.
                                return;
                            }
                        }
                    }
                    
                    // Points must be added before the social starts, so that the scold sees the
                    // total that includes these misdeeds.
                    ApplyPendingDeviantBehaviors();
                    Sim.ForceSocial(
                        punisher,
                        mOwner,
                        kPunishmentSocialName,
                        InteractionPriorityLevel.High,
                        false);

                    ClearEventListener(ref mSimsChangedLotsListener);
                    ClearAlarmHandle(mOwner, ref mScoldTryAgainAlarm);
                    return;
                }
            }

            // Any sim arriving on a lot may be a punisher coming into range, so arrivals retry the
            // scold as well.
            if (mSimsChangedLotsListener == null)
            {
                mSimsChangedLotsListener = EventTracker.AddListener(EventTypeId.kEventSimMovedToLot, new ProcessEventDelegate(OnSimMovedToLot));
            }

            if (mScoldTryAgainAlarm == AlarmHandle.kInvalidHandle)
            {
                // The repeating alarm calls TryToScold itself every 30 sim minutes. It is
                // persisted, so a pending scold survives a save.
                mScoldTryAgainAlarm = mOwner.AddAlarmRepeating(30f, TimeUnit.Minutes, new AlarmTimerCallback(this.TryToScold),
                    "Scold Try Again Alarm", AlarmType.AlwaysPersisted);
            }
        }

        /// <summary>
        /// Retries the scold only when the arriving sim lands on the same lot as the owner. The
        /// listener is always kept, because TryToScold removes it when it is no longer needed.
        /// </summary>
        public ListenerAction OnSimMovedToLot(Event e)
        {
            Sim sim = e.Actor as Sim;
            if (sim == null)
            {
                return ListenerAction.Keep;
            }

            if (mOwner.LotCurrent == sim.LotCurrent)
            {
                TryToScold();
            }

            return ListenerAction.Keep;
        }

        /// <summary>
        /// One static handler serves every sim. It records MissingSchool while the sim's school
        /// expects attendance, and MissingWork in all other cases.
        /// </summary>
        private static ListenerAction OnSimMissedWork(Event e)
        {
            Sim sim = e.Actor as Sim;
            if (sim == null)
            {
                return ListenerAction.Keep;
            }

            Punishment punishment = GetPunishmentManagerFromSim(sim);
            if (punishment == null)
            {
                return ListenerAction.Keep;
            }

            if (sim.School != null && sim.School.ShouldBeAtWork())
            {
                punishment.ApplyDeviantBehavior(DeviantBehaviorType.MissingSchool);
            }
            else
            {
                punishment.ApplyDeviantBehavior(DeviantBehaviorType.MissingWork);
            }

            return ListenerAction.Keep;
        }

        /// <summary>
        /// Subtracts the action's points. It then forces the parent's forgive social once points
        /// reach zero, or once more than 40 points (default) have been shed since the peak. For
        /// example, a peak of 80 falling to 35 is a drop of 45, which triggers it.
        /// </summary>
        private void ApplyAbsolvingAction(AbsolvingActionType type)
        {
            float troublePoints;
            if (TryGetTroublePointsForAbsolvingAction(type, out troublePoints))
            {
                ApplyTroublePoints(-troublePoints);
            }

            // A zero peak means no trouble has been recorded since the last clear, so there is
            // nothing to forgive.
            if (mMaxTroublePointsReached == 0) 
            { 
                return; 
            }

            float curTroublePoints = GetTroublePoints();
            if (curTroublePoints == 0 || mMaxTroublePointsReached - curTroublePoints > kTroublePointsLostBeforeBeingForgiven)
            {
                Sim parent = GetValidPunisher();
                if (parent != null)
                {
                    Sim.ForceSocial(parent, mOwner, "Punishment Forgive", InteractionPriorityLevel.High, false);
                }
            }
        }

        /// <summary>
        /// Tantrums need the flag from ApplyPunishment and a scold within the last 12 hours by
        /// default. A zero tick count means no scold has been recorded since the last clear.
        /// </summary>
        public bool CanThrowTantrums()
        {
            if (!mCanThrowTantrums)
            {
                return false;
            }

            if (mLastScoldTime.Ticks == 0)
            {
                return false;
            }

            DateAndTime threshold = SimClock.Subtract(SimClock.CurrentTime(), TimeUnit.Hours, kHoursAfterScoldingWhereSimWillDoTantrum);
            if (mLastScoldTime < threshold)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each tier check below only tests for its own buff, so more than one can be true at once.
        /// </summary>
        private bool HasHighPunishment()
        {
            return mOwner.BuffManager.HasAnyElement(BuffNames.Grounded, BuffNames.SnuckOut);
        }

        private bool HasMediumPunishment()
        {
            return mOwner.BuffManager.HasAnyElement(BuffNames.PrivilegeRevoked);
        }

        private bool HasMediumLowPunishment()
        {
            return mOwner.BuffManager.HasAnyElement(BuffNames.GotPutInTimeOut);
        }

        private bool HasLowPunishment()
        {
            return mOwner.BuffManager.HasAnyElement(BuffNames.GotInTrouble);
        }

        public bool IsBeingPunished()
        {
            return HasLowPunishment() || HasMediumLowPunishment() || HasMediumPunishment() || HasHighPunishment();
        }

        /// <summary>
        /// Resets the peak, the scold times, the decay timestamp, tantrums and the queue, and
        /// removes every punishment buff and the IsPunished topic. mTroublePoints itself is left
        /// unchanged.
        /// </summary>
        private void ClearPunishment()
        {
            mMaxTroublePointsReached = 0.0f;
            mLastScoldTime.Ticks = 0;
            LastScoldTimeFromPrank.Ticks = 0;
            mLastTimeDecayedTroublePoints.Ticks = 0;
            mCanThrowTantrums = false;
            mUnpunishedDeviantBehaviors = null;
            ActiveTopic.RemoveTopicFromSim(mOwner, "IsPunished");

            BuffManager buffManager = mOwner.BuffManager;
            foreach (BuffNames buffName in sPunishmentBuffs)
            {
                buffManager.RemoveElement(buffName);
            }
        }

        /// <summary>
        /// Records the scold, then picks one tier from the decayed points: 10+ low, 30+ medium-low,
        /// 50+ medium, 80+ high, by default. Every tier from 10 up first gives GotInTrouble. Below
        /// 10, only the scold time and topic are set.
        /// </summary>
        private void ApplyPunishment(Sim punisher)
        {
            Tutorialette.TriggerLesson(Lessons.Punishment, mOwner);

            EventTracker.SendEvent(EventTypeId.kPunishmentWasScolded, mOwner, punisher);

            mLastScoldTime = SimClock.CurrentTime();
            ActiveTopic.AddToSim(mOwner, "IsPunished");

            float troublePoints = GetTroublePoints();
            if (troublePoints >= kTroublePointsThresholdForLowPunishment)
            {
                ApplyPunishmentBuff(BuffNames.GotInTrouble);

                if (troublePoints >= kTroublePointsThresholdForHighPunishment)
                {
                    TriggerHighPunishment(punisher);
                }
                else if (troublePoints >= kTroublePointsThresholdForMediumPunishment)
                {
                    // The medium tier needs something on the home lot to ban. If there is nothing,
                    // for example at 60 points with no bannable objects for the owner's age, it
                    // falls back to time out.
                    BannedFunObjectType randomType = GetObjectTypeToBan();
                    if (randomType == BannedFunObjectType.None)
                    {
                        TriggerMediumLowPunishment(punisher);
                    }
                    else
                    {
                        TriggerMediumPunishment(punisher, randomType);
                    }
                }
                else if (troublePoints >= kTroublePointsThresholdForMediumLowPunishment)
                {
                    TriggerMediumLowPunishment(punisher);
                }
                else
                {
                    TriggerLowPunishment(punisher);
                }
            }

            // Once tantrums are enabled, later scolds do not roll again until ClearPunishment
            // resets the flag.
            if (mCanThrowTantrums)
            {
                return;
            }

            // Starts from a 50% chance by default, scaled by the Nurturing multiplier when the
            // punisher has that trait.
            float commandingBonus = kThrowTantrumBaseChance;
            if (punisher.HasTrait(TraitNames.Nurturing))
            {
                commandingBonus *= TraitTuning.kNurturingTantrumChanceMultiplier;
            }

            if (RandomUtil.RandomChance01(commandingBonus))
            {
                StartTantrums();
            }
        }

        private void StartTantrums()
        {
            mCanThrowTantrums = true;
        }

        /// <summary>
        /// Plays the forgive sting, lowers the points, then clears all punishment state. Points
        /// left over after the subtraction still count toward later scolds.
        /// </summary>
        private static void ForgiveSim(Sim actor, float pointsToRemove)
        {
            Punishment punishment = GetPunishmentManagerFromSim(actor);
            if (punishment == null)
            {
                return;
            }

            actor.Play3dStingIfSelectable("sting_parent_forgive");
            punishment.ApplyTroublePoints(-pointsToRemove);
            punishment.ClearPunishment();
        }

        /// <summary>
        /// Grounds the owner and removes it from any grouping situation it is in, so it stops
        /// following the group.
        /// </summary>
        private void TriggerHighPunishment(Sim punisher)
        {
            NotificationSystem.Show(TNSNames.HighPunishmentScold, punisher, mOwner, null, null, new bool[] { mOwner.IsFemale, punisher.IsFemale });
            mOwner.Play3dStingIfSelectable("sting_grounded");
            ApplyPunishmentBuff(BuffNames.Grounded);
            EventTracker.SendEvent(EventTypeId.kPunishmentWasGrounded, mOwner, punisher);

            GroupingSituation situation = mOwner.GetSituationOfType<GroupingSituation>();
            if (situation != null)
            {
                situation.LeaveGroup(mOwner);
            }
        }

        /// <summary>
        /// Puts the owner into the sneak walk style and arms both outcomes: reaching another lot
        /// counts as success, and being seen by a punisher counts as failure.
        /// </summary>
        private void SneakOut()
        {
            mOwner.RequestWalkStyle(Sim.WalkStyle.Sneak);
            mIsSneaking = true;

            if (mSneakingFromHomeLotListener == null)
            {
                // The owner is passed to AddListener together with the lot-move event.
                // SneakOutSuccess returns Remove, so this listener fires once.
                mSneakingFromHomeLotListener = EventTracker.AddListener(EventTypeId.kEventSimMovedToLot, new ProcessEventDelegate(SneakOutSuccess), mOwner);
            }

            // Replaces any earlier sneak broadcaster, so at most one is active at a time.
            ClearReactionBroadcaster(ref mSneakOutBroadcaster);
            mSneakOutBroadcaster = new ReactionBroadcaster(mOwner, kSneakOutBroadcasterParams, SneakOutFailure);
        }

        /// <summary>
        /// Runs when the owner moves to another lot. It keeps the current route, gives the
        /// snuck-out moodlets and raises the snuck-out event.
        /// </summary>
        private ListenerAction SneakOutSuccess(Event e)
        {
            StopSimSneaking(true);
            // The field is nulled before ApplySnuckOutMoodlets runs, so that method does not
            // remove a listener that this Remove result already drops.
            mSneakingFromHomeLotListener = null;

            ApplySnuckOutMoodlets();

            EventTracker.SendEvent(EventTypeId.kPunishmentSnuckOut, mOwner);
            return ListenerAction.Remove;
        }

        /// <summary>
        /// Handles a grounded sim that is already away from home and has no SnuckOut yet. Carpool
        /// rides, school, work, travel and moving count as allowed trips.
        /// </summary>
        private bool ShouldApplySnuckOutMoodlet(Lot targetLot)
        {
            BuffManager buffManager = mOwner.BuffManager;
            if (!buffManager.HasElement(BuffNames.Grounded) || buffManager.HasElement(BuffNames.SnuckOut))
            {
                return false;
            }

            if (mOwner.CurrentInteraction is CarpoolManager.GetInCarpool) return false;

            Lot lotHome = mOwner.LotHome;
            return (mOwner.LotCurrent != lotHome) && (targetLot != lotHome) && !IsSimGoingToSchoolOrWorkOrTraveling();
        }

        /// <summary>
        /// Adds SnuckOut, and FightThePower for Rebellious sims. It then swaps the leave-home
        /// listener for one that waits for the owner to come back home.
        /// </summary>
        private void ApplySnuckOutMoodlets()
        {
            mOwner.BuffManager.AddElement(BuffNames.SnuckOut, Origin.FromBeingGrounded);

            ApplyRebelliousBuff(mOwner, BuffNames.FightThePower, Origin.FromSneakingOut);

            if (mSneakingFromHomeLotListener != null)
            {
                EventTracker.RemoveListener(mSneakingFromHomeLotListener);
                mSneakingFromHomeLotListener = null;
            }
            ClearEventListener(ref mSneakingOnHomeLotListener);
            mSneakingOnHomeLotListener = EventTracker.AddListener(EventTypeId.kEventSimMovedToLot, new ProcessEventDelegate(ReturnHomeFromSneakOut), mOwner);
        }

        /// <summary>
        /// Only a valid punisher can catch a sneaking sim. The catch cancels the owner's current
        /// interaction and drops the sneak walk style.
        /// </summary>
        private void SneakOutFailure(Sim s, ReactionBroadcaster broadcaster)
        {
            if (!IsSimValidPunisher(s))
            {
                return;
            }
            
            NotificationSystem.Show(TNSNames.TriedSneakingOutScold, s, mOwner, null, null, new bool[] { mOwner.IsFemale, s.IsFemale });
            mOwner.AddExitReason(ExitReason.CanceledByScript);

            StopSimSneaking(false);

            // A sim caught after already sneaking out is charged with SnuckOut, sent home at high
            // priority and loses the buff. A sim caught on the way out is only stopped.
            if (mOwner.BuffManager.HasElement(BuffNames.SnuckOut))
            {
                mOwner.Punishment.ApplyDeviantBehavior(DeviantBehaviorType.SnuckOut);

                Sim.MakeSimGoHome(mOwner, false, new InteractionPriority(InteractionPriorityLevel.High));

                mOwner.BuffManager.RemoveElement(BuffNames.SnuckOut);
            }

            broadcaster.EndBroadcast();
            mSneakOutBroadcaster = null;
        }

        /// <summary>
        /// Waits until the owner is back on its home lot. It then clears the sneak state and
        /// charges SnuckOut if the buff is still present, for example when the owner returned
        /// without being caught.
        /// </summary>
        private ListenerAction ReturnHomeFromSneakOut(Event e)
        {
            if (mOwner.LotCurrent != mOwner.LotHome)
            {
                return ListenerAction.Keep;
            }

            BuffManager buffManager = mOwner.BuffManager;

            mSneakingOnHomeLotListener = null;
            // The buff may already be gone, for example after a caught sim was sent home. In that
            // case the listener is simply dropped.
            if (!buffManager.HasElement(BuffNames.SnuckOut))
            {
                return ListenerAction.Remove;
            }

            if (mSneakOutBroadcaster != null)
            {
                mSneakOutBroadcaster.EndBroadcast();
                mSneakOutBroadcaster = null;
            }
                        
            buffManager.RemoveElement(BuffNames.SnuckOut);

            mOwner.Punishment.ApplyDeviantBehavior(DeviantBehaviorType.SnuckOut);

            return ListenerAction.Remove;
        }

        /// <summary>
        /// Sneaking is needed only when a grounded sim on its home lot heads somewhere else. Not
        /// for an allowed trip, and not while following a household punisher who is using
        /// GoHereWith.
        /// </summary>
        private bool DoesSimNeedToSneak(Lot targetLot)
        {
            if (!mOwner.BuffManager.HasElement(BuffNames.Grounded))
            {
                return false;
            }

            Lot lotHome = mOwner.LotHome;
            if (mOwner.LotCurrent != lotHome)
            {
                return false;
            }

            if (targetLot == lotHome)
            {
                return false;
            }

            if (IsSimGoingToSchoolOrWorkOrTraveling())
            {
                return false;
            }

            // Walking out together with a valid household punisher who leads the group does not
            // count as sneaking.
            foreach (Sim s in mOwner.Household.Sims)
            {
                if (s != mOwner && IsSimValidPunisher(s))
                {
                    List<Sim> followers = Terrain.GoHereWith.GetFollowersFromSelectedObjects(s, null);
                    if (followers.Contains(mOwner))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Only undoes the walk style the manager itself requested. Passing true tells the routing
        /// component to refresh its data so the route carries on.
        /// </summary>
        public void StopSimSneaking(bool continueRoute)
        {
            if (mIsSneaking)
            {
                mOwner.UnrequestWalkStyle(Sim.WalkStyle.Sneak);
                mIsSneaking = false;
            }

            if (continueRoute)
            {
                mOwner.RoutingComponent.OnRoutingDataChanged();
            }
        }

        /// <summary>
        /// Lists the trips that do not count as sneaking: heading to school or work, sitting in a
        /// car to travel, or a household move in progress.
        /// </summary>
        private bool IsSimGoingToSchoolOrWorkOrTraveling()
        {
            School sim_school = mOwner.School;
            if (sim_school != null && sim_school.IsSimGoingToWork())
            {
                return true;
            }

            Occupation sim_occupation = mOwner.Occupation;
            if (sim_occupation != null && sim_occupation.IsSimGoingToWork())
            {
                return true;
            }

            TravelUtil.SitInCarToTriggerTravel goHomeAndSitInCarInteraction = mOwner.InteractionQueue.GetHeadInteraction() as TravelUtil.SitInCarToTriggerTravel;
            if (goHomeAndSitInCarInteraction != null)
            {
                return true;
            }

            // We don't want kids to sneak out of the house if the family is moving.
            if (MovingSituation.MovingInProgress) 
            { 
                return true; 
            }
       
            return false;
        }

        /// <summary>
        /// Collects each distinct bannable type on the home lot whose age flags include the owner's
        /// age, then picks one at random. Types without a spreadsheet entry get None as their flags
        /// and are never picked.
        /// </summary>
        private BannedFunObjectType GetObjectTypeToBan()
        {
            List<BannedFunObjectType> objectsThatCanBeBanned = new List<BannedFunObjectType>();
            foreach (IPunishmentBannableFunObject function in mOwner.LotHome.GetObjects<IPunishmentBannableFunObject>())
            {
                BannedFunObjectType functionType = function.BannedFunObjectType;
                CASAgeGenderFlags functionAge = GetAgeFlagsForBannedObjectType(functionType);
                if ((mOwner.SimDescription.Age & functionAge) != 0)
                {
                    if (!objectsThatCanBeBanned.Contains(functionType))
                    {
                        objectsThatCanBeBanned.Add(functionType);
                    }
                }
            }

            // Make a random pick out of the object types
            if (objectsThatCanBeBanned.Count > 0)
            {
                return RandomUtil.GetRandomObjectFromList(objectsThatCanBeBanned);
            }

            return BannedFunObjectType.None;
        }

        /// <summary>
        /// Uses the spreadsheet entry of the chosen type for the notice and the buff text. If the
        /// type has no entry, nothing beyond GotInTrouble is applied.
        /// </summary>
        private void TriggerMediumPunishment(Sim punisher, BannedFunObjectType objectTypeToBan)
        {
            BannedFunObject objectToBan = null;
            foreach (BannedFunObject info in sBannedFunObjectStaticData)
            {
                if (info.Type == objectTypeToBan)
                {
                    objectToBan = info;
                    break;
                }
            }

            if (objectToBan == null)
            {
                return;
            }

            bool[] isFemale = { mOwner.IsFemale, punisher.IsFemale };
            Format format = new Format(LocalizeSpreadsheetString(isFemale, objectToBan.TnsTextKey, mOwner, punisher),
                punisher.ObjectId, NotificationStyle.kGameMessagePositive);
            StyledNotification.Show(format);

            ApplyPunishmentBuff(BuffNames.PrivilegeRevoked);
            
            BuffPrivilegeRevoked.BuffInstancePrivilegeRevoked buff = 
                mOwner.BuffManager.GetElement(BuffNames.PrivilegeRevoked) as BuffPrivilegeRevoked.BuffInstancePrivilegeRevoked;
            if (buff != null)
            {
                // Stores the banned type on the buff instance. IsObjectBanned and
                // IsInteractionBanned read it back to decide what the owner may use.
                buff.SetBuffDescriptionAndBannedObjectType(kLocalizationKeySpreadsheet + objectToBan.BuffTextKey, objectToBan.Type);
            }
        }

        /// <summary>
        /// Applies the time-out buff and queues DoTimeOut next at high priority. The interaction
        /// runs until the buff is gone.
        /// </summary>
        private void TriggerMediumLowPunishment(Sim punisher)
        {
            ApplyPunishmentBuff(BuffNames.GotPutInTimeOut);

            NotificationSystem.Show(TNSNames.MediumLowPunishmentScold, punisher, mOwner, null, null, new bool[] { mOwner.IsFemale, punisher.IsFemale });

            mOwner.InteractionQueue.AddNext(DoTimeOut.Singleton.CreateInstance(mOwner, mOwner, new InteractionPriority(InteractionPriorityLevel.High),
                false, true));
        }

        private void TriggerLowPunishment(Sim punisher)
        {
            NotificationSystem.Show(TNSNames.LowPunishmentScold, punisher, mOwner, null, null, new bool[] { mOwner.IsFemale, punisher.IsFemale });
        }

        /// <summary>
        /// Clears SuccessfulPrank when the misdeed was a prank. Removing the buff before adding it
        /// makes a repeat punishment start again as a fresh buff with the latest origin.
        /// </summary>
        private void ApplyPunishmentBuff(BuffNames buffName)
        {
            BuffManager buffManager = mOwner.BuffManager;

            if (mLastKnownDeviantBehaviorOrigin == Origin.FromSettingBoobyTrap ||
                mLastKnownDeviantBehaviorOrigin == Origin.FromPrankInTown)
            {
                buffManager.RemoveElement(BuffNames.SuccessfulPrank);
            }

            // Enable consecutive punishment buffs to fire off.
            buffManager.RemoveElement(buffName);
            buffManager.AddElement(buffName, mLastKnownDeviantBehaviorOrigin);
        }

        /// <summary>
        /// Adds or subtracts points and clamps the result to 0..100. For example, 95 plus 20 gives
        /// 100, and 5 minus 75 gives 0. The peak follows the highest clamped value, and a decay
        /// alarm is armed if none is pending.
        /// </summary>
        private void ApplyTroublePoints(float troublePoints)
        {
            float oldTroublePoints = GetTroublePoints();
            // Decay only advances its timestamp while points are above zero. Restarting it when
            // points rise from zero keeps the idle period from being decayed away at once.
            if (troublePoints > 0 && oldTroublePoints <= 0)
            {
                mLastTimeDecayedTroublePoints = SimClock.CurrentTime();
            }

            float newTroublePoints = oldTroublePoints + troublePoints;
            mTroublePoints = MathUtils.Clamp(newTroublePoints, 0.0f, kMaximumTroublePoints);
            mMaxTroublePointsReached = Math.Max(mMaxTroublePointsReached, mTroublePoints);
            
            if (mTroublePointsDecayAlarm == AlarmHandle.kInvalidHandle)
            {
                SetUpDecayAlarm();
            }
        }

        /// <summary>
        /// Applies decay lazily, based on the time since the last read. For example, 50 points read
        /// 12 hours later gives 0.5 days × 10 = 5 decay, leaving 45. Math.Min stops the total at
        /// zero.
        /// </summary>
        private float GetTroublePoints()
        {
            if (mTroublePoints > 0)
            {
                DateAndTime curTime = SimClock.CurrentTime();
                if (curTime != mLastTimeDecayedTroublePoints)
                {
                    float elapsedTimeInDays = SimClock.ElapsedTime(TimeUnit.Days, mLastTimeDecayedTroublePoints, curTime);
                    float decay = kTroublePointsDailyDecay * elapsedTimeInDays;

                    mTroublePoints -= Math.Min(decay, mTroublePoints);

                    mLastTimeDecayedTroublePoints = curTime;
                }
            }

            return mTroublePoints;
        }

        /// <summary>
        /// One-shot alarm, 10 sim hours by default. TroublePointsDecay re-arms it while any points
        /// remain.
        /// </summary>
        private void SetUpDecayAlarm()
        {
            mTroublePointsDecayAlarm = mOwner.AddAlarm(kHoursBetweenTroublePointDecayChecks, TimeUnit.Hours,
                new AlarmTimerCallback(this.TroublePointsDecay), "TroublePointDecayAlarm", AlarmType.AlwaysPersisted);
        }

        /// <summary>
        /// The handle is invalidated first because this alarm has already fired. Reaching zero
        /// points ends the punishment, and the alarm is not re-armed.
        /// </summary>
        private void TroublePointsDecay()
        {
            mTroublePointsDecayAlarm = AlarmHandle.kInvalidHandle;
            float curTroublePoints = GetTroublePoints();
            if (curTroublePoints == 0)
            {
                ClearPunishment();
                return;
            }

            SetUpDecayAlarm();
        }

        /// <summary>
        /// Returns null for null sims and for sims that cannot be punished. Otherwise it creates
        /// and starts the sim's manager on first use, so the static helpers never need to set one
        /// up.
        /// </summary>
        public static Punishment GetPunishmentManagerFromSim(Sim sim)
        {
            if (sim == null)
            {
                return null;
            }

            if (!sim.CanBePunished)
            {
                return null;
            }

            if (sim.Punishment == null)
            {
                sim.Punishment = new Punishment(sim);
                sim.Punishment.OnStartup();
            }

            return sim.Punishment;
        }

        /// <summary>
        /// Stomping applies only during the tantrum window and only for a plain GoHere route. The
        /// imaginary friend strut is excluded.
        /// </summary>
        public static bool ShouldUseStompWalkstyle(Sim routingSim)
        {
            Punishment punishment = GetPunishmentManagerFromSim(routingSim);
            if (punishment == null || !punishment.CanThrowTantrums())
            {
                return false;
            }

            Terrain.GoHere goHereInteraction = routingSim.CurrentInteraction as Terrain.GoHere;
            if (goHereInteraction == null || goHereInteraction.InteractionDefinition is Terrain.GoHere.DefinitionImaginaryFriendStrut)
            {
                return false;
            }

            return true;
        }
     
        #endregion

        // static data
        #region Static data interaction

        internal static bool TryGetTroublePointsForDeviantBehavior(DeviantBehaviorType type, out float troublePoints)
        {
            troublePoints = -1.0f;
            if (sDeviantBehaviorStaticData == null)
            {
                return false;
            }

            foreach (DeviantBehavior behavior in sDeviantBehaviorStaticData)
            {
                if (behavior.Type == type)
                {
                    troublePoints = behavior.TroublePointsAdded;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same lookup for chores. The points are positive, and ApplyAbsolvingAction negates them.
        /// </summary>
        internal static bool TryGetTroublePointsForAbsolvingAction(AbsolvingActionType type, out float troublePoints)
        {
            troublePoints = -1.0f;
            if (sAbsolvingActionStaticData == null)
            {
                return false;
            }

            foreach (AbsolvingAction action in sAbsolvingActionStaticData)
            {
                if (action.Type == type)
                {
                    troublePoints = action.TroublePointsRemoved;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns None for unknown types. GetObjectTypeToBan's age mask test then treats such a
        /// type as fitting no age.
        /// </summary>
        internal static CASAgeGenderFlags GetAgeFlagsForBannedObjectType(BannedFunObjectType type)
        {
            foreach (BannedFunObject funObject in sBannedFunObjectStaticData)
            {
                if (funObject.Type == type)
                {
                    return funObject.Ages;
                }
            }

            return CASAgeGenderFlags.None;
        }

        /// <summary>
        /// Falls back to FromBeingPunished when no row matches the type.
        /// </summary>
        internal static Origin GetBuffOriginForDeviantBehaviorType(DeviantBehaviorType type)
        {
            foreach (DeviantBehavior behavior in sDeviantBehaviorStaticData)
            {
                if (behavior.Type == type)
                {
                    return behavior.BuffOrigin;
                }
            }

            return Origin.FromBeingPunished;
        }

        /// <summary>
        /// Fills the three static tables from the Punishment spreadsheet. If the file or any of the
        /// three tabs is missing, nothing is loaded. Rows whose type cannot be parsed are skipped,
        /// and each call appends to the existing lists.
        /// </summary>
        public static void ParsePunishmentSpreadsheet()
        {
            XmlDbData data = XmlDbData.ReadData(kPunishmentSpreadsheet);
            if (data == null || data.Tables == null)
            {
                return;
            }

            XmlDbTable deviantBehaviorTable;
            if (!data.Tables.TryGetValue(kTabNameDeviantBehavior, out deviantBehaviorTable))
            {
                return;
            }

            XmlDbTable banFunObjectTable;
            if (!data.Tables.TryGetValue(kTabNameBanFunObject, out banFunObjectTable))
            {
                return;
            }

            XmlDbTable absolvingActionTable;
            if (!data.Tables.TryGetValue(kTabNameAbsolvingAction, out absolvingActionTable))
            {
                return;
            }

            foreach (XmlDbRow row in deviantBehaviorTable.Rows)
            {
                DeviantBehaviorType type;
                if (row.TryGetEnum<DeviantBehaviorType>(kDeviantBehaviorType, out type, DeviantBehaviorType.None))
                {
                    DeviantBehavior behavior = new DeviantBehavior();
                    behavior.Type = type;
                    behavior.TroublePointsAdded = row.GetFloat(kDeviantBehaviorTroublePoints);

                    Origin buffOrigin;
                    // Rows without a valid BuffOrigin fall back to FromBeingPunished.
                    row.TryGetEnum<Origin>(kDeviantBehaviorBuffOrigin, out buffOrigin, Origin.FromBeingPunished);
                    behavior.BuffOrigin = buffOrigin;

                    if (sDeviantBehaviorStaticData == null)
                    {
                        sDeviantBehaviorStaticData = new List<DeviantBehavior>();
                    }
                    sDeviantBehaviorStaticData.Add(behavior);
                }
            }

            foreach (XmlDbRow row in banFunObjectTable.Rows)
            {
                BannedFunObjectType type;
                if (row.TryGetEnum<BannedFunObjectType>(kBannedFunObjectType, out type, BannedFunObjectType.None))
                {
                    BannedFunObject funObject = new BannedFunObject();
                    funObject.Type = type;
                    funObject.BuffTextKey = row.GetString(kBannedFunObjectBuffTextKey);
                    funObject.TnsTextKey = row.GetString(kBannedFunObjectTNSKey);

                    string[] ages;
                    if (ParserFunctions.ParseCommaSeparatedString(row.GetString(kBannedFunObjectAge), out ages))
                    {
                        funObject.Ages = ParserFunctions.ParseAgeFromStringArray(ages);
                    }
                    else
                    {
                        // An Age cell that is not valid comma-separated text defaults to children
                        // and teens.
                        funObject.Ages = CASAgeGenderFlags.Child | CASAgeGenderFlags.Teen;
                    }

                    if (sBannedFunObjectStaticData == null)
                    {
                        sBannedFunObjectStaticData = new List<BannedFunObject>();
                    }
                    sBannedFunObjectStaticData.Add(funObject);
                }
            }

            foreach (XmlDbRow row in absolvingActionTable.Rows)
            {
                AbsolvingActionType type;
                if (row.TryGetEnum<AbsolvingActionType>(kAbsolvingActionType, out type, AbsolvingActionType.None))
                {
                    AbsolvingAction action = new AbsolvingAction();
                    action.Type = type;
                    action.TroublePointsRemoved = row.GetFloat(kAbsolvingActionTroublePointsRemoved);

                    if (sAbsolvingActionStaticData == null)
                    {
                        sAbsolvingActionStaticData = new List<AbsolvingAction>();
                    }
                    sAbsolvingActionStaticData.Add(action);
                }
            }
        }
        #endregion

        #region Interactions

        /// <summary>
        /// Sitting variant offered only while the sim may throw tantrums. It plays the sulk
        /// animation on the seat it sat on.
        /// </summary>
        public class Sulk : Sit
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, GameObject, Sulk>
            {
                protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // The target must be something a sim can sit on, excluding bathtubs and
                    // toilets.
                    if (SittingHelpers.CastToSittable(target) == null)
                    {
                        return false;
                    }

                    if (target is IBathtub)
                    {
                        return false;
                    }

                    if (target is IToilet)
                    {
                        return false;
                    }

                    Punishment punishment = GetPunishmentManagerFromSim(a);
                    if (punishment == null)
                    {
                        return false;
                    }

                    if (!punishment.CanThrowTantrums())
                    {
                        return false;
                    }

                    return true;
                }
            }

            /// <summary>
            /// The base Sit run has to succeed and leave the sim in a sitting posture before
            /// sulking. The seat's IK suffix selects the matching animation template.
            /// </summary>
            protected override bool Run()
            {
                if (!base.Run())
                {
                    return false;
                }

                SittingPosture posture = Actor.Posture as SittingPosture;
                if (posture == null)
                {
                    return false;
                }

                BeginCommodityUpdates();
                Actor.LookAtManager.DisableLookAts();
                EnterStateMachine(kPunishmentSpreadsheet, "Enter", "x");
                SetParameter("sitTemplateSuffix", posture.Part.Target.IKSuffix);
                AnimateSim("Sulk");
                bool result = DoLoop(ExitReason.Default);
                AnimateSim("Exit");
                EndCommodityUpdates(result);

                return result;
            }

            /// <summary>
            /// Re-enables look-ats that Run disabled, so they come back however the interaction
            /// ends.
            /// </summary>
            public override void Cleanup()
            {
                Actor.LookAtManager.EnableLookAts();
                base.Cleanup();
            }
        }

        /// <summary>
        /// Candidate spot for a time out. Exactly one of Window or WallObject is set. Distance
        /// holds the squared distance used for sorting.
        /// </summary>
        [Persistable]
        private class TimeOutObject
        {
            public Windows Window;
            public GameObject WallObject;
            public float Distance;

            public TimeOutObject()
            {
            }

            public TimeOutObject(Windows window, float distance)
            {
                Window = window;
                WallObject = null;
                Distance = distance;
            }

            public TimeOutObject(GameObject wallObject, float distance)
            {
                Window = null;
                WallObject = wallObject;
                Distance = distance;
            }
        }

        /// <summary>
        /// Time-out interaction the sim runs on itself. It routes to a spot by its own bed, or
        /// facing a window or wall object, then loops until the time out ends.
        /// </summary>
        public class DoTimeOut : Interaction<Sim, Sim>
        {
            public static readonly ISoloInteractionDefinition Singleton = new Definition();

            [Autonomy.DoesntRequireTuning]
            private sealed class Definition : SoloSimInteractionDefinition<DoTimeOut>
            {
                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return Punishment.LocalizeString(actor.IsFemale, "TimeOut");
                }

                /// <summary>
                /// Available to any sim that has a punishment manager.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    Punishment punishment = GetPunishmentManagerFromSim(a);
                    if (punishment == null)
                    {
                        return false;
                    }

                    return true;
                }
            }

            /// <summary>
            /// Tries the owned bed first, then windows and wall objects. If no route can be
            /// planned, it wanders near the room instead.
            /// </summary>
            protected override bool Run()
            {
                int targetLevel = Actor.Level;

                Lot targetLot = Actor.LotCurrent;

                // Step 1. Go next to an owned bed
                Route r = null;

                IBed bed = null;
                foreach (IBed tempBed in targetLot.GetObjects<IBed>())
                {
                    if (tempBed.BedOwners().Contains(Actor))
                    {
                        bed = tempBed;
                        break;
                    }
                }

                if (bed != null)
                {
                    r = Actor.CreateRoute();
                    RoutePlanResult planResult = r.PlanToPointRadialRange(bed, bed.Position, 0.1f, 0.3f);
                    if (!planResult.Succeeded())
                    {
                        r = null;
                    }
                }

                // Step 2. Go in front of windows or wall art
                if (r == null)
                {
                    List<TimeOutObject> possibleObjects = new List<TimeOutObject>();
                    List<TimeOutObject> allPossibleObjects = new List<TimeOutObject>();

                    foreach (Windows window in targetLot.GetObjects<Windows>())
                    {
                        TimeOutObject timeOutObject = new TimeOutObject(window, 0.0f);
                        allPossibleObjects.Add(timeOutObject);
                    }

                    foreach (GameObject gameObj in targetLot.GetObjects<GameObject>())
                    {
                        // Exculde windows, because windows are wall objects too, and windows have been covered in the previous loop
                        if (gameObj.IsOnWall && !(gameObj is Windows))
                        {
                            TimeOutObject timeOutObject = new TimeOutObject(gameObj, 0.0f);
                            allPossibleObjects.Add(timeOutObject);
                        }
                    }

                    // Remove toilets, showers and bathtubs, can do distance check in one fell swook
                    foreach (TimeOutObject timeOutObject in allPossibleObjects)
                    {
                        IGameObject toCheck;
                        if (timeOutObject.Window == null)
                        {
                            toCheck = timeOutObject.WallObject;
                        }
                        else
                        {
                            toCheck = timeOutObject.Window;
                        }

                        int objectRoomId = toCheck.RoomId;
                        // Rooms holding a toilet, urinal, bathtub or shower are skipped as
                        // time-out spots.
                        if (targetLot.GetObjectsInRoom<IToiletOrUrinal>(objectRoomId).Count > 0
                            || targetLot.GetObjectsInRoom<IBathtub>(objectRoomId).Count > 0
                            || targetLot.GetObjectsInRoom<IShower>(objectRoomId).Count > 0)
                        {
                            continue;
                        }

                        float distanceSq = Actor.GetDistanceToObjectSquared(toCheck);
                        if (targetLevel != toCheck.Level)
                        {
                            // Objects on another floor get 64 added to their squared distance. For
                            // example, one 6 units away on another level scores 36 + 64 = 100,
                            // which still passes the default limit of 10 squared.
                            distanceSq += 64f;
                        }
                        if (distanceSq > kMaximumTimeOutDistance * kMaximumTimeOutDistance)
                        {
                            continue;
                        }

                        timeOutObject.Distance = distanceSq;
                        possibleObjects.Add(timeOutObject);
                    }

                    if (possibleObjects.Count > 0)
                    {
                        // Windows come first, then wall objects; each group is ordered from
                        // nearest to farthest. The first spot that can be routed to is used.
                        possibleObjects.Sort(TimeOutObjectSortDelegate);

                        foreach (TimeOutObject timeOutObject in possibleObjects)
                        {
                            r = Actor.CreateRoute();

                            List<int> roomIds = new List<int>();

                            RoutePlanResult result;
                            if (timeOutObject.Window != null)
                            {
                                Windows window = timeOutObject.Window;

                                roomIds.AddRange(timeOutObject.Window.GetRoomConnections());
                                // Room id 0 is dropped from the window's room connections before
                                // they are used as allowed rooms for the route.
                                roomIds.Remove(0);

                                result = r.PlanToPointRadialRange(window, window.Position, 0.1f, 0.3f, window.ForwardVector, 15f,
                                        RouteDistancePreference.PreferNearestToRouteOrigin, RouteOrientationPreference.TowardsObject, targetLot.LotId, roomIds.ToArray());
                            }
                            else
                            {
                                GameObject gameObj = timeOutObject.WallObject;

                                roomIds.Add(gameObj.RoomId);
                                result = r.PlanToPointRadialRange(gameObj, gameObj.Position, 0.1f, 0.3f, gameObj.ForwardVector, 15f,
                                        RouteDistancePreference.PreferNearestToRouteOrigin, RouteOrientationPreference.TowardsObject, targetLot.LotId, roomIds.ToArray());
                            }

                            if (result.Succeeded())
                            {
                                break;
                            }

                            r = null;
                        }
                    }
                }



                StandardEntry();
                BeginCommodityUpdates();

                if (r != null)
                {
                    Actor.DoRoute(r);
                }
                else
                {
                    // Fallback when no spot could be routed to: wander between the minimum and
                    // maximum time-out distance, limited to the sim's current room.
                    Actor.Wander(kMinimumTimeOutDistance, kMaximumTimeOutDistance, RouteDistancePreference.NoPreference, new int[] { Target.RoomId }, false);
                }

                EnterStateMachine(kPunishmentSpreadsheet, "Enter", "x");
                AnimateSim("Scold");

                bool result2 = DoLoop(ExitReason.Default, new InsideLoopFunction(TimeOutLoop));
                AnimateSim("Exit");

                // A time out ended by the user or by a higher-priority interaction counts as
                // breaking it, but only when a valid punisher is within 10 units by default. This
                // includes the starving exit set in TimeOutLoop.
                if (Actor.HasExitReason(ExitReason.UserCanceled) || Actor.HasExitReason(ExitReason.HigherPriorityNext))
                {
                    Punishment punishment = GetPunishmentManagerFromSim(Target);
                    if (punishment == null)
                    {
                        result2 = false;
                    }
                    else
                    {
                        Sim parent = punishment.GetValidPunisher();
                        if (parent != null && Target.GetDistanceToObjectSquared(parent) <= kDistanceToNoticeTimeOutBreak * kDistanceToNoticeTimeOutBreak)
                        {
                            punishment.ApplyDeviantBehavior(DeviantBehaviorType.BreakTimeOut);
                        }
                    }
                }

                EndCommodityUpdates(result2);
                StandardExit();

                return result2;
            }

            /// <summary>
            /// Windows sort ahead of wall objects; otherwise the smaller squared distance comes
            /// first.
            /// </summary>
            private int TimeOutObjectSortDelegate(TimeOutObject left, TimeOutObject right)
            {
                if (left.Window == null && right.Window != null)
                {
                    return 1;
                }

                if (left.Window != null && right.Window == null)
                {
                    return -1;
                }

                return left.Distance.CompareTo(right.Distance);
            }

            /// <summary>
            /// Ends the loop normally when the time-out buff is gone or a carpool ride is queued.
            /// Starving ends it with HigherPriorityNext, which Run then checks for a break.
            /// </summary>
            private void TimeOutLoop(StateMachineClient smc, LoopData loopData)
            {
                if (!Actor.BuffManager.HasElement(BuffNames.GotPutInTimeOut) || Actor.InteractionQueue.HasInteractionOfType(CarpoolManager.GetInCarpool.Singleton))
                {
                    Actor.AddExitReason(ExitReason.Finished);
                }

                if (Actor.BuffManager.HasElement(BuffNames.Starving))
                {
                    Actor.AddExitReason(ExitReason.HigherPriorityNext);
                }
            }
        }

        /// <summary>
        /// Queued on the snitch with the punisher as target. The snitch only turns to face the
        /// punisher and plays a call-over animation, picking the child clip or the adult clip by
        /// age.
        /// </summary>
        private sealed class Snitch : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, Sim, Snitch>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            protected override bool Run()
            {
                string ourAnimName = Actor.SimDescription.Child ? "c_soc_callOver_x" : "a_soc_callOver_x";

                Actor.RouteTurnToFace(Target.Position);
                Actor.PlaySoloAnimation(ourAnimName, true);

                return true;
            }
        }

        #endregion

        #region Structs and Enums

        /// <summary>
        /// One queued misdeed. Its expiry is 24 hours after it happened by default, and its buff
        /// origin is read from static data when the entry is created.
        /// </summary>
        private struct DeviantBehaviorInstance
        {
            public DeviantBehaviorType Type;
            public DateAndTime ExpirationTime;
            public Origin BuffOrigin;

            public DeviantBehaviorInstance(DeviantBehaviorType type, DateAndTime timeOfDeviance)
            {
                Type = type;
                ExpirationTime = SimClock.Add(timeOfDeviance, TimeUnit.Hours, kDeviantBehaviorExpiration);
                BuffOrigin = GetBuffOriginForDeviantBehaviorType(type);
            }
        }

        /// <summary>
        /// Spreadsheet row for a misdeed, with the points it adds and the origin given to
        /// punishment buffs. Rows are rebuilt from the spreadsheet rather than saved.
        /// </summary>
        [Persistable(false)]
        internal class DeviantBehavior
        {
            internal DeviantBehaviorType Type;
            internal float TroublePointsAdded;
            internal Origin BuffOrigin;
        }

        /// <summary>
        /// Spreadsheet row for a banned type, with its buff and notice text keys and the ages it
        /// applies to.
        /// </summary>
        [Persistable(false)]
        internal class BannedFunObject
        {
            internal BannedFunObjectType Type;
            internal string BuffTextKey;
            internal string TnsTextKey;
            internal CASAgeGenderFlags Ages;
        }

        /// <summary>
        /// Spreadsheet row for a chore, with the points it removes.
        /// </summary>
        [Persistable(false)]
        internal class AbsolvingAction
        {
            internal AbsolvingActionType Type;
            internal float TroublePointsRemoved;
        }

        public enum DeviantBehaviorType : short
        {
            // "DeviantBehaviorType" must match the column names in XML file.
            None = 0,
            BadGrades,
            MissingSchool,
            MissingWork,
            Fight,
            SetupBoobyTrap,     // (Booby Trap) the sim breaks something with Slapstick and blames Imaginary friend.
            CopPickupCurfew,    // The sim gets busted for curfew and is brought back home.
            CopPickupPrankInTown, // They recieved the cop pickup because of the prank placed in town.
            HouseTrashed,
            UsedBannedObject,   // The sim uses an object they have been banned from.
            BreakTimeOut,       // The sim runs away/ walks away from being in time out.
            SnuckOut,           // The sim left the house when they shouldn't have
            SmashingDollhouse
        }

        public enum AbsolvingActionType : short
        {
            // "AbsolvingActionType" must match the column names in XML file.
            None = 0,
            DoingDishes,
            CleaningHouseholdObjects,
            TakingOutTrash,
            DoingLaundry,
            BrushingTeeth,
            MakingBed,
            DoingHomework,
            HelpingOthersWithHomework,
            CookingGroupServingOfFood
        }

        /// <summary>
        /// All the objects the parent can ban the child from using as a scolding punishment.
        /// </summary>
        public enum BannedFunObjectType : short
        {
            // "BannedObjectType" must match the column names in XML file.
            None = 0,
            TV,
            Computer,
            VideoGameSystem,
            Foosball,
            PlayGroundObjects,
            VRGoggles,
            DollHouse,
            Pegbox,
            Trampoline,
            Gnubb,
            Darts,
            Shuffleboard,
            ArcadeMachine,
            Treehouse
        }

        #endregion

        #region Constants

        /// <summary>
        /// Decay rate per day, scaled by elapsed fractional days in GetTroublePoints.
        /// </summary>
        [Tunable]
        [TunableComment("How many troubles points lost every 24 hours")]
        private static float kTroublePointsDailyDecay = 10.0f;

        /// <summary>
        /// Hours a misdeed stays in the queue. A misdeed that goes unscolded for this long is
        /// dropped without adding points.
        /// </summary>
        [TunableComment("How many hours after a deviant behavior will a sim be scolded.")]
        [Tunable]
        private static float kDeviantBehaviorExpiration = 24.0f;

        /// <summary>
        /// The four thresholds are checked from highest to lowest in ApplyPunishment, so they must
        /// stay in ascending order to keep every tier reachable.
        /// </summary>
        [Tunable]
        [TunableComment("Threshold trouble points before Low punishment kick in.")]
        private static float kTroublePointsThresholdForLowPunishment = 10.0f;
        
        [Tunable]
        [TunableComment("Threshold trouble points before MediumLow punishment kick in.")]
        private static float kTroublePointsThresholdForMediumLowPunishment = 30.0f;

        [TunableComment("Threshold trouble points before Medium punishment kick in.")]
        [Tunable]
        private static float kTroublePointsThresholdForMediumPunishment = 50.0f;
        
        [TunableComment("Threshold trouble points before High punishment kick in.")]
        [Tunable]
        private static float kTroublePointsThresholdForHighPunishment = 80.0f;

        [Tunable]
        [TunableComment("Broadcaster parameters for when a child/teen uses a banned object.")]
        private static ReactionBroadcasterParams kUsingBannedObjectBroadcasterParams = new ReactionBroadcasterParams();
        
        /// <summary>
        /// Public tuning value that nothing shown here reads.
        /// </summary>
        [TunableComment("How long a child/teen needs to spend before Clean is considered an absolving action.")]
        [Tunable]
        public static float kAbsolvingCleanTime = 15.0f;

        [TunableComment("How many hours after the most recent scolding will the scolded Sim throw tantrums.")]
        [Tunable]
        private static float kHoursAfterScoldingWhereSimWillDoTantrum = 12.0f;

        [Tunable]
        [TunableComment("The minimum distance the child will wander away for being in time out.")]
        private static float kMinimumTimeOutDistance = 1.0f;

        [Tunable]
        [TunableComment("The maximum distance the child will wander/look for a window for being in time out.")]
        private static float kMaximumTimeOutDistance = 10.0f;

        [Tunable]
        [TunableComment("The maximum distance a punisher will notice a kid breaking out of Time Out")]
        private static float kDistanceToNoticeTimeOutBreak = 10.0f;
               
        [Tunable]
        [TunableComment("Broadcaster parameters for when a child/teen is trying to sneak out.")]
        private static ReactionBroadcasterParams kSneakOutBroadcasterParams = new ReactionBroadcasterParams();

        [Tunable]
        [TunableComment("Base chance to throw tantrums when scolded.")]
        private static float kThrowTantrumBaseChance = 0.50f;
        
        /// <summary>
        /// Compared with the drop from mMaxTroublePointsReached to the current points. It has to be
        /// exceeded, not just reached.
        /// </summary>
        [Tunable]
        [TunableComment("Amount of trouble points that need to be lost before parent is pushed to forgive")]
        private static float kTroublePointsLostBeforeBeingForgiven = 40.0f;

        [Tunable]
        [TunableComment("Amount of trouble points removed when a parent forgives a sim due to the Beg For Forgiveness interaction (100 points maximum)")]
        private static float kTroublePointsRemovedFromSuccessfulBegForForgiveness = 75.0f;

        [Tunable]
        [TunableComment("Amount of trouble points removed when a parent forgives a sim due to the sim losing enough points (kTroublePointsLostBeforeBeingForgiven) (100 points maximum)")]
        private static float kTroublePointsRemovedFromBeingForgiven = 10.0f;

        [TunableComment("Trouble point threshold to deny forgiveness when begging for forgiveness.")]
        [Tunable]
        private static float kTroublePointsThresholdToDenyBegForForgiveness = 10.0f;

        [Tunable]
        [TunableComment("Broadcaster parameters for when a child/teen is trying to set a booby trap.")]
        private static ReactionBroadcasterParams kSetBoobyTrapBroadcasterParams = new ReactionBroadcasterParams();

        [TunableComment("How long after being scolded can a sim blame a prank on their imaginary friend.")]
        [Tunable]
        public static float kMinutesAfterScoldToAllowBlamePrank = 30.0f;

        [Tunable]
        [TunableComment("How many sim hours between trouble point decay checks")]
        public static float kHoursBetweenTroublePointDecayChecks = 10.0f;
        
        // The maximum # of trouble points one can accrue
        private const float kMaximumTroublePoints = 100.0f;

        /// <summary>
        /// Liking removed between the owner and a snitch each time a tattle is queued.
        /// </summary>
        [Tunable]
        [TunableComment("How much LTR should be lost when one sim tattles on another.")]
        public static float kLrtLossForTattling = 10.0f;

        #endregion

        /// <summary>
        /// Every buff that ClearPunishment removes. It covers all punishment tiers plus SnuckOut.
        /// </summary>
        private static BuffNames[] sPunishmentBuffs = new BuffNames[]
        {
            BuffNames.GotInTrouble,
            BuffNames.GotPutInTimeOut,
            BuffNames.PrivilegeRevoked, 
            BuffNames.Grounded, 
            BuffNames.SnuckOut
        };

        // Generic info for strings.
        private const string kPunishmentSpreadsheet = "Punishment";
        /// <summary>
        /// ActionKey of the scold social. TryToScold forces it and also searches for it so it is
        /// not queued twice.
        /// </summary>
        private const string kPunishmentSocialName = "Punishment Scold";

        // Deviant behavior spreadsheet section.
        private const string kTabNameDeviantBehavior = "DeviantBehavior";
        private const string kDeviantBehaviorType = "DeviantBehaviorType";
        private const string kDeviantBehaviorTroublePoints = "TroublePoints";
        private const string kDeviantBehaviorBuffOrigin = "BuffOrigin";
        
        // Banned object spreadsheet columns.
        private const string kTabNameBanFunObject = "BanFunObject";
        private const string kBannedFunObjectType = "BannedFunObjectType";
        private const string kBannedFunObjectBuffTextKey = "BuffTextKey";
        private const string kBannedFunObjectTNSKey = "TNSKey";
        private const string kBannedFunObjectAge = "Age";

        // Absolving action spreadsheet.
        private const string kTabNameAbsolvingAction = "AbsolvingAction";
        private const string kAbsolvingActionType = "AbsolvingActionType";
        private const string kAbsolvingActionTroublePointsRemoved = "TroublePointsRemoved";

        // Localization key for excel and strings file.
        private const string kLocalizationKeySpreadsheet = "Gameplay/Excel/Punishment/BanFunObject:";
        private const string kLocalizationKeyPunishment = "Gameplay/Punishment/Interactions:";
        private const string kLocalizationKeyDebugInteraction = "Gameplay/Punishment/DebugInteractions:";
        /// <summary>
        /// Key for the debug menu folder name. It is resolved under the debug interactions path.
        /// </summary>
        private const string kLocalizationKeyDebugInteractionPath = "PunishmentPath";

        /// <summary>
        /// Shared missed-work listener for all sims, registered by the first OnStartup.
        /// </summary>
        private static EventListener sSimMissedWorkListener = null;

        /// <summary>
        /// Static tables filled by ParsePunishmentSpreadsheet. They stay null until a row of the
        /// matching kind is parsed.
        /// </summary>
        internal static List<DeviantBehavior> sDeviantBehaviorStaticData = null;
        internal static List<BannedFunObject> sBannedFunObjectStaticData = null;
        internal static List<AbsolvingAction> sAbsolvingActionStaticData = null;

        private Sim mOwner = null;        
        private float mTroublePoints;
        /// <summary>
        /// Highest point total since the last ClearPunishment. ApplyAbsolvingAction measures
        /// progress toward forgiveness against it.
        /// </summary>
        private float mMaxTroublePointsReached;

        /// <summary>
        /// Misdeeds waiting for a scold. It is null rather than empty when there are none.
        /// </summary>
        private Queue<DeviantBehaviorInstance> mUnpunishedDeviantBehaviors;
        /// <summary>
        /// Retry listener set by TryToScold for sims moving onto lots. It is non-null only while a
        /// scold is pending.
        /// </summary>
        private EventListener mSimsChangedLotsListener;
        /// <summary>
        /// Time up to which decay has already been applied. GetTroublePoints and ApplyTroublePoints
        /// move it forward.
        /// </summary>
        private DateAndTime mLastTimeDecayedTroublePoints = new DateAndTime();
        private AlarmHandle mScoldTryAgainAlarm = AlarmHandle.kInvalidHandle;
        
        private ReactionBroadcaster mUsingBannedObjectBroadcaster;
        private ReactionBroadcaster mSetBoobyTrapBroadcaster;

        /// <summary>
        /// Object whose banned use is being broadcast. The broadcaster callback checks that the
        /// owner is still using it.
        /// </summary>
        private IGameObject mBannedObjectBeingUsed;

        /// <summary>
        /// Listener armed by SneakOut to detect that the owner has left for another lot.
        /// </summary>
        private EventListener mSneakingFromHomeLotListener;
        /// <summary>
        /// Listener armed after sneaking out that waits for the owner to return home.
        /// </summary>
        private EventListener mSneakingOnHomeLotListener;
        private ReactionBroadcaster mSneakOutBroadcaster;
        /// <summary>
        /// True only while the manager's own sneak walk-style request is active.
        /// </summary>
        private bool mIsSneaking;

        /// <summary>
        /// Zero ticks means no scold since the last clear. CanThrowTantrums measures its window
        /// from this time.
        /// </summary>
        private DateAndTime mLastScoldTime = new DateAndTime();
        public DateAndTime LastScoldTimeFromPrank = new DateAndTime();
        private AlarmHandle mTroublePointsDecayAlarm = AlarmHandle.kInvalidHandle;
        /// <summary>
        /// Origin of the last misdeed turned into points. Punishment buffs are given with this
        /// origin.
        /// </summary>
        private Origin mLastKnownDeviantBehaviorOrigin = Origin.FromBeingPunished;
        /// <summary>
        /// Set with a 50% base chance after a scold, and cleared only by ClearPunishment.
        /// </summary>
        private bool mCanThrowTantrums;

        /// <summary>
        /// Implemented by objects a punishment can ban. The type it reports is matched against the
        /// PrivilegeRevoked buff.
        /// </summary>
        public interface IPunishmentBannableFunObject
        {
            BannedFunObjectType BannedFunObjectType
            {
                get;
            }
        }
    }
}

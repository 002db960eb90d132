/*
 * Holds the nested types that the partial Sim class and its interactions share: plain enums for
 * outfit changes, synchronisation, walk styles and request states, two bit-flag enums, hooks that
 * interactions implement to shape ask-to-join, and fixed Slot tables. IsPointSafelyRoutable counts
 * its Test calls and, past a limit set by SetLimit, accepts every point. Its one shared instance
 * is static, so the limit and the count carry from one search to the next. StandingPosture is the
 * bottom posture each sim falls back to. SocializingPosture adds a social stance machine and a
 * celebrity impress meter that restarts whenever the impressing sim changes or the conversation
 * ends.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.Actors
{
    // The small nested types of Sim: joints and slots, walk styles, flags and the states and
    // callbacks that the interactions hand around.
    public partial class Sim
    {
        /// <summary>
        /// The signature a reaction hands its result to: the reacting sim, the object reacted to,
        /// the reaction's kind and speed, and whether it succeeded.
        /// </summary>
        public delegate void PlayReactionCallback(Sim reactor, GameObject target, ReactionTypes reactionType, ReactionSpeed speed, bool succeeded);

        /// <summary>
        /// Members are numbered from 0 in the order written (Force is 0, GoingToSituation is 17),
        /// so a new reason belongs at the end wherever integer values are stored or compared.
        /// </summary>
        public enum ClothesChangeReason
        {
            Force,
            UserRequest,
            GoingToWork,
            GoingToSchool,
            GoingToSwim,
            GoingOffLot,
            GoingToRabbitHole,
            GoingToBathe,
            GettingOutOfBath,
            GoingToWorkOut,
            GoingToFightFire,
            GoingToSparOrTrain,
            GoingToOutsideRoom,
            GoingOutside,
            LeavingRoom,
            TemperatureTooCold,
            RemovingOuterwear,
            GoingToSituation
        }

        /// <summary>
        /// Levels are numbered NotStarted = 0 through Completed = 4 in the order written, so an
        /// ordering comparison between two levels follows this list; reordering the members changes
        /// every such comparison.
        /// </summary>
        public enum SyncLevel
        {
            NotStarted,
            Started,
            Routed,
            Committed,
            Completed
        }

        /// <summary>
        /// Numbered 0 to 3 with no member for "no role", so a SyncRole field left at its default
        /// reads as Initiator.
        /// </summary>
        public enum SyncRole
        {
            Initiator,
            Receiver,
            Leader,
            FollowerOnly
        }

        /// <summary>
        /// Each member is one bit of a uint (1, 2, 4), so flags combine with | and are tested with
        /// &amp;: IgnoreDoorLocks | IgnoreClearingForbiddenPortals is 5. A further flag needs the
        /// next unused bit, 8.
        /// </summary>
        [Flags]
        public enum SimFlags : uint
        {
            None = 0,
            IgnoreDoorLocks = 1,
            CurrentOutfitCanHaveSuntan = 2,
            IgnoreClearingForbiddenPortals = 4
        }

        /// <summary>
        /// Numbered 0 to 2 with AlwaysPlayRouteFail first, so a field of this type left at its
        /// default means always play the route fail.
        /// </summary>
        public enum RouteFailFrequency
        {
            AlwaysPlayRouteFail,
            NeverPlayRouteFail,
            PlayRouteFailNextTimeOnly
        }

        /// <summary>
        /// Not a flags enum: a value names one region. FullBody is 1 and LowerBody is 2, so or-ing
        /// them gives 3, which reads as UpperBody; pick one value rather than combining them.
        /// </summary>
        public enum CensorType
        {
            None,
            FullBody,
            LowerBody,
            UpperBody
        }

        /// <summary>
        /// Bit flags held in ValidateForESRB: None clears every check, and each named check is one
        /// bit, so Clothing | Relationships is 5.
        /// </summary>
        [Flags]
        public enum ESRBChecks
        {
            None = 0,
            Clothing = 1,
            Children = 2,
            Relationships = 4
        }

        public static class ValidationChecks
        {
            /// <summary>
            /// Kept outside the enum's named members but cast to 8, the next bit above
            /// Relationships (4), so it combines with the named checks without overlapping them:
            /// Children | TreatPlayerSimsLikeNPCs is 10.
            /// </summary>
            public const ESRBChecks TreatPlayerSimsLikeNPCs = (ESRBChecks)8;
        }

        /// <summary>
        /// Static, so one setting covers every sim; it starts as None, so no check bit is set until
        /// something assigns it.
        /// </summary>
        public static ESRBChecks ValidateForESRB = ESRBChecks.None;

        /// <summary>
        /// None is 0, so a field of this type starts with no request in progress; the other states
        /// are 1 to 3 in the order written.
        /// </summary>
        public enum AskForAutographState
        {
            None,
            WaitingForAutographerToArrive,
            Excited,
            Failure
        }

        /// <summary>
        /// The same pattern as the autograph states but without an Excited step: None is 0,
        /// WaitingForVaccinatorToArrive is 1 and Failure is 2.
        /// </summary>
        public enum AskForVaccinationState
        {
            None,
            WaitingForVaccinatorToArrive,
            Failure
        }

        /// <summary>
        /// One static list for the whole game rather than one per sim, created empty; a List keeps
        /// duplicates and insertion order, so code that wants each ID once must test Contains
        /// before Add.
        /// </summary>
        public static List<ulong> SculptingTemporarySimDescriptionIDs = new List<ulong>();

        /// <summary>
        /// Three small ask-to-join hooks: one supplies the display name for joining, one the
        /// interaction pair to join with, and one whether joining is allowed at all.
        /// </summary>
        public interface IAskToJoinCustomName
        {
            string GetInteractionNameForJoin(IActor actor, IGameObject target, InteractionObjectPair iop);
        }

        public interface IAskToJoinCustomIOP
        {
            InteractionObjectPair GetInteractionForJoin(IActor actor, Sim target, InteractionObjectPair interactionToJoin, bool isAskToJoin);
        }

        public interface IAskToJoinCustomTest
        {
            bool AskToJoinTest(Sim actor, Sim target, InteractionObjectPair interaction, bool isAskToJoin);
        }

        public interface ISelectVehicleInteraction
        {
            /// <summary>
            /// routeSuccess and atDestination arrive as separate flags, so an implementation checks
            /// each one rather than inferring one from the other.
            /// </summary>
            void OnRouteFinished(Route r, bool routeSuccess, bool atDestination);
        }

        // One snapshot of the clips a sim was playing, taken by the animation debug window.
        public struct HistoryOfAnimationClips
        {
            /// <summary>
            /// The time is kept in two forms, a string and a tick count; order snapshots by the
            /// tick count, because strings compare character by character.
            /// </summary>
            public string SimTime;
            public long SimTimeInTicks;
            public AnimationUtil.ActiveClips ActiveClipAtSimTime;
            public string ToolTip;
        }

        /// <summary>
        /// Per sim, not static: each sim keeps its own list, which is created empty with the sim
        /// and holds entries in the order they were added.
        /// </summary>
        public List<HistoryOfAnimationClips> HistoryOfClips = new List<HistoryOfAnimationClips>();

        // Tests whether a point on a lot may hold the sim: on the lot, routable and, up to a
        // limit of tries, a point that the sim's own route could reach.
        public class IsPointSafelyRoutable
        {
            /// <summary>
            /// The lot the point must lie on; null or the world lot turns the lot test off.
            /// </summary>
            private Lot mLot;
            private Sim mSim;
            /// <summary>
            /// int.MaxValue until SetLimit is called, so by default every call runs the full
            /// checks.
            /// </summary>
            private int mLimit = int.MaxValue;
            /// <summary>
            /// Calls to Test counted since construction or the last SetLimit, including calls that
            /// returned false.
            /// </summary>
            private int mTries;

            /// <summary>
            /// Starts with no limit and a count of zero. sim may be null, and then only the lot
            /// test applies.
            /// </summary>
            public IsPointSafelyRoutable(Lot lot, Sim sim)
            {
                mLot = lot;
                mSim = sim;
            }

            /// <summary>
            /// Starts a new budget by setting the count back to 0. With SetLimit(3) the first three
            /// Test calls check the point and the fourth returns true unchecked; a limit of 0 or
            /// less makes every call return true at once.
            /// </summary>
            public void SetLimit(int limit)
            {
                mLimit = limit;
                mTries = 0;
            }

            /// <summary>
            /// Swaps the sim but keeps the lot, the limit and the count, so a search continued with
            /// another sim shares the same budget.
            /// </summary>
            public void SetSim(Sim sim)
            {
                mSim = sim;
            }

            public bool Test(float posX, float posY, float posZ, float absAngle)
            {
                // Over budget: the point is accepted without any check.
                if (mTries >= mLimit)
                {
                    return true;
                }
                // Counted before the checks, so a point rejected by the lot test still uses up one
                // try.
                mTries++;
                Vector3 point = new Vector3(posX, posY, posZ);
                // A point on another lot is refused only for a real lot; for the world lot or no
                // lot, any position passes this step.
                if (mLot != null && !mLot.IsWorldLot && LotManager.GetLotAtPoint(point) != mLot)
                {
                    return false;
                }
                // With no sim set the point passes; otherwise the sim decides, given the same lot,
                // which may be null.
                return mSim == null || mSim.IsPointInLotSafelyRoutable(mLot, point);
            }
        }

        /// <summary>
        /// One instance shared by every caller and null until assigned. Its count persists between
        /// uses, so a caller calls SetLimit, and SetSim if needed, before starting a new search.
        /// </summary>
        public static IsPointSafelyRoutable sIsPointSafelyRoutable;

        public class StandingPosture : Posture
        {
            /// <summary>
            /// Null when the posture is built through the protected constructor. Shoo checks for
            /// that, but SetDefaultIdleAnim reads it without a check.
            /// </summary>
            protected Sim mActor;
            /// <summary>
            /// Null until SetDefaultIdleAnim runs, and DefaultIdleAnim returns that null.
            /// </summary>
            private string mDefaultIdleAnim;

            protected StandingPosture() : base(null)
            {
            }

            public StandingPosture(Sim sim) : base(null)
            {
                mActor = sim;
            }

            /// <summary>
            /// Chooses by species and then age: a human child or younger gets the child clip, any
            /// other human the adult clip, and every non-human the pet clip. It reads
            /// mActor.SimDescription, so it needs the actor and its description. The choice is
            /// stored rather than recomputed, so it stays until the next call.
            /// </summary>
            public void SetDefaultIdleAnim()
            {
                mDefaultIdleAnim = mActor.IsHuman ? (mActor.SimDescription.ChildOrBelow ? "c_idle_stand_x" : "a_idle_stand_x") : "pet_idle_stand_x";
            }

            public string DefaultIdleAnim
            {
                get { return mDefaultIdleAnim; }
            }

            // Standing offers no interactions of its own; the sim's object and social
            // interactions cover it.
            protected override void PopulateInteractions()
            {
            }

            /// <summary>
            /// The posture's container is the sim itself, not a piece of furniture.
            /// </summary>
            public override IGameObject Container
            {
                get { return mActor; }
            }

            public override string Name
            {
                get { return "Standing"; }
            }

            public override bool PerformIdleLogic
            {
                get { return true; }
            }

            /// <summary>
            /// Fully satisfies only the Standing commodity: 1 for Standing and 0 for every other
            /// kind, None included.
            /// </summary>
            public override float Satisfaction(CommodityKind condition, IGameObject target)
            {
                return condition == CommodityKind.Standing ? 1f : 0f;
            }

            // An interaction with no posture preconditions runs standing: standing is where the
            // queue's null-precondition transition leads.
            public override bool Satisfies(PreconditionOptions options, IGameObject target, CommodityKind requiredCheck)
            {
                // The shortcut applies only when both arguments are empty; when options are
                // present, base.Satisfies decides as it would for any posture.
                if (options == null && requiredCheck == CommodityKind.None)
                {
                    return true;
                }
                return base.Satisfies(options, target, requiredCheck);
            }

            /// <summary>
            /// The sim is already standing, so there is no transition to reach standing and callers
            /// get null.
            /// </summary>
            public override InteractionInstance GetStandingTransition()
            {
                return null;
            }

            public override Sims3.SimIFace.Enums.ScriptPosture GetSacsPostureParameter()
            {
                return Sims3.SimIFace.Enums.ScriptPosture.Standing;
            }

            // A standing sim in the way steps aside.
            public override void Shoo(bool yield, List<Sim> shooedSims)
            {
                // Returns early when the posture has no sim or the sim is already in shooedSims,
                // so within one pass that shares a list each sim is handled at most once.
                if (mActor == null || (shooedSims != null && shooedSims.Contains(mActor)))
                {
                    return;
                }
                // The sim is recorded as handled even when it yields and does not move.
                if (shooedSims != null)
                {
                    shooedSims.Add(mActor);
                }
                // Only a sim that is not yielding calls RouteAway(1f, 2f). Example: yield false
                // with an empty list adds the sim and routes it; a second call with the same list
                // stops at the first check.
                if (!yield)
                {
                    mActor.RouteAway(1f, 2f);
                }
            }

            /// <summary>
            /// Standing survives a reset of any object: the same instance is kept.
            /// </summary>
            public override Posture OnReset(IGameObject objectBeingReset)
            {
                return this;
            }

            /// <summary>
            /// Standing allows reaction overlays, normal socials and routing alike.
            /// </summary>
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
                return true;
            }
        }

        // Sims in a conversation stand in this posture; it keeps the social stance machine.
        public class SocializingPosture : StandingPosture
        {
            /// <summary>
            /// Set once at construction and never changed. A sim that stays socializing keeps this
            /// target even when it talks to someone else, because EnterSocializingPosture does not
            /// replace the posture.
            /// </summary>
            private Sim mTarget;
            /// <summary>
            /// Public and null until assigned. OnExitConversation disposes it and sets it back to
            /// null, so a second exit does not dispose it again.
            /// </summary>
            public StateMachineClient SmcSocialStance;
            /// <summary>
            /// The sim whose impress progress is being shown; switching to another sim resets
            /// mImpressProgress.
            /// </summary>
            private Sim mImpressedBy;
            /// <summary>
            /// The fraction from 0 to 1 of the celebrity impress threshold that mImpressedBy has
            /// reached.
            /// </summary>
            private float mImpressProgress;

            /// <summary>
            /// The base constructor stores sim as mActor. PreviousPosture points at standing here,
            /// but the Posture setter used by EnterSocializingPosture overwrites it with whatever
            /// posture is current when this one is pushed.
            /// </summary>
            public SocializingPosture(Sim sim, Sim target) : base(sim)
            {
                mTarget = target;
                PreviousPosture = sim.Standing;
            }

            public Sim Target
            {
                get { return mTarget; }
            }

            public override string Name
            {
                get { return "Socializing"; }
            }

            /// <summary>
            /// Clears the stance machine and the impress state together, so the next conversation
            /// starts with progress 0 and no impresser.
            /// </summary>
            public void OnExitConversation()
            {
                if (SmcSocialStance != null)
                {
                    SmcSocialStance.Dispose();
                    SmcSocialStance = null;
                }
                mImpressedBy = null;
                mImpressProgress = 0f;
            }

            // Tracks how far the given sim has got impressing a celebrity target.
            public void EnsureCelebrityImpressProgressMeter(Sim actor)
            {
                // A different impresser restarts at 0, while the same one keeps its progress. The
                // meter is shown for actor against mActor, the sim in this posture.
                if (mImpressedBy != actor)
                {
                    mImpressedBy = actor;
                    mImpressProgress = 0f;
                }
                CelebrityManager.ShowImpressProgressMeterIfNecessary(actor, mActor);
            }

            public void UpdateCelebrityImpressProgressMeter(Sim actor)
            {
                // Runs Ensure first, so a newly seen impresser is reset before the new value is
                // written.
                EnsureCelebrityImpressProgressMeter(actor);
                uint points;
                // Progress is the points divided by the absolute threshold and capped at 1, or 0
                // when no points can be read. Example: a threshold of 200 with 50 points gives
                // 0.25, and 300 points gives 1.5, which is capped to 1.
                mImpressProgress = CelebrityManager.TryGetImpressCelebrityPoints(actor, mActor, false, out points) ? Math.Min(1f, (float)points / CelebrityManager.kAbsoluteCelebrityImpressThreshold) : 0f;
                // The meter on the posture's sim shows the capped value.
                ProgressMeter.UpdateProgressMeterBase(mActor, mImpressProgress, ProgressMeter.GlowType.Strong);
            }

            public float CelebrityImpressProgress
            {
                get { return mImpressProgress; }
            }
        }

        /// <summary>
        /// Only the first call installs the posture; while the sim is already socializing, later
        /// calls change nothing, including the target. The assignment goes through the Posture
        /// setter, which stacks the new posture on the current one and raises PostureChanged.
        /// </summary>
        public void EnterSocializingPosture(Sim target)
        {
            if (!(Posture is SocializingPosture))
            {
                Posture = new SocializingPosture(this, target);
            }
        }

        /// <summary>
        /// Each field is a Slot made from a fixed 32-bit constant. The fields are static readonly,
        /// so they are assigned once when the class is first used and never change at run time.
        /// </summary>
        public static class FXJoints
        {
            public static readonly Slot Pelvis = (Slot)0x6E2588E4u;
            public static readonly Slot Head = (Slot)0x68824CB7u;
            public static readonly Slot Spine2 = (Slot)0x1C5CA5EAu;
            public static readonly Slot Spine0 = (Slot)0xB4CEEF00u;
            public static readonly Slot HatGrip = (Slot)0xB74CB9D6u;
            public static readonly Slot RightHand = (Slot)0x45AD62E4u;
            public static readonly Slot Spine1 = (Slot)0x61F6F6CBu;
            public static readonly Slot LeftForearm = (Slot)0xA5FC6A94u;
            public static readonly Slot RightForearm = (Slot)0x4D54E5A3u;
            public static readonly Slot LeftUpperArm = (Slot)0x77017BCEu;
            public static readonly Slot RightUpperArm = (Slot)0xDD85E62Fu;
            public static readonly Slot LeftCalf = (Slot)0xF0CBA676u;
            public static readonly Slot Mouth = (Slot)0xDC61DA28u;
            public static readonly Slot RightCalf = (Slot)0xDB178F03u;
            public static readonly Slot RightThigh = (Slot)0x8CA58FB7u;
            public static readonly Slot LeftThigh = (Slot)0xB3291DD8u;
            public static readonly Slot Neck = (Slot)0xD1680662u;
            public static readonly Slot RightToe = (Slot)0xA49621B3u;
            public static readonly Slot RightThighFront = (Slot)0x34657D7Au;
            public static readonly Slot LeftHand = (Slot)0xC57A068Du;
            public static readonly Slot RightBellyBack = (Slot)0x9559FD08u;
            public static readonly Slot RightBelly = (Slot)0xECE11563u;
            public static readonly Slot NoseTip = (Slot)0x46AEEDF7u;
            public static readonly Slot RightArmpit = (Slot)0x394ACBA6u;
            public static readonly Slot LeftCalfFront = (Slot)0x5A8C8655u;
            public static readonly Slot LeftEye = (Slot)0x425E4B89u;
            public static readonly Slot LeftArmpit = (Slot)0x8C5FEF07u;
            public static readonly Slot RightBack = (Slot)0x3E9B73E6u;
            public static readonly Slot RightBackLower = (Slot)0x7A4AA793u;
            public static readonly Slot RightCalfFront = (Slot)0xBFDF690Eu;
            public static readonly Slot RightBellyFront = (Slot)0x1FB6036Eu;
            public static readonly Slot LeftBreast = (Slot)0x7CEACA65u;
            public static readonly Slot LeftBellyFront = (Slot)0x4BBAE73Bu;
            public static readonly Slot LeftBackLower = (Slot)0x70F38CFCu;
            public static readonly Slot RightTorsoSideBack = (Slot)0xEBA827F4u;
            public static readonly Slot LeftThighFront = (Slot)0xAA803033u;
            public static readonly Slot Rump = (Slot)0xAF2D2305u;
            public static readonly Slot RightToe2 = (Slot)0x54A28103u;
            public static readonly Slot LeftBelly = (Slot)0x3B2F76F0u;
            public static readonly Slot LeftBack = (Slot)0x2C4054E7u;
            public static readonly Slot LeftBellyBack = (Slot)0xB3FAB077u;
            public static readonly Slot LeftShoulderBack = (Slot)0x3B70DB5Bu;
            public static readonly Slot LeftToe2 = (Slot)0xC3DEFCCAu;
            public static readonly Slot RightTorsoFront = (Slot)0xBC336E33u;
            public static readonly Slot Spine3 = (Slot)0x4846AFB5u;
            public static readonly Slot RightEye = (Slot)0xC17357AEu;
            public static readonly Slot RightMid2 = (Slot)0x696567D1u;
            public static readonly Slot LeftMid2 = (Slot)0x0F9EA0CCu;
            public static readonly Slot LeftTorsoSideBack = (Slot)0x0DD9FFCFu;
            public static readonly Slot RightBreast = (Slot)0x6E27FDB8u;
            public static readonly Slot JawMid = (Slot)0x1D91364Du;
        }

        /// <summary>
        /// Several names here (RightHand, LeftHand, Mouth, Spine0) also exist in FXJoints with
        /// different constants, so the two classes are not interchangeable: a slot from one cannot
        /// stand in for the same name in the other.
        /// </summary>
        public static class ContainmentSlots
        {
            public static readonly Slot RightHand = (Slot)0x7F11A04Eu;
            public static readonly Slot RightCarry = (Slot)0xE118CBA4u;
            public static readonly Slot Glasses = (Slot)0x5282E73Fu;
            public static readonly Slot Mouth = (Slot)0xC776969Au;
            public static readonly Slot PlumbBobSlot = (Slot)0xA233F806u;
            public static readonly Slot LeftHand = (Slot)0xDC79AF37u;
            public static readonly Slot Spine0 = (Slot)0x817376E4u;
            public static readonly Slot HorseSaddle = (Slot)0x0AAFDA25u;
            public static readonly Slot LeftEarring = (Slot)0x20746960u;
            public static readonly Slot RightEarring = (Slot)0x440D121Bu;
        }

        /// <summary>
        /// Numbered from 0 in the order written (Walk 0, Run 1, AutoSelect 2). The list is not
        /// grouped by species or vehicle, and an insertion in the middle renumbers every style
        /// after it.
        /// </summary>
        public enum WalkStyle
        {
            Walk,
            Run,
            AutoSelect,
            Sneak,
            PetWalk,
            PetRun,
            PetTrot,
            LifeguardRun,
            SwimInPool,
            FastJog,
            FastRun,
            CautiousWalkPond,
            GhostWalk,
            CautiousWalkPondPostStumble,
            Wade,
            IceSkateSlow,
            IceSkate,
            OnFire,
            IceSkateSlowPostStumble,
            PetGallopFaster,
            RideHoverboard_Wobbly,
            IceSkateSlowPostStumble2,
            RideHoverboard,
            FastWalk,
            PetGallopFastest,
            StrollerWalk,
            ForceRun,
            Jog,
            IceSkateBackward,
            MascotWalk,
            RollerSkateSlowPostStumble2,
            ElderCaneWalk,
            RollerSkateSlowPostStumble,
            Pregnant,
            RollerSkate,
            WalkOfShameWalk,
            RollerSkateSlow,
            RollerSkateBackward,
            SpeedboatWaterskiFast,
            ForceWalk,
            SpeedboatWaterskiTerrible,
            Speedboat,
            WonderlandSimWalk,
            SpeedboatFast,
            BoatWindSurfBoard,
            RowboatSingleDriver,
            Jetski,
            RideHorseTrot,
            BackpackWalk,
            StrideOfPrideWalk,
            RideHorseWalk,
            SouthernGentleman,
            JetskiFast,
            CatStalk,
            MermaidDive,
            RideHorseRun,
            ScubaDive,
            SpeedboatWaterskiFall,
            BackpackRun,
            SpeedboatWaterskiTerribleB,
            Sailboat,
            SpeedboatWaterskiExpertB,
            SpeedboatWaterskiExpert,
            Astronaut,
            BoatWindSurfBoardTrick2,
            RowboatDriverLeft,
            AdultSimWalksDog,
            Crawl,
            HouseboatObjectRun,
            MummyWalk,
            HouseboatObjectWalk,
            MermaidSwim,
            ImaginaryFriendsWalk,
            Prince,
            StreakerRun,
            UnicornGallopFaster,
            WalkFall,
            FairyRun,
            TombMummyWalk,
            BoatWindSurfBoardTrick3,
            Dinosaur,
            BoatWindSurfBoardFail,
            FireFighterWalk,
            ImaginaryFriendsRun,
            RowboatDriverRight,
            WonderlandSimRun,
            BoatWindSurfBoardTrick1,
            BoatWindSurfBoardTrick4,
            SpeedboatWaterski,
            Snorkel,
            UnicornGallopFastest,
            DeathWalk,
            UnicornRun,
            Princess,
            ZombieFastWalk,
            RideHorseGallopFastestUnstable,
            RideHorseGallopFasterUnstable,
            GenieRun,
            PetStumbleWalk,
            PlayChasedRun,
            WalkTrip,
            RideHorseRunUnstable,
            ZombieWalk,
            MeanChasedRun,
            ElderCaneRun,
            ElderWalk,
            RobotHoverRun,
            RideHorseGallopFaster,
            DogBallWalk,
            BirdFlyAround,
            LifeguardSwim,
            RunWade,
            PetRunFast,
            FrankenSimRun,
            RideHorseGallopFastest,
            PetGallop,
            RobotHoverWalk,
            RideHorseWalkUnstable,
            StartleWalk,
            RescuedSwim,
            WerewolfRun,
            RideHorseTrotUnstable,
            PetStumbleRun,
            Stomp,
            RobotBipedRun,
            PlayChaseRun,
            FrankenSimWalk,
            WerewolfWalk,
            StartleRun,
            VampireRun,
            RobotBipedWalk,
            StartleTrot
        }
    }
}

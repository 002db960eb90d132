/*
 * Runs the ghost hunter active career: positive XP is scaled by the owner's Logic skill, and each
 * job builds the hauntings its tasks need on its lot. GhostHunterJob.SetupTasks adds fog, tinted
 * lights, a motive and a repeating consistency alarm, and SetupTask creates per-task objects:
 * hidden ghost jigs, angry ghosts, possessed objects, spirits or a rabbit hole investigation. The
 * nested interactions act on that job state and report back through Occupation.SimCompletedTask
 * into OnTaskComplete, which turns each found ghost into an eviction task and releases what a task
 * used. ScanForGhosts.NumberOfInstances is shared by all jobs and decides when the terrain scan is
 * removed. ShutDown reverses the setup and flags the job, so a late Exorcise cleanup stops
 * repossessing.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Scuba;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.Hud;
using ActiveTopic = Sims3.Gameplay.Socializing.ActiveTopic;
using CommodityKind = Sims3.Gameplay.Autonomy.CommodityKind;
using ObjectGuid = Sims3.SimIFace.ObjectGuid;
using ReactionTypes = Sims3.Gameplay.ActorSystems.ReactionTypes;
using Relationship = Sims3.Gameplay.Socializing.Relationship;
using SacsEventHandler = Sims3.SimIFace.SacsEventHandler;
using SimDescription = Sims3.Gameplay.CAS.SimDescription;
using SocialInteractionA = Sims3.Gameplay.Socializing.SocialInteractionA;
using StateMachineClient = Sims3.SimIFace.StateMachineClient;
using Terrain = Sims3.Gameplay.Core.Terrain;
using TraitNames = Sims3.Gameplay.ActorSystems.TraitNames;
using WorldName = Sims3.SimIFace.WorldName;

namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
    public class GhostHunter : ActiveCareer
    {
        #region Tuning
        /// <summary>
        /// Pool that CreateAngryGhost draws from without replacement. Traits are picked at random
        /// and removed until the ghost's trait slots are full or the pool is empty, so an
        /// incompatible entry is just skipped.
        /// </summary>
        [Tunable, TunableComment("Range:  Trait Names  Description:  The available traits for angry ghosts")]
        static TraitNames[] kAngryGhostTraits = new TraitNames[] {
                 TraitNames.Kleptomaniac,
                 TraitNames.Evil,
                 TraitNames.MeanSpirited,
                 TraitNames.Inappropriate,
                 TraitNames.Insane,
                 TraitNames.Clumsy,
                 TraitNames.Childish,
                 TraitNames.DislikesChildren,
                 TraitNames.HotHeaded,
                 TraitNames.Neurotic,
                 TraitNames.PartyAnimal,
                 TraitNames.HatesOutdoors,
                 TraitNames.Grumpy,
                 TraitNames.Diva };
        /// <summary>
        /// Applied through UpdateLiking between a new angry ghost and each member of the lot's
        /// household. If the lot has no household, no such relationships are made.
        /// </summary>
        [Tunable, TunableComment("Range:  -100 - 100  Description:  The relationship level between angry ghosts and lot owners")]
        static float kAngryGhostRelationshipLevelWithHousehold = -85;
        /// <summary>
        /// Liking applied between a new angry ghost and the job's owner. A failed banish then adds
        /// kRelationshipChangeOnFailure on top of it.
        /// </summary>
        [Tunable, TunableComment("Range:  -100 - 100  Description:  The initial relationship level between angry ghosts and the ghost hunter")]
        static float kAngryGhostRelationshipLevelWithGhostHunter = -50;
        /// <summary>
        /// Both sides of the banish fight use this as their wait, in Sim minutes, for the other Sim
        /// to reach the routed sync level. If it runs out, both interactions finish their link and
        /// return false.
        /// </summary>
        [Tunable, TunableComment("Range:  0+  Description:  The timeout length, in Sim minutes, for the Banish interaction")]
        static float kAngryGhostBanishWithGunTimeout = 10;
        /// <summary>
        /// Probability in 0..1 passed to RandomChance01. At 0.8, about four in five angry ghosts
        /// get an ancient Everyday outfit, provided the uniform can be applied.
        /// </summary>
        [Tunable, TunableComment("Range:  0+  Description:  The chance that an angry ghost will be wearing an ancient outfit")]
        static float kAngryGhostAncientOutfitChance = 0.8f;

        /// <summary>
        /// Multiplied by the lot area in tiles, and also by the lot's maximum display level when
        /// inside placement is allowed. Example: a 40 by 40 lot gives 1600 * 0.008 = 12.8; with a
        /// maximum display level of 2 that is 25.6, truncated to 25 emitters.
        /// </summary>
        [Tunable, TunableComment("Range:  0+  Description:  The number of fog emitters per tile during investigations")]
        static float kFogEmittersPerTile = 0.008f;

        [Tunable, TunableComment("The career level where the Ghost Hunter will acquire the Spook O Meter.")]
        public static int kSpookOMeterLevelAcquired = 5;
        /// <summary>
        /// BanishWithGhostGun and Exorcise compare the hunter's career level against this to choose
        /// the super gun prop and set the matching animation parameter.
        /// </summary>
        [Tunable, TunableComment("The career level where the Ghost Hunter acquires the Super Ghost Gun.")]
        public static int kSuperGhostGunLevelAcquired = 8;
        [Tunable, TunableComment("Range:  0.0 - 1.0  Description:  A level 10 Ghost Hunter will finish an interaction using the ghost gun in this percentage of the time compared to a level 1.")]
        public static float kGhostGunInteractionLengthMaxLevel = 0.25f;
        /// <summary>
        /// Added once per floor of difference in GetClosestDistanceToHiddenGhost. A jig 4 m away
        /// and one floor below reads as 4 + 1 * 8 = 12 m, which lands in the third hot/cold hint
        /// band of ScanForGhosts.
        /// </summary>
        [Tunable, TunableComment("Range:  0+  Description:  A per-level linear modifier for distance between scanner and hidden ghost")]
        static float kDistanceModifierPerLevel = 8.0f;
        /// <summary>
        /// Radius in meters within which a fleeing spirit may jump to another possessable object on
        /// the same floor after a failed exorcism.
        /// </summary>
        [Tunable, TunableComment("Range:  0+  Description:  The maximum distance a spirit can fly to possess another object")]
        static float kPossessedObjectRange = 8.0f;
        /// <summary>
        /// Minimum size of a candidate object's room, in tile quadrants, before the object can be
        /// possessed.
        /// </summary>
        [Tunable, TunableComment("Range:  0+  Description:  The required room size for possessed objects to be in")]
        static int kPossessedObjectRoomSize = 36;
        /// <summary>
        /// Together with kXpLogicModifierMax, this maps Logic level 0..max linearly to an XP
        /// multiplier. With a maximum Logic level of 10, level 5 gives 1 + (2 - 1) * 5 / 10 = 1.5.
        /// </summary>
        [Tunable, TunableComment("Range:  0+  Description:  The XP modifier at Logic level 0")]
        static float kXpLogicModifierMin = 1;
        [Tunable, TunableComment("Range:  0+  Description:  The XP modifier at the Max Logic level")]
        static float kXpLogicModifierMax = 2.0f;
        /// <summary>
        /// The three spirit lighting arrays are parallel: one random index picks the same slot in
        /// red, green and blue, so they need equal lengths. Slot 1 is (0, 255, 25), which becomes
        /// (0, 1, about 0.098) after dividing by 255.
        /// </summary>
        [Tunable, TunableComment("Range: 0 - 255.  The red value of the spirit lighting.  We will randomly pick one of these values and match it up with the corresponding elements in the other color arrays.")]
        static int[] kSpiritLightingRed = { 200, 0, 0 };
        [Tunable, TunableComment("Range: 0 - 255.  The green value of the spirit lighting.  We will randomly pick one of these values and match it up with the corresponding elements in the other color arrays.")]
        static int[] kSpiritLightingGreen = { 0, 255, 0 };
        [Tunable, TunableComment("Range: 0 - 255.  The blue value of the spirit lighting.  We will randomly pick one of these values and match it up with the corresponding elements in the other color arrays.")]
        static int[] kSpiritLightingBlue = { 0, 25, 75 };

        /// <summary>
        /// Used both for the job's broadcaster on each possessed object and for the one AngryHaunt
        /// puts on the object it haunts.
        /// </summary>
        [Tunable, TunableComment("Description:  The reaction parameters for broadcasters on Possessed Objects")]
        static ReactionBroadcasterParams kReactionParametersPossessedObject = new ReactionBroadcasterParams();
        [Tunable, TunableComment("Description:  The reaction parameters for broadcasters on Spirits")]
        static ReactionBroadcasterParams kReactionParametersSpirits = new ReactionBroadcasterParams();
        /// <summary>
        /// Used by the single lot-wide broadcaster that CreateHiddenGhost creates for a
        /// ghostly-presence job.
        /// </summary>
        [Tunable, TunableComment("Description:  The reaction parameter on the Lot for the ghostly presence")]
        static ReactionBroadcasterParams kReactionParametersGhostlyPresence = new ReactionBroadcasterParams();
        /// <summary>
        /// Used by CreateFightBroadcaster, whose callback OnReactToFight makes onlookers watch the
        /// fight and cheer or boo the hunter.
        /// </summary>
        [Tunable, TunableComment("Description:  The reaction parameters for Banish, Capture Spirit, and Exorcise")]
        static ReactionBroadcasterParams kReactionParametersFight = new ReactionBroadcasterParams();

        /// <summary>
        /// Career level thresholds for GetSkillLevelParameterForJazzGraph: below 5 is Poor, 5 to 7
        /// is Normal, and 8 and up is Expert.
        /// </summary>
        [Tunable, TunableComment("Range:  0+  Description:  The normal skill level for Jazz graphs")]
        static int kAnimationSkillLevelNormal = 5;
        [Tunable, TunableComment("Range:  0+  Description:  The expert skill level for Jazz graphs")]
        static int kAnimationSkillLevelExpert = 8;

        /// <summary>
        /// Onlookers pick from this list while a fight's outcome is still open. Once
        /// HasOutcomeBeenDetermined is true, the winner or loser list replaces it.
        /// </summary>
        [Tunable, TunableComment("Range:  ReactionTypes[]  Description:  Reactions to play when fights have not yet been determined")]
        static ReactionTypes[] kReactToFightReactionsWatch = { ReactionTypes.Cheer, ReactionTypes.Watch };
        /// <summary>
        /// Used when the onlooker counts the hunter as the winner; the loser list below is used
        /// otherwise.
        /// </summary>
        [Tunable, TunableComment("Range:  ReactionTypes[]  Description:  Reactions to play when the ghost hunter is the winner")]
        static ReactionTypes[] kReactoToFightReactionsGhostHunterWinner = { ReactionTypes.Cheer, ReactionTypes.PointLaugh, ReactionTypes.Excited };
        [Tunable, TunableComment("Range:  ReactionTypes[]  Description:  Reactions to play when the ghost hunter is the loser")]
        static ReactionTypes[] kReactToFightReactionsGhostHunterLoser = { ReactionTypes.Boo, ReactionTypes.PumpFist, ReactionTypes.Scared };
        /// <summary>
        /// An onlooker with any of these traits roots for the ghost: OnReactToFight inverts who it
        /// considers the winner before it chooses a reaction.
        /// </summary>
        [Tunable, TunableComment("Range:  TraitNames[]  Description:  Traits that will flip the win/lose reactions")]
        static TraitNames[] kReactoToFightEvilTraits = { TraitNames.Evil, TraitNames.MeanSpirited };
        #endregion Tuning

        //---------------------------------------------
        private const string kLocalizationKey = "Gameplay/ActiveCareer/ActiveCareers/GhostHunter";
        /// <summary>
        /// Prefixes the name with kLocalizationKey and a colon, so every string this class shows
        /// lives under one key namespace.
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(kLocalizationKey + ":" + name, parameters);
        }
        //---------------------------------------------

        //---------------------------------------------
        public GhostHunter()
        {

        }
        public GhostHunter(OccupationNames guid)
            : base(guid)
        {

        }
        //---------------------------------------------

        //---------------------------------------------
        public override void AddUnforgettableActiveTopics()
        {
            ActiveTopic.AddToSim(this.OwnerSim, "Ghost Hunter Career");
        }
        /// <summary>
        /// Scales only positive XP that did not come from a skill gain, and only when the owner has
        /// the Logic skill. Negative XP and skill-gain XP pass through unchanged. The multiplier
        /// runs linearly from kXpLogicModifierMin at Logic 0 to kXpLogicModifierMax at the Logic
        /// skill's maximum level.
        /// </summary>
        protected override void ApplyCareerSpecificModifiersToXp(ref float xp, bool fromSkillGain)
        {
            if (xp > 0 && !fromSkillGain && this.OwnerSim.SkillManager.HasElement(SkillNames.Logic))
            {
                xp = xp * MathHelpers.LinearInterpolate(0, SkillManager.GetStaticSkill(SkillNames.Logic).MaxSkillLevel,
                            kXpLogicModifierMin, kXpLogicModifierMax, this.OwnerSim.SkillManager.GetSkillLevel(SkillNames.Logic));
            }
        }
        /// <summary>
        /// Every job of this career is a GhostHunterJob, which is what the interactions below cast
        /// CurrentJob to.
        /// </summary>
        protected override Job CreateJob(JobCreationSpec spec)
        {
            return new GhostHunterJob(spec);
        }
        /// <summary>
        /// Maps the actor's career level to the animation skill parameter, and gives Poor to Sims
        /// outside this career. Example: level 6 is below 8 but at least 5, so it maps to Normal.
        /// </summary>
        public static SkillLevel GetSkillLevelParameterForJazzGraph(Sim actor)
        {
            GhostHunter occupation = actor.OccupationAsActiveCareer as GhostHunter;
            if (occupation != null)
            {
                if (occupation.Level >= kAnimationSkillLevelExpert)
                {
                    return SkillLevel.Expert;
                }
                else if (occupation.Level >= kAnimationSkillLevelNormal)
                {
                    return SkillLevel.Normal;
                }
            }
            return SkillLevel.Poor;
        }
        public override bool IsActiveCareerAvailable()
        {
            return true;
        }
        /// <summary>
        /// True only for a Sim in this career, and then only when the lot has no ghost hunter job
        /// at all or the actor's own job is on that lot. A hunter therefore can't act on another
        /// hunter's job lot.
        /// </summary>
        public static bool IsInteractionAvailable(Sim actor, Lot lot)
        {
            return actor.Occupation is GhostHunter && (!Occupation.DoesLotHaveAnyJobsForOccupation(lot, OccupationNames.GhostHunter) || actor.Occupation.HasJobAtLot(lot));
        }
        //---------------------------------------------

        //---------------------------------------------
        public class GhostHunterJob : Job, IAlarmOwner
        {
            /// <summary>
            /// Record for one possessed object. It holds the shake state machine, the attached
            /// effect, a copy of the object's interactions taken before they were replaced with
            /// Exorcise, and the spirit inside. Dispose undoes all of it.
            /// </summary>
            [Persistable]
            private class PossessedObjectInfo
            {
                // Needed for Persistable.
                private PossessedObjectInfo() { }

                /// <summary>
                /// Copying the list keeps the saved set independent of later changes to the
                /// object's own interaction list.
                /// </summary>
                public PossessedObjectInfo(IGameObject owner, StateMachineClient smc, VisualEffect visualEffect, List<InteractionObjectPair> interactions, ISpirit spirit)
                {
                    mOwner = owner;
                    mStateMachineClient = smc;
                    mVisualEffect = visualEffect;
                    mInteractions = new List<InteractionObjectPair>(interactions);
                    mSpirit = spirit;
                }

                /// <summary>
                /// Requests Exit Shake before releasing the state machine, stops the effect and
                /// gives the owner back its saved interactions. It destroys the spirit unless
                /// GetSpiritAndReleaseReference already handed it out. UnpossessObject removes
                /// Exorcise before calling this.
                /// </summary>
                public void Dispose()
                {
                    if (mStateMachineClient != null)
                    {
                        mStateMachineClient.RequestState(false, "object", "Exit Shake");
                        mStateMachineClient.Dispose();
                        mStateMachineClient = null;
                    }
                    if (mVisualEffect != null)
                    {
                        mVisualEffect.Stop();
                        mVisualEffect.Dispose();
                        mVisualEffect = null;
                    }
                    ((GameObject)mOwner).AddInteractionList(mInteractions);

                    if (mSpirit != null)
                    {
                        mSpirit.Destroy();
                        mSpirit = null;
                    }
                }

                /// <summary>
                /// Hands the spirit to the caller and forgets it, so a later Dispose leaves it
                /// alive. Exorcise uses this to move the spirit into a jar or onto another object.
                /// </summary>
                public void GetSpiritAndReleaseReference(out ISpirit spirit)
                {
                    spirit = mSpirit;
                    mSpirit = null;
                }

                private IGameObject mOwner;
                private StateMachineClient mStateMachineClient;
                private VisualEffect mVisualEffect;
                private List<InteractionObjectPair> mInteractions;
                private ISpirit mSpirit;
            }

            /// <summary>
            /// Weighted-choice entry for one room. Its weight is the room's size in tile quadrants,
            /// so larger rooms are picked more often.
            /// </summary>
            private struct RoomSizeInfo : IWeightable
            {
                #region IWeightable Members

                float IWeightable.Weight
                {
                    get { return mSize; }
                }

                #endregion

                /// <summary>
                /// Reads the room size from the world once, at construction. The weight does not
                /// follow later changes to the room.
                /// </summary>
                public RoomSizeInfo(Lot lot, int roomId)
                {
                    EnvironmentRoomInfo info = World.GetInformationAboutRoom(lot.LotId, roomId);
                    mRoomId = roomId;
                    mSize = info.roomData.sizeInTileQuadrants;
                }

                public int RoomId
                {
                    get { return mRoomId; }
                }

                private int mRoomId;
                private uint mSize;
            }

            /// <summary>
            /// Sentinel room id that the room pickers return when nothing can be chosen.
            /// CreateGhostJig compares against it to fail early.
            /// </summary>
            private const int kInvalidRoomId = 36863;

            /// <summary>
            /// Angry ghost Sims spawned by this job. VerifyConsistency sends strays back to the
            /// lot, OnLoadFixup re-adds their interactions, EvictGhost completion removes one, and
            /// ShutDown destroys the rest.
            /// </summary>
            private List<Sim> mSims;

            /// <summary>
            /// Filled on first use with every possessable object on the lot. PossessObject removes
            /// an object, UnpossessObject adds it back, and CreatePossessedObject drops candidates
            /// that fail the location check.
            /// </summary>
            private List<IGameObject> mPossessableObjects;
            /// <summary>
            /// Maps each possessed object to its record. It is used to restore objects on unpossess
            /// and at shutdown, and to hand the spirit to Exorcise.
            /// </summary>
            private PairedListDictionary<IGameObject, PossessedObjectInfo> mPossessedObjectInfos;
            /// <summary>
            /// Lot-wide broadcaster for the ghostly presence. It is made with the first hidden
            /// ghost and disposed when the last FindGhost task completes, or at shutdown.
            /// </summary>
            private ReactionBroadcaster mReactionBroadcaster;
            /// <summary>
            /// Per-object broadcasters for spirits and possessed objects. RemoveBroadcaster drops
            /// every entry for one object.
            /// </summary>
            private List<ReactionBroadcaster> mReactionBroadcasters;
            /// <summary>
            /// Hidden ghost jigs grouped by the room they stand in, so one scan of a room can
            /// reveal all of them at once.
            /// </summary>
            private PairedListDictionary<int, List<IGameObject>> mJigs;

            /// <summary>
            /// Cloud effect over the rabbit hole during an investigation. mInteractions holds the
            /// rabbit hole's original interactions until CleanupRabbitHoleInvestigation restores
            /// them.
            /// </summary>
            private VisualEffect mVisualEffect;
            private List<InteractionObjectPair> mInteractions;

            /// <summary>
            /// mTotalTime is the investigation length in Sim minutes. mProgress is the completed
            /// fraction, which UpdateProgress moves from 0 toward 1.
            /// </summary>
            private float mTotalTime;
            private float mProgress;

            /// <summary>
            /// Set near the end of ShutDown, before created objects are nuked. Exorcise.Cleanup
            /// reads it so it does not repossess objects of a finished job.
            /// </summary>
            private bool mIsShutDown = false;
            public bool IsShutDown
            {
                get { return mIsShutDown; }
            }

            /// <summary>
            /// A random entry becomes the angry ghost's death style. Three of them also add a
            /// matching hidden trait in CreateAngryGhost.
            /// </summary>
            private static readonly SimDescription.DeathType[] sValidDeathTypes = new SimDescription.DeathType[] {
                SimDescription.DeathType.Burn,
                SimDescription.DeathType.Drown,
                SimDescription.DeathType.Electrocution,
                SimDescription.DeathType.OldAge,
                SimDescription.DeathType.Starve
            };

            /// <summary>
            /// Pool for the ghost's generated home world, which also supplies its random given and
            /// family names.
            /// </summary>
            private static readonly WorldName[] sValidHomeWorlds = new WorldName[] {
                WorldName.HmRwvill,
                WorldName.IntroworldA,
                WorldName.UniversityokA,
                WorldName.BarnacleissleA,
                WorldName.GlassbottomA
            };

            /// <summary>
            /// Outfit name suffixes. The full key puts the ghost's age and gender prefixes in
            /// front, e.g. the two prefixes followed by BodyMedieval2.
            /// </summary>
            private static readonly string[] sAncientCasOutfits = new string[]{
                "BodyCroMagnon1",
                "BodyCroMagnon2",
                "BodyCroMagnon3",
                "BodyDarkAges1",
                "BodyDarkAges2",
                "BodyDarkAges3",
                "BodyMedieval1",
                "BodyMedieval2",
                "BodyMedieval3" };

            private GhostHunterJob() { }

            public GhostHunterJob(JobCreationSpec spec)
                : base(spec)
            {
            }

            /// <summary>
            /// Convenience overload used at task setup: it spawns the ghost at a fresh jig location
            /// and discards the description.
            /// </summary>
            private bool CreateAngryGhost()
            {
                SimDescription dummy;
                return CreateAngryGhost(Vector3.Invalid, out dummy);
            }

            /// <summary>
            /// Spawns one angry ghost on the job's lot and tracks it. When position is
            /// Vector3.Invalid, a temporary invisible jig supplies a spot in a room and is
            /// destroyed right after. Returns false if no jig can be placed or the urnstone cannot
            /// spawn the ghost. On success the ghost is in mSims and its urnstone is among the
            /// managed objects.
            /// </summary>
            private bool CreateAngryGhost(Vector3 position, out SimDescription ghost)
            {
                ghost = null;

                if (position == Vector3.Invalid)
                {
                    IGameObject ghostJig = CreateGhostJig();
                    if (ghostJig == null)
                    {
                        return false;
                    }
                    position = ghostJig.Position;

                    ghostJig.Destroy();
                }

                // Create Angry Ghost
                WorldName homeWorld = RandomUtil.GetRandomObjectFromList<WorldName>(sValidHomeWorlds);
                // The urnstone is created out of the world. GhostSpawn later gives it the dead
                // description and places the ghost at position.
                IUrnstone ghostUrnstone = GlobalFunctions.CreateObjectOutOfWorld("UrnstoneHuman") as IUrnstone;
                // Age is a coin flip between adult and elder, and gender is a coin flip between
                // male and female.
                ghost = Genetics.MakeSim((RandomUtil.CoinFlip() ? CASAgeGenderFlags.Adult : CASAgeGenderFlags.Elder),
                    (RandomUtil.CoinFlip() ? CASAgeGenderFlags.Male : CASAgeGenderFlags.Female), homeWorld, 0xFFFFFFFF);
                ghost.FirstName = SimUtils.GetRandomGivenName(ghost.IsMale, homeWorld);
                ghost.LastName = SimUtils.GetRandomFamilyName(homeWorld);

                // Works on a copy, so removing drawn traits never alters the tunable array.
                List<TraitNames> availableTraits = new List<TraitNames>(kAngryGhostTraits);
                while (!ghost.TraitManager.TraitsMaxed() && availableTraits.Count > 0)
                {
                    // Give a number of random traits.  If they are incompatible, keep going.
                    TraitNames trait = RandomUtil.GetRandomObjectFromList<TraitNames>(availableTraits);
                    // The drawn trait is removed even when it can't be added, so the loop ends
                    // after at most one pass over the pool.
                    availableTraits.Remove(trait);

                    if (ghost.TraitManager.CanAddTrait((ulong)trait))
                    {
                        ghost.TraitManager.AddElement(trait);
                    }
                }

                // Randomly give the Sim a death style and matching hidden trait.
                ghost.SetDeathStyle(RandomUtil.GetRandomObjectFromList<SimDescription.DeathType>(sValidDeathTypes), false);
                // Burn, Drown and Electrocution add a hidden trait. OldAge and Starve match no
                // case and add none.
                switch (ghost.DeathStyle)
                {
                    case SimDescription.DeathType.Burn:
                        ghost.TraitManager.AddHiddenElement(TraitNames.Pyromaniac);
                        break;
                    case SimDescription.DeathType.Drown:
                        ghost.TraitManager.AddHiddenElement(TraitNames.Hydrophobic);
                        break;
                    case SimDescription.DeathType.Electrocution:
                        ghost.TraitManager.AddHiddenElement(TraitNames.AntiTV);
                        break;
                }

                ghostUrnstone.SetDeadSimDescription(ghost);
                // On spawn failure the urnstone is destroyed and nothing is tracked, so the caller
                // sees false and no ghost is left in mSims.
                if (!ghostUrnstone.GhostSpawn(false, position, Lot, true))
                {
                    ghostUrnstone.Destroy();
                    return false;
                }
                // Meta autonomy is turned off, then the BeAngryGhost motive, the banish target
                // interaction and the solo haunt are added. OnLoadFixup re-adds the two
                // interactions after a load.
                ghost.CreatedSim.Autonomy.AllowedToRunMetaAutonomy = false;

                ghost.CreatedSim.Autonomy.Motives.CreateMotive(CommodityKind.BeAngryGhost);
                ghost.CreatedSim.AddInteraction(BanishWithGhostGun.Singleton);
                ghost.CreatedSim.AddSoloInteraction(AngryHaunt.Singleton);
                ActiveTopic.AddToSim(ghost.CreatedSim, "Angry Ghost");

                // Relationships are created where missing. The ghost starts out disliking the
                // hunter and, more strongly by default tuning, every member of the lot's
                // household.
                Relationship newRelationship = ghost.GetRelationship(Occupation.OwnerDescription, true);
                newRelationship.LTR.UpdateLiking(kAngryGhostRelationshipLevelWithGhostHunter);
                if (Lot.Household != null)
                {
                    foreach (SimDescription sim in Lot.Household.AllSimDescriptions)
                    {
                        newRelationship = ghost.GetRelationship(sim, true);
                        newRelationship.LTR.UpdateLiking(kAngryGhostRelationshipLevelWithHousehold);
                    }
                }

                // Give is a random Ancient CAS background.
                if (RandomUtil.RandomChance01(kAngryGhostAncientOutfitChance))
                {
                    // The key is age prefix + gender prefix + a random suffix from
                    // sAncientCasOutfits.
                    string casOutfitKey = string.Format("{0}{1}{2}", OutfitUtils.GetAgePrefix(ghost.Age), OutfitUtils.GetGenderPrefix(ghost.Gender), RandomUtil.GetRandomStringFromList(sAncientCasOutfits));
                    SimOutfit outfit = new SimOutfit(ResourceKey.CreateOutfitKeyFromProductVersion(casOutfitKey, ProductVersion.EP2));

                    SimOutfit outfitToApply;
                    // The new outfit is added and worn only when the uniform can be merged into
                    // the ghost's first Everyday outfit. Otherwise the generated outfit stays.
                    if (OutfitUtils.TryApplyUniformToOutfit(ghost.GetOutfit(OutfitCategories.Everyday, 0), outfit, ghost, "GhostHunter.CreateAngryGhost", out outfitToApply))
                    {
                        ghost.AddOutfit(outfitToApply, OutfitCategories.Everyday, true);
                        ghost.CreatedSim.SwitchToOutfitWithoutSpin(OutfitCategories.Everyday);
                    }
                }

                // mSims is created on first use. Every ghost spawned by this method is added,
                // whichever caller spawned it.
                if (mSims == null)
                {
                    mSims = new List<Sim>();
                }
                mSims.Add(ghost.CreatedSim);
                AddToManagedObjectList((GameObject)ghostUrnstone);
                return true;
            }
            /// <summary>
            /// The broadcaster is centered on the hunter. OnReactToFight treats the broadcasting
            /// object as the hunter and reads its current interaction for the fight state.
            /// </summary>
            public static ReactionBroadcaster CreateFightBroadcaster(Sim ghostHunter)
            {
                return new ReactionBroadcaster(ghostHunter, kReactionParametersFight, OnReactToFight);
            }
            /// <summary>
            /// Places an invisible one-person social jig at a good spot inside a room picked by
            /// size. The search starts from a portal object in that room when one exists, and it
            /// must stay in that room. Returns null if no room qualifies or placement fails.
            /// </summary>
            private IGameObject CreateGhostJig()
            {
                int roomId = GetRandomRoomWeightedBySize();
                if (roomId == kInvalidRoomId)
                {
                    return null;
                }

                IGameObject ghostJig = GlobalFunctions.CreateObjectOutOfWorld("SocialJigOnePerson");

                // If the room has no portal object, the start point is Vector3.Invalid. StayInRoom
                // and RequiredRoomID still tie the search to the chosen room.
                World.FindGoodLocationParams fglParams = new World.FindGoodLocationParams(GetRandomPositionInRoom(roomId));
                fglParams.BooleanConstraints = FindGoodLocationBooleans.AllowOffLot
                                             | FindGoodLocationBooleans.StayInRoom;
                fglParams.RequiredRoomID = roomId;

                // When placement fails, the jig is destroyed and null is returned.
                if (!GlobalFunctions.PlaceAtGoodLocation(ghostJig, fglParams, true /*bEffects*/))
                {
                    ghostJig.Destroy();
                    return null;
                }

                // Opacity 0 keeps the jig unseen while it marks a hidden ghost's position.
                ghostJig.AddToWorld();
                ghostJig.SetOpacity(0f, 0);

                return ghostJig;
            }
            /// <summary>
            /// Adds one hidden ghost for a FindGhost task. The first call makes the lot-wide panic
            /// broadcaster; every call places a jig and files it under its room id. Several
            /// FindGhost tasks can put several jigs in one room.
            /// </summary>
            private bool CreateHiddenGhost()
            {
                if (mReactionBroadcaster == null)
                {
                    // Only OnPanicStart is passed here. The spirit and possessed-object
                    // broadcasters also pass OnPanicEnd to cancel the panic.
                    mReactionBroadcaster = new ReactionBroadcaster(Lot, kReactionParametersGhostlyPresence, OnPanicStart);
                }

                IGameObject ghostJig = CreateGhostJig();
                if (ghostJig == null)
                {
                    return false;
                }
                if (mJigs == null)
                {
                    mJigs = new PairedListDictionary<int, List<IGameObject>>();
                }
                if (!mJigs.ContainsKey(ghostJig.RoomId))
                {
                    mJigs[ghostJig.RoomId] = new List<IGameObject>();
                }
                mJigs[ghostJig.RoomId].Add(ghostJig);
                AddToManagedObjectList((GameObject)ghostJig);

                return true;
            }
            /// <summary>
            /// Sets up one ExorciseObject task by possessing a random valid object. Returns false
            /// once no candidate remains.
            /// </summary>
            private bool CreatePossessedObject()
            {
                // Get the possessable objects if we haven't already.  We store this list and remove it from the list so we don't reselect the same object when any checks fail.
                if (mPossessableObjects == null)
                {
                    // Find every object that can be possessed on the lot.
                    mPossessableObjects = Lot.GetObjects<IGameObject>(IsObjectPossessable);
                }

                // If there are no objects to possess anymore, fail.
                if (mPossessableObjects.Count == 0)
                {
                    return false;
                }

                // Find a random object in the list and verify it is in a valid location, that we can route to it, and that it has enough space around it.
                // If it doesn't, remove that from the list and try again until we can be successful.
                do
                {
                    IGameObject possessedObject = RandomUtil.GetRandomObjectFromList(mPossessableObjects);
                    // The route check uses the job owner's Sim. An object counts only if its room
                    // has at least kPossessedObjectRoomSize tile quadrants and the hunter can
                    // reach a spot 0.7 to 3 m from it.
                    if (IsObjectInValidLocation(possessedObject, this.Occupation.OwnerDescription.CreatedSim, kPossessedObjectRoomSize))
                    {
                        PossessObject(possessedObject);
                        return true;
                    }
                    mPossessableObjects.Remove(possessedObject);
                } while (mPossessableObjects.Count > 0);

                return false;
            }
            /// <summary>
            /// Creates fog emitters at random spots on the lot and returns them for the caller to
            /// track. The count is fogEmittersPerTile times the lot area, times the maximum display
            /// level when indoor placement is allowed, truncated to an int, so a product under 1
            /// creates none. A null placement stops the loop early.
            /// </summary>
            public static List<IGameObject> CreateFogEmittersOnLot(Lot lot, float fogEmittersPerTile, bool allowInside)
            {
                Vector2 dimension = BinCommon.GetLotDimensions(lot);
                LotDisplayLevelInfo displayInfo = World.LotGetDisplayLevelInfo(lot.LotId);

                // Remember dimension is 2-space and x-z. It's not 3-space, but x-y.
                float area = dimension.x * dimension.y;
                float fogEmitters = fogEmittersPerTile * area;
                if (allowInside)
                {
                    fogEmitters *= displayInfo.mMax;
                }

                int numberToCreate = (int)fogEmitters;

                RandomObjectPlacementParams pp = new RandomObjectPlacementParams(allowInside, true);
                // Clearing AllowOffLot keeps every placed emitter within the lot bounds.
                pp.FglParams.BooleanConstraints &= ~FindGoodLocationBooleans.AllowOffLot;

                List<IGameObject> objects = new List<IGameObject>();
                for (int i = 0; i < numberToCreate; ++i)
                {
                    IGameObject fog = GlobalFunctions.CreateObjectOnLot("fogEmitter", ProductVersion.BaseGame, null, lot, pp, true);

                    if (fog == null)
                    {
                        break; // We filled the House.
                    }

                    // Outside emitters are snapped to the terrain height at their x and z, so they
                    // sit on the ground.
                    if (fog.IsOutside)
                    {
                        Vector3 pos = fog.Position;

                        fog.SetPosition(new Vector3(pos.x, World.GetTerrainHeight(pos.x, pos.z), pos.z));
                    }
                    fog.OnHandToolPlacementOnTerrainBase();

                    objects.Add(fog);
                }

                return objects;
            }
            /// <summary>
            /// Indoor placement is allowed, so the emitter count is also scaled by the lot's
            /// display levels.
            /// </summary>
            private void CreateFogEmitters()
            {
                List<IGameObject> fogEmitters = CreateFogEmittersOnLot(this.Lot, kFogEmittersPerTile, true);
                foreach (IGameObject fogEmitter in fogEmitters)
                {
                    AddToManagedObjectList((GameObject)fogEmitter);
                }
            }
            /// <summary>
            /// Turns on every light on the lot, tints it with one color from the parallel tuning
            /// arrays and disables its interactions. DisableSpiritLighting re-enables them and
            /// resets color and intensity.
            /// </summary>
            private void EnableSpiritLighting()
            {
                // Example: index 0 gives (200, 0, 0) / 255, about (0.78, 0, 0).
                int i = RandomUtil.GetInt(kSpiritLightingRed.Length - 1);
                float r = kSpiritLightingRed[i] / 255f;
                float g = kSpiritLightingGreen[i] / 255f;
                float b = kSpiritLightingBlue[i] / 255f;

                foreach (LightGameObject light in Lot.GetObjects<LightGameObject>())
                {
                    light.SwitchLight(true /*forceOn*/, false);
                    World.LightSetColor(light.Proxy.ObjectId, r, g, b);
                    light.DisableInteractions();
                }
            }
            /// <summary>
            /// Resets every light on the lot to white at normal intensity. Interactions are
            /// re-enabled only on lights where they are disabled.
            /// </summary>
            private void DisableSpiritLighting()
            {
                foreach (LightGameObject light in Lot.GetObjects<LightGameObject>())
                {
                    if (light.InteractionsDisabled)
                    {
                        light.EnableInteractions();
                    }
                    LightGameObject.SetColorLight(light, LightGameObject.LightColor.White);
                    light.SetLightIntensity(LightGameObject.LightIntensity.Normal);
                }
            }
            /// <summary>
            /// Sets up a rabbit hole investigation. It shows a cloud effect at the rabbit hole,
            /// saves the original interactions and replaces them with InvestigateRabbitHole, and
            /// draws a duration from the job's RabbitHoleDurationMinMax. mProgress starts at 0 and
            /// reaches 1 once that many minutes of loop time have passed.
            /// </summary>
            private bool CreateRabbitHoleInvestigation()
            {
                mVisualEffect = VisualEffect.Create("ep2GhostCloud");
                mVisualEffect.SetPosAndOrient(this.RabbitHole.Position, this.RabbitHole.ForwardVector, this.RabbitHole.UpVector);
                mVisualEffect.Start();

                mInteractions = new List<InteractionObjectPair>(RabbitHole.Interactions);
                RabbitHole.RemoveAllInteractions();
                RabbitHole.AddInteraction(InvestigateRabbitHole.Singleton);

                // Set the task info.
                JobStaticData data = this.Specification.JobStaticData;
                int[] range = data.RabbitHoleDurationMinMax;
                // range[0] and range[1] are the minimum and maximum, and the draw is a whole
                // number of minutes.
                mTotalTime = RandomUtil.GetInt(range[0], range[1]);
                mProgress = 0;

                return true;
            }
            /// <summary>
            /// Undoes CreateRabbitHoleInvestigation: stops the cloud and swaps
            /// InvestigateRabbitHole back out for the saved interactions. Both CleanupTask and
            /// OnTaskComplete call it for the investigation task.
            /// </summary>
            private void CleanupRabbitHoleInvestigation()
            {
                if (mVisualEffect != null)
                {
                    mVisualEffect.Stop();
                    mVisualEffect.Dispose();
                    mVisualEffect = null;
                }

                RabbitHole.RemoveInteractionByType(InvestigateRabbitHole.Singleton);
                RabbitHole.AddInteractionList(mInteractions);
            }
            /// <summary>
            /// Makes one spirit on the lot for a SuctionSpirit task. The spirit gets a panic
            /// broadcaster that also ends panics, and it becomes a managed object, which
            /// OnTaskComplete later removes from mCreatedObjects.
            /// </summary>
            private bool CreateSpirit()
            {
                ISpirit spirit;
                if (!SpiritMaker.MakeSpirit(Lot, false, out spirit))
                {
                    return false;
                }

                if (mReactionBroadcasters == null)
                {
                    mReactionBroadcasters = new List<ReactionBroadcaster>();
                }
                mReactionBroadcasters.Add(new ReactionBroadcaster(spirit, kReactionParametersSpirits, OnPanicStart, OnPanicEnd));
                AddToManagedObjectList((GameObject)spirit);

                return true;
            }

            /// <summary>
            /// Returns the smallest distance from the actor to any hidden ghost jig, adding
            /// kDistanceModifierPerLevel per floor of difference so that ghosts on other floors
            /// read as farther. When mJigs holds no jigs the result is float.MaxValue, which lies
            /// past every hint band.
            /// </summary>
            public float GetClosestDistanceToHiddenGhost(Sim actor)
            {
                float closestDistance = float.MaxValue;

                foreach (List<IGameObject> jigList in mJigs.Values)
                {
                    foreach (IGameObject jig in jigList)
                    {
                        closestDistance = Math.Min(closestDistance, jig.GetDistanceToObject(actor) + Math.Abs(actor.Level - jig.Level) * kDistanceModifierPerLevel);
                    }
                }

                return closestDistance;
            }

            /// <summary>
            /// Picks at random among the possessable objects on the target's floor within
            /// kPossessedObjectRange meters. Returns null when none qualify, and Exorcise then
            /// treats the exorcism as won.
            /// </summary>
            public IGameObject GetPossessableObjectInRange(IGameObject possessedObject)
            {
                List<IGameObject> possessables = new List<IGameObject>();
                foreach (IGameObject possessable in mPossessableObjects)
                {
                    if (possessable.Level == possessedObject.Level && possessable.GetDistanceToObject(possessedObject) <= kPossessedObjectRange)
                    {
                        possessables.Add(possessable);
                    }
                }

                if (possessables.Count > 0)
                {
                    return RandomUtil.GetRandomObjectFromList<IGameObject>(possessables);
                }

                return null;
            }
            /// <summary>
            /// Adds the bounding box center to the object's position. Example: position (10, 0, 5)
            /// with box min (-0.5, 0, -0.5) and max (0.5, 1, 0.5) gives (10, 0.5, 5).
            /// </summary>
            public static Vector3 GetPositionForPossessedVisualEffect(IGameObject target)
            {
                BoundingBox bbox = ((GameObject)target).BoundingBox;
                return target.Position + (bbox.min + bbox.max) * 0.5f;
            }
            /// <summary>
            /// Not random in itself: it returns the position of the first portal connection object
            /// in the room, or Vector3.Invalid if the room has none.
            /// </summary>
            private Vector3 GetRandomPositionInRoom(int roomId)
            {
                List<IPortalConnectionObject> connections = Lot.GetObjectsInRoom<IPortalConnectionObject>(roomId);
                if (connections.Count > 0)
                {
                    return ((IGameObject)connections[0]).Position;
                }

                return Vector3.Invalid;
            }
            /// <summary>
            /// Used by ReactToInvisiblePresence. It picks any room key in mJigs at random, or
            /// returns kInvalidRoomId when mJigs was never created.
            /// </summary>
            public int GetRandomRoomWithHiddenGhost()
            {
                if (mJigs != null)
                {
                    return RandomUtil.GetRandomObjectFromList<int>(new List<int>(mJigs.Keys));
                }
                return kInvalidRoomId;
            }
            /// <summary>
            /// Candidate rooms are those the hunter may enter on this lot, leaving out room 0 and
            /// hidden rooms, weighted by size. For example, rooms of 16 and 48 tile quadrants are
            /// chosen about 25% and 75% of the time. Returns kInvalidRoomId if no room qualifies.
            /// </summary>
            private int GetRandomRoomWeightedBySize()
            {
                List<RoomSizeInfo> rooms = new List<RoomSizeInfo>();
                foreach (int roomId in Occupation.OwnerDescription.CreatedSim.GetAllowedRooms(Lot.LotId))
                {
                    // Make sure we aren't in the invalid room and the roomid isn't hidden.
                    if (roomId != 0 && !Lot.IsRoomHidden(roomId))
                    {
                        rooms.Add(new RoomSizeInfo(Lot, roomId));
                    }
                }

                if (rooms.Count > 0)
                {
                    return RandomUtil.GetWeightedRandomObjectFromList<RoomSizeInfo>(rooms).RoomId;
                }

                return kInvalidRoomId;
            }
            public float GetProgress()
            {
                return mProgress;
            }
            public float GetTotalTime()
            {
                return mTotalTime;
            }
            /// <summary>
            /// Takes the spirit out of a possessed object's record without destroying it. spirit
            /// stays null if obj is not possessed.
            /// </summary>
            public void GetSpiritAndReleaseReference(IGameObject obj, out ISpirit spirit)
            {
                spirit = null;
                PossessedObjectInfo info;
                if (mPossessedObjectInfos.TryGetValue(obj, out info))
                {
                    info.GetSpiritAndReleaseReference(out spirit);
                }
            }
            /// <summary>
            /// Predicate for Lot.GetObjects in CreatePossessedObject. Each rule rejects one class
            /// of object, and an object that passes all of them is a candidate.
            /// </summary>
            private bool IsObjectPossessable(IGameObject obj)
            {
                // We can't possess objects that cannot be haunted.
                if (obj is INotHauntable && !((obj is IMaybeHauntable) && ((IMaybeHauntable)obj).CanHaunt()))
                {
                    return false;
                }

                // We cannot exorcise Sims.
                if (obj is Sim)
                {
                    return false;
                }

                if (obj is IFlora)
                {
                    return false;
                }

                // We cannot exorcise lights.
                if (obj is ILight)
                {
                    return false;
                }

                // We can only exorcise objects on lot, so if we are in a slot we fail.
                if (obj.Parent != null)
                {
                    return false;
                }

                // We cannot exorcise hidden objects.
                if ((obj.GetHiddenFlags() & HiddenFlags.Model) != HiddenFlags.Nothing)
                {
                    return false;
                }

                // We cannot exorcise build/buy floors and walls (etc).
                if (((GameObject)obj).CheckObjectPlacement(UserToolUtils.BuildBuyProductType.BuyBuildModeFloorAndWalls)
                    || ((GameObject)obj).CheckObjectPlacement(UserToolUtils.BuildBuyProductType.ExactPlacement))
                {
                    return false;
                }

                return true;
            }
            /// <summary>
            /// Default radius band of 0.7 to 3 m, used when choosing an object to possess.
            /// </summary>
            private bool IsObjectInValidLocation(IGameObject obj, Sim actor, int requiredSize)
            {
                return IsObjectInValidLocation(obj, actor, requiredSize, 0.7f, 3f);
            }
            /// <summary>
            /// True when the object's room has at least requiredSize tile quadrants and the actor
            /// can plan a route that ends minRadius to maxRadius from the object, ignoring slow
            /// zones and greeted status. A requiredSize of 0 always passes the room test, as in
            /// VerifyConsistency.
            /// </summary>
            private bool IsObjectInValidLocation(IGameObject obj, Sim actor, int requiredSize, float minRadius, float maxRadius)
            {
                // Verify it has enough open space.
                EnvironmentRoomInfo roomInfo = World.GetInformationAboutRoom(Lot.LotId, obj.RoomId);
                if (roomInfo.roomData.sizeInTileQuadrants >= requiredSize)
                {
                    Route route = actor.CreateRoute();
                    route.SetOption(Route.RouteOption.DoNotUseSlowZones, true);
                    route.IgnoreGreetedStatusOnLot = true;
                    return route.PlanToPointRadialRange(obj.Position, minRadius, maxRadius).Succeeded();
                }
                return false;
            }
            /// <summary>
            /// Reaction callback for every panic broadcaster. A Sim that passes ShouldPanic gets a
            /// hidden, high-priority panic pushed: ReactToInvisiblePresence when the source is the
            /// lot itself, and ReactToPreternaturalOccurence for any object.
            /// </summary>
            public static void OnPanicStart(Sim actor, ReactionBroadcaster broadcaster)
            {
                if (ShouldPanic(actor, broadcaster.BroadcastingObject))
                {
                    InteractionDefinition triggeredInteractionDef = ReactToPreternaturalOccurence.Singleton;
                    if (broadcaster.BroadcastingObject is Lot)
                    {
                        triggeredInteractionDef = ReactToInvisiblePresence.Singleton;
                    }
                    InteractionInstance interaction = triggeredInteractionDef.CreateInstance(broadcaster.BroadcastingObject, actor, new InteractionPriority(InteractionPriorityLevel.High), false, true);
                    interaction.Hidden = true;
                    actor.InteractionQueue.Add(interaction);
                }
            }
            /// <summary>
            /// Cancels only the object panic; ReactToInvisiblePresence runs to its end. Only the
            /// spirit and possessed-object broadcasters register this callback.
            /// </summary>
            public static void OnPanicEnd(Sim actor, ReactionBroadcaster broadcaster)
            {
                actor.InteractionQueue.CancelInteractionByType(ReactToPreternaturalOccurence.Singleton);
            }
            /// <summary>
            /// Makes onlookers react to a banish or exorcise fight. The hunter and the Sim running
            /// the linked interaction (the ghost being banished) are skipped, and nothing happens
            /// unless the hunter's current interaction is a fight.
            /// </summary>
            public static void OnReactToFight(Sim actor, ReactionBroadcaster broadcaster)
            {
                Sim ghostHunter = broadcaster.BroadcastingObject as Sim;
                if (actor == ghostHunter)
                {
                    return;
                }
                IGhostHunterFightInteraction interaction = ghostHunter.InteractionQueue.GetCurrentInteraction() as IGhostHunterFightInteraction;
                if (interaction != null)
                {
                    InteractionInstance linkInstance = interaction.LinkedInteractionInstance;
                    if (linkInstance != null && linkInstance.InstanceActor == actor)
                    {
                        return;
                    }

                    // Example: an Evil onlooker watching a hunter win flips the result to a loss
                    // and picks Boo, PumpFist or Scared. An Insane onlooker ignores both and flips
                    // a coin instead.
                    ReactionTypes[] reactions = kReactToFightReactionsWatch;
                    // If the outcome has been determined, replace the reactions.
                    if (interaction.HasOutcomeBeenDetermined)
                    {
                        reactions = kReactoToFightReactionsGhostHunterWinner;
                        bool ghostHunterWon = interaction.IsGhostHunterWinner;
                        if (actor.TraitManager.HasAnyElement(kReactoToFightEvilTraits))
                        {
                            ghostHunterWon = !ghostHunterWon;
                        }
                        if (actor.HasTrait(TraitNames.Insane))
                        {
                            ghostHunterWon = RandomUtil.CoinFlip();
                        }
                        if (!ghostHunterWon)
                        {
                            reactions = kReactToFightReactionsGhostHunterLoser;
                        }
                    }

                    actor.InteractionQueue.CancelAllInteractions();
                    actor.PlayReaction(RandomUtil.GetRandomObjectFromList<ReactionTypes>(reactions), ghostHunter, ReactionSpeed.CriticalWithRoute);
                }
            }
            /// <summary>
            /// Possesses the object with a newly made spirit.
            /// </summary>
            public void PossessObject(IGameObject possessedObject)
            {
                PossessObject(possessedObject, null);
            }
            /// <summary>
            /// Turns an object into a possessed one. It leaves the possessable pool, starts shaking
            /// through a GhostHunter state machine on the owner Sim, and gets a spirit (a new one
            /// when none is passed), an effect named after the spirit type, a record and a panic
            /// broadcaster. Finally its interactions are replaced by Exorcise.
            /// </summary>
            public void PossessObject(IGameObject possessedObject, ISpirit spirit)
            {
                mPossessableObjects.Remove(possessedObject);

                StateMachineClient smc = StateMachineClient.Acquire(Occupation.OwnerDescription.CreatedSim, "GhostHunter");
                smc.SetActor("object", possessedObject);
                // ObjectType selects the shake animation: rocking chairs rock, rocking riders use
                // the rocking horse branch with a child age, single beds and altars bounce, and
                // everything else just shakes. AngryHaunt.Run uses the same mapping.
                if (possessedObject is IRockingChair)
                {
                    smc.SetParameter("ObjectType", HauntedObjectType.RockingChair);
                }
                else if (possessedObject is IRockingRider)
                {
                    smc.SetParameter("ObjectType", HauntedObjectType.RockingHorse);
                    smc.SetParameter("x:Age", CASAgeGenderFlags.Child);
                }
                else if (possessedObject is IBedSingle || possessedObject is IAltar)
                {
                    smc.SetParameter("ObjectType", HauntedObjectType.NotRockingAndBounces);
                }
                else
                {
                    smc.SetParameter("ObjectType", HauntedObjectType.NotRockingNotBouncing);
                }
                // Enter Shake is entered directly and then Shake is requested. Dispose later
                // requests Exit Shake.
                smc.EnterState("object", "Enter Shake");
                smc.RequestState(false, "object", "Shake");

                if (spirit == null)
                {
                    SpiritMaker.MakeSpirit(null, true, out spirit);
                }
                Vector3 dummy1 = Vector3.Zero;
                Vector3 dummy2 = Vector3.Zero;
                VisualEffect visualEffect = VisualEffect.Create("ep2PossessedObject" + spirit.Type);
                // The effect is attached to the object's transformBone and placed at the bounding
                // box center given by GetPositionForPossessedVisualEffect.
                Slots.AttachToBone(visualEffect.ObjectId, possessedObject.ObjectId, ResourceUtils.HashString32("transformBone"), false, ref dummy1, ref dummy2, 0f);
                visualEffect.SetPosAndOrient(GetPositionForPossessedVisualEffect(possessedObject), possessedObject.ForwardVector, possessedObject.UpVector);
                visualEffect.Start();

                if (mPossessedObjectInfos == null)
                {
                    mPossessedObjectInfos = new PairedListDictionary<IGameObject, PossessedObjectInfo>();
                }
                // The record captures possessedObject.Interactions here, before
                // RemoveAllInteractions below. Swapping these steps would save the list without
                // the object's own interactions.
                mPossessedObjectInfos[possessedObject] = new PossessedObjectInfo(possessedObject, smc, visualEffect, possessedObject.Interactions, spirit);

                if (mReactionBroadcasters == null)
                {
                    mReactionBroadcasters = new List<ReactionBroadcaster>();
                }
                mReactionBroadcasters.Add(new ReactionBroadcaster(possessedObject, kReactionParametersPossessedObject, OnPanicStart, OnPanicEnd));

                ((GameObject)possessedObject).RemoveAllInteractions();
                ((GameObject)possessedObject).AddInteraction(Exorcise.Singleton);
            }
            /// <summary>
            /// Removes and disposes every broadcaster whose source is obj. The index advances only
            /// when nothing was removed, so the entry that slides into slot i is still checked.
            /// </summary>
            private void RemoveBroadcaster(IGameObject obj)
            {
                if (mReactionBroadcasters != null)
                {
                    int i = 0;
                    while (i < mReactionBroadcasters.Count)
                    {
                        if (mReactionBroadcasters[i].BroadcastingObject == obj)
                        {
                            mReactionBroadcasters[i].Dispose();
                            mReactionBroadcasters.RemoveAt(i);
                        }
                        else
                        {
                            i++;
                        }
                    }
                }
            }
            /// <summary>
            /// Ordered filters that decide whether a Sim panics at a haunting; the first matching
            /// check returns false. Toddlers and younger, swimmers and divers, hunters, the Grim
            /// Reaper, occult Sims, Sims already panicking, sleeping heavy sleepers in another
            /// room, brave Sims and angry ghosts all stay calm.
            /// </summary>
            private static bool ShouldPanic(Sim actor, IGameObject target)
            {
                if (actor.SimDescription.ToddlerOrBelow)
                {
                    return false;
                }

                if (actor.Posture is ScubaDiving || actor.Posture is SwimmingInPool)
                {
                    return false;
                }

                // If the Sim is already a ghost hunter, he doesn't need to be scared except for banish interactions.
                if (actor.OccupationAsActiveCareer is GhostHunter)
                {
                    return false;
                }

                // If the Sim is a Grim Reaper, he is already close friends with death.  He shouldn't get scared.
                if (actor.Service is GrimReaper)
                {
                    return false;
                }

                // If the Sim is already has an occult, they don't get scared.
                if (actor.OccultManager.HasAnyOccultType())
                {
                    return false;
                }

                // If the Sims already panicking, they will not flip out more.
                if (actor.InteractionQueue.HasInteractionOfType(ReactToPreternaturalOccurence.Singleton))
                {
                    return false;
                }

                // If the Sims is not in the same room as me, and has turbo sleep, do not react.  Also, this buff reduces the amount of stacking
                // a Sim will do if the Sim has the Heavy Sleeper trait and stacks the buff.
                if (actor.HasTrait(TraitNames.HeavySleeper) || actor.BuffManager.HasElement(BuffNames.TurboSleep))
                {
                    if (actor.IsSleeping && !Lot.AreInSameRoom(actor, target))
                    {
                        return false;
                    }
                }

                // If the sim is brave (and not asleep), don't react
                if (actor.IsBrave)
                {
                    return false;
                }

                // If the Sim trying to be angry, don't freak out.
                if (actor.Autonomy.Motives.HasMotive(CommodityKind.BeAngryGhost))
                {
                    return false;
                }

                return true;
            }
            /// <summary>
            /// Reveals every hidden ghost jig in the room. Each jig becomes an angry ghost at its
            /// position that fades in from opacity 0, the jig is destroyed, and a FindGhost task is
            /// counted complete for each ghost actually created. Returns false when the room has no
            /// jigs, and ScanForGhosts then shows a distance hint instead.
            /// </summary>
            public bool UnhideGhostsInRoom(int roomId)
            {
                List<IGameObject> objects;
                if (mJigs.TryGetValue(roomId, out objects))
                {
                    // Create the angry ghosts and add the appropriate tracking.
                    foreach (IGameObject jig in objects)
                    {
                        jig.SetHiddenFlags(HiddenFlags.Footprint);
                        SimDescription dummy;
                        // CreateAngryGhost can fail and leave dummy null or without a CreatedSim.
                        // The ghost is only faded in and counted when it was created.
                        bool created = CreateAngryGhost(jig.Position, out dummy);
                        if (created)
                        {
                            dummy.CreatedSim.SetOpacity(0f, 0);
                            dummy.CreatedSim.FadeIn(true, 2);
                        }
                        RemoveFromManagedObjectList((GameObject)jig);
                        jig.Destroy();
                        if (created)
                        {
                            Occupation.SimCompletedTask(Occupation.OwnerDescription.CreatedSim, TaskId.FindGhost, dummy.CreatedSim);
                        }
                    }

                    // The room key is removed once all its jigs are processed, so a second scan of
                    // the same room gives a hint.
                    mJigs.Remove(roomId);
                    return true;
                }

                return false;
            }
            /// <summary>
            /// Reverses PossessObject. The object returns to the possessable pool and loses
            /// Exorcise; the record's Dispose stops the shake and effect, restores interactions and
            /// destroys the spirit unless Exorcise already took it. Objects that aren't possessed
            /// are left alone.
            /// </summary>
            public void UnpossessObject(IGameObject obj)
            {
                PossessedObjectInfo info;
                if (mPossessedObjectInfos.TryGetValue(obj, out info))
                {
                    mPossessableObjects.Add(obj);
                    ((GameObject)obj).RemoveInteractionByType(Exorcise.Singleton);
                    info.Dispose();
                    mPossessedObjectInfos.Remove(obj);
                    RemoveBroadcaster(obj);
                }
            }
            /// <summary>
            /// Adds the elapsed minutes as a fraction of mTotalTime. With 120 total minutes, a
            /// 3-minute tick adds 0.025.
            /// </summary>
            public void UpdateProgress(float progress)
            {
                mProgress += (progress / mTotalTime);
            }
            // Sometimes Sims will get lost and need to be put back on the lot.
            private void VerifyConsistency()
            {
                // Any live tracked ghost that is off the lot is greeted on it and given GoToLot as
                // its next interaction at critical NPC priority.
                if (mSims != null)
                {
                    foreach (Sim sim in mSims)
                    {
                        if (!sim.HasBeenDestroyed && sim.LotCurrent != Lot)
                        {
                            sim.GreetSimOnLot(Lot);
                            InteractionInstance go = GoToLot.Singleton.CreateInstance(Lot, sim, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), false, false);
                            sim.InteractionQueue.AddNext(go);
                        }
                    }
                }
                // Spirits are checked only while the hunter is not inside a rabbit hole. A spirit
                // the hunter can't route to exactly 3 m from is moved to a new location. Iterating
                // a copy keeps the loop valid even if mCreatedObjects changes during it.
                Sim ghostHunter = Occupation.OwnerDescription.CreatedSim;
                if (!ghostHunter.SimInRabbitHolePosture && mCreatedObjects != null)
                {
                    foreach (IGameObject obj in new List<IGameObject>(mCreatedObjects))
                    {
                        ISpirit spirit = obj as ISpirit;
                        if (spirit != null && !spirit.HasBeenDestroyed && !IsObjectInValidLocation(obj, ghostHunter, 0, 3f, 3f))
                        {
                            spirit.MoveToNewLocation();
                        }
                    }
                }
            }
            /// <summary>
            /// Only the investigation needs an explicit undo here.
            /// </summary>
            protected override void CleanupTask(TaskId taskId)
            {
                switch (taskId)
                {
                    case TaskId.RabbitHoleInvestigation:
                        CleanupRabbitHoleInvestigation();
                        break;
                }
            }
            /// <summary>
            /// Rabbit hole jobs send the hunter to investigate the rabbit hole directly, and
            /// residential jobs use GoToJob on the lot. Other destination types fall back to the
            /// base behavior.
            /// </summary>
            public override void GetInteractionDefinitionAndTargetToGoToWork(out InteractionDefinition definition, out GameObject target)
            {
                switch (JobDestinationType)
                {
                    case JobDestinaitonType.RabbitHole:
                        definition = InvestigateRabbitHole.Singleton;
                        target = this.RabbitHole;
                        break;
                    case JobDestinaitonType.Residential:
                        definition = GoToJob.Singleton;
                        target = this.Lot;
                        break;
                    default:
                        base.GetInteractionDefinitionAndTargetToGoToWork(out definition, out target);
                        break;
                }
            }
            /// <summary>
            /// The notification's featured Sim is the first household member on the lot who is a
            /// child or older. Failing that, it is any other child-or-older Sim there except the
            /// hunter, and it can stay null. The gender flags are for that Sim (false when null)
            /// and for the job actor.
            /// </summary>
            protected override void DisplayOnCompletionTNS()
            {
                Sim exterminatorTnsCelebrity = null;
                Sim ghostHunterSim = Occupation.OwnerDescription.CreatedSim;
                if (Lot.Household != null)
                {
                    foreach (Sim householdSim in Lot.Household.Sims)
                    {
                        if (householdSim.LotCurrent == Lot && householdSim.SimDescription.ChildOrAbove)
                        {
                            exterminatorTnsCelebrity = householdSim;
                            break;
                        }
                    }
                }
                // Default to whoever else is at the lot.
                if (exterminatorTnsCelebrity == null)
                {
                    foreach (Sim occupantSim in Lot.GetSims())
                    {
                        if (occupantSim.SimDescription.ChildOrAbove && occupantSim != ghostHunterSim)
                        {
                            exterminatorTnsCelebrity = occupantSim;
                            break;
                        }
                    }
                }

                NotificationSystem.Show(this.JobCompletionTNS, exterminatorTnsCelebrity, (object)null, (StyledNotification.ButtonPressed)null,
                    (StyledNotification.ButtonPressed)null, new bool[]
                    {
                            exterminatorTnsCelebrity != null && exterminatorTnsCelebrity.IsFemale,
                            this.Actor.IsFemale
                    }, false, (List<StyledNotification.BulletPoint>)null, new object[]
                    {
                            this.Actor
                    });
            }
            /// <summary>
            /// FindGhost adds an EvictGhost task for the ghost just revealed. Rabbit hole
            /// completion restores the rabbit hole, a sucked-up spirit loses its broadcaster and
            /// leaves the created objects, and an evicted ghost's description is disposed and it
            /// leaves mSims. The base handler then runs and the job tracker UI is refreshed.
            /// </summary>
            public override void OnTaskComplete(TaskId taskId, GameObject target)
            {
                switch (taskId)
                {
                    case TaskId.FindGhost:
                        AddTask(TaskId.EvictGhost);
                        mPendingTasks.Add(TaskId.EvictGhost);

                        // If there is more than one active task to locate a ghost, keep the broadcaster running.
                        if (mReactionBroadcaster != null && mPendingTasks.FindAll(task => task == TaskId.FindGhost).Count <= 1)
                        {
                            mReactionBroadcaster.Dispose();
                            mReactionBroadcaster = null;
                        }
                        break;
                    case TaskId.RabbitHoleInvestigation:
                        CleanupRabbitHoleInvestigation();
                        break;
                    case TaskId.SuctionSpirit:
                        RemoveBroadcaster(target);
                        mCreatedObjects.Remove(target);
                        break;
                    case TaskId.EvictGhost:
                        ((Sim)target).SimDescription.Dispose();
                        mSims.Remove((Sim)target);
                        break;
                }

                base.OnTaskComplete(taskId, target);
                Occupation.OwnerDescription.CareerManager.UpdateJobTrackerUI();
            }
            /// <summary>
            /// Re-applies runtime changes after a load. GhostlyPresence counts itself again in
            /// ScanForGhosts.NumberOfInstances and re-adds the terrain scan, and both ghost jobs
            /// give their tracked ghosts banish and haunt again. Possessed objects get only
            /// Exorcise, and a rabbit hole gets only InvestigateRabbitHole.
            /// </summary>
            public override void OnLoadFixup()
            {
                base.OnLoadFixup();

                switch (this.Id)
                {
                    case JobId.GhostlyPresence:
                    case JobId.GhostInvasion:
                        if (this.Id == JobId.GhostlyPresence)
                        {
                            ++ScanForGhosts.NumberOfInstances;
                            // Removing before adding keeps a single scan entry on the terrain,
                            // however many jobs share it.
                            Terrain.Singleton.RemoveInteractionByType(ScanForGhosts.Singleton);
                            Terrain.Singleton.AddInteraction(ScanForGhosts.Singleton);
                        }
                        if (mSims != null)
                        {
                            foreach (Sim sim in mSims)
                            {
                                sim.AddInteraction(BanishWithGhostGun.Singleton);
                                sim.AddSoloInteraction(AngryHaunt.Singleton);
                            }
                        }
                        break;
                    case JobId.PosessedObjects:
                        foreach (GameObject obj in mPossessedObjectInfos.Keys)
                        {
                            obj.RemoveAllInteractions();
                            obj.AddInteraction(Exorcise.Singleton);
                        }
                        break;
                    case JobId.RabbitHoleInvestigation:
                        RabbitHole.RemoveAllInteractions();
                        RabbitHole.AddInteraction(InvestigateRabbitHole.Singleton);
                        break;
                }
            }
            /// <summary>
            /// Job-wide setup that runs before the base setup: fog, spirit lighting, the hunter's
            /// motive, a repeating consistency alarm owned by this job, and the terrain scan for
            /// GhostlyPresence.
            /// </summary>
            public override bool SetupTasks()
            {
                CreateFogEmitters();
                EnableSpiritLighting();

                // Create necessary Ghost Hunter motive.
                Occupation.OwnerDescription.CreatedSim.Motives.CreateMotive(CommodityKind.BeAGhostHunter);

                // Create the handle to verify consistency.
                AlarmHandle handle = AlarmManager.Global.AddAlarmRepeating(10, TimeUnit.Minutes, VerifyConsistency, 10, TimeUnit.Minutes, "Ghost Hunter - Verify Consistency", AlarmType.AlwaysPersisted, this);
                // The alarm first fires after 10 minutes and then every 10. It is persisted and
                // owned by this job, and ShutDown releases it through
                // AlarmManager.Global.OnDispose(this).
                AlarmManager.Global.AlarmWillYield(handle);

                switch (Id)
                {
                    case JobId.GhostlyPresence:
                        // Counts the jobs sharing the terrain scan. ShutDown decrements it and
                        // removes the interaction when the count reaches 0.
                        ++ScanForGhosts.NumberOfInstances;
                        Terrain.Singleton.RemoveInteractionByType(ScanForGhosts.Singleton);
                        Terrain.Singleton.AddInteraction(ScanForGhosts.Singleton);
                        break;
                }

                if (this.Lot != null)
                {
                    this.Lot.RefreshObjectCacheUsers();
                }

                return base.SetupTasks();
            }
            /// <summary>
            /// Builds the object each task works on; a false result means the task could not be set
            /// up. Task ids without a case succeed with nothing to build.
            /// </summary>
            protected override bool SetupTask(TaskId taskId)
            {
                switch (taskId)
                {
                    case TaskId.EvictGhost:
                        if (!CreateAngryGhost())
                        {
                            return false;
                        }
                        break;
                    case TaskId.ExorciseObject:
                        if (!CreatePossessedObject())
                        {
                            return false;
                        }
                        break;
                    case TaskId.FindGhost:
                        if (!CreateHiddenGhost())
                        {
                            return false;
                        }
                        break;
                    case TaskId.RabbitHoleInvestigation:
                        if (!CreateRabbitHoleInvestigation())
                        {
                            return false;
                        }
                        break;
                    case TaskId.SuctionSpirit:
                        if (!CreateSpirit())
                        {
                            return false;
                        }
                        break;
                }

                return true;
            }
            /// <summary>
            /// Undoes the job step by step. Ghost jobs destroy their ghosts and clear their
            /// urnstones' dead descriptions, and the possessed-objects job disposes every record.
            /// Then all broadcasters, the alarm and the hunter motive are released, mIsShutDown is
            /// set, created objects are nuked and lighting is reset.
            /// </summary>
            protected override void ShutDown()
            {
                switch (this.Id)
                {
                    case JobId.GhostInvasion:
                    case JobId.GhostlyPresence:
                        if (this.Id == JobId.GhostlyPresence)
                        {
                            // Decrements only when SetupTasks ran, mirroring its increment. At 0
                            // no job needs the terrain scan any more.
                            if (this.HasBeenSetup)
                            {
                                if (--ScanForGhosts.NumberOfInstances == 0)
                                {
                                    Terrain.Singleton.RemoveInteractionByType(ScanForGhosts.Singleton);
                                }
                            }
                            mJigs = null;
                        }
                        if (mSims != null)
                        {
                            foreach (Sim sim in mSims)
                            {
                                sim.Destroy();
                            }
                        }
                        mSims = null;
                        if (mCreatedObjects != null)
                        {
                            foreach (IGameObject obj in mCreatedObjects)
                            {
                                IUrnstone urn = obj as IUrnstone;
                                if (urn != null)
                                {
                                    // Each urnstone among the created objects has its dead Sim
                                    // description cleared after the ghosts themselves were
                                    // destroyed above.
                                    urn.SetDeadSimDescription(null);
                                }
                            }
                        }
                        break;
                    case JobId.PosessedObjects:
                        if (mPossessedObjectInfos != null)
                        {
                            foreach (PossessedObjectInfo info in mPossessedObjectInfos.Values)
                            {
                                info.Dispose();
                            }
                        }
                        mPossessableObjects = null;
                        mPossessedObjectInfos = null;
                        break;
                }
                if (mReactionBroadcaster != null)
                {
                    mReactionBroadcaster.Dispose();
                    mReactionBroadcaster = null;
                }
                if (mReactionBroadcasters != null)
                {
                    foreach (ReactionBroadcaster broadcaster in mReactionBroadcasters)
                    {
                        broadcaster.Dispose();
                    }
                }
                mReactionBroadcasters = null;

                AlarmManager.Global.OnDispose(this);

                if (Occupation.OwnerDescription.CreatedSim != null)
                {
                    Occupation.OwnerDescription.CreatedSim.Motives.RemoveMotive(CommodityKind.BeAGhostHunter);
                }

                // Set before NukeAllCreatedObjects. An Exorcise whose Cleanup sees this flag skips
                // repossessing its target.
                mIsShutDown = true;
                NukeAllCreatedObjects();
                DisableSpiritLighting();

                base.ShutDown();
            }
            public override void OnSimActivatedJob(Sim actor)
            {
                // If we have a foundation, set it to the foundation level, otherwise to the ground level.
                Lot.SetDisplayLevel(Lot.DoesFoundationExistOnLot() ? 1 : 0);
                base.OnSimActivatedJob(actor);
            }
        }

        /// <summary>
        /// Fight state shared by BanishWithGhostGun and Exorcise. OnReactToFight reads it to choose
        /// onlooker reactions and to skip the Sim in the linked interaction.
        /// </summary>
        public interface IGhostHunterFightInteraction : IInteractionInstance
        {
            bool HasOutcomeBeenDetermined { get; }
            bool IsGhostHunterWinner { get; }
            InteractionInstance LinkedInteractionInstance { get; }
        }

        /// <summary>
        /// Solo interaction given to angry ghosts. The ghost routes to within kRoutingDistance of a
        /// nearby hauntable object, shakes it for a Gaussian-drawn duration between 3 and 8 minutes
        /// while a panic broadcaster runs on it, and after a full run damages it according to its
        /// death style.
        /// </summary>
        private sealed class AngryHaunt : Interaction<Sim, Sim>, IHauntInteraction
        {
            [Tunable, TunableComment("Range:  0+  Description:  The distance to route to an object when haunting it")]
            static float kRoutingDistance = 1f;
            [Tunable, TunableComment("Range:  0+  Description:  The minimum time to haunt an object for")]
            static float kDurationMinimum = 3f;
            [Tunable, TunableComment("Range:  0+  Description:  The maximum time to haunt an object for")]
            static float kDurationMaximum = 8f;

            private IGameObject mObject;
            private ObjectSound mSound;
            private ReactionBroadcaster mReactionBroadcaster;

            public GameObject ObjectBeingHaunted
            {
                get { return mObject as GameObject; }
            }

            /// <summary>
            /// Releases the sound and broadcaster whether Run finished, failed or was cancelled.
            /// </summary>
            public override void Cleanup()
            {
                mObject = null;
                if (mSound != null)
                {
                    mSound.Dispose();
                    mSound = null;
                }
                if (mReactionBroadcaster != null)
                {
                    mReactionBroadcaster.Dispose();
                    mReactionBroadcaster = null;
                }
                base.Cleanup();
            }

            /// <summary>
            /// Same hauntability rule as the first check in IsObjectPossessable.
            /// </summary>
            private static bool IsObjectHauntable(IGameObject obj)
            {
                return !(obj is INotHauntable) || ((obj is IMaybeHauntable) && ((IMaybeHauntable)obj).CanHaunt());
            }

            /// <summary>
            /// Script events from the haunt animation: 1001 starts the floating object sound and
            /// 1002 stops it.
            /// </summary>
            private void OnSound(StateMachineClient smc, IEvent evt)
            {
                switch (evt.EventId)
                {
                    case 1001:
                        mSound = new ObjectSound(mObject.ObjectId, "ghost_haunt_obj_float_obj");
                        break;
                    case 1002:
                        mSound.Stop();
                        break;
                }
            }
            protected override bool Run()
            {
                // Fails early if no hauntable object is found near the ghost, or if the route to
                // within kRoutingDistance fails or finds the object in use.
                mObject = GameObject.GetObjectForCommonInteraction(Actor.Position, IsObjectHauntable);
                if (mObject == null || !Actor.RouteToObjectRadiusAndCheckInUse(mObject, kRoutingDistance))
                {
                    return false;
                }

                this.StandardEntry(false);
                mObject.AddToUseList(Actor);

                this.BeginCommodityUpdates();
                this.EnterStateMachine("Haunt", "Enter", "x");
                this.SetActor("object", mObject);
                if (mObject is IRockingChair)
                {
                    this.SetParameter("ObjectType", HauntedObjectType.RockingChair);
                }
                else if (mObject is IRockingRider)
                {
                    this.SetParameter("ObjectType", HauntedObjectType.RockingHorse);
                    this.SetParameter("x:Age", CASAgeGenderFlags.Child);
                }
                else if (mObject is IBedSingle || mObject is IAltar)
                {
                    this.SetParameter("ObjectType", HauntedObjectType.NotRockingAndBounces);
                }
                else
                {
                    this.SetParameter("ObjectType", HauntedObjectType.NotRockingNotBouncing);
                }

                AddPersistentScriptEventHandler(0u, OnSound);
                mReactionBroadcaster = new ReactionBroadcaster(mObject, kReactionParametersPossessedObject,
                    GhostHunterJob.OnPanicStart, GhostHunterJob.OnPanicEnd);

                PetStartleBehavior.CheckForStartle(mObject as GameObject, StartleType.GhostHaunting);

                this.AnimateSim("HauntLoop");
                // The duration is drawn from a Gaussian between kDurationMinimum and
                // kDurationMaximum. The loop returns false if interrupted, which skips the damage.
                bool success = DoTimedLoop(RandomUtil.RandomFloatGaussianDistribution(kDurationMinimum, kDurationMaximum));
                this.AnimateSim("Exit");

                if (success)
                {
                    // Damage the haunted object in addition
                    switch (Actor.SimDescription.DeathStyle)
                    {
                        case SimDescription.DeathType.Burn:
                            mObject.Charred = true;
                            break;
                        // Drowned ghosts break plumbing objects and drop a puddle at anything
                        // else. Electrocuted ghosts break only electrical objects, and Burn only
                        // chars.
                        case SimDescription.DeathType.Drown:
                            RepairableComponent comp = mObject.Repairable;
                            if (comp != null && comp.ObjectRepairableType == RepairableComponent.RepairableType.Plumbing)
                            {
                                comp.BreakObject();
                            }
                            else
                            {
                                PuddleManager.AddPuddle(mObject.Position);
                            }
                            break;
                        case SimDescription.DeathType.Electrocution:
                            RepairableComponent comp2 = mObject.Repairable;
                            if (comp2 != null && comp2.ObjectRepairableType == RepairableComponent.RepairableType.Electrical)
                            {
                                comp2.BreakObject();
                            }
                            break;
                    }
                }

                EndCommodityUpdates(success);
                mObject.RemoveFromUseList(Actor);
                this.StandardExit(false, false);

                return success;
            }

            public static readonly ISoloInteractionDefinition Singleton = new Definition();
            private sealed class Definition : SoloSimInteractionDefinition<AngryHaunt>
            {
                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return Localization.LocalizeString("Gameplay/Interfaces/IGameObject/Haunt:InteractionName");
                }

                /// <summary>
                /// No test conditions: any Sim given this solo interaction may run it.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// The hunter's side of banishing an angry ghost. Both Sims route to a two-person jig, the
        /// ghost through a linked BeBanishedWithGhostGun, then the hunter suctions for
        /// kTimeToSuctionGhost minutes and rolls for failure. Cleanup reports the EvictGhost task
        /// only when the hunter won.
        /// </summary>
        private sealed class BanishWithGhostGun : Interaction<Sim, Sim>, IGhostHunterFightInteraction
        {
            /// <summary>
            /// Example with a highest level of 10: level 5 gives 0.30 + (0.05 - 0.30) * 5 / 10 =
            /// 0.175. Unlucky raises that to 0.2275, and Loser on top of it to about 0.3185.
            /// </summary>
            [Tunable, TunableComment("Range:  0+  Description:  The chance that the interaction will fail at Ghost Hunter level 0")]
            static float kFailureChanceAtMin = 0.30f;
            [Tunable, TunableComment("Range:  0+  Description:  The chance that the interaction will fail at Ghost Hunter max level")]
            static float kFailureChanceAtMax = 0.05f;
            [Tunable, TunableComment("Range:  0+  Description:  The chance of failure multiplier for Unlucky Sims")]
            static float kFailureChanceUnluckyMultiplier = 1.3f;
            [Tunable, TunableComment("Range:  0+  Description:  The chance of failure multiplier for Loser Sims")]
            static float kFailureChanceLoserMultiplier = 1.4f;
            [Tunable, TunableComment("Range:  0-  Description:  The relationship hit when the Sim fails to banish the ghost")]
            static float kRelationshipChangeOnFailure = -35;
            [Tunable, TunableComment("Range:  0+  Description:  The time, in Sim minutes, it takes for the Sim to suction the ghost before succeeding or failing")]
            static float kTimeToSuctionGhost = 8;

            private SocialJigTwoPerson mJig;
            private ReactionBroadcaster mReactionBroadcaster;
            private ObjectGuid mGunGuid = ObjectGuid.InvalidObjectGuid;

            private bool mHasOutcomeBeenDetermined;
            private bool mIsGhostHunterWinner;

            public bool HasOutcomeBeenDetermined
            {
                get { return mHasOutcomeBeenDetermined; }
            }

            public bool IsGhostHunterWinner
            {
                get { return mIsGhostHunterWinner; }
            }

            /// <summary>
            /// Runs whether Run succeeded or not. The EvictGhost completion here leads
            /// OnTaskComplete to dispose the ghost's description and drop the ghost from mSims.
            /// </summary>
            public override void Cleanup()
            {
                if (mJig != null)
                {
                    mJig.Destroy();
                    mJig = null;
                }
                if (mReactionBroadcaster != null)
                {
                    mReactionBroadcaster.Dispose();
                    mReactionBroadcaster = null;
                }
                if (mIsGhostHunterWinner)
                {
                    Occupation.SimCompletedTask(Actor, TaskId.EvictGhost, Target);
                }
                if (mGunGuid != ObjectGuid.InvalidObjectGuid)
                {
                    Simulator.DestroyObject(mGunGuid);
                    mGunGuid = ObjectGuid.InvalidObjectGuid;
                }
                base.Cleanup();
            }

            protected override bool Run()
            {
                mJig = GlobalFunctions.CreateObjectOutOfWorld("SocialJigTwoPerson_3Unit") as SocialJigTwoPerson;
                // If there is no room for the jig, the interaction ends with a notice shown when
                // the hunter is selectable.
                if (!mJig.PlaceJig(Actor, Target))
                {
                    Actor.ShowTNSIfSelectable(LocalizeString("NoSpaceToBanish"), StyledNotification.NotificationStyle.kSimTalking, Actor.ObjectId);
                    return false;
                }

                // The ghost's queue is cleared, and the linked BeBanishedWithGhostGun, carrying
                // the same jig, is put next in it. The hunter then starts the sync as the
                // initiator.
                Target.InteractionQueue.CancelAllInteractions();
                LinkedInteractionInstance = new BeBanishedWithGhostGun.Definition(mJig).CreateInstance(Actor, Target,
                    new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), Autonomous, CancellableByPlayer);
                if (!Target.InteractionQueue.AddNext(LinkedInteractionInstance))
                {
                    return false;
                }
                if (!StartSync(true))
                {
                    return false;
                }

                Route route = mJig.RouteToJigA(Actor);
                if (!Actor.DoRoute(route))
                {
                    // Every exit before the suction also finishes the linked interaction, so the
                    // ghost is not left waiting.
                    FinishLinkedInteraction(true);
                    return false;
                }
                Actor.LoopIdle();
                Actor.SynchronizationLevel = Sim.SyncLevel.Routed;
                if (Actor.WaitForSynchronizationLevelWithSim(Target, Sim.SyncLevel.Routed, kAngryGhostBanishWithGunTimeout))
                {
                    bool hasSuperGhostGun = Actor.Occupation.Level >= kSuperGhostGunLevelAcquired;
                    string propName = hasSuperGhostGun ? "ghostGunSuper" : "ghostGun";
                    mGunGuid = GlobalFunctions.CreateProp(propName, ProductVersion.EP2, Vector3.OutOfWorld, 0, Vector3.UnitZ);
                    if (mGunGuid == ObjectGuid.InvalidObjectGuid)
                    {
                        return false;
                    }
                    this.StandardEntry();
                    this.BeginCommodityUpdates();
                    this.AcquireStateMachine("GhostHunter", AnimationPriority.kAPVeryHigh);
                    this.SetActorAndEnter("x", Actor, "Enter Suction");
                    this.SetActor("y", Target);
                    this.SetParameter("huntingSkill", GetSkillLevelParameterForJazzGraph(Actor));
                    this.SetParameter("hasSuperGhostGun", hasSuperGhostGun);
                    mCurrentStateMachine.SetPropActor("ghostgun", mGunGuid);
                    mReactionBroadcaster = GhostHunterJob.CreateFightBroadcaster(Actor);

                    this.AnimateSim("Suction");

                    // If the timed loop is interrupted, no outcome is rolled and success stays
                    // false.
                    bool success = DoTimedLoop(kTimeToSuctionGhost);
                    if (success)
                    {
                        GhostHunter occupation = (GhostHunter)Actor.OccupationAsActiveCareer;
                        float failureChance = MathHelpers.LinearInterpolate(0, occupation.HighestLevel, kFailureChanceAtMin, kFailureChanceAtMax, occupation.Level);
                        if (Actor.HasTrait(TraitNames.Unlucky))
                        {
                            failureChance *= kFailureChanceUnluckyMultiplier;
                        }
                        if (Actor.HasTrait(TraitNames.Loser))
                        {
                            failureChance *= kFailureChanceLoserMultiplier;
                        }
                        mHasOutcomeBeenDetermined = true;
                        // On failure, liking drops by kRelationshipChangeOnFailure, and the ghost
                        // gets a social chosen by the new liking: Fight! below the fight
                        // threshold, else Slap below the slap threshold, else Yell At below the
                        // yell threshold, otherwise Insult.
                        if (RandomUtil.RandomChance01(failureChance))
                        {
                            mIsGhostHunterWinner = false;
                            this.AnimateSim("Suction Fail");
                            Relationship relationship = Relationship.Get(Actor, Target, true);
                            relationship.LTR.UpdateLiking(kRelationshipChangeOnFailure);
                            string insultKey = "Insult";
                            if (relationship.LTR.Liking < SocialComponent.kFightLikingValue)
                                insultKey = "Fight!";
                            else if (relationship.LTR.Liking < SocialComponent.kSlapLikingValue)
                                insultKey = "Slap";
                            else if (relationship.LTR.Liking < SocialComponent.kYellAtLikingValue)
                                insultKey = "Yell At";
                            InteractionDefinition definition = new SocialInteractionA.Definition(insultKey, new string[0], null, false);
                            InteractionInstance pushSocial = definition.CreateInstance(Actor, Target, this.GetPriority(), false, false);
                            Target.InteractionQueue.PushAsContinuation(pushSocial, true);
                        }
                        else
                        {
                            mIsGhostHunterWinner = true;

                            // Send the event if the ghost hunter wins.
                            EventTracker.SendEvent(EventTypeId.kBanishedGhost, Actor, Target);

                            this.AnimateSim("Suction Success");
                            // Success fades the ghost out; the EvictGhost task is counted later,
                            // in Cleanup.
                            Target.FadeOut(true, false);
                        }
                    }
                    else
                    {
                        // An interrupted suction leaves no outcome, so onlookers keep using the
                        // watch reactions.
                        this.AnimateSim("Suction Fail");
                    }
                    this.AnimateSim("Exit Suction");
                    // The linked ghost interaction is finished before commodities end and the sync
                    // is waited out.
                    FinishLinkedInteraction(true);
                    this.EndCommodityUpdates(success);
                    this.StandardExit();
                    WaitForSyncComplete();
                    return success;
                }
                FinishLinkedInteraction(true);
                return false;
            }

            public static readonly InteractionDefinition Singleton = new Definition();
            private sealed class Definition : InteractionDefinition<Sim, Sim, BanishWithGhostGun>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return GhostHunter.IsInteractionAvailable(a, target.LotCurrent);
                }
            }
        }

        /// <summary>
        /// The ghost's side of the banish. It routes to the jig's B side, waits for the hunter and
        /// then loops with default exit reasons, finishing the link on every path.
        /// </summary>
        private sealed class BeBanishedWithGhostGun : Interaction<Sim, Sim>
        {
            /// <summary>
            /// The definition is built per banish and carries the jig both Sims route to. The
            /// private constructor leaves it null.
            /// </summary>
            [DoesntRequireTuning]
            public sealed class Definition : InteractionDefinition<Sim, Sim, BeBanishedWithGhostGun>
            {
                private SocialJigTwoPerson mJig;

                public SocialJigTwoPerson Jig
                {
                    get { return mJig; }
                }

                private Definition() { }
                public Definition(SocialJigTwoPerson jig)
                {
                    mJig = jig;
                }
                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return LocalizeString("BeBanishedWithGhostGun");
                }
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            protected override bool Run()
            {
                if (!StartSync(false))
                {
                    return false;
                }

                Route route = ((Definition)InteractionDefinition).Jig.RouteToJigB(Actor);
                if (!Actor.DoRoute(route))
                {
                    FinishLinkedInteraction(false);
                    return false;
                }
                Actor.LoopIdle();
                Actor.SynchronizationLevel = Sim.SyncLevel.Routed;
                if (Actor.WaitForSynchronizationLevelWithSim(Target, Sim.SyncLevel.Routed, kAngryGhostBanishWithGunTimeout))
                {
                    this.StandardEntry(false);
                    this.BeginCommodityUpdates();
                    bool result = DoLoop(ExitReason.Default);
                    FinishLinkedInteraction(false);
                    this.EndCommodityUpdates(result);
                    this.StandardExit(false, false);
                    WaitForSyncComplete();
                    return result;
                }
                FinishLinkedInteraction(false);
                return false;
            }
        }

        /// <summary>
        /// The hunter's side of exorcising a possessed object, in two phases. Run routes, plays the
        /// suction and rolls the outcome, taking the spirit from the job. Script event 101 from the
        /// animation then moves the spirit: into a jar on a win, or into a nearby object on a loss.
        /// </summary>
        private sealed class Exorcise : Interaction<Sim, IGameObject>, IGhostHunterFightInteraction
        {
            /// <summary>
            /// Same scale as banish, but a failure can happen only when GetPossessableObjectInRange
            /// finds another object for the spirit. With none in range, the exorcism always
            /// succeeds.
            /// </summary>
            [Tunable, TunableComment("Range:  0+  Description:  The chance that the interaction will fail at Ghost Hunter level 0")]
            static float kFailureChanceAtMin = 0.30f;
            [Tunable, TunableComment("Range:  0+  Description:  The chance that the interaction will fail at Ghost Hunter max level")]
            static float kFailureChanceAtMax = 0.05f;
            [Tunable, TunableComment("Range:  0+  Description:  The chance of failure multiplier for Unlucky Sims")]
            static float kFailureChanceUnluckyMultiplier = 1.3f;
            [Tunable, TunableComment("Range:  0+  Description:  The chance of failure multiplier for Loser Sims")]
            static float kFailureChanceLoserMultiplier = 1.4f;
            /// <summary>
            /// The route aims for 3 m and accepts anywhere from 1 to 6 m from the object, facing
            /// it.
            /// </summary>
            [Tunable, TunableComment("Range:  0+  Description:  The preferred routing distance to exorcise an object")]
            static float kRoutingDistancePreferred = 3;
            [Tunable, TunableComment("Range:  0+  Description:  The minimum routing distance to exorcise an object")]
            static float kRoutingDistanceMinimum = 1;
            [Tunable, TunableComment("Range:  0+  Description:  The maximum routing distance to exorcise an object")]
            static float kRoutingDistanceMaximum = 6;
            [Tunable, TunableComment("Range:  0+  Description:  The time it takes, in Sim minutes, to exorcise an object")]
            static float kTimeToExorcise = 5;

            private VisualEffect mVisualEffectGun;
            private VisualEffect mVisualEffectSputter;
            private VisualEffect mVisualEffectAttraction;
            private ReactionBroadcaster mReactionBroadcaster;
            private ImpassableRegion mImpassableRegion;
            private GhostHunterJob mJob;
            private ISpirit mSpirit;
            private IGameObject mObjectToPossess;
            private ObjectGuid mGunGuid = ObjectGuid.InvalidObjectGuid;

            private bool mHasOutcomeBeenDetermined;
            private bool mIsGhostHunterWinner;
            public bool HasOutcomeBeenDetermined
            {
                get { return mHasOutcomeBeenDetermined; }
            }
            public bool IsGhostHunterWinner
            {
                get { return mIsGhostHunterWinner; }
            }

            /// <summary>
            /// If a spirit was taken from the job but event 101 never handed it off, and the job is
            /// still running, the target is unpossessed and possessed again, so it stays haunted
            /// with a new spirit.
            /// </summary>
            public override void Cleanup()
            {
                if (mVisualEffectGun != null)
                {
                    mVisualEffectGun.Dispose();
                    mVisualEffectGun = null;
                }
                if (mVisualEffectSputter != null)
                {
                    mVisualEffectSputter.Dispose();
                    mVisualEffectSputter = null;
                }
                if (mVisualEffectAttraction != null)
                {
                    mVisualEffectAttraction.Dispose();
                    mVisualEffectAttraction = null;
                }
                if (mReactionBroadcaster != null)
                {
                    mReactionBroadcaster.Dispose();
                    mReactionBroadcaster = null;
                }
                if (mImpassableRegion != null)
                {
                    mImpassableRegion.Cleanup();
                    mImpassableRegion = null;
                }
                if (mSpirit != null && !mJob.IsShutDown)
                {
                    mJob.UnpossessObject(Target);
                    mJob.PossessObject(Target);
                    mSpirit = null;
                }
                if (mGunGuid != ObjectGuid.InvalidObjectGuid)
                {
                    Simulator.DestroyObject(mGunGuid);
                    mGunGuid = ObjectGuid.InvalidObjectGuid;
                }
                base.Cleanup();
            }

            protected override bool Run()
            {
                Route route = Actor.CreateRoute();
                RouteDestinations.RadialRangeDestination dest = new RouteDestinations.RadialRangeDestination();
                dest.mCenterPoint = Target.Position;
                dest.mfMinRadius = kRoutingDistanceMinimum;
                dest.mfMaxRadius = kRoutingDistanceMaximum;
                dest.mfPreferredRadius = kRoutingDistancePreferred;
                dest.mTargetObject = Target;
                dest.mFacingPreference = RouteOrientationPreference.TowardsObject;
                route.SetOption(Route.RouteOption.DoNotUseSlowZones, true);
                route.AddDestination(dest);
                route.Plan();
                if (!Actor.DoRoute(route))
                {
                    return false;
                }

                bool hasSuperGhostGun = Actor.Occupation.Level >= kSuperGhostGunLevelAcquired;
                string propName = hasSuperGhostGun ? "ghostGunSuper" : "ghostGun";
                mGunGuid = GlobalFunctions.CreateProp(propName, ProductVersion.EP2, Vector3.OutOfWorld, 0, Vector3.UnitZ);
                if (mGunGuid == ObjectGuid.InvalidObjectGuid)
                {
                    return false;
                }
                this.StandardEntry();
                this.BeginCommodityUpdates();
                this.EnterStateMachine("GhostHunter", "Enter Suction", "x");
                this.SetParameter("isSpirit", true);
                this.SetParameter("hasSuperGhostGun", hasSuperGhostGun);
                mCurrentStateMachine.SetPropActor("ghostgun", mGunGuid);

                // Distance picks the effect variant: up to 1 m uses Short, up to 3 m uses Mid, and
                // anything farther uses the base name. For example, 2.5 m selects the Mid variant
                // of both gun effects.
                string rangeKey = string.Empty;
                float distance = Actor.GetDistanceToObject(Target);
                if (distance <= 1)
                {
                    rangeKey = "Short";
                }
                else if (distance <= 3)
                {
                    rangeKey = "Mid";
                }
                mVisualEffectGun = VisualEffect.Create("ep2GhostGun" + rangeKey);
                mVisualEffectSputter = VisualEffect.Create("ep2GhostGunSputter" + rangeKey);
                this.SetEffectActor("ghostGunFx", mVisualEffectGun);
                this.SetEffectActor("ghostGunSputterFx", mVisualEffectSputter);

                this.SetParameter("huntingSkill", GetSkillLevelParameterForJazzGraph(Actor));
                // The one-shot handler for event 101 starts the attraction effect and moves the
                // spirit. It does nothing if the effect was never made, for example when the loop
                // was cut short.
                AddOneShotScriptEventHandler(101u, OnStartAttractionEffect);

                mReactionBroadcaster = GhostHunterJob.CreateFightBroadcaster(Actor);
                // The impassable region spans the hunter and the target for the length of the
                // suction.
                mImpassableRegion = new ImpassableRegion();
                mImpassableRegion.AddMember(Actor);
                mImpassableRegion.AddMember((GameObject)Target);
                mImpassableRegion.UpdateFootprint();

                this.AnimateSim("Suction");

                bool success = DoTimedLoop(kTimeToExorcise);
                if (success)
                {
                    GhostHunter occupation = (GhostHunter)Actor.OccupationAsActiveCareer;
                    // mJob is set only after a completed loop. OnStartAttractionEffect and Cleanup
                    // rely on it being set whenever the attraction effect or mSpirit exists.
                    mJob = occupation.CurrentJob as GhostHunterJob;
                    if (mJob != null)
                    {
                        float failureChance = MathHelpers.LinearInterpolate(0, occupation.HighestLevel, kFailureChanceAtMin, kFailureChanceAtMax, occupation.Level);
                        if (Actor.HasTrait(TraitNames.Unlucky))
                        {
                            failureChance *= kFailureChanceUnluckyMultiplier;
                        }
                        if (Actor.HasTrait(TraitNames.Loser))
                        {
                            failureChance *= kFailureChanceLoserMultiplier;
                        }
                        mHasOutcomeBeenDetermined = true;

                        // From here on the job's record no longer owns the spirit, so
                        // UnpossessObject will not destroy it.
                        mJob.GetSpiritAndReleaseReference(Target, out mSpirit);

                        mVisualEffectAttraction = VisualEffect.Create("ep2SpiritAttract" + mSpirit.Type);
                        mVisualEffectAttraction.SetPosAndOrient(GhostHunterJob.GetPositionForPossessedVisualEffect(Target), Target.ForwardVector, Target.UpVector);

                        mObjectToPossess = mJob.GetPossessableObjectInRange(Target);
                        if (mObjectToPossess != null && RandomUtil.RandomChance01(failureChance))
                        {
                            mVisualEffectAttraction.SetAttractorLocation(GhostHunterJob.GetPositionForPossessedVisualEffect(mObjectToPossess), 1f);
                            mIsGhostHunterWinner = false;
                            this.AnimateSim("Suction Fail");
                        }
                        else
                        {
                            mVisualEffectAttraction.SetAttractorLocation(Actor.GetPositionOfSlot(Sim.FXJoints.RightHand), 1f);
                            mIsGhostHunterWinner = true;
                            this.AnimateSim("Suction Success");
                            // The task is counted and a spirit is added to the Collecting skill at
                            // the roll, before the event moves the spirit into the jar.
                            Occupation.SimCompletedTask(Actor, TaskId.ExorciseObject, (GameObject)Target);
                            Collecting collectingSkill = Actor.SkillManager.AddElement(SkillNames.Collecting) as Collecting;
                            collectingSkill.IncrementSpiritsCaptured(1);
                        }
                    }
                }
                else
                {
                    this.AnimateSim("Suction Fail");
                }
                this.AnimateSim("Exit Suction");

                this.EndCommodityUpdates(success);
                this.StandardExit();
                return success;
            }

            /// <summary>
            /// Runs once, from the animation. It unpossesses the target, then either jars the
            /// spirit for the hunter with a notice or possesses the chosen nearby object with the
            /// same spirit. Clearing mSpirit tells Cleanup there is nothing left to restore.
            /// </summary>
            private void OnStartAttractionEffect(StateMachineClient smc, IEvent evt)
            {
                if (mVisualEffectAttraction != null)
                {
                    mVisualEffectAttraction.Start();
                    mJob.UnpossessObject(Target);
                    if (mIsGhostHunterWinner)
                    {
                        Actor.Inventory.TryToAdd(mSpirit.ConvertToJar());
                        mSpirit.ShowCapturedSpiritTNS(Actor);
                    }
                    else
                    {
                        mJob.PossessObject(mObjectToPossess, mSpirit);
                    }
                    mSpirit = null;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();
            private sealed class Definition : InteractionDefinition<Sim, IGameObject, Exorcise>
            {
                protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return GhostHunter.IsInteractionAvailable(a, target.LotCurrent);
                }
            }
        }

        /// <summary>
        /// Rabbit hole work for a hunter. The stay lasts the job's total time, and each loop tick
        /// advances the job's progress, may show one of three timed notices, and finishes the task
        /// once progress reaches 1.
        /// </summary>
        private sealed class InvestigateRabbitHole : RabbitHole.RabbitHoleInteraction<Sim, RabbitHole>, ITakeSimToWorkLocation
        {
            /// <summary>
            /// Fractions of progress at which notices appear. Each one shows when a single update
            /// moves progress from below its value to at or above it.
            /// </summary>
            [Tunable, TunableComment("Range:  0.0 - 1.0  Description:  The time to show TNSs, relative to the total time")]
            static float[] kTimeToShowTns = { 0.1f, 0.6f, 0.9f };

            public static readonly InteractionDefinition Singleton = new Definition();
            private sealed class Definition : InteractionDefinition<Sim, RabbitHole, InvestigateRabbitHole>
            {
                protected override bool Test(Sim a, RabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return GhostHunter.IsInteractionAvailable(a, target.LotCurrent);
                }
            }

            #region ITakeSimToWorkLocation
            private bool mIsTakingSimToWorkLocation = false;
            #endregion // ITakeSimToWorkLocation

            protected override bool Run()
            {
                this.Actor.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.GoingToWork);
                return base.Run();
            }
            /// <summary>
            /// Fails if the current job is not a GhostHunterJob. Otherwise a completed loop counts
            /// the RabbitHoleInvestigation task.
            /// </summary>
            protected override bool InRabbitHole()
            {
                GhostHunterJob job = this.Actor.OccupationAsActiveCareer.CurrentJob as GhostHunterJob;
                if (job != null)
                {
                    // A single timed stage spans the job's total time.
                    TimedStage stage = new TimedStage(GetInteractionName(), job.GetTotalTime(), false, false, true);
                    Stages = new List<Stage>(new Stage[] { stage });
                    StartStages();

                    if (DoLoop(ExitReason.Default, new InsideLoopFunction(Update), mCurrentStateMachine))
                    {
                        Occupation.SimCompletedTask(Actor, TaskId.RabbitHoleInvestigation, Target);
                        return true;
                    }
                }
                return false;
            }
            /// <summary>
            /// Example: with progress 0.58 before the update and 0.61 after, threshold 0.6 is
            /// crossed and key index 1 is used. At most one notice appears per tick, and none if
            /// the key has no string.
            /// </summary>
            private void Update(StateMachineClient smc, LoopData loopData)
            {
                GhostHunterJob job = this.Actor.OccupationAsActiveCareer.CurrentJob as GhostHunterJob;
                if (job != null)
                {
                    float progress = job.GetProgress();
                    job.UpdateProgress(loopData.mDeltaTime);
                    for (int i = 0; i < kTimeToShowTns.Length; ++i)
                    {
                        if (progress < kTimeToShowTns[i] && job.GetProgress() >= kTimeToShowTns[i])
                        {
                            string key = "Investigation" + Target.Guid.ToString() + i;
                            if (!Localization.HasLocalizationString(key))
                            {
                                break;
                            }
                            Actor.ShowTNSIfSelectable(LocalizeString(key), StyledNotification.NotificationStyle.kGameMessageNegative, Target.ObjectId, Actor.ObjectId);
                            break;
                        }
                    }

                    // Progress at 1 or more ends the loop as finished; a missing job cancels it
                    // instead.
                    if (job.GetProgress() >= 1)
                    {
                        Actor.AddExitReason(ExitReason.Finished);
                    }
                }
                else
                {
                    Actor.AddExitReason(ExitReason.CanceledByScript);
                }

            }

            #region ITakeSimToWorkLocation
            public bool IsTakingSimToWork()
            {
                return mIsTakingSimToWorkLocation;
            }

            public void SetTakingSimToWork()
            {
                mIsTakingSimToWorkLocation = true;
            }
            #endregion // ITakeSimToWorkLocation
        }

        /// <summary>
        /// Takes the hunter to a residential job. It changes into work clothes, continues with
        /// GoToLot on the job's lot at lowered priority, and returns at once.
        /// </summary>
        private sealed class GoToJob : Interaction<Sim, Lot>, ITakeSimToWorkLocation
        {
            public static readonly InteractionDefinition Singleton = new Definition();
            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Lot, GoToJob>
            {
                protected override string GetInteractionName(Sim actor, Lot target, InteractionObjectPair iop)
                {
                    return string.Empty;
                }
                protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a.OccupationAsActiveCareer is GhostHunter;
                }
            }

            private bool mIsTakingSimToWorkLocation = false;

            protected override bool Run()
            {
                this.Actor.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.GoingToWork);
                InteractionInstance goToLotInstance = GoToLot.Singleton.CreateInstance(this.Target, this.Actor, this.GetPriority(), this.Autonomous, this.CancellableByPlayer);
                goToLotInstance.LowerPriority();
                this.Actor.InteractionQueue.PushAsContinuation(goToLotInstance, false);
                return true;
            }

            #region ITakeSimToWorkLocation 
            public void SetTakingSimToWork()
            {
                mIsTakingSimToWorkLocation = true;
            }

            public bool IsTakingSimToWork()
            {
                return mIsTakingSimToWorkLocation;
            }
            #endregion // ITakeSimToWorkLocation
        }

        /// <summary>
        /// The hunter's scan for hidden ghosts on a GhostlyPresence job. After scanning for
        /// kTimeToScan minutes, ghosts in the hunter's room are revealed; otherwise a hot/cold hint
        /// based on the nearest hidden ghost is shown.
        /// </summary>
        private sealed class ScanForGhosts : TerrainInteraction
        {
            [Tunable, TunableComment("Range:  0+  Description:  The time it takes, in Sim minutes, to scan a room")]
            static float kTimeToScan = 7;

            /// <summary>
            /// Ascending bands for the hint keys. A distance of 12 passes 5 and 10 and fits under
            /// 20, giving HintDistance2; anything over 50 gives HintDistanceMax.
            /// </summary>
            [Tunable, TunableComment("Range:  array of 0+, in incrementing order  Description:  Distances corresponding to the hot/cold hints")]
            static float[] kHintDistances = { 5, 10, 20, 50 };

            public static readonly InteractionDefinition Singleton = new Definition();
            /// <summary>
            /// Count of GhostlyPresence jobs sharing the terrain interaction. SetupTasks and
            /// OnLoadFixup raise it, and ShutDown lowers it.
            /// </summary>
            public static int NumberOfInstances = 0;
            private sealed class Definition : InteractionDefinition<Sim, Terrain, ScanForGhosts>
            {
                /// <summary>
                /// Passes only for a hunter whose current job, or a set-up job found for the
                /// clicked lot, is GhostlyPresence on that lot. The clicked point must also be
                /// routable and pass the shared Go Here checks.
                /// </summary>
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    Lot lot = LotManager.GetLotAtPoint(parameters.Hit.mPoint);
                    Sim sim = (Sim)parameters.Actor;
                    GhostHunter occupation = sim.Occupation as GhostHunter;
                    if (occupation != null)
                    {
                        Job job = occupation.CurrentJob as GhostHunterJob;
                        if (job == null || job.Lot != lot || job.Id != JobId.GhostlyPresence)
                        {
                            job = occupation.FindJobForLot(lot, true);
                            if (job == null || !job.HasBeenSetup || job.Id != JobId.GhostlyPresence)
                            {
                                return InteractionTestResult.Def_TestFailed;
                            }
                        }
                    }
                    else
                    {
                        return InteractionTestResult.Def_TestFailed;
                    }

                    // From "Go Here" test.
                    Route route = sim.CreateRoute();
                    // If the sim couldn't make a route to the door array, it shouldn't see at all.
                    if (!route.IsPointRoutable(parameters.Hit.mPoint))
                    {
                        return InteractionTestResult.GenericFail;
                    }

                    if (!Terrain.GoHere.SharedGoHereTests(ref parameters))
                    {
                        return InteractionTestResult.Def_TestFailed;
                    }

                    return base.Test(ref parameters, ref greyedOutTooltipCallback);
                }
                protected override bool Test(Sim actor, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            public override ThumbnailKey GetIconKey()
            {
                return new ThumbnailKey(ResourceKey.CreatePNGKey("w_ghosthunter_career", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP2)), ThumbnailSize.Medium);
            }
            protected override bool Run()
            {
                if (!Actor.RouteToPoint(Destination))
                {
                    return false;
                }
                this.BeginCommodityUpdates();
                this.EnterStateMachine("GhostHunter", "Enter Scan", "x");
                this.AnimateSim("Scan");
                bool success = DoTimedLoop(ScanForGhosts.kTimeToScan);
                if (success)
                {
                    GhostHunterJob job = Actor.OccupationAsActiveCareer.CurrentJob as GhostHunterJob;
                    if (job != null)
                    {
                        // The reveal uses the hunter's current room. A room without jigs falls
                        // through to the hint.
                        if (job.UnhideGhostsInRoom(Actor.RoomId))
                        {
                            Actor.ShowTNSIfSelectable(LocalizeString("GhostsUnhidden"), StyledNotification.NotificationStyle.kGameMessageNegative, ObjectGuid.InvalidObjectGuid);
                        }
                        else
                        {
                            // Find which hint to give.
                            string hintKey = "HintDistanceMax";
                            float distance = job.GetClosestDistanceToHiddenGhost(Actor);
                            for (int i = 0; i < kHintDistances.Length; ++i)
                            {
                                if (distance <= kHintDistances[i])
                                {
                                    hintKey = "HintDistance" + i;
                                    break;
                                }
                            }
                            Actor.ShowTNSIfSelectable(LocalizeString(hintKey), StyledNotification.NotificationStyle.kGameMessageNegative, ObjectGuid.InvalidObjectGuid);
                        }
                    }
                }
                this.AnimateSim("Exit Scan");
                this.EndCommodityUpdates(success);
                return success;
            }
        }

        /// <summary>
        /// Scans anywhere for spirits. The hunter routes near the clicked point and scans for a
        /// random 5 to 15 minutes, then spirits within kScanRadius are revealed, and XP and money
        /// are paid depending on whether any appeared.
        /// </summary>
        public class ScanForSpirits : TerrainInteraction
        {
            [Tunable, TunableComment("Description:  The min and max time in Sim minutes a Sim should scan the area before revealing spirits.")]
            static int[] kMinutesUntilSuccessfulScan = { 5, 15 };
            [Tunable, TunableComment("Description:  The min and max time in Sim minutes a Sim should scan the area before revealing spirits.")]
            static float kScanRadius = 15.0f;
            /// <summary>
            /// XP is interpolated from career level 1 to 10. For example, level 5 with spirits
            /// found gives 10 + (200 - 10) * 4 / 9, about 94.
            /// </summary>
            [Tunable, TunableComment("Description:  The XP Gain after a scan that revealed no spirits.  The first value is what career level 1 receives and the second for level 10.")]
            static int[] kXpGainNoSpirits = { 5, 100 };
            [Tunable, TunableComment("Description:  The XP Gain after a scan that revealed one or more spirits.  The first value is what career level 1 receives and the second for level 10.")]
            static int[] kXpGainSpiritsFound = { 10, 200 };
            [Tunable, TunableComment("Description:  The amount of money a Sim earns when a scan reveals one or more spirits.")]
            static int kMoneyNoSpirits = 15;
            [Tunable, TunableComment("Description:  The amount of money a Sim earns when a scan reveals one or more spirits.")]
            static int kMoneySpiritsFound = 50;

            /// <summary>
            /// Callers may set a route beforehand. Otherwise Run plans one ending 0 to 2 m from the
            /// hit point, in the room at that point.
            /// </summary>
            public Route ScanRoute = null;

            private sealed class Definition : InteractionDefinition<Sim, Terrain, ScanForSpirits>
            {
                protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    InteractionTestResult result = base.Test(ref parameters, ref greyedOutTooltipCallback);
                    if (!InteractionDefinitionUtilities.IsPass(result))
                    {
                        return result;
                    }
                    // From "Go Here" test.
                    Sim sim = parameters.Actor as Sim;
                    Route route = sim.CreateRoute();

                    // If the sim couldn't make a route to the door array, it shouldn't see at all.
                    if (!route.IsPointRoutable(parameters.Hit.mPoint))
                    {
                        return InteractionTestResult.GenericFail;
                    }

                    // Passes only for lot or terrain hits, and only for Sims the spirit maker
                    // allows to scan.
                    if (Objects.SpiritMaker.CanSimScan(sim))
                    {
                        if (parameters.Hit.mType == GameObjectHitType.Lot || parameters.Hit.mType == GameObjectHitType.Terrain)
                        {
                            return InteractionTestResult.Pass;
                        }
                    }

                    return InteractionTestResult.GenericFail;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();
            public override ThumbnailKey GetIconKey()
            {
                return new ThumbnailKey(ResourceKey.CreatePNGKey("w_ghosthunter_career", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP2)), ThumbnailSize.Medium);
            }

            protected override bool Run()
            {
                if (this.ScanRoute == null)
                {
                    this.ScanRoute = this.Actor.CreateRoute();
                    LotLocation location = LotLocation.Invalid;
                    ulong lotId = World.GetLotLocation(this.Hit.mPoint, ref location);
                    this.ScanRoute.PlanToPointRadialRange(this.Hit.mPoint, 0, 2, RouteDistancePreference.PreferNearestToRouteOrigin, RouteOrientationPreference.NoPreference, lotId, new int[] { location.mRoom });
                }

                if (!Actor.DoRoute(ScanRoute))
                {
                    return false;
                }

                this.EnterStateMachine("GhostHunter", "Enter Scan", "x");
                this.AnimateSim("Scan");
                // The scan length is a whole number of minutes between the two tuned bounds.
                bool success = DoTimedLoop((float)RandomUtil.GetInt(kMinutesUntilSuccessfulScan[0], kMinutesUntilSuccessfulScan[1]));
                this.AnimateSim("Exit Scan");
                if (success)
                {
                    bool spiritsRevealed = Objects.SpiritMaker.RevealSpirits(Actor, kScanRadius);
                    int xpGainMin = spiritsRevealed ? kXpGainSpiritsFound[0] : kXpGainNoSpirits[0];
                    int xpGainMax = spiritsRevealed ? kXpGainSpiritsFound[1] : kXpGainNoSpirits[1];
                    Actor.OccupationAsActiveCareer.UpdateXp(MathHelpers.LinearInterpolate(1, 10, xpGainMin, xpGainMax, Actor.Occupation.Level));
                    PaySimForNonJobWork(Actor, spiritsRevealed ? kMoneySpiritsFound : kMoneyNoSpirits);
                    EventTracker.SendEvent(EventTypeId.kGhostHunterLookForSpirits, Actor);
                }

                // Returns true even when the scan loop was cut short; rewards are given only after
                // a full scan.
                return true;
            }
        }

        /// <summary>
        /// Panic at the lot-wide ghostly presence. The Sim runs a short random distance, then plays
        /// a fearful reaction, or a cheerful one when brave, daredevil or under the Blizzard buff.
        /// Fails when no Sim on the lot holds a ghost hunter job for this lot.
        /// </summary>
        private sealed class ReactToInvisiblePresence : Interaction<Sim, Lot>
        {
            [Tunable, TunableComment("Range:  0+  Description:  The minimum distance to wander")]
            static float kWanderDistanceMinimum = 3;
            [Tunable, TunableComment("Range:  0+  Description:  The maximum distance to wander")]
            static float kWanderDistanceMaximum = 10;

            [Tunable, TunableComment("Range:  ReactionTypes[]  Description:  Valid reactions that the Sims play")]
            static ReactionTypes[] kReactions = new ReactionTypes[] { ReactionTypes.FreakOut, ReactionTypes.Scared, ReactionTypes.Shiver, ReactionTypes.Shocked,
                                                                      ReactionTypes.Startled, ReactionTypes.TraitCoward, ReactionTypes.TraitCoward2, ReactionTypes.TraitInsane,
                                                                      ReactionTypes.TraitNeurotic, ReactionTypes.TraitNeurotic2, ReactionTypes.TraitNeurotic3, ReactionTypes.WhyMe };
            [Tunable, TunableComment("Range:  ReactionTypes[]  Description:  Valid reactions for brave and daredevil Sims")]
            static ReactionTypes[] kReactionsBrave = new ReactionTypes[] { ReactionTypes.Cheer, ReactionTypes.Excited, ReactionTypes.Groove, ReactionTypes.PumpFist };

            public static readonly InteractionDefinition Singleton = new Definition();
            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Lot, ReactToInvisiblePresence>
            {
                protected override string GetInteractionName(Sim actor, Lot target, InteractionObjectPair iop)
                {
                    return Localization.LocalizeString("Gameplay/Actors/Sim/PanicInteraction:InteractionName");
                }
                protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            protected override bool Run()
            {
                GhostHunterJob job = null;
                foreach (Sim sim in Target.GetSims())
                {
                    // The first Sim on the lot whose current job is a GhostHunterJob on this lot
                    // supplies the job.
                    if (sim.OccupationAsActiveCareer != null && sim.OccupationAsActiveCareer.CurrentJob is GhostHunterJob &&  sim.OccupationAsActiveCareer.CurrentJob.Lot == Target)
                    {
                        job = sim.OccupationAsActiveCareer.CurrentJob as GhostHunterJob;
                        break;
                    }
                }
                if (job == null)
                {
                    return false;
                }
                else
                {
                    this.StandardEntry(false);
                    this.BeginCommodityUpdates();
                    int[] exceptRoomIds = null;
                    // Insane Sims pass a room that holds a hidden ghost as the excluded room id.
                    // kInvalidRoomId is passed when the job has no jigs.
                    if (Actor.HasTrait(TraitNames.Insane))
                    {
                        exceptRoomIds = new int[] { job.GetRandomRoomWithHiddenGhost() };
                    }
                    this.RequestWalkStyle(Sim.WalkStyle.Run);
                    Actor.Wander(kWanderDistanceMinimum, kWanderDistanceMaximum, RouteDistancePreference.NoPreference, exceptRoomIds, false);

                    ReactionTypes[] reactions = kReactions;
                    if (Actor.TraitManager.HasAnyElement(new TraitNames[] { TraitNames.Daredevil, TraitNames.Brave }) || Actor.BuffManager.HasElement(BuffNames.Blizzard))
                    {
                        reactions = kReactionsBrave;
                    }
                    Actor.PlayReaction(RandomUtil.GetRandomObjectFromList<ReactionTypes>(reactions), ReactionSpeed.NowOrLater);
                    EndCommodityUpdates(true);
                    StandardExit(false, false);
                    return true;
                }
            }
        }

        /// <summary>
        /// Panic at a spirit or possessed object. The Sim runs to 1 to 4 m of it, faces it and
        /// panics with the Scared buff for a Gaussian 10 to 20 minutes. After a full run it wanders
        /// 5 to 12 m, preferring the farther end.
        /// </summary>
        private sealed class ReactToPreternaturalOccurence : Interaction<Sim, IGameObject>
        {
            [Tunable, TunableComment("Range:  0+  Description:  The minimum routing distance to react")]
            static float kRoutingDistanceMinimum = 1f;
            [Tunable, TunableComment("Range:  0+  Description:  The maximum routing distance to react")]
            static float kRoutingDistanceMaximum = 4f;
            [Tunable, TunableComment("Range:  0+  Description:  The minimum length, in Sim minutes, of the panicking")]
            static float kTimeToReactMinimum = 10;
            [Tunable, TunableComment("Range:  0+  Description:  The maximum length, in Sim minutes, of the panicking")]
            static float kTimeToReactMaximum = 20;
            [Tunable, TunableComment("Range:  0+  Description:  The minimum distance to run away after panicking")]
            static float kWanderDistanceMinimum = 5;
            [Tunable, TunableComment("Range:  0+  Description:  The maximum (and preferred) distance to run away after panicking")]
            static float kWanderDistanceMaximum = 12;

            public static readonly InteractionDefinition Singleton = new Definition();
            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, IGameObject, ReactToPreternaturalOccurence>
            {
                protected override string GetInteractionName(Sim actor, IGameObject target, InteractionObjectPair iop)
                {
                    return Localization.LocalizeString("Gameplay/Actors/Sim/PanicInteraction:InteractionName");
                }
                protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            protected override bool Run()
            {
                this.RequestWalkStyle(Sim.WalkStyle.Run);
                if (!Actor.RouteToPointRadialRange(Target.Position, kRoutingDistanceMinimum, kRoutingDistanceMaximum))
                {
                    return false;
                }
                Actor.RouteTurnToFace(Target.Position);

                EnterStateMachine("ReactToFire", "Enter", "x");
                AnimateSim("Panic");
                Actor.BuffManager.AddElement(BuffNames.Scared, Origin.None);
                bool result = DoTimedLoop(RandomUtil.RandomFloatGaussianDistribution(kTimeToReactMinimum, kTimeToReactMaximum));
                AnimateSim("Exit");

                if (result)
                {
                    Actor.Wander(kWanderDistanceMinimum, kWanderDistanceMaximum, false, RouteDistancePreference.PreferFurthestFromRouteDestination, false);
                }

                return result;
            }
        }

        /// <summary>
        /// Reaction of ordinary Sims to seeing an angry ghost, limited per Sim by a persisted
        /// cooldown. Brave, daredevil or Blizzard Sims skip it 70% of the time. Childish,
        /// Daredevil, OddlyPowerful or Blizzard Sims in a good enough mood may react positively,
        /// and everyone else gets scared and may faint.
        /// </summary>
        public class ReactToAngryGhost : Interaction<Sim, Sim>
        {
            [Tunable, TunableComment("Range:  0+  Description:  The cooldown time, in Sim minutes, to react to angry ghsots")]
            static float kAngryGhostReactionCooldownTime = 10;

            [Tunable, TunableComment("Range:  0+  Description:  The chance to faint when you see an angry ghost")]
            static float kFaintChance = 0.2f;
            [Tunable, TunableComment("Range:  0+  Description:  The chance to faint multiplier for Coward Sims")]
            static float kFaintChanceMultiplierCoward = 4.0f;
            [Tunable, TunableComment("Range:  0+  Description:  The chance that Daredevil, Childish, and Oddly Powerful Sims will have a positive reaction")]
            static float kPositiveReactionChance = 0.5f;
            [Tunable, TunableComment("Range:  -100 - 100  Description:  The minimum mood required to have a positive reaction to the ghost")]
            static int kPositiveReactionMinimumMood = 0;
            [Tunable, TunableComment("Range:  0+  Description:  The chance that Daredevil and Brave Sims will not be scared by the ghost")]
            static float kNotScaredChance = 0.7f;

            /// <summary>
            /// Last reaction time per SimDescriptionId, persisted across saves. Only Run writes to
            /// it.
            /// </summary>
            [PersistableStatic]
            private static PairedListDictionary<ulong, DateAndTime> sReactionsToAngryGhosts = new PairedListDictionary<ulong, DateAndTime>();

            /// <summary>
            /// Hunters, the Grim Reaper and ghosts never react. Others react when they have no
            /// entry, or when at least kAngryGhostReactionCooldownTime minutes have passed since
            /// it. The definition test calls with shouldReact false, so only Run starts a new
            /// cooldown.
            /// </summary>
            private static bool ShouldReactToAngryGhost(Sim actor, bool shouldReact)
            {
                if (actor.Service is GrimReaper)
                {
                    return false;
                }

                if (actor.OccupationAsActiveCareer is GhostHunter)
                {
                    return false;
                }

                // Ghosts don't react to angry ghosts.
                if (actor.SimDescription.IsGhost)
                {
                    return false;
                }

                DateAndTime lastReactionTime;
                if (!sReactionsToAngryGhosts.TryGetValue(actor.SimDescription.SimDescriptionId, out lastReactionTime) ||
                    SimClock.ElapsedTime(TimeUnit.Minutes, lastReactionTime, SimClock.CurrentTime()) >= kAngryGhostReactionCooldownTime)
                {
                    // The cooldown time is only updated when the actor will actually react, not when the test passes (which happens often).
                    if (shouldReact)
                    {
                        sReactionsToAngryGhosts[actor.SimDescription.SimDescriptionId] = SimClock.CurrentTime();
                    }
                    return true;
                }
                return false;
            }

            public static readonly InteractionDefinition Singleton = new Definition();
            private sealed class Definition : InteractionDefinition<Sim, Sim, ReactToAngryGhost>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return ReactToAngryGhost.ShouldReactToAngryGhost(a, false);
                }
            }

            protected override bool Run()
            {
                if (!ShouldReactToAngryGhost(Actor, true)) {
                    return false;
                }

                BeginCommodityUpdates();

                ActiveTopic.AddToSim(Actor, "Tell Ghost Story");

                // Reads as: not (Brave or Daredevil) and no Blizzard buff, or else the
                // kNotScaredChance roll failed. So a brave Sim stays calm with probability 0.7 and
                // otherwise reacts like anyone else.
                if (!Actor.TraitManager.HasAnyElement(new TraitNames[] { TraitNames.Brave, TraitNames.Daredevil }) &&
                    !Actor.BuffManager.HasElement(BuffNames.Blizzard) ||
                    !RandomUtil.RandomChance01(kNotScaredChance))
                {
                    if (Actor.TraitManager.HasAnyElement(new TraitNames[] { TraitNames.Childish, TraitNames.Daredevil }) ||
                        Actor.BuffManager.HasAnyElement(new BuffNames[] { BuffNames.OddlyPowerful, BuffNames.Blizzard }))
                    {
                        if (Actor.MoodManager.MoodValue >= kPositiveReactionMinimumMood && RandomUtil.RandomChance01(kPositiveReactionChance))
                        {
                            Actor.GhostReactionPositive(Target);
                        }
                        else
                        {
                            NegativeReaction();
                        }
                    }
                    else
                    {
                        NegativeReaction();
                    }
                }

                EndCommodityUpdates(true);
                return true;
            }

            /// <summary>
            /// Adds Scared from the ghost and records the ghost as the scary object. The Sim then
            /// faints with kFaintChance, times 4 for Cowards (0.2 becomes 0.8), or else plays the
            /// negative ghost reaction.
            /// </summary>
            private void NegativeReaction()
            {
                Actor.BuffManager.AddElement(BuffNames.Scared, Origin.FromGhost);
                ((BuffScared.BuffInstanceScared)Actor.BuffManager.GetElement(BuffNames.Scared)).ScaryObject = Target;
                float chanceToFaint = kFaintChance;
                if (Actor.HasTrait(TraitNames.Coward))
                {
                    chanceToFaint *= kFaintChanceMultiplierCoward;
                }

                if (RandomUtil.RandomChance01(chanceToFaint))
                {
                    InteractionPriority priority = new InteractionPriority(Actor.InheritedPriority().Level, Actor.InheritedPriority().Value + 1);
                    Actor.InteractionQueue.AddNext(TraitFunctions.CowardTraitFaint.Singleton.CreateInstance(Actor, Actor, priority, false, false));
                }
                else
                {
                    Actor.GhostReactionNegative(Target);
                }
            }
        }
    }
}

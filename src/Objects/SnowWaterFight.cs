/*
 * Runs a multi-player ball fight (water balloon, snowball or dew) on a placed object that holds up
 * to eight sims in slots arranged in a ring. PlayWith places the object and queues a join Wait for
 * every chosen sim. Each Wait routes its sim to a slot, starts the shared one-minute controller
 * alarm if none is running, and idles until told to stop. On each tick the controller picks seated
 * sims that are free, queues a Throw after each one's current interaction, and ends that Wait with
 * ExitReason.Finished. Each Throw pushes a linked Catch onto its target, and the two play in sync;
 * afterwards both sims queue a fresh Wait. PlayerSlots, LockedPlayers, PlayersWhoShouldMove and
 * the targeting fields are the state that these interactions and the controller share.
 */
using System;
using System.Collections.Generic;
using ui = Sims3.UI.Responder;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.TimeTravel;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Seasons;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.UI.ObjectPicker;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Objects.Alchemy;
using Sims3.Gameplay.ThoughtBalloons;
using ResourceUtils = Sims3.SimIFace.ResourceUtils;
using MathUtils = Sims3.SimIFace.MathUtils;

namespace Sims3.Gameplay.Objects
{
    public partial class SnowWaterFight : GameObject
    {
		#region Major Members/Methods
        /// <summary>
        /// Eight matches the eight rows of sSlotDirectionInfo, the eight entries of sRoutingSlots
        /// and sSlotOrderToJoin, and the wrap at slot 7 in the adjacency helpers. Subclasses can
        /// report a smaller MaxNumberOfPlayers, but slot indexes still refer to these tables.
        /// </summary>
        private const int kMaxNumberOfPlayers = 8;
        /// <summary>
        /// LocalizeString adds ":" and an entry name to this prefix, so "NoRoom" looks up this key
        /// followed by ":NoRoom".
        /// </summary>
        private static readonly string sLocalizationKey = "Gameplay/Objects/HobbiesSkills/SnowWaterFight";

        // Tunable Variables.
        [Tunable]
        [TunableComment("Description: Base chance to hit.")]
        private static float kBaseHitChance = 50f;
        /// <summary>
        /// DetermineHitChance starts from kBaseHitChance. It counts these positive traits on the
        /// thrower and the negative traits below on the target. Each match adds
        /// kModifierPerPositiveTrait or kModifierPerNegativeTrait, so a negative trait on the
        /// target lowers the thrower's chance of a hit.
        /// </summary>
        [Tunable]
        [TunableComment("Traits that positively affect the hit calculation.")]
        private static TraitNames[] kPositiveTraits = new TraitNames[] { TraitNames.Athletic,  TraitNames.Lucky, 
                                                                         TraitNames.Brave, TraitNames.Daredevil,
                                                                         TraitNames.Disciplined};
        [Tunable]
        [TunableComment("Traits that negatively affect the hit calculation.")]
        private static TraitNames[] kNegativeTraits = new TraitNames[] { TraitNames.Clumsy, TraitNames.AbsentMinded, 
                                                                         TraitNames.Unlucky, TraitNames.Evil,
                                                                         TraitNames.HatesOutdoors,
                                                                         TraitNames.HotHeaded,TraitNames.Loser};
        /// <summary>
        /// The buff lists work like the trait lists: positive buffs are counted on the thrower and
        /// negative buffs on the target, and each match moves the hit chance by the matching
        /// per-buff modifier.
        /// </summary>
        [Tunable]
        [TunableComment("Buffs that positively affect the hit calculation.")]
        private static BuffNames[] kPositiveBuffs = new BuffNames[] { BuffNames.GoodNectar, BuffNames.BadNectar,
                                                                      BuffNames.AdrenalineRush, BuffNames.Blizzard };
        [Tunable]
        [TunableComment("Buffs that negatively affect the hit calculation.")]
        private static BuffNames[] kNegativeBuffs = new BuffNames[] { BuffNames.Bored, BuffNames.BrainFreeze,
                                                                      BuffNames.Exhausted };
        /// <summary>
        /// DetermineHitChance indexes this table with BallFighting skill clamped to 0..10, so it
        /// needs eleven entries. The thrower's entry is added and the target's entry is subtracted.
        /// For example, a level 10 thrower against a level 0 target gets 50 + 25 - (-25) = 100
        /// before traits and buffs.
        /// </summary>
        [Tunable]
        [TunableComment("Description: Modifier to the hit calculation per level of ball fight skill.")]
        private static float[] kModifierPerBallFightingSkillLevel
            = new float[] { -25f, -20f, -15f, -10f, -5f, 0f, 5f, 10f, 15f, 20f, 25f };
        [Tunable]
        [TunableComment("Description: Modifier to the hit calculation per positive trait.")]
        private static float kModifierPerPositiveTrait = 5f;
        [Tunable]
        [TunableComment("Description: Modifier to the hit calculation per negative trait.")]
        private static float kModifierPerNegativeTrait = -5f;
        [Tunable]
        [TunableComment("Description: Modifier to the hit calculation per positive buff.")]
        private static float kModifierPerPositiveBuff = 5f;
        [Tunable]
        [TunableComment("Description: Modifier to the hit calculation per negative buff.")]
        private static float kModifierPerNegativeBuff = -5f;
        /// <summary>
        /// Added once when the thrower is a SimBot and subtracted once when the target is one. Two
        /// SimBots cancel out.
        /// </summary>
        [Tunable]
        [TunableComment("Description: Modifier to the hit calculation for being a SimBot. (Will be applied such that the value is a bonus to throwing and dodging)")]
        private static float kModifierForSimBot = 25f;
        /// <summary>
        /// Catch.Run rolls this after each hit on a SimBot that is not a mummy. On success the sim
        /// leaves the fight and a short-out is pushed.
        /// </summary>
        [Tunable]
        [TunableComment("Description: Chance for a SimBot to short out everytime it is hit.")]
        private static float kChanceForSimBotToShortOut = 2f;
        /// <summary>
        /// Throw.Run counts each throw aimed at TargetedPlayer in mTargetedThrows. On the
        /// controller tick where that count reaches this value, the targeting is cleared instead of
        /// used.
        /// </summary>
        [Tunable]
        [TunableComment("Description: Number of throws at a targeted player before the targeting wears off.")]
        private static int kNumTargetedThrows = 5;
        /// <summary>
        /// The controller alarm fires once per sim minute and adds one to mWaitForJoinsCounter per
        /// tick. With the default of 40, a fight left with a single seated player ends after forty
        /// such ticks in a row.
        /// </summary>
        [Tunable]
        [TunableComment("Positive Integer, Description: How many sim minutes to wait for more than 1 sim to join the fight before it gives up and tells all sims to cancel.")]
        private static int kWaitForJoinsThreshold = 40;
        [Tunable]
        [TunableComment("Range:  1 - Inf  Description: Number of festival tickets the winner gets.")]
        protected static int kNumFestivalTicketsForWinning = 20;
        [Tunable]
        [TunableComment("Range:  1 - Inf  Description: Number of festival tickets the non winners get.")]
        protected static int kNumFestivalTicketsForNotWinning = 5;
        /// <summary>
        /// Throw.Run applies this on every throw at a plant sim, whether the throw hits or is
        /// dodged, and for every fight type.
        /// </summary>
        [Tunable]
        [TunableComment("Amount of Hygiene that PlantSim gets per water balloon.")]
        private static float kPlantSimMotivePerWaterBalloon = 50f;

        /// <summary>
        /// Row i lists slots (i+3)%8, (i+4)%8 and (i+5)%8 in ThrowDirection order Left, Straight,
        /// Right. For example, slot 6 throws straight at slot 2. The relation is mutual: if slot a
        /// can reach slot b, then b can reach a. The controller relies on this when it reads the
        /// targeted player's own row to find sims able to throw at them.
        /// </summary>
        private static readonly int[][] sSlotDirectionInfo = { new int[] { 3, 4, 5 },
                                                               new int[] { 4, 5, 6 },
                                                               new int[] { 5, 6, 7 },
                                                               new int[] { 6, 7, 0 },
                                                               new int[] { 7, 0, 1 },
                                                               new int[] { 0, 1, 2 },
                                                               new int[] { 1, 2, 3 },
                                                               new int[] { 2, 3, 4 } };

        /// <summary>
        /// Maps a PlayerSlots index to the routing slot the sim walks to. TryAddPlayer uses the
        /// index returned by GetGoodSlotToJoin to pick from this array.
        /// </summary>
        protected readonly Slot[] sRoutingSlots = new Slot[] { Slot.RouteSlot0WaterBalloonJig2x2,
                                                            Slot.RouteSlot1WaterBalloonJig2x2,
                                                            Slot.RouteSlot2WaterBalloonJig2x2,
                                                            Slot.RouteSlot3WaterBalloonJig2x2,
                                                            Slot.RouteSlot0SnowFightJig2x2,
                                                            Slot.RouteSlot1SnowFightJig2x2,
                                                            Slot.RouteSlot2SnowFightJig2x2,
                                                            Slot.RouteSlot3SnowFightJig2x2,
                                                            };

        /// <summary>
        /// sSlotOrderToJoin[NumPlayers] gives the preferred slot for the next joiner. The first two
        /// players take 0 and 4, which face each other straight across the ring; the third and
        /// fourth take 1 and 5, which also face each other.
        /// </summary>
        private static readonly int[] sSlotOrderToJoin = new int[] { 0, 4, 1, 5, 7, 3, 6, 2 };

        /// <summary>
        /// The value cast to int indexes kIcons, kStateMachine, kStateMachineThrow, the mediator
        /// name arrays, kEPVersions and kEvents, so the order of these three values must match
        /// every one of those arrays. The ToString names are also part of the effect strings.
        /// </summary>
        public enum BallFightType : int
        {
            Waterballoon,
            Snowball,
            Dew
        }

        /// <summary>
        /// Matches GetAdjacentSlotByDirection: Right lowers the slot index (0 wraps to 7) and Left
        /// raises it (7 wraps to 0). The controller picks a direction with RandomUtil.GetInt(0, 1),
        /// which relies on these two values being 0 and 1.
        /// </summary>
        public enum MoveDirection : int
        {
            Left,
            Right,
        }

        /// <summary>
        /// Used as the column index into a row of sSlotDirectionInfo. The name is sent as the
        /// "throwDirection" animation parameter and goes into the projectile effect name.
        /// </summary>
        public enum ThrowDirection : int
        {
            Left,
            Straight,
            Right,
        }

        /// <summary>
        /// Set by CreateAndPlaceFightArea for a new object, or by PlayWith.Run when reusing an
        /// arena. It chooses every per-type resource, state machine and event.
        /// </summary>
        public BallFightType CurrBallFightType = BallFightType.Snowball;

        /// <summary>
        /// Set by TargetPlayer.Run. The controller gives first pick to eligible sims who can reach
        /// this player. It is cleared when the player quits or after kNumTargetedThrows throws.
        /// </summary>
        public Sim TargetedPlayer = null;

        /// <summary>
        /// Each name is used both as the thrown object's material name and as a key in
        /// GetBalloonColor.
        /// </summary>
        private static readonly string[] sWaterBalloonColors = new string[]
            { "blue", "green", "red", "yellow" };

        /// <summary>
        /// Parallel to sDewBuffs: Throw.Run uses one random index to pick both the color and the
        /// buff, so the two arrays must keep the same order and length.
        /// </summary>
        private static readonly string[] sDewColors = new string[]
            { "pink", "red", "orange", "yellow", "green", "blue", "purple", "lightblue" };

        private static readonly BuffNames[] sDewBuffs = new BuffNames[] 
            { 
                BuffNames.Pinkified, BuffNames.Redified, BuffNames.Orangified, BuffNames.Yellified,
                BuffNames.Greenified, BuffNames.Blueified, BuffNames.Purplified, BuffNames.LightBlueified
            };


        /// <summary>
        /// Virtual so subclasses can seat fewer players. OnCreation uses it to size PlayerSlots,
        /// and the join tests compare NumPlayers against it.
        /// </summary>
        public virtual int MaxNumberOfPlayers
        {
            get { return kMaxNumberOfPlayers; }
        }
        /// <summary>
        /// When true, slot routing footprints are toggled, hits are scored through DoScoring, and a
        /// sim with nobody in range ends the game instead of shifting slots.
        /// </summary>
        protected virtual bool IsArena { get { return false; } }

        /// <summary>
        /// Index is the sim's position in the ring and null means empty. TryAddPlayer fills a slot
        /// before routing starts, so while one sim is walking in, another joiner sees that slot as
        /// taken.
        /// </summary>
        protected Sim[] PlayerSlots;

        /// <summary>
        /// Maps a sim to the empty adjacent slot the controller chose for it. The sim's
        /// Wait.IdleLoop plays the move, updates PlayerSlots and removes the entry. The controller
        /// skips any sim still listed here.
        /// </summary>
        protected Utilities.PairedListDictionary<Sim, int> PlayersWhoShouldMove;
        /// <summary>
        /// A sim is added by Wait.Run at start and by the controller for both thrower and target
        /// when a throw is queued. It is removed when Wait reaches Idle, or in Throw and Catch
        /// Cleanup for non-join runs. The controller never picks a locked sim as thrower or target.
        /// </summary>
        protected List<Sim> LockedPlayers;// done routing with this targeted, but not completed processing targeted

        /// <summary>
        /// In this class the getter always returns false and the setter ignores its value. The
        /// game-over branches in the controller and the interactions act only when a subclass
        /// overrides this property.
        /// </summary>
        protected virtual bool IsGameOver { get { return false; } set { } }
        /// <summary>
        /// Counts non-null slots on every call rather than keeping a counter, so slots freed
        /// anywhere (QuitFight, ValidatePlayers) show up at once.
        /// </summary>
        public int NumPlayers
        {
            get
            {
                int numPlayers = 0;
                foreach (Sim sim in PlayerSlots)
                {
                    if (sim != null)
                    {
                        numPlayers++;
                    }
                }
                return numPlayers;
            }
        }

        /// <summary>
        /// Throws aimed at TargetedPlayer since it was set. Reset to zero by TargetPlayer.Run, by
        /// QuitFight of the targeted sim, and when the controller drops the target.
        /// </summary>
        protected int mTargetedThrows = 0;

        /// <summary>
        /// Controller ticks (one per sim minute) spent with exactly one player while others are
        /// still referenced. The fight ends when this reaches kWaitForJoinsThreshold. It resets
        /// once more than one player is seated.
        /// </summary>
        protected int mWaitForJoinsCounter = 0;

        /// <summary>
        /// The arrays below each hold one entry per BallFightType, in enum order, and are indexed
        /// by (int)CurrBallFightType.
        /// </summary>
        private static string[] kIcons = new string[] { "iq_waterballoonfight", "iq_snowballfight", "iq_dewfight" };
        private static string[] kStateMachine = new string[] { "SnowWaterFight", "SnowWaterFight", "DewFight" };
        private static string[] kStateMachineThrow = new string[] { "SnowWaterFightThrow", "SnowWaterFightThrow", "DewFightThrow" };
        private static string[] kThrownObjectMedatorName = new string[] { "accessoryWaterBalloon", "accessorySnowBall", "accessoryDewFight" };
        private static string[] kLargeJigMedatorName = new string[] { "ballFightLarge_jig", "ballFightLarge_jig", "dewFightLarge_jig" };
        private static string[] kSmallJigMedatorName = new string[] { "ballFightSmall_jig", "ballFightSmall_jig", "dewFightSmall_jig" };
        /// <summary>
        /// The content version each fight type loads its assets from. PlayWith's Test hides a fight
        /// type whose version GameUtils.IsInstalled reports as missing.
        /// </summary>
        private static ProductVersion[] kEPVersions = new ProductVersion[] { ProductVersion.EP8, ProductVersion.EP8, ProductVersion.EP19 };
        /// <summary>
        /// Wait.Run sends the event for the current fight type each time a sim starts or continues
        /// waiting in the fight.
        /// </summary>
        public static EventTypeId[] kEvents = new EventTypeId[] { 
            EventTypeId.kHaveWaterBalloonFight, 
            EventTypeId.kHaveSnowballFight,
            EventTypeId.kHaveDewFight
        };

        // Routing footprints for dude
        protected static readonly uint[] sRoutingFootprints = new uint[] { ResourceUtils.HashString32("ballFightVersus_ftp_pathingToggleNorthE"),
                                                                        ResourceUtils.HashString32("ballFightVersus_ftp_pathingToggleSouthE"),
                                                                        ResourceUtils.HashString32("ballFightVersus_ftp_pathingToggleNorthW"),
                                                                        ResourceUtils.HashString32("ballFightVersus_ftp_pathingToggleSouthW")};

        /// <summary>
        /// Builds a large PNG thumbnail from the current fight type's icon name, in the resource
        /// group of that type's content version. Wait, Throw and Catch use it as their icon.
        /// </summary>
        private ThumbnailKey GetThumbnailKeyForInteraction()
        {
            int fightType = (int)CurrBallFightType;

            return new ThumbnailKey(
                ResourceKey.CreatePNGKey(kIcons[fightType], ResourceUtils.ProductVersionToGroupId(kEPVersions[fightType])),
                ThumbnailSize.Large);
        }

        /// <summary>
        /// Created by the first Wait.Run while the handle is kInvalidHandle, so only one controller
        /// runs per object. Dispose removes it and resets the handle.
        /// </summary>
        public AlarmHandle ControllerRepeatingAlarm = AlarmHandle.kInvalidHandle;

        /// <summary>
        /// A candidate throw from the controller: the target sim, the direction the thrower faces,
        /// and the target's slot.
        /// </summary>
        private struct ThrowInfo
        {
            public Sim TargetSim;
            public ThrowDirection ThrowDir;
            public int OccupiedSlot;

            public ThrowInfo(Sim targetSim, ThrowDirection throwDir, int occupiedSlot)
            {
                TargetSim = targetSim;
                ThrowDir = throwDir;
                OccupiedSlot = occupiedSlot;
            }
        }

        /// <summary>
        /// Allocates the shared slot and bookkeeping collections. PlayerSlots is sized from the
        /// virtual MaxNumberOfPlayers, so a subclass's smaller count takes effect here.
        /// </summary>
        public override void OnCreation()
        {
            PlayerSlots = new Sim[MaxNumberOfPlayers];
            PlayersWhoShouldMove = new Utilities.PairedListDictionary<Sim, int>();
            LockedPlayers = new List<Sim>();
        }

        /// <summary>
        /// Adds only the join interaction to the object. Starting a fight goes through PlayWith on
        /// terrain or an arena.
        /// </summary>
        public override void OnStartup()
        {
            base.OnStartup();
            AddInteraction(JoinSnowWaterFight.Singleton);
        }

        /// <summary>
        /// Lets a sim walk up and join a fight that already has players. It hands the routing and
        /// seating to a Wait created from JoinSingleton.
        /// </summary>
        public class JoinSnowWaterFight : Interaction<Sim, SnowWaterFight>
        {
            public class Definition : InteractionDefinition<Sim, SnowWaterFight, JoinSnowWaterFight>
            {
                protected override bool Test(Sim a, SnowWaterFight target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.IsSimAlreadyPlaying(a))
                    {
                        return false;
                    }

                    // Holds NumPlayers, the number of filled slots. Zero means nobody is seated,
                    // so there is nothing to join and the option is hidden. A full object greys
                    // out with the NoRoom text.
                    int numSlotsUnoccupied = target.NumPlayers;
                    if (numSlotsUnoccupied == 0)
                    {
                        return false;
                    }
                    else if (numSlotsUnoccupied >= target.MaxNumberOfPlayers)
                    {
                        greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString(a.IsFemale, "NoRoom"));
                        return false;
                    }
                    return true;
                }
            }

            protected override bool Run()
            {
                // Repeats the Test checks because slots may have filled or emptied between the
                // menu test and the run.
                int numSlotsUnoccupied = Target.NumPlayers;
                if ((numSlotsUnoccupied == 0) || (numSlotsUnoccupied >= Target.MaxNumberOfPlayers))
                {
                    return false;
                }

                // Wait.Run with JoinSingleton routes the actor into a slot and starts the fight
                // loop. This interaction only queues it as its continuation.
                SnowWaterFightWait routeToSlotSituation = SnowWaterFightWait.JoinSingleton.CreateInstance(Target, Actor, GetPriority(), Autonomous, CancellableByPlayer) as SnowWaterFightWait;
                return TryPushAsContinuation(routeToSlotSituation);
            }

            public static readonly InteractionDefinition Singleton = new Definition();
        }

        /// <summary>
        /// Tries the large jig first and falls back to the small one, each placed near
        /// posToPlaceNear away from roofs. Returns null when neither fits. The returned object
        /// already has the requested fight type.
        /// </summary>
        public static SnowWaterFight CreateAndPlaceFightArea(Vector3 posToPlaceNear, BallFightType fightType)
        {
            SnowWaterFight bffHobbyDude = null;

            int fightTypeInt = (int)fightType;

            if (!TryCreateJig(posToPlaceNear, kLargeJigMedatorName[fightTypeInt], kEPVersions[fightTypeInt], ref bffHobbyDude))
            {
                // Yields once to the simulator between the failed large attempt, which destroyed
                // its object, and the small attempt.
                Simulator.Sleep(0);
                if (!TryCreateJig(posToPlaceNear, kSmallJigMedatorName[fightTypeInt], kEPVersions[fightTypeInt], ref bffHobbyDude))
                {
                    return null;
                }
            }

            // Set before any sim joins, because every per-type lookup in the interactions and the
            // controller reads this field.
            bffHobbyDude.CurrBallFightType = fightType;

            // Opacity zero with no fade, so the placed jig itself is not visible during the fight.
            bffHobbyDude.SetOpacity(0x00000000, 0);

            return bffHobbyDude;
        }

        /// <summary>
        /// Creates the jig out of world, then asks the placement search for a spot near
        /// startPosition that has no roof and keeps the jig's current facing. If placement fails,
        /// the object is destroyed and jig is set to null, so callers never receive an unplaced
        /// object.
        /// </summary>
        private static bool TryCreateJig(Vector3 startPosition, string jigName, ProductVersion version, ref SnowWaterFight jig)
        {
            jig = GlobalFunctions.CreateObject(jigName, version, Vector3.OutOfWorld) as SnowWaterFight;
            if (jig != null)
            {
                World.FindGoodLocationParams fglParams = new World.FindGoodLocationParams(startPosition);
                fglParams.PlacementCheckFunc = CheckJigLocationForRoofs;
                fglParams.FacingMask = World.FacingMaskUseCurrentOrientationOnly;
                if (GlobalFunctions.PlaceAtGoodLocation(jig, fglParams)) { return true; }
                else
                {
                    jig.Destroy();
                    jig = null;
                }
            }
            return false;
        }

        /// <summary>
        /// Prefers sSlotOrderToJoin[NumPlayers]. If that slot is taken, for example after a sim
        /// from a lower slot left, it takes the lowest empty index instead. Callers must make sure
        /// NumPlayers is below the slot count, as TryAddPlayer does, or the order lookup runs past
        /// its eight entries.
        /// </summary>
        protected virtual Slot GetGoodSlotToJoin(out int index)
        {
            Slot slotToRouteTo = (Slot)0;

            index = sSlotOrderToJoin[NumPlayers];

            if (PlayerSlots[index] != null)
            {
                for (int i = 0; i < PlayerSlots.Length; i++)
                {
                    Sim sim = PlayerSlots[i];
                    if (sim == null)
                    {
                        index = i;
                        break;
                    }
                }
            }

            slotToRouteTo = sRoutingSlots[index];
            return slotToRouteTo;
        }

        /// <summary>
        /// Placement callback for FindGoodLocationParams: a spot passes only when there is no roof
        /// at that position.
        /// </summary>
        private static bool CheckJigLocationForRoofs(float x, float y, float z, float angle)
        {
            return !World.HasAnyRoofAtPos(new Vector3(x, y, z));
        }

        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
        }

        private static string LocalizeString(Sim actor, string name, params object[] parameters)
        {
            return Localization.LocalizeString(actor.IsFemale, sLocalizationKey + ":" + name, parameters);
        }

        /// <summary>
        /// Reserves a slot, routes the actor to it and, on arrival, adds the actor to the object's
        /// use list. Returns false when the object is full or routing fails, and in both cases
        /// leaves the slot empty.
        /// </summary>
        public bool TryAddPlayer( Sim actor)
        {
            int numOccupants = NumPlayers;

            if (numOccupants >= MaxNumberOfPlayers)
            {
                return false;
            }
            int routeToSlotIndex;
            Slot slotToRouteTo = GetGoodSlotToJoin(out routeToSlotIndex);

            // Filled before routing so that another join during the route cannot choose the same
            // slot.
            PlayerSlots[routeToSlotIndex] = actor;

            bool isRoutingSuccessful;
            
            if (IsArena)
            {
                // For an arena, the slot's footprint is turned off while the sim routes in and
                // back on once seated. The footprint array has four entries, so arena slot indexes
                // must stay below four.
                DisableFootprint(sRoutingFootprints[routeToSlotIndex]);
                isRoutingSuccessful = actor.RouteToSlot(this, slotToRouteTo);
            }
            else
            {
                isRoutingSuccessful = actor.RouteToSlot(this, slotToRouteTo, false, ObjectId);
            }

            // Release the reserved slot so later joins and NumPlayers see it as free.
            if (!isRoutingSuccessful)
            {
                PlayerSlots[routeToSlotIndex] = null;
                return false;
            }

            // Use-list membership is what TargetPlayer's IsActorUsingMe check and QuitFight's
            // removal rely on.
            AddToUseList(actor);

            if (IsArena)
            {
                EnableFootprint(sRoutingFootprints[routeToSlotIndex]);
            }

            return true;
        }

        /// <summary>
        /// Removes a sim from the fight: frees its slot (and turns off that slot's arena
        /// footprint), clears targeting if it was the target, takes it off the use list and routes
        /// it a short distance away. Callers run their exit animations before calling this.
        /// </summary>
        protected void QuitFight(Sim actor)
        {
            for (int i = 0; i < MaxNumberOfPlayers; i++)
            {
                if (actor == PlayerSlots[i])
                {
                    PlayerSlots[i] = null;
                    if (IsArena)
                    {
                        DisableFootprint(sRoutingFootprints[i]);
                        break;
                    }
                    break;
                }
            }

            // Clearing both fields means the next targeting starts its throw count from zero.
            if (actor == TargetedPlayer)
            {
                TargetedPlayer = null;
                mTargetedThrows = 0;
            }

            if (IsActorUsingMe(actor))
            {
                RemoveFromUseList(actor);
            }

            // Routes between 1 and 5 units away at CriticalNPCBehavior priority, so the sim steps
            // out of the fight area.
            actor.RouteAway(1f, 5f, false, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), false, false, true, RouteDistancePreference.ExtendedDistance);
        }

        /// <summary>
        /// Linear scan of PlayerSlots by reference.
        /// </summary>
        protected bool IsSimAlreadyPlaying(Sim actor)
        {
            foreach (Sim sim in PlayerSlots)
            {
                if (actor == sim)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The idle state of a seated player, and the interaction every throw and catch returns to.
        /// It seats the sim if needed, starts the controller, and loops the Idle animation until an
        /// exit reason arrives. It then either hands over to the queued throw or catch in the same
        /// group, or leaves the fight.
        /// </summary>
        public class SnowWaterFightWait : Interaction<Sim, SnowWaterFight>, ISnowWaterFightInteraction
        {
            #region Factory object
            /// <summary>
            /// IsJoin marks the entry that always tries to seat the actor. IsContinue marks the
            /// entry used by Throw and Catch to return to waiting.
            /// </summary>
            public class Definition : InteractionDefinition<Sim, SnowWaterFight, SnowWaterFightWait>,
                Sim.IAskToJoinCustomName, Sim.IAskToJoinCustomTest
            {
                public bool IsJoin;
                public bool IsContinue;
                public Definition() { }
                public Definition(bool isJoin, bool isContinue)
                {
                    IsJoin = isJoin;
                    IsContinue = isContinue;
                }
                protected override bool Test(Sim a, SnowWaterFight target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                public string GetInteractionNameForJoin(IActor actor, IGameObject target, InteractionObjectPair iop)
                {
                    return LocalizeString(((actor as Sim).IsFemale), "AskToJoinPlay");
                }

                public bool AskToJoinTest(Sim actor, Sim target, InteractionObjectPair interaction, bool isAskToJoin)
                {
                    return SharedJoinTest(actor, target, interaction, isAskToJoin);
                }
            }

            /// <summary>
            /// The three instances differ only in their flags: Singleton has neither, JoinSingleton
            /// has IsJoin, and ContinueSingleton has IsContinue.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition();

            public static readonly InteractionDefinition JoinSingleton = new Definition(true, false);

            public static readonly InteractionDefinition ContinueSingleton = new Definition(false, true);
            #endregion Factory object

            #region Cached Interaction Data

            #endregion Cached Interaction Data

            #region Custom Interaction Override Methods
            public override ThumbnailKey GetIconKey()
            {
                return Target.GetThumbnailKeyForInteraction();
            }

            /// <summary>
            /// Returns true only when the wait ends because the controller queued a throw or catch
            /// to follow it. Every other ending plays the exit animations, calls QuitFight and
            /// returns false.
            /// </summary>
            protected override bool Run()
            {
                // The first sim to start waiting creates the once-a-minute controller. It also
                // resets IsGameOver for subclasses that keep that state.
                if (Target.ControllerRepeatingAlarm == AlarmHandle.kInvalidHandle)
                {
                    Target.ControllerRepeatingAlarm = Target.AddAlarmRepeating(
                        1f, TimeUnit.Minutes, Target.ControllerCallback, "SnowWaterFightControllerAlarm", AlarmType.AlwaysPersisted
                        );
                    Target.IsGameOver = false;
                }

                // The sim is locked until it reaches Idle, so the controller cannot pick it while
                // it is still routing or entering the state machine.
                List<Sim> lockedPlayers = Target.LockedPlayers;

                if (!lockedPlayers.Contains(Actor))
                {
                    lockedPlayers.Add(Actor);
                }

                Definition def = InteractionDefinition as Definition;

                // A join always seats the actor. Any other entry seats the actor only if it lost
                // its slot, for example through ValidatePlayers. If seating fails, the lock is
                // released before returning.
                if (def.IsJoin || !Target.IsSimAlreadyPlaying(Actor))
                {
                    if (!Target.TryAddPlayer(Actor))
                    {
                        lockedPlayers.Remove(Actor);
                        return false;
                    }
                }

                Actor.SkillManager.AddElement(SkillNames.BallFighting);

                bool isArena = Target.IsArena;

                // Arena only: enables the shared pathing footprint and pushes other sims out of
                // it, except this actor.
                if (isArena)
                {
                    Target.EnableFootprintAndPushSims(ResourceUtils.HashString32("ballFightVersus_ftp_pathingToggle"), Actor);
                    Target.EnableFootprint("ballFightVersus_ftp_pathingToggleNorth");
                    Target.EnableFootprint("ballFightVersus_ftp_pathingToggleSouth");
                }

                StandardEntry(false);
                BeginCommodityUpdates();

                int index = (int)(Target.CurrBallFightType);

                // A continuation arrives with the state machine of the previous Wait, Throw or
                // Catch already set. Only a fresh entry enters the machine and sets its jig size
                // and snow parameters.
                if (mCurrentStateMachine == null)
                {
                    EnterStateMachine(SnowWaterFight.kStateMachine[index], "Enter", "x");
                    mCurrentStateMachine.SetProductVersion(kEPVersions[index]);

                    // handle size animation variation
                    SetParameter("isLargeJig", (Target is SnowWaterFightSmall) ? false : true);

                    if (Target.CurrBallFightType != BallFightType.Dew)
                    {
                        // handle snow particles
                        SetParameter("isSnow", Target.CurrBallFightType == BallFightType.Snowball);
                    }
                }

                // first thing to do is to idle so that the rest of the fight cycle can handle things properly.
                AnimateSim("Idle");

                // Unlocked once idling, which makes the sim eligible for the controller's next
                // tick as a thrower or target.
                Target.LockedPlayers.Remove(Actor);

                EventTracker.SendEvent(kEvents[index], Actor);
                if (isArena)
                {
                    EventTracker.SendEvent(EventTypeId.kPlayArenaMatch, Actor);
                }


                // IdleLoop runs on each pass of the loop. The loop ends when the sim gets an exit
                // reason; the controller sets ExitReason.Finished after queuing a throw.
                DoLoop(ExitReason.Default, IdleLoop, mCurrentStateMachine);

                // The sim stays in the fight only when the next queued interaction belongs to this
                // group (the controller's Throw or a Catch), the only exit reason is Finished, and
                // the game is not over.
                InteractionInstance primaryInteraction = Actor.InteractionQueue.GetNextInteraction();

                if ((Target.IsGameOver) || (primaryInteraction == null)
                    || (primaryInteraction.GroupId != GroupId) || !Actor.OnlyHasExitReason(ExitReason.Finished))
                {
                    AnimateSim("Exit");
                    EndCommodityUpdates(true);
                    StandardExit(false, false);
                    Target.QuitFight(Actor);
                    return false;
                }
                else
                {
                    // Pause holds the pose for the following interaction, which shares this state
                    // machine. The exit reasons are checked again after Pause plays, and if
                    // anything other than Finished is now present, queued fight interactions are
                    // purged and the sim leaves.
                    AnimateSim("Pause");

                    if (!Actor.OnlyHasExitReason(ExitReason.Finished))
                    {
                        Actor.InteractionQueue.PurgeInteractions(Target);

                        AnimateSim("Idle");
                        AnimateSim("Exit");

                        EndCommodityUpdates(true);
                        StandardExit(false, false);

                        Target.QuitFight(Actor);

                        return false;
                    }
                }

                // Normal handover: the commodity updates end and the queued Throw or Catch runs
                // next.
                EndCommodityUpdates(true);
                StandardExit(false, false);

                return true;
            }
            #endregion Custom Interaction Override Methods

            /// <summary>
            /// Applies a move that the controller planned: plays Move toward the adjacent slot,
            /// then moves the sim in PlayerSlots and clears the request. The direction parameter
            /// comes from the slot pair, for example 3 to 4 gives Left and 0 to 7 gives Right.
            /// </summary>
            private void IdleLoop(StateMachineClient smc, LoopData loopData)
            {
                if (Target.PlayersWhoShouldMove.ContainsKey(Actor))
                {
                    int startingSlot = Target.GetCurrentSlotOfPlayer(Actor);
                    int newSlot = Target.PlayersWhoShouldMove[Actor];

                    MoveDirection direction = Target.GetMoveDirectionBetweenTwoAdjacentSlots(startingSlot, newSlot);
                    smc.SetParameter("moveDirection", direction.ToString());
                    AnimateSim("Move");
                    Target.PlayerSlots[startingSlot] = null;
                    Target.PlayerSlots[newSlot] = Actor;
                    Target.PlayersWhoShouldMove.Remove(Actor);
                }
            }
        }

        /// <summary>
        /// Looks up the slot a thrower faces in the given direction. For example, slot 2 throwing
        /// Right reaches sSlotDirectionInfo[2][2], which is slot 7.
        /// </summary>
        protected virtual int GetOpposingSlotNumberByDirection(int startingSlot, ThrowDirection throwDirection)
        {
            return sSlotDirectionInfo[startingSlot][(int)throwDirection];
        }

        /// <summary>
        /// Steps one place around the eight-slot ring: Right lowers the index and wraps 0 to 7,
        /// Left raises it and wraps 7 to 0.
        /// </summary>
        protected virtual int GetAdjacentSlotByDirection(int startingSlot, MoveDirection moveDirection)
        {
            int newSlot = 0;
            if (moveDirection == MoveDirection.Right)
            {
                if (startingSlot == 0)
                {
                    newSlot = 7;
                }
                else
                {
                    newSlot = startingSlot - 1;
                }
            }
            else if (moveDirection == MoveDirection.Left)
            {
                if (startingSlot == 7)
                {
                    newSlot = 0;
                }
                else
                {
                    newSlot = startingSlot + 1;
                }
            }
            return newSlot;
        }

        /// <summary>
        /// Inverse of GetAdjacentSlotByDirection for neighboring slots. The wrap pairs are handled
        /// first; otherwise a higher new index means Left. Non-adjacent pairs still get an answer
        /// from the index comparison.
        /// </summary>
        protected MoveDirection GetMoveDirectionBetweenTwoAdjacentSlots(int startingSlot, int newSlot)
        {
            MoveDirection direction = MoveDirection.Right;

            if (startingSlot == 7 && newSlot == 0)
            {
                direction = MoveDirection.Left;
            }
            else if (startingSlot == 0 && newSlot == 7)
            {
                direction = MoveDirection.Right;
            }
            else if (newSlot > startingSlot)
            {
                direction = MoveDirection.Left;
            }
            else
            {
                direction = MoveDirection.Right;
            }

            return direction;
        }

        /// <summary>
        /// Returns the sim's index in PlayerSlots, or -1 when it is not seated.
        /// </summary>
        protected int GetCurrentSlotOfPlayer(Sim player)
        {
            int currentSlot = -1;

            for (int i = 0; i < PlayerSlots.Length; i++)
            {
                if (PlayerSlots[i] == player)
                {
                    currentSlot = i;
                    break;
                }
            }

            return currentSlot;
        }

        /// <summary>
        /// Ask-to-join check shared by the Wait, Throw and Catch definitions. It rejects a sim
        /// already busy in a fight interaction (target when asked to join, actor otherwise),
        /// rejects when any seated player cannot socialize with target under the imaginary friend
        /// rules, and otherwise requires a free slot.
        /// </summary>
        protected static bool SharedJoinTest(Sim actor, Sim target, InteractionObjectPair interaction, bool isAskToJoin)
        {
            if (isAskToJoin)
            {
                if (target.InteractionQueue.HasInteractionOfType(SnowWaterFightThrow.Singleton) ||
                    target.InteractionQueue.HasInteractionOfType(SnowWaterFightCatch.Singleton)	||
                    target.InteractionQueue.HasInteractionOfType(SnowWaterFightWait.Singleton))
                {
                    return false;
                }
            }
            else if (actor.InteractionQueue.HasInteractionOfType(SnowWaterFightThrow.Singleton) ||
                    actor.InteractionQueue.HasInteractionOfType(SnowWaterFightCatch.Singleton)	||
                    actor.InteractionQueue.HasInteractionOfType(SnowWaterFightWait.Singleton))
            {
                return false;
            }
            SnowWaterFight bffHobbyDude = interaction.Target as SnowWaterFight;
            if (bffHobbyDude != null)
            {
                foreach (Sim sim in bffHobbyDude.PlayerSlots)
                {
                    if ((sim != null) && !OccultImaginaryFriend.CanSimSocializeWithSim(target, sim))
                    {
                        return false;
                    }
                }

                if (bffHobbyDude.NumPlayers < bffHobbyDude.MaxNumberOfPlayers)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// One throw from the actor to mTargetSim, chosen by the controller. It pushes a linked
        /// Catch onto the target, syncs the two, rolls hit or dodge, plays the projectile effects,
        /// and then sends the thrower back to a Wait continuation.
        /// </summary>
        public class SnowWaterFightThrow : Interaction<Sim, SnowWaterFight>, ISnowWaterFightInteraction
        {
            #region Factory object

            /// <summary>
            /// Picked at random for each throw. The name is sent as the "throwHeight" parameter
            /// and, on hits, added to the effect name.
            /// </summary>
            private enum ThrowHeight : int
            {
                Low,
                Med,
                High
            }

            /// <summary>
            /// The controller fills in the target, the direction and the thrower's current Wait
            /// state machine. The parameterless form used by Singleton leaves them empty, so Run
            /// falls back to waiting.
            /// </summary>
            public class Definition : InteractionDefinition<Sim, SnowWaterFight, SnowWaterFightThrow>,
                Sim.IAskToJoinCustomName, Sim.IAskToJoinCustomTest
            {
                public Sim TargetSim;
                public ThrowDirection CurrThrowDirection;
                public StateMachineClient WaitStateMachine;

                public Definition() { }
                public Definition(Sim targetSim, ThrowDirection currThrowDirection
                    , StateMachineClient waitStateMachine)
                {
                    TargetSim = targetSim;
                    CurrThrowDirection = currThrowDirection;
                    WaitStateMachine = waitStateMachine;
                }
                protected override bool Test(Sim a, SnowWaterFight target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                public string GetInteractionNameForJoin(IActor actor, IGameObject target, InteractionObjectPair iop)
                {
                    return LocalizeString(((actor as Sim).IsFemale), "AskToJoinPlay");
                }

                public bool AskToJoinTest(Sim actor, Sim target, InteractionObjectPair interaction, bool isAskToJoin)
                {
                    return SharedJoinTest(actor, target, interaction, isAskToJoin);
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();
            #endregion Factory object

            #region Cached Interaction Data

            /// <summary>
            /// mWaitStateMachine is kept so a failed or finished throw can restore the Wait's
            /// machine for the continuation and for DoExitAnimation.
            /// </summary>
            protected Sim mTargetSim;
            protected StateMachineClient mWaitStateMachine;

            /// <summary>
            /// The target is the sync partner, so StartSync and WaitForSyncComplete pair this throw
            /// with the target's Catch.
            /// </summary>
            public override Sim GetSyncTarget()
            {
                return mTargetSim;
            }

            /// <summary>
            /// True when this run only redirected an unseated actor to a join. Cleanup then leaves
            /// LockedPlayers alone, because the join Wait manages the lock.
            /// </summary>
            private bool mWasJoin;
            private IGameObject mThrownObject;

            private BuffNames mDewBuff;

            #endregion Cached Interaction Data

            #region Custom Interaction Override Methods
            public override ThumbnailKey GetIconKey()
            {
                return Target.GetThumbnailKeyForInteraction();
            }

            /// <summary>
            /// Each check before the catch is pushed falls back to TryPushWaitInteraction, which
            /// either returns the actor to waiting or removes it from the fight. After a completed
            /// throw, the actor continues only if the game is not over and Finished is its only
            /// exit reason.
            /// </summary>
            protected override bool Run()
            {
                // An actor that is not seated (for example one starting this through ask-to-join)
                // is sent through a join Wait instead of throwing.
                if (!Target.IsSimAlreadyPlaying(Actor))
                {
                    mWasJoin = true;
                    SnowWaterFightWait routeToSlotSituation = SnowWaterFightWait.JoinSingleton.CreateInstance(Target, Actor, GetPriority(), Autonomous, CancellableByPlayer) as SnowWaterFightWait;
                    return TryPushAsContinuation(routeToSlotSituation);
                }

                Definition def = InteractionDefinition as Definition;

                mTargetSim = def.TargetSim;
                mWaitStateMachine = def.WaitStateMachine;

                if (mTargetSim == null || (mWaitStateMachine == null))
                {
                    return TryPushWaitInteraction();
                }

                if (!SafeToSync())
                {
                    return TryPushWaitInteraction();
                }

                InteractionInstance targetInteraction = mTargetSim.InteractionQueue.GetCurrentInteraction();

                if (targetInteraction == null)
                {
                    return TryPushWaitInteraction();
                }

                // The target may have left between the controller tick and this run.
                if (!Target.IsSimAlreadyPlaying(mTargetSim))
                {
                    return TryPushWaitInteraction();
                }

                // The catch reuses the target's current state machine and is linked back to this
                // throw. Pushed as a continuation of this throw on the target's queue, it runs
                // once the target's Wait ends.
                SnowWaterFightCatch catchInteraction = SnowWaterFightCatch.Singleton.CreateInstance(Target, mTargetSim, targetInteraction.GetPriority(), targetInteraction.Autonomous, targetInteraction.CancellableByPlayer) as SnowWaterFightCatch;
                catchInteraction.LinkedInteractionInstance = this;
                catchInteraction.mCurrentStateMachine = targetInteraction.mCurrentStateMachine;

                if (!mTargetSim.InteractionQueue.TryPushAsContinuation(this, catchInteraction))
                {
                    return TryPushWaitInteraction();
                }

                // may need to add an exit reason, since we need to be very specific in our immediate animating after this one
                mTargetSim.AddExitReason(ExitReason.Finished);

                int index = (int)(Target.CurrBallFightType);

                // The throw uses its own state machine, with the jig as an actor. The thrower
                // holds in Wait until StartSync(true) pairs it with the catch; if that fails,
                // AbortExit plays and the actor returns to waiting.
                EnterStateMachine(SnowWaterFight.kStateMachineThrow[index], "Enter", "x");
                mCurrentStateMachine.SetProductVersion(kEPVersions[index]);
                SetActor("Jig", Target);
                AnimateNoYield("x", "Wait");
                if (!StartSync(true))
                {
                    Animate("x", "AbortExit");
                    return TryPushWaitInteraction();
                }
                StandardEntry(false);
                BeginCommodityUpdates();

                // A fresh prop for each throw, created out of world and destroyed in Cleanup.
                mThrownObject = GlobalFunctions.CreateObjectOutOfWorld(
                    kThrownObjectMedatorName[index],
                    kEPVersions[index]);

                SetActorAndEnter("thrownObject", mThrownObject, "Enter");
                AnimateNoYield("thrownObject", "Wait");

                // The target is added as actor "y" in this machine, so one request animates
                // thrower, target and prop together.
                SetActorAndEnter("y", mTargetSim, "Enter");
                Animate("y", "Wait");

                // An Insane thrower gets isSnowball false even in a snowball fight;
                // GetProjectileEffectString also swaps in the water balloon effect for that
                // thrower.
                if (Target.CurrBallFightType != BallFightType.Dew)
                {
                    // handle snowball throwing animations based on traits. 
                    bool isSnowball = ((Target.CurrBallFightType == BallFightType.Snowball)
                        && !Actor.HasTrait(TraitNames.Insane));
                    SetParameter("isSnowball", isSnowball);
                }

                SetParameter("isGhost", mTargetSim.IsGhostOrHasGhostBuff);

                // The result is used as the percent chance for RandomUtil.RandomChance and is not
                // clamped here, so modifiers can push it past 0 or 100.
                float chanceOfHit = DetermineHitChance(mTargetSim);

                bool isHit = RandomUtil.RandomChance(chanceOfHit);
                // The catch reads WasHit after the sync to apply hit-only outcomes.
                catchInteraction.WasHit = isHit;

                ThrowDirection throwDirection = def.CurrThrowDirection;

                SetParameter("throwDirection", throwDirection.ToString());

                // A random index over the three ThrowHeight values, given as an int range from 0
                // to the enum count minus one.
                ThrowHeight throwHeight = (ThrowHeight)RandomUtil.GetInt(0, System.Enum.GetValues(typeof(ThrowHeight)).Length - 1);

                SetParameter("throwHeight", throwHeight.ToString());

                string effectString = GetProjectileEffectString(
                    Actor, mTargetSim, Target.CurrBallFightType,
                    throwHeight, throwDirection, isHit);

                VisualEffect projectileEffect = VisualEffect.Create(effectString);

                // Water balloons take one of four random colors as both the prop material and the
                // effect tint.
                if ((int)Target.CurrBallFightType == (int)BallFightType.Waterballoon)
                {
                    string color = sWaterBalloonColors[RandomUtil.GetInt(0, 3)];
                    mThrownObject.SetMaterial(color);
                    projectileEffect.SetEffectColorScale(GetBalloonColor(color));
                }
                else if (Target.CurrBallFightType == BallFightType.Dew)
                {
                    // pick dew color!!
                    int colorIndex = RandomUtil.GetInt(0, (sDewColors.Length - 1));
                    mThrownObject.SetMaterial(sDewColors[colorIndex]);
                    projectileEffect.SetEffectColorScale(GetBalloonColor(sDewColors[colorIndex]));
                    mDewBuff = sDewBuffs[colorIndex];
                    // The dew buff goes on the target when the animation fires this one-shot
                    // script event, not at the moment the throw is rolled.
                    AddOneShotScriptEventHandler(101u, HitByDew);
                }

                SetEffectActor("projectileEffect", projectileEffect);

                // The impact effect is created only on a hit. A dodge plays only the projectile
                // effect.
                if (isHit)
                {
                    string hitSpecificEffectString = GetHitEffectString(
                        Actor, mTargetSim, Target.CurrBallFightType,
                        throwHeight, throwDirection);

                    VisualEffect projectileHitEffect = VisualEffect.Create(hitSpecificEffectString);

                    SetEffectActor("hitEffect", projectileHitEffect);
                }

                // Each state is requested for the prop and the target without yielding, then for
                // the thrower with a yield, so all three enter Hit or Dodge, then Exit, together.
                string publicState = isHit ? "Hit" : "Dodge";

                RequestState(publicState);
                RequestState("Exit");

                if (mTargetSim.SimDescription.IsPlantSim)
                {
                    mTargetSim.Motives.ChangeValue(Autonomy.CommodityKind.Hygiene, kPlantSimMotivePerWaterBalloon);
                }

                // Arena only: a hit scores for the thrower through DoScoring unless the game is
                // already over.
                if (Target.IsArena)
                {
                    if (isHit)
                    {
                        if (!Target.IsGameOver)
                        {
                            Target.DoScoring(Actor);
                        }
                    }
                }

                EndCommodityUpdates(true);

                // Finished on both sims ends the catch's loop, and the checks that follow treat it
                // as a normal end of one exchange.
                Actor.AddExitReason(ExitReason.Finished);
                catchInteraction.InstanceActor.AddExitReason(ExitReason.Finished);

                StandardExit(false, false);

                // Waits for the catch side of the sync to complete before the targeting count and
                // the next Wait are handled.
                WaitForSyncComplete();

                // Counts only throws at the current target; the controller drops the target once
                // this count reaches kNumTargetedThrows.
                if (mTargetSim == Target.TargetedPlayer)
                {
                    Target.mTargetedThrows++;

                }

                bool returnValue = false;

                if (!Target.IsGameOver && Actor.OnlyHasExitReason(ExitReason.Finished))
                {
                    returnValue = TryPushWaitInteraction();
                }
                else
                {
                    DoExitAnimation();
                    Target.QuitFight(Actor);
                }
                return returnValue;
            }

            /// <summary>
            /// Yielding on the thrower last keeps the three actors on the same state.
            /// </summary>
            private void RequestState(string state)
            {
                AnimateNoYield("thrownObject", state);
                AnimateNoYield("y", state);
                Animate("x", state);
            }

            /// <summary>
            /// Destroys the prop even when Run exits early. The lock is released here unless this
            /// run only redirected to a join.
            /// </summary>
            public override void Cleanup()
            {
                if (!mWasJoin)
                {
                    Target.LockedPlayers.Remove(Actor);
                }
                if (mThrownObject != null)
                {
                    mThrownObject.Destroy();
                }
                base.Cleanup();
            }

            /// <summary>
            /// Sends the actor back to a Wait on its saved Wait state machine. If an exit reason
            /// other than Finished is pending, or the push fails, the actor leaves the fight (with
            /// the exit animation only in the push-failure case) and false is returned.
            /// </summary>
            private bool TryPushWaitInteraction()
            {
                if (!Actor.OnlyHasExitReason(ExitReason.Finished))
                {
                    Target.QuitFight(Actor);
                    return false;
                }
                SnowWaterFightWait waitFightSituation = SnowWaterFightWait.ContinueSingleton.CreateInstance(Target, Actor, GetPriority(), Autonomous, CancellableByPlayer) as SnowWaterFightWait;
                waitFightSituation.mCurrentStateMachine = mWaitStateMachine;

                bool result = Actor.InteractionQueue.PushAsContinuation(waitFightSituation, false);

                if (!result)
                {
                    DoExitAnimation();
                    Target.QuitFight(Actor);
                }

                return result;
            }

            /// <summary>
            /// Plays Idle then Exit on the Wait machine, because this interaction's own machine may
            /// never have been entered.
            /// </summary>
            private void DoExitAnimation()
            {
                mWaitStateMachine.RequestState("x", "Idle");
                mWaitStateMachine.RequestState("x", "Exit");
            }
            #endregion Custom Interaction Override Methods

            /// <summary>
            /// Worked case: base 50, thrower skill 7 (+10), target skill 3 (-(-10) = +10), thrower
            /// Lucky (+5), target Clumsy (-5), no buffs, no SimBots, gives 70.
            /// </summary>
            private float DetermineHitChance(Sim targetSim)
            {
                TraitManager traitManager = Actor.TraitManager;
                TraitManager victimTraitManager = targetSim.TraitManager;
                BuffManager buffManager = Actor.BuffManager;
                BuffManager victimBuffManager = targetSim.BuffManager;
                

                float chanceOfHit = kBaseHitChance;

                // Clamped so that any skill value indexes the eleven-entry table safely.
                int skillLevel = MathUtils.Clamp(Actor.SkillManager.GetSkillLevel(SkillNames.BallFighting), 0, 10);

                chanceOfHit += kModifierPerBallFightingSkillLevel[skillLevel];

                skillLevel = MathUtils.Clamp(targetSim.SkillManager.GetSkillLevel(SkillNames.BallFighting), 0, 10);

                chanceOfHit -= kModifierPerBallFightingSkillLevel[skillLevel];

                // Counts matching traits rather than stopping at the first, so a thrower with
                // three listed traits gets three times kModifierPerPositiveTrait.
                int positiveCount = 0;

                foreach (TraitNames trait in SnowWaterFight.kPositiveTraits)
                {
                    if (traitManager.HasElement(trait))
                    {
                        positiveCount++;
                    }
                }

                chanceOfHit += kModifierPerPositiveTrait * positiveCount;

                // Checked on the target: each listed trait the target has adds the negative
                // per-trait modifier to the thrower's chance.
                int negativeCount = 0;

                foreach (TraitNames trait in SnowWaterFight.kNegativeTraits)
                {
                    if (victimTraitManager.HasElement(trait))
                    {
                        negativeCount++;
                    }
                }

                chanceOfHit += kModifierPerNegativeTrait * negativeCount;

                positiveCount = 0;

                foreach (BuffNames buff in SnowWaterFight.kPositiveBuffs)
                {
                    if (buffManager.HasElement(buff))
                    {
                        positiveCount++;
                    }
                }

                chanceOfHit += kModifierPerPositiveBuff * positiveCount;

                negativeCount = 0;

                foreach (BuffNames buff in SnowWaterFight.kNegativeBuffs)
                {
                    if (victimBuffManager.HasElement(buff))
                    {
                        negativeCount++;
                    }
                }

                chanceOfHit += kModifierPerNegativeBuff * negativeCount;

                // The SimBot bonus helps the thrower and, applied in reverse, protects a SimBot
                // target.
                if (Actor.IsSimBot)
                {
                    chanceOfHit += kModifierForSimBot;
                }

                if (targetSim.IsSimBot)
                {
                    chanceOfHit -= kModifierForSimBot;
                }

                return chanceOfHit;
            }

            /// <summary>
            /// Builds the projectile effect name from thrower age, target age on hits, fight type,
            /// jig size, direction and, on hits, height and ghost. For example, an adult hitting a
            /// child at Med height, throwing Left in a large snowball fight, gives
            /// "a2c_snowball_large_left_med"; the same throw missing gives "a_snowball_large_left".
            /// </summary>
            private string GetProjectileEffectString(Sim thrower, Sim targetSim, BallFightType ballFightType, ThrowHeight throwHeight, ThrowDirection throwDirection, bool isHit)
            {
                string effectString = string.Empty;

                effectString += (thrower.SimDescription.TeenOrAbove) ? "a" : "c";

                if (isHit)
                {
                    effectString += "2" + ((targetSim.SimDescription.TeenOrAbove) ? "a" : "c");
                }
                
                if (thrower.HasTrait(TraitNames.Insane))
                {
                    effectString += "_" + BallFightType.Waterballoon.ToString();
                }
                else
                {
                    effectString += "_" + ballFightType.ToString();
                }

                // version handled by whether the fight is a small arena fight
                effectString += "_" + ((Target is SnowWaterFightSmall) ? "small" : "large");

                effectString += "_" + throwDirection.ToString();

                if (isHit)
                {
                    effectString += "_" + throwHeight.ToString();

                    if (targetSim.IsGhostOrHasGhostBuff)
                    {
                        effectString += "_ghost";
                    }
                }

                return effectString.ToLower();
            }

            /// <summary>
            /// Impact effect name: "ballfighthit_ghost" for a ghost target, otherwise the
            /// lowercased fight type, for example "ballfighthit_snowball".
            /// </summary>
            private string GetHitEffectString(Sim thrower, Sim targetSim, BallFightType ballFightType, ThrowHeight throwHeight, ThrowDirection throwDirection)
            {
                string effectString = string.Empty;

                effectString = "ballfighthit";

                if (targetSim.IsGhostOrHasGhostBuff)
                {
                    effectString += "_ghost";
                }
                else
                {
                    effectString += "_" + ballFightType.ToString();
                }

                return effectString.ToLower();
            }

            /// <summary>
            /// Effect tint for a color name as an RGB vector, for example "orange" gives (1, 0.5,
            /// 0). Names not listed get black.
            /// </summary>
            private Vector3 GetBalloonColor(string balloonColor)
            {
                switch (balloonColor)
                {
                    case "blue":
                        return new Vector3(0f, 0f, 1f);
                    case "green":
                        return new Vector3(0f, 1f, 0f);
                    case "red":
                        return new Vector3(1f, 0f, 0f);
                    case "yellow":
                        return new Vector3(1f, 1f, 0f);
                    case "pink":
                        return new Vector3(1f, 0.5f, 0.75f);
                    case "orange":
                        return new Vector3(1f, 0.5f, 0f);
                    case "lightblue":
                        return new Vector3(0f, 1f, 1f);
                    case "purple":
                        return new Vector3(0.5f, 0f, 1f);
                    default:
                        return new Vector3(0f, 0f, 0f);
                }
            }

            /// <summary>
            /// Script event handler registered for dew throws: gives the target the buff whose
            /// index matched the thrown color.
            /// </summary>
            private void HitByDew(StateMachineClient sender, IEvent evt)
            {
                mTargetSim.BuffManager.AddElement(mDewBuff, Origin.None);
            }
        }

        /// <summary>
        /// The target's side of a throw. It is pushed by the Throw onto the target's queue and
        /// linked to it; it plays in the shared animation until the throw sets Finished, then
        /// applies hit outcomes and returns the sim to a Wait.
        /// </summary>
        public class SnowWaterFightCatch : Interaction<Sim, SnowWaterFight>, ISnowWaterFightInteraction
        {
            #region Factory object
            public class Definition : InteractionDefinition<Sim, SnowWaterFight, SnowWaterFightCatch>,
                Sim.IAskToJoinCustomName, Sim.IAskToJoinCustomTest
            {
                protected override bool Test(Sim a, SnowWaterFight target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                public string GetInteractionNameForJoin(IActor actor, IGameObject target, InteractionObjectPair iop)
                {
                    return LocalizeString(((actor as Sim).IsFemale), "AskToJoinPlay");
                }

                public bool AskToJoinTest(Sim actor, Sim target, InteractionObjectPair interaction, bool isAskToJoin)
                {
                    return SharedJoinTest(actor, target, interaction, isAskToJoin);
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();
            #endregion Factory object

            public override ThumbnailKey GetIconKey()
            {
                return Target.GetThumbnailKeyForInteraction();
            }

            /// <summary>
            /// Written by the linked Throw before the animation plays.
            /// </summary>
            public bool WasHit = false;
            private bool mWasJoin;

            /// <summary>
            /// Returns the DoLoop result when the sim continues or leaves through the game-over or
            /// push-failure branch. An early fallback returns the TryPushWaitInteraction result,
            /// and a SimBot short-out returns true.
            /// </summary>
            protected override bool Run()
            {
                if (!Target.IsSimAlreadyPlaying(Actor))
                {
                    mWasJoin = true;
                    SnowWaterFightWait routeToSlotSituation = SnowWaterFightWait.JoinSingleton.CreateInstance(Target, Actor, GetPriority(), Autonomous, CancellableByPlayer) as SnowWaterFightWait;
                    return TryPushAsContinuation(routeToSlotSituation);
                }

                // Without a linked throw there is nothing to sync with, so the sim goes straight
                // back to waiting.
                if (LinkedInteractionInstance == null)
                {
                    return TryPushWaitInteraction();
                }

                // Joins the throw's sync as the non-leading side; the Throw started it with
                // StartSync(true).
                if (!StartSync(false))
                {
                    return TryPushWaitInteraction();
                }

                StandardEntry(false);
                BeginCommodityUpdates();

                // Loops until an exit reason arrives, normally Finished from the Throw. It then
                // also waits, yielding each frame, while the partner's linked interaction still
                // runs and this actor has no Finished reason.
                bool successfulLoop = DoLoop(ExitReason.Default);

                Sim simOperatingOnInteraction = GetSyncTarget();

                if (simOperatingOnInteraction != null)
                {
                    while (!(InstanceActor.HasExitReason(ExitReason.Finished)) && simOperatingOnInteraction.InteractionQueue.IsRunning(LinkedInteractionInstance, true))
                    {
                        Simulator.Sleep(0);
                    }
                }

                EndCommodityUpdates(successfulLoop);
                StandardExit(false, false);

                WaitForSyncComplete();


                // A mummy that is hit gets Soaked. A SimBot that is hit can short out with chance
                // kChanceForSimBotToShortOut and leaves the fight. In the short-out case no Wait
                // is queued.
                if (WasHit)
                {
                    if (Actor.SimDescription.IsMummy)
                    {
                        Actor.BuffManager.AddElement(BuffNames.Soaked, Origin.None);
                    }
                    else if (Actor.IsSimBot && RandomUtil.RandomChance(SnowWaterFight.kChanceForSimBotToShortOut))
                    {
                        AnimateSim("Idle");
                        AnimateSim("Exit");
                        Target.QuitFight(Actor);
                        OccultFrankenstein.PushFrankensteinShortOut(Actor);
                        return true;
                    }
                }

                // The continuation inherits this catch's state machine, which came from the sim's
                // earlier Wait, so the idle animation continues without re-entering.
                SnowWaterFightWait wait = SnowWaterFightWait.ContinueSingleton.CreateInstance(Target, Actor, GetPriority(), Autonomous, CancellableByPlayer) as SnowWaterFightWait;
                wait.mCurrentStateMachine = mCurrentStateMachine;

                // The push is tried only if the game is not over and Finished is the only exit
                // reason. If any of the three checks fails, the sim plays Idle and Exit and
                // leaves.
                if ((Target.IsGameOver) || !Actor.OnlyHasExitReason(ExitReason.Finished) 
                    || !Actor.InteractionQueue.TryPushAsContinuation(this, wait))
                {
                    AnimateSim("Idle");
                    AnimateSim("Exit");
                    Target.QuitFight(Actor);
                }

                return successfulLoop;
            }

            /// <summary>
            /// Releases the lock set by the controller unless this run only redirected to a join.
            /// </summary>
            public override void Cleanup()
            {
                if (!mWasJoin)
                {
                    Target.LockedPlayers.Remove(Actor);
                }
                base.Cleanup();
            }

            /// <summary>
            /// Returns the sim to a Wait when Finished is its only exit reason. Otherwise, or when
            /// the push fails, it plays Idle and Exit and leaves the fight.
            /// </summary>
            private bool TryPushWaitInteraction()
            {
                bool result = true;

                if (!Actor.OnlyHasExitReason(ExitReason.Finished))
                {
                    result = false;
                }
                else
                {
                    SnowWaterFightWait continuation = SnowWaterFightWait.ContinueSingleton.CreateInstance(Target, Actor, GetPriority(), Autonomous, CancellableByPlayer) as SnowWaterFightWait;
                    continuation.mCurrentStateMachine = mCurrentStateMachine;
                    result = Actor.InteractionQueue.PushAsContinuation(continuation, false);
                }

                if (!result)
                {
                    AnimateSim("Idle");
                    AnimateSim("Exit");
                    Target.QuitFight(Actor);
                }
                return result;
            }
        }

        /// <summary>
        /// The menu entry that starts a fight at a terrain point or on an arena object. It offers
        /// one entry per fight type, lets the actor pick sims on that lot, places a jig unless an
        /// arena is used, and queues a join Wait for the actor and each pick.
        /// </summary>
        public class PlayWith : InteractionGameObjectHit<Sim, GameObject>
        {
            /// <summary>
            /// A sim can take part in a dew fight only if a curious dew recipe exists, the sim can
            /// consume it, and the sim is older than a toddler.
            /// </summary>
            public static bool CanPlayDewFight(Sim sim)
            {
                AlchemyRecipe dewRecipe = AlchemyRecipe.GetFirstCuriousDewRecipe();

                if (dewRecipe == null)
                {
                    return false;
                }

                if (!dewRecipe.CanSimConsumeAlchemyRecipe(sim))
                {
                    return false;
                }

                if (sim.SimDescription.ToddlerOrBelow)
                {
                    return false;
                }

                return true;
            }

            // As of EP 19 we have to check the CAP system to see if players
            // have the ability to pay dew fight. If we don't, then we just
            // hide the dew fight option.
            public class Definition : InteractionDefinition<Sim, GameObject, PlayWith>, IRequiresCheckinTerrainInteraction
            {
                /// <summary>
                /// Picker row limit when no arena is involved: eight players minus the actor gives
                /// seven.
                /// </summary>
                private const int kMaxNumPlayers = 8;
                public BallFightType FightType;
                private Vector3 mHitPosition;

                public Definition() { }
                public Definition(BallFightType fightType)
                {
                    FightType = fightType;
                }

                /// <summary>
                /// Terrain check run before the per-sim Test. Object hits must be an arena. Terrain
                /// hits are rejected on rock, sand, roof, pool, shore, ocean or stream surfaces, on
                /// world lots, and at unroutable points; any pool at the floor level is also
                /// rejected.
                /// </summary>
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!Terrain.GoHere.SharedGoHereTests(ref parameters))
                    {
                        return InteractionTestResult.GenericFail;
                    }

                    GameObjectHitType gameObjectHitType = parameters.Hit.mType;
                    // The hit point is kept in the definition because the per-sim Test reads it to
                    // find the lot's sims.
                    mHitPosition = parameters.Hit.mPoint;

                    if (gameObjectHitType == GameObjectHitType.Object)
                    {
                        if (!(parameters.Target is SnowWaterFightArena))
                        {
                            return InteractionTestResult.GenericBlocked;
                        }
                    }
                    else
                    {
                        switch (gameObjectHitType)
                        {
                            case GameObjectHitType.Terrain_Rock:
                            case GameObjectHitType.Terrain_Sand:
                            case GameObjectHitType.Terrain_Roof:
                            case GameObjectHitType.Terrain_Pool:
                            case GameObjectHitType.Terrain_Shore:
                            case GameObjectHitType.Terrain_Ocean:
                            case GameObjectHitType.Terrain_Stream:
                            {
                                return InteractionTestResult.Gen_BadTerrainType;
                            }
                        }

                        Lot lotAtPoint = LotManager.GetLotAtPoint(mHitPosition);
                        if ((lotAtPoint != null) && (lotAtPoint.IsWorldLot))
                        {
                            return InteractionTestResult.Gen_BadTerrainType;
                        }

                        Route route = parameters.Actor.CreateRoute();
                        if (!route.IsPointRoutable(mHitPosition))
                        {
                            return InteractionTestResult.Gen_BadTerrainType;
                        }
                    }

                    LotLocation surfaceLevel = LotLocation.Invalid;
                    ulong lotLocationAtFloor = World.GetLotLocationAtFloor(mHitPosition, ref surfaceLevel);

                    if (World.HasPool(lotLocationAtFloor, surfaceLevel))
                    {
                        return InteractionTestResult.Gen_BadTerrainType;
                    }

                    return base.Test(ref parameters, ref greyedOutTooltipCallback);
                }

                /// <summary>
                /// Returns false silently for a missing content pack, a nearly full arena, no snow,
                /// or a dew fight outside a utopia world or with an actor who cannot play it. It
                /// shows a tooltip for thin snow and when nobody on the lot can be invited.
                /// </summary>
                protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // disable the fight if the content pack is missing.
                    if (!GameUtils.IsInstalled(kEPVersions[(int)FightType]))
                    {
                        return false;
                    }

                    SnowWaterFightArena arena = target as SnowWaterFightArena;
                    int numSlotsUnoccupied;
                    if (arena != null)
                    {
                        numSlotsUnoccupied = (arena.MaxNumberOfPlayers - arena.NumPlayers);
                        // The actor plus at least one invitee need two free slots.
                        if (numSlotsUnoccupied < 2)
                        {
                            return false;
                        }
                    }

                    // With seasons enabled, a snowball fight needs deep snow. Thin snow shows a
                    // tooltip; no snow hides the entry without one.
                    if ((SeasonsManager.Enabled) && (FightType == BallFightType.Snowball))
                    {
                        SnowLevel currentSnowLevel = SeasonsManager.CurrentSnowLevel;
                        if (currentSnowLevel != SnowLevel.Deep)
                        {
                            if (currentSnowLevel != SnowLevel.None)
                            {
                                greyedOutTooltipCallback = CreateTooltipCallback(
                                    Localization.LocalizeString(a.IsFemale, "Gameplay/Actors/Sim:InteractionDisabledSnowLevelTooThin", new object[0]));
                            }
                            return false;
                        }
                    }

                    if (FightType == BallFightType.Dew)
                    {
                        // Disable the interaction if we are not in a utopian world
                        if (!CauseEffectService.IsUtopiaWorld)
                        {
                            return false;
                        }

                        if (!CanPlayDewFight(a))
                        {
                            return false;
                        }
                    }

                    // Candidates come from the lot at the stored hit point, using the same CanPlay
                    // rules as the picker.
                    List<Sim> possiblePlayers = GetPossiblePlayers(a, LotManager.GetLotAtPoint(mHitPosition));

                    if (possiblePlayers.Count == 0)
                    {
                        greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString(a.IsFemale, "NoOneToInvite"));
                        return false;
                    }

                    return true;
                }

                /// <summary>
                /// Expands the single registered entry into one entry per fight type. Each entry's
                /// Test then decides whether it shows.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, GameObject target, List<InteractionObjectPair> results)
                {
                    results.Add(new InteractionObjectPair(new Definition(BallFightType.Waterballoon), iop.Target));
                    results.Add(new InteractionObjectPair(new Definition(BallFightType.Snowball), iop.Target));
                    results.Add(new InteractionObjectPair(new Definition(BallFightType.Dew), iop.Target));
                }

                /// <summary>
                /// The menu text follows the definition's fight type; water balloon is the default
                /// case.
                /// </summary>
                protected override string GetInteractionName(Sim actor, GameObject target, InteractionObjectPair iop)
                {
                    if (FightType == BallFightType.Snowball)
                    {
                        return LocalizeString(actor, "PlayWithSnowballFight");
                    }
                    else if (FightType == BallFightType.Dew)
                    {
                        return LocalizeString(actor, "PlayWithDewFight");
                    }
                    else
                    {
                        return LocalizeString(actor, "PlayWithWaterballoonFight");
                    }
                }

                /// <summary>
                /// Lists the lot's eligible sims in the picker. The row limit leaves one slot for
                /// the actor: on an arena with MaxNumberOfPlayers 4 and one player seated, two sims
                /// can be picked.
                /// </summary>
                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<TabInfo> listObjs, out List<HeaderInfo> headers, out int NumSelectableRows)
                {
                    Lot lot = LotManager.GetLotAtPoint(parameters.Hit.mPoint);
                    Sim actor = (Sim)parameters.Actor;

                    List<Sim> possiblePlayers = GetPossiblePlayers(actor, lot);

                    SnowWaterFightArena arena = parameters.Target as SnowWaterFightArena;

                    NumSelectableRows = (arena != null) ? (arena.MaxNumberOfPlayers - arena.NumPlayers - 1) : ((kMaxNumPlayers - 1));
                    PopulateSimPicker(ref parameters, out listObjs, out headers, possiblePlayers, false);
                }

                private bool DoesPossiblePlayerExist(Sim actor, Lot lotToCheck)
                {
                    IEnumerable<Sim> sims = lotToCheck.GetSims();

                    foreach (Sim sim in sims)
                    {
                        if (CanPlay(sim, actor))
                        {
                            return true;
                        }
                    }

                    return false;
                }

                /// <summary>
                /// Collects every sim on the lot that passes CanPlay for this actor and fight type.
                /// </summary>
                private List<Sim> GetPossiblePlayers(Sim actor, Lot lotToCheck)
                {
                    List<Sim> possiblePlayers = new List<Sim>();

                    IEnumerable<Sim> sims = lotToCheck.GetSims();

                    foreach (Sim sim in sims)
                    {
                        if (CanPlay(sim, actor))
                        {
                            possiblePlayers.Add(sim);
                        }
                    }

                    return possiblePlayers;
                }

                /// <summary>
                /// A sim is invited only if it is not the actor, is not already in a fight
                /// interaction, passes both stress tests, is not pregnant, is a child or older, and
                /// for dew fights passes CanPlayDewFight.
                /// </summary>
                private bool CanPlay(Sim s, Sim actor)
                {
                    if (s == actor)
                    {
                        return false;
                    }

                    if (s.InteractionQueue.HasInteractionOfType(SnowWaterFightThrow.Singleton) ||
                        s.InteractionQueue.HasInteractionOfType(SnowWaterFightCatch.Singleton) ||
                        s.InteractionQueue.HasInteractionOfType(SnowWaterFightWait.Singleton))
                    {
                        return false;
                    }

                    if (s.MoodManager.StressInteractionTest() || s.Motives.StressInteractionTest())
                    {
                        return false;
                    }

                    if (s.SimDescription.IsPregnant)
                    {
                        return false;
                    }

                    if ((FightType == BallFightType.Dew) && !CanPlayDewFight(s))
                    {
                        return false;
                    }

                    return s.SimDescription.ChildOrAbove;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Same icon lookup as GetThumbnailKeyForInteraction, but keyed by the definition's
            /// fight type, because no fight object exists yet.
            /// </summary>
            public override ThumbnailKey GetIconKey()
            {
                Definition def = InteractionDefinition as Definition;
                int fightType = (int)def.FightType;

                return new ThumbnailKey(
                    ResourceKey.CreatePNGKey(kIcons[fightType], ResourceUtils.ProductVersionToGroupId(kEPVersions[fightType])),
                    ThumbnailSize.Large);
            }

            /// <summary>
            /// Does nothing unless at least one sim was picked. An invalid hit point falls back to
            /// the actor's position for placement. Returns false only when no jig could be placed.
            /// </summary>
            protected override bool Run()
            {
                if ((SelectedObjects != null) && (SelectedObjects.Count > 0))
                {
                    Definition def = InteractionDefinition as Definition;
                    SnowWaterFight waterFight = Target as SnowWaterFightArena;
                    if (waterFight == null)
                    {
                        // A non-arena target gets a new jig near the hit point. An arena is reused
                        // and switched to this fight type.
                        waterFight = CreateAndPlaceFightArea((Hit.mPoint == Vector3.Invalid) ? Actor.Position : Hit.mPoint, def.FightType);
                    }
                    else
                    {
                        waterFight.CurrBallFightType = def.FightType;
                    }

                    if (waterFight == null)
                    {
                        Actor.ShowTNSIfSelectable(TNSNames.BallFightCantPlaceJigTNS);
                        return false;
                    }

                    // Counts how many join Waits were queued: the actor's as a continuation, and
                    // each pick's with AddNext.
                    int numSuccessfulCalls = 0;

                    SnowWaterFightWait routerSituation = SnowWaterFightWait.JoinSingleton.CreateInstance(waterFight, Actor, GetPriority(), Autonomous, CancellableByPlayer) as SnowWaterFightWait;

                    if (TryPushAsContinuation(routerSituation))
                    {
                        numSuccessfulCalls++;
                    }

                    foreach (object o in SelectedObjects)
                    {
                        Sim actor = o as Sim;
                        routerSituation = SnowWaterFightWait.JoinSingleton.CreateInstance(waterFight, actor, GetPriority(), Autonomous, CancellableByPlayer) as SnowWaterFightWait;
                        if (actor.InteractionQueue.AddNext(routerSituation))
                        {
                            numSuccessfulCalls++;
                        }
                    }

                    // If no one could be queued, remove the new jig so it does not linger unused.
                    // An arena is never removed here.
                    if ((numSuccessfulCalls == 0) && !(waterFight is SnowWaterFightArena))
                    {
                        waterFight.Destroy();
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Immediate interaction on another player in the same fight. It sets that player as the
        /// fight's TargetedPlayer, which steers the controller's throws toward them.
        /// </summary>
        public class TargetPlayer : ImmediateInteraction<Sim, Sim>
        {
            public class Definition : ImmediateInteractionDefinition<Sim, Sim, TargetPlayer>
            {
                /// <summary>
                /// Requires the actor's head interaction to target a fight object that the target
                /// sim is using, and at least three players so there is a choice of target. On an
                /// arena the partner sitting two slots away among four cannot be targeted; for
                /// example, the player in slot 1 cannot target slot 3.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (a == target)
                    {
                        return false;
                    }

                    InteractionInstance bffInteraction = a.InteractionQueue.GetHeadInteraction();

                    if (bffInteraction == null)
                    {
                        return false;
                    }

                    SnowWaterFight bffHobbyDude = bffInteraction.Target as SnowWaterFight;

                    if (bffHobbyDude == null)
                    {
                        return false;
                    }

                    if (!bffHobbyDude.IsActorUsingMe(target))
                    {
                        return false;
                    }

                    if (bffHobbyDude.NumPlayers < 3)
                    {
                        return false;
                    }

                    if (bffHobbyDude is SnowWaterFightArena)
                    {
                        // don't allow targeting your partner.
                        // for all other fights, it's just back and forth
                        int oppositePlayerIndex = (bffHobbyDude.GetCurrentSlotOfPlayer(a) + 2) % 4;
                        if (bffHobbyDude.PlayerSlots[oppositePlayerIndex] == target)
                        {
                            return false;
                        }
                    }

                    return true;
                }

                /// <summary>
                /// Daredevil wording takes priority over Evil, which takes priority over the plain
                /// text.
                /// </summary>
                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    TraitManager traitManager = actor.TraitManager;

                    if (traitManager.HasElement(TraitNames.Daredevil))
                    {
                        return LocalizeString(actor, "TargetPlayerExtreme");
                    }

                    else if (traitManager.HasElement(TraitNames.Evil))
                    {
                        return LocalizeString(actor, "TargetPlayerEvil");
                    }

                    return LocalizeString(actor, "TargetPlayer");
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Finds the fight object from the first interaction in the target's queue that targets
            /// one. It sets the target, restarts the throw count, and shows a speech balloon with
            /// the target's thumbnail over the actor. Returns false if no such interaction is
            /// queued.
            /// </summary>
            protected override bool Run()
            {
                SnowWaterFight bffHobbyDude = null;

                foreach (InteractionInstance interaction in Target.InteractionQueue.InteractionList)
                {
                    bffHobbyDude = interaction.Target as SnowWaterFight;

                    if (bffHobbyDude != null)
                    {
                        break;
                    }
                }
                
                if (bffHobbyDude != null)
                {
                    bffHobbyDude.TargetedPlayer = Target;
                    bffHobbyDude.mTargetedThrows = 0;

                    ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.BalloonData(Target.GetThumbnailKey());

                    balloonData.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;

                    Actor.ThoughtBalloonManager.ShowBalloon(balloonData);

                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Controller tick, once per sim minute from the alarm. It ends the game when it is over or
        /// when the fight cannot continue, then queues at most one throw for each free seated sim.
        /// A thrower's target cannot throw in the same tick.
        /// </summary>
        private void ControllerCallback()
        {
            if (IsGameOver)
            {
                DoEndOfGame();
                return;
            }

            // Frees slots whose sims are no longer in a fight interaction, before any counting.
            ValidatePlayers();

            // With one player or none seated: if more sims are on the reference list than are
            // seated, the fight waits for them, and a lone player counts toward
            // kWaitForJoinsThreshold. When the reference list holds no more than the seated
            // players, the game ends now.
            if (NumPlayers <= 1)
            {
                if (ReferenceList.Count > NumPlayers)
                {
                    if (NumPlayers == 1) 
                    {
                        mWaitForJoinsCounter++;
                        if (mWaitForJoinsCounter >= SnowWaterFight.kWaitForJoinsThreshold)
                        {
                            DoEndOfGame();
                        }
                    }
                    return;
                }
                DoEndOfGame();
                return;
            }

            // Two or more players reset the lone-player timeout.
            mWaitForJoinsCounter = 0;

            // Eligible sims are seated, have no exit reason, are not locked and have no pending
            // move. Each maps to its slot.
            Utilities.PairedListDictionary<Sim, int> eligibleSims = new Utilities.PairedListDictionary<Sim, int>();

            for (int i = 0; i < PlayerSlots.Length; i++)
            {
                Sim sim = PlayerSlots[i];
                if (sim != null && !sim.HasExitReason() && !LockedPlayers.Contains(sim) && !PlayersWhoShouldMove.ContainsKey(sim))
                {
                    eligibleSims.Add(sim, i);
                }
            }

            if (eligibleSims.Count == 0)
            {
                return;
            }

            // When a player is targeted, eligible sims in the three slots that can reach it are
            // collected here. Because throw reach is mutual, the target's own row of
            // sSlotDirectionInfo gives exactly those slots.
            Utilities.PairedListDictionary<Sim, int> priorityTargetedSims = new Utilities.PairedListDictionary<Sim, int>();

            if (TargetedPlayer != null)
            {
                int slotOfTarget = GetCurrentSlotOfPlayer(TargetedPlayer);

                foreach (ThrowDirection throwDir in Enum.GetValues(typeof(ThrowDirection)))
                {
                    int opposingSlot = GetOpposingSlotNumberByDirection(slotOfTarget, throwDir);

                    if (opposingSlot != -1)
                    {
                        Sim opposingPlayer = PlayerSlots[opposingSlot];

                        if (eligibleSims.ContainsKey(opposingPlayer))
                        {
                            priorityTargetedSims.Add(opposingPlayer, GetCurrentSlotOfPlayer(opposingPlayer));
                        }
                    }
                }
            }

            // Each pass draws one thrower at random, first from the priority list and then from
            // the rest, and removes it so it is considered only once per tick.
            while (eligibleSims.Count > 0)
            {
                KeyValuePair<Sim, int> sim;
                Sim selectedSim;
                int selectedSimSlot;

                if (priorityTargetedSims.Count > 0)
                {
                    sim = RandomUtil.GetRandomKeyValuePairFromPairedListDictionary(priorityTargetedSims);
                    selectedSim = sim.Key;
                    selectedSimSlot = sim.Value;
                    priorityTargetedSims.Remove(selectedSim);
                    eligibleSims.Remove(selectedSim);
                }
                else
                {
                    sim = RandomUtil.GetRandomKeyValuePairFromPairedListDictionary(eligibleSims);
                    selectedSim = sim.Key;
                    selectedSimSlot = sim.Value;
                    eligibleSims.Remove(selectedSim);
                }
                
                // The throw is queued after this interaction, and its state machine becomes the
                // throw's wait machine; a sim with nothing running is skipped.
                InteractionInstance headInteraction = selectedSim.InteractionQueue.GetCurrentInteraction();

                if (headInteraction == null)
                {
                    continue;
                }

                // first for once you send a throw random dude, send a throw random dude that is opposite of chosen guy
                // to make it so that throws you get, you might throw back
                List<ThrowInfo> potentialTargets = new List<ThrowInfo>();

                // Counts every occupied slot in reach, busy or not. Zero means the sim is
                // isolated, which leads to a move or game over below.
                int numActualTargets = 0;

                // Only free opponents in reach are throw candidates, using the same exclusion
                // rules as the eligibility list.
                foreach (ThrowDirection throwDir in Enum.GetValues(typeof(ThrowDirection)))
                {
                    int opposingSlot = GetOpposingSlotNumberByDirection(selectedSimSlot, throwDir);

                    if (opposingSlot != -1)
                    {
                        Sim opposingDude = PlayerSlots[opposingSlot];

                        if (opposingDude != null)
                        {
                            numActualTargets++;
                            if (!(opposingDude.HasExitReason()) && !LockedPlayers.Contains(opposingDude) && !PlayersWhoShouldMove.ContainsKey(opposingDude))
                            {
                                potentialTargets.Add(new ThrowInfo(opposingDude, throwDir, opposingSlot));
                            }
                        }
                    }
                }

                if (potentialTargets.Count > 0)
                {
                    StateMachineClient currentStateMachine = headInteraction.mCurrentStateMachine;

                    if ((headInteraction != null) && (currentStateMachine != null))
                    {
                        ThrowInfo targetInfo = default(ThrowInfo);
                        bool foundTarget = false;
                        // While the target's throw count is below kNumTargetedThrows, a thrower
                        // that can reach the target throws at it. At the limit the target is
                        // dropped and this throw picks at random.
                        if (TargetedPlayer != null)
                        {
                            if (mTargetedThrows >= SnowWaterFight.kNumTargetedThrows)
                            {
                                TargetedPlayer = null;
                                mTargetedThrows = 0;
                            }
                            else
                            {
                                foreach (ThrowInfo potentialTarget in potentialTargets)
                                {
                                    if (potentialTarget.TargetSim == TargetedPlayer)
                                    {
                                        foundTarget = true;
                                        targetInfo = potentialTarget;
                                        break;
                                    }
                                }
                            }
                        }
                        if (!foundTarget)
                        {
                            targetInfo = RandomUtil.GetRandomObjectFromList(potentialTargets);
                        }

                        Sim targetSim = targetInfo.TargetSim;

                        // The throw carries the target, direction and the thrower's current state
                        // machine, and takes its priority, autonomy and cancel flags from the
                        // interaction it follows.
                        SnowWaterFightThrow.Definition throwDef = new SnowWaterFightThrow.Definition(targetSim, targetInfo.ThrowDir, headInteraction.mCurrentStateMachine);
                        InteractionInstance interactionInstance = throwDef.CreateInstance(this, selectedSim, headInteraction.GetPriority(), headInteraction.Autonomous, headInteraction.CancellableByPlayer);

                        interactionInstance.mCurrentStateMachine = headInteraction.mCurrentStateMachine;

                        // we are going to try to do our action before the opposing player since we are following their head ins, 
                        // meaning if the throw fails, then we still throw first and likely spare the balloons
                        // IMPORTANT NOTE: what you think the game might do if you try to push after a finished exit, could happen without you knowing!
                        if (selectedSim.InteractionQueue.TryPushAsContinuation(headInteraction, interactionInstance))
                        {
                            // we successfully queued up the following interaction, now lets try to push whatever we moved in the direction of.

                            // don't let the other player throw!
                            eligibleSims.Remove(targetSim);
                            // The chosen target is also dropped from the priority list so it
                            // cannot become a thrower later in this tick.
                            priorityTargetedSims.Remove(targetSim);

                            // Both sims stay locked until their next Wait reaches Idle or the
                            // Throw and Catch clean up.
                            LockedPlayers.Add(selectedSim);
                            LockedPlayers.Add(targetSim);

                            // next lets clear out our own head interactions so our throw finishes

                            selectedSim.AddExitReason(ExitReason.Finished);

                            // After one throw at the target has been queued, the remaining
                            // priority throwers return to the general random pool.
                            if (foundTarget)
                            {
                                priorityTargetedSims.Clear();
                            }
                        }
                    }
                }
                else
                {
                    // we have no one to throw at

                    if (numActualTargets == 0)
                    {
                        // have no targets since they are gone to a new fight for some reason, just try to move over one.
                        if (!IsArena)
                        {
                            // The random direction is used only if that neighbor slot is empty and
                            // no other sim has already claimed it this tick; otherwise the sim
                            // stays put until a later tick.
                            MoveDirection decision = (MoveDirection)RandomUtil.GetInt(0, 1);

                            int newSlot = GetAdjacentSlotByDirection(selectedSimSlot, decision);
                            if (PlayerSlots[newSlot] == null && !PlayersWhoShouldMove.Values.Contains(newSlot))
                            {
                                PlayersWhoShouldMove.Add(selectedSim, newSlot);
                            }
                        }
                        else
                        {
                            // In an arena an isolated player ends the match instead of moving. In
                            // this class the IsGameOver setter ignores the value.
                            IsGameOver = true;
                        }
                    }
                }
            }
        }
        #endregion

		#region Unknown

        /// <summary>
        /// A seated sim whose head interaction is not a fight interaction (Wait, Throw or Catch)
        /// has left or been pulled away, so its slot is freed. Null slots are simply set to null
        /// again.
        /// </summary>
        private void ValidatePlayers()
        {
            for (int i = 0; i < PlayerSlots.Length; i++)
            {
                bool foundInvalidPlayer = false;

                Sim slot = PlayerSlots[i];

                if (slot == null)
                {
                    foundInvalidPlayer = true;
                }
                else
                {
                    InteractionQueue interactionQueue = slot.InteractionQueue;

                    ISnowWaterFightInteraction interaction = null;

                    if (interactionQueue != null)
                    {
                        interaction = interactionQueue.GetHeadInteraction() as ISnowWaterFightInteraction;

                    }

                    if ((interactionQueue == null) || (interaction == null))
                    {
                        foundInvalidPlayer = true;
                    }
                }

                if (foundInvalidPlayer)
                {
                    PlayerSlots[i] = null;
                }
            }
        }

        /// <summary>
        /// Hook for arena subclasses, called from Throw.Run on each hit while the game is not over.
        /// It does nothing here.
        /// </summary>
        protected virtual void DoScoring(Sim actor)
        {
        }

        /// <summary>
        /// Sets Finished on every seated sim so their Wait loops end. In Wait.Run the Finished
        /// reason alone does not keep them in the fight, because no throw or catch is queued next,
        /// so they leave. The object is then destroyed, and Dispose removes the controller alarm.
        /// </summary>
        protected virtual void DoEndOfGame()
        {
            foreach (Sim sim in PlayerSlots)
            {
                if (sim != null)
                {
                    sim.AddExitReason(ExitReason.Finished);
                }
            }
            Destroy();
        }

        /// <summary>
        /// The object can be picked up only when every slot is empty.
        /// </summary>
        public override bool HandToolAllowUserPickup()
        {
            return NumPlayers == 0;
        }

        /// <summary>
        /// Removes the controller alarm so it cannot fire after the object is gone.
        /// </summary>
        public override void Dispose()
        {
            if (ControllerRepeatingAlarm != AlarmHandle.kInvalidHandle)
            {
                RemoveAlarm(ControllerRepeatingAlarm);
                ControllerRepeatingAlarm = AlarmHandle.kInvalidHandle;
            }
            base.Dispose();
        }

        /// <summary>
        /// A reset destroys temporary jigs. An arena is kept and only gets the base reset.
        /// </summary>
        protected override void DoReset(ResetInformation resetInformation)
        {
            if (!(this is SnowWaterFightArena))
            {
                Destroy();
            }
            base.DoReset(resetInformation);
        }

        /// <summary>
        /// Non-arena jigs show the icon of their current fight type. An arena keeps its own
        /// thumbnail.
        /// </summary>
        public override ThumbnailKey GetThumbnailKey()
        {
            if (!IsArena)
            {
                int fightType = (int)CurrBallFightType;

                return new Sims3.SimIFace.ThumbnailKey(Sims3.SimIFace.ResourceKey.CreatePNGKey(
                    SnowWaterFight.kIcons[fightType],
                    Sims3.SimIFace.ResourceUtils.ProductVersionToGroupId(SnowWaterFight.kEPVersions[fightType])),
                    Sims3.SimIFace.ThumbnailSize.Large);
            }
            else
            {
                return base.GetThumbnailKey();
            }
        }

		#endregion
    }
}

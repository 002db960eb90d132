/*
 * Shared base for performer services such as the magician. It sets up the NPC's properties and
 * traits, creates the PerformerSituation that runs a show with the subclass's jig, routing slot
 * and trick situation, and picks where on a lot a show should happen. Subclasses supply
 * PerformerTuning, GetTrickSituation, JigName and TargetRoutingSlot. The static helpers find a
 * Sim's performer situation and add or remove watchers on it, doing nothing when the Sim has none.
 * The tunables give watch radii, show, job and attention lengths, and audience reaction settings.
 */
using System.Collections.Generic;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using TraitNames = Sims3.Gameplay.ActorSystems.TraitNames;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Interfaces;
using S3SL = Sims3.SimIFace.CAS;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.SimIFace;
using Sims3.Metadata;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.UI;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;

namespace Sims3.Gameplay.Services
{
    public abstract class PerformerBase : OneShotService
    {
        [Tunable]
        public static ServiceSituation.Tuning kResidentialLotSituationTuning = new ServiceSituation.Tuning();

        [Tunable]
        public static ServiceSituation.Tuning kCommunityLotSituationTuning = new ServiceSituation.Tuning();

        [Tunable]
        private static ServiceTuning kServiceTuning = new ServiceTuning();

        /// <summary>
        /// Per-performer trait setup read by SetTraits. It holds fixed traits, hidden traits, and a
        /// pool from which kNumberOfRandomTraitsToAssign distinct traits are drawn.
        /// </summary>
        public class PerformerServiceTuning
        {
            public int kNumberOfRandomTraitsToAssign;
            public TraitNames[] kInitialTraits = new TraitNames[0];
            public TraitNames[] kInitialHiddenTraits = new TraitNames[0];
            public TraitNames[] kPossibleRandomTraits = new TraitNames[0];
        }


        /// <summary>
        /// Watch distance bounds. DoTrickSituation also uses kWatchMaxRadius as the radius for
        /// counting nearby Sims as audience.
        /// </summary>
        [Tunable]
        public static float kWatchMinRadius = 2f;
        [Tunable]
        public static float kWatchMaxRadius = 6f;
        [Tunable]
        public static int kWatchConeAngle = 170;
        [Tunable]
        public static int kReactionStaggerTimeInSimSeconds = 7;

        [Tunable]
        public static int kMinimumNumberOfSimsOnLotToAutonomouslyStartShow = 5;
        [Tunable]
        public static float kShowLengthMinInMinutes = 60f;
        [Tunable]
        public static float kShowLengthMaxInMinutes = 120f;

        [Tunable]
        public static float kWatcherAttentionSpanMinInMinutes = 5f;
        [Tunable]
        public static float kWatcherAttentionSpanMaxInMinutes = 90f;

        /// Lower bound on the amount of time in minutes that the job will last.
        [Tunable]
        public static float kJobLengthMinInMinutes = 120f;
        /// Upper bound on the amount of time in minutes that the job will last.
        [Tunable]
        public static float kJobLengthMaxInMinutes = 240f;

        [Tunable]
        public static ReactionBroadcasterParams kWatchShowBroadcaster = new ReactionBroadcasterParams();

        protected override ServiceTuning Tuning => kServiceTuning;
        public abstract PerformerServiceTuning PerformerTuning { get; }
        /// <summary>
        /// Priority used for the performer interactions here. DoTrickSituation treats anything
        /// queued at or above it as keeping the worker busy.
        /// </summary>
        public static readonly InteractionPriority InteractionPriority = new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior);

        protected override ServiceSituation InternalCreateSituation(Lot assignedLot, Sim createdSim, int cost, ObjectGuid requestingSim)
        {
            // Passes the subclass's JigName and TargetRoutingSlot to the new situation, so each
            // performer gets its own staging.
            return new PerformerSituation(this, assignedLot, createdSim, cost, JigName, TargetRoutingSlot);
        }

        public abstract Situation GetTrickSituation(Situation parent);
        public abstract string JigName { get; }
        public abstract Slot TargetRoutingSlot { get; }

        /// <summary>
        /// Picks a show spot by working down a list of choices and returning the first point the
        /// actor can safely route to. On a residential lot, it groups awake Sims other than the
        /// actor by room and picks the room with the most. Both actor and lot must be non-null,
        /// because every path uses them.
        /// </summary>
        public static Vector3 GetPositionForShow(Sim actor, Lot lot)
        {
            if (lot.IsResidentialLot)
            {
                List<Sim> list;
                Dictionary<int, List<Sim>> dictionary = new Dictionary<int, List<Sim>>();
                LotLocation loc = LotLocation.Invalid;
                int num = -1;
                int num2 = 0;
                foreach (Sim sim in lot.GetSims())
                {
                    if (!sim.IsSleeping && actor != sim)
                    {
                        int roomId = sim.RoomId;
                        if (!dictionary.TryGetValue(roomId, out list))
                        {
                            dictionary[roomId] = list = new List<Sim>();
                        }
                        list.Add(sim);
                        // The strict greater-than keeps the first room to reach a count. For
                        // example, if rooms A and B both end with two Sims and A reached two
                        // first, A is chosen.
                        if (list.Count > num2)
                        {
                            num = roomId;
                            num2 = list.Count;
                        }
                    }
                }
                if (num2 > 0)
                {
                    list = dictionary[num];
                    // Example: with three Sims in the chosen room, their average position is tried
                    // first. If that point lies in another room or is not routable, the first Sim
                    // is dropped and the average of the other two is tried, until one Sim is left.
                    while (list.Count > 1)
                    {
                        Vector3 point = Vector3.Zero;
                        foreach (Sim sim2 in list)
                        {
                            point += sim2.Position;
                        }
                        point /= (float)list.Count;
                        World.GetLotLocation(point, ref loc);
                        // An average of positions can fall outside the room the Sims are in, hence
                        // the room check.
                        if (loc.mRoom == num)
                        {
                            if (actor.IsPointInLotSafelyRoutable(lot, point))
                            {
                                return point;
                            }
                        }
                        list.RemoveAt(0);
                    }
                    // With one Sim left, the code tries a spot 2 units in front of them, then
                    // their own position.
                    Vector3 b = list[0].Position + (list[0].ForwardVector * 2f);
                    World.GetLotLocation(b, ref loc);
                    if (loc.mRoom == num)
                    {
                        if (actor.IsPointInLotSafelyRoutable(lot, b))
                        {
                            return b;
                        }
                    }
                    if (actor.IsPointInLotSafelyRoutable(lot, list[0].Position))
                    {
                        return list[0].Position;
                    }
                }
            }
            // Fallbacks for community lots, or when no residential spot worked. The first is the
            // average position of park objects. The second is the average of every Sim on the lot,
            // this time with no filtering for sleep or for the actor.
            IGameObject[] objects = Queries.GetObjects<IParkObject>(lot);
            if (objects.Length > 0)
            {
                Vector3 item = Vector3.Zero;
                foreach (IGameObject obj6 in objects)
                {
                    item += obj6.Position;
                }
                item /= (float)objects.Length;
                if (actor.IsPointInLotSafelyRoutable(lot, item))
                {
                    return item;
                }
            }
            objects = Queries.GetObjects<Sim>(lot);
            if (objects.Length > 0)
            {
                Vector3 vector3 = Vector3.Zero;
                foreach (IGameObject obj7 in objects)
                {
                    vector3 += obj7.Position;
                }
                vector3 /= (float)objects.Length;
                if (actor.IsPointInLotSafelyRoutable(lot, vector3))
                {
                    return vector3;
                }
            }
            IGameObject frontDoor = null;
            try
            {
                // The object handed back is destroyed in the finally block after its position is
                // read, on every path. Vector3.Zero is returned when no point near the front door
                // is found.
                if (actor.FindRoutablePointInsideNearFrontDoor(lot, out frontDoor))
                {
                    return frontDoor.Position;
                }
                return Vector3.Zero;
            }
            finally
            {
                if (frontDoor != null)
                {
                    frontDoor.Destroy();
                }
            }
        }

        /// <summary>
        /// The performer's motives do not decay. The NPC can be married and contacted, shows
        /// socials, and can be killed while on the job.
        /// </summary>
        protected override void SetServiceNPCProperties(SimDescription simDescription)
        {
            simDescription.MotivesDontDecay = true;
            simDescription.CanBeKilledOnJob = true;
            simDescription.ShowSocialsOnSim = true;
            simDescription.Marryable = true;
            simDescription.Contactable = true;
        }

        /// <summary>
        /// Traits are added in order: fixed traits, then hidden traits, then random traits drawn
        /// from a copy of the pool.
        /// </summary>
        protected override void SetTraits(SimDescription simDescription)
        {
            TraitNames[] kInitialTraits = PerformerTuning.kInitialTraits;
            for (int i = 0; i < kInitialTraits.Length; i++)
            {
                simDescription.TraitManager.AddElement(kInitialTraits[i]);
            }
            TraitNames[] kInitialHiddenTraits = PerformerTuning.kInitialHiddenTraits;
            for (int j = 0; j < kInitialHiddenTraits.Length; j++)
            {
                simDescription.TraitManager.AddHiddenElement(kInitialHiddenTraits[j]);
            }
            List<TraitNames> list = new List<TraitNames>();
            list.AddRange(PerformerTuning.kPossibleRandomTraits);
            // Removing each pick from the copied pool means no random trait is drawn twice. For
            // example, a pool of 4 with a count of 2 gives 2 different traits.
            for (int k = 0; k < PerformerTuning.kNumberOfRandomTraitsToAssign; k++)
            {
                TraitNames randomObjectFromList = RandomUtil.GetRandomObjectFromList<TraitNames>(list);
                simDescription.TraitManager.AddElement(randomObjectFromList);
                list.Remove(randomObjectFromList);
            }
        }

        public override void UpdateCreatedSim(Sim sim)
        {
            base.UpdateCreatedSim(sim);
            // Gives the NPC the interaction through which it can start a show on its own. Firing
            // is also enabled for this NPC.
            sim.AddInteraction(PerformerSituation.AutonomouslyDecideToStartShow.Singleton, true);
            sim.CanBeFired = true;
        }

        /// <summary>
        /// Returns the first PerformerSituation on the Sim, or null if there is none. Target must
        /// be non-null.
        /// </summary>
        public static PerformerSituation GetSituation(Sim Target)
        {
            foreach (Situation situation in Target.Autonomy.SituationComponent.Situations)
            {
                if (situation is PerformerSituation)
                {
                    return (situation as PerformerSituation);
                }
            }
            return null;
        }

        /// <summary>
        /// Does nothing when Target has no performer situation. StopWatching below follows the same
        /// rule.
        /// </summary>
        internal static void StartWatching(Sim Target, Sim Actor)
        {
            PerformerSituation situation = GetSituation(Target);
            if (situation != null)
            {
                situation.AddWatcher(Actor);
            }
        }

        internal static void StopWatching(Sim Target, Sim Actor)
        {
            PerformerSituation situation = GetSituation(Target);
            if (situation != null)
            {
                situation.RemoveWatcher(Actor);
            }
        }

    }
}

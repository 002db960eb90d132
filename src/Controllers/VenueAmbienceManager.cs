/*
 * Plays crowd-size ambience sounds in the rooms of a bar venue lot, and runs the random kraken
 * attacks on boats that sit idle in deep water. VenueAmbienceManager keeps one RoomAmbience per
 * room id, counts the Sims added to and removed from each room, and swaps between a low, medium
 * and high loop as the count crosses the tunable thresholds. KrakenManager is a singleton driven
 * by a repeating alarm. On each tick it compares every boat's position with the one stored in its
 * TargetedBoat record and may show a swim-by effect or schedule an attack. The attack runs through
 * KrakenAttackOneShot and then KrakenHelper, which places a jig, may move the boat into position,
 * plays the kraken state machine and later destroys the kraken and the boat.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.UI;

namespace Sims3.Gameplay.Controllers
{
    /// <summary>
    /// A VenueAmbienceManager is an object that belongs to a lot and plays room ambience sounds in
    /// rooms. A lot can have multiple venue ambience managers, or no venue ambience managers.
    /// </summary>
    public class VenueAmbienceManager
    {
        /// <summary>
        /// AddSim and RemoveSim compare the room count with these thresholds using equality only.
        /// They should therefore be distinct and ascending, and no sound plays below the low
        /// threshold.
        /// </summary>
        [Tunable, TunableComment("Range: Positive integer. Description: If the population of the room meets this threshold, low population ambience will play in the room.")]
        private static int kLowAmbienceThreshold = 2;
        [Tunable, TunableComment("Range: Positive integer. Description: If the population of the room meets this threshold, medium population ambience will play in the room.")]
        private static int kMidAmbienceThreshold = 3;
        [Tunable, TunableComment("Range: Positive integer. Description: If the population of the room meets this threshold, high population ambience will play in the room.")]
        private static int kHighAmbienceThreshold = 4;

        /// <summary>
        /// Each venue array must hold exactly three entries, in the order low, medium, high.
        /// GetVenueAmbience rejects any other length, so no sound plays in that case.
        /// </summary>
        [Tunable, TunableComment("Ambience sounds for Dive Bar. From left to right is {low, medium, high} population ambiences.")]
        private static string[] kDiveBarAmbienceSoundStrings = new String[]
        {
            "dummy_gpe_loop_two_d",
            "dummy_gpe_loop_two_d",
            "dummy_gpe_loop_three_d"
        };

        [Tunable, TunableComment("Ambience sounds for Dance Club. From left to right is {low, medium, high} population ambiences.")]
        private static string[] kDanceClubAmbienceSoundStrings = new String[]
        {
            "dummy_gpe_loop_two_d",
           "dummy_gpe_loop_two_d",
            "dummy_gpe_loop_three_d",
        };

        [Tunable, TunableComment("Ambience sounds for Cocktail Lounge. From left to right is {low, medium, high} population ambiences.")]
        private static string[] kCocktailLoungeAmbienceSoundStrings = new String[]
        {
            "dummy_gpe_loop_two_d",
            "dummy_gpe_loop_two_d",
            "dummy_gpe_loop_three_d",
        };

        /// <summary>
        /// Tracks how many Sims are in one room and owns the single positional ambience sound that
        /// plays there. The population level decides which sound that is.
        /// </summary>
        private class RoomAmbience : IDisposable
        {
            // Keeps track of the current ambience sound
            private uint mSoundHandle;
            /// <summary>
            /// Any point known to lie inside the room; each sound started by this instance plays at
            /// this point.
            /// </summary>
            private Vector3 mSoundPos = Vector3.Invalid;
            /// <summary>
            /// Counts only the Sims added while the lot was an open venue. RemoveSim decrements it
            /// no matter what.
            /// </summary>
            private int mPopulationSize;

            private Lot mLot;

            public bool IsEmpty
            {
                // The manager uses this after each removal to decide whether to drop the room's
                // entry.
                get { return (mPopulationSize <= 0); }
            }

            public RoomAmbience(Lot lot, Vector3 anyPointInRoom)
            {
                mLot = lot;
                mSoundPos = anyPointInRoom;
            }

            public void Dispose()
            {
                StopSound();
            }

            /// <summary>
            /// The sound changes only when the new count lands exactly on a threshold, so counts
            /// between thresholds or above the high one keep whatever sound is already playing.
            /// </summary>
            public void AddSim()
            {
                // Ambiance sounds should not play unless the venue is valid and open
                // We can't check for venue status in the constructor because the venue may not be
                // valid yet. 
                if (!mLot.IsOpenVenue())
                {
                    return;
                }

                mPopulationSize++;
                // With the default thresholds 2, 3 and 4: the first Sim plays nothing, the second
                // starts the low loop, the third switches to medium and the fourth to high. A
                // fifth Sim changes nothing.
                if (mPopulationSize == kLowAmbienceThreshold)
                {
                    PlayLowAmbience();
                }
                else if (mPopulationSize == kMidAmbienceThreshold)
                {
                    PlayMidAmbience();
                }
                else if (mPopulationSize == kHighAmbienceThreshold)
                {
                    PlayHighAmbience();
                }
            }

            /// <summary>
            /// Checks the count before it is decremented, so the sound steps down one level as the
            /// count leaves a threshold. With the defaults, 4 to 3 plays medium, 3 to 2 plays low,
            /// and 2 to 1 stops the sound.
            /// </summary>
            public void RemoveSim()
            {
               if (mPopulationSize == kLowAmbienceThreshold)
                {
                    StopSound();
                }
                else if (mPopulationSize == kMidAmbienceThreshold)
                {
                    PlayLowAmbience();
                }
                else if (mPopulationSize == kHighAmbienceThreshold)
                {
                    PlayMidAmbience();
                }

                mPopulationSize--;
            }

            public Vector3 SoundPos
            {
                get
                {
                    return mSoundPos;
                }
            }

            /// <summary>
            /// A handle of zero means no sound is playing. StopSound resets the handle to zero, so
            /// calling it again does nothing.
            /// </summary>
            private bool IsPlayingSound()
            {
                return (mSoundHandle != 0);
            }

            public void StopSound()
            {
                if (IsPlayingSound())
                {
                    Audio.StopSound(mSoundHandle);
                    mSoundHandle = 0;
                }
            }

            /// <summary>
            /// The three Play methods differ only in the array index. Each one stops the current
            /// sound first, so a room never has more than one handle. If the venue has no valid
            /// sound set, the room is left silent.
            /// </summary>
            private void PlayLowAmbience()
            {
                StopSound();
                string[] ambienceSoundStrings = GetVenueAmbience();
                if (ambienceSoundStrings == null)
                {
                    return;
                }
                // Index 0 is safe here because GetVenueAmbience returns only arrays of length
                // three or null.
                string ambienceSoundString = ambienceSoundStrings[0];
                mSoundHandle = Audio.StartSound(ambienceSoundString, mSoundPos);
            }

            private void PlayMidAmbience()
            {
                StopSound();
                string[] ambienceSoundStrings = GetVenueAmbience();
                if (ambienceSoundStrings == null)
                {
                    return;
                }
                string ambienceSoundString = ambienceSoundStrings[1];
                mSoundHandle = Audio.StartSound(ambienceSoundString, mSoundPos);
            }

            private void PlayHighAmbience()
            {
                StopSound();
                string[] ambienceSoundStrings = GetVenueAmbience();
                if (ambienceSoundStrings == null)
                {
                    return;
                }
                string ambienceSoundString = ambienceSoundStrings[2];
                mSoundHandle = Audio.StartSound(ambienceSoundString, mSoundPos);
            }


            /// <summary>
            /// Chooses the sound set from the lot's meta autonomy type, checking dive bar, then
            /// cocktail lounge, then dance club; the first match wins. It returns null for a null
            /// lot or any other venue type.
            /// </summary>
            private string[] GetVenueAmbience()
            {
                if (mLot == null)
                {
                    return null;
                }

                string[] soundStrings = null;

                if (Skills.Bartending.IsVenueDiveBar(mLot.GetMetaAutonomyType))
                {
                    soundStrings = kDiveBarAmbienceSoundStrings;
                }
                else if (Skills.Bartending.IsVenueCocktailLounge(mLot.GetMetaAutonomyType))
                {
                    soundStrings = kCocktailLoungeAmbienceSoundStrings;
                }
                else if (Skills.Bartending.IsVenueDanceClub(mLot.GetMetaAutonomyType))
                {
                    soundStrings = kDanceClubAmbienceSoundStrings;
                }

                // Discards a tuned array of the wrong length, so the Play methods can index 0 to 2
                // without a bounds failure.
                if ((soundStrings != null) && (soundStrings.Length != 3))
                {
                    soundStrings = null;
                }

                return soundStrings;
            }
        }

        private Lot mLot;
        /// <summary>
        /// Maps a room id to its ambience. An entry exists only while its room has a tracked
        /// population, and StartSounds rebuilds the whole map.
        /// </summary>
        private PairedListDictionary<int, RoomAmbience> mRoomAmbiences = new PairedListDictionary<int, RoomAmbience>();

        /// <summary>
        /// Constructing the manager immediately scans the lot and starts sounds for the Sims
        /// already present.
        /// </summary>
        public VenueAmbienceManager(Lot lot)
        {
            mLot = lot;
            StartSounds();
        }

        /// <summary>
        /// Sims that are outside are ignored. GetRoomAmbience may create the room entry, or return
        /// null when no position or valid room can be found; in that case the Sim is not counted.
        /// </summary>
        public void AddSimToRoom(Sim sim)
        {
            int roomId = sim.RoomId;
            if (sim.IsOutside)
            {
                return;
            }
            RoomAmbience ra = GetRoomAmbience(sim, roomId);
            if (ra == null)
            {
                return;
            }
            ra.AddSim();
        }

        /// <summary>
        /// Must be given the room the Sim was counted in. A room id that is not in the map is
        /// ignored.
        /// </summary>
        public void RemoveSimFromRoom(int roomId)
        {
            RoomAmbience ra = null;
            if (!mRoomAmbiences.TryGetValue(roomId, out ra))
            {
                return;
            }
            ra.RemoveSim();
            if (ra.IsEmpty)
            {
                // If the room is empty, remove the room ambience so it can be GC-ed
                mRoomAmbiences.Remove(roomId);
            }
        }

        /// <summary>
        /// For each tracked room, draws a green circle half a unit above the sound position and a
        /// yellow vertical line one unit tall, both timed with a duration argument of 10.
        /// </summary>
        public void DEBUG_Draw()
        {
            foreach (RoomAmbience ra in mRoomAmbiences.Values)
            {
                DebugDraw.DrawCircleTimed(ra.SoundPos + new Vector3(0f, 0.5f, 0f), 1f, new Color(0, 255, 0), 10.0f);
                DebugDraw.DrawLineTimed(ra.SoundPos, ra.SoundPos + new Vector3(0f, 1f, 0f), new Color(255, 255, 0), 10.0f);
            }
        }

        /// <summary>
        /// Stops all music and room ambience sounds.
        /// </summary>
        public void StopSounds()
        {
            // Only silences the sounds. The room entries and their counts stay, so later AddSim
            // calls can start sounds again from those counts.
            foreach (RoomAmbience ra in mRoomAmbiences.Values)
            {
                ra.StopSound();
            }
        }

        /// <summary>
        /// Starts all music and room ambience sounds.
        /// </summary>
        public void StartSounds()
        {
            // Clear out any existing ambience
            foreach (RoomAmbience ra in mRoomAmbiences.Values)
            {
                // StopSound zeroes the handle, so the StopSound that Dispose calls next finds
                // nothing to stop.
                ra.StopSound();
                ra.Dispose();
            }
            mRoomAmbiences.Clear();
            // Go over all sims
            List<Sim> sims = new List<Sim>(mLot.GetObjects<Sim>());
            // Each Sim currently on the lot is re-added one at a time, so the thresholds are
            // crossed in order and the final sound matches each room's count.
            foreach (Sim sim in sims)
            {
                AddSimToRoom(sim);
            }
        }

        /// <summary>
        /// Returns the existing entry for the room if there is one. Otherwise it checks validity,
        /// finds a point inside the room, then creates and stores a new entry.
        /// </summary>
        private RoomAmbience GetRoomAmbience(Sim sim, int roomId)
        {
            RoomAmbience ra = null;
            if (mRoomAmbiences.TryGetValue(roomId, out ra))
            {
                return ra;
            }
            // The validity check runs only when a new entry would be created, so a room that
            // already has an entry is never rechecked.
            if (!SimIsInValidRoom(sim, roomId))
            {
                return null;
            }
            // The goal of the following is to find the room ambience position.  We only have a room ID, so we need
            // to find a position that is in the room.  We do this by search for a portal that has an opening into the room,
            // then we use any one of the portal openings that are into the correct room.  If no portal openings are found,
            // we use the sim's position as this position is always guaranteed to be in the sim's room.
            Vector3 roomPos = Vector3.Invalid;
            // Try to find the room position using the portal openings
            foreach (IPortalConnectionObject portal in mLot.GetObjects<IPortalConnectionObject>())
            {
                Vector3[] portalOpenings = portal.GetPortalOpenings();
                foreach (Vector3 openingPos in portalOpenings)
                {
                    if (World.GetRoomId(openingPos) == roomId)
                    {
                        // We found a position that is in the room!
                        roomPos = openingPos;
                        break;
                    }
                }
                // Leaves the outer portal loop once an inner loop has found an opening in the
                // room, so the first matching opening found is the one used.
                if (roomPos != Vector3.Invalid)
                {
                    break;
                }
            }
            // If we can't find the room position using the portal openings, just use the sim's position (which we know is in the room)
            if (roomPos == Vector3.Invalid)
            {
                // Fallback for rooms with no portal opening: a position taken from any Sim on the
                // lot whose room id matches.
                List<Sim> sims = new List<Sim>(mLot.GetObjects<Sim>());
                foreach (Sim s in sims)
                {
                    if (s.RoomId == roomId)
                    {
                        // There is no break, so the last matching Sim in the lot's enumeration
                        // supplies the position.
                        roomPos = s.Position;
                    }
                }
            }

            // Without a position no entry is created, and the caller then skips counting the Sim.
            if (roomPos == Vector3.Invalid)
            {
                return null;
            }

            // The entry is stored before any Sim is counted, so it starts with a population of
            // zero.
            ra = new RoomAmbience(mLot, roomPos);
            mRoomAmbiences.Add(roomId, ra);
            return ra;
        }

        /// <summary>
        /// A Sim passes when it is inside and at least one IBarAdvanced object on the lot stands on
        /// the same level as the Sim. A lot with no such bar never gets room ambience.
        /// </summary>
        private bool SimIsInValidRoom(Sim sim, int roomId)
        {
            if (sim.IsOutside)
            {
                return false;
            }
            // Make sure room ambience only plays in the venue's room
            int simLevel = sim.Level;
            foreach (Interfaces.IBarAdvanced bar in mLot.GetObjects<Interfaces.IBarAdvanced>())
            {
                if (bar.Level == simLevel)
                { 
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Carries the target boat into the attack one-shot and reports back through AttackSucceeded.
    /// KrakenAttackOneShot resets that flag to false and DoKrakenAttack sets it to true.
    /// </summary>
    [Persistable]
    public class KrakenAttackParams
    {
        private IBoat mBoat;
        /// <summary>
        /// When the Kraken attack has successfully begun, this property becomes true.
        /// This allows one-shot sacs interactions to indicate whether they're in a 
        /// valid state for continuation.
        /// </summary>
        public bool AttackSucceeded = false;

        public IBoat TargetBoat
        {
            get { return mBoat; }
        }

        public KrakenAttackParams()
        { }

        public KrakenAttackParams(IBoat boat)
        {
            mBoat = boat;
        }
    }

   

    /// <summary>
    /// Holds the kraken state for the whole world in a single static instance created by Startup
    /// and cleared by Shutdown. It is not persisted, so the boat tracking starts empty each time.
    /// </summary>
    [Persistable(false)]
    public class KrakenManager
    {
        /// <summary>
        /// Handle of the repeating idle-check alarm; Dispose removes it.
        /// </summary>
        private AlarmHandle mKrakenAttackAlarm = AlarmHandle.kInvalidHandle;

        public static KrakenManager Singleton = null;

        /// <summary>
        /// One record per boat seen so far, holding its last position and whether a swim-by
        /// happened on its previous check.
        /// </summary>
        private List<TargetedBoat> mBoatList;

        [Tunable, TunableComment("Boat idle time.  This time represents how long until the kraken checks if a boat has been in the same position.  GPE default 30.0.")]
		private static float kKrakenIdleCheck = 30;
        /// <summary>
        /// The attack chance for an idle boat is built by addition. The defaults give 0.05 base,
        /// plus 0.1 after a swim-by, plus 0.1 in heavy rain, plus 0.1 near an island lot, for at
        /// most 0.35.
        /// </summary>
        [Tunable, TunableComment("Range: 0-1.0f; Percent chance of kraken swim by, this will only happen if the boat has been idling for too long. GPE default 0.2 (20 percent)")]
		private static float kSwimbyChance = 0.2f;
        [Tunable, TunableComment("Range: 0-1.0f; Percent chance of kraken attack, this will only happen if the boat has been idling for too long. GPE default 0.05 (5 percent)")]
		private static float kAttackChance = 0.05f;
        [Tunable, TunableComment("Range: 0-1.0f; Bonus Percent chance of kraken attack, This will add to kraken attack bonus if the swim by has happened for a boat. GPE default 0.1 (10 percent)")]
		private static float kBonusAttackChance = 0.1f;
        [Tunable, TunableComment("Range: 0-1.0f; Bonus Percent chance of kraken attack, This will add to kraken attack bonus if the boat is near one of the islands. GPE default 0.1 (10 percent)")]
		private static float kHiddenIslandBonus = 0.1f;
        [Tunable, TunableComment("Unit: Sim meters; Distance from the center of a hidden island lot that a boat has to be in order to have the hidden island bonus chance. GPE default 40")]
		private static float kHiddenIslandRadius = 40;
        [Tunable, TunableComment("Range: 0-1.0f; Bonus Percent chance of kraken attack, This will add to kraken attack bonus if the weather is heavy rain. GPE default 0.1 (10 percent)")]
		private static float kHeavyRainBonus = 0.1f;
        [Tunable, TunableComment("Unit: Sim meters; Distance around kraken attack sims in the water will panic. GPE default 30")]
		private static float kPanicRadius = 30;
        /// <summary>
        /// Depth is sea level minus terrain height under the boat. A boat where that value is below
        /// this minimum is skipped entirely and is not even tracked.
        /// </summary>
        [Tunable, TunableComment("Unit: Sim meters; If a boat is at a point where the water is this deep or shallower, then a kraken attack/swimby will not happen..")]
		private static float kKrakenMinDepth = 30;
		public static float KrakenMinDepth { get { return kKrakenMinDepth; } }

		/// <summary>
		/// Creates the singleton if needed and starts the repeating alarm. The first check comes
		/// kKrakenIdleCheck minutes from now and then repeats at that interval.
		/// </summary>
		public static void Startup()
		{
			if (Singleton == null)
            {
                Singleton = new KrakenManager();
            }
            
            Singleton.mKrakenAttackAlarm = AlarmManager.Global.AddAlarmRepeating(kKrakenIdleCheck, TimeUnit.Minutes,
                                                                                           Singleton.KrakenAttackEndAlarmCallback, kKrakenIdleCheck, TimeUnit.Minutes, 
                                                                                            "Kraken Attack", AlarmType.NeverPersisted, null);
		}

		/// <summary>
		/// Removes the alarm and drops the tracking list before clearing the singleton, so no
		/// further idle checks run.
		/// </summary>
		public static void Shutdown()
		{
            if (Singleton != null)
            {
                Singleton.Dispose();
            }
            Singleton = null;
		}

        private void Dispose()
        {
            AlarmManager.Global.RemoveAlarm(mKrakenAttackAlarm);
            mBoatList = null;
        }


        // Private constructor
        private KrakenManager()
        {
            mBoatList = new List<TargetedBoat>();
        }

        /// <summary>
        /// Runs on each alarm tick. A boat first seen gets a record. A boat that moved since the
        /// last tick has its position updated. A boat at exactly the same position rolls for an
        /// attack and then for a swim-by. So an attack needs the boat to stay still across at least
        /// two consecutive ticks.
        /// </summary>
        private void KrakenAttackEndAlarmCallback()
        {
            TargetedBoat tBoat = new TargetedBoat();
            // Lots of the discovered and uncharted islands
            List<Lot> lots = Objects.Island.UnchartedIslandMarker.GetDiscoveredAndUnchartedLots();
            // Distances are compared squared to avoid a square root. With the default radius of
            // 40, a boat within 1600 squared metres of a lot centre counts as near.
            float diagSquared = kHiddenIslandRadius * kHiddenIslandRadius;

            foreach (IBoat boat in Queries.GetObjects<IBoat>())
            {
                // Taxi boats are never tracked or attacked.
                if (boat is Objects.Vehicles.BoatTaxi)
                {
                    continue;
                }
                
                if (!boat.InWorld)
                {
                    continue;
                }

                // For example, with sea level 100 and terrain at 60 the depth is 40. That passes
                // the default minimum of 30, while terrain at 75 gives 25 and the boat is skipped.
                float terrainHeight = World.GetTerrainHeight(boat.Position.x, boat.Position.z, false);
                float currentDepth = World.GetSeaLevel() - terrainHeight;
                if (currentDepth < kKrakenMinDepth)
                {
                    continue;
                }

                // TargetedBoat is a class, so tBoat ends up referring to the record inside
                // mBoatList. Setting MarkedBoat or LastPosition through it updates the stored
                // record directly.
                if (FindBoatData(boat, ref tBoat))
                {
                    // Exact vector equality, so any movement at all since the last tick counts as
                    // moving and resets the idle wait.
                    if (boat.Position == tBoat.LastPosition)
                    {
                        float chance = kAttackChance;
                        
                        if ( tBoat.MarkedBoat )
                        { chance += kBonusAttackChance; }

                        // Add weather bonus when applicable
                        if ( Seasons.SeasonsManager.Enabled && 
                            Seasons.SeasonsManager.CurrentWeather == Weather.Rain &&
                            Seasons.SeasonsManager.PrecipitationIntensityValue >= 2.0f)
                        {
                            chance += kHeavyRainBonus;
                        }

                        // Add hidden islands bonus when applicable
                        if ( IsNearLots(boat.Position, lots, diagSquared))
                        { chance += kHiddenIslandBonus; }

                        // Only objects of type Boat can be attacked. Other IBoat types still get
                        // the swim-by roll below.
                        if ((boat is Objects.Vehicles.Boat) && 
                        RandomUtil.RandomChance01(chance))
                        {
                            /*
                             * The kraken does not attack:
                             * - kFriendOfTheKraken
                             * - kSailor <= Chance to avert
                             */
                            Sim[] passengers = boat.GetOccupants();
                            bool isSailor = false;
                            bool isFriendOfKraken = false;
                            if (passengers != null)
                            {
                                // The loop stops at the first passenger with either trait, and
                                // Sailor is checked before FriendOfTheKraken on each passenger. A
                                // sailor listed ahead of a friend of the kraken therefore leaves
                                // isFriendOfKraken false.
                                foreach (Sim passenger in passengers)
                                {
                                    if (passenger != null)
                                    {
                                        if (passenger.TraitManager.HasElement(ActorSystems.TraitNames.Sailor))
                                        {
                                            isSailor = true;
                                            break;
                                        }
                                        else if (passenger.TraitManager.HasElement(ActorSystems.TraitNames.FriendOfTheKraken))
                                        {
                                            isFriendOfKraken = true;
                                            break;
                                        }
                                    }
                                }
                            }

                            // A friend of the kraken prevents the attack outright. A sailor
                            // prevents it only if the avert roll succeeds, and otherwise the
                            // attack is scheduled.
                            if (!isFriendOfKraken)
                            {
                                if (!isSailor || !RandomUtil.RandomChance01(TuningValues.TraitTuning.kSailorChanceOfAvertingKrakenAttack))
                                {
                                    KrakenAttackParams parameter = new KrakenAttackParams(boat);

                                    Simulator.AddObject(new OneShotFunctionWithParams(KrakenAttackOneShot, parameter));
                                    // After an attack is scheduled, all tracking is cleared and
                                    // the tick ends. Remaining boats are not checked, and every
                                    // boat must be seen idle again from scratch.
                                    mBoatList.Clear();
                                    break;
                                }
                            }
                        }

                        // Reached whenever no attack was scheduled, including when the attack roll
                        // succeeded but a passenger's trait prevented it.
                        if (RandomUtil.RandomChance01(kSwimbyChance))
                        {
                            if (boat is Objects.Island.Houseboat)
                            {
                                VisualEffect effect = VisualEffect.Create("ep10KrakenSwimby");
                                effect.SetPosAndOrient(boat.Position, boat.ForwardVector, Vector3.UnitY);
                                effect.SubmitOneShotEffect(VisualEffect.TransitionType.HardTransition);
                            }
                            else
                            {
                                // Other boats get the effect attached to a slot on the boat
                                // itself.
                                VisualEffect.FireOneShotEffect("ep10KrakenSwimby", boat, (Slot)0x318A282C, VisualEffect.TransitionType.HardTransition);
                            }
                            tBoat.MarkedBoat = true;
                        }
                        else
                        {
                            // A failed swim-by roll clears the mark, so the bonus applies only
                            // right after a swim-by on the previous tick.
                            tBoat.MarkedBoat = false;
                        }
                    }
                    else
                    {
                        // The mark is left as it was, so a boat that moves keeps any swim-by bonus
                        // for its next idle tick.
                        tBoat.LastPosition = boat.Position;
                    }
                }
                else
                {
                    // New boats are only recorded on this tick and become eligible from the next
                    // one.
                    mBoatList.Add(new TargetedBoat(boat.ObjectId, boat.Position));
                }
            }
        }

        /// <summary>
        /// Returns true as soon as any lot centre lies within the squared distance. An empty list
        /// always gives false.
        /// </summary>
        private bool IsNearLots(Vector3 pos, List<Lot>lots, float distSquared)
        {
            foreach (Lot lot in lots)
            {
                if ((pos - lot.GetCenterPosition()).LengthSqr() <= distSquared)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Linear search by object id. On a match tBoat is set to the stored record itself, not to
        /// a copy.
        /// </summary>
        private bool FindBoatData(IBoat boat, ref TargetedBoat tBoat)
        {
            foreach (TargetedBoat baat in mBoatList)
            {
                if (baat.BoatInstance == boat.ObjectId )
                {
                    tBoat = baat;
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Runs as a simulator one-shot. It finds a spot deep enough for the attack jig. If the
        /// boat already sits there it attacks at once; otherwise the driver first sails the boat to
        /// the jig, and the helper's callbacks finish or undo the attack.
        /// </summary>
        public static void KrakenAttackOneShot(object obj)
        {
            KrakenAttackParams parameters = (KrakenAttackParams)obj;
            if (parameters == null)
            {
                return;
            }
            // Cleared first so that every early return below leaves the attack marked as not
            // succeeded.
            parameters.AttackSucceeded = false;
            Boat boat = parameters.TargetBoat as Boat;
            if (boat == null)
            {
                return;
            }

            // Read before any placement work, because whether a driver exists decides below if the
            // boat can be moved.
            bool atSeaHasDriver = (boat.Driver != null);

            JigHasFootprintOnWorldLot jig = GlobalFunctions.CreateObjectOutOfWorld("kraken_jig", ProductVersion.EP10) as JigHasFootprintOnWorldLot;

            Vector3 boatPos = boat.Position;
            Vector3 goodPos;
            Vector3 goodForward;
            World.FindGoodLocationParams fglParams = new World.FindGoodLocationParams(boatPos);
            // You must check whether the founded position is valid, so if the position isn't set (isn't valid), you cannot 
            // set the forward vector.  This will prevent any objects with a footprint from being placed blindly.
            if (!GlobalFunctions.FindGoodLocationOnWorldAtCustomDepth(jig, new ObjectGuid[] { boat.ObjectId }, fglParams,
                                                                       3.0f, 999.0f, out goodPos, out goodForward))
            {
                // When no location is found the jig is cleaned up, nothing else has been changed
                // and the boat keeps its interactions.
                if (jig != null)
                {
                    jig.Destroy();
                }
                return;
            }

            // The jig is placed at the found location so that PositionBoatForAttack can take the
            // boat to it.
            jig.SetPosition(goodPos);
            jig.SetForward(goodForward);

            // Only x and z are compared, so a location that differs from the boat's position only
            // in height still counts as not moved.
            bool posMoved = (boatPos.x != goodPos.x || boatPos.z != goodPos.z);

            // A boat that has to move but has no driver cannot reach the jig, so the attack is
            // abandoned.
            if (posMoved && !atSeaHasDriver)
            {
                jig.Destroy();
                return;
            }

            // Interactions stay disabled for the rest of the attack. AttackFailed re-enables them
            // if positioning fails.
            boat.DisableInteractions();

            GameObject kraken = GlobalFunctions.CreateObjectOutOfWorld("Kraken", ProductVersion.EP10) as GameObject;
            
            // The helper keeps the kraken, boat, jig and parameters together so that the callbacks
            // and animation events can reach them later.
            KrakenHelper animHelper = new KrakenHelper(kraken, boat, jig, parameters);
            
            // Queues the positioning interaction next on the driver, with DoKrakenAttack and
            // AttackFailed passed in as its callbacks.
            if ( posMoved )
            {
                InteractionDefinition def = new PositionBoatForAttack.Definition();
                PositionBoatForAttack posBoatForAttack = def.CreateInstanceWithCallbacks(boat, boat.Driver, new InteractionPriority(InteractionPriorityLevel.High), true, false,
                    null, animHelper.DoKrakenAttack, animHelper.AttackFailed) as PositionBoatForAttack;
                posBoatForAttack.mJig = jig;
                boat.Driver.InteractionQueue.AddNext(posBoatForAttack);
            }
            else
            {
                // No move is needed, so the attack starts straight away. The arguments are unused
                // placeholders for the callback signature.
                animHelper.DoKrakenAttack(null, 0.0f);
            }
        }

        /// <summary>
        /// Owns the objects taking part in one attack. It handles the animation script events and
        /// schedules the removal of the kraken and the boat.
        /// </summary>
        [Persistable]
        private class KrakenHelper
        {
            private GameObject mKraken;
            private Boat mBoat;
            private Jig mJig;
            /// <summary>
            /// Remains invalid until SetToDestroy is called, which also guards against scheduling
            /// the removal twice.
            /// </summary>
            private AlarmHandle mAlarmHandle = AlarmHandle.kInvalidHandle;
            private KrakenAttackParams mParameters;

            private KrakenHelper() {}

            public KrakenHelper(GameObject kraken, Boat boat, Jig jig, KrakenAttackParams parameters)
            {
                mBoat = boat;
                mKraken = kraken;
                mJig = jig;
                mParameters = parameters;
            }

            /// <summary>
            /// The kraken is created out of the world and at zero opacity, so it appears only when
            /// this event puts it into the world and fades it in over half a second.
            /// </summary>
            public void FadeInKraken(StateMachineClient sender, IEvent evt)
            {
                if (mKraken != null)
                {
                    mKraken.AddToWorld();
                    mKraken.FadeIn(false, 0.5f);
                }
            }

            /// <summary>
            /// Fades the kraken and the boat out together over 0.35 seconds. They are actually
            /// destroyed later by the alarm from SetToDestroy.
            /// </summary>
            public void FadeOutKrakenAndBoat(StateMachineClient sender, IEvent evt)
            {
                if (mKraken != null)
                {
                    mKraken.FadeOut(false, false, 0.35f);
                }
                if (mBoat != null)
                {
                    mBoat.FadeOut(false, false, 0.35f);
                }
            }

            /// <summary>
            /// Plays the attack effect at the kraken's position, facing the kraken's forward
            /// direction.
            /// </summary>
            public void StartKrakenAttackEffects(StateMachineClient sender, IEvent evt)
            {
                if (mKraken != null)
                {
                    VisualEffect effect = VisualEffect.Create("ep10KrakenAttack");
                    effect.SetPosAndOrient(mKraken.Position, mKraken.ForwardVector, Vector3.UnitY);
                    effect.SubmitOneShotEffect(VisualEffect.TransitionType.HardTransition);
                }
            }

            /// <summary>
            /// Only the first call schedules anything. The alarm persists with saves, is tied to
            /// the kraken object, and calls Destroy after the given number of sim minutes.
            /// </summary>
            public void SetToDestroy(float simMinutesFromNow)
            {
                if (mAlarmHandle == AlarmHandle.kInvalidHandle)
                {
                    mAlarmHandle = AlarmManager.Global.AddAlarm(simMinutesFromNow, TimeUnit.Minutes,
                              Destroy, "Destroy Kraken and Boat",
                              AlarmType.AlwaysPersisted, mKraken);
                }
            }

            /// <summary>
            /// Each object is destroyed only if it still exists and has not already been destroyed.
            /// The field is then nulled, so repeated calls do nothing.
            /// </summary>
            public void Destroy()
            {
                if (mKraken != null && !mKraken.HasBeenDestroyed)
                {
                    mKraken.Destroy();
                    mKraken = null;
                }
                if (mBoat != null && !mBoat.HasBeenDestroyed)
                {
                    mBoat.Destroy();
                    mBoat = null;
                }
            }

            /// <summary>
            /// Runs the attack. It first sends nearby swimmers into a panic, then drives the kraken
            /// and boat animation, schedules cleanup, marks the attack as succeeded, notifies the
            /// driver and orders every occupant off the boat.
            /// </summary>
            public void DoKrakenAttack(Sim s, float x)
            {
                foreach (Sim sim in Queries.GetObjects<Sim>(mBoat.Position, KrakenManager.kPanicRadius))
                {
                    // Of the Sims within kPanicRadius of the boat, only those in the swimming
                    // posture get a high-priority PanicOnWater interaction.
                    if (sim.Posture is Pools.SwimmingInPool)
                    {
                        PanicOnWater panic = PanicOnWater.Singleton.CreateInstance(sim, sim, new InteractionPriority(InteractionPriorityLevel.High), false, false) as PanicOnWater;
                        sim.InteractionQueue.AddNext(panic);
                    }
                }

                // The kraken is set to full transparency and placed on the boat facing the same
                // way, so it stays hidden until event 101 fades it in.
                mKraken.SetOpacity(0, 0);
                mKraken.SetPosition(mBoat.Position);
                mKraken.SetForward(mBoat.ForwardVector);

                StateMachineClient smc = StateMachineClient.Acquire(mKraken, "krakenattack", AnimationPriority.kAPEventDrivenAutonomous);

                BoatType boatType = mBoat.GetBoatType();

                smc.SetParameter("boatType", boatType);
                string boatKey = GetBoatParameter(boatType);
                // The script event ids are bound to their handlers for a single firing each.
                smc.AddOneShotScriptEventHandler(101, FadeInKraken);
                smc.AddOneShotScriptEventHandler(102, FadeOutKrakenAndBoat);
                smc.AddOneShotScriptEventHandler(725, StartKrakenAttackEffects);

                smc.SetActor(boatKey, mBoat);
                smc.SetActor("kraken", mKraken);

                // The boat's actor and state names come from GetBoatParameter, so the boat must be
                // registered under that same key in SetActor.
                smc.EnterState(boatKey, "Enter");
                smc.EnterState("kraken", "Enter");

                Audio.StartObjectSound(mBoat.ObjectId, "sting_kraken_attack", false);

                // Ensure that the Kraken attack animation leads the boat one in priority
                smc.RequestState(false, "kraken", "Attack");
                smc.RequestState(true, boatKey, "Attack");
                smc.RequestState(false, "kraken", "Exit");
                smc.RequestState(true, boatKey, "Exit");

                // The jig is only needed for positioning, so it is removed once the animation has
                // been requested. The removal of the kraken and the boat follows 13 sim minutes
                // later.
                mJig.Destroy();
                mJig = null;
                SetToDestroy(13f);
                mParameters.AttackSucceeded = true;

                // If no one is driving, the Sim recorded as the driver in the water gets the event
                // and the insurance letter. When neither exists, both are skipped.
                Sim driver = mBoat.Driver;
                if (driver == null)
                {
                    ulong driverInTheWaterSimId = mBoat.DriverInTheWaterSimId;
                    driver = CAS.SimDescription.GetCreatedSim(driverInTheWaterSimId);
                }

                if (driver != null)
                {
                    EventSystem.EventTracker.SendEvent(EventSystem.EventTypeId.kAttackedbyKraken, driver);
                    KrakenInsuranceLetter.CreateLetterAndPlaceInMailbox(driver, mBoat.Cost);
                }

                // Each occupant is pushed to leave the boat at high priority, ahead of anything
                // else in their queue.
                Sim[] passengers = mBoat.GetOccupants();
                if (passengers.Length > 0)
                {
                    InteractionDefinition pushGetOut = PushGetOut.GetDefinition(mBoat);

                    foreach (Sim passenger in passengers)
                    {
                        if (passenger != null)
                        {
                            passenger.InteractionQueue.AddNext(pushGetOut.CreateInstance(passenger, passenger, new InteractionPriority(InteractionPriorityLevel.High), false, false));
                        }
                    }
                }
            }

            /// <summary>
            /// Positioning failed: the jig is removed and the boat's interactions come back. The
            /// kraken was never added to the world.
            /// </summary>
            public void AttackFailed(Sim s, float x)
            {
                if (mJig != null && !mJig.HasBeenDestroyed)
                {
                    mJig.Destroy();
                    mJig = null;
                }
                if (mBoat != null )
                {
                    mBoat.EnableInteractions();
                }
            }
        }
        /// <summary>
        /// Maps the boat type to the actor and state name used in the krakenattack state machine.
        /// Any type not listed falls back to the speedboat name.
        /// </summary>
        private static string GetBoatParameter(BoatType boatType)
        {
            switch (boatType)
            {
                case BoatType.Speedboat:
                    return "speedboat";
                case BoatType.PaddleBoat:
                    return "paddleboat";
                case BoatType.Rowboat:
                    return "rowboat";
                case BoatType.Jetski:
                    return "jetski";
                default:
                    return "speedboat";
            }
        }
        
    }

    /// <summary>
    /// A tracking record for one boat, identified by its object id. KrakenManager mutates it in
    /// place through shared references.
    /// </summary>
    [Persistable(false)]
    public class TargetedBoat
    {
        public ObjectGuid BoatInstance;
        public Vector3 LastPosition;
        public bool MarkedBoat;

        public TargetedBoat() { }
        public TargetedBoat(ObjectGuid newBoat, Vector3 currentPosition)
        {
            BoatInstance = newBoat;
            LastPosition = currentPosition;
        }
    }
}

/*
 * Implements the competitive four-slot ball fight by overriding hooks of SnowWaterFight. Slots 0
 * to 3 form two teams by slot % 2, so slots 0 and 2 play together against slots 1 and 3. DoScoring
 * adds points per hit to mScores, and once a team reaches kPointsToWinBallFight it sets
 * mIsGameOver, hands out buffs, events, festival tickets and a single end-of-match notification.
 * DoEndOfGame releases the players and clears the scores, alarm and routing footprints, while
 * DoReset clears the slots, targeting state and game-over flag before deferring to base. The
 * routing footprints are also disabled at startup when nobody is using the object.
 */
using System;

using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.UI;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.TuningValues;

using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Socializing;

namespace Sims3.Gameplay.Objects
{
    public class SnowWaterFightArena : SnowWaterFight
    {
        /// <summary>
        /// Four slots, two per team; the slot arithmetic in DoScoring and the rows of
        /// sArenaSlotDirectionInfo both assume exactly four.
        /// </summary>
        private const int kMaxNumberOfPlayers = 4;
        

        //how many points do you get for nailing someone in a match
        [Tunable, TunableComment("Description: Number of points awarded for a hit in a competition ball fight. This is doubled if the team has 1 less person than the other team.")]
        private static int kPointsPerHitBallFight = 10;

        //how many points does someone have to accrue to win the match
        [Tunable, TunableComment("Description: Number of points needed for a team to win a competition ball fight.")]
        private static int kPointsToWinBallFight = 100;

        public SnowWaterFightArena()
        {
            // One score per team, indexed by slot % 2.
            mScores = new int[2];
        }
        #region Overrides
        public override int MaxNumberOfPlayers
        {
            get
            {
                return kMaxNumberOfPlayers;
            }
        }

        /// <summary>
        /// Backed by mIsGameOver, which DoScoring sets when a team wins and DoReset clears.
        /// </summary>
        protected override bool IsGameOver
        {
            get
            {
                return mIsGameOver;
            }
            set
            {
                mIsGameOver = value;
            }
        }

        protected override bool IsArena
        {
            get
            {
                return true;
            }
        }

        #endregion

        /// <summary>
        /// convenience direction array (helps derive who is attacking who)
        /// </summary>
        private static readonly int[][] sArenaSlotDirectionInfo = null;

        static SnowWaterFightArena()
        {
            // One row per slot 0 to 3, one column per ThrowDirection value. For example, slot 0
            // with direction index 2 yields slot 3; entries of -1 are passed back to the caller as
            // they are.
            sArenaSlotDirectionInfo = new int[][]
            {
                new int[] { -1, 1, 3 }, 
                new int[] { 2, 0, -1 },
                new int[] { 1, 3, -1 }, 
                new int[] { -1, 2, 0 }
            };
        }

        /// <summary>
        /// Picks the routing slot at the current player count, or the first free slot if that one is taken
        /// </summary>
        protected override Slot GetGoodSlotToJoin(out int index)
        {
            Slot toJoin = default(Slot);
            // The slot numbered by the current player count is tried first; with players in slots
            // 0 and 1, slot 2 is tried, and only if it is taken does the loop pick the lowest
            // empty slot.
            index = NumPlayers;

            if (this.PlayerSlots[index] != null)
            {
                for (int i = 0; i < this.PlayerSlots.Length; i++)
                {
                    Sim slot = this.PlayerSlots[i];
                    if (slot == null)
                    {
                        index = i;
                        break;
                    }
                }
            }

            // The routing slot is chosen with the same index that is returned through index.
            toJoin = sRoutingSlots[index];

            return toJoin;
        }

        /// <summary>
        /// helps determine which part of the field is the opponents
        /// </summary>
        protected override int GetOpposingSlotNumberByDirection(int startingSlot, SnowWaterFight.ThrowDirection throwDirection)
        {
            // Plain table lookup, with the throw direction cast to its integer value as the
            // column.
            return sArenaSlotDirectionInfo[startingSlot][(int)throwDirection];
        }

        /// <summary>
        /// handles the score accumulation & finishing off of the match
        /// </summary>
        protected override void DoScoring(Sim actor)
        {
            int slot = this.GetCurrentSlotOfPlayer(actor);
            int pointsForHit = 1;
            // Adding 2 modulo 4 pairs slots 0 with 2 and 1 with 3, which share slot % 2, so
            // tempSim is the actor's teammate and is treated as a co-winner below.
            int targetTeam = (slot + 2) % 4;
            int team = slot % 2;
            Sim tempSim = this.PlayerSlots[targetTeam];
            bool oneManArmy = false;

            // With three players and the teammate slot empty, the lone Sim scores double: 20
            // points per hit by default, winning in 5 hits instead of 10.
            if (this.NumPlayers == this.MaxNumberOfPlayers - 1 && tempSim == null)
            {
                oneManArmy = true;
                pointsForHit = 2;
            }

            this.mScores[team] += kPointsPerHitBallFight * pointsForHit;
            // Reaching the tuned total ends the match right away; the partner is buffed only when
            // one is present.
            if (this.mScores[team] >= kPointsToWinBallFight)
            {
                this.mIsGameOver = true;

                if (oneManArmy)
                {
                    actor.BuffManager.AddElement(BuffNames.OneManArmy, Origin.FromWinningBallFight);
                }
                else
                {
                    actor.BuffManager.AddElement(BuffNames.InYourFace, Origin.FromWinningBallFight);
                    if (tempSim != null)
                    {
                        tempSim.BuffManager.AddElement(BuffNames.InYourFace, Origin.FromWinningBallFight);
                    }
                }

                // The win event is picked by the current ball-fight type and sent only to winners.
                EventTypeId @event = kEvents[(int)this.CurrBallFightType];
                bool isFestival = this.LotCurrent.GetMetaAutonomyType == Lot.MetaAutonomyType.FestivalLot;
                bool notificationShown = false;

                // Only selectable players get events, tickets and the notification; empty slots
                // and other Sims are skipped.
                foreach (Sim player in this.PlayerSlots)
                {
                    if (player != null && player.IsSelectable)
                    {
                        bool isWinner = (player == actor) || (player == tempSim);
                        if (isWinner)
                        {
                            EventTracker.SendEvent(@event, player);
                            EventTracker.SendEvent(EventTypeId.kWinArenaMatch, player);
                        }
                        else
                        {
                            EventTracker.SendEvent(EventTypeId.kLoseArenaMatch, player);
                        }
                        if (isFestival)
                        {
                            // The ticket method is bound by type and method name at run time; with
                            // throwOnBindFailure set to false a failed bind gives null and the
                            // tickets are skipped.
                            Type ticketType = Type.GetType("Sims3.Gameplay.Objects.Miscellaneous.FestivalTicket,Sims3GameplayObjects");
                            string name = "GrantFestivalTickets";
                            FestivalTicketDelegate grantTickets = Delegate.CreateDelegate(typeof(FestivalTicketDelegate), ticketType, name, false, false) as FestivalTicketDelegate;
                            if (grantTickets != null)
                            {
                                int numTickets = isWinner ? SnowWaterFight.kNumFestivalTicketsForWinning : SnowWaterFight.kNumFestivalTicketsForNotWinning;
                                grantTickets(player, numTickets);
                            }
                        }
                        // The notification goes out once, through the first selectable player,
                        // with the scorer, the winning team's score and the other team's score,
                        // since team ^ 1 flips 0 and 1.
                        if (!notificationShown)
                        {
                            notificationShown = true;
                            player.ShowTNSAndPlayStingIfSelectable("sting_ballfight_over", TNSNames.EndOfBallFightGameTNS, actor, this, null, null, actor.IsFemale, actor.IsFemale, new object[]
                            {
                                actor,
                                this.mScores[team],
                                this.mScores[team ^ 1]
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// called when the match is over to release the players and reset scores and footprints
        /// </summary>
        protected override void DoEndOfGame()
        {
            // Each slot is emptied and the Sim that held it is told to finish with
            // ExitReason.Finished.
            for (int i = 0; i < this.PlayerSlots.Length; i++)
            {
                Sim sim = this.PlayerSlots[i];
                this.PlayerSlots[i] = null;
                if (sim != null)
                {
                    sim.AddExitReason(ExitReason.Finished);
                }
            }
            for (int j = 0; j < this.mScores.Length; j++)
            {
                this.mScores[j] = 0;
            }
            // The handle is set to kInvalidHandle after removal so the field no longer refers to
            // the removed alarm.
            base.RemoveAlarm(this.ControllerRepeatingAlarm);
            this.ControllerRepeatingAlarm = AlarmHandle.kInvalidHandle;
            this.ClearUseList();
            // The versus pathing footprints and every routing footprint are turned off once the
            // match ends.
            base.DisableFootprint("ballFightVersus_ftp_pathingToggle");
            base.DisableFootprint("ballFightVersus_ftp_pathingToggleNorth");
            base.DisableFootprint("ballFightVersus_ftp_pathingToggleSouth");
            foreach (uint key in SnowWaterFight.sRoutingFootprints)
            {
                base.DisableFootprint(key);
            }
        }


		/// <summary>
        /// Kind of a generic clean up function meant to restore most values back to default
        /// </summary>
        protected override void DoReset(GameObject.ResetInformation resetInformation)
        {
            // Clears all four slots and the targeting and join counters before base.DoReset runs
            // last.
            for (int i = 0; i < this.MaxNumberOfPlayers; i++)
            {
                this.PlayerSlots[i] = null;
            }
            this.TargetedPlayer = null;
            this.mTargetedThrows = 0;
            this.mWaitForJoinsCounter = 0;
            this.ClearUseList();
            this.mIsGameOver = false;
            base.DisableFootprint("ballFightVersus_ftp_pathingToggle");
            base.DisableFootprint("ballFightVersus_ftp_pathingToggleNorth");
            base.DisableFootprint("ballFightVersus_ftp_pathingToggleSouth");
            foreach (uint key in SnowWaterFight.sRoutingFootprints)
            {
                base.DisableFootprint(key);
            }

            base.DoReset(resetInformation);
        }

        #region private fields
        /// <summary>
        /// Per-team totals, zeroed by DoEndOfGame.
        /// </summary>
        private int[] mScores;
        private bool mIsGameOver;
        #endregion

        /// <summary>
        /// Must match the signature of the GrantFestivalTickets method bound by name in DoScoring;
        /// its return value is not used.
        /// </summary>
        public delegate bool FestivalTicketDelegate(Sim sim, int numTickets);

        #region Overrides of GameObject

        /// <summary>
        /// PlayWith is added on every startup, but the footprints are disabled only when UseCount
        /// is 0, so an object already in use keeps them.
        /// </summary>
        public override void OnStartup()
        {
            base.OnStartup();
            this.AddInteraction(PlayWith.Singleton);
            if (this.UseCount == 0)
            {
                base.DisableFootprint("ballFightVersus_ftp_pathingToggle");
                base.DisableFootprint("ballFightVersus_ftp_pathingToggleNorth");
                base.DisableFootprint("ballFightVersus_ftp_pathingToggleSouth");
                foreach (uint key in SnowWaterFight.sRoutingFootprints)
                {
                    base.DisableFootprint(key);
                }
            }
        }

        #endregion
    }
}

/*
 * Defines the newly-engaged buff, which clears a rejected-proposal buff on addition. It also
 * pushes the short-term context between the Sim and a partner who has the same buff toward
 * Amorous. On removal, it cancels the romantic context-reset alarm stored on the Sim and on the
 * instantiated partner, and marks both handles invalid. The three tunables are exposed read-only
 * through matching static properties.
 */
using System;
using Sims3.Gameplay;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.ActorSystems
{
    #region BuffNewlyEngaged - Buff
    public class BuffNewlyEngaged : Buff
    {
        /// <summary>
        /// At the default 200 the whole tuned bonus is passed to the context update in UpdateSTC.
        /// </summary>
        [Tunable, TunableComment("Range: 0 to 200 (or maximum commodity value of Romantic).  Description:  When a Sim with the Newly Engaged buff initiates a conversation with his or her partner Sim also with the Newly Engaged buff (the two must be 'romance', 'fiancee', or 'spouse') then the STC receives a Romance bonus to help them start in a Romantic context.")]
        private static int kBonusToRomanticSTC = 200;
        [Tunable, TunableComment("Range: Sim minutes.  Description:  How frequently the two Sims in love will refresh their STC to flirty or higher when they are not in conversation with each other.")]
        private static int kTimeToRefreshContext = 60;
        /// <summary>
        /// A multiplier above 1 increases the liking gain, for example doubling it at the default
        /// 2.
        /// </summary>
        [Tunable, TunableComment("Range: Float values above 1.0f.  Description:  If either Sim in a conversation has the 'Newly Engaged' buff, the positive outcome of the flirty or romantic social will have a greater effect on the LTR between the two sims (increases the liking value more).")]
        private static float kNewlyEngagedBuffMultiplierForRomance = 2f;

        public static int BonusToRomanticSTC
        {
            get
            {
                return kBonusToRomanticSTC;
            }
        }

        public static int TimeToRefreshContext
        {
            get
            {
                return kTimeToRefreshContext;
            }
        }

        public static float NewlyEngagedBuffMultiplierForRomance
        {
            get
            {
                return kNewlyEngagedBuffMultiplierForRomance;
            }
        }

        public BuffNewlyEngaged(BuffData info)
            : base(info)
        {
        }

        private void UpdateSTC(BuffManager bm)
        {
            // A partner with no instantiated Sim counts as no partner, so nothing is updated.
            Sim partner = bm.Actor.Partner == null ? null : bm.Actor.Partner.CreatedSim;
            if (partner != null && partner.BuffManager.HasElement(BuffNames.NewlyEngaged))
            {
                // The update applies only when the partner is not already in a conversation that
                // includes this Sim.
                if (partner.Conversation == null || !partner.Conversation.ContainsSim(bm.Actor))
                {
                    Relationship r = Relationship.Get(bm.Actor, partner, true);
                    // The push is skipped if the context is already Amorous; otherwise the full
                    // tuned bonus is applied toward Amorous.
                    if (r != null && r.STC.CurrentCommodity != CommodityTypes.Amorous)
                    {
                        r.STC.Update(bm.Actor, partner, CommodityTypes.Amorous, (float)kBonusToRomanticSTC);
                    }
                }
            }
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            // Skipped on re-addition after travel, so travel does not re-boost the context.
            if (!travelReaddition)
            {
                UpdateSTC(bm);
            }
            // Runs on every addition, travel re-addition included.
            bm.RemoveElement(BuffNames.RejectedProposal);
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            // The handle is reset to invalid after the alarm is removed, so no stale handle is
            // left on the Sim.
            bm.Actor.RemoveAlarm(bm.Actor.RomanticBuffSTCReset);
            bm.Actor.RomanticBuffSTCReset = AlarmHandle.kInvalidHandle;
            // The partner's alarm is cleared as well, with no check on whether the partner still
            // holds the buff.
            if (bm.Actor.Partner != null && bm.Actor.Partner.CreatedSim != null)
            {
                bm.Actor.Partner.CreatedSim.RemoveAlarm(bm.Actor.Partner.CreatedSim.RomanticBuffSTCReset);
                bm.Actor.Partner.CreatedSim.RomanticBuffSTCReset = AlarmHandle.kInvalidHandle;
            }
        }
    }
    #endregion
}

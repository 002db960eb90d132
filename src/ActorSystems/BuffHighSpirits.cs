/*
 * Implements a buff that, when added, clears a fixed list of negative buffs from the sim and plays
 * a one-shot visual effect at the pelvis. Only buffs on the list are removed, and only those the
 * sim currently has.
 */
using System;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Metadata;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Objects.Entertainment;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
 	public class BuffHighSpirits : Buff
	{
        #region Fields
        /// <summary>
        /// The tunable list of buffs removed on addition. A name not currently on the sim is
        /// skipped.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Buffs.  Description: Debuffs cleansed by the High Spirits buff.")]
        static BuffNames[] kDeBuffsToRemove = new BuffNames[]{
            BuffNames.BadNightSleep,
            BuffNames.Nauseous,
            BuffNames.ColdShower,
            BuffNames.GarlicBreath,
            BuffNames.FailedAtVR,
            BuffNames.LostAFriend,
            BuffNames.Lonely,
            BuffNames.Desolate,
            BuffNames.HeartBroken,
            BuffNames.Mourning,
            BuffNames.Embarrassed,
            BuffNames.Humiliated,
            BuffNames.Offended,
            BuffNames.Upset,
            BuffNames.Disappointed,
            BuffNames.CreepedOut,
            BuffNames.Scared,
            BuffNames.FeelingAnxious,
            BuffNames.ThrewLameParty

        };
        #endregion

        public BuffHighSpirits(Buff.BuffData info) : base(info)
		{
		}

        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            // Adds no extra rule; the base check alone decides.
            return base.ShouldAdd(bm, axisEffected, moodValue);
        }
		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{

            // If the actor has no BuffManager, the cleanup is skipped and only the effect plays.
            if (bm.Actor.BuffManager != null)
            {
                // Clear out any negative brief buffs.
                foreach (BuffNames buff in kDeBuffsToRemove)
                {
                    // Checks HasElement first, so RemoveElement only runs for buffs that are
                    // present.
                    if (bm.Actor.BuffManager.HasElement(buff))
                    {
                        bm.Actor.BuffManager.RemoveElement(buff);
                    }
                }
            }

            // A one-shot effect is submitted and not kept, so nothing needs disposing on removal.
            VisualEffect err = VisualEffect.Create("ep11BuffHighSpirits_main");

            err.ParentTo(bm.Actor, Sim.FXJoints.Pelvis);
            err.SubmitOneShotEffect(VisualEffect.TransitionType.Normal);
            
            
		}
	}
}

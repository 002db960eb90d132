/*
 * Runs a pianist at a venue through the object that gave it the role. StartRole maxes out the
 * sim's Piano skill and unlocks every track, and invalidates the outfit if the venue type has
 * changed since the uniform was chosen. It then adds the giver's interaction to the sim. While
 * active and on the giver's lot, each simulation pass pushes the role-starting interaction unless
 * a break is running. TakeABreak sets a tick deadline and turns Social and Fun decay back on,
 * which FreezeMotivesWhilePlaying turns off. UniformKey records the venue type it picked the
 * uniform for, and StartRole compares against it.
 */
using System;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Roles
{
    public class Pianist : Role
    {
        /// <summary>
        /// Tick at which the current break ends; it starts at 0, so there is no break until
        /// TakeABreak sets it.
        /// </summary>
        private long mTimeToNextSimulateRole;
        /// <summary>
        /// Venue type of the giver's lot at the last UniformKey call; StartRole compares against it
        /// to decide whether the outfit must be rebuilt.
        /// </summary>
        private Lot.MetaAutonomyType mOutfitVenueType;


        [Tunable]
        [TunableComment("Range:  0+  Description:  The time, in Sim hours, the Pianist will show up at a venue before the opening time")]
        public static float kPianistStartTimeDelta = 1f;

        [Tunable]
        [TunableComment("Range:  0+  Description:  The time, in Sim hours, the Pianist will leave a venue before closing time")]
        public static float kPianistEndTimeDelta = 1f;

        public Pianist()
        {
        }

        public Pianist(RoleData data, SimDescription s, IRoleGiver roleGiver)
            : base(data, s, roleGiver)
        {
        }

        public override bool IsStoryProgressionProtected
        {
            get
            {
                return true;
            }
        }

        public override string CareerTitleKey
        {
            get
            {
                return "Gameplay/Roles/RolePianist:PianistCareerTitle";
            }
        }


        public void TakeABreak(long breakTime)
        {
            // Break runs until CurrentTicks + breakTime; for example, at tick 1000 with breakTime
            // 200 the sim counts as on break through tick 1200.
            mTimeToNextSimulateRole = SimClock.CurrentTicks + breakTime;
            UnfreezeMotivesWhileNotPlaying();
        }


        public void FreezeMotivesWhilePlaying()
        {
            SimInRole.Motives.SetDecay(CommodityKind.Social, false);
            SimInRole.Motives.SetDecay(CommodityKind.Fun, false);
        }


        public void UnfreezeMotivesWhileNotPlaying()
        {
            SimInRole.Motives.SetDecay(CommodityKind.Social, true);
            SimInRole.Motives.SetDecay(CommodityKind.Fun, true);
        }


        public bool IsOnBreak()
        {
            // The comparison is inclusive, so the break is still on at the exact deadline tick.
            return (mTimeToNextSimulateRole >= SimClock.CurrentTicks);
        }


        public override void SimulateRole(float minPassed)
        {
            if (IsActive == false) return;

            Sim sim = mSim.CreatedSim;
            if ((sim != null) && (RoleGivingObject != null))
            {
                // Unlike the waiter, a pianist who is off the giver's lot is not sent back here;
                // nothing is pushed.
                if ((sim.LotCurrent == RoleGivingObject.LotCurrent) && 
                    (!IsOnBreak()))
                {
                    RoleGivingObject.PushRoleStartingInteraction(sim);
                }
            }
        }

        protected override void EndRole()
        {
            bool wasActive = IsActive;

            if (RoleGivingObject != null)
            {
                RoleGivingObject.RemoveRoleGivingInteraction(mSim.CreatedSim);
            }

            base.EndRole();

            Sim sim = mSim.CreatedSim;
            if (wasActive && sim != null)
            {
                sim.InteractionQueue.CancelAllInteractions();

                Sim.MakeSimGoHome(sim, false);
            }
        }

        protected override void StartRole()
        {
            // A mismatch means the current uniform was chosen for another venue type, so the
            // outfit is invalidated and rebuilt.
            if ((RoleGivingObject != null) && 
                (RoleGivingObject.LotCurrent.GetMetaAutonomyType != mOutfitVenueType))
            {
                InvalidateOutfit();
            }

            Piano pianoSkill = mSim.SkillManager.GetSkill<Piano>(SkillNames.Piano);
            // A sim without the Piano skill gets it added, then it is fetched again so the code
            // below has a skill object to use.
            if (pianoSkill == null)
            {
                mSim.SkillManager.AddAutomaticSkill(SkillNames.Piano);
                pianoSkill = mSim.SkillManager.GetSkill<Piano>(SkillNames.Piano);
            }

            // The skill is forced to its maximum and every track granted on each role start,
            // whatever the sim had learned before.
            pianoSkill.SkillLevel = pianoSkill.MaxSkillLevel;
            pianoSkill.GrantAllTracksAndMasterTracks();
            
            base.StartRole();

            if (mSim.CreatedSim != null)
            {
                mRoleGivingObject.AddRoleGivingInteraction(mSim.CreatedSim);
            }
        }

        protected override ResourceKey UniformKey()
        {
            // Without a sim or a giver, the invalid key is returned and mOutfitVenueType is left
            // unchanged.
            if (mSim == null || RoleGivingObject == null)
            {
                return ResourceKey.kInvalidResourceKey;
            }

            // Stored here so a later StartRole can tell whether the venue type has changed since
            // this uniform was chosen.
            mOutfitVenueType = RoleGivingObject.LotCurrent.GetMetaAutonomyType;
            return Bartending.GetBarUniformKey(mSim, mOutfitVenueType, 
                Bartending.BarUniform.Pianist);
        }
    }
}

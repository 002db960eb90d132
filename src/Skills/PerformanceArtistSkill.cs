/*
 * Defines a skill whose gain rate rises for Sims who also have Athletic skill, and which returns a
 * fixed constant from GetSkillHash. ComputeSkillGainMod starts from the base modifier and adds
 * kAthleticSkillGainMod when the owner's Athletic level is above
 * kAthleticSkillGainModMinSkillLevel.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Services;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Skills
{
    public class PerformanceArtistSkill : Skill
    {  
        private const uint kHashPerformanceArtistSkill = 3016853067u;
        
        [Tunable]
        [TunableComment("Range: positive float. 0 has no effect. Description: Additional skill gain modifier for Sim with Athletic Skill of a minimum level.")]
        static float kAthleticSkillGainMod = 0.25f;
        
        [Tunable]
        [TunableComment("Range: (0-10).  Description:  Minimum skill level at which a Sim gets the skill gain mod for Athletic Skill.")]
        static int kAthleticSkillGainModMinSkillLevel = 3;
               
        public PerformanceArtistSkill(SkillNames guid)
            : base(guid)
        {
        }
        
        private PerformanceArtistSkill()
        {
        }
        
        /// <summary>
        /// The comparison is strictly greater, so with the defaults an Athletic level of 4 adds
        /// 0.25 to the base modifier while level 3 adds nothing; a skill with no owner gets only
        /// the base value.
        /// </summary>
        public override float ComputeSkillGainMod()
        {
            float mod = base.ComputeSkillGainMod();
            
            if (this.SkillOwner != null && this.SkillOwner.SkillManager.GetSkillLevel(SkillNames.Athletic) > kAthleticSkillGainModMinSkillLevel)
            {
                mod += kAthleticSkillGainMod;
            }

            return mod;
        }
        
        public override uint GetSkillHash()
        {
            return kHashPerformanceArtistSkill;
        }

    } // class
}

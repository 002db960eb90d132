/*
 * Tracks a bowling skill's chosen ball and decides which throws its owner may make. ExportContent
 * and ImportContent save and restore the ball under a fixed key, after the base skill data.
 * CanUseThrow and GetStandardThrow share one rule, level 5 plus a teen-or-older owner, so the
 * throw GetStandardThrow returns is the one CanUseThrow accepts. GetSpecialThrows filters every
 * enum value through CanUseThrow.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.Skills
{
    public class BowlingSkill : Skill
    {
        /// <summary>
        /// Property key shared by export and import; changing it leaves saved ball choices unread.
        /// </summary>
        private const uint kBowlingBallHash = 377077788U;

        private const uint kBowlingSkillHash = 1895256567U;

        private BowlingBalls mBowlingBall;

        public BowlingSkill() 
        {
        }

        public BowlingSkill(SkillNames skill) : base(skill)
        {
        }

        public BowlingBalls BowlingBall
        {
            get
            {
                return this.mBowlingBall;
            }
        }

        public override bool ExportContent(IPropertyStreamWriter writer)
        {
            base.ExportContent(writer);
            // Written after the base data, with the enum stored as its raw unsigned value.
            writer.WriteUint32(kBowlingBallHash, (uint)this.mBowlingBall);
            return true;
        }

        public override bool ImportContent(IPropertyStreamReader reader)
        {
            base.ImportContent(reader);
            uint input;
            // When the key is absent the default 0 is read, so the ball falls back to the enum
            // value 0.
            reader.ReadUint32(kBowlingBallHash, out input, 0);
            this.mBowlingBall = (BowlingBalls)input;
            return true;
        }

        public bool CanUseThrow(ThrowType throwType)
        {
            // Level 5 is the cutoff: below it only Standard is allowed, from it Special for a
            // teen or older owner, and Standard otherwise.
            switch (throwType)
            {
                case ThrowType.Standard:
                    return !(this.SkillLevel >= 5 && base.mSkillOwner.TeenOrAbove);
                case ThrowType.Cheat:
                    return false;
                case ThrowType.Miss:
                    return false;
                case ThrowType.NoBall:
                    return false;
                case ThrowType.Special:
                    return (this.SkillLevel >= 5 && base.mSkillOwner.TeenOrAbove);
            }
            return false;
        }

        public List<ThrowType> GetSpecialThrows()
        {
            List<ThrowType> list = new List<ThrowType>();
            foreach (ThrowType type in Enum.GetValues(typeof(ThrowType)))
            {
                // Standard, Special and Reset are skipped, so only throws outside the level-based
                // pair can be added, and only if CanUseThrow allows them.
                if(((((type != ThrowType.Standard) && (type != ThrowType.Special)) && (type != ThrowType.Reset)) && this.CanUseThrow(type)))
                {
                    list.Add(type);
                }
            }
            return list;
        }

        public ThrowType GetStandardThrow()
        {
            if(this.SkillLevel >= 5 && base.mSkillOwner.TeenOrAbove)
            {
                return ThrowType.Special;
            }
            return ThrowType.Standard;
        }

        public GameObject GetBowlingBall()
        {
            return (GlobalFunctions.CreateObjectOutOfWorld("bowlingBall", (ProductVersion)131072U) as GameObject);
        }
    }
}

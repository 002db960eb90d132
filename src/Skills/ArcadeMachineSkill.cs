/*
 * Tracks the total in-game hours a sim spends gaining this skill, in addition to the base skill
 * behaviour. StartSkillGain stamps the start time. StopSkillGain adds the elapsed hours and zeroes
 * the stamp. The total is written and read under its own property key and copied over in
 * MergeTravelData.
 */
using System.Xml.Serialization;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Passport;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.Skills
{
    public class ArcadeMachineSkill : Skill
    {
        /// <summary>
        /// GetSkillHash returns this value.
        /// </summary>
        private const uint kHashArcadeMachineSkill = 2748593502u;
        /// <summary>
        /// ExportContent and ImportContent use this property key for the hours total.
        /// </summary>
        private const uint kHoursPlayed = 2401841696u;

        private float mHoursGamesPlayed;
        public float HoursOfGamesPlayed
        {
            get { return mHoursGamesPlayed; }
        }

        /// <summary>
        /// StopSkillGain treats zero Ticks as no session running. It zeroes the stamp after each
        /// addition.
        /// </summary>
        private DateAndTime mGameplayStartTime = DateAndTime.Invalid;

        public ArcadeMachineSkill(SkillNames guid)
            : base(guid)
        {
        }

        public ArcadeMachineSkill()
        {
        }

        public override uint GetSkillHash()
        {
            return kHashArcadeMachineSkill;
        }

        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            base.ExportContent(writer);
            writer.WriteFloat(kHoursPlayed, mHoursGamesPlayed);
            return true;
        }

        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            base.ImportContent(reader);
            // If the key is missing from the stream, the total defaults to 0.
            reader.ReadFloat(kHoursPlayed, out mHoursGamesPlayed, 0f);
            return true;
        }

        public override void MergeTravelData(Skill skill)
        {
            base.MergeTravelData(skill);
            ArcadeMachineSkill arcadeMachineSkill = skill as ArcadeMachineSkill;
            // The incoming total replaces the local one rather than being added to it.
            mHoursGamesPlayed = arcadeMachineSkill.mHoursGamesPlayed;
        }

        public override void StartSkillGain(float rate, bool showSkillMeterEvenForNpc, bool hideSkillMeter)
        {
            base.StartSkillGain(rate, showSkillMeterEvenForNpc, hideSkillMeter);
            // A second start without a stop in between restarts the clock, so time before the
            // second call isn't counted.
            mGameplayStartTime = SimClock.CurrentTime();
        }

        public override void StopSkillGain()
        {
            base.StopSkillGain();
            if (mGameplayStartTime.Ticks != 0L)
            {
                // Example: start at 14:00 and stop at 16:30 adds 2.5 hours.
                float num = SimClock.ElapsedTime(TimeUnit.Hours, mGameplayStartTime);
                // Zeroing the stamp before adding means a repeated StopSkillGain can't count the
                // same session twice.
                mGameplayStartTime.Ticks = 0L;
                mHoursGamesPlayed += num;
            }
        }
    }
}

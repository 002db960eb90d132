/*
 * Gives instrument skills a shared base. Each level-up adds a conversation topic to an
 * instantiated sim, and tips earned in the current gig are summed. BeingWatched, CompositionPlayed
 * and CompositionLearned are empty hooks that subclasses may override. SnakeCharming is one
 * concrete skill: two tunable level thresholds pick its animation tier, it returns a fixed skill
 * hash, and it names the basket interface as its instrument type.
 */
using System;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Skills
{
    public abstract class MusicSkill : Skill
    {
        /// <summary>
        /// This field is written only by the PlayingForTips setter and is read nowhere in this
        /// class.
        /// </summary>
        private bool mPlayingForTips;
        protected int mTipsCurrentGig;

        /// <summary>
        /// Type of the instrument used by this skill
        /// </summary>
        public abstract Type TypeOfInstrument
        {
            get;
        }

        public MusicSkill()
        {
        }

        public MusicSkill(SkillNames guid) : base(guid)
        {
        }

        public override void SkillLeveledUp()
        {
            base.SkillLeveledUp();

            Sim sim = SkillOwner.CreatedSim;
            // SkillOwner may have no instantiated sim, for example when it is not in the world. In
            // that case the level-up still applies but no topic is added.
            if (sim != null)
            {
                ActiveTopic.AddToSim(sim, "Increased Music Skill");
            }
        }

        /// <summary>
        /// Tips earned during the current gig
        /// </summary>
        public int TipsCurrentGig
        {
            get { return mTipsCurrentGig; }
        }

        /// <summary>
        /// Starting to play for tips resets the tips of the current gig
        /// </summary>
        public bool PlayingForTips
        {
            set
            {
                // The total is reset only when the flag goes from false to true. Setting true
                // again mid-gig keeps the running sum, and setting false does not clear it, so
                // TipsCurrentGig still reports the finished gig.
                if (value && !mPlayingForTips)
                {
                    mTipsCurrentGig = 0;
                }
                mPlayingForTips = value;
            }
        }

        /// <summary>
        /// This base version ignores wasFromVenue; overrides can treat venue tips differently.
        /// </summary>
        public virtual void MadeTips(int tip, bool wasFromVenue)
        {
            mTipsCurrentGig += tip;
        }

        public virtual void BeingWatched()
        {
        }

        public virtual void CompositionPlayed()
        {
        }

        public virtual void CompositionLearned(string audioClip)
        {
        }
    }

    public class SnakeCharming : MusicSkill
    {
        const uint kSnakeCharmingKey = 0x08AC889E;

        public SnakeCharming(SkillNames guid) : base(guid)
        { }

        private SnakeCharming() 
        { 
        }

        [TunableComment("Level at which sims play normal anims")]
        [Tunable]
        static int kNormalAnimLevel = 4;

        [TunableComment("Level at which sims play expert anims")]
        [Tunable]
        static int kExpertAnimLevel = 8;

        public override Sims3.SimIFace.Enums.SkillLevel GetSkillLevelParameterForJazzGraph()
        {
            // Expert is tested first, so with the defaults level 8 or above gives Expert, 4 to 7
            // gives Decent, and 0 to 3 gives Bad.
            if (this.SkillLevel >= SnakeCharming.kExpertAnimLevel)
            {
                return Sims3.SimIFace.Enums.SkillLevel.Expert;
            }
            if (this.SkillLevel >= SnakeCharming.kNormalAnimLevel)
            {
                return Sims3.SimIFace.Enums.SkillLevel.Decent;
            }

            return Sims3.SimIFace.Enums.SkillLevel.Bad;
        }

        public override uint GetSkillHash()
        {
            return kSnakeCharmingKey; 
        }

        public override Type TypeOfInstrument
        {
            get
            {
                return typeof(ISnakeCharmingBasket);
            }
        }
    }
}

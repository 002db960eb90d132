/*
 * Defines a career that counts scanned artworks, saves that count, reports it as a performance
 * metric, and allows joining only for adults who have reached a rebel influence unlock level. It
 * also offers a painting-practice tone from a set career level upward. A separate work tone,
 * HangWithCoworkersTone, forms a conversation group from randomly chosen coworkers who are not
 * strangers. It replaces the group at fixed intervals, raises each member's liking of the owner in
 * proportion to the time that has passed, and adds a social motive delta while it is active. It
 * also keeps the chat dream excluded for its duration and adjusts detention when the career is a
 * School.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.TuningValues;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Careers
{
    public class ArtAppraiserCareer : Career
    {
        private DateAndTime mLatestScanTime = default(DateAndTime);

        private int mNumArtWorkScanned = 0;
        /// <summary>
        /// This is the property id under which the scan count is saved and read back, so changing
        /// it loses counts that were saved earlier.
        /// </summary>
        private const uint kHashNumberOfNumArtWorkScanned = 0x187689DB;

        [Tunable, TunableComment("Int : Range 0-5 : Unlock level required in the Rebel Influence group to unlock this career.")]
        private static uint kRebelUnlockLevelRequiredToJoin = 5;

        public class PracticePaintingSkill : CareerTone
        {
            public class Definition : CareerToneDefinition
            {
                public Definition(string toneName)
                    : base(toneName)
                {
                }

                protected override CareerTone CreateToneOverride()
                {
                    return new PracticePaintingSkill();
                }
            }

            [Tunable, TunableComment("Logic Skill gain rate for Practice Painting Skill tone.")]
            private static float kPaintingSkillGainRate = 1f;

            [Tunable, TunableComment("Level at which Practice Painting Skill tone skill is available.")]
            private static int kPaintingToneUnlockLevel = 6;

            public override void OnTimePassed(InteractionInstance interactionInstance, float totalTime, float deltaTime)
            {
            }

            protected override void BeginCareerTone(InteractionInstance interactionInstance)
            {
                // Start and stop use the same rate field, so the gain removed in EndCareerTone
                // matches the gain added here.
                Career.OwnerDescription.SkillManager.StartGainWithoutSkillMeter(SkillNames.Painting, ArtAppraiserCareer.PracticePaintingSkill.kPaintingSkillGainRate, true);
            }

            protected override void EndCareerTone(InteractionInstance interactionInstance)
            {
                Career.OwnerDescription.SkillManager.StopSkillGain(SkillNames.Painting, ArtAppraiserCareer.PracticePaintingSkill.kPaintingSkillGainRate);
            }

            public override bool ShouldAddTone(Career career)
            {
                // With the default of 6, the tone is offered from career level 6 upward. A level 5
                // career does not get it.
                return career.CurLevel.Level >= ArtAppraiserCareer.PracticePaintingSkill.kPaintingToneUnlockLevel;
            }
        }

        public DateAndTime LatestScanTime { get { return mLatestScanTime; } set { mLatestScanTime = value; } }
        public int NumArtWorkScanned { get { return mNumArtWorkScanned; } set { mNumArtWorkScanned = value; } }

        public class MetricArtWorkScanned : PerfMetric
        {
            public MetricArtWorkScanned(XmlDbRow row, int metricNumber)
                : base(row, metricNumber)
            {
            }

            protected override float FindMetricValue(Career career)
            {
                // A career of any other type reports 0 for this metric.
                ArtAppraiserCareer artAppraiserCareer = career as ArtAppraiserCareer;
                if (artAppraiserCareer != null)
                {
                    return (float)artAppraiserCareer.NumArtWorkScanned;
                }

                return 0;
            }

            public override string MetricTitle(Career career)
            {
                return Localization.LocalizeString(career.OwnerDescription.IsFemale, "Gameplay/Careers/Metrics:TitleArtWorkScanned", new object[0]);
            }

            public override string MetricDescription(Career career)
            {
                return Localization.LocalizeString(career.OwnerDescription.IsFemale, "Gameplay/Careers/Metrics:DescriptionTitleArtWorkScanned", new object[0]);
            }
        }
        //Default Constructor
        public ArtAppraiserCareer()
        {
        }

        //Constructor
        public ArtAppraiserCareer(XmlDbRow myRow, XmlDbTable levelTable, XmlDbTable eventDataTable)
            : base(myRow, levelTable, eventDataTable)
        {
        }

        protected override bool ExportContent(IPropertyStreamWriter writer)
        {
            // Only the scan count is written. LatestScanTime is not part of this stream.
            writer.WriteInt32(kHashNumberOfNumArtWorkScanned, mNumArtWorkScanned);

            return true;
        }


        protected override bool ImportContent(IPropertyStreamReader reader)
        {
            // A save without this property reads back 0.
            reader.ReadInt32(kHashNumberOfNumArtWorkScanned, out mNumArtWorkScanned, 0);

            return true;
        }

        public override bool CanAcceptCareer(ObjectGuid simGuid, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // The age and skill checks run only if the sim object is found. Otherwise the decision
            // goes straight to the base class. An age rejection comes before the skill check, and
            // each rejection sets its own tooltip.
            Sim career = GameObject.GetObject<Sim>(simGuid);
            if (career != null)
            {
                if (career.SimDescription.TeenOrBelow)
                {
                    greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Career.LocalizeCareerString(career.IsFemale, "TooYoungForCareer"));
                    return false;
                }

                if (career.SkillManager != null)
                {
                    InfluenceSkillRebel skill = career.SkillManager.GetSkill<InfluenceSkillRebel>(SkillNames.InfluenceRebel);
                    // A missing rebel skill rejects the sim just like a low unlock level does. For
                    // example, unlock level 4 against the default of 5 fails.
                    if ((skill == null) || (skill.CurrentUnlockLevel < kRebelUnlockLevelRequiredToJoin))
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Career.LocalizeCareerString(career.IsFemale, "UnavailableRebelUnlock"));
                        return false;
                    }

                }
            }

            return base.CanAcceptCareer(simGuid, ref greyedOutTooltipCallback);
        }
    }

    public class HangWithCoworkersTone : CareerTone
    {
        private const string sLocalizationKey = "Gameplay/Careers/HangWithCoworkersTone";

        [Tunable]
        private static float kRelationshipPerHour = 2;

        [Tunable]
        private static float kNumMinutesBetweenSocializeSwitch = 120;

        [Tunable, TunableComment("Range:  Positive floats " +
            " Description:  Minimum time in Sim minutes that you have to be chatting to fulfill chat dreams during work tones")]
        protected static float kMinimumChatTimeToFulfillDream = 30f;

        [Tunable, TunableComment("Amount of social gain for the Motive Delta associated with being in this tone.")]
        private static float kSocialChange = 5;

        /// <summary>
        /// Holds the current conversation group. SetNextConversation rebuilds it, and OnTimePassed
        /// splits the relationship gain across it.
        /// </summary>
        protected List<SimDescription> mSimsInConv = new List<SimDescription>();

        private MotiveDelta mSocialDelta;

        /// <summary>
        /// Starts at 1 so that the n-th switch happens when total time reaches n times the
        /// interval. With the default of 120, switches fall at 120 and 240 minutes.
        /// </summary>
        private int mNumSwitches = 1;

        public class Definition : CareerToneDefinition
        {
            public Definition(string name)
                : base(name)
            {
            }

            protected override CareerTone CreateToneOverride()
            {
                return new HangWithCoworkersTone();
            }
        }

        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString("Gameplay/Careers/HangWithCoworkersTone:" + name, parameters);
        }

        protected override void BeginCareerTone(InteractionInstance interactionInstance)
        {
            // The delta is kept so EndCareerTone can remove exactly this motive delta. The first
            // group is picked as soon as the tone begins.
            mSocialDelta = interactionInstance.AddMotiveDelta(CommodityKind.Social, kSocialChange);
            SetNextConversation();
            interactionInstance.AddExcludedDream(DreamsAndPromises.DreamNames.chat);
            base.BeginCareerTone(interactionInstance);
        }

        protected override void EndCareerTone(InteractionInstance interactionInstance)
        {
            if (mSocialDelta != null)
                interactionInstance.RemoveMotiveDelta(mSocialDelta);
            interactionInstance.RemoveExcludedDream(DreamsAndPromises.DreamNames.chat);
            base.EndCareerTone(interactionInstance);
        }

        public override bool ShouldAddTone(Career career)
        {
            return career.Coworkers.Count > 0;
        }

        public override bool Test(InteractionInstance ii, out StringDelegate reason)
        {
            reason = null;
            School school = Career as School;
            // Detention blocks the tone without giving a reason. Having no known coworker blocks
            // it with a localized reason.
            if (school != null && school.CurentDetentionStatus == School.DetentionStatus.InDetention)
            {
                return false;
            }
            else if (!CoworkerKnown())
            {
                reason = delegate (IInteractionInstance inst)
                {
                    return LocalizeString("MustMeetSomeone");
                };
                return false;
            }
            return true;
        }

        public override void OnTimePassed(InteractionInstance interactionInstance, float totalTime, float deltaTime)
        {
            if ((totalTime / mNumSwitches) >= kNumMinutesBetweenSocializeSwitch)
            {
                SetNextConversation();
                mNumSwitches++;
            }
            // Converts elapsed minutes into hours, so the per-hour rate scales with tick length.
            float motiveDelta = deltaTime / 60f;
            float num = kRelationshipPerHour;
            SkillManager skillManager = Career.OwnerDescription.SkillManager;
            SkillNames charisma = SkillNames.Charisma;
            int skillLevel = skillManager.GetSkillLevel(charisma);
            if (skillLevel >= 1)
            {
                // The charisma multiplier table is indexed by level minus one. Level 0 uses no
                // multiplier.
                num *= Charisma.ImproveCoworkerRelationshipForLevel[skillLevel - 1];
            }
            if (Career.OwnerDescription.TraitManager.HasElement(TraitNames.Schmoozer))
            {
                num *= TraitTuning.SchmoozerTraitCareerToneMultiplier;
            }
            if (Career.OwnerDescription.TraitManager.HasElement(TraitNames.OfficeHero))
            {
                num *= TraitTuning.OfficeHeroRelationshipMultiplier;
            }

            Sim actor = Career.OwnerDescription.CreatedSim;
            // The hourly gain is split evenly across the group. For example, 30 minutes at the
            // default rate of 2 with two coworkers and no modifiers gives 0.5 × 2 / 2 = 0.5 liking
            // each. An empty group skips the loop, so no division happens.
            foreach (SimDescription sim in mSimsInConv)
            {
                Relationship simRel = sim.GetRelationship(Career.OwnerDescription, true);
                simRel.LTR.UpdateLiking(motiveDelta * (num / ((float)mSimsInConv.Count)));
            }
            // Detention is updated on every tick, whether or not the group is empty.
            if (Career is School)
            {
                School school = Career as School;
                school.UpdateDetention(school.SchoolTuning.DetentionChangeTalkToFriends, false);
            }
        }

        protected void SetNextConversation()
        {
            // Resets the base tone's time counter whenever a new group forms.
            mTotalTime = 0f;
            mSimsInConv.Clear();
            List<SimDescription> coworkersKnown = GetCoworkersKnown();
            if (coworkersKnown.Count > 0)
            {
                // The group size is a random value between 1 and the number of known coworkers. If
                // nobody is known, the group stays empty.
                int @int = RandomUtil.GetInt(1, coworkersKnown.Count);
                for (int i = 0; i < @int; i++)
                {
                    SimDescription randomObjectFromList = RandomUtil.GetRandomObjectFromList<SimDescription>(coworkersKnown);
                    mSimsInConv.Add(randomObjectFromList);
                    // Removing each chosen coworker from the candidates means nobody is picked
                    // twice.
                    coworkersKnown.Remove(randomObjectFromList);
                }
                Sim createdSim = Career.OwnerDescription.CreatedSim;
                // Chat events go out only while the owner has an instantiated sim. Each group
                // member produces one event.
                if (createdSim != null)
                {
                    foreach (SimDescription item in mSimsInConv)
                    {
                        EventTracker.SendEvent(new SocialEvent(EventTypeId.kSocialInteraction, createdSim, item, "Chat", false, true, false, CommodityTypes.Undefined));
                    }
                }
            }
        }

        /// <summary>
        /// True as soon as any coworker is not a stranger to the owner. This is the same rule
        /// GetCoworkersKnown uses to build its list.
        /// </summary>
        protected bool CoworkerKnown()
        {
            foreach (SimDescription coworker in Career.Coworkers)
            {
                if (!Relationship.AreStrangers(coworker, Career.OwnerDescription))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Virtual, so a subclass can change who counts as a known coworker and therefore who can
        /// join a conversation.
        /// </summary>
        protected virtual List<SimDescription> GetCoworkersKnown()
        {
            List<SimDescription> list = new List<SimDescription>(Career.Coworkers.Count);
            foreach (SimDescription coworker in Career.Coworkers)
            {
                if (!Relationship.AreStrangers(coworker, Career.OwnerDescription))
                {
                    list.Add(coworker);
                }
            }
            return list;
        }
    }
}

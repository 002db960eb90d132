/*
 * Implements the Charisma skill: it holds back level-ups until the owner knows and is friends with
 * enough non-family Sims, and it provides social effects that other code calls with an actor and a
 * target. Per-level requirement and boost tables are static and are filled by ParseSkillData from
 * a data table, and every gating check and effect indexes them by the current skill level. Per-Sim
 * counters and the "is new" flags of the lifetime opportunities are instance fields that are
 * saved, loaded and carried across travel under fixed hash keys. CreateSkillJournalInfo builds the
 * nested journal stat and opportunity objects, and each one reads its data live from the skill or
 * from the owner's CharismaStats.
 */
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.UI.Hud;
using System;
using System.Collections.Generic;

namespace Sims3.Gameplay.Skills
{
    public class Charisma : Skill
    {
        /// <summary>
        /// Prefix for every string key built by LocalizeString, which appends ":" and the entry
        /// name.
        /// </summary>
        const string sLocalizationKey = "Gameplay/Skills/Charisma";

        /// <summary>
        /// Hash keys identify each saved value in the property stream, so ExportContent and
        /// ImportContent must use the same key for the same field.
        /// </summary>
        const uint kHashAthleticSkill = 1592307184u;
        const uint kHashSmoothRecoveries = 4209001010u;

        const uint kHashCelebrityIsNew = 1185126626u;
        const uint kHashPersonableIsNew = 1825058060u;
        const uint kHashSuperFriendlyIsNew = 3162430115u;
        const uint kHashBestBestFriendIsNew = 3382124777u;
        const uint kHashComedianIsNew = 4281889245u;
        const uint kHashScares = 820940638u;
        const uint kHashInsults = 80099587u;
        const uint kHashFights = 2704055948u;

        /// <summary>
        /// The tunable thresholds below are compared with "&gt;=" against the owner's
        /// CharismaStats, so reaching the value exactly counts as achieved.
        /// </summary>
        [Tunable]
        static int kNumberTraitsForPersonable = 60;

        [Tunable]
        static int kNumberOfKnownSimsForCelebrity = 50;

        [Tunable]
        static int kNumberOfFriendsForSuperFriendly = 30;

        [Tunable]
        static int kNumberOfBestFriendForBBF = 15;

        [Tunable]
        public static int kNumberOfJokesForComedian = 2;

        [Tunable]
        public static int kLtrBoostForCelebrity = 25;

        /// <summary>
        /// Static tables shared by all Charisma instances and filled by ParseSkillData. The two
        /// requirement arrays hold one entry fewer than the per-level float arrays.
        /// </summary>
        public static uint[] RelationshipRequirementForLevel;
        public static uint[] FriendshipRequirementForLevel;
        public static float[] BoostLongTermRelationshipForLevel;
        public static float[] ImproveCoworkerRelationshipForLevel;
        public static float[] ImproveRelationshipWithBossForLevel;
        public static float[] ImproveRelationshipWithPartnerForLevel;

        /// <summary>
        /// Counts the owner's Smooth Recovery uses. It is raised only by the static SmoothRecovery
        /// method and is shown by the SmoothRecoveries journal stat.
        /// </summary>
        int mSmoothRecoveries;

        /// <summary>
        /// Backing flags for each lifetime opportunity's IsNew property. They start true and are
        /// saved and restored with the skill.
        /// </summary>
        bool mCelebrityIsNew = true;
        bool mPersonableIsNew = true;
        bool mSuperFriendlyIsNew = true;
        bool mBestBestFriendIsNew = true;
        bool mComedianIsNew = true;

        int mScares = 0;
        int mInsults = 0;
        int mFights = 0;

        /// <summary>
        /// Makes sure the gating notification appears once per level. SkillLeveledUp clears it so
        /// the next level can warn again.
        /// </summary>
        bool mbDisplayedGatingNotification = false;

        /// <summary>
        /// Journal lists are not persisted. They stay null until CreateSkillJournalInfo builds
        /// them.
        /// </summary>
        [Persistable(false)]
        List<ITrackedStat> mTrackedStats;

        [Persistable(false)]
        List<ILifetimeOpportunity> mLifetimeOpportunities;

        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }

        public Charisma(SkillNames guid)
            : base(guid)
        {
        }

        private Charisma()
        {
        }

        public override void OnInstantiated()
        {
            // The topic is added only when the Sim is instantiated in the world, because
            // ActiveTopic needs a live Sim rather than just a description.
            Sim simCreated = SkillOwner.CreatedSim;
            if (simCreated != null)
            {
                ActiveTopic.AddToSim(mSkillOwner.CreatedSim, "Smooth Recovery");
            }
        }


        /// <summary>
        /// Only give this skill when we know about enough other Sims
        /// </summary>
        public override bool GateRequirementsSatisfied()
        {
            // Each requirement check defaults to false, so at a level with no table entry
            // (SkillLevel at or past the array length) the gate is never reported as satisfied.
            bool relationship = false;
            if (SkillLevel < RelationshipRequirementForLevel.Length)
            {
                // Uses the table entry for the current level, which ParseSkillData takes from the
                // data row of the next level. For example, at level 2 this compares against row
                // 3's Relationship_Requirement.
                relationship = (SkillOwner.NumNonFamilyRelationships() >= RelationshipRequirementForLevel[SkillLevel]);
            }
            bool friends = false;
            if (SkillLevel < FriendshipRequirementForLevel.Length)
            {
                friends = (SkillOwner.NumNonFamilyFriends() >= FriendshipRequirementForLevel[SkillLevel]);
            }
            // Both the relationship and the friendship counts must be met.
            return (friends && relationship);

        }

        protected override void OnGateRequirementsPending()
        {
            // The base behaviour runs first, then the one-time notification.
            base.OnGateRequirementsPending();

            // Display a notification the 1st time this occurs
            if (mbDisplayedGatingNotification == false)
            {
                // The flag is set before the Sim check, so if the owner has no live Sim the
                // warning for this level is skipped rather than postponed.
                mbDisplayedGatingNotification = true;

                Sim simCreated = SkillOwner.CreatedSim;
                if (simCreated != null)
                {
                    // Arguments are the owner, the friends needed and the relationships needed, in
                    // the order the localized string expects.
                    string loc = LocalizeString("GatingRequirementsTNS", SkillOwner, FriendshipRequirementForLevel[SkillLevel], RelationshipRequirementForLevel[SkillLevel]);
                    simCreated.ShowTNSIfSelectable(loc, StyledNotification.NotificationStyle.kGameMessageNegative, ObjectGuid.InvalidObjectGuid, simCreated.ObjectId);
                }
            }
        }

        public override string GateRequirementsNotSatisfiedDelegate()
        {
            return LocalizeString("GateRequirementsNotSatisfied");
        }

        public override void OnSkillAddition(bool suppressTNS)
        {
            // Charismatic Sims gain this skill faster. The modifier added is the trait multiplier
            // minus one, so a multiplier of 1.5 adds 0.5 on top of normal gain. This runs before
            // the base addition.
            if (mSkillOwner.TraitManager.HasElement(TraitNames.Charismatic))
            {
                // Skill gain
                mSkillOwner.SkillManager.AddToSkillGainModifier(SkillNames.Charisma, TraitTuning.CharismaticTraitSimSkillMultiplier - 1);
            }

            base.OnSkillAddition(suppressTNS);
        }

        public override void SkillLeveledUp()
        {
            base.SkillLeveledUp();

            // Re-arms the gating notification so it can fire again when the new level is gated.
            mbDisplayedGatingNotification = false;

            if (mSkillOwner.CreatedSim != null)
            {
                ActiveTopic.AddToSim(mSkillOwner.CreatedSim, "Smooth Recovery");
            }
        }

        /// <summary>
        /// Forces the gate for the current level to be met by changing relationships with visible
        /// Sims. It returns false when the skill is not gated, when there is no requirement entry
        /// for this level, or when too few other Sims are visible to meet the relationship count.
        /// </summary>
        public override bool ForceLevelUpRequirementsComplete()
        {
            if (!GatedFromLevelingUp || SkillLevel >= RelationshipRequirementForLevel.Length)
            {
                return false;
            }

            int skillLevel = SkillLevel;
            // VisibleActors includes the owner, so one is subtracted. For example, 6 visible
            // actors and a requirement of 5 passes, while a requirement of 6 fails.
            if ((Sim.VisibleActors.Count - 1) < RelationshipRequirementForLevel[skillLevel])
            {
                return false;
            }

            // Both counts are read once and then raised locally as relationships are changed,
            // instead of being queried again on each pass.
            int numFriends = SkillOwner.NumNonFamilyFriends();
            int numRelationships = SkillOwner.NumNonFamilyRelationships();

            foreach (Sim currentSim in Sim.VisibleActors)
            {
                if (currentSim.SimDescription == SkillOwner)
                {
                    continue;
                }

                // Stops changing strangers as soon as the relationship requirement is reached.
                if (numRelationships >= RelationshipRequirementForLevel[skillLevel])
                {
                    break;
                }

                if (Relationship.AreStrangers(SkillOwner, currentSim.SimDescription))
                {
                    // Passing true creates the relationship record for a stranger, which is then
                    // forced to Friendly.
                    Relationship rel = Relationship.Get(SkillOwner, currentSim.SimDescription, true);

                    rel.ForceChangeState(LongTermRelationshipTypes.Friendly);

                    ++numRelationships;
                }
            }

            // Second pass: promotes existing non-friend relationships to Friend until the
            // friendship requirement is met. Passing false to Relationship.Get means Sims without
            // a relationship are skipped.
            foreach (Sim currentSim in Sim.VisibleActors)
            {
                if (currentSim == Sim.ActiveActor)
                {
                    continue;
                }

                if (numFriends >= FriendshipRequirementForLevel[skillLevel])
                {
                    break;
                }

                Relationship rel = Relationship.Get(SkillOwner, currentSim.SimDescription, false);

                if ((rel != null) && !rel.AreFriends())
                {
                    rel.ForceChangeState(LongTermRelationshipTypes.Friend);

                    ++numFriends;
                }
            }

            // Returns true once it has run both passes, even if too few Sims were available to
            // reach the friendship count.
            return true;
        }

        public override void SetupAmbientRabbitholeSkillClassSounds(ObjectGuid targetGuid, ref ObjectSound classSound1, ref ObjectSound classSound2)
        {
            // Sounds are set up only when the target is a servo bot arena. For any other target
            // both ref sounds are left untouched.
            IServoBotArena servoBotArena = targetGuid.ObjectFromId<IServoBotArena>();

            if (servoBotArena != null)
            {
                classSound1 = new ObjectSound(targetGuid, "rhole_bot_arena_class_loop");
                classSound1.StartLoop();
                classSound2 = new ObjectSound(targetGuid, "rhole_bot_arena_class_act_oneshot");
                classSound2.StartLoop();
            }
        }

        public void StopCharismaGain()
        {
            // Public wrapper so outside code can stop Charisma gain without reaching the protected
            // base call.
            StopSkillGain();
        }

        /// <summary>
        /// Scare, insult and fight counters are only incremented here and are saved and restored
        /// with the skill.
        /// </summary>
        public void DidScare()
        {
            mScares++;
        }

        public void DidInsult()
        {
            mInsults++;
        }

        public void Fought()
        {
            mFights++;
        }

        public int GetNumberOfScares()
        {
            return mScares;
        }

        public int GetNumberOfInsults()
        {
            return mInsults;
        }

        public int GetNumberOfFights()
        {
            return mFights;
        }



        /// <summary>
        /// Sim wants to meet someone completely new. The sim will get a longterm relationship boost
        /// on this first meeting
        /// </summary>
        /// <param name="actor">The sim meeting the new character</param>
        /// <param name="target">The sim they are meeting for the first time</param>
        public static void CharmingIntroduction(Sim actor, Sim target)
        {
            // Passing true creates the relationship if the two Sims have never met.
            Relationship rel = Relationship.Get(actor, target, true);
            int skillLevel = actor.SkillManager.GetSkillLevel(SkillNames.Charisma);

            // The level is range-checked before indexing, so a negative level or one past the
            // table leaves liking unchanged.
            if ((skillLevel >= 0) && (skillLevel < BoostLongTermRelationshipForLevel.Length))
            {
                // Adds this level's Charming_Introduction_Boost, from the matching data row, to
                // long-term liking.
                rel.LTR.UpdateLiking(BoostLongTermRelationshipForLevel[skillLevel]);
            }
        }

        /// <summary>
        /// During a normal conversation this skill may cause the active actor to uncover
        /// an interesting trait about the conversation panner
        /// </summary>
        /// <param name="actor">The sim actively engaging in the conversation</param>
        /// <param name="target">The sim panning in the converstaion</param>
        public static void GetToKnow(Sim actor, Sim target)
        {
            // A roll from 0 to 100 is compared with a percentage tunable, so a tunable of 25
            // succeeds about a quarter of the time.
            float chanceSmoothRecovery = RandomUtil.GetFloat(0, 100);

            if (chanceSmoothRecovery < SocialComponent.kPercentChanceOfLearningRandomTraitIfCharismatic)
            {
                Relationship rel = Relationship.Get(actor, target, true);

                InformationLearnedAboutSim learnedKnowledge = rel.InformationAbout(target);
                // Reveals one trait of the target through the relationship's knowledge record for
                // that target.
                learnedKnowledge.LearnOneTrait(actor, target);
            }
        }

        /// <summary>
        /// Actor says the last thing they said was just a misstatement and they wanted to make
        /// a "Smooth Recovery"
        /// </summary>
        /// <param name="actor">The sim making the Smoot Recovery statement. Usually the active sim</param>
        /// <param name="target">The sim that just heard the error</param>
        public static void SmoothRecovery(Sim actor, Sim target)
        {
            Relationship rel = Relationship.Get(actor, target, true);

            Relationship.PreviousRelationship previousRelationship = rel.PreviousRelationshipAttributes;
            // Undoing happens only when a previous social context was recorded. Otherwise only the
            // counter below changes.
            if (rel != null && previousRelationship != null && previousRelationship.Stc != ShortTermContextTypes.Undefined)
            {
                STCData socialContext = STCData.Get(previousRelationship.Stc);

                // Restores the short-term context and long-term liking to the values saved before
                // the last social, which reverses that social's effect.
                rel.STC.UndoCurrentSTC(socialContext.Commodity, actor.SimDescription, previousRelationship.STCLiking);
                rel.LTR.UndoCurrentLTR(previousRelationship.LTRInteractionBits, previousRelationship.LTRLiking);

                // Marks the reversed social as positive for later checks of the previous
                // interaction.
                rel.PreviousRelationshipAttributes.WasPreviousSocialPositive = true;
            }

            Charisma skill = actor.SkillManager.GetSkill<Charisma>(SkillNames.Charisma);
            // The counter is raised whether or not anything was undone, and it is read from the
            // actor's own Charisma skill.
            ++skill.mSmoothRecoveries;
        }

        public override bool ParseSkillData(XmlDbTable skillData)
        {
            // An empty table returns false and leaves the existing static tables as they were.
            if (skillData.Rows.Count > 0)
            {
                int curRow = 0;
                int numRows = skillData.Rows.Count;
                // Row 0 is the starting level and has no requirement, so the requirement arrays
                // have one entry fewer. With 11 rows they get 10 entries, while the per-level
                // float arrays get 11.
                RelationshipRequirementForLevel = new uint[numRows - 1];
                FriendshipRequirementForLevel = new uint[numRows - 1];
                BoostLongTermRelationshipForLevel = new float[numRows];
                ImproveCoworkerRelationshipForLevel = new float[numRows];
                ImproveRelationshipWithBossForLevel = new float[numRows];
                ImproveRelationshipWithPartnerForLevel = new float[numRows];

                foreach (XmlDbRow row in skillData.Rows)
                {
                    // The requirement from row n is stored at index n - 1, so index L holds what
                    // is needed to rise from level L.
                    if (curRow > 0)
                    {
                        // Requirements are read as ints and cast to uint. The column names must
                        // match the data table's columns as spelled here.
                        int tempInt = row.GetInt("Relationship_Requirement");
                        RelationshipRequirementForLevel[curRow - 1] = (uint)tempInt;

                        tempInt = row.GetInt("Friendship_Requirement");
                        FriendshipRequirementForLevel[curRow - 1] = (uint)tempInt;
                    }

                    // Per-level boosts are indexed by row number, so index L is the value for
                    // skill level L.
                    BoostLongTermRelationshipForLevel[curRow] = row.GetFloat("Charming_Introduction_Boost");
                    ImproveCoworkerRelationshipForLevel[curRow] = row.GetFloat("Improve_Coworker_Relatinoships");
                    ImproveRelationshipWithBossForLevel[curRow] = row.GetFloat("Improve_Relatinoship_With_Boss");
                    ImproveRelationshipWithPartnerForLevel[curRow] = row.GetFloat("Improve_Relatinoship_With_Partner");

                    ++curRow;
                }

                return true;
            }

            return false;
        }

        public override string HintText
        {
            get
            {
                // At levels past the requirement tables no hint is given and null is returned.
                if ((SkillLevel < FriendshipRequirementForLevel.Length) && (SkillLevel < RelationshipRequirementForLevel.Length))
                {
                    // Arguments are current friends, required friends, current relationships and
                    // required relationships, in that order.
                    return LocalizeString("GatingRequirements", SkillOwner.NumNonFamilyFriends(), FriendshipRequirementForLevel[SkillLevel], SkillOwner.NumNonFamilyRelationships(), RelationshipRequirementForLevel[SkillLevel]);
                }
                return null;
            }
        }

        public override List<ITrackedStat> TrackedStats
        {
            get
            {
                // Null until CreateSkillJournalInfo has run.
                return mTrackedStats;
            }
        }

        public override List<ILifetimeOpportunity> LifetimeOpportunities
        {
            get
            {
                return mLifetimeOpportunities;
            }
        }

        public override void CreateSkillJournalInfo()
        {
            // Rebuilds both journal lists from scratch each call. The list order is the order in
            // which the entries are shown.
            mTrackedStats = new List<ITrackedStat>();
            mTrackedStats.Add(new RelationshipsNeeded(this));
            mTrackedStats.Add(new FriendsNeeded(this));
            mTrackedStats.Add(new Relationships(this));
            mTrackedStats.Add(new Friends(this));
            mTrackedStats.Add(new BestFriends(this));
            mTrackedStats.Add(new TraitsLearned(this));
            mTrackedStats.Add(new SmoothRecoveries(this));
            mTrackedStats.Add(new JokesTold(this));

            mLifetimeOpportunities = new List<ILifetimeOpportunity>();
            mLifetimeOpportunities.Add(new Celebrity(this));
            mLifetimeOpportunities.Add(new Personable(this));
            mLifetimeOpportunities.Add(new SuperFriendly(this));
            mLifetimeOpportunities.Add(new BestBestFriend(this));
            mLifetimeOpportunities.Add(new Comedian(this));
        }

        public static void CheckForNewLifetimeOpp(SimDescription actorDescription)
        {
            // Does nothing for Sims without the Charisma skill.
            Charisma charisa = actorDescription.SkillManager.GetSkill<Charisma>(SkillNames.Charisma);
            if (charisa != null)
            {
                charisa.TestForNewLifetimeOpp();
            }
        }

        /// <summary>
        /// The four checks below each compare one CharismaStats figure with its tunable threshold,
        /// inclusive of the threshold. Comedian does the same comparison inline.
        /// </summary>
        public bool IsPersonable()
        {
            return (SkillOwner.CharismaStats.TraitsLearned >= kNumberTraitsForPersonable);
        }

        public bool IsSuperFriendly()
        {
            return (SkillOwner.CharismaStats.FriendSims >= kNumberOfFriendsForSuperFriendly);
        }

        public bool IsBestBestFriend()
        {
            return (SkillOwner.CharismaStats.BestFriendSims >= kNumberOfBestFriendForBBF);
        }

        public bool IsCelebrity()
        {
            return (SkillOwner.CharismaStats.KnownSims >= kNumberOfKnownSimsForCelebrity);
        }

        public override uint GetSkillHash()
        {
            return kHashAthleticSkill;
        }

        public override bool ExportContent(IPropertyStreamWriter writer)
        {
            // Base data is written first, then the Charisma fields, each under its own hash key.
            base.ExportContent(writer);

            writer.WriteInt32(kHashSmoothRecoveries, mSmoothRecoveries);

            writer.WriteBool(kHashCelebrityIsNew, mCelebrityIsNew);
            writer.WriteBool(kHashPersonableIsNew, mPersonableIsNew);
            writer.WriteBool(kHashSuperFriendlyIsNew, mSuperFriendlyIsNew);
            writer.WriteBool(kHashBestBestFriendIsNew, mBestBestFriendIsNew);
            writer.WriteBool(kHashComedianIsNew, mComedianIsNew);
            writer.WriteInt32(kHashScares, mScares);
            writer.WriteInt32(kHashInsults, mInsults);
            writer.WriteInt32(kHashFights, mFights);

            return true;
        }

        public override bool ImportContent(IPropertyStreamReader reader)
        {
            // Reads fall back to defaults when a key is missing: 0 for counters and true for the
            // "is new" flags, matching the field initializers.
            base.ImportContent(reader);

            reader.ReadInt32(kHashSmoothRecoveries, out mSmoothRecoveries, 0);

            reader.ReadBool(kHashCelebrityIsNew, out mCelebrityIsNew, true);
            reader.ReadBool(kHashPersonableIsNew, out mPersonableIsNew, true);
            reader.ReadBool(kHashSuperFriendlyIsNew, out mSuperFriendlyIsNew, true);
            reader.ReadBool(kHashBestBestFriendIsNew, out mBestBestFriendIsNew, true);
            reader.ReadBool(kHashComedianIsNew, out mComedianIsNew, true);
            reader.ReadInt32(kHashScares, out mScares, 0);
            reader.ReadInt32(kHashInsults, out mInsults, 0);
            reader.ReadInt32(kHashFights, out mFights, 0);

            return true;
        }

        public override void MergeTravelData(Skill skill)
        {
            base.MergeTravelData(skill);

            // The incoming skill is expected to be a Charisma. All counters and flags are copied
            // over after the base merge.
            Charisma oldCharisma = skill as Charisma;

            mSmoothRecoveries = oldCharisma.mSmoothRecoveries;

            mCelebrityIsNew = oldCharisma.mCelebrityIsNew;
            mPersonableIsNew = oldCharisma.mPersonableIsNew;
            mSuperFriendlyIsNew = oldCharisma.mSuperFriendlyIsNew;
            mBestBestFriendIsNew = oldCharisma.mBestBestFriendIsNew;
            mComedianIsNew = oldCharisma.mComedianIsNew;

            mScares = oldCharisma.mScares;
            mInsults = oldCharisma.mInsults;
            mFights = oldCharisma.mFights;
        }

        /// <summary>
        /// Journal stat showing how many more non-family relationships the current level requires.
        /// </summary>
        private class RelationshipsNeeded : ITrackedStat
        {
            Charisma mSkill;

            public RelationshipsNeeded(Charisma skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get
                {
                    // Nothing is shown at max level, where no further requirement applies.
                    if (mSkill.SkillLevel < mSkill.MaxSkillLevel)
                    {
                        int relatinships = mSkill.SkillOwner.NumNonFamilyRelationships();
                        // The remaining count is clamped at zero. For example, a requirement of 5
                        // with 7 relationships shows 0, not -2.
                        relatinships = (int)RelationshipRequirementForLevel[mSkill.SkillLevel] - relatinships;
                        relatinships = Math.Max(0, relatinships);

                        return LocalizeString("RelationshipsNeeded", relatinships);
                    }

                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Journal stat for the friendship requirement, computed in the same way as
        /// RelationshipsNeeded.
        /// </summary>
        private class FriendsNeeded : ITrackedStat
        {
            Charisma mSkill;

            public FriendsNeeded(Charisma skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get
                {
                    if (mSkill.SkillLevel < mSkill.MaxSkillLevel)
                    {
                        int friends = mSkill.SkillOwner.NumNonFamilyFriends();
                        // Remaining friends needed, clamped at zero. For example, a requirement of
                        // 4 with 1 friend shows 3.
                        friends = (int)FriendshipRequirementForLevel[mSkill.SkillLevel] - friends;
                        friends = Math.Max(0, friends);

                        return LocalizeString("FriendsNeeded", friends);
                    }

                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// The stats from here on display lifetime counts read live from the owner's CharismaStats,
        /// except SmoothRecoveries, which reads the skill's own counter.
        /// </summary>
        private class Relationships : ITrackedStat
        {
            Charisma mSkill;

            public Relationships(Charisma skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get
                {
                    return LocalizeString("Relationships", mSkill.SkillOwner.CharismaStats.KnownSims);
                }
            }
        }

        private class Friends : ITrackedStat
        {
            Charisma mSkill;

            public Friends(Charisma skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get
                {
                    return LocalizeString("Friends", mSkill.SkillOwner.CharismaStats.FriendSims);
                }
            }
        }

        private class BestFriends : ITrackedStat
        {
            Charisma mSkill;

            public BestFriends(Charisma skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get
                {
                    return LocalizeString("BestFriends", mSkill.SkillOwner.CharismaStats.BestFriendSims);
                }
            }
        }

        private class TraitsLearned : ITrackedStat
        {
            Charisma mSkill;

            public TraitsLearned(Charisma skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get
                {
                    return LocalizeString("TraitsLearned", mSkill.SkillOwner.CharismaStats.TraitsLearned);
                }
            }
        }

        private class SmoothRecoveries : ITrackedStat
        {
            Charisma mSkill;

            public SmoothRecoveries(Charisma skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get
                {
                    // Reads the counter that only the static SmoothRecovery method raises.
                    return LocalizeString("SmoothRecoveries", mSkill.mSmoothRecoveries);
                }
            }
        }

        private class JokesTold : ITrackedStat
        {
            Charisma mSkill;

            public JokesTold(Charisma skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get
                {
                    return LocalizeString("JokesTold", mSkill.SkillOwner.CharismaStats.JokesSuccesfullyTold);
                }
            }
        }

        /// <summary>
        /// Lifetime opportunity for knowing many Sims. Its IsNew state lives on the skill so that
        /// it is saved with it.
        /// </summary>
        private class Celebrity : ILifetimeOpportunity
        {
            Charisma mSkill;

            public Celebrity(Charisma skill)
            {
                mSkill = skill;
            }

            public string Title
            {
                get
                {
                    return LocalizeString("CelebrityTitle");
                }
            }

            public string RewardDescription
            {
                get
                {
                    // The threshold is passed so the description shows the current tunable value.
                    return LocalizeString("CelebrityDescription", kNumberOfKnownSimsForCelebrity);
                }
            }

            public string AchievedDescription
            {
                get
                {
                    return LocalizeString("CelebrityAchieved", mSkill.mSkillOwner);
                }
            }

            public bool Completed
            {
                get
                {
                    // Completion is evaluated on each read, so it reflects the current stats
                    // without being stored.
                    return mSkill.IsCelebrity();
                }
            }

            public bool IsNew
            {
                get
                {
                    return mSkill.mCelebrityIsNew;
                }

                // Writes through to the skill's field, which ExportContent saves.
                set
                {
                    mSkill.mCelebrityIsNew = value;
                }
            }
        }

        /// <summary>
        /// Lifetime opportunity for learning traits, completed through IsPersonable.
        /// </summary>
        private class Personable : ILifetimeOpportunity
        {
            Charisma mSkill;

            public Personable(Charisma skill)
            {
                mSkill = skill;
            }

            public string Title
            {
                get
                {
                    return LocalizeString("PersonableTitle");
                }
            }

            public string RewardDescription
            {
                get
                {
                    return LocalizeString("PersonableDescription", kNumberTraitsForPersonable);
                }
            }

            public string AchievedDescription
            {
                get
                {
                    return LocalizeString("PersonableAchieved", mSkill.mSkillOwner);
                }
            }

            public bool Completed
            {
                get
                {
                    return mSkill.IsPersonable();
                }
            }

            public bool IsNew
            {
                get
                {
                    return mSkill.mPersonableIsNew;
                }

                set
                {
                    mSkill.mPersonableIsNew = value;
                }
            }
        }

        /// <summary>
        /// Lifetime opportunity for having many friends, completed through IsSuperFriendly.
        /// </summary>
        private class SuperFriendly : ILifetimeOpportunity
        {
            Charisma mSkill;

            public SuperFriendly(Charisma skill)
            {
                mSkill = skill;
            }

            public string Title
            {
                get
                {
                    return LocalizeString("SuperFriendlyTitle");
                }
            }

            public string RewardDescription
            {
                get
                {
                    return LocalizeString("SuperFriendlyDescription", kNumberOfFriendsForSuperFriendly);
                }
            }

            public string AchievedDescription
            {
                get
                {
                    return LocalizeString("SuperFriendlyAchieved", mSkill.mSkillOwner);
                }
            }

            public bool Completed
            {
                get
                {
                    return mSkill.IsSuperFriendly();
                }
            }

            public bool IsNew
            {
                get
                {
                    return mSkill.mSuperFriendlyIsNew;
                }

                set
                {
                    mSkill.mSuperFriendlyIsNew = value;
                }
            }
        }

        /// <summary>
        /// Lifetime opportunity for having many best friends, completed through IsBestBestFriend.
        /// </summary>
        private class BestBestFriend : ILifetimeOpportunity
        {
            Charisma mSkill;

            public BestBestFriend(Charisma skill)
            {
                mSkill = skill;
            }

            public string Title
            {
                get
                {
                    return LocalizeString("BestBestFriendTitle");
                }
            }

            public string RewardDescription
            {
                get
                {
                    return LocalizeString("BestBestFriendDescription", kNumberOfBestFriendForBBF);
                }
            }

            public string AchievedDescription
            {
                get
                {
                    return LocalizeString("BestBestFriendAchieved", mSkill.mSkillOwner);
                }
            }

            public bool Completed
            {
                get
                {
                    return mSkill.IsBestBestFriend();
                }
            }

            public bool IsNew
            {
                get
                {
                    return mSkill.mBestBestFriendIsNew;
                }

                set
                {
                    mSkill.mBestBestFriendIsNew = value;
                }
            }
        }

        /// <summary>
        /// Lifetime opportunity for telling jokes successfully.
        /// </summary>
        private class Comedian : ILifetimeOpportunity
        {
            Charisma mSkill;

            public Comedian(Charisma skill)
            {
                mSkill = skill;
            }

            public string Title
            {
                get
                {
                    return LocalizeString("ComedianTitle");
                }
            }

            public string RewardDescription
            {
                get
                {
                    return LocalizeString("ComedianDescription", kNumberOfJokesForComedian);
                }
            }

            public string AchievedDescription
            {
                get
                {
                    return LocalizeString("ComedianAchieved", mSkill.mSkillOwner);
                }
            }

            public bool Completed
            {
                get
                {
                    // Unlike the other opportunities, the threshold check is made here instead of
                    // through a skill method.
                    return (mSkill.SkillOwner.CharismaStats.JokesSuccesfullyTold >= kNumberOfJokesForComedian);
                }
            }

            public bool IsNew
            {
                get
                {
                    return mSkill.mComedianIsNew;
                }

                set
                {
                    // Writes through to the skill's flag so the seen state is saved with the
                    // skill.
                    mSkill.mComedianIsNew = value;
                }
            }
        }
    }
}

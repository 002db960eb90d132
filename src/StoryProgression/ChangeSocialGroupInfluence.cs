/*
 * Changes a sim's standing in one of three social groups, represented by the nerd, rebel and
 * socialite influence skills, as a story progression action. The factory maps nine action keys to
 * a skill and one of three operations: raise an existing influence, lower it, or join a group by
 * adding the skill. The constructor picks a random sim through SimSearchContext, works out a level
 * change and records it in a creation spec. UpdateDemographics hands that spec to each
 * demographic, IsValid rechecks the sim's live skill level, and Execute moves the real skill
 * toward the level stored in the spec. The sim is kept by id and looked up again in each later
 * method.
 */
using System.Collections.Generic;

using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Skills;

namespace Sims3.Gameplay.StoryProgression
{
    class ChangeSocialGroupInfluence : StoryAction
    {
        /// <summary>
        /// Each group has an increase, a decrease and a join key, and the Factory's chain of
        /// comparisons turns each key into a skill name and a SkillActionType.
        /// </summary>
        const string kIncreaseNerd = "Increase Nerd Influence";
        const string kDecreaseNerd = "Decrease Nerd Influence";
        const string kIncreaseRebel = "Increase Rebel Influence";
        const string kDecreaseRebel = "Decrease Rebel Influence";
        const string kIncreaseSocialite = "Increase Socialite Influence";
        const string kDecreaseSocialite = "Decrease Socialite Influence";
        const string kJoinNerds = "Join Nerds";
        const string kJoinRebels = "Join Rebels";
        const string kJoinSocialites = "Join Socialites";

        /// <summary>
        /// These defaults are always replaced by the constructor arguments.
        /// </summary>
        SkillNames mSkillName = SkillNames.InfluenceNerd;
        SkillActionType mSkillAction = SkillActionType.NewSkill;

        /// <summary>
        /// Stays 0 when the constructor found no sim, and IsValid returns false for 0.
        /// </summary>
        ulong mSimDescriptionId;
        /// <summary>
        /// Spec of the chosen sim with the influence level already changed; Execute reads the
        /// target level for mSkillName from it.
        /// </summary>
        SimUtils.SimCreationSpec mNewSim;

        protected override bool IsMajorAction
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// NewSkill means joining a group, which adds an influence skill to a sim that has none of
        /// the three.
        /// </summary>
        protected enum SkillActionType
        {
            IncreaseSkill,
            DecreaseSkill,
            NewSkill
        }

        /// <summary>
        /// staticSkill is the skill definition the factory looked up; the search context uses it to
        /// check whether the sim can learn the skill and to get the skill's maximum level.
        /// </summary>
        protected ChangeSocialGroupInfluence(ActionTuning tuning, StoryProgressionService.StoryActionCreationParams actionParams, SkillNames skillName, Skill staticSkill, SkillActionType skillAction)
            : base(tuning)
        {
            mSkillName = skillName;
            mSkillAction = skillAction;

            SimSearchContext context = new SimSearchContext(mSkillName, staticSkill, mSkillAction);
            SimDescription creationSim = SelectRandomSimDescription(new SimDescriptionPredicate(context.IsValid), actionParams);
            if (creationSim != null)
            {
                mSimDescriptionId = creationSim.SimDescriptionId;
                mNewSim = SimUtils.SimCreationSpec.MakeFromSimDescription(creationSim);
                // Level change for the spec: 2 for joining, a value from RandomUtil.GetInt between
                // 1 and 3 for an increase, and one between -3 and -1 for a decrease, clamped
                // below.
                int levelDelta = 0;
                switch (mSkillAction)
                {
                    case SkillActionType.NewSkill:
                        levelDelta = 2;
                        break;
                    case SkillActionType.IncreaseSkill:
                        levelDelta = RandomUtil.GetInt(1, 3);
                        break;
                    case SkillActionType.DecreaseSkill:
                        levelDelta = RandomUtil.GetInt(-3, -1);
                        // The clamp keeps a decrease from going below level 1. Example: at level
                        // 3, floorDelta is 1 - 3 = -2, so a drawn -3 becomes -2 and the spec ends
                        // at level 1, while a drawn -1 stays -1.
                        int floorDelta = 1 - creationSim.SkillManager.GetSkillLevel(mSkillName);
                        if (levelDelta < floorDelta)
                        {
                            levelDelta = floorDelta;
                        }
                        break;
                }
                // Only the spec changes here; the sim's real skill is changed in Execute.
                mNewSim.AddSocialInfluence(mSkillName, levelDelta);
            }
        }

        /// <summary>
        /// Rechecks the live skill level because it may have moved since the sim was chosen; a sim
        /// that can no longer be found, or has no SkillManager, is invalid.
        /// </summary>
        public override bool IsValid()
        {
            if (mSimDescriptionId == 0)
            {
                return false;
            }

            SimDescription sim = SimDescription.Find(mSimDescriptionId);
            if (sim == null || sim.SkillManager == null)
            {
                return false;
            }

            int currentLevel = sim.SkillManager.GetSkillLevel(mSkillName);
            switch (mSkillAction)
            {
                case SkillActionType.IncreaseSkill:
                    // This check uses a fixed 10, while the search context compares against the
                    // skill's MaxSkillLevel.
                    if (currentLevel >= 10)
                    {
                        // Level cap
                        return false;
                    }
                    break;
                case SkillActionType.DecreaseSkill:
                    if (currentLevel <= 1)
                    {
                        // Level cap and also to prevent unwanted leveling
                        return false;
                    }
                    break;
                case SkillActionType.NewSkill:
                    // Joining is refused if the sim already has any of the three influence skills,
                    // not only the one being added.
                    if (sim.SkillManager.HasElement(SkillNames.InfluenceNerd) ||
                        sim.SkillManager.HasElement(SkillNames.InfluenceRebel) ||
                        sim.SkillManager.HasElement(SkillNames.InfluenceSocialite))
                    {
                        // Can only have one social group at a time, don't want to generate redundant levels
                        return false;
                    }
                    break;
            }

            return true;
        }

        public override void UpdateDemographics(IEnumerable<Sims3.Gameplay.StoryProgression.Demographics.Demographic> demographics)
        {
            SimDescription sim = SimDescription.Find(mSimDescriptionId);
            // Update household
            foreach (Demographics.Demographic demographic in demographics)
            {
                demographic.Modify(sim, mNewSim);
            }
        }

        /// <summary>
        /// Derives the number of level steps from the live level and the level stored in the spec.
        /// A difference with the expected sign is applied one level per call. A zero difference, or
        /// one with the other sign, changes nothing.
        /// </summary>
        public override void Execute()
        {
            SimDescription sim = SimDescription.Find(mSimDescriptionId);

            int levelDelta;
            if ((sim != null) && (mNewSim != null) && (sim.SkillManager != null))
            {
                int currentLevel = sim.SkillManager.GetSkillLevel(mSkillName);
                // Starts at the current level, so a skill name outside the three influence skills
                // gives a difference of 0.
                int newLevel = currentLevel;
                switch (mSkillName)
                {
                    case SkillNames.InfluenceNerd:
                        newLevel = mNewSim.InfluenceNerdLevel;
                        break;
                    case SkillNames.InfluenceRebel:
                        newLevel = mNewSim.InfluenceRebelLevel;
                        break;
                    case SkillNames.InfluenceSocialite:
                        newLevel = mNewSim.InfluenceSocialiteLevel;
                        break;
                }
               
                // Example: a current level of 4 and a spec level of 6 give 2, so the increase
                // branch calls ForceGainPointsForLevelUp twice; a spec level of 2 gives -2, and
                // the decrease branch calls ForceDecayPointsForLevelDown twice.
                levelDelta = newLevel - currentLevel;
                switch (mSkillAction)
                {
                    case SkillActionType.IncreaseSkill:
                        if (levelDelta > 0)
                        {
                            for (int i = 0; i < levelDelta; i++ )
                            {
                                sim.SkillManager.ForceGainPointsForLevelUp(mSkillName);
                            }
                        }
                        break;
                    case SkillActionType.DecreaseSkill:
                        if (levelDelta < 0)
                        {
                            levelDelta = -levelDelta;
                            for (int i = 0; i < levelDelta; i++)
                            {
                                sim.SkillManager.ForceDecayPointsForLevelDown(mSkillName);
                            }
                        }
                        break;
                    case SkillActionType.NewSkill:
                        // Joining does not use the spec's level: the skill is added and, if it
                        // starts below level 1, gains one level.
                        Skill newSkill = sim.SkillManager.AddElement(mSkillName);
                        if (newSkill.SkillLevel < 1)
                        {
                            newSkill.ForceGainPointsForLevelUp();
                        }
                        break;
                }
            }
        }

        public override string ToString()
        {
            SimDescription sim = SimDescription.Find(mSimDescriptionId);
            return base.ToString() + ": " + ((sim != null) ? sim.FullName : "???");
        }

        /// <summary>
        /// Each key sets skillName and skillAction; an unrecognised key leaves skillName as None,
        /// so no static skill is looked up and null is returned.
        /// </summary>
        private class Factory : StoryActionFactory
        {
            public override string[] GetActionKeys()
            {
                return new string[] { 
                    kIncreaseNerd, kDecreaseNerd, 
                    kIncreaseRebel, kDecreaseRebel, 
                    kIncreaseSocialite, kDecreaseSocialite,
                    kJoinNerds, kJoinRebels, kJoinSocialites
                };
            }

            public override StoryAction CreateAction(StoryProgressionService.StoryActionCreationParams actionParams, ActionTuning tuning)
            {
                SkillNames skillName = SkillNames.None;
                SkillActionType skillAction = SkillActionType.NewSkill;
                if (actionParams.ActionKey == kIncreaseNerd)
                {
                    skillName = SkillNames.InfluenceNerd;
                    skillAction = SkillActionType.IncreaseSkill;
                }
                else if (actionParams.ActionKey == kDecreaseNerd)
                {
                    skillName = SkillNames.InfluenceNerd;
                    skillAction = SkillActionType.DecreaseSkill;
                }
                else if (actionParams.ActionKey == kIncreaseRebel)
                {
                    skillName = SkillNames.InfluenceRebel;
                    skillAction = SkillActionType.IncreaseSkill;
                }
                else if (actionParams.ActionKey == kDecreaseRebel)
                {
                    skillName = SkillNames.InfluenceRebel;
                    skillAction = SkillActionType.DecreaseSkill;
                }
                else if (actionParams.ActionKey == kIncreaseSocialite)
                {
                    skillName = SkillNames.InfluenceSocialite;
                    skillAction = SkillActionType.IncreaseSkill;
                }
                else if (actionParams.ActionKey == kDecreaseSocialite)
                {
                    skillName = SkillNames.InfluenceSocialite;
                    skillAction = SkillActionType.DecreaseSkill;
                }
                else if (actionParams.ActionKey == kJoinNerds)
                {
                    skillName = SkillNames.InfluenceNerd;
                    skillAction = SkillActionType.NewSkill;
                }
                else if (actionParams.ActionKey == kJoinRebels)
                {
                    skillName = SkillNames.InfluenceRebel;
                    skillAction = SkillActionType.NewSkill;
                }
                else if (actionParams.ActionKey == kJoinSocialites)
                {
                    skillName = SkillNames.InfluenceSocialite;
                    skillAction = SkillActionType.NewSkill;
                }

                Skill skill = null;
                if (skillName != SkillNames.None)
                {
                    // If GetStaticSkill gives null for the name, no action is created either.
                    skill = SkillManager.GetStaticSkill(skillName);
                }
                if (skill != null)
                {
                    return new ChangeSocialGroupInfluence(tuning, actionParams, skillName, skill, skillAction);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Predicate state for SelectRandomSimDescription, holding the target skill, its static
        /// definition and the operation.
        /// </summary>
        class SimSearchContext
        {
            SkillNames mSkillName = SkillNames.InfluenceNerd;
            Skill mStaticSkill;
            SkillActionType mSkillAction = SkillActionType.NewSkill;

            public SimSearchContext(SkillNames skillName, Skill staticSkill, SkillActionType skillAction)
            {
                mSkillName = skillName;
                mSkillAction = skillAction;
                mStaticSkill = staticSkill;
            }

            public bool IsValid(SimDescription sim)
            {
                if (sim != null && sim.SkillManager != null)
                {
                    // A negative level is treated as the sim not having the skill: only joining
                    // can pass then, while increase and decrease candidates must already have the
                    // skill.
                    int currentLevel = sim.SkillManager.GetSkillLevel(mSkillName);
                    if (currentLevel < 0)
                    {
                        if (mSkillAction == SkillActionType.NewSkill)
                        {
                            // Joining requires that the sim can learn the skill and holds none of
                            // the three influence skills, so this path never gives a sim a second
                            // influence skill.
                            bool valid = SkillManager.SimCanLearnSkill(mStaticSkill, sim);
                            if (valid &&
                                !sim.SkillManager.HasElement(SkillNames.InfluenceNerd) &&
                                !sim.SkillManager.HasElement(SkillNames.InfluenceRebel) &&
                                !sim.SkillManager.HasElement(SkillNames.InfluenceSocialite))
                            {
                                return true;
                            }
                        }
                    }
                    else
                    {
                        switch (mSkillAction)
                        {
                            case SkillActionType.IncreaseSkill:
                                // Increase candidates must be below the static skill's
                                // MaxSkillLevel.
                                if (currentLevel < mStaticSkill.MaxSkillLevel)
                                {
                                    return true;
                                }
                                break;
                            case SkillActionType.DecreaseSkill:
                                // Decrease candidates must be above level 1, so the constructor's
                                // clamp still leaves at least one level to remove.
                                if (currentLevel > 1)
                                {
                                    return true;
                                }
                                break;
                        }
                    }
                }

                return false;
            }
        }
    }
}

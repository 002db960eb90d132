/*
 * Provides two social interactions that share one instance class: asking a target about degrees
 * they have completed, and asking about a major they are still studying. Each nested definition
 * checks both sims' postures and greeting state. It then looks in the actor's relationship record
 * for at least one degree entry of the right kind that the actor does not yet know about. Its
 * CreateInstance collects those same unknown entries into the new instance's list. When the social
 * plays, CreateSpeechBalloon picks one of the collected entries at random, shows its icon over the
 * target, and keeps it for TalkedAboutDegree.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Academics
{
    /// <summary>
    /// Both singletons below create this same class, so only the collected entry list and the
    /// copied name differ between a degree question and a major question.
    /// </summary>
    public sealed class AskAboutDegree : SocialInteractionA  
    {
        /// <summary>
        /// DegreeSingleton filters on completed degrees. MajorSingleton filters on degrees not yet
        /// completed.
        /// </summary>
        public static readonly InteractionDefinition DegreeSingleton = new Definition();
        public static readonly InteractionDefinition MajorSingleton = new MajorDefinition();

        #region Interaction Definition
        /// <summary>
        /// Ask about a finished degree: offered only while the target has a completed degree the
        /// actor has not learned.
        /// </summary>
        private sealed class Definition : SocialInteractionA.Definition
        {
            private string mLocalizedInteractionName;

            /// <summary>
            /// The action key "Ask About Degree" is passed to the base, with the Friendly
            /// change-tone text as the only path entry.
            /// </summary>
            public Definition()
                : base("Ask About Degree", new string[]{  CommodityData.Get(CommodityTypes.Friendly).GetChangeToneText() }, null, false)
            {
                // Localized once, when the singleton is built. GetInteractionName and every
                // instance reuse this string, whoever the sims are.
                this.mLocalizedInteractionName = Localization.LocalizeString("Gameplay/Excel/Socializing/Action:AskAboutDegree", new object[0]);
            }

            protected override string GetInteractionName(Sim s, Sim target, InteractionObjectPair interaction)
            {
                return this.mLocalizedInteractionName;
            }

            /// <summary>
            /// Fails when either posture blocks normal socials, when the actor still has to greet
            /// the target, or when no relationship exists. It also fails when the target has no
            /// career or degree manager. The base test is consulted only after an unknown completed
            /// degree is found.
            /// </summary>
            protected override bool Test(Sim a, Sim target, bool isAutonomous,
                ref SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (!a.Posture.AllowsNormalSocials())
                {
                    return false;
                }
                if (!target.Posture.AllowsNormalSocials())
                {
                    return false;
                }
                if (a.NeedsToBeGreeted(target))
                {
                    return false;
                }
                // A sim without a career manager or degree manager cannot be asked, so the code
                // falls through to false.
                if (target.CareerManager != null && target.CareerManager.DegreeManager != null)
                {
                    Relationship relationship = a.GetRelationship(target, false);
                    if (relationship != null)
                    {
                        InformationLearnedAboutSim informationLearnAboutSim
                            = relationship.InformationAbout(target);
                        // For example, if the target completed two degrees and the actor knows
                        // one, the unknown one is hit and base.Test decides. If the actor knows
                        // both, the loop ends and the method returns false.
                        foreach (Sims3.UI.Hud.IDegreeEntry entry in target.CareerManager.DegreeManager.GetCompletedDegreeEntries())
                        {
                            if (!informationLearnAboutSim.KnowsDegree((AcademicDegreeNames)entry.DegreeGuid))
                            {
                                return base.Test(a, target, isAutonomous,
                                    ref greyedOutTooltipCallback);  
                            }
                        }
                    }
                }
                // Also reached with an empty completed list or a null relationship.
                return false;
            }

            /// <summary>
            /// Repeats Test's filter so the instance holds the same unknown degrees Test saw. If
            /// nothing matches at creation time, the list stays empty and CreateSpeechBalloon
            /// returns null.
            /// </summary>
            protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
            {
                AskAboutDegree instance = new AskAboutDegree();
                instance.Init(ref parameters);
                // Replaces the "ERROR!!!" default on the instance.
                instance.mInteractionName = this.mLocalizedInteractionName;
                // If either participant is not a Sim, the as-casts yield null and the list stays
                // empty.
                Sim target = parameters.Target as Sim;
                Sim actor = parameters.Actor as Sim;
                if ((target != null) && (actor != null) && (target.CareerManager != null)
                    && (target.CareerManager.DegreeManager != null))
                {
                    Relationship relationship = actor.GetRelationship(target, false);
                    if (relationship != null)
                    {
                        InformationLearnedAboutSim informationLearnAboutSim = relationship.InformationAbout(target);
                        foreach (Sims3.UI.Hud.IDegreeEntry entry in target.CareerManager.DegreeManager.GetCompletedDegreeEntries())
                        {
                            if (!informationLearnAboutSim.KnowsDegree((AcademicDegreeNames)entry.DegreeGuid))
                            {
                                // Entries are kept in the order the degree manager returns them.
                                instance.mDegreeEntries.Add(entry);
                            }
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Ask about a major in progress: offered only while the target has an uncompleted degree
        /// the actor does not know.
        /// </summary>
        private sealed class MajorDefinition : SocialInteractionA.Definition
        {
            private string mLocalizedInteractionName;

            /// <summary>
            /// Unlike Definition, the path text comes from a direct localization of the Friendly
            /// commodity definition key.
            /// </summary>
            public MajorDefinition()
                : base("Ask About Major", new string[]{ Localization.LocalizeString("Gameplay/Excel/Socializing/CommodityDefinition:Friendly", new string[0]) }, null, false)
            {
                this.mLocalizedInteractionName = Localization.LocalizeString("Gameplay/Excel/Socializing/Action:AskAboutMajor", new object[0]);
            }

            protected override string GetInteractionName(Sim s, Sim target, InteractionObjectPair interaction)
            {
                return this.mLocalizedInteractionName;
            }

            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // Either participant having the "During University" topic is enough. This gate
                // comes before the posture and greeting checks.
                if (!ActiveTopic.HasTopic(a, "During University")
                    && !ActiveTopic.HasTopic(target, "During University"))
                {
                    return false;
                }
                if (!a.Posture.AllowsNormalSocials())
                {
                    return false;
                }
                if (!target.Posture.AllowsNormalSocials())
                {
                    return false;
                }
                if (a.NeedsToBeGreeted(target))
                {
                    return false;
                }
                if ((target.CareerManager != null) && (target.CareerManager.DegreeManager != null))
                {
                    Relationship relationship = a.GetRelationship(target, false);
                    if (relationship != null)
                    {
                        InformationLearnedAboutSim informationLearnAboutSim = relationship.InformationAbout(target);
                        foreach (Sims3.UI.Hud.IDegreeEntry entry in target.CareerManager.DegreeManager.GetDegreeEntries())
                        {
                            // Test requires an unknown uncompleted degree, matching what
                            // CreateInstance below collects. So the candidate list is not
                            // empty when Test passed.
                            if (!entry.IsDegreeCompleted && !informationLearnAboutSim.KnowsDegree((AcademicDegreeNames)entry.DegreeGuid))
                            {
                                return base.Test(a, target, isAutonomous, ref greyedOutTooltipCallback);
                            }
                        }
                    }
                }
                return false;
            }
            
            /// <summary>
            /// Same as Definition.CreateInstance, except that it keeps only uncompleted entries the
            /// actor does not know, read from GetDegreeEntries.
            /// </summary>
            protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
            {
                AskAboutDegree instance = new AskAboutDegree();
                instance.Init(ref parameters);
                instance.mInteractionName = this.mLocalizedInteractionName;
                Sim target = parameters.Target as Sim;
                Sim actor = parameters.Actor as Sim;
                if ((target != null) && (actor != null) && (target.CareerManager != null) && (target.CareerManager.DegreeManager != null))
                {
                    Relationship relationship = actor.GetRelationship(target, false);
                    if (relationship != null)
                    {
                        InformationLearnedAboutSim informationLearnAboutSim = relationship.InformationAbout(target);
                        foreach (Sims3.UI.Hud.IDegreeEntry entry in target.CareerManager.DegreeManager.GetDegreeEntries())
                        {
                            if (!entry.IsDegreeCompleted && !informationLearnAboutSim.KnowsDegree((AcademicDegreeNames)entry.DegreeGuid))
                            {
                                instance.mDegreeEntries.Add(entry);
                            }
                        }
                    }
                }
                return instance;
            }
        }
        #endregion

        /// <summary>
        /// Shown only if an instance is used without one of the definitions above setting the name.
        /// </summary>
        string mInteractionName = "ERROR!!!";
        /// <summary>
        /// Filled only by a definition's CreateInstance. It is the pool for the random choice in
        /// CreateSpeechBalloon.
        /// </summary>
        List<Sims3.UI.Hud.IDegreeEntry> mDegreeEntries = new List<Sims3.UI.Hud.IDegreeEntry>();

        Sims3.UI.Hud.IDegreeEntry mTalkedAboutDegreeEntry;

        /// <summary>
        /// Null until CreateSpeechBalloon has picked an entry, and stays null when the pool is
        /// empty.
        /// </summary>
        public Sims3.UI.Hud.IDegreeEntry TalkedAboutDegree
        {
            get { return this.mTalkedAboutDegreeEntry; }
        }

        public override string GetInteractionName()
        {
            return this.mInteractionName;
        }

        /// <summary>
        /// Ignores actionKey and topic. Each call draws a new random entry, so repeated calls can
        /// change TalkedAboutDegree. The balloon is shown on the target directly and also returned
        /// to the caller.
        /// </summary>
        protected override ThoughtBalloonManager.BalloonData CreateSpeechBalloon(string actionKey, Sim actor, Sim target, ActiveTopic topic)
        {
            if (this.mDegreeEntries.Count > 0)
            {
                this.mTalkedAboutDegreeEntry = RandomUtil.GetRandomObjectFromList<Sims3.UI.Hud.IDegreeEntry>(mDegreeEntries);
                ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.BalloonData(mTalkedAboutDegreeEntry.DegreeIcon);               
                target.ThoughtBalloonManager.ShowBalloon(balloonData);
                return balloonData;
            }
            // No collected entries means no balloon and TalkedAboutDegree keeps its previous
            // value.
            return null;
        }
    
        
    }
}

/*
 * Offers one "Compliment Degree" entry for each completed degree of the target that the actor
 * already knows about, unlike asking, which needs an unknown degree. The parameterless definition
 * behind Singleton only expands. AddInteractions builds a definition per known completed degree,
 * whose name includes the target's full name and the degree. Test rejects definitions whose degree
 * is Undefined. The instance receives only the localized name, not the degree.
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
    public sealed class ComplimentDegree : SocialInteractionA  
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        #region Interaction Definition
        private sealed class Definition : SocialInteractionA.Definition
        {
            private AcademicDegreeNames mDegreeName;
            /// <summary>
            /// Keeps "ERROR!!" when the degree has no static data. The other degree socials leave
            /// their name null in that case.
            /// </summary>
            private string mLocalizedInteractionName = "ERROR!!";

            /// <summary>
            /// Used only for Singleton: null path and no degree. AddInteractions produces the real
            /// entries.
            /// </summary>
            public Definition()
                : base("Compliment Degree", null, null, false)
            {
            }

            /// <summary>
            /// The simName parameter is only used in building the localized name. Uses the Friendly
            /// change-tone path.
            /// </summary>
            public Definition(AcademicDegreeNames degreeName, string simName)
            : base("Compliment Degree",
            new string[] { CommodityData.Get(CommodityTypes.Friendly).GetChangeToneText() },
            null, false)
            {
                this.mDegreeName = degreeName;
                AcademicDegreeStaticData staticData = AcademicDegreeManager.GetStaticElement(degreeName);
                if (staticData != null)
                {
                    this.mLocalizedInteractionName = Localization.LocalizeString("Gameplay/Excel/Socializing/Action:ComplimentOnDegree", new object[] { simName, staticData.DegreeName });
                }
            }

            /// <summary>
            /// Each guard returns without adding anything, so a target without a relationship,
            /// career manager or degree manager gets no compliment entries.
            /// </summary>
            protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results)
            {
                Relationship relationship = actor.GetRelationship(target, false);
                if (relationship == null)
                {
                    return;
                }
                if (target.CareerManager == null)
                {
                    return;
                }
                if (target.CareerManager.DegreeManager == null)
                {
                    return;
                }
                // For example, if the target completed three degrees and the actor knows two, two
                // entries are added, each naming the target and one degree.
                foreach (Sims3.UI.Hud.IDegreeEntry entry in target.CareerManager.DegreeManager.GetCompletedDegreeEntries())
                {
                    if (relationship.InformationAbout(target).KnowsDegree((AcademicDegreeNames)entry.DegreeGuid))
                    {
                        results.Add(new InteractionObjectPair(new Definition((AcademicDegreeNames)entry.DegreeGuid, target.FullName), iop.Target));
                    }
                }
            }

            protected override string GetInteractionName(Sim s, Sim target, InteractionObjectPair interaction)
            {
                return this.mLocalizedInteractionName;
            }

            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // Rejects degree-less definitions such as the parameterless one.
                if (mDegreeName == AcademicDegreeNames.Undefined)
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
                // The base test decides after the posture and greeting checks pass.
                return base.Test(a, target, isAutonomous, ref greyedOutTooltipCallback);
            }

            /// <summary>
            /// Only the name is copied; the instance does not receive the degree.
            /// </summary>
            protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
            {
                ComplimentDegree instance = new ComplimentDegree();
                instance.Init(ref parameters);
                instance.mInteractionName = this.mLocalizedInteractionName;                
                return instance;
            }
        }
        #endregion

        /// <summary>
        /// Overwritten in CreateInstance with the definition's name.
        /// </summary>
        private string mInteractionName = "ERROR!!!";

        public override string GetInteractionName()
        {
            return this.mInteractionName;
        }
    }
}

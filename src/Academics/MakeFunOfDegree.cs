/*
 * Offers one insulting "Make Fun Of Degree" entry for each completed degree of the target that the
 * actor already knows. The parameterless definition behind Singleton only expands. AddInteractions
 * builds a definition per known completed degree, with a localized name built from the degree's
 * static data. Test rejects definitions whose degree is Undefined. The created instance carries
 * just that name, so the degree itself does not reach the running social.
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
    public sealed class MakeFunOfDegree : SocialInteractionA  
    {


        /// <summary>
        /// Degree-less definition. Its AddInteractions supplies the per-degree entries.
        /// </summary>
        public static readonly InteractionDefinition Singleton = new Definition();

        #region Interaction Definition
        private sealed class Definition : SocialInteractionA.Definition
        {
            private AcademicDegreeNames mDegreeName;
            private string mLocalizedInteractionName;

            /// <summary>
            /// Null path and no name: this form only expands into the per-degree definitions.
            /// </summary>
            public Definition()
                : base("Make Fun Of Degree", null, null, false)
            {
            }

            /// <summary>
            /// Uses the Insulting change-tone path, unlike the Friendly path of the brag and
            /// compliment socials. The name stays null when the degree has no static data.
            /// </summary>
            public Definition(AcademicDegreeNames degreeName)
            : base("Make Fun Of Degree",
            new string[] { CommodityData.Get(CommodityTypes.Insulting).GetChangeToneText() },
            null, false)
            {
                this.mDegreeName = degreeName;
                AcademicDegreeStaticData staticData = AcademicDegreeManager.GetStaticElement(this.mDegreeName);
                if (staticData != null)
                {
                    this.mLocalizedInteractionName = Localization.LocalizeString("Gameplay/Excel/Socializing/Action:MakeFunOfDegree", new object[] { staticData.DegreeName });
                }
            }

            /// <summary>
            /// A missing relationship, career manager or degree manager yields no entries.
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
                // Only degrees the actor already knows are offered. For example, a target with two
                // completed degrees, one of them known, produces a single entry.
                foreach (Sims3.UI.Hud.IDegreeEntry entry in target.CareerManager.DegreeManager.GetCompletedDegreeEntries())
                {
                    if (relationship.InformationAbout(target).KnowsDegree((AcademicDegreeNames)entry.DegreeGuid))
                    {
                        results.Add(new InteractionObjectPair(new Definition((AcademicDegreeNames)entry.DegreeGuid), iop.Target));
                    }
                }
            }

            protected override string GetInteractionName(Sim s, Sim target, InteractionObjectPair interaction)
            {
                return this.mLocalizedInteractionName;
            }

            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // Degree-less definitions are never offered.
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
            /// The degree is not copied to the instance, only the localized name.
            /// </summary>
            protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
            {
                MakeFunOfDegree instance = new MakeFunOfDegree();
                instance.Init(ref parameters);
                instance.mInteractionName = this.mLocalizedInteractionName;
                return instance;
            }
        }
        #endregion

        /// <summary>
        /// Overwritten with the definition's name in CreateInstance.
        /// </summary>
        private string mInteractionName = "ERROR!!!";

        public override string GetInteractionName()
        {
            return this.mInteractionName;
        }
    }
}

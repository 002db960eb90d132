/*
 * Offers one "Brag About Degree" menu entry for each degree the actor has completed. The
 * parameterless definition behind Singleton has no degree and no name. Its AddInteractions expands
 * into one definition per completed degree, each storing that degree and a localized name built
 * from the degree's static data. Test rejects definitions whose degree is Undefined.
 * CreateInstance copies the name and degree into the instance, where DegreeName exposes the
 * degree.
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
    public sealed class BragAboutDegree : SocialInteractionA  
    {
        /// <summary>
        /// Set only by the definition's CreateInstance.
        /// </summary>
        private AcademicDegreeNames mDegreeName;
        
        public AcademicDegreeNames DegreeName
        {
            get
            {
                return this.mDegreeName;
            }
        }

        public static readonly InteractionDefinition Singleton = new Definition();

        #region Interaction Definition
        private sealed class Definition : SocialInteractionA.Definition
        {
            private AcademicDegreeNames mDegreeName;
            private string mLocalizedInteractionName;

            /// <summary>
            /// Used only for Singleton: null path and no localized name. The real menu entries come
            /// from AddInteractions.
            /// </summary>
            public Definition()
                : base("Brag About Degree", null, null, false)
            {
            }

            /// <summary>
            /// Uses the Friendly change-tone path. The name stays null when the degree has no
            /// static data.
            /// </summary>
            public Definition(AcademicDegreeNames degreeName)
            : base("Brag About Degree",
            new string[] { CommodityData.Get(CommodityTypes.Friendly).GetChangeToneText() },
            null, false)
            {
                this.mDegreeName = degreeName;
                AcademicDegreeStaticData staticData = AcademicDegreeManager.GetStaticElement(degreeName);
                if (staticData != null)
                {
                    this.mLocalizedInteractionName = Localization.LocalizeString("Gameplay/Excel/Socializing/Action:BragAboutDegree", new object[] { staticData.DegreeName });
                }
            }

            protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results)
            {
                // For example, an actor with two completed degrees gets two entries, one per
                // degree, all aimed at the same target.
                foreach (Sims3.UI.Hud.IDegreeEntry entry in actor.CareerManager.DegreeManager.GetCompletedDegreeEntries())
                {
                    results.Add(new InteractionObjectPair(new Definition((AcademicDegreeNames)entry.DegreeGuid), iop.Target)); 
                }
            }

            protected override string GetInteractionName(Sim s, Sim target, InteractionObjectPair interaction)
            {
                return this.mLocalizedInteractionName;
            }

            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // Degree-less definitions, such as the parameterless one, are never offered.
                if(mDegreeName == AcademicDegreeNames.Undefined)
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
                // The degree's presence is not checked again here; only postures, greeting and the
                // base test decide.
                return base.Test(a, target, isAutonomous, ref greyedOutTooltipCallback);
            }

            protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
            {
                BragAboutDegree instance = new BragAboutDegree();
                instance.Init(ref parameters);
                instance.mInteractionName = this.mLocalizedInteractionName;
                // Carries the chosen degree into the instance so it can be read through
                // DegreeName.
                instance.mDegreeName = this.mDegreeName;
                return instance;
            }

        }
        #endregion

        /// <summary>
        /// Replaced by the definition's localized name in CreateInstance.
        /// </summary>
        private string mInteractionName = "ERROR!!!";

        public override string GetInteractionName()
        {
            return this.mInteractionName;
        }
    }
}

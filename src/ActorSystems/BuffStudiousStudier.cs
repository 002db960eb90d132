/*
 * Defines one of three study buffs, along with StudyFatigue and StudyHolic, that push each other
 * out: adding this one removes StudyHolic and StudyFatigue from the Sim. Its tunable sits at 0.2,
 * between StudyFatigue's -0.2 and StudyHolic's 0.4.
 */
using System;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Objects.Seating;
using Sims3.Gameplay.Seasons;

namespace Sims3.Gameplay.ActorSystems
{
    #region BuffStudiousStudier

    /// <summary>
    /// The BuffStudiousStudier class
    /// </summary>
    public class BuffStudiousStudier : Buff
    {
        /// <summary>
        /// Public and static, so it is read from the class itself rather than from an instance.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  -1.0 - 1.0  Description:  Added bonus to the AcademicPerformance Motive multiplier when the Sim has this buff.")]
        public static float kBonusToAcademicPerformanceMotive = 0.2f;

        public BuffStudiousStudier(BuffData info)
            : base(info)
        {
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            // Removal goes through the actor's own BuffManager, and the base OnAddition is not
            // called.
            Sim actor = bm.Actor;
            actor.BuffManager.RemoveElement(BuffNames.StudyHolic);
            actor.BuffManager.RemoveElement(BuffNames.StudyFatigue);
        }
    }

    #endregion BuffStudiousStudier
}

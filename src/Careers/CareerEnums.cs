/*
 * Declares career-related enumerations and one persistable interface; no logic runs here. Most
 * enums number their members implicitly from zero, so the first member is each type's default.
 * CooldownSpecificity is the only bit-flag set.
 */
using System;
using Sims3.SimIFace;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.UI;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Utilities;
using Sims3.UI.Hud;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.CelebritySystem;

namespace Sims3.Gameplay.Careers
{
    /// <summary>
    /// Each member is a distinct bit, so scopes combine with |: PerSim | PerLot is 6, and None (0)
    /// means no scope.
    /// </summary>
    [Flags]
    public enum CooldownSpecificity
    {
        None = 0,
        PerOccupation = 1,
        PerSim = 2,
        PerLot = 4,
        PerJob = 8
    }
    public enum AfterschoolActivityType : int
    {
        Ballet,
        Scouts,
        MusicClub,
        ArtClub,
        NewspaperClub,
        StudyClub,
        Debate,
        DramaClub,
        ShopClub,
        SportsClub
    };

    /// <summary>
    /// Backed by a short. Invalid (0) is the default, and later members count up by one, so
    /// RabbitHoleLot is 5.
    /// </summary>
    public enum JobDestinaitonType : short
    {
        Invalid,
        Residential,
        Commercial,
        RabbitHole,
        ResidentialAndCommercial,
        RabbitHoleLot
    }
    public enum JobCustomerType : short
    {
        Invalid,
        Recurring,
        Random
    }

    /// <summary>
    /// Declares only a setter with no argument and a matching query; implementers hold whatever
    /// state the two share.
    /// </summary>
    [Persistable]
    public interface ITakeSimToWorkLocation
    {
        void SetTakingSimToWork();
        bool IsTakingSimToWork();
    }
}

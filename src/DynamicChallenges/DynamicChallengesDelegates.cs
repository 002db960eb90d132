/*
 * Declares the callback signatures, result codes and subject kinds for dynamic challenge nodes.
 * Unlike the dream delegates, every challenge callback takes the ChallengeNode plus its owning Sim
 * as a separate argument. The potential start check also takes the triggering Event, so it can
 * build its subject list from that event. A check callback answers with one ChallengeCheckResult
 * code.
 */
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Alchemy;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using System;
using System.Collections.Generic;

namespace Sims3.Gameplay.DynamicChallenges
{
    public delegate ChallengeCheckResult ChallengeCheckFunctionDelegate(ChallengeNode n, Sim Owner);

    /// <summary>
    /// Backed by byte, so each code is stored in one byte; the six codes run from 0 to 5 without
    /// gaps.
    /// </summary>
    public enum ChallengeCheckResult : byte
    {
        kBecomeActive = 0,
        kBecomeActiveButNonVisible = 1,
        kAutoSatisfy = 2,
        kThrowAway = 3,
        kMajorDreamComplete = 4,
        kNotSupported = 5
    }

    public delegate string ChallengeCountTextFunctionDelegate(ChallengeNode n, Sim Owner);

    public delegate ChallengeFeedbackResult ChallengeFeedbackFunctionDelegate(Event e, ChallengeNode n, Sim Owner);

    public delegate List<ChallengeNodeSubject> ChallengePotentialStartCheckFunctionDelegate(Event e, ChallengeNode n, Sim Owner);


    /// <summary>
    /// Also byte-backed; values run from 0 to 40, inside the 0 to 255 range a byte allows.
    /// </summary>
    public enum ChallengeSubjectType : byte
    {
        None = 0,
        Career = 1,
        Service = 2,
        SocialFeature = 3,
        World = 4,
        RabbitHole = 5,
        Fish = 6,
        Ingredient = 7,
        Harvestable = 8,
        Meal = 9,
        Object = 10,
        ObjectCategory = 11,
        Plantable = 12,
        Skill = 13,
        Buff = 14,
        Trait = 15,
        Sim = 16,
        // The acting Sim of the challenge.
        Actor = Sim,
        PhotoSubject = 17,
        Pet = 18,
        ChallengeId = 19,
        Trick = 20,
        Song = 21,
        BookGenre = 22,
        JobType = 23,
        Wish = 24,
        Branch = 25,
        Lot = 26,
        GigQuality = 27,
        Occult = 28,
        AlchemyObject = 29,
        Interaction = 30,
        GemCut = 31,
        GemName = 32,
        MetalName = 33,
        Opportunity = 34,
        Quality = 35,
        Age = 36,
        AcademicDegreeName = 37,
        OpportunityType = 38,
        SeashellType = 39,
        SeashellRarity = 40
    }
}

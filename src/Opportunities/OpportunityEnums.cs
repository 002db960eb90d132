/*
 * Defines the byte-backed enumerations and the delegate signatures that describe opportunities:
 * target object kinds and their states, relationship filters for choosing Sims, target and item
 * kinds, day restrictions, opportunity kinds, repeatability and the canned requirement kinds. Each
 * delegate receives the acting Sim and the Opportunity being considered, and some also receive a
 * game object or rabbit hole target. Most of the enums reserve 0 as Undefined and add alias names
 * that reuse an existing value, so several names can stand for one stored byte.
 */
using System;
using System.Collections.Generic;

#region States
namespace Sims3.Gameplay.Opportunities
{
    /// <summary>
    /// Backed by byte, so every value must fit in 0 to 255. NotAnObject is another name for 0, so
    /// default(OpportunityObjectTypes), Undefined and NotAnObject all compare equal.
    /// </summary>
    public enum OpportunityObjectTypes : byte
    {
        Undefined = 0,
        BookGeneral,
        OpportunityObject,
        BookRecipe,
        BookSkill,
        SheetMusic,
        Harvestable,
        Object,
        Party,
        Sim,
        UnlockGenre,
        TreasureObject,
        TreasureComponentRow,
        Keystone,
        TrashRelic,
        Ingredient,
        TombObject,
        AlchemyObject,
        NotAnObject = Undefined
    }
}
#endregion

#region SubStates
namespace Sims3.Gameplay.Opportunities
{
    /// <summary>
    /// None and NotPresent are both aliases of 0, so a switch cannot list them as separate cases
    /// next to Undefined, and Enum.ToString on 0 may return any of the three names.
    /// </summary>
    public enum OpportunityObjectState : byte
    {
        Undefined = 0,
        Broken,
        Repaired,
        HasUpgrade,
        None = Undefined,
        NotPresent = Undefined
    }

    /// <summary>
    /// Has no explicit values: None is 0, PropagateForward is 1 and PropagateSwap is 2.
    /// </summary>
    public enum OpportunityPropagateType : byte
    {
        None,
        PropagateForward,
        PropagateSwap
    }

    /// <summary>
    /// Describes the relationship that a Sim has with some other Sim[s].
    /// </summary>
    public enum OpportunityRelationshipTypes : byte
    {
        Undefined = 0,

        AcquaintanceOrHigher,
        YAAcquaintanceOrHigher,
        NonFriendCoworker,
        ProprietorAtGig,

        CelebrityThatIsNotAFriend,

        InvitableCoworker,
        Pregnant,
        NonHouseholdAdult,

        Stranger,
        RandomAdult,

        InvitableInCareer,
        InCareer,

        SkillTutorableInCareer,

        ChildOrTeenAcquaintanceOrHigher,
        ChildOrTeen,

        SpecificSim,

        VacationLocal,

        InRole,

        SimOnSpecificLot,

        Single,
        Child,

        HasBoyfriend,
        HasGirlfriend,

        FamilyMemberOfSource,
        BoyfriendOfSource,

        StrangerInCareer,
        JoblessStranger,

        GhostAcquaintanceOrHigher,

        JoblessSim, 

        /// <summary>
        /// TimeTraveler is 30, the highest distinct value. A new member must go before the alias
        /// list or be given an explicit value: an implicit member placed after Recent would get
        /// AcquaintanceOrHigher + 1 = 2 and collide with YAAcquaintanceOrHigher.
        /// </summary>
        TimeTraveler,
        /// <summary>
        /// Every name from here down is an alias of a member above and adds no new value. For
        /// example, Acquaintance, SocialNetworkContact and Recent all equal AcquaintanceOrHigher
        /// (1), and GigProprietor and Proprietor both equal ProprietorAtGig (4).
        /// </summary>
        Acquaintance = AcquaintanceOrHigher,
        GhostAcquaintance = GhostAcquaintanceOrHigher,
        YoungAdultAcquaintance = YAAcquaintanceOrHigher,
        TeenAcquaintance = ChildOrTeenAcquaintanceOrHigher,
        GigProprietor = ProprietorAtGig,
        Proprietor = ProprietorAtGig,
        CelebrityAcquaintance = CelebrityThatIsNotAFriend,
        WorldPregnantSim = Pregnant,
        WorldMaleSimWithGirlfriend = HasGirlfriend,
        WorldFemaleSimWithBoyfriend = HasBoyfriend,
        TargetSimToRelateTo = NonHouseholdAdult,
        Coworker = InvitableCoworker,
        Vacationing = VacationLocal,
        SimInRoleType = InRole,
        Colleague = InCareer,
        SocialNetworkContact = AcquaintanceOrHigher,
        Recent = AcquaintanceOrHigher
    }

    /// <summary>
    /// Involves a function that returns true on success or false otherwise
    /// </summary>
    /// <param name="s">The sim that has an opportunity</param>
    /// <param name="oppor">The Opportuneity that is being considered</param>
    /// <returns>true if the condition is met, false otherwise</returns>
    public delegate bool OpportunityRequirementDelegate(Sims3.Gameplay.Actors.Sim s, Opportunity oppor);

    /// <summary>
    /// Undefined is implicitly 0 and None aliases it; the item kinds follow in order from
    /// FoodSingle (1) to SimulonVCollectable (28).
    /// </summary>
    public enum OpportunityTargetInteractionItemTypes : byte
    {
        Undefined,
        FoodSingle,
        FoodGroup,
        FoodAny,
        Harvestable,
        Fish,
        PaintingSmall,
        PaintingMedium,
        PaintingLarge,
        PaintingAny,
        BookWritten,
        NectarBottle,
        Metal,
        Gem,
        Insect,
        TrashRelic,
        CollectableRelic,
        Photograph,
        AdventureReward,
        Keystone,
        Invention,
        Scrap,
        Sculpture,
        Spirit,
        Fragment,
        Seashell,
        Rock,
        TraitChip,
        SimulonVCollectable,
        None = Undefined
    }

    /// <summary>
    /// Used with OpportunityTargetSelection to specify general types
    /// </summary>
    public enum OpportunityTargetTypes : byte
    {
        Undefined = 0,
        RabbitHole,
        SetupObject,
        Sim,
        RandomKnownRecipe,
        ObjectOnHomeLot,
        OpportunityLot,
        PreviousTarget,
        PreviousSource,
        Venue,
        SavedStakeoutSim,
        VenueForGig,
        VenueForGigWithBartender,
        RabbitHoleForGig,
        RabbitHoleWithUserChosenPet,
        Void = Undefined
    }

    public delegate bool OpportunityTargetProceduralTestDelegate(Sims3.Gameplay.Actors.Sim actor, Sims3.Gameplay.Abstracts.GameObject target, Opportunity oppor);

    /// <summary>
    /// Takes the same actor, target and opportunity as OpportunityTargetProceduralTestDelegate plus
    /// the bDoDelete flag, and returns a list of game objects instead of a bool.
    /// </summary>
    public delegate List<Sims3.Gameplay.Interfaces.IGameObject> OpportunityTargetProceduralDeletionDelegate(Sims3.Gameplay.Actors.Sim actor, Sims3.Gameplay.Abstracts.GameObject target, Opportunity oppor, bool bDoDelete);

    /// <summary>
    /// Undefined (0) is the default value, distinct from WeekendDays (1) and NonWorkDays (2).
    /// </summary>
    public enum OppportunityTargetDayTypes : byte
    {
        Undefined = 0,
        WeekendDays,
        NonWorkDays
    }

    /// <summary>
    /// Defines the different types of Opportunities that exist
    /// </summary>
    public enum OpportunityType : byte
    {
        Undefined = 0,
        Career,
        Skill,
        Location,
        AdventureChina,
        AdventureEgypt,
        AdventureFrance,
        SocialGroup,
        DayJob,
        Dare,
        Social,
    }

    public delegate bool OpportunityRabbitHoleTestDelegate(Sims3.Gameplay.Actors.Sim s, Sims3.Gameplay.Abstracts.RabbitHole target, Opportunity oppor);

    /// <summary>
    /// Defines whether an Opportunity can be done many times or will at some point disappear when it has been 
    /// completed once.
    /// </summary>
    public enum Repeatability : byte
    {
        /// <summary>
        /// Undefined (0) is what an unset field holds; the named policies follow as Never 1,
        /// OncePerHousehold 2, Always 3 and Reset 4.
        /// </summary>
        Undefined = 0,
        Never,
        OncePerHousehold,
        Always,
        Reset
    }
}
#endregion

#region RequirementType
/// <summary>
/// All canned requirments go here
/// </summary>
namespace Sims3.Gameplay.Opportunities
{
    public enum RequirementType : byte
    {
        Undefined = 0,
        Career,
        Skill,
        Trait,
        WorldHasRabbitHoleType,
        LearnableRecipeExists,
        HasAcquaintanceOrHigher,
        HasYAAcquaintanceOrHigher,
        HasNonFriendCoworker,
        HasProprietorAtGig,
        HasObjectOnHomeLot,
        KnowsRecipe,
        WorldHasPregnantSim,
        HasStrangers,
        HasNonHouseholdAdultSims,
        WorldHasInvitableSimInCareer,
        WorldHasSimInCareer,
        WorldHasSkillTutorableSimInCareer,
        HasInvitableCoworker,
        HasGrade,
        HasChildOrTeenAcquaintanceOrHigher,
        HasPlanted,
        HasWrittenXBooksOfGenre,
        IsElder,
        OpportunityNotComplete,
        OpportunityComplete,
        CanWriteGenre,
        WorldHasSpecificSim,
        WorldHasLotWith,
        WorldHasCommunityLot,
        WorldHasCommunityLotType,
        WorldHasCommunityLotTypeForGig,
        WorldHasCommunityLotTypeForGigWithBartender,
        WorldHasCommunityLotTypeForGigWithProprietor,
        HasHighRelationshipWithDeadSim,
        Unemployed,
        NotInCareer,
        HasVacationLocal,
        WorldHasSimInRole,
        WorldHasSimOnSpecificLot,
        WorldHasEmptyTreasureSpawner,

        /// <summary>
        /// Values in this enum are implicit, so inserting a member mid-list renumbers every later
        /// member. For example, one added just above this line would move VisaLevel from 41 to 42.
        /// </summary>
        VisaLevel,
        HasBuff,
        HasSingleSim,
        HasChild,
        WorldHasStrangerInCareer,
        HasGhostAcquaintanceOrHigher,
        KnowsInvention,
        KnowsSculpture,
        WorldHasFemaleSimWithBoyfriend,
        WorldHasMaleSimWithGirlfriend,
        Celebrity,
        WorldHasCelebrityThatIsNotAFriend,
        HasActiveRockBand,
        HasCompletedNGigs,
        QualifiesForImaginaryFriendPotion,
        QualifiesForImaginaryFriendOffspring,
        HasPet,
        HasDegree,
        DegreeProgess,
        InMajor,
        CanChangeOutfit,
        NotPregnant,
        HasTimeTraveler,
        CanLearnHarpSong,
        IsInRainbowWorld,
        IsInDystopiaWorld,
        IsInFuture,
        IsNotServoBot,
        IsBotMechanic,
        IsSpaceExplorer,
        /// <summary>
        /// None is an explicit alias of 0, so it does not follow IsSpaceExplorer (70). However, a
        /// new member added after None with no value would become 1 and collide with Career.
        /// </summary>
        None = Undefined
    }
}
#endregion

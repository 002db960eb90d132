/*
 * Defines the shared contracts and enums for interactions. InteractionDefinition names an
 * interaction, tests it into an InteractionTestResult, builds InteractionInstance objects and
 * fills its pie-menu entries and picker. The many small interfaces each declare one or two members
 * for a single aspect, such as icons, scoring, age tests, posture icons, plumbob parenting or
 * post-load fixup. InteractionFlags and SpecialCaseAgeTests are bit sets, and
 * InteractionPriorityLevel carries several alias names.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.UI.ObjectPicker;

namespace Sims3.Gameplay.Interactions
{
    /// <summary>
    /// GetInteractionName can be called with actor, target and pair or with a parameters struct.
    /// Test passes the greyed-out tooltip callback by ref, so an implementation can set it
    /// alongside a failing result. Instances can be built from explicit arguments, from the same
    /// arguments plus started, completed and failed callbacks, or from the parameters struct.
    /// </summary>
    [Persistable]
    public interface InteractionDefinition
    {
        string GetInteractionName(IActor actor, IGameObject target, InteractionObjectPair interaction);
        string GetInteractionName(ref InteractionInstanceParameters parameters);
        InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback);
        InteractionInstance CreateInstance(IGameObject target, IActor actor, InteractionPriority priority, bool isAutonomous, bool cancellableByPlayer);
        InteractionInstance CreateInstanceWithCallbacks(IGameObject target, IActor actor, InteractionPriority priority, bool isAutonomous, bool cancellableByPlayer, Callback onStarted, Callback onCompleted, Callback onFailed);
        InteractionInstance CreateInstanceFromParameters(ref InteractionInstanceParameters parameters);
        /// <summary>
        /// The menu path comes back as an array of string segments, and isFemale lets it differ by
        /// the actor's sex.
        /// </summary>
        string[] GetPath(bool isFemale);
        /// <summary>
        /// Appends to a list the caller owns rather than returning a new one, so pairs from several
        /// sources can be collected into one list.
        /// </summary>
        void AddInteractions(InteractionObjectPair iop, IActor actor, List<InteractionObjectPair> results);
        /// <summary>
        /// All three results are out parameters, so by C# rules every implementation must assign
        /// the tabs, the headers and the row count before returning, even when it has nothing to
        /// show.
        /// </summary>
        void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<TabInfo> listObjs, out List<HeaderInfo> headers, out int NumSelectableRows);
        MenuItem.ObjectPickerTitleDelegate GetPickerTitleDelegate();
    }

    /// <summary>
    /// Every member except None, kNone and ContinuationInheritedMask is a single bit, from 0x1 up
    /// to 0x20000; None and kNone are both 0.
    /// </summary>
    [Flags]
    public enum InteractionFlags
    {
        Autonomous = 1,
        Continuation = 8,
        InventoryStack = 4,
        None = 0,
        kNone = 0,
        PartOfGoHereWithSituation = 0x100,
        ForceAutonomous = 0x200,
        MustCompleteBeforeRepush = 0x400,
        Immediate = 0x800,
        ContinueToNextInteraction = 0x1000,
        AutomaticallyScored = 0x2000,
        Optimized = 0x4000,
        Autosolve = 0x8000,
        AutoSolveImmediately = 0x10000,
        FromReactionBroadcaster = 0x20000,
        /// <summary>
        /// Combines six bits: Autonomous 0x1 + Situation 0x10 + Reaction 0x20 +
        /// TriggeringInteractionAutonomous 0x80 + PartOfGoHereWithSituation 0x100 + ForceAutonomous
        /// 0x200 = 0x3B1. ANDing a flags value with it drops every other bit, for example
        /// Continuation, Uncancellable, UserDirected and Immediate. C# allows it to name members
        /// declared further down.
        /// </summary>
        ContinuationInheritedMask = Autonomous | ForceAutonomous | TriggeringInteractionAutonomous | PartOfGoHereWithSituation | Situation | Reaction,
        Reaction = 0x20,
        Situation = 0x10,
        TriggeringInteractionAutonomous = 0x80,
        Uncancellable = 2,
        UserDirected = 0x40
    }

    /// <summary>
    /// Numeric values run from 0 to 13 but are not declared in numeric order. The last five members
    /// are aliases: AutonomousRequired and AutonomousMax both equal 2, User equals 3,
    /// DrivenAndPunishedPriorityNPCBehavior equals 6 and Force equals 11. ToString on a shared
    /// value may return either name.
    /// </summary>
    public enum InteractionPriorityLevel
    {
        // Fields
        Aging = 9,
        Autonomous = 1,
        CriticalNPCBehavior = 6,
        ESRB = 12,
        Tutorial = 13,
        Fire = 7,
        High = 4,
        MaxDeath = 10,
        NonCriticalNPCBehavior = 2,
        Privacy = 5,
        Pregnancy = 8,
        RequiredNPCBehavior = 11,
        UserDirected = 3,
        Zero = 0,
        AutonomousRequired = NonCriticalNPCBehavior,
        AutonomousMax = NonCriticalNPCBehavior,
        User = UserDirected,
        DrivenAndPunishedPriorityNPCBehavior = CriticalNPCBehavior,
        Force = RequiredNPCBehavior
    }

    /// @brief Returns pass/fail status for an InteractionDefinition.Test() call
    public enum InteractionTestResult
    {
        // Fields
        Age_HeldByOtherSim = 0x3a,
        Age_InsufficientHouseholdRelationship = 0x3d,
        Age_TargetIsAwayFromHome = 60,
        Age_TargetRunningUserDirectedInteraction = 0x3b,
        Common_ActorIsBaby = 0x25,
        Common_Birth = 40,
        Common_Blocked = 0x20,
        Common_Charred = 0x21,
        Common_DisallowedInRoom = 0x2b,
        Common_Fire = 0x2a,
        Common_InFoggedRoom = 0x2c,
        Common_LastActiveSimDied = 0x24,
        Common_NotStanding = 0x27,
        Common_OnFire = 0x29,
        Common_OutOfWorld = 0x22,
        Common_PondFrozen = 0x2d,
        Common_PondNotFrozen = 0x2e,
        Common_Privacy = 0x23,
        Common_TargetIsOnDifferentLevel = 0x26,
        Def_TestFailed = 0x80,
        Gen_BadTerrainType = 0x81,
        Gen_InventoryStack = 0x83,
        /// <summary>
        /// Some members use decimal literals that fall in the same bands as their hex neighbours:
        /// 130 is 0x82, 60 is 0x3c and 40 is 0x28.
        /// </summary>
        Gen_NotAutonomous = 130,
        GenericBlocked = 0x84,
        GenericFail = 0x86,
        GenericUnknown = 0x85,
        /// <summary>
        /// Pass is 0 and PassWithoutCustomTest is 1. The other members sit in numeric bands by
        /// prefix: Root_ 2–4, Tuning_ 5–31, Common_ 0x20–0x2e, Special_ 0x2f–0x39, Age_ 0x3a–0x3d
        /// and Social_ 0x3f–0x7d. The Def_, Gen_ and Generic members take 0x80–0x86, while
        /// Special_Tooltip_Dirty is 0x3e and two further Special_ members are 0x7e and 0x7f.
        /// </summary>
        Pass = 0,
        PassWithoutCustomTest = 1,
        Root_Null_Actor = 2,
        Root_Null_Target = 3,
        Root_TargetOnHandTool = 4,
        Social_ActorAdmonished = 0x68,
        Social_ActorCarryingChild = 0x55,
        Social_ActorIsTarget = 0x41,
        Social_ActorIsUngreetedOnCurrentLot = 0x4e,
        Social_ActorIsUngreetedOnTargetLot = 80,
        Social_ActorOrTargetIsCarryingMinorPet = 0x6c,
        Social_ActorOrTargetIsCarryingUmbrella = 110,
        Social_ActorOrTargetIsHoldingADrink = 0x66,
        Social_ActorOrTargetIsToddler = 70,
        Social_ActorPregnant = 0x5d,
        Social_AD_ActorAge = 0x77,
        Social_AD_ActorDoesNotKnowTargetHasTrait = 0x7b,
        Social_AD_Autonomous = 0x71,
        Social_AD_BothNull = 0x74,
        Social_AD_HasTrait = 0x76,
        Social_AD_IsRomantic = 120,
        Social_AD_IsRomantic_ImaginaryFriendInToyForm = 0x79,
        Social_AD_MissingTrait = 0x75,
        Social_AD_PairedInGroup = 0x70,
        Social_AD_ProceduralTestFailed = 0x7c,
        Social_AD_TargetAge = 0x7d,
        Social_AD_TargetHasActiveRole = 0x73,
        Social_AD_TargetMissingTrait = 0x7a,
        Social_AD_UserDirectedOnly = 0x72,
        Social_CannotSocializeWithCelebrity = 0x65,
        Social_CelebrityLevelDifferenceTooGreat = 100,
        Social_DisallowAutonomousWhileActorIsSunburnt = 0x6d,
        Social_Greet_ActiveActorInTargetConversation = 0x58,
        Social_Greet_ActorEmbarassed = 0x59,
        Social_Greet_ActorInConversation = 0x57,
        Social_Greet_TargetTooFarAway = 90,
        Social_Greet_UserDirected = 0x56,
        Social_ImaginaryFriendProhibitedSocialization = 0x67,
        Social_LonersMustBeFriends = 0x4b,
        Social_LTROutOfRange = 0x5c,
        Social_MoodTooSad = 0x60,
        Social_MountedTargetProhibitedSocialization = 0x6a,
        Social_NoActionDataFound = 0x6f,
        Social_NoRomanceWhileHeartBroken = 0x63,
        Social_NotAvailableInCurrentWorldType = 0x62,
        Social_OnlyAvailableEveryNDays = 0x5b,
        Social_ProhibitedByProudPetTraitAgeConsiderations = 0x69,
        Social_SocialsHiddenOnActor = 0x3f,
        Social_SocialsHiddenOnTarget = 0x40,
        Social_TargetAtWork = 0x48,
        Social_TargetAutosolving = 0x54,
        Social_TargetCannotBeSocializedWith = 0x42,
        Social_TargetGoingToSleep = 0x53,
        Social_TargetInCar = 0x47,
        Social_TargetInRabbitHole = 0x49,
        Social_TargetInteractionPreventsSocialization = 0x4a,
        Social_TargetInPool = 0x52,
        Social_TargetIsEatingOrPeeing = 0x4d,
        Social_TargetIsGoingToRabbitHole = 0x4c,
        Social_TargetIsUngreetedOnCurrentLot = 0x51,
        Social_TargetIsUngreetedOnTargetLot = 0x4f,
        Social_TargetOutOfWorld = 0x45,
        Social_TargetPregnant = 0x5e,
        Social_TargetRunningUserDirectedInteraction = 0x43,
        Social_TargetSleeping = 0x44,
        Social_TargetTiedToHitchingPost = 0x6b,
        Social_TopicUsedUpAfterDoneOnce = 0x5f,
        Social_WrongOrientation = 0x61,
        Special_BoxStallProhibitedInteraction = 0x36,
        Special_HarvestableOnPlant = 0x30,
        Special_HeavySnow = 0x37,
        Special_ImaginaryFriendProhibitedTargetObject = 0x34,
        Special_InteractionsDisabled = 0x2f,
        Special_IsPerformingShow = 0x7e,
        Special_IsZombieForbidden = 0x7f,
        Special_LotIsRented = 0x32,
        Special_ObjectOnPedestal = 0x31,
        Special_ObjectOnRoof = 0x33,
        Special_PunishmentProhibitedAutonomousInteraction = 0x35,
        Special_ScubaTestsFailed = 0x38,
        Special_SimNotCheckedInResort = 0x39,
        Special_Tooltip_Dirty = 0x3e,
        Tuning_AutonomousDisableInTombRoom = 0x1d,
        Tuning_Pregnant = 0x1c,
        Tuning_Age = 9,
        Tuning_CareerLevelTooLow = 0x12,
        Tuning_DisallowAutonomous = 5,
        Tuning_DisallowPlayerSim = 8,
        Tuning_DisallowUserDirected = 7,
        Tuning_FunInteractionTest = 6,
        Tuning_HasBuff = 0x13,
        Tuning_HasTrait = 13,
        Tuning_InInventory = 0x16,
        Tuning_LotAvailability = 0x15,
        Tuning_MissingBuff = 20,
        Tuning_MissingTrait = 14,
        Tuning_MoodIsBad = 0x17,
        Tuning_MoodIsNotBad = 0x18,
        Tuning_MoodTooHigh = 0x1a,
        Tuning_MoodTooLow = 0x19,
        Tuning_MotiveTooHigh = 11,
        Tuning_MotiveTooLow = 12,
        Tuning_NoCareer = 0x10,
        Tuning_OccultTypeNotAllowed = 30,
        Tuning_SkillTooLow = 15,
        Tuning_SnowLevel = 0x1f,
        Tuning_TooStressed = 0x1b,
        Tuning_World = 10,
        Tuning_WrongCareer = 0x11
    }

    /// <summary>
    /// Declares the two creation methods of InteractionDefinition with the same signatures but does
    /// not inherit from it, so an implementer can build instances without the naming, testing or
    /// menu members.
    /// </summary>
    public interface ISoloInteractionDefinition
    {
        InteractionInstance CreateInstance(IGameObject target, IActor actor, InteractionPriority priority, bool isAutonomous, bool cancellableByPlayer);
        InteractionInstance CreateInstanceWithCallbacks(IGameObject target, IActor actor, InteractionPriority priority, bool isAutonomous, bool cancellableByPlayer, Callback onStarted, Callback onCompleted, Callback onFailed);
    }
    public delegate bool SyncLoopCallbackFunction();
    
    /// <summary>
    /// Values 0–5 are declared out of numeric order; Standard is 0 and therefore the default value.
    /// </summary>
    public enum InteractionVisualTypes
    {
        // Fields
        Immediate = 1,
        Online = 5,
        Opportunity = 2,
        Standard = 0,
        Trait = 3,
        CustomThumbnail = 4
    }

    public interface IOverrideStartInteractionBehavior
    {
        // Methods
        void StartInteraction(Sim actor, IGameObject target);
    }

    /// <summary>
    /// GetVisualType is a read-only property despite its method-style name, so implementers write a
    /// getter, not a method.
    /// </summary>
    public interface IOverridesVisualType
    {
        // Properties
        InteractionVisualTypes GetVisualType { get; }
    }

    /// <summary>
    /// MetaAdScore returns a float score and takes mostValuedCommodity by ref, so an implementer
    /// can read the caller's value and replace it. MetaAdSatisfiesCommodity answers per lot and
    /// commodity.
    /// </summary>
    public interface IMetaInteractionDefinition
    {
        // Methods
        float MetaAdScore(Sim actor, IGameObject target, InteractionScorer scorer, ref CommodityKind mostValuedCommodity);
        bool MetaAdSatisfiesCommodity(Lot lot, CommodityKind c);
    }

    /// <summary>
    /// ParentPlumbBob returns a bool for the given PlumbBob, and OverridePlumbBob is a separate
    /// read-only switch.
    /// </summary>
    public interface IOverridePlumbobParenting
    {
        bool ParentPlumbBob(PlumbBob plumbBob);

        bool OverridePlumbBob { get; }
    }

    public interface IHasCustomThumbnailIcon
    {
        // Methods
        ThumbnailKey GetCustomThumbnailIcon(Sim actor, IGameObject target);
    }

    public interface IRestrictedAntiTraitIcons
    {
        List<TraitNames> GetRestrictedAntiTraitIcons(Sim actor);
    }

    public interface IAssignsTraitDeterminingLastDecision
    {
        // Methods
        void AssignTraitDeterminingLastDecision(Sim actor, Sim target);
    }

    public interface IHasTraitIcon
    {
        // Methods
        ResourceKey GetTraitIcon(Sim actor, GameObject target);
    }

    public interface IHasMenuPathIcon
    {
        // Methods
        ResourceKey GetPathIcon(Sim actor, GameObject target);
    }

    public interface IProvidesTraitShortcutName
    {
        string GetTraitShortcutName(Sim actor, IGameObject target, InteractionObjectPair interaction);
    }

    /// <summary>
    /// The only interface here that extends IInteractionInstance, so only interaction instances,
    /// not definitions, can implement it.
    /// </summary>
    public interface IHaveSpecialReactToNoiseDisturbance : IInteractionInstance
    {
        void OnReactToDisturbance(Origin noiseOrigin);
    }

    public interface IOverridesAgeTests
    {
        // Methods
        SpecialCaseAgeTests GetSpecialCaseAgeTests();
    }
    /// <summary>
    /// Single bits run from 0x1 to 0x400. The group values are unions of the lower nine bits, and
    /// Pass is an alias of None (0).
    /// </summary>
    [Flags]
    public enum SpecialCaseAgeTests
    {
        // Fields
        AllowIfSameHousehold = 0x20,
        DisallowIfActorIsBaby = 1,
        DisallowIfHeldByOtherSim = 8,
        DisallowIfHouseholdRelationshipIsNotFriendly = 0x100,
        DisallowIfHouseholdRelationshipIsNotPositive = 0x80,
        DisallowIfNotStanding = 4,
        DisallowIfTargetIsAwayFromHome = 0x40,
        DisallowIfTargetIsOnDifferentLevel = 2,
        DisallowIfTargetRunningUserDirectedInteraction = 0x10,

        // Groups
        Minimal = 0x3f,
        /// <summary>
        /// 0xbf is Minimal 0x3f plus DisallowIfHouseholdRelationshipIsNotPositive 0x80.
        /// </summary>
        Standard = 0xbf,
        /// <summary>
        /// 0x17f is Minimal 0x3f plus DisallowIfTargetIsAwayFromHome 0x40 plus
        /// DisallowIfHouseholdRelationshipIsNotFriendly 0x100; it does not include the 0x80 bit
        /// that Standard adds.
        /// </summary>
        IfOtherHouseholdOnlyAtTargetsHomeAndWhenFriendly = 0x17f,
        None = 0,
        Pass = None,
        /// <summary>
        /// Declared after the groups but part of none of them: 0x200 and 0x400 lie above 0x100, the
        /// highest bit in any group.
        /// </summary>
        DisallowIfNotHouseholdMember = 0x200,
        DisallowIfNotHouseholdOrFriend = 0x400
    }

    public interface IOverridesPostureIcon
    {
        bool AllowPostureIcon(Sim actor, IGameObject target);
    }

    public interface IProvidesPostureCheckScore
    {
        float GetPostureCheckScore(CommodityKind condition, InteractionObjectPair iop, IGameObject target);
    }

    public interface IInteractionNameCanBeOverriden
    {
        void SetInteractionName(string interactionName);
    }

    /// <summary>
    /// Tests the objects chosen in the picker and, like InteractionDefinition.Test, may set the
    /// greyed-out tooltip callback through its ref argument.
    /// </summary>
    public interface IPieMenuPickerHasCustomTest
    {
        bool PieMenuPickerTest(IActor actor, List<object> selectedObjects, ref GreyedOutTooltipCallback greyedOutTooltipCallback);
    }

    public interface IInteractionHasDebugTooltipInfo
    {
        string GetDebugTooltipInfo();
    }

    public interface IRequiresPostLoad
    {
        bool OnLoadFixup();
    }

    /// <summary>
    /// The type is written Autonomy.Autonomy because, inside Sims3.Gameplay, a bare Autonomy
    /// resolves to the Sims3.Gameplay.Autonomy namespace.
    /// </summary>
    public interface IOverridesCalculateScore
    {
        float CalculateScore(InteractionObjectPair interactionObjectPair, Autonomy.Autonomy autonomy);
    }
}

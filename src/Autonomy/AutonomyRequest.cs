/*
 * Declares the enumerations and delegate signatures that autonomy code shares: autonomy levels,
 * search and check types, commodity identifiers, decay and update rules, venue types and
 * restriction modes. No logic runs here. The types give fixed numbers names, and other code
 * compares, stores or switches on those numbers. Several enums are backed by byte or short,
 * several define aliases that share a value with another member, and many list members out of
 * numeric order, so written order says nothing about value. The delegates only fix signatures: a
 * Sim-and-float callback, a float read and write over two untyped arguments, and a scorer taking a
 * Sim and an InteractionObjectPair.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;

namespace Sims3.Gameplay.Autonomy
{
    /// <summary>
    /// Signature for a callback that receives a Sim and a float and returns nothing; the meaning of
    /// the float is left to whoever raises and handles it.
    /// </summary>
    public delegate void Callback(Sim s, float x);

    /// <summary>
    /// Members rise with their value, so levels can be compared numerically: OffForAllSims (0) is
    /// lowest and Max (5) highest. The last five members add no new values, only second names for
    /// existing ones.
    /// </summary>
    public enum AutonomyLevel
    {
        OffForAllSims = 0, // 0x00000000
        OffForSelectableSims = 1, // 0x00000001
        /// <summary>
        /// One, Two and Three are 2, 3 and 4, one above what their names suggest, because
        /// OffForSelectableSims already takes 1.
        /// </summary>
        One = 2, // 0x00000002
        Two = 3, // 0x00000003
        Three = 4, // 0x00000004
        /// <summary>
        /// Max (5) sits above every alias, so a test such as level &gt;= Full also passes for Max.
        /// </summary>
        Max = 5, // 0x00000005
        /// <summary>
        /// Medium is the same value as Two (3); the two compare equal, and Enum.ToString may return
        /// either name for that value.
        /// </summary>
        Medium = Two,
        /// <summary>
        /// Full, AllSkills and High all equal Three (4) and are indistinguishable at run time.
        /// </summary>
        Full = Three,
        AllSkills = Three,
        High = Three,
        /// <summary>
        /// kOff equals OffForAllSims (0), which is also what an unset AutonomyLevel field holds.
        /// </summary>
        kOff = OffForAllSims
    }
    /// <summary>
    /// Stored in a single byte, so values must stay within 0 to 255. The members run without gaps
    /// from None (0) to VIPSims (26).
    /// </summary>
    public enum AutonomySearchType : byte
    {
        /// <summary>
        /// None (0) is the value of a fresh field or of default(AutonomySearchType).
        /// </summary>
        None = 0, // 0x00000000
        Autonomy = 1, // 0x00000001
        Generic = 2, // 0x00000002
        PostureTransition = 3, // 0x00000003
        PieMenuChoices = 4, // 0x00000004
        BuffAutoSolve = 5, // 0x00000005
        FindBestSocial = 6, // 0x00000006
        /// <summary>
        /// The hex comments stop here, but the values keep counting up by one, so
        /// TryReplacementInteraction is 7 and each following entry adds one.
        /// </summary>
        TryReplacementInteraction = 7,
        NormalAutonomy = 8,
        kAutonomySearchTypeForStrategy = 9,
        Constraint = 10,
        PositionArchetype = 11,
        AnyAutonomous = 12,
        ActiveAndFreeSimInteractions = 13,
        ActiveSimInteractions = 14,
        SearchAllObjects = 15,
        DoingNothing = 16,
        Relationships = 17,
        SelfAndLotOnly = 18,
        kAutonomyWithInventoryObjects = 19,
        AllWallet = 20,
        AllSimsAndObjects = 21,
        StayInLot = 22,
        LotAndObjectsNeedsOnly = 23,
        All = 24,
        RequiredForSocialStateOnly = 25,
        /// <summary>
        /// VIPSims (26) is the highest value, well inside the byte limit.
        /// </summary>
        VIPSims = 26
    }
    /// <summary>
    /// InappropriateForVisitor is written near the end but holds 8, filling the gap between GoHome
    /// (7) and GetIntoBed (9). With it the values cover 0 through 20 with no hole, and Last (21) is
    /// one past the highest. A loop from None while below Last therefore visits each value exactly
    /// once.
    /// </summary>
    public enum CheckType
    {
        None = 0, // 0x00000000
        All = 1, // 0x00000001
        Sitting = 2, // 0x00000002
        Social = 3, // 0x00000003
        SelfRegarding = 4, // 0x00000004
        OutsideLot = 5, // 0x00000005
        Farewell = 6, // 0x00000006
        GoHome = 7, // 0x00000007
        GetIntoBed = 9, // 0x00000009
        Sleep = 10, // 0x0000000A
        Eat = 11, // 0x0000000B
        PrepareFood = 12, // 0x0000000C
        Cleanup = 13, // 0x0000000D
        CleanYourself = 14, // 0x0000000E
        VisitTheater = 15, // 0x0000000F
        Greet = 16, // 0x00000010
        WatchMovie = 17, // 0x00000011
        UseToilet = 18, // 0x00000012
        RepairToilet = 19, // 0x00000013
        TakeBath = 20, // 0x00000014
        /// <summary>
        /// Every member has an explicit value, so moving this line would leave its value of 8 and
        /// all the others unchanged.
        /// </summary>
        InappropriateForVisitor = 8, // 0x00000008
        /// <summary>
        /// Last is a bound rather than a check kind: it is one past TakeBath (20).
        /// </summary>
        Last = 21, // 0x00000015
    }
    /// <summary>
    /// Identifiers are explicit int values spread over wide ranges, not a dense count, so the enum
    /// cannot index an array directly. Each name must keep its exact number, because comparisons
    /// and casts see only the number. Members listed near each other are often numerically close,
    /// but not always: list position is no guide to value.
    /// </summary>
    public enum CommodityKind
    {
        /// <summary>
        /// None (0) is the default of an unset CommodityKind; Time (3) is the only other small
        /// value.
        /// </summary>
        None = 0,
        Time = 3,
        Bladder = 17774806,
        Hunger = 17774807,
        Energy = 17774808,
        Hygiene = 17774809,
        Fun = 17774810,
        Dirtiness = 17774811,
        Decoration = 18193954,
        Fatigue = 17774812,
        Work = 17774813,
        GoHome = 17774814,
        Politeness = 17774815,
        Social = 17774816,
        TeenHangOut = 17774817,
        ComeAndSee = 17774818,
        MoodAngry = 17774819,
        MagicFatigue = 17774820,
        AuraPower = 32525516,
        Juiced = 21952334,
        Orientation = 26116570,
        ServoBot = 22636759,
        BatteryPower = 22636765,
        Maintenence = 22636772,
        /// <summary>
        /// Trait entries mostly rise by one from TraitAbsentMinded (286210276). Some traits, such
        /// as TraitAdventurous and TraitDisciplined, sit outside that run, so no trait's value can
        /// be reached by adding an offset to another.
        /// </summary>
        TraitAbsentMinded = 286210276,
        TraitAdventurous = 294052151,
        TraitAmbitious = 286210277,
        TraitAngler = 286210278,
        TraitAntiTV = 286210279,
        TraitArtistic = 286210280,
        TraitAthletic = 286210281,
        TraitBookworm = 286210282,
        TraitBrave = 286210283,
        TraitCantStandArt = 286210284,
        TraitCharismatic = 286210285,
        TraitChildish = 286210286,
        TraitClumsy = 286210287,
        TraitCommitmentIssues = 286210288,
        TraitComputerWiz = 286210289,
        TraitCouchPotato = 286210290,
        TraitCoward = 286210291,
        TraitDaredevil = 286210292,
        TraitDisciplined = 292210008,
        TraitDislikesChildren = 286210293,
        TraitEasilyImpressed = 286210294,
        TraitEvil = 286210295,
        TraitExcitable = 286210296,
        TraitFamilyOriented = 286210297,
        TraitFlirty = 286210298,
        TraitFriendly = 286210299,
        TraitFrugal = 286210300,
        TraitGenius = 286210301,
        TraitGood = 286210302,
        TraitGoodSenseOfHumor = 286210303,
        TraitGreatKisser = 286210304,
        TraitGreenThumb = 286210305,
        TraitGrumpy = 286210306,
        TraitHandy = 286210307,
        TraitStayInside = 286210308,
        TraitHeavySleeper = 286210309,
        TraitHopelessRomantic = 286210310,
        TraitHotheaded = 286210311,
        TraitHydrophobic = 286210312,
        TraitInappropriate = 286210313,
        TraitInsane = 286210314,
        TraitKleptomaniac = 286210315,
        TraitLightSleeper = 286210316,
        TraitLoner = 286210317,
        TraitLoser = 286210318,
        TraitLovesTheOutdoors = 286210319,
        TraitLucky = 286210320,
        TraitMeanSpirited = 286210321,
        TraitMooch = 286210322,
        TraitNaturalCook = 286210323,
        TraitNeat = 286210324,
        TraitNeurotic = 286210325,
        TraitNeverNude = 286210326,
        TraitNoSenseOfHumor = 286210327,
        TraitOverEmotional = 286210328,
        TraitPartyAnimal = 286210329,
        TraitPerfectionist = 286210330,
        TraitPhotographersEye = 294130956,
        TraitPyromaniac = 286210331,
        TraitSchmoozer = 286210332,
        TraitSlob = 286210333,
        TraitSnob = 286210334,
        TraitUnflirty = 286210335,
        /// <summary>
        /// TraitUnflirty is 286210335 and this entry is 286210337; 286210336 has no name here.
        /// </summary>
        TraitUnlucky = 286210337,
        TraitVegetarian = 286210338,
        TraitVirtuoso = 286210339,
        TraitWorkaholic = 286210340,
        TraitAsianCulture = 293457600,
        TraitEgyptianCulture = 293457616,
        TraitFrenchCulture = 293457632,
        TraitSavvySculptor = 288678840,
        TraitEnvironmentallyConscious = 288678841,
        TraitPerceptive = 291187660,
        TraitBornSalesman = 293783832,
        TraitEccentric = 294129485,
        TraitDramatic = 294801418,
        TraitXFactor = 294801419,
        TraitNurturing = 294801420,
        TraitRebellious = 294801421,
        TraitImaginaryFriend = 292691847,
        TraitLazyPet = 297551209,
        TraitLazyHorse = 297541497,
        TraitNoisyPet = 297622241,
        TraitLoyalPet = 297622242,
        TraitHunterPet = 297622243,
        TraitNeatPet = 297622244,
        TraitNonDestructivePet = 297622245,
        TraitAdventurousPet = 297622246,
        TraitAggressivePet = 297622247,
        TraitDestructivePet = 297622248,
        TraitFriendlyPet = 297622249,
        TraitHyperPet = 297622250,
        TraitPiggyPet = 297622251,
        TraitPlayfulPet = 297622252,
        TraitQuietPet = 297622253,
        TraitSkittishPet = 297622254,
        TraitHydrophobicPet = 297622255,
        TraitLikesSwimmingPet = 297622256,
        TraitAgilePet = 297622257,
        TraitBravePet = 297622258,
        TraitFastPet = 297622259,
        TraitGentlePet = 297622260,
        TraitNervousPet = 297622261,
        TraitHatesJumpingPet = 297622263,
        /// <summary>
        /// TraitIndependentPet (297622290) breaks the pet run. The value 297622264, between
        /// TraitHatesJumpingPet and TraitAnimalLover, has no name.
        /// </summary>
        TraitIndependentPet = 297622290,
        TraitAnimalLover = 297622265,
        TraitCatPerson = 297622266,
        TraitDogPerson = 297622267,
        TraitEquestrian = 297622268,
        TraitMeanPet = 297622269,
        TraitCluelessPet = 297622271,
        TraitGeniusPet = 297622272,
        TraitProudPet = 297622273,
        TraitShyPet = 297622274,
        TraitUntrainedHorse = 297622275,
        TraitDiva = 299981099,
        TraitSocialButterfly = 297859162,
        TraitNaturalBornPerformer = 297859172,
        TraitLycanthropyHuman = 291181605,
        TraitLycanthropyWerewolf = 291181606,
        TraitVampire = 298442872,
        TraitFairy = 291204611,
        TraitWitch = 291266005,
        TraitSupernaturalSkeptic = 291266006,
        TraitBrooding = 291204612,
        TraitGatherer = 295331128,
        TraitSupernaturalFan = 293647183,
        TraitNightOwl = 295603568,
        TraitProper = 295603569,
        TraitLovesTheCold = 297760726,
        TraitLovesTheHeat = 297760739,
        TraitIrresistible = 290128992,
        TraitAvantGarde = 290992986,
        TraitInfluenceNerd = 294380009,
        TraitInfluenceRebel = 294380034,
        TraitInfluenceSocialite = 294380050,
        TraitSociallyAwkward = 294537723,
        TraitMermaid = 294334031,
        TraitSailor = 294342223,
        TraitLovesToSwim = 293699151,
        TraitFutureSim = 290391512,
        TraitRobotMode = 290391513,
        TraitUnstable = 290391520,
        TraitStinkySim = 290391521,
        TraitWonderlandSim = 290391522,
        TraitBotFan = 290391523,
        TraitRobotModeOn = 290391524,
        /// <summary>
        /// ServoBotChef and ServoBotNanny use 291072229 and 291072230, while the other ServoBot
        /// entries sit in the 292365333 to 292365429 range.
        /// </summary>
        ServoBotPainter = 292365333,
        ServoBotLove = 292365342,
        ServoBotChef = 291072229,
        ServoBotCleaner = 292365356,
        ServoBotEvil = 292365365,
        ServoBotFriendly = 292365371,
        ServoBotFisher = 292365381,
        ServoBotGardner = 292365387,
        ServoBotHandiBot = 292365393,
        ServoBotEmotion = 292365400,
        ServoBotMusician = 292365414,
        ServoBotNanny = 291072230,
        ServoBotSentience = 292365425,
        ServoBotMoodAdjuster = 292365426,
        ServoBotHumor = 292365427,
        ServobotAfraidOfHumans = 292365428,
        ServobotAbilityToLearn = 292365429,
        AnsweringPhone = 17774885,
        DaredevilOnDare = 17774886,
        DefendAgainstBurglar = 17774887,
        LookAtFire = 17774888,
        ExtinguishSelf = 17774889,
        JoinProtest = 17774890,
        LookAtProtest = 17774891,
        ReactToContractions = 17774892,
        DesperateSocial = 17774893,
        LookAfterBabyOrToddler = 17774894,
        LookAfterChild = 17774895,
        AdmonishedChild = 17779009,
        MidlifeCrisis = 17779010,
        SavedByDogFromFire = 17779011,
        LookAfterDog = 19585945,
        LookAfterCat = 19585946,
        LookAfterHorse = 19585947,
        ReactToNegativeAction = 17774896,
        SwimmingInPoolMotive = 17774897,
        BeAppropriateInVisit = 17774898,
        PrepareForParty = 17774899,
        BeHostAtParty = 17774900,
        ChildEnjoyParty = 17774901,
        TeenEnjoyParty = 17774902,
        AdultEnjoyParty = 17774903,
        BeAtPicnic = 17774904,
        Mourn = 17774905,
        PrepareForFuneral = 17774906,
        BeHostAtFuneral = 17774907,
        BeGuestAtFuneral = 17774908,
        PrepareForForeignVisitors = 26637100,
        BeHostOfForeignVisitors = 26637101,
        EnjoyForeignVisitation = 26637102,
        BeGhostly = 17774909,
        BeMummy = 23707613,
        BeFrankenstein = 19183698,
        BeDaycareProblemChild = 19183699,
        StayAtVenue = 17774910,
        BeInPark = 17774911,
        BeInGym = 17774912,
        BeInLibrary = 17774913,
        BeInArtGallery = 17774914,
        BeAtSwimmingPool = 17774915,
        GhostBusting = 17774916,
        DoLocationOpportunity = 17774917,
        EatOutside = 17774918,
        BeSuspicious = 17774919,
        BeMaid = 18706978,
        BeBonehilda = 33284187,
        BeBonehildaGoofOff = 17989281,
        BabysitterClean = 18706979,
        BeRepairman = 18707012,
        BeScenarioFirefighter = 19312829,
        BeGhostbuster = 19313265,
        KeepSwimming = 19313266,
        BeInDojo = 19313267,
        BeInMarket = 19313268,
        BeInChineseGarden = 19313269,
        BeInNectary = 19313270,
        BeInSalon = 19313271,
        BeInLaundromat = 19313272,
        BeAtBakeSale = 19313273,
        BeInConsignmentStore = 19313274,
        BeAngryGhost = 19313275,
        BeInDiveBar = 19313276,
        BeInCocktailLounge = 19313277,
        BeInDanceClub = 19313278,
        VampireThirst = 19313279,
        BeButler = 19313280,
        BeBartender = 19313281,
        BeDancer = 19313282,
        BeAtTeenParty = 19313283,
        BeAtBachelorParty = 19313284,
        BeAtSlumberParty = 19313285,
        HavingMoodSwing = 19313286,
        BeInDogPark = 19313287,
        BeInCatJungle = 19313288,
        BeInPetStore = 19313289,
        BeInEquestrianCenter = 19313296,
        BeInHorseRanch = 19313297,
        BeAToad = 19313298,
        BeAZombie = 19313299,
        BeInPotionShopConsignmentStore = 19313300,
        BeInWerewolfBar = 19313301,
        BeInMausoleum = 19313302,
        BeInArboretum = 19313303,
        BeInGypsyCaravan = 19313304,
        BeInVaultOfAntiquity = 19313305,
        AlienBrainPower = 19313408,
        BeAtSpringFest = 19313409,
        BeAtSummerFest = 19313410,
        BeAtFallFest = 19313411,
        BeAtWinterFest = 19313412,
        BeAlienVisitor = 19313413,
        BeAtPoolParty = 19313414,
        TrickOrTreatVandal = 19313415,
        BeAtBeach = 19313416,
        BeAtCostumeParty = 19313417,
        BeAtJuiceKeggerParty = 19313424,
        BeAtTailgatingParty = 19313425,
        BeAtBonfire = 19313426,
        BeAtVideoGameLANParty = 19313427,
        BeAtMasqueradeBall = 19313428,
        BeAtVictoryParty = 19313429,
        BeProtestOrganizer = 19313430,
        BeAtImprovedProtest = 19313431,
        BeAtHungerStrike = 19313432,
        BeAtRowdyProtest = 19313433,
        StayAtDorm = 19313440,
        StayAtFrat = 19313441,
        StayAtSorority = 19313442,
        BePlantSim = 22999969,
        AcademicPerformance = 21570553,
        BeInRebelHangout = 24109076,
        BeInUniversityHangout = 24109136,
        BeInNerdShop = 24109120,
        BeInArcade = 24109155,
        BeInCoffeeShop = 24109169,
        BeInStudentUnion = 30448459,
        BeUninhibited = 26796918,
        UniversityStudy = 24730495,
        BeUniversityMascot = 31296869,
        BeAtAcademicLecture = 26796919,
        BeAtAcademicBusinessLab = 30441132,
        BeAtAcademicTechnologyLab = 30441133,
        BeAtAcademicScienceLab = 30441134,
        BeAtAcademicFineArtsLab = 30441135,
        BeAtAcademicCommunicationsLab = 30441136,
        BeAtAcademicPhysEdLab = 30441137,
        MermaidDermalHydration = 24698543,
        BeResortMaintenance = 24698544,
        BeAtResort = 24698545,
        BeTimeTraveler = 30441138,
        BeInBotEmporium = 22464715,
        BeInCommunityLivingCenter = 22464716,
        BeInCafeteria = 22464717,
        BeInGalleryShop = 22464718,
        BeInRecreationPark = 22464719,
        BeInWasteland = 22464720,
        BeInFutureBar = 22464721,
        /// <summary>
        /// Shares 22464721 with BeInFutureBar, so the two names are one value: comparisons cannot
        /// tell them apart, and a switch cannot list both as separate case labels.
        /// </summary>
        BeAtDerelictFutureBeach = 22464721,
        RoleTourist = 23094981,
        RoleExplorer = 23094982,
        RoleSpecialMerchant = 23094983,
        RoleLocationMerchant = 23094984,
        RoleTattooArtist = 23094985,
        RoleStylist = 23094986,
        /// <summary>
        /// RoleBartender is 23094991, not the next value after RoleStylist (23094986). The values
        /// 23094987 to 23094990 belong to BeAFireFighter, RolePaparazzi, BeAGhostHunter and
        /// RoleBouncer, which are listed out of order.
        /// </summary>
        RoleBartender = 23094991,
        RolePaparazzi = 23094988,
        RoleBouncer = 23094990,
        RolePianist = 23094992,
        RoleProprietor = 23094993,
        RoleKissingBoothAttendant = 23094994,
        RoleBaristaBartender = 23094995,
        RoleHobbyShopMerchant = 23094996,
        RolePerformObjectService = 23094997,
        /// <summary>
        /// RoleTimeTraveler and RolePerformObjectService are both 23094997. They compare equal and
        /// can appear as only one case in a switch.
        /// </summary>
        RoleTimeTraveler = 23094997,
        RoleCafeteriaWaiter = 23094998,
        RoleFutureHobo = 23094999,
        BeAFireFighter = 23094987,
        BeAGhostHunter = 23094989,
        BeInFirefighterEmergency = 26982099,
        /// <summary>
        /// Skill entries count up by one from 554645830 through SkillFoosball (554645857). Later
        /// skills jump to other ranges, such as SkillMartialArts at 559354903 and SkillRockBand at
        /// 554837462.
        /// </summary>
        SkillAthletic = 554645830,
        SkillCharisma = 554645831,
        SkillCooking = 554645832,
        SkillDancing = 554645833,
        SkillDiving = 554645834,
        SkillFishing = 554645835,
        SkillGardening = 554645836,
        SkillGuitar = 554645837,
        SkillHandiness = 554645838,
        SkillLogic = 554645839,
        SkillPainting = 554645840,
        SkillPottyTrain = 554645841,
        SkillLearnToTalk = 554645842,
        SkillLearnToWalk = 554645843,
        SkillChess = 554645844,
        SkillHacking = 554645845,
        SkillMooch = 554645846,
        SkillVideoGame = 554645847,
        SkillWriting = 554645848,
        SkillXylophone = 554645849,
        SkillHomework = 554645850,
        SkillPegBox = 554645851,
        SkillAirGuitar = 554645852,
        SkillBlocks = 554645853,
        SkillChildCooking = 554645854,
        SkillCollecting = 554645855,
        SkillPhotography = 554645856,
        SkillFoosball = 554645857,
        SkillMartialArts = 559354903,
        SkillSnakeCharming = 559354904,
        SkillNectar = 560747331,
        SkillTattooing = 560747332,
        SkillTrampoline = 555898246,
        SkillSculpting = 555910285,
        SkillStyling = 555910286,
        SkillInventing = 556843407,
        SkillConsignment = 556843408,
        SkillGnubb = 556843409,
        SkillPiano = 556843410,
        SkillClubDancing = 556843411,
        SkillShuffleboard = 556843412,
        SkillBartending = 556843413,
        SkillRockBand = 554837462,
        SkillBassGuitar = 556843414,
        SkillDrums = 556843415,
        SkillDarts = 556843416,
        SkillBubbles = 556843417,
        SkillArcadeMachine = 556843418,
        SkillChildGardening = 556843419,
        SkillChildAthletic = 556843420,
        SkillChildGuitar = 556843421,
        SkillChildPiano = 556843422,
        SkillChildBassGuitar = 556843423,
        SkillChildDrums = 556843424,
        SkillSandbox = 569003212,
        SkillLearnToDrive = 569003213,
        SkillBallet = 569003214,
        SkillScouting = 569003215,
        SkillHopscotch = 557468881,
        SkillRiding = 565286339,
        SkillJumping = 565286340,
        SkillRacing = 565286341,
        SkillWildlifeFriend = 565286342,
        SkillTrick = 565286343,
        SkillCatHunting = 565286344,
        SkillDogHunting = 565286345,
        SkillGolfing = 565286346,
        SkillGambling = 565286347,
        SkillPerformanceArtist = 565286349,
        SkillMagic = 565286350,
        SkillEntertainer = 565286351,
        SkillPool = 565286352,
        SkillKaraoke = 565286353,
        SkillDJTurntable = 565286354,
        SkillDominoes = 565286355,
        SkillSpellcraft = 565286356,
        SkillBroomRiding = 565286357,
        SkillSpellcasting = 565286358,
        SkillLycanthropy = 565286359,
        SkillFairyMagic = 568868543,
        SkillSkating = 565296879,
        SkillSnowboarding = 565286360,
        SkillHorseshoes = 564043375,
        SkillBallFighting = 563228269,
        SkillPingPong = 556842610,
        SkillBowling = 554813657,
        SkillStreetArt = 557983959,
        SkillScience = 565286361,
        SkillInfluenceNerd = 558038573,
        SkillInfluenceRebel = 558038574,
        SkillInfluenceSocialite = 558038575,
        SkillSocialNetworking = 558038576,
        SkillScubaDiving = 563228272,
        SkillFirewalking = 563228273,
        SkillWaterskiing = 563228274,
        SkillWindsurfing = 563228275,
        SkillBotBuilding = 558038577,
        SkillFuture = 558038578,
        SkillLaserHarp = 558038579,
        SkillBugEating = 558038580,
        HorseWinnied = 26257291,
        DogDestruction = 27889056,
        CatScratch = 27889057,
        HorseExercise = 27889058,
        HorseThirst = 27889059,
        LieDown = 27889060,
        BeDog = 27889061,
        BeCat = 27889062,
        BeHorse = 27889063,
        HorseStamp = 27889064,
        HorseBegForHarvestable = 27889065,
        PetSkillFatigue = 27889072,
        WhackedOut = 27889073,
        StallionOffered = 27889074,
        BeStrayPet = 31779840,
        RoleDeer = 17416992,
        RoleRaccoon = 17417015,
        RoleWildHorse = 17417016,
        PetStartle = 17417017,
        CatPresentPrey = 17417024,
        HorseSaddled = 17417025,
        BoxStallBoredom = 17417026,
        Temperature = 17417027,
        AvoidExtremeWeather = 17417028,
        SpringAppropriateness = 17417029,
        SummerAppropriateness = 17417030,
        FallAppropriateness = 17417031,
        WinterAppropriateness = 17417032,
        SummerHoliday = 17417033,
        WinterHoliday = 17417040,
        FallHoliday = 17417041,
        SpringHoliday = 17417042,
        BreatheFreely = 17775937,
        BeAtDiveLot = 17775938,
        /// <summary>
        /// Posture entries start at PostureNone (68107553). Riding, BeingRidden, InHotTub and the
        /// entries from HoldingCane on use separate ranges.
        /// </summary>
        PostureNone = 68107553,
        Standing = 68107554,
        Sitting = 68107555,
        Relaxing = 68107556,
        Sleeping = 68107557,
        CarryingChild = 68107558,
        BeingCarried = 68107559,
        WalkingToddler = 68107560,
        InCrib = 68107561,
        InHighChair = 68107562,
        PutDownBaby = 68107563,
        PutDownToddler = 68107564,
        Lounging = 68107565,
        Picnicing = 68107566,
        Swinging = 68107567,
        PostureSocializing = 68107568,
        PostureInRabbitHole = 68107569,
        SwimmingInPool = 68107570,
        SittingInCar = 68107571,
        CarryingObject = 68107572,
        TendingTable = 68107573,
        Riding = 69400590,
        BeingRidden = 69326238,
        InHotTub = 83276248,
        TendingBar = 68107574,
        InActorTrailerPosture = 70721891,
        InTreehouse = 68107575,
        InFairyHouse = 81167054,
        InRockingChair = 75521576,
        Seesaw = 81334649,
        HoldingCane = 82908540,
        CarryingPet = 82908541,
        TiedToPost = 82908542,
        SittingOnGround = 82908543,
        InBoxStall = 82908544,
        Pounce = 82908545,
        AtBoxStallGate = 82908546,
        PetBedPosture = 82908547,
        CatCondoLevel2Posture = 82908548,
        CatCondoLevel3Posture = 82908549,
        CatCondoLevel4Posture = 82908550,
        LeadingHorse = 82908551,
        HorseBeingLed = 82908552,
        PetHousePosture = 82908553,
        PetSurfaceSitting = 82908554,
        PetSurfaceLieDown = 82908555,
        CatInBag = 82908556,
        PetBedPostureLinked = 82908557,
        AttendingKissingBooth = 82908559,
        Skating = 82908560,
        HoldingUmbrella = 82908561,
        HoldingBackpack = 82908562,
        ScubaDiving = 82908672,
        SittingInBoat = 82908673,
        AttendingServiceObject = 82908674,
        ManningHelm = 82908675,
        BeachTowelPosture = 82908676,
        PoolBarPosture = 82908677,
        HoldingJetpack = 82908563,
        CarryingHoloPet = 82908688,
        /// <summary>
        /// NextToTarget through NextToSim form one unbroken run of twenty-one values, from 84884788
        /// to 84884808.
        /// </summary>
        NextToTarget = 84884788,
        IsTarget = 84884789,
        FacingTarget = 84884790,
        TargetFacing = 84884791,
        MutualFacing = 84884792,
        InFrontOfSurfaceForTarget = 84884793,
        ChairNotScootedIntoSurface = 84884794,
        ChairScootedIntoSurface = 84884795,
        MayCarryChild = 84884796,
        ToddlerCanExitPosture = 84884797,
        TargetInInventory = 84884798,
        ContainerParentedToTarget = 84884799,
        PreferIfCurrentPosture = 84884800,
        IsSim = 84884801,
        ContainerParentedToExtendedTarget = 84884802,
        IsTargetGroup = 84884803,
        CanGroupChat = 84884804,
        IsTargetGroupAndHasTwoSeats = 84884805,
        ScoredByTargetInteraction = 84884806,
        ChairIsNotBarstool = 84884807,
        NextToSim = 84884808,
        RelieveNausea = 51330368,
        /// <summary>
        /// Last is one more than RelieveNausea (51330368) and lower than many members, including
        /// every trait and skill, so it is neither a count nor an upper bound. A test such as kind
        /// &lt; Last would exclude most traits.
        /// </summary>
        Last = 51330369,
    }
    /// <summary>
    /// All three values are negative, while every CommodityKind value is zero or positive, so no
    /// CommodityVariable number equals a CommodityKind number. The hex comments show the
    /// two's-complement bit patterns of -1, -2 and -3.
    /// </summary>
    public enum CommodityVariable
    {
        Actor = -1, // 0xFFFFFFFF
        Arg1 = -2, // 0xFFFFFFFE
        Arg2 = -3 // 0xFFFFFFFD
    }
    /// <summary>
    /// Values 0 to 4 run without gaps in declaration order; DecayFromAutoSatisfy (0) is what an
    /// unset DecayType holds.
    /// </summary>
    public enum DecayType
    {
        DecayFromAutoSatisfy = 0, // 0x00000000
        DecayToZero = 1, // 0x00000001
        FixedDecay = 2, // 0x00000002
        NoDecay = 3, // 0x00000003
        VariableDecayByMoodlet = 4, // 0x00000004: decay depends on which moodlet zone the motive is in.
    }
    /// <summary>
    /// Signature for reading a float from two arguments. Both are object, so the compiler cannot
    /// check what callers pass in.
    /// </summary>
    public delegate float GetCommodityValue(object x, object y);
    /// <summary>
    /// Backed by a short. The members are 1, 2 and 4, but the enum has no Flags attribute, so
    /// combining them with | yields values such as 3 that have no name and print as a plain number.
    /// </summary>
    public enum HotSpotNotification : short
    {
        None = 0, // 0x00000000
        PlayerSimHeardGossip = 4, // 0x00000004
        PlayerSimReadNewspaperArticle = 2, // 0x00000002
        PlayerSimWalkedIntoLot = 1, // 0x00000001
        /// <summary>
        /// Default is another name for None (0).
        /// </summary>
        Default = None
    }
    /// <summary>
    /// Backed by a short. None (0) is the unset state, and DeadZone (2) is listed before HotSpot
    /// (1) despite its larger value.
    /// </summary>
    public enum HotSpotStatus : short
    {
        None = 0, // 0x00000000
        DeadZone = 2, // 0x00000002
        HotSpot = 1 // 0x00000001
    }
    /// <summary>
    /// The early members are in alphabetical order, so the written order does not follow the
    /// values. Together the members cover every number from 0 to 100 exactly once, and NumTypes
    /// (101) equals that count. None is 23, not 0: an unset field of this type holds Restaurant
    /// (0), so comparing with None cannot detect an unassigned venue.
    /// </summary>
    public enum MetaAutonomyVenueType
    {
        ArtGallery = 17, // 0x00000011
        BeachVenue = 20, // 0x00000014
        BigPark = 2, // 0x00000002
        BigShop = 4, // 0x00000004
        CityHall = 7, // 0x00000007
        DaySpa = 18, // 0x00000012
        FishingVenue = 19, // 0x00000013
        Garden = 13, // 0x0000000D
        GoHomeToFillQuota = 22, // 0x00000016
        GoHomeWhenItsLate = 21, // 0x00000015
        Gym = 16, // 0x00000010
        Hospital = 5, // 0x00000005
        Library = 14, // 0x0000000E
        MiscellaneousEmpty = 25, // 0x00000019
        MiscellaneousExpectingPeople = 24, // 0x00000018
        /// <summary>
        /// None is an ordinary entry in the middle of the range and is counted in NumTypes like any
        /// other.
        /// </summary>
        None = 23, // 0x00000017
        Pool = 12, // 0x0000000C
        Restaurant = 0, // 0x00000000
        SmallPark = 1, // 0x00000001
        SmallShop = 3, // 0x00000003
        Stadium = 15, // 0x0000000F
        Theatre = 6, // 0x00000006
        VisitNeighbor = 9, // 0x00000009
        VisitOther = 10, // 0x0000000A
        VisitPlayer = 8, // 0x00000008
        Graveyard = 11, // 0x0000000B
        Dojo = 26, // 0x0000001A
        Market = 27, // 0x0000001B
        ChineseGarden = 28, // 0x0000001C
        Nectary = 29, // 0x0000001D
        MarketSmall = 30, // 0x0000001E
        BaseCamp = 31, // 0x0000001F
        ConsignmentStore = 32, // 0x00000020
        Laundromat = 33, // 0x00000021
        Salon = 34, // 0x00000022
        FireStation = 35, // 0x00000023
        BakeSale = 36, // 0x00000024
        Junkyard = 37, // 0x00000025
        JunkyardNoVisitors = 38, // 0x00000026
        Hangout = 39, // 0x00000027
        DiveBarSports = 40, // 0x00000028
        DiveBarIrish = 41, // 0x00000029
        DiveBarCriminal = 42, // 0x0000002A
        CocktailLoungeAsian = 43, // 0x0000002B
        CocktailLoungeVampire = 44, // 0x0000002C
        CocktailLoungeCelebrity = 45, // 0x0000002D
        DanceClubRave = 46, // 0x0000002E
        DanceClubPool = 47, // 0x0000002F
        DanceClubLiveMusic = 48, // 0x00000030
        MovieSet = 49, // 0x00000031
        HorseRanch = 50, // 0x00000032
        EquestrianCenter = 51, // 0x00000033
        DogPark = 52, // 0x00000034
        CatJungle = 53, // 0x00000035
        PetStore = 54, // 0x00000036
        Bistro = 55, // 0x00000037
        PerformanceClub = 56, // 0x00000038
        PrivateVenue = 57, // 0x00000039
        BigShow = 58, // 0x0000003A
        PotionShopConsignmentStore = 59, // 0x0000003B
        WerewolfBar = 60, // 0x0000003C
        Mausoleum = 61, // 0x0000003D
        Arboretum = 62, // 0x0000003E
        GypsyCaravan = 63, // 0x0000003F
        VaultOfAntiquity = 64, // 0x00000040
        ComboCriminalTheater = 65, // 0x00000041
        SpringFestival = 66, // 0x00000042
        SummerFestival = 67, // 0x00000043
        FallFestival = 68, // 0x00000044
        WinterFestival = 69, // 0x00000045
        WorldPondSkating = 71, // 0x00000047
        AdminstrationCenter = 72, // 0x00000048
        Annex = 73, // 0x00000049
        CollegeOfArts = 74, // 0x0000004A
        CollegeOfBusiness = 75, // 0x0000004B
        CollegeOfScience = 76, // 0x0000004C
        StudentUnion = 77, // 0x0000004D
        Dormitory = 78, // 0x0000004E
        Fraternity = 79, // 0x0000004F
        Sorority = 80, // 0x00000050
        RebelHangout = 81, // 0x00000051
        UniversityHangout = 82, // 0x00000052
        NerdShop = 83, // 0x00000053
        Arcade = 84, // 0x00000054
        CoffeeShop = 85, // 0x00000055
        /// <summary>
        /// ConstructionFestival is 70, filling the slot between WinterFestival (69) and
        /// WorldPondSkating (71) even though it is written further down.
        /// </summary>
        ConstructionFestival = 70,
        GroupSciencePark = 86, // 0x00000056
        Resort = 87, // 0x00000057
        Diving = 88, // 0x00000058
        Port = 89, // 0x00000059
        BaseCampFuture = 90, // 0x0000005A
        BotEmporium = 91, // 0x0000005B
        CommunityLivingCenter = 92, // 0x0000005C
        Cafeteria = 93, // 0x0000005D
        GalleryShop = 94, // 0x0000005E
        RecreationPark = 95, // 0x0000005F
        Wasteland = 96, // 0x00000060
        FutureBar = 97, // 0x00000061
        ServoBotArena = 98, // 0x00000062
        StellarObservatory = 99, // 0x00000063
        DerelictFutureBeach = 100, // 0x00000064
        /// <summary>
        /// NumTypes is a count, not a venue. Because every value from 0 to 100 is used, an array of
        /// NumTypes elements has exactly one slot per venue type.
        /// </summary>
        NumTypes = 101
    }
    /// <summary>
    /// Backed by a byte. The two below checks use the odd values 1 and 3 and the two above checks
    /// the even values 2 and 4, written out of order. None (0) is the unset state.
    /// </summary>
    public enum MoodThresholdType : byte
    {
        None = 0, // 0x00000000
        TrueOnlyIfMoodAboveBad = 2, // 0x00000002
        TrueOnlyIfMoodAboveThreshold = 4, // 0x00000004
        TrueOnlyIfMoodBelowBad = 1, // 0x00000001
        TrueOnlyIfMoodBelowThreshold = 3, // 0x00000003
    }
    /// <summary>
    /// Backed by a byte. None and Ignore are both 0, so an unset restriction reads as Ignore.
    /// </summary>
    public enum OccultRestrictionType : byte
    {
        Inclusive = 1, // 0x00000001
        Exclusive = 2, // 0x00000002
        Ignore = 0, // 0x00000000,
        None = Ignore
    }
    /// <summary>
    /// First (0) is an alias of ContinuousFlow. Last is 2 while ImmediateValue is 3, so a loop from
    /// First up to Last covers ContinuousFlow, ImmediateDelta and Last but not ImmediateValue.
    /// </summary>
    public enum OutputUpdateType
    {
        ContinuousFlow = 0,
        First = 0,
        Last = 2,
        ImmediateDelta = 1,
        ImmediateValue = 3
    }
    /// <summary>
    /// Signature for a scorer that takes the acting Sim and an InteractionObjectPair and returns a
    /// float; the delegate fixes no range for the score.
    /// </summary>
    public delegate float ScoringFunctionDelegate(Sim actor, InteractionObjectPair iop);
    /// <summary>
    /// Write-side counterpart of GetCommodityValue: the same two untyped arguments plus the float
    /// to store, with no return value.
    /// </summary>
    public delegate void SetCommodityValue(object x, object y, float value);
    /// <summary>
    /// Two sides, output (0) and input (1); kOutput is what an unset field holds.
    /// </summary>
    public enum TradeoffSide
    {
        kOutput = 0,
        kInput = 1,
    }
    /// <summary>
    /// Either (0) is the default; the other two values are 1 and 2.
    /// </summary>
    public enum UpdateAboveAndBelowZeroType
    {
        Either = 0,
        DontIncreaseAboveZero = 1,
        DontDecreaseBelowZero = 2,
    }
    /// <summary>
    /// Internal, so visible only inside its own assembly. The sixteen members follow a fixed
    /// pattern: a base case from 0 to 3, plus 4 for the Downtown variant and plus 8 for the
    /// FullMoon variant. For example, ActiveHouseholdMemberAround (3) + 4 + 8 = 15, which is
    /// ActiveHouseholdMemberAround_Downtown_FullMoon.
    /// </summary>
    internal enum VenuePopulationCurveType
    {
        VenueIsDeadZone = 0,
        ActiveHouseholdNotAround = 1,
        PopularVenueForActiveHousehold = 2,
        ActiveHouseholdMemberAround = 3,
        VenueIsDeadZone_Downtown = 4,
        ActiveHouseholdNotAround_Downtown = 5,
        PopularVenueForActiveHousehold_Downtown = 6,
        ActiveHouseholdMemberAround_Downtown = 7,
        VenueIsDeadZone_FullMoon = 8,
        ActiveHouseholdNotAround_FullMoon = 9,
        PopularVenueForActiveHousehold_FullMoon = 10,
        ActiveHouseholdMemberAround_FullMoon = 11,
        VenueIsDeadZone_Downtown_FullMoon = 12,
        ActiveHouseholdNotAround_Downtown_FullMoon = 13,
        PopularVenueForActiveHousehold_Downtown_FullMoon = 14,
        ActiveHouseholdMemberAround_Downtown_FullMoon = 15,
    }
    /// <summary>
    /// Backed by a byte. None (0) is the unset state, distinct from both Allow (1) and Disallow
    /// (2).
    /// </summary>
    public enum WorldRestrictionType : byte
    {
        None = 0,
        Allow = 1,
        Disallow = 2,
    }
}

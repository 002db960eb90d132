// The start: does the engine's part (constructs Gameflow, raises the startup events, loads a world with its lots,
// ticks the simulator), takes the player's part from a file of actions, and prints what the gameplay computes.
// Usage: dotnet run --project host -- [hours] [player actions file]
// Actions: seed N, run H, buy CLASS [x z] [price], pick SIM ITEM [TARGET], cancel SIM [ITEM], traits SIM NAME..., answer TEXT, type LINE, speed NAME, seasons DAYS, mode NAME, map, save NAME, load NAME.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.GameEntry;
using Sims3.UI.Hud;

namespace Host
{
    public static partial class Start
    {
        public const string kWorldFile = "SunsetValley.world";
        public const long kMaxTicksPerStep = 20000;
        public static Lot HomeLot;
        public static Household Family;
        public static Household Neighbours;
        public static Lot NeighbourLot;
        public static Lot ForSaleLot;
        public static Lot TownLot;
        public static Lot FireStationLot;
        private static bool sNotInWorld;
        private static bool sBooted;
        private static int sNotices;
        private static int sDialogs;
        private static readonly List<IDreamAndPromise> sWishes = new List<IDreamAndPromise>();
        private static TextWriter sOut = TextWriter.Null;
        private static readonly Dictionary<string, int> sEvents = new Dictionary<string, int>();
        private static string sSky;
        private static WorldName sWorld = WorldName.SunsetValley;

        // Engine start-up: construct Gameflow, run it as the top script task, raise post-init and app start-up,
        // then, as the player picks the world in the main menu, load the world and wait for live mode. The program enters
        // through the game entry's play flow (unless -NoGameEntry); a test booting in its own process goes straight to live mode.
        public static void Boot(TextWriter output, bool gameEntry = false)
        {
            sOut = output ?? TextWriter.Null;
            if (sBooted)
            {
                return;
            }
            sBooted = true;
            ResolveGameplayAssemblies();
            LoadData();
            World.OnEnterNotInWorldEventHandler += delegate { sNotInWorld = true; DropLots(); };
            World.OnFinishedLoadingWorldFileEventHandler += delegate { LoadWorldFileContents(); };
            Sims3.Gameplay.Gameflow gameflow = new Sims3.Gameplay.Gameflow();
            Simulator.AddObject(gameflow);
            Simulator.RaisePostInit();
            Simulator.Tick();
            World.RaiseEvent("StartupApp");
            Step("main menu", delegate { return sNotInWorld; });
            Simulator.RunTicks(2);
            Say("state: main menu reached");
            WorldFileMetadata meta = new WorldFileMetadata();
            meta.mWorldFile = kWorldFile;
            // A new game enters the world through the play flow, where the player makes the household and plays it, which takes
            // it to live mode; with the engine's -NoGameEntry switch it goes straight to live mode, the household made there.
            bool playFlow = gameEntry && Sims3.Gameplay.PlayFlowModel.Singleton.GameEntryLive;
            GameStates.TransitionToGameStateToInWorld(kWorldFile, meta, playFlow ? InWorldState.SubState.PlayFlow : InWorldState.SubState.LiveMode, true);
            if (playFlow)
            {
                Step("play flow", delegate { return GameStates.IsPlayFlowState && Sims3.Gameplay.PlayFlowModel.Singleton.IsInitialized; });
                Say("state: play flow, world " + GameUtils.GetCurrentWorld());
                MakeFamily();
                Responder.Instance.PlayFlowModel.PlayExisting(HomeLot.LotId);
            }
            Step("live mode", delegate { return GameStates.IsLiveState; });
            Say("state: live mode, world " + GameUtils.GetCurrentWorld());
            if (!playFlow)
            {
                MakeFamily();
            }
            Listen();
            SayLessons();
        }

        // The report hears every event the gameplay sends; a loaded game starts its event tracker anew.
        private static void Listen()
        {
            for (int id = 0; id < (int)EventTypeId.kNumEvents; id++)
            {
                EventTracker.AddListener((EventTypeId)id, OnEvent);
            }
        }

        // The engine loaded the gameplay as Sims3GameplaySystems and Sims3GameplayObjects; here both are this one assembly.
        public static void ResolveGameplayAssemblies()
        {
            AppDomain.CurrentDomain.AssemblyResolve += delegate(object sender, ResolveEventArgs e)
            {
                string name = new AssemblyName(e.Name).Name;
                return name == "Sims3GameplaySystems" || name == "Sims3GameplayObjects" ? typeof(Sims3.Gameplay.Gameflow).Assembly : null;
            };
        }

        // The data the engine's package holds for the gameplay ships in src/ as XML files, each a resource named by its
        // file name; a file named NAME.InteractionTuning.xml or NAME.DreamTree.xml is a resource of the type the gameplay
        // searches for (AutonomyTuning, DreamsAndPromisesManager). The initializer lists (src/Utilities/Initializers.xml)
        // also go under the names Initializers reads. The engine then sets the classes' tuning from the resources named
        // by the classes' full names. Object resources are named by the classes they create; the few that are not are
        // registered here.
        public static void LoadData()
        {
            string src = FindSource();
            Dictionary<string, uint> types = new Dictionary<string, uint> { { ".InteractionTuning", 0x03B33DDFu }, { ".DreamTree", 0x0604ABDAu } };
            foreach (string path in Directory.GetFiles(src, "*.xml", SearchOption.AllDirectories))
            {
                string name = Path.GetFileNameWithoutExtension(path);
                uint type;
                if (types.TryGetValue(Path.GetExtension(name), out type))
                {
                    Simulator.AddResource(new ResourceKey(ResourceUtils.HashString64(Path.GetFileNameWithoutExtension(name)), type, 0u), File.ReadAllText(path));
                }
                else
                {
                    Simulator.AddXmlResource(name, File.ReadAllText(path));
                }
            }
            string lists = File.ReadAllText(Path.Combine(src, "Utilities", "Initializers.xml"));
            foreach (string name in new string[] { "GameplayInitializers", "PreWorldInitializers", "PostWorldInitializers" })
            {
                Simulator.AddXmlResource(name, lists);
            }
            ClassTuning.Apply(typeof(Sims3.Gameplay.Gameflow).Assembly);
            foreach (string urnstone in new string[] { "UrnstoneHumanPoor", "UrnstoneHumanWealthy" })
            {
                Simulator.RegisterObjectResource(GlobalFunctions.CreateProductKey(urnstone), typeof(Sims3.Gameplay.Objects.UrnstoneHuman).FullName);
            }
            // Catalogue entries whose resource names are not their classes' names.
            Simulator.RegisterObjectResource(GlobalFunctions.CreateProductKey("FoodPizza"), typeof(Sims3.Gameplay.Objects.FoodObjects.PizzaBox).FullName);
            Simulator.RegisterObjectResource(GlobalFunctions.CreateProductKey(Sims3.Gameplay.Objects.FoodObjects.Recipe.kServingBowlMedatorName), typeof(Sims3.Gameplay.Objects.CookingObjects.ServingContainerGroup).FullName);
            Simulator.RegisterObjectResource(GlobalFunctions.CreateProductKey("CarServiceMaid"), typeof(Sims3.Gameplay.Objects.Vehicles.CarServiceMaidVan).FullName);
            Simulator.RegisterObjectResource(GlobalFunctions.CreateProductKey((ulong)Sims3.Gameplay.Objects.Vehicles.CarNpcManager.NpcCars.CarBusSchool), typeof(Sims3.Gameplay.Objects.Vehicles.CarBusSchool).FullName);
            Simulator.RegisterObjectResource(GlobalFunctions.CreateProductKey("HomeworkSoloJig"), typeof(SocialJigOnePerson).FullName);
            Simulator.RegisterObjectResource(GlobalFunctions.CreateProductKey("WorkOutJig"), typeof(SocialJigTwoPerson).FullName);
            Simulator.RegisterObjectResource(GlobalFunctions.CreateProductKey("SocialJigBabyToddler"), typeof(SocialJigTwoPerson).FullName);
            foreach (string petJig in new string[] { "SocialJigTwoPerson_Foal", "SocialJigTwoPerson_Horse2Horse", "SocialJigTwoPerson_Dog2Dog", "SocialJigTwoPerson_PuppyKitten", "SocialJigTwoPerson_SmallPet2SmallPet" })
            {
                Simulator.RegisterObjectResource(GlobalFunctions.CreateProductKey(petJig, ProductVersion.EP5), typeof(SocialJigTwoPerson).FullName);
            }
            // The jigs a sim or an animal turns in place on while routing (Terrain.GetTurnInPlaceJigForAnimal).
            Simulator.RegisterObjectResource(GlobalFunctions.CreateProductKey("GuitarJig"), typeof(SocialJigOnePerson).FullName);
            foreach (string turnJig in new string[] { "horseTurnInPlaceJig", "foalTurnInPlaceJig", "dogTurnInPlaceJig" })
            {
                Simulator.RegisterObjectResource(GlobalFunctions.CreateProductKey(turnJig, ProductVersion.EP5), typeof(SocialJigOnePerson).FullName);
            }
            Simulator.RegisterObjectResource(GlobalFunctions.CreateProductKey("elevatorDecoInterior", ProductVersion.EP3), typeof(Sims3.Gameplay.Objects.Elevator.ElevatorInterior).FullName);
            Simulator.RegisterObjectResource(GlobalFunctions.CreateProductKey("pumpkinCarvingNewspaper", ProductVersion.EP8), typeof(Sims3.Gameplay.Objects.FoodObjects.CarvePumpkinJig).FullName);
            Simulator.RegisterObjectResource(GlobalFunctions.CreateProductKey("pumpkinCarving", ProductVersion.EP8), typeof(Sims3.Gameplay.Objects.FoodObjects.CarvedPumpkin).FullName);
            Simulator.RegisterObjectResource(GlobalFunctions.CreateProductKey("backpackCollege", ProductVersion.EP9), typeof(Sims3.Gameplay.Objects.PlainBackpack).FullName);
            // The piles and jigs the code creates by resource names that are not their classes' names: the trash a sim carries off
            // a cleaned pile or that a knocked over can spills, the garden's soil, fire tiles, the leaf pile and rake, the
            // raccoon's, homework help's and two-sim hacky sack's jigs.
            foreach (string trash in new string[] { "TrashPileOutdoor", "TrashPileIndoor", "TrashBag", "recyclingPile" })
            {
                Simulator.RegisterObjectResource(GlobalFunctions.CreateProductKey(trash), typeof(Sims3.Gameplay.Objects.Miscellaneous.TrashPile).FullName);
            }
            Simulator.RegisterObjectResource(GlobalFunctions.CreateProductKey("GardenSoil"), typeof(Sims3.Gameplay.Objects.Gardening.Soil).FullName);
            Simulator.RegisterObjectResource(GlobalFunctions.CreateProductKey("FireTile"), typeof(Sims3.Gameplay.Objects.Fire).FullName);
            Simulator.RegisterObjectResource(GlobalFunctions.CreateProductKey("EmergencyFireTile", ProductVersion.EP3), typeof(Sims3.Gameplay.Objects.Fire).FullName);
            Simulator.RegisterObjectResource(GlobalFunctions.CreateProductKey("scrapPile", ProductVersion.EP2), typeof(Sims3.Gameplay.Objects.HobbiesSkills.Inventing.Scrap).FullName);
            Simulator.RegisterObjectResource(GlobalFunctions.CreateProductKey("pileLeaves", ProductVersion.EP8), typeof(Sims3.Gameplay.Objects.Environment.LeafPile).FullName);
            Simulator.RegisterObjectResource(GlobalFunctions.CreateProductKey("rakeJig", ProductVersion.EP8), typeof(Jig).FullName);
            Simulator.RegisterObjectResource(GlobalFunctions.CreateProductKey("racoon_trashcan_jig", ProductVersion.EP5), typeof(Jig).FullName);
            Simulator.RegisterObjectResource(GlobalFunctions.CreateProductKey("HelpWithHomeworkJig"), typeof(SocialJigTwoPerson).FullName);
            // The passed-out sim's and horse's jig models hold the one-person jig's routing slot, where they lie down (BuffExhausted.PassOut).
            foreach (ResourceKey sleepingJig in new ResourceKey[] { GlobalFunctions.CreateProductKey("SleepingJig"), GlobalFunctions.CreateProductKey("horsePassOutJig", ProductVersion.EP5) })
            {
                Simulator.RegisterObjectResource(sleepingJig, typeof(Sims3.Gameplay.ActorSystems.BuffExhausted.PassOut.Jig).FullName);
                Slots.SetSlotNames(sleepingJig, null, new Slot[] { SocialJigOnePerson.RoutingSlots.SimA });
            }
            Simulator.RegisterObjectResource(GlobalFunctions.CreateProductKey("kickyBag_dual_jig", ProductVersion.EP9), typeof(SocialJigTwoPerson).FullName);
            // The other jigs the code creates by resource names that are not their classes' names, each as the class it is taken for
            // where it is made (the umbrella's upgrade spot, the spell, jetpack, lifeguard, skating, fight and pet jigs...).
            foreach ((string name, ProductVersion version, Type type) jig in new (string, ProductVersion, Type)[] {
                ("umbrellaUpgrade_jig", ProductVersion.EP8, typeof(Jig)), ("horseTwoStoryAnimJig", ProductVersion.EP5, typeof(Jig)), ("elderCaneIdle_Jig", ProductVersion.EP7, typeof(Jig)),
                ("moonBounce_jig", ProductVersion.EP11, typeof(Jig)), ("improvedProtesting_jig", ProductVersion.EP4, typeof(Jig)), ("sweep_jig", ProductVersion.EP10, typeof(Jig)),
                ("lifeguardRescueWaterRouting_jig", ProductVersion.EP10, typeof(Jig)), ("kraken_jig", ProductVersion.EP10, typeof(JigHasFootprintOnWorldLot)),
                ("simPlaceInWater_jig", ProductVersion.EP9, typeof(JigHasFootprintOnWorldLot)), ("simPlaceInWater_jig", ProductVersion.EP10, typeof(JigHasFootprintOnWorldLot)),
                ("poolLounger_jig", ProductVersion.SP4, typeof(JigHasFootprintOnWorldLot)), ("skatingPondSpinSingle_jig", ProductVersion.EP8, typeof(JigHasFootprintOnWorldLot)),
                ("skatingSpinSingle_jig", ProductVersion.EP8, typeof(JigHasFootprintOnWorldLot)), ("skatingSpinCouple_jig", ProductVersion.EP8, typeof(Sims3.Gameplay.Objects.CouplesSpinJig)),
                ("horse_ageTransitionJig", ProductVersion.EP5, typeof(SocialJigOnePerson)), ("jetpackTakeOff_jig", ProductVersion.EP11, typeof(SocialJigOnePerson)),
                ("jetpackLandFail_jig", ProductVersion.EP11, typeof(SocialJigOnePerson)), ("practiceSpell_jig", ProductVersion.EP5, typeof(SocialJigOnePerson)),
                ("practiceSpell_jig", ProductVersion.EP7, typeof(SocialJigOnePerson)), ("mermDehydrate_jig", ProductVersion.EP10, typeof(SocialJigOnePerson)),
                ("simFreezingJig", ProductVersion.EP5, typeof(SocialJigOnePerson)), ("vehicleUFO_jig", ProductVersion.EP8, typeof(SocialJigTwoPerson)),
                ("jetpackFlyAround_jig", ProductVersion.EP11, typeof(SocialJigTwoPerson)), ("throwPotionAt_jig", ProductVersion.BaseGame, typeof(SocialJigTwoPerson)),
                ("castSpellDuel_jig", ProductVersion.EP7, typeof(SocialJigTwoPerson)), ("castSpell_jig", ProductVersion.EP5, typeof(SocialJigTwoPerson)),
                ("cloudRay_jig", ProductVersion.EP8, typeof(SocialJigTwoPerson)), ("cameraVideoMediumJig", ProductVersion.EP3, typeof(SocialJigTwoPerson)),
                ("kitPerformer_solicit_jig", ProductVersion.EP6, typeof(SocialJigTwoPerson)), ("lifeguardRescueWater_jig", ProductVersion.EP10, typeof(SocialJigTwoPerson)),
                ("SocialJigTwoPerson_3Unit", ProductVersion.BaseGame, typeof(SocialJigTwoPerson)), ("SocialJigTwoPerson_1Unit", ProductVersion.BaseGame, typeof(SocialJigTwoPerson)),
                ("SocialJigTwoPerson_0_35Unit", ProductVersion.BaseGame, typeof(SocialJigTwoPerson)), ("SocialJigTwoPersonElboWest", ProductVersion.EP3, typeof(SocialJigTwoPerson)),
                ("TeachToWalkJig", ProductVersion.BaseGame, typeof(SocialJigTwoPerson)), ("playingInOcean_jig", ProductVersion.EP10, typeof(SocialJigTwoPerson)),
                ("daycareProblems_1pt25_r2_c0_jig", ProductVersion.EP4, typeof(SocialJigTwoPerson)), ("horseMountDismountJig", ProductVersion.EP5, typeof(SocialJigTwoPersonMountHorse)),
                ("vehicleUFO_invasion_jig", ProductVersion.EP8, typeof(Sims3.Gameplay.Objects.Vehicles.CarUFO.InvasionJig)), ("tellTale_jig", ProductVersion.EP4, typeof(Sims3.Gameplay.ActiveCareer.ActiveCareers.TellTaleJig)),
                ("barBrawlJig", ProductVersion.EP3, typeof(Sims3.Gameplay.Situations.BarBrawlSituation.BarBrawlJig)), ("playFetchJig", ProductVersion.EP5, typeof(Sims3.Gameplay.PetObjects.PlayFetchJig)),
                ("catHuntJig", ProductVersion.EP5, typeof(Sims3.Gameplay.ObjectComponents.CatHuntingJig)), ("genericCatSurfaceJig", ProductVersion.EP5, typeof(Sims3.Gameplay.ActorSystems.CatSurfaceJig)),
                ("playFetchWerewolf_jig", ProductVersion.EP7, typeof(Sims3.Gameplay.ActorSystems.WerewolfPlayFetchJig)), ("ballFightLarge_jig", ProductVersion.EP8, typeof(Sims3.Gameplay.Objects.SnowWaterFight)),
                ("ballFightSmall_jig", ProductVersion.EP8, typeof(Sims3.Gameplay.Objects.SnowWaterFight)), ("dewFightLarge_jig", ProductVersion.EP19, typeof(Sims3.Gameplay.Objects.SnowWaterFight)),
                ("dewFightSmall_jig", ProductVersion.EP19, typeof(Sims3.Gameplay.Objects.SnowWaterFight)), ("dewFightSmall_jig", ProductVersion.EP11, typeof(Sims3.Gameplay.Objects.SnowWaterFight)) })
            {
                Simulator.RegisterObjectResource(GlobalFunctions.CreateProductKey(jig.name, jig.version), jig.type.FullName);
            }
            // The spot a singer sings a singagram on to its listener (SingerCareer.SingAGram).
            Simulator.RegisterObjectResource(GlobalFunctions.CreateProductKey("singAGramFxPack_perform_jig", ProductVersion.EP7), typeof(SocialJigTwoPerson).FullName);
            // The spots a performance artist, a magician and a singer perform for tips on (PerformanceCareer.PerformerPerformForTips).
            foreach (string tipsJig in new string[] { "KitPerformerForTipsJig", "LevitateMagicianSoloForTipsJig", "singer_playForTips_jig" })
            {
                Simulator.RegisterObjectResource(GlobalFunctions.CreateProductKey(tipsJig, ProductVersion.EP6), typeof(SocialJigOnePerson).FullName);
            }
            // The spots a hired magician, singer, DJ and performance artist put on their show on (PerformerSituation.StartShow).
            foreach (string showJig in new string[] { "LevitateMagicianSoloJig", "kitFrontStage_Sing_Jig", "MeditateSoloJig", "KitPerformerJig" })
            {
                Simulator.RegisterObjectResource(GlobalFunctions.CreateProductKey(showJig, ProductVersion.EP6), typeof(SocialJigOnePerson).FullName);
            }
            // The boom box a singer sets out beside the tip jar (PerformerPerformForTips.CreateAndPlaceBoomBox): a prop that, like
            // the jar, is told whose performance it is (IPerformanceTips).
            Simulator.RegisterObjectResource(GlobalFunctions.CreateProductKey("StereoSpeakerAmp", ProductVersion.EP6), typeof(Sims3.Gameplay.Objects.Misc.PerformanceTipJar).FullName);
            // The spot a beachgoer lies injured on and the lifeguard kneels by for CPR (Lifeguard.FakeInjury), and its routing jig.
            Simulator.RegisterObjectResource(GlobalFunctions.CreateProductKey("lifeguardFakeInjury_jig", ProductVersion.EP10), typeof(SocialJigTwoPerson).FullName);
            Simulator.RegisterObjectResource(GlobalFunctions.CreateProductKey("lifeguardFakeInjuryRouting_jig", ProductVersion.EP10), typeof(Jig).FullName);
            // The spot on the floor a cat or dog lies down and sleeps on (PetSurfacePosture.LayDownHere).
            foreach (string floorJig in new string[] { "dogGenericIdleJig", "smallPetGenericIdleJig" })
            {
                Simulator.RegisterObjectResource(GlobalFunctions.CreateProductKey(floorJig, ProductVersion.EP5), typeof(Sims3.Gameplay.ActorSystems.PetSurfacePosture.PetSurfaceFloorJig).FullName);
                Slots.SetSlotNames(GlobalFunctions.CreateProductKey(floorJig, ProductVersion.EP5), null, new Slot[] { SocialJigOnePerson.RoutingSlots.SimA });
            }
            // The stand-in a sim taken out of the world leaves where it stood (an NPC aging up, AgeUpNpcSituation).
            Simulator.RegisterObjectResource(GlobalFunctions.CreateProductKey("SimPlaceholder"), typeof(Sim.Placeholder).FullName);
            // ...and a child a caregiver leaves out of the world (CaregiverRoutingMonitor.ChildPlaceholder).
            Simulator.RegisterObjectResource(GlobalFunctions.CreateProductKey("CaregiverRoutingMonitorChildPlaceholder"), typeof(Sims3.Gameplay.ActorSystems.Children.CaregiverRoutingMonitor.ChildPlaceholder).FullName);
            // The enrollment dialog's layout: its two tables, buttons, degree list, course load slider, credit bars and texts.
            Dictionary<uint, Type> enrollment = new Dictionary<uint, Type> { { 0x5EF6BD0u, typeof(TableContainer) }, { 0x5EF6BD3u, typeof(TableContainer) }, { 0x5EF6BD1u, typeof(Button) }, { 0x5EF6BD2u, typeof(Button) }, { 0x5EF6BD4u, typeof(Button) }, { 0x5EF6BD5u, typeof(Button) }, { 0xE7BD7A0u, typeof(Button) }, { 0xE7BD7A1u, typeof(Button) }, { 0xE55EB40u, typeof(ComboBox) }, { 0xE5C5F00u, typeof(Slider) }, { 0xE5F0040u, typeof(Sims3.UI.View.FillBarController) }, { 0xEB213B0u, typeof(Sims3.UI.View.FillBarController) }, { 0x5EF6BD9u, typeof(Window) }, { 0xEBDB8D0u, typeof(Window) }, { 0xE55BCB0u, typeof(Text) }, { 0xEBCC010u, typeof(Text) }, { 0xE61AF40u, typeof(Text) }, { 0xE7BDC60u, typeof(Text) }, { 0xEBCC7B0u, typeof(Text) }, { 0xEC20670u, typeof(Text) } };
            UIManager.RegisterLayoutWindow(ResourceKey.CreateUILayoutKey("Enrollment"), 1u, delegate(uint handle)
            {
                Window window = new Window();
                foreach (KeyValuePair<uint, Type> control in enrollment)
                {
                    WindowBase child = (WindowBase)Activator.CreateInstance(control.Value);
                    child.ID = control.Key;
                    window.AddChild(child);
                }
                return window;
            });
        }

        // The src folder of this checkout, found upwards from the program.
        public static string FindSource()
        {
            for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                if (File.Exists(Path.Combine(dir.FullName, "src", "Utilities", "Initializers.xml")))
                {
                    return Path.Combine(dir.FullName, "src");
                }
            }
            throw new DirectoryNotFoundException("src/ not found above " + AppContext.BaseDirectory);
        }

        // What the engine loads from the world file: the world lot and one residential lot, as script objects; a vacation world
        // also holds the base camp lot that travellers stay on.
        private static void LoadWorldFileContents()
        {
            WorldLot worldLot = new WorldLot();
            Simulator.AddObject(worldLot);
            LotManager.AddObjectResourceCallback(worldLot);
            HomeLot = AddLot(new Vector3(10f, 0f, 10f), LotType.Residential, "Home");
            AddPond(HomeLot, 25f, 0f);
            AddPlantModels();
            NeighbourLot = AddLot(new Vector3(50f, 0f, 10f), LotType.Residential, "Neighbours");
            // The world file prices the neighbours' house (what edit town charges a household moving in).
            World.SetLotWorth(NeighbourLot.LotId, 10000, 10000);
            NeighbourLot.UpdateCachedCost();
            ForSaleLot = AddLot(new Vector3(90f, 0f, 10f), LotType.Residential, "For sale");
            TownLot = AddLot(new Vector3(10f, 0f, 50f), LotType.Community, "Town square");
            FireStationLot = AddLot(new Vector3(90f, 0f, 50f), LotType.Community, "Fire station", CommercialLotSubType.kFireStation);
            AddLot(new Vector3(10f, 0f, 90f), LotType.Community, "Salon", CommercialLotSubType.kEP2_Salon);
            AddLot(new Vector3(50f, 0f, 90f), LotType.Community, "Beach", CommercialLotSubType.kLifeguard_Beach);
            if (GameUtils.GetCurrentWorldType() == WorldType.Vacation)
            {
                AddLot(new Vector3(50f, 0f, 50f), LotType.Commercial, "Base camp", CommercialLotSubType.kEP12_BaseCampTemplate);
            }
            // The future world: its own base camp, holding the time portal its travellers arrive by and leave from.
            if (GameUtils.GetCurrentWorldType() == WorldType.Future)
            {
                Lot baseCamp = AddLot(new Vector3(50f, 0f, 50f), LotType.Commercial, "Base camp", CommercialLotSubType.kEP12_BaseCampEvent);
                GlobalFunctions.CreateObject("TimePortal", new Vector3(baseCamp.Position.x + 4f, 0f, baseCamp.Position.z + 4f), 0, Vector3.UnitZ);
            }
            // The university world: a dorm the students move into, and the university's buildings (IUniversityRabbitHole, left out
            // of the home town's) on the town square.
            if (GameUtils.GetCurrentWorldType() == WorldType.University)
            {
                AddLot(new Vector3(50f, 0f, 50f), LotType.Residential, "Dorm", CommercialLotSubType.kDormitory);
                foreach (Type type in typeof(Sims3.Gameplay.Gameflow).Assembly.GetTypes())
                {
                    if (typeof(Sims3.Gameplay.Interfaces.IUniversityRabbitHole).IsAssignableFrom(type) && !type.IsAbstract)
                    {
                        ResourceKey model = GlobalFunctions.CreateProductKey(type.Name);
                        Slots.SetSlotNames(model, null, new Slot[] { Slots.Hash(Sims3.Gameplay.Abstracts.RabbitHole.NameEnterStartSlot(0)), Slots.Hash(Sims3.Gameplay.Abstracts.RabbitHole.NameExitStartSlot(0)) });
                        GlobalFunctions.CreateObject(model, new Vector3(TownLot.Position.x + 4f, 0f, TownLot.Position.z + 10f), 0, Vector3.UnitZ);
                    }
                }
            }
            ShowHud();
        }

        // The lots of a world left ended with it: the engine takes them back as it leaves, before it loads the next world
        // (its world file or a save).
        private static void DropLots()
        {
            foreach (Lot lot in new List<Lot>(LotManager.AllLots))
            {
                if (lot.HasBeenDestroyed)
                {
                    LotManager.RemoveLot(lot);
                }
            }
        }

        private static Lot AddLot(Vector3 corner, LotType type, string name, CommercialLotSubType subType = CommercialLotSubType.kCommInvalid)
        {
            ulong lotId = World.AddLot(0uL, corner, 30f, 20f, type, name);
            World.SetCommercialLotSubType(lotId, subType);
            World.AddRoom(lotId, 1, 0, new Rect(2f, 2f, 18f, 14f), false);
            Lot lot = new Lot(lotId);
            Simulator.AddObject(lot);
            LotManager.AddObjectResourceCallback(lot);
            lot.PostWorldLoad();
            // A residential lot holds its mailbox by its front (the dorm's is where the students gather to leave at the term's end).
            if (type == LotType.Residential)
            {
                GlobalFunctions.CreateObject("Mailbox", new Vector3(corner.x + 1f, 0f, corner.z + 1f), 0, Vector3.UnitZ);
            }
            return lot;
        }

        // The engine's HUD: the windows live mode shows and hides (with the groups InWorldState.UpdateUI shows and hides,
        // 57857281..57857297), the map tags model the HUD creates and the bin model its bin panel reads; once the game is in the world and changes to its
        // first sub-state, the HUD is loaded and the in-world state loads its UI.
        private static void ShowHud()
        {
            List<uint> ids = new List<uint> { 0x0372D50Du, 0x0372D510u };
            for (uint id = 57857281u; id <= 57857297u; id++)
            {
                ids.Add(id);
            }
            foreach (uint id in ids)
            {
                Window window = new Window();
                window.ID = id;
                UIManager.GetUITopWindow().AddChild(window);
            }
            Responder.Instance.CreateMapTagsModel();
            Responder.Instance.CreateDreamsAndPromisesModel();
            ShowWishesPanel();
            // The HUD's household bin panel reads the bin model (which registers its console command).
            IBinModel bin = Responder.Instance.BinModel;
            GameStateChangingDelegate loadUI = null;
            loadUI = delegate(Responder.GameSubState previous, Responder.GameSubState next)
            {
                InWorldState inWorld = StateMachineManager.FindMachineById((int)GameState.Startup).CurState as InWorldState;
                if (inWorld != null)
                {
                    Responder.Instance.GameStateChanging -= loadUI;
                    inWorld.LoadUI();
                }
            };
            Responder.Instance.GameStateChanging += loadUI;
        }

        // Two adults and a child made by the project's sim creation, moved in, made active, instantiated; the neighbours
        // the same way; the town's workplaces on the community lot.
        private static void MakeFamily()
        {
            // From the square's west corner (its centre less 14 m), 2 m apart, so all fifteen stand on the square (x 11..39).
            float x = TownLot.Position.x - 14f;
            foreach (Type type in typeof(Sims3.Gameplay.Gameflow).Assembly.GetTypes())
            {
                if (typeof(Sims3.Gameplay.Abstracts.RabbitHole).IsAssignableFrom(type) && !type.IsAbstract && !typeof(Sims3.Gameplay.Interfaces.IUniversityRabbitHole).IsAssignableFrom(type))
                {
                    // The workplace's model has one door: the slots a sim enters and leaves by.
                    ResourceKey model = GlobalFunctions.CreateProductKey(type.Name);
                    Slots.SetSlotNames(model, null, new Slot[] { Slots.Hash(Sims3.Gameplay.Abstracts.RabbitHole.NameEnterStartSlot(0)), Slots.Hash(Sims3.Gameplay.Abstracts.RabbitHole.NameExitStartSlot(0)) });
                    GlobalFunctions.CreateObject(model, new Vector3(x, 0f, TownLot.Position.z + 10f), 0, Vector3.UnitZ);
                    x += 2f;
                }
            }
            Simulator.RunTicks(2);
            Family = MakeHousehold(HomeLot, true, "Hale", "Adam", "Beth", "Cleo", "Friendly NaturalCook Virtuoso GoodSenseOfHumor Athletic",
                "Charismatic FamilyOriented BookWorm Handy Excitable", "Genius Artistic Friendly");
            Neighbours = MakeHousehold(NeighbourLot, false, "Moss", "Dan", "Eve", "Finn", "Friendly Athletic Handy GoodSenseOfHumor Charismatic",
                "Friendly NaturalCook BookWorm FamilyOriented Excitable", "Friendly Genius Artistic");
            // The world file's character data gives each of its sims a gender preference, as the character import reads it
            // ("GenderPreference": m, f or n): the neighbours' adults prefer the other gender, their child none.
            foreach (SimDescription desc in Neighbours.AllSimDescriptions)
            {
                if (desc.YoungAdultOrAbove && desc.IsMale)
                {
                    desc.InternalIncreaseGenderPreferenceFemale();
                }
                else if (desc.YoungAdultOrAbove)
                {
                    desc.InternalIncreaseGenderPreferenceMale();
                }
            }
            // As the play flow moves a household from the bin onto a built lot, the neighbours' welcome wagon is on its way.
            if (Sims3.Gameplay.Tutorial.IntroTutorial.Completed && !(World.LotIsEmpty(HomeLot.LotId) && HomeLot.IsLotEmptyFromObjects()))
            {
                Sims3.Gameplay.Situations.WelcomeWagonSituation.Create(HomeLot);
            }
            // A world file's households exist before the post-world start-ups run; these come after them, so the real
            // estate start-up's fix-up runs again for their property in their home world (not the whole start-up: its notice
            // of the new real estate system would come twice).
            typeof(Sims3.Gameplay.RealEstate.RealEstateManager).GetMethod("FixupRealEstate", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            // The sims Create-a-Sim starts from, as the engine's package holds them.
            AddPresetSims();
        }

        private static Household MakeHousehold(Lot lot, bool active, string family, string man, string woman, string child, params string[] traits)
        {
            SimUtils.HouseholdCreationSpec spec = new SimUtils.HouseholdCreationSpec();
            spec.Sims.Add(NewSpec(CASAgeGenderFlags.Adult, CASAgeGenderFlags.Male, man, family));
            spec.Sims.Add(NewSpec(CASAgeGenderFlags.Adult, CASAgeGenderFlags.Female, woman, family));
            spec.Sims.Add(NewSpec(CASAgeGenderFlags.Child, CASAgeGenderFlags.Female, child, family));
            spec.HomeLotId = lot.LotId;
            Household household = spec.Instantiate(GameUtils.GetCurrentWorld());
            household.SetFamilyFunds(Household.kInitialFamilyFunds);
            if (active)
            {
                household.PrepareToBecomeActiveHousehold();
            }
            lot.MoveIn(household);
            int inWorld = 0;
            int index = 0;
            foreach (SimDescription desc in household.AllSimDescriptions)
            {
                // The traits are chosen in Create-a-Sim (the neighbours': their world file's character data), not rolled,
                // so that a run from the same seed plays the same sims.
                foreach (Sims3.Gameplay.ActorSystems.Trait trait in new List<Sims3.Gameplay.ActorSystems.Trait>(desc.TraitManager.List))
                {
                    desc.TraitManager.RemoveElement(trait.Guid);
                }
                foreach (string name in traits[index++].Split(' '))
                {
                    desc.TraitManager.AddElement((Sims3.Gameplay.ActorSystems.TraitNames)Enum.Parse(typeof(Sims3.Gameplay.ActorSystems.TraitNames), name, true));
                }
                if (desc.Instantiate(lot) != null)
                {
                    inWorld++;
                }
            }
            // The play flow selects the active household's first sim as soon as it is in the world.
            if (active)
            {
                PlumbBob.ForceSelectActor(household.AllActors[0]);
                // The camera shows the active household's home: the engine makes it the active lot.
                LotManager.SetActiveLot(lot, false);
            }
            Simulator.RunTicks(2);
            Say("household " + household.Name + ": " + household.AllSimDescriptions.Count + " sims, " + inWorld + " in the world on " + lot.Name + ", active: " + (Household.ActiveHousehold == household));
            return household;
        }

        // The names are the player's part in the game (typed in CAS), as the traits are (MakeHousehold); the rest is rolled
        // by the creation code.
        private static SimUtils.SimCreationSpec NewSpec(CASAgeGenderFlags age, CASAgeGenderFlags gender, string name, string family)
        {
            SimUtils.SimCreationSpec s = new SimUtils.SimCreationSpec();
            s.GivenName = name;
            s.FamilyName = family;
            s.Age = age;
            s.Gender = gender;
            return s;
        }

        // The player's part, one action a line (README, "Start"); each line prints what it did.
        public static void Play(IEnumerable<string> lines)
        {
            foreach (string raw in lines)
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                Say("> " + line);
                string[] words = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                string rest = line.Substring(words[0].Length).Trim();
                try
                {
                    Act(words, rest);
                }
                catch (NoSuchSim e)
                {
                    Say("  " + e.Message);
                }
                catch (Exception e)
                {
                    Say("  failed: " + e);
                }
                SayNotices();
            }
        }

        private static void Act(string[] words, string rest)
        {
            switch (words[0].ToLowerInvariant())
            {
                case "seed":
                    RandomGen.Seed(int.Parse(words[1], CultureInfo.InvariantCulture));
                    break;
                case "run":
                    RunHours(float.Parse(words[1], CultureInfo.InvariantCulture));
                    break;
                case "buy":
                    // buy CLASS SIM: placed at that sim's feet.
                    float ignored;
                    bool atSim = words.Length == 3 && !float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out ignored);
                    Buy(words[1], atSim ? FindSim(words[2]).Position : words.Length > 3 ? new Vector3(Number(words[2]), 0f, Number(words[3])) : HomeLot.Position,
                        !atSim && words.Length % 2 == 1 ? (int)Number(words[words.Length - 1]) : 0);
                    break;
                case "pick":
                    Pick(FindSim(words[1]), words[2], words.Length > 3 ? words[3] : null);
                    break;
                case "ground": Pick(FindSim(words[1]), words[2], words[3], true); break;
                case "handtool": HandTool(words); break;
                case "cancel":
                    Cancel(FindSim(words[1]), words.Length > 2 ? words[2] : null);
                    break;
                case "tone":
                    SetTone(FindSim(words[1]), words[2]);
                    break;
                case "traits":
                    SetTraits(FindSim(words[1]), words);
                    break;
                case "promise":
                    Promise(rest);
                    break;
                case "notice":
                    // The button of the open notification whose text contains TEXT (a job offer's "Perform Job").
                    StyledNotification button = null;
                    foreach (StyledNotification shown in StyledNotification.Shown)
                    {
                        if (!shown.IsClosed && shown.Content.mButtonPressed != null && shown.Content.mText != null && shown.Content.mText.Contains(rest))
                        {
                            button = shown;
                        }
                    }
                    if (button == null)
                    {
                        Say("  no open notice with a button: " + rest);
                        break;
                    }
                    button.Content.mButtonPressed();
                    Simulator.RunTicks(2);
                    Say("  pressed: " + button.Content.mButtonText + " on " + button.Content.mText);
                    break;
                case "answer":
                    ModalDialog.Answers.Enqueue(rest);
                    Say("  the next dialog is answered: " + rest);
                    break;
                case "type":
                    Say("  returned " + CommandSystem.ExecuteCommand(rest));
                    break;
                case "speed":
                    Sims3.SimIFace.Gameflow.GameSpeed speed;
                    if (!Enum.TryParse(words[1], true, out speed) || !Enum.IsDefined(typeof(Sims3.SimIFace.Gameflow.GameSpeed), speed))
                    {
                        Say("  no speed " + words[1]);
                        break;
                    }
                    Responder.Instance.HudModel.CurrentGameSpeed = speed;
                    Simulator.RunTicks(2);
                    Say("  speed: " + Responder.Instance.HudModel.CurrentGameSpeed);
                    break;
                case "seasons":
                    // The options menu's season lengths, in days, for every season: its slider runs from the shortest to the longest.
                    int days;
                    if (!int.TryParse(words[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out days) || days < Options.MinSeasonDays || days > Options.MaxSeasonDays)
                    {
                        Say("  seasons refused: " + words[1] + " days, not " + Options.MinSeasonDays + " to " + Options.MaxSeasonDays);
                        break;
                    }
                    foreach (Sims3.SimIFace.Enums.Season season in new Sims3.SimIFace.Enums.Season[] { Sims3.SimIFace.Enums.Season.Summer, Sims3.SimIFace.Enums.Season.Fall, Sims3.SimIFace.Enums.Season.Winter, Sims3.SimIFace.Enums.Season.Spring })
                    {
                        Options.SetSeasonLength(season, (uint)days);
                    }
                    Say("  seasons: " + Sims3.Gameplay.Seasons.SeasonsManager.CurrentSeason + ", " + Sims3.Gameplay.Seasons.SeasonsManager.ExpectedDaysUntilEndOfSeason.ToString("0.0", CultureInfo.InvariantCulture) + " days left");
                    break;
                case "mode":
                    Mode(words[1].ToLowerInvariant());
                    break;
                case "sell": Sell(words[1]); break;
                case "shop": Shop(words); break;
                case "finder": Finder(FindSim(words[1]), words); break;
                case "evict": Evict(words[1]); break;
                case "place": Place(words[1], words[2]); break;
                case "reward": Reward(FindSim(words[1]), words[2]); break;
                case "tutorial": Tutorial(words[1], words.Length > 2 ? words[2] : null); break;
                case "casadd": CasAdd(words[1], words[2]); break;
                case "casname": CasName(words[1], words[2]); break;
                case "castraits": CasTraits(words); break;
                case "casdone": CasDone(); break;
                case "cashaircolor": CasHairColor(); break;
                case "map":
                    // The map view shows the tags the gameplay's map tags model gives it that are active (an opportunity tag with no
                    // opportunity, a work tag with no workplace, a building that the work tag already marks are not drawn).
                    foreach (IMapTag tag in Sims3.Gameplay.MapTags.MapTagsModel.Singleton.GetCurrentMapTags())
                    {
                        if (tag is Sims3.Gameplay.MapTags.MapTag && !((Sims3.Gameplay.MapTags.MapTag)tag).IsActive)
                        {
                            continue;
                        }
                        Lot lot = LotManager.GetLot(tag.LotId);
                        GameObject obj = GameObject.GetObject(tag.ObjectGuid);
                        Say("  tag " + tag.TagType + (lot != null ? " on " + lot.Name : "") + (obj != null ? " for " + (obj is Sim ? ((Sim)obj).SimDescription.FullName : obj.GetType().Name) : ""));
                    }
                    break;
                case "save":
                    // The player opens the options menu (its model reports the opening) and presses its save button.
                    Options.OptionsOpened();
                    Options.SaveName = rest;
                    Say("  saved: " + Options.SaveGame(true, true, false));
                    break;
                case "gohome": GoHome(words); break;
                case "visa": ShowVisas(words[1]); break;
                case "degrees": ShowDegrees(words[1]); break;
                case "load":
                    // The engine's UI loads a save from the main menu: from the world, the player quits to it without saving first.
                    if (GameStates.IsInWorld())
                    {
                        GameStates.TransitionToLeaveInWorld();
                        Step("main menu", delegate { return !GameStates.IsInWorld() && !GameStates.IsWorldShuttingDown; });
                    }
                    // The main menu's list of saves fills in the picked save's details from its metadata and hands them on with it.
                    SaveGameMetadata saveGame = new SaveGameMetadata();
                    saveGame.mSaveFile = rest.EndsWith(".sims3", StringComparison.OrdinalIgnoreCase) ? rest : rest + ".sims3";
                    Responder.Instance.MainMenuModel.GetSaveFileDetails(ref saveGame);
                    bool loading = Responder.Instance.MainMenuModel.LoadAndTransitionToSaveGame(saveGame.mSaveFile, saveGame);
                    Say("  loading: " + loading);
                    if (!loading)
                    {
                        Say("  no save named " + rest + ": still at the main menu");
                        break;
                    }
                    Step("live mode", delegate { return GameStates.IsLiveState; });
                    Family = Household.ActiveHousehold;
                    Listen();
                    Say("  state: live mode, household " + (Family != null ? Family.Name + ", funds " + Family.FamilyFunds + ", on " + Family.LotHome.Name : "none"));
                    break;
                default:
                    Say("  unknown action");
                    break;
            }
        }

        private static Sims3.Gameplay.UI.OptionsModel Options
        {
            get { return (Sims3.Gameplay.UI.OptionsModel)Responder.Instance.OptionsModel; }
        }

        private static float Number(string text)
        {
            return float.Parse(text, CultureInfo.InvariantCulture);
        }

        // Buy mode: the catalogue's object of that class placed at the spot; the engine makes it from its resource.
        // With a price, the catalogue lists the class at that price and buy mode takes it from the household's funds, if it
        // has that much.
        private static void Buy(string className, Vector3 position, int price)
        {
            Type type = FindClass(className);
            if (type == null)
            {
                Say("  no such class");
                return;
            }
            // Buy mode refuses what the household can't afford (or what a renovation's budget can't, when the gameplay answers for the funds).
            int funds = World.FamilyFundsQueryAvailableCallback != null ? World.FamilyFundsQueryAvailableCallback(null, EventArgs.Empty) : Family.FamilyFunds;
            if (price > funds)
            {
                Say("  refused: costs " + price + ", funds " + funds);
                return;
            }
            if (price > 0)
            {
                Sims3.SimIFace.BuildBuy.BuildBuyProduct product = new Sims3.SimIFace.BuildBuy.BuildBuyProduct();
                product.ProductResourceKey = GlobalFunctions.CreateProductKey(type.Name);
                product.Price = price;
                Sims3.SimIFace.BuildBuy.BuildBuyProduct.Register(product);
                if (World.FamilyFundsMakeChangeCallback == null || !World.FamilyFundsMakeChangeCallback(null, new World.FamilyFundsMakeChangeEventArgs(-price)))
                {
                    Family.ModifyFamilyFunds(-price);
                }
            }
            GameObject obj = GlobalFunctions.CreateObject(GlobalFunctions.CreateProductKey(type.Name), position, 0, Vector3.UnitZ) as GameObject;
            // In buy mode the hand tool tells the gameplay of the object it takes from the catalogue (to the object as picked up from
            // the buy list, to the world as its initial placement) and of its placing, turned to its facing.
            if (obj != null && GameStates.IsBuyState)
            {
                obj.OnHandToolPickupBase(ePickupTypeHandTool.kPickupToShowBuyList);
                World.RaiseHandToolPickup(obj.ObjectId, ePickupTypeHandTool.InitialPlacement);
                World.RaiseHandToolEdit(obj.ObjectId, World.eEditTypeHandTool.Rotate);
            }
            if (obj is Sims3.Gameplay.Pools.Pool)
            {
                DigPool(obj);
            }
            Simulator.RunTicks(2);
            Say(obj == null ? "  not placed" : "  placed " + obj.GetType().Name + " on " + (obj.LotCurrent != null ? obj.LotCurrent.Name : "no lot") + ", funds " + Family.FamilyFunds);
        }

        private static Type FindClass(string name)
        {
            foreach (Type type in typeof(Sims3.Gameplay.Gameflow).Assembly.GetTypes())
            {
                if ((type.FullName == name || type.Name == name) && typeof(GameObject).IsAssignableFrom(type) && !type.IsAbstract)
                {
                    return type;
                }
            }
            return null;
        }

        // The HUD's tone menu of the sim's current interaction: the tone whose class name contains NAME.
        private static void SetTone(Sim sim, string name)
        {
            InteractionInstance current = sim.CurrentInteraction;
            List<Sims3.UI.Hud.InteractionToneDisplay> tones = current != null ? current.AvailableTonesForDisplay() : null;
            foreach (Sims3.UI.Hud.InteractionToneDisplay tone in tones ?? new List<Sims3.UI.Hud.InteractionToneDisplay>())
            {
                if (tone.Tone.GetType().Name.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    if (tone.Valid)
                    {
                        current.CurrentITone = tone.Tone;
                    }
                    Say(tone.Valid ? "  tone: " + tone.Tone.GetType().Name : "  tone refused: " + (tone.Reason != null ? tone.Reason(current) : ""));
                    return;
                }
            }
            Say("  no tone " + name);
        }

        // The player's trait choice in Create-a-Sim: the sim's visible traits become the ones named, as
        // CASLogic.ExecuteSetTraits sets them.
        private static void SetTraits(Sim sim, string[] words)
        {
            List<Sims3.Gameplay.ActorSystems.TraitNames> traits = new List<Sims3.Gameplay.ActorSystems.TraitNames>();
            CASAGSAvailabilityFlags ageSpecies = CASUtils.CASAGSAvailabilityFlagsFromCASAgeGenderFlags(sim.SimDescription.Age | sim.SimDescription.Species);
            for (int i = 2; i < words.Length; i++)
            {
                // A name that the trait screen doesn't offer (no visible trait for the sim's age and species) is refused; the
                // others are still given.
                Sims3.Gameplay.ActorSystems.TraitNames trait;
                Sims3.Gameplay.ActorSystems.Trait entry = Enum.TryParse(words[i], true, out trait) ? Sims3.Gameplay.ActorSystems.TraitManager.GetTraitFromDictionary(trait) : null;
                if (entry != null && entry.IsVisible && entry.TraitValidForAgeSpecies(ageSpecies))
                {
                    traits.Add(trait);
                }
                else
                {
                    Say("  trait refused: " + words[i] + " (not on the trait screen)");
                }
            }
            foreach (Sims3.Gameplay.ActorSystems.Trait trait in new List<Sims3.Gameplay.ActorSystems.Trait>(sim.TraitManager.List))
            {
                if (trait.IsVisible && !traits.Contains(trait.Guid))
                {
                    sim.TraitManager.RemoveElement(trait.Guid);
                }
            }
            foreach (Sims3.Gameplay.ActorSystems.TraitNames trait in traits)
            {
                // A trait that conflicts with one the sim holds is refused, as Create-a-Sim refuses it.
                Sims3.Gameplay.ActorSystems.Trait conflict;
                Say(sim.TraitManager.HasElement(trait) || sim.TraitManager.AddElement(trait) ? "  trait: " + trait : "  trait refused: " + trait
                    + (sim.TraitManager.IsConflictingTrait(trait, out conflict) ? " (conflicts with " + conflict.Guid + ")" : ""));
            }
        }

        private static Sim FindSim(string firstName)
        {
            foreach (Sim sim in Sims3.Gameplay.Queries.GetObjects<Sim>())
            {
                if (sim.SimDescription != null && sim.InWorld && string.Equals(sim.SimDescription.FirstName, firstName, StringComparison.OrdinalIgnoreCase))
                {
                    return sim;
                }
            }
            throw new NoSuchSim("no sim named " + firstName + " in the world");
        }

        // The player names a sim who is not in the world (dead, taken away, abroad, hidden by the intro tutorial): the action is refused.
        private sealed class NoSuchSim : Exception
        {
            public NoSuchSim(string message) : base(message)
            {
            }
        }

        // The target: a sim by first name, the lot, a lot by name, what the sim carries, or the nearest object of that class in
        // the world; else the sim itself.
        private static GameObject FindTarget(Sim actor, string target)
        {
            if (target == null)
            {
                return actor;
            }
            if (target.Equals("lot", StringComparison.OrdinalIgnoreCase))
            {
                return actor.LotCurrent ?? HomeLot;
            }
            // A lot by its name, spaces left out (ForSale, TownSquare), as the player clicks it in the world or on the map.
            foreach (Lot lot in LotManager.AllLots)
            {
                if (string.Equals(World.GetLotName(lot.LotId).Replace(" ", ""), target, StringComparison.OrdinalIgnoreCase))
                {
                    return lot;
                }
            }
            // What the sim carries comes first, as the player clicks it in the sim's inventory.
            foreach (GameObject item in actor.Inventory.FindAll<GameObject>(false))
            {
                if (item.GetType().Name == target || item.GetType().FullName == target)
                {
                    return item;
                }
            }
            GameObject nearest = null;
            foreach (GameObject obj in Sims3.Gameplay.Queries.GetObjects<GameObject>())
            {
                Sim sim = obj as Sim;
                bool match = sim != null && sim.SimDescription != null ? string.Equals(sim.SimDescription.FirstName, target, StringComparison.OrdinalIgnoreCase)
                    : obj.GetType().Name == target || obj.GetType().FullName == target;
                // The player clicks only what is in the world (not what another sim still carries out of it, nor a container's contents).
                if (match && obj.InWorld && (nearest == null || (obj.Position - actor.Position).LengthSqr() < (nearest.Position - actor.Position).LengthSqr()))
                {
                    nearest = obj;
                }
            }
            return nearest;
        }

        // The pie menu: the player selects the sim, clicks the target, and picks the item that ITEM names (Names).
        private static void Pick(Sim actor, string item, string targetName, bool onGround = false)
        {
            GameObject target = FindTarget(actor, targetName);
            if (target == null)
            {
                Say("  no target " + targetName);
                return;
            }
            // Only a sim of the active household can be selected.
            if (!PlumbBob.SelectActor(actor))
            {
                Say("  not selectable: " + actor.SimDescription.FirstName + " is not of the active household");
                return;
            }
            Sims3.UI.Hud.PieMenu.Hide();
            GameObjectHit hit = new GameObjectHit(target is Lot || onGround ? GameObjectHitType.Terrain : GameObjectHitType.Object);
            hit.mId = target.ObjectId.Value;
            hit.mPoint = target.Position;
            // A click on the ground where the object stands goes to the terrain, with the object's id (PickObjectTask).
            target = onGround ? Terrain.Singleton : target;
            if (target.ItemComp != null && target.ItemComp.InventoryParent != null)
            {
                target.OnPickFromInventory(new UIMouseEventArgs(), false);
            }
            else
            {
                target.OnPick(new UIMouseEventArgs(), hit);
            }
            MenuTree tree = Sims3.UI.Hud.PieMenu.ShownTree;
            if (tree != null)
            {
                foreach (MenuItem menuItem in tree)
                {
                    InteractionObjectPair iop = menuItem.mTag as InteractionObjectPair;
                    if (iop != null && Names(iop, menuItem.mName, item))
                    {
                        if (menuItem.mStyle == MenuItem.Style.Greyed)
                        {
                            Say("  refused: " + menuItem.mName + " (" + menuItem.mToolTip + ")");
                            return;
                        }
                        // The pie menu's own picker (a book, a sim...) takes the player's next answer: a row's number or name;
                        // with no answer, the player picks nothing.
                        if (menuItem.mListObjs != null && menuItem.mNumSelectableRows != 0)
                        {
                            menuItem.mPickedObjects = ModalDialog.Answers.Count > 0 ? PickRow(menuItem.mListObjs, ModalDialog.Answers.Dequeue()) : new List<Sims3.UI.ObjectPicker.RowInfo>();
                            // With no row picked, the pie menu queues nothing.
                            if (menuItem.mPickedObjects.Count == 0)
                            {
                                Sims3.UI.Hud.PieMenu.Hide();
                                Say("  not queued: nothing picked for " + menuItem.mName);
                                return;
                            }
                        }
                        Sims3.UI.Hud.PieMenu.Select(menuItem);
                        Sims3.UI.Hud.PieMenu.Hide();
                        Simulator.RunTicks(2);
                        Say("  queued: " + menuItem.mName + " on " + targetName + "; queue: " + actor.InteractionQueue.Count);
                        return;
                    }
                }
            }
            // Not offered: the items the menu was built from (the inventory's for an item in one), expanded as the menu's
            // definitions expand them; the test of the one with that name tells why. As the menu, it names only an item it
            // would show (one that passes or tells why it fails); the rest by their definition.
            List<InteractionObjectPair> listed = new List<InteractionObjectPair>();
            foreach (InteractionObjectPair each in target.ItemComp != null && target.ItemComp.InventoryParent != null ? target.GetAllInventoryInteractionsForActor(actor) : target.GetAllInteractionsForActor(actor))
            {
                each.AddInteractions(actor, listed);
            }
            foreach (InteractionObjectPair iop in listed)
            {
                InteractionInstanceParameters parameters = new InteractionInstanceParameters(iop, actor, new InteractionPriority(InteractionPriorityLevel.UserDirected),
                    AutonomySearchType.kAutonomySearchTypeForStrategy, InteractionFlags.UserDirected, hit, null, false);
                GreyedOutTooltipCallback reason = null;
                InteractionTestResult result = iop.InteractionDefinition.Test(ref parameters, ref reason);
                string name = result.IsPass() || reason != null ? InteractionDefinitionUtilities.GetInteractionNameForUI(ref parameters) : null;
                if (Names(iop, name, item))
                {
                    // Passing, yet not shown: the menu lists only so many items on its branch (a tone's socials), this time others.
                    if (result.IsPass())
                    {
                        string[] path = iop.InteractionDefinition.GetPath(actor.IsFemale);
                        List<string> branch = new List<string>();
                        foreach (MenuItem menuItem in tree ?? new MenuTree())
                        {
                            if (path.Length > 0 && menuItem.mName == path[path.Length - 1])
                            {
                                branch.AddRange(menuItem.mChildren.ConvertAll(delegate(MenuItem child) { return child.mName; }));
                            }
                        }
                        Say("  not in the menu: " + name + " passes its test, but the menu's " + (path.Length > 0 ? path[path.Length - 1] : "top level") + " lists only " + string.Join(", ", branch));
                        return;
                    }
                    Say("  refused: " + iop.InteractionDefinition.GetType().FullName + " (" + result + (reason != null ? ": " + reason() : "") + ")");
                    return;
                }
            }
            List<string> offered = new List<string>();
            if (tree != null)
            {
                foreach (MenuItem menuItem in tree)
                {
                    offered.Add(menuItem.mName);
                }
            }
            Say("  not in the menu; it offers: " + string.Join(", ", offered));
        }

        // The hand tool holding what the gameplay gave it (Place from an inventory): the player clicks the floor at x z, where
        // the hand tool sets it down and ends the edit, or presses Escape, which cancels it.
        private static void HandTool(string[] words)
        {
            SceneMgrWindow scene = UIManager.GetSceneWindow();
            GameObject obj = GameObject.GetObject(scene.TopDraggedObject);
            if (obj == null)
            {
                Say("  the hand tool holds nothing");
                return;
            }
            bool escape = words[1].Equals("escape", StringComparison.OrdinalIgnoreCase);
            if (!escape)
            {
                obj.SetPosition(new Vector3(Number(words[1]), 0f, Number(words[2])));
                obj.AddToWorld();
            }
            scene.ConsumeDraggedObjectsTopObject(false);
            World.RaiseHandToolEdit(obj.ObjectId, escape ? World.eEditTypeHandTool.kCancel : World.eEditTypeHandTool.kFinish);
            Simulator.RunTicks(2);
            Say("  " + obj.GetType().Name + (obj.InWorld ? " stands on " + (obj.LotCurrent != null ? obj.LotCurrent.Name : "no lot") + " at " + obj.Position.x.ToString(CultureInfo.InvariantCulture) + " " + obj.Position.z.ToString(CultureInfo.InvariantCulture) : " is out of the world")
                + (obj.InInventory ? ", in the inventory" : ""));
        }

        // The HUD's interaction queue: the player selects SIM and clicks the icon of its interaction that ITEM names (Names; the
        // running one when none is given); the queue cancels it as the HUD asks it to.
        private static void Cancel(Sim sim, string item)
        {
            if (!PlumbBob.SelectActor(sim))
            {
                Say("  not selectable: " + sim.SimDescription.FirstName + " is not of the active household");
                return;
            }
            foreach (InteractionInstance instance in sim.InteractionQueue.InteractionList)
            {
                string name = instance.GetInteractionName();
                if (item == null || Names(instance.InteractionObjectPair, name, item))
                {
                    if (!sim.InteractionQueue.IsInteractionCancellableByPlayer(instance.Id))
                    {
                        Say("  not cancellable: " + name);
                        return;
                    }
                    bool running = instance == sim.CurrentInteraction;
                    sim.InteractionQueue.CancelInteraction(instance.Id);
                    // A running interaction stops at its next check of the sim's exit reasons.
                    for (int tick = 0; tick < 2000 && (instance == sim.CurrentInteraction || sim.InteractionQueue.HasInteraction(instance)); tick++)
                    {
                        Simulator.Tick();
                    }
                    InteractionInstance current = sim.CurrentInteraction;
                    Say("  cancelled" + (running ? " (running): " : ": ") + name + "; queue: " + sim.InteractionQueue.Count + ", doing: " + (current != null ? current.GetInteractionName() : "nothing"));
                    return;
                }
            }
            // With nothing queued, the HUD's queue shows the icon of a seated sim's posture: clicking it stands the sim up.
            if (item == null && sim.InteractionQueue.Count == 0 && !(sim.Posture is Sim.StandingPosture))
            {
                Sims3.Gameplay.ActorSystems.Posture posture = sim.Posture;
                sim.InteractionQueue.CancelPosture(sim);
                for (int tick = 0; tick < 2000 && sim.Posture == posture; tick++)
                {
                    Simulator.Tick();
                }
                Say("  cancelled the posture: " + posture.Name + "; now: " + sim.Posture.Name);
                return;
            }
            Say("  not in the queue");
        }

        private static List<Sims3.UI.ObjectPicker.RowInfo> PickRow(List<Sims3.UI.ObjectPicker.TabInfo> tabs, string answer)
        {
            List<Sims3.UI.ObjectPicker.RowInfo> rows = new List<Sims3.UI.ObjectPicker.RowInfo>();
            foreach (Sims3.UI.ObjectPicker.TabInfo tab in tabs)
            {
                rows.AddRange(tab.RowInfo);
            }
            int number;
            List<Sims3.UI.ObjectPicker.RowInfo> picked = new List<Sims3.UI.ObjectPicker.RowInfo>();
            for (int i = 0; i < rows.Count; i++)
            {
                string name = rows[i].ColumnInfo != null && rows[i].ColumnInfo.Count > 0 ? rows[i].ColumnInfo[0].Text : null;
                if (int.TryParse(answer, out number) ? number == i + 1 : name != null && name.EndsWith(answer, StringComparison.OrdinalIgnoreCase))
                {
                    picked.Add(rows[i]);
                    break;
                }
            }
            Say("  picked: " + (picked.Count > 0 ? picked[0].ColumnInfo[0].Text : "nothing"));
            return picked;
        }

        // The item's whole name or its key's last part (Sit of Gameplay/Objects/Seating/Couch:Sit), or a class name of its definition,
        // with the classes it is nested in or not (Nap, Nap+Definition), not their namespace.
        private static bool Names(InteractionObjectPair iop, string menuName, string item)
        {
            string name = iop.InteractionDefinition.GetType().Name;
            for (Type type = iop.InteractionDefinition.GetType().DeclaringType; type != null; type = type.DeclaringType)
            {
                name = type.Name + "+" + name;
            }
            return (menuName != null && (string.Equals(menuName, item, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(menuName.Substring(menuName.LastIndexOfAny(new char[] { '/', ':' }) + 1), item, StringComparison.OrdinalIgnoreCase)))
                || ("+" + name + "+").IndexOf("+" + item + "+", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        // The HUD's mode buttons and the options menu.
        private static void Mode(string mode)
        {
            switch (mode)
            {
                case "live": GameStates.TransitionToLiveMode(); break;
                case "buy": GameStates.TransitionToBuyMode(); break;
                case "build": GameStates.TransitionToBuildMode(); break;
                case "cas": GameStates.TransitionToCASMode(); break;
                case "edittown": Options.EditTown(); break;
                case "mainmenu": Options.QuitToMainMenu(); break;
                default: Say("  unknown mode"); return;
            }
            Simulator.RunTicks(200);
            Say("  state: " + (GameStates.IsLiveState ? "live" : GameStates.IsBuyState ? "buy" : GameStates.IsBuildState ? "build" : GameStates.IsCasState ? "cas"
                : GameStates.IsEditTownState ? "edit town" : GameStates.IsInWorld() ? "in world" : "main menu"));
        }

        // What the game showed the player: notifications, dialogs and tutorial lessons since the last line.
        private static void SayNotices()
        {
            for (; sNotices < StyledNotification.Shown.Count; sNotices++)
            {
                Say("  notice: " + StyledNotification.Shown[sNotices].Content.mText);
            }
            for (; sDialogs < ModalDialog.Shown.Count; sDialogs++)
            {
                ModalDialog dialog = ModalDialog.Shown[sDialogs];
                StringInputDialog box = dialog as StringInputDialog;
                Say("  dialog: " + dialog.LayoutName + (box != null && box.CancelsRefused > 0 ? " (cancel refused: no cancel button)" : "") + (dialog.PlayerAccepted ? " (accepted)" : " (cancelled)"));
            }
            // The phone's services window: what each answer clicked.
            foreach (string picked in ServicesController.Picked)
            {
                Say("  services: picked " + picked);
            }
            ServicesController.Picked.Clear();
            SayLessons();
        }

        // The HUD's wishes panel: shows the selected sim's offered wishes, promises and fulfilled wishes as the gameplay's
        // wishes model raises them.
        private static void ShowWishesPanel()
        {
            DreamsAndPromisesModel model = DreamsAndPromisesModel.Singleton;
            model.AddDream += delegate(IDreamAndPromise dream) { sWishes.Add(dream); Wish("offered", dream); };
            model.RemoveDream += delegate(IDreamAndPromise dream) { sWishes.Remove(dream); };
            model.RefreshAll += delegate(IDreamAndPromise[] promises, List<IDreamAndPromise> dreams)
            {
                foreach (IDreamAndPromise dream in dreams)
                {
                    if (!sWishes.Contains(dream))
                    {
                        Wish("offered", dream);
                    }
                }
                sWishes.Clear();
                sWishes.AddRange(dreams);
            };
            model.PromiseDream += delegate(IDreamAndPromise dream) { sWishes.Remove(dream); Wish("promised", dream); };
            model.FulfillPromise += delegate(IDreamAndPromise dream) { Wish("fulfilled", dream); };
        }

        private static void Wish(string what, IDreamAndPromise dream)
        {
            ActiveDreamNode node = dream as ActiveDreamNode;
            SimDescription sim = node != null && node.Owner != null ? node.Owner.SimDescription : null;
            Say("  wish " + what + " (" + (sim != null ? sim.FirstName : "?") + "): " + (node != null ? node.Name : "?"));
        }

        // The player clicks the offered wish whose name holds the text, to promise it.
        private static void Promise(string text)
        {
            foreach (IDreamAndPromise dream in sWishes)
            {
                ActiveDreamNode node = dream as ActiveDreamNode;
                if (node != null && node.Name != null && node.Name.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    DreamsAndPromisesModel.Singleton.DreamPromised(dream);
                    return;
                }
            }
            Say("  no such wish offered");
        }

        private static void SayLessons()
        {
            foreach (KeyValuePair<string, int> lesson in TutorialetteNotification.Shown)
            {
                Say("  lesson shown: " + lesson.Key);
            }
            TutorialetteNotification.Shown.Clear();
            foreach (string step in Sims3.UI.CAS.TutorialBubbleDialog.Shown)
            {
                Say("  tutorial step: " + step);
            }
            Sims3.UI.CAS.TutorialBubbleDialog.Shown.Clear();
        }

        private static ListenerAction OnEvent(Event e)
        {
            // A sim out of the world (an NPC aging up) is named by the description its event carries.
            Sim sim = e.Actor as Sim;
            SimDescription description = sim != null ? sim.SimDescription : (e is SimDescriptionEvent ? ((SimDescriptionEvent)e).SimDescription : null);
            string key = e.Id + (description != null ? " (" + description.FirstName + ")" : "");
            int n;
            sEvents.TryGetValue(key, out n);
            sEvents[key] = n + 1;
            return ListenerAction.Keep;
        }

        // Ticks until the condition holds; a start that never gets there is an error.
        public static void Step(string what, Func<bool> done)
        {
            for (long i = 0; i < kMaxTicksPerStep; i++)
            {
                if (done())
                {
                    return;
                }
                Simulator.Tick();
            }
            throw new InvalidOperationException("The game did not reach " + what + " in " + kMaxTicksPerStep + " ticks.");
        }

        // Runs the simulator until the game clock has advanced the given game hours, reporting each hour.
        public static void RunHours(float hours)
        {
            long start = SimClock.CurrentTicks;
            long hourTicks = SimClock.ConvertToTicks(1f, TimeUnit.Hours);
            long end = start + SimClock.ConvertToTicks(hours, TimeUnit.Hours);
            long nextReport = start + hourTicks;
            long guard = (end - start) * 4 + kMaxTicksPerStep;
            long last = start;
            Report();
            while (SimClock.CurrentTicks < end && guard-- > 0)
            {
                Simulator.Tick();
                // The world a trip comes to sets its own clock (home: ahead by the days away; a destination: often back
                // before the departure): the run goes on from there.
                if (SimClock.CurrentTicks - last > hourTicks || SimClock.CurrentTicks < last)
                {
                    end += SimClock.CurrentTicks - last;
                    nextReport += SimClock.CurrentTicks - last;
                }
                last = SimClock.CurrentTicks;
                if (SimClock.CurrentTicks >= nextReport)
                {
                    Report();
                    nextReport += hourTicks;
                }
            }
        }

        public static void Report()
        {
            // A trip changes the world: the household the player plays there is the active one, and the game's event
            // tracker starts anew.
            if (GameStates.IsLiveState && Household.ActiveHousehold != null && sWorld != GameUtils.GetCurrentWorld())
            {
                sWorld = GameUtils.GetCurrentWorld();
                Family = Household.ActiveHousehold;
                Listen();
                List<string> names = new List<string>();
                foreach (Sim sim in Family.AllActors)
                {
                    names.Add(sim.SimDescription.FirstName + (sim.LotHome == null ? " homeless" : sim.LotHome.IsBaseCampLotType ? " at the base camp" : " home on " + sim.LotHome.Name));
                }
                Say("  world " + sWorld + ": household " + Family.Name + ": " + string.Join(", ", names));
            }
            Say("== " + SimClock.CurrentDayOfWeek + " " + SimClock.Hours24.ToString("00") + ":" + SimClock.Minutes60.ToString("00") + "  funds: " + (Family != null ? Family.FamilyFunds.ToString(CultureInfo.InvariantCulture) : "-"));
            if (Family != null)
            {
                foreach (Sim sim in Family.AllActors)
                {
                    Motives m = sim.Motives;
                    InteractionInstance current = sim.CurrentInteraction;
                    Say(string.Format(CultureInfo.InvariantCulture, "  {0,-22} hunger {1,6:0.0} energy {2,6:0.0} bladder {3,6:0.0} hygiene {4,6:0.0} social {5,6:0.0} fun {6,6:0.0}  happiness {8}  doing: {7}",
                        sim.SimDescription.FullName,
                        m != null ? m.GetMotiveValue(CommodityKind.Hunger) : 0f, m != null ? m.GetMotiveValue(CommodityKind.Energy) : 0f,
                        m != null ? m.GetMotiveValue(CommodityKind.Bladder) : 0f, m != null ? m.GetMotiveValue(CommodityKind.Hygiene) : 0f,
                        m != null ? m.GetMotiveValue(CommodityKind.Social) : 0f, m != null ? m.GetMotiveValue(CommodityKind.Fun) : 0f,
                        current != null ? current.GetInteractionName() : "nothing", sim.SimDescription.LifetimeHappiness));
                }
            }
            // The HUD's season and weather, when they change.
            if (Sims3.Gameplay.Seasons.SeasonsManager.Enabled)
            {
                string sky = "  season " + Sims3.Gameplay.Seasons.SeasonsManager.CurrentSeason + ", weather " + Sims3.Gameplay.Seasons.SeasonsManager.CurrentWeather;
                if (sky != sSky)
                {
                    Say(sky + ", " + Sims3.Gameplay.Seasons.SeasonsManager.Temperature.ToString("0", CultureInfo.InvariantCulture) + " F");
                    sSky = sky;
                }
                // The sim's panels: how much it likes the others of the household it knows, its traits and its moodlets.
                foreach (Sim sim in Family.AllActors)
                {
                    string panel = "";
                    foreach (Sim other in Family.AllActors)
                    {
                        Sims3.Gameplay.Socializing.Relationship relationship = other != sim ? Sims3.Gameplay.Socializing.Relationship.Get(sim, other, false) : null;
                        panel += relationship != null ? string.Format(CultureInfo.InvariantCulture, " {0} {1:0.0}", other.SimDescription.FirstName, relationship.LTR.Liking) : "";
                    }
                    panel += "; traits:";
                    foreach (Sims3.Gameplay.ActorSystems.Trait trait in sim.TraitManager.List)
                    {
                        panel += " " + trait.Guid;
                    }
                    panel += "; moodlets:";
                    foreach (Sims3.Gameplay.ActorSystems.BuffInstance buff in sim.BuffManager.List)
                    {
                        panel += " " + buff.Guid;
                    }
                    // An occult sim's panel shows what it has become (a vampire, a mermaid...).
                    if (sim.OccultManager != null && sim.OccultManager.CurrentOccultTypes != OccultTypes.None)
                    {
                        panel += "; occult: " + sim.OccultManager.CurrentOccultTypes;
                    }
                    Say("  " + sim.SimDescription.FirstName + " likes:" + panel);
                    Sims3.Gameplay.Careers.Career career = sim.OccupationAsCareer;
                    if (career != null && career.CurLevel != null)
                    {
                        Say(string.Format(CultureInfo.InvariantCulture, "  {0} works: {1} level {2}, performance {3:0.0}, mood {4}", sim.SimDescription.FirstName, career.Name, career.CurLevel.Level, career.Performance, sim.MoodManager.MoodValue));
                    }
                    // The skill journal: each skill the sim has, with its level of the skill's most.
                    List<string> skills = new List<string>();
                    foreach (Sims3.UI.Hud.ISkillJournalEntry entry in sim.SkillManager.SkillJournalEntries)
                    {
                        Sims3.Gameplay.Skills.Skill skill = entry as Sims3.Gameplay.Skills.Skill;
                        skills.Add((skill != null ? skill.Guid.ToString() : entry.SkillGuid.ToString(CultureInfo.InvariantCulture)) + " " + entry.SkillLevel + "/" + entry.MaxSkillLevel);
                    }
                    if (skills.Count > 0)
                    {
                        Say("  " + sim.SimDescription.FirstName + " skills: " + string.Join(", ", skills));
                    }
                }
            }
            foreach (KeyValuePair<string, int> entry in sEvents)
            {
                Say("  event " + entry.Key + (entry.Value > 1 ? " x" + entry.Value : ""));
            }
            sEvents.Clear();
        }

        private static void Say(string text)
        {
            sOut.WriteLine(text);
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            float hours = 0f;
            bool hoursGiven = args.Length > 0 && float.TryParse(args[0], NumberStyles.Float, CultureInfo.InvariantCulture, out hours);
            string actions = args.Length > (hoursGiven ? 1 : 0) ? args[hoursGiven ? 1 : 0] : null;
            if (actions != null && !File.Exists(actions))
            {
                Console.Error.WriteLine("usage: dotnet run --project host -- [game hours] [player actions file]");
                return 2;
            }
            if (!hoursGiven)
            {
                hours = actions != null ? 0f : 24f;
            }
            string[] lines = actions != null ? File.ReadAllLines(actions) : new string[0];
            // A first line "seed N" fixes the game's random numbers from the start, so a run can be repeated.
            if (lines.Length > 0 && lines[0].StartsWith("seed "))
            {
                RandomGen.Seed(int.Parse(lines[0].Substring(5).Trim(), CultureInfo.InvariantCulture));
            }
            Start.Boot(Console.Out, true);
            Start.Play(lines);
            if (hours > 0f)
            {
                Start.RunHours(hours);
            }
            return 0;
        }
    }
}

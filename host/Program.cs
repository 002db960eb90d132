// The start: does the engine's part (constructs Gameflow, raises the startup events, loads a world with one
// residential lot, ticks the simulator) and prints what the gameplay computes. Usage: dotnet run --project host [hours]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.GameEntry;

namespace Host
{
    public static class Start
    {
        public const string kWorldFile = "SunsetValley.world";
        public const long kMaxTicksPerStep = 20000;
        public static Lot HomeLot;
        public static Household Family;
        private static bool sNotInWorld;
        private static TextWriter sOut = TextWriter.Null;
        private static readonly Dictionary<string, int> sEvents = new Dictionary<string, int>();

        // Engine start-up: construct Gameflow, run it as the top script task, raise post-init and app start-up,
        // then, as the player picks the world in the main menu, load the world and wait for live mode.
        public static void Boot(TextWriter output)
        {
            sOut = output ?? TextWriter.Null;
            ResolveGameplayAssemblies();
            LoadData();
            World.OnEnterNotInWorldEventHandler += delegate { sNotInWorld = true; };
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
            GameStates.TransitionToGameStateToInWorld(kWorldFile, meta, InWorldState.SubState.LiveMode, true);
            Step("live mode", delegate { return GameStates.IsLiveState; });
            Say("state: live mode, world " + GameUtils.GetCurrentWorld());
            MakeFamily();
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

        // What the engine loads from the world file: the world lot and one residential lot, as script objects.
        private static void LoadWorldFileContents()
        {
            WorldLot worldLot = new WorldLot();
            Simulator.AddObject(worldLot);
            LotManager.AddObjectResourceCallback(worldLot);
            ulong lotId = World.AddLot(0uL, new Vector3(10f, 0f, 10f), 30f, 20f, LotType.Residential, "Home");
            World.AddRoom(lotId, 1, 0, new Rect(2f, 2f, 18f, 14f), false);
            HomeLot = new Lot(lotId);
            Simulator.AddObject(HomeLot);
            LotManager.AddObjectResourceCallback(HomeLot);
            HomeLot.PostWorldLoad();
            ShowHud();
        }

        // The engine's HUD: the windows live mode shows and hides (with the groups InWorldState.UpdateUI shows and hides,
        // 57857281..57857297), and the map tags model the HUD creates; once the game is in the world and changes to its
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

        // Two adults and a child made by the project's sim creation, moved in, made active, instantiated.
        private static void MakeFamily()
        {
            SimUtils.HouseholdCreationSpec spec = new SimUtils.HouseholdCreationSpec();
            spec.Sims.Add(NewSpec(CASAgeGenderFlags.Adult, CASAgeGenderFlags.Male, "Adam"));
            spec.Sims.Add(NewSpec(CASAgeGenderFlags.Adult, CASAgeGenderFlags.Female, "Beth"));
            spec.Sims.Add(NewSpec(CASAgeGenderFlags.Child, CASAgeGenderFlags.Female, "Cleo"));
            spec.HomeLotId = HomeLot.LotId;
            Family = spec.Instantiate(GameUtils.GetCurrentWorld());
            Family.SetFamilyFunds(Household.kInitialFamilyFunds);
            Family.PrepareToBecomeActiveHousehold();
            HomeLot.MoveIn(Family);
            List<Sim> sims = new List<Sim>();
            foreach (SimDescription desc in Family.AllSimDescriptions)
            {
                Sim sim = desc.Instantiate(HomeLot);
                if (sim != null)
                {
                    sims.Add(sim);
                }
            }
            if (sims.Count > 0)
            {
                PlumbBob.ForceSelectActor(sims[0]);
            }
            Simulator.RunTicks(2);
            Say("household " + Family.Name + ": " + Family.AllSimDescriptions.Count + " sims, " + sims.Count + " in the world, active: " + (Household.ActiveHousehold == Family));
        }

        // The names are the player's part in the game (typed in CAS); the rest is rolled by the creation code.
        private static SimUtils.SimCreationSpec NewSpec(CASAgeGenderFlags age, CASAgeGenderFlags gender, string name)
        {
            SimUtils.SimCreationSpec s = new SimUtils.SimCreationSpec();
            s.GivenName = name;
            s.FamilyName = "Hale";
            s.Age = age;
            s.Gender = gender;
            return s;
        }

        private static ListenerAction OnEvent(Event e)
        {
            Sim sim = e.Actor as Sim;
            string key = e.Id + (sim != null && sim.SimDescription != null ? " (" + sim.SimDescription.FirstName + ")" : "");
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
            Report();
            while (SimClock.CurrentTicks < end && guard-- > 0)
            {
                Simulator.Tick();
                if (SimClock.CurrentTicks >= nextReport)
                {
                    Report();
                    nextReport += hourTicks;
                }
            }
        }

        public static void Report()
        {
            Say("== " + SimClock.CurrentDayOfWeek + " " + SimClock.Hours24.ToString("00") + ":" + SimClock.Minutes60.ToString("00") + "  funds: " + (Family != null ? Family.FamilyFunds.ToString(CultureInfo.InvariantCulture) : "-"));
            if (Family != null)
            {
                foreach (Sim sim in Family.AllActors)
                {
                    Motives m = sim.Motives;
                    InteractionInstance current = sim.CurrentInteraction;
                    Say(string.Format(CultureInfo.InvariantCulture, "  {0,-22} hunger {1,6:0.0} energy {2,6:0.0} bladder {3,6:0.0} hygiene {4,6:0.0} social {5,6:0.0} fun {6,6:0.0}  doing: {7}",
                        sim.SimDescription.FullName,
                        m != null ? m.GetMotiveValue(CommodityKind.Hunger) : 0f, m != null ? m.GetMotiveValue(CommodityKind.Energy) : 0f,
                        m != null ? m.GetMotiveValue(CommodityKind.Bladder) : 0f, m != null ? m.GetMotiveValue(CommodityKind.Hygiene) : 0f,
                        m != null ? m.GetMotiveValue(CommodityKind.Social) : 0f, m != null ? m.GetMotiveValue(CommodityKind.Fun) : 0f,
                        current != null ? current.GetInteractionName() : "nothing"));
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
            float hours = 24f;
            if (args.Length > 0 && !float.TryParse(args[0], NumberStyles.Float, CultureInfo.InvariantCulture, out hours))
            {
                Console.Error.WriteLine("usage: dotnet run --project host [game hours, default 24]");
                return 2;
            }
            Start.Boot(Console.Out);
            Start.RunHours(hours);
            return 0;
        }
    }
}

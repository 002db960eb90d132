/*
 * Adds a debug-only object whose pie menu turns sims on its lot into service NPCs, townie
 * households or pooled pets. It can also summon pooled or townie sims to the lot, remove them
 * again, and delete pools, households or single sims. Each action is an immediate interaction
 * whose Definition builds its own submenu entries in AddInteractions. Each entry carries its own
 * data, such as a service, a pet pool type or a candidate list. PopulatePieMenuPicker turns those
 * candidates into a sim picker through the shared BuildSimPicker helpers, and Run reads back the
 * picked SimDescription. Successful actions queue a delayed system notification and clear the
 * forced actor selection.
 */
namespace Sims3.Gameplay.Objects
{
    using Sims3.Gameplay;
    using Sims3.Gameplay.Abstracts;
    using Sims3.Gameplay.Actors;
    using Sims3.Gameplay.Autonomy;
    using Sims3.Gameplay.CAS;
    using Sims3.Gameplay.Core;
    using Sims3.Gameplay.Interactions;
    using Sims3.Gameplay.Interfaces;
    using Sims3.Gameplay.PetSystems;
    using Sims3.Gameplay.Services;
    using Sims3.Gameplay.Utilities;
    using Sims3.SimIFace;
    using Sims3.SimIFace.CAS;
    using Sims3.UI;
    using Sims3.UI.ObjectPicker;
    using System;
    using System.Collections.Generic;
    using System.Text;
    using Queries = Sims3.Gameplay.Queries;
    using OneShotFunctionTask = Sims3.Gameplay.OneShotFunctionTask;
    using Function = Sims3.Gameplay.Function;

    /// <summary>
    /// A placeable game object whose only behaviour is the debug interactions it registers. Its
    /// lot, position and room decide which sims the pickers offer and where summoned sims appear.
    /// </summary>
    public class TownieMaker : GameObject
    {
        public TownieMaker()
        {
        }

        /// <summary>
        /// Each Singleton added here is a menu root. Definitions that override AddInteractions
        /// replace it with one entry per service, household, pool type or destroy mode, built fresh
        /// from the game's current state.
        /// </summary>
        protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
        {
            // Make/Destroy Service NPCs
            debugInteractions.Add(MakeServiceNPC.Singleton);
            debugInteractions.Add(KillEmAll.Singleton);

            // Make/Destroy Townie Households
            debugInteractions.Add(MakeTownieHousehold.Singleton);

            // Summon/Unsummon
            debugInteractions.Add(Summon.Singleton);
            debugInteractions.Add(Unsummon.Singleton);

            // Add To Pet Pool
            debugInteractions.Add(AddToPetPool.Singleton);
        }

        /// <summary>
        /// Clears the forced actor selection before the object goes away, as the interactions do
        /// after changing households.
        /// </summary>
        public override void Dispose()
        {
            PlumbBob.ForceSelectActor(null);
            base.Dispose();
        }

        /// <summary>
        /// Stores a message so that it can be shown later through a parameterless Function
        /// callback. A delayed task cannot pass arguments to the method it calls.
        /// </summary>
        public class NotificationHelper
        {
            private string mMessage;

            public NotificationHelper(string message)
            {
                mMessage = message;
            }

            public void ShowNotification()
            {
                StyledNotification.Format format = new StyledNotification.Format(mMessage, StyledNotification.NotificationStyle.kSystemMessage);
                StyledNotification.Show(format);
            }

            /// <summary>
            /// Only shows the stored message; it does nothing beyond ShowNotification.
            /// </summary>
            public void ShowNotificationAndLogCharacterImportSummary()
            {
                ShowNotification();
            }
        }

        /// <summary>
        /// Collects the services that the Kill and Summon menus list. It skips the FakeMetaAutonomy
        /// type and any service whose PoolStrength is 0 or less, so empty pools get no menu entry.
        /// For example, a service with PoolStrength 3 is kept, and one with 0 is dropped. A null
        /// AllServices gives an empty list rather than an exception.
        /// </summary>
        private static List<Service> GetModifiableServices()
        {
            List<Service> modifiable = new List<Service>();
            if (Services.AllServices != null)
            {
                foreach (Service s in Services.AllServices)
                {
                    if (s.ServiceType != ServiceType.FakeMetaAutonomy)
                    {
                        if (s.PoolStrength > 0)
                        {
                            modifiable.Add(s);
                        }
                    }
                }
            }

            return modifiable;
        }

        /// <summary>
        /// Wraps the message in a NotificationHelper and schedules its ShowNotification as a
        /// one-shot simulator task timed in seconds with a value of 5. This lets the pie menu and
        /// any dialogs close before the message appears.
        /// </summary>
        private void ShowDelayedNotification(string message)
        {
            NotificationHelper notificationHelper = new NotificationHelper(message);
            OneShotFunctionTask sOneShotFunctionTask = new OneShotFunctionTask(new Function(notificationHelper.ShowNotification), StopWatch.TickStyles.Seconds, 5f);
            Simulator.AddObject(sOneShotFunctionTask);
        }

        /// <summary>
        /// Used as the Test of several definitions, so those menus are greyed out or hidden while
        /// the maker's own lot holds no actors.
        /// </summary>
        private bool IsSomeSimOnLot()
        {
            return (LotCurrent.GetAllActorsCount() > 0);
        }

        /// <summary>
        /// Adapter for pickers that start from live Sim objects. It maps each one to its
        /// SimDescription and defers to the description-based overload. A null list yields a picker
        /// with an empty tab.
        /// </summary>
        private static void BuildSimPicker(out List<TabInfo> listObjs, out List<HeaderInfo> headers, List<Sim> sims)
        {
            List<SimDescription> simDescriptions = new System.Collections.Generic.List<SimDescription>();
            if (sims != null)
            {
                foreach (Sim sim in sims)
                {
                    simDescriptions.Add(sim.SimDescription);
                }
            }
            BuildSimPicker(out listObjs, out headers, simDescriptions);
        }

        /// <summary>
        /// Builds a one-tab picker with a single name column. Each row's object is the
        /// SimDescription itself, which is why every Run method casts GetSelectedObject or
        /// SelectedObjects back to SimDescription. Both out lists are always assigned, even when
        /// simDescriptions is null, so callers never receive null picker data from here.
        /// </summary>
        private static void BuildSimPicker(out List<TabInfo> listObjs, out List<HeaderInfo> headers, List<SimDescription> simDescriptions)
        {
            headers = new List<HeaderInfo>();
            listObjs = new List<TabInfo>();

            // edit headers
            headers.Add(new HeaderInfo("Ui/Caption/ObjectPicker:Sim", "Ui/Tooltip/ObjectPicker:LastName", 230));

            TabInfo tab = new TabInfo("shop_all_r2", Localization.LocalizeString("Ui/Caption/ObjectPicker:All", new object[0]), new List<RowInfo>());
            if (simDescriptions != null)
            {
                foreach (SimDescription sim in simDescriptions)
                {
                    // Each row shows a medium thumbnail with the sim's full name.
                    RowInfo row = new RowInfo(sim, new List<ColumnInfo>());
                    ThumbnailKey key = sim.GetThumbnailKey(ThumbnailSize.Medium, 0);
                    row.ColumnInfo.Add(new ThumbAndTextColumn(key, sim.FullName));
                    tab.RowInfo.Add(row);
                }
            }

            listObjs.Add(tab);
        }

        /// <summary>
        /// Moves one sim from the lot out of its household and into a chosen service's pool, then
        /// removes its in-world body.
        /// </summary>
        private sealed class MakeServiceNPC : ImmediateInteraction<Sim, TownieMaker>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Copied from the Definition in Init, so Run knows which service this menu entry
            /// stands for.
            /// </summary>
            public Service mService;

            /// <summary>
            /// Each submenu entry is a separate Definition holding one Service. The interaction
            /// instance takes that service here, before Run.
            /// </summary>
            public override void Init(ref InteractionInstanceParameters parameters)
            {
                base.Init(ref parameters);

                Definition definition = InteractionDefinition as Definition;

                // new instances of interactions go through Init
                mService = definition.Service;
            }

            /// <summary>
            /// Returns false and changes nothing unless a sim was picked and a service is known.
            /// </summary>
            protected override bool Run()
            {
                SimDescription sim = GetSelectedObject() as SimDescription;
                if (sim != null && mService != null)
                {
                    // The household removal runs before pool setup so the sim is out of its family
                    // when the service takes it. CreatedSim is used, so the picked sim must be
                    // instantiated, which the lot-based picker provides.
                    sim.Household.RemoveSim(sim.CreatedSim);
                    mService.SetupExistingSimForPool(sim);
                    mService.AddSimToPool(sim);
                    // Only the in-world Sim is destroyed; the SimDescription stays, now held by
                    // the service pool.
                    sim.CreatedSim.Destroy();
                    // PoolStrength is read after AddSimToPool, so it already counts the new
                    // member. For example, adding to a pool of 2 shows "Size of ... Pool : 3".
                    string message = string.Format("'{0}' is now a {1}.\r\nSize of {1} Pool : {2}", 
                        sim.FullName, 
                        mService.ServiceType.ToString(),
                        mService.PoolStrength);

                    Target.ShowDelayedNotification(message);
                    // Clears the forced selection, since the selected sim may have just been
                    // removed from the world.
                    PlumbBob.ForceSelectActor(null);
                    return true;
                }

                return false;
            }

            /// <summary>
            /// One instance of this Definition is created per service, each with its own Service
            /// and menu text. The parameterless one backs the Singleton root.
            /// </summary>
            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, TownieMaker, MakeServiceNPC>
            {
                public string MenuText;
                public Service Service;

                public Definition()
                {
                }

                public Definition(Service s, string menuText)
                {
                    Service = s;
                    MenuText = menuText;
                }

                protected override string GetInteractionName(Sim a, TownieMaker target, InteractionObjectPair interaction)
                {
                    return MenuText;
                }

                /// <summary>
                /// Puts every service entry under one "Make Service NPC..." submenu.
                /// </summary>
                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { "Make Service NPC..." };
                }

                protected override bool Test(Sim a, TownieMaker target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return target.IsSomeSimOnLot();
                }

                /// <summary>
                /// Lists every service except FakeMetaAutonomy. Unlike GetModifiableServices it
                /// keeps services with an empty pool, so a sim can start a pool from zero. The menu
                /// text is the raw enum name, not localized.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, TownieMaker target, List<InteractionObjectPair> results)
                {
                    foreach (Service service in Services.AllServices)
                    {
                        if (service.ServiceType != ServiceType.FakeMetaAutonomy)
                        {
                            results.Add(new InteractionObjectPair(new Definition(service, service.ServiceType.ToString()), target));
                        }
                    }
                }

                /// <summary>
                /// Exactly one sim may be picked, chosen from the sims currently on the maker's
                /// lot.
                /// </summary>
                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<TabInfo> listObjs, out List<HeaderInfo> headers, out int NumSelectableRows)
                {
                    NumSelectableRows = 1;
                    List<Sim> sims = new List<Sim>(parameters.Target.LotCurrent.GetSims());
                    BuildSimPicker(out listObjs, out headers, sims);
                }
            }
        }

        /// <summary>
        /// Merges the picked sims on the lot into one newly created townie household. It asks the
        /// user for the household's name, bio key and funds.
        /// </summary>
        private sealed class MakeTownieHousehold : ImmediateInteraction<Sim, TownieMaker>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                // Without a selection nothing happens and Run returns false.
                if ((SelectedObjects != null) && (SelectedObjects.Count > 0))
                {
                    List<Sim> sims = new List<Sim>();
                    foreach (object selected in SelectedObjects)
                    {
                        SimDescription simDescription = selected as SimDescription;
                        if (simDescription != null)
                        {
                            // Collects the in-world Sim for each picked description; later steps
                            // need the Sim for RemoveSim and Destroy.
                            sims.Add(simDescription.CreatedSim);
                        }
                    }

                    // Declining the dialog aborts before any household is touched.
                    if (!GetConfirmation(sims))
                    {
                        return false;
                    }

                    // Every sim leaves its current household before the new one exists, so no sim
                    // is in two households at once.
                    foreach (Sim sim in sims)
                    {
                        sim.Household.RemoveSim(sim);
                    }

                    // The household is created first so its HouseholdId can form the fallback name
                    // and bio shown below.
                    Household townieHousehold = Household.Create();
                    ShowUiToAcceptHouseholdInformation(townieHousehold);

                    foreach (Sim sim in sims)
                    {
                        // Each sim joins the new household, then its in-world body is destroyed,
                        // leaving only the description in the townie household.
                        townieHousehold.AddSim(sim);
                        sim.Destroy();
                    }

                    // NumMembers is read after all additions. For example, merging three sims
                    // reports "Member Count: 3".
                    string message = string.Format("Added new household!\r\nName: '{0}'.\r\nHousehold ID: {1}.\r\nMember Count: {2}.", 
                        townieHousehold.Name,
                        townieHousehold.HouseholdId,
                        townieHousehold.NumMembers);

                    Target.ShowDelayedNotification(message);
                    PlumbBob.ForceSelectActor(null);
                    return true;
                }

                return false;
            }

            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, TownieMaker, MakeTownieHousehold>
            {
                protected override string GetInteractionName(Sim a, TownieMaker target, InteractionObjectPair interaction)
                {
                    return "Make Townie Household...";
                }

                protected override bool Test(Sim a, TownieMaker target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return target.IsSomeSimOnLot();
                }

                /// <summary>
                /// Allows up to eight sims from the lot to be picked at once.
                /// </summary>
                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<TabInfo> listObjs, out List<HeaderInfo> headers, out int NumSelectableRows)
                {
                    NumSelectableRows = 8;
                    List<Sim> sims = new System.Collections.Generic.List<Sim>(parameters.Target.LotCurrent.GetSims());
                    BuildSimPicker(out listObjs, out headers, sims);
                }
            }

            /// <summary>
            /// Lists the chosen names one per line in a two-button dialog. It returns true only
            /// when the first ("Just Do It") button is pressed.
            /// </summary>
            private static bool GetConfirmation(List<Sim> theChosenSims)
            {
                StringBuilder simNamesBuilder = new StringBuilder(string.Empty);
                foreach (Sim sim in theChosenSims)
                {
                    simNamesBuilder.Append(sim.SimDescription.FullName);
                    simNamesBuilder.AppendLine();
                }

                return TwoButtonDialog.Show(string.Format("You are about to merge these sims into one Townie Household!\r\n\r\n{0}", simNamesBuilder.ToString()), "Just Do It", "OMG No!!!");
            }

            /// <summary>
            /// Asks in turn for name, bio and funds. An empty or null answer falls back to a
            /// generated key built from the household id. For example, with id 42 the name becomes
            /// "TownieHousehold42" and the bio becomes "TownieHouseholdDescription42". Name and bio
            /// are stored as typed, as keys, without localizing them here.
            /// </summary>
            private static void ShowUiToAcceptHouseholdInformation(Household household)
            {
                // Take and set Name
                string name = StringInputDialog.Show("New Household Name", "Please enter the localization key for naming this new household.", "kIAmAnInvalidHouseholdNameKey");
                if (string.IsNullOrEmpty(name))
                {
                    string englishMurdererNineToes = "TownieHousehold" + household.HouseholdId.ToString();
                    household.Name = englishMurdererNineToes;
                }
                else
                {
                    household.Name = name;
                }

                // Take and set Description
                string description = StringInputDialog.Show("New Household Description", "Please enter the localization key for biography (or description) for this new household.", "kIAmAnInvalidHouseholdDescriptionNameKey");
                if (string.IsNullOrEmpty(description))
                {
                    string englishPleaseCallThePolice = "TownieHouseholdDescription" + household.HouseholdId.ToString();
                    household.BioText = englishPleaseCallThePolice;
                }
                else
                {
                    household.BioText = description;
                }

                // Take and set Money.
                string money = StringInputDialog.Show("New Household Funds", "Please enter the family funds amount.", "0");
                // An empty funds answer leaves the household's funds as Household.Create set them.
                if (string.IsNullOrEmpty(money))
                {
                    return;
                }

                // The text is parsed as an integer, with 0 given as the parser's second argument,
                // before it is set as family funds.
                household.SetFamilyFunds(ParserFunctions.ParseInt(money, 0));
            }
        }

        /// <summary>
        /// Moves one animal on the lot from its household into a chosen pet pool. If the pool
        /// refuses it, the animal goes back to its household.
        /// </summary>
        private sealed class AddToPetPool : ImmediateInteraction<Sim, TownieMaker>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Copied from the Definition in Init. None means no pool was chosen, and Run then does
            /// nothing.
            /// </summary>
            public PetPoolType mPetPoolType;

            public override void Init(ref InteractionInstanceParameters parameters)
            {
                base.Init(ref parameters);

                Definition definition = InteractionDefinition as Definition;

                // new instances of interactions go through Init
                mPetPoolType = definition.PetPoolType;
            }

            protected override bool Run()
            {
                SimDescription sim = GetSelectedObject() as SimDescription;
                if (sim != null && mPetPoolType != PetPoolType.None)
                {
                    // The old household is kept so the pet can be returned to it if AddPet fails.
                    Household previousHousehold = sim.Household;
                    previousHousehold.RemoveSim(sim.CreatedSim);

                    // The pet leaves its household before being offered to the pool. The Boolean
                    // result chooses between committing and rolling back.
                    bool addedToPool = PetPoolManager.AddPet(mPetPoolType, sim);
                    if (addedToPool)
                    {
                        // The in-world animal is removed only after the pool accepts it.
                        sim.CreatedSim.Destroy();

                        List<SimDescription> sdList = PetPoolManager.GetPetsByType(mPetPoolType);
                        // A null list from the pool manager counts as a pool size of 0 in the
                        // message.
                        int count = (sdList != null) ? sdList.Count : 0;

                        string message = string.Format("'{0}' is now a {1}.\r\nSize of {1} Pool : {2}",
                            sim.FullName,
                            mPetPoolType.ToString(),
                            count);

                        Target.ShowDelayedNotification(message);
                    }
                    else
                    {
                        // Rollback: the same in-world animal rejoins the household it came from.
                        previousHousehold.AddSim(sim.CreatedSim);
                        string messageFailed = string.Format("Failed to Add pet '{0}' to {1} pool type", sim.FullName, mPetPoolType.ToString());
                        Target.ShowDelayedNotification(messageFailed);
                    }

                    // Both branches clear the selection and return true once a pet and pool type
                    // were supplied, even when the add failed.
                    PlumbBob.ForceSelectActor(null);
                    return true;
                }

                return false;
            }

            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, TownieMaker, AddToPetPool>
            {
                public string MenuText;
                public PetPoolType PetPoolType;

                public Definition()
                {
                }

                public Definition(PetPoolType s, string menuText)
                {
                    PetPoolType = s;
                    MenuText = menuText;
                }

                protected override string GetInteractionName(Sim a, TownieMaker target, InteractionObjectPair interaction)
                {
                    return MenuText;
                }

                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { "Add Pet To Pool Type..." };
                }

                protected override bool Test(Sim a, TownieMaker target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return target.IsSomeSimOnLot();
                }

                /// <summary>
                /// Builds one entry for each PetPoolType value except None, named with the raw enum
                /// text.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, TownieMaker target, List<InteractionObjectPair> results)
                {
                    Array values = Enum.GetValues(typeof(PetPoolType));
                    foreach (PetPoolType ppt in values)
                    {
                        if (ppt != PetPoolType.None)
                        {
                            results.Add(new InteractionObjectPair(new Definition(ppt, ppt.ToString()), target));
                        }
                    }
                }

                /// <summary>
                /// Only one animal may be picked, from the animals on the maker's lot.
                /// </summary>
                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<TabInfo> listObjs, out List<HeaderInfo> headers, out int NumSelectableRows)
                {
                    NumSelectableRows = 1;
                    List<Sim> sims = new List<Sim>(parameters.Target.LotCurrent.GetAnimals());
                    BuildSimPicker(out listObjs, out headers, sims);
                }
            }
        }

        /// <summary>
        /// Offers destruction at several scales: all service pools, a single pool or one service
        /// sim, and all townie households, one of them or one member. It also covers pet pools and
        /// the pet household, and whatever sims remain on the lot. Every action first asks for
        /// confirmation.
        /// </summary>
        private sealed class KillEmAll : ImmediateInteraction<Sim, TownieMaker>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Tells Run and the picker which destroy mode a menu entry stands for. The
            /// Specific...Sim modes need a sim from a picker; the others act on stored data or
            /// global state.
            /// </summary>
            public enum SeekAndDestroyType
            {
                None,
                AllServices,
                AllTownies,
                SpecificService,
                SpecificTownieHousehold,
                SpecificServiceSim,
                SpecificTownieSim,
                RemainingSimsOnLot,
                AllPetPoolTypes,
                SpecificPetPool,
                SpecificPetPoolSim,
                SpecificPetInPetHousehold
            }

            /// <summary>
            /// The confirmation text shown before any destroy mode runs, followed by messages
            /// passed to ValidateInput for each null check.
            /// </summary>
            private const string kWarningDialog = "You are about to kill a service NPC pool(s) or townie household(s) or remaining sims on lot. Are you sure?!";
            private const string kInvalidDestroySpecificService = "SkillTownie & NPC maker: Attempting to clear service pool that is null!";
            private const string kInvalidDestroySpecificServiceSim = "SkillTownie & NPC maker: Attempting to destroy null service sim!";
            private const string kInvalidDestroyTownieHousehold = "SkillTownie & NPC maker: Attempting to destroy townie housheold that is null!";
            private const string kInvalidDestroyTownieSim = "SkillTownie & NPC maker: Attempting to destroy null townie sim!";
            private const string kInvalidDestroySpecificPet = "SkillTownie & NPC maker: Attempting to destroy null pet!";

            /// <summary>
            /// Each menu entry is a Definition carrying its own text, path and
            /// SeekAndDestroyParameters. The parameterless one backs the Singleton root.
            /// </summary>
            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, TownieMaker, KillEmAll>
            {
                private const string kKillEmAll = "Kill'em All...";

                public string MenuText;
                public string[] MenuPath;
                /// <summary>
                /// Holds the mode and the target data for this entry. Both PopulatePieMenuPicker
                /// and Run switch on it.
                /// </summary>
                public SeekAndDestroyParameters SearchingSeekAndDestroyParameters;

                public Definition()
                {
                }

                public Definition(string menuText, string[] menuPath, SeekAndDestroyParameters parameters)
                {
                    MenuText = menuText;
                    MenuPath = menuPath;
                    SearchingSeekAndDestroyParameters = parameters;
                }

                protected override string GetInteractionName(Sim a, TownieMaker target, InteractionObjectPair interaction)
                {
                    return MenuText;
                }

                public override string[] GetPath(bool isFemale)
                {
                    return MenuPath;
                }

                /// <summary>
                /// Available on any lot, even an empty one, since most modes act on global pools
                /// and households.
                /// </summary>
                protected override bool Test(Sim a, TownieMaker target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                /// <summary>
                /// Shared static paths, so all entries of one kind gather under the same
                /// second-level submenu of "Kill'em All...".
                /// </summary>
                private static string[] menuPathClearService = new string[] { "Kill'em All...", "Kill Entire Service Pool..." };
                private static string[] menuPathKillServiceSim = new string[] { "Kill'em All...", "Kill Specific Service Sim..." };
                private static string[] menuPathTownie = new string[] { "Kill'em All...", "Kill Specific Townie Household..." };
                private static string[] menuPathTownieSim = new string[] { "Kill'em All...", "Kill Specific Townie Sim..." };
                private static string[] kKillPetPoolMenuPath = new string[] { "Kill'em All...", "Kill Entire Pet Pool..." };
                private static string[] kKillSpecificPetFromPoolMenuPath = new string[] { "Kill'em All...", "Kill Specific Pet From Pool..." };

                /// <summary>
                /// Rebuilt each time the menu opens, so counts and lists reflect the current pools
                /// and households.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, TownieMaker target, List<InteractionObjectPair> results)
                {
                    AddServicesSpecificInteractions(target, results);
                    AddTownieSimsSpecificIsteractions(target, results);
                    AddPetPoolTypeSpecificInteractions(target, results);

                    // Seek and destroy what is left on the lot!
                    uint count = Queries.CountObjects<Sim>(target.LotCurrent);
                    string leftOnTheLotText = string.Format("Destroy Remaining Sims On Lot (Count: {0})", count);
                    SeekAndDestroyParameters searchingParameters = new SeekAndDestroyParameters(SeekAndDestroyType.RemainingSimsOnLot);
                    Definition killSpecificService = new Definition(leftOnTheLotText, new string[] { kKillEmAll }, searchingParameters);
                    results.Add(new InteractionObjectPair(killSpecificService, target));
                }

                private static void AddServicesSpecificInteractions(TownieMaker target, List<InteractionObjectPair> results)
                {
                    // Seek and destroy all services!
                    string npcCountClearAllText = string.Format("Kill All Service NPCs (Count: {0})", Household.NpcHousehold.NumMembers);
                    SeekAndDestroyParameters parametersClearAll = new SeekAndDestroyParameters(SeekAndDestroyType.AllServices);
                    Definition defClear = new Definition(npcCountClearAllText, new string[] { kKillEmAll }, parametersClearAll);
                    results.Add(new InteractionObjectPair(defClear, target));

                    // Seek and destroy service type NPCs
                    foreach (Service service in GetModifiableServices())
                    {
                        // Service names here are localized, unlike the raw enum names in the Make
                        // Service NPC menu.
                        string serviceName = Sims3.Gameplay.Core.Cheats.LocalizeString(service.ServiceType.ToString(), new object[0]);

                        // Kill Entire Service Pool...
                        string service_Count = string.Format("{0} (Count: {1})", serviceName, service.PoolStrength);
                        SeekAndDestroyParameters paramsService = new SeekAndDestroyParameters(SeekAndDestroyType.SpecificService);
                        paramsService.Service = service;

                        Definition killSpecificService = new Definition(service_Count, menuPathClearService, paramsService);
                        results.Add(new InteractionObjectPair(killSpecificService, target));

                        // Kill Specific Service Sim From Service Pool...
                        string serviceNamePlus = string.Format("{0}...", serviceName);
                        SeekAndDestroyParameters paramsServiceNPC = new SeekAndDestroyParameters(SeekAndDestroyType.SpecificServiceSim);
                        // A new list is built from the pool, so the picker shows the pool's
                        // members as they were when the menu opened.
                        paramsServiceNPC.ServicePool = new System.Collections.Generic.List<SimDescription>(service.Pool);

                        Definition killSpecificServiceSim = new Definition(serviceNamePlus, menuPathKillServiceSim, paramsServiceNPC);
                        results.Add(new InteractionObjectPair(killSpecificServiceSim, target));
                    }
                }

                /// <summary>
                /// Adds one "kill all" entry, then two entries per townie household: one deletes
                /// the whole household and one picks a single member.
                /// </summary>
                private static void AddTownieSimsSpecificIsteractions(TownieMaker target, List<InteractionObjectPair> results)
                {
                    // Seek and destroy all townies!
                    List<Household> townieHouseholds = Household.GetTownieHouseholds();
                    string npcCountClearAllText = string.Format("Kill All Townie Households (Count: {0})", townieHouseholds.Count);
                    SeekAndDestroyParameters parametersClearAll = new SeekAndDestroyParameters(SeekAndDestroyType.AllTownies);
                    Definition defClear = new Definition(npcCountClearAllText, new string[] { kKillEmAll }, parametersClearAll);
                    results.Add(new InteractionObjectPair(defClear, target));

                    // Seek and destroy townie type Townies
                    foreach (Household townie in townieHouseholds)
                    {
                        // Kill Entire Townie Household...
                        string townieHouseholdNamePlus = string.Format("Name: '{0}' -- Id: {1} -- Members: {2}", townie.Name, townie.HouseholdId, townie.NumMembers);
                        SeekAndDestroyParameters parametersService = new SeekAndDestroyParameters(SeekAndDestroyType.SpecificTownieHousehold);
                        parametersService.TownieHousehold = townie;

                        Definition killEntireNpcHousehold = new Definition(townieHouseholdNamePlus, menuPathTownie, parametersService);
                        results.Add(new InteractionObjectPair(killEntireNpcHousehold, target));

                        // Kill Specific Townie From Townie Household...
                        string specificTownieSimNamePlus = string.Format("Name: '{0}'...", townie.Name);
                        SeekAndDestroyParameters paramsServiceNPC = new SeekAndDestroyParameters(SeekAndDestroyType.SpecificTownieSim);
                        // Supplies the picker list for the single-townie mode, read by
                        // PopulatePieMenuPicker.
                        paramsServiceNPC.TownieHouseholdMembers = townie.AllSimDescriptions;

                        Definition killSpecificService = new Definition(specificTownieSimNamePlus, menuPathTownieSim, paramsServiceNPC);
                        results.Add(new InteractionObjectPair(killSpecificService, target));
                    }
                }

                /// <summary>
                /// With no pet household this adds no pet entries at all.
                /// </summary>
                private static void AddPetPoolTypeSpecificInteractions(TownieMaker target, List<InteractionObjectPair> results)
                {
                    Household household = Household.PetHousehold;
                    if (household == null)
                    {
                        return;
                    }

                    // The "kill all" pet entry shows the pet household's current member count.
                    string kIAmAnInvalidPetHouseholdText = string.Format("Kill All PetPool and in PetHousehold (Count: {0})", household.CurrentMembers.Count);
                    SeekAndDestroyParameters type = new SeekAndDestroyParameters(SeekAndDestroyType.AllPetPoolTypes);
                    Definition kAllPetPoolsAndPetHouseholdCount = new Definition(kIAmAnInvalidPetHouseholdText, new string[] { kKillEmAll }, type);
                    results.Add(new InteractionObjectPair(kAllPetPoolsAndPetHouseholdCount, target));

                    Array values = Enum.GetValues(typeof(PetPoolType));
                    // Collects every pooled pet across all pool types, so the pet household
                    // members outside any pool can be found afterwards.
                    List<SimDescription> poolPetsList = new List<SimDescription>();
                    foreach (PetPoolType ppt in values)
                    {
                        if (ppt == PetPoolType.None)
                        {
                            continue;
                        }

                        string petPoolTypeText = ppt.ToString();

                        List<SimDescription> petPool = PetPoolManager.GetPetsByType(ppt);
                        // A pool type with no list from the manager gets neither a whole-pool
                        // entry nor a single-pet entry.
                        if (petPool != null)
                        {
                            string killEntirePetPoolText = string.Format("{0} -- Count: {1}", petPoolTypeText, petPool.Count);
                            type = new SeekAndDestroyParameters(SeekAndDestroyType.SpecificPetPool);
                            type.PetPoolType = ppt;
                            Definition killEntirePetPool = new Definition(killEntirePetPoolText, kKillPetPoolMenuPath, type);
                            results.Add(new InteractionObjectPair(killEntirePetPool, target));

                            poolPetsList.AddRange(petPool);

                            string killSpecificPetFromPoolText = string.Format("{0}...", petPoolTypeText);

                            type = new SeekAndDestroyParameters(SeekAndDestroyType.SpecificPetPoolSim);
                            // The pet list goes in ServicePool because the single-pet picker
                            // shares that field with the service-sim mode.
                            type.ServicePool = petPool;
                            Definition killSpecificPetFromPool = new Definition(killSpecificPetFromPoolText, kKillSpecificPetFromPoolMenuPath, type);
                            results.Add(new InteractionObjectPair(killSpecificPetFromPool, target));
                        }
                    }

                    // Stays null unless some pet household member is in no pool, so the extra
                    // "PetHousehold..." entry appears only when such pets exist.
                    List<SimDescription> remainPetSimsList = null;
                    foreach (SimDescription sim in household.AllSimDescriptions)
                    {
                        if (!Sims3.SimIFace.Lazy.Contains(poolPetsList, sim))
                        {
                            Sims3.SimIFace.Lazy.Add(ref remainPetSimsList, sim);
                        }
                    }

                    if (remainPetSimsList != null)
                    {
                        string[] RemainingPetHouseholdPath = new string[] { kKillEmAll, "PetHousehold..." };

                        type = new SeekAndDestroyParameters(SeekAndDestroyType.SpecificPetInPetHousehold);
                        type.ServicePool = remainPetSimsList;
                        Definition remainingPetHouseHoldSims = new Definition("PetHoushold Member...", RemainingPetHouseholdPath, type);
                        results.Add(new InteractionObjectPair(remainingPetHouseHoldSims, target));
                    }
                }

                /// <summary>
                /// Only the single-sim modes need a picker, each limited to one pick. The three
                /// ServicePool-based modes share one branch.
                /// </summary>
                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<TabInfo> listObjs, out List<HeaderInfo> headers, out int NumSelectableRows)
                {
                    switch (SearchingSeekAndDestroyParameters.SearchingSeekAndDestroy)
                    {
                        case SeekAndDestroyType.SpecificServiceSim:
                        case SeekAndDestroyType.SpecificPetPoolSim:
                        case SeekAndDestroyType.SpecificPetInPetHousehold:
                        {
                            NumSelectableRows = 1;
                            BuildSimPicker(out listObjs, out headers, SearchingSeekAndDestroyParameters.ServicePool);
                            break;
                        }
                        case SeekAndDestroyType.SpecificTownieSim:
                        {
                            NumSelectableRows = 1;
                            BuildSimPicker(out listObjs, out headers, SearchingSeekAndDestroyParameters.TownieHouseholdMembers);
                            break;
                        }
                        // Whole-pool and whole-household modes return null picker data and zero
                        // selectable rows, so no picker is shown for them.
                        default:
                        {
                            listObjs = null;
                            headers = null;
                            NumSelectableRows = 0;
                            break;
                        }
                    }
                }
            }

            /// <summary>
            /// Confirms first, then runs the mode stored in this entry's Definition. It shows a
            /// notification only when the mode ran with valid input.
            /// </summary>
            protected override bool Run()
            {
                if (!TwoButtonDialog.Show(kWarningDialog, "Just Do It", "OMG No!!!"))
                {
                    return false;
                }

                // Starts true. It becomes false for None or unknown modes and when a required
                // target is null. It decides both the notification and the return value.
                bool destroyButDoSomethingThereIsSomethingWrong = true;
                // Null for modes without a picker; only the Specific...Sim modes check it.
                SimDescription sim = GetSelectedObject() as SimDescription;
                Definition def = InteractionDefinition as Definition;
                Service service = null;

                switch (def.SearchingSeekAndDestroyParameters.SearchingSeekAndDestroy)
                {
                    case SeekAndDestroyType.None:
                    {
                        destroyButDoSomethingThereIsSomethingWrong = false;
                        break;
                    }
                    case SeekAndDestroyType.AllServices:
                    {
                        // Empties every service pool at once, not only those listed in the menu.
                        Services.ClearAllServicePools();
                        break;
                    }
                    case SeekAndDestroyType.SpecificService:
                    {
                        service = def.SearchingSeekAndDestroyParameters.Service;
                        if (!ValidateInput(service, kInvalidDestroySpecificService, ref destroyButDoSomethingThereIsSomethingWrong))
                        {
                            break;
                        }

                        // Only the pool stored in this entry is cleared.
                        service.ClearServicePool();
                        break;
                    }
                    case SeekAndDestroyType.SpecificServiceSim:
                    {
                        if (!ValidateInput(sim, kInvalidDestroySpecificServiceSim, ref destroyButDoSomethingThereIsSomethingWrong))
                        {
                            break;
                        }
                        // Disposes the description itself, not just an in-world body, so the sim
                        // is removed for good.
                        sim.Dispose(true, false, false);
                        break;
                    }
                    case SeekAndDestroyType.AllTownies:
                    {
                        List<Household> townieHouseHolds = Household.GetTownieHouseholds();
                        // Each townie household gets its in-world members destroyed before the
                        // household itself.
                        foreach (Household household in townieHouseHolds)
                        {
                            DestroyHousehold(household);
                        }

                        break;
                    }
                    case SeekAndDestroyType.SpecificTownieHousehold:
                    {
                        Household townieHousehold = def.SearchingSeekAndDestroyParameters.TownieHousehold;
                        if (!ValidateInput(townieHousehold, kInvalidDestroyTownieHousehold, ref destroyButDoSomethingThereIsSomethingWrong))
                        {
                            break;
                        }
                        DestroyHousehold(townieHousehold);
                        break;
                    }
                    case SeekAndDestroyType.SpecificTownieSim:
                    {
                        if (!ValidateInput(sim, kInvalidDestroyTownieSim, ref destroyButDoSomethingThereIsSomethingWrong))
                        {
                            break;
                        }
                        sim.Dispose(true, false, false);
                        break;
                    }
                    case SeekAndDestroyType.RemainingSimsOnLot:
                    {
                        // Takes every Sim object found on the maker's lot at this moment, whatever
                        // their household, and disposes each one's description.
                        Sim[] actorsOnLot = Queries.GetObjects<Sim>(Target.LotCurrent);
                        foreach (Sim actor in actorsOnLot)
                        {
                            actor.SimDescription.Dispose(true, false, false);
                        }
                        break;
                    }
                    case SeekAndDestroyType.AllPetPoolTypes:
                    {
                        // Disposes every pool except None. It then destroys the pet household,
                        // calls Simulator.Sleep(0u), and creates a fresh pet household, so a pet
                        // household exists again afterwards.
                        Array values = Enum.GetValues(typeof(PetPoolType));
                        foreach (PetPoolType ppt in values)
                        {
                            if (ppt == PetPoolType.None)
                            {
                                continue;
                            }

                            DisposeOfPetPool(ppt);
                        }

                        DestroyHousehold(Household.PetHousehold);
                        Simulator.Sleep(0u);
                        Household.CreatePetHousehold();
                        break;
                    }
                    case SeekAndDestroyType.SpecificPetPool:
                    {
                        // No null check is needed here, as the stored value is an enum;
                        // DisposeOfPetPool ignores types with no pool.
                        PetPoolType ppt = def.SearchingSeekAndDestroyParameters.PetPoolType;
                        DisposeOfPetPool(ppt);
                        break;
                    }
                    case SeekAndDestroyType.SpecificPetPoolSim:
                    case SeekAndDestroyType.SpecificPetInPetHousehold:
                    {
                        if (ValidateInput(sim, kInvalidDestroySpecificPet, ref destroyButDoSomethingThereIsSomethingWrong))
                        {
                            // The pet's id leaves its pool before the description is disposed.
                            // This mode also covers household pets that were in no pool.
                            PetPoolManager.RemoveIdFromPool(sim.SimDescriptionId);
                            sim.Dispose(true, false, false);
                        }
                        break;
                    }
                    default:
                    {
                        destroyButDoSomethingThereIsSomethingWrong = false;
                        break;
                    }
                }

                // For example, a Specific Townie Sim entry run with no pick leaves the flag false,
                // so no message appears and Run returns false.
                if (destroyButDoSomethingThereIsSomethingWrong)
                {
                    PlumbBob.ForceSelectActor(null);
                    Target.ShowDelayedNotification("Termination Status: Perfect Execution!");
                }

                return destroyButDoSomethingThereIsSomethingWrong;
            }

            /// <summary>
            /// Only the fields that match SearchingSeekAndDestroy are filled in after construction.
            /// The constructor nulls the reference fields, and PetPoolType keeps its default until
            /// SpecificPetPool sets it.
            /// </summary>
            public class SeekAndDestroyParameters
            {
                public Service Service;
                public Household TownieHousehold;
                public List<SimDescription> ServicePool;
                public List<SimDescription> TownieHouseholdMembers;
                public SeekAndDestroyType SearchingSeekAndDestroy;
                public PetPoolType PetPoolType;

                public SeekAndDestroyParameters(SeekAndDestroyType type)
                {
                    Service = null;
                    ServicePool = null;
                    TownieHousehold = null;
                    TownieHouseholdMembers = null;
                    SearchingSeekAndDestroy = type;
                }
            }

            /// <summary>
            /// Destroys each in-world actor of the household, then the household. A null household
            /// returns false and leaves everything alone.
            /// </summary>
            private bool DestroyHousehold(Sims3.Gameplay.CAS.Household household)
            {
                if (household == null)
                {
                    return false;
                }

                List<Sims3.Gameplay.Actors.Sim> svcNpcs = household.AllActors;
                foreach (Sims3.Gameplay.Actors.Sim sim in svcNpcs)
                {
                    sim.Destroy();
                }

                household.Destroy();

                return true;
            }

            /// <summary>
            /// A null value sets success to false and returns false. A non-null value leaves
            /// success unchanged, so an earlier failure is never reset.
            /// </summary>
            private bool ValidateInput(object value, string failureMessage, ref bool success)
            {
                if (value == null)
                {
                    success = false;
                    return false;
                }

                return true;
            }

            /// <summary>
            /// For a pool that exists, disposes each id's description found in the pet household,
            /// skipping ids it cannot find, then destroys the pool itself. An unknown pool type
            /// does nothing.
            /// </summary>
            private void DisposeOfPetPool(PetPoolType petPoolType)
            {
                PetPool pool;
                if (PetPoolManager.TryGetPetPool(petPoolType, out pool))
                {
                    List<ulong> ids = pool.SimDescriptionIds;
                    if (ids != null)
                    {
                        foreach (ulong id in ids)
                        {
                            SimDescription foundSimDescription = Household.PetHousehold.FindMember(id);
                            if (foundSimDescription != null)
                            {
                                foundSimDescription.Dispose(true, false, false);
                            }
                        }
                    }

                    pool.Destroy();
                }
            }
        }

        /// <summary>
        /// Instantiates a chosen pooled, townie or pet sim near the maker, in the maker's room.
        /// </summary>
        private sealed class Summon : ImmediateInteraction<Sim, TownieMaker>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private const string mJigName = "SocialJigOnePerson";
            /// <summary>
            /// A one-person social jig, created out of the world, used only to find a spot for
            /// placement. Cleanup destroys it.
            /// </summary>
            private IGameObject mReservedJig = null;

            protected override bool Run()
            {
                bool success = false;
                SimDescription sim = GetSelectedObject() as SimDescription;
                // The jig is created before the sim check, so Cleanup also runs to remove it when
                // nothing was picked.
                mReservedJig = GlobalFunctions.CreateObjectOutOfWorld(mJigName);
                if (sim != null && mReservedJig != null)
                {
                    Vector3 point = Vector3.Zero;
                    Vector3 facing = Vector3.Zero;

                    // The search starts at the maker's position, prefers empty tiles and requires
                    // the maker's room, so the sim appears beside the object.
                    World.FindGoodLocationParams param = new World.FindGoodLocationParams(Target.Position);
                    param.BooleanConstraints |= FindGoodLocationBooleans.PreferEmptyTiles;
                    param.RequiredRoomID = Target.RoomId;

                    // If no location is found, success stays false and the sim is not
                    // instantiated.
                    if (GlobalFunctions.FindGoodLocation(mReservedJig, param, out point, out facing))
                    {
                        success = true;
                        sim.Instantiate(point);
                    }
                }

                return success;
            }

            /// <summary>
            /// Destroys the jig and clears the reference whether or not Run succeeded, so each run
            /// leaves no jig behind.
            /// </summary>
            public override void Cleanup()
            {
                base.Cleanup();

                if (mReservedJig != null)
                {
                    mReservedJig.Destroy();
                    mReservedJig = null;
                }
            }

            /// <summary>
            /// One Definition per service, townie household or pet pool, each holding the list of
            /// sims its picker offers.
            /// </summary>
            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, TownieMaker, Summon>
            {
                private const string kSummon = "Summon...";

                public string MenuText;
                public string[] MenuPath;
                /// <summary>
                /// The sims this entry's picker offers; set once when the menu is built.
                /// </summary>
                public List<SimDescription> CandidatePicks;

                public Definition()
                {
                }

                public Definition(string menuText, string[] menuPath, List<SimDescription> candidatePicks)
                {
                    MenuText = menuText;
                    MenuPath = menuPath;
                    CandidatePicks = candidatePicks;
                }

                protected override string GetInteractionName(Sim a, TownieMaker target, InteractionObjectPair interaction)
                {
                    return MenuText;
                }

                public override string[] GetPath(bool isFemale)
                {
                    return MenuPath;
                }

                /// <summary>
                /// Always available, since the candidates come from global pools rather than from
                /// the lot.
                /// </summary>
                protected override bool Test(Sim a, TownieMaker target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                private static string[] kMenuPathSummonServices = new string[] { "Summon...", "Service NPCs..." };
                private static string[] kMenuPathSummonTownies = new string[] { "Summon...", "Townies..." };
                private static string[] kMenuPathSummonPetPool = new string[] { "Summon...", "PetPool..." };

                /// <summary>
                /// Builds entries in three groups: non-empty service pools, all townie households,
                /// and pet pools that still have members.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, TownieMaker target, List<InteractionObjectPair> results)
                {
                    foreach (Service service in GetModifiableServices())
                    {
                        string serviceNamePlus = string.Format("{0}...", Sims3.Gameplay.Core.Cheats.LocalizeString(service.ServiceType.ToString(), new object[0]));

                        // A new list is built from the service pool, so the picker shows its
                        // members as they were when the menu opened.
                        Definition summonServiceNPC = new Definition(serviceNamePlus, kMenuPathSummonServices, new List<SimDescription>(service.Pool));
                        results.Add(new InteractionObjectPair(summonServiceNPC, target));
                    }

                    foreach (Household household in Household.GetTownieHouseholds())
                    {
                        string householdNamePlus = string.Format("{0}...", household.Name);

                        Definition summonTownie = new Definition(householdNamePlus, kMenuPathSummonTownies, household.AllSimDescriptions);
                        results.Add(new InteractionObjectPair(summonTownie, target));
                    }

                    Household petHousehold = Household.PetHousehold;
                    if (petHousehold != null)
                    {
                        // Only pool ids that resolve to a member of the pet household count. A
                        // pool with no such member gets no entry, so empty pet pools are not
                        // listed.
                        foreach (PetPoolType ppt in Enum.GetValues(typeof(PetPoolType)))
                        {
                            if (ppt == PetPoolType.None)
                            {
                                continue;
                            }

                            PetPool pool;
                            if (PetPoolManager.TryGetPetPool(ppt, out pool))
                            {
                                List<SimDescription> sims = new List<SimDescription>();
                                foreach (ulong id in pool.SimDescriptionIds)
                                {
                                    SimDescription sim = petHousehold.FindMember(id);
                                    if (sim != null)
                                    {
                                        sims.Add(sim);
                                    }
                                }

                                if (sims.Count > 0)
                                {
                                    string petPoolNamePlus = string.Format("{0}...", ppt.ToString());

                                    Definition summonPetPool = new Definition(petPoolNamePlus, kMenuPathSummonPetPool, sims);
                                    results.Add(new InteractionObjectPair(summonPetPool, target));
                                }
                            }
                        }
                    }
                }
                /// <summary>
                /// Exactly one sim may be picked from the entry's stored candidates.
                /// </summary>
                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<TabInfo> listObjs, out List<HeaderInfo> headers, out int NumSelectableRows)
                {
                    NumSelectableRows = 1;
                    BuildSimPicker(out listObjs, out headers, CandidatePicks);
                }
            }
        }

        /// <summary>
        /// Removes the in-world bodies of the picked sims on the lot and keeps their descriptions.
        /// </summary>
        private sealed class Unsummon : ImmediateInteraction<Sim, TownieMaker>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// The text stresses that only bodies are destroyed, so pool and household membership
            /// stays as it was.
            /// </summary>
            private const string kSuccessText = "All sims on the lot have been destroyed. If they had valid services or were townies, they maintain their status.";

            protected override bool Run()
            {
                if ((SelectedObjects != null) && (SelectedObjects.Count > 0))
                {
                    foreach (object selected in SelectedObjects)
                    {
                        SimDescription sim = selected as SimDescription;
                        if (sim != null)
                        {
                            // CreatedSim is destroyed but the SimDescription is not disposed,
                            // which is what lets a summoned sim go back to its pool or household.
                            sim.CreatedSim.Destroy();
                        }
                    }

                    Target.ShowDelayedNotification(kSuccessText);
                    PlumbBob.ForceSelectActor(null);
                    return true;
                }

                return false;
            }

            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, TownieMaker, Unsummon>
            {
                protected override string GetInteractionName(Sim a, TownieMaker target, InteractionObjectPair interaction)
                {
                    return "Unsummon...";
                }

                protected override bool Test(Sim a, TownieMaker target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Offered only when some actor stands on the maker's lot.
                    return target.IsSomeSimOnLot();
                }

                /// <summary>
                /// Allows up to eight picks among all actors on the lot, not only sims from pools
                /// or households.
                /// </summary>
                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<TabInfo> listObjs, out List<HeaderInfo> headers, out int NumSelectableRows)
                {
                    NumSelectableRows = 8;
                    List<Sim> sims = new System.Collections.Generic.List<Sim>(parameters.Target.LotCurrent.GetAllActors());
                    BuildSimPicker(out listObjs, out headers, sims);
                }
            }
        }
    }
}

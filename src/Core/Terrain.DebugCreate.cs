/*
 * Adds debug "create" interactions that spawn objects, insects, spirits and playable sims at the
 * point the user clicked. Each nested interaction pairs a Definition, which supplies the menu
 * name, menu path and availability test, with a Run that does the spawning at the recorded hit
 * point. Where there are several variants (insect type, hidden flag, age and gender, male or
 * female), AddInteractions expands the registered Singleton into one definition per variant, and
 * Run casts InteractionDefinition back to read the chosen variant. The sound box and weather
 * machine do no spawning of their own: they build a CreateObject definition with a fixed instance
 * string and then create, initialize and run that nested interaction with the saved hit. The alien
 * and Frankenstein paths place the new sim near the hit only if a good location is found, and
 * destroy it otherwise.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Insect;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Scenarios;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.RouteDestinations;
using Sims3.UI;
using Responder = Sims3.Gameplay.UI.Responder;

namespace Sims3.Gameplay.Core
{
	public partial class Terrain : GameObject, ICanHaveInvalidObjectId
    {
        /// <summary>
        /// Spawns an insect of a chosen type at the clicked point, with one menu entry for each
        /// insect type known to InsectData.sData.
        /// </summary>
        private sealed class Debug_CreateInsect : ImmediateInteractionGameObjectHit<Sim, Terrain>
        {
            [DoesntRequireTuning]
            private sealed class Definition
                : ActorlessInteractionDefinition<Sim, Terrain, Debug_CreateInsect>
            {
                /// <summary>
                /// Insect type this definition stands for. The Singleton keeps the default value,
                /// and only the definitions built in AddInteractions carry a type taken from the
                /// table.
                /// </summary>
                public InsectType mType;

                public Definition()
                {
                }

                /// <summary>
                /// Used by AddInteractions to make one definition for each insect type.
                /// </summary>
                public Definition(InsectType type)
                {
                    this.mType = type;
                }

                protected override string GetInteractionName(Sim a, Terrain target, InteractionObjectPair interaction)
                {
                    // Indexing sData requires mType to be a key of the table. Definitions built in
                    // AddInteractions meet this because their types come from the table's own
                    // keys.
                    InsectData insectData = InsectData.sData[mType];
                    return Localization.LocalizeString(insectData.Name, new object[0]);
                }

                protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                /// <summary>
                /// Replaces the single registered entry with one pair for each key in
                /// InsectData.sData, so the menu lists every known type. The incoming iop itself is
                /// not added to results.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Terrain target, List<InteractionObjectPair> results)
                {
                    foreach (InsectType insectType in InsectData.sData.Keys)
                    {
                        results.Add(new InteractionObjectPair(new Debug_CreateInsect.Definition(insectType), target));
                    }
                }

                /// <summary>
                /// Builds a three-level menu path: the create root, an "Insect..." submenu, then a
                /// group chosen by the runtime class of the type's data. For example, a type whose
                /// data is a BeetleData lands under "Beetle...". The checks run in order and the
                /// first matching class wins; data matching none of the four classes goes under
                /// "Other...".
                /// </summary>
                public override string[] GetPath(bool isFemale)
                {
                    string insectGroupName;

                    InsectData insectData = InsectData.sData[mType];

                    if (insectData is ButterflyData)
                    {
                        insectGroupName = "Butterfly...";
                    }
                    else if (insectData is BeetleData)
                    {
                        insectGroupName = "Beetle...";
                    }
                    else if (insectData is GlowBugData)
                    {
                        insectGroupName = "Glow Bug...";
                    }
                    else if (insectData is NaniteData)
                    {
                        insectGroupName = "Nanite...";
                    }
                    else
                    {
                        insectGroupName = "Other...";
                    }

                    return new string[] { kCreateName, "Insect...", insectGroupName };
                }
            }

            public static readonly InteractionDefinition Singleton = new Debug_CreateInsect.Definition();

            protected override bool Run()
            {
                // Reads back the definition that produced this instance to get the insect type
                // picked from the menu.
                Debug_CreateInsect.Definition ownDefinition = InteractionDefinition as Debug_CreateInsect.Definition;

                InsectInitParameters insectInitParameters = new InsectInitParameters(ownDefinition.mType);
                // Created out of world so that the position can be set before AddToWorld makes the
                // object appear. The init parameters carry the chosen insect type.
                IGameObject insect = GlobalFunctions.CreateObjectOutOfWorld("InsectJig", null, insectInitParameters);
                // Hit.mPoint is the location the user clicked.
                insect.SetPosition(base.Hit.mPoint);
                insect.AddToWorld();

                return true;
            }
        }

        private sealed partial class CreateObject 
			: ImmediateInteraction<IActor, IGameObject>
        {
            public sealed partial class Definition : ActorlessInteractionDefinition<IActor, IGameObject, CreateObject>
            {
                /// <summary>
                /// A null Instance means the plain registered definition, which gets a generic
                /// label. Definitions made in AddInteractions show their instance string as the
                /// menu name.
                /// </summary>
                protected override string GetInteractionName(IActor a, IGameObject target, InteractionObjectPair interaction)
                {
                    if (Instance == null)
                    {
                        return "Create Object";
                    }

                    return Instance;
                }

                protected override bool Test(IActor a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                /// <summary>
                /// The plain definition keeps the base path. Named instances are grouped under the
                /// create root, then "Object...".
                /// </summary>
                public override string[] GetPath(bool isFemale)
                {
                    if (Instance == null)
                    {
                        return base.GetPath(isFemale);
                    }
                    return new string[] { kCreateName, "Object..." };
                }

                /// <summary>
                /// Keeps whatever the base call adds, then appends one definition for each string
                /// in sMedatorInstances, named by that string. An empty collection adds nothing
                /// beyond the base entries.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, IActor actor, IGameObject target, List<InteractionObjectPair> results)
                {
                    base.AddInteractions(iop, actor, target, results);
					foreach (string str in sMedatorInstances)
					{
						Definition definition = new Definition();
						definition.Instance = str;
						results.Add(new InteractionObjectPair(definition, target));
					}
                }
            }
        }

        /// <summary>
        /// Creates the debug sound box by running a nested CreateObject interaction with a fixed
        /// instance string at the clicked point.
        /// </summary>
        private sealed class CreateDebugSoundBox : ImmediateInteraction<IActor, IGameObject>
        {
            [DoesntRequireTuning]
            private sealed class Definition
                : ActorlessInteractionDefinition<IActor, IGameObject, CreateDebugSoundBox>
            {
                protected override string GetInteractionName(IActor a, IGameObject target, InteractionObjectPair interaction)
                {
                    return "Debug Sound Box";
                }

                protected override bool Test(IActor a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                public override string[] GetPath(bool isFemale)
                {
                    return Terrain.kCreatePath;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Saved in Init because Run builds a second interaction that needs the same hit.
            /// </summary>
            private GameObjectHit mHit;

            public override void Init(ref InteractionInstanceParameters parameters)
            {
                base.Init(ref parameters);
                // Stored after base.Init has run, so that Run can hand the hit to the nested
                // interaction.
                mHit = parameters.Hit;
            }

            protected override bool Run()
            {
                // Built on the spot rather than taken from CreateObject's menu entries. The
                // Instance string is the only thing that tells CreateObject what to make.
                CreateObject.Definition DEFINITION = new CreateObject.Definition();
                DEFINITION.Instance = "firePitValue,BaseGame,Sims3.Gameplay.Objects.DebugGameplay.DebugSoundBox";

                // Starts from this interaction's own parameters, so the actor and target carry
                // over to the nested instance.
                InteractionInstanceParameters interactionParameters = GetInteractionParameters();

                InteractionInstance interactionInstance = InteractionUtil.CreateInstance(interactionParameters, DEFINITION);

                // Before Init, the parameters are repointed at the new instance's object pair and
                // the saved hit. Without this, the nested instance would be initialized with this
                // interaction's pair instead of the CreateObject one.
                interactionParameters.SetInteractionObjectPair(interactionInstance.InteractionObjectPair);
                interactionParameters.SetHit(ref mHit);

                interactionInstance.Init(ref interactionParameters);

                // The nested interaction's result becomes this interaction's result.
                return interactionInstance.RunInteraction();
            }
        }

        /// <summary>
        /// Same steps as CreateDebugSoundBox; only the menu name and the instance string passed to
        /// CreateObject differ.
        /// </summary>
        private sealed class CreateDebugWeatherMachine : ImmediateInteraction<IActor, IGameObject>
        {
            [DoesntRequireTuning]
            private sealed class Definition
                : ActorlessInteractionDefinition<IActor, IGameObject, CreateDebugWeatherMachine>
            {
                protected override string GetInteractionName(IActor a, IGameObject target, InteractionObjectPair interaction)
                {
                    return "Debug Weather Machine";
                }

                protected override bool Test(IActor a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                public override string[] GetPath(bool isFemale)
                {
                    return Terrain.kCreatePath;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Saved in Init for the nested CreateObject instance built in Run.
            /// </summary>
            private GameObjectHit mHit;

            public override void Init(ref InteractionInstanceParameters parameters)
            {
                base.Init(ref parameters);
                mHit = parameters.Hit;
            }

            protected override bool Run()
            {
                // The instance string selects what the nested CreateObject interaction creates.
                CreateObject.Definition DEFINITION = new CreateObject.Definition();
                DEFINITION.Instance = "fireHydrant,BaseGame,Sims3.Gameplay.Objects.DebugGameplay.DebugWeatherMachine";

                InteractionInstanceParameters interactionParameters = GetInteractionParameters();

                InteractionInstance interactionInstance = InteractionUtil.CreateInstance(interactionParameters, DEFINITION);

                // The object pair and hit are repointed before Init, in the same order as in the
                // sound box.
                interactionParameters.SetInteractionObjectPair(interactionInstance.InteractionObjectPair);
                interactionParameters.SetHit(ref mHit);

                interactionInstance.Init(ref interactionParameters);

                return interactionInstance.RunInteraction();
            }
        }

        /// <summary>
        /// Places a TownieMaker object at the clicked terrain point.
        /// </summary>
        public class CreateTownieMakerObject : ImmediateInteraction<Sim, Terrain>
        {
            [DoesntRequireTuning]
            private class Definition : ActorlessInteractionDefinition<Sim, Terrain, CreateTownieMakerObject>, IUsableDuringFire, IUsableDuringBirthSequence
            {
                protected override string GetInteractionName(Sim actor, Terrain target, InteractionObjectPair iop)
                {
                    return LocalizeString("CreateTownieMakerObject", new object[0]);
                }

                public override string[] GetPath(bool isFemale)
                {
                    return Terrain.kCreatePath;
                }

                protected override bool Test(Sim actor, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                /// <summary>
                /// Parameter-level test that fails with GenericFail for any hit other than generic
                /// terrain, so the interaction can start only from a plain terrain click.
                /// </summary>
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    GameObjectHitType type = parameters.Hit.mType;
                    if (type == GameObjectHitType.GenericTerrain)
                    {
                        return InteractionTestResult.Pass;
                    }
                    return InteractionTestResult.GenericFail;
                }
            }

            /// <summary>
            /// Prefixes the name with the terrain key and a colon. For example,
            /// "CreateTownieMakerObject" becomes
            /// "Gameplay/Core/Terrain/CreateTownieMakerObject:CreateTownieMakerObject". The prefix
            /// is written out here instead of reading sLocalizationKey.
            /// </summary>
            private static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString("Gameplay/Core/Terrain/CreateTownieMakerObject:" + name, parameters);
            }

            private const string sLocalizationKey = "Gameplay/Core/Terrain/CreateTownieMakerObject";

            /// <summary>
            /// Clicked point captured in Init. It is used both for the lot lookup and as the spawn
            /// position.
            /// </summary>
            public Vector3 Destination;

            public static readonly InteractionDefinition Singleton = new CreateTownieMakerObject.Definition();

            public override void Init(ref InteractionInstanceParameters parameters)
            {
                // Taken from the hit before base.Init runs.
                Destination = parameters.Hit.mPoint;
                base.Init(ref parameters);
            }

            public override bool Test()
            {
                return true;
            }

            protected override bool Run()
            {
                // Starts as Invalid. GetLotLocation fills it in for Destination, and its level is
                // then passed to CreateObject as the floor.
                LotLocation lotLocation = LotLocation.Invalid;
                World.GetLotLocation(Destination, ref lotLocation);
                // Created facing Vector3.UnitZ. The as-cast yields null if nothing is created or
                // the result is not a GameObject, and Run then returns false.
                GameObject gameObject = GlobalFunctions.CreateObject("TownieMaker", Destination, (int)lotLocation.mLevel, Vector3.UnitZ) as GameObject;
                if (gameObject != null)
                {
                    // Sets the exact clicked point again after creation.
                    gameObject.SetPosition(Destination);
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Puts an indoor trash pile at the clicked terrain point.
        /// </summary>
        public class AddTrashPile : ImmediateInteractionGameObjectHit<IActor, IGameObject>
        {
            [DoesntRequireTuning]
            private class Definition : ActorlessInteractionDefinition<IActor, IGameObject, AddTrashPile>
            {
                protected override string GetInteractionName(IActor a, IGameObject target, InteractionObjectPair interaction)
                {
                    return "Trash";
                }

                public override string[] GetPath(bool isFemale)
                {
                    return Terrain.kCreatePath;
                }

                /// <summary>
                /// Rejects any hit other than generic terrain before deferring to the base test.
                /// </summary>
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (parameters.Hit.mType != GameObjectHitType.GenericTerrain)
                    {
                        return InteractionTestResult.GenericFail;
                    }

                    return base.Test(ref parameters, ref greyedOutTooltipCallback);
                }

                protected override bool Test(IActor a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                // Created out of world, then positioned at the hit and added, so the pile first
                // appears at its final spot.
                TrashPile trash = GlobalFunctions.CreateObjectOutOfWorld("TrashPileIndoor") as TrashPile;
                Vector3 setPos = Hit.mPoint;
                trash.SetPosition(setPos);
                trash.AddToWorld();
                return true;
            }
        }

        /// <summary>
        /// Spawns a spirit on the actor's current lot, either revealed or hidden, and moves it to
        /// the clicked point.
        /// </summary>
        private sealed class CreateSpirit
            : ImmediateInteractionGameObjectHit<Sim, IGameObject>
        {
            [DoesntRequireTuning]
            private sealed class Definition
                : ImmediateInteractionDefinition<Sim, IGameObject, CreateSpirit>
            {
                /// <summary>
                /// Defaults seen only by the Singleton: empty text, a null path and not hidden. The
                /// real values come from the three-argument constructor.
                /// </summary>
                public string MenuText = string.Empty;
                public string[] MenuPath;
                public bool SetHidden = false;

                public Definition()
                {
                }

                public Definition(string text, string[] path, bool setHidden)
                {
                    MenuText = text;
                    MenuPath = path;
                    SetHidden = setHidden;
                }

                public override string[] GetPath(bool isFemale)
                {
                    return MenuPath;
                }

                /// <summary>
                /// Adds exactly two entries under the same create submenu: first the revealed one
                /// with SetHidden false, then the hidden one with SetHidden true. Both target
                /// iop.Target.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, IGameObject target, List<InteractionObjectPair> results)
                {
                    results.Add(new InteractionObjectPair(
                        new Definition(
                            Localization.LocalizeString("Gameplay/Objects/Spawners/Spirit:DebugCreateSpiritRevealed"),
                            new string[] { kCreateName, Localization.LocalizeString("Gameplay/Objects/Spawners/Spirit:DebugCreateSpirit") },
                            false
                        ),
                        iop.Target
                    ));

                    results.Add(new InteractionObjectPair(
                        new Definition(
                            Localization.LocalizeString("Gameplay/Objects/Spawners/Spirit:DebugCreateSpiritHidden"),
                            new string[] { kCreateName, Localization.LocalizeString("Gameplay/Objects/Spawners/Spirit:DebugCreateSpirit") },
                            true
                        ),
                        iop.Target
                    ));
                }

                protected override string GetInteractionName(Sim actor, IGameObject target, InteractionObjectPair iop)
                {
                    return MenuText;
                }

                protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            public static readonly InteractionDefinition Singleton = new CreateSpirit.Definition();

            protected override bool Run()
            {
                // Recovers the menu entry's SetHidden flag.
                CreateSpirit.Definition ownDefinition = InteractionDefinition as CreateSpirit.Definition;

                ISpirit spirit;
                // Makes the spirit for the actor's current lot with the chosen hidden flag. If the
                // out value comes back null, nothing is positioned, but Run still returns true.
                SpiritMaker.MakeSpirit(Actor.LotCurrent, ownDefinition.SetHidden, out spirit);
                if (spirit != null)
                {
                    spirit.SetPosition(Hit.mPoint);
                }

                return true;
            }
        }

        /// <summary>
        /// Creates a young adult male sim named with the reaper name strings, puts him in the
        /// selected household and dresses him in a reaper outfit.
        /// </summary>
        private sealed class DEBUG_CreatePlayableReaper
            : ImmediateInteractionGameObjectHit<IActor, IGameObject>
        {
            [DoesntRequireTuning]
            private sealed class Definition
                : ActorlessInteractionDefinition<IActor, IGameObject, DEBUG_CreatePlayableReaper>
            {
                protected override string GetInteractionName(IActor a, IGameObject target, InteractionObjectPair interaction)
                {
                    return "Playable Reaper";
                }

                public override string[] GetPath(bool isFemale)
                {
                    return Terrain.kCreatePath;
                }

                protected override bool Test(IActor a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            public static readonly InteractionDefinition Singleton = new DEBUG_CreatePlayableReaper.Definition();

            protected override bool Run()
            {
                // Normalize runs before the fields are set, so the age, gender and names assigned
                // below are the values that end up in the spec.
                SimUtils.SimCreationSpec simCreationSpec = new SimUtils.SimCreationSpec();

                simCreationSpec.Normalize();
                simCreationSpec.Age = CASAgeGenderFlags.YoungAdult;
                simCreationSpec.Gender = CASAgeGenderFlags.Male;
                simCreationSpec.GivenName = StringTable.GetLocalizedString("Gameplay/SimNames/Custom:GrimReaperFirstName");
                simCreationSpec.FamilyName = StringTable.GetLocalizedString("Gameplay/SimNames/Custom:GrimReaperLastName");

                SimDescription simDescription = simCreationSpec.Instantiate();
                // Added to the household of the currently selected sim, PlumbBob.SelectedActor,
                // not the interaction's actor.
                PlumbBob.SelectedActor.Household.Add(simDescription);

                // Placed directly at the clicked point, with no good-location search.
                Sim sim = simDescription.Instantiate(Hit.mPoint);

                // The outfit is built from key "YmDeath" index 0, run through a compressing
                // SimBuilder and cached under a name. The cached key then becomes the outfit that
                // is actually added.
                ResourceKey key = ResourceKey.CreateOutfitKey("YmDeath", 0u);
                SimOutfit simOutfit = new SimOutfit(key);

                SimBuilder simBuilder = new SimBuilder();
                simBuilder.UseCompression = true;

                OutfitUtils.SetOutfit(simBuilder, simOutfit, null);
                ResourceKey resourceKey = simBuilder.CacheOutfit("DEBUG_CreatePlayableReaper");
                SimOutfit outfit = new SimOutfit(resourceKey);

                // The rebuilt outfit goes into the Everyday category, which the switch below then
                // applies.
                simDescription.AddOutfit(outfit, OutfitCategories.Everyday, true);

                // Start, Wait, ChangeOutfit and Dispose, in that order, switch the live sim to
                // Everyday outfit index 0 so that the new look shows right away.
                Sim.SwitchOutfitHelper switchOutfitHelper = new Sim.SwitchOutfitHelper(sim, OutfitCategories.Everyday, 0);
                switchOutfitHelper.Start();
                switchOutfitHelper.Wait(false);
                switchOutfitHelper.ChangeOutfit();
                switchOutfitHelper.Dispose();

                // Notifies the HUD, if one exists, so that it picks up the sim's changed
                // appearance.
                HudModel hudModel = (HudModel)Responder.Instance.HudModel;
                if (hudModel != null)
                {
                    hudModel.OnSimAppearanceChanged(sim.ObjectId);
                }

                // A one-shot smoke effect at the pelvis joint, fired once the outfit is in place.
                VisualEffect.FireOneShotEffect("reaperSmokeConstant", sim, Sim.FXJoints.Pelvis, VisualEffect.TransitionType.HardTransition);

                return true;
            }
        }

        private sealed partial class DEBUG_CreatePlayableAlien
            : InteractionGameObjectHit<Sim, IGameObject>
        {
            [DoesntRequireTuning]
            private sealed partial class Definition
                : InteractionDefinition<Sim, IGameObject, DEBUG_CreatePlayableAlien>
            {
                /// <summary>
                /// Both flags are None on the Singleton. Menu entries carry real values through the
                /// two-argument constructor.
                /// </summary>
                public CASAgeGenderFlags Gender = CASAgeGenderFlags.None;
                public CASAgeGenderFlags Age = CASAgeGenderFlags.None;

                public Definition()
                {
                }

                public Definition(CASAgeGenderFlags age, CASAgeGenderFlags gender)
                {
                    Age = age;
                    Gender = gender;
                }

                /// <summary>
                /// Path: the create root, the localized "create alien" label plus an ellipsis, then
                /// the age flag's name looked up under UI/Feedback/CAS. For example, Age YoungAdult
                /// gives the key "UI/Feedback/CAS:YoungAdult".
                /// </summary>
                public override string[] GetPath(bool isFemale)
                {
                    string str = Localization.LocalizeString("Gameplay/Core/Terrain/DebugCreateAlien:CreateAlien") + Localization.Ellipsis;
                    string str2 = Localization.LocalizeString("UI/Feedback/CAS:" + Age);
                    return new string[] { Terrain.kCreateName, str, str2 };
                }

                protected override string GetInteractionName(Sim actor, IGameObject target, InteractionObjectPair iop)
                {
                    // The entry name is the gender flag's name, localized under the CAS basics
                    // tooltip keys.
                    return Localization.LocalizeString("Ui/Tooltip/CAS/Basics:" + Gender);
                }

                protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Offered only while the actor's household can take another human.
                    return a.Household.CanAddSpeciesToHousehold(CASAgeGenderFlags.Human);
                }
            }

            public static readonly InteractionDefinition Singleton = new DEBUG_CreatePlayableAlien.Definition();

            protected override bool Run()
            {
                Definition definition = InteractionDefinition as Definition;

                // The alien is made for the actor's home world with the definition's age and
                // gender, then joins the actor's household before it is instantiated.
                SimDescription simDescription = Genetics.MakeAlien(definition.Age, definition.Gender, Actor.SimDescription.HomeWorld, 1f, true);
                Actor.Household.Add(simDescription);
                // Instantiated out of world, so the sim is seen only once a good location has been
                // found.
                Sim sim = simDescription.Instantiate(Vector3.OutOfWorld);
                if (sim != null)
                {
                    Vector3 location;
                    Vector3 forward;
                    // Searches for a valid spot around the clicked point. On success the sim is
                    // positioned, turned and dressed in Everyday outfit 0; otherwise the sim
                    // object is destroyed.
                    if (GlobalFunctions.FindGoodLocation(sim, new World.FindGoodLocationParams(Hit.mPoint), out location, out forward))
                    {
                        sim.SetPosition(location);
                        sim.SetForward(forward);
                        sim.SwitchToOutfitWithoutSpin(OutfitCategories.Everyday, 0);
                    }
                    else
                    {
                        sim.Destroy();
                    }
                }
                // Returns true whether or not placement succeeded.
                return true;
            }
        }

        private sealed class DEBUG_CreatePlayableFrankenstein
            : InteractionGameObjectHit<Sim, IGameObject>
        {
            [DoesntRequireTuning]
            private sealed class Definition
                : InteractionDefinition<Sim, IGameObject, DEBUG_CreatePlayableFrankenstein>
            {
                /// <summary>
                /// Null on the Singleton. The two-entry constructor supplies the shared create
                /// submenu path.
                /// </summary>
                public string[] MenuPath;
                public bool IsMale;
                public string MenuText = string.Empty;

                public Definition()
                {
                }

                public Definition(string text, string[] path, bool isMale)
                {
                    MenuText = text;
                    MenuPath = path;
                    IsMale = isMale;
                }

                public override string[] GetPath(bool isFemale)
                {
                    return MenuPath;
                }

                protected override string GetInteractionName(Sim actor, IGameObject target, InteractionObjectPair iop)
                {
                    return MenuText;
                }

                protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a.Household.CanAddSpeciesToHousehold(CASAgeGenderFlags.Human);
                }

                /// <summary>
                /// Adds a male entry, then a female entry, under the same submenu. IsMale is the
                /// only value Run reads from them.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, IGameObject target, List<InteractionObjectPair> results)
                {
                    results.Add(new InteractionObjectPair(new Definition(
                        Localization.LocalizeString("Gameplay/Core/Terrain:CreateSimBotMale"),
                        new string[] { kCreateName, Localization.LocalizeString("Gameplay/Core/Terrain:DebugCreatePlayableFrankenstein") },
                        true), iop.Target));
                    results.Add(new InteractionObjectPair(new Definition(
                        Localization.LocalizeString("Gameplay/Core/Terrain:CreateSimBotFemale"),
                        new string[] { kCreateName, Localization.LocalizeString("Gameplay/Core/Terrain:DebugCreatePlayableFrankenstein") },
                        false), iop.Target));
                }
            }

            public static readonly InteractionDefinition Singleton = new DEBUG_CreatePlayableFrankenstein.Definition();

            protected override bool Run()
            {
                DEBUG_CreatePlayableFrankenstein.Definition ownDefinition = InteractionDefinition as DEBUG_CreatePlayableFrankenstein.Definition;

                // IsMale chooses between the Male and Female flags passed to CreateFrankenStein
                // along with the actor.
                Sim frank = OccultFrankenstein.CreateFrankenStein(Actor, ownDefinition.IsMale ? CASAgeGenderFlags.Male : CASAgeGenderFlags.Female);
                if (frank != null)
                {
                    Vector3 location;
                    Vector3 forward;
                    // Searches for a valid spot around the clicked point. Only after placement
                    // succeeds is the sim passed to AdoptFrankenSim with the actor; otherwise the
                    // sim is destroyed and never adopted.
                    if (GlobalFunctions.FindGoodLocation(frank, new World.FindGoodLocationParams(Hit.mPoint), out location, out forward))
                    {
                        frank.SetPosition(location);
                        frank.SetForward(forward);
                        OccultFrankenstein.AdoptFrankenSim(Actor, frank);
                    }
                    else
                    {
                        frank.Destroy();
                    }
                }

                // Returns true even when creation or placement failed.
                return true;
            }
        }
    }
}

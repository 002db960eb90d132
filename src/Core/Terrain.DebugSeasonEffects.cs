/*
 * Debug cheat interactions on the terrain, listed under a seasons path or an island path. They let
 * a player override wind intensity, snow level, tree cycling, pond freezing and weather
 * availability, spawn distant lightning, place a skating jig on water, start a mascot or lecture
 * situation, or spawn boats and houseboats at the clicked point. Most definitions use
 * AddInteractions to expand one registered Singleton into one menu entry per option, with the
 * chosen value stored on each definition. Run then reads that value back from
 * InteractionDefinition. Nearly every action goes through static SeasonsManager calls, so these
 * entries share that global debug state rather than holding any of their own.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Island;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using System;
using System.Collections.Generic;

namespace Sims3.Gameplay.Core
{
    public partial class Terrain : GameObject, ICanHaveInvalidObjectId
    {
        private partial class DEBUG_ChangeWindIntensity : ImmediateInteractionGameObjectHit<IActor, IGameObject>
        {
            private sealed partial class Definition : ActorlessInteractionDefinition<Sim, IGameObject, DEBUG_ChangeWindIntensity>
            {
                /// <summary>
                /// Starts at the cast -1 value, which is also what the clear-override entry
                /// carries. Entries built for real intensities replace it with an Enum.GetValues
                /// member.
                /// </summary>
                public WindIntensity mWindIntensity = (WindIntensity)(-1);

                /// <summary>
                /// Visibility depends on whether an override is active. With the
                /// WindIntensityOverride flag set, every entry shows, and the entry matching
                /// SeasonsManager.DebugWindIntensity is greyed out. Without the flag, only the
                /// override entries show and the clear entry is hidden.
                /// </summary>
                protected override bool Test(Sim actor, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!SeasonsManager.Enabled)
                        return false;
                    if (SeasonsManager.Debug_HasFlags(SeasonsDebugFlag.WindIntensityOverride))
                    {
                        // For example, if the override is active at some intensity X, the entry
                        // built for X is greyed with the current-intensity tooltip, and the clear
                        // entry stays selectable.
                        if (this.mOverride && this.mWindIntensity == SeasonsManager.DebugWindIntensity)
                        {
                            greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(SeasonsManager.LocalizeInteraction("DebugChangeWindIntensity", "CurrentIntensity", new object[] { }));
                            return false;
                        }
                    }
                    else if (!this.mOverride)
                        return false;
                    // Reached for override entries while no override is active, and for every
                    // non-matching entry while one is.
                    return true;
                }

                /// <summary>
                /// Each generated entry returns the same two-level path, so all of them group under
                /// one submenu.
                /// </summary>
                public override string[] GetPath(bool isFemale)
                {
                    return new string[2] { Cheats.LocalizeString("SeasonsPath", new object[0]), SeasonsManager.LocalizeInteraction("DebugChangeWindIntensity", "ChangeWindIntensity", new object[] { })};
                }

                /// <summary>
                /// Override entries show the localized intensity. The single clear entry shows the
                /// clear-override label instead.
                /// </summary>
                protected override string GetInteractionName(Sim actor, IGameObject target, InteractionObjectPair iop)
                {
                    if (this.mOverride)
                    {
                        return SeasonsManager.LocalizeWindIntensity(this.mWindIntensity);
                    }
                    else
                    {
                        return SeasonsManager.LocalizeInteraction("DebugChangeWindIntensity", "ClearOverride", new object[] { });
                    }
                }

                /// <summary>
                /// Adds one override entry per WindIntensity enum value, then exactly one clear
                /// entry last. The menu therefore always has the enum count plus one entries before
                /// Test filters them.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, IGameObject target, List<InteractionObjectPair> results)
                {
                    foreach (WindIntensity windIntensity in Enum.GetValues(typeof(WindIntensity)))
                    {
                        Definition def = new Definition();
                        def.mOverride = true;
                        def.mWindIntensity = windIntensity;
                        results.Add(new InteractionObjectPair(def, target));
                    }
                    {
                        // The clear entry is built in its own block so it is added once, not once
                        // per loop pass.
                        Definition def = new Definition();
                        def.mOverride = false;
                        def.mWindIntensity = (WindIntensity)(-1);
                        results.Add(new InteractionObjectPair(def, target));
                    }
                }
            }
        }

        private class DEBUG_SetSnowLevel : ImmediateInteractionGameObjectHit<IActor, IGameObject>
        {
            /// <summary>
            /// Registered definition used only as a template. Its mSnowLevel is default(SnowLevel),
            /// and AddInteractions replaces it with one definition per level.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new DEBUG_SetSnowLevel.Definition();

            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, IGameObject, DEBUG_SetSnowLevel>
            {
                /// <summary>
                /// Set per generated entry. Run reads it back through InteractionDefinition, so the
                /// value the player picked travels on the definition, not the instance.
                /// </summary>
                public SnowLevel mSnowLevel;

                protected override bool Test(Sim actor, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!SeasonsManager.Enabled)
                        return false;
                    return true;
                }

                public override string[] GetPath(bool isFemale)
                {
                    return new string[2] { Cheats.LocalizeString("SeasonsPath", new object[0]), SeasonsManager.LocalizeInteraction("DebugSetSnowLevel", "SetSnowLevel", new object[] { }) };
                }

                protected override string GetInteractionName(Sim actor, IGameObject target, InteractionObjectPair iop)
                {
                    return SeasonsManager.LocalizeSnowLevel(this.mSnowLevel);
                }

                /// <summary>
                /// Produces one entry per SnowLevel enum value, each named by LocalizeSnowLevel, so
                /// adding an enum member adds a menu entry.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, IGameObject target, List<InteractionObjectPair> results)
                {
                    foreach (SnowLevel snowLevel in Enum.GetValues(typeof(SnowLevel)))
                    {
                        Definition def = new Definition();
                        def.mSnowLevel = snowLevel;
                        results.Add(new InteractionObjectPair(def, target));
                    }
                }
            }

            protected override bool Run()
            {
                // The cast succeeds because the running definition is one built by AddInteractions
                // or the Singleton, both of this nested Definition type.
                DEBUG_SetSnowLevel.Definition def = InteractionDefinition as DEBUG_SetSnowLevel.Definition;
                SeasonsManager.Debug_SetSnowLevel(def.mSnowLevel);
                return true;
            }

        }

        private class DEBUG_TreeCycle : ImmediateInteractionGameObjectHit<IActor, IGameObject>
        {
            public static readonly InteractionDefinition Singleton = new DEBUG_TreeCycle.Definition();

            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, IGameObject, DEBUG_TreeCycle>
            {
                protected override bool Test(Sim actor, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!SeasonsManager.Enabled)
                        return false;
                    return true;
                }

                public override string[] GetPath(bool isFemale)
                {
                    return new string[2] { Cheats.LocalizeString("SeasonsPath", new object[0]), SeasonsManager.LocalizeInteraction("DebugTreeCycle", "Path", new object[] {  }) };
                }

                /// <summary>
                /// The label reflects the current TreeCycleFastLoop flag, so the same entry reads
                /// as start or stop depending on state.
                /// </summary>
                protected override string GetInteractionName(Sim actor, IGameObject target, InteractionObjectPair iop)
                {
                    if (SeasonsManager.Debug_HasFlags(SeasonsDebugFlag.TreeCycleFastLoop))
                        return SeasonsManager.LocalizeInteraction("DebugTreeCycle", "StopLoop", new object[] {  });
                    return SeasonsManager.LocalizeInteraction("DebugTreeCycle", "FastLoop", new object[] { });
                }
            }

            /// <summary>
            /// Flips the flag on each run. Running twice restores the previous state.
            /// </summary>
            protected override bool Run()
            {
                SeasonsManager.Debug_ToggleFlags(SeasonsDebugFlag.TreeCycleFastLoop);
                return true;
            }
        }

        private sealed class DEBUG_SetWeatherEnabled : ImmediateInteractionGameObjectHit<Sim, Terrain>
        {
            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, IGameObject, DEBUG_SetWeatherEnabled>
            {
                /// <summary>
                /// Which weather type the entry toggles. Filled in only by AddInteractions.
                /// </summary>
                public Weather mWeather;

                /// <summary>
                /// The target state. AddInteractions sets it to the opposite of the weather's
                /// current enabled state, so the entry always toggles.
                /// </summary>
                public bool mEnable;

                /// <summary>
                /// Always passes. Gating on SeasonsManager.Enabled happens in AddInteractions,
                /// which adds nothing when seasons are off.
                /// </summary>
                protected override bool Test(Sim actor, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                protected override string GetInteractionName(Sim actor, IGameObject target, InteractionObjectPair iop)
                {
                    // The label follows mEnable: a currently enabled weather gets a Disable entry
                    // and vice versa.
                    if (!this.mEnable)
                        return "Disable";
                    return "Enable";
                }

                /// <summary>
                /// The third level is the weather enum's ToString plus an ellipsis, so each weather
                /// type gets its own submenu holding its single toggle entry.
                /// </summary>
                public override string[] GetPath(bool isFemale)
                {
                    return new string[3]
                {
                    Cheats.LocalizeString("SeasonsPath", new string[0]),
                    "Enable/Disable Weather...",
                    this.mWeather.ToString()+"..."
                };
                }

                /// <summary>
                /// Builds entries from SeasonsManager.sPlayerFacingWeatherTypes, so only those
                /// weather types can be toggled here.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, IGameObject target, List<InteractionObjectPair> results)
                {
                    if (!SeasonsManager.Enabled)
                        return;
                    foreach (Weather weather in SeasonsManager.sPlayerFacingWeatherTypes)
                    {
                        Definition def = new DEBUG_SetWeatherEnabled.Definition();
                        def.mWeather = weather;
                        // Reads the enabled state when the menu is built. If it changes before
                        // Run, the stored mEnable still applies the value captured here.
                        def.mEnable = !SeasonsManager.IsWeatherEnabled(weather);
                        results.Add(new InteractionObjectPair(def, target));
                    }
                }
            }

            public static readonly InteractionDefinition Singleton = new DEBUG_SetWeatherEnabled.Definition();

            protected override bool Run()
            {
                DEBUG_SetWeatherEnabled.Definition definition = InteractionDefinition as DEBUG_SetWeatherEnabled.Definition;
                SeasonsManager.SetWeatherEnabled(definition.mWeather, definition.mEnable);
                // The weather queue is reset after the change so the new enabled set is used for
                // upcoming weather.
                SeasonsManager.ResetWeatherQueue();
                return true;
            }
        }

        private sealed class PlaceFloatJigHere : ImmediateInteractionGameObjectHit<Sim, Terrain>
        {
            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, Terrain, PlaceFloatJigHere>
            {
                public Definition()
                {
                }

                /// <summary>
                /// Always passes. The hit-type check in the parameterized Test overload below does
                /// the real filtering.
                /// </summary>
                protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                public override string GetInteractionName(ref InteractionInstanceParameters parameters)
                {
                    return "PlaceFloatJigHere";
                }

                /// <summary>
                /// Only pond or sea hits qualify. Any other surface returns Gen_BadTerrainType
                /// before the base test runs.
                /// </summary>
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (parameters.Hit.mType != GameObjectHitType.WaterPond && parameters.Hit.mType != GameObjectHitType.WaterSea)
                    {
                        return InteractionTestResult.Gen_BadTerrainType;
                    }
                    return base.Test(ref parameters, ref greyedOutTooltipCallback);
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                // The jig is created outside the world first so it can be positioned before it
                // becomes visible. The cast assumes the created object implements
                // IHasFootprintOnWorldLot.
                IHasFootprintOnWorldLot lot = (GlobalFunctions.CreateObjectOutOfWorld("skatingPondSpinSingle_jig", ProductVersion.EP8) as IHasFootprintOnWorldLot);
                Vector3 t;
                Vector3 f;
                // The search for a free spot starts from the clicked point.
                World.FindGoodLocationParams param = new World.FindGoodLocationParams(Hit.mPoint);
                // Clears only the GreaterParentDistance bit from the default constraints and
                // leaves every other constraint in place.
                param.BooleanConstraints &= ~FindGoodLocationBooleans.GreaterParentDistance;

                // When no spot is found the jig is destroyed and the run fails.
                if (!GlobalFunctions.FindGoodLocation(lot, param, out t, out f))
                {
                    lot.Destroy();
                    return false;
                }
                // Position and facing come from the search, not from the raw hit, before the jig
                // is added to the world.
                lot.SetPosition(t);
                lot.SetForward(f);
                lot.AddToWorld();
                return true;
            }
        }

        private sealed class DEBUG_SetPondFreezeLevel : ImmediateInteractionGameObjectHit<Sim, Terrain>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, Terrain, DEBUG_SetPondFreezeLevel>
            {
                /// <summary>
                /// Hidden entirely, not greyed, when seasons are disabled.
                /// </summary>
                protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return SeasonsManager.Enabled;
                }

                protected override string GetInteractionName(Sim actor, Terrain target, InteractionObjectPair iop)
                {
                    return "DEBUG SetPondFreezeLevel";
                }

                public override string[] GetPath(bool isFemale)
                {
                    return new string[1] { Cheats.LocalizeString("SeasonsPath", new object[0]) };
                }
            }

            protected override bool Run()
            {
                // The dialog is prefilled with the current SeasonsManager.PondFreezeLevel so the
                // player can see and edit the existing value.
                String s = StringInputDialog.Show("Set Pond Freeze Level", "Number 0 (liquid) - 100 (frozen)", SeasonsManager.PondFreezeLevel.ToString(), true);
                // A cancelled or blank dialog ends the run with no change.
                if (String.IsNullOrEmpty(s)) return false;
                float a = 0;
                // Text that does not parse as a float fails the run. Parsing uses the current
                // culture, so the decimal separator follows the user's locale.
                if (!(float.TryParse(s, out a))) return false;
                // The parsed value is forwarded unchanged. No clamping to the 0–100 range named in
                // the prompt happens here, so "150" passes 150.
                SeasonsManager.Debug_SetPondFreezeLevel(a);
                return true;
            }
        }
        
       private sealed class DEBUG_SpawnDistantLightning : ImmediateInteractionGameObjectHit<Sim, Terrain>       
       {    
           public static readonly InteractionDefinition Singleton = new Definition();

           [DoesntRequireTuning]
           private sealed class Definition : ActorlessInteractionDefinition<Sim, Terrain, DEBUG_SpawnDistantLightning>
           {
               /// <summary>
               /// Requires seasons on and the current weather to be exactly Weather.Raining. Other
               /// weather greys the entry with a literal, unlocalized tooltip.
               /// </summary>
               protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
               {
                   if (!SeasonsManager.Enabled) {
                       return false;
                   }
                   if (SeasonsManager.CurrentWeather != Weather.Raining) {
                       greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback("must be raining");
                       return false;
                   }
                   return true;
               }

               public override string[] GetPath(bool isFemale)
               {
                   return new string[1] { Cheats.LocalizeString("SeasonsPath", new object[0]) };
               }

               protected override string GetInteractionName(Sim actor, Terrain target, InteractionObjectPair iop)
               {
                   return "Spawn Distant Lightning";
               }
           }

           protected override bool Run()
           {
               // The prompt defaults to 500, the value the prompt text calls close.
               String s = StringInputDialog.Show("Spawn Distant Lightning", "Distance away from camera to spawn lightning. About 1000 is far, 700 is med, 500 is close, but this'll vary depending on where the camera is and how large the current world is.", "500", true);
               if (String.IsNullOrEmpty(s)) return false;
               float a = 0;
               // As with pond freeze, a non-numeric entry ends the run without spawning. A valid
               // number is passed straight to the spawn call as the distance from the camera.
               if (!(float.TryParse(s, out a))) return false;
               SeasonsManager.Debug_SpawnInViewDistantLightning(a);
               return true;
           }
       }

        private class DEBUG_CreateMascotIntroSituation : InteractionGameObjectHit<Sim, Terrain>
        {
            public static readonly InteractionDefinition Singleton = new DEBUG_CreateMascotIntroSituation.Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, GameObject, DEBUG_CreateMascotIntroSituation>
            {
                protected override string GetInteractionName(Sim a, GameObject target, InteractionObjectPair iop)
                {
                    return "DEBUG_CreateMascotIntroSituation";
                }

                protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            /// <summary>
            /// This is a non-immediate InteractionGameObjectHit with no actorless definition, so it
            /// runs as a normal interaction for the Sim.
            /// </summary>
            protected override bool Run()
            {
                // The lot is looked up by the hit's object id, so the click must land on something
                // that resolves to a lot.
                Lot lot = LotManager.GetLot(Hit.mId);
                if (lot != null)
                {
                    Sims3.Gameplay.Situations.MascotIntroSituation.Create(lot);
                }
                // Returns true even when no lot was found, so a miss is silent.
                return true;
            }
        }
        public class DEBUG_StartLectureNow : ImmediateInteractionGameObjectHit<IActor, IGameObject>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [Sims3.Gameplay.Autonomy.DoesntRequireTuning]
            private class Definition : ActorlessInteractionDefinition<IActor, IGameObject, DEBUG_StartLectureNow>
            {
                protected override string GetInteractionName(IActor a, IGameObject target, InteractionObjectPair interaction)
                {
                    return "DEBUG: Start Lecture Now";
                }

                /// <summary>
                /// Restricts the entry to plain terrain hits. Water or object hits return
                /// GenericFail before the base test.
                /// </summary>
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (parameters.Hit.mType != GameObjectHitType.Terrain)
                    {
                        return InteractionTestResult.GenericFail;
                    }
                    return base.Test(ref parameters, ref greyedOutTooltipCallback);
                }

                /// <summary>
                /// Checks the selected actor, not the passed actor, and requires that actor to hold
                /// an academic career.
                /// </summary>
                protected override bool Test(IActor a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (PlumbBob.SelectedActor == null || PlumbBob.SelectedActor.OccupationAsAcademicCareer == null)
                    {
                        return false;
                    }
                    return true;
                }
            }

            protected override bool Run()
            {
                // Repeats the career checks from Test because the selection could change between
                // the menu test and the run.
                Lot lotAtPoint = LotManager.GetLotAtPoint(Hit.mPoint);
                if (lotAtPoint != null && PlumbBob.SelectedActor != null && PlumbBob.SelectedActor.OccupationAsAcademicCareer != null)
                {
                    // The start hour is the current 24-hour clock plus 3, with no wraparound; at
                    // hour 22 the value passed is 25.
                    Sims3.Gameplay.Situations.AcademicLectureSituation.Create(lotAtPoint, PlumbBob.SelectedActor.OccupationAsAcademicCareer.DegreeInformation.AcademicDegreeName, SimClock.Hours24 + 3);
                    return true;
                }
                return false;
            }
        }
        private sealed class DEBUG_SpawnTestBoatHere : ImmediateInteractionGameObjectHit<Sim, Terrain>
        {
            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, Terrain, DEBUG_SpawnTestBoatHere>
            {
                /// <summary>
                /// Houseboat entries set a real size. Boat entries keep the cast -1, which is how
                /// Test and Run tell the two kinds apart.
                /// </summary>
                public HouseboatSize HouseboatSize = (HouseboatSize)(-1);
                public String BoatTypeString = String.Empty;

                public Definition() { }

                /// <summary>
                /// Used for the plain boat entries. The display string, one of kBoats, later
                /// selects the model handle in Run.
                /// </summary>
                public Definition(String boatType)
                {
                    HouseboatSize = (HouseboatSize)(-1);
                    BoatTypeString = boatType;
                }

                /// <summary>
                /// For houseboats, the menu text is the size's MedatorInstance from HouseboatUtils.
                /// The same value becomes the model handle in Run.
                /// </summary>
                public Definition(HouseboatSize size)
                {
                    HouseboatSize = size;
                    HouseboatInfo info = HouseboatUtils.GetInfo(size);
                    BoatTypeString = info.MedatorInstance;
                }

                protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                /// <summary>
                /// Houseboat entries show their MedatorInstance and boat entries show the kBoats
                /// label. The Singleton's empty string would show blank.
                /// </summary>
                public override string GetInteractionName(ref InteractionInstanceParameters parameters)
                {
                    return BoatTypeString;
                }

                public override string[] GetPath(bool isFemale)
                {
                    return new string[2] { Terrain.kIslandName, "DEBUG Spawn Boat or Houseboat..." };
                }

                /// <summary>
                /// Lists every kBoats entry first, then one entry per HouseboatSize enum value
                /// except the cast -1.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Terrain target, List<InteractionObjectPair> results)
                {
                    foreach (String boat in DEBUG_SpawnTestBoatHere.kBoats)
                    {
                        results.Add(new InteractionObjectPair(new DEBUG_SpawnTestBoatHere.Definition(boat), target));
                    }
                    foreach (HouseboatSize size in Enum.GetValues(typeof(HouseboatSize)))
                    {
                        // Skips the -1 value, so it produces no menu entry if it exists as an enum
                        // member.
                        if (size != (HouseboatSize)(-1))
                        {
                            results.Add(new InteractionObjectPair(new DEBUG_SpawnTestBoatHere.Definition(size), target));
                        }
                    }
                }

                /// <summary>
                /// Houseboats may only be placed on sea hits. Listed boats may go on sea or plain
                /// terrain. The Singleton, with size -1 and an empty name, matches neither check
                /// and goes straight to the base test.
                /// </summary>
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    GameObjectHitType hitType = parameters.Hit.mType;
                    if (this.HouseboatSize != (HouseboatSize)(-1) && hitType != GameObjectHitType.WaterSea)
                    {
                        return InteractionTestResult.Gen_BadTerrainType;
                    }
                    // A land hit is allowed for boats because Run puts them on a trailer there.
                    if (DEBUG_SpawnTestBoatHere.kBoats.Contains(this.BoatTypeString))
                    {
                        GameObjectHitType x = hitType;
                        if (x != GameObjectHitType.Terrain && x != GameObjectHitType.WaterSea)
                        {
                            return InteractionTestResult.Gen_BadTerrainType;
                        }
                    }
                    return base.Test(ref parameters, ref greyedOutTooltipCallback);
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            private const string kBoatTrailer = "boatTrailer";

            private const string kBoatSpeed = "Speed Boat";

            private const string kBoatRow = "Row Boat";

            private const string kBoatWaterScooter = "Water Scooter";

            private const string kBoatPaddle = "Paddle Boat";

            private const string kSailBoat = "Sail Boat";

            /// <summary>
            /// The single list shared by AddInteractions, Test and Run. Its strings must match the
            /// switch cases in Run for a boat to spawn.
            /// </summary>
            private static readonly List<String> kBoats = new List<string>(new String[] {
                kBoatSpeed,
                kBoatRow,
                kBoatWaterScooter,
                kBoatPaddle,
                kSailBoat
            });

            /// <summary>
            /// Resolves a model handle and product version, creates the object, places it on water
            /// or on a trailer on land, and adds it to the world.
            /// </summary>
            protected override bool Run()
            {
                Definition def = InteractionDefinition as Definition;
                String medHandle = String.Empty;
                // Boats keep the EP10 default. Houseboats take their product version from
                // HouseboatInfo.
                ProductVersion proVer = ProductVersion.EP10;
                if (def.HouseboatSize != (HouseboatSize)(-1))
                {
                    HouseboatInfo info = HouseboatUtils.GetInfo(def.HouseboatSize);
                    medHandle = info.MedatorInstance;
                    proVer = info.ProductVersion;
                }
                else
                {
                    // Maps the display label to a model handle. Any label not in the cases, such
                    // as the Singleton's empty string, returns false before anything is created.
                    switch (def.BoatTypeString)
                    {
                        case DEBUG_SpawnTestBoatHere.kBoatSpeed:
                            medHandle = "BoatSpeedBoat";
                            break;
                        case DEBUG_SpawnTestBoatHere.kBoatRow:
                            medHandle = "BoatRowBoat";
                            break;
                        case DEBUG_SpawnTestBoatHere.kBoatWaterScooter:
                            medHandle = "BoatWaterScooter";
                            break;
                        case DEBUG_SpawnTestBoatHere.kBoatPaddle:
                            medHandle = "BoatPaddleBoat";
                            break;
                        case DEBUG_SpawnTestBoatHere.kSailBoat:
                            medHandle = "BoatSailBoat";
                            break;
                        default:
                            return false;
                    }
                }

                MooringPost post = null;
                // Only a listed boat clicked on a non-sea surface gets a trailer. Houseboats are
                // always on sea hits per Test, so they never take this path.
                if (DEBUG_SpawnTestBoatHere.kBoats.Contains(def.BoatTypeString) && Hit.mType != GameObjectHitType.WaterSea)
                {
                    post = GlobalFunctions.CreateObjectOutOfWorld(DEBUG_SpawnTestBoatHere.kBoatTrailer, ProductVersion.EP10) as MooringPost;
                    post.SetPosition(Hit.mPoint);
                    post.AddToWorld();
                }

                // Created out of world so it can be slotted or positioned before it appears.
                IGameObject obj = GlobalFunctions.CreateObjectOutOfWorld(medHandle, proVer);
                // On land the boat is parented to the trailer slot picked for it. On water it is
                // placed directly at the hit point.
                if (post != null)
                {
                    Slot slot;
                    slot = post.GetSlot(obj as Boat);
                    obj.ParentToSlot(post, slot);
                }
                else
                {
                    obj.SetPosition(Hit.mPoint);
                }

                // A houseboat gets its lot created and attached before it is added to the world.
                Houseboat houseboat = obj as Houseboat;
                if (houseboat != null)
                {
                    houseboat.CreateAndAttachHouseboatLot();
                }

                // Added only after placement and any lot attachment are done.
                obj.AddToWorld();

                // After the object enters the world, boats with a BoatRoutingComponent have their
                // dynamic footprint updated at the new position. Other objects skip this step.
                BoatRoutingComponent routingComponent = obj.RoutingComponent as BoatRoutingComponent;
                if (routingComponent != null)
                {
                    routingComponent.ForceUpdateDynamicFootprint();
                }
                return true;
            }
        }
    }
}

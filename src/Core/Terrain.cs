/*
 * Represents the world's ground as one simulator object that terrain-targeted interactions hang
 * on, and helps routing decide how large animals may begin a route. Startup builds the instance
 * and registers it under the fixed kTerrainId. The constructor keeps the static sTerrain slot
 * pointing at the newest instance, tearing down any earlier one, and Shutdown destroys it again.
 * OnStartup and the debug, build/buy and cheat hooks fill interaction lists, many of them only
 * when GameUtils.IsInstalled reports a given ProductVersion. PreModifyRouteForSpecies relies on
 * ShouldSkipTurnJigChecks and CanTurnInPlace, and CanTurnInPlace places a temporary invisible jig
 * from GetTurnInPlaceJigForAnimal to test for collisions.
 */
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Alchemy;
using Sims3.Gameplay.Objects.Environment;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Island;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Scenarios;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Tutorial;
using Sims3.UI;

namespace Sims3.Gameplay.Core
{
    [Persistable(FormatterType = typeof(TerrainFormatter))]
    public partial class Terrain : GameObject, ICanHaveInvalidObjectId
    {
        #region debug
        /// <summary>
        /// Appends the debug interactions offered on the ground to the list the base class passes
        /// in. The list is only added to, never cleared, so entries the caller already put there
        /// stay. The order of Add calls is the order entries are appended.
        /// </summary>
        protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
        {

            debugInteractions.Add(CreateObject.Singleton);
            debugInteractions.Add(CreateDebugSoundBox.Singleton);
            debugInteractions.Add(CreateDebugWeatherMachine.Singleton);
            debugInteractions.Add(DEBUG_SetWeatherEnabled.Singleton);

            debugInteractions.Add(DEBUG_SpawnDistantLightning.Singleton);

            // These four entries are added only when ProductVersion.EP8 is installed, so their
            // types are referenced only in that case.
            if (GameUtils.IsInstalled(ProductVersion.EP8))
            {
                debugInteractions.Add(PondManager.DEBUG_DrawPondSkateRink.Singleton);
                debugInteractions.Add(PondManager.DEBUG_UndrawPondSkateRink.Singleton);
                debugInteractions.Add(PlaceFloatJigHere.Singleton);
                debugInteractions.Add(DEBUG_SetPondFreezeLevel.Singleton);
            }

            // Boat-related debug entries are gated on ProductVersion.EP10. BoatHere.BoatSingleton
            // and WaterskiHere.BoatSingleton are added here as debug entries as well.
            if (GameUtils.IsInstalled(ProductVersion.EP10))
            {
                debugInteractions.Add(DEBUG_SpawnTestBoatHere.Singleton);
                debugInteractions.Add(BoatHere.BoatSingleton);
                debugInteractions.Add(Houseboat.DEBUG_GoHere.Singleton);
                debugInteractions.Add(WaterskiHere.BoatSingleton);
            }

            debugInteractions.Add(MakeSim.Singleton);

            bool townIsTinyPlots = GameUtils.IsInstalled(ProductVersion.EP5);

            debugInteractions.Add(TeleportSomeNpc.Singleton);
            debugInteractions.Add(MoveSimToSpecificLocation.Singleton);
            debugInteractions.Add(DEBUG_PopulateWorldWithSims.Singleton);

            debugInteractions.Add(RockGemMetalBase.Debug_CreateRockGemMetal.Singleton);
            debugInteractions.Add(RockGemMetalBase.DEBUG_SpawnRockGemMetals.Singleton);
            debugInteractions.Add(SeedSpawnerRarity.DEBUG_SpawnMushrooms.Singleton);
            debugInteractions.Add(Debug_CreateInsect.Singleton);
            debugInteractions.Add(Terrain.CreateSpirit.Singleton);

            debugInteractions.Add(Terrain.DEBUG_CreatePlayableReaper.Singleton);
            debugInteractions.Add(Terrain.DEBUG_CreatePlayableFrankenstein.Singleton);
            debugInteractions.Add(AddTrashPile.Singleton);

            debugInteractions.Add(CreateTownieMakerObject.Singleton);

            debugInteractions.Add(Terrain.DEBUG_CreatePlayableAlien.Singleton);
            debugInteractions.Add(DEBUG_CreateWildflowers.Singleton);
            debugInteractions.Add(DEBUG_LightningStrike.Singleton);
            debugInteractions.Add(Debug_CreateSeashell.Singleton);
            debugInteractions.Add(Debug_CreateFish.Singleton);

            debugInteractions.Add(GoHereInStyle.Singleton);

            debugInteractions.Add(AddPuddle.Singleton);
            debugInteractions.Add(RemovePuddle.Singleton);
            debugInteractions.Add(HasRainPuddle.Singleton);

            debugInteractions.Add(AddFire.Singleton);
            debugInteractions.Add(SetBurnt.Singleton);
            debugInteractions.Add(SetLeaves.Singleton);

            debugInteractions.Add(CreateLocationHomeDeed.Singleton);

            debugInteractions.Add(ToggleLotLock.Singleton);
            debugInteractions.Add(CheckRoomRestriction.Singleton);
            debugInteractions.Add(CreateMaterialSetTestObject.Singleton);
            debugInteractions.Add(CleanupState.Singleton);
            debugInteractions.Add(MoveHouseholdOut.Singleton);
            debugInteractions.Add(BulldozeThisLot.Singleton);
            debugInteractions.Add(AddLastMiniSimDescription.Singleton);
            debugInteractions.Add(IsLotEmpty.Singleton);
            debugInteractions.Add(MoveLotToGameBin.Singleton);
            debugInteractions.Add(MoveHouseholdToGameBin.Singleton);
            debugInteractions.Add(GenerateLotThumbnails.Singleton);
            debugInteractions.Add(GenerateHouseholdThumbnail.Singleton);
            debugInteractions.Add(GeneratePromPicture.Singleton);
            debugInteractions.Add(FindPlacesOnRoad.Singleton);
            debugInteractions.Add(PondsRepresentativePositions.Singleton);
            debugInteractions.Add(DeleteObjectsInMeterRange.Singleton);
            debugInteractions.Add(TriggerServiceCar.Singleton);
            debugInteractions.Add(DEBUG_RouteAppendTest.Singleton);
            debugInteractions.Add(DEBUG_RouteDistPref.Singleton);
            debugInteractions.Add(SocialInteraction.ToggleGroupConversationRouting.Singleton);
            debugInteractions.Add(Pool.ShowPoolRoutingSlotNamePair.Singleton);
            debugInteractions.Add(Scenario.StartScenario.Singleton);
            debugInteractions.Add(IntroTutorial.ToggleTutorial.Singleton);

            debugInteractions.Add(RebuildLotCompositors.Singleton);
            
            debugInteractions.Add(DEBUG_Carpool.Singleton);
            debugInteractions.Add(DEBUG_Carpools.Singleton);
            debugInteractions.Add(DEBUG_LotVisibilityOff.Singleton);
            debugInteractions.Add(DEBUG_LotVisibilityOn.Singleton);
            debugInteractions.Add(DisplayStreetParking.Singleton);
            debugInteractions.Add(DEBUG_ArePointsConnectedByLand.Singleton);

            debugInteractions.Add(RefreshModularObjectsProxy.Singleton);

            debugInteractions.Add(SetDebugPath.Singleton);
            debugInteractions.Add(RunDebugPath.Singleton);
            debugInteractions.Add(SetDebugCSVPath.Singleton);
            debugInteractions.Add(RunDebugCSV.Singleton);
            debugInteractions.Add(DEBUGRunLotMagicalCleanUp.Singleton);

            debugInteractions.Add(DEBUG_CameraShake.Singleton);

            debugInteractions.Add(TriggerMeteor.Singleton);
            debugInteractions.Add(TriggerMeteorShower.Singleton);
            debugInteractions.Add(SoundArrayTest.Singleton);

            debugInteractions.Add(MinorPet.Debug_CreateMinorPet.Singleton);
            debugInteractions.Add(PushRandomNpcToVisitLot.Singleton);

            debugInteractions.Add(ScheduleGigTonight.Singleton);
            debugInteractions.Add(DEBUG_AddDebugChallenges.Singleton);
            debugInteractions.Add(DEBUG_RemoveDebugChallenges.Singleton);
            debugInteractions.Add(DEBUG_SimulateNewChallengesLoaded.Singleton);

            debugInteractions.Add(DEBUG_PromptForPassportShowMemory.Singleton);
            debugInteractions.Add(DEBUG_ShowPondInfo.Singleton);

            // Each block below repeats the install-gating pattern: nothing is added unless the
            // named ProductVersion is installed.
            if (GameUtils.IsInstalled(ProductVersion.EP9))
            {
                debugInteractions.Add(DEBUG_CreateMascotIntroSituation.Singleton);
                debugInteractions.Add(ImprovedProtestSituation.DEBUG_TriggerImprovedProtest.Singleton);
                debugInteractions.Add(ImprovedProtestSituation.DEBUG_DeleteImprovedProtest.Singleton);
                debugInteractions.Add(ImprovedProtestSituation.Riot.DebugStartRowdyFight.Singleton);
                debugInteractions.Add(DEBUG_StartLectureNow.Singleton);
            }
            if (GameUtils.IsInstalled(ProductVersion.EP11))
            {
                debugInteractions.Add(DEBUG_CreateCrystalPlant.Singleton);
                debugInteractions.Add(Terrain.DEBUG_CreateTimeStatue.Singleton);
                debugInteractions.Add(Terrain.DEBUG_CreateAllTimeStatues.Singleton);
            }
            
        }

        #endregion

        /// <summary>
        /// Fixed id the terrain object is registered under in Startup and given again as its proxy
        /// id in OnStartup. Every lookup of the terrain by id depends on this exact value.
        /// </summary>
        public const ulong kTerrainId = (ulong)0x100000001;

        /// <summary>
        /// Backing field for Singleton. Written by the constructor, by Startup and by Shutdown, and
        /// null between a Shutdown and the next construction.
        /// </summary>
        private static Terrain sTerrain;

        /// <summary>
        /// The Singleton function returns a reference to the single instance of this class.
        /// </summary>
        public static Terrain Singleton
        {
            get { return sTerrain; } // This is the expression that implements the read-only property
        }

        // Localization Key
        private const string sLocalizationKey = "Gameplay/Core/Terrain/PlayInOcean:";

        private const string sPlayInOceanIcon = "w_play_in_ocean";
        private const string sPlayWithInOceanIcon = "w_play_in_ocean";

        /// <summary>
        /// Returning false keeps the ground out of the shared set of common interactions; its
        /// interactions come only from the explicit AddInteraction calls and list hooks in this
        /// class.
        /// </summary>
        protected override bool UsableByCommonInteractions
        {
            get { return false; }
        }

        /// <summary>
        /// Constructing a second Terrain first calls Shutdown, which destroys the earlier
        /// instance's simulator object and clears sTerrain. The new object then takes over the
        /// static slot, so Singleton always returns the most recently constructed instance.
        /// </summary>
        public Terrain()
        {
            if (sTerrain != null)
                Shutdown();
            sTerrain = this;
        }

        /// <summary>
        /// Treats two points as land-connected when the first lies on a houseboat lot and the
        /// second lies on that same lot. Otherwise the world query decides. For example, two points
        /// on the same houseboat deck return true without calling World.ArePointsConnectedByLand.
        /// </summary>
        public static bool ArePointsConnectedByLand(Vector3 pos1, Vector3 pos2)
        {
            // A null lot, or a lot that is not a houseboat, skips the shortcut and goes straight
            // to the world query.
            Lot lot = LotManager.GetLotAtPoint(pos1);
            if (lot != null && lot.IsHouseboatLot())
            {
                LotLocation lotLocation = new LotLocation();
                // GetLotLocation fills lotLocation as a side effect, but only the returned lot id
                // is compared here.
                ulong lotId = World.GetLotLocation(pos2, ref lotLocation);
                if (lot.LotId == lotId)
                    return true;
            }

            // Fallback for every case the houseboat shortcut did not settle, including a houseboat
            // lot whose second point lies on another lot.
            return World.ArePointsConnectedByLand(pos1, pos2);
        }

        #region initialization
        /// <summary>
        /// Returning false keeps the terrain from being attached to any lot. SetOwnerLot below is
        /// empty for the same reason.
        /// </summary>
        public override bool AddToLot()
        {
            return false;
        }

        /// <summary>
        /// Runs when the object starts in the simulator. It first pins the proxy to kTerrainId and
        /// then registers every gameplay interaction offered when a sim clicks the ground. The
        /// calls are grouped by the ProductVersion checks that gate them.
        /// </summary>
        public override void OnStartup()
        {
            Proxy.ObjectId = new ObjectGuid(kTerrainId);

            AddInteraction(FishHere.Singleton);
            AddInteraction(FishWithSelectedBait.Singleton);
            AddInteraction(InspectWater.Singleton);
            AddInteraction(GoHere.SameLotSingleton);
            AddInteraction(GoHere.OtherLotSingleton);
            AddInteraction(GoHereWith.Singleton);
            AddInteraction(MopPuddle.Singleton);
            AddInteraction(AbsorbPuddle.Singleton);
            AddInteraction(MopBurnt.Singleton);
            AddInteraction(JogHere.Singleton);
            AddInteraction(SneakHere.Singleton);
            AddInteraction(TraitFunctions.SwipeSomething.Singleton);
            AddInteraction(TraitFunctions.NeatTraitCleanHouse.Singleton);
            AddInteraction(StockPond.Singleton);
            AddInteraction(PutDownChildHere.Singleton);
            AddInteraction(SwimHere.Singleton);
            AddInteraction(SwimHereWith.SwimWithSingleton);
            AddInteraction(TeleporterTeleportMe.Singleton);
            AddInteraction(MartialArts.TeleportDuringMeditation.Singleton);
            AddInteraction(MartialArts.TeleportMasterOfMeditation.Singleton);
            AddInteraction(UseStairs.Singleton);
            AddInteraction(View.Singleton);            

             // Interactions in this block are skipped entirely on vacation, even when
             // ProductVersion.EP2 is installed or active careers are available.
             if (!GameUtils.IsOnVacation())
            {
                 if (GameUtils.IsInstalled(ProductVersion.EP2))
                {
                    AddInteraction(InteriorDesigner.EnterRenovationMode.Singleton);
                    AddInteraction(InteriorDesigner.CompleteRenovation.Singleton);
                    AddInteraction(PrivateEyeInteractions.StakeoutTerrain.Singleton);
                    AddInteraction(GhostHunter.ScanForSpirits.Singleton);
                }

                if (ActiveCareer.ActiveCareer.ActiveCareerInstalled)
                    AddInteraction(GoToOccupationJobLocation.Singleton);
            }

            if (GameUtils.IsInstalled(ProductVersion.EP3))
            {
                AddInteraction(SwimHere.SkinnyDipSingleton);
            }

            if (GameUtils.IsInstalled(ProductVersion.EP3 | ProductVersion.EP7))
            {
                AddInteraction(OccultVampire.VampireHunt.Singleton);
            }

            if (GameUtils.IsInstalled(ProductVersion.EP4 | ProductVersion.EP10))
            {
                AddInteraction(PlayInSand.Singleton);
                // PickerSingleton is checked for null before registering because, unlike the other
                // singletons here, it may be absent.
                if (PlayInSand.PickerSingleton != null)
                {
                    this.AddInteraction(PlayInSand.PickerSingleton);
                }
            }

            if (GameUtils.IsInstalled(ProductVersion.EP4))
            {
                AddInteraction(GoHere.InCostumeSingleton);
                AddInteraction(GoHere.ImaginaryFriendStrutSingleton);
                AddInteraction(Cane.HarassEveryone.Singleton);
            }

            if (GameUtils.IsInstalled(ProductVersion.EP5))
            {
                AddInteraction(RideHere.Singleton);
                AddInteraction(Sim.DogDig.Singleton);
                AddInteraction(Sim.HorseGraze.Singleton);
                AddInteraction(DoggySwimHere.Singleton);
                AddInteraction(PetSurfacePosture.LayDownHere.Singleton);
                AddInteraction(PetSurfacePosture.LayDownHere.NapSingleton);
                AddInteraction(PetSurfacePosture.LayDownHere.SleepSingleton);
                AddInteraction(DrinkFromPond.DogCatSingleton);
                AddInteraction(HorseDrinkFromPond.HorseSingleton);
                AddInteraction(DrinkPuddle.Singleton);
                AddInteraction(PlayInPuddle.Singleton);
                AddInteraction(OccultUnicorn.UnicornTeleport.Singleton);
                AddInteraction(OccultUnicorn.UnicornIgniteFire.Singleton);
                AddInteraction(SniffOut.SniffOutSingleton);
                AddInteraction(LocateCollectable.Singleton);
                AddInteraction(CatHuntingComponent.StalkForPrey.Singleton);
                AddInteraction(PlayOnCarpet.Singleton);
                AddInteraction(Sim.HorseScratchBack.Singleton);
                AddInteraction(CatFishHere.Singleton);
                AddInteraction(DogPeeHere.Singleton);
                AddInteraction(Sim.HorseDig.Singleton);
                AddInteraction(Sim.PutDownPetHere.Singleton);
                AddInteraction(CatPeeHere.Singleton);
                AddInteraction(CatHuntingComponent.LocatePrey.Singleton);
            }

            if (GameUtils.IsInstalled(ProductVersion.EP6))
            {
                AddInteraction(OccultGenie.EnchantHouse.Singleton);
            }

            if (GameUtils.IsInstalled(ProductVersion.EP7))
            {
                AddInteraction(WerewolfHuntTerrain.Singleton);
                AddInteraction(HuntFor.SingletonHuntFor);
                AddInteraction(MagicWand.CastFireBlastTerrain.Singleton);
                AddInteraction(MagicWand.CastRestoration.Singleton);
                AddInteraction(SkipStone.Singleton);
            }
            if (GameUtils.IsInstalled(ProductVersion.EP8))
            {
                AddInteraction(SnowAngel.MakeSnowAngel.Singleton);
                AddInteraction(Snowman.MakeSnowman.Singleton);
                AddInteraction(Snowman.MakeSnowmanWith.Singleton);
                AddInteraction(SplashInPuddle.Singleton);
                AddInteraction(MakeIgloo.Singleton);
                AddInteraction(EasterEgg.SearchForEggs.Singleton);
                AddInteraction(LeafPile.Rake.Singleton);
                AddInteraction(AlienUtils.SummonMeteor.Singleton);
                AddInteraction(PondManager.IceSkateHere.Singleton);
                AddInteraction(PondManager.WatchSkatersHere.Singleton);
                AddInteraction(SkatingRink.AskToJoinRink.Singleton);
                AddInteraction(SkatingRink.Spin.Singleton);
                AddInteraction(SkatingRink.SpinWith.Singleton);
                AddInteraction(SkatingRink.SkateBackward.Singleton);
                AddInteraction(SwimHere.LoungeSingleton);
            }
            if (GameUtils.IsInstalled(ProductVersion.EP9))
            {
                AddInteraction(ScienceSkill.ScienceAnalyzePond.Singleton);
            }
            if (GameUtils.IsInstalled(ProductVersion.EP10))
            {
                AddInteraction(BoatHere.BoatSingleton);
                AddInteraction(BoatHereWith.BoatHereSingleton);
                AddInteraction(Helm.CruiseHere.Singleton);
                AddInteraction(Helm.CruiseHereOnAutopilot.Singleton);
                AddInteraction(PlayInOcean.Singleton);
                AddInteraction(PlayWithInOcean.Singleton);
                AddInteraction(BeachTowelPosture.EnterBeachTowel.Singleton);
                AddInteraction(Scuba.GoHereAndScubaDive.Singleton);
                AddInteraction(GoHere.ScubaSingleton);
                AddInteraction(EndScubaDiveProxy.Singleton);
                AddInteraction(Scuba.GoHereAndScubaDiveWith.Singleton);
                AddInteraction(SurveyBeach.Singleton);
                AddInteraction(WindSurfboard.GoWindsurfing.Singleton);
                AddInteraction(Helm.ReturnToPortTerrainProxy.Singleton);
                AddInteraction(SwimHere.SnorkelSingleton);
            }

            // Registered unconditionally, and also offered in build/buy through
            // AddBuildBuyInteractions.
            AddInteraction(Pool.ToggleChlorine.Singleton);

            if (GameUtils.IsInstalled(ProductVersion.EP11))
            {
                AddInteraction(Jetpack.FlyHere.Singleton);
            }

            if (GameUtils.IsInstalled(ProductVersion.EP8) || GameUtils.IsInstalled(ProductVersion.EP11))
            {
                AddInteraction(SnowWaterFight.PlayWith.Singleton);
            }
        }

        /// <summary>
        /// In build/buy mode the chlorine toggle is always offered. The front-of-lot set and unset
        /// entries are added only while Cheats.sTestingCheatsEnabled is true at the moment the list
        /// is built.
        /// </summary>
        protected override void AddBuildBuyInteractions(List<InteractionDefinition> buildBuyInteractions)
        {
            buildBuyInteractions.Add(Pool.ToggleChlorine.Singleton);

            if (Cheats.sTestingCheatsEnabled)
            {
                buildBuyInteractions.Add(SetFrontOfLot.Singleton);
                buildBuyInteractions.Add(UnsetFrontOfLot.Singleton);
            }
        }

        /// <summary>
        /// Cheat-only interactions. SpawnJob depends on active careers being installed, the season
        /// and weather controls on SeasonsManager.Enabled, and the houseboat teleport on
        /// ProductVersion.EP10.
        /// </summary>
        protected override void AddCheatInteractions(List<InteractionDefinition> cheatInteractions)
        {
            cheatInteractions.Add(TeleportMeHere.Singleton);
            cheatInteractions.Add(BuildOnThisLot.DebugSingleton);
            cheatInteractions.Add(BuyOnThisLot.DebugSingleton);

            if (ActiveCareer.ActiveCareer.ActiveCareerInstalled)
                cheatInteractions.Add(SpawnJob.Singleton);

            if (SeasonsManager.Enabled)
            {
                cheatInteractions.Add(DEBUG_ChangeSeason.Singleton);
                cheatInteractions.Add(DEBUG_ChangeWeather.Singleton);
                cheatInteractions.Add(DEBUG_SetTemperature.Singleton);
                cheatInteractions.Add(DEBUG_UnsetTemperature.Singleton);
                cheatInteractions.Add(DEBUG_SetSnowLevel.Singleton);
                cheatInteractions.Add(DEBUG_ChangeWindIntensity.Singleton);
                cheatInteractions.Add(DEBUG_TreeCycle.Singleton);
            }

            if (GameUtils.IsInstalled(ProductVersion.EP10))
            {
                cheatInteractions.Add(Houseboat.DEBUG_Teleport.Singleton);
            }
        }

        /// <summary>
        /// Intentionally left empty, so assigning an owner lot has no effect on the terrain. This
        /// matches AddToLot returning false.
        /// </summary>
        public override void SetOwnerLot(Lot lot)
        {
        }

        /// <summary>
        /// The terrain has no thumbnail, so callers always receive the invalid key.
        /// </summary>
        public override ThumbnailKey GetThumbnailKey()
        {
            return ThumbnailKey.kInvalidThumbnailKey;
        }

        /// <summary>
        /// Creates the terrain and registers it with the simulator under kTerrainId. The
        /// constructor has already set sTerrain, and the assignment here stores the same new
        /// object.
        /// </summary>
        public static void Startup()
        {
            sTerrain = new Terrain();
            Simulator.AddObjectWithId(sTerrain, new ObjectGuid(kTerrainId));
        }

        /// <summary>
        /// Must be called only while an instance exists, because sTerrain.ObjectId is read without
        /// a null check. Afterwards Singleton returns null until another Terrain is constructed.
        /// </summary>
        public static void Shutdown()
        {
            Simulator.DestroyObject(sTerrain.ObjectId);
            sTerrain = null;
        }

        /// <summary>
        /// Decides whether the turn-in-place collision test can be skipped, where true means skip.
        /// A null sim or any species other than horse, deer or a dog past young adult is skipped. A
        /// sim sitting in a boat is always tested. With preModify set, the qualifying species are
        /// always tested. Without it, they are skipped if they are ghosts, swimming in a pool, or
        /// running SwimHere.
        /// </summary>
        private static bool ShouldSkipTurnJigChecks(Sim routingSim, bool preModify)
        {
            if (routingSim == null)
            {
                return true;
            }

            // This check comes before the species test, so a sim in a boat is tested whatever its
            // species.
            if (routingSim.Posture is SittingInBoat)
            {
                return false;
            }

            // For dogs, only those for whom YoungAdultOrBelow is false qualify. For example, an
            // adult dog reaches the inner checks while a puppy falls through to the final return
            // true.
            if (routingSim.SimDescription.Species == CASAgeGenderFlags.Horse ||
                routingSim.SimDescription.Species == CASAgeGenderFlags.Deer ||
                (routingSim.SimDescription.Species == CASAgeGenderFlags.Dog && !routingSim.SimDescription.YoungAdultOrBelow))
            {
                if (!preModify && routingSim.SimDescription.IsGhost)
                {
                    return true;
                }

                if (!preModify && routingSim.Posture is SwimmingInPool)
                {
                    return true;
                }

                // When preModify is true this expression is false. In that pass a qualifying
                // animal is never skipped, regardless of ghost, pool or SwimHere state.
                return !preModify && routingSim.CurrentInteraction is SwimHere;
            }

            return true;
        }

        /// <summary>
        /// Builds the footprint object used for the collision test, choosing a jig by species and
        /// age. The caller owns the returned jig and must destroy it. CanTurnInPlace does so right
        /// after testing placement.
        /// </summary>
        private static Jig GetTurnInPlaceJigForAnimal(Sim routingSim, Vector3 pos, Vector3 forward)
        {
            string mGuitarJigName = "GuitarJig";

            Jig newTurnJig = null;

            // Deer and adult horses share the horse jig, child horses get the foal jig, and
            // full-size adult dogs get the dog jig. Every other sim falls through to the generic
            // jig created directly in the world.
            if (routingSim.IsDeer || (routingSim.IsHorse && routingSim.SimDescription.AdultOrAbove))
            {
                newTurnJig = GlobalFunctions.CreateObjectOutOfWorld("horseTurnInPlaceJig", ProductVersion.EP5) as Jig;
            }
            else if (routingSim.IsHorse && routingSim.SimDescription.Child)
            {
                newTurnJig = GlobalFunctions.CreateObjectOutOfWorld("foalTurnInPlaceJig", ProductVersion.EP5) as Jig;
            }
            else if (routingSim.IsFullSizeDog && routingSim.SimDescription.AdultOrAbove)
            {
                newTurnJig = GlobalFunctions.CreateObjectOutOfWorld("dogTurnInPlaceJig", ProductVersion.EP5) as Jig;
            }
            else
            {
                // Only this branch creates the object at pos on the sim's level; the other
                // branches create it out of the world. The SetPosition and SetForward calls that
                // follow put every variant in the same place and facing.
                newTurnJig =
                    GlobalFunctions.CreateObject(mGuitarJigName, pos, routingSim.Level, forward) as Jig;
            }

            newTurnJig.SetPosition(pos);
            newTurnJig.SetForward(forward);

            // Fully transparent, so the test jig never shows on screen during its short life.
            newTurnJig.SetOpacity(0, 0); // make the jig transparent
            return newTurnJig;
        }

        // This function is used to determine whether a sim can turn in place.
        // It outputs whether the routingSim has a collision on the current tile.
        public static bool CanTurnInPlace(Route r, Sim routingSim)
        {
            // Starts as true, so sims whose checks are skipped are reported as able to turn in
            // place.
            bool success = true;

            // Passing false selects the stricter skip rules, under which ghost, pool-swimming and
            // SwimHere animals are skipped.
            if (!ShouldSkipTurnJigChecks(routingSim, false))
            {
                // The footprint's current state is saved so that it can be restored afterwards.
                // Without the temporary disable, the placement test could collide with the sim's
                // own footprint.
                bool routingSimDynamicFootprintEnabled = routingSim.SimRoutingComponent.IsDynamicFootprintEnabled();
                // Disable routing Sim's dynamic footprint temporarily to fix collision with itself.
                routingSim.SimRoutingComponent.DisableDynamicFootprint();

                // The jig is placed exactly at the sim's current position and facing, so the test
                // asks whether the animal's turning area fits where it stands now.
                Jig newTurnJig = GetTurnInPlaceJigForAnimal(routingSim, routingSim.Position, routingSim.ForwardVector);

                // Objects the placement test must ignore: the sim itself, its rider when it is
                // being ridden, and any objects the route already marks to ignore.
                List<ObjectGuid> objectsToIgnore = new List<ObjectGuid>();
                objectsToIgnore.Add(routingSim.ObjectId);
                if (routingSim.IsInBeingRiddenPosture)
                {
                    objectsToIgnore.Add(routingSim.BeingRiddenPosture.Rider.ObjectId);
                }
                // The route may return null here, which simply adds nothing to the ignore list.
                ObjectGuid[] objectsFromRoute = r.GetObjectsToIgnoreForRoute();
                if (objectsFromRoute != null)
                {
                    objectsToIgnore.AddRange(objectsFromRoute);
                }

                TestObjectPlacementBooleans placementFlags = 
                    (TestObjectPlacementBooleans.CheckSimpOverlapInWorld |
                     TestObjectPlacementBooleans.CheckSimpOverlapOutfits |
                     TestObjectPlacementBooleans.CheckCompositors |
                     TestObjectPlacementBooleans.MustBeInBounds |
                     TestObjectPlacementBooleans.AllowFlammable |
                     TestObjectPlacementBooleans.CheckRouteGoalCompatibility);
                
                // True means the jig fits without overlapping anything outside the ignore list.
                // That result becomes the method's answer.
                success = World.TestObjectPlacement(newTurnJig.ObjectId, placementFlags, objectsToIgnore.ToArray(), routingSim.Position, routingSim.ForwardVector);

                // Destroyed immediately so the temporary jig never outlives this call.
                newTurnJig.Destroy();

                // Re-enabled only if it was on before the call, so a sim whose footprint was
                // already disabled is left disabled.
                if (routingSimDynamicFootprintEnabled)
                {
                    routingSim.SimRoutingComponent.EnableDynamicFootprint();
                }
            }

            return success;
        }

        /// <summary>
        /// Returns the same route object, possibly with AllowNonAdjacentStart turned on. For
        /// example, an adult horse that is not in a boat, on a lot that is not the world lot, and
        /// whose jig fits where it stands gets the option set. On the world lot the route is
        /// returned untouched.
        /// </summary>
        public static Route PreModifyRouteForSpecies(Route r, Sim routingSim)
        {
            // Uses the preModify rules, so horses, deer and dogs past young adult always go on to
            // the checks below, while every other species returns here.
            if (ShouldSkipTurnJigChecks(routingSim, true))
            {
                return r;
            }

            Vector3 pos = routingSim.Position;
			Vector3 forward = routingSim.ForwardVector;

            // Routes that start on the world lot are never modified.
            if (!routingSim.LotCurrent.IsWorldLot)
            {
                // A sim swimming in a pool gets the option even if the jig test fails. The jig
                // test itself may still be skipped inside CanTurnInPlace, which then reports true.
                if (CanTurnInPlace(r, routingSim) || routingSim.Posture is SwimmingInPool)
                {
                    r.SetOption(Route.RouteOption.AllowNonAdjacentStart, true);
                }
            }
            return r;
        }
        #endregion
    }

}

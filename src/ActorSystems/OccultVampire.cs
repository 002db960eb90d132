/*
 * Implements the vampire occult state for one Sim. Adding it gives the Sim a hidden trait, vampire
 * outfit parts and Blood as favourite food, swaps Hunger for VampireThirst, disables Fatigue, and
 * starts a reaction broadcaster that gives nearby non-vampires the Hunted buff. Daily sunset and
 * sunrise alarms switch night skill bonuses and the VampiricVigor buff on and off; sunrise also
 * drops the current prey and the list of minds read. OnAddition must set mOwningSim before
 * SetupInstantiatedSim and SetupSimHandlers run, because both read it. Two nested interactions,
 * TurnIntoVampire and VampireHunt, run the transformation animation and the search for prey.
 */
using System;
using Sims3.Gameplay.EventSystem;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI.Controller;
using Sims3.UI.Hud;
using System.Collections.Generic;
using System.Xml.Serialization;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.Objects.FoodObjects;
using static Sims3.Gameplay.Objects.VampireCurePotion;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.UI;
using Sims3.SimIFace.Enums;
using Responder = Sims3.Gameplay.UI.Responder;
using Queries = Sims3.Gameplay.Queries;
using CommodityKind = Sims3.Gameplay.Autonomy.CommodityKind;
using DaysOfTheWeek = Sims3.Gameplay.Utilities.DaysOfTheWeek;
using Vector3 = Sims3.SimIFace.Vector3;

namespace Sims3.Gameplay.ActorSystems
{
    /// <summary>
    /// Occult data for one Sim; the Sim itself is held in mOwningSim and most instance methods act
    /// on it.
    /// </summary>
    public class OccultVampire : OccultBaseClass
    {
        /// <summary>
        /// Null when the description has no instantiated Sim; OnAddition and FixUpOccult set it
        /// from SimDescription.CreatedSim.
        /// </summary>
        private Sim mOwningSim;
        /// <summary>
        /// Ids of Sims this vampire has fed on, with no duplicates; created on first add, and read
        /// as zero by SimsDrunkFromCount while still null.
        /// </summary>
        private List<ulong> mSimsDrunkFrom;
        /// <summary>
        /// Ids of Sims this vampire has turned, with no duplicates; created on first add, and read
        /// as zero by SimsTurnedCount while null.
        /// </summary>
        private List<ulong> mSimsTurned;
        /// <summary>
        /// True while the night skill modifiers and VampiricVigor are applied; it keeps
        /// SunsetCallback from adding them twice and SunriseCallback from subtracting modifiers
        /// never added.
        /// </summary>
        private bool mAppliedNightBenefits;
        /// <summary>
        /// Map tag for the current prey, set and cleared together with mHuntedSimDescription.
        /// </summary>
        private Sims3.Gameplay.MapTags.VampirePreyMapTag mPreyMapTag;
        /// <summary>
        /// The current prey; while it is non-null the hunt test refuses to start another hunt.
        /// </summary>
        private Sims3.Gameplay.CAS.SimDescription mHuntedSimDescription;
        /// <summary>
        /// Ids whose minds were read; SunriseCallback sets it back to null, so it only covers the
        /// current night, and duplicates are allowed.
        /// </summary>
        private List<ulong> mSimsMindRead;
        /// <summary>
        /// Ids this vampire has made think about it; unlike mSimsMindRead it is not reset at
        /// sunrise.
        /// </summary>
        private List<ulong> mSimsMadeThoughtAbout;
        /// <summary>
        /// Handle of the daily sunset alarm; kInvalidHandle means no alarm is registered, and
        /// OnRemoval resets it after removing the alarm.
        /// </summary>
        private Sims3.Gameplay.Utilities.AlarmHandle mVampireAlarmNight = Sims3.Gameplay.Utilities.AlarmHandle.kInvalidHandle;
        /// <summary>
        /// Handle of the daily sunrise alarm, kept the same way as mVampireAlarmNight.
        /// </summary>
        private Sims3.Gameplay.Utilities.AlarmHandle mVampireAlarmDay = Sims3.Gameplay.Utilities.AlarmHandle.kInvalidHandle;

        public OccultVampire()
        {
        }

        public override Sims3.UI.Hud.OccultTypes ClassOccultType
        {
            get
            {
                return Sims3.UI.Hud.OccultTypes.Vampire;
            }
        }

        /// <summary>
        /// Needs both the vampire-specific check and the base check; forImmediateChange is passed
        /// as false, so teens and younger can be added here.
        /// </summary>
        public override bool CanAdd(Sims3.Gameplay.CAS.SimDescription simDes, bool fromRestore)
        {
            return (CanBecomeVampire(simDes, false, fromRestore) && base.CanAdd(simDes, fromRestore));
        }

        /// <summary>
        /// Convenience overload that keeps the ghost, vampire and pregnancy exclusions in force.
        /// </summary>
        public static bool CanBecomeVampire(Sims3.Gameplay.CAS.SimDescription simDes, bool forImmediateChange)
        {
            return CanBecomeVampire(simDes, forImmediateChange, false);
        }

        /// <summary>
        /// ignoreVampireCheck relaxes only the ghost, existing-vampire and pregnancy exclusions;
        /// every other listed occult or state always rejects. For example, a pregnant Sim fails
        /// unless ignoreVampireCheck is true, while a witch fails either way.
        /// </summary>
        public static bool CanBecomeVampire(Sims3.Gameplay.CAS.SimDescription simDes, bool forImmediateChange, bool ignoreVampireCheck)
        {
            if (((((simDes.IsGhost && !ignoreVampireCheck) || simDes.IsMummy) || (simDes.IsGenie || simDes.IsRobot)) || ((simDes.IsImaginaryFriend || simDes.IsWitch) || (simDes.IsFairy || simDes.IsWerewolf))) || ((((simDes.IsVampire && !ignoreVampireCheck) || (simDes.IsPregnant && !ignoreVampireCheck)) || (simDes.IsAlien || simDes.IsMermaid)) || simDes.IsTimeTraveler))
            {
                return false;
            }
            // Grim Reaper service Sims are rejected whatever the flags.
            if (simDes.Service is GrimReaper)
            {
                return false;
            }
            // forImmediateChange adds an age limit: for an immediate change, teens and younger are
            // rejected.
            if (forImmediateChange && simDes.TeenOrBelow)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Applies vampire traits at description level first, then instance-level setup only when a
        /// Sim exists in the world.
        /// </summary>
        public override void OnAddition(Sims3.Gameplay.CAS.SimDescription simDes, bool addOutfit, bool isReward, bool fromRestore)
        {
            // CreatedSim can be null for a Sim not in the world; the null checks below then skip
            // every instance-only step.
            this.mOwningSim = simDes.CreatedSim;
            // Checked first so the hidden trait is never added twice.
            if (!simDes.TraitManager.HasElement(TraitNames.VampireHiddenTrait))
            {
                simDes.TraitManager.AddHiddenElement(TraitNames.VampireHiddenTrait);
            }
            if (simDes.ToddlerOrAbove)
            {
                if (addOutfit)
                {
                    // The outfit name is the age prefix, then the gender prefix, then "Vampire".
                    string outfitName = string.Format("{0}{1}Vampire", OutfitUtils.GetAgePrefix(simDes.Age, true), OutfitUtils.GetGenderPrefix(simDes.Gender));
                    ResourceKey outfitKey = ResourceKey.CreateOutfitKeyFromProductVersion(outfitName, ProductVersion.BaseGame);
                    SimOutfit vampireOutfit = new SimOutfit(outfitKey);
                    // If no outfit resource matches that name, no body type is applied and the Sim
                    // is not re-dressed.
                    if (vampireOutfit.IsValid)
                    {
                        simDes.ApplyBodyTypeToAllOutfits(vampireOutfit, 309237645312UL, "VampireBirthMarkAndDental");
                        if (this.mOwningSim != null)
                        {
                            // Forces a re-dress into the current category so the changed body type
                            // shows at once.
                            this.mOwningSim.SwitchToOutfitWithoutSpin(Sim.ClothesChangeReason.Force, this.mOwningSim.CurrentOutfitCategory, true);
                        }
                    }
                }
            }
            if (simDes.YoungAdultOrAbove)
            {
                // The original favourite is saved only when none is stored yet, so adding the
                // occult again never saves Blood over it. Say the favourite is a normal food and
                // nothing is stored: it is saved, then replaced by Blood; a second addition keeps
                // the saved food.
                if (simDes.OccultManager.PreviousFavoriteFood == FavoriteFoodType.None)
                {
                    simDes.OccultManager.PreviousFavoriteFood = simDes.FavoriteFood;
                }
                simDes.FavoriteFood = FavoriteFoodType.Blood;
            }
            if (this.mOwningSim != null)
            {
                // Instance-level changes need a live Sim, so they wait until one is created.
                this.SetupInstantiatedSim(this.mOwningSim);
            }
            // The tutorial lesson fires only for a new change, not when restoring a saved Sim.
            if (!fromRestore && (this.mOwningSim != null))
            {
                Tutorialette.TriggerLesson(Lessons.Vampire, this.mOwningSim);
            }
        }

        /// <summary>
        /// Called from OnAddition and for already-made vampires being instantiated; it sets
        /// motives, the broadcaster and night state on the live Sim.
        /// </summary>
        public override void SetupInstantiatedSim(Sim owningSim)
        {
            base.SetupInstantiatedSim(owningSim);
            ActiveTopic.AddToSim(owningSim, "Vampire Topic");
            if (owningSim.SimDescription.ToddlerOrAbove)
            {
                World.ObjectSetVisualOverride(owningSim.ObjectId, eVisualOverrideTypes.DefaultLookItCameFrom | eVisualOverrideTypes.Unk2, null);
            }
            // Toddlers and children only get the visual override above; the motive, favourite-food
            // and broadcaster changes are for young adults and older.
            if (owningSim.SimDescription.YoungAdultOrAbove)
            {
                (Responder.Instance.HudModel as HudModel).OnSimFavoritesChanged(owningSim.ObjectId);
                // Hunger is replaced by VampireThirst, which starts full, and Fatigue is disabled
                // rather than removed so OnRemoval can enable it again.
                Motives motives = owningSim.Motives;
                motives.RemoveMotive(CommodityKind.Hunger);
                motives.CreateMotive(CommodityKind.VampireThirst);
                motives.SetMax(CommodityKind.VampireThirst);
                motives.DisableMotive(CommodityKind.Fatigue);
                // Every motive, the new thirst included, is raised by one point.
                foreach (Motive motive in motives.AllMotives)
                {
                    motive.Value += 1f;
                }
                // The broadcaster calls VampireOnEnterCallback and VampireOnExitCallback as Sims
                // enter or leave its range, and OnRemoval disposes it.
                this.ReactionBroadcaster = new Sims3.Gameplay.Autonomy.ReactionBroadcaster(owningSim, kVampireReactionParams, new ReactionBroadcaster.BroadcastCallback(this.VampireOnEnterCallback), new ReactionBroadcaster.BroadcastCallback(this.VampireOnExitCallback));
                 // If the Sim appears at night, the sunset alarm would not fire until the next
                 // evening, so the night benefits are applied now.
                 if (SimClock.IsNightTime())
                {
                    this.SunsetCallback();
                }
                // Removes buffs listed in kBuffsToRemoveOnAddition, such as Hunted, that a vampire
                // should no longer carry.
                foreach (BuffNames names in kBuffsToRemoveOnAddition)
                {
                    owningSim.BuffManager.RemoveElement(names);
                }
                // A vampire in the active household that was hunting this Sim drops it, since a
                // vampire cannot give plasma.
                if (Sims3.Gameplay.CAS.Household.ActiveHousehold != null)
                {
                    foreach (Sim sim in Sims3.Gameplay.CAS.Household.ActiveHousehold.Sims)
                    {
                        OccultVampire occultType = sim.OccultManager.GetOccultType(Sims3.UI.Hud.OccultTypes.Vampire) as OccultVampire;
                        if ((occultType != null) && (occultType.mHuntedSimDescription == owningSim.SimDescription))
                        {
                            occultType.ClearHuntedSim();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Registers daily alarms for young adult and older vampires with a live Sim; as
        /// NeverPersisted alarms they are not saved and must be added again whenever handlers are
        /// set up.
        /// </summary>
        public override void SetupSimHandlers()
        {
            base.SetupSimHandlers();
            if (((this.mOwningSim != null) && this.mOwningSim.SimDescription.YoungAdultOrAbove))
            {
                this.mVampireAlarmNight = this.mOwningSim.AddAlarmDay(World.GetSunsetTime(), Sims3.Gameplay.Utilities.DaysOfTheWeek.All, new Sims3.Gameplay.Utilities.AlarmTimerCallback(this.SunsetCallback), this.mOwningSim.FullName + "'s Vampire Alarm - Sunset", Sims3.Gameplay.Utilities.AlarmType.NeverPersisted);
                this.mVampireAlarmDay = this.mOwningSim.AddAlarmDay(World.GetSunriseTime(), Sims3.Gameplay.Utilities.DaysOfTheWeek.All, new Sims3.Gameplay.Utilities.AlarmTimerCallback(this.SunriseCallback), this.mOwningSim.FullName + "'s Vampire Alarm - Sunrise", Sims3.Gameplay.Utilities.AlarmType.NeverPersisted);
            }
        }

        /// <summary>
        /// Undoes OnAddition and SetupInstantiatedSim; with no live Sim nothing here runs.
        /// </summary>
        public override void OnRemoval(Sims3.Gameplay.CAS.SimDescription simDes)
        {
            Sim createdSim = simDes.CreatedSim;
            if (createdSim != null)
            {
                World.ObjectSetVisualOverride(createdSim.ObjectId, eVisualOverrideTypes.None, null);
                // While the Sim's current interaction is Drink, the birthmark and dental body
                // types are kept; otherwise they are removed from every outfit.
                if (!(createdSim.CurrentInteraction is Drink))
                {
                    simDes.RemoveBodyTypeFromAllOutfits(BodyTypes.VampireBirthmark);
                    simDes.RemoveBodyTypeFromAllOutfits(BodyTypes.DentalAndBirthmarks);
                }
                // Forces a re-dress so the visual and outfit changes show at once.
                createdSim.SwitchToOutfitWithoutSpin(Sim.ClothesChangeReason.Force, createdSim.CurrentOutfitCategory, true);
                createdSim.TraitManager.RemoveElement(TraitNames.VampireHiddenTrait);
                if (simDes.YoungAdultOrAbove)
                {
                    // Each alarm is removed only if registered, then marked invalid so a second
                    // removal is skipped.
                    if (this.mVampireAlarmNight != Sims3.Gameplay.Utilities.AlarmHandle.kInvalidHandle)
                    {
                        createdSim.RemoveAlarm(this.mVampireAlarmNight);
                        this.mVampireAlarmNight = Sims3.Gameplay.Utilities.AlarmHandle.kInvalidHandle;
                    }
                    if (this.mVampireAlarmDay != Sims3.Gameplay.Utilities.AlarmHandle.kInvalidHandle)
                    {
                        createdSim.RemoveAlarm(this.mVampireAlarmDay);
                        this.mVampireAlarmDay = Sims3.Gameplay.Utilities.AlarmHandle.kInvalidHandle;
                    }
                    // Reuses SunriseCallback to subtract the night modifiers and remove
                    // VampiricVigor; it also clears the prey and the mind-read list.
                    if (this.mAppliedNightBenefits)
                    {
                        this.SunriseCallback();
                    }
                    // The saved food comes back only while the favourite is still Blood, so a
                    // favourite changed later is left alone.
                    if (simDes.FavoriteFood == FavoriteFoodType.Blood)
                    {
                        simDes.FavoriteFood = simDes.OccultManager.PreviousFavoriteFood;
                        (Responder.Instance.HudModel as HudModel).OnSimFavoritesChanged(createdSim.ObjectId);
                    }
                    // Reverses the motive swap: thirst out, Hunger back, Fatigue enabled.
                    createdSim.Motives.RemoveMotive(CommodityKind.VampireThirst);
                    createdSim.Motives.CreateMotive(CommodityKind.Hunger);
                    createdSim.Motives.EnableMotive(CommodityKind.Fatigue);
                    ActiveTopic.RemoveTopicFromSim(createdSim, "Vampire Topic");
                    // Disposed and nulled so a later addition starts with a new broadcaster.
                    if (this.ReactionBroadcaster != null)
                    {
                        this.ReactionBroadcaster.Dispose();
                        this.ReactionBroadcaster = null;
                    }
                    foreach (BuffNames names in kBuffsToRemoveOnRemoval)
                    {
                        createdSim.BuffManager.RemoveElement(names);
                    }
                }
            }
        }

        /// <summary>
        /// Changes the HUD data only for young adult and older vampires with a live Sim; younger
        /// ones keep the default motive panel.
        /// </summary>
        public override void UpdateSimOccultInfo(ref SimInfo.SimOccultInfo info)
        {
            if (((this.mOwningSim != null) && this.mOwningSim.SimDescription.YoungAdultOrAbove))
            {
                info.OccultType = this.ClassOccultType;
                info.OccultProductVersion = ProductVersion.EP3;
                info.ShowGenderIcon = false;
                info.ShowAgeIcon = true;
                // Motive slot 0 keeps its position but gets vampire hunger text and icons, and
                // slot 2 gets a vampire energy description and icon.
                info.MotiveNameID[0] = "Ui/Caption/HUD/MotivesPanel:MotiveHungerVampire";
                info.MotiveDescriptionID[0] = "Ui/Caption/HUD/MotivesPanel:MotiveDescriptionHungerVampire";
                info.MotiveDescriptionID[2] = "Ui/Caption/HUD/MotivesPanel:MotiveDescriptionEnergyVampire";
                ResourceKey[,] motiveIconPNGKey = info.MotiveIconPNGKey;
                motiveIconPNGKey[0, 0] = ResourceKey.CreatePNGKey("motivehunger_vampire1", 0UL);
                motiveIconPNGKey[0, 1] = ResourceKey.CreatePNGKey("motivehunger_vampire2", 0UL);
                motiveIconPNGKey[2, 0] = ResourceKey.CreatePNGKey("motiveenergy_vampire1", 0UL);
            }
        }

        /// <summary>
        /// Effect name used for this Sim's sleep visuals.
        /// </summary>
        public override string SleepFX
        {
            get
            {
                return "ep3VampireZZZ";
            }
        }

        /// <summary>
        /// Restores the vampire visual override, skipped while any tan, sunburn, frostbite or
        /// spray-tan buff is present.
        /// </summary>
        public override void FixUpOccult(Sims3.Gameplay.CAS.SimDescription simDescription)
        {
            this.mOwningSim = simDescription.CreatedSim;
            if (!this.mOwningSim.BuffManager.HasAnyElement(new BuffNames[] { BuffNames.Suntanned, BuffNames.Sunburnt, BuffNames.Frostbitten, BuffNames.SprayTanBad, BuffNames.SprayTanDiscolored, BuffNames.SprayTanUneven }))
            {
                World.ObjectSetVisualOverride(this.mOwningSim.ObjectId, eVisualOverrideTypes.DefaultLookItCameFrom | eVisualOverrideTypes.Unk2, null);
            }
        }

        /// <summary>
        /// Repeats the motive swap from SetupInstantiatedSim, without filling thirst or raising
        /// motives, for young adults and older.
        /// </summary>
        public override void CreateMotives(Sim sim, InteractionScorer scorer)
        {
            if (sim.SimDescription.YoungAdultOrAbove)
            {
                sim.Motives.RemoveMotive(CommodityKind.Hunger);
                sim.Motives.CreateMotive(CommodityKind.VampireThirst);
                sim.Motives.DisableMotive(CommodityKind.Fatigue);
            }
        }

        /// <summary>
        /// A Sim already Nauseous is always knocked out; otherwise the coin flip gives an even
        /// chance of KnockedOut or Nauseous. CoinFlip is only called when the Nauseous check is
        /// false.
        /// </summary>
        public static void GarlicEffects(Sim vampire, Origin buffOrigin)
        {
            if (vampire.BuffManager.HasElement(BuffNames.Nauseous) || RandomUtil.CoinFlip())
            {
                vampire.BuffManager.AddElement(BuffNames.KnockedOut, buffOrigin);
            }
            else
            {
                vampire.BuffManager.AddElement(BuffNames.Nauseous, buffOrigin);
            }
        }

        /// <summary>
        /// Non-vampires always pass; a vampire is blocked while it has any of the Exhausted,
        /// Sleepy, Tired or TooMuchSun buffs.
        /// </summary>
        public static bool IsNotVampireOrAllowedToFastRun(Sim sim)
        {
            if (sim.SimDescription.IsVampire)
            {
                return !sim.BuffManager.HasAnyElement(new BuffNames[] { BuffNames.Exhausted, BuffNames.Sleepy, BuffNames.Tired, BuffNames.TooMuchSun });
            }
            return true;
        }

        /// <summary>
        /// The feeder must be a vampire. The target must be young adult or older, not a ghost,
        /// mummy, robot, vampire, genie, alien or pregnant, and not Weakened.
        /// </summary>
        public static bool CanSimProvidePlasma(Sim vampire, Sim target, bool checkBloodRelated)
        {
            SimDescription simDesc = target.SimDescription;
            if (((((vampire.SimDescription.IsVampire && simDesc.YoungAdultOrAbove) && !(simDesc.IsGhost || simDesc.IsMummy)) && (!simDesc.IsRobot && !simDesc.IsVampire)) && ((!simDesc.IsGenie && !simDesc.IsPregnant) && !target.BuffManager.HasElement(BuffNames.Weakened))) && !simDesc.IsAlien)
            {
                OccultImaginaryFriend friend;
                // An imaginary friend is rejected while it is not real.
                if (OccultImaginaryFriend.TryGetOccultFromSim(target, out friend) && !friend.IsReal)
                {
                    return false;
                }
                // With checkBloodRelated, relatives are rejected, so a vampire cannot feed on its
                // own parent in a hunt.
                return (!checkBloodRelated || !vampire.Genealogy.IsBloodRelated(target.Genealogy));
            }
            return false;
        }

        /// <summary>
        /// Run by the sunset alarm, and by SetupInstantiatedSim when the Sim appears at night.
        /// </summary>
        private void SunsetCallback()
        {
            if (this.mOwningSim != null)
            {
                this.mOwningSim.BuffManager.RemoveElement(BuffNames.HeatingUp);
                // Sets Blood as favourite again each evening and refreshes the HUD only if it
                // changed.
                if (this.mOwningSim.SimDescription.FavoriteFood != FavoriteFoodType.Blood)
                {
                    this.mOwningSim.SimDescription.FavoriteFood = FavoriteFoodType.Blood;
                    (Responder.Instance.HudModel as HudModel).OnSimFavoritesChanged(this.mOwningSim.ObjectId);
                }
                // The night benefits are skipped if they are already on, or while the Sim has
                // TooMuchSun.
                if (!this.mAppliedNightBenefits && !this.mOwningSim.BuffManager.HasElement(BuffNames.TooMuchSun))
                {
                    // Each category gets the tunable minus one; with the default of 2, each
                    // category modifier goes up by 1.
                    this.mOwningSim.SkillManager.AddToCategoryGainModifier(SkillCategory.Artistic, kSkillGainModifierArtistic - 1);
                    this.mOwningSim.SkillManager.AddToCategoryGainModifier(SkillCategory.Creative, kSkillGainModifierCreative - 1);
                    this.mOwningSim.SkillManager.AddToCategoryGainModifier(SkillCategory.Mental, kSkillGainModifierMental - 1);
                    this.mOwningSim.SkillManager.AddToCategoryGainModifier(SkillCategory.Musical, kSkillGainModifierMusical - 1);
                    this.mOwningSim.SkillManager.AddToCategoryGainModifier(SkillCategory.Physical, kSkillGainModifierPhysical - 1);
                    this.mOwningSim.BuffManager.AddElement(BuffNames.VampiricVigor, Origin.FromNightTime);
                    this.mAppliedNightBenefits = true;
                }
            }
        }

        /// <summary>
        /// Run by the sunrise alarm and by OnRemoval. The modifiers are subtracted only if
        /// mAppliedNightBenefits shows they were added.
        /// </summary>
        private void SunriseCallback()
        {
            if (this.mOwningSim != null)
            {
                if (this.mAppliedNightBenefits)
                {
                    RemoveVampireSkillModifiers(this.mOwningSim.SkillManager);
                    this.mOwningSim.BuffManager.RemoveElement(BuffNames.VampiricVigor);
                }
            }
            // These resets run even without a live Sim, so the day starts with no benefits flag
            // and no prey.
            this.mAppliedNightBenefits = false;
            this.ClearHuntedSim();
            this.mSimsMindRead = null;
        }

        /// <summary>
        /// Must subtract exactly what SunsetCallback adds; changing one set of amounts without the
        /// other leaves the category modifiers off balance.
        /// </summary>
        public static void RemoveVampireSkillModifiers(SkillManager skillManager)
        {
            skillManager.SubtractFromCategoryGainModifier(SkillCategory.Artistic, kSkillGainModifierArtistic - 1);
            skillManager.SubtractFromCategoryGainModifier(SkillCategory.Creative, kSkillGainModifierCreative - 1);
            skillManager.SubtractFromCategoryGainModifier(SkillCategory.Mental, kSkillGainModifierMental - 1);
            skillManager.SubtractFromCategoryGainModifier(SkillCategory.Musical, kSkillGainModifierMusical - 1);
            skillManager.SubtractFromCategoryGainModifier(SkillCategory.Physical, kSkillGainModifierPhysical - 1);
        }

        /// <summary>
        /// A Sim entering range gets Hunted unless it has the Brave, Daredevil or Evil trait, the
        /// Blizzard buff, is a vampire, or is a friend or partner. Relationship.Get with false does
        /// not create a relationship.
        /// </summary>
        private void VampireOnEnterCallback(Sim s, ReactionBroadcaster rb)
        {
            Sim broadcastingObject = rb.BroadcastingObject as Sim;
            if (!s.TraitManager.HasAnyElement(new TraitNames[] { TraitNames.Brave, TraitNames.Daredevil, TraitNames.Evil }) && ((!s.BuffManager.HasElement(BuffNames.Blizzard) && !s.SimDescription.IsVampire) && (Relationship.Get(broadcastingObject, s, false) == null || !Relationship.Get(broadcastingObject, s, false).AreFriendsOrRomantic())))
            {
                // The buff is tied to this vampire's description id, so it can later be removed
                // for this vampire alone.
                s.BuffManager.AddElement(BuffNames.Hunted, Origin.FromUnfriendlyVampire, broadcastingObject.SimDescription.SimDescriptionId);
            }
            else
            {
                // A Sim that does not qualify has any Hunted buff from this vampire removed, for
                // when its state changed since it last entered range.
                s.BuffManager.RemoveElement(BuffNames.Hunted, broadcastingObject.SimDescription.SimDescriptionId);
            }
        }

        private void VampireOnExitCallback(Sim s, ReactionBroadcaster rb)
        {
            Sim broadcastingObject = rb.BroadcastingObject as Sim;
            // Leaving the range removes this vampire's Hunted buff and makes the Sim react to
            // danger, but only if it had a Hunted buff.
            if (s.BuffManager.HasElement(BuffNames.Hunted))
            {
                s.BuffManager.RemoveElement(BuffNames.Hunted, broadcastingObject.SimDescription.SimDescriptionId);
                TraitFunctions.TraitReactionToDanger(s, ReactionSpeed.Immediate);
            }
        }

        /// <summary>
        /// Relationship.Get with true creates a relationship if there is none, then the prey is
        /// stored, tagged on the map and shown in the occult UI.
        /// </summary>
        private void SetHuntedSim(Sim sim)
        {
            Relationship.Get(this.mOwningSim, sim, true);
            this.mHuntedSimDescription = sim.SimDescription;
            this.mPreyMapTag = new VampirePreyMapTag(sim, this.mOwningSim, MapTagType.Vampire_Feed);
            this.mOwningSim.MapTagManager.AddTag(this.mPreyMapTag);
            this.mOwningSim.OccultManager.UpdateOccultUI();
        }

        /// <summary>
        /// Safe to call with no prey; the tag is removed only if present, and the UI is refreshed
        /// in any case.
        /// </summary>
        private void ClearHuntedSim()
        {
            if (this.mPreyMapTag != null)
            {
                this.mOwningSim.MapTagManager.RemoveTag(this.mPreyMapTag);
                this.mPreyMapTag = null;
            }
            this.mHuntedSimDescription = null;
            this.mOwningSim.OccultManager.UpdateOccultUI();
        }

        /// <summary>
        /// Unlike AddSimDrunkFrom, this does not check for duplicates.
        /// </summary>
        public void ReadMind(SimDescription target)
        {
            if (this.mSimsMindRead == null)
            {
                this.mSimsMindRead = new List<ulong>();
            }
            this.mSimsMindRead.Add(target.SimDescriptionId);
        }

        /// <summary>
        /// False for any target when nothing has been read since the last sunrise.
        /// </summary>
        public bool HasSimBeenMindRead(SimDescription target)
        {
            return ((this.mSimsMindRead != null) && this.mSimsMindRead.Contains(target.SimDescriptionId));
        }

        /// <summary>
        /// Counts Sims within kAskToTurnTooManyPeopleDistance of the target that are not vampires,
        /// not the actor or the target, and in the actor's room. With the defaults 5 and 3, three
        /// such bystanders return true.
        /// </summary>
        public static bool AskToTurnTooManySimsCloseBy(Sim actor, Sim target)
        {
            int num = 0;
            foreach (Sim sim in Queries.GetObjects<Sim>(target.Position, kAskToTurnTooManyPeopleDistance))
            {
                if ((!sim.SimDescription.IsVampire && (sim != actor)) && (sim != target)  && (sim.RoomId == actor.RoomId))
                {
                    num++;
                }
            }
            return (num >= kAskToTurnTooManyPeopleSimCount);
        }

        /// <summary>
        /// Duplicates are allowed, as in ReadMind.
        /// </summary>
        public void MadeThoughtAbout(SimDescription target)
        {
            if (this.mSimsMadeThoughtAbout == null)
            {
                this.mSimsMadeThoughtAbout = new List<ulong>();
            }
            this.mSimsMadeThoughtAbout.Add(target.SimDescriptionId);
        }

        public bool HasSimBeenThoughtAbout(SimDescription target)
        {
            return ((this.mSimsMadeThoughtAbout != null) && this.mSimsMadeThoughtAbout.Contains(target.SimDescriptionId));
        }

        /// <summary>
        /// Only for selectable Sims with a home lot and with the EP3 product installed; the mailbox
        /// receives kNumVampireFruitsToGive fruit ingredients.
        /// </summary>
        public static void GiveVampireFruit(Sim sim)
        {
            if (sim.LotHome != null && sim.IsSelectable && GameUtils.IsInstalled(ProductVersion.EP3))
            {
                Mailbox mailBox = sim.LotHome.FindMailbox();
                IngredientData data = IngredientData.NameToDataMap["VampireFruit"];
                for (int i = 0; i < kNumVampireFruitsToGive; i++)
                {
                    mailBox.AddMail(Ingredient.Create(data), false);
                }
            }
        }

        /// <summary>
        /// True when the Sim is treated as indoors, or when its posture can shield it from the
        /// weather.
        /// </summary>
        public static bool IsProtectedFromTheSun(Sim sim)
        {
            if (SimTemperature.OutsideSimIsConsideredInside(sim))
            {
                return true;
            }
            if (((SimTemperature.GetAnyPostureThatProtectsFromWeather(sim) != null) && SimTemperature.GetAnyPostureThatProtectsFromWeather(sim).CanProtectFromTheWeather()))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Duplicate ids are ignored, so SimsDrunkFromCount counts distinct Sims.
        /// </summary>
        public void AddSimDrunkFrom(ulong id)
        {
            if (this.mSimsDrunkFrom == null)
            {
                this.mSimsDrunkFrom = new List<ulong>();
            }
            if (!this.mSimsDrunkFrom.Contains(id))
            {
                this.mSimsDrunkFrom.Add(id);
            }
        }

        /// <summary>
        /// Duplicate ids are ignored, so SimsTurnedCount counts distinct Sims, as the
        /// lifetime-turns tunable needs.
        /// </summary>
        public void AddSimTurned(ulong id)
        {
            if (this.mSimsTurned == null)
            {
                this.mSimsTurned = new List<ulong>();
            }
            if (!this.mSimsTurned.Contains(id))
            {
                this.mSimsTurned.Add(id);
            }
        }

        /// <summary>
        /// Zero when no Sim has been fed on yet and the list was never created.
        /// </summary>
        public int SimsDrunkFromCount
        {
            get
            {
                if (this.mSimsDrunkFrom == null)
                {
                    return 0;
                }
                return this.mSimsDrunkFrom.Count;
            }
        }

        public int SimsTurnedCount
        {
            get
            {
                if (this.mSimsTurned == null)
                {
                    return 0;
                }
                return this.mSimsTurned.Count;
            }
        }
        #region Properties

        /// <summary>
        /// Exposes mAppliedNightBenefits to other code.
        /// </summary>
        public bool AppliedNightBenefits
        {
            get
            {
                return this.mAppliedNightBenefits;
            }
        }

        public Sims3.Gameplay.MapTags.VampirePreyMapTag PreyMapTag
        {
            get
            {
                return this.mPreyMapTag;
            }
        }

        public Sims3.Gameplay.CAS.SimDescription HuntedSimDescription
        {
            get
            {
                return this.mHuntedSimDescription;
            }
        }
        #endregion

        /// <summary>
        /// Copies the prey and the mind-read and thought-about lists from a previous vampire
        /// occult; mSimsDrunkFrom, mSimsTurned and mAppliedNightBenefits are not carried over here.
        /// </summary>
        public override void MergeOccultData(OccultBaseClass oldOccult)
        {
            if (!(oldOccult as OccultVampire == null))
            {
                OccultVampire vampire = oldOccult as OccultVampire;
                this.mHuntedSimDescription = vampire.mHuntedSimDescription;
                if (vampire.mPreyMapTag != null)
                {
                    // The old prey tag is added to this owner's tag manager so the map marker
                    // stays.
                    this.mPreyMapTag = vampire.mPreyMapTag;
                    MapTagManager mapTags = this.mOwningSim.MapTagManager;
                    if (mapTags != null)
                    {
                        mapTags.AddTag(this.mPreyMapTag);
                    }
                }
                // Each list is taken only when the old one exists, so an existing list here is not
                // replaced with null.
                if (vampire.mSimsMindRead != null)
                {
                    this.mSimsMindRead = vampire.mSimsMindRead;
                }
                if (vampire.mSimsMadeThoughtAbout != null)
                {
                    this.mSimsMadeThoughtAbout = vampire.mSimsMadeThoughtAbout;
                }
            }
        }
        #region Static Tunings

        /// <summary>
        /// Night skill gain factor; SunsetCallback adds this value minus one, so 1 adds nothing.
        /// </summary>
        [Tunable, TunableComment("The vampire skill gain modifier for artistic skills.")]
        public static float kSkillGainModifierArtistic = 2;
        [TunableComment("The vampire skill gain modifier for creative skills."), Tunable]
        public static float kSkillGainModifierCreative = 2;
        [Tunable, TunableComment("The vampire skill gain modifier for mental skills.")]
        public static float kSkillGainModifierMental = 2;
        [Tunable, TunableComment("The vampire skill gain modifier for musical skills.")]
        public static float kSkillGainModifierMusical = 2;
        [Tunable, TunableComment("The vampire skill gain modifier for physical skills.")]
        public static float kSkillGainModifierPhysical = 2;
        /// <summary>
        /// Radius around the target used by AskToTurnTooManySimsCloseBy.
        /// </summary>
        [TunableComment("Range: Positive floats.  Description:  The distance check in which we see how many non-vampire Sims are close to the Vampire."), Tunable]
        private static float kAskToTurnTooManyPeopleDistance = 5;
        /// <summary>
        /// The bystander count at or above which AskToTurnTooManySimsCloseBy returns true.
        /// </summary>
        [TunableComment("Range: Positive integers.  Description:  The minimum number of non-vampires within the radious of kAskToTurnTooManyPeopleDistance for the 'Ask To Turn' social to fail."), Tunable]
        private static int kAskToTurnTooManyPeopleSimCount = 3;
        [TunableComment("How many vampire fruits a Sim will receive in their mailbox the day after being bit by a vampire."), Tunable]
        private static int kNumVampireFruitsToGive = 3;
        /// <summary>
        /// Params for the broadcaster made in SetupInstantiatedSim.
        /// </summary>
        [Tunable, TunableComment("Broadcaster for reacting to a vampire.")]
        private static ReactionBroadcasterParams kVampireReactionParams = new ReactionBroadcasterParams();
        /// <summary>
        /// Removed by SetupInstantiatedSim from young adult and older vampires.
        /// </summary>
        [TunableComment("Buffs to remove when a Sim becomes a vampire."), Tunable]
        private static BuffNames[] kBuffsToRemoveOnAddition = new BuffNames[] { BuffNames.ItsDark, BuffNames.Hunted, BuffNames.Weakened };
        /// <summary>
        /// Removed by OnRemoval from young adult and older Sims.
        /// </summary>
        [Tunable, TunableComment("Buffs to remove when a vampire returns to normal Sim status.")]
        private static BuffNames[] kBuffsToRemoveOnRemoval = new BuffNames[] { BuffNames.HeatingUp, BuffNames.TooMuchSun, BuffNames.SanguineSnack, BuffNames.Sated, BuffNames.VampiricVigor };
        [TunableComment("Range: 0-100"), Tunable]
        public static float kHypnoticGazeSuccessChance = 50;
        [TunableComment("Range: 0-100.  If Hypnotic Gaze fails, the Vampire has this percent chance of getting Dazed"), Tunable]
        public static float kHypnoticGazeBackfireChance = 50;
        [Tunable, TunableComment("Number of Sims that a Vampire must turn into vampires to achieve the Vampire Lifetime Wish")]
        public static int kLifetimeTurnsRequired = 5;
        [TunableComment("Thirst decay is multiplied by this amount if the vampire has the SuperVampire LHR"), Tunable]
        public static float kSuperVampireThirstDecayMultiplier = 0.5f;
        #endregion

        /// <summary>
        /// Plays the transformation animation on the actor and makes the actor a vampire.
        /// </summary>
        public class TurnIntoVampire : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                // A one-shot handler for script event 101 runs EventCallbackTransform during the
                // Transform animation.
                base.EnterStateMachine("TurnIntoVampire", "Enter", "x");
                base.AddOneShotScriptEventHandler(101, new SacsEventHandler(this.EventCallbackTransform));
                base.AnimateSim("Transform");
                base.AnimateSim("Exit");
                return true;
            }

            public override void Cleanup()
            {
                // If the animation ended before event 101 fired, the occult is added here so the
                // interaction still ends with a vampire.
                if (!base.Actor.SimDescription.IsVampire)
                {
                    base.Actor.OccultManager.AddOccultType(Sims3.UI.Hud.OccultTypes.Vampire, true, false, false);
                }
                base.Cleanup();
            }

            private void EventCallbackTransform(StateMachineClient sender, IEvent evt)
            {
                // The sting plays only if the actor is selectable, at the same point as the
                // transformation.
                base.Actor.Play3dStingIfSelectable("sting_vampire_turn");
                base.Actor.OccultManager.AddOccultType(Sims3.UI.Hud.OccultTypes.Vampire, true, false, false); 
            }

            /// <summary>
            /// The test uses the immediate-change rule, so teens and younger targets are refused.
            /// </summary>
            private sealed class Definition : InteractionDefinition<Sim, Sim, OccultVampire.TurnIntoVampire>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return OccultVampire.CanBecomeVampire(target.SimDescription, true);
                }
            }
        }

        /// <summary>
        /// Terrain interaction: the vampire walks to a clicked point, highlights eligible Sims on
        /// the lot, and drops one at random each loop until one is left as prey.
        /// </summary>
        public class VampireHunt : TerrainInteraction
        {
            /// <summary>
            /// Candidates still highlighted; LoopDel shrinks it until one or none is left.
            /// </summary>
            private List<Sim> mHuntableSims;
            /// <summary>
            /// Set only when the loop ends with one candidate; Cleanup uses a null value to tell
            /// that highlights may still be on.
            /// </summary>
            private Sim mHuntedSim;

            public override ThumbnailKey GetIconKey()
            {
                return new ThumbnailKey(ResourceKey.CreatePNGKey("w_hunt_for_blood", 0UL), ThumbnailSize.Large);
            }

            protected override bool Run()
            {
                // Routes to within 2 units of the clicked point, limited to the room at that
                // point; a failed route ends the interaction before anything is highlighted.
                Route route = base.Actor.CreateRoute();
                LotLocation location = LotLocation.Invalid;
                ulong lotid = World.GetLotLocation(base.Hit.mPoint, ref location);
                route.PlanToPointRadialRange(base.Hit.mPoint, 0f, 2f, Sims3.SimIFace.RouteDistancePreference.PreferNothing, Sims3.SimIFace.RouteOrientationPreference.DontCare, lotid, new int[] { location.mRoom });
                if (!base.Actor.DoRoute(route))
                {
                    return false;
                }
                // Candidates come from the actor's current lot after routing, filtered by
                // CanBeHunted.
                mHuntableSims = base.Actor.LotCurrent.GetSims(new Predicate<Sim>(this.CanBeHunted));
                foreach (Sim sim in this.mHuntableSims)
                {
                    World.ObjectSetVisualOverride(sim.ObjectId, eVisualOverrideTypes.DefaultLookItCameFrom | eVisualOverrideTypes.Unk1 | eVisualOverrideTypes.Unk2, null);
                    // Yields after each highlight so a large lot does not hold the simulator in
                    // one step.
                    Simulator.Sleep(0);
                }
                EnterStateMachine("VampireHunt", "Enter", "x");
                AnimateSim("Hunt Loop");
                // LoopDel runs every kRemoveSimFromListEveryXMinutes until it adds the Finished
                // exit reason.
                DoLoop(Sims3.Gameplay.Actors.ExitReason.Default, LoopDel, mCurrentStateMachine, kRemoveSimFromListEveryXMinutes);
                AnimateSim("Exit");
                EventTracker.SendEvent(EventTypeId.kVampireHunted, Actor);
                return true;
            }

            /// <summary>
            /// Only Sims outside the actor's household can be prey; bartenders on duty, the Grim
            /// Reaper, genies and Bonehilda are excluded, then the plasma rules apply with the
            /// blood-relative check.
            /// </summary>
            private bool CanBeHunted(Sim sim)
            {
                if (base.Actor.Household != sim.Household)
                {
                    if (sim.SimDescription.HasActiveRole && (sim.SimDescription.AssignedRole.Type == Role.RoleType.Bartender))
                    {
                        return false;
                    }
                    if (sim.Service is GrimReaper)
                    {
                        return false;
                    }
                    if (sim.OccultManager.HasOccultType(Sims3.UI.Hud.OccultTypes.Genie))
                    {
                        return false;
                    }
                    if (sim.SimDescription.IsBonehilda)
                    {
                        return false;
                    }
                    if (CanSimProvidePlasma(base.Actor, sim, true))
                    {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Each tick drops candidates that left the lot, then removes one at random while more
            /// than one is left. With four candidates who stay, three ticks remove one each and the
            /// fourth picks the last.
            /// </summary>
            private void LoopDel(StateMachineClient smc, InteractionInstance.LoopData loopData)
            {
                // Iterates over a copy because Sims are removed from mHuntableSims inside the
                // loop.
                List<Sim> list = new List<Sim>(this.mHuntableSims);
                foreach (Sim sim in list)
                {
                    if (sim.LotCurrent != base.Actor.LotCurrent)
                    {
                        World.ObjectSetVisualOverride(sim.ObjectId, eVisualOverrideTypes.None, null);
                        this.mHuntableSims.Remove(sim);
                    }
                }
                if (this.mHuntableSims.Count > 1)
                {
                    Sim randomObjectFromList = RandomUtil.GetRandomObjectFromList<Sim>(this.mHuntableSims);
                    World.ObjectSetVisualOverride(randomObjectFromList.ObjectId, eVisualOverrideTypes.None, null);
                    this.mHuntableSims.Remove(randomObjectFromList);
                }
                else
                {
                    // With none left the hunt still finishes, but no prey is set.
                    if (this.mHuntableSims.Count > 0)
                    {
                        this.mHuntedSim = this.mHuntableSims[0];
                        OccultVampire occultType = base.Actor.OccultManager.GetOccultType(Sims3.UI.Hud.OccultTypes.Vampire) as OccultVampire;
                        if ( occultType != null )
                        {
                            occultType.SetHuntedSim(this.mHuntedSim);
                        }
                        World.ObjectSetVisualOverride(this.mHuntedSim.ObjectId, eVisualOverrideTypes.None, null);
                    }
                    // Ending the loop here lets Run play the Exit animation.
                    base.Actor.AddExitReason(ExitReason.Finished);
                    EventTracker.SendEvent(EventTypeId.kHunt, base.Actor);
                }
            }

            /// <summary>
            /// When a prey was picked, LoopDel already cleared every other highlight; otherwise the
            /// remaining candidates still carry the override and are cleared here.
            /// </summary>
            public override void Cleanup()
            {
                if ((this.mHuntedSim == null) && (this.mHuntableSims != null))
                {
                    foreach (Sim sim in this.mHuntableSims)
                    {
                        World.ObjectSetVisualOverride(sim.ObjectId, eVisualOverrideTypes.None, null);
                    }
                }
                base.Cleanup();
            }

            /// <summary>
            /// Loop interval for LoopDel, in game minutes.
            /// </summary>
            [Tunable, TunableComment("While hunting, a vampire will remove a Sim from the list of potential Sims every X minutes until one remains.")]
            public static float kRemoveSimFromListEveryXMinutes = 3f;

            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, Terrain, OccultVampire.VampireHunt>
            {
                /// <summary>
                /// Always passes; the real checks need the hit point and are in the parameters
                /// overload below.
                /// </summary>
                protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // The base result is returned unchanged when it does not pass.
                    InteractionTestResult testResult = base.Test(ref parameters, ref greyedOutTooltipCallback);
                    if (!InteractionDefinitionUtilities.IsPass(testResult))
                    {
                        return testResult;
                    }
                    Sim actor = parameters.Actor as Sim;
                    Route targetRoute = actor.CreateRoute();
                    // The clicked point must be routable for the actor.
                    if (!targetRoute.IsPointRoutable(parameters.Hit.mPoint))
                    {
                        return InteractionTestResult.GenericFail;
                    }
                    Lot atPoint = LotManager.GetLotAtPoint(parameters.Hit.mPoint);
                    // Only ground or terrain clicks on a lot other than the world lot can pass;
                    // all other clicks fall through to the final failure.
                    if ((atPoint != null) && !atPoint.IsWorldLot)
                    {
                        if ((parameters.Hit.mType == GameObjectHitType.FloorOrGround) || (parameters.Hit.mType == GameObjectHitType.ConstraintTerrain))
                        {
                            // A Sim without the vampire occult fails with no tooltip.
                            OccultVampire occultType = actor.OccultManager.GetOccultType(Sims3.UI.Hud.OccultTypes.Vampire) as OccultVampire;
                            if (occultType == null)
                            {
                                return InteractionTestResult.GenericFail;
                            }
                            // Exhausted, TooMuchSun and an existing prey each fail with their own
                            // greyed-out tooltip.
                            if (actor.BuffManager.HasElement(BuffNames.Exhausted))
                            {
                                greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/ActorSystems/OccultVampire/Hunt:ExhaustedTooltip", new object[] { actor }));
                                return InteractionTestResult.GenericFail;
                            }
                            if (actor.BuffManager.HasElement(BuffNames.TooMuchSun))
                            {
                                greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/ActorSystems/OccultVampire/Hunt:TooMuchSunTooltip", new object[] { actor }));
                                return InteractionTestResult.GenericFail;
                            }
                            if (occultType.mHuntedSimDescription != null)
                            {
                                greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/ActorSystems/OccultVampire/Hunt:AlreadyHaveTargetTooltip", new object[] { actor }));
                                return InteractionTestResult.GenericFail;
                            }
                            // At least one Sim on the clicked lot must pass CanSimProvidePlasma
                            // with the blood-relative check; the test does not apply the other
                            // CanBeHunted rules.
                            bool flag = false;
                            foreach (Sim sim2 in atPoint.GetSims())
                            {
                                if (OccultVampire.CanSimProvidePlasma(actor, sim2, true))
                                {
                                    flag = true;
                                    break;
                                }
                            }
                            if (!flag)
                            {
                                greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/ActorSystems/OccultVampire/Hunt:NoValidSimsTooltip", new object[] { actor }));
                            }
                            return (flag ? InteractionTestResult.Pass : InteractionTestResult.GenericFail);
                        }
                    }
                    return InteractionTestResult.GenericFail;
                }
            }
        }
    }
}

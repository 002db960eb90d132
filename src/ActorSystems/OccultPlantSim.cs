/*
 * Turns a sim into a plant sim and back, and supplies a self-targeted photosynthesize interaction
 * for such sims. OnAddition paints the hair green, adds a hidden trait and the gardening skill,
 * and saves the original skin tone, hair style and hair colours in its own fields and, when
 * present, in CASPlantSimData. It then builds a formal uniform from a name made by
 * CreateUniformName, tints every outfit green and changes the sim into it. ReApplyOutfit and
 * OnRemoval read those same fields later to rebuild or restore the look, and
 * UpdateSimBuilderForAgeUp reuses the chosen uniform number for the next age. Every delayed outfit
 * change follows one order: clear mOutfitIsReady, request the swap with
 * PlayConcealEffectAndSwapOutfit as callback, poll until the flag is set or the poll limit runs
 * out, then call SwapOutfit.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Rewards;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.StoryProgression;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Controller;
using Sims3.UI.GameEntry;
using Sims3.UI.Hud;
using System;
using System.Collections.Generic;
using System.IO;
using Responder = Sims3.Gameplay.UI.Responder;

namespace Sims3.Gameplay.ActorSystems
{
    /// <summary>
    /// Occult type whose instance keeps the saved pre-plant appearance and the occult outfit key
    /// between OnAddition, ReApplyOutfit and OnRemoval, so one instance must stay attached to the
    /// sim for restoration to work.
    /// </summary>
    public class OccultPlantSim : OccultBaseClass
    {

        /// <summary>
        /// Prefixes the entry name with sLocalizationKey and a colon, so "AdoptAPlantSim" is looked
        /// up as "Gameplay/ActorSystems/OccultPlantSim:AdoptAPlantSim".
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(OccultPlantSim.sLocalizationKey + ":" + name, parameters);
        }


        /// <summary>
        /// Same key building as the overload above, but passes isFemale so the localizer can choose
        /// the gendered form of the entry.
        /// </summary>
        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, OccultPlantSim.sLocalizationKey + ":" + name, parameters);
        }


        /// <summary>
        /// UpdateSimBuilderForAgeUp reads this so the uniform for the next age uses the same design
        /// number as the current one.
        /// </summary>
        public uint UniformIndex
        {
            get
            {
                return this.mUniformIndex;
            }
        }

        public override OccultTypes ClassOccultType
        {
            get
            {
                return OccultTypes.PlantSim;
            }
        }

        /// <summary>
        /// Refuses the occult unless EP9 is installed and the description has an occult manager. It
        /// then accepts only a sim that is already a plant sim or has no occult type at all, so a
        /// sim with any other occult is turned away before the base check runs.
        /// </summary>
        public override bool CanAdd(SimDescription simDes, bool fromRestore)
        {
            if (GameUtils.IsInstalled(ProductVersion.EP9) && simDes.OccultManager != null)
            {
                if (simDes.OccultManager.HasOccultType(OccultTypes.PlantSim) || simDes.OccultManager.CurrentOccultTypes == OccultTypes.None)
                {
                    return base.CanAdd(simDes, fromRestore);
                }
            }
            return false;
        }

        /// <summary>
        /// Does nothing unless EP9 is installed and simDes is not null. Babies get only a uniform
        /// number. Toddlers and older either build the uniform (addOutfit) or reload saved values
        /// from CASPlantSimData.
        /// </summary>
        public override void OnAddition(SimDescription simDes, bool addOutfit, bool isReward, bool fromRestore)
        {
            if (GameUtils.IsInstalled(ProductVersion.EP9))
            {
                if (simDes != null)
                {
                    mOldHairColor[0] = simDes.HairColors[0].ActiveColor;
                    mOldHairColor[1] = simDes.HairColors[1].ActiveColor;
                    mOldHairColor[2] = simDes.HairColors[2].ActiveColor;
                    mOldHairColor[3] = simDes.HairColors[3].ActiveColor;
                    // Create a deep shade of green
                    GeneticColor newHairColor = new GeneticColor();
                    // Red and blue are zero and green is a random value between 80 and 200, so
                    // every plant sim gets a pure green of varying depth.
                    newHairColor.BaseColor = new Color(0, RandomUtil.GetInt(80, 200), 0);
                    newHairColor.ActiveColor = newHairColor.BaseColor;
                    newHairColor.DyeColor = newHairColor.BaseColor;
                    // The same GeneticColor instance fills all four hair slots and is also used
                    // for facial hair, body hair and eyebrows.
                    GeneticColor[] newColorArray = new GeneticColor[] { newHairColor, newHairColor, newHairColor, newHairColor };
                    simDes.HairColors = newColorArray;
                    simDes.FacialHairColors = newColorArray;
                    simDes.BodyHairColor = newHairColor;
                    simDes.EyebrowColor = newHairColor;
                    simDes.PropagateHairStyle = true;
                    // CreatedSim can be null for a description with no sim in the world. Every
                    // later use of mOwningSim in this method is guarded for that case.
                    mOwningSim = simDes.CreatedSim;
                    // The hidden trait is added only when missing, so adding the occult again does
                    // not duplicate it.
                    if (!simDes.TraitManager.HasElement(TraitNames.PlantSim))
                    {
                        simDes.TraitManager.AddHiddenElement(TraitNames.PlantSim);
                    }
                    // Babies skip the skill, the saved appearance and the outfit build.
                    // SetupInstantiatedSim later takes their skin index from the description
                    // instead.
                    if (simDes.ToddlerOrAbove)
                    {
                        SkillManager skillManager = simDes.SkillManager;
                        // The gardening skill is reused if the sim already has it, so existing
                        // progress is kept.
                        Skill skill = skillManager.GetElement(SkillNames.Gardening);
                        if (skill == null)
                        {
                            skill = skillManager.AddElement(SkillNames.Gardening);
                        }

                        CASPlantSimData plantSimData = null;
                        // plantSimData stays null when SupernaturalData is missing or is not
                        // CASPlantSimData. In that case the values are kept only in this
                        // instance's fields.
                        if (simDes.SupernaturalData != null)
                        {
                            plantSimData = simDes.SupernaturalData as CASPlantSimData;
                        }

                        // Just above, mCurrentSkinIndex is drawn as kBaseGreenSkinIndex plus a
                        // random amount up to 1 minus it. With the default 0.5 the index lands
                        // between 0.5 and 1.0. The else branch instead reloads everything from
                        // CASPlantSimData without touching any outfit.
                        if (addOutfit)
                        {
                            // Save the skin tone and hair style, color for restoring later.  These can be modified by child custom content
                            // and we don't want to destructively modify or save these values
                            mCurrentSkinIndex = OccultPlantSim.kBaseGreenSkinIndex + RandomUtil.GetFloat(1 - OccultPlantSim.kBaseGreenSkinIndex);

                            mOldSkinToneKey = simDes.SkinToneKey;
                            mOldSkinIndex = simDes.SkinToneIndex;

                            // We need to save only the "key" portion of the resource key so that if we later recreate the hair to revert, we don't
                            // include the tint in the hair style key that we replace on revert. (If tinting were actually supported, we would
                            // save off the tint as well as the hair key.)
                            if (mOwningSim != null)
                            {
                                SimOutfit outfit = mOwningSim.CurrentOutfit;
                                // The search stops at the first hair part of the current outfit.
                                // If there is none, mOldHairStyle keeps its earlier value,
                                // initially kInvalidResourceKey, and OnRemoval then tells the
                                // restore call that no saved style exists.
                                for (int partIndex = 0; partIndex < outfit.Parts.Length; ++partIndex)
                                {
                                    CASPart part = outfit.Parts[partIndex];
                                    if (part.BodyType == BodyTypes.Hair)
                                    {
                                        mOldHairStyle = OutfitUtils.GetNakedKey(part);
                                        break;
                                    }
                                }
                            }

                            // Copying the originals into CASPlantSimData lets a later OnAddition
                            // with addOutfit false reload them in the else branch below.
                            if (plantSimData != null)
                            {
                                plantSimData.OriginalSkinToneKey = mOldSkinToneKey;
                                plantSimData.OriginalSkinToneIndex = mOldSkinIndex;
                                plantSimData.OriginalHairStyleKey = mOldHairStyle;
                                plantSimData.OriginalHairStyleKey = mOldHairStyle;
                                for (int i = 0; i < 4; i++)
                                {
                                    plantSimData.OriginalHairColor[i] = mOldHairColor[i];
                                }
                            }

                            // Add a suit outfit
                            mUniformIndex = 1 + (uint)RandomUtil.GetInt(OccultPlantSim.kNumUniforms - 1);
                            // mUniformIndex was just set to 1 plus a random int bounded by
                            // kNumUniforms - 1. For an adult male with index 2 the name is
                            // "amPlantSimOutfit2", which becomes an EP9 outfit resource key.
                            string uniformName = CreateUniformName(simDes.Age, simDes.Gender, mUniformIndex);
                            ResourceKey pyfKey = ResourceKey.CreateOutfitKeyFromProductVersion(uniformName, ProductVersion.EP9);

                            SimOutfit uniform = OutfitUtils.CreateOutfitForSim(simDes, pyfKey, OutfitCategories.Formal, false);
                            SimOutfit formalOutfit = simDes.GetOutfit(OutfitCategories.Formal, 0);
                            SimBuilder builder = new SimBuilder();
                            builder.Clear();
                            ResourceKey addedSuitOutfitKey = OutfitUtils.ApplyUniformToOutfit(formalOutfit, uniform, simDes, uniform.GetPartsAsFlags(), "ApplyBodyTypeToAllOutfits_" + uniformName, builder);
                            formalOutfit = new SimOutfit(addedSuitOutfitKey);
                            simDes.AddOutfit(formalOutfit, OutfitCategories.Formal, true);
                            builder.Clear();
                            // The cleared builder is reused to load the uniform so its hair colour
                            // can be pulled into the description.
                            OutfitUtils.SetOutfit(builder, uniform, null);
                            OutfitUtils.ExtractOutfitHairColor(simDes, builder);

                            // Also apply the birth mark, hair and beard to all outfits
                            simDes.ApplyBodyTypeToAllOutfits(uniform, 0x4000010002ul, "PlantSimBirthMarkHairBeard");

                            // Alter the skin tone and hair color so that they will apply to all outfits
                            ResourceKey skinToneKey = new ResourceKey(2751605866008866797ul, 0x0354796Au, 0);
                            // Applies the fixed green skin tone key with mCurrentSkinIndex to
                            // every outfit and passes kInvalidResourceKey for the hair style.
                            simDes.SetSkinAndHairForAllOutfits(simDes.Age, skinToneKey, mCurrentSkinIndex, ResourceKey.kInvalidResourceKey, false);

                            // Formal outfit 0 is read again after the skin change, and its key is
                            // the one OnRemoval and ReApplyOutfit later look up in the Formal
                            // category.
                            formalOutfit = simDes.GetOutfit(OutfitCategories.Formal, 0);
                            mOccultOutfitKey = formalOutfit.Key;
                            if (plantSimData != null)
                            {
                                plantSimData.PlantSimOutfitKey = mOccultOutfitKey;
                                plantSimData.UniformIndex = mUniformIndex;
                            }

                            // Changing into the PlantSim uniform
                            if (mOwningSim != null)
                            {
                                // The flag is cleared before the request so only this swap's
                                // callback can set it. The loop sleeps 10 per pass for at most
                                // 50000 passes, and SwapOutfit runs whether or not the callback
                                // fired.
                                mOutfitIsReady = false;
                                mOwningSim.SwitchToOutfitDelayed(formalOutfit, new CASUtils.SwapReadyCallback(PlayConcealEffectAndSwapOutfit));
                                for (int i = 0; !mOutfitIsReady && (i < 50000); ++i)
                                {
                                    Simulator.Sleep(10);
                                }
                                SwapOutfit();
                            }
                        }
                        else
                        {
                            // If CASPlantSimData is absent, the fields keep their defaults.
                            // OnRemoval then falls back to its default skin tone and to the
                            // no-saved-hair-style path.
                            if (plantSimData != null)
                            {
                                mOldSkinToneKey = plantSimData.OriginalSkinToneKey;
                                mOldSkinIndex = plantSimData.OriginalSkinToneIndex;
                                mOldHairStyle = plantSimData.OriginalHairStyleKey;
                                mOccultOutfitKey = plantSimData.PlantSimOutfitKey;
                                mUniformIndex = plantSimData.UniformIndex;
                                for (int i = 0; i < 4; i++)
                                {
                                    mOldHairColor[i] = plantSimData.OriginalHairColor[i];
                                }
                            }
                        }
                    }
                    else
                    {
                        // Only the uniform number is chosen for babies, so a later ReApplyOutfit
                        // or age-up has a design number to use.
                        mUniformIndex = 1 + (uint)RandomUtil.GetInt(OccultPlantSim.kNumUniforms - 1);
                    }
                    // When mOwningSim is null, this setup is left until the sim exists.
                    if (mOwningSim != null)
                    {
                        SetupInstantiatedSim(mOwningSim);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the owningSim argument for the HUD, motives, topic and buffs, but mOwningSim for
        /// walking effects, the selectable check and the baby skin index. mOwningSim must therefore
        /// already be set, as OnAddition and FixUpOccult do.
        /// </summary>
        public override void SetupInstantiatedSim(Sim owningSim)
        {
            base.SetupInstantiatedSim(owningSim);
            HudModel hudModel = Responder.Instance.HudModel as HudModel;
            if (hudModel != null)
            {
                // Tells the HUD the appearance changed so the sim's portrait and info refresh
                // after the occult look is applied.
                hudModel.OnSimAppearanceChanged(owningSim.ObjectId);
            }

            // We need special motives for this occult
            CreateMotives(owningSim, owningSim.Autonomy.InteractionScorer);
            Sims3.Gameplay.Socializing.ActiveTopic.AddToSim(owningSim, "PlantSim Trait Topic");
            // Both buffs are cleared on setup. OnRemoval does not add them back.
            owningSim.BuffManager.RemoveElement(BuffNames.Smelly);
            owningSim.BuffManager.RemoveElement(BuffNames.SqueakyClean);
            SimRoutingComponent sim = mOwningSim.RoutingComponent as SimRoutingComponent;
            // The cast result is used without a null check, so the sim's routing component must be
            // a SimRoutingComponent.
            sim.SetUpOccultWalkingEffects(OccultTypes.PlantSim);
            if (mOwningSim.IsSelectable)
            {
                Tutorialette.TriggerLesson(Lessons.PlantSimMotives, null);
            }
            // Babies never reach the addOutfit branch of OnAddition, so their current skin index
            // becomes the value ReApplyOutfit later applies.
            if (mOwningSim.SimDescription.Baby)
            {
                mCurrentSkinIndex = mOwningSim.SimDescription.SkinToneIndex;
            }
        }

        /// <summary>
        /// Only rebinds mOwningSim to the description's current sim, which can be null. No outfit
        /// or motive work happens here.
        /// </summary>
        public override void FixUpOccult(SimDescription simDescription)
        {
            mOwningSim = simDescription.CreatedSim;
        }

        /// <summary>
        /// Removes the occult outfit from Formal when it is still present. For a sim in the world
        /// it also restores motives and the saved appearance, then changes outfit: through the
        /// delayed swap when the HUD knows the sim, otherwise by a forced switch to the current
        /// category.
        /// </summary>
        public override void OnRemoval(SimDescription simDes)
        {
            Sim sim = simDes.CreatedSim;
            // HasOutfit returns a negative index when the saved key is not in the Formal category,
            // and then nothing is removed.
            int index = simDes.HasOutfit(OutfitCategories.Formal, mOccultOutfitKey);
            if (index >= 0)
            {
                simDes.RemoveOutfit(OutfitCategories.Formal, index, true);
            }

            if (sim != null)
            {
                // Undoes CreateMotives by removing BePlantSim and re-enabling the three motives it
                // froze.
                sim.Motives.RemoveMotive(CommodityKind.BePlantSim);
                sim.Motives.EnableMotive(CommodityKind.Bladder);
                sim.Motives.EnableMotive(CommodityKind.Hunger);
                sim.Motives.EnableMotive(CommodityKind.Hygiene);
                sim.BuffManager.RemoveElement(BuffNames.PlantSimDehydrated);
                sim.BuffManager.RemoveElement(BuffNames.PlantSimHydrated);
                sim.TraitManager.RemoveElement(TraitNames.PlantSim);
                Sims3.Gameplay.Socializing.ActiveTopic.RemoveTopicFromSim(sim, "PlantSim Trait Topic");
                // Refreshes the motives at once so the re-enabled ones take effect immediately.
                sim.Motives.UpdateMotives(1, sim);
                SimRoutingComponent sim2 = sim.RoutingComponent as SimRoutingComponent;
                sim2.RemoveOccultWalkingEffects(OccultTypes.PlantSim);

                // This default skin tone key is used only when no original was saved, which
                // happens when mOldSkinToneKey is still kInvalidResourceKey.
                ResourceKey skinToneKey = new ResourceKey(16764603368953075979ul, 0x0354796Au, 0);
                if (mOldSkinToneKey != ResourceKey.kInvalidResourceKey)
                {
                    skinToneKey = mOldSkinToneKey;
                }
                // The boolean argument is true exactly when no hair style was saved, and the four
                // saved hair colours are passed back in.
                simDes.SetSkinAndHairForAllOutfits(simDes.Age, skinToneKey, mOldSkinIndex, mOldHairStyle, mOldHairStyle == ResourceKey.kInvalidResourceKey, mOldHairColor);

                // Reset the birth mark
                simDes.RemoveBodyTypeFromAllOutfits(BodyTypes.BalloonAnimalBody);
                // Strips the body types that were applied to all outfits when the plant sim look
                // was added.
                simDes.RemoveBodyTypeFromAllOutfits(BodyTypes.Beard);

                // Update the sim
                HudModel hudModel = Responder.Instance.HudModel as HudModel;
                // The delayed swap runs only when a HUD model exists and already has info for this
                // sim.
                if (hudModel != null && hudModel.GetSimInfo(sim.ObjectId) != null)
                {
                    SimBuilder builder = new SimBuilder();
                    builder.Clear();
                    SimOutfit defaultOutfit = simDes.GetOutfit(OutfitCategories.Formal, 0);
                    OutfitUtils.SetOutfit(builder, defaultOutfit, null);
                    OutfitUtils.ExtractOutfitHairColor(simDes, builder);

                    // Same handshake as in OnAddition: clear the flag, request the swap, poll with
                    // up to 50000 sleeps of 10, then call SwapOutfit into Formal outfit 0.
                    mOutfitIsReady = false;
                    sim.SwitchToOutfitDelayed(defaultOutfit, new CASUtils.SwapReadyCallback(PlayConcealEffectAndSwapOutfit));
                    for (int i = 0; !mOutfitIsReady && (i < 50000); ++i)
                    {
                        Simulator.Sleep(10);
                    }
                    SwapOutfit();

                    hudModel.OnSimAppearanceChanged(sim.ObjectId);
                    hudModel.NotifyNameChanged(sim.ObjectId);
                }
                else
                {
                    // Without HUD info the sim is forced straight back into its current outfit
                    // category, with no conceal effect.
                    sim.SwitchToOutfitWithoutSpin(Sim.ClothesChangeReason.Force, sim.CurrentOutfitCategory, true);
                }

                // The motive, buff, trait and topic removals run a second time here, after the
                // outfit change.
                sim.Motives.RemoveMotive(CommodityKind.BePlantSim);
                sim.Motives.EnableMotive(CommodityKind.Bladder);
                sim.Motives.EnableMotive(CommodityKind.Hunger);
                sim.BuffManager.RemoveElement(BuffNames.PlantSimDehydrated);
                sim.BuffManager.RemoveElement(BuffNames.PlantSimHydrated);
                sim.TraitManager.RemoveElement(TraitNames.PlantSim);

                Sims3.Gameplay.Socializing.ActiveTopic.RemoveTopicFromSim(sim, "PlantSim Trait Topic");

                hudModel.NotifyNameChanged(sim.ObjectId);
                sim.Motives.UpdateMotives(1, sim);

            }
        }

        /// <summary>
        /// Marks the HUD info as a plant sim from EP9 that shows its gender and age icons, and
        /// replaces the name, description and two icons of motive slot 4 with plant sim entries.
        /// </summary>
        public override void UpdateSimOccultInfo(ref SimInfo.SimOccultInfo info)
        {
            info.OccultType = ClassOccultType;
            info.OccultProductVersion = ProductVersion.EP9;
            info.ShowGenderIcon = true;
            info.ShowAgeIcon = true;

            info.MotiveNameID[4u] = "Ui/Caption/HUD/MotivesPanel:MotiveHygienePlantSim";
            info.MotiveDescriptionID[4u] = "Ui/Caption/HUD/MotivesPanel:MotiveDescriptionPlantSim";

            info.MotiveIconPNGKey[4u, 0u] = ResourceKey.CreatePNGKey("motiveplantsim1", 0u);
            info.MotiveIconPNGKey[4u, 1u] = ResourceKey.CreatePNGKey("motiveplantsim2", 0u);
        }

        /// <summary>
        /// Returns the base sleep effect unchanged.
        /// </summary>
        public override string SleepFX
        {
            get
            {
                return base.SleepFX;
            }
        }


        /// <summary>
        /// Bladder and Hunger are set to full before they are disabled, so they stay frozen at 100.
        /// Babies and toddlers also get Hygiene frozen at 100. OnRemoval enables Bladder, Hunger and
        /// Hygiene again.
        /// </summary>
        public override void CreateMotives(Sim sim, InteractionScorer scorer)
        {
            sim.Motives.SetValue(CommodityKind.Bladder, 100f);
            sim.Motives.SetValue(CommodityKind.Hunger, 100f);

            sim.Motives.DisableMotive(CommodityKind.Bladder);
            sim.Motives.DisableMotive(CommodityKind.Hunger);
            if (sim.SimDescription.Baby || sim.SimDescription.Toddler)
            {
                sim.Motives.SetValue(CommodityKind.Hygiene, 100f);
                sim.Motives.DisableMotive(CommodityKind.Hygiene);
            }
            if (!sim.HasBeenDestroyed)
            {
                // The refresh is queued as a one-shot simulator task rather than called directly,
                // and only for a sim that still exists. It runs later through
                // UpdatePlantSimMotive.
                Simulator.AddObject(new OneShotFunctionTask(UpdatePlantSimMotive));
            }
            // BePlantSim is created after the other motives are frozen. OnRemoval removes this
            // motive again.
            sim.Motives.CreateMotive(CommodityKind.BePlantSim);
            if (sim.IsSelectable)
            {
                Tutorialette.TriggerLesson(Lessons.PlantSimMotives, sim);
            }
        }

        /// <summary>
        /// Works on mOwningSim, not on the sim given to CreateMotives, so mOwningSim must be set by
        /// the time the queued task runs. It updates with a zero time step.
        /// </summary>
        private void UpdatePlantSimMotive()
        {
            mOwningSim.Motives.UpdateMotives(0f, mOwningSim);
        }

        /// <summary>
        /// Returns true only when the player accepts. A full household gets a notification and the
        /// plant sim is sent home. On refusal the plant sim leaves the NPC household for a new
        /// household named after its last name, gets a virtual home, and is sent there.
        /// </summary>
        public static bool AdoptPlantSim(Sim creator, Sim plantSim)
        {
            if (creator.Household.CanAddSpeciesToHousehold(CASAgeGenderFlags.Human))
            {
                string label = "AdoptPlantSim";
                SimDescription plantSimDesc = plantSim.SimDescription;

                // The dialog returns true for the first button, the AdoptPlantSimYes text.
                if (TwoButtonDialog.Show(LocalizeString("AdoptAPlantSim", new object[] { label, creator }), LocalizeString("AdoptPlantSimYes", new object[0]), LocalizeString("AdoptPlantSimNo", new object[0])))
                {
                    // The description leaves the NPC household before joining the creator's, so it
                    // is never in two households at once.
                    Household.NpcHousehold.Remove(plantSimDesc);
                    creator.Household.Add(plantSimDesc);

                    // The prompt is pre-filled with the current first name. An empty or null
                    // answer keeps the old name.
                    string plantSimFirstName = StringInputDialog.Show(LocalizeString("AdoptPlantSimNameTitle", new object[0]), LocalizeString("AdoptPlantSimNamePrompt", new object[] { creator }), plantSim.FirstName);
                    if (!string.IsNullOrEmpty(plantSimFirstName))
                    {
                        plantSimDesc.FirstName = plantSimFirstName;
                    }
                    // Called after the household move so the plant sim becomes playable in the
                    // creator's household.
                    plantSim.OnBecameSelectable();
                    return true;
                }
                else
                {
                    Household.NpcHousehold.Remove(plantSimDesc);

                    // Create a new household for the PlantSim, give it a home and send the PlantSim there.
                    Household household = Household.Create();
                    household.Name = plantSimDesc.LastName;
                    household.Add(plantSimDesc);
                    household.FindSuitableVirtualHome();
                    creator.ShowTNSIfSelectable(LocalizeString("SimBotNotAdopted", new object[] { creator }), StyledNotification.NotificationStyle.kSystemMessage, plantSim.ObjectId);
                    Sim.MakeSimGoHome(plantSim, false);

                    return false;
                }
            }
            string notification = LocalizeString("AdoptPlantSimFullHousehold", new object[] { creator });
            creator.ShowTNSIfSelectable(notification, StyledNotification.NotificationStyle.kGameMessagePositive);
            Sim.MakeSimGoHome(plantSim, false);
            return false;
        }

        /// <summary>
        /// Joins an age letter, a gender letter, "PlantSimOutfit" and the number. A teen female
        /// with 3 gives "tfPlantSimOutfit3", and young adults and adults share "a". Babies and any
        /// flag value not listed return null. Any gender other than Male gets "f".
        /// </summary>
        private static string CreateUniformName(CASAgeGenderFlags ageFlags, CASAgeGenderFlags genderFlags, uint uniformNumber)
        {
            string ageFlag = String.Empty;
            switch (ageFlags)
            {
                case CASAgeGenderFlags.Toddler:
                    ageFlag = "p";
                    break;
                case CASAgeGenderFlags.Child:
                    ageFlag = "c";
                    break;
                case CASAgeGenderFlags.Teen:
                    ageFlag = "t";
                    break;
                case CASAgeGenderFlags.YoungAdult:
                case CASAgeGenderFlags.Adult:
                    ageFlag = "a";
                    break;
                case CASAgeGenderFlags.Elder:
                    ageFlag = "e";
                    break;
                default:
                    return null;
            }
            string genderFlag = (genderFlags == CASAgeGenderFlags.Male) ? "m" : "f";
            string result = ageFlag + genderFlag + "PlantSimOutfit" + uniformNumber;
            return result;
        }

        /// <summary>
        /// Callback handed to SwitchToOutfitDelayed. It plays the cover effect at the pelvis and
        /// sets mOutfitIsReady, which ends the caller's polling loop.
        /// </summary>
        private void PlayConcealEffectAndSwapOutfit()
        {
            VisualEffect.FireOneShotEffect("ep9PlantSimCoverSingle_main", mOwningSim, Sim.FXJoints.Pelvis, VisualEffect.TransitionType.SoftTransition);
            mOutfitIsReady = true;
        }

        /// <summary>
        /// Always changes into Formal outfit 0, the slot where the occult outfit is stored. It runs
        /// the helper in its fixed order (start, wait, change) and disposes of it afterwards.
        /// </summary>
        private void SwapOutfit()
        {
            Sim.SwitchOutfitHelper helper = new Sim.SwitchOutfitHelper(mOwningSim, OutfitCategories.Formal, 0);
            helper.Start();
            helper.Wait(false);
            helper.ChangeOutfit();
            helper.Dispose();
        }

        /// <summary>
        /// Rebuilds the uniform when no key was saved (choosing a new uniform number) or when the
        /// saved key is no longer in Formal (keeping the old number). Otherwise it reuses the found
        /// outfit. It then re-applies the green skin and changes outfit directly, without the
        /// delayed handshake.
        /// </summary>
        public void ReApplyOutfit()
        {
            if (mOwningSim != null)
            {
                SimDescription simDes = mOwningSim.SimDescription;
                CASPlantSimData plantSimData = simDes.SupernaturalData as CASPlantSimData;
                int occultOutfitIdx = 0;
                bool shouldCreateUniform = false;
                if (mOccultOutfitKey == ResourceKey.kInvalidResourceKey)
                {
                    // This is a newly enabled PlantSim, so create an outfit for the Sim.
                    mUniformIndex = 1 + (uint)RandomUtil.GetInt(OccultPlantSim.kNumUniforms - 1);
                    shouldCreateUniform = true;
                }
                else
                {
                    // A negative result means the saved occult outfit has left the Formal
                    // category, so the uniform must be built again.
                    occultOutfitIdx = simDes.HasOutfit(OutfitCategories.Formal, mOccultOutfitKey);
                    if (occultOutfitIdx < 0)
                    {
                        shouldCreateUniform = true;
                    }
                }

                if (shouldCreateUniform)
                {
                    SimOutfit outfit = mOwningSim.CurrentOutfit;
                    for (int partIndex = 0; partIndex < outfit.Parts.Length; ++partIndex)
                    {
                        CASPart part = outfit.Parts[partIndex];
                        if (part.BodyType == BodyTypes.Hair)
                        {
                            mOldHairStyle = OutfitUtils.GetNakedKey(part);
                            break;
                        }
                    }
                    // The original hair is captured only when the uniform is rebuilt. When the
                    // outfit is reused, the saved originals are left alone.
                    mOldHairColor[0] = simDes.HairColors[0].ActiveColor;
                    mOldHairColor[1] = simDes.HairColors[1].ActiveColor;
                    mOldHairColor[2] = simDes.HairColors[2].ActiveColor;
                    mOldHairColor[3] = simDes.HairColors[3].ActiveColor;
                    if (plantSimData != null)
                    {
                        plantSimData.OriginalHairStyleKey = mOldHairStyle;
                        for (int i = 0; i < 4; i++)
                        {
                            plantSimData.OriginalHairColor[i] = mOldHairColor[i];
                        }
                    }

                    // Update the sim's outfits
                    string uniformName = CreateUniformName(simDes.Age, simDes.Gender, mUniformIndex);
                    ResourceKey pyfKey = ResourceKey.CreateOutfitKeyFromProductVersion(uniformName, ProductVersion.EP9);

                    SimOutfit uniform = OutfitUtils.CreateOutfitForSim(simDes, pyfKey, OutfitCategories.Formal, false);
                    SimOutfit formalOutfit = simDes.GetOutfit(OutfitCategories.Formal, 0);
                    SimBuilder builder = new SimBuilder();
                    builder.Clear();
                    ResourceKey addedSuitOutfitKey = OutfitUtils.ApplyUniformToOutfit(formalOutfit, uniform, simDes, uniform.GetPartsAsFlags(), "ApplyBodyTypeToAllOutfits_" + uniformName, builder);
                    formalOutfit = new SimOutfit(addedSuitOutfitKey);
                    simDes.AddOutfit(formalOutfit, OutfitCategories.Formal, true);
                    // After a rebuild the new occult outfit is treated as Formal outfit 0.
                    occultOutfitIdx = 0;

                    // Also apply the birth mark to all outfits
                    simDes.ApplyBodyTypeToAllOutfits(uniform, 0x4000000000ul, "PlantSimBirthMarkr");
                }

                // mOwningSim was checked at the top, so this block always runs once the outer
                // check passes.
                if (mOwningSim != null)
                {
                    SimOutfit occultOutfit = simDes.GetOutfit(OutfitCategories.Formal, occultOutfitIdx);
                    SimBuilder builder = new SimBuilder();
                    builder.Clear();
                    OutfitUtils.SetOutfit(builder, occultOutfit, null);

                    // Takes the hair style from the first worn hair part of the occult outfit, or
                    // leaves kInvalidResourceKey when it has none. That style and its colour are
                    // then spread to all outfits.
                    ResourceKey currentHairKey = ResourceKey.kInvalidResourceKey;
                    List<CASPart> parts = builder.GetWornParts(BodyTypes.Hair);
                    if (parts.Count > 0)
                    {
                        currentHairKey = OutfitUtils.GetNakedKey(parts[0]);
                    }
                    ResourceKey skinToneKey = new ResourceKey(2751605866008866797ul, 0x0354796Au, 0);
                    // Uses the fixed green skin tone key with mCurrentSkinIndex, so the sim keeps
                    // the shade chosen in OnAddition or, for babies, in SetupInstantiatedSim.
                    simDes.SetSkinAndHairForAllOutfits(simDes.Age, skinToneKey, mCurrentSkinIndex, currentHairKey, false, OutfitUtils.ExtractHairColor(builder, BodyTypes.Hair));

                    // The outfit is read again after the skin change, and its key is stored in the
                    // field and in CASPlantSimData for the next lookup.
                    occultOutfit = simDes.GetOutfit(OutfitCategories.Formal, occultOutfitIdx);
                    mOccultOutfitKey = occultOutfit.Key;
                    if (plantSimData != null)
                    {
                        plantSimData.PlantSimOutfitKey = mOccultOutfitKey;
                        plantSimData.UniformIndex = mUniformIndex;
                    }

                    // Now that the sim's outfits are set up, change into the outfit.
                    Sim.SwitchOutfitHelper helper = new Sim.SwitchOutfitHelper(mOwningSim, OutfitCategories.Formal, occultOutfitIdx);
                    helper.Start();
                    helper.Wait(false);
                    helper.ChangeOutfit();
                    helper.Dispose();
                }
            }
        }

        /// <summary>
        /// Leaves the builder untouched when the description is not a plant sim. Otherwise it loads
        /// the uniform for nextAge with the same UniformIndex. Bit 0x8 is always cleared from the
        /// part flags, and bit 0x10 is cleared as well when includeClothes is false.
        /// </summary>
        public static void UpdateSimBuilderForAgeUp(SimDescription plantDesc, ref SimBuilder builder, CASAgeGenderFlags nextAge, bool includeClothes)
        {
            OccultPlantSim plantSimOccult = plantDesc.OccultManager.GetOccultType(OccultTypes.PlantSim) as OccultPlantSim;
            if (plantSimOccult != null)
            {
                uint outfitNum = plantSimOccult.UniformIndex;

                string uniformName = CreateUniformName(nextAge, plantDesc.Gender, outfitNum);
                ResourceKey pyfKey = ResourceKey.CreateOutfitKeyFromProductVersion(uniformName, ProductVersion.EP9);

                SimOutfit uniform = OutfitUtils.CreateOutfitForSim(plantDesc, pyfKey, OutfitCategories.Formal, false);
                ulong parts = uniform.GetPartsAsFlags();

                parts &= ~0x8ul;

                if (!includeClothes)
                {
                    parts &= ~0x10ul;
                }
                OutfitUtils.SetOutfit(builder, uniform, plantDesc, parts);
            }
        }

        /// <summary>
        /// Left as kInvalidResourceKey when no original skin tone was saved, which makes OnRemoval
        /// use its default key.
        /// </summary>
        private ResourceKey mOldSkinToneKey = ResourceKey.kInvalidResourceKey;
        /// <summary>
        /// kInvalidResourceKey here makes ReApplyOutfit build a new uniform. OnRemoval looks this
        /// key up in the Formal category.
        /// </summary>
        private ResourceKey mOccultOutfitKey = ResourceKey.kInvalidResourceKey;
        /// <summary>
        /// kInvalidResourceKey here tells OnRemoval that no original hair style exists.
        /// </summary>
        private ResourceKey mOldHairStyle = ResourceKey.kInvalidResourceKey;
        /// <summary>
        /// One saved colour per hair colour slot, the same four slots read from HairColors.
        /// </summary>
        private Color[] mOldHairColor = new Color[4];
        /// <summary>
        /// Uniform design number, starting at 1 and drawn from 1 upward with kNumUniforms - 1 as
        /// the random bound.
        /// </summary>
        private uint mUniformIndex = 1;
        private Sim mOwningSim;
        /// <summary>
        /// Set only by PlayConcealEffectAndSwapOutfit and cleared before each delayed swap request.
        /// </summary>
        private bool mOutfitIsReady;
        private float mOldSkinIndex;
        /// <summary>
        /// Green skin index applied to every outfit. It is random for toddlers and older, and
        /// copied from the description for babies.
        /// </summary>
        private float mCurrentSkinIndex;

        private static readonly string sLocalizationKey = "Gameplay/ActorSystems/OccultPlantSim";

        /// <summary>
        /// Lower bound of the random skin index. The index is this value plus a random share of
        /// what remains up to 1.0.
        /// </summary>
        [Tunable]
        [TunableComment("Base green skin color index ([0,1.0])")]
        public static float kBaseGreenSkinIndex = 0.5f;

        [TunableComment("Time in sim minutes between checking a PlantSim's posture while routing")]
        [Tunable]
        public static float kRountingCallbackTime = 1f;

        [Tunable]
        [TunableComment("Water motive increment per kEnvironmentUpdateFrequencyMinutes(2 Sim minutes) when the PlantSim is in the rain.")]
        public static float kWaterMotiveIncrement = 10f;

        /// <summary>
        /// Upper bound for uniform numbers, used as kNumUniforms - 1 in every random pick.
        /// </summary>
        private static int kNumUniforms = 3;

        /// <summary>
        /// Self-targeted interaction. When the sim stands on an unlisted terrain type or near a
        /// rug, it routes to a good spot by the nearest earth or grass lot. It then plays the
        /// Photosynthesize animation for kTimeUnderGround sim minutes with thought balloons, and
        /// sends the kPhotosynthesize event when done.
        /// </summary>
        public sealed class PhotosynthesizeInteraction : Interaction<Sim, Sim>
        {
            protected override bool Run()
            {
                // Any rug within 1 unit of the sim makes the spot unsuitable, even on a listed
                // terrain type.
                IRug[] rugs = Queries.GetObjects<IRug>(Actor.Position, 1f);
                TerrainTypes terrainType = World.GetTerrainSurfaceType(Actor.Position);
                bool isSuitableSurface;
                // The terrain type is compared as an integer. The listed values count as suitable,
                // and every other value sends the sim to a new spot.
                switch ((int)terrainType)
                {
                    case 0:
                    case 7:
                    case 8:
                    case 12:
                    case 13:
                    case 18:
                    case 22:
                    case 23:
                        isSuitableSurface = true;
                        break;
                    default:
                        isSuitableSurface = false;
                        break;
                }
                if (!isSuitableSurface || rugs.Length > 0)
                {
                    Vector3 a = Actor.Position;
                    // Find the nearest lot and do a find good location of that since route fails to find a good spot often when near a hill or obstacle
                    sbyte[] levels = new sbyte[1];
                    Vector3 corner;
                    // The nearest lot with earth or grass terrain supplies a corner position
                    // through the out parameter. With no such lot the interaction fails before any
                    // jig is created.
                    Lot nearestLot = LotManager.GetNearestLot(a, out corner, false, true, TerrainType.Earth | TerrainType.Grass, levels);
                    if (nearestLot == null)
                    {
                        return false;
                    }

                    // An invisible one-person jig only marks where to stand and gives a route
                    // target. It is created outside the world and placed later.
                    mPhotosynthesizeJig = GlobalFunctions.CreateObject("SocialJigOnePerson", Vector3.OutOfWorld, 0, Vector3.OutOfWorld) as SocialJigOnePerson;
                    mPhotosynthesizeJig.SetOpacity(0, 0);

                    Vector3 fgPosition = corner;
                    Vector3 fgForward = Actor.ForwardVector;
                    World.FindGoodLocationParams fglParams = new World.FindGoodLocationParams(corner);
                    fglParams.BooleanConstraints |= FindGoodLocationBooleans.HalfStepAligned
                        | FindGoodLocationBooleans.HalfStepHeightTest | FindGoodLocationBooleans.Routable;
                    // On these failure returns the jig stays in mPhotosynthesizeJig, and Cleanup
                    // destroys it.
                    if (GlobalFunctions.FindGoodLocation(mPhotosynthesizeJig, fglParams, out fgPosition, out fgForward))
                    {
                        mPhotosynthesizeJig.SetPosition(fgPosition);
                        mPhotosynthesizeJig.SetForward(fgForward);
                        mPhotosynthesizeJig.AddToWorld();

                        Route sr = mPhotosynthesizeJig.RouteToJigA(Actor);
                        if (Actor.DoRoute(sr))
                        {
                            // Continue further down
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    // On a suitable surface the jig is placed at the sim's own position and
                    // facing, so no routing is needed.
                    mPhotosynthesizeJig = GlobalFunctions.CreateObject("SocialJigOnePerson", Vector3.OutOfWorld, 0, Vector3.OutOfWorld) as SocialJigOnePerson;
                    mPhotosynthesizeJig.SetOpacity(0, 0);
                    mPhotosynthesizeJig.SetPosition(Actor.Position);
                    mPhotosynthesizeJig.SetForward(Actor.ForwardVector);
                    mPhotosynthesizeJig.AddToWorld();
                }

                // Starting the timer at zero makes the first loop tick show a balloon at once.
                mThoughtBubbleTimer = 0f;

                StandardEntry();

                AcquireStateMachine("Photosynthesize");
                SetActor("x", Actor);

                // Animation script events 101 to 104 are bound to hide, dirt burst, looping dirt
                // pile start and stop. Each handler fires at most once.
                AddOneShotScriptEventHandler(101U, new SacsEventHandler(HidePlantSim));
                AddOneShotScriptEventHandler(102U, new SacsEventHandler(ShowPlantSim));
                AddOneShotScriptEventHandler(103U, new SacsEventHandler(TurnOnVFX));
                AddOneShotScriptEventHandler(104U, new SacsEventHandler(TurnOffVFX));

                EnterState("x", "Enter");
                AnimateSim("PhotoSynthesizeLoop");

                BeginCommodityUpdates();
                // DoLoop calls AnimLoop until an exit reason is set. Its result closes the
                // commodity updates and is also the interaction's return value.
                bool flag = DoLoop(ExitReason.Default, AnimLoop, mCurrentStateMachine);
                EndCommodityUpdates(flag);
                AnimateSim("Exit");
                StandardExit();

                if (mPhotosynthesizeJig != null)
                {
                    mPhotosynthesizeJig.Destroy();
                    mPhotosynthesizeJig = null;
                }

                // The event is sent after cleanup whatever DoLoop returned.
                EventTracker.SendEvent(EventTypeId.kPhotosynthesize, Actor);
                return flag;
            }

            /// <summary>
            /// While the loop's lifetime is under kTimeUnderGround (60), a random balloon shows
            /// whenever the timer reaches zero, and the timer then resets to kThoughtBubbleInterval
            /// (5). That gives a balloon about every 5 sim minutes, roughly twelve per session. At
            /// 60 minutes it adds ExitReason.Finished.
            /// </summary>
            private void AnimLoop(StateMachineClient smc, InteractionInstance.LoopData ld)
            {
                // If we are still within the time, PlantSim performs photosynthesize. Otherwise they exit.
                if (ld.mLifeTime < kTimeUnderGround)
                {
                    // Thought bubble, if needed
                    if (mThoughtBubbleTimer <= 0)
                    {
                        string thoughtBubbleStr = RandomUtil.GetRandomObjectFromList<string>(kThoughtBubbles);
                        ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.BalloonData(thoughtBubbleStr);
                        // Since our PlantSim is under the ground, we need to modify the offset, so the thought bubble still shows properly
                        balloonData.mOffset = new Vector3(0, -0.5f, 0);
                        // The balloon offset is moved down 0.5 before showing, matching the
                        // lowered sim.
                        Actor.ThoughtBalloonManager.ShowBalloon(balloonData);
                        mThoughtBubbleTimer = kThoughtBubbleInterval;
                    }
                    // Subtracting the loop's delta time counts the interval down in sim minutes.
                    mThoughtBubbleTimer -= ld.mDeltaTime;
                }
                else
                {
                    Actor.AddExitReason(ExitReason.Finished);
                }
            }

            private void HidePlantSim(StateMachineClient sender, IEvent evt)
            {
            }

            /// <summary>
            /// Handles event 102 by spawning a one-shot dirt effect.
            /// </summary>
            private void ShowPlantSim(StateMachineClient sender, IEvent evt)
            {
                // Spawn a dirt willy-willy
                SpawnDirt();
            }

            /// <summary>
            /// Stops and disposes of any running looping effect first, so only one dirt pile effect
            /// is tracked at a time.
            /// </summary>
            private void TurnOnVFX(StateMachineClient sender, IEvent evt)
            {
                if (mDirtPileVFX != null)
                {
                    mDirtPileVFX.Stop();
                    mDirtPileVFX.Dispose();
                }
                mDirtPileVFX = VisualEffect.Create("ep9PlantSimDirtPileInfinite_main");
                mDirtPileVFX.SetPosAndOrient(Actor.Position, Actor.ForwardVector, Actor.UpVector);
                mDirtPileVFX.Start();
            }


            /// <summary>
            /// The field is cleared even when it was already null, so Cleanup will not stop the
            /// same effect twice.
            /// </summary>
            private void TurnOffVFX(StateMachineClient sender, IEvent evt)
            {
                if (mDirtPileVFX != null)
                {
                    mDirtPileVFX.Stop();
                    mDirtPileVFX.Dispose();
                }
                mDirtPileVFX = null;
            }

            /// <summary>
            /// The one-shot effect is submitted and not kept, so nothing needs to stop it later.
            /// </summary>
            private void SpawnDirt()
            {
                VisualEffect dirtFX = VisualEffect.Create("ep9PlantSimDirtPile_main");
                dirtFX.SetPosAndOrient(Actor.Position, Actor.ForwardVector, Actor.UpVector);
                dirtFX.SubmitOneShotEffect(VisualEffect.TransitionType.SoftTransition);
            }

            /// <summary>
            /// Releases the looping effect and the jig if Run did not, as after an early return or
            /// a cancel, then runs the base cleanup.
            /// </summary>
            public override void Cleanup()
            {
                if (mDirtPileVFX != null)
                {
                    mDirtPileVFX.Stop();
                    mDirtPileVFX.Dispose();
                    mDirtPileVFX = null;
                }
                if (mPhotosynthesizeJig != null)
                {
                    mPhotosynthesizeJig.Destroy();
                    mPhotosynthesizeJig = null;
                }
                base.Cleanup();
            }

            /// <summary>
            /// Shows as a trait interaction with the plant sim trait icon.
            /// </summary>
            private sealed class Definition : InteractionDefinition<Sim, Sim, PhotosynthesizeInteraction>, IOverridesVisualType, IHasTraitIcon
            {
                /// <summary>
                /// Offered only when the sim targets itself, is a plant sim, is outside and it is
                /// not night time.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    TerrainType terrainType = World.GetTerrainType(a.Position);
                    if (a == target && a.SimDescription.IsPlantSim && a.IsOutside && !SimClock.IsNightTime())
                    {
                        return true;
                    }
                    return false;
                }

                public InteractionVisualTypes GetVisualType
                {
                    get
                    {
                        return InteractionVisualTypes.Trait;
                    }
                }


                /// <summary>
                /// Icon built from the "trait_PlantSim_s" PNG name in the EP9 resource group.
                /// </summary>
                public ResourceKey GetTraitIcon(Sim actor, GameObject target)
                {
                    return ResourceKey.CreatePNGKey("trait_PlantSim_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP9));

                }
            }

            /// <summary>
            /// One of these balloon names is picked at random each time a balloon shows.
            /// </summary>
            [Tunable]
            [TunableComment("Thought bubbles for the plant sim doing photosynthesize")]
            private static string[] kThoughtBubbles = new string[]
            {
                "balloon_moodlet_cheeredUp",
                "balloon_sunshine",
                "balloon_moodlet_coldShower"
            };

            [TunableComment("Time to spend under ground (Sim Minutes)")]
            [Tunable]
            private static float kTimeUnderGround = 60f;

            [TunableComment("Thought bubble interval (Sim Minutes)")]
            [Tunable]
            private static float kThoughtBubbleInterval = 5f;

            /// <summary>
            /// Counts down in sim minutes. A balloon shows when it reaches zero or below.
            /// </summary>
            private float mThoughtBubbleTimer;

            private VisualEffect mDirtPileVFX;
            private SocialJigOnePerson mPhotosynthesizeJig;

            /// <summary>
            /// Shared definition instance through which the interaction is offered.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new PhotosynthesizeInteraction.Definition();
        }
    }
}

/*
 * Turns a sim into a mechanical occult type with its own skills, traits, motives, outfit, looping
 * sound and reactions from nearby sims. OnAddition records the owning sim, sets up skills, traits
 * and the outfit, and calls SetupInstantiatedSim once the sim exists. SetupSimHandlers then starts
 * a repeating alarm from mOwningSim, so that field must be set first, either by OnAddition or by
 * FixUpOccult. Each alarm tick may push ShortOut, which keeps a jig in place while the ShortOut
 * buff is active; RepairFrankenstein and ReprogramFrankenSim route to that jig. Static helpers
 * create such sims, offer them for adoption, or deliver one as a reward, and OnRemoval reverses
 * most of the per-sim setup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.UI.Hud;
using Sims3.Gameplay.Situations;
using Responder = Sims3.Gameplay.UI.Responder;

namespace Sims3.Gameplay.ActorSystems
{
    /// <summary>
    /// This class defines the data and functionality of the Frakenstein occult.
    /// </summary>
    public class OccultFrankenstein : OccultBaseClass
    {
        #region Attributes

        /// <summary>
        /// Passed to the ReactionBroadcaster that SetupInstantiatedSim builds, together with the
        /// reaction and escape callbacks defined further down.
        /// </summary>
        [Tunable]
        [TunableComment("Broadcaster for reacting to a Frankenstein.")]
        static ReactionBroadcasterParams kFrankensteinReactionParams = new ReactionBroadcasterParams();

        /// <summary>
        /// FrankensteinReaction.Run compares the reacting sim's mood to this with &gt;=, so a mood
        /// exactly equal to it still counts. The trait or buff conditions must also hold for a
        /// positive reaction.
        /// </summary>
        [TunableComment("Minimum value the Sim's mood must be to do a positive Frankenstein reaction.")]
        [Tunable]
        static int kMinMoodFrankensteinReactionPositive = 0;

        /// <summary>
        /// Together with kHandinessSkillMax, this bounds the random starting level passed to
        /// RandomUtil.GetInt. OnAddition only uses it when the sim has no Handiness skill; a sim
        /// that already has the skill keeps its current level.
        /// </summary>
        [Tunable]
        [TunableComment("Minimum value for Frankenstein's handiness skill.")]
        static int kHandinessSkillMin = 5;

        [TunableComment("Max value for Frankenstein's handiness skill.")]
        [Tunable]
        static int kHandinessSkillMax = 8;

        /// <summary>
        /// Together with kInventingSkillMax, this bounds the random starting Inventing level. Like
        /// Handiness, it only applies when the skill is absent.
        /// </summary>
        [TunableComment("Minimum value for Frankenstein's inventing skill.")]
        [Tunable]
        static int kInventingSkillMin = 5;

        [Tunable]
        [TunableComment("Max value for Frankenstein's inventing skill.")]
        static int kInventingSkillMax = 8;

        /// <summary>
        /// SetupSimHandlers draws from this range twice and separately: once for the first delay
        /// and once for the repeat interval. The two can therefore differ. Once the alarm is added,
        /// the interval stays fixed.
        /// </summary>
        [TunableComment("Time: Minutes.  Minimum number of minutes between checks to see if Frankenstein should short out.")]
        [Tunable]
        static int kShortOutAlarmMin = 15; // minutes

        [TunableComment("Time: Minutes.  Max number of minutes between checks to see if Frankenstein should short out.")]
        [Tunable]
        static int kShortOutAlarmMax = 60; // minutes

        /// <summary>
        /// Passed as-is to RandomUtil.RandomChance after the modifiers are added. Example: an
        /// Unlucky sim whose mood is -60 rolls against 5 + 1.5 + 1.5 = 8.
        /// </summary>
        [TunableComment("Percentage. Valid Range: 0.0 - 100. The precent chance a Frankenstein will short out when we check every X minutes.")]
        [Tunable]
        static float kShortOutAlarmShortOutChance = 5;

        [Tunable]
        [TunableComment("This value is added to kShortOutAlarmShortOutChance if the Sim is Unlucky.")]
        static float kShortOutAlarmShortOutModifierUnlucky = 1.5f;

        [Tunable]
        [TunableComment("This value is added to kShortOutAlarmShortOutChance if the Sim's mood is below kShortOutAlarmShortOutBadMood.")]
        static float kShortOutAlarmShortOutModifierBadMood = 1.5f;

        /// <summary>
        /// The test is &lt;=, so a mood of exactly -50 already adds
        /// kShortOutAlarmShortOutModifierBadMood.
        /// </summary>
        [Tunable]
        [TunableComment("When a Sim's mood is <= to this value, it will be added to kShortOutAlarmShortOutChance.")]
        static int kShortOutAlarmShortOutBadMood = -50;

        [TunableComment("SimBot's energy will be set to this value when it first enters a pool.")]
        [Tunable]
        public static int kEnergyWhenInPool = -90;

        /// <summary>
        /// RepairFrankenstein's test requires the repairer's Handiness level to be at least this
        /// value, unless the repairer has the InstantHandiness buff.
        /// </summary>
        [Tunable]
        [TunableComment("Skill level in handiness needed to repair a SimBot.")]
        public static int kRequiredHandinessForSimBotRepair = 3;
        #endregion Attributes


        /// <summary>
        /// Bound from SimDescription.CreatedSim in OnAddition and FixUpOccult, so it is null while
        /// the description has no instantiated sim. In that case SetupSimHandlers adds no alarm and
        /// ShortOutAlarmCallback does nothing.
        /// </summary>
        private Sim mOwningSim = null;

        /// <summary>
        /// kInvalidHandle means no alarm is running. OnRemoval removes a live alarm through the sim
        /// and then resets the field to this value.
        /// </summary>
        private AlarmHandle mShortOutAlarm = AlarmHandle.kInvalidHandle;

        /// <summary>
        /// OccultType accessor
        /// </summary>
        public override OccultTypes ClassOccultType
        {
            get { return OccultTypes.Frankenstein; }
        }

        #region Adding/Removing
        /// <summary>
        /// This determines whether a Frankenstein can be added.  Adding occults to a sim will result in this method being called first.
        /// </summary>
        /// <param name="simDes">The SimDescription we're checking</param>
        /// <returns>True if we can add a Frankenstein to this sim, false otherwise.</returns>
        public override bool CanAdd(SimDescription simDes, bool fromRestore)
        {
            // The caller's fromRestore flag is ignored, and the base check always receives false.
            return base.CanAdd(simDes, false);
        }

        /// <summary>
        /// This method is called when a Frankenstein occult is added to a sim.
        /// </summary>
        /// <param name="simDes">The SimDescription that we're giving this occult</param>
        public override void OnAddition(SimDescription simDes, bool addOutfit, bool isReward, bool fromRestore)
        {
            // This may be null. The instance-level setup at the end of this method is then
            // skipped.
            mOwningSim = simDes.CreatedSim;

            // An existing Handiness skill is left untouched. Only a missing one is added and then
            // pushed to a random level between the two tunables.
            if (!simDes.SkillManager.HasElement(SkillNames.Handiness))
            {
                Skill skill = simDes.SkillManager.AddElement(SkillNames.Handiness);
                skill.ForceSkillLevelUp(RandomUtil.GetInt(kHandinessSkillMin, kHandinessSkillMax));
            }
            if (!simDes.SkillManager.HasElement(SkillNames.Inventing))
            {
                Skill skill = simDes.SkillManager.AddElement(SkillNames.Inventing);
                if (skill != null)
                {
                    skill.ForceSkillLevelUp(RandomUtil.GetInt(kInventingSkillMin, kInventingSkillMax));
                }
            }

            TraitManager traitManager = simDes.TraitManager;
            // Traits are only rewritten when this is not a restore, so restoring a saved sim does
            // not strip or reroll its visible traits. The hidden traits below are added on every
            // call.
            if (!fromRestore)
            {
                // Brave needs a free slot. Coward is removed first; if there is none, Loser is
                // removed; if neither exists and every visible slot is taken, a random visible
                // trait is removed. Example: a sim with all visible slots filled and neither
                // Coward nor Loser loses one random visible trait before Brave is added.
                if (!traitManager.HasElement(TraitNames.Brave))
                {
                    if (traitManager.HasElement(TraitNames.Coward))
                    {
                        traitManager.RemoveElement(TraitNames.Coward);
                    }
                    else if (traitManager.HasElement(TraitNames.Loser))
                    {
                        traitManager.RemoveElement(TraitNames.Loser);
                    }
                    else if (traitManager.CountVisibleTraits() >= traitManager.NumTraitsForAge())
                    {
                        // GetRandomElement can return hidden traits, so the draw is repeated until
                        // a visible one comes up. Only visible traits are removed to free a slot.
                        Trait oldTrait = traitManager.GetRandomElement();
                        while (oldTrait.IsHidden)
                        {
                            oldTrait = traitManager.GetRandomElement();
                        }
                        traitManager.RemoveElement(oldTrait.Guid);
                    }

                    traitManager.AddElement(TraitNames.Brave);
                }

                // The slot check is repeated after Brave was added, so Brave itself may have
                // filled the last slot. The reroll skips Brave and hidden traits, so the trait
                // just granted is never the one removed.
                if (!traitManager.HasElement(TraitNames.Hydrophobic))
                {
                    if (traitManager.CountVisibleTraits() >= traitManager.NumTraitsForAge())
                    {
                        Trait oldTrait = traitManager.GetRandomElement();
                        while (oldTrait.Guid == TraitNames.Brave || oldTrait.IsHidden)
                        {
                            oldTrait = traitManager.GetRandomElement();
                        }
                        traitManager.RemoveElement(oldTrait.Guid);
                    }

                    traitManager.AddElement(TraitNames.Hydrophobic);
                }
            }

            // These hidden traits are added whether or not this is a restore.
            traitManager.AddHiddenElement(TraitNames.ImmuneToFire);
            traitManager.AddHiddenElement(TraitNames.FrankensteinHiddenTrait);

            if (addOutfit)
            {
                // The uniform name is built from the gender, a random variation number, and an
                // extra suffix for rewards. It is overlaid onto the Everyday category, which is
                // the same category the sim switches to next.
                OverlayUniform(simDes, CreateUniformName(simDes, isReward), ProductVersion.EP2, SimIFace.CAS.OutfitCategories.Everyday, CASSkinTones.NoSkinTone, 0.0f);

                if (mOwningSim != null)
                {
                    // Switch to the Occult Outfit
                    mOwningSim.SwitchToOutfitWithoutSpin(SimIFace.CAS.OutfitCategories.Everyday);
                }
            }

            // SetupInstantiatedSim needs a live sim. With no created sim, only the
            // description-level changes above take effect.
            if (mOwningSim != null)
            {
                SetupInstantiatedSim(mOwningSim);
            }
        }

        /// <summary>
        /// Runs the base setup, refreshes the HUD for the sim, replaces hygiene with the
        /// BeFrankenstein motive, creates a fresh reaction broadcaster and reacted list, and starts
        /// the looping sound.
        /// </summary>
        public override void SetupInstantiatedSim(Sim owningSim)
        {
            base.SetupInstantiatedSim(owningSim);

            // Update the cast
            HudModel hud = Responder.Instance.HudModel as HudModel;
            if (hud != null)
            {
                hud.OnSimAppearanceChanged(owningSim.ObjectId);
            }

            // Turn off the hygiene motive
            owningSim.Motives.SetValue(CommodityKind.Hygiene, 0.0f);
            owningSim.Motives.UpdateMotives(0.0f, owningSim);
            owningSim.Motives.DisableMotive(CommodityKind.Hygiene);

            // Add the replacement motive
            owningSim.Motives.CreateMotive(CommodityKind.BeFrankenstein);
            // The broadcaster notifies nearby sims. Each sim goes either to
            // FrankensteinReactionCallback, which queues a reaction, or to
            // FrankensteinEscapeCallback, which triggers a danger reaction.
            ReactionBroadcaster = new ReactionBroadcaster(owningSim, kFrankensteinReactionParams, FrankensteinReactionCallback, FrankensteinEscapeCallback);

            // A new list clears the record of sims that have already reacted. Each sim reacts at
            // most once for as long as this list lives.
            SimsReacted = new List<Sim>();

            // StartSimBotLoop does nothing if the OccultManager already holds a looping sound, so
            // calling setup again does not stack sounds.
            StartSimBotLoop(owningSim);
        }

        public override void SetupSimHandlers()
        {
            base.SetupSimHandlers();

            if (mOwningSim != null)
            {
                // The first argument is the initial delay and the fourth is the repeat interval,
                // each drawn separately from the tunable range. The alarm is owned by the sim and
                // is removed in OnRemoval through the stored handle.
                mShortOutAlarm = mOwningSim.AddAlarmRepeating(RandomUtil.GetInt(kShortOutAlarmMin, kShortOutAlarmMax),TimeUnit.Minutes, ShortOutAlarmCallback, RandomUtil.GetInt(kShortOutAlarmMin, kShortOutAlarmMax),TimeUnit.Minutes, mOwningSim.SimDescription.FullName + "'s Frankenstein Short Out Alarm", AlarmType.NeverPersisted);
            }
        }

        /// <summary>
        /// This only rebinds the owning sim. It does not rebuild the broadcaster, motives or sound,
        /// and it does not add the alarm, which SetupSimHandlers handles.
        /// </summary>
        public override void FixUpOccult(SimDescription simDescription)
        {
            mOwningSim = simDescription.CreatedSim;
        }

        public override void OnRemoval(SimDescription simDes)
        {
            Sim removedSim = simDes.CreatedSim;

            // Remove the occult outfit
            simDes.RemoveOutfit(SimIFace.CAS.OutfitCategories.Everyday, 0, true);

            // Without a created sim, none of the instance teardown runs: the broadcaster, alarm
            // and looping sound are left as they are.
            if (removedSim != null)
            {
                // Switch out of occult outfit
                removedSim.SwitchToOutfitWithoutSpin(SimIFace.CAS.OutfitCategories.Everyday);

                // Update the Cast
                HudModel hud = Responder.Instance.HudModel as HudModel;
                if (hud != null)
                {
                    hud.OnSimAppearanceChanged(removedSim.ObjectId);
                }

                // Update Opacity
                removedSim.SetOpacity(1.0f, 0.0f);

                // Turn on Hygiene
                removedSim.Motives.EnableMotive(CommodityKind.Hygiene);

                // Remove the replacement motive
                removedSim.Motives.RemoveMotive(CommodityKind.BeFrankenstein);

                // Remove hidden traits
                removedSim.TraitManager.RemoveElement(TraitNames.FrankensteinHiddenTrait);

                SimsReacted = null;

                if (ReactionBroadcaster != null)
                {
                    ReactionBroadcaster.Dispose();
                    ReactionBroadcaster = null;
                }

                // The handle is reset after removal, so a second OnRemoval does not try to remove
                // the same alarm twice.
                if (mShortOutAlarm != AlarmHandle.kInvalidHandle)
                {
                    removedSim.RemoveAlarm(mShortOutAlarm);
                    mShortOutAlarm = AlarmHandle.kInvalidHandle;
                }

                StopSimBotLoop(removedSim);
            }
        }

        /// <summary>
        /// Fills the HUD occult info with this type's product version, the icon flags, replacement
        /// motive caption keys and motive icons, indexed by CommodityKind. Hygiene receives only a
        /// description key, not a name key.
        /// </summary>
        public override void UpdateSimOccultInfo(ref Sims3.UI.Hud.SimInfo.SimOccultInfo info)
        {
            info.OccultType = ClassOccultType;
            info.OccultProductVersion = ProductVersion.EP2;

            // The gender icon is shown and the age icon is hidden.
            info.ShowGenderIcon = true;
            info.ShowAgeIcon = false;

            info.MotiveNameID[(int)CommodityKind.Bladder] = "Ui/Caption/HUD/MotivesPanel:MotiveBladderFrankenstein";
            info.MotiveNameID[(int)CommodityKind.Energy] = "Ui/Caption/HUD/MotivesPanel:MotiveEnergyFrankenstein";
            info.MotiveNameID[(int)CommodityKind.Fun] = "Ui/Caption/HUD/MotivesPanel:MotiveFunFrankenstein";
            info.MotiveNameID[(int)CommodityKind.Hunger] = "Ui/Caption/HUD/MotivesPanel:MotiveHungerFrankenstein";
            info.MotiveNameID[(int)CommodityKind.Social] = "Ui/Caption/HUD/MotivesPanel:MotiveSocialFrankenstein";

            info.MotiveDescriptionID[(int)CommodityKind.Bladder] = "Ui/Caption/HUD/MotivesPanel:MotiveDescriptionBladderFrankenstein";
            info.MotiveDescriptionID[(int)CommodityKind.Energy] = "Ui/Caption/HUD/MotivesPanel:MotiveDescriptionEnergyFrankenstein";
            info.MotiveDescriptionID[(int)CommodityKind.Fun] = "Ui/Caption/HUD/MotivesPanel:MotiveDescriptionFunFrankenstein";
            info.MotiveDescriptionID[(int)CommodityKind.Hunger] = "Ui/Caption/HUD/MotivesPanel:MotiveDescriptionHungerFrankenstein";
            info.MotiveDescriptionID[(int)CommodityKind.Hygiene] = "Ui/Caption/HUD/MotivesPanel:MotiveDescriptionHygieneFrankenstein";
            info.MotiveDescriptionID[(int)CommodityKind.Social] = "Ui/Caption/HUD/MotivesPanel:MotiveDescriptionSocialFrankenstein";

            // Each motive gets two icon variants, at indexes 0 and 1. The Hunger keys use group 0,
            // while the Social keys use the group id derived from the product version.
            info.MotiveIconPNGKey[(int)CommodityKind.Hunger, 0] = ResourceKey.CreatePNGKey("motivehunger_simbot1", 0);
            info.MotiveIconPNGKey[(int)CommodityKind.Hunger, 1] = ResourceKey.CreatePNGKey("motivehunger_simbot2", 0);
            info.MotiveIconPNGKey[(int)CommodityKind.Social, 0] = ResourceKey.CreatePNGKey("motivesocial_simbot1", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP2));
            info.MotiveIconPNGKey[(int)CommodityKind.Social, 1] = ResourceKey.CreatePNGKey("motivesocial_simbot2", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP2));
        }

        public override string SleepFX
        {
            get { return "ep2Sleep10"; }
        }

        /// <summary>
        /// Does the same motive swap as SetupInstantiatedSim but without zeroing hygiene first. The
        /// scorer argument is not read here.
        /// </summary>
        public override void CreateMotives(Sim sim, InteractionScorer scorer)
        {
            // Turn off the hygiene motive
            sim.Motives.DisableMotive(CommodityKind.Hygiene);

            // Add the replacement motive
            sim.Motives.CreateMotive(CommodityKind.BeFrankenstein);
        }


        // Create a Random FrankenStein
        public static Sim CreateFrankenStein(Sim creator)
        {
            // Passing CASAgeGenderFlags.None reaches the full overload. That overload sets neither
            // gender branch, so the gender stays as chosen by creationSpec.Normalize().
            return CreateFrankenStein(creator, CASAgeGenderFlags.None);
        }

        // Create a Frankenstein of a certain gender
        public static Sim CreateFrankenStein(Sim creator, CASAgeGenderFlags gender)
        {
            return CreateFrankenStein(creator, gender, false);
        }

        /// <summary>
        /// Builds a young-adult NPC who takes the creator's last name and home world. The sim is
        /// registered in the NPC household before instantiation, out of world, and the inventory is
        /// cleared except for cell phones. The occult is then added, non-reward sims are linked as
        /// the creator's child, the relationship is set, and kCreatedMonster is sent.
        /// </summary>
        public static Sim CreateFrankenStein(Sim creator, CASAgeGenderFlags gender, bool isReward)
        {
            WorldName world = creator.SimDescription.HomeWorld;
            SimUtils.SimCreationSpec creationSpec = new SimUtils.SimCreationSpec();

            creationSpec.Normalize();
            creationSpec.Age = CASAgeGenderFlags.YoungAdult;
            if (gender == CASAgeGenderFlags.Male)
            {
                creationSpec.Gender = CASAgeGenderFlags.Male;
            }
            else if (gender == CASAgeGenderFlags.Female)
            {
                creationSpec.Gender = CASAgeGenderFlags.Female;
            }

            creationSpec.FamilyName = creator.SimDescription.LastName;
            // The male name list is used only when the gender is exactly Male. Any other value,
            // including one left by Normalize, draws from the other list.
            creationSpec.GivenName = SimUtils.GetRandomGivenName(creationSpec.Gender == CASAgeGenderFlags.Male, world);

            SimDescription simDescription = creationSpec.Instantiate(world, uint.MaxValue);
            simDescription.HomeWorld = world;

            // The voice pitch multiplier is a random float between 0.9 and 1.2, and the voice
            // variation is a random value from RandomUtil.GetInt(2).
            simDescription.VoicePitchModifier = RandomUtil.GetFloat(0.9f, 1.2f);
            simDescription.VoiceVariation = (VoiceVariationType)RandomUtil.GetInt(2);

            Household.NpcHousehold.Add(simDescription);// We do this early in case we get destroyed for somereason and want to do static iteration on the npcHousehold
            // The sim is created out of the world. CreateLifetimeRewardFrankenStein places it
            // afterwards, and other callers must position it themselves.
            Sim frankenSim = simDescription.Instantiate(Vector3.OutOfWorld);

            // Every inventory object that is not an IPhoneCell is destroyed, so the new sim keeps
            // only its phone.
            foreach (IGameObject obj in frankenSim.Inventory.FindAllOfType(typeof(IGameObject)))
            {
                if (!(obj is IPhoneCell))
                {
                    obj.Destroy();
                }
            }

            if (frankenSim != null)
            {
                frankenSim.OccultManager.AddOccultType(OccultTypes.Frankenstein, true, isReward, false);
                // Reward sims get no genealogy link, so the creator becomes a parent only through
                // the non-reward path.
                if (!isReward)
                {
                    creator.Genealogy.AddChild(frankenSim.Genealogy);
                }
            }

            // The true argument creates the relationship if it does not exist yet. A creator with
            // the AntiTV trait starts as an Acquaintance; everyone else starts as a Friend.
            Relationship relationship = frankenSim.GetRelationship(creator, true);

            if (creator.HasTrait(TraitNames.AntiTV))
            {
                relationship.ForceChangeState(LongTermRelationshipTypes.Acquaintance);
            }
            else
            {
                relationship.ForceChangeState(LongTermRelationshipTypes.Friend);
            }

            EventTracker.SendEvent(EventTypeId.kCreatedMonster, creator, frankenSim);
            return frankenSim;
        }

        /// <summary>
        /// Returns true only when the creator's household has room for a human and the player
        /// accepts the dialog. Accepting moves the sim into that household. Declining gives the sim
        /// a new household of its own. A full household leaves the sim in the NPC household. In
        /// both negative cases the sim is sent home.
        /// </summary>
        public static bool AdoptFrankenSim(Sim creator, Sim frankenSim)
        {
            string adoptFrankenSimStringLocal;
            InventingSkill inventingSkill;
            SimDescription frankenSimDescription;
            VisitSituation vs;
            string newName;

            if (creator.Household.CanAddSpeciesToHousehold(CASAgeGenderFlags.Human))
            {
                // The dialog key switches to the "Again" variant once the creator's Inventing
                // skill reports the Frankensim recipe opportunity as completed. A creator without
                // the skill gets the default text.
                adoptFrankenSimStringLocal = "AdoptFrankenSim";
                inventingSkill = creator.SkillManager.GetSkill<InventingSkill>(SkillNames.Inventing);
                if (inventingSkill != null)
                {
                    if (inventingSkill.OppKnowFrankensimRecipeCompleted)
                    {
                        adoptFrankenSimStringLocal = "AdoptFrankenSimAgain";
                    }
                }

                frankenSimDescription = frankenSim.SimDescription;
                // TwoButtonDialog.Show returns true for the first (Yes) button.
                if (TwoButtonDialog.Show(Localization.LocalizeString("Gameplay/Objects/HobbiesSkills/Inventing/InventionWorkbench:" + adoptFrankenSimStringLocal, creator), Localization.LocalizeString("Gameplay/Objects/HobbiesSkills/Inventing/InventionWorkbench:AdoptFrankenSimYes"), Localization.LocalizeString("Gameplay/Objects/HobbiesSkills/Inventing/InventionWorkbench:AdoptFrankenSimNo")))
                {
                    // exit them from the situation they're currently in
                    vs = VisitSituation.FindVisitSituationInvolvingGuest(frankenSim);
                    if (vs != null)
                    {
                        vs.Exit();
                    }

                    // move them into new household
                    Household.NpcHousehold.Remove(frankenSimDescription);
                    creator.Household.Add(frankenSimDescription);

                    // The prompt defaults to the sim's current first name. An empty or null answer
                    // keeps that name.
                    newName = StringInputDialog.Show(Localization.LocalizeString("Gameplay/Objects/HobbiesSkills/Inventing/InventionWorkbench:AdoptFrankenSimNameTitle"), Localization.LocalizeString("Gameplay/Objects/HobbiesSkills/Inventing/InventionWorkbench:AdoptFrankenSimNamePrompt", creator), frankenSim.FirstName);
                    if (!string.IsNullOrEmpty(newName))
                    {
                        frankenSimDescription.FirstName = newName;
                    }

                    // This is called after the move into the creator's household, making the sim
                    // playable there.
                    frankenSim.OnBecameSelectable();

                    return true;
                }
                else
                {
                    // remove from any active home situations
                    Household.NpcHousehold.Remove(frankenSimDescription);

                    // Move them to a new home
                    Household frankenSimsHome = Household.Create();
                    frankenSimsHome.Name = frankenSimDescription.LastName;
                    frankenSimsHome.Add(frankenSimDescription);
                    frankenSimsHome.FindSuitableVirtualHome();

                    creator.ShowTNSIfSelectable(Localization.LocalizeString("Gameplay/Objects/HobbiesSkills/Inventing/InventionWorkbench:SimBotNotAdopted", creator), StyledNotification.NotificationStyle.kGameMessagePositive, frankenSim.ObjectId);
                    Sim.MakeSimGoHome(frankenSim, false);
                    return false;
                }
            }
            else
            {
                // When the household is full, the sim stays in the NPC household. The creator gets
                // a negative notification and the sim goes home.
                string adoptFrankenFullHouseMessage = Localization.LocalizeString("Gameplay/Objects/HobbiesSkills/Inventing/InventionWorkbench:AdoptFrankenFullHousehold", creator);
                creator.ShowTNSIfSelectable(adoptFrankenFullHouseMessage, StyledNotification.NotificationStyle.kGameMessageNegative);
                Sim.MakeSimGoHome(frankenSim, false);
                return false;
            }
        }

        /// <summary>
        /// An object-typed entry point for callers that pass the creator as object. A non-Sim
        /// argument is ignored, and the bool result of the typed overload is discarded.
        /// </summary>
        public static void CreateLifetimeRewardFrankenStein(object creator)
        {
            Sim simCreator = creator as Sim;
            if (simCreator != null)
            {
                CreateLifetimeRewardFrankenStein(simCreator);
            }
        }

        /// <summary>
        /// Fails without creating anything when the household has no room for a human or the game
        /// is on vacation. Otherwise the reward sim is created, placed on a random lot, moved into
        /// the creator's household as a best friend, and given the introduction interaction.
        /// </summary>
        public static bool CreateLifetimeRewardFrankenStein(Sim creator)
        {
            if (creator.Household.CanAddSpeciesToHousehold(CASAgeGenderFlags.Human) && (!GameUtils.IsOnVacation()))
            {
                Sim frankenstein = OccultFrankenstein.CreateFrankenStein(creator, CASAgeGenderFlags.None, true);

                if (frankenstein == null)
                {
                    return false;
                }

                Vector3 position = Vector3.Empty;
                Vector3 forwardVector = Vector3.Empty;
                // SelectRandomLotForNPCMoveIn chooses a lot, and a random position in it seeds
                // FindGoodLocation. When no spot is found, the sim that was just created is
                // destroyed and the method returns false.
                Lot specificLot = LotManager.SelectRandomLotForNPCMoveIn(null);

                if (!GlobalFunctions.FindGoodLocation(frankenstein, new World.FindGoodLocationParams(Service.GetPositionInRandomLot(specificLot)), out position, out forwardVector))
                {
                    frankenstein.Destroy();
                    // No room to place Frankenstein.  Don't add him to your household.
                    return false;
                }

                frankenstein.SetPosition(position);
                frankenstein.SetForward(forwardVector);

                // The sim moves from the NPC household, where CreateFrankenStein put it, into the
                // creator's household.
                Household.NpcHousehold.Remove(frankenstein.SimDescription);
                creator.Household.Add(frankenstein.SimDescription);

                Relationship rel = frankenstein.GetRelationship(creator, true); // Create if it doesn't exist.
                // BestFriend overrides the Friend or Acquaintance state set during creation,
                // whatever the creator's traits.
                rel.ForceChangeState(LongTermRelationshipTypes.BestFriend);

                // The sim stays unselectable while it travels to and greets the creator.
                // MyBestFriendIntroduction.Cleanup clears this flag and calls OnBecameSelectable.
                // The creator is the interaction's target and the new sim is its actor.
                frankenstein.SimDescription.IsNeverSelectable = true;
                frankenstein.InteractionQueue.AddNext(MyBestFriendIntroduction.Singleton.CreateInstance(creator, frankenstein,
                    new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), false, true));

                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion

        #region Reacting
        private void FrankensteinEscapeCallback(Sim s, ReactionBroadcaster rb)
        {
            // Sims that take the escape path react as to danger, now or later.
            TraitFunctions.TraitReactionToDanger(s, ReactionSpeed.NowOrLater);
        }

        /// <summary>
        /// Queues one FrankensteinReaction per sim, targeted at the broadcasting sim, except in the
        /// future world or for sims already in SimsReacted. A sim that already has one queued
        /// returns before being recorded, so it can be offered another reaction once the queued one
        /// is gone.
        /// </summary>
        private void FrankensteinReactionCallback(Sim s, ReactionBroadcaster rb)
        {
            // This is null if the broadcasting object is not a Sim.
            Sim frank = rb.BroadcastingObject as Sim;
            if ((GameUtils.IsFutureWorld() == false) && SimsReacted.Contains(s) == false)
            {
                if (s.InteractionQueue.HasInteractionOfType(OccultFrankenstein.FrankensteinReaction.Singleton))
                {
                    return;
                }
                SimsReacted.Add(s);
                InteractionInstance o = FrankensteinReaction.Singleton.CreateInstance(frank, s, new InteractionPriority(InteractionPriorityLevel.High), false, true);
                s.InteractionQueue.AddNext(o);
            }
        }
        /// <summary>
        /// The actor is the sim reacting and the target is the sim being reacted to. The callback
        /// above does all the gating.
        /// </summary>
        public class FrankensteinReaction : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                BeginCommodityUpdates();

                // A positive reaction needs all three: no AntiTV trait; one of Childish, Brave,
                // Daredevil or PartyAnimal, or the OddlyPowerful or Blizzard buff; and a mood at
                // or above kMinMoodFrankensteinReactionPositive. Example: a Brave sim with mood
                // -10 and the default threshold of 0 reacts negatively. AntiTV always gives a
                // negative reaction.
                if ((!Actor.TraitManager.HasElement(TraitNames.AntiTV)) && (Actor.TraitManager.HasAnyElement(new TraitNames[] { TraitNames.Childish, TraitNames.Brave, TraitNames.Daredevil, TraitNames.PartyAnimal }) || Actor.BuffManager.HasAnyElement(new BuffNames[] { BuffNames.OddlyPowerful, BuffNames.Blizzard })) && (Actor.MoodManager.MoodValue >= kMinMoodFrankensteinReactionPositive))
                {
                    Actor.GhostReactionPositive(Target);
                }
                else
                {
                    Actor.GhostReactionNegative(Target);
                }

                EndCommodityUpdates(true);
                return true;
            }

            private sealed class Definition : InteractionDefinition<Sim, Sim, FrankensteinReaction>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Always true, so any sim the callback selects can run the reaction.
                    return true;
                }
            }
        }
        #endregion

        #region Outfits
        /// <summary>
        /// Builds uniforms for variations 1 and 2 (the loop stops before 3), without the reward
        /// suffix. It collects FullBody parts when isHead is false and every other body type when
        /// it is true. Contains removes duplicates across the two variations. Any gender other than
        /// Male is treated as Female.
        /// </summary>
        public static ArrayList GetOccltOutfitParts(bool isHead, CASAgeGenderFlags ageFlags, CASAgeGenderFlags genderFlags)
        {
            ArrayList parts = new ArrayList();
            string prefix = "e";
            string bodyName = "bodyFrankenSim";
            string genderLetter = (genderFlags == CASAgeGenderFlags.Male) ? "m" : "f";
            string genderName = (genderFlags == CASAgeGenderFlags.Male) ? "Male" : "Female";

            for (int variation = 1; variation < 3; variation++)
            {
                string uniformName = prefix + genderLetter + bodyName + genderName + variation;
                SimOutfit outfit = CreateUniform(uniformName, ageFlags, ProductVersion.EP2, CASSkinTones.NoSkinTone, 0.0f);
                foreach (CASPart part in outfit.Parts)
                {
                    if (!isHead && part.BodyType == BodyTypes.FullBody && !parts.Contains(part))
                    {
                        parts.Add(part);
                    }
                    if (isHead && part.BodyType != BodyTypes.FullBody && !parts.Contains(part))
                    {
                        parts.Add(part);
                    }
                }
            }

            return parts;
        }

        /// <summary>
        /// The name is prefix, gender letter, body name, gender word, optional reward suffix, then
        /// variation number. Example: a male reward sim with variation 2 gives "em" +
        /// "bodyFrankenSim" + "Male" + "LTR" + "2" = "embodyFrankenSimMaleLTR2". Non-male genders
        /// take the female branch.
        /// </summary>
        private static string CreateUniformName(SimDescription simDescription, bool isReward)
        {
            string prefix = "e";
            string bodyName = "bodyFrankenSim";
            string variation = RandomUtil.GetInt(1, 3).ToString();
            string rewardSuffix = isReward ? "LTR" : string.Empty;
            string uniformName = string.Empty;

            if (simDescription.Gender == CASAgeGenderFlags.Male)
            {
                uniformName = prefix + "m" + bodyName + "Male" + rewardSuffix + variation;
            }
            else
            {
                uniformName = prefix + "f" + bodyName + "Female" + rewardSuffix + variation;
            }

            return uniformName;
        }

        /// <summary>
        /// Builds the same non-reward name from bare gender flags, for use when no SimDescription
        /// exists. The variation number is random here as well.
        /// </summary>
        private static string CreateUniformName(CASAgeGenderFlags ageFlags, CASAgeGenderFlags genderFlags)
        {
            string prefix = "e";
            string bodyName = "bodyFrankenSim";
            string variation = RandomUtil.GetInt(1, 3).ToString();
            string rewardSuffix = string.Empty;
            string uniformName = string.Empty;

            if (genderFlags == CASAgeGenderFlags.Male)
            {
                uniformName = prefix + "m" + bodyName + "Male" + rewardSuffix + variation;
            }
            else
            {
                uniformName = prefix + "f" + bodyName + "Female" + rewardSuffix + variation;
            }

            return uniformName;
        }

        /// <summary>
        /// Each call may pick a different variation because the name is drawn at random.
        /// </summary>
        public static SimOutfit CreateFrankensteinOutfit(CASAgeGenderFlags ageFlags, CASAgeGenderFlags genderFlags)
        {
            return CreateUniform(CreateUniformName(ageFlags, genderFlags), ageFlags, ProductVersion.EP2, CASSkinTones.NoSkinTone, 0.0f);
        }

        /// <summary>
        /// Re-applies the uniform overlay exactly as OnAddition does when addOutfit is true, but
        /// does not switch the sim's outfit.
        /// </summary>
        public static void OnMerge(SimDescription simDes, bool isReward)
        {
            OverlayUniform(simDes, CreateUniformName(simDes, isReward), ProductVersion.EP2, SimIFace.CAS.OutfitCategories.Everyday, CASSkinTones.NoSkinTone, 0.0f);
        }
        #endregion

        #region Short Out
        /// <summary>
        /// The chance is additive. Starting from kShortOutAlarmShortOutChance, it gains the Unlucky
        /// modifier and the bad-mood modifier independently. A successful roll pushes ShortOut,
        /// which may still be skipped if one is already queued or the buff is active.
        /// </summary>
        private void ShortOutAlarmCallback()
        {
            if (mOwningSim != null)
            {
                float shortOutChance = kShortOutAlarmShortOutChance;

                if (mOwningSim.TraitManager.HasElement(TraitNames.Unlucky))
                {
                    shortOutChance += kShortOutAlarmShortOutModifierUnlucky;
                }

                if (mOwningSim.MoodManager.MoodValue <= kShortOutAlarmShortOutBadMood)
                {
                    shortOutChance += kShortOutAlarmShortOutModifierBadMood;
                }

                if (RandomUtil.RandomChance(shortOutChance))
                {
                    PushFrankensteinShortOut(mOwningSim);
                }
            }
        }

        public static void PushFrankensteinShortOut(Sim frankenstein)
        {
            // This guard stops a second short out from starting while one is queued or its buff is
            // still active.
            if (!frankenstein.InteractionQueue.HasInteractionOfType(ShortOut.Singleton) && !frankenstein.BuffManager.HasElement(BuffNames.ShortOut))
            {
                // Everything in the queue is cancelled before ShortOut is added. The KnockOver
                // call in MyBestFriendIntroduction shows that the last two CreateInstance
                // arguments are the autonomous and player-cancellable flags, and both are false
                // here.
                frankenstein.InteractionQueue.CancelAllInteractions();
                InteractionInstance shortOut = ShortOut.Singleton.CreateInstance(frankenstein, frankenstein, new InteractionPriority(InteractionPriorityLevel.High), false, false);
                frankenstein.InteractionQueue.AddNext(shortOut);
            }
        }
        #endregion

        #region Sound
        /// <summary>
        /// The sound is stored on the sim's OccultManager rather than on this object. A second call
        /// while the sound exists does nothing.
        /// </summary>
        public static void StartSimBotLoop(Sim simBot)
        {
            OccultManager occultManager = simBot.OccultManager;
            if (occultManager.LoopingSound == null)
            {
                occultManager.LoopingSound = new ObjectSound(simBot.ObjectId, "frank_loop");
                occultManager.LoopingSound.StartLoop();
            }
        }

        /// <summary>
        /// Stops and disposes the sound, then clears the slot so StartSimBotLoop can create a new
        /// one later. Calling this with no sound does nothing.
        /// </summary>
        public static void StopSimBotLoop(Sim simBot)
        {
            OccultManager occultManager = simBot.OccultManager;
            if (occultManager.LoopingSound != null)
            {
                occultManager.LoopingSound.Stop();
                occultManager.LoopingSound.Dispose();
                occultManager.LoopingSound = null;
            }
        }
        #endregion

        /// <summary>
        /// The actor walks up to an object that InventingSkill reports as detonatable and loops a
        /// smash animation for a random time, then turns the object into scrap through
        /// InventingSkill.FrankenSimSmashObject.
        /// </summary>
        public sealed class SmashIntoScrap : Interaction<Sim, GameObject>
        {
            public static readonly InteractionDefinition Singleton = new Definition();
            /// <summary>
            /// Drawn per run from the two tunables and compared with the loop's lifetime in
            /// LoopDel.
            /// </summary>
            private float mSmashTime;
            private VisualEffect mWhirlwindFX;
            [Tunable]
            [TunableComment("The minimum amount of time it will take a FrankenSim to smash an object.")]
            static float kMinutesBeforeSmashMin = 5.0f;

            [Tunable]
            [TunableComment("The max amount of time it will take a FrankenSim to smash an object.")]
            static float kMinutesBeforeSmashMax = 15.0f;

            protected override bool Run()
            {
                // Starting the minimums at MaxValue and the maximums at MinValue means the first
                // enabled footprint sets all four bounds. Later footprints only widen them.
                System.Single xMin = System.Single.MaxValue;
                System.Single xMax = System.Single.MinValue;
                System.Single yMin = System.Single.MaxValue;
                System.Single yMax = System.Single.MinValue;
                foreach (uint hash in Target.GetFootprintNameHashes())
                {
                    if (Target.IsFootprintEnabled(hash))
                    {
                        SimIFace.Vector2 minPos;
                        SimIFace.Vector2 maxPos;
                        sbyte levelOffset;
                        Target.GetFootprintExtents(hash, out minPos, out maxPos, out levelOffset);
                        if (minPos.x < xMin)
                        {
                            xMin = minPos.x;
                        }
                        if (maxPos.x > xMax)
                        {
                            xMax = maxPos.x;
                        }
                        if (minPos.y < yMin)
                        {
                            yMin = minPos.y;
                        }
                        if (maxPos.y > yMax)
                        {
                            yMax = maxPos.y;
                        }
                    }
                }

                // The stand-off distance is half the smaller footprint side plus one. Example: a
                // footprint 2 wide and 4 deep gives min(2, 4) * 0.5 + 1 = 2, so the route aims
                // between 1 and 2 units from the target's position, within the target's lot and
                // room.
                float range = System.Math.Min(xMax - xMin, yMax - yMin);
                range = range * 0.5f + 1.0f;
                Route r = Actor.CreateRoute();
                r.PlanToPointRadialRange(Target.Position, 1.0f, range, RouteDistancePreference.PreferNearestToRouteOrigin, RouteOrientationPreference.TowardsObject, Target.LotCurrent.LotId, new int[] {Target.RoomId});
                if (Actor.DoRoute(r) == false)
                {
                    return false;
                }

                // These checks come after the route, so an object that became busy while the actor
                // walked over stops the run before any animation starts.
                if (Target.ActorsUsingMe.Count != 0)
                {
                    return false;
                }

                if (Target.ContainsObjectInUse())
                {
                    return false;
                }

                #region Do Stuff
                mSmashTime = RandomUtil.GetFloat(kMinutesBeforeSmashMin, kMinutesBeforeSmashMax);

                StandardEntry();

                // StandardEntry comes first. Cleanup re-enables interactions only when
                // StandardEntry was called, so the early returns above leave the target's
                // interactions untouched.
                Target.DisableInteractions();

                // Sims within a radius of 2 are pushed away from the actor before the animation
                // starts.
                Actor.PushSimsFromRadius(Actor, null, true, 2.0f);

                EnterStateMachine("FrankensteinSmash", "Enter", "x");

                AnimateSim("Enter");

                // The whirlwind effect starts on animation event 2001, so mWhirlwindFX is still
                // null if the loop ends before that event fires; it is only stopped when present.
                AddOneShotScriptEventHandler(2001u, StartFX);

                BeginCommodityUpdates();
                AnimateSim("SmashLoop");

                // LoopDel runs on every loop tick and ends the loop by adding ExitReason.Finished.
                bool succeeded = DoLoop(ExitReason.Default, LoopDel, mCurrentStateMachine);

                // The effect is stopped here and disposed later in Cleanup.
                if (mWhirlwindFX != null)
                {
                    mWhirlwindFX.Stop();
                }
                EndCommodityUpdates(succeeded);

                AnimateSim("Exit");
                StandardExit();
                #endregion Do Stuff

                return succeeded;
            }

            /// <summary>
            /// The loop also ends with Finished, without smashing, when more than one sim is using
            /// the target. Otherwise the object is smashed once the loop lifetime reaches
            /// mSmashTime.
            /// </summary>
            private void LoopDel(StateMachineClient smc, LoopData ld)
            {
                if (Target.ActorsUsingMe.Count > 1)
                {
                    Actor.AddExitReason(ExitReason.Finished);
                }

                if (ld.mLifeTime >= this.mSmashTime)
                {
                    InventingSkill.FrankenSimSmashObject(Target, this.Actor);
                    Actor.AddExitReason(ExitReason.Finished);
                }
            }

            /// <summary>
            /// The effect sits at the actor's Spine2 slot and is drawn toward the target's position
            /// plus the centre of its bounding box. Example: bounds from (-1,0,-1) to (1,2,1) add
            /// (0,1,0).
            /// </summary>
            private void StartFX(StateMachineClient smc, IEvent evt)
            {
                mWhirlwindFX = VisualEffect.Create("ep2FrankensimWhirlwindFx");
                Vector3 pos = Slots.GetPositionOfSlot(Actor.ObjectId, (uint)Sim.FXJoints.Spine2);
                Vector3 forward = Slots.GetForwardOfSlot(Actor.ObjectId, Sim.FXJoints.Spine2);
                Vector3 up = Slots.GetUpOfSlot(Actor.ObjectId, Sim.FXJoints.Spine2);
                mWhirlwindFX.SetPosAndOrient(pos, forward, up);

                BoundingBox bounds = Target.BoundingBox;
                Vector3 attractTo = Target.Position + (bounds.min + bounds.max) * 0.5f;
                mWhirlwindFX.SetAttractorLocation(attractTo, 1.0f);

                mWhirlwindFX.Start();
            }

            /// <summary>
            /// Cleanup runs after Run, including after early returns. It disposes the effect if one
            /// was created and restores the target's interactions only in the case described in
            /// Run.
            /// </summary>
            public override void Cleanup()
            {
                if (mWhirlwindFX != null)
                {
                    mWhirlwindFX.Dispose();
                    mWhirlwindFX = null;
                }

                if(Target.InteractionsDisabled && StandardEntryCalled)
                    Target.EnableInteractions();

                base.Cleanup();
            }

            private sealed class Definition : InteractionDefinition<Sim, GameObject, SmashIntoScrap>
            {
                protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Only actors with the occult can smash, and only targets that IsDetonateable
                    // reports as CanDetonate.
                    return (a.SimDescription.IsFrankenstein && InventingSkill.IsDetonateable(target) == IsDetonatableResult.CanDetonate);
                }
            }
        }


        /// <summary>
        /// A self-targeted interaction. It places an invisible two-person jig near the sim, routes
        /// the sim to spot A, and loops the shut-down animation with the ShortOut buff applied.
        /// ShortOutJig is public so repair and reprogram interactions can route to spot B.
        /// </summary>
        public sealed class ShortOut : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();
            public SocialJigTwoPerson ShortOutJig = null;
            private VisualEffect mEyeEffect = null;

            protected override bool Run()
            {
                // The cast yields null if the created object is not a SocialJigTwoPerson, and the
                // run then stops.
                ShortOutJig = GlobalFunctions.CreateObjectOutOfWorld("SocialJigTwoPerson_1Unit") as SocialJigTwoPerson;
                if (ShortOutJig == null) {
                    return false;
                }
                ShortOutJig.EnableFootprint("adultShape");
                ShortOutJig.DisableFootprint("childShape");
                ShortOutJig.RegisterParticipants(Actor, null);
                ShortOutJig.AddToWorld();
                // Opacity 0 keeps the jig invisible while it still reserves space for the two
                // spots.
                ShortOutJig.SetOpacity(0.0f, 0f);

                // The loop decrements before the test and continues while numTries >= 0, so it
                // makes up to four passes, with numTries at 2, 1, 0 and -1. The wander fallback
                // only runs on the second pass.
                int numTries = 3;
                bool routed = false;
                Route route;
                Vector3 posBuff, forwardBuff;
                do {
                    numTries--;

                    // The search restarts from the actor's current position on each pass. After
                    // the wander route, this is a new spot.
                    posBuff = Actor.Position;
                    forwardBuff = Actor.ForwardVector;
                    if (GlobalFunctions.FindGoodLocationNearby(ShortOutJig, ref posBuff, ref forwardBuff)) {

                        ShortOutJig.SetPosition(posBuff);
                        ShortOutJig.SetForward(forwardBuff);

                        route = ShortOutJig.RouteToJigA(Actor);
                        route.DoRouteFail = false;
                        routed = Actor.DoRoute(route);

                        // A player cancel during routing ends the retries. Any other exit reason
                        // left by the route is cleared before the next step.
                        if (Actor.HasExitReason(ExitReason.ActorRequestsToStopInteraction)) {
                            break;
                        }
                        Actor.ClearExitReasons();
                    }

                    // After a failed try, the sim yawns and walks to a random point 2 to 10 units
                    // away, so the next location search starts from a new place.
                    if (!routed && numTries == 1) {
                        Actor.PlayReaction(ReactionTypes.Yawn, ReactionSpeed.ImmediateWithoutOverlay);

                        route = Actor.CreateRoute();
                        route.DoRouteFail = false;
                        route.PlanToPointRadialRange(Actor.Position, 2.0f, 10.0f);
                        Actor.DoRoute(route);

                        if (Actor.HasExitReason(ExitReason.ActorRequestsToStopInteraction)) {
                            break;
                        }
                        Actor.ClearExitReasons();
                    }
                }
                while (!routed && numTries >= 0);

                // If no pass reached spot A, the run ends and Cleanup destroys the jig.
                if (!routed) {
                    return false;
                }

                StandardEntry();
                BeginCommodityUpdates();

                EnterStateMachine("FrankensteinShortOut", "Enter", "x");
                AnimateSim("ShortOut");

                #region FX
                mEyeEffect = VisualEffect.Create("ep2ShutDown");
                mEyeEffect.ParentTo(Actor, Sim.ContainmentSlots.Mouth);
                mEyeEffect.Start();
                #endregion

                // The buff is added just before the loop. While the loop runs, RepairFrankenstein
                // and ReprogramFrankenSim can pass their buff test and find this jig through the
                // target's CurrentInteraction.
                Actor.BuffManager.AddElement(BuffNames.ShortOut, Origin.FromBreakingObject);
                bool succeeded = DoLoop(ExitReason.Finished);

                EndCommodityUpdates(succeeded);

                // The eye effect is stopped before the reactivate animation. Cleanup stops and
                // disposes it again if it is still set.
                mEyeEffect.Stop();

                AnimateSim("Re-Activate");

                StandardExit();
                return succeeded;
            }

            /// <summary>
            /// The jig is destroyed and cleared on every exit, including the early routing failure.
            /// </summary>
            public override void Cleanup()
            {
                if (ShortOutJig != null) {
                    ShortOutJig.Destroy();
                    ShortOutJig = null;
                }

                if (mEyeEffect != null) {
                    mEyeEffect.Stop();
                    mEyeEffect.Dispose();
                    mEyeEffect = null;
                }
                base.Cleanup();
            }

            private sealed class Definition : InteractionDefinition<Sim, Sim, ShortOut>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    // Only the actor is checked, because the interaction always targets the actor
                    // itself.
                    return a.SimDescription.IsFrankenstein;
                }
            }
        }
        /// <summary>
        /// The actor is the newly delivered reward sim and the target is its creator. It travels to
        /// the creator's home lot, greets the creator, and may turn into a trait-swapped version
        /// that knocks over trash cans.
        /// </summary>
        private sealed class MyBestFriendIntroduction : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Read with RandomChance01, so it is a 0 to 1 probability: 0.1 means about one reward
            /// sim in ten.
            /// </summary>
            [TunableComment("Chance (0-1) of creating a simbot with mean spirited traits who kicks over your garbage can.")]
            [Tunable]
            private static float kChanceOfJerkSimbot = 0.1f;

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, MyBestFriendIntroduction>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a.SimDescription.IsFrankenstein;
                }

                public override string GetInteractionName(ref InteractionInstanceParameters parameters)
                {
                    return Localization.LocalizeString("Gameplay/Objects/Rewards:MyBestFriendIntroduction");
                }
            }

            protected override bool Run()
            {
                // A taxi is reserved for the trip. Cleanup clears the reservation.
                Vehicle taxi = Vehicle.CreateTaxi();
                Actor.SetReservedVehicle(taxi);
                // If routing to the creator's home lot fails, the actor is placed at a good spot
                // inside it. If that also fails, the run ends and no greeting happens.
                if (!Actor.RouteToLot(Target.LotHome.LotId))
                {
                    Vector3 position = World.LotGetPtInside(Target.LotHome.LotId);
                    World.FindGoodLocationParams fglParams = new World.FindGoodLocationParams(position);
                    if (!GlobalFunctions.PlaceAtGoodLocation(Actor, fglParams, false))
                    {
                        return false;
                    }
                }

                string messageKey = "Gameplay/Objects/Rewards:RewardObjectFrankensimWaiting";

                // The introduction message is used only when the actor shares the creator's
                // current lot and gets within 1.5 to 3 units of them. Otherwise the waiting
                // message is shown.
                if (Actor.LotCurrent == Target.LotCurrent)
                {
                    if (Actor.RouteToDynamicObjectRadius(Target, 1.5f, 3.0f, null))
                    {
                        messageKey = "Gameplay/Objects/Rewards:RewardObjectFrankensimIntroduction";
                    }    
                }
                Actor.RouteTurnToFace(Target.Position);
                Actor.PlayReaction(ReactionTypes.Wave, ReactionSpeed.NowOrLater);
                Target.ShowTNSIfSelectable(Localization.LocalizeString(messageKey), StyledNotification.NotificationStyle.kGameMessagePositive, Actor.ObjectId, Target.ObjectId);

                // On a hit, all traits are removed. The two hidden traits are restored, Evil,
                // Hydrophobic, Inappropriate and MeanSpirited are added, then one random trait. A
                // KnockOver is pushed as a continuation for every outside trash can on the current
                // lot.
                if(RandomUtil.RandomChance01(kChanceOfJerkSimbot))
                {
                    Actor.TraitManager.RemoveAllElements();
                    Actor.TraitManager.AddHiddenElement(TraitNames.FrankensteinHiddenTrait);
                    Actor.TraitManager.AddHiddenElement(TraitNames.ImmuneToFire);
                    Actor.TraitManager.AddElement(TraitNames.Evil);
                    Actor.TraitManager.AddElement(TraitNames.Hydrophobic);
                    Actor.TraitManager.AddElement(TraitNames.Inappropriate);
                    Actor.TraitManager.AddElement(TraitNames.MeanSpirited);
                    Actor.TraitManager.AddRandomTrait(1);

                    TrashcanOutside[] trashCans = Actor.LotCurrent.GetObjects<TrashcanOutside>();
                    foreach(TrashcanOutside trashCan in trashCans)
                    {
                        Actor.InteractionQueue.PushAsContinuation(TrashcanOutside.KnockOver.Singleton.CreateInstance(trashCan, Actor, Actor.InheritedPriority(), Autonomous, CancellableByPlayer), true);
                    }
                }
                return true;
            }

            /// <summary>
            /// Cleanup does not check how Run ended. It ends any visit the actor is a guest in,
            /// makes the actor selectable again, and clears the reserved taxi.
            /// </summary>
            public override void Cleanup()
            {
                VisitSituation visit = VisitSituation.FindVisitSituationInvolvingGuest(Actor);
                if (visit != null)
                {
                    visit.Exit();
                }

                Actor.SimDescription.IsNeverSelectable = false;
                Actor.OnBecameSelectable();
                Actor.SetReservedVehicle(null);
                base.Cleanup();
            }
        }

        /// <summary>
        /// The actor fixes a target whose ShortOut buff is active. It routes to spot B of the
        /// target's jig, pauses the buff, and rolls a skill-based success chance. On success, each
        /// minute of repair lowers the buff's remaining time. On failure, the repairer may be
        /// electrocuted, singed or killed.
        /// </summary>
        public class RepairFrankenstein : Interaction<Sim, Sim>, IOutfitChangeInteraction, IInteractionInstance
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// LoopDel interpolates the per-minute reduction between this value and
            /// kMinutesRemovedFromShortOutMaxHandiness over the repairer's Handiness level, from 0
            /// to the skill's maximum.
            /// </summary>
            [TunableComment("Number of minutes that will be removed from Frankenstein's Short Out buff every minute of repairing by a Sim who has handiness level 0.")]
            [Tunable]
            static float kMinutesRemovedFromShortOutMinHandiness = 5.0f;

            [Tunable]
            [TunableComment("Number of minutes that will be removed from Frankenstein's Short Out buff every minute of repairing by a Sim who has handiness level 10.")]
            static float kMinutesRemovedFromShortOutMaxHandiness = 15.0f;

            /// <summary>
            /// Run interpolates between these two values over skill levels 1 to 10. Example: level
            /// 5 gives about 0.1 + (4/9) * 0.89 ≈ 0.50. With InstantHandiness the roll is skipped
            /// and the repair always proceeds.
            /// </summary>
            [Tunable]
            [TunableComment("Range: 0.0 - 1.0.  The chance of success when repairing SimBot.  Will be electrocuted otherwise.  Linearly interpolate between these values based on the handiness skill level.")]
            static float[] kChanceofSuccess = new float[] {0.1f, 0.99f};

            /// <summary>
            /// The repair lowers the buff's timeout to no less than this value, so the buff ends on
            /// its own shortly after the repair finishes.
            /// </summary>
            private const int kMinTimeToLeaveOnBuff = 2;

            private Sim.SwitchOutfitHelper mSwitchOutfitHelper;

            public Sim.SwitchOutfitHelper SwitchOutfitHelper
            {
                get { return this.mSwitchOutfitHelper; }
                // Assigning a different helper disposes the previous one first. Assigning the same
                // one does nothing, so it is never disposed while still in use.
                set
                {
                    if (this.mSwitchOutfitHelper == value)
                    {
                        return;
                    }

                    if (this.mSwitchOutfitHelper != null)
                    {
                        this.mSwitchOutfitHelper.Dispose();
                    }

                    this.mSwitchOutfitHelper = value;
                }
            }

            private sealed class Definition : InteractionDefinition<Sim, Sim, RepairFrankenstein>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Requires a target with the occult and an active ShortOut buff, a repairer
                    // who is not the target, and either Handiness of at least
                    // kRequiredHandinessForSimBotRepair or the InstantHandiness buff.
                    return (target.SimDescription.IsFrankenstein
                    && target.BuffManager.HasElement(BuffNames.ShortOut)
                        && ((a.SkillManager.GetSkillLevel(SkillNames.Handiness) >= kRequiredHandinessForSimBotRepair) // Must have a skill level 3 or above, or instant handiness.
                        || a.BuffManager.HasElement(BuffNames.InstantHandiness))
                    && ((a != target)));
                }
            }

            /// <summary>
            /// The target's ShortOut buff instance, whose timeout LoopDel lowers directly.
            /// </summary>
            private BuffInstance mShortOut;
            protected override bool Run()
            {
                // This is the jig that ShortOut created. The repairer takes spot B, opposite the
                // shorted sim at spot A.
                SocialJigTwoPerson jig = (Target.CurrentInteraction as ShortOut).ShortOutJig;

                if (jig == null) {
                    return false;
                }

                Route r2 = jig.RouteToJigB(Actor);

                if (Actor.DoRoute(r2) == false)
                {
                    return false;
                }

                // This is checked again after routing, because the buff may have ended or another
                // sim may have started using the target during the walk.
                if (!Target.BuffManager.HasElement(BuffNames.ShortOut) || Target.ActorsUsingMe.Count > 1)
                {
                    return false;
                }

                mShortOut = Target.BuffManager.GetElement(BuffNames.ShortOut);
                if (mShortOut == null)
                {
                    return false;
                }

                // The buff stops counting down while the repair runs. Cleanup unpauses it whether
                // the repair succeeded or failed.
                Target.BuffManager.PauseBuff(BuffNames.ShortOut);

                StandardEntry();

                BeginCommodityUpdates();

                EnterStateMachine("FrankensteinShortOut", "Enter", "x");
                SetActor("y", Target);
                AnimateSim("Repair");

                bool succeeded = false;
                Handiness handiness = Actor.SkillManager.GetElement(SkillNames.Handiness) as Handiness;
                bool instanthandiness = Actor.BuffManager.HasElement(BuffNames.InstantHandiness);
                // The random roll is evaluated only when InstantHandiness is absent and a
                // Handiness skill exists. A repairer with neither goes straight to the failure
                // branch.
                if (instanthandiness || 
                    (handiness != null && RandomUtil.RandomChance01(MathHelpers.LinearInterpolate(1, 10, kChanceofSuccess[0], kChanceofSuccess[1], handiness.SkillLevel))))
                {
                    succeeded = DoLoop(ExitReason.Default, LoopDel, mCurrentStateMachine);
                }
                else
                {
                    // On failure, a repairer with the occult only gets the Energized buff. Other
                    // repairers who are already singed or Unlucky are killed by electrocution.
                    // Everyone else is singed for the first time. Every failure ends with
                    // SimShockedBy.
                    if (Actor.SimDescription.IsFrankenstein)
                    {
                        AnimateSim("Electrocute");
                        Actor.BuffManager.AddElement(BuffNames.Energized, Origin.FromElectricity);
                    }
                    else if (Actor.BuffManager.HasElement(BuffNames.SingedElectricity) || Actor.TraitManager.HasElement(TraitNames.Unlucky))
                    {
                        //they're unlucky! or already singed!
                        Actor.Kill(SimDescription.DeathType.Electrocution, Target);
                    }
                    else
                    {
                        //First singeing!
                        BuffSinged.SingeViaInteraction(this, Origin.FromFailedRepair);
                        AnimateSim("Electrocute");
                    }
                    //Failed, get stunned for some time.
                    FireManager.SimShockedBy(Actor, Target);
                }
                EndCommodityUpdates(succeeded);
                AnimateSim("Exit");
                StandardExit();
                return succeeded;
                
            }

            /// <summary>
            /// Each tick removes the interpolated per-minute amount times the tick's elapsed time.
            /// Example: max level 10, Handiness 5, default tunables gives 10 per minute. A tick of
            /// 0.5 takes a timeout of 20 down to 15. When the next cut would go below
            /// kMinTimeToLeaveOnBuff, the timeout is set to that floor, the target gains a
            /// thank-you topic, and the repair finishes.
            /// </summary>
            private void LoopDel(StateMachineClient smc, LoopData ld)
            {
                int maxSkillLevel = SkillManager.GetStaticSkill(SkillNames.Handiness).MaxSkillLevel;
                int skillLevel = Actor.SkillManager.GetSkillLevel(SkillNames.Handiness);
   
                float repairTimeReduction = MathHelpers.LinearInterpolate(0, maxSkillLevel, kMinutesRemovedFromShortOutMinHandiness, kMinutesRemovedFromShortOutMaxHandiness, skillLevel);

                // scale based upon the amount of time it takes to do the repair.
                repairTimeReduction = repairTimeReduction * ld.mDeltaTime;

                if (mShortOut.TimeoutCount - repairTimeReduction >= kMinTimeToLeaveOnBuff)
                {
                    mShortOut.mTimeoutCount -= repairTimeReduction;
                }
                else
                {
                    mShortOut.mTimeoutCount = kMinTimeToLeaveOnBuff;
                    ActiveTopic.AddToSim(Target, "Frankenstein Thank For Repair", Actor.SimDescription);
                    Actor.AddExitReason(ExitReason.Finished);
                }
            }

            /// <summary>
            /// Unpauses the buff without checking whether Run got as far as pausing it.
            /// </summary>
            public override void Cleanup()
            {
                Target.BuffManager.UnpauseBuff(BuffNames.ShortOut);
                base.Cleanup();
            }
        }

        /// <summary>
        /// Like RepairFrankenstein, it routes to spot B of the shorted sim's jig and checks the
        /// buff again. It needs no Handiness, has no success roll and does not pause the buff.
        /// Instead it plays the repair animation and opens the trait picker for the target.
        /// </summary>
        public class ReprogramFrankenSim : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, Sim, ReprogramFrankenSim>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return (target.SimDescription.IsFrankenstein
                    && target.BuffManager.HasElement(BuffNames.ShortOut)
                    && ((a != target)));
                }
            }

            protected override bool Run()
            {
                SocialJigTwoPerson jig = (Target.CurrentInteraction as ShortOut).ShortOutJig;

                if (jig == null)
                {
                    return false;
                }

                Route r2 = jig.RouteToJigB(Actor);

                if (Actor.DoRoute(r2) == false)
                {
                    return false;
                }

                // This is rechecked after the walk, for the same reason as in RepairFrankenstein.
                if (!Target.BuffManager.HasElement(BuffNames.ShortOut) || Target.ActorsUsingMe.Count > 1)
                {
                    return false;
                }
      
                StandardEntry();

                BeginCommodityUpdates();

                EnterStateMachine("FrankensteinShortOut", "Enter", "x");

                AnimateSim("Repair");

                // The trait picker opens during the repair animation and before commodity updates
                // end. The run then exits and returns true regardless of what the dialog did.
                HudModel.ShowTraitsPickerDialog(0, Target);

                EndCommodityUpdates(true);

                AnimateSim("Exit");
                StandardExit();

                return true;
            }
        }
    }
}

/*
 * Implements trait chips, inventory items that a robot Sim installs to gain a hidden trait, skill
 * overrides, extra motives and per-chip effects. It also implements three blank chip objects that
 * only supply a tooltip and an inventory stack label. A TraitChip keys everything on its
 * TraitChipName, and the static data is looked up from that name through
 * TraitChipManager.GetStaticElement on load, fixup and import. AddTraitChipToSim records the
 * owner's SimDescriptionId and then applies effects. RemoveTraitChipFromSim reverses the trait,
 * skill and motive changes, runs per-chip cleanup and clears the owner last, because every step
 * resolves the owner through the stored id. NukeZombieTraitChips destroys chips whose stored owner
 * id no longer resolves.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.TuningValues;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.UI.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.Socializing;
using Responder = Sims3.Gameplay.UI.Responder;

namespace Sims3.Gameplay.ActorSystems
{
    /// <summary>
    /// Object creation parameters that carry the chip name to a newly created chip; the protected
    /// constructor leaves the name Undefined.
    /// </summary>
    public class TraitChipInitParam : Simulator.ObjectInitParameters
    {
        public TraitChipName mChipName;

        protected TraitChipInitParam()
        {
            mChipName = TraitChipName.Undefined;
        }

        public TraitChipInitParam(TraitChipName TraitName)
        {
            mChipName = TraitName;
        }
    }

    [Persistable]
    public class TraitChip : GameObject, IHasGuid<TraitChipName>, ITraitEntryInfo, IExportableContent
    {
        /// <summary>
        /// Alternate ids backed by ulong whose members take their values straight from
        /// TraitChipName, so for example Cook and TraitChipName.Chef are the same number.
        /// </summary>
        public enum ChipID : ulong
        {
            Sentience = TraitChipName.Sentience,
            Cook = TraitChipName.Chef,
            Gardner = TraitChipName.Gardener,
            Handibot = TraitChipName.HandiBot,
            Hologram = TraitChipName.HoloProjector,
            Mood = TraitChipName.MoodAdjuster
        }

        #region Tuning

        // How big a bonus new learned skills should get
        [TunableComment("Multiplier applied to the skill gain 0.0f means normal skill gain, 1.0f means double, -1.0f means no skill gain")]
        [Tunable]
        private static float kAbilityToLearnSkillGainModifier = 2f;

        /// <summary>
        /// Probability on a 0 to 1 scale, so the default 0.25 means on average one removal in four
        /// from a robot outside the household loses the chip.
        /// </summary>
        [Tunable]
        [TunableComment("Range: 0.0f - 1.0f. Description: Chance of losing a chip when removed from an non household robot.")]
        public static float kChanceToDestroyChipFromNPC = 0.25f;

        /// <summary>
        /// Relationship penalty on a 0 to 100 scale for taking a chip out of an NPC robot.
        /// </summary>
        [Tunable]
        [TunableComment("Range: 0.0f - 100.0f. Description: How big should the hit for removing a chip from an NPC be on relationship.")]
        public static float kRelationshipHitForRemovingFromNPC = 25f;

        /// <summary>
        /// Extra battery power motive gained per hour while the Absorbing sunlight buff is active.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Positive floats.  Description:  Extra BatteryPower motive add per hour for sims with Absorbing sunlight buff.")]
        public static float kAbsorbingSunlightBatteryPowerMotivePerHour = 20.0f;

        #endregion

        /// <summary>
        /// Prepended to the static data's IconName to build icon keys; an IconName of "chef" gives
        /// "traitchip_chef", and "traitchip_chef_s" for the pie menu.
        /// </summary>
        private const string kIconNamePrefix = "traitchip_";
        /// <summary>
        /// Property key under which ExportContent writes the chip name and ImportContent reads it
        /// back; both sides must use this same key.
        /// </summary>
        private const uint kChipGuid = 0x0FAB16E3;

        /// <summary>
        /// Identity of the chip, also exposed as Guid and TraitChipGuid, and the key for static
        /// data lookups.
        /// </summary>
        protected TraitChipName mTraitChipName;
        /// <summary>
        /// Shared per-chip tuning record; it is null until InitializeTraitChip, OnLoad, OnLoadFixup
        /// or import sets it, and many getters dereference it without checking.
        /// </summary>
        protected TraitChipStaticData mTraitChipStaticData;
        /// <summary>
        /// SimDescriptionId of the Sim who built the chip; 0 means no creator, and SoldFor then
        /// skips the skill and event updates.
        /// </summary>
        private ulong mCreatorSim;

        /// <summary>
        /// Persisted owner id; 0 means the chip is not installed in any Sim.
        /// </summary>
        protected ulong mSimDescriptionId;
        /// <summary>
        /// Cached owner description, not persisted; the Owner getter rebuilds it from
        /// mSimDescriptionId.
        /// </summary>
        [Persistable(false)]
        protected SimDescription mOwner;
        /// <summary>
        /// Sell value, copied from the static data by InitializeTraitChip.
        /// </summary>
        protected int mValue;
        /// <summary>
        /// Slot index in the owner's chip panel; -1 means the chip sits in no slot.
        /// </summary>
        protected int mTraitChipSlot = -1;

        /// <summary>
        /// Leaves the chip Undefined with no static data, so the name and data must be supplied
        /// before any member that reads static data is used.
        /// </summary>
        public TraitChip()
        {
            mTraitChipName = TraitChipName.Undefined;
            mTraitChipStaticData = null;
        }
        public TraitChip(TraitChipName traitChipName, TraitChipStaticData traitChipStaticData)
        {
            mTraitChipName = traitChipName;
            mTraitChipStaticData = traitChipStaticData;
        }

        #region New methods

        /// <summary>
        /// Maps a skill, passed as an int and cast to SkillNames, to a localized chip name. The
        /// five instrument skills share the musician string, so SkillNames.Drums gives the same
        /// text as SkillNames.Piano. Any skill outside the switch returns an empty string.
        /// </summary>
        public static string GetTraitChipNameForSkill(int skillName)
        {
            string nameKey = string.Empty;
            switch ((SkillNames) skillName)
            {
                case SkillNames.Cooking:
                    nameKey = Localization.LocalizeString("Gameplay/Excel/EP11/TraitChips/TraitChips:chefTraitChip");
                    break;
                case SkillNames.Fishing:
                    nameKey = Localization.LocalizeString("Gameplay/Excel/EP11/TraitChips/TraitChips:fisherBotTraitChip");
                    break;
                case SkillNames.Handiness:
                    nameKey = Localization.LocalizeString("Gameplay/Excel/EP11/TraitChips/TraitChips:handiBotTraitChip");
                    break;
                case SkillNames.Painting:
                    nameKey = Localization.LocalizeString("Gameplay/Excel/EP11/TraitChips/TraitChips:artisticTraitChip");
                    break;
                case SkillNames.Guitar:
                case SkillNames.Piano:
                case SkillNames.BassGuitar:
                case SkillNames.Drums:
                case SkillNames.LaserHarp:
                    nameKey = Localization.LocalizeString("Gameplay/Excel/EP11/TraitChips/TraitChips:musicianTraitChip");
                    break;
                case SkillNames.Gardening:
                    nameKey = Localization.LocalizeString("Gameplay/Excel/EP11/TraitChips/TraitChips:gardenerTraitChip");
                    break;
            }
            return nameKey;
        }

        /// <summary>
        /// Copies the name, the static data and its sell value onto the chip; staticData must not
        /// be null.
        /// </summary>
        public void InitializeTraitChip(TraitChipStaticData staticData)
        {
            mTraitChipName = staticData.TraitChipName;
            mTraitChipStaticData = staticData;
            mValue = staticData.SellValue;
        }

        /// <summary>
        /// Makes the chip a Sim inventory item. The DoesNotStack flag keeps each chip a separate
        /// inventory entry, since each one carries its own owner, slot and creator.
        /// </summary>
        public override void OnStartup()
        {
            AddComponent<ItemComponent>(new object[]
            {
                ItemComponent.SimInventoryItem
            });

            AddFlags(FlagField.DoesNotStack);
        }

        // Function that adds actual trait chips
        public void AddTraitChipToSim(SimDescription simDesc)
        {
            // SetOwner drops any cached description and stores the new id. If the description has
            // no instantiated Sim, no effects are applied, but the owner id stays recorded.
            SetOwner(simDesc);
            if (OwnerSim != null)
            {
                // add hidden trait
                if (mTraitChipStaticData.HiddenTraitName != TraitNames.Unknown)
                {
                    // A HiddenTraitName of Unknown means the chip grants no hidden trait.
                    Owner.TraitManager.AddHiddenElement(mTraitChipStaticData.HiddenTraitName);
                }

                // add any perks
                AddRobotSkills(mTraitChipStaticData.RobotSkills);
                // Skill overrides go onto the description, but motives are only created when a
                // live Sim exists.
                AddRobotMotives(mTraitChipStaticData.RobotMotives);

                switch (mTraitChipName)
                {
                    case TraitChipName.Chef:
                        Cooking skill = Owner.SkillManager.GetSkill<Cooking>(SkillNames.Cooking);
                        if (skill != null)
                        {
                            // The Chef chip teaches every recipe, but only when the Sim already
                            // has a Cooking skill object.
                            foreach (Recipe recipe in Recipe.Recipes)
                            {
                                recipe.Learn(OwnerSim, skill);
                            }
                        }
                        break;
                    // The Musician chip unlocks all tracks and master tracks on each instrument
                    // skill the Sim already has; instruments without a skill object are skipped.
                    case TraitChipName.Musician:
                        LaserHarpSkill harpSkill =
                            Owner.SkillManager.GetSkill<LaserHarpSkill>(SkillNames.LaserHarp);
                        if (harpSkill != null)
                        {
                            harpSkill.GrantAllTracksAndMasterTracks();
                        }
                        Guitar skill2 = Owner.SkillManager.GetSkill<Guitar>(SkillNames.Guitar);
                        if (skill2 != null)
                        {
                            skill2.GrantAllTracksAndMasterTracks();
                        }
                        BassGuitarSkill basSkill = Owner.SkillManager.GetSkill<BassGuitarSkill>(SkillNames.BassGuitar);
                        if (basSkill != null)
                        {
                            basSkill.GrantAllTracksAndMasterTracks();
                        }
                        DrumSkill drumSkill =
                            Owner.SkillManager.GetSkill<DrumSkill>(SkillNames.Drums);
                        if (drumSkill != null)
                        {
                            drumSkill.GrantAllTracksAndMasterTracks();
                        }
                        Piano pianoSkill = Owner.SkillManager.GetSkill<Piano>(SkillNames.Piano);
                        if (pianoSkill != null)
                        {
                            pianoSkill.GrantAllTracksAndMasterTracks();
                        }
                        break;

                    case TraitChipName.LearningEnhancement:
                        // Recomputes the learning modifier from the chips TraitChipManager
                        // currently holds, then adds the robot's learned skills.
                        SetLearningModifier();
                        Owner.SkillManager.AddRobotLearnedSkills();
                        break;

                    case TraitChipName.RoboNanny:
                        OwnerSim.TraitManager.AddElement(TraitNames.RoboNannyChip);
                        break;

                    case TraitChipName.SentientRobot:
                        OwnerSim.TraitManager.AddElement(TraitNames.SentienceChip);
                        // Saves the pre-sentience name only when none is stored, so a second
                        // install cannot overwrite it; removal restores this name.
                        if (string.IsNullOrEmpty(Owner.TraitChipManager.mNonSentientName))
                        {
                            Owner.TraitChipManager.mNonSentientName = OwnerSim.Name;
                        }
                        // Refreshes the HUD entry so the name and other shown Sim info change
                        // immediately.
                        Responder.Instance.HudModel.UpdateSimInfo(Responder.Instance.HudModel.GetSimInfo(OwnerSim.ObjectId));
                        break;

                    case TraitChipName.ServoMood:
                        // add starting mood
                        if (!OwnerSim.BuffManager.HasElement(BuffNames.ServobotAngryMode) &&
                            !OwnerSim.BuffManager.HasElement(BuffNames.ServobotBrokeEmotion) &&
                            !OwnerSim.BuffManager.HasElement(BuffNames.ServobotHappyMode) &&
                            !OwnerSim.BuffManager.HasElement(BuffNames.ServobotSadMode))
                        {
                            // The buff and its matching hidden mode trait are added together;
                            // removal strips both kinds.
                            OwnerSim.BuffManager.AddElement(BuffNames.ServobotHappyMode, Origin.FromHumanEmotionChip);
                            OwnerSim.TraitManager.AddHiddenElement(TraitNames.BotHappyModeHiddenTrait);
                        }
                        break;

                    case TraitChipName.FearOfHumans:
                        // Starts the fear-of-humans motive at 0.
                        OwnerSim.Motives.SetValue(CommodityKind.ServobotAfraidOfHumans, 0f);
                        break;
                }

                // Runs after the per-chip switch so the skill manager sees every override and
                // learned skill added above.
                Owner.SkillManager.RobotSkillsChanged();
            }
        }

        public void RemoveTraitChipFromSim()
        {
            // The slot is reset even when no owner can be resolved.
            TraitChipSlot = -1;
            // When the owner cannot be resolved, no effects are reversed and the stored owner id
            // is kept, so NukeZombieTraitChips will later treat the chip as orphaned.
            if (Owner != null)
            {
                // remove hidden trait
                if (mTraitChipStaticData.HiddenTraitName != TraitNames.Unknown)
                {
                    Owner.TraitManager.RemoveElement(mTraitChipStaticData.HiddenTraitName);
                }

                // remove any perks
                RemoveRobotSkills(mTraitChipStaticData.RobotSkills);
                RemoveRobotMotives(mTraitChipStaticData.RobotMotives);

                switch (mTraitChipName)
                {
                    case TraitChipName.LearningEnhancement:
                        // The modifier is recomputed from whatever TraitChipManager holds right
                        // now. The result therefore depends on whether this chip has been
                        // unregistered yet. With only ExtraEfficient left, it becomes the
                        // efficient multiplier alone.
                        SetLearningModifier();
                        Owner.SkillManager.RemoveRobotLearnedSkills();
                        break;

                    case TraitChipName.RoboNanny:
                        Owner.TraitManager.RemoveElement(TraitNames.RoboNannyChip);
                        // For an instantiated Sim in the active household, caregiver routing
                        // monitoring is restarted once the nanny chip trait is gone.
                        if (Owner.Household == Household.ActiveHousehold && Owner.CreatedSim != null)
                        {
                            CaregiverRoutingMonitor.StartMonitoring(Owner.CreatedSim);
                        }
                        break;

                    case TraitChipName.SentientRobot:
                        // Make Sim Non-Sentient
                        if (!string.IsNullOrEmpty(Owner.TraitChipManager.mNonSentientName))
                        {
                            // Restores the name saved when the chip was installed and clears it,
                            // so the next install saves a fresh name.
                            Owner.FirstName = Owner.TraitChipManager.mNonSentientName;
                            Owner.TraitChipManager.mNonSentientName = string.Empty;
                        }
                        if (OwnerSim != null)
                        {
                            // cancel any existing lifetime wishes so that sim can generate new ones since they are non-sentient now
                            if (OwnerSim.DreamsAndPromisesManager != null)
                            {
                                OwnerSim.DreamsAndPromisesManager.RemoveExistingLifetimeWish();
                            }

                            if (OwnerSim.OpportunityManager != null)
                            {
                                // Open opportunities are also cancelled on losing sentience.
                                OwnerSim.OpportunityManager.CancelAllOpportunities();
                            }

                            // Refreshes the HUD so the restored name shows.
                            Responder.Instance.HudModel.UpdateSimInfo(Responder.Instance.HudModel.GetSimInfo(OwnerSim.ObjectId));
                        }
                        break;

                    case TraitChipName.OverheatChip:
                        // Losing the overheat chip makes the Sim quit its job. This is skipped
                        // while the game is travelling and when the occupation is an academic
                        // career.
                        if (Owner.Occupation != null && !GameStates.IsTravelling)
                        {
                            if (Owner.CareerManager.OccupationAsAcademicCareer == null)
                            {
                                Owner.Occupation.LeaveJob(false, Career.LeaveJobReason.kNone);
                            }
                        }
                        break;

                    case TraitChipName.ServoMood:
                        // Clears all four mood buffs and the three hidden mode traits, whichever
                        // mode the Sim was in.
                        if (OwnerSim != null)
                        {
                            OwnerSim.BuffManager.RemoveElement(BuffNames.ServobotHappyMode);
                            OwnerSim.BuffManager.RemoveElement(BuffNames.ServobotSadMode);
                            OwnerSim.BuffManager.RemoveElement(BuffNames.ServobotAngryMode);
                            OwnerSim.BuffManager.RemoveElement(BuffNames.ServobotBrokeEmotion);
                            OwnerSim.TraitManager.RemoveElement(TraitNames.BotHappyModeHiddenTrait);
                            OwnerSim.TraitManager.RemoveElement(TraitNames.BotSadModeHiddenTrait);
                            OwnerSim.TraitManager.RemoveElement(TraitNames.BotAngryModeHiddenTrait);
                        }
                        break;
                }
                // These two calls come last: the steps above resolve Owner through the stored id,
                // and ClearOwner then sets that id to 0.
                Owner.SkillManager.RobotSkillsChanged();
                ClearOwner();
            }
        }
        #endregion

        public TraitChipName TraitChipName
        {
            get { return mTraitChipName; }
        }

        public TraitChipStaticData TraitChipStaticData
        {
            get { return mTraitChipStaticData; }
        }

        /// <summary>
        /// A value of -1 means the chip is not in a slot.
        /// </summary>
        public int TraitChipSlot
        {
            get { return mTraitChipSlot; }
            set { mTraitChipSlot = value; }
        }

        /// <summary>
        /// Set by whoever builds the chip and read by SoldFor.
        /// </summary>
        public ulong CreatorSim
        {
            get { return mCreatorSim; }
            set { mCreatorSim = value; }
        }

        /// <summary>
        /// Read-only; the value is set only through InitializeTraitChip.
        /// </summary>
        public int Value
        {
            get { return mValue; }
        }

        /// <summary>
        /// Returns the cached description while it is still valid. Otherwise it returns null for an
        /// owner id of 0, or looks the id up again and caches the result, which may be null if the
        /// description no longer exists.
        /// </summary>
        public SimDescription Owner
        {
            get
            {
                if (mOwner != null && mOwner.IsValid && mOwner.IsValidDescription)
                {
                    return mOwner;
                }

                if (mSimDescriptionId == 0ul)
                {
                    return null;
                }

                mOwner = SimDescription.Find(mSimDescriptionId);
                return mOwner;
            }
        }

        /// <summary>
        /// Null when there is no owner or the owner has no instantiated Sim.
        /// </summary>
        public Sim OwnerSim
        {
            get
            {
                SimDescription desc = Owner;
                return desc == null ? null : desc.CreatedSim;
            }
        }

        /// <summary>
        /// True when any of seven chips that enable socializing is installed; RemoveRobotMotives
        /// uses it to keep the Social motive. simDesc must be non-null, and a missing
        /// TraitChipManager yields false.
        /// </summary>
        public static bool HasSocialEnablingChip(SimDescription simDesc)
        {
            if (simDesc.TraitChipManager == null)
                return false;
            return
                simDesc.TraitChipManager.HasElement((ulong)TraitChipName.Overheat) ||
                simDesc.TraitChipManager.HasElement((ulong)TraitChipName.ServoMood) ||
                simDesc.TraitChipManager.HasElement((ulong)TraitChipName.ServobotDitzy) ||
                simDesc.TraitChipManager.HasElement((ulong)TraitChipName.SentientRobot) ||
                simDesc.TraitChipManager.HasElement((ulong)TraitChipName.ServobotUnstable) ||
                simDesc.TraitChipManager.HasElement((ulong)TraitChipName.SoftAheartome) ||
                simDesc.TraitChipManager.HasElement((ulong)TraitChipName.SuperSocial);
        }

        /// <summary>
        /// Reloads the static data from the chip name and returns false when the name has no entry,
        /// leaving the static data null.
        /// </summary>
        public bool OnLoadFixup()
        {
            mTraitChipStaticData = TraitChipManager.GetStaticElement(Guid);
            if (mTraitChipStaticData != null)
            {
                InitializeTraitChip(mTraitChipStaticData);
            }

            return mTraitChipStaticData != null;
        }

        /// <summary>
        /// Rebuilds the static data and sell value from the persisted chip name when the object
        /// loads.
        /// </summary>
        public override void OnLoad()
        {
             mTraitChipStaticData = TraitChipManager.GetStaticElement(Guid);
             InitializeTraitChip(mTraitChipStaticData);
        }

        public override string GetLocalizedName()
        {
            return ToTooltipString();
        }

        /// <summary>
        /// Falls back to an empty string when no static data is attached.
        /// </summary>
        public override string ToTooltipString()
        {
            if (mTraitChipStaticData != null)
            {
                return Localization.LocalizeString(mTraitChipStaticData.TraitChipNameKey);
            }

            return "";
        }

        public override Tooltip CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
        {
            return new SimpleTextTooltip(ToTooltipString());
        }

        /// <summary>
        /// Builds a two-line label of the localized stack name and the stack count. It returns an
        /// empty string when the chip has no item component, is in no inventory, or has stack
        /// number 0.
        /// </summary>
        public override string GetLocalizedNameForInventoryStack()
        {
            string name = string.Empty;
            ItemComponent comp = ItemComp;
            if (comp != null)
            {
                Inventory inventory = comp.InventoryParent;
                if (inventory != null)
                {
                    uint stackNumber = inventory.GetStackNumber(this);
                    if (stackNumber != 0)
                    {
                        int stackCount = inventory.GetStackCount(stackNumber);
                        string stackString = Localization.LocalizeString(mTraitChipStaticData.TraitChipNameKey);
                        name = Localization.LocalizeString("Ui/Tooltip/HUD/InventoryPanel:Stack", new object[] { stackString }) + "\n" + Localization.LocalizeString("Ui/Tooltip/HUD/InventoryPanel:Count", new object[] { stackCount });
                    }
                }
            }
            return name;
        }

        /// <summary>
        /// Looks the static data up again by Guid instead of using the cached field. It returns the
        /// invalid key when the chip has no hidden trait.
        /// </summary>
        public ResourceKey GetHiddenTraitIconKey()
        {
            TraitChipStaticData staticData = TraitChipManager.GetStaticElement(Guid);

            if (staticData.HiddenTraitName != TraitNames.Unknown)
            {
                return TraitManager.GetIconKey(staticData.HiddenTraitName);
            }

            return ResourceKey.kInvalidResourceKey;
        }

        /// <summary>
        /// When the chip is sold, its creator gains Bot Building experience in proportion to the
        /// sale amount and an object-sold event is sent for the creator's Sim. A creator of 0 or
        /// one that cannot be found skips both steps, and the base sale handling always runs.
        /// </summary>
        public override void SoldFor(int value)
        {
            if (mCreatorSim != 0ul)
            {
                SimDescription simDesc = SimDescription.Find(mCreatorSim);
                if (simDesc != null)
                {
                    BotBuildingSkill skill = simDesc.SkillManager.GetSkill<BotBuildingSkill>(SkillNames.BotBuilding);
                    if (skill != null)
                    {
                        skill.UpdateXpForEarningMoney(value);
                    }

                    SendObjectSoldEvent(simDesc.CreatedSim);
                }
            }

            base.SoldFor(value);
        }

        /// <summary>
        /// The setter changes the chip's identity but not its static data, which only a later
        /// lookup refreshes.
        /// </summary>
        public TraitChipName Guid
        {
            get { return mTraitChipName; }
            set { mTraitChipName = value; }
        }

        /// <summary>
        /// The name cast to uint; TraitGuid widens it back to ulong.
        /// </summary>
        public uint TraitChipGuid
        {
            get { return (uint)mTraitChipName; }
        }

        public string TraitChipNameKey
        {
            get { return mTraitChipStaticData.TraitChipNameKey; }
        }

        public string TraitChipDescKey
        {
            get { return mTraitChipStaticData.TraitChipDescKey; }
        }

        public string TraitNameInfo
        {
            get { return mTraitChipStaticData.TraitChipNameKey; }
        }

        /// <summary>
        /// Throws on every read, since trait chips are not expected to appear in any CAS list.
        /// </summary>
        public string TraitDescriptionInfoForCAS
        {
            get { throw new Exception("This should not appear in any CAS list.  -tbrandt."); }
        }

        /// <summary>
        /// Uses the gendered form of the description key.
        /// </summary>
        public string TraitDescriptionInfoForGameplay(bool isFemale)
        {
            return Localization.LocalizeString(isFemale, TraitChipDescKey);
        }

        public string TraitAcademicEffectsInfoForTooltip
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Every age and species is accepted.
        /// </summary>
        public bool TraitValidForAgeSpecies(CASAGSAvailabilityFlags ageSpecies)
        {
            return true;
        }

        public ulong TraitGuid
        {
            get { return TraitChipGuid; }
        }

        /// <summary>
        /// Chips are given the unused CAS trait group.
        /// </summary>
        public TraitGroup CasGroup
        {
            get { return TraitGroup.kUnused; }
        }

        /// <summary>
        /// PNG key from the prefix plus IconName in the EP11 resource group; PieMenuKey adds "_s"
        /// to the same name.
        /// </summary>
        public ResourceKey IconKey
        {
            get
            {
                return ResourceKey.CreatePNGKey(kIconNamePrefix + mTraitChipStaticData.IconName, ResourceUtils.ProductVersionToGroupId(ProductVersion.EP11));
            }
        }

        public ResourceKey PieMenuKey
        {
            get
            {
                return ResourceKey.CreatePNGKey(kIconNamePrefix + mTraitChipStaticData.IconName + "_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP11));
            }
        }

        #region IExportableContent methods

        /// <summary>
        /// Only the chip name is exported; everything else comes back from static data on import.
        /// </summary>
        bool IExportableContent.ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            bool exported = writer.WriteUint32(kChipGuid, (uint)mTraitChipName);
            return exported;
        }

        /// <summary>
        /// Reads the chip name, passing 0 as the default, and reloads static data from it. Returns
        /// false when that name has no static entry.
        /// </summary>
        bool IExportableContent.ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            uint traitChipName;
            reader.ReadUint32(kChipGuid, out traitChipName, 0u);
            mTraitChipName = (TraitChipName)traitChipName;

            mTraitChipStaticData = TraitChipManager.GetStaticElement(Guid);
            return mTraitChipStaticData != null;
        }

        #endregion

        #region mSimDescriptionId accessors

        /// <summary>
        /// Clearing first drops the cached description so the Owner getter resolves the new id; a
        /// null desc leaves the chip ownerless.
        /// </summary>
        public void SetOwner(SimDescription desc)
        {
            ClearOwner();
            if (desc != null)
            {
                mSimDescriptionId = desc.SimDescriptionId;
            }
        }

        private void ClearOwner()
        {
            mOwner = null;
            mSimDescriptionId = 0ul;
        }

        /// <summary>
        /// Sums the bonuses of the chips installed. LearningEnhancement alone gives 2, which on the
        /// tuning comment's scale means triple skill gain. Adding ExtraEfficient adds the efficient
        /// multiplier on top, and with neither chip the modifier is 0. A missing owner leaves the
        /// modifier untouched.
        /// </summary>
        private void SetLearningModifier()
        {
            if (Owner != null)
            {
                float newModifier = 0f;
                if (Owner.TraitChipManager.HasElement((ulong) TraitChipName.LearningEnhancement))
                {
                    newModifier += kAbilityToLearnSkillGainModifier;
                }
                if (Owner.TraitChipManager.HasElement((ulong)TraitChipName.ExtraEfficient))
                {
                    newModifier += TraitTuning.EfficientChipSkillGainMultiplier;
                }
                Owner.SkillManager.RobotLearningModifier = newModifier;
            }
        }

        /// <summary>
        /// Adds each skill as a robot override on the description and then notifies the skill
        /// manager; a null array or missing owner does nothing.
        /// </summary>
        private void AddRobotSkills(params SkillNames[] skills)
        {
            if (skills != null && Owner != null)
            {
                foreach (SkillNames skill in skills)
                {
                    Owner.SkillManager.AddRobotOverrideSkill(skill);
                }
                Owner.SkillManager.RobotSkillsChanged();
            }
        }

        /// <summary>
        /// Removes each override; the caller sends the change notification afterward.
        /// </summary>
        private void RemoveRobotSkills(params SkillNames[] skills)
        {
            if (skills != null && Owner != null)
            {
                foreach (SkillNames skill in skills)
                {
                    Owner.SkillManager.RemoveRobotOverrideSkill(skill);
                }
            }
        }

        /// <summary>
        /// Creates each motive on the live Sim; nothing happens when the Sim is not instantiated.
        /// </summary>
        private void AddRobotMotives(params CommodityKind[] motives)
        {
            if (motives != null && OwnerSim != null)
            {
                foreach (CommodityKind motive in motives)
                {
                    OwnerSim.Motives.CreateMotive(motive);
                }
            }
        }

        private void RemoveRobotMotives(params CommodityKind[] motives)
        {
            if (motives != null && OwnerSim != null)
            {
                foreach (CommodityKind motive in motives)
                {
                    // The Social motive is kept while another social-enabling chip is installed.
                    // The current moodlet is read before the motive is removed, so its buff can
                    // still be removed afterward.
                    if ((motive == CommodityKind.Social && HasSocialEnablingChip(Owner)) == false)
                    {
                        BuffNames buffToRemove = OwnerSim.Motives.GetCurrentMoodlet(motive);
                        OwnerSim.Motives.RemoveMotive(motive);
                        OwnerSim.BuffManager.RemoveElement(buffToRemove);
                    }
                }
            }
        }

        #endregion
        /// <summary>
        /// Destroys every chip whose recorded owner can no longer be resolved; uninstalled chips
        /// lying in inventories have no owner id and are kept.
        /// </summary>
        public static void NukeZombieTraitChips()
        {
            // Chips are collected first and destroyed after the scan, so no object is destroyed
            // while the query results are being enumerated.
            List<TraitChip> doomed = null;
            foreach (TraitChip chip in Queries.GetObjects<TraitChip>())
            {
                // The Owner getter tries to look up the stored id again, so a null here means the
                // description is gone.
                if (chip.mSimDescriptionId != 0ul && chip.Owner == null)
                {
                    if (doomed == null)
                    {
                        doomed = new List<TraitChip>();
                    }
                    // Guards against the same chip being added, and so destroyed, twice.
                    if (!doomed.Contains(chip))
                    {
                        doomed.Add(chip);
                    }
                }
            }

            if (doomed != null)
            {
                foreach (TraitChip chip in doomed)
                {
                    chip.Destroy();
                }
            }
        }
    }

    /// <summary>
    /// Plain inventory item with a fixed localized name; unlike TraitChip it does not set
    /// DoesNotStack.
    /// </summary>
    [Persistable]
    public class ChipBlankSmall : GameObject
    {
        public override void OnStartup()
        {
            AddComponent<ItemComponent>(new object[]
            {
                ItemComponent.SimInventoryItem
            });
        }

        public override string ToTooltipString()
        {
            return Localization.LocalizeString("EP11/CatalogObjects/Name:chipBlankSmall");
        }

        public override Tooltip CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
        {
            return new SimpleTextTooltip(ToTooltipString());
        }

        /// <summary>
        /// Same two-line stack label as TraitChip, using the small blank chip's name; it is empty
        /// when the chip is not in an inventory stack.
        /// </summary>
        public override string GetLocalizedNameForInventoryStack()
        {
            string name = string.Empty;
            ItemComponent comp = ItemComp;
            if (comp != null)
            {
                Inventory inventory = comp.InventoryParent;
                if (inventory != null)
                {
                    uint stackNumber = inventory.GetStackNumber(this);
                    if (stackNumber != 0)
                    {
                        int stackCount = inventory.GetStackCount(stackNumber);
                        string stackString = Localization.LocalizeString("EP11/CatalogObjects/Name:chipBlankSmall");
                        name = Localization.LocalizeString("Ui/Tooltip/HUD/InventoryPanel:Stack", new object[] { stackString }) + "\n" + Localization.LocalizeString("Ui/Tooltip/HUD/InventoryPanel:Count", new object[] { stackCount });
                    }
                }
            }
            return name;
        }
    }

    /// <summary>
    /// Medium blank chip with the same item setup and labels as the small one, under its own name
    /// key.
    /// </summary>
    [Persistable]
    public class ChipBlankMedium : GameObject
    {
        public override void OnStartup()
        {
            AddComponent<ItemComponent>(new object[]
            {
                ItemComponent.SimInventoryItem
            });
        }

        public override string ToTooltipString()
        {
            return Localization.LocalizeString("EP11/CatalogObjects/Name:chipBlankMedium");
        }

        public override Tooltip CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
        {
            return new SimpleTextTooltip(ToTooltipString());
        }

        /// <summary>
        /// Stack label for the medium blank chip, empty outside an inventory stack.
        /// </summary>
        public override string GetLocalizedNameForInventoryStack()
        {
            string name = string.Empty;
            ItemComponent comp = ItemComp;
            if (comp != null)
            {
                Inventory inventory = comp.InventoryParent;
                if (inventory != null)
                {
                    uint stackNumber = inventory.GetStackNumber(this);
                    if (stackNumber != 0)
                    {
                        int stackCount = inventory.GetStackCount(stackNumber);
                        string stackString = Localization.LocalizeString("EP11/CatalogObjects/Name:chipBlankMedium");
                        name = Localization.LocalizeString("Ui/Tooltip/HUD/InventoryPanel:Stack", new object[] { stackString }) + "\n" + Localization.LocalizeString("Ui/Tooltip/HUD/InventoryPanel:Count", new object[] { stackCount });
                    }
                }
            }
            return name;
        }
    }

    /// <summary>
    /// Large blank chip, built the same way under its own name key.
    /// </summary>
    [Persistable]
    public class ChipBlankLarge : GameObject
    {
        public override void OnStartup()
        {
            AddComponent<ItemComponent>(new object[]
            {
                ItemComponent.SimInventoryItem
            });
        }

        public override string ToTooltipString()
        {
            return Localization.LocalizeString("EP11/CatalogObjects/Name:chipBlankLarge");
        }

        public override Tooltip CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
        {
            return new SimpleTextTooltip(ToTooltipString());
        }

        /// <summary>
        /// Stack label for the large blank chip, empty outside an inventory stack.
        /// </summary>
        public override string GetLocalizedNameForInventoryStack()
        {
            string name = string.Empty;
            ItemComponent comp = ItemComp;
            if (comp != null)
            {
                Inventory inventory = comp.InventoryParent;
                if (inventory != null)
                {
                    uint stackNumber = inventory.GetStackNumber(this);
                    if (stackNumber != 0)
                    {
                        int stackCount = inventory.GetStackCount(stackNumber);
                        string stackString = Localization.LocalizeString("EP11/CatalogObjects/Name:chipBlankLarge");
                        name = Localization.LocalizeString("Ui/Tooltip/HUD/InventoryPanel:Stack", new object[] { stackString }) + "\n" + Localization.LocalizeString("Ui/Tooltip/HUD/InventoryPanel:Count", new object[] { stackCount });
                    }
                }
            }
            return name;
        }
    }
}

/*
 * Builds and runs the genie occult. It creates a lamp-bound genie Sim, applies and undoes the
 * genie look, traits and skill, and defines the spell and wish interactions a genie takes part in.
 * A genie counts as lamp-bound while its lamp field is set. SetGenieLampRelations ties it to a
 * summoner and lamp and freezes motive decay, aging and marriage, and OnFreedFromLamp or
 * ForceFreedFromLamp reverse that. The spells share one pattern: Test wants a player-directed
 * genie of child age or older with magic points left, and Run spends the spell's kMagicPointCost
 * once the effect is done. Wishes go through MakeWish, whose chosen delegate is bracketed by
 * PreMakeWishProcessing, which spends a wish and arms the lamp's wait alarm, and
 * PostMakeWishProcessing.
 */
namespace Sims3.Gameplay.ActorSystems
{
    using Sims3.Gameplay;
    using Sims3.Gameplay.Actors;
    using Sims3.Gameplay.ActiveCareer.ActiveCareers;
    using Sims3.Gameplay.Autonomy;
    using Sims3.Gameplay.CAS;
    using Sims3.Gameplay.Controllers;
    using Sims3.Gameplay.EventSystem;
    using Sims3.Gameplay.Interactions;
    using Sims3.Gameplay.Objects.Rewards;
    using Sims3.Gameplay.Core;
    using Sims3.Gameplay.Interfaces;
    using Sims3.Gameplay.Objects;
    using Sims3.Gameplay.Abstracts;
    using Sims3.Gameplay.Pools;
    using Sims3.Gameplay.Roles;
    using Sims3.Gameplay.Services;
    using Sims3.Gameplay.Situations;
    using Sims3.Gameplay.Socializing;
    using Sims3.Gameplay.Opportunities;
    using Sims3.Gameplay.Skills;
    using Sims3.Gameplay.Objects.FoodObjects;
    using Sims3.Gameplay.UI;
    using Sims3.Gameplay.Utilities;
    using Sims3.Gameplay.CelebritySystem;
    using Sims3.SimIFace;
    using Sims3.SimIFace.CAS;
    using Sims3.SimIFace.Enums;
    using System.Collections.Generic;
    using Sims3.UI;
    using Sims3.UI.Controller;
    using Sims3.UI.CAS;
    using Sims3.UI.Hud;
    using Sims3.UI.ObjectPicker;
    using System;
    public class OccultGenie : OccultBaseClass
    {
        /// <summary>
        /// EnsorcelInteraction uses this as the outer radius of the route it plans around its
        /// target. The inner radius is 0, so any reachable spot up to this distance in the target's
        /// room qualifies.
        /// </summary>
        [Tunable, TunableComment("How close a genie needs to get before s/he can ensorcel a Sim")]
        private static float kMaxEnsorcelDistance = 3f;
        /// <summary>
        /// Fortune hands this value unchanged to the summoner's ModifyFunds.
        /// </summary>
        [Tunable, TunableComment("How much money is granted by the WishFortune interaction.")]
        private static int kMoneyGainedByWishing = 10000;
        /// <summary>
        /// MoreWishes rolls this with RandomUtil.RandomChance. On success it passes +1 instead of 0
        /// as the wish delta to the lamp's AdjustRemainingWishes, so with the default of 5 about
        /// one MoreWishes in twenty gets the +1.
        /// </summary>
        [Tunable, TunableComment("Percent chance to get an extra wish 0 - 100.")]
        private static float kChanceToGetExtraWish = 5f;
        /// <summary>
        /// The love-wish and raise-dead lookups pass this to GetRelationshipsWithLikingAbove. At
        /// the default of -100, the bottom of its range, liking hardly narrows the list, so the
        /// other checks do most of the filtering.
        /// </summary>
        [Tunable, TunableComment("The minimum level of liking of sim that is included in the Make Sim Love Me wish.  (-100 to 100)")]
        private static float kLikingLevel = -100f;
        [Tunable, TunableComment("If sims has wish for beauty and he/she has an STC update in Amorous context, we apply this multipler to the update. Positive float. > 1 to make the score higher. Initial GPE default: 1.4f")]
        public static float kStcUpdateMultiplerForAmorousContextsFromWishForBeauty = 1.4f;
        /// <summary>
        /// CheckForWorldPeaceBuff uses this as a percent roll on its Sim.
        /// </summary>
        [Tunable, TunableComment("Chance of person waking with the world peace/misery buff 0 - 100.  Default 5.0")]
        private static float kChanceToGetWorldPeaceBuff = 5f;
        /// <summary>
        /// MakeWish disables Free Genie when the summoner has no relationship with the genie or its
        /// CurrentLTR compares below this value.
        /// </summary>
        [Tunable, TunableComment("The minimum LTR enum value for the Free Genie wish to be available (this includes this value and above).  Default is GoodFriend.")]
        private static LongTermRelationshipTypes kMinLTRValueToUnlockFreeGenieWish = LongTermRelationshipTypes.GoodFriend;
        /// <summary>
        /// The three magic-point tunables go, together with the GeniePowerShortage and
        /// GeniePowerFailure buffs, into the OccultMagicPointSystem that SetupInstantiatedSim
        /// builds for the genie Sim.
        /// </summary>
        [Sims3.SimIFace.Tunable, Sims3.SimIFace.TunableComment("Maximum magic points the genie can have")]
        private static int kMaxMagicPoints = 100;
        [Sims3.SimIFace.TunableComment("Threshold of points where the horse will get the PowerShortage Buff"),Sims3.SimIFace.Tunable]
        private static int kPowerShortageMagicPoints = 60;
        [Sims3.SimIFace.Tunable, Sims3.SimIFace.TunableComment("Timeout(in simminutes) for UsedMagicPoints state to restore magic points")]
        private static float kUsedMagicPointsTimeout = 30f;
        /// <summary>
        /// The Sim the genie grants wishes to. MakeWish's Test offers wishes only when the asking
        /// Sim is this one, and PreMakeWishProcessing passes it to the lamp when a wish is spent.
        /// </summary>
        private Sim mSummoner;
        /// <summary>
        /// Non-null exactly while the genie is bound. IsTiedToLamp, the wish Test, OnAddition's
        /// outfit choice and the motive-overlay choice all read it, and both freeing paths set it
        /// to null.
        /// </summary>
        private GenieLamp mLamp;
        /// <summary>
        /// Replaced by a new object each time SetupInstantiatedSim runs and carried across by
        /// MergeOccultData. OnRemoval restores its points before the occult is removed.
        /// </summary>
        private OccultMagicPointSystem mGenieMagicPoints;
        /// <summary>
        /// Skin tone index the Sim had before the genie tone was applied. OnAddition records it
        /// only when it also adds the outfit, and OnRemoval uses it to put the human tone back.
        /// </summary>
        private float mOldSkinToneIndex;

        public bool IsTiedToLamp
        {
            get
            {
                return (this.mLamp != null);
            }
        }

        public GenieLamp LampOfGenie
        {
            get
            {
                return this.mLamp;
            }
            set
            {
                this.mLamp = value;
            }
        }

        public Sim Summoner
        {
            get
            {
                return this.mSummoner;
            }
            set
            {
                this.mSummoner = value;
            }
        }

        /// <summary>
        /// Null until SetupInstantiatedSim or MergeOccultData assigns it.
        /// </summary>
        public OccultMagicPointSystem MagicPoints
        {
            get
            {
                return this.mGenieMagicPoints;
            }
        }

        public override OccultTypes ClassOccultType
        {
            get
            {
                return OccultTypes.Genie;
            }
        }

        /// <summary>
        /// Defers to the base check but always passes false for fromRestore, so a restore is
        /// checked the same way as a fresh addition.
        /// </summary>
        public override bool CanAdd(SimDescription simDes, bool fromRestore)
        {
            return base.CanAdd(simDes, false);
        }

        /// <summary>
        /// Builds a uniform from a generated name with the Smurf skin tone at 0.68, the same tone
        /// that OnAddition applies. The name is null for any age flag other than young adult, adult
        /// or elder.
        /// </summary>
        public static SimOutfit CreateGenieUniform(CASAgeGenderFlags ageFlags, CASAgeGenderFlags genderFlags)
        {
            return OccultBaseClass.CreateUniform(CreateUniformName(ageFlags, genderFlags), ageFlags, ProductVersion.EP6, CASSkinTones.Smurf, 0.68f);
        }

        /// <summary>
        /// The name is an age letter, a gender letter, "genie" and a number from
        /// RandomUtil.GetInt(1, 5). For example, an adult male might get "amgenie2". The switch
        /// compares whole flag values, so only a single YoungAdult, Adult or Elder value matches
        /// and anything else returns null. Every gender value other than exactly Male gives "f".
        /// </summary>
        private static string CreateUniformName(CASAgeGenderFlags ageFlags, CASAgeGenderFlags genderFlags)
        {
            string str = string.Empty;
            switch (ageFlags)
            {
                case CASAgeGenderFlags.YoungAdult:
                case CASAgeGenderFlags.Adult:
                    str = "a";
                    break;

                case CASAgeGenderFlags.Elder:
                    str = "e";
                    break;

                default:
                    return null;
            }
            string str2 = (genderFlags == CASAgeGenderFlags.Male) ? "m" : "f";
            int @int = RandomUtil.GetInt(1, 5);
            return (str + str2 + "genie" + @int);
        }

        /// <summary>
        /// Makes a new young-adult genie of random gender, bound to the given summoner and lamp,
        /// and returns its description. The Sim itself is instantiated at Vector3.OutOfWorld.
        /// </summary>
        public static SimDescription CreateGenie(Sim summoner, GenieLamp lamp)
        {
            WorldName homeWorld = summoner.SimDescription.HomeWorld;
            // Hair color and the home world used for naming come from the summoner. Skin uses the
            // same 0.68 tone as the genie uniform.
            SimDescription simDes = Genetics.MakeSim(null, CASAgeGenderFlags.YoungAdult, (RandomUtil.CoinFlip() ? CASAgeGenderFlags.Male : CASAgeGenderFlags.Female), new ResourceKey(8416617411484438068L, 0x0354796Au, 0u), 0.68f, Genetics.GetGeneticHairColor(homeWorld), homeWorld, uint.MaxValue, false);
            simDes.LastName = SimUtils.GetRandomFamilyName(homeWorld);
            simDes.FirstName = SimUtils.GetRandomGivenName(simDes.Gender == CASAgeGenderFlags.Male, homeWorld);
            // Random body shape: the first value is drawn from -1 to 1, the second from
            // RandomUtil.GetFloat(1f).
            simDes.ForceSetBodyShape(RandomUtil.GetFloat(-1f, 1f), RandomUtil.GetFloat(1f));
            Genetics.AssignRandomTraits(simDes);
            // HomeWorld switches to the current world only after the names and hair were chosen
            // from the summoner's world.
            simDes.HomeWorld = GameUtils.GetCurrentWorld();
            // Voice pitch is drawn between 0.9 and 1.2, and the variation comes from
            // RandomUtil.GetInt(2) cast to VoiceVariationType.
            simDes.VoicePitchModifier = RandomUtil.GetFloat(0.9f, 1.2f);
            simDes.VoiceVariation = (VoiceVariationType) RandomUtil.GetInt(2);
            // The description joins the NPC household before Instantiate, so the new Sim already
            // belongs to a household when it is created.
            Household.NpcHousehold.Add(simDes);
            Sim mysim = simDes.Instantiate(Vector3.OutOfWorld);
            // Everything in the new Sim's starting inventory is destroyed except IPhoneCell items.
            foreach (IGameObject obj2 in mysim.Inventory.FindAllOfType(typeof(IGameObject)))
            {
                if (!(obj2 is IPhoneCell))
                {
                    obj2.Destroy();
                }
            }
            // Adding the occult creates the OccultGenie instance that the next line fetches, so
            // the lamp relations are set on that instance after it exists.
            mysim.OccultManager.AddOccultType(OccultTypes.Genie, true, false, false);
            OccultGenie occult = mysim.OccultManager.GetOccultType(OccultTypes.Genie) as OccultGenie;
            occult.SetGenieLampRelations(summoner, mysim, lamp);
            return simDes;
        }

        /// <summary>
        /// Rolls kChanceToGetWorldPeaceBuff percent. On success an Evil Sim gets WishForWorldMisery
        /// and any other Sim gets WishForWorldPeace, both with Origin.FromGenie. A failed roll
        /// changes nothing.
        /// </summary>
        public static void CheckForWorldPeaceBuff(Sim a)
        {
            if (RandomUtil.RandomChance(kChanceToGetWorldPeaceBuff))
            {
                if (a.TraitManager.HasElement(TraitNames.Evil))
                {
                    a.BuffManager.AddElement(BuffNames.WishForWorldMisery, Origin.FromGenie);
                }
                else
                {
                    a.BuffManager.AddElement(BuffNames.WishForWorldPeace, Origin.FromGenie);
                }
            }
        }

        /// <summary>
        /// Frees the genie by removing and destroying its lamp. When the genie is already free,
        /// mLamp is null and nothing at all happens, including the events.
        /// </summary>
        public void ForceFreedFromLamp(Sim freer, Sim genie, bool addToFreerHousehold)
        {
            if (this.mLamp != null)
            {
                Sim sim = null;
                // When the lamp sits in an inventory, the owning Sim is remembered and the lamp is
                // forced out of that inventory before RemoveFromWorld and Destroy.
                if (this.mLamp.InInventory && (this.mLamp.ItemComp != null) && (this.mLamp.ItemComp.InventoryParent != null))
                {
                    sim = this.mLamp.ItemComp.InventoryParent.Owner as Sim;
                    this.mLamp.ItemComp.InventoryParent.RemoveByForce(this.mLamp);
                }
                this.mLamp.RemoveFromWorld();
                this.mLamp.Destroy();
                // Cleared here before OnFreedFromLamp runs; that method clears it again, so it
                // also works when called on its own.
                this.mLamp = null;
                // Release-genie opportunities are cleared for the freer and, if different, for the
                // Sim whose inventory held the lamp.
                this.ClearOpportunitiesForReleaseGenie(freer);
                if ((sim != null) && (sim != freer))
                {
                    this.ClearOpportunitiesForReleaseGenie(sim);
                }
                this.OnFreedFromLamp(freer, genie, addToFreerHousehold);
                // Sent after OnFreedFromLamp, which has already sent kFreeGenie for the freer
                // alone. This event also names the genie.
                EventTracker.SendEvent(EventTypeId.kGrantedWishToFreeGenie, freer, genie);
            }
        }

        /// <summary>
        /// Copies the lamp, summoner and magic-point object over from the previous instance. The
        /// cast expects oldOccult to be an OccultGenie.
        /// </summary>
        public override void MergeOccultData(OccultBaseClass oldOccult)
        {
            OccultGenie genie = oldOccult as OccultGenie;
            this.mLamp = genie.mLamp;
            this.mSummoner = genie.mSummoner;
            this.mGenieMagicPoints = genie.MagicPoints;
        }

        /// <summary>
        /// Reverses the three flags set by SetGenieLampRelations and drops the lamp link, so
        /// IsTiedToLamp becomes false. The genie moves into the freer's household only when asked
        /// and when that household can take another human, and its current outfit then joins that
        /// household's wardrobe. kFreeGenie is sent either way.
        /// </summary>
        public void OnFreedFromLamp(Sim freer, Sim genie, bool addToFreerHousehold)
        {
            genie.SimDescription.MotivesDontDecay = false;
            genie.SimDescription.Marryable = true;
            genie.SimDescription.AgingEnabled = true;
            this.mLamp = null;
            if ((addToFreerHousehold && freer.Household.CanAddSpeciesToHousehold(CASAgeGenderFlags.Human)))
            {
                freer.Household.AddSim(genie);
                freer.Household.AddOutfitToWardrobe(genie.CurrentOutfit.Key);
            }
            EventTracker.SendEvent(EventTypeId.kFreeGenie, freer);
        }

        /// <summary>
        /// Applies the genie look and abilities only when ProductVersion.EP6 is installed.
        /// Otherwise it does nothing.
        /// </summary>
        public override void OnAddition(SimDescription simDes, bool addOutfit, bool isReward, bool fromRestore)
        {
            if (GameUtils.IsInstalled(ProductVersion.EP6))
            {
                if (addOutfit)
                {
                    // The tone is saved before the overlay so OnRemoval can restore it. When
                    // addOutfit is false, the field keeps whatever value it already held.
                    this.mOldSkinToneIndex = simDes.SkinToneIndex;
                    // Overlays the Everyday outfit with the generated uniform, then recolors every
                    // outfit of that age with the Smurf tone at 0.68.
                    OccultBaseClass.OverlayUniform(simDes, CreateUniformName(simDes.Age, simDes.Gender), ProductVersion.EP6, OutfitCategories.Everyday, CASSkinTones.Smurf, 0.68f);
                    simDes.SetSkinToneForAllOutfits(simDes.Age, CASSkinTones.Smurf, 0.68f);
                }
                simDes.TraitManager.AddHiddenElement(TraitNames.ImmuneToFire);
                simDes.TraitManager.AddHiddenElement(TraitNames.GenieHiddenTrait);
                // Magic is added and forced to its maximum level only when the Sim lacks it. An
                // existing Magic skill keeps its level.
                if (!simDes.SkillManager.HasElement(SkillNames.Magic))
                {
                    Skill element = simDes.SkillManager.AddElement(SkillNames.Magic);
                    element.ForceSkillLevelUp(element.MaxSkillLevel);
                }
                if (simDes.CreatedSim != null)
                {
                    // For an instantiated Sim this builds the magic-point system and adds
                    // MakeWish.
                    this.SetupInstantiatedSim(simDes.CreatedSim);
                    // flag marks a freed genie: not lamp-bound, marryable and aging. The outfit
                    // switches to Everyday index 0 unless a freed genie is being restored. So a
                    // freed genie loaded from a save keeps its outfit, while a lamp-bound genie,
                    // or any genie added fresh, is redressed.
                    bool flag = (!this.IsTiedToLamp && simDes.Marryable) && simDes.AgingEnabled;
                    if ((!flag || (flag && !fromRestore)))
                    {
                        Sim.SwitchOutfitHelper helper = new Sim.SwitchOutfitHelper(simDes.CreatedSim, OutfitCategories.Everyday, 0);
                        helper.Start();
                        helper.Wait(false);
                        helper.ChangeOutfit();
                        helper.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Undoes the genie state. It restores points, resets opacity and motive decay, re-enables
        /// marriage and aging, removes the two hidden traits and reapplies the human tone from
        /// mOldSkinToneIndex. The Magic skill stays.
        /// </summary>
        public override void OnRemoval(SimDescription simDes)
        {
            if (this.mGenieMagicPoints != null)
            {
                this.mGenieMagicPoints.RestorePoints();
            }
            // The Sim's current outfit category and index are captured before the tone changes so
            // the Sim can be redressed in the same outfit with human skin. These defaults only
            // stand when no Sim is instantiated, and then no switch happens.
            OutfitCategories everyday = OutfitCategories.Everyday;
            int currentOutfitIndex = 0;
            Sim createdSim = simDes.CreatedSim;
            if (createdSim != null)
            {
                createdSim.SetOpacity(1f, 0f);
                createdSim.Motives.RestoreDecays();
                everyday = createdSim.CurrentOutfitCategory;
                currentOutfitIndex = createdSim.CurrentOutfitIndex;
            }
            simDes.MotivesDontDecay = false;
            simDes.Marryable = true;
            simDes.AgingEnabled = true;
            // Each trait is removed only if present, so removal is harmless when OnAddition never
            // added it.
            if (simDes.TraitManager.HasElement(TraitNames.ImmuneToFire))
            {
                simDes.TraitManager.RemoveElement(TraitNames.ImmuneToFire);
            }
            if (simDes.TraitManager.HasElement(TraitNames.GenieHiddenTrait))
            {
                simDes.TraitManager.RemoveElement(TraitNames.GenieHiddenTrait);
            }
            simDes.SetSkinToneForAllOutfits(simDes.Age, CASSkinTones.HumanSkinTone, this.mOldSkinToneIndex);
            if (createdSim != null)
            {
                Sim.SwitchOutfitHelper helper = new Sim.SwitchOutfitHelper(createdSim, everyday, currentOutfitIndex);
                helper.Start();
                helper.Wait(false);
                helper.ChangeOutfit();
                helper.Dispose();
            }
        }

        /// <summary>
        /// Records the summoner and lamp. With a lamp, motives stop decaying and the genie can
        /// neither marry nor age. A null lamp sets only the links and leaves the three flags as
        /// they were.
        /// </summary>
        public void SetGenieLampRelations(Sim summoner, Sim genie, GenieLamp lamp)
        {
            this.Summoner = summoner;
            this.LampOfGenie = lamp;
            if (this.LampOfGenie != null)
            {
                genie.SimDescription.MotivesDontDecay = true;
                genie.SimDescription.Marryable = false;
                genie.SimDescription.AgingEnabled = false;
            }
        }

        /// <summary>
        /// Runs for each instantiation and creates a new OccultMagicPointSystem bound to owningSim,
        /// replacing any earlier one held in mGenieMagicPoints.
        /// </summary>
        public override void SetupInstantiatedSim(Sim owningSim)
        {
            base.SetupInstantiatedSim(owningSim);
            this.mGenieMagicPoints = new OccultMagicPointSystem(kMaxMagicPoints, kPowerShortageMagicPoints, kUsedMagicPointsTimeout, BuffNames.GeniePowerShortage, BuffNames.GeniePowerFailure, owningSim);
            // The summoner asks the genie for a wish on the genie itself.
            owningSim.AddInteraction(MakeWish.Singleton, true);
        }

        /// <summary>
        /// Fills the HUD occult info. For a free genie the motive-overlay setting keeps the value
        /// it came in with.
        /// </summary>
        public override void UpdateSimOccultInfo(ref SimInfo.SimOccultInfo info)
        {
            info.OccultType = this.ClassOccultType;
            info.OccultProductVersion = ProductVersion.EP6;
            info.ShowAgeIcon = true;
            info.ShowGenderIcon = true;
            // Motive overlays are hidden only for a lamp-bound genie. A lamp-bound genie's motives do
            // not decay.
            if (this.IsTiedToLamp)
            {
                info.ShowMotiveOverlays = false;
            }
        }

        /// <summary>
        /// Clears the four Special release-genie opportunities from one Sim, skipping a Sim without
        /// an OpportunityManager. MakeWish.FreeGenie clears the same four before it starts a new
        /// one.
        /// </summary>
        private void ClearOpportunitiesForReleaseGenie(Sim actor)
        {
            OpportunityManager opportunityManager = actor.OpportunityManager;
            if (opportunityManager != null)
            {
                opportunityManager.ClearOpportunity(OpportunityCategory.Special, OpportunityNames.EP6_ReleaseGenie_FreezeLamp);
                opportunityManager.ClearOpportunity(OpportunityCategory.Special, OpportunityNames.EP6_ReleaseGenie_HeatLamp);
                opportunityManager.ClearOpportunity(OpportunityCategory.Special, OpportunityNames.EP6_ReleaseGenie_TakeUnderground);
                opportunityManager.ClearOpportunity(OpportunityCategory.Special, OpportunityNames.EP6_ReleaseGenie_SummonGenie);
            }
        }

        /// <summary>
        /// One entry in the wish dialog: its localization keys, icon name, disabled state and the
        /// delegate MakeWish runs. isFemale picks the gendered form when the strings are localized.
        /// </summary>
        public class GenieWishInstance : IGenieWish
        {
            private string mName;
            private string mDescription;
            private string mPrimaryIcon;
            private WishDelegate mWishDelegate;
            private bool mIsDisabled;
            private bool mIsFemale;

            public GenieWishInstance(string wishName, string wishDescription, WishDelegate wishDelegate, bool isDisabled, bool isFemale)
            {
                // Keys share one prefix, and a disabled wish appends "Disabled" to its description
                // key. For example, "BeautyDescription" becomes
                // ".../MakeWish:BeautyDescriptionDisabled".
                this.mName = "Gameplay/ActorSystems/OccultGenie/MakeWish:" + wishName;
                if (isDisabled)
                {
                    this.mDescription = "Gameplay/ActorSystems/OccultGenie/MakeWish:" + wishDescription + "Disabled";
                }
                else
                {
                    this.mDescription = "Gameplay/ActorSystems/OccultGenie/MakeWish:" + wishDescription;
                }
                this.mWishDelegate = wishDelegate;
                this.mIsDisabled = isDisabled;
                // The icon name reuses wishName, so "FortuneName" maps to
                // "w_genieWish_FortuneName".
                this.mPrimaryIcon = "w_genieWish_" + wishName;
                this.mIsFemale = isFemale;
            }

            public string GetWishName()
            {
                return Localization.LocalizeString(this.mIsFemale, this.mName, new object[0]);
            }

            public string GetWishDescription()
            {
                return Localization.LocalizeString(this.mIsFemale, this.mDescription, new object[0]);
            }

            public bool IsDisabled()
            {
                return this.mIsDisabled;
            }

            public WishDelegate WishAction
            {
                get
                {
                    return this.mWishDelegate;
                }
            }

            /// <summary>
            /// Looks for the PNG in the ProductVersion.EP6 group first and falls back to group 0
            /// when that resource is absent. The fallback key is returned without a further check.
            /// An empty icon name yields kInvalidResourceKey.
            /// </summary>
            public ResourceKey PrimaryIconKey
            {
                get
                {
                    if (!string.IsNullOrEmpty(this.mPrimaryIcon))
                    {
                        ResourceKey key = ResourceKey.CreatePNGKey(this.mPrimaryIcon, ResourceUtils.ProductVersionToGroupId(ProductVersion.EP6));
                        if (!World.ResourceExists(key))
                        {
                            key.GroupId = 0u;
                        }
                        return key;
                    }
                    return ResourceKey.kInvalidResourceKey;
                }
            }
        }

        /// <summary>
        /// Spell that fully restores a Sim's hygiene, with the genie or another Sim as target.
        /// </summary>
        public sealed class CleanSim : Interaction<Sim, Sim>, ICannotStartInPool
        {
            [TunableComment("Cost to cast this spell"), Tunable]
            private static int kMagicPointCost = 10;
            [Tunable, TunableComment("The amount of LTR increase when a genie magically cleans a Sim")]
            private static float kLTRBoostFromCleaning = 10f;
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                base.StandardEntry();
                base.BeginCommodityUpdates();
                base.Actor.PlaySoloAnimation("a_genie_clap_x", true, ProductVersion.EP6);
                base.EndCommodityUpdates(true);
                VisualEffect effect = VisualEffect.Create("ep6GenieTargetSimwhirlwind_main");
                effect.ParentTo(base.Target, Sim.FXJoints.Spine0);
                effect.SubmitOneShotEffect(VisualEffect.TransitionType.SoftTransition);
                // Hygiene is maxed whether the target is another Sim or the genie itself.
                base.Target.Motives.SetMax(CommodityKind.Hygiene);
                // Only cleaning another Sim raises liking, by kLTRBoostFromCleaning, and the
                // relationship is created if needed. Cleaning oneself sends kCleanSelf instead.
                if (base.Actor != base.Target)
                {
                    Relationship relationship = Relationship.Get(base.Actor, base.Target, true);
                    relationship.LTR.UpdateLiking(kLTRBoostFromCleaning);
                    EventTracker.SendEvent(EventTypeId.kCleanSim, base.Actor, base.Target);
                }
                else
                {
                    EventTracker.SendEvent(EventTypeId.kCleanSelf, base.Actor);
                }
                base.Target.BuffManager.AddElement(BuffNames.MagicallySpotless, Origin.FromGenie);
                // A target in a singed outfit is pushed to change into Everyday, using the
                // GettingOutOfBath reason.
                if (base.Target.GetCurrentOutfitCategoryFromOutfitInGameObject() == OutfitCategories.Singed)
                {
                    base.Target.PushSwitchToOutfitInteraction(Sim.ClothesChangeReason.GettingOutOfBath, OutfitCategories.Everyday);
                }
                base.StandardExit();
                // Points are spent after StandardExit, and only when the actor has the genie
                // occult.
                OccultGenie occultType = base.Actor.OccultManager.GetOccultType(OccultTypes.Genie) as OccultGenie;
                if (occultType != null)
                {
                    occultType.MagicPoints.UsePoints(kMagicPointCost);
                }
                return true;
            }

            private sealed class Definition : InteractionDefinition<Sim, Sim, CleanSim>
            {
                /// <summary>
                /// Offered only to a player-directed genie aged child or older. Bonehilda and Sims
                /// giving a lecture are never targets. With no points left, the option greys out
                /// with the out-of-points tooltip instead of being hidden.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    OccultGenie occultType = a.SimDescription.OccultManager.GetOccultType(OccultTypes.Genie) as OccultGenie;
                    if (target.SimDescription.IsBonehilda)
                    {
                        return false;
                    }
                    if (AcademicLectureSituation.IsGivingLecture(target))
                    {
                        return false;
                    }
                    if ((!isAutonomous && (occultType != null)) && a.SimDescription.ChildOrAbove)
                    {
                        if (!occultType.MagicPoints.HasPoints())
                        {
                            greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(a.IsFemale, "Gameplay/Actors/Sim/GenieOutOfPoints:OutOfPoints", new object[] { a }));
                            return false;
                        }
                        return true;
                    }
                    return false;
                }

                public override string[] GetPath(bool isFemale)
                {
                    return new string[] {
                        Localization.LocalizeString(isFemale, "Gameplay/ActorSystems/OccultGenie:GenieInteractions", new object[0]) +
                        Localization.Ellipsis
                    };
                }
            }
        }

        /// <summary>
        /// Spell chosen from a terrain click that magically cleans up and enchants the lot the
        /// genie stands on.
        /// </summary>
        public sealed class EnchantHouse : TerrainInteraction, IAlarmOwner, ICannotStartInPool
        {
            [TunableComment("Cost to cast this spell"), Tunable]
            private static int kMagicPointCost = 10;
            public static readonly InteractionDefinition Singleton = new Definition();
            private static readonly ulong kIconNameHash = ResourceUtils.HashString64("w_enchant_room");

            public override ThumbnailKey GetIconKey()
            {
                // The icon key is built from the hashed name "w_enchant_room" in the
                // ProductVersion.EP6 group, at medium size.
                return new ThumbnailKey(new ResourceKey(kIconNameHash, 0x2F7D0004, ResourceUtils.ProductVersionToGroupId(ProductVersion.EP6)), ThumbnailSize.Medium);
            }

            protected override bool Run()
            {
                base.StandardEntry();
                base.BeginCommodityUpdates();
                // Children and younger play the c_ animation; everyone else plays the a_
                // animation.
                if (base.Actor.SimDescription.ChildOrBelow)
                {
                    base.Actor.PlaySoloAnimation("c_genie_enchantHouse_x", true, ProductVersion.EP6);
                }
                else
                {
                    base.Actor.PlaySoloAnimation("a_genie_enchantHouse_x", true, ProductVersion.EP6);
                }
                base.EndCommodityUpdates(true);
                // Acts on the actor's current lot, not on the clicked point, which Test uses only
                // to reject outdoor clicks.
                base.Actor.LotCurrent.MagicallyCleanUp(true, false);
                base.Actor.LotCurrent.Enchant();
                EventTracker.SendEvent(EventTypeId.kEnchantRoom, this.Actor);
                base.StandardExit();
                OccultGenie occultType = base.Actor.OccultManager.GetOccultType(OccultTypes.Genie) as OccultGenie;
                if (occultType != null)
                {
                    occultType.MagicPoints.UsePoints(kMagicPointCost);
                }
                return true;
            }

            private sealed class Definition : InteractionDefinition<Sim, Terrain, EnchantHouse>
            {
                /// <summary>
                /// Runs the base test first, then rejects clicks on outdoor positions. It then
                /// needs a genie actor of child age or older and greys out with a tooltip when
                /// points have run out.
                /// </summary>
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    InteractionTestResult result = base.Test(ref parameters, ref greyedOutTooltipCallback);
                    if (result != InteractionTestResult.Pass)
                    {
                        return result;
                    }
                    Vector3 p = parameters.Hit.mPoint;
                    if (World.IsPositionOutside(p))
                    {
                        return InteractionTestResult.Def_TestFailed;
                    }
                    Sim thisSim = (Sim)parameters.Actor;
                    IGameObject target = parameters.Target;
                    OccultGenie occultType = thisSim.SimDescription.OccultManager.GetOccultType(OccultTypes.Genie) as OccultGenie;
                    if ((occultType != null) && thisSim.SimDescription.ChildOrAbove)
                    {
                        if (!occultType.MagicPoints.HasPoints())
                        {
                            greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(thisSim.IsFemale, "Gameplay/Actors/Sim/GenieOutOfPoints:OutOfPoints", new object[] { thisSim }));
                            return InteractionTestResult.Def_TestFailed;
                        }
                        return InteractionTestResult.Pass;
                    }
                    return InteractionTestResult.Def_TestFailed;
                }

                /// <summary>
                /// This typed Test only blocks autonomous use; the parameter-based Test carries the
                /// other checks.
                /// </summary>
                protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return !isAutonomous;
                }

                public override string[] GetPath(bool isFemale)
                {
                    return new string[] {
                        Localization.LocalizeString(isFemale, "Gameplay/ActorSystems/OccultGenie:GenieInteractions", new object[0]) +
                        Localization.Ellipsis
                    };
                }
            }
        }

        /// <summary>
        /// Spell that walks to a Sim and puts the Ensorcelled buff on it.
        /// </summary>
        public sealed class EnsorcelInteraction : Interaction<Sim, Sim>
        {
            [Tunable, TunableComment("Cost to cast this spell")]
            private static int kMagicPointCost = 10;
            public static readonly InteractionDefinition Singleton = new Definition();
            protected override bool Run()
            {
                // Plans a route to any point within kMaxEnsorcelDistance of the target, restricted
                // to its lot and room and facing it. If either route fails, the interaction ends
                // before any animation or point cost.
                Route r = base.Actor.CreateRoute();
                r.PlanToPointRadialRange(base.Target.Position, 0f, OccultGenie.kMaxEnsorcelDistance, RouteDistancePreference.NoPreference, RouteOrientationPreference.TowardsObject, base.Target.LotCurrent.LotId, new int[] { base.Target.RoomId });
                if (!base.Actor.DoRoute(r))
                {
                    return false;
                }
                // A second route only turns the genie to face the target before the animation.
                Route route2 = base.Actor.CreateRouteTurnToFace(base.Target.Position);
                if (!base.Actor.DoRoute(route2))
                {
                    return false;
                }
                base.BeginCommodityUpdates();
                // The EnsorcelSim state machine is entered with the genie bound as x and played
                // straight to its Exit state.
                base.EnterStateMachine("EnsorcelSim", "Enter", new string[] { "x" });
                base.AnimateSim("Exit");
                EventTracker.SendEvent(EventTypeId.kEnsorcelSim, base.Actor, base.Target);
                base.EndCommodityUpdates(true);
                // ReleaseSim removes this Ensorcelled buff, and Test checks for it so a Sim cannot
                // be ensorcelled twice.
                base.Target.BuffManager.AddElement(BuffNames.Ensorcelled, Origin.None);
                OccultGenie occultType = base.Actor.OccultManager.GetOccultType(OccultTypes.Genie) as OccultGenie;
                
                if (occultType != null)
                {
                    occultType.MagicPoints.UsePoints(kMagicPointCost);
                }
                return true;
            }

            private sealed class Definition : InteractionDefinition<Sim, Sim, EnsorcelInteraction>
            {
                /// <summary>
                /// Rejects Bonehilda and EP11Bot targets, Grim Reaper and time-traveler services,
                /// the genie's own household, daycare and lecture contexts, wedding-day, engaged
                /// and pregnant Sims, any vacation, and NPC roommates. The main branch then needs a
                /// player-directed genie of child age or older and a target that is neither a genie
                /// nor already Ensorcelled.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    OccultGenie occultType = a.SimDescription.OccultManager.GetOccultType(OccultTypes.Genie) as OccultGenie;
                    if (target.SimDescription.IsBonehilda)
                    {
                        return false;
                    }
                    if (target.SimDescription.IsEP11Bot)
                    {
                        return false;
                    }
                    if (target.Service != null)
                    {
                        if ((target.Service.ServiceType == ServiceType.GrimReaper) ||
                            (target.Service.ServiceType == ServiceType.TimeTraveler))
                        {
                            return false;
                        }
                    }
                    if (target.Household == a.Household)
                    {
                        return false;
                    }
                    if ((DaycareSituation.IsInDaycareSituationWith(target, a) || AcademicLectureSituation.IsGivingLecture(target)))
                    {
                        return false;
                    }
                    if (((target.BuffManager.HasElement(BuffNames.WeddingDay) || target.IsEngaged) || target.SimDescription.IsPregnant))
                    {
                        return false;
                    }
                    if (GameUtils.IsOnVacation())
                    {
                        return false;
                    }
                    if (Household.RoommateManager.IsNPCRoommate(target))
                    {
                        return false;
                    }
                    if (((((!isAutonomous && (occultType != null)) && !target.OccultManager.HasOccultType(OccultTypes.Genie)) &&
                         (!target.BuffManager.HasElement(BuffNames.Ensorcelled) && a.SimDescription.ChildOrAbove))))
                    {
                        // The order of checks sets the tooltip shown: out of points first, then a
                        // household with no room for a human, then one that cannot take the
                        // target's species, then service-created, dead or reaper targets and role
                        // restrictions.
                        if (!occultType.MagicPoints.HasPoints())
                        {
                            greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(a.IsFemale, "Gameplay/Actors/Sim/GenieOutOfPoints:OutOfPoints", new object[] { a }));
                            return false;
                        }
                        // Household room is checked twice: first for a human slot, then for one
                        // more Sim of the target's species.
                        if (!a.Household.CanAddSpeciesToHousehold(CASAgeGenderFlags.Human))
                        {
                            greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(a.IsFemale, "Gameplay/Actors/Sim/EnsorcelFail:HouseholdFull", new object[] { a }));
                            return false;
                        }
                        if (!a.Household.CanAddSpeciesToHousehold(target.SimDescription.Species, 1, true))
                        {
                            greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(a.IsFemale, "Gameplay/Actors/Sim/EnsorcelFail:UnableToJoinHousehold", new object[] { a }));
                            return false;
                        }
                        // Toddlers and younger are refused without a tooltip.
                        if (target.SimDescription.ToddlerOrBelow)
                        {
                            return false;
                        }
                        if (target.Household.IsServiceNpcHousehold && (target.SimDescription.CreatedByService != null))
                        {
                            greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(a.IsFemale, "Gameplay/Actors/Sim/EnsorcelFail:UnableToJoinHousehold", new object[] { a }));
                            return false;
                        }
                        if ((target.SimDescription.IsDead || ((target.SimDescription.Service != null) && (target.SimDescription.Service.ServiceType == ServiceType.GrimReaper))))
                        {
                            greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(a.IsFemale, "Gameplay/Actors/Sim/EnsorcelFail:UnableToJoinHousehold", new object[] { a }));
                            return false;
                        }
                        // A role whose data has CanBeEnsorceled false blocks the spell. A role
                        // without data does not.
                        Role assignedRole = target.SimDescription.AssignedRole;
                        if (assignedRole != null)
                        {
                            RoleData data = assignedRole.Data;
                            if ((data != null) && !data.CanBeEnsorceled)
                            {
                                greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(a.IsFemale, "Gameplay/Actors/Sim/EnsorcelFail:UnableToJoinHousehold", new object[] { a }));
                                return false;
                            }
                        }
                        return true;
                    }
                    return false;
                }
                public override string[] GetPath(bool isFemale)
                {
                    return new string[] {
                        Localization.LocalizeString(isFemale, "Gameplay/ActorSystems/OccultGenie:GenieInteractions", new object[0]) +
                        Localization.Ellipsis
                    };
                }
            }
        }

        /// <summary>
        /// The genie's side of a wish. MakeWish queues it on the genie; it walks toward its target
        /// and syncs so the summoner's chosen wish can play out.
        /// </summary>
        protected class GoMakeWish : Interaction<Sim, Sim>
        {
            protected override bool Run()
            {

                // Joins the sync that MakeWish starts. If joining fails, nothing is routed.
                if (!this.StartSync(false))
                {
                    return false;
                }
                Route r = base.Actor.CreateRoute();
                // First tries for a spot 1 to 3.5 away within a 60 cone around the target's
                // forward vector, then a 120 cone, then anywhere in that ring. Each try is limited
                // to the target's lot and room and prefers the spot nearest the start.
                r.PlanToPointRadialRange(base.Target.Position, 1f, 3.5f, base.Target.ForwardVector, 60f, RouteDistancePreference.PreferNearestToRouteOrigin, RouteOrientationPreference.TowardsObject, base.Target.LotCurrent.LotId, new int[] { base.Target.RoomId });

                RoutePlanResult rpr = r.PlanResult;
                if (!rpr.Succeeded())
                {
                    r.PlanToPointRadialRange(base.Target.Position, 1f, 3.5f, base.Target.ForwardVector, 120f, RouteDistancePreference.PreferNearestToRouteOrigin, RouteOrientationPreference.TowardsObject, base.Target.LotCurrent.LotId, new int[] { base.Target.RoomId });
                    if (!r.PlanResult.Succeeded())
                    {
                        r.PlanToPointRadialRange(base.Target.Position, 1f, 3.5f, RouteDistancePreference.PreferNearestToRouteOrigin, RouteOrientationPreference.TowardsObject, base.Target.LotCurrent.LotId, new int[] { base.Target.RoomId });
                    }
                }
                // On a failed route or a timed-out wait, the linked interaction is finished before
                // returning so MakeWish's side is released too.
                if (!base.Actor.DoRoute(r))
                {
                    this.FinishLinkedInteraction(false);
                    return false;
                }
                // Once in place, the genie idles and marks itself Committed. It then allows a
                // timeout of 30 for the summoner to reach Committed, which PreMakeWishProcessing
                // sets when the wish animation begins.
                base.Actor.LoopIdle();
                base.Actor.SynchronizationLevel = Sim.SyncLevel.Committed;
                if (!base.Actor.WaitForSynchronizationLevelWithSim(base.Target, Sim.SyncLevel.Committed, 30f))
                {
                    this.FinishLinkedInteraction(false);
                    return false;
                }
                this.FinishLinkedInteraction(false);
                this.WaitForSyncComplete();
                return true;
            }

            public static readonly InteractionDefinition Singleton = new Definition();
            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, GoMakeWish>
            {
                /// <summary>
                /// Always passes, so this definition never refuses the AddNext in MakeWish.Run.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return Localization.LocalizeString(actor.IsFemale, "Gameplay/Actors/Sim/GoMakeWish:InteractionName", new object[0]);
                }
            }
        }

        /// <summary>
        /// Summoner-side interaction on a lamp-bound genie: pick a wish, bring the genie over, run
        /// the wish.
        /// </summary>
        public sealed class MakeWish : SocialInteraction
        {
            private List<IGenieWish> BuildListOfWishes(Sim a, Sim t)
            {
                List<IGenieWish> list = new List<IGenieWish>();
                // Fortune and More Wishes are always enabled. Most other entries disable
                // themselves once the summoner holds the hidden trait that wish adds; for example,
                // after one Beauty wish, WishedForBeauty greys Beauty out.
                list.Add(new GenieWishInstance("FortuneName", "FortuneDescription", new WishDelegate(this.Fortune), false, t.SimDescription.IsFemale));
                list.Add(new GenieWishInstance("BeautyName", "BeautyDescription", new WishDelegate(this.Beauty), a.TraitManager.HasElement(TraitNames.WishedForBeauty), t.SimDescription.IsFemale));
                // An EP11Bot summoner gets no Long Life entry. It gets an enabled Happiness entry
                // only with HumanEmotionChip; otherwise Happiness shows disabled with its own
                // description.
                if (!a.SimDescription.IsEP11Bot)
                {
                    list.Add(new GenieWishInstance("LongLifeName", "LongLifeDescription", new WishDelegate(this.LongLife), a.TraitManager.HasElement(TraitNames.WishedForLongLife), t.SimDescription.IsFemale));
                }
                if ((!a.SimDescription.IsEP11Bot || a.TraitManager.HasElement(TraitNames.HumanEmotionChip)))
                {
                    list.Add(new GenieWishInstance("HappinessName", "HappinessDescription", new WishDelegate(this.Happiness), a.TraitManager.HasElement(TraitNames.WishedForHappiness), t.SimDescription.IsFemale));
                }
                else
                {
                    list.Add(new GenieWishInstance("HappinessName", "HappinessPlumbotDescription", new WishDelegate(this.Happiness), true, t.SimDescription.IsFemale));
                }
                // Large Family is left out entirely for mummies, SimBots and EP11Bot summoners.
                if ((!a.SimDescription.IsMummy && !a.IsSimBot && !a.SimDescription.IsEP11Bot))
                {
                    list.Add(new GenieWishInstance("LargeFamilyName", "LargeFamilyDescription", new WishDelegate(this.LargeFamily), a.TraitManager.HasElement(TraitNames.WishedForLargeFamily), t.SimDescription.IsFemale));
                }
                bool flag = false;
                string wishDescription;
                // For an EP11Bot, Make Sim Love Me is enabled only with CapacityToLoveChip and at
                // least one eligible Sim; otherwise it shows disabled with the EP11Bot text. Other
                // teens and older need only an eligible Sim, and children get no entry.
                if (a.SimDescription.IsEP11Bot)
                {
                    wishDescription = "MakeSimLoveMeDescription";
                    if (a.TraitManager.HasElement(TraitNames.CapacityToLoveChip) && this.ActorHasAtLeastOneSimForLove())
                    {
                        flag = true;
                    }
                    else
                    {
                        wishDescription = "MakeSimLoveMePlumbotDescription";
                    }
                    list.Add(new GenieWishInstance("MakeSimLoveMeName", wishDescription, new WishDelegate(this.MakeSimLoveMe), !flag, t.SimDescription.IsFemale));
                }
                else if (a.SimDescription.TeenOrAbove)
                {
                    flag = this.ActorHasAtLeastOneSimForLove();
                    list.Add(new GenieWishInstance("MakeSimLoveMeName", "MakeSimLoveMeDescription", new WishDelegate(this.MakeSimLoveMe), !flag, t.SimDescription.IsFemale));
                }
                // flag is reused here to mark whether any ghost can be raised: a ghost urnstone on
                // the active lot, or a liked dead ghost whose grave is found.
                flag = false;
                Urnstone[] objects = LotManager.ActiveLot.GetObjects<Urnstone>();
                for (int i = 0; i < objects.Length; i++)
                {
                    if (((objects[i].DeadSimsDescription != null) && objects[i].DeadSimsDescription.IsGhost))
                    {
                        flag = true;
                        break;
                    }
                }
                if (!flag)
                {
                    List<Sim> relationshipsWithLikingAbove = Actor.SocialComponent.GetRelationshipsWithLikingAbove(OccultGenie.kLikingLevel);
                    foreach (Sim sim in relationshipsWithLikingAbove)
                    {
                        if (((sim.SimDescription.IsDead && sim.SimDescription.IsGhost) && (Urnstone.FindGhostsGrave(sim) != null)))
                        {
                            flag = true;
                            break;
                        }
                    }
                }
                list.Add(new GenieWishInstance("RaiseDeadName", "RaiseDeadDescription", new WishDelegate(this.RessurectSim), !flag, t.SimDescription.IsFemale));
                // Evil summoners see World Misery instead of World Peace. Both call WorldPeace,
                // which checks the trait again when it runs.
                if (a.TraitManager.HasElement(TraitNames.Evil))
                {
                    list.Add(new GenieWishInstance("WorldMiseryName", "WorldMiseryDescription", new WishDelegate(this.WorldPeace), a.TraitManager.HasElement(TraitNames.WishedWorldMisery), t.SimDescription.IsFemale));
                }
                else
                {
                    list.Add(new GenieWishInstance("WorldPeaceName", "WorldPeaceDescription", new WishDelegate(this.WorldPeace), a.TraitManager.HasElement(TraitNames.WishedWorldPeace), t.SimDescription.IsFemale));
                }
                list.Add(new GenieWishInstance("MoreWishesName", "MoreWishesDescription", new WishDelegate(this.MoreWishes), false, t.SimDescription.IsFemale));
                // Free Genie is listed for teens and older. It is disabled while any release
                // opportunity is active, for an EP11Bot without SentienceChip, or when the LTR
                // with the genie is missing or below kMinLTRValueToUnlockFreeGenieWish.
                if (Actor.SimDescription.TeenOrAbove)
                {
                    bool isGenieDisabled = false;
                    string str2 = "FreeGenieDescription";
                    OpportunityManager opportunityManager = Actor.OpportunityManager;
                    if (opportunityManager != null)
                    {
                        if ((((opportunityManager.HasOpportunity(OpportunityNames.EP6_ReleaseGenie_FreezeLamp) ||
                            opportunityManager.HasOpportunity(OpportunityNames.EP6_ReleaseGenie_HeatLamp)) ||
                            opportunityManager.HasOpportunity(OpportunityNames.EP6_ReleaseGenie_TakeUnderground)) ||
                            opportunityManager.HasOpportunity(OpportunityNames.EP6_ReleaseGenie_SummonGenie)))
                        {
                            isGenieDisabled = true;
                            str2 = "FreeGenieDescriptionAlready";
                        }
                    }
                    if (Actor.SimDescription.IsEP11Bot && !Actor.TraitManager.HasElement(TraitNames.SentienceChip))
                    {
                        isGenieDisabled = true;
                        str2 = "FreeGeniePlumbotDescription";
                    }
                    Relationship relationship = Actor.GetRelationship(Target, false);
                    list.Add(new GenieWishInstance("FreeGenieName", str2, new WishDelegate(this.FreeGenie), ((relationship == null) || (relationship.CurrentLTR < OccultGenie.kMinLTRValueToUnlockFreeGenieWish)) || isGenieDisabled, t.SimDescription.IsFemale));
                }
                return list;
            }

            /// <summary>
            /// Returns at the first relationship that passes CanUseRomanticWishOnSim. An empty
            /// relationship list gives false.
            /// </summary>
            private bool ActorHasAtLeastOneSimForLove()
            {
                List<Sim> relationshipsWithLikingAbove = Actor.SocialComponent.GetRelationshipsWithLikingAbove(OccultGenie.kLikingLevel);
                foreach (Sim sim in relationshipsWithLikingAbove)
                {
                    if (this.CanUseRomanticWishOnSim(Actor, sim))
                    {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// The target must share the actor's species, not be a pet, genie or imaginary friend,
            /// not be too closely related, pass the imaginary-friend romance rule, match the
            /// actor's teen status, be older than a child and match its EP11Bot status. For
            /// example, a teen actor and a young-adult target fail on the teen XOR even if
            /// everything else passes.
            /// </summary>
            private bool CanUseRomanticWishOnSim(Sim actor, Sim target)
            {
                if (((target.SimDescription.Species != actor.SimDescription.Species) || target.SimDescription.IsPet))
                {
                    return false;
                }
                if (((target.OccultManager != null) && ((target.OccultManager.GetOccultType(OccultTypes.Genie) != null) || (target.OccultManager.GetOccultType(OccultTypes.ImaginaryFriend) != null))))
                {
                    return false;
                }
                if (actor.Genealogy.IsSufficientlyRelatedToRuleOutRomance(target.Genealogy))
                {
                    return false;
                }
                if (!OccultImaginaryFriend.CanSimGetRomanticWithSim(actor, target))
                {
                    return false;
                }
                if ((actor.SimDescription.Teen ^ target.SimDescription.Teen))
                {
                    return false;
                }
                if ((actor.SimDescription.ChildOrBelow || target.SimDescription.ChildOrBelow))
                {
                    return false;
                }
                if ((actor.SimDescription.IsEP11Bot != target.SimDescription.IsEP11Bot))
                {
                    return false;
                }
                return true;
            }

            public override void Cleanup()
            {
                base.Cleanup();
            }

            /// <summary>
            /// Each wish has the same shape: PreMakeWishProcessing before the effect and
            /// PostMakeWishProcessing after it. The Post step ends the commodity updates and calls
            /// StandardExit, balancing the Pre step's StandardEntry and BeginCommodityUpdates.
            /// </summary>
            private bool Fortune()
            {
                this.PreMakeWishProcessing(null, GenieWishTypes.Fortune);
                this.Actor.ModifyFunds(OccultGenie.kMoneyGainedByWishing);
                this.PostMakeWishProcessing(EventTypeId.kWishForFortune);
                return true;
            }

            /// <summary>
            /// Clears all four release opportunities and starts the freeze-lamp one. The animation
            /// and wish spending run only if that opportunity is actually added, and kEventNone
            /// makes the Post step skip its event.
            /// </summary>
            private bool FreeGenie()
            {
                OpportunityManager opportunityManager = this.Actor.OpportunityManager;
                opportunityManager.ClearOpportunity(OpportunityCategory.Special, OpportunityNames.EP6_ReleaseGenie_FreezeLamp);
                opportunityManager.ClearOpportunity(OpportunityCategory.Special, OpportunityNames.EP6_ReleaseGenie_HeatLamp);
                opportunityManager.ClearOpportunity(OpportunityCategory.Special, OpportunityNames.EP6_ReleaseGenie_TakeUnderground);
                opportunityManager.ClearOpportunity(OpportunityCategory.Special, OpportunityNames.EP6_ReleaseGenie_SummonGenie);
                if (opportunityManager.AddOpportunityNow(OpportunityNames.EP6_ReleaseGenie_FreezeLamp, true, false))
                {
                    this.PreMakeWishProcessing(null, GenieWishTypes.Freedom);
                    this.PostMakeWishProcessing(EventTypeId.kEventNone);
                }
                return true;
            }

            /// <summary>
            /// The hidden trait records the wish and disables this entry in later lists; the buff
            /// is applied at the same time.
            /// </summary>
            private bool Happiness()
            {
                this.PreMakeWishProcessing(null, GenieWishTypes.Happiness);
                this.Actor.TraitManager.AddHiddenElement(TraitNames.WishedForHappiness);
                this.Actor.BuffManager.AddElement(BuffNames.WishHappiness, Origin.FromGenie);
                this.PostMakeWishProcessing(EventTypeId.kWishForHappiness);
                return true;
            }

            private bool Beauty()
            {
                this.PreMakeWishProcessing(null, GenieWishTypes.Beauty);
                this.Actor.TraitManager.AddHiddenElement(TraitNames.WishedForBeauty);
                this.PostMakeWishProcessing(EventTypeId.kWishForBeauty);
                return true;
            }

            private bool LongLife()
            {
                this.PreMakeWishProcessing(null, GenieWishTypes.LongLife);
                this.Actor.TraitManager.AddHiddenElement(TraitNames.WishedForLongLife);
                this.PostMakeWishProcessing(EventTypeId.kWishForLongLife);
                return true;
            }

            /// <summary>
            /// As with Happiness, the hidden trait disables the entry next time, and the buff is
            /// added alongside it.
            /// </summary>
            private bool LargeFamily()
            {
                this.PreMakeWishProcessing(null, GenieWishTypes.LargeFamily);
                this.Actor.TraitManager.AddHiddenElement(TraitNames.WishedForLargeFamily);
                this.Actor.BuffManager.AddElement(BuffNames.WishForLargeFamily, Origin.FromGenie);
                this.PostMakeWishProcessing(EventTypeId.kWishForLargeFamily);
                return true;
            }

            /// <summary>
            /// Checks Evil again at run time and picks misery or peace from that. The conversation
            /// topic is added in both cases.
            /// </summary>
            private bool WorldPeace()
            {
                if (this.Actor.HasTrait(TraitNames.Evil))
                {
                    this.PreMakeWishProcessing(null, GenieWishTypes.WorldMisery);
                    this.Actor.TraitManager.AddHiddenElement(TraitNames.WishedWorldMisery);
                    this.Actor.BuffManager.AddElement(BuffNames.WishForWorldMisery, Origin.FromGenie);
                    this.PostMakeWishProcessing(EventTypeId.kWishForWorldMisery);
                }
                else
                {
                    this.PreMakeWishProcessing(null, GenieWishTypes.WorldPeace);
                    this.Actor.TraitManager.AddHiddenElement(TraitNames.WishedWorldPeace);
                    this.Actor.BuffManager.AddElement(BuffNames.WishForWorldPeace, Origin.FromGenie);
                    this.PostMakeWishProcessing(EventTypeId.kWishForWorldPeace);
                }
                ActiveTopic.AddToSim(this.Actor, "TalkAboutWorldPeaceMisery");
                return true;
            }

            /// <summary>
            /// Shows a single-pick list of Sims that pass the same filter as
            /// ActorHasAtLeastOneSimForLove. Cancelling returns false before any wish is spent. On
            /// a pick, both the summoner and the chosen Sim get WishForLove, and their relationship
            /// is updated through GenieWishForLove.
            /// </summary>
            private bool MakeSimLoveMe()
            {
                List<Sim> objects = this.Actor.SocialComponent.GetRelationshipsWithLikingAbove(OccultGenie.kLikingLevel);
                List<HeaderInfo> headers = new List<HeaderInfo>();
                List<TabInfo> listObjs = new List<TabInfo>();
                headers.Add(new HeaderInfo("Ui/Caption/ObjectPicker:Name", "Ui/Tooltip/ObjectPicker:Name", 500));
                List<RowInfo> rows = new List<RowInfo>();
                foreach (Sim sim in objects)
                {
                    if (this.CanUseRomanticWishOnSim(this.Actor, sim))
                    {
                        List<ColumnInfo> cols = new List<ColumnInfo>();
                        cols.Add(new ThumbAndTextColumn(sim.SimDescription.GetThumbnailKey(ThumbnailSize.Large, 0), sim.SimDescription.FullName));
                        RowInfo item = new RowInfo(sim, cols);
                        rows.Add(item);
                    }
                }
                TabInfo info2 = new TabInfo("RelationshipSimImage", Localization.LocalizeString("Ui/Tooltip/CAS/LoadSim:Header", new object[0]), rows);
                listObjs.Add(info2);
                // The picker pauses the simulator and allows one selection; a null or empty result
                // counts as cancelled.
                List<RowInfo> list2 = ObjectPickerDialog.Show(true, ModalDialog.PauseMode.PauseSimulator, Localization.LocalizeString("Gameplay/ActorSystems/OccultGenie/MakeWish:MakeSimLoveMeName", new object[0]), Localization.LocalizeString("Ui/Caption/ObjectPicker:OK", new object[0]), Localization.LocalizeString("Ui/Caption/ObjectPicker:Cancel", new object[0]), listObjs, headers, 1);
                if (((list2 != null) && (list2.Count > 0)))
                {
                    Sim actor = list2[0].Item as Sim;
                    this.PreMakeWishProcessing(null, GenieWishTypes.MakeSimLoveMe);
                    this.Actor.BuffManager.AddElement(BuffNames.WishForLove, Origin.FromGenie);
                    actor.BuffManager.AddElement(BuffNames.WishForLove, Origin.FromGenie);
                    // Called with false, so it relies on a relationship already existing; the
                    // candidates came from the summoner's own relationship list.
                    Relationship relationship = Relationship.Get(this.Actor, actor, false);
                    relationship.GenieWishForLove();
                    this.PostMakeWishProcessing(EventTypeId.kWishForLove, actor);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Lists raisable ghosts from two sources: urnstones on the active lot that hold a
            /// ghost, and liked playable ghosts whose grave can be found. Rows carry the Urnstone,
            /// so a ghost that shows up in both lists resolves to the same grave.
            /// </summary>
            private bool RessurectSim()
            {
                Urnstone[] urnstoneArray = LotManager.ActiveLot.GetObjects<Urnstone>();
                List<HeaderInfo> headers = new List<HeaderInfo>();
                List<TabInfo> listObjs = new List<TabInfo>();
                headers.Add(new HeaderInfo("Ui/Caption/ObjectPicker:Name", "Ui/Tooltip/ObjectPicker:Name", 500));
                List<RowInfo> rows = new List<RowInfo>();
                foreach (Urnstone urnstone in urnstoneArray)
                {
                    if (((urnstone.DeadSimsDescription != null) && urnstone.DeadSimsDescription.IsGhost))
                    {
                        List<ColumnInfo> cols = new List<ColumnInfo>();
                        cols.Add(new ThumbAndTextColumn(urnstone.DeadSimsDescription.GetThumbnailKey(ThumbnailSize.Large, 0), urnstone.DeadSimsDescription.FullName));
                        RowInfo item = new RowInfo(urnstone, cols);
                        rows.Add(item);
                    }
                }
                List<Sim> relationshipsWithLikingAbove = this.Actor.SocialComponent.GetRelationshipsWithLikingAbove(OccultGenie.kLikingLevel);
                foreach (Sim sim in relationshipsWithLikingAbove)
                {
                    if (sim.SimDescription.IsGhost && sim.SimDescription.IsPlayableGhost)
                    {
                        Urnstone urnstone2 = Urnstone.FindGhostsGrave(sim);
                        if (urnstone2 != null)
                        {
                            List<ColumnInfo> list3 = new List<ColumnInfo>();
                            list3.Add(new ThumbAndTextColumn(sim.SimDescription.GetThumbnailKey(ThumbnailSize.Large, 0), sim.SimDescription.FullName));
                            RowInfo info2 = new RowInfo(urnstone2, list3);
                            rows.Add(info2);
                        }
                    }
                }
                TabInfo info3 = new TabInfo("DeadSimImage", StringTable.GetLocalizedString("Ui/Tooltip/CAS/LoadSim:Header"), rows);
                listObjs.Add(info3);
                List<RowInfo> list4 = ObjectPickerDialog.Show(true, ModalDialog.PauseMode.PauseSimulator, Localization.LocalizeString("Gameplay/ActorSystems/OccultGenie/MakeWish:RaiseDeadName", new object[0]), Localization.LocalizeString("Ui/Caption/ObjectPicker:OK", new object[0]), Localization.LocalizeString("Ui/Caption/ObjectPicker:Cancel", new object[0]), listObjs, headers, 1);
                if (((list4 != null) && (list4.Count > 0)))
                {
                    Urnstone urnstone3 = list4[0].Item as Urnstone;
                    if (urnstone3 == null)
                    {
                        return false;
                    }
                    Vector3 position = this.Actor.Position;
                    Vector3 forwardVector = this.Actor.ForwardVector;
                    // If the dead Sim is still running its death interaction, the wish is
                    // abandoned before anything is spent.
                    if ((urnstone3.DeadSimsDescription != null) && (urnstone3.DeadSimsDescription.CreatedSim != null))
                    {
                        InteractionInstance currentInteraction = urnstone3.DeadSimsDescription.CreatedSim.InteractionQueue.GetCurrentInteraction();
                        if ((currentInteraction != null) && (currentInteraction.InteractionDefinition is SocialInteractionB.DefinitionDeathInteraction))
                        {
                            return false;
                        }
                    }
                    // A ghost is spawned when none exists or it is not selectable. It goes near
                    // the urnstone if a good spot is found, with the search seeded from the
                    // summoner's position and facing; otherwise GhostSpawn places it by default.
                    if ((urnstone3.MyGhost == null) || !urnstone3.MyGhost.IsSelectable)
                    {
                        if (GlobalFunctions.FindGoodLocationNearby(urnstone3, ref position, ref forwardVector))
                        {
                            urnstone3.GhostSpawn(false, position, this.Actor.LotCurrent, false);
                        }
                        else
                        {
                            urnstone3.GhostSpawn(false);
                        }
                    }
                    // The ghost's queue is cancelled both before and after GhostToSim, so the
                    // restored Sim starts with an empty queue.
                    if (urnstone3.MyGhost.InteractionQueue != null)
                    {
                        urnstone3.MyGhost.InteractionQueue.CancelAllInteractions();
                    }
                    // The ghost is passed to the animation as the z parameter.
                    this.PreMakeWishProcessing(urnstone3.MyGhost, GenieWishTypes.RaiseDead);
                    urnstone3.GhostToSim(urnstone3.MyGhost, true, true);
                    if (urnstone3.MyGhost.InteractionQueue != null)
                    {
                        urnstone3.MyGhost.InteractionQueue.CancelAllInteractions();
                    }
                    urnstone3.MyGhost.UpdateWalkStyle();
                    this.PostMakeWishProcessing(EventTypeId.kResurrectedSim, urnstone3.MyGhost);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Unlike the other wishes, this one passes 0 as the wish delta, or +1 on a successful
            /// kChanceToGetExtraWish roll, instead of the default -1.
            /// </summary>
            private bool MoreWishes()
            {
                int deltaWishUse = 0;
                OccultGenie occultType = this.Target.OccultManager.GetOccultType(OccultTypes.Genie) as OccultGenie;
                if (RandomUtil.RandomChance(OccultGenie.kChanceToGetExtraWish))
                {
                    deltaWishUse = 1;
                }
                this.PreMakeWishProcessing(null, GenieWishTypes.MoreWishes, deltaWishUse);
                this.PostMakeWishProcessing(EventTypeId.kWishForMoreWishes);
                return true;
            }

            private void PostMakeWishProcessing(EventTypeId eventType)
            {
                this.PostMakeWishProcessing(eventType, null);
            }

            /// <summary>
            /// Sends eventType with the summoner, plus the target Sim when one is given, unless it
            /// is kEventNone. It then closes what PreMakeWishProcessing opened.
            /// </summary>
            private void PostMakeWishProcessing(EventTypeId eventType, Sim targetSim)
            {
                if (eventType != EventTypeId.kEventNone)
                {
                    if (targetSim == null)
                    {
                        EventTracker.SendEvent(eventType, Actor);
                    }
                    else
                    {
                        EventTracker.SendEvent(eventType, Actor, targetSim);
                    }
                }
                this.EndCommodityUpdates(true);
                this.StandardExit();
            }

            private void PreMakeWishProcessing(Sim z, GenieWishTypes wishType)
            {
                this.PreMakeWishProcessing(z, wishType, -1);
            }

            /// <summary>
            /// Plays the wish animation, then changes the lamp's wish count by deltaWishUse and
            /// arms a persisted alarm. While that alarm handle is valid, the definition's Test
            /// greys out further wishes with the wait-till-tomorrow tooltip.
            /// </summary>
            private void PreMakeWishProcessing(Sim z, GenieWishTypes wishType, int deltaWishUse)
            {
                // The occult and lamp are read from the target, so the target must be a lamp-bound
                // genie; the definition's Test checked this before the interaction started.
                OccultGenie occultType = this.Target.OccultManager.GetOccultType(OccultTypes.Genie) as OccultGenie;
                this.StandardEntry();
                // The MakeWish state machine binds x and y; z is set only when a Sim is passed in,
                // and WishType is always set.
                this.EnterStateMachine("MakeWish", "Enter", new string[] { "x" , "y"});
                this.Actor.SynchronizationLevel = Sim.SyncLevel.Committed;
                if (z != null)
                {
                    this.SetParameter("z", z);
                }
                this.SetParameter("WishType", wishType);
                this.BeginCommodityUpdates();
                this.AnimateSim("Exit");
                occultType.LampOfGenie.AdjustRemainingWishes(occultType.Summoner, this.Target, deltaWishUse);
                // The delay is the ticks SimClock.GetTicksToNext gives for the day after today,
                // plus 7 hours, converted to minutes.
                DaysOfTheWeek dayAfter = SimClock.DayAfter(SimClock.CurrentDayOfWeek);
                long num = SimClock.GetTicksToNext(dayAfter) + SimClock.ConvertToTicks(7f, TimeUnit.Hours);
                // The handle is stored through mLamp and the alarm through LampOfGenie; both name
                // the same lamp.
                occultType.mLamp.GenieCanMakeWishAlarm = occultType.LampOfGenie.AddAlarm(SimClock.ConvertFromTicks(num, TimeUnit.Minutes), TimeUnit.Minutes, new AlarmTimerCallback(occultType.LampOfGenie.SetGenieCanWishAgain), "Genie Wait Day To Grant Next Wish", AlarmType.AlwaysPersisted);
            }

            /// <summary>
            /// Shows the wish picker first; closing it without a choice returns true and nothing
            /// else happens. With a choice, GoMakeWish is queued next on the genie and both sides
            /// sync. The summoner waits up to 60 for Routed, then runs the delegate, whose result
            /// becomes the result here.
            /// </summary>
            protected override bool Run()
            {
                bool flag = true;
                GenieWishInstance instance = GenieWishSelectionDialog.Show(this.BuildListOfWishes(this.Actor, this.Target)) as GenieWishInstance;
                if (instance != null)
                {
                    // Setting LinkedInteractionInstance ties the genie's GoMakeWish to this
                    // interaction, so FinishLinkedInteraction here can end it.
                    this.LinkedInteractionInstance = OccultGenie.GoMakeWish.Singleton.CreateInstance(this.Actor, this.Target, this.GetPriority(), base.Autonomous, base.CancellableByPlayer);
                    if (!Target.InteractionQueue.AddNext(LinkedInteractionInstance))
                    {
                        return false;
                    }
                    if (!this.StartSync(true))
                    {
                        return false;
                    }
                    base.Actor.SynchronizationLevel = Sim.SyncLevel.Routed;
                    if (!base.Actor.WaitForSynchronizationLevelWithSim(base.Target, Sim.SyncLevel.Routed, 60f))
                    {
                        FinishLinkedInteraction(true);
                        return false;
                    }
                    // Runs the chosen delegate with both Sims synced. The delegate's Pre and Post
                    // steps supply StandardEntry and StandardExit.
                    flag = instance.WishAction();
                    FinishLinkedInteraction(true);
                    base.WaitForSyncComplete();
                    base.Actor.ClearSynchronizationData();
                }
                return flag;
            }
            public static readonly InteractionDefinition Singleton = new Definition();
            private sealed class Definition : InteractionDefinition<Sim, Sim, MakeWish>
            {
                /// <summary>
                /// A wish is offered only when the target is a genie with a lamp whose
                /// mRemainingWishes is not 0, the asker is its summoner, and no wait alarm is
                /// pending. Only the pending alarm shows a tooltip; every other failure hides the
                /// option.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    OccultGenie BoundGenie = target.OccultManager.GetOccultType(OccultTypes.Genie) as OccultGenie;
                    if (((BoundGenie == null) || BoundGenie.LampOfGenie == null) || (BoundGenie.LampOfGenie.mRemainingWishes == 0))
                    {
                        return false;
                    }
                    if (BoundGenie.Summoner != a)
                    {
                        return false;
                    }
                    if (BoundGenie.LampOfGenie.GenieCanMakeWishAlarm != AlarmHandle.kInvalidHandle)
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(a.IsFemale, "Gameplay/ActorSystems/OccultGenie/MakeWish:MustWaitTillTomorrow", new object[] { a }));
                        return false;
                    }
                    return BoundGenie.IsTiedToLamp;
                }

                /// <summary>
                /// Takes the name from the lamp, returning the literal "InvalidName" when the
                /// target has no genie occult or no lamp.
                /// </summary>
                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    OccultGenie occultType = target.OccultManager.GetOccultType(OccultTypes.Genie) as OccultGenie;

                    if (((occultType == null) || occultType.LampOfGenie == null))
                    {
                        return "InvalidName";
                    }
                    return occultType.LampOfGenie.GetMakeWishInteractionName();
                }
            }
        }

        /// <summary>
        /// Immediate, player-only interaction that lets a genie remove Ensorcelled from a target;
        /// it costs no magic points.
        /// </summary>
        public sealed class ReleaseSim : ImmediateInteraction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();
            private sealed class Definition : InteractionDefinition<Sim, Sim, ReleaseSim>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    OccultGenie occultType = a.SimDescription.OccultManager.GetOccultType(OccultTypes.Genie) as OccultGenie;
                    if ((!isAutonomous && (occultType != null)) && target.BuffManager.HasElement(BuffNames.Ensorcelled))
                    {
                        return true;
                    }
                    return false;
                }

                public override string[] GetPath(bool isFemale)
                {
                    return new string[] {
                        Localization.LocalizeString(isFemale, "Gameplay/ActorSystems/OccultGenie:GenieInteractions", new object[0]) + Localization.Ellipsis };
                }
            }

            protected override bool Run()
            {
                Target.BuffManager.RemoveElement(BuffNames.Ensorcelled);
                return true;
            }
        }

        /// <summary>
        /// Spell that sends a Sim away to a random community lot.
        /// </summary>
        public sealed class RemoveSim : Interaction<Sim, Sim>, ICannotStartInPool
        {
            [TunableComment("Cost to cast this spell"), Tunable]
            private static int kMagicPointCost = 10;
            [TunableComment("The amount of LTR increase when a genie removes a Sim from a lot (should be negative)"), Tunable]
            private static float kLTRHitFromRemoving = -10f;
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                base.StandardEntry();
                base.BeginCommodityUpdates();
                if (base.Actor.SimDescription.ChildOrBelow)
                {
                    base.Actor.PlaySoloAnimation("c_genie_removeSim_x", true, ProductVersion.EP6);
                }
                else
                {
                    base.Actor.PlaySoloAnimation("a_genie_removeSim_x", true, ProductVersion.EP6);
                }
                base.EndCommodityUpdates(true);
                // Liking drops by kLTRHitFromRemoving, -10 by default, and the target's queue is
                // cleared before a lot is chosen, so both happen even when no lot is found.
                Relationship relationship = Relationship.Get(base.Actor, base.Target, true);
                relationship.LTR.UpdateLiking(kLTRHitFromRemoving);
                base.Target.InteractionQueue.CancelAllInteractions();
                List<Lot> communityLots = LotManager.GetAllCommunityLots();
                Lot destinationLot;
                int attempts = 0;
                // Picks random community lots, skipping kEP10_Diving ones, and accepts at most
                // Count + 1 candidates. For example, with 3 lots the fifth pick aborts and returns
                // false without spending points. Random picks may repeat.
                do
                {
                    destinationLot = communityLots[RandomUtil.GetInt(communityLots.Count)];
                    if (attempts++ > communityLots.Count)
                    {
                        base.StandardExit();
                        return false;
                    }
                }
                while (destinationLot.CommercialLotSubType == CommercialLotSubType.kEP10_Diving);
                // Looks for a spot near the lot's center, allowing positions in front of doors and
                // requiring room ID 0. If none is found, no teleport is queued, but the event is
                // skipped and points are still spent.
                Vector3 position = destinationLot.GetCenterPosition();
                Vector3 forward = new Vector3(base.Target.ForwardVector);
                World.FindGoodLocationParams fglParams = new World.FindGoodLocationParams(position);
                fglParams.BooleanConstraints = FindGoodLocationBooleans.AllowInFrontOfDoors;
                fglParams.RequiredRoomID = 0;
                if (GlobalFunctions.FindGoodLocation(base.Target, fglParams, out position, out forward))
                {
                    // The move is a queued TeleportMeHere built with the "_Genie" suffix at
                    // RequiredNPCBehavior priority, with its destination reserved before it is
                    // queued.
                    Terrain.TeleportMeHere.Definition definition = new Terrain.TeleportMeHere.Definition(true, "_Genie");
                    InteractionObjectPair iop = new InteractionObjectPair(definition, Terrain.Singleton);
                    InteractionInstanceParameters parameters = new InteractionInstanceParameters(iop, base.Target, new InteractionPriority(InteractionPriorityLevel.RequiredNPCBehavior), false, false);
                    Terrain.TeleportMeHere teleport = ((InteractionDefinition)definition).CreateInstanceFromParameters(ref parameters) as Terrain.TeleportMeHere;
                    teleport.SetAndReserveDestination(position);
                    base.Target.InteractionQueue.Add(teleport);
                    EventTracker.SendEvent(EventTypeId.kRemoveSim, base.Actor, base.Target);
                }
                base.StandardExit();
                OccultGenie occultType = base.Actor.OccultManager.GetOccultType(OccultTypes.Genie) as OccultGenie;
                if (occultType != null)
                {
                    occultType.MagicPoints.UsePoints(kMagicPointCost);
                }
                return true;
            }

            public override void Cleanup()
            {
                base.Cleanup();
            }

            private sealed class Definition : InteractionDefinition<Sim, Sim, RemoveSim>
            {
                /// <summary>
                /// Besides the genie, autonomy and age checks (both Sims child or older, and not
                /// the genie itself), this rejects daycare and lecture contexts, Bonehilda, dead or
                /// service-bound targets and vacations. Only running out of points shows a tooltip.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    OccultGenie occultType = a.SimDescription.OccultManager.GetOccultType(OccultTypes.Genie) as OccultGenie;
                    List<Lot> communityLots = LotManager.GetAllCommunityLots();
                    if (DaycareSituation.IsInDaycareSituationWith(target, a) || AcademicLectureSituation.IsGivingLecture(target))
                    {
                        return false;
                    }
                    if (target.SimDescription.IsBonehilda)
                    {
                        return false;
                    }
                    if ((!isAutonomous && (occultType != null)) && (target != a) && (communityLots != null) && target.SimDescription.ChildOrAbove && a.SimDescription.ChildOrAbove)
                    {
                        if (!occultType.MagicPoints.HasPoints())
                        {
                            greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(a.IsFemale, "Gameplay/Actors/Sim/GenieOutOfPoints:OutOfPoints", new object[] { a }));
                            return false;
                        }
                        if (target.SimDescription.IsDead || (target.SimDescription.Service != null))
                        {
                            return false;
                        }
                        if (GameUtils.IsOnVacation())
                        {
                            return false;
                        }
                        return true;
                    }
                    return false;
                }

                public override string[] GetPath(bool isFemale)
                {
                    return new string[] {
                        Localization.LocalizeString(isFemale, "Gameplay/ActorSystems/OccultGenie:GenieInteractions", new object[0]) +
                        Localization.Ellipsis
                    };
                }
            }
        }

        /// <summary>
        /// Spell that conjures a chosen recipe as finished food in the genie's hand.
        /// </summary>
        public sealed class SummonFood : Interaction<Sim, Sim>, ICannotStartInPool
        {
            [TunableComment("Cost to cast this spell"), Tunable]
            private static int kMagicPointCost = 10;
            public static readonly ISoloInteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                // The recipe comes from the pie-menu picker; with no selection, the interaction
                // ends before anything plays or is spent.
                Recipe recipe = base.GetSelectedObject() as Recipe;
                if (recipe == null)
                {
                    return false;
                }
                base.StandardEntry();
                base.BeginCommodityUpdates();
                if (base.Actor.SimDescription.ChildOrBelow)
                {
                    base.Actor.PlaySoloAnimation("c_genie_sumonFood_x", true, ProductVersion.EP6);
                }
                else
                {
                    base.Actor.PlaySoloAnimation("a_genie_sumonFood_x", true, ProductVersion.EP6);
                }
                base.EndCommodityUpdates(true);
                IFoodContainer food;
                // A group serving is made whenever the recipe has group-serving models, otherwise
                // a single serving, either way at Perfect quality.
                if (recipe.ModelsAndMaterials.GroupServingFull.Length != 0)
                {
                    food = recipe.CreateFinishedFood(Recipe.MealQuantity.Group, Quality.Perfect);
                }
                else
                {
                    food = recipe.CreateFinishedFood(Recipe.MealQuantity.Single, Quality.Perfect);
                }
                ((IGameObject)food).ParentToSlot(base.Actor, Sim.ContainmentSlots.RightHand);
                // The smoke attaches to the target's right hand. Test requires the target to be
                // the actor, so it lands on the genie's own hand.
                VisualEffect effect = VisualEffect.Create("ep6GenieRecipeSmoke_main");
                effect.ParentTo(base.Target, Sim.FXJoints.RightHand);
                effect.SubmitOneShotEffect(VisualEffect.TransitionType.SoftTransition);
                // The genie enters carry while holding the new food, matching the slot it was
                // parented to.
                CarrySystem.EnterWhileHolding(base.Actor, food as ICarryable);
                EventTracker.SendEvent(EventTypeId.kSummonFood, base.Actor);
                base.StandardExit();
                OccultGenie occultType = base.Actor.OccultManager.GetOccultType(OccultTypes.Genie) as OccultGenie;
                if (occultType != null)
                {
                    occultType.MagicPoints.UsePoints(kMagicPointCost);
                }
                return true;
            }

            private sealed class Definition : SoloSimInteractionDefinition<SummonFood>
            {
                /// <summary>
                /// Solo interaction: the target must be the genie itself, player-directed and child
                /// or older. With no points left it greys out with a tooltip.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    OccultGenie occultType = a.SimDescription.OccultManager.GetOccultType(OccultTypes.Genie) as OccultGenie;
                    if ((!isAutonomous && (occultType != null)) && a.SimDescription.ChildOrAbove && (target == a))
                    {
                        if (!occultType.MagicPoints.HasPoints())
                        {
                            greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(a.IsFemale, "Gameplay/Actors/Sim/GenieOutOfPoints:OutOfPoints", new object[] { a }));
                            return false;
                        }
                        return true;
                    }
                    return false;
                }

                public override string[] GetPath(bool isFemale)
                {
                    return new string[] {
                        Localization.LocalizeString(isFemale, "Gameplay/ActorSystems/OccultGenie:GenieInteractions", new object[0]) +
                        Localization.Ellipsis
                    };
                }

                /// <summary>
                /// Offers one selectable row per recipe, leaving out the four listed keys, and pet
                /// food unless ProductVersion.EP5 is installed. Each row stores the Recipe that Run
                /// reads back through GetSelectedObject.
                /// </summary>
                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<TabInfo> listObjs, out List<HeaderInfo> headers, out int NumSelectableRows)
                {
                    NumSelectableRows = 1;
                    headers = new List<HeaderInfo>();
                    listObjs = new List<TabInfo>();
                    headers.Add(new HeaderInfo("Gameplay/ActorSystems/OccultGenie/SummonFood:RecipeHeader", "Gameplay/ActorSystems/OccultGenie/SummonFood:RecipeHeaderTooltip", 500));
                    List<RowInfo> rows = new List<RowInfo>();
                    foreach (Recipe recipe in Recipe.Recipes)
                    {
                        if ((recipe.Key != "Ambrosia") && (recipe.Key != "VampireFood") && (recipe.Key != "Wedding Cake") && (recipe.Key != "Kelp"))
                        {
                            if (!recipe.IsPetFood || GameUtils.IsInstalled(ProductVersion.EP5))
                            {
                                List<ColumnInfo> cols = new List<ColumnInfo>();
                                cols.Add(new ThumbAndTextColumn(recipe.GetThumbnailKey(ThumbnailSize.Large), recipe.GenericName));
                                RowInfo item = new RowInfo(recipe, cols);
                                rows.Add(item);
                            }
                        }
                    }
                    TabInfo tab = new TabInfo("recipeRowImageName", StringTable.GetLocalizedString("Gameplay/ActorSystems/OccultGenie/SummonFood:TabText"), rows);
                    listObjs.Add(tab);
                }
            }
        }

        /// <summary>
        /// Forwarder with an empty name whose Run does nothing. AddInteractions instead offers the
        /// lamp's own ReturnToLamp, aimed at the genie's lamp, whenever the target genie has one.
        /// </summary>
        public sealed class ReturnToLamp : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();
            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, OccultGenie.ReturnToLamp>
            {
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results)
                {
                    OccultGenie occultType = target.OccultManager.GetOccultType(OccultTypes.Genie) as OccultGenie;
                    if ((occultType != null) && (occultType.LampOfGenie != null))
                    {
                        results.Add(new InteractionObjectPair(new GenieLamp.ReturnToLamp.Definition(), occultType.LampOfGenie));
                    }
                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return string.Empty;
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            protected override bool Run()
            {
                return true;
            }
        }

        /// <summary>
        /// Every wish method matches this delegate. MakeWish.Run returns its value, so false, as
        /// from a cancelled picker, ends MakeWish unsuccessfully.
        /// </summary>
        public delegate bool WishDelegate();
    }
}

/*
 * Gives a sim the mermaid occult. Adding it sets traits, maxes the scuba skill, makes fish the
 * favorite food, puts scale-patterned legs on outfits outside the Special and Outerwear categories
 * and builds a separate tail special outfit; removal undoes most of these. Scale and bra-top
 * colors are read from and written back to the sim's CASMermaidData, and each recolor goes through
 * a SimBuilder whose cached outfit key is stored. Tail changes run through TailSwapHelper, either
 * at once or when an animation state machine raises an event, and they turn on or off a reaction
 * broadcaster that makes onlookers react to a merm in scales. A persisted alarm grants the
 * diving-deficiency buff after a set number of sim hours unless SatsifyDivingDeficiency restarts
 * it, and nested interactions cover dehydration and rehydration, eating fish, summoning a shark,
 * vortex removal, signalling a townie mermaid and leading a sim to a hidden lot.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Objects.Island;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Scuba;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.UI.ObjectPicker;
using Sims3.Metadata;

namespace Sims3.Gameplay.ActorSystems
{
	/// <summary>
	/// Instances are fetched from a sim's OccultManager through GetOccultType(OccultTypes.Mermaid).
	/// The instance fields below hold per-sim state, while the static helpers take the sim or
	/// description explicitly and look up that instance only when they need to update its tail
	/// flag.
	/// </summary>
	public class OccultMermaid : OccultBaseClass
	{
        /*constants*/
        private const string kMermaidTailOutfitName = "MermaidTail";
        /// <summary>
        /// Conversation topic name that SetupInstantiatedSim adds only when it is absent and
        /// OnRemoval removes; both places must use this same string.
        /// </summary>
        private const string kMermaidTopic = "Mermaid Topic";
        /// <summary>
        /// Prefix joined in front of every key passed to the LocalizeString overloads below, so
        /// callers give only the short name.
        /// </summary>
        private static string sLocalizationKey = "Gameplay/ActorSystems/OccultMermaid:";
        /// <summary>
        /// Pattern variable names in a part's design preset. UpdateOutfitColors writes colors[i]
        /// into the complate stored under entry i, so the first saved color goes to the first name,
        /// the second color to the second name, and so on.
        /// </summary>
        private static string[] kMaterialVariableNames = new string[] 
            {
                "Pattern A",
                "Pattern B",
                "Pattern C",
                "Pattern D"
            };

        /*fields*/
        private SimDescription mSimDescription;

        /// <summary>
        /// Cached tail state. IsCurrentlyWearingTailOutfit rewrites it from the outfit actually
        /// worn on every call, TailSwapHelper.DoSwap and the Put/Take helpers set it,
        /// RemoveTailOutfit clears it and MergeOccultData copies it. The spin helpers set it before
        /// the animation swaps the outfit, so read it through IsCurrentlyWearingTailOutfit when the
        /// true state matters.
        /// </summary>
        public bool mIsWearingTail = false;

        /// <summary>
        /// Ids of sims that have already reacted to this merm. MermaidOnEnterCallback creates the
        /// list on first use and adds an id only after a reaction actually plays, so each onlooker
        /// reacts at most once until OnRemoval drops the list.
        /// </summary>
        private List<ulong> mReactedSimIds;

        /// <summary>
        /// Handle of the single pending diving-deficiency alarm, or kInvalidHandle when none is
        /// pending. BeginDivingDeficiencyAlarm stops any previous alarm before storing a new one,
        /// so two never run for the same merm.
        /// </summary>
        private AlarmHandle mDivingDeficiencyAlarm = AlarmHandle.kInvalidHandle;

        /// <summary>
        /// Localizes a name under this class's prefix; for example "SummonShark" is looked up as
        /// the prefix followed by SummonShark.
        /// </summary>
        public static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(OccultMermaid.sLocalizationKey + name, parameters);
		}

		/// <summary>
		/// Same lookup with a gender flag passed through, so the text can choose gendered wording
		/// for one sim.
		/// </summary>
		public static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, OccultMermaid.sLocalizationKey + name, parameters);
		}

		/// <summary>
		/// Array form for strings that name several sims, with one flag per sim in parameter order,
		/// as SignalMermaid.Run uses for the actor and the mermaid.
		/// </summary>
		public static string LocalizeString(bool[] isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, OccultMermaid.sLocalizationKey + name, parameters);
		}

        #region Tunables
		[Tunable]
        [TunableComment("Int. The amount of mood a mermaid should gain from having the soaked buff.")]
        public static int kMoodGainFromSoakedBuff = 10;

        [Tunable]
        [TunableComment("Range: Positive floats.  Description: Increase in Dermal Hydration per sim hour from swimming in pool posture.")]
        public static float kSwimmingInPoolHydrationAmount = 20f;

        [TunableComment("Range: Positive floats.  Description: Increase in Dermal Hydration per sim hour from DryingUp buff.")]
        [Tunable]
        public static float kDryingUpDehydrationAmount = -20f;

        [TunableComment("Range: Positive floats.  Description: Increase in Dermal Hydration per sim hour for being in the rain. Order is Light, Moderate, Heavy rain. ")]
        [Tunable]
        public static float[] kRainHydrationAmount = new float[3]{5f, 10f, 20f};

        [TunableComment("This will get multiplied by the scoring function for the PetFollow interaction if the Actor is a cat and the Target is a mermaid")]
        [Tunable]
        public static float kCatFollowScoringMultiplier = 2f;

        [Tunable]
        [TunableComment("Multiplier:  Hunger value.  Description:  This multiplier is applied to the hunger gain value whenever a mermaid is eating.  This should be less than 1.0 as the goal is to make 'regular' food less satisfactory for Merms.")]
        public static float kHungerValueMultiplier = 0.5f;

        /// <summary>
        /// Read each time BeginDivingDeficiencyAlarm schedules. With the default of 24,
        /// DivingDeficiency arrives 24 sim hours after SetupSimHandlers or SatsifyDivingDeficiency
        /// last started the alarm.
        /// </summary>
        [Tunable]
        [TunableComment("Float. The time, in sim hours, until a merm gets the DivingDeficiency buff from not diving. The duration of this buff will determine when the AdaptingToLand buff is given. And the duration of that buff will decide when the Mermaid turns human. 0.0+")]
        private static float kTimeUntilDivingDeficiency = 24f;

        /// <summary>
        /// HandleDryingUpBuffIfNecessary compares with &gt;=, so at the default of 90 a reading of
        /// exactly 90 outside already qualifies.
        /// </summary>
        [Tunable]
        [TunableComment("Float. The minimum temperature required for a mermaid to get the DryingUp buff. 0.0+")]
        public static float kTemperatureForDryingUpBuff = 90f;

        /// <summary>
        /// Dehydrate.LoopDel ends the collapse only when hydration is strictly above this value;
        /// with -90, a value of -89.5 ends it and -90 does not. Dehydrate.Run also sets hydration
        /// to this value when the merm cannot reach a collapse spot.
        /// </summary>
        [Tunable]
        [TunableComment("Float. If Mermaid's Dermal Hydration rises past threshold, they are no longer dehydrated.")]
        private static float kHydrationThresholdToRemoveDehydration = -90f;

        /// <summary>
        /// Flat amount MermaidEat.RunFromInventory adds to Hunger after the eat animation, on top
        /// of whatever the commodity updates gave during it.
        /// </summary>
        [Tunable]
        [TunableComment("Float. The amount of hunger motive to gain from eating fish.")]
        private static float kHungerMotiveFromEatingFish = 20f;

        /// <summary>
        /// Probability passed to RandomChance01 in OnAddition. Only NPC or uninstantiated sims that
        /// are not being restored, not being rewarded and not already Evil make this roll.
        /// </summary>
        [Tunable]
        [TunableComment("Float 0-1. The chance that a non player mermaid will be evil.")]
        private static float kChanceForEvilMermaid = 0.5f;

        /// <summary>
        /// Having either trait makes a merm mean: GetMatureMermaid reports isMean from this list,
        /// and SummonShark's test requires one of these traits.
        /// </summary>
        [Tunable]
        [TunableComment("The list of traits that will cause a merm to be considered 'mean'.")]
        private static TraitNames[] kMeanMermTraits = new TraitNames[2]{TraitNames.MeanSpirited, TraitNames.Evil};

        /// <summary>
        /// Range and timing parameters for the broadcaster built in
        /// StartMermaidReactionBroadcaster; each sim it picks up is passed to
        /// MermaidOnEnterCallback.
        /// </summary>
        [Tunable]
        [TunableComment("Broadcaster for reacting to a Mermaid.")]
        private static ReactionBroadcasterParams kMermaidReactionParams = new ReactionBroadcasterParams();

        /// <summary>
        /// MermaidOnEnterCallback picks one of these at random, with a like balloon, when the
        /// onlooker has a trait from kTraitsForPositiveReactions; an empty array means no reaction
        /// plays.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  ReactionTypes[]  Description:  Positive Reactions to seeing a mermaid in scales")]
        private static ReactionTypes[] kPositiveReactions = new ReactionTypes[2]{ReactionTypes.ViewLove, ReactionTypes.Awe};

        /// <summary>
        /// Used, with a neutral balloon, when the onlooker has neither a positive nor a negative
        /// trait.
        /// </summary>
        [TunableComment("Range:  ReactionTypes[]  Description:  Neutral Reactions to seeing a mermaid in scales")]
        [Tunable]
        private static ReactionTypes[] kNeutralReactions = new ReactionTypes[2]{ReactionTypes.Shrug, ReactionTypes.ViewSoSo};

        /// <summary>
        /// Used, with a dislike balloon, when the onlooker has no positive trait but does have a
        /// negative one.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  ReactionTypes[]  Description:  Negative Reactions to seeing a mermaid in scales")]
        private static ReactionTypes[] kNegativeReactions = new ReactionTypes[4]{ReactionTypes.PointLaugh, ReactionTypes.ViewHate, ReactionTypes.Giggle, ReactionTypes.ThrowUp};

        /// <summary>
        /// Checked first. A sim with both a positive and a negative trait reacts positively,
        /// because the negative list is consulted only when this one finds nothing.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  TraitNames[]  Description:  Traits of Sim who have Positive Reactions when seeing a mermaid in scales")]
        private static TraitNames[] kTraitsForPositiveReactions = new TraitNames[3]{TraitNames.Angler, TraitNames.LovesTheOutdoors, TraitNames.AnimalLover};

        /// <summary>
        /// Consulted only when no positive trait matched.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  TraitNames[]  Description:  Traits of Sim who have Negative Reactions when seeing a mermaid in scales")]
        private static TraitNames[] kTraitsForNegativeReactions = new TraitNames[3]{TraitNames.Hydrophobic, TraitNames.HatesOutdoors, TraitNames.Coward};
        #endregion

		/// <summary>
		/// Leaves mSimDescription unset. OnAddition or FixUpOccult must supply it before the
		/// broadcaster, MermaidData, UpdateSimOccultInfo or the diving alarm callback can use it.
		/// </summary>
		public OccultMermaid()
		{
		}

		/// <summary>
		/// Carries one tail swap from the moment it is scheduled to the moment it runs. The
		/// constructor takes a snapshot of the tail outfit and its special-outfit index, so a
		/// put-on uses the outfit that existed at construction time, while DoSwap may run later
		/// from an animation event.
		/// </summary>
		[PersistableAttribute]
		private class TailSwapHelper
		{
            /// <summary>
            /// The merm whose outfit changes. DoSwap reads CreatedSim from it at swap time rather
            /// than holding a Sim.
            /// </summary>
            private SimDescription mSimDesc;
            /// <summary>
            /// True to put the tail on, false to take it off.
            /// </summary>
            private bool mIsPutOn;
            /// <summary>
            /// Snapshot of the tail special outfit; filled only for a put-on when the outfit
            /// already existed.
            /// </summary>
            private SimOutfit mOutfit;
            /// <summary>
            /// Special-outfit index found under the hashed tail name, the same key RemoveTailOutfit
            /// looks up.
            /// </summary>
            private int mIndex;
            /// <summary>
            /// Set together with mOutfit and mIndex; a put-on helper without it does nothing in
            /// DoSwap.
            /// </summary>
            private bool mAlreadyHad;

            private TailSwapHelper() {} // For invalid construction.
            
            /// <summary>
            /// The index is looked up by the 32-bit hash of the outfit name; a take-off helper
            /// skips the snapshot entirely.
            /// </summary>
            public TailSwapHelper(SimDescription simDesc, bool isPutOn)
			{
				this.mSimDesc = simDesc;
				this.mIsPutOn = isPutOn;

                if (isPutOn && mSimDesc.HasSpecialOutfit(OccultMermaid.kMermaidTailOutfitName))
                {
                    mOutfit = mSimDesc.GetSpecialOutfit(kMermaidTailOutfitName);
                    mIndex = mSimDesc.GetSpecialOutfitIndexFromKey(ResourceUtils.HashString32(OccultMermaid.kMermaidTailOutfitName));
                    this.mAlreadyHad = true;
                }
			}

			/// <summary>
			/// The signature matches SacsEventHandler so the method can be registered on a state
			/// machine. It never reads sender or evt, which is why the without-spin helpers pass
			/// two nulls. It returns quietly when the sim is no longer instantiated or no longer
			/// has the mermaid occult.
			/// </summary>
			public void DoSwap(StateMachineClient sender, IEvent evt)
			{
                Sim actor = mSimDesc.CreatedSim;

                if (actor == null)
                {
                    return;
                }

				OccultMermaid occultType = mSimDesc.OccultManager.GetOccultType(OccultTypes.Mermaid) as OccultMermaid;
                if (occultType != null)
                {
                    if (mIsPutOn)
                    {
                        // Without a snapshot, no tail outfit existed when the helper was built,
                        // and the put-on leaves outfit, flag and broadcaster untouched.
                        if (this.mAlreadyHad)
                        {
                            actor.SwitchToOutfitWithoutSpin(OutfitCategories.Special, this.mOutfit, this.mIndex);

                            occultType.mIsWearingTail = true;

                            // Onlookers stop being picked up while the tail is on;
                            // MermaidOnEnterCallback also ignores a merm in the tail.
                            occultType.StopMermaidReactionBroadcaster();
                        }
                    }
                    else // Remove
                    {
                        // Taking the tail off always lands in the Swimwear category and restarts
                        // the broadcaster, so onlookers can react to the scales again.
                        actor.SwitchToOutfitWithoutSpin(Sim.ClothesChangeReason.Force, OutfitCategories.Swimwear);

                        occultType.mIsWearingTail = false;

                        occultType.StartMermaidReactionBroadcaster();
                    }
                }
			}
		}

		/// <summary>
		/// Applies scales to the sim's regular outfits and, for teens and up, makes sure the tail
		/// outfit exists. The return value reports only whether the scales were applied. When they
		/// were and the sim is instantiated, the current category is re-dressed, through
		/// SwitchToOutfitDelayed with finishedCallback, or immediately when the callback is null.
		/// </summary>
		public static bool AddOutfits(SimDescription simDesc, CASUtils.SwapReadyCallback finishedCallback)
		{
			bool result = OccultMermaid.AddScalesToOutfits(simDesc);

			Sim actualSim = simDesc.CreatedSim;

            if (actualSim != null)
            {
                if (result)
                {
                    if (finishedCallback != null)
                    {
                        actualSim.SwitchToOutfitDelayed(actualSim.CurrentOutfitCategory, finishedCallback);
                    }
                    else
                    {
                        actualSim.SwitchToOutfitWithoutSpin(Sim.ClothesChangeReason.Force, actualSim.CurrentOutfitCategory, true);
                    }
                }
            }

            // Make sure there is a mermaid tail special outfit loaded.
            if (simDesc.TeenOrAbove)
            {
                // The tail is built only when missing, so an existing tail keeps its colors.
                // Callers that want a rebuild call CreateTailOutfit directly, as the
                // Extract...AndSaveToSupernaturalData methods do.
                if (!simDesc.HasSpecialOutfit(OccultMermaid.kMermaidTailOutfitName))
                {
                    OccultMermaid.CreateTailOutfit(simDesc);
                }
            }

			return result;
		}

        /// <summary>
        /// Builds the uniform name from gender and age: a female young adult gives
        /// femaleMermaidAdult and a male elder gives maleMermaidElder. Ages below teen match no
        /// case and get only the gender part, but CreateTailOutfit calls this only for teens and
        /// up.
        /// </summary>
        public static string GetTailOutfitName(SimDescription simDesc)
        {
            string name = (simDesc.IsFemale ? "female" : "male") + "Mermaid";

            switch (simDesc.Age)
            {
                case CASAgeGenderFlags.Teen:
                    name += "Teen";
                    break;
                case CASAgeGenderFlags.YoungAdult:
                case CASAgeGenderFlags.Adult:
                    name += "Adult";
                    break;
                case CASAgeGenderFlags.Elder:
                    name += "Elder";
                    break;
            }

            return name;
        }

        /// <summary>
        /// Builds and registers the tail special outfit. It returns false for ages below teen or
        /// when the uniform cannot be generated or applied. The tail uniform is laid over the sim's
        /// first Swimwear outfit, or the first Everyday outfit when there is no Swimwear, so body
        /// parts the tail lacks come from that outfit. Colors saved in CASMermaidData are pushed
        /// into the builder before caching, and the new key and index are stored back there.
        /// </summary>
        public static bool CreateTailOutfit(SimDescription simDesc)
        {
            bool result = false;

            SimOutfit tail;

            if (simDesc.TeenOrAbove)
            {
                // This obtains the actual outfit that we'll use as the tail
                if (OutfitUtils.TryGenerateSimOutfit(GetTailOutfitName(simDesc), ProductVersion.EP10, out tail))
                {
                    // Index 0 of each category is used; the Everyday fallback covers sims that
                    // have no Swimwear outfit.
                    SimOutfit current = simDesc.GetOutfit(OutfitCategories.Swimwear, 0);
                    if (current == null)
                    {
                        current = simDesc.GetOutfit(OutfitCategories.Everyday, 0);
                    }

                    // This should replace all it's parts with parts from the tail that are the
                    // same body types.
                    SimOutfit test;
                    // On success, the old tail entry is removed before the new one is added. This
                    // keeps a single special outfit under the tail name and clears mIsWearingTail,
                    // so a merm in the old tail reads as not wearing one until the tail is put on
                    // again.
                    if (OutfitUtils.TryApplyUniformToOutfit(current, tail, simDesc, "Scuba Diving Outfit", out test))
                    {
                        // First let's see if we need to remove an outfit.
                        OccultMermaid.RemoveTailOutfit(simDesc);

                        // Compression is set before the outfit is loaded into this builder. Every
                        // later part removal and recolor edits this builder, and only CacheOutfit
                        // at the end turns it into a resource.
                        SimBuilder sb = new SimBuilder();
                        sb.UseCompression = true;

                        OutfitUtils.SetOutfit(sb, test, simDesc);

                        // Shoe parts from the base outfit are removed, so the finished tail
                        // carries no shoes.
                        foreach (CASPart part in test.Parts)
                        {
                            if (part.BodyType == BodyTypes.Shoes)
                            {
                                sb.RemovePart(part);
                            }
                        }

                        // Without CASMermaidData, the tail keeps the uniform's own colors and its
                        // key and index are not recorded.
                        CASMermaidData cMer = simDesc.SupernaturalData as CASMermaidData;
                        if (cMer != null)
                        {
                            // Scale colors go to the LowerBody part of the tail here, while the
                            // scales on regular outfits use the Tail body type in
                            // CreateColoredScalesOutfit.
                            if (cMer.ScalesColors.Length > 0)
                            {
                                OccultMermaid.UpdateOutfitColors(simDesc, test, BodyTypes.LowerBody, cMer.ScalesColors, sb);
                            }
                            
                            if (simDesc.IsFemale)
                            {
                                // Saved bra colors take priority. When none are saved, the
                                // uniform's upper-body colors are captured so later rebuilds reuse
                                // them; male sims skip both steps.
                                if (cMer.BraTopColors.Length > 0)
                                {
                                    OccultMermaid.UpdateOutfitColors(simDesc, test, BodyTypes.UpperBody, cMer.BraTopColors, sb);
                                }
                                else
                                {
                                    List<Color> braColors  = ExtractOutfitColors(test, BodyTypes.UpperBody);
                                    if (braColors.Count > 0)
                                    {
                                        cMer.BraTopColors = braColors.ToArray();
                                    }
                                }
                            }
                        }

                        // The builder was passed into UpdateOutfitColors, which therefore does not
                        // cache. This call produces the single resource key, named per sim with
                        // SimDescriptionId.
                        ResourceKey key = sb.CacheOutfit("MermTailOutfit" + simDesc.SimDescriptionId);

                        test = new SimOutfit(key);

                        // AddSpecialOutfit returns the slot index, which is stored as uint in
                        // TailUniformIndex.
                        int uniformIndex = simDesc.AddSpecialOutfit(test, kMermaidTailOutfitName);

                        if (cMer != null)
                        {
                            cMer.TailSimOutfitKey = key;
                            cMer.TailUniformIndex = (uint)uniformIndex;
                        }

                        result = true;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// True only for a non-null, teen-or-older sim currently in the tail; through
        /// IsCurrentlyWearingTailOutfit it also refreshes mIsWearingTail.
        /// </summary>
        public static bool IsMatureMermaidAndWearingTail(Sim sim)
        {
            if (sim != null && sim.SimDescription.TeenOrAbove && OccultMermaid.IsCurrentlyWearingTailOutfit(sim))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks the outfit actually worn rather than the cached flag, and writes the answer back
        /// into mIsWearingTail. A sim without the mermaid occult returns false and has no flag to
        /// update.
        /// </summary>
        public static bool IsCurrentlyWearingTailOutfit(Sim mermaidSim)
        {
            if (mermaidSim != null)
            {
                SimDescription simDesc = mermaidSim.SimDescription;
                if (simDesc != null && simDesc.OccultManager != null)
                {
                    OccultMermaid mermInfo = simDesc.OccultManager.GetOccultType(OccultTypes.Mermaid) as OccultMermaid;
                    if (mermInfo != null)
                    {
                        if (mermaidSim.IsWearingSpecialOutfit(kMermaidTailOutfitName))
                        {
                            mermInfo.mIsWearingTail = true;
                            return true;
                        }

                        mermInfo.mIsWearingTail = false;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Clears the tail flag even when no tail outfit exists. It then removes the special outfit
        /// if its hashed key is found and resets the stored key and index in CASMermaidData. The
        /// return value says whether an outfit was removed, which OnRemoval uses to choose the
        /// Swimwear category.
        /// </summary>
        private static bool RemoveTailOutfit(SimDescription simDesc)
        {
            OccultMermaid mermInfo = simDesc.OccultManager.GetOccultType(OccultTypes.Mermaid) as OccultMermaid;
            if (mermInfo != null)
            {
                mermInfo.mIsWearingTail = false;
            }

            uint outfitKey = ResourceUtils.HashString32(kMermaidTailOutfitName);
            int index = simDesc.GetSpecialOutfitIndexFromKey(outfitKey);
            if (index != -1)
            {
                simDesc.RemoveSpecialOutfit(kMermaidTailOutfitName);

                CASMermaidData cMer = simDesc.SupernaturalData as CASMermaidData;
                if (cMer != null)
                {
                    cMer.TailSimOutfitKey = ResourceKey.kInvalidResourceKey;
                    cMer.TailUniformIndex = 0;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Loads the scale-leg outfit for the given age and gender by name: age prefix, then gender
        /// prefix, then MermaidLegs. Ages ordered below Toddler get null. When CASMermaidData
        /// already holds scale colors, the result is a recolored copy keyed by UpdateOutfitColors;
        /// if that call found no Tail part the key is invalid, which callers detect through
        /// IsValid.
        /// </summary>
        public static SimOutfit CreateColoredScalesOutfit(SimDescription simDesc, CASAgeGenderFlags age, CASAgeGenderFlags gender)
        {
            SimOutfit scales = null;

            if (age >= CASAgeGenderFlags.Toddler)
            {
                string outfitName = string.Format("{0}{1}MermaidLegs", OutfitUtils.GetAgePrefix(age, true), OutfitUtils.GetGenderPrefix(gender));
                ResourceKey outfitKey = ResourceKey.CreateOutfitKeyFromProductVersion(outfitName, ProductVersion.EP10);

                scales = new SimOutfit(outfitKey);

                if (scales != null && scales.IsValid)
                {
                    CASMermaidData cMer = simDesc.SupernaturalData as CASMermaidData;
                    if (cMer != null && cMer.ScalesColors.Length > 0)
                    {
                        ResourceKey coloredKey = OccultMermaid.UpdateOutfitColors(simDesc, scales, BodyTypes.Tail, cMer.ScalesColors);
                        scales = new SimOutfit(coloredKey);
                    }
                }
            }

            return scales;
        }

        /// <summary>
        /// Applies the colored scale legs to the Tail body type of every outfit outside the
        /// excluded categories. When no scale colors are saved yet, the default outfit's Tail
        /// colors are captured first so later recolors start from them. Returns false when no valid
        /// scales outfit could be made.
        /// </summary>
        private static bool AddScalesToOutfits(SimDescription simDesc)
		{
            SimOutfit scales = OccultMermaid.CreateColoredScalesOutfit(simDesc, simDesc.Age, simDesc.Gender);

            if (scales != null)
            {
                if (scales.IsValid)
                {
                    CASMermaidData cMermaid = simDesc.SupernaturalData as CASMermaidData;
                    if (cMermaid != null && cMermaid.ScalesColors.Length == 0)
                    {
                        List<Color> scalesColors;

                        scalesColors = OccultMermaid.ExtractOutfitColors(scales, BodyTypes.Tail);
                        if (scalesColors.Count > 0)
                        {
                            cMermaid.ScalesColors = scalesColors.ToArray();
                        }
                    }

                    // Special is excluded, which leaves the tail special outfit alone. The mask
                    // passed below has a single bit set at the Tail body type's position.
                    OutfitCategories excludeCategs = OutfitCategories.Special | OutfitCategories.Outerwear;

                    // Then pass that outfit to all outfits in the sim description
                    simDesc.ApplyBodyTypeToAllOutfits(scales, 1ul << (int)BodyTypes.Tail, "MermaidScales", null, excludeCategs);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Extracts and saves the scale colors from the given outfit.
        /// </summary>
        /// <param name="simDesc"></param>
        /// <param name="outfit"></param>
        public static void ExtractScalesColorsAndSaveToSupernaturalData(SimDescription simDesc, SimOutfit outfit)
        {
            // Colors are saved only when the outfit has a Tail part with colors. The tail is
            // rebuilt either way, so a call with an outfit lacking a Tail part still regenerates
            // the tail from the colors already saved.
            CASMermaidData cMer = simDesc.SupernaturalData as CASMermaidData;
            BodyTypes bodyType = BodyTypes.Tail;

            List<Color> scalesColors = OccultMermaid.ExtractOutfitColors(outfit, bodyType);
            if (cMer != null && scalesColors.Count > 0)
            {
                cMer.ScalesColors = scalesColors.ToArray();
            }

            CreateTailOutfit(simDesc);
        }

        /// <summary>
        /// Extracts and saves the bra colors from the given outfit.
        /// </summary>
        /// <param name="simDesc"></param>
        /// <param name="outfit"></param>
        public static void ExtractBraTopColorsAndSaveToSupernaturalData(SimDescription simDesc, SimOutfit outfit)
        {
            // Same flow for the UpperBody part; CreateTailOutfit applies these colors only for
            // female sims.
            CASMermaidData cMer = simDesc.SupernaturalData as CASMermaidData;
            BodyTypes bodyType = BodyTypes.UpperBody;

            List<Color> braTopColors = OccultMermaid.ExtractOutfitColors(outfit, bodyType);
            if (cMer != null && braTopColors.Count > 0)
            {
                cMer.BraTopColors = braTopColors.ToArray();
            }

            CreateTailOutfit(simDesc);
        }

        /// <summary>
        /// Finds the first part of bodyType and returns its colors: the ColorInfo's own Colors
        /// first, then each fabric's colors in order. An outfit without such a part, or without
        /// readable pattern info, yields an empty list, which every caller treats as nothing to
        /// save.
        /// </summary>
        public static List<Color> ExtractOutfitColors(SimOutfit outfit, BodyTypes bodyType)
        {
            List<Color> colors = new List<Color>();

            ResourceKey partKey = ResourceKey.kInvalidResourceKey;

            foreach (CASPart part in outfit.Parts)
            {
                if (part.BodyType == bodyType)
                {
                    partKey = part.Key;
                    break;
                }
            }

            if (partKey != ResourceKey.kInvalidResourceKey)
            {
                // This part extracts the colors from this file.
                ColorInfo ci = OutfitUtils.ExtractPatterns(outfit, partKey);

                float[] hsvBases;

                if(ci != null)
                { 
                    if(ci.Colors != null && ci.Colors.Length > 0)
                    {
                        colors.AddRange(ci.Colors);
                    }

                    foreach (ColorInfo.FabricInfo fi in ci.Fabrics)
                    {
                        if (fi.Colors != null && fi.Colors.Length > 0)
                        {
                            hsvBases = fi.HSVBases;
							foreach(Color color in fi.Colors)
							{
                                // Channels are scaled from 0-255 down to 0-1. When the fabric has
                                // HSV bases, the vector goes through HsvToColor before being
                                // scaled back. The int casts truncate, so 0.5 becomes 127 rather
                                // than 128, and alpha is always forced to 255.
                                Vector3 colorv = new Vector3((float)color.Red / 255f, (float)color.Green / 255f, (float)color.Blue / 255f);

                                if (hsvBases != null && hsvBases.Length > 0)
                                {
                                    colorv = CompositorUtil.ColorShifter.HsvToColor(colorv);
                                }

								Color shifted = new Color((int)(colorv.x * 255f), (int)(colorv.y * 255f), (int)(colorv.z * 255f), 255);

								colors.Add(shifted);
							}
                        }
                    }
                }
            }

            return colors;
        }

        /// <summary>
        /// Convenience form that lets UpdateOutfitColors create, fill and cache its own builder.
        /// </summary>
        public static ResourceKey UpdateOutfitColors(SimDescription simDesc, SimOutfit outfit, BodyTypes bodyType, Color[] colors)
        {
            return UpdateOutfitColors(simDesc, outfit, bodyType, colors, null);
        }

        /// <summary>
        /// Recolors the first part of bodyType. Each color i is written to the preset's i-th
        /// pattern variable, the compositor output is registered with ObjectDesigner, and the
        /// preset is reapplied to the part. With no builder given, it builds one from the outfit
        /// and returns a cached key named from the body type and sim id. With a caller's builder,
        /// it only edits that builder and returns kInvalidResourceKey, leaving caching to the
        /// caller. An outfit without that body type returns kInvalidResourceKey untouched.
        /// </summary>
        public static ResourceKey UpdateOutfitColors(SimDescription simDesc, SimOutfit outfit, BodyTypes bodyType, Color[] colors, SimBuilder builder)
        {
            bool addToCache = true;

            ResourceKey outfitKey = ResourceKey.kInvalidResourceKey;
            ResourceKey partKey = ResourceKey.kInvalidResourceKey;

            CASPart part = new CASPart();

            foreach (CASPart current in outfit.Parts)
            {
                if (current.BodyType == bodyType)
                {
                    partKey = current.Key;
                    part = current;

                    break;
                }
            }

            if (partKey != ResourceKey.kInvalidResourceKey)
            {
                if (builder == null)
                {
                    addToCache = true;
                    builder = new SimBuilder();
                    builder.Clear();

                    // The builder receives its own copy of the outfit, with no SimDescription
                    // passed to SetOutfit.
                    OutfitUtils.SetOutfit(builder, outfit, null);
                }
                else
                {
                    addToCache = false;
                }

                for (int i = 0; i < colors.Length; i++)
                {
                    // Converted to 0-1 channels; for example (255, 0, 0) becomes (1, 0, 0).
                    Vector3 color = new Vector3(colors[i].Red / 255f, colors[i].Green / 255f, colors[i].Blue / 255f);

                    // The preset string is read again for every color, so each pass sees the part
                    // as it was reapplied at the end of the previous pass.
                    string presetString = builder.GetDesignPresetString(part);
                    KeyValuePair<string, Dictionary<string, Complate>> preset = CompositorUtil.GetPresetEntry(presetString, 0u, false);

                    // Each color goes to the matching pattern variable of the part's texture.
                    string materialKey = kMaterialVariableNames[i];

                    Complate complate;
                    // A variable not found in the preset skips its color entirely, including the
                    // reapply step.
                    if (preset.Value.TryGetValue(materialKey, out complate))
                    {
                        CompositorUtil.SetPatternColor(complate, 0, color);
                        TextureCompositor com = complate.CreateTextureCompositor(null, null, 0u);
                        if (com != null)
                        {
                            byte[] data = com.ExportData(null, null, null);
                            ObjectDesigner.SetNewPattern(materialKey, data);

                            // UpdateTextures changes the preview image.
                            ObjectDesigner.UpdateTextures();
                        }

                        OutfitUtils.ApplyPresetEntryToPart(builder, part, preset);
                    }
                }

                if (addToCache)
                {
                    outfitKey = builder.CacheOutfit("Merm" + bodyType.ToString() + simDesc.SimDescriptionId, outfit.GetComponents(), false);
                }
            }

            return outfitKey;
        }

        /// <summary>
        /// Freezes decay of the dermal hydration motive; UnfreezeDermalHydration undoes this with
        /// RestoreDecay on the same commodity.
        /// </summary>
        public static void MaxAndFreezeDermalHydration(Sim mermaid)
        {
            mermaid.Motives.FreezeDecay(CommodityKind.MermaidDermalHydration, true);
        }

        public static void UnfreezeDermalHydration(Sim mermaid)
        {
            mermaid.Motives.RestoreDecay(CommodityKind.MermaidDermalHydration);
        }

        /// <summary>
        /// Queues RemoveMermaidWithVortex as a high-priority self-interaction to run next, unless a
        /// duplicate is already queued. That interaction then strips the tail and scales and
        /// removes the occult.
        /// </summary>
        public static void RemoveMermaidOccultWithVortex(Sim mermaid)
        {
            mermaid.InteractionQueue.AddNextIfPossibleAfterCheckingForDuplicates(OccultMermaid.RemoveMermaidWithVortex.Singleton.CreateInstance(mermaid, mermaid, new InteractionPriority(InteractionPriorityLevel.High), true, false));
        }

        /// <summary>
        /// Adds DryingUp from the sun only when all of these hold: seasons are on, the sim is a
        /// mature mermaid standing outside, the temperature has reached
        /// kTemperatureForDryingUpBuff, hydration is not rising (Delta at most zero) and the buff
        /// is not already present. This method never removes the buff; RemoveDivingDeficiencyBuffs
        /// and OnRemoval do that.
        /// </summary>
        public static void HandleDryingUpBuffIfNecessary(Sim mermaid)
        {
            if (!SeasonsManager.Enabled || !mermaid.SimDescription.IsMatureMermaid)
            {
                return;
            }

            BuffManager bm = mermaid.BuffManager;
            bool hasDryingUp = bm.HasElement(BuffNames.DryingUp);

            Motive hydration = mermaid.Motives.GetMotive(CommodityKind.MermaidDermalHydration);

            if (mermaid.IsOutside && SeasonsManager.Temperature >= kTemperatureForDryingUpBuff && hydration != null && hydration.Delta <= 0f && !hasDryingUp)
            {
                bm.AddElement(BuffNames.DryingUp, Origin.FromTheSun);
            }
        }

        /// <summary>
        /// Pushes Dehydrate at MaxDeath priority with MustRun set, unless an equal interaction is
        /// already queued. Its Test requires the MermaidDehydrated buff on the actor.
        /// </summary>
        public static void CollapseFromDehydration(Sim mermaid)
        {
            OccultMermaid.Dehydrate dehydrate = OccultMermaid.Dehydrate.Singleton.CreateInstance(mermaid, mermaid, new InteractionPriority(InteractionPriorityLevel.MaxDeath), false, false) as OccultMermaid.Dehydrate;
            dehydrate.MustRun = true;

            mermaid.InteractionQueue.AddAfterCheckingForDuplicates(dehydrate);
        }

        /// <summary>
        /// Marks the running Dehydrate to end in death, and LoopDel reads DiedFromTimeout on its
        /// next pass. Does nothing when the sim is not currently in Dehydrate or when someone has
        /// begun rehydrating them.
        /// </summary>
        public static void DieFromDehydration(Sim mermaid)
        {
            OccultMermaid.Dehydrate dehydrate = mermaid.CurrentInteraction as OccultMermaid.Dehydrate;
            if (dehydrate == null)
            {
                return;
            }

            if (dehydrate.IsBeingRehydrated)
            {
                return;
            }

            dehydrate.DiedFromTimeout = true;
        }

        /// <summary>
        /// True only once Dehydrate has reached StandardEntry and nobody is rehydrating. While the
        /// merm is still routing to the collapse spot this is false, so Rehydrate cannot yet pass
        /// its test on them.
        /// </summary>
        public static bool IsDehydrated(Sim mermaid)
        {
            if (!mermaid.SimDescription.IsMatureMermaid)
            {
                return false;
            }

            OccultMermaid.Dehydrate dehydrate = mermaid.CurrentInteraction as OccultMermaid.Dehydrate;
            if (dehydrate == null)
            {
                return false;
            }

            return dehydrate.StandardEntryCalled && !dehydrate.IsBeingRehydrated;
        }

        /// <summary>
        /// Sorts two sims into mermaid and non-mermaid and reports whether the mermaid has a mean
        /// trait. When both are mature mermaids, the target is taken as the mermaid and the actor
        /// as the other. When neither is, it returns false with the outputs left null and false.
        /// </summary>
        public static bool GetMatureMermaid(Sim actor, Sim target, out Sim nonMerm, out Sim merm, out bool isMean)
        {
            nonMerm = null;
            merm = null;
            isMean = false;

            bool actorIsMerm = actor.SimDescription.IsMatureMermaid;
            bool targetIsMerm = target.SimDescription.IsMatureMermaid;

            if (actorIsMerm && !targetIsMerm)
            {
                merm = actor;
                nonMerm = target;
            }
            else if (targetIsMerm)
            {
                nonMerm = actor;
                merm = target;
            }
            else
            {
                return false;
            }

            isMean = merm.TraitManager.HasAnyElement(kMeanMermTraits);
            return true;
        }

        public static bool CanBecomeMermaid(SimDescription simDes, bool forImmediateChange)
        {
            return CanBecomeMermaid(simDes, forImmediateChange, false);
        }

        /// <summary>
        /// Ghosts, current mermaids and pregnant sims are refused only while ignoreMermaidCheck is
        /// false; the other listed types are always refused. With forImmediateChange set, teens and
        /// younger are refused too. For example, a pregnant young adult passes only when
        /// ignoreMermaidCheck is true.
        /// </summary>
        public static bool CanBecomeMermaid(SimDescription simDes, bool forImmediateChange, bool ignoreMermaidCheck)
        {
            if ((simDes.IsGhost && !ignoreMermaidCheck) || simDes.IsMummy || simDes.IsGenie || simDes.IsRobot || simDes.IsImaginaryFriend
                || simDes.IsWitch || simDes.IsFairy || simDes.IsWerewolf || simDes.IsVampire
                || (simDes.IsMermaid && !ignoreMermaidCheck) || (simDes.IsPregnant && !ignoreMermaidCheck) || simDes.IsAlien)
            {
                return false;
            }

            if (forImmediateChange && simDes.TeenOrBelow)
            {
                return false;
            }

            return true;
        }

		/// <summary>
		/// Animated put-on. It checks maturity, instantiation and that the tail is not already
		/// worn, removes RobotForm, then plays the outfit-change state machine from Human to Merm
		/// with DoSwap registered as a one-shot handler, so the outfit changes when the animation
		/// raises that event. The cached flag is set to true right away, before the swap has
		/// happened.
		/// </summary>
		public static void PutOnTailWithSpin(SimDescription mermDesc)
		{
			if (mermDesc.IsMatureMermaid == false) return;

			Sim sim = mermDesc.CreatedSim;

			if (sim == null) return;

			if (OccultMermaid.IsCurrentlyWearingTailOutfit(sim)) return;

			sim.BuffManager.RemoveElement(BuffNames.RobotForm);

			OccultMermaid.TailSwapHelper oth = new OccultMermaid.TailSwapHelper(mermDesc, true);

			StateMachineClient stateMachine = StateMachineClient.Acquire(sim, "MermaidOutfitChange");
			stateMachine.SetActor("x", sim);
			stateMachine.EnterState("x", "Human");
			stateMachine.AddOneShotScriptEventHandler(0x65U, new SacsEventHandler(oth.DoSwap));
			stateMachine.RequestState("x", "Merm");

			OccultMermaid mermInfo = mermDesc.OccultManager.GetOccultType(OccultTypes.Mermaid) as OccultMermaid;

			mermInfo.mIsWearingTail = true;
		}

		/// <summary>
		/// Reverse of PutOnTailWithSpin, going from Merm to Human at interaction animation
		/// priority. It does not remove RobotForm and clears the cached flag right away.
		/// </summary>
		public static void TakeOffTailWithSpin(SimDescription mermDesc)
		{
			if (mermDesc.IsMatureMermaid == false) return;

			Sim sim = mermDesc.CreatedSim;

			if (sim == null) return;

			if (OccultMermaid.IsCurrentlyWearingTailOutfit(sim) == false) return;

			OccultMermaid.TailSwapHelper oth = new OccultMermaid.TailSwapHelper(mermDesc, false);

			StateMachineClient stateMachine = StateMachineClient.Acquire(sim, "MermaidOutfitChange", AnimationPriority.kAPInteraction);
			stateMachine.SetActor("x", sim);
			stateMachine.EnterState("x", "Merm");
			stateMachine.AddOneShotScriptEventHandler(0x65U, new SacsEventHandler(oth.DoSwap));
			stateMachine.RequestState("x", "Human");

			OccultMermaid mermInfo = mermDesc.OccultManager.GetOccultType(OccultTypes.Mermaid) as OccultMermaid;

			mermInfo.mIsWearingTail = false;
		}

		/// <summary>
		/// Immediate put-on with the same checks as the spin version, plus null guards for the
		/// description and the occult instance. DoSwap runs now with a null sender and event.
		/// </summary>
		public static void PutOnTailWithoutSpin(Sim s)
		{
			if (s == null) return;

			SimDescription simDesc = s.SimDescription;

			if (simDesc == null) return;

			OccultMermaid mermInfo = simDesc.OccultManager.GetOccultType(OccultTypes.Mermaid) as OccultMermaid;

			if (mermInfo == null) return;

			if (simDesc.TeenOrAbove == false) return;

			if (OccultMermaid.IsCurrentlyWearingTailOutfit(s)) return;

			s.BuffManager.RemoveElement(BuffNames.RobotForm);

			OccultMermaid.TailSwapHelper oth = new OccultMermaid.TailSwapHelper(simDesc, true);

			oth.DoSwap(null, null);

			mermInfo.mIsWearingTail = true;
		}

		/// <summary>
		/// Immediate take-off: DoSwap switches straight to Swimwear and restarts the broadcaster.
		/// </summary>
		public static void TakeOffTailWithoutSpin(Sim s)
		{
			if (s == null) return;

			SimDescription simDesc = s.SimDescription;

			if (simDesc == null) return;

			OccultMermaid mermInfo = simDesc.OccultManager.GetOccultType(OccultTypes.Mermaid) as OccultMermaid;

			if (mermInfo == null) return;

			if (simDesc.TeenOrAbove == false) return;

			if (OccultMermaid.IsCurrentlyWearingTailOutfit(s) == false) return;

			OccultMermaid.TailSwapHelper oth = new OccultMermaid.TailSwapHelper(simDesc, false);

			oth.DoSwap(null, null);

			mermInfo.mIsWearingTail = false;
		}

		/// <summary>
		/// Registers a put-on swap at eventNumber on a caller's state machine, so the caller's own
		/// animation decides when the tail appears. The helper takes its snapshot now, so the tail
		/// outfit has to exist before this call.
		/// </summary>
		public static void AddSMCEventHandlerForPutOnTailWithoutSpin(StateMachineClient smc, SimDescription mermDesc, uint eventNumber)
		{
			OccultMermaid.TailSwapHelper tshpwsp = new OccultMermaid.TailSwapHelper(mermDesc, true);

			smc.AddOneShotScriptEventHandler(eventNumber, new SacsEventHandler(tshpwsp.DoSwap));
		}

		/// <summary>
		/// Take-off counterpart that switches to Swimwear when the event fires. Neither
		/// registration helper changes mIsWearingTail until DoSwap runs.
		/// </summary>
		public static void AddSMCEventHandlerForTakeOffTailWithoutSpin(StateMachineClient smc, SimDescription mermDesc, uint eventNumber)
		{
			OccultMermaid.TailSwapHelper tshpwsp = new OccultMermaid.TailSwapHelper(mermDesc, false);

			smc.AddOneShotScriptEventHandler(eventNumber, new SacsEventHandler(tshpwsp.DoSwap));
		}

        /// <summary>
        /// Check to see if everyone grouped with this sim is a teen or above mermaid
        /// (this will return false if this sim is not a mermaid OR if any of the Sims
        ///  in the group is not a mermaid).  If this sim is not grouped with anyone
        /// then it will return true based on this sim's status as a mermaid.
        /// </summary>
        /// <param name="sim">Target sim in question</param>
        /// <returns>true if everyone is a mermaid, false if anyone is not a mermaid</returns>
        public static bool IsEveryOneGroupedWithMeATeenOrAboveMermaid(Sim sim)
        {
            // A null sim does not count as all mermaids.
            if (sim == null) return false;

            // Carrying a child or a pet returns false before any mermaid check, whatever the
            // carried sim is.
            Posture postureToUse = sim.Posture;
            if (postureToUse is Sims3.Gameplay.ActorSystems.Children.CarryingChildPosture || postureToUse is CarryingPetPosture)
            {
                return false;
            }

            // If I'm not a mermaid then we don't care what the others are.
            if (sim.SimDescription.IsMatureMermaid == false) return false;

            List<Sim> groupedSims;

            #region Check for boat/go here with grouping
            // While leading a boat trip or a go-here-with, every follower chosen for that
            // interaction must be a mature mermaid.
            if ((sim.CurrentInteraction is BoatHereWith) || (sim.CurrentInteraction is Terrain.GoHereWith))
            {
                if (sim.CurrentInteraction.SelectedObjects != null)
                {
                    groupedSims = Terrain.GoHereWith.GetFollowersFromSelectedObjects(sim, sim.CurrentInteraction.SelectedObjects);

                    if (groupedSims.Count > 0)
                    {
                        foreach (Sim existSims in groupedSims)
                        {
                            if (existSims.SimDescription.IsMatureMermaid == false) return false;
                        }
                    }
                }
            }
            #endregion

            #region Check for GoHereWith grouping
            // Leader, owner and every follower of a go-here-with situation are checked. The sim
            // itself may be among them, and it already passed the mermaid check above.
            GoHereWithSituation goWithSit = sim.GetSituationOfType<GoHereWithSituation>();
            if (goWithSit != null)
            {
                if (goWithSit.Leader != null)
                {
                    if (goWithSit.Leader.SimDescription.IsMatureMermaid == false) return false;
                }

                if (goWithSit.Owner != null)
                {
                    if (goWithSit.Owner.SimDescription.IsMatureMermaid == false) return false;
                }

                if (goWithSit.Followers.Count > 0)
                {
                    foreach (Sim existSims in goWithSit.Followers)
                    {
                        if (existSims.SimDescription.IsMatureMermaid == false) return false;
                    }
                }
            }
            #endregion
            #region Check for Grouping grouping
            // In a grouping situation the leader and every other participant are checked; the sim
            // itself is skipped, having passed the check above.
            GroupingSituation groupSituation = sim.GetSituationOfType<GroupingSituation>();
            if (groupSituation != null)
            {
                if (groupSituation.Leader != null)
                {
                    if (groupSituation.Leader.SimDescription.IsMatureMermaid == false) return false;
                }
                foreach (Sim existSims in groupSituation.Participants)
                {
                    if (existSims == sim) continue;

                    if (existSims.SimDescription.IsMatureMermaid == false) return false;
                }
            }
            #endregion

            // Reached only when no check found a non-mermaid, so a sim with no group at all
            // returns true here.
            return true;
        }

        #region Utility Functions
        /// <summary>
        /// Expects a pair in which exactly one sim is selectable; the other must be a mermaid of
        /// any age (IsMermaid, not IsMatureMermaid). The refs are then filled with the mermaid and
        /// the selectable sim. Both selectable, neither selectable, or an unselectable sim that is
        /// not a mermaid all return false and leave both refs as they were.
        /// </summary>
        public static bool WhosTheSelectableSimAndWhosMerm(Sim actor, Sim target, ref Sim mermSim, ref Sim nonMermSim)
        {
            if (actor.IsSelectable && target.IsSelectable == true)
            {
                return false;
            }
            else if (actor.IsSelectable == true && target.SimDescription.IsMermaid == true)
            {
                mermSim = target;
                nonMermSim = actor;
                return true;
            }
            else if (target.IsSelectable == true && actor.SimDescription.IsMermaid == true)
            {
                mermSim = actor;
                nonMermSim = target;
                return true;
            }

            return false;
        }
        #endregion

		/// <summary>
		/// Sims with the BotFan trait never take this occult. Otherwise, the EP10 product must be
		/// installed and the base class must agree.
		/// </summary>
		public override bool CanAdd(SimDescription simDes, bool fromRestore)
		{
            if (simDes.TraitManager.HasElement(TraitNames.BotFan)) return false;

			return GameUtils.IsInstalled(ProductVersion.EP10) && base.CanAdd(simDes, fromRestore);
		}

		/// <summary>
		/// Applies the occult to a description, with or without an instantiated sim. The
		/// description is stored first because the trait code below removes a conflicting trait
		/// through the field. Traits, skill, outfits and favorite food then change on the
		/// description. Only at the end is the live sim set up, since SetupInstantiatedSim relies
		/// on the stored description for the broadcaster.
		/// </summary>
		public override void OnAddition(SimDescription simDesc, bool addOutfit, bool isReward, bool fromRestore)
		{

			if (!GameUtils.IsInstalled(ProductVersion.EP10) || (simDesc == null))
			{
				return;
			}

            // Save off for later use.
            this.mSimDescription = simDesc;

            Sim sim = simDesc.CreatedSim;

			// All trait work, including the Evil roll, happens only while the hidden trait is
			// absent; adding the occult again to a sim that already has it leaves traits alone.
			if (simDesc.TraitManager.HasElement(TraitNames.MermaidHiddenTrait) == false)
			{
				simDesc.TraitManager.AddHiddenElement(TraitNames.MermaidHiddenTrait);

                // Some non player merms get the Evil trait, when the chance is right.
                if (sim == null || sim.IsNPC)
                {
                    if (simDesc.TraitManager.HasElement(TraitNames.Evil) == false)
                    {
                        // So we don't change the traits if it's from a restore, or if it's a reward.
                        if (fromRestore == false && isReward == false)
                        {
                            if (RandomUtil.RandomChance01(OccultMermaid.kChanceForEvilMermaid))
                            {
                                bool traitRemoved = false;

                                // Evil is added only after one trait has been removed. When
                                // nothing conflicts with Evil and the trait list is full, the
                                // first visible non-reward trait other than the hidden one is
                                // dropped. Otherwise, when exactly one trait conflicts, that trait
                                // is dropped. Two or more conflicts leave the traits as they are.
                                List<Trait> conflicting = simDesc.TraitManager.GetConflictingTraitsWithCurrentTraits(TraitNames.Evil);
                                if (conflicting.Count == 0)
                                {
                                    if (simDesc.TraitManager.List.Count >= simDesc.MaxTraits)
                                    {
                                        // Find a trait to remove that's not the hidden trait or a hidden trait.
                                        foreach (Trait current in simDesc.TraitManager.List)
                                        {
                                            if (current.Guid != TraitNames.MermaidHiddenTrait && current.IsHidden == false)
                                            {
                                                if (current.IsReward == false)
                                                {
                                                    simDesc.TraitManager.RemoveElement(current.Guid);
                                                    traitRemoved = true;

                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }

                                // If we still haven't removed the trait, remove the conflicting one for Evil
                                if (traitRemoved == false && conflicting.Count == 1)
                                {
                                    mSimDescription.RemoveTrait(conflicting[0]);
                                    traitRemoved = true;
                                }

                                if (traitRemoved == true)
                                {
                                    simDesc.TraitManager.AddElement(TraitNames.Evil);
                                }
                            }
                        }
                    }
                }
			}

			// Adds the skill and maxes it out.
			Skill skill = simDesc.SkillManager.AddElement(SkillNames.ScubaDiving);
			// The scuba skill is set straight to its maximum, whatever level the sim had before.
			skill.SkillLevel = skill.MaxSkillLevel;

			if (addOutfit)
			{
				AddOutfits(simDesc, null);

                // AddOutfits only adds outfits and re-dresses the current category, so the tail is
                // recorded as off.
                this.mIsWearingTail = false;
			}

			if (simDesc.TeenOrAbove)
			{
				// The old favorite is stored only while PreviousFavoriteFood is still None, so
				// adding the occult again does not overwrite it with Fish; OnRemoval restores from
				// this value.
				if (simDesc.OccultManager.PreviousFavoriteFood == FavoriteFoodType.None)
				{
					simDesc.OccultManager.PreviousFavoriteFood = simDesc.FavoriteFood;
				}
				simDesc.FavoriteFood = FavoriteFoodType.Fish;
			}

			// The sim could be null if they're the occult being added to a town sim who isn't on the lot at this time
			if (sim != null)
			{
				SetupInstantiatedSim(sim);
			}
		}

		/// <summary>
		/// This method adds the Mermaid motive, and sets the appropriate values for Mermaid Sims.
		/// </summary>
		/// <param name="sim"></param>
		/// <param name="scorer"></param>
		public override void CreateMotives(Sim sim, InteractionScorer scorer)
		{
			// Teen and older merms get Hygiene pinned at maximum and disabled, with the dermal
			// hydration motive added; younger sims keep normal motives.
			if(sim.SimDescription.TeenOrAbove)
			{
				Motives motives = sim.Motives;
				motives.ForceSetMax(CommodityKind.Hygiene);
				motives.DisableMotive(CommodityKind.Hygiene);
				
				motives.CreateMotive(CommodityKind.MermaidDermalHydration);
			}
		}

		/// <summary>
		/// This method starts the Sim's ReactionBroadcaster, so non-Mermaid Sims react when they
		/// see the Merm in scales.
		/// </summary>
        public void StartMermaidReactionBroadcaster()
        {
            // Repeated calls do nothing while a broadcaster is running, and nothing starts without
            // a stored description and an instantiated sim. The broadcaster is kept in the
            // inherited ReactionBroadcaster member.
            if (ReactionBroadcaster == null)
            {
                if (this.mSimDescription != null)
                {
                    if (this.mSimDescription.CreatedSim != null)
                    {
                        ReactionBroadcaster = new ReactionBroadcaster(this.mSimDescription.CreatedSim, kMermaidReactionParams, MermaidOnEnterCallback);
                    }
                }
            }
        }

		/// <summary>
		/// This method stops the Sim's ReactionBroadcaster.
		/// </summary>
		public void StopMermaidReactionBroadcaster()
		{
			// Disposes and clears the broadcaster, so StartMermaidReactionBroadcaster can build a
			// fresh one later.
			if (ReactionBroadcaster != null)
			{
				ReactionBroadcaster.Dispose();
				ReactionBroadcaster = null;
			}
		}

		/// <summary>
		/// Runs for each sim the broadcaster picks up. It skips a merm in the tail, onlookers who
		/// are mermaids themselves and onlookers already in mReactedSimIds. It then picks a
		/// reaction list by trait, and records the onlooker only if the reaction played.
		/// </summary>
		private void MermaidOnEnterCallback(Sim s, ReactionBroadcaster rb)
		{
			// The merm is recovered from the broadcaster rather than from mSimDescription.
			Sim mermaid = rb.BroadcastingObject as Sim;
			if (OccultMermaid.IsCurrentlyWearingTailOutfit(mermaid))
			{
				return;
			}

			SimDescription reactingDesc = s.SimDescription;
			if (reactingDesc.IsMermaid)
			{
				return;
			}

			ulong reactingId = reactingDesc.SimDescriptionId;

			if (mReactedSimIds == null)
			{
				mReactedSimIds = new List<ulong>();
			}

			if (mReactedSimIds.Contains(reactingId))
			{
				return;
			}

			bool positive = false;
			if (kTraitsForPositiveReactions.Length > 0)
			{
				positive = reactingDesc.TraitManager.HasAnyElement(kTraitsForPositiveReactions);
			}

			bool negative = false;
			if (!positive && kTraitsForNegativeReactions.Length > 0)
			{
				negative = reactingDesc.TraitManager.HasAnyElement(kTraitsForNegativeReactions);
			}

			ReactionTypes reaction = ReactionTypes.None;
			ThoughtBalloonAxis axis = ThoughtBalloonAxis.kNeutral;

			if (positive)
			{
				if (kPositiveReactions.Length > 0)
				{
					reaction = RandomUtil.GetRandomObjectFromList<ReactionTypes>(kPositiveReactions);
					axis = ThoughtBalloonAxis.kLike;
				}
			}
			else if (negative)
			{
				if (kNegativeReactions.Length > 0)
				{
					reaction = RandomUtil.GetRandomObjectFromList<ReactionTypes>(kNegativeReactions);
					axis = ThoughtBalloonAxis.kDislike;
				}
			}
			else if (kNeutralReactions.Length > 0)
			{
				reaction = RandomUtil.GetRandomObjectFromList<ReactionTypes>(kNeutralReactions);
				axis = ThoughtBalloonAxis.kNeutral;
			}

			// With an empty list, reaction stays None and nothing is recorded, so the onlooker is
			// checked again on a later entry.
			if (reaction != ReactionTypes.None)
			{
				if (s.PlayReaction(reaction, mermaid, axis, ReactionSpeed.Immediate))
				{
					mReactedSimIds.Add(reactingId);
				}
			}
		}

		/// <summary>
		/// Null until a description is stored, or when its supernatural data is not CASMermaidData.
		/// </summary>
		public CASMermaidData MermaidData
		{
			get
			{
				CASMermaidData data = null;
				if (mSimDescription != null)
				{
					data = mSimDescription.SupernaturalData as CASMermaidData;
				}
				return data;
			}
		}

        public override OccultTypes ClassOccultType
		{
			get
			{
				return OccultTypes.Mermaid;
			}
		}
			
		/// <summary>
		/// Only teens and older change the HUD info: no gender icon, an age icon, and mermaid
		/// captions and icons for the motive entries at index 4 and index 0. At index 0 only the
		/// description and icons change, not the name.
		/// </summary>
		public override void UpdateSimOccultInfo(ref Sims3.UI.Hud.SimInfo.SimOccultInfo info)
		{
			if (this.mSimDescription.TeenOrAbove)
			{
				info.OccultType = ClassOccultType;
				info.OccultProductVersion = ProductVersion.EP10;
				info.ShowGenderIcon = false;
				info.ShowAgeIcon = true;

				int type = 4;
				info.MotiveNameID[type] = "Ui/Caption/HUD/MotivePanel:MotiveHygieneMermaid";
				info.MotiveDescriptionID[type] = "Ui/Caption/HUD/MotivePanel:MotiveDescriptionHygieneMermaid";
				info.MotiveIconPNGKey[type, 0] = ResourceKey.CreatePNGKey("motivehygiene_mermaid1", 0U);
				info.MotiveIconPNGKey[type, 1] = ResourceKey.CreatePNGKey("motivehygiene_mermaid2", 0U);

				type = 0;
				info.MotiveDescriptionID[type] = "Ui/Caption/HUD/MotivePanel:MotiveDescriptionMermaidHunger";
				info.MotiveIconPNGKey[type, 0] = ResourceKey.CreatePNGKey("motivehunger_mermaid1", 0U);
				info.MotiveIconPNGKey[type, 1] = ResourceKey.CreatePNGKey("motivehunger_mermaid2", 0U);
			}
		}

        /// <summary>
        /// This method does house keeping for Mermaid Sims.
        /// - Adding "Mermaid" topic,
        /// - Update HUD and motives,
        /// - Trigger the mermaid lesson for selectable Sims,
        /// - Start the reaction broadcaster.
        /// </summary>
        /// <param name="owningSim"></param>
		public override void SetupInstantiatedSim(Sim owningSim)
		{
			// OnAddition calls this for a live sim. Base setup runs first, and the topic is added
			// only when missing, so repeated setup adds no duplicate.
			base.SetupInstantiatedSim(owningSim);

			if (ActiveTopic.HasTopic(owningSim, kMermaidTopic) == false)
			{
				ActiveTopic.AddToSim(owningSim, kMermaidTopic);
			}

			ObjectGuid simId = owningSim.ObjectId;
			SimDescription simDescription = owningSim.SimDescription;
			if (simDescription.TeenOrAbove)
			{
				// Update favorites immediately if you're already alive!
				HudModel hm2 = UI.Responder.Instance.HudModel as HudModel;
				// The HUD is told the favorites changed, since OnAddition sets the favorite food
				// to Fish for teens and up.
				hm2.OnSimFavoritesChanged(simId);

				Motives motives = owningSim.Motives;
				motives.ForceSetMax(CommodityKind.Hygiene);
				motives.DisableMotive(CommodityKind.Hygiene);
				motives.CreateMotive(CommodityKind.MermaidDermalHydration);
				// Hydration starts full on each setup.
				motives.SetMax(CommodityKind.MermaidDermalHydration);

				foreach (Motive motive in motives.AllMotives)
				{
					// Every motive, hydration included, is then raised by one point.
					motive.Value += 1f;
				}
			}

			if (owningSim.IsSelectable)
			{
				Tutorialette.TriggerLesson(Lessons.Mermaids, owningSim);
			}

			// Started for every age; MermaidOnEnterCallback decides for each onlooker whether to
			// react.
			StartMermaidReactionBroadcaster();
		}

		#region OccultBaseClass Overrides
		/// <summary>
		/// This method is called after the Occult is removed from the SIM. It removes the actual motive,
		/// and when possible changes the outfit.
		/// </summary>
		public override void OnRemoval(SimDescription simDes)
		{
			// Works on the description even when no sim is instantiated; everything from the
			// posture check down applies only to a live sim.
			Sim sim = simDes.CreatedSim;

			simDes.TraitManager.RemoveElement(TraitNames.MermaidHiddenTrait);

			// Favorite food is restored only while it is still Fish and a previous one was saved,
			// so a favorite changed since then is kept.
			if (simDes.FavoriteFood == FavoriteFoodType.Fish)
			{
				if (simDes.OccultManager.PreviousFavoriteFood != FavoriteFoodType.None)
				{
					simDes.FavoriteFood = simDes.OccultManager.PreviousFavoriteFood;
				}
			}

			// Stop the broadcaster for this Merm.
			StopMermaidReactionBroadcaster();

			// Dropping the list lets every onlooker react again if the occult comes back.
			mReactedSimIds = null;

            StopDivingDeficiencyAlarm();

			// The tail check must come before RemoveTailOutfit. That call deletes the outfit and
			// clears the flag, after which the sim would no longer read as wearing the tail.
			bool wasWearingTailOutfit = false;
			if (sim != null) wasWearingTailOutfit = OccultMermaid.IsCurrentlyWearingTailOutfit(sim);

			bool didRemoveTailOutfit = OccultMermaid.RemoveTailOutfit(simDes);

			// NOTE: the vortex interaction removes the scales itself.
			if (sim == null || ((sim.CurrentInteraction is RemoveMermaidWithVortex) == false))
			{
				simDes.RemoveBodyTypeFromAllOutfits(BodyTypes.Tail);
			}

			if (sim != null)
			{
                if (sim.Posture != null)
                {
                    // A merm swimming in a pool in the tail has the posture's mermaid specifics
                    // removed and the posture cancelled before the clothes change.
                    if (wasWearingTailOutfit)
                    {
                        SwimmingInPool swim = sim.Posture as SwimmingInPool;
                        if (swim != null)
                        {
                            swim.ForceRemoveMermaidSpecifics();

							swim.CancelPosture(sim);
                        }
                    }
                }

				// Merm topic remove
				ActiveTopic.RemoveTopicFromSim(sim, kMermaidTopic);

				OutfitCategories cat;

				cat = sim.CurrentOutfitCategory;

				// A sim that was in the now deleted tail moves to Swimwear; any other sim is
				// re-dressed in its current category, which picks up the removed scales.
				if (wasWearingTailOutfit)
				{
					if (didRemoveTailOutfit)
					{
						cat = OutfitCategories.Swimwear;
					}
				}

				sim.SwitchToOutfitWithoutSpin(Sim.ClothesChangeReason.Force, cat, true);

				// These motive changes undo CreateMotives: hydration is removed and Hygiene is
				// enabled again.
				sim.Motives.RemoveMotive(Sims3.Gameplay.Autonomy.CommodityKind.MermaidDermalHydration);

				sim.Motives.EnableMotive(Sims3.Gameplay.Autonomy.CommodityKind.Hygiene);

				// Buffs tied to hydration, drying up and the diving-deficiency chain are removed.
				BuffManager bm = sim.BuffManager;
				bm.RemoveElement(Sims3.Gameplay.ActorSystems.BuffNames.MermaidDehydrated);
				bm.RemoveElement(Sims3.Gameplay.ActorSystems.BuffNames.MermaidFlakey);
				bm.RemoveElement(Sims3.Gameplay.ActorSystems.BuffNames.MermaidChapped);
				bm.RemoveElement(BuffNames.DivingDeficiency);
				bm.RemoveElement(BuffNames.AdaptingToLand);
				bm.RemoveElement(BuffNames.DryingUp);

				// Update UI
				HudModel mermHm = UI.Responder.Instance.HudModel as HudModel;
				if (mermHm != null)
				{
                    mermHm.OnSimAppearanceChanged(sim.ObjectId);
                    mermHm.OnSimFavoritesChanged(sim.ObjectId);

                    // NotifyNameChanged is sent only when the HUD has info for this sim.
                    Sims3.UI.Hud.SimInfo info = mermHm.GetSimInfo(sim.ObjectId);
                    if (info != null)
                    {
                        mermHm.NotifyNameChanged(sim.ObjectId);
                    }
				}
			}
		}

        /// <summary>
        /// Sets the SimDescription of the occult type.
        /// </summary>
        /// <param name="simDescription">Reference to mermaid's SimDescription.</param>
		public override void FixUpOccult(SimDescription simDescription)
		{
            // Members that read mSimDescription, such as AddDivingDeficiencyBuff and MermaidData,
            // depend on this or OnAddition having run.
            this.mSimDescription = simDescription;
		}

        /// <summary>
        /// Sets up the handlers and starts the diving deficiency alarm.
        /// </summary>
        public override void SetupSimHandlers()
        {
            // Each call restarts the diving-deficiency countdown from zero, since
            // BeginDivingDeficiencyAlarm cancels any pending alarm first.
            base.SetupSimHandlers();
			BeginDivingDeficiencyAlarm();
        }

		/// <summary>
		/// Carries state over from an older instance: the alarm handle, the reacted-id list (the
		/// same list object, not a copy) and the tail flag. mSimDescription is not copied and must
		/// come from FixUpOccult or OnAddition.
		/// </summary>
		public override void MergeOccultData(OccultBaseClass oldOccult)
		{
			OccultMermaid mermaid = oldOccult as OccultMermaid;
			if (mermaid != null)
			{
				this.mDivingDeficiencyAlarm = mermaid.mDivingDeficiencyAlarm;
				this.mReactedSimIds = mermaid.mReactedSimIds;
				this.mIsWearingTail = mermaid.mIsWearingTail;
			}
		}
		#endregion
		#region Dehydration

        /// <summary>
        /// Self-interaction in which a dehydrated merm routes to a spot, collapses and loops until
        /// hydration rises above the threshold or the merm is marked to die. While it runs, it adds
        /// Rehydrate to the merm so other sims can help, and it blocks socials through
        /// IPreventSocialization.
        /// </summary>
        private sealed class Dehydrate : Interaction<Sim, Sim>, IPersistPostLoad, IPreventSocialization
        {
            #region Fields
            private bool mDehydratedToDeath; // Tells whether the Sim died while being in this interaction
            private bool mAddedRehydrateInteraction; // Tells whether or not we've added the Rehydrate interaction
            /// <summary>
            /// Invisible one-person jig the merm routes to; Cleanup destroys it.
            /// </summary>
            private SocialJigOnePerson mDehydratedJig;
            /// <summary>
            /// Set by Rehydrate when it begins; it blocks DieFromDehydration and makes IsDehydrated
            /// false.
            /// </summary>
            public bool IsBeingRehydrated;
            /// <summary>
            /// Set by DieFromDehydration; LoopDel turns it into a death exit unless hydration has
            /// already risen.
            /// </summary>
            public bool DiedFromTimeout;
            #endregion

            #region Definition
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, Sim, Dehydrate>
            {
                /// <summary>
                /// Actor and target are both the merm: the buff is read from the actor, and the
                /// mermaid, ghost and dying checks from the target.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // A mermaid only gets dehydrated when they have the buff, and 
                    // the interaction is run on a mermaid sim only.
                    if (!a.BuffManager.HasElement(BuffNames.MermaidDehydrated))
                    {
                        return false;
                    }

                    if (!target.SimDescription.IsMatureMermaid)
                    {
                        return false;
                    }

                    // Only if not dead though!
                    if (target.IsGhostOrHasGhostBuff)
                    {
                        return false;
                    }

                    if (target.IsDying())
                    {
                        return false;
                    }

                    return true;
                }
            }
            #endregion

            protected override bool Run()
            {
                // Without the jig, the interaction fails before doing anything else.
                mDehydratedJig = GlobalFunctions.CreateObjectOutOfWorld("mermDehydrate_jig", ProductVersion.EP10) as SocialJigOnePerson;

                if (mDehydratedJig == null)
                {
                    return false;
                }

                mDehydratedJig.RegisterParticipants(Actor, null);

                // Try to route a few times.
                int tries = 3;
                // tries is decremented at the top of each pass, and the loop continues while
                // routing fails and tries is at least 0, giving up to four jig placements (tries
                // 2, 1, 0, -1). On the second pass, if routing failed, the merm also plays a
                // reaction and moves 2 to 10 units away to try from a new spot.
                bool successfulRoute = false;

                do
                {
                    --tries;

                    Vector3 dehydratePosition = Actor.Position;
                    Vector3 dehydrateForward = Actor.ForwardVector;

                    if (GlobalFunctions.FindGoodLocationNearby(mDehydratedJig, ref dehydratePosition, ref dehydrateForward))
                    {
                        mDehydratedJig.SetPosition(dehydratePosition);
                        mDehydratedJig.SetForward(dehydrateForward);
                        mDehydratedJig.SetOpacity(0f, 0f);
                        mDehydratedJig.AddToWorld();

                        Route r = mDehydratedJig.RouteToJigA(Actor);
                        successfulRoute = Actor.DoRoute(r); // do route to it

                        // Stop trying if the interaction was asked to exit.
                        if (Actor.HasExitReason(ExitReason.Default))
                        {
                            break;
                        }

                        // Exit reasons left by the route are cleared before the next step.
                        Actor.ClearExitReasons();
                    }

                    // Try to route to a spot that's nearby if we failed again
                    if (successfulRoute == false && tries == 1)
                    {
                        Actor.PlayReaction(ReactionTypes.Hack, ReactionSpeed.ImmediateWithoutOverlay);

                        Route r = Actor.CreateRoute();
                        r.DoRouteFail = false;
                        r.PlanToPointRadialRange(Actor.Position, 2f, 10f); // route to it nearby.
                        Actor.DoRoute(r);

                        if (Actor.HasExitReason(ExitReason.Default))
                        {
                            break;
                        }

                        Actor.ClearExitReasons();
                    }

                }
                while (successfulRoute == false && tries >= 0);

                // When every attempt fails, hydration is set to the threshold and the interaction
                // ends with no collapse animation and no Rehydrate added.
                if (successfulRoute == false)
                {
                    // They're stranded, so skip straight to being rehydrated.
                    Actor.Motives.SetValue(CommodityKind.MermaidDermalHydration, OccultMermaid.kHydrationThresholdToRemoveDehydration);
                    return false;
                }

                // The flag is set before adding, so Cleanup and PersistPostLoad know Rehydrate has
                // to be removed or restored.
                mAddedRehydrateInteraction = true;
                Actor.AddInteraction(OccultMermaid.Rehydrate.Singleton);

                // Stops socializing with sim
                Actor.SimDescription.ShowSocialsOnSim = false;

                // IsDehydrated becomes true from this point, which is when Rehydrate's test can
                // pass.
                StandardEntry();

                BeginCommodityUpdates();

                Actor.LookAtManager.DisableLookAts();

                EnterStateMachine("MermaidDehydrate", "Enter", "x");

                AnimateSim("Dehydrate");

                EventTracker.SendEvent(EventTypeId.kMermaidDehydrated, Actor);

                // LoopDel runs on each tick until it adds Finished.
                bool success = DoLoop(ExitReason.Finished, LoopDel, mCurrentStateMachine);

                // The death or recovery animation is chosen from mDehydratedToDeath, which only
                // LoopDel sets.
                if (mDehydratedToDeath)
                {
                    AnimateSim("Die");
                }
                else
                {
                    AnimateSim("Rehydrate");
                }

                EndCommodityUpdates(success);

                StandardExit();

                AnimateSim("Exit");

                // Don't kill them unless they are currently able to die.
                if (mDehydratedToDeath && Actor.CanBeKilled())
                {
                    Actor.Kill(SimDescription.DeathType.MermaidDehydrated, null, false);
                }

                return success;
            }

            /// <summary>
            /// Runs however the interaction ends. Socials and the Rehydrate offer are restored only
            /// if Run got far enough to change them, and the jig is destroyed whenever it was
            /// created.
            /// </summary>
            public override void Cleanup()
            {
                if (mAddedRehydrateInteraction)
                {
                    Actor.SimDescription.ShowSocialsOnSim = true;
                    Actor.RemoveInteractionByType(Rehydrate.Singleton);
                }

                if (mDehydratedJig != null)
                {
                    mDehydratedJig.Destroy();
                    mDehydratedJig = null;
                }

                base.Cleanup();
            }

            /// <summary>
            /// Hydration above the threshold is checked first, so a merm that is both rehydrated
            /// and marked to die on the same tick recovers. With the default of -90, a merm at -100
            /// given +20 by Rehydrate reaches -80 and exits Finished on the next tick.
            /// </summary>
            private void LoopDel(StateMachineClient smc, InteractionInstance.LoopData data)
            {
                float merDermalHydration = Actor.Motives.GetValue(CommodityKind.MermaidDermalHydration);

                /* Check the motive to see if the merm is hydrated enough now */
                if (merDermalHydration > OccultMermaid.kHydrationThresholdToRemoveDehydration)
                {
                    Actor.AddExitReason(ExitReason.Finished);
                    return;
                }

                // Dying from another cause, or a timeout from DieFromDehydration, ends the loop
                // through the death branch.
                if (Actor.IsDying() || DiedFromTimeout)
                {
                    mDehydratedToDeath = true;
                    Actor.AddExitReason(ExitReason.Finished);
                }
            }

            // Dehydrated mermaids can't be socialized with.
            public bool SocializationAllowed(Sim simA, Sim simB)
            {
                return false;
            }

            /// <summary>
            /// Tooltip shown in place of socials; simB supplies the gender and the name for the
            /// string.
            /// </summary>
            public string GreyedOutTooltipText(Sim simA, Sim simB)
            {
                string loc = "Gameplay/Socializing/SocialInteractionA:CannotSocializeWithDehydratedMermaid";

                return Localization.LocalizeString(simB.IsFemale, loc, new object[] { simB.SimDescription });
            }

            // Restores the Rehydrate interaction after a load.
            public void PersistPostLoad()
            {
                if (mAddedRehydrateInteraction)
                {
                    Actor.AddInteraction(OccultMermaid.Rehydrate.Singleton);
                }
            }
        }

        /// <summary>
        /// Interaction another sim runs on a dehydrated merm to add hydration. When
        /// AskedToRehydrate is set, the actor may refuse based on traits and relationship, and a
        /// refusal costs liking.
        /// </summary>
        private sealed class Rehydrate : Interaction<Sim, Sim>
        {
            #region Constants
            /// <summary>
            /// Hydration added to the target on each accepted rehydration, 20 by default.
            /// </summary>
            [Tunable]
            [TunableComment("Range: positive floats. Amount of temperature added to frozen sim")]
            private static float kDermalHydrationAddedFromRehydrate = 20f;

            /// <summary>
            /// Minimum and maximum distance, in that order, for the radial route to the target.
            /// </summary>
            [Tunable]
            [TunableComment("Range: positive floats [min, max]. The min and max of radial route distance to the frozen sim.")]
            private static float[] kRouteDistanceMinMax = new float[2] { 0.5f, 1f };

            [TunableComment("If Asked To Rehydrate: If the Sim has any of these traits, they will always accept.")]
            [Tunable]
            private static TraitNames[] kAskedToRehydrateAcceptTraits = new TraitNames[2] { TraitNames.Good, TraitNames.Friendly };

            /// <summary>
            /// Compared with &lt;=: at a liking of -75 the actor refuses, while at -74 the actor
            /// helps unless the two are enemies or the actor has a reject trait.
            /// </summary>
            [TunableComment("If Asked To Rehydrate: If the Sim's LTR is <= to this value they will reject.")]
            [Tunable]
            private static int kAskedToRehydrateRejectLTR = -75;

            [Tunable]
            [TunableComment("If Asked To Rehydrate: If rejected, the LTR between Sims will be updated by this amount.")]
            private static int kAskedToRehydrateRejectLTRChange = -5;

            [Tunable]
            [TunableComment("If Asked To Rehydrate: If the Sim has any of these traits, they will reject.")]
            private static TraitNames[] kAskedToRehydrateRejectTraits = new TraitNames[2] { TraitNames.Evil, TraitNames.MeanSpirited };
            #endregion

            #region Fields
            /// <summary>
            /// Only when this is true are traits and relationship consulted; otherwise the actor
            /// always helps.
            /// </summary>
            public bool AskedToRehydrate;
            #endregion

            #region Definition
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, Sim, Rehydrate>
            {
                /// <summary>
                /// No self-rehydration; the target must be in Dehydrate past StandardEntry and not
                /// yet being rehydrated.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (a == target)
                    {
                        return false;
                    }

                    return OccultMermaid.IsDehydrated(target);
                }
            }
            #endregion

            protected override bool Run()
            {
                if (!Actor.RouteToObjectRadialRange(Target, kRouteDistanceMinMax[0], kRouteDistanceMinMax[1]))
                {
                    return false;
                }

                // Checked again after routing, because during the walk the merm may have
                // recovered, died or been taken over by another helper.
                if (!OccultMermaid.IsDehydrated(Target))
                {
                    return false;
                }

                StandardEntry();

                EnterStateMachine("MermaidRehydrate", "Enter", "x");

                BeginCommodityUpdates();

                bool rejected = false;

                // An accept trait overrides everything. Otherwise a reject trait refuses, and
                // without one, being enemies or liking at or below kAskedToRehydrateRejectLTR
                // refuses. A pair with no relationship is accepted.
                if (AskedToRehydrate && !Actor.TraitManager.HasAnyElement(kAskedToRehydrateAcceptTraits))
                {
                    if (Actor.TraitManager.HasAnyElement(kAskedToRehydrateRejectTraits))
                    {
                        rejected = true;
                    }
                    else
                    {
                        Relationship rel = Relationship.Get(Actor, Target, false);
                        if (rel != null)
                        {
                            if (rel.AreEnemies() || rel.LTR.Liking <= kAskedToRehydrateRejectLTR)
                            {
                                rejected = true;
                            }
                        }
                    }
                }

                if (rejected)
                {
                    ThoughtBalloonManager.BalloonData actorBalloon = new ThoughtBalloonManager.BalloonData(Target.GetThumbnailKey());
                    actorBalloon.BalloonType = ThoughtBalloonTypes.kThoughtBalloon;
                    actorBalloon.LowAxis = ThoughtBalloonAxis.kDislike;
                    actorBalloon.Duration = ThoughtBalloonDuration.Short;
                    actorBalloon.mPriority = ThoughtBalloonPriority.High;
                    Actor.ThoughtBalloonManager.ShowBalloon(actorBalloon);

                    AnimateSim("Rehydrate Reject");

                    ThoughtBalloonManager.BalloonData targetBalloon = new ThoughtBalloonManager.BalloonData(Actor.GetThumbnailKey());
                    targetBalloon.BalloonType = ThoughtBalloonTypes.kThoughtBalloon;
                    targetBalloon.LowAxis = ThoughtBalloonAxis.kDislike;
                    targetBalloon.Duration = ThoughtBalloonDuration.Short;
                    Target.ThoughtBalloonManager.ShowBalloon(targetBalloon);

                    // Fetched with true here, unlike the lookup above, before liking drops by
                    // kAskedToRehydrateRejectLTRChange, 5 by default.
                    Relationship rel = Relationship.Get(Actor, Target, true);
                    rel.LTR.UpdateLiking(kAskedToRehydrateRejectLTRChange);

                    EventTracker.SendEvent(EventTypeId.kDeniedThawing, Target, Actor);
                }
                else
                {
                    // Marking the running Dehydrate stops DieFromDehydration from ending it in
                    // death and makes IsDehydrated false, so a second helper's test no longer
                    // passes.
                    OccultMermaid.Dehydrate dehydrate = Target.CurrentInteraction as OccultMermaid.Dehydrate;
                    if (dehydrate != null)
                    {
                        dehydrate.IsBeingRehydrated = true;
                    }

                    AnimateSim("Rehydrate");

                    // Raises the target's hydration; Dehydrate.LoopDel ends the collapse once
                    // hydration is above the threshold.
                    Target.Motives.ChangeValue(CommodityKind.MermaidDermalHydration, kDermalHydrationAddedFromRehydrate);
                }

                EndCommodityUpdates(true);

                AnimateSim("Exit");

                StandardExit();

                return true;
            }
        }

		/// <summary>
		/// Always cancels the previous alarm before scheduling a new one kTimeUntilDivingDeficiency
		/// hours ahead, with AlarmType.AlwaysPersisted.
		/// </summary>
		private void BeginDivingDeficiencyAlarm()
		{
			StopDivingDeficiencyAlarm();

			this.mDivingDeficiencyAlarm = AlarmManager.Global.AddAlarm(kTimeUntilDivingDeficiency, TimeUnit.Hours, AddDivingDeficiencyBuff, "Diving Deficiency Buff Alarm for Mermaids", AlarmType.AlwaysPersisted, null);
		}

		/// <summary>
		/// Does nothing when no alarm is pending; after a removal it resets the handle to
		/// kInvalidHandle.
		/// </summary>
		private void StopDivingDeficiencyAlarm()
		{
			if (this.mDivingDeficiencyAlarm != AlarmHandle.kInvalidHandle)
			{
				AlarmManager.Global.RemoveAlarm(this.mDivingDeficiencyAlarm);
				this.mDivingDeficiencyAlarm = AlarmHandle.kInvalidHandle;
			}
		}

		/// <summary>
		/// Alarm callback. Without a stored description or a live sim it does nothing. Otherwise it
		/// clears the handle and adds DivingDeficiency, and no new countdown starts until
		/// SatsifyDivingDeficiency or SetupSimHandlers begins one.
		/// </summary>
		private void AddDivingDeficiencyBuff()
		{
			if (mSimDescription != null)
			{
				Sim sim = this.mSimDescription.CreatedSim;
				if (sim != null)
				{
					StopDivingDeficiencyAlarm();

					sim.BuffManager.AddElement(BuffNames.DivingDeficiency, Origin.FromNotDiving);
				}
			}
		}

		/// <summary>
		/// Clears DivingDeficiency, AdaptingToLand and DryingUp, then restarts the full countdown.
		/// A sim without the mermaid occult is left untouched.
		/// </summary>
		public static void SatsifyDivingDeficiency(Sim mermaid)
		{
			OccultMermaid mermaidInfo = mermaid.OccultManager.GetOccultType(OccultTypes.Mermaid) as OccultMermaid;

			if (mermaidInfo != null)
			{
				OccultMermaid.RemoveDivingDeficiencyBuffs(mermaid);

				// Restart the alarm to begin this cycle again.
				mermaidInfo.BeginDivingDeficiencyAlarm();
			}
		}

		private static void RemoveDivingDeficiencyBuffs(Sim mermaid)
		{
			BuffManager bm = mermaid.BuffManager;

			bm.RemoveElement(BuffNames.DivingDeficiency);
			bm.RemoveElement(BuffNames.AdaptingToLand);
			bm.RemoveElement(BuffNames.DryingUp);
		}
		#endregion

		#region Mermaid Eat Interactions
		/// <summary>
		/// This class defines the MermaidEatFromFishContainer interaction; eats a fish from the
		/// inventory of a tank.
		/// </summary>
		public sealed class MermaidEatFromFishContainer : Interaction<Sim, IFishContainer>
		{
            #region Definition
            /// <summary>
            /// Container-level entry; the eating itself is done by MermaidEat.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, IFishContainer, MermaidEatFromFishContainer>
            {
                protected override string GetInteractionName(Sim actor, IFishContainer target, InteractionObjectPair iop)
                {
                    return Localization.LocalizeString("Gameplay/Objects/Fishing/Fish/MermaidEat:InteractionName", new object[0]);
                }

                protected override bool Test(Sim actor, IFishContainer target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                /// <summary>
                /// With no fish, nothing is offered. With one fish, the eat interaction targets
                /// that fish directly and the picker is skipped. With more, the base adds this
                /// container interaction, whose picker lists each fish.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, IFishContainer target, List<InteractionObjectPair> results)
                {
                    Fish[] containedFish = target.GetContainedRealFish();
                    if (containedFish == null || containedFish.Length == 0)
                    {
                        return;
                    }

                    if (containedFish.Length == 1)
                    {
                        // If only one fish, eat it directly
                        results.Add(new InteractionObjectPair(new MermaidEat.Definition(target), containedFish[0]));
                    }
                    else
                    {
                        base.AddInteractions(iop, actor, target, results);
                    }
                }

                /// <summary>
                /// Builds one selectable row per contained fish, shown by thumbnail and name or
                /// species; a null fish list leaves the picker empty with no header.
                /// </summary>
                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<TabInfo> listObjs, out List<HeaderInfo> headers, out int NumSelectableRows)
                {
                    NumSelectableRows = 1;
                    headers = new List<HeaderInfo>();
                    listObjs = new List<TabInfo>();

                    IFishContainer fishContainerTarget = parameters.Target as IFishContainer;

                    Fish[] fishList = fishContainerTarget.GetContainedRealFish();

                    if (fishList == null)
                    {
                        return;
                    }

                    string name = null;
                    string description = null;
                    headers.Add(new HeaderInfo(name, description));

                    List<RowInfo> rows = new List<RowInfo>();

                    foreach (Fish current in fishList)
                    {
                        List<ColumnInfo> columns = new List<ColumnInfo>();
                        columns.Add(new ThumbAndTextColumn(current.GetThumbnailKey(), current.GetNameOrSpecies()));

                        RowInfo row = new RowInfo(current, columns);
                        rows.Add(row);
                    }

                    TabInfo tab = new TabInfo("Coupon", "Minor Goons", rows);
                    listObjs.Add(tab);
                }
            }
            #endregion

            /// <summary>
            /// Hands the chosen fish to MermaidEat as a continuation, with a Definition that
            /// remembers this container so the fish is moved into the inventory through the
            /// container.
            /// </summary>
            protected override bool Run()
            {
                Fish fish = GetSelectedObject() as Fish;
                if (fish == null)
                {
                    return false;
                }

                return Actor.InteractionQueue.TryPushAsContinuation(this, new MermaidEat.Definition(Target), fish);
            }
		}

		/// <summary>
		/// This class defines the MermaidEat interaction; eats a fish.
		/// </summary>
		public sealed class MermaidEat : Interaction<Sim, Fish>
		{
            #region Definition
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// FishContainer stays null when the fish is eaten loose rather than taken from a tank.
            /// </summary>
            public sealed class Definition : InteractionDefinition<Sim, Fish, MermaidEat>, IScubaDivingInteractionDefinition
            {
                #region Fields
                public IFishContainer FishContainer;
                #endregion

                #region Constructors
                public Definition() { }

                // Create for use when selecting from a tank.
                public Definition(IFishContainer container)
                {
                    FishContainer = container;
                }
                #endregion

                #region InteractionDefinition overrides
                protected override string GetInteractionName(Sim actor, Fish target, InteractionObjectPair iop)
                {
                    return Localization.LocalizeString("Gameplay/Objects/Decorations/FishBowlBase:Eat", new object[] { target.GetNameOrSpecies() });
                }

                protected override bool Test(Sim actor, Fish target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {

                    return true;
                }
                #endregion
            }
            #endregion

            /// <summary>
            /// Moves the fish into the actor's inventory first: through the pet put-in-inventory
            /// interaction for a loose fish, or through the container's own definition otherwise.
            /// If that definition is missing or the move fails, nothing is eaten.
            /// </summary>
            protected override bool Run()
            {
                Definition definition = InteractionDefinition as Definition;

                InteractionInstance putInInventory = null;

                if (definition.FishContainer == null)
                {
                    putInInventory = InteractionUtil.CreateInstance(GetInteractionParameters(), CatHuntingComponent.PetPutInInventory.Singleton, Target);
                }
                else
                {
                    InteractionDefinition putDefinition = definition.FishContainer.GetPutFishInInventoryDefinition(Target);
                    if (putDefinition == null)
                    {
                        return false;
                    }

                    putInInventory = InteractionUtil.CreateInstance(GetInteractionParameters(), putDefinition, definition.FishContainer);
                }

                if (!putInInventory.RunInteraction())
                {
                    return false;
                }

                return RunFromInventory();
            }

            /// <summary>
            /// Removes the fish from the inventory before StandardEntry; when that fails, the
            /// interaction exits with FailedToRemoveFromInventory.
            /// </summary>
            protected override bool RunFromInventory()
            {
                if (!Actor.Inventory.TryToRemove(Target))
                {
                    Actor.AddExitReason(ExitReason.FailedToRemoveFromInventory);
                    return false;
                }

                StandardEntry();

                bool ingredientState;
                Target.PreEatIngredient(Actor, out ingredientState);

                AddMotiveArrow(CommodityKind.Hunger, true);

                // Once eating starts, the player cannot cancel it.
                CancellableByPlayer = false;

                bool isDiving = false;
                bool isSitting = false;
                bool isBarstool = false;
                IGameObject seat = null;
                string sitTemplateSuffix = string.Empty;

                // Sitting takes priority over diving. The state machine gets the posture flags,
                // the seat as the barstool actor and the seat's IK suffix, with empty defaults
                // when the merm is standing.
                Posture posture = Actor.Posture;
                SittingPosture sitting = posture as SittingPosture;
                if (sitting != null)
                {
                    isSitting = true;
                    isBarstool = sitting.Container is IChairBarStool;
                    seat = sitting.Container;
                    sitTemplateSuffix = sitting.Part.Target.IKSuffix;
                }
                else if (posture.Satisfies(CommodityKind.ScubaDiving, Actor))
                {
                    isDiving = true;
                }

                Actor.LookAtManager.DisableLookAts();

                EnterStateMachine("MermaidEatFish", "Enter", "x");
                SetParameter("isDiving", isDiving);
                SetParameter("isSitting", isSitting);
                SetParameter("isBarstool", isBarstool);
                SetActor("barstool", seat);
                SetParameter("sitTemplateSuffix", sitTemplateSuffix);

                BeginCommodityUpdates();
                AnimateSim("Eat");
                EndCommodityUpdates(true);

                AnimateSim("Exit");

                StandardExit();

                // Flat hunger gain after the animation, from kHungerMotiveFromEatingFish.
                Actor.Motives.ChangeValue(CommodityKind.Hunger, OccultMermaid.kHungerMotiveFromEatingFish);

                Target.PostEatIngredient(Actor, ingredientState);

                return true;
            }

            public override void Cleanup()
            {
                // The fish is destroyed only if StandardEntry ran, that is after it was removed
                // from the inventory; an earlier failure leaves the fish in place.
                if (StandardEntryCalled)
                {
                    DestroyObject(Target);
                    Actor.LookAtManager.EnableLookAts();
                }

                base.Cleanup();
            }
		}

		/// <summary>
		/// This class defines the SummonShark interaction; a Mean Mermaid can summon/call a shark.
		/// </summary>
		public sealed class SummonShark : Interaction<Sim, Sim>
		{
			#region Constants
			/// <summary>
			/// A new shark is spawned only while the lot holds fewer than this many MarineLifeBase
			/// objects; at 10 or more, an existing one is used instead.
			/// </summary>
			[Tunable]
			[TunableComment("Maximum number of sharks that can exist on the lot before summoning becomes ineffective")]
			private static int kMaxSharksOnLot = 10;

			/// <summary>
			/// Compared on squared distances, so 20 becomes 400.
			/// </summary>
			[Tunable]
			[TunableComment("Maximum distance in which to use an existing shark when summoning")]
			private static float kMaxDistanceForExistingShark = 20f;
			#endregion

			#region Fields
			/// <summary>
			/// This is the species that was chosen to be summoned
			/// </summary>
			public MarineLifeSpecies mSpeciesToSpawn;

			/// <summary>
			/// This is the shark object to run the interaction on
			/// </summary>
			public MarineLifeBase mMarineLifeObject;
			#endregion

			#region Definition
			public static readonly InteractionDefinition Singleton = new Definition();

			private sealed class Definition : InteractionDefinition<Sim, Sim, SummonShark>, IScubaDivingInteractionDefinition
			{
				/// <summary>
				/// Self-interaction for a merm in the ScubaDiving posture with a mean trait.
				/// </summary>
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if ((a == target) && (a.Posture is ScubaDiving) && a.TraitManager.HasAnyElement(OccultMermaid.kMeanMermTraits))
					{
						return true;
					}

					return false;
				}

				protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
				{
					return OccultMermaid.LocalizeString("SummonShark");
				}
			}
			#endregion

			public SummonShark()
			{
			}

			protected override bool Run()
			{
				// The array is taken before spawning, so a freshly spawned shark is never in it.
				MarineLifeBase[] sharksOnLot = Actor.LotCurrent.GetObjects<MarineLifeBase>();

				int numSharks = sharksOnLot.Length;

				mMarineLifeObject = null;

				if (numSharks < kMaxSharksOnLot)
				{
					// None means a random shark; any other species is made as given.
					if (mSpeciesToSpawn == MarineLifeSpecies.None)
					{
						mMarineLifeObject = MarineLifeBase.MakeRandomShark();
					}
					else
					{
						mMarineLifeObject = MarineLifeBase.Make(mSpeciesToSpawn);
					}

					if (mMarineLifeObject == null)
					{
						return false;
					}

					mMarineLifeObject.mSpawnerParent = null;

					bool wasPlaced = mMarineLifeObject.TryToPlaceAndFadeIn(Actor);
					if (wasPlaced == false)
					{
						// A shark that cannot be placed is destroyed, and the search below takes
						// over.
						mMarineLifeObject.Destroy();
						mMarineLifeObject = null;
					}
					else
					{
						mMarineLifeObject.RequestState(MarineLifeStateType.Normal);
					}
				}

				// Fallback: the nearest existing marine life object within
				// kMaxDistanceForExistingShark. For example, objects 12 and 18 away give 144 and
				// 324, both under 400, and the one at 12 wins.
				if (mMarineLifeObject == null)
				{
					MarineLifeBase closestSharkSoFar = null;

					float closestDistanceSqr = 0;

					float kDistanceBeforeReactionForSq = kMaxDistanceForExistingShark * kMaxDistanceForExistingShark;

					foreach (MarineLifeBase shark in sharksOnLot)
					{
						Vector3 distanceAway = shark.Position - Actor.Position;

						float sqDistance = distanceAway.LengthSqr();

						if (sqDistance < kDistanceBeforeReactionForSq)
						{
							if ((closestSharkSoFar == null) || (sqDistance < closestDistanceSqr))
							{
								closestDistanceSqr = sqDistance;
								closestSharkSoFar = shark;
							}
						}
					}

					mMarineLifeObject = closestSharkSoFar;
				}

				// With no spawned shark and none near enough, the interaction fails before any
				// animation.
				if (mMarineLifeObject == null)
				{
					return false;
				}

				StandardEntry();
				EnterStateMachine("MermaidSummonShark", "Enter", "x");
				AnimateSim("Summon");
				AnimateSim("Exit");

				// A shark already investigating is left alone; any other is sent to investigate
				// the summoner.
				if (mMarineLifeObject.CurrentStateType != MarineLifeStateType.Investigate)
				{
					mMarineLifeObject.RequestState(MarineLifeStateType.Investigate, Actor.SimDescription);
					mMarineLifeObject.CancelCurrentState();
				}

				StandardExit();
				return true;
			}
		}
		#endregion
		#region RemoveMermaidWithVortex Interaction
		/// <summary>
		/// Solo interaction that turns a mermaid back into a human under a vortex animation, then
		/// removes the occult. Tail and scales are removed while the vortex covers the sim, so
		/// OnRemoval, running while this is the current interaction, skips its own scale removal.
		/// </summary>
		private sealed class RemoveMermaidWithVortex : Interaction<Sim, Sim>
		{
            #region Constants
            /// <summary>
            /// Upper bound on loop lifetime while waiting for the delayed outfit switch; past it,
            /// the loop exits with CanceledByScript and the occult is removed anyway.
            /// </summary>
            private const float kOutfitChangeTimeOut = 360f;
            #endregion

            #region Fields
            private bool mOutfitIsReady;
            #endregion

            #region Definition
            public static readonly ISoloInteractionDefinition Singleton = new Definition();

            private sealed class Definition : SoloSimInteractionDefinition<RemoveMermaidWithVortex>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a.SimDescription.IsMermaid;
                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return OccultMermaid.LocalizeString("RemoveMermaidWithVortex", new object[0]);
                }
            }
            #endregion
            public RemoveMermaidWithVortex()
			{
			}

			protected override bool Run()
			{
				StandardEntry();

				CancellableByPlayer = false;

				// While the vortex is covering the character, remove the tail and scales.
				OccultMermaid.RemoveTailOutfit(Actor.SimDescription);
				Actor.SimDescription.RemoveBodyTypeFromAllOutfits(BodyTypes.Tail);
				
				BeginCommodityUpdates();

				EnterStateMachine("MermaidTransform", "Enter", "x");

				AnimateSim("Enter");

				AnimateSim("TransformToHuman");

				mOutfitIsReady = false;
				// The flag is reset before the delayed switch, so only OnOutfitSwitchComplete can
				// set it.
				Actor.SwitchToOutfitDelayed(Actor.CurrentOutfitCategory, OnOutfitSwitchComplete);
				DoLoop(ExitReason.Finished | ExitReason.CanceledByScript, LoopForOutfit, mCurrentStateMachine);

				// Reached on either loop exit, so the occult is removed whether or not the outfit
				// switch finished.
				Actor.OccultManager.RemoveOccultType(OccultTypes.Mermaid);

				AnimateSim("Exit");

                string txtMessage = OccultMermaid.LocalizeString(Actor.IsFemale, "CuredMermaidTNS", new object[] { Actor });

				Actor.ShowTNSIfSelectable(txtMessage, Sims3.UI.StyledNotification.NotificationStyle.kGameMessagePositive, Actor.ObjectId, ObjectGuid.InvalidObjectGuid);

				EndCommodityUpdates(true);

				StandardExit();

				return true;
			}
			
            /// <summary>
            /// Checks the timeout before the ready flag; both can add an exit reason on the same
            /// tick.
            /// </summary>
            public void LoopForOutfit(StateMachineClient smc, InteractionInstance.LoopData loopData)
            {
                if (loopData.mLifeTime > kOutfitChangeTimeOut)
                {
                    Actor.AddExitReason(ExitReason.CanceledByScript);
                }

                if (mOutfitIsReady)
                {
                    Actor.AddExitReason(ExitReason.Finished);
                }
            }

            /// <summary>
            /// Adds Finished itself as well as setting the flag, so the loop can end even before
            /// LoopForOutfit runs again.
            /// </summary>
            private void OnOutfitSwitchComplete()
            {
                Actor.AddExitReason(ExitReason.Finished);
                mOutfitIsReady = true;
            }
        }
		#endregion
		#region SignalMermaid

		/// <summary>
		/// Lets a sim call a known townie mermaid over. The merm is instantiated off-screen if
		/// needed, the actor routes to a jig and plays the signal, a notification names both sims,
		/// and the merm is given a GoHere to the actor's position.
		/// </summary>
		public sealed class SignalMermaid : Interaction<Sim, Sim>, ICannotStartInPool
		{
			#region Definition
			/// <summary>
			/// Self form, which offers a picker of known merms.
			/// </summary>
			public static readonly ISoloInteractionDefinition SelfSingleton = new SelfDefinition();

			/// <summary>
			/// Form bound to one target description.
			/// </summary>
			public static readonly InteractionDefinition Singleton = new Definition();

			private sealed class SelfDefinition : SoloSimInteractionDefinition<SignalMermaid>
			{
				protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
				{
					return OccultMermaid.LocalizeString("SignalMermaid") + Localization.Ellipsis;
				}

				/// <summary>
				/// Available only when at least one known merm exists, because GetKnownMerms
				/// returns null rather than an empty list.
				/// </summary>
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return GetKnownMerms(a) != null;
				}

				public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<TabInfo> listObjs, out List<HeaderInfo> headers, out int NumSelectableRows)
				{
					Sim actor = parameters.Actor as Sim;

					NumSelectableRows = 1;

					PopulateSimPicker(ref parameters, out listObjs, out headers, GetKnownMerms(actor), false);
				}

				/// <summary>
				/// Get a list of all Merms known to the given sim, that are grown up townies.
				/// </summary>
				private List<SimDescription> GetKnownMerms(Sim actor)
				{
					// Walks the actor's relationships, taking whichever side is not the actor, and
					// keeps only mature mermaid townies. The list is created lazily, so null means
					// none were found.
					List<SimDescription> result = null;
					SimDescription actorSimDesc = actor.SimDescription;

					foreach(Relationship rel in Relationship.Get(actor))
					{
						SimDescription otherSimDesc = rel.SimDescriptionB;
						if (otherSimDesc == actorSimDesc)
						{
							otherSimDesc = rel.SimDescriptionA;
						}

						if (otherSimDesc.IsMatureMermaid && otherSimDesc.IsTownie)
						{
							if (result == null)
							{
								result = new List<SimDescription>();
							}
							result.Add(otherSimDesc);
						}
					}

					return result;
				}
			}

			public sealed class Definition : InteractionDefinition<Sim, Sim, SignalMermaid>
			{
				public SimDescription mTargetSimDesc;

				public Definition()
				{
				}

				public Definition(SimDescription simDesc)
				{
					this.mTargetSimDesc = simDesc;
				}

				protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
				{
					return OccultMermaid.LocalizeString("SignalMermaid");
				}

				/// <summary>
				/// Needs a stored description of a mature townie merm, and the actor must not be
				/// swimming in a pool.
				/// </summary>
				protected override bool Test(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (this.mTargetSimDesc == null)
					{ 
						return false;
					}

					if (actor.Posture is SwimmingInPool)
					{
						return false;
					}

					if (this.mTargetSimDesc.IsMatureMermaid == false)
					{
						return false;
					}

					if (this.mTargetSimDesc.IsTownie == false)
					{
						return false;
					}

					return true;
				}
			}
			#endregion

			private SocialJigOnePerson mJig;

			public SignalMermaid()
			{
			}

			protected override bool Run()
			{
				SimDescription mermDesc = null;

				// The self form reads the merm picked in the menu; the other form reads it from
				// its definition.
				if (this.InteractionDefinition is SelfDefinition)
				{
					mermDesc = GetSelectedObject() as SimDescription;
				}
				else
				{
					Definition definition = this.InteractionDefinition as Definition;
					mermDesc = definition.mTargetSimDesc;
				}


				if (mermDesc == null)
				{ 
					return false;
				}

				// From here on, every failure calls StandardExit(false) before returning false.
				StandardEntry();

				Sim mermaid = mermDesc.CreatedSim;
				if (mermaid == null)
				{
					// A merm without a sim is instantiated off-screen on the actor's current lot.
					mermaid = mermDesc.InstantiateOffScreen(Actor.LotCurrent);
				}

				if (mermaid == null)
				{
					base.StandardExit(false);

					return false;
				}

				mJig = SocialJigOnePerson.CreateOutOfWorld();
				if (mJig == null)
				{
					base.StandardExit(false);

					return false;
				}

				mJig.RegisterParticipants(Actor, null); // Only register the signalling Sim.
				Vector3 position = Actor.Position;
				Vector3 forward = Actor.ForwardVector;

				if (GlobalFunctions.FindGoodLocationNearby(mJig, ref position, ref forward) == false)
				{
					base.StandardExit(false);

					return false;
				}

				mJig.SetPosition(position);
				mJig.SetForward(forward);
				mJig.SetOpacity(0f, 0f);
				mJig.AddToWorld();

				Route rSignal = mJig.RouteToJigA(Actor);
				bool result = Actor.DoRoute(rSignal);
				if (result == false)
				{
					base.StandardExit(false);

					return false;
				}

				BeginCommodityUpdates();

				EnterStateMachine("SignalMermaid", "Enter", "x");
				AnimateSim("SignalMerm");
				AnimateSim("Exit");

				EndCommodityUpdates(true);

				// One gender flag per name in the string, actor first and then the merm, matching
				// the parameter order.
				bool[] genders  = new bool[]{Actor.IsFemale, mermaid.IsFemale};
                string txtMessage = OccultMermaid.LocalizeString(genders, "SignalMermaidTNS", new object[] { Actor, mermaid });

                base.Actor.ShowTNSIfSelectable(txtMessage, Sims3.UI.StyledNotification.NotificationStyle.kGameMessagePositive, Actor.ObjectId, mermaid.ObjectId);

				// The merm walks to the actor's position as it stands after the animation, with
				// this interaction's priority and autonomy.
				Terrain.GoHere gh = Terrain.GoHere.GetSingleton(mermaid, Actor.Position).CreateInstance(Terrain.Singleton, mermaid, GetPriority(), Autonomous, CancellableByPlayer) as Terrain.GoHere;
				gh.SetDestination(Actor.Position, false);
                mermaid.InteractionQueue.Add(gh);

				StandardExit(true);
				return true;
			}

			/// <summary>
			/// Destroys the jig on every exit path, including failures after it was created.
			/// </summary>
			public override void Cleanup()
			{
				if (mJig != null)
				{
					mJig.Destroy();
					mJig = null;
				}

				base.Cleanup();
			}
		}
		#endregion // SignalMermaid

		#region ShowHiddenCay
		/// <summary>
		/// Run by a mermaid to lead a follower to a lot whose discovery type is MermaidsSecret. It
		/// waits for both sims to surface if they came from underwater, starts a grouping and a
		/// go-here-with to the lot, and while walking polls whether the follower is close enough to
		/// discover it. Cleanup discovers the lot on every exit.
		/// </summary>
		public class ShowHiddenCay : Interaction<Sim, Lot>
		{
			#region Constants
			/// <summary>
			/// Poll interval, in sim minutes, of the repeating discovery alarm.
			/// </summary>
			[Tunable]
			[TunableComment("How frequent to poll if the Sims are close enough to reveal the hiden cay.")]
			private static float kAlarmRepeatLength = 5f;

			/// <summary>
			/// Distance from the lot boundary below which the follower discovers the lot; compared
			/// with &lt;, so exactly 200 does not count.
			/// </summary>
			[TunableComment("How close the Sims have to be before revealing the Cay.")]
			[Tunable]
			private static float kDiscoveryDistance = 200f;

			/// <summary>
			/// Minutes Run waits for both sims to surface; running out makes Run fail.
			/// </summary>
			[Tunable]
			[TunableComment("Time to wait for all Sims to surface from scuba diving before heading out to the Island or not in the case one does not surface.- should not need tuning")]
			private static int kSurfaceWaitTime = 30;

			/// <summary>
			/// Exposed read-only through MinLTRToBeShownTheWay.
			/// </summary>
			[Tunable]
			[TunableComment("The min LTR for the mermaid to show the Sim the way to the Island")]
			private static int kMinLTRToBeShownTheWay = 10;

			public static int MinLTRToBeShownTheWay
			{
				get
				{
					return OccultMermaid.ShowHiddenCay.kMinLTRToBeShownTheWay;
				}
			}
			#endregion

			#region Fields
			/// <summary>
			/// Handle of the repeating discovery alarm, or kInvalidHandle when none is running;
			/// AddDiscoveryAlarm and RemoveDiscoveryAlarm both rely on that value.
			/// </summary>
			private AlarmHandle mDiscoveryCallback = AlarmHandle.kInvalidHandle;

			private Sim mFollower;

			private bool mFromUnderWater;
			#endregion

			#region Definition
			public class Definition : InteractionDefinition<Sim, Lot, OccultMermaid.ShowHiddenCay>
			{
                #region Fields
                public Sim Follower;
				public bool FromUnderWater;
                #endregion

				#region Constructors
				/// <summary>
				/// Parameterless form; real instances come from the two-argument constructor.
				/// </summary>
				private Definition()
				{ }

				/// <summary>
				/// Constructs a new ShowHiddenCay Definintion.
				/// </summary>
				/// <param name="follower">Who the Mermaid will be leading to the Lot.</param>
				/// <param name="underWater">Whether or not the Sim getting showed the way is underwater or not.</param>
				public Definition(Sim follower, bool underWater)
				{
					Follower = follower;
					FromUnderWater = underWater;
				}
				#endregion

				/// <summary>
				/// Only lots marked as a MermaidsSecret discovery pass; the follower and the
				/// underwater flag are not checked here.
				/// </summary>
				protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					UnchartedIslandMarker.DiscoveryType type;
					if (!UnchartedIslandMarker.TryToGetDiscoverTypeForLot(target, out type) || type != UnchartedIslandMarker.DiscoveryType.MermaidsSecret)
					{
						return false;
					}

					return true;
				}
			}
			#endregion

			public ShowHiddenCay()
			{
			}

			/// <summary>
			/// Copies the follower and the underwater flag from the definition, so Run and the
			/// alarm callback can use them.
			/// </summary>
			public override void Init(ref InteractionInstanceParameters parameters)
			{
				base.Init(ref parameters);

				OccultMermaid.ShowHiddenCay.Definition d = parameters.InteractionDefinition as OccultMermaid.ShowHiddenCay.Definition;
				mFollower = d.Follower;
				mFromUnderWater = d.FromUnderWater;
			}

			protected override bool Run()
			{
				// Wait for both Sims to surface first.
				if (mFromUnderWater)
				{
					bool canRun = false;

					Sims3.Gameplay.Utilities.DateAndTime currTimeSinceCreation = SimClock.CurrentTime();
					// Polls until neither sim is in the ScubaDiving posture nor has EndScubaDive
					// queued; each pass idles the actor's posture and sleeps 3 before looking
					// again.
					while (SimClock.ElapsedTime(TimeUnit.Minutes, currTimeSinceCreation) < OccultMermaid.ShowHiddenCay.kSurfaceWaitTime)
					{
						bool actorUnderwater = (Actor.Posture is ScubaDiving);
						bool followerUnderwater = (mFollower.Posture is ScubaDiving);

						if (Actor.InteractionQueue.HasInteractionOfType(EndScubaDive.Singleton) == false
							&& mFollower.InteractionQueue.HasInteractionOfType(EndScubaDive.Singleton) == false
							&& actorUnderwater == false
							&& followerUnderwater == false)
						{
							canRun = true;
							break;
						}

						Actor.Posture.Idle();
						Simulator.Sleep(3);
					}

					if (!canRun)
					{
						return false;
					}

				}

				Route route = base.Actor.CreateRoute();
				route.SetOption2(Route.RouteOption2.DropAdjacencyRequirement, false);

				// Plans a route to the lot to learn whether it is reachable and where it ends;
				// GoHereWith does the walk itself, towards that end point.
				RoutePlanResult lotPath = base.Target.PlanToLotEx(route);
				if (lotPath.Succeeded())
				{
					// The follower is grouped with the actor and also named in SelectedObjects, so
					// GoHereWith brings them along.
					GroupingSituation.StartGroupingSituation(Actor, mFollower, false);

					Terrain.GoHereWith goi = Terrain.GoHereWith.Singleton.CreateInstance(Terrain.Singleton, Actor, new InteractionPriority(InteractionPriorityLevel.High), Autonomous, false) as Terrain.GoHereWith;

					// 1. goi.SelectedObjects
					List<object> selObj = new List<object>();
					selObj.Add(mFollower);
					goi.SelectedObjects = selObj;

					// 2. goi.SetDestination
					Vector3 dest = route.GetDestPoint();
					goi.SetDestination(dest, Terrain.GoHere.DestinationType.OnTerrain);

					// 3. goi.Hit
					goi.Hit = InteractionInstance.CreateFakeGameObjectHit(dest);

					// The alarm lives only for the walk: it is added right before RunInteraction
					// and removed right after, whatever the result.
					AddDiscoveryAlarm();

					bool result = goi.RunInteraction();

					RemoveDiscoveryAlarm();

					return result;
				}

				return false;
			}

			/// <summary>
			/// Clean up and discover the Uncharted Marker on the Island.
			/// </summary>
			public override void Cleanup()
			{
				// Discovery happens on every exit, whether or not the lot was reached;
				// DiscoverIsland also clears any alarm still pending.
				DiscoverIsland();
				base.Cleanup();
			}

			/// <summary>
			/// Discover the Uncharted Marker on Island if distance of followed Sim from lot is within
			/// kDiscoveryDistance
			/// </summary>
			private void DiscoveryAlarmCallback()
			{
				// Distance is measured from the follower, not from the mermaid.
				if (Target.GetDistanceToLotBoundary(mFollower.Position) < kDiscoveryDistance)
				{
					DiscoverIsland();
				}
			}

			private void DiscoverIsland()
			{
				RemoveDiscoveryAlarm();

				global::Sims3.Gameplay.Objects.Island.UnchartedIslandMarker.DiscoverLot(mFollower, Target, global::Sims3.Gameplay.Objects.Island.UnchartedIslandMarker.DiscoveryType.MermaidsSecret);
			}

			private void AddDiscoveryAlarm()
			{
				// Guarded so that a second call does not create a second alarm.
				if (mDiscoveryCallback == AlarmHandle.kInvalidHandle)
				{

					mDiscoveryCallback = mFollower.AddAlarmRepeating(kAlarmRepeatLength, TimeUnit.Minutes, DiscoveryAlarmCallback, "Mermaid Show Hidden Cay", AlarmType.DeleteOnReset);
				}
			}

			private void RemoveDiscoveryAlarm()
			{
				// Clears the handle, so AddDiscoveryAlarm can start a new alarm later.
				if (mDiscoveryCallback != AlarmHandle.kInvalidHandle)
				{
					Actor.RemoveAlarm(mDiscoveryCallback);
					mDiscoveryCallback = AlarmHandle.kInvalidHandle;
				}
			}
		}
		#endregion // ShowHiddenCay
	}
}

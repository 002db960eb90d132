/*
 * Tracks which outfit the sim wears as a category plus an index into its SimDescription's outfits,
 * with a hashed key when the category is Special. Callers can change the outfit at once, with a
 * spin through SwitchOutfitHelper, delayed behind a callback, or by queueing a ChangeClothes
 * interaction. Nearly every path ends in SetCurrentOutfit, which clamps the index, records the
 * previous slot and pushes the outfit to the game object through UpdateOutfitInfo.
 * GetOutfitForClothingChange and GetCategoryAndIndexToUse turn a reason for changing into a
 * category and an index. The file also keeps skin coloration requests and an accumulating body
 * shape delta, and it passes walk style calls through to the routing component.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.Actors
{
    // What the sim wears and how it walks: the current outfit (category and index into its
    // SimDescription's outfits), special outfits, outfit changes and requested walk styles.
    public partial class Sim
    {
        public static BodyTypes[] kHairBodyTypes = new BodyTypes[] { BodyTypes.Hair, BodyTypes.FacialHair, BodyTypes.Eyebrows };
        public static float kTimeForHairToGrowBack = 1440f;
        public static float kChanceRandomGenOuterwearHasWinterGloves = 0.5f;
        public static bool sDebugDrawWalkStyleRange;

        /// <summary>
        /// Starts on Everyday slot 0; read through CurrentOutfitCategory and CurrentOutfitIndex and
        /// written only by SetCurrentOutfit.
        /// </summary>
        private OutfitCategories mCurrentOutfitCategory = OutfitCategories.Everyday;
        private int mCurrentOutfitIndex;
        /// <summary>
        /// The slot that SetCurrentOutfit last replaced; the SwitchToPreviousOutfit methods return
        /// to it.
        /// </summary>
        private OutfitCategories mPreviousOutfitCategory = OutfitCategories.Everyday;
        private int mPreviousOutfitIndex;
        /// <summary>
        /// Hash of the special outfit's name while the category is Special; 0 means none, and
        /// SetCurrentOutfit resets it whenever another category is chosen.
        /// </summary>
        private uint mCurrentSpecialOutfitKey;
        /// <summary>
        /// Outfit and callback waiting for DoOutfitDelayedSwap; that call and
        /// AbortOutfitDelayedSwap both clear them.
        /// </summary>
        private SimOutfit mPendingOutfit;
        private CASUtils.SwapReadyCallback mPendingOutfitCallback;
        /// <summary>
        /// Set by MarkUserDirectedClothingChange and cleared by every ValidateClothingState call.
        /// </summary>
        private bool mUserDirectedClothingChange;
        /// <summary>
        /// Grows with each AddCardioDelta call and returns to 0 through ResetShapeDelta.
        /// </summary>
        private float mShapeDelta;

        public ResourceKey GraduationOutfitKey { get; set; }
        public OutfitCategories OutfitCategoryToUseForRoutingOffLot { get; set; }
        /// <summary>
        /// Set by a helper's Start and cleared by its Dispose while it is still the registered
        /// helper.
        /// </summary>
        public SwitchOutfitHelper ActiveSwitchOutfitHelper { get; private set; }
        public eSkinDiscolorations CurrentSkinColoration { get; set; }
        public eSkinDiscolorations RequestedSkinColoration { get; set; }
        public float SkinColorTransitionPercentageComplete { get; set; }
        public bool RequireImmediateBodyShapeUpdate { get; private set; }

        public OutfitCategories CurrentOutfitCategory
        {
            get { return mCurrentOutfitCategory; }
        }

        public int CurrentOutfitIndex
        {
            get { return mCurrentOutfitIndex; }
        }

        public SimOutfit CurrentOutfit
        {
            get
            {
                // A Special category with key 0 falls through to a lookup by index.
                if (mCurrentOutfitCategory == OutfitCategories.Special && mCurrentSpecialOutfitKey != 0)
                {
                    return mSimDescription.GetSpecialOutfit(mCurrentSpecialOutfitKey);
                }
                return mSimDescription.GetOutfit(mCurrentOutfitCategory, mCurrentOutfitIndex);
            }
        }

        // Every outfit change comes through here: it remembers the outfit left behind.
        private void SetCurrentOutfit(OutfitCategories category, int index)
        {
            // An index at or past the count becomes 0: with two everyday outfits, index 2 gives
            // slot 0.
            if (mSimDescription.GetOutfitCount(category) <= index)
            {
                index = 0;
            }
            // Choosing the slot already worn refreshes it but leaves the previous slot alone, so
            // SwitchToPreviousOutfit still returns to the outfit worn before.
            if (category == mCurrentOutfitCategory && index == mCurrentOutfitIndex)
            {
                // The slot may hold a new outfit (an age-up's swap): the game object is told it.
                UpdateOutfitInfo();
                return;
            }
            mPreviousOutfitCategory = mCurrentOutfitCategory;
            mPreviousOutfitIndex = mCurrentOutfitIndex;
            mCurrentOutfitCategory = category;
            mCurrentOutfitIndex = index;
            // The key is kept only while in Special; SwitchToSpecialOutfit sets it after this call
            // returns.
            if (category != OutfitCategories.Special)
            {
                mCurrentSpecialOutfitKey = 0;
            }
            UpdateOutfitInfo();
        }

        public void UpdateOutfitInfo()
        {
            // Nothing is refreshed when the slot holds no outfit.
            if (CurrentOutfit != null)
            {
                mSimDescription.UpdateFromOutfit(mCurrentOutfitCategory);
                // The game object wears it: aging and a job left match the worn outfit by this key.
                CASUtils.SetOutfitInGameObject(CurrentOutfit.Key, ObjectId);
            }
        }

        /// <summary>
        /// Re-applies the current outfit the same way whatever force is.
        /// </summary>
        public void RefreshCurrentOutfit(bool force)
        {
            UpdateOutfitInfo();
        }

        public bool AcceptableClothingCategoryForAge(OutfitCategories category)
        {
            // Naked and swimwear are accepted even when the sim has no outfit stored in them.
            if (category == OutfitCategories.Naked || category == OutfitCategories.Swimwear)
            {
                return true;
            }
            // Toddlers and younger take only everyday or sleepwear, whatever outfits they own;
            // older sims need at least one outfit in the category.
            if (mSimDescription.ToddlerOrBelow)
            {
                return category == OutfitCategories.Everyday || category == OutfitCategories.Sleepwear;
            }
            return mSimDescription.GetOutfitCount(category) > 0;
        }

        // Which category a reason for changing clothes asks for; false when no change is needed.
        public bool GetOutfitForClothingChange(ClothesChangeReason reason, out OutfitCategories category)
        {
            // Reasons not named below keep the current category, which then gives false unless
            // that category is unacceptable for the sim's age.
            category = mCurrentOutfitCategory;
            switch (reason)
            {
                case ClothesChangeReason.GoingToWork:
                    category = Occupation != null ? OutfitCategories.Career : OutfitCategories.Everyday;
                    break;
                case ClothesChangeReason.GoingToSchool:
                    category = OutfitCategories.Everyday;
                    break;
                case ClothesChangeReason.GoingToSwim:
                    category = OutfitCategories.Swimwear;
                    break;
                case ClothesChangeReason.GoingToBathe:
                    category = OutfitCategories.Naked;
                    break;
                case ClothesChangeReason.GoingToWorkOut:
                case ClothesChangeReason.GoingToSparOrTrain:
                    category = OutfitCategories.Athletic;
                    break;
                case ClothesChangeReason.GoingToFightFire:
                    category = OutfitCategories.Career;
                    break;
                case ClothesChangeReason.TemperatureTooCold:
                    category = OutfitCategories.Outerwear;
                    break;
                case ClothesChangeReason.GettingOutOfBath:
                case ClothesChangeReason.RemovingOuterwear:
                case ClothesChangeReason.LeavingRoom:
                    category = OutfitCategories.Everyday;
                    break;
                case ClothesChangeReason.GoingOffLot:
                case ClothesChangeReason.GoingOutside:
                case ClothesChangeReason.GoingToOutsideRoom:
                case ClothesChangeReason.GoingToRabbitHole:
                case ClothesChangeReason.GoingToSituation:
                    // A set OutfitCategoryToUseForRoutingOffLot wins; otherwise naked, sleepwear,
                    // swimwear and athletic outfits become everyday clothes, and any other
                    // category is kept.
                    if (OutfitCategoryToUseForRoutingOffLot != OutfitCategories.None)
                    {
                        category = OutfitCategoryToUseForRoutingOffLot;
                    }
                    else if (mCurrentOutfitCategory == OutfitCategories.Naked || mCurrentOutfitCategory == OutfitCategories.Sleepwear
                        || mCurrentOutfitCategory == OutfitCategories.Swimwear || mCurrentOutfitCategory == OutfitCategories.Athletic)
                    {
                        category = OutfitCategories.Everyday;
                    }
                    break;
            }
            // Any unacceptable pick falls back to everyday: a toddler going to work out gets
            // Everyday instead of Athletic.
            if (!AcceptableClothingCategoryForAge(category))
            {
                category = OutfitCategories.Everyday;
            }
            // Only the category is compared, so a change between outfits in the same category
            // reports false.
            return category != mCurrentOutfitCategory;
        }

        public void GetCategoryAndIndexToUse(ClothesChangeReason reason, ref OutfitCategories category, out int index)
        {
            index = 0;
            if (category == OutfitCategories.None)
            {
                // None means the reason picks the category; the true or false result is not used
                // here.
                GetOutfitForClothingChange(reason, out category);
            }
            int count = mSimDescription.GetOutfitCount(category);
            // Staying in the same category keeps the current outfit; a new category with one
            // outfit or none uses 0, and with several picks at random, for example
            // RandomUtil.GetInt(2) for three outfits.
            if (category == mCurrentOutfitCategory)
            {
                index = mCurrentOutfitIndex;
            }
            else if (count > 1)
            {
                index = RandomUtil.GetInt(count - 1);
            }
        }

        public bool SwitchToOutfitWithSpin(ClothesChangeReason reason)
        {
            OutfitCategories category;
            // Returns false early when the reason asks for no category change; otherwise the
            // resolved category goes through the overloads below with allowSameOutfit true.
            if (!GetOutfitForClothingChange(reason, out category))
            {
                return false;
            }
            return SwitchToOutfitWithSpin(reason, category, false);
        }

        public bool SwitchToOutfitWithSpin(OutfitCategories category, int index)
        {
            // The using block disposes the helper, which clears it as the active helper; true is
            // returned even when the helper had nothing to change.
            using (SwitchOutfitHelper helper = new SwitchOutfitHelper(this, category, index))
            {
                helper.Start();
                helper.Wait(true);
                helper.ChangeOutfit();
            }
            return true;
        }

        public bool SwitchToOutfitWithSpin(ResourceKey outfitKey)
        {
            // A helper built from a key always changes, into the Special category.
            return SwitchToOutfitWithSpin(new SwitchOutfitHelper(this, outfitKey));
        }

        // A horse being saddled spins on the side the rider stands.
        public bool SwitchToOutfitWithSpin(ResourceKey outfitKey, bool usingLeftSide)
        {
            SwitchOutfitHelper helper = new SwitchOutfitHelper(this, outfitKey);
            // Start plays this animation, because a key-built helper always reports a change.
            helper.OverrideAnimation = usingLeftSide ? "h_saddle_spin_left_x" : "h_saddle_spin_right_x";
            return SwitchToOutfitWithSpin(helper);
        }

        public void SwitchToOutfitWithoutSpin(OutfitCategories category, SimOutfit outfit, int index)
        {
            // Uses the outfit's own slot when the category stores it, and the given index
            // otherwise.
            int found = IndexOfOutfit(category, outfit);
            SetCurrentOutfit(category, found >= 0 ? found : index);
        }

        public bool SwitchToOutfitWithSpin(SwitchOutfitHelper helper)
        {
            // Same start, wait and change sequence as the category and index overload, followed by
            // an explicit Dispose.
            if (helper == null)
            {
                return false;
            }
            helper.Start();
            helper.Wait(true);
            helper.ChangeOutfit();
            helper.Dispose();
            return true;
        }

        public void AbortOutfitDelayedSwap()
        {
            // With nothing pending, DoOutfitDelayedSwap does nothing and IsOutfitPending returns
            // false.
            mPendingOutfit = null;
            mPendingOutfitCallback = null;
        }

        public bool SwitchToOutfitWithSpin(ClothesChangeReason reason, OutfitCategories category)
        {
            return SwitchToOutfitWithSpin(reason, category, false);
        }

        public bool SwitchToOutfitWithSpin(ClothesChangeReason reason, OutfitCategories category, bool tryCategoryFirst)
        {
            return SwitchToOutfitWithSpin(reason, category, tryCategoryFirst, true);
        }

        public bool SwitchToOutfitWithSpin(ClothesChangeReason reason, OutfitCategories category, bool tryCategoryFirst, bool allowSameOutfit)
        {
            // A user request sets the mark that the next ValidateClothingState clears.
            if (reason == ClothesChangeReason.UserRequest)
            {
                MarkUserDirectedClothingChange();
            }
            int index;
            GetCategoryAndIndexToUse(reason, ref category, out index);
            // With allowSameOutfit false, landing on the slot already worn returns false without a
            // spin.
            if (!allowSameOutfit && category == mCurrentOutfitCategory && index == mCurrentOutfitIndex)
            {
                return false;
            }
            return SwitchToOutfitWithSpin(category, index);
        }

        public void SwitchToOutfitWithoutSpin(OutfitCategories category)
        {
            SwitchToOutfitWithoutSpin(category, 0);
        }

        public bool SwitchToOutfitWithoutSpin(OutfitCategories category, int index)
        {
            // Reports whether index was in range but switches anyway; SetCurrentOutfit turns an
            // index past the count into 0, so with one outfit, index 3 returns false and the sim
            // wears slot 0.
            bool hasOutfit = index >= 0 && index < mSimDescription.GetOutfitCount(category);
            SetCurrentOutfit(category, index);
            return hasOutfit;
        }

        public void SwitchToOutfitWithoutSpin(ClothesChangeReason reason)
        {
            OutfitCategories category;
            // Switches only when the reason calls for a different category.
            if (GetOutfitForClothingChange(reason, out category))
            {
                SwitchToOutfitWithoutSpin(reason, category);
            }
        }

        public void SwitchToOutfitWithoutSpin(ClothesChangeReason reason, OutfitCategories category)
        {
            SwitchToOutfitWithoutSpin(reason, category, false);
        }

        public void SwitchToOutfitWithoutSpin(ClothesChangeReason reason, OutfitCategories category, bool tryCategoryFirst)
        {
            int index;
            GetCategoryAndIndexToUse(reason, ref category, out index);
            SetCurrentOutfit(category, index);
        }

        public void SwitchToPreviousOutfitWithoutSpin()
        {
            // Two calls in a row toggle: wearing B after A, this goes back to A and records B as
            // the previous outfit.
            SetCurrentOutfit(mPreviousOutfitCategory, mPreviousOutfitIndex);
        }

        public void SwitchToPreviousOutfitWithSpin()
        {
            SwitchToOutfitWithSpin(mPreviousOutfitCategory, mPreviousOutfitIndex);
        }

        public void SwitchToOutfitWithHiding(OutfitCategories category, SimOutfit outfit)
        {
            // Fades the sim out, swaps the outfit while hidden and fades back in; an outfit not
            // stored in the category gives -1, which Math.Max turns into slot 0.
            SetOpacity(0f, 0.5f);
            SetCurrentOutfit(category, Math.Max(0, IndexOfOutfit(category, outfit)));
            SetOpacity(1f, 0.5f);
        }

        private int IndexOfOutfit(OutfitCategories category, SimOutfit outfit)
        {
            int count = mSimDescription.GetOutfitCount(category);
            // Linear scan that returns the first matching slot, or -1 when nothing matches or the
            // category is empty.
            for (int i = 0; i < count; i++)
            {
                if (mSimDescription.GetOutfit(category, i) == outfit)
                {
                    return i;
                }
            }
            return -1;
        }

        public bool SwitchToOutfitWithSwimmingSpin(OutfitCategories category, int index)
        {
            // No spin is played; the slot is set at once and true is always returned.
            SetCurrentOutfit(category, index);
            return true;
        }

        // A swimming outfit made on the spot from a key is kept as a special outfit.
        public bool SwitchToOutfitWithSwimmingSpin(string specialOutfitName, string outfitKey, OutfitCategories category)
        {
            // The name is hashed with the same function IsWearingSpecialOutfit uses, so later
            // checks by the same name match this key.
            uint hash = ResourceUtils.HashString32(specialOutfitName);
            // The special outfit is built and stored only the first time; later calls reuse the
            // stored one.
            if (mSimDescription.GetSpecialOutfitIndexFromKey(hash) < 0)
            {
                SimOutfit outfit = CreateOutfitFromName(outfitKey);
                if (outfit == null)
                {
                    return false;
                }
                mSimDescription.AddSpecialOutfit(outfit, specialOutfitName);
            }
            SwitchToSpecialOutfit(hash);
            return true;
        }

        public void SwitchBackToSwimOutfitWithSwimmingSpin()
        {
            SwitchToOutfitWithSwimmingSpin(OutfitCategories.Swimwear, 0);
        }

        private static SimOutfit CreateOutfitFromName(string outfitKey)
        {
            ResourceKey key = ResourceKey.CreateOutfitKey(outfitKey, 0u);
            return new SimOutfit(key);
        }

        private void SwitchToSpecialOutfit(uint key)
        {
            // An unknown key resolves to -1, which Math.Max turns into slot 0; the key is stored
            // after the switch.
            SetCurrentOutfit(OutfitCategories.Special, Math.Max(0, mSimDescription.GetSpecialOutfitIndexFromKey(key)));
            mCurrentSpecialOutfitKey = key;
        }

        public bool IsWearingSpecialOutfit(uint key)
        {
            return mCurrentOutfitCategory == OutfitCategories.Special && mCurrentSpecialOutfitKey == key;
        }

        public bool IsWearingSpecialOutfit(string key)
        {
            return IsWearingSpecialOutfit(ResourceUtils.HashString32(key));
        }

        public uint GetCurrentSpecialOutfitKey()
        {
            // Reports 0 whenever the category is not Special.
            return mCurrentOutfitCategory == OutfitCategories.Special ? mCurrentSpecialOutfitKey : 0u;
        }

        public OutfitCategories GetCurrentOutfitCategoryFromOutfitInGameObject()
        {
            // Returns the tracked category without querying the game object.
            return mCurrentOutfitCategory;
        }

        public void SwitchToOutfitDelayed(OutfitCategories category, CASUtils.SwapReadyCallback callback)
        {
            // Uses the first outfit stored in the category.
            SwitchToOutfitDelayed(mSimDescription.GetOutfit(category, 0), callback);
        }

        // The outfit is built first; the swap happens when the callback calls DoOutfitDelayedSwap.
        public void SwitchToOutfitDelayed(SimOutfit outfit, CASUtils.SwapReadyCallback callback)
        {
            mPendingOutfit = outfit;
            mPendingOutfitCallback = callback;
            // The callback runs synchronously here, and without one the swap happens at once; if
            // the callback never calls DoOutfitDelayedSwap, the outfit stays pending until that
            // call or an abort.
            if (callback != null)
            {
                callback();
            }
            else
            {
                DoOutfitDelayedSwap();
            }
        }

        public bool IsOutfitPending()
        {
            return mPendingOutfit != null;
        }

        public void DoOutfitDelayedSwap()
        {
            if (mPendingOutfit == null)
            {
                return;
            }
            SimOutfit outfit = mPendingOutfit;
            // Pending state is cleared before switching, so a second call finds nothing to do.
            mPendingOutfit = null;
            mPendingOutfitCallback = null;
            // Checks categories in enum order and wears the first one that stores the outfit; an
            // outfit stored nowhere is dropped without any change.
            foreach (OutfitCategories category in Enum.GetValues(typeof(OutfitCategories)))
            {
                int index = IndexOfOutfit(category, outfit);
                if (index >= 0)
                {
                    SetCurrentOutfit(category, index);
                    return;
                }
            }
        }

        public void PushSwitchToOutfitInteraction(ClothesChangeReason reason, OutfitCategories category)
        {
            PushSwitchToOutfitInteraction(reason, category, new InteractionPriority(InteractionPriorityLevel.High));
        }

        public void PushSwitchToOutfitInteraction(ClothesChangeReason reason, OutfitCategories category, InteractionPriority priority)
        {
            // A high-priority ChangeClothes is pushed by default; if the instance cannot be made,
            // the sim spins into the outfit at once instead.
            ChangeClothes changeClothes = ChangeClothes.Singleton.CreateInstance(this, this, priority, false, true) as ChangeClothes;
            if (changeClothes != null)
            {
                changeClothes.Reason = reason;
                changeClothes.Category = category;
                InteractionQueue.AddNext(changeClothes);
            }
            else
            {
                SwitchToOutfitWithSpin(reason, category);
            }
        }

        public void PushSwitchToSpecialOutfitInteraction(OutfitCategories category, int index, ResourceKey key, string specialOutfitName)
        {
            // The outfit is stored under its name only when absent, and it stays stored even if
            // the interaction cannot be made.
            if (!mSimDescription.HasSpecialOutfit(specialOutfitName))
            {
                mSimDescription.AddSpecialOutfit(new SimOutfit(key), specialOutfitName);
            }
            ChangeClothes changeClothes = ChangeClothes.Singleton.CreateInstance(this, this, new InteractionPriority(InteractionPriorityLevel.High), false, true) as ChangeClothes;
            if (changeClothes != null)
            {
                changeClothes.Category = OutfitCategories.Special;
                // The interaction gets the hashed name, which matches how IsWearingSpecialOutfit
                // and SwitchToSpecialOutfit look outfits up.
                changeClothes.SpecialOutfitKey = ResourceUtils.HashString32(specialOutfitName);
                InteractionQueue.AddNext(changeClothes);
            }
        }

        public void PushSwitchFromSpecialOutfitInteraction(OutfitCategories category, string specialOutfitName)
        {
            // A change back is queued only when the sim is wearing that outfit; the special outfit
            // itself is removed at once, before the queued change runs.
            if (IsWearingSpecialOutfit(specialOutfitName))
            {
                PushSwitchToOutfitInteraction(ClothesChangeReason.Force, category);
            }
            mSimDescription.RemoveSpecialOutfit(specialOutfitName);
        }

        // A temporary uniform is kept as a special outfit named after its key; its key is returned.
        public static ResourceKey CreateAndAddTempOutfit(Sim sim, ResourceKey outfitKey)
        {
            SimOutfit outfit = new SimOutfit(outfitKey);
            // Stored under the key's string form, the same name SwitchOutfitHelper.ChangeOutfit
            // uses when it adds a key-built outfit.
            sim.SimDescription.AddSpecialOutfit(outfit, outfitKey.ToString());
            return outfit.Key;
        }

        public static bool ShouldSwitchToFormalOutfitIfCocktail(Sim sim, Lot lot)
        {
            // Only a community lot of that subtype qualifies, and a sim already in formal wear
            // needs no switch.
            return sim != null && lot != null && lot.IsCommunityLot && lot.CommercialLotSubType == CommercialLotSubType.kS_PopGoodBarCocktailLoungeAsian
                && sim.CurrentOutfitCategory != OutfitCategories.Formal;
        }

        public static bool SwitchToFormalOutfitIfCocktail(Sim sim, Lot lot)
        {
            if (ShouldSwitchToFormalOutfitIfCocktail(sim, lot))
            {
                // Uses Force as the reason; true means a switch was attempted.
                sim.SwitchToOutfitWithSpin(ClothesChangeReason.Force, OutfitCategories.Formal);
                return true;
            }
            return false;
        }

        public void MarkUserDirectedClothingChange()
        {
            mUserDirectedClothingChange = true;
        }

        // Sims are not left naked or in bath wear in public: outside such a posture the sim
        // goes back to everyday clothes.
        public void ValidateClothingState()
        {
            // Only the naked category is checked: a naked sim who is outside and not swimming in a
            // pool goes to everyday clothes.
            if (mCurrentOutfitCategory == OutfitCategories.Naked && !(Posture is SwimmingInPool) && IsOutside && !IsSkinnyDipping())
            {
                SwitchToOutfitWithoutSpin(ClothesChangeReason.Force, OutfitCategories.Everyday);
            }
            // The user-directed mark is cleared on every call, whether or not the clothes changed.
            mUserDirectedClothingChange = false;
        }

        public bool IsSkinnyDipping()
        {
            return mCurrentOutfitCategory == OutfitCategories.Naked && Posture is SwimmingInPool;
        }

        public void RequestSkinColoration(eSkinDiscolorations coloration)
        {
            RequestedSkinColoration = coloration;
            // A new request restarts the transition at 0% complete.
            SkinColorTransitionPercentageComplete = 0f;
        }

        public void AddCardioDelta(float daysToReachShape)
        {
            // Day counts of zero or less are ignored; 2 days adds 1 / (2 × 1440) ≈ 0.000347 per
            // call, and calls add up in mShapeDelta.
            if (daysToReachShape > 0f)
            {
                mShapeDelta += 1f / (daysToReachShape * 1440f);
                RequireImmediateBodyShapeUpdate = true;
            }
        }

        public bool HasShapeDelta()
        {
            return mShapeDelta != 0f;
        }

        public void ResetShapeDelta()
        {
            mShapeDelta = 0f;
            // Clears the pending immediate shape update along with the delta.
            RequireImmediateBodyShapeUpdate = false;
        }

        public WalkStyle SimWalkStyle
        {
            // Without a routing component, both walk style getters report AutoSelect.
            get { return mSimRoutingComponent != null ? mSimRoutingComponent.SimWalkStyle : WalkStyle.AutoSelect; }
        }

        public WalkStyle CurrentWalkStyle
        {
            get { return mSimRoutingComponent != null ? mSimRoutingComponent.CurrentWalkStyle : WalkStyle.AutoSelect; }
        }

        public bool RequestWalkStyle(WalkStyle walkStyle)
        {
            if (mSimRoutingComponent == null)
            {
                return false;
            }
            // Returns whether the component reports the style as requested after the request; with
            // no component it returns false.
            mSimRoutingComponent.RequestWalkStyle(walkStyle);
            return mSimRoutingComponent.IsWalkStyleRequested(walkStyle);
        }

        public void UnrequestWalkStyle(WalkStyle walkStyle)
        {
            if (mSimRoutingComponent != null)
            {
                mSimRoutingComponent.UnrequestWalkStyle(walkStyle);
            }
        }

        public void UpdateWalkStyle()
        {
            if (mSimRoutingComponent != null)
            {
                mSimRoutingComponent.UpdateWalkStyle();
            }
        }

        // Runs an outfit change as a spin: start asks the engine to build the outfit, wait
        // lets it finish, change swaps it in; disposing without a change leaves the old outfit.
        public class SwitchOutfitHelper : IDisposable
        {
            private Sim mSim;
            private OutfitCategories mCategory;
            private int mIndex;
            private SimOutfit mOutfit;
            /// <summary>
            /// mStarted lets Wait start the helper only once, mChanged lets ChangeOutfit run only
            /// once, and a false mWillChange makes ChangeOutfit do nothing.
            /// </summary>
            private bool mStarted;
            private bool mChanged;
            private bool mWillChange;
            /// <summary>
            /// Animation that Start plays, taken from OverrideProductVersion, when it is set and a
            /// change will happen.
            /// </summary>
            public string OverrideAnimation;
            public ProductVersion OverrideProductVersion = ProductVersion.BaseGame;

            public SwitchOutfitHelper(Sim sim, ClothesChangeReason reason)
                : this(sim, reason, OutfitCategories.None)
            {
            }

            public SwitchOutfitHelper(Sim sim, ClothesChangeReason reason, OutfitCategories category)
            {
                mSim = sim;
                int index = 0;
                // With no category given, the reason picks one and its result seeds mWillChange.
                if (category == OutfitCategories.None)
                {
                    mWillChange = sim.GetOutfitForClothingChange(reason, out category);
                }
                sim.GetCategoryAndIndexToUse(reason, ref category, out index);
                mCategory = category;
                mIndex = index;
                // A slot that differs from the one worn also counts as a change; an explicit
                // category equal to the current one keeps the current index, so it gives no
                // change.
                mWillChange = mWillChange || category != sim.CurrentOutfitCategory || index != sim.CurrentOutfitIndex;
                mOutfit = sim.SimDescription.GetOutfit(category, index);
            }

            public SwitchOutfitHelper(Sim sim, OutfitCategories category, int index)
            {
                mSim = sim;
                mCategory = category;
                mIndex = index;
                // The outfit is read now so that ChangeOutfit can later find its slot through
                // IndexOfOutfit.
                mOutfit = sim.SimDescription.GetOutfit(category, index);
                mWillChange = category != sim.CurrentOutfitCategory || index != sim.CurrentOutfitIndex;
            }

            public SwitchOutfitHelper(Sim sim, ResourceKey outfitKey)
            {
                mSim = sim;
                // mIndex stays 0 and a change is always reported.
                mCategory = OutfitCategories.Special;
                mOutfit = new SimOutfit(outfitKey);
                mWillChange = true;
            }

            public bool WillChange
            {
                get { return mWillChange; }
            }

            public void Start()
            {
                mStarted = true;
                // Registers this helper on the sim until Dispose clears it.
                mSim.ActiveSwitchOutfitHelper = this;
                if (mWillChange && !string.IsNullOrEmpty(OverrideAnimation))
                {
                    mSim.PlaySoloAnimation(OverrideAnimation, false, OverrideProductVersion);
                }
            }

            public void Wait(bool allowFastChange)
            {
                // Starts the helper if Start was not called; allowFastChange does not affect it.
                if (!mStarted)
                {
                    Start();
                }
            }

            public void AddScriptEventHandler(StateMachineClient smc)
            {
                if (smc != null)
                {
                    // Registers ChangeOutfit to run once when the state machine raises script
                    // event 201, which ties the swap to that point of the animation.
                    smc.AddOneShotScriptEventHandler(201u, OnClothesChangeEvent);
                }
            }

            public void AddScriptEventHandler(InteractionInstance interaction)
            {
                if (interaction != null && interaction.mCurrentStateMachine != null)
                {
                    // Does nothing when the interaction has no current state machine.
                    AddScriptEventHandler(interaction.mCurrentStateMachine);
                }
            }

            private void OnClothesChangeEvent(StateMachineClient sender, IEvent evt)
            {
                ChangeOutfit();
            }

            public void ChangeOutfit()
            {
                // Runs at most once, and not at all when no change is due or Abort has run.
                if (mChanged || !mWillChange)
                {
                    return;
                }
                mChanged = true;
                // A Special outfit is added under its key's string only when the sim has no
                // special outfits; if others exist and this one is not among them, IndexOfOutfit
                // gives -1 and slot mIndex is used.
                if (mCategory == OutfitCategories.Special && mSim.SimDescription.GetOutfitCount(mCategory) == 0 && mOutfit != null)
                {
                    mSim.SimDescription.AddSpecialOutfit(mOutfit, mOutfit.Key.ToString());
                }
                int index = mOutfit != null ? mSim.IndexOfOutfit(mCategory, mOutfit) : mIndex;
                mSim.SetCurrentOutfit(mCategory, index >= 0 ? index : mIndex);
            }

            public void Abort()
            {
                // Clearing mWillChange makes any later ChangeOutfit call do nothing.
                mWillChange = false;
                Dispose();
            }

            public void Dispose()
            {
                // Clears the registration only if this is still the registered helper, so a newer
                // helper started since then stays in place.
                if (mSim.ActiveSwitchOutfitHelper == this)
                {
                    mSim.ActiveSwitchOutfitHelper = null;
                }
            }
        }
    }
}

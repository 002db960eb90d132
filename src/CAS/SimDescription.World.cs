/*
 * Manages a sim description's presence in the world: creating its Sim object, sending it home,
 * choosing a virtual home, packing it into a mini description and merging data brought back from
 * travel. It also keeps passport stamps and a persisted return alarm, rebuilds outfits, holds
 * relationships with vehicles and large birds, and starts genealogy pruning. All Instantiate
 * overloads funnel into the five-argument version, which returns an existing mSim instead of
 * creating another one. A newly created Sim is registered with aging, its mini description and the
 * event system. The outfit methods load an outfit into a SimBuilder, change it, cache it under a
 * name made from a tag, the category, the index and the description id, and replace the stored
 * outfit only when the cached key has a nonzero instance id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.Metadata;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.CAS
{
    public partial class SimDescription
    {
        /// <summary>
        /// Passed as the ScriptClass override so the created object is a Sim.
        /// </summary>
        public const string kSimScriptClass = "Sims3.Gameplay.Actors.Sim";

        public Sim Instantiate(Vector3 position)
        {
            return Instantiate(position, DefaultOutfitKey, true, false);
        }

        public Sim Instantiate(Vector3 position, bool addInitialObjects)
        {
            return Instantiate(position, DefaultOutfitKey, addInitialObjects, false);
        }

        public Sim Instantiate(Vector3 position, ResourceKey outfitKey)
        {
            return Instantiate(position, outfitKey, true, false);
        }

        public Sim Instantiate(Vector3 position, ResourceKey outfitKey, bool addInitialObjects)
        {
            return Instantiate(position, outfitKey, addInitialObjects, false);
        }

        public Sim Instantiate(Vector3 position, ResourceKey outfitKey, bool addInitialObjects, bool forceAlwaysAnimate)
        {
            if (mSim != null)
            {
                return mSim;
            }
            if (mAgingState != null)
            {
                // The outfit key is passed by ref, so the aging state can replace it before it
                // goes into the overrides.
                mAgingState.PreInstantiateSim(ref outfitKey);
            }
            Fixup();
            // Capacity 3 matches the most keys ever added here.
            Hashtable overrides = new Hashtable(3);
            overrides["simOutfitKey"] = outfitKey;
            overrides["ScriptClass"] = kSimScriptClass;
            if (forceAlwaysAnimate)
            {
                overrides["animationRunsInRealtime"] = (uint)1;
            }
            SimInitParameters initData = new SimInitParameters(this);
            Sim sim = GlobalFunctions.CreateObjectWithOverrides("GameSim", position, 0, Vector3.UnitZ, overrides, initData) as Sim;
            // On failure mSim stays null, so a later call will try to create the Sim again.
            if (sim == null)
            {
                return null;
            }
            mSim = sim;
            // Registration with the aging manager happens only when aging is enabled and the
            // manager exists.
            if (mAgingEnabled && AgingManager.Singleton != null)
            {
                AgingManager.Singleton.AddSimDescription(this);
            }
            if (addInitialObjects)
            {
                sim.AddInitialObjects(false);
            }
            // Marks any matching mini description as instantiated.
            if (MiniSimDescription.Find(mSimDescriptionId) != null)
            {
                MiniSimDescription.Find(mSimDescriptionId).Instantiated = true;
            }
            EventTracker.SendEvent(EventTypeId.kSimInstantiated, sim, sim);
            return sim;
        }

        public Sim Instantiate(Lot lot)
        {
            return Instantiate(lot, DefaultOutfitKey);
        }

        public Sim Instantiate(Lot lot, ResourceKey outfitKey)
        {
            // Without a lot the sim is created at Vector3.OutOfWorld.
            Vector3 position = lot != null ? lot.EntryPoint() : Vector3.OutOfWorld;
            return Instantiate(position, outfitKey, true, false);
        }

        public Sim InstantiateOffScreen(Lot lot)
        {
            Vector3 position = Vector3.OutOfWorld;
            if (lot != null)
            {
                // Uses the boundary point nearest the entry point rather than the entry point
                // itself.
                position = lot.GetClosestPointOnLotBoundary(lot.EntryPoint());
            }
            return Instantiate(position, DefaultOutfitKey, true, false);
        }

        public void SendSimHome()
        {
            // Acts only when the sim is instantiated, has a home lot and is not already on it.
            if (mSim != null && LotHome != null && mSim.LotCurrent != LotHome)
            {
                Sim.MakeSimGoHome(mSim, false);
            }
        }

        public void FindSuitableVirtualHome()
        {
            // An existing real or virtual home is kept. Otherwise the first lot in AllLots order
            // with virtual residential slots is chosen; if none qualifies, mVirtualLotHome stays
            // null.
            if (LotHome != null || mVirtualLotHome != null)
            {
                return;
            }
            foreach (Lot lot in LotManager.AllLots)
            {
                if (lot.HasVirtualResidentialSlots)
                {
                    mVirtualLotHome = lot;
                    return;
                }
            }
        }

        public void PackUpToMiniSimDescription()
        {
            // The live Sim is destroyed and the reference cleared before the description is
            // registered and packed as a mini sim.
            if (mSim != null)
            {
                mSim.Destroy();
                mSim = null;
            }
            MiniSimDescription.AddMiniSim(this);
            MiniSimDescription.PackSim(this);
        }

        public void StartPackUpToMiniSimDescriptionTask()
        {
            // Queues the pack-up as a one-shot simulator task, so it runs later rather than during
            // this call.
            Simulator.AddObject(new OneShotFunctionTask(new Function(PackUpToMiniSimDescription)));
        }

        public void MergeTravelInformation(SimDescription imported)
        {
            if (imported == null || imported == this)
            {
                return;
            }
            // Fields merge in different ways. Lifetime happiness keeps the larger value (local 500
            // and imported 300 keep 500), spendable happiness is overwritten, and death data is
            // copied only when the import has a death style, so an import without one never clears
            // local death.
            AgingYearsSinceLastAgeTransition = imported.AgingYearsSinceLastAgeTransition;
            mLifetimeHappiness = Math.Max(mLifetimeHappiness, imported.mLifetimeHappiness);
            mSpendableHappiness = imported.mSpendableHappiness;
            if (imported.mDeathStyle != DeathType.None)
            {
                mDeathStyle = imported.mDeathStyle;
                mIsGhost = imported.mIsGhost;
            }
            if (mAgingState != null)
            {
                mAgingState.MergeTravelInformation(imported);
            }
            // Each manager is merged only when both descriptions have one.
            if (mSkillManager != null && imported.mSkillManager != null)
            {
                mSkillManager.MergeTravelData(imported.mSkillManager);
            }
            if (mCelebrityManager != null && imported.mCelebrityManager != null)
            {
                mCelebrityManager.MergeTravelData(imported.mCelebrityManager);
            }
            if (mVisaManager != null && imported.mVisaManager != null)
            {
                mVisaManager.MergeVisaData(imported.mVisaManager);
            }
            if (CareerManager != null && CareerManager.DegreeManager != null && imported.CareerManager != null && imported.CareerManager.DegreeManager != null)
            {
                CareerManager.DegreeManager.MergeTravelData(imported.CareerManager.DegreeManager);
            }
        }

        public void MergeTravelInformation(MiniSimDescription msd)
        {
            if (msd == null)
            {
                return;
            }
            // When there is an aging state, it does the merge. Otherwise the years counter and the
            // aging flag are copied directly.
            if (mAgingState != null)
            {
                mAgingState.MergeTravelInformation(msd);
            }
            else
            {
                AgingYearsSinceLastAgeTransition = msd.AgingYearsSinceLastAgeTransition;
                mAgingEnabled = msd.mbAgingEnabled;
            }
        }

        // Passport
        private int mPassportStamps;
        /// <summary>
        /// kInvalidHandle means no return alarm is pending.
        /// </summary>
        private AlarmHandle mReturnAlarm = AlarmHandle.kInvalidHandle;

        public int AchievedPassportStamps
        {
            get { return mPassportStamps; }
        }

        public void IncrementPassportStamps()
        {
            mPassportStamps++;
        }

        public void SetupReturnAlarm(float hours)
        {
            // Removing any earlier alarm first keeps at most one pending. The alarm is always
            // persisted.
            DestroyReturnAlarm();
            mReturnAlarm = AlarmManager.Global.AddAlarm(hours, TimeUnit.Hours, OnReturnAlarm, "Passport return", AlarmType.AlwaysPersisted, null);
        }

        public void DestroyReturnAlarm()
        {
            if (mReturnAlarm != AlarmHandle.kInvalidHandle)
            {
                AlarmManager.Global.RemoveAlarm(mReturnAlarm);
                mReturnAlarm = AlarmHandle.kInvalidHandle;
            }
        }

        private void OnReturnAlarm()
        {
            // The handle is reset because the alarm has fired, so DestroyReturnAlarm will not try
            // to remove a spent handle.
            mReturnAlarm = AlarmHandle.kInvalidHandle;
            IsAwayForPassport = false;
            IsTravelingForPassport = false;
        }

        // Thumbnails and outfits
        public ThumbnailKey GetThumbnailKey(ThumbnailSize size, int thumbIndex)
        {
            // Always based on the default outfit; only the size and index vary.
            return new ThumbnailKey(DefaultOutfitKey, thumbIndex, 0, 0, size);
        }

        public ThumbnailKey GetThumbnailKey(ThumbnailSize size)
        {
            return GetThumbnailKey(size, 0);
        }

        public ThumbnailKey GetDeceasedThumbnailKey(ThumbnailSize size, int thumbIndex)
        {
            // Produces exactly the same key as GetThumbnailKey.
            return GetThumbnailKey(size, thumbIndex);
        }

        public static void SafeUncacheOutfit(SimOutfit outfit)
        {
            if (outfit == null || !outfit.IsValid)
            {
                return;
            }
            // The outfit is uncached only if no description in the world still holds it in any
            // category; a non-negative HasOutfit result counts as held.
            foreach (SimDescription desc in GetSimDescriptionsInWorld())
            {
                if (desc.HasOutfit(OutfitCategories.All, outfit.Key) >= 0)
                {
                    return;
                }
            }
            outfit.Uncache();
        }

        public void BuildOutfitsOfType(OutfitCategories[] categories, string uniformTag)
        {
            // Nothing is built without a first everyday outfit, because every new outfit derives
            // from it.
            SimOutfit everyday = GetOutfit(OutfitCategories.Everyday, 0);
            if (everyday == null)
            {
                return;
            }
            SimBuilder builder = new SimBuilder();
            foreach (OutfitCategories category in categories)
            {
                // Categories that already have outfits are left alone.
                if (GetOutfitCount(category) > 0)
                {
                    continue;
                }
                // The everyday outfit is reloaded on each pass before being adapted to the
                // category. The cache name for tag "Uniform", category Formalwear and id 42 is
                // "Uniform_Formalwear_42".
                OutfitUtils.SetOutfit(builder, everyday, this);
                OutfitUtils.MakeCategoryAppropriate(builder, category, this);
                ResourceKey key = builder.CacheOutfit(uniformTag + "_" + category + "_" + mSimDescriptionId);
                // A zero instance id counts as a failed cache, and the category is left without an
                // outfit.
                if (key.InstanceId != 0)
                {
                    AddOutfit(new SimOutfit(key), category);
                }
            }
            builder.Dispose();
        }

        public void SetSkinAndHairForAllOutfits(CASAgeGenderFlags simsAge, ResourceKey skinToneKey, float skinToneIndex, ResourceKey hairKey, bool randomHair)
        {
            SetSkinAndHairForAllOutfits(simsAge, skinToneKey, skinToneIndex, hairKey, randomHair, null);
        }

        public void RemoveBodyTypeFromAllOutfits(BodyTypes bodyType)
        {
            SimBuilder builder = new SimBuilder();
            RemoveBodyTypeOnAllOutfits(bodyType, builder);
            builder.Dispose();
        }

        public void FixData(SimFixes simFixes)
        {
            SimBuilder builder = new SimBuilder();
            foreach (OutfitCategories category in ListOfCategories)
            {
                for (int i = 0; i < GetOutfitCount(category); i++)
                {
                    SimOutfit outfit = GetOutfit(category, i);
                    // Only outfits that FixOutfit reports as changed are rebuilt; the others are
                    // skipped.
                    if (outfit == null || !OutfitUtils.FixOutfit(outfit, simFixes)) continue;
                    builder.Clear();
                    OutfitUtils.SetOutfit(builder, outfit, this);
                    ResourceKey key = builder.CacheOutfit("FixData_" + category + "_" + i + "_" + mSimDescriptionId);
                    if (key.InstanceId != 0)
                    {
                        // The new outfit is added back at the same index, so the outfit order is
                        // kept.
                        RemoveOutfit(category, i, true);
                        AddOutfit(new SimOutfit(key), category, i);
                    }
                }
            }
            builder.Dispose();
        }

        /// <summary>
        /// Set after face paint is applied, so RemoveFacePaint can skip the outfit pass when
        /// nothing was applied.
        /// </summary>
        private bool mHasFacePaint;

        public void ApplyFacePaintToOutfits(CASPart facePaint)
        {
            SimBuilder builder = new SimBuilder();
            // Only these five categories receive the face paint part.
            foreach (OutfitCategories category in new OutfitCategories[] { OutfitCategories.Everyday, OutfitCategories.Formalwear, OutfitCategories.Sleepwear, OutfitCategories.Swimwear, OutfitCategories.Athletic })
            {
                for (int i = 0; i < GetOutfitCount(category); i++)
                {
                    SimOutfit outfit = GetOutfit(category, i);
                    OutfitUtils.SetOutfit(builder, outfit, this);
                    builder.AddPart(facePaint);
                    ResourceKey key = builder.CacheOutfit("FacePaint_" + category + "_" + i + "_" + mSimDescriptionId);
                    if (key.InstanceId != 0)
                    {
                        RemoveOutfit(category, i, true);
                        AddOutfit(new SimOutfit(key), category, i);
                    }
                }
            }
            builder.Dispose();
            // The flag is set even if no outfit was cached.
            mHasFacePaint = true;
        }

        public void RemoveFacePaint()
        {
            if (mHasFacePaint)
            {
                RemoveBodyTypeFromAllOutfits(BodyTypes.FacePaint);
                mHasFacePaint = false;
            }
        }

        public void BoostGameObjectRelationship(IGameObject obj, float amount)
        {
            if (obj == null)
            {
                return;
            }
            if (GameObjectRelationships == null)
            {
                GameObjectRelationships = new List<GameObjectRelationship>();
            }
            // An existing relationship is matched by the game object its description wraps.
            GameObjectRelationship relationship = GameObjectRelationships.Find(r => r.GameObjectDescription != null && r.GameObjectDescription.GameObject == obj);
            if (relationship == null)
            {
                // Only vehicles and large birds get a relationship; any other object returns
                // without a boost.
                if (obj is Vehicle)
                {
                    relationship = new CarRelationship(this, obj as Vehicle);
                }
                else if (obj is ILargeBird)
                {
                    relationship = new BirdRelationship(this, obj as ILargeBird);
                }
                else
                {
                    return;
                }
                GameObjectRelationships.Add(relationship);
            }
            // Applies to the relationship that was found or to the one just created.
            relationship.BoostLtr(amount);
        }

        public static void PurgeDistantGenealogyRelations()
        {
            List<Pair<Genealogy, int>> roots = new List<Pair<Genealogy, int>>();
            // Every in-world description with a genealogy adds a root paired with 0 before the
            // pruning pass.
            foreach (SimDescription desc in GetSimDescriptionsInWorld())
            {
                if (desc.Genealogy != null)
                {
                    roots.Add(new Pair<Genealogy, int>(desc.Genealogy, 0));
                }
            }
            Genealogy.PurgeDistantGenealogyRelations(roots);
        }
    }
}

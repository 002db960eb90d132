using System.Collections.Generic;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace;

namespace Sims3.Gameplay.CAS {
    public class PartCache {
        /// <summary>
        /// Upper bound on mCachedParts; AdvanceRequests uncaches the oldest entry once a new insert
        /// pushes the count past 25.
        /// </summary>
        private const int kMaxCacheSize = 25;
        // +/- 2 visible parts total
        private int kCacheWindowHalfWidth = 1;

        private List<CASPart> mRequests = new List<CASPart>();

        private CASAgeGenderFlags mCacheAge = CASLogic.GetSingleton().Age;
        private CASAgeGenderFlags mCacheGender = CASLogic.GetSingleton().Gender;
        private OutfitCategories mCacheCategory = CASLogic.GetSingleton().OutfitCategory;

        private List<CASPart> mCachedParts = new List<CASPart>();
        /// <summary>
        /// Indexed by (int)BodyTypes, so every body type value must stay below 60; index 0 is
        /// BodyTypes.None and is never filled.
        /// </summary>
        private CASPart[][] mVisibleParts = new CASPart[60][];
        /// <summary>
        /// Per body type, the index into mVisibleParts of the part last seen worn, or -1 when it
        /// has not been found in that list.
        /// </summary>
        private int[] mPreviouslyWornParts = new int[60];

        /// <summary>
        /// A default CASPart, whose key is compared with kInvalidResourceKey, means no load is in
        /// flight.
        /// </summary>
        private CASPart mCurrentRequest;

        private bool mAdvance = true;

        private SimBuilder mBuilder;

        public PartCache(SimBuilder builder) {
            mBuilder = builder;
        }

        /// <summary>
        /// Rebuilds the per-body-type part lists when age, gender or outfit category change, then
        /// queues the neighbours of any worn part whose position moved.
        /// </summary>
        public void UpdateRequests() {
            CASLogic CASLogicSingleton = CASLogic.GetSingleton();

            if (mCacheAge != CASLogicSingleton.Age ||
                mCacheGender != CASLogicSingleton.Gender ||
                mCacheCategory != CASLogicSingleton.OutfitCategory) {
                // If the age or gender has changed (which can only
                // happen as an indirect result of switching outfit
                // category), invalidate the cache entirely.
                mCacheAge = CASLogicSingleton.Age;
                mCacheGender = CASLogicSingleton.Gender;
                mCacheCategory = CASLogicSingleton.OutfitCategory;

                // Cached parts belong to the old age, gender and category, so they are released
                // before the lists are rebuilt.
                FreeCachedParts();
                mRequests.Clear();

                for (int i = (int)BodyTypes.None + 1; i < 60; ++i) {
                    mVisibleParts[i] = (CASPart[])(CASLogicSingleton.GetVisibleCASParts((BodyTypes)i).ToArray(typeof(CASPart)));
                    mPreviouslyWornParts[i] = -1;
                }
            }

            foreach (CASPart part in mBuilder.Parts) {
                BodyTypes bodyType = part.BodyType;

                if (BodyTypes.None == bodyType) {
                    continue;
                }
                // This is a bodytype we haven't seen before (e.g.
                // because it is newly created through an update),
                // make a list of its parts now.
                if (mVisibleParts[(int)bodyType] == null || mVisibleParts[(int)bodyType].Length == 0) {
                    mVisibleParts[(int)bodyType] = (CASPart[])(CASLogicSingleton.GetVisibleCASParts(bodyType).ToArray(typeof(CASPart)));
                    mPreviouslyWornParts[(int)bodyType] = -1;
                }

                CASPart[] visibleParts = mVisibleParts[(int)bodyType];
                // The -1 check must come first, since -1 cannot index visibleParts.
                if (mPreviouslyWornParts[(int)bodyType] == -1 ||
                    visibleParts[mPreviouslyWornParts[(int)bodyType]].Key != part.Key) {
                    // If we didn't have a previously worn part, or the
                    // previously worn part of this type is different
                    // from the currently worn part, update our position in
                    // the part cache.
                    mPreviouslyWornParts[(int)bodyType] = -1;

                    // If the worn key is not in the list, the index stays -1 and nothing is queued
                    // for that body type.
                    for (int i = 0; i < visibleParts.Length; ++i) {
                        if (part.Key == visibleParts[i].Key) {
                            mPreviouslyWornParts[(int)bodyType] = i;

                            // Prepend the kCachWindowHalfWidth parts before i
                            // and behind i, in that order.  This will result in
                            // somewhat odd behavior when a request is both a
                            // neighbor and the currently wearing part, but since
                            // we do not normally (intentionally) enter that
                            // state, this should not be an issue.  It very may
                            // well turn out that no neighbors are being
                            // requested as preemptively cached boundary cases
                            // like this.
                            PrependNearbyRequests(bodyType, i);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads queued parts one at a time and returns as soon as CachePart reports the current
        /// one is not ready; that part is retried on the next call, not dequeued again.
        /// </summary>
        public void AdvanceRequests() {
            // No code here sets mAdvance to false, so this guard never returns early in what is
            // shown.
            if (!mAdvance) {
                return;
            }

            CASLogic CASLogicSingleton = CASLogic.GetSingleton();

            if (mCurrentRequest.Key == ResourceKey.kInvalidResourceKey) {
                // If this advancement is not encumbered by a request that has
                // already been initiated, start by checking if there are any
                // parts that are already loaded and move them to the front of
                // the queue (also unlocking their position in the cache if they
                // are cached parts).  This should ensure that they remain
                // loaded until they are released elsewhere (e.g. by a change in
                // category or when the Sim switches outfits).
                ClearLoadedRequests();

                if (mRequests.Count == 0) {
                    return;
                }

                mCurrentRequest = mRequests[0];
                mRequests.RemoveAt(0);
            }

            while (true) {
                if (!mBuilder.CachePart(mCurrentRequest.Key)) {
                    return;
                }

                // Most recently cached parts sit at the front, so the tail holds the oldest and is
                // evicted first.
                mCachedParts.Insert(0, mCurrentRequest);

                int size = mCachedParts.Count;
                if (size > kMaxCacheSize) {
                    mBuilder.UncachePart(mCachedParts[size - 1].Key);
                    mCachedParts.RemoveAt(size - 1);
                }

                ClearLoadedRequests();

                if (mRequests.Count == 0) {
                    // Resetting to a default part marks that no request is in flight, so the next
                    // call dequeues afresh.
                    mCurrentRequest = new CASPart();
                    return;
                }

                mCurrentRequest = mRequests[0];
                mRequests.RemoveAt(0);
            }
        }

        /// <summary>
        /// Uncaches every part this cache loaded and empties the list; parts still queued in
        /// mRequests are left there.
        /// </summary>
        public void FreeCachedParts() {
            foreach (CASPart part in mCachedParts) {
                mBuilder.UncachePart(part.Key);
            }

            mCachedParts.Clear();
        }

        /// <summary>
        /// Moves requests that are already cached to the front of mCachedParts, so the most
        /// recently wanted parts are the last to be evicted.
        /// </summary>
        private void ClearLoadedRequests() {
            while (mRequests.Count > 0) {
                if (!mCachedParts.Remove(mRequests[0])) {
                    // This part has not been cached (i.e. it is loaded but
                    // locked), and the locked status is not changing unless it
                    // is the current request (which is now loaded) or i has
                    // decided to load a different part inbetween UpdateRequests
                    // and UpdateManager.  Therefore, all other, succeeding
                    // requests do the same thing now, and we can return.
                    break;
                }

                mCachedParts.Insert(0, mRequests[0]);
                mRequests.RemoveAt(0);
            }
        }

        /// <summary>
        /// Queues parts either side of index, wrapping at both ends. With len 5, index 0 and half
        /// width 1, indices 4 and 1 are prepended.
        /// </summary>
        private void PrependNearbyRequests(BodyTypes bodyType, int index) {
            CASPart[] visibleParts = mVisibleParts[(int)bodyType];
            int len = visibleParts.Length;
            // Push the parts in series instead of in parallel so that parts
            // closer to the current part will get cached earlier
            for (int i = kCacheWindowHalfWidth; i > 0; --i) {
                // Modular arithmetic is kind of a pain with negative numbers, so
                // just add len to protect from -1 and such
                int lowerWindowIndex = (len + index - i) % len;
                PrependRequest(visibleParts[lowerWindowIndex]);

                int upperWindowIndex = (len + index + i) % len;
                PrependRequest(visibleParts[upperWindowIndex]);
            }
        }

        private void PrependRequest(CASPart part) {
            mRequests.Insert(0, part);
        }

        public void Dispose() {
            FreeCachedParts();
        }
    }
}

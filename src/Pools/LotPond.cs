/*
 * Turns a lot's pond into ice-skating terrain. The object first links itself to a world pond by
 * matching its own object id against the pond data for its lot. From that pond's best-fit
 * rectangle it re-centres itself, picks a skating direction and builds an outer lane and, on
 * larger ponds, an inner lane. Lanes are rebuilt on lot assignment, after build/buy mode and when
 * the first skater routes in, but never while the object is in use. Skating is allowed only while
 * ponds are frozen and an outer lane exists.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Skate = Sims3.Gameplay.Objects.SkatingRink.Skate;
using WatchSkaters = Sims3.Gameplay.Objects.SkatingRink.WatchSkaters;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;

namespace Sims3.Gameplay.Pools
{
    public class LotPond : SkatableTerrain, IBuildBuyListener, IPond
    {
        /// <summary>
        /// The multipliers below scale the rectangle's shorter side. For a 12 x 8 rectangle the
        /// shorter side is 8, giving an outer offset of 1.2 and an outer radius of 1.6.
        /// </summary>
        [Tunable, TunableComment("Range: positive floats < 1. (GPE default = 015) multiplier on the length of the shortest side of the rectangle of skating space to calculate the OutsideRouteOffset")]
        static float kOutsideRouteOffsetMinLengthMultiplier = .15f;
        [Tunable, TunableComment("Range: positive floats < 1. (GPE default = 0.2) multiplier on the length of the shortest side of the rectangle of skating space to calculate the OutsideRouteRadius")]
        static float kOutsideRouteRadiusMinLengthMultiplier = .20f;
        /// <summary>
        /// Both sides must reach this value, or no lanes are built and CustomCanSkateOnRinkTest
        /// reports the pond as too small.
        /// </summary>
        [Tunable, TunableComment("Range: positive floats. Minimum rectangle width and height placeable on a pond before sims can skate on it.")]
        static float kMinPondWidthAndHeightBeforeSkatable = 6f;
        [Tunable, TunableComment("Range: positive floats. For the max rectangle that can fix on a pond, the rectangle's width and height have to be at least this number before there can be an inner route.")]
        static float kMinPondWidthAndHeightForInnerRoute = 10f;
        [Tunable, TunableComment("Range: positive floats < 1. (GPE default = 0.35) multiplier on the length of the shortest side of the rectangle of skating space to calculate the InsideRouteOffset")]
        static float kInsideRouteOffsetMinLengthMultiplier = 0.35f;
        /// <summary>
        /// Circumference is 2 x (width + height) and the result is truncated. For 12 x 10 that is
        /// 44 x 0.05 = 2.2, so 2 skaters.
        /// </summary>
        [Tunable, TunableComment("Range: positive floats < 1. (GPE default = 0.05) multiplier on the circumference to calculate max number of people that can be in the inside route ")]
        static float kCircumferenceMultiplierForMaxSkatersInsideRoute = 0.05f;
        /// <summary>
        /// For 12 x 8 the circumference is 40, and 40 x 0.06667 = 2.67 truncates to 2 outer
        /// skaters.
        /// </summary>
        [Tunable, TunableComment("Range: positive floats < 1. (GPE default = 0.06667) multiplier on the circumference to calculate max number of people that can be in the outside route")]
        static float kCircumferenceMultiplierForMaxSkatersOutsideRoute = 0.06667f;
        /// <summary>
        /// These hashes name the icon and thought-balloon resources used by the thumbnail keys
        /// below.
        /// </summary>
        public static readonly ulong kIconNameHash = ResourceUtils.HashString64("hud_interactions_object_pond");
        public static readonly ulong kBalloonNameHash = ResourceUtils.HashString64("balloon_pond");

        /// <summary>
        /// A value of 0 means this object is not yet linked to a world pond. Resolution is retried
        /// lazily until a match is found.
        /// </summary>
        uint mPondId;

        public override void OnStartup()
        {
            AddInteraction(Skate.Singleton);
            AddInteraction(WatchSkaters.Singleton);
            // The id is resolved only if still 0, so an already linked pond is not searched again.
            if (mPondId == 0)
            {
                TryCalculatePondId();
            }
            SetHiddenFlags(~((HiddenFlags)0));
        }
        /// <summary>
        /// Asks the world for every pond id on this lot and keeps the first one whose recorded
        /// object id equals this object's id. With no lot, a world lot or no match, mPondId stays
        /// 0.
        /// </summary>
        private void TryCalculatePondId()
        {
            if (LotCurrent != null && !LotCurrent.IsWorldLot)
            {
                ulong lotId = LotCurrent.LotId;
                uint[] allPondIds = null;
                if (World.GetAllPondIds(lotId, ref allPondIds))
                {
                    PondInfo poInfo;
                    foreach (uint i in allPondIds)
                    {
                        poInfo = new PondInfo();
                        if (World.GetPondInfo(i, lotId, ref poInfo) && poInfo.mObjectID == this.ObjectId.mValue)
                        {
                            mPondId = poInfo.mID;
                            return;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The base class's request always recomputes shoreline points. Only
        /// RouteUpToSkatingLocation skips that step.
        /// </summary>
        protected override void CalculateSkatingRinkPaths()
        {
            CalculateSkatingRinkPaths(true);
        }

        /// <summary>
        /// The order matters. The id is resolved first and the method bails if there is none. It
        /// also bails while the object is in use, so lanes never change under skaters. If the world
        /// no longer has this pond, the object destroys itself instead of building lanes.
        /// </summary>
        private void CalculateSkatingRinkPaths(bool recalculateShorelinePoints)
        {
            if (mPondId == 0)
            {
                TryCalculatePondId();
            }
            if (mPondId == 0)
            {
                return;
            }
            if (UseCount > 0)
            {
                return;
            }
            PondInfo poInfo;
            poInfo = new PondInfo();
            if (!World.GetPondInfo(mPondId, LotCurrent.LotId, ref poInfo))
            {
                Destroy();
                return;
            }
            // Old lanes are cleared before rebuilding. The flag decides whether shoreline points
            // are recomputed too.
            ClearPondRinkCalculations(recalculateShorelinePoints);
            // This also moves and rotates the object to match the pond rectangle.
            Vector2 rect = SetCornerVectors(poInfo);
            float rectWidth = rect.x;
            float rectHeight = rect.y;
            if (rectWidth >= kMinPondWidthAndHeightBeforeSkatable && rectHeight >= kMinPondWidthAndHeightBeforeSkatable)
            {
                // A direction is rerolled on every rebuild, so skating direction can change
                // between sessions on the same pond.
                mIsClockwise = RandomUtil.CoinFlip();
                float minDimension = Math.Min(rectWidth, rectHeight);
                float circumference = (rectWidth + rectHeight) * 2;
                float outsideRouteOffsetMinLength = minDimension * kOutsideRouteOffsetMinLengthMultiplier;
                float outsideRouteRadius = minDimension * kOutsideRouteRadiusMinLengthMultiplier;
                mMaxSkatersOutsideRoute = (int)(circumference * kCircumferenceMultiplierForMaxSkatersOutsideRoute);
                Sims3.Gameplay.Objects.SkatingRink.CalculateOutsideSkateLane(ForwardVector, outsideRouteOffsetMinLength, 2, outsideRouteRadius, RotationModifier, mIsClockwise, mCornerVectors, ref mOuterRouteVerts);
                // Inner lanes need both sides at least 10. A 12 x 8 pond gets only the outer lane,
                // and its inner capacity is left unchanged.
                if (rectWidth >= kMinPondWidthAndHeightForInnerRoute && rectHeight >= kMinPondWidthAndHeightForInnerRoute)
                {
                    mMaxSkatersInsideRoute = (int)(circumference * kCircumferenceMultiplierForMaxSkatersInsideRoute);
                    float insideRouteOffsetMinLength = minDimension * kInsideRouteOffsetMinLengthMultiplier;
                    Sims3.Gameplay.Objects.SkatingRink.CalculateInsideSkateLane(ForwardVector, Position, insideRouteOffsetMinLength, 8, RotationModifier, mCornerVectors, ref mInnerRouteVerts);
                }
            }
        }

        /// <summary>
        /// Copies the pond's corners with pairs 0/1 and 2/3 swapped. Forward is then set along
        /// corner 3 to corner 0, and the position to the midpoint of diagonal 0–2 at the water's
        /// height. Width (corner 0 to 1) and height (corner 2 to 1) are measured flat, with y
        /// zeroed.
        /// </summary>
        private Vector2 SetCornerVectors(PondInfo info)
        {
            mCornerVectors = new Vector3[4];
            mCornerVectors[1] = info.mBestRectCorner0;
            mCornerVectors[0] = info.mBestRectCorner1;
            mCornerVectors[3] = info.mBestRectCorner2;
            mCornerVectors[2] = info.mBestRectCorner3;
            Vector3 a = mCornerVectors[0] - mCornerVectors[3];
            base.SetForward(a.Normalize());
            Vector3 vector = (mCornerVectors[0] + mCornerVectors[2]) / 2f;
            Vector3 newPosition = new Vector3(vector.x, info.mfWaterHeight, vector.z);
            SetPosition(newPosition);
            Vector3 a2 = mCornerVectors[1] - mCornerVectors[0];
            a2.y = 0f;
            float rectWidth = a2.Length();
            Vector3 b = mCornerVectors[1] - mCornerVectors[2];
            b.y = 0f;
            float rectHeight = b.Length();
            return new Vector2(rectWidth, rectHeight);
        }

        /// <summary>
        /// Returning false keeps skaters from being added to this object's use list when they
        /// register.
        /// </summary>
        protected override bool AddToUseListWhenRegisteringSkater
        {
            get
            {
                return false;
            }
        }

        public override ThumbnailKey GetThumbnailKey()
        {
            // Uses the pond icon at small size; the balloon key below uses a different hash at
            // medium size.
            return new ThumbnailKey(new ResourceKey(kIconNameHash, 796721156U, 0U), ThumbnailSize.Small);
        }

        public override ThumbnailKey GetThoughtBalloonThumbnailKey()
        {
            return new ThumbnailKey(new ResourceKey(kBalloonNameHash, 796721156U, 0U), ThumbnailSize.Medium);
        }

        public override void InternalOnSetLotCurrent(Lot lot)
        {
            base.InternalOnSetLotCurrent(lot);
            // Lanes are built on lot assignment only while the pond is still unlinked and the lot
            // is not the world lot. CalculateSkatingRinkPaths attempts the linking itself.
            if (mPondId == 0)
            {
                if (lot != null)
                {
                    if (!lot.IsWorldLot)
                    {
                        CalculateSkatingRinkPaths();
                    }
                }
            }
        }

        public void OnEnterBuildBuyMode()
        {
        }

        /// <summary>
        /// Leaving build/buy rebuilds lanes from the pond's current data unless it is in use. A
        /// pond removed from the world makes this object destroy itself.
        /// </summary>
        public void OnExitBuildBuyMode()
        {
            if (UseCount <= 0)
            {
                CalculateSkatingRinkPaths();
            }
        }

        public override bool CustomCanSkateOnRinkTest(ref GreyedOutTooltipCallback callback)
        {
            // An outer lane exists only when the rectangle passed the minimum-size check.
            bool canSkateOnPond = !(mOuterRouteVerts == null);
            if (!PondManager.ArePondsFrozen())
            {
                // With Seasons disabled the pond counts as liquid at freeze level 0. The test then
                // fails without setting any tooltip.
                float freezeLevel = SeasonsManager.Enabled ? SeasonsManager.PondFreezeLevel : 0;
                PondState pondState = SeasonsManager.Enabled ? SeasonsManager.CurrentPondState : PondState.Liquid;
                if (canSkateOnPond)
                {
                    // While ponds are not frozen, the melting tooltip is set only for ponds large
                    // enough to skate. Either way the test fails.
                    if (pondState == PondState.TryingToMelt ||
                          (pondState == PondState.FreezingMelting && freezeLevel >= PondManager.kPondFreezeLevelToShowUnstableIceTooltip))
                    {
                        callback = InteractionInstance.CreateTooltipCallback(PondManager.LocalizeString("PondsTryingToMeltGreyedOutTooltip"));
                    }
                }
                return false;
            }
            else if (!canSkateOnPond)
            {
                // Ponds are frozen here, so the only thing blocking skating is the missing lane.
                callback = InteractionInstance.CreateTooltipCallback(PondManager.LocalizeString("PondTooSmallGreyedOutTooltip"));
                return false;
            }
            return true;
        }

        public override bool HasRoomForAnotherSkaterToJoin()
        {
            // The limit is MaxSkatersTotal across both lanes.
            return GetTotalNumberOfSkaters() < MaxSkatersTotal;
        }

        public override IEnumerable<Sim> GetSimsForAskToJoinList(Sim actor)
        {
            // Candidates are every sim on the asking sim's current lot, not only sims near the
            // pond.
            return actor.LotCurrent.GetSims();
        }

        public override bool RouteUpToSkatingLocation(Sim sim, Skate interaction, out int entranceUsed)
        {
            bool success = base.RouteUpToSkatingLocation(sim, interaction, out entranceUsed);
            // The first skater to arrive on an unused pond gets freshly built lanes, without
            // recomputing shoreline points. This also rerolls the skating direction.
            if (success && UseCount <= 0 && mSkaters == null)
            {
                CalculateSkatingRinkPaths(false);
            }
            return success;
        }

        public bool CanSkateOnPond(Sim actor, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Delegates to the skate interaction's shared test, so pond-specific checks still run
            // through CustomCanSkateOnRinkTest.
            return Skate.SharedCanSkateOnObjectTest(actor, this, true, ref greyedOutTooltipCallback);
        }

        public SkatableTerrain GetSkatableTerrainForActor(Sim actor, Vector3 hitPoint, bool doDistanceToHitpointCheck)
        {
            // The hit point and distance flag are ignored; the pond is always its own skatable
            // terrain.
            return this;
        }

        public bool DEBUG_CanDrawSkateRink()
        {
            // Corners exist only after a rebuild has reached SetCornerVectors.
            return !(mCornerVectors == null);
        }

        public bool DEBUG_HasDrawObjects()
        {
            return !(mDrawObjects == null);
        }

        public void DEBUG_DrawSkateRink()
        {
            DrawRink();
        }

        public void DEBUG_UndrawSkateRink()
        {
            Sims3.Gameplay.Objects.SkatingRink.UndrawRink(ref mDrawObjects);
        }

        public Vector3 RepresentativePondPosition()
        {
            // After a rebuild this is the centre of the pond rectangle at water height.
            return Position;
        }



        public bool ContainsSimsCurrentSkatingArea(Sim sim, out ISkatableObject skatingLocation)
        {
            // skatingLocation receives the current Skate target even when it is another object.
            // Only the return value says whether that target is this pond.
            skatingLocation = null;
            Skate skateInteraction = sim.CurrentInteraction as Skate;
            if (skateInteraction != null)
            {
                skatingLocation = skateInteraction.Target as ISkatableObject;
                return (skateInteraction.Target == this);
            }
            return false;
        }

        public Vector3[] GetShorelinePoints(Vector3 unusedSimPos)
        {
            // The sim position is ignored; the pond's own shoreline points are returned.
            return GetShorelinePoints();
        }
        public override ISkatableObject GetSkatableObjectForAskToJoin(Sim simJoining)
        {
            return this;
        }
    }

}

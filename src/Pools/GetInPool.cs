/*
 * Sends a Sim into a pool or fountain, either normally or skinny dipping, choosing the route and
 * the queue name from the Sim's traits. The nested Definition decides whether the interaction is
 * offered and, on creation, stores a localization key on the instance for the queue label.
 * GetInPool.Test rechecks the fountain and skinny-dip rules when the instance runs. Run plans a
 * route to an inside slot of the pool's portal component, but a Daredevil may instead take a free
 * diving board of this pool when that route comes out shorter after a bonus. Commodity updates
 * bracket the routing, and routing success is what Run returns.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.Pools
{
    public sealed class GetInPool : Interaction<Sim, Pool>
    {
        /// <summary>
        /// Plain entry uses this definition with skinny dipping off; SkinnyDipSingleton is the same
        /// definition with it on.
        /// </summary>
        public static readonly InteractionDefinition Singleton = new Definition();
        public static readonly InteractionDefinition SkinnyDipSingleton = new SkinnyDipDefinition();

        /// <summary>
        /// Zero means no buddy; any other value makes Test replace the base test with a skinny-dip
        /// location check at the pool's position.
        /// </summary>
        private ulong mSkinnyDipBuddyID;
        /// <summary>
        /// Set by Definition.CreateInstance and read by GetInteractionName, so it stays null on an
        /// instance made any other way.
        /// </summary>
        private string mInteractionQueueNameKey;

        public ulong SkinnyDippingBuddyID
        {
            get
            {
                return this.mSkinnyDipBuddyID;
            }
            set
            {
                this.mSkinnyDipBuddyID = value;
            }
        }

        public override bool Test()
        {
            // Humans may never enter a fountain-type pool, whatever the other checks would say.
            if (this.Target is IBuildableFountain && this.Actor.IsHuman)
            {
                return false;
            }
            if (this.SkinnyDippingBuddyID != 0UL)
            {
                GreyedOutTooltipCallback text = null;
                return Pool.CanSkinnyDipAtLocation(this.Actor, this.Target.Position, ref text, true, false);
            }
            return base.Test();
        }

        public override string GetInteractionName()
        {
            return Localization.LocalizeString(this.mInteractionQueueNameKey, new object[0]);
        }

        protected override bool Run()
        {
            Slot[] routingSlotsForGroup = this.Target.PoolPortalComponent.GetRoutingSlotsForGroup(PoolPortalComponent.RoutingSlotGroup.Inside);
            Route route = this.Actor.CreateRoute();
            // The plain route is planned first; its distance is the bar any diving-board route has
            // to beat.
            RoutePlanResult routePlanResult = route.PlanToSlot(this.Target, routingSlotsForGroup, null, true);
            Route route2 = null;
            if (this.Actor.TraitManager.HasElement(TraitNames.Daredevil))
            {
                // A failed plain plan counts as infinitely long, so any board route that succeeds
                // will win.
                float num = routePlanResult.Succeeded() ? routePlanResult.mDistanceTotal : float.MaxValue;
                List<DivingBoard> list = new List<DivingBoard>();
                // Only boards that are free and belong to this very pool are considered.
                foreach (DivingBoard divingBoard in this.Target.LotCurrent.GetObjects<DivingBoard>())
                {
                    if (!divingBoard.InUse && divingBoard.GetSwimmingPool() == this.Target)
                    {
                        list.Add(divingBoard);
                    }
                }
                foreach (DivingBoard currentBoard in list)
                {
                    this.Target.PoolPortalComponent.GetRoutingSlotsForGroup(PoolPortalComponent.RoutingSlotGroup.Inside);
                    Route route3 = this.Actor.CreateRoute();
                    // Preferring the board's portal makes the planner route through that board, to
                    // the same inside slots found above.
                    route3.SetPreferredPortal(currentBoard.ObjectId);
                    RoutePlanResult routePlanResult2 = route3.PlanToSlot(this.Target, routingSlotsForGroup, null, true);
                    // The bonus shortens each board route before comparing: with a plain distance
                    // of 10 and a board route of 12, a bonus of 3 gives 9, so the board wins. A
                    // board plan that failed is skipped even if its adjusted distance is smaller.
                    float num2 = routePlanResult2.mDistanceTotal - SwimHere.DareDevilDivingBoardDelta;
                    if (num2 < num && routePlanResult2.Succeeded())
                    {
                        num = num2;
                        route2 = route3;
                    }
                }
            }
            // Commodity updates start before routing and end with the routing result, so they
            // cover the whole walk or dive.
            base.BeginCommodityUpdates();
            bool flag = false;
            // A chosen board route is followed as planned; otherwise the Sim routes to the point
            // of the slot the plain plan picked. With neither, flag stays false and Run fails.
            if (route2 != null)
            {
                flag = this.Actor.DoRoute(route2);
            }
            else if (routePlanResult.Succeeded())
            {
                // The destination slot hash becomes a Slot so its world matrix, and from it the
                // position, can be read off the pool.
                Slot destSlotNameHash = (Slot)routePlanResult.mDestSlotNameHash;
                Matrix44 matrixOfSlot = this.Target.GetMatrixOfSlot(destSlotNameHash);
                Vector3 v = matrixOfSlot.pos.V3;
                flag = this.Actor.RouteToPoint(v);
            }
            // The hydrophobic tip is only shown after the Sim actually got in.
            if (flag && this.Actor.HasTrait(TraitNames.Hydrophobic))
            {
                TraitTipsManager.ShowTraitTip(344525470744996480UL, this.Actor, TraitTipsManager.TraitTipCounterIndex.Hydrophobic, TraitTipsManager.kHydrophobicCountOfSwimsInPool);
            }
            base.EndCommodityUpdates(flag);
            return flag;
        }

        public override ThumbnailKey GetIconKey()
        {
            // The icon resource is keyed by the hash computed once below, at medium thumbnail
            // size.
            return new ThumbnailKey(new ResourceKey(GetInPool.kIconNameHash, 796721156U, 0U), ThumbnailSize.Medium);
        }

        private static readonly ulong kIconNameHash = ResourceUtils.HashString64("hud_interactions_object_swimmingpool");

        private class Definition : InteractionDefinition<Sim, Pool, GetInPool>, IUsableWhileOnFire, IUsableDuringFire
        {
            /// <summary>
            /// Chooses between the plain and skinny-dip variants; it is fixed when the definition
            /// is constructed.
            /// </summary>
            private bool mIsSkinnyDipping;

            public bool IsSkinnyDipping
            {
                get
                {
                    return this.mIsSkinnyDipping;
                }
            }

            public Definition() : base()
            {
                this.mIsSkinnyDipping = false;
            }

            public Definition(bool isSkinnyDipping) : base()
            {
                this.mIsSkinnyDipping = isSkinnyDipping;
            }

            protected override bool Test(Sim a, Pool target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // The plain variant is refused to a Sim who is already naked; the skinny-dip
                // variant accepts any outfit here.
                if (!this.mIsSkinnyDipping && a.CurrentOutfitCategory == OutfitCategories.Naked)
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Checks run in order and stop at the first failure: base test, actor is a Sim, not
            /// tired when autonomous, older than toddler, not hydrophobic when autonomous, not a
            /// human at a fountain, then the variant rule.
            /// </summary>
            public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                InteractionTestResult interactionTestResult = base.Test(ref parameters, ref greyedOutTooltipCallback);
                if (interactionTestResult != InteractionTestResult.Pass)
                {
                    return interactionTestResult;
                }
                Sim sim = parameters.Actor as Sim;
                if (sim == null)
                {
                    return InteractionTestResult.GenericFail;
                }
                if (parameters.Autonomous)
                {
                    if (sim.BuffManager.HasAnyElement(new BuffNames[]
                    {
                        BuffNames.Fatigued,
                        BuffNames.Exhausted,
                        BuffNames.ExhaustedPet
                    }))
                    {
                        return InteractionTestResult.GenericFail;
                    }
                }
                if (sim.SimDescription.ToddlerOrBelow)
                {
                    return InteractionTestResult.GenericFail;
                }
                if (sim.HasTrait(TraitNames.Hydrophobic) && parameters.Autonomous)
                {
                    return InteractionTestResult.GenericFail;
                }
                bool flag = true;
                // A target that is not a Pool gives null here, which sends even the skinny-dip
                // variant down the plain posture check below.
                Pool pool = parameters.Target as Pool;
                if (pool is IBuildableFountain && sim.IsHuman)
                {
                    return InteractionDefinitionUtilities.FromBool(false);
                }
                if (this.mIsSkinnyDipping && pool != null)
                {
                    SwimmingInPool swimmingInPool = sim.Posture as SwimmingInPool;
                    // A Sim already skinny dipping in this same pool is not offered it again.
                    if (swimmingInPool != null && swimmingInPool.ContainerPool == pool && sim.IsSkinnyDipping())
                    {
                        return InteractionTestResult.GenericFail;
                    }
                    flag = Pool.CanSkinnyDipAtLocation(sim, pool.Position, ref greyedOutTooltipCallback);
                }
                else
                {
                    // Plain entry is blocked while swimming already, relaxing on a pool lounger or
                    // carrying a child.
                    flag = !(sim.Posture is SwimmingInPool) && !(sim.Posture is PoolLounger.RelaxingPosture) && !(sim.Posture is CarryingChildPosture);
                }
                return InteractionDefinitionUtilities.FromBool(flag);
            }

            public override string GetInteractionName(ref InteractionInstanceParameters parameters)
            {
                return Localization.LocalizeString(this.GetInteractionNameKey(ref parameters), new object[0]);
            }

            protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
            {
                GetInPool getInPool = base.CreateInstance(ref parameters) as GetInPool;
                // The key is computed from the same parameters as the menu name, so the queued
                // label matches what was picked.
                getInPool.mInteractionQueueNameKey = this.GetInteractionNameKey(ref parameters);
                return getInPool;
            }

            private string GetInteractionNameKey(ref InteractionInstanceParameters parameters)
            {
                // Skinny dipping reads as extreme for a Daredevil or a Sim with the Blizzard buff.
                if (this.mIsSkinnyDipping)
                {
                    if (parameters.Actor.TraitManager.HasElement(TraitNames.Daredevil) || parameters.Actor.BuffManager.HasElement(BuffNames.Blizzard))
                    {
                        return "Gameplay/Pools/SkinnyDipHere:ExtremeInteractionName";
                    }
                    return "Gameplay/Pools/SkinnyDipHere:InteractionName";
                }
                else
                {
                    // Natural Born Performer is checked first, so a Sim who is also a Daredevil
                    // gets that name rather than the extreme one.
                    if (parameters.Actor.TraitManager.HasElement(TraitNames.NaturalBornPerformer))
                    {
                        return "Gameplay/Pools:NBPInteractionName";
                    }
                    if (parameters.Actor.TraitManager.HasElement(TraitNames.Daredevil))
                    {
                        return "Gameplay/Pools:ExtremeSwimInPool";
                    }
                    return "Gameplay/Pools:SwimInPool";
                }
            }
        }

        /// <summary>
        /// Only fixes the skinny-dip flag to true; all tests and naming come from Definition.
        /// </summary>
        private class SkinnyDipDefinition : Definition
        {
            public SkinnyDipDefinition() : base(true)
            {
            }
        }
    }
}

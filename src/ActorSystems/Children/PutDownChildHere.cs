/*
 * Lets a sim carrying a child click a terrain point to set the child down there. The definition
 * test rejects hit types listed in kProhibitedHitTypes and points the actor cannot route to. It
 * also rejects, for a child from another household, points off the lot the sim stands on. Init
 * stores the clicked point, which then serves as target lot, target position and the hit when
 * parameters are rebuilt. Run queues a PutDownChild of type SpecificSpot aimed at that point.
 */
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.UI;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ActorSystems;
using Sims3.Metadata;

namespace Sims3.Gameplay.ActorSystems.Children
{
    internal sealed class PutDownChildHere : ImmediateInteraction<Sim, Terrain>
    {
        [DoesntRequireTuning]
        private sealed class Definition : ImmediateInteractionDefinition<Sim, Terrain, PutDownChildHere>, IOverridesVisualType, IOverridesAgeTests
        {
            public InteractionVisualTypes GetVisualType => InteractionVisualTypes.Standard;

            protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return a.CarryingChildPosture != null;
            }

            public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                Sim sim = parameters.Actor as Sim;
                InteractionTestResult interactionTestResult = base.Test(ref parameters, ref greyedOutTooltipCallback);

                // A failing base result is returned as is, before any of the checks below.
                if (!InteractionDefinitionUtilities.IsPass(interactionTestResult))
                {
                    return interactionTestResult;
                }

                // Both conditions must hold to fail. A child of the sim's own household may go
                // anywhere, and another household's child only on the sim's current lot.
                if (sim.CarryingChildPosture.Child.Household != sim.Household && sim.LotCurrent != LotManager.GetLotAtPoint(parameters.Hit.mPoint))
                {
                    return InteractionTestResult.GenericFail;
                }

                for (int i = 0; i < kProhibitedHitTypes.Length; i++)
                {
                    if (kProhibitedHitTypes[i] == parameters.Hit.mType)
                    {
                        return InteractionTestResult.Gen_BadTerrainType;
                    }
                }

                Route route = parameters.Actor.CreateRoute();
                // The last gate is whether a route from the actor can reach the clicked point.
                return InteractionDefinitionUtilities.FromBool(route.IsPointRoutable(parameters.Hit.mPoint));
            }

            protected override string GetInteractionName(Sim a, Terrain target, InteractionObjectPair interaction)
            {
                if (a.CarryingChildPosture == null)
                {
                    // Without a carried child, a fixed placeholder name is returned.
                    return "PutDownChild (Invalid)";
                }

                // The name is localized with the gender and age of the carrying posture's
                // container.
                Sim sim = a.CarryingChildPosture.Container as Sim;
                return ChildUtils.Localize(sim.IsFemale, "PutDownHere" + sim.SimDescription.Age, sim);
            }

            public SpecialCaseAgeTests GetSpecialCaseAgeTests()
            {
                return SpecialCaseAgeTests.None;
            }
        }

        [Tunable]
        [TunableComment("Routable hit types this interaction should be disallowed for. (GameObjectHits)")]
        public static GameObjectHitType[] kProhibitedHitTypes = new GameObjectHitType[1] { GameObjectHitType.Wall };

        [Tunable]
        [TunableComment("Routable hit types this interaction should be disallowed for. (TerrainTypes)")]
        public static TerrainType[] kProhibitedTerrainTypes = new TerrainType[1] { TerrainType.PoolWater };

        public static readonly InteractionDefinition Singleton = new Definition();

        private static readonly ulong kIconNameHash = ResourceUtils.HashString64("hud_interactions_place_child");

        /// <summary>
        /// Clicked point captured in Init; every later target query reads it.
        /// </summary>
        private Vector3 Destination;

        public override void Init(ref InteractionInstanceParameters parameters)
        {
            base.Init(ref parameters);
            Destination = parameters.Hit.mPoint;
        }

        public override Lot GetTargetLot()
		{
            return LotManager.GetLotAtPoint(Destination);
        }

        public override Vector3 GetTargetPosition()
		{
            return Destination;
        }

        public override InteractionInstanceParameters GetInteractionParameters()
		{
            // Rebuilds parameters with a fake hit at Destination, so the rebuilt parameters carry
            // the stored point rather than the original click.
            return new InteractionInstanceParameters(base.InteractionObjectPair, base.InstanceActor, GetPriority(), Autonomous, CancellableByPlayer, InteractionInstance.CreateFakeGameObjectHit(Destination));
        }

        protected override bool Run()
        {
            if (Actor.IsActiveFirefighter && Occupation.SimIsWorkingAtJobOnLot(Actor, GetTargetLot()))
            {
                // Firefighters working on the destination lot get Fire priority, which the queued
                // put-down inherits through GetPriority below.
                SetPriority(new InteractionPriority(InteractionPriorityLevel.Fire, float.MinValue));
            }

            // The put-down targets the carrying posture's container and is added to the actor's
            // queue rather than pushed as a continuation. Run succeeds once it is added.
            PutDownChild putDownChild = PutDownChild.Singleton.CreateInstance(Actor.CarryingChildPosture.Container, Actor, GetPriority(), false, true) as PutDownChild;
            putDownChild.PutDownType = ChildUtils.Where.SpecificSpot;
            putDownChild.PutDownTargetLocation = Destination;
            Actor.InteractionQueue.Add(putDownChild);
            return true;
        }

        public override ThumbnailKey GetIconKey()
		{
            // The small thumbnail is keyed by the hash of the icon name computed once in
            // kIconNameHash.
            return new ThumbnailKey(new ResourceKey(PutDownChildHere.kIconNameHash, 796721156u, 0u), ThumbnailSize.Small);
        }
    }
}

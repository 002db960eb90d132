/*
 * Lets a Genius sim autonomously stop and contemplate where it stands. Definition.Test allows it
 * only when the sim is not Fascinated and not swimming in a pool, is on a residential lot or a lot
 * with a meta-autonomy venue type, and has more than one game object within the tuned
 * contemplation distance. Run does no work itself. It builds the terrain Contemplate interaction
 * and queues it to follow.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;

using Sim = Sims3.Gameplay.Actors.Sim;
using Lot = Sims3.Gameplay.Core.Lot;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Abstracts;


namespace Sims3.Gameplay.Core
{
    internal sealed class ContemplateSomethingAutonomous : ImmediateInteraction<Sim, Lot>
    {
        protected override bool Run()
        {
            // Contemplate targets the terrain singleton rather than the lot, and keeps this
            // interaction's priority.
            Terrain.Contemplate contemplate = Terrain.Contemplate.Singleton.CreateInstance(Terrain.Singleton, Actor, GetPriority(), true, true) as Terrain.Contemplate;
            // The destination is the sim's current position, so no routing is needed before
            // contemplating.
            contemplate.SetDestination(Actor.Position);

            // The push result is not checked, so Run reports success even if the queue refuses the
            // continuation.
            Actor.InteractionQueue.PushAsContinuation(contemplate, false);
            return true;
        }

        public static readonly InteractionDefinition Singleton = new Definition();

        private static readonly ulong kIconNameHash = ResourceUtils.HashString64("hud_interactions_contemplate");

        public override ThumbnailKey GetIconKey()
        {
            return new ThumbnailKey(new ResourceKey(kIconNameHash, 0x2F7D0004, 0), ThumbnailSize.Medium);
        }

        internal sealed class Definition : InteractionDefinition<Sim, Lot, ContemplateSomethingAutonomous>
        {
            protected override string GetInteractionName(Sim a, Lot target, InteractionObjectPair interaction)
            {
                return Localization.LocalizeString(a.IsFemale, "Gameplay/Actors/Contemplate:InteractionName");
            }

            protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (a != null && a.TraitManager.HasElement(TraitNames.Genius) && !a.BuffManager.HasElement(BuffNames.Fascinated) && !(a.Posture is SwimmingInPool))
                {
                    Lot lotCurrent = a.LotCurrent;
                    if (lotCurrent.IsResidentialLot || lotCurrent.GetMetaAutonomyVenueType() != MetaAutonomyVenueType.None)
                    {
                        // At least two game objects must be in range. With a count of exactly 1
                        // the test fails.
                        return Queries.CountObjects<GameObject>(a.Position, TraitTuning.GeniusTraitContemplateDistance) > 1u;
                    }
                }
                return false;
            }
        }
    }
}

/*
 * Keeps a dog that is already in a pool swimming. With a tunable chance it swims toward another
 * sim using the same pool. If there is no such sim, the roll fails, the dog is already close, or
 * that route fails, it wanders a random number of times inside its current room instead.
 * Hydrophobic dogs may then show a dislike balloon. Commodity updates run across the whole
 * interaction and end with the last routing result.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.SimIFace;
using System.Collections.Generic;

namespace Sims3.Gameplay.Pools
{
    internal sealed class DoggySwimAround : Interaction<Sim, Pool>
    {
        public static readonly InteractionDefinition Singleton = new Definition();
        [Tunable]
        [TunableComment("The wander distance (in meters) for Sims swimming around in the pool autonomously.")]
        private static float kSwimAroundWanderDistance = 2f;
       
        [Tunable]
        [TunableComment("Number of times to route wander around while running this interaction.")]
        private static int[] kNumberOfTimesToSwimAroundWander = new int[] { 3, 10 };
       
        [Tunable]
        [TunableComment("Chance that a dog will swim choose to swim near other sims in the pool.")]
        private static float kChanceToSwimNearOtherSims = 0.6f;
        [Tunable]
        [TunableComment("Chance that a hydrophobic dog will show the hates swimming icon after routing.")]
        private static float kChanceToShowHydrophobicThoughtBalloon = 1f;

        protected override bool Run()
        {
            StandardEntry(false);
            BeginCommodityUpdates();
            bool flag = false;
            // Test requires the posture container to be the target pool, so this cast yields that
            // pool.
            Pool pool = Actor.Posture.Container as Pool;
            List<Sim> actorsUsingMe = pool.ActorsUsingMe;
            // Taking the actor out of the list stops the dog from picking itself as the sim to
            // swim toward.
            actorsUsingMe.Remove(Actor);
            if (actorsUsingMe.Count > 0 && RandomUtil.RandomChance01(kChanceToSwimNearOtherSims))
            {
                Sim randomObjectFromList = RandomUtil.GetRandomObjectFromList<Sim>(actorsUsingMe);
                float distanceToObjectSquared = Actor.GetDistanceToObjectSquared(randomObjectFromList);
                // The squared distance is compared with 1, so a dog already within 1 meter does
                // not route. flag stays false and the dog wanders instead.
                if (distanceToObjectSquared > 1f)
                {
                    // The radius arguments are 1 and kSwimAroundWanderDistance, which defaults to
                    // 2.
                    flag = Actor.RouteToDynamicObjectRadius(randomObjectFromList, 1f, kSwimAroundWanderDistance, null, new Route.RouteOption[0]);
                }
            }
            if (!flag)
            {
                // With the default bounds {3, 10}, this draws a count of passes in the 3 to 10
                // range.
                int num = RandomUtil.GetInt(kNumberOfTimesToSwimAroundWander[0], kNumberOfTimesToSwimAroundWander[1]);
                for (int i = 0; i < num; i++)
                {
                    // With the default distance of 2, each pass wanders between 2 and 4 meters,
                    // restricted to the actor's room. Only the last pass's result survives in
                    // flag, so earlier failed passes do not affect success.
                    flag = Actor.Wander(kSwimAroundWanderDistance, 2f * kSwimAroundWanderDistance, RouteDistancePreference.PreferNothing, new int[]
                    {
                        Actor.RoomId
                    }, false);
                }
            }
            // At the default chance of 1, every hydrophobic dog shows the balloon, whether or not
            // its routing succeeded.
            if (Actor.HasTrait(TraitNames.HydrophobicPet) && RandomUtil.RandomChance01(kChanceToShowHydrophobicThoughtBalloon))
            {
                ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.BalloonData("balloon_swimmingpool");
                balloonData.LowAxis = ThoughtBalloonAxis.kDislike;
                Actor.ThoughtBalloonManager.ShowBalloon(balloonData);
            }
            EndCommodityUpdates(flag);
            StandardExit(false, false);
            return flag;
        }

        private sealed class Definition : InteractionDefinition<Sim, Pool, DoggySwimAround>
        {
            protected override bool Test(Sim a, Pool target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // Offered only when the dog's posture container is the target pool.
                return a.Posture.Container == target;
            }
        }
    }
}

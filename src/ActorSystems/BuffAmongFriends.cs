/*
 * Defines the among-friends buff, which adds no behavior to its base buff and only carries two
 * tunables, a distance and a friend count, exposed through read-only static properties.
 */
using System;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffAmongFriends : Buff
    {
        [Tunable]
        [TunableComment("Range: Positive floats. Description: All friends around a sim and within this distance contribute to the sim feeling among friends.")]
        private static float kAmongFriendsDistance = 5.0f;

        /// <summary>
        /// Default 1; the getter returns it as tuned, with no clamping, so any value set in tuning
        /// reaches callers unchanged.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Non-negative integers. Description: This is the number of friends around a sim that causes the sim to feel among friends.")]
        private static int kAmongFriendsSimCount = 1;

        public static float AmongFriendsDistance
        {
            get
            {
                return kAmongFriendsDistance;
            }

        }

        public static int AmongFriendsSimCount
        {
            get
            {
                return kAmongFriendsSimCount;
            }

        }

        public BuffAmongFriends(BuffData info)
            : base(info)
        { }
    }
}

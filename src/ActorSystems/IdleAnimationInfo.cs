/*
 * Groups the idles that may play for one interaction slot, together with the interaction name,
 * animation type, a playing-time range and a positive or negative flag. Idles come in through the
 * constructors or AddAnimation, and AnimationTime draws a time from the stored range.
 */
using System;
using Sims3.Gameplay;
using Sims3.Gameplay.Core;
using Sims3.SimIFace.CAS;
using System.Collections.Generic;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class IdleAnimationInfo
    {
        // Stores info about chiclets and their idles. We want to be able to randomly choose from a selection of
        // different idles based on the chiclet slot
        public String InteractionName;
        public String AnimationType;
        float AnimationTimeMin;
        float AnimationTimeMax;
        // true positive, false negative
        public bool Positive;
        public List<IdleInfo> Animations;

        /// <summary>
        /// Leaves Animations null, so the list has to be assigned before AddAnimation is called.
        /// </summary>
        public IdleAnimationInfo()
        {
        }
        
        /// <summary>
        /// Sets both time bounds to -1 and leaves Positive false; the list starts with the one idle
        /// given.
        /// </summary>
        public IdleAnimationInfo(IdleInfo animation)
        {
            InteractionName = null;
            AnimationType = null;
            AnimationTimeMin = -1;
            AnimationTimeMax = -1;
            Animations = new List<IdleInfo>();
            Animations.Add(animation);
        }

        public IdleAnimationInfo(string interactionName, string animationType, float animationTimeMin, float animationTimeMax, IdleInfo animation, bool positive)
        {
            InteractionName = interactionName;
            AnimationType = animationType;
            AnimationTimeMin = animationTimeMin;
            AnimationTimeMax = animationTimeMax;
            Animations = new List<IdleInfo>();
            Positive = positive;
            Animations.Add(animation);
        }

        public void AddAnimation(IdleInfo animation)
        {
            Animations.Add(animation);
        }

        public float AnimationTime
        {
            // Calls RandomUtil.GetFloat on every read, so two reads can return different times.
            get { return RandomUtil.GetFloat(AnimationTimeMin, AnimationTimeMax); }
        }
    }
}

/*
 * Defines a weed object that can stand alone or be parented, for example to Soil. A lone weed
 * offers its own Weed interaction, which routes the Sim, plays a timed weeding loop and then
 * destroys the weed. A parented weed instead shows its parent's interactions and debug
 * interactions alongside its own, falls back to the parent when asked whether any interaction
 * exists, and lets the user pick it up only when the parent Soil allows it.
 */
using System;
using System.Collections.Generic;

using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.ObjectComponents;
using Sims3.UI;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.Gardening
{
    public class Weeds : GameObject
    {
        public Weeds()
        { }

        public override void OnStartup()
        {
            base.AddInteraction(Weed.Singleton);
        }

        /// <summary>
        /// Pickup follows the parent soil's rule; a weed with no Soil parent can never be picked up
        /// by hand.
        /// </summary>
        public override bool HandToolAllowUserPickup()
        {
            Soil soil = this.Parent as Soil;
            if (soil == null)
            {
                return false;
            }
            return soil.HandToolAllowUserPickup();
        }

        #region Overrides of GameObject

        /// <summary>
        /// A parented weed adds the parent's interactions to its own list, so clicking the weed
        /// shows the parent's menu as well.
        /// </summary>
        public override List<InteractionObjectPair> GetAllInteractionsForActor(IActor s)
        {
            if (Parent != null)
            {
                List<InteractionObjectPair> list = base.GetAllInteractionsForActor(s);
                AddInteractionsForObject(s, Parent, ref list);
                return list;
            }
            return base.GetAllInteractionsForActor(s);
        }
        /// <summary>
        /// The parent is asked only when this weed has no interaction of its own.
        /// </summary>
        public override bool HasAnyInteraction(IActor actor, ref InteractionInstanceParameters parameters)
		{
			bool result = base.HasAnyInteraction(actor, ref parameters);
			if (result)
			{
				return true;
			}
			if (this.Parent != null)
			{
				return this.Parent.HasAnyInteraction(actor, ref parameters);
			}
			return false;
		}
        public override List<InteractionObjectPair> GetAllDebugInteractionsForActor(IActor s)
        {
            if (Parent != null)
            {
                List<InteractionObjectPair> list = base.GetAllDebugInteractionsForActor(s);
                AddDebugInteractionsForObject(s, Parent, ref list);
                return list;
            }

            return base.GetAllDebugInteractionsForActor(s);
        }

        #endregion

        [Tunable]
        [TunableComment("Range:  0 - ?  Description:  Time to weed non garden weed")]
        private static float kSimMinutesToWeed = 20f;

        private sealed class Weed : Interaction<Sim, Weeds>
        {
            private sealed class Definition : InteractionDefinition<Sim, Weeds, Weed>
            {
                /// <summary>
                /// Offered only on weeds with no parent; a parented weed relies on its parent's
                /// interactions.
                /// </summary>
                protected override bool Test(Sim a, Weeds target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return target.Parent == null;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                if (!Plant.DoPlantRouteAndCheckInUse(Actor, Target))
                {
                    return false;
                }

                StandardEntry();

                BeginCommodityUpdates();

                EnterStateMachine("plantMedium", "Enter Standing", "x");

                AnimateSim("Loop Weed");
                // Weeding lasts kSimMinutesToWeed, 20 sim minutes by default.
                bool wasSuccessful = DoTimedLoop(kSimMinutesToWeed);

                AnimateSim("Exit Standing");

                // The weed is faded out and destroyed after the loop whether or not it ran to
                // completion; the loop's result is only passed back as the return value.
                Target.FadeOut(true);
                Target.Destroy();

                EndCommodityUpdates(true);
                StandardExit();

                return wasSuccessful;
            }

        }

    }
}

/*
 * Holds static effect methods for alchemy recipes; each takes the drinker's actor, the target Sim
 * and the recipe. One plays the Large and In Charge animation, one frees a lamp-bound genie when
 * the recipe can remove the Genie occult, and one makes a non-vampire retch.
 */
using Sims3.Gameplay.Actors;
using Sims3.UI.Hud;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ActorSystems;

using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.Alchemy
{
    public class AlchemyCallback
    {

        public static void LargeAndInChargeCallback(Sim actor, Sim target, AlchemyRecipe alchemyRecipe)
        {
            // Any weight above zero counts as fat, so a weight of 0.0 or less sets wasFat to false
            // for the animation.
            bool wasFat = target.SimDescription.Weight > 0.0f;

            // The state machine is acquired on the target, not the actor, and runs at
            // instant-action priority from Enter to a requested Exit.
            StateMachineClient stateMachineClient = StateMachineClient.Acquire(target.ObjectId, "LargeAndInChargePotion", AnimationPriority.kAPInstantAction, false);
            stateMachineClient.SetActor("x", target);
            stateMachineClient.SetParameter("wasFat", wasFat);
            stateMachineClient.EnterState("x", "Enter");
            stateMachineClient.RequestState(false, "x", "Exit");

        }


        public static void CurePotionCallback(Sim actor, Sim target, AlchemyRecipe alchemyRecipe)
        {
            // free a lamp-bound genie
            if ( alchemyRecipe.CanRemoveOccults(OccultTypes.Genie) && target.OccultManager != null && target.OccultManager.HasOccultType(OccultTypes.Genie))
            {
                OccultGenie occultGenie = target.OccultManager.GetOccultType(OccultTypes.Genie) as OccultGenie;
                if (occultGenie != null && occultGenie.IsTiedToLamp)
                {
                    occultGenie.ForceFreedFromLamp(actor, target, false);
                }                
            }
        }

        public static void VampiricSunScreenCallback( Sim actor, Sim target, AlchemyRecipe alchemyRecipe )
        {
            // A target that is null, has no description, or is a vampire gets no reaction.
            if (target != null && target.SimDescription != null && !target.SimDescription.IsVampire )
            {
                target.PlayReaction(ReactionTypes.Retch, ReactionSpeed.Immediate);

            }
        }

    }
}

/*
 * Makes a seated sim wait, then react to a target from its seat, in two phases. The first DoLoop
 * idles until an exit reason arrives. Only an exit that carries ExitReason.Finished lets it
 * continue; any other exit ends the interaction with false. The second phase drives the seated
 * wedding-reaction rig with a reaction chosen for the attendee, plus occasional idles, until the
 * next default exit.
 */
using System.Xml.Serialization;

using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Utilities;
using Sims3;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace.RouteDestinations;
using Sims3.Gameplay;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Objects.Seating;

using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Situations
{
    public class WatchAndReactFromSeat : Interaction<Sim, IGameObject>
    {
        private sealed class Definition : InteractionDefinition<Sim, IGameObject, WatchAndReactFromSeat>
        {
            protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return true;
            }
        }

        public static readonly InteractionDefinition Singleton = new Definition();

        protected override bool Run()
        {
			StandardEntry(false);
            BeginCommodityUpdates();

            DoLoop( ExitReason.Default );
            // Finished is cleared here so it is no longer set when the reaction phase starts.
            if (Actor.HasExitReason(ExitReason.Finished))
            {
                Actor.RemoveExitReason(ExitReason.Finished);
            }
            else
            {
                EndCommodityUpdates( false );
                StandardExit(false, false);
                return false;
            }

            DoTimedLoop(RandomUtil.GetFloat(0, WeddingCeremony.sWeddingReactionDelayRange));

			// start grabbing object state
			EnterStateMachine("weddingreactions", "Enter", "x");
            // The seat the sim occupies becomes the rig's sit1 actor. Its IK suffix and sit style
            // are read from the sitting posture so the animation matches that seat.
            mCurrentStateMachine.SetActor("sit1", Actor.Posture.Container );
			SetParameter("seated", true);
			SittingPosture spos = Actor.Posture as SittingPosture;
			mCurrentStateMachine.SetParameter("SuffixX", spos.Part.Target.IKSuffix);
            mCurrentStateMachine.SetParameter("IsSitStyleLiving", spos.Part.Target.SitStyle == SitStyle.Living);
			// Living-style seats also need the living chair posture ensured before the reaction
			// plays.
			if (spos.Part.Target.SitStyle == SitStyle.Living)
				{
                Seat.EnsureLivingChairPosture(this.Actor);
                }
			// end grabbing object state
			AnimateSim( WeddingCeremony.ChooseReactionForAttendee(Actor) );
			
			bool success = DoLoop(ExitReason.Default, LookThroughLoop, mCurrentStateMachine);
			AnimateSim(@"Exit");

            EndCommodityUpdates(success);
            StandardExit(false, false);
			return success;
        }

        void LookThroughLoop(StateMachineClient smc, InteractionInstance.LoopData loopData)
        {
            // Called on each pass of the reaction loop; with probability sChanceToPlayIdle it
            // inserts the Wedding_Idle animation.
            if (RandomUtil.RandomChance01(WeddingCeremony.sChanceToPlayIdle))
            {
                AnimateSim(@"Wedding_Idle");
            }
        }
    }
}

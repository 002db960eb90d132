/*
 * Runs peekaboo between a sim and a toddler on the floor, raising their relationship at timed
 * steps while the loop runs. Run first hands off to the shared floor start, then plays the
 * PeekAboo state machine and loops until an exit reason. Each loop tick checks elapsed sim minutes
 * against mLastLTRUpdateDateAndTime and adds liking once enough time has passed.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using SocialInteraction = Sims3.Gameplay.Socializing.SocialInteraction;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Core;

namespace Sims3.Gameplay.ActorSystems.Children
{
	public class PlayPeekAboo : SocialInteraction
	{
		[Tunable, TunableComment("Positive float.  The number of sim minutes between LTR updates between the two sims.")]
		private static float kSimMinutesBetweenLTRUpdates = 5;

		[Tunable, TunableComment("Positive float.  The amount of LTR liking increase between the two sims each time that it increases.")]
		private static float kLTRLikingDelta = 5;

		/// <summary>
		/// Time of the last liking increase; it is reset when the loop begins and after each
		/// increase.
		/// </summary>
		private DateAndTime mLastLTRUpdateDateAndTime = DateAndTime.Invalid;

		public static readonly Definition Singleton = new Definition();

		public class Definition : SocialInteractionDefinition<PlayPeekAboo>
		{
			protected override bool Test(Sim actor, Sim target, bool autonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				if (!ChildUtils.TestInteractionWithChildOnFloor(actor, target, autonomous))
				{
					return false;
				}
				return target.SimDescription.Toddler;
			}
		}

		protected override bool Run()
		{
			// A True or False result ends Run right here with that value; any other result falls
			// through to the animation.
			switch (ChildUtils.StartInteractionWithChildOnFloor(this, "PlayPeekAboo"))
			{
				case ChildUtils.Return.True:
				{
					return true;
				}
				case ChildUtils.Return.False:
				{
					return false;
				}
			}

			StandardEntry();
			EnterStateMachine("PeekAboo", "Enter", "x", "y");
			AnimateJoinSims("Play");

			// Set before the loop so the first increase comes only after one full interval, not on
			// the first tick.
			mLastLTRUpdateDateAndTime = SimClock.CurrentTime();
			BeginCommodityUpdates();
			bool playedNormally = DoLoop(ExitReason.Default, new InsideLoopFunction(PeekABooLoopDelegate), mCurrentStateMachine);

			AnimateSim("Exit");
			FinishLinkedInteraction(true);
			EndCommodityUpdates(playedNormally);

			StandardExit();
			WaitForSyncComplete();
			return playedNormally;
		}

		private void PeekABooLoopDelegate(StateMachineClient smc, LoopData loopData)
		{
			float minutesSinceLastUpdate = SimClock.ElapsedTime(TimeUnit.Minutes, mLastLTRUpdateDateAndTime);
			// With the defaults of 5 minutes and 5 liking, a 12-minute loop gives increases near
			// minutes 5 and 10, so liking rises by about 10.
			if (minutesSinceLastUpdate >= kSimMinutesBetweenLTRUpdates)
			{
				mLastLTRUpdateDateAndTime = SimClock.CurrentTime();
				ChildUtils.UpdateRelationshipWithChild(Actor, Target, kLTRLikingDelta);
			}
		}
	}
}

using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Objects.Misc
{
	/// <summary>
	/// The DJ's stage prop: a hired DJ finds it on the lot (DoDjSituation) and plays his sets on it
	/// until his show ends.
	/// </summary>
	public class DjTurntable : GenericPerformanceObject, IDjTurntable
	{
		[Tunable]
		[TunableComment("Length in minutes of one DJ set")]
		private static float kSetLengthInMinutes = 40f;

		private bool mTurnedOn;

		public override List<InteractionObjectPair> GetAllProxyInteractions(IGameObject target)
		{
			return new List<InteractionObjectPair>();
		}

		public override kPerformerType PerformerType
		{
			get
			{
				return kPerformerType.DiscJockey;
			}
		}

		public override float CarryRouteToObjectRadius
		{
			get
			{
				return 0.5f;
			}
		}

		/// <summary>
		/// Pushed at performer priority as a continuation, as DoTrick and DoSong push theirs.
		/// </summary>
		public bool StartDoPlayInteraction(Sim sim)
		{
			InteractionObjectPair pair = new InteractionObjectPair(DoPlay.Singleton, this);
			InteractionInstanceParameters parameters = new InteractionInstanceParameters(pair, sim, PerformerBase.InteractionPriority, false, false);
			return sim.InteractionQueue.PushAsContinuation(DoPlay.Singleton.CreateInstanceFromParameters(ref parameters), true);
		}

		public Sim GetDJOwnerSim()
		{
			return (SimOwner != null) ? SimOwner.CreatedSim : null;
		}

		public bool GetTurnedOn()
		{
			return mTurnedOn;
		}

		public void CancelShowInteractions()
		{
			foreach (Sim sim in new List<Sim>(ActorsUsingMe))
			{
				sim.InteractionQueue.CancelAllInteractionsByType(DoPlay.Singleton);
			}
		}

		public sealed class DoPlay : Interaction<Sim, DjTurntable>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				if (!Actor.RouteToObjectRadius(Target, Target.CarryRouteToObjectRadius))
				{
					return false;
				}
				StandardEntry();
				BeginCommodityUpdates();
				Target.mTurnedOn = true;
				bool played = DoLoop(ExitReason.Default, new InsideLoopFunction(Loop), null);
				Target.mTurnedOn = false;
				EndCommodityUpdates(played);
				StandardExit();
				return played;
			}

			/// <summary>
			/// A set ends after kSetLengthInMinutes; the DJ stops at once when his show is over.
			/// </summary>
			private void Loop(StateMachineClient smc, LoopData loopData)
			{
				PerformerSituation show = PerformerBase.GetSituation(Actor);
				if (show != null && show.NextState != null)
				{
					Actor.AddExitReason(ExitReason.CanceledByScript);
				}
				else if (loopData.mLifeTime >= kSetLengthInMinutes)
				{
					Actor.AddExitReason(ExitReason.Finished);
				}
			}

			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, DjTurntable, DoPlay>
			{
				protected override string GetInteractionName(Sim a, DjTurntable target, InteractionObjectPair interaction)
				{
					// Never shown, since only the DJ's show pushes it.
					return "NeverShown: DoPlay";
				}

				protected override bool Test(Sim a, DjTurntable target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return !target.InInventory;
				}
			}
		}
	}
}

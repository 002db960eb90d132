/*
 * Adds the performance artist service on top of PerformerBase, along with the situation and
 * interaction that run each trick. GetTrickSituation builds a DoPerformanceArtistSituation under
 * the current show situation. Its Init forces DoPerformance on the worker, and DoPerformance picks
 * a random trick and pushes it as a continuation. When that interaction ends, whether it succeeded
 * or failed, DoSomething counts the trick. It then waits, restarts the show, starts another trick,
 * or moves the parent show to its NextState.
 */
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.UI.Hud;
using Sims3.Gameplay.ActorSystems;

namespace Sims3.Gameplay.Services
{
	public class PerformanceArtist : PerformerBase
	{
		/// <summary>
		/// Set by the constructor and cleared by Destroy.
		/// </summary>
		private static PerformanceArtist sPerformanceArtistService;

		[Tunable]
		private static Service.ServiceTuning kServiceTuning = new Service.ServiceTuning();

		[Tunable]
		private static PerformerServiceTuning kPerformerServiceTuning = new PerformerServiceTuning();

		protected override Service.ServiceTuning Tuning
		{
			get { return kServiceTuning; }
		}

		public override PerformerServiceTuning PerformerTuning
		{
			get { return kPerformerServiceTuning; }
		}

		public PerformanceArtist()
		{
			sPerformanceArtistService = this;
		}

		public static PerformanceArtist Instance
		{
			get
			{
				return sPerformanceArtistService;
			}
		}

		/// <summary>
		/// Builds an instance only when none exists; an existing instance is left as it is. Worlds
		/// that don't support the service destroy it.
		/// </summary>
		public static void Create()
		{
			if (ServiceNPCSpecifications.ValidForCurrentWorld(ServiceType.PerformanceArtist) == true)
			{
				if (sPerformanceArtistService == null)
				{
					new PerformanceArtist();
				}
			}
			else
			{
				Destroy();
			}
		}

		public static void Destroy()
		{
			Service.Destroy(sPerformanceArtistService);
			sPerformanceArtistService = null;
		}

		public override ServiceType ServiceType
		{
			get { return ServiceType.PerformanceArtist; }
		}

		public override string GetServiceTopic(Sim serviceSim)
		{
			return "PerformanceArtist Service";
		}

		public override Situation GetTrickSituation(Situation parent)
		{
			return new DoPerformanceArtistSituation(parent as PerformerSituation.ShowSituation);
		}

		public override string JigName
		{
			get { return "KitPerformerJig"; }
		}

		public override Slot TargetRoutingSlot
		{
			get { return (Slot)824351308u; }
		}
	}

	public class DoPerformanceArtistSituation : ChildSituation<PerformerSituation.ShowSituation>
	{
		AlarmHandle mDelayHandle;
		bool mHasCheckedLocation;

		private DoPerformanceArtistSituation()
		{
		}

		public DoPerformanceArtistSituation(PerformerSituation.ShowSituation parent)
			: base(parent)
		{
		}

		/// <summary>
		/// The worker is both actor and target. The success and failure callbacks both lead to
		/// InteractionDone, so the trick loop goes on either way.
		/// </summary>
		public override void Init(PerformerSituation.ShowSituation parent)
		{
			InteractionInstance p = CreateSituationSpecificInteraction(
				parent.Parent.Worker,
				parent.Parent.Worker,
				DoPerformance.Singleton,
				PerformanceArtist.InteractionPriority,
				null,
				new Callback(InteractionDone),
				new Callback(InteractionDone));

			ForceSituationSpecificInteraction(parent.Parent.Worker, p);
		}

		private void InteractionDone(Sim s, float x)
		{
			DoSomething();
		}

		private void DoSomething()
		{
			// Runs on every pass, including passes started by the pause alarm.
			Parent.Parent.TrickCount++;

			if (Parent.Parent.NextState == null)
			{
				// If any queued interaction has a priority at least as high as the performer's,
				// the check is tried again in 5 sim minutes. The alarm is tied to the worker and
				// removed in CleanUp.
				foreach (InteractionInstance queued in Parent.Parent.Worker.InteractionQueue.InteractionList)
				{
					if (queued.GetPriority().CompareTo(PerformanceArtist.InteractionPriority) >= 0)
					{
						mDelayHandle = AlarmManager.Global.AddAlarm(5f, TimeUnit.Minutes, DoSomething, "PerformanceArtist Pause", AlarmType.DeleteOnReset, Parent.Parent.Worker);
						return;
					}
				}

				// The audience first counts sims running the Watch interaction. If there are none,
				// it counts awake sims other than the worker that are in the worker's room and
				// within kWatchMaxRadius.
				int audience = 0;

				foreach (Sim audienceMember in Parent.Parent.Worker.GetReferrersUsersAndContainedActors())
				{
					if (audienceMember.CurrentInteraction is PerformerSituation.Watch)
					{
						audience++;
					}
				}

				if (audience == 0)
				{
					Sim[] sims = Queries.GetObjects<Sim>(
						Parent.Parent.Worker.Position,
						PerformanceArtist.kWatchMaxRadius
					);

					for (int i = 0; i < sims.Length; i++)
					{
						if (!sims[i].IsSleeping && sims[i] != Parent.Parent.Worker && sims[i].RoomId == Parent.Parent.Worker.RoomId)
						{
							audience++;
						}
					}
				}

				// The first time nobody is watching, StartShow runs once more. mHasCheckedLocation
				// makes a second empty pass carry on performing anyway.
				if (audience == 0 && mHasCheckedLocation == false)
				{
					mHasCheckedLocation = true;

					InteractionInstance p = CreateSituationSpecificInteraction(
						Parent.Parent.Worker,
						Parent.Parent.Worker,
						PerformerSituation.StartShow.Singleton,
						PerformanceArtist.InteractionPriority,
						null,
						new Callback(InteractionDone),
						new Callback(InteractionDone));

					ForceSituationSpecificInteraction(Parent.Parent.Worker, p);
				}
				else
				{
					mHasCheckedLocation = false;
					// Replaces this child with a new instance, whose Init pushes the next
					// DoPerformance.
					Parent.SetState(new DoPerformanceArtistSituation(Parent));
				}
			}
			else
			{
				Parent.Parent.SetState(Parent.Parent.NextState);
			}
		}

		/// <summary>
		/// Removes any pending pause alarm so it can't call DoSomething after this situation ends.
		/// </summary>
		protected override void CleanUp()
		{
			AlarmManager.RemoveAlarm(mDelayHandle);
			mDelayHandle = AlarmHandle.kInvalidHandle;
			base.CleanUp();
		}

		public override bool ShouldPauseFakeMetaAutonomy
		{
			get { return true; }
		}
	}

	public class DoPerformance : Interaction<Sim, IGameObject> 
	{
        [DoesntRequireTuning]
        private class Definition : InteractionDefinition<Sim, IGameObject, DoPerformance> 
		{
            protected override string GetInteractionName(Sim a, IGameObject target, InteractionObjectPair interaction) 
			{
                return "NeverShown: DoPerformance";
            }

            protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback) 
			{
                return true;
            }
        }

        public static readonly InteractionDefinition Singleton = new Definition();

		/// <summary>
		/// Draws random trick values from RandomUtil.GetInt(17, 31) until
		/// GetInteractionFromTrickEnum returns an interaction. That interaction is then pushed as a
		/// continuation of this one.
		/// </summary>
		protected override bool Run()
		{
			PerformanceTricks trick = PerformanceTricks.Unknown;

			InteractionInstance p = null;

			while (p == null)
			{
				trick = (PerformanceTricks)RandomUtil.GetInt(17, 31);
				p = PerformanceCareer.GetInteractionFromTrickEnum(trick, Actor, Actor);
			}

			if (p != null)
			{
				return Actor.InteractionQueue.PushAsContinuation(p, true);
			}

			return false;
		}
	}
}

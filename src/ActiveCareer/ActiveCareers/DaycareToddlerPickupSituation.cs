/*
 * Runs a daycare situation in which an adult sim comes to collect a toddler. CreateSituation
 * builds the situation and calls Init, which gives it a staggered delay and starts a TeleportClose
 * state. When the teleport succeeds, the Pickup state queues the adult to travel to the child's
 * lot if needed and take the child. A successful take, or a failure, may pay the owner a
 * late-pickup bonus before the adult is sent home or the situation ends. All pickups share the
 * static PickupIndex counter.
 */
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Abstracts;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.UI;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Autonomy;
using Sims3.Metadata;
using Sims3.Gameplay;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;

namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
	public class DaycareToddlerPickupSituation : DaycareToddlerTransportSituation
	{
		/// <summary>
		/// Each Init takes the current value as its index and then increments it, so later pickups
		/// get longer delays; nothing in this class resets it.
		/// </summary>
		public static int PickupIndex = 0;

		/// <summary>
		/// Cleared on first use, so the bonus and notice happen at most once even though both Fail
		/// and a successful TakeChild call OnLateParentPickup.
		/// </summary>
		private bool mbShowLateParentPickupTns;

		private int mnScore;

		protected DaycareToddlerPickupSituation()
		{
		}

		protected DaycareToddlerPickupSituation(Daycare daycare, SimDescription childSimDesc, bool bLateParentPickup, int nScore)
			: base(daycare, childSimDesc)
		{
			mbShowLateParentPickupTns = bLateParentPickup;
			mnScore = nScore;
		}

		/// <summary>
		/// Use this instead of the constructor, because Init must run after construction to start
		/// the state machine.
		/// </summary>
		public static DaycareToddlerPickupSituation CreateSituation(Daycare daycare, SimDescription childSimDesc, bool bLateParentPickup, int nScore)
		{
			DaycareToddlerPickupSituation situation = new DaycareToddlerPickupSituation(daycare, childSimDesc, bLateParentPickup, nScore);
			situation.Init();
			return situation;
		}

		private void OnTeleportSuccessful(Sim s, float x)
		{
			AddDebugEventLogEntry("interaction completed TeleportMeHere");
			SetState(new Pickup(this));
		}

		protected override void Init()
		{
			base.Init();
			CurrentTransportSituationIndex = PickupIndex;
			++PickupIndex;
			// Index times the minimum offset, plus a random amount up to max minus min; e.g. index
			// 2, min 10, max 30 gives 20 plus up to 20.
			float delay = CurrentTransportSituationIndex * Daycare.kDaycareToddlerPickupMinimumTimeOffset + RandomUtil.GetFloat(Daycare.kDaycareToddlerPickupMaximumTimeOffset - Daycare.kDaycareToddlerPickupMinimumTimeOffset);
			SetState(new TeleportClose(this, delay, OnTeleportSuccessful));
		}

		public override void OnReset(Sim s)
		{
			base.OnReset(s);
			// A reset adult is sent home if the child is already home; otherwise the teleport
			// restarts with no delay.
			if (s == AdultSim)
			{
				if (ChildSim.IsAtHome)
				{
					SetState(new MakeAdultSimGoHome(this));
				}
				else
				{
					SetState(new TeleportClose(this, 0f, OnTeleportSuccessful));
				}
			}
		}

		protected override bool RequireAdultCreationOnSameLotAsChild
		{
			get
			{
				// The adult is teleported close to the child afterwards, so they need not be
				// created on the child's lot.
				return false;
			}
		}

		public override void OnGreeted()
		{
		}

		public override void OnStormOff()
		{
		}

		/// <summary>
		/// Rebuilds only a Pickup or MakeAdultSimGoHome state; any other current state is left
		/// unchanged.
		/// </summary>
		protected override void Retry()
		{
			if (SimDescription.ValidateSim(mAdultSimDescId))
			{
				if (Child is Pickup)
				{
					SetState(new Pickup(this));
				}
				else if (Child is MakeAdultSimGoHome)
				{
					SetState(new MakeAdultSimGoHome(this));
				}
			}
			else
			{
				AddDebugEventLogEntry("invalid adult sim");
				Exit();
			}
		}

		protected override void Fail()
		{
			// Any late-pickup bonus is granted before TerminateSituation ends the situation.
			OnLateParentPickup();
			TerminateSituation();
		}

		private void OnLateParentPickup()
		{
			if (mbShowLateParentPickupTns)
			{
				mbShowLateParentPickupTns = false;
				DaycareChildManager cm = Daycare.GetChildManager(mChildSimDescId);
				if (cm != null)
				{
					// The rating comes from the score passed at creation; only Good or better pays
					// a bonus.
					Rating rating = RatingTuning<Daycare.OverallRatingData>.GetRating(ref Daycare.sOverallRatingData, mnScore);
					if (rating >= Rating.Good)
					{
						SimDescription parentSim = cm.GetParentSimDesc();
						SimDescription daycareSim = Daycare.OwnerDescription;
						Sim ownerSim = daycareSim.CreatedSim;
						int bonus = RandomUtil.GetInt(Daycare.kLateParentRewardSimoleansMin, Daycare.kLateParentRewardSimoleansMax);
						// Payment is made even if the owner has no instantiated sim; only the
						// notice depends on ownerSim.
						Daycare.PayOwnerSim(bonus, GotPaidEvent.PayType.kCareerBonus);
						if (ownerSim != null)
						{
							ownerSim.ShowTNSAndPlayStingIfSelectable(Daycare.LocalizeDaycareString("TnsMessage_LateParentPickup", parentSim, ChildSimDesc, daycareSim, bonus), StyledNotification.NotificationStyle.kSystemMessage, parentSim, daycareSim, string.Empty);
						}
					}
				}
			}
		}

		public class Pickup : ChildSituation<DaycareToddlerPickupSituation>
		{
			public Pickup()
			{
			}
			public Pickup(DaycareToddlerPickupSituation parent)
				: base(parent)
			{
			}

			public override void Init(DaycareToddlerPickupSituation parent)
			{
				Sim daycareSim = Parent.Daycare.OwnerSim;
				// The owner sim must exist and both sim descriptions must be valid; the
				// SituationExited check keeps Fail and Exit from running twice.
				if ((null == daycareSim) || !SimDescription.ValidateSim(Parent.mChildSimDescId) || !SimDescription.ValidateSim(Parent.mAdultSimDescId))
				{
					if (!Parent.SituationExited)
					{
						Parent.Fail();
						Parent.Exit();
					}
					return;
				}
				Sim parentSim = Parent.AdultSim;
				Sim childSim = Parent.ChildSim;
				// Going to the lot is queued ahead of TakeChild, and it is skipped when the child
				// is on the world lot.
				if ((parentSim.LotCurrent != childSim.LotCurrent) && !childSim.LotCurrent.IsWorldLot)
				{
					parentSim.InteractionQueue.Add(GoToLot.Singleton.CreateInstanceWithCallbacks(childSim.LotCurrent, parentSim, Daycare.kDaycareInteractionPriority, false, false, null, Parent.LogInteractionCompleted, Parent.OnStateFailed));
				}
				TakeChild takeChildInteraction = TakeChild.Singleton.CreateInstanceWithCallbacks(childSim, parentSim, Daycare.kDaycareInteractionPriority, false, false, null, Parent.LogInteractionCompleted, Parent.OnStateFailed) as TakeChild;
				// Success moves on to the next state, while failure is routed to OnStateFailed.
				takeChildInteraction.SetChildPickedUpCallbackSucceeded(OnPickupTakeChildSucceeded);
				takeChildInteraction.SetChildPickedUpCallbackFailed(Parent.OnStateFailed);
				parentSim.InteractionQueue.Add(takeChildInteraction);
			}

			private void OnPickupTakeChildSucceeded(Sim parentSim, float x)
			{
				Parent.AddDebugEventLogEntry("interaction completed TakeChild " + parentSim);
				Parent.OnLateParentPickup();
				Parent.SetState(new MakeAdultSimGoHome(Parent));
			}
		}
	}
}

/*
 * Daycare child monitor for toddlers that adds a neglect check to each alarm tick. It uses the
 * toddler motive table and the shared bad-motive chance. It refreshes mTimeLastCaredFor whenever a
 * teen or older member of the owner's household is near the child. Once more than
 * Daycare.kChildNeglectTimeMinutes minutes pass without such care, the owner is told that the
 * parent withdrew the child and the daycare is suspended.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;
using Sims3.SimIFace.CAS;
using Sims3.UI.CAS;
using static Sims3.UI.StyledNotification;

namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
	internal class ToddlerDaycareChildMonitor : DaycareChildMonitor
	{
		private DateAndTime mTimeLastCaredFor;

		private DateAndTime mTimeLastMotiveFailEvaluated;

		public ToddlerDaycareChildMonitor()
		{
		}

		public ToddlerDaycareChildMonitor(Sim sim, Daycare daycare, DaycareWorkdaySituation daycareSituation)
			: base(sim, daycare, daycareSituation)
		{
			// Care time starts now, so the neglect clock runs from the moment monitoring begins.
			mTimeLastCaredFor = SimClock.CurrentTime();
			mTimeLastMotiveFailEvaluated = SimClock.CurrentTime();
		}

		public override Dictionary<CommodityKind, Daycare.DaycareMotiveStaticData> GetMotiveDataDictionary()
		{
			return Daycare.sMotiveDataToddler;
		}

		protected override float GetBadMotiveChance()
		{
			return Daycare.kDaycareChildChanceBadMotive;
		}

		protected override void UpdateChild(SimDescription childSimDesc)
		{
			base.UpdateChild(childSimDesc);
			// Each tick either refreshes the care time or, when more than kChildNeglectTimeMinutes
			// minutes have passed since the last tick that found care, withdraws the child. Care
			// is only sampled at the 3-minute ticks.
			if (IsCaredFor(childSimDesc.CreatedSim))
			{
				mTimeLastCaredFor = SimClock.CurrentTime();
			}
			else if (SimClock.ElapsedTime(TimeUnit.Minutes, mTimeLastCaredFor) > (float)Daycare.kChildNeglectTimeMinutes)
			{
				SimDescription parentSimDesc = mDaycare.GetChildManager(childSimDesc.SimDescriptionId).GetParentSimDesc();
				SimDescription ownerDescription = mDaycare.OwnerDescription;
				string localizedText = LocalizeString(mDaycare.OwnerDescription.CreatedSim.IsFemale, "TnsMessage_ChildWithdrewDueToNeglect", parentSimDesc, childSimDesc, ownerDescription);
				mDaycare.OwnerDescription.CreatedSim.ShowTNSAndPlayStingIfSelectable(localizedText, (NotificationStyle)3, parentSimDesc, ownerDescription, string.Empty);
				mDaycare.TriggerSuspension(true);
			}
		}

		private bool IsCaredFor(Sim childSim)
		{
			// Distances are compared squared, which avoids a square root. For example, a radius of
			// 3 gives 9, so a sim offset by (2, 0, 2) has a squared length of 8 and counts as
			// near.
			float num = (float)(Daycare.kChildNeglectRadiusMeters * Daycare.kChildNeglectRadiusMeters);
			List<Sim> objectsInRoom = childSim.LotCurrent.GetObjectsInRoom<Sim>(childSim.RoomId);
			foreach (Sim item in objectsInRoom)
			{
				// Only other sims in the child's room who belong to the owner's household and are
				// teen or older count as caring for the child.
				if ((object)item == childSim || (object)item.Household != (object)mDaycare.OwnerDescription.CreatedSim.Household)
				{
					continue;
				}
				SimDescription simDescription = item.SimDescription;
				if (!simDescription.TeenOrAbove)
				{
					continue;
				}
				Vector3 val = item.Position - childSim.Position;
				if (val.LengthSqr() < num)
				{
					return true;
				}
			}
			return false;
		}
	}
}

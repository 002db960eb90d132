/*
 * Holds persistable data for performance careers: a game object paired with an orientation vector,
 * and a helper that owns one Sim's steady-gig alarm. When the alarm fires, AlarmCallback marks the
 * handle spent and, if the Sim still has an occupation, shows a localized notice built from the
 * stage name, the gig's venue name, the venue lot's name and the gig day. Dispose cancels the
 * alarm only if it has not fired yet.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
		[Persistable]
		public class ObjectWithOrientation
		{
			public IGameObject mGameObject;
			public Vector3 mOrientation;
		}

		[Persistable]
		public class SteadyGigNotificationHelper
		{
			private SteadyGig mGig;
			private Sim mSim;

			/// <summary>
			/// Public so the code that schedules the alarm can store its handle here;
			/// kInvalidHandle means no alarm is pending.
			/// </summary>
			public AlarmHandle mSteadyGigAlarm;

			/// <summary>
			/// Leaves both fields null; AlarmCallback then shows nothing, because it checks mSim
			/// first.
			/// </summary>
			public SteadyGigNotificationHelper()
			{
			}

			public SteadyGigNotificationHelper(SteadyGig gig, Sim owner)
			{
				mGig = gig;
				mSim = owner;
			}

			public void AlarmCallback()
			{
				// Cleared first because the alarm has already fired, so a later Dispose skips
				// RemoveAlarm for a spent handle.
				mSteadyGigAlarm = AlarmHandle.kInvalidHandle;

				if (mSim != null && mSim.Occupation != null)
				{
					string notificationText = Localization.LocalizeString(mSim.IsFemale,
						"Gameplay/PerformanceCareers:SteadyGigNotify",
						mSim.Occupation.StageName, mGig.VenueName, mGig.Venue.Name,
						Localization.LocalizeString("Gameplay/Utilities/SimClock:" + mGig.Day));

					// When the venue lot has a proprietor, the notice is a system message tied to
					// that Sim's object id; otherwise it uses the negative game-message style.
					Sim proprietorFromLot = PerformanceCareer.GetProprietorFromLot(mGig.Venue);
					if (proprietorFromLot != null)
					{
						mSim.ShowTNSIfSelectable(notificationText,
							StyledNotification.NotificationStyle.kSystemMessage, proprietorFromLot.ObjectId);
					}
					else
					{
						mSim.ShowTNSIfSelectable(notificationText,
							StyledNotification.NotificationStyle.kGameMessageNegative);
					}
				}
			}

			public void Dispose()
			{
				if (mSteadyGigAlarm != AlarmHandle.kInvalidHandle)
				{
					AlarmManager.Global.RemoveAlarm(mSteadyGigAlarm);
					mSteadyGigAlarm = AlarmHandle.kInvalidHandle;
				}
			}
		}
	}

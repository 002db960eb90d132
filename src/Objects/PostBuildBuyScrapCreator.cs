/*
 * Schedules a persisted, zero-delay alarm that later puts one scrap pile holding the given amount
 * into the household's shared family inventory. The scrap is destroyed if the inventory refuses
 * it. A static timestamp limits the notification to at most one each sim minute.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Objects
{
	namespace HobbiesSkills.Inventing
	{
		[Persistable]
		public class PostBuildBuyScrapCreator
		{
			AlarmHandle mCreateAlarm = AlarmHandle.kInvalidHandle;
			int mNumScrap;
			Household mHousehold;
			/// <summary>
			/// Static and so shared by every creator; holds the time of the last successful add.
			/// </summary>
			static DateAndTime sTimeOfLastWorkbenchDeletedTNS;

			public PostBuildBuyScrapCreator()
			{
			}

			public PostBuildBuyScrapCreator(int numScrap, Household household)
			{
				mNumScrap = numScrap;
				mHousehold = household;

				// Zero-second, always-persisted alarm owned by the household, so the scrap is
				// created when the alarm fires and not in the constructor.
				mCreateAlarm = AlarmManager.Global.AddAlarm(0f, TimeUnit.Seconds, CreateCallback, "Post Build Buy Scrap Creation", AlarmType.AlwaysPersisted, mHousehold);
			}

			public void CreateCallback()
			{
				// The alarm fires once, so the handle is cleared as soon as it runs.
				mCreateAlarm = AlarmHandle.kInvalidHandle;

				if (mHousehold == null) {
					return;
				}

				Inventory inventory = mHousehold.SharedFamilyInventory.Inventory;

				ScrapInitParameters param = new ScrapInitParameters(mNumScrap);
				Scrap scrapObject = GlobalFunctions.CreateObjectOutOfWorld("scrapPile", ProductVersion.EP2, null, param) as Scrap;
				scrapObject.HasBeenCounted = true;

				if (inventory.TryToAdd(scrapObject)) {
					// The notification shows only if more than one sim minute has passed. The
					// timestamp updates on every successful add, so several creators firing within
					// the same minute show a single notice.
					if (SimClock.ElapsedTime(TimeUnit.Minutes, sTimeOfLastWorkbenchDeletedTNS) > 1f) {
						NotificationSystem.Show(TNSNames.ScrapMovedToFamilyInventory);
					}

					sTimeOfLastWorkbenchDeletedTNS = SimClock.CurrentTime();
				} else {
					// Scrap that the inventory refuses is destroyed.
					scrapObject.Destroy();
				}
			}
		}
	}
}

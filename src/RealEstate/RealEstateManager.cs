/*
 * Keeps one household's record of owned real estate (rabbit-hole partnerships, vacation homes,
 * venues and resorts, private lots) and runs buying, selling, lookup and weekly payouts on it.
 * Each instance owns a list of PropertyData entries, and each entry remembers its World, so most
 * queries filter to the current world. Static entry points react to world load, build/buy exit,
 * bulldozing, lot type changes and rabbit-hole disposal by gathering properties from every
 * household through AllPropertiesFromAllHouseholds and selling or notifying the matching entries.
 * PostWorldInit must run after each world load to re-create the payout, notification and fixup
 * alarms, none of which persist.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Moving;
using Sims3.Gameplay.Objects.Island;
using Sims3.Gameplay.Scenarios;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Responder = Sims3.Gameplay.UI.Responder;
using Queries = Sims3.Gameplay.Queries;

namespace Sims3.Gameplay.RealEstate
{
	/// <summary>
	/// Persisted with its household; purchase paths charge OwningHousehold's funds, add a
	/// PropertyData and fire the bought notifications through AddToProperties and UpdateProperty.
	/// </summary>
	[Persistable]
	public class RealEstateManager : IDisposable
	{
		/// <summary>
		/// CanPurchaseLocationHome compares the buyer's visa level for the current world against
		/// this value, but only while on vacation.
		/// </summary>
		[TunableComment("Range: [0,3]. The visa level that unlocks a sim's ability to purchase a location home.")]
		[Tunable]
		public static int kVisaLevelRequiredToPurchaseVacationHome = 3;

		[Tunable]
		[TunableComment("Range: Float [0,1]. The percentage of a location home's value that is added to a household's bills.")]
		public static float kPercentageOfVacationHomeValueBilled = 0.01f;

		/// <summary>
		/// Static handle of the Monday payout alarm, kept so PostWorldInit can remove the previous
		/// alarm before adding a new one; otherwise a repeated world init would pay out twice a
		/// week.
		/// </summary>
		private static AlarmHandle sWeeklyPayoutAlarm = AlarmHandle.kInvalidHandle;

		/// <summary>
		/// Persisted across saves and set when the notification is shown, so the introduction
		/// appears only once per save.
		/// </summary>
		[PersistableStatic]
		private static bool sHasShownNewRealEstateSystemTNS = false;

		private Sims3.Gameplay.CAS.Household mOwningHousehold;

		/// <summary>
		/// Set by FixupRealEstate once the household is in its home world; CanPurchaseLocationHome
		/// refuses purchases until it is true.
		/// </summary>
		private bool mHasBeenFixedupInHomeworld;

		private bool mWasGivenFiveStarResortAwards;

		/// <summary>
		/// Makes BecomeResortOwner offer the free resort at most once per manager, whether the
		/// offer is accepted or declined.
		/// </summary>
		private bool mHasBeenPromptedAboutFreeResort;

		private bool mIsPurgingFromTravel;

		/// <summary>
		/// Properties in every world; entries are compared to the current world through their World
		/// value.
		/// </summary>
		private List<PropertyData> mAllProperties = new List<PropertyData>();

		public List<Sims3.UI.IPropertyData> AllProperties
		{
			get
			{
				// Returns a new list each call, so callers may change it without touching
				// mAllProperties, though the entries themselves are shared.
				return new List<Sims3.UI.IPropertyData>(mAllProperties.ToArray());
			}
		}

		public Sims3.Gameplay.CAS.Household OwningHousehold
		{
			get
			{
				return mOwningHousehold;
			}
		}

		public bool HasBeenFixedupInHomeworld
		{
			get
			{
				return mHasBeenFixedupInHomeworld;
			}
			set
			{
				mHasBeenFixedupInHomeworld = value;
			}
		}

		public bool WasGivenFiveStarResortAwards
		{
			get
			{
				return mWasGivenFiveStarResortAwards;
			}
			set
			{
				mWasGivenFiveStarResortAwards = value;
			}
		}

		public bool PurgingFromTravel
		{
			get
			{
				return mIsPurgingFromTravel;
			}
			set
			{
				mIsPurgingFromTravel = value;
			}
		}

		/// <summary>
		/// Leaves mOwningHousehold null until SetHouseHold is called; purchase and update paths
		/// dereference it.
		/// </summary>
		private RealEstateManager()
		{
		}

		public RealEstateManager(Sims3.Gameplay.CAS.Household h)
		{
			mOwningHousehold = h;
		}

		/// <summary>
		/// Rebinds the owner; UpdateProperty sends events to this household's sims and charges come
		/// from its funds.
		/// </summary>
		public void SetHouseHold(Sims3.Gameplay.CAS.Household h)
		{
			mOwningHousehold = h;
		}

		/// <summary>
		/// Passes true so that finalization is not suppressed from within the finalizer itself.
		/// </summary>
		~RealEstateManager()
		{
			Dispose(true);
		}

		/// <summary>
		/// Disposes every property but leaves them in mAllProperties.
		/// </summary>
		private void Dispose(bool bFromDtor)
		{
			using (List<PropertyData>.Enumerator enumerator = mAllProperties.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					PropertyData current = enumerator.Current;
					current.Dispose();
				}
			}
			// Only an explicit Dispose call suppresses the finalizer, so properties are not
			// disposed a second time by the finalizer.
			if (!bFromDtor)
			{
				GC.SuppressFinalize(this);
			}
		}

		public virtual void Dispose()
		{
			Dispose(false);
		}

		/// <summary>
		/// Acts only when the entry is in this manager's list; otherwise returns false and fires
		/// nothing. The sold event fires before data.Dispose so listeners still see a live entry.
		/// </summary>
		public bool RemoveFromProperties(PropertyData data)
		{
			if (mAllProperties.Remove(data))
			{
				Core.Lot lot = LotManager.GetLot(data.LotId);
				if (lot != null)
				{
					lot.TryTurnOffHolidayHouseLights();
				}
				RealEstateModel.FirePropertySold(data);
				data.Dispose();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Appends without a duplicate check, so callers such as PurchaseVenue and GivePrivateLot
		/// check FindProperty first.
		/// </summary>
		public void AddToProperties(PropertyData data)
		{
			mAllProperties.Add(data);
			UpdateProperty(data);
		}

		/// <summary>
		/// Also called after an ownership upgrade so the model and each sim's event tracker see the
		/// change. For a resort community lot it creates the lot's ResortManager if missing, then
		/// registers the household as purchaser.
		/// </summary>
		public void UpdateProperty(PropertyData data)
		{
			RealEstateModel.FirePropertyBought(data);
			foreach (Sims3.Gameplay.Actors.Sim item in OwningHousehold.Sims)
			{
				EventTracker.SendEvent(new BoughtPropertyEvent(item, data));
			}
			Core.Lot lot = LotManager.GetLot(data.LotId);
			if (lot != null && lot.CommercialLotSubType == CommercialLotSubType.kResortCommunityLot)
			{
				ResortManager resortManager = lot.ResortManager;
				if (resortManager == null)
				{
					resortManager = new ResortManager(lot);
					lot.ResortManager = resortManager;
				}
				resortManager.PurchaseLot(OwningHousehold);
			}
		}

		/// <summary>
		/// Safe to call on every world load: the previous payout alarm is removed before a new one
		/// is added.
		/// </summary>
		public static void PostWorldInit()
		{
			if (sWeeklyPayoutAlarm != AlarmHandle.kInvalidHandle)
			{
				AlarmManager.Global.RemoveAlarm(sWeeklyPayoutAlarm);
			}
			// Fires weekly on Monday at game hour 9.
			sWeeklyPayoutAlarm = AlarmManager.Global.AddAlarmDay(9f, DaysOfTheWeek.Monday, AlarmCallback, "RealEstateUpdateAlarm", AlarmType.NeverPersisted, null);
			if (!sHasShownNewRealEstateSystemTNS && !GameUtils.IsOnVacation())
			{
				// Shown ten minutes after load, only if never shown before and not on vacation.
				AlarmManager.Global.AddAlarm(10f, TimeUnit.Minutes, ShowNewSystemAlarmCallback, "New Real Estate TNS alarm", AlarmType.NeverPersisted, null);
			}
			// A zero-delay alarm defers the deed conversion to the alarm system's next update
			// instead of running it during init.
			AlarmManager.Global.AddAlarm(0f, TimeUnit.Seconds, FixupRealEstate, "Real estate fixup", AlarmType.NeverPersisted, null);
		}

		/// <summary>
		/// Converts deed objects held in sims' inventories into PropertyData entries, but only for
		/// sims currently in their home world; deeds held elsewhere stay until that sim is home. It
		/// then marks qualifying households as fixed up.
		/// </summary>
		private static void FixupRealEstate()
		{
			IRabbitHolePartnershipDeed[] objects = Queries.GetObjects<IRabbitHolePartnershipDeed>();
			if (objects != null)
			{
				IRabbitHolePartnershipDeed[] array = objects;
				foreach (IRabbitHolePartnershipDeed rabbitHolePartnershipDeed in array)
				{
					// Deeds whose inventory owner is not a Sim are skipped.
					Sims3.Gameplay.Actors.Sim sim = rabbitHolePartnershipDeed.ItemComp.InventoryParent.Owner as Sims3.Gameplay.Actors.Sim;
					if (sim != null && sim.SimDescription.HomeWorld == GameUtils.GetCurrentWorld())
					{
						// CreateFromDeed may return null; the deed is removed and destroyed either
						// way, so a failed conversion drops the deed.
						PropertyData propertyData = PropertyData.RabbitHole.CreateFromDeed(rabbitHolePartnershipDeed, sim.Household.RealEstateManager);
						if (propertyData != null)
						{
							sim.Household.RealEstateManager.AddToProperties(propertyData);
						}
						sim.Inventory.RemoveByForce(rabbitHolePartnershipDeed);
						rabbitHolePartnershipDeed.Destroy();
					}
				}
			}
			Sims3.Gameplay.Locations.LocationHomeDeed[] objects2 = Queries.GetObjects<Sims3.Gameplay.Locations.LocationHomeDeed>();
			if (objects2 != null)
			{
				Sims3.Gameplay.Locations.LocationHomeDeed[] array2 = objects2;
				foreach (Sims3.Gameplay.Locations.LocationHomeDeed locationHomeDeed in array2)
				{
					Sims3.Gameplay.Actors.Sim sim2 = locationHomeDeed.ItemComp.InventoryParent.Owner as Sims3.Gameplay.Actors.Sim;
					if (sim2 != null && sim2.SimDescription.HomeWorld == GameUtils.GetCurrentWorld())
					{
						PropertyData propertyData2 = PropertyData.VacationHome.CreateFromDeed(locationHomeDeed, sim2.Household.RealEstateManager);
						if (propertyData2 != null)
						{
							sim2.Household.RealEstateManager.AddToProperties(propertyData2);
						}
						sim2.Inventory.RemoveByForce(locationHomeDeed);
						locationHomeDeed.Destroy();
					}
				}
			}
			// Empty households count as home; otherwise the first SimDescription's home world
			// decides.
			foreach (Sims3.Gameplay.CAS.Household sHousehold in Sims3.Gameplay.CAS.Household.sHouseholdList)
			{
				if (sHousehold.RealEstateManager != null && !sHousehold.RealEstateManager.mHasBeenFixedupInHomeworld && (sHousehold.SimDescriptions.Count == 0 || sHousehold.SimDescriptions[0].HomeWorld == GameUtils.GetCurrentWorld()))
				{
					sHousehold.RealEstateManager.mHasBeenFixedupInHomeworld = true;
				}
			}
		}

		private static void ShowNewSystemAlarmCallback()
		{
			NotificationSystem.Show(TNSNames.NewRealEstateSystem);
			sHasShownNewRealEstateSystemTNS = true;
		}

		/// <summary>
		/// Pays out every property of each household whose first sim is in its home world; in the
		/// University world every non-empty household pays out, whatever its home world.
		/// </summary>
		private static void AlarmCallback()
		{
			foreach (Sims3.Gameplay.CAS.Household sHousehold in Sims3.Gameplay.CAS.Household.sHouseholdList)
			{
				// Empty households are skipped, which also keeps SimDescriptions[0] below from
				// failing.
				if (sHousehold.SimDescriptions.Count <= 0)
				{
					continue;
				}
				WorldName currentWorld = GameUtils.GetCurrentWorld();
				if (sHousehold.SimDescriptions[0].HomeWorld == currentWorld || currentWorld == WorldName.University)
				{
					foreach (PropertyData mAllProperty in sHousehold.RealEstateManager.mAllProperties)
					{
						mAllProperty.WeeklyPayout();
					}
				}
			}
		}

		/// <summary>
		/// Only current-world rabbit-hole entries are checked. A match is either the same object id
		/// or a ComboRabbitHole entry that contains the given rabbit hole among its
		/// ContainedRabbitholes keys; the first match in list order is returned.
		/// </summary>
		public PropertyData FindProperty(RabbitHole rabbitHole)
		{
			WorldName currentWorld = GameUtils.GetCurrentWorld();
			foreach (PropertyData mAllProperty in mAllProperties)
			{
				PropertyData.RabbitHole rabbitHole2 = mAllProperty as PropertyData.RabbitHole;
				if (rabbitHole2 != null && rabbitHole2.World == currentWorld)
				{
					if (rabbitHole2.ObjectId == rabbitHole.ObjectId)
					{
						return rabbitHole2;
					}
					ComboRabbitHole comboRabbitHole = rabbitHole2.ObjectId.ObjectFromId<ComboRabbitHole>();
					if (comboRabbitHole != null)
					{
						foreach (RabbitHole key in comboRabbitHole.ContainedRabbitholes.Keys)
						{
							if (key.ObjectId == rabbitHole.ObjectId)
							{
								return rabbitHole2;
							}
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Matches only Venue or Resort entries on the lot; null lot gives null.
		/// </summary>
		public PropertyData FindVenueProperty(Core.Lot l)
		{
			if (l != null)
			{
				return mAllProperties.Find((PropertyData d) => (d.PropertyType == Sims3.UI.RealEstatePropertyType.Venue || d.PropertyType == Sims3.UI.RealEstatePropertyType.Resort) && d.LotId == l.LotId);
			}
			return null;
		}

		/// <summary>
		/// Matches any property type on the lot, so purchase paths use it to block a second entry
		/// per lot.
		/// </summary>
		public PropertyData FindProperty(Core.Lot l)
		{
			if (l != null)
			{
				return mAllProperties.Find((PropertyData d) => d.LotId == l.LotId);
			}
			return null;
		}

		public PropertyData FindProperty(ulong lotId)
		{
			return mAllProperties.Find((PropertyData d) => d.LotId == lotId);
		}

		/// <summary>
		/// Full ownership in one step. A household with no stake pays kInvestCost plus kBuyoutCost;
		/// e.g. with kBuyoutCost 5000 and kInvestCost 2000 it pays 7000, while a partial owner pays
		/// 5000. Returns null when funds are short.
		/// </summary>
		public Sims3.UI.IPropertyData BuyoutRabbithole(RabbitHole rabbitHole)
		{
			Sims3.UI.IPropertyData result = null;
			PropertyData propertyData = FindProperty(rabbitHole);
			int num = rabbitHole.RabbitHoleTuning.kBuyoutCost;
			if (propertyData == null)
			{
				num += rabbitHole.RabbitHoleTuning.kInvestCost;
			}
			if (mOwningHousehold.FamilyFunds >= num)
			{
				if (propertyData == null)
				{
					// The new entry is added, firing the bought events, before
					// UpgradeToFullOwnership and before funds are taken.
					propertyData = new PropertyData.RabbitHole(rabbitHole, this);
					AddToProperties(propertyData);
				}
				propertyData.UpgradeToFullOwnership();
				mOwningHousehold.ModifyFamilyFunds(-num);
				result = propertyData;
				if (result != null)
				{
					Tutorialette.TriggerLesson(Lessons.RealEstate, null);
				}
			}
			return result;
		}

		/// <summary>
		/// Each call advances one step: no stake buys a partial stake for kInvestCost, an existing
		/// stake upgrades for kBuyoutCost. An existing entry is returned even when funds were too
		/// short to upgrade; null only when nothing is owned and the invest cost is unaffordable.
		/// </summary>
		public Sims3.UI.IPropertyData PurchaseorUpgradeRabbitHole(RabbitHole rabbitHole)
		{
			Sims3.UI.IPropertyData result = null;
			PropertyData propertyData = FindProperty(rabbitHole);
			if (propertyData == null)
			{
				if (mOwningHousehold.FamilyFunds >= rabbitHole.RabbitHoleTuning.kInvestCost)
				{
					propertyData = new PropertyData.RabbitHole(rabbitHole, this);
					AddToProperties(propertyData);
					// Yields the simulator for a short time between registering the property and
					// charging funds.
					Simulator.Sleep(10u);
					mOwningHousehold.ModifyFamilyFunds(-rabbitHole.RabbitHoleTuning.kInvestCost);
				}
			}
			else if (mOwningHousehold.FamilyFunds >= rabbitHole.RabbitHoleTuning.kBuyoutCost)
			{
				propertyData.UpgradeToFullOwnership();
				// Re-fires the bought notifications after the upgrade.
				UpdateProperty(propertyData);
				Simulator.Sleep(10u);
				mOwningHousehold.ModifyFamilyFunds(-rabbitHole.RabbitHoleTuning.kBuyoutCost);
			}
			result = propertyData;
			if (result != null)
			{
				Tutorialette.TriggerLesson(Lessons.RealEstate, null);
			}
			return result;
		}

		/// <summary>
		/// Charges lot.Cost before creating the entry; returns null with no change when funds are
		/// short.
		/// </summary>
		public Sims3.UI.IPropertyData PurchaseVacationHome(Sims3.Gameplay.Actors.Sim buyer, Core.Lot lot)
		{
			Sims3.UI.IPropertyData result = null;
			if (mOwningHousehold.FamilyFunds >= lot.Cost)
			{
				mOwningHousehold.ModifyFamilyFunds(-lot.Cost);
				PropertyData propertyData = new PropertyData.VacationHome(lot, this);
				AddToProperties(propertyData);
				Core.Lot lotHome = mOwningHousehold.LotHome;
				// When the current home is a base camp, the household moves into the purchased lot
				// with a notification.
				if (lotHome.IsBaseCampLotType)
				{
					MoveHomeLot(buyer, lotHome, lot, true);
				}
				if (buyer.Household != null)
				{
					foreach (Sims3.Gameplay.Actors.Sim allActor in buyer.Household.AllActors)
					{
						allActor.ResetMapTagManager();
					}
				}
				result = propertyData;
			}
			return result;
		}

		public Sims3.UI.IPropertyData PurchaseVenue(Core.Lot lot)
		{
			return PurchaseVenue(lot, false);
		}

		public Sims3.UI.IPropertyData PurchaseVenue(Core.Lot lot, bool forFree)
		{
			Sims3.UI.IPropertyData result = null;
			// A free purchase costs 0; a negative cost from RealEstateData rejects the purchase,
			// as does any existing entry on the lot.
			int venuePurchaseCost = (forFree ? 0 : RealEstateData.GetVenuePurchaseCost(lot));
			if (venuePurchaseCost >= 0 && mOwningHousehold.FamilyFunds >= venuePurchaseCost && FindProperty(lot) == null)
			{
				if (!forFree)
				{
					mOwningHousehold.ModifyFamilyFunds(-venuePurchaseCost);
				}
				PropertyData propertyData = new PropertyData.Venue(lot, this);
				AddToProperties(propertyData);
				Tutorialette.TriggerLesson(Lessons.RealEstate, null);
				// UpdateProperty, run by AddToProperties, creates the lot's ResortManager for
				// resort community lots before this branch reads it.
				if (propertyData.PropertyType == Sims3.UI.RealEstatePropertyType.Resort)
				{
					lot.ResortManager.UpdateRating();
					Tutorialette.TriggerLesson(Lessons.Resorts, null);
				}
				result = propertyData;
			}
			return result;
		}

		/// <summary>
		/// Charges lot.Cost, then hands off to GivePrivateLot, which repeats the ownership check.
		/// </summary>
		public Sims3.UI.IPropertyData PurchasePrivateLot(Core.Lot lot)
		{
			int cost = lot.Cost;
			if (cost >= 0 && mOwningHousehold.FamilyFunds >= cost && FindProperty(lot) == null)
			{
				mOwningHousehold.ModifyFamilyFunds(-cost);
				return GivePrivateLot(lot);
			}
			return null;
		}

		/// <summary>
		/// Grants a private lot with no charge. The lot's subtype is set to generic private before
		/// the entry is built, and map tags are reset so the household's sims see the new
		/// ownership.
		/// </summary>
		public Sims3.UI.IPropertyData GivePrivateLot(Core.Lot lot)
		{
			Sims3.UI.IPropertyData result = null;
			if (FindProperty(lot) == null)
			{
				lot.ResidentialLotSubType = ResidentialLotSubType.kGenericPrivateLot;
				PropertyData propertyData = new PropertyData.PrivateLot(lot, this);
				AddToProperties(propertyData);
				Tutorialette.TriggerLesson(Lessons.RealEstate, null);
				foreach (Sims3.Gameplay.Actors.Sim allActor in mOwningHousehold.AllActors)
				{
					allActor.ResetMapTagManager();
				}
				result = propertyData;
			}
			return result;
		}

		/// <summary>
		/// Order matters: the household moves out of the old lot and into the new one before sims
		/// are chosen, so the LotHome check below already sees the new home.
		/// </summary>
		public void MoveHomeLot(Sims3.Gameplay.Actors.Sim sim, Core.Lot oldLotHome, Core.Lot newLotHome, bool bShowTNS)
		{
			oldLotHome.MoveOut(sim.Household);
			newLotHome.MoveIn(sim.Household);
			// The old home is recorded as a greeted lot for the household.
			sim.Household.AddGreetedLotToHousehold(oldLotHome, ObjectGuid.InvalidObjectGuid);
			bool isBaseCampLotType = oldLotHome.IsBaseCampLotType;
			if (isBaseCampLotType)
			{
				LotManager.OnMovedInVacationWorld(oldLotHome, newLotHome);
				if (bShowTNS)
				{
					if (oldLotHome.CommercialLotSubType == CommercialLotSubType.kSSI1_Outpost)
					{
						sim.ShowTNSIfSelectable(Localization.LocalizeString("Gameplay/Locations/LocationHomeDeed:LotPurchasedTNS_Future", new object[0]), StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, sim.ObjectId);
					}
					else
					{
						sim.ShowTNSIfSelectable(Localization.LocalizeString("Gameplay/Locations/LocationHomeDeed:LotPurchasedTNS", new object[0]), StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, sim.ObjectId);
					}
				}
			}
			if (Responder.Instance.HudModel is HudModel hudModel)
			{
				Core.Lot lotCurrent = sim.LotCurrent;
				hudModel.OnSimHomeLotChanged(sim, lotCurrent, lotCurrent);
			}
			// flag records whether any carried sim is teen or older, flag2 whether any is toddler
			// or younger.
			List<Sims3.Gameplay.Actors.Sim> list = new List<Sims3.Gameplay.Actors.Sim>();
			bool flag = false;
			bool flag2 = false;
			// From a base camp, household members standing on the old lot move along; otherwise
			// actors on the old lot whose home is now the new lot move and every other actor there
			// is sent home.
			if (isBaseCampLotType)
			{
				foreach (Sims3.Gameplay.Actors.Sim allActor in sim.Household.AllActors)
				{
					if (allActor.LotCurrent != oldLotHome)
					{
						continue;
					}
					if (!flag)
					{
						flag = allActor.SimDescription.TeenOrAbove;
					}
					if (!flag2)
					{
						flag2 = allActor.SimDescription.ToddlerOrBelow;
					}
					list.Add(allActor);
				}
			}
			else
			{
				foreach (Sims3.Gameplay.Actors.Sim allActiveActor in oldLotHome.GetAllActors())
				{
					if (allActiveActor.LotHome == newLotHome)
					{
						if (!flag)
						{
							flag = allActiveActor.SimDescription.TeenOrAbove;
						}
						if (!flag2)
						{
							flag2 = allActiveActor.SimDescription.ToddlerOrBelow;
						}
						list.Add(allActiveActor);
					}
					else
					{
						Sims3.Gameplay.Actors.Sim.MakeSimGoHome(allActiveActor, true);
					}
				}
			}
			// Keeps young sims from moving alone: if only toddlers or babies were gathered, one
			// teen-or-older is added, the sim itself if old enough, else the first such household
			// member. E.g. a toddler on the old lot and a child sim adds the household's first
			// teen or adult.
			if (flag2 && !flag)
			{
				if (sim.SimDescription.TeenOrAbove)
				{
					list.Add(sim);
				}
				else
				{
					foreach (Sims3.Gameplay.Actors.Sim allActor2 in sim.Household.AllActors)
					{
						if (allActor2.SimDescription.TeenOrAbove)
						{
							list.Add(allActor2);
							break;
						}
					}
				}
			}
			// Nothing is moved when no sim qualified.
			if (list.Count > 0)
			{
				MovingSituation.MoveAllActiveSimsToActiveLot(oldLotHome, newLotHome, list, false, null);
			}
		}

		/// <summary>
		/// Notifies properties in the current world whose lot is the active build/buy lot. Vacation
		/// homes, venues and resorts are matched by LotId, rabbit holes by the lot their object
		/// stands on; other types keep lot null and never match, since the active lot is non-null
		/// here.
		/// </summary>
		public static void OnExitBuildBuy()
		{
			if (LotManager.sActiveBuildBuyLot == null)
			{
				return;
			}
			List<PropertyData> list = AllPropertiesFromAllHouseholds();
			foreach (PropertyData item in list)
			{
				if (item.World != GameUtils.GetCurrentWorld())
				{
					continue;
				}
				Core.Lot lot = null;
				if (item.PropertyType == Sims3.UI.RealEstatePropertyType.VacationHome || item.PropertyType == Sims3.UI.RealEstatePropertyType.Resort || item.PropertyType == Sims3.UI.RealEstatePropertyType.Venue)
				{
					lot = LotManager.GetLot(item.LotId);
				}
				else if (item.PropertyType == Sims3.UI.RealEstatePropertyType.RabbitHole)
				{
					RabbitHole rabbitHole = item.ObjectId.ObjectFromId<RabbitHole>();
					if (rabbitHole != null)
					{
						lot = rabbitHole.LotCurrent;
					}
				}
				if (lot == LotManager.sActiveBuildBuyLot)
				{
					item.OnExitBuildBuy(lot);
				}
			}
		}

		/// <summary>
		/// Entries with VacationHome type in the given world, in list order.
		/// </summary>
		public List<PropertyData> GetAllVacationHomesInWorld(WorldName world)
		{
			List<PropertyData> list = new List<PropertyData>();
			foreach (PropertyData mAllProperty in mAllProperties)
			{
				if (mAllProperty.PropertyType == Sims3.UI.RealEstatePropertyType.VacationHome && mAllProperty.World == world)
				{
					list.Add(mAllProperty);
				}
			}
			return list;
		}

		/// <summary>
		/// Sums StoredValue of vacation homes across all worlds; non-vacation entries are ignored.
		/// </summary>
		public int GetValueOfAllVacationHomes()
		{
			int num = 0;
			foreach (PropertyData mAllProperty in mAllProperties)
			{
				if (mAllProperty.PropertyType == Sims3.UI.RealEstatePropertyType.VacationHome)
				{
					num += mAllProperty.StoredValue;
				}
			}
			return num;
		}

		/// <summary>
		/// Sums StoredValue of every entry regardless of world or type.
		/// </summary>
		public int GetValueOfAllProperties()
		{
			int num = 0;
			foreach (PropertyData mAllProperty in mAllProperties)
			{
				num += mAllProperty.StoredValue;
			}
			return num;
		}

		/// <summary>
		/// Iterates a copied list, so SellProperty removing entries from an owner's mAllProperties
		/// does not break the loop. Matching entries are force-sold to their owners.
		/// </summary>
		public static void OnRabbitHoleDispose(RabbitHole rabbitHole)
		{
			List<PropertyData> list = AllPropertiesFromAllHouseholds();
			foreach (PropertyData item in list)
			{
				if (item.PropertyType == Sims3.UI.RealEstatePropertyType.RabbitHole && item.World == GameUtils.GetCurrentWorld() && item.ObjectId == rabbitHole.ObjectId)
				{
					item.Owner.SellProperty(item, true);
				}
			}
		}

		/// <summary>
		/// Force-sells venue, resort and private-lot entries on the bulldozed lot in the current
		/// world; vacation homes and rabbit holes are left alone.
		/// </summary>
		public static void OnLotBulldozed(Core.Lot l)
		{
			List<PropertyData> list = AllPropertiesFromAllHouseholds();
			foreach (PropertyData item in list)
			{
				if ((item.PropertyType == Sims3.UI.RealEstatePropertyType.Venue || item.PropertyType == Sims3.UI.RealEstatePropertyType.Resort || item.PropertyType == Sims3.UI.RealEstatePropertyType.LotPrivate) && item.World == GameUtils.GetCurrentWorld() && item.LotId == l.LotId)
				{
					item.Owner.SellProperty(item, true);
				}
			}
		}

		/// <summary>
		/// A venue or resort entry is sold when the lot stops being commercial or its subtype no
		/// longer equals the entry's LotType; a private-lot entry is sold when the lot stops being
		/// a residential generic private lot. An entry has one type, so at most one branch sells
		/// it.
		/// </summary>
		public static void OnLotUpdateType(Core.Lot l)
		{
			List<PropertyData> list = AllPropertiesFromAllHouseholds();
			foreach (PropertyData item in list)
			{
				if (item.World == GameUtils.GetCurrentWorld() && (item.PropertyType == Sims3.UI.RealEstatePropertyType.Venue || item.PropertyType == Sims3.UI.RealEstatePropertyType.Resort) && item.LotId == l.LotId && (l.LotType != LotType.Commercial || item.LotType != l.CommercialLotSubType))
				{
					item.Owner.SellProperty(item, true);
				}
				if (item.World == GameUtils.GetCurrentWorld() && item.PropertyType == Sims3.UI.RealEstatePropertyType.LotPrivate && item.LotId == l.LotId && (l.LotType != LotType.Residential || l.ResidentialLotSubType != ResidentialLotSubType.kGenericPrivateLot))
				{
					item.Owner.SellProperty(item, true);
				}
			}
		}

		/// <summary>
		/// Credits TotalValue, lets the entry run its own sale logic, then removes it, which fires
		/// the sold event and disposes it. Data that is not a PropertyData is ignored.
		/// </summary>
		public void SellProperty(Sims3.UI.IPropertyData data, bool showForceSaleTns)
		{
			PropertyData propertyData = data as PropertyData;
			if (propertyData != null)
			{
				mOwningHousehold.ModifyFamilyFunds(propertyData.TotalValue);
				propertyData.Sell(showForceSaleTns);
				RemoveFromProperties(propertyData);
			}
		}

		/// <summary>
		/// Only entries in the current world save their names.
		/// </summary>
		public void SavePropertyNamesForTravel()
		{
			foreach (PropertyData mAllProperty in mAllProperties)
			{
				if (mAllProperty.World == GameUtils.GetCurrentWorld())
				{
					mAllProperty.SaveNameForTravel();
				}
			}
		}

		/// <summary>
		/// Shows a map picker of candidate lots and returns the picked lot, or null when the intro
		/// tutorial is running, a modal dialog cannot start, or the player cancels. With
		/// doFundsCheck, lots costing more than the household's funds get the red reserved tag.
		/// </summary>
		public static Core.Lot ChooseLot(List<Core.Lot> candidates, Sims3.Gameplay.Actors.Sim sim, string confirmText, bool doFundsCheck)
		{
			string macroId = Localization.LocalizeString("Gameplay/Locations/LocationHomeDeed:ChooseLot", new object[0]);
			if (IntroTutorial.IsRunning && !IntroTutorial.AreYouExitingTutorial())
			{
				return null;
			}
			if (!UIUtils.IsOkayToStartModalDialog())
			{
				return null;
			}
			List<IMapTagPickerInfo> list = new List<IMapTagPickerInfo>();
			foreach (Core.Lot candidate in candidates)
			{
				MapTagPickerLotInfo item = null;
				if (doFundsCheck && candidate.Cost > sim.Household.FamilyFunds)
				{
					item = new MapTagPickerLotInfo(candidate, MapTagType.SelectableRedReserved, false);
				}
				else
				{
					item = new MapTagPickerLotInfo(candidate, GameUtils.IsOnVacation() ? MapTagType.SelectableVacationHomeLocation : MapTagType.SelectableHolder, false);
				}
				list.Add(item);
			}
			IMapTagPickerInfo mapTagPickerInfo = MapTagPickerDialog.Show(list, macroId, confirmText, false);
			if (mapTagPickerInfo == null)
			{
				return null;
			}
			return LotManager.GetLot(mapTagPickerInfo.LotId);
		}

		/// <summary>
		/// Unowned, non-world residential vacation lots the active household does not already hold;
		/// a null active household owns nothing, so the check passes.
		/// </summary>
		public static List<Core.Lot> GetPurchaseableLots()
		{
			Sims3.Gameplay.CAS.Household household = Sims3.Gameplay.CAS.Household.ActiveHousehold;
			List<Core.Lot> list = new List<Core.Lot>();
			foreach (Core.Lot allLot in LotManager.AllLots)
			{
				if (!allLot.IsWorldLot && allLot.LotType == LotType.Residential && allLot.Household == null && allLot.ResidentialLotSubType == ResidentialLotSubType.kVacationLot && !IsVacationLotOwned(household, GameUtils.GetCurrentWorld(), allLot.LotId))
				{
					list.Add(allLot);
				}
			}
			return list;
		}

		/// <summary>
		/// Always empty in the future world; otherwise current-world vacation homes other than the
		/// current home, skipping ids with no lot.
		/// </summary>
		public List<Core.Lot> GetVacationHomeMoveToLots()
		{
			List<Core.Lot> list = new List<Core.Lot>();
			if (GameUtils.GetCurrentWorld() == WorldName.FutureWorld)
			{
				return list;
			}
			foreach (PropertyData mAllProperty in mAllProperties)
			{
				if (mAllProperty.World == GameUtils.GetCurrentWorld() && mAllProperty.PropertyType == Sims3.UI.RealEstatePropertyType.VacationHome && mAllProperty.LotId != OwningHousehold.LotId)
				{
					Core.Lot lot = LotManager.GetLot(mAllProperty.LotId);
					if (lot != null)
					{
						list.Add(lot);
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Same filter for private lots, with no future-world exclusion.
		/// </summary>
		public List<Core.Lot> GetPrivateLotMoveToLots()
		{
			List<Core.Lot> list = new List<Core.Lot>();
			foreach (PropertyData mAllProperty in mAllProperties)
			{
				if (mAllProperty.World == GameUtils.GetCurrentWorld() && mAllProperty.PropertyType == Sims3.UI.RealEstatePropertyType.LotPrivate && mAllProperty.LotId != OwningHousehold.LotId)
				{
					Core.Lot lot = LotManager.GetLot(mAllProperty.LotId);
					if (lot != null)
					{
						list.Add(lot);
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Always empty when asked for the future world.
		/// </summary>
		public List<Core.Lot> GetVacationHomeLots(WorldName world)
		{
			List<Core.Lot> list = new List<Core.Lot>();
			if (world == WorldName.FutureWorld)
			{
				return list;
			}
			foreach (PropertyData mAllProperty in mAllProperties)
			{
				if (mAllProperty.World == world && mAllProperty.PropertyType == Sims3.UI.RealEstatePropertyType.VacationHome)
				{
					Core.Lot lot = LotManager.GetLot(mAllProperty.LotId);
					if (lot != null)
					{
						list.Add(lot);
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Requires the homeworld fixup first. On vacation the visa level decides; otherwise only
		/// the future world allows it.
		/// </summary>
		public static bool CanPurchaseLocationHome(Sims3.Gameplay.Actors.Sim sim)
		{
			if (!sim.Household.RealEstateManager.HasBeenFixedupInHomeworld)
			{
				return false;
			}
			if (GameUtils.IsOnVacation())
			{
				return sim.VisaManager.GetVisaLevel(GameUtils.GetCurrentWorld()) >= kVisaLevelRequiredToPurchaseVacationHome;
			}
			return GameUtils.IsFutureWorld();
		}

		/// <summary>
		/// A null household owns nothing. Only vacation-home entries in the given world are
		/// compared.
		/// </summary>
		public static bool IsVacationLotOwned(Sims3.Gameplay.CAS.Household household, WorldName world, ulong lotId)
		{
			if (household != null)
			{
				foreach (PropertyData allVacationHomesInWorld in household.RealEstateManager.GetAllVacationHomesInWorld(world))
				{
					if (allVacationHomesInWorld.LotId == lotId)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Builds a fresh list each call, skipping households without a manager, so callers may
		/// sell entries while iterating.
		/// </summary>
		public static List<PropertyData> AllPropertiesFromAllHouseholds()
		{
			List<PropertyData> list = new List<PropertyData>();
			foreach (Sims3.Gameplay.CAS.Household sHousehold in Sims3.Gameplay.CAS.Household.sHouseholdList)
			{
				if (sHousehold.RealEstateManager != null)
				{
					list.AddRange(sHousehold.RealEstateManager.mAllProperties);
				}
			}
			return list;
		}

		/// <summary>
		/// The old entry is removed first, firing the sold event and disposing it, then the lot
		/// becomes a resort community lot so the new Venue entry's UpdateProperty registers it with
		/// a ResortManager. No funds change.
		/// </summary>
		public void ConvertToResort(Core.Lot lot)
		{
			PropertyData data = FindProperty(lot);
			RemoveFromProperties(data);
			EditTownModel.ChangeLotType(lot, LotType.Commercial, CommercialLotSubType.kResortCommunityLot, ResidentialLotSubType.kUndefined);
			PropertyData data2 = new PropertyData.Venue(lot, this);
			AddToProperties(data2);
			foreach (Sims3.Gameplay.Actors.Sim allActor in mOwningHousehold.AllActors)
			{
				allActor.ResetMapTagManager();
			}
		}

		/// <summary>
		/// The flag is set before the dialog, so a declined offer is never repeated. An accepted
		/// offer buys through PurchaseVenue(lot), which charges GetVenuePurchaseCost for the lot.
		/// </summary>
		public static void BecomeResortOwner(Sims3.Gameplay.Actors.Sim sim)
		{
			RealEstateManager realEstateManager = sim.Household.RealEstateManager;
			if (realEstateManager == null)
			{
				return;
			}
			if (!realEstateManager.mHasBeenPromptedAboutFreeResort)
			{
				realEstateManager.mHasBeenPromptedAboutFreeResort = true;
				Core.Lot lot = LotManager.GetLot(ResortManager.kFreeLotId);
				if (lot != null)
				{
					ResortManager resortManager = lot.ResortManager;
					if (resortManager.IsFree && AcceptCancelDialog.Show(Localization.LocalizeString("Gameplay/Scenarios/FreeResort:Offer", new object[0])))
					{
						realEstateManager.PurchaseVenue(lot);
						return;
					}
				}
			}
			// Lists unowned, affordable lots: existing resorts at their venue price, and lots
			// empty of objects priced as a resort, tagged to start build/buy when community or
			// move-and-build when residential and unoccupied.
			List<IMapTagPickerInfo> list = new List<IMapTagPickerInfo>();
			foreach (Core.Lot allLot in LotManager.AllLots)
			{
				if (allLot.IsCommunityLot && allLot.CommercialLotSubType == CommercialLotSubType.kResortCommunityLot)
				{
					if (realEstateManager.FindProperty(allLot) == null && RealEstateData.GetVenuePurchaseCost(allLot) <= sim.Household.FamilyFunds)
					{
						list.Add(new MapTagPickerLotInfo(allLot, MapTagType.SelectableOwned, false, true));
					}
				}
				else
				{
					if (!World.LotIsEmpty(allLot.LotId) || !allLot.IsLotEmptyFromObjects())
					{
						continue;
					}
					int venuePurchaseCost = RealEstateData.GetVenuePurchaseCost(allLot, CommercialLotSubType.kResortCommunityLot);
					if (realEstateManager.FindProperty(allLot) == null && venuePurchaseCost <= sim.Household.FamilyFunds)
					{
						if (allLot.IsCommunityLot)
						{
							list.Add(new MapTagPickerLotInfo(allLot, MapTagType.SelectableEmptyToStartBulildBuy, false, true));
						}
						else if (allLot.Household == null)
						{
							list.Add(new MapTagPickerLotInfo(allLot, MapTagType.SelectableEmptyToMoveAndBuild, false, true));
						}
					}
				}
			}
			IMapTagPickerInfo mapTagPickerInfo = MapTagPickerDialog.Show(list, Localization.LocalizeString("Gameplay/RealEstate:PurchaseResortTitle", new object[0]), Localization.LocalizeString("Gameplay/RealEstate:PurchaseResortConfirm", new object[0]), false);
			if (mapTagPickerInfo == null)
			{
				return;
			}
			Core.Lot lot2 = LotManager.GetLot(mapTagPickerInfo.LotId);
			bool flag = false;
			// A picked lot that is not yet a resort is converted first, so PurchaseVenue creates a
			// resort entry; map tags are reset only in that case.
			if (!lot2.IsCommunityLot || lot2.CommercialLotSubType != CommercialLotSubType.kResortCommunityLot)
			{
				flag = true;
				EditTownModel.ChangeLotType(lot2, LotType.Commercial, CommercialLotSubType.kResortCommunityLot, ResidentialLotSubType.kUndefined);
			}
			realEstateManager.PurchaseVenue(lot2);
			if (!flag || sim.Household == null)
			{
				return;
			}
			foreach (Sims3.Gameplay.Actors.Sim allActor in sim.Household.AllActors)
			{
				allActor.ResetMapTagManager();
			}
		}

		/// <summary>
		/// Lists purchasable private lots the household can afford, that carry no uncharted island
		/// marker and that it does not already own, then buys the picked one.
		/// </summary>
		public static void PurchaseAdditionalHome(Sims3.Gameplay.Actors.Sim sim)
		{
			if (!UIUtils.IsOkayToStartModalDialog())
			{
				return;
			}
			RealEstateManager realEstateManager = sim.Household.RealEstateManager;
			if (realEstateManager != null)
			{
				List<IMapTagPickerInfo> list = new List<IMapTagPickerInfo>();
				foreach (Core.Lot allLot in LotManager.AllLots)
				{
					if (RealEstateData.IsPurchaseablePrivateLot(allLot) && RealEstateData.GetPurchaseCost(allLot) <= sim.Household.FamilyFunds && !UnchartedIslandMarker.DoesLotHaveUnchartedIslandMarker(allLot) && realEstateManager.FindProperty(allLot) == null)
					{
						if (World.LotIsEmpty(allLot.LotId))
						{
							list.Add(new MapTagPickerLotInfo(allLot, MapTagType.SelectableEmptyToMoveAndBuild, false));
						}
						else
						{
							list.Add(new MapTagPickerLotInfo(allLot, MapTagType.SelectableToMoveAndBuild, false));
						}
					}
				}
				IMapTagPickerInfo mapTagPickerInfo = MapTagPickerDialog.Show(list, Localization.LocalizeString("Gameplay/RealEstate:PurchasePrivateLotTitle", new object[0]), Localization.LocalizeString("Gameplay/RealEstate:PurchasePrivateLotConfirm", new object[0]), false);
				if (mapTagPickerInfo != null)
				{
					// PurchasePrivateLot charges lot.Cost and returns null if funds no longer
					// suffice; map tags are reset either way.
					realEstateManager.PurchasePrivateLot(LotManager.GetLot(mapTagPickerInfo.LotId));
					if (sim.Household != null)
					{
						foreach (Sims3.Gameplay.Actors.Sim allActor in sim.Household.AllActors)
						{
							allActor.ResetMapTagManager();
						}
					}
				}
			}
		}

		/// <summary>
		/// Shows the message as a talking-style notification with no sim or object attached.
		/// </summary>
		public static void ShowRealEstateSystemTns(string message)
		{
			StyledNotification.Format format = new StyledNotification.Format(message, StyledNotification.NotificationStyle.kSimTalking);
			StyledNotification.Show(format);
		}
	}
}

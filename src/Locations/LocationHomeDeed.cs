/*
 * Models an inventory item that records a lot in a given world, holding the lot id, the world, a
 * last known lot value and an unlocalized address key. The fields are set from init parameters at
 * creation and from the saved property stream on import. The value is refreshed from the lot's
 * cost when build/buy mode ends on that lot during a vacation. Static helpers move a household's
 * home between lots and collect a household's deeds for a world, and a nested tooltip shows the
 * address, the world name and a world icon.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Moving;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.UI.Controller;
using Responder = Sims3.Gameplay.UI.Responder;
using static Sims3.UI.StyledNotification;

namespace Sims3.Gameplay.Locations
{
	public class LocationHomeDeed : GameObject, GameObject.IDoNotDuplicateOnClone
	{
		public WorldName World
		{
			get
			{
				return this.mWorld;
			}
		}

		public ulong LotId
		{
			get
			{
				return this.mLotId;
			}
		}

		public int LotValue
		{
			get
			{
				return this.mLotValue;
			}
		}

		public string LocalizedAddress
		{
			get
			{
				return Localization.LocalizeString(this.mAddressUnlocalized, new object[0]);
			}
		}

		private static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString("Gameplay/Locations/LocationHomeDeed:" + name, parameters);
		}

		public LocationHomeDeed()
		{
		}

		public override void OnCreation()
		{
			base.OnCreation();
			// When the object was created without LocationHomeDeedInitParams, the cast yields null
			// and the lot id, world and address keep their defaults. The lot value is never set
			// here in either case.
			LocationHomeDeed.LocationHomeDeedInitParams locationHomeDeedInitParams = Simulator.GetObjectInitParameters(base.ObjectId) as LocationHomeDeed.LocationHomeDeedInitParams;
			if (locationHomeDeedInitParams != null)
			{
				this.mLotId = locationHomeDeedInitParams.LotId;
				this.mWorld = locationHomeDeedInitParams.World;
				this.mAddressUnlocalized = locationHomeDeedInitParams.UnlocalizedAddress;
			}
		}

		public override void OnStartup()
		{
			base.OnStartup();
			base.AddComponent<ItemComponent>(new object[]
			{
				ItemComponent.SimInventoryItem
			});
			base.AddFlags(GameObject.FlagField.DoesNotStack);
		}

		private static readonly ulong kBalloonNameHash = ResourceUtils.HashString64("balloon_property_deed");

		public override ThumbnailKey GetThumbnailKey()
		{
			return new ThumbnailKey(ResourceKey.CreatePNGKey("object_property_deed", 0U), ThumbnailSize.Medium);
		}

		public override ThumbnailKey GetThoughtBalloonThumbnailKey()
		{
			return new ThumbnailKey(new ResourceKey(LocationHomeDeed.kBalloonNameHash, 796721156U, 0U), ThumbnailSize.Large);
		}

		public override bool PackForMovingOverride()
		{
			return true;
		}

		public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			bool result = base.ImportContent(resKeyTable, objIdTable, reader);
			// Each read uses the same key as the matching write in ExportContent and the key
			// constants below. A missing entry leaves lot id 0, world -1 cast to WorldName, value
			// 0 and an empty address.
			reader.ReadUint64(143129517U, out this.mLotId, 0UL);
			int num;
			reader.ReadInt32(143129534U, out num, -1);
			this.mWorld = (WorldName)num;
			reader.ReadInt32(143129539U, out this.mLotValue, 0);
			reader.ReadString(149177801U, out this.mAddressUnlocalized, string.Empty);
			return result;
		}

		public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			bool result = base.ExportContent(resKeyTable, objIdTable, writer);
			writer.WriteUint64(143129517U, this.mLotId);
			writer.WriteInt32(143129534U, (int)this.mWorld);
			writer.WriteInt32(143129539U, this.mLotValue);
			writer.WriteString(149177801U, this.mAddressUnlocalized);
			return result;
		}

		public override Tooltip CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
		{
			return new LocationHomeDeed.LocationHomeDeedTooltip(this.mAddressUnlocalized, this.World);
		}

		public void OnExitBuildBuyMode()
		{
			// The lot is looked up before the checks so it can be compared with the active
			// build/buy lot. Off vacation, or with no active lot, the stored value is left as is.
			Lot lot = this.GetLot();
			if (!GameUtils.IsOnVacation())
			{
				return;
			}
			if (LotManager.sActiveBuildBuyLot == null)
			{
				return;
			}
			if (LotManager.sActiveBuildBuyLot == lot)
			{
				this.UpdateLotValue(lot);
			}
		}

		private static void MoveHomeLot(Sim sim, Lot oldLotHome, Lot newLotHome, bool bShowTNS)
		{
			oldLotHome.MoveOut(sim.Household);
			newLotHome.MoveIn(sim.Household);
			sim.Household.AddGreetedLotToHousehold(oldLotHome, ObjectGuid.InvalidObjectGuid);
			// For base camp lots the vacation world is told of the move. If bShowTNS is set, a
			// selectable Sim also gets a notice whose text depends on whether the sub type is the
			// plain or the future base camp, and other sub types get none.
			bool isBaseCampLotType = oldLotHome.IsBaseCampLotType;
			if (isBaseCampLotType)
			{
				LotManager.OnMovedInVacationWorld(oldLotHome, newLotHome);
				if (bShowTNS && oldLotHome.CommercialLotSubType == CommercialLotSubType.kBaseCamp)
				{
					sim.ShowTNSIfSelectable(LocalizeString("LotPurchasedTNS", new object[0]), NotificationStyle.kSystemMessage, ObjectGuid.InvalidObjectGuid, sim.ObjectId);
				}
				else if (bShowTNS && oldLotHome.CommercialLotSubType == CommercialLotSubType.kEP11_BaseCampFuture)
				{
					sim.ShowTNSIfSelectable(LocalizeString("LotPurchasedTNS_Future", new object[0]), NotificationStyle.kSystemMessage, ObjectGuid.InvalidObjectGuid, sim.ObjectId);
				}
			}
			HudModel hudModel = Responder.Instance.HudModel as HudModel;
			if (hudModel != null)
			{
				Lot lotCurrent = sim.LotCurrent;
				// The HUD is told the home changed, with the Sim's current lot passed as both lot
				// arguments.
				hudModel.OnSimHomeLotChanged(sim, lotCurrent, lotCurrent);
			}
			List<Sim> list;
			// Which Sims are carried over depends on the lot type. For a base camp it is household
			// members standing on the old lot; otherwise it is every actor on the old lot,
			// whatever their household. For example, a base camp household of three with one Sim
			// away gives two Sims to move, and with none left no move is made.
			if (isBaseCampLotType)
			{
				list = sim.Household.AllActors;
			}
			else
			{
				list = oldLotHome.GetAllActors();
			}
			List<Sim> list2 = new List<Sim>();
			foreach (Sim sim2 in list)
			{
				if (!isBaseCampLotType || sim2.LotCurrent == oldLotHome)
				{
					list2.Add(sim2);
				}
			}
			bool flag = list2.Count > 0;
			if (flag)
			{
				MovingSituation.MoveAllActiveSimsToActiveLot(oldLotHome, newLotHome, list2, false, null);
			}
		}

		public static List<LocationHomeDeed> GetAllDeedsForHouseholdForWorld(Household household, WorldName world, bool bIncludeDuplicates)
		{
			List<LocationHomeDeed> list = new List<LocationHomeDeed>();
			bool flag = household != null;
			if (flag)
			{
				// Lot ids already taken are tracked only when duplicates are excluded, so with
				// bIncludeDuplicates true the dictionary stays empty and every deed for the world
				// is added. For example, two Sims each carrying a deed for lot 5 give one entry
				// when false and two when true. A null household gives an empty list.
				Dictionary<ulong, bool> dictionary = new Dictionary<ulong, bool>();
				foreach (Sim sim in household.Sims)
				{
					foreach (LocationHomeDeed elem in sim.Inventory.FindAll<LocationHomeDeed>(false))
					{
						bool flag2 = elem.World == world && !dictionary.ContainsKey(elem.LotId);
						if (flag2)
						{
							bool flag3 = !bIncludeDuplicates;
							if (flag3)
							{
								dictionary.Add(elem.LotId, true);
							}
							list.Add(elem);
						}
					}
				}
			}
			return list;
		}

		public int UpdateLotValue(Lot lot)
		{
			// The value is copied from the lot's Cost at this moment and is not kept in step
			// afterwards. GetLotValue and LotValue both return this stored copy.
			this.mLotValue = lot.Cost;
			return this.mLotValue;
		}

		public int GetLotValue()
		{
			return this.mLotValue;
		}

		public Lot GetLot()
		{
			return LotManager.GetLot(this.mLotId);
		}

		private const string sLocalizationKey = "Gameplay/Locations/LocationHomeDeed";

		private const uint kLotIdKey = 143129517U;

		private const uint kWorldNameKey = 143129534U;

		private const uint kLotValueKey = 143129539U;

		private const uint kAddressUnlocalizedKey = 149177801U;

		private ulong mLotId;

		private WorldName mWorld;

		private int mLotValue;

		private string mAddressUnlocalized;

		private class LocationHomeDeedInitParams : Simulator.ObjectInitParameters
		{
			public ulong LotId;

			public WorldName World;

			public string UnlocalizedAddress;

			private LocationHomeDeedInitParams()
			{
			}

			/// <summary>
			/// The address stored is the lot's localization key, not localized text.
			/// LocalizedAddress and the tooltip localize it when it is shown.
			/// </summary>
			public LocationHomeDeedInitParams(Lot lot, WorldName worldName)
			{
				this.LotId = lot.LotId;
				this.UnlocalizedAddress = lot.AddressLocalizationKey;
				this.World = worldName;
			}
		}

		public class LocationHomeDeedTooltip : Tooltip
		{
			/// <summary>
			/// Every lookup is guarded, so a layout missing the window or any child leaves that
			/// part unset instead of failing. The image is only replaced for China, Egypt and
			/// France, and any other world keeps the layout's image.
			/// </summary>
			public LocationHomeDeedTooltip(string address, WorldName world) : base("LocationHomeDeedTooltip", 1)
			{
				bool flag = base.mTooltipWindow == null;
				if (!flag)
				{
					Window window = base.mTooltipWindow.GetChildByID(144352290U, true) as Window;
					bool flag2 = window != null;
					if (flag2)
					{
						ResourceKey key = ResourceKey.kInvalidResourceKey;
						switch (world)
						{
						case WorldName.China:
							key = LocationHomeDeed.LocationHomeDeedTooltip.kChinaIcon;
							break;
						case WorldName.Egypt:
							key = LocationHomeDeed.LocationHomeDeedTooltip.kEgyptIcon;
							break;
						case WorldName.France:
							key = LocationHomeDeed.LocationHomeDeedTooltip.kFranceIcon;
							break;
						}
						bool flag3 = key != ResourceKey.kInvalidResourceKey;
						if (flag3)
						{
							((ImageDrawable)window.Drawable).Image = UIManager.LoadUIImage(key);
							window.Invalidate();
						}
					}
					Text text = base.mTooltipWindow.GetChildByID(144352307U, true) as Text;
					bool flag4 = text != null;
					if (flag4)
					{
						text.Caption = Localization.LocalizeString(address, new object[0]);
					}
					Text text2 = base.mTooltipWindow.GetChildByID(144352327U, true) as Text;
					bool flag5 = text2 != null;
					if (flag5)
					{
						// The world caption key is built from the enum name; for example,
						// WorldName.France gives Gameplay/Visa/TravelUtil:France.
						text2.Caption = Localization.LocalizeString("Gameplay/Visa/TravelUtil:" + world, new object[0]);
					}
					AutosizeBaseController autosizeBaseController = base.mTooltipWindow.GetChildByID(144352771U, true) as AutosizeBaseController;
					bool flag6 = autosizeBaseController != null;
					if (flag6)
					{
						// Runs after both captions are set, so the sizing is applied to the final
						// text.
						autosizeBaseController.AutosizeFields();
					}
				}
			}

			private static ResourceKey kChinaIcon = ResourceKey.CreatePNGKey("glb_i_beijing", 0U);

			private static ResourceKey kEgyptIcon = ResourceKey.CreatePNGKey("glb_i_cairo", 0U);

			private static ResourceKey kFranceIcon = ResourceKey.CreatePNGKey("glb_i_paris", 0U);

			private const string kLayoutName = "LocationHomeDeedTooltip";

			private const int kTooltipWinExportID = 1;

			/// <summary>
			/// These values match the literal ids passed to GetChildByID above.
			/// </summary>
			private enum ControlID : int
			{
				kImageID = 144352290,
				kAddressID = 144352307,
				kWorldNameID = 144352327,
				kAutoSizeController = 144352771
			}
		}
	}
}

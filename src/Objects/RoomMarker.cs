/*
 * Controls a room-marker object's visibility and its room-marker seed in the world. Outside
 * build/buy-like states the marker is hidden with all flags set and registered as a seed. In build
 * or buy mode it is shown through a narrower flag unless building restrictions apply. Placing it
 * with the hand tool registers the seed, and picking it up or deleting it clears the seed. Two
 * subclasses store their level or room id as world builder data and hand loading back to the
 * current lot.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.WorldBuilderUtil;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.Gameplay;

namespace Sims3.Gameplay.Objects
{
	public class RoomMarker : GameObject, IBuildBuyListener
	{
		public override void OnStartup()
		{
			base.OnStartup();
			// The validity check skips flag and seed setup for an object without a valid id.
			if (Sims3.SimIFace.Objects.IsValid(base.ObjectId))
			{
				SetFlagsAndSeed();
			}
		}

		private void SetFlagsAndSeed()
		{
			if (GameStates.IsBuildBuyLikeState)
			{
				SetHiddenFlags((HiddenFlags)2);
			}
			else
			{
				// The seed is registered only on this path, never while a build/buy-like state is
				// active.
				SetHiddenFlags(unchecked((HiddenFlags)(-1)));
				World.SetRoomMarkerSeed(base.ObjectId, (RoomMarkerTypes)3);
			}
		}

		/// <summary>
		/// Flags and seed are set before the base import runs.
		/// </summary>
		public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			SetFlagsAndSeed();
			return base.ImportContent(resKeyTable, objIdTable, reader);
		}

		public void OnEnterBuildBuyMode()
		{
			UpdateVisualState();
		}

		public void OnExitBuildBuyMode()
		{
			UpdateVisualState();
		}

		public override void OnHandToolPlacement()
		{
			World.SetRoomMarkerSeed(base.ObjectId, (RoomMarkerTypes)3);
		}

		public override void OnHandToolPickup(ePickupTypeHandTool pickupType)
		{
			World.ClearRoomMarkerSeed(base.ObjectId, (RoomMarkerTypes)3);
		}

		public override void OnHandToolDeleted()
		{
			World.ClearRoomMarkerSeed(base.ObjectId, (RoomMarkerTypes)3);
		}

		/// <summary>
		/// Checks the state being entered rather than the current one, because it runs on mode
		/// changes. On leaving build/buy, the next state matches neither mode, so the marker is
		/// hidden with all flags.
		/// </summary>
		private void UpdateVisualState()
		{
			if (GameStates.NextInWorldStateId == InWorldState.SubState.BuildMode || GameStates.NextInWorldStateId == InWorldState.SubState.BuyMode)
			{
				UpdateVisibilityForBuildBuy();
			}
			else
			{
				SetHiddenFlags(unchecked((HiddenFlags)(-1)));
			}
		}

		public void UpdateVisibilityForBuildBuy()
		{
			// With build/buy restricted in buildings and buy debug off, the marker stays fully
			// hidden even in build or buy mode.
			if (Sims3.Gameplay.Core.Commands.sRestrictBuildBuyInBuildings && !BuyController.IsBuyDebugEnabled())
			{
				SetHiddenFlags(unchecked((HiddenFlags)(-1)));
			}
			else
			{
				SetHiddenFlags((HiddenFlags)2);
			}
		}
	}
	public class LevelSkipMarker : RoomMarker, IHasWorldBuilderData
	{
		private const string kWorldBuilderSystemName = "LevelSkipMarker";

		public void SaveWorldBuilderData()
		{
			// Level is stored under this system's name, keyed by object id, with -1 as the default
			// value.
			WorldBuilderData.Set<int>(kWorldBuilderSystemName, base.ObjectId, "Level", Level, -1);
		}

		public void LoadWorldBuilderData()
		{
			LotCurrent.WorldBuilderSetLevelSkipLevel(this);
		}
	}

	public class PublicRoomMarker : RoomMarker, IHasWorldBuilderData
	{
		private const string kWorldBuilderSystemName = "PublicRoomMarker";

		public void SaveWorldBuilderData()
		{
			WorldBuilderData.Set<int>(kWorldBuilderSystemName, base.ObjectId, "RoomID", RoomId, -1);
		}

		public void LoadWorldBuilderData()
		{
			LotCurrent.WorldBuilderSetPublicResidentialRoom(this);
		}
	}
}

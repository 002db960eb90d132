/*
 * Runs a modal dialog that lets the player pick another world to move to and choose whether
 * furniture is packed or sold, showing the resulting funds. The constructor finds each control by
 * ID, wires its handlers, fills the world list and then the drop-down grid built from it, and
 * shows the selected world's thumbnail and description. The chosen world is held in mWorldFile;
 * clicking a grid entry replaces it and refreshes the info pane. Confirming passes the chosen file
 * name to the model. The furniture buttons only tell the model how to handle furniture and refresh
 * the displayed worth.
 */
using System;
using System.Collections.Generic;
using Sims3;
using Sims3.Gameplay;
using Sims3.Gameplay.UI;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.GameEntry;

namespace Sims3.Gameplay.UI
{
	public class MovingWorldDialog : ModalDialog
	{
		protected const string kLayoutName = "MoveToWorld";

		private const int kWinExportID = 65536;

		private const uint kCompletedOppColor = 4278190080u;

		private const int kMaxWorldFileRows = 15;

		/// <summary>
		/// Returns false without creating anything when modal dialogs are disabled; otherwise it
		/// builds a dialog that pauses the simulator and starts it modally.
		/// </summary>
		public static bool Show(IMovingWorldsModel model)
		{
			if (!ModalDialog.EnableModalDialogs)
			{
				return false;
			}
			MovingWorldDialog dialog = new MovingWorldDialog(model, ModalDialog.PauseMode.PauseSimulator);
			dialog.StartModal();
			return true;
		}

		/// <summary>
		/// Reports whether at least one world file other than the current one has readable details
		/// and is not a Downloaded, TwistedManor, MyWorlds or OtherUserCreatedWorld type. It
		/// returns at the first match and gives false when the search yields none.
		/// </summary>
		public static bool AvaliableWorlds()
		{
			WorldFileSearch worldfiles = new WorldFileSearch(0u);
			string currentWorldName = World.GetWorldFileName();
			foreach (string worldFileName in worldfiles)
			{
				if (!(worldFileName == currentWorldName))
				{
					WorldFileMetadata newWorlds = new WorldFileMetadata();
					newWorlds.mWorldFile = worldFileName;
					if (Responder.Instance.MainMenuModel.GetWorldFileDetails(ref newWorlds))
					{
						if (newWorlds.mWorldType != WorldType.Downloaded && newWorlds.mWorldType != WorldType.TwistedManor && newWorlds.mWorldType != WorldType.MyWorlds && newWorlds.mWorldType != WorldType.OtherUserCreatedWorld)
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		public MovingWorldDialog(IMovingWorldsModel model, ModalDialog.PauseMode pauseMode) : base("MoveToWorld", 65536, true, pauseMode, null, true, UICategory.Dialog)
		{
			this.mModel = model;
			// Controls are located by the export IDs listed in ControlID, and each interactive one
			// gets its handler as soon as it is found.
			this.mMovingTownButton = (this.mModalDialogWindow.GetChildByID(3604647429u, true) as Button);
			this.mMovingTownButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnNewMovingTownButtonClick);
			this.mMovingTownBackground = this.mModalDialogWindow.GetChildByID(3604647430u, true);
			this.mMovingTownBackground.FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(this.OnMovingTownBackgroundFocusLost);
			this.mMovingTownGrid = (this.mModalDialogWindow.GetChildByID(3604647431u, true) as ItemGrid);
			this.mMovingTownGrid.ItemClicked += new ItemGrid.ItemGridItemClickedEventHandler(this.OnMovingTownGridClick);
			this.mMovingWorldThumb = (this.mModalDialogWindow.GetChildByID(3604647713u, true) as Window);
			this.mMovingTownDescription = (this.mModalDialogWindow.GetChildByID(3604647428u, true) as TextEdit);
			this.mLotWorthPanel = (this.mModalDialogWindow.GetChildByID(21u, true) as Window);
			this.mLotWorth = (this.mModalDialogWindow.GetChildByID(22u, true) as Text);
			// The worth shown at first is the figure with furniture packed (sellFurniture false).
			this.UpdateFunds(false);
			this.mPackFurnitureButton = (this.mModalDialogWindow.GetChildByID(32u, true) as Button);
			this.mPackFurnitureButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnPackFurniture);
			this.mSellFurnitureButton = (this.mModalDialogWindow.GetChildByID(33u, true) as Button);
			this.mSellFurnitureButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnSellFurniture);
			this.mPackFurnitureButton.Enabled = true;
			this.mSellFurnitureButton.Enabled = true;
			// The list must be filled before the grid, which iterates it and sets the active world
			// that RefreshInfoPane then displays.
			this.PopulateWorldFileList();
			this.PopulateWorldFileComboBox();
			Button button = this.mModalDialogWindow.GetChildByID(2u, false) as Button;
			if (button != null)
			{
				button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnButtonClick);
			}
			Button button2 = this.mModalDialogWindow.GetChildByID(3u, false) as Button;
			if (button2 != null)
			{
				button2.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnButtonClick);
			}
			// Okay and cancel map to IDs 2 and 3, matching kAcceptButtonID and kCancelButtonID,
			// which OnButtonClick checks.
			base.OkayID = 2u;
			base.CancelID = 3u;
			base.SelectedID = 2u;
			this.RefreshInfoPane();
			this.mModalDialogWindow.CenterInParent();
		}

		/// <summary>
		/// Collects candidate destination worlds into mWorldFileList, then sorts it with the list's
		/// default comparer.
		/// </summary>
		private void PopulateWorldFileList()
		{
			WorldFileSearch worldfiles = new WorldFileSearch(0u);
			this.mWorldFileList = new List<WorldFileMetadata>();
			MovingWorldDialog.GetDefaultWorld();
			foreach (string worldFileName in worldfiles)
			{
				WorldFileMetadata newWorlds = new WorldFileMetadata();
				newWorlds.mWorldFile = worldFileName;
				if (Responder.Instance.MainMenuModel.GetWorldFileDetails(ref newWorlds))
				{
					// A world passes when it is not an excluded type, or when sharing player data
					// between lots is on. Even then, OtherUserCreatedWorld entries are dropped
					// when HasSimFromAnotherTown holds, one named file is dropped when
					// HasSimFromTwinbrook holds, and the current world is always dropped.
					if ((newWorlds.mWorldType != WorldType.Downloaded && newWorlds.mWorldType != WorldType.TwistedManor && newWorlds.mWorldType != WorldType.MyWorlds && newWorlds.mWorldType != WorldType.OtherUserCreatedWorld) || AQASingleton<SharePlayerDataBetweenLotsModel>.Instance.SharePlayerDataBetweenLots)
					{
						if (newWorlds.mWorldType != WorldType.OtherUserCreatedWorld || !WorldManager.HasSimFromAnotherTown)
						{
							if (worldFileName != "Twinbrook.world" || !WorldManager.HasSimFromTwinbrook)
							{
								if (worldFileName != World.GetWorldFileName())
								{
									this.mWorldFileList.Add(newWorlds);
								}
							}
						}
					}
				}
			}
			this.mWorldFileList.Sort();
		}

		/// <summary>
		/// Rebuilds the drop-down grid from mWorldFileList and sizes its background to the number
		/// of entries.
		/// </summary>
		private void PopulateWorldFileComboBox()
		{
			string defaultWorld = MovingWorldDialog.GetDefaultWorld();
			int count = 0;
			ItemGrid grid = null;
			WindowBase background = null;
			Button button = null;
			grid = this.mMovingTownGrid;
			background = this.mMovingTownBackground;
			button = this.mMovingTownButton;
			grid.SelectedItem = -1;
			grid.Clear();
			// Each entry is a fresh load of the town-select entry layout; a load without a button
			// is skipped and not counted.
			ResourceKey newLayout = ResourceKey.CreateUILayoutKey("GameEntryTownSelectEntry", 0u);
			Button entryButton;
			for (int i = 0; i < this.mWorldFileList.Count; i++)
			{
				entryButton = UIManager.LoadLayout(newLayout).GetWindowByExportID(1) as Button;
				if (entryButton != null)
				{
					uint iconId = 167829312u;
					// The entry's type icon ID is the icon base ID OR'd with the world type's
					// numeric value, and that child is made visible.
					iconId |= (uint)this.mWorldFileList[i].mWorldType;
					WindowBase child = entryButton.GetChildByID(iconId, true);
					if (child != null)
					{
						child.Visible = true;
					}
					entryButton.Caption = this.mWorldFileList[i].mCaption;
					grid.AddItem(new ItemGridCellItem(entryButton, this.mWorldFileList[i]));
					// The first added entry is selected because nothing is selected yet, then any
					// entry matching the default world takes over. count is the entry's grid
					// index, because skipped layouts are not counted.
					if (this.mWorldFileList[i].mWorldFile == defaultWorld || grid.SelectedItem == -1)
					{
						this.UpdateActiveWorld(this.mWorldFileList[i], button);
						grid.SelectedItem = count;
					}
					entryButton.CreateTooltipCallbackFunction = new WindowBase.CreateTooltipCallback(this.TownEntryTooltip);
					count++;
				}
			}
			Rect area = background.Area;
			// The background grows or shrinks by one cell height per entry above or below the
			// visible rows, capped at 15 cells plus 27. With 20-high cells, 8 entries and 5
			// visible rows it grows by 60, and the cap is 327.
			area.Height = area.Height + ((float)count - grid.VisibleRows) * grid.CellArea.y;
			if (area.Height > grid.CellArea.y * 15f + 27f)
			{
				area.Height = grid.CellArea.y * 15f + 27f;
			}
			background.Area = area;
			// At most kMaxWorldFileRows rows are visible; beyond that count, cells get a width of
			// 205 instead of 227.
			grid.VisibleRows = (uint)((count <= kMaxWorldFileRows) ? count : kMaxWorldFileRows);
			Vector2 cellArea = grid.CellArea;
			if (count > kMaxWorldFileRows)
			{
				cellArea.x = 205f;
			}
			else
			{
				cellArea.x = 227f;
			}
			grid.CellArea = cellArea;
			grid.ShowSelectedItem(true);
		}

        /// <summary>
        /// Picks the world to preselect: the first installed product version, in the checked order,
        /// whose world is not the current one. A defaultWorld command-line switch overrides it with
        /// quotes stripped, and a fixed world is used when nothing was chosen.
        /// </summary>
        private static string GetDefaultWorld()
        {
            string text = string.Empty;
            GameUtils.GetCurrentWorld();
            string currentWorldFileName = World.GetWorldFileName();
            if (GameUtils.IsInstalled(ProductVersion.EP10) && currentWorldFileName != "IslaParadiso.world")
            {
                text = "IslaParadiso.world";
            }
            else if (GameUtils.IsInstalled(ProductVersion.EP7) && currentWorldFileName != "Moonlight Falls.world")
            {
                text = "Moonlight Falls.world";
            }
            else if (GameUtils.IsInstalled(ProductVersion.EP6) && currentWorldFileName != "Starlight Shores.world")
            {
                text = "Starlight Shores.world";
            }
            else if (GameUtils.IsInstalled(ProductVersion.EP5) && currentWorldFileName != "AppaloosaPlains.world")
            {
                text = "AppaloosaPlains.world";
            }
            else if (GameUtils.IsInstalled(ProductVersion.EP3) && currentWorldFileName != "Bridgeport.world")
            {
                text = "Bridgeport.world";
            }
            else if (GameUtils.IsInstalled(ProductVersion.EP2) && currentWorldFileName != "Twinbrook.world")
            {
                text = "Twinbrook.world";
            }
            string text2 = CommandLine.FindSwitch("defaultWorld");
            if (!string.IsNullOrEmpty(text2))
            {
                text2 = text2.Replace("\"", "");
                text = text2;
            }
            if (text == string.Empty)
            {
                text = "Sunset Valley.world";
            }
            return text;
        }

		/// <summary>
		/// Makes the world the active choice and shows its caption on the drop-down button.
		/// </summary>
		private void UpdateActiveWorld(WorldFileMetadata world, Button button)
		{
			this.mWorldFile = world;
			button.Caption = world.mCaption;
		}

		private void OnNewMovingTownButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// The grid background's visibility follows the button's selected state.
			this.mMovingTownBackground.Visible = (sender as Button).Selected;
		}

		private void OnMovingTownGridClick(ItemGrid sender, ItemGridCellClickEvent itemClicked)
		{
			// A click carrying no world metadata still closes the drop-down but keeps the current
			// choice.
			WorldFileMetadata newWorld = itemClicked.mTag as WorldFileMetadata;
			if (newWorld != null)
			{
				this.UpdateActiveWorld(newWorld, this.mMovingTownButton);
				this.RefreshInfoPane();
			}
			this.mMovingTownBackground.Visible = false;
			this.mMovingTownButton.Selected = false;
		}

		private void OnMovingTownBackgroundFocusLost(WindowBase sender, UIFocusChangeEventArgs args)
		{
			// Only a focus loss with no input context is acted on. If keyboard focus is still on
			// the background or any of its descendants, the drop-down stays open.
			if (args.InputContext == InputContext.None)
			{
				for (WindowBase focus = UIManager.GetFocus(InputContext.Keyboard); focus != null; focus = focus.Parent)
				{
					if (focus == this.mMovingTownBackground)
					{
						return;
					}
				}
				// A highlighted button also keeps the drop-down open; otherwise it is hidden and
				// the button is deselected.
				if (!this.mMovingTownButton.Highlighted)
				{
					this.mMovingTownBackground.Visible = false;
					this.mMovingTownButton.Selected = false;
				}
			}
		}

		private void OnPackFurniture(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// Packing and selling each tell the model the furniture choice, then recompute the
			// displayed worth with the matching flag.
			this.mModel.SetFurnitureHandling(true);
			this.UpdateFunds(false);
		}

		private void OnSellFurniture(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			this.mModel.SetFurnitureHandling(false);
			this.UpdateFunds(true);
		}

		private void UpdateFunds(bool sellFurniture)
		{
			// The displayed worth is lot worth, with or without furniture sold, plus real-estate
			// worth. A negative total leaves the caption and panel as they were.
			int lotWorth = this.mModel.GetLotWorth(sellFurniture);
			lotWorth += this.mModel.GetRealEstateWorth();
			if (lotWorth >= 0)
			{
				string worth = UIUtils.FormatMoney(lotWorth);
				this.mLotWorth.Caption = worth;
				this.mLotWorthPanel.Visible = true;
			}
		}

		private void UpdateWorldFiles()
		{
			this.PopulateWorldFileList();
			this.PopulateWorldFileComboBox();
		}

		private void RefreshInfoPane()
		{
			// The world list and grid are rebuilt only when mRefreshWorldList is set, and the flag
			// is cleared first.
			if (this.mRefreshWorldList)
			{
				this.mRefreshWorldList = false;
				this.UpdateWorldFiles();
			}
			if (this.mWorldFile != null)
			{
				(this.mMovingWorldThumb.Drawable as ImageDrawable).Image = this.mWorldFile.mWorldThumb;
				this.mMovingWorldThumb.Invalidate();
				// Caret and anchor are reset to 0, so the new description has its cursor and
				// selection at the beginning.
				this.mMovingTownDescription.Caption = this.mWorldFile.mDescription;
				this.mMovingTownDescription.AnchorIndex = 0u;
				this.mMovingTownDescription.CursorIndex = 0u;
				this.SetTownTypeIcon(this.mMovingWorldThumb, this.mWorldFile.mWorldType, false);
			}
		}

		private void SetTownTypeIcon(Window parentWindow, WorldType type, bool isFsi)
		{
			// Hides every child of the window by walking indices until none is returned, then
			// shows only the icon for the given type; a type of -1 leaves them all hidden.
			uint index = 0u;
			WindowBase windowByIndex = parentWindow.GetChildByIndex(index);
			while (windowByIndex != null)
			{
				windowByIndex.Visible = false;
				windowByIndex = parentWindow.GetChildByIndex(index += 1u);
			}
			if (type != (WorldType)(-1))
			{
				uint id = 0u;
				id = 167829312u;
				id |= (uint)type;
				windowByIndex = parentWindow.GetChildByID(id, true);
				if (windowByIndex != null)
				{
					windowByIndex.Visible = true;
				}
			}
		}

		private Tooltip TownEntryTooltip(Vector2 mousePosition, WindowBase parent, ref Vector2 tooltipPosition)
		{
			// Converts the mouse position from the entry's parent into the entry's own
			// coordinates. The last visible child under the pointer supplies the text, otherwise
			// the entry's own tooltip is used, and an empty result gives no tooltip.
			string tooltipCaption = parent.TooltipText;
			Vector2 targetPosition = parent.ScreenToWindow(parent.Parent.WindowToScreen(mousePosition));
			uint childId = 0u;
			WindowBase child = parent.GetChildByIndex(childId);
			while (child != null)
			{
				if (child.Visible && child.PhysicalArea.Contains(targetPosition))
				{
					tooltipCaption = child.TooltipText;
				}
				child = parent.GetChildByIndex(childId += 1u);
			}
			if (!string.IsNullOrEmpty(tooltipCaption))
			{
				return new SimpleTextTooltip(tooltipCaption);
			}
			return null;
		}

		private void OnButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			if (eventArgs != null)
			{
				// Accept, with a model and a chosen world that has a file name, ends the dialog
				// with 2 and then hands that name to the model. Any other button, or accept
				// without a valid choice, ends the dialog as cancelled with 3.
				if (eventArgs.ButtonID == 2u && this.mModel != null && this.mWorldFile != null && !string.IsNullOrEmpty(this.mWorldFile.mWorldFile))
				{
					eventArgs.Handled = true;
					base.EndDialog(2u);
					this.mModel.SetWorldName(this.mWorldFile.mWorldFile);
					return;
				}
				eventArgs.Handled = true;
				base.EndDialog(3u);
			}
		}

		/// <summary>
		/// When set, RefreshInfoPane rebuilds the world list and grid before drawing.
		/// </summary>
		private bool mRefreshWorldList;

		/// <summary>
		/// The currently chosen destination; null until UpdateActiveWorld assigns one.
		/// </summary>
		private WorldFileMetadata mWorldFile;

		private List<WorldFileMetadata> mWorldFileList;

		public Window mLotWorthPanel;

		public Text mLotWorth;

		public Button mPackFurnitureButton;

		public Button mSellFurnitureButton;

		protected IMovingWorldsModel mModel;

		private ItemGrid mMovingTownGrid;

		private WindowBase mMovingTownBackground;

		private Button mMovingTownButton;

		private Window mMovingWorldThumb;

		private TextEdit mMovingTownDescription;

		protected Button mAcceptButton;

		protected Button mCancelButton;

		protected enum ControlID : uint
		{
			kCancelButtonID = 3u,
			kAcceptButtonID = 2u,
			kWorthPanel = 21u,
			kWorthText = 22u,
			kBinPackFurniture = 32u,
			kBinSellFurniture = 33u,
			WorldTypeIconBase = 167829312u,
			MovingTownGrid = 3604647431u,
			MovingTownBackground = 3604647430u,
			MovingTownButton = 3604647429u,
			MovingTownDescription = 3604647428u,
			MovingWorldThumb = 3604647713u
		}
	}
}

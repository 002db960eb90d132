using System;
using System.Collections.Generic;
using Sims3.UI.GameEntry;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace;
using Sims3.Gameplay.CAS;
using Sims3.UI;

namespace Sims3.Gameplay
{
    /// <summary>
    /// Holds the in-memory view of the stored package library and notifies the UI when it changes.
    /// It is a lazily created singleton and also owns the freeRealEstate command.
    /// </summary>
    class BinModel : IBinModel, IDisposable
    {
        /// <summary>
        /// All the items inside the bin
        /// </summary>
        List<ExportBinContents> mExportBin = new List<ExportBinContents>();

        /// <summary>
        /// Whenever the bin contents change, this event is fired.
        /// The handler is handed a list of UIBinInfo, where each one contains the info about one other in the bin.
        /// </summary>
        UpdateBinDelegate mUpdateExportBin;

        public event UpdateBinDelegate OnUpdateExportBin
        {
            add { mUpdateExportBin += value; }
            remove { mUpdateExportBin -= value; }
        }

        /// <summary>
        /// Whenever an item is added to the bin, this event is fired.
        /// The handler is handed the UIBinInfo that corresponds to the new bin item.
        /// </summary>
        AddExportBinItem mAddExportBinItem;
        public event AddExportBinItem OnAddExportBinItem
        {
            add { mAddExportBinItem += value; }
            remove { mAddExportBinItem -= value; }
        }

        /// <summary>
        /// Returns a list of UIUIBinInfo, where each one contains the info about one item in the bin
        /// </summary>
        public List<UIBinInfo> ExportBinUIInfoList
        {
            get
            {
                List<UIBinInfo> list = new List<UIBinInfo>();
                foreach (ExportBinContents item in mExportBin)
                {
                    list.Add(item.UIBinInfo);
                }
                return list;
            }
        }

        public List<IExportBinContents> ExportBinContents
        {
            get
            {
                List<IExportBinContents> list = new List<IExportBinContents>();
                foreach (ExportBinContents item in mExportBin)
                {
                    list.Add(item);
                }
                return list;
            }
            set
            {
                // Replaces the list without destroying the households of the previous items.
                mExportBin.Clear();
                foreach (ExportBinContents item in value)
                {
                    mExportBin.Add(item);
                }
            }
        }

        /// <summary>
        /// Stores a packaged saved sim or household in the bin
        /// </summary>
        public ulong AddToExportBin(Household household)
        {
            // When storing fails the name can be null, and the overload below then returns
            // ulong.MaxValue.
            string packageName = Core.Bin.Singleton.StoreCASHouseholdToExportBin(household);

            return AddToExportBin(packageName);
        }

        /// <summary>
        /// Stores a package in the bin and, if the add is was successful,
        /// fires the mUpdateExportBin event and returns the contentId, otherwise returns invalid value.
        /// </summary>
        public ulong AddToExportBin(string packageName)
        {
            if (packageName != null)
            {
                string path = ExportBin.GetPackageInfo(packageName);

                ExportBinContents item = BinCommon.GetPackage(path);
                if (item != null)
                {
                    mExportBin.Add(item);

                    // The item is added before the add event fires, so handlers already see it in
                    // the list. The full refresh is sent after the add event.
                    if (mAddExportBinItem != null)
                    {
                        mAddExportBinItem(item.UIBinInfo);
                    }

                    RefreshExportBinUI();

                    return item.ContentId;
                }
            }
            return ulong.MaxValue;
        }

        /// <summary>
        /// Deletes an item from the bin. Returns success. 
        /// </summary>
        public bool DeleteFromExportBin(UIBinInfo info)
        {
            return DeleteFromExportBin(info.ContentId);
        }

        /// <summary>
        /// Deletes an item from the bin. Returns success.
        /// </summary>
        public bool DeleteFromExportBin(ulong contentId)
        {
            ExportBinContents item = FindExportBinItem(contentId);
            // The item is removed from the list only after the package itself was deleted; on
            // failure the list is left as it was.
            if (item != null && ExportBin.DeleteExportBinPackage(item.PackageName))
            {
                mExportBin.Remove(item);

                RefreshExportBinUI();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Hide an item from the bin. Returns success.
        /// </summary>
        public bool HidePackegeFromExportBin(UIBinInfo info)
        {
            return HidePackegeFromExportBin(info.ContentId);
        }

        /// <summary>
        /// Hide an item from the bin. Returns success
        /// </summary>
        public bool HidePackegeFromExportBin(ulong contentId)
        {
            ExportBinContents item = FindExportBinItem(contentId);
            // A hidden package is removed from the in-memory list only. UnhideAllExportBinPackages
            // repopulates the list from the package names.
            if (item != null && ExportBin.HideExportBinPackage(item.PackageName))
            {
                mExportBin.Remove(item);

                RefreshExportBinUI();

                return true;
            }
            return false;
        }

        /// <summary>
        /// Unhide all the items in the bin. Returns success.
        /// </summary>
        public bool UnhideAllExportBinPackages()
        {
            if (ExportBin.UnhideAllExportBinPackages())
            {
                PopulateExportBin();
                RefreshExportBinUI();

                return true;
            }

            return false;
        }

        public bool IsAnyExportBinPackageHidden()
        {
            return ExportBin.IsAnyExportBinPackageHidden();
        }

        /// <summary>
        /// Gets an item from the bin
        /// </summary>
        public IExportBinContents FindExportBinInfo(ulong contentId)
        {
            return FindExportBinItem(contentId);
        }

        /// <summary>
        /// Gets a lot source
        /// </summary>
        public UIBinInfo GetLotInfo(ulong lotId)
        {
            return BinCommon.CreateInWorldBinInfo(lotId);
        }

        /// <summary>
        /// Populates the bin with the items in the custom content directory
        /// </summary>
        public void PopulateExportBin()
        {
            // Repopulating destroys the households of the current items first, so references to
            // old items must not be used after this call.
            ClearExportBin();

            // Get the list of packages in the in export bin
            string[] packageNames = ExportBin.GetPackageNames();
            if (packageNames != null)
            {
                // For each package in the bin, create a package and add it to the list
                ExportBinContents item;
                foreach (string str in packageNames)
                {
                    item = BinCommon.GetPackage(str);
                    if (item != null)
                    {
                        mExportBin.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the list of items in the bin
        /// </summary>
        public void ClearExportBin()
        {
            // ClearExportBin destroys each item's household, while ClearWithoutContentDestroy only
            // empties the list. Use the latter when the items still belong to someone else, for
            // example after they were handed out through the ExportBinContents setter.
            if (mExportBin != null)
            {
                foreach (ExportBinContents item in mExportBin)
                {
                    item.DestroyHousehold();
                }
                mExportBin.Clear();
            }
        }

        /// <summary>
        /// Clears the list without destroying the content
        /// </summary>
        public void ClearWithoutContentDestroy()
        {
            if (mExportBin != null)
            {
                mExportBin.Clear();
            }
        }

        public ExportBinContents FindExportBinItem(ulong contentId)
        {
            if (mExportBin != null)
            {
                foreach (ExportBinContents item in mExportBin)
                {
                    if (item.ContentId == contentId)
                        return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns true if the model is cleared.
        /// </summary>
        public bool IsClear()
        {
            return (mExportBin == null || mExportBin.Count == 0);
        }

        /// <summary>
        /// Fires the update event to cause the UI to update itself with the bin contents
        /// </summary>
        public void RefreshExportBinUI()
        {
            if (mUpdateExportBin != null)
            {
                List<UIBinInfo> infoList = ExportBinUIInfoList;
                mUpdateExportBin(infoList);
            }
        }

        #region Singleton

        static BinModel sBinModel = null;
        public static BinModel Singleton
        {
            get
            {
                // Created on first use and not guarded against threads. Dispose sets it back to
                // null, so the next access builds a new model and registers the command again.
                if (sBinModel == null)
                    sBinModel = new BinModel();

                return sBinModel;
            }
        }

        private BinModel()
        {
            mFreeRealEstateCommandHandler = new CommandHandler(this.OnFreeRealEstateCommand);
            CommandSystem.RegisterCommand("freeRealEstate", "Game ignores the cost of buying a lot in Edit Town", mFreeRealEstateCommandHandler, true);
            // Starts enabled when the game was entered from world-builder edit mode.
            mFreeRealEstate = World.IsEditInGameFromWBMode();

						UIManager.NewContentInstalled += new UIManager.NewContentInstalledCallback(NewContentAdded);                       
        }

        ~BinModel()
        {
            // The finalizer unhooks the content-installed handler and then clears, which destroys
            // the bin's households.
            UIManager.NewContentInstalled -= NewContentAdded;
            Dispose(true);
        }

        private void Dispose(bool fromDtor)
        {
            ClearExportBin();
            sBinModel = null;

            if (!fromDtor)
            {
                // On an explicit Dispose the cleanup is already done, so the finalizer is
                // suppressed. The finalizer itself does not call GC.SuppressFinalize.
                UIManager.NewContentInstalled -= NewContentAdded;
                CommandSystem.UnregisterCommand("freeRealEstate");
                GC.SuppressFinalize(this);
            }
        }

        private void NewContentAdded(string message)
        {
            // The platform's package list is refreshed before repopulating so that newly installed
            // packages are picked up.
            Sims3.SimIFace.CustomContent.ExportBin.RefreshExportBin();
            PopulateExportBin();
            RefreshExportBinUI();
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(false);
        }

        #endregion

        #region Free Real Estate
        private CommandHandler mFreeRealEstateCommandHandler;
        private bool mFreeRealEstate;

        public bool FreeRealEstate
        {
            get
            {
                // The stored flag only takes effect in edit-town or play-flow states.
                // WasFreeRealEstate gives the raw flag whatever the state.
                return mFreeRealEstate && (GameStates.IsEditTownState || GameStates.IsPlayFlowState);
            }
            set
            {
                mFreeRealEstate = value;
            }
        }

        public bool WasFreeRealEstate
        {
            get
            {
                return mFreeRealEstate;
            }
        }

        private int OnFreeRealEstateCommand(object[] parameters)
        {
            if (parameters.Length > 0)
            {
                // The first parameter must be a boxed bool or the cast throws. With no arguments
                // the command turns the flag on; it never turns it off.
                mFreeRealEstate = (bool)parameters[0];
            }
            else
            {
                mFreeRealEstate = true;
            }

            return 1;
        }
        #endregion
    }
}

/*
 * Describes one export bin entry: a household, a lot alone, or a lot with its household. The
 * summary data comes in through the constructors, and a UIBinInfo for display is built right away.
 * Import loads the actual household or lot contents from the package through DownloadContent, and
 * Flush deletes them again and drops the references. IsLoaded reports whether either is held.
 * mContentId serves as the household ID or the lot ID depending on the bin type.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI.GameEntry;

namespace Sims3.Gameplay;

public class ExportBinContents : IExportBinContents
{
	private string mPackageName;

	private long mExportDate;

	private long mModifiedDate;

	private HouseholdContents mHouseholdContents;

	private string mHouseholdName;

	private int mHouseholdDifficulty;

	private string mHouseholdBio;

	private List<UISimInfo> mHouseholdSims;

	private string mLotName;

	private string mLotDescription;

	private string mLotAddress;

	private LotContents mLotContents;

	private LotType mLotType;

	private int mLotContentsWorth;

	private float mLotContentsSizeX;

	private float mLotContentsSizeY;

	private bool mIsHouseboatLot;

	private int mLotMaxLevel;

	private ResidentialLotSubType mResidentialLotSubType;

	private CommercialLotSubType mCommercialLotSubType;

	private List<ulong> mIndexMap;

	private UIBinInfo mUIBinInfo;

	/// <summary>
	/// ulong.MaxValue also marks an absent ID in LotId and BuildUIInfoObject.
	/// </summary>
	private ulong mContentId = ulong.MaxValue;

	private int mDownloadType = -1;

	private ExportBinType mExportBinType = ExportBinType.Household;

	private int mHouseholdWealth = -1;

	public string PackageName => mPackageName;

	public ulong ContentId => mContentId;

	public long ExportDate => mExportDate;

	public DateTime ExportDateTime => DateTime.FromBinary(mExportDate);

	public long ModifiedDate => mModifiedDate;

	public DateTime ModifiedDateTime => DateTime.FromBinary(mModifiedDate);

	public ExportBinType Type => mExportBinType;

	public int DownloadType => mDownloadType;

	public string HouseholdName => mHouseholdName;

	/// <summary>
	/// Returns the same mContentId as ContentId, for lot bins too.
	/// </summary>
	public ulong HouseholdId => mContentId;

	public int HouseholdFunds => mHouseholdWealth;

	public List<UISimInfo> HouseholdSims => mHouseholdSims;

	public int HouseholdDifficulty => mHouseholdDifficulty;

	public string HouseholdBio => mHouseholdBio;

	/// <summary>
	/// Household bins have no lot, so they report ulong.MaxValue instead of the content ID.
	/// </summary>
	public ulong LotId
	{
		get
		{
			if (mExportBinType != ExportBinType.Household)
			{
				return mContentId;
			}
			return ulong.MaxValue;
		}
	}

	public string LotName => mLotName;

	public string LotAddress => mLotAddress;

	public string LotDescription => mLotDescription;

	public int LotWorth => mLotContentsWorth;

	/// <summary>
	/// Area from the stored sizes, for example 20 by 30 gives 600.
	/// </summary>
	public float LotSize => mLotContentsSizeX * mLotContentsSizeY;

	public LotType LotType => mLotType;

	public UIBinInfo BinInfo => mUIBinInfo;

	public UIBinInfo UIBinInfo => mUIBinInfo;

	public HouseholdContents HouseholdContents => mHouseholdContents;

	public LotContents LotContents => mLotContents;

	/// <summary>
	/// The constructor stores whole numbers, so rounding returns them unchanged.
	/// </summary>
	public int LotContentsSizeX => (int)Math.Round(mLotContentsSizeX);

	public int LotContentsSizeY => (int)Math.Round(mLotContentsSizeY);

	public bool IsHouseboatLot => mIsHouseboatLot;

	public List<ulong> IndexMap => mIndexMap;

	public CommercialLotSubType CommercialLotSubType => mCommercialLotSubType;

	public ExportBinContents(string packageName, ulong packageContentId, long exportDate, long modifiedDate, int downloadType, string householdName, int householdWealth, int householdDifficulty, string householdBio, List<UISimInfo> householdSims)
	{
		mPackageName = packageName;
		mContentId = packageContentId;
		mExportDate = exportDate;
		mModifiedDate = modifiedDate;
		mDownloadType = downloadType;
		mExportBinType = ExportBinType.Household;
		mHouseholdName = householdName;
		mHouseholdWealth = householdWealth;
		mHouseholdDifficulty = householdDifficulty;
		mHouseholdBio = householdBio;
		mHouseholdSims = householdSims;
		BuildUIInfoObject();
	}

	/// <summary>
	/// The bin type follows numSims: 0 gives LotOnly, and any other count, such as 3, gives
	/// LotWithHousehold.
	/// </summary>
	public ExportBinContents(string packageName, ulong packageContentId, long exportDate, long modifiedDate, int downloadType, string lotName, string lotDescription, string lotAddress, int worth, int sizeX, int sizeY, bool isHouseboatLot, int numSims, int lotMaxLevel, LotType lotType, ResidentialLotSubType resSubtype, CommercialLotSubType comSubType, string householdName, int householdWealth, int householdDifficulty, string householdBio, List<UISimInfo> householdSims)
	{
		mPackageName = packageName;
		mExportDate = exportDate;
		mModifiedDate = modifiedDate;
		mDownloadType = downloadType;
		mContentId = packageContentId;
		mExportBinType = ((numSims == 0) ? ExportBinType.LotOnly : ExportBinType.LotWithHousehold);
		mLotName = lotName;
		mLotDescription = lotDescription;
		mLotAddress = lotAddress;
		mLotContentsWorth = worth;
		mLotContentsSizeX = sizeX;
		mLotContentsSizeY = sizeY;
		mIsHouseboatLot = isHouseboatLot;
		mLotMaxLevel = lotMaxLevel;
		mLotType = lotType;
		mResidentialLotSubType = resSubtype;
		mCommercialLotSubType = comSubType;
		mHouseholdName = householdName;
		mHouseholdWealth = householdWealth;
		mHouseholdDifficulty = householdDifficulty;
		mHouseholdBio = householdBio;
		mHouseholdSims = householdSims;
		BuildUIInfoObject();
	}

	public void Import(bool origImport)
	{
		switch (mExportBinType)
		{
		case ExportBinType.Household:
		{
			ulong householdContentId = DownloadContent.ImportHouseholdContentsFromExportBin(mPackageName);
			// A zero ID means nothing was imported, and mHouseholdContents is left as it was.
			if (householdContentId != 0L)
			{
				HouseholdContents householdContents = new HouseholdContents();
				if (DownloadContent.ImportHouseholdContents(householdContents, householdContentId))
				{
					// The contents are kept only when the import succeeds.
					householdContents.ContentId = householdContentId;
					mHouseholdContents = householdContents;
				}
			}
			break;
		}
		case ExportBinType.LotWithHousehold:
		case ExportBinType.LotOnly:
		{
			// The import fills this with the lot contents' owner ID, which is passed on to
			// LotContents.
			ulong ownerIdOfLotContents = 0uL;
			ulong lotContentId = DownloadContent.ImportLotContentsFromExportBin(mPackageName, ref ownerIdOfLotContents);
			if (lotContentId != 0L)
			{
				// The household is read with the lot content ID and kept even if
				// ImportHouseholdContents returns false. Only the ContentId assignment depends on
				// success.
				if (mExportBinType == ExportBinType.LotWithHousehold)
				{
					mHouseholdContents = new HouseholdContents();
					if (DownloadContent.ImportHouseholdContents(mHouseholdContents, lotContentId))
					{
						mHouseholdContents.ContentId = lotContentId;
					}
				}
				LotContents lotContents = new LotContents(mPackageName, lotContentId, mHouseholdContents, mLotContentsWorth, LotType, LotContentsSizeX, LotContentsSizeY, IsHouseboatLot, mLotMaxLevel, ownerIdOfLotContents, mResidentialLotSubType, mCommercialLotSubType);
				mLotContents = lotContents;
			}
			break;
		}
		}
		// The map is built on an original import or when none exists yet. Otherwise it keeps the
		// IDs recorded by the earlier import.
		if (origImport || mIndexMap == null)
		{
			CreateIndexMap();
		}
	}

	/// <summary>
	/// Requires the contents for the bin type to be loaded by Import. A null member here throws
	/// NullReferenceException.
	/// </summary>
	public void Flush()
	{
		switch (mExportBinType)
		{
		case ExportBinType.Household:
		{
			Household household2 = mHouseholdContents.Household;
			DownloadContent.DeleteHouseholdContents(mHouseholdContents.ContentId);
			mHouseholdContents = null;
			break;
		}
		case ExportBinType.LotWithHousehold:
		{
			Household household = mHouseholdContents.Household;
			DownloadContent.DeleteLotContents(mLotContents.ContentId);
			mLotContents = null;
			mHouseholdContents = null;
			break;
		}
		case ExportBinType.LotOnly:
			DownloadContent.DeleteLotContents(mLotContents.ContentId);
			mLotContents = null;
			mHouseholdContents = null;
			break;
		}
		// Runs after the deletion for every bin type.
		Household.CleanupOldIdToNewSimDescriptionMap();
	}

	private void CreateIndexMap()
	{
		mIndexMap = new List<ulong>();
		// Household comes from the household contents first, otherwise from the lot's household.
		// With neither, the map stays empty.
		if (Household != null)
		{
			foreach (SimDescription allSimDescription in Household.AllSimDescriptions)
			{
				mIndexMap.Add(allSimDescription.SimDescriptionId);
			}
		}
	}

	public bool IsLoaded()
	{
		if (mHouseholdContents == null)
		{
			return mLotContents != null;
		}
		return true;
	}

	public bool HasHumanSims()
	{
		// An empty sim list counts as having humans, and so does any sim whose species flags are
		// None.
		if (HouseholdSims.Count == 0)
		{
			return true;
		}
		foreach (UISimInfo householdSim in HouseholdSims)
		{
			if (householdSim.Species == CASAgeGenderFlags.None || (householdSim.Species & CASAgeGenderFlags.SpeciesMask) == CASAgeGenderFlags.Human)
			{
				return true;
			}
		}
		return false;
	}

	public bool HasHorse()
	{
		foreach (UISimInfo householdSim in HouseholdSims)
		{
			// Species is compared after masking with SpeciesMask, so other flag bits do not affect
			// the test.
			if ((householdSim.Species & CASAgeGenderFlags.SpeciesMask) == CASAgeGenderFlags.Horse)
			{
				return true;
			}
		}
		return false;
	}

	public Household Household
	{
		get
		{
			Household result = null;
			if (mHouseholdContents != null)
			{
				result = mHouseholdContents.Household;
			}
			else if (mLotContents != null && mLotContents.Household != null)
			{
				result = mLotContents.Household.Household;
			}
			return result;
		}
	}

	/// <summary>
	/// Destroys the household from both sources when both are present.
	/// </summary>
	public void DestroyHousehold()
	{
		if (mHouseholdContents != null && mHouseholdContents.Household != null)
		{
			mHouseholdContents.Household.Destroy();
		}
		if (mLotContents != null && mLotContents.Household != null && mLotContents.Household.Household != null)
		{
			mLotContents.Household.Household.Destroy();
		}
	}

	private void BuildUIInfoObject()
	{
		// Lot bins report the content ID as the lot ID, and household bins report it as the
		// household ID. LotWithHousehold bins report it as both, and any unused ID is
		// ulong.MaxValue.
		ulong lotId = ((mExportBinType == ExportBinType.LotWithHousehold || mExportBinType == ExportBinType.LotOnly) ? mContentId : ulong.MaxValue);
		ulong householdId = ((mExportBinType == ExportBinType.LotWithHousehold || mExportBinType == ExportBinType.Household) ? mContentId : ulong.MaxValue);
		mUIBinInfo = new UIBinInfo(mContentId, mExportDate, mModifiedDate, mExportBinType, mDownloadType, mHouseholdName, householdId, mHouseholdWealth, mHouseholdSims, mHouseholdDifficulty, mHouseholdBio, lotId, mLotName, null, mLotAddress, null, mLotDescription, null, mLotContentsWorth, mLotContentsSizeX, mLotContentsSizeY, mIsHouseboatLot);
		// Lot type and subtypes are copied onto the built object. For household bins they keep
		// their field defaults.
		mUIBinInfo.LotType = mLotType;
		mUIBinInfo.CommercialLotSubType = mCommercialLotSubType;
		mUIBinInfo.ResidentialLotSubType = mResidentialLotSubType;
	}
}

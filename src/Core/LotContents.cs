/*
 * Holds a persistable snapshot of a lot: its name, type, subtypes, size, worth, level count and
 * optional household. It is built either from a live Lot or from values supplied for an imported
 * package. Thumbnail resource keys are derived from the stored content ids. ExportMetaTags writes
 * the type tags, then either the household's tags or the name and description, and ends with one
 * child entry per thumbnail key.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Core
{
	[Persistable]
	public class LotContents : IMetaTagExporter
	{
		private string mName;
		private LotType mType;
		private ulong mLotContentId;
		private HouseholdContents mHouseholdContents;
		private int mLotWorth;
		private int mSizeX;
		private int mSizeY;
		private bool mIsHouseboatLot;
		private int mNumLevels;
		private ulong mOldLotContentId;
		private ResidentialLotSubType mResidentialLotSubtype;
		private CommercialLotSubType mCommercialLotSubType;

		public string Name { get { return mName; } }
		public LotType Type { get { return mType; } }
		public ulong ContentId { get { return mLotContentId; } }
		public int LotWorth { get { return mLotWorth; } }
		public int SizeX { get { return mSizeX; } }
		public int SizeY { get { return mSizeY; } }
		public bool IsHouseboatLot { get { return mIsHouseboatLot; } }
		public ResidentialLotSubType ResidentialLotSubType { get { return mResidentialLotSubtype; } }
		public CommercialLotSubType CommercialLotSubType { get { return mCommercialLotSubType; } }

		public string Description = "";
		public string ContentName = "";

		private LotContents() 
		{}

		public LotContents(Lot lot, ulong lotContentId, HouseholdContents householdContents, int worth)
		{
			if (householdContents != null)
			{
				// The household name is used only when longer than one character, so a one-letter
				// name such as "A" becomes "(unnamed lot)".
				mName = (householdContents.Household.Name.Length > 1) ? householdContents.Household.Name : "(unnamed lot)";
			}
			else
			{
				mName = (lot.Name.Length > 1) ? lot.Name : "(unnamed lot)";
			}
			mType = lot.LotType;
			mLotContentId = lotContentId;
			mHouseholdContents = householdContents;
			mLotWorth = worth;
			// The roof level is kept as the level count, which later sets how many thumbnail keys
			// are exported.
			mNumLevels = lot.RoofLevel;

			Corners corners = lot.Corners;
			// Each edge is a vector from the origin corner, and its length is truncated to an int,
			// so a length of 30.9 gives a size of 30.
			Vector2 xEdge = corners.GetVector2Corner(Corner.XAxis) - corners.GetVector2Corner(Corner.Origin);
			Vector2 yEdge = corners.GetVector2Corner(Corner.YAxis) - corners.GetVector2Corner(Corner.Origin);

			mSizeX = (int)xEdge.Length();
			mSizeY = (int)yEdge.Length();
			mIsHouseboatLot = lot.IsHouseboatLot();

			mResidentialLotSubtype = lot.ResidentialLotSubType;
			mCommercialLotSubType = lot.CommercialLotSubType;
		}

		public LotContents(string package, ulong lotContentId, HouseholdContents householdContents, int worth, LotType lotType, int sizeX, int sizeY, bool isHouseboatLot, int maxLevel, ulong oldLotContentId, ResidentialLotSubType resSubType, CommercialLotSubType comSubType)
		{
			if (householdContents != null)
			{
				// An empty household name falls back to the placeholder, while the package name
				// must have at least two characters.
				mName = (householdContents.Household.Name.Length > 0) ? householdContents.Household.Name : "(Imported Lot)";
			}
			else
			{
				mName = (package.Length > 1) ? package : "(imported lot)";
			}
			mType = lotType;
			mLotContentId = lotContentId;
			mHouseholdContents = householdContents;
			mLotWorth = worth;
			mSizeX = sizeX;
			mSizeY = sizeY;
			mIsHouseboatLot = isHouseboatLot;
			mNumLevels = maxLevel;
			// Only this constructor sets the old content id; the Lot-based one leaves it 0, and
			// ThumbnailKeys then use instance 0.
			mOldLotContentId = oldLotContentId;
			mResidentialLotSubtype = resSubType;
			mCommercialLotSubType = comSubType;
		}

		public HouseholdContents Household { get { return mHouseholdContents; } }

		public ThumbnailKey GetThumbnailKey(ThumbnailSize size, uint group)
		{
			ResourceKey key = new ResourceKey(mLotContentId, 0x436fee4cu, group);
			return new ThumbnailKey(key, size);
		}

		public ThumbnailKey GetHouseholdThumbnailKey(ThumbnailSize size)
		{
			// The group is always 0 here, unlike GetThumbnailKey, which takes it from the caller.
			ResourceKey key = new ResourceKey(mLotContentId, 0x0b3a415eu, 0u);
			return new ThumbnailKey(key, size);
		}

		// Only used for metadata exporting
		private ResourceKey[] ThumbnailKeys
		{
			get
			{
				uint thumbType = 0xd84e7fc7u;
				ulong instance = mOldLotContentId;
				List<ResourceKey> list = new List<ResourceKey>();
				uint group = 0;
				list.Add(new ResourceKey(instance, thumbType, group));
				// One key goes in group 0, then two per level. With mNumLevels = 2 the groups are
				// 0 through 4, giving five keys. A level count of zero or less yields a single
				// key.
				for (int i = 0; i < mNumLevels; i += 1)
				{
					list.Add(new ResourceKey(instance, thumbType, ++group));
					list.Add(new ResourceKey(instance, thumbType, ++group));
				}
				return list.ToArray();
			}
		}

		public bool ExportMetaTags(IPropertyStreamWriter writer)
		{
			// A null writer returns false before any tag is written.
			if (writer == null)
			{
				return false;
			}
			writer.WriteInt32(0xfcb29f51u, (int)this.Type);
			writer.WriteUint32(0x0860928eu, (uint)this.ResidentialLotSubType);
			writer.WriteUint32(0x086092a9u, (uint)this.CommercialLotSubType);
			// exporting family or individual tags
			bool returnValue = true;
			//If household != null and household has more than 0 members export the household library
			if(Household != null && Household.Household.NumMembers > 0)
			{
				// The household's export result becomes the return value; the other branch leaves
				// it true.
				returnValue = Household.ExportMetaTags(writer);
			}else
			{
				writer.WriteString(0xda56c66du, ContentName);
				writer.WriteString(0x72569652u, Description);
			}
			writer.WriteInt32(0x158b4b7bu, ThumbnailKeys.Length);
			uint memberGroupHash = 0u;
			// The key list is rebuilt on each property access, so the count written above matches
			// this array.
			ResourceKey[] thumbnailKeys = ThumbnailKeys;
			for (int i = 0; i < thumbnailKeys.Length; i++)
			{
				ResourceKey resourceKey = thumbnailKeys[i];
				// Each child key is the "lotThumb" hash plus the key's index, which gives
				// consecutive child keys.
				uint childKey = memberGroupHash + ResourceUtils.HashString32("lotThumb");
				string keyString = resourceKey.ToString().Replace(':', '-');
				IPropertyStreamWriter childWriter = writer.CreateChild(childKey);
				try
				{
					childWriter.WriteString(0x758b6c61u, keyString);
					writer.CommitChild();
				}
				catch (Exception)
				{
					// A failed child is cancelled and the loop moves on, and the failure leaves
					// the return value unchanged.
					writer.CancelChild(childKey);
				}
				memberGroupHash++;
			}
			return returnValue;
		}
	}
}

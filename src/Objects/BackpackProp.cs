/*
 * Ties a prop object to a parent Backpack. It subscribes to the design-mode swap-complete event on
 * startup and unsubscribes on destroy. Once the ignore counter is spent, swaps on its own object
 * id call Backpack.CopyComplateToObject, and its thumbnail comes from the parent.
 */
namespace Sims3.Gameplay.Objects
{
	using Sims3.Gameplay.Abstracts;
	using Sims3.Gameplay.Core;
	using Sims3.Gameplay.Interfaces;
	using Sims3.Gameplay.Utilities;
	using Sims3.Metadata;
	using Sims3.SimIFace;
	using Sims3.SimIFace.CAS;
	using Sims3.UI;

	public class BackpackProp : Null
	{
		public void SetParentBackpack(Backpack parentBackpack)
		{
			mParentBackpack = parentBackpack;
		}

		public override void OnStartup()
		{
			base.OnStartup();
			DesignModeSwap.DesignModeSwapComplete += new DesignModeSwap.DesignModeSwapCompleteCallback(DesignModeSwapComplete);
		}

		public override void Destroy()
		{
			// Removing the handler keeps the static event from holding or calling into this
			// destroyed prop.
			DesignModeSwap.DesignModeSwapComplete -= new DesignModeSwap.DesignModeSwapCompleteCallback(DesignModeSwapComplete);
			base.Destroy();
		}

		private void DesignModeSwapComplete(ObjectGuid objId)
		{
			if (objId == base.ObjectId && (mParentBackpack != null))
			{
				if (mNumSwapsToIgnore == 0)
				{
					Backpack.CopyComplateToObject(this, mParentBackpack);
				}
				else
				{
					mNumSwapsToIgnore--;
					if (mNumSwapsToIgnore < 0)
					{
						mNumSwapsToIgnore = 0;
					}
				}
			}
		}

		public override ThumbnailKey GetThumbnailKey()
		{
			if (mParentBackpack != null)
			{
				return mParentBackpack.GetThumbnailKey();
			}
			return ThumbnailKey.kInvalidThumbnailKey;
		}		

		/// <summary>
		/// Starts at 1, so the first matching swap after creation is skipped and only later ones
		/// reach CopyComplateToObject.
		/// </summary>
		private int mNumSwapsToIgnore = 1;
		private Backpack mParentBackpack;
	}
}

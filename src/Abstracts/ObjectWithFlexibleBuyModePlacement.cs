/*
 * Keeps a wall-or-floor placement flag for a buy-mode object and keeps the object's geometry in
 * step with it. Subclasses supply UpdateGeoStateAndFootprint, which is re-run after the object
 * enters the world, after each hand-tool move, and after the flag is restored from world-builder
 * data or imported content. While the hand tool holds the object, IsOnWall recomputes the flag
 * from the parent, the placement check and the engine placement mode. Otherwise IsOnWall returns
 * the stored value.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.WorldBuilderUtil;

namespace Sims3.Gameplay.Abstracts
{
	public abstract class ObjectWithFlexibleBuyModePlacement : GameObject, IHasWorldBuilderData
	{
		private const uint kKeyIsOnWall = 147970766u;
		public bool mIsOnWall = true;
		public abstract void UpdateGeoStateAndFootprint();
		public override void OnHandToolMovement()
		{
			UpdateGeoStateAndFootprint();
		}
		public override void AddToWorld()
		{
			base.AddToWorld();
			UpdateGeoStateAndFootprint();
		}
		public override bool IsOnWall
		{
			get
			{
				if (IsOnHandTool)
				{
					if (Parent != null)
					{
						mIsOnWall = false;
					}
					else if (!CheckObjectPlacement(UserToolUtils.BuildBuyProductType.Object))
					{
						mIsOnWall = false;
					}
					else
					{
						// Only placement mode 0 sets the flag; any other mode clears it.
						mIsOnWall = (World.ObjectGetPlacementMode(ObjectId) == 0u);
					}
				}
				// The stored flag and the base answer must both be true, so a false base result
				// wins even when mIsOnWall is true.
				return mIsOnWall && base.IsOnWall;
			}
		}
		public virtual void SaveWorldBuilderData()
		{
			WorldBuilderData.Set<bool>("ObjectWithFlexibleBuyModePlacement", ObjectId, "OnWall", mIsOnWall, true);
		}
		public virtual void LoadWorldBuilderData()
		{
			WorldBuilderData.Get<bool>("ObjectWithFlexibleBuyModePlacement", ObjectId, "OnWall", ref mIsOnWall);
			UpdateGeoStateAndFootprint();
		}
		public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			writer.WriteBool(kKeyIsOnWall, mIsOnWall);
			return base.ExportContent(resKeyTable, objIdTable, writer);
		}
		public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			reader.ReadBool(kKeyIsOnWall, out mIsOnWall, true);
			// Geometry is refreshed before the base import, so the footprint follows the flag just
			// read.
			UpdateGeoStateAndFootprint();
			return base.ImportContent(resKeyTable, objIdTable, reader);
		}
	}
}

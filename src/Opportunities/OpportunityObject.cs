/*
 * Represents an opportunity item kept in a Sim's inventory. It shows either a model or a PNG icon
 * as its thumbnail, localizes its tooltip from a stored string key, and refuses hand-tool
 * placement in the world or in slots. CreateThumbnailObject stores the model, material and
 * geometry state and applies them to the object, and GetThumbnailKey reads the same fields to
 * choose between model and icon. ExportContent and ImportContent carry the icon name, tooltip key
 * and model fields through a property stream.
 */
using System;

using Sims3.Gameplay.Core;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Opportunities
{
  public class OpportunityObject : GameObject
  {
    /// <summary>
    /// These are the property-stream keys for the fields below; ExportContent and ImportContent use
    /// the same numbers written as literals.
    /// </summary>
    private const uint kIconName = 144539316u;
    private const uint kTooltipStringKey = 144539326u;
    private const uint kThumbnailModelName = 145042777u;
    private const uint kThumbnailMaterialState = 145047222u;
    private const uint kThumbnailGeoState = 145047226u;
    private string mIconName;
    private string mTooltipStringKey;
    /// <summary>
    /// The model and both states start empty, so the thumbnail uses the icon until
    /// CreateThumbnailObject supplies a model.
    /// </summary>
    private string mModelName = "";
    private string mGeometryState = "";
    private string mMaterialState = "";

    public OpportunityObject()
    {
    }

    public string IconName
    {
      get
      {
        return mIconName;
      }

      set
      {
        mIconName = value;
      }
    }

    public string TooltipName
    {
      set
      {
        // Only the entry name is passed in. It is prefixed with the opportunities setup table
        // path, so a value X becomes the key ending in ":X" that ToTooltipString localizes.
        mTooltipStringKey = "Gameplay/Excel/Opportunities/OpportunitiesSetup:" + value;
      }
    }

    public void CreateThumbnailObject(string modelName, string materialState, string geometryState)
    {
      mModelName = modelName;
      mMaterialState = materialState;
      mGeometryState = geometryState;
      // All three fields are stored even when the model is empty. The material and geometry states
      // are applied only after a model is set, because they modify that model.
      if (!String.IsNullOrEmpty(mModelName))
      {
        SetModel(modelName);
        if (!String.IsNullOrEmpty(mMaterialState))
          SetMaterial(materialState);
        if (!String.IsNullOrEmpty(mGeometryState))
          SetGeometryState(geometryState);
      }
    }

    public override void OnStartup()
    {
      // The object becomes a Sim inventory item and is flagged as non-stacking, so two opportunity
      // objects are not merged into one stack.
      AddComponent<ItemComponent>(new object[]{ItemComponent.SimInventoryItem});
      AddFlags(Sims3.Gameplay.Abstracts.GameObject.FlagField.DoesNotStack);
    }

    public override ThumbnailKey GetThumbnailKey()
    {
      if (!String.IsNullOrEmpty(mModelName))
      {
        ResourceKey modelResourceKey = UIUtils.GetModelResourceKey(mModelName);
        // An empty state is passed as 0 rather than being hashed; for example, a model with only a
        // material state gives geometry 0 and the material's hash.
        uint geometryStateID = String.IsNullOrEmpty(mGeometryState) ? 0 : ResourceUtils.HashString32(mGeometryState);
        uint materialStateID = String.IsNullOrEmpty(mMaterialState) ? 0 : ResourceUtils.HashString32(mMaterialState);
        return new ThumbnailKey(modelResourceKey, ThumbnailSize.Large, geometryStateID, materialStateID);
      }
      else
      {
        // Without a model, the thumbnail is the PNG resource named by IconName.
        ResourceKey iconKey = ResourceKey.CreatePNGKey(IconName, 0);
        return new ThumbnailKey(iconKey, ThumbnailSize.Large);
      }
    }

    public override bool HandToolAllowPlacement(ref string errorStr)
    {
      // Refusing both world placement and slot placement keeps the object in inventory only.
      return false;
    }

    public override bool HandToolChildAllowPlacementInSlot(IGameObject objectWithSlot, Slot slot)
    {
      return false;
    }

    public override bool ExportContent(Sims3.SimIFace.CustomContent.ResKeyTable resKeyTable, Sims3.SimIFace.CustomContent.ObjectIdTable objIdTable, IPropertyStreamWriter writer)
    {
      writer.WriteString(144539316u, mIconName);
      writer.WriteString(144539326u, mTooltipStringKey);
      // The model fields are written only when set. ImportContent defaults missing keys to empty
      // strings, so an object saved without a model reads back empty and keeps using its icon.
      if (!String.IsNullOrEmpty(mModelName))
        writer.WriteString(145042777u, mModelName);
      if (!String.IsNullOrEmpty(mMaterialState))
        writer.WriteString(145047222u, mMaterialState);
      if (!String.IsNullOrEmpty(mGeometryState))
        writer.WriteString(145047226u, mGeometryState);
      return base.ExportContent(resKeyTable, objIdTable, writer);
    }

    public override bool ImportContent(Sims3.SimIFace.CustomContent.ResKeyTable resKeyTable, Sims3.SimIFace.CustomContent.ObjectIdTable objIdTable, IPropertyStreamReader reader)
    {
      reader.ReadString(144539316u, out mIconName, string.Empty);
      reader.ReadString(144539326u, out mTooltipStringKey, string.Empty);
      reader.ReadString(145042777u, out mModelName, string.Empty);
      reader.ReadString(145047222u, out mMaterialState, string.Empty);
      reader.ReadString(145047226u, out mGeometryState, string.Empty);
      return base.ImportContent(resKeyTable, objIdTable, reader);
    }

    public override string ToTooltipString()
    {
      // The object itself is the localization parameter; CatalogName returns this same text.
      return Localization.LocalizeString(mTooltipStringKey, new object[]{this});
    }

    public override string CatalogName
    {
      get
      {
        return ToTooltipString();
      }
    }
  }
}

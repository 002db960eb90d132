/*
 * Records on a game object where it came from and, optionally, which Sim stole it, and turns that
 * into tooltip text and saved data. Every member shares mOwner and mThief. A non-null mThief marks
 * the object as stolen: it sets the IsStolen flag and makes GameObjectStolenFrom return the owner.
 * ExportContent writes one owner key and an optional thief key, and ImportContent rebuilds both
 * fields from those keys, failing when the owner or a saved thief cannot be found.
 */
using System;
using Sims3.Gameplay;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.EventSystem;
using static Sims3.Gameplay.ActorSystems.TraitFunctions;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.ObjectComponents {
  public class ObjectOwnerComponent : DynamicObjectComponent {
    #region ObjectOwnerComponent Overrides
    /// <summary>
    /// Fixed to this class, so a subclass still reports ObjectOwnerComponent as its base type.
    /// </summary>
    public override System.Type BaseType {
      get { return typeof(ObjectOwnerComponent); }
    }

    #endregion

    #region ObjectOwnerComponent Data Members
    const string sLocalizationKey = "Gameplay/Abstracts/GameObject";
    /// <summary>
    /// Property keys for the saved stream; ExportContent writes at most one of the three owner
    /// keys, and ImportContent reads them in this order.
    /// </summary>
    private const uint kOwnerLotId = 128771948u;
    private const uint kOwnerSimDescriptionId = 128771949u;
    private const uint kOwnerObjectId = 128771950u;
    private const uint kThiefSimDescriptionId = 128771967u;
    /// <summary>
    /// May hold a Lot, a Sim, a RabbitHole or any other GameObject; the tooltip and save code
    /// branch on its runtime type.
    /// </summary>
    GameObject mOwner;
    /// <summary>
    /// Null means not stolen; every stolen check in this class tests this field.
    /// </summary>
    Sim mThief;
    #endregion

    private static string LocalizeString(string name, params object[] parameters) {
      return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
    }

    #region ObjectOwnerComponent Properties
    public Sim Thief {
      get { return mThief; }
    }
    /// <summary>
    /// Returns null for an owned but unstolen object even when mOwner is set.
    /// </summary>
    public GameObject GameObjectStolenFrom {
      get {
        if (mThief != null) {
          return mOwner;
        }
        return null;
      }
    }
    #endregion
    #region ObjectOwnerComponent Constructors
    public ObjectOwnerComponent() {}

    public ObjectOwnerComponent(GameObject o) : base(o) { }
    /// <summary>
    /// Only the thief decides the flag: an owner with a null thief records the source without
    /// marking the object stolen.
    /// </summary>
    public ObjectOwnerComponent(GameObject o, GameObject owner, Sim thief) : base(o) {
      this.mOwner = owner;
      this.mThief = thief;

      if (mThief != null) {
        o.AddFlags(GameObject.FlagField.IsStolen);
      }
    }
    #endregion

    #region ObjectOwnerComponent Methods
    /// <summary>
    /// Sets IsStolen again from mThief, which covers a thief filled in by ImportContent, since that
    /// method sets no flags; Dispose removes ReturnToOwner under the same ItemComp test, so add and
    /// remove stay paired.
    /// </summary>
    public override void AddInteractions() {
      if (mThief != null) {
        mScriptObject.AddFlags(GameObject.FlagField.IsStolen);
      }
      if (mScriptObject.ItemComp != null) {
        mScriptObject.AddInventoryInteraction(ReturnToOwner.Singleton);
      }
      base.AddInteractions();
    }

    public override void Dispose() {
      if (mScriptObject.ItemComp != null) {
        mScriptObject.RemoveInteractionByType(ReturnToOwner.Singleton);
      }
      base.Dispose();
    }

    /// <summary>
    /// Overwrites any earlier owner and thief and sets the flag even when thief is null, in which
    /// case GameObjectStolenFrom still returns null.
    /// </summary>
    public void ObjectStolen(Sim thief, GameObject victim) {
      mScriptObject.AddFlags(GameObject.FlagField.IsStolen);
      mThief = thief;
      mOwner = victim;
    }

    /// <summary>
    /// With a thief, the format is chosen by owner type: for example, a Lot named Park gives
    /// StolenFromLot with (tooltipString, Park). Any other owner type, or an owner without a thief,
    /// falls through to ObjectFrom. A thief with no owner gives Stolen, and with neither the input
    /// is returned unchanged.
    /// </summary>
    public string ToTooltipString(string tooltipString) {
      if (mOwner != null) {
        if (mThief != null) {
          if (mOwner is RabbitHole) {
            return LocalizeString("StolenFromWork", new object[] { tooltipString, mOwner });
          } else if (mOwner is Sim) {
            // A Sim owner goes before the tooltip text, the reverse of the other formats.
            return LocalizeString("StolenFromSchool", new object[] { mOwner, tooltipString });
          } else if (mOwner is Lot) {
            Lot lot = mOwner as Lot;
            if (lot != null) {
              return LocalizeString("StolenFromLot", new object[] { tooltipString, lot.Name });
            }
          }
        }
        return LocalizeString("ObjectFrom", new object[] { tooltipString, mOwner });
      } else if (mThief != null) {
        return LocalizeString("Stolen", new object[] { tooltipString });
      }

      return tooltipString;
    }
    #endregion
    #region ObjectOwnerComponent ISerializableComponent Overrides
    /// <summary>
    /// Owner type is tested as Lot, then Sim, then any object, so one owner key at most is written;
    /// a Sim is saved by its SimDescriptionId, not its object id.
    /// </summary>
    public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer) {
      if (base.ExportContent(resKeyTable, objIdTable, writer)) {
        if (mOwner is Lot) {
          writer.WriteUint64(kOwnerLotId, ((mOwner as Lot).LotId));
        } else if (mOwner is Sim) {
          writer.WriteUint64(kOwnerSimDescriptionId, (mOwner as Sim).SimDescription.SimDescriptionId);
        } else if (mOwner != null) {
          writer.WriteUint64(kOwnerObjectId, mOwner.ObjectId.Value);
        }
        if (mThief != null) {
          writer.WriteUint64(kThiefSimDescriptionId, mThief.SimDescription.SimDescriptionId);
        }
        return true;
      }
      return false;
    }

    /// <summary>
    /// Each owner key found overwrites mOwner, so the object key wins if several are present. A Sim
    /// owner resolves only while its description has a CreatedSim; otherwise mOwner stays null and
    /// the import returns false before the thief is read.
    /// </summary>
    public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader) {
      if (base.ImportContent(resKeyTable, objIdTable, reader)) {
        ulong id;
        if (reader.ReadUint64(kOwnerLotId, out id, 0UL)) {
          if (id != 0) {
            this.mOwner = LotManager.GetLot(id);
          }
        }

        if (reader.ReadUint64(kOwnerSimDescriptionId, out id, 0UL)) {
          SimDescription simDesc = SimDescription.Find(id);
          if (simDesc != null) {
            this.mOwner = simDesc.CreatedSim;
          }
        }

        if (reader.ReadUint64(kOwnerObjectId, out id, ObjectGuid.InvalidObjectGuid.Value)) {
          if (id != ObjectGuid.InvalidObjectGuid.Value) {
            this.mOwner = GameObject.GetObject(new ObjectGuid(id));
          }
        }

        if (mOwner == null) {
          return false;
        }

        // The read result is ignored; a zero id, the passed default, counts as no thief.
        reader.ReadUint64(kThiefSimDescriptionId, out id, 0UL);

        if (id != 0) {
          SimDescription simDesc = SimDescription.Find(id);
          if (simDesc != null) {
            this.mThief = simDesc.CreatedSim;
          }
          // A saved thief that no longer resolves to a live Sim fails the import, although mOwner
          // is already set.
          return (mThief != null);
        }
        return true;
      }
      return false;
    }
    #endregion
  }
}

namespace Sims3.Gameplay.Core
{
  using Sims3.Gameplay.Abstracts;
  using Sims3.Gameplay.Interactions;
  using Sims3.SimIFace;
  using System;
  using System.Collections.Generic;

  /// <summary>
  /// Not persisted, so it exists only for the current session.
  /// </summary>
  [Persistable(false)]
  public class ObjectRefreshDummy : GameObject
  {
    /// <summary>
    /// Stays InvalidObjectGuid unless the constructor that takes a guid is used.
    /// </summary>
    ObjectGuid mObjectGuid = ObjectGuid.InvalidObjectGuid;

    public ObjectGuid ObjectGuid
    {
      get
      {
        return this.mObjectGuid;
      }
    }

    public ObjectRefreshDummy()
    {
    }

    public ObjectRefreshDummy(ObjectGuid guid)
    {
      this.mObjectGuid = guid;
    }

    protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
    {
      base.AddDebugInteractions(debugInteractions);
    }

    protected override string DefineToString()
    {
      return "Object Refresh Dummy";
    }
  }
}

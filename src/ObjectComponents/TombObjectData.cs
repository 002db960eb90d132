/*
 * Keeps, for one game object, a set of triggers and a set of activated behaviors, plus links that
 * tie each of this object's triggers to a behavior on some object, stored by that object's id.
 * ActivateTrigger walks a trigger's links, resolves each object, gives it a dynamic component if
 * it can host one and has none, and runs that object's behavior callback; a behavior's optional
 * notification text and effect appear only when it reports that it played. The state persists two
 * ways: through property streams under fixed numeric keys, and through world builder save records
 * that are reapplied per trigger and per behavior. Nested immediate interactions form the
 * build/buy menu: linking in two steps through shared static fields, editing texts, toggling
 * effects, clearing links and drawing debug arrows. Most edits end in OnTombObjectComponentChanged
 * on each affected object, which updates the owner lot, prunes links to objects that are gone or
 * off that lot, and raises the change event.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.WorldBuilderUtil;

namespace Sims3.Gameplay.ObjectComponents
{
  /// <summary>
  /// Belongs to one GameObject. It holds a trigger table, where each trigger carries its outgoing
  /// links, and a behavior table, where each behavior carries its callback. Static fields hold
  /// link-in-progress and drawing state that every instance shares.
  /// </summary>
  [Persistable]
  public class TombObjectData
  {
    #region Localization
    /// <summary>
    /// Nested interaction classes declare their own LocalizeString with their own key, which hides
    /// this one; they call TombObjectData.LocalizeString explicitly when they want strings from
    /// this shared table.
    /// </summary>
    private const string sLocalizationKey = "Gameplay/ObjectComponents/TombObjectComponent";
    /// <summary>
    /// Joins the component key and the name with a colon. For example, "InUseTooltip" becomes
    /// "Gameplay/ObjectComponents/TombObjectComponent:InUseTooltip" before the lookup.
    /// </summary>
    private static string LocalizeString(string name, params object[] parameters)
    {
      return Localization.LocalizeString(sLocalizationKey+":"+name, parameters);
    }
    #endregion

    #region Constants

    /// <summary>
    /// Key of the child stream that holds all exported data. The four keys below address entries
    /// inside that child, and nested info classes declare keys of their own.
    /// </summary>
    const uint kTombObjectComponentKey = 0x088936D3;

    //children of kTombObjectComponentKey
    const uint kAdventureKey = 0x682E7414;
    const uint kTriggersLinkedToActivatedBehaviors = 0x0889375F;
    const uint kActivatedBehaviors = 0x08893762;
    const uint kTriggersActivatableByNPCs = 0x08CA0410;

    #endregion

    #region Variables
    /// <summary>
    /// Set by the public constructor. Links held by other objects point at this object's ObjectId,
    /// and the cause-effect visual flies toward this object's position.
    /// </summary>
    GameObject mOwner;
    /// <summary>
    /// Captured in OnAddTombObjectComponent and updated in OnTombObjectComponentChanged.
    /// RemoveLinksToDeletedObjects drops links to objects that are not on this lot, and Dispose
    /// searches this lot for objects linking here.
    /// </summary>
    Lot mOwnerLot;
    /// <summary>
    /// When false, CanTriggerBeActivated lets only a null sim or a sim in the active household fire
    /// triggers. It is flipped by ToggleUsableByUnselectedSims, exported, imported with a default
    /// of true, and saved with world builder data.
    /// </summary>
    bool mTriggersActivatableByNPCs = true;
    string mAdventureKey = string.Empty;
    /// <summary>
    /// Each registered trigger maps to a TriggerInfo whose list can hold many links. Nothing in
    /// this method set stops the same object-and-behavior pair appearing twice; only
    /// AddLinkToActivatedBehavior's Test keeps the menu from adding a repeat.
    /// </summary>
    Dictionary<Trigger, TriggerInfo> mTriggersLinkedToActivatedBehaviors = new Dictionary<Trigger, TriggerInfo>();
    /// <summary>
    /// Behaviors this object can play, each with a callback. Links from other objects name these by
    /// value, and ActivateBehavior returns false for any behavior missing here.
    /// </summary>
    Dictionary<ActivatedBehavior, ActivatedBehaviorInfo> mActivatedBehaviors = new Dictionary<ActivatedBehavior, ActivatedBehaviorInfo>();
    /// <summary>
    /// Pending link shared by all instances: AddLinkFromTrigger fills this and sObjectToBeLinked,
    /// AddLinkToActivatedBehavior consumes and resets both, and ResetCurrentLink clears them.
    /// Trigger.None means no link is pending, so only one link can be in progress at a time.
    /// </summary>
    static Trigger sTriggerToBeLinked = Trigger.None;
    static GameObject sObjectToBeLinked = null;
    /// <summary>
    /// Ids returned by DebugDraw for every timed drawing made by any instance, so
    /// ClearTimedDrawings can remove all of them before a redraw.
    /// </summary>
    static List<ulong> sTimedDrawingList = new List<ulong>();
    /// <summary>
    /// Symmetric pairing, filled only by the static constructor. DeactivateTrigger looks up each
    /// linked behavior here and plays its partner; a behavior with no entry is skipped on
    /// deactivation.
    /// </summary>
    static IDictionary<ActivatedBehavior, ActivatedBehavior> sOppositeActivatedBehaviors = new PairedListDictionary<ActivatedBehavior, ActivatedBehavior>();
    #endregion

    #region Constructors
    /// <summary>
    /// Registers each pair in both directions, so Open maps to Close and Close maps back to Open;
    /// the In0 to In7 inputs pair with their _Reset counterparts.
    /// </summary>
    static TombObjectData()
    {
      RegisterOppositeActivatedBehavior(ActivatedBehavior.Appear, ActivatedBehavior.Disappear);
      RegisterOppositeActivatedBehavior(ActivatedBehavior.Open, ActivatedBehavior.Close);
      RegisterOppositeActivatedBehavior(ActivatedBehavior.Lock, ActivatedBehavior.Unlock);
      RegisterOppositeActivatedBehavior(ActivatedBehavior.Hide, ActivatedBehavior.Unhide);
      RegisterOppositeActivatedBehavior(ActivatedBehavior.LightTurnOn, ActivatedBehavior.LightTurnOff);
      RegisterOppositeActivatedBehavior(ActivatedBehavior.In0, ActivatedBehavior.In0_Reset);
      RegisterOppositeActivatedBehavior(ActivatedBehavior.In1, ActivatedBehavior.In1_Reset);
      RegisterOppositeActivatedBehavior(ActivatedBehavior.In2, ActivatedBehavior.In2_Reset);
      RegisterOppositeActivatedBehavior(ActivatedBehavior.In3, ActivatedBehavior.In3_Reset);
      RegisterOppositeActivatedBehavior(ActivatedBehavior.In4, ActivatedBehavior.In4_Reset);
      RegisterOppositeActivatedBehavior(ActivatedBehavior.In5, ActivatedBehavior.In5_Reset);
      RegisterOppositeActivatedBehavior(ActivatedBehavior.In6, ActivatedBehavior.In6_Reset);
      RegisterOppositeActivatedBehavior(ActivatedBehavior.In7, ActivatedBehavior.In7_Reset);
    }

    private TombObjectData()
    {
    }

    public TombObjectData(GameObject owner)
    {
      mOwner = owner;
    }
    #endregion

    #region Private static methods
    /// <summary>
    /// Writes both directions, so a lookup by either member returns the other. Registering a
    /// behavior that already has a partner overwrites that entry and leaves the old partner's
    /// reverse entry in place.
    /// </summary>
    static void RegisterOppositeActivatedBehavior(ActivatedBehavior a, ActivatedBehavior b)
    {
      sOppositeActivatedBehaviors[a] = b;
      sOppositeActivatedBehaviors[b] = a;
    }
    #endregion //Private static methods

    #region Exporting
    /// <summary>
    /// Writes one child under kTombObjectComponentKey holding the adventure key, the NPC flag, a
    /// triggers child and a behaviors child. Each CreateChild is matched by CommitChild on the
    /// writer that created it, inner children first. Returns true on every path.
    /// </summary>
    public bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
    {
      IPropertyStreamWriter componentWriter = writer.CreateChild(kTombObjectComponentKey);

      componentWriter.WriteString(kAdventureKey, mAdventureKey);

      componentWriter.WriteBool(kTriggersActivatableByNPCs, mTriggersActivatableByNPCs);

      // The triggers child must be committed before componentWriter opens the behaviors child.
      ExportTriggers(componentWriter.CreateChild(kTriggersLinkedToActivatedBehaviors), objIdTable);
      componentWriter.CommitChild();

      ExportActivatedBehaviors(componentWriter.CreateChild(kActivatedBehaviors));
      componentWriter.CommitChild();

      // Commits the component child into the outer writer only after both inner children are done.
      writer.CommitChild();
      return true;
    }

    /// <summary>
    /// Key 0 holds the count; each entry then takes two keys in a row, an odd one for the trigger's
    /// enum value and the next even one for a child with its TriggerInfo. For two triggers: 0=2,
    /// 1=first trigger, 2=its child, 3=second trigger, 4=its child. Object ids pass through
    /// objIdTable so import can map them back.
    /// </summary>
    private void ExportTriggers(IPropertyStreamWriter writer, ObjectIdTable objIdTable)
    {
      writer.WriteInt32(0, mTriggersLinkedToActivatedBehaviors.Count);

      uint i = 1;
      foreach (KeyValuePair<Trigger, TriggerInfo> triggerPair in mTriggersLinkedToActivatedBehaviors)
      {
        writer.WriteUint32(i++, (uint)triggerPair.Key);
        // The post-increment inside the argument gives the child the even key and leaves i on the
        // next odd key for the following entry.
        triggerPair.Value.ExportTrigger(writer.CreateChild(i++), objIdTable);
        writer.CommitChild();
      }
    }

    /// <summary>
    /// Same key layout as ExportTriggers. Only each behavior's TNS text and effect flag are
    /// written; the callback is never exported.
    /// </summary>
    private void ExportActivatedBehaviors(IPropertyStreamWriter writer)
    {
      writer.WriteInt32(0, mActivatedBehaviors.Count);

      uint i = 1;
      foreach (KeyValuePair<ActivatedBehavior, ActivatedBehaviorInfo> activatedBehaviorPair in mActivatedBehaviors)
      {
        writer.WriteUint32(i++, (uint)activatedBehaviorPair.Key);
        activatedBehaviorPair.Value.ExportActivatedBehavior(writer.CreateChild(i++));
        writer.CommitChild();
      }
    }
    #endregion

    #region Importing
    /// <summary>
    /// A missing component child means nothing was exported; the method returns true and keeps the
    /// current state. When values are absent, the adventure key defaults to empty and the NPC flag
    /// to true.
    /// </summary>
    public bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
    {
      IPropertyStreamReader componentReader = reader.GetChild(kTombObjectComponentKey);

      if (componentReader == null) return true;

      componentReader.ReadString(kAdventureKey, out mAdventureKey, string.Empty);

      componentReader.ReadBool(kTriggersActivatableByNPCs, out mTriggersActivatableByNPCs, true);

      // Import fills only triggers and behaviors that are already registered on this object.
      // RegisterTrigger and RegisterBehavior must therefore run before ImportContent, or the
      // stored entries are skipped.
      ImportTriggers(componentReader.GetChild(kTriggersLinkedToActivatedBehaviors), objIdTable);
      
      ImportActivatedBehaviors(componentReader.GetChild(kActivatedBehaviors));

      return true;
    }

    /// <summary>
    /// Reads the count at key 0, then walks odd keys 1, 3, …, 2*count-1. For a count of 2, i takes
    /// 1 and 3, and the children are read at 2 and 4. A count of zero or less reads nothing.
    /// </summary>
    private void ImportTriggers(IPropertyStreamReader reader, ObjectIdTable objIdTable)
    {
      int triggerCount;
      reader.ReadInt32(0, out triggerCount, 0);

      for (uint i = 1; i <= triggerCount * 2; i += 2)
      {
        uint currentKeyPos = i;
        uint currentChildPos = i + 1;

        uint triggerInt;
        reader.ReadUint32(currentKeyPos, out triggerInt, 0);
        Trigger trigger = Trigger.None;
        if (Enum.IsDefined(typeof(Trigger), triggerInt)) trigger = (Trigger)triggerInt;

        TriggerInfo triggerInfo;
        // Values that are not defined in the enum become None and are skipped, as are triggers
        // this object never registered. In both cases that entry's child is not read.
        if (trigger != Trigger.None && mTriggersLinkedToActivatedBehaviors.TryGetValue(trigger, out triggerInfo))
        {
          // ImportTrigger appends to the trigger's existing link list rather than replacing it.
          triggerInfo.ImportTrigger(reader.GetChild(currentChildPos), objIdTable);
        }
      }
    }

    /// <summary>
    /// Same walk as ImportTriggers. Only TNS text and the effect flag are restored; the callback
    /// keeps whatever RegisterBehavior set.
    /// </summary>
    private void ImportActivatedBehaviors(IPropertyStreamReader reader)
    {
      int activatedBehaviorCount;
      reader.ReadInt32(0, out activatedBehaviorCount, 0);

      for (uint i = 1; i <= activatedBehaviorCount * 2; i += 2)
      {
        uint currentKeyPos = i;
        uint currentChildPos = i + 1;

        uint activatedBehaviorInt;
        reader.ReadUint32(currentKeyPos, out activatedBehaviorInt, 0);
        ActivatedBehavior activatedBehavior = ActivatedBehavior.None;
        if (Enum.IsDefined(typeof(ActivatedBehavior), activatedBehaviorInt)) activatedBehavior = (ActivatedBehavior)activatedBehaviorInt;

        ActivatedBehaviorInfo activatedBehaviorInfo;
        if (activatedBehavior != ActivatedBehavior.None && mActivatedBehaviors.TryGetValue(activatedBehavior, out activatedBehaviorInfo))
        {
          activatedBehaviorInfo.ImportActivatedBehavior(reader.GetChild(currentChildPos));
        }
      }
    }
    #endregion

    #region Properties
    public string AdventureKey
    {
      get { return mAdventureKey; }
      set { mAdventureKey = value; }
    }
    #endregion

    #region Events
    /// <summary>
    /// Raised by OnTombObjectComponentChanged after stale links are pruned. Nothing is raised when
    /// there are no subscribers.
    /// </summary>
    public event VoidEventHandler TombObjectComponentChanged;
    #endregion

    #region Public methods
    /// <summary>
    /// Subscribes SaveWorldBuilderData so this object's state is stored whenever world builder data
    /// is saved; Dispose removes the subscription. If the owner does not implement
    /// ICanHasTombObjectComponent, mOwnerLot stays null until OnTombObjectComponentChanged fills it
    /// in.
    /// </summary>
    public void OnAddTombObjectComponent(ITombObjectComponent tombObjectComponent)
    {
      WorldBuilderData.SaveWorldBuilderData += SaveWorldBuilderData;

      ICanHasTombObjectComponent iHasTombObjComp = mOwner as ICanHasTombObjectComponent;
      if (iHasTombObjComp != null)
      {
        iHasTombObjComp.OnAddTombObjectComponent(tombObjectComponent);
        mOwnerLot = iHasTombObjComp.LotCurrent;
      }
    }

    /// <summary>
    /// Appends the singleton definition of each menu interaction. Definitions that override
    /// AddInteractions expand into one entry per registered trigger, behavior or link when the menu
    /// is built.
    /// </summary>
    public void AddBuildBuyInteractions(List<InteractionDefinition> buildBuyInteractions)
    {
      buildBuyInteractions.Add(AddLinkFromTrigger.Singleton);
      buildBuyInteractions.Add(ClearAllLinksFromTrigger.Singleton);
      buildBuyInteractions.Add(ActivateTriggerInteraction.Singleton);
      buildBuyInteractions.Add(DeleteLinkFromTrigger.Singleton);
      buildBuyInteractions.Add(SetTNSTextOnTrigger.Singleton);
      buildBuyInteractions.Add(ClearTNSTextOnTrigger.Singleton);
      buildBuyInteractions.Add(AddLinkToActivatedBehavior.Singleton);
      buildBuyInteractions.Add(ActivateBehaviorInteraction.Singleton);
      buildBuyInteractions.Add(SetTNSTextOnActivatedBehavior.Singleton);
      buildBuyInteractions.Add(ClearTNSTextOnActivatedBehavior.Singleton);
      buildBuyInteractions.Add(ToggleCauseEffectFXInteraction.Singleton);
      buildBuyInteractions.Add(ClearLinksToActivatedBehaviorInteraction.Singleton);
      buildBuyInteractions.Add(ClearLinksToAndFromObject.Singleton);
      buildBuyInteractions.Add(ResetCurrentLink.Singleton);
      buildBuyInteractions.Add(DrawLinksFromTriggersInteraction.Singleton);
      buildBuyInteractions.Add(DrawAllLinksOnLot.Singleton);
      buildBuyInteractions.Add(ClearDrawings.Singleton);
      buildBuyInteractions.Add(ClearDeletedReferencesOnLotInteraction.Singleton);
      buildBuyInteractions.Add(ToggleUsableByUnselectedSims.Singleton);
    }

    /// <summary>
    /// Returns early while the game shuts down, which also leaves the save subscription in place.
    /// Otherwise it notifies every object this one links to, plus every object on the owner lot
    /// that links here, so their change handlers prune links that point at this object once it is
    /// gone.
    /// </summary>
    public void Dispose()
    {
      if (GameStates.IsGameShuttingDown) return;

      WorldBuilderData.SaveWorldBuilderData -= SaveWorldBuilderData;

      // This first pass adds each target id once. The lot pass below adds without checking, so an
      // object that is both linked to and linking from here can be notified twice.
      List<ObjectGuid> componentsToNotify = new List<ObjectGuid>();
      foreach (KeyValuePair<Trigger, TriggerInfo> triggerPair in mTriggersLinkedToActivatedBehaviors)
      {
        foreach (KeyValuePair<ObjectGuid, ActivatedBehavior> activatedBehaviorPair in triggerPair.Value.LinksToActivatedBehaviors)
        {
          if (!componentsToNotify.Contains(activatedBehaviorPair.Key))
            componentsToNotify.Add(activatedBehaviorPair.Key);
        }
      }

      // When the owner lot was never recorded, incoming links are not searched and only outgoing
      // targets are notified.
      if(mOwnerLot != null)
      {
        foreach (ICanHasTombObjectComponent objectWithComponent in Queries.GetObjects<ICanHasTombObjectComponent>(mOwnerLot))
        {
          TombObjectData data = objectWithComponent.TombObjectComponent.TombObjectData;
          if (data != null)
          {
            // Set on the first link that points at this owner; together with the two breaks, it
            // adds each linking object only once from this pass.
            bool hasLinkTo = false;
            foreach (KeyValuePair<Trigger, TriggerInfo> triggerPair in data.mTriggersLinkedToActivatedBehaviors)
            {
              foreach (KeyValuePair<ObjectGuid, ActivatedBehavior> activatedBehaviorPair in triggerPair.Value.LinksToActivatedBehaviors)
              {
                if (activatedBehaviorPair.Key == mOwner.ObjectId)
                {
                  componentsToNotify.Add(objectWithComponent.ObjectId);
                  hasLinkTo = true;
                  break;
                }
              }
              if (hasLinkTo) break;
            }
          }
        }
      }

      // Each id is looked up again in NotifyComponentChanged, so ids whose objects no longer exist
      // are skipped there.
      foreach (ObjectGuid componentToNotify in componentsToNotify)
      {
        NotifyComponentChanged(componentToNotify);
      }
    }

    /// <summary>
    /// Registering a trigger a second time keeps its existing links. Import, world builder load and
    /// linking all ignore triggers that were never registered, so this must come first.
    /// </summary>
    public void RegisterTrigger(Trigger trigger)
    {
      if (!mTriggersLinkedToActivatedBehaviors.ContainsKey(trigger))
      {
        TriggerInfo triggerInfo = new TriggerInfo();
        triggerInfo.LinksToActivatedBehaviors = new List<KeyValuePair<ObjectGuid, ActivatedBehavior>>();
        mTriggersLinkedToActivatedBehaviors.Add(trigger, triggerInfo);
      }
    }

    /// <summary>
    /// Re-registering an existing behavior only replaces the callback and keeps its TNS text and
    /// effect flag. The callback's result decides whether text and effect appear in
    /// ActivateBehavior.
    /// </summary>
    public void RegisterBehavior(ActivatedBehavior activatedBehavior, ActivatedBehaviorCallback callback)
    {
      if (mActivatedBehaviors.ContainsKey(activatedBehavior))
      {
        mActivatedBehaviors[activatedBehavior].ActivatedBehaviorCallback = callback;
      }
      else
      {
        ActivatedBehaviorInfo ABInfo = new ActivatedBehaviorInfo();
        ABInfo.ActivatedBehaviorCallback = callback;
        mActivatedBehaviors.Add(activatedBehavior, ABInfo);
      }
    }

    /// <summary>
    /// Returns true when at least one linked behavior reports that it played, and only then shows
    /// the trigger's own text. The trigger event is sent whenever the trigger is registered, even
    /// with no links or nothing played. It is not sent when CanTriggerBeActivated refuses or the
    /// trigger is unknown.
    /// </summary>
    public bool ActivateTrigger(Trigger trigger, Sim sim)
    {
      if (!CanTriggerBeActivated(trigger, sim))
        return false;

      bool playedBehavior = false;
      TriggerInfo triggerInfo;

      if (mTriggersLinkedToActivatedBehaviors.TryGetValue(trigger, out triggerInfo))
      {
        GameObject gameObject;
        foreach (KeyValuePair<ObjectGuid, ActivatedBehavior> activatedBehaviorPair in triggerInfo.LinksToActivatedBehaviors)
        {
          // Links whose ids no longer resolve to an object are passed over without being removed.
          gameObject = activatedBehaviorPair.Key.ObjectFromId<GameObject>();
          if (gameObject != null)
          {
            // An object that can host the component but has none, or only the placeholder, gets a
            // dynamic component here. If it still counts as missing afterwards, for example
            // because it cannot host one, that link is skipped.
            if (ComponentIsMissing(gameObject) && gameObject is ICanHasTombObjectComponent)
              gameObject.AddComponent<TombObjectDynamicComponent>();

            if (!ComponentIsMissing(gameObject))
            {
              // The |= keeps the result true once any behavior has played, while every later link
              // still runs its behavior.
              playedBehavior |= gameObject.TombObjectComponent.TombObjectData.ActivateBehavior(activatedBehaviorPair.Value, mOwner, sim);
            }
          }
        }

        if (!string.IsNullOrEmpty(triggerInfo.TNSText))
        {
          if (playedBehavior)
          {
            string tnsText = triggerInfo.TNSText;
            // The stored text may be a localization key or literal text. When a localized string
            // exists for it, that string is shown; otherwise the raw text is shown.
            tnsText = Localization.HasLocalizationString(tnsText) ? Localization.LocalizeString(tnsText) : tnsText;
            StyledNotification.Format format = new StyledNotification.Format(tnsText, StyledNotification.NotificationStyle.kSystemMessage);
            StyledNotification.Show(format);
          }
        }

        // Reports the owner as the target and the given sim as the actor, and is sent even when
        // playedBehavior is false.
        EventTracker.SendEvent(EventTypeId.kTombObjectTrigger, sim, mOwner);
      }

      return playedBehavior;
    }

    /// <summary>
    /// Plays the opposite of each linked behavior; for example, a link to Open plays Close on that
    /// object. Unlike ActivateTrigger, it skips the NPC check, the notification and the event. The
    /// result is assigned per link, so it reflects the last link that reached ActivateBehavior.
    /// </summary>
    public bool DeactivateTrigger(Trigger trigger, Sim sim)
    {
      bool playedBehavior = false;
      TriggerInfo triggerInfo;

      if (mTriggersLinkedToActivatedBehaviors.TryGetValue(trigger, out triggerInfo))
      {
        GameObject gameObject;
        ActivatedBehavior oppositeABehavior;
        foreach (KeyValuePair<ObjectGuid, ActivatedBehavior> activatedBehaviorPair in triggerInfo.LinksToActivatedBehaviors)
        {
          gameObject = activatedBehaviorPair.Key.ObjectFromId<GameObject>();
          if(gameObject != null)
          {
            // Links whose behavior has no registered opposite are skipped, and no component is
            // added to their objects.
            if(sOppositeActivatedBehaviors.TryGetValue(activatedBehaviorPair.Value, out oppositeABehavior))
            {
              if (ComponentIsMissing(gameObject) && gameObject is ICanHasTombObjectComponent)
                gameObject.AddComponent<TombObjectDynamicComponent>();

              if (!ComponentIsMissing(gameObject))
              {
                playedBehavior = gameObject.TombObjectComponent.TombObjectData.ActivateBehavior(oppositeABehavior, mOwner, sim);
              }
            }
          }
        }
      }

      return playedBehavior;
    }

    /// <summary>
    /// Returns false for an unregistered trigger as well as for a registered trigger with an empty
    /// link list.
    /// </summary>
    public bool IsTriggerLinkedToAnyActivatedBehavior(Trigger trigger)
    {
      TriggerInfo triggerInfo;
      if (!mTriggersLinkedToActivatedBehaviors.TryGetValue(trigger, out triggerInfo))
        return false;

      return triggerInfo.LinksToActivatedBehaviors.Count > 0;
    }

    /// <summary>
    /// Scans objects of type T on the owner's current lot for any link pointing at this owner with
    /// one of the given behaviors. With no behaviors passed, the inner loop never matches and the
    /// result is false. The owner must be on a lot, since LotCurrent is dereferenced.
    /// </summary>
    public bool IsActivatedBehaviorLinkedFromObjectType<T>(params ActivatedBehavior[] activatedBehaviors) where T : class, ICanHasTombObjectComponent
    {
      foreach (T objectWithComponent in mOwner.LotCurrent.GetObjects<T>())
      {
        TombObjectData data = objectWithComponent.TombObjectComponent.TombObjectData;
        if (data != null)
        {
          foreach (KeyValuePair<Trigger, TriggerInfo> triggerPair in data.mTriggersLinkedToActivatedBehaviors)
          {
            foreach (KeyValuePair<ObjectGuid, ActivatedBehavior> activatedBehaviorPair in triggerPair.Value.LinksToActivatedBehaviors)
            {
              if(activatedBehaviorPair.Key == mOwner.ObjectId)
              {
                for (int i=0; i<activatedBehaviors.Length; i++)
                {
                  if (activatedBehaviorPair.Value == activatedBehaviors[i])
                    return true;
                }
              }
            }
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Collects the distinct behaviors of this owner that any object on its lot links to, in the
    /// order they are first met. An object that links to itself is included.
    /// </summary>
    public List<ActivatedBehavior> GetLinkedActivatedBehaviors()
    {
      List<ActivatedBehavior> returnList = new List<ActivatedBehavior>();

      foreach (ICanHasTombObjectComponent objectWithComponent in mOwner.LotCurrent.GetObjects<ICanHasTombObjectComponent>())
      {
        TombObjectData data = objectWithComponent.TombObjectComponent.TombObjectData;
        if (data != null)
        {
          foreach (KeyValuePair<Trigger, TriggerInfo> triggerPair in data.mTriggersLinkedToActivatedBehaviors)
          {
            foreach (KeyValuePair<ObjectGuid, ActivatedBehavior> activatedBehaviorPair in triggerPair.Value.LinksToActivatedBehaviors)
            {
              // Contains on a list makes this quadratic in the number of distinct behaviors, which
              // stays small because there are only a few behavior values.
              if (activatedBehaviorPair.Key == mOwner.ObjectId && !returnList.Contains(activatedBehaviorPair.Value))
              {
                returnList.Add(activatedBehaviorPair.Value);
              }
            }
          }
        }
      }

      return returnList;
    }

    public static void LoadWorldBuilderData()
    {
      LoadAllWorldBuilderDataOnLot();
    }

    /// <summary>
    /// Draws only when the next in-world state is build or buy mode. Each hover clears all earlier
    /// timed drawings before drawing this object's links.
    /// </summary>
    public void OnHover()
    {
      if (GameStates.NextInWorldStateId != InWorldState.SubState.BuildMode &&
        GameStates.NextInWorldStateId != InWorldState.SubState.BuyMode)
        return;

      DrawLinksFromTriggersVersion2();
    }
    #endregion

    #region Private static methods
    /// <summary>
    /// Counts both "no component" and the placeholder singleton as missing. Callers use this to
    /// decide whether to add a TombObjectDynamicComponent before touching TombObjectData.
    /// </summary>
    public static bool ComponentIsMissing(GameObject gameObject)
    {
      ITombObjectComponent ToBComp = gameObject.TombObjectComponent;
      return ToBComp == null || ToBComp == TombObjectPlaceholderComponent.Singleton;
    }
    #endregion

    #region Private methods
    /// <summary>
    /// Returns false when the behavior is unregistered or its info is null. With no callback,
    /// playedBehavior stays false, so neither text nor effect appears. triggerObject is only the
    /// start point of the visual effect; ActivateBehaviorInteraction passes the target itself.
    /// </summary>
    bool ActivateBehavior(ActivatedBehavior activatedBehavior, GameObject triggerObject, Sim sim)
    {
      bool playedBehavior = false;

      if (!mActivatedBehaviors.ContainsKey(activatedBehavior))
        return false;

      if (mActivatedBehaviors[activatedBehavior] == null)
        return false;

      if(mActivatedBehaviors[activatedBehavior].ActivatedBehaviorCallback != null)
      {
        playedBehavior = mActivatedBehaviors[activatedBehavior].ActivatedBehaviorCallback(sim);
      }

      // The text is shown only when the callback reports that it played, using the same
      // localize-or-raw rule as trigger text.
      if (!string.IsNullOrEmpty(mActivatedBehaviors[activatedBehavior].TNSText))
      {
        if (playedBehavior)
        {
          string tnsText = mActivatedBehaviors[activatedBehavior].TNSText;
          tnsText = Localization.HasLocalizationString(tnsText) ? Localization.LocalizeString(tnsText) : tnsText;
          StyledNotification.Format format = new StyledNotification.Format(tnsText, StyledNotification.NotificationStyle.kSystemMessage);
          StyledNotification.Show(format);
        }
      }

      if (mActivatedBehaviors[activatedBehavior].PlayCauseEffectFX)
      {
        if (playedBehavior)
        {
          // The effect starts at the trigger object's position and orientation. Its attractor is
          // this owner's position, or a custom target position when the owner implements
          // IHasCustomCauseEffectBehavior.
          Vector3 causeEffectTargetPosition = mOwner.Position;

          IHasCustomCauseEffectBehavior iHasCausEffectBehavior = mOwner as IHasCustomCauseEffectBehavior;
          if (iHasCausEffectBehavior != null)
            causeEffectTargetPosition = iHasCausEffectBehavior.CauseEffectTargetPosition;

          VisualEffect causeEffect = VisualEffect.Create("ep1CauseEffect");
          causeEffect.SetPosAndOrient(triggerObject.Position, triggerObject.ForwardVector, triggerObject.UpVector);
          causeEffect.SetAttractorLocation(causeEffectTargetPosition, 1f);
          causeEffect.SubmitOneShotEffect(VisualEffect.TransitionType.SoftTransition);
        }
      }

      return playedBehavior;
    }

    /// <summary>
    /// Returns true whenever the NPC flag is set. With the flag off, only a null sim or an
    /// active-household sim passes. For example, with the flag off, a sim from another household
    /// makes ActivateTrigger return false before any behavior runs.
    /// </summary>
    private bool CanTriggerBeActivated(Trigger trigger, Sim sim)
    {
      if (mTriggersActivatableByNPCs) 
        return true;

      if (sim == null || sim.IsInActiveHousehold) 
        return true;

      return false;
    }

    /// <summary>
    /// An unregistered trigger is ignored and raises no change. Passing null clears the text, and
    /// ActivateTrigger then skips the notification.
    /// </summary>
    void SetTriggerTNSText(Trigger trigger, string tnsText)
    {
      TriggerInfo triggerInfo;
      if (!mTriggersLinkedToActivatedBehaviors.TryGetValue(trigger, out triggerInfo))
        return;

      triggerInfo.TNSText = tnsText;

      OnTombObjectComponentChanged();
    }

    /// <summary>
    /// Same rules as SetTriggerTNSText, applied to this object's behavior table.
    /// </summary>
    void SetActivatedBehaviorTNSText(ActivatedBehavior activatedBehavior, string tnsText)
    {
      ActivatedBehaviorInfo activatedBehaviorInfo;
      if (!mActivatedBehaviors.TryGetValue(activatedBehavior, out activatedBehaviorInfo))
        return;

      activatedBehaviorInfo.TNSText = tnsText;

      OnTombObjectComponentChanged();
    }

    /// <summary>
    /// Flips the behavior's effect flag; an unregistered behavior is ignored and raises no change.
    /// </summary>
    void ToggleCauseEffectFX(ActivatedBehavior activatedBehavior)
    {
      if (!mActivatedBehaviors.ContainsKey(activatedBehavior))
        return;

      mActivatedBehaviors[activatedBehavior].PlayCauseEffectFX =
        !mActivatedBehaviors[activatedBehavior].PlayCauseEffectFX;

      OnTombObjectComponentChanged();
    }

    /// <summary>
    /// Appends the link without checking for a repeat. It then runs the change handler on this
    /// object and notifies the target. The change handler prunes links to objects off mOwnerLot, so
    /// a target on another lot is dropped again right away.
    /// </summary>
    void LinkTriggerToActivatedBehavior(Trigger trigger, GameObject objectWithActivatedBehavior, ActivatedBehavior activatedBehavior)
    {
      if (!mTriggersLinkedToActivatedBehaviors.ContainsKey(trigger))
        return;

      mTriggersLinkedToActivatedBehaviors[trigger].LinksToActivatedBehaviors.Add(
        new KeyValuePair<ObjectGuid, ActivatedBehavior>(objectWithActivatedBehavior.ObjectId, activatedBehavior));

      OnTombObjectComponentChanged();
      NotifyComponentChanged(objectWithActivatedBehavior.ObjectId);
    }

    /// <summary>
    /// Removes only the first link matching both object id and behavior; that removal notifies the
    /// target. The change event on this object is raised even when nothing matched.
    /// </summary>
    void UnlinkTriggerFromActivatedBehavior(Trigger trigger, ObjectGuid objectIdWithActivatedBehavior, ActivatedBehavior activatedBehavior)
    {
      if (!mTriggersLinkedToActivatedBehaviors.ContainsKey(trigger)) 
        return;

      if (mTriggersLinkedToActivatedBehaviors[trigger] == null) 
        return;

      // The indexer is read on every pass, and the loop breaks right after a removal, so the
      // shifted list is never walked further.
      for (int i = 0; i < mTriggersLinkedToActivatedBehaviors[trigger].LinksToActivatedBehaviors.Count; i++)
      {
        KeyValuePair<ObjectGuid, ActivatedBehavior> activatedBehaviorPair = mTriggersLinkedToActivatedBehaviors[trigger].LinksToActivatedBehaviors[i];
        if (activatedBehaviorPair.Key == objectIdWithActivatedBehavior &&
          activatedBehaviorPair.Value == activatedBehavior)
        {
          RemoveLinkToActivatedBehavior(mTriggersLinkedToActivatedBehaviors[trigger].LinksToActivatedBehaviors, i);
          break;
        }
      }

      OnTombObjectComponentChanged();
    }

    /// <summary>
    /// Uses the dictionary indexer, which throws for an unregistered trigger. It compares resolved
    /// objects, so a link whose object no longer resolves never matches a live target.
    /// </summary>
    bool TriggerHasLinkToActivatedBehavior(Trigger trigger, GameObject objectWithActivatedBehavior, ActivatedBehavior activatedBehavior)
    {
      foreach (KeyValuePair<ObjectGuid, ActivatedBehavior> activatedBehaviorPair in mTriggersLinkedToActivatedBehaviors[trigger].LinksToActivatedBehaviors)
      {
        GameObject gameObject = activatedBehaviorPair.Key.ObjectFromId<GameObject>();
        if(gameObject == objectWithActivatedBehavior &&
          activatedBehaviorPair.Value == activatedBehavior)
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Removes every link from any trigger to the given object. The index advances only when
    /// nothing was removed, so an entry shifted into slot j is still checked. Each removal notifies
    /// the target, but no change is raised on this object.
    /// </summary>
    void ClearLinksFromTrigger(GameObject gameObject)
    {
      foreach (KeyValuePair<Trigger, TriggerInfo> triggerPair in mTriggersLinkedToActivatedBehaviors)
      {
        TriggerInfo triggerInfo = triggerPair.Value;

        for (int j = 0; j < triggerInfo.LinksToActivatedBehaviors.Count; )
        {
          KeyValuePair<ObjectGuid, ActivatedBehavior> linkInfo = triggerInfo.LinksToActivatedBehaviors[j];
          if (linkInfo.Key == gameObject.ObjectId)
            RemoveLinkToActivatedBehavior(triggerInfo.LinksToActivatedBehaviors, j);
          else j++;
        }
      }
    }

    /// <summary>
    /// Reads the pair before removing it so the target's id is still at hand; the target is then
    /// notified so its own change handler runs.
    /// </summary>
    private void RemoveLinkToActivatedBehavior(List<KeyValuePair<ObjectGuid, ActivatedBehavior>> list, int i)
    {
      var behaviorPair = list[i];
      list.RemoveAt(i);

      ObjectGuid gameObjectId = behaviorPair.Key;
      NotifyComponentChanged(gameObjectId);
    }
    
    /// <summary>
    /// Does nothing when the id no longer resolves to an object that can host the component, or
    /// when that object's data is null.
    /// </summary>
    static void NotifyComponentChanged(ObjectGuid id)
    {
      ICanHasTombObjectComponent objectWithComponent = GameObject.GetObject<ICanHasTombObjectComponent>(id);
      if (objectWithComponent != null)
      {
        TombObjectData data = objectWithComponent.TombObjectComponent.TombObjectData;
        if (data != null)
        {
          data.OnTombObjectComponentChanged();
        }
      }
    }

    /// <summary>
    /// Always removes index 0 until the list is empty, notifying the target once per link; this
    /// object's change event is raised once at the end. An unregistered trigger is ignored.
    /// </summary>
    void ClearLinksFromTrigger(Trigger trigger)
    {
      TriggerInfo triggerInfo;
      if (!mTriggersLinkedToActivatedBehaviors.TryGetValue(trigger, out triggerInfo))
        return;

      while (triggerInfo.LinksToActivatedBehaviors.Count > 0)
      {
        RemoveLinkToActivatedBehavior(triggerInfo.LinksToActivatedBehaviors, 0);
      }
      OnTombObjectComponentChanged();
    }
    
    /// <summary>
    /// For every object on the lot that has a component, removes links in each trigger list that
    /// point at owner with the given behavior. Changed objects are kept in a dictionary used as a
    /// set, so each is notified once after the scan. The owner is notified last whether or not
    /// anything was removed.
    /// </summary>
    static void ClearLinksToActivatedBehavior(GameObject owner, Lot lot, ActivatedBehavior activatedBehavior)
    {
      IDictionary<GameObject, bool> componentsToNotify = new PairedListDictionary<GameObject, bool>();

      foreach (GameObject gameObject in lot.GetObjects<GameObject>())
      {
        if (!ComponentIsMissing(gameObject))
        {
          foreach (KeyValuePair<Trigger, TriggerInfo> triggerPair in gameObject.TombObjectComponent.TombObjectData.mTriggersLinkedToActivatedBehaviors)
          {
            for (int i = 0; i < triggerPair.Value.LinksToActivatedBehaviors.Count; i++)
            {
              KeyValuePair<ObjectGuid, ActivatedBehavior> linkInfo = triggerPair.Value.LinksToActivatedBehaviors[i];
              GameObject linkedToObject = linkInfo.Key.ObjectFromId<GameObject>();
              if (linkedToObject == owner && linkInfo.Value == activatedBehavior)
              {
                // Removing here while the for loop still counts up is safe only because the break
                // ends this list at once.
                triggerPair.Value.LinksToActivatedBehaviors.RemoveAt(i);
                componentsToNotify[gameObject] = true;
                // The break stops after the first match in each trigger's list, so a repeated
                // identical link in that same list stays.
                break;
              }
            }
          }
        }
      }

      // Notifications run after every list has been scanned, so change handlers that prune lists
      // do not run mid-scan.
      foreach (GameObject gameObject in componentsToNotify.Keys)
      {
        gameObject.TombObjectComponent.TombObjectData.OnTombObjectComponentChanged();
      }

      owner.TombObjectComponent.TombObjectData.OnTombObjectComponentChanged();
    }

    /// <summary>
    /// Uses the owner's current lot, which must not be null.
    /// </summary>
    void ClearLinksToActivatedBehavior(ActivatedBehavior activatedBehavior)
    {
      ClearLinksToActivatedBehavior(mOwner, mOwner.LotCurrent, activatedBehavior);
    }

    /// <summary>
    /// Draws five timed lines: the shaft from start to end, two head lines back from the tip, and
    /// two lines from the tip to points 0.25 back along the shaft and 0.25 above and below it.
    /// Every line id is recorded so ClearTimedDrawings can remove it.
    /// </summary>
    void DrawArrow(Vector3 startPos, Vector3 endPos, Color color, float duration)
    {
      Vector3 diff = endPos - startPos;
      Vector3 normDir = new Vector3(diff);
      normDir.Normalize();
      // Point 0.25 units back from the tip along the shaft; its raised and lowered copies form the
      // vertical head lines.
      Vector3 target = endPos - normDir * 0.25f;
      Vector3 targetOtherHeight = new Vector3(target);
      Vector3 arrowHeadLeft = new Vector3(normDir);
      Vector3 arrowHeadRight = new Vector3(normDir);

      // Only x and z are replaced; y keeps the direction's own y. For a shaft along +x,
      // normDir=(1,0,0): left.z=(0-0.70710677)*0.25≈-0.177 and left.x≈0.177, so the head point is
      // end+(-0.177,0,0.177).
      arrowHeadLeft.z = (normDir.z * 0.70710677f - normDir.x * 0.70710677f) * 0.25f;
      arrowHeadLeft.x = (normDir.z * 0.70710677f + normDir.x * 0.70710677f) * 0.25f;
      arrowHeadLeft = endPos - arrowHeadLeft;

      // The mirrored head line. For the same +x shaft, right.z≈0.177 and right.x≈0.177, giving
      // end+(-0.177,0,-0.177), so the two head lines flank the shaft symmetrically.
      arrowHeadRight.z = (normDir.z * 0.70710677f + normDir.x * 0.70710677f) * 0.25f;
      arrowHeadRight.x = (-normDir.z * 0.70710677f + normDir.x * 0.70710677f) * 0.25f;
      arrowHeadRight = endPos - arrowHeadRight;

      // Raises target and lowers its copy, both by 0.25, to give the vertical pair of head lines.
      target.y = target.y + 0.25f;
      targetOtherHeight.y = targetOtherHeight.y - 0.25f;

      AddTimedDrawingToList(DebugDraw.DrawLineTimed(startPos, endPos, color, duration));
      AddTimedDrawingToList(DebugDraw.DrawLineTimed(endPos, arrowHeadLeft, color, duration));
      AddTimedDrawingToList(DebugDraw.DrawLineTimed(endPos, arrowHeadRight, color, duration));
      AddTimedDrawingToList(DebugDraw.DrawLineTimed(endPos, target, color, duration));
      AddTimedDrawingToList(DebugDraw.DrawLineTimed(endPos, targetOtherHeight, color, duration));
    }

    /// <summary>
    /// Starts at the first object's bounding-box centre, raised 0.1 and pushed toward the second
    /// object by a quarter of the first box's diagonal. Ends at the second box's centre, raised 0.1
    /// and pulled back by half its diagonal. For a target diagonal of 2, the tip stops 1 unit short
    /// of its centre.
    /// </summary>
    void DrawArrowBetweenTwoObjects(GameObject gameObject1, GameObject gameObject2, Color color, float duration)
    {
      Quaternion rotation = Quaternion.MakeFromForwardVector(gameObject1.ForwardVector);

      // The box centre is in object space, so it is rotated by the object's facing before being
      // added to its position.
      Vector3 startPos = gameObject1.Position + Quaternion.VRotate(rotation, (gameObject1.BoundingBox.max + gameObject1.BoundingBox.min) / 2f);
      startPos.y = startPos.y + 0.1f;

      Vector3 direction = gameObject2.Position - gameObject1.Position;
      Vector3 normDir = direction.Normalize();

      // The offset direction comes from the objects' positions, not their box centres, so the
      // arrow leans along the line between their origins.
      startPos += normDir * ((gameObject1.BoundingBox.max - gameObject1.BoundingBox.min).Length() / 4f);

      Quaternion endposRotation = Quaternion.MakeFromForwardVector(gameObject2.ForwardVector);

      Vector3 endPos = gameObject2.Position + Quaternion.VRotate(endposRotation, (gameObject2.BoundingBox.max + gameObject2.BoundingBox.min) / 2f);
      endPos.y = endPos.y + 0.1f;

      endPos -= normDir * ((gameObject2.BoundingBox.max - gameObject2.BoundingBox.min).Length() / 2f);

      DrawArrow(startPos, endPos, color, duration);
    }

    /// <summary>
    /// Only the two corners are rotated, so the drawn box is the axis-aligned box spanned by the
    /// rotated min and max. DrawBoxTimed returns several ids, and each one is recorded for
    /// clearing.
    /// </summary>
    void DrawBoxAroundObject(GameObject gameObject, Color color, float duration)
    {
      BoundingBox bb = new BoundingBox();
      Quaternion rotation = Quaternion.MakeFromForwardVector(gameObject.ForwardVector);
      // Corners are rotated by the object's facing and then moved to its position, matching how
      // DrawArrowBetweenTwoObjects places box centres.
      bb.min = (Quaternion.VRotate(rotation, gameObject.BoundingBox.min)) + gameObject.Position;
      bb.max = (Quaternion.VRotate(rotation, gameObject.BoundingBox.max)) + gameObject.Position;

      ulong[] ids = DebugDraw.DrawBoxTimed(bb, color, duration);
      foreach (ulong id in ids)
        AddTimedDrawingToList(id);
    }

    /// <summary>
    /// Draws a green circle around the owner and red arrows to every linked object, each with
    /// duration 120. It does not clear earlier drawings; callers do that first. Returns true if any
    /// link's id no longer resolves to an object.
    /// </summary>
    private bool DrawLinksFromTriggersVersion1()
    {
      Vector3 dist = mOwner.BoundingBox.max - mOwner.BoundingBox.min;
      // Circle radius is 0.6 times the larger of box width and depth; a 2 by 1 footprint gives
      // 1.2.
      float maxDist = Math.Max(dist.x, dist.z);

      Vector3 circlePos = mOwner.Position + new Vector3(0f, 0.1f, 0f);
      AddTimedDrawingToList(DebugDraw.DrawCircleTimed(circlePos, maxDist * 0.6f, (Color)Color.Preset.Green, 120.0f));

      Color lineColour = (Color)Color.Preset.Red;
      bool hasMissingObject = false;

      foreach (KeyValuePair<Trigger, TriggerInfo> triggerInfoPair in mTriggersLinkedToActivatedBehaviors)
      {
        foreach (KeyValuePair<ObjectGuid, ActivatedBehavior> behaviorInfoPair in triggerInfoPair.Value.LinksToActivatedBehaviors)
        {
          GameObject gameObject = behaviorInfoPair.Key.ObjectFromId<GameObject>();
          if (gameObject == null)
          {
            hasMissingObject = true;
            continue;
          }

          DrawArrowBetweenTwoObjects(mOwner, gameObject, lineColour, 120f);
        }
      }

      return hasMissingObject;
    }

    /// <summary>
    /// Clears old drawings, then draws magenta boxes and arrows from the owner to each object it
    /// links to. Then it scans the owner's lot and draws light green boxes and arrows from each
    /// object that links to the owner. All drawings have duration 5, and the owner must be on a
    /// lot.
    /// </summary>
    private void DrawLinksFromTriggersVersion2()
    {
      Color drawingColour = (Color)Color.Preset.LightGreen;
      Color drawingColour2 = (Color)Color.Preset.Magenta;

      // Clearing first keeps repeated hovers from piling drawings on top of each other.
      ClearTimedDrawings();

      foreach (KeyValuePair<Trigger, TriggerInfo> triggerInfoPair in mTriggersLinkedToActivatedBehaviors)
      {
        foreach (KeyValuePair<ObjectGuid, ActivatedBehavior> behaviorInfoPair in triggerInfoPair.Value.LinksToActivatedBehaviors)
        {
          ObjectGuid linkedObjectId = behaviorInfoPair.Key;
          GameObject linkedObject = linkedObjectId.ObjectFromId<GameObject>();
          if (linkedObject == null) continue;

          DrawBoxAroundObject(linkedObject, drawingColour2, 5f);
          DrawArrowBetweenTwoObjects(mOwner, linkedObject, drawingColour2, 5f);
        }
      }

      // An object with several links to the owner is boxed and given an arrow once per link.
      foreach (GameObject gameObject in mOwner.LotCurrent.GetObjects<GameObject>())
      {
        if (!ComponentIsMissing(gameObject))
        {
          foreach (KeyValuePair<Trigger, TriggerInfo> triggerInfoPair in gameObject.TombObjectComponent.TombObjectData.mTriggersLinkedToActivatedBehaviors)
          {
            foreach (KeyValuePair<ObjectGuid, ActivatedBehavior> behaviorInfoPair in triggerInfoPair.Value.LinksToActivatedBehaviors)
            {
              ObjectGuid linkedObjectId = behaviorInfoPair.Key;
              GameObject linkedObject = linkedObjectId.ObjectFromId<GameObject>();
              if(linkedObject == mOwner)
              {
                DrawBoxAroundObject(gameObject, drawingColour, 5f);
                DrawArrowBetweenTwoObjects(gameObject, mOwner, drawingColour, 5f);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Removes, from every object on the lot that has a component, each link whose id no longer
    /// resolves. The index advances only when a link is kept. Changed objects are collected in a
    /// dictionary used as a set and notified once after the scan.
    /// </summary>
    static void ClearDeletedReferencesOnLot(Lot lot)
    {
      IDictionary<GameObject, bool> componentsToNotify = new PairedListDictionary<GameObject, bool>();

      foreach (GameObject gameObject in lot.GetObjects<GameObject>())
      {
        if (!ComponentIsMissing(gameObject))
        {
          foreach (KeyValuePair<Trigger, TriggerInfo> triggerPair in gameObject.TombObjectComponent.TombObjectData.mTriggersLinkedToActivatedBehaviors)
          {
            for (int i = 0; i < triggerPair.Value.LinksToActivatedBehaviors.Count; )
            {
              KeyValuePair<ObjectGuid, ActivatedBehavior> linkInfo = triggerPair.Value.LinksToActivatedBehaviors[i];
              GameObject linkedToObject = linkInfo.Key.ObjectFromId<GameObject>();
              if (linkedToObject == null)
              {
                triggerPair.Value.LinksToActivatedBehaviors.RemoveAt(i);
                componentsToNotify[gameObject] = true;
              }
              else i++;
            }
          }
        }
      }

      // Notifying after the scan means the change handlers' own pruning never runs while these
      // lists are being walked.
      foreach (GameObject gameObject in componentsToNotify.Keys)
      {
        gameObject.TombObjectComponent.TombObjectData.OnTombObjectComponentChanged();
      }
    }

    /// <summary>
    /// The list is static, so drawings made through any instance are removed together.
    /// </summary>
    static void AddTimedDrawingToList(ulong debugDrawId)
    {
      sTimedDrawingList.Add(debugDrawId);
    }

    /// <summary>
    /// Removes every recorded drawing and then empties the list, so each id is removed once.
    /// </summary>
    static void ClearTimedDrawings()
    {
      foreach (ulong debugDrawId in sTimedDrawingList)
      {
        DebugDraw.RemoveTimedDebugDraw(debugDrawId);
      }
      sTimedDrawingList.Clear();
    }

    /// <summary>
    /// Adopts the owner's current lot when it differs and is a real lot, prunes stale links, then
    /// raises the change event. When the owner sits on the world lot or on no lot, the recorded lot
    /// stays as it was.
    /// </summary>
    void OnTombObjectComponentChanged()
    {
      // Must run before pruning. Otherwise, after a move, every link would be judged against the
      // old lot and removed.
      if (mOwnerLot != mOwner.LotCurrent && mOwner.LotCurrent != null && !mOwner.LotCurrent.IsWorldLot)
      {
        mOwnerLot = mOwner.LotCurrent;
      }

      RemoveLinksToDeletedObjects();
      if (TombObjectComponentChanged != null)
      {
        TombObjectComponentChanged();
      }
    }

    /// <summary>
    /// Drops links whose object is gone, destroyed, or on a lot other than mOwnerLot, advancing
    /// only past links that are kept. For example, with the owner on lot A, a link to an object
    /// moved to lot B is removed at the next change.
    /// </summary>
    private void RemoveLinksToDeletedObjects()
    {
      foreach (KeyValuePair<Trigger, TriggerInfo> triggerPair in mTriggersLinkedToActivatedBehaviors)
      {
        for (int i = 0; i < triggerPair.Value.LinksToActivatedBehaviors.Count; )
        {
          KeyValuePair<ObjectGuid, ActivatedBehavior> linkInfo = triggerPair.Value.LinksToActivatedBehaviors[i];
          GameObject linkedToObject = GameObject.GetObject(linkInfo.Key);
          // While mOwnerLot is null, any linked object that is on some lot fails this test and its
          // link is removed.
          if (linkedToObject == null || linkedToObject.HasBeenDestroyed || linkedToObject.LotCurrent != mOwnerLot)
          {
            triggerPair.Value.LinksToActivatedBehaviors.RemoveAt(i);
          }
          else i++;
        }
      }
    }

    /// <summary>
    /// Stores a snapshot record under "TombObjectComponent" keyed by the owner's id. The record's
    /// dictionaries are new, but they hold the same TriggerInfo and ActivatedBehaviorInfo objects
    /// as this instance.
    /// </summary>
    private void SaveWorldBuilderData()
    {
      WorldBuilderSaveInfo saveInfo = new WorldBuilderSaveInfo(mTriggersLinkedToActivatedBehaviors, mActivatedBehaviors, mAdventureKey, mTriggersActivatableByNPCs);
      WorldBuilderData.SetDirect(
        "TombObjectComponent",
        mOwner.ObjectId,
        saveInfo
      );
    }

    /// <summary>
    /// Applies a saved record only to the triggers and behaviors registered on the object. It
    /// appends saved links whose objects still resolve and restores trigger text, behavior text,
    /// effect flag, adventure key and NPC flag. Links are added to whatever the trigger already
    /// holds.
    /// </summary>
    static void LoadWorldBuilderDataForObject(GameObject gameObject, WorldBuilderSaveInfo worldBuilderSaveInfo)
    {
      TriggerInfo oldTriggerInfo;
      foreach (KeyValuePair<Trigger, TriggerInfo> triggerInfo in gameObject.TombObjectComponent.TombObjectData.mTriggersLinkedToActivatedBehaviors)
      {
        if (worldBuilderSaveInfo.Triggers.TryGetValue(triggerInfo.Key, out oldTriggerInfo))
        {
          foreach (KeyValuePair<ObjectGuid, ActivatedBehavior> linkInfo in oldTriggerInfo.LinksToActivatedBehaviors)
          {
            GameObject linkedToGameObject = linkInfo.Key.ObjectFromId<GameObject>();
            if (linkedToGameObject != null)
            {
              // Linked objects that can host a component but have none get a dynamic component, so
              // later activation finds their behaviors.
              if (ComponentIsMissing(linkedToGameObject) && linkedToGameObject is ICanHasTombObjectComponent)
                linkedToGameObject.AddComponent<TombObjectDynamicComponent>();

              // A fresh pair with the same id and behavior is stored, so this object's list is
              // separate from the saved one.
              triggerInfo.Value.LinksToActivatedBehaviors.Add(new KeyValuePair<ObjectGuid, ActivatedBehavior>(linkInfo.Key, linkInfo.Value));
            }
          }
          triggerInfo.Value.TNSText = oldTriggerInfo.TNSText;
        }
      }

      ActivatedBehaviorInfo oldActivatedBehaviorInfo;
      foreach (KeyValuePair<ActivatedBehavior, ActivatedBehaviorInfo> activatedBehaviorInfo in gameObject.TombObjectComponent.TombObjectData.mActivatedBehaviors)
      {
        if (worldBuilderSaveInfo.ActivatedBehaviors.TryGetValue(activatedBehaviorInfo.Key, out oldActivatedBehaviorInfo))
        {
          activatedBehaviorInfo.Value.TNSText = oldActivatedBehaviorInfo.TNSText;
          activatedBehaviorInfo.Value.PlayCauseEffectFX = oldActivatedBehaviorInfo.PlayCauseEffectFX;
        }
      }

      // Adventure key and NPC flag are overwritten unconditionally, unlike the table entries,
      // which are restored only where a match exists.
      gameObject.TombObjectComponent.TombObjectData.mAdventureKey = worldBuilderSaveInfo.AdventureKey;
      gameObject.TombObjectComponent.TombObjectData.mTriggersActivatableByNPCs = worldBuilderSaveInfo.mTriggersActivatableByNPCs;
    }

    /// <summary>
    /// Reads the record type nested in TombObjectComponent. It restores links, trigger text and
    /// behavior text, while the effect flag, adventure key and NPC flag keep their current values.
    /// Unlike the current loader, it adds no components to linked objects.
    /// </summary>
    static void LoadOldWorldBuilderDataForObject(GameObject gameObject, TombObjectComponent.WorldBuilderSaveInfo worldBuilderSaveInfo)
    {
      // Objects that cannot host the component are skipped entirely.
      if (!(gameObject is ICanHasTombObjectComponent)) return;

      TombObjectComponent.TriggerInfo oldTriggerInfo;
      foreach (KeyValuePair<Trigger, TriggerInfo> triggerInfo in gameObject.TombObjectComponent.TombObjectData.mTriggersLinkedToActivatedBehaviors)
      {
        if (worldBuilderSaveInfo.Triggers.TryGetValue(triggerInfo.Key, out oldTriggerInfo))
        {
          foreach (KeyValuePair<ObjectGuid, ActivatedBehavior> linkInfo in oldTriggerInfo.LinksToActivatedBehaviors)
          {
            GameObject linkedToGameObject = linkInfo.Key.ObjectFromId<GameObject>();
            if (linkedToGameObject != null)
            {
              triggerInfo.Value.LinksToActivatedBehaviors.Add(new KeyValuePair<ObjectGuid, ActivatedBehavior>(linkInfo.Key, linkInfo.Value));
            }
          }
          triggerInfo.Value.TNSText = oldTriggerInfo.TNSText;
        }
      }

      TombObjectComponent.ActivatedBehaviorInfo oldActivatedBehaviorInfo;
      foreach (KeyValuePair<ActivatedBehavior, ActivatedBehaviorInfo> activatedBehaviorInfo in gameObject.TombObjectComponent.TombObjectData.mActivatedBehaviors)
      {
        if (worldBuilderSaveInfo.ActivatedBehaviors.TryGetValue(activatedBehaviorInfo.Key, out oldActivatedBehaviorInfo))
        {
          activatedBehaviorInfo.Value.TNSText = oldActivatedBehaviorInfo.TNSText;
        }
      }
    }

    /// <summary>
    /// For each saved root under "TombObjectComponent", resolves the object and gives it a dynamic
    /// component when it can host one and lacks it. It applies the current record type, or falls
    /// back to the older nested type. Objects that no longer exist, and records of neither type,
    /// are skipped.
    /// </summary>
    static void LoadAllWorldBuilderDataOnLot()
    {
      Dictionary<ObjectGuid, IWorldBuilderData> objectIds = WorldBuilderData.GetAllRoots("TombObjectComponent");
      foreach (KeyValuePair<ObjectGuid, IWorldBuilderData> keyPair in objectIds)
      {
        GameObject gameObject = keyPair.Key.ObjectFromId<GameObject>();
        if (gameObject != null)
        {
          // The component must be in place before the loaders read
          // gameObject.TombObjectComponent.TombObjectData.
          if (ComponentIsMissing(gameObject) && gameObject is ICanHasTombObjectComponent)
            gameObject.AddComponent<TombObjectDynamicComponent>();

          WorldBuilderSaveInfo oldInfo = keyPair.Value as WorldBuilderSaveInfo;
          if (oldInfo == null)
          {
            var oldOldInfo = keyPair.Value as TombObjectComponent.WorldBuilderSaveInfo;
            if (oldOldInfo != null)
              LoadOldWorldBuilderDataForObject(gameObject, oldOldInfo);
          }

          else LoadWorldBuilderDataForObject(gameObject, oldInfo);
        }
      }
    }
    #endregion

    #region Nested Classes
    /// <summary>
    /// Per-behavior data. Only the text and effect flag are persisted or exported; the callback is
    /// restored through RegisterBehavior.
    /// </summary>
    [Persistable]
    class ActivatedBehaviorInfo
    {
      #region Constants
      const uint kTNSText = 0x08893F4B;
      const uint kPlayCauseEffectFX = 0x089BA11C;
      #endregion

      #region Variables
      /// <summary>
      /// Marked not persistable, so after a load the callback is null until RegisterBehavior runs
      /// again, and ActivateBehavior then reports nothing played.
      /// </summary>
      [Persistable(false)]
      public ActivatedBehaviorCallback ActivatedBehaviorCallback;

      public string TNSText;

      public bool PlayCauseEffectFX;
      #endregion

      #region Constructors
      public ActivatedBehaviorInfo()
      {
      }

      public void ExportActivatedBehavior(IPropertyStreamWriter writer)
      {
        writer.WriteString(kTNSText, TNSText);
        writer.WriteBool(kPlayCauseEffectFX, PlayCauseEffectFX);
      }

      /// <summary>
      /// Absent keys leave a null text and a false effect flag.
      /// </summary>
      public void ImportActivatedBehavior(IPropertyStreamReader reader)
      {
        reader.ReadString(kTNSText, out TNSText, null);
        reader.ReadBool(kPlayCauseEffectFX, out PlayCauseEffectFX, false);
      }
      #endregion
    }

    /// <summary>
    /// Per-trigger data: the notification text and the list of links to behaviors on other objects,
    /// each link stored as an object id paired with a behavior value.
    /// </summary>
    [Persistable]
    class TriggerInfo
    {
      #region Constants
      const uint kLinksToActivatedBehaviors = 0x08897513;
      const uint kTNSText = 0x08A0CD8B;
      #endregion

      #region Variables
      public string TNSText;

      /// <summary>
      /// Starts as an empty list, so a TriggerInfo built through persistence or new TriggerInfo()
      /// can be walked without a null check.
      /// </summary>
      public List<KeyValuePair<ObjectGuid, ActivatedBehavior>> LinksToActivatedBehaviors =
        new List<KeyValuePair<ObjectGuid, ActivatedBehavior>>();
      #endregion

      #region Constructors
      public TriggerInfo()
      {
      }

      /// <summary>
      /// Writes the links into a child under kLinksToActivatedBehaviors and the text into the
      /// writer that ExportTriggers created for this trigger.
      /// </summary>
      public void ExportTrigger(IPropertyStreamWriter writer, ObjectIdTable objIdTable)
      {
        ExportLinks(writer.CreateChild(kLinksToActivatedBehaviors), objIdTable);
        writer.WriteString(kTNSText, TNSText);
        writer.CommitChild();
      }

      /// <summary>
      /// Key 0 holds the link count, then each link takes two keys: an odd key for its index in
      /// objIdTable and the next even key for the behavior value. With two links, keys 1 and 2 hold
      /// the first and keys 3 and 4 the second.
      /// </summary>
      private void ExportLinks(IPropertyStreamWriter writer, ObjectIdTable objIdTable)
      {
        writer.WriteInt32(0, LinksToActivatedBehaviors.Count);

        uint i = 1;
        foreach (KeyValuePair<ObjectGuid, ActivatedBehavior> behaviorPair in LinksToActivatedBehaviors)
        {
          // The object id is stored as its index in objIdTable, not as the raw id, so import can
          // map it through the same table.
          writer.WriteInt32(i++, objIdTable.AddId(behaviorPair.Key));
          writer.WriteUint32(i++, (uint)behaviorPair.Value);
          writer.CommitChild();
        }
      }

      /// <summary>
      /// Links are read before the text; a missing text key leaves null.
      /// </summary>
      public void ImportTrigger(IPropertyStreamReader reader, ObjectIdTable objIdTable)
      {
        ImportLinks(reader.GetChild(kLinksToActivatedBehaviors), objIdTable);
        reader.ReadString(kTNSText, out TNSText, null);
      }

      /// <summary>
      /// Walks the same odd and even key pairs as ExportLinks. A missing index yields
      /// InvalidObjectGuid. Links whose object does not resolve at import time, or whose behavior
      /// value is undefined or None, are dropped; kept links are appended to the current list.
      /// </summary>
      private void ImportLinks(IPropertyStreamReader reader, ObjectIdTable objIdTable)
      {
        int behaviorCount;
        reader.ReadInt32(0, out behaviorCount, 0);

        for (uint i= 1; i<=behaviorCount*2; i+=2)
        {
          uint currentKeyPos = i;
          uint currentBehaviorPos = i + 1;

          int objectIdTableId;
          // -1 is the default for an absent key and is kept apart from a real table index.
          reader.ReadInt32(currentKeyPos, out objectIdTableId, -1);
          ObjectGuid objectId = ObjectGuid.InvalidObjectGuid;
          if(objectIdTableId != -1)
            objectId = objIdTable[objectIdTableId];

          // The behavior value is read only for links whose object exists, so the object must be
          // loaded before this runs.
          if(objectId.ObjectFromId<GameObject>() != null)
          {
            uint activatedBehaviorInt;
            reader.ReadUint32(currentBehaviorPos, out activatedBehaviorInt, 0);
            ActivatedBehavior activatedBehavior = ActivatedBehavior.None;
            if (Enum.IsDefined(typeof(ActivatedBehavior), activatedBehaviorInt))
              activatedBehavior = (ActivatedBehavior)activatedBehaviorInt;

            if (activatedBehavior != ActivatedBehavior.None)
            {
              KeyValuePair<ObjectGuid, ActivatedBehavior> behaviorPair = new KeyValuePair<ObjectGuid, ActivatedBehavior>(objectId, activatedBehavior);
              LinksToActivatedBehaviors.Add(behaviorPair);
            }
          }
        }
      }
      #endregion
    }

    /// <summary>
    /// Snapshot stored in world builder data; its defaults match the owner's field defaults, an
    /// empty adventure key and the NPC flag on.
    /// </summary>
    [Persistable]
    class WorldBuilderSaveInfo : IWorldBuilderData
    {
      #region Variables
      public Dictionary<Trigger, TriggerInfo> Triggers = new Dictionary<Trigger, TriggerInfo>();
      public Dictionary<ActivatedBehavior, ActivatedBehaviorInfo> ActivatedBehaviors = new Dictionary<ActivatedBehavior, ActivatedBehaviorInfo>();
      public string AdventureKey = string.Empty;
      public bool mTriggersActivatableByNPCs = true;
      #endregion

      #region Constructors
      public WorldBuilderSaveInfo()
      {
      }

      /// <summary>
      /// Copies the dictionaries but not their values, so later edits to a TriggerInfo's links or
      /// text also show through this record.
      /// </summary>
      public WorldBuilderSaveInfo(Dictionary<Trigger, TriggerInfo> triggersLinkedToActivatedBehaviors, Dictionary<ActivatedBehavior, ActivatedBehaviorInfo> activatedBehaviors, string adventureKey, bool triggersActivatableByNPCs)
      {
        Triggers = new Dictionary<Trigger, TriggerInfo>(triggersLinkedToActivatedBehaviors);
        ActivatedBehaviors = new Dictionary<ActivatedBehavior, ActivatedBehaviorInfo>(activatedBehaviors);
        AdventureKey = adventureKey;
        mTriggersActivatableByNPCs = triggersActivatableByNPCs;
      }
      #endregion
    }

    #endregion

    #region Interactions

    #region Base interactions
    /// <summary>
    /// Base for menu interactions on the target object; its definition greys the entry out with a
    /// tooltip while the target is in use.
    /// </summary>
    protected abstract class TombObjectComponentInteraction : ImmediateInteraction<Sim, GameObject>
    {
      protected abstract class TombObjectComponentDefinition<InteractionType> : ActorlessInteractionDefinition<Sim, GameObject, InteractionType>
        where InteractionType : ImmediateInteraction<Sim, GameObject>, new()
      {
        /// <summary>
        /// One callback shared by every definition of this kind; it localizes the tooltip when it
        /// is invoked.
        /// </summary>
        static GreyedOutTooltipCallback sGreyedTooltipCallback = () =>
          LocalizeString("InUseTooltip");

        /// <summary>
        /// Returns false with the in-use tooltip when target.InUse is set; subclasses add their own
        /// checks before calling this.
        /// </summary>
        protected override bool Test(Sim actor, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
          if (target.InUse)
          {
            greyedOutTooltipCallback = sGreyedTooltipCallback;
            return false;
          }

          return true;
        }
      }
    }

    /// <summary>
    /// Base for interactions that act on one trigger; LocalizeTriggerInteractionString is public so
    /// the drawing interactions can share the same menu path name.
    /// </summary>
    protected abstract class TriggerInteraction : TombObjectComponentInteraction
    {
      private const string sLocalizationKey = "Gameplay/ObjectComponents/TombObjectComponent/TriggerInteraction";
      public static string LocalizeTriggerInteractionString(string name, params object[] parameters)
      {
        return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
      }

      /// <summary>
      /// Each definition instance carries one trigger, set in the subclass's AddInteractions.
      /// </summary>
      protected abstract class TriggerDefinition<TriggerInteractionType> : TombObjectComponentDefinition<TriggerInteractionType>
        where TriggerInteractionType : ImmediateInteraction<Sim, GameObject>, new()
      {
        public Trigger Trigger;

        /// <summary>
        /// Builds a two-level path: the localized trigger menu name, then the trigger's name looked
        /// up as "Trigger" plus its enum name, followed by the ellipsis.
        /// </summary>
        public override string[] GetPath(bool isFemale)
        {
          return new string[] { LocalizeTriggerInteractionString("TriggersPathName"),
            LocalizeString("Trigger" + Trigger.ToString()) + Localization.Ellipsis};
        }
      }
    }

    /// <summary>
    /// Same pattern as TriggerInteraction for one activated behavior; its localizer is private,
    /// unlike the trigger one.
    /// </summary>
    protected abstract class ActivatedBehaviorInteraction : TombObjectComponentInteraction
    {
      private const string sLocalizationKey = "Gameplay/ObjectComponents/TombObjectComponent/ActivatedBehaviorInteraction";
      private static string LocalizeActivatedBehaviorInteractionString(string name, params object[] parameters)
      {
        return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
      }

      /// <summary>
      /// Each definition instance carries one behavior; its path is the localized behavior menu
      /// name, then "ActivatedBehavior" plus the enum name with the ellipsis.
      /// </summary>
      protected abstract class ActivatedBehaviorDefinition<ActivatedBehaviorInteractionType> : TombObjectComponentDefinition<ActivatedBehaviorInteractionType>
        where ActivatedBehaviorInteractionType : ImmediateInteraction<Sim, GameObject>, new()
      {
        public ActivatedBehavior ActivatedBehavior;
        public override string[] GetPath(bool isFemale)
        {
          return new string[] { LocalizeActivatedBehaviorInteractionString("ActivatedBehaviorsPathName"),
            LocalizeString("ActivatedBehavior" + ActivatedBehavior.ToString()) + Localization.Ellipsis};
        }
      }
    }
    #endregion

    /// <summary>
    /// First step of linking: records the chosen trigger and this target in the shared static
    /// fields. AddLinkToActivatedBehavior later completes the link on another object or on this
    /// one.
    /// </summary>
    sealed class AddLinkFromTrigger : TombObjectComponentInteraction
    {
      #region Localization
      private const string sLocalizationKey = "Gameplay/ObjectComponents/TombObjectComponent/AddLinkFromTrigger";
      static string LocalizeString(string name, params object[] parameters)
      {
        return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
      }
      #endregion

      #region Run
      /// <summary>
      /// Overwrites any pending link; Test offers this only while none is pending.
      /// </summary>
      protected override bool Run()
      {
        sTriggerToBeLinked = (InteractionDefinition as Definition).Trigger;
        sObjectToBeLinked = Target;

        return true;
      }
      #endregion

      #region Singleton
      public static readonly InteractionDefinition Singleton = 
        new Definition();
      #endregion

      #region Definition
      [DoesntRequireTuning]
      sealed class Definition : TombObjectComponentDefinition<AddLinkFromTrigger>
      {
        public Trigger Trigger;
        /// <summary>
        /// Offered only while no link is pending and the target is not in use.
        /// </summary>
        protected override bool Test(Sim actor, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
          return sTriggerToBeLinked == Trigger.None &&
            base.Test(actor, target, isAutonomous, ref greyedOutTooltipCallback);
        }

        /// <summary>
        /// Uses TombObjectData.LocalizeString because this class's own LocalizeString hides it and
        /// has a different key.
        /// </summary>
        protected override string GetInteractionName(Sim actor, GameObject target, InteractionObjectPair iop)
        {
          return TombObjectData.LocalizeString("Trigger" + Trigger.ToString());
        }

        /// <summary>
        /// Expands the singleton into one entry per registered trigger on the target, each carrying
        /// its trigger.
        /// </summary>
        protected override void AddInteractions(InteractionObjectPair iop, Sim actor, GameObject target, List<InteractionObjectPair> results)
        {
          foreach (Trigger trigger in target.TombObjectComponent.TombObjectData.mTriggersLinkedToActivatedBehaviors.Keys)
          {
            Definition definition = new Definition();
            definition.Trigger = trigger;
            InteractionObjectPair interaction = new InteractionObjectPair(definition, target);
            results.Add(interaction);
          }
        }

        /// <summary>
        /// Its own single-level path; this definition does not derive from TriggerDefinition, so
        /// the trigger names appear as entries under it.
        /// </summary>
        public override string[] GetPath(bool isFemale)
        {
          return new string[] { LocalizeString("PathName")};
        }
      }
      #endregion
    }

    /// <summary>
    /// Removes every outgoing link of one trigger, notifying each target; offered only for triggers
    /// with at least one link.
    /// </summary>
    sealed class ClearAllLinksFromTrigger : TriggerInteraction
    {
      #region Localization
      private const string sLocalizationKey = "Gameplay/ObjectComponents/TombObjectComponent/ClearAllLinksFromTrigger";
      static string LocalizeString(string name, params object[] parameters)
      {
        return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
      }
      #endregion

      #region Run
      protected override bool Run()
      {
        Target.TombObjectComponent.TombObjectData.ClearLinksFromTrigger((InteractionDefinition as Definition).Trigger);
        return true;
      }
      #endregion

      #region Singleton
      public static readonly InteractionDefinition Singleton =
        new Definition();
      #endregion

      #region Definition
      [DoesntRequireTuning]
      sealed class Definition : TriggerDefinition<ClearAllLinksFromTrigger>
      {
        /// <summary>
        /// The TryGetValue must come first, so triggerInfo is set before its Count is read.
        /// </summary>
        protected override bool Test(Sim actor, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
          TriggerInfo triggerInfo;
          return target.TombObjectComponent.TombObjectData.mTriggersLinkedToActivatedBehaviors.TryGetValue(Trigger, out triggerInfo) &&
            triggerInfo.LinksToActivatedBehaviors.Count > 0 &&
            base.Test(actor, target, isAutonomous, ref greyedOutTooltipCallback);
        }

        protected override string GetInteractionName(Sim actor, GameObject target, InteractionObjectPair iop)
        {
          return LocalizeString("InteractionName");
        }

        protected override void AddInteractions(InteractionObjectPair iop, Sim actor, GameObject target, List<InteractionObjectPair> results)
        {
          foreach (Trigger trigger in target.TombObjectComponent.TombObjectData.mTriggersLinkedToActivatedBehaviors.Keys)
          {
            Definition definition = new Definition();
            definition.Trigger = trigger;
            InteractionObjectPair interaction = new InteractionObjectPair(definition, target);
            results.Add(interaction);
          }
        }
      }
      #endregion
    }

    /// <summary>
    /// Fires one trigger as the currently selected sim, which makes testing links possible from
    /// build/buy.
    /// </summary>
    sealed class ActivateTriggerInteraction : TriggerInteraction
    {
      #region Localization
      private const string sLocalizationKey = "Gameplay/ObjectComponents/TombObjectComponent/ActivateTriggerInteraction";
      static string LocalizeString(string name, params object[] parameters)
      {
        return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
      }
      #endregion

      #region Run
      protected override bool Run()
      {
        // Goes through the component's ActivateTrigger rather than this data's, and ignores the
        // result.
        Target.TombObjectComponent.ActivateTrigger((InteractionDefinition as Definition).Trigger, PlumbBob.SelectedActor);
        return true;
      }
      #endregion

      #region Singleton
      public static readonly InteractionDefinition Singleton =
        new Definition();
      #endregion

      #region Definition
      [DoesntRequireTuning]
      sealed class Definition : TriggerDefinition<ActivateTriggerInteraction>
      {
        static GreyedOutTooltipCallback sGreyedTooltipCallback = () =>
          TombObjectData.LocalizeString("NoActivatedBehaviorsTooltip");

        /// <summary>
        /// Greys out with a tooltip when the trigger is unknown or has no links, before the in-use
        /// check.
        /// </summary>
        protected override bool Test(Sim actor, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
          TriggerInfo triggerInfo;
          bool success = target.TombObjectComponent.TombObjectData.mTriggersLinkedToActivatedBehaviors.TryGetValue(Trigger, out triggerInfo);
          if (!success || triggerInfo.LinksToActivatedBehaviors.Count == 0)
          {
            greyedOutTooltipCallback = sGreyedTooltipCallback;
            return false;
          }

          return base.Test(actor, target, isAutonomous, ref greyedOutTooltipCallback);
        }

        protected override string GetInteractionName(Sim actor, GameObject target, InteractionObjectPair iop)
        {
          return LocalizeString("InteractionName");
        }

        protected override void AddInteractions(InteractionObjectPair iop, Sim actor, GameObject target, List<InteractionObjectPair> results)
        {
          foreach (Trigger trigger in target.TombObjectComponent.TombObjectData.mTriggersLinkedToActivatedBehaviors.Keys)
          {
            Definition definition = new Definition();
            definition.Trigger = trigger;
            InteractionObjectPair interaction = new InteractionObjectPair(definition, target);
            results.Add(interaction);
          }
        }
      }
      #endregion
    }

    /// <summary>
    /// Removes one specific link; AddInteractions creates one entry per link, so repeated identical
    /// links give repeated entries.
    /// </summary>
    sealed class DeleteLinkFromTrigger : TriggerInteraction
    {
      #region Localization
      private const string sLocalizationKey = "Gameplay/ObjectComponents/TombObjectComponent/DeleteLinkFromTrigger";
      static string LocalizeString(string name, params object[] parameters)
      {
        return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
      }
      #endregion

      #region Run
      protected override bool Run()
      {
        Definition definition = InteractionDefinition as Definition;
        Target.TombObjectComponent.TombObjectData.UnlinkTriggerFromActivatedBehavior(
          definition.Trigger, definition.ObjectIdWithActivatedBehavior, definition.ActivatedBehavior);
        return true;
      }
      #endregion

      #region Singleton
      public static readonly InteractionDefinition Singleton =
        new Definition();
      #endregion

      #region Definition
      [DoesntRequireTuning]
      sealed class Definition : TriggerDefinition<DeleteLinkFromTrigger>
      {
        public ObjectGuid ObjectIdWithActivatedBehavior = ObjectGuid.InvalidObjectGuid;
        public ActivatedBehavior ActivatedBehavior;

        static GreyedOutTooltipCallback sGreyedTooltipCallback = () =>
          TombObjectData.LocalizeString("NoActivatedBehaviorsTooltip");

        protected override bool Test(Sim actor, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
          TriggerInfo triggerInfo;
          bool success = target.TombObjectComponent.TombObjectData.mTriggersLinkedToActivatedBehaviors.TryGetValue(Trigger, out triggerInfo);
          if (!success || triggerInfo.LinksToActivatedBehaviors.Count == 0)
          {
            greyedOutTooltipCallback = sGreyedTooltipCallback;
            return false;
          }

          return base.Test(actor, target, isAutonomous, ref greyedOutTooltipCallback);
        }

        /// <summary>
        /// Names the entry after the linked object, its id and the behavior, or uses the
        /// deleted-object label when the id no longer resolves.
        /// </summary>
        protected override string GetInteractionName(Sim actor, GameObject target, InteractionObjectPair iop)
        {
          GameObject gameObject = ObjectIdWithActivatedBehavior.ObjectFromId<GameObject>();
          if (gameObject == null)
            return TombObjectData.LocalizeString("DeletedObjectName");
            
          return gameObject + " - " + ObjectIdWithActivatedBehavior + ": " + ActivatedBehavior;
        }

        /// <summary>
        /// Indexes the dictionary by each of its own keys, so every lookup succeeds.
        /// </summary>
        protected override void AddInteractions(InteractionObjectPair iop, Sim actor, GameObject target, List<InteractionObjectPair> results)
        {
          foreach (Trigger trigger in target.TombObjectComponent.TombObjectData.mTriggersLinkedToActivatedBehaviors.Keys)
          {
            foreach (KeyValuePair<ObjectGuid, ActivatedBehavior> activatedBehaviorInfo in target.TombObjectComponent.TombObjectData.mTriggersLinkedToActivatedBehaviors[trigger].LinksToActivatedBehaviors)
            {
              Definition definition = new Definition();
              definition.Trigger = trigger;
              definition.ObjectIdWithActivatedBehavior = activatedBehaviorInfo.Key;
              definition.ActivatedBehavior = activatedBehaviorInfo.Value;
              InteractionObjectPair interaction = new InteractionObjectPair(definition, target);
              results.Add(interaction);
            }
          }
        }

        /// <summary>
        /// Adds one more level to the base two-level path, so the links appear in a submenu under
        /// each trigger.
        /// </summary>
        public override string[] GetPath(bool isFemale)
        {
          string[] path = base.GetPath(isFemale);
          string[] newPath = new string[path.Length + 1];
          path.CopyTo(newPath, 0);
          newPath[newPath.Length - 1] = LocalizeString("DeleteLinkPathName");
          return newPath;
        }
      }
      #endregion
    }

    /// <summary>
    /// Lets the user type the trigger's notification text, prefilled with the current text, where
    /// null is shown as empty.
    /// </summary>
    sealed class SetTNSTextOnTrigger : TriggerInteraction
    {
      #region Localization
      private const string sLocalizationKey = "Gameplay/ObjectComponents/TombObjectComponent/SetTNSTextOnTrigger";
      static string LocalizeString(string name, params object[] parameters)
      {
        return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
      }
      #endregion

      #region Run
      protected override bool Run()
      {
        // The indexer throws for an unregistered trigger; AddInteractions offers only registered
        // ones.
        string currentTNSText = Target.TombObjectComponent.TombObjectData.mTriggersLinkedToActivatedBehaviors[(InteractionDefinition as Definition).Trigger].TNSText;
        currentTNSText = currentTNSText == null ? "" : currentTNSText;
        string tnsText = StringInputDialog.Show(TombObjectData.LocalizeString("SetTNSTextTitleText"),
          TombObjectData.LocalizeString("SetTNSTextPromptText"), currentTNSText, false, 150);
        // Empty input leaves the stored text unchanged; ClearTNSTextOnTrigger is the way to remove
        // it.
        if(!string.IsNullOrEmpty(tnsText))
        {
          Target.TombObjectComponent.TombObjectData.SetTriggerTNSText((InteractionDefinition as Definition).Trigger, tnsText);
        }
        return true;
      }
      #endregion

      #region Singleton
      public static readonly InteractionDefinition Singleton =
        new Definition();
      #endregion

      #region Definition
      [DoesntRequireTuning]
      sealed class Definition : TriggerDefinition<SetTNSTextOnTrigger>
      {
        protected override string GetInteractionName(Sim actor, GameObject target, InteractionObjectPair iop)
        {
          return LocalizeString("InteractionName");
        }

        protected override void AddInteractions(InteractionObjectPair iop, Sim actor, GameObject target, List<InteractionObjectPair> results)
        {
          foreach (Trigger trigger in target.TombObjectComponent.TombObjectData.mTriggersLinkedToActivatedBehaviors.Keys)
          {
            Definition definition = new Definition();
            definition.Trigger = trigger;
            InteractionObjectPair interaction = new InteractionObjectPair(definition, target);
            results.Add(interaction);
          }
        }
      }
      #endregion
    }

    /// <summary>
    /// Sets the trigger text to null through SetTriggerTNSText, which also raises the change event.
    /// </summary>
    sealed class ClearTNSTextOnTrigger : TriggerInteraction
    {
      #region Localization
      private const string sLocalizationKey = "Gameplay/ObjectComponents/TombObjectComponent/ClearTNSTextOnTrigger";
      static string LocalizeString(string name, params object[] parameters)
      {
        return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
      }
      #endregion

      #region Run
      protected override bool Run()
      {
        Target.TombObjectComponent.TombObjectData.SetTriggerTNSText((InteractionDefinition as Definition).Trigger, null);
        return true;
      }
      #endregion

      #region Singleton
      public static readonly InteractionDefinition Singleton =
        new Definition();
      #endregion

      #region Definition
      [DoesntRequireTuning]
      sealed class Definition : TriggerDefinition<ClearTNSTextOnTrigger>
      {
        protected override string GetInteractionName(Sim actor, GameObject target, InteractionObjectPair iop)
        {
          return LocalizeString("InteractionName");
        }

        protected override void AddInteractions(InteractionObjectPair iop, Sim actor, GameObject target, List<InteractionObjectPair> results)
        {
          foreach (Trigger trigger in target.TombObjectComponent.TombObjectData.mTriggersLinkedToActivatedBehaviors.Keys)
          {
            Definition definition = new Definition();
            definition.Trigger = trigger;
            InteractionObjectPair interaction = new InteractionObjectPair(definition, target);
            results.Add(interaction);
          }
        }
      }
      #endregion
    }

    /// <summary>
    /// Second step of linking: adds a link from the pending object's trigger to the chosen behavior
    /// on this target, then clears the pending state.
    /// </summary>
    sealed class AddLinkToActivatedBehavior : TombObjectComponentInteraction
    {
      #region Localization
      private const string sLocalizationKey = "Gameplay/ObjectComponents/TombObjectComponent/AddLinkToActivatedBehavior";
      static string LocalizeString(string name, params object[] parameters)
      {
        return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
      }
      #endregion

      #region Run
      /// <summary>
      /// Fails without changes when no link is pending.
      /// </summary>
      protected override bool Run()
      {
        if (sTriggerToBeLinked == Trigger.None || sObjectToBeLinked == null)
          return false;

        ActivatedBehavior activatedBehavior = (InteractionDefinition as Definition).ActivatedBehavior;

        sObjectToBeLinked.TombObjectComponent.TombObjectData.LinkTriggerToActivatedBehavior(sTriggerToBeLinked,
          Target, activatedBehavior);

        // Cleared after linking so the next link must start again with AddLinkFromTrigger.
        sTriggerToBeLinked = Trigger.None;
        sObjectToBeLinked = null;

        return true;
      }
      #endregion

      #region Singleton
      public static readonly InteractionDefinition Singleton =
        new Definition();
      #endregion

      #region Definition
      [DoesntRequireTuning]
      sealed class Definition : TombObjectComponentDefinition<AddLinkToActivatedBehavior>
      {
        public ActivatedBehavior ActivatedBehavior;
        /// <summary>
        /// Offered only while a link is pending and the pending trigger does not already link to
        /// this target with this behavior; this check keeps the menu from creating repeated links.
        /// </summary>
        protected override bool Test(Sim actor, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
          return sTriggerToBeLinked != Trigger.None && sObjectToBeLinked != null &&
            !sObjectToBeLinked.TombObjectComponent.TombObjectData.TriggerHasLinkToActivatedBehavior(sTriggerToBeLinked, target, ActivatedBehavior) &&
            base.Test(actor, target, isAutonomous, ref greyedOutTooltipCallback);
        }

        protected override string GetInteractionName(Sim actor, GameObject target, InteractionObjectPair iop)
        {
          return TombObjectData.LocalizeString("ActivatedBehavior" + ActivatedBehavior.ToString());
        }

        /// <summary>
        /// One entry per behavior registered on the target, each carrying its behavior.
        /// </summary>
        protected override void AddInteractions(InteractionObjectPair iop, Sim actor, GameObject target, List<InteractionObjectPair> results)
        {
          foreach (KeyValuePair<ActivatedBehavior, ActivatedBehaviorInfo> activatedBehaviorInfo in target.TombObjectComponent.TombObjectData.mActivatedBehaviors)
          {
            Definition definition = new Definition();
            definition.ActivatedBehavior = activatedBehaviorInfo.Key;
            InteractionObjectPair interaction = new InteractionObjectPair(definition, target);
            results.Add(interaction);
          }
        }

        public override string[] GetPath(bool isFemale)
        {
          return new string[] { LocalizeString("PathName") };
        }
      }
      #endregion
    }

    /// <summary>
    /// Removes every link on the lot that points to one of this target's behaviors, through the
    /// static ClearLinksToActivatedBehavior.
    /// </summary>
    sealed class ClearLinksToActivatedBehaviorInteraction : ActivatedBehaviorInteraction
    {
      #region Localization
      private const string sLocalizationKey = "Gameplay/ObjectComponents/TombObjectComponent/ClearLinksToActivatedBehaviorInteraction";
      static string LocalizeString(string name, params object[] parameters)
      {
        return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
      }
      #endregion

      #region Run
      protected override bool Run()
      {
        // Uses the target's current lot, so links held by objects on other lots are not searched.
        Target.TombObjectComponent.TombObjectData.ClearLinksToActivatedBehavior((InteractionDefinition as Definition).ActivatedBehavior);
        return true;
      }
      #endregion

      #region Singleton
      public static readonly InteractionDefinition Singleton =
        new Definition();
      #endregion

      #region Definition
      [DoesntRequireTuning]
      sealed class Definition : ActivatedBehaviorDefinition<ClearLinksToActivatedBehaviorInteraction>
      {
        protected override bool Test(Sim actor, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
          return base.Test(actor, target, isAutonomous, ref greyedOutTooltipCallback);
        }

        /// <summary>
        /// Overrides the name overload that takes instance parameters rather than the one the other
        /// definitions use.
        /// </summary>
        public override string GetInteractionName(ref InteractionInstanceParameters parameters)
        {
          return LocalizeString("InteractionName");
        }

        protected override void AddInteractions(InteractionObjectPair iop, Sim actor, GameObject target, List<InteractionObjectPair> results)
        {
          foreach (KeyValuePair<ActivatedBehavior, ActivatedBehaviorInfo> activatedBehaviorInfo in target.TombObjectComponent.TombObjectData.mActivatedBehaviors)
          {
            Definition definition = new Definition();
            definition.ActivatedBehavior = activatedBehaviorInfo.Key;
            InteractionObjectPair interaction = new InteractionObjectPair(definition, target);
            results.Add(interaction);
          }
        }
      }
      #endregion
    }

    /// <summary>
    /// Plays one behavior on the target directly as the selected sim; no trigger or link is
    /// involved.
    /// </summary>
    sealed class ActivateBehaviorInteraction : ActivatedBehaviorInteraction
    {
      #region Localization
      private const string sLocalizationKey = "Gameplay/ObjectComponents/TombObjectComponent/ActivateBehaviorInteraction";
      static string LocalizeString(string name, params object[] parameters)
      {
        return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
      }
      #endregion

      #region Run
      protected override bool Run()
      {
        // Passes Target as the trigger object, so any cause-effect visual starts at the target and
        // flies to the target.
        Target.TombObjectComponent.TombObjectData.ActivateBehavior(
          (InteractionDefinition as Definition).ActivatedBehavior, Target, PlumbBob.SelectedActor);
        return true;
      }
      #endregion

      #region Singleton
      public static readonly InteractionDefinition Singleton =
        new Definition();
      #endregion

      #region Definition
      [DoesntRequireTuning]
      sealed class Definition : ActivatedBehaviorDefinition<ActivateBehaviorInteraction>
      {
        protected override bool Test(Sim actor, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
          return base.Test(actor, target, isAutonomous, ref greyedOutTooltipCallback);
        }

        protected override string GetInteractionName(Sim actor, GameObject target, InteractionObjectPair iop)
        {
          return LocalizeString("InteractionName");
        }

        protected override void AddInteractions(InteractionObjectPair iop, Sim actor, GameObject target, List<InteractionObjectPair> results)
        {
          foreach (KeyValuePair<ActivatedBehavior, ActivatedBehaviorInfo> activatedBehaviorInfo in target.TombObjectComponent.TombObjectData.mActivatedBehaviors)
          {
            Definition definition = new Definition();
            definition.ActivatedBehavior = activatedBehaviorInfo.Key;
            InteractionObjectPair interaction = new InteractionObjectPair(definition, target);
            results.Add(interaction);
          }
        }
      }
      #endregion
    }

    /// <summary>
    /// Lets the user type a behavior's notification text, prefilled with the current text; empty
    /// input changes nothing.
    /// </summary>
    sealed class SetTNSTextOnActivatedBehavior : ActivatedBehaviorInteraction
    {
      #region Localization
      private const string sLocalizationKey = "Gameplay/ObjectComponents/TombObjectComponent/SetTNSTextOnActivatedBehavior";
      static string LocalizeString(string name, params object[] parameters)
      {
        return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
      }
      #endregion

      #region Run
      protected override bool Run()
      {
        string currentTNSText = Target.TombObjectComponent.TombObjectData.mActivatedBehaviors[(InteractionDefinition as Definition).ActivatedBehavior].TNSText;
        currentTNSText = currentTNSText == null ? "" : currentTNSText;
        string tnsText = StringInputDialog.Show(TombObjectData.LocalizeString("SetTNSTextTitleText"),
          TombObjectData.LocalizeString("SetTNSTextPromptText"), currentTNSText, false, 150);
        if (!string.IsNullOrEmpty(tnsText))
        {
          Target.TombObjectComponent.TombObjectData.SetActivatedBehaviorTNSText((InteractionDefinition as Definition).ActivatedBehavior, tnsText);
          // SetActivatedBehaviorTNSText already raised the change for a registered behavior, so
          // this call raises it a second time.
          Target.TombObjectComponent.TombObjectData.OnTombObjectComponentChanged();
        }
        return true;
      }
      #endregion

      #region Singleton
      public static readonly InteractionDefinition Singleton =
        new Definition();
      #endregion

      #region Definition
      [DoesntRequireTuning]
      sealed class Definition : ActivatedBehaviorDefinition<SetTNSTextOnActivatedBehavior>
      {
        protected override string GetInteractionName(Sim actor, GameObject target, InteractionObjectPair iop)
        {
          return LocalizeString("InteractionName");
        }

        protected override void AddInteractions(InteractionObjectPair iop, Sim actor, GameObject target, List<InteractionObjectPair> results)
        {
          foreach (KeyValuePair<ActivatedBehavior, ActivatedBehaviorInfo> activatedBehaviorInfo in target.TombObjectComponent.TombObjectData.mActivatedBehaviors)
          {
            Definition definition = new Definition();
            definition.ActivatedBehavior = activatedBehaviorInfo.Key;
            InteractionObjectPair interaction = new InteractionObjectPair(definition, target);
            results.Add(interaction);
          }
        }
      }
      #endregion
    }

    /// <summary>
    /// Clears a behavior's notification text, setting it to null.
    /// </summary>
    sealed class ClearTNSTextOnActivatedBehavior : ActivatedBehaviorInteraction
    {
      #region Localization
      private const string sLocalizationKey = "Gameplay/ObjectComponents/TombObjectComponent/ClearTNSTextOnActivatedBehavior";
      static string LocalizeString(string name, params object[] parameters)
      {
        return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
      }
      #endregion

      #region Run
      protected override bool Run()
      {
        // As in SetTNSTextOnActivatedBehavior, the setter has already raised the change, so the
        // event fires twice here.
        Target.TombObjectComponent.TombObjectData.SetActivatedBehaviorTNSText((InteractionDefinition as Definition).ActivatedBehavior, null);
        Target.TombObjectComponent.TombObjectData.OnTombObjectComponentChanged();
        return true;
      }
      #endregion

      #region Singleton
      public static readonly InteractionDefinition Singleton =
        new Definition();
      #endregion

      #region Definition
      [DoesntRequireTuning]
      sealed class Definition : ActivatedBehaviorDefinition<ClearTNSTextOnActivatedBehavior>
      {
        protected override string GetInteractionName(Sim actor, GameObject target, InteractionObjectPair iop)
        {
          return LocalizeString("InteractionName");
        }

        protected override void AddInteractions(InteractionObjectPair iop, Sim actor, GameObject target, List<InteractionObjectPair> results)
        {
          foreach (KeyValuePair<ActivatedBehavior, ActivatedBehaviorInfo> activatedBehaviorInfo in target.TombObjectComponent.TombObjectData.mActivatedBehaviors)
          {
            Definition definition = new Definition();
            definition.ActivatedBehavior = activatedBehaviorInfo.Key;
            InteractionObjectPair interaction = new InteractionObjectPair(definition, target);
            results.Add(interaction);
          }
        }
      }
      #endregion
    }

    /// <summary>
    /// Removes every outgoing link from each of the target's triggers, then every incoming link to
    /// each of its behaviors from objects on its lot.
    /// </summary>
    sealed class ClearLinksToAndFromObject : TombObjectComponentInteraction
    {
      #region Localization
      private const string sLocalizationKey = "Gameplay/ObjectComponents/TombObjectComponent/ClearLinksToAndFromObject";
      static string LocalizeString(string name, params object[] parameters)
      {
        return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
      }
      #endregion

      #region Run
      protected override bool Run()
      {
        // Iterating the dictionary's keys is safe here because ClearLinksFromTrigger changes only
        // the link lists, not the set of triggers.
        foreach (Trigger trigger in Target.TombObjectComponent.TombObjectData.mTriggersLinkedToActivatedBehaviors.Keys)
        {
          Target.TombObjectComponent.TombObjectData.ClearLinksFromTrigger(trigger);
        }

        // Each call notifies the target at its end, so the change event fires once per registered
        // behavior.
        foreach (ActivatedBehavior activatedBehavior in Target.TombObjectComponent.TombObjectData.mActivatedBehaviors.Keys)
        {
          Target.TombObjectComponent.TombObjectData.ClearLinksToActivatedBehavior(activatedBehavior);
        }

        return true;
      }
      #endregion

      #region Singleton
      public static readonly InteractionDefinition Singleton =
        new Definition();
      #endregion

      #region Definition
      [DoesntRequireTuning]
      sealed class Definition : TombObjectComponentDefinition<ClearLinksToAndFromObject>
      {
        protected override string GetInteractionName(Sim actor, GameObject target, InteractionObjectPair iop)
        {
          return LocalizeString("InteractionName");
        }
      }
      #endregion
    }

    /// <summary>
    /// Cancels a pending link. It derives directly from ImmediateInteraction, so it skips the
    /// in-use check.
    /// </summary>
    sealed class ResetCurrentLink : ImmediateInteraction<Sim, GameObject>
    {
      #region Localization
      private const string sLocalizationKey = "Gameplay/ObjectComponents/TombObjectComponent/ResetCurrentLink";
      static string LocalizeString(string name, params object[] parameters)
      {
        return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
      }
      #endregion

      #region Run
      protected override bool Run()
      {
        sTriggerToBeLinked = Trigger.None;
        sObjectToBeLinked = null;

        return true;
      }
      #endregion

      #region Singleton
      public static readonly InteractionDefinition Singleton =
        new Definition();
      #endregion

      #region Definition
      [DoesntRequireTuning]
      sealed class Definition : ActorlessInteractionDefinition<Sim, GameObject, ResetCurrentLink>
      {
        /// <summary>
        /// Offered only while a link is pending.
        /// </summary>
        protected override bool Test(Sim actor, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
          return sTriggerToBeLinked != Trigger.None;
        }

        protected override string GetInteractionName(Sim actor, GameObject target, InteractionObjectPair iop)
        {
          return LocalizeString("InteractionName");
        }
      }
      #endregion
    }

    /// <summary>
    /// Clears earlier drawings, draws this object's outgoing links, and shows a debug alert when
    /// any link's object is missing.
    /// </summary>
    sealed class DrawLinksFromTriggersInteraction : ImmediateInteraction<Sim, GameObject>
    {
      #region Localization
      private const string sLocalizationKey = "Gameplay/ObjectComponents/TombObjectComponent/DrawLinksFromTriggersInteraction";
      static string LocalizeString(string name, params object[] parameters)
      {
        return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
      }
      #endregion

      #region Run
      protected override bool Run()
      {
        ClearTimedDrawings();

        // Returns whether a link pointed to an object that no longer resolves; the arrows for the
        // other links are still drawn.
        bool hasMissingObject = Target.TombObjectComponent.TombObjectData.DrawLinksFromTriggersVersion1();
        if (hasMissingObject)
        {
          StyledNotification.Format format = new StyledNotification.Format("There is an object linked to from this object that's null!", StyledNotification.NotificationStyle.kDebugAlert);
          StyledNotification.Show(format);
        }

        return true;
      }
      #endregion

      #region Singleton
      public static readonly InteractionDefinition Singleton =
        new Definition();
      #endregion

      #region Definition
      [DoesntRequireTuning]
      sealed class Definition : ActorlessInteractionDefinition<Sim, GameObject, DrawLinksFromTriggersInteraction>
      {
        protected override bool Test(Sim actor, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
          return true;
        }

        protected override string GetInteractionName(Sim actor, GameObject target, InteractionObjectPair iop)
        {
          return LocalizeString("InteractionName");
        }

        public override string[] GetPath(bool isFemale)
        {
          return new string[] { TriggerInteraction.LocalizeTriggerInteractionString("TriggersPathName") };
        }
      }
      #endregion
    }

    /// <summary>
    /// Draws the outgoing links of every object on the target's lot that has a component.
    /// </summary>
    sealed class DrawAllLinksOnLot : ImmediateInteraction<Sim, GameObject>
    {
      #region Localization
      private const string sLocalizationKey = "Gameplay/ObjectComponents/TombObjectComponent/DrawAllLinksOnLot";
      static string LocalizeString(string name, params object[] parameters)
      {
        return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
      }
      #endregion

      #region Run
      protected override bool Run()
      {
        // Cleared once before the loop, because the first drawing version never clears, so the
        // drawings of all objects add up.
        ClearTimedDrawings();

        // The target must be on a lot; objects without a component or with only the placeholder
        // are skipped.
        foreach (GameObject gameObject in Target.LotCurrent.GetObjects<GameObject>())
        {
          if (ComponentIsMissing(gameObject)) continue;
          gameObject.TombObjectComponent.TombObjectData.DrawLinksFromTriggersVersion1();
        }
        return true;
      }
      #endregion

      #region Singleton
      public static readonly InteractionDefinition Singleton =
        new Definition();
      #endregion

      #region Definition
      [DoesntRequireTuning]
      sealed class Definition : ActorlessInteractionDefinition<Sim, GameObject, DrawAllLinksOnLot>
      {
        protected override bool Test(Sim actor, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
          return true;
        }

        protected override string GetInteractionName(Sim actor, GameObject target, InteractionObjectPair iop)
        {
          return LocalizeString("InteractionName");
        }

        public override string[] GetPath(bool isFemale)
        {
          return new string[] { TriggerInteraction.LocalizeTriggerInteractionString("TriggersPathName") };
        }
      }
      #endregion
    }

    /// <summary>
    /// Removes every recorded timed drawing, whichever object made it.
    /// </summary>
    sealed class ClearDrawings : ImmediateInteraction<Sim, GameObject>
    {
      #region Localization
      private const string sLocalizationKey = "Gameplay/ObjectComponents/TombObjectComponent/ClearDrawings";
      static string LocalizeString(string name, params object[] parameters)
      {
        return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
      }
      #endregion

      #region Run
      protected override bool Run()
      {
        ClearTimedDrawings();

        return true;
      }
      #endregion

      #region Singleton
      public static readonly InteractionDefinition Singleton =
        new Definition();
      #endregion

      #region Definition
      [DoesntRequireTuning]
      sealed class Definition : ActorlessInteractionDefinition<Sim, GameObject, ClearDrawings>
      {
        protected override bool Test(Sim actor, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
          return true;
        }

        protected override string GetInteractionName(Sim actor, GameObject target, InteractionObjectPair iop)
        {
          return LocalizeString("InteractionName");
        }

        public override string[] GetPath(bool isFemale)
        {
          return new string[] { TriggerInteraction.LocalizeTriggerInteractionString("TriggersPathName") };
        }
      }
      #endregion
    }

    /// <summary>
    /// Prunes links to objects that no longer exist from every object on the target's lot.
    /// </summary>
    sealed class ClearDeletedReferencesOnLotInteraction : ImmediateInteraction<Sim, GameObject>
    {
      #region Localization
      private const string sLocalizationKey = "Gameplay/ObjectComponents/TombObjectComponent/ClearDeletedReferencesOnLotInteraction";
      static string LocalizeString(string name, params object[] parameters)
      {
        return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
      }
      #endregion

      #region Run
      protected override bool Run()
      {
        // Uses ClearDeletedReferencesOnLot, which removes only unresolved ids, not links to
        // objects on other lots.
        ClearDeletedReferencesOnLot(Target.LotCurrent);

        return true;
      }
      #endregion

      #region Singleton
      public static readonly InteractionDefinition Singleton =
        new Definition();
      #endregion

      #region Definition
      [DoesntRequireTuning]
      sealed class Definition : ActorlessInteractionDefinition<Sim, GameObject, ClearDeletedReferencesOnLotInteraction>
      {
        protected override bool Test(Sim actor, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
          return true;
        }

        protected override string GetInteractionName(Sim actor, GameObject target, InteractionObjectPair iop)
        {
          return LocalizeString("InteractionName");
        }

        public override string[] GetPath(bool isFemale)
        {
          return new string[] { TriggerInteraction.LocalizeTriggerInteractionString("TriggersPathName") };
        }
      }
      #endregion
    }

    /// <summary>
    /// Turns the cause-effect visual on or off for one behavior of the target.
    /// </summary>
    sealed class ToggleCauseEffectFXInteraction : ActivatedBehaviorInteraction
    {
      #region Localization
      private const string sLocalizationKey = "Gameplay/ObjectComponents/TombObjectComponent/ToggleCauseEffectFX";
      static string LocalizeString(string name, params object[] parameters)
      {
        return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
      }
      #endregion

      #region Run
      protected override bool Run()
      {
        Target.TombObjectComponent.TombObjectData.ToggleCauseEffectFX(
          (InteractionDefinition as Definition).ActivatedBehavior);
        return true;
      }
      #endregion

      #region Singleton
      public static readonly InteractionDefinition Singleton =
        new Definition();
      #endregion

      #region Definition
      [DoesntRequireTuning]
      sealed class Definition : ActivatedBehaviorDefinition<ToggleCauseEffectFXInteraction>
      {
        /// <summary>
        /// The name shows the action the click would take: a behavior with the effect on offers
        /// "TurnOffFX", one with it off offers "TurnOnFX".
        /// </summary>
        protected override string GetInteractionName(Sim actor, GameObject target, InteractionObjectPair iop)
        {
          string localizationKey = target.TombObjectComponent.TombObjectData.mActivatedBehaviors[ActivatedBehavior].PlayCauseEffectFX ?
            "TurnOffFX" : "TurnOnFX";
          return LocalizeString(localizationKey);
        }

        protected override void AddInteractions(InteractionObjectPair iop, Sim actor, GameObject target, List<InteractionObjectPair> results)
        {
          foreach (KeyValuePair<ActivatedBehavior, ActivatedBehaviorInfo> activatedBehaviorInfo in target.TombObjectComponent.TombObjectData.mActivatedBehaviors)
          {
            Definition definition = new Definition();
            definition.ActivatedBehavior = activatedBehaviorInfo.Key;
            InteractionObjectPair interaction = new InteractionObjectPair(definition, target);
            results.Add(interaction);
          }
        }
      }
      #endregion
    }

    /// <summary>
    /// Gives an object a dynamic component from the menu.
    /// </summary>
    public sealed class AddTombObjectComponent : ImmediateInteraction<Sim, GameObject>
    {
      #region Localization
      private const string sLocalizationKey = "Gameplay/ObjectComponents/TombObjectData/AddTombObjectComponent";
      static string LocalizeString(string name, params object[] parameters)
      {
        return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
      }
      #endregion

      #region Run
      protected override bool Run()
      {
        Target.AddComponent<TombObjectDynamicComponent>();

        return true;
      }
      #endregion

      #region Singleton
      public static readonly InteractionDefinition Singleton =
        new Definition();
      #endregion

      #region Definition
      [DoesntRequireTuning]
      sealed class Definition : ActorlessInteractionDefinition<Sim, GameObject, AddTombObjectComponent>
      {
        protected override bool Test(Sim actor, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
          // Offered only when the component is exactly the placeholder singleton, not when the
          // object has none at all.
          return target.TombObjectComponent == TombObjectPlaceholderComponent.Singleton;
        }

        protected override string GetInteractionName(Sim actor, GameObject target, InteractionObjectPair iop)
        {
          return LocalizeString("InteractionName");
        }
      }
      #endregion
    }

    /// <summary>
    /// Flips whether sims outside the active household can fire this object's triggers.
    /// </summary>
    public sealed class ToggleUsableByUnselectedSims : ImmediateInteraction<Sim, GameObject>
    {
      #region Localization
      private const string sLocalizationKey = "Gameplay/ObjectComponents/TombObjectData/ToggleUsableByUnselectedSims";
      static string LocalizeString(string name, params object[] parameters)
      {
        return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
      }
      #endregion

      #region Run
      protected override bool Run()
      {
        // Changes the flag directly, without raising the change event.
        Target.TombObjectComponent.TombObjectData.mTriggersActivatableByNPCs = 
          !Target.TombObjectComponent.TombObjectData.mTriggersActivatableByNPCs;

        return true;
      }
      #endregion

      #region Singleton
      public static readonly InteractionDefinition Singleton =
        new Definition();
      #endregion

      #region Definition
      [DoesntRequireTuning]
      sealed class Definition : ActorlessInteractionDefinition<Sim, GameObject, ToggleUsableByUnselectedSims>
      {
        protected override bool Test(Sim actor, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
          return true;
        }

        /// <summary>
        /// The name shows the action the click would take: "MakeUsable" while the flag is off,
        /// "MakeUnusable" while it is on.
        /// </summary>
        protected override string GetInteractionName(Sim actor, GameObject target, InteractionObjectPair iop)
        {
          if (!target.TombObjectComponent.TombObjectData.mTriggersActivatableByNPCs)
            return LocalizeString("MakeUsableInteractionName");

          else return LocalizeString("MakeUnusableInteractionName");
        }
      }
      #endregion
    }

    #endregion
  }
}

/*
 * Manages a trash container that counts used trash units against a capacity, switches its geometry
 * between lidded, full and empty looks, and drives the animation state machine for sims using it.
 * The TrashUnitsUsed setter is where the count changes at runtime: it stores the value only for
 * finite capacity on a residential, non-houseboat lot, and it always refreshes the geometry
 * through SetGeoStates. Subclasses supply the full and empty looks through SetStateFull and
 * SetStateEmpty. Static helpers route a sim to a can or pick the closest can, skipping cans that
 * are in use, full or broken. The unit count is written to and read back from exported content
 * under a single property key.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Objects.Miscellaneous
{
    public abstract class Trashcan : GameObject, IAcceptsGarbage, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent, IHandleObjectEnviorenmentEvents, IPetGuardable, IBuildBuyListener
    {
        private const string sLocalizationKey = "Gameplay/Objects/Miscellaneous/Trashcan";

        /// <summary>
        /// With -1 IsCanFull always returns false and the TrashUnitsUsed setter ignores writes, so
        /// the count stays where it is.
        /// </summary>
        [Tunable]
        [TunableComment("The amount of trashpile trash units the can can contain.  A value of -1 is infinite capacity.")]
        private static int kTrashUnitCapacity = 10;

        /// <summary>
        /// Property key for the stored unit count; ExportContent and ImportContent pass the same
        /// value as a literal.
        /// </summary>
        private const uint kTrashcanTrashUnits = 3143157243u;

        [Tunable]
        [TunableComment("The number of trash units used by an IThrowayable when live dragged into a trashcan.")]
        private static int kTrashUnitsUsedByLiveDragging = 2;

        [TunableComment("Booby Trap Component Tuning.")]
        [Tunable]
        private static BoobyTrapComponent.BoobyTrapTuning kBoobyTrapTuning = new BoobyTrapComponent.BoobyTrapTuning();

        [TunableComment("Hygiene hit for a sim when trigger the fairy booby trap on the trashcan")]
        [Tunable]
        private static float kHygieneLossFromFairyTrap = 20f;

        /// <summary>
        /// Stored as a negative number, unlike the positive hygiene hit above, so it reads as a
        /// target level rather than an amount taken off.
        /// </summary>
        [Tunable]
        [TunableComment("Range [float]:  -100.0 - -81.0  Description:  The amount of hygiene a fairy Sim will have from failing to set a fairy trap. Must be less than -80 to stick the smelly buff.")]
        private static int kFailedFairyTrapHygieneLoss = -85;

        [TunableComment("Minimum fairy skill level requirement for the fairy booby trap interaction")]
        [Tunable]
        public static int kRequiredFairySkillLevel = 3;

        public VisualEffect mFailedTrapVFX;

        /// <summary>
        /// Set back to true when build/buy mode ends, but only if the ProductVersion.EP9 install
        /// check passes.
        /// </summary>
        public bool CanBeKnockedOverByRaccoon = true;

        /// <summary>
        /// Cleared on reset and by PickUpCan; otherwise changed only through IsTippedOver.
        /// </summary>
        private bool TippedOver;

        /// <summary>
        /// Written through the TrashUnitsUsed setter and directly by ImportContent, which skips the
        /// setter's lot checks.
        /// </summary>
        private int mTrashUnitsUsed;

        public abstract Slot[] RouteEnterSlots
        {
            get;
        }

        /// <summary>
        /// Writes are dropped unless capacity is finite and the can sits on a residential lot that
        /// is not a houseboat. For example, with capacity 10 on a commercial lot, setting 12 leaves
        /// the count unchanged.
        /// </summary>
        public int TrashUnitsUsed
        {
            get
            {
                return mTrashUnitsUsed;
            }
            set
            {
                if (TrashUnitCapacity != -1 && base.LotCurrent.LotType == LotType.Residential && !base.LotCurrent.IsHouseboatLot())
                {
                    mTrashUnitsUsed = value;
                    OnTrashUnitsUsedChanged();
                }
                // Outside the check, so the geometry is refreshed even when the write was ignored.
                SetGeoStates();
            }
        }

        public virtual int TrashUnitCapacity => kTrashUnitCapacity;

        public virtual int TrashUnitsUsedByLiveDragging => kTrashUnitsUsedByLiveDragging;

        public BoobyTrapComponent.BoobyTrapTuning BoobyTrapTuning => kBoobyTrapTuning;

        public float HygieneLossFromFairyTrap => kHygieneLossFromFairyTrap;

        public int FailedFairyTrapHygieneLoss => kFailedFairyTrapHygieneLoss;

        protected virtual string StateMachineName => "trashcan";

        protected virtual string TrashcanActorName => "trashcan";

        public static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString("Gameplay/Objects/Miscellaneous/Trashcan:" + name, parameters);
        }

        public override void OnCreation()
        {
            // Sets the starting look before base creation runs; SetGeoStates does nothing if
            // ObjectId is not yet a valid object.
            SetGeoStates();
            base.OnCreation();
        }

        public override void OnStartup()
        {
            AddInteraction(Sim.FreakOutAtObject.Singleton);
            base.OnStartup();
        }

        /// <summary>
        /// Cans with a lid always show the closed FullTrashCan geometry whatever their fill. Only
        /// lidless cans switch between the subclass full and empty looks.
        /// </summary>
        public void SetGeoStates()
        {
            if (Sims3.SimIFace.Objects.IsValid(ObjectId))
            {
                if (HasLid())
                {
                    SetGeometryState("FullTrashCan");
                }
                else if (IsCanFull())
                {
                    SetStateFull();
                }
                else
                {
                    SetStateEmpty();
                }
            }
        }

        /// <summary>
        /// Fullness is checked before the units are added, so with capacity 10 a can at 9 still
        /// accepts a drop and rises to 11.
        /// </summary>
        public override bool HandToolAllowDragDrop(IGameObject objectToDrop)
        {
            if (IsCanFull())
            {
                return false;
            }
            return objectToDrop is IThrowAwayable;
        }

        /// <summary>
        /// Charges the units first, then takes the top dragged object and destroys it. From 8 used,
        /// one drop gives 10, and the next drop is refused.
        /// </summary>
        public override void OnHandToolDragDrop()
        {
            TrashUnitsUsed += TrashUnitsUsedByLiveDragging;
            IGameObject obj = LiveDragHelperModel.Singleton.ConsumeDraggedObjectsTopObject(true);
            ((IScriptObject)obj).Destroy();
        }

        protected override void DoReset(ResetInformation resetInformation)
        {
            // Clears the tipped flag so a reset can doesn't keep a tipped pose that no running
            // animation will ever clear.
            TippedOver = false;
            base.DoReset(resetInformation);
        }

        public void OnEnterBuildBuyMode()
        {
        }

        public void OnExitBuildBuyMode()
        {
            if (GameUtils.IsInstalled(ProductVersion.EP9))
            {
                CanBeKnockedOverByRaccoon = true;
            }
        }

        public bool IsTippedOver
        {
            get
            {
                return TippedOver;
            }
            set
            {
                TippedOver = value;
            }
        }

        /// <summary>
        /// Handler for an animation event that swaps to the lidless BinOnly geometry.
        /// </summary>
        public void EventCallbackRemoveLid(StateMachineClient sender, IEvent evt)
        {
            SetGeometryState("BinOnly");
        }

        /// <summary>
        /// PickUpCan registers this for script event 104 to put the closed-can geometry back.
        /// </summary>
        public void EventCallbackAddLid(StateMachineClient sender, IEvent evt)
        {
            SetGeometryState("FullTrashCan");
        }

        /// <summary>
        /// The sim routes first. When checkInUse is true, reaching the slot counts as success only
        /// if the can is free afterwards, so the sim may still walk to a busy can.
        /// </summary>
        public static bool RouteToCan(Sim sim, IAcceptsGarbage can, bool checkInUse)
        {
            int slotid;
            return sim.RouteToSlot(can, can.RouteEnterSlots, out slotid) && (!checkInUse || !can.InUse);
        }

        public virtual bool RouteToCan(Sim sim, bool checkInUse)
        {
            return RouteToCan(sim, this, checkInUse);
        }

        /// <summary>
        /// Each candidate goes on the ignore list, so every pass asks for the next closest can of
        /// this type. The sim actually routes to each one in turn, and any routing failure returns
        /// null at once. The result is the first can found free on arrival, or null when no cans
        /// are left.
        /// </summary>
        public static TrashCanType RouteToBestTrashCan<TrashCanType>(Sim sim) where TrashCanType : Trashcan
        {
            List<TrashCanType> ignoreList = new List<TrashCanType>();
            TrashCanType val = null;
            bool flag = false;
            do
            {
                val = GlobalFunctions.GetClosestObject<TrashCanType>(sim, false, true, ignoreList, null);
                if ((object)val != null)
                {
                    ignoreList.Add(val);
                    if (!val.RouteToCan(sim, false))
                    {
                        return null;
                    }
                    if (!val.InUse)
                    {
                        flag = true;
                    }
                }
            }
            while (!flag && (object)val != null);
            return val;
        }

        /// <summary>
        /// Does no routing. It skips full cans and broken repairable ones, and adds them to the
        /// caller's ignoreList, which the caller sees changed. Returns null when no can qualifies.
        /// </summary>
        public static Trashcan FindBestTrashCan(Sim sim, List<Trashcan> ignoreList)
        {
            Trashcan val = null;
            bool flag = false;
            do
            {
                val = GlobalFunctions.GetClosestObject<Trashcan>(sim, false, true, ignoreList, null);
                if (val == null)
                {
                    flag = true;
                    break;
                }
                if (!val.IsCanFull() && (val.Repairable == null || !val.Repairable.Broken))
                {
                    flag = true;
                }
                else
                {
                    ignoreList.Add(val);
                }
            }
            while (!flag && val != null);
            return val;
        }

        public static StateMachineClient GetStateMachine(Sim s, IAcceptsGarbage can, string stateMachineName, string trashcanActorName, bool enterBroken)
        {
            StateMachineClient stateMachineClient = StateMachineClient.Acquire(s, stateMachineName);
            // Parameters and actors must be set before EnterState so the chosen entry branch
            // matches the lid and indoor type of this can. The sim is bound as actor "x".
            stateMachineClient.SetParameter("hasLid", can.HasLid());
            stateMachineClient.SetParameter("isIndoor", can is TrashcanIndoor);
            stateMachineClient.SetActor("x", s);
            stateMachineClient.SetActor(trashcanActorName, can);
            if (enterBroken)
            {
                stateMachineClient.EnterState("x", "EnterBroken");
            }
            else
            {
                stateMachineClient.EnterState("x", "Enter");
            }
            return stateMachineClient;
        }

        /// <summary>
        /// Passes the overridable state machine and actor names, so subclasses can use a different
        /// animation set.
        /// </summary>
        public StateMachineClient GetStateMachine(Sim s, bool enterBroken)
        {
            return GetStateMachine(s, this, StateMachineName, TrashcanActorName, enterBroken);
        }

        public void PickUpCan(Sim sim, StateMachineClient smc)
        {
            // The handler is registered before the PickUp request so it is in place when that
            // animation raises event 104. The tipped flag is then cleared straight away, without
            // waiting for the animation.
            smc.AddOneShotScriptEventHandler(104u, EventCallbackAddLid);
            smc.RequestState("x", "PickUp");
            TippedOver = false;
        }

        /// <summary>
        /// Free space is capacity minus used, and zero or less means full. With capacity 10, a
        /// count of 10 gives 0 and one of 12 gives -2, so both are full.
        /// </summary>
        public virtual bool IsCanFull()
        {
            if (TrashUnitCapacity == -1)
            {
                return false;
            }
            int trashUnitsUsed = TrashUnitsUsed;
            return TrashUnitCapacity - trashUnitsUsed <= 0;
        }

        public bool HasLid()
        {
            // Only TrashcanOutside cans have a lid.
            return this is TrashcanOutside;
        }

        /// <summary>
        /// Only in the future world is a lid prop created off-world and bound as the "trashcanLid"
        /// prop actor. Elsewhere InvalidObjectGuid is returned, and callers get back whichever guid
        /// applies.
        /// </summary>
        public ObjectGuid SetupLidProp(StateMachineClient smc)
        {
            ObjectGuid invalidObjectGuid = ObjectGuid.InvalidObjectGuid;
            if (GameUtils.IsFutureWorld())
            {
                invalidObjectGuid = GlobalFunctions.CreateProp("accessoryTrashcanOutdoorFutureLid", ProductVersion.BaseGame, Vector3.OutOfWorld, 0, Vector3.UnitZ);
                smc.SetPropActor("trashcanLid", invalidObjectGuid);
            }
            return invalidObjectGuid;
        }

        public static bool IsTrashCanOnLot(Lot lot)
        {
            // Any Trashcan subclass on the lot counts.
            return lot.GetObjects<Trashcan>().Length > 0;
        }

        /// <summary>
        /// Called only after the setter has actually stored a new count.
        /// </summary>
        protected virtual void OnTrashUnitsUsedChanged()
        {
        }

        public virtual void SetStateEmpty()
        {
        }

        public virtual void SetStateFull()
        {
        }

        /// <summary>
        /// Default for cans that never break.
        /// </summary>
        public virtual bool CheckForBreakage(Sim sim)
        {
            return false;
        }

        /// <summary>
        /// Default refuses emptying. Subclasses that can be emptied override it and may set the
        /// tooltip callback.
        /// </summary>
        public virtual bool CanBeEmptiedNowBySim(Sim s, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return false;
        }

        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            bool result = base.ExportContent(resKeyTable, objIdTable, writer);
            // Written after the base export, under the same key ImportContent reads.
            writer.WriteInt32(3143157243u, mTrashUnitsUsed);
            return result;
        }

        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            bool result = base.ImportContent(resKeyTable, objIdTable, reader);
            // A missing key gives 0. The value goes straight into the field without the setter's
            // lot checks, and the geometry is refreshed after it.
            reader.ReadInt32(3143157243u, out mTrashUnitsUsed, 0);
            SetGeoStates();
            return result;
        }

        public void SendEventIfNeeded(Sim sim)
        {
            // Only a full can raises the event for the sim who saw it.
            if (IsCanFull())
            {
                EventTracker.SendEvent(EventTypeId.kSawFullTrashCan, sim, this);
            }
        }
    }
}

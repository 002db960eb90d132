/*
 * Keeps one world object that marks the selected sim and moves it between sims as the selection
 * changes. Startup creates the object out of world, and its OnStartup records the instance as the
 * static singleton and attaches a visual effect. Shutdown clears the selection, unhooks the
 * destruction handler and destroys the object. SelectActor and ForceSelectActor both go through
 * DoSelectActor, which swaps MP3 muting, parents the object through ParentTo, shows or hides it,
 * and calls CheckForChangeInActiveHousehold. That method compares the new household with the
 * persisted sCurrentNonNullHousehold, so hand-off work runs only on a real change or a forced
 * call.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using sv3 = Sims3.Gameplay.Situations.Party;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.CelebritySystem;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay;
using Sims3.Gameplay.Socializing;

namespace Sims3.Gameplay.Core
{
    public class PlumbBob : GameObject, INotHauntable, ICanExistNotOnLot, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
    {
        /// <summary>
        /// Fills sPlumbbobOffsets with one age-keyed table per species. Dog, LittleDog and Cat
        /// share a single dictionary instance, so editing an entry for one changes all three; Horse
        /// gets its own. Human ages from Teen up share one offset, while Baby and Toddler use
        /// different heights and Toddler uses a different slot. Pet tables hold only Child, Adult
        /// and Elder, so any other pet age falls back to the human adult entry in ParentTo.
        /// </summary>
        static PlumbBob()
        {
            // Humans: per-age slot / offset
            Dictionary<CASAgeGenderFlags, SlotOffset> youngAdultUpSlotOffset = new Dictionary<CASAgeGenderFlags, SlotOffset>();
            youngAdultUpSlotOffset.Add(CASAgeGenderFlags.Baby,       new SlotOffset(Sim.ContainmentSlots.RightCarry, new Vector3(0.000f, 0.916f, 0.000f)));
            youngAdultUpSlotOffset.Add(CASAgeGenderFlags.Toddler,    new SlotOffset(Sim.ContainmentSlots.Spine0,     new Vector3(0.000f, 1.176f, 0.000f)));
            youngAdultUpSlotOffset.Add(CASAgeGenderFlags.Child,      new SlotOffset(Sim.ContainmentSlots.RightCarry, new Vector3(0.066f, 1.402f, -0.088f)));
            youngAdultUpSlotOffset.Add(CASAgeGenderFlags.Teen,       new SlotOffset(Sim.ContainmentSlots.RightCarry, new Vector3(0.097f, 1.580f, -0.113f)));
            youngAdultUpSlotOffset.Add(CASAgeGenderFlags.YoungAdult, new SlotOffset(Sim.ContainmentSlots.RightCarry, new Vector3(0.097f, 1.580f, -0.113f)));
            youngAdultUpSlotOffset.Add(CASAgeGenderFlags.Adult,      new SlotOffset(Sim.ContainmentSlots.RightCarry, new Vector3(0.097f, 1.580f, -0.113f)));
            youngAdultUpSlotOffset.Add(CASAgeGenderFlags.Elder,      new SlotOffset(Sim.ContainmentSlots.RightCarry, new Vector3(0.097f, 1.580f, -0.113f)));
            PlumbBob.sPlumbbobOffsets.Add(CASAgeGenderFlags.Human, youngAdultUpSlotOffset);

            // Pets = Plumbob Slot
            Dictionary<CASAgeGenderFlags, SlotOffset> petOffset = new Dictionary<CASAgeGenderFlags, SlotOffset>();
            petOffset.Add(CASAgeGenderFlags.Child, new SlotOffset(Sim.ContainmentSlots.PlumbBobSlot, new Vector3(0f, 1.2f, 0f)));
            petOffset.Add(CASAgeGenderFlags.Adult, new SlotOffset(Sim.ContainmentSlots.PlumbBobSlot, new Vector3(0f, 1.0f, 0f)));
            petOffset.Add(CASAgeGenderFlags.Elder, new SlotOffset(Sim.ContainmentSlots.PlumbBobSlot, new Vector3(0f, 1.0f, 0f)));
            PlumbBob.sPlumbbobOffsets.Add(CASAgeGenderFlags.Dog, petOffset); // Dog
            PlumbBob.sPlumbbobOffsets.Add(CASAgeGenderFlags.LittleDog, petOffset); // LittleDog
            PlumbBob.sPlumbbobOffsets.Add(CASAgeGenderFlags.Cat, petOffset); // Cat
            petOffset = new Dictionary<CASAgeGenderFlags, SlotOffset>();
            petOffset.Add(CASAgeGenderFlags.Child, new SlotOffset(Sim.ContainmentSlots.PlumbBobSlot, new Vector3(0f, 1.0f, 0f)));
            petOffset.Add(CASAgeGenderFlags.Adult, new SlotOffset(Sim.ContainmentSlots.PlumbBobSlot, new Vector3(0f, 1.0f, 0f)));
            petOffset.Add(CASAgeGenderFlags.Elder, new SlotOffset(Sim.ContainmentSlots.PlumbBobSlot, new Vector3(0f, 1.0f, 0f)));
            PlumbBob.sPlumbbobOffsets.Add(CASAgeGenderFlags.Horse, petOffset); // Horse
        }

        #region Overrides of GameObject

        protected override bool UsableByCommonInteractions
        {
            get
            {
                return false;
            }
        }
        #endregion


        #region Overrides of GameObject

        /// <summary>
        /// Publishes this instance as sSingleton before anything else. The effect is created and
        /// started only if none exists yet, but it is parented to the fixed slot on every call. The
        /// object is then marked never-fade before the base startup runs.
        /// </summary>
        public override void OnStartup()
        {
            PlumbBob.sSingleton = this;

            if (mVfx == null)
            {
                mVfx = VisualEffect.Create("Plumbbob");
                mVfx.Start();
            }

            mVfx.ParentTo(this, (Slot) 831137836);

            Animation.DisableForceDiscontinuousOnParenting(PlumbBob.sSingleton.ObjectId);
            World.ObjectSetNeverFade(this.ObjectId, true);
            base.OnStartup();
        }

        /// <summary>
        /// Shared cleanup for Dispose and the finalizer. It releases the effect and clears
        /// sSingleton, so the static accessors then see no object. Finalization is suppressed only
        /// on the explicit path, because the finalizer passes true.
        /// </summary>
        private void Dispose(bool fromDtor)
        {
            if (mVfx != null)
            {
                mVfx.Dispose();
                mVfx = null;
            }

            PlumbBob.sSingleton = null;
            if (!fromDtor)
            {
                GC.SuppressFinalize(this);
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            Dispose(false);
        }

        ~PlumbBob()
        {
            Dispose(true);
        }

        public override bool AddToLot()
        {
            return false;
        }

        public override void Destroy()
        {
        }
        #endregion

        public static PlumbBob Singleton
        {
            get
            {
                return PlumbBob.sSingleton;
            }
        }

        /// <summary>
        /// Returns null when no singleton exists instead of reading the field.
        /// </summary>
        public static Sim SelectedActor
        {
            get
            {
                if (PlumbBob.sSingleton == null)
                {
                    return null;
                }
                else
                {
                    return PlumbBob.sSingleton.mSelectedActor;
                }
            }
        }

        public static VisualEffect Vfx
        {
            get
            {
                return PlumbBob.sSingleton.mVfx;
            }
        }

        public static bool SelectActor(Sim actor)
        {
            return DoSelectActor(actor, false);
        }


        public static bool ForceSelectActor(Sim actor)
        {
            return DoSelectActor(actor, true);
        }

        /// <summary>
        /// A null actor clears the selection. Non-forced calls refuse sims whose IsSelectable is
        /// false. Force skips that check and also makes CheckForChangeInActiveHousehold run its
        /// hand-off even when the household is unchanged. False comes from a missing singleton or
        /// the selectability check. Anything thrown after those checks is caught, and true is
        /// returned.
        /// </summary>
        private static bool DoSelectActor(Sim actor, bool force)
        {      
            try
            {
                if (PlumbBob.sSingleton == null)
                {
                    return false;
                }

                if (actor != null && !force && !actor.IsSelectable)
                {
                    return false;
                }

                // sim holds the previous selection. Its MP3 playback is muted before the new
                // actor's is unmuted. It is also compared with actor below, so the per-switch work
                // is skipped when the same sim is selected again.
                Sim sim = PlumbBob.sSingleton.mSelectedActor;
                if (sim != null && sim.Inventory != null)
                {
                    sim.Inventory.MuteMP3();
                }

                if (actor != null && actor.Inventory != null)
                {
                    actor.Inventory.UnmuteMP3();
                }

                if (actor != null)
                {
                    if (!force && !actor.IsSelectable)
                    {
                        return false;
                    }

					// When the sim is outside the active household, its household's sims are
					// marked protected before it becomes selected.
					if (actor.Household != Household.ActiveHousehold)
					{
						actor.Household.MarkSimsAsProtected();
					}

                    // The selection is stored even when the sim is not in the world. In that case
                    // b stays false and the marker is hidden.
                    PlumbBob.sSingleton.mSelectedActor = actor;
                    bool b = false;
                    if (actor.InWorld)
                    {
                        b = PlumbBob.ParentTo(actor);

                        // Runs only on a real switch. The cursed screen effect follows the new
                        // sim's curse stage, or stage 0 without the buff. Celebrity impress meters
                        // of the household's conversation partners are hidden. The meter is shown
                        // again if the new sim's current interaction is an impress interaction.
                        if (sim != actor)
                        {
                            BuffMummysCurse.BuffInstanceMummysCurse buff = actor.BuffManager.GetElement(BuffNames.MummysCurse) as BuffMummysCurse.BuffInstanceMummysCurse;
                            if (buff != null)
                            {
                                BuffMummysCurse.SetCursedScreenFX(buff.CurseStage, false);
                            }
                            else
                            {
                                BuffMummysCurse.SetCursedScreenFX(0, false);
                            }

                            foreach (Sim sim2 in actor.Household.Sims)
                            {
                                Conversation conversation = sim2.Conversation;
                                if (conversation != null)
                                {
                                    ICollection<Sim> members = conversation.Members;
                                    foreach (Sim member in members)
                                    {
                                        if (member != actor && (member.ProgressMeter as CelebrityImpressProgressMeter != null))
                                        {
                                            ProgressMeter.HideProgressMeter(member, false);
                                        }
                                    }
                                }
                            }

                            InteractionInstance interaction = actor.InteractionQueue.GetCurrentInteraction();
                            if (interaction is ICelebrityImpressInteraction)
                            {
                                Sim simTarget = interaction.Target as Sim;
                                CelebrityManager.ShowImpressProgressMeterIfNecessary(actor, simTarget);
                            }
                        }
                    }
                    if (b)
                    {
                        World.AddObjectToScene(PlumbBob.sSingleton.ObjectId);
                        PlumbBob.ShowPlumbBob();
                    }
                    else
                    {
                        PlumbBob.HidePlumbBob();
                    }

                    // These steps run for every non-null selection, including a reselect of the
                    // same sim: the cutaway focus moves to the sim, and the household check is
                    // made.
                    World.SetWallCutawayFocusPos(actor.Position);
                    PlumbBob.CheckForChangeInActiveHousehold(actor.Household, force);

                    PieMenu.ClearInteractions();

                    EventTracker.SendEvent(EventTypeId.kEventSimSelected, actor, sim);
                }
                else
                {
                    // Clearing the selection also detaches the marker from its slot and removes it
                    // from any lot it is on. The household check then receives null, which it
                    // ignores, so sCurrentNonNullHousehold keeps the last household.
                    PlumbBob.sSingleton.mSelectedActor = null;
                    PlumbBob.HidePlumbBob();
                    Slots.DetachFromSlot(PlumbBob.sSingleton.ObjectId);
                    if (PlumbBob.sSingleton.LotCurrent != null)
                    {
                        PlumbBob.sSingleton.LotCurrent.RemoveObjectFromLot(PlumbBob.sSingleton.ObjectId, false);
                    }
                    PlumbBob.CheckForChangeInActiveHousehold(null, force);

                    PieMenu.ClearInteractions();

                    EventTracker.SendEvent(EventTypeId.kEventSimSelected, null, sim);
                }

                // The plumbbob colour is refreshed only when a different, non-null sim becomes
                // selected.
                if (sim != actor && actor != null)
                {
                    actor.MoodManager.UpdatePlumbbobColor();
                }
            }
            catch (Exception)
            {
            }
            return true;
        }

        public static void Reparent()
        {
            PlumbBob.ParentTo(PlumbBob.SelectedActor);
        }

        /// <summary>
        /// Chooses a slot and offset by species and then by age. Species None is treated as Human.
        /// An unknown species, or an age with no entry, uses the human adult entry. For example, a
        /// Horse of age Teen has no entry in the horse table, so it gets RightCarry with (0.097,
        /// 1.580, -0.113). A posture or current interaction that claims parenting does the
        /// parenting instead, and its result is returned; the posture is checked first. A null
        /// actor gives false.
        /// </summary>
        private static bool ParentTo(Sim actor)
        {
            if (actor != null)
            {
                PlumbBob.SlotOffset value;
                SimDescription simDescription = actor.SimDescription;

                CASAgeGenderFlags species = simDescription.Species;
                if (species == CASAgeGenderFlags.None)
                {
                    species = CASAgeGenderFlags.Human;
                }

                Dictionary<CASAgeGenderFlags, PlumbBob.SlotOffset> slotOffsetForSimAge;
                if (PlumbBob.sPlumbbobOffsets.TryGetValue(species, out slotOffsetForSimAge))
                {
                    if (!slotOffsetForSimAge.TryGetValue(simDescription.Age, out value))
                    {
                        value = PlumbBob.sPlumbbobOffsets[CASAgeGenderFlags.Human][CASAgeGenderFlags.Adult];
                    }
                }
                else
                {
                    value = PlumbBob.sPlumbbobOffsets[CASAgeGenderFlags.Human][CASAgeGenderFlags.Adult];
                }

				if ( actor.Posture.OverridePlumbBob )
				{
					return actor.Posture.ParentPlumbBob(PlumbBob.sSingleton, value.Slot, value.Offset);
				}

				IOverridePlumbobParenting interaction = actor.CurrentInteraction as IOverridePlumbobParenting;
				if (interaction != null && interaction.OverridePlumbBob)
				{
					return interaction.ParentPlumbBob(PlumbBob.sSingleton);
				}

                // value is a local struct copy, so passing Offset by ref cannot change the stored
                // table. The same offset is given for both ref arguments.
                TransformParentingReturnCode transformParentingReturnCode = Slots.AttachToSlot(PlumbBob.sSingleton.ObjectId, actor.ObjectId, (uint)value.Slot, false, ref value.Offset, ref value.Offset, 0f);

                return Slots.IsSuccess(transformParentingReturnCode);
            }

            return false;
        }


        /// <summary>
        /// Does nothing for a null household. Otherwise the hand-off runs when the household
        /// differs from sCurrentNonNullHousehold or bForce is set. A forced call with the same
        /// household repeats only the new-household side and the event: selectable sims, lot
        /// selected, neighbours, tomb rooms and the ProductVersion.EP5 adoption step. It skips the
        /// old-household teardown, ingredients, holiday lights and the free-vacation trigger.
        /// </summary>
        private static void CheckForChangeInActiveHousehold(Household newHousehold, bool bForce)
        {
            if (newHousehold != null)
            {
                if (sCurrentNonNullHousehold != newHousehold || bForce)
                {
                    // The old home lot is read once up front, because both the teardown branch and
                    // the holiday-light step below need it.
                    Lot lotCurrentOldHousehold = null;

                    if (sCurrentNonNullHousehold != null)
                    {
                        lotCurrentOldHousehold = sCurrentNonNullHousehold.LotHome;
                    }

                    if (sCurrentNonNullHousehold != null && sCurrentNonNullHousehold != newHousehold)
                    {
                        Autonomy.Situation.OnActiveHouseholdChanged(sCurrentNonNullHousehold,
                                                                          newHousehold);
                        sv3.CancelAllHouseParties(sCurrentNonNullHousehold.LotHome);
                        sCurrentNonNullHousehold.ResetSocialWorkerTrigger();

                        // The old household's actors become unselectable before its home lot is
                        // unselected.
                        foreach (Sim actor in sCurrentNonNullHousehold.AllActors)
                        {
                            actor.OnBecameUnselectable();
                        }

                        if (lotCurrentOldHousehold != null)
                        {
                            lotCurrentOldHousehold.OnBecameUnselected();
                        }

                        sCurrentNonNullHousehold.ResetParentVacationsTrigger();
                    }
                    if (newHousehold != null)
                    {
                        foreach (Sim sim in newHousehold.AllActors)
                        {
                            // NPC roommates are left out, so they do not become selectable along
                            // with the rest of the household.
                            if (!Household.RoommateManager.IsNPCRoommate(sim))
                            {
                                sim.OnBecameSelectable();
                            }
                        }

                        if (sCurrentNonNullHousehold != newHousehold)
                        {
                            if (lotCurrentOldHousehold != null)
                            {
                                lotCurrentOldHousehold.TryTurnOffHolidayHouseLights();
                            }

                            newHousehold.GiveIngredients();
                        }

                        if (newHousehold.LotHome != null)
                        {
                            newHousehold.LotHome.OnBecameSelected();
                        }

                        Lot.UpdatePlayerNeighbors();
                        TombRoomManager.OnChangeHousehold(newHousehold);
                        if (sCurrentNonNullHousehold != newHousehold)
                        {
                            newHousehold.SetParentFreeVacationTrigger(false, false);
                        }

                        if (GameUtils.IsInstalled(ProductVersion.EP5))
                        {
                            Sims3.Gameplay.PetSystems.PetAdoption.RemoveNeighborAdoptionOnHousehold(newHousehold.LotHome);
                        }
                    }

                    // The household-selected event goes out on every change or forced call, after
                    // all the hand-off steps.
                    EventTracker.SendEvent(new HouseholdUpdateEvent(EventTypeId.kHouseholdSelected, newHousehold));
                }
                // moved this statement down here so that when the lot current is set during the above if 
                // statement, the logic that preceeds it can correctly find the old active household.
                sCurrentNonNullHousehold = newHousehold;
            }
        }

        public static bool IsInWorld()
        {
            return PlumbBob.sSingleton != null && PlumbBob.sSingleton.InWorld;
        }
        /// <summary>
        /// Does nothing while the cheat flag that hides headline effects is set. Otherwise it adds
        /// the object to the world and updates the world mood state with true. HidePlumbBob mirrors
        /// this with false and ignores the cheat flag.
        /// </summary>
        public static void ShowPlumbBob()
        {
            if (Cheats.sHeadlineEffectsHidden)
            {
                return;
            }
            if (PlumbBob.sSingleton != null)
            {
                PlumbBob.sSingleton.AddToWorld();
                World.UpdateMoodState(0u, true, -1f, -1f, -1f, 0);
            }
        }
        public static void HidePlumbBob()
        {
            if (PlumbBob.sSingleton != null)
            {
                PlumbBob.sSingleton.RemoveFromWorld();
                World.UpdateMoodState(0u, false, -1f, -1f, -1f, 0);
            }
        }

        /// <summary>
        /// Creates the object if it is absent; its OnStartup then sets sSingleton. A game loaded
        /// from a world file starts with no selection. Otherwise, when the kept selection is a pet
        /// and the ProductVersion.EP5 check fails, SelectActor is tried once, on the first sim
        /// enumerated in that household. The destruction handler is hooked last and is unhooked in
        /// Shutdown.
        /// </summary>
        public static void Startup()
        {
            if (PlumbBob.sSingleton == null)
            {
                GlobalFunctions.CreateObjectOutOfWorld("PlumbBob");
            }
 
            if (Gameflow.sGameLoadedFromWorldFile)
            {
                ForceSelectActor(null);
            }
            else
            {
				Sim sim = PlumbBob.SelectedActor;
				if ((sim != null) && sim.IsPet && !GameUtils.IsInstalled(ProductVersion.EP5))
				{
					Household household = sim.Household;
					if (household != null)
					{
						foreach (Sim sim2 in household.Sims)
						{
							PlumbBob.SelectActor(sim2);
							break;
						}
					}
				}
            }
            World.OnObjectPendingDestructionEventHandler += new EventHandler(PlumbBob.OnObjectPendingDestruction);
        }

        /// <summary>
        /// When the selected sim is about to be destroyed, the next sim is selected. If the
        /// selection still points at the dying object after that, it is cleared, which hides and
        /// detaches the marker.
        /// </summary>
        private static void OnObjectPendingDestruction(object sender, EventArgs e)
        {
            World.OnObjectPendingDestructionEventArgs onObjectPendingDestructionEventArgs = e as World.OnObjectPendingDestructionEventArgs;
            if (onObjectPendingDestructionEventArgs != null && PlumbBob.sSingleton != null && PlumbBob.sSingleton.mSelectedActor != null &&
            onObjectPendingDestructionEventArgs.ObjectId == PlumbBob.sSingleton.mSelectedActor.ObjectId)
            {
                LotManager.SelectNextSim();
                if (PlumbBob.sSingleton.mSelectedActor != null && onObjectPendingDestructionEventArgs.ObjectId == PlumbBob.sSingleton.mSelectedActor.ObjectId)
                {
                    PlumbBob.SelectActor(null);
                }
            }
        }

        public override void SetOwnerLot(Lot lot)
        {
        }

        /// <summary>
        /// Clears the selection first, which hides and detaches the marker. It then removes the
        /// handler and destroys the object. With no singleton, it returns without doing anything.
        /// </summary>
        public static void Shutdown()
        {
            if (PlumbBob.sSingleton == null)
            {
                return;
            }

            ForceSelectActor(null);

            World.OnObjectPendingDestructionEventHandler -= new EventHandler(PlumbBob.OnObjectPendingDestruction);

            World.RemoveObjectFromObjectManager(PlumbBob.sSingleton.ObjectId);
            Simulator.DestroyObject(PlumbBob.sSingleton.ObjectId);
        }
        private static PlumbBob sSingleton;
        private Sim mSelectedActor;
        private static Dictionary<CASAgeGenderFlags, Dictionary<CASAgeGenderFlags, PlumbBob.SlotOffset>> sPlumbbobOffsets  = new Dictionary<CASAgeGenderFlags, Dictionary<CASAgeGenderFlags, PlumbBob.SlotOffset>>();

        private VisualEffect mVfx;

        /// <summary>
        /// Persisted static holding the last non-null household passed to the household check. Null
        /// selections never clear it.
        /// </summary>
        [PersistableStatic]
        private static Household sCurrentNonNullHousehold;

        #region Internal Classes
        /// <summary>
        /// Pairs a containment slot with the local offset that ParentTo attaches the marker at.
        /// </summary>
        private struct SlotOffset
        {
            public Slot Slot;
            public Vector3 Offset;
            public SlotOffset(Slot slot, Vector3 offset)
            {
                this.Slot = slot;
                this.Offset = offset;
            }
        }
        #endregion
    }
}

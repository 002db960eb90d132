/*
 * Builds and shows the context pie menu for a clicked object, then acts on what the player picks.
 * For each interaction, TestAndBringUpPieMenu runs the interaction's test and sends each item to
 * be shown into InitInteractionMenuItems, which files it under its menu path.
 * CreateInteractionMenuItem sets up each leaf's picker, tooltip and icon. The menu tree, the
 * clicked object, the hit data and the inventory-stack flag are kept in static fields, so
 * OnMenuItemSelect and the destruction handler can use them later. Initalize must run before any
 * menu is shown so the selection and highlight events are wired, and Shutdown undoes that work.
 */
using System.Collections;
using System.Collections.Generic;
using System;

using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Abstracts;

using Sims3.UI;
using Sims3.UI.Hud;
using ObjectPicker = Sims3.UI.ObjectPicker;

using ResKey = Sims3.SimIFace.ResourceKey;

namespace Sims3.Gameplay.UI
{
    /////////////////////////////////////////////////////////////////////////////
    //
    internal class PieMenu
    {
        /// <summary>
        /// Set to false to stop CreateSimHead from ever building the head model shown in the menu
        /// centre.
        /// </summary>
        public static bool PieMenuSimHeadEnabled = true;
        /// <summary>
        /// When true, an interaction whose test fails without giving a tooltip is still listed,
        /// greyed out, with its test result text as the tooltip, instead of being left out.
        /// </summary>
        public static bool PieMenuShowFailureReason = false;
        /// <summary>
        /// When true, each item's name gets a shortened form of its definition's type name in
        /// brackets.
        /// </summary>
        public static bool PieMenuShowInteractionTypes = false;
        /// <summary>
        /// Suppresses the head for the next menu only; ClearInteractions sets it back to false.
        /// </summary>
        public static bool HidePieMenuSimHead = false;
        /// <summary>
        /// The head most recently created by CreateSimHead; it is replaced each time a new head is
        /// built.
        /// </summary>
        public static PieMenuSimHead sSimHead = null;

        // This returns TRUE if the test succeeds, FALSE if the menu item should gray out.
        // greyedOutTooltipCallback should be set to an appropriate string for the player if test returns FALSE
        // If test returns TRUE, greyedOutTooltipCallback must be null.
        private delegate bool PieMenuPickerTestDelegate(IActor actor, List<object> selectedObjects, 
            ref GreyedOutTooltipCallback greyedOutTooltipCallback);
        /// <summary>
        /// Localization key for the tooltip shown when a click yields no listed interactions;
        /// objects can supply their own key through IHasNoInteractionsCustomTooltip.
        /// </summary>
        public const string kObjectNotFoundKey = "Gameplay/Abstracts/GameObject:NoInteractions";

        /// <summary>
        /// Hit data from the last menu shown, replayed into the parameters built when an item is
        /// selected.
        /// </summary>
        static GameObjectHit sGameObjectHit = new GameObjectHit();
        /// <summary>
        /// The object the current menu was opened on; OnObjectPendingDestruction closes the menu if
        /// this object is destroyed.
        /// </summary>
        static IGameObject sCreatorObject;
        /// <summary>
        /// The tree of the menu being shown, or null after ClearInteractions.
        /// </summary>
        static MenuTree sMenuTree;
        /// <summary>
        /// The single greyed-out tooltip on screen, if any; while it is non-null, further calls to
        /// ShowGreyedOutTooltip do nothing.
        /// </summary>
        static Sims3.UI.Tooltip mGreyedOutTooltip;
        /// <summary>
        /// Whether the current menu came from a picked inventory stack; it is passed into the
        /// parameters built on selection.
        /// </summary>
        static bool sWasInventoryStackSelected;

        /// <summary>
        /// Wraps GlobalPickerTest and an optional per-definition test into the delegate form
        /// MenuItem expects, capturing the actor so the menu can run the test later as picker rows
        /// are selected.
        /// </summary>
        private static MenuItem.PickerTestDelegate GetPickerTestDelegate(IActor actor,
            PieMenuPickerTestDelegate customTestDelegate)
        {
            return delegate(List<object> selectedObjects,
                ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // The global check runs first; if it fails, the custom test is not consulted and
                // its tooltip stays as the global test set it.
                if (!GlobalPickerTest(actor, selectedObjects, ref greyedOutTooltipCallback))
                {
                    return false;
                }

                // let the object-specific picker-test override the above test if it wants to
                if (customTestDelegate != null)
                {
                    // The custom test can only add a further refusal; it cannot bring back an item
                    // the global test rejected.
                    if (!customTestDelegate(actor, selectedObjects, ref greyedOutTooltipCallback))
                    {
                        return false;
                    }
                }

                // The delegate contract requires a null tooltip on success, so any tooltip a
                // passing test left behind is cleared here.
                greyedOutTooltipCallback = null;
                return true;
            };
        }

        /// <summary>
        /// Refuses a selection that mixes an imaginary friend who is not real with other picked
        /// objects. The check runs only when EP7 is installed. For example, picking such a friend
        /// alone passes, but picking that friend plus one other Sim fails with the localized
        /// InvalidSimPickerSelection tooltip.
        /// </summary>
        private static bool GlobalPickerTest(IActor actor, List<object> selectedObjects, 
            ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            Sim selectedSim = null;
            OccultImaginaryFriend occult = null;
            if (GameUtils.IsInstalled(ProductVersion.EP7))
            {
                foreach (object obj in selectedObjects)
                {
                    // The scan stops at the first picked object that is not a Sim, so objects
                    // after it are not checked.
                    selectedSim = (obj as Sim);
                    if (selectedSim == null)
                    {
                        break;
                    }
                    // sorry for the two nested if's, but that's the cleanest way this looks.
                    if (OccultImaginaryFriend.TryGetOccultFromSim(selectedSim, out occult))
                    {
                        if (!occult.IsReal)
                        {
                            if (selectedObjects.Count > 1)
                            {
                                greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(OccultImaginaryFriend.LocalizeString("InvalidSimPickerSelection", new object[0]));
                                return false;
                            }
                        }
                    }
                }
            }
            // An empty selection, or one with no imaginary friend who is not real, passes.
            return true;
        }

        ///////////////////////////////////////////////////////////////////////////
        //
        public static void Initalize()
        {
            //
            // Initialize event handlers
            //
            World.OnObjectPendingDestructionEventHandler += OnObjectPendingDestruction;
            
            // The HUD menu is loaded before handlers are attached to its selection and highlight
            // events.
            Sims3.UI.Hud.PieMenu.Load();

            Sims3.UI.Hud.PieMenu.MenuItemSelected += OnMenuItemSelect;
            Sims3.UI.Hud.PieMenu.MenuItemHighlighted += OnMenuItemHighlight;
        }

        ///////////////////////////////////////////////////////////////////////////
        //
        public static void Shutdown()
        {
            // Handlers are removed before the HUD menu is unloaded, so no event reaches them
            // during teardown.
            World.OnObjectPendingDestructionEventHandler -= OnObjectPendingDestruction;

            Sims3.UI.Hud.PieMenu.MenuItemSelected -= OnMenuItemSelect;
            Sims3.UI.Hud.PieMenu.MenuItemHighlighted -= OnMenuItemHighlight;

            Sims3.UI.Hud.PieMenu.Unload();

            // Clearing last hides the menu and drops the stored tree and object, so the
            // destruction handler has nothing left to compare against.
            ClearInteractions();
        }

        ///////////////////////////////////////////////////////////////////////////
        //
        public static void TestAndBringUpPieMenu(IGameObject scriptObject, UIMouseEventArgs eventArgs,
            GameObjectHit gameObjectHit, List<InteractionObjectPair> interactions, InteractionMenuTypes menuType)
        {
            // Starts from the generic no-interactions key; an object that supplies a non-empty key
            // of its own replaces it.
            string noInteractionsTextKey = kObjectNotFoundKey;

            // The above message is generically applicable, but this allows the object to give a more personalized
            // message to give to the user in the default case. 
            IHasNoInteractionsCustomTooltip customNoInteractionsTooltip = scriptObject as IHasNoInteractionsCustomTooltip;
            if (customNoInteractionsTooltip != null)
            {
                string tooltipKey = customNoInteractionsTooltip.GetNoInteractionsTooltip();
                if (!String.IsNullOrEmpty(tooltipKey))
                {
                    noInteractionsTextKey = tooltipKey;
                }
            }

            // This entry point never forces a greyed-out tooltip and never treats the click as an
            // inventory stack pick.
            TestAndBringUpPieMenu(scriptObject, eventArgs, gameObjectHit, interactions, menuType,
                noInteractionsTextKey, false, null);
        }
        
        //
        public static void TestAndBringUpPieMenu(IGameObject scriptObject, UIMouseEventArgs eventArgs,
            GameObjectHit gameObjectHit, List<InteractionObjectPair> interactions, InteractionMenuTypes menuType,
            string noInteractionsTextKey, bool wasInventoryStackOfObjectsPicked, GreyedOutTooltipCallback greyedOutTooltipCallbackForced)
        {
            // Every interaction is tested for the active actor; it is read once here, although
            // later checks read Sim.ActiveActor again.
            IActor active = Sim.ActiveActor;

            #region Overrides
            // When the responder suppresses the menu, this returns before the stored tree and
            // object are touched, so state from the previous menu remains.
            if (Responder.Instance.SuppressPieMenu)
            {
                return;
            }
            #endregion Overrides

            // A fresh tree is built on every call, and the old one is dropped.
            sMenuTree = new MenuTree();
            sCreatorObject = scriptObject;

            int numSatisfiedInteractions = 0;
            foreach (InteractionObjectPair iop in interactions)
            {
                // This stays null until the failure-reason branch below sets it, and the lambda it
                // may receive captures this pass's own result.
                GreyedOutTooltipCallback callback = null;

                // Each pair is tested with the same user-directed priority and flags that
                // OnMenuItemSelect will later use to create the instance, so the test sees the
                // same conditions as the run.
                InteractionInstanceParameters parameters = new InteractionInstanceParameters(iop, active, new InteractionPriority(
                    InteractionPriorityLevel.UserDirected),
                    AutonomySearchType.kAutonomySearchTypeForStrategy,
                    InteractionFlags.UserDirected|InteractionFlags.Optimized, 
                    gameObjectHit, null, wasInventoryStackOfObjectsPicked);

                GreyedOutTooltipCallback greyedOutTooltipCallback = null;
                InteractionTestResult result =
                    iop.InteractionDefinition.Test(ref parameters, ref greyedOutTooltipCallback);
                // A failing test can still set a tooltip callback. That greys the item out instead
                // of hiding it.
                bool success = result.IsPass();
                
                // so even if this failed, if we wanted to show failure reasons, add them to the tooltip
                if (!success && greyedOutTooltipCallback == null)
                {
                    // The failure-reason tooltip applies only when the test gave no tooltip of its
                    // own, so a tooltip the definition supplied is kept.
                    if (PieMenuShowFailureReason == true)
                    {
                        if (callback == null)
                        {
                            callback = delegate
                            {
                                return result.ToString();
                            };
                        }
                        greyedOutTooltipCallback = callback;
                    }
                }

                // Only shown items count toward numSatisfiedInteractions. A failure with no
                // tooltip, while PieMenuShowFailureReason is false, leaves the item out and does
                // not count it.
                if (success || greyedOutTooltipCallback != null)
                {
                    // A forced callback greys out every item that would have been shown, including
                    // items that passed their test.
                    if (greyedOutTooltipCallbackForced != null)
                    {
                        greyedOutTooltipCallback = greyedOutTooltipCallbackForced;
                        success = false;
                    }

                    InitInteractionMenuItems(sMenuTree, ref parameters, ref greyedOutTooltipCallback, success);
                    numSatisfiedInteractions++;
                }
            }

            #region Lot
            // Community lots get a fallback travel item. It is added only when nothing else was
            // shown.
            Lot lot = scriptObject as Lot;
            if (lot != null)
            {
                if ((numSatisfiedInteractions == 0) && (lot.IsCommunityLot == true))
                {
                    //if a Sim does not want to perform any of the allowed actions
                    //but has a preference to go to this lot, offer them the travel option
                    InteractionObjectPair iop = new InteractionObjectPair(GoToCommunityLot.Singleton, scriptObject);
                    InteractionInstanceParameters parameters = new InteractionInstanceParameters(iop,
                        active, new InteractionPriority(InteractionPriorityLevel.UserDirected),
                        AutonomySearchType.kAutonomySearchTypeForStrategy,
                        InteractionFlags.UserDirected | InteractionFlags.Optimized,
                        gameObjectHit, null, false);

                    GreyedOutTooltipCallback greyedOutTooltipCallback = null;
                    // This checks equality with Pass rather than IsPass, and the travel item
                    // counts toward the total just like any other item.
                    bool success = (iop.InteractionDefinition.Test(ref parameters, ref greyedOutTooltipCallback) == InteractionTestResult.Pass);
                    if (success || greyedOutTooltipCallback != null)
                    {
                        InitInteractionMenuItems(sMenuTree, ref parameters, ref greyedOutTooltipCallback, success);
                        numSatisfiedInteractions++;
                    }
                }
            }
            #endregion

            // Screen coordinates are needed both by the HUD menu and by the tooltip clamping in
            // ShowGreyedOutTooltip.
            Vector2 position;
            // Make sure the mouse position is in terms of the center of the screen.
            if (eventArgs.DestinationWindow != null)
            {
                position = eventArgs.DestinationWindow.WindowToScreen(eventArgs.MousePosition);
            }
            else
            {
                position = eventArgs.MousePosition;
            }

            // Both values are stored even when no menu opens, so they always reflect the latest
            // click.
            sGameObjectHit = gameObjectHit;
            sWasInventoryStackSelected = wasInventoryStackOfObjectsPicked;

            // With nothing to show, a tooltip appears at the click point instead of the menu, and
            // only when a key is present; a null or empty key shows nothing at all.
            if (numSatisfiedInteractions == 0 && string.IsNullOrEmpty(noInteractionsTextKey) == false)
            {
                ShowGreyedOutTooltip(Localization.LocalizeString(noInteractionsTextKey), position);
            }

            if (numSatisfiedInteractions > 0)
            {
                //
                // Show the pie menu
                //
                Sims3.UI.Hud.PieMenu.Show(sMenuTree, position);

                // The head is only built when there is an active Sim, because CreateSimHead reads
                // Sim.ActiveActor.
                if (Sim.ActiveActor != null)
                {
                    if (HidePieMenuSimHead == false)
                    {
                        // The head is built immediately when a simulator task is running;
                        // otherwise the work is queued as a one-shot task.
                        if (Simulator.CurrentTask.IsValid)
                        {
                            CreateSimHead();
                        }
                        else
                        {
                            Simulator.AddObject(new OneShotFunctionTask(CreateSimHead));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows the tooltip only when the pie-menu layer window is visible.
        /// </summary>
        public static void ShowGreyedOutTooltip(string text, Vector2 position)
        {
            ShowGreyedOutTooltip(text, position, false);
        }

        public static void ShowGreyedOutTooltip(string text, Vector2 position, bool overridePieMenuLayerVisibility)
        {
            // Only one greyed-out tooltip can exist at a time. A request made while one is still
            // up, even a fading one, is dropped rather than queued.
            if (mGreyedOutTooltip == null)
            {
                // The window found by this ID must be visible unless the caller overrides that; if
                // neither holds, nothing is created.
                if (UIManager.GetUITopWindow().GetChildByID(0x0372D510, true).Visible || overridePieMenuLayerVisibility)
                {
                    mGreyedOutTooltip = new SimpleTextTooltip(text, false, "GreyedOutPieMenuTooltip", 1);
                    mGreyedOutTooltip.TooltipWindow.Position = position;

                    // The top window's area is turned into screen space so it can be compared with
                    // the tooltip's screen rectangle.
                    Vector2 screenTopLeft = UIManager.GetUITopWindow().Parent.WindowToScreen(UIManager.GetUITopWindow().Area.TopLeft);
                    Vector2 screenBottomRight = UIManager.GetUITopWindow().Parent.WindowToScreen(UIManager.GetUITopWindow().Area.BottomRight);
                    Rect parentRect = new Rect(screenTopLeft, screenBottomRight);

                    Vector2 tooltipScreenTopleft = mGreyedOutTooltip.TooltipWindow.Parent.WindowToScreen(mGreyedOutTooltip.TooltipWindow.Area.TopLeft);
                    Vector2 tooltipScreenBottomRight = mGreyedOutTooltip.TooltipWindow.Parent.WindowToScreen(mGreyedOutTooltip.TooltipWindow.Area.BottomRight);
                    Rect rect = new Rect(tooltipScreenTopleft, tooltipScreenBottomRight);

                    // The tooltip is moved left or up by exactly its overflow. For example, with
                    // the screen's right edge at 1920 and the tooltip spanning 1800 to 2000, the
                    // overflow is 80, so the left edge moves to 1720.
                    Vector2 newPosition = rect.TopLeft;
                    if (rect.BottomRight.x > parentRect.BottomRight.x)
                    {
                        newPosition.x = rect.TopLeft.x - (rect.BottomRight.x - parentRect.BottomRight.x);
                    }
                    if (rect.BottomRight.y > parentRect.BottomRight.y)
                    {
                        newPosition.y = rect.TopLeft.y - (rect.BottomRight.y - parentRect.BottomRight.y);
                    }
                    // after the bottom, check to make sure the top isn't off the parents TopLeft area
                    if (rect.TopLeft.y < parentRect.TopLeft.y)
                    {
                        newPosition.y = parentRect.TopLeft.y;
                    }

                    // newPosition is in screen space, so it is converted back into the tooltip
                    // parent's coordinates before being assigned.
                    mGreyedOutTooltip.TooltipWindow.Position = mGreyedOutTooltip.TooltipWindow.Parent.ScreenToWindow(newPosition);

                    mGreyedOutTooltip.TooltipWindow.Visible = true;
                    // Hiding is scheduled three seconds ahead; HideTooltip then starts a fade, and
                    // disposal waits until the fade has finished.
                    Simulator.AddObject(new OneShotFunctionTask(HideTooltip, StopWatch.TickStyles.Seconds, 3));
                }
            }
        }

        /// <summary>
        /// A function that gets called from within the game's task thread after a specified amount of time.
        /// It's purpose is to hide the greyed-out tooltip from the user after 3 seconds.
        /// </summary>
        private static void HideTooltip()
        {
            // The tooltip may already have been disposed by the time this runs; the null check
            // guards that.
            if (mGreyedOutTooltip != null)
            {
                mGreyedOutTooltip.TooltipWindow.Visible = false;
                // Disposal waits for the fade to finish; until then mGreyedOutTooltip stays set,
                // which still blocks new tooltips.
                mGreyedOutTooltip.TooltipWindow.FadeTransitionFinished += OnGreyedOutTooltipFade;
            }
        }

        private static void OnGreyedOutTooltipFade(WindowBase sender, UIHandledEventArgs eventArgs)
        {
            if (mGreyedOutTooltip != null)
            {
                // The handler is removed before disposal, and the field is cleared so
                // ShowGreyedOutTooltip can show the next tooltip.
                mGreyedOutTooltip.TooltipWindow.FadeTransitionFinished -= OnGreyedOutTooltipFade;
                mGreyedOutTooltip.Dispose();
                mGreyedOutTooltip = null;
                eventArgs.Handled = true;
            }
        }

        ///////////////////////////////////////////////////////////////////////////
        //
        public static void CreateSimHead()
        {
            // Both flags must allow it. Babies and Sims without a valid outfit get no head; in
            // that case sSimHead keeps its previous value.
            if (PieMenuSimHeadEnabled == true)
            {
                if (HidePieMenuSimHead == false)
                {
                    Sim currentSim = Sim.ActiveActor;

                    SimOutfit outfit = null;

                    switch (currentSim.SimDescription.Age)
                    {
                        case CASAgeGenderFlags.Baby:
                            return;
                        default:
                            break;
                    }

                    #region Get SimOutfit
                    // During an age-up, the outfit from before the change is tried first.
                    if (currentSim.CurrentInteraction != null && currentSim.CurrentInteraction is AgeUp)
                    {
                        AgeUp ageUpInteraction = currentSim.CurrentInteraction as AgeUp;
                        outfit = ageUpInteraction.OriginalSimOutfit;
                    }

                    // Fallback order: the age-up original outfit, then the current outfit, then
                    // the outfit at the current category and index in the description. The first
                    // valid one is used.
                    if (outfit == null || !outfit.IsValid)
                    {
                        outfit = currentSim.CurrentOutfit;
                    }
                    if (outfit == null || !outfit.IsValid)
                    {
                        outfit = currentSim.SimDescription.GetOutfit(currentSim.CurrentOutfitCategory, currentSim.CurrentOutfitIndex);
                    }
                    if (outfit == null || !outfit.IsValid)
                    {
                        return;
                    }
                    #endregion

                    ResourceKey resourceKey = outfit.Key;

                    // These overrides make the engine create the object with the PieMenuSimHead
                    // script class and this outfit, and run its animation and pose processing in
                    // real time.
                    Hashtable ht = new Hashtable(4);

                    ht["simOutfitKey"] = resourceKey;
                    ht["scriptClass"] = "Sims3.Gameplay.UI.PieMenuSimHead";
                    ht["animationRunsInRealtime"] = (uint)1;
                    ht["enableSimPoseProcessing"] = (uint)1;

                    // A copy of the description is used with aging turned off, and the object is
                    // kept out of the object manager, so this display model stays apart from the
                    // real Sim.
                    SimDescription simDescription = new SimDescription(currentSim.SimDescription);
                    simDescription.AgingEnabled = false;
                    SimInitParameters initParams = new SimInitParameters(simDescription);
                    initParams.AddToObjectManager = false;
                    // A failed create, or an object of another type, gives null here; in that case
                    // the copied description is disposed below because nothing took ownership of
                    // it.
                    PieMenuSimHead simHead = GlobalFunctions.CreateObjectWithOverrides("GameSim", Vector3.Zero, 0, Vector3.UnitZ, ht, initParams) as PieMenuSimHead;

                    if (simHead != null)
                    {
                        #region Makeover to Sim's Ghost
                        // Ghost, skin coloration and vampire looks are exclusive in this order, so
                        // a ghost gets only the ghost state.
                        if (currentSim.SimDescription.IsGhost)
                        {
                            if (currentSim.SimDescription.IsEP11Bot)
                            {
                                World.ObjectSetGhostState(simHead.ObjectId, 23U,
                                    (uint)(currentSim.SimDescription.AgeGenderSpecies));
                            }
                            else
                            {
                                // A non-bot ghost uses the Sim's death style as the ghost type.
                                uint ghostType = (uint)currentSim.SimDescription.DeathStyle;
                                World.ObjectSetGhostState(simHead.ObjectId, ghostType,
                                    (uint)(currentSim.SimDescription.AgeGenderSpecies));
                            }
                        }
                        #endregion
                        #region Makeover to Sim's Skin Coloration
                        else if (currentSim.CurrentSkinColoration != eSkinDiscolorations.None)
                        {
                            // The coloration tuning supplies UV values, and they are applied
                            // through the override that matches the Sim's sex.
                            float[] uvs = SimTemperature.GetTuningForSkinColoration(currentSim.CurrentSkinColoration, currentSim.SimDescription.IsAlien);

                            World.ObjectSetVisualOverride(simHead.ObjectId, (currentSim.IsFemale ?
                                eVisualOverrideTypes.FemaleRednessUvOffsetScale :
                                eVisualOverrideTypes.MaleRednessUvOffsetScale), uvs);
                        }
                        #endregion
                        #region Makeover to Sim's Vampire Appearance
                        else if (currentSim.SimDescription.IsVampire)
                        {
                            World.ObjectSetVisualOverride(simHead.ObjectId, eVisualOverrideTypes.VampireFangs, null);
                        }
                        #endregion
                        #region Makeover to Sim's Alien Appearance
                        // Must be last, as it overrides the Genetic Eyes
                        if (currentSim.SimDescription.IsAlien)
                        {
                            World.ObjectSetVisualOverride(simHead.ObjectId, eVisualOverrideTypes.AlienEyes, null);
                        }
                        #endregion
                        // The head takes the copied description here, which is why it is not
                        // disposed on this path.
                        simHead.SetCreationData(currentSim, simDescription);
                        simHead.SetIdle();

                        CASUtils.SetOutfitInGameObject(resourceKey, simHead.ObjectId);

                        Sims3.UI.Hud.PieMenu.ShowSimHead(simHead.ObjectId);

                        // The scale is set after the head is shown: 1.2 for a mascot outfit, 1.15
                        // in robot form, and 1.0 otherwise.
                        float scale = GetPieMenuHeadScale(currentSim);
                        CASUtils.SetPieMenuHeadScale(scale);
                        sSimHead = simHead;
                    }
                    else
                    {
                        simDescription.Dispose();
                    }
                }
            }
        }

        private static float GetPieMenuHeadScale(Sim currentSim)
        {
            float scale = 1.0f;

            // The mascot check comes first, so a Sim in both cases gets 1.2.
            if (currentSim.IsWearingSpecialOutfit(UniversityMascot.MascotOutfitKey))
            {
                // University mascot outfits usually include a copy of the university mascot head, which is taller than
                // the normal head scale.
                scale = 1.2f;
            }
            else if (currentSim.BuffManager.HasElement(BuffNames.RobotForm))
            {
                scale = 1.15f;
            }

            return scale;
        }

        ///////////////////////////////////////////////////////////////////////////
        //
        public static bool IsVisible()
        {
            return Sims3.UI.Hud.PieMenu.IsVisible;
        }

        ///////////////////////////////////////////////////////////////////////////
        //
        public static void ClearInteractions()
        {
            // Hides the menu and resets the per-menu state, so the next TestAndBringUpPieMenu
            // starts clean.
            Sims3.UI.Hud.PieMenu.Hide();

            // Resetting this lets the next menu show the head again.
            HidePieMenuSimHead = false;
            sCreatorObject = null;
            sMenuTree = null;
        }


        // *** Event Handlers *** //
        private static void OnObjectPendingDestruction(object sender, EventArgs e)
        {
            // If the evented target is valid, the pie menu is visible, and the evented target is being destroyed...
            if (IsVisible())
            {
                // Destruction events are handled only while a menu is visible. The menu closes if
                // the destroyed object is the clicked object or the target of any menu item.
                bool targetPendingDestruction = false;
                World.OnObjectPendingDestructionEventArgs args = e as World.OnObjectPendingDestructionEventArgs;
                if (args != null)            
                {
                    // The pie menu object is being destroyed, close up shop
                    if (sCreatorObject != null && args.ObjectId == sCreatorObject.ObjectId)
                    {
                        // A match on the clicked object closes the menu without checking the item
                        // targets.
                        targetPendingDestruction = true;
                    }
                    // If the target IGameObject of one of the menu items is being destroyed, close up shop
                    else if (sMenuTree != null)
                    {
                        // Items without an InteractionObjectPair tag, such as plain branch items,
                        // are skipped.
                        foreach (MenuItem item in sMenuTree)
                        {
                            InteractionObjectPair iop = item.mTag as InteractionObjectPair;
                            if (iop != null && iop.Target.ObjectId == args.ObjectId)
                            {
                                targetPendingDestruction = true;
                                break;
                            }
                        }
                    }
                }

                if (targetPendingDestruction)
                {
                    ClearInteractions();
                }
            }
        }

        /// <summary>
        /// Only trait interactions highlight their target in the world. The highlight is set while
        /// the item is highlighted and cleared when the highlight is lost.
        /// </summary>
        private static void OnMenuItemHighlight(MenuItem item, bool bAcquired)
        {
            if (item != null)
            {
                InteractionObjectPair iop = item.mTag as InteractionObjectPair;
                if (iop != null && iop.InteractionDefinition is Sim.TraitInteractions.Definition)
                {
                    if (bAcquired)
                    {
                        World.SetObjectHighlight(iop.Target.ObjectId, true);
                    }
                    else
                    {
                        World.SetObjectHighlight(iop.Target.ObjectId, false);
                    }
                }
            }
        }

        private static void OnMenuItemSelect(MenuItem item)
        {
            /// MenuItem info contains both the object and the interaction.
            InteractionObjectPair iop = item.mTag as InteractionObjectPair;

            // determine if this IOP has Objects that are picked as the target of the interaction
            List<object> pickedObjects = null;
            // Picked rows are reduced to their items. With no rows, pickedObjects stays null
            // rather than an empty list.
            if (item.mPickedObjects != null && item.mPickedObjects.Count > 0)
            {
                pickedObjects = new List<object>();
                foreach (ObjectPicker.RowInfo rowInfo in item.mPickedObjects)
                {
                    pickedObjects.Add(rowInfo.Item);
                }
            }
            // Items without an InteractionObjectPair tag do nothing when selected.
            if (iop != null)
            {
                /// We wrap the first part of the IMO as a IA, as the picked object will be the IMO.
                InteractionInstanceParameters parameters = new InteractionInstanceParameters(iop, Sim.ActiveActor,
                    new InteractionPriority(InteractionPriorityLevel.UserDirected),
                    AutonomySearchType.kAutonomySearchTypeForStrategy,
                    InteractionFlags.UserDirected | InteractionFlags.Optimized, sGameObjectHit, pickedObjects, sWasInventoryStackSelected);


                // The instance is built with the hit data and inventory-stack flag stored when the
                // menu opened, not from the current state.
                InteractionInstance interactionInstance = iop.InteractionDefinition.CreateInstanceFromParameters(ref parameters);
                // Immediate interactions run through a task and skip the queue, and also skip the
                // timestamp and the events below.
                if (interactionInstance is IImmediateInteraction)
                {
                    Simulator.AddObject(new ImmediateInteractionTask(Sim.ActiveActor, interactionInstance));
                }
                else
                {
                    Sim.ActiveActor.InteractionQueue.Add(interactionInstance);
                    // The time of the last user-directed action is recorded in game hours.
                    Sim.ActiveActor.TimeOfLastUserDirectedAction = SimClock.ElapsedTime(TimeUnit.Hours);

                    // Two events are sent: the first with the instance's type name, the second
                    // with its display name.
                    EventTracker.SendEvent(new StringEvent(EventTypeId.kUserDirectedInteraction, null, null, interactionInstance.GetType().ToString()));
                    EventTracker.SendEvent(new StringEvent(EventTypeId.kUserDirectedInteractionName, null, null, interactionInstance.GetInteractionName()));
                }
            }
        }

        /// <summary>
        /// This function determines whether a specific posture shows the Sim sitting.
        /// </summary>
        /// <returns>Whether the posture shows the Sim sitting</returns>
        private static bool ShouldShowPostureIcon(Posture posture)
        {
            // Returns true if the posture satisfies any of the twelve listed commodity kinds for
            // its own container; the checks stop at the first match.
            IGameObject container = posture.Container;

            return posture.Satisfies(CommodityKind.Sitting, container) ||
                posture.Satisfies(CommodityKind.Relaxing, container) ||
                posture.Satisfies(CommodityKind.Lounging, container) ||
                posture.Satisfies(CommodityKind.InHotTub, container) ||
                posture.Satisfies(CommodityKind.Riding, container) ||
                posture.Satisfies(CommodityKind.BeingRidden, container) ||
                posture.Satisfies(CommodityKind.TiedToPost, container) ||
                posture.Satisfies(CommodityKind.HorseBeingLed, container) ||
                posture.Satisfies(CommodityKind.LeadingHorse, container) ||
                posture.Satisfies(CommodityKind.CarryingPet, container) ||
                posture.Satisfies(CommodityKind.InBoxStall, container) ||
                posture.Satisfies(CommodityKind.AtBoxStallGate, container);
        }

        /// <summary>
        /// Allocates a new MenuItem structure based in the input parameters.
        /// </summary>
        /// <param name="parameters">The parameters of the interaction this menu item represents.</param>
        /// <param name="greyedOutTooltipCallback">The tooltip to use if we are greyed out.</param>
        /// <param name="enabled">greyedOutToolTipCallback being not null usually indicates an fail 
        /// reason, while enabled means the interaction passed Test.</param>
        /// <returns>A new menu item.</returns>
        private static MenuItem CreateInteractionMenuItem(ref InteractionInstanceParameters parameters, 
            ref GreyedOutTooltipCallback greyedOutTooltipCallback, bool enabled)
        {
            // A menu item can end up enabled, or greyed because the test failed or because the
            // celebrity check removed every picker row. It then gets an icon style from the
            // definition's visual type.
            MenuItem submenu = new MenuItem();

            submenu.mTag = parameters.InteractionObjectPair;
            submenu.mName = InteractionDefinitionUtilities.GetInteractionNameForUI(ref parameters);
            submenu.mTitleDelegate = parameters.InteractionDefinition.GetPickerTitleDelegate();

            if (PieMenuShowInteractionTypes == true)
            {
                // Added for debugging and conformity's sake
                string interactionType = parameters.InteractionDefinition.GetType().FullName;
                // Each Substring drops everything up to and including the next dot, so three
                // leading segments go. For example, "A.B.C.D+Def" becomes "D+Def". If a dot is
                // missing, IndexOf returns -1, the start is 0, and the string is left unchanged.
                interactionType = interactionType.Substring(
                    interactionType.IndexOf('.')+1);
                interactionType = interactionType.Substring(
                    interactionType.IndexOf('.') + 1);
                interactionType = interactionType.Substring(
                    interactionType.IndexOf('.') + 1);
                submenu.mName += " (" + interactionType + ")";
            }

            InteractionDefinition definition = parameters.InteractionDefinition;


            // Only passing items get a picker; greyed items never call PopulatePieMenuPicker.
            if (enabled == true)
            {
                // if the interaction passes, ask it to populate the picker, if it has one
                // we only need to do this if there's a chance that it passed
                definition.PopulatePieMenuPicker(ref parameters, out submenu.mListObjs,
                                                out submenu.mHeaders, out submenu.mNumSelectableRows);

                // Definitions marked valid for stranger targets skip the celebrity filter. For the
                // rest, the filter tests from the target when the definition bases its picker on
                // the target.
                if (!(definition is IInteractionDefinitionIsValidForStrangerTarget) &&
                    HideNonSocializableCelebritySimsAndPickerIfNecessary(definition is IPieMenuPickerBasedOnTarget,
                        parameters, submenu))
                {
                    // Every picker row was removed, so the item is greyed out with the localized
                    // no-Sims tooltip and has no picker.
                    submenu.mListObjs = null;
                    submenu.mHeaders = null;
                    submenu.mNumSelectableRows = 0;
                    submenu.mToolTip = CelebrityManager.LocalizeString(parameters.Actor.IsFemale, "NoSimsForPicker");
                    submenu.mStyle = MenuItem.Style.Greyed;
                }
                else
                {
                    submenu.mToolTip = string.Empty;
                    submenu.mStyle = MenuItem.Style.Enabled;
                }


                // A picker test is attached only when there are rows and at least one can be
                // selected.
                if (submenu.mListObjs != null && submenu.mNumSelectableRows > 0)
                {
                    PieMenuPickerTestDelegate customTestDelegate = null;

                    IPieMenuPickerHasCustomTest pickerHasCustomTest = definition as IPieMenuPickerHasCustomTest;
                    if (pickerHasCustomTest != null)
                    {
                        customTestDelegate = new PieMenuPickerTestDelegate(pickerHasCustomTest.PieMenuPickerTest);
                    }

                    submenu.mPickerTestDelegate = GetPickerTestDelegate(parameters.Actor, customTestDelegate);
                }
            }
            else
            {
                // A greyed item with no callback gets an empty tooltip.
                submenu.mStyle = MenuItem.Style.Greyed;
                if (greyedOutTooltipCallback != null)
                {
                    submenu.mToolTip = greyedOutTooltipCallback();
                }
                else
                {
                    submenu.mToolTip = "";
                }
            }      

            InteractionVisualTypes visualType;

            // Resolution order: an explicit override, then immediate, then online, and Trait by
            // default. Opportunity and CustomThumbnail can therefore only come from the override.
            IOverridesVisualType ovt = definition as IOverridesVisualType;
            if(ovt != null)
            {
                visualType = ovt.GetVisualType;
            }
            else if (definition is IImmediateInteractionDefinition)
            {
                visualType = InteractionVisualTypes.Immediate;
            }
            else if(definition is IOnlineInteraction)
            {
                visualType = InteractionVisualTypes.Online;
            }
            else
            {
                //ideally we wouldn't add this logic to the pie menus, but this is such a special case, I couldn't find a better way right now
                visualType = InteractionVisualTypes.Trait;
            }

            if(visualType == InteractionVisualTypes.Trait)
            {
                // Trait falls back to Standard when the pair has no trait icon for the actor, so
                // the posture icon logic below still gets a chance.
                submenu.mIconKey = (submenu.mTag as InteractionObjectPair).GetTraitIconKey(parameters.Actor as Sim);
                if(submenu.mIconKey != ResKey.kInvalidResourceKey)
                {
                    submenu.mIconStyle = MenuItem.IconStyle.Trait;
                }
                else
                {
                    visualType = InteractionVisualTypes.Standard;
                }
            }

            switch (visualType)
            {
                case InteractionVisualTypes.Standard:
                    Posture posture = null;

                    // Be defensive, Sim.ActiveActor can be null in some cases
                    if (Sim.ActiveActor != null)
                    {
                        posture = Sim.ActiveActor.Posture;
                    }

                    // Only a Standard item can get the posture icon. The actor's current posture
                    // must be one of the kinds ShouldShowPostureIcon accepts.
                    if (posture != null && ShouldShowPostureIcon(posture))
                    {
                        // Determine whether to display the posture icon on the pie menu item
                        if (parameters.InteractionObjectPair.Tuning != null)
                        {
                            PosturePreconditionOptionsData postureData =
                                parameters.InteractionObjectPair.Tuning.PosturePreconditions;
                            
                            // The icon is shown when the current posture already meets the
                            // interaction's tuned posture preconditions for this target.
                            if (postureData != null && 
                                posture.Satisfies(new PreconditionOptions(postureData), parameters.Target, posture.GetRequiredCheck()))
                            {
                                bool showPostureIcon = true;

                                // If there isn't a valid posture ignoring case, and 
                                // this interaction lets the player know if they are currently
                                // in the correct posture or not
                                IOverridesPostureIcon postureOverride = definition as IOverridesPostureIcon;
                                // The definition can turn the icon off even when the preconditions
                                // are met.
                                if (postureOverride != null)
                                {
                                    showPostureIcon = postureOverride.AllowPostureIcon(
                                        Sim.ActiveActor, parameters.Target);
                                }

                                if (showPostureIcon)
                                {
                                    submenu.mIconStyle = MenuItem.IconStyle.Posture;
                                }
                            }
                        }
                    }
                    break;
                case InteractionVisualTypes.Immediate:
                    submenu.mIconStyle = MenuItem.IconStyle.Immediate;
                    break;
                case InteractionVisualTypes.Opportunity:
                    submenu.mIconStyle = MenuItem.IconStyle.Opportunity;
                    break;
                case InteractionVisualTypes.Online:
                    submenu.mIconStyle = MenuItem.IconStyle.Online;
                    break;
                case InteractionVisualTypes.CustomThumbnail:
                    IHasCustomThumbnailIcon ithumb =
                        (parameters.InteractionDefinition) as IHasCustomThumbnailIcon;
                    // A CustomThumbnail type whose definition has no thumbnail provider falls back
                    // to the default icon style.
                    if (ithumb == null)
                    {
                        submenu.mIconStyle = MenuItem.IconStyle.Default;
                    }
                    else
                    {
                        submenu.mIconThumbnailKey = ithumb.GetCustomThumbnailIcon(Sim.ActiveActor, parameters.Target);
                        submenu.mIconStyle = MenuItem.IconStyle.CustomThumbnail;
                    }
                    break;
            }

            return submenu;
        }

        /// <summary>
        /// This reaches into the hidden interior of game code and specifically kills off any Celebrity Sims who don't want to
        /// be socialized with. This is basically just a check for the Sim -> Celeb SoloSim test. This gets called when we are 
        /// dealing with pickers.
        /// </summary>
        /// <param name="parameters">The parameters of the interaction marked for testing, eventually marked for pie menu.</param>
        /// <param name="item">The pie menu item being turned on. This function basically makes sure this 
        /// pie menu item doesn't have Celebrity Sims that want to be left alone as targets
        /// </param>
        private static bool HideNonSocializableCelebritySimsAndPickerIfNecessary(bool useTarget,
            InteractionInstanceParameters parameters, MenuItem item)
        {
            // Returns true only when the filter removes every row of the first picker tab. Without
            // EP2 installed, or when that tab is empty or its first row is not a Sim, the rows are
            // left untouched and it returns false.
            if (!GameUtils.IsInstalled(ProductVersion.EP2))
            {
                return false;
            }

            List<ObjectPicker.TabInfo> tabsInfo = item.mListObjs;

            if (tabsInfo == null || tabsInfo.Count == 0)
            {
                return false;
            }

            // Only the first tab is filtered; rows in any other tab are left as they are.
            ObjectPicker.TabInfo defaultTab = tabsInfo[0];
            List<ObjectPicker.RowInfo> sims = defaultTab.RowInfo;

            if (sims.Count == 0)
            {
                return false;
            }

            // if we don't have a Sim, don't do anything
            if (!(sims[0].Item is Sim))
            {
                return false;
            }

            // figure out which direction we want to test just once, either from the Actor to each potential Target,
            // or from the Target to the Actor.
            Sim testObject1;

            // When useTarget is set, the test runs from the target Sim, or from the actor if the
            // target is not a Sim; otherwise it runs from the actor.
            if (useTarget)
            {
                testObject1 = parameters.Target as Sim;
                if (testObject1 == null)
                {
                    testObject1 = parameters.Actor as Sim;
                }
            }
            else
            {
                testObject1 = parameters.Actor as Sim;
            }

            // iterate through the sims and remove the celeb sims to hide.
            // we use a bit of a funky loop construct because we are removing items from 
            // the collection while iterating over it.
            List<ObjectPicker.RowInfo>.Enumerator e = defaultTab.RowInfo.GetEnumerator();

            while (e.MoveNext())
            {
                ObjectPicker.RowInfo info = e.Current;

                Sim testObject2 = info.Item as Sim;
                // Rows that are not Sims are kept.
                if (testObject2 == null)
                {
                    continue;
                }

                // if we can't socialize, remove the object and move back to the top of the collection
                if (CelebrityManager.CanSocialize(testObject1, testObject2) == false)
                {
                    // Removing a row invalidates the enumerator, so it is restarted from the first
                    // row. Rows already kept are tested again, which is harmless because they
                    // passed before.
                    sims.Remove(info);
                    e = sims.GetEnumerator();
                }
            }

            // if we've removed all the sims, return true
            return (sims.Count == 0);
        }


        /// <summary>
        /// Some trait interactions change appearance depending on the Sim's state, so we need to present
        /// a custom title on the fly then.
        /// </summary>
        private static MenuItem CreateInteractionSubmenuItem(string name, bool enabled)
        {
            // Branch items carry no tag, picker or icon beyond what InitInteractionMenuItems adds,
            // and their tooltip is just their name.
            MenuItem submenu = new MenuItem();

            submenu.mName = name;
            submenu.mStyle = (enabled == true) ? (MenuItem.Style.Enabled) : (MenuItem.Style.Greyed);
            submenu.mToolTip = name;

            return submenu;
        }

        /// <summary>
        /// Builds a tree for the items passed in, where the branches are really the submenus,
        /// filled in with InteractionObjectPairs (for the actual interactions). Then
        /// initializes the pie menu (singleton) with the tree.
        /// </summary>
        private static void InitInteractionMenuItems(MenuTree tree, ref InteractionInstanceParameters parameters,
            ref GreyedOutTooltipCallback greyedOutTooltipCallback, bool enabled)
        {
            // Walks the interaction's menu path from the root, making any branch that is missing,
            // and then adds the leaf under the last branch.
            MenuItem current = tree.mRoot;
            Sim sim = Sim.ActiveActor;

            bool isFemale = false;
            if (sim != null)
            {
                isFemale = sim.IsFemale;
            }

            // The path is chosen by the active Sim's sex; with no active Sim, the male form is
            // used.
            string[] fullpath = parameters.InteractionDefinition.GetPath(isFemale);

            IopWithPrependedPath iopWithPrependedPath = parameters.InteractionObjectPair as IopWithPrependedPath;
            if (iopWithPrependedPath != null)
            {
                // A prepended path becomes the new top level. For example, prefix "X" with path
                // ["A","B"] gives ["X","A","B"].
                string[] tempFullPath = new string[fullpath.Length + 1];
                tempFullPath[0] = iopWithPrependedPath.PrependPath;
                for (int i = 1; i <= fullpath.Length; ++i)
                {
                    tempFullPath[i] = fullpath[i-1];
                }
                fullpath = tempFullPath;
            }

            IHasMenuPathIcon reroutedDefinition = parameters.InteractionDefinition as IHasMenuPathIcon;
            ResKey pathKey = ResKey.kInvalidResourceKey;
            if (reroutedDefinition != null)
            {
                // When present, this icon goes on each branch created below, not on branches that
                // already exist.
                pathKey = reroutedDefinition.GetPathIcon(sim, null);
            }

            #region Find or create tree branches
            foreach (string branchName in fullpath)
            {
                // Branches are matched by name, so interactions that share a path prefix share
                // those branches.
                MenuItem next = current.FindChild(branchName);

                if (next == null)
                {
                    next = CreateInteractionSubmenuItem(branchName, true);
                    current.AddChild(next);

                    if (pathKey != ResKey.kInvalidResourceKey)
                    {
                        next.mIconKey = pathKey;
                        next.mIconStyle = MenuItem.IconStyle.Trait;
                    }
                    
                    // now fix up the context

                    // first, make sure that the thing we're adding doesn't already exist
                    MenuItem founditem = null;
                    // The new branch has no tag, so any match here is an older leaf with the same
                    // name. For example, a "Chat" leaf followed by an interaction with path
                    // ["Chat"] gives a "Chat" branch that also carries the old leaf's interaction.
                    foreach (MenuItem i in current.mChildren)
                    {
                        if ((i.mTag != null) && (i.mName == branchName))
                        {
                            founditem = i;
                            break;
                        }
                    }
                
                    // if it did, replace the "leaf node" with the new one, they will have the same tag
                    if (founditem != null)
                    {
                        // The old leaf is removed and its interaction moves onto the branch, which
                        // becomes a Container; its greyed or enabled style is not kept.
                        current.mChildren.Remove(founditem);
                        next.mTag = founditem.mTag;
                        next.mStyle = MenuItem.Style.Container;
                    }
                }

                current = next;
            }
            #endregion

            #region Add to tree
            // The leaf is matched by its full interaction name. This may differ from the UI name
            // given to the menu item.
            string interactionName = parameters.InteractionDefinition.GetInteractionName(ref parameters);

            // if this is just adding data to an existing entry, don't create another
            foreach (MenuItem childitem in current.mChildren)
            {
                // A branch with this name that has no interaction yet takes this one and becomes a
                // Container. No separate leaf is made, and the enabled state and tooltip are not
                // applied.
                if ((childitem.mTag == null) && (childitem.mName == interactionName))
                {
                    childitem.mStyle = MenuItem.Style.Container;
                    childitem.mTag = parameters.InteractionObjectPair;
                    return;
                }
            }

            
            // Otherwise a new leaf is made and added at the end of the path. It takes the tooltip
            // callback only when it is greyed out.
            current.AddChild(CreateInteractionMenuItem(ref parameters,
                ref greyedOutTooltipCallback, enabled));
            #endregion
        }
    }
}

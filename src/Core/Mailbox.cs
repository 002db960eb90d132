/*
 * Models a lot's mailbox and the Sim interactions around it. Mail is held in two places: an
 * invisible list of items waiting for the mail carrier, and the inventory component, whose
 * contents are the visible mail that raises the flag. Static alarms scheduled in OnPostWorldLoad
 * create bills, book club books and blog mail as invisible entries. The carrier's PutMail moves
 * those entries into the inventory, and GetMail, PayAllBills and the traveller hand-off take them
 * out again. The nested interactions share one "mailbox" animation graph and a door chosen per
 * Sim, and several of them test the fairy booby trap before acting.
 */
using System.Collections.Generic;

namespace Sims3.Gameplay.Core {
    /// <summary>
    /// HandToolAllowPlacement refuses a second mailbox on one lot. The door methods are virtual, so
    /// a subclass can supply several doors; this class uses one shared front door.
    /// </summary>
    public class Mailbox : Sims3.Gameplay.Abstracts.GameObject, Sims3.Gameplay.Interfaces.IMailbox, Sims3.Gameplay.Interfaces.ICanNotAddToFamilyInventory, Sims3.Gameplay.Interfaces.ICannotBeDestroyedByMeteor, Sims3.Gameplay.Interfaces.ICannotBeEyedropperPicked, Sims3.Gameplay.Interfaces.IFairyBoobyTrap, Sims3.Gameplay.Interfaces.IBoobyTrapExtended, Sims3.Gameplay.Interfaces.IBoobyTrap, Sims3.Gameplay.Interfaces.IGameObject, Sims3.Gameplay.Interfaces.IScriptObject, Sims3.SimIFace.IScriptLogic, Sims3.SimIFace.IHasScriptProxy, Sims3.Gameplay.Interfaces.IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent {
        /// <summary>
        /// Four containment slots named as door slots. The base class's own door list is built
        /// instead from a slot hashed from the name Front.
        /// </summary>
        public const Sims3.SimIFace.Slot kSlotMailboxDoor1 = Sims3.SimIFace.Slot.ContainmentSlot_0;
        public const Sims3.SimIFace.Slot kSlotMailboxDoor2 = Sims3.SimIFace.Slot.ContainmentSlot_1;
        public const Sims3.SimIFace.Slot kSlotMailboxDoor3 = Sims3.SimIFace.Slot.ContainmentSlot_2;
        public const Sims3.SimIFace.Slot kSlotMailboxDoor4 = Sims3.SimIFace.Slot.ContainmentSlot_3;
        /// <summary>
        /// One entry of the get-mail menu: its label, its submenu path, and whether the unit is
        /// virtual. GetMail's Test greys out the entries of virtual units.
        /// </summary>
        public class GetMailInteractionApartmentUnitData {
            public string mText; public string[] mPath; public bool mIsVirtual;
            public GetMailInteractionApartmentUnitData(string text, string[] path, bool isVirtual) {
                mText = text;
                mPath = path;
                mIsVirtual = isVirtual;
            }
        }
        /// <summary>
        /// Run by the mail carrier service Sim to deliver the mailbox's invisible mail. It visits
        /// each deliverable door in turn, may throw a lone bill onto the ground on an angry day,
        /// and lets a nearby pet be picked to chase the carrier while the interaction runs.
        /// </summary>
        public sealed class PutMail : Sims3.Gameplay.Interactions.Interaction<Sims3.Gameplay.Actors.Sim, Mailbox> {
            public static readonly Sims3.Gameplay.Interactions.InteractionDefinition Singleton = new Definition();
            [Sims3.SimIFace.TunableComment("Broadcaster for making dogs chase after the mailman.")]
            [Sims3.SimIFace.Tunable]
            private static Sims3.Gameplay.Autonomy.ReactionBroadcasterParams kDogChaseReactionBroadcasterParams = new Sims3.Gameplay.Autonomy.ReactionBroadcasterParams();
            /// <summary>
            /// Example: a Sim with AggressivePet and without FriendlyPet chases with chance 0.1 +
            /// 0.15 = 0.25 on each entry into the broadcaster. A Sim with FriendlyPet never chases.
            /// </summary>
            [Sims3.SimIFace.Tunable]
            [Sims3.SimIFace.TunableComment("The base chance of a non-friendly dog chasing the mailman.")]
            private static float kDogChaseChanceBase = 0.1f;
            [Sims3.SimIFace.TunableComment("If the dog is aggresive, this amount is added to the base chance.")]
            [Sims3.SimIFace.Tunable]
            private static float kDogChaseChanceAggressiveBonus = 0.15f;
            /// <summary>
            /// Set by whoever pushes this interaction before Run. When it is true and the invisible
            /// list holds exactly one item that is a bill, the carrier may throw that bill onto the
            /// lawn instead of delivering it.
            /// </summary>
            public bool AngryMailmanDay;
            /// <summary>
            /// Animation prop, either a bill or a package, bound to the "bills" actor. A new one is
            /// created for each door and destroyed after the delivery, by the throw handler, or in
            /// Cleanup.
            /// </summary>
            private Sims3.Gameplay.Interfaces.IGameObject mProp;
            /// <summary>
            /// The real bill chosen by RageOfTheMailman. SnapBillToGround moves it from the
            /// invisible list onto the ground.
            /// </summary>
            private Bill mBillToSnapToGround;
            /// <summary>
            /// Jig placed at the spot where the thrown bill will land. It supplies the bill's final
            /// position and is destroyed once the bill is placed or in Cleanup.
            /// </summary>
            private Sims3.Gameplay.Interfaces.IGameObject mBillToSnapToGroundPlaceholder;
            private Sims3.Gameplay.Autonomy.ReactionBroadcaster mDogChaseBroadcaster;
            /// <summary>
            /// Latches after the first chaser is assigned, so later entries into the broadcaster
            /// are ignored for the rest of the run.
            /// </summary>
            private bool mFoundDogChaser;
            protected override bool Run() {
                // The broadcaster is centred on the carrier and calls OnEnterDogChaseBroadcaster
                // as Sims come into range. Cleanup disposes it however Run ends.
                mDogChaseBroadcaster = new Sims3.Gameplay.Autonomy.ReactionBroadcaster(Actor, kDogChaseReactionBroadcasterParams, new Sims3.Gameplay.Autonomy.ReactionBroadcaster.BroadcastCallback(OnEnterDogChaseBroadcaster));
                bool success = true;
                // Runs before the two bill flags below are computed, so both flags see the
                // invisible list as this call leaves it.
                Target.PutMailPreTasks();
                // Both flags are sampled once, before any door is visited. The angry case needs
                // the list to hold a single item, and that item must be a bill.
                bool hasBill = Target.InvisibleListHasAtLeastOneBill();
                bool ragingWithSingleBill = AngryMailmanDay && Target.InvisibleListHasOneBill();
                // Each deliverable door is one delivery stop. A failed route ends the whole run,
                // and a completed throw ends it right after the exit clip.
                foreach (Sims3.Gameplay.Core.MailboxDoor door in Target.GetDoors()) {
                    if (!door.IsDeliverable) {
                        continue;
                    }
                    bool routed;
                    // StandardEntryCalled stays false until the first door is tried. Only that
                    // first door routes with the in-use check and then calls StandardEntry; later
                    // doors route plainly. StandardEntry is called even when this first route
                    // fails, so the matching StandardExit at the end is keyed on the same flag.
                    if (StandardEntryCalled) {
                        routed = Actor.RouteToSlot(Target, door.Slot);
                    } else {
                        routed = Actor.RouteToSlotAndCheckInUse(Target, door.Slot);
                        StandardEntry();
                    }
                    if (!routed) {
                        // On a failed route the carrier walks to within 5 units of the mailbox
                        // (only if it is farther away), reports the mailbox as unreachable, and
                        // shows a thought balloon with the mailbox thumbnail. Then no further door
                        // is visited and the run reports failure.
                        if (!GlobalFunctions.ObjectsWithinRadiusOfEachOther(Actor, Target, 5f)) {
                            Actor.RouteToObjectRadius(Target, 5f);
                        }
                        Actor.ShowTNSIfSelectable(Mailbox.LocalizeString("CantReachMailbox"), Sims3.UI.StyledNotification.NotificationStyle.kSimTalking, Sims3.SimIFace.ObjectGuid.InvalidObjectGuid);
                        Sims3.Gameplay.ThoughtBalloons.ThoughtBalloonManager.BalloonData balloon = new Sims3.Gameplay.ThoughtBalloons.ThoughtBalloonManager.BalloonData(Target.GetThoughtBalloonThumbnailKey());
                        Actor.ThoughtBalloonManager.ShowBalloon(balloon);
                        success = false;
                        break;
                    }
                    // Every door re-enters the shared mailbox graph. The wall-variant parameter
                    // and the door's own animation parameters are set before the prop is chosen.
                    EnterStateMachine("mailbox", "Enter", "x");
                    SetActor("wallMailboxes", Target);
                    SetParameter("IsWallMailbox", Target.IsWallMailboxVariant);
                    door.SetAnimParams(mCurrentStateMachine);
                    SetActor("mailbox", Target);
                    // Prop choice. A raging single-bill day always shows a bill. Otherwise a
                    // virtual door picks at random, and a real door shows a bill exactly when the
                    // invisible list held one at the start. For example, hasBill true at a real
                    // door gives "Bill", and hasBill false gives "Package".
                    bool useBillProp = ragingWithSingleBill;
                    if (!useBillProp) {
                        useBillProp = door.IsVirtual ? RandomUtil.CoinFlip() : hasBill;
                    }
                    string propName = useBillProp ? "Bill" : "Package";
                    // The prop only plays in the animation and is never added as mail. DestroyProp
                    // removes it after the put-mail clips, or SnapBillToGround removes it after a
                    // throw.
                    mProp = GlobalFunctions.CreateObjectOutOfWorld(propName, "Sims3.Gameplay.Core.Null", (Sims3.SimIFace.Simulator.ObjectInitParameters)null);
                    SetActor("bills", mProp);
                    // The graph branches on whether the flag is already up. The value is read
                    // before any mail moves for this door.
                    bool flagWasUp = Target.FlagUp;
                    SetParameter("IsFlagAlreadyUp", flagWasUp);
                    bool deliverNormally = true;
                    // RageOfTheMailman returns true when the bill was thrown, and then normal
                    // delivery is skipped. It returns false when it finds no bill, no landing spot
                    // or no route, and the carrier then delivers as usual.
                    if (ragingWithSingleBill) {
                        deliverNormally = !RageOfTheMailman();
                    }
                    if (deliverNormally) {
                        // The door's product version is set only for the first put-mail clip and
                        // cleared before the second one.
                        door.SetProductVersionForDoorAnim(mCurrentStateMachine);
                        AnimateSim("Put Mail s1");
                        door.UnsetProductVersionForDoorAnim(mCurrentStateMachine);
                        AnimateSim("Put Mail");
                        DestroyProp();
                        // At a real door the delivered mail becomes visible at once. Virtual doors
                        // leave that to the transfer after the loop.
                        if (!door.IsVirtual) {
                            Target.TransferToVisibleMail();
                        }
                    }
                    // The exit clip plays whether or not the mail was thrown, so the graph always
                    // leaves its states before the loop breaks or moves on.
                    AnimateSim("Exit");
                    if (!deliverNormally) {
                        break;
                    }
                }
                // A final sweep after the loop, however the loop ended: every invisible item that
                // accepts the transfer becomes visible. After a throw, the thrown bill is no
                // longer in the list once the throw event has run SnapBillToGround.
                Target.TransferToVisibleMail();
                // Uses the flag sampled at the start, so the paying-bills lesson is triggered even
                // when the only bill ended up on the ground.
                if (hasBill) {
                    Sims3.Gameplay.Tutorial.Tutorialette.TriggerLesson(Sims3.Gameplay.Tutorial.Lessons.PayingBills, null);
                }
                // Matches the StandardEntry made at the first door. If no door was deliverable,
                // neither call happens.
                if (StandardEntryCalled) {
                    StandardExit();
                }
                return success;
            }
            /// <summary>
            /// Runs however Run ended, including on interruption. It releases the broadcaster, any
            /// prop still alive and a landing jig that was never used.
            /// </summary>
            public override void Cleanup() {
                if (mDogChaseBroadcaster != null) {
                    mDogChaseBroadcaster.Dispose();
                }
                DestroyProp();
                DestroyPlaceholder();
                base.Cleanup();
            }
            public PutMail() {
            }
            /// <summary>
            /// Broadcaster callback for each Sim s that enters range. It returns at once after a
            /// chaser has been found or when s has the FriendlyPet trait. Otherwise it rolls
            /// kDogChaseChanceBase, plus the aggressive bonus when s has AggressivePet, and a win
            /// stores s as the DogChaser of the carrier's service.
            /// </summary>
            private void OnEnterDogChaseBroadcaster(Sims3.Gameplay.Actors.Sim s, Sims3.Gameplay.Autonomy.ReactionBroadcaster rb) {
                if (mFoundDogChaser) {
                    return;
                }
                if (s.TraitManager.HasElement(Sims3.Gameplay.ActorSystems.TraitNames.FriendlyPet)) {
                    return;
                }
                float chaseChance = kDogChaseChanceBase;
                if (s.TraitManager.HasElement(Sims3.Gameplay.ActorSystems.TraitNames.AggressivePet)) {
                    chaseChance += kDogChaseChanceAggressiveBonus;
                }
                if (RandomUtil.RandomChance01(chaseChance)) {
                    // The broadcasting object should be the carrier Sim. Only a Sim whose Service
                    // is an IMailCarrier can take the chaser. If either cast fails, the latch
                    // stays open and a later entry can roll again.
                    Sims3.Gameplay.Actors.Sim carrierSim = rb.BroadcastingObject as Sims3.Gameplay.Actors.Sim;
                    if (carrierSim != null) {
                        Sims3.Gameplay.Interfaces.IMailCarrier carrier = carrierSim.Service as Sims3.Gameplay.Interfaces.IMailCarrier;
                        if (carrier != null) {
                            carrier.DogChaser = s;
                            mFoundDogChaser = true;
                        }
                    }
                }
            }
            /// <summary>
            /// Can be called any number of times: the null check makes every call after the first
            /// do nothing. It is called after delivery and again from Cleanup.
            /// </summary>
            private void DestroyProp() {
                if (mProp != null) {
                    mProp.Destroy();
                    mProp = null;
                }
            }
            /// <summary>
            /// Same pattern as DestroyProp, for the landing jig. SnapBillToGround and Cleanup both
            /// call it.
            /// </summary>
            private void DestroyPlaceholder() {
                if (mBillToSnapToGroundPlaceholder != null) {
                    mBillToSnapToGroundPlaceholder.Destroy();
                    mBillToSnapToGroundPlaceholder = null;
                }
            }
            /// <summary>
            /// Attempts the angry-day throw and reports whether it happened. It takes the first
            /// bill in the invisible list and places a jig for it at a good location near the
            /// mailbox. It routes the carrier to within 1 unit of the jig and plays Throw Mail;
            /// event 101 during that clip runs SnapBillToGround. One random prank near the mailbox
            /// follows.
            /// </summary>
            private bool RageOfTheMailman() {
                foreach (Sims3.Gameplay.Interfaces.IGameObject mail in Target.mInvisibleObjectList) {
                    mBillToSnapToGround = mail as Bill;
                    if (mBillToSnapToGround != null) {
                        break;
                    }
                }
                // With no bill found, nothing has been created yet and normal delivery takes over.
                if (mBillToSnapToGround == null) {
                    return false;
                }
                mBillToSnapToGroundPlaceholder = GlobalFunctions.CreateJigFromObject(mBillToSnapToGround);
                Sims3.SimIFace.World.FindGoodLocationParams locationParams = new Sims3.SimIFace.World.FindGoodLocationParams(Target.Position);
                // Adds one more constraint flag to the search parameters built around the mailbox
                // position before the jig is placed.
                locationParams.BooleanConstraints = locationParams.BooleanConstraints | (Sims3.SimIFace.FindGoodLocationBooleans)2;
                // Every false return from here on leaves the jig behind; Cleanup's
                // DestroyPlaceholder removes it.
                if (!GlobalFunctions.PlaceAtGoodLocation(mBillToSnapToGroundPlaceholder, locationParams, false)) {
                    return false;
                }
                mBillToSnapToGroundPlaceholder.AddToWorld();
                if (!Actor.RouteToObjectRadius(mBillToSnapToGroundPlaceholder, 1f)) {
                    return false;
                }
                // Registered before the clip starts, so the one-shot handler is in place when
                // event 101 fires during Throw Mail.
                AddOneShotScriptEventHandler(101u, new Sims3.SimIFace.SacsEventHandler(SnapBillToGround));
                AnimateSim("Throw Mail");
                // Picks one of three pranks; the switch handles the values 0, 1 and 2. Each prank
                // searches around the mailbox using its own tunable radius.
                switch (RandomUtil.GetInt(0, 2)) {
                case 0:
                    // Only the first trash can returned by the query is knocked over. The
                    // knock-over is queued on the carrier's own queue at its inherited priority,
                    // with this interaction's autonomy flag.
                    Sims3.Gameplay.Objects.Miscellaneous.TrashcanOutside[] trashcans = Queries.GetObjects<Sims3.Gameplay.Objects.Miscellaneous.TrashcanOutside>(Target.Position, Mailbox.kRadiusAroundMailboxToKickTrashCan);
                    if (trashcans.Length > 0) {
                        Sims3.Gameplay.Interactions.InteractionInstance knockOver = Sims3.Gameplay.Objects.Miscellaneous.TrashcanOutside.KnockOver.Singleton.CreateInstance(trashcans[0], Actor, Actor.InheritedPriority(), Autonomous, false);
                        Actor.InteractionQueue.Add(knockOver);
                    }
                    break;
                case 1:
                    // Every gnome within the radius is kicked over right away. With none nearby,
                    // this prank does nothing.
                    foreach (Sims3.Gameplay.Interfaces.IAmGnome gnome in Queries.GetObjects<Sims3.Gameplay.Interfaces.IAmGnome>(Target.Position, Mailbox.kRadiusAroundMailboxToKickGnomes)) {
                        gnome.KickOverGnome(Actor);
                    }
                    break;
                case 2:
                    // Every flamingo within the radius is kicked over right away.
                    foreach (Sims3.Gameplay.Interfaces.IAmFlamingo flamingo in Queries.GetObjects<Sims3.Gameplay.Interfaces.IAmFlamingo>(Target.Position, Mailbox.kRadiusAroundMailboxToKickFlamingos)) {
                        flamingo.KickOverFlamingo(Actor);
                    }
                    break;
                }
                // Returns true even when the chosen prank found nothing to act on, since the throw
                // itself already happened.
                return true;
            }
            /// <summary>
            /// Throw event handler. It takes the real bill out of the mailbox's invisible list,
            /// puts it into the world at the jig's position, and arms the bill's new-bill alarm.
            /// Once the real bill is visible, the jig and the animation prop are no longer needed.
            /// </summary>
            private void SnapBillToGround(Sims3.SimIFace.StateMachineClient smc, Sims3.SimIFace.IEvent evt) {
                Target.mInvisibleObjectList.Remove(mBillToSnapToGround);
                mBillToSnapToGround.SetPosition(mBillToSnapToGroundPlaceholder.Position);
                mBillToSnapToGround.AddToWorld();
                mBillToSnapToGround.SetAlarmOnNewBill();
                DestroyPlaceholder();
                DestroyProp();
            }
            private sealed class Definition : Sims3.Gameplay.Interactions.InteractionDefinition<Sims3.Gameplay.Actors.Sim, Mailbox, PutMail> {
                protected override bool Test(Sims3.Gameplay.Actors.Sim a, Mailbox target, bool isAutonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    // Offered only to a Sim whose service is the mail carrier, and only while the
                    // mailbox has invisible mail to deliver.
                    return a.Service != null && a.Service.ServiceType == Sims3.Gameplay.Services.ServiceType.MailCarrier && target.HasInvisibleMail;
                }
                public Definition() {
                }
            }
        }
        /// <summary>
        /// Lets a Good or an Evil Sim donate to a charity from the mailbox, at most once per game
        /// day. Definition.AddInteractions builds one menu entry for each charity and affordable
        /// amount, and each entry carries its own amount and mood strength.
        /// </summary>
        private sealed class DonateToCharity : Sims3.Gameplay.Interactions.Interaction<Sims3.Gameplay.Actors.Sim, Mailbox> {
            /// <summary>
            /// Prefix for this interaction's strings. LocalizeString adds the ':' before the name,
            /// for example "Gameplay/Core/Mailbox/DonateToCharity:DonationAmount".
            /// </summary>
            private const string sLocalizationKey = "Gameplay/Core/Mailbox/DonateToCharity";
            [Sims3.SimIFace.TunableComment("Range: Simoleons.  Description:  Tunable amount to donate to charity.  There are three total options.")]
            [Sims3.SimIFace.Tunable]
            private static int kLowSimoleonsToDonate = 100;
            [Sims3.SimIFace.TunableComment("Range: Positive integers.  Description:  Mood benefit for a low donation.")]
            [Sims3.SimIFace.Tunable]
            private static int kLowCharitableBuffMood = 10;
            [Sims3.SimIFace.TunableComment("Range: Simoleons.  Description:  Tunable amount to donate to charity.  There are three total options.")]
            [Sims3.SimIFace.Tunable]
            private static int kMediumSimoleonsToDonate = 250;
            [Sims3.SimIFace.Tunable]
            [Sims3.SimIFace.TunableComment("Range: Positive integers.  Description:  Mood benefit for a medium donation.")]
            private static int kMediumCharitableBuffMood = 20;
            [Sims3.SimIFace.TunableComment("Range: Simoleons.  Description:  Tunable amount to donate to charity.  There are three total options.")]
            [Sims3.SimIFace.Tunable]
            private static int kHighSimoleonsToDonate = 500;
            [Sims3.SimIFace.Tunable]
            [Sims3.SimIFace.TunableComment("Range: Positive integers.  Description:  Mood benefit for a high donation.")]
            private static int kHighCharitableBuffMood = 30;
            /// <summary>
            /// The registered definition has no amount or charity. The pie menu shows the entries
            /// built by its AddInteractions.
            /// </summary>
            public static readonly Sims3.Gameplay.Interactions.InteractionDefinition Singleton = new Definition();
            private static string LocalizeString(string name, params object[] parameters) {
                return Sims3.Gameplay.Utilities.Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
            }
            public override string GetInteractionName() {
                // Names the run after the charity of the menu entry that was chosen. The shared
                // Singleton carries an empty charity name.
                Definition definition = InteractionDefinition as Definition;
                return LocalizeString("InteractionInstanceName", definition.CharityName);
            }
            protected override bool Run() {
                // Prefers the Sim's own door and falls back to a random door from GetDoors.
                Sims3.Gameplay.Core.MailboxDoor door = Target.GetDoorOfSim(Actor) ?? Target.GetAnyDoor();
                // Routing failure, no door, or a cancel during the route all end the run before
                // StandardEntry.
                if (door == null || !Actor.RouteToSlotAndCheckInUse(Target, door.Slot) || Actor.HasExitReason(Sims3.Gameplay.Actors.ExitReason.Canceled)) {
                    return false;
                }
                Definition definition = InteractionDefinition as Definition;
                // The amount comes from the chosen menu entry, for example 250 for the middle
                // tier, not straight from the tunables.
                int donation = definition.Simoleons;
                // Checked before animating. A shortfall marks the Sim's exit as canceled by script
                // without entering the graph.
                if (donation > Actor.FamilyFunds) {
                    Actor.AddExitReason(Sims3.Gameplay.Actors.ExitReason.CanceledByScript);
                    return false;
                }
                bool success = true;
                StandardEntry();
                EnterStateMachine("mailbox", "Enter", "x", "mailbox");
                SetActor("wallMailboxes", Target);
                SetParameter("IsWallMailbox", Target.IsWallMailboxVariant);
                door.SetAnimParams(mCurrentStateMachine);
                bool flagWasUp = Target.FlagUp;
                SetParameter("IsFlagAlreadyUp", flagWasUp);
                // Commodity updates run from here until EndCommodityUpdates, covering both the
                // trap path and the donation path.
                BeginCommodityUpdates();
                // The trap can fire only when a booby trap component exists and allows this Sim. A
                // fired trap replaces the donation entirely and marks the run as failed.
                bool canTriggerTrap = Target.BoobyTrapComponent != null ? Target.BoobyTrapComponent.CanTriggerTrap(Actor.SimDescription) : false;
                if (canTriggerTrap && Target.TriggerTrap(Actor)) {
                    success = false;
                } else {
                    door.SetProductVersionForDoorAnim(mCurrentStateMachine);
                    AnimateSim("Put Mail s1");
                    door.UnsetProductVersionForDoorAnim(mCurrentStateMachine);
                    AnimateSim("Put Mail");
                    // Funds are read again here, after routing and the put-mail clips. A shortfall
                    // at this point adds the amount to the Sim's UnpaidBills, shows a notification
                    // from the Sim, and marks the run as failed. With enough money, the amount is
                    // taken from the family funds.
                    if (donation > Actor.FamilyFunds) {
                        Actor.UnpaidBills += donation;
                        string message = LocalizeString("NotEnoughMoneyUnpaidBills", Actor);
                        Sims3.UI.StyledNotification.Format format = new Sims3.UI.StyledNotification.Format(message, Target.ObjectId, Actor.ObjectId, Sims3.UI.StyledNotification.NotificationStyle.kSimTalking);
                        Sims3.UI.StyledNotification.Show(format);
                        success = false;
                    } else {
                        Actor.ModifyFunds(-donation);
                    }
                    // The trait rewards and the day stamp follow either payment path. A Good Sim
                    // gets the donation event and the Charitable buff. An Evil Sim gets the
                    // undermining event, FiendishlyDelighted and an evil laugh after the
                    // interaction. Both buffs use the entry's mood strength, for example 30 for
                    // the 500 donation.
                    if (Actor.HasTrait(Sims3.Gameplay.ActorSystems.TraitNames.Good)) {
                        Sims3.Gameplay.EventSystem.EventTracker.SendEvent(new Sims3.Gameplay.EventSystem.IncrementalEvent(Sims3.Gameplay.EventSystem.EventTypeId.kDonatedToCharity, Actor, (Sims3.Gameplay.Interfaces.IGameObject)null, (float)donation));
                        Actor.BuffManager.AddElement(Sims3.Gameplay.ActorSystems.BuffNames.Charitable, definition.MoodStrength, Sims3.Gameplay.ActorSystems.Origin.FromCharity);
                    } else if (Actor.HasTrait(Sims3.Gameplay.ActorSystems.TraitNames.Evil)) {
                        Sims3.Gameplay.EventSystem.EventTracker.SendEvent(new Sims3.Gameplay.EventSystem.IncrementalEvent(Sims3.Gameplay.EventSystem.EventTypeId.kDonatedToUndermineCharity, Actor, (Sims3.Gameplay.Interfaces.IGameObject)null, (float)donation));
                        Actor.BuffManager.AddElement(Sims3.Gameplay.ActorSystems.BuffNames.FiendishlyDelighted, definition.MoodStrength, Sims3.Gameplay.ActorSystems.Origin.FromEvilCharity);
                        Actor.PlayReaction(Sims3.Gameplay.ActorSystems.ReactionTypes.EvilLaugh, Sims3.Gameplay.ActorSystems.ReactionSpeed.AfterInteraction);
                    }
                    // Whole elapsed game days. Definition.Test allows the next donation only after
                    // this count has grown; for example, a Sim stamped on day 4 is offered the
                    // donation again from day 5.
                    Actor.DonatedToCharityTime = (int)Sims3.Gameplay.Utilities.SimClock.ElapsedTime(Sims3.Gameplay.Utilities.TimeUnit.Days);
                    Sims3.SimIFace.Audio.StartSound("ui_object_buy");
                }
                // Success is false after a fired trap or a late shortfall, and commodity updates
                // end before the exit clip.
                EndCommodityUpdates(success);
                AnimateSim("Exit");
                StandardExit();
                return success;
            }
            public DonateToCharity() {
            }
            /// <summary>
            /// The parameterless constructor builds the registered Singleton. The five-argument
            /// constructor is used by CreatePair for each menu entry.
            /// </summary>
            private sealed class Definition : Sims3.Gameplay.Interactions.InteractionDefinition<Sims3.Gameplay.Actors.Sim, Mailbox, DonateToCharity> {
                public string[] MenuPath;
                public int Simoleons;
                public int MoodStrength;
                /// <summary>
                /// Empty defaults let GetInteractionName and the instance name run on the Singleton
                /// without null text.
                /// </summary>
                public string MenuText = string.Empty;
                public string CharityName = string.Empty;
                public Definition() {
                }
                public Definition(string menuText, string[] menuPath, string charityName, int simoleons, int moodStrength) {
                    MenuText = menuText;
                    MenuPath = menuPath;
                    CharityName = charityName;
                    MoodStrength = moodStrength;
                    Simoleons = simoleons;
                }
                /// <summary>
                /// The path is a one-element submenu naming the charity, so the amounts are grouped
                /// under their charity.
                /// </summary>
                public override string[] GetPath(bool isFemale) {
                    return MenuPath;
                }
                /// <summary>
                /// Worked example with the default tuning. Funds of 300 add the 250 and 100 entries
                /// under each charity. Funds of exactly 500 also add only those two, because each
                /// tier needs strictly more money than its amount. Funds of exactly 100 pass the
                /// early return but add nothing, and funds below 100 return at once.
                /// </summary>
                protected override void AddInteractions(Sims3.Gameplay.Autonomy.InteractionObjectPair iop, Sims3.Gameplay.Actors.Sim actor, Mailbox target, List<Sims3.Gameplay.Autonomy.InteractionObjectPair> results) {
                    int funds = actor.FamilyFunds;
                    if (funds < kLowSimoleonsToDonate) {
                        return;
                    }
                    // Good Sims see the plain wording and all others the evil wording; Test has
                    // already limited the actor to Good or Evil.
                    string pathKey = actor.HasTrait(Sims3.Gameplay.ActorSystems.TraitNames.Good) ? "InteractionName" : "EvilInteractionName";
                    // Charity.GetCharityName yields string keys. Each key is localized for the
                    // actor's gender, and that localized name is both shown and stored in the
                    // entry.
                    foreach (string charityKey in Sims3.Gameplay.ActorSystems.Charity.GetCharityName(actor)) {
                        string charityName = Sims3.Gameplay.Utilities.Localization.LocalizeString(actor.IsFemale, charityKey);
                        if (funds > kHighSimoleonsToDonate) {
                            results.Add(CreatePair(iop, pathKey, charityName, kHighSimoleonsToDonate, kHighCharitableBuffMood));
                        }
                        if (funds > kMediumSimoleonsToDonate) {
                            results.Add(CreatePair(iop, pathKey, charityName, kMediumSimoleonsToDonate, kMediumCharitableBuffMood));
                        }
                        if (funds > kLowSimoleonsToDonate) {
                            results.Add(CreatePair(iop, pathKey, charityName, kLowSimoleonsToDonate, kLowCharitableBuffMood));
                        }
                    }
                }
                /// <summary>
                /// The entry label is the amount text. The charity name goes into the single
                /// submenu path element, and the new Definition is paired with the original pair's
                /// target.
                /// </summary>
                private static Sims3.Gameplay.Autonomy.InteractionObjectPair CreatePair(Sims3.Gameplay.Autonomy.InteractionObjectPair iop, string pathKey, string charityName, int simoleons, int moodStrength) {
                    string amountText = DonateToCharity.LocalizeString("DonationAmount", simoleons);
                    string[] path = new string[] { DonateToCharity.LocalizeString(pathKey, charityName) };
                    return new Sims3.Gameplay.Autonomy.InteractionObjectPair(new Definition(amountText, path, charityName, simoleons, moodStrength), iop.Target);
                }
                protected override string GetInteractionName(Sims3.Gameplay.Actors.Sim a, Mailbox target, Sims3.Gameplay.Autonomy.InteractionObjectPair interaction) {
                    // The Singleton has no menu text, so it shows a default name.
                    if (string.IsNullOrEmpty(MenuText)) {
                        return DonateToCharity.LocalizeString("DefaultInteractionName");
                    }
                    return MenuText;
                }
                /// <summary>
                /// Requires the Good or Evil trait, a later game day than the last donation stamp,
                /// and more family funds than the low tier. For example, with exactly 100 in funds
                /// the interaction is hidden.
                /// </summary>
                protected override bool Test(Sims3.Gameplay.Actors.Sim a, Mailbox target, bool isAutonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    if (a.TraitManager.HasElement(Sims3.Gameplay.ActorSystems.TraitNames.Good) || a.HasTrait(Sims3.Gameplay.ActorSystems.TraitNames.Evil)) {
                        if ((int)Sims3.Gameplay.Utilities.SimClock.ElapsedTime(Sims3.Gameplay.Utilities.TimeUnit.Days) > a.DonatedToCharityTime) {
                            return a.FamilyFunds > kLowSimoleonsToDonate;
                        }
                    }
                    return false;
                }
            }
        }
        /// <summary>
        /// A seated Sim writes thank-you cards to everyone on the couple's pending list, one card
        /// per animation event, and gets a summary notification at the end. The pending list lives
        /// on the relationship between the Sim and the partner.
        /// </summary>
        private sealed class WriteThankYouNotes : Sims3.Gameplay.Interactions.Interaction<Sims3.Gameplay.Actors.Sim, Mailbox> {
            public static readonly Sims3.Gameplay.Interactions.InteractionDefinition Singleton = new Definition();
            /// <summary>
            /// Relationship between the actor and the partner. It holds the pending recipient IDs,
            /// and both of its Sims gain liking toward each recipient.
            /// </summary>
            private Sims3.Gameplay.Socializing.Relationship mCouplesRel;
            /// <summary>
            /// Recipients of this run, in writing order, used for the closing notification.
            /// </summary>
            private List<Sims3.Gameplay.CAS.SimDescription> mPeopleWroteLettersTo = new List<Sims3.Gameplay.CAS.SimDescription>();
            protected override bool Run() {
                // Test already checked for cards, but the check is repeated here in case the list
                // emptied before Run started.
                if (!AreThereCardsToWrite(Actor)) {
                    return false;
                }
                StandardEntry();
                bool success = false;
                // Read once at the start. OnCardComplete works on this same relationship for every
                // card.
                mCouplesRel = Actor.GetRelationship(Actor.Partner, false);
                // Expects a seated Sim: the posture's container is the chair, and the chair's
                // parent is the table. GetPostureCheckScore favours chairs pulled into a surface
                // with a free homework slot.
                Sims3.Gameplay.Abstracts.GameObject chair = Actor.Posture.Container as Sims3.Gameplay.Abstracts.GameObject;
                Sims3.Gameplay.Abstracts.GameObject table = chair.Parent as Sims3.Gameplay.Abstracts.GameObject;
                EnterStateMachine("WriteThankYouNotes", "Enter", "x");
                SetActor("diningchair", chair);
                SetActor("table", table);
                // Persistent rather than one-shot, so every card event 101 reaches OnCardComplete,
                // not just the first.
                AddPersistentScriptEventHandler(101u, new Sims3.SimIFace.SacsEventHandler(OnCardComplete));
                AnimateSim("Loop");
                BeginCommodityUpdates();
                // Loops until an exit reason stops it. OnCardComplete adds Finished once the list
                // is used up or already gone.
                success = DoLoop(Sims3.Gameplay.Actors.ExitReason.Default);
                EndCommodityUpdates(success);
                AnimateSim("Exit");
                // No notification when no card was completed, for example when the Sim is canceled
                // before the first event.
                if (mPeopleWroteLettersTo.Count > 0) {
                    string message;
                    if (mPeopleWroteLettersTo.Count == 1) {
                        message = GetTNSForSinglePerson();
                    } else {
                        message = GetTNSForMultiplePeople();
                    }
                    Actor.ShowTNSIfSelectable(message, Sims3.UI.StyledNotification.NotificationStyle.kGameMessagePositive, Sims3.SimIFace.ObjectGuid.InvalidObjectGuid, Actor.ObjectId);
                }
                StandardExit();
                return success;
            }
            public WriteThankYouNotes() {
            }
            private string GetTNSForSinglePerson() {
                // Single-recipient wording, with the actor and the one recipient as format
                // arguments and gendered by the actor.
                return Mailbox.LocalizeString(Actor.IsFemale, "WriteTYNFinishedTNSSingle", Actor, mPeopleWroteLettersTo[0]);
            }
            /// <summary>
            /// Joins the names for the multi-recipient message. For three recipients, the first two
            /// use the WriteTYNName format and the third uses WriteTYNLastName, and the joined text
            /// fills WriteTYNFinishedTNS.
            /// </summary>
            private string GetTNSForMultiplePeople() {
                string names = "";
                int count = mPeopleWroteLettersTo.Count;
                for (int i = 0; i < count - 1; i++) {
                    names += Mailbox.LocalizeString("WriteTYNName", mPeopleWroteLettersTo[i]);
                }
                names += Mailbox.LocalizeString("WriteTYNLastName", mPeopleWroteLettersTo[count - 1]);
                return Mailbox.LocalizeString(Actor.IsFemale, "WriteTYNFinishedTNS", Actor, names);
            }
            /// <summary>
            /// Called once per finished card. It takes the first pending Sim ID off the
            /// relationship's list, records the recipient, and raises liking toward that recipient
            /// from both partners by the wedding gift's thank-you card gain. When the list becomes
            /// empty it is set to null, which AreThereCardsToWrite also treats as nothing to write,
            /// and the loop is told to finish.
            /// </summary>
            private void OnCardComplete(Sims3.SimIFace.StateMachineClient smc, Sims3.SimIFace.IEvent evt) {
                Sims3.Gameplay.EventSystem.EventTracker.SendEvent(Sims3.Gameplay.EventSystem.EventTypeId.kWroteThankYouNote, Actor);
                List<ulong> simsNeedingLetters = mCouplesRel.SimsNeedingThankyouLetters;
                // A list that is already null ends the loop without writing.
                if (simsNeedingLetters == null) {
                    Actor.AddExitReason(Sims3.Gameplay.Actors.ExitReason.Finished);
                    return;
                }
                ulong simId = simsNeedingLetters[0];
                simsNeedingLetters.Remove(simId);
                Sims3.Gameplay.CAS.SimDescription recipient = Sims3.Gameplay.CAS.SimDescription.Find(simId);
                mPeopleWroteLettersTo.Add(recipient);
                // Relationships are fetched with creation allowed, so a partner who has never met
                // the recipient still gets the liking gain.
                Sims3.Gameplay.Socializing.Relationship relationship = mCouplesRel.SimDescriptionA.GetRelationship(recipient, true);
                relationship.LTR.UpdateLiking(Sims3.Gameplay.Objects.Misc.WeddingGift.kLTRGainForThankYouCard);
                relationship = mCouplesRel.SimDescriptionB.GetRelationship(recipient, true);
                relationship.LTR.UpdateLiking(Sims3.Gameplay.Objects.Misc.WeddingGift.kLTRGainForThankYouCard);
                if (simsNeedingLetters.Count == 0) {
                    mCouplesRel.SimsNeedingThankyouLetters = null;
                    Actor.AddExitReason(Sims3.Gameplay.Actors.ExitReason.Finished);
                }
            }
            /// <summary>
            /// True only when the Sim has a partner, a relationship with that partner exists, and
            /// the pending list is non-null and non-empty.
            /// </summary>
            private static bool AreThereCardsToWrite(Sims3.Gameplay.Actors.Sim actor) {
                if (actor.Partner != null) {
                    Sims3.Gameplay.Socializing.Relationship relationship = actor.GetRelationship(actor.Partner, false);
                    if (relationship != null && relationship.SimsNeedingThankyouLetters != null && relationship.SimsNeedingThankyouLetters.Count > 0) {
                        return true;
                    }
                }
                return false;
            }
            public sealed class Definition : Sims3.Gameplay.Interactions.InteractionDefinition<Sims3.Gameplay.Actors.Sim, Mailbox, WriteThankYouNotes>, Sims3.Gameplay.Interactions.IProvidesPostureCheckScore {
                /// <summary>
                /// Hidden when there is nothing to write. Greyed out with a tooltip when no writing
                /// surface can be found.
                /// </summary>
                protected override bool Test(Sims3.Gameplay.Actors.Sim a, Mailbox target, bool isAutonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    if (!AreThereCardsToWrite(a)) {
                        return false;
                    }
                    if (!DoesWritingSurfaceExist(a.LotCurrent, a)) {
                        greyedOutTooltipCallback = Sims3.Gameplay.Interactions.InteractionInstance.CreateTooltipCallback(Mailbox.LocalizeString("NoWritingSurface"));
                        return false;
                    }
                    return true;
                }
                /// <summary>
                /// Only the ChairScootedIntoSurface condition is scored; every other condition
                /// passes with 1. A chair scores 1 only if its parent surface has an empty
                /// homework-type slot whose available chair is this chair, and 0 otherwise.
                /// </summary>
                public float GetPostureCheckScore(Sims3.Gameplay.Autonomy.CommodityKind condition, Sims3.Gameplay.Autonomy.InteractionObjectPair iop, Sims3.Gameplay.Interfaces.IGameObject target) {
                    if (condition != Sims3.Gameplay.Autonomy.CommodityKind.ChairScootedIntoSurface) {
                        return 1f;
                    }
                    Sims3.Gameplay.Abstracts.GameObject chair = iop.Target as Sims3.Gameplay.Abstracts.GameObject;
                    Sims3.Gameplay.ObjectComponents.ISurface surface = chair.Parent as Sims3.Gameplay.ObjectComponents.ISurface;
                    if (surface != null) {
                        foreach (Sims3.Gameplay.ObjectComponents.SurfaceSlot slot in surface.Surface.AddOn.SurfaceSlots) {
                            if (slot.IsOfSurfaceType(Sims3.Gameplay.ObjectComponents.SurfaceType.Homework) && surface.Surface.IsSlotEmpty(slot.ContainmentSlot) && surface.Surface.GetAvailableChairFromSurfaceSlot(slot) == chair) {
                                return 1f;
                            }
                        }
                    }
                    return 0f;
                }
                /// <summary>
                /// Tests with a temporary Homework jig whether a homework item would fit. It checks
                /// the chair the Sim already sits on first, then any surface on the given lot that
                /// has a free homework slot with an available chair. The finally block destroys the
                /// jig on every exit, including the early true returns.
                /// </summary>
                public static bool DoesWritingSurfaceExist(Lot lot, Sims3.Gameplay.Actors.Sim actor) {
                    Sims3.Gameplay.Interfaces.IGameObject homeworkJig = null;
                    try {
                        homeworkJig = GlobalFunctions.CreateJigFromObject("Homework");
                        if (actor.Posture is Sims3.Gameplay.ActorSystems.SittingPosture) {
                            Sims3.Gameplay.Interfaces.IGameObject chair = actor.Posture.Container;
                            Sims3.Gameplay.ObjectComponents.ISurface chairSurface = chair.Parent as Sims3.Gameplay.ObjectComponents.ISurface;
                            if (chairSurface != null && chairSurface.Surface.DoesChairHaveFreeSurfaceSlot(chair, Sims3.Gameplay.ObjectComponents.SurfaceType.Homework, homeworkJig)) {
                                return true;
                            }
                        }
                        // Searches the lot passed in, which callers give as the Sim's current lot,
                        // not its home lot.
                        foreach (Sims3.Gameplay.ObjectComponents.ISurface lotSurface in lot.GetObjects<Sims3.Gameplay.ObjectComponents.ISurface>()) {
                            if (lotSurface.Surface.HasFreeSurfaceSlotWithAvailableChair(Sims3.Gameplay.ObjectComponents.SurfaceType.Homework, homeworkJig)) {
                                return true;
                            }
                        }
                    } finally {
                        if (homeworkJig != null) {
                            homeworkJig.Destroy();
                            homeworkJig = null;
                        }
                    }
                    return false;
                }
                public Definition() {
                }
            }
        }
        /// <summary>
        /// Puts one given object into the visible mail. The put-mail animation plays when the Sim's
        /// door can be reached; otherwise the object moves without any animation.
        /// </summary>
        public class PlaceItemInMailbox : Sims3.Gameplay.Interactions.Interaction<Sims3.Gameplay.Actors.Sim, Mailbox> {
            public static readonly Sims3.Gameplay.Interactions.InteractionDefinition Singleton = new Definition();
            private Sims3.Gameplay.Interfaces.IGameObject mPackage;
            /// <summary>
            /// Must be set by the code that pushes this interaction; Run returns false while it is
            /// null.
            /// </summary>
            public Sims3.Gameplay.Interfaces.IGameObject mObjectToMoveIntoVisibleList;
            protected override bool Run() {
                if (mObjectToMoveIntoVisibleList == null) {
                    return false;
                }
                Sims3.Gameplay.Core.MailboxDoor door = Target.GetDoorOfSim(Actor);
                // A failed route does not cancel: the else branch below still moves the object,
                // only without animating.
                if (door != null && Actor.RouteToSlotAndCheckInUse(Target, door.Slot)) {
                    StandardEntry();
                    EnterStateMachine("mailbox", "Enter", "x", "mailbox");
                    SetActor("wallMailboxes", Target);
                    SetParameter("IsWallMailbox", Target.IsWallMailboxVariant);
                    door.SetAnimParams(mCurrentStateMachine);
                    // The package is only a hand prop for the clips; the real object is handled by
                    // the transfer below.
                    mPackage = GlobalFunctions.CreateObjectOutOfWorld("Package");
                    SetActor("bills", mPackage);
                    bool flagWasUp = Target.FlagUp;
                    SetParameter("IsFlagAlreadyUp", flagWasUp);
                    door.SetProductVersionForDoorAnim(mCurrentStateMachine);
                    AnimateSim("Put Mail s1");
                    door.UnsetProductVersionForDoorAnim(mCurrentStateMachine);
                    AnimateSim("Put Mail");
                    // Moves the object out of the invisible list when it is there and accepts the
                    // transfer. Otherwise AddMail puts it straight into the visible inventory;
                    // AddMail refuses an object already held in either list.
                    if (!Target.TransferItemToVisibleMail(mObjectToMoveIntoVisibleList)) {
                        Target.AddMail(mObjectToMoveIntoVisibleList, true);
                    }
                    DestroyProp();
                    AnimateSim("Exit");
                    StandardExit();
                } else if (!Target.TransferItemToVisibleMail(mObjectToMoveIntoVisibleList)) {
                    Target.AddMail(mObjectToMoveIntoVisibleList, true);
                }
                // Returns true whenever an object was given, even if both placement attempts
                // returned false.
                return true;
            }
            /// <summary>
            /// Removes the package prop if Run was interrupted before its own DestroyProp.
            /// </summary>
            public override void Cleanup() {
                base.Cleanup();
                DestroyProp();
            }
            public PlaceItemInMailbox() {
            }
            private void DestroyProp() {
                if (mPackage != null) {
                    mPackage.Destroy();
                    mPackage = null;
                }
            }
            private sealed class Definition : Sims3.Gameplay.Interactions.InteractionDefinition<Sims3.Gameplay.Actors.Sim, Mailbox, PlaceItemInMailbox> {
                protected override bool Test(Sims3.Gameplay.Actors.Sim a, Mailbox target, bool isAutonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    return true;
                }
                public Definition() {
                }
            }
        }
        /// <summary>
        /// Writes a love letter while seated, to the Sim whose ID the definition carries; the
        /// interaction's own target is not used as the recipient. WriteLoveLetterMailboxInteraction
        /// pushes it as a continuation once the player has picked someone.
        /// </summary>
        public class WriteLoveLetter : Sims3.Gameplay.Interactions.Interaction<Sims3.Gameplay.Actors.Sim, Sims3.Gameplay.Actors.Sim> {
            public static readonly Sims3.Gameplay.Interactions.InteractionDefinition Singleton = new Definition();
            private ulong mTargetSimID;
            protected override bool Run() {
                Definition definition = InteractionDefinition as Definition;
                // Copied from the definition built for the chosen recipient.
                mTargetSimID = definition.TargetSimID;
                StandardEntry();
                // Same seated setup as the thank-you notes: the chair comes from the posture and
                // the table is the chair's parent.
                Sims3.Gameplay.Abstracts.GameObject chair = Actor.Posture.Container as Sims3.Gameplay.Abstracts.GameObject;
                Sims3.Gameplay.Abstracts.GameObject table = chair.Parent as Sims3.Gameplay.Abstracts.GameObject;
                EnterStateMachine("WriteLoveLetter", "Enter", "x");
                SetActor("diningchair", chair);
                SetActor("table", table);
                BeginCommodityUpdates();
                // Only the exit clip plays, and the commodity updates bracket it.
                AnimateSim("Exit");
                EndCommodityUpdates(true);
                // LoveLetter creates the letter and places it in a mailbox. The send event is then
                // raised with the recipient's mini description.
                LoveLetter.CreateLetterAndPlaceInMailbox(Actor, mTargetSimID, true);
                Sims3.UI.CAS.IMiniSimDescription targetDescription = Sims3.Gameplay.CAS.SimDescription.GetIMiniSimDescription(mTargetSimID);
                Sims3.Gameplay.EventSystem.EventTracker.SendEvent(new Sims3.Gameplay.EventSystem.MiniSimDescriptionTargetEvent(Sims3.Gameplay.EventSystem.EventTypeId.kSendLoveLetterToSim, Actor, targetDescription));
                StandardExit();
                return true;
            }
            public WriteLoveLetter() {
            }
            public sealed class Definition : Sims3.Gameplay.Interactions.InteractionDefinition<Sims3.Gameplay.Actors.Sim, Sims3.Gameplay.Actors.Sim, WriteLoveLetter>, Sims3.Gameplay.Interactions.IProvidesPostureCheckScore {
                public ulong TargetSimID;
                public Definition() {
                }
                public Definition(ulong targetSimID) {
                    TargetSimID = targetSimID;
                }
                /// <summary>
                /// Rejects IDs with no description, recipients that fail CanWriteLetterTo, and lots
                /// without a writing surface; only the last case shows a tooltip.
                /// </summary>
                protected override bool Test(Sims3.Gameplay.Actors.Sim a, Sims3.Gameplay.Actors.Sim target, bool isAutonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    Sims3.UI.CAS.IMiniSimDescription targetDescription = Sims3.Gameplay.CAS.SimDescription.GetIMiniSimDescription(TargetSimID);
                    if (targetDescription == null) {
                        return false;
                    }
                    if (!Mailbox.WriteLoveLetterMailboxInteraction.Definition.CanWriteLetterTo(a.SimDescription, targetDescription)) {
                        return false;
                    }
                    if (!Mailbox.WriteThankYouNotes.Definition.DoesWritingSurfaceExist(a.LotCurrent, a)) {
                        greyedOutTooltipCallback = Sims3.Gameplay.Interactions.InteractionInstance.CreateTooltipCallback(Mailbox.LocalizeString("NoWritingSurface"));
                        return false;
                    }
                    return true;
                }
                /// <summary>
                /// Same scoring as the thank-you notes: a pulled-in chair counts only if it serves
                /// an empty homework slot on its parent surface.
                /// </summary>
                public float GetPostureCheckScore(Sims3.Gameplay.Autonomy.CommodityKind condition, Sims3.Gameplay.Autonomy.InteractionObjectPair iop, Sims3.Gameplay.Interfaces.IGameObject target) {
                    if (condition != Sims3.Gameplay.Autonomy.CommodityKind.ChairScootedIntoSurface) {
                        return 1f;
                    }
                    Sims3.Gameplay.Abstracts.GameObject chair = iop.Target as Sims3.Gameplay.Abstracts.GameObject;
                    Sims3.Gameplay.ObjectComponents.ISurface surface = chair.Parent as Sims3.Gameplay.ObjectComponents.ISurface;
                    if (surface != null) {
                        foreach (Sims3.Gameplay.ObjectComponents.SurfaceSlot slot in surface.Surface.AddOn.SurfaceSlots) {
                            if (slot.IsOfSurfaceType(Sims3.Gameplay.ObjectComponents.SurfaceType.Homework) && surface.Surface.IsSlotEmpty(slot.ContainmentSlot) && surface.Surface.GetAvailableChairFromSurfaceSlot(slot) == chair) {
                                return 1f;
                            }
                        }
                    }
                    return 0f;
                }
            }
        }
        /// <summary>
        /// Mailbox entry point for love letters. It lists eligible Sims from all of the actor's
        /// relationships, lets the player pick one, and continues into WriteLoveLetter with that
        /// Sim's ID.
        /// </summary>
        public class WriteLoveLetterMailboxInteraction : Sims3.Gameplay.Interactions.Interaction<Sims3.Gameplay.Actors.Sim, Mailbox> {
            public static readonly Sims3.Gameplay.Interactions.InteractionDefinition Singleton = new Definition();
            protected override bool Run() {
                List<Sims3.UI.PhoneSimPicker.SimPickerInfo> candidates = GetSimsCanWriteLetterTo();
                // No eligible Sim means no picker is shown.
                if (candidates.Count == 0) {
                    return false;
                }
                string title = GetInteractionName();
                // The interaction name is used as both title strings of the picker. A null or
                // empty result means the player closed it without choosing.
                List<object> selection = Sims3.UI.PhoneSimPicker.Show(true, (Sims3.UI.ModalDialog.PauseMode)2, candidates, title, title, Sims3.Gameplay.Utilities.Localization.LocalizeString("Ui/Caption/ObjectPicker:Cancel"), 1, true);
                if (selection == null || selection.Count == 0) {
                    return false;
                }
                // Only the first selected entry is used; an entry that is not a mini description
                // ends the run with false.
                Sims3.UI.CAS.IMiniSimDescription chosen = selection[0] as Sims3.UI.CAS.IMiniSimDescription;
                if (chosen != null) {
                    // The continuation targets the actor itself, and the chosen Sim travels in the
                    // definition's TargetSimID.
                    Sims3.Gameplay.Interactions.InteractionDefinition writeDefinition = new Mailbox.WriteLoveLetter.Definition(chosen.SimDescriptionId);
                    return Actor.InteractionQueue.TryPushAsContinuation(this, writeDefinition, Actor);
                }
                return false;
            }
            public WriteLoveLetterMailboxInteraction() {
            }
            /// <summary>
            /// Relationships include Sims outside the world. A relationship whose other Sim has no
            /// mini description is skipped.
            /// </summary>
            private List<Sims3.UI.PhoneSimPicker.SimPickerInfo> GetSimsCanWriteLetterTo() {
                Sims3.Gameplay.CAS.SimDescription actorDescription = Actor.SimDescription;
                List<Sims3.UI.PhoneSimPicker.SimPickerInfo> result = new List<Sims3.UI.PhoneSimPicker.SimPickerInfo>();
                foreach (Sims3.UI.CAS.IMiniRelationship relationship in Sims3.Gameplay.Socializing.Relationship.GetAllInAndOutOfWorld(actorDescription)) {
                    Sims3.UI.CAS.IMiniSimDescription other = Sims3.Gameplay.CAS.SimDescription.GetIMiniSimDescription(relationship.GetOtherSimDescriptionId(actorDescription));
                    if (other != null && Definition.CanWriteLetterTo(actorDescription, other)) {
                        result.Add(Sims3.UI.PhoneSimPicker.CreateForeignSimPickerInfo(actorDescription, other, relationship));
                    }
                }
                return result;
            }
            public sealed class Definition : Sims3.Gameplay.Interactions.InteractionDefinition<Sims3.Gameplay.Actors.Sim, Mailbox, WriteLoveLetterMailboxInteraction> {
                protected override bool Test(Sims3.Gameplay.Actors.Sim a, Mailbox target, bool isAutonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    // DoesSimExistToWriteLetterTo stops at the first eligible Sim rather than
                    // building the full list that Run uses.
                    if (!DoesSimExistToWriteLetterTo(a)) {
                        return false;
                    }
                    if (!Mailbox.WriteThankYouNotes.Definition.DoesWritingSurfaceExist(a.LotCurrent, a)) {
                        greyedOutTooltipCallback = Sims3.Gameplay.Interactions.InteractionInstance.CreateTooltipCallback(Mailbox.LocalizeString("NoWritingSurface"));
                        return false;
                    }
                    return true;
                }
                private static bool DoesSimExistToWriteLetterTo(Sims3.Gameplay.Actors.Sim actor) {
                    Sims3.Gameplay.CAS.SimDescription actorDescription = actor.SimDescription;
                    foreach (Sims3.UI.CAS.IMiniRelationship relationship in Sims3.Gameplay.Socializing.Relationship.GetAllInAndOutOfWorld(actorDescription)) {
                        Sims3.UI.CAS.IMiniSimDescription other = Sims3.Gameplay.CAS.SimDescription.GetIMiniSimDescription(relationship.GetOtherSimDescriptionId(actorDescription));
                        if (other != null && CanWriteLetterTo(actorDescription, other)) {
                            return true;
                        }
                    }
                    return false;
                }
                /// <summary>
                /// Eligibility rules, in order: the recipient is a teen or older; both Sims are
                /// teens or neither is (a teen writer and a young adult recipient fail the XOR);
                /// the recipient is human, alive, and outside the writer's household; not in an
                /// alien household; not related closely enough to rule out romance; not an NPC
                /// roommate; and without one specific occult type. The household, roommate and
                /// occult checks run only when the mini description is a full SimDescription.
                /// </summary>
                public static bool CanWriteLetterTo(Sims3.Gameplay.CAS.SimDescription actorSD, Sims3.UI.CAS.IMiniSimDescription targetMSD) {
                    if (!targetMSD.TeenOrAbove) {
                        return false;
                    }
                    if (actorSD.Teen ^ targetMSD.Teen) {
                        return false;
                    }
                    if (!targetMSD.IsHuman) {
                        return false;
                    }
                    if (targetMSD.IsDead) {
                        return false;
                    }
                    if (targetMSD.IsMemberOfMyHousehold(actorSD)) {
                        return false;
                    }
                    Sims3.Gameplay.CAS.SimDescription targetDescription = targetMSD as Sims3.Gameplay.CAS.SimDescription;
                    Sims3.Gameplay.CAS.Household targetHousehold = targetDescription == null ? null : targetDescription.Household;
                    if (targetHousehold != null && targetHousehold.IsAlienHousehold) {
                        return false;
                    }
                    if (actorSD.Genealogy.IsSufficientlyRelatedToRuleOutRomance(targetMSD.CASGenealogy as Sims3.Gameplay.Socializing.Genealogy)) {
                        return false;
                    }
                    if (targetDescription != null && Sims3.Gameplay.CAS.Household.RoommateManager.IsNPCRoommate(targetDescription)) {
                        return false;
                    }
                    if (targetDescription != null && targetDescription.OccultManager.HasOccultType((Sims3.UI.Hud.OccultTypes)8192u)) {
                        return false;
                    }
                    return true;
                }
                public Definition() {
                }
            }
        }
        /// <summary>
        /// Debug: gives the Unbreakable upgrade to every object on the mailbox's lot that offers it
        /// and does not have it yet, then reports the count. For example, 3 such objects among 20
        /// report "You upgraded 3 objects to be unbreakable."
        /// </summary>
        public class DEBUG_MakeAllObjectsUnbreakable : Sims3.Gameplay.Interactions.ImmediateInteraction<Sims3.Gameplay.Actors.Sim, Mailbox> {
            public static readonly Sims3.Gameplay.Interactions.InteractionDefinition Singleton = new Definition();
            protected override bool Run() {
                int upgradedCount = 0;
                foreach (Sims3.Gameplay.Abstracts.GameObject obj in Target.LotCurrent.GetObjects<Sims3.Gameplay.Abstracts.GameObject>()) {
                    if (obj.UpgradableComponent != null && obj.UpgradableComponent.PossibleUpgrades != null && obj.UpgradableComponent.PossibleUpgrades.Contains(Sims3.Gameplay.ObjectComponents.Upgrade.Unbreakable) && obj.UpgradableComponent.CurrentUpgrade != Sims3.Gameplay.ObjectComponents.Upgrade.Unbreakable) {
                        obj.UpgradableComponent.CurrentUpgrade = Sims3.Gameplay.ObjectComponents.Upgrade.Unbreakable;
                        upgradedCount++;
                    }
                }
                string message = string.Format("You upgraded {0} objects to be unbreakable.", upgradedCount);
                Sims3.UI.StyledNotification.Format format = new Sims3.UI.StyledNotification.Format(message, Sims3.UI.StyledNotification.NotificationStyle.kGameMessagePositive);
                Sims3.UI.StyledNotification.Show(format);
                return true;
            }
            public DEBUG_MakeAllObjectsUnbreakable() {
            }
            [Sims3.Gameplay.Autonomy.DoesntRequireTuning]
            private sealed class Definition : Sims3.Gameplay.Interactions.ActorlessInteractionDefinition<Sims3.Gameplay.Actors.Sim, Mailbox, DEBUG_MakeAllObjectsUnbreakable> {
                protected override string GetInteractionName(Sims3.Gameplay.Actors.Sim a, Mailbox target, Sims3.Gameplay.Autonomy.InteractionObjectPair interaction) {
                    return "Upgrade Breakable Objects to Unbreakable";
                }
                protected override bool Test(Sims3.Gameplay.Actors.Sim a, Mailbox target, bool isAutonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    // Offered only on the lot of the active household.
                    return target.LotCurrent != null && target.LotCurrent.Household != null && target.LotCurrent.Household == Sims3.Gameplay.CAS.Household.ActiveHousehold;
                }
                public Definition() {
                }
            }
        }
        /// <summary>
        /// Debug toggle for the static sAutoPayBills flag. The menu name shows the action the next
        /// click will take.
        /// </summary>
        public class DEBUG_AutoPayBills : Sims3.Gameplay.Interactions.ImmediateInteraction<Sims3.Gameplay.Actors.Sim, Mailbox> {
            public static readonly Sims3.Gameplay.Interactions.InteractionDefinition Singleton = new Definition();
            protected override bool Run() {
                Mailbox.sAutoPayBills = !Mailbox.sAutoPayBills;
                return true;
            }
            public DEBUG_AutoPayBills() {
            }
            [Sims3.Gameplay.Autonomy.DoesntRequireTuning]
            private sealed class Definition : Sims3.Gameplay.Interactions.ActorlessInteractionDefinition<Sims3.Gameplay.Actors.Sim, Mailbox, DEBUG_AutoPayBills> {
                protected override string GetInteractionName(Sims3.Gameplay.Actors.Sim a, Mailbox target, Sims3.Gameplay.Autonomy.InteractionObjectPair interaction) {
                    if (!Mailbox.sAutoPayBills) {
                        return "AutoPay Bills";
                    }
                    return "Disable AutoPay Bills";
                }
                protected override bool Test(Sims3.Gameplay.Actors.Sim a, Mailbox target, bool isAutonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    return target.LotCurrent != null && target.LotCurrent.Household != null && target.LotCurrent.Household == Sims3.Gameplay.CAS.Household.ActiveHousehold;
                }
                public Definition() {
                }
            }
        }
        /// <summary>
        /// Debug: sends a random stray of the chosen species to the mailbox's lot for a visit
        /// length typed in by the player.
        /// </summary>
        public class Debug_ScheduleStray : Sims3.Gameplay.Interactions.ImmediateInteraction<Sims3.Gameplay.Actors.Sim, Mailbox> {
            public static readonly Sims3.Gameplay.Interactions.InteractionDefinition Singleton = new Definition();
            /// <summary>
            /// Default visit length; the dialog in Run replaces it each time.
            /// </summary>
            private float mVisitLength = 30f;
            protected override bool Run() {
                Definition definition = InteractionDefinition as Definition;
                List<Sims3.Gameplay.CAS.SimDescription> strays = new List<Sims3.Gameplay.CAS.SimDescription>(Sims3.Gameplay.PetSystems.StrayPets.GetStrayPets(true));
                List<Sims3.Gameplay.CAS.SimDescription> cats = new List<Sims3.Gameplay.CAS.SimDescription>();
                List<Sims3.Gameplay.CAS.SimDescription> dogs = new List<Sims3.Gameplay.CAS.SimDescription>();
                // Every stray that is not a cat goes into the dog list.
                foreach (Sims3.Gameplay.CAS.SimDescription stray in strays) {
                    if (stray.IsCat) {
                        cats.Add(stray);
                    } else {
                        dogs.Add(stray);
                    }
                }
                Sims3.Gameplay.CAS.SimDescription chosenStray;
                if (definition.Species == Sims3.SimIFace.CAS.CASAgeGenderFlags.Cat) {
                    chosenStray = RandomUtil.GetRandomObjectFromList<Sims3.Gameplay.CAS.SimDescription>(cats);
                } else {
                    chosenStray = RandomUtil.GetRandomObjectFromList<Sims3.Gameplay.CAS.SimDescription>(dogs);
                }
                string prompt = Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Objects/Core/Mailbox/TriggerStray:VisitLength");
                // Falls back to 30 when the typed text does not parse; the dialog also starts with
                // 30 filled in.
                mVisitLength = Sims3.Gameplay.Utilities.ParserFunctions.ParseFloat(Sims3.UI.StringInputDialog.Show(prompt, prompt, "30", true), 30f);
                // A null pick sends nothing, but the interaction still reports success.
                if (chosenStray != null) {
                    Sims3.Gameplay.PetSystems.StrayPets.SendStrayToLot(chosenStray, Target.LotCurrent, mVisitLength);
                }
                return true;
            }
            public Debug_ScheduleStray() {
            }
            [Sims3.Gameplay.Autonomy.DoesntRequireTuning]
            private sealed class Definition : Sims3.Gameplay.Interactions.ImmediateInteractionDefinition<Sims3.Gameplay.Actors.Sim, Mailbox, Debug_ScheduleStray> {
                private string[] mMenuPath;
                private string mName;
                public Sims3.SimIFace.CAS.CASAgeGenderFlags Species;
                public Definition() {
                }
                private Definition(Sims3.SimIFace.CAS.CASAgeGenderFlags species, string[] path, string name) {
                    mMenuPath = path;
                    mName = name;
                    Species = species;
                }
                protected override string GetInteractionName(Sims3.Gameplay.Actors.Sim a, Mailbox target, Sims3.Gameplay.Autonomy.InteractionObjectPair interaction) {
                    return mName;
                }
                protected override bool Test(Sims3.Gameplay.Actors.Sim a, Mailbox target, bool isAutonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    // Greyed out with a tooltip when there are no strays at all. A species with no
                    // strays is still offered and does nothing.
                    if (Sims3.Gameplay.PetSystems.StrayPets.GetStrayPets(true).Count == 0) {
                        greyedOutTooltipCallback = Sims3.Gameplay.Interactions.InteractionInstance.CreateTooltipCallback(Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Objects/Core/Mailbox/TriggerStray:NoStraysAvailable"));
                        return false;
                    }
                    return true;
                }
                /// <summary>
                /// Adds two entries, Cat and Dog, under one submenu whose label ends in an
                /// ellipsis.
                /// </summary>
                protected override void AddInteractions(Sims3.Gameplay.Autonomy.InteractionObjectPair iop, Sims3.Gameplay.Actors.Sim actor, Mailbox target, List<Sims3.Gameplay.Autonomy.InteractionObjectPair> results) {
                    string[] path = new string[] { Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Objects/Core/Mailbox/TriggerStray:InteractionName") + Sims3.Gameplay.Utilities.Localization.Ellipsis };
                    Definition definition = new Definition(Sims3.SimIFace.CAS.CASAgeGenderFlags.Cat, path, Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Objects/Core/Mailbox/TriggerStray:Cat"));
                    results.Add(new Sims3.Gameplay.Autonomy.InteractionObjectPair(definition, target));
                    definition = new Definition(Sims3.SimIFace.CAS.CASAgeGenderFlags.Dog, path, Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Objects/Core/Mailbox/TriggerStray:Dog"));
                    results.Add(new Sims3.Gameplay.Autonomy.InteractionObjectPair(definition, target));
                }
                public override string[] GetPath(bool isFemale) {
                    return mMenuPath;
                }
            }
        }
        /// <summary>
        /// Collects all visible mail into the Sim's inventory, playing the get-mail animation
        /// unless a booby trap fires first. The menu entries come from the mailbox's unit data, one
        /// per unit.
        /// </summary>
        internal sealed class GetMail : Sims3.Gameplay.Interactions.Interaction<Sims3.Gameplay.Actors.Sim, Mailbox> {
            public static readonly Sims3.Gameplay.Interactions.InteractionDefinition Singleton = new Definition();
            /// <summary>
            /// A second definition labelled as getting bills, whose test always passes.
            /// </summary>
            public static readonly Sims3.Gameplay.Interactions.InteractionDefinition FakeSingleton = new FakeGetMailDefinition();
            private Sims3.Gameplay.Abstracts.GameObject mObjectInHand;
            private sealed class Definition : Sims3.Gameplay.Interactions.InteractionDefinition<Sims3.Gameplay.Actors.Sim, Mailbox, Mailbox.GetMail> {
                /// <summary>
                /// Null on the Singleton. AddInteractions builds one definition per unit entry, and
                /// GetInteractionName, Test and GetPath read this field.
                /// </summary>
                private Mailbox.GetMailInteractionApartmentUnitData mUnitData;
                public Definition() {
                }
                public Definition(Mailbox.GetMailInteractionApartmentUnitData data) {
                    mUnitData = data;
                }
                protected override string GetInteractionName(Sims3.Gameplay.Actors.Sim a, Mailbox target, Sims3.Gameplay.Autonomy.InteractionObjectPair interaction) {
                    return mUnitData.mText;
                }
                /// <summary>
                /// Only Sims who live on the mailbox's lot can get mail, and only while the flag is
                /// up, that is while visible mail exists. An entry for a virtual unit is greyed out
                /// with a tooltip.
                /// </summary>
                protected override bool Test(Sims3.Gameplay.Actors.Sim a, Mailbox target, bool isAutonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    if (a.LotHome != target.mLotCurrent) {
                        return false;
                    }
                    if (!target.FlagUp) {
                        return false;
                    }
                    if (mUnitData.mIsVirtual) {
                        greyedOutTooltipCallback = () => Mailbox.LocalizeString("WrongUnitGreyedOutTooltip");
                        return false;
                    }
                    return true;
                }
                protected override void AddInteractions(Sims3.Gameplay.Autonomy.InteractionObjectPair iop, Sims3.Gameplay.Actors.Sim actor, Mailbox target, List<Sims3.Gameplay.Autonomy.InteractionObjectPair> results) {
                    // One pie-menu entry per unit; the base mailbox returns a single non-virtual
                    // unit.
                    foreach (Mailbox.GetMailInteractionApartmentUnitData unitData in target.GetUnitData()) {
                        results.Add(new Sims3.Gameplay.Autonomy.InteractionObjectPair(new Definition(unitData), target));
                    }
                }
                public override string[] GetPath(bool isFemale) {
                    return mUnitData.mPath;
                }
            }
            private sealed class FakeGetMailDefinition : Sims3.Gameplay.Interactions.InteractionDefinition<Sims3.Gameplay.Actors.Sim, Mailbox, Mailbox.GetMail> {
                protected override string GetInteractionName(Sims3.Gameplay.Actors.Sim a, Mailbox target, Sims3.Gameplay.Autonomy.InteractionObjectPair interaction) {
                    return Mailbox.LocalizeString("GetBills");
                }
                protected override bool Test(Sims3.Gameplay.Actors.Sim a, Mailbox target, bool isAutonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    return true;
                }
                public FakeGetMailDefinition() {
                }
            }
            protected override bool Run() {
                Sims3.Gameplay.Core.MailboxDoor door = Target.GetDoorOfSim(Actor);
                if (door == null || !Actor.RouteToSlotAndCheckInUse(Target, door.Slot)) {
                    return false;
                }
                bool grabbed = false;
                StandardEntry();
                EnterStateMachine("mailbox", "Enter", "x", "mailbox");
                SetActor("wallMailboxes", Target);
                SetParameter("IsWallMailbox", Target.IsWallMailboxVariant);
                door.SetAnimParams(mCurrentStateMachine);
                // The hand prop shows a bill when the visible mail holds any bill, and a package
                // otherwise.
                string propName = Target.Inventory.AmountIn<Bill>() > 0 ? "Bill" : "Package";
                mObjectInHand = GlobalFunctions.CreateObjectOutOfWorld(propName, "Sims3.Gameplay.Core.Null", (Sims3.SimIFace.Simulator.ObjectInitParameters)null) as Sims3.Gameplay.Abstracts.GameObject;
                SetActor("bills", mObjectInHand);
                bool flagWasUp = Target.FlagUp;
                SetParameter("IsFlagAlreadyUp", flagWasUp);
                door.SetProductVersionForDoorAnim(mCurrentStateMachine);
                bool canTriggerTrap = Target.BoobyTrapComponent != null ? Target.BoobyTrapComponent.CanTriggerTrap(Actor.SimDescription) : false;
                // A fired trap jumps straight to the get-mail state without grabbing anything, so
                // grabbed stays false.
                if (canTriggerTrap && Target.TriggerTrap(Actor)) {
                    EnterState("x", "Get Mail");
                } else {
                    AnimateSim("Get Mail");
                    // GrabMail reports false when any item could not be moved into the Sim's
                    // inventory. The flag-down clip plays either way.
                    grabbed = Target.GrabMail(Actor);
                    door.UnsetProductVersionForDoorAnim(mCurrentStateMachine);
                    AnimateSim("Put Flag Down");
                }
                // The prop is detached from the graph before it is destroyed, and then the exit
                // clip plays.
                RemoveActor("bills");
                mObjectInHand.Destroy();
                mObjectInHand = null;
                AnimateSim("Exit");
                StandardExit();
                // False after a fired trap or an incomplete transfer, even though the animation
                // finished.
                return grabbed;
            }
            /// <summary>
            /// Destroys the prop if Run did not get as far as its own destroy.
            /// </summary>
            public override void Cleanup() {
                base.Cleanup();
                if (mObjectInHand != null) {
                    mObjectInHand.Destroy();
                    mObjectInHand = null;
                }
            }
            public GetMail() {
            }
        }
        /// <summary>
        /// Pays every household bill at once, using a bill from the mailbox, from the lot floor or
        /// from the Sim's inventory as the one handed over. Definition stores the totals it finds
        /// in Test for the menu label.
        /// </summary>
        private sealed class PayAllBills : Sims3.Gameplay.Interactions.Interaction<Sims3.Gameplay.Actors.Sim, Mailbox> {
            public static readonly Sims3.Gameplay.Interactions.InteractionDefinition Singleton = new Definition();
            /// <summary>
            /// Animation-only bill prop, created only when no real bill is being carried. It is
            /// destroyed after paying or in Cleanup.
            /// </summary>
            private Sims3.Gameplay.Interfaces.IGameObject mTemporaryBillProp;
            private sealed class Definition : Sims3.Gameplay.Interactions.InteractionDefinition<Sims3.Gameplay.Actors.Sim, Mailbox, Mailbox.PayAllBills> {
                /// <summary>
                /// Persistable holder for the Sim who holds the bills, so the greyed-out tooltip
                /// delegate can name that Sim.
                /// </summary>
                [Sims3.SimIFace.Persistable] private class GreyedOutTooltipHelper {
                    private Sims3.Gameplay.Actors.Sim mBillPossessor;
                    private GreyedOutTooltipHelper() {
                    }
                    public GreyedOutTooltipHelper(Sims3.Gameplay.Actors.Sim billPossessor) {
                        mBillPossessor = billPossessor;
                    }
                    public string OneOtherSimHoldsBills() {
                        return Sims3.Gameplay.Utilities.Localization.LocalizeString(mBillPossessor.IsFemale, "Gameplay/Core/Bill:OneOtherSimHoldsBills", mBillPossessor);
                    }
                }
                /// <summary>
                /// Filled by Test and read by GetInteractionName. For example, two bills of 150 and
                /// 200 show the plural wording with a total of 350.
                /// </summary>
                private uint mTotalDueAmount;
                private List<Bill> mAllBills = new List<Bill>();
                public Definition() {
                }
                protected override string GetInteractionName(Sims3.Gameplay.Actors.Sim a, Mailbox target, Sims3.Gameplay.Autonomy.InteractionObjectPair interaction) {
                    string payText = mAllBills.Count > 1 ? Mailbox.LocalizeString("PayAllBills") : Mailbox.LocalizeString("PayBill");
                    return Mailbox.LocalizeString("PayBillText", payText, mTotalDueAmount);
                }
                protected override bool Test(Sims3.Gameplay.Actors.Sim a, Mailbox target, bool isAutonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    // NPC roommates never pay, and only Sims living on the mailbox's lot are
                    // offered the interaction.
                    if (Sims3.Gameplay.CAS.Household.RoommateManager.IsNPCRoommate(a)) {
                        return false;
                    }
                    if (a.LotHome != target.mLotCurrent) {
                        return false;
                    }
                    mAllBills = new List<Bill>();
                    List<Bill> mailboxBills = new List<Bill>();
                    List<Bill> inventoryBills = new List<Bill>();
                    // Bill.GetTotalAmountForAllBillsInHousehold fills the all, mailbox and
                    // inventory lists and returns the total. Nothing to pay, or a zero total,
                    // hides the interaction.
                    mTotalDueAmount = Bill.GetTotalAmountForAllBillsInHousehold(a, mAllBills, mailboxBills, inventoryBills);
                    if (mAllBills.Count == 0 || mTotalDueAmount == 0u) {
                        return false;
                    }
                    bool billsAvailableToAll = true;
                    List<Sims3.Gameplay.Actors.Sim> billHolders = new List<Sims3.Gameplay.Actors.Sim>();
                    // When every bill sits in some Sim's inventory, only those holders may pay.
                    // For example, one bill in the mailbox and one in an inventory gives counts of
                    // 2 and 1, so anyone in the household may pay.
                    if (mAllBills.Count == inventoryBills.Count) {
                        billsAvailableToAll = false;
                        foreach (Sims3.Gameplay.Actors.Sim member in a.Household.Sims) {
                            if (SimInventoryContainsBill(member, inventoryBills)) {
                                billHolders.Add(member);
                            }
                        }
                    }
                    // Permitted payers still need family funds covering the whole total. Otherwise
                    // the tooltip names the single holder, or says that several other Sims hold
                    // bills.
                    if (billsAvailableToAll || billHolders.Contains(a)) {
                        if (a.FamilyFunds >= mTotalDueAmount) {
                            return true;
                        }
                        greyedOutTooltipCallback = new Sims3.SimIFace.GreyedOutTooltipCallback(InsufficientFunds);
                    } else if (billHolders.Count == 1) {
                        GreyedOutTooltipHelper helper = new GreyedOutTooltipHelper(billHolders[0]);
                        greyedOutTooltipCallback = new Sims3.SimIFace.GreyedOutTooltipCallback(helper.OneOtherSimHoldsBills);
                    } else {
                        greyedOutTooltipCallback = new Sims3.SimIFace.GreyedOutTooltipCallback(MoreThanOneOtherSimHoldsBills);
                    }
                    return false;
                }
                private bool SimInventoryContainsBill(Sims3.Gameplay.Actors.Sim actor, List<Bill> bills) {
                    foreach (Bill bill in bills) {
                        if (actor.Inventory.Contains(bill)) {
                            return true;
                        }
                    }
                    return false;
                }
                private string InsufficientFunds() {
                    return Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Core/Bill:InsufficientFamilyFundsToPayAllBills");
                }
                private string MoreThanOneOtherSimHoldsBills() {
                    return Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Core/Bill:MoreThanOneOtherSimHoldsBills");
                }
            }
            /// <summary>
            /// Takes a bill from the Sim's own inventory into the hands and routes to the Sim's
            /// mailbox slot. If the route fails, the bill is put away again and the method returns
            /// false.
            /// </summary>
            private bool PayAllBillsUsingBillInInventory(List<Bill> allBills, int totalOfAllBills, bool bBillPickedFromInventory) {
                Bill bill = Actor.Inventory.Find<Bill>();
                if (bill != null && Sims3.Gameplay.ActorSystems.CarrySystem.PickUpFromSimInventory(Actor, bill)) {
                    if (Actor.RouteToSlotAndCheckInUse(Target, Target.GetRoutingSlotOfSim(Actor))) {
                        return PayBillsAnimationAndFundsUpdate(allBills, totalOfAllBills, bill);
                    }
                    bill.PutBillAway(Actor, bBillPickedFromInventory);
                }
                return false;
            }
            /// <summary>
            /// Picks the bill nearest the Sim: bills 3 and 7 units away give the first one. The Sim
            /// carries it and routes to the home-lot mailbox, and a failed route puts the bill
            /// away.
            /// </summary>
            private bool PayAllBillsUsingBillLyingOnLot(List<Bill> billsLyingInLot, List<Bill> allBills, int totalOfAllBills, bool bBillPickedFromInventory) {
                float closestDistance = float.MaxValue;
                Bill closestBill = billsLyingInLot[0];
                foreach (Bill bill in billsLyingInLot) {
                    float distance = Actor.GetDistanceToObject(bill);
                    if (distance < closestDistance) {
                        closestDistance = distance;
                        closestBill = bill;
                    }
                }
                if (Sims3.Gameplay.ActorSystems.CarrySystem.PickUp(Actor, closestBill)) {
                    Mailbox mailbox = null;
                    if (Mailbox.RouteToMailboxOnHomeLot(Actor, ref mailbox)) {
                        return PayBillsAnimationAndFundsUpdate(allBills, totalOfAllBills, closestBill);
                    }
                    closestBill.PutBillAway(Actor, bBillPickedFromInventory);
                }
                return false;
            }
            /// <summary>
            /// With the bill still in the mailbox, nothing is carried, so the shared sequence uses
            /// its own prop.
            /// </summary>
            private bool PayAllBillsUsingBillInMailbox(List<Bill> allBills, int totalOfAllBills) {
                return PayBillsAnimationAndFundsUpdate(allBills, totalOfAllBills, null);
            }
            /// <summary>
            /// Shared payment sequence. A carried bill stays in the hands through
            /// ExitAndKeepHolding; otherwise a temporary Bill prop takes its place and the two
            /// extra opening clips run. Each affordable bill is paid and destroyed in list order.
            /// The first bill that costs more than the current funds stops the loop and leaves the
            /// earlier ones paid: funds of 300 with bills of 200 and then 150 pay the first and
            /// fail on the second.
            /// </summary>
            private bool PayBillsAnimationAndFundsUpdate(List<Bill> allBills, int totalOfAllBills, Bill theCarriedBill) {
                // A cancel before anything starts puts a carried bill back and returns false.
                if (Actor.HasExitReason(Sims3.Gameplay.Actors.ExitReason.Canceled)) {
                    if (theCarriedBill != null) {
                        theCarriedBill.PutBillAway(Actor, false);
                    }
                    return false;
                }
                bool billInHand = false;
                if (theCarriedBill != null) {
                    Sims3.Gameplay.ActorSystems.CarrySystem.ExitAndKeepHolding(Actor);
                    billInHand = true;
                }
                Sims3.Gameplay.Core.MailboxDoor door = Target.GetDoorOfSim(Actor);
                if (door == null || !Actor.RouteToSlotAndCheckInUse(Target, door.Slot)) {
                    return false;
                }
                StandardEntry();
                EnterStateMachine("mailbox", "Enter", "x", "mailbox");
                SetActor("wallMailboxes", Target);
                SetParameter("IsWallMailbox", Target.IsWallMailboxVariant);
                door.SetAnimParams(mCurrentStateMachine);
                bool flagWasUp = Target.FlagUp;
                SetParameter("IsFlagAlreadyUp", flagWasUp);
                if (theCarriedBill == null) {
                    mTemporaryBillProp = GlobalFunctions.CreateObjectOutOfWorld("Bill", "Sims3.Gameplay.Core.Null", (Sims3.SimIFace.Simulator.ObjectInitParameters)null);
                }
                SetActor("bills", theCarriedBill != null ? theCarriedBill : mTemporaryBillProp);
                SetParameter("IsBillInHand", billInHand);
                bool canTriggerTrap = false;
                // The trap is checked only when the bill comes from the mailbox; a Sim arriving
                // with a bill in hand skips the check.
                if (theCarriedBill == null) {
                    canTriggerTrap = Target.BoobyTrapComponent != null ? Target.BoobyTrapComponent.CanTriggerTrap(Actor.SimDescription) : false;
                }
                if (canTriggerTrap && Target.TriggerTrap(Actor)) {
                    StandardExit();
                    return false;
                }
                // The s1 and s2 clips run only when no bill is in hand. The door's product version
                // is switched on and off between the clips.
                if (!billInHand) {
                    door.UnsetProductVersionForDoorAnim(mCurrentStateMachine);
                    AnimateSim("Pay Bills s1");
                    door.SetProductVersionForDoorAnim(mCurrentStateMachine);
                    AnimateSim("Pay Bills s2");
                }
                door.UnsetProductVersionForDoorAnim(mCurrentStateMachine);
                AnimateSim("Pay Bills s3");
                door.SetProductVersionForDoorAnim(mCurrentStateMachine);
                AnimateSim("Pay Bills s4");
                door.UnsetProductVersionForDoorAnim(mCurrentStateMachine);
                AnimateSim("Pay Bills");
                foreach (Bill bill in allBills) {
                    // Bills that something else is using are skipped, except the one this Sim
                    // carries.
                    if (bill.InUse && bill != theCarriedBill) {
                        continue;
                    }
                    if (bill.Amount > Actor.FamilyFunds) {
                        if (theCarriedBill != null && !theCarriedBill.HasBeenDestroyed && billInHand) {
                            theCarriedBill.GetRidOfBillInHand(Actor, billInHand);
                        }
                        AnimateSim("Exit");
                        StandardExit();
                        return false;
                    }
                    Actor.ModifyFunds(-(int)bill.Amount);
                    // When a bill is carried, every other bill is destroyed with the flag set to
                    // true. The carried bill, and every bill in the mailbox case, pass false.
                    bool destroyFromElsewhere = theCarriedBill != null && bill != theCarriedBill;
                    bill.DestroyBill(destroyFromElsewhere);
                }
                if (mTemporaryBillProp != null) {
                    mTemporaryBillProp.Destroy();
                    mTemporaryBillProp = null;
                }
                // The flag-down clip plays only when paying emptied a mailbox whose flag was up.
                if (flagWasUp && !Target.FlagUp) {
                    AnimateSim("Put Flag Down");
                }
                AnimateSim("Exit");
                StandardExit();
                return true;
            }
            /// <summary>
            /// Chooses where the handed-over bill comes from, and only when funds cover the full
            /// total. The mailbox comes first, then bills lying on the home lot, then the Sim's
            /// inventory.
            /// </summary>
            protected override bool Run() {
                bool success = false;
                List<Bill> allBills = new List<Bill>();
                List<Bill> mailboxBills = new List<Bill>();
                int total = (int)Bill.GetTotalAmountForAllBillsInHousehold(Actor, allBills, mailboxBills);
                if (total <= Actor.FamilyFunds) {
                    if (mailboxBills.Count > 0) {
                        if (Actor.RouteToSlotAndCheckInUse(Target, Target.GetRoutingSlotOfSim(Actor))) {
                            allBills.Clear();
                            mailboxBills.Clear();
                            // Recounted after routing, so the payment uses the lists as they stand
                            // on arrival. A zero total then does nothing and Run returns false.
                            total = (int)Bill.GetTotalAmountForAllBillsInHousehold(Actor, allBills, mailboxBills);
                            if (total > 0) {
                                success = PayAllBillsUsingBillInMailbox(allBills, total);
                            }
                        }
                    } else {
                        List<Bill> billsOnLot = new List<Bill>(Actor.LotHome.GetObjects<Bill>());
                        if (billsOnLot.Count > 0) {
                            success = PayAllBillsUsingBillLyingOnLot(billsOnLot, allBills, total, false);
                        } else {
                            success = PayAllBillsUsingBillInInventory(allBills, total, true);
                        }
                    }
                }
                return success;
            }
            /// <summary>
            /// Destroys the temporary bill prop if Run stopped before paying finished.
            /// </summary>
            public override void Cleanup() {
                if (mTemporaryBillProp != null) {
                    mTemporaryBillProp.Destroy();
                    mTemporaryBillProp = null;
                }
                base.Cleanup();
            }
            public PayAllBills() {
            }
        }
        /// <summary>
        /// Orders omni plant seeds by mail. The seeds are added as invisible mail, so they become
        /// visible with the carrier's next PutMail delivery.
        /// </summary>
        private sealed class OrderOmniPlantSeeds : Sims3.Gameplay.Interactions.Interaction<Sims3.Gameplay.Actors.Sim, Mailbox> {
            /// <summary>
            /// Localization prefix; LocalizeString adds the ':' before the name.
            /// </summary>
            private const string sLocalizationKey = "Gameplay/Core/Mailbox/OrderOmniPlantSeeds";
            public static readonly Sims3.Gameplay.Interactions.InteractionDefinition Singleton = new Definition();
            private static string LocalizeString(string name, params object[] parameters) {
                return Sims3.Gameplay.Utilities.Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
            }
            protected override bool Run() {
                Sims3.Gameplay.Core.MailboxDoor door = Target.GetDoorOfSim(Actor);
                if (door == null || !Actor.RouteToSlotAndCheckInUse(Target, door.Slot)) {
                    return false;
                }
                // A fired trap ends the order before StandardEntry, so no seeds are created.
                bool canTriggerTrap = Target.BoobyTrapComponent != null ? Target.BoobyTrapComponent.CanTriggerTrap(Actor.SimDescription) : false;
                if (canTriggerTrap && Target.TriggerTrap(Actor)) {
                    return false;
                }
                StandardEntry();
                // Seed data is looked up by plant name. Without it the run exits before creating
                // anything.
                Sims3.Gameplay.Objects.Gardening.PlantableNonIngredientData seedData = Sims3.Gameplay.Objects.Gardening.PlantableNonIngredientData.GetSeedDataForName("Omni Plant");
                if (seedData == null) {
                    StandardExit();
                    return false;
                }
                bool anySeedAdded = false;
                // Creates up to NumOmniSeedsPerMailboxOrder seeds. The first seed that AddMail
                // rejects is destroyed and ends the loop, and the earlier seeds are kept.
                for (int i = 0; i < Sims3.Gameplay.Objects.Gardening.OmniPlant.NumOmniSeedsPerMailboxOrder; i++) {
                    Sims3.Gameplay.Interfaces.IGameObject seed = Sims3.Gameplay.Objects.Gardening.PlantableNonIngredient.Create(seedData, Sims3.Gameplay.Objects.Quality.Neutral, true, Sims3.Gameplay.Objects.Gardening.PlayerDisclosure.Exposed);
                    if (Target.AddMail(seed, false)) {
                        anySeedAdded = true;
                    } else {
                        seed.Destroy();
                        break;
                    }
                }
                // Animates only after at least one seed is waiting in the mailbox.
                if (!anySeedAdded) {
                    StandardExit();
                    return false;
                }
                EnterStateMachine("mailbox", "Enter", "x", "mailbox");
                SetActor("wallMailboxes", Target);
                SetParameter("IsWallMailbox", Target.IsWallMailboxVariant);
                door.SetAnimParams(mCurrentStateMachine);
                bool flagWasUp = Target.FlagUp;
                SetParameter("IsFlagAlreadyUp", flagWasUp);
                door.SetProductVersionForDoorAnim(mCurrentStateMachine);
                AnimateSim("Put Mail s1");
                door.UnsetProductVersionForDoorAnim(mCurrentStateMachine);
                AnimateSim("Put Mail");
                AnimateSim("Exit");
                StandardExit();
                return true;
            }
            public OrderOmniPlantSeeds() {
            }
            private sealed class Definition : Sims3.Gameplay.Interactions.InteractionDefinition<Sims3.Gameplay.Actors.Sim, Mailbox, OrderOmniPlantSeeds> {
                private string OrderPending() {
                    return OrderOmniPlantSeeds.LocalizeString("OrderPending");
                }
                /// <summary>
                /// Hidden in edit-in-game mode, for a Sim without an opportunity manager, and
                /// before the prerequisite opportunity is completed. Greyed out with OrderPending
                /// while any omni seed still waits in the invisible list, so only one order is
                /// outstanding at a time.
                /// </summary>
                protected override bool Test(Sims3.Gameplay.Actors.Sim a, Mailbox target, bool isAutonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    if (Sims3.SimIFace.Environment.HasEditInGameModeSwitch) {
                        return false;
                    }
                    if (a.OpportunityManager == null) {
                        return false;
                    }
                    if (!a.OpportunityManager.HasCompletedOpportunity(Sims3.Gameplay.Objects.Gardening.OmniPlant.OrderOmniSeedsFromMailboxPrerequisite)) {
                        return false;
                    }
                    foreach (Sims3.Gameplay.Interfaces.IGameObject mail in target.mInvisibleObjectList) {
                        if (mail is Sims3.Gameplay.Objects.Gardening.OmniPlantSeed) {
                            greyedOutTooltipCallback = new Sims3.SimIFace.GreyedOutTooltipCallback(OrderPending);
                            return false;
                        }
                    }
                    return true;
                }
                public Definition() {
                }
            }
        }
        /// <summary>
        /// Returns one stolen object, chosen in a picker, by mailing it back. The object is
        /// destroyed, the thief gets a buff, and the victim loses StuffTaken.
        /// </summary>
        private sealed class ReturnStolenItem : Sims3.Gameplay.Interactions.Interaction<Sims3.Gameplay.Actors.Sim, Mailbox> {
            public static readonly Sims3.Gameplay.Interactions.InteractionDefinition Singleton = new Definition();
            private Sims3.Gameplay.Abstracts.GameObject mStolenObject;
            protected override bool Run() {
                Sims3.Gameplay.Core.MailboxDoor door = Target.GetDoorOfSim(Actor);
                if (door == null || !Actor.RouteToSlotAndCheckInUse(Target, door.Slot)) {
                    return false;
                }
                bool canTriggerTrap = Target.BoobyTrapComponent != null ? Target.BoobyTrapComponent.CanTriggerTrap(Actor.SimDescription) : false;
                if (canTriggerTrap && Target.TriggerTrap(Actor)) {
                    return false;
                }
                // The object from the picked row. An object that some actor is already using
                // cannot be returned now.
                mStolenObject = GetSelectedObject() as Sims3.Gameplay.Abstracts.GameObject;
                if (mStolenObject.InUse) {
                    return false;
                }
                // Claimed for the whole return; the claim is released at the end of Run or in
                // Cleanup.
                mStolenObject.AddToUseList(Actor);
                // Null when the object was taken from something other than a Sim, in which case no
                // buff is removed.
                Sims3.Gameplay.Actors.Sim victim = mStolenObject.GameObjectStolenFrom as Sims3.Gameplay.Actors.Sim;
                BeginCommodityUpdates();
                // Drives its own state machine client instead of EnterStateMachine, and calls no
                // StandardEntry.
                Sims3.SimIFace.StateMachineClient smc = Sims3.SimIFace.StateMachineClient.Acquire(Actor.Proxy.ObjectId, "mailbox");
                smc.SetParameter("IsWallMailbox", Target.IsWallMailboxVariant);
                door.SetAnimParams(smc);
                smc.SetActor("x", Actor);
                smc.SetActor("mailbox", Target);
                smc.EnterState("x", "Enter");
                smc.EnterState("mailbox", "Enter");
                bool flagWasUp = Target.FlagUp;
                smc.SetParameter("IsFlagAlreadyUp", flagWasUp);
                door.SetProductVersionForDoorAnim(smc);
                smc.RequestState("x", "Put Mail s1");
                door.UnsetProductVersionForDoorAnim(smc);
                smc.RequestState("x", "Put Mail");
                // The return event fires between the put-mail clip and the exit request, before
                // the object is destroyed.
                Sims3.Gameplay.EventSystem.EventTracker.SendEvent(Sims3.Gameplay.EventSystem.EventTypeId.kReturnedStolenObject, Actor, mStolenObject);
                smc.RequestState("x", "Exit");
                EndCommodityUpdates(true);
                mStolenObject.RemoveFromUseList(Actor);
                // The object may be in the Sim's inventory or in the household's shared inventory,
                // the same two places that Test and the picker search.
                if (Actor.Inventory.Contains(mStolenObject)) {
                    Actor.Inventory.RemoveByForce(mStolenObject);
                } else if (Actor.Household.SharedFamilyInventory.Inventory.Contains(mStolenObject)) {
                    Actor.Household.SharedFamilyInventory.Inventory.RemoveByForce(mStolenObject);
                }
                mStolenObject.Destroy();
                Actor.BuffManager.AddElement(Sims3.Gameplay.ActorSystems.BuffNames.ReturnedStolenObject, Sims3.Gameplay.ActorSystems.Origin.FromReturningStolenObject);
                if (victim != null) {
                    victim.BuffManager.RemoveElement(Sims3.Gameplay.ActorSystems.BuffNames.StuffTaken);
                }
                return true;
            }
            public override void Cleanup() {
                // Releases the claim only if Run was interrupted while still holding it.
                if (mStolenObject != null && Actor != null && mStolenObject.ActorsUsingMe.Contains(Actor)) {
                    mStolenObject.RemoveFromUseList(Actor);
                }
                base.Cleanup();
            }
            public ReturnStolenItem() {
            }
            private sealed class Definition : Sims3.Gameplay.Interactions.InteractionDefinition<Sims3.Gameplay.Actors.Sim, Mailbox, ReturnStolenItem> {
                /// <summary>
                /// Offered only when the Sim's inventory or the household's shared inventory holds
                /// an object whose Thief is this Sim.
                /// </summary>
                protected override bool Test(Sims3.Gameplay.Actors.Sim a, Mailbox target, bool isAutonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    foreach (Sims3.Gameplay.Abstracts.GameObject obj in a.Inventory.FindAll<Sims3.Gameplay.Abstracts.GameObject>(true)) {
                        if (obj.Thief == a) {
                            return true;
                        }
                    }
                    foreach (Sims3.Gameplay.Abstracts.GameObject obj in a.Household.SharedFamilyInventory.Inventory.FindAll<Sims3.Gameplay.Abstracts.GameObject>(true)) {
                        if (obj.Thief == a) {
                            return true;
                        }
                    }
                    return false;
                }
                /// <summary>
                /// Builds one selectable row, one name column and a single tab that lists the
                /// actor's stolen objects from both inventories.
                /// </summary>
                public override void PopulatePieMenuPicker(ref Sims3.Gameplay.Interactions.InteractionInstanceParameters parameters, out List<Sims3.UI.ObjectPicker.TabInfo> listObjs, out List<Sims3.UI.ObjectPicker.HeaderInfo> headers, out int NumSelectableRows) {
                    NumSelectableRows = 1;
                    headers = new List<Sims3.UI.ObjectPicker.HeaderInfo>();
                    listObjs = new List<Sims3.UI.ObjectPicker.TabInfo>();
                    headers.Add(new Sims3.UI.ObjectPicker.HeaderInfo("Ui/Caption/ObjectPicker:ObjectName", "Ui/Tooltip/ObjectPicker:Name", 250));
                    List<Sims3.UI.ObjectPicker.RowInfo> rows = new List<Sims3.UI.ObjectPicker.RowInfo>();
                    Sims3.Gameplay.Actors.Sim actor = parameters.Actor as Sims3.Gameplay.Actors.Sim;
                    if (actor != null) {
                        AddStolenRows(actor, actor.Inventory.FindAll<Sims3.Gameplay.Abstracts.GameObject>(true), rows);
                        AddStolenRows(actor, actor.Household.SharedFamilyInventory.Inventory.FindAll<Sims3.Gameplay.Abstracts.GameObject>(true), rows);
                    }
                    Sims3.UI.ObjectPicker.TabInfo tab = new Sims3.UI.ObjectPicker.TabInfo("all", "", rows);
                    listObjs.Add(tab);
                }
                private static void AddStolenRows(Sims3.Gameplay.Actors.Sim actor, List<Sims3.Gameplay.Abstracts.GameObject> objects, List<Sims3.UI.ObjectPicker.RowInfo> rows) {
                    foreach (Sims3.Gameplay.Abstracts.GameObject obj in objects) {
                        if (obj.Thief == actor) {
                            List<Sims3.UI.ObjectPicker.ColumnInfo> columns = new List<Sims3.UI.ObjectPicker.ColumnInfo>();
                            Sims3.SimIFace.ThumbnailKey thumbnail = obj.GetThumbnailKey();
                            columns.Add(new Sims3.UI.ObjectPicker.ThumbAndTextColumn(thumbnail, obj.GetLocalizedName()));
                            rows.Add(new Sims3.UI.ObjectPicker.RowInfo(obj, columns));
                        }
                    }
                }
                public Definition() {
                }
            }
        }
        /// <summary>
        /// Opens the online gifting wizard at the mailbox unless a booby trap fires first. Offered
        /// only while the player is logged in.
        /// </summary>
        internal sealed class SendOnlineGift : Sims3.Gameplay.Interactions.Interaction<Sims3.Gameplay.Actors.Sim, Mailbox> {
            public static readonly Sims3.Gameplay.Interactions.InteractionDefinition Singleton = new Definition();
            protected override bool Run() {
                if (!Actor.RouteToSlotAndCheckInUse(Target, Target.GetRoutingSlotOfSim(Actor))) {
                    return false;
                }
                StandardEntry();
                bool success = false;
                bool canTriggerTrap = Target.BoobyTrapComponent != null ? Target.BoobyTrapComponent.CanTriggerTrap(Actor.SimDescription) : false;
                if (canTriggerTrap && Target.TriggerTrap(Actor)) {
                    success = false;
                } else {
                    Sims3.UI.Responder.Instance.OnlineGiftingWizardModel.LaunchWizard();
                    success = true;
                }
                StandardExit();
                return success;
            }
            public override void Cleanup() {
                base.Cleanup();
            }
            public SendOnlineGift() {
            }
            private sealed class Definition : Sims3.Gameplay.Interactions.InteractionDefinition<Sims3.Gameplay.Actors.Sim, Mailbox, SendOnlineGift>, Sims3.Gameplay.Interactions.IOnlineInteraction {
                public Definition() {
                }
                protected override bool Test(Sims3.Gameplay.Actors.Sim a, Mailbox target, bool isAutonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    return Sims3.SimIFace.SocialFeatures.Accounts.IsLoggedIn();
                }
            }
        }
        /// <summary>
        /// Opens the in-game wall in a fixed state so the player can claim gifts. Requires a login
        /// and at least one gift post.
        /// </summary>
        internal sealed class ClaimGifts : Sims3.Gameplay.Interactions.Interaction<Sims3.Gameplay.Actors.Sim, Mailbox> {
            public static readonly Sims3.Gameplay.Interactions.InteractionDefinition Singleton = new Definition();
            protected override bool Run() {
                if (!Actor.RouteToSlotAndCheckInUse(Target, Target.GetRoutingSlotOfSim(Actor))) {
                    return false;
                }
                StandardEntry();
                bool success = false;
                bool canTriggerTrap = Target.BoobyTrapComponent != null ? Target.BoobyTrapComponent.CanTriggerTrap(Actor.SimDescription) : false;
                // Unlike SendOnlineGift, the trap is triggered without checking its result, and
                // the run reports failure either way.
                if (canTriggerTrap) {
                    Target.TriggerTrap(Actor);
                } else {
                    Sims3.UI.InGameWallController.Show((Sims3.UI.InGameWallController.InGameWallState)6);
                    success = true;
                }
                StandardExit();
                return success;
            }
            public override void Cleanup() {
                base.Cleanup();
            }
            public ClaimGifts() {
            }
            private sealed class Definition : Sims3.Gameplay.Interactions.InteractionDefinition<Sims3.Gameplay.Actors.Sim, Mailbox, ClaimGifts>, Sims3.Gameplay.Interactions.IOnlineInteraction {
                public Definition() {
                }
                protected override bool Test(Sims3.Gameplay.Actors.Sim a, Mailbox target, bool isAutonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    return Sims3.SimIFace.SocialFeatures.Accounts.IsLoggedIn() && Sims3.SimIFace.SocialFeatures.Wall.GetNumberOfGiftPosts(Sims3.SimIFace.SocialFeatures.Accounts.GetID()) > 0u;
                }
            }
        }
        /// <summary>
        /// Adds the lot's PurchaseVenue interaction to the mailbox's menu by pairing that Singleton
        /// with the mailbox's lot.
        /// </summary>
        private sealed class PurchaseVenueProxy : Sims3.Gameplay.Interactions.Interaction<Sims3.Gameplay.Actors.Sim, Mailbox> {
            public static readonly Sims3.Gameplay.Interactions.InteractionDefinition Singleton = new Definition();
            public PurchaseVenueProxy() {
            }
            [Sims3.Gameplay.Autonomy.DoesntRequireTuning]
            private sealed class Definition : Sims3.Gameplay.Interactions.InteractionDefinition<Sims3.Gameplay.Actors.Sim, Mailbox, PurchaseVenueProxy> {
                protected override bool Test(Sims3.Gameplay.Actors.Sim actor, Mailbox target, bool isAutonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    return true;
                }
                protected override void AddInteractions(Sims3.Gameplay.Autonomy.InteractionObjectPair iop, Sims3.Gameplay.Actors.Sim actor, Mailbox target, List<Sims3.Gameplay.Autonomy.InteractionObjectPair> results) {
                    results.Add(new Sims3.Gameplay.Autonomy.InteractionObjectPair(PurchaseVenue.Singleton, target.LotCurrent));
                }
                public Definition() {
                }
            }
        }
        /// <summary>
        /// Debug: runs the regular billing routine right now, with all of its skips (edit mode,
        /// travel worlds, NoBillsEver, a zero amount).
        /// </summary>
        private sealed class DEBUGAddBill : Sims3.Gameplay.Interactions.ImmediateInteraction<Sims3.Gameplay.Actors.Sim, Mailbox> {
            public static readonly Sims3.Gameplay.Interactions.InteractionDefinition Singleton = new Definition();
            protected override bool Run() {
                Mailbox.CreateRegularBillForHousehold();
                return true;
            }
            public DEBUGAddBill() {
            }
            [Sims3.Gameplay.Autonomy.DoesntRequireTuning]
            private sealed class Definition : Sims3.Gameplay.Interactions.ImmediateInteractionDefinition<Sims3.Gameplay.Actors.Sim, Mailbox, DEBUGAddBill> {
                protected override string GetInteractionName(Sims3.Gameplay.Actors.Sim a, Mailbox target, Sims3.Gameplay.Autonomy.InteractionObjectPair interaction) {
                    return "DEBUG: Add Bill";
                }
                protected override bool Test(Sims3.Gameplay.Actors.Sim a, Mailbox target, bool isAutonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    return true;
                }
                public Definition() {
                }
            }
        }
        /// <summary>
        /// Debug: adds a newspaper as invisible mail. AddMail throws if the mailbox inventory does
        /// not accept it.
        /// </summary>
        private sealed class DEBUGAddMail : Sims3.Gameplay.Interactions.ImmediateInteraction<Sims3.Gameplay.Actors.Sim, Mailbox> {
            public static readonly Sims3.Gameplay.Interactions.InteractionDefinition Singleton = new Definition();
            protected override bool Run() {
                Sims3.Gameplay.Interfaces.IGameObject newspaper = GlobalFunctions.CreateObjectOutOfWorld("Newspaper");
                return Target.AddMail(newspaper, false);
            }
            public DEBUGAddMail() {
            }
            [Sims3.Gameplay.Autonomy.DoesntRequireTuning]
            private sealed class Definition : Sims3.Gameplay.Interactions.ImmediateInteractionDefinition<Sims3.Gameplay.Actors.Sim, Mailbox, DEBUGAddMail> {
                protected override string GetInteractionName(Sims3.Gameplay.Actors.Sim a, Mailbox target, Sims3.Gameplay.Autonomy.InteractionObjectPair interaction) {
                    return "DEBUG: Add Mail";
                }
                protected override bool Test(Sims3.Gameplay.Actors.Sim a, Mailbox target, bool isAutonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    return true;
                }
                public Definition() {
                }
            }
        }
        /// <summary>
        /// Debug: runs the transfer to visible mail without a carrier. Offered only while invisible
        /// mail exists.
        /// </summary>
        private sealed class DEBUGTransferToVisible : Sims3.Gameplay.Interactions.ImmediateInteraction<Sims3.Gameplay.Actors.Sim, Mailbox> {
            public static readonly Sims3.Gameplay.Interactions.InteractionDefinition Singleton = new Definition();
            protected override bool Run() {
                Target.TransferToVisibleMail();
                return true;
            }
            public DEBUGTransferToVisible() {
            }
            [Sims3.Gameplay.Autonomy.DoesntRequireTuning]
            private sealed class Definition : Sims3.Gameplay.Interactions.ImmediateInteractionDefinition<Sims3.Gameplay.Actors.Sim, Mailbox, DEBUGTransferToVisible> {
                protected override string GetInteractionName(Sims3.Gameplay.Actors.Sim a, Mailbox target, Sims3.Gameplay.Autonomy.InteractionObjectPair interaction) {
                    return "DEBUG: Transfer To Visible List";
                }
                protected override bool Test(Sims3.Gameplay.Actors.Sim a, Mailbox target, bool isAutonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    return target.mInvisibleObjectList.Count > 0;
                }
                public Definition() {
                }
            }
        }
        /// <summary>
        /// Debug: starts a welcome wagon situation for the mailbox's lot.
        /// </summary>
        private sealed class DEBUG_TriggerWelcomeWagon : Sims3.Gameplay.Interactions.ImmediateInteraction<Sims3.Gameplay.Actors.Sim, Mailbox> {
            public static readonly Sims3.Gameplay.Interactions.InteractionDefinition Singleton = new Definition();
            protected override bool Run() {
                Sims3.Gameplay.Situations.WelcomeWagonSituation.Create(Target.LotCurrent);
                return true;
            }
            public DEBUG_TriggerWelcomeWagon() {
            }
            [Sims3.Gameplay.Autonomy.DoesntRequireTuning]
            private sealed class Definition : Sims3.Gameplay.Interactions.ActorlessInteractionDefinition<Sims3.Gameplay.Actors.Sim, Mailbox, DEBUG_TriggerWelcomeWagon> {
                protected override string GetInteractionName(Sims3.Gameplay.Actors.Sim a, Mailbox target, Sims3.Gameplay.Autonomy.InteractionObjectPair interaction) {
                    return "Trigger Welcome Wagon";
                }
                protected override bool Test(Sims3.Gameplay.Actors.Sim a, Mailbox target, bool isAutonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    return true;
                }
                public Definition() {
                }
            }
        }
        /// <summary>
        /// Debug: forces roommate validation. Offered on the active household's lot while that
        /// household accepts roommates.
        /// </summary>
        public class DEBUG_DoRoommateValidation : Sims3.Gameplay.Interactions.ImmediateInteraction<Sims3.Gameplay.Actors.Sim, Mailbox> {
            public static readonly Sims3.Gameplay.Interactions.InteractionDefinition Singleton = new Definition();
            protected override bool Run() {
                Sims3.Gameplay.CAS.Household.RoommateManager.RoommateValidation();
                return true;
            }
            public DEBUG_DoRoommateValidation() {
            }
            [Sims3.Gameplay.Autonomy.DoesntRequireTuning]
            private sealed class Definition : Sims3.Gameplay.Interactions.ActorlessInteractionDefinition<Sims3.Gameplay.Actors.Sim, Mailbox, DEBUG_DoRoommateValidation> {
                protected override string GetInteractionName(Sims3.Gameplay.Actors.Sim a, Mailbox target, Sims3.Gameplay.Autonomy.InteractionObjectPair interaction) {
                    return "Force Roommate Validation";
                }
                protected override bool Test(Sims3.Gameplay.Actors.Sim a, Mailbox target, bool isAutonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    return target.LotCurrent != null && target.LotCurrent.Household == Sims3.Gameplay.CAS.Household.ActiveHousehold && Sims3.Gameplay.CAS.Household.RoommateManager.AcceptingRoommates;
                }
                public Definition() {
                }
            }
        }
        /// <summary>
        /// Debug: lists the catalog-visible products of one gift tuning in a notification, one name
        /// per line.
        /// </summary>
        private sealed class DEBUG_ShowGiftTuning : Sims3.Gameplay.Interactions.ImmediateInteraction<Sims3.Gameplay.Actors.Sim, Mailbox> {
            public static readonly Sims3.Gameplay.Interactions.InteractionDefinition Singleton = new Definition();
            [Sims3.Gameplay.Autonomy.DoesntRequireTuning]
            private new sealed class Definition : Sims3.Gameplay.Interactions.ImmediateInteractionDefinition<Sims3.Gameplay.Actors.Sim, Mailbox, Mailbox.DEBUG_ShowGiftTuning> {
                public GiftTuningType ChosenType;
                public Definition() {
                }
                public Definition(GiftTuningType chosenType) {
                    ChosenType = chosenType;
                }
                public override string[] GetPath(bool isFemale) {
                    return new string[] { Mailbox.LocalizeString("DEBUGShowGiftTuning") };
                }
                protected override string GetInteractionName(Sims3.Gameplay.Actors.Sim a, Mailbox target, Sims3.Gameplay.Autonomy.InteractionObjectPair interaction) {
                    // The label key is built from the enum name; for example, DayCare gives
                    // DEBUGDayCareGift.
                    return Mailbox.LocalizeString("DEBUG" + ChosenType.ToString() + "Gift");
                }
                protected override bool Test(Sims3.Gameplay.Actors.Sim a, Mailbox target, bool isAutonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    return true;
                }
                /// <summary>
                /// Adds three entries, one per gift tuning type, all under the same submenu.
                /// </summary>
                protected override void AddInteractions(Sims3.Gameplay.Autonomy.InteractionObjectPair iop, Sims3.Gameplay.Actors.Sim actor, Mailbox target, List<Sims3.Gameplay.Autonomy.InteractionObjectPair> results) {
                    results.Add(new Sims3.Gameplay.Autonomy.InteractionObjectPair(new Definition(GiftTuningType.Wedding), iop.Target));
                    results.Add(new Sims3.Gameplay.Autonomy.InteractionObjectPair(new Definition(GiftTuningType.DayCare), iop.Target));
                    results.Add(new Sims3.Gameplay.Autonomy.InteractionObjectPair(new Definition(GiftTuningType.Attraction), iop.Target));
                }
            }
            private enum GiftTuningType : int {
                Wedding = 0,
                DayCare = 1,
                Attraction = 2,
            }
            protected override bool Run() {
                string message = "";
                Sims3.Gameplay.Objects.Misc.GiftTuning tuning = GetTuningForChosenType();
                if (tuning != null) {
                    List<object> possibleGifts = Sims3.Gameplay.Objects.Misc.Gift.GetPossibleGifts(tuning);
                    // Drops entries that are not build/buy products and products hidden from the
                    // catalog.
                    possibleGifts.RemoveAll(IsHidden);
                    foreach (object gift in possibleGifts) {
                        Sims3.SimIFace.BuildBuy.BuildBuyProduct product = gift as Sims3.SimIFace.BuildBuy.BuildBuyProduct;
                        if (product != null) {
                            message = message + product.ObjectInstanceName + "\n";
                        }
                    }
                    Actor.ShowTNSIfSelectable(message, Sims3.UI.StyledNotification.NotificationStyle.kGameMessagePositive);
                }
                return true;
            }
            public DEBUG_ShowGiftTuning() {
            }
            /// <summary>
            /// Maps the chosen entry's type to its gift tuning. An unknown type gives null, and Run
            /// then shows nothing.
            /// </summary>
            private Sims3.Gameplay.Objects.Misc.GiftTuning GetTuningForChosenType() {
                Definition definition = InteractionDefinition as Definition;
                switch (definition.ChosenType) {
                case GiftTuningType.Wedding:
                    return Sims3.Gameplay.Objects.Misc.WeddingGift.kWeddingGiftTuning;
                case GiftTuningType.DayCare:
                    return Sims3.Gameplay.Objects.Misc.DaycareCustomerGift.kDaycareCustomerGift;
                case GiftTuningType.Attraction:
                    return Sims3.Gameplay.Objects.Misc.AttractionGift.kAttractionGift;
                default:
                    return null;
                }
            }
            private static bool IsHidden(object bbp) {
                Sims3.SimIFace.BuildBuy.BuildBuyProduct product = bbp as Sims3.SimIFace.BuildBuy.BuildBuyProduct;
                return product == null || !product.ShowInCatalog;
            }
        }
        /// <summary>
        /// Debug: shows the highest point of the mailbox's lot in a notification.
        /// </summary>
        private sealed class DEBUG_ShowLotMaxElevation : Sims3.Gameplay.Interactions.ImmediateInteraction<Sims3.Gameplay.Actors.Sim, Mailbox> {
            public static readonly Sims3.Gameplay.Interactions.InteractionDefinition Singleton = new Definition();
            protected override bool Run() {
                float highestPoint = Sims3.SimIFace.World.GetHighestPointOnLot(Target.LotCurrent.LotId);
                string message = "Max Ht on this Lot is " + highestPoint;
                Actor.ShowTNSIfSelectable(message, Sims3.UI.StyledNotification.NotificationStyle.kGameMessagePositive);
                return true;
            }
            public DEBUG_ShowLotMaxElevation() {
            }
            [Sims3.Gameplay.Autonomy.DoesntRequireTuning]
            private sealed class Definition : Sims3.Gameplay.Interactions.ImmediateInteractionDefinition<Sims3.Gameplay.Actors.Sim, Mailbox, DEBUG_ShowLotMaxElevation> {
                protected override string GetInteractionName(Sims3.Gameplay.Actors.Sim a, Mailbox target, Sims3.Gameplay.Autonomy.InteractionObjectPair interaction) {
                    return Mailbox.LocalizeString("ShowLotMaxElevation");
                }
                protected override bool Test(Sims3.Gameplay.Actors.Sim a, Mailbox target, bool isAutonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    return true;
                }
                public Definition() {
                }
            }
        }
        /// <summary>
        /// Debug: takes a random alien whose Sim is not in the world, instantiates it off screen on
        /// the mailbox's lot, and starts an alien situation for it. Fails when every alien is
        /// already instantiated.
        /// </summary>
        private sealed class Debug_TriggerAlienVisit : Sims3.Gameplay.Interactions.ImmediateInteraction<Sims3.Gameplay.Actors.Sim, Mailbox> {
            public static readonly Sims3.Gameplay.Interactions.InteractionDefinition Singleton = new Definition();
            protected override bool Run() {
                Sims3.Gameplay.CAS.Household alienHousehold = Sims3.Gameplay.CAS.Household.AlienHousehold;
                List<Sims3.Gameplay.CAS.SimDescription> availableAliens = new List<Sims3.Gameplay.CAS.SimDescription>();
                foreach (Sims3.Gameplay.CAS.SimDescription alien in alienHousehold.SimDescriptions) {
                    if (alien.CreatedSim == null) {
                        availableAliens.Add(alien);
                    }
                }
                if (availableAliens.Count == 0) {
                    return false;
                }
                Sims3.Gameplay.CAS.SimDescription chosenAlien = RandomUtil.GetRandomObjectFromList<Sims3.Gameplay.CAS.SimDescription>(availableAliens);
                Sims3.Gameplay.Actors.Sim alienSim = chosenAlien.InstantiateOffScreen(Target.LotCurrent);
                Sims3.Gameplay.Situations.AlienSituation.Create(alienSim, Target.LotCurrent);
                return true;
            }
            public Debug_TriggerAlienVisit() {
            }
            [Sims3.Gameplay.Autonomy.DoesntRequireTuning]
            private sealed class Definition : Sims3.Gameplay.Interactions.ActorlessInteractionDefinition<Sims3.Gameplay.Actors.Sim, Mailbox, Debug_TriggerAlienVisit> {
                protected override string GetInteractionName(Sims3.Gameplay.Actors.Sim a, Mailbox target, Sims3.Gameplay.Autonomy.InteractionObjectPair interaction) {
                    return Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/ActorSystems/Alien:TriggerAlienVisitation");
                }
                protected override bool Test(Sims3.Gameplay.Actors.Sim a, Mailbox target, bool isAutonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    // Requires the EP8 product version installed and an alien household with more
                    // than one member.
                    if (!Sims3.SimIFace.GameUtils.IsInstalled(Sims3.SimIFace.ProductVersion.EP8)) {
                        return false;
                    }
                    Sims3.Gameplay.CAS.Household alienHousehold = Sims3.Gameplay.CAS.Household.AlienHousehold;
                    return alienHousehold != null && alienHousehold.NumMembers > 1;
                }
                public Definition() {
                }
            }
        }
        /// <summary>
        /// Debug: starts an abduction situation on the actor's home lot.
        /// </summary>
        private sealed class Debug_TriggerAlienAbduction : Sims3.Gameplay.Interactions.ImmediateInteraction<Sims3.Gameplay.Actors.Sim, Mailbox> {
            public static readonly Sims3.Gameplay.Interactions.InteractionDefinition Singleton = new Definition();
            protected override bool Run() {
                Sims3.Gameplay.Situations.AlienAbductionSituation.Create(Actor.LotHome);
                return true;
            }
            public Debug_TriggerAlienAbduction() {
            }
            [Sims3.Gameplay.Autonomy.DoesntRequireTuning]
            private sealed class Definition : Sims3.Gameplay.Interactions.ImmediateInteractionDefinition<Sims3.Gameplay.Actors.Sim, Mailbox, Debug_TriggerAlienAbduction> {
                protected override string GetInteractionName(Sims3.Gameplay.Actors.Sim a, Mailbox target, Sims3.Gameplay.Autonomy.InteractionObjectPair interaction) {
                    return Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/ActorSystems/Alien:TriggerAlienAbduction");
                }
                protected override bool Test(Sims3.Gameplay.Actors.Sim a, Mailbox target, bool isAutonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    // Requires EP8 installed, a teen-or-older actor who lives on this lot, and at
                    // least one valid alien visitor.
                    return Sims3.SimIFace.GameUtils.IsInstalled(Sims3.SimIFace.ProductVersion.EP8) && a.SimDescription.TeenOrAbove && a.LotHome == target.LotCurrent && Sims3.Gameplay.ActorSystems.AlienUtils.GetValidAlienVisitors().Count > 0;
                }
                public Definition() {
                }
            }
        }
        /// <summary>
        /// Debug: sends NPC trick-or-treaters. The generic actor and target types let this
        /// interaction attach to any object.
        /// </summary>
        private sealed class Debug_TriggerNPCTrickOrTreating : Sims3.Gameplay.Interactions.ImmediateInteraction<Sims3.Gameplay.Interfaces.IActor, Sims3.Gameplay.Interfaces.IGameObject> {
            public static readonly Sims3.Gameplay.Interactions.InteractionDefinition Singleton = new Definition();
            protected override bool Run() {
                Sims3.Gameplay.Situations.TrickOrTreatSituation.SendNPCTrickOrTreaters();
                return true;
            }
            public Debug_TriggerNPCTrickOrTreating() {
            }
            [Sims3.Gameplay.Autonomy.DoesntRequireTuning]
            private sealed class Definition : Sims3.Gameplay.Interactions.ActorlessInteractionDefinition<Sims3.Gameplay.Interfaces.IActor, Sims3.Gameplay.Interfaces.IGameObject, Debug_TriggerNPCTrickOrTreating> {
                protected override string GetInteractionName(Sims3.Gameplay.Interfaces.IActor a, Sims3.Gameplay.Interfaces.IGameObject target, Sims3.Gameplay.Autonomy.InteractionObjectPair interaction) {
                    return Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Situation/TrickorTreat:DebugTriggerNPCTrickOrTreating");
                }
                protected override bool Test(Sims3.Gameplay.Interfaces.IActor a, Sims3.Gameplay.Interfaces.IGameObject target, bool isAutonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    return true;
                }
                public Definition() {
                }
            }
        }
        /// <summary>
        /// The prefix ends with ':' so names are appended directly; LocalizeString("GetMail") reads
        /// "Gameplay/Objects/Core/Mailbox:GetMail".
        /// </summary>
        private const string sLocalizationKey = "Gameplay/Objects/Core/Mailbox:";
        /// <summary>
        /// Mail that has arrived but is not yet delivered. It is out of the world and out of the
        /// inventory, so it does not raise the flag until PutMail or another transfer moves it into
        /// the inventory.
        /// </summary>
        private List<Sims3.Gameplay.Interfaces.IGameObject> mInvisibleObjectList;
        /// <summary>
        /// These alarm handles are static and shared by every mailbox. OnPostWorldLoad sets them
        /// and OnWorldShutdown removes them.
        /// </summary>
        private static Sims3.Gameplay.Utilities.AlarmHandle mRegularHouseholdBillingAlarm;
        private static Sims3.Gameplay.Utilities.AlarmHandle mBookClubAlarm;
        private static Sims3.Gameplay.Utilities.AlarmHandle mBlogDonationAlarm;
        private static Sims3.Gameplay.Utilities.AlarmHandle mBlogBuyoutAlarm;
        private static Sims3.Gameplay.Utilities.AlarmHandle mRoommatesTutorialAlarm;
        /// <summary>
        /// Bee effect created by FailSettingTrap, started by its animation event and stopped in
        /// PostSetTrap.
        /// </summary>
        public Sims3.SimIFace.VisualEffect mFailedTrapVFX;
        /// <summary>
        /// The default single front door, shared by all base mailboxes. GetDoors and GetDoorOfSim
        /// return it unless a subclass overrides them.
        /// </summary>
        private static Sims3.Gameplay.Core.MailboxDoor[] sMailboxDoors = new Sims3.Gameplay.Core.MailboxDoor[] { new Sims3.Gameplay.Core.MailboxDoor(Sims3.SimIFace.Slots.Hash("Front")) };
        /// <summary>
        /// Switched by the debug auto-pay interaction.
        /// </summary>
        public static bool sAutoPayBills = false;
        /// <summary>
        /// Example: household objects worth 20000 at 0.045 give a base bill of 900, before unpaid
        /// bills, vacation homes and reductions are applied.
        /// </summary>
        [Sims3.SimIFace.TunableComment("Percentage of the total assets - used for billing the Sim's household. To be used when mailman would bring the regular weekly bills.")]
        [Sims3.SimIFace.Tunable]
        private static float kPercentageOfWealthBilled = 0.045f;
        [Sims3.SimIFace.TunableComment("Added to tune look-at threshold.  Also used to tune interestingness.")]
        [Sims3.SimIFace.Tunable]
        private static Sims3.Gameplay.Abstracts.LookAtTuning kLookAtTuning = Sims3.Gameplay.Abstracts.LookAtTuning.DefaultHighThreshold();
        /// <summary>
        /// Combined into one flag value in OnPostWorldLoad, so by default a single alarm bills on
        /// Monday and on Thursday.
        /// </summary>
        [Sims3.SimIFace.TunableComment("Days of week to bill the active household.")]
        [Sims3.SimIFace.Tunable]
        private static Sims3.Gameplay.Utilities.DaysOfTheWeek[] kBillingDaysOfWeek = new Sims3.Gameplay.Utilities.DaysOfTheWeek[] { Sims3.Gameplay.Utilities.DaysOfTheWeek.Monday, Sims3.Gameplay.Utilities.DaysOfTheWeek.Thursday };
        [Sims3.SimIFace.TunableComment("Day of week that the book club book arrives.")]
        [Sims3.SimIFace.Tunable]
        private static Sims3.Gameplay.Utilities.DaysOfTheWeek kBookClubDay = Sims3.Gameplay.Utilities.DaysOfTheWeek.Monday;
        [Sims3.SimIFace.TunableComment("Days of week that we may get donations or buyout offers for our blog apps.")]
        [Sims3.SimIFace.Tunable]
        private static Sims3.Gameplay.Utilities.DaysOfTheWeek[] kBlogDonationsBuyoutDaysOfWeek = new Sims3.Gameplay.Utilities.DaysOfTheWeek[] { Sims3.Gameplay.Utilities.DaysOfTheWeek.Monday, Sims3.Gameplay.Utilities.DaysOfTheWeek.Tuesday, Sims3.Gameplay.Utilities.DaysOfTheWeek.Wednesday, Sims3.Gameplay.Utilities.DaysOfTheWeek.Thursday, Sims3.Gameplay.Utilities.DaysOfTheWeek.Friday, Sims3.Gameplay.Utilities.DaysOfTheWeek.Saturday };
        [Sims3.SimIFace.TunableComment("Radius around mailbox to knock over trashcans. Positive float. Initial GPE default 5f.")]
        [Sims3.SimIFace.Tunable]
        private static float kRadiusAroundMailboxToKickTrashCan = 5f;
        [Sims3.SimIFace.Tunable]
        [Sims3.SimIFace.TunableComment("Radius around mailbox to knock over gnomes. Positive float. Initial GPE default 5f.")]
        private static float kRadiusAroundMailboxToKickGnomes = 5f;
        [Sims3.SimIFace.TunableComment("Radius around mailbox to knock over flamingos. Positive float. Initial GPE default 5f.")]
        [Sims3.SimIFace.Tunable]
        private static float kRadiusAroundMailboxToKickFlamingos = 5f;
        /// <summary>
        /// Rolled once each time a regular bill is put into the mailbox.
        /// </summary>
        [Sims3.SimIFace.Tunable]
        [Sims3.SimIFace.TunableComment("Chance of getting junk mail. Positive float. Range [0, 1]. Initial GPE default 0.1f")]
        private static float kChanceOfGettignJunkMail = 0.1f;
        [Sims3.SimIFace.Tunable]
        [Sims3.SimIFace.TunableComment("Booby Trap Component Tuning.")]
        private static Sims3.Gameplay.ObjectComponents.BoobyTrapComponent.BoobyTrapTuning kBoobyTrapTuning = new Sims3.Gameplay.ObjectComponents.BoobyTrapComponent.BoobyTrapTuning();
        [Sims3.SimIFace.TunableComment("Minimum fairy skill level requirement for the fairy booby trap interaction")]
        [Sims3.SimIFace.Tunable]
        public static int kRequiredFairySkillLevel = 3;
        /// <summary>
        /// Delay after a bill before the roommates lesson fires, scheduled only while that lesson
        /// has never been triggered.
        /// </summary>
        [Sims3.SimIFace.Tunable]
        [Sims3.SimIFace.TunableComment("Unit - Sim minutes. Time after which roommates tutorial should be enabled")]
        private static int kTriggerRoommateTutorialTime = 10;
        /// <summary>
        /// Hour of day for the buyout alarm. The other alarms use 0.01, just after the day begins.
        /// </summary>
        [Sims3.SimIFace.Tunable]
        [Sims3.SimIFace.TunableComment("Unit - Sim Hour (24 Hour format). Time that a blog buy out may become available.")]
        private static float kBlogBuyoutTime = 17f;
        public static string LocalizeString(bool isFemale, string name, params object[] parameters) {
            return Sims3.Gameplay.Utilities.Localization.LocalizeString(isFemale, sLocalizationKey + name, parameters);
        }
        /// <summary>
        /// Form without gender; it passes false for isFemale.
        /// </summary>
        public static string LocalizeString(string name, params object[] parameters) {
            return LocalizeString(false, name, parameters);
        }
        /// <summary>
        /// False in this class; subclasses can override it. It drives the IsWallMailbox animation
        /// parameter, and CanSetFairyTrap refuses wall variants.
        /// </summary>
        public virtual bool IsWallMailboxVariant {
            get {
                return false;
            }
        }
        /// <summary>
        /// Counts only the visible inventory; invisible mail is not included.
        /// </summary>
        public int VisibleMailboxContentCount {
            get {
                return this.Inventory.NumItemsStored;
            }
        }
        /// <summary>
        /// Derived, not stored: any visible mail means the flag is up, and invisible mail never
        /// raises it.
        /// </summary>
        public bool FlagUp {
            get {
                return !this.Inventory.IsEmpty;
            }
        }
        /// <summary>
        /// Exposes the live list, not a copy. OnPostWorldLoad and TransferDataToNewMailbox change
        /// it through this property.
        /// </summary>
        public List<Sims3.Gameplay.Interfaces.IGameObject> InvisibleObjectList {
            get {
                return mInvisibleObjectList;
            }
            set {
                mInvisibleObjectList = value;
            }
        }
        public static Sims3.Gameplay.Utilities.DaysOfTheWeek BookClubDay {
            get {
                return kBookClubDay;
            }
        }
        public override Sims3.Gameplay.Abstracts.LookAtTuning LookAtTuning {
            get {
                return kLookAtTuning;
            }
        }
        public Sims3.Gameplay.ObjectComponents.BoobyTrapComponent.BoobyTrapTuning BoobyTrapTuning {
            get {
                return kBoobyTrapTuning;
            }
        }
        /// <summary>
        /// Starts with an empty invisible list and sets the static alarm handles to the invalid
        /// handle.
        /// </summary>
        public Mailbox() {
            mInvisibleObjectList = new List<Sims3.Gameplay.Interfaces.IGameObject>();
            mRegularHouseholdBillingAlarm = Sims3.Gameplay.Utilities.AlarmHandle.kInvalidHandle;
            mBookClubAlarm = Sims3.Gameplay.Utilities.AlarmHandle.kInvalidHandle;
            mBlogDonationAlarm = Sims3.Gameplay.Utilities.AlarmHandle.kInvalidHandle;
            mBlogBuyoutAlarm = Sims3.Gameplay.Utilities.AlarmHandle.kInvalidHandle;
            mRoommatesTutorialAlarm = Sims3.Gameplay.Utilities.AlarmHandle.kInvalidHandle;
        }
        /// <summary>
        /// Registers the player interactions and the inventory component that holds the visible
        /// mail. The booby trap component is added only when EP7 is installed and removed
        /// otherwise.
        /// </summary>
        public override void OnStartup() {
            AddInteraction(GetMail.Singleton);
            AddInteraction(PayAllBills.Singleton);
            AddInteraction(DonateToCharity.Singleton);
            AddInteraction(OrderOmniPlantSeeds.Singleton);
            AddInteraction(ReturnStolenItem.Singleton);
            AddInteraction(WriteThankYouNotes.Singleton);
            AddInteraction(SendOnlineGift.Singleton);
            AddInteraction(ClaimGifts.Singleton);
            AddInteraction(WriteLoveLetterMailboxInteraction.Singleton);
            AddInteraction(PurchaseVenueProxy.Singleton);
            this.AddComponent<Sims3.Gameplay.ObjectComponents.InventoryComponent>(new object[] { false });
            if (Sims3.SimIFace.GameUtils.IsInstalled(Sims3.SimIFace.ProductVersion.EP7)) {
                this.AddComponent<Sims3.Gameplay.ObjectComponents.BoobyTrapComponent>(new object[] { kBoobyTrapTuning });
                return;
            }
            this.RemoveComponent<Sims3.Gameplay.ObjectComponents.BoobyTrapComponent>();
        }
        /// <summary>
        /// Unsubscribes the return-home handler, so the static event stops calling into this
        /// mailbox.
        /// </summary>
        public override void Dispose() {
            GameStates.PreReturnHome -= new GameStates.TravelCallback(PreReturnHome);
            base.Dispose();
        }
        /// <summary>
        /// Adds this class's debug interactions together with unicorn and pet-adoption debug
        /// entries defined on other classes.
        /// </summary>
        protected override void AddDebugInteractions(List<Sims3.Gameplay.Interactions.InteractionDefinition> debugInteractions) {
            base.AddDebugInteractions(debugInteractions);
            debugInteractions.Add(DEBUGAddMail.Singleton);
            debugInteractions.Add(DEBUGAddBill.Singleton);
            debugInteractions.Add(DEBUGTransferToVisible.Singleton);
            debugInteractions.Add(DEBUG_TriggerWelcomeWagon.Singleton);
            debugInteractions.Add(DEBUG_MakeAllObjectsUnbreakable.Singleton);
            debugInteractions.Add(DEBUG_AutoPayBills.Singleton);
            debugInteractions.Add(DEBUG_ShowGiftTuning.Singleton);
            debugInteractions.Add(DEBUG_ShowLotMaxElevation.Singleton);
            debugInteractions.Add(Debug_ScheduleStray.Singleton);
            debugInteractions.Add(Sims3.Gameplay.ActorSystems.OccultUnicorn.DEBUGSpawnUnicorn.Singleton);
            debugInteractions.Add(Sims3.Gameplay.ActorSystems.OccultUnicorn.DEBUGDespawnUnicorn.Singleton);
            debugInteractions.Add(Sims3.Gameplay.PetSystems.PetAdoption.DEBUG_AddNeighborBabyPet.Singleton);
            debugInteractions.Add(Debug_TriggerAlienVisit.Singleton);
            debugInteractions.Add(Debug_TriggerAlienAbduction.Singleton);
            debugInteractions.Add(Debug_TriggerNPCTrickOrTreating.Singleton);
            debugInteractions.Add(DEBUG_DoRoommateValidation.Singleton);
        }
        protected override void AddCheatInteractions(List<Sims3.Gameplay.Interactions.InteractionDefinition> cheatInteractions) {
            base.AddCheatInteractions(cheatInteractions);
            Cheats.AddMailboxCheatInteractions(cheatInteractions);
        }
        /// <summary>
        /// World-load setup. It builds the day flags and schedules the billing and book club
        /// alarms, plus the blog alarms when EP9 is installed. In base and downtown worlds it hooks
        /// the active Sim's home mailbox to the return-home event. Finally it prunes invisible mail
        /// whose objects no longer exist.
        /// </summary>
        public static void OnPostWorldLoad() {
            Sims3.Gameplay.Utilities.DaysOfTheWeek billingDays = Sims3.Gameplay.Utilities.DaysOfTheWeek.None;
            // Example: Monday and Thursday are ORed into one DaysOfTheWeek value, so one alarm
            // fires on both days.
            foreach (Sims3.Gameplay.Utilities.DaysOfTheWeek day in kBillingDaysOfWeek) {
                billingDays |= day;
            }
            Sims3.Gameplay.Utilities.DaysOfTheWeek blogDays = Sims3.Gameplay.Utilities.DaysOfTheWeek.None;
            foreach (Sims3.Gameplay.Utilities.DaysOfTheWeek day in kBlogDonationsBuyoutDaysOfWeek) {
                blogDays |= day;
            }
            // The first argument is the hour of day, as with kBlogBuyoutTime below. All of these
            // alarms are never persisted, so each world load schedules them again.
            mRegularHouseholdBillingAlarm = Sims3.Gameplay.Utilities.AlarmManager.Global.AddAlarmDay(0.01f, billingDays, new Sims3.Gameplay.Utilities.AlarmTimerCallback(CreateRegularBillForHousehold), "WeeklyBillsToActiveHousehold", Sims3.Gameplay.Utilities.AlarmType.NeverPersisted, (Sims3.Gameplay.Utilities.IAlarmOwner)null);
            mBookClubAlarm = Sims3.Gameplay.Utilities.AlarmManager.Global.AddAlarmDay(0.01f, kBookClubDay, new Sims3.Gameplay.Utilities.AlarmTimerCallback(SendBookClubBooks), "Mailbox:  Book Club Books", Sims3.Gameplay.Utilities.AlarmType.NeverPersisted, (Sims3.Gameplay.Utilities.IAlarmOwner)null);
            if (Sims3.SimIFace.GameUtils.IsInstalled(Sims3.SimIFace.ProductVersion.EP9)) {
                mBlogDonationAlarm = Sims3.Gameplay.Utilities.AlarmManager.Global.AddAlarmDay(0.01f, blogDays, new Sims3.Gameplay.Utilities.AlarmTimerCallback(SendBlogDonation), "Mailbox:  Send Blog Donation", Sims3.Gameplay.Utilities.AlarmType.NeverPersisted, (Sims3.Gameplay.Utilities.IAlarmOwner)null);
                mBlogBuyoutAlarm = Sims3.Gameplay.Utilities.AlarmManager.Global.AddAlarmDay(kBlogBuyoutTime, blogDays, new Sims3.Gameplay.Utilities.AlarmTimerCallback(SendBlogBuyout), "Mailbox:  Send Blog Buyout", Sims3.Gameplay.Utilities.AlarmType.NeverPersisted, (Sims3.Gameplay.Utilities.IAlarmOwner)null);
            }
            Sims3.Gameplay.Actors.Sim activeActor = Sims3.Gameplay.Actors.Sim.ActiveActor;
            Sims3.SimIFace.WorldType worldType = Sims3.SimIFace.GameUtils.GetCurrentWorldType();
            if ((worldType == Sims3.SimIFace.WorldType.Base || worldType == Sims3.SimIFace.WorldType.Downtown) && activeActor != null) {
                Mailbox homeMailbox = GetMailboxOnHomeLot(Sims3.Gameplay.Actors.Sim.ActiveActor);
                if (homeMailbox != null) {
                    // Stopping and then listening keeps a single subscription even if this runs
                    // again, since delegate removal matches the same target and method.
                    homeMailbox.StopListenToReturnFromWorld();
                    homeMailbox.ListenToReturnFromWorld();
                }
            }
            // Invalid entries are collected first and removed afterwards, because a List cannot
            // change while it is being enumerated.
            List<Sims3.Gameplay.Interfaces.IGameObject> invalidObjects = new List<Sims3.Gameplay.Interfaces.IGameObject>();
            foreach (Mailbox mailbox in Queries.GetObjects<Mailbox>()) {
                invalidObjects.Clear();
                foreach (Sims3.Gameplay.Interfaces.IGameObject obj in mailbox.InvisibleObjectList) {
                    if (!Sims3.SimIFace.Objects.IsValid(obj.ObjectId) || obj.HasBeenDestroyed) {
                        invalidObjects.Add(obj);
                    }
                }
                foreach (Sims3.Gameplay.Interfaces.IGameObject obj in invalidObjects) {
                    mailbox.InvisibleObjectList.Remove(obj);
                }
            }
        }
        /// <summary>
        /// Removes each static alarm and resets its handle, so the next load starts without stale
        /// handles.
        /// </summary>
        public static void OnWorldShutdown() {
            Sims3.Gameplay.Utilities.AlarmManager.Global.RemoveAlarm(mRegularHouseholdBillingAlarm);
            mRegularHouseholdBillingAlarm = Sims3.Gameplay.Utilities.AlarmHandle.kInvalidHandle;
            Sims3.Gameplay.Utilities.AlarmManager.Global.RemoveAlarm(mBookClubAlarm);
            mBookClubAlarm = Sims3.Gameplay.Utilities.AlarmHandle.kInvalidHandle;
            Sims3.Gameplay.Utilities.AlarmManager.Global.RemoveAlarm(mBlogDonationAlarm);
            mBlogDonationAlarm = Sims3.Gameplay.Utilities.AlarmHandle.kInvalidHandle;
            Sims3.Gameplay.Utilities.AlarmManager.Global.RemoveAlarm(mBlogBuyoutAlarm);
            mBlogBuyoutAlarm = Sims3.Gameplay.Utilities.AlarmHandle.kInvalidHandle;
            Sims3.Gameplay.Utilities.AlarmManager.Global.RemoveAlarm(mRoommatesTutorialAlarm);
            mRoommatesTutorialAlarm = Sims3.Gameplay.Utilities.AlarmHandle.kInvalidHandle;
        }
        /// <summary>
        /// Hook that PutMail runs before delivering; subclasses can override it. With EP8 installed
        /// and outside vacation, it may create a love letter when this mailbox's owner lot belongs
        /// to the active household.
        /// </summary>
        public virtual void PutMailPreTasks() {
            if (Sims3.SimIFace.GameUtils.IsInstalled(Sims3.SimIFace.ProductVersion.EP8) && !Sims3.SimIFace.GameUtils.IsOnVacation() && mOwnerLot != null) {
                Sims3.Gameplay.CAS.Household household = mOwnerLot.Household;
                if (household != null && household.HouseholdId == Sims3.Gameplay.CAS.Household.ActiveHousehold.HouseholdId) {
                    LoveLetter.TryCreateLoveLetterForHousehold(household);
                }
            }
        }
        public virtual void MoveIn(Sims3.Gameplay.CAS.Household household, bool isVirtual) {
        }
        public virtual void MoveOut(Sims3.Gameplay.CAS.Household household) {
        }
        public virtual Sims3.Gameplay.Core.MailboxDoor[] GetDoors() {
            return sMailboxDoors;
        }
        /// <summary>
        /// The base mailbox gives every Sim the single front door. Subclasses can map each Sim to a
        /// door of its own.
        /// </summary>
        public virtual Sims3.Gameplay.Core.MailboxDoor GetDoorOfSim(Sims3.Gameplay.Actors.Sim sim) {
            return sMailboxDoors[0];
        }
        /// <summary>
        /// Returns a default Slot when the Sim has no door.
        /// </summary>
        public Sims3.SimIFace.Slot GetRoutingSlotOfSim(Sims3.Gameplay.Actors.Sim sim) {
            Sims3.Gameplay.Core.MailboxDoor door = GetDoorOfSim(sim);
            if (door == null) {
                return default(Sims3.SimIFace.Slot);
            }
            return door.Slot;
        }
        /// <summary>
        /// A random door from GetDoors, or null when there are no doors.
        /// </summary>
        public Sims3.Gameplay.Core.MailboxDoor GetAnyDoor() {
            Sims3.Gameplay.Core.MailboxDoor[] doors = GetDoors();
            if (doors.Length < 1) {
                return null;
            }
            return doors[RandomUtil.GetInt(doors.Length - 1)];
        }
        public Sims3.SimIFace.Slot GetAnyRoutingSlot() {
            return GetAnyDoor().Slot;
        }
        /// <summary>
        /// Placement passes while the lot holds at most one mailbox. Finding two or more gives the
        /// one-per-lot error text.
        /// </summary>
        public override bool HandToolAllowPlacement(ref string errorStr) {
            Mailbox[] mailboxesOnLot = mLotCurrent.GetObjects<Mailbox>();
            bool allowed = mailboxesOnLot.Length <= 1;
            if (!allowed) {
                errorStr = LocalizeString("OnlyOneMailboxPerLotError");
            }
            return allowed;
        }
        /// <summary>
        /// Finds the home-lot mailbox, hands it back through the ref parameter, and routes to it.
        /// Returns false when there is no mailbox or the route fails.
        /// </summary>
        public static bool RouteToMailboxOnHomeLot(Sims3.Gameplay.Actors.Sim actor, ref Sims3.Gameplay.Core.Mailbox mailbox) {
            mailbox = GetMailboxOnHomeLot(actor);
            return RouteToMailbox(actor, mailbox);
        }
        public static bool RouteToMailboxOnHomeLot(Sims3.Gameplay.Actors.Sim actor) {
            Mailbox mailbox = null;
            return RouteToMailboxOnHomeLot(actor, ref mailbox);
        }
        public static Sims3.Gameplay.Core.Mailbox GetMailboxOnHomeLot(Sims3.Gameplay.Actors.Sim actor) {
            if (actor != null) {
                return GetMailboxOnLot(actor.LotHome);
            }
            return null;
        }
        public static Sims3.Gameplay.Core.Mailbox GetMailboxOnLot(Sims3.Gameplay.Core.Lot lot) {
            // Only residential, tutorial, base camp and dormitory lots count. If a lot has several
            // mailboxes, the first one returned is used.
            if (lot != null && (lot.IsResidentialLot || lot.LotType == Sims3.SimIFace.LotType.Tutorial || lot.IsBaseCampLotType || lot.IsDormitoryLot)) {
                Mailbox[] mailboxes = lot.GetObjects<Mailbox>();
                if (mailboxes.Length >= 1) {
                    return mailboxes[0];
                }
            }
            return null;
        }
        public static bool RouteToMailboxOnLot(Sims3.Gameplay.Actors.Sim actor, Sims3.Gameplay.Core.Lot lot) {
            Mailbox mailbox = GetMailboxOnLot(lot);
            return RouteToMailbox(actor, mailbox);
        }
        /// <summary>
        /// Routes to the Sim's door slot, or to a random door's slot when the Sim has no door.
        /// </summary>
        private static bool RouteToMailbox(Sims3.Gameplay.Actors.Sim actor, Sims3.Gameplay.Core.Mailbox mailbox) {
            if (mailbox != null) {
                Sims3.Gameplay.Core.MailboxDoor door = mailbox.GetDoorOfSim(actor);
                return actor.RouteToSlotAndCheckInUse(mailbox, door == null ? mailbox.GetAnyRoutingSlot() : door.Slot);
            }
            return false;
        }
        /// <summary>
        /// Book club alarm. It is skipped in edit mode, on vacation, and without an active
        /// household or a home mailbox. Each book club member gets one random book as invisible
        /// mail, marked as coming from the club.
        /// </summary>
        private static void SendBookClubBooks() {
            if (Sims3.SimIFace.Environment.HasEditInGameModeSwitch || Sims3.SimIFace.GameUtils.IsOnVacation()) {
                return;
            }
            Sims3.Gameplay.CAS.Household household = Sims3.Gameplay.CAS.Household.ActiveHousehold;
            if (household == null) {
                return;
            }
            Mailbox mailbox = GetMailboxOnLot(household.LotHome);
            if (mailbox == null) {
                return;
            }
            foreach (Sims3.Gameplay.Actors.Sim sim in household.Sims) {
                if (sim.TraitManager.InBookClub) {
                    Sims3.Gameplay.Objects.Book book = Sims3.Gameplay.Objects.BookGeneralData.GetRandomBookOfRandomAvailableGenre();
                    if (book != null) {
                        (book.Data as Sims3.Gameplay.Objects.BookGeneralData).FromBookClub = true;
                        mailbox.AddMail(book, false);
                    }
                }
            }
        }
        /// <summary>
        /// Regular bill alarm. The amount is the household's object net worth times
        /// kPercentageOfWealthBilled (zero on an apartment lot), plus unpaid bills, plus the
        /// rounded vacation-home share. Bill reducers on the home lot then cut it. The bill goes
        /// into the home mailbox as invisible mail with a chance of junk mail, and the roommates
        /// lesson is scheduled while it has never fired.
        /// </summary>
        private static void CreateRegularBillForHousehold() {
            if (Sims3.SimIFace.Environment.HasEditInGameModeSwitch || Sims3.SimIFace.GameUtils.IsAnyTravelBasedWorld()) {
                return;
            }
            Sims3.Gameplay.CAS.Household household = Sims3.Gameplay.CAS.Household.ActiveHousehold;
            if (household == null) {
                return;
            }
            // One member with NoBillsEver stops the whole run, including the tutorial alarm.
            foreach (Sims3.Gameplay.Actors.Sim sim in household.Sims) {
                if (sim.HasTrait(Sims3.Gameplay.ActorSystems.TraitNames.NoBillsEver)) {
                    return;
                }
            }
            uint amount;
            if (Sims3.Gameplay.CAS.Household.ActiveHouseholdLot != null && Sims3.Gameplay.CAS.Household.ActiveHouseholdLot.IsApartmentLot) {
                amount = 0u;
            } else {
                amount = (uint)(household.ComputeNetWorthOfObjectsInHousehold(true) * kPercentageOfWealthBilled);
            }
            amount += (uint)household.UnpaidBills;
            int vacationHomesValue = household.RealEstateManager.GetValueOfAllVacationHomes();
            amount += (uint)System.Math.Round((double)(vacationHomesValue * Sims3.Gameplay.RealEstate.RealEstateManager.kPercentageOfVacationHomeValueBilled));
            // A zero total sends nothing and schedules no tutorial.
            if (amount == 0u) {
                return;
            }
            // Groups the reducers by array index. Each list starts with its group's maximum number
            // of contributions, stored as a float and taken from the group's first reducer,
            // followed by the reductions themselves.
            Dictionary<int, List<float>> reductionsByIndex = new Dictionary<int, List<float>>();
            foreach (Sims3.Gameplay.Interfaces.IReduceBills reducer in household.LotHome.GetObjects<Sims3.Gameplay.Interfaces.IReduceBills>()) {
                int index = reducer.ReductionArrayIndex();
                float reduction = reducer.PercentageReduction();
                List<float> reductions;
                if (reductionsByIndex.TryGetValue(index, out reductions)) {
                    reductions.Add(reduction);
                } else {
                    reductions = new List<float>();
                    reductions.Add((float)reducer.MaxNumberContributions());
                    reductions.Add(reduction);
                    reductionsByIndex.Add(index, reductions);
                }
            }
            // For each group: remove the cap from the front, sort ascending, and add the largest
            // values up to the cap. Example: a cap of 2 with 0.1, 0.05 and 0.2 sorts to 0.05, 0.1,
            // 0.2 and sums 0.2 + 0.1 = 0.3; on a 500 bill that saves 150 and leaves 350. The
            // groups apply in turn to the amount already reduced.
            foreach (KeyValuePair<int, List<float>> entry in reductionsByIndex) {
                int maxContributions = (int)entry.Value[0];
                entry.Value.RemoveAt(0);
                entry.Value.Sort();
                int count = entry.Value.Count;
                maxContributions = System.Math.Min(maxContributions, count);
                float totalReduction = 0f;
                for (int i = 1; i <= maxContributions; i++) {
                    totalReduction += entry.Value[count - i];
                }
                uint saved = (uint)((float)amount * totalReduction);
                // The saving is reported to the household per group index before it is taken off
                // the amount.
                household.MoneySaved(entry.Key, saved);
                amount -= saved;
            }
            Bill bill = GlobalFunctions.CreateObjectOutOfWorld("Bill") as Bill;
            List<Sims3.Gameplay.Actors.Sim> members = household.Sims;
            // Unpaid bills are cleared once they are part of a bill object with the final amount.
            if (bill != null && members != null && members.Count > 0) {
                bill.Amount = amount;
                household.UnpaidBills = 0;
                Mailbox mailbox = GetMailboxOnLot(household.LotHome);
                if (mailbox != null) {
                    mailbox.AddMail(bill, false);
                    bill.OriginatingHousehold = household;
                    AddJunkMail(mailbox);
                }
            }
            // Scheduled on each billing run until the lesson has fired; CreateRoommatesTutorial
            // clears the handle when it does.
            if (!Sims3.Gameplay.Tutorial.Tutorialette.HasLessonBeenTriggered(Sims3.Gameplay.Tutorial.Lessons.Roommates)) {
                mRoommatesTutorialAlarm = Sims3.Gameplay.Utilities.AlarmManager.Global.AddAlarm(kTriggerRoommateTutorialTime, Sims3.Gameplay.Utilities.TimeUnit.Minutes, new Sims3.Gameplay.Utilities.AlarmTimerCallback(CreateRoommatesTutorial), "Roommates tutorial", Sims3.Gameplay.Utilities.AlarmType.NeverPersisted, null);
            }
        }
        /// <summary>
        /// Fires the lesson and removes its own alarm.
        /// </summary>
        private static void CreateRoommatesTutorial() {
            Sims3.Gameplay.Tutorial.Tutorialette.TriggerLesson(Sims3.Gameplay.Tutorial.Lessons.Roommates, null);
            Sims3.Gameplay.Utilities.AlarmManager.Global.RemoveAlarm(mRoommatesTutorialAlarm);
            mRoommatesTutorialAlarm = Sims3.Gameplay.Utilities.AlarmHandle.kInvalidHandle;
        }
        /// <summary>
        /// With the default tuning, one bill in ten also brings a piece of junk mail.
        /// </summary>
        private static void AddJunkMail(Sims3.Gameplay.Core.Mailbox mailbox) {
            if (RandomUtil.RandomChance01(kChanceOfGettignJunkMail)) {
                JunkMail junkMail = GlobalFunctions.CreateObjectOutOfWorld("JunkMail") as JunkMail;
                if (junkMail != null) {
                    mailbox.AddMail(junkMail, false);
                }
            }
        }
        /// <summary>
        /// Blog donation alarm. Each member whose social networking skill has a blog app and whose
        /// MailADonation returns true gets one BlogMoneyMail, built on the JunkMail model, as
        /// invisible mail.
        /// </summary>
        private static void SendBlogDonation() {
            if (Sims3.SimIFace.Environment.HasEditInGameModeSwitch || Sims3.SimIFace.GameUtils.IsOnVacation()) {
                return;
            }
            Sims3.Gameplay.CAS.Household household = Sims3.Gameplay.CAS.Household.ActiveHousehold;
            if (household == null) {
                return;
            }
            Mailbox mailbox = GetMailboxOnLot(household.LotHome);
            if (mailbox == null) {
                return;
            }
            foreach (Sims3.Gameplay.Actors.Sim sim in household.Sims) {
                Sims3.Gameplay.Skills.SocialNetworkingSkill skill = sim.SkillManager.GetElement(Sims3.Gameplay.Skills.SkillNames.SocialNetworking) as Sims3.Gameplay.Skills.SocialNetworkingSkill;
                if (skill != null && skill.HasABlogApp() && skill.MailADonation()) {
                    BlogMoneyMail moneyMail = GlobalFunctions.CreateObjectOutOfWorld("JunkMail", "Sims3.Gameplay.Core.BlogMoneyMail", (Sims3.SimIFace.Simulator.ObjectInitParameters)null) as BlogMoneyMail;
                    if (moneyMail != null) {
                        mailbox.AddMail(moneyMail, false);
                    }
                }
            }
        }
        /// <summary>
        /// Blog buyout alarm. Each blogger's skill is asked to mail a buyout offer; this method
        /// adds no mail itself.
        /// </summary>
        private static void SendBlogBuyout() {
            if (Sims3.SimIFace.Environment.HasEditInGameModeSwitch || Sims3.SimIFace.GameUtils.IsOnVacation()) {
                return;
            }
            Sims3.Gameplay.CAS.Household household = Sims3.Gameplay.CAS.Household.ActiveHousehold;
            if (household == null) {
                return;
            }
            Mailbox mailbox = GetMailboxOnLot(household.LotHome);
            if (mailbox == null) {
                return;
            }
            foreach (Sims3.Gameplay.Actors.Sim sim in household.Sims) {
                Sims3.Gameplay.Skills.SocialNetworkingSkill skill = sim.SkillManager.GetElement(Sims3.Gameplay.Skills.SkillNames.SocialNetworking) as Sims3.Gameplay.Skills.SocialNetworkingSkill;
                if (skill != null && skill.HasABlogApp()) {
                    skill.MailABuyoutOffer();
                }
            }
        }
        /// <summary>
        /// The ordinary booby trap always reports false on a mailbox.
        /// </summary>
        public bool CanSetTrap(Sims3.Gameplay.Actors.Sim sim, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback) {
            return false;
        }
        /// <summary>
        /// Fairy trap rules: not a wall variant, EP7 installed, fairy magic skill of at least
        /// kRequiredFairySkillLevel (3 by default), a fairy Sim, and nobody using the mailbox.
        /// </summary>
        public bool CanSetFairyTrap(Sims3.Gameplay.Actors.Sim sim, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback) {
            if (IsWallMailboxVariant) {
                return false;
            }
            if (sim != null && Sims3.SimIFace.GameUtils.IsInstalled(Sims3.SimIFace.ProductVersion.EP7)) {
                if (sim.SkillManager.GetSkillLevel(Sims3.Gameplay.Skills.SkillNames.FairyMagic) < kRequiredFairySkillLevel) {
                    return false;
                }
                if (ActorsUsingMe.Count == 0 && sim.SimDescription.IsFairy) {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// A null Sim, pets, and Sims still carrying TrickedByAFairy are not affected. A victim
        /// gets BeeAttack, plays the trap clip and is reported to the component. It then gets one
        /// of two prank buffs, chosen by whether it has one of the tuning's positive-prank traits,
        /// and finally TrickedByAFairy, which blocks further triggers while that buff lasts.
        /// </summary>
        public bool TriggerTrap(Sims3.Gameplay.Actors.Sim sim) {
            if (sim == null || sim.IsPet || sim.BuffManager.HasElement(Sims3.Gameplay.ActorSystems.BuffNames.TrickedByAFairy)) {
                return false;
            }
            sim.BuffManager.AddElement(Sims3.Gameplay.ActorSystems.BuffNames.BeeAttack, Sims3.Gameplay.ActorSystems.Origin.FromBeingAttackedByBees);
            AnimateTrapTriggeringSim(sim);
            Sims3.Gameplay.ObjectComponents.BoobyTrapComponent trap = base.BoobyTrapComponent;
            if (trap != null) {
                trap.OnTrapTriggered(sim);
            }
            Sims3.Gameplay.ActorSystems.BuffNames prankBuff = (trap != null && trap.TrapTuning != null && sim.TraitManager.HasAnyElement(trap.TrapTuning.PositivePrankTraits)) ? (Sims3.Gameplay.ActorSystems.BuffNames)10086937382061335616UL : (Sims3.Gameplay.ActorSystems.BuffNames)13271263770255172384UL;
            sim.BuffManager.AddElement(prankBuff, Sims3.Gameplay.ActorSystems.Origin.FromFairy);
            sim.BuffManager.AddElement(Sims3.Gameplay.ActorSystems.BuffNames.TrickedByAFairy, Sims3.Gameplay.ActorSystems.Origin.FromFairy);
            return true;
        }
        /// <summary>
        /// Plays the trap reaction on a fresh state machine client, outside any interaction's
        /// graph.
        /// </summary>
        public void AnimateTrapTriggeringSim(Sims3.Gameplay.Actors.Sim sim) {
            if (sim == null) {
                return;
            }
            Sims3.SimIFace.StateMachineClient smc = Sims3.SimIFace.StateMachineClient.Acquire(sim.Proxy.ObjectId, "mailbox");
            Sims3.Gameplay.Core.MailboxDoor door = GetAnyDoor();
            if (smc != null && door != null) {
                smc.SetParameter("IsWallMailbox", IsWallMailboxVariant);
                smc.SetParameter("IsFlagAlreadyUp", FlagUp);
                door.SetAnimParams(smc);
                smc.SetActor("x", sim);
                smc.SetActor("mailbox", this);
                smc.EnterState("x", "Enter");
                smc.EnterState("mailbox", "Enter");
                smc.RequestState("x", "TriggerBoobyTrap");
            }
        }
        /// <summary>
        /// Returns a client already in the Enter states, for SetTrap, FailSettingTrap and
        /// PostSetTrap to drive. It is null for a null Sim.
        /// </summary>
        public Sims3.SimIFace.StateMachineClient GetSetTrapStateMachine(Sims3.Gameplay.Actors.Sim sim) {
            Sims3.SimIFace.StateMachineClient smc = null;
            if (sim != null) {
                smc = Sims3.SimIFace.StateMachineClient.Acquire(sim.Proxy.ObjectId, "mailbox");
                Sims3.Gameplay.Core.MailboxDoor door = GetAnyDoor();
                if (smc != null && door != null) {
                    smc.SetParameter("IsWallMailbox", IsWallMailboxVariant);
                    smc.SetParameter("IsFlagAlreadyUp", FlagUp);
                    door.SetAnimParams(smc);
                    smc.SetActor("x", sim);
                    smc.SetActor("mailbox", this);
                    smc.EnterState("x", "Enter");
                    smc.EnterState("mailbox", "Enter");
                }
            }
            return smc;
        }
        public string SetTrapInteractionName {
            get {
                return LocalizeString("SetBoobyTrap");
            }
        }
        public string SetTrapInteractionTooltip {
            get {
                return LocalizeString("SetBoobyTrapTooltip");
            }
        }
        public Sims3.SimIFace.Slot TrapFxSlot {
            get {
                return (Sims3.SimIFace.Slot)831137836u;
            }
        }
        public Sims3.Gameplay.ActorSystems.Origin PrankedBuffOrigin {
            get {
                return Sims3.Gameplay.ActorSystems.Origin.FromFairy;
            }
        }
        public Sims3.Gameplay.Interactions.InteractionInstance GetSetTrapInteraction(Sims3.Gameplay.Actors.Sim sim) {
            return null;
        }
        public Sims3.Gameplay.Interactions.InteractionInstance GetSetTrapForInteraction(Sims3.Gameplay.Actors.Sim sim) {
            return null;
        }
        /// <summary>
        /// Routes to a random door and adds the Sim to the mailbox's use list; PostSetTrap removes
        /// it.
        /// </summary>
        public bool PreSetTrap(Sims3.Gameplay.Actors.Sim sim, Sims3.SimIFace.StateMachineClient smc) {
            if (sim != null) {
                Sims3.Gameplay.Core.MailboxDoor door = GetAnyDoor();
                if (door != null && sim.RouteToSlotAndCheckInUse(this, door.Slot)) {
                    AddToUseList(sim);
                    return true;
                }
            }
            return false;
        }
        public bool SetTrap(Sims3.Gameplay.Actors.Sim sim, Sims3.SimIFace.StateMachineClient smc) {
            smc.RequestState("x", "SetBoobyTrap");
            return true;
        }
        /// <summary>
        /// Ends the trap graph, releases the use-list entry made by PreSetTrap, and stops and
        /// disposes any failure effect.
        /// </summary>
        public void PostSetTrap(Sims3.Gameplay.Actors.Sim sim, Sims3.SimIFace.StateMachineClient smc) {
            smc.RequestState("x", "Exit");
            RemoveFromUseList(sim);
            if (mFailedTrapVFX != null) {
                mFailedTrapVFX.Stop();
                mFailedTrapVFX.Dispose();
                mFailedTrapVFX = null;
            }
        }
        /// <summary>
        /// Creates the bee effect right away but starts it only on event 101 of the fail clip,
        /// through EventCallbackFailedTrapping.
        /// </summary>
        public void FailSettingTrap(Sims3.Gameplay.Actors.Sim sim, Sims3.SimIFace.StateMachineClient smc) {
            mFailedTrapVFX = Sims3.SimIFace.VisualEffect.Create("ep7BeesAggressiveMail_main");
            smc.AddOneShotScriptEventHandler(101u, new Sims3.SimIFace.SacsEventHandler(EventCallbackFailedTrapping));
            smc.RequestState("x", "FailSetBoobyTrap");
            sim.BuffManager.AddElement(Sims3.Gameplay.ActorSystems.BuffNames.BeeAttack, Sims3.Gameplay.ActorSystems.Origin.FromFailedFairyTrap);
        }
        /// <summary>
        /// Attaches the effect at the same slot that TrapFxSlot reports.
        /// </summary>
        public void EventCallbackFailedTrapping(Sims3.SimIFace.StateMachineClient sender, Sims3.SimIFace.IEvent evt) {
            if (mFailedTrapVFX != null) {
                mFailedTrapVFX.ParentTo(this, (Sims3.SimIFace.Slot)831137836u);
                mFailedTrapVFX.Start();
            }
        }
        /// <summary>
        /// True when any item anywhere in the invisible list is a bill.
        /// </summary>
        public bool InvisibleListHasAtLeastOneBill() {
            foreach (Sims3.Gameplay.Abstracts.GameObject mail in mInvisibleObjectList) {
                if (mail is Bill) {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Exactly one invisible item, and that item is a bill. A bill plus a book gives false.
        /// </summary>
        public bool InvisibleListHasOneBill() {
            return mInvisibleObjectList.Count == 1 && mInvisibleObjectList[0] is Bill;
        }
        /// <summary>
        /// Returns false for an item already held, visible or invisible, so duplicates are never
        /// stored. Invalid item types throw instead of returning false.
        /// </summary>
        /// <summary>Sound played at the mailbox when visible mail raises its flag.</summary>
        public static string kMailArrivedSound = "mailbox_flag_up";

        /// <summary>
        /// Mail is invisible by default: it waits for the carrier. Visible mail that raises the
        /// flag plays the arrival sound unless playSFXAndAnim is false.
        /// </summary>
        public bool AddMail(Sims3.Gameplay.Interfaces.IGameObject obj, bool isImmediatelyVisible = false, bool playSFXAndAnim = true) {
            // The flag state before the add lets the sound play only on a change from down to up.
            // An empty mailbox receiving visible mail plays it, a mailbox already holding mail
            // does not, and invisible adds never play it.
            bool flagWasUp = FlagUp;
            bool added = AddMailInternal(obj, isImmediatelyVisible);
            if (added && playSFXAndAnim && isImmediatelyVisible && !flagWasUp && FlagUp) {
                Sims3.SimIFace.Audio.StartObjectSound(ObjectId, kMailArrivedSound, false);
            }
            return added;
        }

        /// <summary>
        /// Each successful add removes the object from the world, whichever list receives it. The
        /// result of the visible TryToAdd is not checked.
        /// </summary>
        private bool AddMailInternal(Sims3.Gameplay.Interfaces.IGameObject obj, bool isImmediatelyVisible) {
            if (this.Inventory.Contains(obj) || mInvisibleObjectList.Contains(obj)) {
                return false;
            }
            if (!this.Inventory.ValidForThisInventory(obj)) {
                throw new System.ApplicationException(obj + " is not valid for the Mailbox's inventory.");
            }
            if (isImmediatelyVisible) {
                this.Inventory.TryToAdd(obj);
            } else {
                mInvisibleObjectList.Add(obj);
            }
            obj.RemoveFromWorld();
            return true;
        }
        public bool HasInvisibleMail {
            get {
                return mInvisibleObjectList.Count > 0;
            }
        }
        /// <summary>
        /// Copies and clears the list first, so items re-added during the loop do not disturb the
        /// enumeration. Items that refuse the transfer go back to the invisible list in their
        /// original order; the rest get OnEnteringMailbox and move into the inventory.
        /// </summary>
        private void TransferToVisibleMail() {
            Sims3.Gameplay.Interfaces.IGameObject[] pendingMail = new Sims3.Gameplay.Interfaces.IGameObject[mInvisibleObjectList.Count];
            mInvisibleObjectList.CopyTo(pendingMail);
            mInvisibleObjectList.Clear();
            foreach (Sims3.Gameplay.Interfaces.IGameObject mail in pendingMail) {
                Sims3.Gameplay.Interfaces.IAmPutInMailbox mailboxItem = mail as Sims3.Gameplay.Interfaces.IAmPutInMailbox;
                if (mailboxItem != null) {
                    if (!mailboxItem.CanTransferToVisibleList()) {
                        mInvisibleObjectList.Add(mail);
                        continue;
                    }
                    mailboxItem.OnEnteringMailbox();
                }
                this.Inventory.TryToAdd(mail);
            }
        }
        /// <summary>
        /// An item that refuses the transfer stays invisible and gives false. Otherwise the result
        /// is true only when the object was in the invisible list and the inventory accepted it.
        /// </summary>
        public bool TransferItemToVisibleMail(Sims3.Gameplay.Interfaces.IGameObject obj) {
            Sims3.Gameplay.Interfaces.IAmPutInMailbox mailboxItem = obj as Sims3.Gameplay.Interfaces.IAmPutInMailbox;
            if (mailboxItem != null && !mailboxItem.CanTransferToVisibleList()) {
                return false;
            }
            return mInvisibleObjectList.Remove(obj) && this.Inventory.TryToAdd(obj);
        }
        /// <summary>
        /// Moves every visible item into the actor's inventory. Mailbox items get
        /// OnRemovalFromMailbox before they leave and OnTransferComplete after all items have
        /// moved. The result is false if any removal or add failed.
        /// </summary>
        private bool GrabMail(Sims3.Gameplay.Interfaces.IActor actor) {
            bool allTransferred = true;
            List<Sims3.Gameplay.Interfaces.IAmPutInMailbox> removedItems = new List<Sims3.Gameplay.Interfaces.IAmPutInMailbox>();
            List<Sims3.Gameplay.Interfaces.IGameObject> contents = this.Inventory.FindAll<Sims3.Gameplay.Interfaces.IGameObject>(false);
            foreach (Sims3.Gameplay.Abstracts.GameObject obj in contents) {
                Sims3.Gameplay.Interfaces.IAmPutInMailbox mailboxItem = obj as Sims3.Gameplay.Interfaces.IAmPutInMailbox;
                if (mailboxItem != null) {
                    mailboxItem.OnRemovalFromMailbox(actor as Sims3.Gameplay.Actors.Sim);
                    removedItems.Add(mailboxItem);
                }
                if (this.Inventory.TryToRemove(obj)) {
                    if (!actor.Inventory.TryToAdd(obj)) {
                        allTransferred = false;
                    }
                } else {
                    allTransferred = false;
                }
            }
            foreach (Sims3.Gameplay.Interfaces.IAmPutInMailbox mailboxItem in removedItems) {
                mailboxItem.OnTransferComplete(actor as Sims3.Gameplay.Actors.Sim);
            }
            return allTransferred;
        }
        /// <summary>
        /// False for a null bill, a missing inventory, or a bill that is not in the visible mail.
        /// </summary>
        public bool TryRemoveBill(Sims3.Gameplay.Core.Bill bill) {
            if (this.Inventory == null || bill == null) {
                return false;
            }
            return this.Inventory.Contains(bill) && this.Inventory.TryToRemove(bill);
        }
        /// <summary>
        /// The base mailbox has one unit. Label rule: when every visible item is a bill, one item
        /// gives GetBill and any other count gives GetBills; a mix such as 2 bills and a book gives
        /// GetMail.
        /// </summary>
        public virtual List<Sims3.Gameplay.Core.Mailbox.GetMailInteractionApartmentUnitData> GetUnitData() {
            string text;
            int billCount = this.Inventory.AmountIn<Bill>();
            if (billCount == VisibleMailboxContentCount) {
                text = billCount == 1 ? LocalizeString("GetBill") : LocalizeString("GetBills");
            } else {
                text = LocalizeString("GetMail");
            }
            return new List<GetMailInteractionApartmentUnitData> { new GetMailInteractionApartmentUnitData(text, new string[0], false) };
        }
        /// <summary>
        /// Hands all invisible and visible mail to a replacement mailbox. A visible item whose
        /// removal fails stays in this mailbox.
        /// </summary>
        public void TransferDataToNewMailbox(Sims3.Gameplay.Core.Mailbox newMailbox) {
            foreach (Sims3.Gameplay.Interfaces.IGameObject mail in mInvisibleObjectList) {
                newMailbox.InvisibleObjectList.Add(mail);
            }
            mInvisibleObjectList.Clear();
            List<Sims3.Gameplay.Interfaces.IGameObject> contents = this.Inventory.FindAll<Sims3.Gameplay.Interfaces.IGameObject>(false);
            foreach (Sims3.Gameplay.Abstracts.GameObject obj in contents) {
                if (this.Inventory.TryToRemove(obj)) {
                    newMailbox.Inventory.TryToAdd(obj);
                }
            }
        }
        /// <summary>
        /// Pairs with StopListenToReturnFromWorld. OnPostWorldLoad calls stop and then listen, so
        /// only one subscription exists.
        /// </summary>
        public void ListenToReturnFromWorld() {
            GameStates.PreReturnHome += new GameStates.TravelCallback(PreReturnHome);
        }
        public void StopListenToReturnFromWorld() {
            GameStates.PreReturnHome -= new GameStates.TravelCallback(PreReturnHome);
        }
        /// <summary>
        /// A one-shot handler that unsubscribes itself first. Before the return home, visible mail
        /// goes into the active Sim's inventory, with two exceptions: love letters are removed from
        /// the mailbox and not added, and attraction gifts get OnRemovalFromMailbox instead.
        /// Invisible mail that is not a love letter is added as well. ItemsAddedToTraveller reports
        /// whether either list held anything at the start.
        /// </summary>
        private void PreReturnHome() {
            GameStates.PreReturnHome -= new GameStates.TravelCallback(PreReturnHome);
            Sims3.Gameplay.Actors.Sim activeSim = Sims3.Gameplay.Actors.Sim.ActiveActor;
            List<Sims3.Gameplay.Interfaces.IGameObject> contents = this.Inventory.FindAll<Sims3.Gameplay.Interfaces.IGameObject>(false);
            bool itemsAdded = contents.Count > 0 || mInvisibleObjectList.Count > 0;
            foreach (Sims3.Gameplay.Abstracts.GameObject obj in contents) {
                if (this.Inventory.TryToRemove(obj) && !(obj is LoveLetter)) {
                    if (obj is Sims3.Gameplay.Objects.Misc.AttractionGift) {
                        Sims3.Gameplay.Interfaces.IAmPutInMailbox mailboxItem = obj as Sims3.Gameplay.Interfaces.IAmPutInMailbox;
                        if (mailboxItem != null) {
                            mailboxItem.OnRemovalFromMailbox(activeSim);
                        }
                    } else {
                        activeSim.Inventory.TryToAdd(obj);
                    }
                }
            }
            foreach (Sims3.Gameplay.Interfaces.IGameObject mail in mInvisibleObjectList) {
                if (!(mail is LoveLetter)) {
                    activeSim.Inventory.TryToAdd(mail);
                }
            }
            GameStates.ItemsAddedToTraveller = itemsAdded;
        }
    }
}

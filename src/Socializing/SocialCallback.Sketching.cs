/*
 * Social callbacks for sketching, megaphone, mascot training, brain-enhancement, mermaid-secret
 * and fish-part socials. The sketch and megaphone socials share one pattern. A before callback
 * takes a free prop out of the actor's inventory and records it as the interaction's prop actor.
 * Setup, run-loop and cleanup callbacks then look the prop up again from that id, and each cancels
 * both Sims if it is gone. The after callback runs the cleanup once and clears CleanupCallback so
 * it does not run again. In the nude sketch, a teen or younger Sim nearby cancels it at
 * acceptance, at animation start, or through a reaction broadcaster.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Island;
using Sims3.Gameplay.Scuba;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using System;
using System.Collections.Generic;

namespace Sims3.Gameplay.Socializing
{
    public partial class SocialCallback
    {
        /// <summary>
        /// Shows a speech balloon over the target with the face of a random Sim from the actor's
        /// household who is neither the actor nor the target; when positive is false the balloon
        /// uses the dislike axis.
        /// </summary>
        private static void RandomRoommateBalloon(Sim actor, Sim target, bool positive)
        {
            Sim item = null;
            List<Sim> list = new List<Sim>(actor.Household.Sims);
            // A household of fewer than two cannot hold anyone besides the actor, so no balloon is
            // shown.
            if (list.Count < 2)
            {
                return;
            }

            // Each draw removes the picked Sim, so the loop ends after at most one pass over the
            // household. For example, with household {actor, target, R}, drawing target and then R
            // stops at R.
            do
            {
                item = RandomUtil.GetRandomObjectFromList(list);
                list.Remove(item);
            }
            while (list.Count > 0 && (item == target || item == actor));

            // When the list runs out on the actor or target (e.g. a two-Sim household of just the
            // actor and target), this check rejects the last pick and nothing is shown.
            if (item != null && item != target && item != actor)
            {
                ThoughtBalloonManager.BalloonData data = new ThoughtBalloonManager.BalloonData(item.GetThumbnailKey())
                {
                    BalloonType = ThoughtBalloonTypes.kSpeechBalloon
                };

                // The positive case sets no axis and keeps the BalloonData default.
                if (!positive)
                {
                    data.LowAxis = ThoughtBalloonAxis.kDislike;
                }

                target.ThoughtBalloonManager.ShowBalloon(data);
            }
        }

        public static void AskForExtraCreditBadReject(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // Lowers the actor's AcademicPerformance motive by the fixed rejection loss constant,
            // read then written back through SetValue.
            actor.Motives.SetValue(CommodityKind.AcademicPerformance, actor.Motives.GetValue(CommodityKind.AcademicPerformance) - AcademicCareer.kAskForExtraCreditRejectAcademicPerformanceLoss);
        }

        /// <summary>
        /// Friendly gossip shows the roommate balloon on the default axis; the insulting variant
        /// below shows it with dislike.
        /// </summary>
        public static void GossipAboutRoomateFriendly(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            RandomRoommateBalloon(actor, target, true);
        }

        public static void GossipAboutRoomateInsulting(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            RandomRoommateBalloon(actor, target, false);
        }

        public static void OnAskToSketchYouAccepted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // Starts the plain sketch social at the same priority level as the interaction that
            // was accepted.
            Sim.ForceSocial(actor, target, "Sketch You", i.GetPriority().Level, true, true, false);
        }

        public static void OnAskToSketchYouNudeAccepted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            GreyedOutTooltipCallback callback = null;
            // The nude-sketch test is run again at acceptance, because conditions may have changed
            // since the social was offered; if it fails, nothing happens.
            if (!SocialTest.TestCanSketchTargetNude(actor, target, null, i.Autonomous, ref callback)) {
                return;
            }

            // Any sketchbook in inventory will do here, since it is used only to read the radius
            // for the child check. The prop itself is picked later in SketchBeforeCallback.
            ISketchBook sketchBook = actor.Inventory.Find<ISketchBook>();

            if (sketchBook == null) {
                return;
            }

            // The actor's position is the centre of the search, using the radius the sketchbook
            // reports.
            Sim child = SocialTest.FindATeenOrBelowWithinRadius(actor.Position, sketchBook.GetSketchNudeRadiusToCheckForKids());

            ThoughtBalloonManager.BalloonData balloonData;
            // When a child is found, both Sims think a dislike balloon with the child's face, the
            // target plays the inappropriate reaction, and the nude social is never started.
            if (child != null) {
                balloonData = new ThoughtBalloonManager.BalloonData(child.GetThumbnailKey());
                balloonData.LowAxis = ThoughtBalloonAxis.kDislike;
                balloonData.BalloonType = ThoughtBalloonTypes.kThoughtBalloon;
                balloonData.Duration = ThoughtBalloonDuration.Short;
                actor.ThoughtBalloonManager.ShowBalloon(balloonData);
                target.ThoughtBalloonManager.ShowBalloon(balloonData);
                target.IdleManager.PlayReactionAnimation(ReactionTypes.Inappropriate);
                return;
            }

            bool sHasConditions = true;
            bool forceTransition = true;
            bool doForce = false;

            // The same flag values as the plain sketch call (true, true, false) are passed, with
            // the named locals documenting them.
            Sim.ForceSocial(actor, target, "Sketch You Nude", i.GetPriority().Level, sHasConditions, forceTransition, doForce);
        }

        /// <summary>
        /// Prepares either sketch social by turning a free sketchbook into the interaction's prop.
        /// Every failure path cancels both Sims and leaves callbacks unset.
        /// </summary>
        public static void SketchBeforeCallback(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            SocialInteractionA socialInteractionA = i as SocialInteractionA;
            if (socialInteractionA == null)
            {
                actor.AddExitReason(ExitReason.Canceled);
                target.AddExitReason(ExitReason.Canceled);
                return;
            }

            SocialInteractionA.Definition interactionDefinition = socialInteractionA.InteractionDefinition as SocialInteractionA.Definition;
            if (interactionDefinition == null)
            {
                actor.AddExitReason(ExitReason.Canceled);
                target.AddExitReason(ExitReason.Canceled);
                return;
            }

            ISketchBook sketchBook = null;
            // Takes the first sketchbook that is not InUse, so a book held by another sketch is
            // skipped.
            foreach (ISketchBook current in actor.Inventory.FindAll<ISketchBook>(false))
            {
                if (!current.InUse)
                {
                    sketchBook = current;
                    break;
                }
            }

            if (sketchBook == null)
            {
                actor.AddExitReason(ExitReason.Canceled);
                target.AddExitReason(ExitReason.Canceled);
                return;
            }

            // If removal fails, the book stays in inventory and the social is cancelled before any
            // prop or use-list state is touched.
            if (!actor.Inventory.TryToRemove(sketchBook))
            {
                actor.AddExitReason(ExitReason.Canceled);
                target.AddExitReason(ExitReason.Canceled);
                return;
            }

            // Stores the book's id as PropActor; every later callback finds the book through this
            // id rather than through a held reference.
            socialInteractionA.SetPropActor(((IScriptObject)sketchBook).ObjectId, false);
            // The book is cleared before drawing starts, so each sketch begins blank.
            sketchBook.ClearSketchBook();
            ((IGameObject)sketchBook).AddToUseList(actor);
            ((IGameObject)sketchBook).AddToUseList(target);

            string actionKey = interactionDefinition.ActionKey;

            // Only the action key "Sketch You Nude" takes the nude path, which also registers
            // SketchNudeCleanupCallback; every other key falls to the plain sketch.
            switch (actionKey)
            {
                case "Sketch You Nude":
                    sketchBook.SelectAndStartSketchOfNudeSim(actor, target);
                    socialInteractionA.PostGetStateMachineCallback = new SocialInteractionA.SocialInteractionSetupCallback(SketchNudePostGetStateMachineCallback);
                    socialInteractionA.CleanupCallback = new SocialInteractionA.SocialInteractionSetupCallback(SketchNudeCleanupCallback);
                    break;

                default:
                    sketchBook.SelectAndStartSketchOfSim(actor, target);
                    socialInteractionA.PostGetStateMachineCallback = new SocialInteractionA.SocialInteractionSetupCallback(SketchPostGetStateMachineCallback);
                    break;
            }

            // Both sketch kinds share the same run-loop callback, which reports loop progress to
            // the book.
            socialInteractionA.RunLoopCallback = new SocialInteractionA.SocialInteractionRunLoopCallback(SketchRunLoopCallback);
        }

        /// <summary>
        /// Binds the prop to the "sketchbook" actor of the freshly created state machine, or
        /// cancels both Sims if the prop no longer exists.
        /// </summary>
        public static void SketchPostGetStateMachineCallback(SocialInteractionA ii)
        {
            ISketchBook sketchBook = GameObject.GetObject<ISketchBook>(ii.PropActor);
            if (sketchBook == null)
            {
                ii.Actor.AddExitReason(ExitReason.Canceled);
                ii.Target.AddExitReason(ExitReason.Canceled);
                return;
            }

            ii.SetActor("sketchbook", sketchBook);
        }

        /// <summary>
        /// Setup for the nude sketch: it binds the book, checks again for nearby children, starts
        /// the reaction broadcaster, and then undresses one of the two Sims.
        /// </summary>
        public static void SketchNudePostGetStateMachineCallback(SocialInteractionA ii)
        {
            ISketchBook sketchBook = GameObject.GetObject<ISketchBook>(ii.PropActor);
            if (sketchBook == null)
            {
                ii.Actor.AddExitReason(ExitReason.Canceled);
                ii.Target.AddExitReason(ExitReason.Canceled);
                return;
            }

            ii.SetActor("sketchbook", sketchBook);

            // This is a second child check at animation start. Unlike the check at acceptance, a
            // hit here also cancels both Sims, because the interaction is already running.
            Sim child = SocialTest.FindATeenOrBelowWithinRadius(ii.Actor.Position, sketchBook.GetSketchNudeRadiusToCheckForKids());

            ThoughtBalloonManager.BalloonData balloonData;
            if (child != null)
            {
                balloonData = new ThoughtBalloonManager.BalloonData(child.GetThumbnailKey());
                balloonData.LowAxis = ThoughtBalloonAxis.kDislike;
                balloonData.BalloonType = ThoughtBalloonTypes.kThoughtBalloon;
                balloonData.Duration = ThoughtBalloonDuration.Short;
                ii.Actor.ThoughtBalloonManager.ShowBalloon(balloonData);
                ii.Target.ThoughtBalloonManager.ShowBalloon(balloonData);
                ii.Target.IdleManager.PlayReactionAnimation(ReactionTypes.Inappropriate);
                ii.Actor.AddExitReason(ExitReason.Canceled);
                ii.Target.AddExitReason(ExitReason.Canceled);
                return;
            }

            // The broadcaster is anchored on the actor; its reactions go to
            // SketchNudeBroadcastCallback, and it is disposed in SketchNudeCleanupCallback.
            ii.SocialBroadcaster = new ReactionBroadcaster(ii.Actor, sketchBook.GetSketchNudeBroadcasterParams(), SketchNudeBroadcastCallback);

            // This is a probability from 0 to 1 supplied by the book. For example, 0.25 gives the
            // artist a one-in-four chance of being the one to undress.
            float chanceOfUndress = sketchBook.GetChanceOfArtistBeingNudeForSketchNude();
            // The artist undresses only when the roll succeeds and the artist is able to switch to
            // a naked outfit; in every other case the target undresses.
            if (RandomUtil.RandomChance01(chanceOfUndress) && SocialTest.CanSimSwitchToNakedOutfitForSketching(ii.Actor))
            {
                Sim simToUndress = ii.Actor;
                simToUndress.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.GoingToBathe, OutfitCategories.Naked);
            } 
            else
            {
                Sim simToUndress = ii.Target;
                simToUndress.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.GoingToBathe, OutfitCategories.Naked);
            }
        }

        /// <summary>
        /// Called once per social loop. It returns false after cancelling both Sims when the prop
        /// is gone, and otherwise passes the current loop count to the book.
        /// </summary>
        public static bool SketchRunLoopCallback(SocialInteractionA ii)
        {
            ISketchBook sketchBook = GameObject.GetObject<ISketchBook>(ii.PropActor);
            if (sketchBook == null)
            {
                ii.Actor.AddExitReason(ExitReason.Canceled);
                ii.Target.AddExitReason(ExitReason.Canceled);
                return false;
            }

            sketchBook.IncrementSocialLoopProgress(ii.NumLoops);
            return true;
        }

        /// <summary>
        /// Runs for both sketch kinds. It restores outfits, then applies the nude cleanup (which
        /// also returns the book) and clears CleanupCallback so the interaction's own cleanup does
        /// not run it a second time.
        /// </summary>
        public static void SketchAfterCallback(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            SocialInteractionA ii = i as SocialInteractionA;
            if (ii != null) {
                SketchOutfitCleanupWithSpin(actor, target);
                SketchNudeCleanupCallback(ii);
                ii.CleanupCallback = null;
            }
        }

        /// <summary>
        /// Returns the sketchbook to the actor, restores outfits and removes the broadcaster. It is
        /// reached either as the nude sketch's CleanupCallback or from SketchAfterCallback.
        /// </summary>
        public static void SketchNudeCleanupCallback(SocialInteractionA ii)
        {
            ISketchBook sketchBook = GameObject.GetObject<ISketchBook>(ii.PropActor);

            if (sketchBook != null)
            {
                // The book can be parented to the Sim during the animation, so it is detached
                // before it goes back into inventory.
                if (sketchBook.Parent != null)
                {
                    sketchBook.UnParent();
                }

                // Resets the pose and wipes the drawing so a reused book carries no leftover
                // state.
                sketchBook.ResetBindPose();
                sketchBook.ClearSketchBook();

                // Both Sims were added to the use list in SketchBeforeCallback; each is removed
                // only if still listed.
                if (sketchBook.IsActorUsingMe(ii.Actor))
                {
                    sketchBook.RemoveFromUseList(ii.Actor);
                }

                if (sketchBook.IsActorUsingMe(ii.Target))
                {
                    sketchBook.RemoveFromUseList(ii.Target);
                }

                // TryToAdd is tried only when the book is not already in inventory. If that add
                // fails, SetPropActor is called again with true and PropActor keeps the id.
                if (!ii.Actor.Inventory.Contains(sketchBook) && !ii.Actor.Inventory.TryToAdd(sketchBook))
                {
                    ii.SetPropActor(ii.PropActor, true);
                }
                else
                {
                    // Once the book is back in inventory, PropActor is invalidated so later
                    // lookups through it find nothing.
                    ii.PropActor = ObjectGuid.InvalidObjectGuid;
                }
            }

            // The outfit restore runs even if the book is gone, so a naked Sim is still dressed.
            SketchOutfitCleanupWithSpin(ii.Actor, ii.Target);

            // The broadcaster exists only for the nude sketch, so the plain sketch skips this; it
            // is nulled after disposal so a repeated cleanup does not dispose it twice.
            if (ii.SocialBroadcaster != null) {
                ii.SocialBroadcaster.Dispose();
                ii.SocialBroadcaster = null;
            }
        }

        /// <summary>
        /// Reaction to the nude-sketch broadcaster. A teen or younger onlooker makes both the
        /// artist and the artist's current target show a dislike balloon, get dressed, and cancel.
        /// </summary>
        private static void SketchNudeBroadcastCallback(Sim reactingSim, ReactionBroadcaster broadcaster)
        {
            Sim sim = broadcaster.BroadcastingObject as Sim;
            if (sim != null && sim.CurrentInteraction != null)
            {
                // The broadcasting Sim, who is the artist, never reacts to itself.
                if (reactingSim == sim)
                {
                    return;
                }

                Sim sim2 = sim.CurrentInteraction.Target as Sim;
                // The Sim being sketched is taken from the artist's current interaction and is
                // also excluded from reacting.
                if (sim2 != null && !(reactingSim == sim2))
                {
                    // Adult onlookers cause nothing; only a teen or younger Sim stops the sketch.
                    if (reactingSim.SimDescription.TeenOrBelow)
                    {
                        ThoughtBalloonManager.BalloonData data = new ThoughtBalloonManager.BalloonData(reactingSim.GetThumbnailKey())
                        {
                            LowAxis = ThoughtBalloonAxis.kDislike,
                            BalloonType = ThoughtBalloonTypes.kThoughtBalloon,
                            Duration = ThoughtBalloonDuration.Short
                        };

                        sim.ThoughtBalloonManager.ShowBalloon(data);
                        sim2.ThoughtBalloonManager.ShowBalloon(data);

                        // Dresses both Sims at once, without the spin animation, before the cancel
                        // takes effect.
                        SketchOutfitCleanup(sim, sim2);

                        sim.AddExitReason(ExitReason.Canceled);
                        sim2.AddExitReason(ExitReason.Canceled);
                    }
                }
            }
        }

        /// <summary>
        /// For each naked Sim it first tries the previous outfit. If that is still the naked
        /// category (e.g. the previous outfit was also naked), it forces Everyday.
        /// </summary>
        private static void SketchOutfitCleanup(Sim actor, Sim target)
        {
            if (actor.CurrentOutfitCategory == OutfitCategories.Naked)
            {
                actor.SwitchToPreviousOutfitWithoutSpin();
                if (actor.CurrentOutfitCategory == OutfitCategories.Naked)
                {
                    actor.SwitchToOutfitWithoutSpin(Sim.ClothesChangeReason.Force, OutfitCategories.Everyday);
                }
            }
            if (target.CurrentOutfitCategory == OutfitCategories.Naked)
            {
                target.SwitchToPreviousOutfitWithoutSpin();
                if (target.CurrentOutfitCategory == OutfitCategories.Naked)
                {
                    target.SwitchToOutfitWithoutSpin(Sim.ClothesChangeReason.Force, OutfitCategories.Everyday);
                }
            }
        }

        /// <summary>
        /// The actor is restored the same way as in SketchOutfitCleanup but with a spin. The target
        /// is not switched directly; instead an ESRB-priority interaction to change into Everyday
        /// is queued for them.
        /// </summary>
        private static void SketchOutfitCleanupWithSpin(Sim actor, Sim target)
        {
            if (actor.CurrentOutfitCategory == OutfitCategories.Naked)
            {
                actor.SwitchToPreviousOutfitWithSpin();
                if (actor.CurrentOutfitCategory == OutfitCategories.Naked)
                {
                    actor.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.Force, OutfitCategories.Everyday);
                }
            }
            if (target.CurrentOutfitCategory == OutfitCategories.Naked)
            {
                target.PushSwitchToOutfitInteraction(Sim.ClothesChangeReason.Force, OutfitCategories.Everyday, new InteractionPriority(InteractionPriorityLevel.ESRB));
            }
        }

        /// <summary>
        /// Megaphone version of the sketch before callback. It picks the first megaphone not InUse,
        /// takes it out of inventory, records it as the prop, and registers setup and cleanup; any
        /// failure cancels both Sims.
        /// </summary>
        public static void MegaphoneBeforeCallback(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            SocialInteractionA socialInteractionA = i as SocialInteractionA;
            if (socialInteractionA == null)
            {
                actor.AddExitReason(ExitReason.Canceled);
                target.AddExitReason(ExitReason.Canceled);
            }
            else
            {
                SocialInteractionA.Definition interactionDefinition = socialInteractionA.InteractionDefinition as SocialInteractionA.Definition;
                if (interactionDefinition == null)
                {
                    actor.AddExitReason(ExitReason.Canceled);
                    target.AddExitReason(ExitReason.Canceled);
                }
                else
                {
                    IMegaphone megaphone = null;
                    foreach (IMegaphone current in actor.Inventory.FindAll<IMegaphone>(false))
                    {
                        if (!current.InUse)
                        {
                            megaphone = current;
                            break;
                        }
                    }
                    if (megaphone == null)
                    {
                        actor.AddExitReason(ExitReason.Canceled);
                        target.AddExitReason(ExitReason.Canceled);
                    }
                    else
                    {
                        if (!actor.Inventory.TryToRemove(megaphone))
                        {
                            actor.AddExitReason(ExitReason.Canceled);
                            target.AddExitReason(ExitReason.Canceled);
                        }
                        else
                        {
                            // Only the actor is added to the megaphone's use list; no run-loop
                            // callback is set for this social.
                            socialInteractionA.SetPropActor(megaphone.ObjectId, false);
                            megaphone.AddToUseList(actor);
                            socialInteractionA.PostGetStateMachineCallback = new SocialInteractionA.SocialInteractionSetupCallback(MegaphonePostGetStateMachineCallback);
                            socialInteractionA.CleanupCallback = new SocialInteractionA.SocialInteractionSetupCallback(MegaphoneCleanupCallback);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs cleanup right away and clears CleanupCallback so the interaction does not repeat
        /// it.
        /// </summary>
        public static void MegaphoneAfterCallback(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            SocialInteractionA ii = i as SocialInteractionA;
            if (ii != null)
            {
                MegaphoneCleanupCallback(ii);
                ii.CleanupCallback = null;
            }
        }

        /// <summary>
        /// Binds the prop to the state machine's "megaphone" actor and switches its geometry to
        /// "inUse"; cleanup switches it back to "surface".
        /// </summary>
        public static void MegaphonePostGetStateMachineCallback(SocialInteractionA ii)
        {
            IMegaphone megaphone = GameObject.GetObject<IMegaphone>(ii.PropActor);
            if (megaphone == null)
            {
                ii.Actor.AddExitReason(ExitReason.Canceled);
                ii.Target.AddExitReason(ExitReason.Canceled);
                return;
            }

            ii.SetActor("megaphone", megaphone);
            megaphone.SetGeometryState("inUse");
        }

        /// <summary>
        /// Detaches the megaphone, restores its surface geometry and returns it to the actor's
        /// inventory.
        /// </summary>
        public static void MegaphoneCleanupCallback(SocialInteractionA ii)
        {
            IMegaphone megaphone = GameObject.GetObject<IMegaphone>(ii.PropActor);
            if (megaphone != null)
            {
                if (megaphone.IsActorUsingMe(ii.Actor))
                {
                    megaphone.RemoveFromUseList(ii.Actor);
                }

                megaphone.UnParent();
                megaphone.SetGeometryState("surface");
                // When the megaphone cannot be put back, SetPropActor is called with true and the
                // method returns with PropActor still set; otherwise PropActor is invalidated.
                if (!ii.Actor.Inventory.Contains(megaphone) && !ii.Actor.Inventory.TryToAdd(megaphone))
                {
                    ii.SetPropActor(ii.PropActor, true);
                    return;
                }

                ii.PropActor = ObjectGuid.InvalidObjectGuid;
            }
        }
        
        public static void OnMascotTrainingAccepted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // The notification is shown only if the actor is selectable, and it references the
            // target's object id.
            actor.ShowTNSIfSelectable(Localization.LocalizeString(actor.IsFemale, "Gameplay/Excel/Notifications/Notifications:MascotTrainingAccepted", new object[0]), StyledNotification.NotificationStyle.kSystemMessage, target.ObjectId);
            // Accepting also adds the junior mascot hidden trait to the actor; the rejected path
            // only notifies.
            actor.TraitManager.AddHiddenElement(TraitNames.JuniorMascotHiddenTrait);
        }

        public static void OnMascotTrainingRejected(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            actor.ShowTNSIfSelectable(Localization.LocalizeString(actor.IsFemale, "Gameplay/Excel/Notifications/Notifications:MascotTrainingRejected", new object[0]), StyledNotification.NotificationStyle.kSystemMessage, target.ObjectId);
        }

        public static void TalkAboutBrainEnhancementFriendly(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // The balloon image comes from the named icon, not from a Sim's thumbnail. The
            // friendly variant uses the like axis and the awkward one below uses dislike, both
            // shown over the target.
            ThoughtBalloonManager.BalloonData data = new ThoughtBalloonManager.BalloonData("ep9_balloon_genius_iq")
            {
                BalloonType = ThoughtBalloonTypes.kSpeechBalloon,
                LowAxis = ThoughtBalloonAxis.kLike
            };
            target.ThoughtBalloonManager.ShowBalloon(data);
        }

        public static void TalkAboutBrainEnhancementAwkward(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            ThoughtBalloonManager.BalloonData data = new ThoughtBalloonManager.BalloonData("ep9_balloon_genius_iq")
            {
                BalloonType = ThoughtBalloonTypes.kSpeechBalloon,
                LowAxis = ThoughtBalloonAxis.kDislike
            };
            target.ThoughtBalloonManager.ShowBalloon(data);
        }

        public static void OnMermaidLandAskAboutSecret(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // A lot tagged with the mermaid's-secret discovery type is needed; without one,
            // nothing happens.
            Lot randomLotWithDiscoveryType = UnchartedIslandMarker.GetRandomLotWithDiscoveryType(UnchartedIslandMarker.DiscoveryType.MermaidsSecret);
            if (randomLotWithDiscoveryType == null)
            {
                return;
            }
            Sim guy = null;
            Sim mermaid = null;
            // Fills guy and mermaid from the two participants; if they cannot be assigned, nothing
            // happens.
            if (!OccultMermaid.WhosTheSelectableSimAndWhosMerm(actor, target, ref guy, ref mermaid))
            {
                return;
            }
            ObjectGuid objectId = mermaid.ObjectId;
            ObjectGuid objectId2 = guy.ObjectId;
            // Everything below runs only when the mermaid is the currently selected Sim.
            if (mermaid == PlumbBob.SelectedActor)
            {
                string text = OccultMermaid.LocalizeString(new bool[2]
                {
                guy.IsFemale,
                mermaid.IsFemale
                }, "ShowHiddenIslandSuccessTNS", guy, mermaid);
                mermaid.ShowTNSIfSelectable(text, StyledNotification.NotificationStyle.kSystemMessage, objectId2, objectId);
                // The cay interaction is built with false here and with true in the water variant.
                // It runs on guy, targeting the chosen lot, queued as a continuation of guy's
                // current interaction at CriticalNPCBehavior priority.
                InteractionDefinition definition = new OccultMermaid.ShowHiddenCay.Definition(mermaid, false);
                InteractionInstance entry = definition.CreateInstance(randomLotWithDiscoveryType, guy, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), i.Autonomous, i.CancellableByPlayer);
                guy.InteractionQueue.TryPushAsContinuation(guy.CurrentInteraction, entry);
            }
        }

        public static void OnMermaidWaterAskAboutSecret(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            Lot randomLotWithDiscoveryType = UnchartedIslandMarker.GetRandomLotWithDiscoveryType(UnchartedIslandMarker.DiscoveryType.MermaidsSecret);
            if (randomLotWithDiscoveryType == null)
            {
                return;
            }
            Sim guy = null;
            Sim mermaid = null;
            if (!OccultMermaid.WhosTheSelectableSimAndWhosMerm(actor, target, ref guy, ref mermaid))
            {
                return;
            }
            ObjectGuid objectId = mermaid.ObjectId;
            ObjectGuid objectId2 = guy.ObjectId;
            if (mermaid == PlumbBob.SelectedActor)
            {
                string text = OccultMermaid.LocalizeString(new bool[2]
                {
                guy.IsFemale,
                mermaid.IsFemale
                }, "ShowHiddenIslandSuccessTNS", guy, mermaid);
                mermaid.ShowTNSIfSelectable(text, StyledNotification.NotificationStyle.kSystemMessage, objectId2, objectId);
                // In water, both Sims are given an EndScubaDive continuation before the cay
                // interaction is pushed on guy.
                InteractionInstance entry = EndScubaDive.Singleton.CreateInstance(guy, guy, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), i.Autonomous, i.CancellableByPlayer);
                guy.InteractionQueue.TryPushAsContinuation(guy.CurrentInteraction, entry);
                InteractionInstance entry2 = EndScubaDive.Singleton.CreateInstance(mermaid, mermaid, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), i.Autonomous, i.CancellableByPlayer);
                mermaid.InteractionQueue.TryPushAsContinuation(mermaid.CurrentInteraction, entry2);
                InteractionDefinition definition = new OccultMermaid.ShowHiddenCay.Definition(mermaid, true);
                InteractionInstance entry3 = definition.CreateInstance(randomLotWithDiscoveryType, guy, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), i.Autonomous, i.CancellableByPlayer);
                guy.InteractionQueue.TryPushAsContinuation(guy.CurrentInteraction, entry3);
            }
        }

        /// <summary>
        /// For an ask-about-fish-parts social with a mature mermaid, it sets up the kelp-giving
        /// variant when the relationship qualifies.
        /// </summary>
        public static void BeforeAskAboutFishParts(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            Sim guy;
            Sim mermaid;
            bool flag;
            if (!OccultMermaid.GetMatureMermaid(actor, target, out guy, out mermaid, out flag))
            {
                return;
            }
            ObjectGuid objectId = mermaid.ObjectId;
            ObjectGuid objectId2 = guy.ObjectId;
            Relationship relationship = actor.GetRelationship(target, false);
            // Requires a relationship whose long-term liking is at least 20 (e.g. 20 qualifies,
            // 19.5 does not) and an NPC mermaid; when no relationship is returned, nothing is set.
            if (relationship != null && relationship.CurrentLTRLiking >= 20f && mermaid.IsNPC)
            {
                SocialInteractionA socialInteractionA = i as SocialInteractionA;
                if (socialInteractionA != null)
                {
                    socialInteractionA.PostGetStateMachineCallback = new SocialInteractionA.SocialInteractionSetupCallback(GiveKelpJazzInit);
                }
            }
        }

        public static void GiveKelpJazzInit(SocialInteractionA ii)
        {
            // Runs once the state machine exists and sets its "GiveKelp" parameter to true.
            ii.mCurrentStateMachine.SetParameter("GiveKelp", true);
        }
    }
}

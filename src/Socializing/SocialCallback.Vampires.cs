/*
 * Holds the outcome callbacks that the social system runs for particular socials: bribing a
 * bouncer at velvet ropes, vampire drinking and turning, skinny-dipping, imaginary-friend and
 * butler requests, daycare actions, handing over food or drink, celebrity gossip and stargazing.
 * Apart from HandOverFoodOrDrinkJazzInit, every method takes the same five arguments (actor,
 * target, interaction name, topic, interaction instance). The callbacks keep no state of their
 * own. They work by changing the two Sims' buffs, motives and interaction queues and by sending
 * EventTracker events. The food hand-over is the one ordered pair: BeforeHandOverFoodOrDrink
 * installs HandOverFoodOrDrinkJazzInit, which runs later once the interaction has its state
 * machine.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Services;
using Sims3.UI;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Socializing
{
    public partial class SocialCallback
    {
        /// <summary>
        /// Does nothing unless target holds an active Bouncer role whose role-giving object is a
        /// set of velvet ropes. When the ropes can charge the actor, the actor is put on their
        /// temporary list by SimDescriptionId, sent through at user-directed priority and given
        /// FightThePower. When the charge fails, the actor is only told they lack money.
        /// </summary>
        public static void BouncerBribeSuccess(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			Role assignedRole = target.SimDescription.AssignedRole;
			if ((assignedRole != null) && (assignedRole.Type == Role.RoleType.Bouncer) && (assignedRole.IsActive))
			{
				IVelvetRopes mRopes = (assignedRole.RoleGivingObject as IVelvetRopes);
				// The success text is built first so that a failed charge can swap it for the
				// no-money text before the single notification below.
				string text = Localization.LocalizeString(actor.IsFemale, "Gameplay/Objects/Miscellaneous/VelvetRopes:BounceBribeSuccess", new object[] { actor });
				if (mRopes != null)
				{
					if (mRopes.ChargeSimForBribe(actor))
					{
						mRopes.AddSimToTempList(actor.SimDescription.SimDescriptionId);
						mRopes.PushGoThroughRopes(actor, new InteractionPriority(InteractionPriorityLevel.UserDirected));
						actor.BuffManager.AddElement(BuffNames.FightThePower, Origin.FromBribingBouncer);
					}
					else
					{
						text = Localization.LocalizeString(actor.IsFemale, "Gameplay/Objects/Miscellaneous/VelvetRopes:BribeNoMoney", new object[] { actor });
					}
					// Sent whenever ropes exist, whether or not the charge succeeded.
					EventTracker.SendEvent(EventTypeId.kBribeBouncerSuccess, actor);
					actor.ShowTNSIfSelectable(text, StyledNotification.NotificationStyle.kSystemMessage, target.ObjectId, actor.ObjectId);
				}
			}
		}

        /// <summary>
        /// Picks one notification key in rising priority. The default is the plain failure. It
        /// becomes NotAccepted when the ropes refuse bribes and becomes NoMoney when the charge
        /// fails, which overrides both. The actor is charged even when the ropes refuse bribes. For
        /// example, with ropes that refuse bribes and a successful charge, the key ends as
        /// NotAccepted.
        /// </summary>
        public static void BouncerBribeFailure(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			string key = "Gameplay/Objects/Miscellaneous/VelvetRopes:BribeFailure";
			// Starts true so that a target with no ropes counts as paid and a disgraced actor
			// still gets the disgrace message.
			bool flag = true;
			IVelvetRopes mRopes = null;
			if (target.SimDescription.HasActiveRole && (target.SimDescription.AssignedRole.Type == Role.RoleType.Bouncer))
			{
				mRopes = (target.SimDescription.AssignedRole.RoleGivingObject as IVelvetRopes);
				if ((mRopes != null) && !mRopes.CanBribe())
				{
					key = "Gameplay/Objects/Miscellaneous/VelvetRopes:BribeNotAccepted";
				}
			}
			if (mRopes != null)
			{
				flag = mRopes.ChargeSimForBribe(actor);
				if (!flag)
				{
					key = "Gameplay/Objects/Miscellaneous/VelvetRopes:BribeNoMoney";
				}
			}
			// A disgraced actor who was charged (or faced no ropes) sees the disgrace rejection
			// instead of the keyed text. A failed charge always shows NoMoney, even for a
			// disgraced actor.
			if (actor.BuffManager.HasElement(BuffNames.PubliclyDisgraced) && flag)
			{
				actor.ShowTNSIfSelectable(TNSNames.DisgraceBouncerRejectedBribe, target, actor, new Object[0x0]);
			}
			else
			{
				actor.ShowTNSIfSelectable(Localization.LocalizeString(key, new object[] { actor }), StyledNotification.NotificationStyle.kSystemMessage, target.ObjectId, actor.ObjectId);
			}
		}

        /// <summary>
        /// The actor is charged through the bouncer's ropes when they exist, and the charge result
        /// is ignored. The BribeUnnecessary notification is shown in every case, even when target
        /// is not a bouncer.
        /// </summary>
        public static void BouncerBribeUnnecessary(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            if ((target.SimDescription.HasActiveRole && (target.SimDescription.AssignedRole.Type == Role.RoleType.Bouncer)))
            {
                IVelvetRopes ropes = target.SimDescription.AssignedRole.RoleGivingObject as IVelvetRopes;
                if (ropes != null)
                {
                    ropes.ChargeSimForBribe(actor);
                }
            }
            actor.ShowTNSIfSelectable(
                Localization.LocalizeString(
                "Gameplay/Objects/Miscellaneous/VelvetRopes:BribeUnnecessary", new object[] { actor }),
                StyledNotification.NotificationStyle.kSystemMessage, target.ObjectId, actor.ObjectId);
        }

        /// <summary>
        /// Marks the actor as losing the social's contest. Here i must be a SocialInteractionA, or
        /// the cast yields null and the assignment throws.
        /// </summary>
        public static void BouncerBribeFlipActors(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            (i as SocialInteractionA).ActorWinsFight = false;
        }

        /// <summary>
        /// The target always gets Weakened, and the actor's VampireThirst is set to its maximum.
        /// Stuffed is tested before the thirst refill. On a community lot a disgraceful VampireBite
        /// event names the actor as the offender and the target as the victim.
        /// </summary>
        public static void VampireDrinkSuccess(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            target.BuffManager.AddElement(BuffNames.Weakened, Origin.FromProvidingVampireNutrients);
            if (actor.Motives.IsFullEnoughForStuffedBuff())
            {
                actor.BuffManager.AddElement(BuffNames.Stuffed, Origin.FromCarnivorousBehavior);
            }
            actor.Motives.SetMax(CommodityKind.VampireThirst);
            if (actor.LotCurrent.IsCommunityLot)
            {
                DisgracefulActionEvent e = new DisgracefulActionEvent(EventTypeId.kSimCommittedDisgracefulAction, actor, DisgracefulActionType.VampireBite);
                e.TargetId = target.SimDescription.SimDescriptionId;
                EventTracker.SendEvent(e);
            }
            // A vegetarian vampire gets Nauseous unless the target is a fairy, and never gets
            // Sated or SanguineSnack.
            if (actor.TraitManager.HasElement(TraitNames.Vegetarian))
            {
                if (!target.SimDescription.IsFairy)
                {
                    actor.BuffManager.AddElement(BuffNames.Nauseous, Origin.FromCarnivorousBehavior);
                }
            }
            else
            {
                OccultVampire occultType = actor.OccultManager.GetOccultType(OccultTypes.Vampire) as OccultVampire;
                // SanguineSnack replaces Sated only when the target is the exact SimDescription
                // the vampire is hunting. A missing vampire occult also falls through to Sated.
                if ((occultType != null) && (occultType.HuntedSimDescription == target.SimDescription))
                {
                    actor.BuffManager.AddElement(BuffNames.SanguineSnack, Origin.FromReceivingVampireNutrients);
                }
                else
                {
                    actor.BuffManager.AddElement(BuffNames.Sated, Origin.FromReceivingVampireNutrients);
                }
            }
            // Applies whether or not the actor is vegetarian, so a vegetarian drinking from a
            // fairy gets only this buff from the diet checks.
            if (target.SimDescription.IsFairy)
            {
                actor.BuffManager.AddElement(BuffNames.DrankFromAFairy, Origin.FromReceivingVampireNutrients);
            }
            EventTracker.SendEvent(EventTypeId.kVampireDrankFromSim, actor, target);
            // The false argument and the target's id go into the actor's vampire lifetime record.
            EventTracker.SendEvent(new VampireLifetimeEvent(EventTypeId.kVampireLifetimeEvent, actor.SimDescription, false, target.SimDescription.SimDescriptionId));
        }

        public static void VampireDrinkFailure(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            actor.ShowTNSIfSelectable(Localization.LocalizeString("Gameplay/ActorSystems/OccultVampire:DrinkFailureTNS", new object[0x0]), StyledNotification.NotificationStyle.kSystemMessage, target.ObjectId, actor.ObjectId);
        }

        /// <summary>
        /// In this social the actor asks to be turned and target is the vampire. That is why the
        /// bite buff goes on the actor, the biter is the target, the disgrace event names the
        /// target as offender and kTurnedSim is credited to the target.
        /// </summary>
        public static void AskToTurnSuccess(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // The bite's origin is drawn at random from this two-item list, using an index from 0
            // to Count - 1.
            Origin[] source = new Origin[2];
            source[0] = Origin.FromSpiderBite;
            source[1] = Origin.FromMosquitoBite;
            List<Origin> list = new List<Origin>(source);
            if (actor.LotCurrent.IsCommunityLot)
            {
                DisgracefulActionEvent e = new DisgracefulActionEvent(EventTypeId.kSimCommittedDisgracefulAction, target, DisgracefulActionType.VampireBite);
                e.TargetId = actor.SimDescription.SimDescriptionId;
                EventTracker.SendEvent(e);
            }
            // The buff must be added first so that GetElement can return its instance. If the
            // instance is not a BuffInstanceBuffVampireBite, no biter is recorded.
            actor.BuffManager.AddElement(BuffNames.VampireBite, list[RandomUtil.GetInt(0x0, list.Count - 1)]);
            BuffVampireBite.BuffInstanceBuffVampireBite element = actor.BuffManager.GetElement(BuffNames.VampireBite) as BuffVampireBite.BuffInstanceBuffVampireBite;
            if (element != null)
            {
                element.BiterVampire = target.SimDescription;
            }
            // The actor also receives vampire fruit, and the selectable actor gets the accept
            // notification with the turning sting.
            OccultVampire.GiveVampireFruit(actor);
            actor.ShowTNSAndPlayStingIfSelectable(Localization.LocalizeString("Gameplay/ActorSystems/OccultVampire:AskToTurnAcceptTNS", actor), StyledNotification.NotificationStyle.kSystemMessage, target.ObjectId, actor.ObjectId, "sting_vampire_turn");
            EventTracker.SendEvent(EventTypeId.kTurnedSim, target);
        }

        public static void AskToTurnFailure(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            string stringToken;
            // Too many Sims nearby takes priority. Any other failure is reported as a relationship
            // that is too low.
            if (OccultVampire.AskToTurnTooManySimsCloseBy(actor, target))
            {
                stringToken = "Gameplay/ActorSystems/OccultVampire:AskToTurnFailureTNS";
            }
            else
            {
                stringToken = "Gameplay/ActorSystems/OccultVampire:AskToTurnFailureLowRelationshipTNS";
            }
            actor.ShowTNSIfSelectable(Localization.LocalizeString(stringToken, new object[] { actor }), StyledNotification.NotificationStyle.kSystemMessage, target.ObjectId, actor.ObjectId);
        }

        /// <summary>
        /// Mirror of AskToTurnSuccess with the vampire as actor. The target receives the bite buff,
        /// the fruit and the sting, and the actor is credited with kTurnedSim. Unlike the ask
        /// variant, no notification is shown, only the sting.
        /// </summary>
        public static void VampireOfferToTurnSuccess(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            Origin[] source = new Origin[2];
            source[0] = Origin.FromSpiderBite;
            source[1] = Origin.FromMosquitoBite;
            List<Origin> list = new List<Origin>(source);
            if (actor.LotCurrent.IsCommunityLot)
            {
                DisgracefulActionEvent e = new DisgracefulActionEvent(EventTypeId.kSimCommittedDisgracefulAction, actor, DisgracefulActionType.VampireBite);
                e.TargetId = target.SimDescription.SimDescriptionId;
                EventTracker.SendEvent(e);
            }
            target.BuffManager.AddElement(BuffNames.VampireBite, list[RandomUtil.GetInt(0x0, list.Count - 1)]);
            BuffVampireBite.BuffInstanceBuffVampireBite element = target.BuffManager.GetElement(BuffNames.VampireBite) as BuffVampireBite.BuffInstanceBuffVampireBite;
            if (element != null)
            {
                element.BiterVampire = actor.SimDescription;
            }
            OccultVampire.GiveVampireFruit(target);
            target.Play3dStingIfSelectable("sting_vampire_turn");
            EventTracker.SendEvent(EventTypeId.kTurnedSim, actor);
        }

        public static void VampireOfferToTurnFailure(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // Shown to the target, since the target is the Sim that refused.
            target.ShowTNSIfSelectable(Localization.LocalizeString("Gameplay/ActorSystems/OccultVampire:OfferToTurnFailureTNS", new object[] { actor }), StyledNotification.NotificationStyle.kSystemMessage, target.ObjectId, actor.ObjectId);
        }

        /// <summary>
        /// Picks the pool on the actor's current lot that passes the skinny-dip test and is nearest
        /// to the actor. For example, eligible pools at distances 12, 5 and 8 give the one at 5.
        /// The tooltip callback is reused across tests and then dropped.
        /// </summary>
        public static void OnAskedToGoSkinnyDipping(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            Pool pool = null;
            GreyedOutTooltipCallback tooltipCallback = null;
            float num = 0;
            foreach (Pool pool2 in actor.LotCurrent.GetObjects<Pool>())
            {
                if (Pool.CanSkinnyDipAtLocation(actor, pool2.Position, ref tooltipCallback))
                {
                    float distanceToObject = actor.GetDistanceToObject(pool2);
                    // The pool == null test makes the first eligible pool win even though num
                    // starts at 0.
                    if ((pool == null) || (distanceToObject < num))
                    {
                        pool = pool2;
                        num = distanceToObject;
                    }
                }
            }
            // With no eligible pool the social ends with no follow-up.
            if (pool != null)
            {
                // Each Sim gets its own GetInPool at the social's priority, and each records the
                // other as its skinny-dipping buddy. AddNext places both next in their queues.
                GetInPool pool3 = GetInPool.SkinnyDipSingleton.CreateInstance(pool, actor, i.GetPriority(), true, true) as GetInPool;
                GetInPool pool4 = GetInPool.SkinnyDipSingleton.CreateInstance(pool, target, i.GetPriority(), true, true) as GetInPool;
                pool3.SkinnyDippingBuddyID = target.SimDescription.SimDescriptionId;
                pool4.SkinnyDippingBuddyID = actor.SimDescription.SimDescriptionId;
                actor.InteractionQueue.AddNext(pool3);
                target.InteractionQueue.AddNext(pool4);
            }
        }

        public static void ImaginaryFriendOnAskedToCleanUp(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // The target both performs and owns the clean-house interaction. It is pushed as a
            // continuation at the actor's inherited priority.
            OccultImaginaryFriend.ImaginaryFriendCleanHouse interaction2 = OccultImaginaryFriend.ImaginaryFriendCleanHouse.Singleton.CreateInstance(target, target, actor.InheritedPriority(), false, false) as OccultImaginaryFriend.ImaginaryFriendCleanHouse;
            target.InteractionQueue.PushAsContinuation(interaction2, false);
        }

        public static void ImaginaryFriendOnGetMeASnackAccepted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // Searches from the actor's position, not the target's. Without a fridge nothing is
            // queued.
            IFridge closestObject = GlobalFunctions.GetClosestObject<IFridge>(actor, false, true, null, null);
            if (closestObject == null)
            {
                return;
            }
            InteractionDefinition randomSnackInteractionDefinition = closestObject.GetRandomSnackInteractionDefinition();
            // The target runs a random snack interaction on that fridge, queued next at the
            // actor's inherited priority.
            InteractionInstance entry = randomSnackInteractionDefinition.CreateInstance(closestObject, target, actor.InheritedPriority(), false, true);
            target.InteractionQueue.AddNext(entry);
        }

        /// <summary>
        /// Clears Downtrodden and SoCold from both Sims and despawns the haunting ghost of either
        /// Sim that has a Haunted buff of the expected type.
        /// </summary>
        public static void OnHug(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            actor.BuffManager.RemoveElement(BuffNames.Downtrodden);
            target.BuffManager.RemoveElement(BuffNames.Downtrodden);
            actor.BuffManager.RemoveElement(BuffNames.SoCold);
            target.BuffManager.RemoveElement(BuffNames.SoCold);
            BuffHaunted.BuffInstanceHaunted element = actor.BuffManager.GetElement(BuffNames.Haunted) as BuffHaunted.BuffInstanceHaunted;
            if (element != null)
            {
                element.DeSpawnGhost();
            }
            element = target.BuffManager.GetElement(BuffNames.Haunted) as BuffHaunted.BuffInstanceHaunted;
            if (element != null)
            {
                element.DeSpawnGhost();
            }
        }

		public static void OnAskForAdvice(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// The gender flags are ordered target first, then actor, for the localized response.
			// The response is shown to the actor, who then has a random chance, set by
			// Butler.ChanceGetGoodAdviceMoodlet, of GoodAdvice.
			string text = Localization.LocalizeString(new bool[] { target.IsFemale, actor.IsFemale }, "Gameplay/Actors/Sim/AskForAdvice:Response", new object[0]);
			actor.ShowTNSIfSelectable(text, StyledNotification.NotificationStyle.kSystemMessage, target.ObjectId, actor.ObjectId);
			if (RandomUtil.RandomChance(Butler.ChanceGetGoodAdviceMoodlet))
			{
				actor.BuffManager.AddElement(BuffNames.GoodAdvice, Origin.FromSocialization);
			}
		}

        public static void OnAskForMassage(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // A fresh "Butler Massage" definition is built on each call. The resulting instance is
            // run by the target with the actor as its object and is appended to the end of the
            // target's queue.
            InteractionDefinition interactionDefinition = new SocialInteractionA.Definition("Butler Massage", new string[0], null, false);
            InteractionInstance entry = interactionDefinition.CreateInstance(actor, target, i.GetPriority(), false, true);
            target.InteractionQueue.Add(entry);
        }

        public static void OnAskToCook(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            Butler.AskToCook(target);
        }

        /// <summary>
        /// Admonished always goes on the target child. When the actor has a Daycare occupation and
        /// the child is a listed problem child, the buff's timeout is overwritten with the longer
        /// problem-child value.
        /// </summary>
        public static void OnAdmonishChild(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            target.BuffManager.AddElement(BuffNames.Admonished, Origin.FromDayCareSim);
            Daycare occupation = actor.Occupation as Daycare;
            if ((occupation != null) && Daycare.IsProblemChildStatic(target.SimDescription.SimDescriptionId))
            {
                BuffInstance element = target.BuffManager.GetElement(BuffNames.Admonished);
                if (element != null)
                {
                    element.mTimeoutCount = Daycare.kAdmonishedBuffTimeoutForProblemChild;
                }
            }
        }

        public static void OnJoysOfChildrenSuccess(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // The callback object holds only the target's SimDescriptionId. The alarm fires one
            // game day later, is always persisted and is owned by the target's SimDescription.
            Daycare.JoysOfChildrenSuccess callback = new Daycare.JoysOfChildrenSuccess(target.SimDescription.SimDescriptionId);
            AlarmHandle alarm = AlarmManager.Global.AddAlarm(1f, TimeUnit.Days, new AlarmTimerCallback(callback.MakeChild), "Joys of Children - Success", AlarmType.AlwaysPersisted, target.SimDescription);
            AlarmManager.Global.AlarmWillYield(alarm);
        }

        /// <summary>
        /// Tries to make the target join a joinable interaction that another child on the target's
        /// lot is running. It returns after the first one the target's queue accepts. The Fun
        /// autonomy search below is the fallback when there are no other children, nothing is
        /// joinable, or every add fails.
        /// </summary>
        public static void OnGoPlayWithOthers(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // The list is created only once a child is found, so null means no children on the
            // lot.
            List<Sim> list = null;
            foreach (Sim sim in target.LotCurrent.GetSims())
            {
                if (sim.SimDescription.Child)
                {
                    if (list == null)
                    {
                        list = new List<Sim>();
                    }
                    list.Add(sim);
                }
            }
            if (list != null)
            {
                foreach (Sim sim2 in list)
                {
                    if (sim2 != target)
                    {
                        InteractionInstance runningInteraction = sim2.InteractionQueue.RunningInteraction;
                        if (runningInteraction != null)
                        {
                            InteractionObjectPair interactionObjectPair = runningInteraction.InteractionObjectPair;
                            InteractionDefinition interactionDefinition = interactionObjectPair.InteractionDefinition;
                            Tradeoff tradeoff = interactionObjectPair.Tradeoff;
                            if ((tradeoff != null) && tradeoff.JoinableInteraction)
                            {
                                // The target is tested as the joining actor at user-directed
                                // priority, against the other child's own interaction-object pair.
                                InteractionInstanceParameters parameters = new InteractionInstanceParameters(interactionObjectPair, target, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);
                                GreyedOutTooltipCallback tooltipCallback = null;
                                if (interactionDefinition.Test(ref parameters, ref tooltipCallback) == InteractionTestResult.Pass)
                                {
                                    // Definitions that supply their own ask-to-join test must also
                                    // pass it. Definitions without one are accepted on the
                                    // standard test alone.
                                    Sim.IAskToJoinCustomTest test = interactionDefinition as Sim.IAskToJoinCustomTest;
                                    if ((test == null) || test.AskToJoinTest(target, sim2, interactionObjectPair, false))
                                    {
                                        // The new instance targets the same object as the running
                                        // interaction, so the target joins that activity.
                                        InteractionInstance instance = interactionDefinition.CreateInstance(interactionObjectPair.Target, target, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);
                                        if (target.InteractionQueue.Add(instance))
                                        {
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // The search is limited to the target and the target's lot. A null result queues
            // nothing.
            InteractionInstance instance2 = target.Autonomy.FindBestActionForCommodity(CommodityKind.Fun, AutonomySearchType.SelfAndLotOnly);
            if (instance2 != null)
            {
                target.InteractionQueue.Add(instance2);
            }
        }

        /// <summary>
        /// Only a SocialInteractionA receives the hook. The jazz setup then runs after the
        /// interaction has obtained its state machine.
        /// </summary>
        public static void BeforeHandOverFoodOrDrink(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            SocialInteractionA a = i as SocialInteractionA;
            if (a != null)
            {
                a.PostGetStateMachineCallback = HandOverFoodOrDrinkJazzInit;
            }
        }

        /// <summary>
        /// Binds the object in the actor's right hand to the state machine as "platter" for food
        /// containers, or as "glassCocktail"/"glass" with isRegularGlass for glasses. Any held
        /// object, even one of neither type, then leaves the carry state while staying in hand. The
        /// one-shot handler is registered even when the hand is empty, so that the target's
        /// OnHandedFoodOrDrink runs on that script event.
        /// </summary>
        public static void HandOverFoodOrDrinkJazzInit(SocialInteractionA ii)
        {
            Sim actor = ii.Actor;
            GameObject objectInRightHand = actor.GetObjectInRightHand();
            if (objectInRightHand != null)
            {
                if (objectInRightHand is IFoodContainer)
                {
                    ii.SetActor("platter", objectInRightHand);
                }
                else if (objectInRightHand is IGlass)
                {
                    if (Bartending.IsCocktailGlass(objectInRightHand))
                    {
                        ii.SetActor("glassCocktail", objectInRightHand);
                        ii.SetParameter("isRegularGlass", false);
                    }
                    else
                    {
                        ii.SetActor("glass", objectInRightHand);
                        ii.SetParameter("isRegularGlass", true);
                    }
                }
                CarrySystem.ExitAndKeepHolding(actor);
            }
            ii.AddOneShotScriptEventHandler(0x65, ii.Target.OnHandedFoodOrDrink);
        }

        public static void AfterHandOverSnack(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // The milestone buff is granted through the actor. The buff instance is then looked up
            // on the target and, when present, linked to the actor as its imaginary friend.
            OccultImaginaryFriend.GrantMilestoneBuff(actor, BuffNames.ImaginaryFriendGotASnack, Origin.FromHavingImaginaryFriend, false, false, true);
            BuffImaginaryFriendGotASnack.BuffInstanceImaginaryFriendGotASnack element = target.BuffManager.GetElement(BuffNames.ImaginaryFriendGotASnack) as BuffImaginaryFriendGotASnack.BuffInstanceImaginaryFriendGotASnack;
            if (element != null)
            {
                element.SetImaginaryFriend(actor);
            }
        }

        public static void OnGossipCelebrityAccept(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // Both gossip outcomes are passed straight to the celebrity manager with actor and
            // target unchanged.
            CelebritySystem.CelebrityManager.OnGossipCelebrityAccept(actor, target);
        }

        public static void OnGossipCelebrityReject(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            CelebritySystem.CelebrityManager.OnGossipCelebrityReject(actor, target);
        }

        public static void WatchTheStarsSuccess(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // Nothing is queued if the social was cancelled or rejected.
            if (!i.Cancelled && !i.IsRejected)
            {
                // The actor runs the stargazing interaction with the target as its object. It
                // copies the social's priority, autonomy flag and cancellability and is marked as
                // the master of the pair before being queued next.
                Sim.WatchTheStars watch = Sim.WatchTheStars.Singleton.CreateInstance(target, actor, i.GetPriority(), i.Autonomous, i.CancellableByPlayer) as Sim.WatchTheStars;
                watch.IsMaster = true;
                actor.InteractionQueue.AddNext(watch);
            }
        }

        public static void ImaginaryFriendLeaveMeAloneProcAfter(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // The liking loss applies only when a relationship already exists between the two. The
            // imaginary-friend target is then turned back into a doll and placed on its owner's
            // bed.
            Relationship relationship = Relationship.Get(actor, target, false);
            if (relationship != null)
            {
                relationship.LTR.UpdateLiking(-OccultImaginaryFriend.kLeaveMeAloneLtrLoss);
            }
            OccultImaginaryFriend friend;
            if (OccultImaginaryFriend.TryGetOccultFromSim(target, out friend))
            {
                friend.TurnBackIntoDoll(OccultImaginaryFriend.Destination.BedOfOwner, true);
            }
        }
    }
}

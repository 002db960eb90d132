/*
 * Static callbacks that the social system runs before, after, at the start or at the stop of pet,
 * horse, unicorn and raccoon social interactions; most take the actor, the target, the interaction
 * name, the topic and the running instance. Several "before" or "start" callbacks do no work
 * themselves: they store a post-state-machine callback on a SocialInteractionA, and that callback
 * later registers one-shot script event handlers on the instance's mCurrentStateMachine. Other
 * pairs call Start on a specific interaction subtype in the before callback and Finish in the
 * matching after callback. The outcome callbacks add buffs, change motives, grant skill points,
 * move pets into households and send EventTracker events, often as a pair with actor and target
 * swapped.
 */
using System.Collections.Generic;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.PetSystems;
using Sims3.Gameplay.ActorSystems.Children;




namespace Sims3.Gameplay.Socializing
{
    /// <summary>
    /// Pet social callbacks.
    /// </summary>
    public partial class SocialCallback
    {
        #region Callback Implementation

        // On Hug Horse: After an interaction
        public static void OnHugHorse(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // The horse being hugged receives LovedPet. The two events carry the same pair of sims
            // in opposite order, so listeners keyed on either the hugger or the horse are told.
            target.BuffManager.AddElement(BuffNames.LovedPet, Origin.FromHug);
            EventTracker.SendEvent(EventTypeId.kGaveHorseHug, actor, target);
            EventTracker.SendEvent(EventTypeId.kHorseReceivedHug, target, actor);

            // Hugging also clears SoCold on the actor. The Haunted lookup is cast with "as", so a
            // missing element or one of another type yields null, and the ghost is only despawned
            // when a BuffInstanceHaunted is really present.
            actor.BuffManager.RemoveElement(BuffNames.SoCold);
            BuffHaunted.BuffInstanceHaunted haunt = actor.BuffManager.GetElement(BuffNames.Haunted) as BuffHaunted.BuffInstanceHaunted;
            if (haunt != null)
            {
                haunt.DeSpawnGhost();
            }
        }


        // On Pet on Floor: Just After an Interaction
        public static void PetOnFloorAfterCallback(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // Only wild horses raise the kPetWildHorse event. The LovedPet buff below is added for
            // every target, wild or not.
            if (WildHorses.IsWildHorse(target))
            {
                EventTracker.SendEvent(EventTypeId.kPetWildHorse, actor, target);
            }

            // Target is horse, buff origin is actor getting benefits
            target.BuffManager.AddElement(BuffNames.LovedPet, Origin.FromBeingPetted);
        }

        // On Feeding Harvestable: Just Before an Interaction
        public static void FeedHarvestableProcBefore(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance ii)
        {
            // Only FeedHarvestable instances are handled; any other instance type returns without
            // calling Start. FeedHarvestableProcAfter makes the matching Finish call.
            Sim.FeedHarvestable fhii = ii as Sim.FeedHarvestable;
            if (fhii == null) return;

            fhii.Start();
        }

        // On Feeding Harvestable: Just after an Interaction
        public static void FeedHarvestableProcAfter(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance ii)
        {
            Sim.FeedHarvestable fhii = ii as Sim.FeedHarvestable;
            if (fhii == null) return;

            // For wild horses, AddElement makes sure the actor has the WildlifeFriend skill before
            // AddSkillPoints adds kFeedHarvestableWildFriendUpdateAmount to it. Tame horses give
            // no skill points.
            if (WildHorses.IsWildHorse(target))
            {
                actor.SkillManager.AddElement(SkillNames.WildlifeFriend);
                actor.SkillManager.AddSkillPoints(
                    SkillNames.WildlifeFriend,
                    kFeedHarvestableWildFriendUpdateAmount );
            }

            // Finish runs for wild and tame targets alike, closing what FeedHarvestableProcBefore
            // started on the same instance.
            fhii.Finish();
        }

        // On Wild Horse Run Away: Just before an interaction
        public static void WildHorseRunAway(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance ii)
        {
            if (WildHorses.IsWildHorse(target))
            {
                // The run-away interaction uses the horse as both actor and target, so it runs on
                // the horse alone. It copies the current instance's priority, autonomy and
                // player-cancel setting and goes into the horse's own queue via AddNext. Targets
                // that are not wild horses are left alone.
                InteractionInstance inter = WildHorses.WildHorseRunAway.Singleton.CreateInstance(target, target, ii.GetPriority(), ii.Autonomous, ii.CancellableByPlayer);
                target.InteractionQueue.AddNext(inter);
            }
        }

        // On Pet Woohoo Succeeded
        public static void OnPetWoohooAccepted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance ii)
        {
            // All pet houses on the actor's current lot are gathered and the closest one to the
            // actor is chosen. When the lot has none, pethouse is null and no woohoo is pushed.
            List<IPetHouse> pethouses = actor.LotCurrent.GetObjects<IPetHouse>(null);
            IPetHouse pethouse = GlobalFunctions.GetClosestObject<IPetHouse>(pethouses, actor, false, true, false, actor.LotCurrent.RoomId, null, null);

            if (pethouse != null)
            {
                pethouse.PushWoohoo(actor, target, ii.GetPriority(), ii.Autonomous, ii.CancellableByPlayer);
            }
        }


        // Before Go Find Collectable Callback
        public static void GoFindCollectableBeforeCallback(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // Start here is paired with Finish in GoFindCollectableAfterCallback. Instances that
            // are not HuntCollectable are skipped in both, so the two calls stay balanced.
            Sim.HuntCollectable hunt = i as Sim.HuntCollectable;
            if (hunt != null)
            {
                hunt.Start();
            }
        }

        // After Go Find Collectable Callback
        public static void GoFindCollectableAfterCallback(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            Sim.HuntCollectable hunt = i as Sim.HuntCollectable;
            if (hunt != null)
            {
                hunt.Finish();
            }
        }

        // Before go find specific Collectable Callback
        public static void GoFindCollectableByTypeBeforeCallback(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // Same Start and Finish pairing as the untyped hunt, but for HuntCollectableByType; a
            // plain HuntCollectable fails this cast and is ignored here.
            Sim.HuntCollectableByType hunt = i as Sim.HuntCollectableByType;
            if (hunt != null)
            {
                hunt.Start();
            }
        }

        // After go find specific Collectable Callback
        public static void GoFindCollectableByTypeAfterCallback(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            Sim.HuntCollectableByType hunt = i as Sim.HuntCollectableByType;
            if (hunt != null)
            {
                hunt.Finish();
            }
        }

        // Before Selecting Collectible to catch Callback
        public static void GoCatchSomethingBeforeCallback(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            SocialInteractionA sii = i as SocialInteractionA;
            if (sii != null)
            {
                // Nothing is hooked yet. The callback is stored on the instance, and
                // GoCatchSomethingJazzInit later receives that instance and works on its
                // mCurrentStateMachine.
                sii.PostGetStateMachineCallback = new SocialInteractionA.SocialInteractionSetupCallback(GoCatchSomethingJazzInit);
            }
        }

        // Called as Post State Machine Setup Callback
        public static void GoCatchSomethingJazzInit(SocialInteractionA ii)
        {
            // Only GoCatchPrey instances get handlers. The same OnGoCatchSomethingScriptEvent
            // handler is registered for script events 101 and 102, and as a one-shot it runs at
            // most once per registration.
            CatHuntingComponent.GoCatchPrey gii = ii as CatHuntingComponent.GoCatchPrey;
            if (gii != null)
            {
                gii.mCurrentStateMachine.AddOneShotScriptEventHandler(101u, new SacsEventHandler(gii.OnGoCatchSomethingScriptEvent));
                gii.mCurrentStateMachine.AddOneShotScriptEventHandler(102u, new SacsEventHandler(gii.OnGoCatchSomethingScriptEvent));
            }

        }

        // Before Selecting Specific Collectible to catch Callback
        public static void GoCatchSpecificBeforeCallback(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            SocialInteractionA sii = i as SocialInteractionA;
            if (sii != null)
            {
                // Mirrors GoCatchSomethingBeforeCallback; only the stored callback differs, so the
                // specific variant routes both script events to OnGoCatchSpecificScriptEvent.
                sii.PostGetStateMachineCallback = new SocialInteractionA.SocialInteractionSetupCallback(GoCatchSpecificJazzInit);
            }
        }

        // Called as Post State Machine Setup Callback
        public static void GoCatchSpecificJazzInit(SocialInteractionA ii)
        {
            CatHuntingComponent.GoCatchPrey gii = ii as CatHuntingComponent.GoCatchPrey;
            if (gii != null)
            {
                // Same two script events as GoCatchSomethingJazzInit, with the specific-prey
                // handler in their place.
                gii.mCurrentStateMachine.AddOneShotScriptEventHandler(101u, new SacsEventHandler(gii.OnGoCatchSpecificScriptEvent));
                gii.mCurrentStateMachine.AddOneShotScriptEventHandler(102u, new SacsEventHandler(gii.OnGoCatchSpecificScriptEvent));
            }
        }

        #region Have Fun
        // Before Have Fun
        public static void PlayHaveFunBeforeCallback(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            SocialInteractionA ii = i as SocialInteractionA;
            if (ii != null)
            {
                // Two callbacks are installed as a pair: PlayHaveFunJazzInit creates the toy prop
                // and the watch broadcaster, and PlayHaveFunPostLoopCallback disposes that
                // broadcaster after the loop.
                ii.PostGetStateMachineCallback = new SocialInteractionA.SocialInteractionSetupCallback(PlayHaveFunJazzInit);
                ii.PostLoopCallback = new SocialInteractionA.SocialInteractionSetupCallback(PlayHaveFunPostLoopCallback);
            }
        }

        // Have fun Post GetBehavior Callback
        public static void PlayHaveFunJazzInit(SocialInteractionA ii)
        {
            // Every target that is not a dog species gets the laser pointer; dog targets get the
            // squeaky toy. propName must match the prop actor name the state machine expects.
            string accessoryName = "accessoryLaserPointer";
            string propName = "laser";
            if (ii.Target.IsADogSpecies)
            {
                accessoryName = "accessorySqueakyToy";
                propName = "squeakyToy";
            }

            // We create and place accessory here
            ObjectGuid accessoryId = GlobalFunctions.CreateProp(accessoryName, ProductVersion.EP5, Vector3.OutOfWorld, 0, Vector3.UnitZ);
            // CreateProp spawns the accessory out of the world. If creation fails the guid is
            // InvalidObjectGuid, nothing is bound to the state machine, and the broadcaster below
            // is still created.
            if (accessoryId != ObjectGuid.InvalidObjectGuid)
            {
                // The toy is made fully transparent before it is moved to the actor's position and
                // facing. It stays hidden until script event 101 runs the actor's
                // OnUnHideToyEventCallback.
                World.ObjectSetOpacity(accessoryId, 0.0f, 0.0f); // Start fully down
                Sims3.SimIFace.Objects.SetPosition(accessoryId, ii.Actor.Position);
                Sims3.SimIFace.Objects.SetForward(accessoryId, ii.Actor.ForwardVector);
                // The prop guid is kept on the instance as PropActor and is also bound to the
                // state machine under propName.
                ii.PropActor = accessoryId;
                ii.mCurrentStateMachine.SetPropActor(propName, accessoryId);
                ii.mCurrentStateMachine.AddOneShotScriptEventHandler(101u, new SacsEventHandler(ii.Actor.OnUnHideToyEventCallback));
            }

            // add a little reaction players can respond to in the future if they want to take the toy from the pet
            ii.WatchPetBroadcaster = new ReactionBroadcaster(ii.Target, Sim.WatchPlayHaveFun.kWatchPetBroadcastParams, ii.Target.OnEnterPlayHaveFunWatchBroadcaster);
        }

        // Have fun Post-Loop Callback
        public static void PlayHaveFunPostLoopCallback(SocialInteractionA ii)
        {
            // With no broadcaster present the callback does nothing. The field is cleared after
            // Dispose, so a second call does not dispose the same broadcaster again.
            if (ii.WatchPetBroadcaster != null)
            {
                ii.WatchPetBroadcaster.Dispose();
                ii.WatchPetBroadcaster = null;
            }
        }

        // After Have Fun
        public static void PlayHaveFunAfterCallback(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // Prevent fun decay so these don't combine with the interaction advertisement values
            actor.Motives.SetDecay(CommodityKind.Fun, true);
            target.Motives.SetDecay(CommodityKind.Fun, true);

            // Manual fun change for both participants
            actor.Motives.ChangeValue(CommodityKind.Fun, kPlayHaveFunMotiveFunGain);
            target.Motives.ChangeValue(CommodityKind.Fun, kPlayHaveFunMotiveFunGain);

            // Decay is switched back for both sims. Without these two calls their Fun would stay
            // frozen after this callback.
            actor.Motives.SetDecay(CommodityKind.Fun, false);
            target.Motives.SetDecay(CommodityKind.Fun, false);
        }

        #endregion Have Fun
 
        #region Adopt Wild Horse

        // Before adopt wild horse success
        public static void AdoptWildHorseSuccessProcBefore(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            VisualEffect.FireOneShotEffect("", target, Slot.Head, VisualEffect.TransitionType.HardTransition);
        }

        // After adopt wild horse success
        public static void AdoptWildHorseSuccessProcAfter(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // If the household cannot take this horse's species, the callback returns before the
            // dialog: no event is sent, nothing is renamed and the horse stays in the wild pool.
            if (!actor.Household.CanAddSpeciesToHousehold(target.SimDescription.Species))
            {
                return;
            }

            // confirm they want to commit to this horse before we do any setup
            if (TwoButtonDialog.Show(Localization.LocalizeString(actor.IsFemale, "Gameplay/Actors/Sim/StrayPets:AdoptionConfirmation", new object[] { actor, target }), LocalizationHelper.Yes, LocalizationHelper.No))
            {

                // Everything from here runs only when the player picks Yes. rs is null when the
                // actor has no Riding skill, and the riding steps below are then skipped.
                EventTracker.SendEvent(EventTypeId.kAdoptWildHorse, actor, target);
                RidingSkill rs = actor.SimDescription.SkillManager.GetSkill<RidingSkill>(SkillNames.Riding);
                // Removes the topic named "Wild Horse" from the horse.
                ActiveTopic.RemoveTopicFromSim(target, "Wild Horse");

                // add some extra gameplay to the horse naming process
                if (actor.IsSelectable)
                {
                    // The naming dialog is only shown for a selectable actor. The horse's current
                    // first name is the default, input is limited to letters and to the CAS
                    // maximum name length, and the result replaces FirstName. A non-selectable
                    // adopter keeps the horse's name.
                    string HorseNameTitle = Localization.LocalizeString(target.IsFemale, "Gameplay/Actors/Sim/WildHorse:AdoptHorseTitle", new object[0]);
                    string HorseNameDescription = Localization.LocalizeString(target.IsFemale, "Gameplay/Actors/Sim/WildHorse:AdoptHorseDescription", new object[0]);

                    target.SimDescription.FirstName = StringInputDialog.Show(HorseNameTitle, HorseNameDescription, target.SimDescription.FirstName, Sims3.UI.CAS.CASBasics.GetMaxNameLength(), StringInputDialog.Validation.OnlyLetters);
                    Audio.StartSound("sting_pet_adopt_wild_horse");
                }

                // on adoption, take the players last name, not horse's last name
                target.SimDescription.LastName = actor.SimDescription.LastName;

                // Without a Riding skill on the actor, neither the trait reassignment nor
                // OnAdoptHorse happens.
                if (rs != null)
                {
                    // if sim is mustang master, remove any traits that might have come from aging
                    if (rs.IsMustangMaster())
                    {
                        AgingManager.AssignNewTrait(target.SimDescription, true, true, true);
                    }

                    // send the newly adopted horse over to the riding skill so there's no delay between buffs
                    rs.OnAdoptHorse(target.SimDescription);
                }

                // The horse leaves the wild pool, joins the actor's household, then the adoption
                // is closed and the relationship parent flag is checked for this actor and horse.
                PetPoolManager.RemovePet(PetPoolType.Wild, target.SimDescription, true);
                actor.Household.Add(target.SimDescription);
                PetAdoption.PetAdoptionEnd(target, actor, false);
                Relationship.CheckAddHumanParentFlagOnAdoption(actor, target);
            }
        }

        #endregion Adopt Wild Horse

        #region Promise To Protect
        // Promise to Protect
        public static void OnPromiseToProtectSocialStop(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // Both casts act as guards: a non-social instance or a definition of another type ends
            // the callback. Action keys not listed in the switch are ignored.
            SocialInteractionA socialInstance = i as SocialInteractionA;
            if (socialInstance == null) return;

            SocialInteractionA.Definition socialDef = socialInstance.InteractionDefinition as SocialInteractionA.Definition;
            if (socialDef == null) return;

            switch (socialDef.ActionKey)
            {
                case "Make Promise To Protect":
                    {
                        // The promise creeps the target out only when the random chance passes.
                        // The buff is added paused, its instance is fetched, mCreepySim is set to
                        // the actor and only then is the buff unpaused, so it starts with the
                        // creepy sim already known. If the target already has CreepedOut, that
                        // instance is reused and its mCreepySim is overwritten.
                        if (RandomUtil.RandomChance(kChanceCreepedOutPromiseToProtect))
                        {
                            BuffCreepedOut.BuffInstanceCreepedOut creepedOut = target.BuffManager.GetElement(BuffNames.CreepedOut) as BuffCreepedOut.BuffInstanceCreepedOut;
                            if (creepedOut == null)
                            {
                                target.BuffManager.AddElementPaused(BuffNames.CreepedOut, Origin.FromSocialization);
                                creepedOut = target.BuffManager.GetElement(BuffNames.CreepedOut) as BuffCreepedOut.BuffInstanceCreepedOut;
                            }
                            if (creepedOut != null)
                            {
                                creepedOut.mCreepySim = actor.SimDescription;
                                target.BuffManager.UnpauseBuff(BuffNames.CreepedOut);
                            }
                        }
                    }
                    break;

                case "Ask To Be Protected":
                    {
                        // Here the embarrassment goes to the actor, the sim who asked, not to the
                        // target.
                        if (RandomUtil.RandomChance(kChanceEmbarassedAskToBeProtected))
                        {
                            actor.BuffManager.AddElement(BuffNames.Embarrassed, Origin.FromSocialization);
                        }
                    }
                    break;

                case "Confess To Watching You While You Sleep":
                    {
                        // Same CreepedOut setup as the promise case, but with no random roll:
                        // confessing always creeps the target out.
                        BuffCreepedOut.BuffInstanceCreepedOut creepedOut = target.BuffManager.GetElement(BuffNames.CreepedOut) as BuffCreepedOut.BuffInstanceCreepedOut;
                        if (creepedOut == null)
                        {
                            target.BuffManager.AddElementPaused(BuffNames.CreepedOut, Origin.FromSocialization);
                            creepedOut = target.BuffManager.GetElement(BuffNames.CreepedOut) as BuffCreepedOut.BuffInstanceCreepedOut;
                        }
                        if (creepedOut != null)
                        {
                            creepedOut.mCreepySim = actor.SimDescription;
                            target.BuffManager.UnpauseBuff(BuffNames.CreepedOut);
                        }
                    }
                    break;
            }
        }

        #endregion Promise To Protect

        #region Argue About Protection
        // Argue About Who is the Better Protector
        public static void OnArgueAboutWhoIsTheBetterProtector(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            SocialInteractionA socialInstance = i as SocialInteractionA;
            if (socialInstance == null) return;

            SocialInteractionA.Definition socialDef = socialInstance.InteractionDefinition as SocialInteractionA.Definition;
            if (socialDef == null) return;

            // Every SocialInteractionA with a Definition that reaches this callback forces a
            // "Force Fight!" social from actor to target at High priority.
            Sim.ForceSocial(actor, target, "Force Fight!", InteractionPriorityLevel.High, false, true, false);
        }

        #endregion Argue About Protection

        #region Unicorn
        // OnSocialUnicorn Start - Creates autonomous effect requests for unicorn socials
        public static void OnUnicornSocialStart(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            SocialInteractionA socialInstance = i as SocialInteractionA;
            if (socialInstance == null) return;

            // Only stores InitUnicornSocialEvents. The handlers are attached later, when that
            // callback receives the instance and uses its mCurrentStateMachine.
            socialInstance.PostGetStateMachineCallback = new SocialInteractionA.SocialInteractionSetupCallback(InitUnicornSocialEvents);
        }

        // Post-Get-State-Machine Callback ... Sets up the social enter callback handlers
        public static void InitUnicornSocialEvents(SocialInteractionA ii)
        {
            SocialInteractionA.Definition definition = ii.InteractionDefinition as SocialInteractionA.Definition;
            if (definition == null) return;

            StateMachineClient stateMachine = ii.mCurrentStateMachine;

            // One helper holds the actor and target for both handlers. Each known action key
            // registers an effect handler on script event 101 and an ability handler on script
            // event 201; any other key registers nothing, although the helper is still created.
            OccultUnicorn.UnicornSocialHelper unicornSocialHelper = new OccultUnicorn.UnicornSocialHelper(ii.Actor, ii.Target);
            switch (definition.ActionKey)
            {
                case "Unicorn Bless":
                    stateMachine.AddOneShotScriptEventHandler(101u, new SacsEventHandler(unicornSocialHelper.UnicornBlessEffectEvent));
                    stateMachine.AddOneShotScriptEventHandler(201u, new SacsEventHandler(unicornSocialHelper.UnicornBlessAbilityEvent));
                    break;
                case "Unicorn Curse":
                    stateMachine.AddOneShotScriptEventHandler(101u, new SacsEventHandler(unicornSocialHelper.UnicornCurseEffectEvent));
                    stateMachine.AddOneShotScriptEventHandler(201u, new SacsEventHandler(unicornSocialHelper.UnicornCurseAbilityEvent));
                    break;
                case "Unicorn Cure":
                    stateMachine.AddOneShotScriptEventHandler(101u, new SacsEventHandler(unicornSocialHelper.UnicornCureEffectEvent));
                    stateMachine.AddOneShotScriptEventHandler(201u, new SacsEventHandler(unicornSocialHelper.UnicornCureAbilityEvent));
                    break;
            }
        }

        public static void OnUnicornSocialStop(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            SocialInteractionA socialInstance = i as SocialInteractionA;
            if (socialInstance == null) return;

            SocialInteractionA.Definition definition = socialInstance.InteractionDefinition as SocialInteractionA.Definition;
            if (definition == null) return;

            // These defaults are never used as they stand: an unknown action key hits the default
            // case and returns, so no magic is spent and no kEventNone event is sent.
            int magicCost = 0;
            EventTypeId eventTypeId = EventTypeId.kEventNone;
            EventTypeId reactEventTypeId = EventTypeId.kEventNone;
            ReactionTypes reactionType = ReactionTypes.None;

            switch (definition.ActionKey)
            {
                case "Unicorn Bless":
                    magicCost = PetSocialTunables.kUnicornBlessMagicCost;
                    eventTypeId = EventTypeId.kUnicornBlessSim;
                    reactEventTypeId = EventTypeId.kSimBlessedByUnicorn;
                    // Example: Unicorn Curse on a horse target costs kUnicornCurseMagicCost and
                    // plays PlayTargetOnActorNo. On a human target the reaction is picked at
                    // random from kUnicornCurseHumanReactions. Bless and Cure fall back to
                    // PlayTargetOnActorOK for non-human targets.
                    reactionType = target.IsHuman ? RandomUtil.GetRandomObjectFromList(PetSocialTunables.kUnicornBlessHumanReactions) : ReactionTypes.PlayTargetOnActorOK;
                    break;

                case "Unicorn Curse":
                    magicCost = PetSocialTunables.kUnicornCurseMagicCost;
                    eventTypeId = EventTypeId.kUnicornCurseSim;
                    reactEventTypeId = EventTypeId.kSimCursedByUnicorn;
                    reactionType = target.IsHuman ? RandomUtil.GetRandomObjectFromList(PetSocialTunables.kUnicornCurseHumanReactions) : ReactionTypes.PlayTargetOnActorNo;
                    break;

                case "Unicorn Cure":
                    magicCost = PetSocialTunables.kUnicornCureMagicCost;
                    eventTypeId = EventTypeId.kUnicornCureSim;
                    reactEventTypeId = EventTypeId.kSimCuredByUnicorn;
                    reactionType = target.IsHuman ? RandomUtil.GetRandomObjectFromList(PetSocialTunables.kUnicornCureHumanReactions) : ReactionTypes.PlayTargetOnActorOK;
                    break;

                default:
                    return;
            }

            // The reaction is skipped while the target rides or is being ridden. Magic is still
            // spent and both events are still sent.
            if (!target.IsInRidingPosture && !target.IsInBeingRiddenPosture)
            {
                target.PlayReaction(reactionType, ReactionSpeed.AfterInteraction);
            }
            
            // The magic cost is charged here, when the social stops, from the unicorn actor's
            // description.
            OccultUnicorn.SpendMagicPoints(actor.SimDescription, magicCost);

            EventTracker.SendEvent(eventTypeId, actor, target);
            EventTracker.SendEvent(reactEventTypeId, target, actor);
        }

        // Force Invite Unicorn to Household
        public static void OnUnicornInviteAccept(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // Only unicorn targets are handled, and only when the household can take their
            // species; otherwise nothing changes.
            if (!target.IsUnicorn) return;

            if (!actor.Household.CanAddSpeciesToHousehold(target.SimDescription.Species))
            {
                return;
            }

            // Same order as the wild horse adoption: topic removal, removal from the Unicorn pool,
            // household add, then PetAdoptionEnd.
            SimDescription sDesc = target.SimDescription;
            ActiveTopic.RemoveTopicFromSim(target, "Wild Horse");
            PetPoolManager.RemovePet(PetPoolType.Unicorn, sDesc, true);
            actor.Household.Add(sDesc);
            PetAdoption.PetAdoptionEnd(target, actor, false);
            // The greeting is shown through ShowTNSIfSelectable, so it appears only if the unicorn
            // is selectable at this point, after it has joined the household.
            target.ShowTNSIfSelectable(Localization.LocalizeString(target.IsFemale, "Gameplay/Actors/Sim:UnicornGreeting", new object[] { actor }), StyledNotification.NotificationStyle.kSystemMessage, target.ObjectId);
            
            // Once the unicorn has joined, its Energy decay is restored and its MoonlitUnicorn
            // buff is removed.
            target.Motives.RestoreDecay(CommodityKind.Energy);
            target.BuffManager.RemoveElement(BuffNames.MoonlitUnicorn);
        }

        // Force Invite Unicorn to Reject Joining Household
        public static void OnUnicornInviteReject(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // The rejection message is built with the class helper LocalizeString and the key
            // "UnicornInviteReject", and it shows only if the actor is selectable.
            actor.ShowTNSIfSelectable(LocalizeString(actor.IsFemale, "UnicornInviteReject", new object[0]), StyledNotification.NotificationStyle.kSystemMessage, target.ObjectId);
        }

        #endregion Unicorn Socials

        #region Pet Raccoon
        // Pet Raccoon
        public static void PetRaccoonBiteCallback(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // The bite lands on the actor, the sim doing the petting, with the raccoon as the buff
            // origin.
            actor.BuffManager.AddElement(BuffNames.Bitten, Origin.FromRaccoon);
        }

        public static void PetRaccoonSuccessfulCallback(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // Only the actor is passed with the success event; the raccoon is not included.
            EventTracker.SendEvent(EventTypeId.kSuccessfullyPetRaccoon, actor);
        }

        #endregion Pet Raccoon

        #region Tackle Sim
        // Tackle Sim
        public static void PushTacklePostBehavior(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // Target Reaction
            if (target.SimDescription.Age == CASAgeGenderFlags.Toddler)
            {
                // Exactly one branch runs, chosen by age. Toddlers may cry for
                // kCryingAfterTackleDuration with the reason Fell; every other age may play the
                // Annoyed reaction. Either one depends on its own random roll.
                if (RandomUtil.RandomChance01(kChanceToddlerCryingAfterTackle))
                {
                    TimedCry.StartCrying(target, "CryAfterTackle", kCryingAfterTackleDuration, IdleManager.CryingReasons.Fell);
                }
            }
            else
            {
                if (RandomUtil.RandomChance01(kChanceSimUpsetAfterTackle))
                {
                    target.IdleManager.PlayReactionAnimation(ReactionTypes.Annoyed);
                }
            }

            // Give actor a groom continuation
            if (actor.IsCat)
            {
                // Only cat actors get the self-groom. It targets the cat itself, copies priority,
                // autonomy and cancel settings from the tackle instance, and is pushed as a
                // continuation.
                InteractionInstance groomSelf = Sim.CatGroomSelf.Singleton.CreateInstance(
                        actor,
                        actor,
                        i.GetPriority(),
                        i.Autonomous,
                        i.CancellableByPlayer);

                actor.InteractionQueue.PushAsContinuation(groomSelf, true);
            }

            // Pet gets a little bit fun when they successfully tackle a Sim...
            /* To ensure the motive change sticks, decay is turned off, the motive is changed,
             * and then decay is turned back on.
             */
            actor.Motives.SetDecay(CommodityKind.Fun, true);
            // The new Fun value is read and written directly, current value plus
            // kTackleSimFunGain, while decay is held off.
            actor.Motives.SetValue(CommodityKind.Fun, actor.Motives.GetValue(CommodityKind.Fun) + kTackleSimFunGain);
            actor.Motives.SetDecay(CommodityKind.Fun, false);
        }
        #endregion Tackle Sim


        // Pet Sniff Sim
        public static void SniffAfterCallback(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
        {
            // Sent with actor then target, so listeners see who sniffed whom.
            EventTracker.SendEvent(EventTypeId.kSniffedSim, actor, target);
        }

        #endregion Callback Implementation
    }
}

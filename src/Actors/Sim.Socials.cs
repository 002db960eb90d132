/*
 * Nested types of Sim for celebrations, for sims taken out of the world and brought back, for
 * pretend-play costumes, and for sim-to-sim interactions. A celebration Event queues a Celebrate
 * interaction on its owner, and a reaction broadcaster queues one on each witness it reports. A
 * Placeholder keeps a sim's description, position and facing, so the sim can be destroyed on a
 * scheduled function and later instantiated again at that spot. Most definitions carry their
 * parameters in fields, and Run reads them back by casting InteractionDefinition, failing when the
 * cast gives null. The DJ socials share one acceptance roll built from skill level and liking.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.Actors
{
    // Celebrations, placeholders of sims out of the world, pretend-play costumes and the
    // social interactions whose socials carry extra state.
    public partial class Sim
    {
        // A celebration: the owner cheers, and sims around it who enter its broadcaster join in.
        public sealed class Celebrate : Interaction<Sim, Sim>
        {
            /// <summary>
            /// Values one Celebrate run uses. When its definition has no tuning, Run builds a fresh
            /// Tuning with these defaults: a Cheer reaction of duration 5, after routing within 2
            /// of the target when the target is another sim.
            /// </summary>
            public class Tuning
            {
                public float Duration = 5f;
                public ReactionTypes Reaction = ReactionTypes.Cheer;
                public bool RouteToOwner = true;
                public float RouteRadius = 2f;
            }

            // Starting an event makes the owner celebrate and broadcasts to witnesses.
            public class Event
            {
                /// <summary>
                /// The sim being celebrated. Witness interactions target it, and it is skipped when
                /// the broadcaster reports it as a witness.
                /// </summary>
                private Sim mOwner;
                /// <summary>
                /// Only read in OnWitnessEntered. That callback only exists when a broadcaster was
                /// made, which needs this tuning to be non-null.
                /// </summary>
                private Tuning mWitnessTuning;
                /// <summary>
                /// Null when no witness tuning or no broadcaster parameters were given, and again
                /// after Stop.
                /// </summary>
                private ReactionBroadcaster mBroadcaster;
                private Callback mOnWitnessStarted;

                /// <summary>
                /// Passes the owner's callback as the witness callback too, so owner and witnesses
                /// all fire the same callback when their Celebrate starts.
                /// </summary>
                public Event(Sim owner, Tuning ownerTuning, Tuning witnessTuning, ReactionBroadcasterParams broadcasterParams, Callback onOwnerStarted)
                    : this(owner, ownerTuning, witnessTuning, broadcasterParams, onOwnerStarted, onOwnerStarted)
                {
                }

                /// <summary>
                /// Fields are set before the owner check, so an Event built with a null owner still
                /// exists and Stop still works on it, but nothing is queued and no broadcaster is
                /// made.
                /// </summary>
                public Event(Sim owner, Tuning ownerTuning, Tuning witnessTuning, ReactionBroadcasterParams broadcasterParams, Callback onOwnerStarted, Callback onWitnessStarted)
                {
                    mOwner = owner;
                    mWitnessTuning = witnessTuning;
                    mOnWitnessStarted = onWitnessStarted;
                    if (owner == null)
                    {
                        return;
                    }
                    if (ownerTuning != null)
                    {
                        // The owner is both actor and target, so Run skips routing and reacts with
                        // no target. AddNext places the high-priority instance next in the owner's
                        // queue.
                        InteractionInstance instance = new Definition(ownerTuning).CreateInstanceWithCallbacks(owner, owner, new InteractionPriority(InteractionPriorityLevel.High), false, true, onOwnerStarted, null, null);
                        owner.InteractionQueue.AddNext(instance);
                    }
                    if (witnessTuning != null && broadcasterParams != null)
                    {
                        // The broadcaster calls OnWitnessEntered for each sim it reports as
                        // entering.
                        mBroadcaster = new ReactionBroadcaster(owner, broadcasterParams, OnWitnessEntered);
                    }
                }

                private void OnWitnessEntered(Sim witness, ReactionBroadcaster broadcaster)
                {
                    // The owner can be inside its own broadcast, and a destroyed sim cannot run
                    // anything, so both are skipped before any instance is built.
                    if (witness == mOwner || witness.HasBeenDestroyed)
                    {
                        return;
                    }
                    // The witness is the actor and the owner is the target, so with RouteToOwner
                    // set the witness walks to within RouteRadius of the owner before reacting.
                    InteractionInstance instance = new Definition(mWitnessTuning).CreateInstanceWithCallbacks(mOwner, witness, new InteractionPriority(InteractionPriorityLevel.High), true, true, mOnWitnessStarted, null, null);
                    witness.InteractionQueue.AddNext(instance);
                }

                /// <summary>
                /// Ends the broadcast so no new witnesses are queued. Interactions already queued
                /// are left as they are. Because the field is cleared, a second call does nothing.
                /// </summary>
                public void Stop()
                {
                    if (mBroadcaster != null)
                    {
                        mBroadcaster.EndBroadcast();
                        mBroadcaster = null;
                    }
                }
            }

            [DoesntRequireTuning]
            public sealed class Definition : InteractionDefinition<Sim, Sim, Celebrate>
            {
                /// <summary>
                /// Null when built with the parameterless constructor. Run then uses default Tuning
                /// values.
                /// </summary>
                public Tuning CelebrateTuning;

                public Definition()
                {
                }

                public Definition(Tuning tuning)
                {
                    CelebrateTuning = tuning;
                }

                /// <summary>
                /// Only a sleeping actor is refused. The target is not checked.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return !a.IsSleeping;
                }
            }

            protected override bool Run()
            {
                Definition definition = InteractionDefinition as Definition;
                // For example, a definition built as new Definition(null) falls back to new
                // Tuning(), giving Cheer for 5 with a route radius of 2.
                Tuning tuning = definition != null && definition.CelebrateTuning != null ? definition.CelebrateTuning : new Tuning();
                // A self-targeted celebration, as queued for the owner, never routes.
                if (Target != Actor && tuning.RouteToOwner)
                {
                    Actor.RouteToDynamicObjectRadius(Target, tuning.RouteRadius);
                }
                // Passing null when the sim celebrates alone keeps the reaction from being aimed
                // at itself. React's result becomes the result of Run.
                return SimInteractionHelper.React(Actor, Target == Actor ? null : Target, tuning.Reaction, tuning.Duration);
            }
        }

        // Stands in for a sim taken out of the world and brings it back later at the same spot.
        public class Placeholder : GameObject
        {
            /// <summary>
            /// Copied from the sim when the placeholder is made. It is the only link back to the
            /// sim: DoDematerialize and Rematerialize both reach the sim through it.
            /// </summary>
            protected SimDescription mSimDescription;
            /// <summary>
            /// Holds the most recently scheduled dematerialize function. Each RunDematerialize call
            /// replaces it.
            /// </summary>
            private OneShotFunction mDematerializeFunction;

            public SimDescription SimDescription
            {
                get { return mSimDescription; }
            }

            /// <summary>
            /// Uses the instance name "SimPlaceholder". Returns null for a null sim or when the
            /// created object is not a Placeholder.
            /// </summary>
            public static Placeholder CreatePlaceholder(Sim sim)
            {
                return CreatePlaceholder(sim, "SimPlaceholder");
            }

            private static Placeholder CreatePlaceholder(Sim sim, string instanceName)
            {
                if (sim == null)
                {
                    return null;
                }
                // The as cast gives null when the named object is not a Placeholder, and the
                // method then returns null without setting anything.
                Placeholder placeholder = GlobalFunctions.CreateObjectOutOfWorld(instanceName) as Placeholder;
                if (placeholder == null)
                {
                    return null;
                }
                // Description, position and facing are set before AddToWorld, so the placeholder
                // appears where the sim stood and already knows which sim it stands for.
                placeholder.mSimDescription = sim.SimDescription;
                placeholder.SetPosition(sim.Position);
                placeholder.SetForward(sim.ForwardVector);
                placeholder.AddToWorld();
                return placeholder;
            }

            /// <summary>
            /// Creates the placeholder first, then schedules the sim's removal. The sim is
            /// destroyed later, when the simulator runs the function, not during this call.
            /// </summary>
            public static Placeholder Dematerialize(Sim sim, string instanceName)
            {
                Placeholder placeholder = CreatePlaceholder(sim, instanceName);
                if (placeholder != null)
                {
                    placeholder.RunDematerialize(sim);
                }
                return placeholder;
            }

            /// <summary>
            /// The returned function lets callers track the scheduled run. When it runs,
            /// DoDematerialize finds the sim through the stored description.
            /// </summary>
            public OneShotFunction RunDematerialize(Sim sim)
            {
                mDematerializeFunction = new OneShotFunction(DoDematerialize);
                Simulator.AddObject(mDematerializeFunction);
                return mDematerializeFunction;
            }

            protected virtual void DoDematerialize()
            {
                // The sim is looked up again at run time because it may have been destroyed or
                // replaced between scheduling and running.
                Sim sim = mSimDescription != null ? mSimDescription.CreatedSim : null;
                if (sim != null && !sim.HasBeenDestroyed)
                {
                    // The sim fades out and is then destroyed in the same step. Rematerialize
                    // later relies on CreatedSim being null to build a new sim.
                    sim.FadeOut();
                    sim.Destroy();
                }
            }

            /// <summary>
            /// Calls Rematerialize at once. Nothing is scheduled, unlike RunDematerialize.
            /// </summary>
            public void RunRematerialize()
            {
                Rematerialize();
            }

            // Brings the sim back where the placeholder stands and removes the placeholder.
            public virtual void Rematerialize()
            {
                // A new sim is instantiated only when the description has no created sim, so
                // calling this while the sim still exists does not make a second one.
                if (mSimDescription != null && mSimDescription.CreatedSim == null)
                {
                    Sim sim = mSimDescription.Instantiate(Position);
                    if (sim != null)
                    {
                        sim.SetForward(ForwardVector);
                    }
                }
                // The placeholder is destroyed in every case, including when no sim was
                // instantiated.
                Destroy();
            }
        }

        // Children playing pretend wear costumes kept as special outfits.
        public sealed class PlayPretend
        {
            /// <summary>
            /// The first key is given explicitly and each following member is one higher. IsDefined
            /// therefore accepts exactly these nine keys.
            /// </summary>
            public enum CostumeSpecialOutfitKey : uint
            {
                AstronautBlue = 0x1001,
                AstronautGreen,
                AstronautRed,
                PrinceBlue,
                PrinceGreen,
                PrinceRed,
                PrincessBlue,
                PrincessGreen,
                PrincessRed
            }

            public static bool IsSimWearingACostume(Sim sim)
            {
                // A null sim, or any outfit key other than these nine, counts as not wearing a
                // costume.
                return sim != null && Enum.IsDefined(typeof(CostumeSpecialOutfitKey), sim.GetCurrentSpecialOutfitKey());
            }

            /// <summary>
            /// Returns an empty string when there is no costume. Otherwise it picks the icon from
            /// the costume's enum name prefix.
            /// </summary>
            public static string GetRemoveCostumeBalloonIconName(Sim sim)
            {
                if (!IsSimWearingACostume(sim))
                {
                    return string.Empty;
                }
                // The cast is safe to read by name because IsSimWearingACostume has just confirmed
                // the key is a defined member.
                CostumeSpecialOutfitKey key = (CostumeSpecialOutfitKey)sim.GetCurrentSpecialOutfitKey();
                string name = key.ToString();
                if (name.StartsWith("Astronaut"))
                {
                    return "balloon_costume_astronaut";
                }
                // Princess is tested, and everything else falls to prince. Testing
                // StartsWith("Prince") instead would also match PrincessRed, since "Prince" is a
                // prefix of "Princess".
                return name.StartsWith("Princess") ? "balloon_costume_princess" : "balloon_costume_prince";
            }
        }

        public sealed class MountedReaction : Interaction<Sim, Sim>
        {
            [DoesntRequireTuning]
            public sealed class Definition : InteractionDefinition<Sim, Sim, MountedReaction>
            {
                /// <summary>
                /// None makes Test fail. Every other value is mapped to a reaction in Run.
                /// </summary>
                public MountedReactionType ReactionType;
                /// <summary>
                /// Passed to PlayReaction as the object the rider reacts to.
                /// </summary>
                public GameObject ReactTo;

                public Definition()
                {
                }

                public Definition(MountedReactionType reactionType, GameObject reactTo)
                {
                    ReactionType = reactionType;
                    ReactTo = reactTo;
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return ReactionType != MountedReactionType.None;
                }
            }

            protected override bool Run()
            {
                Definition definition = InteractionDefinition as Definition;
                if (definition == null)
                {
                    return false;
                }
                ReactionTypes reaction;
                // Four values map to named reactions. Any other value, including ones added later
                // to the enum, falls to facial surprise.
                switch (definition.ReactionType)
                {
                    case MountedReactionType.Annoyed:
                        reaction = ReactionTypes.Annoyed;
                        break;
                    case MountedReactionType.Boo:
                        reaction = ReactionTypes.Boo;
                        break;
                    case MountedReactionType.Cheer:
                        reaction = ReactionTypes.Cheer;
                        break;
                    case MountedReactionType.Disgusted:
                        reaction = ReactionTypes.FacialDisgust;
                        break;
                    default:
                        reaction = ReactionTypes.FacialSurprise;
                        break;
                }
                // The actor plays the reaction if it is in riding posture. Otherwise the target
                // plays it, without checking the target's posture.
                Sim rider = Actor.IsInRidingPosture ? Actor : Target;
                // Once the definition cast succeeds, Run returns true regardless of how the
                // reaction plays.
                rider.PlayReaction(reaction, definition.ReactTo, ReactionSpeed.ImmediateWithoutOverlay);
                return true;
            }
        }

        public sealed class TellGhostStory : Interaction<Sim, Sim>
        {
            [DoesntRequireTuning]
            public sealed class Definition : InteractionDefinition<Sim, Sim, TellGhostStory>
            {
                /// <summary>
                /// Run uses this sim, not Target, as the one who hears the story.
                /// </summary>
                public Sim Listener;

                public Definition()
                {
                }

                public Definition(Sim listener)
                {
                    Listener = listener;
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Refuses a missing listener and telling the story to oneself.
                    return Listener != null && Listener != a;
                }
            }

            protected override bool Run()
            {
                Definition definition = InteractionDefinition as Definition;
                Sim listener = definition != null ? definition.Listener : null;
                // Fails without queuing anything when there is no listener or the route to social
                // distance fails.
                if (listener == null || !Actor.RouteToDynamicObjectRadius(listener, Actor.GetSocialRadiusWith(listener)))
                {
                    return false;
                }
                // The listener's interaction targets the teller, so the listener turns to face the
                // teller and loops until an exit reason ends it.
                ListenToGhostStory listen = ListenToGhostStory.Singleton.CreateInstance(Actor, listener, GetPriority(), Autonomous, true) as ListenToGhostStory;
                listener.InteractionQueue.AddNext(listen);
                // Waits up to 20. Run returns the negation of the wait's result, and the steps
                // after it run whether or not the wait was cut short.
                bool done = !Actor.WaitForExitReason(20f, ExitReason.Default);
                // Adds ExitReason.Finished to the listener after the wait, ending its part of the
                // story.
                listener.AddExitReason(ExitReason.Finished);
                // The Scared buff and the liking gain of 3 apply even when the wait was
                // interrupted.
                listener.BuffManager.AddElement(BuffNames.Scared, Origin.FromGhost);
                Actor.GetRelationship(listener, true).LTR.UpdateLiking(3f);
                return done;
            }
        }

        public sealed class ListenToGhostStory : Interaction<Sim, Sim>
        {
            /// <summary>
            /// The definition type is private, so this instance is the only way to create the
            /// interaction. TellGhostStory queues it on the listener.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, ListenToGhostStory>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a != target;
                }
            }

            protected override bool Run()
            {
                // Turns toward the teller's position before looping, so the listener faces the
                // teller for the whole story.
                Actor.RouteTurnToFace(Target.Position);
                // The loop keeps the listener in place until an exit reason stops it, such as the
                // Finished reason the teller adds.
                return DoLoop(ExitReason.Default);
            }
        }

        public sealed class ShowVideos : Interaction<Sim, Sim>
        {
            [DoesntRequireTuning]
            public sealed class ShowVideosDefinition : InteractionDefinition<Sim, Sim, ShowVideos>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a != target;
                }
            }

            protected override bool Run()
            {
                // Fails without any reaction when the actor cannot get within 1.2 of the target.
                if (!Actor.RouteToDynamicObjectRadius(Target, 1.2f))
                {
                    return false;
                }
                // Waits up to 10, then the target laughs or looks shocked on a coin flip, half
                // each. The reaction plays even if the wait was cut short.
                bool done = !Actor.WaitForExitReason(10f, ExitReason.Default);
                Target.PlayReaction(RandomUtil.CoinFlip() ? ReactionTypes.LaughAt : ReactionTypes.Shocked, Actor, ReactionSpeed.Immediate);
                return done;
            }
        }

        // A trait wants an item the home does not have: the sim thinks of it and, if it can
        // afford it, buys it into its inventory.
        public sealed class TraitDesire : Interaction<Sim, Sim>
        {
            [DoesntRequireTuning]
            public sealed class Definition : InteractionDefinition<Sim, Sim, TraitDesire>
            {
                /// <summary>
                /// Stored with the trait. Run only reads the trait's thumbnail icon.
                /// </summary>
                public Trait.ItemType Item;
                public Trait Trait;

                public Definition()
                {
                }

                public Definition(Trait.ItemType item, Trait trait)
                {
                    Item = item;
                    Trait = trait;
                }

                /// <summary>
                /// Only a missing trait is refused. Neither sim is checked.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return Trait != null;
                }
            }

            protected override bool Run()
            {
                Definition definition = InteractionDefinition as Definition;
                if (definition == null || definition.Trait == null)
                {
                    return false;
                }
                // Shows the trait's thumbnail in a high-priority Like thought balloon, then
                // returns true.
                Actor.DisplayIdleThoughtBalloon(definition.Trait.ThumbnailIcon, ThoughtBalloons.ThoughtBalloonAxis.kLike, ThoughtBalloons.ThoughtBalloonPriority.High, false);
                return true;
            }
        }

        public sealed class TraitInteractions
        {
            /// <summary>
            /// Carries a trait name. Test passes only for actors that have that trait.
            /// </summary>
            [DoesntRequireTuning]
            public sealed class Definition : InteractionDefinition<Sim, Sim, TraitDesire>
            {
                public TraitNames Trait;

                public Definition()
                {
                }

                public Definition(TraitNames trait)
                {
                    Trait = trait;
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a.HasTrait(Trait);
                }
            }
        }

        public sealed class PresentObjectToSim : Interaction<Sim, Sim>
        {
            [DoesntRequireTuning]
            public sealed class Definition : InteractionDefinition<Sim, Sim, PresentObjectToSim>
            {
                /// <summary>
                /// The object to hand over. Test refuses a null present.
                /// </summary>
                public IGameObject Present;

                public Definition()
                {
                }

                public Definition(IGameObject present)
                {
                    Present = present;
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // A sim cannot present an object to itself.
                    return Present != null && a != target;
                }
            }

            // The finder carries the object over and hands it from its inventory to the target.
            protected override bool Run()
            {
                Definition definition = InteractionDefinition as Definition;
                if (definition == null || definition.Present == null || !Actor.RouteToDynamicObjectRadius(Target, 1.2f))
                {
                    return false;
                }
                // The object moves to the target only when the actor has an inventory and the
                // removal succeeds. Otherwise the target still reacts.
                if (Actor.Inventory != null && Actor.Inventory.TryToRemove(definition.Present))
                {
                    Target.TryAddObjectToInventory(definition.Present);
                }
                // The reaction is queued next on the target whether or not the object was handed
                // over.
                Target.InteractionQueue.AddNext(ReactToPresentedObject.Singleton.CreateInstance(Actor, Target, GetPriority(), Autonomous, true));
                return true;
            }
        }

        public sealed class PetFollow : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, PetFollow>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Only a pet can follow, and never itself.
                    return a.IsPet && a != target;
                }
            }

            protected override bool Run()
            {
                // Each pass routes toward the target between radii 1.5 and 3, then waits up to 1,
                // so the follow path is refreshed about once a second. The loop stops on a Default
                // exit reason or when the target is destroyed.
                while (!Actor.HasExitReason(ExitReason.Default) && !Target.HasBeenDestroyed)
                {
                    Actor.RouteToDynamicObjectRadius(Target, 1.5f, 3f);
                    Actor.WaitForExitReason(1f, ExitReason.Default);
                }
                // Always true, however the loop ended.
                return true;
            }
        }

        public sealed class RouteToVIPRoom : Interaction<Sim, GameObject>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, GameObject, RouteToVIPRoom>
            {
                protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Every sim and target pass. Only the route in Run can fail.
                    return true;
                }
            }

            protected override bool Run()
            {
                // The result is whether the route to within 1 of the target succeeded.
                return Actor.RouteToObjectRadius(Target, 1f);
            }
        }

        public abstract class RunTrickBase : Interaction<Sim, Sim>
        {
            /// <summary>
            /// Each subclass names the animation clip its trick plays.
            /// </summary>
            protected abstract string TrickClip { get; }

            protected override bool Run()
            {
                if (Target != Actor)
                {
                    // A self-targeted trick skips turning to face.
                    Actor.RouteTurnToFace(Target.Position);
                }
                // Plays the subclass's clip as a loop with the value 2.
                return SimInteractionHelper.PlayLoop(this, TrickClip, 2f);
            }
        }

        public class HuntCollectable : SocialInteractionA
        {
            /// <summary>
            /// True between Start and Finish. It keeps Finish from unrequesting a walk style that
            /// was never requested.
            /// </summary>
            private bool mStarted;

            public void Start()
            {
                mStarted = true;
                // The pet run style is requested on the target, not on the actor.
                Target.RequestWalkStyle(WalkStyle.PetRun);
            }

            /// <summary>
            /// Calling Finish without a prior Start, or a second time, only clears the flag.
            /// </summary>
            public void Finish()
            {
                if (mStarted)
                {
                    Target.UnrequestWalkStyle(WalkStyle.PetRun);
                }
                mStarted = false;
            }
        }

        /// <summary>
        /// Adds nothing of its own and inherits Start and Finish unchanged.
        /// </summary>
        public class HuntCollectableByType : HuntCollectable
        {
        }

        public class OfferBug : SocialInteractionA
        {
            /// <summary>
            /// The insect found by CreateBug, or null when none was found.
            /// </summary>
            private GameObject mBug;

            // The bug is taken out of the actor's inventory and, unless kept, given to the target.
            public void CreateBug(bool destroyAfter)
            {
                if (Actor.Inventory == null)
                {
                    return;
                }
                // Cleared first so a bug found in an earlier call is never reused.
                mBug = null;
                foreach (GameObject obj in Actor.Inventory.FindAll<GameObject>(false))
                {
                    // Matches on the runtime type name containing "Insect" and takes the first
                    // match in FindAll's order.
                    if (obj.GetType().Name.Contains("Insect"))
                    {
                        mBug = obj;
                        break;
                    }
                }
                // With destroyAfter true, the bug is moved to the target's inventory. With false,
                // it stays with the actor and only mBug refers to it.
                if (mBug != null && destroyAfter && Actor.Inventory.TryToRemove(mBug))
                {
                    Target.TryAddObjectToInventory(mBug);
                }
            }
        }

        public class PetGroom : SocialInteractionA
        {
            /// <summary>
            /// Both times are taken from the sim clock when the interaction object is constructed.
            /// </summary>
            public DateAndTime LastHairballIncreaseTime = SimClock.CurrentTime();
            public DateAndTime mLoopStartTime = SimClock.CurrentTime();

            public class Definition : SocialInteractionA.Definition
            {
                public Definition()
                {
                }

                public Definition(string name, string[] path, ActiveTopic topic, bool initialGreet)
                    : base(name, path, topic, initialGreet)
                {
                }

                /// <summary>
                /// Builds a PetGroom so the social runs with PetGroom's time fields, then
                /// initializes it from the parameters.
                /// </summary>
                protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
                {
                    SocialInteractionA i = new PetGroom();
                    i.Init(ref parameters);
                    return i;
                }
            }
        }

        // Feeding a horse something from the inventory; the fed item is the harvestable.
        public class FeedHarvestable : SocialInteractionA
        {
            public static float kHungerThreshold = 0f;
            /// <summary>
            /// A caller can set this before Start. Otherwise Start takes the first Ingredient in
            /// the actor's inventory.
            /// </summary>
            public GameObject Harvestable;

            public void Start()
            {
                if (Harvestable == null && Actor.Inventory != null)
                {
                    Harvestable = Actor.Inventory.Find<Objects.FoodObjects.Ingredient>();
                }
                if (Harvestable != null)
                {
                    // A found item is held in the actor's right hand for the feeding.
                    Harvestable.ParentToSlot(Actor, ContainmentSlots.RightHand);
                }
            }

            public void Finish()
            {
                if (Harvestable == null)
                {
                    return;
                }
                // The item is removed from the inventory, destroyed and cleared. A second Finish
                // therefore returns early, and hunger is raised by 30 only once per fed item.
                Actor.Inventory.TryToRemove(Harvestable);
                Harvestable.Destroy();
                Harvestable = null;
                if (Target.Motives != null)
                {
                    Target.Motives.ChangeValue(CommodityKind.Hunger, 30f);
                }
            }
        }

        // The DJ socials: whether the other sim accepts depends on the DJ skill and liking.
        public abstract class DJSocial : SocialInteractionA
        {
            /// <summary>
            /// Fails outright below the required level. Otherwise the chance is 0.3 + 0.05 × level
            /// + liking / 200, capped at 1. For example, level 5 with liking 40 gives 0.3 + 0.25 +
            /// 0.2 = 0.75, and level 10 with liking 100 gives 1.3, capped to 1.
            /// </summary>
            protected static bool Decide(Sim actor, Sim target, int requiredLevel)
            {
                int level = actor.SkillManager.GetSkillLevel(SkillNames.DJTurntable);
                if (level < requiredLevel)
                {
                    return false;
                }
                Relationship r = Relationship.Get(actor, target, false);
                // With no relationship found, liking counts as 0, so level 5 gives 0.55.
                float liking = r != null ? r.LTR.Liking : 0f;
                return RandomUtil.RandomChance01(Math.Min(1f, 0.3f + 0.05f * level + liking / 200f));
            }
        }

        public class SellRemixAlbum : DJSocial
        {
            public static int kSellRemixAlbumDJSkill = 5;
            /// <summary>
            /// GetCashForAlbum does not check the required level. For example, level 7 pays 7 × 20
            /// = 140, and level 0 pays 0.
            /// </summary>
            public static int kCashPerSkillLevel = 20;

            public bool DecideWhetherToSellRemixAlbum(Sim actor, Sim target)
            {
                return Decide(actor, target, kSellRemixAlbumDJSkill);
            }

            public int GetCashForAlbum(Sim actor)
            {
                return actor.SkillManager.GetSkillLevel(SkillNames.DJTurntable) * kCashPerSkillLevel;
            }
        }

        public class TalkAboutDJSkill : DJSocial
        {
            /// <summary>
            /// The lowest requirement of the three DJ socials: level 1 is enough to try.
            /// </summary>
            public static int kTalkAboutDJSkillDJSkill = 1;

            public bool DecideWhetherToTalkAboutDJSkill(Sim actor, Sim target)
            {
                return Decide(actor, target, kTalkAboutDJSkillDJSkill);
            }
        }

        public class GiveTrackMix : DJSocial
        {
            /// <summary>
            /// Sits between talking (level 1) and selling an album (level 5).
            /// </summary>
            public static int kGiveTrackMixDJSkill = 3;

            public bool DecideWhetherToGiveTrackMix(Sim actor, Sim target)
            {
                return Decide(actor, target, kGiveTrackMixDJSkill);
            }
        }

        public class PraiseScoldPetFor : SocialInteractionA
        {
            public TraitNames ReinforceTrait;
            public bool IsPraise;
        }

        public class PlayWithCatToyWallDancer : SocialInteractionA
        {
            public ICatToyWallDancer Toy;
        }

        public class ShowOffNewGizmo : SocialInteractionA
        {
            private GameObject mGizmo;

            /// <summary>
            /// The object is created from the "GizmoBoring" or "GizmoCool" name and, when creation
            /// succeeds, held in the actor's right hand.
            /// </summary>
            public void CreateGizmos(bool boring)
            {
                mGizmo = GlobalFunctions.CreateObjectOutOfWorld(boring ? "GizmoBoring" : "GizmoCool") as GameObject;
                if (mGizmo != null)
                {
                    mGizmo.ParentToSlot(Actor, ContainmentSlots.RightHand);
                }
            }

            /// <summary>
            /// The gizmo is destroyed and cleared before the base cleanup runs, so it does not
            /// outlive the social.
            /// </summary>
            public override void Cleanup()
            {
                if (mGizmo != null)
                {
                    mGizmo.Destroy();
                    mGizmo = null;
                }
                base.Cleanup();
            }
        }
    }
}

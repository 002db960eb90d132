/*
 * Defines the nausea buff and the ThrowUpOutside interaction it falls back on. On addition, the
 * buff lets an evil Sim laugh; unless the Sim is asleep, in a rabbit hole or at work, it also
 * plays a nausea reaction. On timeout, under the rabbit-hole and at-work checks, it queues the
 * best relief action found on the current lot. If none is found, it queues ThrowUpOutside at high
 * priority instead. ThrowUpOutside routes the Sim outdoors to a reserved tile and gives pets a
 * pet-vomit continuation there. It then plays the throw-up reaction while a broadcaster makes
 * nearby Sims react with repulsion.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Rewards;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Services;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.ActorSystems
{
    #region BuffNauseous - Buff
    public class BuffNauseous : Buff
    {
        /// <summary>
        /// Shared by every ThrowUpOutside run; the broadcaster built in Run reads this field
        /// directly rather than through the property.
        /// </summary>
        [Tunable, TunableComment("Broadcaster for nearby Sims watching another Sim vomit in the toilet")]
        private static ReactionBroadcasterParams kRepelBroadcasterParams = new ReactionBroadcasterParams();

        public static ReactionBroadcasterParams RepelBroadcasterParams
        {
            get
            {
                return kRepelBroadcasterParams;
            }
        }

        public BuffNauseous(BuffData info)
            : base(info)
        {
        }

        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            // Sims with any of the three immunity traits, and SimBots, are refused, so they never
            // get this buff's reaction or timeout behaviour.
            if (bm.Actor.TraitManager.HasAnyElement(new TraitNames[] { TraitNames.VomitImmunityPet, TraitNames.Simmunity, TraitNames.StrongStomach }) || bm.Actor.IsSimBot)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Broadcaster callback. Each Sim it reaches plays a Repel reaction at user-directed
        /// priority toward the broadcasting object, after its current interaction.
        /// </summary>
        public static void AddRepelReaction(Sim sim, ReactionBroadcaster broadcaster)
        {
            sim.PlayReaction(ReactionTypes.Repel, new InteractionPriority(InteractionPriorityLevel.UserDirected), broadcaster.BroadcastingObject as GameObject, ReactionSpeed.AfterInteraction);
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            // The laugh search runs before any early return, so it happens even for sleeping,
            // rabbit-hole or working Sims.
            TraitFunctions.SearchForEvilSimToTriggerLaugh(bm.Actor);
            if (bm.Actor.IsSleeping)
            {
                return;
            }
            if (bm.Actor.RabbitHoleCurrent != null)
            {
                return;
            }
            // A Sim with no occupation counts as not at work and gets the reaction.
            if (bm.Actor.Occupation == null || !bm.Actor.Occupation.IsAtWork)
            {
                bm.Actor.PlayReaction(ReactionTypes.Nauseous, new InteractionPriority(InteractionPriorityLevel.Autonomous), null, ReactionSpeed.AfterInteraction);
            }
        }

        /// <summary>
        /// Unlike OnAddition there is no sleep check here, only the rabbit-hole and at-work exits.
        /// </summary>
        public override void OnTimeout(BuffManager bm, BuffInstance bi, OnTimeoutReasons reason)
        {
            if (bm.Actor.RabbitHoleCurrent != null)
            {
                return;
            }
            if (bm.Actor.Occupation != null && bm.Actor.Occupation.IsAtWork)
            {
                return;
            }
            // The search covers only the Sim's current lot; a null result sends the Sim to
            // ThrowUpOutside instead.
            InteractionInstance actionToRelieveNausea = bm.Actor.Autonomy.FindBestActionForCommodityOnLot(CommodityKind.RelieveNausea, bm.Actor.LotCurrent, AutonomySearchType.VIPSims);
            if (actionToRelieveNausea != null)
            {
                // The relief action is locked against player cancel and raised to High before
                // being placed next in the queue.
                actionToRelieveNausea.CancellableByPlayer = false;
                actionToRelieveNausea.SetPriority(InteractionPriorityLevel.High);
                bm.Actor.InteractionQueue.AddNext(actionToRelieveNausea);
            }
            else
            {
                // The fallback targets the Sim itself and leaves VomitInPlace false, so Run will
                // try to route outdoors first.
                bm.Actor.InteractionQueue.AddNext(ThrowUpOutside.Singleton.CreateInstance(bm.Actor, bm.Actor, new InteractionPriority(InteractionPriorityLevel.High), false, false));
            }
        }

        public class ThrowUpOutside : Interaction<Sim, Sim>
        {
            private const string sLocalizationKey = "Gameplay/ActorSystems/BuffNauseous/ThrowUpOutside";
            /// <summary>
            /// Temporary reserved-tile object used as a route target; Cleanup destroys it if it is
            /// still set.
            /// </summary>
            private IGameObject mJig;
            /// <summary>
            /// When true, Run skips all routing and throws up where the Sim stands.
            /// </summary>
            public bool VomitInPlace;

            private static string LocalizeString(string name, params object[] parameters)
            {
                return Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/ActorSystems/BuffNauseous/ThrowUpOutside:" + name, parameters);
            }

            protected override bool Run()
            {
                // StandardEntry is matched by StandardExit just before the Seasick removal at the
                // end.
                StandardEntry();
                if (!VomitInPlace)
                {
                    // Running is requested only on the routed path, before either route is
                    // planned.
                    RequestWalkStyle(Sim.WalkStyle.Run);
                    World.FindGoodLocationParams fglp = new World.FindGoodLocationParams(Actor.Position);
                    // The empty-tile preference applies to the outdoor search and the door-side
                    // search, but not to the pet search with fresh parameters further down.
                    fglp.BooleanConstraints |= FindGoodLocationBooleans.PreferEmptyTiles;
                    if (Actor.IsOutside)
                    {
                        // Outdoors, the reserved-tile search is centred on the Sim's current
                        // position.
                        mJig = GlobalFunctions.CreateAtGoodLocation("ReservedTile", null, fglp);
                        if (mJig != null)
                        {
                            Route r = Actor.CreateRoute();
                            // The route ignores the jig so the Sim can stand on the tile it
                            // reserves; a radial range of zero to zero aims at the exact point.
                            r.AddObjectToIgnoreForRoute(mJig.ObjectId);
                            r.PlanToPointRadialRange(mJig, mJig.Position, 0f, 0f);
                            Actor.DoRoute(r);
                            // The position is saved before the jig is destroyed and the field
                            // cleared, so Cleanup will not destroy it a second time.
                            Vector3 position = mJig.Position;
                            mJig.Destroy();
                            mJig = null;
                            // Pets also get a PetVomit continuation placed at the saved spot; the
                            // throw-up reaction further down still runs for them.
                            if (Actor.IsPet)
                            {
                                Sim.PetVomit interactionInstance = Sim.PetVomit.Singleton.CreateInstance(Actor, Actor, GetPriority(), true, false) as Sim.PetVomit;
                                interactionInstance.PilePosition = position;
                                Actor.InteractionQueue.PushAsContinuation(interactionInstance, true);
                            }
                        }
                    }
                    else
                    {
                        Door outgoingDoor = null;
                        Route r = null;
                        // Indoors, the lot plans a route to an outside door, returning the door
                        // and route through ref parameters.
                        Actor.LotCurrent.RouteToOutsideDoor(Actor, 2f, 5f, ref outgoingDoor, true, ref r, false);
                        Vector3 vector;
                        // Only a route with a known end point is used; that end point becomes the
                        // start of the reserved-tile search.
                        if ((r != null) && r.GetDestPoint(out vector))
                        {
                            fglp.StartPosition = vector;
                            // This tile is held in a local, not mJig, and the route stays planned
                            // to the door end point rather than to this tile.
                            IGameObject gameObject = GlobalFunctions.CreateAtGoodLocation("ReservedTile", null, fglp);
                            if (gameObject != null)
                            {
                                r.AddObjectToIgnoreForRoute(gameObject.ObjectId);
                                Actor.DoRoute(r);
                                // For pets, the pile goes at this tile's position, which can
                                // differ from where the route ends.
                                Vector3 position = gameObject.Position;
                                gameObject.Destroy();
                                gameObject = null;
                                if (Actor.IsPet)
                                {
                                    Sim.PetVomit interactionInstance = Sim.PetVomit.Singleton.CreateInstance(Actor, Actor, GetPriority(), true, false) as Sim.PetVomit;
                                    interactionInstance.PilePosition = position;
                                    Actor.InteractionQueue.PushAsContinuation(interactionInstance, true);
                                }
                            }
                        }
                        else
                        {
                            // With no usable door route, only pets move, using a fresh search with
                            // no empty-tile preference; other Sims throw up where they stand.
                            if (Actor.IsPet)
                            {
                                fglp = new World.FindGoodLocationParams(Actor.Position);
                                mJig = GlobalFunctions.CreateAtGoodLocation("ReservedTile", null, fglp);
                                if (mJig != null)
                                {
                                    r = Actor.CreateRoute();
                                    r.AddObjectToIgnoreForRoute(mJig.ObjectId);
                                    r.PlanToPointRadialRange(mJig, mJig.Position, 0f, 0f);
                                    Actor.DoRoute(r);
                                    vector = mJig.Position;
                                    mJig.Destroy();
                                    mJig = null;
                                    Sim.PetVomit interactionInstance2 = Sim.PetVomit.Singleton.CreateInstance(Actor, Actor, GetPriority(), true, false) as Sim.PetVomit;
                                    interactionInstance2.PilePosition = vector;
                                    Actor.InteractionQueue.PushAsContinuation(interactionInstance2, true);
                                }
                            }
                        }
                    }
                }
                // The broadcaster exists only around the throw-up reaction and is disposed right
                // after, so repel reactions are tied to that window.
                ReactionBroadcaster reactionBroadcaster = new ReactionBroadcaster(Actor, BuffNauseous.kRepelBroadcasterParams, BuffNauseous.AddRepelReaction);
                Actor.PlayReaction(ReactionTypes.ThrowUp, new InteractionPriority(InteractionPriorityLevel.High), null, ReactionSpeed.ImmediateWithoutOverlay);
                reactionBroadcaster.Dispose();
                StandardExit();
                // Every completed run clears Seasick, including the in-place path; Run always
                // reports success.
                Actor.BuffManager.RemoveElement(BuffNames.Seasick);
                return true;
            }

            /// <summary>
            /// Covers a jig left over if Run ended before its own Destroy call.
            /// </summary>
            public override void Cleanup()
            {
                base.Cleanup();
                if (mJig != null)
                {
                    mJig.Destroy();
                    mJig = null;
                }
            }

            /// <summary>
            /// Definition used by OnTimeout to build the fallback; its Test accepts any actor and
            /// target.
            /// </summary>
            public new static readonly InteractionDefinition Singleton = new ThrowUpOutside.Definition();

            /// <summary>
            /// Player-facing variant, offered only when a Sim targets itself and has the
            /// VomitMachinePet trait.
            /// </summary>
            public new static readonly ISoloInteractionDefinition UserDirectedSingleton = new ThrowUpOutside.UserDirectedDefinition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, BuffNauseous.ThrowUpOutside>, Sim.IDisallowClothingChange
            {
                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return BuffNauseous.ThrowUpOutside.LocalizeString("InteractionName", new object[0]);
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            private sealed class UserDirectedDefinition : SoloSimInteractionDefinition<BuffNauseous.ThrowUpOutside>, Sim.IDisallowClothingChange
            {
                private const string sLocalizationKey = "Gameplay/ActorSystems/BuffNauseous/ThrowUpOutside";

                /// <summary>
                /// Uses the same key prefix as the outer class, so both definitions read their
                /// names from one table.
                /// </summary>
                private static string LocalizeString(string name, params object[] parameters)
                {
                    return Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/ActorSystems/BuffNauseous/ThrowUpOutside:" + name, parameters);
                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return LocalizeString("ThrowUp", new object[0]);
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return ((a == target) && a.HasTrait(TraitNames.VomitMachinePet));
                }
            }
        }
    }
    #endregion
}

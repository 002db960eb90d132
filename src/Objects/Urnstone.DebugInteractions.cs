/*
 * Adds interactions to the urnstone object: a timed talk at the grave, debug commands, and
 * commands that edit the tombstone. The talk routes the Sim near the stone, starts fog, may spawn
 * a spirit between them, and marks the urnstone appeased once the timed loop finishes. The
 * world-builder death lets the acting Sim die and stamps it with a component that records this
 * urnstone's object id. Summon and Unsummon, and the death test itself, find the claiming Sim by
 * scanning Sims for that id. The two plaque and tomb-room interactions change a field on the
 * urnstone and then call UpdateVisualStates to redraw it.
 */
namespace Sims3.Gameplay.Objects
{
    using System;
    using System.Collections.Generic;
    using Sims3.Gameplay;
    using Sims3.Gameplay.Abstracts;
    using Sims3.Gameplay.Actors;
    using Sims3.Gameplay.Autonomy;
    using Sims3.Gameplay.CAS;
    using Sims3.Gameplay.Core;
    using Sims3.Gameplay.EventSystem;
    using Sims3.Gameplay.Interactions;
    using Sims3.Gameplay.Interfaces;
    using Sims3.Gameplay.ObjectComponents;
    using Sims3.Gameplay.Passport;
    using Sims3.Gameplay.Socializing;
    using Sims3.Gameplay.Tutorial;
    using Sims3.Gameplay.Utilities;
    using Sims3.Gameplay.WorldBuilderUtil;
    using Sims3.SimIFace;
    using Sims3.UI;
    using Queries = Sims3.Gameplay.Queries;

    public abstract partial class Urnstone : GameObject, IGraveyardObject, IUrnstone, GameObject.IDoNotDuplicateOnClone, ICanHasTombObjectComponent, IHasWorldBuilderData, Sim.GiveGift.IGiveGiftCustomTest, INonPurgeableFromNPCInventory
    {
        /// <summary>
        /// Two ordered values, Dying before Reaping.
        /// </summary>
        public enum DeathPriority
        {
            Dying,
            Reaping
        }

        private sealed partial class AppeaseGhost : Interaction<Sim, Urnstone>
        {
            /// <summary>
            /// With kAppeasingTimeMax, this bounds the random number of minutes passed to
            /// DoTimedLoop in Run.
            /// </summary>
            [Tunable, TunableComment("The minimum number of minutes a Sim will spend talking to the tombstone before the spirit appears.")]
            private static int kAppeasingTimeMin = 5;

            [Tunable, TunableComment("The max number of minutes a Sim will spend talking to the tombstone before the spirit appears.")]
            private static int kAppeasingTimeMax = 10;

            public static readonly InteractionDefinition Singleton = new Definition();
            protected override bool Run()
            {
                // Plans a route to any point 1.5 to 3 units from the urnstone, facing it. The
                // route is limited to the urnstone's lot and room.
                Route route = Actor.CreateRoute();
                route.PlanToPointRadialRange(Target.Position, 1.5f, 3f, RouteDistancePreference.PreferNearestToRouteOrigin, RouteOrientationPreference.TowardsObject, Target.LotCurrent.LotId, new int[] { Target.RoomId });
                // A failed route returns before StandardEntry, so Cleanup skips the fog and spirit
                // teardown.
                if (!Actor.DoRoute(route))
                {
                    return false;
                }
                StandardEntry();
                EnterStateMachine("GhostHunter", "Enter Talk", "x");
                BeginCommodityUpdates();
                // The fog is stopped in Cleanup, not in Run, so it is removed however the
                // interaction ends.
                Target.FogEffectStart();
                AnimateSim("Talk Hit Ground");

                // If no spirit is made, mSpirit stays null and the talk goes on without one;
                // Cleanup checks for null before destroying it.
                if (SpiritMaker.MakeSpirit(null, false, out mSpirit, false))
                {
                    mSpirit.AddToWorld();
                    Vector3 targetPos = Target.Position;
                    // Places the spirit a third of the way from the urnstone toward the Sim. For
                    // example, urnstone x = 0 and Sim x = 3 gives spirit x = 1; z is handled the
                    // same way.
                    targetPos.x = targetPos.x + ((Actor.Position.x - targetPos.x) / 3f);
                    targetPos.z = targetPos.z + ((Actor.Position.z - targetPos.z) / 3f);
                    mSpirit.SetPosition(targetPos);
                    mSpirit.SetForward(Actor.ForwardVector);
                    // Binds the spirit to the state machine's "spirit" actor before
                    // SetSpiritEffectActors hooks its effects to the same machine.
                    this.SetActor("spirit", mSpirit);
                    mSpirit.SetSpiritEffectActors(mCurrentStateMachine);
                }
                AnimateSim("Talk");
                // Only a loop that runs its full random duration counts as success; an early exit
                // leaves the urnstone unappeased.
                bool isSuccess = DoTimedLoop((float)RandomUtil.GetInt(kAppeasingTimeMin, kAppeasingTimeMax), ExitReason.Default);
                if (isSuccess)
                {
                    // Once set, the Definition test hides this interaction on this urnstone.
                    Target.mHasBeenAppeased = true;
                }
                EndCommodityUpdates(isSuccess);
                AnimateSim("Exit Talk");
                StandardExit();
                return isSuccess;
            }

            /// <summary>
            /// Runs however Run ended. The fog and spirit exist only after StandardEntry, hence the
            /// guard.
            /// </summary>
            public override void Cleanup()
            {
                if (StandardEntryCalled)
                {
                    Target.FogEffectStop(VisualEffect.TransitionType.SoftTransition);
                    if (mSpirit != null)
                    {
                        mSpirit.StopIdleEffect(true);
                        mSpirit.Destroy();
                    }
                }
                base.Cleanup();
            }

            private sealed class Definition : InteractionDefinition<Sim, Urnstone, AppeaseGhost>
            {
                protected override bool Test(Sim a, Urnstone target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    Sims3.Gameplay.ActiveCareer.ActiveCareer career = a.OccupationAsActiveCareer;
                    // Offered only when the actor's active career has this exact GUID. The
                    // urnstone must also have no ghost, be outside, have no parent and not yet be
                    // appeased.
                    if (((career != null) && (career.CareerGuid == 18577542249709104L)) && ((target.MyGhost == null) && (target.IsOutside && (target.Parent == null) && !target.mHasBeenAppeased)))
                    {
                        return true;
                    }
                    return false;
                }
            }
        }

        private sealed class DEBUG_RiseFromGrave : ImmediateInteraction<Sim, Urnstone>
        {
            public static readonly InteractionDefinition Singleton = new Definition();
            protected override bool Run()
            {
                // The Test guarantees DeadSimsDescription is non-null here.
                SimDescription deadSimsDescription = Target.DeadSimsDescription;
                // Clears the death state and ghost flags, so the description becomes a living,
                // selectable Sim.
                deadSimsDescription.SetDeathStyle(SimDescription.DeathType.None, false);
                deadSimsDescription.IsGhost = false;
                deadSimsDescription.IsNeverSelectable = false;
                deadSimsDescription.ShowSocialsOnSim = true;

                // The spawn point is one unit along x from the urnstone; it is used only when no
                // Sim instance exists.
                Vector3 position = Target.Position;
                position.x += 1f;
                // An existing instance is turned back from ghost to Sim. Otherwise the description
                // rejoins its original household and is instantiated fresh.
                if (deadSimsDescription.CreatedSim != null)
                {
                    Target.GhostToSim(deadSimsDescription.CreatedSim, false, true);
                }
                else
                {
                    Target.OriginalHousehold.Add(deadSimsDescription);
                    deadSimsDescription.Instantiate(position);
                    // Aging is switched on unless IsEP11Bot is set.
                    if (!deadSimsDescription.IsEP11Bot)
                    {
                        deadSimsDescription.AgingEnabled = true;
                    }
                }

                // The urnstone is destroyed only once a Sim instance exists. If instantiation
                // produced none, the grave remains.
                if (deadSimsDescription.CreatedSim != null)
                {
                    Target.Destroy();
                }

                return true;
            }

            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, Urnstone, DEBUG_RiseFromGrave>
            {
                protected override string GetInteractionName(Sim a, Urnstone target, InteractionObjectPair interaction)
                {
                    return "DEBUG - Resurrect";
                }

                protected override bool Test(Sim a, Urnstone target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return target.DeadSimsDescription != null;
                }
            }
        }

        private sealed class DEBUG_SpawnGhost : ImmediateInteraction<Sim, Urnstone>
        {
            public static readonly InteractionDefinition Singleton = new Definition();
            protected override bool Run()
            {
                Target.GhostSpawn(false);
                return true;
            }

            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, Urnstone, DEBUG_SpawnGhost>
            {
                protected override string GetInteractionName(Sim a, Urnstone target, InteractionObjectPair interaction)
                {
                    return "DEBUG - Spawn Ghost";
                }

                protected override bool Test(Sim a, Urnstone target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Hidden once the urnstone has a ghost, so a second ghost can't be spawned for
                    // the same grave.
                    return ((target.DeadSimsDescription != null) && (target.MyGhost == null));
                }
            }
        }

        private sealed class DEBUG_CreatePlayableGhost : ImmediateInteraction<Sim, Urnstone>
        {
            public static readonly InteractionDefinition Singleton = new Definition();
            protected override bool Run()
            {
                Vector3 position = Target.Position;
                position.x += 1f;
                // Uses the same one-unit x offset as the resurrect command. The result of
                // GhostToPlayableGhost becomes the interaction's result.
                return Target.GhostToPlayableGhost(Actor.Household, position);
            }

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Urnstone, DEBUG_CreatePlayableGhost>
            {
                protected override string GetInteractionName(Sim a, Urnstone target, InteractionObjectPair interaction)
                {
                    return "DEBUG: Create Playable Ghost";
                }

                protected override bool Test(Sim a, Urnstone target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return ((target.DeadSimsDescription != null) && (target.MyGhost == null));
                }
            }
        }

        private sealed class DEBUG_WorldBuilderDeath : ImmediateInteraction<Sim, Urnstone>
        {
            public static readonly InteractionDefinition Singleton = new Definition();
            protected override bool Run()
            {
                // The actor is the one who dies here; the urnstone only provides the grave.
                SimDescription deadSimsDescription = Actor.SimDescription;

                // The selectable-death event is sent while the Sim still counts as selectable,
                // before IsNeverSelectable is set below.
                if (Actor.IsSelectable)
                {
                    EventTracker.SendEvent(new SimDescriptionEvent(EventTypeId.kSelectableSimDied, deadSimsDescription));
                }

                Definition definition = InteractionDefinition as Definition;
                // The component receives this urnstone's ObjectId and the chosen death type. The
                // ClaimedGrave checks in this Definition's Test and in
                // TryGetGhostThatClaimsTheUrnstone match on that id.
                Actor.AddComponent<WorldBuilderDeathComponent>(new object[] { Target.ObjectId, definition.death });

                // Moves control to another Sim. If the plumb bob still points at this actor,
                // selection is cleared.
                if (Actor.IsActiveSim)
                {
                    LotManager.SelectNextSim(false);
                    if (PlumbBob.SelectedActor == Actor)
                    {
                        PlumbBob.ForceSelectActor(null);
                    }
                }

                // Takes the Sim out of the world and stops its autonomy, queued interactions and
                // buffs. After that it no longer acts while dead.
                Actor.RemoveFromWorld();
                Actor.SimDescription.IsNeverSelectable = true;
                Actor.Autonomy.IncrementAutonomyDisabled();
                Actor.InteractionQueue.CancelAllInteractions();
                Actor.BuffManager.RemoveAllElements();
                // Pets leave their household and are added to the NPC household before the death
                // is finalized.
                if (Actor.IsPet)
                {
                    Actor.Household.RemoveSim(Actor);
                    Household.NpcHousehold.Add(deadSimsDescription);
                }

                FinalizeSimDeath(deadSimsDescription, null);
                return true;
            }

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Urnstone, DEBUG_WorldBuilderDeath>
            {
                /// <summary>
                /// The parameterless constructor backs the Singleton, whose MenuPath stays null.
                /// AddInteractions builds the concrete per-death-type entries with the
                /// three-argument constructor.
                /// </summary>
                public string MenuText = string.Empty;
                public string[] MenuPath;
                public SimDescription.DeathType death;

                public Definition()
                {
                }

                public Definition(string text, string path, SimDescription.DeathType deathType)
                {
                    MenuText = text;
                    MenuPath = new string[] { path };
                    death = deathType;
                }

                public override string[] GetPath(bool isFemale)
                {
                    return MenuPath;
                }

                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Urnstone target, List<InteractionObjectPair> results)
                {
                    // Every generated entry shares this single submenu label.
                    string path = "Death By Word Builder...";
                    if (actor.IsHuman)
                    {
                        // Humans get one entry for each DeathType except None and the two pet
                        // old-age types. Each entry is labelled with the enum name.
                        foreach (SimDescription.DeathType type in Enum.GetValues(typeof(SimDescription.DeathType)))
                        {
                            switch (type)
                            {
                                case SimDescription.DeathType.None:
                                case SimDescription.DeathType.PetOldAgeGood:
                                case SimDescription.DeathType.PetOldAgeBad:
                                    break;

                                default:
                                    results.Add(new InteractionObjectPair(new Definition(type.ToString(), path, type), iop.Target));
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // Non-human actors get exactly the two pet old-age deaths.
                        results.Add(new InteractionObjectPair(new Definition(SimDescription.DeathType.PetOldAgeGood.ToString(), path, SimDescription.DeathType.PetOldAgeGood), iop.Target));
                        results.Add(new InteractionObjectPair(new Definition(SimDescription.DeathType.PetOldAgeBad.ToString(), path, SimDescription.DeathType.PetOldAgeBad), iop.Target));
                    }
                }

                protected override string GetInteractionName(Sim a, Urnstone target, InteractionObjectPair interaction)
                {
                    return MenuText;
                }

                protected override bool Test(Sim a, Urnstone target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Copies the query results into a list before scanning. Any Sim whose
                    // component already claims this urnstone hides the interaction, so a grave
                    // takes only one claim at a time.
                    List<Sim> objects = new List<Sim>(Queries.GetObjects<Sim>());
                    foreach (Sim current in objects)
                    {
                        WorldBuilderDeathComponent component = current.WorldBuilderDeath;
                        if ((component != null) && (component.ClaimedGrave == target.ObjectId))
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }
        }

        /// <summary>
        /// Both subclasses locate the claiming Sim the same way. Each adds only CustomTest, which
        /// decides visibility, and CustomRun, which acts on that Sim.
        /// </summary>
        internal abstract class SummonUnsummonBase : ImmediateInteraction<Sim, Urnstone>
        {
            internal abstract class SummonUnsummonBaseDefinition<TInteraction> : ActorlessInteractionDefinition<Sim, Urnstone, TInteraction> where TInteraction : InteractionInstance, IImmediateInteraction, new()
            {
                /// <summary>
                /// The ghost's name is passed as the format argument. It is empty when no claiming
                /// Sim is found.
                /// </summary>
                protected override string GetInteractionName(Sim actor, Urnstone target, InteractionObjectPair iop)
                {
                    Sim ghost;
                    string failureMessage;
                    string name = string.Empty;
                    if (TryGetGhostThatClaimsTheUrnstone(target, out ghost, out failureMessage))
                    {
                        name = ghost.Name;
                    }
                    return SummonUnsummonBase.LocalizeString(NameKey, name);
                }

                protected abstract string NameKey
                {
                    get;
                }

                protected override bool Test(Sim a, Urnstone target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    Sim ghost;
                    string failureMessage;
                    if (TryGetGhostThatClaimsTheUrnstone(target, out ghost, out failureMessage))
                    {
                        return CustomTest(ghost);
                    }
                    // When no claimant is found, the interaction is greyed out with the lookup's
                    // failure message instead of hidden silently.
                    greyedOutTooltipCallback = CreateTooltipCallback(failureMessage);
                    return false;
                }

                protected abstract bool CustomTest(Sim ghost);
            }

            /// <summary>
            /// The lookup is repeated at run time, and Run returns false if no Sim claims the
            /// urnstone any longer.
            /// </summary>
            protected override bool Run()
            {
                Sim ghost;
                string failureMessage;
                if (!TryGetGhostThatClaimsTheUrnstone(Target, out ghost, out failureMessage))
                {
                    return false;
                }

                return CustomRun(ghost);
            }

            private static string LocalizeString(string key, params object[] parameters)
            {
                return Localization.LocalizeString("Gameplay/Objects/Urnstone/Summon:" + key, parameters);
            }

            /// <summary>
            /// Scans LotManager.Actors and returns the first Sim whose WorldBuilderDeath component
            /// claims this urnstone's id. There are two failure messages: one for a null actor list
            /// and one for no match.
            /// </summary>
            private static bool TryGetGhostThatClaimsTheUrnstone(Urnstone target, out Sim ghost, out string failureMessage)
            {
                ghost = null;
                failureMessage = null;

                IList<Sim> sims = LotManager.Actors;
                if (sims == null)
                {
                    failureMessage = LocalizeString("NoSims", new object[0]);
                    return false;
                }

                foreach (Sim sim in sims)
                {
                    WorldBuilderDeathComponent componentOrSecondary = sim.WorldBuilderDeath;
                    if (componentOrSecondary != null)
                    {
                        if (componentOrSecondary.ClaimedGrave == target.ObjectId)
                        {
                            ghost = sim;
                            return true;
                        }
                    }
                }

                failureMessage = LocalizeString("NoMatchingUrnstoneId", new object[0]);
                return false;
            }

            protected abstract bool CustomRun(Sim ghost);
        }

        internal sealed class Summon : SummonUnsummonBase
        {
            public static readonly InteractionDefinition Singleton = new SummonDefinition();

            protected override bool CustomRun(Sim ghost)
            {
                // The ghost is added to the world before a spot is searched for around the
                // urnstone.
                ghost.AddToWorld();
                World.FindGoodLocationParams parameters = new World.FindGoodLocationParams(Target.Position);
                Vector3 vector;
                Vector3 forward;
                if (GlobalFunctions.FindGoodLocation(ghost, parameters, out vector, out forward))
                {
                    ghost.SetPosition(vector);
                    ghost.SetForward(forward);
                    return true;
                }

                // When no spot is found, a debug-alert notification is shown and the interaction
                // fails.
                StyledNotification.Format format = new StyledNotification.Format(Urnstone.LocalizeString("FailedFgl", new object[0]), StyledNotification.NotificationStyle.kDebugAlert);
                StyledNotification.Show(format);
                return false;
            }

            [DoesntRequireTuning]
            internal sealed class SummonDefinition : SummonUnsummonBaseDefinition<Summon>
            {
                protected override bool CustomTest(Sim ghost)
                {
                    // Offered only while the ghost is out of the world. Unsummon tests the
                    // opposite, so at most one of the two is offered at a time.
                    return !ghost.InWorld;
                }

                protected override string NameKey
                {
                    get { return "Summon"; }
                }
            }
        }

        internal sealed class Unsummon : SummonUnsummonBase
        {
            public static readonly InteractionDefinition Singleton = new UnsummonDefinition();

            protected override bool CustomRun(Sim ghost)
            {
                ghost.RemoveFromWorld();
                return true;
            }

            [DoesntRequireTuning]
            private sealed class UnsummonDefinition : SummonUnsummonBaseDefinition<Unsummon>
            {
                protected override bool CustomTest(Sim ghost)
                {
                    return ghost.InWorld;
                }

                protected override string NameKey
                {
                    get { return "Unsummon"; }
                }
            }
        }

        private sealed class ToggleTombRoomBehavior : ImmediateInteraction<IActor, Urnstone>
        {
            public static readonly InteractionDefinition Singleton = new Definition();
            protected override bool Run()
            {
                // Flips the flag and redraws at once, so the tomb-room look changes immediately.
                Target.mAlwaysTombstoneInTombRoom = !Target.mAlwaysTombstoneInTombRoom;
                Target.UpdateVisualStates();
                return true;
            }

            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<IActor, Urnstone, ToggleTombRoomBehavior>
            {
                protected override string GetInteractionName(IActor actor, Urnstone target, InteractionObjectPair iop)
                {
                    // The label shows the value the toggle would set: False while the flag is
                    // true, and True while it is false.
                    string value = (target.mAlwaysTombstoneInTombRoom) ? Localization.LocalizeString("Gameplay/Objects/Unrstone:False", new object[0]) : Localization.LocalizeString("Gameplay/Objects/Unrstone:True", new object[0]);
                    return Localization.LocalizeString("Gameplay/Objects/Unrstone:SetTombRoomBehavior", new object[0]) + ": " + value;
                }

                protected override bool Test(IActor a, Urnstone target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Shown only for urnstones inside a tomb room.
                    return Sims3.Gameplay.Controllers.TombRoomManager.IsObjectInATombRoom(target);
                }
            }
        }

        private sealed class OverrideTombstonePlaque : ImmediateInteraction<IActor, Urnstone>
        {
            public static readonly InteractionDefinition Singleton = new Definition();
            protected override bool Run()
            {
                Definition definition = InteractionDefinition as Definition;
                // Stores the chosen death type as the plaque override, then redraws. PlaqueType
                // comes from the generated Definition chosen in the menu.
                Target.mPlaqueOverride = definition.PlaqueType;
                Target.UpdateVisualStates();
                return true;
            }

            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<IActor, Urnstone, OverrideTombstonePlaque>
            {
                public string[] MenuPath;
                public string MenuText = string.Empty;
                public SimDescription.DeathType PlaqueType;

                public Definition()
                {
                }

                public Definition(string text, string[] path, SimDescription.DeathType plaqueType)
                {
                    MenuText = text;
                    MenuPath = path;
                    PlaqueType = plaqueType;
                }

                public override string[] GetPath(bool isFemale)
                {
                    return MenuPath;
                }

                protected override void AddInteractions(InteractionObjectPair iop, IActor actor, Urnstone target, List<InteractionObjectPair> results)
                {
                    // Adds one entry per DeathType except None, all under one localized submenu.
                    // Each is labelled by DeathTypeToLocalizedString.
                    foreach (SimDescription.DeathType type in Enum.GetValues(typeof(SimDescription.DeathType)))
                    {
                        if (type != SimDescription.DeathType.None)
                        {
                            string deathTypeText = DeathTypeToLocalizedString(type);
                            results.Add(new InteractionObjectPair( new Definition(deathTypeText, new string[] { Localization.LocalizeString("Gameplay/Objects/Unrstone:OverridePlaque", new object[0]) }, type), target));
                        }
                    }
                }

                public override string GetInteractionName(ref InteractionInstanceParameters parameters)
                {
                    return MenuText;
                }

                protected override bool Test(IActor a, Urnstone target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }
    }
}

/*
 * Handles the ghost lifecycle of a grave object. It spawns the dead Sim the grave holds as a
 * temporary NPC ghost, dresses any ghost with death-specific motives, effects and engine ghost
 * state, and turns ghosts back into living Sims or into playable ghosts. GhostSpawn instantiates
 * the stored description, runs GhostSetup, places the ghost, fades it in and, for non-angry
 * ghosts, schedules a return-to-grave alarm; AlarmCallbackReturnToGrave queues the walk back. The
 * urnstone, not the ghost, holds the death visual effect handles, so GhostSetup clears them before
 * creating new ones, and GhostCleanup and GhostTurnDeathEffectOff stop and dispose them.
 * GhostToSim and GhostToPlayableGhost undo or extend GhostSetup and then settle the Sim's
 * household. UpdateVisualStates and the future-light helpers keep the object's look in step with
 * where it sits.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Locations;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Rewards;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.WorldBuilderUtil;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.GameEntry;
using Sims3.UI.Hud;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Scuba;
using Sims3.Gameplay.PetSystems;
using System;
using System.Collections.Generic;
using Responder = Sims3.Gameplay.UI.Responder;

namespace Sims3.Gameplay.Objects
{
    public abstract partial class Urnstone : GameObject, IGraveyardObject, IUrnstone, GameObject.IDoNotDuplicateOnClone, ICanHasTombObjectComponent, IHasWorldBuilderData, Sim.GiveGift.IGiveGiftCustomTest, INonPurgeableFromNPCInventory
    {
        /// <summary>
        /// Pushes ReturnToGrave on MyGhost at MaxDeath priority with AddNext, so it runs ahead of
        /// anything already queued. Ghosts that carry the BeAngryGhost motive are left alone, which
        /// matches GhostSpawn never setting a return alarm for angry ghosts. A ghost with no
        /// Motives object counts as not angry. Nothing happens when MyGhost is null.
        /// </summary>
        public void AlarmCallbackReturnToGrave()
        {
            if (MyGhost != null)
            {
                if (MyGhost.Motives == null || !MyGhost.Motives.HasMotive(CommodityKind.BeAngryGhost))
                {
                    InteractionInstance instance2 = ReturnToGrave.Singleton.CreateInstance(this, MyGhost, new InteractionPriority(InteractionPriorityLevel.MaxDeath), true, false);
                    MyGhost.InteractionQueue.AddNext(instance2);
                }
            }
        }

        private void StartFutureVFX()
        {
            // The null check makes repeated calls harmless: only one holo light is parented to the
            // object, and StopFutureVFX must run before a new one can be made.
            if (mFutureLightEffect == null)
            {
                mFutureLightEffect = VisualEffect.Create("ep11HoloGraveLight_main");
                mFutureLightEffect.ParentTo(this, (Slot)831137836u);
                mFutureLightEffect.Start();
            }
        }

        /// <summary>
        /// The default stop uses a soft transition; callers that need the light gone at once pass
        /// their own TransitionType to the other overload.
        /// </summary>
        private void StopFutureVFX()
        {
            StopFutureVFX(VisualEffect.TransitionType.SoftTransition);
        }

        private void StopFutureVFX(VisualEffect.TransitionType transitionType)
        {
            if (mFutureLightEffect != null)
            {
                // Stop, dispose and null, in that order. Clearing the field is what lets
                // StartFutureVFX create a fresh effect later, and calling this with no light
                // present does nothing.
                mFutureLightEffect.Stop(transitionType);
                mFutureLightEffect.Dispose();
                mFutureLightEffect = null;
            }
        }

        private void UpdateVisualStates()
        {
            // Both ways to the tombstone form need Parent to be null: either the object is in a
            // tomb room with mAlwaysTombstoneInTombRoom set, or it is outdoors. Anything parented,
            // or indoors outside such a room, shows as an urn.
            if ((TombRoomManager.IsObjectInATombRoom(this) && mAlwaysTombstoneInTombRoom && (Parent == null)) || (IsOutside && (Parent == null)))
            {
                // Each branch disables the other footprint before enabling its own, so only one
                // shape is active. The tombstone takes its material from UpdateMaterialState,
                // while the urn is forced to "default".
                UpdateMaterialState();
                SetGeometryState("tombstone");
                DisableFootprint("urn_ftpShape");
                EnableFootprint("tombstone_ftpShape");
            }
            else
            {
                SetMaterial("default");
                SetGeometryState("urn");
                DisableFootprint("tombstone_ftpShape");
                EnableFootprint("urn_ftpShape");
            }
        }
        /// <summary>
        /// Spawns at the grave's own position and lot and is never angry; the next overload picks
        /// the duration from the burial-ground flag.
        /// </summary>
        public bool GhostSpawn(bool creatingForBurialGround)
        {
            return GhostSpawn(creatingForBurialGround, Position, LotCurrent, false);
        }

        public bool GhostSpawn(bool creatingForBurialGround, Vector3 position, Lot lot, bool isAngry)
        {
            // Burial-ground ghosts get kGhostBurialGroundDurationHours and others get
            // kGhostSpawnDuration. The duration is used only for the return alarm.
            return GhostSpawn(creatingForBurialGround, position, lot, isAngry, creatingForBurialGround ? kGhostBurialGroundDurationHours : kGhostSpawnDuration);
        }

        public bool GhostSpawn(bool creatingForBurialGround, Vector3 position, Lot lot, bool isAngry, float spawnDuration)
        {
            // Returns false with no side effects when no dead Sim is stored or when the ghost cap
            // is reached.
            if (DeadSimsDescription != null)
            {
                // The kGhostMaxGhostsInWorld cap counts only non-playable visible ghosts, and
                // burial-ground and angry spawns bypass it. Example: with a cap of 3 and three NPC
                // ghosts visible, a normal spawn fails but an angry one still goes ahead.
                if ((creatingForBurialGround || isAngry) || (GhostsInWorld(true) < kGhostMaxGhostsInWorld))
                {
                    // The description joins the NPC household before Instantiate, so the new Sim
                    // is created already belonging to it.
                    Household.NpcHousehold.Add(DeadSimsDescription);
                    // The ghost is created at the origin with zero opacity, so it stays invisible
                    // until PlaceAtGoodLocation moves it and FadeIn reveals it.
                    Sim ghost = DeadSimsDescription.Instantiate(Vector3.Zero);
                    ghost.SetOpacity(0f, 0f);
                    if (creatingForBurialGround)
                    {
                        // Burial-ground ghosts get a Shoo interaction and lose meta autonomy.
                        ghost.AddInteraction(new NotAutonomousForSelectableSims("Shoo", new string[0], null, false));
                        ghost.Autonomy.AllowedToRunMetaAutonomy = false;
                    }
                    ActiveTopic.AddToSim(ghost, "Ghost");
                    GhostSetup(ghost, true, isAngry);
                    // The ghost greets on the lot argument, which can differ from the grave's own
                    // lot.
                    ghost.GreetSimOnLot(lot);
                    // The appear sting is keyed to the urnstone's own lot and object, not to the
                    // lot argument, and is skipped on the world lot.
                    if (!LotCurrent.IsWorldLot)
                    {
                        Audio.StartObjectSound(ObjectId, "sting_ghost_appear", false);
                    }
                    // If placement fails, GhostCleanup runs with modifyHousehold true, which takes
                    // the ghost out of the NPC household it just joined. The ghost is then
                    // destroyed, and no alarm is created.
                    if (!GlobalFunctions.PlaceAtGoodLocation(ghost, new World.FindGoodLocationParams(position), false))
                    {
                        GhostCleanup(ghost, true);
                        ghost.Destroy();
                        return false;
                    }
                    ghost.FadeIn();
                    // Angry ghosts get no return alarm, so nothing here sends them back to the
                    // grave.
                    if (!isAngry)
                    {
                        CreateAlarmReturnToGrave(creatingForBurialGround, spawnDuration);
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sets up a ghost without the angry flag, so any reaction broadcaster it adds uses
        /// OnReactToGhost.
        /// </summary>
        public void GhostSetup(Sim ghost, bool addReactionBroadcast)
        {
            GhostSetup(ghost, addReactionBroadcast, false);
        }

        public void GhostSetup(Sim ghost, bool addReactionBroadcast, bool isAngry)
        {
            // A naked ghost is forced into its Everyday outfit before any effect is attached.
            if (ghost.CurrentOutfitCategory == OutfitCategories.Naked)
            {
                ghost.SwitchToOutfitWithoutSpin(Sim.ClothesChangeReason.Force, OutfitCategories.Everyday);
            }
            // Death effects and motive changes apply only to ChildOrAbove descriptions. Younger
            // ghosts skip straight to the occult, ghost-state and walk-style steps.
            if (ghost.SimDescription.ChildOrAbove)
            {
                // Only the Freeze case sets this, so that the Temperature reset after the switch
                // does not overwrite the cold value.
                bool suppressTemperatureEffect = false;
                // mDeathEffect is a single field on the urnstone, so any effect left from an
                // earlier setup is stopped and disposed first. Without this, the new assignment
                // would drop the old handle while its effect is still running.
                GhostTurnDeathEffectOff(VisualEffect.TransitionType.Instant);
                switch (ghost.SimDescription.DeathStyle)
                {
                    // Fire-type deaths share smoke at Spine2 and a Hygiene value of -80; children
                    // and adults get different effect names.
                    case SimDescription.DeathType.Burn:
                    case SimDescription.DeathType.Meteor:
                    case SimDescription.DeathType.Jetpack:
                        if (ghost.SimDescription.Child)
                        {
                            mDeathEffect = VisualEffect.Create("ghostBurnSmokeChild");
                        }
                        else
                        {
                            mDeathEffect = VisualEffect.Create("ghostBurnSmokeAdult");
                        }
                        mDeathEffect.ParentTo(ghost, Sim.FXJoints.Spine2);
                        mDeathEffect.Start();
                        ghost.Motives.SetValue(CommodityKind.Hygiene, -80f);
                        break;

                    // Water deaths attach drips at the pelvis and change no motive.
                    case SimDescription.DeathType.Drown:
                    case SimDescription.DeathType.WateryGrave:
                        if (ghost.SimDescription.Child)
                        {
                            mDeathEffect = VisualEffect.Create("ghostDrownDripsChild");
                        }
                        else
                        {
                            mDeathEffect = VisualEffect.Create("ghostDrownDripsAdult");
                        }
                        mDeathEffect.ParentTo(ghost, Sim.FXJoints.Pelvis);
                        mDeathEffect.Start();
                        break;

                    case SimDescription.DeathType.Electrocution:
                        TurnOnGhostElectrocutionEffects(ghost);
                        break;

                    // Old age is the only case here that lowers Fun.
                    case SimDescription.DeathType.OldAge:
                        mDeathEffect = VisualEffect.Create("ghostOldAge");
                        mDeathEffect.ParentTo(ghost, Sim.FXJoints.Pelvis);
                        mDeathEffect.Start();
                        ghost.Motives.SetValue(CommodityKind.Fun, -80f);
                        break;

                    // Starve and Thirst both call SetBodyShape(-1, 0) before setting their motive.
                    // Only Thirst also adds an effect.
                    case SimDescription.DeathType.Starve:
                        ghost.SimDescription.SetBodyShape(-1f, 0f);
                        ghost.Motives.SetValue(CommodityKind.Hunger, -80f);
                        break;

                    case SimDescription.DeathType.MummyCurse:
                        TurnOnGhostMummysCurseEffects(ghost);
                        break;

                    case SimDescription.DeathType.Thirst:
                        ghost.SimDescription.SetBodyShape(-1f, 0f);
                        ghost.Motives.SetValue(CommodityKind.VampireThirst, -50f);
                        mDeathEffect = VisualEffect.Create("ep3GhostVampire");
                        mDeathEffect.ParentTo(ghost, Sim.FXJoints.Spine2);
                        mDeathEffect.Start();
                        break;

                    // Pet old age picks an effect by species. Any other species leaves
                    // mDeathEffect null, because GhostTurnDeathEffectOff already cleared it, so
                    // the null check guards the parenting.
                    case SimDescription.DeathType.PetOldAgeGood:
                    case SimDescription.DeathType.PetOldAgeBad:
                        switch (ghost.SimDescription.Species)
                        {
                            case CASAgeGenderFlags.Horse:
                                mDeathEffect = VisualEffect.Create("ep5GhostHorse");
                                break;

                            case CASAgeGenderFlags.Dog:
                                mDeathEffect = VisualEffect.Create("ep5GhostDog");
                                break;

                            case CASAgeGenderFlags.Cat:
                            case CASAgeGenderFlags.LittleDog:
                                mDeathEffect = VisualEffect.Create("ep5GhostSmPet");
                                break;
                        }
                        if (mDeathEffect != null)
                        {
                            mDeathEffect.ParentTo(ghost, Sim.FXJoints.Spine2);
                            mDeathEffect.Start();
                        }
                        break;

                    // Transmuted, HauntingCurse and Ranting all go through TurnOnComplexEffects.
                    case SimDescription.DeathType.Transmuted:
                    case SimDescription.DeathType.HauntingCurse:
                        TurnOnComplexEffects(ghost);
                        break;

                    case SimDescription.DeathType.JellyBeanDeath:
                        mDeathEffect = VisualEffect.Create("ep7GhostJellyBean_ghost");
                        mDeathEffect.ParentTo(ghost, Sim.FXJoints.Spine0);
                        mDeathEffect.Start();
                        break;

                    // Freeze sets Temperature to -80 and takes its breath effect from
                    // SimTemperature already parented and started, so no ParentTo or Start
                    // follows.
                    case SimDescription.DeathType.Freeze:
                        ghost.Motives.SetValue(CommodityKind.Temperature, -80f);
                        mDeathEffect = SimTemperature.GetParentedAndStartedColdBreathVisualEffectForSim(ghost);
                        suppressTemperatureEffect = true;
                        break;

                    case SimDescription.DeathType.BluntForceTrauma:
                        mDeathEffect = VisualEffect.Create("ep9GhostMurphyBed_ghost");
                        mDeathEffect.ParentTo(ghost, Sim.FXJoints.Spine2);
                        mDeathEffect.Start();
                        break;

                    case SimDescription.DeathType.Ranting:
                        TurnOnComplexEffects(ghost);
                        break;

                    case SimDescription.DeathType.Shark:
                    case SimDescription.DeathType.ScubaDrown:
                        mDeathEffect = VisualEffect.Create("ep10ScubaGhostBubbles");
                        mDeathEffect.ParentTo(ghost, Sim.FXJoints.Mouth);
                        mDeathEffect.Start();
                        break;

                    // Dehydration only sets MermaidDermalHydration to -80 and attaches no effect.
                    // Death types not listed in this switch get neither an effect nor a motive
                    // change.
                    case SimDescription.DeathType.MermaidDehydrated:
                        ghost.Motives.SetValue(CommodityKind.MermaidDermalHydration, -80f);
                        break;
                }
                // Every ChildOrAbove ghost other than a frozen one has Temperature reset to 0.
                if (!suppressTemperatureEffect)
                {
                    ghost.Motives.SetValue(CommodityKind.Temperature, 0f);
                }
            }
            // Fairy ghosts are granted wings; GhostToSim repeats this step.
            if (ghost.SimDescription.OccultManager != null)
            {
                OccultFairy fairy = ghost.SimDescription.OccultManager.GetOccultType(OccultTypes.Fairy) as OccultFairy;
                if (fairy != null)
                {
                    fairy.GrantWings();
                }
            }
            // Ghost supernatural data is added only when the description has none or its occult
            // type is None. A Sim with another occult keeps its data and gets no CASGhostData
            // death style.
            if ((ghost.SimDescription.SupernaturalData == null) || (ghost.SimDescription.SupernaturalData.OccultType == OccultTypes.None))
            {
                ghost.SimDescription.AddSupernaturalData(OccultTypes.Ghost);
                CASGhostData supernaturalData = ghost.SimDescription.SupernaturalData as CASGhostData;
                if (supernaturalData != null)
                {
                    supernaturalData.DeathStyle = ghost.SimDescription.DeathStyle;
                }
            }
            // The engine ghost state is the DeathStyle value cast to uint, paired with the
            // age/gender/species flags. IsEP11Bot descriptions get the fixed state 0x17 instead.
            // GhostToSim passes 0 to clear it.
            if (!ghost.SimDescription.IsEP11Bot)
            {
                uint defaultStateForDeathType = (uint)ghost.SimDescription.DeathStyle;
                World.ObjectSetGhostState(ghost.ObjectId, defaultStateForDeathType, (uint)ghost.SimDescription.AgeGenderSpecies);
            }
            else
            {
                World.ObjectSetGhostState(ghost.ObjectId, 0x17, (uint)ghost.SimDescription.AgeGenderSpecies);
            }
            // Creates the BeGhostly motive, which GhostToSim later removes.
            ghost.Autonomy.Motives.CreateMotive(ghost, ghost.Autonomy.InteractionScorer, CommodityKind.BeGhostly);
            ghost.SimDescription.IsGhost = true;
            // Frankenstein descriptions keep their own walk style. The check for an existing
            // request stops GhostWalk being requested twice when setup runs again on the same Sim.
            if (!ghost.SimDescription.IsFrankenstein && !ghost.SimRoutingComponent.IsWalkStyleRequested(Sim.WalkStyle.GhostWalk))
            {
                ghost.RequestWalkStyle(Sim.WalkStyle.GhostWalk);
            }
            // A broadcaster is created only when asked for and none exists, so repeated setup
            // never stacks broadcasters. Angry ghosts send reactions to
            // GhostHunter.GhostHunterJob.OnPanicStart; others use OnReactToGhost.
            // SimsReactedToGhost starts as a new empty list, which GhostCleanup later nulls.
            if (addReactionBroadcast && (ghost.GhostReactionBroadcast == null))
            {
                if (isAngry)
                {
                    ghost.GhostReactionBroadcast = new ReactionBroadcaster(ghost, ReactToGhostBroadcastParams, new ReactionBroadcaster.BroadcastCallback(GhostHunter.GhostHunterJob.OnPanicStart), null);
                }
                else
                {
                    ghost.GhostReactionBroadcast = new ReactionBroadcaster(ghost, ReactToGhostBroadcastParams, new ReactionBroadcaster.BroadcastCallback(OnReactToGhost), null);
                }
                ghost.SimsReactedToGhost = new List<Sim>();
            }
        }
        /// <summary>
        /// This is the broadcast callback for non-angry ghosts. Sims that are scuba diving or
        /// swimming in a pool are skipped. Others get a hidden GhostReaction aimed at the
        /// broadcasting ghost at High priority, added only if an equal entry is not already queued.
        /// </summary>
        private static void OnReactToGhost(Sim actor, ReactionBroadcaster broadcaster)
        {
            if (!(actor.Posture is ScubaDiving) && !(actor.Posture is SwimmingInPool))
            {
                InteractionInstance entry = Sim.GhostReaction.Singleton.CreateInstance(broadcaster.BroadcastingObject, actor, new InteractionPriority(InteractionPriorityLevel.High), false, true);
                entry.Hidden = true;
                actor.InteractionQueue.AddAfterCheckingForDuplicates(entry);
            }
        }

        /// <summary>
        /// Counts Sims in Sim.VisibleActors that have IsGhost set, optionally skipping playable
        /// ghosts; returns 0 when the list is null. Example: four visible ghosts, one of them
        /// playable, give 4 with false and 3 with true. GhostSpawn passes true for its cap.
        /// </summary>
        public int GhostsInWorld(bool excludePlayableGhosts)
        {
            if (Sim.VisibleActors == null)
            {
                return 0;
            }
            int num = 0;
            foreach (Sim sim in Sim.VisibleActors)
            {
                if (excludePlayableGhosts && sim.SimDescription.IsPlayableGhost)
                {
                    continue;
                }
                if (sim.SimDescription.IsGhost)
                {
                    num++;
                }
            }
            return num;
        }

        /// <summary>
        /// Reverses GhostSetup and returns the ghost to life. bResetAge restarts the aging stage,
        /// and modifyHousehold decides whether the Sim leaves its current household and is rehomed.
        /// The grave is destroyed near the end in every case.
        /// </summary>
        public void GhostToSim(Sim sim, bool bResetAge, bool modifyHousehold)
        {
            SimDescription simDescription = sim.SimDescription;
            RemoveMourningRelatedBuffs(sim);
            simDescription.IsGhost = false;
            // State 0 clears the engine ghost look that GhostSetup applied.
            World.ObjectSetGhostState(sim.ObjectId, 0, (uint)simDescription.AgeGenderSpecies);
            sim.Autonomy.Motives.RemoveMotive(CommodityKind.BeGhostly);
            simDescription.SetDeathStyle(SimDescription.DeathType.None, false);
            simDescription.ShowSocialsOnSim = true;
            simDescription.IsNeverSelectable = false;
            sim.Autonomy.AllowedToRunMetaAutonomy = true;
            if (!sim.SimDescription.IsFrankenstein)
            {
                sim.UnrequestWalkStyle(Sim.WalkStyle.GhostWalk);
            }
            // Disposing and nulling the death reaction broadcaster stops nearby Sims reacting to
            // the former ghost.
            if (sim.DeathReactionBroadcast != null)
            {
                sim.DeathReactionBroadcast.Dispose();
                sim.DeathReactionBroadcast = null;
            }
            // IsEP11Bot descriptions keep their aging settings untouched.
            if (!sim.SimDescription.IsEP11Bot)
            {
                simDescription.AgingEnabled = true;
                if (bResetAge)
                {
                    simDescription.AgingState.ResetAndExtendAgingStage(0f);
                }
            }
            // Cleanup runs before rehoming. With modifyHousehold true it calls RemoveSim on the
            // current household (bDestroyHousehold defaults to true), and only then do the
            // household additions below run.
            GhostCleanup(sim, modifyHousehold);
            if (modifyHousehold)
            {
                // Humans go back to OriginalHousehold when it can take them; otherwise a new
                // household named after their last name is created.
                if (sim.IsHuman)
                {
                    if ((OriginalHousehold != null) && OriginalHousehold.CanAddSimDescriptionToHousehold(simDescription))
                    {
                        OriginalHousehold.AddSim(sim);
                    }
                    else
                    {
                        Household household2 = Household.Create();
                        household2.SetName(simDescription.LastName);
                        household2.Add(simDescription);
                    }
                }
                else
                {
                    // For pets, flag stays true until some household takes the pet. If the active
                    // household can accept it, the player is asked. A refusal never reaches the
                    // original-household branch, because that branch sits in the else-if, so the
                    // pet goes to a pool. The original household is tried only when the active one
                    // can't accept and is a different household.
                    Household activeHousehold = Household.ActiveHousehold;
                    bool flag = true;
                    if ((activeHousehold != null) && activeHousehold.CanAddSimDescriptionToHousehold(simDescription))
                    {
                        if (AcceptCancelDialog.Show(LocalizeString(sim.IsFemale, "AddPetToHousehold", new object[] { sim })))
                        {
                            activeHousehold.AddSim(sim);
                            flag = false;
                        }
                    }
                    else if (((OriginalHousehold != null) && (activeHousehold != OriginalHousehold)) && OriginalHousehold.CanAddSimDescriptionToHousehold(simDescription))
                    {
                        OriginalHousehold.AddSim(sim);
                        flag = false;
                    }
                    if (flag)
                    {
                        // Unhoused pets go to a pool by species: horses to wild horses, both dog
                        // kinds to stray dogs, cats to stray cats. Any other species is added to
                        // no pool.
                        switch (simDescription.Species)
                        {
                            case CASAgeGenderFlags.Horse:
                                PetPoolManager.AddPet(PetPoolType.WildHorse, simDescription);
                                break;

                            case CASAgeGenderFlags.Dog:
                            case CASAgeGenderFlags.LittleDog:
                                PetPoolManager.AddPet(PetPoolType.StrayDog, simDescription);
                                break;

                            case CASAgeGenderFlags.Cat:
                                PetPoolManager.AddPet(PetPoolType.StrayCat, simDescription);
                                break;
                        }
                    }
                }
                // The Sim greets on the urnstone's LotCurrent, but only when the Sim's own lot is
                // residential.
                if (sim.LotCurrent.IsResidentialLot)
                {
                    sim.GreetSimOnLot(LotCurrent);
                }
                // Any Sim not in the active household is sent home at High priority.
                if (sim.Household != Household.ActiveHousehold)
                {
                    Sim.MakeSimGoHome(sim, false, new InteractionPriority(InteractionPriorityLevel.High));
                }
            }
            // This runs whether or not modifyHousehold was set. DestroyGrave comes after the
            // household steps that read OriginalHousehold.
            simDescription.PushAgingEnabledToAgingManager();
            simDescription.Contactable = true;
            DestroyGrave();
            if (sim.SimDescription.OccultManager != null)
            {
                OccultFairy fairy = sim.SimDescription.OccultManager.GetOccultType(OccultTypes.Fairy) as OccultFairy;
                if (fairy != null)
                {
                    fairy.GrantWings();
                }
            }
            // Ghost supernatural data is removed only when its type is Ghost. This mirrors
            // GhostSetup, which added it only when no other occult was present.
            if ((sim.SimDescription.SupernaturalData != null) && (sim.SimDescription.SupernaturalData.OccultType == OccultTypes.Ghost))
            {
                sim.SimDescription.RemoveSupernaturalData();
            }
            // Mood and appearance are refreshed only when a HudModel exists.
            HudModel hudModel = (HudModel)Responder.Instance.HudModel;
            if (hudModel != null)
            {
                sim.MoodManager.TriggerMoodChanged();
                hudModel.OnSimAppearanceChanged(sim.ObjectId);
            }
        }

        /// <summary>
        /// Makes the stored dead Sim a ghost member of newHousehold. Returns false with no changes
        /// when the household can't take a human, and true otherwise. The grave leaves the world
        /// and ends up in the ghost's inventory.
        /// </summary>
        public bool GhostToPlayableGhost(Household newHousehold, Vector3 ghostPosition)
        {
            if (!newHousehold.CanAddSpeciesToHousehold(CASAgeGenderFlags.Human))
            {
                return false;
            }
            // The description leaves any household it is in before joining the new one.
            if (DeadSimsDescription.Household != null)
            {
                DeadSimsDescription.Household.Remove(DeadSimsDescription);
            }
            newHousehold.Add(DeadSimsDescription);
            
            Sim ghost = null;
            // Reuses the Sim already in the world; otherwise instantiates one at ghostPosition.
            if (DeadSimsDescription.CreatedSim == null)
            {
                ghost = DeadSimsDescription.Instantiate(ghostPosition);
            }
            else
            {
                ghost = DeadSimsDescription.CreatedSim;
            }
            // A single Diploma, if one is found, is removed from the ghost's inventory.
            Diploma diploma = ghost.Inventory.Find<Diploma>();
            if (diploma != null)
            {
                ghost.Inventory.TryToRemove(diploma);
            }
            SimDescription simDescription = ghost.SimDescription;
            // GhostSetup runs with a reaction broadcaster. Mourning buffs are then removed and the
            // social, selectable, marriage and contact flags are turned on.
            GhostSetup(ghost, true);
            RemoveMourningRelatedBuffs(ghost);
            simDescription.ShowSocialsOnSim = true;
            simDescription.IsNeverSelectable = false;
            simDescription.Marryable = true;
            simDescription.Contactable = true;
            // Aging is enabled, its stage reset and the setting pushed to the aging manager,
            // except for IsEP11Bot descriptions.
            if (!simDescription.IsEP11Bot)
            {
                simDescription.AgingEnabled = true;
                simDescription.AgingState.ResetAndExtendAgingStage(0f);
                simDescription.PushAgingEnabledToAgingManager();
            }
            // The grave is taken out of the world and then carried in the ghost's own inventory.
            RemoveFromWorld();
            ghost.Inventory.TryToAdd(this);
            // Child and teen ghosts are assigned a school.
            if (simDescription.Child || simDescription.Teen)
            {
                simDescription.AssignSchool();
            }
            if (ghost.IsSelectable)
            {
                ghost.OnBecameSelectable();
            }
            return true;
        }

        /// <summary>
        /// Default path for a Sim that is not a CAS ghost.
        /// </summary>
        public static void SimToPlayableGhost(Sim ghost)
        {
            SimToPlayableGhost(ghost, false);
        }

        /// <summary>
        /// Makes a grave for an existing Sim and turns that Sim into a playable ghost carrying it.
        /// A null ghost, or a null grave from CreateGrave, means nothing happens. isCASGhost only
        /// chooses the CreateGrave overload that takes a trailing true.
        /// </summary>
        public static void SimToPlayableGhost(Sim ghost, bool isCASGhost)
        {
            if (ghost != null)
            {
                Urnstone urnstone = null;
                if (isCASGhost)
                {
                    urnstone = CreateGrave(ghost.SimDescription, false, false, true);
                }
                else
                {
                    urnstone = CreateGrave(ghost.SimDescription, false, false);
                }
                if (urnstone != null)
                {
                    // MinuteOfDeath is the current clock's whole minutes mod 60. Example: 1,000.7
                    // total minutes floors to 1000, and 1000 % 60 = 40.
                    int num = ((int)Math.Floor(SimClock.ConvertFromTicks(SimClock.CurrentTime().Ticks, TimeUnit.Minutes))) % 60;
                    urnstone.MinuteOfDeath = num;
                    // Setup adds a reaction broadcaster. The grave then goes into the ghost's
                    // inventory instead of the world, and aging is enabled except for IsEP11Bot
                    // descriptions.
                    urnstone.GhostSetup(ghost, true);
                    ghost.Inventory.TryToAdd(urnstone);
                    if (!ghost.SimDescription.IsEP11Bot)
                    {
                        ghost.SimDescription.AgingEnabled = true;
                        ghost.SimDescription.PushAgingEnabledToAgingManager();
                    }
                }
            }
        }

        /// <summary>
        /// Stops and disposes every effect handle the urnstone holds for ghosts: mDeathEffect,
        /// three mMummysCurse handles and fourteen mElectrocution handles, nulling each one. Null
        /// handles are skipped, so a repeat call, or a call before any effect exists, does nothing.
        /// GhostSetup calls it with Instant before adding effects, and GhostCleanup calls it after
        /// disposing the broadcaster.
        /// </summary>
        public void GhostTurnDeathEffectOff(VisualEffect.TransitionType transitionType)
        {
            if (mDeathEffect != null)
            {
                mDeathEffect.Stop(transitionType);
                mDeathEffect.Dispose();
                mDeathEffect = null;
            }
            if (mMummysCurseNeck != null)
            {
                mMummysCurseNeck.Stop(transitionType);
                mMummysCurseNeck.Dispose();
                mMummysCurseNeck = null;
            }
            if (mMummysCurseSpine != null)
            {
                mMummysCurseSpine.Stop(transitionType);
                mMummysCurseSpine.Dispose();
                mMummysCurseSpine = null;
            }
            if (mMummysCursePelvis != null)
            {
                mMummysCursePelvis.Stop(transitionType);
                mMummysCursePelvis.Dispose();
                mMummysCursePelvis = null;
            }
            if (mElectrocutionLeftBellyBack != null)
            {
                mElectrocutionLeftBellyBack.Stop(transitionType);
                mElectrocutionLeftBellyBack.Dispose();
                mElectrocutionLeftBellyBack = null;
            }
            if (mElectrocutionLeftBack != null)
            {
                mElectrocutionLeftBack.Stop(transitionType);
                mElectrocutionLeftBack.Dispose();
                mElectrocutionLeftBack = null;
            }
            if (mElectrocutionLeftBreast != null)
            {
                mElectrocutionLeftBreast.Stop(transitionType);
                mElectrocutionLeftBreast.Dispose();
                mElectrocutionLeftBreast = null;
            }
            if (mElectrocutionLeftBellyFront != null)
            {
                mElectrocutionLeftBellyFront.Stop(transitionType);
                mElectrocutionLeftBellyFront.Dispose();
                mElectrocutionLeftBellyFront = null;
            }
            if (mElectrocutionLeftBelly != null)
            {
                mElectrocutionLeftBelly.Stop(transitionType);
                mElectrocutionLeftBelly.Dispose();
                mElectrocutionLeftBelly = null;
            }
            if (mElectrocutionLeftBackLower != null)
            {
                mElectrocutionLeftBackLower.Stop(transitionType);
                mElectrocutionLeftBackLower.Dispose();
                mElectrocutionLeftBackLower = null;
            }
            if (mElectrocutionLeftTorsoSideBack != null)
            {
                mElectrocutionLeftTorsoSideBack.Stop(transitionType);
                mElectrocutionLeftTorsoSideBack.Dispose();
                mElectrocutionLeftTorsoSideBack = null;
            }
            if (mElectrocutionRightBellyBack != null)
            {
                mElectrocutionRightBellyBack.Stop(transitionType);
                mElectrocutionRightBellyBack.Dispose();
                mElectrocutionRightBellyBack = null;
            }
            if (mElectrocutionRightBack != null)
            {
                mElectrocutionRightBack.Stop(transitionType);
                mElectrocutionRightBack.Dispose();
                mElectrocutionRightBack = null;
            }
            if (mElectrocutionRightBreast != null)
            {
                mElectrocutionRightBreast.Stop(transitionType);
                mElectrocutionRightBreast.Dispose();
                mElectrocutionRightBreast = null;
            }
            if (mElectrocutionRightBellyFront != null)
            {
                mElectrocutionRightBellyFront.Stop(transitionType);
                mElectrocutionRightBellyFront.Dispose();
                mElectrocutionRightBellyFront = null;
            }
            if (mElectrocutionRightBelly != null)
            {
                mElectrocutionRightBelly.Stop(transitionType);
                mElectrocutionRightBelly.Dispose();
                mElectrocutionRightBelly = null;
            }
            if (mElectrocutionRightBackLower != null)
            {
                mElectrocutionRightBackLower.Stop(transitionType);
                mElectrocutionRightBackLower.Dispose();
                mElectrocutionRightBackLower = null;
            }
            if (mElectrocutionRightTorsoSideBack != null)
            {
                mElectrocutionRightTorsoSideBack.Stop(transitionType);
                mElectrocutionRightTorsoSideBack.Dispose();
                mElectrocutionRightTorsoSideBack = null;
            }
        }

        /// <summary>
        /// Default cleanup passes bDestroyHousehold as true.
        /// </summary>
        public void GhostCleanup(Sim ghost, bool modifyHousehold)
        {
            GhostCleanup(ghost, modifyHousehold, true);
        }

        /// <summary>
        /// Undoes per-ghost setup. When modifyHousehold is set, the ghost leaves its household:
        /// RemoveSim when bDestroyHousehold is true, RemoveSimKeepHousehold otherwise. Then the
        /// broadcaster is disposed, all death effects and the fog stop instantly,
        /// SimsReactedToGhost is cleared and a fairy's wing effect stops. A Sim with no household
        /// skips only the household step.
        /// </summary>
        public void GhostCleanup(Sim ghost, bool modifyHousehold, bool bDestroyHousehold)
        {
            if (ghost.Household != null)
            {
                if (modifyHousehold)
                {
                    if (bDestroyHousehold)
                    {
                        ghost.Household.RemoveSim(ghost);
                    }
                    else
                    {
                        ghost.Household.RemoveSimKeepHousehold(ghost.SimDescription);
                    }
                }
            }
            if (ghost.GhostReactionBroadcast != null)
            {
                ghost.GhostReactionBroadcast.Dispose();
                ghost.GhostReactionBroadcast = null;
            }
            GhostTurnDeathEffectOff(VisualEffect.TransitionType.Instant);
            ghost.SimsReactedToGhost = null;
            FogEffectStop(VisualEffect.TransitionType.Instant);
            if (ghost.OccultManager != null && ghost.OccultManager.HasOccultType(OccultTypes.Fairy))
            {
                OccultFairy fairy = ghost.OccultManager.GetOccultType(OccultTypes.Fairy) as OccultFairy;
                if (fairy != null)
                {
                    fairy.StopWingEffect();
                }
            }
        }

        /// <summary>
        /// Stores the dead Sim and keeps its household id in mOriginalHouseholdId. A null
        /// description, or one with no household, stores 0. The material state is refreshed
        /// afterward.
        /// </summary>
        public void SetDeadSimDescription(SimDescription deadSimDescription)
        {
            DeadSimsDescription = deadSimDescription;
            if (deadSimDescription != null && deadSimDescription.Household != null)
            {
                mOriginalHouseholdId = deadSimDescription.Household.HouseholdId;
            }
            else
            {
                mOriginalHouseholdId = 0uL;
            }
            UpdateMaterialState();
        }
    }
}

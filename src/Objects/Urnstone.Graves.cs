/*
 * Builds and finds graves for dead sims and creates the visual effects that go with a death. The
 * static CreateGrave overloads choose a grave object name from the sim's species, bot status,
 * world, death style and either lifetime happiness or a random roll. Each one creates the object
 * and attaches the dead sim's description through SetDeadSimDescription, and the main overload
 * then sets player movability and may attach a heartbroken reaction broadcaster. FindGhostsGrave
 * goes the other way, from a sim or description id back to its grave by scanning every Urnstone.
 * The effect methods build ghost, reaper and fog effects and keep the long-lived ones in instance
 * fields so they can be stopped later. FogEffectStart and FogEffectStop are paired on mGraveFog,
 * and HandleWorldBuilderDeaths registers households and processes each sim that carries a world
 * builder death component.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ObjectComponents;
using Sims3.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Passport;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.WorldBuilderUtil;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Situations;
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using ReactionTypes = Sims3.Gameplay.ActorSystems.ReactionTypes;
using ReactionSpeed = Sims3.Gameplay.ActorSystems.ReactionSpeed;

namespace Sims3.Gameplay.Objects
{
    public abstract partial class Urnstone : GameObject, IGraveyardObject, IUrnstone, GameObject.IDoNotDuplicateOnClone,
                                     ICanHasTombObjectComponent, IHasWorldBuilderData, Sim.GiveGift.IGiveGiftCustomTest, INonPurgeableFromNPCInventory
    {
        /// <summary>
        /// Picks the sim-to-ghost effect from the ghost's death style, places it at the ghost's
        /// position and orientation, and sets its attractor to destination with strength 1 so the
        /// effect is drawn toward that point. Nothing here starts the effect; it is handed back to
        /// the caller. Several death styles share one effect: Meteor, Causality, Jetpack and the
        /// future hologram all use the burn effect.
        /// </summary>
        public VisualEffect GetSimToGhostEffect(Sim ghost, Vector3 destination)
        {
            VisualEffect effect = null;

            switch (ghost.SimDescription.DeathStyle)
            {
                case SimDescription.DeathType.Burn:
                case SimDescription.DeathType.Meteor:
                case SimDescription.DeathType.Causality:
                case SimDescription.DeathType.Jetpack:
                case SimDescription.DeathType.FutureUrnstoneHologram:
                    effect = VisualEffect.Create("simToGhostBurn");
                    break;
                case SimDescription.DeathType.Starve:
                case SimDescription.DeathType.MummyCurse:
                case SimDescription.DeathType.Thirst:
                case SimDescription.DeathType.Transmuted:
                case SimDescription.DeathType.HauntingCurse:
                case SimDescription.DeathType.Ranting:
                case SimDescription.DeathType.MermaidDehydrated:
                    effect = VisualEffect.Create("simToGhostStarve");
                    break;
                case SimDescription.DeathType.Drown:
                case SimDescription.DeathType.WateryGrave:
                case SimDescription.DeathType.JellyBeanDeath:
                case SimDescription.DeathType.Shark:
                case SimDescription.DeathType.ScubaDrown:
                    effect = VisualEffect.Create("simToGhostDrown");
                    break;
                // Old age, including both pet old-age styles, shares the electrocute
                // transformation effect rather than having one of its own.
                case SimDescription.DeathType.OldAge:
                case SimDescription.DeathType.Electrocution:
                case SimDescription.DeathType.PetOldAgeGood:
                case SimDescription.DeathType.PetOldAgeBad:
                    effect = VisualEffect.Create("simToGhostElectrocute");
                    break;
                case SimDescription.DeathType.Freeze:
                    effect = VisualEffect.Create("simToGhostFreeze");
                    break;
                case SimDescription.DeathType.BluntForceTrauma:
                    effect = VisualEffect.Create("ep9simToGhostMurphyBed_main");
                    break;
                case SimDescription.DeathType.HumanStatue:
                    effect = VisualEffect.Create("simToGhostStone");
                    break;
            }

            effect.SetPosAndOrient(ghost.Position, ghost.ForwardVector, ghost.UpVector);
            effect.SetAttractorLocation(destination, 1f);

            return effect;
        }

        /// <summary>
        /// Creates and starts fourteen effects, seven on each side of the ghost's torso. Each one
        /// is parented to a named FX joint so it follows the ghost's animation. Every effect is
        /// kept in its own field so it can be reached again after this method returns.
        /// </summary>
        void TurnOnGhostElectrocutionEffects(Sim ghost)
        {
            mElectrocutionLeftBellyBack = VisualEffect.Create("L_backBellyTarget_ghost");
            mElectrocutionLeftBellyBack.ParentTo(ghost, Sim.FXJoints.LeftBellyBack);
            mElectrocutionLeftBellyBack.Start();
            mElectrocutionLeftBack = VisualEffect.Create("L_BackTarget_ghost");
            mElectrocutionLeftBack.ParentTo(ghost, Sim.FXJoints.LeftBack);
            mElectrocutionLeftBack.Start();
            mElectrocutionLeftBreast = VisualEffect.Create("L_breastTarget_ghost");
            mElectrocutionLeftBreast.ParentTo(ghost, Sim.FXJoints.LeftBreast);
            mElectrocutionLeftBreast.Start();
            mElectrocutionLeftBellyFront = VisualEffect.Create("L_frontBellyTarget_ghost");
            mElectrocutionLeftBellyFront.ParentTo(ghost, Sim.FXJoints.LeftBellyFront);
            mElectrocutionLeftBellyFront.Start();
            mElectrocutionLeftBelly = VisualEffect.Create("L_BellyTarget_ghost");
            mElectrocutionLeftBelly.ParentTo(ghost, Sim.FXJoints.LeftBelly);
            mElectrocutionLeftBelly.Start();
            mElectrocutionLeftBackLower = VisualEffect.Create("L_lowBackTarget_ghost");
            mElectrocutionLeftBackLower.ParentTo(ghost, Sim.FXJoints.LeftBackLower);
            mElectrocutionLeftBackLower.Start();
            mElectrocutionLeftTorsoSideBack = VisualEffect.Create("L_sideBackTorsoTarget_ghost");
            mElectrocutionLeftTorsoSideBack.ParentTo(ghost, Sim.FXJoints.LeftTorsoSideBack);
            mElectrocutionLeftTorsoSideBack.Start();

            // The right side repeats the left side's seven joints in the same order, using the
            // R_-prefixed version of each effect name.
            mElectrocutionRightBellyBack = VisualEffect.Create("R_backBellyTarget_ghost");
            mElectrocutionRightBellyBack.ParentTo(ghost, Sim.FXJoints.RightBellyBack);
            mElectrocutionRightBellyBack.Start();
            mElectrocutionRightBack = VisualEffect.Create("R_BackTarget_ghost");
            mElectrocutionRightBack.ParentTo(ghost, Sim.FXJoints.RightBack);
            mElectrocutionRightBack.Start();
            mElectrocutionRightBreast = VisualEffect.Create("R_breastTarget_ghost");
            mElectrocutionRightBreast.ParentTo(ghost, Sim.FXJoints.RightBreast);
            mElectrocutionRightBreast.Start();
            mElectrocutionRightBellyFront = VisualEffect.Create("R_frontBellyTarget_ghost");
            mElectrocutionRightBellyFront.ParentTo(ghost, Sim.FXJoints.RightBellyFront);
            mElectrocutionRightBellyFront.Start();
            mElectrocutionRightBelly = VisualEffect.Create("R_BellyTarget_ghost");
            mElectrocutionRightBelly.ParentTo(ghost, Sim.FXJoints.RightBelly);
            mElectrocutionRightBelly.Start();
            mElectrocutionRightBackLower = VisualEffect.Create("R_lowBackTarget_ghost");
            mElectrocutionRightBackLower.ParentTo(ghost, Sim.FXJoints.RightBackLower);
            mElectrocutionRightBackLower.Start();
            mElectrocutionRightTorsoSideBack = VisualEffect.Create("R_sideBackTorsoTarget_ghost");
            mElectrocutionRightTorsoSideBack.ParentTo(ghost, Sim.FXJoints.RightTorsoSideBack);
            mElectrocutionRightTorsoSideBack.Start();
        }

        /// <summary>
        /// The same aura effect is created three times, on the neck, the first spine joint and the
        /// pelvis, and is stored in the three mummy-curse fields.
        /// </summary>
        void TurnOnGhostMummysCurseEffects(Sim ghost)
        {
            mMummysCurseNeck = VisualEffect.Create("ep1DeathAura");
            mMummysCurseNeck.ParentTo(ghost, Sim.FXJoints.Neck);
            mMummysCurseNeck.Start();
            mMummysCurseSpine = VisualEffect.Create("ep1DeathAura");
            mMummysCurseSpine.ParentTo(ghost, Sim.FXJoints.Spine1);
            mMummysCurseSpine.Start();
            mMummysCursePelvis = VisualEffect.Create("ep1DeathAura");
            mMummysCursePelvis.ParentTo(ghost, Sim.FXJoints.Pelvis);
            mMummysCursePelvis.Start();
        }

        /// <summary>
        /// Adds death-style-specific ghost effects for HauntingCurse, Transmuted and Ranting; any
        /// other death style leaves both names empty, and nothing is created. It stores its effects
        /// in the mummy-curse and electrocution fields instead of fields of its own, so these
        /// effects are reached through the same fields as those two effect sets.
        /// </summary>
        void TurnOnComplexEffects(Sim ghost)
        {
            string spine = string.Empty;
            string otherJoint = string.Empty;

            // Transmuted sets only the spine name, so it gets the two torso effects and no limb
            // effects. HauntingCurse and Ranting get both sets.
            switch (ghost.SimDescription.DeathStyle)
            {
                case SimDescription.DeathType.HauntingCurse:
                    spine = "ep7GhostHauntedMed_ghost";
                    otherJoint = "ep7GhostHauntedSm_ghost";
                    break;
                case SimDescription.DeathType.Transmuted:
                    spine = "ep7GhostGoldMed_ghost";
                    break;
                case SimDescription.DeathType.Ranting:
                    spine = "ep9GhostMegaphone_ghost";
                    otherJoint = "ep9GhostMegaphoneSm_ghost";
                    break;
            }

            // The empty string marks "no effect", so the comparison against string.Empty decides
            // whether the torso pair is created. This pair goes on Spine2 and the pelvis, whereas
            // the mummy-curse aura uses Spine1.
            if (spine != string.Empty)
            {
                mMummysCurseSpine = VisualEffect.Create(spine);
                mMummysCurseSpine.ParentTo(ghost, Sim.FXJoints.Spine2);
                mMummysCurseSpine.Start();
                mMummysCursePelvis = VisualEffect.Create(spine);
                mMummysCursePelvis.ParentTo(ghost, Sim.FXJoints.Pelvis);
                mMummysCursePelvis.Start();
            }

            // Six copies of the smaller effect go on the forearms, thighs and calves. The field
            // names here no longer match the joints they are attached to.
            if (otherJoint != string.Empty)
            {
                mElectrocutionRightBreast = VisualEffect.Create(otherJoint);
                mElectrocutionRightBreast.ParentTo(ghost, Sim.FXJoints.RightForearm);
                mElectrocutionRightBreast.Start();
                mElectrocutionLeftBreast = VisualEffect.Create(otherJoint);
                mElectrocutionLeftBreast.ParentTo(ghost, Sim.FXJoints.LeftForearm);
                mElectrocutionLeftBreast.Start();
                mElectrocutionRightBack = VisualEffect.Create(otherJoint);
                mElectrocutionRightBack.ParentTo(ghost, Sim.FXJoints.RightThigh);
                mElectrocutionRightBack.Start();
                mElectrocutionLeftBack = VisualEffect.Create(otherJoint);
                mElectrocutionLeftBack.ParentTo(ghost, Sim.FXJoints.LeftThigh);
                mElectrocutionLeftBack.Start();
                mElectrocutionRightBackLower = VisualEffect.Create(otherJoint);
                mElectrocutionRightBackLower.ParentTo(ghost, Sim.FXJoints.RightCalf);
                mElectrocutionRightBackLower.Start();
                mElectrocutionLeftBackLower = VisualEffect.Create(otherJoint);
                mElectrocutionLeftBackLower.ParentTo(ghost, Sim.FXJoints.LeftCalf);
                mElectrocutionLeftBackLower.Start();
            }
        }

        /// <summary>
        /// ghost must be non-null, because its SimDescription is read directly. The null check
        /// happens in the description overload.
        /// </summary>
        public static Urnstone FindGhostsGrave(Sim ghost)
        {
            return FindGhostsGrave(ghost.SimDescription);
        }

        /// <summary>
        /// A null description returns null without scanning any objects.
        /// </summary>
        public static Urnstone FindGhostsGrave(SimDescription ghost)
        {
            if (ghost == null)
            {
                return null;
            }

            return FindGhostsGrave(ghost.SimDescriptionId);
        }

        /// <summary>
        /// Scans every Urnstone the world query returns and gives back the first one whose attached
        /// description has this id. Graves with no description are skipped, and null is returned
        /// when nothing matches. If two graves carry the same id, the one returned depends on query
        /// order.
        /// </summary>
        public static Urnstone FindGhostsGrave(ulong simDescriptionID)
        {
            foreach (Urnstone urnstone in Queries.GetObjects<Urnstone>())
            {
                if (urnstone.DeadSimsDescription != null && urnstone.DeadSimsDescription.SimDescriptionId == simDescriptionID)
                {
                    return urnstone;
                }
            }

            return null;
        }

        /// <summary>
        /// Creates a grave for a newly generated elder sim who died of deathType, rather than for
        /// an existing sim. The future-style grave is used when the current world is the future
        /// world with EP11 installed, or when deathType is one of kFutureDeathType. The wealth tier
        /// comes from a random roll, not from lifetime happiness.
        /// </summary>
        public static Urnstone CreateGrave(SimDescription.DeathType deathType)
        {
            string objectName = null;
            bool futureDeathOverride = false;

            if (GameUtils.IsFutureWorld() && GameUtils.IsInstalled(ProductVersion.EP11))
            {
                futureDeathOverride = true;
            }
                 
            // The kFutureDeathType entries are copied into a list only so Contains can test
            // membership.
            List<SimDescription.DeathType> futureDeathStyles = new List<SimDescription.DeathType>(kFutureDeathType);
                
            if (futureDeathStyles.Contains(deathType))
            {
                futureDeathOverride = true;
            }

            // The roll maps 0 to the wealthy grave, 1 to the poor grave and 2 to the moderate
            // grave, in both the human and the future sets.
            switch (RandomUtil.GetInt(2))
            {
                case 0:
                    if (futureDeathOverride)
                    {
                        objectName = "UrnstoneFutureWealthy";
                    }
                    else
                    {
                        objectName = "UrnstoneHumanWealthy";
                    }
                    break;
                case 1:
                    if (futureDeathOverride)
                    {
                        objectName = "UrnstoneFuturePoor";
                    }
                    else
                    {
                        objectName = "UrnstoneHumanPoor";
                    }
                    break;
                case 2:
                    if (futureDeathOverride)
                    {
                        objectName = "UrnstoneFutureModerate";
                    }
                    else
                    {
                        objectName = "UrnstoneHuman";
                    }
                    break;
            }

            // The object is created at Vector3.OutOfWorld, so it starts off any lot. If the
            // created object is not an Urnstone, the method returns null before any sim
            // description is generated.
            Urnstone urnstone = GlobalFunctions.CreateObject(objectName, Vector3.OutOfWorld, 0, Vector3.UnitZ) as Urnstone;
            if (urnstone == null)
            {
                return null;
            }

            // The generated sim gets random traits and names drawn for the current world, and the
            // death style is set before the description is attached to the grave.
            SimDescription description = Genetics.MakeSim(CASAgeGenderFlags.Elder);
            Genetics.AssignRandomTraits(description);
            WorldName worldName = GameUtils.GetCurrentWorld();
            description.FirstName = SimUtils.GetRandomGivenName(description.IsMale, worldName);
            description.LastName = SimUtils.GetRandomFamilyName(worldName);
            description.SetDeathStyle(deathType, false);
            urnstone.SetDeadSimDescription(description);
            // A grave made this way is always player-moveable, whatever the household or lot.
            urnstone.mPlayerMoveable = true;
            urnstone.OnHandToolMovement();
            return urnstone;
        }

        public static Urnstone CreateGrave(SimDescription corpse, bool createHeartBrokenBroadcaster, bool forcePlayerMoveable)
        {
            return CreateGrave(corpse, createHeartBrokenBroadcaster, forcePlayerMoveable, false);
        }

        /// <summary>
        /// The main factory for a real dead sim. Species chooses the tombstone and the product
        /// version it is loaded from: horses (with a separate unicorn stone), cats, and both dog
        /// sizes use EP5 tombstones. EP11 bots use the bot urnstone. All other sims get a human or
        /// future urnstone whose tier comes from lifetime happiness. The grave is created at the
        /// origin, unlike the random grave, which is created out of the world.
        /// </summary>
        public static Urnstone CreateGrave(SimDescription corpse, bool createHeartBrokenBroadcaster, bool forcePlayerMoveable, bool forCASGhost)
        {
            Urnstone urnstone = null;
            string name;

            ProductVersion productVersion = ProductVersion.BaseGame;
            switch (corpse.Species)
            {
                case CASAgeGenderFlags.Horse:
                    if (corpse.IsUnicorn)
                    {
                        name = "tombstoneUnicorn";
                    }
                    else
                    {
                        name = "tombstoneHorse";
                    }
                    productVersion = ProductVersion.EP5;
                    break;
                case CASAgeGenderFlags.Cat:
                    name = "tombstoneCat";
                    productVersion = ProductVersion.EP5;
                    break;
                case CASAgeGenderFlags.LittleDog:
                case CASAgeGenderFlags.Dog:
                    name = "tombstoneDog";
                    productVersion = ProductVersion.EP5;
                    break;
                default:
                    if (corpse.IsEP11Bot)
                    {
                        name = "urnstoneBot";
                        productVersion = ProductVersion.EP11;
                    }
                    else
                    {
                        // The future set is chosen under the same two conditions as in the random
                        // CreateGrave overload: the future world with EP11 installed, or a death
                        // style listed in kFutureDeathType.
                        bool futureDeathOverride = false;

                        if (GameUtils.IsFutureWorld() && GameUtils.IsInstalled(ProductVersion.EP11))
                        {
                            futureDeathOverride = true;
                        }
                 
                        List<SimDescription.DeathType> futureDeathStyles = new List<SimDescription.DeathType>(Urnstone.kFutureDeathType);
                
                        if (futureDeathStyles.Contains(corpse.DeathStyle))
                        {
                            futureDeathOverride = true;
                        }

                        // The tiers are checked with the wealthy test first. A value equal to
                        // LifetimeHappinessWealthyTombstone counts as wealthy, while a value equal
                        // to LifetimeHappinessPoorTombstone is not poor, because that test is
                        // strict. So a value that is at least the poor threshold and below the
                        // wealthy threshold gets the moderate grave.
                        ulong lifetimeHappiness = corpse.LifetimeHappiness;
                        if (lifetimeHappiness >= LifetimeHappinessWealthyTombstone)
                        {
                            if (futureDeathOverride)
                            {
                                name = "UrnstoneFutureWealthy";
                            }
                            else
                            {
                                name = "UrnstoneHumanWealthy";
                            }
                        }
                        else if (lifetimeHappiness < LifetimeHappinessPoorTombstone)
                        {
                            if (futureDeathOverride)
                            {
                                name = "UrnstoneFuturePoor";
                            }
                            else
                            {
                                name = "UrnstoneHumanPoor";
                            }
                        }
                        else
                        {
                            if (futureDeathOverride)
                            {
                                name = "UrnstoneFutureModerate";
                            }
                            else
                            {
                                name = "UrnstoneHuman";
                            }
                        }
                    }
                    break;
            }

            urnstone = GlobalFunctions.CreateObject(name, productVersion, Vector3.Origin, 0, Vector3.UnitZ, null, null) as Urnstone;
            if (urnstone == null)
            {
                // A failed or non-Urnstone creation returns null, and the corpse is then not
                // attached to anything.
                return null;
            }
            // The description is attached before the broadcaster is created. The heartbroken
            // callback compares buffs against this grave's DeadSimsDescription, so the description
            // must already be set when the broadcaster can fire.
            urnstone.SetDeadSimDescription(corpse);

            // For a CAS ghost, the grave is moveable only when forced or when the corpse's
            // household is active. Otherwise it is also moveable when the corpse's sim instance is
            // on the selected actor's home lot. That last check reads PlumbBob.SelectedActor only
            // after the forced and active-household tests have failed and a created sim exists.
            if (forCASGhost)
            {
                if (forcePlayerMoveable || (corpse.Household != null && corpse.Household.IsActive))
                {
                    urnstone.mPlayerMoveable = true;
                }
            }
            else if (forcePlayerMoveable || (corpse.Household != null && corpse.Household.IsActive || (corpse.CreatedSim != null && corpse.CreatedSim.LotCurrent == PlumbBob.SelectedActor.LotHome)))
            {
                urnstone.mPlayerMoveable = true;
            }

            // The broadcaster uses kHeartBrokenParams and calls UrnstoneHeartBrokenReaction for
            // the sims it reaches. It is kept in mHeartBrokenBroadcaster on this grave.
            if (createHeartBrokenBroadcaster)
            {
                urnstone.mHeartBrokenBroadcaster = new ReactionBroadcaster(urnstone, kHeartBrokenParams, new ReactionBroadcaster.BroadcastCallback(UrnstoneHeartBrokenReaction));
            }
            return urnstone;
        }

        /// <summary>
        /// Runs for each sim the grave's heartbroken broadcaster reaches. A sim whose current
        /// interaction compares equal to Mourn.Singleton is skipped. Otherwise, a HeartBroken buff
        /// and a Mourning buff are each checked separately. If the buff's missed sim is this
        /// grave's dead sim, the sim shows a high-priority balloon with the dead sim's medium
        /// thumbnail and plays the HeartBroken reaction after its current interaction. When both
        /// buffs match, both blocks run.
        /// </summary>
        public static void UrnstoneHeartBrokenReaction(Sim sim, ReactionBroadcaster broadcaster)
        {
            if (sim.CurrentInteraction == Mourn.Singleton)
            {
                return;
            }

            if (sim.BuffManager.HasElement(BuffNames.HeartBroken))
            {
                BuffHeartBroken.BuffInstanceHeartBroken instanceHeartBroken = sim.BuffManager.GetElement(BuffNames.HeartBroken) as BuffHeartBroken.BuffInstanceHeartBroken;
                // The match compares description references, so a buff pointing at a different
                // description object for the same sim does not trigger the reaction.
                if (instanceHeartBroken.MissedSim == (broadcaster.BroadcastingObject as Urnstone).DeadSimsDescription)
                {
                    ThumbnailKey key = instanceHeartBroken.MissedSim.GetThumbnailKey(ThumbnailSize.Medium, 0);
                    ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.DoubleBalloonData(key, instanceHeartBroken.ThumbString);
                    balloonData.mPriority = ThoughtBalloonPriority.High;
                    sim.ThoughtBalloonManager.ShowBalloon(balloonData);
                    sim.PlayReaction(ReactionTypes.HeartBroken, ReactionSpeed.AfterInteraction);
                }
            }

            // The Mourning check runs even when the HeartBroken block has already shown a balloon,
            // because it is a separate if and not an else.
            if (sim.BuffManager.HasElement(BuffNames.Mourning))
            {
                BuffMourning.BuffInstanceMourning instanceMourning = sim.BuffManager.GetElement(BuffNames.Mourning) as BuffMourning.BuffInstanceMourning;
                if (instanceMourning.MissedSim == (broadcaster.BroadcastingObject as Urnstone).DeadSimsDescription)
                {
                    ThumbnailKey key = instanceMourning.MissedSim.GetThumbnailKey(ThumbnailSize.Medium, 0);
                    ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.DoubleBalloonData(key, instanceMourning.ThumbString);
                    balloonData.mPriority = ThoughtBalloonPriority.High;
                    sim.ThoughtBalloonManager.ShowBalloon(balloonData);
                    sim.PlayReaction(ReactionTypes.HeartBroken, ReactionSpeed.AfterInteraction);
                }
            }
        }

        /// <summary>
        /// Fades the grave out first and then destroys it from an alarm two minutes later, so
        /// removal follows the fade instead of cutting it short. The alarm is created with the
        /// AlwaysPersisted type.
        /// </summary>
        public void DestroyGrave()
        {
            SetOpacity(0f, 1f);
            AddAlarm(2f, TimeUnit.Minutes, Destroy, "Destroy Gravestone", AlarmType.AlwaysPersisted);
        }

        /// <summary>
        /// Reaction callback for a broadcast from the reaper. If the broadcasting object is a Sim
        /// and the reacting sim is not itself in the GrimReaper service, a high-priority
        /// DeathReaction aimed at the reaper is queued as that sim's next interaction. Any other
        /// broadcaster is ignored.
        /// </summary>
        static void DeathReactionCallback(Sim s, ReactionBroadcaster rb)
        {
            Sim reaper = rb.BroadcastingObject as Sim;
            if (reaper != null && !(s.Service is GrimReaper))
            {
                InteractionInstance interaction = Sim.DeathReaction.Singleton.CreateInstance(reaper, s, new InteractionPriority(InteractionPriorityLevel.High), false, true);
                s.InteractionQueue.AddNext(interaction);
            }
        }

        /// <summary>
        /// Chooses the reaper's arrival effect from the death type and places it at the reaper's
        /// position and orientation. Unlike the ghost effect, it gets no attractor and is returned
        /// without being started. This mapping does not match the ghost mapping: Causality uses the
        /// burn effect for the ghost but the old-age effect here, and JellyBeanDeath uses drown for
        /// the ghost but starve here.
        /// </summary>
        public static VisualEffect ReaperApperEffect(Sim reaper, SimDescription.DeathType deathType)
        {
            VisualEffect deathEffect = null;

            switch (deathType)
            {
                case SimDescription.DeathType.Burn:
                case SimDescription.DeathType.Meteor:
                case SimDescription.DeathType.Jetpack:
                case SimDescription.DeathType.FutureUrnstoneHologram:
                    deathEffect = VisualEffect.Create("reaperAppearBurn");
                    break;
                case SimDescription.DeathType.Drown:
                case SimDescription.DeathType.WateryGrave:
                case SimDescription.DeathType.Shark:
                case SimDescription.DeathType.ScubaDrown:
                    deathEffect = VisualEffect.Create("reaperAppearDrown");
                    break;
                case SimDescription.DeathType.Electrocution:
                    deathEffect = VisualEffect.Create("reaperAppearElectrocute");
                    break;
                case SimDescription.DeathType.OldAge:
                case SimDescription.DeathType.HumanStatue:
                case SimDescription.DeathType.BluntForceTrauma:
                case SimDescription.DeathType.Causality:
                    deathEffect = VisualEffect.Create("reaperAppearOldAge");
                    break;
                case SimDescription.DeathType.Starve:
                case SimDescription.DeathType.Thirst:
                case SimDescription.DeathType.Transmuted:
                case SimDescription.DeathType.HauntingCurse:
                case SimDescription.DeathType.JellyBeanDeath:
                case SimDescription.DeathType.Ranting:
                case SimDescription.DeathType.MermaidDehydrated:
                    deathEffect = VisualEffect.Create("reaperAppearStarve");
                    break;
                // MummyCurse and the two pet old-age types each have their own case, but all three
                // create the same old-age arrival effect.
                case SimDescription.DeathType.MummyCurse:
                    deathEffect = VisualEffect.Create("reaperAppearOldAge");
                    break;
                case SimDescription.DeathType.PetOldAgeGood:
                case SimDescription.DeathType.PetOldAgeBad:
                    deathEffect = VisualEffect.Create("reaperAppearOldAge");
                    break;
                case SimDescription.DeathType.Freeze:
                    deathEffect = VisualEffect.Create("reaperAppearFreeze");
                    break;
            }

            deathEffect.SetPosAndOrient(reaper.Position, reaper.ForwardVector, reaper.UpVector);

            return deathEffect;
        }

        /// <summary>
        /// Creates the grave fog only once. While mGraveFog holds an effect, repeated calls do
        /// nothing, so turning fog on twice never stacks two fog effects. The fog is parented to a
        /// fixed slot on the grave object.
        /// </summary>
        public void FogEffectStart()
        {
            if (mGraveFog == null)
            {
                mGraveFog = VisualEffect.Create("tombstoneFog");
                mGraveFog.ParentTo(this, (Slot)831137836u);
                mGraveFog.Start();
            }
        }

        /// <summary>
        /// Stops the fog with the given transition, disposes it and clears the field, so a later
        /// FogEffectStart can create it again. With no fog active, the call does nothing.
        /// </summary>
        public void FogEffectStop(VisualEffect.TransitionType transitionType)
        {
            if (mGraveFog != null)
            {
                mGraveFog.Stop(transitionType);
                mGraveFog.Dispose();
                mGraveFog = null;
            }
        }

        /// <summary>
        /// Turns fog on for every Urnstone the lot returns. Graves that already have fog are left
        /// unchanged by FogEffectStart.
        /// </summary>
        public static void FogEffectTurnAllOn(Lot lot)
        {
            foreach (Urnstone urnstone in lot.GetObjects<Urnstone>())
            {
                urnstone.FogEffectStart();
            }
        }

        /// <summary>
        /// Stops fog on every Urnstone on the lot with a soft transition. Graves without fog are
        /// skipped by FogEffectStop's null check.
        /// </summary>
        public static void FogEffectTurnAllOff(Lot lot)
        {
            foreach (Urnstone urnstone in lot.GetObjects<Urnstone>())
            {
                urnstone.FogEffectStop(VisualEffect.TransitionType.SoftTransition);
            }
        }

        /// <summary>
        /// Hands the grave to the player's hand tool and returns whether PlaceWithHandTool reported
        /// success. The edit type it outputs is not used.
        /// </summary>
        bool MoveGrave()
        {
            World.eEditTypeHandTool type;
            return GlobalFunctions.PlaceWithHandTool(this, false, out type);
        }

        /// <summary>
        /// Does nothing when the environment has an edit-in-game mode switch. Otherwise it copies
        /// all sims into a list first, so the loop walks a fixed snapshot while each sim with a
        /// world builder death component is processed.
        /// </summary>
        public static void HandleWorldBuilderDeaths()
        {
            if (Sims3.SimIFace.Environment.HasEditInGameModeSwitch)
            {
                return;
            }
            List<Sim> characterList = new List<Sim>(Queries.GetObjects<Sim>());
            foreach (Sim sim in characterList)
            {
                WorldBuilderDeathComponent worldBuilderDeath = sim.WorldBuilderDeath;
                if (worldBuilderDeath != null)
                {
                    Household householdSim = sim.Household;
                    // The shared household dictionary is created on first use. Each dead sim's
                    // household is added once with the value true before the sim is processed, and
                    // a household already present is left as it is, so several dead sims in one
                    // household add a single entry.
                    if (CharacterImportOnGameLoad.sGhostSetupHouseholds == null)
                    {
                        CharacterImportOnGameLoad.sGhostSetupHouseholds = new Dictionary<Household, bool>();
                    }
                    if (!CharacterImportOnGameLoad.sGhostSetupHouseholds.ContainsKey(householdSim))
                    {
                        CharacterImportOnGameLoad.sGhostSetupHouseholds[householdSim] = true;
                    }
                    WorldBuilderDeathProcessSim(sim);
                }
            }
        }
    }
}

/*
 * Implements two wand interactions nested in MagicWand. MagicallyUpgrade picks a wand and routes
 * the Sim near the target object. It then plays a timed practice loop with an upgrade effect,
 * drains three motives, and rolls the wand's success chance: a pass installs the upgrade chosen in
 * its definition, otherwise the object may break or the cast simply fails. SpellcastingDuel runs
 * as a pair of linked instances. The challenger's instance places a two-person jig, routes to one
 * side, queues the defender's instance to route to the other, pre-rolls every round, waits for
 * both routes, and then drives one shared state machine for both Sims before handing out buffs,
 * while the defender's instance only routes and idles in DoLoop until the challenger gives it an
 * exit reason.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.Objects.Alchemy
{
    public abstract partial class MagicWand : GameObject, ICarryable, ICarryableUseGenericSwipe, INonPurgeableFromNPCInventory
    {
        public sealed partial class MagicallyUpgrade : Interaction<Sim, GameObject>
        {
            /// <summary>
            /// Definition instance through which the interaction is offered; Run casts
            /// InteractionDefinition back to Definition to read the upgrade the player selected.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// The same amount is drained from each of Social, Energy and Hygiene after a completed
            /// practice loop, so the total motive cost is three times this value, 30 at the default
            /// of 10.
            /// </summary>
            [Tunable]
            [TunableComment("Amount that this spell drains from motives.  Range: 0-200")]
            internal static float kMotiveDrain = 10f;
            /// <summary>
            /// Length of the single TimedStage built in ConfigureInteraction; the practice loop
            /// runs while this stage progresses.
            /// </summary>
            [TunableComment("Time that the Upgrade spell takes, in Sim minutes")]
            [Tunable]
            private static float kUpgradeTime = 30f;
            /// <summary>
            /// Outer radius of the radial route around the target; the inner radius is fixed at
            /// 0.5, so at default tuning the Sim stops between 0.5 and 2 units away, preferring the
            /// point nearest where it started.
            /// </summary>
            [Tunable]
            [TunableComment("The radius to route to before casting the spell. 0.0+")]
            private static float kRoutingDistance = 2f;

            /// <summary>
            /// Wand chosen in Run. It is kept in a field so Cleanup can release it with FinishUsing
            /// even when Run returns after routing fails, and so the spell handlers can attach
            /// effects to it.
            /// </summary>
            private MagicWand mWand;
            /// <summary>
            /// Effect created by whichever of the success or fail handlers fires; it is stopped and
            /// disposed only in Cleanup.
            /// </summary>
            private VisualEffect mSpellEffect;
            /// <summary>
            /// Upgrade effect placed at the target's floor position for the length of the practice
            /// loop. Run disposes it after the loop, and Cleanup covers the case where Run never
            /// reached that point.
            /// </summary>
            private VisualEffect mUpgradeEffect;

            /// <summary>
            /// Builds one timed stage, labelled with the localized, gender-aware interaction text
            /// and lasting kUpgradeTime minutes; StartStages in Run begins its progress.
            /// </summary>
            public override void ConfigureInteraction()
            {
                TimedStage stage = new TimedStage(MagicWand.LocalizeString(Actor.IsFemale, "MagicallyUpgrade", new object[0]), kUpgradeTime, false, true, true);
                List<Stage> stages = new List<Stage>(new Stage[] { stage });
                Stages = stages;
            }

            /// <summary>
            /// Returns true only when the loop ends without an external cancel and the success roll
            /// passes. Every other path, including a failed route and a missing wand, returns
            /// false.
            /// </summary>
            protected override bool Run()
            {
                bool success = false;

                // Adds the skill first so GetElement below returns an element even for a Sim who
                // has never cast; spellcastingSkill is then used without a null check.
                Actor.SkillManager.AddElement(SkillNames.Spellcasting);
                SpellcastingSkill spellcastingSkill = Actor.SkillManager.GetElement(SkillNames.Spellcasting) as SpellcastingSkill;

                // Pick the wand to use.
                mWand = GetWandToUse(Actor, spellcastingSkill);
                // Nothing has been prepared yet at this point, so returning here leaves nothing to
                // release.
                if (mWand == null) { return false; }
                // From here on mWand is set, so Cleanup calls FinishUsing even if the route below
                // fails.
                mWand.PrepareForUse(Actor);

                // Route the Sim close to the Object
                Route r = Actor.CreateRoute();
                // Plans a route to a ring between 0.5 and kRoutingDistance units from the target,
                // facing it, limited to the target's current lot and room.
                RoutePlanResult result = r.PlanToPointRadialRange(Target.Position, 0.5f, kRoutingDistance, RouteDistancePreference.PreferNearestToRouteOrigin, RouteOrientationPreference.TowardsObject, Target.LotCurrent.LotId, new int[] { Target.RoomId });
                // The route is only executed if planning succeeded. Either failure abandons the
                // interaction before StandardEntry, so no StandardExit is needed.
                if (!result.Succeeded() || !Actor.DoRoute(r))
                {
                    return false;
                }

                // Entry, commodity updates and stage progress begin only after the Sim has
                // arrived, so the timed stage measures casting time rather than walking time.
                StandardEntry();
                BeginCommodityUpdates();
                StartStages();

                // Animate the practice pantomime
                EnterStateMachine("PracticeSpellcasting", "Enter", "x");
                // Selects the skilled variant of the pantomime once the Sim's spellcasting level
                // reaches kExpertLevel.
                SetParameter("isSkilled", (spellcastingSkill.SkillLevel >= kExpertLevel));
                // MagicHands is returned as a wand but is checked by type here, so the state
                // machine is told to play the wandless version.
                if (mWand is MagicHands)
                {
                    SetParameter("noWand", true);
                }
                else
                {
                    SetParameter("noWand", false);
                }
                // The chosen wand, MagicHands included, is bound as the state machine's wand actor
                // in both cases.
                SetActor("wand", mWand);

                mUpgradeEffect = VisualEffect.Create("ep7ObjectUpgrade_main");
                mUpgradeEffect.SetPosAndOrient(Target.PositionOnFloor, Target.ForwardVector, Vector3.UnitY);
                mUpgradeEffect.Start();

                AnimateSim("Practice");

                // Blocks until an exit reason is set, such as the timed stage finishing or a
                // cancel; its result decides whether the spell is attempted at all.
                success = DoLoop(ExitReason.Default);
                mUpgradeEffect.Stop();
                mUpgradeEffect.Dispose();
                mUpgradeEffect = null;

                // A loop cut short by an external cancel skips the spell and its motive cost, and
                // plays Exit instead.
                if (success && !Actor.HasExitReason(ExitReason.CancelExternal))
                {
                    // If the loop exited normally, do the spell casting.
                    AddOneShotScriptEventHandler(101u, ShowSuccessVfx);
                    // Both handlers are one-shot and registered together; the clip played below
                    // raises the event that selects the success or fail wand effect.
                    AddOneShotScriptEventHandler(102u, ShowFailVfx);

                    // Drain out needs from casting the spell.
                    mWand.DrainMotive(Actor, CommodityKind.Social, kMotiveDrain);
                    mWand.DrainMotive(Actor, CommodityKind.Energy, kMotiveDrain);
                    mWand.DrainMotive(Actor, CommodityKind.Hygiene, kMotiveDrain);

                    // The wand computes the chance from the Sim and its skill level. Passing the
                    // roll writes the upgrade selected through the definition onto the target's
                    // Upgradable component.
                    if (RandomUtil.RandomChance(mWand.SuccessChance(Actor, SpellType.IceBlast, spellcastingSkill.SkillLevel)))
                    {
                        success = true;
                        AnimateSim("CastSuccess");
                        Target.Upgradable.CurrentUpgrade = (InteractionDefinition as Definition).SelectedUpgrade;
                    }
                    else if ( (Target.Repairable != null) && RandomUtil.RandomChance(mWand.EpicFailChance(Actor)))
                    {
                        // An epic fail is only possible on objects with a Repairable component.
                        // The success clip still plays, and then the actor breaks the object.
                        success = false;
                        AnimateSim("CastSuccess");
                        Target.Repairable.BreakObject(Actor, true);
                    }
                    else
                    {
                        // Just general failure
                        success = false;
                        // Plain failure: the motives were already drained and no upgrade is
                        // applied.
                        AnimateSim("CastFail");
                    }
                }
                else
                {
                    // Exit closes the state machine without casting when the loop did not end
                    // normally.
                    AnimateSim("Exit");
                }

                // Commodity updates end with the spell's outcome, so a failed or cancelled cast
                // counts as unsuccessful.
                EndCommodityUpdates(success);
                StandardExit();
                return success;
            }

            /// <summary>
            /// Wand effect for a successful cast, attached to the wand's particle joint and stored
            /// in mSpellEffect so Cleanup can stop and dispose it.
            /// </summary>
            private void ShowSuccessVfx(StateMachineClient sender, IEvent evt)
            {
                mSpellEffect = VisualEffect.Create("ep7WandSpellSun_main");
                mSpellEffect.ParentTo(mWand, MagicWand.kWandParticleJoint);
                mSpellEffect.Start();
            }

            /// <summary>
            /// Same as the success handler but with the failure effect; both handlers write the
            /// same field.
            /// </summary>
            private void ShowFailVfx(StateMachineClient sender, IEvent evt)
            {
                mSpellEffect = VisualEffect.Create("ep7WandFail_main");
                mSpellEffect.ParentTo(mWand, MagicWand.kWandParticleJoint);
                mSpellEffect.Start();
            }

            /// <summary>
            /// Runs after Run however it ended: it releases the wand if one was picked and stops
            /// any effects that are still alive.
            /// </summary>
            public override void Cleanup()
            {
                if (mWand != null)
                {
                    mWand.FinishUsing(Actor);
                }
                
                if (mSpellEffect != null)
                {
                    mSpellEffect.Stop();
                    mSpellEffect.Dispose();
                    mSpellEffect = null;
                }
                if (mUpgradeEffect != null)
                {
                    mUpgradeEffect.Stop();
                    mUpgradeEffect.Dispose();
                    mUpgradeEffect = null;
                }
                base.Cleanup();
            }

        }


        public sealed partial class SpellcastingDuel : Interaction<Sim, Sim>
        {
            /// <summary>
            /// Offered to the player for the challenger's side; Run treats an instance with no
            /// challenger yet as the challenger.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition();
            /// <summary>
            /// Used only by the challenger's instance to create the defender's linked instance.
            /// </summary>
            public static readonly InteractionDefinition SingletonPersonB = new Definition();

            /// <summary>
            /// Spell family for the current round; each value picks a set of cast, block and hit
            /// effects. NumCastingTypes counts the five real values and is used to bound the random
            /// pick in Run.
            /// </summary>
            private enum CastingType
            {
                IceSpell = 0,
                LightingSpell,
                FireSpell,
                BlackSpell,
                NatualSpell,
                NumCastingTypes
            }
            /// <summary>
            /// Overwritten at the start of every round, so this initial value matters only if an
            /// effect event fires before the first round.
            /// </summary>
            private CastingType mCastType = CastingType.FireSpell;

            /* For the Spellcasting Duel, we route to each other simultaneously.  When both Sims have completed their routes, we animate them.
            * To do this, Person A holds reference to the interaction belonging to Person B.
            * When Person A finishes their route, they wait in a loop for Person B to complete their route.
            * When they do, they animate the interaction, and complete both interactions.  Person B just exits (well, updates his data.)
            */
            private enum RoundResult
            {
                ChallengerHit,	// Challenger casts a spell and hits the Defender.
                ChallengerDefend,	// Challenger blocks the Defender, can do options.
                DefenderHit,	// Defender casts a spell and hits the Challenger.
                DefenderDefend,	// Defender blocks the Challenger, can do options.
                // Epic Fails don't happen in duels.
            }
            /// <summary>
            /// Decided once in PresetDuelResults by comparing the two totals. It alone chooses the
            /// final animation and buffs, independent of how many hits the rounds show.
            /// </summary>
            private enum DuelResult
            {
                ChallengerWin,
                DefenderWin,
                Tie
            }

            /// <summary>
            /// Pre-rolls the whole duel before any animation: a round count, a winner from mood,
            /// skill and a random throw per Sim, hit quotas matching that winner, then one
            /// RoundResult per round. Does nothing unless both Sims are set. Example: challenger
            /// mood 50, skill 4, throw 2 gives 50/10 + 4 + 2 = 11; defender mood 20, skill 6, throw
            /// 1 gives 2 + 6 + 1 = 9, so the challenger wins.
            /// </summary>
            private void PresetDuelResults()
            {
                if ((mChallengerSim != null) && (mDefenderSim != null))
                {
                    // Randomly set the number of rounds.
                    mTotalRounds = RandomUtil.GetInt(kMinNumRounds, kMaxNumRounds);

                    // Randomly distribute between X and Y, since X gets the first hit.
                    // X
                    mNumRoundsX = RandomUtil.GetInt(1, mTotalRounds);

                    // Y
                    mNumRoundsY = mTotalRounds - mNumRoundsX;

                    // Setup the Round Results List
                    mRoundResults = new List<RoundResult>(mTotalRounds);

                    // Ensures both Sims have the skill element before their levels are read below.
                    mChallengerSim.SkillManager.AddElement(SkillNames.Spellcasting);
                    mDefenderSim.SkillManager.AddElement(SkillNames.Spellcasting);

                    // Hits still to place for each side; the round loop counts them down as it
                    // records results.
                    int XHitCount;
                    int YHitCount;

                    // We want to know who is going to win, so we can distribute the deck in K's favor.
                    // Calculate K's Mood
                    float temp = mChallengerSim.MoodManager.MoodValue;
                    // Calculate K's Skill
                    float skill = mChallengerSim.SkillManager.GetSkillLevel(SkillNames.Spellcasting);
                    // Calculate K's random throw
                    float throw1 = RandomUtil.GetFloat(kMinRandomThrow, kMaxRandomThrow);

                    // Get K's Total
                    float challengerTotal = temp / 10.0f + skill + throw1;

                    // temp is reused for the defender's mood, with the same divide-by-ten
                    // weighting as the challenger's.
                    temp = mDefenderSim.MoodManager.MoodValue;
                    // Calculate J's Skill
                    skill = mDefenderSim.SkillManager.GetSkillLevel(SkillNames.Spellcasting);
                    // Calculate J's random throw - we don't know what this value is.
                    float throw2 = RandomUtil.GetFloat(kMinRandomThrow, kMaxRandomThrow);
                    // Get J's Total
                    float defenderTotal = temp / 10.0f + skill + throw2;

                    // Compare totals.  The win distribution is to weighted in the winner's favor
                    // The total number of rounds should at least be that of the optional score
                    // That way, either a draw or the winner

                    if (challengerTotal > defenderTotal)
                    {
                        // K was Greater
                        mDuelResult = DuelResult.ChallengerWin;
                        // The winner's quota is at least one hit. The loser's quota is drawn with
                        // an upper bound of one below it and then capped at mNumRoundsY, so with
                        // XHitCount 3 and mNumRoundsY 1 the loser gets at most 1.
                        XHitCount = RandomUtil.GetInt(1, mNumRoundsX);
                        YHitCount = RandomUtil.GetInt(0, XHitCount - 1);
                        if (YHitCount > mNumRoundsY)
                        {
                            YHitCount = mNumRoundsY;
                        }
                    }
                    else if (challengerTotal < defenderTotal)
                    {
                        // J was Greater
                        mDuelResult = DuelResult.DefenderWin;
                        // Mirror of the challenger branch with the roles swapped; both draws here
                        // are bounded by mNumRoundsX.
                        YHitCount = RandomUtil.GetInt(1, mNumRoundsX);
                        XHitCount = RandomUtil.GetInt(0, YHitCount - 1);
                        if (XHitCount > mNumRoundsX)
                        {
                            XHitCount = mNumRoundsX;
                        }
                    }
                    else
                    {
                        // They were equal - won't know this for a while.
                        mDuelResult = DuelResult.Tie;
                        // Both sides get the same quota, bounded by half of mNumRoundsX using
                        // integer division; for mNumRoundsX 5 the bound is 2.
                        XHitCount = RandomUtil.GetInt(0, mNumRoundsX / 2);
                        YHitCount = XHitCount;
                    }

                    // Counts down, so currRound is the number of rounds left including this one.
                    // When that number is no more than the hits a side still owes and the coin
                    // lands on that side, the hit is forced rather than rolled. Example: XHitCount
                    // 2, currRound 2 and the coin true records DefenderHit and leaves 1.
                    for (int currRound = mTotalRounds; currRound > 0; --currRound)
                    {
                        // Every round, so there is a neutral bias in the beginning
                        bool temp2 = RandomUtil.RandomChance01(0.5f);

                        // True settles the round against XHitCount, whose hits are recorded as
                        // DefenderHit; false uses YHitCount, whose hits are recorded as
                        // ChallengerHit.
                        if (temp2)
                        {
                            // Once a side's quota is spent, its rounds can only be defends, picked
                            // by another coin flip between the two defend results.
                            if (XHitCount > 0)
                            {
                                if (currRound > XHitCount)
                                {
                                    // We're in the middle of rounds
                                    if (RandomUtil.RandomChance01(0.5f))
                                    {
                                        --XHitCount;
                                        mRoundResults.Add(RoundResult.DefenderHit);
                                    }
                                    else
                                    {
                                        mRoundResults.Add(RoundResult.DefenderDefend);
                                    }
                                }
                                else
                                {
                                    --XHitCount;
                                    // We are near the end, and X still needs hits
                                    mRoundResults.Add(RoundResult.DefenderHit);
                                }
                            }
                            else
                            {
                                // It'll have to be defended
                                if (RandomUtil.RandomChance01(0.5f))
                                {
                                    mRoundResults.Add(RoundResult.ChallengerDefend);
                                }
                                else
                                {
                                    mRoundResults.Add(RoundResult.DefenderDefend);
                                }
                            }
                        }
                        else
                        {
                            // Same scheme for YHitCount: a spent hit records ChallengerHit, and an
                            // empty quota falls back to a random defend.
                            if (YHitCount > 0)
                            {
                                if (currRound > YHitCount)
                                {
                                    // We're in the middle of rounds
                                    if (RandomUtil.RandomChance01(0.5f))
                                    {
                                        --YHitCount;
                                        mRoundResults.Add(RoundResult.ChallengerHit);
                                    }
                                    else
                                    {
                                        mRoundResults.Add(RoundResult.ChallengerDefend);
                                    }
                                }
                                else
                                {
                                    --YHitCount;
                                    // We are near the end, and Y still needs hits
                                    mRoundResults.Add(RoundResult.ChallengerHit);
                                }
                            }
                            else
                            {
                                // It'll have to be defended
                                if (RandomUtil.RandomChance01(0.5f))
                                {
                                    mRoundResults.Add(RoundResult.ChallengerDefend);
                                }
                                else
                                {
                                    mRoundResults.Add(RoundResult.DefenderDefend);
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Handler for script event 101. It replaces any previous casting effect with the one
            /// for this round's mCastType and attaches it to a wand tip: the two defender results
            /// use mWandX, the challenger's wand, and the two challenger results use mWandY.
            /// </summary>
            private void CastingEffect(StateMachineClient sender, IEvent evt)
            {
                // Disposing before reassigning keeps at most one casting effect alive; Cleanup
                // disposes whatever remains.
                if (mCastingEffect != null)
                {
                    mCastingEffect.Dispose();
                }
                string vfxName = null;
                // Lets define our effect
                switch (mCastType)
                {
                    case CastingType.BlackSpell:
                        vfxName = "ep7WandDuelSmoke_main";
                        break;

                    case CastingType.FireSpell:
                        vfxName = "ep7WandDuelExplosion_main";
                        break;

                    case CastingType.IceSpell:
                        vfxName = "ep7WandDuelIceSnow_main";
                        break;

                    case CastingType.LightingSpell:
                        vfxName = "ep7WandDuelLight_main";
                        break;

                    case CastingType.NatualSpell:
                        vfxName = "ep7WandDuelSparks_main";
                        break;

                    default:
                        vfxName = "ep7WandDuelSparks_main";
                        break;
                }
                mCastingEffect = VisualEffect.Create(vfxName);

                // Lets put it in the right spot.
                if ((mCurrResult == RoundResult.DefenderDefend) || (mCurrResult == RoundResult.DefenderHit))
                {
                    mCastingEffect.ParentTo(mWandX, MagicWand.kWandParticleJoint);
                }
                else
                {
                    mCastingEffect.ParentTo(mWandY, MagicWand.kWandParticleJoint);
                }

                // And, finally, lets start it.
                mCastingEffect.Start();
            }

            /// <summary>
            /// Handler for event 102. It places the block effect at the spine of the defender for
            /// defender results and of the challenger otherwise, facing that Sim's forward
            /// direction. It is positioned once, not attached, so it does not follow the Sim.
            /// </summary>
            private void BlockingEffect(StateMachineClient sender, IEvent evt)
            {
                if (mBlockingEffect != null)
                {
                    mBlockingEffect.Dispose();
                }
                string vfxName = null;
                // Lets define our effect
                switch (mCastType)
                {
                    case CastingType.BlackSpell:
                        vfxName = "ep7WandDuelSmokeBlock_main";
                        break;

                    case CastingType.FireSpell:
                        vfxName = "ep7WandDuelExplosionBlock_main";
                        break;

                    case CastingType.IceSpell:
                        vfxName = "ep7WandDuelIceSnowBlock_main";
                        break;

                    case CastingType.LightingSpell:
                        vfxName = "ep7WandDuelLightBlock_main";
                        break;

                    case CastingType.NatualSpell:
                        vfxName = "ep7WandDuelSparksBlock_main";
                        break;

                    default:
                        vfxName = "ep7WandDuelSparksBlock_main";
                        break;
                }
                mBlockingEffect = VisualEffect.Create(vfxName);

                // Lets put it in the right spot.
                if ((mCurrResult == RoundResult.DefenderDefend) || (mCurrResult == RoundResult.DefenderHit))
                {
                    // This effect needs to start at the spine, and orient in the direction of forward.
                    mBlockingEffect.SetPosAndOrient(mDefenderSim.GetPositionOfSlot(Sim.FXJoints.Spine2), mDefenderSim.ForwardVector, Vector3.UnitY);
                }
                else
                {
                    // This effect needs to start at the spine, and orient in the direction of forward.
                    mBlockingEffect.SetPosAndOrient(mChallengerSim.GetPositionOfSlot(Sim.FXJoints.Spine2), mChallengerSim.ForwardVector, Vector3.UnitY);
                }

                // And, finally, lets start it.
                mBlockingEffect.Start();
            }

            /// <summary>
            /// Handler for event 104. It shares mBlockingEffect with BlockingEffect, so it replaces
            /// the first block effect, and unlike that one it is attached to the chosen Sim's head
            /// joint.
            /// </summary>
            private void BlockingEffectTwo(StateMachineClient sender, IEvent evt)
            {
                if (mBlockingEffect != null)
                {
                    mBlockingEffect.Dispose();
                }
                string vfxName = null;
                // Lets define our effect
                switch (mCastType)
                {
                    case CastingType.BlackSpell:
                        vfxName = "ep7WandDuelSmokeBlock2_main";
                        break;

                    case CastingType.FireSpell:
                        vfxName = "ep7WandDuelExplosionBlock2_main";
                        break;

                    case CastingType.IceSpell:
                        vfxName = "ep7WandDuelIceSnowBlock2_main";
                        break;

                    case CastingType.LightingSpell:
                        vfxName = "ep7WandDuelLightBlock2_main";
                        break;

                    case CastingType.NatualSpell:
                        vfxName = "ep7WandDuelSparksBlock2_main";
                        break;

                    default:
                        vfxName = "ep7WandDuelSparksBlock2_main";
                        break;
                }
                mBlockingEffect = VisualEffect.Create(vfxName);

                // Lets put it in the right spot.
                if ((mCurrResult == RoundResult.DefenderDefend) || (mCurrResult == RoundResult.DefenderHit))
                {
                    mBlockingEffect.ParentTo(mDefenderSim, Sim.FXJoints.Head);
                }
                else
                {
                    mBlockingEffect.ParentTo(mChallengerSim, Sim.FXJoints.Head);
                }

                // And, finally, lets start it.
                mBlockingEffect.Start();
            }

            /// <summary>
            /// Handler for event 103. It attaches the hit effect to the spine of the Sim named by
            /// the round result, using the same defender/challenger split as the block effects.
            /// </summary>
            private void HitEffect(StateMachineClient sender, IEvent evt)
            {
                if (mHitEffect != null)
                {
                    mHitEffect.Dispose();
                }
                string vfxName = null;
                // Lets define our effect
                switch (mCastType)
                {
                    case CastingType.BlackSpell:
                        vfxName = "ep7WandDuelSmokeHit_main";
                        break;

                    case CastingType.FireSpell:
                        vfxName = "ep7WandDuelExplosionHit_main";
                        break;

                    case CastingType.IceSpell:
                        vfxName = "ep7WandDuelIceSnowHit_main";
                        break;

                    case CastingType.LightingSpell:
                        vfxName = "ep7WandDuelLightHit_main";
                        break;

                    case CastingType.NatualSpell:
                        vfxName = "ep7WandDuelSparksHit_main";
                        break;

                    default:
                        vfxName = "ep7WandDuelSparksHit_main";
                        break;
                }
                mHitEffect = VisualEffect.Create(vfxName);

                // Lets put it in the right spot.
                if ((mCurrResult == RoundResult.DefenderDefend) || (mCurrResult == RoundResult.DefenderHit))
                {
                    mHitEffect.ParentTo(mDefenderSim, Sim.FXJoints.Spine2);
                }
                else
                {
                    mHitEffect.ParentTo(mChallengerSim, Sim.FXJoints.Spine2);
                }

                // And, finally, lets start it.
                mHitEffect.Start();
            }

            /// <summary>
            /// Sends both actors of the shared state machine back to their idle states; called once
            /// after entry and again after every round.
            /// </summary>
            private void ReturnToIdle()
            {
                mCurrentStateMachine.RequestState(false, "x", "IdleX");
                mCurrentStateMachine.RequestState(true, "y", "IdleY");
            }

            /// <summary>
            /// Large icon taken from the EP7 resource group.
            /// </summary>
            public override ThumbnailKey GetIconKey()
            {
                return new ThumbnailKey(ResourceKey.CreatePNGKey("w_cast_spell", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7)), ThumbnailSize.Large);
            }

            /// <summary>
            /// Both linked instances run this method. The instance whose mIsChallenger is set, or
            /// that has no challenger yet, takes the challenger path and does all setup and
            /// animation. The instance built from SingletonPersonB arrives with mChallengerSim set
            /// and IsChallenger false, so it only routes and then waits.
            /// </summary>
            protected override bool Run()
            {
                bool success = true;

                // Clears leftover exit reasons so the wait loop and the checks below only see
                // reasons raised during this duel.
                Actor.ClearExitReasons();

                if ((mIsChallenger == true) || (mChallengerSim == null))
                {
                    mIsChallenger = true;
                    mChallengerSim = Actor;
                    mDefenderSim = Target;
                    // Without a target there is no defender; this returns before any jig is
                    // created.
                    if (mDefenderSim == null)
                    {
                        return false;
                    }
                    // Reported as soon as the challenge is issued, before placement or routing can
                    // fail.
                    EventTracker.SendEvent(EventTypeId.kChallengeToSpellcasting, Actor as IActor, Target);

                    // The jig is created outside the world and made fully transparent; it only
                    // supplies the two standing spots.
                    mJig = GlobalFunctions.CreateObjectOutOfWorld("castSpellDuel_jig", ProductVersion.EP7) as SocialJigTwoPerson;
                    mJig.RegisterParticipants(mDefenderSim, mChallengerSim);
                    mJig.SetOpacity(0, 0);

                    Vector3 pos = mDefenderSim.Position;
                    Vector3 up = mDefenderSim.ForwardVector;
                    // Adjusts pos and up in place to a free spot near the defender; the jig joins
                    // the world only after this succeeds. mJig is already set, so Cleanup destroys
                    // it on the abort path too.
                    if (!GlobalFunctions.FindGoodLocationNearby(mJig, ref pos, ref up))
                    {
                        // Unable to find a suitable location, so abort.
                        return false;
                    }
                    mJig.SetPosition(pos);
                    mJig.SetForward(up);
                    mJig.AddToWorld();

                    // The challenger walks to jig side B, and the defender later walks to side A
                    // from its own instance.
                    if (!Actor.DoRoute(mJig.RouteToJigB(mChallengerSim)))
                    {
                        return false;
                    }

                    // Marks this side as in place; the wait loop below checks this flag together
                    // with the partner's RouteComplete.
                    mRouteComplete = true;

                    // The defender's instance is built from SingletonPersonB with user-directed
                    // priority and given the same Sims and jig. Setting IsChallenger false sends
                    // it down the other branch, and the player cannot cancel it.
                    mInteractionPersonB = SingletonPersonB.CreateInstance(mChallengerSim, mDefenderSim, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true) as SpellcastingDuel;
                    mInteractionPersonB.LinkedInteractionInstance = this;
                    mInteractionPersonB.mChallengerSim = mChallengerSim;
                    mInteractionPersonB.Jig = mJig;
                    mInteractionPersonB.mDefenderSim= mDefenderSim;
                    mInteractionPersonB.IsChallenger = false;
                    mInteractionPersonB.CancellableByPlayer = false;

                    // Placed next in the defender's queue, so the defender starts routing once its
                    // current interaction yields.
                    mDefenderSim.InteractionQueue.AddNext(mInteractionPersonB);

                    // Pre-roll the results of the duel.
                    PresetDuelResults();
                }
                else
                {
                    // Defender's side: routes to jig side A, using the jig handed over by the
                    // challenger.
                    if (!Actor.DoRoute(mJig.RouteToJigA(mDefenderSim)))
                    {
                        return false;
                    }
                    mRouteComplete = true;
                }

                StandardEntry(true);
                BeginCommodityUpdates();

                // Sleeping for zero ticks only yields to other simulator tasks on each pass.
                const uint kSleepTime = 0u;
                if (IsChallenger)
                {
                    // Waits until both Sims have arrived. It stops early if the defender's queue
                    // no longer holds the linked instance or if the challenger gains an exit
                    // reason.
                    while ((!mRouteComplete || !mInteractionPersonB.RouteComplete) && (mDefenderSim.InteractionQueue.HasInteraction(mInteractionPersonB)) && (!Actor.HasExitReason()))
                    {
                        // This is our sleep loop
                        Simulator.Sleep(kSleepTime);
                    }

                    // An exit reason on either Sim ends the duel for both; cancelling the defender
                    // makes its DoLoop return.
                    if (mDefenderSim.HasExitReason() || mChallengerSim.HasExitReason())
                    {
                        // Looks like they killed themselves in the meanwhile.
                        mDefenderSim.AddExitReason(ExitReason.Canceled);
                        EndCommodityUpdates(false);
                        StandardExit();
                        return false;
                    }
                    // One state machine drives both Sims: x is the challenger and y the defender,
                    // matching the wandX and wandY actors set below.
                    AcquireStateMachine("spellcastingDuel");
                    SetActor("x", mChallengerSim);
                    SetActor("y", mDefenderSim);

                    // Pick the wands to use, and go.
                    mWandX = GetWandToUse(mChallengerSim, mChallengerSim.SkillManager.GetElement(SkillNames.Spellcasting) as SpellcastingSkill);
                    mWandY = GetWandToUse(mDefenderSim, mDefenderSim.SkillManager.GetElement(SkillNames.Spellcasting) as SpellcastingSkill);
                    // Without a wand on either side the duel is abandoned the same way as a
                    // cancellation.
                    if ((mWandX == null) || (mWandY == null))
                    {
                        mDefenderSim.AddExitReason(ExitReason.Canceled);
                        EndCommodityUpdates(false);
                        StandardExit();
                        return false;
                    }

                    mWandX.PrepareForUse(mChallengerSim);
                    mWandY.PrepareForUse(mDefenderSim);

                    // MagicHands is checked by type, and the matching noWand parameter switches
                    // that side to wandless clips.
                    if (mWandX is MagicHands)
                    {
                        SetParameter("noWandX", true);
                    }
                    else
                    {
                        SetParameter("noWandX", false);
                    }
                    if (mWandY is MagicHands)
                    {
                        SetParameter("noWandY", true);
                    }
                    else
                    {
                        SetParameter("noWandY", false);
                    }
                    SetActor("wandX", mWandX);
                    SetActor("wandY", mWandY);

                    // Each Sim's age is passed to the state machine as a per-actor parameter
                    // before both enter.
                    SetParameter("x:Age", Actor.SimDescription.Age);
                    SetParameter("y:Age", mDefenderSim.SimDescription.Age);
                    EnterState("x", "Enter");
                    EnterState("y", "Enter");

                    // Persistent handlers stay registered for every round, unlike the one-shot
                    // handlers of MagicallyUpgrade. Events 101 to 104 map to the cast, first
                    // block, hit and second block effects.
                    AddPersistentScriptEventHandler(101u, CastingEffect);
                    AddPersistentScriptEventHandler(102u, BlockingEffect);
                    AddPersistentScriptEventHandler(103u, HitEffect);
                    AddPersistentScriptEventHandler(104u, BlockingEffectTwo);

                    // Their state is IdleX, IdleY at this time

                    ReturnToIdle();

                    // Replays the pre-rolled results in order; mRoundResults holds mTotalRounds
                    // entries because the preset loop adds exactly one per round.
                    for (int currRound = 0; currRound < mTotalRounds; ++currRound)
                    {
                        // Get the RoundResult, and the appropriate spell type
                        mCurrResult = mRoundResults[currRound];
                        // Picks a random spell family for this round's effects only; it has no
                        // bearing on who wins.
                        mCastType = (CastingType)RandomUtil.GetInt((int)CastingType.NumCastingTypes - 1);

                        // Play the correct animation
                        if (mCurrResult == RoundResult.ChallengerHit)
                        {
                            // Exactly one of these four checks matches, since together they cover
                            // every RoundResult value.
                            AnimateJoinSims("XHit");
                        }
                        if (mCurrResult == RoundResult.ChallengerDefend)
                        {
                            AnimateJoinSims("XDef");
                        }
                        if (mCurrResult == RoundResult.DefenderHit)
                        {
                            AnimateJoinSims("YHit");
                        }
                        if (mCurrResult == RoundResult.DefenderDefend)
                        {
                            AnimateJoinSims("YDef");
                        }

                        ReturnToIdle();
                    }

                    // The outcome comes from mDuelResult, fixed before the rounds, not from
                    // counting the hits shown.
                    if (mDuelResult == DuelResult.ChallengerWin)
                    {
                        // The Challenger Won!
                        AnimateJoinSims("XWin");

                        // Bonus buffs
                        mChallengerSim.BuffManager.AddElement(BuffNames.WonASpellcastingDuel, Origin.FromSpellcastingDuel);
                        mDefenderSim.BuffManager.AddElement(BuffNames.LostASpellcastingDuel, Origin.FromSpellcastingDuel);

                        EventTracker.SendEvent(EventTypeId.kWonASpellcastingDuel, mChallengerSim as IActor);

                    }
                    else if (mDuelResult == DuelResult.DefenderWin)
                    {
                        // The Defender Won!
                        AnimateJoinSims("YWin");

                        // Bonus buffs
                        mDefenderSim.BuffManager.AddElement(BuffNames.WonASpellcastingDuel, Origin.FromSpellcastingDuel);
                        mChallengerSim.BuffManager.AddElement(BuffNames.LostASpellcastingDuel, Origin.FromSpellcastingDuel);

                        EventTracker.SendEvent(EventTypeId.kWonASpellcastingDuel, mDefenderSim as IActor);
                    }
                    else
                    {
                        // It was a tie! Muh-huh-huh-ha-ha!
                        AnimateJoinSims("Tie");

                        mChallengerSim.BuffManager.AddElement(BuffNames.DrawnASpellcastingDuel, Origin.FromSpellcastingDuel);
                        mDefenderSim.BuffManager.AddElement(BuffNames.DrawnASpellcastingDuel, Origin.FromSpellcastingDuel);
                    }

                    // Cleanup
                    mDefenderSim.AddExitReason(ExitReason.Finished);
                }
                else
                {
                    // The defender idles here until the challenger adds Finished or Canceled to
                    // this Sim.
                    success = this.DoLoop(ExitReason.Default);
                }
                EndCommodityUpdates(success);
                StandardExit(true);
                return true;
            }

            /// <summary>
            /// Either instance may run this. It releases whichever wands were picked, destroys the
            /// jig if this instance holds it, and disposes all three effect fields.
            /// </summary>
            public override void Cleanup()
            {
                if (mWandX != null)
                {
                    mWandX.FinishUsing(mChallengerSim);
                }
                if (mWandY != null)
                {
                    mWandY.FinishUsing(mDefenderSim);
                }
                if (mJig != null)
                {
                    mJig.Destroy();
                    mJig = null;
                }
                if (mCastingEffect != null)
                {
                    mCastingEffect.Dispose();
                    mCastingEffect = null;
                }
                if (mBlockingEffect != null)
                {
                    mBlockingEffect.Dispose();
                    mBlockingEffect = null;
                }
                if (mHitEffect != null)
                {
                    mHitEffect.Dispose();
                    mHitEffect = null;
                }
                base.Cleanup();
            }

            /// <summary>
            /// Shared by Singleton and SingletonPersonB; it shows a trait-style visual with the
            /// spellcasting talent icon.
            /// </summary>
            private sealed class Definition : InteractionDefinition<Sim, Sim, SpellcastingDuel>, IOverridesVisualType, IHasTraitIcon
            {
                /// <summary>
                /// Available only when the player directs it; autonomous use is always refused.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!isAutonomous)
                    {
                        return true;
                    }
                    return false;
                }
                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    // Appends an ellipsis to the base name.
                    return base.GetInteractionName(actor, target, iop) + Localization.Ellipsis;
                }
                public InteractionVisualTypes GetVisualType
                {
                    get { return InteractionVisualTypes.Trait; }
                }
                public ResourceKey GetTraitIcon(Sim actor, GameObject target)
                {
                    return ResourceKey.CreatePNGKey("trait_SpellcastingTalent_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
                }
            }
        }
    }
}

/*
 * Applies body odour to a Sim and carries the shared logic that makes nearby Sims disgusted.
 * GetSmellyReactionBroadcasterParams and the enter and exit callbacks are also used by
 * BuffGarlicBreath. The enter callback handles trash piles and clothing piles as broadcasters as
 * well. On addition the buff removes cleanliness buffs, attaches an armpit effect on each side and
 * starts a broadcaster. It also starts an idle or cry and triggers trait reactions. The instance
 * owns the broadcaster and effects, and its Dispose, called from OnRemoval, releases them. The
 * same class also handles the FutureStinky guid, which adds a hidden StinkySim trait while active.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Autonomy;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffSmelly : Buff
    {
        public BuffSmelly(Buff.BuffData info)
            : base(info)
        {
        }

        /// <summary>
        /// Builds a new params object on each call. The pulse covers the Disgusted buff range,
        /// repeats every 30, stays within the broadcaster's room and lets the same Sim react to
        /// repeated pulses.
        /// </summary>
        public static ReactionBroadcasterParams GetSmellyReactionBroadcasterParams()
        {
            ReactionBroadcasterParams result = new ReactionBroadcasterParams();
            result.PulseRadius = BuffDisgusted.DisgustedBuffRange;
            result.PulseRepeatTime = 30;
            result.AffectBroadcasterRoomOnly = true;
            result.MountedReactToMultiplePulses = true;
            result.MountedReactionTypes = new MountedReactionType[]
            {
                    MountedReactionType.Disgusted,
                    MountedReactionType.None
            };
            return result;
        }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceSmelly(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            if (!base.ShouldAdd(bm, axisEffected, moodValue))
            {
                return false;
            }
            // SimBots and plant Sims are excluded, whether identified by the description flag or
            // by the PlantSim trait.
            if (bm.Actor.IsSimBot || bm.Actor.SimDescription.IsPlantSim)
            {
                return false;
            }
            if (bm.Actor.HasTrait(TraitNames.PlantSim))
            {
                return false;
            }
            return !bm.HasElement(BuffNames.Smelly);
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            if (BuffGuid == BuffNames.FutureStinky)
            {
                bm.Actor.TraitManager.AddHiddenElement(TraitNames.StinkySim);
            }
            // Being smelly cancels garlic breath, clean and fresh-clothing states and the
            // Attractive buff.
            bm.RemoveElement(BuffNames.GarlicBreath);
            bm.RemoveElement(BuffNames.SqueakyClean);
            bm.RemoveElement(BuffNames.FreshClothing);
            bm.RemoveElement(BuffNames.VeryFreshClothing);
            bm.RemoveElement(BuffNames.Attractive);
            string name;
            Sim actor = bm.Actor;
            BuffInstanceSmelly buffInstanceSmelly = bi as BuffInstanceSmelly;
            // Baby, toddler and child each get their own effect, and every older age falls to the
            // adult one.
            switch (actor.SimDescription.Age)
            {
                case CASAgeGenderFlags.Baby:
                    name = "stinkBaby";
                    break;
                case CASAgeGenderFlags.Toddler:
                    name = "stinkToddler";
                    break;
                case CASAgeGenderFlags.Child:
                    name = "stinkChild";
                    break;
                default:
                    name = "stinkAdult";
                    break;
            }
            buffInstanceSmelly.LEffect = VisualEffect.Create(name);
            buffInstanceSmelly.REffect = VisualEffect.Create(name);
            // Two instances of the same effect are created, one for each armpit, and both are
            // stored so Dispose can stop them.
            buffInstanceSmelly.LEffect.ParentTo(bm.Actor, Sim.FXJoints.LeftArmpit);
            buffInstanceSmelly.REffect.ParentTo(bm.Actor, Sim.FXJoints.RightArmpit);
            buffInstanceSmelly.LEffect.Start();
            buffInstanceSmelly.REffect.Start();
            ReactionBroadcasterParams broadcasterParams = BuffSmelly.GetSmellyReactionBroadcasterParams();
            buffInstanceSmelly.Irb = new ReactionBroadcaster(bm.Actor, broadcasterParams, OnEnterBroadcastCallback, OnExitBroadcastCallback);
            // Children and older play a non-distress idle, while toddlers and babies cry with the
            // SmellyWarning reason, which OnRemoval stops.
            if (bm.Actor.SimDescription.ChildOrAbove)
            {
                bm.Actor.IdleManager.ScheduleIdle(IdleAnimationPriority.NonDistress, bi);
            }
            else
            {
                bm.Actor.IdleManager.StartCrying(IdleManager.CryingReasons.SmellyWarning);
            }
            TraitFunctions.SearchForEvilSimToTriggerLaugh(bm.Actor);
            TraitFunctions.TraitReactionOnDebuff(
                bm.Actor,
                ReactionSpeed.AfterInteraction,
                Origin.FromSmelly
            );
        }

        public static void OnEnterBroadcastCallback(Sim s, ReactionBroadcaster rb)
        {
            // Pets only queue a neutral pet reaction toward the broadcaster and never receive
            // Disgusted.
            if (s.IsPet)
            {
                s.InteractionQueue.Add
                (
                    PetSystems.PetReactions.ReactNeutralPet.Singleton.CreateInstance(
                        rb.BroadcastingObject,
                        s,
                        new InteractionPriority(
                            InteractionPriorityLevel.NonCriticalNPCBehavior
                        ),
                        true,
                        false
                    )
                );
                return;
            }
            // Slobs, Sims younger than child and anyone near a broadcaster whose lot is a gym are
            // ignored.
            if (s.HasTrait(TraitNames.Slob) || !s.SimDescription.ChildOrAbove || rb.BroadcastingObject.LotCurrent.GetMetaAutonomyVenueType() == MetaAutonomyVenueType.Gym)
            {
                return;
            }
            // The reaction animation plays only on the first exposure, while the buff below is
            // still refreshed on each entry.
            if (!s.BuffManager.HasElement(BuffNames.Disgusted))
            {
                s.PlayReaction(ReactionTypes.SmellsBad, ReactionSpeed.Immediate);
            }
            // The origin follows the broadcaster type: a trash pile or clothing pile gets its own
            // origin, and anything else counts as a smelly Sim.
            Origin origin = Origin.FromSmellySim;
            if (rb.BroadcastingObject is TrashPile)
            {
                origin = Origin.FromTrashPile;
            }
            else if (rb.BroadcastingObject is IClothingPile)
            {
                origin = Origin.FromSmellyClothingPile;
            }
            // Disgusted is added paused and keyed by the broadcaster's object id, so each source
            // has its own entry.
            s.BuffManager.AddElementPaused(BuffNames.Disgusted, origin, rb.BroadcastingObject.ObjectId.Value);
        }

        public static void OnExitBroadcastCallback(Sim s, ReactionBroadcaster rb)
        {
            // This unpauses the entry with the same object id that the enter callback used, so the
            // Disgusted buff from this source can run out once the Sim leaves.
            s.BuffManager.UnpauseBuff(BuffNames.Disgusted, rb.BroadcastingObject.ObjectId.Value);
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            if (BuffGuid == BuffNames.FutureStinky)
            {
                // Mirrors OnAddition: the hidden StinkySim trait exists only while the
                // FutureStinky variant is active.
                bm.Actor.TraitManager.RemoveElement(TraitNames.StinkySim);
            }
            bm.Actor.IdleManager.StopCrying(IdleManager.CryingReasons.SmellyWarning);
            bi.Dispose(bm);
        }

        public class BuffInstanceSmelly : BuffInstance
        {
            public ReactionBroadcaster Irb;

            public VisualEffect LEffect;

            public VisualEffect REffect;

            public BuffInstanceSmelly()
            {
            }

            public BuffInstanceSmelly(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount) : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            /// <summary>
            /// A clone carries only the base values, with no broadcaster or effects.
            /// </summary>
            public override BuffInstance Clone()
            {
                return new BuffInstanceSmelly(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            public override void Dispose(BuffManager bm)
            {
                if (Irb != null)
                {
                    Irb.Dispose();
                    Irb = null;
                }
                if (LEffect != null)
                {
                    LEffect.Stop();
                    LEffect.Dispose();
                    LEffect = null;
                }
                if (REffect != null)
                {
                    REffect.Stop();
                    REffect.Dispose();
                    REffect = null;
                }
                // This stops the Smelly crying reason; OnRemoval stops SmellyWarning separately.
                bm.Actor.IdleManager.StopCrying(IdleManager.CryingReasons.Smelly);
                base.Dispose(bm);
            }

            public override int EffectValueForSim(Sim actor)
            {
                // Slobs feel no mood effect from this buff, which matches the enter callback
                // skipping them.
                if (actor.TraitManager.HasElement(TraitNames.Slob))
                {
                    return 0;
                }
                return base.EffectValueForSim(actor);
            }
        }
    }
}

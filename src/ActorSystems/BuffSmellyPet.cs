/*
 * Pet version of body odour: a species-specific stink effect at the spine plus a broadcaster that
 * makes nearby Sims disgusted. The broadcaster reuses BuffSmelly's params but has its own enter
 * callback, with no gym check and no pet branch, and it tags Disgusted with the smelly-pet origin.
 * The instance owns the effect and broadcaster and releases them in Dispose. Unicorns never get
 * the buff; instead their hygiene is kept at or above a minimum.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.TuningValues;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffSmellyPet : Buff
	{
		public class BuffInstanceSmellyPet : BuffInstance
		{
			public ReactionBroadcaster Irb;

			public VisualEffect StinkEffect;

			public BuffInstanceSmellyPet()
			{
			}

			public BuffInstanceSmellyPet(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount) : base(buff, buffGuid, effectValue, timeoutCount)
			{
			}

			public override BuffInstance Clone()
			{
				return new BuffSmellyPet.BuffInstanceSmellyPet(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
			}

			public override void Dispose(BuffManager bm)
			{
				if (Irb != null)
				{
					Irb.Dispose();
					Irb = null;
				}
				if (StinkEffect != null)
				{
					StinkEffect.Stop();
					StinkEffect.Dispose();
					StinkEffect = null;
				}
				base.Dispose(bm);
			}

			public override int EffectValueForSim(Sim actor)
			{
				// Dogs and horses feel no mood effect unless they have PiggyPet, which uses its
				// tuned value. Cats with PiggyPet get 0, and all others use the base value.
				if (actor.IsADogSpecies || actor.IsHorse)
				{
					if (actor.HasTrait(TraitNames.PiggyPet))
					{
						return TraitTuning.PiggyPetSmellyPetBuffEffectValue;
					}
					return 0;
				}
				else
				{
					if (actor.IsCat && actor.HasTrait(TraitNames.PiggyPet))
					{
						return 0;
					}
					return base.EffectValueForSim(actor);
				}
			}
		}

		public BuffSmellyPet(Buff.BuffData info) : base(info)
		{
		}

		public override BuffInstance CreateBuffInstance()
		{
			return new BuffSmellyPet.BuffInstanceSmellyPet(this, BuffGuid, EffectValue, TimeoutSimMinutes);
		}

		public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
		{
			if (!base.ShouldAdd(bm, axisEffected, moodValue))
			{
				return false;
			}
			Sim actor = bm.Actor;
			// For a unicorn, hygiene below OccultUnicorn.MinHygiene is raised to that minimum, and
			// the buff is refused either way.
			if (actor.IsUnicorn)
			{
				if (actor.Motives.GetValue(CommodityKind.Hygiene) < OccultUnicorn.MinHygiene)
				{
					actor.Motives.SetValue(CommodityKind.Hygiene, OccultUnicorn.MinHygiene);
				}
				return false;
			}
			return !bm.HasElement(BuffNames.SmellyPet);
		}

		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			string name = "";
			Sim actor = bm.Actor;
			BuffSmellyPet.BuffInstanceSmellyPet buffInstanceSmellyPet = bi as BuffSmellyPet.BuffInstanceSmellyPet;
			// Cats and little dogs share the small-pet effect. Any other species keeps the empty
			// name, and no effect is created for it.
			switch (actor.SimDescription.Species)
			{
			case CASAgeGenderFlags.Cat:
			case CASAgeGenderFlags.LittleDog:
				name = "ep5petStinkSmallPet";
				break;
			case CASAgeGenderFlags.Dog:
				name = "ep5petStinkDog";
				break;
			case CASAgeGenderFlags.Horse:
				name = "ep5petStinkHorse";
				break;
			}
			if (actor.IsADogSpecies && actor.TraitManager.HasElement(TraitNames.ProudPet))
			{
				// Proud dogs get their stored effect value replaced by the
				// ProudDogSmellyPetBuffEffectValue tuning value.
				bi.mEffectValue = TraitTuning.ProudDogSmellyPetBuffEffectValue;
			}
			if (!string.IsNullOrEmpty(name))
			{
				buffInstanceSmellyPet.StinkEffect = VisualEffect.Create(name);
				buffInstanceSmellyPet.StinkEffect.ParentTo(bm.Actor, Sim.FXJoints.Spine2);
				buffInstanceSmellyPet.StinkEffect.Start();
			}
			ReactionBroadcasterParams broadcasterParams = BuffSmelly.GetSmellyReactionBroadcasterParams();
			buffInstanceSmellyPet.Irb = new ReactionBroadcaster(bm.Actor, broadcasterParams, new ReactionBroadcaster.BroadcastCallback(OnEnterBroadcastCallback), new ReactionBroadcaster.BroadcastCallback(OnExitBroadcastCallback));
			// Only cats schedule an idle for this buff.
			if (actor.SimDescription.IsCat)
			{
				actor.IdleManager.ScheduleIdle(IdleAnimationPriority.NonDistress, bi);
			}
		}

		public override void OnRemoval(BuffManager bm, BuffInstance bi)
		{
			bi.Dispose(bm);
		}

		public static void OnEnterBroadcastCallback(Sim s, ReactionBroadcaster rb)
		{
			// Slobs and Sims younger than child are not bothered, while pets go through the same
			// checks as everyone else.
			if (s.HasTrait(TraitNames.Slob))
			{
				return;
			}
			if (!s.SimDescription.ChildOrAbove)
			{
				return;
			}
			if (!s.BuffManager.HasElement(BuffNames.Disgusted))
			{
				s.PlayReaction(ReactionTypes.SmellsBad, ReactionSpeed.Immediate);
			}
			s.BuffManager.AddElementPaused(BuffNames.Disgusted, Origin.FromSmellyPet, rb.BroadcastingObject.ObjectId.Value);
		}

		public static void OnExitBroadcastCallback(Sim s, ReactionBroadcaster rb)
		{
			// Unpauses the Disgusted entry keyed by this pet's object id, which matches the one
			// added on entry.
			s.BuffManager.UnpauseBuff(BuffNames.Disgusted, rb.BroadcastingObject.ObjectId.Value);
		}
	}
}

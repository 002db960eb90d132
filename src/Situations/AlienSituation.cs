/*
 * Runs an alien's visit to a lot as two child states in sequence. RouteToLot dresses the alien,
 * attaches a glow effect owned by the parent and forces a walk to the lot. If the walk fails, the
 * alien is released and sent home; if it succeeds, LotBehavior takes over. LotBehavior sets brain
 * power, adds a visitor motive and starts an alarm for the visit length, and on lots other than
 * the active household's home it may scatter small space rocks. Every exit path calls
 * RemoveAlienFromSituation, which stops the glow and drops the role, before sending the alien home
 * or exiting.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Utilities;

using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

using Sims3.Gameplay.CAS;

using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.Situations
{
	/// <summary>
	/// An AlienSituation handles the visting of an alien sim to a lot.  The alien will leave after a certain amount
	/// of time has passed, and they will emit a glow for as long as they are on the lot.
	/// </summary>
	public class AlienSituation : RootSituation
	{
		/// <summary>
		/// Element 0 is the lower bound and element 1 the upper bound of the random alarm length
		/// set in LotBehavior.Init.
		/// </summary>
		[Tunable, TunableComment("The alien's visit will last a random number of Sim minutes between these two values.")]
		public static int[] kVisitLengthRange = new int[] { 60, 120 };

		/// <summary>
		/// Element 0 and element 1 are passed as the bounds of a random float written into the
		/// AlienBrainPower motive on arrival.
		/// </summary>
		[TunableComment("The alien's brain power motive will be set to a value within this range.  This is to prevent the motive from being to low upon arrival and the alien constantly restoring their brain power.")]
		[Tunable]
		public static int[] kBrainPowerRange = new int[] { 75, 100 };

		/// <summary>
		/// Spawning is skipped when the lot's count of Rock-type objects is at or above this. Below
		/// it, a full batch is still spawned, so a lot with 3 rocks and a roll of 3 ends up with 6.
		/// </summary>
		[Tunable, TunableComment("If a lot already has this many space rocks, we will not create more.")]
		public static int kNonActiveHouseholdMaxSpaceRocks = 4;

		[Tunable, TunableComment("When visiting any lot other than the active household's, a number of space rocks within this range will be created.")]
		public static int[] kNonActiveHouseholdSpaceRocks = new int[] { 1, 3 };

		public Sim Alien;
		/// <summary>
		/// Created in RouteToLot.Init and released in RemoveAlienFromSituation; null means no
		/// effect is running.
		/// </summary>
		VisualEffect mAlienVisitEffect;

		private AlienSituation()
		{ }

		private AlienSituation(Sim alien, Lot targetLot)
			: base(targetLot)
		{
			alien.AssignRole(this);
			Alien = alien;
			// RouteToLot.Init reads parent.Alien, so the field is set before the first state is
			// entered.
			SetState(new RouteToLot(this));
		}

		public static AlienSituation Create(Sim alien, Lot targetLot)
		{
			return new AlienSituation(alien, targetLot);
		}

		/// <summary>
		/// Only the alien's deletion ends the situation, and the alien is not sent home because the
		/// sim is gone.
		/// </summary>
		protected override void OnParticipantDeleted(Sim participant)
		{
			if (participant == Alien)
			{
				RemoveAlienFromSituation();
				Exit();
			}
		}

		/// <summary>
		/// The null check lets this run more than once without touching a disposed effect, but
		/// RemoveRole is called on every call.
		/// </summary>
		public void RemoveAlienFromSituation()
		{
			if (mAlienVisitEffect != null)
			{
				mAlienVisitEffect.Stop();
				mAlienVisitEffect.Dispose();
				mAlienVisitEffect = null;
			}

			Alien.RemoveRole(this);
		}

		public void SendAlienHome()
		{
			// Moves the alien's virtual lot to the lot farthest from the visited one, then forces
			// the trip home at critical NPC priority.
			Alien.SimDescription.SetVirtualLot(LotManager.GetFarthestLot(Lot, Alien, true));
			Sim.MakeSimGoHome(Alien, false, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior));
		}

		private class RouteToLot : ChildSituation<AlienSituation>
		{
			protected RouteToLot()
			{ }

			public RouteToLot(AlienSituation parent)
				: base(parent)
			{ }

			public override void Init(AlienSituation parent)
			{
				parent.Alien.SwitchToOutfitWithoutSpin(OutfitCategories.Formalwear, 0);

				parent.mAlienVisitEffect = VisualEffect.Create("ep8DiscoveringAlien");
				parent.mAlienVisitEffect.ParentTo(parent.Alien, Sim.FXJoints.Pelvis);
				parent.mAlienVisitEffect.Start();

				// The callbacks decide the next step: OnCompletion moves to LotBehavior and
				// OnFailure abandons the visit.
				ForceSituationSpecificInteraction(parent.Lot, parent.Alien, GoToLot.Singleton, null, OnCompletion, OnFailure, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior));
			}

			private void OnCompletion(Sim actor, float x)
			{
				Parent.SetState(new LotBehavior(Parent));
			}

			private void OnFailure(Sim actor, float x)
			{
				Parent.RemoveAlienFromSituation();
				Parent.SendAlienHome();
				Exit();
			}
		}

		private class LotBehavior : ChildSituation<AlienSituation>
		{
			/// <summary>
			/// Holds kInvalidHandle until Init schedules the visit alarm; CleanUp removes it.
			/// </summary>
			private AlarmHandle mAlienVisitAlarm = AlarmHandle.kInvalidHandle;

			protected LotBehavior()
			{ }

			public LotBehavior(AlienSituation parent)
				: base(parent)
			{ }

			public override void Init(AlienSituation parent)
			{
				parent.Alien.Motives.SetValue(CommodityKind.AlienBrainPower, RandomUtil.GetFloat(kBrainPowerRange[0], kBrainPowerRange[1]));

				parent.Alien.Autonomy.Motives.CreateMotive(CommodityKind.BeAlienVisitor);

				// The alarm is owned by the alien and deleted on reset; when it fires, TimeToLeave
				// ends the visit.
				mAlienVisitAlarm = AlarmManager.AddAlarm(RandomUtil.GetInt(kVisitLengthRange[0], kVisitLengthRange[1]), TimeUnit.Minutes, new AlarmTimerCallback(TimeToLeave), "Alien Visit Alarm", AlarmType.DeleteOnReset, parent.Alien);

				// The active household's home gets the alien sting sound instead of space rocks.
				if (parent.Lot != Household.ActiveHousehold.LotHome)
				{
					List<RockGemMetalBase> rocks = parent.Lot.GetObjects<RockGemMetalBase>(IsObjectARock);
					if (rocks.Count < kNonActiveHouseholdMaxSpaceRocks)
					{
						// Each pass makes one small space rock. A rock that cannot be placed on
						// the lot is destroyed rather than left outside the world.
						for (int i = RandomUtil.GetInt(kNonActiveHouseholdSpaceRocks[0], kNonActiveHouseholdSpaceRocks[1]); i > 0; i--)
						{
							IGameObject rock = RockGemMetalBase.Make(RockGemMetal.SpaceRockSmall, false);
							RandomObjectPlacementParams param = new RandomObjectPlacementParams(false, true);
							if (GlobalFunctions.PlaceObjectOnLot(rock, parent.Lot, param))
							{
								rock.AddToWorld();
								rock.FadeIn();
							}
							else
								rock.Destroy();
						}
					}
				}
				else
					Audio.StartObjectSound(parent.Alien.ObjectId, "sting_alien_visit", false);
			}

			/// <summary>
			/// Only RockGemMetalBase objects whose CollectedType is Rock count toward the limit, so
			/// gems and metals on the lot are ignored.
			/// </summary>
			private bool IsObjectARock(IGameObject obj)
			{
				RockGemMetalBase rock = obj as RockGemMetalBase;
				return (rock != null && rock.CollectedType == CollectedRgmType.Rock);
			}

			/// <summary>
			/// Removes the motive added in Init and cancels the visit alarm before base cleanup.
			/// </summary>
			protected override void CleanUp()
			{
				Parent.Alien.Autonomy.Motives.RemoveMotive(CommodityKind.BeAlienVisitor);
				AlarmManager.RemoveAlarm(mAlienVisitAlarm);
				base.CleanUp();
			}

			private void TimeToLeave()
			{
				Parent.RemoveAlienFromSituation();
				Parent.SendAlienHome();
				Exit();
			}
		}
	}
}

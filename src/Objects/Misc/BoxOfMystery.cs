/*
 * Adds a magic box that two Sims can WooHoo inside, with a Try For Baby variant that may start a
 * pregnancy, and on which a magician performs one of two stage tricks on a volunteer. Each paired
 * use runs as two linked interactions. The starting Sim creates the partner's interaction, pushes
 * it to the front of the partner's queue, then polls flags the partner sets, such as a finished
 * route, before animating. Shared tunables set fail chances, meter changes, XP and career-level
 * gates. A pathing footprint is enabled during a use and disabled in each Cleanup, and static
 * helpers filter the Sims on a lot into lovers and volunteers.
 */
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.ObjectPicker;

namespace Sims3.Gameplay.Objects.Misc
{
	/// <summary>
	/// OnStartup adds the trick, WooHoo and Try For Baby interactions on top of whatever BoxOfMagic
	/// registers.
	/// </summary>
	public class BoxOfMystery : BoxOfMagic
	{
		/// <summary>
		/// The numeric values double as loop indices: GetAllProxyInteractions and AddInteractions
		/// walk 0 and 1, so TheVanishingSim and SwordsOfDestiny become menu entries, while None
		/// means a trick is picked at random in CreateInstance. A value's ToString is also used as
		/// a localization key and as a state-machine state name.
		/// </summary>
		public enum Trick
		{
			None = -1,
			TheVanishingSim,
			SwordsOfDestiny,
			Count
		}

		/// <summary>
		/// One class serves both Sims. The starter's instance begins with mWooHooer null and fills
		/// in the pair. The partner's instance is created by the starter with mWooHooer already
		/// set, which is how Run tells the two roles apart.
		/// </summary>
		public class WooHooInBoxOfMystery : Interaction<Sim, BoxOfMystery>
		{
			private sealed class Definition : InteractionDefinition<Sim, BoxOfMystery, WooHooInBoxOfMystery>
			{
				/// <summary>
				/// Hidden while the box is parented to a show controller, when no Sim on the
				/// actor's lot qualifies as a lover, and while the box is in an inventory or
				/// destroyed.
				/// </summary>
				protected override bool Test(Sim a, BoxOfMystery target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target.Parent is IShowController)
					{
						return false;
					}
					if (GetPotentialLovers(a, a.LotCurrent, tryForBaby: false).Count < 1)
					{
						return false;
					}
					if (!target.InInventory)
					{
						return !target.HasBeenDestroyed;
					}
					return false;
				}

				protected override string GetInteractionName(Sim actor, BoxOfMystery target, InteractionObjectPair iop)
				{
					return LocalizeString("WooHoo");
				}

				public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<TabInfo> listObjs, out List<HeaderInfo> headers, out int NumSelectableRows)
				{
					// The picker lists the lovers found on the actor's current lot, and one of
					// them can be chosen.
					NumSelectableRows = 1;
					Sim target = parameters.Actor as Sim;
					PopulateSimPicker(ref parameters, out listObjs, out headers, GetPotentialLovers(target, target.LotCurrent, tryForBaby: false), false);
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			/// <summary>
			/// The starter of the pair, copied into the partner's instance so both instances agree
			/// on roles.
			/// </summary>
			public Sim mWooHooer;

			public Sim mWooHooee;

			/// <summary>
			/// Rolled once by the starter against kChanceToFailWooHoo and copied to the partner, so
			/// both Sims play out the same outcome.
			/// </summary>
			public bool mFail;

			/// <summary>
			/// Set only on the starter. The starter reads this instance's mRouteComplete and writes
			/// its mAnimating.
			/// </summary>
			public WooHooInBoxOfMystery mLinkedInstance;

			/// <summary>
			/// Each instance sets its own copy after routing, and the starter polls the partner's
			/// copy.
			/// </summary>
			public bool mRouteComplete;

			/// <summary>
			/// Raised on the partner's instance by the starter for the length of the TryForWooHoo
			/// animation. The partner sleeps until it drops.
			/// </summary>
			public bool mAnimating;

			protected override bool Run()
			{
				// flag ends up true only for the starter. It takes the partner from the picker or,
				// when none was chosen, picks one at random from GetPotentialLovers, using the
				// baby filter when this instance is a TryForBaby.
				bool flag = false;
				if (mWooHooer == null)
				{
					mWooHooer = Actor;
					mWooHooee = GetSelectedObject() as Sim;
					if (mWooHooee == null)
					{
						List<Sim> potentialLovers = GetPotentialLovers(mWooHooer, mWooHooer.LotCurrent, this is TryForBaby);
						if (potentialLovers.Count > 0)
						{
							mWooHooee = RandomUtil.GetRandomObjectFromList(potentialLovers);
						}
						else
						{
							return false;
						}
					}
					if (mWooHooee == null)
					{
						return false;
					}
					flag = true;
				}
				bool flag2 = false;
				if (flag)
				{
					// The starter routes with an in-use check and rolls the failure here, before
					// the linked instance exists, so the result can be copied into it.
					flag2 = Actor.RouteToSlotAndCheckInUse(Target, Slot.RoutingSlot_1);
					mFail = RandomUtil.RandomChance(kChanceToFailWooHoo);
				}
				else
				{
					// The partner plans its own route to the same slot and ignores the starter,
					// who may be standing at the box or already inside it.
					Route route = Actor.CreateRoute();
					route.AddObjectToIgnoreForRoute(mWooHooer.ObjectId);
					route.PlanToSlot(Target, Slot.RoutingSlot_1);
					flag2 = Actor.DoRoute(route);
				}
				if (!flag2)
				{
					Actor.AddExitReason(ExitReason.RouteFailed);
					return false;
				}
				mRouteComplete = flag2;
				// Stops if the chosen partner is already using the box, before any linked instance
				// is made.
				if (flag && Target.ActorsUsingMe.Contains(mWooHooee))
				{
					return false;
				}
				if (flag)
				{
					if (!Actor.HasExitReason())
					{
						// `Singleton` here is always the plain WooHoo definition, so the partner
						// gets a WooHooInBoxOfMystery even when this instance is a TryForBaby.
						// Only the starter's Run can therefore start a pregnancy. AddNext puts the
						// instance at the front of the partner's queue.
						mLinkedInstance = Singleton.CreateInstance(Target, mWooHooee, new InteractionPriority(InteractionPriorityLevel.UserDirected), isAutonomous: false, cancellableByPlayer: true) as WooHooInBoxOfMystery;
						mLinkedInstance.LinkedInteractionInstance = this;
						mLinkedInstance.mWooHooer = mWooHooer;
						mLinkedInstance.mWooHooee = mWooHooee;
						mLinkedInstance.mFail = mFail;
						mWooHooee.InteractionQueue.AddNext(mLinkedInstance);
					}
					else
					{
						return false;
					}
					StandardEntry();
					EnterStateMachine("BoxOfMystery", "Enter", "x");
					SetActor("box", Target);
					AnimateSim("GetInBox");
					// The starter is hidden inside the box while the partner walks over.
					Actor.SetOpacity(0f);
					// Polls every frame until the partner's route completes or fails, or the
					// partner's queue no longer holds the linked interaction. Either of the last
					// two sends the starter back out, visible again.
					while (!mLinkedInstance.mRouteComplete && !mWooHooee.HasExitReason(ExitReason.RouteFailed) && mWooHooee.InteractionQueue.HasInteraction(mLinkedInstance))
					{
						Simulator.Sleep(0u);
					}
					if (mWooHooee.HasExitReason(ExitReason.RouteFailed) || !mWooHooee.InteractionQueue.HasInteraction(mLinkedInstance))
					{
						Actor.SetOpacity(1f);
						AnimateSim("Exit");
						StandardExit();
						return false;
					}
				}
				else
				{
					StandardEntry();
					EnterStateMachine("BoxOfMystery", "Enter", "x");
					SetActor("box", Target);
					AnimateSim("GetInBox");
				}
				if (flag)
				{
					List<Sim> list = new List<Sim>();
					list.Add(mWooHooee);
					// Sims are pushed off without waiting for the pushes, and the partner in the
					// list is left where it is. The footprint is removed in Cleanup.
					Target.EnableFootprintAndPushSims(sFootprintPathingHash, Actor, list, false);
				}
				// The starter leads the sync. On success, the starter holds the partner's
				// mAnimating true while TryForWooHoo plays, and the partner spins on it, so both
				// stay hidden in the box together.
				if (StartSync(flag))
				{
					if (flag)
					{
						mLinkedInstance.mAnimating = true;
					}
					Actor.SetOpacity(0f);
					BeginCommodityUpdates();
					if (flag)
					{
						AnimateSim("TryForWooHoo");
						mLinkedInstance.mAnimating = false;
					}
					else
					{
						while (mAnimating)
						{
							Simulator.Sleep(1u);
						}
					}
					EndCommodityUpdates(succeeded: true);
					if (flag)
					{
						// Post-WooHoo effects are run once, from the starter's side only.
						SocialCallback.RunPostWoohoo(Actor, mWooHooee, Target);
						// On failure the starter bursts out, turns to face the box, panics and
						// flees, while the partner waits below for the starter to leave before its
						// surprised exit. On success the starter waits until UseCount drops to 1,
						// meaning the partner has left first.
						if (mFail)
						{
							Actor.SetOpacity(1f);
							AnimateSim("FailExit");
							Route route = Actor.CreateRouteTurnToFace(Target.Position);
							route.AddObjectToIgnoreForRoute(mWooHooee.ObjectId);
							Actor.DoRoute(route);
							AnimateSim("Panic");
							Actor.RouteAway(1f, 3f, isOutside: false, GetPriority(), Autonomous);
						}
						else
						{
							do
							{
								Simulator.Sleep(10u);
							}
							while (Target.UseCount > 1);
						}
					}
					else if (mFail)
					{
						do
						{
							Simulator.Sleep(10u);
						}
						while (Target.UseCount > 1);
						Actor.SetOpacity(1f);
						AnimateSim("SuprisedExit");
					}
				}
				else if (flag)
				{
					// If the sync fails, the starter cancels both Sims and then waits for the
					// partner to leave the box.
					if (LinkedInteractionInstance != null)
					{
						LinkedInteractionInstance.InstanceActor.AddExitReason(ExitReason.CanceledByScript);
						Actor.AddExitReason(ExitReason.CanceledByScript);
					}
					do
					{
						Simulator.Sleep(10u);
					}
					while (Target.UseCount > 1);
				}
				// Every path that reaches here shows the Sim and plays Exit. Only the partner
				// routes away at this point, since the starter's flee on failure happens above.
				Actor.SetOpacity(1f);
				AnimateSim("Exit");
				StandardExit();
				if (!flag)
				{
					Actor.RouteAway(1f, 3f, isOutside: false, GetPriority(), Autonomous);
				}
				return true;
			}

			public override void Cleanup()
			{
				// The footprint is disabled here on every exit path, including early returns made
				// before it was enabled.
				Target.DisableFootprint(sFootprintPathingHash);
				base.Cleanup();
			}
		}

		/// <summary>
		/// Reuses the base Run. Lovers are filtered with tryForBaby so that only Sims who pass
		/// Pregnancy.CanTryForBaby are offered.
		/// </summary>
		private sealed class TryForBaby : WooHooInBoxOfMystery
		{
			private sealed class Definition : InteractionDefinition<Sim, BoxOfMystery, TryForBaby>
			{
				protected override bool Test(Sim a, BoxOfMystery target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target.Parent is IShowController)
					{
						return false;
					}
					if (GetPotentialLovers(a, a.LotCurrent, tryForBaby: true).Count < 1)
					{
						// When no lover qualifies and the household already has 8 or more Sims,
						// the greyed-out option explains that the household is full. Otherwise it
						// is hidden with no tooltip.
						if (a.Household.Sims.Count >= 8)
						{
							greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString("FullHousehold", a));
						}
						return false;
					}
					if (!target.InInventory)
					{
						return !target.HasBeenDestroyed;
					}
					return false;
				}

				protected override string GetInteractionName(Sim actor, BoxOfMystery target, InteractionObjectPair iop)
				{
					return LocalizeString("TryForBaby");
				}

				public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<TabInfo> listObjs, out List<HeaderInfo> headers, out int NumSelectableRows)
				{
					NumSelectableRows = 1;
					Sim target = parameters.Actor as Sim;
					PopulateSimPicker(ref parameters, out listObjs, out headers, GetPotentialLovers(target, target.LotCurrent, tryForBaby: true), false);
				}
			}

			public static readonly InteractionDefinition SingletonPregnency = new Definition();

			protected override bool Run()
			{
				// The selected Sim is read before base.Run. It can be null when the partner was
				// drawn at random, so the partner set by base.Run is used instead.
				Sim sim = GetSelectedObject() as Sim;
				// This instance always starts the pair, so Actor equals mWooHooer and sim becomes
				// mWooHooee. ShouldImpregnate rolls against kBabyMadeChance (20 by default). Run
				// returns false whenever no pregnancy starts, even after a completed WooHoo.
				if (base.Run() && Pregnancy.ShouldImpregnate(Actor, sim = ((Actor == mWooHooer) ? mWooHooee : mWooHooer), kBabyMadeChance))
				{
					Pregnancy.Start(Actor, sim);
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// The volunteer's side of a trick, created and driven entirely by PerformTrick.Run through
		/// RouteComplete, RouteLock and Success.
		/// </summary>
		public class ParticipateInMagicTrick : Interaction<Sim, BoxOfMystery>
		{
			private sealed class Definition : InteractionDefinition<Sim, BoxOfMystery, ParticipateInMagicTrick>, IUsableDuringShow
			{
				protected override bool Test(Sim a, BoxOfMystery target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Always passes, because PerformTrick filters volunteers before creating this
					// interaction.
					return true;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			private bool mRouteComplete;

			private bool mSuccess;

			/// <summary>
			/// Held true by the performer for the whole trick. While it is set, the volunteer keeps
			/// re-entering DoLoop.
			/// </summary>
			private bool mRouteLock;

			public bool RouteComplete => mRouteComplete;

			public bool Success
			{
				set
				{
					mSuccess = value;
				}
			}

			public bool RouteLock
			{
				set
				{
					mRouteLock = value;
				}
			}

			protected override bool Run()
			{
				// The volunteer uses slot 1 and the performer slot 0. A failed route returns false
				// without setting mRouteComplete.
				if (Actor.RouteToSlot(Target, Slot.RoutingSlot_1))
				{
					mRouteComplete = true;
					StandardEntry();
					BeginCommodityUpdates();
					// Exit reasons are cleared before each pass so the volunteer stays put until
					// the performer releases RouteLock. They are cleared again afterwards, and the
					// result is the Success value the performer wrote.
					do
					{
						Actor.ClearExitReasons();
						DoLoop(ExitReason.Default);
					}
					while (mRouteLock);
					EndCommodityUpdates(mSuccess);
					StandardExit();
					Actor.ClearExitReasons();
					return mSuccess;
				}
				return false;
			}
		}

		/// <summary>
		/// Drops the first six characters and turns dots into slashes:
		/// "Sims3.Gameplay.Objects.PerformanceObjects" becomes
		/// "Gameplay/Objects/PerformanceObjects/BoxOfMystery".
		/// </summary>
		private static readonly string sLocalizationKey = "Sims3.Gameplay.Objects.PerformanceObjects".Substring(6).Replace('.', '/') + "/BoxOfMystery";

		[Tunable]
		[TunableComment("Range: 0-100. Chance of Sim getting Pregnant on TryForBaby.")]
		protected static float kBabyMadeChance = 20f;

		[TunableComment("Chance to Fail WooHoo Interaction Range 0-100")]
		[Tunable]
		private static float kChanceToFailWooHoo = 20f;

		[TunableComment("Range: 0 - infinity, Description: XP Added on successful trick")]
		[Tunable]
		private static float kXptoGrantonSuccess = 10f;

		[Tunable]
		[TunableComment("Range: 0 - infinity, Description: XP Added on failing a trick")]
		private static float kXptoGrantonFail = 10f;

		[TunableComment("Chance to Fail based off of skill level. Skill 0-10")]
		[Tunable]
		protected static float[] kChanceToFailPerformingVanishingSim = new float[11]
		{
			55f, 50f, 45f, 40f, 35f, 30f, 25f, 20f, 15f, 10f,
			5f
		};

		[Tunable]
		[TunableComment("Chance to Fail based off of skill level. Skill 0-10")]
		protected static float[] kChanceToFailPerformingSwordsOfDestiny = new float[11]
		{
			55f, 50f, 45f, 40f, 35f, 30f, 25f, 20f, 15f, 10f,
			5f
		};

		[Tunable]
		[TunableComment("Level Vanishing Sim becomes available")]
		public static float kLevelForVanishingSim = 0f;

		[TunableComment("Level Swords Of Destiny becomes available")]
		[Tunable]
		public static float kLevelForSwordsOfDestiny = 0f;

		[Tunable]
		[TunableComment("Performance Meter Increase On Success Swords of Destiny")]
		protected static float kPerformanceMeterIncreaseOnSuccessSwordsOfDestiny = 10f;

		[TunableComment("Performance Meter Increase On Success Vanishing Sim")]
		[Tunable]
		protected static float kPerformanceMeterIncreaseOnSuccessVanishingSim = 10f;

		[Tunable]
		[TunableComment("Performance Meter Decrease On Fail Swords of Destiny *POSITIVE*")]
		protected static float kPerformanceMeterDecreaseOnFailSwordsOfDestiny = 10f;

		[Tunable]
		[TunableComment("Performance Meter Decrease On Fail Vanishing Sim *POSITIVE*")]
		protected static float kPerformanceMeterDecreaseOnFailVanishingSim = 10f;

		/// <summary>
		/// Names the footprint that the in-use code enables to push Sims away and that both Cleanup
		/// methods disable.
		/// </summary>
		public static uint sFootprintPathingHash = ResourceUtils.HashString32("boxOfMystery_ftp_pathingToggleShape");

		public static string LocalizeString(string name, params object[] parameters)
		{
			// Joins the key and name with a colon, so "WooHoo" looks up
			// "Gameplay/Objects/PerformanceObjects/BoxOfMystery:WooHoo".
			return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
		}

		public override List<InteractionObjectPair> GetAllProxyInteractions(IGameObject target)
		{
			List<InteractionObjectPair> list = new List<InteractionObjectPair>();
			// Builds one proxy PerformTrick entry for each of the two trick values, 0 and 1.
			for (int i = 0; i < 2; i++)
			{
				Trick trick = (Trick)i;
				list.Add(new InteractionObjectPair(new PerformTrick.Definition(trick.ToString(), trick), this));
			}
			return list;
		}

		public override void OnStartup()
		{
			base.OnStartup();
			AddInteraction(PerformTrick.Singleton);
			AddInteraction(WooHooInBoxOfMystery.Singleton);
			AddInteraction(TryForBaby.SingletonPregnency);
		}

		public static List<Sim> GetPotentialLovers(Sim Actor, Lot targetLot, bool tryForBaby)
		{
			List<Sim> list = new List<Sim>();
			GreyedOutTooltipCallback callback = null;
			List<Sim> sims = targetLot.GetSims();
			foreach (Sim item in sims)
			{
				// A lover must not be a Frankenstein, must be someone the actor can get romantic
				// with, must be alive and must not be a passport Sim. For Try For Baby, the pair
				// must also pass CanTryForBaby.
				if (!item.SimDescription.IsFrankenstein && Actor.CanGetRomantic(item, true) && item.SimDescription.DeathStyle == SimDescription.DeathType.None && !Passport.Passport.IsPassportSim(item) && (!tryForBaby || Pregnancy.CanTryForBaby(Actor, item, ref callback)))
				{
					list.Add(item);
				}
			}
			return list;
		}

		public static List<Sim> GetPotentialVolunteers(Sim Actor, Lot targetLot)
		{
			return GetPotentialVolunteers(Actor, targetLot, duringShow: false);
		}

		public static List<Sim> GetPotentialVolunteers(Sim Actor, Lot targetLot, bool duringShow)
		{
			List<Sim> list = new List<Sim>();
			List<Sim> sims = targetLot.GetSims();
			foreach (Sim item in sims)
			{
				// The actor, Sims performing a service, pregnant Sims, non-humans and anyone
				// younger than young adult are skipped.
				if (item == Actor || item.IsPerformingAService || item.SimDescription.IsPregnant || !item.IsHuman || !item.SimDescription.YoungAdultOrAbove)
				{
					continue;
				}
				// Dead Sims pass only as playable ghosts. During a show, a Sim qualifies only when
				// its current interaction is an IShowSlave.
				if (item.SimDescription.DeathStyle == SimDescription.DeathType.None || item.SimDescription.IsPlayableGhost)
				{
					if (!item.SimDescription.HasActiveRole && !item.IsSleeping && !Passport.Passport.IsPassportSim(item) && !item.IsEP11Bot && (!duringShow || item.InteractionQueue.GetCurrentInteraction() is IShowSlave))
					{
						list.Add(item);
					}
				}
			}
			return list;
		}

		public static Sim GetRandomVolunteer(Sim Actor, Lot targetLot, bool duringShow)
		{
			List<Sim> potentialVolunteers = GetPotentialVolunteers(Actor, targetLot, duringShow);
			if (potentialVolunteers.Count < 1)
			{
				// Returns null on an empty list. PerformTrick.Run then gives up on autonomous use.
				return null;
			}
			return RandomUtil.GetRandomObjectFromList(potentialVolunteers);
		}

		public class PerformTrick : Interaction<Sim, BoxOfMystery>
		{
			/// <summary>
			/// One class covers the menu template and the per-trick entries. mSelectedTrick is None
			/// for the template and a concrete trick for each entry.
			/// </summary>
			public sealed class Definition : InteractionDefinition<Sim, BoxOfMystery, PerformTrick>, IUsableDuringShow
			{
				private Trick mSelectedTrick;

				public Trick SelectedTrick => mSelectedTrick;

				private string mNameKey = string.Empty;

				public Definition()
				{
					mSelectedTrick = Trick.None;
				}

				public Definition(string Key, Trick performTrick)
				{
					mNameKey = Key;
					mSelectedTrick = performTrick;
				}

				/// <summary>
				/// Maps the career's PerformanceTricks to Trick. Any other value leaves None and an
				/// empty name key, which means a random trick and the generic "PerformTrick" name.
				/// </summary>
				public Definition(PerformanceTricks performTrick)
				{
					switch (performTrick)
					{
					case PerformanceTricks.TheVanishingSim:
						mNameKey = Trick.TheVanishingSim.ToString();
						mSelectedTrick = Trick.TheVanishingSim;
						break;
					case PerformanceTricks.SwordsOfDestiny:
						mNameKey = Trick.SwordsOfDestiny.ToString();
						mSelectedTrick = Trick.SwordsOfDestiny;
						break;
					}
				}

				protected override bool Test(Sim a, BoxOfMystery target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Requires a MagicianCareer whose level meets the selected trick's gate. The
					// None template skips both level checks.
					MagicianCareer magicianCareer = a.Occupation as MagicianCareer;
					if (magicianCareer == null)
					{
						return false;
					}
					if (mSelectedTrick == Trick.TheVanishingSim && magicianCareer.Level < kLevelForVanishingSim)
					{
						return false;
					}
					if (mSelectedTrick == Trick.SwordsOfDestiny && magicianCareer.Level < kLevelForSwordsOfDestiny)
					{
						return false;
					}
					// Volunteers are searched in show mode whenever the career reports a stage it
					// is performing on.
					if (GetPotentialVolunteers(a, a.LotCurrent, magicianCareer.StagePerformingOn != null).Count < 1)
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString("NoValidVolunteers", a));
						return false;
					}
					// The box must be in the world and pass the common stage test.
					if (!target.InInventory && !target.HasBeenDestroyed)
					{
						return GenericPerformanceObject.CommonStageTest(a, target);
					}
					return false;
				}

				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, BoxOfMystery target, List<InteractionObjectPair> results)
				{
					MagicianCareer magicianCareer = actor.Occupation as MagicianCareer;
					if (magicianCareer != null)
					{
						// For magicians, the template is expanded into one entry per trick. Sims
						// in other careers get none.
						for (int i = 0; i < 2; i++)
						{
							Trick trick = (Trick)i;
							results.Add(new InteractionObjectPair(new Definition(trick.ToString(), trick), target));
						}
					}
				}

				public override string[] GetPath(bool isFemale)
				{
					// Places the trick entries under a "PerformTrick…" submenu.
					return new string[1] { LocalizeString("PerformTrick") + Localization.Ellipsis };
				}

				protected override string GetInteractionName(Sim actor, BoxOfMystery target, InteractionObjectPair iop)
				{
					if (mNameKey != string.Empty)
					{
						return LocalizeString(mNameKey);
					}
					return LocalizeString("PerformTrick");
				}

				public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<TabInfo> listObjs, out List<HeaderInfo> headers, out int NumSelectableRows)
				{
					// Autonomous use shows no picker, and Run then picks a random volunteer.
					if (parameters.Autonomous)
					{
						listObjs = null;
						headers = null;
						NumSelectableRows = 0;
						return;
					}
					NumSelectableRows = 1;
					Sim target = parameters.Actor as Sim;
					MagicianCareer mCareer = target.Occupation as MagicianCareer;
					PopulateSimPicker(ref parameters, out listObjs, out headers, GetPotentialVolunteers(target, target.LotCurrent, mCareer.StagePerformingOn != null), false);
				}

				protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
				{
					PerformTrick performTrick = new PerformTrick();
					// With None, a trick is drawn at random. TheVanishingSim is then swapped for
					// SwordsOfDestiny when the career level is below kLevelForVanishingSim, which
					// covers the random draw that Test never checked.
					if (mSelectedTrick == Trick.None)
					{
						performTrick.mCurrentTrick = (Trick)RandomUtil.GetInt(0, 1);
					}
					else
					{
						performTrick.mCurrentTrick = mSelectedTrick;
					}
					MagicianCareer magicianCareer = parameters.Actor.SimDescription.Occupation as MagicianCareer;
					if (magicianCareer != null && magicianCareer.Level < kLevelForVanishingSim && performTrick.mCurrentTrick == Trick.TheVanishingSim)
					{
						performTrick.mCurrentTrick = Trick.SwordsOfDestiny;
					}
					performTrick.Init(ref parameters);
					return performTrick;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			[Tunable]
			[TunableComment("Positive number that will be added to LTR")]
			protected static float kLTRIncreaseOnSuccess = 2f;

			[Tunable]
			[TunableComment("Positive Number that will be subtracted from LTR")]
			protected static float kLTRDecreaseOnFail = 2f;

			/// <summary>
			/// Either set before Run or filled in at the start of Run from the picker or a random
			/// draw.
			/// </summary>
			public Sim mVolunteerSim;

			private Trick mCurrentTrick = Trick.None;

			/// <summary>
			/// Set by PerformBoxOfMysteryTrick and read by the swimwear handler and the event sent
			/// at the end of Run.
			/// </summary>
			private bool mFailed;

			public override string GetInteractionName()
			{
				return LocalizeString(mCurrentTrick.ToString());
			}

			public Trick CurrentTrick
			{
				set
				{
					mCurrentTrick = value;
				}
			}

			public override ThumbnailKey GetIconKey()
			{
				ThumbnailKey result = ThumbnailKey.kInvalidThumbnailKey;
				// Each trick has its own thumbnail. None falls back to the base icon.
				switch (mCurrentTrick)
				{
				case Trick.SwordsOfDestiny:
					result = new ThumbnailKey(ResourceKey.CreatePNGKey("w_box_of_mystery_swords", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP5)), ThumbnailSize.Medium);
					break;
				case Trick.TheVanishingSim:
					result = new ThumbnailKey(ResourceKey.CreatePNGKey("w_box_of_mystery_vanishing_sim", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP5)), ThumbnailSize.Medium);
					break;
				default:
					result = base.GetIconKey();
					break;
				}
				return result;
			}

			protected override bool Run()
			{
				bool flag = false;
				// Autonomous runs draw a volunteer, in show mode while the box sits on a show
				// controller. User runs take the picked Sim, and a missing pick is caught just
				// below.
				if (mVolunteerSim == null)
				{
					if (Autonomous)
					{
						mVolunteerSim = GetRandomVolunteer(Actor, Actor.LotCurrent, Target.Parent is IShowController);
						if (mVolunteerSim == null)
						{
							return false;
						}
					}
					else
					{
						mVolunteerSim = GetSelectedObject() as Sim;
					}
				}
				if (mVolunteerSim == null || mVolunteerSim.InteractionQueue == null)
				{
					return false;
				}
				if (!Actor.RouteToSlotAndCheckInUse(Target, Slot.RoutingSlot_0))
				{
					Actor.AddExitReason(ExitReason.RouteFailed);
					return false;
				}
				if (Target.ActorsUsingMe.Contains(mVolunteerSim))
				{
					return false;
				}
				if (Passport.Passport.IsPassportSim(mVolunteerSim))
				{
					return false;
				}
				// The volunteer's interaction runs at RequiredNPCBehavior priority and goes to the
				// front of its queue, linked back to this instance.
				ParticipateInMagicTrick participateInMagicTrick = ParticipateInMagicTrick.Singleton.CreateInstance(Target, mVolunteerSim, new InteractionPriority(InteractionPriorityLevel.RequiredNPCBehavior), isAutonomous: false, cancellableByPlayer: true) as ParticipateInMagicTrick;
				participateInMagicTrick.LinkedInteractionInstance = this;
				mVolunteerSim.InteractionQueue.AddNext(participateInMagicTrick);
				EnterStateMachine("BoxOfMystery", "Enter", "x");
				mCurrentStateMachine.SetActor("box", Target);
				mCurrentStateMachine.SetActor("y", mVolunteerSim);
				// One-shot handlers keyed by script event ids raised by the animation. Events 401
				// and 402 hide and show the volunteer, which is why Cleanup restores the
				// volunteer's opacity.
				AddOneShotScriptEventHandler(201u, SuccessStageEvent);
				AddOneShotScriptEventHandler(301u, FailStageEvent);
				AddOneShotScriptEventHandler(109u, ChangeIntoSwimware);
				AddOneShotScriptEventHandler(110u, ChangeOutOfSleepware);
				AddOneShotScriptEventHandler(401u, SetSimInvisible);
				AddOneShotScriptEventHandler(402u, SetSimVisible);
				// Polls every frame until the volunteer's route completes or fails, or the
				// volunteer drops the interaction. Any of those except a completed route ends Run
				// with false.
				while (!participateInMagicTrick.RouteComplete && !mVolunteerSim.HasExitReason(ExitReason.RouteFailed) && mVolunteerSim.InteractionQueue.HasInteraction(participateInMagicTrick))
				{
					Simulator.Sleep(0u);
				}
				if (Actor.HasExitReason() || mVolunteerSim.HasExitReason(ExitReason.RouteFailed) || !mVolunteerSim.InteractionQueue.HasInteraction(participateInMagicTrick))
				{
					return false;
				}
				List<Sim> list = new List<Sim>();
				list.Add(mVolunteerSim);
				Target.EnableFootprintAndPushSims(sFootprintPathingHash, Actor, list, false);
				// Holds the volunteer in its loop until the trick and the Exit state have played.
				participateInMagicTrick.RouteLock = true;
				StandardEntry();
				BeginCommodityUpdates();
				mCurrentStateMachine.RequestState(false, "x", "Idle");
				// The loop calls PerformBoxOfMysteryTrick. Its result is handed to the volunteer
				// before RouteLock is released, so the volunteer's Run returns the same value.
				flag = DoLoop(ExitReason.Default, PerformBoxOfMysteryTrick, mCurrentStateMachine);
				participateInMagicTrick.Success = flag;
				mCurrentStateMachine.RequestState(true, "x", "Exit");
				participateInMagicTrick.RouteLock = false;
				EndCommodityUpdates(flag);
				StandardExit();
				PerformanceCareer performanceCareer = Actor.Occupation as PerformanceCareer;
				// During a show the performer moves 10 to 20 units away from the box.
				if (performanceCareer.IsPerformingAShow)
				{
					Actor.RouteAway(10f, 20f, isOutside: false, GetPriority(), Autonomous);
				}
				Actor.ClearExitReasons();
				mVolunteerSim.ClearExitReasons();
				if (performanceCareer.StagePerformingOn != null)
				{
					// When performing on a stage, the volunteer is sent back to watching the show.
					performanceCareer.StagePerformingOn.PushWatchTheShowOntoSim(mVolunteerSim);
				}
				if (flag)
				{
					// The event is sent only when the loop succeeded. It carries !mFailed, so a
					// trick that played out as a failure is reported as failed.
					if (mCurrentTrick == Trick.TheVanishingSim)
					{
						EventTracker.SendEvent(new PerformanceCareerEvent(EventTypeId.kPerformedTrick, Actor, PerformanceTricks.TheVanishingSim, !mFailed));
					}
					else if (mCurrentTrick == Trick.SwordsOfDestiny)
					{
						EventTracker.SendEvent(new PerformanceCareerEvent(EventTypeId.kPerformedTrick, Actor, PerformanceTricks.SwordsOfDestiny, !mFailed));
					}
				}
				return flag;
			}

			private void PerformBoxOfMysteryTrick(StateMachineClient smc, InteractionInstance.LoopData ld)
			{
				float mFailureChance = 0f;
				// The BornToDoThis buff skips the roll, so the trick always succeeds.
				if (Actor.BuffManager.HasElement(BuffNames.BornToDoThis))
				{
					mFailed = false;
				}
				else
				{
					// Example: SwordsOfDestiny at Magic level 6 gives 25. NaturalBornPerformer
					// subtracts its tuning value, the result is clamped to 0 to 100, and the
					// heckle chance is added before the roll.
					if (mCurrentTrick == Trick.TheVanishingSim && Actor.Occupation != null)
					{
						mFailureChance = kChanceToFailPerformingVanishingSim[Actor.SkillManager.GetElement(SkillNames.Magic).SkillLevel];
					}
					if (mCurrentTrick == Trick.SwordsOfDestiny && Actor.Occupation != null)
					{
						mFailureChance = kChanceToFailPerformingSwordsOfDestiny[Actor.SkillManager.GetElement(SkillNames.Magic).SkillLevel];
					}
					if (Actor.HasTrait(TraitNames.NaturalBornPerformer))
					{
						mFailureChance -= TraitTuning.kNaturalBornPerformerReducedChanceToFailWhilePerforming;
					}
					mFailureChance = MathUtils.Clamp(mFailureChance, 0f, 100f);
					mFailed = RandomUtil.RandomChance(mFailureChance + Actor.OccupationAsPerformanceCareer.ChanceOfHeckleFail);
				}
				// Plays the state named after the trick, then Fail or Success.
				mCurrentStateMachine.RequestState(true, "x", mCurrentTrick.ToString());
				float amountToAdd = 0f;
				float amountToSubtract = 0f;
				PerformanceTricks trickPerformed = PerformanceTricks.Error;
				switch (mCurrentTrick)
				{
				case Trick.SwordsOfDestiny:
					amountToAdd = kPerformanceMeterIncreaseOnSuccessSwordsOfDestiny;
					amountToSubtract = kPerformanceMeterDecreaseOnFailSwordsOfDestiny;
					trickPerformed = PerformanceTricks.SwordsOfDestiny;
					break;
				case Trick.TheVanishingSim:
					amountToAdd = kPerformanceMeterIncreaseOnSuccessVanishingSim;
					amountToSubtract = kPerformanceMeterDecreaseOnFailVanishingSim;
					trickPerformed = PerformanceTricks.TheVanishingSim;
					break;
				}
				// A failure lowers the performance meter and the liking toward the volunteer,
				// still grants XP, and embarrasses the performer.
				if (mFailed)
				{
					mCurrentStateMachine.RequestState(true, "x", "Fail");
					PerformanceMeter.AddPerformanceProgress(Actor, -amountToSubtract, trickPerformed, Autonomous);
					Relationship relationship = Relationship.Get(Actor, mVolunteerSim, true);
					relationship.LTR.UpdateLiking(-kLTRDecreaseOnFail);
					MagicianCareer magicianCareer = Actor.Occupation as MagicianCareer;
					magicianCareer.UpdateXp(kXptoGrantonFail);
					Actor.BuffManager.AddElement(BuffNames.Embarrassed, PerformanceCareer.kEmbarrassedBuffAffect, PerformanceCareer.kEmbarrassedBuffDuration, Origin.FromPublicFailure);
				}
				else
				{
					mCurrentStateMachine.RequestState(true, "x", "Success");
					PerformanceMeter.AddPerformanceProgress(Actor, amountToAdd, trickPerformed, Autonomous);
					Relationship relationship2 = Relationship.Get(Actor, mVolunteerSim, true);
					relationship2.LTR.UpdateLiking(kLTRIncreaseOnSuccess);
					MagicianCareer magicianCareer2 = Actor.Occupation as MagicianCareer;
					magicianCareer2.UpdateXp(kXptoGrantonSuccess);
				}
				// The Finished exit reason ends the DoLoop in Run after this single pass.
				Actor.AddExitReason(ExitReason.Finished);
			}

			private void SuccessStageEvent(StateMachineClient sender, IEvent evt)
			{
				MagicianCareer magicianCareer = Actor.Occupation as MagicianCareer;
				if (magicianCareer != null && magicianCareer.StagePerformingOn != null)
				{
					// Only fires when the magician is performing on a stage.
					magicianCareer.StagePerformingOn.PostEvent(ShowEventType.kShowEffect2);
				}
			}

			private void FailStageEvent(StateMachineClient sender, IEvent evt)
			{
				MagicianCareer magicianCareer = Actor.Occupation as MagicianCareer;
				if (magicianCareer != null && magicianCareer.StagePerformingOn != null)
				{
					magicianCareer.StagePerformingOn.PostEvent(ShowEventType.kShowEffectFailure);
				}
			}

			private void ChangeIntoSwimware(StateMachineClient sender, IEvent evt)
			{
				// The swimwear change happens only on a failed Vanishing Sim.
				if (mFailed && mCurrentTrick == Trick.TheVanishingSim)
				{
					mVolunteerSim.SwitchToOutfitWithoutSpin(OutfitCategories.Swimwear);
					Simulator.Sleep(10u);
				}
			}

			private void ChangeOutOfSleepware(StateMachineClient sender, IEvent evt)
			{
				// Switches the volunteer back to the previous outfit whenever the event fires,
				// whatever the result of the trick.
				mVolunteerSim.SwitchToPreviousOutfitWithoutSpin();
			}

			private void SetSimInvisible(StateMachineClient sender, IEvent evt)
			{
				mVolunteerSim.SetOpacity(0f);
			}

			private void SetSimVisible(StateMachineClient sender, IEvent evt)
			{
				mVolunteerSim.SetOpacity(1f);
			}

			private void FireStageEvent(StateMachineClient sender, IEvent evt)
			{
				MagicianCareer magicianCareer = Actor.Occupation as MagicianCareer;
				if (magicianCareer != null && magicianCareer.StagePerformingOn != null)
				{
					ShowEventType eventType = ShowEventType.kShowEffect2;
					if (mFailed)
					{
						eventType = ShowEventType.kShowEffectFailure;
					}
					magicianCareer.StagePerformingOn.PostEvent(eventType);
				}
			}

			public override void Cleanup()
			{
				// Restores the volunteer's visibility in case the trick stopped between events 401
				// and 402, then disables the footprint.
				if (mVolunteerSim != null)
				{
					mVolunteerSim.SetOpacity(1f);
				}
				Target.DisableFootprint(sFootprintPathingHash);
				base.Cleanup();
			}
		}
	}
}

/*
 * Defines wand spell interactions. A curse definition offers one menu entry for each motive the
 * caster's Spellcasting level unlocks. A fire blast aimed at a terrain point starts a fire there.
 * An ice blast aimed at a fire puts out fires near the caster, and another ice blast targets a
 * plumbing object. The three Run methods follow one order: choose a wand with GetWandToUse, call
 * PrepareForUse, route, enter the "FireIceBlast" state machine, set its parameters, register
 * one-shot handlers for events 101, 102 and 103, drain MagicFatigue, then roll for success and
 * after that for an epic fail.
 */
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Objects.FireFightingObjects;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Objects.Alchemy;
using Sims3.Gameplay.CAS;
using Sims3.UI;
using Sims3.UI.Controller;

namespace Sims3.Gameplay.Objects.Alchemy
{
	public abstract partial class MagicWand : GameObject, ICarryable, IBaseCarryable, ICarryableUseGenericSwipe, IPlaceableObject, IHasRouteRadius, INonPurgeableFromNPCInventory, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
	{
		public sealed partial class CastMotiveCurse : MagicWand.CastSpell
		{
			public partial class Definition : InteractionDefinition<Sim, Sim, MagicWand.CastMotiveCurse>, IOverridesVisualType, IHasTraitIcon, IHasMenuPathIcon
			{
				/// <summary>
				/// Each definition holds exactly one motive and its unlock level, so
				/// AddInteractions builds one definition per menu entry instead of reusing a
				/// singleton.
				/// </summary>
				public Definition(global::Sims3.Gameplay.Autonomy.CommodityKind motive, int level)
				{
					mMotiveAffected = motive;
					mSpellLevel = level;
				}

				/// <summary>
				/// Every curse entry returns the same "CastCurse" path, so all motives appear
				/// together under one submenu.
				/// </summary>
				public override string[] GetPath(bool isFemale)
				{
					return new string[1] { global::Sims3.Gameplay.Objects.Alchemy.MagicWand.LocalizeString(isFemale, "CastCurse", new object[0]) + Localization.Ellipsis };
				}

				/// <summary>
				/// The string key is the motive's enum name plus "Curse", so Hunger looks up
				/// "HungerCurse"; each motive offered needs a matching localized string.
				/// </summary>
				protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
				{
					return global::Sims3.Gameplay.Objects.Alchemy.MagicWand.LocalizeString(actor.IsFemale, mMotiveAffected.ToString() + "Curse", new object[0]);
				}

				/// <summary>
				/// Casting a curse on oneself is refused before the shared spell checks run.
				/// </summary>
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (a == target)
					{
						return false;
					}
					return CommonSpellTests(a, target, isAutonomous, ref greyedOutTooltipCallback);
				}

				/// <summary>
				/// Adds one entry per motive whose threshold the caster's Spellcasting level meets.
				/// Entries are added in the order of the if blocks, not in index order. For
				/// example, a level that meets indices 0 and 1 but not the others yields the hunger
				/// (or thirst) entry first and then Bladder.
				/// </summary>
				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results)
				{
					int skillLevel = actor.SkillManager.GetSkillLevel(SkillNames.Spellcasting);
					if (skillLevel >= kMotiveCurseUnlockLevels[1])
					{
						// A vampire target gets a VampireThirst curse in place of Hunger, and it
						// unlocks at the same threshold.
						if (target.SimDescription.IsVampire)
						{
							results.Add(new InteractionObjectPair(new CastMotiveCurse.Definition(CommodityKind.VampireThirst, kMotiveCurseUnlockLevels[1]), target));
						}
						else
						{
							results.Add(new InteractionObjectPair(new CastMotiveCurse.Definition(CommodityKind.Hunger, kMotiveCurseUnlockLevels[1]), target));
						}
					}
					if (skillLevel >= kMotiveCurseUnlockLevels[0])
					{
						results.Add(new InteractionObjectPair(new CastMotiveCurse.Definition(CommodityKind.Bladder, kMotiveCurseUnlockLevels[0]), target));
					}
					if (skillLevel >= kMotiveCurseUnlockLevels[2])
					{
						results.Add(new InteractionObjectPair(new CastMotiveCurse.Definition(CommodityKind.Energy, kMotiveCurseUnlockLevels[2]), target));
					}
					if (skillLevel >= kMotiveCurseUnlockLevels[5])
					{
						results.Add(new InteractionObjectPair(new CastMotiveCurse.Definition(CommodityKind.Social, kMotiveCurseUnlockLevels[5]), target));
					}
					if (skillLevel >= kMotiveCurseUnlockLevels[3])
					{
						results.Add(new InteractionObjectPair(new CastMotiveCurse.Definition(CommodityKind.Hygiene, kMotiveCurseUnlockLevels[3]), target));
					}
					if (skillLevel >= kMotiveCurseUnlockLevels[4])
					{
						results.Add(new InteractionObjectPair(new CastMotiveCurse.Definition(CommodityKind.Fun, kMotiveCurseUnlockLevels[4]), target));
					}
				}

				public InteractionVisualTypes GetVisualType
				{
					get
					{
						return InteractionVisualTypes.Trait;
					}
				}

				/// <summary>
				/// The trait icon and the menu path icon use the same spellcasting talent image.
				/// </summary>
				public ResourceKey GetTraitIcon(Sim actor, GameObject target)
				{
					return ResourceKey.CreatePNGKey("trait_SpellcastingTalent_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
				}

				public ResourceKey GetPathIcon(Sim actor, GameObject target)
				{
					return ResourceKey.CreatePNGKey("trait_SpellcastingTalent_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
				}
			}
		}

		public sealed class CastFireBlastTerrain : TerrainInteraction
		{
			private sealed class Definition : InteractionDefinition<Sim, Terrain, CastFireBlastTerrain>, IOverridesVisualType, IHasTraitIcon, IHasMenuPathIcon
			{
				public override string[] GetPath(bool isFemale)
				{
					return new string[1] { global::Sims3.Gameplay.Objects.Alchemy.MagicWand.LocalizeString(isFemale, "CastSpell", new object[0]) + Localization.Ellipsis };
				}

				/// <summary>
				/// Runs the base test first, then rejects points with no lot, hits that are voice
				/// or vertical object types, and points the actor cannot route to. Only when all of
				/// these pass does it return the base test's result.
				/// </summary>
				public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					InteractionTestResult interactionTestResult = base.Test(ref parameters, ref greyedOutTooltipCallback);
					if (interactionTestResult != InteractionTestResult.Pass)
					{
						return interactionTestResult;
					}
					Vector3 point = parameters.Hit.mPoint;
					// A LotId of ulong.MaxValue is what the lot lookup returns when no lot is at
					// the point, and the spell is not offered there.
					if (LotManager.GetLotAtPoint(point).LotId == ulong.MaxValue)
					{
						return InteractionTestResult.Def_TestFailed;
					}
					if (parameters.Hit.mType == GameObjectHitType.Voice || parameters.Hit.mType == GameObjectHitType.VerticalObject || parameters.Hit.mType == GameObjectHitType.ShortVerticalObject || parameters.Hit.mType == GameObjectHitType.TallVerticalObject)
					{
						return InteractionTestResult.Gen_BadTerrainType;
					}
					// Checks only that the clicked point is routable. Run later plans its own
					// route to within kRoutingDistance of that point.
					if (!parameters.Actor.CreateRoute().IsPointRoutable(parameters.Hit.mPoint))
					{
						return InteractionTestResult.GenericFail;
					}
					return base.Test(ref parameters, ref greyedOutTooltipCallback);
				}

				/// <summary>
				/// Per-sim gate: the caster needs the hidden witch trait, a wand, and a
				/// Spellcasting level of at least kSpellLevels[4].
				/// </summary>
				protected override bool Test(Sim actor, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (!actor.HasTrait(TraitNames.WitchHiddenTrait))
					{
						return false;
					}
					if (!global::Sims3.Gameplay.Objects.Alchemy.MagicWand.HasWand(actor))
					{
						return false;
					}
					if (actor.SkillManager.GetSkillLevel(SkillNames.Spellcasting) < kSpellLevels[4])
					{
						return false;
					}
					return true;
				}

				public InteractionVisualTypes GetVisualType
				{
					get
					{
						return InteractionVisualTypes.Trait;
					}
				}

				public ResourceKey GetTraitIcon(Sim actor, GameObject target)
				{
					return ResourceKey.CreatePNGKey("trait_SpellcastingTalent_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
				}

				public ResourceKey GetPathIcon(Sim actor, GameObject target)
				{
					return ResourceKey.CreatePNGKey("trait_SpellcastingTalent_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
				}
			}

			/// <summary>
			/// Run passes this radius to PlanToPointRadius, so the sim stops up to this far from
			/// the clicked point rather than on it.
			/// </summary>
			[Tunable]
			[TunableComment("The radius to route to the clicked spot on the terrain before igniting a fire. 0.0+")]
			private static float kRoutingDistance = 2f;

			public static readonly InteractionDefinition Singleton = new Definition();

			/// <summary>
			/// Set in Run once a wand is chosen. Cleanup calls FinishUsing only when this is
			/// non-null, so an early exit before a wand is found releases nothing.
			/// </summary>
			private MagicWand mWand;

			/// <summary>
			/// Holds whichever effect the last event handler started, so Cleanup can stop and
			/// dispose it.
			/// </summary>
			private VisualEffect mSpellEffect;

			public override ThumbnailKey GetIconKey()
			{
				return new ThumbnailKey(ResourceKey.CreatePNGKey("w_cast_spell", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7)), ThumbnailSize.Medium);
			}

			/// <summary>
			/// Returns true only in the success branch. It returns false when no wand is available,
			/// when the route fails or ends in a pool, and on a failed or epic-failed roll.
			/// </summary>
			protected override bool Run()
			{
				bool success = false;
				// Adds the skill element before reading it back, so a caster who has never used
				// Spellcasting still has an element to read.
				Actor.SkillManager.AddElement(SkillNames.Spellcasting);
				SpellcastingSkill skill = Actor.SkillManager.GetElement(SkillNames.Spellcasting) as SpellcastingSkill;
				mWand = global::Sims3.Gameplay.Objects.Alchemy.MagicWand.GetWandToUse(Actor, skill);
				if (mWand == null)
				{
					return false;
				}
				mWand.PrepareForUse(Actor);
				Vector3 targetPosition = GetTargetPosition();
				Route route = Actor.CreateRoute();
				// The route is limited to the target point's lot and room and ends facing the
				// target, within kRoutingDistance of it.
				RoutePlanResult routePlanResult = route.PlanToPointRadius(targetPosition, kRoutingDistance, RouteOrientationPreference.TowardsObject, LotManager.GetLotAtPoint(targetPosition).LotId, new int[1] { World.GetRoomId(targetPosition) });
				// A planned route is still rejected if its destination lies in a pool, and the sim
				// plays the route failure reaction.
				if (!routePlanResult.Succeeded() || World.IsInPool(routePlanResult.mDestination))
				{
					Actor.PlayRouteFailure();
					return false;
				}
				if (!Actor.DoRoute(route))
				{
					return false;
				}
				StandardEntry();
				BeginCommodityUpdates();
				EnterStateMachine("FireIceBlast", "Enter", "x");
				// The "noWand" and "isSkilled" parameters must be set before any AnimateSim call
				// so the state machine can pick matching clips. Bare MagicHands casts set noWand
				// to true, and isSkilled turns on at kExpertLevel.
				if (mWand is MagicHands)
				{
					SetParameter("noWand", true);
				}
				else
				{
					SetParameter("noWand", false);
				}
				SetActor("wand", mWand);
				SetParameter("isSkilled", skill.SkillLevel >= kExpertLevel);
				// Each handler runs at most once, when the state machine raises its event number,
				// and only the handler starts the visual effect.
				AddOneShotScriptEventHandler(101u, OnSuccess);
				AddOneShotScriptEventHandler(102u, OnFail);
				AddOneShotScriptEventHandler(103u, OnEpicFail);
				// Fatigue is drained before the roll, so the caster pays it whatever the outcome.
				DrainMotives();
				// There are two rolls: epic fail is tried only after success fails. With a success
				// chance of 0.6 and an epic fail chance of 0.25, the outcomes are 60% success, 0.4
				// × 0.25 = 10% epic fail and 30% plain fail.
				if (RandomUtil.RandomChance(mWand.SuccessChance(Actor, SpellType.FireBlast, skill.SkillLevel)))
				{
					success = true;
					AnimateSim("SuccessIdle");
					AnimateSim("Success");
					OnSpellSuccess();
				}
				else if (RandomUtil.RandomChance(mWand.EpicFailChance(Actor)))
				{
					success = false;
					AnimateSim("EpicFail");
					OnSpellEpicFailure();
				}
				else
				{
					success = false;
					AnimateSim("Fail");
				}
				// kCastSpell is sent for every outcome, after the animation has played.
				EventTracker.SendEvent(EventTypeId.kCastSpell, Actor);
				EndCommodityUpdates(success);
				StandardExit();
				return success;
			}

			private void DrainMotives()
			{
				// Shares the CastFireBlast drain constant and passes it negated, so both fire
				// spells cost the same fatigue.
				mWand.DrainMotive(Actor, CommodityKind.MagicFatigue, -global::Sims3.Gameplay.Objects.Alchemy.MagicWand.CastFireBlast.kMotiveDrain);
			}

			private void OnSpellSuccess()
			{
				// On success, Fun rises by the same amount the fatigue drain uses.
				Actor.Motives.ChangeValue(CommodityKind.Fun, global::Sims3.Gameplay.Objects.Alchemy.MagicWand.CastFireBlast.kMotiveDrain);
				// The fire is placed at the target position, and StartedByWitch is set only when
				// AddFire actually returns a fire.
				Fire fire = FireManager.AddFire(GetTargetPosition(), true);
				if (fire != null)
				{
					fire.StartedByWitch = true;
				}
				EventTracker.SendEvent(EventTypeId.kCastFireBlast, Actor);
				EventTracker.SendEvent(EventTypeId.kFireBlastStartedFire, Actor);
			}

			/// <summary>
			/// Does nothing. The singed buff and the epic fail effect for this spell come from the
			/// OnEpicFail event handler.
			/// </summary>
			private void OnSpellEpicFailure()
			{
			}

			private void OnSuccess(StateMachineClient sender, IEvent evt)
			{
				mSpellEffect = VisualEffect.Create("ep7WandSpellFire_main");
				// Parenting the effect to the wand slot makes it follow the wand through the
				// animation.
				mSpellEffect.ParentTo(mWand, (Slot)831137836u);
				mSpellEffect.Start();
			}

			private void OnFail(StateMachineClient sender, IEvent evt)
			{
				mSpellEffect = VisualEffect.Create("ep7WandFail_main");
				mSpellEffect.ParentTo(mWand, (Slot)831137836u);
				mSpellEffect.Start();
			}

			private void OnEpicFail(StateMachineClient sender, IEvent evt)
			{
				mSpellEffect = VisualEffect.Create("ep7WandSpellFireFail_main");
				// Placed once at the wand slot's current position and facing the actor's forward
				// direction, not parented, so the effect stays where it was created.
				mSpellEffect.SetPosAndOrient(mWand.GetPositionOfSlot((Slot)831137836u), Actor.ForwardVector, Vector3.UnitY);
				mSpellEffect.Start();
				// The buff is given from the event handler, so the caster is singed only if the
				// state machine raises event 103.
				Actor.BuffManager.AddElement(BuffNames.Singed, Origin.FromSpell);
			}

			/// <summary>
			/// Releases the wand and the effect however Run ended. The null checks cover exits that
			/// happen before a wand was chosen or before any event started an effect.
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
				base.Cleanup();
			}
		}

		public sealed class CastIceBlastTerrain : InteractionGameObjectHit<Sim, IExtinguishable>
		{
			private sealed class Definition : InteractionDefinition<Sim, Fire, CastIceBlastTerrain>, IUsableDuringFire, IOverridesVisualType, IHasTraitIcon, IHasMenuPathIcon
			{
				/// <summary>
				/// Requires a wand and Spellcasting of at least kSpellLevels[5] before the base
				/// test runs. Unlike the fire blast, this spell has no witch trait check.
				/// </summary>
				public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					Sim sim = parameters.Actor as Sim;
					if (!global::Sims3.Gameplay.Objects.Alchemy.MagicWand.HasWand(sim))
					{
						return InteractionTestResult.Def_TestFailed;
					}
					if (parameters.Actor.SkillManager.GetSkillLevel(SkillNames.Spellcasting) < kSpellLevels[5])
					{
						return InteractionTestResult.Def_TestFailed;
					}
					return base.Test(ref parameters, ref greyedOutTooltipCallback);
				}

				public override string[] GetPath(bool isFemale)
				{
					return new string[1] { global::Sims3.Gameplay.Objects.Alchemy.MagicWand.LocalizeString(isFemale, "CastSpell", new object[0]) + Localization.Ellipsis };
				}

				protected override bool Test(Sim actor, Fire target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Fires that have already been destroyed are not offered as targets.
					return !target.HasBeenDestroyed;
				}

				public InteractionVisualTypes GetVisualType
				{
					get
					{
						return InteractionVisualTypes.Trait;
					}
				}

				public ResourceKey GetTraitIcon(Sim actor, GameObject target)
				{
					return ResourceKey.CreatePNGKey("trait_SpellcastingTalent_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
				}

				public ResourceKey GetPathIcon(Sim actor, GameObject target)
				{
					return ResourceKey.CreatePNGKey("trait_SpellcastingTalent_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
				}
			}

			/// <summary>
			/// The radius is measured from the caster, not from the targeted fire, and is compared
			/// squared in OnSuccess.
			/// </summary>
			[Tunable]
			[TunableComment("The radius around the Caster that fires will get extinguished.")]
			private static float kRadiusToExtinguish = 20f;

			public static readonly InteractionDefinition Singleton = new Definition();

			private MagicWand mWand;

			private VisualEffect mSpellEffect;

			public override ThumbnailKey GetIconKey()
			{
				return new ThumbnailKey(ResourceKey.CreatePNGKey("w_cast_spell", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7)), ThumbnailSize.Medium);
			}

			protected override bool Run()
			{
				bool success = false;
				Actor.SkillManager.AddElement(SkillNames.Spellcasting);
				SpellcastingSkill skill = Actor.SkillManager.GetElement(SkillNames.Spellcasting) as SpellcastingSkill;
				mWand = global::Sims3.Gameplay.Objects.Alchemy.MagicWand.GetWandToUse(Actor, skill);
				if (mWand == null)
				{
					return false;
				}
				mWand.PrepareForUse(Actor);
				GetTargetPosition();
				// The sim runs to the fire, and the route comes from the fire's own
				// PlanRouteToExtinguish. A failed plan or a failed route ends Run before any mana
				// cost.
				RequestWalkStyle(Sim.WalkStyle.Run);
				Route route = Target.PlanRouteToExtinguish(Actor);
				if (!route.PlanResult.Succeeded() || !Actor.DoRoute(route))
				{
					return false;
				}
				StandardEntry();
				BeginCommodityUpdates();
				EnterStateMachine("FireIceBlast", "Enter", "x");
				if (mWand is MagicHands)
				{
					SetParameter("noWand", true);
				}
				else
				{
					SetParameter("noWand", false);
				}
				SetActor("wand", mWand);
				SetParameter("isSkilled", skill.SkillLevel >= kExpertLevel);
				AddOneShotScriptEventHandler(101u, OnSuccess);
				AddOneShotScriptEventHandler(102u, OnFail);
				AddOneShotScriptEventHandler(103u, OnEpicFail);
				DrainMotives();
				if (RandomUtil.RandomChance(mWand.SuccessChance(Actor, SpellType.IceBlast, skill.SkillLevel)))
				{
					success = true;
					AnimateSim("SuccessIdle");
					// Waits two sim minutes between the success idle and the success clip. The
					// fire blast has no such wait.
					Simulator.Sleep((uint)SimClock.ConvertToTicks(2f, TimeUnit.Minutes));
					AnimateSim("Success");
					OnSpellSuccess();
				}
				else if (RandomUtil.RandomChance(mWand.EpicFailChance(Actor)))
				{
					success = false;
					AnimateSim("EpicFail");
					OnSpellEpicFailure();
				}
				else
				{
					success = false;
					AnimateSim("Fail");
				}
				EventTracker.SendEvent(EventTypeId.kCastSpell, Actor);
				EndCommodityUpdates(success);
				StandardExit();
				return success;
			}

			private void DrainMotives()
			{
				mWand.DrainMotive(Actor, CommodityKind.MagicFatigue, -global::Sims3.Gameplay.Objects.Alchemy.MagicWand.CastIceBlast.kMotiveDrain);
			}

			private void OnSpellSuccess()
			{
				// Like the fire blast, success adds Fun equal to the drain amount.
				Actor.Motives.ChangeValue(CommodityKind.Fun, global::Sims3.Gameplay.Objects.Alchemy.MagicWand.CastIceBlast.kMotiveDrain);
				EventTracker.SendEvent(EventTypeId.kCastIceBlast, Actor);
			}

			private void OnSpellEpicFailure()
			{
				// Unlike the fire blast, the epic fail buff is given here in the roll branch, and
				// OnEpicFail only shows the effect.
				Actor.BuffManager.AddElement(BuffNames.SoCold, Origin.FromSpell);
			}

			/// <summary>
			/// The fires go out inside this event handler, so they are extinguished only if the
			/// state machine raises event 101. OnSpellSuccess just changes Fun and sends the event.
			/// </summary>
			private void OnSuccess(StateMachineClient sender, IEvent evt)
			{
				mSpellEffect = VisualEffect.Create("ep7WandSpellIce_main");
				mSpellEffect.ParentTo(mWand, (Slot)831137836u);
				mSpellEffect.Start();
				bool extinguishedAny = false;
				// The targeted fire is extinguished first, and the loop below skips it so it is
				// not extinguished twice.
				if (Target is Fire)
				{
					extinguishedAny = true;
					(Target as Fire).ExtinguishFire();
				}
				// Squaring the radius lets the loop compare squared distances without a square
				// root; the default 20 gives 400.
				float radiusSquared = kRadiusToExtinguish * kRadiusToExtinguish;
				// Only fires on the target's lot are scanned. Fires on other lots are left burning
				// even when they are within the radius.
				foreach (Fire fire in ((IGameObject)Target).LotCurrent.GetObjects<Fire>())
				{
					if (fire != Target && Actor.GetDistanceToObjectSquared(fire) <= radiusSquared)
					{
						extinguishedAny = true;
						fire.ExtinguishFire();
					}
				}
				// The firefighter event is sent once, however many fires went out.
				if (extinguishedAny)
				{
					EventTracker.SendEvent(EventTypeId.kFirefighterPutOutFire, Actor);
				}
			}

			private void OnFail(StateMachineClient sender, IEvent evt)
			{
				mSpellEffect = VisualEffect.Create("ep7WandFail_main");
				mSpellEffect.ParentTo(mWand, (Slot)831137836u);
				mSpellEffect.Start();
			}

			private void OnEpicFail(StateMachineClient sender, IEvent evt)
			{
				mSpellEffect = VisualEffect.Create("ep7WandSpellIceFail_main");
				mSpellEffect.ParentTo(mWand, (Slot)831137836u);
				mSpellEffect.Start();
			}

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
				base.Cleanup();
			}
		}

		public sealed partial class CastIceBlastPlumbing : global::Sims3.Gameplay.Interactions.Interaction<Sim, GameObject>
		{
			private MagicWand mWand;

			private VisualEffect mSpellEffect;

			public override ThumbnailKey GetIconKey()
			{
				return new ThumbnailKey(ResourceKey.CreatePNGKey("w_cast_spell", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7)), ThumbnailSize.Medium);
			}

			/// <summary>
			/// Follows the same order as the terrain spells, but uses ShowSuccessVfx, ShowFailVfx
			/// and ShowEpicFailVfx for events 101 to 103.
			/// </summary>
			protected override bool Run()
			{
				bool success = false;
				Actor.SkillManager.AddElement(SkillNames.Spellcasting);
				SpellcastingSkill skill = Actor.SkillManager.GetElement(SkillNames.Spellcasting) as SpellcastingSkill;
				mWand = global::Sims3.Gameplay.Objects.Alchemy.MagicWand.GetWandToUse(Actor, skill);
				if (mWand == null)
				{
					return false;
				}
				mWand.PrepareForUse(Actor);
				Route route = Actor.CreateRoute();
				// The sim stops between 0.5 and kRoutingDistance from the target, choosing the
				// spot nearest its starting point, on the target's lot and in its room, facing the
				// object.
				RoutePlanResult routePlanResult = route.PlanToPointRadialRange(Target.Position, 0.5f, CastIceBlastPlumbing.kRoutingDistance, RouteDistancePreference.PreferNearestToRouteOrigin, RouteOrientationPreference.TowardsObject, Target.LotCurrent.LotId, new int[1] { Target.RoomId });
				if (!routePlanResult.Succeeded() || !Actor.DoRoute(route))
				{
					return false;
				}
				StandardEntry();
				BeginCommodityUpdates();
				EnterStateMachine("FireIceBlast", "Enter", "x");
				if (mWand is MagicHands)
				{
					SetParameter("noWand", true);
				}
				else
				{
					SetParameter("noWand", false);
				}
				SetActor("wand", mWand);
				SetParameter("isSkilled", skill.SkillLevel >= kExpertLevel);
				AddOneShotScriptEventHandler(101u, ShowSuccessVfx);
				AddOneShotScriptEventHandler(102u, ShowFailVfx);
				AddOneShotScriptEventHandler(103u, ShowEpicFailVfx);
				DrainMotives();
				if (RandomUtil.RandomChance(mWand.SuccessChance(Actor, SpellType.IceBlast, skill.SkillLevel)))
				{
					success = true;
					AnimateSim("SuccessIdle");
					// As with the ice blast on fire, a two sim minute pause comes before the
					// success clip.
					Simulator.Sleep((uint)SimClock.ConvertToTicks(2f, TimeUnit.Minutes));
					AnimateSim("Success");
					OnSpellSuccess();
				}
				else if (RandomUtil.RandomChance(mWand.EpicFailChance(Actor)))
				{
					success = false;
					AnimateSim("EpicFail");
					OnSpellEpicFailure();
				}
				else
				{
					success = false;
					AnimateSim("Fail");
				}
				EventTracker.SendEvent(EventTypeId.kCastSpell, Actor);
				EndCommodityUpdates(success);
				StandardExit();
				return success;
			}

			private void DrainMotives()
			{
				// Uses the same CastIceBlast drain constant as the ice blast on fire, so both cost
				// the same fatigue.
				mWand.DrainMotive(Actor, CommodityKind.MagicFatigue, -global::Sims3.Gameplay.Objects.Alchemy.MagicWand.CastIceBlast.kMotiveDrain);
			}
		}
	}
}

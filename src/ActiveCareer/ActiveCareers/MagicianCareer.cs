/*
 * Defines a magician performance career and the interactions it offers: solo tricks done on the
 * actor or on a running show, social tricks done on another sim, and a stage trick that brings an
 * audience member up to be levitated. Career level decides which tricks appear and pass their
 * tests, with a sim on the magician service treated as level 10; it is compared against per-trick
 * unlock tables. A stage trick picks a volunteer, pushes a ParticipateInStageTrick route onto
 * them, runs a MagicianSocialTricks instance synchronously and then walks them back. Each hand-off
 * polls RouteComplete and exit reasons between Simulator.Sleep calls. The appearing-objects table
 * is read from XML by the first career object built and shared by all later ones.
 */
using System;
using System.Collections.Generic;
using Sims3.UI;
using Sims3.UI.ObjectPicker;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Passport;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.CAS;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Services;

namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
	/// <summary>
	/// Career class whose overrides hand its base performance career the tunables, localization
	/// keys, name tables and trick lists it asks for. The nested interaction classes read its
	/// mLevel and StagePerformingOn through actor.Occupation.
	/// </summary>
	public class MagicianCareer : PerformanceCareer
	{
		/// <summary>
		/// One interaction class serves all six solo tricks; every override reads the trick type
		/// from its Definition and branches on it.
		/// </summary>
		public class MagicianSoloTricks : PerformanceCareer.PerformanceTrick
		{
			/// <summary>
			/// Each instance carries one trick type. Singleton is built with the parameterless
			/// constructor, and AddInteractions expands it into one definition per trick.
			/// </summary>
			public sealed class Definition : InteractionDefinition<Sim, IGameObject, MagicianSoloTricks>, IUsableDuringShow
			{
				public PerformanceTricks mTrickType;

				public Definition()
				{
				}

				public Definition(PerformanceTricks type)
				{
					mTrickType = type;
				}

				public override string[] GetPath(bool isFemale)
				{
					return new string[] { MagicianPieMenuLabel };
				}

				public override string GetInteractionName(ref InteractionInstanceParameters parameters)
				{
					// The key is "Perform" followed by the name GetTrickName returns for this
					// trick, looked up in the magic skill's string table.
					return MagicSkill.LocalizeString("Perform" + PerformanceCareer.GetTrickName(mTrickType), new object[0]);
				}

				protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
				{
					// The type is copied onto the instance before Init. The overrides below still
					// read it back from InteractionDefinition rather than from this field.
					MagicianSoloTricks s = new MagicianSoloTricks();
					s.mTrickType = mTrickType;
					s.Init(ref parameters);
					return s;
				}

				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, IGameObject target, List<InteractionObjectPair> results)
				{
					// The six pairs are added only for sims whose occupation is this career; each
					// keeps the original pair's target.
					MagicianCareer s = (actor.Occupation as MagicianCareer);
					if (s != null)
					{
						results.Add(new InteractionObjectPair(new Definition(PerformanceTricks.FireBall), iop.Target));
						results.Add(new InteractionObjectPair(new Definition(PerformanceTricks.FreeBirds), iop.Target));
						results.Add(new InteractionObjectPair(new Definition(PerformanceTricks.InstantCards), iop.Target));
						results.Add(new InteractionObjectPair(new Definition(PerformanceTricks.WandIntoFlowers), iop.Target));
						results.Add(new InteractionObjectPair(new Definition(PerformanceTricks.LevitateSelf), iop.Target));
						results.Add(new InteractionObjectPair(new Definition(PerformanceTricks.AppearingObjects), iop.Target));
					}
				}

				/// <summary>
				/// Passes for a career magician or a service magician whose level reaches the
				/// trick's unlock entry, on one of two targets: a show controller with a show in
				/// progress, or the actor itself.
				/// </summary>
				protected override bool Test(Sim actor, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					MagicianCareer s = actor.Occupation as MagicianCareer;
					if ((s == null) && !(actor.Service is Sims3.Gameplay.Services.Magician))
					{
						return false;
					}
					// A sim on the magician service may have no MagicianCareer, so it is given
					// level 10 and s is never read for it.
					int num2 = (actor.Service is Sims3.Gameplay.Services.Magician) ? 10 : s.mLevel;
					Sim a = target as Sim;
					// Show-controller targets must not also be sims, and a show must already be
					// running on them.
					if (target is IShowController)
					{
						if (a != null)
						{
							return false;
						}
						if (a == actor)
						{
							return false;
						}
						IShowController controller = target as IShowController;
						if (!controller.IsAShowInProgress())
						{
							return false;
						}
					}
					else
					{
						// Any other target must be the performing sim itself, so off-stage solo
						// tricks are self-targeted.
						if (a == null)
						{
							return false;
						}
						if (actor != a)
						{
							return false;
						}
					}
					// The unlock array is indexed by the trick's integer value. With the defaults
					// {1,1,2,4,4,10}, a level 4 career passes every entry but the last.
					return (num2 >= kSoloTrickUnlockLevels[(int)mTrickType]);
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			/// <summary>
			/// Hidden prop created for Appearing Objects; destroyed and cleared in Cleanup.
			/// </summary>
			private IGameObject mSummonedObject;

			/// <summary>
			/// Hidden gnome prop created alongside the summoned object; also destroyed in Cleanup.
			/// </summary>
			private IGameObject mGnomeObject;

			/// <summary>
			/// Jig produced by the route step, kept so Cleanup can destroy it.
			/// </summary>
			private SocialJigOnePerson mPerformerJig;

			public MagicianSoloTricks()
				: base()
			{
			}

			/// <summary>
			/// Routes the actor to slot RoutingSlot_3 of a jig named "LevitateMagicianSoloJig". The
			/// jig is stored even when routing fails, so it is always cleaned up.
			/// </summary>
			protected override bool RouteToPerformanceJig()
			{
				SocialJigOnePerson jig = null;
				bool  flag = CareerRouteToPerformanceJig(out jig, Actor, "LevitateMagicianSoloJig", Slot.RoutingSlot_3);
				mPerformerJig = jig;
				return flag;
			}

			/// <summary>
			/// Picks a large PNG icon per trick from the EP6 resource group. For LevitateSelf this
			/// getter also sets mIsLoopable, as JazzGraphName does.
			/// </summary>
			public override ThumbnailKey GetIconKey()
			{
				Definition trickDef = InteractionDefinition as Definition;
				ThumbnailKey key = ThumbnailKey.kInvalidThumbnailKey;
				switch (trickDef.mTrickType)
				{
					case PerformanceTricks.AppearingObjects:
						{
							key = new ThumbnailKey(ResourceKey.CreatePNGKey("w_appearing_objects", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP6)), ThumbnailSize.Large);
							break;
						}
					case PerformanceTricks.FireBall:
						{
							key = new ThumbnailKey(ResourceKey.CreatePNGKey("w_fireball", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP6)), ThumbnailSize.Large);
							break;
						}
					case PerformanceTricks.FreeBirds:
						{
							key = new ThumbnailKey(ResourceKey.CreatePNGKey("w_free_birds", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP6)), ThumbnailSize.Large);
							break;
						}
					case PerformanceTricks.InstantCards:
						{
							key = new ThumbnailKey(ResourceKey.CreatePNGKey("w_instant_cards", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP6)), ThumbnailSize.Large);
							break;
						}
					case PerformanceTricks.WandIntoFlowers:
						{
							key = new ThumbnailKey(ResourceKey.CreatePNGKey("w_wand_into_flowers", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP6)), ThumbnailSize.Large);
							break;
						}
					case PerformanceTricks.LevitateSelf:
						{
							key = new ThumbnailKey(ResourceKey.CreatePNGKey("w_levitate_self", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP6)), ThumbnailSize.Large);
							mIsLoopable = true;
							break;
						}
					default:
						{
							// Trick types not listed above fall back to the base class icon.
							key = base.GetIconKey();
							break;
						}
				}
				return key;
			}

			protected override string JazzGraphName
			{
				get
				{
					// Stays null for any trick type without a case below, since the switch has no
					// default.
					string str = null;
					Definition trickDef = InteractionDefinition as Definition;
					switch (trickDef.mTrickType)
					{
						case PerformanceTricks.AppearingObjects:
							{
							str = "PerformAppearingObjects";
							break;
							}
						case PerformanceTricks.FireBall:
							{
							str = "PerformFireball";
							break;
							}
						case PerformanceTricks.FreeBirds:
							{
							str = "PerformFreeBirds";
							break;
							}
						case PerformanceTricks.InstantCards:
							{
							str = "PerformInstantCards";
							break;
							}
						case PerformanceTricks.WandIntoFlowers:
							{
							str = "PerformWandIntoFlowers";
							break;
							}
						case PerformanceTricks.LevitateSelf:
							{
							str = "PerformLevitateSelf";
							mIsLoopable = true;
							break;
							}
					}
					return str;
				}
			}

			protected override bool UseJazzPracticeTrickState
			{
				get
				{
					return true;
				}
			}

			protected override bool UseJazzTrickNameParameter
			{
				get
				{
					return false;
				}
			}

			protected override bool UseRareFailure
			{
				get
				{
					// Only FireBall, FreeBirds and WandIntoFlowers use the rare-failure path; the
					// other three listed tricks, and any unlisted type, return false.
					bool result = false;
					Definition trickDef = InteractionDefinition as Definition;
					switch (trickDef.mTrickType)
					{
						case PerformanceTricks.FireBall:
						case PerformanceTricks.FreeBirds:
						case PerformanceTricks.WandIntoFlowers:
							result = true;
							break;
						case PerformanceTricks.AppearingObjects:
						case PerformanceTricks.InstantCards:
						case PerformanceTricks.LevitateSelf:
							result = false;
							break;
					}
					return result;
				}
			}

			protected override bool UseRareSuccess
			{
				get
				{
					Definition trickDef = InteractionDefinition as Definition;
					// A sim performing a service counts as skill 10; otherwise the level of the
					// career's associated skill (Magic) is used. With
					// kMinSkillLevelForHoudiniGnome at 7, skill 6 returns false and skill 7
					// returns true, and only for Appearing Objects.
					int num = Actor.IsPerformingAService ? 10 : Actor.SkillManager.GetSkillLevel(Actor.OccupationAsPerformanceCareer.GetAssociatedSkill());
					if ((num >= kMinSkillLevelForHoudiniGnome) && (trickDef.mTrickType == PerformanceTricks.AppearingObjects))
					{
						return true;
					}
					return false;
				}
			}

			protected override bool UseJazzSkillLevelParameter
			{
				get
				{
					return true;
				}
			}

			protected override void AddBuffs(Sim Actor)
			{
				// Applies the Embarrassed buff with the tunable strength and duration, tagged as
				// coming from a public failure.
				Actor.BuffManager.AddElement(BuffNames.Embarrassed, kEmbarrassedBuffAffect, kEmbarrassedBuffDuration, Origin.FromPublicFailure);
			}

			/// <summary>
			/// Only Appearing Objects needs props. Both are created at the target's position and
			/// level, facing UnitZ, hidden, and registered with the state machine under the actor
			/// names the trick's graph uses.
			/// </summary>
			protected override void CreatePropActors()
			{
				Definition trickDef = InteractionDefinition as Definition;
				if (trickDef.mTrickType == PerformanceTricks.AppearingObjects)
				{
					// Picks a row by weight from the three parallel arrays filled by
					// ParseObjectsForMagicTricks. Name, weight and product version at the same
					// index belong to one XML row.
					int index = RandomUtil.GetWeightedIndex(kObjectsToMakeAppearInMagicTrickWeights);
					mSummonedObject = GlobalFunctions.CreateObject(kObjectsToMakeAppearInMagicTricks[index], kObjectsToMakeAppaerInMagicTrickProductVersion[index], Target.Position, Target.Level, Vector3.UnitZ, "Sims3.Gameplay.Core.Null", null);
					mSummonedObject.SetHiddenFlags(HiddenFlags.Hidden);
					SetActor("conjureditem", mSummonedObject);
					// The gnome is created on every Appearing Objects run, not only when
					// UseRareSuccess holds.
					mGnomeObject = GlobalFunctions.CreateObject("magicGnomeMagician", ProductVersion.EP6, Target.Position, Target.Level, Vector3.UnitZ, "Sims3.Gameplay.Core.Null", null);
					mGnomeObject.SetHiddenFlags(HiddenFlags.Hidden);
					SetActor("gnomehoudini", mGnomeObject);
				}
			}

			/// <summary>
			/// Posts a stage effect only when the actor is a MagicianCareer performing on a stage,
			/// and only for LevitateSelf.
			/// </summary>
			protected override void OnEnterStageEffects()
			{
				Definition trickDef = InteractionDefinition as Definition;
				MagicianCareer performanceCareerOwner = (Actor.Occupation as MagicianCareer);
				ShowEventType eventEffectType = ShowEventType.kShowEffect1;
				bool hasEffect = false;
				if ((performanceCareerOwner == null) || (performanceCareerOwner.StagePerformingOn == null))
				{
					return;
				}
				switch (trickDef.mTrickType)
				{
					case PerformanceTricks.LevitateSelf:
						{
							eventEffectType = ShowEventType.kShowEffect1;
							hasEffect = true;
							break;
						}
				}
				if (hasEffect)
				{
					performanceCareerOwner.StagePerformingOn.PostEvent(eventEffectType);
				}
			}

			protected override void OnExitStageEffects()
			{
				Definition trickDef = InteractionDefinition as Definition;
				MagicianCareer performanceCareerOwner = (Actor.Occupation as MagicianCareer);
				ShowEventType eventEffectType = ShowEventType.kShowEffect1;
				bool hasEffect = false;
				// The fire/smoke event for FireBall is sent before the stage check, so it fires
				// off-stage too.
				if (trickDef.mTrickType == PerformanceTricks.FireBall)
				{
					EventTracker.SendEvent(EventTypeId.kFireOrSmokeEmission, Actor, null);
				}
				if ((performanceCareerOwner == null) || (performanceCareerOwner.StagePerformingOn == null))
				{
					return;
				}
				switch (trickDef.mTrickType)
				{
					case PerformanceTricks.LevitateSelf:
						{
							eventEffectType = ShowEventType.kShowEffect1;
							hasEffect = true;
							break;
						}
				}
				if (hasEffect)
				{
					performanceCareerOwner.StagePerformingOn.PostEvent(eventEffectType);
				}
			}

			/// <summary>
			/// Maps each trick to the stage effect posted when it succeeds: FireBall uses
			/// kShowEffect6, the other four listed use kShowEffect1, and LevitateSelf posts
			/// nothing. Nothing is posted when the actor is not on a stage.
			/// </summary>
			protected override void StartSuccessStageEffect(StateMachineClient sender, IEvent evt)
			{
				Definition trickDef = InteractionDefinition as Definition;
				MagicianCareer performanceCareerOwner = (Actor.Occupation as MagicianCareer);
				ShowEventType eventEffectType = ShowEventType.kShowEffect1;
				bool hasEffect = false;
				if ((performanceCareerOwner == null) || (performanceCareerOwner.StagePerformingOn == null))
				{
					return;
				}
				switch (trickDef.mTrickType)
				{
					case PerformanceTricks.AppearingObjects:
						{
							eventEffectType = ShowEventType.kShowEffect1;
							hasEffect = true;
							break;
						}
					case PerformanceTricks.FireBall:
						{
							eventEffectType = ShowEventType.kShowEffect6;
							hasEffect = true;
							break;
						}
					case PerformanceTricks.FreeBirds:
						{
							eventEffectType = ShowEventType.kShowEffect1;
							hasEffect = true;
							break;
						}
					case PerformanceTricks.InstantCards:
						{
							eventEffectType = ShowEventType.kShowEffect1;
							hasEffect = true;
							break;
						}
					case PerformanceTricks.WandIntoFlowers:
						{
							eventEffectType = ShowEventType.kShowEffect1;
							hasEffect = true;
							break;
						}
				}
				if (hasEffect)
				{
					performanceCareerOwner.StagePerformingOn.PostEvent(eventEffectType);
				}
			}

			/// <summary>
			/// For Appearing Objects the reward is a new gnome added to the actor's inventory by
			/// name and product version. The hidden gnome prop is a separate object that Cleanup
			/// destroys.
			/// </summary>
			protected override void HandleRareSuccess()
			{
				Definition trickDef = InteractionDefinition as Definition;
				if (trickDef.mTrickType == PerformanceTricks.AppearingObjects)
				{
					Actor.TryAddObjectToInventory("magicGnomeMagician", ProductVersion.EP6);
				}
			}

			/// <summary>
			/// Destroys the jig and both props if present, clearing each reference so a second
			/// Cleanup does nothing, then lets the base class clean up.
			/// </summary>
			public override void Cleanup()
			{
				if (mPerformerJig != null)
				{
					mPerformerJig.Destroy();
					mPerformerJig = null;
				}
				if (mSummonedObject != null)
				{
					DestroyObject(mSummonedObject);
					mSummonedObject = null;
				}
				if (mGnomeObject != null)
				{
					DestroyObject(mGnomeObject);
					mGnomeObject = null;
				}
				base.Cleanup();
			}
		}

		/// <summary>
		/// Social trick done by a magician on another sim. It either runs as an ordinary social
		/// with routing, or it is pushed from the stage trick onto a volunteer already brought to
		/// the stage.
		/// </summary>
		public class MagicianSocialTricks : SocialInteraction
		{
			/// <summary>
			/// Carries the trick type plus two stage flags. CreateInstance copies the type and the
			/// pushed-from-stage flag onto each instance.
			/// </summary>
			public new class Definition : SocialInteractionDefinition<MagicianSocialTricks>, IUsableDuringShow
			{
				public MagicianSocialTrickTypes mTrickType;
				/// <summary>
				/// When true, the instance positions both sims on a two-person jig itself instead
				/// of using normal social routing.
				/// </summary>
				private bool mPushedFromStage;
				/// <summary>
				/// Lets Test pass while the actor's show is in progress; only the PerformanceTricks
				/// constructor sets it.
				/// </summary>
				private bool mOverrideStageCheck;

				public Definition()
				{
				}

				public Definition(MagicianSocialTrickTypes trickType)
				{
					mTrickType = trickType;
					mPushedFromStage = false;
				}

				/// <summary>
				/// The argument is ignored; this constructor always yields a stage-pushed Levitate
				/// Sim definition that bypasses the show-in-progress check.
				/// </summary>
				public Definition(PerformanceTricks trickType)
					: this(MagicianSocialTrickTypes.LevitateSim)
				{
					mPushedFromStage = true;
					mOverrideStageCheck = true;
				}

				/// <summary>
				/// Setter used by PushTrickInteraction to configure the shared Singleton before
				/// creating an instance from it.
				/// </summary>
				public MagicianSocialTrickTypes TrickTypeDefined
				{
					get
					{
						return mTrickType;
					}
					set
					{
						mTrickType = value;
					}
				}

				public bool PushedFromStageDefined
				{
					get
					{
						return mPushedFromStage;
					}
					set
					{
						mPushedFromStage = value;
					}
				}

				/// <summary>
				/// Each check returns false on its own, so the order only matters for cost.
				/// Swimming actors, non-magicians, toddler or younger targets, tricks not yet
				/// unlocked, hidden socials and targets whose current interaction forbids
				/// socializing all fail.
				/// </summary>
				protected override bool Test(Sim actor, Sim target, bool autonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					MagicianCareer performanceCareerOwner = (actor.Occupation as MagicianCareer);
					// Pregnancy blocks only the levitation trick; the other social tricks can
					// still target a pregnant sim.
					if (target.SimDescription.IsPregnant && (mTrickType == MagicianSocialTrickTypes.LevitateSim))
					{
						return false;
					}
					if (actor.Posture is SwimmingInPool)
					{
						return false;
					}
					if ((performanceCareerOwner == null) && !(actor.Service is Sims3.Gameplay.Services.Magician))
					{
						return false;
					}
					// A service magician is treated as level 10, and performanceCareerOwner is
					// only dereferenced when the actor is not a service magician.
					int num2 = (actor.Service is Sims3.Gameplay.Services.Magician) ? 10 : performanceCareerOwner.mLevel;
					if (!(actor.Service is Sims3.Gameplay.Services.Magician))
					{
						// A career magician in the middle of a show cannot start these socially
						// unless the definition came from the stage path.
						if (performanceCareerOwner.IsPerformingAShow && !mOverrideStageCheck)
						{
							return false;
						}
					}
					Sim sim = target;
					if (((sim == null) || (sim == actor)) || sim.SimDescription.ToddlerOrBelow)
					{
						return false;
					}
					// Indexed by MagicianSocialTrickTypes order. With defaults {1,2,3,10}, a level
					// 2 career gets Appearing Butterflies and Coin From Ear but not Social
					// Fireball (3) or Levitate Sim (10).
					if (num2 < kSocialTrickUnlockLevels[(int)mTrickType])
					{
						return false;
					}
					if (!actor.SimDescription.ShowSocialsOnSim)
					{
						return false;
					}
					if (!sim.SimDescription.ShowSocialsOnSim)
					{
						return false;
					}
					IPreventSocialization target2 = target.CurrentInteraction as IPreventSocialization;
					if ((target2 != null) && !target2.SocializationAllowed(actor, target))
					{
						return false;
					}
					return true;
				}

				/// <summary>
				/// Besides copying the type and flag, chooses the animation graph name that Run
				/// enters. A type outside the four cases leaves mJazzGraphName null.
				/// </summary>
				protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
				{
					MagicianSocialTricks instance = base.CreateInstance(ref parameters) as MagicianSocialTricks;
					instance.mTrickType = mTrickType;
					instance.mPushedFromStage = mPushedFromStage;
					switch (mTrickType)
					{
						case MagicianSocialTrickTypes.AppearingButterflies:
							instance.mJazzGraphName = "PerformAppearingButterflies";
							break;
						case MagicianSocialTrickTypes.CoinFromEar:
							instance.mJazzGraphName = "PerformCoinFromEar";
							break;
						case MagicianSocialTrickTypes.SocialFireball:
							instance.mJazzGraphName = "PerformSocialFireball";
							break;
						case MagicianSocialTrickTypes.LevitateSim:
							instance.mJazzGraphName = "PerformLevitateSim";
							break;
					}
					return instance;
				}

				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results)
				{
					// Offers all four social tricks to career magicians; Test then filters them by
					// level and target.
					MagicianCareer performanceCareerOwner = (actor.Occupation as MagicianCareer);
					if (performanceCareerOwner != null)
					{
						results.Add(new InteractionObjectPair(new Definition(MagicianSocialTrickTypes.AppearingButterflies), target));
						results.Add(new InteractionObjectPair(new Definition(MagicianSocialTrickTypes.CoinFromEar), target));
						results.Add(new InteractionObjectPair(new Definition(MagicianSocialTrickTypes.SocialFireball), target));
						results.Add(new InteractionObjectPair(new Definition(MagicianSocialTrickTypes.LevitateSim), target));
					}
				}

				public override string[] GetPath(bool isFemale)
				{
					return new string[] { MagicianPieMenuLabel };
				}

				public override string GetInteractionName(ref InteractionInstanceParameters parameters)
				{
					// Enum names are appended directly, so CoinFromEar looks up
					// "Interactions/MagicianSocialTricks:CoinFromEar" in the actor's gender form.
					return Localization.LocalizeString(((Sim)parameters.Actor).IsFemale, kLocalizationNamespace + mTrickType, new object[0]);
				}
			}

			/// <summary>
			/// Typed as Definition rather than InteractionDefinition so MagicianStageTricks can
			/// reach TrickTypeDefined and PushedFromStageDefined.
			/// </summary>
			public static readonly Definition Singleton = new Definition();
			/// <summary>
			/// Eleven entries, indexed by skill level 0 through 10 after clamping in Run; higher
			/// skill gives a lower failure chance.
			/// </summary>
			[Tunable()]
			[TunableComment("Range: [0..1] Description:  percent chance of a fail when attempting tricks")]
			protected static float[] kFailChance = new float[] { 0.15F, 0.125F, 0.1F, 0.075F, 0.05F, 0.05F, 0.03F, 0.02F, 0.01F, 0.01F, 0.01F };
			[TunableComment("Experience earned for performing a social trick.")]
			[Tunable()]
			public static float kXPforPerformingSocialTricks = 10f;

			[TunableComment("Experience earned from failing a social trick.")]
			[Tunable()]
			public static float kXPforFailingSocialTricks = 5f;

			protected MagicianSocialTrickTypes mTrickType;

			/// <summary>
			/// Animation graph name chosen in Definition.CreateInstance.
			/// </summary>
			protected string mJazzGraphName;

			private bool mPushedFromStage;

			/// <summary>
			/// Levitate Sim gets its own EP6 icon; the other three use the base icon.
			/// </summary>
			public override ThumbnailKey GetIconKey()
			{
				ThumbnailKey key = ThumbnailKey.kInvalidThumbnailKey;
				Definition trickDef = InteractionDefinition as Definition;
				MagicianSocialTrickTypes type = trickDef.mTrickType;
				if (type == MagicianSocialTrickTypes.LevitateSim)
				{
					key = new ThumbnailKey(ResourceKey.CreatePNGKey("w_levitate_sim", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP6)), ThumbnailSize.Large);
				}
				else
				{
					key = base.GetIconKey();
				}
				return key;
			}

			/// <summary>
			/// Seats both sims (on a stage jig or through normal social routing) and checks the
			/// target is free. It then plays the trick, rolls success from skill and traits, awards
			/// career XP to non-service magicians and returns whether the trick succeeded.
			/// </summary>
			protected override bool Run()
			{
				// The jig is created out of the world for both paths but only used on the stage
				// path; Cleanup destroys it in either case.
				SocialJig = GlobalFunctions.CreateObjectOutOfWorld("SocialJigTwoPerson") as SocialJigTwoPerson;
				// Stage path: the jig is placed on the stage when possible, the target is routed
				// to side B and the social starts without routing. The other path starts the
				// social with normal routing.
				if (mPushedFromStage && (SocialJig != null))
				{
					// Only Levitate Sim is parented to the stage's trick slot; other types keep
					// the jig out of the world.
					if (((Actor.OccupationAsPerformanceCareer != null) && (mTrickType == MagicianSocialTrickTypes.LevitateSim)) && (Actor.OccupationAsPerformanceCareer.StagePerformingOn != null))
					{
						SocialJig.ParentToSlot(Actor.OccupationAsPerformanceCareer.StagePerformingOn, Actor.OccupationAsPerformanceCareer.StagePerformingOn.GetSlotToPerformTrickAtOnStage());
					}
					SocialJig.GetSlotForActor(Actor, true);
					Slot slot = SocialJig.GetSlotForActor(Target, false);
					// Passport sims are refused here after the jig exists; Cleanup still removes
					// it.
					if (Passport.Passport.IsPassportSim(Target))
					{
						return false;
					}
					Target.ClearExitReasons();
					// The target gets a high-priority participation interaction in TrickRoute
					// state, inserted next in its queue so it routes to jig side B while the actor
					// routes to side A.
					ParticipateInStageTrick jigOwnerParticipationInterac = ParticipateInStageTrick.Singleton.CreateInstance(SocialJig, Target, new InteractionPriority(InteractionPriorityLevel.RequiredNPCBehavior), true, true) as ParticipateInStageTrick;
					jigOwnerParticipationInterac.SetTrickRouteState(slot);
					Target.InteractionQueue.AddNext(jigOwnerParticipationInterac);
					if (!Actor.DoRoute(SocialJig.RouteToJigA(Actor)))
					{
						return false;
					}
					// Yields each tick until the target's route finishes, its route fails, or its
					// participation interaction leaves the queue; any of the three ends the wait.
					while (!jigOwnerParticipationInterac.RouteComplete && (!Target.HasExitReason(ExitReason.RouteFailed) && Target.InteractionQueue.HasInteraction(jigOwnerParticipationInterac)))
					{
						Simulator.Sleep(0u);
					}
					// Any exit reason left on either sim after the wait aborts the trick; exit
					// reasons are cleared first so a successful route does not carry stale ones
					// into the social.
					if (Actor.HasExitReason() || Target.HasExitReason())
					{
						return false;
					}
					Target.ClearExitReasons();
					Actor.ClearExitReasons();
					if (!BeginSocialInteractionNoRouting(new SocialInteractionB.Definition(null, MagicianCareer.LocalizeString("WatchingIllusion", new object[0]), false), true))
					{
						return false;
					}
				}
				else if (!BeginSocialInteraction(new SocialInteractionB.Definition(null, MagicianCareer.LocalizeString("WatchingIllusion", new object[0]), false), true, false))
				{
					return false;
				}
				// The target must be idle, already in this trick, waiting to be talked to, or
				// running an interaction whose localized name equals the WatchingIllusion string;
				// anything else aborts.
				if ((Target.InteractionQueue.GetCurrentInteraction() != null) && !(Target.InteractionQueue.GetCurrentInteraction() is MagicianSocialTricks) && !(Target.InteractionQueue.GetCurrentInteraction() is Sim.WaitToBeTalkedTo) && (Target.InteractionQueue.GetCurrentInteraction().GetInteractionName() != MagicianCareer.LocalizeString("WatchingIllusion", new object[0])))
				{
					return false;
				}
				// Past this point there is no early return before EnableSocialsOnSim, so the
				// target's socials are always restored on this path.
				Target.CurrentInteraction.SetPriority(InteractionPriorityLevel.RequiredNPCBehavior);
				Target.DisableSocialsOnSim();
				StandardEntry();
				// The actor and target join the graph as "x" and "y", and the graph starts from
				// its "Enter" state.
				EnterStateMachine(mJazzGraphName, "Enter", "x", "y");
				OnEnterEffects();
				BeginCommodityUpdates();
				AnimateJoinSims("PerformTrick");
				bool goodResult = false;
				// The BornToDoThis buff skips the roll and guarantees success.
				if (Actor.BuffManager.HasElement(BuffNames.BornToDoThis))
				{
					goodResult = true;
				}
				else
				{
					// Service magicians use index 10; otherwise the Magic skill level is clamped
					// to 0..10. For example skill 4 gives kFailChance[4] = 0.05, while a level
					// above 10 would still read the last entry, 0.01.
					int skillLevel = Actor.IsPerformingAService ? 10 : MathUtils.Clamp(Actor.SkillManager.GetSkillLevel(Actor.OccupationAsPerformanceCareer.GetAssociatedSkill()), 0, kFailChance.Length - 1);
					float FailThreshold = kFailChance[skillLevel];
					if (Actor.TraitManager.HasElement(TraitNames.Clumsy))
					{
						// Clumsy magicians add kClumsyPenalty to the threshold, so skill 4 fails
						// with chance 0.05 plus that penalty.
						FailThreshold += kClumsyPenalty;
					}
					// The trick fails when RandomChance01 succeeds against the threshold.
					goodResult = !RandomUtil.RandomChance01(FailThreshold);
				}
				// Success and failure play different exit states, and career magicians earn 10 XP
				// for a success and 5 for a failure by default; service magicians earn none.
				if (goodResult)
				{
					AnimateSim("Exit");
					if (!(Actor.Service is Sims3.Gameplay.Services.Magician))
					{
						Actor.OccupationAsPerformanceCareer.UpdateXp(kXPforPerformingSocialTricks);
					}
				}
				else
				{
					AnimateSim("Fail");
					if (!(Actor.Service is Sims3.Gameplay.Services.Magician))
					{
						Actor.OccupationAsPerformanceCareer.UpdateXp(kXPforFailingSocialTricks);
					}
				}
				// Only Levitate Sim reports a performed-trick event, carrying whether it
				// succeeded.
				if (mTrickType == MagicianSocialTrickTypes.LevitateSim)
				{
					EventTracker.SendEvent(new PerformanceCareerEvent(EventTypeId.kPerformedTrick, Actor, PerformanceTricks.LevitateSim, goodResult));
				}
				EndCommodityUpdates(goodResult);
				StandardExit();
				Target.EnableSocialsOnSim();
				return goodResult;
			}

			/// <summary>
			/// Posts kShowEffect1 on the actor's stage for Levitate Sim; nothing happens off-stage
			/// or for other types.
			/// </summary>
			private void OnEnterEffects()
			{
				Definition trickDef = InteractionDefinition as Definition;
				MagicianCareer performanceCareerOwner = (Actor.Occupation as MagicianCareer);
				ShowEventType eventEffectType = ShowEventType.kShowEffect1;
				bool hasEffect = false;
				if ((performanceCareerOwner == null) || (performanceCareerOwner.StagePerformingOn == null))
				{
					return;
				}
				switch (trickDef.mTrickType)
				{
					case MagicianSocialTrickTypes.LevitateSim:
						{
							eventEffectType = ShowEventType.kShowEffect1;
							hasEffect = true;
							break;
						}
				}
				if (hasEffect)
				{
					performanceCareerOwner.StagePerformingOn.PostEvent(eventEffectType);
				}
			}

			/// <summary>
			/// Destroys the jig made in Run and clears the reference before base cleanup.
			/// </summary>
			public override void Cleanup()
			{
				if (SocialJig != null)
				{
					SocialJig.Destroy();
					SocialJig = null;
				}
				base.Cleanup();
			}
		}

		/// <summary>
		/// Stage-only interaction that picks an audience volunteer, brings them to the stage,
		/// performs a social trick on them and sends them back to watch the show.
		/// </summary>
		public class MagicianStageTricks : Interaction<Sim, IGameObject>
		{
			public class Definition : InteractionDefinition<Sim, IGameObject, MagicianStageTricks>, IUsableDuringShow
			{
				protected MagicianSocialTrickTypes mStageTrickType;

				public Definition()
				{
				}

				public Definition(MagicianSocialTrickTypes trickType)
				{
					mStageTrickType = trickType;
				}

				/// <summary>
				/// Passes the trick type chosen in AddInteractions-style construction onto the
				/// instance for PushTrickInteraction.
				/// </summary>
				protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
				{
					MagicianStageTricks instance = base.CreateInstance(ref parameters) as MagicianStageTricks;
					instance.mStageTrickType = mStageTrickType;
					return instance;
				}

				/// <summary>
				/// Requires a MagicianCareer, an unlocked trick, at least one volunteer, and a show
				/// controller target with a show in progress. A sim with no MagicianCareer fails
				/// even if on the magician service; the override to 10 applies only to a sim with
				/// both.
				/// </summary>
				protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					MagicianCareer performanceCareerOwner = (a.Occupation as MagicianCareer);
					if (performanceCareerOwner != null)
					{
						int num = performanceCareerOwner.mLevel;
						if (a.Service is Sims3.Gameplay.Services.Magician)
						{
							num = 10;
						}
						if (num < kSocialTrickUnlockLevels[(int)mStageTrickType])
						{
							return false;
						}
						// Failing for lack of volunteers shows a greyed-out tooltip instead of
						// hiding the option.
						if (GetPotentialVolunteers(a, a.LotCurrent).Count < 1)
						{
							greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(MagicianCareer.LocalizeString("NoValidVolunteers", new object[] { a }));
							return false;
						}
						if ((target is IShowController) && performanceCareerOwner.IsPerformingAShow)
						{
							return true;
						}
					}
					return false;
				}

				/// <summary>
				/// For a user-directed trick on a show controller, shows a one-selection picker of
				/// the same volunteers Test counted. Otherwise the picker is empty.
				/// </summary>
				public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<TabInfo> listObjs, out List<HeaderInfo> headers, out int NumSelectableRows)
				{
					// The instance is created only to read its Target and Autonomous values.
					MagicianStageTricks trickInteraction = base.CreateInstance(ref parameters) as MagicianStageTricks;
					if ((trickInteraction.Target is IShowController) && !trickInteraction.Autonomous)
					{
						NumSelectableRows = 1;
						Sim actor = parameters.Actor as Sim;
						PopulateSimPicker(ref parameters, out listObjs, out headers, GetPotentialVolunteers(actor, actor.LotCurrent), false);
					}
					else
					{
						headers = new List<HeaderInfo>();
						listObjs = new List<TabInfo>();
						NumSelectableRows = 0;
					}
				}

				public override string GetInteractionName(ref InteractionInstanceParameters parameters)
				{
					return Localization.LocalizeString(((Sim)parameters.Actor).IsFemale, kLocalizationNamespace + mStageTrickType, new object[0]);
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			protected MagicianSocialTrickTypes mStageTrickType;

			/// <summary>
			/// Chosen in Run, either randomly (autonomous) or from the picker selection.
			/// </summary>
			private Sim VolunteerSim;

			public override ThumbnailKey GetIconKey()
			{
				return new ThumbnailKey(ResourceKey.CreatePNGKey("w_levitate_sim", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP6)), ThumbnailSize.Large);
			}

			/// <summary>
			/// Runs the volunteer sequence: clear the volunteer's queue, route them to the stage,
			/// run the trick synchronously, route them back to where they stood, then push watching
			/// the show onto them.
			/// </summary>
			protected override bool Run()
			{
				if ((Target is IShowController) && (VolunteerSim == null))
				{
					if (Autonomous)
					{
						VolunteerSim = GetRandomVolunteer(Actor, Actor.LotCurrent);
					}
					else
					{
						VolunteerSim = (GetSelectedObject() as Sim);
					}
				}
				if (VolunteerSim == null)
				{
					return false;
				}
				// The StageComplete exit reason plus repeated cancel calls, one per tick, empty
				// the volunteer's queue before anything new is queued.
				VolunteerSim.AddExitReason(ExitReason.StageComplete);
				while (!VolunteerSim.InteractionQueue.IsInteractionQueueEmpty())
				{
					Simulator.Sleep(0u);
					VolunteerSim.InteractionQueue.CancelAllInteractions();
				}
				// Saved so the end route can return the volunteer near where they started.
				Vector3 volunteerStartingPos = VolunteerSim.Position;
				Slot routeSlot = Slot.Invalid;
				// Without a stage, routeSlot stays Invalid and the participation route picks its
				// own slot.
				if ((Actor.OccupationAsPerformanceCareer != null) && (Actor.OccupationAsPerformanceCareer.StagePerformingOn != null))
				{
					routeSlot = Actor.OccupationAsPerformanceCareer.StagePerformingOn.GetSlotToPerformTrickAtOnStage();
				}
				if (Passport.Passport.IsPassportSim(VolunteerSim))
				{
					return false;
				}
				VolunteerSim.ClearExitReasons();
				// The first participation interaction is put in BeginRoute state and queued next
				// on the volunteer.
				ParticipateInStageTrick volunteerParticipationInterac = ParticipateInStageTrick.Singleton.CreateInstance(Target, VolunteerSim, new InteractionPriority(InteractionPriorityLevel.RequiredNPCBehavior), true, true) as ParticipateInStageTrick;
				volunteerParticipationInterac.SetBeginRouteState(routeSlot);
				VolunteerSim.InteractionQueue.AddNext(volunteerParticipationInterac);
				Actor.RouteTurnToFace(VolunteerSim.Position);
				// Plays the call-over animation on the actor while the volunteer walks up, when a
				// state machine is available.
				StateMachineClient smc = StateMachineClient.Acquire(Simulator.CurrentTask, "social_callOver");
				if (smc != null)
				{
					smc.SetActor("x", Actor);
					smc.EnterState("x", "Enter");
					smc.RequestState(true, "x", "Exit");
				}
				// Waits until the volunteer arrives, their route fails, or the participation
				// interaction leaves their queue. Leftover exit reasons on either sim abort the
				// trick.
				while (!volunteerParticipationInterac.RouteComplete && (!VolunteerSim.HasExitReason(ExitReason.RouteFailed) && VolunteerSim.InteractionQueue.HasInteraction(volunteerParticipationInterac)))
				{
					Simulator.Sleep(0u);
				}
				if (Actor.HasExitReason() || VolunteerSim.HasExitReason())
				{
					return false;
				}
				// Blocks until the social trick finishes before the return route is queued.
				PushTrickInteraction();
				// The return route is pushed as a continuation in EndRoute state with the saved
				// starting position.
				ParticipateInStageTrick volunteerParticipationInterac2 = ParticipateInStageTrick.Singleton.CreateInstance(Target, VolunteerSim, new InteractionPriority(InteractionPriorityLevel.RequiredNPCBehavior), true, false) as ParticipateInStageTrick;
				volunteerParticipationInterac2.SetEndRouteState(volunteerStartingPos);
				VolunteerSim.InteractionQueue.PushAsContinuation(volunteerParticipationInterac2, true);
				Actor.PlayReaction(ReactionTypes.Wave, VolunteerSim, ReactionSpeed.ImmediateWithoutOverlay);
				DateAndTime time = SimClock.CurrentTime();
				// Waits for the return route for at most one sim minute, sleeping two ticks
				// between checks; timing out does not fail the interaction.
				while (!volunteerParticipationInterac2.RouteComplete && (!VolunteerSim.HasExitReason(ExitReason.Default) && (SimClock.ElapsedTime(TimeUnit.Minutes, time) < 1f)))
				{
					Simulator.Sleep(2u);
				}
				PerformanceCareer performanceCareerOwner = (Actor.Occupation as PerformanceCareer);
				if ((performanceCareerOwner != null) && (performanceCareerOwner.StagePerformingOn != null))
				{
					// Once back, the volunteer is pushed into watching the actor's show when the
					// actor is still on a stage.
					performanceCareerOwner.StagePerformingOn.PushWatchTheShowOntoSim(VolunteerSim);
				}
				return true;
			}

			/// <summary>
			/// Clears exit reasons on both sims, then configures the shared
			/// MagicianSocialTricks.Singleton with this trick type and the stage flag. It creates a
			/// high-priority instance from it and runs that instance to completion. The values stay
			/// set on Singleton after this call.
			/// </summary>
			protected void PushTrickInteraction()
			{
				Actor.ClearExitReasons();
				VolunteerSim.ClearExitReasons();
				MagicianSocialTricks.Singleton.TrickTypeDefined = mStageTrickType;
				MagicianSocialTricks.Singleton.PushedFromStageDefined = true;
				MagicianSocialTricks tricksInteraction = MagicianSocialTricks.Singleton.CreateInstance(VolunteerSim, Actor, new InteractionPriority(InteractionPriorityLevel.RequiredNPCBehavior), false, true) as MagicianSocialTricks;
				if (tricksInteraction != null)
				{
					tricksInteraction.RunInteraction();
				}
			}

			/// <summary>
			/// Builds the volunteer list from sims on the lot. A sim qualifies when it is not the
			/// actor, not performing a service, not pregnant, human, young adult or older, alive or
			/// a playable ghost, without an active role, awake and not a passport sim.
			/// </summary>
			public static List<Sim> GetPotentialVolunteers(Sim Actor, Lot targetLot)
			{
				MagicianCareer performanceCareerOwner = (Actor.Occupation as MagicianCareer);
				bool showActive = (performanceCareerOwner != null) && (performanceCareerOwner.StagePerformingOn != null);
				List<Sim> potentials = new List<Sim>();
				foreach (Sim targetSim in targetLot.GetSims())
				{
					if ((((targetSim != Actor) && !targetSim.IsPerformingAService) && !targetSim.SimDescription.IsPregnant) && (targetSim.IsHuman && targetSim.SimDescription.YoungAdultOrAbove))
					{
						if (((targetSim.SimDescription.DeathStyle == SimDescription.DeathType.None) || targetSim.SimDescription.IsPlayableGhost) && (!targetSim.SimDescription.HasActiveRole && !targetSim.IsSleeping))
						{
							if (Passport.Passport.IsPassportSim(targetSim))
							{
								continue;
							}
							// When the actor is performing on a stage, only sims whose current
							// interaction is an IShowSlave qualify; off-stage every sim passing
							// the filters qualifies.
							if (!showActive || (targetSim.InteractionQueue.GetCurrentInteraction() is IShowSlave))
							{
								potentials.Add(targetSim);
							}
						}
					}
				}
				return potentials;
			}

			/// <summary>
			/// Returns null when the filtered list is empty, otherwise one of its sims at random.
			/// </summary>
			public static Sim GetRandomVolunteer(Sim Actor, Lot targetLot)
			{
				List<Sim> allVolunteers = GetPotentialVolunteers(Actor, targetLot);
				if (allVolunteers.Count < 1)
				{
					return null;
				}
				return RandomUtil.GetRandomObjectFromList<Sim>(allVolunteers);
			}
		}

		/// <summary>
		/// Route-only interaction for the volunteer. One of three states is set before it is
		/// queued, and callers poll RouteComplete to know when the walk is over.
		/// </summary>
		public class ParticipateInStageTrick : Interaction<Sim, IGameObject>
		{
			[DoesntRequireTuning()]
			private sealed class Definition : InteractionDefinition<Sim, IGameObject, ParticipateInStageTrick>
			{
				/// <summary>
				/// Always passes, since callers create instances directly with required priority.
				/// </summary>
				protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				public override string GetInteractionName(ref InteractionInstanceParameters parameters)
				{
					return Localization.LocalizeString(((Sim)parameters.Actor).IsFemale, "Interactions/MagicianSocialTricks:ParticipateInStageTrick", new object[0]);
				}
			}

			public enum ParticipateRouteStates
			{
				NoRoute = 0,
				BeginRoute = 1,
				TrickRoute = 2,
				EndRoute = 3,
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			/// <summary>
			/// Selected by the setter called before queueing; NoRoute, the default, only marks the
			/// route complete.
			/// </summary>
			private ParticipateRouteStates mRouteState;

			private Slot mRouteToSlot;

			private Vector3 mOriginalPos;

			/// <summary>
			/// Set true on every exit from Run, failed or not, and reset by each setter; callers'
			/// wait loops depend on it.
			/// </summary>
			private bool mRouteComplete;

			public bool RouteComplete
			{
				get
				{
					return mRouteComplete;
				}
			}

			/// <summary>
			/// BeginRoute: walk to the nearer of two stage slots. TrickRoute: walk to side B of the
			/// two-person jig that is the target. EndRoute: walk back near the saved spot.
			/// </summary>
			protected override bool Run()
			{
				RequestWalkStyle(Sim.WalkStyle.Walk);
				if (mRouteState == ParticipateRouteStates.BeginRoute)
				{
					Slot routeToSlot = Slot.Invalid;
					// Offsets from the volunteer to the target's PartyTriggerSlot and
					// RoutingSlot_0, compared by squared length to pick the nearer one.
					Vector3 triggerSlotPosLength = Target.GetSlotPosition(Slot.PartyTriggerSlot) - Actor.Position;
					Vector3 jigSlotPosLength = Target.GetSlotPosition(Slot.RoutingSlot_0) - Actor.Position;
					// Filled with float.MaxValue so that, when no slot was given, its squared
					// length overflows to infinity and the volunteer always routes.
					Vector3 jigTargetPlayerPos = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
					Vector3 playerSlotPosLength = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
					if (mRouteToSlot != Slot.Invalid)
					{
						jigTargetPlayerPos = Target.GetSlotPosition(mRouteToSlot) - Actor.Position;
					}
					if (triggerSlotPosLength.LengthSqr() > jigSlotPosLength.LengthSqr())
					{
						routeToSlot = Slot.RoutingSlot_0;
						playerSlotPosLength = jigSlotPosLength;
					}
					else
					{
						routeToSlot = Slot.PartyTriggerSlot;
						playerSlotPosLength = triggerSlotPosLength;
					}
					// The volunteer routes to the nearer slot only when the requested slot is
					// farther than it. A failed route marks completion and fails.
					if ((jigTargetPlayerPos.LengthSqr() > playerSlotPosLength.LengthSqr()) && !Actor.RouteToSlot(Target, routeToSlot))
					{
						mRouteComplete = true;
						return false;
					}
				}
				else if (mRouteState == ParticipateRouteStates.TrickRoute)
				{
					bool foundNearbyPos = false;
					// The target is the jig here. When it is not a SocialJigTwoPerson, or side B
					// cannot be reached, the volunteer wanders 5 to 10 units, faces the target and
					// fails.
					SocialJigTwoPerson jig = Target as SocialJigTwoPerson;
					if ((jig != null) && Actor.DoRoute(jig.RouteToJigB(Actor)))
					{
						foundNearbyPos = true;
					}
					if (!foundNearbyPos)
					{
						Actor.Wander(5f, 10f, false, RouteDistancePreference.PreferNearbyLocations, true);
						Actor.RouteTurnToFace(Target.Position);
						mRouteComplete = true;
						return false;
					}
				}
				else if (mRouteState == ParticipateRouteStates.EndRoute)
				{
					// The return route plans to within 2 units of the saved position; its result
					// is ignored and the volunteer then faces the target.
					Route route = Actor.CreateRoute();
					route.PlanToPointRadius(mOriginalPos, 2f);
					Actor.DoRoute(route);
					Actor.RouteTurnToFace(Target.Position);
				}
				mRouteComplete = true;
				// Exit reasons are cleared on success so the waiting interaction does not treat
				// the finished route as an abort.
				Actor.ClearExitReasons();
				return true;
			}

			/// <summary>
			/// Each setter also resets RouteComplete, so an instance's state must be set before it
			/// is queued.
			/// </summary>
			public void SetBeginRouteState(Slot routeSlot)
			{
				mRouteState = ParticipateRouteStates.BeginRoute;
				mRouteToSlot = routeSlot;
				mRouteComplete = false;
			}

			public void SetTrickRouteState(Slot routeSlot)
			{
				mRouteState = ParticipateRouteStates.TrickRoute;
				mRouteToSlot = routeSlot;
				mRouteComplete = false;
			}

			public void SetEndRouteState(Vector3 routeToPos)
			{
				mRouteState = ParticipateRouteStates.EndRoute;
				mOriginalPos = routeToPos;
				mRouteComplete = false;
			}
		}

		/// <summary>
		/// Declaration order gives the integer values 0 to 3 used to index
		/// kSocialTrickUnlockLevels, so the two must stay aligned.
		/// </summary>
		public enum MagicianSocialTrickTypes
		{
			AppearingButterflies,
			CoinFromEar,
			SocialFireball,
			LevitateSim,
		}

		/// <summary>
		/// Prefix for social trick names; the enum name is appended to it.
		/// </summary>
		public const string kLocalizationNamespace = "Interactions/MagicianSocialTricks:";

		/// <summary>
		/// Prefix for this career's own strings; LocalizeString adds ":" and the entry name.
		/// </summary>
		private static readonly string sLocalizationKey = "Gameplay/PerformanceCareers/MagicianCareer";

		[TunableComment("The career level contribution to the 'client books gig?' calculation.  A value of 10 means a client is 10% more likely to book a gig for each career level")]
		[Tunable()]
		private static float kClientBooksGigLevelMultiplier = 10f;

		[Tunable()]
		private static PerformanceTrickTuning kTrickTuning = new PerformanceTrickTuning();

		[Tunable()]
		private static ReactionBroadcasterParams kWatchBroadcasterParams = new ReactionBroadcasterParams();

		[Tunable()]
		private static ReactionBroadcasterParams kTrickBroadcasterParams = new ReactionBroadcasterParams();

		private const string kMagicianTopicName = "Magician Topic";
		/// <summary>
		/// Indexed by the show result's integer value in GetShowFinishedBuff, so its five entries
		/// follow the order of those values.
		/// </summary>
		private BuffNames[] MagicianShowBuffs = new BuffNames[] { BuffNames.MagicianPoor, BuffNames.MagicianStandard, BuffNames.MagicianGreat, BuffNames.MagicianExcellent, BuffNames.MagicianLegendary };

		[Tunable()]
		[TunableComment("Number of Last Names in string database")]
		private static int kNumLastNames = 10;
		[Tunable()]
		[TunableComment("Number of Male First Names in string database")]
		private static int kNumMaleFirstNames = 10;
		[Tunable()]
		[TunableComment("Number of Female First Names in string database")]
		private static int kNumFemaleFirstNames = 10;

		[Tunable()]
		[TunableComment("Level at which ask for autograph interaction is available")]
		private static int kAutographLevel = 0;
		/// <summary>
		/// Indexed by the PerformanceTricks value of each solo trick; the tunable comment gives the
		/// expected order.
		/// </summary>
		[Tunable]
		[TunableComment("Career level at which the following tricks unlock: AppearingObjects,Fireball,FreeBirds,InstantCards,WandIntoFlowers,LevitateSelf")]
		public static int[] kSoloTrickUnlockLevels = new int[] { 1, 1, 2, 4, 4, 10 };
		[Tunable()]
		[TunableComment("Career level at which the following tricks unlock: AppearingButterflies, CoinFromEar, SocialFireball, LevitateSim")]
		public static int[] kSocialTrickUnlockLevels = new int[] { 1, 2, 3, 10 };

		[TunableComment("Houdini gnome can only be created using the Appearing Objects trick if your Magic Skill level is at least this high")]
		[Tunable()]
		public static int kMinSkillLevelForHoudiniGnome = 7;
		/// <summary>
		/// These three arrays are parallel, one entry per XML row, and stay null until the first
		/// career object is built.
		/// </summary>
		public static string[] kObjectsToMakeAppearInMagicTricks;
		public static float[] kObjectsToMakeAppearInMagicTrickWeights;
		public static ProductVersion[] kObjectsToMakeAppaerInMagicTrickProductVersion;

		/// <summary>
		/// Parallel with kPositiveBonuses: a trait at one index earns the bonus at the same index.
		/// </summary>
		[TunableComment("Positive trait bonuses")]
		[Tunable()]
		private static TraitNames[] kPositiveTraits = new TraitNames[] { TraitNames.SocialButterfly, TraitNames.Ambitious, TraitNames.NaturalBornPerformer };
		[TunableComment("Positive bonus percentage")]
		[Tunable()]
		private static float[] kPositiveBonuses = new float[] { 0.2f, 0.1f, 0.3f };
		/// <summary>
		/// Parallel with kNegativeBonuses, matched by index the same way.
		/// </summary>
		[TunableComment("Negative trait bonuses")]
		[Tunable()]
		private static TraitNames[] kNegativeTraits = new TraitNames[] { TraitNames.AbsentMinded, TraitNames.Clumsy, TraitNames.Coward, TraitNames.Loser };
		[TunableComment("Negative bonus percentage")]
		[Tunable()]
		private static float[] kNegativeBonuses = new float[] { -0.2f, -0.2f, -0.2f, -0.2f };
		/// <summary>
		/// Builds keys such as "Gameplay/PerformanceCareers/MagicianCareer:WatchingIllusion".
		/// </summary>
		private static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
		}
		private static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
		}

		/// <summary>
		/// Shared pie menu folder for solo and social trick definitions: a localized label followed
		/// by an ellipsis.
		/// </summary>
		private static string MagicianPieMenuLabel
		{
			get
			{
				return Localization.LocalizeString("Gameplay/Excel/ActiveCareers/ActiveCareers:MagicianSocializationCareerServices", new object[0]) + Localization.Ellipsis;
			}
		}

		public override PerformanceTrickTuning Tuning
		{
			get
			{
				return kTrickTuning;
			}
		}

		public override ReactionBroadcasterParams WatchBroadcasterParams
		{
			get
			{
				return kWatchBroadcasterParams;
			}
		}

		public override ReactionBroadcasterParams TrickBroadcasterParams
		{
			get
			{
				return kTrickBroadcasterParams;
			}
		}

		public override string LocalizationName
		{
			get
			{
				return "MagicianCareer";
			}
		}

		public override float CareerLevelMultiplier
		{
			get
			{
				return kClientBooksGigLevelMultiplier;
			}
		}

		public override InteractionDefinition SocialDefinitionSolicitAccept
		{
			get
			{
				// Picks a random unlocked social trick and returns the matching accept social.
				// Coin From Ear, or any type not listed, uses the coin variant.
				MagicianSocialTrickTypes trick = GetRandomPerformableSocial();
				switch (trick)
				{
					case MagicianSocialTrickTypes.AppearingButterflies:
						return new SocialInteractionA.Definition("Solicit Job Magician Accept Butterfly", new string[0], null, false);
					case MagicianSocialTrickTypes.LevitateSim:
						return new SocialInteractionA.Definition("Solicit Job Magician Accept Levitate", new string[0], null, false);
					case MagicianSocialTrickTypes.SocialFireball:
						return new SocialInteractionA.Definition("Solicit Job Magician Accept Fireball", new string[0], null, false);
					default:
						return new SocialInteractionA.Definition("Solicit Job Magician Accept Coin", new string[0], null, false);
				}
			}
		}

		public override InteractionDefinition SocialDefinitionSolicitAcceptCarrying
		{
			get
			{
				return new SocialInteractionA.Definition("Solicit Job Magician Accept Carrying Coin", new string[0], null, false);
			}
		}

		public override InteractionDefinition SocialDefinitionSolicitReject
		{
			get
			{
				// Same random pick as the accept case, mapped to the reject socials.
				MagicianSocialTrickTypes trick = GetRandomPerformableSocial();
				switch (trick)
				{
					case MagicianSocialTrickTypes.AppearingButterflies:
						return new SocialInteractionA.Definition("Solicit Job Magician Reject Butterfly", new string[0], null, false);
					case MagicianSocialTrickTypes.LevitateSim:
						return new SocialInteractionA.Definition("Solicit Job Magician Reject Levitate", new string[0], null, false);
					case MagicianSocialTrickTypes.SocialFireball:
						return new SocialInteractionA.Definition("Solicit Job Magician Reject Fireball", new string[0], null, false);
					default:
						return new SocialInteractionA.Definition("Solicit Job Magician Reject Coin", new string[0], null, false);
				}
			}
		}

		public override string LocalizedPieMenuLabel
		{
			get
			{
				return MagicianPieMenuLabel;
			}
		}

		public override string StageIdleJazzGraph
		{
			get
			{
				return "MagicianStageIdle";
			}
		}

		/// <summary>
		/// Key bases for generated magician names; the counts below tell how many entries each base
		/// has.
		/// </summary>
		protected override string FamilyNameKeyBase
		{
			get
			{
				return "Gameplay/SimNames/MagicianFamilyName:Name";
			}
		}

		protected override string MaleGivenNameKeyBase
		{
			get
			{
				return "Gameplay/SimNames/MagicianMaleName:Name";
			}
		}

		protected override string FemaleGivenNameKeyBase
		{
			get
			{
				return "Gameplay/SimNames/MagicianFemaleName:Name";
			}
		}

		protected override int GetNumberOfFamilyNames
		{
			get
			{
				return kNumLastNames;
			}
		}

		protected override int GetNumberOfMaleGivenNames
		{
			get
			{
				return kNumMaleFirstNames;
			}
		}

		protected override int GetNumberFemaleGivenNames
		{
			get
			{
				return kNumFemaleFirstNames;
			}
		}

		public override int AutographSocialLevel
		{
			get
			{
				return kAutographLevel;
			}
		}

		public MagicianCareer()
			: base()
		{
			// Both constructors load the appearing-objects table; only the first call reads XML.
			ParseObjectsForMagicTricks();
		}

		public MagicianCareer(OccupationNames guid)
			: base(guid)
		{
			ParseObjectsForMagicTricks();
		}

		/// <summary>
		/// Runs once per session: a non-null weights array means the three parallel arrays are
		/// already filled. Each row supplies an object name, a selection weight and a product
		/// version.
		/// </summary>
		private static void ParseObjectsForMagicTricks()
		{
			if (kObjectsToMakeAppearInMagicTrickWeights != null)
			{
				return;
			}
			XmlDbData data = XmlDbData.ReadData("MagicianAppearingObjects");
			XmlDbTable table = null;
			// TryGetValue is tried first, with a direct lookup as a second attempt when it yields
			// nothing.
			data.Tables.TryGetValue("MagicianAppearingObjects", out table);
			if (table == null)
			{
				table = data.Tables["MagicianAppearingObjects"];
			}
			int count = 0;
			kObjectsToMakeAppearInMagicTricks = new string[table.Rows.Count];
			kObjectsToMakeAppearInMagicTrickWeights = new float[table.Rows.Count];
			kObjectsToMakeAppaerInMagicTrickProductVersion = new ProductVersion[table.Rows.Count];
			foreach (XmlDbRow row in table.Rows)
			{
				kObjectsToMakeAppearInMagicTricks[count] = row.GetString("ObjectName");
				kObjectsToMakeAppearInMagicTrickWeights[count] = row.GetFloat("Weight");
				// A SKU value that fails to parse leaves the row's product version as BaseGame.
				ParserFunctions.TryParseEnum<ProductVersion>(row["SKU"], out kObjectsToMakeAppaerInMagicTrickProductVersion[count], ProductVersion.BaseGame);
				count++;
			}
		}

		public override void SetAttributesForNewJob(CareerLocation location, ulong lotId, bool bRequestFromCharacterImport)
		{
			base.SetAttributesForNewJob(location, lotId, bRequestFromCharacterImport);
			// After the base sets up the job, the sim is given the Magic skill, which the tricks
			// read for their success rolls.
			OwnerDescription.CreatedSim.SkillManager.AddElement(SkillNames.Magic);
		}

		public override SkillNames GetAssociatedSkill()
		{
			return SkillNames.Magic;
		}

		public override CommodityKind GetAssociatedCommodityKind()
		{
			return CommodityKind.SkillMagic;
		}

		/// <summary>
		/// Sums bonuses for each listed trait the owner has. SocialButterfly plus
		/// NaturalBornPerformer gives 0.2 + 0.3 = 0.5, while SocialButterfly plus Clumsy gives 0.2
		/// - 0.2 = 0.
		/// </summary>
		public override float GetSkillModifier()
		{
			float flScore = 0.0F;
			for (int i = 0; i < kPositiveTraits.Length; i++)
			{
				if (OwnerSim.TraitManager.HasElement(kPositiveTraits[i]))
				{
					flScore += kPositiveBonuses[i];
				}
			}
			for (int i = 0; i < kNegativeTraits.Length; i++)
			{
				if (OwnerSim.TraitManager.HasElement(kNegativeTraits[i]))
				{
					flScore += kNegativeBonuses[i];
				}
			}
			return flScore;
		}

		public override bool IsActiveCareerAvailable()
		{
			return true;
		}

		protected override void LeaveJobNow(Career.LeaveJobReason reason)
		{
			base.LeaveJobNow(reason);
		}

		public override bool OnRejoiningQuitCareer()
		{
			// The base result is discarded; this career always reports that rejoining succeeded.
			base.OnRejoiningQuitCareer();
			return true;
		}

		public override void DoTransferOfOccupation(SimDescription owner, string branch, int level)
		{
			base.DoTransferOfOccupation(owner, branch, level);
		}

		/// <summary>
		/// Returns every solo trick plus the Levitate Sim stage trick as pairs on the given target;
		/// their own Tests decide which are usable.
		/// </summary>
		public override List<InteractionObjectPair> GetAllProxyInteractions(IGameObject target)
		{
			return new List<InteractionObjectPair>
			{
				new InteractionObjectPair(new MagicianSoloTricks.Definition(PerformanceTricks.FireBall), target),
				new InteractionObjectPair(new MagicianSoloTricks.Definition(PerformanceTricks.FreeBirds), target),
				new InteractionObjectPair(new MagicianSoloTricks.Definition(PerformanceTricks.InstantCards), target),
				new InteractionObjectPair(new MagicianSoloTricks.Definition(PerformanceTricks.WandIntoFlowers), target),
				new InteractionObjectPair(new MagicianSoloTricks.Definition(PerformanceTricks.LevitateSelf), target),
				new InteractionObjectPair(new MagicianSoloTricks.Definition(PerformanceTricks.AppearingObjects), target),
				new InteractionObjectPair(new MagicianStageTricks.Definition(MagicianSocialTrickTypes.LevitateSim), target)
			};
		}

		public override bool PushAutonomousShowInteractionInternal(IGameObject target)
		{
			// Casts a random integer in the given range to a trick and lets
			// GetInteractionFromTrickEnum build the interaction. A null result is reported as
			// false rather than queued.
			PerformanceTricks trickResult = (PerformanceTricks)RandomUtil.GetInt(0, 16);
			InteractionInstance interactionOfTrick = GetInteractionFromTrickEnum(trickResult, OwnerSim, target);
			if (interactionOfTrick != null)
			{
				interactionOfTrick.SetAutonomous();
				return OwnerSim.InteractionQueue.Add(interactionOfTrick);
			}
			return false;
		}

		public override bool RequestAutonomousShowInteraction(PerformanceTricks chosenTrick, IGameObject target)
		{
			// Queues the requested trick as autonomous, or returns false when no interaction
			// exists for it.
			InteractionInstance interactionOfTrick = GetInteractionFromTrickEnum(chosenTrick, OwnerSim, target);
			if (interactionOfTrick != null)
			{
				interactionOfTrick.SetAutonomous();
				return OwnerSim.InteractionQueue.Add(interactionOfTrick);
			}
			return false;
		}

		public override BuffNames GetShowFinishedBuff(PerformanceMeter.PerformanceResult quality)
		{
			return MagicianShowBuffs[(int)quality];
		}

		public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{

			bool flag = base.ExportContent(resKeyTable, objIdTable, writer);

			return flag;
		}

		public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{

			bool flag = base.ImportContent(resKeyTable, objIdTable, reader);

			return flag;
		}

		public override EventTypeId PerformForTipsEventId
		{
			get
			{
				return EventTypeId.kPerformForTipsAsMagician;
			}
		}

		/// <summary>
		/// Tips need the career level to reach the tuning's minimum.
		/// </summary>
		public override bool CanPerformTips()
		{
			if (CareerLevel < Tuning.PerformForTipsMinCareerLevel)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Walks the solo tricks from AppearingObjects through LevitateSelf by enum value and keeps
		/// those whose unlock level the career has reached.
		/// </summary>
		public override List<PerformanceTricks> GetPossibleTricksList()
		{
			List<PerformanceTricks> mPossibleTricks = new List<PerformanceTricks>();
			for (PerformanceTricks trick = PerformanceTricks.AppearingObjects; trick <= PerformanceTricks.LevitateSelf; trick++)
			{
				if (mLevel >= kSoloTrickUnlockLevels[(int)trick])
				{
					mPossibleTricks.Add(trick);
				}
			}
			return mPossibleTricks;
		}

		/// <summary>
		/// Collects every social trick whose unlock entry is at most mLevel and returns one at
		/// random; at level 2 the choice is between Appearing Butterflies and Coin From Ear.
		/// </summary>
		public MagicianSocialTrickTypes GetRandomPerformableSocial()
		{
			List<MagicianSocialTrickTypes> mPotentialSocials = new List<MagicianSocialTrickTypes>();
			foreach (MagicianSocialTrickTypes trick in Enum.GetValues(typeof(MagicianSocialTrickTypes)))
			{
				if (mLevel >= kSocialTrickUnlockLevels[(int)trick])
				{
					mPotentialSocials.Add(trick);
				}
			}
			return RandomUtil.GetRandomObjectFromList<MagicianSocialTrickTypes>(mPotentialSocials);
		}
	}
}

/*
 * Implements the performance-artist active career on top of PerformanceCareer and the interactions
 * its Sims use to perform and to solicit gigs. The career class supplies tuning, name-generation
 * keys, a trait-based skill modifier, level-gated trick lists and the proxy interactions offered
 * on a target. Each nested trick interaction routes the Sim to a one-person performer jig, runs
 * its animation state machine, posts a stage effect when performing on a stage, and destroys the
 * jig in Cleanup. Soliciting a gig pairs PerformanceArtistSolicitGig with a WatchSolicitation
 * queued on the solicited Sim. The two share a two-person jig, and its RouteComplete flag releases
 * the performer once the other Sim has reached its side.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Objects.Entertainment;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Utilities;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CustomContent;
using Sims3.Metadata;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Tutorial;

namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
	/// <summary>
	/// Career type whose static tunables are shared by every instance. The nested interaction
	/// classes read its unlock levels, so changing a level here changes both which tricks are
	/// listed and which pass their Test.
	/// </summary>
	public class PerformanceArtistCareer : PerformanceCareer
	{
		/// <summary>
		/// The three name counts tell the base class how many numbered entries exist under
		/// FamilyNameKeyBase, MaleGivenNameKeyBase and FemaleGivenNameKeyBase. Raising one without
		/// adding matching strings would point at entries that do not exist.
		/// </summary>
		[Tunable, TunableComment("Number of Last Names in string database")]
		private static int kNumLastNames = 10;

		[TunableComment("Number of Male First Names in string database"), Tunable]
		private static int kNumMaleFirstNames = 10;

		[TunableComment("Number of Female First Names in string database"), Tunable]
		private static int kNumFemaleFirstNames = 10;

		/// <summary>
		/// Exposed through CareerLevelMultiplier for the base class's gig-booking calculation.
		/// </summary>
		[TunableComment("The career level contribution to the 'client books gig?' calculation.  A value of 10 means a client is 10% more likely to book a gig for each career level"), Tunable]
		private static float kClientBooksGigLevelMultiplier = 10f;

		[TunableComment("Level at which ask for autograph interaction is available"), Tunable]
		private static int kAutographLevel = 0;

		/// <summary>
		/// Used in GetPossibleTricksList and in the mime and human-statue Definition.Test. Both
		/// checks compare with "&gt;=", so the tricks become available at exactly this level.
		/// </summary>
		[Tunable, TunableComment("Level at which Mime interactions are available")]
		public static int kMimeUnlockLevel = 1;

		/// <summary>
		/// TwirlFire's Test also uses this level even though it has no unlock of its own, so
		/// twirling unlocks together with juggling.
		/// </summary>
		[Tunable, TunableComment("Level at which Juggle (and Twirl Baton) interactions are available")]
		public static int kJuggleUnlockLevel = 2;

		/// <summary>
		/// Also gates the contortion animation variant used when soliciting a gig.
		/// </summary>
		[Tunable, TunableComment("Level at which Contortion interactions are available")]
		public static int kContortionUnlockLevel = 4;

		/// <summary>
		/// kPositiveTraits and kPositiveBonuses are parallel arrays read by the same index in
		/// GetSkillModifier. The bonus array must be at least as long as the trait array, or the
		/// lookup throws.
		/// </summary>
		[Tunable, TunableComment("Positive trait bonuses")]
		private static TraitNames[] kPositiveTraits = new TraitNames[]
		{
			TraitNames.Athletic,
			TraitNames.Ambitious,
			TraitNames.NaturalPerformer
		};

		[TunableComment("Positive bonus percentage"), Tunable]
		private static float[] kPositiveBonuses = new float[]
		{
			0.2f,
			0.1f,
			0.3f
		};

		/// <summary>
		/// Parallel to kNegativeBonuses in the same way; every entry here subtracts 0.2 when the
		/// owner has that trait.
		/// </summary>
		[TunableComment("Negative trait bonuses"), Tunable]
		private static TraitNames[] kNegativeTraits = new TraitNames[]
		{
			TraitNames.AbsentMinded,
			TraitNames.Clumsy,
			TraitNames.Coward,
			TraitNames.Loser
		};

		[TunableComment("Negative bonus percentage"), Tunable]
		private static float[] kNegativeBonuses = new float[]
		{
			-0.2f,
			-0.2f,
			-0.2f,
			-0.2f
		};

		/// <summary>
		/// The three static tuning objects are returned by the Tuning, WatchBroadcasterParams and
		/// TrickBroadcasterParams overrides, so all performance artists share one copy of each.
		/// </summary>
		[Tunable]
		private static PerformanceCareer.PerformanceTrickTuning kTrickTuning = new PerformanceCareer.PerformanceTrickTuning();

		[Tunable]
		private static ReactionBroadcasterParams kWatchBroadcasterParams = new ReactionBroadcasterParams();

		[Tunable]
		private static ReactionBroadcasterParams kTrickBroadcasterParams = new ReactionBroadcasterParams();

		/// <summary>
		/// Root of every career-specific string key built by LocalizeString and
		/// LocalizedInteractionName.
		/// </summary>
		public static readonly string sLocalizationKey = "Gameplay/PerformanceCareers/PerformanceArtistCareer";

		public override PerformanceCareer.PerformanceTrickTuning Tuning
		{
			get
			{
				return PerformanceArtistCareer.kTrickTuning;
			}
		}

		public override ReactionBroadcasterParams WatchBroadcasterParams
		{
			get
			{
				return PerformanceArtistCareer.kWatchBroadcasterParams;
			}
		}

		public override ReactionBroadcasterParams TrickBroadcasterParams
		{
			get
			{
				return PerformanceArtistCareer.kTrickBroadcasterParams;
			}
		}

		public override string LocalizationName
		{
			get
			{
				return "PerformanceArtistCareer";
			}
		}

		protected override string FamilyNameKeyBase
		{
			get
			{
				return "Gameplay/SimNames/PerformerArtistFamilyName:Name";
			}
		}

		protected override string MaleGivenNameKeyBase
		{
			get
			{
				return "Gameplay/SimNames/PerformerArtistMaleName:Name";
			}
		}

		protected override string FemaleGivenNameKeyBase
		{
			get
			{
				return "Gameplay/SimNames/PerformerArtistFemaleName:Name";
			}
		}

		protected override int GetNumberOfFamilyNames
		{
			get
			{
				return PerformanceArtistCareer.kNumLastNames;
			}
		}

		protected override int GetNumberOfMaleGivenNames
		{
			get
			{
				return PerformanceArtistCareer.kNumMaleFirstNames;
			}
		}

		protected override int GetNumberFemaleGivenNames
		{
			get
			{
				return PerformanceArtistCareer.kNumFemaleFirstNames;
			}
		}

		public override int AutographSocialLevel
		{
			get
			{
				return PerformanceArtistCareer.kAutographLevel;
			}
		}

		public override float CareerLevelMultiplier
		{
			get
			{
				return PerformanceArtistCareer.kClientBooksGigLevelMultiplier;
			}
		}

		/// <summary>
		/// The accept and carrying variants both build a definition with accepted = true, and the
		/// reject variant uses false. PerformanceArtistSolicitGig.Run copies that flag and later
		/// calls the accept or reject handler with it.
		/// </summary>
		public override InteractionDefinition SocialDefinitionSolicitAccept
		{
			get
			{
				return new PerformanceArtistCareer.PerformanceArtistSolicitGig.Definition(true);
			}
		}

		public override InteractionDefinition SocialDefinitionSolicitAcceptCarrying
		{
			get
			{
				return new PerformanceArtistCareer.PerformanceArtistSolicitGig.Definition(true);
			}
		}

		public override InteractionDefinition SocialDefinitionSolicitReject
		{
			get
			{
				return new PerformanceArtistCareer.PerformanceArtistSolicitGig.Definition(false);
			}
		}

		public override string LocalizedPieMenuLabel
		{
			get
			{
				return PerformanceArtistCareer.PerformanceArtistPieMenuLabel;
			}
		}

		/// <summary>
		/// Localized career-services label plus an ellipsis. Every trick definition uses it as the
		/// first element of GetPath, so all tricks appear under one pie-menu entry.
		/// </summary>
		private static string PerformanceArtistPieMenuLabel
		{
			get
			{
				return Localization.LocalizeString("Gameplay/Excel/ActiveCareers/ActiveCareers:PerformanceArtistSocializationCareerServices", new object[0]) + Localization.Ellipsis;
			}
		}

		public override string StageIdleJazzGraph
		{
			get
			{
				return "PerformanceArtistStageIdle";
			}
		}

		public PerformanceArtistCareer()
		{
		}

		public PerformanceArtistCareer(OccupationNames guid) : base(guid)
		{
		}

		/// <summary>
		/// Builds a key from sLocalizationKey and the name and localizes it for the given gender.
		/// For example, name "PerformJuggling" becomes
		/// "Gameplay/PerformanceCareers/PerformanceArtistCareer:PerformJuggling".
		/// </summary>
		private static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, PerformanceArtistCareer.sLocalizationKey + ":" + name, parameters);
		}

		/// <summary>
		/// Chooses a random trick, asks the base class for a matching interaction against the
		/// target, marks it autonomous and queues it on the owner. If the base class returns null
		/// for the rolled trick, nothing is queued and false is returned, so callers can see a
		/// failed roll.
		/// </summary>
		public override bool PushAutonomousShowInteractionInternal(IGameObject target)
		{
			// The integer is cast straight to the trick enum. The two bounds must stay within
			// values that GetInteractionFromTrickEnum can map, or the roll returns false more
			// often.
			PerformanceTricks type = (PerformanceTricks)RandomUtil.GetInt(17, 31);
			InteractionInstance interactionFromTrickEnum = PerformanceCareer.GetInteractionFromTrickEnum(type, this.OwnerSim, target);
			if (interactionFromTrickEnum != null)
			{
				interactionFromTrickEnum.SetAutonomous();
				return this.OwnerSim.InteractionQueue.Add(interactionFromTrickEnum);
			}
			return false;
		}

		/// <summary>
		/// Same steps as the random variant, but with a trick chosen by the caller. The result is
		/// false when the trick has no interaction or the queue refuses it.
		/// </summary>
		public override bool RequestAutonomousShowInteraction(PerformanceTricks trick, IGameObject target)
		{
			InteractionInstance interactionFromTrickEnum = PerformanceCareer.GetInteractionFromTrickEnum(trick, this.OwnerSim, target);
			if (interactionFromTrickEnum != null)
			{
				interactionFromTrickEnum.SetAutonomous();
				return this.OwnerSim.InteractionQueue.Add(interactionFromTrickEnum);
			}
			return false;
		}

		/// <summary>
		/// The key is composed from the trick name, for example
		/// "Gameplay/PerformanceCareers/PerformanceArtistCareer/Perform" + GetTrickName(trick) +
		/// ":InteractionName". It is localized for the actor's gender, so parameters.Actor must be
		/// set.
		/// </summary>
		public static string LocalizedInteractionName(ref InteractionInstanceParameters parameters, PerformanceTricks trickType)
		{
			string key = PerformanceArtistCareer.sLocalizationKey + "/Perform" + PerformanceCareer.GetTrickName(trickType) + ":InteractionName";
			return Localization.LocalizeString(parameters.Actor.IsFemale, key, new object[0]);
		}

		/// <summary>
		/// Runs the base setup first and then ensures the new hire has the performance-artist and
		/// athletic skills. This requires OwnerDescription.CreatedSim to be instantiated when the
		/// job is assigned.
		/// </summary>
		public override void SetAttributesForNewJob(CareerLocation location, ulong lotId, bool bRequestFromCharacterImport)
		{
			base.SetAttributesForNewJob(location, lotId, bRequestFromCharacterImport);
			this.OwnerDescription.CreatedSim.SkillManager.AddElement(SkillNames.PerformanceArtist);
			this.OwnerDescription.CreatedSim.SkillManager.AddElement(SkillNames.Athletic);
		}

		public override SkillNames GetAssociatedSkill()
		{
			return SkillNames.PerformanceArtist;
		}

		public override CommodityKind GetAssociatedCommodityKind()
		{
			return CommodityKind.SkillPerformanceArtist;
		}

		/// <summary>
		/// Sums the bonus for each tuned trait the owner has; traits the owner lacks add nothing.
		/// For example, Athletic (0.2) plus NaturalPerformer (0.3) plus Clumsy (-0.2) gives 0.3. A
		/// Sim with none of the listed traits gets 0, and the result can be negative.
		/// </summary>
		public override float GetSkillModifier()
		{
			float num = 0f;
			for (int i = 0; i < PerformanceArtistCareer.kPositiveTraits.Length; i++)
			{
				if (this.OwnerSim.TraitManager.HasElement(PerformanceArtistCareer.kPositiveTraits[i]))
				{
					num += PerformanceArtistCareer.kPositiveBonuses[i];
				}
			}
			for (int j = 0; j < PerformanceArtistCareer.kNegativeTraits.Length; j++)
			{
				if (this.OwnerSim.TraitManager.HasElement(PerformanceArtistCareer.kNegativeTraits[j]))
				{
					num += PerformanceArtistCareer.kNegativeBonuses[j];
				}
			}
			return num;
		}

		public override bool IsActiveCareerAvailable()
		{
			return true;
		}

		/// <summary>
		/// Offers nine definitions: each mime and juggle variant separately, the human statue, the
		/// fire twirl and the contortion. Each definition's own Test still decides whether it is
		/// shown or greyed.
		/// </summary>
		public override List<InteractionObjectPair> GetAllProxyInteractions(IGameObject target)
		{
			List<InteractionObjectPair> list = new List<InteractionObjectPair>();
			list.Add(new InteractionObjectPair(new PerformanceArtistCareer.PerformanceArtistPerformHumanStatue.Definition(), target));
			list.Add(new InteractionObjectPair(new PerformanceArtistCareer.PerformanceArtistPerformMime.Definition(PerformanceTricks.MimeRope), target));
			list.Add(new InteractionObjectPair(new PerformanceArtistCareer.PerformanceArtistPerformMime.Definition(PerformanceTricks.MimeBox), target));
			list.Add(new InteractionObjectPair(new PerformanceArtistCareer.PerformanceArtistPerformMime.Definition(PerformanceTricks.MimeWind), target));
			list.Add(new InteractionObjectPair(new PerformanceArtistCareer.PerformanceArtistJuggle.Definition(PerformanceTricks.JuggleClubs), target));
			list.Add(new InteractionObjectPair(new PerformanceArtistCareer.PerformanceArtistJuggle.Definition(PerformanceTricks.JuggleKnives), target));
			list.Add(new InteractionObjectPair(new PerformanceArtistCareer.PerformanceArtistJuggle.Definition(PerformanceTricks.JuggleTorches), target));
			list.Add(new InteractionObjectPair(new PerformanceArtistCareer.PerformanceArtistTwirlFire.Definition(), target));
			list.Add(new InteractionObjectPair(new PerformanceArtistCareer.PerformanceArtistPerformContortion.Definition(), target));
			return list;
		}

		/// <summary>
		/// Show-result buffs ordered from worst to best. GetShowFinishedBuff indexes this array
		/// directly.
		/// </summary>
		private ActorSystems.BuffNames[] AcrobatShowBuffs = new ActorSystems.BuffNames[]
		{
			ActorSystems.BuffNames.AcrobatPoor,
			ActorSystems.BuffNames.AcrobatStandard,
			ActorSystems.BuffNames.AcrobatGreat,
			ActorSystems.BuffNames.AcrobatExcellent,
			ActorSystems.BuffNames.AcrobatLegendary
		};

		/// <summary>
		/// Casts the performance result to an index, so the result enum's values must run from 0 to
		/// 4 in the same order as AcrobatShowBuffs. A value outside that range throws.
		/// </summary>
		public override ActorSystems.BuffNames GetShowFinishedBuff(PerformanceMeter.PerformanceResult quality)
		{
			return this.AcrobatShowBuffs[(int)quality];
		}

		public override EventTypeId PerformForTipsEventId
		{
			get
			{
				return EventTypeId.kPerformForTipsAsPerformanceArtist;
			}
		}

		/// <summary>
		/// No career-specific state is serialized; both export and import only forward to the base
		/// class and return its result.
		/// </summary>
		public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			bool result = base.ExportContent(resKeyTable, objIdTable, writer);
			return result;
		}

		public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			bool result = base.ImportContent(resKeyTable, objIdTable, reader);
			return result;
		}

		/// <summary>
		/// Builds the list cumulatively by level using the default tunables. Level 0 gives an empty
		/// list, levels 1 and 2 give 4 and 7 tricks, and level 4 and above gives 8. The fire-baton
		/// twirl is never included.
		/// </summary>
		public override List<PerformanceTricks> GetPossibleTricksList()
		{
			List<PerformanceTricks> list = new List<PerformanceTricks>();
			if (this.mLevel >= PerformanceArtistCareer.kMimeUnlockLevel)
			{
				list.Add(PerformanceTricks.Human_Statue);
				list.Add(PerformanceTricks.MimeRope);
				list.Add(PerformanceTricks.MimeBox);
				list.Add(PerformanceTricks.MimeWind);
			}
			if (this.mLevel >= PerformanceArtistCareer.kJuggleUnlockLevel)
			{
				list.Add(PerformanceTricks.JuggleClubs);
				list.Add(PerformanceTricks.JuggleKnives);
				list.Add(PerformanceTricks.JuggleTorches);
			}
			if (this.mLevel >= PerformanceArtistCareer.kContortionUnlockLevel)
			{
				list.Add(PerformanceTricks.ContortedSim);
			}
			return list;
		}

		/// <summary>
		/// The trick argument does not affect the roll; every trick uses the shared
		/// kRareSuccessChance from PerformanceCareer.
		/// </summary>
		public bool RandomRareSuccess(PerformanceTricks trick)
		{
			return RandomUtil.RandomChance(PerformanceCareer.kRareSuccessChance);
		}

		/// <summary>
		/// Compares the career level with the per-career minimum held in kTrickTuning.
		/// </summary>
		public override bool CanPerformTips()
		{
			return this.CareerLevel >= this.Tuning.PerformForTipsMinCareerLevel;
		}

		/// <summary>
		/// Fire-baton trick with a fixed trick type that loops while the show continues. It uses
		/// the base PerformanceTrick flow and overrides only animation flags, the stage effect and
		/// jig routing.
		/// </summary>
		public class PerformanceArtistTwirlFire : PerformanceCareer.PerformanceTrick
		{
			/// <summary>
			/// Jig created by RouteToPerformanceJig and owned by this instance until Cleanup
			/// destroys it.
			/// </summary>
			private SocialJigOnePerson mPerformerJig;

			public static readonly InteractionDefinition Singleton = new PerformanceArtistCareer.PerformanceArtistTwirlFire.Definition();

			/// <summary>
			/// The trick type and loop flag are set here because this trick's definition does not
			/// pick a trick type.
			/// </summary>
			public PerformanceArtistTwirlFire()
			{
				this.mTrickType = PerformanceTricks.TwirlFireBaton;
				this.mIsLoopable = true;
			}

			public override ThumbnailKey GetIconKey()
			{
				ThumbnailKey result = new ThumbnailKey(ResourceKey.CreatePNGKey("w_twirl_fire_baton", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP6)), ThumbnailSize.Large);
				return result;
			}

			protected override string JazzGraphName
			{
				get
				{
					return "PerformTwirlFireBaton";
				}
			}

			protected override bool UseJazzPracticeTrickState
			{
				get
				{
					return false;
				}
			}

			protected override bool UseJazzTrickNameParameter
			{
				get
				{
					return true;
				}
			}

			protected override bool UseRareFailure
			{
				get
				{
					return false;
				}
			}

			protected override bool UseRareSuccess
			{
				get
				{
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

			/// <summary>
			/// Posts the stage's sixth show effect, but only when the actor holds a performance
			/// career and is performing on a stage. Otherwise it does nothing.
			/// </summary>
			protected override void OnEnterStageEffects()
			{
				PerformanceCareer performanceCareer = this.Actor.Occupation as PerformanceCareer;
				if (performanceCareer != null && performanceCareer.StagePerformingOn != null)
				{
					performanceCareer.StagePerformingOn.PostEvent(ShowEventType.kShowEffect6);
				}
			}

			/// <summary>
			/// Stores the jig even when routing fails, so Cleanup still destroys any jig the helper
			/// created.
			/// </summary>
			protected override bool RouteToPerformanceJig()
			{
				SocialJigOnePerson socialJigOnePerson = null;
				bool result = PerformanceCareer.CareerRouteToPerformanceJig(out socialJigOnePerson, this.Actor, "KitPerformerJig", (Slot)824351308u);
				this.mPerformerJig = socialJigOnePerson;
				return result;
			}

			/// <summary>
			/// Destroys the jig before the base cleanup and clears the field so a second Cleanup
			/// call does nothing.
			/// </summary>
			public override void Cleanup()
			{
				if (this.mPerformerJig != null)
				{
					this.mPerformerJig.Destroy();
					this.mPerformerJig = null;
				}
				base.Cleanup();
			}

			public class Definition : InteractionDefinition<Sim, IGameObject, PerformanceArtistCareer.PerformanceArtistTwirlFire>, IUsableDuringShow
			{
				public Definition()
				{
				}

				public override string[] GetPath(bool isFemale)
				{
					return new string[]
					{
						PerformanceArtistCareer.PerformanceArtistPieMenuLabel
					};
				}

				public override string GetInteractionName(ref InteractionInstanceParameters parameters)
				{
					return PerformanceArtistCareer.LocalizedInteractionName(ref parameters, PerformanceTricks.TwirlFireBaton);
				}

				/// <summary>
				/// Rejects another Sim as target, but the actor itself is allowed. A Sim with the
				/// performance-artist service passes regardless of level, while a career Sim needs
				/// kJuggleUnlockLevel: at the default 2, a level-1 artist fails. When the target is
				/// a show controller, the actor must also be performing a show.
				/// </summary>
				protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target is Sim && a != target)
					{
						return false;
					}
					PerformanceArtistCareer performanceArtistCareer = a.Occupation as PerformanceArtistCareer;
					bool flag = a.Service is Services.PerformanceArtist;
					return (performanceArtistCareer != null || flag) && (flag || performanceArtistCareer.Level >= PerformanceArtistCareer.kJuggleUnlockLevel) && (!(target is IShowController) || a.OccupationAsPerformanceCareer.IsPerformingAShow);
				}
			}
		}

		/// <summary>
		/// Juggling trick for clubs, knives or torches, chosen per instance by the definition. It
		/// creates three prop objects, drives sound through animation events, and adds flame
		/// effects for torches. Cleanup must release every prop and effect it created.
		/// </summary>
		public class PerformanceArtistJuggle : PerformanceCareer.PerformanceTrick
		{
			private SocialJigOnePerson mPerformerJig;

			/// <summary>
			/// The three props are created together in CreatePropActors, and Cleanup destroys them
			/// together. Only mProp1 is null-checked, so the other two are assumed to exist
			/// whenever it does.
			/// </summary>
			private IGameObject mProp1;

			private IGameObject mProp2;

			private IGameObject mProp3;

			/// <summary>
			/// Flame effects exist only for torch juggling. As with the props, only the first
			/// effect is checked before all three are released.
			/// </summary>
			private VisualEffect mTorchEffect1;

			private VisualEffect mTorchEffect2;

			private VisualEffect mTorchEffect3;

			/// <summary>
			/// Effect on the actor's head, started by a one-shot animation event during torch
			/// juggling.
			/// </summary>
			private VisualEffect mHeadEffect;

			public static readonly InteractionDefinition Singleton = new PerformanceArtistCareer.PerformanceArtistJuggle.Definition();

			/// <summary>
			/// No trick type is set here; Definition.CreateInstance assigns it before Init.
			/// </summary>
			public PerformanceArtistJuggle()
			{
				this.mIsLoopable = true;
			}

			/// <summary>
			/// Builds parameters holding only the actor, which is enough for
			/// LocalizedInteractionName to pick gendered text for this instance's trick.
			/// </summary>
			public override string GetInteractionName()
			{
				InteractionInstanceParameters parameters = default(InteractionInstanceParameters);
				parameters.Actor = this.Actor;
				return PerformanceArtistCareer.LocalizedInteractionName(ref parameters, this.mTrickType);
			}

			protected override string JazzGraphName
			{
				get
				{
					return "PerformJugglePins";
				}
			}

			/// <summary>
			/// Each juggling type has its own icon; any other trick type falls back to the base
			/// icon.
			/// </summary>
			public override ThumbnailKey GetIconKey()
			{
				ThumbnailKey result;
				switch (this.mTrickType)
				{
				case PerformanceTricks.JuggleClubs:
					result = new ThumbnailKey(ResourceKey.CreatePNGKey("w_juggle_clubs", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP6)), ThumbnailSize.Large);
					return result;
				case PerformanceTricks.JuggleTorches:
					result = new ThumbnailKey(ResourceKey.CreatePNGKey("w_juggle_torches", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP6)), ThumbnailSize.Large);
					return result;
				case PerformanceTricks.JuggleKnives:
					result = new ThumbnailKey(ResourceKey.CreatePNGKey("w_juggle_knives", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP6)), ThumbnailSize.Large);
					return result;
				}
				result = base.GetIconKey();
				return result;
			}

			protected override bool UseJazzPracticeTrickState
			{
				get
				{
					return false;
				}
			}

			protected override bool UseJazzTrickNameParameter
			{
				get
				{
					return true;
				}
			}

			protected override bool UseRareFailure
			{
				get
				{
					return true;
				}
			}

			protected override bool UseRareSuccess
			{
				get
				{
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

			/// <summary>
			/// Picks the prop model by trick type, with pins as the default, and creates three
			/// copies out of the world. It then binds them to the state machine's juggle actors and
			/// registers animation-event handlers. The props stay invisible until ShowPropCallback
			/// adds them to the world.
			/// </summary>
			protected override void CreatePropActors()
			{
				string text = "JugglingPin";
				if (this.mTrickType == PerformanceTricks.JuggleKnives)
				{
					text = "JugglingKnife";
				}
				if (this.mTrickType == PerformanceTricks.JuggleTorches)
				{
					text = "JugglingTorch";
				}
				this.mProp1 = GlobalFunctions.CreateObjectOutOfWorld(text, ProductVersion.EP6, "Sims3.Gameplay.Core.Null", null);
				this.mProp2 = GlobalFunctions.CreateObjectOutOfWorld(text, ProductVersion.EP6, "Sims3.Gameplay.Core.Null", null);
				this.mProp3 = GlobalFunctions.CreateObjectOutOfWorld(text, ProductVersion.EP6, "Sims3.Gameplay.Core.Null", null);
				// Prop actors are bound only when the first prop was created. If creation failed,
				// the animation runs without props.
				if (this.mProp1 != null)
				{
					this.mCurrentStateMachine.SetPropActor("juggle1", this.mProp1.ObjectId);
					this.mCurrentStateMachine.SetPropActor("juggle2", this.mProp2.ObjectId);
					this.mCurrentStateMachine.SetPropActor("juggle3", this.mProp3.ObjectId);
				}
				// Events 1001 to 1005 map to fail, normal, reverse, start and stop sounds. The
				// handlers are persistent, so they fire on every loop of the trick.
				this.mCurrentStateMachine.AddPersistentScriptEventHandler(1001u, new SacsEventHandler(this.PlayJuggleFailAudio));
				this.mCurrentStateMachine.AddPersistentScriptEventHandler(1002u, new SacsEventHandler(this.PlayJuggleNormalAudio));
				this.mCurrentStateMachine.AddPersistentScriptEventHandler(1003u, new SacsEventHandler(this.PlayJuggleReverseAudio));
				this.mCurrentStateMachine.AddPersistentScriptEventHandler(1004u, new SacsEventHandler(this.PlayJuggleStartAudio));
				this.mCurrentStateMachine.AddPersistentScriptEventHandler(1005u, new SacsEventHandler(this.PlayJuggleStopAudio));
				// Event 1004 has two handlers: the start sound and the callback that places the
				// props. The props therefore appear together with the start sound.
				this.mCurrentStateMachine.AddPersistentScriptEventHandler(1004u, new SacsEventHandler(this.ShowPropCallback));
			}

			/// <summary>
			/// Adds all three props to the world at the actor's position and facing so the
			/// animation can take them over. This runs on every 1004 event.
			/// </summary>
			private void ShowPropCallback(StateMachineClient smc, IEvent evt)
			{
				this.mProp1.AddToWorld();
				this.mProp2.AddToWorld();
				this.mProp3.AddToWorld();
				this.mProp1.SetPosition(this.Actor.Position);
				this.mProp1.SetForward(this.Actor.ForwardVector);
				this.mProp2.SetPosition(this.Actor.Position);
				this.mProp2.SetForward(this.Actor.ForwardVector);
				this.mProp3.SetPosition(this.Actor.Position);
				this.mProp3.SetForward(this.Actor.ForwardVector);
				// Torch juggling adds a flame on each prop and arms event 310 to set the actor's
				// head alight. Because this callback runs on each start event, the effect fields
				// are overwritten each time it runs.
				if (this.mTrickType == PerformanceTricks.JuggleTorches)
				{
					this.mTorchEffect1 = VisualEffect.Create("ep6fireTorch_main");
					this.mTorchEffect2 = VisualEffect.Create("ep6fireTorch_main");
					this.mTorchEffect3 = VisualEffect.Create("ep6fireTorch_main");
					this.mTorchEffect1.ParentTo(this.mProp1, (Slot)831137836u);
					this.mTorchEffect2.ParentTo(this.mProp2, (Slot)831137836u);
					this.mTorchEffect3.ParentTo(this.mProp3, (Slot)831137836u);
					this.mTorchEffect1.Start();
					this.mTorchEffect2.Start();
					this.mTorchEffect3.Start();
					// One-shot handler, so event 310 ignites the head at most once per
					// registration.
					this.mCurrentStateMachine.AddOneShotScriptEventHandler(310u, new SacsEventHandler(this.StartHeadOnFire));
				}
			}

			protected override void OnEnterStageEffects()
			{
				PerformanceCareer performanceCareer = this.Actor.Occupation as PerformanceCareer;
				if (performanceCareer != null && performanceCareer.StagePerformingOn != null)
				{
					performanceCareer.StagePerformingOn.PostEvent(ShowEventType.kShowEffect1);
				}
			}

			protected override bool RouteToPerformanceJig()
			{
				SocialJigOnePerson socialJigOnePerson = null;
				bool result = PerformanceCareer.CareerRouteToPerformanceJig(out socialJigOnePerson, this.Actor, "KitPerformerJig", (Slot)824351308u);
				this.mPerformerJig = socialJigOnePerson;
				return result;
			}

			/// <summary>
			/// Parents the flame to the head joint. Cleanup stops and disposes it.
			/// </summary>
			private void StartHeadOnFire(StateMachineClient smc, IEvent evt)
			{
				this.mHeadEffect = VisualEffect.Create("ep6JuggleFireSimHead_main");
				this.mHeadEffect.ParentTo(this.Actor, Sim.FXJoints.Head);
				this.mHeadEffect.Start();
			}

			/// <summary>
			/// The four audio handlers follow the same pattern: one sound per juggling type, with
			/// the club sound used for any other trick type.
			/// </summary>
			private void PlayJuggleFailAudio(StateMachineClient smc, IEvent evt)
			{
				switch (this.mTrickType)
				{
				case PerformanceTricks.JuggleClubs:
					Audio.StartObjectSound(this.Actor.ObjectId, "juggle_fail_club", false);
					return;
				case PerformanceTricks.JuggleTorches:
					Audio.StartObjectSound(this.Actor.ObjectId, "juggle_fail_torche", false);
					return;
				case PerformanceTricks.JuggleKnives:
					Audio.StartObjectSound(this.Actor.ObjectId, "juggle_fail_sword", false);
					return;
				default:
					Audio.StartObjectSound(this.Actor.ObjectId, "juggle_fail_club", false);
					return;
				}
			}

			private void PlayJuggleNormalAudio(StateMachineClient smc, IEvent evt)
			{
				switch (this.mTrickType)
				{
				case PerformanceTricks.JuggleClubs:
					Audio.StartObjectSound(this.Actor.ObjectId, "juggle_norm_club_lpa", false);
					return;
				case PerformanceTricks.JuggleTorches:
					Audio.StartObjectSound(this.Actor.ObjectId, "juggle_norm_torche_lpa", false);
					return;
				case PerformanceTricks.JuggleKnives:
					Audio.StartObjectSound(this.Actor.ObjectId, "juggle_norm_sword_lpa", false);
					return;
				default:
					Audio.StartObjectSound(this.Actor.ObjectId, "juggle_norm_club_lpa", false);
					return;
				}
			}

			private void PlayJuggleReverseAudio(StateMachineClient smc, IEvent evt)
			{
				switch (this.mTrickType)
				{
				case PerformanceTricks.JuggleClubs:
					Audio.StartObjectSound(this.Actor.ObjectId, "juggle_reverse_club_lpa", false);
					return;
				case PerformanceTricks.JuggleTorches:
					Audio.StartObjectSound(this.Actor.ObjectId, "juggle_reverse_torche_lpa", false);
					return;
				case PerformanceTricks.JuggleKnives:
					Audio.StartObjectSound(this.Actor.ObjectId, "juggle_reverse_sword_lpa", false);
					return;
				default:
					Audio.StartObjectSound(this.Actor.ObjectId, "juggle_reverse_club_lpa", false);
					return;
				}
			}

			private void PlayJuggleStartAudio(StateMachineClient smc, IEvent evt)
			{
				switch (this.mTrickType)
				{
				case PerformanceTricks.JuggleClubs:
					Audio.StartObjectSound(this.Actor.ObjectId, "juggle_start_club", false);
					return;
				case PerformanceTricks.JuggleTorches:
					Audio.StartObjectSound(this.Actor.ObjectId, "juggle_start_torche", false);
					return;
				case PerformanceTricks.JuggleKnives:
					Audio.StartObjectSound(this.Actor.ObjectId, "juggle_start_sword", false);
					return;
				default:
					Audio.StartObjectSound(this.Actor.ObjectId, "juggle_start_club", false);
					return;
				}
			}

			private void PlayJuggleStopAudio(StateMachineClient smc, IEvent evt)
			{
				switch (this.mTrickType)
				{
				case PerformanceTricks.JuggleClubs:
					Audio.StartObjectSound(this.Actor.ObjectId, "juggle_stop_club", false);
					return;
				case PerformanceTricks.JuggleTorches:
					Audio.StartObjectSound(this.Actor.ObjectId, "juggle_stop_torche", false);
					return;
				case PerformanceTricks.JuggleKnives:
					Audio.StartObjectSound(this.Actor.ObjectId, "juggle_stop_sword", false);
					return;
				default:
					Audio.StartObjectSound(this.Actor.ObjectId, "juggle_stop_club", false);
					return;
				}
			}

			/// <summary>
			/// Releases resources in order: the jig, the three torch flames, the head flame, then
			/// the three props, before base cleanup. Each group is gated on its first member, and
			/// the fields are nulled so a repeated call does nothing.
			/// </summary>
			public override void Cleanup()
			{
				if (this.mPerformerJig != null)
				{
					this.mPerformerJig.Destroy();
					this.mPerformerJig = null;
				}
				if (this.mTorchEffect1 != null)
				{
					this.mTorchEffect1.Stop();
					this.mTorchEffect1.Dispose();
					this.mTorchEffect1 = null;
					this.mTorchEffect2.Stop();
					this.mTorchEffect2.Dispose();
					this.mTorchEffect2 = null;
					this.mTorchEffect3.Stop();
					this.mTorchEffect3.Dispose();
					this.mTorchEffect3 = null;
				}
				if (this.mHeadEffect != null)
				{
					this.mHeadEffect.Stop();
					this.mHeadEffect.Dispose();
					this.mHeadEffect = null;
				}
				if (this.mProp1 != null)
				{
					this.mProp1.Destroy();
					this.mProp1 = null;
					this.mProp2.Destroy();
					this.mProp2 = null;
					this.mProp3.Destroy();
					this.mProp3 = null;
				}
				base.Cleanup();
			}

			/// <summary>
			/// Carries the juggling type. The default instance has no type and expands into the
			/// three concrete variants in AddInteractions.
			/// </summary>
			public class Definition : InteractionDefinition<Sim, IGameObject, PerformanceArtistCareer.PerformanceArtistJuggle>, IUsableDuringShow
			{
				/// <summary>
				/// Copied into the interaction instance by CreateInstance.
				/// </summary>
				private PerformanceTricks mTrickType;

				public Definition()
				{
				}

				public Definition(PerformanceTricks type)
				{
					this.mTrickType = type;
				}

				/// <summary>
				/// Two-level path: the career label, then a juggling submenu. The submenu text is
				/// localized with isFemale = false whatever the actor's gender.
				/// </summary>
				public override string[] GetPath(bool isFemale)
				{
					return new string[]
					{
						PerformanceArtistCareer.PerformanceArtistPieMenuLabel,
						PerformanceArtistCareer.LocalizeString(false, "PerformJuggling", new object[0]) + Localization.Ellipsis
					};
				}

				public override string GetInteractionName(ref InteractionInstanceParameters parameters)
				{
					return PerformanceArtistCareer.LocalizedInteractionName(ref parameters, this.mTrickType);
				}

				/// <summary>
				/// Same rule as the twirl Test: service performers pass at any level, and career
				/// performers need kJuggleUnlockLevel.
				/// </summary>
				protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target is Sim && a != target)
					{
						return false;
					}
					PerformanceArtistCareer performanceArtistCareer = a.Occupation as PerformanceArtistCareer;
					bool flag = a.Service is Services.PerformanceArtist;
					return (performanceArtistCareer != null || flag) && (flag || performanceArtistCareer.Level >= PerformanceArtistCareer.kJuggleUnlockLevel) && (!(target is IShowController) || a.OccupationAsPerformanceCareer.IsPerformingAShow);
				}

				/// <summary>
				/// Adds one entry per juggling type, so the pie menu shows three choices instead of
				/// the typeless Singleton.
				/// </summary>
				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, IGameObject target, List<InteractionObjectPair> results)
				{
					results.Add(new InteractionObjectPair(new PerformanceArtistCareer.PerformanceArtistJuggle.Definition(PerformanceTricks.JuggleClubs), target));
					results.Add(new InteractionObjectPair(new PerformanceArtistCareer.PerformanceArtistJuggle.Definition(PerformanceTricks.JuggleKnives), target));
					results.Add(new InteractionObjectPair(new PerformanceArtistCareer.PerformanceArtistJuggle.Definition(PerformanceTricks.JuggleTorches), target));
				}

				/// <summary>
				/// A definition with PerformanceTricks.None rolls a random trick type; otherwise it
				/// passes its own type to the instance. Init must run after the type is set.
				/// </summary>
				protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
				{
					PerformanceArtistCareer.PerformanceArtistJuggle performanceArtistJuggle = new PerformanceArtistCareer.PerformanceArtistJuggle();
					if (this.mTrickType == PerformanceTricks.None)
					{
						// The cast range must cover only the juggling entries of the enum, since
						// the audio and icon switches fall back to club defaults for anything
						// else.
						performanceArtistJuggle.mTrickType = (PerformanceTricks)RandomUtil.GetInt(17, 19);
					}
					else
					{
						performanceArtistJuggle.mTrickType = this.mTrickType;
					}
					performanceArtistJuggle.Init(ref parameters);
					return performanceArtistJuggle;
				}
			}
		}

		/// <summary>
		/// Mime trick whose variant is chosen by its definition. It uses the practice-trick
		/// animation state, and an Unlucky actor gets an extra failure penalty.
		/// </summary>
		public class PerformanceArtistPerformMime : PerformanceCareer.PerformanceTrick
		{
			private SocialJigOnePerson mPerformerJig;

			/// <summary>
			/// Added to the fail chance in CustomFailurePenalties; 0.1 adds ten percentage points.
			/// </summary>
			[Tunable, TunableComment("Range: [0..1] Description: the penalty percent added to fail chances for having the Unlucky Trait")]
			protected static float kUnluckyPenalty = 0.1f;

			public static readonly InteractionDefinition Singleton = new PerformanceArtistCareer.PerformanceArtistPerformMime.Definition();

			public PerformanceArtistPerformMime()
			{
			}

			public override string GetInteractionName()
			{
				InteractionInstanceParameters parameters = default(InteractionInstanceParameters);
				parameters.Actor = this.Actor;
				return PerformanceArtistCareer.LocalizedInteractionName(ref parameters, this.mTrickType);
			}

			public override ThumbnailKey GetIconKey()
			{
				ThumbnailKey result;
				switch (this.mTrickType)
				{
				case PerformanceTricks.MimeRope:
					result = new ThumbnailKey(ResourceKey.CreatePNGKey("w_mime_rope", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP6)), ThumbnailSize.Large);
					return result;
				case PerformanceTricks.MimeBox:
					result = new ThumbnailKey(ResourceKey.CreatePNGKey("w_mime_box", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP6)), ThumbnailSize.Large);
					return result;
				case PerformanceTricks.MimeWind:
					result = new ThumbnailKey(ResourceKey.CreatePNGKey("w_mime_wind", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP6)), ThumbnailSize.Large);
					return result;
				}
				result = base.GetIconKey();
				return result;
			}

			protected override string JazzGraphName
			{
				get
				{
					return "PerformMime";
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
					return true;
				}
			}

			protected override bool UseRareFailure
			{
				get
				{
					return false;
				}
			}

			protected override bool UseRareSuccess
			{
				get
				{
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

			/// <summary>
			/// Returns 0, or kUnluckyPenalty (0.1 by default) when the actor has the Unlucky trait.
			/// </summary>
			protected override float CustomFailurePenalties()
			{
				base.CustomFailurePenalties();
				float num = 0f;
				if (this.Actor.TraitManager.HasElement(TraitNames.Unlucky))
				{
					num += PerformanceArtistCareer.PerformanceArtistPerformMime.kUnluckyPenalty;
				}
				return num;
			}

			protected override void OnEnterStageEffects()
			{
				PerformanceCareer performanceCareer = this.Actor.Occupation as PerformanceCareer;
				if (performanceCareer != null && performanceCareer.StagePerformingOn != null)
				{
					performanceCareer.StagePerformingOn.PostEvent(ShowEventType.kShowEffect1);
				}
			}

			protected override bool RouteToPerformanceJig()
			{
				SocialJigOnePerson socialJigOnePerson = null;
				bool result = PerformanceCareer.CareerRouteToPerformanceJig(out socialJigOnePerson, this.Actor, "KitPerformerJig", (Slot)824351308u);
				this.mPerformerJig = socialJigOnePerson;
				return result;
			}

			public override void Cleanup()
			{
				if (this.mPerformerJig != null)
				{
					this.mPerformerJig.Destroy();
					this.mPerformerJig = null;
				}
				base.Cleanup();
			}

			/// <summary>
			/// Carries the mime variant, and the typeless default expands into the three variants
			/// through AddInteractions.
			/// </summary>
			public class Definition : InteractionDefinition<Sim, IGameObject, PerformanceArtistCareer.PerformanceArtistJuggle>, IUsableDuringShow
			{
				private PerformanceTricks mTrickType;

				public Definition()
				{
				}

				public Definition(PerformanceTricks type)
				{
					this.mTrickType = type;
				}

				public override string[] GetPath(bool isFemale)
				{
					return new string[]
					{
						PerformanceArtistCareer.PerformanceArtistPieMenuLabel,
						PerformanceArtistCareer.LocalizeString(false, "PerformMime", new object[0]) + Localization.Ellipsis
					};
				}

				public override string GetInteractionName(ref InteractionInstanceParameters parameters)
				{
					return PerformanceArtistCareer.LocalizedInteractionName(ref parameters, this.mTrickType);
				}

				/// <summary>
				/// Like the juggle Test, but career performers need kMimeUnlockLevel (default 1)
				/// instead.
				/// </summary>
				protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target is Sim && a != target)
					{
						return false;
					}
					PerformanceArtistCareer performanceArtistCareer = a.Occupation as PerformanceArtistCareer;
					bool flag = a.Service is Services.PerformanceArtist;
					return (performanceArtistCareer != null || flag) && (flag || performanceArtistCareer.Level >= PerformanceArtistCareer.kMimeUnlockLevel) && (!(target is IShowController) || a.OccupationAsPerformanceCareer.IsPerformingAShow);
				}

				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, IGameObject target, List<InteractionObjectPair> results)
				{
					results.Add(new InteractionObjectPair(new PerformanceArtistCareer.PerformanceArtistPerformMime.Definition(PerformanceTricks.MimeRope), target));
					results.Add(new InteractionObjectPair(new PerformanceArtistCareer.PerformanceArtistPerformMime.Definition(PerformanceTricks.MimeBox), target));
					results.Add(new InteractionObjectPair(new PerformanceArtistCareer.PerformanceArtistPerformMime.Definition(PerformanceTricks.MimeWind), target));
				}

				/// <summary>
				/// A typeless definition rolls a random mime variant; otherwise it copies its own
				/// type. Init runs last, after the fields are set.
				/// </summary>
				protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
				{
					PerformanceArtistCareer.PerformanceArtistPerformMime performanceArtistPerformMime = new PerformanceArtistCareer.PerformanceArtistPerformMime();
					if (this.mTrickType == PerformanceTricks.None)
					{
						// As with juggling, the range must stay within the mime entries the icon
						// switch handles.
						performanceArtistPerformMime.mTrickType = (PerformanceTricks)RandomUtil.GetInt(21, 23);
					}
					else
					{
						performanceArtistPerformMime.mTrickType = this.mTrickType;
					}
					// The loop flag depends on the definition's own type, so it is set only when
					// the definition was built with Human_Statue.
					if (this.mTrickType == PerformanceTricks.Human_Statue)
					{
						performanceArtistPerformMime.mIsLoopable = true;
					}
					performanceArtistPerformMime.Init(ref parameters);
					return performanceArtistPerformMime;
				}
			}
		}

		/// <summary>
		/// Contortion trick with a fixed type that loops. It has an Unlucky penalty like the mime
		/// and posts the fourth show effect when on stage.
		/// </summary>
		public class PerformanceArtistPerformContortion : PerformanceCareer.PerformanceTrick
		{
			private SocialJigOnePerson mPerformerJig;

			[Tunable, TunableComment("Range: [0..1] Description: the penalty percent added to fail chances for having the Unlucky Trait")]
			protected static float kUnluckyPenalty = 0.1f;

			public static readonly InteractionDefinition Singleton = new PerformanceArtistCareer.PerformanceArtistPerformContortion.Definition();

			public PerformanceArtistPerformContortion()
			{
				this.mTrickType = PerformanceTricks.ContortedSim;
				this.mIsLoopable = true;
			}

			public override ThumbnailKey GetIconKey()
			{
				ThumbnailKey result = new ThumbnailKey(ResourceKey.CreatePNGKey("w_bend_backwards", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP6)), ThumbnailSize.Large);
				return result;
			}

			protected override string JazzGraphName
			{
				get
				{
					return "PerformContortion";
				}
			}

			protected override bool UseJazzPracticeTrickState
			{
				get
				{
					return false;
				}
			}

			/// <summary>
			/// Contortion uses one animation path, so no trick-name parameter is passed to the
			/// state machine.
			/// </summary>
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
					return false;
				}
			}

			protected override bool UseRareSuccess
			{
				get
				{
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

			/// <summary>
			/// Returns 0, or kUnluckyPenalty when the actor has the Unlucky trait.
			/// </summary>
			protected override float CustomFailurePenalties()
			{
				base.CustomFailurePenalties();
				float num = 0f;
				if (this.Actor.TraitManager.HasElement(TraitNames.Unlucky))
				{
					num += PerformanceArtistCareer.PerformanceArtistPerformContortion.kUnluckyPenalty;
				}
				return num;
			}

			protected override void OnEnterStageEffects()
			{
				PerformanceCareer performanceCareer = this.Actor.Occupation as PerformanceCareer;
				if (performanceCareer != null && performanceCareer.StagePerformingOn != null)
				{
					performanceCareer.StagePerformingOn.PostEvent(ShowEventType.kShowEffect4);
				}
			}

			protected override bool RouteToPerformanceJig()
			{
				SocialJigOnePerson socialJigOnePerson = null;
				bool result = PerformanceCareer.CareerRouteToPerformanceJig(out socialJigOnePerson, this.Actor, "KitPerformerJig", (Slot)824351308u);
				this.mPerformerJig = socialJigOnePerson;
				return result;
			}

			public override void Cleanup()
			{
				if (this.mPerformerJig != null)
				{
					this.mPerformerJig.Destroy();
					this.mPerformerJig = null;
				}
				base.Cleanup();
			}

			public class Definition : InteractionDefinition<Sim, IGameObject, PerformanceArtistCareer.PerformanceArtistPerformContortion>, IUsableDuringShow
			{
				public Definition()
				{
				}

				public override string[] GetPath(bool isFemale)
				{
					return new string[]
					{
						PerformanceArtistCareer.PerformanceArtistPieMenuLabel
					};
				}

				/// <summary>
				/// Career performers need kContortionUnlockLevel (default 4); the self-target and
				/// show-controller rules match the other tricks.
				/// </summary>
				protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target is Sim && a != target)
					{
						return false;
					}
					PerformanceArtistCareer performanceArtistCareer = a.Occupation as PerformanceArtistCareer;
					bool flag = a.Service is Services.PerformanceArtist;
					return (performanceArtistCareer != null || flag) && (flag || performanceArtistCareer.Level >= PerformanceArtistCareer.kContortionUnlockLevel) && (!(target is IShowController) || a.OccupationAsPerformanceCareer.IsPerformingAShow);
				}
			}
		}

		/// <summary>
		/// Human-statue pose written as a plain interaction rather than a PerformanceTrick. It
		/// handles jig routing, the fail roll, show scoring, XP and the trick event itself.
		/// </summary>
		public class PerformanceArtistPerformHumanStatue : Interaction<Sim, IGameObject>
		{
			[Tunable, TunableComment("Range: [0..1] Description: the penalty percent added to fail chances for having the Unlucky Trait")]
			protected static float kUnluckyPenalty = 0.1f;

			/// <summary>
			/// Animation state names; Run picks one at random for the pose.
			/// </summary>
			private static string[] PoseStateNames = new string[]
			{
				"Pose 1",
				"Pose 2",
				"Pose 3"
			};

			/// <summary>
			/// Set only when Run routes to a jig outside a show. Cleanup destroys it.
			/// </summary>
			private SocialJigOnePerson mJig;

			public static readonly InteractionDefinition Singleton = new PerformanceArtistCareer.PerformanceArtistPerformHumanStatue.Definition();

			public PerformanceArtistPerformHumanStatue()
			{
			}

			/// <summary>
			/// Control flow: optionally route to a jig, enter the state machine, pick a pose, and
			/// roll for failure. On failure, play the fail animation and apply penalties; on
			/// success, hold the pose in a loop until kStageTime. Either way, the trick event is
			/// sent and commodity updates end. The method returns true even when the trick failed.
			/// </summary>
			protected override bool Run()
			{
				// Normal entry routing is skipped when the target is a show controller that the
				// actor is already using, because the actor is then already in place.
				bool useRoute = true;
				if (this.Target is IShowController && this.Target.IsActorUsingMe(this.Actor))
				{
					useRoute = false;
				}
				PerformanceCareer performanceCareer = this.Actor.OccupationAsPerformanceCareer;
				// A jig is needed only for a standalone performance. During a show, or when the
				// current interaction is performing for tips, the actor keeps its current spot.
				if (performanceCareer != null && !performanceCareer.IsPerformingAShow && !(this.Actor.CurrentInteraction is PerformanceCareer.PerformerPerformForTips))
				{
					SocialJigOnePerson socialJigOnePerson = null;
					if (!PerformanceCareer.CareerRouteToPerformanceJig(out socialJigOnePerson, this.Actor, "KitPerformerJig", (Slot)824351308u))
					{
						// The jig is stored before returning so Cleanup destroys it even though
						// routing failed.
						this.mJig = socialJigOnePerson;
						this.Actor.AddExitReason(ExitReason.RouteFailed);
						this.Actor.PlayRouteFailure();
						return false;
					}
					this.mJig = socialJigOnePerson;
				}
				this.StandardEntry(useRoute);
				this.BeginCommodityUpdates();
				if (performanceCareer != null)
				{
					// Ensures the career skill exists before commodity updates grant progress to
					// it.
					this.Actor.SkillManager.AddElement(performanceCareer.GetAssociatedSkill());
				}
				this.mCurrentStateMachine = StateMachineClient.Acquire(this.Actor, "PerformHumanStatue", AnimationPriority.kAPDefault);
				this.mCurrentStateMachine.SetActor("x", this.Actor);
				this.mCurrentStateMachine.EnterState("x", "Enter");
				bool visible = false;
				// The random upper bound is Length - 1 (2 with three poses), which keeps the index
				// within the array when the bound is inclusive.
				this.AnimateSim(PerformanceArtistCareer.PerformanceArtistPerformHumanStatue.PoseStateNames[RandomUtil.GetInt(PerformanceArtistCareer.PerformanceArtistPerformHumanStatue.PoseStateNames.Length - 1)]);
				// Rolled once per run, so a successful roll holds the pose for the whole loop.
				bool flag = this.FailThisTrick();
				if (flag)
				{
					this.OnFailStageEffects();
					this.AnimateSim("Fail");
					// Show scoring and XP apply only during a show; a standalone failure still
					// embarrasses the Sim.
					if (performanceCareer != null && performanceCareer.IsPerformingAShow)
					{
						PerformanceMeter.AddPerformanceProgress(this.Actor, -PerformanceCareer.PerformanceTrick.kTrickPenalty, PerformanceTricks.General, this.Autonomous);
						performanceCareer.UpdateXp(PerformanceCareer.PerformanceTrick.kXPforFailingPerformanceArtistTricks);
					}
					this.Actor.BuffManager.AddElement(BuffNames.Embarrassed, PerformanceCareer.kEmbarrassedBuffAffect, PerformanceCareer.kEmbarrassedBuffDuration, Origin.FromPublicFailure);
					this.Actor.AddExitReason(ExitReason.Finished);
				}
				else
				{
					this.OnEnterStageEffects();
					// DoLoop's result is kept and passed to EndCommodityUpdates. The failure path
					// leaves it false.
					visible = this.DoLoop(ExitReason.Default, new InsideLoopFunction(this.PerformLoop), this.mCurrentStateMachine);
					this.AnimateSim("Exit");
					if (performanceCareer != null && performanceCareer.IsPerformingAShow)
					{
						PerformanceMeter.AddPerformanceProgress(this.Actor, PerformanceCareer.PerformanceTrick.kTrickBonus, PerformanceTricks.General, this.Autonomous);
						performanceCareer.UpdateXp(PerformanceCareer.PerformanceTrick.kXPforPerformingPerformanceArtistTricks);
					}
				}
				// The final argument is the success flag, the inverse of the fail roll.
				EventTracker.SendEvent(new PerformanceCareerEvent(EventTypeId.kPerformedTrick, this.Actor, PerformanceTricks.Human_Statue, !flag));
				this.EndCommodityUpdates(visible);
				this.StandardExit(useRoute, useRoute);
				return true;
			}

			public override ThumbnailKey GetIconKey()
			{
				ThumbnailKey result = new ThumbnailKey(ResourceKey.CreatePNGKey("w_human_statue", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP6)), ThumbnailSize.Large);
				return result;
			}

			/// <summary>
			/// Called each loop tick; once the loop's lifetime exceeds kStageTime it requests exit,
			/// ending the pose.
			/// </summary>
			private void PerformLoop(StateMachineClient smc, Interaction<Sim, IGameObject>.LoopData loopData)
			{
				if (loopData.mLifeTime > PerformanceCareer.kStageTime)
				{
					this.Actor.AddExitReason(ExitReason.Finished);
				}
			}

			/// <summary>
			/// Works out the failure probability as a 0 to 1 value and rolls it. An actor with the
			/// BornToDoThis buff never fails.
			/// </summary>
			private bool FailThisTrick()
			{
				if (this.Actor.BuffManager.HasElement(BuffNames.BornToDoThis))
				{
					return false;
				}
				float num = 0f;
				// Actors without a performance career are treated as skill 10, the lowest-risk
				// entry.
				int num2 = 10;
				PerformanceCareer performanceCareer = this.Actor.OccupationAsPerformanceCareer;
				if (performanceCareer != null)
				{
					num2 = this.Actor.SkillManager.GetSkillLevel(performanceCareer.GetAssociatedSkill());
				}
				// The clamp keeps the index from 0 to 10, so kFailChance needs at least 11
				// entries.
				num2 = MathUtils.Clamp(num2, 0, 10);
				num = PerformanceCareer.kFailChance[num2];
				if (this.Actor.TraitManager.HasElement(TraitNames.Clumsy))
				{
					num += PerformanceCareer.kClumsyPenalty;
				}
				if (this.Actor.TraitManager.HasElement(TraitNames.Unlucky))
				{
					num += PerformanceArtistCareer.PerformanceArtistPerformHumanStatue.kUnluckyPenalty;
				}
				// For example, skill 3 with both Clumsy and Unlucky rolls kFailChance[3] +
				// kClumsyPenalty + 0.1. A sum of 1 or more always fails.
				return RandomUtil.RandomChance01(num);
			}

			/// <summary>
			/// Posts the first show effect when the actor is on a stage. The failure variant below
			/// posts the failure effect under the same conditions.
			/// </summary>
			protected void OnEnterStageEffects()
			{
				PerformanceCareer performanceCareer = this.Actor.Occupation as PerformanceCareer;
				if (performanceCareer != null && performanceCareer.StagePerformingOn != null)
				{
					performanceCareer.StagePerformingOn.PostEvent(ShowEventType.kShowEffect1);
				}
			}

			protected void OnFailStageEffects()
			{
				PerformanceCareer performanceCareer = this.Actor.Occupation as PerformanceCareer;
				if (performanceCareer != null && performanceCareer.StagePerformingOn != null)
				{
					performanceCareer.StagePerformingOn.PostEvent(ShowEventType.kShowEffectFailure);
				}
			}

			public override void Cleanup()
			{
				if (this.mJig != null)
				{
					this.mJig.Destroy();
					this.mJig = null;
				}
				base.Cleanup();
			}

			public class Definition : InteractionDefinition<Sim, IGameObject, PerformanceArtistCareer.PerformanceArtistPerformHumanStatue>, IUsableDuringShow
			{
				public Definition()
				{
				}

				/// <summary>
				/// Listed inside the mime submenu, next to the three mime variants.
				/// </summary>
				public override string[] GetPath(bool isFemale)
				{
					return new string[]
					{
						PerformanceArtistCareer.PerformanceArtistPieMenuLabel,
						PerformanceArtistCareer.LocalizeString(false, "PerformMime", new object[0]) + Localization.Ellipsis
					};
				}

				public override string GetInteractionName(ref InteractionInstanceParameters parameters)
				{
					return PerformanceArtistCareer.LocalizedInteractionName(ref parameters, PerformanceTricks.Human_Statue);
				}

				/// <summary>
				/// Uses the mime unlock level and the same self-target and show-controller rules as
				/// the other tricks.
				/// </summary>
				protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target is Sim && a != target)
					{
						return false;
					}
					PerformanceArtistCareer performanceArtistCareer = a.Occupation as PerformanceArtistCareer;
					bool flag = a.Service is Services.PerformanceArtist;
					return (performanceArtistCareer != null || flag) && (flag || performanceArtistCareer.Level >= PerformanceArtistCareer.kMimeUnlockLevel) && (!(target is IShowController) || a.OccupationAsPerformanceCareer.IsPerformingAShow);
				}
			}
		}

		/// <summary>
		/// Performer-side gig solicitation. It places a two-person jig near the solicited Sim and
		/// queues WatchSolicitation on that Sim. It waits for the Sim to reach its side, routes to
		/// its own side, and performs a short act. It then reports acceptance or rejection to the
		/// career.
		/// </summary>
		private class PerformanceArtistSolicitGig : Interaction<Sim, Sim>
		{
			public class Definition : InteractionDefinition<Sim, Sim, PerformanceArtistCareer.PerformanceArtistSolicitGig>
			{
				/// <summary>
				/// Decided when the definition is built, not by anything that happens during the
				/// interaction.
				/// </summary>
				public bool mAccepted;

				public Definition()
				{
				}

				public Definition(bool accepted)
				{
					this.mAccepted = accepted;
				}

				public override string[] GetPath(bool isFemale)
				{
					return new string[]
					{
						PerformanceArtistCareer.PerformanceArtistPieMenuLabel
					};
				}

				protected override bool Test(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}

			[Tunable, TunableComment("Range: 2-100, Default: 2, If the sim is within this distance then they will move this distance out of the way allowing the other sim to route.  Anything under 2 might cause routing issues.")]
			private static float kDistanceToForceRouteAway = 2f;

			private bool mAccepted;

			private SocialJigTwoPerson mJig;

			public static readonly InteractionDefinition Singleton = new PerformanceArtistCareer.PerformanceArtistSolicitGig.Definition();

			/// <summary>
			/// The order matters: the jig must be placed and the watcher queued before the wait
			/// loop, because only the watcher sets RouteComplete. Any early false return leaves the
			/// jig in mJig for Cleanup to destroy.
			/// </summary>
			protected override bool Run()
			{
				bool flag = true;
				PerformanceArtistCareer.PerformanceArtistSolicitGig.Definition definition = this.InteractionDefinition as PerformanceArtistCareer.PerformanceArtistSolicitGig.Definition;
				this.mAccepted = definition.mAccepted;
				// Created out of the world and registered with both participants before any
				// routing uses its sides.
				this.mJig = (GlobalFunctions.CreateObjectOutOfWorld("kitPerformer_solicit_jig", ProductVersion.EP6) as SocialJigTwoPerson);
				this.mJig.RegisterParticipants(this.Actor, this.Target);
				// Made fully transparent so the jig is not visible once added to the world.
				this.mJig.SetOpacity(0f, 0f);
				Vector3 position = this.Target.Position;
				Vector3 forward = this.Target.ForwardVector;
				// Searches near the target's position and facing, adjusting both. If no spot fits
				// the jig, the interaction ends before anything is queued.
				if (!GlobalFunctions.FindGoodLocationNearby(this.mJig, ref position, ref forward))
				{
					return false;
				}
				this.mJig.SetPosition(position);
				this.mJig.SetForward(forward);
				this.mJig.AddToWorld();
				// Queued with AddNext at user-directed priority so the solicited Sim runs it
				// before its other queued work. The link and jig let the watcher share state with
				// this interaction.
				PerformanceArtistCareer.WatchSolicitation watchSolicitation = PerformanceArtistCareer.WatchSolicitation.Singleton.CreateInstance(this.Actor, this.Target, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true) as PerformanceArtistCareer.WatchSolicitation;
				watchSolicitation.LinkedInteractionInstance = this;
				watchSolicitation.Jig = this.mJig;
				this.Target.InteractionQueue.AddNext(watchSolicitation);
				// If the performer stands within kDistanceToForceRouteAway of the jig, it first
				// steps out to that radius so the other Sim can reach its side.
				if (this.Actor.GetDistanceToObject(this.mJig) < PerformanceArtistCareer.PerformanceArtistSolicitGig.kDistanceToForceRouteAway)
				{
					this.Actor.RouteToObjectRadialRange(this.mJig, PerformanceArtistCareer.PerformanceArtistSolicitGig.kDistanceToForceRouteAway, PerformanceArtistCareer.PerformanceArtistSolicitGig.kDistanceToForceRouteAway);
				}
				// Sleeps each tick until the watcher marks the route complete or this interaction
				// is cancelled. A failed watcher route cancels this Sim, which ends the wait.
				while (!this.mJig.RouteComplete && !this.Actor.HasExitReason(ExitReason.Default))
				{
					Simulator.Sleep(0u);
				}
				flag = this.Actor.DoRoute(this.mJig.RouteToJigA(this.Actor));
				if (this.Actor.HasExitReason(ExitReason.Default) || !flag)
				{
					return false;
				}
				string stateMachine = "PerformanceArtistSolicitGigMime";
				// The mime act is the default. At kContortionUnlockLevel (default 4) or above, a
				// coin flip picks the contortion act half the time.
				if (this.Actor.Occupation.Level >= PerformanceArtistCareer.kContortionUnlockLevel && RandomUtil.CoinFlip())
				{
					stateMachine = "PerformanceArtistSolicitGigContortion";
				}
				this.EnterStateMachine(stateMachine, "Enter", "x");
				// Event 501 in the act triggers the solicited Sim's accept or reject reaction at a
				// synchronized moment.
				this.AddSynchronousOneShotScriptEventHandler(501u, new SacsEventHandler(this.PlayProprietorReaction));
				this.StandardEntry();
				this.BeginCommodityUpdates();
				this.AnimateSim("Exit");
				this.EndCommodityUpdates(flag);
				this.StandardExit();
				// The career is notified only after the act and exit finish; early returns notify
				// neither handler.
				if (this.mAccepted)
				{
					this.Actor.OccupationAsPerformanceCareer.OnSolicitJobAccepted(this.Target);
				}
				else
				{
					this.Actor.OccupationAsPerformanceCareer.OnSolicitJobRejected(this.Target);
				}
				return flag;
			}

			/// <summary>
			/// The watcher is reached through the linked instance. If it is missing or of another
			/// type, the reaction is skipped.
			/// </summary>
			private void PlayProprietorReaction(StateMachineClient smc, IEvent evt)
			{
				PerformanceArtistCareer.WatchSolicitation watchSolicitation = this.LinkedInteractionInstance as PerformanceArtistCareer.WatchSolicitation;
				if (watchSolicitation != null)
				{
					watchSolicitation.PlayReaction(this.mAccepted);
				}
			}

			public override void Cleanup()
			{
				if (this.mJig != null)
				{
					this.mJig.Destroy();
					this.mJig = null;
				}
				base.Cleanup();
			}
		}

		/// <summary>
		/// Runs on the solicited Sim. It routes to jig side B, signals the performer through
		/// RouteComplete, and faces the performer until the interaction is ended. It plays the
		/// reaction when the performer's act fires its event.
		/// </summary>
		private sealed class WatchSolicitation : Interaction<Sim, Sim>
		{
			private SocialJigTwoPerson mJig;

			public static readonly InteractionDefinition Singleton = new PerformanceArtistCareer.WatchSolicitation.Definition();

			/// <summary>
			/// Write-only setter; the solicitation sets it before the instance runs, and Run uses
			/// it without a null check.
			/// </summary>
			public SocialJigTwoPerson Jig
			{
				set
				{
					this.mJig = value;
				}
			}

			protected override bool Run()
			{
				// If the watcher cannot reach its side, it cancels its target so the performer's
				// wait loop ends.
				if (!this.Actor.DoRoute(this.mJig.RouteToJigB(this.Actor)))
				{
					this.Target.AddExitReason(ExitReason.CanceledByScript);
					return false;
				}
				// Setting this releases the performer from its wait loop in
				// PerformanceArtistSolicitGig.Run.
				this.mJig.RouteComplete = true;
				this.Actor.LookAtManager.SetInteractionLookAt(this.Target, 300, LookAtJointFilter.TorsoBones);
				this.StandardEntry();
				this.BeginCommodityUpdates();
				// Loops until an exit reason in the Default set is added; the watcher does not end
				// itself.
				this.DoLoop(ExitReason.Default);
				this.EndCommodityUpdates(true);
				this.StandardExit();
				return true;
			}

			/// <summary>
			/// Clears the look-at first so the reaction animation is not overridden by facing the
			/// performer. Then it plays an accept or reject clip.
			/// </summary>
			public void PlayReaction(bool accepted)
			{
				this.Actor.LookAtManager.ClearInteractionLookAt();
				if (accepted)
				{
					this.Actor.PlaySoloAnimation("a2a_activeCareerSinger_talkAboutVocals_accept_y", false, ProductVersion.EP6);
					return;
				}
				this.Actor.PlaySoloAnimation("a2a_soc_neutral_tellJoke_reject_y", false);
			}

			private sealed class Definition : InteractionDefinition<Sim, Sim, PerformanceArtistCareer.WatchSolicitation>
			{
				/// <summary>
				/// Always passes; the solicitation creates this interaction directly rather than
				/// offering it in a menu.
				/// </summary>
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}
		}
	}
}

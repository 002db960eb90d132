/*
 * Provides the bartender service NPC. A single instance exists only when EP3 is installed, and
 * Create builds, refreshes or tears it down depending on whether the current world supports
 * bartenders. Hired sims get a random Bartending skill level, two of three traits and job flags,
 * and then run a BartenderServiceSituation. Three unsaved statics, shared with that situation, let
 * one phone request on a lot with several bars grow into extra bartenders. The situation records
 * the first bartender and the requested count, and NeedsAssignment keeps asking for workers until
 * the number of extras catches up.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Controller;

namespace Sims3.Gameplay.Services
{
	public class BartenderService : Service
	{
		/// <summary>
		/// Set by the constructor, so constructing an object is what registers it; it stays null
		/// without EP3.
		/// </summary>
		private static BartenderService sBartenderService;

		/// <summary>
		/// Id of the bartender who asked the player about extra help, where 0 means none. It is not
		/// saved, like the two counters below.
		/// </summary>
		[PersistableStatic(false)]
		public static ulong sFirstBartender = 0;

		/// <summary>
		/// Number of extra bartenders the player asked for, already clamped by the situation's
		/// dialog.
		/// </summary>
		[PersistableStatic(false)]
		public static int sNumAdditionalBartendersRequested = 0;

		/// <summary>
		/// Number of extra bartenders whose situation has started; NeedsAssignment compares it with
		/// the request.
		/// </summary>
		[PersistableStatic(false)]
		public static int sNumAdditionalBartenders = 0;

		[Tunable]
		[TunableComment("Min Bartending Skil")]
		private static int kMinBartendingSkill = 5;

		[TunableComment("Max Handiness Skil")]
		[Tunable]
		private static int kMaxBartendingSkill = 10;

		[TunableComment("Max number of bartender NPCs on a lot.")]
		[Tunable]
		private static int kMaxNumBartendersPerLot = 10;

		[Tunable]
		private static ServiceTuning kServiceTuning = new ServiceTuning();

		[TunableComment("Length of time (in hours) that bartender waits before routing to lot.")]
		[Tunable]
		private static float kDelayBeforeArriving = 0.25f;

		[TunableComment("Length of time (in hours) that bartender waits before leaving the lot, after his work is done.")]
		[Tunable]
		private static float kDelayBeforeLeaving = 0.3f;

		[TunableComment("Number of Sim hours the bartender will work before seeing if the party is dead.")]
		[Tunable]
		private static float kShiftTime = 4f;

		[TunableComment("Number of Sim hours the bartender will work after their shift time has expired, but guests are still on the lot.  This will repeat until all guests that aren't staying over leave.")]
		[Tunable]
		private static float kExtendedShiftTime = 1f;

		[TunableComment("Extra time (in hours) to wait before leaving if the service NPC is socialized with")]
		[Tunable]
		private static float kExtraWaitTimeAfterSocializing = 0.5f;

		public override ServiceType ServiceType => ServiceType.Bartender;

		public override List<CommodityKind> ServiceMotives => new List<CommodityKind>(new CommodityKind[1] { CommodityKind.BeBartender });

		public static int MaxNumBartendersPerLot => kMaxNumBartendersPerLot;

		protected override ServiceTuning Tuning => kServiceTuning;

		public static ServiceTuning GetServiceTuning => kServiceTuning;

		public static float DelayBeforeArriving => kDelayBeforeArriving;

		public static float DelayBeforeLeaving => kDelayBeforeLeaving;

		public static float ShiftTime => kShiftTime;

		public static float ExtendedShiftTime => kExtendedShiftTime;

		public static float ExtraWaitTimeAfterSocializing => kExtraWaitTimeAfterSocializing;

		public static BartenderService Instance => sBartenderService;

		public BartenderService()
		{
			if (!GameUtils.IsInstalled(ProductVersion.EP3))
			{
				sBartenderService = null;
			}
			else
			{
				sBartenderService = this;
			}
		}

		public static void Create()
		{
			if (ServiceNPCSpecifications.ValidForCurrentWorld(ServiceType.Bartender))
			{
				// Reuses an existing instance through PostLoadFixup instead of constructing a
				// second one.
				if (sBartenderService == null)
				{
					new BartenderService();
				}
				else
				{
					sBartenderService.PostLoadFixup();
				}
			}
			else
			{
				DestroyBartenderService();
			}
		}

		public static void Destroy()
		{
			DestroyBartenderService();
		}

		private static void DestroyBartenderService()
		{
			Service.Destroy(sBartenderService);
			sBartenderService = null;
		}

		/// <summary>
		/// Assigns a worker when a request has none yet, or when the request is served but the
		/// extras lag the player's count. For example, 2 requested with 1 started gives true, while
		/// 2 and 2 gives false.
		/// </summary>
		protected override bool NeedsAssignment(Lot lot)
		{
			bool flag = IsServiceRequested(lot);
			bool flag2 = IsAnySimAssignedToLot(lot);
			if (flag && !flag2)
			{
				return true;
			}
			if (!flag && flag2 && sNumAdditionalBartenders < sNumAdditionalBartendersRequested)
			{
				return true;
			}
			return false;
		}

		public override bool CanRequestServiceFromPhone(Lot lot)
		{
			if (base.CanRequestServiceFromPhone(lot))
			{
				// Counts sims already serving as bartenders on the lot; with the default cap of
				// 10, a phone request is refused once 10 are present.
				int num = 0;
				foreach (Sim sim in lot.GetSims())
				{
					if (sim.Service is BartenderService)
					{
						num++;
					}
				}
				return num < MaxNumBartendersPerLot;
			}
			return false;
		}

		protected override ServiceSituation InternalCreateSituation(Lot assignedLot, Sim createdSim, int cost, ObjectGuid requestingSim)
		{
			createdSim.CanBeFired = true;
			return new BartenderServiceSituation(this, assignedLot, createdSim, cost);
		}

		public override void UpdateCreatedSim(Sim sim)
		{
			Skill skill = sim.SkillManager.AddElement(SkillNames.Bartending);
			if (skill != null)
			{
				// The level is drawn between kMinBartendingSkill and kMaxBartendingSkill, which
				// default to 5 and 10.
				int skillLevel = RandomUtil.GetInt(kMinBartendingSkill, kMaxBartendingSkill);
				skill.ForceSkillLevelUp(skillLevel);
			}
		}

		protected override void SetServiceNPCProperties(SimDescription simDescription)
		{
			simDescription.MotivesDontDecay = true;
			simDescription.CanBeKilledOnJob = true;
			simDescription.Marryable = true;
			simDescription.CanStartFires = false;
			simDescription.Contactable = true;
		}

		protected override void SetTraits(SimDescription simDescription)
		{
			TraitNames[] array = new TraitNames[3]
			{
				TraitNames.Flirty,
				TraitNames.Schmoozer,
				TraitNames.Athletic
			};
			List<TraitNames> list = new List<TraitNames>(array);
			// Removing each pick keeps the two traits distinct, so every bartender gets two of
			// Flirty, Schmoozer and Athletic.
			for (int i = 0; i < 2; i++)
			{
				TraitNames randomObjectFromList = RandomUtil.GetRandomObjectFromList(list);
				simDescription.TraitManager.AddElement(randomObjectFromList);
				list.Remove(randomObjectFromList);
			}
		}

		public override string GetServiceTopic(Sim serviceSim)
		{
			return "Bartender Service";
		}
	}
}

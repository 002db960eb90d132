/*
 * A buff on the Sim performing a bio drain. At each interval it raises its own Fun, Social, Energy
 * and Hygiene by 5 and lowers liking toward the linked victim by 1. It also runs a reaction
 * broadcaster centred on itself. When the Sim reacting to that broadcaster is the linked victim,
 * the callback forces an insult social between the victim and the drainer. OnAddition creates the
 * broadcaster after filling the motive tables. OnRemoval disposes the broadcaster before the base
 * removal strips the linked buffs from the partner.
 */
using Sims3.SimIFace;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.InteractionsShared;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffBioDrainAnother : BuffAlienBoostDrain
	{
		public class BuffInstanceBioDrainAnother : BuffAlienBoostDrain.BuffInstanceAlienBoostDrain
		{
			/// <summary>
			/// Created in OnAddition and disposed in OnRemoval.
			/// </summary>
			public ReactionBroadcaster BioDrainBroadcaster;

			public BuffInstanceBioDrainAnother()
			{
			}

			public BuffInstanceBioDrainAnother(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
				: base(buff, buffGuid, effectValue, timeoutCount)
			{
			}

			public override BuffInstance Clone()
			{
				return new BuffInstanceBioDrainAnother(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
			}

			public override void OnTimeOutUpdated()
			{
				// The same interval rule as the other buffs applies here: both the motive gain and
				// the liking loss happen only once kMotivesUpdateFrequency minutes have passed
				// since the last stamp.
				if (SimClock.ElapsedTime(TimeUnit.Minutes, base.LastTimeUpdated) >= kMotivesUpdateFrequency)
				{
					UpdateAlienBoostDrain();
					SimDescription simDescription = SimDescription.Find(LinkedSimID);
					if (simDescription != null)
					{
						Relationship relationship = Relationship.Get(TargetSim, simDescription, true);
						// kLTRChange is -1, so each update lowers liking by one.
						relationship.LTR.UpdateLiking(kLTRChange);
					}
					base.LastTimeUpdated = SimClock.CurrentTime();
				}
			}
		}

		[Tunable]
		[TunableComment("Update motives every X Sim minutes.")]
		private static int kMotivesUpdateFrequency = 3;

		[Tunable]
		[TunableComment("List of motives to modify.")]
		private static CommodityKind[] kMotivesToModify = new CommodityKind[4]
		{
			CommodityKind.Fun,
			CommodityKind.Social,
			CommodityKind.Energy,
			CommodityKind.Hygiene
		};

		[Tunable]
		[TunableComment("List of values to modify.  Must match up with the entries in kMotivesToModify.")]
		private static float[] kMotivesValues = new float[4]
		{
			5f,
			5f,
			5f,
			5f
		};

		[Tunable]
		[TunableComment("LTR change between the two Sims.  Happens at the frequency defined in kMotivesUpdateFrequency.")]
		private static int kLTRChange = -1;

		[Tunable]
		[TunableComment("Broadcaster that is on the alien who is bio draining.")]
		private static ReactionBroadcasterParams kBioDrainBroadcastParams = new ReactionBroadcasterParams();

		public BuffBioDrainAnother(Buff.BuffData info)
			: base(info)
		{
		}

		public override BuffInstance CreateBuffInstance()
		{
			return new BuffInstanceBioDrainAnother(this, BuffGuid, EffectValue, TimeoutSimMinutes);
		}

		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			BuffInstanceBioDrainAnother buffInstanceBioDrainAnother = bi as BuffInstanceBioDrainAnother;
			buffInstanceBioDrainAnother.MotivesToMod = kMotivesToModify;
			buffInstanceBioDrainAnother.MotivesToModValue = kMotivesValues;
			// The broadcaster is built on TargetSim.CreatedSim, so the instance's target Sim must
			// be set and instantiated before this runs.
			buffInstanceBioDrainAnother.BioDrainBroadcaster = new ReactionBroadcaster(bi.TargetSim.CreatedSim, kBioDrainBroadcastParams, BioDrainReactionCallback);
			base.OnAddition(bm, bi, travelReaddition);
		}

		public override void OnRemoval(BuffManager bm, BuffInstance bi)
		{
			BuffInstanceBioDrainAnother buffInstanceBioDrainAnother = bi as BuffInstanceBioDrainAnother;
			// Guards against an instance whose broadcaster was never created.
			if (buffInstanceBioDrainAnother.BioDrainBroadcaster != null)
			{
				buffInstanceBioDrainAnother.BioDrainBroadcaster.Dispose();
			}
			base.OnRemoval(bm, bi);
		}

		/// <summary>
		/// The broadcaster is found from rb, and the drain instance is looked up on that Sim. The
		/// lookup gives null if the buff is missing or not this type, and the callback then does
		/// nothing. Only the linked victim reacts; every other Sim entering the broadcast is
		/// ignored.
		/// </summary>
		private void BioDrainReactionCallback(Sim s, ReactionBroadcaster rb)
		{
			Sim sim = rb.BroadcastingObject as Sim;
			BuffInstanceBioDrainAnother buffInstanceBioDrainAnother = sim.BuffManager.GetElement(BuffNames.BioDrainAnother) as BuffInstanceBioDrainAnother;
			if (buffInstanceBioDrainAnother != null)
			{
				SimDescription simDescription = SimDescription.Find(buffInstanceBioDrainAnother.LinkedSimID);
				if (simDescription != null)
				{
					Sim createdSim = simDescription.CreatedSim;
					if (createdSim == s)
					{
						// Teen victims use the teen version of the insult social.
						string socialName = s.SimDescription.Teen ? "Teen Insult" : "Insult";
						Sim.ForceSocial(s, sim, socialName, InteractionPriorityLevel.High, false, false, false);
					}
				}
			}
		}
	}
}

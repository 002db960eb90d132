/*
 * Makes two partnered Sims who both carry the First Romance buff start talking in an Amorous
 * social context. When the buff is first added, but not when it is re-added after travel,
 * UpdateSTC looks for the actor's instantiated partner. If that partner also has the buff and is
 * not already in a conversation with the actor, it pushes their short-term context to Amorous with
 * a bonus. On removal, the RomanticBuffSTCReset alarm is cancelled on the actor and, if
 * instantiated, on the partner. The three tunables are exposed through read-only static
 * properties.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Locations;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.StoryProgression;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.TuningValues;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Controller;
using Sims3.UI.Hud;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.BuildBuy;
using Sims3.Metadata;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Objects;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.ActorSystems;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffFirstRomance : global::Sims3.Gameplay.ActorSystems.Buff	
	{
		/// <summary>
		/// Passed as the bonus amount to STC.Update when UpdateSTC moves the couple's context to
		/// Amorous.
		/// </summary>
		[Tunable]
		[TunableComment("Range: 0 to 200 (or maximum commodity value of Romantic).  Description:  When a Sim with the First Romance buff initiates a conversation with his or her partner Sim also with the First Romance buff (the two must be 'romance', 'fiancee', or 'spouse') then the STC receives a Romance bonus to help them start in a Romantic context.")]
		private static int kBonusToRomanticSTC = 200;

		/// <summary>
		/// Not read inside this class; it is exposed only through TimeToRefreshContext, and its
		/// unit is Sim minutes per the tuning comment.
		/// </summary>
		[Tunable]
		[TunableComment("Range: Sim minutes.  Description:  How frequently the two Sims in love will refresh their STC to flirty or higher when they are not in conversation with each other.")]
		private static int kTimeToRefreshContext = 60;

		[Tunable]
		[TunableComment("Range: Float values above 1.0f.  Description:  If either Sim in a conversation has the 'First Romance' buff, the positive outcome of the flirty or romantic social will have a greater effect on the LTR between the two sims (increases the liking value more).")]
		private static float kFirstRomanceBuffMultiplierForRomance = 2.0f;

		public BuffFirstRomance(global::Sims3.Gameplay.ActorSystems.Buff.BuffData info) : base(info)
		{
		}

		// Statics

		public static int BonusToRomanticSTC
		{
			get { return kBonusToRomanticSTC; }
		}

		public static int TimeToRefreshContext
		{
			get { return kTimeToRefreshContext; }
		}

		public static float FirstRomanceBuffMultiplierForRomance
		{
			get { return kFirstRomanceBuffMultiplierForRomance; }
		}

		// Methods

		private void UpdateSTC(BuffManager bm)
		{
			// If the each other's partner.  Bump their STC to 'flirty' level if they currently they aren't in a conversation with each other
			Sim spouse = bm.Actor.Partner == null ? null : bm.Actor.Partner.CreatedSim;
			// The partner must be instantiated (CreatedSim non-null) and must also hold
			// FirstRomance, so a partner who isn't loaded in the world gets no bump.
			if (spouse != null && spouse.BuffManager.HasElement(BuffNames.FirstRomance))
			{
				// A conversation that already includes both Sims is left alone, so its current
				// context is not overwritten.
				if (spouse.Conversation == null || !spouse.Conversation.ContainsSim(bm.Actor))
				{
					Relationship rel = Relationship.Get(bm.Actor, spouse, true);
					// If the context is already Amorous, no update is made, so the bonus is not
					// applied again.
					if ((rel != null) && (rel.STC.CurrentCommodity != CommodityTypes.Amorous))
					{
						rel.STC.Update(bm.Actor, spouse, CommodityTypes.Amorous, kBonusToRomanticSTC);
					}
				}
			}
		}

		/// <summary>
		/// The bump happens only for a fresh addition; a travel re-addition leaves the existing
		/// relationship context as it is.
		/// </summary>
		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			// We don't want to update the STC for this new context twice if we are just
			// restoring the buff from loading a persisted Sim.
			if (!travelReaddition)
			{
				// Do the initial STC bump.
				UpdateSTC(bm);
			}
		}

		/// <summary>
		/// Both handles are reset to kInvalidHandle after removal. The partner's alarm is cleared
		/// too, even though the partner may still hold the buff; a partner with no CreatedSim is
		/// skipped.
		/// </summary>
		public override void OnRemoval(BuffManager bm, BuffInstance bi)
		{
			// We're done with the frequent Romance STC bumps, so remove alarms.
			bm.Actor.RemoveAlarm(bm.Actor.RomanticBuffSTCReset);
			bm.Actor.RomanticBuffSTCReset = AlarmHandle.kInvalidHandle;

			if(bm.Actor.Partner != null && bm.Actor.Partner.CreatedSim != null)
			{
				bm.Actor.Partner.CreatedSim.RemoveAlarm(bm.Actor.Partner.CreatedSim.RomanticBuffSTCReset);
				bm.Actor.Partner.CreatedSim.RomanticBuffSTCReset = AlarmHandle.kInvalidHandle;
			}
		}
	}
}

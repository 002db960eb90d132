/*
 * Carries the party with a host-and-target event. When the event is a thrown party, it adds one to
 * the host's parties-thrown count in the socialite influence skill, if the host has that skill.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Skills;

namespace Sims3.Gameplay.Situations
{
	public class PartyEvent : SimDescriptionTargetEvent
	{
		private Party mParty;

		protected PartyEvent()
		{
		}

		public PartyEvent(EventTypeId id, Sim host, SimDescription target, Party party)
			: base(id, host, target)
		{
			mParty = party;
			if (id == EventTypeId.kThrewParty)
			{
				InfluenceSkillSocialite socialite = host.SkillManager.GetElement(SkillNames.InfluenceSocialite) as InfluenceSkillSocialite;
				if (socialite != null)
				{
					socialite.AddPartiesThrown();
				}
			}
		}

		public Party Party
		{
			get { return mParty; }
		}
	}
}

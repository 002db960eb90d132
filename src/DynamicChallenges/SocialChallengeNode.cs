/*
 * Specialises a challenge node for socials. The constructor turns the social name into a
 * SocialAction, and setting Action derives the success and role requirements from it.
 */
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Utilities;
using System;

namespace Sims3.Gameplay.DynamicChallenges
{
	public class SocialChallengeNode : ChallengeNode
	{
		public enum SocialAction : byte
		{
			kErrorValue = 0x00,
            kActor = 0x01,
            kReciever = 0x02,
            kRejected = 0x03
		}
		public enum RoleRequirementFlags : byte
		{
			None = 0x00,
			MustGiveSocial = 0x01,
			MustRecieveSocial = 0x02,
			/// <summary>
			/// Combines both bits, so either giving or receiving the social satisfies it.
			/// </summary>
			CanGiveOrRecieveSocial = MustGiveSocial | MustRecieveSocial
		}
		public enum SuccessRequirementFlags : byte
		{
			None = 0x00,
			MustSucceed = 0x01,
			MustFail = 0x02,
			CanSucceedOrFail = MustSucceed | MustFail
		}
		private SocialChallengeNode.SocialAction mAction;
		public SocialChallengeNode.SuccessRequirementFlags SuccessReqirement;
		public SocialChallengeNode.RoleRequirementFlags RoleRequirement;
        protected SocialChallengeNode()
        {

        }
		public SocialChallengeNode(DynamicChallengeLeafCircumstance parent, string socialName) : base(parent)
		{
			SocialChallengeNode.SocialAction action;
			// The name parses only if it matches a SocialAction member name; kErrorValue is passed
			// as the default value.
			ParserFunctions.TryParseEnum<SocialChallengeNode.SocialAction>(socialName, out action, SocialChallengeNode.SocialAction.kErrorValue);
			this.Action = action;
			Name = socialName;
            // Runs after the Action setter, so it overrides the MustSucceed or MustFail chosen
            // there. A node built this way accepts either outcome until Action is set again.
            SuccessReqirement = SuccessRequirementFlags.CanSucceedOrFail;
		}
		public SocialChallengeNode.SocialAction Action
		{
			get
			{
				return mAction;
			}
			set
			{
				mAction = value;
				// kRejected gives MustFail with MustGiveSocial; kReciever gives MustSucceed with
				// MustRecieveSocial; kActor and kErrorValue give MustSucceed with MustGiveSocial.
				if (mAction == SocialAction.kRejected)
				{
					SuccessReqirement = SuccessRequirementFlags.MustFail;
				}
				else
				{
					SuccessReqirement = SuccessRequirementFlags.MustSucceed;
				}
				if (mAction == SocialAction.kReciever)
				{
					RoleRequirement = RoleRequirementFlags.MustRecieveSocial;
				}
				else
				{
					RoleRequirement = RoleRequirementFlags.MustGiveSocial;
				}
			}
		}
	}
}

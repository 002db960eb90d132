/*
 * Represents a dream node tied to a social interaction and stores which social action it tracks.
 * Assigning the Action property also sets the success and role requirement fields from that
 * action, so the constructor's parsed action fixes both requirements.
 */
using System;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.UI;
using Sims3.UI;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.StoryProgression;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.SimIFace;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.UI.Hud;
using Sims3.Gameplay.CAS;

namespace Sims3.Gameplay.DreamsAndPromises
{
	public class SocialNodeInstance : DreamNodeInstance
	{
		public enum SocialAction : byte
		{
			kErrorValue = 0,
			kActor = 1,
			kReciever,
			kRejected,
			/// <summary>
			/// DefaultSocial has the same value as kActor, so the two are equal when parsed or
			/// compared.
			/// </summary>
			DefaultSocial = kActor,
			AddDreamNode = 4
		}

		public enum SuccessRequirementFlags : byte
		{
			None = 0,
			MustSucceed,
			MustFail,
			CanSucceedOrFail
		}

		public enum RoleRequirementFlags : byte
		{
			None = 0,
			MustGiveSocial, 
			MustRecieveSocial,
			CanGiveOrRecieveSocial
		}

		
		private SocialAction mAction;
		/// <summary>
		/// This field is public and writable, and any later assignment to Action overwrites it.
		/// </summary>
		public SuccessRequirementFlags SuccessReqirement;
		public RoleRequirementFlags RoleRequirement;

		

		public SocialNodeInstance(ConstructorData instanceData,  string actionType, bool isRoot)
			: base(instanceData, isRoot)
		{
			SocialAction type;
			// kErrorValue is passed as the fallback value for the parse.
			ParserFunctions.TryParseEnum<SocialAction>(actionType, out type, SocialAction.kErrorValue);
			Action = type;
		}

		protected SocialNodeInstance()
		{
		}

		public SocialAction Action
		{
			get
			{
				return mAction;
			}
			set
			{
				mAction = value;
				// Only kRejected requires failure, and every other action, kErrorValue included,
				// requires success; for example, kReciever gives MustSucceed and
				// MustRecieveSocial.
				SuccessReqirement = (mAction == SocialAction.kRejected ? SuccessRequirementFlags.MustFail : SuccessRequirementFlags.MustSucceed);
				RoleRequirement = (mAction == SocialAction.kReciever ? RoleRequirementFlags.MustRecieveSocial : RoleRequirementFlags.MustGiveSocial);
			}
		}
	}
}

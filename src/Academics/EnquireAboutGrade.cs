/*
 * A friendly social in which a student asks a professor about a grade. The Definition files it
 * under the University, then Academics menu path, with the Friendly tone text. Test requires both
 * sims to have an academic career and the target to be a professor. Both must share the same
 * degree, be in postures that allow normal socials, and need no greeting; the base test then
 * decides. Actor and listener both show the same speech balloon.
 */
using System;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay;

namespace Sims3.Gameplay.Academics
{
	public sealed class EnquireAboutGrade : SocialInteractionA
	{
		private sealed class Definition : SocialInteractionA.Definition
		{
			public Definition() : base("Enquire About Grade", new string[] { Localization.LocalizeString("Gameplay/Excel/Socializing/ParentMenu:University"), Localization.LocalizeString("Gameplay/Excel/Socializing/ParentMenu:Academics"), CommodityData.Get(CommodityTypes.Friendly).GetChangeToneText() }, null /* topic */,  false )
			{
			} 
			
			protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				// The career null checks come before the degree comparison, which dereferences
				// both careers.
				if (target.OccupationAsAcademicCareer == null)
				{
					return false;
				}

				if (a.OccupationAsAcademicCareer == null)
				{
					return false;
				}

				if (!target.OccupationAsAcademicCareer.IsProfessor)
				{
					return false;
				}

				if (target.OccupationAsAcademicCareer.DegreeInformation.AcademicDegreeName != a.OccupationAsAcademicCareer.DegreeInformation.AcademicDegreeName)
				{
					// Only this failure sets a tooltip; every other failing check returns false
					// with none.
					greyedOutTooltipCallback = NotCorrectProfessor;
					return false;
				}

				if (!a.Posture.AllowsNormalSocials())
				{
					return false;
				}

				if (!target.Posture.AllowsNormalSocials())
				{
					return false;
				}

				if (a.NeedsToBeGreeted(target))
				{
					return false;
				}

				// Reached only when every check above has passed.
				return base.Test(a, target, isAutonomous, ref greyedOutTooltipCallback);
			}

			private string NotCorrectProfessor()
			{
				return Localization.LocalizeString("Gameplay/Excel/Socializing/Action:NotCorrectProfessor", new object[0]);
			}
		}
		
		public static readonly InteractionDefinition Singleton = new Definition();

		protected override ThoughtBalloonManager.BalloonData CreateSpeechBalloon(string actionKey, Sim actor, Sim target, ActiveTopic topic)
		{
			// Actor and listener use the same balloon key.
			return actor.CreateSpeechBalloon("ep9_balloon_ask_for_test_answers");
		}

		protected override ThoughtBalloonManager.BalloonData CreateListenerSpeechBalloon(string actionKey, Sim actor, Sim target, ActiveTopic topic)
		{
			return target.CreateSpeechBalloon("ep9_balloon_ask_for_test_answers");
		}
	}
}

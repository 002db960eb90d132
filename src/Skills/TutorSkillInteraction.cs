/*
 * Lets a Sim with maximum Logic tutor another Sim in one of the tutor's skills as a social
 * interaction. The Definition offers one menu entry per eligible skill and tests whether the actor
 * can teach the target. The instance starts the target's skill gain at a fixed rate, and each loop
 * it adds tutoring hours and raises liking. It stops on a stress exit or once the target reaches
 * the actor's level. A repeating alarm shows skill thought balloons during the interaction, and
 * Cleanup removes it.
 */
using System;
using System.Collections.Generic;
using Sims3.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Roles;
using Sims3.UI.Hud;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Queries = Sims3.Gameplay.Queries;

namespace Sims3.Gameplay.Skills
{
	#region TutorSkillInteraction
	public class TutorSkillInteraction
       : SocialInteractionA
	{
		#region Vars
		[Tunable]
		[TunableComment( "Skill Points per Sim min that the student gets from this interaction" )]
		private static float kSkillPointsPerHour = 20;
		[Tunable]
		[TunableComment( "Number of sim minutes until first thought balloon" )]
		private static float kTimeToFirstBalloon = 30;
		[Tunable]
		[TunableComment( "Number of Sim minutes between thought balloons" )]
		private static float kTimeBetweenThoughtBalloons = 30;

		private Skill ActorSimSkill;
		private Skill TargetSimSkill;
		private SkillNames PickedSkill;
		public AlarmHandle BalloonAlarm = AlarmHandle.kInvalidHandle;
		/// <summary>
		/// Time of the last tutoring-hours and liking update; RunSocialLoop measures elapsed time
		/// against it.
		/// </summary>
		private DateAndTime TutorLastUpdateTime;
		private LogicSkill ActorLogicSkill;
		#endregion

		#region SocialInteractionA Overrides
		public override void ConfigureInteraction()
		{
			base.ConfigureInteraction();

			Definition definition = this.InteractionDefinition as Definition;
			this.PickedSkill = definition.PickedSkill;
			this.ActorSimSkill = Actor.SkillManager.GetElement( this.PickedSkill );
			this.TargetSimSkill = Target.SkillManager.GetElement( this.PickedSkill );

			// The first balloon appears kTimeToFirstBalloon minutes in, then one every
			// kTimeBetweenThoughtBalloons minutes. The handle is kept so Cleanup can remove the
			// alarm.
			BalloonAlarm = AlarmManager.Global.AddAlarmRepeating( kTimeToFirstBalloon, TimeUnit.Minutes, ShowBalloon,
				kTimeBetweenThoughtBalloons, TimeUnit.Minutes, "ShowSkillBalloon", AlarmType.AlwaysPersisted, null );

			this.ActorLogicSkill = this.Actor.SkillManager.GetSkill<LogicSkill>( SkillNames.Logic ); // will exist, since resitriction from tutoring list orders it
		}

		public override void Cleanup()
		{
			base.Cleanup();
			if ( this.TargetSimSkill != null )
			{
				// Skill gain is stopped here as well as in PostSocialLoop, so it also stops when
				// the loop does not end normally.
				this.TargetSimSkill.StopSkillGain();
			}

			if ( BalloonAlarm != AlarmHandle.kInvalidHandle )
			{
				AlarmManager.Global.RemoveAlarm( BalloonAlarm );
				// Resetting the handle makes a repeated Cleanup skip the removal.
				BalloonAlarm = AlarmHandle.kInvalidHandle;
			}
		}

		protected override void PreSocialLoop()
		{
			if ( this.TargetSimSkill == null )
			{
				// Test allows a target that lacks the skill, so the skill is added here; the rest
				// of the interaction relies on TargetSimSkill being non-null.
				this.TargetSimSkill = Target.SkillManager.AddElement( this.PickedSkill );
			}

			EventTracker.SendEvent( EventTypeId.kSkillTutoredSim, this.Actor, Target );
			EventTracker.SendEvent( EventTypeId.kTutoredSim, Actor, Target ); // generic event, whether or not this is the target skill

			Actor.SocialComponent.UpdateUI = true;
			Target.SocialComponent.UpdateUI = true;

			this.TutorLastUpdateTime = SimClock.CurrentTime(); // PreSocialLoop is called when the student is close enough that the tutoring has some effect

			this.ActorLogicSkill.AddStudent( Target ); // keep track of how many students you've tutored at once to compute base line skill rate

			// With the default 20 this is about 0.33 points per minute. It is multiplied by the
			// teacher bonus when IsSkillTeacherExtraordinaire is set.
			float skillPointsPerMinute = kSkillPointsPerHour / 60f;
			if ( this.ActorLogicSkill.IsSkillTeacherExtraordinaire )
			{
				skillPointsPerMinute *= LogicSkill.TutorRateBonusForSkillTeacherExtraordinaire; // tutoring rate per min gets a bonus
			}
			this.TargetSimSkill.StartSkillGain( skillPointsPerMinute, this.Actor.IsSelectable );
		}

		protected override bool RunSocialLoop()
		{
			// Each pass counts only the hours since the previous pass, because the timestamp is
			// reset after use. A 30-minute gap adds 0.5 tutoring hours and 0.5 times the liking
			// rate.
			float timeElapsed = SimClock.ElapsedTime( TimeUnit.Hours, TutorLastUpdateTime );
			this.ActorLogicSkill.NumHoursTutoredSkill += timeElapsed;
			Relationship relation = Relationship.Get( this.Actor, this.Target, true );

			if ( relation != null )
			{
				relation.LTR.UpdateLiking( LogicSkill.kTutorSkillLtrIncreaseRate * timeElapsed );
			}

			TutorLastUpdateTime = SimClock.CurrentTime();

			EventTracker.SendEvent( new HasGuidEvent<SkillNames>( EventTypeId.kTutoredSimInSkill, this.Actor, TargetSimSkill ) );

			// Returning false ends the loop, and stress on either Sim ends it too.
			if ( Actor.Motives.StressExitCheck()
				|| Target.Motives.StressExitCheck()
				|| this.TargetSimSkill.SkillLevel >= this.ActorSimSkill.SkillLevel ) // end tutoring if target sim has reached actor's level in this skill
			{
				return false;
			}

			return true;
		}

		protected override void PostSocialLoop()
		{
			// Ends the gain started in PreSocialLoop.
			this.TargetSimSkill.StopSkillGain();
		}

		protected override ThoughtBalloonManager.BalloonData CreateSpeechBalloon( string actionKey, Sim actor, Sim target, ActiveTopic topic )
		{
			return Actor.CreateSpeechBalloon( ActorSimSkill.ThoughtBalloonTopicString );
		}
		#endregion

		private void ShowBalloon()
		{
			Actor.CreateSpeechBalloon( this.ActorSimSkill.ThoughtBalloonTopicString );
		}
		#region Definition Class Helper Class

		public class Definition
           : SocialInteractionA.Definition
		{
			public SkillNames PickedSkill;

			public Definition( )
			{ }

			public Definition( string text, string path, SkillNames skillName )
				: base( text, new string[] { path }, null, false )
			{
				this.PickedSkill = skillName;
			}

			protected override InteractionInstance CreateInstance( ref InteractionInstanceParameters parameters )
			{
				InteractionInstance instance = new TutorSkillInteraction();
				( (SocialInteractionA)instance ).Init( ref parameters );
				return instance;
			}

			protected override void AddInteractions( InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results )
			{
				SkillManager sm = actor.SkillManager;
				LogicSkill logic = sm.GetSkill<LogicSkill>( SkillNames.Logic );
				if ( logic == null || logic.SkillLevel < logic.MaxSkillLevel ) // only Logic Sim with lvl 10 can tutor
				{
					return;
				}

				string interactionName = Localization.LocalizeString( "Gameplay/Skills/Logic:TutorSkill" );

				foreach ( Skill s in sm.List )
				{
					if ( this.CanTutorSkill( s ) )
					{
						// Each tutorable skill gets its own Definition carrying that skill's Guid.
						// The localized tutor name is the menu path, and the skill name is shown
						// through GetInteractionName.
						results.Add( new InteractionObjectPair( new Definition( "Tutor Sim in Skill", interactionName,
							s.Guid ), iop.Target ) );
					}
				}
			}

			private bool CanTutorSkill( Skill actorSkill )
			{
				if ( !actorSkill.IsVisibleInUI() )
					return false;
				// Charisma and Athletic are never offered, even when visible.
				if ( actorSkill.Guid == SkillNames.Charisma || actorSkill.Guid == SkillNames.Athletic )
					return false;
				return true;
			}

			protected override string GetInteractionName( Sim s, Sim target, InteractionObjectPair interaction )
			{
				return Localization.LocalizeString( s.IsFemale, "Gameplay/Excel/Skills/SkillList:" + this.PickedSkill );
			}

			protected override bool Test( Sim initiatingSim, Sim targetSim, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback )
			{
				if ( initiatingSim == targetSim )
				{
					return false;
				}
				if ( targetSim.Posture is SwimmingInPool )
				{
					return false;
				}
				if ( targetSim.SimDescription.DeathStyle != SimDescription.DeathType.None && !targetSim.SimDescription.IsPlayableGhost )
				{
					return false;
				}
				if ( targetSim.SimDescription.ToddlerOrBelow )
				{
					return false;
				}
				if ( targetSim.Service != null )
				{
					return false;
				}

				Skill actorSimSkill = initiatingSim.SkillManager.GetElement( this.PickedSkill );
				if ( actorSimSkill == null )
				{
					return false;
				}

				// The skill's age and species flags are ANDed with the target's, and zero means
				// there is no overlap.
				CASAGSAvailabilityFlags efFlags = actorSimSkill.AvailableAgeSpecies & targetSim.SimDescription.GetCASAGSAvailabilityFlags();
				if ( efFlags == 0 )
				{ // target Sim can't learn this skill
					return false;
				}

				Skill targetSimSkill = targetSim.SkillManager.GetElement( this.PickedSkill );
				if ( targetSimSkill != null )
				{
					// An actor above the target may tutor. Equal levels at the maximum supported
					// level hide the entry. Any other case, such as equal levels below the maximum
					// or a target ahead, sets a greyed-out tooltip and returns false. For example,
					// actor 5 and target 5 with a maximum of 10 is greyed out.
					if ( actorSimSkill.SkillLevel > targetSimSkill.SkillLevel )
					{
						return true;
					}

					if ( actorSimSkill.SkillLevel == targetSimSkill.SkillLevel
						 && actorSimSkill.SkillLevel == SkillManager.GetMaximumSupportedSkillLevel( this.PickedSkill ) )
					{
						return false;
					}

					greyedOutTooltipCallback = delegate
					{
						return Localization.LocalizeString( "Gameplay/Skills/Logic:TutorSkillGreyToolTip",
						initiatingSim, actorSimSkill.Name, targetSim );
					};
				}
				else
				{
					// Target Sim does not have this skill
					return true;
				}
				return false;
			}
		}

		#endregion
	}
	#endregion
}

/*
 * Holds the actor, target and interaction for a science interaction and supplies handlers with the
 * StateMachineClient event signature. Postulation handlers show a speech balloon over the target
 * and add Science points to the actor, and the friendly one also adds nerd influence points,
 * creating missing skills first. Stimulus handlers may train the target's Athletic or Logic skill,
 * and each one sends the stimulus-response event. The DNA handler shows a dislike balloon. Every
 * handler dereferences these fields, so they must be set before any handler runs.
 */
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.StoryProgression;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.ThoughtBalloons;

namespace Sims3.Gameplay.Skills
{
    public class InstanceData
    {
        public Sim Actor;
        public Sim Target;
        public InteractionInstance Interaction;
        public void OnInsultingPostulation(StateMachineClient sender, IEvent evt)
        {
            // The balloon is shown only for a PostulateTheory interaction with a non-empty
            // BalloonKey, but the skill points below are granted either way.
            ScienceSkill.PostulateTheory instance = Interaction as ScienceSkill.PostulateTheory;
            if (instance != null && !string.IsNullOrEmpty(instance.BalloonKey))
            {
                ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.BalloonData(instance.BalloonKey);
                balloonData.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;
                balloonData.mPriority = ThoughtBalloonPriority.High;
                balloonData.mCoolDown = ThoughtBalloonCooldown.None;
                // A dislike low axis marks the insulting outcome; the friendly handler uses kLike
                // with otherwise identical balloon settings.
                balloonData.LowAxis = ThoughtBalloonAxis.kDislike;
                balloonData.Duration = ThoughtBalloonDuration.Short;
                Target.ThoughtBalloonManager.ShowBalloon(balloonData);
            }
            // Get-or-add: if the actor lacks the Science skill it is added first, so the points
            // are never dropped for a sim without it.
            ScienceSkill skill = Actor.SkillManager.GetSkill<ScienceSkill>(SkillNames.Science);
            if (skill == null)
            {
                skill = Actor.SkillManager.AddElement(SkillNames.Science) as ScienceSkill;
            }
            skill.AddPoints(ScienceSkill.PostulateTheory.kInsultingScienceSkillPoints);
        }

        public void OnFriendlyPostulation(StateMachineClient sender, IEvent evt)
        {
            ScienceSkill.PostulateTheory instance = Interaction as ScienceSkill.PostulateTheory;
            if (instance != null && !string.IsNullOrEmpty(instance.BalloonKey))
            {
                ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.BalloonData(instance.BalloonKey);
                balloonData.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;
                balloonData.mPriority = ThoughtBalloonPriority.High;
                balloonData.mCoolDown = ThoughtBalloonCooldown.None;
                balloonData.LowAxis = ThoughtBalloonAxis.kLike;
                balloonData.Duration = ThoughtBalloonDuration.Short;
                Target.ThoughtBalloonManager.ShowBalloon(balloonData);
            }
            ScienceSkill skill = Actor.SkillManager.GetSkill<ScienceSkill>(SkillNames.Science);
            if (skill == null)
            {
                skill = Actor.SkillManager.AddElement(SkillNames.Science) as ScienceSkill;
            }
            skill.AddPoints(ScienceSkill.PostulateTheory.kFriendlyScienceSkillPoints);
            // Same get-or-add pattern for nerd influence, applied only on the friendly outcome.
            InfluenceSkillNerd nerd = Actor.SkillManager.GetSkill<InfluenceSkillNerd>(SkillNames.InfluenceNerd);
            if (nerd == null)
            {
                nerd = Actor.SkillManager.AddElement(SkillNames.InfluenceNerd) as InfluenceSkillNerd;
            }
            nerd.AddPoints(ScienceSkill.PostulateTheory.kFriendlyNerdInfluencePoints);
        }

        public void OnStimulusCatch(StateMachineClient sender, IEvent evt)
        {
            // Unlike the postulation handlers, a missing skill is not added here; the target gains
            // Athletic points only if the skill exists at level 1 or higher.
            Athletic elt = (Athletic)Target.SkillManager.GetElement(SkillNames.Athletic);
            if (elt != null && elt.SkillLevel >= 1)
            {
                elt.AddPoints(ScienceSkill.StimulusResponseTest.SkillPointsAthletic);
            }
            // The event is sent whether or not points were added; the flinch handler sends it with
            // no skill change at all.
            EventTracker.SendEvent(EventTypeId.kPerformedStimulusResponseTest, (IActor)Actor, (IGameObject)Target);
        }

        public void OnStimulusFlinch(StateMachineClient sender, IEvent evt)
        {
            EventTracker.SendEvent(EventTypeId.kPerformedStimulusResponseTest, (IActor)Actor, (IGameObject)Target);
        }

        public void OnStimulusGetHit(StateMachineClient sender, IEvent evt)
        {
            // Same rule as the catch outcome, but for the target's Logic skill: it must exist at
            // level 1 or higher to gain points.
            LogicSkill elt = (LogicSkill)Target.SkillManager.GetElement(SkillNames.Logic);
            if (elt != null && elt.SkillLevel >= 1)
            {
                elt.AddPoints(ScienceSkill.StimulusResponseTest.SkillPointsLogic);
            }
            EventTracker.SendEvent(EventTypeId.kPerformedStimulusResponseTest, (IActor)Actor, (IGameObject)Target);
        }

        public void OnDnaTestRejection(StateMachineClient sender, IEvent evt)
        {
            // Uses a fixed balloon key with both axes set to dislike, and grants no skill points.
            ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.BalloonData("ep9_balloon_ask_for_dna");
            balloonData.HighAxis = ThoughtBalloonAxis.kDislike;
            balloonData.LowAxis = ThoughtBalloonAxis.kDislike;
            balloonData.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;
            balloonData.Duration = ThoughtBalloonDuration.Short;
            Target.ThoughtBalloonManager.ShowBalloon(balloonData);
        }
    }
}

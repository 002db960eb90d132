/*
 * Lets a sim reminisce over an object that was made in another world and is old enough. The nested
 * Definition names and gates the interaction by asking the target through its IReminiscable
 * methods, which can fall back on DefaultInteractionName and DefaultIsReminiscable. Run walks the
 * sim to the object, plays the animation, notifies the target and grants the GoodMemories buff.
 */
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;
using Sims3.Gameplay.ActorSystems;
using Sims3.UI;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Autonomy;

namespace Sims3.Gameplay.InteractionsShared
{
    public class Reminisce : Interaction<Sim, IReminiscable>
    {
        public static readonly InteractionDefinition Singleton = new Definition();
		
		#region Definition
		private sealed class Definition : InteractionDefinition<Sim, IReminiscable, Reminisce>
		{
			protected override string GetInteractionName(Sim a, IReminiscable target, InteractionObjectPair interaction)
			{
				return target.GetReminisceInteractionName(a);
			}
			
			protected override bool Test(Sim a, IReminiscable target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				// An object held by a parent that implements IDoNotAllowViewOnContainedObjects is
				// refused here, before the target itself is asked.
				if (((IGameObject)target).Parent != null && ((IGameObject)target).Parent is IDoNotAllowViewOnContainedObjects)
				{
					return false;
				}
				
				return target.IsReminiscable(a);
			}
		}
		#endregion
		
		public static string DefaultInteractionName
		{
			get
			{
				return ViewObjects.LocalizeString("ReminisceOverObject", new object[0]);
			}
		}
		
		public static bool DefaultIsReminiscable(IReminiscable reminiscable)
		{
			// Both checks must pass: the object must be at least the tuned number of days old, and
			// the current world must differ from the one it came from.
			if (SimClock.ElapsedTime(TimeUnit.Days, reminiscable.CreationDate) < (float)ViewObjects.kMinAgeOfObjectInDaysToEnableReminisce)
			{
				return false;
			}
			if (GameUtils.GetCurrentWorld() == reminiscable.WorldOfOrigin)
			{
				return false;
			}
			return true;
		}
		
		protected override bool Run()
		{
			// If routing fails the method returns before StandardEntry, so there is no state
			// machine, look-at or commodity update to undo.
			if (!ViewObjects.RouteToObject(Actor, (IViewable)Target))
			{
				return false;
			}
			base.StandardEntry();
			EnterStateMachine("Reminisce", "Enter", "x");
			BeginCommodityUpdates();
			Actor.LookAtManager.SetInteractionLookAt(Target as GameObject, ViewObjects.LookAtPriorityForViewObjectInteraction, LookAtJointFilter.HeadBones | LookAtJointFilter.TorsoBones);
			AnimateSim("Reminisce");
			Target.OnReminisce(Actor);
			// The buff origin stays FromPhotograph unless the target came from one of the two
			// University worlds checked in GameUtils_IsBaseWorld.
			Origin origin = Origin.FromPhotograph;
			if (GameUtils_IsBaseWorld())
			{
				origin = Origin.FromPhotographOfHome;
			}
			Actor.BuffManager.AddElement(BuffNames.GoodMemories, origin);
			DoLoop(ExitReason.Default);
			AnimateSim("Exit");
			// The look-at set before the animation is cleared here, and EndCommodityUpdates closes
			// the updates begun after entering the state machine.
			Actor.LookAtManager.ClearInteractionLookAt();
			EndCommodityUpdates(true);
			StandardExit();
			return true;
		}
		
		private bool GameUtils_IsBaseWorld()
		{
			return Target.WorldOfOrigin == WorldName.UniversityEGY || Target.WorldOfOrigin == WorldName.UniversityDEN;
		} 
    }
}

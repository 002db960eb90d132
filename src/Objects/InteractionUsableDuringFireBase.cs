/*
 * Serves as the base for interactions on any game object that stay usable while a fire burns. The
 * nested definition carries IUsableDuringFire and by default hides the interaction from Sims whose
 * service is Firefighter.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Seating;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Objects
{
	public abstract class InteractionUsableDuringFireBase : InteractionGameObjectHit<Actors.Sim, Interfaces.IGameObject>
	{
		public class InteractionUsableDuringFireDefinitionBase<T> : InteractionDefinition<Actors.Sim, Interfaces.IGameObject, T>, Controllers.IUsableDuringFire where T : InteractionUsableDuringFireBase, new ()
		{
			protected override bool Test(Actors.Sim a, Interfaces.IGameObject target, bool isAutonomous, ref SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				// A subclass can return false from DoFirefighterExclusionCheck to let firefighters
				// use the interaction. Every actor that is not a firefighter passes regardless.
				if (DoFirefighterExclusionCheck && a.Service is Firefighter)
				{
					return false;
				}
				return true;
			}

			public virtual bool DoFirefighterExclusionCheck => true;
		}

		protected InteractionUsableDuringFireBase()
		{
		}
	}
}

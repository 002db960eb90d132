/*
 * A trash receptacle that satisfies the garbage-accepting contract but never holds trash. Its used
 * count reads zero and ignores writes, its capacity is -1, and it never reports being full, tipped
 * over, breakable or emptiable. Routing and animation are handed to Trashcan's static helpers,
 * passing this object and the "wastechute" state machine names. An object dropped on it with the
 * hand tool is destroyed, and only throwaway objects may be dropped.
 */
using System;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.Miscellaneous
{
	public class WasteChute : GameObject, IAcceptsGarbage, ICannotBeEyedropperPicked
	{
		/// <summary>
		/// Prefixes the name with the class key, so "Foo" becomes
		/// "Gameplay/Objects/WasteChute:Foo".
		/// </summary>
		private static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(WasteChute.sLocalizationKey + ":" + name, parameters);
		}

		/// <summary>
		/// Always reads 0, and the setter discards any value, so trash never accumulates here.
		/// </summary>
		public int TrashUnitsUsed
		{
			get
			{
				return 0;
			}
			set
			{
			}
		}

		public WasteChute()
		{
		}

		public override void OnCreation()
		{
			base.OnCreation();
		}

		public override void OnStartup()
		{
		}

		public bool RouteToCan(Sim sim, bool checkInUse)
		{
			return Trashcan.RouteToCan(sim, this, checkInUse);
		}

		/// <summary>
		/// Builds a new one-slot array on every read.
		/// </summary>
		public Slot[] RouteEnterSlots
		{
			get
			{
				return new Slot[]
				{
					(Slot)824351308u
				};
			}
		}

		public StateMachineClient GetStateMachine(Sim s, bool enterBroken)
		{
			return Trashcan.GetStateMachine(s, this, "wastechute", "wastechute", enterBroken);
		}

		public bool HasLid()
		{
			return false;
		}

		public bool CheckForBreakage(Sim sim)
		{
			return false;
		}

		public void EventCallbackRemoveLid(StateMachineClient sender, IEvent evt)
		{
		}

		public void EventCallbackAddLid(StateMachineClient sender, IEvent evt)
		{
		}

		public void SetStateEmpty()
		{
		}

		public bool CanBeEmptiedNowBySim(Sim s, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return false;
		}

		public bool IsTippedOver
		{
			get
			{
				return false;
			}
		}

		public void PickUpCan(Sim s, StateMachineClient smc)
		{
		}

		public bool IsCanFull()
		{
			return false;
		}

		/// <summary>
		/// Reported as -1 rather than a size. Together with IsCanFull returning false, the chute
		/// never fills.
		/// </summary>
		public int TrashUnitCapacity
		{
			get
			{
				return -1;
			}
		}

		public override bool HandToolAllowDragDrop(IGameObject objectToDrop)
		{
			return objectToDrop is IThrowAwayable;
		}

		/// <summary>
		/// Takes the top object off the live drag stack and destroys it. There is no type check
		/// here, so this relies on HandToolAllowDragDrop having admitted only IThrowAwayable
		/// objects.
		/// </summary>
		public override void OnHandToolDragDrop()
		{
			IGameObject gameObject = LiveDragHelperModel.Singleton.ConsumeDraggedObjectsTopObject(true);
			gameObject.Destroy();
		}

		/// <summary>
		/// Substring(6) drops "Sims3.", so the key is "Gameplay/Objects/WasteChute".
		/// </summary>
		private static readonly string sLocalizationKey = "Sims3.Gameplay.Objects".Substring(6).Replace('.', '/') + "/" + typeof(WasteChute).Name;
	}
}

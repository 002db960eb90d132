/*
 * Adds a debug interaction that one sim runs on another to force the target's visa level for one
 * foreign world. Run lists every WorldName whose world type is Foreign in a picker and asks for a
 * number. It clamps that number to 0..3 and passes it to the target's VisaManager.SetVisaLevel.
 */
namespace Sims3.Gameplay.Visa
{
  using Sims3.Gameplay.ActorSystems;
  using Sims3.Gameplay.Actors;
  using Sims3.Gameplay.CAS;
  using Sims3.Gameplay.Objects.Electronics;
  using Sims3.Gameplay.EventSystem;
  using Sims3.Gameplay.UI;
  using Sims3.Gameplay.Interactions;
  using Sims3.Gameplay.Interfaces;
  using Sims3.Gameplay.Autonomy;
	using Sims3.Gameplay.Objects.Miscellaneous;
  using Sims3.Gameplay.Utilities;
  using Sims3.SimIFace;
  using Sims3.UI;
	using Sims3.Gameplay.Visa;
	using System.Collections.Generic;
  using System;
	using Sims3.SimIFace.CustomContent;

public class DEBUG_AddSetVisaLevel : ImmediateInteraction<Sim, Sim>
  {
 		public static readonly InteractionDefinition Singleton = new Definition();

	  [DoesntRequireTuning]
    private sealed class Definition : ImmediateInteractionDefinition<Sim, Sim, DEBUG_AddSetVisaLevel>
    {		
      protected override string GetInteractionName(Sim a, Sim Sim, InteractionObjectPair interaction)
      {
				return "Add / Set Visa Level ";
      }

      /// <summary>
      /// Always passes, so the interaction is offered on every target sim.
      /// </summary>
      protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
      {
				return true;
      }
    }
  
    protected override bool Run()
	  {
			Array enumObject = Enum.GetValues(typeof(WorldName));
			List<ObjectListPickerInfo> list = new List<ObjectListPickerInfo>();

			foreach (var obj in enumObject)
			{
				WorldName world = (WorldName)obj;

				if (GameUtils.GetWorldType(world) == WorldType.Foreign)
				{
					list.Add(new ObjectListPickerInfo(world.ToString(), world));
				}
			}

			object returnObj = null;
			// With no foreign worlds the picker is skipped and returnObj stays null, so the run
			// ends without changes.
			if (list.Count > 0)
			{
				returnObj = ObjectListPickerDialog.Show(list);
			}

		    if (returnObj != null)
		    {
					WorldName selection = (WorldName)returnObj;
					string returnKeyword = StringInputDialog.Show("Set Visa Level", "Set Visa Level for " + Target.Name, "", true);

					// TryParse overwrites the 1; text that isn't an integer leaves the visa
					// untouched.
					int level = 1;
					if (int.TryParse(returnKeyword, out level))
					{
						// Example: 5 becomes 3 and -2 becomes 0, the only levels that
						// GetMaxTripDuration and the three PointsForNextLevel thresholds cover.
						if (level > 3)
						{
							level = 3;
						}
						else if (level < 0)
						{
							level = 0;
						}

						Target.VisaManager.SetVisaLevel(selection, level);
					}
		    }
	  	// Reports success whether or not a level was set.
	  	return true;
    }
  }
}

/*
 * A stroller type that adds no members, so all of its behaviour and state come from Stroller.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.UI;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Objects.Insect;
using Sims3.SimIFace;
using Sims3.Gameplay.PetObjects;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.TimeTravel;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects.Fishing;

namespace Sims3.Gameplay.Objects.Vehicles
{
  /// <summary>
  /// Code that needs to tell this stroller apart from others can only do so by its type, since it
  /// overrides nothing.
  /// </summary>
  public class StrollerCheap : Stroller
  {
  }
}

/*
 * Places a two-sim jig in front of the target, facing back toward it. When that spot fails the
 * placement test, it plays a route failure and shows a notification instead.
 */
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Seating;
using Sims3.Gameplay.Roles;
using Sims3.UI.CAS;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.StoryProgression;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Objects.Electronics;



using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.Core
{
    public class SocialJigTwoPersonHorseKick : SocialJigTwoPerson
    {
        public override bool PlaceJig(Sim actorA, Sim actorB)
        {
            // The jig faces opposite to actorB, so subtracting vector times num moves the origin
            // num units ahead of actorB. Example: with the SimB slot 1.5 units from the jig origin
            // and actorB at the origin facing +z, the jig lands at z = 1.5, facing −z.
            Vector3 vector = -actorB.ForwardVector;
            Vector3 positionOfSlot = GetPositionOfSlot(RoutingSlots.SimB);
            float num = (positionOfSlot - Position).Length();
            Vector3 vector2 = World.SnapToFloor(actorB.Position) - vector * num;
            // On failure the jig is not added to the world. The localized string receives both
            // sims' genders, target first, and both sims as arguments.
            if (!World.TestObjectPlacement(ObjectId, TestObjectPlacementBooleans.UseAllClubs, vector2, vector))
            {
                actorA.PlayRouteFailure(actorB);
                actorA.ShowTNSIfSelectable(Localization.LocalizeString(new bool[]
                {
                    actorB.IsFemale,
                    actorA.IsFemale
                }, "Gameplay/Excel/Notifications/Notifications:HorseKickNotEnoughSpaceTNS", new object[]
                {
                    actorB,
                    actorA
                }), StyledNotification.NotificationStyle.kGameMessageNegative);
                return false;
            }
            SetPosition(vector2);
            SetForward(vector);
            // Zero opacity keeps the jig invisible once it is in the world.
            SetOpacity(0f, 0f);
            AddToWorld();
            return true;
        }
    }
}

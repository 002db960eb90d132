/*
 * Interaction in which a Sim walks to an object and views it. The definition asks the target for
 * its viewable part, which supplies the menu name and decides whether the interaction is offered.
 * Run routes within the viewable's own distance range, sets a head and torso look-at, applies the
 * viewable's effects and view hook, and runs DoLoop. It then clears the look-at and ends commodity
 * updates with the loop's result. The static route helpers plan a route into a distance band
 * around any game object.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.InteractionsShared
{
    public class ViewObjects : Interaction<Sim, GameObject>
    {
        public const string sLocalizationKey = "Gameplay/InteractionsShared/ViewObjects";

        [Tunable, TunableComment("Look-at priority of a sim viewing or reminiscing over an object")]
        public static int LookAtPriorityForViewObjectInteraction = 50;
        [Tunable, TunableComment("Minimum age (days) of an object from another world before a sim can reminisce over it")]
        public static int kMinAgeOfObjectInDaysToEnableReminisce = 2;

        public static readonly InteractionDefinition Singleton = new Definition();

        private sealed class Definition : InteractionDefinition<Sim, GameObject, ViewObjects>
        {
            // The object, or its sculpture or cat-hunting component, is what is viewed.
            protected override string GetInteractionName(Sim a, GameObject target, InteractionObjectPair interaction)
            {
                IViewableBase viewable = target.GetViewable();
                string name = viewable != null ? viewable.GetViewInteractionName(a) : null;
                // Falls back to the shared default name when there is no viewable or it gives a
                // null or empty name.
                return string.IsNullOrEmpty(name) ? DefaultInteractionName : name;
            }

            protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                IViewableBase viewable = target.GetViewable();
                // With no viewable the interaction is not offered at all.
                return viewable != null && viewable.IsViewable(a);
            }
        }

        public static string LocalizeString(string name, params object[] parameters)
        {
            // Keys are the class key, a colon, then the name, so "ViewObject" becomes
            // sLocalizationKey followed by ":ViewObject".
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }

        public static string DefaultInteractionName
        {
            get { return LocalizeString("ViewObject"); }
        }

        public static Route CreateRouteToObject(Sim actor, IGameObject target, float minDistance, float maxDistance)
        {
            Route route = actor.CreateRoute();
            // Lot id 0 is passed when the target stands on no lot.
            ulong lotId = (target.LotCurrent != null) ? target.LotCurrent.LotId : 0uL;
            // Asks for a point between minDistance and maxDistance from the target, preferring the
            // one nearest the route's start and facing the object, and passes the target's room
            // id.
            route.PlanToPointRadialRange(target.Position, minDistance, maxDistance, RouteDistancePreference.PreferNearestToRouteOrigin, RouteOrientationPreference.TowardsObject, lotId, new int[] { target.RoomId });
            return route;
        }

        public static bool RouteToObject(Sim actor, IGameObject target, float minDistance, float maxDistance)
        {
            Route route = CreateRouteToObject(actor, target, minDistance, maxDistance);
            return actor.DoRoute(route);
        }

        public static bool RouteToObject(Sim actor, IViewableBase target)
        {
            // Routes to the viewable's route target when it gives one, otherwise to the viewable
            // itself cast to a game object; the distance range always comes from the viewable.
            IGameObject routeTarget = target.GetViewRouteTarget() ?? (IGameObject)target;
            return RouteToObject(actor, routeTarget, target.MinDistanceFromObjectToView, target.MaxDistanceFromObjectToView);
        }

        protected override bool Run()
        {
            IViewableBase viewable = Target.GetViewable();
            // Returning here happens before StandardEntry and the commodity updates, so there is
            // nothing to undo.
            if (!RouteToObject(Actor, viewable))
            {
                return false;
            }
            StandardEntry();
            BeginCommodityUpdates();
            Actor.LookAtManager.SetInteractionLookAt(Target as GameObject, LookAtPriorityForViewObjectInteraction, LookAtJointFilter.HeadBones | LookAtJointFilter.TorsoBones);
            string jazzState = "View";
            // The viewable may replace the "View" state through the ref argument.
            viewable.ArtisticObjectSpecificEffects(Actor, ref jazzState);
            viewable.OnView(Actor);
            bool succeeded = DoLoop(ExitReason.Default);
            // The look-at is cleared and commodity updates end with the loop's result before
            // StandardExit, undoing the setup steps in reverse order.
            Actor.LookAtManager.ClearInteractionLookAt();
            EndCommodityUpdates(succeeded);
            StandardExit();
            return succeeded;
        }
    }
}

using System;
using Sims3.Gameplay.Abstracts;
using Sims3.SimIFace;


namespace Sims3.Gameplay.Routing
{
      [Persistable]
        public abstract class RouteAction
        {
      		/// <summary>
      		/// These are bit flags, so several explanations can add up on one action.
      		/// </summary>
      		[Flags]
      		public enum FailureExplanation : uint
      		{
      			None              		= 0,
      			CancelledByScript		= 1 << 0,
      			InitialPlanFailure   	= 1 << 1,
      			InternalPlanFailure		= 1 << 2,
      			ReplanFailure		   	= 1 << 3,
      			VehicleSequenceFailure	= 1 << 4,
      			PortalFailure			= 1 << 5,
      			DestinationObstructed	= 1 << 6,
      			DynamicAdjustmentFailed	= 1 << 7,
      		}

            /// <summary>
            /// This result tells the route follower what to do after PerformAction. Terminate stops
            /// the route.
            /// </summary>
            public enum ActionResult
            {
               Terminate                  = 0,
               Continue                   = 1, // Run the next behavior
               ContinueAndPopPath         = 2, // Remove 1st point and continue
               ContinueAndPopPathAndReplan = 3,
               ContinueAndFollowPath      = 4,
               ContinueAndPopPathAndRestart = 5,
               NotComplete                = Terminate, // the action stopped before finishing
            }

            public abstract GameObject RoutingObject { get; }

            public abstract ActionResult PerformAction();


            private FailureExplanation mFailureExplanation;

            /// <summary>
            /// The current failure explanation(s) due to forced
            /// replans.  This can be none (no failures happened) 
            /// or multiple failures
            /// </summary>
            public FailureExplanation FailureExplanations
            {
            	get { return mFailureExplanation; }
            }

            public void AddFailureExplanation(FailureExplanation explanation)
            {
            	// Explanations are ORed together and never cleared here, so they build up over the
            	// life of the action.
            	mFailureExplanation |= explanation;
            }
            
            /// <summary>
            /// There have been forced operations done in the path of
            /// the destination
            /// </summary>
            protected bool mbForciblyReplanned;

            /// <summary>
            /// Were there forced replanning operations done in the route
            /// up until this point?
            /// </summary>
            public bool ForciblyReplanned
            {
            	get { return mbForciblyReplanned; }
            }
         
            public virtual void OnEnqueue()
            {
            }

            public virtual void OnLoad()
            {
            }

            public virtual void OnReset()
            {
            }

            /// <summary>
            /// Allow walking style changing while running a route.
            /// </summary>
            /// <returns>A new route with a new walking style, or null
            /// if this object does not adjust based on walkingStyle
            /// change</returns>
            public virtual Route OnWalkStyleChange()
            {
                return null;
            }
        }
}

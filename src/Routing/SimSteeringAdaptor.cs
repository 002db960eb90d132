using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.Routing
{
	/// <summary>
	/// Steering for a routing Sim: chooses the locomotion animation for the Sim and any slaves it
	/// moves with, frees portal lanes when the route ends, and queues interrupt actions for
	/// obstacles, obstructed destinations and a moving target.
	/// </summary>
	public class SimSteeringAdaptor : SteeringAdaptor
	{
		bool mbAvoidanceEnabled = true;
		bool mbDestObstructedEnabled = true;

		virtual public bool AvoidanceEnabled
		{
			get
			{
				return mbAvoidanceEnabled;
			}
			set
			{
				mbAvoidanceEnabled = value;
			}
		}

		virtual public bool DestinationObstructedEnabled
		{
			get
			{
				return mbDestObstructedEnabled;
			}
			set
			{
				mbDestObstructedEnabled = value;
			}
		}

		public override void Init( FollowRouteAction routeAction, GameObject routingObject, Route r )
		{
			mWalkStyle = routeAction.mWalkStyle;
			mRoutingSim = routingObject as Sim;

			base.Init( routeAction, routingObject, r );
		}

		/// <summary>
		/// Any stroller among the slaves makes the master use the stroller walk style, and that
		/// style then also drives the slave specs.
		/// </summary>
		public override void Init( FollowRouteAction routeAction, GameObject masterRoutingObject, List<GameObject> slaveRoutingObjects, bool bSlavesRoute, Route r )
		{
			mWalkStyle = routeAction.mWalkStyle;
			mRoutingSim = masterRoutingObject as Sim;
			if (slaveRoutingObjects != null && slaveRoutingObjects.Count > 0) {
				foreach (GameObject current in slaveRoutingObjects)
				{
					if (current is Stroller)
					{
						mWalkStyle = Sim.WalkStyle.StrollerWalk;
						break;
					}
				}
			}
			List<RouteAnimationSpec> list = CreateSlaveRouteAnimationSpecs( r, slaveRoutingObjects, mWalkStyle );
			mRouteAction = routeAction;
			// A multi-object context is built only when at least one slave exists; otherwise the
			// route runs as a single object.
			if( list != null && slaveRoutingObjects != null )
			{
				mRouteContext = new RouteContext( masterRoutingObject, slaveRoutingObjects, r, CreateRouteAnimationSpec( r ), list, bSlavesRoute );
			}
			else
			{
				mRouteContext = new RouteContext( masterRoutingObject, r, CreateRouteAnimationSpec( r ) );
			}
			mRouteContext.State = RouteContext.eState.Running;
		}

		public override void PreRoute( Route r )
		{
			base.PreRoute( r );

			// see if the sim used to be on a bridge. they aren't going to be on a bridge any more.
			BridgeOrigin departureBridge = mRoutingSim.BridgeOrigin;

			if( departureBridge != null )
			{
				mRoutingSim.BridgeOrigin = null;
				// The bridge grid is rebuilt because the Sim no longer stands on it.
				departureBridge.MakeRequest( true ); // rebuild the grid of the bridge to pick up the moves.
			}

		}


		/// <summary>
		/// The locomotion state comes from the current walk style, so this must be rebuilt whenever
		/// mWalkStyle changes.
		/// </summary>
		public override RouteAnimationSpec CreateRouteAnimationSpec( Route r )
		{
			string locomotionState = SimWalkStyleRules.GetLocomotionStateForWalkStyle( mWalkStyle );
			return new RouteAnimationSpec( locomotionState, (uint)mRoutingSim.SimDescription.Age, (uint)mRoutingSim.SimDescription.Gender, (uint)mRoutingSim.SimDescription.Species );
		}

		/// <summary>
		/// Creates & assigns the slave animation routing spec based on the slave objects asscoiated with the route
		/// </summary>
		/// <param name="r">The route for which the slave object spec is being created</param>        
		/// <param name="slaveRoutingObjects">The game objects on which the animation spec is based</param>
		/// <param name="masterWalkStyle">The master walk style for this route</param>
		/// <returns>The new animation spec</returns>
		public List<RouteAnimationSpec> CreateSlaveRouteAnimationSpecs(Route r, List<GameObject> slaveRoutingObjects, Sim.WalkStyle masterWalkStyle)
		{
			if (slaveRoutingObjects == null || slaveRoutingObjects.Count == 0)
				return null;

			List<RouteAnimationSpec> slaveRouteAnimSpec = new List<RouteAnimationSpec>();

			foreach (GameObject go in slaveRoutingObjects)
			{
				if (go is Stroller)
				{
					string strollerLocoState = "StrollerObjectWalk";
					// A stroller always uses a fixed adult male human spec, whoever pushes it.
					slaveRouteAnimSpec.Add(new RouteAnimationSpec(strollerLocoState, (uint)CASAgeGenderFlags.Adult, (uint)CASAgeGenderFlags.Male, (uint)CASAgeGenderFlags.Human));
				}
				else if (go is Sim)
				{
					Sim s = go as Sim;

					string locoState = string.Empty;
					// A riding Sim's locomotion follows the master's walk style; other Sims keep
					// their own style.
					if (s.IsInRidingPosture)
					{
						locoState = SimWalkStyleRules.GetRidingLocomotionState(s, masterWalkStyle);
					}
					else
					{
						locoState = SimWalkStyleRules.GetLocomotionStateForWalkStyle(s.SimWalkStyle);
					}
					slaveRouteAnimSpec.Add(new RouteAnimationSpec(locoState, (uint)s.SimDescription.Age, (uint)s.SimDescription.Gender, (uint)s.SimDescription.Species));
				}

			}
			return slaveRouteAnimSpec;
		}

		protected override void HandleEventAtDestination( RouteContext context, RouteEvent re )
		{
			base.HandleEventAtDestination( context, re );

			//
			// The destination is a portal, so there may be multiple Sims attempting
			// to use it.  We aren't running the Route Action anymore, so call FreeRoutingLane() since
			// the action won't be doing it for us now.
			//

			foreach( PortalComponent pc in context.EncounteredPortalComps )
			{
				if( pc != null )
				{
					pc.FreeRoutingLane( mRoutingSim );
				}
			}

			// The list is cleared so that the same lanes are not freed again on a later event.
			context.EncounteredPortalComps.Clear();
		}

		protected override void HandleEventDestinationObstructed( RouteContext context, RouteEvent re )
		{
			// Rabbit holes handle obstruction behavior themselves.
			if( (context.ActiveRoute.DestObj as RabbitHole) != null )
			{
				return;
			}

			// Only one obstructed or obstacle interrupt may be queued at a time.
			if( mbDestObstructedEnabled &&
				mRoutingSim.SimDescription.IsGhost == false &&
				mRoutingSim.RoutingComponent.FindFirstRouteActionOfType<DestinationObstructedRouteInterruptAction>() == null &&
				mRoutingSim.RoutingComponent.FindFirstRouteActionOfType<ObstacleEncounteredRouteInterruptAction>() == null )
			{
				mRoutingSim.RoutingComponent.InsertRouteActionNext( new DestinationObstructedRouteInterruptAction( mRoutingSim ) );
			}
		}

		/// <summary>
		/// Returns true only when an obstacle-replan interrupt was requested. Ghosts, disabled
		/// avoidance, or a replan or obstructed interrupt already queued all give false with no
		/// action taken.
		/// </summary>
		protected override bool HandleEventEncounteredObstacles( RouteContext context, ref List<ObjectGuid> obstacles, bool bForceReplan )
		{
			if( AvoidanceEnabled == true && 
				mRoutingSim.SimDescription.IsGhost == false &&
				mRoutingSim.RoutingComponent.FindFirstRouteActionOfType<DestinationObstructedRouteInterruptAction>() == null &&
				mRoutingSim.RoutingComponent.FindFirstRouteActionOfType<ObstacleEncounteredRouteInterruptAction>() == null )
			{
				bool bCurrentSimShouldIgnoreObstacles = mRoutingSim.SimRoutingComponent.ShouldIgnoreAllObstacles;
				bool bAllowPausingToLetOtherSimsPass = mRoutingSim.SimRoutingComponent.AllowPausingToLetOtherSimsPass;
				bool bRunningStyle = mRoutingSim.SimRoutingComponent.CurrentWalkStyle == Sim.WalkStyle.PetRun || mRoutingSim.SimRoutingComponent.CurrentWalkStyle == Sim.WalkStyle.PetGallopFaster || mRoutingSim.SimRoutingComponent.CurrentWalkStyle == Sim.WalkStyle.PetGallopFastest;
				// Both flags start from bForceReplan, so a forced replan with no obstacles still
				// queues an interrupt.
				bool bSomethingInTheWayToReplanAround = bForceReplan;
				bool bAlwaysReplanNearObstaclesBeforeRouteStartsMoving = bForceReplan;

				foreach (ObjectGuid og in obstacles)
				{
					// A null object is never a Sim, so it falls through to the non-Sim branch
					// below and is skipped there.
					GameObject go = og.ObjectFromId<GameObject>();

					if( bCurrentSimShouldIgnoreObstacles == false )
					{
						Sim s = go as Sim;

						if( s != null && s.SimDescription.ToddlerOrAbove )
						{
							//toddlers are checked when moving-through-portals,
							//and i want to ignore everything else for sims
							//doing portal-interactions that aren't move-through

							if( s.RoutingComponent.RoutingParent == mRoutingSim ) //don't bump the baby riding in the stroller
							{
								// Only the first obstacle that decides the outcome matters; every
								// path other than these continues ends the loop with break.
								continue;
							}
							
							// Pets at a run, gallop faster or gallop fastest never stop for other
							// Sims.
							if (bRunningStyle)
								continue;

							// When pausing to let others pass is off, an avoidable Sim is skipped,
							// and the first unavoidable one forces a replan around it.
							if( context.ActiveRoute != null && bAllowPausingToLetOtherSimsPass == false )
							{
								if( ObstacleEncounteredRouteInterruptAction.IsSimAvoidable( mRoutingSim, s ))
								{
									bAlwaysReplanNearObstaclesBeforeRouteStartsMoving = false;
									continue;
								}
								bAlwaysReplanNearObstaclesBeforeRouteStartsMoving = true;
								bSomethingInTheWayToReplanAround = true;
								break;
							}
							else
							{
								// From here on only avoidable Sims are handled. A standing Sim
								// always causes a replan, but no replan around it.
								if (ObstacleEncounteredRouteInterruptAction.IsSimAvoidable( mRoutingSim, s ) == false)
									continue;

								bAlwaysReplanNearObstaclesBeforeRouteStartsMoving = true;
								if( s.IsRouting == false )
									break;

								Vector3 offsetVec = s.Position - mRoutingSim.Position;
								Vector3 forward = mRoutingSim.ForwardVector;
								Vector3 normForward = forward.Normalize();
								Vector3 normOtherSimForwardVector = s.ForwardVector.Normalize();
								Vector3 offsetVecCopy = offsetVec.Normalize();
								// Dot product of unit vectors: above zero means the other Sim is
								// ahead of this one, below zero means behind.
								float collisionRisk = (normForward * offsetVecCopy);

								//check for a head-on collision,
								//in which case we do nothing
								Vector3 destinationPositionOut = new Vector3( 0f, 0f, 0f );
								Vector3 destRoutingPositionOut = new Vector3( 0f, 0f, 0f );
								Vector3 otherSimDestinationPositionOut = new Vector3( 0f, 0f, 0f );
								Vector3 otherSimDestRoutingPositionOut = new Vector3( 0f, 0f, 0f );
								Route.IsObjectRouting( mRoutingSim.ObjectId, ref destinationPositionOut, ref destRoutingPositionOut );
								Route.IsObjectRouting( s.ObjectId, ref otherSimDestinationPositionOut, ref otherSimDestRoutingPositionOut );

								bool bNotReplanning = false;

								//this Sim wants to go further away
								if( collisionRisk < 0 )
								{
									//if both Sims are going to a long way off,
									//just let them run into each other and then
									//have the other Sim's Steering handle the bump
									if( destRoutingPositionOut.LengthSqr() > 0 )
									{
										// Ratio of the squared distances of the two routes'
										// endpoints. Below 2 (about 1.41 times in real distance)
										// they count as travelling comparable lengths.
										float dot = otherSimDestRoutingPositionOut.LengthSqr() / destRoutingPositionOut.LengthSqr();

										if( dot < 2.0 )
										{
											bAlwaysReplanNearObstaclesBeforeRouteStartsMoving = false;
											bNotReplanning = true;
										}
									}

									//OR the start points are very close,
									//just let them run into each other and deal with it.
									if( !bNotReplanning )
									{
										Route mr = mRouteAction.RouteToBeFollowed;
										
										if( mr != null )
										{
											Vector3 walkStart = Vector3.Invalid;

											// A walk path followed by a transition path means the
											// route first walks to a start point that is off the
											// main route.
											if( mr.GetNumPaths() > 1 )
											{
												PathData pd = mr.GetPathData( 0 );

												if( (int)pd.PathType == (int)Routing.Path.PathType.kPath_Walk )
												{
													PathData segment1 = mr.GetPathData( 1 );
													if( (int)segment1.PathType == (int)Routing.Path.PathType.kPath_Transition )
													{
														//then we actually have a walk that starts off route,
														//go to it and look at it's start point
														mr.GetPathEndPoint( 0, ref walkStart );

														if( walkStart != Vector3.Invalid )
														{
															Vector3 diff = destinationPositionOut - walkStart;
															float lengthsqr = diff.LengthSqr();

															// 0.1 squared is about 0.32 units. A walk start that
															// close to the destination is treated as the same
															// spot.
															if( lengthsqr < 0.1f )
															{
																bAlwaysReplanNearObstaclesBeforeRouteStartsMoving = false;
																bNotReplanning = true;
															}
														}
													}
												}
											}
										}									
									}
								}

								//can this guy be pushed?  if not, don't bother trying to avoid him, the other
								//guy will see you.
								if( bNotReplanning || !s.SimRoutingComponent.CanBePushed )
									break;

								//if both Sims are going the same way, and neither
								//Sim is going to a long way off,
								//tell the slower one to get out of the way.
								float heading = normForward * normOtherSimForwardVector;
								// 0.9 is about 26 degrees between facings, so both Sims are
								// walking much the same way.
								if( heading > 0.9f
									&& destRoutingPositionOut.LengthSqr() > 0 )
								{
									float dist = otherSimDestRoutingPositionOut.LengthSqr() / destRoutingPositionOut.LengthSqr();

									if( dist < 2.0 )
									{
										// The other Sim's current route is cancelled before the
										// push, so the push is not overridden by its old route.
										FollowRouteAction fra = s.SimRoutingComponent.GetCurrentRouteAction() as FollowRouteAction;
										if( fra != null )
										{
											fra.AddFailureExplanation( RouteAction.FailureExplanation.CancelledByScript );
											fra.Kill( FollowRouteAction.KillType.Cancel, StopMode.Abort );
										}
										s.SimRoutingComponent.RequestMidRoutePush( mRoutingSim, 0.6f, 2.5f );
									}
								}
								break;
							}
						}
						else if( go != null )
						{
							bAlwaysReplanNearObstaclesBeforeRouteStartsMoving = true;
							bSomethingInTheWayToReplanAround = true;
							break;
						}
					}
				}

				// The replan interrupt is queued at most once. The return value still reports that
				// a replan was wanted.
				if( bAlwaysReplanNearObstaclesBeforeRouteStartsMoving == true )
				{
					//this does the interrupt
					//insert replanning route interrupt						
					if( mRoutingSim.RoutingComponent.FindFirstRouteActionOfType<ObstacleEncounteredRouteInterruptAction>() == null )
					{
						PortalAnimateThroughAction atp = mRoutingSim.RoutingComponent.FindFirstRouteActionOfType<PortalAnimateThroughAction>();
						
						//let the sim keep moving through the portal if they've
						//started animating through it
						//this prevents Sims from freezing/de-pathing while standing in the middle of a portal
						if( atp != null && atp.AnimationStarted )
						{
							// Once the Sim has started animating through a portal, interrupting it
							// would leave it stuck mid-portal, so the obstacle is reported as not
							// handled.
							return false;
						}
						// The last argument is true only for replans that were not forced.
						mRoutingSim.RoutingComponent.InsertRouteActionNext( new ObstacleEncounteredRouteInterruptAction( mRoutingSim, bSomethingInTheWayToReplanAround, !bForceReplan ) );
					}
				}

				return bAlwaysReplanNearObstaclesBeforeRouteStartsMoving;
			}
			return false;
		}

		protected override void HandleEventStartFollowingRoad( RouteContext context, RouteEvent re )
		{
			//kills the current FollowRouteAction, but we will have subclassed it and started a new TRA
			//in it's place
			mRouteAction.Kill( FollowRouteAction.KillType.Kill, StopMode.Move );
		}

		protected override void HandleEventApproachingPortalObject( RouteContext context, RouteEvent re )
		{
		}

		protected override void HandleEventAtPortalObject( RouteContext context, RouteEvent re )
		{
		}

		protected override void HandleEventCompletedPortalObject( RouteContext context, RouteEvent re )
		{
		}

		protected override void HandleEventSegmentComplete( RouteContext context, RouteEvent re )
		{
			base.HandleEventSegmentComplete( context, re );

			Route r = context.ActiveRoute;

			// Dynamic adjustment is checked after every segment but the last.
			if( re.Data2 != r.LastSegment && (bool)r.GetOption( Route.RouteOption.MakeDynamicObjectAdjustments ) )
			{
				const float kDestPosUpdateDetectionRadiusSqd = 3f * 3f;
				Vector3 destObjPos = Vector3.Invalid;

				if( context.DestObj != null )
				{
					destObjPos = context.DestObj.Position;
				}
				else
				{
					// Dynamic adjustment without a destination object makes the route fail.
					RoutingComponent.LogCancellation( context.RoutingObject, ExitReason.Canceled, "Error: RouteOption.MakeDynamicObjectAdjustments specified with null destination object " );
					mRouteAction.AddFailureExplanation( RouteAction.FailureExplanation.DynamicAdjustmentFailed );
					mRouteAction.Kill( FollowRouteAction.KillType.RouteFail, StopMode.Move );
					return;
				}

				Vector3 diff = destObjPos - context.PrevDestObjPosition;
				float diffLengthSqrd = diff.LengthSqr();

				// 3 squared is 9, so the target must move more than 3 units from where it last was
				// before the destination is retargeted. Saving the position first stops the same
				// move from triggering again.
				if( diffLengthSqrd > kDestPosUpdateDetectionRadiusSqd )
				{
					context.UpdatePrevDestObjPosition();

					RouteDestinations.RadialRangeDestination destination = new RouteDestinations.RadialRangeDestination();
					destination.mCenterPoint = context.DestObj.Position;
					destination.mTargetObject = context.DestObj;
					destination.mfMinRadius = r.MinRadius;
					destination.mfMaxRadius = r.MaxRadius;

					ChangeDestinationRouteInterruptAction interruptAction = new ChangeDestinationRouteInterruptAction( mRoutingSim );
					interruptAction.Destinations.Add( destination );
					mRouteContext.RoutingObject.RoutingComponent.InsertRouteActionNext( interruptAction );
				}

				Sim s = mRouteContext.RoutingObject as Sim;
				if( s != null && s.IsHuman )
				{
					// The walk style is refreshed at most once every
					// kDynamicChaseWalkStyleAdjustTime (3) game minutes, and only for humans.
					float minutesSinceLastUpdate = SimClock.ElapsedTime(TimeUnit.Minutes, context.PrevDynamicWalkStyleUpdateTime);
					// We want to avoid it being super spammy, so cap it at the time delta.
					if( minutesSinceLastUpdate >= kDynamicChaseWalkStyleAdjustTime )
					{
						ForceUpdateWalkStyle( r );
						context.UpdatePrevDynamicWalkStyleUpdateTime();
					}
				}
			}			
		}

		public void ForceUpdateWalkStyle( Route r )
		{
			// Don't do this logic unless we're the actual route that's controlling the Sim.
			if (mRouteContext.RoutingObject.RoutingComponent.RoutingParent != null)
				return;

			if (mRouteContext != null)
			{
				SimWalkStyleRules ssr = new SimWalkStyleRules( mRoutingSim );
				mWalkStyle = ssr.GetAdjustedWalkStyleForRoute( r );
				mRouteContext.RouteAnimSpec = CreateRouteAnimationSpec( r );
				// If this route has slaves (e.g. a stroller, tandem bike, lead-by-the-hand child), we need to know whether to recreate any slave route animation specs
				if (mRouteContext.SlaveRouteAnimSpecs != null && mRouteContext.SlaveRouteAnimSpecs.Count > 0)
				{
					mRouteContext.SlaveRouteAnimSpecs = CreateSlaveRouteAnimationSpecs(r, mRouteContext.SlaveRoutingObjects, mWalkStyle);
					ulong[] aslaveObjects = new ulong[mRouteContext.SlaveRoutingObjectGuids.Count];
					for (int i = 0; i < mRouteContext.SlaveRoutingObjectGuids.Count; i++)
					{
						aslaveObjects[i] = mRouteContext.SlaveRoutingObjectGuids[i].Value;
					}
					// Each slave takes four packed entries in order: style hash, age, gender,
					// species. Two slaves therefore give 8 entries.
					uint[] aspecs = new uint[mRouteContext.SlaveRouteAnimSpecs.Count * 4];
					for (int i = 0; i < mRouteContext.SlaveRouteAnimSpecs.Count; i++)
					{
						int specIndex = i * 4;
						aspecs[specIndex] = mRouteContext.SlaveRouteAnimSpecs[i].mStyleNameHash;
						aspecs[specIndex + 1] = mRouteContext.SlaveRouteAnimSpecs[i].mAge;
						aspecs[specIndex + 2] = mRouteContext.SlaveRouteAnimSpecs[i].mGender;
						aspecs[specIndex + 3] = mRouteContext.SlaveRouteAnimSpecs[i].mSpecies;
					}
					r.UpdateRouteAnimationSpec(mRoutingSim.ObjectId, mRouteContext.RouteAnimSpec, aspecs, aslaveObjects);
				}
				else
				{
					r.UpdateRouteAnimationSpec(mRoutingSim.ObjectId, mRouteContext.RouteAnimSpec);
				}
			}
		}

		static float kDynamicChaseWalkStyleAdjustTime = 3f;

		public Sim.WalkStyle WalkStyle
		{
			get
			{
				return mWalkStyle;
			}
		}

		private bool PushSimsAtDestinationRouteInterruptCallback( Sim s, Route interruptedPath )
		{
			Vector3 destPoint;
			interruptedPath.GetDestPoint( out destPoint );
			// Nearby Sims are pushed away from the route's destination point at a 0.6 radius;
			// returning true lets the interrupted route go on.
			s.PushSims( destPoint, 0.6f );
			return true;
		}

		Sim.WalkStyle mWalkStyle;
		Sim mRoutingSim;
	}
}

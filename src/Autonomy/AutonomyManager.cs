/*
 * Schedules sims' autonomy searches and queued reactions from a single simulator script object
 * that runs in its own loop. Autonomy objects go into a high-LOD or low-LOD linked list depending
 * on whether they run local autonomy when queued, and reactions go into a first-in first-out
 * queue. The static entry points forward to the one instance and do nothing before Startup creates
 * it or after Shutdown clears it. Simulate loops forever: it alternates which LOD list it serves
 * first, runs one autonomy search, handles at most one reaction, then yields. RemoveActor purges
 * an actor from the queues, and LOD changes move an entry between the two lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Actors;
using Sims3.UI.Hud;
using Sims3.Gameplay;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Autonomy;

namespace Sims3.Gameplay.Autonomy
{

    public class AutonomyManager : ScriptObject
    {
        /// <summary>
        /// Selects which list Simulate prefers next; the field defaults to zero, so the first pass
        /// prefers HighLOD.
        /// </summary>
        private enum AutonomyLOD : int
        {
            HighLOD = 0,
            LowLOD = 1,
        }

        /// <summary>
        /// Number of autonomy searches attempted per loop pass before a reaction is handled and the
        /// thread sleeps; with 1, each pass serves one sim.
        /// </summary>
        private const int kNumSimsCanRunAutonomy = 1;

        private AutonomyLOD mNextAutonomyType;
        private LinkedList<Autonomy> mAutonomyQueueHighLOD = new LinkedList<Autonomy>( );
        private LinkedList<Autonomy> mAutonomyQueueLowLOD = new LinkedList<Autonomy>( );
        /// <summary>
        /// Non-generic queue holding SimReactionPair items; DequeueActor and Simulate cast entries
        /// back to that type.
        /// </summary>
        private Queue mReactions = new Queue( );

        /// <summary>
        /// Created in Startup and cleared in Shutdown; every static method checks it for null
        /// before use.
        /// </summary>
        private static AutonomyManager sInstance;

        public static void Add( Autonomy a )
        {
            if ( sInstance == null )
            {
                return;
            }
            // Set before queuing; Simulate clears it in a finally block after the search, so it is
            // cleared even when the search throws.
            a.InAutonomyManagerQueue = true;
            sInstance.Enqueue( a );
        }

        public static void AddReaction( SimReactionPair pair )
        {
            if ( sInstance == null )
            {
                return;
            }
            sInstance.Enqueue( pair );
        }

        public static void RemoveActor( IActor actor )
        {
            if ( sInstance != null )
            {
                sInstance.DequeueActor( actor );
            }
        }

        /// <summary>
        /// Moves the autonomy only if it is currently in the other list; if it is not queued or
        /// already in the target list, nothing changes. Example: highLOD is true and the entry sits
        /// in the low list, so it is removed there and appended to the end of the high list, losing
        /// its old position.
        /// </summary>
        public static void OnAutonomyLODChanged( IActor actor, bool highLOD )
        {
            if ( sInstance != null )
            {
                Autonomy autonomy = actor.Autonomy;
                if ( highLOD )
                {
                    if ( sInstance.mAutonomyQueueLowLOD.Remove( autonomy ) )
                    {
                        sInstance.mAutonomyQueueHighLOD.AddLast( autonomy );
                    }
                }
                else
                {
                    if ( sInstance.mAutonomyQueueHighLOD.Remove( autonomy ) )
                    {
                        sInstance.mAutonomyQueueLowLOD.AddLast( autonomy );
                    }
                }
            }
        }

        /// <summary>
        /// The list is chosen from IsRunningLocalAutonomy at enqueue time; later changes arrive
        /// through OnAutonomyLODChanged.
        /// </summary>
        private void Enqueue( Autonomy a )
        {
            if ( a.IsRunningLocalAutonomy )
            {
                mAutonomyQueueHighLOD.AddLast( a );
            }
            else
            {
                mAutonomyQueueLowLOD.AddLast( a );
            }
        }

        private void Enqueue( SimReactionPair p )
        {
            mReactions.Enqueue( p );
        }

        /// <summary>
        /// Stops after the first node whose actor matches.
        /// </summary>
        private static void DequeueActorFromQueue( LinkedList<Autonomy> queue, IActor actor )
        {
            for ( LinkedListNode<Autonomy> i = queue.First; i != null; i = i.Next )
            {
                if ( i.Value.Actor == actor )
                {
                    queue.Remove( i );
                    break;
                }
            }
        }

        private void DequeueActor( IActor actor )
        {
            //Remove all entries from the queue
            DequeueActorFromQueue( this.mAutonomyQueueHighLOD, actor );
            DequeueActorFromQueue( this.mAutonomyQueueLowLOD, actor );

            // Filters by rebuilding: each pair is dequeued, only pairs for other sims are
            // re-enqueued in their original order, and the new queue replaces the old one.
            Queue newReactionQueue = new Queue( this.mReactions.Count );
            while ( mReactions.Count > 0 )
            {
                SimReactionPair reactionPair = (SimReactionPair) mReactions.Dequeue( );
                if ( reactionPair.Sim != actor )
                {
                    newReactionQueue.Enqueue( reactionPair );
                }
            }

            mReactions = newReactionQueue;
        }

        /// <summary>
        /// Queues only when the autonomy is in neither list, so a waiting sim is not added twice;
        /// OverrideCurrentInteraction is set before queuing.
        /// </summary>
        public static void AddWhileInteracting( Autonomy autonomy )
        {
            if ( sInstance != null && !sInstance.mAutonomyQueueLowLOD.Contains( autonomy ) && !sInstance.mAutonomyQueueHighLOD.Contains( autonomy ) )
            {
                autonomy.OverrideCurrentInteraction = true;
                sInstance.Enqueue( autonomy );
            }
        }

        /// <summary>
        /// DefaultSeperateThread lets Simulate run as its own script loop, which is why it can loop
        /// forever and yield with Sleep.
        /// </summary>
        public override ScriptExecuteType Init( bool postLoad )
        {
            base.Init( postLoad );

            return ScriptExecuteType.DefaultSeperateThread;
        }

        /// <summary>
        /// Returns a when it has entries, else b when it has entries, else null when both are
        /// empty.
        /// </summary>
        private static LinkedList<Autonomy> GetFirstNonEmpty( LinkedList<Autonomy> a, LinkedList<Autonomy> b )
        {
            if ( a.Count != 0 )
            {
                return a;
            }
            else if ( b.Count != 0 )
            {
                return b;
            }
            return null;
        }

        /// <summary>
        /// Flips the preference on every call, even when the preferred list is empty. Example: high
        /// holds 3 and low holds 1; successive calls serve high, low, high, then high again because
        /// low is empty.
        /// </summary>
        private LinkedList<Autonomy> GetNextAutonomyQueue()
        {
            switch( this.mNextAutonomyType )
            {
                case AutonomyLOD.HighLOD:
                    mNextAutonomyType = AutonomyLOD.LowLOD;
                    return GetFirstNonEmpty( mAutonomyQueueHighLOD, mAutonomyQueueLowLOD );
                
                default:
                    mNextAutonomyType = AutonomyLOD.HighLOD;
                    return GetFirstNonEmpty( mAutonomyQueueLowLOD, mAutonomyQueueHighLOD );
            }
        }

        public override void Simulate()
        {
            // The loop ends only through an exception; a ResetException ends Simulate quietly,
            // while any other exception propagates.
            try
            {
                while ( true )
                {
                    for ( int autonomyIndex = 0; autonomyIndex < AutonomyManager.kNumSimsCanRunAutonomy; ++autonomyIndex )
                    {
                        // Null means both lists are empty, so the for loop ends and the pass moves
                        // on to reactions.
                        LinkedList<Autonomy> autonomyQueue = GetNextAutonomyQueue();
                        if ( autonomyQueue == null )
                        {
                            break;
                        }
                        Autonomy autonomy = autonomyQueue.First.Value;

                        // The entry leaves the list before the search, so AddWhileInteracting's
                        // Contains check no longer finds it while the search runs.
                        autonomyQueue.RemoveFirst();

                        // A destroyed actor's entry is dropped without a search, and its
                        // InAutonomyManagerQueue flag is left unchanged.
                        if ( !autonomy.Actor.HasBeenDestroyed )
                        {
                            try
                            {
                                autonomy.TryFindBestAction();
                            }
                            finally
                            {
                                autonomy.InAutonomyManagerQueue = false;
                            }
                        }
                    }

                    // At most one reaction is handled per pass; it is dropped without a response
                    // if its broadcaster has no broadcasting object.
                    if ( mReactions.Count > 0 )
                    {
                        SimReactionPair pair = (SimReactionPair) mReactions.Dequeue( );
                        ReactionBroadcaster reaction = pair.Reaction;
                        if ( reaction.BroadcastingObject != null )
                        {
                            pair.Sim.Autonomy.RespondToEvent( reaction.OnEnterInteraction, reaction.OnEnterOverlay,
                                reaction.BroadcasterParams.InteractionProhibitsOverlay, reaction.RequiresScoring,
                                InteractionFlags.AutomaticallyScored );

                        }
                    }

                    // Sleep(0) yields to other script objects on every pass, including when all
                    // queues are empty.
                    Simulator.Sleep( 0u );
                }
            }
            catch ( ResetException )
            {
            }
        }

        /// <summary>
        /// Resets the motive version and initializes meta autonomy. When loading from a world file
        /// or in edit-in-game mode, it exits and clears every situation before creating the
        /// manager.
        /// </summary>
        public static void Startup()
        {
            Sim.sMotiveVersionNumber = 1;
            MetaAutonomyManager.Initialize();

            if ( Gameflow.sGameLoadedFromWorldFile || Sims3.SimIFace.Environment.HasEditInGameModeSwitch )
            {
                // A copy is iterated so the loop is unaffected if Exit changes sAllSituations.
                List<Situation> allSituationsCopy = new List<Situation>( Situation.sAllSituations );
                foreach ( Situation sit in allSituationsCopy )
                {
                    sit.Exit();
                }

                // After destroying all the situation objects, we should clear/reset
                // the situation list so that the list will not contain destroyed sit objects.
                Situation.sAllSituations.Clear();
                Party.ClearLatestPartyTime();
            }

            // The instance is created and registered only once; a repeated Startup keeps the
            // existing one and skips the option loading below.
            if ( sInstance == null )
            {
                sInstance = new AutonomyManager( );
                Simulator.AddObject( sInstance );

                // A non-empty autonomy switch, an Automation gameflow switch or edit-in-game mode
                // returns early, skipping the saved autonomy levels and device option while the
                // manager stays registered.
                string cmdlineSettingString = CommandLine.FindSwitch( "autonomy" );
                if ( !String.IsNullOrEmpty( cmdlineSettingString ) )
                {
                    return;
                }

                string gameFlowOption = CommandLine.FindSwitch( "gameflow" );
                if ( gameFlowOption != null && gameFlowOption.Contains( "Automation" ) )
                {
                    return;
                }

                if ( Sims3.SimIFace.Environment.HasEditInGameModeSwitch )
                {
                    return;
                }

                AutonomyRestrictions.SetLevel( Sims3.Gameplay.UI.OptionsModel.GetAutonomyLevelSavedOption( ) );
                AutonomyRestrictions.SetPetLevel( Sims3.Gameplay.UI.OptionsModel.GetPetAutonomyLevelSavedOption( ) );
                UInt32 bDisableAutonomy = 0;
                DeviceConfig.GetOption( "DisableAutonomyForSelectedSim", out bDisableAutonomy );
                // Any nonzero option value disables autonomy for the selected sim.
                AutonomyRestrictions.sDisableAutonomyForSelectedSim = ( ( bDisableAutonomy != 0 ) ? true : false );
            }
        }

        /// <summary>
        /// Exits and clears all situations, then destroys the simulator object and nulls the
        /// instance, so the static methods do nothing until Startup runs again.
        /// </summary>
        public static void Shutdown()
        {
            if ( Situation.sAllSituations != null )
            {
                List<Situation> allSituationsCopy = new List<Situation>( Situation.sAllSituations );
                foreach ( Situation sit in allSituationsCopy )
                {
                    sit.Exit();
                }
                Situation.sAllSituations.Clear();
            }
            if ( sInstance != null )
            {
                Simulator.DestroyObject( sInstance.ObjectId );
                sInstance = null;
            }
        }
    }
}

/*
 * A heap object left by a melted ice sculpture, which schedules its own removal and offers a
 * clean-up interaction. On startup it sets a persisted alarm, unless one is already held, to run
 * Melt after SculptureComponent.kIceMeltToGone hours. Melt retries every minute while any actor is
 * using the heap; otherwise it leaves puddles and destroys the heap. CleanUp routes a sim to the
 * heap, replaces it with a bagged trash pile the sim carries, and has the sim put that trash in a
 * can.
 */
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ObjectComponents
{
    /// <summary>
    ///  The heap left behind by a melted ice sculpture.
    /// </summary>
    public class MeltedHeap : GameObject
    {

        /// <summary>
        /// Starts invalid so OnStartup can tell whether a melt alarm has already been scheduled.
        /// </summary>
        private AlarmHandle mMeltingAlarm = AlarmHandle.kInvalidHandle;


        public override void OnStartup()
        {
            base.OnStartup();
            // Prevents a repeated startup from adding a second melt alarm when one is already
            // held.
            if ( mMeltingAlarm == AlarmHandle.kInvalidHandle )
            {
                mMeltingAlarm = AddAlarm( SculptureComponent.kIceMeltToGone, TimeUnit.Hours, 
                    Melt, "Ice sculpture melt to nothing", AlarmType.AlwaysPersisted );
            }
            AddInteraction( CleanUp.Singleton );
        }


        private void Melt()
        {
            ObjectStateChanged();
            if ( ActorsUsingMe.Count > 0 )
            {
                // people are trying to clean this heap, so try melt it down 
                // to nothing some other time
                mMeltingAlarm = AddAlarm( 1f, TimeUnit.Minutes, Melt, 
                    "Ice sculpture melt to nothing Retry", AlarmType.AlwaysPersisted );

            }
            else
            {
                // Puddles are only added when the heap is in the world, but Destroy runs in either
                // case.
                if ( InWorld )
                {
                    for ( int i = 0; i
                        < SculptureComponent.kNumPuddlesMeltToNothing; i++ )
                    {
                        PuddleManager.AddPuddle( Position );
                    }
                }
                Destroy();
            }
        }


        private class CleanUp : Interaction<Sim, MeltedHeap>
        {
            public static InteractionDefinition Singleton = new Definition();


            protected override bool Run()
            {
                bool hasCarryable = false;

                if ( Actor.RouteToObjectRadius( Target, 1f ) )
                {

                    // The new indoor trash pile takes the heap's position, level and facing, and
                    // the heap is destroyed before the sim picks the pile up.
                    TrashPile trash = (TrashPile) 
                        GlobalFunctions.CreateObject( "TrashPileIndoor",
                        Target.Position, Target.Level, Target.ForwardVector );
                    DestroyObject( Target );

                    trash.SwitchToBag();
                    hasCarryable = CarrySystem.PickUp( Actor, trash );
                }

                // Either a failed route or a failed pickup ends the interaction as unsuccessful.
                if ( !hasCarryable )
                {
                    return false;
                }

                if ( Actor.HasExitReason() )
                {
                    // If an exit was requested after pickup, the bag is put down on the floor
                    // instead of being taken to a can.
                    CarrySystem.PutDownOnFloor( Actor );
                    return false;
                }

                // For Neat sims, a Fun update of -1 is started, but only if the interaction
                // already has a Fun update.
                if ( Actor.HasTrait( TraitNames.Neat ) && HasCommodityUpdate( 
                    CommodityKind.Fun ) )
                {
                    BeginCommodityUpdate( CommodityKind.Fun, -1f );
                }

                BeginCommodityUpdates();
                // The result of PutHeldTrashInCan decides both how the commodity updates end and
                // what Run returns.
                bool ransComplete = TrashPile.PutHeldTrashInCan( 
                    this, true, 3 );
                EndCommodityUpdates( ransComplete );

                return ransComplete;
            }


            protected class Definition : 
                InteractionDefinition<Sim, MeltedHeap, CleanUp>
            {
                protected override bool Test( Sim a, MeltedHeap target, 
                    bool isAutonomous, ref GreyedOutTooltipCallback 
                    greyedOutTooltipCallback )
                {
                    // Slob sims never pass the test autonomously, while user-directed clean-ups
                    // always pass.
                    if ( isAutonomous && a.HasTrait( TraitNames.Slob ) )
                    {
                        return false;
                    }
                    return true;
                }
            }
        }
    }
}

using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.FoodObjects
{
    /// <summary>
    /// The carved pumpkin (the object "pumpkinCarving" that Pumpkin's Carve makes on its newspaper jig, with the design,
    /// jig and quality of its CarvedPumpkinInitParameters): the sim who began the carve carries on carving it on the jig,
    /// and when it is done the pumpkin is placed where the jig lay and the newspaper goes.
    /// </summary>
    public class CarvedPumpkin : GameObject, ICarvedPumpkin
    {
        [Tunable]
        [TunableComment("Range:  0+  Description:  Sim minutes a carve takes")]
        public static float kMinutesToCarve = 30f;

        private Pumpkin.CarvedPumpkinType mPumpkinType = Pumpkin.CarvedPumpkinType.Traditional;

        private Quality mQuality = Quality.Neutral;

        private CarvePumpkinJig mCarvingJig;

        private bool mIsCarved;

        public Pumpkin.CarvedPumpkinType PumpkinType
        {
            get
            {
                return mPumpkinType;
            }
        }

        public bool IsCarved
        {
            get
            {
                return mIsCarved;
            }
        }

        public override void OnCreation()
        {
            Pumpkin.CarvedPumpkinInitParameters parameters = Simulator.GetObjectInitParameters(ObjectId) as Pumpkin.CarvedPumpkinInitParameters;
            if (parameters != null)
            {
                mPumpkinType = parameters.PumpkinType;
                mCarvingJig = parameters.CarvingJig;
                mQuality = parameters.OriginalPumpkinQuality;
            }
            base.OnCreation();
        }

        public Quality GetQuality()
        {
            return mQuality;
        }

        public bool TryPushContinueCarving(Sim sim, InteractionInstance originalCarveInteraction)
        {
            if (mIsCarved)
            {
                return false;
            }
            InteractionInstance continueCarving = ContinueCarving.Singleton.CreateInstance(this, sim, originalCarveInteraction.GetPriority(), originalCarveInteraction.Autonomous, true);
            return sim.InteractionQueue.PushAsContinuation(originalCarveInteraction, continueCarving, false, false);
        }

        // The carve is done: the pumpkin leaves the jig for the spot where it lay, and the newspaper is taken away.
        private void FinishCarving()
        {
            mIsCarved = true;
            if (mCarvingJig != null)
            {
                UnParent(mCarvingJig.Position, mCarvingJig.ForwardVector);
                mCarvingJig.Destroy();
                mCarvingJig = null;
            }
        }

        public sealed class ContinueCarving : Interaction<Sim, CarvedPumpkin>
        {
            private sealed class Definition : InteractionDefinition<Sim, CarvedPumpkin, ContinueCarving>
            {
                protected override bool Test(Sim a, CarvedPumpkin target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return !target.IsCarved;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                StandardEntry();
                BeginCommodityUpdates();
                bool done = DoTimedLoop(kMinutesToCarve);
                EndCommodityUpdates(done);
                if (done)
                {
                    Target.FinishCarving();
                }
                StandardExit();
                return done;
            }
        }
    }
}

// Stand-in for the engine UI's edit-town place tool; the gameplay queues lots it must place at forced locations.
using Sims3.SimIFace.CustomContent;

namespace Sims3.UI.GameEntry
{
    public class EditTownPlaceTool : EditTownTool
    {
        public class ForcedPlaceLotInfo
        {
            public readonly UIBinInfo LotToPlace;
            public readonly UIBinInfo TargetLot;
            public readonly LotRotationAngle Angle;

            public ForcedPlaceLotInfo(UIBinInfo lotToPlace, UIBinInfo targetLot, LotRotationAngle angle)
            {
                LotToPlace = lotToPlace;
                TargetLot = targetLot;
                Angle = angle;
            }
        }

        public EditTownPlaceTool() : base(Type.Place)
        {
        }
    }
}

// Stand-in for the engine's telemetry events: the ids of the UI events the engine reports, and the arguments it raises
// them with.
using System;

namespace Sims3.SimIFace
{
    public enum TelemetryEventID
    {
        None,
        AudioSettingsChanged,
        BuildModePanelOpened,
        CameraRotated,
        CameraTilted,
        CameraZoomed,
        InfoPanelChanged,
        RedoInBuildMode,
        TutorialButtonClicked,
        UndoRedoInBuildMode
    }

    public class TelemetryEventArgs : EventArgs
    {
        public readonly TelemetryEventID EventID;
        public readonly int EventData1;
        public readonly int EventData2;

        public TelemetryEventArgs(TelemetryEventID eventId, int data1, int data2)
        {
            EventID = eventId;
            EventData1 = data1;
            EventData2 = data2;
        }
    }
}

// Stand-in for the engine UI's link to the gameplay: the UI reaches the gameplay's models only through Responder.Instance.
namespace Sims3.UI
{
    public delegate void GameStateChangingDelegate(Responder.GameSubState previousState, Responder.GameSubState newState);

    public static class Responder
    {
        public enum GameSubState
        {
            LiveMode = 0,
            BuildMode = 1,
            BuyMode = 2,
            CASFullMode = 3,
            CASDresserMode = 4,
            CASMirrorMode = 5,
            CASTattooMode = 6,
            CASStylistMode = 7,
            CASTackMode = 8,
            CASCollarMode = 9,
            CASSurgeryFaceMode = 10,
            CASSurgeryBodyMode = 11,
            ShoppingMode = 12,
            CareerSelectionMode = 13,
            EditTown = 14,
            PlayFlow = 15,
            BlueprintMode = 16,
            CASMermaidMode = 17,
            CABotMode = 18,
            CABEditMode = 19,
            Count = 20,
            None = 21
        }

        public static IResponder Instance { get; set; }
    }
}

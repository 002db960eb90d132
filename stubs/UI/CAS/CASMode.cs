// Stand-in for the engine UI's create-a-sim modes.
namespace Sims3.UI.CAS
{
    public enum CASMode
    {
        Full,
        SimCreation,
        GeneticsClimate,
        TattooMode,
        TackMode,
        SurgeryFaceMode,
        SurgeryBodyMode,
        StylistMode,
        SliderEdit,
        MirrorMode,
        MermaidMode,
        FullMode,
        DresserMode,
        CollarMode,
        CASCreate,
        CABotEditMode,
        CABotCreateMode,
        BotCreatorTestInGame,
        BotCreator
    }
}

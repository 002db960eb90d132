// Stand-in for the engine UI's edit-town tools: the tool in use (none while no player drives the editor) and its kind.
namespace Sims3.UI.GameEntry
{
    public class EditTownTool
    {
        public enum Type
        {
            None,
            MoveObject,
            MoveRotate,
            Place
        }

        public static EditTownTool CurrentTool { get; set; } = new EditTownTool(Type.None);

        public EditTownTool(Type toolType)
        {
            ToolType = toolType;
        }

        public Type ToolType { get; private set; }
    }
}

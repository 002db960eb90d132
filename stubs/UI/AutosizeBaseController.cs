// Stand-in for the engine UI's autosize controller: a window that fits its text children to their captions.
namespace Sims3.UI
{
    public class AutosizeBaseController : WindowBase
    {
        public void AutosizeFields()
        {
            for (uint i = 0; i < ChildCount; i++)
            {
                Text text = GetChildByIndex(i) as Text;
                if (text != null)
                {
                    text.AutoSize(true);
                }
            }
        }
    }
}

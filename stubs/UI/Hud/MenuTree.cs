// Stand-in for the engine UI's pie menu tree: a root item whose descendants the menu shows; enumerates every item below the root.
using System.Collections;
using System.Collections.Generic;

namespace Sims3.UI.Hud
{
    public class MenuTree : IEnumerable<MenuItem>
    {
        public MenuItem mRoot = new MenuItem();

        public IEnumerator<MenuItem> GetEnumerator()
        {
            Stack<MenuItem> pending = new Stack<MenuItem>();
            for (int i = mRoot.mChildren.Count - 1; i >= 0; i--)
            {
                pending.Push(mRoot.mChildren[i]);
            }
            while (pending.Count > 0)
            {
                MenuItem item = pending.Pop();
                yield return item;
                for (int i = item.mChildren.Count - 1; i >= 0; i--)
                {
                    pending.Push(item.mChildren[i]);
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

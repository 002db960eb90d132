// Stand-in for the engine UI's pie menu: shows a menu tree at a screen position and reports the item the player picks.
using Sims3.SimIFace;

namespace Sims3.UI.Hud
{
    public static class PieMenu
    {
        public delegate void MenuItemSelectedHandler(MenuItem item);
        public delegate void MenuItemHighlightedHandler(MenuItem item, bool acquired);

        public static bool sIncrementalButtonIndexing;

        private static bool sLoaded;
        private static MenuTree sShownTree;
        private static Vector2 sPosition;
        private static ObjectGuid sSimHead = ObjectGuid.InvalidObjectGuid;

        public static event MenuItemSelectedHandler MenuItemSelected;
        public static event MenuItemHighlightedHandler MenuItemHighlighted;

        public static bool IsLoaded
        {
            get { return sLoaded; }
        }

        public static bool IsVisible
        {
            get { return sShownTree != null; }
        }

        public static MenuTree ShownTree
        {
            get { return sShownTree; }
        }

        public static Vector2 Position
        {
            get { return sPosition; }
        }

        public static ObjectGuid SimHead
        {
            get { return sSimHead; }
        }

        public static void Load()
        {
            sLoaded = true;
        }

        public static void Unload()
        {
            Hide();
            sLoaded = false;
        }

        /// <summary>
        /// Nothing is drawn in this stub, unlike the game's pie menu, which puts the menu on
        /// screen. Here Show only records the tree and position, and a pick happens only when code
        /// calls Select.
        /// </summary>
        public static void Show(MenuTree tree, Vector2 position)
        {
            sShownTree = tree;
            sPosition = position;
        }

        public static void ShowSimHead(ObjectGuid simId)
        {
            sSimHead = simId;
        }

        public static void Hide()
        {
            sShownTree = null;
            sSimHead = ObjectGuid.InvalidObjectGuid;
        }

        public static void Highlight(MenuItem item, bool acquired)
        {
            if (MenuItemHighlighted != null)
            {
                MenuItemHighlighted(item, acquired);
            }
        }

        public static void Select(MenuItem item)
        {
            Hide();
            if (MenuItemSelected != null)
            {
                MenuItemSelected(item);
            }
        }
    }
}

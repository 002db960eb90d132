/*
 * Supplies tooltips for whatever the mouse is over in the 3D scene. A mouse-move handler stores
 * the latest pick, and the ITooltippable methods turn that pick back into a script object each
 * time, forwarding to it when it can show its own tooltip. Game objects and map tags fall back to
 * the raw pick id and a ToString text tooltip. Lot objects are looked up through LotManager first.
 */
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.Gameplay.Core;

namespace Sims3.Gameplay.UI
{
    public class SceneWindow : SceneMgrWindow, ITooltippable
    {
        /// <summary>
        /// Starts as a default pick, so the tooltip methods have a value to test before the first
        /// mouse move arrives.
        /// </summary>
        ScenePickArgs mLastPick = new ScenePickArgs();

        public SceneWindow(uint winHandle)
            : base(winHandle)
        {
        }

        public override void Init()
        {
            // This handler is the only place where mLastPick is updated.
            GameMouseMove += SceneWindow_Hover;
            base.Init();
        }

        private bool SceneWindow_Hover(WindowBase w, ref ScenePickArgs args)
        {
            mLastPick = args;
            return false;
        }

        /// <summary>
        /// Maps the last pick to an ObjectGuid, asks the simulator for its proxy and returns the
        /// proxy's target as ITooltippable. The out target is set even when that cast fails, so
        /// callers can still use the plain object. Pick types other than game object, map tag and
        /// lot object return null, with target null.
        /// </summary>
        private ITooltippable GetTooltipTarget(out IScriptLogic target)
        {
            target = null;
            ObjectGuid objId;

            if (mLastPick.mObjectType == ScenePickObjectType.kGameObject ||
                mLastPick.mObjectType == ScenePickObjectType.kMapTag)
            {
                objId = new ObjectGuid(mLastPick.mObjectId);
            }
            else if (mLastPick.mObjectType == ScenePickObjectType.kLotObject)
            {
                objId = LotManager.GetLotObjectGuid(mLastPick.mObjectId);
            }
            else return null;

            IScriptProxy proxy = Simulator.GetProxy(objId);
            if (proxy != null)
            {
                target = proxy.Target;
            }

            return target as ITooltippable;
        }

        #region ITooltippable Members

        ulong ITooltippable.ShouldShowTooltip(SimIFace.Vector2 mousePosition, WindowBase mousedOverWindow)
        {
            // Returns 0 when the window forwards mouse events to neither the game nor the user
            // tools, or when the camera is ignoring the mouse.
            if (((!ForwardingEventsToGame) && (!ForwardingEventsToUserTools)) || (IgnoreMouseFromCamera))
            {
                return 0;
            }

            IScriptLogic target;
            ITooltippable tooltippable = GetTooltipTarget(out target);
            if (tooltippable != null)
            {
                return tooltippable.ShouldShowTooltip(mousePosition, mousedOverWindow);
            }

            if (mLastPick.mObjectType == ScenePickObjectType.kGameObject ||
                mLastPick.mObjectType == ScenePickObjectType.kMapTag)
            {
                // With no tooltippable target, the pick id itself is returned for game objects and
                // map tags. Lot objects get 0.
                return mLastPick.mObjectId;
            }

            return 0;
        }

        Tooltip ITooltippable.CreateTooltip(SimIFace.Vector2 mousePosition, WindowBase mousedOverWindow, ref SimIFace.Vector2 tooltipPosition)
        {
            if (mLastPick.mObjectType != ScenePickObjectType.kNone)
            {
                IScriptLogic target;
                ITooltippable tooltippable = GetTooltipTarget(out target);

                // CAS Sims get no tooltip. The check runs before delegation, so their own
                // CreateTooltip is never called.
                if (target is Sims3.Gameplay.CAS.CASSim) return null;

                if (tooltippable != null)
                {
                    return tooltippable.CreateTooltip(mousePosition, mousedOverWindow, ref tooltipPosition);
                }

                if ((mLastPick.mObjectType == ScenePickObjectType.kGameObject ||
                    mLastPick.mObjectType == ScenePickObjectType.kMapTag) &&
                    target != null)
                {
                    return new SimpleTextTooltip(target.ToString());
                }
            }

            return null;
        }

        void ITooltippable.NotifyTooltipHidden()
        {
            if (mLastPick.mObjectType != ScenePickObjectType.kNone)
            {
                IScriptLogic target;
                // The target is looked up again from the current pick, so the notice goes to
                // whatever is under the mouse now, which may not be the object whose tooltip was
                // shown.
                ITooltippable tooltippable = GetTooltipTarget(out target);

                if (tooltippable != null)
                {
                    tooltippable.NotifyTooltipHidden();
                }
            }
        }

        #endregion
    }
}

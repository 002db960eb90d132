/*
 * A placeholder game object that holds an error message and shows it as its tooltip. Its text
 * starts as the class name left in Gameflow.sFailedClassName at construction, and SetErrorText can
 * put more detail in front of it. OnCreation registers a one-shot simulator function, and Dispose
 * releases it before the base cleanup.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.ActorSystems;
using static Sims3.SimIFace.Simulator;


namespace Sims3.Gameplay.Core
{
    public class FailureObject : GameObject
    {
        #region Fields
        public string mErrorText;
        OneShotFunction mOneShotFunction;
        #endregion Fields

        #region Methods

        #region Public Methods
        public FailureObject() : base()
        {
            // Takes the static failed class name and then clears it, so a later FailureObject does
            // not pick up the same name.
            mErrorText = Gameflow.sFailedClassName;
            Gameflow.sFailedClassName = null;
            return;
        }
        public override void OnCreation()
        {
            // The callback does nothing; the function object is stored in mOneShotFunction, which
            // Dispose disposes and nulls.
            mOneShotFunction = new OneShotFunction(new Function(Callback));
            Simulator.AddObject(mOneShotFunction);
            return;
        }
        void Callback()
        {
        }

        public override void Dispose()
        {
            if (mOneShotFunction != null)
            {
                mOneShotFunction.Dispose();
                mOneShotFunction = null;
            }
            base.Dispose();
        }
        public void SetErrorText(string errorText)
        {
            // Prepends the new text: existing "Y" plus "X" gives "X - Y"; if mErrorText is null,
            // C# concatenation treats it as empty and yields "X - ".
            mErrorText = errorText + " - " + mErrorText;
            return;
        }
        public override Tooltip CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
        {
            return new SimpleTextTooltip(mErrorText);
        }
        #endregion Public Methods

        #endregion Methods
    }
}

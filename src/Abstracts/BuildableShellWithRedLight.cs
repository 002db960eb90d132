using Sims3.Gameplay.Core;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Abstracts
{
    /// <summary>
    /// Shell that carries a looping light effect, running only while the lot has reached the
    /// shell's maximum level.
    /// </summary>
    public abstract class BuildableShellWithRedLight : BuildableShell
    {
        public VisualEffect ConstantVfxHandle;

        public override void OnStartup()
        {
            base.OnStartup();
            // The effect starts at startup only if the lot shows its maximum level; OnLotLevelChanged
            // then reacts to crossings of the maximum level.
            ConstantVfxHandle = VisualEffect.Create("towerLight");
            ConstantVfxHandle.ParentTo(this, Slot.Vfx);
            if (LotCurrent.CurrentLotDisplayLevel >= LotCurrent.RoofLevel)
            {
                ConstantVfxHandle.Start();
            }
        }

        public override void Dispose()
        {
            // Null check keeps a second Dispose from touching an effect already released.
            if (ConstantVfxHandle != null)
            {
                ConstantVfxHandle.Stop();
                ConstantVfxHandle.Dispose();
                ConstantVfxHandle = null;
            }
            base.Dispose();
        }

        public override void OnLotLevelChanged(int newLevel, int oldLevel, int shellMaxLevel)
        {
            base.OnLotLevelChanged(newLevel, oldLevel, shellMaxLevel);

            // No handle means OnStartup has not run yet or Dispose already has.
            if (ConstantVfxHandle != null)
            {
                if(newLevel >= shellMaxLevel)
                {
                    // Tower is being built, start light effect
                    if (oldLevel < shellMaxLevel)
                    {
                        ConstantVfxHandle.Start();
                    }
                }
                else
                {
                    // Tower is getting destroyed, stop light effect
                    if (oldLevel >= shellMaxLevel)
                    {
                        // Hard transition cuts the light off at once instead of fading while the
                        // tower comes down.
                        ConstantVfxHandle.Stop(VisualEffect.TransitionType.HardTransition);
                    }
                }
            }
        }
    }
}

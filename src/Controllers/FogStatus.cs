/*
 * Uint-backed fog state: EnabledAndDrawing is bit 0x1, and NeverOn is zero.
 */
namespace Sims3.Gameplay.Controllers
{
    public enum FogStatus : uint
    {
        NeverOn = 0,
        EnabledAndDrawing = 0x1
    }
}

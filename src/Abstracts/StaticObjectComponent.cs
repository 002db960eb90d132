using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.Abstracts
{
	/// <summary>
	/// Static object components provide components that are designed to modify the
    /// behavior of specific instances of an object, but rather than being attached
    /// to each instance of the object that they belong to, they are added by the
    /// object that they belong to.
	/// </summary>
    public abstract class StaticObjectComponent : ObjectComponent
    {
		/// <summary>
		/// Default constructor.
		/// </summary>
        public StaticObjectComponent()
            : base()
        {
        }
		/// <summary>
        /// Creates a new static component.
		/// </summary>
		/// <param name="o">The owner of this component instance.</param>
        public StaticObjectComponent(GameObject o)
            : base(o)
        {
        }
    }
}

/*
 * Declares a cane prop built on Null and three Cane subclasses that differ only in the constant
 * name each returns from PropCaneName.
 */
using Sims3.Gameplay.Core;

namespace Sims3.Gameplay.Objects
{
	public class CaneProp : Null
	{
		public CaneProp() {}
	}
	public class PlainCane : Cane
	{
		#region Public Properties

		/// <summary>
		/// Each variant returns a fixed string, so the name never varies between instances of one
		/// class.
		/// </summary>
		public override string PropCaneName {
			get {
				return "accessoryCanePlain";
			}
		}

		#endregion // Public Properties

		public PlainCane() {}
	}
	public class BallCane : Cane
	{
		#region Public Properties

		public override string PropCaneName {
			get {
				return "accessoryCaneBall";
			}
		}

		#endregion // Public Properties
		
		public BallCane() {}
	}
	public class LlamaCane : Cane
	{
		#region Public Properties

		public override string PropCaneName {
			get {
				return "accessoryCaneLlama";
			}
		}

		#endregion // Public Properties

		public LlamaCane() {}
	}
}

using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.CAS;

namespace Sims3.Gameplay.Abstracts
{
    /// <summary>
    /// This class should be inherited by all concrete Components associated with any Game Object.
    /// </summary>
	[Persistable]
    public abstract class ObjectComponent : IDisposable, IExportableContent
    {
        /// <summary>
		/// The Game Object that owns this Component instance.
        /// </summary>
        protected GameObject mScriptObject;
		/// <summary>
		/// The "Base Type" of the Component.  This is used to associate a Component as a
		/// specific type of Component.  So, a given component implementation can be compared
		/// more generically, across all implementations.  For example, the RestockComponent
		/// implementations should all return typeof(RestockComponent).  This allows the
		/// AddOn system to Add components of this type, based on XML requests. 
		/// </summary>
        public abstract Type BaseType { get; }
		/// <summary>
		/// The script object that this component is intended to modify the behavior of.
		/// </summary>
        public GameObject Owner
        {
            get
            {
                return mScriptObject;
            }
        }
		/// <summary>
		/// The version number associated with this concrete implementation.
		/// </summary>
        private int mVersionNumber;

		/// <summary>
		/// The version number of this component.
		/// </summary>
		public int VersionNumber
        {
            get
            {
                return mVersionNumber;
            }
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ObjectComponent() { }
        /// <summary>
        /// Constructs a new instance of a Component associated with the specified object.
        /// </summary>
		/// <param name="o">
		/// The object instance to which this Component belongs.
		/// </param>
        public ObjectComponent(GameObject o)
        {
            // Sets the owner; the default constructor leaves it null until something else assigns
            // it.
            mScriptObject = o;
        }
        /// <summary>
        /// This method is called when the Component is destroyed.
        /// </summary>
		/// <remarks>
		/// This allows any cleanup that is needed.
		/// </remarks>
        public virtual void Dispose()
        {
        }
        /// <summary>
        /// This virtual method is called when the object that owns this component
        /// was been created.
        /// </summary>
        public virtual void OnCreation()
        {
        }
		/// <summary>
		/// This virtual method is called when a save game is loaded.
		/// </summary>
		public virtual void OnLoad()
		{
		}
        /// <summary>
        /// This virtual method is called when the object that owns this component
        /// is startedup.  This will occur when the object is loaded or when it has
        /// been moved between two different locations.
        /// </summary>
        public virtual void OnStartup()
        {
        }
        /// <summary>
        /// This virtual method is called when the object that owns this component
        /// has been reset.
        /// </summary>
        public virtual void OnReset()
        {
        }
		/// <summary>
		/// Adds debug interactions to this component that will display
		/// in the Debug submenu of the owning object.
		/// </summary>
		/// <param name="debugInteractions">A list of debug interactions to add to.</param>
		public virtual void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
		{
		}
        /// <summary>
        /// Used much like AddDebugInteractions.  This function is
        /// called when the user right clicks an object in build or buy mode.
		/// </summary>
		/// <param name="buildBuyInteractions">List of build/buy related interactions the component wishes to add to this list.</param>
        public virtual void AddBuildBuyInteractions(List<InteractionDefinition> buildBuyInteractions)
        {
        }
        /// <summary>
        /// This function is called when the object is being updated to a new version
        /// that has a higher algorthmic version.  This means that regardless how this
        /// version was constructed the need to change the version has been indicated
        /// as required.  If changes need to be made to the component at the point of
		/// updating, this is the place to make those changes.
		/// </summary>
		/// <returns>A bool value that indicates if this object should be updated to the new version.</returns>
		/// <param name="currentVersion">The version of the current component.</param>
		/// <param name="args">Args that contain the changes between the two game versions that are being updated.</param>
		public virtual bool UpdateVersion(int currentVersion, List<object> args)
        {
            // Accepts the update by default; override to refuse or adjust.
            return true;
        }
		/// <summary>
		/// The validation function called at destroy.
		/// </summary>
		public virtual void ValidateComponent(List<object> args)
		{
		}

        /// <summary>
        /// No extra data is exported by default; returning true means success.
        /// </summary>
        public virtual bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            return true;
        }

        /// <summary>
        /// Nothing is read by default; override in step with ExportContent so the fields match.
        /// </summary>
        public virtual bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            return true;
        }
    }
}

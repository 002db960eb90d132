using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;
using Sims3.Gameplay.Autonomy;
using Sims3.UI;
using Sims3.Gameplay.UI;
using Environment = Sims3.SimIFace.Environment;

namespace Sims3.Gameplay.Utilities
{
	/// <summary>
	/// Reads Action elements from an XML file into records. It then runs their parameterless init
	/// methods in file order, and their shutdown methods in reverse order.
	/// </summary>
	class Initializers
	{
		private const string kAction = "Action";
		private const string kType = "type";
		private const string kInit = "init";
		private const string kShutdown = "shutdown";
		private const string kInstance = "instance";
		private const string kThis = "this";
		private const string kProductVersions = "productversions";
		private const string kConfigurations = "configurations";
		private const string kEditInGame = "editingame";

		/// <summary>
		/// This corresponds to methods that take no parameters and return nothing.
		/// </summary>
		private delegate void InitializerType();

		/// <summary>
		/// These are flag values, so several configurations can be combined. All is the union of
		/// the three.
		/// </summary>
		[Flags]
		private enum Configuration : short
		{
			Invalid = 0x0,
			Debug = 0x1,
			DebugRelease = 0x2,
			Release = 0x4,
			All = 0x7
		}

		/// <summary>
		/// Indicates an Initializer to run
		/// </summary>
		private struct Record
		{
			internal string mTypeName;
			internal string mInitName;
			internal string mShutdownName;
			internal object mParent;
			internal string mGetInstanceMethodName;
			internal ProductVersion[] mProductVersions;
			internal Configuration mConfigurations;
			internal bool mEnabledDuringEditInGame;

			/// <summary>
			/// Create an instance of this Initializer
			/// </summary>
			/// <returns>The compiled Initializer</returns>
			public Action Instantiate()
			{
				return new Action(
					mTypeName, mInitName, mShutdownName, 
					mParent, mGetInstanceMethodName, 
					mProductVersions, mConfigurations,
					mEnabledDuringEditInGame);
			}

			/// <summary>
			/// Provide a default way to display this
			/// </summary>
			/// <returns>The name of this Initializer</returns>
			public override string ToString()
			{
				return mTypeName;
			}
		}

		private List<Record> mInitializerRecords = new List<Record>();

		/// <summary>
		/// This is the Initializer.  It just contains records about methods.
		/// </summary>
		private class Action
		{
			private Type mType;
			private MethodInfo mInit;
			private MethodInfo mShutdown;
			private object mInstance;
			private ProductVersion[] mProductVersions;
			private Configuration mConfigurations;
			private bool mEnabledDuringEditInGame;

			/// <summary>
			/// Create an Initializer with the given fields
			/// </summary>
			/// <param name="typeName">The containing type</param>
			/// <param name="initName">The Init method</param>
			/// <param name="shutdownName">The Shutdown method</param>
			/// <param name="parent">A known object of type containingType</param>
			/// <param name="getInstanceMethodName">A method to return an instance of containingType in case one isn't provided</param>
			public Action(string typeName, string initName, string shutdownName, object parent, string getInstanceMethodName,
				ProductVersion[] productVersions, Configuration configurations, bool enabledDuringEditInGame)
			{
				// get the type of this Action
				mType = Type.GetType(typeName, false);
				// If the type cannot be resolved, both methods stay null, so Valid reports false
				// and the action never runs.
				if (mType == null)
					return;

				// validate fields
				bool isStatic = (getInstanceMethodName == null);
				if (getInstanceMethodName != null)
				{
					// "this" binds the methods to the parent object passed to the Initializers
					// constructor. Any other value names a public static parameterless method on
					// the type that returns the instance.
					if (getInstanceMethodName == kThis)
					{
						if (parent == null)
							return;

						mInstance = parent;
					}
					else
					{
						// call a static method to return the instance
						MethodInfo getInstanceMethod = FindMethod(mType, getInstanceMethodName, true);
						if (getInstanceMethod == null)
							return;

						// If the instance getter throws or returns null, the action is left
						// without methods and becomes invalid.
						try
						{
							mInstance = getInstanceMethod.Invoke(null, null);
						}
						catch
						{
							return;
						}

						if (mInstance == null)
							return;
					}
				}

				// Is there an Init method for this Initializer?
				if (initName != null)
					mInit = FindMethod(mType, initName, isStatic);

				// is there a Shutdown method for this Initializer?
				if (shutdownName != null)
					mShutdown = FindMethod(mType, shutdownName, isStatic);

				// copy flags
				mProductVersions = productVersions;
				mConfigurations = configurations;
				mEnabledDuringEditInGame = enabledDuringEditInGame;
			}

			/// <summary>
			/// Property indicating whether this Initializer is valid
			/// </summary>
			public bool Valid
			{
				get
				{
					if (mInit == null && mShutdown == null)
						return false;

					// Actions that do not allow edit-in-game mode are skipped whenever that mode
					// switch is on.
					if (!mEnabledDuringEditInGame && Environment.HasEditInGameModeSwitch)
						return false;

					return IsValidConfiguration() && IsValidProduct();
				}
			}

			/// <summary>
			/// Verify that this action is valid for the current configuration
			/// </summary>
			/// <returns>true if we're running the current configuration</returns>
			private bool IsValidConfiguration()
			{
				// The running configuration is fixed to Release, so an action runs only if its set
				// includes Release.
				Configuration current = Configuration.Release;
				return ((current & mConfigurations) != 0);
			}

			private bool IsValidProduct()
			{
				// The action is valid if any one of its listed products is installed. An empty
				// list is never valid.
				for (int i = 0; i < mProductVersions.Length; i++)
				{
					ProductVersion product = mProductVersions[i];
					if (GameUtils.IsInstalled(product))
						return true;
				}
				return false;
			}

			#region Action
			/// <summary>
			/// Execute the Init method
			/// </summary>
			public void DoInit()
			{
				if (mInit != null)
				{
					// Exceptions from a hook are swallowed, so one failing initializer does not
					// stop the rest.
					try
					{
						InitializerType init = (InitializerType)Delegate.CreateDelegate(
							typeof(InitializerType), mInstance, mInit);
						init();
					}
					catch
					{
					}
				}
			}
			

			/// <summary>
			/// Execute the Shutdown method
			/// </summary>
			public void DoShutdown()
			{
				if (mShutdown != null)
				{
					try
					{
						InitializerType shutdown = (InitializerType)Delegate.CreateDelegate(
							typeof(InitializerType), mInstance, mShutdown);
						shutdown();
					}
					catch
					{	
					}
				}
			}

			/// <summary>
			/// Provide a default way to display this action
			/// </summary>
			/// <returns>The Init method name</returns>
			public override string ToString()
			{
				string name = mType.FullName;
				if (mInit != null)
					name += " Init: '" + mInit.Name + "'";

				if (mShutdown != null)
					name += " Shutdown: '" + mShutdown.Name + "'";

				if (mInstance != null)
					name += " Instance: '" + mInstance.ToString() + "'";
				
				return name;
			}

			/// <summary>
			/// Find a method from its name that takes no parameters and has no return value
			/// </summary>
			/// <param name="type">The containing type</param>
			/// <param name="methodName">The method name</param>
			/// <param name="bStatic">Is this a static method?</param>
			/// <returns>The MethodInfo associated with the method or null</returns>
			private MethodInfo FindMethod(Type type, string methodName, bool bStatic)
			{
				// find the method in this type's inheritance tree
				BindingFlags bindingFlags;
				if (bStatic)
					bindingFlags = BindingFlags.Public | BindingFlags.Static;
				else
					bindingFlags = BindingFlags.Public | BindingFlags.Instance;

				MethodInfo mi = null;
				try
				{
					// The search walks up the base types until some type declares a public,
					// parameterless method with this name.
					while (type != null)
					{
						mi = type.GetMethod(methodName, bindingFlags, null, new Type[0], null);
						if (mi != null)
							break;

						type = type.BaseType;
					}
				}
				catch
				{
				}

				return mi;
			}
			#endregion
		}

		/// <summary>
		/// Create an Initializers list from the XML file with the given name
		/// </summary>
		/// <param name="initializerName">Filename of an Initializers XML file</param>
		/// <param name="parent">An optional instance of the object containing the methods in the Action XML elements</param>
		public Initializers(string initializerName, object parent)
		{
			XmlDocument doc = null;
			try
			{
				// A missing or unreadable file leaves the record list empty, so Initialize and
				// Shutdown do nothing.
				doc = Simulator.LoadXML(initializerName);
			}
			catch (Exception)
			{
				return;
			}

			if (doc == null)
				return;

			// load all the nodes
			XmlNodeList actionNodeList = doc.GetElementsByTagName(initializerName);
			foreach (XmlElement actions in actionNodeList)
			{
				XmlNodeList nodeList = actions.GetElementsByTagName(kAction);
				foreach (XmlElement item in nodeList)
				{
					XmlNode typeNode = item.Attributes.GetNamedItem(kType);
					XmlNode initNode = item.Attributes.GetNamedItem(kInit);
					XmlNode shutdownNode = item.Attributes.GetNamedItem(kShutdown);
					XmlNode instanceNode = item.Attributes.GetNamedItem(kInstance);
					XmlNode productVersionNode = item.Attributes.GetNamedItem(kProductVersions);
					XmlNode confNode = item.Attributes.GetNamedItem(kConfigurations);
					XmlNode mEditInGameNode = item.Attributes.GetNamedItem(kEditInGame);
					// Actions without a type attribute are ignored.
					if (typeNode != null)
					{
						Record record = new Record();
						record.mTypeName = typeNode.Value;
						record.mInitName = (initNode == null) ? null : initNode.Value;
						record.mShutdownName = (shutdownNode == null) ? null : shutdownNode.Value;
						record.mParent = parent;
						record.mGetInstanceMethodName = (instanceNode == null) ? null : instanceNode.Value;
						record.mProductVersions = GetValidProductVersions(productVersionNode);
						record.mConfigurations = GetValidConfigurations(confNode);
						// A missing editingame attribute defaults to enabled.
						record.mEnabledDuringEditInGame = (mEditInGameNode == null) ? true : ParserFunctions.ParseBool(mEditInGameNode.Value);

						mInitializerRecords.Add(record);
					}
				}
			}
		}

		private ProductVersion[] GetValidProductVersions(XmlNode codeVersionNode)
		{
			List<ProductVersion> productVersions;
			if ((codeVersionNode != null))
			{
				if (ParserFunctions.TryParseCommaSeparatedList<ProductVersion>(codeVersionNode.Value, out productVersions, default(ProductVersion)))
				{
					return productVersions.ToArray();
				}
			}

			// An absent or unparsable productversions attribute defaults to the base game only.
			return new ProductVersion[] { ProductVersion.BaseGame };
		}

		private Configuration GetValidConfigurations(XmlNode configurationNode)
		{
			List<Configuration> configurations;
			if ((configurationNode != null) && ParserFunctions.TryParseCommaSeparatedList<Configuration>(configurationNode.Value, out configurations, Configuration.Invalid))
			{
				Configuration result = Configuration.Invalid;

				for (int i = 0; i < configurations.Count; i++)
				{
					Configuration config = configurations[i];

					if (config != Configuration.Invalid)
					{
						result |= config;
					}
				}

				// If nothing usable was parsed, or only Invalid entries were listed, the action is
				// treated as allowed in all configurations.
				if (result != Configuration.Invalid)
				{
					return result;
				}
			}

			return Configuration.All;
		}

		#region Initializers
		/// <summary>
		/// Walk the list of Initializers and Init each
		/// </summary>
		public void Initialize()
		{
			// create each Initializer and init it
			GameUtils.BeginLoadEvent("GameInit");
			int count = mInitializerRecords.Count;
			for (int i = 0; i < count; i++)
			{
				Record record = mInitializerRecords[i];
				GameUtils.BeginLoadEvent("GameInit/" + record.ToString());
				// Each pass builds a new Action, so method lookup and instance retrieval run again
				// at both init and shutdown.
				Action action = record.Instantiate();
				if (action.Valid == true)
				{
					action.DoInit();
				}
				GameUtils.EndLoadEvent();
			}
			GameUtils.EndLoadEvent();
		}


		/// <summary>
		/// Walk the list of Initializers in reverse order and Shutdown each
		/// </summary>
		public void Shutdown()
		{
			// create each Initializer and bring it down
			int count = mInitializerRecords.Count;
			// Shutdown runs in reverse of init order, so later initializers are torn down before
			// the ones they may depend on.
			for (int i = count-1; i >= 0; i--)
			{
				Record record = mInitializerRecords[i];
				Initializers.Action action = record.Instantiate();
				if (action.Valid == true)
				{
					action.DoShutdown();
				}
			}
		}
		#endregion
	}	
}

using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using System;
using System.Collections.Generic;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.DreamsAndPromises
{
	/// <summary>
	/// A class that represents a tree of nodes
	/// </summary>
	[Persistable (true)]
	public class DreamTree
	{
		private uint mHash;
		private string mName;
		private uint mRootNodeId;
		private ulong mTreeId;
		private ProductVersion mRequiredProductVersions;
		private CASAGSAvailabilityFlags mSpeciesAvailability;
		private bool mAvailableToRobots;
		private StartupTree mStartupTree;

		/// <summary>
		/// A list of all nodes in the tree
		/// </summary>
		private Dictionary<uint, DreamNodeInstanceBase> mNodePrimitives =
			new Dictionary<uint, DreamNodeInstanceBase>();

		#region Initialization methods

		/// <summary>
		/// Creates a tree that has not been initialized yet
		/// </summary>
		private DreamTree()
		{
		}

		/// <summary>
		/// Creates and returns a DreamTree using the provided parameters
		/// </summary>
		/// <param name="id">The id of the tree</param>
		/// <param name="name">The name of the tree</param>
		/// <param name="hash">The hash value used to verify the integrity of the tree</param>
		public DreamTree(ulong id, string name, uint hash, 
			ProductVersion version, CASAGSAvailabilityFlags species, bool availableToRobots)
		{
			mTreeId = id;
			mName = name;
			mHash = hash;
			mRequiredProductVersions = version;
			mSpeciesAvailability = species;
			mAvailableToRobots = availableToRobots;
		}

		#endregion


		/// <summary>
		/// Add the provided dreamnode to this tree
		/// </summary>
		/// <param name="node">The node to be added</param>
		public void AddNode(DreamNodeInstanceBase node)
		{
			// Dictionary.Add throws on a duplicate node id.
			mNodePrimitives.Add(node.NodeId, node);
		}

		/// <summary>
		/// Tells the tree which node is its root node
		/// </summary>
		public void SetRoot(uint id)
		{
			// Call after the root node has been added; Root is looked up by id and would be null
			// otherwise, making SetRepeatable fail.
			mRootNodeId = id;
			Root.SetRepeatable();
		}

		/// <summary>
		/// Gets the node referred to by the provided id
		/// </summary>
		/// <param name="instanceId">A node id</param>
		/// <returns>The DreamNode of the instance id, null if not present</returns>
		public DreamNodeInstanceBase GetNode(uint instanceId)
		{
			DreamNodeInstanceBase node;
			mNodePrimitives.TryGetValue(instanceId, out node);
			return node;
		}

		// Returns a new list of nodes, empty if the Sim is not eligible to activate this tree
		public List<ActiveNodeBase> ActivateTreeForSim (Sim s)
		{
			List<ActiveNodeBase> nodes = new List<ActiveNodeBase>();

			// First check if the Sim's product version allows adding this tree.
			if (!GameUtils.IsInstalled(mRequiredProductVersions))
			{
				return nodes;
			}

			// Now check if the Sim's species allows adding this tree.
			if ((s.SimDescription.GetCASAGSAvailabilityFlags() & mSpeciesAvailability) == 0)
			{
				return nodes;
			}

            // Check if the tree is not available to robots but the sim is a robot.
            if (s.SimDescription.IsEP11Bot && !mAvailableToRobots)
            {
                return nodes;
            }

            // Check if it's a feeder tree
            if (DreamsAndPromisesManager.IsCasFeederTree(Id))
            {
                return nodes;
            }
            
            // Instance the tree into an active node tree
			{
				ActiveNodeBase activeNode = Root.CreateNode (s, null, true);

				if (activeNode is ActiveDreamNode)
				{
					ActiveDreamNode dreamNode = activeNode as ActiveDreamNode;
					ActiveDreamNode.CheckResult ret = dreamNode.Test();
					// A root that is discarded or unsupported is not added, but start nodes below
					// it are still activated.
					if (ret == ActiveDreamNode.CheckResult.kThrowAway)
					{
						// Don't add this node since it already exists.
					}
					else if (ret == ActiveDreamNode.CheckResult.kNotSupported)
					{
						// Don't add this node since the subject doesn't exist in this world.
					}
					else
					{
						nodes.Add(activeNode);
						// An auto-satisfied root is still returned, marked complete and flagged
						// for the owner's manager to update.
						if (ret == ActiveDreamNode.CheckResult.kAutoSatisfy)
						{
							dreamNode.SetDebugComplete (ActiveDreamNode.DebugCompleteReasons.kGeneral);
							dreamNode.Owner.DreamsAndPromisesManager.SetToUpdate(true, false);
						}
					}
				} else
				{
					nodes.Add(activeNode);
				}
			}

			if (mStartupTree != null)
			{
				nodes.AddRange (mStartupTree.Activate(s));
			}

			return nodes;
		}

		#region Properties

		public uint Hash
		{  get { return mHash;  }  }

		public ulong Id
		{  get { return mTreeId;  }  }

		/// <summary>
		/// Null when no node matches the root id.
		/// </summary>
		public DreamNodeInstanceBase Root
		{
			get { 
				DreamNodeInstanceBase root;
				mNodePrimitives.TryGetValue(mRootNodeId, out root);
				return root;
			}
		}

		public Dictionary<uint, DreamNodeInstanceBase>.ValueCollection Nodes
		{  get { return mNodePrimitives.Values;  }  }

		public string Name
		{  get { return mName;  }  }
		#endregion


		#region Code for handling StartupTrees

		// Call this after the tree has been fully loaded
		public void SetupStartTree()
		{
			mStartupTree = StartupTree.CreateFromDreamTree(this);
		}

		[Persistable]
		private class StartupTree
		{
			private DreamTree mTree;
			private List<StartNode> mRootNodes = new List<StartNode>();

			#region Persistance Stuff

			private StartupTree()
			{
			}

			#endregion
			private StartupTree(DreamTree tree)
			{
				mTree = tree;
			}

			// Create a new StartTree, recursively go through the DreamTree and
			// create StartNodes for all eligible nodes, add the child StartTrees
			// to the parent StartNodes and add the root StartNodes to the Roots collection
			public static StartupTree CreateFromDreamTree(DreamTree tree)
			{
				StartupTree slate = new StartupTree(tree);
				slate.CreateRecursively(tree.Root, null);
				// Null rather than an empty tree, so activation can skip it with a null check.
				return (slate.mRootNodes.Count > 0) ? slate : null;
			}

			// Do the recursion thing, to create the StartTree structure from 
			// the DreamTree structure.
			private void CreateRecursively(DreamNodeInstanceBase node, StartNode currentParent)
			{
				if (node == null)
				{
					return;
				}

				// Nodes that are not potential starts are skipped but their children are still
				// searched, attaching to the nearest start ancestor.
				if (node.PotentialStartNode)
				{
					// Potential start nodes that are not DreamNodeInstance are dropped together
					// with their whole subtree.
					DreamNodeInstance instanceNode = node as DreamNodeInstance;
					if (instanceNode != null)
					{
						StartNode slateNode = new StartNode(instanceNode);
						if (currentParent == null)
						{
							// Must be a root node
							mRootNodes.Add(slateNode);
						} else
						{
							currentParent.mChildren.Add(slateNode);
						}

						foreach (DreamNodeInstanceBase child in node.Children)
						{
							CreateRecursively(child, slateNode);
						}
					}
				} else
				{
					foreach (DreamNodeInstanceBase child in node.Children)
					{
						CreateRecursively(child, currentParent);
					}
				}
			}

			public List<ActiveNodeBase> Activate(Sim s)
			{
				List<ActiveNodeBase> activeNodes = new List<ActiveNodeBase>();
				// Shared across all roots so the same node and subject pair is activated only once
				// per activation, even when reached by several paths.
				Dictionary<DreamNodeInstance, List<ActiveNodeBase.NodeSubject>> doneNodes 
					= new Dictionary<DreamNodeInstance,List<ActiveNodeBase.NodeSubject>>();

				foreach (StartNode root in RootNodes)
				{
					activeNodes.AddRange(ActivateRootsRecursively (s, root, doneNodes));
				}

				return activeNodes;
			}

			// Test the provided node, then all of its children recursively.
			private List<ActiveNodeBase> ActivateRootsRecursively(Sim s, StartNode rootNode, 
				Dictionary<DreamNodeInstance, List<ActiveNodeBase.NodeSubject>> doneNodes)
			{
				List<ActiveNodeBase> nodes = new List<ActiveNodeBase>();
				if (rootNode != null) {
					StartNode node = rootNode;

					nodes.AddRange (RunTest(s, node, doneNodes));

					foreach (StartNode child in rootNode.mChildren) {
						nodes.AddRange (ActivateRootsRecursively(s, child, doneNodes));
					}
				}

				return nodes;
			}

			private List<ActiveNodeBase> RunTest (Sim s, StartNode node,
				Dictionary<DreamNodeInstance, List<ActiveNodeBase.NodeSubject>> doneNodes)
			{
				List<ActiveNodeBase> nodes = new List<ActiveNodeBase>();

				// This node only asks the potential start function for subjects; one fresh node is
				// made per new subject.
				ActiveDreamNode dreamNode = ActiveDreamNode.CreateNodeForPotentialStartTesting (s, node.mNode);
				List<ActiveNodeBase.NodeSubject> subs = dreamNode.RunPotentialStartFunction ();
				List<ActiveNodeBase.NodeSubject> done;
				if (!doneNodes.TryGetValue (node.mNode, out done)) {
					done = new List<ActiveNodeBase.NodeSubject>();
					doneNodes.Add (node.mNode, done);
				}

				foreach (ActiveNodeBase.NodeSubject sub in subs) {
					// Subjects are compared with Contains, so duplicates are judged by
					// NodeSubject's equality.
					if (!done.Contains (sub)) {
						ActiveDreamNode newNode = ActiveDreamNode.CreateNodeForPotentialStartTesting (dreamNode.Owner, dreamNode.NodeInstance);
						newNode.SetSubject (sub);
						newNode.SetDebugComplete (ActiveDreamNode.DebugCompleteReasons.kStartNode);
						nodes.Add (newNode);
						done.Add (sub);
					}
				}

				return nodes;
			}

			public IEnumerable<StartNode> RootNodes
			{
				get
				{
					return mRootNodes;
				}
			}

			public ulong Id
			{
				get
				{
					return mTree.Id;
				}
			}

			[Persistable (true)]
			public class StartNode
			{
				public DreamNodeInstance mNode;
				public StartNode mParent;
				public List<StartNode> mChildren = new List<StartNode>();

				private StartNode()
				{
				}

				public StartNode(DreamNodeInstance node)
				{
					mNode = node;
				}
			}
		}
		#endregion
	}
}

/*
 * Builds route-discouraging footprints around a set of points. DynamicRegionBase gets its points
 * from subclasses through the indexer and NumPoints, then computes a centroid and bounding radius.
 * From those it builds the footprint shape: a thin oriented box for exactly two points, an octagon
 * otherwise. UpdateFootprint lazily creates an out-of-world DynamicSlot object, positions it at
 * the centroid and registers the shape with Route. It destroys the slot through Cleanup when the
 * shape is rejected or the region has no points. DynamicRegion reads points from member object
 * positions and SocialGroupDiscourageRegion from positions keyed by Sim object id; the concrete
 * subclasses differ only in whether the footprint is high impassable.
 */
using System;
using System.Collections.Generic;

using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Core
{
    [Persistable]
    public abstract class DynamicRegionBase
    {
        #region Members

        /// <summary>
        /// Out-of-world slot whose ObjectId identifies the footprint to Route. It is null until
        /// UpdateFootprint creates it, and null again after Cleanup.
        /// </summary>
        protected GameObject mDynamicFootprint = null;
        /// <summary>
        /// Centroid of the region; set when the slot is created and refreshed whenever the centroid
        /// is averaged over two or more points.
        /// </summary>
        protected Vector3 mFootprintPosition = Vector3.Zero;

        #endregion
        #region Properties

        public GameObject DynamicFootprint { get { return mDynamicFootprint; } }

        #endregion

        #region Constructors

        public DynamicRegionBase()
        {
        }
        #endregion
        #region Methods
        /// <summary>
        /// Subclasses supply the region's points; valid indices run from 0 to NumPoints - 1.
        /// </summary>
        public abstract Vector3 this[int index] { get; }

        public abstract int NumPoints { get; }

        /// <summary>
        /// When true, two-point regions more than 5 units apart horizontally are rejected.
        /// </summary>
        public abstract bool IsSims { get; }

        public abstract bool UpdateFootprint();

        /// <summary>
        /// Zero for no points and the point itself for one; otherwise the average, e.g. (0,0,0) and
        /// (2,0,4) give (1,0,2). Only the averaged case writes mFootprintPosition.
        /// </summary>
        Vector3 CalculateRegionCentroid()
        {
            int c = NumPoints;

            if (c == 0)
                return Vector3.Zero;

            if (c == 1)
                return this[0];

            Vector3 result = Vector3.Zero;

            for (int i = 0; i < c; i++)
                result += this[i];

            result /= (float)c;

            mFootprintPosition = result;

            return result;
        }

        /// <summary>
        /// Largest centroid-to-point distance plus a 0.25 margin, comparing squared lengths and
        /// taking one square root at the end. A lone point gives 0.25, as does an empty region,
        /// since the loop adds nothing. Example: (0,0,0) and (2,0,0) give centroid (1,0,0), largest
        /// squared distance 1, radius 1.25.
        /// </summary>
        float CalculateRegionBoundingRadius()
        {
            int c = NumPoints;

            if (c == 1)
                return 0.25f;

            Vector3 centroid = CalculateRegionCentroid();

            float radius = 0.0f;

            for (int i = 0, n = c; i < n; i++)
            {
                float lengthSqr = (this[i] - centroid).LengthSqr();

                if (radius < lengthSqr)
                    radius = lengthSqr;
            }

            return (float)Math.Sqrt(radius) + 0.25f;
        }

        /// <summary>
        /// Returns false only for Sim regions whose two points are more than 5 units apart
        /// horizontally. Every output point is flattened to the centroid's height.
        /// </summary>
        public virtual bool CreateDynamicFootprintShape(out Vector3[] footPrintPoints)
        {
            Vector3 up, right;

            Vector3 centroid = CalculateRegionCentroid();

            bool sizeOkay = true;

            int numPoints = NumPoints;

            // Two points use an oriented box.
            if (numPoints == 2)
            {
                // Initialize the foot print.
                footPrintPoints = new Vector3[4];

                Vector3 a = this[0];
                Vector3 b = this[1];

                Vector3 x = b - a;
                float halfLength = x.Length() * 0.5f;
                float halfWidth = 0.1f;
                x.Normalize();
               
                // Find an orthognal tangent
                right.x = x.z;
                right.y = x.y;
                right.z = -x.x;
                // right = (x.z, x.y, -x.x) is perpendicular to x in the horizontal plane (x along
                // +X gives right along -Z), scaled to the 0.1 half width.
                right *= halfWidth;

                up = x * halfLength;

                // Make sure the overall width is not longer than the centered line
                if (halfLength < halfWidth)
                    halfWidth = halfLength * 0.9f;

                // Clamp the region so it is in the middle
                Vector3 c1 = a + x * halfWidth;
                // Box ends are pulled in by halfWidth along the segment. For points 2 apart with
                // half width 0.1, the box spans 0.1 to 1.9 along the line.
                Vector3 c2 = b - x * halfWidth;

                // Corners run c1 left, c1 right, c2 right, c2 left, tracing a closed loop around
                // the segment.
                footPrintPoints[0] = c1 - right;
                footPrintPoints[0].y = centroid.y;

                footPrintPoints[1] = c1 + right;
                footPrintPoints[1].y = centroid.y;

                footPrintPoints[2] = c2 + right;
                footPrintPoints[2].y = centroid.y;

                footPrintPoints[3] = c2 - right;
                footPrintPoints[3].y = centroid.y;

                // Recomputed because x was normalized above; y is dropped so only horizontal
                // distance is compared with 25, i.e. 5 units squared.
                x = b - a;
                x.y = 0.0f;

                // Don't allow Sims to be too far away.
                if (IsSims && x.LengthSqr() > 25.0f)
                    sizeOkay = false;
                
            }
            else
            {
                // Initialize the foot print.
                footPrintPoints = new Vector3[8];

                // Multiple points use an octagon
                float radius = CalculateRegionBoundingRadius();

                // Even vertices sit on the X and Z axes at the bounding radius: 0 at -X, 2 at -Z,
                // 4 at +X, 6 at +Z.
                up = Vector3.UnitZ * radius;
                right = Vector3.UnitX * radius;

                footPrintPoints[0] = centroid - right;
                footPrintPoints[0].y = centroid.y;

                footPrintPoints[2] = centroid - up;
                footPrintPoints[2].y = centroid.y;

                footPrintPoints[4] = centroid + right;
                footPrintPoints[4].y = centroid.y;

                footPrintPoints[6] = centroid + up;
                footPrintPoints[6].y = centroid.y;

                // Each odd vertex lies on the bisector between its neighboring axis vertices,
                // pushed out to the full radius. With radius 1, vertex 1 lands about 0.707 along
                // both -X and -Z from the centroid.
                Vector3 r = (footPrintPoints[0] + footPrintPoints[2]) * 0.5f - centroid;
                up = r.Normalize() * radius;
                footPrintPoints[1] = centroid + up;
                footPrintPoints[1].y = centroid.y;

                Vector3 u = (footPrintPoints[2] + footPrintPoints[4]) * 0.5f - centroid;
                up = u.Normalize() * radius;
                footPrintPoints[3] = centroid + up;
                footPrintPoints[3].y = centroid.y;

                Vector3 d = (footPrintPoints[4] + footPrintPoints[6]) * 0.5f - centroid;
                up = d.Normalize() * radius;
                footPrintPoints[5] = centroid + up;
                footPrintPoints[5].y = centroid.y;

                Vector3 l = (footPrintPoints[6] + footPrintPoints[0]) * 0.5f - centroid;
                up = l.Normalize() * radius;
                footPrintPoints[7] = centroid + up;
                footPrintPoints[7].y = centroid.y;
            }

            return sizeOkay;
        }

        /// <summary>
        /// bHighImpassable is passed on to Route.AddDiscourageFootprint, and bSetPosition decides
        /// whether the slot is moved to the centroid. Returns true when a footprint was registered
        /// or the region is empty. Returns false when the slot could not be created or the shape
        /// was rejected.
        /// </summary>
        protected bool UpdateFootprint(bool bHighImpassable, bool bSetPosition)
        {
            // If there are points in the region
            if (NumPoints > 0)
            {
                // If we don't already have a dynamic slot created
                if (mDynamicFootprint == null)
                {
                    // Created once and reused; later calls only reshape and reposition it.
                    mDynamicFootprint = GlobalFunctions.CreateObjectOutOfWorld("DynamicSlot") as GameObject;

                    if (mDynamicFootprint != null)
                    {
                        // Set the position
                        mFootprintPosition = CalculateRegionCentroid();

                        if (bSetPosition)
                            mDynamicFootprint.SetPosition(mFootprintPosition);

                        // Set the hidden flags for easy cleanup
                        mDynamicFootprint.SetHiddenFlags(HiddenFlags.NonSaveable);

                        // Add the dynamic slot to the world
                        mDynamicFootprint.AddToWorld();
                    }
                }

                // If we DO have a dynamic slot created
                if (mDynamicFootprint != null)
                {
                    // Adjust the size of the region
                    Vector3[] footPrintPoints;

                    if (CreateDynamicFootprintShape(out footPrintPoints))
                    {
                        // For two or more points, mFootprintPosition was just refreshed by the
                        // centroid calculation inside CreateDynamicFootprintShape, so the slot
                        // follows the points as they move.
                        if (bSetPosition)
                            mDynamicFootprint.SetPosition(mFootprintPosition);

                        // Use the dynamic footprint for this region
                        Route.AddDiscourageFootprint(mDynamicFootprint.ObjectId.Value, footPrintPoints, bHighImpassable, false);
                        
                        return true;
                    }
                    else
                    {
                        // A rejected shape destroys the slot, so the next successful update
                        // creates a fresh one.
                        Cleanup();
                    }
                }

                return false;
            }

            // No points: any existing slot is destroyed and the empty region still counts as
            // updated.
            Cleanup();
            
            // The region is empty and can not be used
            return true;
        }

        /// <summary>
        /// Does nothing when no slot exists; afterwards mDynamicFootprint is null, so a later
        /// UpdateFootprint creates a new slot.
        /// </summary>
        public virtual void Cleanup()
        {
            if (mDynamicFootprint != null)
            {
                mDynamicFootprint.Destroy();
                mDynamicFootprint = null;
            }
        }
        #endregion
    }

    [Persistable]
    public abstract class DynamicRegion : DynamicRegionBase
    {
        #region Members

        /// <summary>
        /// Points come from these objects' current positions on each read, so moving members
        /// reshapes the region on the next UpdateFootprint.
        /// </summary>
        List<GameObject> mMemberObjects = new List<GameObject>();

        #endregion

        #region Constructors

        public DynamicRegion() {}

        #endregion
        #region Properties
        
        /// <summary>
        /// Returns the live list, so changes through it alter the region's points directly.
        /// </summary>
        public ICollection<GameObject> MemberObjects { get { return mMemberObjects; } }

        public override Vector3 this[int index] { get { return mMemberObjects[index].Position; } }

        /// <summary>
        /// Only the first two members are checked; the result decides whether the 5-unit limit
        /// applies to two-point regions.
        /// </summary>
        public override bool IsSims
        {
            get
            {
                if (mMemberObjects.Count >= 2 &&
                    mMemberObjects[0] is Sim &&
                    mMemberObjects[1] is Sim)
                    return true;

                return false;
            }
        }
        public override int NumPoints { get { return mMemberObjects.Count; } }

        #endregion

        #region Methods

        public bool AddMember(GameObject obj)
        {
            if (obj != null)
            {
                mMemberObjects.Add(obj);

                return true;
            }

            return false;
        }

        public void ClearMembers()
        {
            mMemberObjects.Clear();
        }

        #endregion
    }

    [Persistable]
    public class SocialGroupDiscourageRegion : DynamicRegionBase
    {
        #region Members

        /// <summary>
        /// Keyed by Sim object id, so each Sim contributes at most one point; the indexer returns
        /// points in ascending id order.
        /// </summary>
        protected SortedList<ulong, Vector3> mPoints = new SortedList<ulong, Vector3>();

        #endregion

        #region Constructors

        public SocialGroupDiscourageRegion() { }
        #endregion
        #region Properties

        public override Vector3 this[int index] { get { return mPoints.Values[index]; } }

        public override bool IsSims
        {
            get { return true; }
        }
        public override int NumPoints { get { return mPoints.Count; } }

        #endregion

        #region Methods

        public override bool UpdateFootprint()
        {
            return UpdateFootprint(false, true);
        }

        /// <summary>
        /// Enable and Disable only add an existing slot to the world or remove it; neither creates
        /// nor destroys the slot.
        /// </summary>
        public void Enable()
        {
            if (mDynamicFootprint != null)
            {
                mDynamicFootprint.AddToWorld();
            }
        }

        public void Disable()
        {
            if (mDynamicFootprint != null)
            {
                mDynamicFootprint.RemoveFromWorld();
            }
        }

        public void AddMember(Sim member, Vector3 targetPosition)
        {
            // Sets or overwrites the Sim's point with the target position. The single-argument
            // overload keeps an existing point instead.
            mPoints[member.ObjectId.Value] = targetPosition;
        }

        public void AddMember(Sim member)
        {
            ulong objectId = member.ObjectId.Value;

            // Don't allow the same Sim to be added twice.
            if (mPoints.ContainsKey(objectId)) return;

            mPoints.Add(objectId, member.Position);
        }

        public void RemoveMember(Sim member)
        {
            mPoints.Remove(member.ObjectId.Value);
        }
        #endregion
    }

    [Persistable]
    public class DiscourageRegion : DynamicRegion
    {
        #region Constructors

        public DiscourageRegion() { }
        #endregion
        #region Methods

        public override bool UpdateFootprint()
        {
            return UpdateFootprint(false,true);
        }
        #endregion
    }

    [Persistable]
    public class ImpassableRegion : DynamicRegion
    {
        #region Constructors

        public ImpassableRegion() { }
        #endregion
        #region Methods

        public override bool UpdateFootprint()
        {
            // Same as DiscourageRegion except the footprint is registered as high impassable.
            return UpdateFootprint(true, true);
        }
        #endregion
    }
}

using System.Linq;
using Autodesk.Revit.DB;

namespace Concept
{
    static class PlaneExtensionMethods
    {
        /// <summary>
        /// Compute the signed distance from this plane
        /// to a given 3D point. The value returned
        /// is positive if the point lies above the
        /// plane, and negative if it is below.
        /// </summary>
        public static double SignedDistanceTo(
          this Plane plane,
          XYZ p)
        {
            // Since the plane normal is unit length, the dot product gives the distance in model
            // units, e.g. a point at z = 5 over a plane through the origin with normal (0,0,1)
            // gives 5.
            XYZ v = p - plane.Origin;

            return plane.Normal.DotProduct(v);
        }

        /// <summary>
        /// Project a 3D point onto this plane.
        /// </summary>
        public static XYZ ProjectOnto(
          this Plane plane,
          XYZ p)
        {
            double d = plane.SignedDistanceTo(p);

            // Moves the point back along the normal by its distance, e.g. (3,4,5) onto the XY
            // plane gives (3,4,0).
            XYZ q = p - d * plane.Normal;

            return q;
        }

        /// <summary>
        /// Return the parameters defining the
        /// grid corresponding to a point projected
        /// onto this plane. This is the 2D
        /// UV point at which the plane intersects
        /// a line through the 3D point and the
        /// normal of this plane.
        /// </summary>
        public static UV ProjectInto(
          this Plane plane,
          XYZ p)
        {
            // Project the 3D point onto the plane

            XYZ q = plane.ProjectOnto(p);

            // Determine UV values of projected point

            XYZ d = q - plane.Origin;

            // U is the XVec coordinate and V the YVec coordinate.
            double u = d.DotProduct(plane.XVec);
            double v = d.DotProduct(plane.YVec);

            return new UV(u, v);
        }
    }
}

using System.Linq;
using Microsoft.DirectX;
using melvania.DxExport;

namespace melvania.dx.DxMeshProvider
{
    /// <summary>
    /// This is a helper class thats useful for making a bounding box that is always alligned in model space.
    /// Treatment in World Space yet-to-be determined.
    /// </summary>
    public class BoundBoxAA
    {
        /// <summary>
        /// These 8 vertecies are the current positions for the Alligned box in World space.
        /// </summary>
        public Vector3[] Corners = new Vector3[8];
        /// <summary>
        /// These are the 6 current planes for the Alligned Box in World Space.
        /// </summary>
        public Plane[] Planes = new Plane[6];
        /// <summary>
        /// Starts as the all-zero matrix, not identity. Every constructor but the default one
        /// replaces it with identity.
        /// </summary>
        private Matrix m_WM = new Matrix();
        /// <summary>
        /// The 8 corners of the box in model space, before any Model to World matrix is applied.
        /// </summary>
        private Vector3[] m_ModelCorners = new Vector3[8];
        /// <summary>
        /// This uses a given Model to World matrix to project our bounding box. If identity matrix is used,
        /// then box will stay in camera space.
        /// NOTE: ignore read from this property.
        /// </summary>
        public Matrix WM
        {
            // Setting a value equal to the current one does nothing. Otherwise UpdateWM transforms
            // the model-space corners by the new matrix into Corners, so only the current matrix
            // is applied to the original box.
            set
            {
                if (m_WM != value)
                {
                    m_WM = value;
                    UpdateWM();
                }
            }
        }

        // the easiest way to make an AA bounding box--from Base of box
        // and three edges going away from it in model space.
        private void UpdateWM()
        {
            for (int i = 0; i < 8; i++)
                Corners[i] = Vector3.TransformCoordinate(m_ModelCorners[i], m_WM);

            // Same point order as CULLINFO's frustum planes, so Planes[y] lies in face y of
            // CullObject's face table. Changing the order breaks that pairing.
            Planes[0] = Plane.FromPoints(Corners[0], Corners[1], Corners[2]);
            Planes[1] = Plane.FromPoints(Corners[6], Corners[7], Corners[5]);
            Planes[2] = Plane.FromPoints(Corners[2], Corners[6], Corners[4]);
            Planes[3] = Plane.FromPoints(Corners[7], Corners[3], Corners[5]);
            Planes[4] = Plane.FromPoints(Corners[2], Corners[3], Corners[6]);
            Planes[5] = Plane.FromPoints(Corners[1], Corners[0], Corners[4]);
            // C and R always follow the transformed corners.
            ComputeSphereParams();
        }
        /// <summary>
        /// Height, Width and Depth are the lengths of the edges from corner 0 to corners 2, 1 and
        /// 4, so they stay meaningful for a rotated box. Q multiplies the three.
        /// </summary>
        public float Height
        {
            get { return (Corners[2] - Corners[0]).Length(); }
        }
        public float Width
        {
            get { return (Corners[1] - Corners[0]).Length(); }
        }
        public float Depth
        {
            get { return (Corners[4] - Corners[0]).Length(); }
        }
        /// <summary>
        /// This property returns the Volume contained by box.
        /// Useful for storing in BSP tree.
        /// </summary>
        public float Q
        {
            get
            {
                return Height * Width * Depth;
            }
        }
        /// <summary>
        /// Leaves m_WM at the zero matrix.
        /// </summary>
        public BoundBoxAA()
        {
            for (int i = 0; i < Corners.Length; i++)
                Corners[i] = new Vector3();
            for (int x = 0; x < Planes.Length; x++)
                Planes[x] = new Plane();
            C = new Vector3();
            R = 0.0f;
        }
        public BoundBoxAA(Vector3 basept, Vector3 side1, Vector3 side2, Vector3 side3)
        {
            FromCommonBox(basept, side1, side2, side3);
        }
        /// <summary>
        /// This routine makes the discovery of the box simple.
        /// </summary>
        /// <param name="basept">Typically the starting point, this is the origin of the box.</param>
        /// <param name="side1">From this point along X is where the first face of the box emits.</param>
        /// <param name="side2">From this point along Y makes the 2nd face.</param>
        /// <param name="side3">From this point along Z makes the third face.</param>
        public void FromCommonBox(Vector3 basept, Vector3 side1, Vector3 side2, Vector3 side3)
        {
            // Derived corners take X from side1, Y from side2 and Z from side3 (basept for Z on
            // the near face), so each side should differ from basept only along its own axis.
            // Example: basept (0,0,0), side1 (2,0,0), side2 (0,3,0), side3 (0,0,4) gives corner 7
            // at (2,3,4).
            Corners[0] = basept;
            Corners[1] = side1;
            Corners[2] = side2;
            Corners[3] = new Vector3(side1.X, side2.Y, basept.Z);
            Corners[4] = side3;
            Corners[5] = new Vector3(side1.X, side1.Y, side3.Z);
            Corners[6] = new Vector3(side2.X, side2.Y, side3.Z);
            Corners[7] = new Vector3(side1.X, side2.Y, side3.Z);
            Corners.CopyTo(m_ModelCorners, 0);
            m_WM = Matrix.Identity;
            UpdateWM();
        }
        /// <summary>
        /// this int array constructor is for Intercept,
        /// So that we can link to the native C++ code, which will int cover to float as needed.
        /// </summary>
        /// <param name="inival"></param>
        public BoundBoxAA(int[] inival)
        {
            // inival[0] picks the layout of the ints after it: 0 is centre x, y, z and radius; 1
            // is left, right, down, up, near, far; 2 is four points of three ints each. Any other
            // value sets nothing, leaving zero corners, default planes and the zero matrix.
            switch (inival[0])
            {
                case 0:
                    FromSphere(inival, 1);
                    break;
                case 1:
                    FromAllignedBox(inival, 1);
                    break;
                case 2:
                    FromCommonBox(inival, 1);
                    break;
            }
        }

        private void FromSphere(int[] inival, int start)
        {
            float xv = inival[start];
            float yv = inival[start + 1];
            float zv = inival[start + 2];
            // R holds the given radius only until UpdateWM, when ComputeSphereParams sets it to
            // half the box diagonal, R times the square root of 3. Example: centre (1,2,3) and
            // radius 2 give corners (-1,0,1) to (3,4,5) and a final R of about 3.46.
            R = inival[start + 3];
            C = new Vector3(xv, yv, zv);
            Corners[0] = new Vector3(xv - R, yv - R, zv - R);
            Corners[1] = new Vector3(xv + R, yv - R, zv - R);
            Corners[2] = new Vector3(xv - R, yv + R, zv - R);
            Corners[3] = new Vector3(xv + R, yv + R, zv - R);
            Corners[4] = new Vector3(xv - R, yv - R, zv + R);
            Corners[5] = new Vector3(xv + R, yv - R, zv + R);
            Corners[6] = new Vector3(xv - R, yv + R, zv + R);
            Corners[7] = new Vector3(xv + R, yv + R, zv + R);
            Corners.CopyTo(m_ModelCorners, 0);
            m_WM = Matrix.Identity;
            UpdateWM();
        }

        private void FromAllignedBox(int[] inival, int start)
        {
            float left = inival[start];
            float right = inival[start + 1];
            float down = inival[start + 2];
            float up = inival[start + 3];
            float near = inival[start + 4];
            float far = inival[start + 5];

            Corners[0] = new Vector3(left, down, near);
            Corners[1] = new Vector3(right, down, near);
            Corners[2] = new Vector3(left, up, near);
            Corners[3] = new Vector3(right, up, near);
            Corners[4] = new Vector3(left, down, far);
            Corners[5] = new Vector3(right, down, far);
            Corners[6] = new Vector3(left, up, far);
            Corners[7] = new Vector3(right, up, far);
            Corners.CopyTo(m_ModelCorners, 0);
            m_WM = Matrix.Identity;
            UpdateWM();

        }

        private void FromCommonBox(int[] inival, int start)
        {
            FromCommonBox(new Vector3(inival[start], inival[start + 1], inival[start + 2]),
                new Vector3(inival[start + 3], inival[start + 4], inival[start + 5]),
                new Vector3(inival[start + 6], inival[start + 7], inival[start + 8]),
                new Vector3(inival[start + 9], inival[start + 10], inival[start + 11]));
        }

        private void ComputeSphereParams()
        {
            // The sphere through corners 0 and 7 encloses the box. Example: a box from (0,0,0) to
            // (2,2,2) gives C (1,1,1) and R about 1.73.
            C = Vector3.Scale(Corners[7] + Corners[0], 0.5f);
            R = (Corners[7] - Corners[0]).Length() / 2.0f;
        }
        public float R;
        public Vector3 C;
    }
}

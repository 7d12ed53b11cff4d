using System;
using System.Linq;
using melvania.DxExport;
using Microsoft.DirectX;

namespace melvania.dx.DxMeshProvider
{
    /// <summary>
    /// This is the main culling class that implements all of the culling functionality
    /// </summary>
    public class CULLINFO : melvania.DxExport.ITestPoint
    {
        /// <summary>
        /// Corner i uses bit 0 for left/right, bit 1 for bottom/top and bit 2 for near/far, so
        /// index 0 is near bottom-left and 7 is far top-right. CullObject's edge and face tables
        /// rely on this layout.
        /// </summary>
        public Vector3[] vecFrustum = new Vector3[8];
        /// <summary>
        /// Order is near, far, left, right, top, bottom. A point whose plane expression is greater
        /// than zero counts as outside, so the winding of the three points passed to
        /// Plane.FromPoints in Update decides which side that is. Swapping two of them flips the
        /// test.
        /// </summary>
        public Plane[] planeFrustum = new Plane[6];
        bool bUseWM;
        bool bClearIn;
        private Matrix m_wm = Matrix.Identity;
        public CULLINFO()
        { }
        /// <summary>
        /// The constructor for our class takes a world transform matrix for our entire class.
        /// </summary>
        /// <param name="_wm">World transform for the entire class. Set to Matrix.Identity if not used</param>
        /// <param name="_bClearIn">Selects the result PointInside gives for points inside and outside.</param>
        public CULLINFO(Matrix _wm, bool _bClearIn)
        {
            bClearIn = _bClearIn;
            m_wm = _wm;
            // Only a non-identity matrix is kept, and it is stored inverted, so Update can map the
            // frustum corners into the space of that world transform. Only the rectangle overload
            // of Update applies it.
            bUseWM = (m_wm != Matrix.Identity);
            if (bUseWM)
                m_wm.Invert();
        }
        /// <summary>
        /// This percise check should be done after the bounding box has been tested to be inside or intersecting. 
        /// This routine is useful if you want to see if a certain point is inside of your frustum.
        /// </summary>
        /// <param name="Pt">Input the point you want to test.</param>
        /// <returns></returns>
        public bool PointInside(FPoint Pt)
        {
            // A point exactly on a plane (distance 0) counts as inside. With bClearIn false, as
            // the default constructor leaves it, an inside point returns true. With bClearIn true
            // the result is reversed.
            for (int v = 0; v < 6; v++)
            {
                float l = (planeFrustum[v].A * Pt.X + planeFrustum[v].B * Pt.Y + planeFrustum[v].C * Pt.Z + planeFrustum[v].D);
                if (l > 0) // then this plane is behind the frustum
                {
                    return bClearIn;
                }
            }
            return !bClearIn;
        }

        ///
        /// Tests if an edge described by 2 points, pEdges[2], intersects with a face defined by
        /// 4 points pFace[4] with a normal pPlane.Normal and a distance pPlane.D from the origin.
        /// The local pfIntersection holds the exact point of intersection between the
        /// edge and a face (like an impact point in ray tracing.)
        private bool EdgeIntersectsFace(Vector3[] pEdges, Vector3[] pFacePoints, Plane pPlane)
        {

            float e = (pPlane.A * pEdges[0].X + pPlane.B * pEdges[0].Y + pPlane.C * pEdges[0].Z + pPlane.D);
            float e2 = (pPlane.A * pEdges[1].X + pPlane.B * pEdges[1].Y + pPlane.C * pEdges[1].Z + pPlane.D);
            // The edge is skipped only when both ends lie strictly on the same side. An end lying
            // on the plane still goes on to the intersection test.
            if (((e > 0) && (e2 > 0)) || ((e < 0) && (e2 < 0)))
            {
                return false;
            }

            Vector3 pfIntersection = Plane.IntersectLine(pPlane, pEdges[0], pEdges[1]);

            // A zero vector from IntersectLine is read as no intersection.
            if (Vector3.Empty == pfIntersection)
            {
                return false;
            }

            // we need to figure out where to slice the intersected edge in half along
            // an axis so we can make just a 2d test.
            float abs_a = Math.Abs(pPlane.A);
            float abs_b = Math.Abs(pPlane.B);
            float abs_c = Math.Abs(pPlane.C);

            Vector2[] p2DPs = new Vector2[4];
            Vector2 p2DIntersect = new Vector2();

            // Drop the axis where the plane normal is largest and test in the other two, so the
            // face keeps its largest projected area. Example: normal (0, 0, 1) keeps X and Y. When
            // the two largest components tie, the else branch drops Z.
            if ((abs_a > abs_b) && (abs_a > abs_c))
            {
                for (int p = 0; p < 4; p++)
                {
                    p2DPs[p] = new Vector2(pFacePoints[p].Y, pFacePoints[p].Z);
                }
                p2DIntersect.X = pfIntersection.Y;
                p2DIntersect.Y = pfIntersection.Z;
            }
            else if ((abs_b > abs_a) && (abs_b > abs_c))
            {
                for (int p = 0; p < 4; p++)
                {
                    p2DPs[p] = new Vector2(pFacePoints[p].X, pFacePoints[p].Z);
                }
                p2DIntersect.X = pfIntersection.X;
                p2DIntersect.Y = pfIntersection.Z;
            }
            else
            {
                for (int p = 0; p < 4; p++)
                {
                    p2DPs[p] = new Vector2(pFacePoints[p].X, pFacePoints[p].Y);
                }
                p2DIntersect.X = pfIntersection.X;
                p2DIntersect.Y = pfIntersection.Y;
            }

            // find the orientation of the cross product of the 1st two points
            float x1 = p2DPs[0].X, y1 = p2DPs[0].Y;
            float x2 = p2DPs[1].X, y2 = p2DPs[1].Y;
            float x3 = p2DPs[2].X, y3 = p2DPs[2].Y;
            bool isNegative = false;

            // This is twice the signed area of the triangle formed by the first three face points.
            // Its sign gives the winding of the face in the 2D projection, and a zero area leaves
            // isNegative false.
            if ((x2 * y3 - y2 * x3 - x1 * y3 + y1 * x3 + x1 * y2 - y1 * x2) < 0)
                isNegative = true;

            x3 = p2DIntersect.X;
            y3 = p2DIntersect.Y;

            for (int pp = 0; pp < 4; pp++)
            {
                x1 = p2DPs[pp].X;
                y1 = p2DPs[pp].Y;

                if (pp < 3)
                {
                    x2 = p2DPs[pp + 1].X;
                    y2 = p2DPs[pp + 1].Y;
                }
                else
                {
                    x2 = p2DPs[0].X;
                    y2 = p2DPs[0].Y;
                }

                // The intersection is inside the quad only if it lies on the same side of all four
                // edges, with the last edge wrapping from point 3 back to 0. The face is assumed
                // convex.
                if (((x2 * y3 - y2 * x3 - x1 * y3 + y1 * x3 + x1 * y2 - y1 * x2) > 0.0) == isNegative)
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Adjusts the projection matrix in real time. If you have your own view and projection matricies, use this for efficiency.
        /// </summary>
        /// <param name="pMatView">View matrix (right handed will work for now--but don't quote us on that.)</param>
        /// <param name="pMatProj">Projection matrix</param>
        /// <param name="r">Screen rectangle</param>
        /// <param name="w">Width</param>
        /// <param name="h">Height</param>
        public void Update(Matrix pMatView, Matrix pMatProj, System.Drawing.Rectangle r, int w, int h)
        {
            // Row vectors, so view comes before projection. The inverse takes clip-space points
            // back to world space.
            Matrix matViewProjInv = pMatView * pMatProj;
            matViewProjInv.Invert();
            float _i, _j, _k, _l;
            // Map the pixel rectangle to normalized device coordinates, flipping Y because screen
            // rows grow downward. Example: w = 800, Left = 200, Right = 600 gives -0.5 and 0.5; h
            // = 600, Bottom = 450, Top = 150 gives -0.5 and 0.5. This is float division, so a w or
            // h of zero gives infinity or NaN instead of an exception.
            _i = (2.0f * r.Left / w) - 1.0f;
            _j = (2.0f * r.Right / w) - 1.0f;
            _k = (2.0f * (h - r.Bottom) / h) - 1.0f;
            _l = (2.0f * (h - r.Top) / h) - 1.0f;

            // Depth 0 and 1 are the near and far limits of the Direct3D clip volume.
            vecFrustum[0] = new Vector3(_i, _k, 0.0f);
            vecFrustum[1] = new Vector3(_j, _k, 0.0f);
            vecFrustum[2] = new Vector3(_i, _l, 0.0f);
            vecFrustum[3] = new Vector3(_j, _l, 0.0f);
            vecFrustum[4] = new Vector3(_i, _k, 1.0f);
            vecFrustum[5] = new Vector3(_j, _k, 1.0f);
            vecFrustum[6] = new Vector3(_i, _l, 1.0f);
            vecFrustum[7] = new Vector3(_j, _l, 1.0f);

            for (int _m = 0; _m < 8; _m++)
            {
                // TransformCoordinate divides by w, which undoes the perspective divide for these
                // corners.
                vecFrustum[_m].TransformCoordinate(matViewProjInv);
                if (bUseWM)
                    vecFrustum[_m].TransformCoordinate(m_wm);
            }

            planeFrustum[0] = Plane.FromPoints(vecFrustum[0], vecFrustum[1], vecFrustum[2]);
            planeFrustum[1] = Plane.FromPoints(vecFrustum[6], vecFrustum[7], vecFrustum[5]);
            planeFrustum[2] = Plane.FromPoints(vecFrustum[2], vecFrustum[6], vecFrustum[4]);
            planeFrustum[3] = Plane.FromPoints(vecFrustum[7], vecFrustum[3], vecFrustum[5]);
            planeFrustum[4] = Plane.FromPoints(vecFrustum[2], vecFrustum[3], vecFrustum[6]);
            planeFrustum[5] = Plane.FromPoints(vecFrustum[1], vecFrustum[0], vecFrustum[4]);
        }

        /// <summary>
        /// Alternate function. Builds the frustum for the whole screen.
        /// </summary>
        /// <param name="pMatView">View matrix (right handed)</param>
        /// <param name="pMatProj">Projection matrix</param>
        public void Update(Matrix pMatView, Matrix pMatProj)
        {
            // Same as the rectangle overload with the rectangle covering the whole screen, but the
            // matrix from the constructor is not applied here.
            Matrix matViewProjInv = pMatView * pMatProj;
            matViewProjInv.Invert();

            vecFrustum[0] = new Vector3(-1.0f, -1.0f, 0.0f);
            vecFrustum[1] = new Vector3(1.0f, -1.0f, 0.0f);
            vecFrustum[2] = new Vector3(-1.0f, 1.0f, 0.0f);
            vecFrustum[3] = new Vector3(1.0f, 1.0f, 0.0f);
            vecFrustum[4] = new Vector3(-1.0f, -1.0f, 1.0f);
            vecFrustum[5] = new Vector3(1.0f, -1.0f, 1.0f);
            vecFrustum[6] = new Vector3(-1.0f, 1.0f, 1.0f);
            vecFrustum[7] = new Vector3(1.0f, 1.0f, 1.0f);

            for (int i = 0; i < 8; i++)
            {
                vecFrustum[i].TransformCoordinate(matViewProjInv);
            }

            // Must keep the same order and point windings as the other overload.
            planeFrustum[0] = Plane.FromPoints(vecFrustum[0], vecFrustum[1], vecFrustum[2]);
            planeFrustum[1] = Plane.FromPoints(vecFrustum[6], vecFrustum[7], vecFrustum[5]);
            planeFrustum[2] = Plane.FromPoints(vecFrustum[2], vecFrustum[6], vecFrustum[4]);
            planeFrustum[3] = Plane.FromPoints(vecFrustum[7], vecFrustum[3], vecFrustum[5]);
            planeFrustum[4] = Plane.FromPoints(vecFrustum[2], vecFrustum[3], vecFrustum[6]);
            planeFrustum[5] = Plane.FromPoints(vecFrustum[1], vecFrustum[0], vecFrustum[4]);
        }

        /// <summary>
        /// Perform the percise object culling check. 
        /// This method first checks to see if any point is inside (returns CULLINSIDE), 
        /// all outside one plane (CULLOUTSIDE),  or
        /// partially within the frustum (CULLINSIDESTRONG).
        /// </summary>
        /// <param name="pVecBounds"></param>
        /// <param name="pPlaneBounds"></param>
        /// <returns></returns>
        public CULLRESULT CullObject(Vector3[] pVecBounds, Plane[] pPlaneBounds)
        {
            // first test
            int[] outside = new int[8];

            // Each corner gets a six-bit mask, with bit i set when the corner is outside plane i.
            // Any corner with an empty mask returns CULLINSIDE at once. If all eight masks share a
            // bit, every corner is beyond that same plane and the box is CULLOUTSIDE; for example,
            // masks 0b0100 and 0b0110 share bit 2.
            for (int count = 0; count < 8; count++)
            {
                outside[count] = 0;
                // is the point outside?
                for (int i = 0; i < 6; i++)
                {
                    float l = (planeFrustum[i].A * pVecBounds[count].X + planeFrustum[i].B * pVecBounds[count].Y +
                        planeFrustum[i].C * pVecBounds[count].Z + planeFrustum[i].D);
                    if (l > 0)
                        outside[count] = outside[count] | (1 << i);
                }
                if (outside[count] == 0)
                {
                    // then this point is inside the frustum, the object hasn't been clipped yet.
                    return CULLRESULT.CULLINSIDE;
                }
            }

            // second test, box clipped by a plane?
            // if the objects verts are outside the planes but still some part of them
            // pass through the frustum
            if ((outside[0] & outside[1] & outside[2] & outside[3] & outside[4] & outside[5] & outside[6] & outside[7]) != 0)
                return CULLRESULT.CULLOUTSIDE;

            // third test, need an edge vs. face intersection test
            // when the planes dont share a vert with the points of the rectangle.
            // this test is only done when we are able to clip an object between
            // the planes of the frustum

            Vector3[,] pEdges = {
										{vecFrustum[0], vecFrustum[1]},
										{vecFrustum[2], vecFrustum[3]},
										{vecFrustum[0], vecFrustum[2]},
										{vecFrustum[1], vecFrustum[3]},
										{vecFrustum[4], vecFrustum[5]},
										{vecFrustum[6], vecFrustum[7]},
										{vecFrustum[4], vecFrustum[6]},
										{vecFrustum[5], vecFrustum[7]},
										{vecFrustum[0], vecFrustum[4]},
										{vecFrustum[2], vecFrustum[6]},
										{vecFrustum[1], vecFrustum[5]},
										{vecFrustum[3], vecFrustum[7]}
								};

            // Row y is the box face lying in pPlaneBounds[y]. The rows follow BoundBoxAA's corner
            // and plane order, so pVecBounds and pPlaneBounds must use that layout.
            Vector3[,] pFacePoints = {
										{pVecBounds[0], pVecBounds[2], pVecBounds[3], pVecBounds[1]},
										{pVecBounds[4], pVecBounds[5], pVecBounds[7], pVecBounds[6]},
										{pVecBounds[0], pVecBounds[4], pVecBounds[6], pVecBounds[2]},
										{pVecBounds[1], pVecBounds[3], pVecBounds[7], pVecBounds[5]},
										{pVecBounds[2], pVecBounds[6], pVecBounds[7], pVecBounds[3]},
										{pVecBounds[0], pVecBounds[4], pVecBounds[5], pVecBounds[1]}
									};

            Vector3[] _edges = new Vector3[2];
            Vector3[] _facepoints = new Vector3[4];

            // Any of the 12 frustum edges crossing a box face means partial overlap.
            for (int z = 0; z < 12; z++)
            {
                _edges[0] = pEdges[z, 0];
                _edges[1] = pEdges[z, 1];
                for (int y = 0; y < 6; y++)
                {
                    _facepoints[0] = pFacePoints[y, 0];
                    _facepoints[1] = pFacePoints[y, 1];
                    _facepoints[2] = pFacePoints[y, 2];
                    _facepoints[3] = pFacePoints[y, 3];
                    if (EdgeIntersectsFace(_edges, _facepoints, pPlaneBounds[y]))
                        return CULLRESULT.CULLINSIDESTRONG;
                }
            }

            // fourth test, need a edge(of frustum) vs face intersection test
            // this must be done when the edges of the frustum cut the object in half
            // down the middle, so that no planes touch
            Vector3[,] pEdgesn = {
										{pVecBounds[0], pVecBounds[1]},
										{pVecBounds[2], pVecBounds[3]},
										{pVecBounds[0], pVecBounds[2]},
										{pVecBounds[1], pVecBounds[3]},
										{pVecBounds[4], pVecBounds[5]},
										{pVecBounds[6], pVecBounds[7]},
										{pVecBounds[4], pVecBounds[6]},
										{pVecBounds[5], pVecBounds[7]},
										{pVecBounds[0], pVecBounds[4]},
										{pVecBounds[2], pVecBounds[6]},
										{pVecBounds[1], pVecBounds[5]},
										{pVecBounds[3], pVecBounds[7]}
								};

            Vector3[,] pFacePointsn = {
										{vecFrustum[0], vecFrustum[2], vecFrustum[3], vecFrustum[1]},
										{vecFrustum[4], vecFrustum[5], vecFrustum[7], vecFrustum[6]},
										{vecFrustum[0], vecFrustum[4], vecFrustum[6], vecFrustum[2]},
										{vecFrustum[1], vecFrustum[3], vecFrustum[7], vecFrustum[5]},
										{vecFrustum[2], vecFrustum[6], vecFrustum[7], vecFrustum[3]},
										{vecFrustum[0], vecFrustum[4], vecFrustum[5], vecFrustum[1]}
								};

            // Box edges against frustum faces catch a box that pierces the frustum without any
            // frustum edge touching it. Frustum face y pairs with planeFrustum[y].
            for (int z = 0; z < 12; z++)
            {
                _edges[0] = pEdgesn[z, 0];
                _edges[1] = pEdgesn[z, 1];
                for (int y = 0; y < 6; y++)
                {
                    _facepoints[0] = pFacePointsn[y, 0];
                    _facepoints[1] = pFacePointsn[y, 1];
                    _facepoints[2] = pFacePointsn[y, 2];
                    _facepoints[3] = pFacePointsn[y, 3];
                    if (EdgeIntersectsFace(_edges, _facepoints, planeFrustum[y]))
                        return CULLRESULT.CULLINSIDESTRONG;
                }
            }


            // With no corner inside and no edge crossing, the frustum is either wholly inside the
            // box or apart from it, and frustum corner 0 decides which. A negative distance to any
            // box plane returns CULLOUTSIDE.
            for (int p = 0; p < 6; p++)
            {
                float odp = (pPlaneBounds[p].A * vecFrustum[0].X + pPlaneBounds[p].B * vecFrustum[0].Y +
                                         pPlaneBounds[p].C * vecFrustum[0].Z + pPlaneBounds[p].D);
                if (odp < 0)
                    return CULLRESULT.CULLOUTSIDE;
            }

            return CULLRESULT.CULLINSIDESTRONG;
        }
    }
}

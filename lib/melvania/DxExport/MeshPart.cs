/*
 * One mesh piece: vertices, faces, optional normals, vertex colors and texture, plus counts NV and
 * NF.
 */
using norlania.lib.math;
using norlania.lib.math.geom;
using System.Collections;

namespace melvania.DxExport
{
    public class MeshPart {
        public MemFPT V;
        public int NV;
        public MemIF F;
        public int NF;
        public TexturePart Tex;
        public MemFPT Norm;
        public MemI VC;
        public BitArray ActiveNorm;
    }
}

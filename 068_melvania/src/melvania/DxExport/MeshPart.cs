/*
 * Plain holder for one mesh part: vertex and face arrays with counts, texture, normals, vertex
 * colours and normal flags.
 */
using norlania.lib.math;
using norlania.lib.math.geom;
using System.Collections;


namespace melvania.DxExport
{
    public class MeshPart
    {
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

// Stand-in for Managed DirectX 1.1 Direct3D: the vertex layouts the project uses, with their byte
// sizes (the code picks the type by the size of a mesh's vertices).
using System.Runtime.InteropServices;

namespace Microsoft.DirectX.Direct3D
{
    /// <summary>
    /// Vertex layouts of sequential four-byte fields, so a struct's size is four times its field
    /// count: PositionColored is 16 bytes, PositionNormalTextured 32.
    /// </summary>
    public struct CustomVertex
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct PositionOnly
        {
            public float X, Y, Z;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct PositionColored
        {
            public float X, Y, Z;
            public int Color;
            public const VertexFormats Format = VertexFormats.Position | VertexFormats.Diffuse;
            public static int StrideSize { get { return 16; } }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct PositionTextured
        {
            public float X, Y, Z, Tu, Tv;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct PositionNormal
        {
            public float X, Y, Z, Nx, Ny, Nz;
            public const VertexFormats Format = VertexFormats.Position | VertexFormats.Normal;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct PositionNormalColored
        {
            public float X, Y, Z, Nx, Ny, Nz;
            public int Color;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct PositionNormalTextured
        {
            public float X, Y, Z, Nx, Ny, Nz, Tu, Tv;
        }
    }
}

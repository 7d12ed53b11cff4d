// Stand-in for Managed DirectX 1.1 Direct3D (Microsoft.DirectX.Direct3D.dll and its D3DX part),
// which cannot be had: the enumerations the project uses, with Direct3D's values.
using System;

namespace Microsoft.DirectX.Direct3D
{
    public enum PrimitiveType { PointList = 1, LineList = 2, LineStrip = 3, TriangleList = 4 }

    [Flags] public enum LockFlags { None = 0, ReadOnly = 0x10, NoSystemLock = 0x800, Discard = 0x2000 }

    public enum Pool { Default = 0, Managed = 1, SystemMemory = 2 }

    [Flags] public enum Usage { None = 0, RenderTarget = 0x1, WriteOnly = 0x8, Points = 0x40 }

    [Flags] public enum VertexFormats { None = 0, Position = 0x002, Normal = 0x010, Diffuse = 0x040, Texture1 = 0x100 }

    public enum Compare { Never = 1, Less = 2, Equal = 3, LessEqual = 4, Greater = 5, NotEqual = 6, GreaterEqual = 7, Always = 8 }

    [Flags] public enum Filter { None = 1, Point = 2, Linear = 3, Triangle = 4, Dither = 0x80000 }

    [Flags] public enum ShaderFlags { None = 0 }

    [Flags] public enum MeshFlags { SystemMemory = 0x110, Managed = 0x220 }

    [Flags] public enum DrawTextFormat { Left = 0, Center = 0x1, VerticalCenter = 0x4 }

    [Flags] public enum FX { None = 0 }

    /// <summary>Surface formats; only numbers pass through the code (X8R8G8B8 = 22).</summary>
    public enum Format { Unknown = 0, X8R8G8B8 = 22 }
}

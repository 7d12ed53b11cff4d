// Stand-in for Managed DirectX 1.1 Direct3D: a device that draws nothing. It keeps the state the
// project sets and reads back (transforms, render states, material, viewport), reports vertex
// shader 1.1, and holds surfaces and textures as plain memory.
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.DirectX;

namespace Microsoft.DirectX.Direct3D
{
    public class Transforms
    {
        public Matrix World = Matrix.Identity;
        public Matrix View = Matrix.Identity;
        public Matrix Projection = Matrix.Identity;
    }

    public class RenderStates
    {
        /// <summary>
        /// Starts false in this stub, whereas Direct3D enables lighting by default.
        /// </summary>
        public bool Lighting;
        public float PointSize = 1;
        public float PointScaleA = 1, PointScaleB, PointScaleC;
        public bool PointScaleEnable;
        public Compare ZBufferFunction = Compare.LessEqual;
    }

    public class Caps
    {
        /// <summary>
        /// Fixed values in this stub; Direct3D reports the hardware's own limits.
        /// </summary>
        public Version VertexShaderVersion { get { return new Version(1, 1); } }
        public int MaxTextureWidth { get { return 4096; } }
        public int MaxTextureHeight { get { return 4096; } }
    }

    public struct DisplayMode
    {
        public Format Format;
    }

    public struct Viewport
    {
        public int X, Y, Width, Height;
        public float MinZ, MaxZ;
    }

    public struct Material
    {
        public Color Diffuse;
        public Color Ambient;
    }

    public class Device : IDisposable
    {
        private readonly Transforms m_transforms = new Transforms();
        private readonly RenderStates m_states = new RenderStates();
        private readonly Caps m_caps = new Caps();

        /// <summary>A device drawing into the window (nothing is drawn).</summary>
        public Device(Control renderWindow)
        {
            Viewport vp = new Viewport();
            vp.Width = renderWindow.ClientSize.Width;
            vp.Height = renderWindow.ClientSize.Height;
            vp.MaxZ = 1;
            Viewport = vp;
            DisplayMode dm;
            dm.Format = Format.X8R8G8B8;
            DisplayMode = dm;
        }

        public Transforms Transform { get { return m_transforms; } }
        public RenderStates RenderState { get { return m_states; } }
        public Caps DeviceCaps { get { return m_caps; } }
        public DisplayMode DisplayMode;
        public Viewport Viewport;
        public Material Material;
        public VertexFormats VertexFormat;

        public void SetStreamSource(int streamNumber, VertexBuffer streamData, int offsetInBytes) { }
        /// <summary>
        /// Draws nothing in this stub, and the stream source set before is not kept.
        /// </summary>
        public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount) { }

        public Surface CreateOffscreenPlainSurface(int width, int height, Format format, Pool pool)
        {
            return new Surface(width, height);
        }

        /// <summary>
        /// Copies no pixels in this stub, unlike Direct3D, which copies the source surface into the
        /// destination.
        /// </summary>
        public void UpdateSurface(Surface sourceSurface, Surface destinationSurface) { }
        public void UpdateSurface(Surface sourceSurface, Rectangle sourceRect, Surface destinationSurface) { }

        public void Dispose() { }
    }

    public struct SurfaceDescription
    {
        public int Width, Height;
    }

    /// <summary>A 32-bit surface in memory.</summary>
    public class Surface : IDisposable
    {
        private readonly byte[] m_data;
        private readonly SurfaceDescription m_desc;

        internal Surface(int width, int height)
        {
            m_desc.Width = width;
            m_desc.Height = height;
            m_data = new byte[width * height * 4];
        }

        public SurfaceDescription Description { get { return m_desc; } }

        public GraphicsStream LockRectangle(LockFlags flags, out int pitch)
        {
            pitch = m_desc.Width * 4;
            return new GraphicsStream(m_data);
        }

        /// <summary>
        /// Hands back the raw byte array whatever typeLock says, whereas Direct3D returns an array
        /// of the requested type.
        /// </summary>
        public Array LockRectangle(Type typeLock, LockFlags flags, params int[] ranks) { return m_data; }

        public void UnlockRectangle() { }

        public void Dispose() { }
    }

    /// <summary>The memory of a locked surface.</summary>
    public class GraphicsStream : MemoryStream
    {
        internal GraphicsStream(byte[] data) : base(data) { }
    }

    public class BaseTexture : IDisposable
    {
        public void Dispose() { }
    }

    public class Texture : BaseTexture
    {
        private readonly Surface m_level;

        public Texture(Device device, int width, int height, int numLevels, Usage usage, Format format, Pool pool)
        {
            m_level = new Surface(width, height);
        }

        public Surface GetSurfaceLevel(int level) { return m_level; }
    }

    public struct ImageInformation
    {
        public int Width, Height;
    }

    public sealed class TextureLoader
    {
        public static ImageInformation ImageInformationFromFile(string srcFile)
        {
            using (Image img = Image.FromFile(srcFile))
            {
                ImageInformation ii;
                ii.Width = img.Width;
                ii.Height = img.Height;
                return ii;
            }
        }
    }

    /// <summary>Loading an image into a surface only draws: nothing is loaded.</summary>
    public sealed class SurfaceLoader
    {
        public static void FromFile(Surface surface, string srcFile, Filter filter, int colorKey) { }
        public static void FromFile(Surface surface, Rectangle destRect, string srcFile, Rectangle srcRect, Filter filter, int colorKey) { }
    }

    public class Include { }
    public class EffectPool { }

    /// <summary>A shader effect: keeps nothing, draws in one pass.</summary>
    public class Effect : IDisposable
    {
        public static Effect FromStream(Device device, Stream stream, Include includeFile, ShaderFlags flags, EffectPool pool)
        {
            return new Effect();
        }

        public void SetValue(string parameter, Matrix value) { }
        public void SetValue(string parameter, float value) { }
        public void SetValue(string parameter, Vector4 value) { }
        public void SetValue(string parameter, BaseTexture value) { }
        /// <summary>
        /// Always one pass here; Direct3D returns the pass count of the current technique.
        /// </summary>
        public int Begin(FX flags) { return 1; }
        public void BeginPass(int pass) { }
        public void EndPass() { }
        public void End() { }
        public void Dispose() { }
    }

    public class Sprite { }

    public class Font : IDisposable
    {
        public Font(Device device, System.Drawing.Font font) { }
        public int DrawText(Sprite sprite, string text, Rectangle rect, DrawTextFormat format, Color color) { return 0; }
        public void Dispose() { }
    }

    public class Line : IDisposable
    {
        public Line(Device device) { }
        public void Begin() { }
        public void DrawTransform(Vector3[] vertexList, Matrix transform, Color color) { }
        public void End() { }
        /// <summary>gLine frees its line after each frame; the stand-in holds nothing to free.</summary>
        public void Dispose() { }
    }

    public sealed class Geometry
    {
        /// <summary>Whether the ray meets the sphere.</summary>
        public static bool SphereBoundProbe(Vector3 center, float radius, Vector3 rayPosition, Vector3 rayDirection)
        {
            Vector3 d = rayPosition - center;
            float a = Vector3.Dot(rayDirection, rayDirection), b = Vector3.Dot(d, rayDirection), c = Vector3.Dot(d, d) - radius * radius;
            return b * b - a * c > 0;
        }
    }

    /// <summary>Only its type is used (the location of the Direct3D library).</summary>
    public sealed class D3DX { }
}

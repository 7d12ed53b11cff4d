using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using norlania.lib.math.geom;

namespace melvania.dx.DxControl
{
	// The contracts and small classes of the 3D view (written from their callers).

	/// <summary>How the mouse moves the camera: walk through the scene, examine it from outside,
	/// or look around from the scan centre (spherical).</summary>
	public enum EMode { Undef, ModeWalk, ModeExamine, ModeSpherical }

	/// <summary>What a mouse drag acts on.</summary>
	public enum ETarget { TargetNone, TargetPoint, TargetPointNRotate, TargetMesh, TargetGrip, TargetCamera, TargetPOV }

	public enum EAction { ActionXMove, ActionYMove, ActionZMove, ActionXRotate, ActionYRotate, ActionZRotate, ActionZoom, ActionPan }

	public enum ECameraPosition { PositionNear, PositionFar, PositionLeft, PositionRight, PositionUp, PositionDown }

	/// <summary>How surfaces are drawn.</summary>
	public enum FillMode { POINT = 1, WIREFRAME = 2, SOLID = 3 }

	public enum ProjectionType { Perspective, Orthogonal }

	/// <summary>Which faces are culled: clockwise or counter-clockwise ones.</summary>
	public enum BFCullMode { CW, CCW }

	/// <summary>Size of drawn points: in screen pixels or in scene units.</summary>
	public enum EPointScaleMode { Pixels, Points }

	public enum VertexProcessingType { Software, Mixed, Hardware, PureHardware }

	/// <summary>Units of shown coordinates.</summary>
	public enum UNITS { AUTO, UM, MM, M, IN, FT }

	/// <summary>The grips of a box: none or the one on a face.</summary>
	public enum GripType { none, left, right, top, bottom, front, back }

	/// <summary>A mesh vertex as S3DirectX.Create3DMesh lays it out: position, normal, colour.</summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
	public struct MYVERTEX
	{
		public Vector3 p;
		public Vector3 n;
		public int dc;
		public const VertexFormats Format = VertexFormats.Position | VertexFormats.Normal | VertexFormats.Diffuse;
	}

	public class MemMYVERTEX : norlania.lib.math.MemX<MYVERTEX>
	{
		public MemMYVERTEX(int n) : base(n) { }

		protected override unsafe int ElSize() { return sizeof(MYVERTEX); }

		protected override object Alloc(int n) { return new MYVERTEX[n]; }
	}

	/// <summary>A provider of the scene's points.</summary>
	public interface IPoints
	{
	}

	public delegate void OnTargetChangedEvent(ETarget newtrg);
	public delegate void OnPositionChangedHandler(Camera cam);
	public delegate void CaptureLossHandler();
	public delegate void PercentToShow(double percent);

	/// <summary>An object of the scene: drawn by the scene, picked, moved by mouse actions.</summary>
	public interface IDXObject
	{
		void Render(S3DirectX d3dDevice);
		bool GetBounds(out VD3 min, out VD3 max);
		bool OnAction(S3DirectX scene, EAction action, ETarget target, IKeysProvider keys, EMode mode, Point pt, Size delta);
		void OnDelete();
		void OnReset();
		Color DXColor { get; set; }
		bool NeedLightning { get; }
		float Contrast { set; }
		float Brightness { set; }
		Color MaterialColor { get; set; }
		bool PickPoint(S3DirectX d3dDevice, int x, int y, Matrix wm, out Vector3 best_pt);
		float PickRad { get; }
		int MinA { get; set; }
		int MaxA { get; set; }
		void GetMinMaxA(out int min, out int max);
	}

	/// <summary>The 3D view control as its objects and pages see it.</summary>
	public interface IDXControl
	{
		S3DirectX Scene { get; }
		ArrayList DXObjects { get; }
		EMode Mode { get; set; }
		void SetSceneChanged();
	}

	/// <summary>A tool window of the 3D view that shows the view's state.</summary>
	public interface IDXControlPropertyPage
	{
		void OnStateChanged();
	}

	/// <summary>Tells what a mouse drag acts on.</summary>
	public interface ITargetProvider
	{
		ETarget ThisTarget { get; set; }
		event OnTargetChangedEvent OnTargetChanged;
	}

	/// <summary>The state of the modifier keys during a mouse action.</summary>
	public interface IKeysProvider
	{
		bool Shift { get; }
		bool Control { get; }
		bool Alt { get; }
		/// <summary>Whether the same keys are down as in k.</summary>
		bool Eq(IKeysProvider k);
	}

	/// <summary>The modifier keys as they are now.</summary>
	public class KeyboardState : IKeysProvider
	{
		private readonly Keys m_keys;

		public KeyboardState() { m_keys = System.Windows.Forms.Control.ModifierKeys; }
		public KeyboardState(KeyEventArgs e) { m_keys = e.Modifiers; }
		public KeyboardState(MouseEventArgs e) : this() { }

		public bool Shift { get { return (m_keys & Keys.Shift) != 0; } }
		public bool Control { get { return (m_keys & Keys.Control) != 0; } }
		public bool Alt { get { return (m_keys & Keys.Alt) != 0; } }
		public bool Eq(IKeysProvider k) { return k != null && Shift == k.Shift && Control == k.Control && Alt == k.Alt; }
	}

	/// <summary>Device settings of a window mode (saved with the view's settings).</summary>
	public class DxPreferences
	{
		public Format BackBufferFormat = Format.X8R8G8B8;
		public VertexProcessingType VertexProcessing = VertexProcessingType.Software;
	}

	/// <summary>A light of the scene: intensities 0..255, direction in scene space.</summary>
	public class Light
	{
		public int Ambient = 64;
		public int Diffuse = 192;
		public int Specular = 0;
		public bool Enable = true;
		public Vector3 Direction = new Vector3(0, 0, 1);

		/// <summary>The light shines along the camera's view.</summary>
		public void UpdateLightVector(Camera cam)
		{
			Direction = Vector3.Normalize(cam.PointToLookAt - cam.CameraPosition);
		}
	}

	/// <summary>
	/// Listens to the messages of a window (AssignHandle): tells when the mouse capture is lost, and
	/// keeps the window whose horizontal scroll bar last moved.
	/// </summary>
	public class WCaptureLoss : NativeWindow
	{
		private const int WM_CAPTURECHANGED = 0x0215;
		private const int WM_HSCROLL = 0x0114;

		public event CaptureLossHandler OnCaptureLoss;
		public IntPtr HorHwnd = IntPtr.Zero;

		protected override void WndProc(ref Message m)
		{
			if (m.Msg == WM_CAPTURECHANGED && OnCaptureLoss != null)
				OnCaptureLoss();
			else if (m.Msg == WM_HSCROLL)
				HorHwnd = m.LParam == IntPtr.Zero ? m.HWnd : m.LParam;
			base.WndProc(ref m);
		}
	}
}

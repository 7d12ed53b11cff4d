using System;
using System.Collections;
using Microsoft.DirectX;
using norlania.lib.math.geom;

namespace melvania.dx.DxControl
{
	/// <summary>A camera of the 3D view (the view's navigation acts on it).</summary>
	public interface IDXCamera
	{
		Vector3 CameraPosition { get; set; }
		Vector3 PointToLookAt { get; set; }
		Vector3 UpVector { get; set; }
		float Angle { get; set; }
		float OrtParam { get; set; }
	}

	/// <summary>
	/// The eye of the scene: where it stands, where it looks, its up direction, its field of view
	/// (Angle, radians, for the perspective projection) and the width it sees in the orthogonal one
	/// (OrtParam). Center is the point it turns about when examining the scene. Axes (right-handed
	/// view): forward from the eye to the point looked at, right = forward x up, up = right x forward.
	/// </summary>
	public class Camera : IDXCamera
	{
		public enum RotateMode { XYZ_rotate, Arcball }

		public const float DefaultAngle = (float)(Math.PI / 4);

		private Vector3 m_pos = new Vector3(0, 0, -10);
		private Vector3 m_look = new Vector3();
		private Vector3 m_up = new Vector3(0, 1, 0);
		private Vector3 m_boxCenter = new Vector3();

		public string Name = "Camera";
		public float Angle { get; set; } = DefaultAngle;
		public float OrtParam { get; set; } = 10;
		/// <summary>The size of the scene seen by the camera (the largest extent of the objects, widened to reach all of them from Center; 0 until known).</summary>
		public float W;
		public Vector3 Center;
		public bool ShowCenter;
		public bool Active = true;
		public bool Visible = true;
		public OnPositionChangedHandler OnPositionChanged;

		public Vector3 CameraPosition { get { return m_pos; } set { m_pos = value; Changed(); } }
		public Vector3 PointToLookAt { get { return m_look; } set { m_look = value; Changed(); } }
		public Vector3 UpVector { get { return m_up; } set { m_up = value; Changed(); } }

		public float Distance { get { return (m_look - m_pos).Length(); } }

		private void Changed()
		{
			if (OnPositionChanged != null)
				OnPositionChanged(this);
		}

		public Vector3 Forward { get { return Vector3.Normalize(m_look - m_pos); } }
		public Vector3 Right { get { return Vector3.Normalize(Vector3.Cross(Forward, m_up)); } }
		public Vector3 Up { get { return Vector3.Cross(Right, Forward); } }

		/// <summary>The scene shift of a move by dx to the right, dy down (screen) and dz forward.</summary>
		public static void GetShift(out Vector3 v, Camera cam, float dx, float dy, float dz)
		{
			v = cam.Right * dx - cam.Up * dy + cam.Forward * dz;
		}

		/// <summary>
		/// The rotation (axis, angle in radians) of a drag by (dx, dy) that starts at (x, y), all in
		/// the same units about the view's centre: XYZ_rotate turns about the camera's up axis for dx
		/// and its right axis for dy; Arcball rolls a unit ball under the start point.
		/// </summary>
		public static void GetRotate(out Vector3 axis, out float angle, Camera cam, float x, float y, float dx, float dy, RotateMode rmode, EMode mode)
		{
			Vector3 a;
			if (rmode == RotateMode.Arcball)
			{
				Vector3 p0 = Ball(x, y), p1 = Ball(x + dx, y + dy);
				Vector3 c = Vector3.Cross(p0, p1);
				a = cam.Right * c.X + cam.Up * c.Y + cam.Forward * c.Z;
				angle = (float)Math.Acos(Math.Max(-1, Math.Min(1, Vector3.Dot(p0, p1))));
			}
			else
			{
				a = cam.Up * dx + cam.Right * dy;
				angle = a.Length();
			}
			axis = a.Length() == 0 ? cam.Up : Vector3.Normalize(a);
		}

		private static Vector3 Ball(float x, float y)
		{
			float d = x * x + y * y;
			return d > 1 ? Vector3.Normalize(new Vector3(x, -y, 0)) : new Vector3(x, -y, (float)Math.Sqrt(1 - d));
		}

		/// <summary>Turns the camera by angle about axis through pivot (eye and point looked at alike).</summary>
		public void Rotate(Vector3 pivot, Vector3 axis, float angle)
		{
			Matrix r = Matrix.Translation(-pivot) * Matrix.RotationAxis(axis, angle) * Matrix.Translation(pivot);
			Matrix ro = Matrix.RotationAxis(axis, angle);
			m_pos = Vector3.TransformCoordinate(m_pos, r);
			m_look = Vector3.TransformCoordinate(m_look, r);
			m_up = Vector3.TransformCoordinate(m_up, ro);
			Changed();
		}

		public void Shift(Vector3 v)
		{
			m_pos += v;
			m_look += v;
			Changed();
		}

		/// <summary>Nearer to the point looked at by the factor (orthogonal: a narrower view).</summary>
		public void ZoomO(float factor)
		{
			ZoomO(factor, true);
		}

		/// <summary>The orthogonal view narrower by the factor; with eye set, the eye nearer too.</summary>
		public void ZoomO(float factor, bool eye)
		{
			if (factor <= 0)
				return;
			if (eye)
				m_pos = m_look - (m_look - m_pos) * (1 / factor);
			OrtParam /= factor;
			Changed();
		}

		/// <summary>The eye at distance d from the point looked at, or moved by d towards it (relative).</summary>
		public void ChangeDistance(bool relative, float d)
		{
			Vector3 f = Forward;
			m_pos = relative ? m_pos + f * d : m_look - f * d;
			Changed();
		}

		public void ResetZoom()
		{
			Angle = DefaultAngle;
			Changed();
		}

		/// <summary>
		/// One step of the keyboard or toolbar navigation: moves along the camera's axes, turns by
		/// step degrees (about Center when examining, about the eye when walking), or zooms by the
		/// factor step.
		/// </summary>
		public void OnMetricAction(S3DirectX scene, EAction action, EMode mode, float step)
		{
			Vector3 pivot = mode == EMode.ModeExamine ? Center : m_pos;
			float rad = (float)(step * Math.PI / 180);
			switch (action)
			{
				case EAction.ActionXMove: Shift(Right * step); break;
				case EAction.ActionYMove: Shift(Up * step); break;
				case EAction.ActionZMove: Shift(Forward * step); break;
				case EAction.ActionXRotate: Rotate(pivot, Right, rad); break;
				case EAction.ActionYRotate: Rotate(pivot, Up, rad); break;
				case EAction.ActionZRotate: Rotate(pivot, Forward, rad); break;
				case EAction.ActionZoom: ZoomO(step); break;
			}
			scene.SceneChanged = true;
		}

		/// <summary>
		/// Looks at the objects' bounding box from one side, far enough to see all of it; from its
		/// centre when center is set (walking or looking around).
		/// </summary>
		public void Park(ArrayList objects, ECameraPosition position, bool center)
		{
			Vector3 min, max;
			Bounds(objects, out min, out max);
			Vector3 c = Vector3.Scale(min + max, 0.5f);
			float r = Math.Max((max - min).Length() / 2, 1e-3f);
			Vector3 dir, up = new Vector3(0, 1, 0);
			switch (position)
			{
				case ECameraPosition.PositionFar: dir = new Vector3(0, 0, -1); break;
				case ECameraPosition.PositionLeft: dir = new Vector3(1, 0, 0); break;
				case ECameraPosition.PositionRight: dir = new Vector3(-1, 0, 0); break;
				case ECameraPosition.PositionUp: dir = new Vector3(0, -1, 0); up = new Vector3(0, 0, 1); break;
				case ECameraPosition.PositionDown: dir = new Vector3(0, 1, 0); up = new Vector3(0, 0, 1); break;
				default: dir = new Vector3(0, 0, 1); break;
			}
			m_boxCenter = Center = c;
			W = Math.Max(max.X - min.X, Math.Max(max.Y - min.Y, max.Z - min.Z));
			m_up = up;
			OrtParam = 2.2f * r;
			if (center)
			{
				m_pos = c;
				m_look = c + dir * r;
			}
			else
			{
				m_look = c;
				m_pos = c - dir * (1.1f * r / (float)Math.Sin(Angle / 2));
			}
			Changed();
		}

		/// <summary>The box round the bounds of all the objects (an empty cloud's inverted bounds are left out).</summary>
		static bool Bounds(ArrayList objects, out Vector3 min, out Vector3 max)
		{
			bool any = false;
			min = max = new Vector3();
			foreach (IDXObject o in objects)
			{
				VD3 a, b;
				if (!o.GetBounds(out a, out b) || a.X > b.X)
					continue;
				Vector3 va = new Vector3((float)a.X, (float)a.Y, (float)a.Z), vb = new Vector3((float)b.X, (float)b.Y, (float)b.Z);
				if (!any) { min = va; max = vb; any = true; continue; }
				min = new Vector3(Math.Min(min.X, va.X), Math.Min(min.Y, va.Y), Math.Min(min.Z, va.Z));
				max = new Vector3(Math.Max(max.X, vb.X), Math.Max(max.Y, vb.Y), Math.Max(max.Z, vb.Z));
			}
			return any;
		}

		/// <summary>
		/// Widens W past the box round all the objects as seen from Center (the box centre's distance
		/// from it and the whole diagonal, so the farthest points are not at the far plane itself),
		/// also of objects added after the camera was parked; the eye stays where it is.
		/// </summary>
		public void Cover(ArrayList objects)
		{
			Vector3 min, max;
			if (Bounds(objects, out min, out max))
				W = Math.Max(W, (max - min).Length() + (Vector3.Scale(min + max, 0.5f) - Center).Length());
		}

		/// <summary>Turns about the scene origin (zero) or the centre of the box last parked on.</summary>
		public void ParkCenter(bool zero)
		{
			Center = zero ? new Vector3() : m_boxCenter;
			Changed();
		}
	}
}

/*
 * Base for scene items that carry a DirectX world matrix and a color. The Mk* and ApplyMatrix
 * methods combine a transform into WorldMatrix, and skip the change when it does nothing. When
 * asked to, they push the previous matrix onto the undo stack and empty the redo stack. Color
 * changes raise OnDxColorChanged. The converter type can only be set to types marked as supported.
 */
using System.Collections.Generic;
using norlania.lib.math.geom;
using melvania.lib.GUIInterfaces;
using System.Collections;
using System.Drawing;
using melvania.dx.DxInterfaces;
using melvania.dx.DxControl;
using Microsoft.DirectX;

namespace melvania.dx.DxMeshProvider
{
	public abstract class MI_WMColored : melvania.lib.GUIInterfaces.MLVInfoProvider.MI
	{
		protected Matrix WorldMatrix;
		protected Color m_color;

		OnColorConverterChangedHandler m_OnColorConverterChangedHandler;
		ColorConverterType m_ConverterType = ColorConverterType.Count;
		/// <summary>
		/// метод поиска цветов цвету, относительно факторов сцены
		/// </summary>
		public OnColorConverterChangedHandler OnColorConverterChanged
		{
			get { return m_OnColorConverterChangedHandler; }
			set { m_OnColorConverterChangedHandler = value; }
		}

		public ColorConverterType ConverterType
		{
			get { return m_ConverterType; }
			set
			{
				// An unsupported type is silently ignored; the handler fires on every accepted
				// set, even when the value is unchanged.
				if (IsColorConverterSupported(value))
				{
					m_ConverterType = value;
					if (m_OnColorConverterChangedHandler != null)
						m_OnColorConverterChangedHandler(this);
				}
			}
		}

		/// <summary>
		/// Indexed by (int)type, so only type values 0 to 2 are valid here; all flags start false,
		/// so ConverterType rejects every value until SetColorConverterSupported enables one.
		/// </summary>
		bool[] m_Supported = new bool[3]; //3 типа преобразователей
		public bool IsColorConverterSupported(ColorConverterType type)
		{
			return m_Supported[(int)type];
		}

		public void SetColorConverterSupported(ColorConverterType type, bool val)
		{
			m_Supported[(int)type] = val;
		}


		OnDxColorChangedHandler m_OnDxColorChangedHandler;
		public OnDxColorChangedHandler OnDxColorChanged
		{
			get { return m_OnDxColorChangedHandler; }
			set { m_OnDxColorChangedHandler = value; }
		}
		
		public virtual Color MaterialColor
		{
			get { return m_color; }
			set
			{
				m_color = value;
				// Fires on every assignment, including assigning the same color.
				if (m_OnDxColorChangedHandler != null)
					m_OnDxColorChangedHandler(this);
			}
		}
		public virtual Color DxColor
		{
			get { return MaterialColor; }
			set { MaterialColor = value; }
		}

		public Matr Trans
		{
			get { return DXUtils.Matrix2CTrans(WorldMatrix); }
			set { WorldMatrix = DXUtils.CTrans2Matrix(value); }
		}

		/// <summary>
		/// Setting WM directly bypasses the undo and redo stacks.
		/// </summary>
		public Matrix WM { 
			get { return WorldMatrix; }
			set { WorldMatrix = value; }
		}

		public bool IsMovable { get { return Status == MeshStatus.Movable; } set { if (value)Status = MeshStatus.Movable; else Status = MeshStatus.Fixed; } }

		Stack m_undo = new Stack();
		Stack m_redo = new Stack();

		public void DoUndo()
		{
			// The current matrix goes onto the redo stack before the undo one is restored, so
			// DoRedo can bring it back.
			if (m_undo.Count > 0)
			{
				m_redo.Push(WorldMatrix);
				WorldMatrix = (Matrix)m_undo.Pop();
			}
		}
		public bool HasUndo()
		{
			return m_undo.Count > 0;
		}
		public void ClearUndo()
		{
			m_undo.Clear();
		}

		public void DoRedo()
		{
			if (m_redo.Count > 0)
			{
				m_undo.Push(WorldMatrix);
				WorldMatrix = (Matrix)m_redo.Pop();
			}
		}
		public bool HasRedo()
		{
			return m_redo.Count > 0;
		}
		public void ClearRedo()
		{
			m_redo.Clear();
		}

		void addUndo()
		{
			// A new edit empties the redo stack, because redoing an older branch after it would
			// discard this change.
			m_undo.Push(WorldMatrix);
			m_redo.Clear();
		}

		public void MkShift(ref Vector3 Shift, bool undo)
		{
			// A zero shift records no undo entry and leaves the matrix untouched.
			if (Shift != Vector3.Empty)
			{
				if (undo) addUndo();
				// Post-multiplying applies the move after the existing transform, in world axes,
				// in the negated direction: Shift (1,0,0) moves the item by -1 along X.
				WorldMatrix *= Matrix.Translation( -Shift*1);
			}
		}

		public void ApplyMatrix(ref Matrix mat, bool undo)
		{
			if (mat != Matrix.Identity)
			{
				if (undo) addUndo();
				WorldMatrix *= mat;
			}
		}

		public void MkConjShift(ref Vector3 Shift, float cf, bool undo)
		{
			if (Shift != Vector3.Empty && cf != 0)
			{
				if (undo) addUndo();
				// Pre-multiplying applies the scaled, negated translation before the existing
				// transform, in the item's local axes: Shift (2,0,0) with cf 0.5 moves by -1 along
				// local X.
				WorldMatrix = Matrix.Translation(-Shift.X * cf, -Shift.Y * cf, -Shift.Z * cf) * WorldMatrix;
			}
		}

		public void MkRotate(ref Vector3 vec, float ang, bool undo)
		{
			if (vec != Vector3.Empty && ang != 0)
			{
				if (undo) addUndo();
				// Rotates about the axis vec through the world origin, after the existing
				// transform, by -ang radians.
				WorldMatrix = WorldMatrix * Matrix.RotationAxis(vec, -ang);
			}
		}

#region MI.Abstracts 
		/// <summary>
		/// Всегда делайте проверку, не равен ли мат. объект null.
		/// </summary>
		public abstract void OnDelete();
		public abstract void OnReset();
		public abstract void OnClearInstance();
		/// <summary>
		/// Всегда делайте проверку, не равен ли экземпляр null.
		/// </summary>
		public abstract object Instance { get; }
		/// <summary>
		/// Зависит от возвращаемого Instance. Если он null, то этот объект не живёт.
		/// </summary>
		public abstract bool IsAlive { get; }
		/// <summary>
		/// Зависит от возвращаемого Instance. Если он null, то этот объект не живёт, и методом пользоваться нельзя.
		/// </summary>
		public abstract bool GetBounds(out VD3 min, out VD3 max);
#endregion

		/// <summary>
		/// Undo and redo stacks start empty, so the initial matrix from ct cannot be undone past.
		/// </summary>
		public MI_WMColored(string key, MeshStatus sta, bool bVis, Matr ct, Color col) :
			base(key,bVis,sta) { WorldMatrix = DXUtils.CTrans2Matrix(ct); m_color = col;}

	}

}

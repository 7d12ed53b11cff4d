/*
 * Abstract base for mesh items that hold a DirectX world matrix and a color; derived classes
 * supply delete, reset, instance, liveness and bounds. Color changes raise OnDxColorChanged. A
 * converter type change is applied only if that type was marked supported, and it then raises
 * OnColorConverterChanged. Transform edits can push the previous matrix onto an undo stack; undo
 * and redo move matrices between two stacks.
 */
using System.Collections;
using System.Drawing;
using Microsoft.DirectX;
using melvania.dx.DxControl;
using melvania.lib.GUIInterfaces.MLVInfoProvider;
using norlania.lib.math.geom;

namespace melvania.dx.DxMeshProvider
{
    public abstract class MI_WMColored:MI
    {
	    protected	Matrix WorldMatrix;
        protected Color m_color;

        private OnColorConverterChangedHandler m_OnColorConverterChangedHandler;
        private OnDxColorChangedHandler m_OnDxColorChangedHandler;

        public abstract void OnDelete();
        public abstract void OnReset();
        public abstract void OnClearInstance();
        public abstract object Instance { get; }
        public abstract bool IsAlive { get; }
        public abstract bool GetBounds(out VD3 min, out VD3 max);

        private DxInterfaces.ColorConverterType m_ConverterType = DxInterfaces.ColorConverterType.Count;
        /// <summary>
        /// Holds one flag per converter type, indexed by (int)type, and all start false.
        /// ConverterType ignores every value until SetColorConverterSupported marks it.
        /// </summary>
        private bool[] m_Supported = new bool[3];

        public MI_WMColored(string key,lib.GUIInterfaces.MeshStatus sta,
            bool bVis,Matr ct,Color col):base(key,bVis,sta)
	    {
		    // The Matr transform is converted once into the DirectX matrix; Trans converts it back
		    // on each read.
		    WorldMatrix = DXUtils.CTrans2Matrix(ct);
	        m_color = col;
        }
	
        public OnColorConverterChangedHandler OnColorConverterChanged
        {
            get { return m_OnColorConverterChangedHandler; }
            set { m_OnColorConverterChangedHandler = value; }
        }

        public DxInterfaces.ColorConverterType ConverterType
        {
		    get{return m_ConverterType;}
            set
            {
                // An unsupported value is silently ignored and no handler is raised.
                if (IsColorConverterSupported(value))
                {
                    m_ConverterType = value;
                    if (m_OnColorConverterChangedHandler!=null) m_OnColorConverterChangedHandler(this);
                }
            }
	    }
	    public bool IsColorConverterSupported(DxInterfaces.ColorConverterType type)
	    {
		    // A type whose integer value is 3 or more throws IndexOutOfRangeException.
		    return m_Supported[(int)type]; 
	    }
        public void SetColorConverterSupported(DxInterfaces.ColorConverterType type, bool val)
	    {
            m_Supported[(int)type] = val;
	    }

        public OnDxColorChangedHandler OnDxColorChanged
        {
            get { return m_OnDxColorChangedHandler; }
            set { m_OnDxColorChangedHandler = value; }
        }

        public virtual Color MaterialColor
        {
            get { return m_color; }
            // The handler fires after every store, even when the color is unchanged.
            set { m_color = value; if (m_OnDxColorChangedHandler != null) m_OnDxColorChangedHandler(this); }
        }

        public virtual Color DxColor
        {
            // DxColor forwards to MaterialColor, so both paths raise the notification.
            get { return MaterialColor; }
            set { MaterialColor=value; }
        }

        public Matr Trans
	    {
		    get{return DXUtils.Matrix2CTrans(WorldMatrix);}
		    set{WorldMatrix = DXUtils.CTrans2Matrix(value);}
	    }

        public Matrix WM
        {
            get { return WorldMatrix; }
            set { WorldMatrix = value; }
        }

	    public bool IsMovable
	    {
		    get
		    {
			    // Any status other than Movable reads as false, and setting false forces Fixed.
			    return (Status == lib.GUIInterfaces.MeshStatus.Movable);
		    }
		    set
		    {
			    if (value)
				    Status = lib.GUIInterfaces.MeshStatus.Movable;
			    else
				    Status = lib.GUIInterfaces.MeshStatus.Fixed;
		    }
	    }

	    private Stack m_undo = new Stack();
	    private Stack m_redo = new Stack();

	    public void DoUndo()
	    {
		    if (m_undo.Count>0)
		    {
			    // The current matrix goes to redo so that DoRedo can return to it; with an empty
			    // undo stack nothing happens.
			    m_redo.Push(WorldMatrix);
			    WorldMatrix = (Matrix)m_undo.Pop();
		    }
	    }
	    public bool HasUndo(){return m_undo.Count>0;}
	    public void ClearUndo(){m_undo.Clear();}
	    public void DoRedo()
	    {
		    if (m_redo.Count>0)
		    {
			    m_undo.Push(WorldMatrix);
			    WorldMatrix = (Matrix)m_redo.Pop();
		    }
	    }
	    public bool HasRedo(){return m_redo.Count>0;}
	    public void ClearRedo(){m_redo.Clear();}
	    private void addUndo()
	    {
		    m_undo.Push(WorldMatrix);
		    // A new edit clears redo, because those entries came after a state that has now been
		    // replaced.
		    m_redo.Clear();
	    }

	    public void MkShift(ref Vector3 Shift, bool undo)
	    {
		    // A zero shift is skipped, so no undo entry is pushed for a no-op.
		    if (Shift!=Vector3.Empty)
		    {
			    if (undo) addUndo();
                // Multiplying on the right applies the negated shift after the current transform,
                // in the parent frame; Shift (1,0,0) moves the item by -1 along X.
                WorldMatrix = WorldMatrix*Matrix.Translation(-Shift.X,
				    -Shift.Y,-Shift.Z);
		    }
	    }

	    public void ApplyMatrix(ref Matrix mat, bool undo)
	    {
		    // Only a non-identity matrix is applied and recorded for undo.
		    if (mat!= Matrix.Identity)
		    {
			    if (undo) addUndo();
			    WorldMatrix = WorldMatrix * mat;
		    }
	    }
	    public void MkConjShift(ref Vector3 Shift, float cf, bool undo)
	    {
		    if (Shift!=Vector3.Empty && cf!=0)
		    {
			    if (undo) addUndo();
                // Multiplying on the left applies the scaled, negated shift before the current
                // transform, in the local frame. Shift (2,0,0) with cf 0.5 translates by (-1,0,0)
                // locally.
                WorldMatrix = Matrix.Translation(-Shift.X*cf,
				    -Shift.Y*cf,-Shift.Z*cf) * WorldMatrix;
		    }
	    }

	    public void MkRotate(ref Vector3 vec, float ang, bool undo)
	    {
		    if (vec!=Vector3.Empty && ang!=0)
		    {
			    if (undo) addUndo();
			    // Rotates by -ang about vec after the current transform; a zero axis or angle
			    // leaves everything untouched.
			    WorldMatrix = WorldMatrix*Matrix.RotationAxis(vec,-ang);
		    }
	    }
    };
}

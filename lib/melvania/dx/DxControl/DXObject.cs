/*
 * Abstract base that gives every hook of a DirectX scene object a do-nothing default, so a derived
 * object overrides only what it supports: rendering, bounds, input actions, delete and reset,
 * colours, settings and picking all report nothing, false, black or zero.
 */
using System;
using System.Drawing;
using norlania.lib.math.geom;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace melvania.dx.DxControl
{
	public abstract class DXObject : IDXObject
	{
		public DXObject ()
		{
		}

		public virtual void Render (S3DirectX d3dDevice)
		{
		}

		/// <summary>
		/// Returns false to signal no bounds, leaving both corners at the origin.
		/// </summary>
		public virtual bool GetBounds (out VD3 min, out VD3 max)
		{
			min = max = new VD3 (0.0, 0.0, 0.0);
			return false;
		}

		/// <summary>
		/// Returning false reports the action as not handled.
		/// </summary>
		public virtual bool OnAction (S3DirectX scene, EAction action, ETarget target, IKeysProvider keys, 
			EMode mode, Point pt, Size delta)
		{
			return false;
		}

		public virtual void OnDelete ()
		{

		}

		public virtual void OnReset()
		{
		}

		/// <summary>Цвет DX-объекта</summary> 
		public virtual System.Drawing.Color DXColor
		{
			set { }
			get { return System.Drawing.Color.Black; }
		}

		public virtual bool NeedLightning
		{
			get { return false; } 
		}

		#region Settings

		public virtual float Contrast		// контраст [1 .. +INF)
		{ set { } }
		public virtual float Brightness	// яркость [0 .. +INF)
		{ set { } }

		public virtual System.Drawing.Color MaterialColor
		{
			set { }
			get { return System.Drawing.Color.Black; }
		}

		#endregion // Settings

		#region Picking
		/// <summary>
		/// Reports no hit and leaves best_pt as a zero vector.
		/// </summary>
		public virtual bool PickPoint (S3DirectX d3dDevice, int x, int y, Matrix wm, out Vector3 best_pt)
		{
			best_pt = new Vector3 ();
			return false;
		}

		public virtual float PickRad
		{ get { return 0f; } }
		#endregion // Picking

		/// <summary>
		/// Both limits start at -1 until set.
		/// </summary>
		private int m_minA = -1;
		private int m_maxA = -1;
		public virtual int MinA
		{
			set { m_minA = value; }
			get { return m_minA; }
		}

		public virtual int MaxA
		{
			set { m_maxA = value; }
			get { return m_maxA; }
		}

		/// <summary>
		/// Yields an empty range (min above max) and does not read MinA or MaxA.
		/// </summary>
		public virtual void GetMinMaxA (out int min, out int max)
		{
			min = Int32.MaxValue;
			max = Int32.MinValue;
		}
	}
}

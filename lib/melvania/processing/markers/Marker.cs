/*
 * Extends MarkerAA with a marker's position on a photograph, kept both as an integer Point and as
 * a double VD2, plus two drawing matrices and a display color. The 3D position lives in the base
 * class's Point3D and is reached through Pt3D. The 2D setters keep the two 2D forms in step, and
 * the position and drawing setters all clear the Sync flag. A marker therefore reads as
 * synchronised only when a constructor or a caller sets Sync after the last such change, which is
 * why constructors set Sync last.
 */
using System;
using System.Drawing;
using norlania.lib.math.geom;

namespace melvania.processing.markers
{
	public class Marker : MarkerAA
	{
		/// <summary>
		/// Integer copy of the photo position, (0,0) until a 2D setter or constructor assigns it.
		/// </summary>
		private Point m_pt2D = new Point(0, 0);
		/// <summary>
		/// Drawing matrix in UV form; replacing it through MDrawUV discards mdraw2D.
		/// </summary>
		private double[,] mdrawUV = null;
		private double[,] mdraw2D = null;
		private VD2 fPoint;
		/// <summary>
		/// Stored as an ARGB int in the base IColor and rebuilt with Color.FromArgb on each read;
		/// unlike the setters below, setting it leaves Sync alone.
		/// </summary>
		public Color Color
		{
			get { return Color.FromArgb(IColor); }
			set { IColor = value.ToArgb(); }
		}
		private bool m_Sync = false;
		//************************************************************************
		//* Конструктор:                                                         *
		//*  aa - исходный маркер                                                *
		//************************************************************************
		public Marker(MarkerAA aa)
			: base()
		{
			// aa copies its data into this new instance through CopyTo; Sync is reset after that.
			aa.CopyTo(this);
			m_Sync = false;
		}
		public Marker(string name)
			: base(name, 0, 0, 0, MarkerType.Unknown)
		{
			// A bare named marker counts as synchronised from the start.
			m_Sync = true;
		}
		//************************************************************************
		//* Конструктор:                                                         *
		//*  name - имя маркера                                                  *
		//*    pt - положение маркера на фотографии                              *
		//************************************************************************
		public Marker(string name, Point pt)
			: base(name, 0, 0, 0, MarkerType.Unknown)
		{
			m_Sync = false;
			// Going through the property also fills fPoint with the same coordinates.
			Pt2D = pt;
		}
		//************************************************************************
		//* Конструктор:                                                         *
		//*  name - имя маркера                                                  *
		//*    pt - положение маркера на фотографии                              *
		//************************************************************************
		public Marker(string name, VD2 pt)
			: base(name, 0, 0, 0, MarkerType.Unknown)
		{
			m_Sync = false;
			// Going through the property also fills m_pt2D, truncating the coordinates.
			FPoint = pt;
		}
		//************************************************************************
		//* Конструктор:                                                         *
		//*  name - имя маркера                                                  *
		//*    pt - положение маркера в 3D                                       *
		//************************************************************************
		public Marker(string name, VD3 pt)
			: base(name, pt.X, pt.Y, pt.Z, MarkerType.Unknown)
		{
			m_Sync = false;
		}
		//************************************************************************
		//* Конструктор:                                                         *
		//*  name - имя маркера                                                  *
		//*    pt - положение маркера на фотографии                              *
		//*   pt3D - положение маркера в 3D                                      *
		//************************************************************************
		public Marker(string name, Point pt, VD3 pt3D)
			: base(name, pt3D.X, pt3D.Y, pt3D.Z, MarkerType.Unknown)
		{
			// Must come before the Sync assignment, because the Pt2D setter clears the flag.
			Pt2D = pt;
			m_Sync = true;
		}
		//************************************************************************
		//* Конструктор:                                                         *
		//*  name - имя маркера                                                  *
		//*    pt - положение маркера на фотографии                              *
		//*   pt3D - положение маркера в 3D                                      *
		//************************************************************************
		public Marker(string name, VD2 pt, VD3 pt3D)
			: base(name, pt3D.X, pt3D.Y, pt3D.Z, MarkerType.Unknown)
		{
			FPoint = pt;
			m_Sync = true;
		}

		/// <summary>
		/// Raised only by some constructors and by this setter; the position and drawing setters
		/// lower it.
		/// </summary>
		public bool Sync
		{
			get { return m_Sync; }
			set { m_Sync = value; }
		}

		public VD3 Pt3D
		{
			get { return Point3D; }
			// Changing the 3D position marks the marker as out of sync.
			set { Point3D = value; m_Sync = false; }
		}

		public Point Pt2D
		{
			get { return m_pt2D; }
			set
			{
				m_pt2D = value;
				fPoint = new VD2(value.X, value.Y); m_Sync = false;
			}
		}

		public VD2 FPoint
		{
			get { return fPoint; }
			set
			{
				fPoint = value;
				// The cast truncates toward zero, so (2.7, -1.5) becomes (2, -1): FPoint read
				// after setting Pt2D is exact, but Pt2D read after setting FPoint may lose the
				// fraction.
				m_pt2D = new Point((int)value.X, (int)value.Y); m_Sync = false;
			}
		}
		public double[,] MDrawUV
		{
			get { return mdrawUV; }
			// Setting a UV matrix discards MDraw2D, so MDraw2D must be assigned again after every
			// UV change.
			set { mdrawUV = value; mdraw2D = null; m_Sync = false; }
		}
		public void SetDrawUV(int[,] mdraw)
		{
			// A null argument leaves the matrices and Sync untouched.
			if (mdraw != null)
			{
				// Copies the int matrix element by element into a new double matrix of the same
				// shape.
				double[,] m = new double[mdraw.GetLength(0), mdraw.GetLength(1)];
				for (int r = 0; r < mdraw.GetLength(0); r++)
					for (int u = 0; u < mdraw.GetLength(1); u++)
						m[r, u] = mdraw[r, u];
				// Assigning through the property also clears MDraw2D and Sync.
				MDrawUV = m;
			}
		}
		public double[,] MDraw2D
		{
			get { return mdraw2D; }
			set { mdraw2D = value; m_Sync = false; }
		}
	}
}

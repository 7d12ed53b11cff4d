/*
 * A property page for a 3D mesh view that places up to three coloured grip markers on meshes by
 * mouse picking, and aligns the movable meshes by matching pairs of grips. OnMouseEvt turns a left
 * press into a Pick call while picking is active. Pick either stores a grip through SetGrip or
 * shows point information and sets the magenta centre grip. The PickControl child calls back into
 * this page for grip size, the pick toggle, slot selection, clearing and merging. MeshView and
 * HostedControl must be set before these callbacks or mouse events run, and SyncPage registers the
 * grips with the view's DXObjects.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using melvania.lib;
using melvania.lib.Gen;
using melvania.lib.Interfaces;
using melvania.lib.Winc;
using norlania.lib.math.geom;
using melvania.dx.DxControl;
using melvania.dx.DxMeshProvider;

namespace melvania.rs.DxMesh
{
	public class PickPPage : UserControl, IMeshViewPropertyPage
	{
		/// <summary> 
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Fills the page; the constructor connects its callbacks to the handlers below.
		/// </summary>
		public PickControl m_PickControl;

		Cursor m_curR;
		Cursor m_curG;
		Cursor m_curB;

		/// <summary>
		/// Button state from the previous mouse event, so a pick fires only on a left press that
		/// follows an event with no button held.
		/// </summary>
		MouseButtons m_mb;

		/// <summary>
		/// Slot i holds grip i (red, green, blue) on non-movable meshes; m_pGrips2 holds the same
		/// slots on movable meshes, and equal indices form the pairs used by MergeGrips.
		/// </summary>
		GripOnMesh[] m_pGrips1;
		GripOnMesh[] m_pGrips2;
		public GripOnMesh m_grip;
		/// <summary>
		/// Cursor saved before picking or bounding-box hover changes the hosted control's cursor,
		/// so it can be restored afterwards.
		/// </summary>
		Cursor m_sv;

		/// <summary>
		/// Size factor given to every grip; it stays 1 until the pick control reports another size.
		/// </summary>
		int m_gripfac = 1;
		/// <summary>
		/// -1 means unset; the radius of the first successful pick is kept for every later grip.
		/// </summary>
		float m_gripsrad = -1;

		IMeshViewControl m_MeshView;
		System.Windows.Forms.Control  m_Ctrl;

		public PickPPage()
		{
			// Erforderlich für die Windows Form-Designerunterstützung
			InitializeComponent();
			// Cursors are embedded resources, named by the namespace prefix plus the file name.
			Assembly asm = typeof(PickPPage).Module.Assembly;
			string ns = "melvania.rs.DxMesh.Cur.";

			m_curR = new Cursor( asm.GetManifestResourceStream(ns + "ArrR.cur") );
			m_curG = new Cursor( asm.GetManifestResourceStream(ns + "ArrG.cur") );
			m_curB = new Cursor( asm.GetManifestResourceStream(ns + "ArrB.cur") );
			m_pGrips1 = new GripOnMesh[3];
			m_pGrips2 = new GripOnMesh[3];
			// Slot 0 is red, 1 green and 2 blue in both sets, so paired grips share a colour.
			for (int i=0; i<3; i++)
			{
				Color c = Color.Red;
				if (i == 1)  c = Color.Green;
				else if (i == 2) c = Color.Blue;
				m_pGrips1[i] = new GripOnMesh(0, VD3.Zero, c, "");
				m_pGrips2[i] = new GripOnMesh(0, VD3.Zero, c, "");
			}
			m_grip = new GripOnMesh(0, VD3.Zero, Color.Magenta, "");
		  	
			m_PickControl = new PickControl();
			m_PickControl.Dock = DockStyle.Fill;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {m_PickControl});
			m_PickControl.GripSizeHandler   = new GeneralHandler(this.m_trGrSZ_Scroll);
			m_PickControl.PickChanged       = new GeneralHandler(this.checkBox1_CheckedChanged);
			m_PickControl.SelectionChanged  = new GeneralHandler(this.uListBoxCtrl1_SelectedIndexChanged);
			m_PickControl.ClearGripHandler  = new GeneralHandler(this.ClearGrip);
			m_PickControl.GripsMergeHandler = new GeneralHandler(this.MergeGrips);
		}


		/// <summary> 
		/// Die verwendeten Ressourcen bereinigen.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Vom Komponenten-Designer generierter Code
		/// <summary> 
		/// Erforderliche Methode für die Designerunterstützung. 
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			// 
			// PickPPage
			// 
			this.Name = "PickPPage";
			this.Size = new System.Drawing.Size(204, 364);
		}
		#endregion

		/// <summary>
		/// Acts only while picking is checked: index 0 gives the red cursor, 1 green, and any other
		/// value blue.
		/// </summary>
		private void ChangeCursor()
		{
			if (m_PickControl.PickChecked)
			{
				Cursor c;
				int i = m_PickControl.SelectedIndex;
				if (i == 0) c = m_curR;
				else if (i == 1) c = m_curG;
				else c = m_curB;
				m_Ctrl.Cursor = c;
			}
		}

		private void m_trGrSZ_Scroll()
		{
			if (m_MeshView != null)
			{
				// Returns early when the size has not changed, which avoids needless redraws.
				if (m_gripfac == m_PickControl.GripSize) return;
				m_gripfac = m_PickControl.GripSize;

				// Only grips that are not null receive the new factor, but the magenta grip always
				// does.
				for (int i=0; i<3; ++i)
				{
					Grip gp;

					gp = m_pGrips1[i];

					if (!gp.IsNull())
					{
						gp.Factor = m_gripfac;
						m_MeshView.SetSceneChanged();
					}
					gp = m_pGrips2[i];
					if (!gp.IsNull())
					{
						gp.Factor = m_gripfac;
						m_MeshView.SetSceneChanged();
					}
				}
				m_grip.Factor = m_gripfac;
				m_MeshView.SetSceneChanged();

			}
		}

		private void checkBox1_CheckedChanged()
		{
			if (m_PickControl.PickChecked)
			{
				// The current cursor is saved before switching, so unchecking restores the cursor
				// the user had.
				m_sv = m_Ctrl.Cursor;
				ChangeCursor();
			}
			else
			{
				m_Ctrl.Cursor = m_sv;
			}
		}

		private void uListBoxCtrl1_SelectedIndexChanged()
		{
			
			ChangeCursor();
		}

		private void ClearGrip()
		{
			if ((m_MeshView != null) && (! m_grip.IsNull()))
			{
				// Clearing sets the radius to zero and asks for a redraw; the grip stays
				// registered with the view.
				m_grip.Radius = 0;
				m_MeshView.SetSceneChanged();
			}
		}

		/// <summary>
		/// Returns the slot indices set in both arrays, or null if there are none; for example,
		/// slots 0 and 2 set on both sides give {0, 2}.
		/// </summary>
		int[] CompatGrips()
		{
			ArrayList a = new ArrayList();
			for (int i=0; i<3; ++i)
			{
				if ((!m_pGrips1[i].IsNull()) && (!m_pGrips2[i].IsNull()))
					a.Add(i);
			}
			if (a.Count > 0)
				return (int[])a.ToArray(typeof(int));
			return null;
				
		}

		
		private void MergeGrips()
		{
			if (m_MeshView != null)
			{
                // Alignment needs at least two meshes, a fixed one and a movable one.
                if (m_MeshView.MeshProvider.Count < 2)
                {
                    MessageBox.Show("Number of meshes must be > 1");
                    return;
                }
				int[] nc = CompatGrips();
				if (nc == null)
				{
                    MessageBox.Show("Number of compatible gripsmust be > 0");
                    return;
				}
                int Ng = nc.Length;
                Vector3[] pp1 = new Vector3[Ng];
                Vector3[] pp2 = new Vector3[Ng];
                // Each grip's local point PVec is moved into world space through its own mesh's
                // world matrix, so both point lists share one frame.
                for (int i=0; i<Ng; ++i)
                {
                    Matrix M1 = m_MeshView.MeshProvider.GetMMI(m_pGrips1[nc[i]].MeshName).WM;
                    Matrix M2 = m_MeshView.MeshProvider.GetMMI(m_pGrips2[nc[i]].MeshName).WM;
                    Vector3 v = m_pGrips1[nc[i]].PVec;
                    pp1[i] = Vector3.TransformCoordinate(v, M1);
                    v = m_pGrips2[nc[i]].PVec;
                    pp2[i] = Vector3.TransformCoordinate(v, M2);

                }
                // The transform comes from the paired world points and is then applied to every
                // movable mesh; non-movable meshes stay in place.
                Matrix M = GripAlign.FindTransform(pp1, pp2, false);
				int N = m_MeshView.MeshProvider.Count;
                foreach (string key in m_MeshView.MeshProvider.MeshKeys)
					{
                    MI_WMColored mmi = m_MeshView.MeshProvider.GetMMI(key);
						if (mmi.IsMovable)
							mmi.ApplyMatrix(ref M, true);
					}
				m_MeshView.SetSceneChanged();
			}

		}

		/// <summary>
		/// nm 0 reads the non-movable set and any other in-range nm reads the movable set; an
		/// out-of-range index gives VD3.Zero. For example, GetGrip(1, 0) is the green grip on the
		/// non-movable mesh.
		/// </summary>
		public VD3 GetGrip(int ng, int nm)
		{
			VD3 vn = VD3.Zero;
			if ((nm >= m_MeshView.MeshProvider.Count) ||
				(ng >= 3))
				return vn;

			if (nm == 0)
				return m_pGrips1[ng].Point;
			else
				return m_pGrips2[ng].Point;
		}

		void SetPickCBS()
		{
			// Only ever sets boxes to true, for each grip whose point is not zero; boxes are never
			// cleared here.
			for (int j=0; j<2; ++j)
			{
				for (int i=0; i<3; ++i)
				{
					if (! this.GetGrip(i, j).IsZero() )
					{
						switch (i)
						{
							case 0:  { if (j == 0) m_PickControl.F1Chk=true; else m_PickControl.M1Chk=true; break; }
							case 1:  { if (j == 0) m_PickControl.F2Chk=true; else m_PickControl.M2Chk=true; break; }
							default: { if (j == 0) m_PickControl.F3Chk=true; else m_PickControl.M3Chk=true; break; }
						}
						
					}
				}
			}
		}

		public void SetGrip(int ng, string name, VD3 rp, float r)
		{
            // The target set is chosen by whether the picked mesh is movable, not by the caller.
            GripOnMesh[] pm = (m_MeshView.MeshProvider.IsMovable(name)) ? m_pGrips2 : m_pGrips1;
			pm[ng].MeshName = name;
			pm[ng].Radius = r;
			pm[ng].Point = rp;
			pm[ng].Factor = m_gripfac;
		}


		/// <summary>
		/// With setgrip true a hit stores grip actGrip; otherwise the hit sets the magenta grip on
		/// solid meshes and shows the point in a dialog. Returns whether a mesh was hit.
		/// </summary>
		public bool Pick(int actGrip, int x, int y, bool setgrip, object pickmode)
		{
			// Edge picking is requested only for information picks, not for grip placement.
			bool edge = (! setgrip);

			Vector3 point = new Vector3();
			string name = "";
			float radius = 0;

			//check if we clicked onto a mesh
            bool res = m_MeshView.MeshProvider.GetPickPoint(x, y, edge, ref point, ref name, ref radius);
			if (res)
			{
                Vector3 dir;
                Vector3 orig;

				((IDXControl)m_MeshView).Scene.DirAndOrig(out dir, out orig, x, y);
				
				if (m_gripsrad < 0)
					m_gripsrad = radius;


				if (setgrip)
				{
					SetGrip(actGrip, name, new VD3(point.X, point.Y, point.Z), m_gripsrad);
				}
				else
				{
					//Grip center
					MMI mmi = m_MeshView.MeshProvider.GetMMI(name) as MMI;
					if (mmi != null)
						if (mmi.IsSolid)
						{
							m_grip.Radius = m_gripsrad;
							m_grip.Point = new VD3(point.X, point.Y, point.Z);
							m_grip.DXColor = Color.Magenta;
							m_grip.MeshName = name;
							m_grip.Factor = m_gripfac;
						}
						
					//Info
					string s = String.Format("Point({0:0.000},{1:0.000},{2:0.000})\n", -point.X*0.001, point.Y*0.001, point.Z*0.001);
					// The handler gets the point, ray direction and camera up vector with X
					// negated; a null answer returns before the dialog and the redraw.
					if (m_MeshView.AskPointHandler != null)
					{
                        VD3 vp = new VD3(-point.X, point.Y, point.Z);
                        VD3 vd = new VD3(-dir.X, dir.Y, dir.Z);
                        VD3 vu = new VD3(
                            -m_MeshView.Scene.Camera.UpVector.X, 
                            m_MeshView.Scene.Camera.UpVector.Y, 
                            m_MeshView.Scene.Camera.UpVector.Z);
						string ss = m_MeshView.AskPointHandler(ref vp, ref vd, ref vu, pickmode);
						if (ss == null) return res;
						s += ss;
					}else
						s = s + "Scene: " + name;

					StringInfoDlg dlg = new StringInfoDlg();

					dlg.Info = s;
					dlg.ShowDialog();
					// The text goes to the log window only when the dialog asks for it.
					if (dlg.ShowInLogP())
                        LogWin.Default.Log.Write(s);
				}
				m_MeshView.SetSceneChanged();
			}
			return res;
		}

		#region IMeshViewPropertyPage Members

		public IMeshViewControl MeshView
		{
			set	{m_MeshView = value;} 
		}
		public System.Windows.Forms.Control HostedControl
		{
			set {m_Ctrl = value;}
		}

		// caller want ITS data sync'ed with local page data
		public void SyncPage(bool save_to_mesh)
		{
			// On save, each grip is removed before being added, so it appears at most once in
			// DXObjects; otherwise the grips are only bound to the view.
			if (save_to_mesh && (m_MeshView != null))
			{
				for (int i=0; i<3; ++i)
				{
					m_MeshView.DXObjects.Remove(m_pGrips1[i]);
					m_MeshView.DXObjects.Add(m_pGrips1[i]);
					m_MeshView.DXObjects.Remove(m_pGrips2[i]);
					m_MeshView.DXObjects.Add(m_pGrips2[i]);
				}
				m_MeshView.DXObjects.Remove(m_grip);
				m_MeshView.DXObjects.Add(m_grip);

			}
			else
			{
				for (int i=0; i<3; ++i) 
				{
					m_pGrips1[i].MeshViewControl = m_MeshView;
					m_pGrips2[i].MeshViewControl = m_MeshView;
				}
				m_grip.MeshViewControl = m_MeshView;
			}
		}

        public void OnIdle()
        {
			if (m_MeshView != null)
			{
				// The clear button is enabled only while the magenta grip is set.
				m_PickControl.EnableClearBtn(! m_grip.IsNull());
			}
			else
				m_PickControl.EnableClearBtn(false);
        }

		public bool OnMouseEvt(MouseEventArgs e)
		{
			// Returns false when the press was taken as a pick, and true otherwise.
			if (m_MeshView != null)
			{
                if (m_MeshView.PickMode || m_PickControl.PickChecked)
				{
					// mouse got down
					if ((m_mb == 0) && (e.Button == MouseButtons.Left))
					{
						object pmode = null; 
						if (m_MeshView.PickModeSelector != null)
							pmode = m_MeshView.PickModeSelector.Current;

						//if action == true, return from pickpoint
						if (Pick(m_PickControl.SelectedIndex, e.X, e.Y, 
                            (! m_MeshView.PickMode), pmode))
						{
                            if (!m_MeshView.PickMode)
								m_PickControl.PickChecked = false;
							else	
								m_MeshView.PickMode = false;
						}
						// Checkboxes are refreshed after every pick attempt, hit or not.
						this.SetPickCBS();
                        m_mb = e.Button;
                        return false;
					}
				}

                m_mb = e.Button;
                if (!m_PickControl.PickChecked)
                {
					{
						MeshBndBox bbox = m_MeshView.GetBoundBox();
                        // Bounding-box handles are tested only when the box is visible and the
                        // target is not the mesh itself. Hovering a handle shows SizeAll, and
                        // moving off it restores the saved cursor.
                        if (bbox.Visible && (((ITargetProvider)m_MeshView).ThisTarget != ETarget.TargetMesh))
                        {
                            bbox.GripType = m_MeshView.GetBoundBox().IsPicked(((IDXControl)m_MeshView).Scene, e.X, e.Y);
                            if (bbox.GripType != GripType.none)
                            {
                                if (m_Ctrl.Cursor != System.Windows.Forms.Cursors.SizeAll)
                                {
                                    m_sv = this.Cursor;
                                    m_Ctrl.Cursor = System.Windows.Forms.Cursors.SizeAll;
                                }
                            }
                            else if (m_sv != null)
                            {
                                m_Ctrl.Cursor = m_sv; m_sv = null;
                            }
                        }

                    }
                }

			}
			return true;
		}


		/// <summary>
		/// Wheel events are ignored by this page.
		/// </summary>
		public void OnMouseWheelEvt(MouseEventArgs e)
		{
		}

		#endregion
		

	}
}

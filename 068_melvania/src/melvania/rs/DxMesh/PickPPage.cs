/*
 * Drives point picking on displayed meshes from a property page that hosts a PickControl. It keeps
 * two sets of three colored grips, one for points on non-movable meshes and one for points on
 * movable meshes, plus a magenta marker for a single inspected point. Clicks routed through
 * OnMouseEvt either store a grip in the slot selected in the PickControl or, in the mesh view's
 * pick mode, report the clicked point in a dialog. MergeGrips pairs matching slots of the two sets
 * and moves the movable meshes by the resulting transform. MeshView and HostedControl must be set
 * before mouse, cursor or pick calls.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.Collections.Generic;

using melvania.lib.Interfaces;
using melvania.lib.Gen;

using melvania.dx.DxMeshProvider;
using melvania.dx.DxControl;

using norlania.lib.math.geom;

namespace melvania.rs.DxMesh
{
	/// <summary>
	/// Summary description for PickPPage.
	/// </summary>
	public class PickPPage : System.Windows.Forms.UserControl,IMeshViewPropertyPage
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		public PickControl m_PickControl;
		/// <summary>
		/// Cursors shown while setting grips, chosen by the selected slot: red for 0, green for 1,
		/// blue otherwise.
		/// </summary>
		private Cursor  m_curR, m_curG, m_curB;
		/// <summary>
		/// Button state from the previous mouse event; a pick fires on a left-button event only
		/// after an event with no button, so holding the button down does not pick again.
		/// </summary>
		private MouseButtons m_mb=0;
		/// <summary>
		/// Slot i of both arrays forms a pair for merging; the first array holds points on
		/// non-movable meshes and the second points on movable ones.
		/// </summary>
		private GripOnMesh[] m_pGrips1, m_pGrips2;
		public GripOnMesh m_grip;

		/// <summary>
		/// Last grip size read from the PickControl, cached so that scroll events which leave it
		/// unchanged are skipped.
		/// </summary>
		private int m_gripfac = 1;
		/// <summary>
		/// Negative means unset; the radius from the first successful pick is kept and reused for
		/// every later grip.
		/// </summary>
		private float m_gripsrad = -1;
		/// <summary>
		/// Cursor saved before this page replaces the hosted control's cursor, and restored
		/// afterwards.
		/// </summary>
		private Cursor  m_sv;
		private IMeshViewControl m_MeshView;	// DxMeshProvider, ClassES
		private Control  m_Ctrl;	// Hosted control
		
		// The Constructor
		public PickPPage()
		{
			// Required for Windows.Forms Class Composition Designer support
			//
			InitializeComponent();

			// Cursors 
			Assembly thisExe = typeof(PickPPage).Module.Assembly;
            string ns = typeof(PickPPage).Namespace + ".Cur.";
            m_curR = new Cursor(thisExe.GetManifestResourceStream(ns + "ArrR.cur"));
            m_curG = new Cursor(thisExe.GetManifestResourceStream(ns + "ArrG.cur"));
			m_curB = new Cursor(thisExe.GetManifestResourceStream(ns + "ArrB.cur"));
			//
			m_pGrips1 = new GripOnMesh[3];
			m_pGrips2 = new GripOnMesh[3];
			// Slot colors red, green and blue match the cursor colors used in ChangeCursor.
			for (int i=0;i<3;i++)
			{
				Color c = Color.Red;
				if (i==1) c = Color.Green;
				else if (i == 2) c = Color.Blue;
				//
				m_pGrips1[i] = new GripOnMesh(0, VD3.Zero, c, "");
				m_pGrips2[i] = new GripOnMesh(0, VD3.Zero, c, "");
			}
			m_grip = new GripOnMesh(0, VD3.Zero, Color.Magenta, "");

			// GUI
			m_PickControl = new PickControl();
			m_PickControl.Dock = DockStyle.Fill;
			Controls.AddRange(new System.Windows.Forms.Control[] {m_PickControl});

			// Set Handlers
			m_PickControl.GripSizeHandler = new GeneralHandler(m_trGrSZ_Scroll);
			m_PickControl.PickChanged = new GeneralHandler(this.checkBox1_CheckedChanged);
			m_PickControl.SelectionChanged = new GeneralHandler(uListBoxCtrl1_SelectedIndexChanged);
			m_PickControl.ClearGripHandler = new GeneralHandler(ClearGrip);
			m_PickControl.GripsMergeHandler = new GeneralHandler(MergeGrips);
		}

		// Clean up any resources being used.
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Name = "PickPPage";
			this.Size = new System.Drawing.Size(204, 364);
		}
		#endregion
		
		private void ChangeCursor()
		{
			// Does nothing unless grip setting is checked; m_Ctrl must already be set.
			if (!m_PickControl.PickChecked) return;
			Cursor c;
			if		(m_PickControl.SelectedIndex == 0) c = m_curR;
			else if (m_PickControl.SelectedIndex == 1) c = m_curG;
			else c = m_curB;
			m_Ctrl.Cursor = c;
		}
		//
		private void m_trGrSZ_Scroll()
		{
			if (m_MeshView == null) return;
			if (m_gripfac == m_PickControl.GripSize) return;
			m_gripfac = m_PickControl.GripSize;
			//
			for (int i=0;i<3;i++)
			{
				// Only grips that hold a point get the new factor, while the pick-point marker is
				// updated regardless.
				Grip pg = m_pGrips1[i];
				if (!pg.IsNull())
				{
					pg.Factor = m_gripfac;
					m_MeshView.SetSceneChanged();
				}
				//
				pg = m_pGrips2[i];
				if (!pg.IsNull())
				{
					pg.Factor = m_gripfac;
					m_MeshView.SetSceneChanged();
				}
			}
			//
			m_grip.Factor = m_gripfac;
			m_MeshView.SetSceneChanged();
		}
		//
		private void checkBox1_CheckedChanged()
		{
			if (m_PickControl.PickChecked)
			{
				m_sv = m_Ctrl.Cursor;
				ChangeCursor();
			}
			else m_Ctrl.Cursor = m_sv;
		}
		//
		private void uListBoxCtrl1_SelectedIndexChanged()
		{
			ChangeCursor();
		}
		//
		private void ClearGrip()
		{
			if (m_MeshView == null) return;
			// Without a placed pick point nothing changes and no redraw is requested.
			if (!m_grip.IsNull()) 
			{
				m_grip.Radius = 0;
				m_MeshView.SetSceneChanged();
			}
		}
		//
		private int[] CompatGrips()
		{
			var al = new ArrayList();
			// Collects the slots set in both arrays; if slots 0 and 2 are set in both and slot 1
			// only in the first, the result is {0, 2}, and with no such slot it is null.
			for (int i=0;i<3;i++) if (!m_pGrips1[i].IsNull() && !m_pGrips2[i].IsNull()) al.Add(i);
			if (al.Count > 0) return al.ToArray(typeof(int)) as int[];
			return null;
		}
		//
		private void MergeGrips()
		//__________________________________________________ Grips on Mesh
		{
			if (m_MeshView == null) return;
			//
			if (m_MeshView.MeshProvider.Count < 2) 
			{
				// Merging needs both a fixed and a movable mesh, so fewer than two meshes stops
				// here.
				MessageBox.Show("Number of meshes must be > 1");
				return;
			}
			//
			var arr = CompatGrips();
			if (arr == null)
			{
				MessageBox.Show("Number of compatible gripsmust be > 0");
				return;
			}
			//
			int lg = arr.Length;
			//
			Microsoft.DirectX.Vector3[] ar1 = new Microsoft.DirectX.Vector3[lg];
			Microsoft.DirectX.Vector3[] ar2 = new Microsoft.DirectX.Vector3[lg];
			// Grip points are local to their mesh, so each is mapped through that mesh's world
			// matrix before the pairs are matched.
			for (int i=0;i<lg;i++)
			{
				Microsoft.DirectX.Matrix m1 = m_MeshView.MeshProvider.GetMMI(m_pGrips1[arr[i]].MeshName).WM;
				Microsoft.DirectX.Matrix m2 = m_MeshView.MeshProvider.GetMMI(m_pGrips2[arr[i]].MeshName).WM;
				//
				var v = m_pGrips1[arr[i]].PVec;
				ar1[i] = Microsoft.DirectX.Vector3.TransformCoordinate(v, m1);
				//
				v = m_pGrips2[arr[i]].PVec;
				ar2[i] = Microsoft.DirectX.Vector3.TransformCoordinate(v, m2);
			}
			//
			var m = GripAlign.FindTransform(ar1, ar2, false);
			//
			int cnt = m_MeshView.MeshProvider.Count;
			// The single matrix from GripAlign.FindTransform is applied to every movable mesh, and
			// non-movable meshes stay where they are.
			foreach (string key in m_MeshView.MeshProvider.MeshKeys)
			{
				var mmi = m_MeshView.MeshProvider.GetMMI(key);
				if (!mmi.IsMovable) continue;
				mmi.ApplyMatrix(ref m, true);
			}
			// -----------
			m_MeshView.SetSceneChanged();
		}
		//
		public VD3 GetGrip(int ng, int nm)
		{
			VD3 p = VD3.Zero;
			// Out-of-range slot or mesh indices give zero; mesh index 0 reads the fixed set and
			// any other index reads the movable set.
			if (nm >= m_MeshView.MeshProvider.Count || ng >= 3) return p;
			if (nm == 0) return m_pGrips1[ng].Point;
			return m_pGrips2[ng].Point;
		}
		//
		private void SetPickCBS()
		{
			// Ticks F boxes for fixed-set slots and M boxes for movable-set slots with a nonzero
			// point; it never clears a box, and a grip placed exactly at the origin counts as
			// unset.
			for (int nm=0;nm<2;nm++) 
				for (int ng=0;ng<3;ng++)
					if (!GetGrip(ng, nm).IsZero())
					{
						switch (ng)
						{
							case 0: 
								if (nm == 0) m_PickControl.F1Chk = true;
								else m_PickControl.M1Chk = true;
								break;
							case 1: 
								if (nm == 0) m_PickControl.F2Chk = true;
								else m_PickControl.M2Chk = true;
								break;
							default:
								if (nm == 0) m_PickControl.F3Chk = true;
								else m_PickControl.M3Chk = true;
								break;
						}
					}
		}
		//
		public void SetGrip(int ng, string name, VD3 rp, float r)
		{
			Grip grip;
			// The set is chosen by the picked mesh, so a point on a movable mesh with ng 1 goes
			// into m_pGrips2[1].
			if (m_MeshView.MeshProvider.IsMovable(name)) grip = m_pGrips2[ng];
			else                           grip = m_pGrips1[ng];
			//
			grip.MeshName = name;
			grip.Radius = r;
			grip.Point = rp;
			grip.Factor = m_gripfac;
		}
		//
		public bool Pick(int actGrip, int x, int y, bool setgrip, object pickmode)
		{
			bool hitsOnly = !setgrip;
			//
			string meshName = "";
			Microsoft.DirectX.Vector3 ptHit = new Microsoft.DirectX.Vector3();
			float rad = 0;
			bool	ok = m_MeshView.MeshProvider.GetPickPoint(x, y, hitsOnly, ref ptHit, ref meshName, ref rad);
			if (ok) 
			{
				Microsoft.DirectX.Vector3 ptD, ptO;
				m_MeshView.Scene.DirAndOrig(out ptD, out ptO, x, y);
				if (m_gripsrad < 0) m_gripsrad = rad;
				if (setgrip) SetGrip(actGrip, meshName, new VD3(ptHit.X, ptHit.Y, ptHit.Z), m_gripsrad);
				else
				{
					MMI mmi = m_MeshView.MeshProvider.GetMMI(meshName) as MMI;
					// The magenta marker moves only for solid meshes, but the report below is
					// produced for any hit.
					if (mmi != null && mmi.IsSolid) 
					{
						m_grip.Radius = m_gripsrad;
						m_grip.Point = new VD3(ptHit.X, ptHit.Y, ptHit.Z);
						m_grip.DXColor = Color.Magenta;
						m_grip.MeshName = meshName;
						m_grip.Factor = m_gripfac;
					}
					//
					string txt = $"Point({-ptHit.X*0.001:0.000},{ptHit.Y * 0.001:0.000},{ptHit.Z * 0.001:0.000})\n";
					// The report negates X and scales by 0.001 with three decimals, so a hit at
					// (1500, 200, -30) prints Point(-1.500,0.200,-0.030).
					if (m_MeshView.AskPointHandler != null) 
					{
						// The point, ray direction and camera up vector get the same X negation as
						// the report text.
						var p = new VD3(-ptHit.X, ptHit.Y, ptHit.Z);
						var dir = new VD3(-ptD.X, ptD.Y, ptD.Z);
						//
						var camUp = m_MeshView.Scene.Camera.UpVector;
						var cUp = new VD3(-camUp.X, camUp.Y, camUp.Z);
						//
						var s = m_MeshView.AskPointHandler(ref p, ref dir, ref cUp, pickmode);
						// A null answer returns true at once, skipping the dialog, the log and the
						// redraw request.
						if (s == null) return ok;
						txt += s;
					}
					else txt += "Scene: " + meshName;
					//
					var dlg = new StringInfoDlg();
					dlg.Info = txt;
					dlg.ShowDialog();
					if (dlg.ShowInLogP()) LogWin.Default.Log.Write(txt);
				}
				// -----------
				m_MeshView.SetSceneChanged();
			}
			return ok;
		}
		//
		#region IMeshViewPropertyPage Members

		public IMeshViewControl MeshView
		{
			// Pick, GetGrip and SetGrip use this without a null check, so it must be set before
			// they run.
			set {m_MeshView = value;}
		}

		public Control HostedControl
		{
			// Control whose cursor this page swaps; it is used without a null check.
			set { m_Ctrl = value;}
		}

		public void SyncPage(bool save_to_mesh)
		{
			// Save to MeshView ?!!
			if (save_to_mesh && m_MeshView != null)
			{
				// Each grip is removed before it is added, so repeated saves keep one entry per
				// grip rather than adding another.
				for (int i=0;i<3;i++)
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
                // Loading binds every grip to the current mesh view, which may be null.
                for (int i=0; i<3; i++)
                {
                    m_pGrips1[i].MeshViewControl = m_MeshView;
                    m_pGrips2[i].MeshViewControl = m_MeshView;
                }
                m_grip.MeshViewControl = m_MeshView;
            }
		}

		public void OnIdle()
		{
			// The clear button is enabled only when a mesh view is set and a pick point exists.
			if (m_MeshView != null) m_PickControl.EnableClearBtn(!m_grip.IsNull());
			else m_PickControl.EnableClearBtn(false);
			//
		}

		public bool OnMouseEvt(MouseEventArgs e)
		{
			if (m_MeshView != null) 
			{
				// Clicks are intercepted while either the mesh view's pick mode or the page's grip
				// setting is on.
				if (m_MeshView.PickMode || m_PickControl.PickChecked) // pick or set grip ?
				{
					// mouse is released
					if (m_mb == 0 && (e.Button == MouseButtons.Left))
					{
						object pim = null;
						if (m_MeshView.PickModeSelector != null) pim = m_MeshView.PickModeSelector.Current;
						// In pick mode the click reports a point; otherwise it stores a grip for
						// the selected slot. A hit switches the active mode off, so each mode
						// handles one click.
						if (Pick(m_PickControl.SelectedIndex, e.X, e.Y, !m_MeshView.PickMode, pim))
						{
							if (!m_MeshView.PickMode) m_PickControl.PickChecked = false;
							else
							{
								m_MeshView.PickMode = false;
							}
						}
						// Checkboxes are refreshed after every attempt, hit or miss, and the false
						// return marks the click as consumed here.
						SetPickCBS();
						m_mb = e.Button;
						return false; 
					}
				}
				m_mb = e.Button;
				// -------------
				if (!m_PickControl.PickChecked && m_MeshView.GetBoundBox().Visible 
					&& m_MeshView.ThisTarget != ETarget.TargetGrip)
				{
					// While grip setting is off and the bound box is visible, hovering over one of
					// its grips switches to the move cursor, and moving off it restores the saved
					// cursor.
					m_MeshView.GetBoundBox().GripType = m_MeshView.GetBoundBox().IsPicked(m_MeshView.Scene, e.X, e.Y);
					if (m_MeshView.GetBoundBox().GripType != GripType.GripNone)
					{
						if (m_Ctrl.Cursor != Cursors.SizeAll)
						{
							m_sv = this.Cursor;
							m_Ctrl.Cursor = Cursors.SizeAll;
						}
					}
					else
					{
						if (m_sv != null)
						{
							m_Ctrl.Cursor = m_sv;
							m_sv = null;
						}
					}
				}
			}
			return true;
		}

		public void OnMouseWheelEvt(MouseEventArgs e)
		{
		}
		#endregion
	}

}

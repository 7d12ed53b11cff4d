using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using melvania.CorrLib;
using melvania.lib.MaskView;
using melvania.lib.RSParm;
using melvania.lib.RSPShow;
using melvania.processing.markers;
using melvania.processing.mflib.project;
using melvania.processing.mflib.work;
using norlania.lib.math.geom;
using SysaVio;

namespace melvania.SdkEx.Processing
{
	/// <summary>
	/// The Maint tab: the tree of the loaded scan's project, and for the calibration panel the
	/// marker steps (pointing at markers on a picture, showing the markers found) and the amplitude
	/// dependency of the scene's planes. The pane keeps no settings of its own.
	/// </summary>
	public class ucMaint : UserControl
	{
		private TreeView m_tree;

		public ucMaint()
		{
			m_tree = new TreeView() { Dock = DockStyle.Fill };
			Controls.Add(m_tree);
		}

		/// <summary>
		/// The scan file and the files of its project directory.
		/// </summary>
		public void UpdateProjectTree(ISingleScan scp)
		{
			// The processing thread calls this; the tree is filled on the window's thread (this
			// pane's own handle may not exist yet while its tab has not been shown).
			Control owner = IsHandleCreated ? this : TopLevelControl;
			if (owner != null && owner.IsHandleCreated && owner.InvokeRequired)
			{
				owner.Invoke(new MethodInvoker(delegate { UpdateProjectTree(scp); }));
				return;
			}
			m_tree.Nodes.Clear();
			if (scp == null)
				return;
			TreeNode root = m_tree.Nodes.Add(scp.ScanFileName);
			if (Directory.Exists(scp.ProjectDirectory))
				foreach (string f in Directory.GetFiles(scp.ProjectDirectory))
					root.Nodes.Add(Path.GetFileName(f));
			root.Expand();
		}

		public void SyncUp(ProjectParameters filters, IVParams processPrefs, IVParams scanPrefs)
		{
		}

		public void SyncDown(ProjectParameters filters, IVParams processPrefs, IVParams scanPrefs)
		{
		}

		public void Save()
		{
		}

		/// <summary>
		/// The operator points at the markers on the picture (picture cells, row 0 at the bottom);
		/// closing the window without OK points at none.
		/// </summary>
		public int[,] AskMarkers(RSPadCS rsp)
		{
			List<Point> pts = new List<Point>();
			using (FMaskView f = new FMaskView(SingleScan.MVParams, true))
			{
				f.SetContent(new UVRSPShow(rsp, SingleScan.MVParams));
				f.View.SetActiveTool("scanner to point");
				((GripTool)f.View.GetTool("scanner to point")).Action = delegate(object s, EventArgs e) { pts.Add((Point)s); };
				f.Text = "Point at the markers";
				if (f.ShowDialog() != DialogResult.OK)
					pts.Clear();
			}
			int[,] res = new int[pts.Count, 2];
			for (int i = 0; i < pts.Count; i++)
			{
				res[i, 0] = pts[i].X;
				res[i, 1] = rsp.RSP.Grid.NY - 1 - pts[i].Y;
			}
			return res;
		}

		/// <summary>
		/// Shows the picture in the 2D view with the markers found on it; the calibration goes on
		/// with the same markers.
		/// </summary>
		public Markers ShowWithMarkers(RSPadCS rsp, Markers mm, SphericalRayDeflector defl)
		{
			uc2DView v = SingleScan.m_uc2d;
			if (v != null)
				v.Invoke(new MethodInvoker(delegate
				{
					UVRSPShow uv = new UVRSPShow(rsp, SingleScan.MVParams);
					uv.ProjPoint = defl;
					v.SetContent(uv);
					if (v.MarkersControl != null)
						v.MarkersControl.Markers = mm;
				}));
			return mm;
		}

		/// <summary>
		/// The range error by amplitude on the planes the operator marks in the scene's pictures:
		/// the table, pictures and correction file beside the scan; the correction file goes to
		/// applyCor. Closing a picture without OK calibrates nothing.
		/// </summary>
		public void SceneAmpDep(MFScene scene, bool varAmp, bool bigPlane, Action<string> applyCor)
		{
			RSPadCS[] pics = new RSPadCS[scene.NAreas];
			for (int i = 0; i < pics.Length; i++)
			{
				pics[i] = scene.TrialBuild(i);
				// the operator marks the planes on the picture (its user mask); none marked, the
				// picture is one plane
				using (FMaskView f = new FMaskView(SingleScan.MVParams, true))
				{
					f.SetContent(new UVRSPShow(pics[i], SingleScan.MVParams) { ActiveMaskName = "bUserMask" });
					f.Text = "Mark the planes";
					if (f.ShowDialog() != DialogResult.OK)
						return;
				}
			}
			RayInfoEx rays = scene.Scan.Conf;
			AmpDepCorr corr = new MFFindOptXTalk(pics, rays).FindAmpDependency(varAmp, bigPlane);
			applyCor(SaveAmpDependency.SaveAmpDep(scene.Scan, rays, corr, pics, varAmp));
		}
	}
}

/*
 * Two pages of the 3D control's tool windows. The navigation page edits the scene's keyboard steps
 * and writes each change straight back. The camera page shows the eye and the point looked at.
 * Both reload from the scene in OnStateChanged.
 */
using System;
using System.Windows.Forms;

namespace melvania.dx.DxControl
{
	/// <summary>The "Navigation" tool window: the steps of the keyboard and toolbar navigation.</summary>
	public class DXCNavigationPage : UserControl, IDXControlPropertyPage
	{
		private readonly DXControl m_dxctrl;
		private readonly NumericUpDown m_shift = new NumericUpDown(), m_rotate = new NumericUpDown(), m_zoom = new NumericUpDown();
		/// <summary>
		/// m_sync is set while OnStateChanged loads the controls. Without it, each assignment would
		/// fire ValueChanged and push partly loaded steps back to the scene.
		/// </summary>
		private bool m_sync;

		public DXCNavigationPage(DXControl dx)
		{
			m_dxctrl = dx;
			Height = 90;
			int y = 4;
			// Each row holds a label, a control, its maximum and its decimal places. Shift gets 0
			// decimals and an increment of 1000; the other two get 1 decimal and an increment of
			// 0.1.
			foreach (object[] r in new object[][] { new object[] { "Shift step", m_shift, 1e9m, 0m }, new object[] { "Rotate step, deg", m_rotate, 90m, 1m }, new object[] { "Zoom step", m_zoom, 10m, 2m } })
			{
				NumericUpDown n = (NumericUpDown)r[1];
				Controls.Add(new Label { Text = (string)r[0], Left = 4, Top = y + 2, Width = 100 });
				n.Left = 108; n.Top = y; n.Width = 80;
				n.Maximum = (decimal)r[2]; n.DecimalPlaces = (int)(decimal)r[3];
				n.Increment = n.DecimalPlaces == 0 ? 1000 : 0.1m;
				n.ValueChanged += delegate { if (!m_sync) SyncDown(); };
				Controls.Add(n);
				y += 28;
			}
			OnStateChanged();
		}

		private void SyncDown()
		{
			S3DirectX s = m_dxctrl.Scene;
			s.KeyboardShiftStep = (float)m_shift.Value;
			s.KeyboardRotateStep = (float)m_rotate.Value;
			s.KeyboardZoomStep = (float)m_zoom.Value;
		}

		public void OnStateChanged()
		{
			S3DirectX s = m_dxctrl.Scene;
			m_sync = true;
			// Values above a control's maximum are clamped, e.g. a rotate step of 120 shows as 90.
			// The scene keeps 120 until the user edits a value.
			m_shift.Value = Math.Min(m_shift.Maximum, (decimal)s.KeyboardShiftStep);
			m_rotate.Value = Math.Min(m_rotate.Maximum, (decimal)s.KeyboardRotateStep);
			m_zoom.Value = Math.Min(m_zoom.Maximum, (decimal)s.KeyboardZoomStep);
			m_sync = false;
		}
	}

	/// <summary>The "Cameras" tool window: where the camera stands and looks.</summary>
	public class DXCCamSettingsPage : UserControl, IDXControlPropertyPage
	{
		private readonly DXControl m_dxctrl;
		private readonly Label m_info = new Label { Dock = DockStyle.Fill };

		public DXCCamSettingsPage(DXControl dx)
		{
			m_dxctrl = dx;
			Height = 60;
			Controls.Add(m_info);
			OnStateChanged();
		}

		public void OnStateChanged()
		{
			Camera c = m_dxctrl.Scene.Camera;
			// Coordinates are shown with at most three decimals.
			m_info.Text = string.Format("Eye: {0:0.###} {1:0.###} {2:0.###}\nLooks at: {3:0.###} {4:0.###} {5:0.###}",
				c.CameraPosition.X, c.CameraPosition.Y, c.CameraPosition.Z, c.PointToLookAt.X, c.PointToLookAt.Y, c.PointToLookAt.Z);
		}
	}
}

/*
 * Paints each row itself: the constructor turns on fixed-height owner drawing, and the draw
 * override fills each row with a color chosen by its index, outlines it, and writes a one-based
 * grip label that is marked when the row is selected.
 */
using System;
using System.Windows.Forms;
using System.Resources;

namespace melvania.rs.DxMesh
{
	/// <summary>
	/// Owner-drawn list box that shows colored grip entries
	/// </summary>
	public class UListBoxCtrl : System.Windows.Forms.ListBox
	{
		/// <summary>
		/// Three colors, so index 3, the fourth row, wraps back to red.
		/// </summary>
		private System.Drawing.Color[] listBoxColors 
			= new System.Drawing.Color[]
			  {
				  System.Drawing.Color.Red, 
					System.Drawing.Color.Green,
					System.Drawing.Color.Blue
			  };

		/// <summary>
		/// ctor
		/// </summary>
		public UListBoxCtrl()
		{
			// Rows then share one ItemHeight and are painted by OnDrawItem.
			DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			Items.Clear();
		}

		protected override void OnMeasureItem(System.Windows.Forms.MeasureItemEventArgs mie)
		{
			int height = this.ItemHeight;
		}

		protected override void OnDrawItem(System.Windows.Forms.DrawItemEventArgs e)
		{
			e.DrawBackground();
			// Index is -1 when there is no item to paint, so only the background and focus box are
			// drawn.
			if (e.Index < 0)
			{
				e.DrawFocusRectangle();
				return;
			}
			// The fill colour is chosen by row index, cycling through listBoxColors for grip
			// rows.
			System.Drawing.Brush myBrush = 
				new System.Drawing.SolidBrush(listBoxColors[e.Index % listBoxColors.Length]);

			e.Graphics.FillRectangle(myBrush, e.Bounds);
			e.Graphics.DrawRectangle(System.Drawing.SystemPens.WindowText,
				e.Bounds);

			bool selected =
				(e.State & DrawItemState.Selected) == DrawItemState.Selected;
			// For example, the second row reads "Grip #2 SEL." when selected.
			string strType = selected?"SEL.":"";

			e.Graphics.DrawString(
				"Grip #" + (e.Index + 1).ToString() + " " + strType,
				this.Font, 
				new System.Drawing.SolidBrush(System.Drawing.Color.Black), 
				e.Bounds.X + 1, 
				e.Bounds.Y + 1);
			e.DrawFocusRectangle();
		}
	}
}

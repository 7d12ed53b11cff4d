/*
 * Paints every list item itself, filling it with red, green or blue in turn, drawing a border, and
 * writing a one-based "Grip" label that gets "SEL." when the item is selected.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace melvania.rs.DxMesh
{
	public class UListBoxCtrl : System.Windows.Forms.ListBox
	{
		Color[] listBoxColors = {
			Color.Red,
			Color.Green,
			Color.Blue
		};

		public UListBoxCtrl()
		{
			this.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.Items.Clear();
		}

		protected override void OnMeasureItem(MeasureItemEventArgs mie)
		{
			int Height = this.ItemHeight;
		}

		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			e.DrawBackground();
			// The background is painted first, so a call with index -1, which has no item, still
			// clears its area.
			if (e.Index < 0)
				return;

			// The colour repeats every three items: index 4 gives 4 % 3 = 1, which is green.
			Brush listBoxItemBrush= new SolidBrush(listBoxColors[e.Index % listBoxColors.Length]);
			e.Graphics.FillRectangle(listBoxItemBrush, e.Bounds);
			e.Graphics.DrawRectangle(System.Drawing.SystemPens.WindowText, e.Bounds);

			string selected = ((e.State & DrawItemState.Selected) == DrawItemState.Selected) ? "SEL." : "";
			e.Graphics.DrawString("Grip #"+ (e.Index+1) + " " + selected, this.Font, new SolidBrush(Color.Black), e.Bounds.X + 1, e.Bounds.Y + 1);
			e.DrawFocusRectangle();
		}

	}
}

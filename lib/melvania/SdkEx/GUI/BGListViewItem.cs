/*
 * Shows one background parameter set as a row of list-view cells and copies edits back to it.
 * Create picks this class when Units is "IU" and the length-unit subclass for any other value. The
 * constructor runs SyncUp(params), which loads the fields, divides min, max and step by
 * UnitFactor, and lays out the cells. Because cells can be edited in place, SyncDown() parses them
 * back into the fields. SyncDown(params) does that first, then multiplies by the factor and writes
 * the parameter object. Saturate has no cell, so it moves only through the property and the
 * parameter object.
 */
using System.Windows.Forms;
using System.Drawing;
using melvania.lib.MaskView;

namespace melvania.SdkEx.GUI
{
	internal class BGListViewItem : ListViewItem
	{
		public bool UseNegative;
		private Color m_MaxColor;
		private Color m_MinColor;
		private double m_MaxValue = 0;
		private double m_MinValue = 0;
		private double m_DistStep;
		private bool m_period = false;
		private bool m_saturate = false;

		private int m_VisibilityRank = 1;
		protected string m_sUnits;
		/// <summary>
		/// Alpha is held apart from the colours: the MaxColor setter and the Alpha setter both
		/// stamp it onto m_MaxColor, so picking a new max colour keeps the chosen transparency,
		/// while MinColor is stored as given.
		/// </summary>
		private byte m_a;

		/// <summary>
		/// These hiding properties only forward to the base; Browsable(false) keeps them out of a
		/// PropertyGrid, so it lists the Parameters group instead of the inherited ListViewItem
		/// members.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.Category("Appearance")]
		public new string ToolTipText { get => base.ToolTipText; set => base.ToolTipText = value; }

		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.Category("Behavior")]
		public new ListViewGroup Group { get => base.Group; set => base.Group = value; }

		[System.ComponentModel.Category("Behavior")]
		[System.ComponentModel.Browsable(false)]
		public new string ImageKey { get => base.ImageKey; set => base.ImageKey = value; }

		[System.ComponentModel.Category("Display")]
		[System.ComponentModel.Browsable(false)]
		public new int IndentCount { get => base.IndentCount; set => base.IndentCount = value; }

		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.Category("Filter Values")]
		public new object Tag { get => base.Tag; set => base.Tag = value; }

		[System.ComponentModel.Category("Filter Values")]
		[System.ComponentModel.Browsable(false)]
		public new ListViewItem.ListViewSubItemCollection SubItems => base.SubItems;

		[System.ComponentModel.Category("Filter Values")]
		[System.ComponentModel.Browsable(false)]
		public new Font Font { get => base.Font; set => base.Font = value; }

		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.Category("Filter Values")]
		public new Color ForeColor { get => base.ForeColor; set => base.ForeColor = value; }

		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.Category("Filter Values")]
		public new Color BackColor { get => base.BackColor; set => base.BackColor = value; }

		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.Category("Filter Values")]
		public new bool Checked { get => base.Checked; set => base.Checked = value; }

		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.Category("Filter Values")]
		public new int ImageIndex { get => base.ImageIndex; set => base.ImageIndex = value; }

		[System.ComponentModel.Category("Filter Values")]
		[System.ComponentModel.Browsable(false)]
		public new int StateImageIndex { get => base.StateImageIndex; set => base.StateImageIndex = value; }

		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.Category("Filter Values")]
		public new string Text { get => base.Text; set => base.Text = value; }

		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.Category("Filter Values")]
		public new bool UseItemStyleForSubItems { get => base.UseItemStyleForSubItems; set => base.UseItemStyleForSubItems = value; }

		public static BGListViewItem Create(MaskViewParamsBackgroundsBackground ipars)
		{
			string units = ipars.Units;
			// A switch on a null string takes the default branch, so null units also give the
			// length-unit subclass.
			switch (units)
			{
				case "IU":
					return new BGListViewItem(ipars);
				default:
					return new BGListViewItemLU(ipars);
			}
		}

		public BGListViewItem(MaskViewParamsBackgroundsBackground iv): base(iv.NAME)
		{
			SyncUp(iv);
		}

		[System.ComponentModel.Category("Parameters")]
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.Description("Visibility Rank")]
		public int VisibilityRank { get=>m_VisibilityRank; set => m_VisibilityRank = value; }

		[System.ComponentModel.Description("MaxColor")]
		[System.ComponentModel.Category("Parameters")]
		public Color MaxColor { get => m_MaxColor; set => m_MaxColor = Color.FromArgb(m_a, value); }

		[System.ComponentModel.Description("MinColor")]
		[System.ComponentModel.Category("Parameters")]
		public Color MinColor { get => m_MinColor; set => m_MinColor = value; }

		[System.ComponentModel.Description("MaxValue")]
		[System.ComponentModel.Category("Parameters")]
		public double MaxValue { get => m_MaxValue; set => m_MaxValue = value; }

		[System.ComponentModel.Category("Parameters")]
		[System.ComponentModel.Description("MinValue")]
		public double MinValue { get => m_MinValue; set => m_MinValue = value; }

		[System.ComponentModel.Category("Parameters")]
		[System.ComponentModel.Description("Step")]
		public double Step { get => m_DistStep; set => m_DistStep = value; }

		[System.ComponentModel.Category("Parameters")]
		[System.ComponentModel.Description("Periodic")]
		public bool Periodic { get => m_period; set => m_period = value; }

		[System.ComponentModel.Description("Saturate")]
		[System.ComponentModel.Category("Parameters")]
		public bool Saturate { get => m_saturate; set => m_saturate = value; }

		[System.ComponentModel.Description("Alpha")]
		[System.ComponentModel.Category("Parameters")]
		public byte Alpha { get => m_a; set
			{
				m_a = value;
				m_MaxColor = Color.FromArgb(m_a, m_MaxColor);
			}
		}

		public virtual void DownUnits() => m_sUnits = SubItems[1].Text;
		public virtual int UnitFactor() => 1;

		public void SyncUp(MaskViewParamsBackgroundsBackground ipars)
		{
			m_VisibilityRank = ipars.VisRank;
			m_MaxColor = Color.FromArgb(ipars.MaxColor);
			m_a = m_MaxColor.A;
			MinColor = Color.FromArgb(ipars.MinColor);
			Step = ipars.Step;
			Periodic = ipars.Periodic;
			Saturate = ipars.Saturate;
			// The int cast drops any fraction, so a stored 2500.7 becomes 2500 before scaling.
			MaxValue = (double)(int)ipars.MaxValue;
			MinValue = (double)ipars.MinValue;
			// This is set before UnitFactor is called, because the length-unit subclass derives
			// its factor from this string.
			m_sUnits = ipars.Units;

			// With units "mm" the factor is 1000, so a stored MaxValue of 2500 and Step of 100 are
			// shown as 2.5 and 0.1; a factor of 0 skips scaling.
			int fac = UnitFactor();
			if(fac != 0)
			{
				MaxValue /= fac;
				MinValue /= fac;
				Step /= fac;
			}
			SyncUp();
		}

		/// <summary>
		/// Cell layout is 0 name, 1 units, 2 rank, 3 and 4 empty cells whose back colours show
		/// MinColor and MaxColor, 5 min, 6 max, 7 step, 8 periodic; SyncDown() reads the same
		/// indices, so both must change together.
		/// </summary>
		public virtual void SyncUp()
		{
			// The name is saved before the clear and put back into cell 0, so the row keeps its
			// label.
			string s = Text;
			this.SubItems.Clear();
			// If this were left true, WinForms would draw every cell in the item's colours and the
			// two swatches would not show.
			this.UseItemStyleForSubItems = false;
			SubItems[0].Text = s;
			SubItems.Add(m_sUnits);
			SubItems.Add(VisibilityRank.ToString());
			SubItems.Add("");
			ListViewItem.ListViewSubItem _lvsi = this.SubItems[3];
			_lvsi.BackColor = this.MinColor;
			SubItems.Add("");
			_lvsi = this.SubItems[4];
			_lvsi.BackColor = this.MaxColor;
			SubItems.Add(MinValue.ToString());
			SubItems.Add(this.MaxValue.ToString());
			SubItems.Add(this.Step.ToString());
			SubItems.Add(this.Periodic.ToString());
		}

		public void SyncDown(MaskViewParamsBackgroundsBackground ipars)
		{
			// Edited cells are read first, so the values written are what the row shows. A shown
			// MaxValue of 2.5 in mm becomes 2500, and the uint cast drops any fraction, so 2.5
			// with a factor of 1 is written as 2.
			SyncDown();
			ipars.VisRank = (byte)m_VisibilityRank;
			int fac = UnitFactor();
			if(fac != 1)
			{
				ipars.MaxValue = (double)(uint)(MaxValue * fac);
				ipars.MinValue = (MinValue * fac);
				ipars.Step = (Step * fac);
			}
			else
			{
				ipars.MaxValue = (double)(uint)MaxValue;
				ipars.MinValue = MinValue;
				ipars.Step = Step;
			}
			ipars.MaxColor = MaxColor.ToArgb();
			ipars.MinColor = MinColor.ToArgb();
			ipars.Periodic = Periodic;
			ipars.Saturate = Saturate;
			ipars.Units = m_sUnits.ToString();
		}

		/// <summary>
		/// The rank cell must parse as an int and the periodic cell as True or False, otherwise
		/// int.Parse or bool.Parse throws and no field after it is updated.
		/// </summary>
		public void SyncDown()
		{
			DownUnits();
			this.VisibilityRank = int.Parse(this.SubItems[2].Text);
			this.MinColor = this.SubItems[3].BackColor;
			// The max swatch is taken with its own alpha and m_a follows it, which the MaxColor
			// setter would not do, because that setter reapplies the old alpha.
			this.m_MaxColor= this.SubItems[4].BackColor;
			this.m_a = this.m_MaxColor.A;
			// Min and max are parsed as doubles, like the step, so a fractional value shown
			// after a unit conversion is read back.
			this.MinValue = norlania.lib.math.InvDouble.Parse(SubItems[5].Text);
			this.MaxValue = norlania.lib.math.InvDouble.Parse(this.SubItems[6].Text);
			this.Step = norlania.lib.math.InvDouble.Parse(SubItems[7].Text);
			this.Periodic = bool.Parse(SubItems[8].Text);
		}

	}
}

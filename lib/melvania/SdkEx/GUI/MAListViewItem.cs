/*
 * Shows a mask as a list-view row and copies edits back to it, using one of four item kinds that
 * Create chooses. These are an int value with "mm" or "mcm" units, an int value with any other
 * units or none, a double value, or no value. The base constructor lays out the shared cells, and
 * each value subclass fills cell 1 from its own field. SyncDown() reads the edited cells into the
 * fields, and SyncDown(params) writes the fields to the parameter object, with each override
 * calling the base first. Value setters clamp to the mask's min and max and warn through MsgErr.
 */
using melvania.lib.MaskView;
using melvania.SdkEx.Processing;
using System.Windows.Forms;
using System.Drawing;

namespace melvania.SdkEx.GUI
{
	internal class MAListViewItem : ListViewItem
	{
		private string m_name;
		protected string m_sUnits;

		private int m_VisRank;
		private Color m_col;
		/// <summary>
		/// The Color setter applies this alpha to any new colour, and the Alpha setter reapplies it
		/// to m_col.
		/// </summary>
		private byte m_a;
		private bool m_UseIn3D = false;

		[System.ComponentModel.Category("Filter Values")]
		[System.ComponentModel.Description("Use In 3D")]
		public bool UseIn3D { get => m_UseIn3D; set => m_UseIn3D = value; }

		[System.ComponentModel.Description("Visibility Rank")]
		[System.ComponentModel.Category("Filter Values")]
		[System.ComponentModel.Browsable(false)]
		public int VRank { get => m_VisRank; set => m_VisRank = value; }
		
		[System.ComponentModel.Category("Filter Values")]
		[System.ComponentModel.Description("Color")]
		public Color Color { get => m_col; set => m_col = Color.FromArgb(m_a, value); }

		[System.ComponentModel.Description("Alpha")]
		[System.ComponentModel.Category("Filter Values")]
		public byte Alpha { get => m_a; set
			{
				m_a = value;
				m_col = Color.FromArgb(m_a, m_col);
			}
		}

		[System.ComponentModel.Browsable(false)]
		public string Name { get => m_name; }

		public static MAListViewItem Create(MaskViewParamsMasksMask ipars)
		{
			// ValueSpecified is tested first, so a mask with both flags set gets an int item.
			if(ipars.ValueSpecified)
			{
				if(ipars.Units != null && ipars.Units != "")
				{
					string units = ipars.Units;
					switch (units)
					{
						case "mm":
						case "mcm": return new MAListViewItemVLU(ipars);
					}
				}
				return new MAListViewItemV(ipars);
			}
			if (ipars.DValueSpecified)
				return new MAListViewItemVD(ipars);
			return new MAListViewItem(ipars);
		}

		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.Category("Appearance")]
		public new string ToolTipText { get => base.ToolTipText; set => base.ToolTipText = value; }

		[System.ComponentModel.Category("Behavior")]
		[System.ComponentModel.Browsable(false)]
		public new ListViewGroup Group { get => base.Group; set => base.Group = value; }

		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.Category("Behavior")]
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

		[System.ComponentModel.Category("Filter Values")]
		[System.ComponentModel.Browsable(false)]
		public new Color BackColor { get => base.BackColor; set => base.BackColor = value; }

		[System.ComponentModel.Category("Filter Values")]
		[System.ComponentModel.Browsable(false)]
		public new bool Checked { get => base.Checked; set => base.Checked = value; }

		[System.ComponentModel.Category("Filter Values")]
		[System.ComponentModel.Browsable(false)]
		public new int ImageIndex { get => base.ImageIndex; set => base.ImageIndex = value; }

		[System.ComponentModel.Category("Filter Values")]
		[System.ComponentModel.Browsable(false)]
		public new int StateImageIndex { get => base.StateImageIndex; set => base.StateImageIndex = value; }

		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.Category("Filter Values")]
		public new string Text { get => base.Text; set => base.Text = value; }

		[System.ComponentModel.Category("Filter Values")]
		[System.ComponentModel.Browsable(false)]
		public new bool UseItemStyleForSubItems { get => base.UseItemStyleForSubItems; set => base.UseItemStyleForSubItems = value; }

		/// <summary>
		/// Subclass constructors call this before their own bodies run, so the virtual SyncUp here
		/// already runs the subclass override while its value field still holds the default. Each
		/// subclass therefore calls SyncUp again at its end.
		/// </summary>
		protected MAListViewItem(MaskViewParamsMasksMask ipars): base(ipars.NAME)
		{
			m_name = ipars.NAME;
			m_UseIn3D = ipars.UseIn3D;
			m_sUnits = (ipars.Units!=null && ipars.Units!="") ? ipars.Units : "-";
			m_VisRank = ipars.VisRank;
			m_col = Color.FromArgb(ipars.Color);
			m_a = m_col.A;
			SyncUp();
		}

		/// <summary>
		/// SyncDown() reads cells 3 to 5 by these same indices, and the value subclasses read and
		/// write cell 1, so a new cell has to go after index 5.
		/// </summary>
		public virtual void SyncUp()
		{
			this.UseItemStyleForSubItems = false;
			SubItems.Clear();
			SubItems[0].Text = m_name;
			SubItems.Add("");
			SubItems.Add(m_sUnits);
			SubItems.Add(m_VisRank.ToString());
			SubItems.Add("");
			ListViewItem.ListViewSubItem _lvsi = SubItems[4];
			_lvsi.BackColor = m_col;
			SubItems.Add(m_UseIn3D.ToString());
		}

		public virtual void SyncDown()
		{
			m_VisRank = int.Parse(SubItems[3].Text);
			m_col = SubItems[4].BackColor;
			m_UseIn3D = bool.Parse(SubItems[5].Text);
		}

		public virtual void SyncDown(MaskViewParamsMasksMask ipars)
		{
			SyncDown();
			ipars.VisRank = (byte)m_VisRank;
			ipars.Color = m_col.ToArgb();
			ipars.UseIn3D = m_UseIn3D;
		}
	}
	internal class MAListViewItemV : MAListViewItem
	{
		protected int m_val;
		protected int m_min = -2147483648;
		protected int m_max = 2147483647;


		[System.ComponentModel.Category("Filter Values")]
		[System.ComponentModel.Description("Value")]
		public virtual int Value { get => m_val; set {
				if (value > m_max)
				{
					m_val = m_max;
					MsgErr.War(14, "Too big value, max is " + m_max.ToString());
				}
				else if (value < m_min)
				{
					MsgErr.War(9, "Too small value, min is " + m_min.ToString());
					m_val = m_min;
				}
				else
					m_val = value;
			} }

		public MAListViewItemV(MaskViewParamsMasksMask ipars) : base(ipars)
		{
			m_val = ipars.Value;
			m_min = ipars.MinValue;
			m_max = ipars.MaxValue;
			// This runs again because the base constructor's SyncUp showed m_val before it was
			// loaded, when it was still 0.
			SyncUp();
		}


		public override void SyncUp()
		{
			base.SyncUp();
			SubItems[1].Text = m_val.ToString();
		}
		public override void SyncDown()
		{
			base.SyncDown();
			this.m_val = int.Parse(SubItems[1].Text);
		}
		public override void SyncDown(MaskViewParamsMasksMask ipars)
		{
			// base.SyncDown(ipars) already reaches this class's SyncDown() through virtual
			// dispatch, so cell 1 has been parsed before Value is written.
			base.SyncDown(ipars);
			SyncDown();
			ipars.Value = m_val;
		}
	}
	internal class MAListViewItemVLU : MAListViewItemV
	{
		private LengthUnits m_Units = LengthUnits.mcm;

		[System.ComponentModel.Description("Units")]
		[System.ComponentModel.Category("Filter Values")]
		public LengthUnits Units { get => m_Units; set
			{
				// m_Units changes before the rescale, so the Value setter clamps against the new
				// unit's bounds. Integer division truncates: 2500 in mcm becomes 2 in mm, and
				// switching back gives 2000.
				if(m_Units != value)
				{
					m_Units = value;
					if (value == LengthUnits.mm)
						Value /= 1000;
					else
						Value *= 1000;
				}
				m_Units = value;
				m_sUnits = m_Units.ToString();
			}
		}

		[System.ComponentModel.Description("Value")]
		[System.ComponentModel.Category("Filter Values")]
		public override int Value
		{
			get => m_val;
			set
			{
				if (Units == LengthUnits.mcm)
					base.Value = value;
				else
				{
					// The bounds stay at mcm scale and are divided here with integer division, so
					// a MaxValue of 50000 allows at most 50 in mm.
					if (value > m_max / 1000)
					{
						MsgErr.War(15, "Too big value, max is " + (m_max / 1000).ToString());
						m_val = m_max / 1000;
					}
					else if (value < m_min / 1000)
					{
						MsgErr.War(10, "Too small value, min is " + (m_min / 1000).ToString());
						m_val = m_min / 1000;
					}
					else
						m_val = value;
				}
			}
		}

		public MAListViewItemVLU(MaskViewParamsMasksMask ipars):base(ipars)
		{
			// The parameters hold values at mcm scale, so a mask in mm with a stored Value of 3000
			// shows 3.
			m_Units = (m_sUnits == "mm") ? LengthUnits.mm : LengthUnits.mcm;
			if (m_Units == LengthUnits.mm)
				m_val /= 1000;
			SyncUp();
		}

		public override void SyncDown(MaskViewParamsMasksMask ipars)
		{
			// After the base writes m_val, a value in mm is scaled back up, so 3 shown is stored
			// as 3000; mcm values are written unchanged.
			base.SyncDown(ipars);
			ipars.Units = m_sUnits;
			if (m_Units == LengthUnits.mm)
				ipars.Value = m_val * 1000;
		}
	}

	internal class MAListViewItemVD : MAListViewItem
	{
		private double m_val;
		/// <summary>
		/// These bounds are open until the constructor loads MinValueD and MaxValueD.
		/// </summary>
		protected double m_min = double.MinValue;
		protected double m_max = double.MaxValue;

		[System.ComponentModel.Category("Filter Values")]
		[System.ComponentModel.Description("Value")]
		public double Value
		{
			get => m_val ; set
			{
				if (value > m_max)
				{
					m_val = m_max;
					MsgErr.War(17, "Too big value, max is " + m_max.ToString());
				}
				else if (value < m_min)
				{
					MsgErr.War(11, "Too small value, min is " + m_min.ToString());
					m_val = m_min;
				}
				else
					m_val = value;
			}
		}

		public MAListViewItemVD(MaskViewParamsMasksMask ipars) : base(ipars)
		{
			m_val = ipars.DValue;
			m_min = ipars.MinValueD;
			m_max = ipars.MaxValueD;
			SyncUp();
		}

		public override void SyncUp()
		{
			base.SyncUp();
			SubItems[1].Text = m_val.ToString();
		}
		public override void SyncDown()
		{
			base.SyncDown();
			// Like the int variant, this stores the parsed cell without clamping it to m_min and
			// m_max.
			this.m_val = norlania.lib.math.InvDouble.Parse(SubItems[1].Text);
		}
		public override void SyncDown(MaskViewParamsMasksMask ipars)
		{
			base.SyncDown(ipars);
			SyncDown();
			ipars.DValue = m_val;
		}
	}
}

/*
 * Background item in length units: UnitFactor is 1000 when the units string is "mm" and 1
 * otherwise, and changing Units rescales min, max and step by 1000 in the matching direction.
 */
using melvania.lib.MaskView;

namespace melvania.SdkEx.GUI
{
	internal class BGListViewItemLU : BGListViewItem
	{
		private LengthUnits m_Units = LengthUnits.mcm;

		public BGListViewItemLU(MaskViewParamsBackgroundsBackground ipars) : base(ipars)
		{
			this.m_Units = (ipars.Units== "mm") ? LengthUnits.mm : LengthUnits.mcm;
		}

		[System.ComponentModel.Description("Units")]
		[System.ComponentModel.Category("Parameters")]
		public LengthUnits Units { get => m_Units; set {
				// Switching to mm divides, so a MinValue of 500 becomes 0.5; the cells keep the
				// old numbers until SyncUp() runs.
				if (this.m_Units != value)
				{
					if (value == LengthUnits.mm)
					{
						MinValue /= 1000.0;
						MaxValue /= 1000.0;
						Step /= 1000.0;
					}
					else
					{
						MinValue *= 1000.0;
						MaxValue *= 1000.0;
						Step *= 1000.0;
					}
				}
				m_Units = value;
				m_sUnits = m_Units.ToString();
			} }
		public override void DownUnits()
		{
			base.DownUnits();
			this.m_Units = (m_sUnits == "mm") ? LengthUnits.mm : LengthUnits.mcm;
		}

		public override int UnitFactor() => (m_sUnits == "mm") ? 1000 : 1;
	}
}

/*
 * Sorts ListView items by the text of one chosen column using StringNumComparer.Default, with an
 * optional descending order. A missing subitem counts as an empty string. Ties on a column other
 * than the first fall back to an ordinal-culture string.Compare of the first column's text.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace melvania.lib.Winc
{
	//幫助列表排序
	public class LVIComparer : IComparer
	{
        private int m_iCol;
        private bool m_bDesc;
        public LVIComparer()
        {
            m_iCol = 0;
            m_bDesc = false;
        }
        public int Column
        {
            get{return m_iCol;}
			set{m_iCol = value;}
        }
        public bool Descending
        {
            get{return m_bDesc;}
			set{m_bDesc = value;}
		}
		public void ReverseOrder() {m_bDesc = !m_bDesc;}
        public virtual int Compare(object x, object y)
        {
            ListViewItem lviX = (ListViewItem)x;
            ListViewItem lviY = (ListViewItem)y;
			
            string strX = "";
            if(m_iCol < lviX.SubItems.Count)
                strX = lviX.SubItems[m_iCol].Text;

            string strY = "";
            if(m_iCol < lviY.SubItems.Count)
                strY = lviY.SubItems[m_iCol].Text;

			// Example: sorting on column 2 with equal texts there compares the items' column-0
			// text instead; when column 0 itself is the sort column, a tie stays 0.
			int iCompare = melvania.lib.Gen.StringNumComparer.Default.Compare(strX, strY);
			if(iCompare == 0 && m_iCol != 0)
			{
				strX = ((ListViewItem)x).SubItems[0].Text; //取第一欄做參考
				strY = ((ListViewItem)y).SubItems[0].Text;
				iCompare = string.Compare(strX, strY);
			}
			// Descending simply negates the result, so ties remain ties.
			if(!m_bDesc)
				return iCompare;
			else
				return(-iCompare);
		}
	}
}

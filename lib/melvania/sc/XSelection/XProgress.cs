/*
 * Adapts a WinForms ProgressBar and an optional text target to the progress interfaces: value,
 * increment and maximum pass straight to the bar, while text goes to the target.
 */
using System;
using System.Windows.Forms;
using melvania.lib.Gen;
using melvania.lib.HWEnv;

namespace melvania.sc.XSelection {
	public class XProgress : IProgress1, IProgress {
		public XProgress( ProgressBar b, object txt) {
			m_bar = b;
			m_txt = txt;
		}

		public void SetText( string str) {
			if ( m_txt == null)
				return;
			// An IStatusText target takes precedence over a Control's Text; any other target
			// ignores the text.
			IStatusText st = m_txt as IStatusText;
			if ( st != null) {
				((IStatusText)m_txt).StatusText = str;
				return;
			}
			if ( m_txt is Control) {
				((Control)m_txt).Text = str;
			}
		}

		public void SetProgress( int val) {
			m_bar.Value = val;
		}
		
		public int Progress {
			get { return m_bar.Value; }
		}
		
		public void Increment( int val) {
			m_bar.Increment( val);
		}
		
		public int ProgressMax {
			get { return m_bar.Maximum; }
			set { m_bar.Maximum = value; }
		}
		
		private ProgressBar m_bar;
		private object		m_txt;
		
		}
	}

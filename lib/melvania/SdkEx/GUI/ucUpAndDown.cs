using System.ComponentModel;
using System.Windows.Forms;

namespace melvania.SdkEx.GUI
{
	/// <summary>
	/// A NumericUpDown whose value cannot be changed with the mouse wheel.
	/// </summary>
	public class ucUpAndDown : System.Windows.Forms.NumericUpDown
	{
		private System.ComponentModel.Container components = null;

		public ucUpAndDown()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint (pe);
        }
        /// <summary>
        /// The base is not called, so wheel scrolling never changes the value or raises
        /// ValueChanged.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs pe)
        {
        }

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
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
			components = new System.ComponentModel.Container();
		}
		#endregion
	}
}

using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using melvania.lib.GUIInterfaces;
using melvania.lib.RSParm;
using melvania.lib.Winc;

namespace melvania.rs.DxMesh {
	/// <summary>	6Dbgl[XgRg[
	/// </summary>
	public class MeshLV : UserControl, IMLVControl, ISyncParamsEx {
		private const int LVM_FIRST = 0x1000;
		private const int LVM_GETCOLUMNORDERARRAY = LVM_FIRST + 59;
		private const int LVM_GETCOLUMN = LVM_FIRST + 95;
		private const int LVCF_ORDER = 0x20;

		/// <summary>{^bN
		/// </summary>
		private ColumnHeader m_chName;
		private ColumnHeader m_chNum;
		private ColumnHeader m_chStatus;
		private ColumnHeader m_chVis;

		/// <summary>IvVAE@X
		/// </summary>
		private ComboBox m_cmbName;

		/// <summary>oCh
		/// </summary>
		private IMLVInfoProvider m_ip;

		/// <summary>bVS@ViB[POj
		/// </summary>
		private Hashtable m_mht;

		/// <summary>J[Rg[POj
		/// </summary>
		private Hashtable m_cht;

		private int m_mxnum;

		/// <summary>[gXgr[
		/// </summary>
		private ListView m_listView;

		/// <summary>R|bvj[
		/// </summary>
		private ContextMenu m_contextMenu;

		/// <summary>cmatch[
		/// </summary>
		private ToolTip m_toolTip;

		/// <summary>Rs|[Lg}N[Ej
		/// </summary>
		private IContainer components;

		/// <summary>pm_x~XX
		///  m_chStatus.Widthu^Cv
		/// </summary>
		private melvania.dx.DxControl.WCaptureLoss m_win;

		[DllImport("user32.dll")]
		private static extern int GetScrollPos(IntPtr hWnd,int nBar);

		[DllImport("user32.dll")]
		private static extern bool SendMessage(IntPtr hWnd,int msg,
				int wParam,ref LV_COLUMN lParam);
		[DllImport("user32.dll")]
		private static extern bool SendMessage(IntPtr hWnd,int msg,
				int wParam,int[] lParam);

		protected override void OnLoad(EventArgs e) {
			m_win=new melvania.dx.DxControl.WCaptureLoss();
			m_win.AssignHandle(m_listView.Handle);
		}

		private bool m_canChangeStatus=true;

		public MeshLV() {
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// VeItȊȍ
			m_chName=new ColumnHeader();
			m_chName.Text="Name";
			m_chName.Width=100;
			m_chNum=new ColumnHeader();
			m_chNum.Text="##";
			m_chNum.TextAlign=HorizontalAlignment.Right;
			m_chNum.Width=20;
			m_chStatus=new ColumnHeader();
			m_chStatus.Text="Status";
			m_chStatus.TextAlign=HorizontalAlignment.Center;
			m_chStatus.Width=22;
			m_chVis=new ColumnHeader();
			m_chVis.Text="Visible";
			m_chVis.TextAlign=HorizontalAlignment.Center;
			m_chVis.Width= 22;

			m_cmbName=new ComboBox();
			m_cmbName.Size=new Size(0,0);
			m_cmbName.Location=new Point(0,0);
			m_cmbName.DropDownStyle=ComboBoxStyle.DropDownList;
			m_listView.Controls.Add(m_cmbName);
			m_cmbName.Hide();
			// Ey
			//     *    CX^X ML[_[^
			m_cmbName.SelectedIndexChanged +=
				new EventHandler(this.cmbName_SelectedIndexChanged);
			m_cmbName.LostFocus +=new EventHandler(this.cmbName_LostFocus);
			m_cmbName.KeyPress +=new KeyPressEventHandler(this.cmbName_KeyPress);

			// CX^X settings
			m_listView.Activation=ItemActivation.TwoClick;
			m_listView.AllowColumnReorder=true;
			m_listView.AutoArrange=false;		// linux,mono pbN
			m_listView.ContextMenu=m_contextMenu;
			m_listView.FullRowSelect=true;
			m_listView.GridLines=true;
			m_listView.HideSelection=false;
			m_listView.ListViewItemSorter=null;
			m_listView.Scrollable=true;		// linux,mono nileEmc
			m_listView.View=View.Details;
#if WITH_CHECK_BOXES
			chkbInit();
#endif

			// Eybnh
			m_listView.ColumnClick+=new ColumnClickEventHandler(listView_ColumnClick);
			m_listView.DoubleClick+=new EventHandler(listView_DoubleClick);;
			// Ebn JbkE~߂邽߃}EXbZ[W LVM_GETITEMRECT
			m_toolTip.SetToolTip(m_listView,"");
#if !linux
			m_listView.MouseMove+=new MouseEventHandler(listView_MouseMove);
#endif

			m_mht=new Hashtable();
			m_cht=new Hashtable();
		}

		void ISyncParamsEx.SyncDown(melvania.lib.RSParm.IVParams pars) {
			foreach(DictionaryEntry dee in m_cht) {
				pars.GetSection(m_sect).Set( m_pfx+((string)dee.Key),
					((ColumnHeader)dee.Value).Width);
			}
		}
		void ISyncParamsEx.SyncUp(melvania.lib.RSParm.IVParams pars) {
			IParams ipa=pars.GetSection(m_sect);
			if(null == ipa) { return; }
			foreach(DictionaryEntry dee in m_cht) {
				string nam=m_pfx+((string)dee.Key);
				if( ipa.Has(nam) ) {
					int wid=ipa.GetInt(nam);
					((IMLVControl)this).SetColumnWidth((string)dee.Key,wid);
				}
			}
		}

		static private string m_pfx="LV_";
		static private string m_sect=m_pfx+"ColumnsWidth";

		[Conditional("WITH_CHECK_BOXES")]
		private void chkbInit() {
			// _CŔ
			m_listView.CheckBoxes=true;
			m_listView.ItemCheck+=new ItemCheckEventHandler(listView_ItemCheck);
		}

		/// <summary>gpĂ郊\[XɁAbvƂɃv[ufBX|[Y͋
		/// </summary>
		protected override void Dispose(bool disposing) {
			if( disposing ) {
				if (components != null) {
					components.Dispose();
				}
				m_ip=null;
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		private void InitializeComponent() {
			this.components=new System.ComponentModel.Container();
			this.m_listView=new System.Windows.Forms.ListView();
			this.m_contextMenu=new System.Windows.Forms.ContextMenu();
			this.m_toolTip=new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			this.m_listView.Dock=System.Windows.Forms.DockStyle.Fill;
			this.m_listView.Name="m_listView";
			this.m_listView.Size=new System.Drawing.Size(263, 439);
			this.m_listView.TabIndex=2;
			this.m_contextMenu.Popup+=
				new System.EventHandler(this.contextMenu_Popup);
			// m_toolTip
			this.m_toolTip.AutoPopDelay=9000;
			this.m_toolTip.InitialDelay=1000;
			this.m_toolTip.ReshowDelay=500;
			this.m_toolTip.ShowAlways = true;
			// Control
			this.Controls.AddRange(new System.Windows.Forms.Control[] { this.m_listView });
			this.DockPadding.Bottom=1; // z paint SݒɐŏIsłȂ PAINT.NET ɏ悹
			this.DockPadding.Right=1;
			this.Name="MeshLV";
			this.Size=new System.Drawing.Size(264, 440);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>RNVbNiCxgOj
		/// </summary>
		private void listView_ColumnClick(object sender,ColumnClickEventArgs e) {
			if( sender != (object)m_listView ){ return; }
			LVIComparer icmp=m_listView.ListViewItemSorter as LVIComparer;
			if(null == icmp) {
				icmp=new LVIComparer();
				icmp.Column=e.Column;
				m_listView.Sorting=SortOrder.None;	// I
				m_listView.ListViewItemSorter=icmp;
			}
			else if(e.Column == icmp.Column) {
				icmp.ReverseOrder();
			}
			else {
				icmp.Column=e.Column;
				icmp.Descending=false;
			}
			m_listView.Sort();
		}

		/// <summary>new bVSAht@CgxgɉՂ
		/// </summary>
		private void addItem(MLVItem vi) {
			m_mht.Add(vi.Text,vi);
			m_listView.Items.Add(vi);
		}
		/// <summary>keyɗĂMLVIԂ
		/// </summary>
		/// <param name="name">bVSz
		/// </param>
		/// <returns>w̃lVS݂Ȃꍇ null
		/// </returns>
		private MLVItem findItem(string name) {
			return (m_mht[name] as MLVItem);
		}
		private MLVItem findItem(int idx) {
			if( idx>=m_listView.Items.Count ){ return null; }
			return (m_listView.Items[idx] as MLVItem);
		}


		/// <summary>new bVZ@ɉՂ
		/// </summary>
		private void addColumn(ColumnHeader ch) {
			m_cht.Add(ch.Text,ch);
			m_listView.Columns.Add(ch);
		}
		private ColumnHeader findColumn(string name) {
			return (m_cht[name] as ColumnHeader);
		}
		private ColumnHeader findColumn(int idx) {
			if( idx>=m_listView.Columns.Count ){ return null; }
			return m_listView.Columns[idx];
		}

		/// <summary>bVĂ
		/// </summary>
		private void _initLV(IMLVInfoProvider mip) {
			ListView v=m_listView;
			v.Clear();
			m_mht.Clear();
			m_cht.Clear();
			m_mxnum=0;
			addColumn(m_chName);
			addColumn(m_chNum);
			addColumn(m_chVis);
			addColumn(m_chStatus);
			m_ip=mip;
			if(null == m_ip) { return; }

			IMLVControl IV=this;
			string[] clms=m_ip.DataColumns;
			if(null != clms) {
				foreach(string clm in clms) {
					IV.AddColumn(clm);
				}
			}
			clms=m_ip.MeshKeys;
			if(null != clms) { foreach(string s in clms) {
				IV.AddMesh(s,m_ip.IsVisible(s),m_ip.GetStatus(s));
			}}

		}

		#region IMLVControl C^[tFCXΉ
		IMLVInfoProvider IMLVControl.InfoProvider {
			get { return m_ip; }
		}

		object IMLVControl.HostObject {
			get { return (object)this; }
		}

		ListView IMLVControl.ListView {
			get { return m_listView; }
		}

		void IMLVControl.Init(IMLVInfoProvider mip) {
			m_listView.BeginUpdate();
			try {
				_initLV(mip);
			}
			finally {
				m_listView.EndUpdate();
			}
		}

		bool IMLVControl.CanChangeStatus {
			get { return m_canChangeStatus; }
			set { m_canChangeStatus=value; }
		}

		void IMLVControl.AddColumn(string name) {
			if( null != findColumn(name) ){ return; }
			ColumnHeader ch=new ColumnHeader();
			ch.Text=name;
			ch.TextAlign=HorizontalAlignment.Right;
			ch.Width=name.Length*12;
			addColumn(ch);
		}
		void IMLVControl.RemoveColumn(string name) {
			ColumnHeader ch=findColumn(name);
			if( null == ch ){ return; }
			if(ch.Index < 4){ return; }	// Ȃ m_inxgDeϕ
			foreach(ListViewItem itm in m_listView.Items) {
				if(ch.Index < itm.SubItems.Count) { itm.SubItems.RemoveAt(ch.Index); }
			}
			m_listView.Columns.Remove(ch);
			m_cht.Remove(name);
		}

		string[] IMLVControl.ColumnNames {
			get {
				int sz=m_listView.Columns.Count;
				string[] rt=new string[sz];
				for(int i=0;i<sz;i++) {
					rt[i]=m_listView.Columns[i].Text;
				}
				return rt;
			}
		}

		int IMLVControl.GetColumnWidth(string name) {
			ColumnHeader ch=findColumn(name);
			if(null == ch){ return -11; }
			return ch.Width;
		}
		int IMLVControl.SetColumnWidth(string name,int newWid) {
			ColumnHeader ch=findColumn(name);
			if(null == ch){ return -11; }
			int oldWid=ch.Width;
			ch.Width=newWid;
			return oldWid;
		}

		void IMLVControl.AddMesh(string key,bool bVis,MeshStatus sta) {
			if(null != findItem(key) ){ return; }
			addItem(new MLVItem(key,m_mxnum++,bVis,sta));
		}
		void IMLVControl.RemoveMesh(string key) {
			MLVItem itm=findItem(key);
			if( null == itm ){ return; }
			m_listView.Items.Remove(itm);
			m_mht.Remove(key);
		}

		void IMLVControl.SelectMesh(string key) {
			ListViewItem itm=findItem(key);
			if( null == itm ){ return; }
			m_listView.SelectedItems.Clear();
			itm.EnsureVisible();
			itm.Selected=true;
		}

		string[] IMLVControl.OrderedKeys() {
			int i=m_listView.Items.Count;
			string[] rt=new string[i];
			for(i=0;i<(rt.Length);i++) {
				rt[i]=m_listView.Items[i].Text;
			}
			return rt;
		}

		void IMLVControl.SetMeshVisible(string key,bool newVis) {
			MLVItem itm=findItem(key);
			if(null == itm){ return; }
			itm.MLVSetVis(newVis);
		}

		void IMLVControl.SetMeshStatus(string key,MeshStatus newSta) {
			MLVItem itm=findItem(key);
			if(null == itm){ return; }
			itm.MLVSetSta(newSta);
		}

		// <summary>bVf[^
		// </summary>
		// <param name="meshKey">bVz
		// </param>
		// <param name="colName">sz
		// </param>
		// <param name="data">val
		// </param>
		void IMLVControl.SetMeshData(string meshKey,string colName,object data) {
			MLVItem itm=findItem(meshKey);
			if( null == itm ){ return; }
			ColumnHeader ch=findColumn(colName);
			if( null == ch ){ return; }
			int idx=ch.Index;
			itm.MLVSetData(idx,data);
		}

		void IMLVControl.ClearMeshData(string meshKey) {
			MLVItem itm=findItem(meshKey);
			if( null == itm ){ return; }
			itm.MLVClearData();
		}

		void IMLVControl.ClearAllData() {
			foreach(MLVItem itm in m_listView.Items) {
				itm.MLVClearData();
			}
		}

		#endregion IMLVControl C^[tFCXΉ

		/// <summary>LVItemCheckyxgnh
		/// 
		///  ItemCheckEventHandler
		/// </summary>
		private void listView_ItemCheck(object sender,ItemCheckEventArgs ea) {
		
		}

		/// <summary>LVItem_Cubĺ@FItemDoubleClickCMouse|CԂۂɂ̃Cxg͏Di
		/// </summary> 
		private void listView_DoubleClick(object sender,EventArgs ea) {
			// Xg[ DoubleClickEventHandler
			// ImgԈ(iImageIndex)Ή܂ł
			// StateImageIconؑւgӔCłȂȂΕs v
			if( sender != (object)m_listView ){ return; }
			if( null == m_ip ){ return; }
			// th̃bZ[W DoubleClick->MouseDown->MouseMove->
			// ǗŁAWALKARROUND
			Keys modkey=Control.ModifierKeys;
			bool exclu=( 0!= ((int)Keys.Shift & (int)modkey) );
			if(exclu && !m_canChangeStatus) { return; }
			ListView v=m_listView;
			Point pt=v.PointToClient(Control.MousePosition);
			MLVItem itm=v.GetItemAt(pt.X,pt.Y) as MLVItem;
			if( null == itm ) { return; }
			if(!itm.Selected){ return; }
			string name=itm.Text;

			if(!(m_win.HorHwnd == IntPtr.Zero)) {
				int hpos=GetScrollPos(m_win.HorHwnd,0);
				pt.X+=hpos;
			}
			ColumnHeader ch=pointXToColumn(itm,pt.X);

			if( m_chStatus == ch ){ 
				exclu=true;
				if(!m_canChangeStatus) { return; }
			}
			else if( m_chName == ch ){ return; }

			v.BeginUpdate();
			try {
				v.SelectedItems.Clear();
				if( exclu ) {
					MeshStatus s=m_ip.UserChangeStatus(name);
					itm.MLVSetSta(s);
				}
				else {
					bool b=m_ip.UserChangeVisible(name);
					itm.MLVSetVis(b);
				}
				itm.Selected=true;
			}
			finally {
				v.EndUpdate();
			}
		}

		/// <summary>bẼVi/vZbVp[ĆGꂽɌĂяoÂ
		/// </summary>
		private void cmbName_SelectedIndexChanged(object sender,EventArgs ea) {
			MLVItem itm=m_cmbName.Tag as MLVItem;
			if(null == itm) { return; } // Ɏ gڑ Or 񓯊    
			int i=m_cmbName.SelectedIndex;
			if(0 > i){ return; }
			string name=m_cmbName.Items[i] as string;
			
			m_ip.UserSceneChange(itm.Text,name);
		}

		/// <summary>bẼVi/vf@̕
		/// </summary>
		private void cmbClear() {
			m_cmbName.Hide();
			m_cmbName.Tag=null;
			m_cmbName.Items.Clear();
		}
		private void cmbName_LostFocus(object sender,EventArgs ea) { cmbClear(); }
		private void cmbName_KeyPress(object sender,KeyPressEventArgs ea) {
			if('\r' == ea.KeyChar || '\x1B'==ea.KeyChar) { cmbClear(); }
		}

		/// <summary>LVItem_Cubĺ@Fbv\
		/// </summary>
		private void listView_MouseMove(object sender,MouseEventArgs ea) {
			ListView v=m_listView;
			MLVItem itm=v.GetItemAt(0,ea.Y) as MLVItem;
			ToolTip tt=m_toolTip;
			if(null==itm) {
				tt.SetToolTip(v,"");
				return;
			}
			string mitt=null;
			if(null != m_ip) {
				mitt=m_ip.GetToolTip(itm.Text);
			}
			if(null == mitt) { mitt=itm.Text; }
			if( mitt.Equals(tt.GetToolTip(v)) ) { return; }
			tt.SetToolTip(v,mitt);
		}

		/// <summary>Ei邦ɌĂяo
		/// </summary>
		private void contextMenu_Popup(object sender,EventArgs ea) {
			if(sender != (object)m_contextMenu ) { return; }
			if( null == m_ip ){ return; }
			ContextMenu cm=(ContextMenu)sender;
			ListView v=m_listView;
			System.Collections.ArrayList al=new System.Collections.ArrayList();
			// خԂ܂łdIԂɁAtH[JXꂽ̂݃^[Qbg
			ListViewItem itm=v.FocusedItem;
			if(null == itm || itm.Selected) {
				al.AddRange(v.SelectedItems);
			}
			else { 
				al.Add(itm);
				itm.EnsureVisible();
				itm.Selected=true;
			}
			int i=al.Count;
			string[] names=new string[i];
			for(i=0;i<names.Length;i++) {
				names[i]=((ListViewItem)al[i]).Text;
			}
			al=null;
			IMLVControl ILV=this;
			CXMCmd cManager=new CXMCmd(ILV,names);
			cm.MenuItems.Clear();
			MenuItem mi;
			VFN fnt1=new VFN(cManager.toggleVis);
			VFN fnt2=new VFN(cManager.setVis);
			VFN fnt3=new VFN(cManager.unsetVis);
			VFN fnt4=new VFN(cManager.fixedSta);
			VFN fnt5=new VFN(cManager.movableSta);
			VFN fnt6=new VFN(cManager.excludedSta);
			if(names.Length > 0) {
				mi=new MenuItem("Toggle Visible",EH.New(v,fnt1));
				cm.MenuItems.Add(mi);
				mi=new MenuItem("Set Visible",EH.New(v,fnt2));
				cm.MenuItems.Add(mi);
				mi=new MenuItem("Unset Visible",EH.New(v,fnt3));
				cm.MenuItems.Add(mi);
				bool fvs=ILV.CanChangeStatus;
				mi=new MenuItem("-");
				cm.MenuItems.Add(mi);
				mi=new MenuItem("Make Fixed",EH.New(v,fnt4));
				mi.Enabled=fvs;
				cm.MenuItems.Add(mi);
				mi=new MenuItem("Make Movable",EH.New(v,fnt5));
				mi.Enabled=fvs;
				cm.MenuItems.Add(mi);
				mi=new MenuItem("Make Excluded",EH.New(v,fnt6));
				mi.Enabled=fvs;
				cm.MenuItems.Add(mi);
				mi=new MenuItem("-");
				cm.MenuItems.Add(mi);
				mi=new MenuItem("Clear data",EH.New(v,new VFN(cManager.clearData)));
				cm.MenuItems.Add(mi);
			}
			MenuItem[] cmOthers=m_ip.OnContextMenu(names);
			if(null == cmOthers || 0 == cmOthers.Length) { return; }
			mi=new MenuItem("-");
			cm.MenuItems.Add(mi);
			foreach(MenuItem i0 in cmOthers) {
				cm.MenuItems.Add(i0);
			}
		}

		private int columnOrder(string name) {
			ColumnHeader ch=findColumn(name);
			if(null == ch) { return -1; }
			LV_COLUMN lvc=new LV_COLUMN();
			lvc.mask=LVCF_ORDER;
			bool succ=SendMessage(m_listView.Handle,LVM_GETCOLUMN,ch.Index,ref lvc);
			if(!succ) { return -1; }
			int rt=lvc.iOrder;
			return rt;
		}
		private int columnLeft(ColumnHeader ch) {
			ListView v=m_listView;
			int[] idxArr=columnsOrderArray();
			if(null == idxArr) { // ^，^JɁnull ֋ߊOnull Ԃ Jɐ悤Ȃ񕜋
				return AutoScrollPosition.X+v.ClientRectangle.Size.Width;
			}
			ListView.ColumnHeaderCollection cols=v.Columns;
			int clmSz=cols.Count;
			Rectangle brc=v.Items[0].Bounds;
			int pos=brc.Left;
			for(int i=0;i<clmSz;i++) {
				ColumnHeader c0=cols[idxArr[i]];
				if(ch == c0) { return pos; }
				pos+=c0.Width;
			}
			return pos;
		}
		private int[] columnsOrderArray() {
			int szC=m_listView.Columns.Count;
			int[] rt=new int[szC];
			bool succ=SendMessage(m_listView.Handle,LVM_GETCOLUMNORDERARRAY,
				szC,rt);
			if(!succ) { return null; }
			return rt;
		}
		private ColumnHeader pointXToColumn(MLVItem vi,int ptX) {
			ListView v=m_listView;
			int[] idxArr=columnsOrderArray();
			if(null == idxArr) { return null; }
			ListView.ColumnHeaderCollection cols=v.Columns;
			int clmSz=cols.Count;
			Rectangle rc=vi.Bounds;	// Bounds LVM_GETITEMRECT
			int i;
			int pos=ptX;
			ColumnHeader rt=null;
			for(i=0;i<clmSz;i++) {
				ColumnHeader c0=cols[idxArr[i]];
				int colW=c0.Width;
				if(colW >= pos) { // EĆ100pBbg 3<=100
					rt=c0;
					break;
				}
				pos-=colW;
			}
			return rt;
		}

		private struct LV_COLUMN {
			public uint mask;
			public int fmt;
			public int cx;
			public string pszText;
			public int cchTextMax;
			public int iSubItem;
			public int iImage;
			public int iOrder;
		}

		#region LVItem_̕ꏈ
		/// <summary>bVItemigbVVXe̕\vgj
		/// </summary>
		private class MLVItem : ListViewItem {
			private static string _staString(MeshStatus sta) {
				switch(sta) {
					case MeshStatus.Excluded: return "X";
					case MeshStatus.Fixed: return "F";
					case MeshStatus.Movable: return "M";
					default: return "?";
				}
			}

			/// <summary>IMLVControl.AddMeshΉ
			/// </summary>
			internal MLVItem(string txt,int num,bool bVis,MeshStatus sta) : base(txt) {
				UseItemStyleForSubItems=false;
				// StyleAi,B(ImageIndex)OKit
				SubItems.Add(num.ToString("00"));
				SubItems.Add("");
				MLVSetVis(bVis);
				SubItems.Add("");
				MLVSetSta(sta);
			}

			#region bVVXẽ^[tFCX֐
			/// <summary>IvÂñĿ TŜ
			/// </summary>
			internal void _MLVSetVis(bool newVis) {
				ListViewSubItem vis=SubItems[2];
				vis.Text = newVis ? "V" : "-";
				vis.BackColor = newVis ? Color.LightGreen : Color.LightGray;
			}
			/// <summary>IvÂñĿ
			/// </summary>
			internal void MLVSetVis(bool newVis) { _MLVSetVis(newVis); }

			internal void MLVSetSta(MeshStatus newSta) {
				ListViewSubItem sta=SubItems[3];
				sta.Text=_staString(newSta);
			}

			internal void MLVSetData(int idx,object data) {
				while(idx>=SubItems.Count) { SubItems.Add(""); }
				SubItems[idx].Text=(null == data ? "" : data.ToString());
			}

			internal void MLVClearData() {
				for(int i=4;i<SubItems.Count;i++) {
					SubItems[i].Text="";
				}
			}
			#endregion bVVXẽ^[tFCX֐
		}
		#endregion LVItem_̕ꏈ

		#region CxgnhqX
		private class EH {
			private ListView m_lv;
			private VFN m_cmd;
			private EH(ListView v,VFN fn) { m_lv=v; m_cmd=fn; }
			private void DoCmd(object sender,EventArgs ea) {
				if(null == m_cmd ) { return; }
				m_lv.BeginUpdate();
				try {
					m_cmd();
				}
				finally {
					m_lv.EndUpdate();
				}
			}
			internal static EventHandler New(ListView v,VFN fn) {
				EH eh=new EH(v,fn);
				return new EventHandler(eh.DoCmd);
			}
		}
		#endregion CxgnhqX

		private delegate void VFN();
		/// <summary>QdelegatẽNX
		/// </summary>
		private class CXMCmd {
			private IMLVControl m_ic;
			private IMLVInfoProvider m_ip;
			private string[] m_names;
			internal CXMCmd(IMLVControl ic,string[] names) {
				m_ic=ic;
				m_ip=ic.InfoProvider;
				m_names=names;
			}
			internal void toggleVis() {
				foreach(string name in m_names) {
					m_ic.SetMeshVisible(name,m_ip.UserChangeVisible(name));
				}
			}
			internal void setVis() {
				foreach(string name in m_names) {
					m_ic.SetMeshVisible(name,m_ip.UserSetVisible(name,true));
				}
			}
			internal void unsetVis() {
				foreach(string name in m_names) {
					m_ic.SetMeshVisible(name,m_ip.UserSetVisible(name,false));
				}
			}
			internal void fixedSta() {
				foreach(string name in m_names) {
					m_ic.SetMeshStatus(name,
						m_ip.UserSetStatus(name,MeshStatus.Fixed));
				}
			}
			internal void movableSta() {
				foreach(string name in m_names) {
					m_ic.SetMeshStatus(name,
						m_ip.UserSetStatus(name,MeshStatus.Movable));
				}
			}
			internal void excludedSta() {
				foreach(string name in m_names) {
					m_ic.SetMeshStatus(name,
						m_ip.UserSetStatus(name,MeshStatus.Excluded));
				}
			}
			internal void addMesh() {
				string name=m_ip.UserMeshAdd();
				if(null == name) { return; }
				m_ic.AddMesh(name,m_ip.IsVisible(name),m_ip.GetStatus(name));
				m_ic.SelectMesh(name);
			}
			internal void removeMesh() {
				foreach(string name in m_names) {
					if(!m_ip.UserMeshRemove(name)) { continue; }
					m_ic.RemoveMesh(name);
				}
			}
			internal void clearData() {
				foreach(string name in m_names) {
					m_ic.ClearMeshData(name);
				}
			}
		}
	} // class MeshLV
} // namespace melvania.rs.DxMesh

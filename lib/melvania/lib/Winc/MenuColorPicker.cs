/*
 * A tool-strip split button that offers a menu of colour swatches, one item per Color-valued
 * property of UserColorTable, each named after the property and tagged with its colour. Pressing
 * the button redraws any swatch whose colour has changed in UserColorTable.Table. Choosing an item
 * hides all items, hands the click to CallBack, shows the items again and makes the chosen item
 * the button's default.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Design;
using System.Reflection;
using melvania.lib.Gen;




namespace melvania.lib.Winc {
	internal class MenuColorPicker:ToolStripSplitButton{
        public ColorSelected CallBack;

        /// <summary>
        /// Matches items to properties by name and redraws only when the stored Tag differs from
        /// the table's current colour. The cast assumes every item carries a Color tag, as
        /// PopulateDropDown sets, and an exception for one pair is logged without stopping the
        /// loop.
        /// </summary>
        private void UpdateColors(ToolStripItemCollection col) {
            PropertyInfo[] propertyInfos = typeof(UserColorTable).GetProperties();

            foreach (ToolStripItem item in col) {
                foreach (PropertyInfo info in propertyInfos) {
                    try {
                        object propertyValue = info.GetValue(UserColorTable.Table, null);

                        if (!(propertyValue is Color))
                            continue;

                        if (item.Name != info.Name) continue;

                        Color color = (Color)propertyValue;

                        if (color == ((Color)item.Tag)) break;
                        Bitmap image = new Bitmap(32, 32);
                        using (Graphics g = Graphics.FromImage(image)) {
                            g.Clear(color);
                            // The border is drawn at width and height minus one so that its right
                            // and bottom edges fall inside the 32×32 bitmap.
                            g.DrawRectangle(SystemPens.ControlText, 0, 0, image.Width - 1, image.Height - 1);
                        }
                        item.Image = image;
                        item.Tag = color;
                        break;
                    } catch (Exception exc) {
                        LogWin.TraceError(exc);
                    }
                }
            }
        }

        protected override void OnMouseDown(MouseEventArgs e) {
            base.OnMouseDown(e);
            UpdateColors(this.DropDown.Items);
        }

        protected override void OnDropDownItemClicked(ToolStripItemClickedEventArgs e){
            base.OnDropDownItemClicked (e);
            if(CallBack!=null){
                try{
                    // Items are hidden while the callback runs, and the finally block shows them
                    // again even if the callback throws.
                    foreach(ToolStripItem i in this.DropDownItems) i.Visible=false;
                     CallBack(e);
                }finally{
                    foreach(ToolStripItem i in this.DropDownItems) i.Visible=true;
                }
            }

            // Runs whether or not a callback is set, so a later click on the button's main part
            // performs a click on the last chosen colour item.
            this.DefaultItem=e.ClickedItem;
        }

        private int dropDownColumnCountValue = 4;
        public bool createMenu = true;
        public MenuColorPicker() {
            // The constructor builds the list-style menu. The column count applies only to the
            // table-layout dropdown built by createToolStripDropDown, and it is read when that
            // dropdown is built.
            DropDown=(ToolStripDropDown)createToolStripDropDownMenu();
            Text = "ProColors &Menu";
        }
        private ToolStripDropDownMenu createToolStripDropDownMenu() {
            ToolStripDropDownMenu dd = new ToolStripDropDownMenu();
            PopulateDropDown(dd);
            return dd;
        }

        private ToolStripDropDown createToolStripDropDown() {
            ToolStripDropDown dd = new ToolStripDropDown();
            PopulateDropDown(dd);
            dd.LayoutStyle=ToolStripLayoutStyle.Table;
            TableLayoutSettings tl=(TableLayoutSettings) dd.LayoutSettings;
            tl.ColumnCount=dropDownColumnCountValue;
            return dd;
        }
        public int dropDownColumnCount{get{return dropDownColumnCountValue;} set{dropDownColumnCountValue=value;}}
        /// <summary>
        /// A property whose getter throws is logged and skipped, so the menu still lists the other
        /// colours.
        /// </summary>
        private void PopulateDropDown(ToolStripDropDown dd) {
            PropertyInfo[] propertyInfos = typeof(UserColorTable).GetProperties();
            foreach (PropertyInfo info in propertyInfos) {
                try {
                    object propertyValue = info.GetValue(UserColorTable.Table, null);

                    if (!(propertyValue is Color))
                        continue;

                    Color color = (Color)propertyValue;

                    Bitmap image = new Bitmap(32, 32);
                    using (Graphics g = Graphics.FromImage(image)) {
                        g.Clear(color);
                        g.DrawRectangle(SystemPens.ControlText, 0, 0, image.Width - 1, image.Height - 1);
                    }
                    ToolStripItem item = new ToolStripMenuItem();
                    item.Image = image;
                    item.Name = item.Text = info.Name;
                    item.Tag = color;
                    dd.Items.Add(item);
                } catch (Exception exc) {
                    LogWin.TraceError(exc);
                }
            }
        }
    }
}

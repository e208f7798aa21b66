/*
 * Builds a context menu whose single item opens a submenu listing every column of the attached
 * DataGridView as a check item, so the user can show or hide columns. The submenu is rebuilt from
 * the grid's current columns each time it opens. Each check item keeps its column in Tag, so a
 * check change writes straight back to that column's Visible. Clicking a check item cancels the
 * next closing of the submenu, which lets several columns be toggled in one visit.
 */
using System;
using System.Windows.Forms;

namespace EVNETO.GUI.Control
{
    internal class ColumnVisibleSettingContextMenuStrip : ContextMenuStrip
    {
        public ColumnVisibleSettingContextMenuStrip()
        {
            Text = "列の表示切替";

            var menuItem = new ToolStripMenuItem(Text);
            Items.Add(menuItem);
            menuItem.DropDownOpening += Item_DropDownOpening;
            menuItem.DropDownItemClicked += MenuItemNotCloseOnDropDownItemClicked;
        }

        public DataGridView Grid { get; set; }
        public int ColumnIndex { get; set; } = -1;
        protected override void OnOpened(EventArgs e) => base.OnOpened(e);

        private void Item_DropDownOpening(object sender, EventArgs e)
        {
            var thisItem = sender as ToolStripMenuItem;
            if (thisItem == null) return;

            // Old items are cleared first so that columns added or removed since the last opening
            // are neither doubled nor stale.
            thisItem.DropDown.Items.Clear();

            // ドロップダウンが非表示になった時のイベントハンドラを追加
            thisItem.DropDownClosed += RootItemDropDownClosed;

            // With no Grid set, the submenu stays empty.
            var g = Grid;
            if (g == null) return;

            foreach (DataGridViewColumn c in g.Columns)
            {
                var radio = new ToolStripMenuItem(c.HeaderText);
                radio.CheckOnClick = true;
                radio.Checked = c.Visible;
                radio.Tag = c;
                radio.CheckedChanged += Item_CheckedChanged;
                thisItem.DropDown.Items.Add(radio);
            }
            // AutoSize is turned off so the fixed 300-pixel height holds however many columns the
            // grid has.
            thisItem.DropDown.AutoSize = false;
            thisItem.DropDown.Height = 300;
        }

        // ドロップダウンが非表示になった時のイベントハンドラ
        private void RootItemDropDownClosed(object sender, EventArgs e)
        {
            // メニューを非表示
            Close();
        }

        private void Item_CheckedChanged(object sender, EventArgs e)
        {
            var radio = sender as ToolStripMenuItem;
            if (radio != null && (radio.Tag is DataGridViewColumn))
                (radio.Tag as DataGridViewColumn).Visible = radio.Checked;
        }


        private void MenuItemNotCloseOnDropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            var clickedItem = e.ClickedItem as ToolStripMenuItem;
            if (clickedItem == null) return;
            if (!clickedItem.CheckOnClick) return;

            var sndr = sender as ToolStripMenuItem;
            // The handler is attached on each such click and removes itself in
            // CancelDropDownClosing, so only the closing that follows this click is cancelled.
            sndr.DropDown.Closing += CancelDropDownClosing;
        }

        private void CancelDropDownClosing(object sender, ToolStripDropDownClosingEventArgs e)
        {
            var sndr = sender as ToolStripDropDown;
            sndr.Closing -= CancelDropDownClosing;
            e.Cancel = true;
        }
    }
}

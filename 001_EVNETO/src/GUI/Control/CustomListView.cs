/*
 * A ListView that swallows mouse messages landing outside any item area and reports them through
 * IsClickedMargin, which raises PropertyChanged when it changes.
 */
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

namespace EVNETO.GUI.Control
{
    public class CustomListView : ListView
    {
        // カスタムリストビュークラス
        public event PropertyChangedEventHandler PropertyChanged;

        private bool _isClickedMargin = false;

        public bool IsClickedMargin
        {
            set
            {
                // PropertyChanged fires only on a real change, so after the first margin click
                // later ones raise nothing until something sets the flag back to false.
                if (_isClickedMargin != value)
                {
                    _isClickedMargin = value;
                    OnPropertyChanged("IsClickedMargin");
                }
            }
            get { return _isClickedMargin; }
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected override void WndProc(ref Message msg)
        {
            if (msg.Msg >= 513 && msg.Msg <= 521)
            {
                // LParam is split into its low 16 bits as x and the bits above as y; for example
                // 0x00140032 gives the point (50, 20).
                Point p = new Point(msg.LParam.ToInt32() & 0xffff, msg.LParam.ToInt32() >> 16);
                var hit = HitTest(p);
                if (hit.Location == ListViewHitTestLocations.None ||
                    hit.Location == ListViewHitTestLocations.BelowClientArea ||
                    hit.Location == ListViewHitTestLocations.RightOfClientArea ||
                    hit.Location == ListViewHitTestLocations.LeftOfClientArea ||
                    hit.Location == ListViewHitTestLocations.AboveClientArea)
                {
                    IsClickedMargin = true;
                    // Returning without calling base.WndProc keeps the ListView from handling this
                    // message at all.
                    return;
                }
            }
            base.WndProc(ref msg);
        }
    }
}

using System;
using System.Windows.Forms;

namespace EVNETO.GUI.Control
{
    /// <summary>
    /// UpDown is raised before every step. A handler that sets Handled stops the default value
    /// change.
    /// </summary>
    public class CustomNumericUpDown : NumericUpDown
    {
        public event UpDownEventHandler UpDown;

        /// <summary>
        /// Delegate type for hooking up change notifications.
        /// </summary>
        public delegate void UpDownEventHandler(object sender, UpDownEventArgs e);

        /// <summary>
        /// Event Args for the event that is fired after the Up/Down buttons have been clicked.
        /// </summary>
        public class UpDownEventArgs : EventArgs
        {
            private readonly bool up;

            internal UpDownEventArgs(bool up)
            {
                Handled = false;
                this.up = up;
            }

            /// <summary>
            /// Indicates whether event has been handled. If this is set to true by the
            /// event handler then base.UpButton/DownButton will not get invoked.
            /// </summary>
            public bool Handled { get; set; }

            /// <summary>
            /// True if event was triggered by Up button, false if by Down button.
            /// </summary>
            public bool Up => up;
        }

        public override void DownButton()
        {
            var e = new UpDownEventArgs(false);

            // With no handler subscribed, Handled stays false and the default step always runs.
            if (UpDown != null)
                UpDown(this, e);

            if (!e.Handled)
                base.DownButton();
        }

        public override void UpButton()
        {
            var e = new UpDownEventArgs(true);

            if (UpDown != null)
                UpDown(this, e);

            if (!e.Handled)
                base.UpButton();
        }
    }
}

/*
 * Shows a small window whose only control is a centred label filling it. The window is shown at
 * construction only when trace is true, and setting Operation replaces the label text.
 */
using System.Drawing;
using System.Windows.Forms;

namespace NorlaRex.Utilities.Utils
{
    /// <summary>
    /// Window of a long run: shown when traced, it shows the step in progress.
    /// </summary>
    public class FrmWorking : Form
    {
        private readonly Label lblOperation = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };

        public FrmWorking(bool trace)
        {
            Text = "Working";
            ClientSize = new Size(320, 80);
            Controls.Add(lblOperation);
            if (trace)
            {
                Show();
            }
        }

        public string Operation
        {
            get { return lblOperation.Text; }
            set
            {
                lblOperation.Text = value;
                // Refresh repaints at once instead of waiting for queued paint messages; a hidden
                // window skips it.
                if (Visible)
                {
                    Refresh();
                }
            }
        }
    }
}

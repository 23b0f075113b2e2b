using System;
using System.Drawing;
using System.Windows.Forms;

namespace HybridStoreTester
{
    // This dialog is used for the Cancel button forms that cancels a long running operation.

    // When the background thread does a long running operation it checks  the CancelClicked property

    public partial class CancelDialog : Form
    {
        public CancelDialog(Form parent)
        {
            InitializeComponent();
            // Manual makes the computed Location win over the designer's CenterParent. For
            // example, a parent at (100,50) sized 800x600 with a 300x160 dialog gives (350,270).
            StartPosition = FormStartPosition.Manual;
            Location = new Point(parent.Location.X + (parent.Width - Width) / 2, parent.Location.Y + (parent.Height - Height) / 2);
        }

        /// <summary>
        /// Set on the UI thread and polled by the worker. It is never reset once true.
        /// </summary>
        public Boolean CancelClicked { get; private set; }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            CancelClicked = true;
            btnCancel.Text = "Cancelling...";
        }

        public void SafeClose()
        {
            if (lblInfo.InvokeRequired == true )
            {
                MethodInvoker mi = delegate ()
                {
                    Close();
                };
                lblInfo.Invoke(mi);
            }
            else
               Close();
        }

        public void SafeSetInfo(String fmt, params object[] args)
        {
            // Formatted on the caller's thread, so a bad format throws there.
            String info = String.Format(fmt, args);
            if (lblInfo.InvokeRequired == true)
            {
                MethodInvoker mi = delegate ()
                {
                    lblInfo.Text = info;
                };
                lblInfo.Invoke(mi);
            }
            else
                lblInfo.Text = info;
        }

    }
}

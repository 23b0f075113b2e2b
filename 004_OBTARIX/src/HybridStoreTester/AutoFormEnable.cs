/*
 * Disables a form for the lifetime of a using block and re-enables it on Dispose, running each
 * Enabled change on the form's UI thread through Invoke when called from another thread.
 */
using System;
using System.Windows.Forms;

namespace HybridStoreTester
{
    class AutoFormEnable : IDisposable
    {
        Form form;
        public AutoFormEnable(Form form)
        {
            this.form = form;
            SafeEnable(false);
        }
        public void SafeEnable(bool enable)
        {
            if (form == null)
                return;
            if (form.InvokeRequired == true)
            {
                MethodInvoker mi = delegate ()
                {
                    form.Enabled = enable;
                };
                form.Invoke(mi);
            }
            else
                form.Enabled = enable;
        }
        public void Dispose()
        {
            if (form == null)
                return;
            SafeEnable(true);
            // Clearing the field makes a second Dispose call do nothing.
            form = null;
        }
    }
}

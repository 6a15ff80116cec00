using System;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.CompilerServices;

namespace WeightScale
{
    public class WaitFormFunc
    {
        /// <summary>
        /// wait is created on loadthread, which runs the form's own modal message loop.
        /// </summary>
        private WaitForm wait;
        private Thread loadthread;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Show()
        {
            loadthread = new Thread(new ThreadStart(LoadingProcess));
            loadthread.Start();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Show(Form parent)
        {
            loadthread = new Thread(new ParameterizedThreadStart(LoadingProcess));
            loadthread.Start(parent);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Close()
        {
            // When the form's window exists, closing is marshalled to its thread with BeginInvoke;
            // loadthread is then null, so the Abort below throws and is ignored.
            if (wait != null && wait.IsHandleCreated)
            {
                wait.BeginInvoke(new MethodInvoker(wait.CloseWaitForm));
                wait = null;
                loadthread = null;
            }

            // If Close runs before the thread has created the form or its window, only the abort
            // stops it.
            try
            {
                loadthread.Abort();
            }
            catch (ThreadAbortException)
            {
                //ignore
            }
            catch (Exception)
            {
                //ignore
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadingProcess()
        {
            wait = new WaitForm();
            wait.ShowDialog();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadingProcess(object parent)
        {
            try
            {
                // A parent that is not a Form1 is passed on as null.
                wait = new WaitForm(parent as Form1);
                wait.ShowDialog();
            }
            catch
            {
                //ignore
            }
        }
    }
}

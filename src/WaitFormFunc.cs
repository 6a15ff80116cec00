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
            // Waits while the thread is still making the form and its window, so that the form is
            // always closed by its own modal loop: an abort inside that loop would leave the other
            // forms disabled under Mono.
            while (loadthread != null && loadthread.IsAlive && (wait == null || !wait.IsHandleCreated))
            {
                Thread.Sleep(10);
            }

            // When the form's window exists, closing is marshalled to its thread with BeginInvoke;
            // loadthread is then null, so the Abort below throws and is ignored.
            if (wait != null && wait.IsHandleCreated)
            {
                wait.BeginInvoke(new MethodInvoker(wait.CloseWaitForm));
                wait = null;
                loadthread = null;
            }

            // Otherwise loadthread has ended or was never started, so the abort stops no running loop.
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

/*
 * Lets only one copy of the app run, using a named mutex; a second launch shows a Chinese or
 * English message and shuts down.
 */
using System;
using System.Windows;
using System.Threading;
namespace seltalor
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {

        /// <summary>
        /// Kept in a static field so the mutex stays referenced while the app runs.
        /// </summary>
        private static Mutex mMutex = null;
        protected override void OnStartup(StartupEventArgs e)
        {
            mMutex = new Mutex(true, "seltalor");
            // A zero timeout tests ownership without blocking and returns false when another
            // process already holds the mutex.
            if (mMutex.WaitOne(0, false))
            {
                base.OnStartup(e);
            }
            else
            {
                string message = null;
                // Only the exact culture name "zh-CN" gets the Chinese text.
                if (Thread.CurrentThread.CurrentCulture.Name.Equals("zh-CN"))
                {
                    message = "系统已打开过了，不能重复打开";
                }
                else
                {
                    message = "The system has already been opened, it cannot be opened repeatedly";
                }
                MessageBox.Show(message, "");
                this.Shutdown();
            }
        }
    }
}

/*
 * Pumps the calling thread's WPF dispatcher until all queued work above Background priority has
 * run, so a busy UI thread can repaint. DoEvents posts ExitFrames at Background priority and then
 * enters a nested frame with PushFrame; when the dispatcher reaches the posted callback, it clears
 * Continue and the nested loop returns.
 */
using System;
using System.Reflection;
using System.Security.Permissions;
using System.Windows.Threading;
using SOLRELIO;

namespace PRINENOR
{
    public static class DispatcherHelper
    {
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        public static void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrames), frame);

            try
            {
                Dispatcher.PushFrame(frame);
            }
            catch (InvalidOperationException ex)
            {
                Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, "InvalidOperationException occurred", ex);
            }
        }

        private static object ExitFrames(object frame)
        {
            (frame as DispatcherFrame).Continue = false;

            return null;
        }
    }
}

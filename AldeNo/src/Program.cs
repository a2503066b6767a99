/*
 * Runs a ShakeForm on the message loop and, on each FormShaken event, hands the form's handle to
 * WindowStateManager to minimise or restore, with a static flag choosing which.
 */
using System;
using System.Windows.Forms;

namespace AldeNo
{
    static class Program
    {
        private static Boolean othersMinimized;

        [STAThread]
        static void Main()
        {
            ShakeForm form = new ShakeForm();
            form.FormShaken += OnFormShaken;
            Application.Run(form);
        }

        // Shakes take turns: the first minimises the other windows, the next restores them.
        private static void OnFormShaken(Object sender, EventArgs e)
        {
            ShakeForm form = (ShakeForm)sender;

            if (othersMinimized)
            {
                WindowStateManager.RestoreAll(form.Handle);
            }
            else
            {
                WindowStateManager.MinimizeAll(form.Handle);
            }

            // Flipped only after the call returns, so if it throws, the next shake repeats the
            // same action.
            othersMinimized = !othersMinimized;
        }
    }
}

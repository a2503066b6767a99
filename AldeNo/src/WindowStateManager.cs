/*
 * Minimizes the titled main window of each running process except one excluded handle, recording
 * which were normal and which were maximized, then later puts them back in those states and brings
 * a chosen window to the front. MinimizeAll fills the two static handle lists and RestoreAll reads
 * them, so MinimizeAll must run first, and a second MinimizeAll before restoring replaces the
 * earlier record.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;

namespace AldeNo
{
    internal static class WindowStateManager
    {
        private enum MainWindowState
        {
            /// <summary>
            /// These values match the showCmd values returned by GetWindowPlacement and taken by ShowWindow.
            /// </summary>
            Normal = 1,
            Minimized = 2,
            Maximized = 3,
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WINDOWPLACEMENT
        {
            public int length;
            public int flags;
            public int showCmd;
            public Point ptMinPosition;
            public Point ptMaxPosition;
            public Rectangle rcNormalPosition;
        }

        private static List<IntPtr> NormalWindows;
        private static List<IntPtr> MaximizedWindows;

        [DllImport("user32.dll")]
        private static extern bool GetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll")]
        public static extern Int32 ShowWindow(IntPtr hwnd, Int32 nCmdShow);

        [DllImport("user32.dll")]
        public static extern Int32 SetForegroundWindow(IntPtr hWnd);

        public static void MinimizeAll(IntPtr exclude)
        {
            // Fresh lists on each call, so only windows minimized by the latest call are restored.
            NormalWindows = new List<IntPtr>();
            MaximizedWindows = new List<IntPtr>();

            foreach (Process proc in Process.GetProcesses())
            {
                // Processes with an empty main window title are skipped, as is the excluded
                // handle, so the caller's own window stays visible.
                if (proc.MainWindowTitle != String.Empty && proc.MainWindowHandle != exclude)
                {
                    WINDOWPLACEMENT placement = new WINDOWPLACEMENT();
                    // GetWindowPlacement expects length to hold the structure's size before the
                    // call.
                    placement.length = Marshal.SizeOf(placement);
                    GetWindowPlacement(proc.MainWindowHandle, ref placement);
                    MainWindowState state = (MainWindowState)placement.showCmd;

                    // Windows already minimized are not recorded, so RestoreAll leaves them
                    // minimized.
                    if (state != MainWindowState.Minimized)
                    {
                        // Only showCmd 1 counts as normal; any other value except 2, such as 3,
                        // goes into the maximized list.
                        if (state == MainWindowState.Normal)
                        {
                            NormalWindows.Add(proc.MainWindowHandle);
                        }
                        else
                        {
                            MaximizedWindows.Add(proc.MainWindowHandle);
                        }

                        ShowWindow(proc.MainWindowHandle, (Int32)MainWindowState.Minimized);
                    }
                }
            }
        }

        public static void RestoreAll(IntPtr topWindow)
        {
            // The null checks let RestoreAll run before any MinimizeAll; it then only sets the
            // foreground window.
            if (MaximizedWindows != null)
            {
                foreach (IntPtr hWnd in MaximizedWindows)
                {
                    ShowWindow(hWnd, (Int32)MainWindowState.Maximized);
                }
            }

            if (NormalWindows != null)
            {
                foreach (IntPtr hWnd in NormalWindows)
                {
                    ShowWindow(hWnd, (Int32)MainWindowState.Normal);
                }
            }

            SetForegroundWindow(topWindow);
        }
    }
}

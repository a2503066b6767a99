/*
 * Each test starts a form's message loop on its own STA thread and waits until that form is shown.
 * It then replays a title-bar press, a series of moves and a closing mouse move through the form's
 * protected WndProc on the UI thread. Results are read from the shake event count, from window
 * lists that the window state manager keeps in private static fields, and from each listed
 * window's show state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using AldeNo;
using Xunit;

namespace Tests
{
    public class ShakeTests
    {
        private const Int32 WM_NCMOUSEMOVE = 0xA0;
        private const Int32 WM_NCLBUTTONDOWN = 0xA1;

        /// <summary>
        /// WndProc is protected on Form, so it is fetched by reflection; invoking it hands a
        /// message straight to the form.
        /// </summary>
        private static readonly MethodInfo WndProc = typeof(Form).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);

        // The user32 stand-in beside this assembly; showCmd is the third Int32 of WINDOWPLACEMENT.
        [DllImport("user32.dll")]
        private static extern Boolean GetWindowPlacement(IntPtr hWnd, Int32[] lpwndpl);

        private static Int32 ShowCmd(IntPtr hWnd)
        {
            // Eleven Int32 values span the 44-byte WINDOWPLACEMENT: length, flags, showCmd, two
            // points and a rectangle.
            Int32[] placement = new Int32[11];
            GetWindowPlacement(hWnd, placement);
            return placement[2];
        }

        private static List<IntPtr> Recorded(String list)
        {
            Type manager = typeof(ShakeForm).Assembly.GetType("AldeNo.WindowStateManager");
            // GetValue takes null because the field is static; the list returned is the manager's
            // own list, not a copy.
            return (List<IntPtr>)manager.GetField(list, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        }

        // A move takes effect at once only when the window is shown: until then Mono defers it.
        private static Boolean MovesAtOnce(Form form)
        {
            Int32 left = form.Left;
            form.Left = left + 1;
            return form.Left == left + 1;
        }

        // Runs start on an STA thread, hands its shown window to test, then closes it.
        private static void WithWindow(ThreadStart start, Action<Form> test)
        {
            Thread thread = new Thread(start);
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Form form = null;
            // Polls up to 200 times at 50 ms, about ten seconds; the shown-check goes through
            // Invoke because the form belongs to the other thread.
            for (Int32 wait = 0; wait < 200 && form == null; wait++)
            {
                Thread.Sleep(50);
                form = Application.OpenForms.Cast<Form>().FirstOrDefault(open => open.IsHandleCreated && (Boolean)open.Invoke((Func<Form, Boolean>)MovesAtOnce, open));
            }

            try
            {
                test(form);
            }
            finally
            {
                form.Invoke((Action)form.Close);
                thread.Join();
            }
        }

        // Presses on the title bar, moves the form back and forth, ends endOffset px from the start,
        // waits pause ms and ends the capture with a mouse move.
        private static void Shake(Form form, Int32 moves, Int32 endOffset, Int32 pause)
        {
            form.Invoke((Action)(() =>
            {
                Int32 left = form.Left;
                WndProc.Invoke(form, new Object[] { Message.Create(form.Handle, WM_NCLBUTTONDOWN, IntPtr.Zero, IntPtr.Zero) });
                // Moves 1 to moves-1 alternate: odd moves go 10 px left, even moves 10 px right.
                // With 40, that is -10, +10, …, -10 (39 moves), then the final move to left +
                // endOffset.
                for (Int32 move = 1; move < moves; move++)
                {
                    form.Left = left + (move % 2 == 0 ? 10 : -10);
                }
                form.Left = left + endOffset;
                // The pause blocks the UI thread, so at least pause ms pass between the last move
                // and the releasing mouse move.
                Thread.Sleep(pause);
                WndProc.Invoke(form, new Object[] { Message.Create(form.Handle, WM_NCMOUSEMOVE, IntPtr.Zero, IntPtr.Zero) });
            }));
        }

        [Fact]
        public void ShakesTakeTurnsMinimisingAndRestoringTheOtherWindows()
        {
            WithWindow(() => typeof(ShakeForm).Assembly.EntryPoint.Invoke(null, null), form =>
            {
                Shake(form, 40, 0, 0);
                List<IntPtr> normal = Recorded("NormalWindows");
                List<IntPtr> maximized = Recorded("MaximizedWindows");
                // NotEmpty keeps Assert.All from passing on empty lists; showCmd 2 means
                // minimised.
                Assert.NotEmpty(normal.Concat(maximized));
                Assert.All(normal.Concat(maximized), hWnd => Assert.Equal(2, ShowCmd(hWnd)));

                Shake(form, 40, 0, 0);
                // A second shake restores each window: normal ones to showCmd 1, maximised ones to
                // 3.
                Assert.All(normal, hWnd => Assert.Equal(1, ShowCmd(hWnd)));
                Assert.All(maximized, hWnd => Assert.Equal(3, ShowCmd(hWnd)));
            });
        }

        [Fact]
        public void TooFewMovesEndingFarOrTooSlowIsNoShake()
        {
            Int32 shakes = 0;
            WithWindow(() =>
            {
                ShakeForm shakeForm = new ShakeForm();
                shakeForm.FormShaken += (sender, e) => shakes++;
                Application.Run(shakeForm);
            }, form =>
            {
                // Each shake here breaks one condition of the one below: only 20 moves, ending 100
                // px away, or a 700 ms pause.
                Shake(form, 20, 0, 0);
                Shake(form, 40, 100, 0);
                Shake(form, 40, 0, 700);
                Assert.Equal(0, shakes);

                Shake(form, 40, 0, 0);
                Assert.Equal(1, shakes);
            });
        }
    }
}

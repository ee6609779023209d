/*
 * Helpers for Windows Forms controls. They run a delegate on a control's owning thread, turn on
 * the protected DoubleBuffered property through reflection, rewrite control texts recursively with
 * the string T extension, and dispose control trees depth-first. EmptyAction and ParameterAction
 * run the delegate at once when already on the owning thread. Otherwise they queue it with
 * BeginInvoke and return without waiting, so the action may run after the caller has moved on.
 */
using BELNEREN.Core.Extensions;
using System;
using System.Linq;
using System.Windows.Forms;

namespace BELNEREN.Core.Windows.Extensions
{
    public static class ControlExtensions
    {
        /// <summary>
        /// A null control is silently ignored, and so is a null action. Off the UI thread the
        /// action is queued, not awaited.
        /// </summary>
        public static void EmptyAction(this Control c, Action<Control> action)
        {
            if (c == null) return;
            if (c.InvokeRequired)
            {
                c.BeginInvoke((MethodInvoker)(() =>
                {
                    action?.Invoke(c);
                }));
            }
            else
            {
                action?.Invoke(c);
            }
        }
        /// <summary>
        /// Works like EmptyAction, but the closure captures param, so the action receives the value
        /// passed at call time.
        /// </summary>
        public static void ParameterAction<T>(this Control c, T param, Action<Control, T> action)
        {
            if (c == null) return;
            if (c.InvokeRequired)
            {
                c.BeginInvoke((MethodInvoker)(() =>
                {
                    action?.Invoke(c,param);
                }));
            }
            else
            {
                action?.Invoke(c,param);
            }
        }
        public static void SetDoubleBuffered(this Control c)
        {
            if (c == null) return;
            // In a terminal server session the property is left unchanged.
            if (SystemInformation.TerminalServerSession) return;
            // DoubleBuffered is protected on Control, so it can only be set from outside by a
            // NonPublic | Instance reflection lookup.
            System.Reflection.PropertyInfo aProp = typeof(Control).GetProperty("DoubleBuffered", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            aProp.SetValue(c, true, null);
        }
        public static void T(this Control c)
        {
            if (c == null) return;
            // For a grid, only the column headers are rewritten, and the method returns early, so
            // the grid's own Text and child controls are not visited.
            if (c is DataGridView)
            {
                foreach (DataGridViewColumn x in (c as DataGridView).Columns)
                {
                    x.HeaderText = x.HeaderText.T();
                }
                return;
            }
            if (!string.IsNullOrWhiteSpace(c.Text))
            {
                c.Text = c.Text.T();
            }
            // Recurses through every child, so one call on a form reaches the whole control tree.
            foreach (Control ct in c.Controls)
            {
                ct.T();
            }
        }
		
		        /// <summary>
        /// Dispose All Controls
        /// </summary>
        public static void DisposeAll(this Control control)
        {
            // Children are disposed before their parent, depth-first.
            foreach (Control c in control.Controls)
            {
                c.DisposeAll();
            }
            // This check stops a control that is already disposed, or is being disposed, from
            // being disposed again.
            if (!control.Disposing && !control.IsDisposed)
                control.Dispose();
        }


        /// <summary>
        /// Contetni dispose eder
        /// </summary>
        public static void DisposeContentOnly(this Control control)
        {
            // The loop walks a copied list because disposing a child changes the live Controls
            // collection. The container itself is not disposed.
            foreach (Control c in control.Controls.Cast<Control>().ToList())
                c.DisposeAll();
        }
    }
}

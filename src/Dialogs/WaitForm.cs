using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace VelmeVik.Dialogs
{
    /// <summary>
    /// Shows a message while the action runs off the UI thread; closes with OK when it ends, or
    /// with Abort and the exception in Error when it throws.
    /// </summary>
    public class WaitForm : Form
    {
        private readonly Action _action;

        public Exception Error { get; private set; }

        public WaitForm(Action action, string message)
        {
            _action = action;
            Text = message;
            ClientSize = new Size(420, 70);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Controls.Add(new ProgressBar { Dock = DockStyle.Bottom, Style = ProgressBarStyle.Marquee });
            Controls.Add(new Label { Dock = DockStyle.Top, Height = 35, Text = message, TextAlign = ContentAlignment.MiddleCenter });
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            Task.Run(_action).ContinueWith(task =>
            {
                Error = task.Exception?.InnerException;
                DialogResult = Error == null ? DialogResult.OK : DialogResult.Abort;
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }
    }
}

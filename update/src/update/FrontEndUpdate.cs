using System;
using System.Drawing;
using System.Windows.Forms;

namespace update
{
    /// <summary>
    /// Window of the front-end update: the current step and the copy progress. Step and Progress
    /// are set from the worker thread, so they pass to the UI thread.
    /// </summary>
    public class FrontEndUpdate : Form
    {
        private Label lblStep = new Label();
        private ProgressBar pbProgress = new ProgressBar();

        public FrontEndUpdate()
        {
            Text = "Mise à jour";
            ClientSize = new Size(480, 80);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ControlBox = false;
            lblStep.SetBounds(12, 12, 456, 24);
            pbProgress.SetBounds(12, 44, 456, 24);
            Controls.Add(lblStep);
            Controls.Add(pbProgress);
            // Le thread de mise à jour attend que la fenêtre soit affichée
            Shown += delegate(object sender, EventArgs e) { Program.GeneralSignal.Set(); };
        }

        public string Step
        {
            set { BeginInvoke((MethodInvoker)delegate() { lblStep.Text = value; }); }
        }

        public int Progress
        {
            set { BeginInvoke((MethodInvoker)delegate() { pbProgress.Value = value; }); }
        }
    }
}

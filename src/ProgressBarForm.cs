using System;
using System.Drawing;
using System.Windows.Forms;

namespace GarsaNix
{
    /// <summary>
    /// The window shown while the contacts are synchronized. sincroGestorParaOutlook sets pBar up,
    /// steps it and disposes both.
    /// </summary>
    public class ProgressBarForm : Form
    {
        public ProgressBar pBar = new ProgressBar();

        public ProgressBarForm()
        {
            this.Text = "GarsaNix";
            this.ClientSize = new Size(288, 96);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            Label label = new Label();
            label.Text = "Synchronization in progress";
            label.SetBounds(40, 24, 208, 20);
            this.Controls.Add(label);
            this.Controls.Add(pBar);
        }
    }
}

using System;
using System.Windows.Forms;

namespace Raster2JaldeTix.Example
{
    /// <summary>
    /// The shortest host of UCMultCut: a window with the control docked in it, whose title shows
    /// what the control's events carry.
    /// </summary>
    public class MainForm : Form
    {
        public UCMultCut CutControl { get; private set; }

        public MainForm()
        {
            this.Text = "Raster2JaldeTix";
            this.ClientSize = new System.Drawing.Size(652, 399);
            this.CutControl = new UCMultCut() { Dock = DockStyle.Fill };
            this.Controls.Add(this.CutControl);
            this.FormClosing += this.CutControl.OnFormClosing;
            this.CutControl.SetFileName += name => this.Text = name;
            this.CutControl.ReportMess += (done, total) => this.Text = string.Format("{0}/{1}", done, total);
            this.CutControl.DownTime += (time, seconds) => this.Text = string.Format("{0:0.0}s", seconds);
        }

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }
    }
}

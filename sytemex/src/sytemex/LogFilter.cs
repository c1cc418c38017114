/*
 * Builds a small progress window in code. It cannot be resized and has no control box, so the user
 * cannot close it from the title bar. The bar is a local variable, so it is reachable only through
 * Controls, for example by its Name "progressBar1".
 */
using System.Windows.Forms;

namespace sytemex
{
    /// <summary>The progress window shown while stored data is cleared, exported or imported.</summary>
    public class LogFilter : Form
    {
        public LogFilter()
        {
            ProgressBar progressBar1 = new ProgressBar();
            progressBar1.Name = "progressBar1";
            progressBar1.SetBounds(12, 30, 360, 24);
            Label label1 = new Label();
            label1.Text = "正在处理,请稍候...";
            label1.SetBounds(12, 8, 360, 20);
            this.Name = "jd";
            this.Text = "处理进度";
            this.ClientSize = new System.Drawing.Size(384, 70);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.ControlBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Controls.Add(label1);
            this.Controls.Add(progressBar1);
        }
    }
}

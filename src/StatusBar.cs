/*
 * A 992×25 coloured strip holding a white, left-aligned label; Master sets its colour and text
 * through the two properties after each load.
 */
using System.Drawing;
using System.Windows.Forms;

namespace IxdeRia
{
    public class StatusBar : UserControl
    {
        private System.Windows.Forms.Label lblMesaj;

        public StatusBar()
        {
            InitializeComponent();
        }

        public Color StatusBarBackColor
        {
            get { return this.BackColor; }
            set { this.BackColor = value; }
        }

        public string Message
        {
            get { return lblMesaj.Text; }
            set { lblMesaj.Text = value; }
        }

        private void InitializeComponent()
        {
            this.lblMesaj = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblMesaj
            // 
            this.lblMesaj.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblMesaj.ForeColor = System.Drawing.Color.White;
            this.lblMesaj.Name = "lblMesaj";
            this.lblMesaj.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // StatusBar
            // 
            this.BackColor = System.Drawing.Color.FromArgb(79, 208, 154);
            this.Controls.Add(this.lblMesaj);
            this.Name = "StatusBar";
            this.Size = new System.Drawing.Size(992, 25);
            this.ResumeLayout(false);
        }
    }
}

/*
 * Shows one fixed message, centred, over a 992×525 area matching Master's stage.
 */
using System.Windows.Forms;

namespace IxdeRia
{
    public class Guncelle : UserControl
    {
        private System.Windows.Forms.Label label1;

        public Guncelle()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label1.Name = "label1";
            this.label1.Text = "Yeni sürüm yayınlandı. Devam etmek için yeni sürümü indirip kurmanız gerekmektedir.";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // Guncelle
            // 
            this.Controls.Add(this.label1);
            this.Name = "Guncelle";
            this.Size = new System.Drawing.Size(992, 525);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

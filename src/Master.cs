/*
 * On load it reads a saved person id from a local SQLite file and fills the stage panel with
 * either the login control, which receives this form, or Ana_ekran's personnel list.
 */
using System;
using System.Data.SQLite;
using System.Windows.Forms;

namespace IxdeRia
{
    public class Master : Form
    {
        public StatusBar statusBar;
        public System.Windows.Forms.Panel pnlStage;
        private System.Windows.Forms.ListBox lstPersonel;

        public Master()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.statusBar = new IxdeRia.StatusBar();
            this.pnlStage = new System.Windows.Forms.Panel();
            this.lstPersonel = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // statusBar
            // 
            this.statusBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.statusBar.Name = "statusBar";
            // 
            // pnlStage
            // 
            this.pnlStage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlStage.Name = "pnlStage";
            // 
            // lstPersonel
            // 
            this.lstPersonel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstPersonel.Name = "lstPersonel";
            // 
            // Master
            // 
            this.ClientSize = new System.Drawing.Size(992, 550);
            this.Controls.Add(this.pnlStage);
            this.Controls.Add(this.statusBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "Master";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "IxdeRia PDKS";
            this.Load += new System.EventHandler(this.Master_Load);
            this.ResumeLayout(false);
        }

        private void Master_Load(object sender, EventArgs e)
        {
            object kisi_id;
            using (SQLiteConnection con = new SQLiteConnection("Data Source=GaldaZov2.sqlite;Version=3;Password=YOUR_DB_PASSWORD;"))
            {
                con.Open();
                // Because the table is created on first run, a new file has no row, so
                // ExecuteScalar returns null and the login screen is shown.
                SQLiteCommand cmd = new SQLiteCommand("create table if not exists galdazo_pdks(id integer primary key, kisi_id integer, cihaz_id text)", con);
                cmd.ExecuteNonQuery();
                cmd.CommandText = "select kisi_id from galdazo_pdks where id=@id";
                cmd.Parameters.AddWithValue("@id", 1);
                kisi_id = cmd.ExecuteScalar();
            }

            if (kisi_id != null) Ana_ekran(kisi_id.ToString());
            else pnlStage.Controls.Add(new login(this));
        }

        public void Ana_ekran(string kisi_id)
        {
            // Clearing removes the login control, and emptying the list stops repeated calls from
            // stacking entries.
            pnlStage.Controls.Clear();
            pnlStage.Controls.Add(lstPersonel);
            lstPersonel.Items.Clear();

            CihazKontrol kontrol = new CihazKontrol();
            string[] durum_dizisi = kontrol.minipc_kontrol(kisi_id);
            // When element 0 is "false", that marks a failure and element 1 carries the message
            // shown on a red bar.
            if (durum_dizisi[0] == "false")
            {
                statusBar.StatusBarBackColor = System.Drawing.Color.FromArgb(255, 102, 102);
                statusBar.Message = durum_dizisi[1];
            }
            else if (kontrol.gelen_liste != "kapat")
            {
                // A "kapat" reply leaves the list empty and the bar as it was. Otherwise each user
                // becomes a line such as "Ayşe Yılmaz - 1 - 0004512781", and the bar goes back to
                // its initial green.
                kontrol.userlists.AddRange(User.FromJson(kontrol.gelen_liste));
                foreach (User kisi in kontrol.userlists)
                {
                    lstPersonel.Items.Add(kisi.Name + " - " + kisi.Id + " - " + kisi.KartData);
                }
                statusBar.StatusBarBackColor = System.Drawing.Color.FromArgb(79, 208, 154);
                statusBar.Message = kontrol.userlists.Count + " kişi yüklendi.";
            }
        }
    }
}

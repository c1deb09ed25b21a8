/*
 * NUnit tests drive the real Master form. Each test runs in a new temporary working directory, so
 * the SQLite file starts absent, and it starts PdksSunucu on the ApiAdresi port when server
 * replies are needed. Login is driven by filling the login control's fields by name, clicking
 * submit and pumping messages until a condition holds or three seconds pass. Results are then read
 * from the stage, the status bar and the database.
 */
using System;
using System.Configuration;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NUnit.Framework;

namespace IxdeRia.Tests
{
    public class MasterTests
    {
        /// <summary>
        /// This is the same connection string as in Master_Load, so the tests read the very file
        /// the form writes.
        /// </summary>
        const string Baglanti = "Data Source=GaldaZov2.sqlite;Version=3;Password=YOUR_DB_PASSWORD;";
        static readonly int Port = new Uri(ConfigurationManager.AppSettings["ApiAdresi"]).Port;
        static readonly string VeriDosyasi = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "veri.json");

        [SetUp]
        public void YeniKlasor()
        {
            // The database path is relative, so a fresh current directory gives each test an empty
            // database.
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        }

        static Master Ac()
        {
            Master master = new Master();
            // Show raises Load, so Master_Load has filled the stage before Ac returns.
            master.Show();
            return master;
        }

        static object Sorgula(string sql, params object[] degerler)
        {
            using (SQLiteConnection con = new SQLiteConnection(Baglanti))
            {
                con.Open();
                SQLiteCommand cmd = new SQLiteCommand(sql, con);
                for (int i = 0; i < degerler.Length; i++) cmd.Parameters.AddWithValue("@p" + i, degerler[i]);
                return cmd.ExecuteScalar();
            }
        }

        static string[] Liste(Master master)
        {
            return ((ListBox)master.pnlStage.Controls["lstPersonel"]).Items.Cast<string>().ToArray();
        }

        static void GirisYap(Master master, string kulad, string sifre, Func<bool> bitti)
        {
            // Expects the stage's first control to be the login control, with textBox1, textBox2
            // and submit as its children.
            Control giris = master.pnlStage.Controls[0];
            giris.Controls["textBox1"].Text = kulad;
            giris.Controls["textBox2"].Text = sifre;
            ((Button)giris.Controls["submit"]).PerformClick();
            // DoEvents lets the work started by the click finish; with () => false the loop always
            // waits the full three seconds.
            DateTime son = DateTime.Now.AddSeconds(3);
            while (!bitti() && DateTime.Now < son) Application.DoEvents();
        }

        [Test]
        public void KayitYokkenGirisEkraniAcilir()
        {
            using (Master master = Ac())
                Assert.That(master.pnlStage.Controls[0], Is.InstanceOf<login>());
            // The table exists because Master_Load created it, but no row was written.
            Assert.That(Sorgula("select count(*) from galdazo_pdks"), Is.EqualTo(0));
        }

        [Test]
        public void GirisYapincaCihazKaydedilirVePersonelListelenir()
        {
            using (PdksSunucu.Baslat(Port, VeriDosyasi))
            using (Master master = Ac())
            {
                GirisYap(master, "ayse@pdks.example", "Ayse.2024", () => master.pnlStage.Controls[0] is ListBox);
                Assert.That(Liste(master), Is.EqualTo(new[] { "Ayşe Yılmaz - 1 - 0004512781", "Mehmet Demir - 2 - 0004512782" }));
                Assert.That(master.statusBar.Message, Is.EqualTo("2 kişi yüklendi."));
            }
            // Login is expected to save person id 101 and a device id in row 1, which is the row
            // Master_Load reads.
            Assert.That(Sorgula("select kisi_id from galdazo_pdks where id=@p0", 1), Is.EqualTo(101));
            Assert.That(Sorgula("select cihaz_id from galdazo_pdks where id=@p0", 1), Is.Not.Empty);
        }

        [Test]
        public void GirisReddedilir()
        {
            using (PdksSunucu.Baslat(Port, VeriDosyasi))
            using (Master master = Ac())
            {
                GirisYap(master, "ayse@pdks.example", "", () => false);
                Assert.That(master.statusBar.Message, Is.EqualTo("Kullanıcı Adı ve Şifre alanı boş olamaz. Lütfen tekrar deneyiniz."));
                GirisYap(master, "ayse", "Ayse.2024", () => false);
                Assert.That(master.statusBar.Message, Is.EqualTo("Kullanıcı Adı Hatalı. Lütfen tekrar deneyiniz."));
                // The server answers invalid_cred and counts the failure against this user name.
                GirisYap(master, "ayse@pdks.example", "yanlis", () => master.statusBar.Message.StartsWith("Kullanıcı Adı veya"));
                Assert.That(master.statusBar.Message, Is.EqualTo("Kullanıcı Adı veya Şifre Hatalı, Lütfen tekrar deneyiniz."));
            }
            // Copies veri.json with version 2.2.0 changed to 2.3.0, so the server's version check
            // answers new_update and Guncelle should appear.
            string yeniSurum = Path.GetFullPath("veri.json");
            File.WriteAllText(yeniSurum, File.ReadAllText(VeriDosyasi).Replace("\"2.2.0\"", "\"2.3.0\""));
            using (PdksSunucu.Baslat(Port, yeniSurum))
            using (Master master = Ac())
            {
                GirisYap(master, "ayse@pdks.example", "Ayse.2024", () => master.pnlStage.Controls[0] is Guncelle);
                Assert.That(master.pnlStage.Controls[0], Is.InstanceOf<Guncelle>());
            }
        }

        [Test]
        public void KayitliCihazAnaEkranlaAcilir()
        {
            // Opening and closing the form once creates the table for the insert below.
            Ac().Dispose();
            Sorgula("insert into galdazo_pdks(id, kisi_id, cihaz_id) values (@p0, @p1, @p2)", 1, 101, "cihaz");
            using (PdksSunucu.Baslat(Port, VeriDosyasi))
            using (Master master = Ac())
                Assert.That(Liste(master), Has.Length.EqualTo(2));
        }

        [Test]
        public void AnaEkranHatalari()
        {
            using (Master master = Ac())
            {
                // No server is running for this call. For id 103 the server has either no account
                // or an empty personnel array, and answers with an empty string.
                master.Ana_ekran("101");
                Assert.That(master.statusBar.Message, Is.EqualTo("Kişi Listesi Sunucudan Alınamıyor."));
                using (PdksSunucu.Baslat(Port, VeriDosyasi))
                    master.Ana_ekran("103");
                Assert.That(master.statusBar.Message, Is.EqualTo("Kişi Listesi Boş veya Hatalı."));
            }
        }

        [Test]
        public void SifrelemeVeJsonGidisDonus()
        {
            CihazKontrol kontrol = new CihazKontrol();
            byte[] key = new byte[32], iv = new byte[16];
            // The test checks only that decrypting the encrypted text returns "101" when the same
            // key and IV are used.
            Assert.That(kontrol.DecryptString(kontrol.EncryptString("101", key, iv), key, iv), Is.EqualTo("101"));
            User[] kisiler = User.FromJson("[{\"name\":\"Ayşe\",\"id\":7,\"template\":\"TQ1\",\"kart\":\"0045\"}]");
            // ToJson must write back the same property names, in the same order, that FromJson
            // reads.
            Assert.That(kisiler.ToJson(), Is.EqualTo("[{\"name\":\"Ayşe\",\"id\":7,\"template\":\"TQ1\",\"kart\":\"0045\"}]"));
        }
    }
}

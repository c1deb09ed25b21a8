using System;
using System.Data.SQLite;
using System.IO;
using NUnit.Framework;

namespace IxdeRia.Tests
{
    public class MasterTests
    {
        [SetUp]
        public void YeniKlasor()
        {
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        }

        [Test]
        public void KayitYokkenGirisEkraniAcilir()
        {
            using (Master master = new Master())
            {
                master.Show();
                Assert.That(master.pnlStage.Controls[0], Is.InstanceOf<login>());
            }
            using (SQLiteConnection con = new SQLiteConnection("Data Source=GaldaZov2.sqlite;Version=3;Password=YOUR_DB_PASSWORD;"))
            {
                con.Open();
                Assert.That(new SQLiteCommand("select count(*) from galdazo_pdks", con).ExecuteScalar(), Is.EqualTo(0));
            }
        }
    }
}

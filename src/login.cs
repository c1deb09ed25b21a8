/*
 * Login screen hosted in a Master form. Submitting checks that the username is a valid e-mail
 * address and that neither field is blank. It then shows animated dots on the button and, after
 * half a second, posts the credentials and a fixed version string to the API's login endpoint. An
 * integer reply is treated as the person id: it is upserted with a hardware-derived device id into
 * row 1 of the local SQLite table that CihazKontrol.cikis_yap deletes, and Master.Ana_ekran opens.
 * Other replies show a wrong-credentials message, swap in the update screen, or lock the inputs
 * and exit after ten seconds. User, Converter and Serialize map JSON arrays of users.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Net.Http;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Data.SQLite;
using DeviceId;
using System.Net.Mail;
using System.Threading;

namespace IxdeRia
{
    public class login : UserControl
    {
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, which is why RaiseTimerEvent
        /// marshals through Invoke.
        /// </summary>
        private System.Timers.Timer raiseTimer = new System.Timers.Timer();
        /// <summary>
        /// Kept in a field so the lockout timer stays referenced while it waits.
        /// </summary>
        private System.Threading.Timer statetimer;
        Master MainForm;
        private System.Windows.Forms.Button submit;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBox2;
        private System.Windows.Forms.TextBox textBox1;

        public login(Master anaekran)
        {
            MainForm = anaekran;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(login));
            this.submit = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.textBox2 = new System.Windows.Forms.TextBox();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // submit
            // 
            this.submit.BackColor = System.Drawing.Color.FromArgb(89, 82, 255);
            this.submit.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.submit.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.submit.Font = new System.Drawing.Font("Century Gothic", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.submit.ForeColor = System.Drawing.Color.White;
            this.submit.Location = new System.Drawing.Point(543, 342);
            this.submit.Name = "submit";
            this.submit.Size = new System.Drawing.Size(168, 30);
            this.submit.TabIndex = 3;
            this.submit.Text = "Giriş Yap";
            this.submit.UseVisualStyleBackColor = false;
            this.submit.Click += new System.EventHandler(this.submit_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(540, 286);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(28, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "Şifre";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(540, 232);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(64, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "Kullanıcı Adı";
            // 
            // textBox2
            // 
            this.textBox2.AcceptsReturn = true;
            this.textBox2.AcceptsTab = true;
            this.textBox2.Location = new System.Drawing.Point(543, 302);
            this.textBox2.Name = "textBox2";
            this.textBox2.PasswordChar = '*';
            this.textBox2.Size = new System.Drawing.Size(168, 20);
            this.textBox2.TabIndex = 2;
            this.textBox2.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.CheckKeys);
            // 
            // textBox1
            // 
            this.textBox1.AcceptsReturn = true;
            this.textBox1.AcceptsTab = true;
            this.textBox1.Location = new System.Drawing.Point(543, 248);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(168, 20);
            this.textBox1.TabIndex = 1;
            // 
            // login
            // 
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.textBox2);
            this.Controls.Add(this.submit);
            this.Name = "login";
            this.Size = new System.Drawing.Size(992, 525);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Any key in the password box resets the status bar to its normal colour and clears the
        /// message. Enter with a non-empty password clicks submit, which runs the full validation.
        /// </summary>
        private void CheckKeys(object sender, KeyPressEventArgs e)
        {

            MainForm.statusBar.StatusBarBackColor = System.Drawing.Color.FromArgb(79, 208, 154);
            MainForm.statusBar.Message = "";

            if (e.KeyChar == (char)Keys.Enter)
            {
                if (textBox2.Text != "")
                {
                    submit.PerformClick();
                }
            }
        }

        /// <summary>
        /// Each 100 ms tick adds one dot: "•••" grows to ten dots, then wraps back to one.
        /// </summary>
        private void RaiseTimerEvent(object sender, System.Timers.ElapsedEventArgs e)
        {
            this.Invoke(new Action(() =>
            {
                // A tick queued just before SubmitNormal would otherwise overwrite the restored
                // caption.
                if (submit.Text != "Giriş Yap")
                {
                    if (submit.Text == "••••••••••") submit.Text = "•";
                    else submit.Text += "•";
                }
            }));
        }

        private void SubmitLoading()
        {
            submit.Text = "•••";
            submit.BackColor = System.Drawing.Color.Gray;
            submit.ForeColor = System.Drawing.Color.Black;
            submit.Enabled = false;
            this.raiseTimer.Interval = 100d;
            // Removing first keeps exactly one handler across repeated clicks; without it each
            // click would add another and the dots would grow faster.
            this.raiseTimer.Elapsed -= new System.Timers.ElapsedEventHandler(this.RaiseTimerEvent);
            this.raiseTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.RaiseTimerEvent);
            this.raiseTimer.AutoReset = true;
            this.raiseTimer.Enabled = true;
        }

        private void SubmitNormal()
        {
            raiseTimer.Enabled = false;
            submit.Text = "Giriş Yap";
            submit.BackColor = System.Drawing.Color.FromArgb(89, 82, 255);
            submit.ForeColor = System.Drawing.Color.White;
            // After a lockout textBox1 is read-only, so the button stays disabled.
            submit.Enabled = !textBox1.ReadOnly;
        }

        private void submit_Click(object sender, EventArgs e)
        {
            bool form_durum = true;

            // Both checks always run, so for an empty username the blank-field message below
            // overwrites this one.
            if (!IsValidEmail(textBox1.Text))
            {
                 form_durum = false;
                MainForm.statusBar.StatusBarBackColor = System.Drawing.Color.FromArgb(255, 102, 102);
                MainForm.statusBar.Message = "Kullanıcı Adı Hatalı. Lütfen tekrar deneyiniz.";
            }

            if (String.IsNullOrWhiteSpace(textBox1.Text) || String.IsNullOrWhiteSpace(textBox2.Text))
            {
                form_durum = false;
                MainForm.statusBar.StatusBarBackColor = System.Drawing.Color.FromArgb(255, 102, 102);
                MainForm.statusBar.Message = "Kullanıcı Adı ve Şifre alanı boş olamaz. Lütfen tekrar deneyiniz.";
            }
            // When validation fails, no loading state is shown and the continuation below does
            // nothing.
            if (form_durum) SubmitLoading();
            // The 500 ms delay runs on the pool; the continuation runs on the UI thread, and its
            // awaits resume there, so it can touch controls directly. The click handler does not
            // wait for it.
            Task.Factory.StartNew(() => System.Threading.Thread.Sleep(500)).ContinueWith(async t =>
            {
                if (form_durum)
                {
                    HttpClient client = new HttpClient();
                    var values = new Dictionary<string, string>
                    {
                        { "kulad", textBox1.Text},
                        { "sifre", textBox2.Text },
                        { "versiyon", "2.2.0" }
                    };
                    var content = new FormUrlEncodedContent(values);

                    string responseString = "";
                    try
                    {
                        var response = await client.PostAsync(System.Configuration.ConfigurationManager.AppSettings["ApiAdresi"] + "login_kontrol", content);
                        responseString = await response.Content.ReadAsStringAsync();
                    }
                    catch
                    {
                         // A network failure leaves an empty reply, which fails TryParse and falls
                         // through to the connection-error branch.
                         responseString = "";
                    }

                    int kisi_id;
                    // Only an integer reply counts as success: "42" gives kisi_id 42, while
                    // "invalid_cred" or "" fail. TryParse's default style also accepts surrounding
                    // whitespace.
                    bool isNumber = Int32.TryParse(responseString, out kisi_id);

                    if (isNumber)
                    {
                        var deviceId = new DeviceIdBuilder()
                    .AddMachineName()
                    .AddProcessorId()
                    .AddMotherboardSerialNumber()
                    .AddSystemDriveSerialNumber();
                        var cihaz_id = deviceId.ToString();

                        SQLiteConnection con;
                        SQLiteCommand cmd = new SQLiteCommand();
                        con = new SQLiteConnection("Data Source=GaldaZov2.sqlite;Version=3;Password=YOUR_DB_PASSWORD;");
                        try
                        {
                            con.Open();
                            cmd.Connection = con;
                            // The upsert keeps exactly one row, id 1; every later login overwrites
                            // its kisi_id and cihaz_id.
                            cmd.CommandText = "insert into galdazo_pdks(id, kisi_id, cihaz_id) values (1, @kisi_id, @cihaz_id) ON CONFLICT(id) DO UPDATE SET kisi_id=@kisi_id, cihaz_id=@cihaz_id";
                            cmd.Parameters.AddWithValue("@kisi_id", kisi_id);
                            cmd.Parameters.AddWithValue("@cihaz_id", cihaz_id);
                            cmd.ExecuteNonQuery();
                        }
                        catch (SQLiteException)
                        {
                            MainForm.statusBar.StatusBarBackColor = System.Drawing.Color.FromArgb(255, 102, 102);
                            MainForm.statusBar.Message = "Cihaz bilgisi kaydedilemedi, Lütfen tekrar deneyiniz.";
                            SubmitNormal();
                            return;
                        }
                        finally
                        {
                            con.Close();
                        }

                        // Passes the raw reply string, not the parsed number.
                        MainForm.Ana_ekran(responseString);
                    }
                    else
                    {
                        if (responseString == "invalid_cred")
                        {
                            MainForm.statusBar.StatusBarBackColor = System.Drawing.Color.FromArgb(255, 102, 102);
                            MainForm.statusBar.Message = "Kullanıcı Adı veya Şifre Hatalı, Lütfen tekrar deneyiniz.";
                        }
                        else if (responseString == "new_update")
                        {
                            MainForm.statusBar.StatusBarBackColor = System.Drawing.Color.FromArgb(79, 208, 154);
                            MainForm.statusBar.Message = "Programı kullanabilmek için güncellemeyi indirip kurmanız gerekmektedir.";
                            // Replaces everything on the stage panel with the update screen;
                            // SubmitNormal still runs on this detached control afterwards.
                            Guncelle guncelle_ekran = new Guncelle();
                            MainForm.pnlStage.Controls.Clear();
                            MainForm.pnlStage.Controls.Add(guncelle_ekran);
                        }
                        else if (responseString == "too_many_request")
                        {
                            MainForm.statusBar.StatusBarBackColor = System.Drawing.Color.FromArgb(255, 102, 102);
                            MainForm.statusBar.Message = "Çok fazla hatalı giriş yaptınız, Hesap kilitlendi. pdks.example üzerinden giriş yapınız.";
                            textBox1.ReadOnly = true;
                            textBox2.ReadOnly = true;
                            submit.Enabled = false;
                            TimerCallback tcb = ProgramKapat;
                            // First fires after 10 s; the process exits on that call, so the 10 s
                            // period never repeats.
                            statetimer = new System.Threading.Timer(tcb, null, 10000, 10000);
                        }
                        else
                        {
                            MainForm.statusBar.StatusBarBackColor = System.Drawing.Color.FromArgb(255, 102, 102);
                            MainForm.statusBar.Message = "Bağlantı sağlanamadı.";
                        }
                    }

                    // Reached on every path except the database-failure return, including after
                    // Ana_ekran.
                    SubmitNormal();
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Runs on a thread-pool thread as a TimerCallback.
        /// </summary>
        private void ProgramKapat(Object state)
        {
            Environment.Exit(0);
        }

        private bool IsValidEmail(string email)
        {
            try
            {
                var addr = new System.Net.Mail.MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }
    }
    /// <summary>
    /// Maps JSON objects with name, id, template and kart keys.
    /// </summary>
    public class User
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("template")]
        public string FingerData { get; set; }

        [JsonProperty("kart")]
        public string KartData { get; set; }

        /// <summary>
        /// Expects a top-level JSON array; invalid JSON makes Json.NET throw.
        /// </summary>
        public static User[] FromJson(string json) => JsonConvert.DeserializeObject<User[]>(json, Converter.Settings);
    }

    public static class Converter
    {
        /// <summary>
        /// One shared default settings instance, so FromJson and ToJson serialize and deserialize
        /// with the same options.
        /// </summary>
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings();
    }

    public static class Serialize
    {
        /// <summary>
        /// Extension method, so a User[] can be written as users.ToJson().
        /// </summary>
        public static string ToJson(this User[] self) => JsonConvert.SerializeObject(self, Converter.Settings);
    }
}

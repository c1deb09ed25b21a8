// Stand-in for the PDKS web service (https://api.pdks.example/pdks/) that login.cs and CihazKontrol.cs call:
// answers login_kontrol and liste_getir from veri.json beside it. Start: mono PdksSunucu.exe [port]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IxdeRia
{
    public class PdksSunucu
    {
        class Hesap
        {
            public string kulad, sifre;
            public long kisi_id;
            public bool kapali;
            public JArray personel;
        }

        class Veri
        {
            public string versiyon;
            public List<Hesap> hesaplar;
        }

        Veri veri;
        Dictionary<string, int> hataliGiris = new Dictionary<string, int>();

        static void Main(string[] args)
        {
            Baslat(args.Length > 0 ? int.Parse(args[0]) : 8642, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "veri.json"));
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Baslat(int port, string veriDosyasi)
        {
            PdksSunucu sunucu = new PdksSunucu { veri = JsonConvert.DeserializeObject<Veri>(File.ReadAllText(veriDosyasi)) };
            HttpListener dinleyici = new HttpListener();
            dinleyici.Prefixes.Add("http://127.0.0.1:" + port + "/pdks/");
            dinleyici.Start();
            new Thread(() =>
            {
                while (dinleyici.IsListening)
                {
                    HttpListenerContext istek;
                    try { istek = dinleyici.GetContext(); }
                    catch (HttpListenerException) { return; }
                    string govde = new StreamReader(istek.Request.InputStream).ReadToEnd();
                    Dictionary<string, string> form = govde.Split('&').Select(p => p.Split(new[] { '=' }, 2))
                        .ToDictionary(p => WebUtility.UrlDecode(p[0]), p => WebUtility.UrlDecode(p.Length > 1 ? p[1] : ""));
                    byte[] cevap = Encoding.UTF8.GetBytes(sunucu.Cevap(istek.Request.Url.Segments.Last(), form));
                    istek.Response.OutputStream.Write(cevap, 0, cevap.Length);
                    istek.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return dinleyici;
        }

        string Cevap(string islem, Dictionary<string, string> form)
        {
            lock (this)
            {
                if (islem == "login_kontrol")
                {
                    if (form["versiyon"] != veri.versiyon) return "new_update";
                    int hata;
                    hataliGiris.TryGetValue(form["kulad"], out hata);
                    if (hata >= 3) return "too_many_request";
                    Hesap hesap = veri.hesaplar.FirstOrDefault(h => h.kulad == form["kulad"] && h.sifre == form["sifre"]);
                    if (hesap != null) return hesap.kisi_id.ToString();
                    hataliGiris[form["kulad"]] = hata + 1;
                    return "invalid_cred";
                }
                string kisi_id = Coz(form["kisi_id"]);
                Hesap kisi = veri.hesaplar.FirstOrDefault(h => h.kisi_id.ToString() == kisi_id);
                if (kisi != null && kisi.kapali) return "kapat";
                return kisi == null || kisi.personel.Count == 0 ? "" : kisi.personel.ToString(Formatting.None);
            }
        }

        static string Coz(string sifreli)
        {
            Aes aes = Aes.Create();
            aes.Key = SHA256.Create().ComputeHash(Encoding.ASCII.GetBytes("YOUR_PASSPHRASE"));
            aes.IV = new byte[16];
            byte[] girdi = Convert.FromBase64String(sifreli);
            return Encoding.ASCII.GetString(aes.CreateDecryptor().TransformFinalBlock(girdi, 0, girdi.Length));
        }
    }
}

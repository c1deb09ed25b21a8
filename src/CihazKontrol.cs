/*
 * Fetches a person list from the configured API for one person id, sending that id AES-encrypted
 * and Base64-encoded as a form field. minipc_kontrol reports its outcome in a two-slot string
 * array and keeps the raw reply in gelen_liste. A "kapat" reply makes it call cikis_yap, which
 * deletes the saved login row from the local SQLite database and restarts the application.
 * EncryptString and DecryptString use the same CBC setup, so text round-trips only when both get
 * the same key and iv.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace IxdeRia
{
    class CihazKontrol 
    {
        public List<User> userlists = new List<User>();
        /// <summary>
        /// Raw reply of the last non-empty minipc_kontrol response; it is left unchanged when the
        /// request fails or the reply is empty.
        /// </summary>
        public string gelen_liste;

        /// <summary>
        /// Slot 0 is "true" or "false"; slot 1 carries a message only on failure and stays null on
        /// success.
        /// </summary>
        public string[] minipc_kontrol(string kisi_id)
        {
            string[] durum_dizisi = new string[2];
            durum_dizisi[0] = "true";
            userlists.Clear();            
            string responseString = "";
            try
            {
                // Any exception from building, sending or reading this request, including the 5000
                // ms timeout, lands in the catch below.
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(System.Configuration.ConfigurationManager.AppSettings["ApiAdresi"] + "liste_getir");
                httpWebRequest.Method = "POST";
                httpWebRequest.Timeout = 5000;

                string passPhrase = "YOUR_PASSPHRASE";
                SHA256 hash256 = SHA256.Create();
                // SHA-256 always yields 32 bytes, so AES runs with a 256-bit key whatever the
                // passphrase length.
                byte[] key = hash256.ComputeHash(Encoding.ASCII.GetBytes(passPhrase));
                // 16 bytes is the AES block size the IV must match; DecryptString needs this same
                // array to recover the text.
                byte[] iv = new byte[16];

                string sifreli_kisi_id = EncryptString(kisi_id, key, iv);
                // Base64 output can contain '+', '/' and '=', which EscapeDataString
                // percent-encodes so the form decoder does not alter them, e.g. "ab+c=" becomes
                // "ab%2Bc%3D".
                var queryString = "kisi_id=" + Uri.EscapeDataString(sifreli_kisi_id);
                byte[] data = Encoding.UTF8.GetBytes(queryString);
                httpWebRequest.ContentType = "application/x-www-form-urlencoded";
                using (Stream requestStream = httpWebRequest.GetRequestStream())
                {
                    requestStream.Write(data, 0, data.Length);
                }

                // GetResponse throws WebException for error status codes, so those replies also
                // reach the catch and yield "false".
                var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();

                using (Stream responseStream = httpResponse.GetResponseStream())
                {
                    StreamReader reader = new StreamReader(responseStream);
                    responseString = reader.ReadToEnd();
                }
                httpResponse.Close();

            }
            catch (Exception)
            {
                durum_dizisi[0] = "false";
                durum_dizisi[1] = "Kişi Listesi Sunucudan Alınamıyor.";
                return durum_dizisi;
            }

            if (responseString != "")
            {
                // cikis_yap only schedules the restart, so execution continues here and "kapat" is
                // still stored and reported as success.
                if (responseString == "kapat")
                {
                    cikis_yap();
                }
                gelen_liste = responseString;
                return durum_dizisi;
            }
            else
            {
                durum_dizisi[0] = "false";
                durum_dizisi[1] = "Kişi Listesi Boş veya Hatalı.";
            }

            return durum_dizisi;
        }

        /// <summary>
        /// Removes row id 1, the single row the login screen upserts, so the next start has no
        /// saved login.
        /// </summary>
        public static void cikis_yap()
        {
            SQLiteConnection con;
            SQLiteCommand cmd = new SQLiteCommand();
            con = new SQLiteConnection("Data Source=GaldaZov2.sqlite;Version=3;Password=YOUR_DB_PASSWORD;");
            try
            {
                con.Open();
                cmd.Connection = con;
                cmd.CommandText = "delete from galdazo_pdks where id=1";
                cmd.ExecuteNonQuery();
            }
            finally
            {
                con.Close();
            }
            // The continuation is posted to the caller's synchronization context, so this must be
            // called on the UI thread. FromCurrentSynchronizationContext throws when no context
            // exists. Restart starts a new instance and Exit(0) then ends this one.
            Task.Factory.StartNew(() => System.Threading.Thread.Sleep(10)).ContinueWith(t =>
                 {
                     Application.Restart();
                     System.Environment.Exit(0);
                 }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Encoding.ASCII turns non-ASCII characters into '?' before encryption. With the default
        /// PKCS7 padding, a 5-character id becomes one 16-byte block, which is 24 Base64
        /// characters.
        /// </summary>
        public string EncryptString(string plainText, byte[] key, byte[] iv)
        {
            Aes aesAlg = Aes.Create();
            aesAlg.Mode = CipherMode.CBC;
            aesAlg.Key = key;
            aesAlg.IV = iv;

            // Create a MemoryStream.  
            MemoryStream msEncrypt = new MemoryStream();
            ICryptoTransform encryptor = aesAlg.CreateEncryptor();
            CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write);
            byte[] inputBytes = Encoding.ASCII.GetBytes(plainText);
            csEncrypt.Write(inputBytes, 0, inputBytes.Length);
            // Writes the padded final block; without it the last partial block would never reach
            // msEncrypt.
            csEncrypt.FlushFinalBlock();

            byte[] outputBytes = msEncrypt.ToArray();
            msEncrypt.Close();
            csEncrypt.Close();
            string encryptedData = Convert.ToBase64String(outputBytes, 0, outputBytes.Length);

            return encryptedData;
        }

        /// <summary>
        /// Bad Base64 throws FormatException, and a wrong key or iv usually throws
        /// CryptographicException at FlushFinalBlock. The finally block closes the streams, but the
        /// exception still reaches the caller.
        /// </summary>
        public string DecryptString(string cipherText, byte[] key, byte[] iv)
        {
            Aes aesAlg = Aes.Create();
            aesAlg.Mode = CipherMode.CBC;
            aesAlg.Key = key;
            aesAlg.IV = iv;

            // Create a MemoryStream that is going to be written to
            MemoryStream msDecrypt = new MemoryStream();

            // Create a CryptoStream that is going to write the decrypted bytes.
            ICryptoTransform decryptor = aesAlg.CreateDecryptor();
            CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Write);
            string temp = String.Empty;
            try
            {
                byte[] inputBytes = Convert.FromBase64String(cipherText);
                csDecrypt.Write(inputBytes, 0, inputBytes.Length);
                csDecrypt.FlushFinalBlock();

                byte[] outputBytes = msDecrypt.ToArray();

                temp = Encoding.ASCII.GetString(outputBytes, 0, outputBytes.Length);
            }
            finally
            {
                msDecrypt.Close();
                csDecrypt.Close();
            }
            return temp;
        }
    }
}

/*
 * Checks a machine-bound licence file made of key=value lines: customer, machine code, expiry date
 * and a Base64 signature. The three fields are joined and verified with an embedded RSA public key
 * and SHA-256. The file's machine code is then compared with one derived from this machine, and
 * finally the expiry date is checked. The copy next to the executable is preferred, and the user's
 * copy is read when that one is not valid. Yukle validates an incoming file before copying it, and
 * Izinli turns the result into yes or no plus a message.
 */
namespace Dalsario.Lisanslama
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;
    using Microsoft.Win32;

    /// <summary>Makineye bağlı, RSA ile imzalanmış lisans dosyasının denetimi.</summary>
    public static class Lisans
    {
        /// <summary>Geliştirme araçlarında devre dışı bırakmak için false yapın.</summary>
        public static readonly bool Zorunlu = true;
        /// <summary>
        /// The same file name is used in the installation folder and in the user folder.
        /// </summary>
        public const string DosyaAdi = "lisans.dalsario";

        /// <summary>Kullanıcının uygulama verileri klasöründeki lisans kopyası.</summary>
        public static string KullaniciDosyasi
        {
            get
            {
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "DALSARIO", DosyaAdi);
            }
        }

        /// <summary>Okunan dosya: uygulama klasöründeki lisans geçerli değilse ve
        /// kullanıcı kopyası varsa o okunur; aksi hâlde uygulama klasöründeki.</summary>
        public static string DosyaYolu
        {
            get
            {
                // The installation copy sits in the folder of the executing assembly.
                string kurulum = Path.Combine(
                    Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), DosyaAdi);
                // Each access fully verifies the installation copy, so a call to Oku() verifies it
                // here and again as the chosen file.
                if (File.Exists(KullaniciDosyasi) && Oku(kurulum).Durum != LisansDurumu.Gecerli)
                    return KullaniciDosyasi;
                return kurulum;
            }
        }

        /// <summary>Gelen lisans dosyasını okur; geçerliyse kullanıcı klasörüne
        /// kopyalar (bkz. <see cref="KullaniciDosyasi"/>).</summary>
        public static LisansBilgisi Yukle(string kaynak)
        {
            // An invalid file is returned without copying, so an existing user copy is kept.
            LisansBilgisi bilgi = Oku(kaynak);
            if (bilgi.Durum != LisansDurumu.Gecerli)
                return bilgi;

            Directory.CreateDirectory(Path.GetDirectoryName(KullaniciDosyasi));
            // Any previous user copy is overwritten.
            File.Copy(kaynak, KullaniciDosyasi, true);
            return bilgi;
        }

        /// <summary>Bu makineye özel kimlik (8 bayt onaltılık), örn. 06C9-C9B3-F2C1-2552.
        /// Windows MachineGuid değerinden (yoksa makine adından) SHA-256 ile türetilir.</summary>
        public static string MakineKodu()
        {
            string kimlik = "";
            try
            {
                // The 64-bit registry view is opened so the same value is read from a 32-bit
                // process. Any failure falls back to the machine name.
                using (RegistryKey kok = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (RegistryKey anahtar = kok.OpenSubKey("SOFTWARE\\Microsoft\\Cryptography"))
                {
                    if (anahtar != null)
                        kimlik = Convert.ToString(anahtar.GetValue("MachineGuid"));
                }
            }
            catch { }
            if (string.IsNullOrEmpty(kimlik))
                kimlik = Environment.MachineName;

            using (SHA256 sha = SHA256.Create())
            {
                // The "DALSARIO|" prefix is part of the hashed input, so changing it changes every
                // machine code and breaks all issued licences.
                byte[] buffer = sha.ComputeHash(Encoding.UTF8.GetBytes("DALSARIO|" + kimlik));

                StringBuilder kod = new StringBuilder();
                // Only the first 8 hash bytes are used: 16 hex digits, with a dash before bytes 2,
                // 4 and 6.
                for (int i = 0; i < 8; i++)
                {
                    if (i > 0 && i % 2 == 0) kod.Append('-');
                    kod.Append(buffer[i].ToString("X2", CultureInfo.InvariantCulture));
                }
                return kod.ToString();
            }
        }

        public static byte[] ImzalanacakVeri(string musteri, string makine, string bitis)
        {
            // The signing side must build identical bytes, with fields in this order and joined by
            // "\n".
            return Encoding.UTF8.GetBytes(musteri + "\n" + makine + "\n" + bitis);
        }

        public static LisansBilgisi Oku()
        {
            return Oku(DosyaYolu);
        }

        public static LisansBilgisi Oku(string path)
        {
            LisansBilgisi bilgi = new LisansBilgisi();
            // A missing file returns an object with no fields set and whatever Durum LisansBilgisi
            // starts with.
            if (!File.Exists(path))
                return bilgi;
            try
            {
                Dictionary<string, string> alanlar = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (string satir in File.ReadAllLines(path, Encoding.UTF8))
                {
                    int k = satir.IndexOf('=');
                    // Values are trimmed, and a repeated key keeps its last value.
                    if (k > 0) alanlar[satir.Substring(0, k).Trim()] = satir.Substring(k + 1).Trim();
                }
                // A missing field throws from the indexer and ends as Gecersiz in the catch below.
                bilgi.Musteri = alanlar["musteri"];
                bilgi.Makine = alanlar["makine"];
                bilgi.Bitis = alanlar["bitis"];
                byte[] imza = Convert.FromBase64String(alanlar["imza"]);

                bool dogru;
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                {
                    // Stops the imported public key from being stored in a key container.
                    rsa.PersistKeyInCsp = false;
                    rsa.FromXmlString("<RSAKeyValue><Modulus>pMMhlJRiF2ZnkAXbz8ZX8vo6e3qTuiFyhLkkUe7GevXsvw8va9/kaMZ4WuxWKH8adsnrZXknmoWB8NEkflUAFkSWpxqsG6YPkiGZvEB3Eam3f8pQcVIhEsfoDjgsL+HsrX3GvTgdR+te57V0cT9DiQLhacEWA2setlKKk2Bqat1JuwPRvmMmje3m6ARXNKJUqWeS2IcdsbQCbovrX8WKjCMhTbRpn5FsaNxale8lOU6rCHLNJiNJLD0DtRWUyxZEL2awowYqX/0SxqV3JMv6rvjT+q4zYYFuuia9Qk5808ktyXetJ38uhJ2A4e1AYJGTMKCLSkS55dK6b2SKB/lrrQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>");
                    dogru = rsa.VerifyData(ImzalanacakVeri(bilgi.Musteri, bilgi.Makine, bilgi.Bitis), "SHA256", imza);
                }
                if (!dogru)
                {
                    bilgi.Durum = LisansDurumu.Gecersiz;
                    return bilgi;
                }
                // Machine codes are compared without regard to case.
                if (!string.Equals(bilgi.Makine, MakineKodu(), StringComparison.OrdinalIgnoreCase))
                {
                    bilgi.Durum = LisansDurumu.BaskaMakine;
                    return bilgi;
                }
                // "suresiz" means no expiry; any other value must be exactly yyyy-MM-dd, or the
                // parse throws and the licence is Gecersiz.
                if (bilgi.Bitis != "suresiz")
                {
                    DateTime bitis = DateTime.ParseExact(bilgi.Bitis, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    // The licence stays valid through the expiry day itself and expires from the
                    // next day on.
                    if (DateTime.Today > bitis)
                    {
                        bilgi.Durum = LisansDurumu.SuresiDolmus;
                        return bilgi;
                    }
                }
                bilgi.Durum = LisansDurumu.Gecerli;
            }
            catch
            {
                // Bad Base64, a missing field, an unparsable date and crypto errors all end here.
                bilgi.Durum = LisansDurumu.Gecersiz;
            }
            return bilgi;
        }

        public static bool Izinli(out string neden)
        {
            neden = null;
            // When Zorunlu is false the licence is never read.
            if (!Zorunlu)
                return true;
            LisansBilgisi bilgi = Oku();
            if (bilgi.Durum == LisansDurumu.Gecerli)
                return true;
            // The reason ends with this machine's code.
            neden = bilgi.Aciklama + ".\nMakine kodu: " + MakineKodu();
            return false;
        }
    }
}

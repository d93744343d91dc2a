namespace Dalsario.Islevler
{
    using System;
    using System.IO;
    using System.Collections.Generic;
    using System.Text;

    /// <summary>Uygulamanın kalıcı ayarları: %AppData%\DALSARIO\ayarlar.txt dosyasında
    /// UTF-8 "ad=değer" satırları.</summary>
    public static class Ayar
    {
        private static Dictionary<string, string> d;
        // The file exists but could not be read; it is then not written over.
        private static bool okunamadi;

        private static string Dosya
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DALSARIO", "ayarlar.txt"); }
        }

        private static void Yukle()
        {
            // Settings are loaded once per process; changes made to the file afterwards are not
            // seen.
            if (d != null) return;
            d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                if (File.Exists(Dosya))
                    foreach (string s in File.ReadAllLines(Dosya, Encoding.UTF8))
                    {
                        int k = s.IndexOf('=');
                        // Only the key is trimmed, so spaces around the value are kept as written.
                        if (k > 0) d[s.Substring(0, k).Trim()] = s.Substring(k + 1);
                    }
            }
            catch { okunamadi = true; }
        }

        public static string Al(string ad, string varsayilan)
        {
            Yukle();
            string v;
            return d.TryGetValue(ad, out v) ? v : varsayilan;
        }

        public static void Yaz(string ad, string deger)
        {
            Yukle();
            // Line breaks are replaced so a value stays on one line and cannot create another key
            // in the file.
            deger = (deger ?? "").Replace("\r", " ").Replace("\n", " ");
            string eski;
            // An unchanged value skips the file write.
            if (d.TryGetValue(ad, out eski) && eski == deger) return;
            d[ad] = deger;
            if (okunamadi) return;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Dosya));
                List<string> satir = new List<string>();
                foreach (KeyValuePair<string, string> k in d) satir.Add(k.Key + "=" + k.Value);
                // Sorting keeps the file order stable between writes.
                satir.Sort(StringComparer.OrdinalIgnoreCase);
                // Write errors are ignored; the new value still holds in memory for this run, as it
                // does when the file could not be read.
                File.WriteAllLines(Dosya, satir.ToArray(), Encoding.UTF8);
            }
            catch { }
        }
    }
}

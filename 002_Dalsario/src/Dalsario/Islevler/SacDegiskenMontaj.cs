using System;
using System.Collections.Generic;
using System.IO;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace Dalsario.Islevler
{
    public static partial class SacDegisken
    {
        /// <summary>Montajdan gelen konfigürasyon ve ad değişiklikleri montajın ve her derinlikteki alt montajlarının
        /// bu parçayı tutan bütün örneklerine uygulanır: her montaj bir kez açılır, bileşenlerin konfigürasyonu
        /// değiştirilip kaydedilir; ad değişikliğinde parça taşınır ve her montajın başvurusu yenilenir.
        /// Başaramayan satırın Sonuc'u dolar.</summary>
        static void MontajdaUygula(ISldWorks sw, string montaj, List<SacSatir> satirlar, Action<string> log)
        {
            string montajAd = Path.GetFileNameWithoutExtension(montaj);
            // Ağaç bir kez, salt okunur açılışta okunur; ad değişikliği montaj kapalıyken yapılır.
            var agac = new Dictionary<string, List<string[]>>(StringComparer.OrdinalIgnoreCase);
            bool acikti;
            var kokBelge = Dalsario.Cekirdek.Sw.Ac(sw, montaj, out acikti);
            try { AgacTopla((Component2)((Configuration)kokBelge.GetActiveConfiguration()).GetRootComponent3(true), montaj, agac); }
            finally { if (!acikti) sw.CloseDoc(kokBelge.GetTitle()); }

            var konfigli = satirlar.FindAll(s => s.YeniKonfig != null);
            var yerler = new Dictionary<SacSatir, List<string>>();
            foreach (var s in konfigli)
            {
                var yer = Tutanlar(agac, s, true);
                string salt = yer.Find(y => { var d = sw.GetOpenDocumentByName(y) as ModelDoc2; return !Yazilabilir(y) || (d != null && (d.IsOpenedReadOnly() || d.GetSaveFlag())); });
                if (yer.Count == 0) s.Sonuc = montajAd + " montajında bu parça bu konfigürasyonla yok";
                else if (!KonfigVar(sw, s)) s.Sonuc = "parçada bu konfigürasyon yok: " + s.YeniKonfig;
                else if (salt != null) s.Sonuc = Path.GetFileNameWithoutExtension(salt) + " montajı salt okunur ya da SolidWorks'te kaydedilmemiş değişikliği var; konfigürasyon değiştirilemedi";
                else yerler[s] = yer;
            }
            foreach (string y in agac.Keys)
            {
                var bu = konfigli.FindAll(s => s.Sonuc == "" && yerler[s].Contains(y));
                if (bu.Count == 0) continue;
                var m = sw.GetOpenDocumentByName(y) as ModelDoc2;
                bool acik = m != null;
                if (!acik)
                {
                    int h = 0, uy = 0;
                    m = sw.OpenDoc6(y, (int)swDocumentTypes_e.swDocASSEMBLY, (int)swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref h, ref uy);
                    if (m == null) throw new Exception(Path.GetFileName(y) + " açılamadı, hata kodu " + h);
                }
                try
                {
                    var kok = (Component2)((Configuration)m.GetActiveConfiguration()).GetRootComponent3(true);
                    foreach (var s in bu) Degistir(kok, s);
                    int e = 0, w = 0;
                    if (!m.Save3((int)swSaveAsOptions_e.swSaveAsOptions_Silent, ref e, ref w))
                        foreach (var s in bu) s.Sonuc = Path.GetFileNameWithoutExtension(y) + " montajı kaydedilemedi, hata kodu " + e;
                }
                finally { if (!acik) sw.CloseDoc(m.GetTitle()); }
            }
            foreach (var s in konfigli)
                if (s.Sonuc == "") log(Path.GetFileNameWithoutExtension(s.Yol) + ": " + string.Join(", ", yerler[s].ConvertAll(Path.GetFileNameWithoutExtension).ToArray()) + (yerler[s].Count > 1 ? " montajlarında" : " montajında") + " konfigürasyon \"" + s.YeniKonfig + "\" yapıldı");

            foreach (var s in satirlar)
            {
                if (s.YeniAd == null || s.Sonuc != "") continue;
                var yer = Tutanlar(agac, s, false);
                if (sw.GetOpenDocumentByName(s.Yol) != null || yer.Exists(y => sw.GetOpenDocumentByName(y) != null))
                { s.Sonuc = "parça ya da montaj SolidWorks'te açık; adını değiştirmek için önce kapatın"; continue; }
                string salt = yer.Find(y => !Yazilabilir(y));
                if (salt != null) { s.Sonuc = Path.GetFileNameWithoutExtension(salt) + " montajı salt okunur; ad değiştirilmedi"; continue; }
                if (yer.Count == 0) { s.Sonuc = "montajdaki başvuru güncellenemedi; ad değiştirilmedi"; continue; }
                File.Move(s.Yol, s.YeniYol);
                var yapilan = yer.FindAll(y => sw.ReplaceReferencedDocument(y, s.Yol, s.YeniYol));
                if (yapilan.Count < yer.Count)
                {
                    foreach (string y in yapilan) sw.ReplaceReferencedDocument(y, s.YeniYol, s.Yol);
                    File.Move(s.YeniYol, s.Yol);
                    s.Sonuc = "montajdaki başvuru güncellenemedi; ad değiştirilmedi";
                    continue;
                }
                string resimNotu;
                try { resimNotu = ResimGuncelle(sw, s.Yol, s.YeniYol); }
                catch (Exception e) { resimNotu = "teknik resim güncellenemedi: " + e.Message; }
                s.Not = (resimNotu != null ? resimNotu + "; " : "") + string.Join(", ", yer.ConvertAll(Path.GetFileNameWithoutExtension).ToArray())
                        + (yer.Count > 1 ? " montajları" : " montajı") + " yeni adı kullanıyor; bu parçayı kullanan diğer montajlar eski adı arar";
                log(Path.GetFileNameWithoutExtension(s.Yol) + ": adı \"" + s.YeniAd + "\" yapıldı");
            }
        }

        /// <summary>Montajı ve her derinlikteki alt montajlarını bir kez toplar: her montajın yolu ve doğrudan
        /// altındaki bileşenlerin yol ve konfigürasyonu. Alt montajdaki bileşenin başvurusu alt montajın dosyasındadır.</summary>
        static void AgacTopla(Component2 ust, string yol, Dictionary<string, List<string[]>> agac)
        {
            if (agac.ContainsKey(yol)) return;
            var cocuklar = agac[yol] = new List<string[]>();
            foreach (object o in (ust.GetChildren() as object[]) ?? new object[0])
            {
                var c = (Component2)o;
                string p = c.GetPathName() ?? "";
                cocuklar.Add(new[] { p, c.ReferencedConfiguration });
                if (p.EndsWith(".sldasm", StringComparison.OrdinalIgnoreCase)) AgacTopla(c, p, agac);
            }
        }

        /// <summary>Parçayı (konfigle ise bu konfigürasyonla) doğrudan tutan montajlar.</summary>
        static List<string> Tutanlar(Dictionary<string, List<string[]>> agac, SacSatir s, bool konfigle)
        {
            var l = new List<string>();
            foreach (var kv in agac)
                if (kv.Value.Exists(c => Eslesir(c[0], c[1], s, konfigle)))
                    l.Add(kv.Key);
            return l;
        }

        /// <summary>Bileşen bu satırın parçası mı (konfigle ise satırın konfigürasyonuyla da; satırda konfigürasyon yoksa hepsi).</summary>
        static bool Eslesir(string yol, string konfig, SacSatir s, bool konfigle)
        {
            return string.Equals(yol, s.Yol, StringComparison.OrdinalIgnoreCase) && (!konfigle || string.IsNullOrEmpty(s.Konfig) || konfig == s.Konfig);
        }

        /// <summary>Parçada yeni konfigürasyon var mı; parça salt okunur açılıp okunur.</summary>
        static bool KonfigVar(ISldWorks sw, SacSatir s)
        {
            bool acikti;
            var p = Dalsario.Cekirdek.Sw.Ac(sw, s.Yol, out acikti);
            try { return Array.Exists((p.GetConfigurationNames() as string[]) ?? new string[0], k => string.Equals(k, s.YeniKonfig, StringComparison.OrdinalIgnoreCase)); }
            finally { if (!acikti) sw.CloseDoc(p.GetTitle()); }
        }

        /// <summary>Montajın doğrudan altında bu parçanın bu konfigürasyonla geçen bileşenlerini yeni konfigürasyona
        /// çevirir.</summary>
        static void Degistir(Component2 ust, SacSatir s)
        {
            foreach (object o in (ust.GetChildren() as object[]) ?? new object[0])
            {
                var c = (Component2)o;
                if (Eslesir(c.GetPathName(), c.ReferencedConfiguration, s, true))
                    c.ReferencedConfiguration = s.YeniKonfig;
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace Dalsario.Islevler
{
    public static partial class SacDegisken
    {
        /// <summary>Montajdan gelen konfigürasyon ve ad değişiklikleri: montaj bir kez açılır, bileşenlerin
        /// konfigürasyonu değiştirilip kaydedilir; ad değişikliğinde parça taşınır ve montajın başvurusu yenilenir.
        /// Başaramayan satırın Sonuc'u dolar.</summary>
        static void MontajdaUygula(ISldWorks sw, string montaj, List<SacSatir> satirlar, Action<string> log)
        {
            string montajAd = Path.GetFileNameWithoutExtension(montaj);
            var konfigli = satirlar.FindAll(s => s.YeniKonfig != null);
            if (konfigli.Count > 0)
            {
                var m = sw.GetOpenDocumentByName(montaj) as ModelDoc2;
                bool acikti = m != null;
                if (!acikti)
                {
                    int h = 0, uy = 0;
                    m = sw.OpenDoc6(montaj, (int)swDocumentTypes_e.swDocASSEMBLY, (int)swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref h, ref uy);
                    if (m == null) throw new Exception("montaj açılamadı, hata kodu " + h);
                }
                try
                {
                    if (m.IsOpenedReadOnly() || !Yazilabilir(montaj)) throw new Exception("montaj salt okunur; konfigürasyon değiştirilemedi");
                    var cfg = (Configuration)m.GetActiveConfiguration();
                    var kok = cfg.GetRootComponent3(true) as Component2;
                    foreach (var s in konfigli)
                        if (Degistir(kok, s) == 0) s.Sonuc = montajAd + " montajının doğrudan altında bu konfigürasyonla yok; alt montajdaysa alt montajı kaynak seçin";
                    int e = 0, w = 0;
                    if (!m.Save3((int)swSaveAsOptions_e.swSaveAsOptions_Silent, ref e, ref w)) throw new Exception("montaj kaydedilemedi, hata kodu " + e);
                    foreach (var s in konfigli)
                        if (s.Sonuc == "") log(Path.GetFileNameWithoutExtension(s.Yol) + ": " + montajAd + " montajında konfigürasyon \"" + s.YeniKonfig + "\" yapıldı");
                }
                finally { if (!acikti) sw.CloseDoc(m.GetTitle()); }
            }
            foreach (var s in satirlar)
            {
                if (s.YeniAd == null || s.Sonuc != "") continue;
                if (sw.GetOpenDocumentByName(s.Yol) != null || sw.GetOpenDocumentByName(montaj) != null)
                { s.Sonuc = "parça ya da montaj SolidWorks'te açık; adını değiştirmek için önce kapatın"; continue; }
                if (!Yazilabilir(montaj)) { s.Sonuc = "montaj salt okunur; ad değiştirilmedi"; continue; }
                File.Move(s.Yol, s.YeniYol);
                if (!sw.ReplaceReferencedDocument(montaj, s.Yol, s.YeniYol))
                {
                    File.Move(s.YeniYol, s.Yol);
                    s.Sonuc = "montajdaki başvuru güncellenemedi; ad değiştirilmedi";
                    continue;
                }
                string dk;
                try { dk = ResimGuncelle(sw, s.Yol, s.YeniYol); }
                catch (Exception e) { dk = "teknik resim güncellenemedi: " + e.Message; }
                s.Not = (dk != null ? dk + "; " : "") + montajAd + " montajı yeni adı kullanıyor; bu parçayı kullanan diğer montajlar eski adı arar";
                log(Path.GetFileNameWithoutExtension(s.Yol) + ": adı \"" + s.YeniAd + "\" yapıldı");
            }
        }

        /// <summary>Montajın doğrudan altında bu parçanın bu konfigürasyonla geçen bileşenlerini yeni konfigürasyona
        /// çevirir; kaç tane olduğunu döndürür. Alt montajdaki bileşenin başvurusu alt montajın dosyasındadır.</summary>
        static int Degistir(Component2 ust, SacSatir s)
        {
            int n = 0;
            foreach (object o in (ust.GetChildren() as object[]) ?? new object[0])
            {
                var c = (Component2)o;
                if (string.Equals(c.GetPathName(), s.Yol, StringComparison.OrdinalIgnoreCase) && (string.IsNullOrEmpty(s.Konfig) || c.ReferencedConfiguration == s.Konfig))
                { c.ReferencedConfiguration = s.YeniKonfig; n++; }
            }
            return n;
        }
    }
}

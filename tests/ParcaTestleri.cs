/*
 * Drives the parca command, which builds parametric parts from a template and reports their
 * measured size and volume. The first test checks the reported geometry against hand-worked
 * formulas. It also checks that the part stays open and unsaved unless --kapat is given. The
 * second test feeds invalid dimensions and expects each one to be rejected before any document
 * opens.
 */
using System.IO;
using SolidWorks.Interop.sldworks;
using Xunit;

namespace Dalsario.Tests
{
    public class ParcaTestleri
    {
        [Fact]
        public void Sekilden_parca_olusur_olculen_kutu_ve_hacim_olculere_uyar_acik_kalir()
        {
            string k = Yardimci.Klasor();
            string sablon = Yardimci.Yaz(k, "parca.prtdot", "konfig=Varsayılan\n"), png = Path.Combine(k, "flans.png");
            string ozet;
            Assert.Equal(0, Yardimci.Calistir("parca", out ozet, "flans", "--dis", "200", "--ic", "80", "--kalinlik", "15", "--delik", "14", "--adet", "6",
                "--daire", "150", "--sablon", sablon, "--gorsel", png));
            Assert.Contains("Flanş Ø200 / Ø80 x 15 mm, Ø150 çember üzerinde 6 adet Ø14 delik", ozet);
            // Worked: 100² − 40² − 6·7² = 10000 − 1600 − 294 = 8106, and 8106 × 15 × π = 381986,3.
            // The box is the 200 outer diameter by the 15 thickness.
            Assert.Contains("Ölçülen: 200 x 200 x 15 mm, hacim 381986,3 mm³", ozet);   // π(100² − 40² − 6·7²)·15
            Assert.True(File.Exists(png));
            var sw = new SldWorks();
            var parca = (ModelDoc2)sw.ActiveDoc;
            // The empty path shows the new part was never saved.
            Assert.Equal("", parca.GetPathName());
            sw.CloseDoc(parca.GetTitle());

            Assert.Equal(0, Yardimci.Calistir("parca", out ozet, "mil", "--cap1", "40", "--boy1", "100", "--kamagen", "12", "--kamader", "5", "--kamaboy", "60", "--sablon", sablon, "--kapat"));
            // Worked: π·400·100 = 125663,7, minus the 3600 keyway, gives 122063,7.
            Assert.Contains("Ölçülen: 100 x 40 x 40 mm, hacim 122063,7 mm³", ozet);  // π·20²·100 − 12·5·60
            Assert.Equal(0, Yardimci.Calistir("parca", out ozet, "lsac", "--a", "60", "--b", "40", "--genislik", "100", "--kalinlik", "2", "--sablon", sablon, "--kapat"));
            // 58 is the 60 leg less the 2 thickness, so the shared corner is not counted twice.
            Assert.Contains("Ölçülen: 60 x 40 x 100 mm, hacim 19600 mm³", ozet);      // (40 + 58)·2·100
        }

        [Fact]
        public void Olcu_denetimi_belge_acilmadan_sekline_ozgu_mesajla_durdurur()
        {
            string k = Yardimci.Klasor();
            string sablon = Yardimci.Yaz(k, "parca.prtdot", "konfig=Varsayılan\n");
            var sw = new SldWorks();
            // Remembered so the test can show that no failing run opens or activates a document.
            object once = sw.ActiveDoc;
            string ozet;
            // Paired by index with mesaj below; each set breaks exactly one rule.
            string[][] hatali =
            {
                new[] { "plaka", "--en", "100", "--boy", "60", "--kalinlik", "5", "--radyus", "30" },
                new[] { "plaka", "--en", "100", "--boy", "60", "--kalinlik", "5", "--delik", "30", "--kenar", "20" },
                new[] { "kanalli", "--en", "50", "--boy", "200", "--kalinlik", "8", "--kanal", "10", "--kanalboy", "80" },
                new[] { "lsac", "--a", "60", "--b", "40", "--genislik", "100", "--kalinlik", "2", "--delik", "40", "--deliksayisi", "2" },
                new[] { "burc", "--dis", "60", "--boy", "100" },
                new[] { "plaka", "--en", "100", "--boy", "60", "--kalinlik", "5", "--yaricap", "3" },
            };
            string[] mesaj =
            {
                "Köşe radyusu fazla büyük", "Delikler plakaya sığmıyor", "Kanal boyu plakanın eninden kısa olmalı",
                "Delik kenarın düz kısmına sığmıyor", "ölçüsü verilmeli ve sıfırdan büyük olmalı", "'Dikdörtgen plaka' şeklinde --yaricap diye bir ölçü yok.",
            };
            for (int i = 0; i < hatali.Length; i++)
            {
                // Each set gets the template appended, so the failure can only come from the
                // dimensions.
                var a = new System.Collections.Generic.List<string>(hatali[i]) { "--sablon", sablon };
                Assert.Equal(1, Yardimci.Calistir("parca", out ozet, a.ToArray()));
                Assert.Contains(mesaj[i], ozet);
            }
            // The same reference means the active document never changed.
            Assert.Same(once, sw.ActiveDoc);
            // liste prints the known shapes with their descriptions.
            Assert.Equal(0, Yardimci.Calistir("parca", out ozet, "liste"));
            Assert.Contains("sapka    Şapka profil sac (dört büküm)", ozet);
        }
    }
}

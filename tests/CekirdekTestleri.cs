/*
 * Tests the core layer directly. Oturum walks the sample assembly into a flat part list and a
 * level-numbered tree, and Sw.Oku reads one configuration of an open part through the SldWorks
 * API. The second test opens the document itself and closes it in finally, so later tests find no
 * leftover active document.
 */
using System.Linq;
using Dalsario.Cekirdek;
using SolidWorks.Interop.sldworks;
using Xunit;

namespace Dalsario.Tests
{
    public class CekirdekTestleri
    {
        [Fact]
        public void Oturum_adetleri_dallari_alt_montaji_ve_konfigurasyonlari_sayar()
        {
            string k = Yardimci.Klasor();
            using (var o = new Oturum(Yardimci.Montaj(k), false, null))
            {
                // The key combines name and configuration, because the same file in two
                // configurations is counted separately.
                var adet = o.Parcalar.ToDictionary(b => b.Ad + "|" + b.Konfig, b => b.Adet);
                Assert.Equal(3, adet.Count);
                Assert.Equal(2, adet["kapak|Varsayılan"]);   // alt montaj iki kez
                Assert.Equal(1, adet["kapak|Uzun"]);         // aynı dosyanın ikinci konfigürasyonu ayrı
                Assert.Equal(7, adet["vida|Varsayılan"]);    // iki daldan: 2 × 3 + 1
                Assert.DoesNotContain(o.Agac, b => b.Ad == "govde");  // bastırılmış ve BOM dışı
                // Levels follow tree order: alt, then its kapak and vida, then the top-level kapak
                // and vida.
                Assert.Equal(new[] { 1, 2, 2, 1, 1 }, o.Agac.Select(b => b.Seviye));
            }
        }

        [Fact]
        public void Oku_konfigurasyon_ozelligini_dosya_ozelligine_ustun_tutar()
        {
            string k = Yardimci.Klasor();
            string yol = Yardimci.Yaz(k, "p.sldprt", "konfig=A\nkonfig=B\nkutu=0 0 0 10 20 30\nozellik.Tanim=dosya\nozellik.Renk=mavi\nozellik[B].Tanim=konfig\nozellik[B].Renk=\n");
            var sw = new SldWorks();
            int h = 0, u = 0;
            var m = sw.OpenDoc6(yol, 1, 2, "", ref h, ref u);
            try
            {
                // B has both a configuration value and a file value for Tanim, plus an empty
                // configuration value for Renk.
                var b = Sw.Oku(m, "B");
                Assert.Equal("konfig", b.Ozellik["Tanim"]);
                Assert.Equal("mavi", b.Ozellik["Renk"]);      // boş konfigürasyon değeri dolu olanı ezmez
                // A has no configuration-level Tanim, so the file-level value is returned.
                Assert.Equal("dosya", Sw.Oku(m, "A").Ozellik["Tanim"]);
                // The 10 × 20 × 30 box comes back largest first; rounding to six places absorbs
                // floating-point error.
                Assert.Equal(new[] { 30.0, 20, 10 }, b.Kutu.Select(x => System.Math.Round(x, 6)));
            }
            finally { sw.CloseDoc(m.GetTitle()); }
        }
    }
}

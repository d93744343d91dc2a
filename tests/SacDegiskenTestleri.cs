/*
 * Drives the sacdeg command. It lists sheet-metal thickness, bend radius and K for each part and
 * configuration of an assembly, changes those values on a part, switches a component's
 * configuration or renames its file across the assembly tree, and lists a part's configurations.
 * In the second test, later steps build on files changed by earlier ones, so their order matters.
 * Denetle is also checked on its own for the value ranges it accepts.
 */
using System;
using System.IO;
using Dalsario.Islevler;
using SolidWorks.Interop.sldworks;
using Xunit;

namespace Dalsario.Tests
{
    public class SacDegiskenTestleri
    {
        [Fact]
        public void Listeler_ve_kalinlik_radyus_K_uygulanip_modelden_okunur()
        {
            string k = Yardimci.Klasor();
            string ana = Yardimci.Montaj(k), kapak = Path.Combine(k, "kapak.sldprt");
            string ozet;
            Assert.Equal(0, Yardimci.Calistir("sacdeg", out ozet, ana));
            // kapak in Varsayılan counts 2, one per alt instance, and in Uzun it counts 1.
            Assert.Contains("kapak | Varsayılan | adet 2 | 2 mm | R 2 | K 0,44", ozet);
            Assert.Contains("kapak | Uzun | adet 1", ozet);

            // Both a decimal comma and a decimal point are accepted, and the listing prints
            // commas.
            Assert.Equal(0, Yardimci.Calistir("sacdeg", out ozet, "--ayarla", kapak, "--kalinlik", "3", "--radyus", "4,5", "--k", "0.35"));
            Assert.Equal(0, Yardimci.Calistir("sacdeg", out ozet, kapak));
            Assert.Contains("3 mm | R 4,5 | K 0,35", ozet);
        }

        [Fact]
        public void Montajdan_konfigurasyon_ve_ad_degisir_teknik_resim_tasinir()
        {
            string k = Yardimci.Klasor();
            string ana = Yardimci.Montaj(k), kapak = Path.Combine(k, "kapak.sldprt");
            Yardimci.Yaz(k, "kapak.SLDDRW", "model=kapak.sldprt\n");
            string ozet;
            // --konfig picks which instances change, here the top-level Uzun one, and
            // --yeni-konfig names the configuration they switch to.
            Assert.Equal(0, Yardimci.Calistir("sacdeg", out ozet, "--ayarla", kapak, "--montaj", ana, "--konfig", "Uzun", "--yeni-konfig", "Varsayılan"));
            Assert.Contains("bilesen=kapak.sldprt|Varsayılan", File.ReadAllText(ana));
            // Alt montajlardaki örnekler de değişir; parçada olmayan konfigürasyon hiçbir şey yazmadan reddedilir.
            Assert.Equal(0, Yardimci.Calistir("sacdeg", out ozet, "--ayarla", kapak, "--montaj", ana, "--konfig", "Varsayılan", "--yeni-konfig", "Uzun"));
            string alt = Path.Combine(k, "alt.sldasm");
            // Now the alt instances and the top-level instance all use Uzun, which gives the count
            // of 3 later.
            Assert.Contains("bilesen=kapak.sldprt|Uzun", File.ReadAllText(alt));
            // The request is rejected before anything is written: the run exits 1 and neither file
            // mentions Yok.
            Assert.Equal(1, Yardimci.Calistir("sacdeg", out ozet, "--ayarla", kapak, "--montaj", ana, "--yeni-konfig", "Yok"));
            Assert.Contains("parçada bu konfigürasyon yok: Yok", ozet);
            Assert.DoesNotContain("Yok", File.ReadAllText(ana) + File.ReadAllText(alt));

            // Renaming moves the file, updates the references in ana and alt, and carries the
            // drawing along with its model line.
            Assert.Equal(0, Yardimci.Calistir("sacdeg", out ozet, "--ayarla", kapak, "--montaj", ana, "--yeni-ad", "kapak2"));
            Assert.True(File.Exists(Path.Combine(k, "kapak2.sldprt")) && !File.Exists(kapak));
            Assert.Contains("bilesen=kapak2.sldprt|Uzun", File.ReadAllText(ana));
            Assert.Contains("bilesen=kapak2.sldprt|Uzun", File.ReadAllText(alt));
            // Carriage returns are removed so the check holds whatever line ending was written.
            Assert.Equal("model=kapak2.sldprt\n", File.ReadAllText(Path.Combine(k, "kapak2.SLDDRW")).Replace("\r", ""));
            Assert.Contains("teknik resim de yeni ada taşındı", ozet);
            Assert.Equal(0, Yardimci.Calistir("sacdeg", out ozet, ana));
            // 3 = 1 top-level instance + 2 alt instances, all now in Uzun.
            Assert.Contains("kapak2 | Uzun | adet 3", ozet);

            Assert.Equal(0, Yardimci.Calistir("sacdeg", out ozet, "--konfigler", Path.Combine(k, "kapak2.sldprt")));
            // The part's active configuration stays Varsayılan, even though every instance uses
            // Uzun.
            Assert.Equal("Etkin: Varsayılan\nKonfigürasyonlar: Varsayılan | Uzun", ozet);
        }

        [Fact]
        public void Kaydedilmemis_degisikligi_ya_da_salt_okunur_dosyayi_degistirmez()
        {
            string k = Yardimci.Klasor();
            string kapak = Yardimci.Yaz(k, "kapak.sldprt", "sac=2 2 0.44\nkutu=0 0 0 300 200 2\n");
            var sw = new SldWorks();
            int h = 0, u = 0;
            var acik = sw.OpenDoc6(kapak, 1, 0, "", ref h, ref u);
            // Marks the open document as changed, which makes sacdeg refuse to touch the file.
            acik.SetSaveFlag();
            string ozet;
            try
            {
                Assert.Equal(1, Yardimci.Calistir("sacdeg", out ozet, "--ayarla", kapak, "--kalinlik", "3"));
                Assert.Contains("parçada SolidWorks'te kaydedilmemiş değişiklik var", ozet);
            }
            finally { sw.CloseDoc(acik.GetTitle()); }

            // Once the document is closed, the read-only flag is the only obstacle, and the file
            // must keep its original sac line.
            File.SetAttributes(kapak, FileAttributes.ReadOnly);
            Assert.Equal(1, Yardimci.Calistir("sacdeg", out ozet, "--ayarla", kapak, "--kalinlik", "3"));
            Assert.Contains("Salt okunur olduğu için atlandı: 1", ozet);
            Assert.Contains("sac=2 2 0.44", File.ReadAllText(kapak));
        }

        [Fact]
        public void Denetle_sinirlari()
        {
            // The rejected values: thickness 0 and 50.5, radius −1 and 501, K 0 and 1.2.
            foreach (var s in new[] { new SacSatir { YeniKalinlik = 0 }, new SacSatir { YeniKalinlik = 50.5 }, new SacSatir { YeniRadyus = -1 },
                                      new SacSatir { YeniRadyus = 501 }, new SacSatir { YeniK = 0 }, new SacSatir { YeniK = 1.2 } })
                Assert.ThrowsAny<Exception>(() => SacDegisken.Denetle(s));
            // The accepted edge values: thickness 50, radius 0 and K 1 pass without throwing.
            SacDegisken.Denetle(new SacSatir { YeniKalinlik = 50, YeniRadyus = 0, YeniK = 1 });
        }
    }
}

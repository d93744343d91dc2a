/*
 * Runs the command-line functions malzeme, ozellik and donustur through Yardimci.Calistir in
 * throwaway folders, then checks both the files they write and the summary text returned in ozet.
 * Yardimci.Montaj builds the shared sample assembly. The assertions here imply its top level holds
 * the sub-assembly alt twice plus one kapak and one vida, and that alt holds one kapak and three
 * vida. Every run in this file is expected to exit with 0, including the one that skips a file.
 */
using System.IO;
using System.Linq;
using Dalsario.Islevler;
using SolidWorks.Interop.sldworks;
using Xunit;

namespace Dalsario.Tests
{
    public class BelgeIsleriTestleri
    {
        [Fact]
        public void Malzeme_listesi_parcalari_toplam_adetle_ozellik_ve_gorselle_yazar()
        {
            string k = Yardimci.Klasor(), cikti = Path.Combine(k, "cikti");
            string ozet;
            // The --sutun order fixes the sheet columns: Sıra 0, Görsel 1, Parça Adı 2,
            // Konfigürasyon 3, Adet 4, Ağırlık 5, Tanim 6. That is why the reads below use r[2],
            // r[3], r[4] and r[6], and take the weight from index 5.
            Assert.Equal(0, Yardimci.Calistir("malzeme", out ozet, Yardimci.Montaj(k), "--out", cikti, "--tur", "parca",
                "--sutun", "Sıra, Görsel, Parça Adı, Konfigürasyon, Adet, Ağırlık, Tanim"));
            // The first three rows are the sheet's heading block, so data rows start at index 3.
            var satir = ErpRecete.XlsxOkuyucu.Read(Path.Combine(cikti, "MALZEME_LISTESI_ana.xlsx"));
            var veri = satir.Skip(3).Select(r => r[2] + "|" + r[3] + "|" + r[4] + "|" + r[6]).ToList();
            // Rows are sorted before comparing, so only the content is checked and not the order
            // the list is written in. kapak appears twice because each configuration gets its own
            // line.
            Assert.Equal(new[] { "kapak|Uzun|1|Uzun kapak", "kapak|Varsayılan|2|Kapak", "vida|Varsayılan|7|M8 vida" }, veri.OrderBy(x => x));
            // This is the weight cell of the first data row, compared to three decimals.
            Assert.Equal(0.942, (double)satir[3][5], 3);
            Assert.True(File.Exists(Path.Combine(cikti, "gorseller", "vida.png")));
            // The total is 1 + 2 + 7 = 10, the sum of the three quantity cells checked above.
            Assert.Contains("toplam 10 adet", ozet);
        }

        [Fact]
        public void Malzeme_listesi_girintili_agac_alt_montaji_seviyesiyle_yazar()
        {
            string k = Yardimci.Klasor(), cikti = Path.Combine(k, "cikti");
            string ozet;
            // With --tur agac the requested columns land at Parça Adı 0, Adet 1 and Seviye 2.
            Assert.Equal(0, Yardimci.Calistir("malzeme", out ozet, Yardimci.Montaj(k), "--out", cikti, "--tur", "agac", "--sutun", "Parça Adı, Adet, Seviye"));
            var veri = ErpRecete.XlsxOkuyucu.Read(Path.Combine(cikti, "MALZEME_LISTESI_ana.xlsx")).Skip(3).Select(r => r[0] + "|" + r[1] + "|" + r[2]);
            // This list keeps tree order instead of being sorted. alt's children follow it,
            // indented by four spaces and at level 2. Their quantities are per single alt (1
            // kapak, 3 vida), unlike the flat list, where vida totals 7.
            Assert.Equal(new[] { "alt|2|1", "    kapak|1|2", "    vida|3|2", "kapak|1|1", "vida|1|1" }, veri);
        }

        [Fact]
        public void Ozel_ozellik_eksikleri_baglantisi_yeni_dosyaya_donmus_ekler_salt_okunuru_atlar()
        {
            // s holds the templates and the drafting standard; k holds the documents to update.
            string s = Yardimci.Klasor(), k = Yardimci.Klasor();
            // The part template carries an empty Tanim, a linked Agirlik and a Varsayılan-only
            // Aciklama, and their links name the template file. The assertions expect those names
            // to be rewritten to the target file.
            Yardimci.Yaz(s, "Parça.PRTDOT", "konfig=Varsayılan\nozellik.Tanim=\nozellik.Agirlik=\"SW-Mass@Parça.PRTDOT\"\nozellik.Adet:3=1\n" +
                "ozellik[Varsayılan].Aciklama=\"Tanim@@Varsayılan@Parça.PRTDOT\"\n");
            Yardimci.Yaz(s, "Montaj.ASMDOT", "ozellik.Proje=P-100\n");
            Yardimci.Yaz(s, "Teknik Resim.DRWDOT", "ozellik.Cizen=DY\n");
            Yardimci.Yaz(s, "ISO-DEGISTIRILMIS.sldstd", "standart\n");
            // A1 has its own Tanim and two configurations. This covers both keeping an existing
            // value and copying a configuration-specific property onto Uzun.
            string parca = Yardimci.Yaz(k, "A1.sldprt", "konfig=Varsayılan\nkonfig=Uzun\nkutu=0 0 0 10 10 10\nozellik.Tanim=Kendi\n");
            string resim = Yardimci.Yaz(k, "A1.SLDDRW", "model=A1.sldprt\n");
            string kilitli = Yardimci.Yaz(k, "B1.sldprt", "kutu=0 0 0 1 1 1\n");
            // A read-only part must come out without the template's properties and be counted in
            // the summary.
            File.SetAttributes(kilitli, FileAttributes.ReadOnly);

            string ozet;
            Assert.Equal(0, Yardimci.Calistir("ozellik", out ozet, k, resim, "--sablon", s));   // klasör ve teknik resim
            string metin = File.ReadAllText(parca);
            Assert.Contains("ozellik.Tanim=Kendi", metin);
            Assert.Contains("ozellik.Agirlik=\"SW-Mass@A1.sldprt\"", metin);
            Assert.Contains("ozellik.Adet:3=1", metin);
            // Aciklama existed only for Varsayılan in the template, yet it is written for each
            // configuration of A1, with the configuration name in the link changed.
            Assert.Contains("ozellik[Uzun].Aciklama=\"Tanim@@Uzun@A1.sldprt\"", metin);
            Assert.Contains("ozellik[Varsayılan].Aciklama=\"Tanim@@Varsayılan@A1.sldprt\"", metin);
            // The drawing receives the standard file found in the template folder.
            Assert.Contains("standart=ISO-DEGISTIRILMIS.sldstd", File.ReadAllText(resim));
            Assert.DoesNotContain("Agirlik", File.ReadAllText(kilitli));
            Assert.Contains("Salt okunur, atlandı (önce kasadan alın): 1", ozet);

            // With --uzerine-yaz, the template's empty Tanim replaces the part's own value Kendi.
            Assert.Equal(0, Yardimci.Calistir("ozellik", out ozet, parca, "--sablon", s, "--uzerine-yaz"));
            Assert.Contains("ozellik.Tanim=\n", File.ReadAllText(parca));
        }

        [Fact]
        public void Donustur_her_bicimi_kendi_dosyasina_yazar_uymayani_atlar()
        {
            string k = Yardimci.Klasor(), cikti = Path.Combine(k, "cikti");
            string ana = Yardimci.Montaj(k);
            Yardimci.Yaz(k, "kapak.SLDDRW", "model=kapak.sldprt\n");
            string ozet;
            // --parcalar adds the components' own files and --resimler adds their drawings. Each
            // format is written only for the document types it fits.
            Assert.Equal(0, Yardimci.Calistir("donustur", out ozet, ana, "--out", cikti, "--format", "step,stl,pdf,png", "--parcalar", "--resimler"));
            // The drawing's image gets the _teknik_resim suffix, which keeps it apart from a
            // part's own image such as vida.png.
            foreach (string f in new[] { "ana.step", "alt.stl", "kapak.stl", "vida.step", "kapak.pdf", "kapak_teknik_resim.png", "vida.png" })
                Assert.True(File.Exists(Path.Combine(cikti, f)), f);
            // Four models get STL, while only the single drawing yields a PDF.
            Assert.Contains("STL      : 4", ozet);
            Assert.Contains("PDF      : 1", ozet);

            // A lone part asked only for PDF has nothing to produce, yet the run still exits 0 and
            // reports the skip.
            Assert.Equal(0, Yardimci.Calistir("donustur", out ozet, Path.Combine(k, "vida.sldprt"), "--out", cikti, "--format", "pdf"));
            Assert.Contains("1 dosya seçilen biçimlere uygun değil, atlandı", ozet);
        }
    }
}

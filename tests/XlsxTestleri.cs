/*
 * Tests that build workbooks with XlsxYazici and check them through ErpRecete.XlsxOkuyucu and the
 * raw zip entries. The first test covers text escaping, numbers, column letters, frozen panes, row
 * height and images on two sheets. The second test checks that Kaydet saves under the next free
 * numbered name when the target path cannot be written.
 */
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Dalsario.Islevler;
using Xunit;

namespace Dalsario.Tests
{
    public class XlsxTestleri
    {
        static string Klasor()
        {
            // A GUID in the folder name keeps each test in its own folder.
            string k = Path.Combine(Path.GetTempPath(), "xlsx_" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(k);
            return k;
        }

        [Fact]
        public void Yazilan_kitap_okuyucuyla_ayni_metin_ve_sayilarla_okunur_resimler_cizimde()
        {
            string k = Klasor();
            var x = new XlsxYazici();
            var s = x.Ekle("Liste");
            // The <, &, > and quote characters must survive the XML round trip unchanged.
            s.Yaz(0, 0, "Başlık <&> \"tırnak\"", 4);
            s.Yaz(2, 1, 12.5, 3);
            s.Yaz(2, 0, 7, 3);
            // Column index 27 is "AB": A–Z take 0–25, AA is 26 and AB is 27.
            s.Yaz(2, 27, "AB sütunu", 2);
            s.Satir(3, 1, new object[] { "a", 2.0 });
            s.BasligiDondur(2);
            using (var b = new Bitmap(40, 20)) s.Resim(2, 3, b, 20, 20);
            var ikinci = x.Ekle("İkinci/Sayfa");
            using (var b = new Bitmap(10, 10)) ikinci.Resim(0, 0, b, 10, 10);
            string yol = x.Kaydet(Path.Combine(k, "deneme.xlsx"));

            Assert.Equal(Path.Combine(k, "deneme.xlsx"), yol);
            var satirlar = ErpRecete.XlsxOkuyucu.Read(yol);
            Assert.Equal("Başlık <&> \"tırnak\"", satirlar[0][0]);
            // Empty row 1 is not returned, so sheet row 2 comes back as satirlar[1]. The integer 7
            // is read back as the double 7.0.
            Assert.Equal(new object[] { 7.0, 12.5 }, satirlar[1].Take(2).ToArray());
            Assert.Equal("AB sütunu", satirlar[1][27]);
            Assert.Equal(new object[] { "a", 2.0 }, satirlar[2]);
            using (var z = ZipFile.OpenRead(yol))
            {
                var adlar = z.Entries.Select(e => e.FullName).ToList();
                Assert.Contains("xl/media/image1.png", adlar);
                Assert.Contains("xl/media/image2.png", adlar);
                // Image and drawing numbers run across the whole workbook, so the second sheet's
                // image is image2 inside drawing2.
                string rels = new StreamReader(z.GetEntry("xl/drawings/_rels/drawing2.xml.rels").Open()).ReadToEnd();
                Assert.Contains("Target=\"../media/image2.png\"", rels);
                string sayfa = new StreamReader(z.GetEntry("xl/worksheets/sheet1.xml").Open()).ReadToEnd();
                Assert.Contains("state=\"frozen\"", sayfa);
                // Row index 2 is written as r="3" because xlsx rows are 1-based, and it carries a
                // custom height.
                Assert.Contains("<row r=\"3\" ht=\"13.5\" customHeight=\"1\">", sayfa);
            }
        }

        [Fact]
        public void Uzerine_yazilamayan_dosyanin_yanina_siradaki_adla_kaydeder()
        {
            string k = Klasor();
            // A directory at the target path makes the write fail. Because rapor_2 already exists,
            // the expected fallback is rapor_3.
            Directory.CreateDirectory(Path.Combine(k, "rapor.xlsx"));   // yazılamayan hedef
            File.WriteAllText(Path.Combine(k, "rapor_2.xlsx"), "dolu");
            var x = new XlsxYazici();
            x.Ekle("A").Yaz(0, 0, "x", 2);
            string yol = x.Kaydet(Path.Combine(k, "rapor.xlsx"));
            Assert.Equal(Path.Combine(k, "rapor_3.xlsx"), yol);
            Assert.Equal("x", ErpRecete.XlsxOkuyucu.Read(yol)[0][0]);
        }
    }
}

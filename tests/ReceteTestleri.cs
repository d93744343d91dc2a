/*
 * Tests the ERP recipe builder. Rows in its 51-column layout are built by R, written to JSON or
 * read from an assembly through a table template. The recete command, or Islem directly, then
 * turns them into recipe and stock-card spreadsheets. Veri copies the bundled veri folder into a
 * fresh folder, because a run rewrites the stock master file there and the second run must see the
 * cards the first one added.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using ErpRecete;
using Xunit;

namespace Dalsario.Tests
{
    public class ReceteTestleri
    {
        static string[] R(string oge, string kod, string ad, string adet, string grup = "", string op = "", string hk = "", string hn = "", string hb = "", string pdm = "")
        {
            // Every cell starts empty, and only the columns R sets are filled; the quantity goes
            // in the last one, at index 50.
            var x = Enumerable.Repeat("", 51).ToArray();
            x[0] = pdm; x[1] = oge; x[2] = kod; x[4] = ad; x[5] = grup; x[13] = op; x[43] = hk; x[44] = hn; x[45] = hb; x[50] = adet;
            return x;
        }

        /// <summary>
        /// Item numbers form the tree, so 1.1.1 sits under 1.1. YAN PANEL appears twice under 1,
        /// with quantities 2 and 1. Row 1.5 is flagged through the pdm column, and 1.2 has a PDM
        /// name.
        /// </summary>
        static readonly string[][] Bom =
        {
            R("1", "151.0042.00.R01", "KONVEYÖR ŞASE", "1", "YARI MAMUL", "KAYNAK"),
            R("1.1", "151.0043.00.R01", "YAN PANEL", "2", "YARI MAMUL", "BÜKÜM", "150.01.002", "DKP SAC 2X1000X2000", "4000"),
            R("1.1.1", "150.02.010", "PROFİL 40X40X2X6000 ST37", "1", "HAMMADDE", hb: "12000"),
            R("1.2", "151.9999", "PDM ÇİZİM PAKETİ", "1"),
            R("1.3", "151.0043.00.R01", "YAN PANEL", "1", "YARI MAMUL", "BÜKÜM", "150.01.002", "DKP SAC 2X1000X2000", "2000"),
            R("1.4", "150.09.001", "CIVATA M8X30", "8", "HAMMADDE"),
            R("1.5", "151.0045.00.R01", "AYAK TABANI", "1", "YARI MAMUL", "KAYNAK", pdm: "1"),
            R("1.5.1", "150.01.003", "HRP SAC 5X100X100 S235", "1", "HAMMADDE"),
        };

        static string Veri()
        {
            string k = Yardimci.Klasor();
            foreach (string f in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "veri"))) File.Copy(f, Path.Combine(k, Path.GetFileName(f)));
            return k;
        }

        [Fact]
        public void Json_dan_recete_ve_stok_kartlari_yazilir_ikinci_calismada_kartlar_var_sayilir()
        {
            string veri = Veri(), k = Yardimci.Klasor();
            string json = Path.Combine(k, "konveyor_malzeme_listesi.json");
            // The JSON holds the rows under the key rows, the same shape that the --json-only run
            // writes.
            File.WriteAllText(json, new JavaScriptSerializer().Serialize(new Dictionary<string, object> { { "rows", Bom } }));
            string ozet;
            Assert.Equal(0, Yardimci.Calistir("recete", out ozet, "--from-json", json, "--out", k, "--veri", veri));
            Assert.True(File.Exists(Path.Combine(k, "konveyor", "RECETE_konveyor.xls")));
            Assert.True(File.Exists(Path.Combine(k, "konveyor", "STOK_KARTLARI.xls")));
            // Seven new cards: the rows' seven distinct codes plus the sheet material 150.01.002,
            // less the PDM-named 151.9999.
            Assert.Contains("Stok kartı  : 7 yeni | 0 zaten var", ozet);
            byte[] xls = File.ReadAllBytes(Path.Combine(k, "konveyor", "RECETE_konveyor.xls"));
            // These are the offsets where the four-byte pattern occurs. The list is indexed as the
            // file's XF records, so xf[16] is the seventeenth match.
            var xf = Enumerable.Range(0, xls.Length - 4).Where(i => xls[i] == 0xE0 && xls[i + 1] == 0 && xls[i + 2] == 0x14 && xls[i + 3] == 0).ToList();
            Assert.Equal(0x12, xls[xf[16] + 10]);                                               // koyu başlık (XF 16) ortalı
            var kutuk = (object[])new JavaScriptSerializer().DeserializeObject(File.ReadAllText(Path.Combine(veri, "stok_master.json")));
            // The master list keeps first-appearance order, with the sheet material right after
            // the panel that uses it. The PDM-flagged 151.0045.00.R01 still gets a card even
            // though it stays out of the recipe.
            Assert.Equal(new[] { "151.0042.00.R01", "151.0043.00.R01", "150.01.002", "150.02.010", "150.09.001", "151.0045.00.R01", "150.01.003" },
                kutuk.Select(r => (string)((object[])r)[0]));
            Assert.Equal(0, Yardimci.Calistir("recete", out ozet, "--from-json", json, "--out", k, "--veri", veri));
            // The second run finds all seven codes in the master file written by the first run.
            Assert.Contains("Stok kartı  : 0 yeni | 7 zaten var", ozet);
        }

        [Fact]
        public void Islem_kurallari_kod_pdm_birlestirme_hammadde_miktari_ve_not()
        {
            Func<string[][], Islem> calistir = bom =>
            {
                // The rules come from the bundled kurallar.json, and Aaro is given an empty
                // dictionary before Run.
                var i = new Islem(Kurallar.Load(Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "veri"), "kurallar.json"))) { Aaro = new Dictionary<string, string[]>() };
                // Each string row becomes a 51-cell object row through Py.Cell. The second
                // argument is true only for column 1, the item number.
                i.Run(bom.Select(r => { var o = new object[51]; for (int j = 0; j < r.Length; j++) o[j] = Py.Cell(r[j], j == 1); return o; }).ToList());
                return i;
            };
            var islem = calistir(Bom);
            var satir = islem.RecipeData.Select(s => s.V).ToList();
            // The asserted code is the tail of the root row's code, 151.0042.00.R01.
            Assert.Equal("42.R01", islem.Sonuc.ReceteKodu);
            Assert.DoesNotContain(satir, v => (string)v[3] == "151.9999");                       // PDM adlı satır
            Assert.DoesNotContain(satir, v => (string)v[3] == "151.0045.00.R01");                // PDM satırı ağaca girmez
            // Item 1.5.1 would sit at level 3 under the PDM row; with that row dropped, it moves
            // up to level 2.
            Assert.Equal(2.0, satir.Single(v => (string)v[3] == "150.01.003")[2]);              // çocuğu bir üst seviyeye
            Assert.Equal(3.0, satir.Single(v => (string)v[3] == "151.0043.00.R01")[5]);         // aynı üstte birleşti: 2 + 1
            Assert.Equal(3.0, satir.Single(v => (string)v[3] == "150.01.002")[5]);              // 4000/2000 + 2000/2000
            Assert.Equal(2.0, satir.Single(v => (string)v[3] == "150.02.010")[5]);              // sütun 45: 12000 / 6000
            Assert.Equal("DEPODAN", satir.Single(v => (string)v[3] == "150.02.010")[7]);
            Assert.Contains("UYARI: Muhasebe kırılımı bilinmiyor: 150.09.001 → DİĞER HAMMADDELER yazıldı", islem.Sonuc.Notlar);
            Assert.Equal("HAMMADDE - SAC", islem.StockData.Single(s => s.Code == "150.01.002").V[16]);
            Assert.Equal("PROFİL", islem.StockData.Single(s => s.Code == "150.02.010").V[18]);    // Malzeme Grubu, Kod2 ile aynı yazım
            // Two rows with the same code under one parent, with quantities written as
            // comma-decimal text.
            var yazili = calistir(new[] { Bom[0], R("1.1", "150.09.001", "CIVATA M8X30", "1,5", "HAMMADDE"), R("1.2", "150.09.001", "CIVATA M8X30", "2,5", "HAMMADDE") });
            // 1,5 + 2,5 = 4.
            Assert.Equal(4.0, yazili.RecipeData.Single(s => s.Code == "150.09.001").V[5]);     // yazı olarak sayılar toplanır
        }

        [Fact]
        public void Montajdan_tablo_sablonuyla_okunur_json_only_geri_okunur()
        {
            string veri = Veri(), k = Yardimci.Klasor();
            // Fifty template columns; only 0, 1, 3, 12 and 49 are named, and the rest are blank S
            // columns. The rows read back are shifted by one: template column 0 lands at row index
            // 1, column 3 at 4, and column 49 at 50.
            string sablon = Yardimci.Yaz(k, "recete.sldbomtbt", string.Concat(Enumerable.Range(0, 50).Select(i =>
                "sutun=" + (i == 0 ? "Öğe No|202" : i == 1 ? "Stok Kodu|0|Stok_Kodu" : i == 3 ? "Tanım|0|Tanim" : i == 12 ? "Operasyon|0|Operasyon" : i == 49 ? "Adet|203" : "S" + i + "|0|") + "\n")));
            Yardimci.Yaz(k, "vida.sldprt", "silindir=0 0 0 0 0 1 8 30\nozellik.Stok_Kodu=150.09.001\nozellik.Tanim=VIDA\n");
            // panel holds two vida; ana holds two panel and one vida.
            Yardimci.Yaz(k, "panel.sldasm", "ozellik.Stok_Kodu=151.0043.00.R01\nozellik.Operasyon=BÜKÜM\nbilesen=vida.sldprt\nbilesen=vida.sldprt\n");
            string ana = Yardimci.Yaz(k, "ana.sldasm", "ozellik.Stok_Kodu=151.0042.00.R01\nozellik.Operasyon=KAYNAK\nbilesen=panel.sldasm\nbilesen=panel.sldasm\nbilesen=vida.sldprt\n");
            string ozet;
            // --json-only stops after writing the rows file.
            Assert.Equal(0, Yardimci.Calistir("recete", out ozet, ana, "--template", sablon, "--veri", veri, "--out", k, "--json-only"));
            var d = (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(File.ReadAllText(Path.Combine(k, "ana", "ana_malzeme_listesi.json")));
            // The two panel instances merge into row 1.1 with quantity 2. vida under a panel stays
            // at 2, counted per panel, and the top-level vida is 1.
            Assert.Equal(new[] { "1|151.0042.00.R01|1", "1.1|151.0043.00.R01|2", "1.1.1|150.09.001|2", "1.2|150.09.001|1" },
                ((object[])d["rows"]).Select(r => (object[])r).Select(r => r[1] + "|" + r[2] + "|" + r[50]));
            Assert.Equal(0, Yardimci.Calistir("recete", out ozet, "--from-json", Path.Combine(k, "ana", "ana_malzeme_listesi.json"), "--out", k, "--veri", veri));
            // Three distinct codes, all new to the copied master file.
            Assert.Contains("Stok kartı  : 3 yeni", ozet);
        }
    }
}

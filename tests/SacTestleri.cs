/*
 * Tests that write part and assembly files into a new temp folder, run the sac, saclistesi,
 * nesting and profil commands through Yardimci.Calistir, and check the exit code, the summary text
 * and the files produced. Output DXFs are read back with DxfCizim.Oku and workbooks with
 * ErpRecete.XlsxOkuyucu.Read. Parcalar writes the shared parts and returns the montaj path: sac
 * and profil take a folder, while saclistesi and nesting take that assembly. Kutular turns a
 * nesting DXF back into one bounding box per piece, and the last test calls Profil.Diz directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalsario.Cekirdek;
using Dalsario.Islevler;
using Xunit;

namespace Dalsario.Tests
{
    public class SacTestleri
    {
        /// <summary>Delikli sac, deliksiz (L) sac, düz plaka, adı kalınlığı tutmayan plaka, ne sac ne plaka blok, plakaya sığmayan sac.</summary>
        static string Parcalar(string k)
        {
            // Each part's kutu and delik lines become its DXF geometry, so the kapak's 300 × 200
            // extents and its two delik lines are what the first test reads back.
            Yardimci.Yaz(k, "kapak.sldprt", "malzeme=S235JR\nsac=2 2 0.44\nkutu=0 0 0 300 200 2\ndelik=50 50 10\ndelik=250 50 10\n");
            Yardimci.Yaz(k, "kapak.SLDDRW", "model=kapak.sldprt\n");
            Yardimci.Yaz(k, "braket.sldprt", "malzeme=S235JR\nsac=2 2 0.44\nkutu=0 0 0 120 2 80\nkutu=0 0 0 2 60 80\n");
            Yardimci.Yaz(k, "plaka.sldprt", "malzeme=S235JR\nkutu=0 0 0 400 250 10\n");
            Yardimci.Yaz(k, "taban (5 MM).sldprt", "malzeme=S235JR\nkutu=0 0 0 200 150 4\n");
            Yardimci.Yaz(k, "blok.sldprt", "malzeme=S235JR\nkutu=0 0 0 100 100 80\n");
            Yardimci.Yaz(k, "buyuk.sldprt", "malzeme=S235JR\nsac=2 2 0.44\nkutu=0 0 0 3500 200 2\n");
            // The montaj repeats components: kapak appears twice and braket three times, which
            // gives the counts of 2 and 3 in the sheet list.
            return Yardimci.Yaz(k, "montaj.sldasm", "bilesen=kapak.sldprt\nbilesen=kapak.sldprt\nbilesen=braket.sldprt\nbilesen=braket.sldprt\nbilesen=braket.sldprt\n" +
                "bilesen=plaka.sldprt\nbilesen=taban (5 MM).sldprt\nbilesen=blok.sldprt\nbilesen=buyuk.sldprt\n");
        }

        [Fact]
        public void Sac_her_parcaya_cizim_plakaya_en_buyuk_yuz_resmi_olana_pdf()
        {
            string k = Yardimci.Klasor(), c = Path.Combine(k, "cikti");
            Parcalar(k);
            string ozet;
            Assert.Equal(0, Yardimci.Calistir("sac", out ozet, k, "--out", c, "--dxf"));
            // Six DXFs in total, split evenly between flat patterns and flat plates.
            Assert.Contains("DXF           : 6 (3 sac açınımı, 3 düz plaka)", ozet);
            // The name claims 5 mm, but the model's thinnest direction is 4 mm, and the summary
            // reports that 4 mm was used.
            Assert.Contains("taban (5 MM) (adındaki kalınlık (5 mm) modelde yok, en ince yön (4 mm) alındı)", ozet);
            Assert.True(File.Exists(Path.Combine(c, "kapak.pdf")));
            var kapak = DxfCizim.Oku(Path.Combine(c, "kapak.dxf"));
            Assert.Equal(new[] { 300.0, 200 }, new[] { kapak.En, kapak.Boy });
            // One 'C' entity for each of the kapak's two delik lines.
            Assert.Equal(2, kapak.Ogeler.Count(o => o.Tur == 'C'));
            var plaka = DxfCizim.Oku(Path.Combine(c, "plaka.dxf"));   // en büyük yüz: 400 × 250
            // Rounded area 400 × 250 = 100000 shows that the plate was drawn on its largest face.
            Assert.Equal(400 * 250, Math.Round(plaka.En * plaka.Boy));

            // --limit 2 stops after two parts and --no-pdf drops the PDFs, so the folder holds
            // exactly two files.
            Assert.Equal(0, Yardimci.Calistir("sac", out ozet, k, "--out", Path.Combine(k, "iki"), "--limit", "2", "--no-pdf"));
            Assert.Contains("İşlenen parça : 2 (klasörde 6)", ozet);
            Assert.Equal(2, Directory.GetFiles(Path.Combine(k, "iki")).Length);
        }

        [Fact]
        public void Sac_listesi_sac_ve_plakalari_acinim_olcusuyle_ve_ozetle_yazar()
        {
            string k = Yardimci.Klasor(), c = Path.Combine(k, "cikti");
            string ozet;
            Assert.Equal(0, Yardimci.Calistir("saclistesi", out ozet, Parcalar(k), "--out", c, "--gorselsiz"));
            var s = ErpRecete.XlsxOkuyucu.Read(Path.Combine(c, "SAC_LISTESI_montaj.xlsx"));
            // The first three rows are skipped and only data rows are kept, meaning more than
            // eight cells with a number in the first. The joined columns are name, type,
            // thickness, the two sizes and the count, e.g. braket|Sac|2|120|80|3.
            var satir = s.Skip(3).Where(r => r.Length > 8 && r[0] is double).Select(r => r[2] + "|" + r[3] + "|" + r[5] + "|" + r[6] + "|" + r[7] + "|" + r[8]).ToList();
            Assert.Equal(new[] { "braket|Sac|2|120|80|3", "buyuk|Sac|2|3500|200|1", "kapak|Sac|2|300|200|2", "plaka|Plaka|10|400|250|1" }, satir);
        }

        /// <summary>Yerleşim DXF'indeki her parçanın çerçevesi: birbirine bağlı çizgilerin sınır kutuları.</summary>
        static List<double[]> Kutular(DxfCizim d)
        {
            // Only 'L' entities count, so hole circles add no boxes. Lines whose endpoints,
            // rounded to 3 decimals, match are unioned into one piece.
            var cizgi = d.Ogeler.Where(o => o.Tur == 'L').ToList();
            var grup = Enumerable.Range(0, cizgi.Count).ToArray();
            // Union-find root lookup with path compression: each visited entry is rewritten to
            // point straight at the root.
            Func<int, int> kok = null; kok = i => grup[i] == i ? i : (grup[i] = kok(grup[i]));
            Func<DxfOge, string[]> uc = o => new[] { Math.Round(o.X1, 3) + "," + Math.Round(o.Y1, 3), Math.Round(o.X2, 3) + "," + Math.Round(o.Y2, 3) };
            for (int i = 0; i < cizgi.Count; i++)
                for (int j = 0; j < i; j++)
                    if (uc(cizgi[i]).Intersect(uc(cizgi[j])).Any()) grup[kok(i)] = kok(j);
            // Each group yields [minX, minY, maxX, maxY] over all its line endpoints.
            return cizgi.Select((o, i) => new { o, g = kok(i) }).GroupBy(x => x.g).Select(g => new[] {
                g.Min(x => Math.Min(x.o.X1, x.o.X2)), g.Min(x => Math.Min(x.o.Y1, x.o.Y2)), g.Max(x => Math.Max(x.o.X1, x.o.X2)), g.Max(x => Math.Max(x.o.Y1, x.o.Y2)) }).ToList();
        }

        [Fact]
        public void Nesting_parcalari_kenar_payinin_icine_cakismadan_yerlestirir_sigmayani_bildirir()
        {
            string k = Yardimci.Klasor(), c = Path.Combine(k, "cikti");
            string ozet;
            // The plate is 1000 × 500 with a 10 mm gap and a 15 mm edge. The 21 pieces are 3 × 7,
            // the seven saclistesi rows for one montaj. The 3 unplaced pieces are buyuk, whose
            // 3500 mm length the summary names as not fitting.
            Assert.Equal(0, Yardimci.Calistir("nesting", out ozet, Parcalar(k), "--out", c, "--plaka-boy", "1000", "--plaka-en", "500", "--bosluk", "10", "--kenar", "15", "--takim", "3"));
            Assert.Contains("Yerleşen parça : 18 / 21 adet", ozet);
            Assert.Contains("buyuk (3500 × 200 mm)", ozet);
            int parca = 0;
            foreach (string f in Directory.GetFiles(c, "NEST_*.dxf"))
            {
                var d = DxfCizim.Oku(f);
                Assert.Contains(d.Ogeler, o => o.Katman == "PLAKA");
                var kutu = Kutular(d);
                parca += kutu.Count;
                // Every box must stay inside the edge margin: x, y ≥ 15, maxX ≤ 1000 − 15 = 985
                // and maxY ≤ 500 − 15 = 485, with 1e-6 tolerance.
                foreach (var b in kutu) Assert.True(b[0] >= 15 - 1e-6 && b[1] >= 15 - 1e-6 && b[2] <= 985 + 1e-6 && b[3] <= 485 + 1e-6, f);
                // Any two boxes must be at least the 10 mm gap apart along x or along y.
                for (int i = 0; i < kutu.Count; i++)
                    for (int j = 0; j < i; j++)
                        Assert.True(kutu[i][2] + 10 <= kutu[j][0] + 1e-6 || kutu[j][2] + 10 <= kutu[i][0] + 1e-6 ||
                                    kutu[i][3] + 10 <= kutu[j][1] + 1e-6 || kutu[j][3] + 10 <= kutu[i][1] + 1e-6, f);
            }
            // Summed over all NEST sheets, the outline count equals the 18 placed pieces, so each
            // piece is drawn exactly once.
            Assert.Equal(18, parca);
            Assert.True(File.Exists(Path.Combine(c, "NESTING_montaj.xlsx")));
        }

        [Fact]
        public void Profil_kesitleri_addan_ya_da_olcerek_boylari_ve_optimizasyonu_verir()
        {
            string k = Yardimci.Klasor(), c = Path.Combine(k, "cikti");
            // This section comes from the file name; the iskelet members, with no size in their
            // name, are measured from their boxes.
            Yardimci.Yaz(k, "KUTU PROFİL 40x40x2.sldprt", "kutu=0 0 0 1250 40 40\n");
            Yardimci.Yaz(k, "BORU 2 ADET.sldprt", "silindir=0 0 0 1 0 0 60.3 54.3 2400\n");
            Yardimci.Yaz(k, "iskelet.sldprt", "unsur=WeldMemberFeat\nkutu=0 0 0 1800 40 40\nkutu=0 0 0 40 900 30\n");
            string ozet;
            Assert.Equal(0, Yardimci.Calistir("profil", out ozet, k, "--out", c));
            var s = ErpRecete.XlsxOkuyucu.Read(Path.Combine(c, "PROFIL_KESIM_LISTESI_" + Path.GetFileName(k) + ".xlsx"));
            var satir = s.Skip(3).Where(r => r.Length > 4 && r[0] is double).Select(r => r[1] + "|" + r[3] + "|" + r[4]).OrderBy(x => x).ToList();
            Assert.Equal(new[] { "40x30|900|1", "40x40|1800|1", "40x40x2|1250|1", "Ø60,3|2400|2" }, satir);

            // Result of 4: each distinct section (40x30, 40x40, 40x40x2, Ø60,3) needs one 6000 mm
            // bar, and both 2400 pipes fit in one bar.
            Assert.Equal(0, Yardimci.Calistir("profil", out ozet, k, "--out", c, "--optimize", "--boy", "6000", "--testere", "3", "--uc", "0"));
            Assert.Contains("Gereken    : 4 boy (6000 mm)", ozet);
        }

        [Fact]
        public void Diz_her_parcayi_bir_kez_yerlestirir_sigmayani_ayirir()
        {
            var sigmayan = new List<double>();
            var p = new List<double> { 2000, 2000, 1500, 1000, 500, 7000 };
            // The 7000 piece is longer than the 6000 bar, so it is set aside in sigmayan instead
            // of being placed.
            var cubuk = Profil.Diz(p, 6000, 3, 10, sigmayan);
            Assert.Equal(new[] { 7000.0 }, sigmayan);
            Assert.Equal(new[] { 500.0, 1000, 1500, 2000, 2000 }, cubuk.SelectMany(c => Enumerable.Repeat(c.Kesim, c.Tekrar).SelectMany(x => x)).OrderBy(x => x));
            Assert.Equal(2, cubuk.Sum(c => c.Tekrar));
            // Each bar's cuts plus kerfs must fit within 6000 − 2 × 10, and the + 3 allows one
            // kerf fewer than cuts.
            foreach (var c in cubuk) Assert.True(c.Kesim.Sum(x => x + 3) <= 6000 - 20 + 3 + 1e-9);
        }
    }
}

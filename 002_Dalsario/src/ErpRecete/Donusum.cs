/*
 * Turns parsed bill-of-materials rows into a stock-card sheet and a recipe sheet, using rules,
 * header templates, a persistent stock master file and the newest ERP export found under the data
 * folder. Calistir loads all inputs, hands the padded rows to Islem.Run, then merges the engine's
 * stock rows into the master list, skipping codes already known from the ERP or the master. The
 * merged list is written both to the stock .xls and back to stok_master.json, so codes added in
 * one run are skipped in later runs. The remaining methods load JSON and .xlsx inputs and lay out
 * the two .xls sheets with a shared palette and row colouring.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ErpRecete
{
    // BOM satırlarından stok + reçete çıktısı üretir.
    internal static class Donusum
    {
        public static DonusumSonucu Calistir(List<string[]> bomRows, string veriDir, string outDir, string stem)
        {
            Kurallar kr = Kurallar.Load(Path.Combine(veriDir, "kurallar.json"));
            object[][] stockTpl = LoadTemplate(Path.Combine(veriDir, "sablon_stok.json"));
            object[][] recipeTpl = LoadTemplate(Path.Combine(veriDir, "sablon_recete.json"));

            Islem engine = new Islem(kr);
            DonusumSonucu res = engine.Sonuc;

            string erpName;
            // The ERP table is assigned to the engine before Run and is read again below for the
            // skip set and accounting codes; erpName stays null when no export file exists.
            engine.Aaro = LoadAaro(Path.Combine(veriDir, "erp_export"), out erpName, res.Notlar);
            res.ErpListesi = erpName;

            // Kalıcı kütük: önceki çalıştırmalarda toplanan stok tabanı.
            string masterPath = Path.Combine(veriDir, "stok_master.json");
            List<Satir> master = LoadMaster(masterPath);

            List<object[]> bom = new List<object[]>();
            foreach (string[] f in bomRows)
            {
                // Each row is padded to at least 51 cells, so a short input row still has null
                // cells at the higher indexes.
                object[] o = new object[Math.Max(51, f.Length)];
                for (int j = 0; j < f.Length; j++) o[j] = Py.Cell(f[j], j == 1);
                bom.Add(o);
            }
            // Only the list of input rows is checked here, so this throws before any output file
            // or master update is written.
            if (bom.Count == 0) throw new Exception("Malzeme listesi boş.");

            engine.Run(bom);

            // ERP'de ya da kütükte zaten bulunan stok bir daha yazılmaz.
            HashSet<string> exist = new HashSet<string>(engine.Aaro.Keys, StringComparer.Ordinal);
            foreach (Satir s in master) exist.Add(s.Code);

            List<Satir> uretim = new List<Satir>(master);
            HashSet<string> added = new HashSet<string>(StringComparer.Ordinal);
            foreach (Satir s in engine.StockData)
            {
                // Codes are compared ordinally, so case or spacing differences count as new codes;
                // for example, engine stock codes A, B, A with A in the ERP give Eklenen 1 and
                // Atlanan 2.
                if (exist.Contains(s.Code) || added.Contains(s.Code)) { res.Atlanan++; continue; }
                uretim.Add(s);
                added.Add(s.Code);
                res.Eklenen++;
            }

            // Muhasebe kodu: ERP eşleşmesi > kurallar
            string[] aar;
            // The loop covers the master rows only; uretim holds the same row data, so values set
            // here appear in the stock sheet and in the saved master.
            foreach (Satir s in master)
            {
                // An ERP value in the sixth mapped field (source column 16) wins; otherwise the
                // engine's rule lookup is used, and a null from it leaves cells 16 and 17
                // untouched.
                string v = engine.Aaro.TryGetValue(s.Code, out aar) && !String.IsNullOrEmpty(aar[5])
                    ? aar[5] : engine.MuhasebeKodu(s.Code);
                if (v != null) { s.V[16] = v; s.V[17] = v; }
            }

            Directory.CreateDirectory(outDir);
            res.StokPath = Path.Combine(outDir, "STOK_KARTLARI.xls");
            res.RecetePath = Path.Combine(outDir, "RECETE_" + stem + ".xls");
            BuildStock(uretim, stockTpl).Save(res.StokPath);
            BuildRecipe(engine.RecipeData, recipeTpl).Save(res.RecetePath);
            // The master is saved after both sheets are written, so an exception while saving a
            // sheet leaves the previous master unchanged.
            SaveMaster(masterPath, uretim);
            res.ReceteSatir = engine.RecipeData.Count;
            return res;
        }

        // ------------------------------------------------------------------ //
        // Başlık şablonu: sablon_stok.json / sablon_recete.json.

        private static object[][] LoadTemplate(string path)
        {
            if (!File.Exists(path)) throw new Exception("Şablon başlık dosyası bulunamadı: " + path);
            List<object[]> rows = new List<object[]>();
            // Every JSON row becomes one template row of converted cells; its length is kept as
            // read, and WriteInstr treats missing cells as empty.
            foreach (object[] jrow in Json.Arr(Json.Read(path)))
            {
                object[] o = new object[jrow.Length];
                for (int j = 0; j < jrow.Length; j++) o[j] = Json.Cell(jrow[j]);
                rows.Add(o);
            }
            return rows.ToArray();
        }

        // ------------------------------------------------------------------ //
        // Stok kütüğü: stok_master.json.

        private static List<Satir> LoadMaster(string path)
        {
            List<Satir> master = new List<Satir>();
            if (!File.Exists(path)) return master;
            foreach (object[] jrow in Json.Arr(Json.Read(path)))
            {
                // Rows are cut or padded to exactly 47 cells, matching the 47 columns laid out by
                // BuildStock.
                object[] r = new object[47];
                for (int j = 0; j < 47 && j < jrow.Length; j++) r[j] = Json.Cell(jrow[j]);
                // Rows with a null or blank code are dropped; the trimmed code becomes the row's
                // key for duplicate checks.
                if (r[0] == null || Py.Str(r[0]).Trim().Length == 0) continue;
                master.Add(new Satir(Py.Str(r[0]).Trim(), r));
            }
            return master;
        }

        private static void SaveMaster(string path, List<Satir> rows)
        {
            List<object[]> arr = new List<object[]>();
            foreach (Satir s in rows) arr.Add(s.V);
            // The data goes to a .tmp file first and replaces the old file only after Json.Write
            // returns, so a failed write leaves the previous master in place.
            string tmp = path + ".tmp";
            Json.Write(tmp, arr);
            if (File.Exists(path)) File.Delete(path);
            File.Move(tmp, path);
        }

        // ------------------------------------------------------------------ //
        // ERP eşleme tablosu: erp_export klasöründeki son .xlsx dosyasından kod → alanlar.
        // Kod 0. sütunda; alınan sütunlar: 18, 19, 20, 21, 2, 16.

        private static Dictionary<string, string[]> LoadAaro(string dir, out string name, List<string> notes)
        {
            Dictionary<string, string[]> d = new Dictionary<string, string[]>(StringComparer.Ordinal);
            name = null;
            if (!Directory.Exists(dir)) return d;
            List<string> files = new List<string>(Directory.GetFiles(dir, "*.xlsx"));
            // Files whose names begin with "~$" are Excel lock files and are not exports.
            files.RemoveAll(delegate(string f) { return Path.GetFileName(f).StartsWith("~$"); });
            if (files.Count == 0) return d;
            // With ordinal sorting the last name wins, so names such as export_2.xlsx and
            // export_10.xlsx sort with 10 before 2.
            files.Sort(StringComparer.Ordinal);
            string f1 = files[files.Count - 1];       // ada göre en son dosya
            name = Path.GetFileName(f1);
            List<object[]> rows;
            try { rows = XlsxOkuyucu.Read(f1); }
            catch (Exception ex)
            {
                notes.Add("UYARI: ERP stok listesi okunamadı: " + ex.Message);
                return d;
            }
            int[] src = { 18, 19, 20, 21, 2, 16 };
            // Row 0 is skipped as the header. A later row with the same code overwrites the
            // earlier one.
            for (int i = 1; i < rows.Count; i++)
            {
                object[] r = rows[i];
                if (r.Length == 0 || r[0] == null) continue;
                string code = Py.Str(r[0]).Trim();
                if (code.Length == 0 || code == "nan") continue;
                string[] v = new string[6];
                for (int j = 0; j < 6; j++)
                {
                    object c = src[j] < r.Length ? r[src[j]] : null;
                    if (c == null) continue;
                    string s = Py.Str(c).Trim();
                    // Blank cells and the text "nan" are stored as null, so callers test with
                    // String.IsNullOrEmpty; for example, a row whose column 16 reads "nan" gets
                    // v[5] null and falls back to the rules.
                    v[j] = (s.Length == 0 || s == "nan") ? null : s;
                }
                d[code] = v;
            }
            return d;
        }

        // ------------------------------------------------------------------ //
        // Dışa aktarım (.xls).

        // index,r,g,b
        private static void Palette(XlsYazici x)
        {
            int[][] defs = {
                new[]{25, 28, 58, 94},      // başlık zemini
                new[]{26, 238, 242, 247},
                new[]{27, 204, 228, 255},   // 151 çift satır
                new[]{28, 221, 238, 255},
                new[]{29, 194, 238, 224},   // 150 çift satır
                new[]{30, 214, 245, 236},
                new[]{31, 255, 243, 205},   // depodan
                new[]{32, 242, 242, 242},   // diğer çift satır
                new[]{33, 250, 250, 250},
                new[]{34, 255, 255, 255},
                new[]{35, 136, 153, 170},
                new[]{36, 10, 61, 107},
                new[]{37, 10, 92, 58},
                new[]{38, 125, 90, 0},
                new[]{39, 51, 51, 51},
            };
            // Each entry is an index followed by red, green and blue, and the indexes 25 to 39 are
            // the ones RowStyle and WriteInstr use as colours.
            foreach (int[] d in defs) x.SetColour(d[0], d[1], d[2], d[3]);
        }

        private static void RowStyle(string code, int rowIdx, bool depodan, out int bg, out int fg)
        {
            // Data rows count from 0, so the first data row is even and takes the first shade of
            // each pair.
            bool alt = (rowIdx % 2) == 0;
            string c = code ?? "";
            // A DEPODAN row takes the fixed yellow style whatever its code, because this check
            // runs before the prefix checks. For example, code "1510023" at index 0 gives bg 27
            // and fg 36, and at index 1 gives bg 28.
            if (depodan) { bg = 31; fg = 38; return; }
            if (c.StartsWith("151", StringComparison.Ordinal)) { bg = alt ? 27 : 28; fg = 36; return; }
            if (c.StartsWith("150", StringComparison.Ordinal)) { bg = alt ? 29 : 30; fg = 37; return; }
            bg = alt ? 32 : 33; fg = 39;
        }

        // Şablonun ilk 5 satırı: 0–3 açıklama, 4 başlık (koyu).
        private static void WriteInstr(XlsYazici x, object[][] tpl, int colCount)
        {
            int head = x.Stil(25, 34, true, true, 9, false);
            int body = x.Stil(26, 35, false, false, 8, true);
            for (int i = 0; i < 5; i++)
            {
                // Heights are in twentieths of a point, so the four note rows are 14 points and
                // the header row is 18 points.
                x.SetRowHeight(i, (i < 4 ? 14 : 18) * 20);
                for (int c = 0; c < colCount; c++)
                {
                    // A template shorter than five rows or narrower than colCount still fills the
                    // whole block, writing null cells.
                    object v = i < tpl.Length && c < tpl[i].Length ? tpl[i][c] : null;
                    x.Write(i, c, v, i == 4 ? head : body);
                }
            }
        }

        private static XlsYazici BuildStock(List<Satir> rows, object[][] tpl)
        {
            XlsYazici x = new XlsYazici("STOK");
            Palette(x);
            int[] w = { 24, 48, 7, 8, 8, 8, 11, 11, 9, 9, 8, 8, 8, 8, 9, 10, 24, 48, 16,
                        20, 20, 20, 12, 12, 12, 16, 12, 12, 12, 30 };
            // Widths are in 1/256 of a character; the 30 listed widths cover the first columns,
            // and columns 30 to 46 default to 12 characters.
            for (int c = 0; c < 47; c++) x.SetColWidth(c, (c < w.Length ? w[c] : 12) * 256);
            WriteInstr(x, tpl, 47);
            for (int i = 0; i < rows.Count; i++)
            {
                int bg, fg;
                RowStyle(rows[i].Code, i, false, out bg, out fg);
                int st = x.Stil(bg, fg, false, false, 9, false);
                // Data begins at sheet row 5, below the five template rows, and each data row is
                // 15 points high (300 twentieths).
                x.SetRowHeight(5 + i, 300);
                for (int c = 0; c < rows[i].V.Length; c++) x.Write(5 + i, c, rows[i].V[c], st);
            }
            return x;
        }

        private static XlsYazici BuildRecipe(List<Satir> rows, object[][] tpl)
        {
            XlsYazici x = new XlsYazici("RECETE");
            Palette(x);
            int[] w = { 16, 48, 6, 24, 40, 8, 10, 18, 18, 18, 18, 8, 8, 8, 10, 10, 8, 8 };
            for (int c = 0; c < w.Length; c++) x.SetColWidth(c, w[c] * 256);
            WriteInstr(x, tpl, 18);
            for (int i = 0; i < rows.Count; i++)
            {
                // The row counts as DEPODAN only when cell 7 holds exactly that string; any other
                // type or text falls back to colouring by code prefix.
                bool depodan = rows[i].V[7] as string == "DEPODAN";
                int bg, fg;
                RowStyle(rows[i].Code, i, depodan, out bg, out fg);
                int st = x.Stil(bg, fg, false, false, 9, false);
                x.SetRowHeight(5 + i, 300);
                for (int c = 0; c < rows[i].V.Length; c++) x.Write(5 + i, c, rows[i].V[c], st);
            }
            return x;
        }
    }
}

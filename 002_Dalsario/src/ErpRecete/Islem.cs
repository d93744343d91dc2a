/*
 * Converts a bill-of-materials sheet, given as rows of column-indexed objects, into two tables:
 * StockData holds one stock card per distinct code and RecipeData holds the recipe tree rows with
 * levels. Set Aaro before calling Run once, because stock cards read it. Run first scans every row
 * to pick the operation column and the recipe code, then takes row 0 as the main product and walks
 * the other rows. It rebuilds parent links from dot-counted levels and skips PDM rows. ProcessRow,
 * AddRecipe and AddStock share seenStock, recipeIndex and firstNode, so a code gets one stock
 * card, duplicates under one parent merge, and a repeated sub-product is expanded only where it
 * first appears.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ErpRecete
{
    /// <summary>ERP ve merkez hammadde ağacını DALSARIO Aktar şablonundaki iki sayfaya çevirir.</summary>
    internal class Islem
    {
        /// <summary>
        /// D captures one number with an optional comma or dot decimal, such as "12,5" or "40". X
        /// matches an x, X or × separator with any spaces around it, so D+X+D matches "60 x 3".
        /// </summary>
        private const string D = @"(\d+[,.]?\d*)";
        private const string X = @"\s*[Xx×]\s*";

        /// <summary>
        /// K supplies every lookup table used here: group code maps, the raw material code chain,
        /// VAT and accounting prefixes, and densities.
        /// </summary>
        private readonly Kurallar K;
        /// <summary>
        /// Maps a code to at least six strings: indices 0-3 are group codes, 4 is the column 2
        /// value and 5 is the accounting code. It is read without a null check, so it must be
        /// assigned before Run.
        /// </summary>
        public Dictionary<string, string[]> Aaro;
        public DonusumSonucu Sonuc = new DonusumSonucu();
        public List<Satir> StockData = new List<Satir>();
        public List<Satir> RecipeData = new List<Satir>();

        // StockData'daki kodlar
        private readonly HashSet<string> seenStock = new HashSet<string>(StringComparer.Ordinal);
        // aynı üst düğüm altında aynı koddan iki satır doğmasını önler;
        // {üst düğüm|kod} → RecipeData indisi
        private readonly Dictionary<string, int> recipeIndex = new Dictionary<string, int>(StringComparer.Ordinal);
        // Her kodun ağacın içinde İLK açıldığı düğüm. Aynı kod sonra yine açılırsa
        // HAMMADDE yazılmaz (alt ürünün alt üründe miktarıyla mükerrer hesap olmasın).
        private readonly Dictionary<string, int> firstNode = new Dictionary<string, int>(StringComparer.Ordinal);
        /// <summary>
        /// Each merge in AddRecipe adds one line here; Run appends these lines to the notes after a
        /// count line.
        /// </summary>
        private readonly List<string> mergeLog = new List<string>();

        // 151 ile başlayan satırların en az yarısında 40. sütun doluysa operasyon
        // 40. sütundan, değilse 13. sütundan okunur.
        private bool useCol40;
        /// <summary>
        /// Counts ProcessRow calls whose code already had a first node elsewhere in the tree.
        /// </summary>
        private int repeatCount = 0;
        /// <summary>
        /// Written into columns 0 and 1 of every recipe row, so Run sets both before the first
        /// MakeRecipeRow call.
        /// </summary>
        private string receteKodu;
        private string mainName;

        public Islem(Kurallar k) { K = k; }

        // ---------------- Python yardımcıları ----------------

        private static object G(object[] r, int i) { return i < r.Length ? r[i] : null; }
        /// <summary>
        /// Returns null when the column is missing or null, and otherwise the trimmed text, which
        /// may be empty.
        /// </summary>
        private static string S(object[] r, int i)
        {
            object v = G(r, i);
            return v == null ? null : Py.Str(v).Trim();
        }
        private static bool Starts(string s, string p)
        {
            return s != null && s.StartsWith(p, StringComparison.Ordinal);
        }

        // ================= Ana akış =================

        public void Run(List<object[]> rows)
        {
            // The first pass looks at all rows, including row 0, before any output is written.
            var dataRows = new List<object[]>();
            int rows151 = 0, op40Rows = 0;
            foreach (var r in rows)
            {
                // Only rows with a code in column 2 or 3 are searched for the recipe code.
                if (G(r, 2) != null || G(r, 3) != null) dataRows.Add(r);
                object bas = G(r, 2);
                if (bas != null && Starts(Py.Str(bas), "151"))
                {
                    rows151++;
                    if (G(r, 40) != null) op40Rows++;
                }
            }
            // Example: with four rows starting "151" and two of them filled in column 40, 2/4 =
            // 0.5 and column 40 is used. With no 151 rows the test stops before dividing, and
            // column 13 is used.
            useCol40 = rows151 > 0 && (double)op40Rows / rows151 >= 0.5;
            receteKodu = GetReceteKodu(dataRows);
            Sonuc.ReceteKodu = receteKodu;

            // Row 0 is always the main product, so an empty rows list throws here.
            object[] head = rows[0];
            string mkod = GetCode(head);
            mainName = S(head, 4) ?? "";
            string moper = GetOp(head);
            AddStock(head, mkod);
            // A missing quantity in column 50 defaults to 1.0. The same default is used for every
            // row.
            object mmikt = G(head, 50) ?? 1.0;

            // Parent -1 marks the root, so the main row's merge key cannot collide with any real
            // parent index.
            int mainId = AddRecipe(mkod, MakeRecipeRow(1, mkod, mainName, mmikt, moper, false), -1);

            // Columns 43/44 name the raw material that the row itself is cut from; it is added as
            // a level 2 child of the main row.
            string hkod = S(head, 43);
            string hname = S(head, 44) ?? "";
            if (!string.IsNullOrEmpty(hkod))
            {
                object hq = HammaddeMiktar(head, hname, mmikt);
                // The cloned row carries the raw material name, so its stock card is not named
                // after the product.
                AddStock(Fake(head, hname), hkod);
                AddRecipe(hkod, MakeRecipeRow(2, hkod, hname, hq, null, true), mainId);
            }

            // stack holds the levels of PDM rows that still enclose the current row. Each parents
            // entry is {pseudo level, recipe index, repeat flag}, starting with the main row at
            // level 1.
            var stack = new List<int>();
            var parents = new List<int[]> { new int[] { 1, mainId, 0 } };

            for (int i = 1; i < rows.Count; i++)
            {
                object[] row = rows[i];
                string code = GetCode(row);
                if (string.IsNullOrEmpty(code)) continue;
                int level = GetLevel(G(row, 1));
                while (stack.Count > 0 && level <= stack[stack.Count - 1]) stack.RemoveAt(stack.Count - 1);
                // PDM rows are removed from the hierarchy by lowering the level once per enclosing
                // PDM. Example: a level 3 row under one open PDM at level 2 becomes pseudo level
                // 2.
                int pseudo = level - stack.Count;
                bool pdm = IsPdm(row);
                bool pdmNamed = IsPdmNamed(row);
                if (pdm || pdmNamed)
                {
                    stack.Add(level);
                    if (pdmNamed) continue;                   // PDM adlı satır ne ağaca ne stok kartına girer
                    AddStock(row, code);
                    continue;
                }
                while (parents.Count > 0 && parents[parents.Count - 1][0] >= pseudo) parents.RemoveAt(parents.Count - 1);
                int parentId = parents.Count > 0 ? parents[parents.Count - 1][1] : mainId;
                bool parentFake = parents.Count > 0 && parents[parents.Count - 1][2] == 1;
                // Under a repeated sub-product the children get only stock cards. The placeholder
                // with id -1 and flag 1 makes their own descendants skipped as well.
                if (parentFake)
                {
                    AddStock(row, code);
                    parents.Add(new int[] { pseudo, -1, 1 });   // "FAKE" bayraklı sahte kayıt
                }
                else
                {
                    int created = ProcessRow(row, pseudo, parentId, out bool fake);
                    // A -1 result, used for 150.08 rows, pushes nothing, so that row's children
                    // attach to the row's own parent.
                    if (created >= 0) parents.Add(new int[] { pseudo, created, fake ? 1 : 0 });
                }
            }
            if (repeatCount > 0)
                Sonuc.Notlar.Add(repeatCount + " kod birden fazla yerde kullanıldı; alt reçetesi olanlar yalnızca ilk yerde yazıldı.");
            if (mergeLog.Count > 0)
            {
                Sonuc.Notlar.Add(mergeLog.Count + " mükerrer satır aynı üst satır altında birleştirildi:");
                Sonuc.Notlar.AddRange(mergeLog);
            }
        }

        /// <summary>
        /// Writes the stock card, then adds a recipe row under parentId. With no operation the row
        /// becomes a raw material whose quantity comes from HammaddeMiktar; otherwise it is an
        /// operation row with the raw quantity. Returns the recipe index, or -1 for 150.08 codes.
        /// </summary>
        private int ProcessRow(object[] row, int level, int parentId, out bool repeat)
        {
            repeat = false;
            string code = GetCode(row);
            string name = S(row, 4) ?? "";
            string g = S(row, 5) ?? "";
            // A group text in column 5 containing "hammadde" marks the row as raw material, which
            // suppresses its column 43 child unless it has an operation.
            bool isHammadde = g.ToLowerInvariant().Contains("hammadde");
            object mikt = G(row, 50) ?? 1.0;
            string oper = GetOp(row);
            AddStock(row, code);
            if (Starts(code, "150.08")) return -1;          // reçete ve hammadde satırı yazılmaz
            int myId;
            if (oper == null)
                myId = AddRecipe(code, MakeRecipeRow(level, code, name, HammaddeMiktar(row, name, mikt), null, true), parentId);
            else
                myId = AddRecipe(code, MakeRecipeRow(level, code, name, mikt, oper, false), parentId);

            // Aynı kod agacta daha once acildiysa tekrar acma (HAMMADDE/alt urun satirlarini atla)
            if (!firstNode.TryGetValue(code, out int firstId)) { firstNode[code] = myId; firstId = myId; }
            // A second copy under the same parent merges into the same index, so it is not counted
            // as a repeat. Only a copy under a different parent is.
            repeat = firstId != myId;
            if (repeat) repeatCount++;

            string hk = S(row, 43);
            string hname = S(row, 44) ?? "";
            // The column 43 raw material hangs one level below this row and is skipped for
            // repeats, so sub-products are not counted twice.
            if (!string.IsNullOrEmpty(hk) && !repeat && (oper != null || !isHammadde))
            {
                AddStock(Fake(row, hname), hk);
                AddRecipe(hk, MakeRecipeRow(level + 1, hk, hname, HammaddeMiktar(row, hname, mikt), null, true), myId);
            }
            return myId;
        }

        /// <summary>
        /// Clones the row with the name in column 4 replaced and column 11 cleared; the row must
        /// have at least 12 columns.
        /// </summary>
        private static object[] Fake(object[] row, string name)
        {
            object[] c = (object[])row.Clone();
            c[4] = name;
            c[11] = null;
            return c;
        }

        // ================= Reçete satırı =================

        private object[] MakeRecipeRow(int level, string code, string name, object mikt, string op, bool hammadde)
        {
            // Layout: 0 recipe code, 1 main name, 2 level as double, 3 code, 4 name, 5 quantity, 6
            // the value 10.0 or null, 7 "DEPODAN" or the operation, 9 the operation, 11-13 the
            // value 1.0, 14-15 the value 0.0.
            var c = new object[18];
            c[0] = receteKodu;
            c[1] = mainName;
            c[2] = (double)level;
            c[3] = code;
            c[4] = name;
            c[5] = mikt;
            if (hammadde)
            {
                // Raw material rows get 10.0 in column 6 unless the code starts with 151.
                // Operation rows below get 10.0 only for codes starting with 150.
                c[6] = Starts(code, "151") ? null : (object)10.0;
                c[7] = "DEPODAN";
                c[11] = 1.0; c[12] = 1.0; c[13] = 1.0;
            }
            else
            {
                c[6] = Starts(code, "150") ? (object)10.0 : null;
                c[7] = op ?? "";
                c[9] = op ?? "";
                c[11] = 1.0; c[12] = 1.0; c[13] = 1.0;
            }
            c[14] = 0.0; c[15] = 0.0;
            return c;
        }

        /// <summary>
        /// The key joins the parent index and the trimmed code with \x01, so the same code under
        /// two parents gives two rows. A repeat under one parent merges quantities and returns the
        /// existing index.
        /// </summary>
        private int AddRecipe(string code, object[] r, int parentId)
        {
            // anahtar: {üst düğüm}\x01{kod}
            string key = parentId + "\x01" + Py.Str(r[3]).Trim();
            if (recipeIndex.TryGetValue(key, out int existingId))
            {
                object[] existing = RecipeData[existingId].V;
                // Empty or falsy quantities count as 0 before summing, and text that reads as a
                // number ("2,5" or "2.5") counts as that number; other text mixed with a number
                // leaves the existing value unchanged.
                object oldQty = Py.Truthy(existing[5]) ? existing[5] : (object)0.0;
                object newQty = Py.Truthy(r[5]) ? r[5] : (object)0.0;
                double sayi;
                if (oldQty is string && double.TryParse(((string)oldQty).Replace(',', '.'), System.Globalization.NumberStyles.Float, Py.Inv, out sayi)) oldQty = sayi;
                if (newQty is string && double.TryParse(((string)newQty).Replace(',', '.'), System.Globalization.NumberStyles.Float, Py.Inv, out sayi)) newQty = sayi;
                // Example: existing 2.0 plus new "1,5" becomes 2.0 + 1.5 = 3.5. If both values are
                // non-numeric text, they are concatenated.
                if (!(oldQty is string) && !(newQty is string)) existing[5] = Py.Float(oldQty) + Py.Float(newQty);
                else if (oldQty is string && newQty is string) existing[5] = (string)oldQty + (string)newQty;
                mergeLog.Add("   seviye " + Py.Str(r[2]) + "  " + Py.Str(r[3]) + "  " + Py.Str(r[4]) +
                             "  (+" + Py.Str(r[5]) + " → " + Py.Str(existing[5]) + ")");
                return existingId;
            }
            // The position in RecipeData is the node id used by parents, firstNode and later keys.
            RecipeData.Add(new Satir(code, r));
            recipeIndex[key] = RecipeData.Count - 1;
            return RecipeData.Count - 1;
        }

        // ================= Reçete kodu =================

        private static string IntStr(string digits)
        {
            // Example: "0042" gives "42", and "000" gives "0".
            string d = digits.TrimStart('0');
            return d.Length > 0 ? d : "0";
        }

        /// <summary>
        /// Uses the first column 2 value containing ".R0". Example: "151.0042.00.R01" gives
        /// "42.R01". Otherwise the first segment of four or more digits is used, so "X.012345.R01"
        /// gives "12345.R000". With no match the result is "RECETE".
        /// </summary>
        private static string GetReceteKodu(List<object[]> dataRows)
        {
            var re = new Regex("151\\.0+(\\d+)\\.00\\.(R\\d+)");
            var re2 = new Regex("\\.0*(\\d{4,})\\.");
            foreach (var r in dataRows)
            {
                object bv = G(r, 2);
                if (bv == null) continue;
                string b = Py.Str(bv);
                if (!b.Contains(".R0")) continue;
                Match m;
                m = re.Match(b);
                if (m.Success) return IntStr(m.Groups[1].Value) + "." + m.Groups[2].Value;
                m = re2.Match(b);
                if (m.Success) return IntStr(m.Groups[1].Value) + ".R000";
            }
            return "RECETE";
        }

        // ================= Ağaç, miktar, operasyon =================

        private static string GetCode(object[] row)
        {
            // Column 2 wins over column 3. Null or empty in both gives null, and Run skips that
            // row.
            string code = S(row, 2);
            if (!string.IsNullOrEmpty(code)) return code;
            code = S(row, 3);
            if (!string.IsNullOrEmpty(code)) return code;
            return null;
        }

        private string GetOp(object[] row)
        {
            // An empty or falsy cell means no operation. Otherwise the text is upper-cased and all
            // spaces removed, so " kes me " gives "KESME".
            object val = G(row, useCol40 ? 40 : 13);
            if (!Py.Truthy(val)) return null;
            return Py.Str(val).Trim().ToUpperInvariant().Replace(" ", "");
        }

        /// <summary>
        /// The level is the dot count plus one, so "1.2.3" gives 3. Null, "", "0" or "5" give 1.
        /// </summary>
        private static int GetLevel(object ogeNo)
        {
            if (ogeNo == null) return 1;
            string v = Py.Str(ogeNo).Trim();
            if (v == "" || v == "0") return 1;
            int n = 1;
            foreach (char c in v) if (c == '.') n++;
            return n;
        }

        private static bool IsPdm(object[] row)
        {
            object v = G(row, 0);
            if (v == null) return false;
            string s = Py.Str(v).Trim();
            // Column 0 counts as set unless it is empty, "0", "0.0" or "nan".
            return !(s == "" || s == "0" || s == "nan" || s == "0.0");
        }

        private static bool IsPdmNamed(object[] row)
        {
            string a = G(row, 2) == null ? "" : Py.Str(G(row, 2)).ToUpperInvariant();
            string b = G(row, 3) == null ? "" : Py.Str(G(row, 3)).ToUpperInvariant();
            string c = G(row, 4) == null ? "" : Py.Str(G(row, 4)).ToUpperInvariant();
            // "PDM" anywhere in columns 2 or 4, or at the start of column 3, marks the row.
            return a.Contains("PDM") || b.Trim().StartsWith("PDM", StringComparison.Ordinal) || c.Contains("PDM");
        }

        // ================= Stok kartı =================

        private void AddStock(object[] row, string code)
        {
            // The first card for a code wins. A PDM-named row returns before the code is marked
            // seen, so a later plain row with that code can still create the card.
            if (string.IsNullOrEmpty(code) || seenStock.Contains(code)) return;
            if (IsPdmNamed(row)) return;
            seenStock.Add(code);
            string name = S(row, 4) ?? "";

            var c = new object[47];
            for (int i = 0; i < 47; i++) c[i] = null;

            // --- temel alanlar
            c[0] = code; c[1] = name; c[3] = "AD";
            // Column 2 defaults to 20.0. It is replaced by Aaro index 4 or by a matched VAT code.
            c[2] = 20.0;

            bool isAaro = Aaro.TryGetValue(code, out string[] a);
            if (isAaro)
            {
                c[18] = a[0]; c[19] = a[1]; c[20] = a[2]; c[21] = a[3];  // AAro dönüşüm
                if (!string.IsNullOrEmpty(a[4])) c[2] = a[4];
                // Columns 16/17 get the accounting code, or the code and name when none is found.
                string mk = !string.IsNullOrEmpty(a[5]) ? a[5] : MuhasebeKodu(code);
                if (!string.IsNullOrEmpty(mk)) { c[16] = mk; c[17] = mk; }
                else { c[16] = code; c[17] = name; }
            }
            else
            {
                bool is150 = Starts(code, "150");
                if (is150)                                                // önce KDV
                {
                    string kdv = KdvKodu(code);
                    if (!string.IsNullOrEmpty(kdv)) c[2] = kdv;           // 150 → KDV kodu
                }
                string mk = MuhasebeKodu(code);
                if (!string.IsNullOrEmpty(mk)) { c[16] = mk; c[17] = mk; }
                else { c[16] = code; c[17] = name; }
                // For 150 codes, each null slot in the code chain falls back to the row's columns
                // 5-8. The column 5 label is cut to 15 characters, and the others go through the K
                // maps.
                string[] kd = is150 ? HammaddeKod(code) : new string[] { null, null, null, null };
                c[18] = kd[0] ?? FormatLabel(G(row, 5), 15);        // Malzeme Grubu
                c[19] = kd[1] ?? LookupKod(G(row, 6), K.Kod2);      // Kök Grubu
                c[20] = kd[2] ?? LookupKod(G(row, 7), K.Kod3);      // Alt Grup
                c[21] = kd[3] ?? LookupKod(G(row, 8), K.Kod4);      // Tel Grubu
            }
            c[24] = FormatLabel(G(row, 10), 0);
            c[25] = FormatLabel(G(row, 9), 0);
            c[29] = S(row, 12);
            Conversions(name, out double? lengthMm, out double? weightKg);
            // Codes 150.02 and 150.03 always get MM/KG units, even when columns 6/7 stay null
            // because no size was parsed.
            if (lengthMm != null || Starts(code, "150.02") || Starts(code, "150.03"))
            {
                c[4] = "MM"; c[5] = "KG";
                c[6] = (lengthMm != null) ? (object)lengthMm.Value : null;
                c[7] = (weightKg != null) ? (object)weightKg.Value : null;
            }
            StockData.Add(new Satir(code, c));
        }

        private static string FormatLabel(object value, int maxLen)
        {
            if (value == null) return null;
            string s = Py.Str(value).Trim();
            if (s.Length == 0) return null;
            // Spaces are removed only when the text is too long. Example: a 19-character label
            // with four spaces becomes 15 characters and fits; a longer one is then cut. A maxLen
            // of 0 means no limit.
            if (maxLen > 0 && s.Length > maxLen) { string t = s.Replace(" ", ""); s = t.Length <= maxLen ? t : t.Substring(0, maxLen); }
            return s;
        }

        private static string LookupKod(object val, List<KeyValuePair<string, string>> map)
        {
            if (val == null) return null;
            string s = Py.Str(val).Trim();
            string l = s.ToLowerInvariant();
            if (s.Length == 0 || l == "nan" || l == "0") return null;
            // Uses the first entry in list order whose normalized key equals the value; an
            // unmatched value is returned as its own label, cut to 15 characters.
            string key = Py.NormKey(s);
            foreach (var kv in map)
                if (key == Py.NormKey(kv.Key)) return kv.Value;
            return FormatLabel(s, 15);       // bilinmiyorsa ham değeri yaz
        }

        // ---------------- Kod-kırılım zinciri ----------------

        private string[] HammaddeKod(string code)    // Malzeme Grubu · Kök · Alt Grup · Tel Grubu
        {
            // Tries the whole code, then drops the last dot segment each time. Example:
            // "150.02.05" tries "150.02.05", then "150.02", then "150", and returns four nulls if
            // none match.
            string cur = code.Trim();
            while (true)
            {
                if (K.HammaddeKod.TryGetValue(cur, out string[] kd)) return kd;
                int di = cur.LastIndexOf('.');
                if (di < 0) return new string[] { null, null, null, null };
                cur = cur.Substring(0, di);
            }
        }

        private string KdvKodu(string code)
        {
            string cur = code.Trim();
            string best = null; int bestLen = -1;
            // The longest key that the code starts with wins. This is a plain text prefix, so key
            // "150.1" also matches "150.12".
            foreach (var kv in K.KdvPrefix)
                if (cur.StartsWith(kv.Key, StringComparison.Ordinal) && kv.Key.Length > bestLen)
                { best = kv.Value; bestLen = kv.Key.Length; }
            return best;
        }

        /// <summary>
        /// 151. codes are always "YARI MAMUL". Otherwise the longest key equal to the code, or
        /// followed by a dot, wins. An unknown 150. code adds a warning note on each call and gets
        /// the default group; any other code gives null.
        /// </summary>
        public string MuhasebeKodu(string code)
        {
            string cur = code.Trim();
            if (Starts(cur, "151.")) return "YARI MAMUL";
            string best = null; int bestLen = -1;
            foreach (var kv in K.Muhasebe)
                if ((cur == kv.Key || Starts(cur, kv.Key + "."))
                    && kv.Key.Length > bestLen) { best = kv.Value; bestLen = kv.Key.Length; }
            if (best != null) return best;
            if (Starts(cur, "150."))
            {
                Sonuc.Notlar.Add("UYARI: Muhasebe kırılımı bilinmiyor: " + cur + " → DİĞER HAMMADDELER yazıldı");
                return "DİĞER HAMMADDELER";
            }
            return null;
        }

        // ---------------- Adet ağırlık / metre ağırlık ----------------

        private double? Density(string name)
        {
            // Takes the density of the longest normalized label found inside the normalized name,
            // or null if none is found.
            string nn = Py.Norm(name);
            double? best = null; int bestLen = 0;
            foreach (var kv in K.Density)
            {
                string label = Py.Norm(kv.Key);
                if (nn.Contains(label) && label.Length > bestLen)
                { best = kv.Value; bestLen = label.Length; }
            }
            return best;
        }

        private static double F(string s) { return double.Parse(s.Replace(',', '.'), Py.Inv); }

        /// <summary>
        /// Keywords are checked in the order profile, pipe, rod, plate, and the first pattern that
        /// matches wins. The dims follow the order in the name, and the last value is always the
        /// length. If nothing matches, dims is null.
        /// </summary>
        private static string Geometry(string name, out double[] dims)
        {
            string n = Py.Norm(name);
            Match m;
            if (n.Contains("PROFIL"))
            {
                m = new Regex(D + X + D + X + D + X + D).Match(n);
                if (m.Success) { dims = new double[] { F(m.Groups[1].Value), F(m.Groups[2].Value), F(m.Groups[3].Value), F(m.Groups[4].Value) }; return "profil"; }
            }
            if (n.Contains("BORU") || n.Contains("TUP"))
            {
                m = new Regex(@"[Ø∅]?\s*" + D + X + D + X + D).Match(n);
                if (m.Success) { dims = new double[] { F(m.Groups[1].Value), F(m.Groups[2].Value), F(m.Groups[3].Value) }; return "boru"; }
            }
            if (n.Contains("CUBUK") || n.Contains("CUBUGU"))
            {
                // A rod with a diameter sign is round; the same two numbers without it are read as
                // a square rod.
                m = new Regex(@"[Ø∅]\s*" + D + X + @"(\d+)").Match(n);
                if (m.Success) { dims = new double[] { F(m.Groups[1].Value), F(m.Groups[2].Value) }; return "cubuk"; }
                m = new Regex(D + X + @"(\d+)").Match(n);
                if (m.Success) { dims = new double[] { F(m.Groups[1].Value), F(m.Groups[2].Value) }; return "cubuk_kare"; }
            }
            if (n.Contains("PLAKA") || n.Contains("LEVHA") || n.Contains("SAC") || n.Contains("LAMA"))
            {
                m = new Regex(D + X + D + X + @"(\d+)").Match(n);
                if (m.Success) { dims = new double[] { F(m.Groups[1].Value), F(m.Groups[2].Value), F(m.Groups[3].Value) }; return "plaka"; }
            }
            dims = null;
            return "unknown";
        }

        /// <summary>
        /// Dimensions are in mm; dividing mm³ by 1000 gives cm³, and dividing cm³×density by 1000
        /// gives kg. Example: pipe 60x3x6000 has a bore of 54, so π/4×(3600−2916)×6000/1000 ≈ 3223
        /// cm³, and ×7.85/1000 ≈ 25.3.
        /// </summary>
        private void Conversions(string name, out double? length, out double? weight)
        {
            length = null; weight = null;
            double[] d;
            string geo = Geometry(name, out d);
            if (d == null) return;
            double? rho = Density(name);
            double volumeCm3; double lengthMm;
            // The final else handles only "profil", because dims is non-null only for the four
            // named shapes.
            if (geo == "boru")       { double id = d[0] - 2 * d[1]; lengthMm = d[2]; volumeCm3 = Math.PI / 4 * (d[0] * d[0] - id * id) * d[2] / 1000.0; }
            else if (geo == "cubuk") { lengthMm = d[1]; volumeCm3 = Math.PI / 4 * (d[0] * d[0]) * d[1] / 1000.0; }
            else if (geo == "cubuk_kare") { lengthMm = d[1]; volumeCm3 = d[0] * d[0] * d[1] / 1000.0; }
            else if (geo == "plaka") { lengthMm = d[2]; volumeCm3 = d[0] * d[1] * d[2] / 1000.0; }
            else        { lengthMm = d[3]; volumeCm3 = (d[0] * d[1] - (d[0] - 2 * d[2]) * (d[1] - 2 * d[2])) * d[3] / 1000.0; }   // profil: BxH-(iç BxH), t
            length = lengthMm;
            // When no density label matches, the length is still set but the weight stays null.
            if (rho != null) weight = Math.Round(volumeCm3 * rho.Value / 1000.0, 6);
        }

        // ================= Miktar / operasyon ayrıştırma =================

        private static object HammaddeMiktar(object[] row, string hmName, object defaultMikt)
        {
            object raw = G(row, 45);
            if (raw == null) return defaultMikt;
            double hq;
            if (raw is string)
            {
                if (!double.TryParse(((string)raw).Trim(),
                                     System.Globalization.NumberStyles.Float, Py.Inv, out hq))
                    return defaultMikt;
            }
            else hq = Py.Float(raw);
            if (!(hq > 0)) return defaultMikt;
            double[] d;
            Geometry(hmName, out d);
            if (d == null) return defaultMikt;
            double divisor = d[d.Length - 1];
            if (!(divisor > 0)) return defaultMikt;
            return Math.Round(hq / divisor, 6);
        }
    }
}

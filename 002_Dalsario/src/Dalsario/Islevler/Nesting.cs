/*
 * Reads sheet-metal parts from a source through Oturum and SacTopla, drops those without a flat
 * pattern, groups them by material and thickness, and packs every requested copy onto rectangular
 * plates. Calistir drives the whole run: it parses options, validates them, groups the parts,
 * places each copy through Koy, and writes one DXF per plate plus an Excel workbook. The workbook
 * holds a summary, layout images and a per-part sheet. Koy keeps each plate's list of free
 * rectangles current, so a plate's Bos should only change through it. Any exception ends the run
 * with code 1 and the message in summary.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Drawing;
using Dalsario.Cekirdek;

namespace Dalsario.Islevler
{
    // Nesting — sac parçaları açınım boyutlarına göre plakalara yerleştirir ve
    // her plakanın DXF'ini çıkarır; yerleşimi ve özeti Excel raporuna yazar.
    //
    // Yerleştirme: uzun kenara göre büyükten küçüğe; serbest dikdörtgenler arasında
    // en iyi kısa kenar uyumu. Döndürme varsayılan açık, --dondurme ile kapatılır.
    public static class Nesting
    {
        /// <summary>
        /// One placed copy of a part. X and Y are the corner of its padded box. W and H are the
        /// unpadded flat size after any rotation, and they are used for centering labels and for
        /// the used length.
        /// </summary>
        class Yer
        {
            public SacParca P;
            public int No;            // DXF'e yazılan parça numarası
            public double X, Y, W, H; // W/H: döndürülmüş hâli
            public bool Don;
        }
        /// <summary>
        /// Bos holds free rectangles that may overlap one another; Yerler holds the copies placed
        /// so far.
        /// </summary>
        class Levha
        {
            public List<Kutu> Bos = new List<Kutu>();
            public List<Yer> Yerler = new List<Yer>();
        }
        /// <summary>
        /// All parts of one material and thickness. Adet and NetAlan count only the copies that
        /// were actually placed.
        /// </summary>
        class Grup
        {
            public string Malzeme;
            public double Kalinlik;
            public List<SacParca> Parcalar = new List<SacParca>();
            public List<Levha> Levhalar = new List<Levha>();
            public int Adet;
            public double NetAlan;
        }

        /// <summary>
        /// Returns 0 on success and 1 on failure; summary holds either the result text or the error
        /// message.
        /// </summary>
        public static int Calistir(string[] args, Action<string> logSink, out string summary)
        {
            summary = "";
            var log = Ortak.Saatli(logSink);
            try
            {
                string yolArg = null, cikis = null;
                bool alt = false, plakasiz = true, dondur = true;
                double plakaEn = 1500, plakaBoy = 3000, bosluk = 10, kenar = 10;
                int takim = 1;
                // Unknown flags are skipped. The first bare argument is the source path and later
                // bare ones are ignored. A value flag at the very end with no value after it is
                // ignored too.
                for (var i = 0; i < args.Length; i++)
                {
                    var a = args[i];
                    if (a == "--alt") alt = true;
                    else if (a == "--plakasiz") plakasiz = false;
                    else if (a == "--dondurme") dondur = false;
                    else if (a == "--out" && i + 1 < args.Length) cikis = args[++i];
                    else if (a == "--plaka-en" && i + 1 < args.Length) plakaEn = Sw.Sayi(args[++i]);
                    else if (a == "--plaka-boy" && i + 1 < args.Length) plakaBoy = Sw.Sayi(args[++i]);
                    else if (a == "--bosluk" && i + 1 < args.Length) bosluk = Sw.Sayi(args[++i]);
                    else if (a == "--kenar" && i + 1 < args.Length) kenar = Sw.Sayi(args[++i]);
                    else if (a == "--takim" && i + 1 < args.Length) takim = (int)Sw.Sayi(args[++i]);
                    else if (!a.StartsWith("--") && yolArg == null) yolArg = a;
                }
                if (plakaEn < 50 || plakaBoy < 50 || plakaEn > 20000 || plakaBoy > 20000)
                    throw new Exception("Plaka ölçüleri 50 ile 20000 mm arasında olmalı.");
                if (bosluk < 0 || bosluk > 200) throw new Exception("Parça arası boşluk 0 ile 200 mm arasında olmalı.");
                // The margin must leave room on both sides of the short side: a 1500 mm plate
                // allows a margin below 750.
                if (kenar < 0 || kenar * 2 >= Math.Min(plakaEn, plakaBoy))
                    throw new Exception("Kenar payı plakaya göre fazla büyük.");
                // --takim multiplies each part's required count; its value is truncated to an
                // integer first, so 2.9 gives 2.
                if (takim < 1 || takim > 10000) throw new Exception("Takım adedi 1 ile 10000 arasında olmalı.");
                // The plate is always laid with its long side along X, whatever order width and
                // length were given in.
                double uz = Math.Max(plakaEn, plakaBoy), kisa = Math.Min(plakaEn, plakaBoy);
                cikis = Ortak.Klasor(cikis);

                var uyarilar = new List<string>();
                List<SacParca> parcalar;
                string kaynak;
                using (var o = new Oturum(yolArg, alt, log)) { kaynak = Ortak.KaynakAdi(o.Kaynak); parcalar = SacTopla.Topla(o, plakasiz, true, Path.Combine(cikis, "acinimlar"), log, uyarilar); }
                // Parts without a drawing can't be placed and are left out of every count and
                // sheet.
                parcalar.RemoveAll(sp => sp.Cizim == null);
                if (parcalar.Count == 0) throw new Exception("Kaynakta açınımı alınabilen sac parça bulunamadı.");
                parcalar.Sort(SacTopla.Sirala);

                var gruplar = new List<Grup>();
                foreach (var sp in parcalar)
                {
                    // Thickness is compared with a 0.001 tolerance so tiny floating differences do
                    // not split a group.
                    var g = gruplar.Find(q => q.Malzeme == sp.Malzeme && Math.Abs(q.Kalinlik - sp.Kalinlik) < 0.001);
                    if (g == null) { g = new Grup { Malzeme = sp.Malzeme, Kalinlik = sp.Kalinlik }; gruplar.Add(g); }
                    g.Parcalar.Add(sp);
                }

                // Rapor için parça numaraları
                var numara = new Dictionary<SacParca, int>();
                // These 1-based numbers follow the sorted order. The same number appears on the
                // DXF, on the layout image and on the Parts sheet row.
                for (int i = 0; i < parcalar.Count; i++) numara[parcalar[i]] = i + 1;
                // Counts the placed copies of each part; the Parts sheet and the totals read it
                // later.
                var yerlesen = new Dictionary<SacParca, int>();
                var plakayaSigmayan = new List<string>();
                int plakaSay = 0;
                var dosyalar = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                var doc = new XlsxYazici();
                var ozet = doc.Ekle("Özet");
                ozet.Yaz(0, 0, "Nesting — " + kaynak, 4);
                ozet.Yukseklik(0, 28);
                var satir = 1;
                ozet.Yaz(satir, 0, DateTime.Now.ToString("dd.MM.yyyy HH:mm") + "  ·  plaka " + Sw.Mm(uz) + " × " + Sw.Mm(kisa) + " mm  ·  parça arası " + Sw.Mm(bosluk) + " mm  ·  kenar payı " + Sw.Mm(kenar) + " mm  ·  " + takim + " takım" + (dondur ? "" : "  ·  döndürme kapalı"), 6);
                string[] oz = { "Malzeme", "Kalınlık (mm)", "Parça çeşidi", "Parça adedi", "Plaka sayısı", "Doluluk (%)", "Son plakada kullanılan boy (mm)", "DXF dosyaları" };
                double[] ozg = { 30, 11, 11, 11, 11, 11, 16, 60 };
                for (int c = 0; c < oz.Length; c++) { ozet.Yaz(3, c, oz[c], 1); ozet.Genislik(c, ozg[c]); }
                ozet.Yukseklik(3, 32);

                int r = 4;
                var yer = doc.Ekle("Yerleşim");
                yer.Genislik(0, 150);
                int sayfaSira = 0;
                // Groups are nested independently, each on its own plates.
                foreach (var g in gruplar)
                {
                    log("Yerleştiriliyor: " + g.Malzeme + " " + Sw.Mm(g.Kalinlik) + " mm");
                    var islenecek = new List<SacParca>();
                    foreach (var sp in g.Parcalar)
                        for (int t = 0; t < sp.Component.Adet * takim; t++) islenecek.Add(sp);
                    // Longest side first, then larger area, so big pieces claim plates before
                    // small ones fill the gaps.
                    islenecek.Sort(delegate (SacParca a, SacParca b)
                    {
                        int c = Math.Max(b.Cizim.En, b.Cizim.Boy).CompareTo(Math.Max(a.Cizim.En, a.Cizim.Boy));
                        if (c == 0) c = (b.Cizim.En * b.Cizim.Boy).CompareTo(a.Cizim.En * a.Cizim.Boy);
                        return c;
                    });
                    foreach (var sp in islenecek)
                    {
                        // Each copy is enlarged by the gap in width and height, so neighbours end
                        // up at least one gap apart.
                        double w = sp.Cizim.En + bosluk, h = sp.Cizim.Boy + bosluk;
                        double px = 0, py = 0;
                        bool don = false, oldu = false;
                        Levha hedef = null;
                        // Existing plates are tried in creation order and the first one with room
                        // wins; Koy only picks the best spot within that plate.
                        foreach (var lev in g.Levhalar)
                            if (Koy(lev, w, h, dondur, out px, out py, out don)) { hedef = lev; oldu = true; break; }
                        if (!oldu)
                        {
                            var yeni = new Levha();
                            // The free area is the plate minus the margin on each side, plus one
                            // gap, because the padding of a piece touching the far edge may lie
                            // inside the margin. Example: a 3000 × 1500 plate with margin 10 and
                            // gap 10 gives 2990 × 1490 starting at (10, 10).
                            yeni.Bos.Add(new Kutu(kenar, kenar, uz - 2 * kenar + bosluk, kisa - 2 * kenar + bosluk));
                            if (Koy(yeni, w, h, dondur, out px, out py, out don)) { g.Levhalar.Add(yeni); hedef = yeni; oldu = true; }
                        }
                        // Not even an empty plate holds this copy. Each size is listed once in the
                        // summary, and the Parts sheet shows the part as short.
                        if (!oldu)
                        {
                            var etiket = sp.Component.Ad + " (" + Sw.Mm(Math.Round(sp.Cizim.En, 1)) + " × " + Sw.Mm(Math.Round(sp.Cizim.Boy, 1)) + " mm)";
                            if (!plakayaSigmayan.Contains(etiket)) plakayaSigmayan.Add(etiket);
                        }
                        else
                        {
                            hedef.Yerler.Add(new Yer { P = sp, No = numara[sp], X = px, Y = py, Don = don, W = don ? sp.Cizim.Boy : sp.Cizim.En, H = don ? sp.Cizim.En : sp.Cizim.Boy });
                            g.Adet++;
                            // Area is derived from volume divided by thickness; zero thickness is
                            // skipped so nothing is divided by zero.
                            if (sp.Kalinlik > 0) g.NetAlan += sp.Bilgi.Hacim / (sp.Kalinlik / 1000.0) * 1e6;
                            int onceki; yerlesen.TryGetValue(sp, out onceki);
                            yerlesen[sp] = onceki + 1;
                        }
                    }
                    // Tekil is given the set of file names already used in this run.
                    string ad = Ortak.Tekil(dosyalar, "NEST_" + Ortak.GuvenliAd(g.Malzeme).Replace(' ', '_') + "_" + Sw.Mm(g.Kalinlik) + "mm");
                    var dxfler = new List<string>();
                    double kullanilan = 0;
                    int no = 0;
                    foreach (var lev in g.Levhalar)
                    {
                        no++;
                        var ogeler = new List<DxfOge>();
                        var yazilar = new List<string[]>();
                        ogeler.Add(DxfCizim.Dikdortgen(0, 0, uz, kisa, "PLAKA"));
                        double son = 0;
                        foreach (var y in lev.Yerler)
                        {
                            y.P.Cizim.Yerlestir(ogeler, y.X, y.Y, y.Don);
                            // Label height is a quarter of the shorter side, held between 4 and
                            // 18. For a 200 × 100 piece it is 18, and a two-digit number shifts
                            // left by 0.4 × 18 × 2 = 14.4 so it sits near the centre.
                            double h = Math.Max(4, Math.Min(18, Math.Min(y.W, y.H) / 4.0));
                            yazilar.Add(new string[] { (y.X + y.W / 2 - h * 0.4 * y.No.ToString().Length).ToString("0.###", CultureInfo.InvariantCulture), (y.Y + y.H / 2 - h / 2.0).ToString("0.###", CultureInfo.InvariantCulture), h.ToString("0.###", CultureInfo.InvariantCulture), y.No.ToString() });
                            // Tracks the rightmost piece edge. After the loop only the last
                            // plate's value remains in kullanilan, which matches the summary
                            // column.
                            if (y.X + y.W > son) son = y.X + y.W;
                        }
                        kullanilan = son + kenar;
                        var dosya = Path.Combine(cikis, ad + "_" + no + ".dxf");
                        DxfCizim.Yaz(dosya, ogeler, yazilar);
                        dxfler.Add(Path.GetFileName(dosya));
                        plakaSay++;

                        // Each plate takes a title row, an image row and a spare row, so sayfaSira
                        // advances by three in total.
                        yer.Yaz(sayfaSira, 0, g.Malzeme + "  ·  " + Sw.Mm(g.Kalinlik) + " mm  ·  plaka " + no + " / " + g.Levhalar.Count + "  ·  " + lev.Yerler.Count + " parça  ·  " + Path.GetFileName(dosya), 4);
                        yer.Yukseklik(sayfaSira, 26);
                        sayfaSira++;
                        using (var bmp = DxfCizim.Ciz(ogeler, uz, kisa, 1400))
                        {
                            using (var grf = Graphics.FromImage(bmp))
                            using (var f = new Font("Segoe UI", 10, FontStyle.Bold))
                            using (var b = new SolidBrush(Color.FromArgb(220, 38, 38)))
                            {
                                // Maps plate millimetres to pixels with a 10 px offset and a
                                // 1380/uz scale. Y is flipped because bitmap rows grow downward.
                                var olcek = 1380.0 / uz;
                                var sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
                                foreach (var y in lev.Yerler)
                                    grf.DrawString(y.No.ToString(), f, b, (float)(10 + (y.X + y.W / 2) * olcek), (float)(bmp.Height - 10 - (y.Y + y.H / 2) * olcek), sf);
                            }
                            yer.Resim(sayfaSira, 0, bmp, 1040, 2000);
                        }
                        sayfaSira += 2;
                    }

                    // Fill ratio is the placed net area over the full area of all plates used; it
                    // is 0 when no plate was opened.
                    double doluluk = g.Levhalar.Count == 0 ? 0 : 100.0 * g.NetAlan / (g.Levhalar.Count * uz * kisa);
                    ozet.Yaz(r, 0, g.Malzeme, 5); ozet.Yaz(r, 1, g.Kalinlik, 3); ozet.Yaz(r, 2, g.Parcalar.Count, 3); ozet.Yaz(r, 3, g.Adet, 3); ozet.Yaz(r, 4, g.Levhalar.Count, 3); ozet.Yaz(r, 5, Math.Round(doluluk, 1), 3); ozet.Yaz(r, 6, Math.Round(kullanilan, 0), 3); ozet.Yaz(r, 7, string.Join(", ", dxfler.ToArray()), 2);
                    r++;
                }
                ozet.Yaz(r + 1, 0, "Doluluk: parçaların net alanı / kullanılan plakaların toplam alanı. Yerleşim, açınımı çevreleyen dikdörtgene göredir.", 6);

                var prs = doc.Ekle("Parçalar");
                string[] ph = { "No", "Parça adı", "Tür", "Malzeme", "Kalınlık (mm)", "Açınım boy (mm)", "Açınım en (mm)", "İstenen adet", "Yerleşen adet", "Not" };
                double[] phg = { 6, 50, 8, 24, 11, 13, 13, 10, 10, 36 };
                for (int c = 0; c < ph.Length; c++) { prs.Yaz(0, c, ph[c], 1); prs.Genislik(c, phg[c]); }
                prs.Yukseklik(0, 32);
                prs.BasligiDondur(1);
                int toplamIstek = 0, toplamYerlesen = 0;
                for (int i = 0; i < parcalar.Count; i++)
                {
                    var sp = parcalar[i];
                    int y; yerlesen.TryGetValue(sp, out y);
                    // Requested counts include copies that never fit, so the totals show the
                    // shortfall.
                    toplamIstek += sp.Component.Adet * takim; toplamYerlesen += y;
                    prs.Yaz(i + 1, 0, i + 1, 3);
                    prs.Yaz(i + 1, 1, sp.Component.Ad, 5);
                    prs.Yaz(i + 1, 2, sp.Tur, 3);
                    prs.Yaz(i + 1, 3, sp.Bilgi.Malzeme, 2);
                    prs.Yaz(i + 1, 4, sp.Kalinlik, 3);
                    prs.Yaz(i + 1, 5, Math.Round(Math.Max(sp.Cizim.En, sp.Cizim.Boy), 1), 3);
                    prs.Yaz(i + 1, 6, Math.Round(Math.Min(sp.Cizim.En, sp.Cizim.Boy), 1), 3);
                    prs.Yaz(i + 1, 7, sp.Component.Adet * takim, 3);
                    prs.Yaz(i + 1, 8, y, 3);
                    prs.Yaz(i + 1, 9, y >= sp.Component.Adet * takim ? (sp.Uyari ?? "") : "plakaya sığmadı", 2);
                }

                var xlsx = Path.Combine(cikis, "NESTING_" + Ortak.GuvenliAd(kaynak) + ".xlsx");
                // The path returned by Kaydet is used from here on, not the one built above.
                xlsx = doc.Kaydet(xlsx);
                var sb = new StringBuilder();
                sb.AppendLine("Yerleşen parça : " + toplamYerlesen + " / " + toplamIstek + " adet (" + parcalar.Count + " çeşit, " + gruplar.Count + " malzeme-kalınlık grubu)");
                sb.AppendLine("Plaka          : " + plakaSay + " adet (" + Sw.Mm(uz) + " × " + Sw.Mm(kisa) + " mm)");
                sb.Append("Rapor          : " + Path.GetFileName(xlsx));
                SacDegisken.Liste(sb, "Plakaya sığmayan parçalar", plakayaSigmayan);
                SacDegisken.Liste(sb, "Açınımı alınamayan / sorunlu parçalar", uyarilar);
                sb.Append("\n\nKlasör: " + cikis);
                summary = sb.ToString();
                return 0;
            }
            catch (Exception e) { summary = "HATA: " + e.Message; return 1; }
        }

        /// <summary>
        /// A free rectangle on a plate, in the same millimetre coordinates as the placements.
        /// </summary>
        class Kutu
        {
            public double X, Y, W, H;

            public Kutu(double x, double y, double w, double h)
            {
                X = x; Y = y; W = w; H = h;
            }
        }

        // tüm serbest dikdörtgenler arasından en iyi uyumlu yeri seç
        // (en kısa artan kenar, sonra en az boşluk); kesişen kutuları böl
        static bool Koy(Levha l, double w, double h, bool don,
            out double px, out double py, out bool dondu)
        {
            // Outputs are reset so callers get zeros when nothing fits.
            px = py = 0; dondu = false;
            double enIyi = double.MaxValue, enIyi2 = double.MaxValue;
            bool bulundu = false;
            foreach (var kutu in l.Bos)
            {
                // With rotation allowed, both orientations are tried; a is always the size along
                // X.
                for (int yon = 0; yon < (don ? 2 : 1); yon++)
                {
                    double a = yon == 0 ? w : h, b = yon == 0 ? h : w;
                    // A small tolerance lets a piece that matches a box exactly still fit despite
                    // rounding.
                    if (a > kutu.W + 1e-6 || b > kutu.H + 1e-6) continue;
                    // Best short-side fit: the smaller leftover decides and the larger one breaks
                    // ties. Example: a 1000 × 500 box and a 510 × 310 piece leave 490 and 190, so
                    // artan is 190. Turned, the piece needs 510 in a height of 500, so that
                    // orientation is skipped.
                    var artan = Math.Min(kutu.W - a, kutu.H - b);
                    var azBosluk = Math.Max(kutu.W - a, kutu.H - b);
                    if (artan < enIyi - 1e-9 || (Math.Abs(artan - enIyi) < 1e-9 && azBosluk < enIyi2))
                    {
                        enIyi = artan; enIyi2 = azBosluk;
                        px = kutu.X; py = kutu.Y; dondu = (yon == 1);
                        bulundu = true;
                    }
                }
            }
            if (!bulundu) return false;
            // The occupied box uses the chosen orientation and sits at the free box's lower-left
            // corner.
            var y = new Kutu(px, py, dondu ? h : w, dondu ? w : h);
            // kesişen kutuyu 0-4 kutuya böl
            var yeni = new List<Kutu>();
            foreach (var k in l.Bos)
            {
                // Free boxes that don't overlap the piece are kept unchanged.
                if (y.X >= k.X + k.W - 1e-9 || y.X + y.W <= k.X + 1e-9
                 || y.Y >= k.Y + k.H - 1e-9 || y.Y + y.H <= k.Y + 1e-9)
                { yeni.Add(k); continue; }
                // An overlapped box is replaced by up to four full-height or full-width strips to
                // the left, right, below and above the piece. These strips overlap each other,
                // which is why the free list holds overlapping boxes.
                if (y.X > k.X + 1e-9) yeni.Add(new Kutu(k.X, k.Y, y.X - k.X, k.H));
                if (y.X + y.W < k.X + k.W - 1e-9)
                    yeni.Add(new Kutu(y.X + y.W, k.Y, k.X + k.W - y.X - y.W, k.H));
                if (y.Y > k.Y + 1e-9) yeni.Add(new Kutu(k.X, k.Y, k.W, y.Y - k.Y));
                if (y.Y + y.H < k.Y + k.H - 1e-9)
                    yeni.Add(new Kutu(k.X, y.Y + y.H, k.W, k.Y + k.H - y.Y - y.H));
            }
            // başka bir kutunun içinde tamamen kalan kutuları ayıkla
            for (int i = yeni.Count - 1; i >= 0; i--)
                for (int j = 0; j < yeni.Count; j++)
                {
                    // Boxes lying inside another are dropped. Because the scan runs from the end
                    // and breaks on the first match, only the later of two identical boxes is
                    // removed and one survives.
                    if (i == j) continue;
                    var a = yeni[i]; var b = yeni[j];
                    if (a.X >= b.X - 1e-9 && a.Y >= b.Y - 1e-9
                     && a.X + a.W <= b.X + b.W + 1e-9 && a.Y + a.H <= b.Y + b.H + 1e-9)
                    { yeni.RemoveAt(i); break; }
                }
            // Replaces the plate's free list with the split and pruned boxes.
            l.Bos = yeni;
            return true;
        }
    }
}

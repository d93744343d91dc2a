/*
 * Builds a profile cut list from SolidWorks parts, and can also plan how to cut those pieces from
 * stock bars. Calistir reads the arguments and calls Topla. Topla walks the parts of an Oturum
 * session, keeps profile parts and measures each solid body with Olc and Olcu. It merges identical
 * pieces by name, section and length. Calistir then writes a cut-list sheet and a summary sheet
 * grouped by ProfilKalem.Grup. With --optimize it also runs Diz per group, which uses IlkSigan and
 * AltKume, and draws each plan with Sema. Per-part failures go into the hata list instead of
 * stopping the run, and Calistir reports success as 0 and failure as 1 with a summary text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using Dalsario.Cekirdek;

namespace Dalsario.Islevler
{
    public static class Profil
    {
        // Varsayılan eşleme: bu kelimelerden biri (tam kelime değil, içinde geçiyorsa) parça
        // adında yazıyorsa profil sayılır.
        public const string VarsayilanAnahtar = "PROFİL,BORU,LAMA,KÖŞEBENT,NPU,NPI,IPE,HEA,HEB";

        /// <summary>
        /// Upper-cases with the Sw.Tr culture and then folds the Turkish letters to ASCII. Keywords
        /// and part names both pass through it, so matching ignores these diacritics. For example,
        /// "köşebent" becomes "KÖŞEBENT" and then "KOSEBENT", and the default "PROFİL" becomes
        /// "PROFIL".
        /// </summary>
        public static string Sade(string s)
        {
            s = s.ToUpper(Sw.Tr);
            return s.Replace('İ', 'I').Replace('Ş', 'S').Replace('Ğ', 'G')
                .Replace('Ü', 'U').Replace('Ö', 'O').Replace('Ç', 'C');
        }

        // Boru adındaki kesit: "Ø101.6x5.9" · "Q±Ø100×5.9" · "Ø101,6×3,2" · "50x50x5".
        private static string AddanKesit(string ad)
        {
            // Takes only the first match: an optional Ø, ø or Q, a number with an optional "." or
            // "," decimal, then one or two more numbers joined by x, X, × or *. A bare number with
            // no separator does not match, so the method returns null.
            var m = System.Text.RegularExpressions.Regex.Match(ad,
                @"[ØøQ]?\s*\d+(?:[.,]\d+)?(?:\s*[xX×*]\s*\d+(?:[.,]\d+)?){1,2}");
            if (!m.Success)
            {
                return null;
            }
            // Whitespace is removed and every separator becomes a lower-case x, but decimal commas
            // stay as written. For example, "Ø101,6 × 3,2" becomes "Ø101,6x3,2" and "50X50X5"
            // becomes "50x50x5".
            string k = System.Text.RegularExpressions.Regex.Replace(m.Value, @"\s+", "")
                .Replace('X', 'x').Replace('×', 'x').Replace('*', 'x').Replace('ø', 'Ø');
            // Baştaki Q çap işareti yerine geçer.
            return k.StartsWith("Q") ? "Ø" + k.Substring(1) : k;
        }

        // Dosya adındaki üretim adedi ("5AD", "3 ADET"); yazılmamışsa bir alınır.
        private static int AddanAdet(string ad)
        {
            // Case-insensitive. \b requires a non-word character after AD or ADET, so "5ADA" does
            // not match. A zero or an unparsable count, such as one that overflows int, falls back
            // to 1. For example, "KOL 5ad" gives 5 and "3 ADET" gives 3.
            var m = System.Text.RegularExpressions.Regex.Match(ad, @"(\d+)\s*AD(?:ET)?\b",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            int a;
            return m.Success && int.TryParse(m.Groups[1].Value, out a) && a > 0 ? a : 1;
        }

        // Katı gövdenin (b) n yönündeki (birim vektör) maksimum uzunluğu mm cinsinden.
        // GetExtremePoint tepe noktaları döndürür; ikisi arası fark gövdenin yayılımıdır.
        private static double Olcu(Body2 body, double[] n)
        {
            // The extreme points in +n and −n are projected onto n, and their difference is the
            // body's extent along n. The API works in metres, so the result is multiplied by 1000.
            // For example, points at 0 and 0.25 along the axis give 250 mm. n must be unit length,
            // or the result scales with it.
            double x, y, z, dx, dy, dz;
            body.GetExtremePoint(n[0], n[1], n[2], out x, out y, out z);
            body.GetExtremePoint(-n[0], -n[1], -n[2], out dx, out dy, out dz);
            return Math.Abs((x - dx) * n[0] + (y - dy) * n[1] + (z - dz) * n[2]) * 1000.0;
        }

        private static double[] Birim(double[] v)
        {
            // Returns null for a vector shorter than 1e-12, which the callers use to skip
            // zero-length edges.
            double d = Math.Sqrt(v[0] * v[0] + v[1] * v[1] + v[2] * v[2]);
            return d < 1e-12 ? null : new[] { v[0] / d, v[1] / d, v[2] / d };
        }

        // Bir gövdeden boy + kesit. Boy ekseni en uzun düz kenarın doğrultusudur; düz kenar
        // yoksa en geniş silindirik yüzeyin ekseni alınır. Kesit, eksene dik iki yöndeki
        // yayılımdan hesaplanır.
        private static void Olc(Body2 body, out double uzunluk, out string kesit)
        {
            // birKenar holds the direction of the longest straight edge found so far, and enIri
            // holds its length. Every straight edge's direction and length are also kept in yonler
            // and uzunlar at the same index for the section search below.
            double[] birKenar = null; double enIri = 0;
            var yonler = new List<double[]>(); var uzunlar = new List<double>();
            foreach (Edge e in (body.GetEdges() as object[]) ?? new object[0])
            {
                Curve c = e.GetCurve() as Curve;
                if (c == null || !c.IsLine())
                {
                    continue;
                }
                // The first six curve parameters are the edge's start and end points, so their
                // difference gives both the direction and the length of a straight edge.
                double[] t = (double[])e.GetCurveParams2();
                double dx = t[3] - t[0], dy = t[4] - t[1], dz = t[5] - t[2];
                double u = Math.Sqrt(dx * dx + dy * dy + dz * dz);
                double[] b = Birim(new[] { dx, dy, dz });
                if (b == null)
                {
                    continue;
                }
                yonler.Add(b); uzunlar.Add(u);
                // The comparison is strict, so among equal-length edges the first one wins. The
                // sign of the direction does not matter because Olcu measures in both directions.
                if (u > enIri) { enIri = u; birKenar = b; }   // en uzun düz kenar boy eksenidir
            }

            // Düz kenarı olmayan gövdede (boru) eksen en geniş silindirik yüzeyden, çap da
            // silindirlerin en büyük yarıçapından alınır.
            double enBuyukCap = 0, enGenis = 0; double[] eksen = birKenar;
            // Cylinders are inspected only when the body has no straight edge at all.
            if (eksen == null)
            {
                foreach (Face2 f in (body.GetFaces() as object[]) ?? new object[0])
                {
                    Surface s = f.GetSurface() as Surface;
                    if (!s.IsCylinder())
                    {
                        continue;
                    }
                    // Indices 3 to 5 are the cylinder axis and index 6 is the radius in metres.
                    // Radius × 2000 gives the diameter in mm, so a radius of 0.0508 becomes 101.6.
                    double[] kp = (double[])s.CylinderParams;   // x0,y0,z0,xe,ye,ze,yarıçap
                    if (f.GetArea() > enGenis)
                    {
                        enGenis = f.GetArea();
                        eksen = Birim(new[] { kp[3], kp[4], kp[5] });
                    }
                    // The diameter comes from the largest radius among all cylinders, not from the
                    // widest-area one that sets the axis.
                    if (kp[6] * 2000 > enBuyukCap)
                    {
                        enBuyukCap = kp[6] * 2000;
                    }
                }
            }
            // A body with neither a straight edge nor a cylinder, such as a sphere, reports length
            // 0 and section "?". Topla logs that as "boy ölçülemedi" and skips the body.
            if (eksen == null)
            {
                uzunluk = 0;
                kesit = "?";
                return;
            }

            uzunluk = Olcu(body, eksen);

            // Boru: kesit = çap.
            if (enBuyukCap > 0 && yonler.Count == 0)
            {
                kesit = "Ø" + Sw.Mm(Math.Round(enBuyukCap, 1));
                return;
            }

            // Kesit yönü: eksene dik en uzun düz kenar; yoksa eksene dik herhangi bir yön.
            double uzak = 0; double[] kesitKenari = null;
            // An edge counts as perpendicular when |cos| with the axis is below 0.01, which is
            // within about 0.57° of a right angle. The longest such edge sets the first section
            // direction, so for a 50x30 box it lies along the 50 side.
            for (int i = 0; i < yonler.Count; i++)
            {
                double c = Math.Abs(yonler[i][0] * eksen[0] + yonler[i][1] * eksen[1] + yonler[i][2] * eksen[2]);
                if (c < 0.01 && uzunlar[i] > uzak)
                {
                    uzak = uzunlar[i];
                    kesitKenari = yonler[i];
                }
            }
            if (kesitKenari == null)
            {
                // The helper vector is X unless the axis lies mostly along X, in which case it is
                // Y. This keeps g from being nearly parallel to the axis, so the cross product g ×
                // eksen is a usable perpendicular.
                var g = Math.Abs(eksen[0]) < 0.9 ? new[] { 1.0, 0, 0 } : new[] { 0.0, 1, 0 };
                kesitKenari = Birim(new[] { g[1] * eksen[2] - g[2] * eksen[1],
                                            g[2] * eksen[0] - g[0] * eksen[2],
                                            g[0] * eksen[1] - g[1] * eksen[0] });
            }
            // eksen × kesitKenari gives the second direction, perpendicular to both the axis and
            // the first section direction.
            double[] kesitKenari2 = Birim(new[] { eksen[1] * kesitKenari[2] - eksen[2] * kesitKenari[1],
                                                  eksen[2] * kesitKenari[0] - eksen[0] * kesitKenari[2],
                                                  eksen[0] * kesitKenari[1] - eksen[1] * kesitKenari[0] });
            // Only outer extents are measured, so an L angle 50x50x5 comes out as "50x50" and wall
            // thickness is lost. The larger extent is written first, so 30 and 50 give "50x30".
            double u1 = Math.Round(Olcu(body, kesitKenari), 1);
            double u2 = Math.Round(Olcu(body, kesitKenari2), 1);
            kesit = Sw.Mm(Math.Max(u1, u2)) + "x" + Sw.Mm(Math.Min(u1, u2));
        }

        /// <summary>
        /// Walks only the top-level feature list, following FirstFeature and then GetNextFeature
        /// until null. It returns on the first weld-member feature it finds.
        /// </summary>
        private static bool KaynakliYapi(ModelDoc2 m)
        {
            // Kaynaklı yapı elemanı özellik ağacında WeldMemberFeat olarak görünür.
            for (Feature f = m.FirstFeature() as Feature; f != null; f = f.GetNextFeature() as Feature)
            {
                string tip = f.GetTypeName2();
                if (tip == "WeldMemberFeat")
                {
                    return true;
                }
            }
            return false;
        }

        // -------------------------------------------------------------- toplama (ortak)

        // Parçaları dolaşıp profil kalemlerini çıkarır. GUI ve CLI aynı yoldan geçer; böylece
        // pencerede görünen liste kaydedilen xlsx'le birebir aynı olur.
        public static List<ProfilKalem> Topla(string kaynak, bool alt, string anahtar, bool hepsi, Action<string> log, List<string> hata, out string ad)
        {
            // Keywords are split on commas or semicolons, then trimmed, emptied entries dropped
            // and folded with Sade. A null anahtar uses the default list. An anahtar with no words
            // leaves the list empty, so no name matches.
            var anahtarlar = new List<string>();
            foreach (var k in (anahtar ?? VarsayilanAnahtar).Split(new[] { ',', ';' }))
            {
                if (k.Trim().Length > 0)
                {
                    anahtarlar.Add(Sade(k.Trim()));
                }
            }

            // Both collections hold the same ProfilKalem objects, so raising Adet through birikim
            // also changes the row in kalemler. kalemler keeps first-seen order until the sort at
            // the end.
            var birikim = new Dictionary<string, ProfilKalem>(StringComparer.OrdinalIgnoreCase);
            var kalemler = new List<ProfilKalem>();
            // Every part is released with o.Birak. The two continue paths call it themselves
            // because continue skips the call after the try/catch.
            using (var o = new Oturum(kaynak, alt, log))
            {
                ad = Ortak.KaynakAdi(o.Kaynak);

                // Tek parça + "profil" eşleşmiyor: kullanıcı açıkça o parçayı işletmek istiyor.
                bool tekEsleme = !o.KaynakMontaj && o.Kok == null;

                int sayi = 0;
                foreach (var b in o.Parcalar)
                {
                    sayi++;
                    try
                    {
                        // Outside assemblies this forces a match whenever hepsi and tekEsleme are
                        // both off. Together with the next check, a part is dropped only when the
                        // source is an assembly, hepsi is off, the name contains no keyword and
                        // the part has no weld member.
                        bool esleme = anahtarlar.Exists(s => Sade(b.Ad).Contains(s));
                        if (!hepsi && !tekEsleme && !esleme && !o.KaynakMontaj)
                        {
                            esleme = true;
                        }

                        // The model has to be obtained before the weld-member check because
                        // KaynakliYapi reads its feature tree.
                        var m = o.Model(b);
                        bool kaynakli = KaynakliYapi(m);
                        if (!hepsi && !tekEsleme && !esleme && !kaynakli)
                        {
                            o.Birak(b);
                            continue;
                        }

                        ParcaBilgi bilgi = Sw.Oku(m, b.Konfig);
                        // Only visible solid bodies are listed. Each one becomes a measured piece.
                        object[] govdeler = ((PartDoc)m).GetBodies2((int)swBodyType_e.swSolidBody, true) as object[];
                        if (govdeler == null || govdeler.Length == 0)
                        {
                            hata.Add(b.Ad + " (katı gövde yok)");
                            o.Birak(b);
                            continue;
                        }

                        // Dosya adındaki üretim adedi (5AD) tek parça işlenirken hesaba katılır.
                        int adet = b.Adet * (tekEsleme ? AddanAdet(b.Ad) : 1);
                        // Tek gövdeli parçada kesit dosya adında yazılıysa o kullanılır; çok gövdeli
                        // parçada (kaynaklı çerçeve) ad tek kesite yetmez: orada gerçek ölçüm kullanılır.
                        string kesitAd = govdeler.Length == 1 ? AddanKesit(b.Ad) : null;

                        foreach (Body2 gov in govdeler)
                        {
                            double uzunluk;
                            string kesit;
                            Olc(gov, out uzunluk, out kesit);
                            // A body whose length cannot be measured is logged and skipped, while
                            // the other bodies of the same part are still processed.
                            if (uzunluk <= 0)
                            {
                                hata.Add(b.Ad + " (boy ölçülemedi)");
                                continue;
                            }
                            // Mass is kept only for single-body parts. A multi-body part gets 0,
                            // which leaves its weight cells blank in the sheet.
                            var k = new ProfilKalem
                            {
                                Ad = b.Ad,
                                Kesit = kesitAd ?? kesit,
                                Malzeme = bilgi.Malzeme.Length > 0 ? bilgi.Malzeme : "Malzeme tanımsız",
                                Uzunluk = Math.Round(uzunluk, 1),
                                Adet = adet,
                                Kutle = govdeler.Length == 1 ? bilgi.Kutle : 0,
                            };
                            if (tekEsleme && AddanAdet(b.Ad) > 1)
                            {
                                k.Not = "adet dosya adından";
                            }
                            // For a single-part multi-body source this note overwrites the
                            // file-name note set just above.
                            if (govdeler.Length > 1)
                            {
                                k.Not = "çok gövdeli parça";
                            }
                            // The key joins name, section and length formatted with the current
                            // culture, and it is compared case-insensitively. A frame with four
                            // 500 mm 40x40 legs therefore collapses into one row whose Adet is 4 ×
                            // adet.
                            string anah = k.Ad + "|" + k.Kesit + "|" + k.Uzunluk.ToString("0.0");
                            if (birikim.TryGetValue(anah, out var mevcut))
                            {
                                mevcut.Adet += k.Adet;          // aynı profilden birden çok gövde varsa toplanır
                            }
                            else
                            {
                                birikim[anah] = k;
                                kalemler.Add(k);
                            }
                        }
                        // The progress line is written only after a part succeeds. A failure
                        // writes its own line in the catch below.
                        log("[" + sayi + "/" + o.Parcalar.Count + "] " + b.Ad);
                    }
                    catch (Exception e)
                    {
                        hata.Add(b.Ad + " (" + e.Message + ")");
                        log("[" + sayi + "/" + o.Parcalar.Count + "] " + b.Ad + "  okunamadı: " + e.Message);
                    }
                    o.Birak(b);
                }
            }

            // Rows are sorted by Grup, then by length from longest to shortest, then by name. The
            // same order reaches the sheets and the per-group piece lists.
            kalemler.Sort((a, b) =>
            {
                int f = string.Compare(a.Grup, b.Grup, StringComparison.CurrentCultureIgnoreCase);
                if (f != 0)
                {
                    return f;
                }
                f = b.Uzunluk.CompareTo(a.Uzunluk);
                return f != 0 ? f : string.Compare(a.Ad, b.Ad, StringComparison.CurrentCultureIgnoreCase);
            });
            return kalemler;
        }

        // ------------------------------------------------------------------------ optimizasyon

        // Parçaları stok boylarına yerleştirir: İlk Uyan ve alt küme araması denenir, daha az
        // boy kullanan alınır. Aynı dizilişteki çubuklar tek kayıtta gruplanır (Tekrar).
        public static List<Cubuk> Diz(List<double> parcalar, double boy, double testere, double uc, List<double> sigmayan)
        {
            // Each piece is charged its length plus one kerf, while the last cut needs no kerf, so
            // one kerf is added back to the capacity. For example, boy 6000, uc 10 and testere 3
            // give kap 5983. Three 1990 pieces use 3 × 1993 = 5979, which fits, and their real use
            // is 5970 + 6 = 5976, which is within 5980.
            double kap = boy - 2 * uc + testere;
            var sigan = new List<double>();
            foreach (double p in parcalar)
            {
                // A piece longer than kap − testere can never fit. It is appended to the caller's
                // sigmayan list and left out of the plan. With kap 5983, 5980 still fits but 5981
                // does not.
                if (p + testere > kap + 1e-9)
                {
                    sigmayan.Add(p);
                }
                else
                {
                    sigan.Add(p);
                }
            }
            // The pieces are sorted longest first, which both algorithms rely on. IlkSigan becomes
            // first-fit decreasing, and AltKume opens each bar with kalan[0], the longest
            // remaining piece.
            sigan.Sort();
            sigan.Reverse();

            var ilk = IlkSigan(sigan, kap, testere);

            // Alt küme araması süre ve bellek için yalnız parça sayısı × kapasite sınırın altındaysa yapılır.
            var alt = sigan.Count * (long)kap <= 60000000L ? AltKume(sigan, kap, testere) : null;
            // On a tie in bar count, the subset plan is preferred.
            var cubuklar = alt != null && alt.Count <= ilk.Count ? alt : ilk;

            var gruplu = new List<Cubuk>();
            var idx = new Dictionary<string, Cubuk>();
            // Bars with the same Imza are merged. The first such bar is kept and its Tekrar is
            // incremented for each later duplicate.
            foreach (Cubuk c in cubuklar)
            {
                if (idx.TryGetValue(c.Imza, out var g))
                {
                    g.Tekrar++;
                }
                else
                {
                    idx[c.Imza] = c;
                    gruplu.Add(c);
                }
            }
            return gruplu;
        }

        /// <summary>
        /// First fit: each piece goes into the first bar whose Dolu plus piece plus kerf stays
        /// within kap, with a 1e-9 tolerance. Otherwise it opens a new bar. Cuts are appended in
        /// input order, so each bar's Kesim stays longest first.
        /// </summary>
        private static List<Cubuk> IlkSigan(List<double> p, double kap, double testere)
        {
            var cubuklar = new List<Cubuk>();
            foreach (double d in p)
            {
                Cubuk en = null;
                foreach (Cubuk c in cubuklar)
                {
                    if (c.Dolu + d + testere <= kap + 1e-9)
                    {
                        en = c;
                        break;
                    }
                }
                if (en == null)
                {
                    en = new Cubuk();
                    cubuklar.Add(en);
                }
                en.Kesim.Add(d);
                en.Dolu += d + testere;
            }
            return cubuklar;
        }

        // Her boy kalan en uzun parçayla açılır; kalan boşluk, onu en çok dolduran alt
        // kümeyle (0/1 sırt çantası DP'si) doldurulur.
        private static List<Cubuk> AltKume(List<double> p, double kap, double testere)
        {
            var cubuklar = new List<Cubuk>();
            // Works on a copy, so the caller's list is not changed.
            var kalan = new List<double>(p);
            while (kalan.Count > 0)
            {
                var c = new Cubuk();
                double en = kalan[0];
                kalan.RemoveAt(0);
                c.Kesim.Add(en);
                c.Dolu = en + testere;

                // The free space is floored to whole millimetres because the subset search indexes
                // arrays by integer mm.
                int bos = (int)Math.Floor(kap - c.Dolu + 1e-9);
                // When no whole millimetre is left, or no pieces remain, the bar holds only its
                // opening piece.
                if (bos > 0 && kalan.Count > 0)
                {
                    // Boyutlar yukarı yuvarlanır; böylece seçilen küme kapasiteyi aşmaz.
                    var boyut = new int[kalan.Count];
                    for (int i = 0; i < boyut.Length; i++)
                    {
                        // Each piece plus kerf is rounded up, and the 1e-9 keeps a value like
                        // 1993.0000000001 from becoming 1994. For example, 1234.5 with a 3 mm kerf
                        // gives 1238. Floored space and rounded-up sizes never overfill a bar,
                        // though a fit within a fraction of a millimetre can be missed.
                        boyut[i] = (int)Math.Ceiling(kalan[i] + testere - 1e-9);
                    }
                    // secim[j] stores the index of the item that first made sum j reachable, and
                    // −1 means unreached.
                    var secim = new int[bos + 1];
                    for (int j = 1; j <= bos; j++)
                    {
                        secim[j] = -1;
                    }
                    var olusur = new bool[bos + 1];
                    olusur[0] = true;
                    // This is a 0/1 subset-sum. j runs downward so that olusur[j − boyut[i]] still
                    // reflects only items before i, which means each item is used at most once.
                    // Because only the first reaching item is stored, backtracking visits strictly
                    // decreasing, distinct indices. For example, with space 2980 and sizes 2003,
                    // 1003 and 903, the best reachable sum is 2906, made from 2003 and 903.
                    for (int i = 0; i < boyut.Length; i++)
                    {
                        for (int j = bos; j >= boyut[i]; j--)
                        {
                            if (!olusur[j] && olusur[j - boyut[i]])
                            {
                                olusur[j] = true;
                                secim[j] = i;
                            }
                        }
                    }
                    int toplam = bos;
                    // Pick the largest reachable fill at or below bos. If none is reachable, toplam
                    // reaches 0 and nothing is added.
                    while (toplam > 0 && !olusur[toplam])
                    {
                        toplam--;
                    }
                    var secilen = new List<int>();
                    // This follows secim back from the chosen sum and collects one item index per
                    // step until 0 is reached.
                    while (toplam > 0)
                    {
                        secilen.Add(secim[toplam]);
                        toplam -= boyut[secim[toplam]];
                    }
                    secilen.Sort();

                    // Indices are removed from highest to lowest so that each RemoveAt leaves the
                    // indices still pending unchanged.
                    for (int k = secilen.Count - 1; k >= 0; k--)
                    {
                        c.Kesim.Add(kalan[secilen[k]]);
                        c.Dolu += kalan[secilen[k]] + testere;
                        kalan.RemoveAt(secilen[k]);
                    }
                    // Cuts are re-sorted longest first, which the run-length text in Calistir and
                    // the drawing expect.
                    c.Kesim.Sort();
                    c.Kesim.Reverse();
                }
                cubuklar.Add(c);
            }
            return cubuklar;
        }

        /// <summary>
        /// Draws one 34 px row per grouped bar on an 1100 px wide image, scaled so the stock length
        /// spans 1044 px. For example, a 6000 mm stock gives about 0.174 px per mm. The full bar is
        /// filled with the waste colour first. Cuts are drawn over it starting at uc and advancing
        /// by cut plus kerf, so the gaps and the tail show as waste.
        /// </summary>
        private static Bitmap Sema(List<Cubuk> cubuklar, double boy, double testere, double uc)
        {
            const int en = 1100;
            const int yukseklik = 34;
            const int solBosluk = 46;
            // With no bars the image would be only 8 px high, so Calistir calls this only when
            // there is at least one bar.
            var img = new Bitmap(en, cubuklar.Count * yukseklik + 8);
            using (Graphics g = Graphics.FromImage(img))
            using (var font = new Font("Segoe UI", 8f))
            using (var dolgu = new SolidBrush(Color.FromArgb(219, 234, 254)))
            using (var atik = new SolidBrush(Color.FromArgb(254, 226, 226)))
            using (var kalem = new Pen(Color.FromArgb(37, 99, 235)))
            using (var iz = new Pen(Color.FromArgb(100, 116, 139)))
            {
                g.Clear(Color.White);
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                double olcek = (en - solBosluk - 10) / boy;

                using (var hizalama = new StringFormat { Alignment = StringAlignment.Center,
                                                      LineAlignment = StringAlignment.Center,
                                                      FormatFlags = StringFormatFlags.NoWrap })
                for (int i = 0; i < cubuklar.Count; i++)
                {
                    Cubuk c = cubuklar[i];
                    int y = 4 + i * yukseklik;
                    // The repeat count is written in the left margin, followed by ×.
                    g.DrawString(c.Tekrar + " ×", font, Brushes.Black, 4, y + 6);
                    g.FillRectangle(atik, solBosluk, y, (float)(boy * olcek), yukseklik - 10);

                    double x = uc;
                    foreach (double k in c.Kesim)
                    {
                        var dikd = new RectangleF((float)(solBosluk + x * olcek), y, (float)(k * olcek), yukseklik - 10);
                        g.FillRectangle(dolgu, dikd);
                        g.DrawRectangle(kalem, dikd.X, dikd.Y, dikd.Width, dikd.Height);
                        string yaz = k.ToString("0.#", Sw.Tr);
                        // A cut's length is written only when its text fits inside its rectangle
                        // with a 2 px margin. Narrow cuts stay unlabelled.
                        if (g.MeasureString(yaz, font).Width < dikd.Width - 2)
                        {
                            g.DrawString(yaz, font, Brushes.Black, dikd, hizalama);
                        }
                        x += k + testere;
                    }
                    g.DrawRectangle(iz, solBosluk, y, (float)(boy * olcek), yukseklik - 10);
                }
            }
            return img;
        }

        // -------------------------------------------------------------------- giriş noktası

        public static int Calistir(string[] args, Action<string> logSink, out string summary)
        {
            // summary is set first so the out parameter has a value on every return path.
            summary = "";
            Action<string> log = Ortak.Saatli(logSink);
            try
            {
                string yol = null, cikis = null, anahtar = null;
                bool alt = false, hepsi = false, optimize = false;
                double boy = 6000, testere = 3, uc = 0;
                // Unknown flags are ignored. The first argument without "--" becomes the source
                // path and later ones are dropped. A value flag that is the last argument is
                // ignored, so its default stays: 6000 mm stock, 3 mm kerf and 0 mm end trim.
                for (int i = 0; i < args.Length; i++)
                {
                    string a = args[i];
                    if (a == "--alt")
                    {
                        alt = true;
                    }
                    else if (a == "--hepsi")
                    {
                        hepsi = true;
                    }
                    else if (a == "--optimize")
                    {
                        optimize = true;
                    }
                    else if (a == "--out" && i + 1 < args.Length)
                    {
                        cikis = args[++i];
                    }
                    else if (a == "--anahtar" && i + 1 < args.Length)
                    {
                        anahtar = args[++i];
                    }
                    else if (a == "--boy" && i + 1 < args.Length)
                    {
                        boy = Sw.Sayi(args[++i]);
                    }
                    else if (a == "--testere" && i + 1 < args.Length)
                    {
                        testere = Sw.Sayi(args[++i]);
                    }
                    else if (a == "--uc" && i + 1 < args.Length)
                    {
                        uc = Sw.Sayi(args[++i]);
                    }
                    else if (!a.StartsWith("--") && yol == null)
                    {
                        yol = a;
                    }
                }

                // Limits are checked only with --optimize. They keep the capacity used by Diz
                // positive: a stock length from 100 to 20000 mm, a kerf from 0 to 20 mm, and twice
                // the end trim shorter than the stock.
                if (optimize)
                {
                    if (boy < 100 || boy > 20000)
                    {
                        throw new Exception("Stok boyu 100 ile 20000 mm arasında olmalı.");
                    }
                    if (testere < 0 || testere > 20)
                    {
                        throw new Exception("Testere payı 0 ile 20 mm arasında olmalı.");
                    }
                    if (uc < 0 || uc * 2 >= boy)
                    {
                        throw new Exception("Uç payı stok boyuna göre fazla büyük.");
                    }
                }

                cikis = Ortak.Klasor(cikis);
                var hata = new List<string>();
                var kalemler = Topla(yol, alt, anahtar, hepsi, log, hata, out string ad);
                // An empty result becomes an exception, so the catch below returns 1 with the
                // message.
                if (kalemler.Count == 0)
                {
                    throw new Exception("Kaynakta profil parçası bulunamadı. Adında \""
                        + (anahtar ?? VarsayilanAnahtar) + "\" geçen ya da kaynaklı yapı olan parça yok.");
                }

                var x = new XlsxYazici();
                var liste = x.Ekle("Kesim Listesi");
                // The last argument of Yaz is a style number passed on to XlsxYazici.
                liste.Yaz(0, 0, "Profil Kesim Listesi — " + ad, 4);
                liste.Yukseklik(0, 28);
                liste.Yaz(1, 0, DateTime.Now.ToString("dd.MM.yyyy HH:mm"), 6);

                string[] baslik = {
                    "Sıra", "Profil", "Malzeme", "Uzunluk (mm)", "Adet",
                    "Toplam uzunluk (mm)", "Parça adı", "Birim ağırlık (kg)", "Toplam ağırlık (kg)", "Not",
                };
                double[] gen = { 6, 16, 22, 12, 8, 14, 50, 11, 12, 22 };
                for (int i = 0; i < baslik.Length; i++)
                {
                    liste.Yaz(3, i, baslik[i], 1);
                    liste.Genislik(i, gen[i]);
                }
                liste.Yukseklik(3, 32);
                liste.BasligiDondur(4);

                // Data starts at row 4, so r − 3 numbers the rows 1, 2 and so on.
                int r = 4, toplamAdet = 0;
                // Groups are ordered by Grup case-insensitively, so the summary and optimisation
                // sheets follow that order. Inside a group, rows keep the cut-list order.
                var gruplar = new SortedDictionary<string, List<ProfilKalem>>(StringComparer.CurrentCultureIgnoreCase);
                foreach (ProfilKalem k in kalemler)
                {
                    liste.Yaz(r, 0, r - 3, 3);
                    liste.Yaz(r, 1, k.Kesit, 5);
                    liste.Yaz(r, 2, k.Malzeme, 2);
                    liste.Yaz(r, 3, k.Uzunluk, 3);
                    liste.Yaz(r, 4, k.Adet, 3);
                    liste.Yaz(r, 5, Math.Round(k.Uzunluk * k.Adet, 1), 3);
                    liste.Yaz(r, 6, k.Ad, 2);
                    liste.Yaz(r, 7, k.Kutle > 0 ? Math.Round(k.Kutle, 3) : (object)"", 3);
                    liste.Yaz(r, 8, k.Kutle > 0 ? Math.Round(k.Kutle * k.Adet, 3) : (object)"", 3);
                    liste.Yaz(r, 9, k.Not, 2);
                    toplamAdet += k.Adet;
                    if (!gruplar.TryGetValue(k.Grup, out var grup))
                    {
                        gruplar[k.Grup] = grup = new List<ProfilKalem>();
                    }
                    grup.Add(k);
                    r++;
                }

                var ozet = x.Ekle("Özet");
                ozet.Yaz(0, 0, "Profil özeti — " + ad, 4);
                ozet.Yukseklik(0, 28);
                // With optimisation the summary has eight columns, including bars needed and
                // waste, and weight moves to column 7. Without it, weight is column 4.
                string[] oz = optimize
                    ? new[] { "Profil", "Malzeme", "Parça adedi", "Toplam uzunluk (m)",
                              "Gereken boy (" + Sw.Mm(boy) + " mm)", "Fire (m)", "Fire (%)", "Toplam ağırlık (kg)" }
                    : new[] { "Profil", "Malzeme", "Parça adedi", "Toplam uzunluk (m)", "Toplam ağırlık (kg)" };
                for (int i = 0; i < oz.Length; i++)
                {
                    ozet.Yaz(2, i, oz[i], 1);
                    ozet.Genislik(i, i == 1 ? 24 : i == 0 ? 18 : 15);
                }
                ozet.Yukseklik(2, 32);

                // optsayfa is null without --optimize. Every later use comes after the continue
                // that ends non-optimised groups.
                XlsxYazici.Sayfa optsayfa = optimize ? x.Ekle("Optimizasyon") : null;
                int sr = 0, ozr = 3;
                int boysayi = 0; double fireMm = 0, toplamStokBoyu = 0;
                var sigmayan = new List<string>();
                if (optimize)
                {
                    optsayfa.Yaz(0, 0, "Profil Optimizasyonu — " + ad, 4);
                    optsayfa.Yukseklik(0, 28);
                    optsayfa.Yaz(1, 0, "Stok boyu " + Sw.Mm(boy) + " mm  ·  testere payı "
                        + Sw.Mm(testere) + " mm  ·  uç payı " + Sw.Mm(uc) + " mm", 6);
                    optsayfa.Genislik(0, 8);
                    optsayfa.Genislik(1, 90);
                    optsayfa.Genislik(2, 14);
                    optsayfa.Genislik(3, 12);
                    sr = 3;
                }

                foreach (var g in gruplar)
                {
                    double uz = 0, kutle = 0;
                    int adet = 0;
                    // Each item is expanded into one entry per unit, so a 1200 mm item with Adet 3
                    // adds three 1200 entries.
                    var parcalar = new List<double>();
                    foreach (ProfilKalem k in g.Value)
                    {
                        uz += k.Uzunluk * k.Adet;
                        kutle += k.Kutle * k.Adet;
                        adet += k.Adet;
                        for (int i = 0; i < k.Adet; i++)
                        {
                            parcalar.Add(k.Uzunluk);
                        }
                    }
                    // Section and material are taken from the group's first item.
                    ozet.Yaz(ozr, 0, g.Value[0].Kesit, 5);
                    ozet.Yaz(ozr, 1, g.Value[0].Malzeme, 2);
                    ozet.Yaz(ozr, 2, adet, 3);
                    ozet.Yaz(ozr, 3, Math.Round(uz / 1000, 2), 3);
                    if (!optimize)
                    {
                        ozet.Yaz(ozr, 4, kutle > 0 ? Math.Round(kutle, 2) : (object)"", 3);
                        ozr++;
                        continue;
                    }

                    var sigmayanlar = new List<double>();
                    var cubuklar = Diz(parcalar, boy, testere, uc, sigmayanlar);
                    int boyAdet = 0;
                    double kullanilan = 0;
                    foreach (Cubuk c in cubuklar)
                    {
                        boyAdet += c.Tekrar;
                        foreach (double p in c.Kesim)
                        {
                            kullanilan += p * c.Tekrar;
                        }
                    }
                    // Waste is the stock bought minus the cut lengths, so kerfs and end trims
                    // count as waste. Pieces too long for the stock appear in neither value. For
                    // example, two 6000 mm bars with cuts totalling 11500 give 500 mm, or 4.2%.
                    double fire = boyAdet * boy - kullanilan;
                    boysayi += boyAdet;
                    fireMm += fire;
                    toplamStokBoyu += boyAdet * boy;
                    foreach (double p in sigmayanlar)
                    {
                        sigmayan.Add(g.Key + ": " + Sw.Mm(p) + " mm");
                    }

                    ozet.Yaz(ozr, 4, boyAdet, 3);
                    ozet.Yaz(ozr, 5, Math.Round(fire / 1000, 2), 3);
                    // The percentage is left blank when no bar is needed, for example when every
                    // piece is too long.
                    ozet.Yaz(ozr, 6, boyAdet > 0 ? Math.Round(100 * fire / (boyAdet * boy), 1) : (object)"", 3);
                    ozet.Yaz(ozr, 7, kutle > 0 ? Math.Round(kutle, 2) : (object)"", 3);
                    ozr++;

                    // Bu profilin kesim planı (liste ve şema)
                    optsayfa.Yaz(sr, 0, g.Key + "   —   " + boyAdet + " boy, fire "
                        + (boyAdet > 0 ? (100 * fire / (boyAdet * boy)).ToString("0.#", Sw.Tr) : "0") + " %", 4);
                    optsayfa.Yukseklik(sr, 26);
                    sr++;
                    optsayfa.Satir(sr, 1, new object[] { "Boy adedi", "Kesimler (mm)", "Kullanılan (mm)", "Artan (mm)" });
                    sr++;

                    foreach (Cubuk c in cubuklar)
                    {
                        var bicim = new StringBuilder();
                        double kesimToplami = 0;
                        // Consecutive cuts within 0.05 mm of a run's first cut are joined into "n
                        // × length". This works because each bar's cuts are sorted longest first.
                        // For example, 1500, 1500, 800 becomes "2 × 1500 + 800".
                        for (int i = 0; i < c.Kesim.Count;)
                        {
                            int j = i;
                            while (j < c.Kesim.Count && Math.Abs(c.Kesim[j] - c.Kesim[i]) < 0.05)
                            {
                                j++;
                            }
                            if (bicim.Length > 0)
                            {
                                bicim.Append("  +  ");
                            }
                            bicim.Append((j - i > 1 ? (j - i) + " × " : "") + c.Kesim[i].ToString("0.#", Sw.Tr));
                            for (int t = i; t < j; t++)
                            {
                                kesimToplami += c.Kesim[t];
                            }
                            i = j;
                        }
                        optsayfa.Yaz(sr, 0, c.Tekrar, 3);
                        optsayfa.Yaz(sr, 1, bicim.ToString(), 2);
                        optsayfa.Yaz(sr, 2, Math.Round(kesimToplami, 1), 3);
                        // Leftover is the stock minus the cuts, one kerf per cut and both end
                        // trims, clamped at 0. For example, boy 6000, uc 10, testere 3 and cuts
                        // 3000 + 2000 give 6000 − 5000 − 6 − 20 = 974.
                        optsayfa.Yaz(sr, 3, Math.Max(0, Math.Round(boy - kesimToplami - c.Kesim.Count * testere - 2 * uc, 1)), 3);
                        sr++;
                    }

                    if (sigmayanlar.Count > 0)
                    {
                        optsayfa.Yaz(sr, 1, "Stok boyuna sığmayan " + sigmayanlar.Count + " parça var (Özet'e dahil değil).", 6);
                        sr++;
                    }

                    if (cubuklar.Count > 0)
                    {
                        using (Bitmap img = Sema(cubuklar, boy, testere, uc))
                        {
                            optsayfa.Resim(sr, 1, img, 630, 2000);
                        }
                        sr++;
                    }
                    sr++;
                }

                // The file prefix depends on the mode. The path returned by Kaydet, not the one
                // built here, is shown in the summary.
                string hedef = Path.Combine(cikis, (optimize ? "PROFIL_OPTIMIZASYON_" : "PROFIL_KESIM_LISTESI_") + Ortak.GuvenliAd(ad) + ".xlsx");
                hedef = x.Kaydet(hedef);

                var s = new StringBuilder();
                s.AppendLine("Profil     : " + kalemler.Count + " kalem, " + toplamAdet + " adet, " + gruplar.Count + " kesit");
                if (optimize)
                {
                    // The overall waste is weighted by the stock used across all groups, not
                    // averaged per group.
                    s.AppendLine("Gereken    : " + boysayi + " boy (" + Sw.Mm(boy) + " mm), fire "
                        + (toplamStokBoyu > 0 ? (100 * fireMm / toplamStokBoyu).ToString("0.#", Sw.Tr) : "0") + " %");
                }
                s.Append("Dosya      : " + Path.GetFileName(hedef));
                SacDegisken.Liste(s, "Stok boyuna sığmayan parçalar", sigmayan);
                SacDegisken.Liste(s, "Sorunlu parçalar", hata);
                s.Append("\n\nKlasör: " + cikis);
                summary = s.ToString();
                return 0;
            }
            catch (Exception e)
            {
                summary = "HATA: " + e.Message;
                return 1;
            }
        }
    }
}

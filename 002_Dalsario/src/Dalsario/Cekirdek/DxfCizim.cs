/*
 * Reads a DXF text drawing into a flat list of entities, computes its bounding box, places copies
 * at a given position, writes entity lists back out as DXF, and draws a preview bitmap. Oku pairs
 * group-code lines with value lines and walks only the ENTITIES section. Lines, circles and arcs
 * keep their own fields, while polylines, ellipses and splines become 'P' entities holding a flat
 * x,y,x,y point list in Nokta. Oku ends by calling Sinir, and Yerlestir and Cevir read the
 * MinX..MaxY bounds that Sinir sets.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Text;

namespace Dalsario.Cekirdek {
    // ---------- ÇİZİM OKUMA / YAZMA (DXF) ----------
    public class DxfCizim {
        /// <summary>
        /// Tur decides which fields matter: X1..Y2 for 'L', X1, Y1 and R for 'C', the same plus A1
        /// and A2 in degrees for 'A', and Nokta for 'P'.
        /// </summary>
        public List<DxfOge> Ogeler = new List<DxfOge>();
        /// <summary>
        /// Valid only after Sinir has run; an empty drawing yields all zeros.
        /// </summary>
        public double MinX, MinY, MaxX, MaxY;
        /// <summary>
        /// Width of the box, e.g. MinX=-5 and MaxX=15 give En=20.
        /// </summary>
        public double En { get { return MaxX - MinX; } }
        public double Boy { get { return MaxY - MinY; } }

        /// <summary>
        /// Invariant culture, so "1.5" parses with a dot whatever the machine's locale is.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static DxfCizim Oku(string path) {
            // In DXF each group code sits on one line and its value on the next.
            string[] sat = File.ReadAllLines(path, Encoding.Default);
            // kod-değer çiftleri
            List<KeyValuePair<int, string>> p = new List<KeyValuePair<int, string>>(sat.Length / 2);
            // The stride stays at two, so a pair whose code line is not an integer is dropped
            // along with its value line, and an odd trailing line is ignored.
            for (int i = 0; i + 1 < sat.Length; i += 2) {
                int kod;
                if (!int.TryParse(sat[i].Trim(), out kod)) continue;
                p.Add(new KeyValuePair<int, string>(kod, sat[i + 1].Trim()));
            }

            DxfCizim c = new DxfCizim();
            // ENTITIES bölümünü bul
            int k = 0;
            // Looks for a 0/SECTION pair directly followed by 2/ENTITIES and leaves k just past
            // both; if there is none, k stops on the last pair.
            for (; k + 1 < p.Count; k++) {
                if (p[k].Key == 0 && p[k].Value == "SECTION" && p[k + 1].Key == 2 && p[k + 1].Value == "ENTITIES") { k += 2; break; }
            }

            // poli and tumBul carry state across iterations. POLYLINE opens a polyline, each
            // VERTEX appends to it, and SEQEND finishes it; a VERTEX with no open POLYLINE is
            // ignored.
            DxfOge poli = null;
            List<double> tumBul = null;
            while (k < p.Count) {
                if (p[k].Key != 0) { k++; continue; }
                string tur = p[k].Value;
                if (tur == "ENDSEC" || tur == "EOF") break;
                // bas..son is the half-open range of this entity's pairs, ending at the next
                // code-0 pair; the helpers search only inside it.
                int bas = k + 1, son = bas;
                while (son < p.Count && p[son].Key != 0) son++;

                if (tur == "LINE") {
                    DxfOge o = Yeni(p, bas, son, 'L');
                    // A missing coordinate reads as 0 through D.
                    o.X1 = D(p, bas, son, 10); o.Y1 = D(p, bas, son, 20); o.X2 = D(p, bas, son, 11); o.Y2 = D(p, bas, son, 21);
                    c.Ogeler.Add(o);
                } else if (tur == "CIRCLE" || tur == "ARC") {
                    DxfOge o = Yeni(p, bas, son, tur == "ARC" ? 'A' : 'C');
                    o.X1 = D(p, bas, son, 10); o.Y1 = D(p, bas, son, 20); o.R = D(p, bas, son, 40);
                    // Arc angles stay in degrees as in DXF; Sinir and Ciz convert them where
                    // needed.
                    if (tur == "ARC") { o.A1 = D(p, bas, son, 50); o.A2 = D(p, bas, son, 51); }
                    c.Ogeler.Add(o);
                } else if (tur == "LWPOLYLINE") {
                    DxfOge o = Yeni(p, bas, son, 'P');
                    List<double> xs = new List<double>(), ys = new List<double>(), bul = new List<double>();
                    for (int i = bas; i < son; i++) {
                        // Each code 10 starts a vertex with bulge 0, and a later 42 overwrites
                        // that vertex's bulge, which keeps bul aligned with xs. double.Parse
                        // throws on a malformed number here, unlike D.
                        if (p[i].Key == 10) { xs.Add(double.Parse(p[i].Value, Inv)); bul.Add(0); }
                        else if (p[i].Key == 20) { ys.Add(double.Parse(p[i].Value, Inv)); }
                        else if (p[i].Key == 42 && bul.Count > 0) { bul[bul.Count - 1] = double.Parse(p[i].Value, Inv); }
                        else if (p[i].Key == 70) o.Kapali = (int.Parse(p[i].Value) & 1) == 1;
                    }
                    o.Nokta = Kavisli(xs, ys, bul, o.Kapali);
                    c.Ogeler.Add(o);
                } else if (tur == "POLYLINE") {
                    poli = Yeni(p, bas, son, 'P');
                    // Bit 1 of the flags in code 70 marks a closed polyline.
                    poli.Kapali = ((int)D(p, bas, son, 70) & 1) == 1;
                    poli.Nokta = new List<double>();
                    tumBul = new List<double>();
                } else if (tur == "VERTEX" && poli != null) {
                    poli.Nokta.Add(D(p, bas, son, 10)); poli.Nokta.Add(D(p, bas, son, 20));
                    // A vertex without a 42 pair gets bulge 0 from D.
                    tumBul.Add(D(p, bas, son, 42));
                } else if (tur == "SEQEND" && poli != null) {
                    List<double> xs = new List<double>(), ys = new List<double>();
                    // Splits the flat list back into xs and ys so Kavisli can expand the bulges.
                    for (int i = 0; i + 1 < poli.Nokta.Count; i += 2) { xs.Add(poli.Nokta[i]); ys.Add(poli.Nokta[i + 1]); }
                    poli.Nokta = Kavisli(xs, ys, tumBul, poli.Kapali);
                    // A polyline that is never closed by SEQEND is not added.
                    c.Ogeler.Add(poli); poli = null;
                } else if (tur == "ELLIPSE") {
                    DxfOge o = Yeni(p, bas, son, 'P');
                    double mx = D(p, bas, son, 10), my = D(p, bas, son, 20), ux = D(p, bas, son, 11), uy = D(p, bas, son, 21);
                    double oran = D(p, bas, son, 40), t0 = D(p, bas, son, 41);
                    // Codes 41 and 42 are the start and end parameters, read here as t0 and t1.
                    // With no end parameter the curve runs a full turn. An end at or before the
                    // start is unwrapped by adding 2π.
                    double t1 = Var(p, bas, son, 42) ? D(p, bas, son, 42) : 2 * Math.PI;
                    if (t1 <= t0) t1 += 2 * Math.PI;
                    o.Nokta = new List<double>();
                    // One step per π/32 (5.625°), with at least 8 steps. A full turn gives 64
                    // steps and 65 points, the first and last coinciding.
                    int adim = Math.Max(8, (int)Math.Ceiling((t1 - t0) / (Math.PI / 32)));
                    for (int i = 0; i <= adim; i++) {
                        double t = t0 + (t1 - t0) * i / adim;
                        // The point is center + cos(t)·major + sin(t)·(ratio × major turned 90°).
                        // Here oran is the minor/major ratio and (ux,uy) is the major-axis vector.
                        o.Nokta.Add(mx + ux * Math.Cos(t) - uy * oran * Math.Sin(t));
                        o.Nokta.Add(my + uy * Math.Cos(t) + ux * oran * Math.Sin(t));
                    }
                    c.Ogeler.Add(o);
                } else if (tur == "SPLINE") {
                    DxfOge o = Yeni(p, bas, son, 'P');
                    o.Nokta = Spline(p, bas, son);
                    // A spline that yields fewer than two points is dropped.
                    if (o.Nokta.Count >= 4) c.Ogeler.Add(o);
                }
                // Resumes at the next code-0 pair.
                k = son;
            }
            c.Sinir();
            return c;
        }

        /// <summary>
        /// The layer comes from code 8 and the color from code 62. Without a 62 pair, Renk stays at
        /// its DxfOge default.
        /// </summary>
        private static DxfOge Yeni(List<KeyValuePair<int, string>> p, int s, int e, char tur) {
            DxfOge d = new DxfOge();
            d.Tur = tur;
            for (int i = s; i < e; i++) {
                if (p[i].Key == 8) d.Katman = p[i].Value;
                else if (p[i].Key == 62) int.TryParse(p[i].Value, out d.Renk);
            }
            return d;
        }
        private static bool Var(List<KeyValuePair<int, string>> p, int s, int e, int code) {
            for (int i = s; i < e; i++) if (p[i].Key == code) return true;
            return false;
        }
        /// <summary>
        /// Returns the first match only. An absent code or an unparsable value both give 0.
        /// </summary>
        private static double D(List<KeyValuePair<int, string>> p, int s, int e, int code) {
            for (int i = s; i < e; i++) if (p[i].Key == code) { double v; double.TryParse(p[i].Value, NumberStyles.Float, Inv, out v); return v; }
            return 0;
        }

        // köşe + buluç listesini düz nokta listesine çevir (arklar bağıl açıyla)
        private static List<double> Kavisli(List<double> xs, List<double> ys, List<double> bs, bool kapali) {
            // Bulge b equals tan(θ/4), so θ = 4·atan(b) is the included angle, counterclockwise
            // when positive. Example: (0,0)→(2,0) with b=1 gives θ=π, L=2 and R=1. Then g=0, so
            // the center is (1,0) and a1=π. adim is 24, and m=12 samples (1,-1).
            List<double> d = new List<double>();
            int n = Math.Min(xs.Count, ys.Count);
            for (int i = 0; i < n; i++) {
                d.Add(xs[i]); d.Add(ys[i]);
                // Past the last vertex the loop stops unless the shape is closed; then a final
                // segment, possibly an arc, leads back to vertex 0 without repeating that vertex.
                int j = i + 1; if (j >= n) { if (!kapali) break; else j = 0; }
                double b = i < bs.Count ? bs[i] : 0;
                // A straight segment needs only its start vertex.
                if (Math.Abs(b) < 1e-9) continue;
                double x1 = xs[i], y1 = ys[i], x2 = xs[j], y2 = ys[j];
                double th = 4 * Math.Atan(b);
                double L = Math.Sqrt((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1));
                // A zero-length segment has no arc to sample.
                if (L < 1e-9) continue;
                // R is negative for negative bulges. The signed R puts the center on the correct
                // side, and |R| is used as the sampling radius.
                double R = L / (2 * Math.Sin(th / 2));
                double g = Math.Atan2(y2 - y1, x2 - x1) + Math.PI / 2 - th / 2;
                double cx = x1 + R * Math.Cos(g), cy = y1 + R * Math.Sin(g);
                double a1 = Math.Atan2(y1 - cy, x1 - cx);
                // One sample per 7.5° at least, and never fewer than 2 segments. The loop skips
                // m=0 and m=adim because both vertices are already written.
                int adim = Math.Max(2, (int)Math.Ceiling(Math.Abs(th) / (Math.PI / 24)));
                for (int m = 1; m < adim; m++) {
                    double a = a1 + th * m / adim;
                    d.Add(cx + Math.Abs(R) * Math.Cos(a));
                    d.Add(cy + Math.Abs(R) * Math.Sin(a));
                }
            }
            return d;
        }

        // SPLINE: de Boor algoritmasıyla örnekle
        private static List<double> Spline(List<KeyValuePair<int, string>> p, int s, int e) {
            // Degree defaults to 3 unless code 71 is present. Codes 10/20 are control points, 40
            // knots, 41 weights and 11/21 fit points.
            int derece = 3;
            List<double> dugum = new List<double>(), px = new List<double>(), py = new List<double>(), w = new List<double>();
            List<double> gx = new List<double>(), gy = new List<double>();
            for (int i = s; i < e; i++) {
                double deger; double.TryParse(p[i].Value, NumberStyles.Float, Inv, out deger);
                int kod = p[i].Key;
                if (kod == 10) px.Add(deger);
                else if (kod == 20) py.Add(deger);
                else if (kod == 40) dugum.Add(deger);
                else if (kod == 41) w.Add(deger);
                else if (kod == 71) derece = (int)deger;
                else if (kod == 11) gx.Add(deger);
                else if (kod == 21) gy.Add(deger);
            }
            List<double> d = new List<double>();
            int n = Math.Min(px.Count, py.Count);
            // When there are too few control points or knots, the control points are returned as a
            // polyline, or the fit points if there are fewer than two control points.
            if (n < 2 || dugum.Count < n + derece + 1) {
                List<double> ex = n >= 2 ? px : gx, ey = n >= 2 ? py : gy;
                for (int i = 0; i < Math.Min(ex.Count, ey.Count); i++) { d.Add(ex[i]); d.Add(ey[i]); }
                return d;
            }
            // The valid parameter domain for n control points runs from knot[degree] to knot[n].
            double u0 = dugum[derece], u1 = dugum[n];
            // Example: n=7 at degree 3 gives (7-3)·12=48 steps and 49 points, never fewer than 16
            // steps.
            int adim = Math.Max(16, (n - derece) * 12);
            for (int sIdx = 0; sIdx <= adim; sIdx++) {
                double u = u0 + (u1 - u0) * sIdx / adim;
                // The last sample is pulled just below u1 so the span search stays in the final
                // span instead of stepping onto the end knot.
                if (sIdx == adim) u = u1 - 1e-9 * Math.Max(1, Math.Abs(u1));
                int k = derece;
                while (k < n - 1 && u >= dugum[k + 1]) k++;
                double[] qx = new double[derece + 1], qy = new double[derece + 1], qw = new double[derece + 1];
                // Loads the degree+1 control points that affect this span, premultiplied by their
                // weights so rational curves blend correctly; a missing weight counts as 1.
                for (int q = 0; q <= derece; q++) {
                    int idx = k - derece + q;
                    double ww = idx < w.Count ? w[idx] : 1;
                    qx[q] = px[idx] * ww; qy[q] = py[idx] * ww; qw[q] = ww;
                }
                // The de Boor triangle: each round blends neighboring points, and a zero-length
                // knot interval gives a blend factor of 0.
                for (int rr = 1; rr <= derece; rr++) {
                    for (int q = derece; q >= rr; q--) {
                        int idx = k - derece + q;
                        double denom = dugum[idx + derece - rr + 1] - dugum[idx];
                        double a = denom == 0 ? 0 : (u - dugum[idx]) / denom;
                        qx[q] = (1 - a) * qx[q - 1] + a * qx[q];
                        qy[q] = (1 - a) * qy[q - 1] + a * qy[q];
                        qw[q] = (1 - a) * qw[q - 1] + a * qw[q];
                    }
                }
                // Dividing by the blended weight leaves homogeneous space; a zero weight is
                // treated as 1.
                double agirlik = qw[derece] == 0 ? 1 : qw[derece];
                d.Add(qx[derece] / agirlik); d.Add(qy[derece] / agirlik);
            }
            return d;
        }

        public void Sinir() {
            // The box starts inverted so the first Kat call sets both ends.
            MinX = MinY = double.MaxValue; MaxX = MaxY = double.MinValue;
            foreach (DxfOge o in Ogeler) {
                if (o.Tur == 'L') { Kat(o.X1, o.Y1); Kat(o.X2, o.Y2); }
                else if (o.Tur == 'C') { Kat(o.X1 - o.R, o.Y1 - o.R); Kat(o.X1 + o.R, o.Y1 + o.R); }
                else if (o.Tur == 'A') {
                    // An arc's extent is its two endpoints plus every multiple of 90° it passes.
                    // Example: 350→10 unwraps to 350→370, and 360 adds the rightmost point.
                    double a1 = o.A1, a2 = o.A2;
                    while (a2 <= a1) a2 += 360;
                    Kat(o.X1 + o.R * Math.Cos(a1 * Math.PI / 180), o.Y1 + o.R * Math.Sin(a1 * Math.PI / 180));
                    Kat(o.X1 + o.R * Math.Cos(a2 * Math.PI / 180), o.Y1 + o.R * Math.Sin(a2 * Math.PI / 180));
                    for (double a = Math.Ceiling(a1 / 90) * 90; a < a2; a += 90) Kat(o.X1 + o.R * Math.Cos(a * Math.PI / 180), o.Y1 + o.R * Math.Sin(a * Math.PI / 180));
                } else if (o.Nokta != null) {
                    for (int i = 0; i + 1 < o.Nokta.Count; i += 2) Kat(o.Nokta[i], o.Nokta[i + 1]);
                }
            }
            // With no entities the bounds would stay at MaxValue/MinValue, so they are zeroed.
            if (Ogeler.Count == 0) { MinX = MinY = MaxX = MaxY = 0; }
        }
        private void Kat(double x, double y) { if (x < MinX) MinX = x; if (x > MaxX) MaxX = x; if (y < MinY) MinY = y; if (y > MaxY) MaxY = y; }

        // hedefe yerleştir: (x,y) konumuna her öğeyi -MinX, -MinY'ye göre taşı
        public void Yerlestir(List<DxfOge> hedef, double x, double y, bool dondur) {
            foreach (DxfOge o in Ogeler) {
                DxfOge d = new DxfOge();
                d.Tur = o.Tur; d.Katman = o.Katman; d.Renk = o.Renk; d.R = o.R; d.Kapali = o.Kapali;
                Cevir(o.X1, o.Y1, x, y, dondur, out d.X1, out d.Y1);
                Cevir(o.X2, o.Y2, x, y, dondur, out d.X2, out d.Y2);
                d.A1 = o.A1 + (dondur ? 90 : 0); d.A2 = o.A2 + (dondur ? 90 : 0);
                if (o.Nokta != null) {
                    d.Nokta = new List<double>(o.Nokta.Count);
                    for (int i = 0; i + 1 < o.Nokta.Count; i += 2) {
                        double ox, oy; Cevir(o.Nokta[i], o.Nokta[i + 1], x, y, dondur, out ox, out oy);
                        d.Nokta.Add(ox); d.Nokta.Add(oy);
                    }
                }
                hedef.Add(d);
            }
        }
        private void Cevir(double px, double py, double x, double y, bool dondur, out double ox, out double oy) {
            // Example: with a box of 0..100 by 0..50, the point (100,0) rotates to (x+50, y+100),
            // so the footprint becomes Boy wide and En tall.
            if (dondur) { ox = x + (-py + MaxY); oy = y + (px - MinX); }
            else { ox = x + (px - MinX); oy = y + (py - MinY); }
        }

        // ---------- DXF YAZ ----------
        private static string F(double v) { return v.ToString("0.######", Inv); }
        /// <summary>
        /// Writes an AC1009 HEADER, a LAYER table and ENTITIES. Each yazilar entry is x, y, height
        /// and text, copied verbatim, so its numbers must already be formatted.
        /// </summary>
        public static void Yaz(string path, List<DxfOge> ogeler, List<string[]> yazilar) {
            StringBuilder s = new StringBuilder();
            s.Append("0\nSECTION\n2\nHEADER\n9\n$ACADVER\n1\nAC1009\n9\n$INSUNITS\n70\n4\n0\nENDSEC\n");
            List<string> katmanlar = new List<string>();
            // Layers are listed in first-seen order without duplicates, and ETIKET is added when
            // text is present.
            foreach (DxfOge o in ogeler) if (!katmanlar.Contains(o.Katman)) katmanlar.Add(o.Katman);
            if (yazilar != null && yazilar.Count > 0 && !katmanlar.Contains("ETIKET")) katmanlar.Add("ETIKET");
            s.Append("0\nSECTION\n2\nTABLES\n0\nTABLE\n2\nLAYER\n70\n" + katmanlar.Count + "\n");
            // Layer colors: ETIKET 3, PLAKA 5, all others 7.
            foreach (string k in katmanlar)
                s.Append("0\nLAYER\n2\n" + k + "\n70\n0\n62\n" + (k == "ETIKET" ? 3 : (k == "PLAKA" ? 5 : 7)) + "\n6\nCONTINUOUS\n");
            s.Append("0\nENDTAB\n0\nENDSEC\n0\nSECTION\n2\nENTITIES\n");

            foreach (DxfOge o in ogeler) {
                // Renk 256 omits code 62, so the entity takes its layer's color.
                string renk = o.Renk != 256 ? ("62\n" + o.Renk + "\n") : "";
                string baz = "\n8\n" + o.Katman + "\n" + renk;
                // Entities are written with z=0. Arc angles are reduced modulo 360, e.g. 300+90
                // from Yerlestir is written as 30.
                if (o.Tur == 'L') s.Append("0\nLINE" + baz + "10\n" + F(o.X1) + "\n20\n" + F(o.Y1) + "\n30\n0\n11\n" + F(o.X2) + "\n21\n" + F(o.Y2) + "\n31\n0\n");
                else if (o.Tur == 'C') s.Append("0\nCIRCLE" + baz + "10\n" + F(o.X1) + "\n20\n" + F(o.Y1) + "\n30\n0\n40\n" + F(o.R) + "\n");
                else if (o.Tur == 'A') s.Append("0\nARC" + baz + "10\n" + F(o.X1) + "\n20\n" + F(o.Y1) + "\n30\n0\n40\n" + F(o.R) + "\n50\n" + F(o.A1 % 360) + "\n51\n" + F(o.A2 % 360) + "\n");
                else if (o.Nokta != null && o.Nokta.Count >= 4) {
                    // Point lists are written as old-style POLYLINE with 66=1, then VERTEX
                    // records, then SEQEND; lists with fewer than two points are skipped.
                    s.Append("0\nPOLYLINE" + baz + "66\n1\n70\n" + (o.Kapali ? 1 : 0) + "\n10\n0\n20\n0\n30\n0\n");
                    for (int i = 0; i + 1 < o.Nokta.Count; i += 2)
                        s.Append("0\nVERTEX\n8\n" + o.Katman + "\n10\n" + F(o.Nokta[i]) + "\n20\n" + F(o.Nokta[i + 1]) + "\n30\n0\n");
                    s.Append("0\nSEQEND\n8\n" + o.Katman + "\n");
                }
            }
            if (yazilar != null) {
                foreach (string[] y in yazilar)
                    s.Append("0\nTEXT\n8\nETIKET\n10\n" + y[0] + "\n20\n" + y[1] + "\n30\n0\n40\n" + y[2] + "\n1\n" + y[3] + "\n");
            }
            s.Append("0\nENDSEC\n0\nEOF\n");
            // Built with \n and converted to CRLF at the end.
            File.WriteAllText(path, s.ToString().Replace("\n", "\r\n"), Encoding.Default);
        }

        // ---------- ÇİZİM YARDIMCILARI ----------
        public static DxfOge Dikdortgen(double x, double y, double w, double h, string katman) {
            // A closed four-corner polyline running counterclockwise from (x,y).
            DxfOge o = new DxfOge();
            o.Tur = 'P'; o.Katman = katman; o.Kapali = true;
            o.Nokta = new List<double>(new double[] { x, y, x + w, y, x + w, y + h, x, y + h });
            return o;
        }

        // Ekranda önizleme: hatları Bitmap'e çiz
        public static Bitmap Ciz(List<DxfOge> ogeler, double w, double h, int genislik) {
            // The scale fits w into the width minus a 10-px margin on each side, and the height
            // follows from h. Example: genislik 420 and w 200 give k=2, so h=100 gives yuk=220.
            double k = (genislik - 20) / w;
            int yuk = (int)Math.Ceiling(h * k) + 20;
            Bitmap b = new Bitmap(genislik, yuk);
            using (Graphics g = Graphics.FromImage(b)) {
                g.Clear(Color.White);
                g.SmoothingMode = SmoothingMode.AntiAlias;
                using (Pen p = new Pen(Color.FromArgb(15, 23, 42), 1.3f))
                using (Pen mavi = new Pen(Color.FromArgb(37, 99, 235), 2f))
                using (Pen acik = new Pen(Color.FromArgb(148, 163, 184), 1f)) {
                    foreach (DxfOge o in ogeler) {
                        // PLAKA is drawn in 2-px blue, color 8 in light gray, and everything else
                        // in dark.
                        Pen kalem = o.Katman == "PLAKA" ? mavi : (o.Renk == 8 ? acik : p);
                        // Because y is flipped, a circle's box has its top-left at (cx-R, cy+R).
                        if (o.Tur == 'L') g.DrawLine(kalem, Px(o.X1, k), Py(o.Y1, k, yuk), Px(o.X2, k), Py(o.Y2, k, yuk));
                        else if (o.Tur == 'C') g.DrawEllipse(kalem, Px(o.X1 - o.R, k), Py(o.Y1 + o.R, k, yuk), (float)(2 * o.R * k), (float)(2 * o.R * k));
                        else if (o.Tur == 'A') {
                            double a1 = o.A1, a2 = o.A2;
                            while (a2 <= a1) a2 += 360;
                            float ct = (float)(2 * o.R * k);
                            // GDI+ measures angles clockwise on screen, so negating converts DXF
                            // counterclockwise degrees. Arcs under half a pixel across are
                            // skipped.
                            if (ct > 0.5f) g.DrawArc(kalem, Px(o.X1 - o.R, k), Py(o.Y1 + o.R, k, yuk), ct, ct, (float)-a1, (float)-(a2 - a1));
                        } else if (o.Nokta != null && o.Nokta.Count >= 4) {
                            PointF[] q = new PointF[o.Nokta.Count / 2];
                            for (int i = 0; i < q.Length; i++) q[i] = new PointF(Px(o.Nokta[2 * i], k), Py(o.Nokta[2 * i + 1], k, yuk));
                            if (o.Kapali) g.DrawPolygon(kalem, q); else g.DrawLines(kalem, q);
                        }
                    }
                }
            }
            return b;
        }
        /// <summary>
        /// A 10-px left margin; Py flips y with a 10-px bottom margin so up in the drawing is up on
        /// screen.
        /// </summary>
        private static float Px(double x, double k) { return (float)(10 + x * k); }
        private static float Py(double y, double k, int yuk) { return (float)(yuk - 10 - y * k); }
    }
}

// SolidWorks stand-in: sketches and the features built from them (extrude, revolve, sheet metal base
// flange, cut) for new parts, and the math objects that map model points into a sketch.
// Not SolidWorks: bodies are prisms, solids of revolution and slabs with measured volume and box.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolidWorks.Interop.sldworks
{
    /// <summary>Model → çizim dönüşümü (o, ex, ey, n çerçevesi) ve nokta.</summary>
    internal class Matematik : MathUtility, MathTransform, MathPoint
    {
        internal double[] O, Ex, Ey, N, P;
        public object CreatePoint(object arrayData) { return new Matematik { P = (double[])arrayData }; }
        /// <summary>
        /// Gives 12 values, origin then the x, y and normal axes, or a point's own three
        /// coordinates; SolidWorks' transform array has 16, with rotation first and then
        /// translation and scale, so reads by position differ.
        /// </summary>
        public object ArrayData { get { return P ?? O.Concat(Ex).Concat(Ey).Concat(N).ToArray(); } }
        public object MultiplyTransform(object transform)
        {
            var t = (Matematik)transform;
            double[] d = V.Fark(P, t.O);
            return new Matematik { P = new[] { V.Nokta(d, t.Ex), V.Nokta(d, t.Ey), V.Nokta(d, t.N) } };
        }
    }

    /// <summary>Çizgi, yay, çember, eksen çizgisi; çizim düzleminin kendi koordinatlarında (m).</summary>
    internal class Oge
    {
        public char Tur;                // L çizgi, A yay, C çember, M eksen
        public double[] P;              // L/M: x1 y1 x2 y2; A: xc yc x1 y1 x2 y2 yön; C: xc yc r
    }

    /// <summary>Kapalı ya da açık zincir: noktalar, çizgi parçaları ve (çemberse) merkez ve yarıçap.</summary>
    internal class Dongu
    {
        public List<double[]> Nokta = new List<double[]>();
        public List<Oge> Parca = new List<Oge>();
        public bool Kapali;
        public Oge Daire;

        public double Alan()
        {
            if (Daire != null) return Math.PI * Daire.P[2] * Daire.P[2];
            return Math.Abs(IsaretliAlan(Nokta));
        }

        public static double IsaretliAlan(List<double[]> n)
        {
            double a = 0;
            for (int i = 0; i < n.Count; i++) { var p = n[i]; var q = n[(i + 1) % n.Count]; a += p[0] * q[1] - q[0] * p[1]; }
            return a / 2;
        }

        public bool Icinde(double x, double y)
        {
            if (Daire != null) return Math.Pow(x - Daire.P[0], 2) + Math.Pow(y - Daire.P[1], 2) < Daire.P[2] * Daire.P[2];
            bool ic = false;
            for (int i = 0, j = Nokta.Count - 1; i < Nokta.Count; j = i++)
                if ((Nokta[i][1] > y) != (Nokta[j][1] > y) && x < (Nokta[j][0] - Nokta[i][0]) * (y - Nokta[i][1]) / (Nokta[j][1] - Nokta[i][1]) + Nokta[i][0]) ic = !ic;
            return ic;
        }
    }

    internal class Cizim : SketchManager, Sketch
    {
        private readonly Belge b;
        internal bool Acik;
        internal double[] O = new double[3], Ex = { 1.0, 0, 0 }, Ey = { 0, 1.0, 0 }, N = { 0, 0, 1.0 };
        internal readonly List<Oge> Ogeler = new List<Oge>();
        private const double Tol = 1e-7;

        public Cizim(Belge b) { this.b = b; }

        /// <summary>
        /// Kept but never read by this stub, so entities go in the same way either way; in
        /// SolidWorks this flag adds them without snapping or inference.
        /// </summary>
        public bool AddToDB { get; set; }

        public void InsertSketch(bool updateEditRebuild)
        {
            if (Acik) { Acik = false; return; }
            // Seçili yüzün ya da referans düzleminin üzerine yeni çizim.
            if (b.Secim != null && b.Secim.IsPlane())
            {
                N = b.Secim.Norm; O = new[] { b.Secim.Kutu[0], b.Secim.Kutu[1], b.Secim.Kutu[2] };
                Ex = V.Dik(N); Ey = V.Capraz(N, Ex);
            }
            else if (b.SeciliUnsur != null && b.SeciliUnsur.Tip == "RefPlane")
            {
                int i = b.Unsurlar.IndexOf(b.SeciliUnsur);
                O = new double[3];
                // Chooses the plane by its position in the feature list: position 1 gives normal
                // +Y, position 2 gives normal +X, and any other position gives the XY plane;
                // SolidWorks uses the selected plane's own placement.
                if (i == 1) { Ex = new[] { 1.0, 0, 0 }; Ey = new[] { 0, 0, -1.0 }; N = new[] { 0, 1.0, 0 }; }
                else if (i == 2) { Ex = new[] { 0, 0, -1.0 }; Ey = new[] { 0, 1.0, 0 }; N = new[] { 1.0, 0, 0 }; }
                else { Ex = new[] { 1.0, 0, 0 }; Ey = new[] { 0, 1.0, 0 }; N = new[] { 0, 0, 1.0 }; }
            }
            Ogeler.Clear();
            Acik = true;
        }

        private object Ekle(char tur, params double[] p)
        {
            if (!Acik) return null;
            var o = new Oge { Tur = tur, P = p };
            Ogeler.Add(o);
            return o;
        }

        public object CreateLine(double x1, double y1, double z1, double x2, double y2, double z2) { return Ekle('L', x1, y1, x2, y2); }
        public object CreateCenterLine(double x1, double y1, double z1, double x2, double y2, double z2) { return Ekle('M', x1, y1, x2, y2); }
        public object CreateArc(double xc, double yc, double zc, double x1, double y1, double z1, double x2, double y2, double z2, short direction) { return Ekle('A', xc, yc, x1, y1, x2, y2, direction); }
        public object CreateCircleByRadius(double xc, double yc, double zc, double radius) { return Ekle('C', xc, yc, radius); }

        public object CreateCornerRectangle(double x1, double y1, double z1, double x2, double y2, double z2)
        {
            if (!Acik) return null;
            CreateLine(x1, y1, 0, x2, y1, 0); CreateLine(x2, y1, 0, x2, y2, 0); CreateLine(x2, y2, 0, x1, y2, 0); CreateLine(x1, y2, 0, x1, y1, 0);
            // Returns an array of four nulls; SolidWorks returns the four sketch segments it
            // created.
            return new object[4];
        }

        public MathTransform ModelToSketchTransform { get { return new Matematik { O = O, Ex = Ex, Ey = Ey, N = N }; } }

        internal double[] Model(double x, double y, double z) { return V.Top(V.Top(V.Top(O, Ex, x), Ey, y), N, z); }

        private static List<double[]> Noktalar(Oge o)
        {
            if (o.Tur == 'L') return new List<double[]> { new[] { o.P[0], o.P[1] }, new[] { o.P[2], o.P[3] } };
            double xc = o.P[0], yc = o.P[1], r, a1, tarama;
            if (o.Tur == 'C') { r = o.P[2]; a1 = 0; tarama = 2 * Math.PI; }
            else
            {
                r = Math.Sqrt(Math.Pow(o.P[2] - xc, 2) + Math.Pow(o.P[3] - yc, 2));
                a1 = Math.Atan2(o.P[3] - yc, o.P[2] - xc);
                double a2 = Math.Atan2(o.P[5] - yc, o.P[4] - xc);
                tarama = o.P[6] >= 0 ? a2 - a1 : a1 - a2;
                while (tarama <= 1e-12) tarama += 2 * Math.PI;
                if (o.P[6] < 0) tarama = -tarama;
            }
            int n = Math.Max(8, (int)Math.Ceiling(Math.Abs(tarama) / (Math.PI / 1800)));
            var l = new List<double[]>();
            for (int i = 0; i <= n; i++) { if (o.Tur == 'C' && i == n) break; double a = a1 + tarama * i / n; l.Add(new[] { xc + r * Math.Cos(a), yc + r * Math.Sin(a) }); }
            if (o.Tur == 'A') l[l.Count - 1] = new[] { o.P[4], o.P[5] };
            return l;
        }

        private static bool Ayni(double[] a, double[] b) { return Math.Abs(a[0] - b[0]) < Tol && Math.Abs(a[1] - b[1]) < Tol; }

        /// <summary>Çizimin öğelerini kapalı döngülere ve açık zincirlere ayırır.</summary>
        internal List<Dongu> Donguler()
        {
            var sonuc = new List<Dongu>();
            var kalan = new List<KeyValuePair<Oge, List<double[]>>>();
            foreach (var o in Ogeler)
            {
                if (o.Tur == 'M') continue;
                if (o.Tur == 'C') { var d = new Dongu { Kapali = true, Daire = o, Nokta = Noktalar(o) }; d.Parca.Add(o); sonuc.Add(d); }
                else kalan.Add(new KeyValuePair<Oge, List<double[]>>(o, Noktalar(o)));
            }
            while (kalan.Count > 0)
            {
                var d = new Dongu();
                d.Parca.Add(kalan[0].Key); d.Nokta.AddRange(kalan[0].Value);
                kalan.RemoveAt(0);
                for (bool buldu = true; buldu;)
                {
                    buldu = false;
                    for (int i = 0; i < kalan.Count; i++)
                    {
                        var n = kalan[i].Value;
                        bool duz = Ayni(n[0], d.Nokta.Last()), ters = !duz && Ayni(n.Last(), d.Nokta.Last());
                        bool bas = !duz && !ters && (Ayni(n.Last(), d.Nokta[0]) || Ayni(n[0], d.Nokta[0]));
                        if (!duz && !ters && !bas) continue;
                        var yeni = new List<double[]>(n);
                        if (ters || (bas && Ayni(n[0], d.Nokta[0]))) yeni.Reverse();
                        if (bas) { d.Nokta.InsertRange(0, yeni.Take(yeni.Count - 1)); d.Parca.Insert(0, kalan[i].Key); }
                        else { d.Nokta.AddRange(yeni.Skip(1)); d.Parca.Add(kalan[i].Key); }
                        kalan.RemoveAt(i);
                        buldu = true;
                        break;
                    }
                }
                if (d.Nokta.Count > 2 && Ayni(d.Nokta[0], d.Nokta.Last())) { d.Kapali = true; d.Nokta.RemoveAt(d.Nokta.Count - 1); }
                sonuc.Add(d);
            }
            return sonuc;
        }

        /// <summary>Kapalı döngülerin içerme derinliği: çiftse dolu, tekse boşluk.</summary>
        internal static int Derinlik(List<Dongu> kapali, Dongu d)
        {
            double[] p = d.Nokta[0];
            return kapali.Count(k => k != d && k.Alan() > d.Alan() && k.Icinde(p[0], p[1]));
        }

        internal static double BolgeAlani(List<Dongu> kapali)
        {
            return kapali.Sum(d => Derinlik(kapali, d) % 2 == 0 ? d.Alan() : -d.Alan());
        }
    }

    internal class UnsurYoneticisi : FeatureManager
    {
        private readonly Belge b;
        public UnsurYoneticisi(Belge b) { this.b = b; }

        public CustomBendAllowance CreateCustomBendAllowance() { return new BukumPayi(); }

        private Unsur Unsur(string ad, string tip)
        {
            var u = new Unsur(b, ad + (b.Unsurlar.Count(x => x.Tip == tip) + 1), tip);
            b.Unsurlar.Add(u);
            if (b.Cizim != null) b.Cizim.Acik = false;
            return u;
        }

        public Feature FeatureExtrusion3(bool sd, bool flip, bool dir, int t1, int t2, double d1, double d2,
            bool dchk1, bool dchk2, bool ddir1, bool ddir2, double dang1, double dang2,
            bool offsetReverse1, bool offsetReverse2, bool translateSurface1, bool translateSurface2,
            bool merge, bool useFeatScope, bool useAutoSelect, int t0, double startOffset, bool flipStartOffset)
        {
            var c = b.Cizim;
            // Only d1 is read: the body always runs d1 along the sketch normal from the plane,
            // whatever direction, flip, end condition or second depth is passed, all of which
            // SolidWorks honours; merge is ignored, so each call adds a separate body.
            if (c == null || d1 <= 0) return null;
            var kapali = c.Donguler().Where(d => d.Kapali).ToList();
            double alan = Cizim.BolgeAlani(kapali);
            if (kapali.Count == 0 || alan <= 0) return null;
            var g = new Govde { Belge = b, Hacim = alan * d1 };
            var alt = new Yuz { Govde = g, Norm = V.Top(new double[3], c.N, -1), Alan = alan };
            var ust = new Yuz { Govde = g, Norm = c.N, Alan = alan };
            foreach (var d in kapali)
            {
                bool bosluk = Cizim.Derinlik(kapali, d) % 2 == 1;
                foreach (var p in d.Nokta) { g.Noktalar.Add(c.Model(p[0], p[1], 0)); g.Noktalar.Add(c.Model(p[0], p[1], d1)); }
                foreach (var o in d.Parca)
                {
                    if (o.Tur == 'L')
                    {
                        double dx = o.P[2] - o.P[0], dy = o.P[3] - o.P[1], l = Math.Sqrt(dx * dx + dy * dy);
                        double[] w = { -dy / l, dx / l };
                        double mx = (o.P[0] + o.P[2]) / 2 + w[0] * 1e-6, my = (o.P[1] + o.P[3]) / 2 + w[1] * 1e-6;
                        if (kapali.Count(k => k.Icinde(mx, my)) % 2 == 1) w = new[] { -w[0], -w[1] };
                        double[] a0 = c.Model(o.P[0], o.P[1], 0), b0 = c.Model(o.P[2], o.P[3], 0), a1 = c.Model(o.P[0], o.P[1], d1), b1 = c.Model(o.P[2], o.P[3], d1);
                        var ka = Kenar.Dogru(a0, b0); var kb = Kenar.Dogru(a1, b1);
                        alt.Kenarlar.Add(ka); ust.Kenarlar.Add(kb);
                        var yan = new Yuz { Govde = g, Norm = V.Birim(V.Top(V.Top(new double[3], c.Ex, w[0]), c.Ey, w[1])), Alan = l * d1 };
                        yan.Kenarlar.AddRange(new[] { ka, kb, Kenar.Dogru(a0, a1), Kenar.Dogru(b0, b1) });
                        yan.Kutu = Kutu(new[] { a0, b0, a1, b1 });
                        g.Yuzler.Add(yan);
                        g.Kenarlar.AddRange(yan.Kenarlar.Skip(2));
                    }
                    else
                    {
                        double r = o.Tur == 'C' ? o.P[2] : Math.Sqrt(Math.Pow(o.P[2] - o.P[0], 2) + Math.Pow(o.P[3] - o.P[1], 2));
                        double[] m = c.Model(o.P[0], o.P[1], 0);
                        var k0 = Kenar.Cember(m, c.N, r); var k1 = Kenar.Cember(c.Model(o.P[0], o.P[1], d1), c.N, r);
                        alt.Kenarlar.Add(k0); ust.Kenarlar.Add(k1);
                        if (o.Tur == 'C' && !bosluk) { g.Cemberler.Add(k0); g.Cemberler.Add(k1); }
                        double yay = o.Tur == 'C' ? 2 * Math.PI * r : YayBoyu(o, r);
                        g.Yuzler.Add(new Yuz { Govde = g, Orijin = m, Eksen = c.N, R = r, Alan = yay * d1, Kenarlar = new List<Kenar> { k0, k1 }, Kutu = Kutu(new[] { m, V.Top(m, c.N, d1) }) });
                    }
                }
            }
            alt.Kutu = Kutu(g.Noktalar.Where(p => Math.Abs(V.Nokta(V.Fark(p, c.O), c.N)) < 1e-9).ToArray());
            ust.Kutu = Kutu(g.Noktalar.Where(p => Math.Abs(V.Nokta(V.Fark(p, c.O), c.N) - d1) < 1e-9).ToArray());
            g.Yuzler.Insert(0, ust); g.Yuzler.Insert(0, alt);
            g.Kenarlar.AddRange(alt.Kenarlar); g.Kenarlar.AddRange(ust.Kenarlar);
            b.Govdeler.Add(g);
            return Unsur("Ekstrüzyon", "Extrusion");
        }

        private static double YayBoyu(Oge o, double r)
        {
            double a1 = Math.Atan2(o.P[3] - o.P[1], o.P[2] - o.P[0]), a2 = Math.Atan2(o.P[5] - o.P[1], o.P[4] - o.P[0]);
            double t = o.P[6] >= 0 ? a2 - a1 : a1 - a2;
            while (t <= 1e-12) t += 2 * Math.PI;
            return t * r;
        }

        private static double[] Kutu(double[][] n)
        {
            var k = new double[6];
            for (int i = 0; i < 3; i++) { k[i] = n.Min(p => p[i]); k[i + 3] = n.Max(p => p[i]); }
            return k;
        }

        public Feature FeatureRevolve2(bool singleDir, bool isSolid, bool isThin, bool isCut, bool reverseDir, bool bothDirectionUpToSameEntity,
            int dir1Type, int dir2Type, double dir1Angle, double dir2Angle, bool offsetReverse1, bool offsetReverse2,
            double offsetDistance1, double offsetDistance2, int thinType, double thinThickness1, double thinThickness2,
            bool merge, bool useFeatScope, bool useAutoSelect)
        {
            var c = b.Cizim;
            var eksen = c == null ? null : c.Ogeler.FirstOrDefault(o => o.Tur == 'M');
            if (eksen == null) return null;
            var kapali = c.Donguler().Where(d => d.Kapali && d.Daire == null).ToList();
            if (kapali.Count == 0) return null;
            // Profil eksen çizgisinin çerçevesine alınır: u eksen boyunca, v eksene (işaretli) uzaklık.
            double ax = eksen.P[0], ay = eksen.P[1], l = Math.Sqrt(Math.Pow(eksen.P[2] - ax, 2) + Math.Pow(eksen.P[3] - ay, 2));
            double dx = (eksen.P[2] - ax) / l, dy = (eksen.P[3] - ay) / l;
            double[] e3 = V.Birim(V.Top(V.Top(new double[3], c.Ex, dx), c.Ey, dy));
            foreach (var d in kapali) d.Nokta = d.Nokta.Select(p => new[] { (p[0] - ax) * dx + (p[1] - ay) * dy, (p[1] - ay) * dx - (p[0] - ax) * dy }).ToList();
            Func<double, double[]> merkez = u => c.Model(ax + dx * u, ay + dy * u, 0);
            // Hacim Pappus: 2π × alanın eksene göre birinci momenti.
            double q = 0;
            foreach (var d in kapali)
            {
                double m = 0;
                for (int i = 0; i < d.Nokta.Count; i++)
                {
                    var p = d.Nokta[i]; var r = d.Nokta[(i + 1) % d.Nokta.Count];
                    m += (p[0] * r[1] - r[0] * p[1]) * (p[1] + r[1]) / 6;
                }
                q += (Cizim.Derinlik(kapali, d) % 2 == 0 ? 1 : -1) * Math.Abs(m);
            }
            // dir1Angle only scales the volume, capped at a full turn, while faces and circles are
            // built as for a full revolution; isCut, isThin and the second direction are ignored,
            // so a cut revolve here adds a body instead of removing material as in SolidWorks.
            var g = new Govde { Belge = b, Hacim = 2 * Math.PI * q * Math.Min(1, dir1Angle / (2 * Math.PI)) };
            foreach (var d in kapali)
                for (int i = 0; i < d.Nokta.Count; i++)
                {
                    double[] p = d.Nokta[i], r = d.Nokta[(i + 1) % d.Nokta.Count];
                    var k = Kenar.Cember(merkez(p[0]), e3, Math.Abs(p[1]));
                    if (k.R > 1e-12) { g.Cemberler.Add(k); g.Kenarlar.Add(k); } else g.Noktalar.Add(k.Merkez);
                    if (Math.Abs(p[1]) < 1e-12 && Math.Abs(r[1]) < 1e-12) continue;
                    var yuz = new Yuz { Govde = g, Orijin = merkez(0), Eksen = e3, R = Math.Max(Math.Abs(p[1]), Math.Abs(r[1])) };
                    if (Math.Abs(p[0] - r[0]) < 1e-12)
                    {
                        yuz.Norm = V.Top(new double[3], e3, d.Icinde(p[0] + 1e-6, (p[1] + r[1]) / 2) ? -1 : 1);
                        yuz.Alan = Math.PI * Math.Abs(p[1] * p[1] - r[1] * r[1]);
                    }
                    else yuz.Alan = Math.PI * (Math.Abs(p[1]) + Math.Abs(r[1])) * Math.Sqrt(Math.Pow(r[0] - p[0], 2) + Math.Pow(r[1] - p[1], 2));
                    yuz.Kenarlar.Add(k);
                    g.Yuzler.Add(yuz);
                }
            double[] kutu = g.Kutu();
            foreach (var y in g.Yuzler) y.Kutu = kutu;
            b.Govdeler.Add(g);
            return Unsur("Döndür", "Revolution");
        }

        public Feature InsertSheetMetalBaseFlange2(double thickness, bool thickenReverse, double radius, double extrude1Distance,
            double extrude2Distance, bool flipExtruDir, int endCondition1, int endCondition2, int dirToUse,
            CustomBendAllowance bendAllowance, bool useGaugeTable, int reliefType, double reliefWidth, double reliefDepth,
            double reliefRatio, bool useReliefRatio, bool useDefaultRelief, bool useDefaultBendAllowance, bool mergeResult)
        {
            var c = b.Cizim;
            var zincir = c == null ? null : c.Donguler().FirstOrDefault(d => !d.Kapali && d.Parca.All(o => o.Tur == 'L'));
            if (zincir == null || thickness <= 0 || extrude1Distance <= 0) return null;
            // Her çizgi bir levha: çizginin solunda kalınlık kadar, çizim normali boyunca derinlik kadar.
            // Bir önceki levhaya bitişen ucundan kalınlık kadar kısaltılır; köşe iki kez sayılmaz.
            var g = new Govde { Belge = b };
            double boy = 0;
            for (int i = 0; i + 1 < zincir.Nokta.Count; i++)
            {
                double[] p = zincir.Nokta[i], q = zincir.Nokta[i + 1];
                double dx = q[0] - p[0], dy = q[1] - p[1], l = Math.Sqrt(dx * dx + dy * dy);
                if (l < 1e-12) continue;
                boy += l;
                double ux = dx / l, uy = dy / l, nx = thickenReverse ? -uy : uy, ny = thickenReverse ? ux : -ux;
                double[] s = i > 0 ? new[] { p[0] + ux * thickness, p[1] + uy * thickness } : p;
                var levha = Govde.KutuGovde(b, c.Model(s[0], s[1], 0), c.Model(q[0] + nx * thickness, q[1] + ny * thickness, extrude1Distance));
                g.Hacim += levha.Hacim;
                g.Noktalar.AddRange(levha.Noktalar);
                g.Kenarlar.AddRange(levha.Kenarlar);
                g.Parcalar.AddRange(levha.Parcalar);
                foreach (var y in levha.Yuzler) { y.Govde = g; g.Yuzler.Add(y); }
            }
            b.Govdeler.Add(g);
            // Bends are not modelled: the radius is only stored, and each line of the chain
            // becomes a separate slab.
            b.Sac = new SacVerisi { Thickness = thickness, BendRadius = radius, KFactor = bendAllowance != null ? bendAllowance.KFactor : 0.5 };
            // The flat pattern is the chain length times the depth, in mm, with no bend allowance;
            // in SolidWorks the flat length depends on bend radius and K-factor.
            b.Acinim = new List<double[]> { new[] { 0.0, 0 }, new[] { boy * 1000, 0 }, new[] { boy * 1000, extrude1Distance * 1000 }, new[] { 0, extrude1Distance * 1000 } };
            var u = Unsur("Sac-Levha", "SheetMetal");
            Unsur("Düz-Desen", "FlatPattern");
            return u;
        }

        public Feature FeatureCut4(bool sd, bool flip, bool dir, int t1, int t2, double d1, double d2,
            bool dchk1, bool dchk2, bool ddir1, bool ddir2, double dang1, double dang2,
            bool offsetReverse1, bool offsetReverse2, bool translateSurface1, bool translateSurface2, bool normalCut,
            bool useFeatScope, bool useAutoSelect, bool assemblyFeatureScope, bool autoSelectComponents,
            bool propagateFeatureToParts, int t0, double startOffset, bool flipStartOffset, bool optimizeGeometry)
        {
            var c = b.Cizim;
            // Cuts only the first body, and only by lowering its stored volume and adding hole
            // faces; SolidWorks removes material from every body in scope.
            var g = b.Govdeler.FirstOrDefault();
            if (c == null || g == null || d1 <= 0) return null;
            // Derinlik aralığı çizim normali boyunca: orta düzlem ±d/2, kör kesim malzemeye doğru (ters yönde) ya da çevrilmiş.
            double z0 = t1 == 6 ? -d1 / 2 : flip ? 0 : -d1, z1 = z0 + d1;
            var kutular = g.Kutular();
            double cikan = 0;
            var delikler = new List<Yuz>();
            foreach (var d in c.Donguler().Where(x => x.Kapali))
                foreach (var k in kutular)
                {
                    // Kutunun çizim düzlemine izdüşümü: dikdörtgen ve normal boyunca aralık.
                    var kose = Enumerable.Range(0, 8).Select(i => new[] { k[(i & 1) == 0 ? 0 : 3], k[(i & 2) == 0 ? 1 : 4], k[(i & 4) == 0 ? 2 : 5] })
                        .Select(p => V.Fark(p, c.O)).Select(p => new[] { V.Nokta(p, c.Ex), V.Nokta(p, c.Ey), V.Nokta(p, c.N) }).ToList();
                    double ust = Math.Min(z1, kose.Max(p => p[2])) - Math.Max(z0, kose.Min(p => p[2]));
                    if (ust <= 1e-12) continue;
                    double[] r = { kose.Min(p => p[0]), kose.Min(p => p[1]), kose.Max(p => p[0]), kose.Max(p => p[1]) };
                    double alan;
                    if (d.Daire != null && d.Daire.P[0] - d.Daire.P[2] >= r[0] - 1e-12 && d.Daire.P[0] + d.Daire.P[2] <= r[2] + 1e-12
                        && d.Daire.P[1] - d.Daire.P[2] >= r[1] - 1e-12 && d.Daire.P[1] + d.Daire.P[2] <= r[3] + 1e-12) alan = d.Alan();
                    else alan = Math.Abs(Dongu.IsaretliAlan(Kirp(d.Nokta, r)));
                    if (alan <= 1e-15) continue;
                    cikan += alan * ust;
                    if (d.Daire != null)
                    {
                        double[] m = c.Model(d.Daire.P[0], d.Daire.P[1], Math.Max(z0, kose.Min(p => p[2])));
                        var e0 = Kenar.Cember(m, c.N, d.Daire.P[2]); var e1 = Kenar.Cember(V.Top(m, c.N, ust), c.N, d.Daire.P[2]);
                        delikler.Add(new Yuz { Govde = g, Orijin = m, Eksen = c.N, R = d.Daire.P[2], Alan = 2 * Math.PI * d.Daire.P[2] * ust, Kenarlar = new List<Kenar> { e0, e1 }, Kutu = Kutu(new[] { m, e1.Merkez }) });
                    }
                }
            if (cikan <= 1e-15) return null;
            g.Hacim -= cikan;
            g.Yuzler.AddRange(delikler);
            foreach (var y in delikler) g.Kenarlar.AddRange(y.Kenarlar);
            return Unsur("Kes-Ekstrüzyon", "Cut");
        }

        // Sutherland–Hodgman: çokgeni eksenlere paralel dikdörtgene kırpar.
        private static List<double[]> Kirp(List<double[]> n, double[] r)
        {
            for (int kenar = 0; kenar < 4 && n.Count > 0; kenar++)
            {
                int ek = kenar % 2; bool alt = kenar < 2; double s = r[kenar];
                Func<double[], bool> ic = p => alt ? p[ek] >= s : p[ek] <= s;
                var y = new List<double[]>();
                for (int i = 0; i < n.Count; i++)
                {
                    double[] a = n[i], b2 = n[(i + 1) % n.Count];
                    if (ic(a)) y.Add(a);
                    if (ic(a) != ic(b2)) { double t = (s - a[ek]) / (b2[ek] - a[ek]); y.Add(new[] { a[0] + t * (b2[0] - a[0]), a[1] + t * (b2[1] - a[1]) }); }
                }
                n = y;
            }
            return n;
        }
    }
}

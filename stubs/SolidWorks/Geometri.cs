// SolidWorks stand-in: bodies, faces and edges of boxes, cylinders and extruded profiles, in metres.
// Not SolidWorks and not a CAD kernel: enough geometry for measuring, picking faces and flat outlines.
using System;
using System.Collections.Generic;

namespace SolidWorks.Interop.sldworks
{
    /// <summary>
    /// Builds axis-aligned boxes and solid or hollow cylinders as lists of corners, boundary
    /// circles, plane and cylinder faces and edges, and answers extreme-point, bounding-box, area
    /// and selection queries from those lists.
    /// </summary>
    internal static class V
    {
        public static double Nokta(double[] a, double[] b) { return a[0] * b[0] + a[1] * b[1] + a[2] * b[2]; }
        public static double[] Fark(double[] a, double[] b) { return new[] { a[0] - b[0], a[1] - b[1], a[2] - b[2] }; }
        public static double[] Top(double[] a, double[] b, double k) { return new[] { a[0] + k * b[0], a[1] + k * b[1], a[2] + k * b[2] }; }
        public static double[] Capraz(double[] a, double[] b) { return new[] { a[1] * b[2] - a[2] * b[1], a[2] * b[0] - a[0] * b[2], a[0] * b[1] - a[1] * b[0] }; }
        public static double Boy(double[] a) { return Math.Sqrt(Nokta(a, a)); }
        public static double[] Birim(double[] a) { double l = Boy(a); return l < 1e-15 ? new double[3] : new[] { a[0] / l, a[1] / l, a[2] / l }; }
        /// <summary>a'ya dik bir birim yön.</summary>
        public static double[] Dik(double[] a) { return Birim(Capraz(a, Math.Abs(a[0]) < 0.9 ? new[] { 1.0, 0, 0 } : new[] { 0.0, 1, 0 })); }
    }

    /// <summary>Doğru ya da çember kenar.</summary>
    internal class Kenar : Edge, Curve
    {
        public double[] A, B;                 // doğru: uçlar
        public double[] Merkez, Eksen;        // çember
        public double R;

        public static Kenar Dogru(double[] a, double[] b) { return new Kenar { A = a, B = b }; }
        public static Kenar Cember(double[] m, double[] eksen, double r) { return new Kenar { Merkez = m, Eksen = eksen, R = r }; }

        public object GetCurve() { return this; }
        public bool IsLine() { return Merkez == null; }

        public double[] GetCurveParams2()
        {
            double[] s = Merkez == null ? A : V.Top(Merkez, V.Dik(Eksen), R), e = Merkez == null ? B : s;
            return new[] { s[0], s[1], s[2], e[0], e[1], e[2], 0, 1, 0, 0, 0 };
        }
    }

    /// <summary>Düzlem ya da silindir yüz; seçilebilir (Entity).</summary>
    internal class Yuz : Face2, Surface, Entity
    {
        public Govde Govde;
        public double[] Norm;                 // düzlem yüzün dış normali
        public double[] Orijin, Eksen;        // silindir
        public double R, Alan;
        public double[] Kutu;
        public List<Kenar> Kenarlar = new List<Kenar>();

        public double[] Normal { get { return Norm == null ? null : (double[])Norm.Clone(); } }
        public double GetArea() { return Alan; }
        public object GetBox() { return Kutu.Clone(); }
        public object GetSurface() { return this; }
        public object GetEdges() { return Kenarlar.ConvertAll(k => (object)k).ToArray(); }
        public int GetEdgeCount() { return Kenarlar.Count; }
        public object CylinderParams { get { return new[] { Orijin[0], Orijin[1], Orijin[2], Eksen[0], Eksen[1], Eksen[2], R }; } }
        public bool IsPlane() { return Norm != null; }
        public bool IsCylinder() { return Norm == null; }

        /// <summary>
        /// Both arguments are ignored and the selection is always replaced by this face, whereas
        /// SolidWorks adds the entity to the existing selection when append is true.
        /// </summary>
        public bool Select4(bool append, object data)
        {
            Govde.Belge.Secim = this;
            Govde.Belge.SeciliUnsur = null;
            return true;
        }
    }

    /// <summary>Katı gövde: hacim, uç noktalar (köşeler ve çemberler), yüzler, kenarlar.</summary>
    internal class Govde : Body2
    {
        public Belge Belge;
        public double Hacim;
        public readonly List<double[]> Noktalar = new List<double[]>();
        public readonly List<Kenar> Cemberler = new List<Kenar>();
        public readonly List<Yuz> Yuzler = new List<Yuz>();
        public readonly List<Kenar> Kenarlar = new List<Kenar>();

        public object GetFaces() { return Yuzler.ConvertAll(y => (object)y).ToArray(); }
        public object GetEdges() { return Kenarlar.ConvertAll(k => (object)k).ToArray(); }
        public int GetFaceCount() { return Yuzler.Count; }

        public double[] UcNokta(double[] d)
        {
            double[] en = null;
            double enIyi = double.MinValue;
            foreach (double[] p in Noktalar) if (V.Nokta(p, d) > enIyi) { enIyi = V.Nokta(p, d); en = p; }
            foreach (Kenar c in Cemberler)
            {
                double[] u = V.Birim(V.Top(d, c.Eksen, -V.Nokta(d, c.Eksen)));
                double[] p = V.Top(c.Merkez, u, c.R);
                if (V.Nokta(p, d) > enIyi) { enIyi = V.Nokta(p, d); en = p; }
            }
            return en ?? new double[3];
        }

        public void GetExtremePoint(double dirX, double dirY, double dirZ, out double x, out double y, out double z)
        {
            double[] p = UcNokta(new[] { dirX, dirY, dirZ });
            x = p[0]; y = p[1]; z = p[2];
        }

        public double[] Kutu()
        {
            var k = new double[6];
            for (int i = 0; i < 3; i++)
            {
                var e = new double[3]; e[i] = 1;
                k[i + 3] = UcNokta(e)[i];
                e[i] = -1;
                k[i] = UcNokta(e)[i];
            }
            return k;
        }

        public object GetBodyBox() { return Kutu(); }

        /// <summary>Kesim hesabı için gövdeyi oluşturan kutular: parça parça kutulardan kurulmuşsa onlar, değilse sınır kutusu.</summary>
        internal readonly List<double[]> Parcalar = new List<double[]>();
        internal List<double[]> Kutular() { return Parcalar.Count > 0 ? Parcalar : new List<double[]> { Kutu() }; }

        /// <summary>
        /// The density argument is ignored here: mass uses the document's Yogunluk, the centre is
        /// the middle of the bounding box rather than the true centroid, and the inertia entries
        /// are zero, whereas SolidWorks computes these from the body's geometry and the density
        /// passed in.
        /// </summary>
        public double[] GetMassProperties(double density)
        {
            double[] k = Kutu();
            double alan = 0;
            foreach (Yuz y in Yuzler) alan += y.Alan;
            return new[] { (k[0] + k[3]) / 2, (k[1] + k[4]) / 2, (k[2] + k[5]) / 2, Hacim, alan, Hacim * Belge.Yogunluk, 0, 0, 0, 0, 0, 0, 0 };
        }

        /// <summary>Eksenlere paralel kutu; p ve q karşı köşeler.</summary>
        public static Govde KutuGovde(Belge b, double[] p, double[] q)
        {
            var g = new Govde { Belge = b };
            double[] lo = { Math.Min(p[0], q[0]), Math.Min(p[1], q[1]), Math.Min(p[2], q[2]) };
            double[] hi = { Math.Max(p[0], q[0]), Math.Max(p[1], q[1]), Math.Max(p[2], q[2]) };
            double[] d = V.Fark(hi, lo);
            g.Hacim = d[0] * d[1] * d[2];
            g.Parcalar.Add(new[] { lo[0], lo[1], lo[2], hi[0], hi[1], hi[2] });
            for (int i = 0; i < 8; i++) g.Noktalar.Add(new[] { (i & 1) == 0 ? lo[0] : hi[0], (i & 2) == 0 ? lo[1] : hi[1], (i & 4) == 0 ? lo[2] : hi[2] });
            var kenar = new Dictionary<int, Kenar>();
            for (int i = 0; i < 8; i++)
                for (int b2 = 0; b2 < 3; b2++)
                    if ((i & (1 << b2)) == 0) { var k = Kenar.Dogru(g.Noktalar[i], g.Noktalar[i | (1 << b2)]); kenar[i * 8 + (i | (1 << b2))] = k; g.Kenarlar.Add(k); }
            for (int ek = 0; ek < 3; ek++)
                for (int s = 0; s < 2; s++)
                {
                    int u = (ek + 1) % 3, v = (ek + 2) % 3;
                    var y = new Yuz { Govde = g, Norm = new double[3], Alan = d[u] * d[v], Kutu = new[] { lo[0], lo[1], lo[2], hi[0], hi[1], hi[2] } };
                    y.Norm[ek] = s == 0 ? -1 : 1;
                    y.Kutu[ek] = y.Kutu[ek + 3] = s == 0 ? lo[ek] : hi[ek];
                    foreach (var kv in kenar)
                    {
                        int a = kv.Key / 8, c = kv.Key % 8;
                        if (((a >> ek) & 1) == s && ((c >> ek) & 1) == s) y.Kenarlar.Add(kv.Value);
                    }
                    g.Yuzler.Add(y);
                }
            return g;
        }

        /// <summary>Silindir ya da boru: o başlangıç merkezi, a eksen, R dış, r iç yarıçap (0: dolu), L boy.</summary>
        public static Govde Silindir(Belge b, double[] o, double[] a, double R, double r, double L)
        {
            var g = new Govde { Belge = b, Hacim = Math.PI * (R * R - r * r) * L };
            a = V.Birim(a);
            double[] o2 = V.Top(o, a, L);
            var dis = new[] { Kenar.Cember(o, a, R), Kenar.Cember(o2, a, R) };
            g.Cemberler.AddRange(dis);
            g.Kenarlar.AddRange(dis);
            Kenar[] ic = r > 0 ? new[] { Kenar.Cember(o, a, r), Kenar.Cember(o2, a, r) } : new Kenar[0];
            g.Kenarlar.AddRange(ic);
            double[] kutu = g.Kutu();
            g.Yuzler.Add(new Yuz { Govde = g, Orijin = o, Eksen = a, R = R, Alan = 2 * Math.PI * R * L, Kutu = kutu, Kenarlar = new List<Kenar>(dis) });
            if (r > 0) g.Yuzler.Add(new Yuz { Govde = g, Orijin = o, Eksen = a, R = r, Alan = 2 * Math.PI * r * L, Kutu = kutu, Kenarlar = new List<Kenar>(ic) });
            for (int u = 0; u < 2; u++)
            {
                var y = new Yuz { Govde = g, Norm = u == 0 ? V.Top(new double[3], a, -1) : a, Alan = Math.PI * (R * R - r * r) };
                y.Kenarlar.Add(dis[u]);
                if (r > 0) y.Kenarlar.Add(ic[u]);
                var tek = new Govde { Belge = b };
                tek.Cemberler.Add(dis[u]);
                y.Kutu = tek.Kutu();
                g.Yuzler.Add(y);
            }
            return g;
        }
    }
}

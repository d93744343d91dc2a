// SolidWorks stand-in: the files it writes. Flat patterns and selected faces as R12 DXF (LINE, CIRCLE);
// SaveAs in the plainest form of each format that carries the document's name and box; SaveBMP as a
// white image with the box outline. Not SolidWorks' exporters.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;

namespace SolidWorks.Interop.sldworks
{
    internal static class Ciktilar
    {
        private static string S(double v) { return v.ToString("0.######", Belge.Inv); }

        internal static string Dxf(List<double[]> cizgiler, List<double[]> daireler)
        {
            var d = new StringBuilder("0\nSECTION\n2\nHEADER\n9\n$ACADVER\n1\nAC1009\n0\nENDSEC\n0\nSECTION\n2\nENTITIES\n");
            foreach (var c in cizgiler)
                d.Append("0\nLINE\n8\n0\n10\n" + S(c[0]) + "\n20\n" + S(c[1]) + "\n30\n0\n11\n" + S(c[2]) + "\n21\n" + S(c[3]) + "\n31\n0\n");
            foreach (var c in daireler)
                d.Append("0\nCIRCLE\n8\n0\n10\n" + S(c[0]) + "\n20\n" + S(c[1]) + "\n30\n0\n40\n" + S(c[2]) + "\n");
            return d.Append("0\nENDSEC\n0\nEOF\n").ToString();
        }

        /// <summary>Kutunun boyutları (mm), büyükten küçüğe.</summary>
        private static double[] Olculer(Belge b)
        {
            double[] k = b.Kutusu();
            return new[] { k[3] - k[0], k[4] - k[1], k[5] - k[2] }.Select(x => x * 1000).OrderByDescending(x => x).ToArray();
        }

        /// <summary>ExportToDWG2: 1 sac açınımı (dış hat ve delikler), 2 seçili düz yüz (hizalama çerçevesine izdüşürülmüş).</summary>
        internal static bool Acinim(Belge b, string yol, int islem, double[] hiza)
        {
            var cizgi = new List<double[]>();
            var daire = new List<double[]>();
            if (islem == 1)
            {
                if (!b.AcinimVar) return false;
                var n = b.Acinim;
                // With AcinimVar set but no stored outline, the flat pattern is a rectangle of the
                // two largest box sizes in mm with a corner at the origin; SolidWorks unfolds the
                // actual part.
                if (n == null) { double[] o = Olculer(b); n = new List<double[]> { new[] { 0.0, 0 }, new[] { o[0], 0 }, new[] { o[0], o[1] }, new[] { 0, o[1] } }; }
                for (int i = 0; i < n.Count; i++) { var p = n[i]; var q = n[(i + 1) % n.Count]; cizgi.Add(new[] { p[0], p[1], q[0], q[1] }); }
                foreach (var d in b.Delikler) daire.Add(new[] { d[0], d[1], d[2] / 2 });
            }
            else
            {
                Yuz y = b.Secim;
                if (y == null || !y.IsPlane()) return false;
                if (hiza == null || hiza.Length < 9)
                {
                    double[] x0 = V.Dik(y.Norm), y0 = V.Capraz(y.Norm, x0);
                    hiza = new[] { 0, 0, 0, x0[0], x0[1], x0[2], y0[0], y0[1], y0[2] };
                }
                double[] o = { hiza[0], hiza[1], hiza[2] }, ex = { hiza[3], hiza[4], hiza[5] }, ey = { hiza[6], hiza[7], hiza[8] };
                Func<double[], double[]> iz = p => new[] { V.Nokta(V.Fark(p, o), ex) * 1000, V.Nokta(V.Fark(p, o), ey) * 1000 };
                foreach (var k in y.Kenarlar)
                {
                    // Any edge that is not a line is written as a full circle of its radius, so
                    // arcs of the face come out as whole circles, unlike SolidWorks, which writes
                    // arcs.
                    if (k.IsLine()) { double[] p = iz(k.A), q = iz(k.B); cizgi.Add(new[] { p[0], p[1], q[0], q[1] }); }
                    else { double[] m = iz(k.Merkez); daire.Add(new[] { m[0], m[1], k.R * 1000 }); }
                }
            }
            File.WriteAllText(yol, Dxf(cizgi, daire), Encoding.ASCII);
            return true;
        }

        /// <summary>Extension.SaveAs: STL (ASCII, kutu), DXF (kutunun ön görünüşü), PDF (tek sayfa), diğerleri kısa metin.</summary>
        internal static void Disari(Belge b, string yol)
        {
            double[] k = b.Kutusu().Select(x => x * 1000).ToArray();
            string ad = Path.GetFileName(b.Yol.Length > 0 ? b.Yol : b.GetTitle());
            string olcu = S(k[3] - k[0]) + " x " + S(k[4] - k[1]) + " x " + S(k[5] - k[2]) + " mm";
            string uz = Path.GetExtension(yol).ToLowerInvariant();
            if (uz == ".stl")
            {
                var s = new StringBuilder("solid " + ad + "\n");
                int[][] ucgen = { new[] { 0, 2, 1 }, new[] { 1, 2, 3 }, new[] { 4, 5, 6 }, new[] { 5, 7, 6 }, new[] { 0, 1, 4 }, new[] { 1, 5, 4 },
                                  new[] { 2, 6, 3 }, new[] { 3, 6, 7 }, new[] { 0, 4, 2 }, new[] { 2, 4, 6 }, new[] { 1, 3, 5 }, new[] { 3, 7, 5 } };
                Func<int, string> kose = i => S(k[(i & 1) == 0 ? 0 : 3]) + " " + S(k[(i & 2) == 0 ? 1 : 4]) + " " + S(k[(i & 4) == 0 ? 2 : 5]);
                foreach (var u in ucgen)
                    s.Append("facet normal 0 0 0\nouter loop\n" + string.Join("", u.Select(i => "vertex " + kose(i) + "\n")) + "endloop\nendfacet\n");
                File.WriteAllText(yol, s.Append("endsolid " + ad + "\n").ToString(), Encoding.ASCII);
            }
            else if (uz == ".dxf")
            {
                double w = k[3] - k[0], h = k[4] - k[1];
                File.WriteAllText(yol, Dxf(new List<double[]> { new[] { 0, 0, w, 0 }, new[] { w, 0, w, h }, new[] { w, h, 0, h }, new[] { 0, h, 0, 0 } }, new List<double[]>()), Encoding.ASCII);
            }
            else if (uz == ".pdf") File.WriteAllBytes(yol, Pdf(new[] { ad, "Kutu: " + olcu }));
            else File.WriteAllText(yol, "DALSARIO SolidWorks stand-in export\nbicim: " + uz.TrimStart('.') + "\nbelge: " + ad + "\nkutu: " + olcu + "\n", Encoding.UTF8);
        }

        /// <summary>Tek sayfalık, iki satır yazılı PDF (Helvetica; Türkçe harfler ASCII'ye indirilir).</summary>
        internal static byte[] Pdf(string[] satirlar)
        {
            string Asc(string t) => new string(t.Select(c => "çğıöşüÇĞİÖŞÜ".IndexOf(c) is int i && i >= 0 ? "cgiosuCGIOSU"[i] : c < 128 ? c : '?').ToArray())
                .Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
            var icerik = new StringBuilder("BT /F1 16 Tf 50 540 Td (" + Asc(satirlar[0]) + ") Tj ET\n");
            for (int i = 1; i < satirlar.Length; i++) icerik.Append("BT /F1 11 Tf 50 " + (540 - 24 * i) + " Td (" + Asc(satirlar[i]) + ") Tj ET\n");
            icerik.Append("0.5 w 30 30 782 535 re S\n");
            string[] nesne = {
                "<< /Type /Catalog /Pages 2 0 R >>", "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 842 595] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
                "<< /Length " + icerik.Length + " >>\nstream\n" + icerik + "endstream", "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>" };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var yer = new List<int>();
            for (int i = 0; i < nesne.Length; i++) { yer.Add(pdf.Length); pdf.Append((i + 1) + " 0 obj\n" + nesne[i] + "\nendobj\n"); }
            int xref = pdf.Length;
            pdf.Append("xref\n0 " + (nesne.Length + 1) + "\n0000000000 65535 f \n");
            foreach (int y in yer) pdf.Append(y.ToString("D10") + " 00000 n \n");
            pdf.Append("trailer\n<< /Size " + (nesne.Length + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }

        /// <summary>Beyaz zeminde kutunun çizgileri: model izometrik, teknik resim çerçeve içinde ön görünüş.</summary>
        internal static bool Bmp(Belge b, string yol, int en, int boy)
        {
            double[] k = b.Kutusu();
            using (var bmp = new Bitmap(en, boy))
            using (var g = Graphics.FromImage(bmp))
            using (var kalem = new Pen(Color.FromArgb(55, 65, 81), Math.Max(1, en / 400f)))
            {
                g.Clear(Color.White);
                var cizgi = new List<PointF[]>();
                if (b.Tur == 3)
                {
                    g.DrawRectangle(kalem, en * 0.02f, boy * 0.02f, en * 0.96f, boy * 0.96f);
                    cizgi.Add(new[] { new PointF((float)k[0], (float)-k[1]), new PointF((float)k[3], (float)-k[1]), new PointF((float)k[3], (float)-k[4]), new PointF((float)k[0], (float)-k[4]), new PointF((float)k[0], (float)-k[1]) });
                }
                else
                {
                    Func<int, PointF> iz = i =>
                    {
                        double x = k[(i & 1) == 0 ? 0 : 3], y = k[(i & 2) == 0 ? 1 : 4], z = k[(i & 4) == 0 ? 2 : 5];
                        return new PointF((float)((x - z) * 0.866), (float)(-(y + (x + z) * 0.5)));
                    };
                    for (int i = 0; i < 8; i++)
                        for (int e = 0; e < 3; e++)
                            if ((i & (1 << e)) == 0) cizgi.Add(new[] { iz(i), iz(i | (1 << e)) });
                }
                var hepsi = cizgi.SelectMany(c => c).ToList();
                float x0 = hepsi.Min(p => p.X), x1 = hepsi.Max(p => p.X), y0 = hepsi.Min(p => p.Y), y1 = hepsi.Max(p => p.Y);
                float o = Math.Min(en * 0.8f / Math.Max(1e-9f, x1 - x0), boy * 0.8f / Math.Max(1e-9f, y1 - y0));
                foreach (var c in cizgi)
                    g.DrawLines(kalem, c.Select(p => new PointF(en / 2f + (p.X - (x0 + x1) / 2) * o, boy / 2f + (p.Y - (y0 + y1) / 2) * o)).ToArray());
                bmp.Save(yol, ImageFormat.Bmp);
            }
            return true;
        }
    }
}

/*
 * Exports SolidWorks parts in batch to flat DWG or DXF outlines. When a drawing with the same name
 * sits beside a part, it also exports that drawing's current sheet to PDF. Calistir parses the
 * arguments, gathers and sorts the parts, trims them to the limit and passes them to Run. Run
 * connects to SolidWorks once, calls ExportFlat and ExportPdf for each part, and builds a summary
 * text from the tallies. ExportFlat uses the flat pattern when the part has one; otherwise it asks
 * SelectPlateFace for a plate face and an alignment frame. State shared between calls lives in the
 * static sink and SonPlakaKalinligi.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Dalsario.Islevler;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace SacCikti
{
    public static class SacIslem
    {
        /// <summary>
        /// Passed as the options argument of the sheet-metal ExportToDWG2 call; the plate-face call
        /// passes 0 there instead.
        /// </summary>
        const int SacSecenekleri = 5;

        /// <summary>
        /// Set at the start of each Calistir call; while it is null, Log drops every message.
        /// </summary>
        static Action<string> sink;
        /// <summary>
        /// Written by each SelectPlateFace call that gets past face selection, in the same units as
        /// the model; an early return leaves the previous value in place.
        /// </summary>
        public static double SonPlakaKalinligi;
        static void Log(string msg) { if (sink != null) sink(DateTime.Now.ToString("HH:mm:ss") + "  " + msg); }

        /// <summary>
        /// Returns 0 on success or after an --incele run, and 1 when any exception is caught;
        /// summary then holds the report or the error message. Only the first plain argument
        /// becomes the source; later ones are ignored. A switch that lacks its following value,
        /// such as a trailing "--out", falls through and can itself be taken as the source.
        /// </summary>
        public static int Calistir(string[] args, Action<string> logSink, out string summary)
        {
            sink = logSink;
            summary = "";
            string src = null, dst = null;
            bool alt = false;
            bool pdf = true;
            bool dxf = false;
            bool incelendi = false;
            // int.MaxValue means no trimming; a non-numeric --limit value makes int.Parse throw,
            // which the catch below turns into exit code 1.
            int limit = int.MaxValue;
            int code = 0;
            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    string a = args[i];
                    // Skipped so that it is not taken as the source path.
                    if (a == "--quiet") continue;
                    // The "--alt" switch only makes the folder search include subfolders. Whether PDFs
                    // are produced is controlled by "pdf", which "--no-pdf" clears.
                    if (a == "--alt") alt = true;
                    else if (a == "--no-pdf") pdf = false;
                    else if (a == "--dxf") dxf = true;
                    else if (a == "--incele" && i + 1 < args.Length) { Inspect(args[++i]); incelendi = true; }
                    else if (a == "--limit" && i + 1 < args.Length) limit = int.Parse(args[++i]);
                    else if (a == "--out" && i + 1 < args.Length) dst = args[++i];
                    else if (src == null) src = a;
                }
                // Every --incele part was already inspected while parsing, so no export runs even
                // if a source was also given.
                if (incelendi) return 0;
                if (src == null) throw new Exception("Kaynak klasör verilmedi.");
                src = Path.GetFullPath(src);
                // A single .sldprt file is accepted as the source; any other existing file fails
                // the directory check on the next line.
                bool tekParca = File.Exists(src) && src.EndsWith(".sldprt", StringComparison.OrdinalIgnoreCase);
                if (!tekParca && !Directory.Exists(src)) throw new Exception("Kaynak klasör bulunamadı:\n" + src);
                if (dst == null) throw new Exception("Hedef klasör verilmedi.");
                dst = Path.GetFullPath(dst);

                var parts = new List<string>();
                if (tekParca) parts.Add(src);
                else foreach (string f in Directory.GetFiles(src, "*.sldprt", alt ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
                {
                    // Files whose names begin with "~$" are left out.
                    if (Path.GetFileName(f).StartsWith("~$")) continue;
                    parts.Add(f);
                }
                // Sorting before the limit is applied makes --limit keep the first N names in
                // case-insensitive order, so repeated runs pick the same parts.
                parts.Sort(StringComparer.OrdinalIgnoreCase);
                if (parts.Count == 0) throw new Exception("Klasörde parça dosyası (.SLDPRT) yok:\n" + src);
                // The count before trimming lets the summary show the folder total; with 30 parts
                // and --limit 10 the first summary line reads "10 (klasörde 30)". A negative limit
                // makes RemoveRange throw, which ends the run with code 1.
                int total = parts.Count;
                if (parts.Count > limit) parts.RemoveRange(limit, parts.Count - limit);
                Directory.CreateDirectory(dst);

                summary = Run(parts, total, dst, pdf, dxf) + "\n\nKlasör: " + dst;
            }
            catch (Exception e)
            {
                code = 1;
                summary = "HATA: " + e.Message;
                Log(e.ToString());
            }
            return code;
        }

        /// <summary>
        /// Handles each part on its own, so a failure is recorded and the loop moves on. A flat
        /// export that returns a failure text is tried once more; a thrown exception skips the
        /// retry and goes straight into flatFail. The flat file and the PDF share baseName as their
        /// file stem.
        /// </summary>
        static string Run(List<string> parts, int total, string outDir, bool pdf, bool dxf)
        {
            ISldWorks sw = Connect();
            var sure = Stopwatch.StartNew();
            int okFlat = 0, okPlate = 0, okPdf = 0;
            string ext = dxf ? ".dxf" : ".dwg";
            string kind = dxf ? "DXF" : "DWG";
            var suspect = new List<string>();
            var flatFail = new List<string>();
            var noDrw = new List<string>();
            var pdfFail = new List<string>();
            var taken = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            for (int i = 0; i < parts.Count; i++)
            {
                string partPath = parts[i];
                string name = Path.GetFileNameWithoutExtension(partPath);
                Log("[" + (i + 1) + "/" + parts.Count + "] " + name);
                // The result comes from Ortak.Tekil together with the taken set that lives for the
                // whole loop; it names both output files of this part.
                string baseName = Ortak.Tekil(taken, name);

                try
                {
                    string fail = ExportFlat(sw, partPath, Path.Combine(outDir, baseName + ext), out string flatKind, out string warn);
                    if (fail != null)
                    {
                        Log("   ilk deneme olmadı (" + fail + "), yeniden deneniyor");
                        fail = ExportFlat(sw, partPath, Path.Combine(outDir, baseName + ext), out flatKind, out warn);
                    }
                    if (fail != null)
                    {
                        flatFail.Add(name + " (" + fail + ")");
                        Log("   çizim alınamadı: " + fail);
                    }
                    else if (flatKind == "sac") okFlat++;
                    else
                    {
                        okPlate++;
                        Log("   düz plaka: en büyük yüzeyden alındı");
                        // A warning can only arise on the plate path, because only SelectPlateFace
                        // sets it.
                        if (warn != null) { suspect.Add(name + " (" + warn + ")"); Log("   KONTROL ET: " + warn); }
                    }
                }
                catch (Exception e)
                {
                    flatFail.Add(name + " (" + e.Message + ")");
                    Log("   DWG hatası: " + e.Message);
                }

                if (pdf)
                {
                    string drw = Path.ChangeExtension(partPath, ".SLDDRW");
                    // The continue is safe because the PDF step is the last work on each part.
                    if (!File.Exists(drw)) { noDrw.Add(name); Log("   teknik resim yok, PDF atlandı"); continue; }
                    try
                    {
                        string fail = ExportPdf(sw, drw, Path.Combine(outDir, baseName + ".pdf"));
                        if (fail == null) okPdf++;
                        else { pdfFail.Add(name + " (" + fail + ")"); Log("   PDF alınamadı: " + fail); }
                    }
                    catch (Exception e)
                    {
                        pdfFail.Add(name + " (" + e.Message + ")");
                        Log("   PDF hatası: " + e.Message);
                    }
                }
            }

            var sb = new StringBuilder();
            // The header lines are followed by the lists, which AppendList adds only when they are
            // non-empty.
            sb.AppendLine("İşlenen parça : " + parts.Count + (total > parts.Count ? " (klasörde " + total + ")" : ""));
            sb.AppendLine(kind + "           : " + (okFlat + okPlate) + " (" + okFlat + " sac açınımı, " + okPlate + " düz plaka)");
            if (pdf) sb.AppendLine("PDF           : " + okPdf);
            sb.Append("Süre          : " + (int)sure.Elapsed.TotalSeconds + " sn");
            AppendList(sb, "Düz plaka olarak alındı ama KONTROL ET", suspect);
            AppendList(sb, kind + " alınamadı", flatFail);
            if (pdf) AppendList(sb, "Teknik resmi yok (PDF yok)", noDrw);
            if (pdf) AppendList(sb, "PDF alınamadı", pdfFail);
            return sb.ToString();
        }

        /// <summary>
        /// Shows at most 12 entries: with 15 items it adds the title with the count 15, twelve
        /// lines and a closing "... ve 3 tane daha".
        /// </summary>
        static void AppendList(StringBuilder sb, string title, List<string> items)
        {
            if (items.Count == 0) return;
            sb.Append("\n\n" + title + ": " + items.Count);
            for (int i = 0; i < items.Count && i < 12; i++) sb.Append("\n  " + items[i]);
            if (items.Count > 12) sb.Append("\n  ... ve " + (items.Count - 12) + " tane daha");
        }

        /// <summary>
        /// First tries to attach to a running instance. A COMException from that lookup falls
        /// through to starting a new, visible instance from the ProgID. A NotImplementedException
        /// instead returns a new SldWorks object directly, without the ProgID check or setting
        /// Visible.
        /// </summary>
        public static ISldWorks Connect()
        {
            try
            {
                ISldWorks running = (ISldWorks)Marshal.GetActiveObject("SldWorks.Application");
                Log("Çalışan SolidWorks'e bağlanıldı.");
                return running;
            }
            catch (COMException) { }
            catch (NotImplementedException) { return new SldWorks(); }
            Type t = Type.GetTypeFromProgID("SldWorks.Application");
            // A null type here means the ProgID is not registered on this machine.
            if (t == null) throw new Exception("SolidWorks bu bilgisayarda kurulu görünmüyor.");
            Log("SolidWorks başlatılıyor...");
            ISldWorks app = (ISldWorks)Activator.CreateInstance(t);
            app.Visible = true;
            return app;
        }

        /// <summary>
        /// Reuses a document that is already open and visible, and sets wasOpen so the caller
        /// leaves it open. A document that is loaded but not visible is opened again through
        /// OpenDoc6 in read-only, silent mode and is closed by the caller afterwards.
        /// </summary>
        static ModelDoc2 Open(ISldWorks sw, string path, swDocumentTypes_e type, out bool wasOpen)
        {
            ModelDoc2 doc = sw.GetOpenDocumentByName(path) as ModelDoc2;
            wasOpen = doc != null && doc.Visible;
            if (wasOpen) return doc;
            int err = 0, warn = 0;
            int opts = (int)(swOpenDocOptions_e.swOpenDocOptions_ReadOnly | swOpenDocOptions_e.swOpenDocOptions_Silent);
            doc = sw.OpenDoc6(path, (int)type, opts, "", ref err, ref warn);
            if (doc == null) throw new Exception("dosya açılamadı, hata kodu " + err);
            return doc;
        }

        /// <summary>
        /// Returns null on success or a short reason text on failure, and reports through kind
        /// whether the flat-pattern path ("sac") or the plate path ("plaka") was used. The document
        /// is closed in finally only if this call opened it.
        /// </summary>
        public static string ExportFlat(ISldWorks sw, string partPath, string dwgPath, out string kind, out string warn)
        {
            kind = "sac";
            warn = null;
            bool wasOpen;
            ModelDoc2 doc = Open(sw, partPath, swDocumentTypes_e.swDocPART, out wasOpen);
            try
            {
                // Deleting first means the File.Exists checks after export only succeed for a file
                // written by this call, not for a leftover one.
                if (File.Exists(dwgPath)) File.Delete(dwgPath);
                int e = 0;
                // The part is made active without a rebuild before the export calls run on it.
                sw.ActivateDoc3(doc.GetTitle(), false, (int)swRebuildOnActivation_e.swDontRebuildActiveDoc, ref e);
                bool ok;
                if (IsSheetMetal(doc))
                {
                    ok = ((PartDoc)doc).ExportToDWG2(dwgPath, partPath, (int)swExportToDWG_e.swExportToDWG_ExportSheetMetal,
                        true, null, false, false, SacSecenekleri, null);
                    return ok && File.Exists(dwgPath) ? null : "açınım dışa aktarılamadı";
                }
                kind = "plaka";
                double[] align;
                string fail = SelectPlateFace(doc, out align, out warn, true);
                if (fail != null) return fail;
                // align carries the frame built by SelectPlateFace; the selection made there is
                // cleared right after the export.
                ok = ((PartDoc)doc).ExportToDWG2(dwgPath, partPath, (int)swExportToDWG_e.swExportToDWG_ExportSelectedFacesOrLoops,
                    true, align, false, false, 0, null);
                doc.ClearSelection2(true);
                return ok && File.Exists(dwgPath) ? null : "yüzey dışa aktarılamadı";
            }
            finally { if (!wasOpen) sw.CloseDoc(doc.GetTitle()); }
        }

        /// <summary>
        /// Takes the solid body with the largest volume, measures that body's extent along the
        /// normal of each planar face, and picks the thickness to match. It then chooses the
        /// largest face at that thickness and builds an alignment frame from the face. Example: for
        /// a file named "Plaka (5 MM)", the nominal value is 0.005; a face whose extent is 0.00502
        /// counts as a match.
        /// </summary>
        public static string SelectPlateFace(ModelDoc2 model, out double[] align, out string warn, bool select = true)
        {
            align = null;
            warn = null;
            object[] bodies = ((PartDoc)model).GetBodies2((int)swBodyType_e.swSolidBody, true) as object[];
            if (bodies == null || bodies.Length == 0) return "katı gövde yok";
            Body2 body = null;
            double vol = 0;
            foreach (object bi in bodies)
            {
                double[] mp = ((Body2)bi).GetMassProperties(1);
                // Index 3 of the mass properties is read as the volume; bodies that return null
                // are skipped, and if every volume is zero, body stays null.
                if (mp != null && mp[3] > vol) { vol = mp[3]; body = (Body2)bi; }
            }
            if (body == null) return "gövde hacmi okunamadı";

            double nominal = ThicknessFromName(model.GetPathName());
            var flats = new List<Face2>();
            var exts = new List<double>();
            double minExt = double.MaxValue;
            bool nominalHit = false;
            foreach (Face2 f in (object[])body.GetFaces())
            {
                if (!((Surface)f.GetSurface()).IsPlane()) continue;
                double[] n = f.Normal;
                double e = Extent(body, n);
                flats.Add(f); exts.Add(e);
                if (e < minExt) minExt = e;
                // Since the nominal value is millimetres divided by 1000, the 0.00005 tolerance
                // equals 0.05 mm.
                if (nominal > 0 && Math.Abs(e - nominal) < 0.00005) nominalHit = true;
            }
            if (flats.Count == 0) return "düz yüzey yok";
            // When no face matches the name, the thinnest extent found over all planar faces is
            // used instead.
            double target = nominalHit ? nominal : minExt;
            Face2 face = null;
            double area = 0;
            for (int i = 0; i < flats.Count; i++)
            {
                if (Math.Abs(exts[i] - target) >= 0.00005) continue;
                double a = flats[i].GetArea();
                if (a > area) { area = a; face = flats[i]; }
            }
            if (face == null) return "düz yüzey yok";
            // Only set when a nominal value was parsed and no face matched it.
            string thNote = (nominal <= 0 || nominalHit) ? null :
                "adındaki kalınlık (" + (nominal * 1000).ToString("0.##") + " mm) modelde yok, en ince yön (" + (minExt * 1000).ToString("0.##") + " mm) alındı";

            // w is the face normal; v takes the direction of the longest straight edge and o its
            // start point, both read from the first six curve parameters of that edge.
            double[] w = Unit(face.Normal), v = null, o = null;
            double maxLen = 0;
            object[] edges = face.GetEdges() as object[];
            if (edges != null)
            {
                foreach (object ei in edges)
                {
                    Edge e = (Edge)ei;
                    if (!((Curve)e.GetCurve()).IsLine()) continue;
                    double[] p = e.GetCurveParams2();
                    double[] d = { p[3] - p[0], p[4] - p[1], p[5] - p[2] };
                    double len = Math.Sqrt(d[0] * d[0] + d[1] * d[1] + d[2] * d[2]);
                    if (len > maxLen) { maxLen = len; v = Unit(d); o = new[] { p[0], p[1], p[2] }; }
                }
            }
            double xMax, yMax, zMax, xMin, yMin, zMin;
            body.GetExtremePoint(w[0], w[1], w[2], out xMax, out yMax, out zMax);
            body.GetExtremePoint(-w[0], -w[1], -w[2], out xMin, out yMin, out zMin);
            // Projecting the gap between the two extreme points onto w gives the body's thickness
            // along the face normal.
            double t = (xMax - xMin) * w[0] + (yMax - yMin) * w[1] + (zMax - zMin) * w[2];
            SonPlakaKalinligi = t;
            // A face without straight edges, such as a disc, gets a helper axis instead. The x
            // axis is used unless the normal lies within about 0.9 of it, in which case the y axis
            // is used, so the cross product cannot vanish.
            if (v == null)
            {
                double[] helper = Math.Abs(w[0]) < 0.9 ? new[] { 1.0, 0, 0 } : new[] { 0.0, 1, 0 };
                v = Unit(Cross(helper, w));
                o = new[] { xMax, yMax, zMax };
            }
            // u = w × v completes the frame; align then lists the origin followed by the v, u and
            // w axes.
            double[] u = Cross(w, v);
            align = new[] { o[0], o[1], o[2], v[0], v[1], v[2], u[0], u[1], u[2], w[0], w[1], w[2] };
            // Only one warning is kept, in priority order: several bodies, then a thickness that
            // does not match the name, then a volume mismatch above 1%. Example: an area of 0.02
            // and t of 0.005 give 0.0001; against a volume of 0.000098, that is about a 2% gap, so
            // the warning is set.
            if (bodies.Length > 1) warn = bodies.Length + " gövdeli parça, en büyük gövde alındı";
            else if (thNote != null) warn = thNote;
            else if (vol > 0 && Math.Abs(area * t - vol) / vol > 0.01)
                warn = "düz plaka değil gibi (pah, havşa, kör delik ya da kademe olabilir)";
            // With select false, the call only fills align and warn and leaves the current
            // selection unchanged.
            if (!select) return null;
            model.ClearSelection2(true);
            return ((Entity)face).Select4(false, null) ? null : "yüzey seçilemedi";
        }

        /// <summary>
        /// Prints to the console the part's feature type names, marking suppressed ones. For each
        /// solid body it then prints the volume in mm³ and up to eight planar faces with their
        /// area, thickness along the normal, normal and edge count.
        /// </summary>
        static void Inspect(string partPath)
        {
            ISldWorks sw = Connect();
            bool wasOpen;
            ModelDoc2 model = Open(sw, partPath, swDocumentTypes_e.swDocPART, out wasOpen);
            try
            {
                Console.WriteLine("=== " + Path.GetFileName(partPath));
                var names = new StringBuilder();
                for (Feature f = (Feature)model.FirstFeature(); f != null; f = (Feature)f.GetNextFeature())
                    names.Append(f.GetTypeName2()).Append(f.IsSuppressed() ? "(bastırılmış) " : " ");
                Console.WriteLine("unsurlar: " + names);
                object[] bodies = ((PartDoc)model).GetBodies2((int)swBodyType_e.swSolidBody, true) as object[];
                Console.WriteLine("gövde: " + (bodies == null ? 0 : bodies.Length));
                if (bodies == null) return;
                foreach (object b in bodies)
                {
                    Body2 body = (Body2)b;
                    double[] mp = body.GetMassProperties(1);
                    Console.WriteLine("hacim mm3: " + (mp[3] * 1e9).ToString("0.#"));
                    var info = new List<string>();
                    foreach (Face2 f in (object[])body.GetFaces())
                    {
                        if (!((Surface)f.GetSurface()).IsPlane()) continue;
                        double[] n = f.Normal;
                        double xMax, yMax, zMax, xMin, yMin, zMin;
                        body.GetExtremePoint(n[0], n[1], n[2], out xMax, out yMax, out zMax);
                        body.GetExtremePoint(-n[0], -n[1], -n[2], out xMin, out yMin, out zMin);
                        double t = ((xMax - xMin) * n[0] + (yMax - yMin) * n[1] + (zMax - zMin) * n[2]) * 1000;
                        info.Add((f.GetArea() * 1e6).ToString("000000000.0") + "  kalınlık " + t.ToString("0.00") +
                            "  normal " + n[0].ToString("0.##") + " " + n[1].ToString("0.##") + " " + n[2].ToString("0.##") +
                            "  kenar " + f.GetEdgeCount());
                    }
                    // Areas are written zero-padded to nine integer digits, so sorting the strings
                    // and reversing them lists the largest areas first, as long as each area fits
                    // in those nine digits.
                    info.Sort();
                    info.Reverse();
                    for (int i = 0; i < info.Count && i < 8; i++) Console.WriteLine("  alan " + info[i]);
                }
            }
            finally { if (!wasOpen) sw.CloseDoc(model.GetTitle()); }
        }

        /// <summary>
        /// Gives the body's width along n when n has unit length, using the same projection as
        /// SelectPlateFace.
        /// </summary>
        static double Extent(Body2 body, double[] n)
        {
            double xMax, yMax, zMax, xMin, yMin, zMin;
            body.GetExtremePoint(n[0], n[1], n[2], out xMax, out yMax, out zMax);
            body.GetExtremePoint(-n[0], -n[1], -n[2], out xMin, out yMin, out zMin);
            return (xMax - xMin) * n[0] + (yMax - yMin) * n[1] + (zMax - zMin) * n[2];
        }

        /// <summary>
        /// Reads a number that follows "(" and comes before "MM", in any letter case and with a
        /// comma or a dot as the decimal separator, and converts it from millimetres. Example:
        /// "Flans (2,5 mm)" gives 2.5 and returns 0.0025. No match or an unreadable number returns
        /// 0, which callers treat as having no nominal thickness.
        /// </summary>
        static double ThicknessFromName(string path)
        {
            Match m = Regex.Match(Path.GetFileNameWithoutExtension(path), @"\(\s*(\d+(?:[.,]\d+)?)\s*MM", RegexOptions.IgnoreCase);
            if (!m.Success) return 0;
            double v;
            if (!double.TryParse(m.Groups[1].Value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out v)) return 0;
            return v / 1000.0;
        }

        /// <summary>
        /// A zero-length input gives NaN components.
        /// </summary>
        static double[] Unit(double[] v)
        {
            double l = Math.Sqrt(v[0] * v[0] + v[1] * v[1] + v[2] * v[2]);
            return new[] { v[0] / l, v[1] / l, v[2] / l };
        }

        static double[] Cross(double[] a, double[] b)
        {
            return new[] { a[1] * b[2] - a[2] * b[1], a[2] * b[0] - a[0] * b[2], a[0] * b[1] - a[1] * b[0] };
        }

        /// <summary>
        /// Looks for a "FlatPattern" feature among the top-level features and their direct
        /// subfeatures; suppressed features also count.
        /// </summary>
        static bool IsSheetMetal(ModelDoc2 model)
        {
            for (Feature f = (Feature)model.FirstFeature(); f != null; f = (Feature)f.GetNextFeature())
            {
                if (f.GetTypeName2() == "FlatPattern") return true;
                for (Feature c = (Feature)f.GetFirstSubFeature(); c != null; c = (Feature)c.GetNextSubFeature())
                    if (c.GetTypeName2() == "FlatPattern") return true;
            }
            return false;
        }

        /// <summary>
        /// Saves only the current sheet, without opening the PDF afterwards. It returns null on
        /// success or a text that includes the save error code.
        /// </summary>
        static string ExportPdf(ISldWorks sw, string drwPath, string pdfPath)
        {
            bool wasOpen;
            ModelDoc2 dwg = Open(sw, drwPath, swDocumentTypes_e.swDocDRAWING, out wasOpen);
            try
            {
                ExportPdfData data = (ExportPdfData)sw.GetExportFileData((int)swExportDataFileType_e.swExportPdfData);
                data.SetSheets((int)swExportDataSheetsToExport_e.swExportData_ExportCurrentSheet, null);
                data.ViewPdfAfterSaving = false;
                if (File.Exists(pdfPath)) File.Delete(pdfPath);
                int err = 0, warn = 0;
                int opts = (int)swSaveAsOptions_e.swSaveAsOptions_Silent;
                bool ok = dwg.Extension.SaveAs(pdfPath, (int)swSaveAsVersion_e.swSaveAsCurrentVersion, opts, data, ref err, ref warn);
                return ok && File.Exists(pdfPath) ? null : "kaydedilemedi, hata kodu " + err;
            }
            finally { if (!wasOpen) sw.CloseDoc(dwg.GetTitle()); }
        }
    }
}

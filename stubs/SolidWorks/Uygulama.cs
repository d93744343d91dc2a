// SolidWorks stand-in: the application (SldWorks) and its documents. Not SolidWorks.
// A document is the file at its own path: UTF-8 text, one "key=value" a line, '#' starts a comment,
// lengths in mm, paths relative to the file (see shared/STANDIN.md). One session is shared by every
// SldWorks object of the process, as every connection reaches the one running application.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace SolidWorks.Interop.sldworks
{
    public class SldWorks : ISldWorks
    {
        internal static readonly List<Belge> Acik = new List<Belge>();
        private static Belge etkin;
        private static int yeniNo;

        /// <summary>
        /// Setting this has no effect here, while SolidWorks shows or hides its main window.
        /// </summary>
        public bool Visible { get; set; }
        public object ActiveDoc { get { return etkin; } }

        internal static Belge Bul(string ad)
        {
            if (string.IsNullOrEmpty(ad)) return null;
            string tam = null;
            try { if (Path.IsPathRooted(ad)) tam = Path.GetFullPath(ad); } catch { }
            return Acik.FirstOrDefault(b => tam != null && string.Equals(b.Yol, tam, StringComparison.OrdinalIgnoreCase))
                ?? Acik.FirstOrDefault(b => string.Equals(b.GetTitle(), ad, StringComparison.OrdinalIgnoreCase));
        }

        public ModelDoc2 OpenDoc6(string fileName, int type, int options, string configuration, ref int errors, ref int warnings)
        {
            warnings = 0;
            Belge b = Bul(fileName);
            if (b != null) { errors = 0; etkin = b; return b; }
            try { b = Belge.Oku(fileName); }
            catch { errors = 2; return null; }     // dosya yok ya da okunamıyor
            errors = 0;
            b.SaltOkunur |= (options & 2) != 0;
            b.Visible = true;
            if (!string.IsNullOrEmpty(configuration)) b.ShowConfiguration2(configuration);
            Acik.Add(b);
            etkin = b;
            return b;
        }

        public object GetOpenDocumentByName(string documentName) { return Bul(documentName); }

        public object ActivateDoc3(string name, bool useUserPreferences, int option, ref int errors)
        {
            Belge b = Bul(name);
            errors = b == null ? 1 : 0;
            if (b != null) etkin = b;
            return b;
        }

        public void CloseDoc(string name)
        {
            Belge b = Bul(name);
            if (b == null) return;
            Acik.Remove(b);
            if (etkin == b) etkin = Acik.LastOrDefault();
        }

        public object NewDocument(string templateName, int paperSize, double width, double height)
        {
            Belge b;
            try { b = Belge.Oku(templateName); }
            catch { return null; }
            b.YeniBelge("Parça" + ++yeniNo);
            Acik.Add(b);
            etkin = b;
            return b;
        }

        /// <summary>
        /// The bitmap argument is ignored here, while SolidWorks uses it as the pane's tab image.
        /// </summary>
        public TaskpaneView CreateTaskpaneView2(string bitmap, string toolTip) { return new GorevPaneli(toolTip); }
        public object GetExportFileData(int fileType) { return new PdfVerisi(); }
        public object GetMathUtility() { return new Matematik(); }
        /// <summary>
        /// Always empty here, whatever preference is asked for; SolidWorks returns the stored
        /// value.
        /// </summary>
        public string GetUserPreferenceStringValue(int userPreference) { return ""; }

        public bool ReplaceReferencedDocument(string referencingDocument, string referencedDocument, string newReference)
        {
            if (!File.Exists(referencingDocument)) return false;
            string dizin = Path.GetDirectoryName(Path.GetFullPath(referencingDocument));
            bool oldu = false;
            var satirlar = File.ReadAllLines(referencingDocument, Encoding.UTF8);
            for (int i = 0; i < satirlar.Length; i++)
            {
                int k = satirlar[i].IndexOf('=');
                if (k < 0) continue;
                string anahtar = satirlar[i].Substring(0, k).Trim();
                if (anahtar != "model" && anahtar != "bilesen") continue;
                string[] p = satirlar[i].Substring(k + 1).Split('|');
                if (!string.Equals(Belge.Tam(dizin, p[0]), Path.GetFullPath(referencedDocument), StringComparison.OrdinalIgnoreCase)) continue;
                p[0] = Belge.Goreli(dizin, newReference);
                satirlar[i] = anahtar + "=" + string.Join("|", p);
                oldu = true;
            }
            if (oldu) File.WriteAllLines(referencingDocument, satirlar, new UTF8Encoding(false));
            return oldu;
        }
    }

    /// <summary>Bir belge: parça, montaj ya da teknik resim (şablonlar da).</summary>
    internal class Belge : ModelDoc2, PartDoc, AssemblyDoc
    {
        internal static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        internal string Yol = "";
        private string baslik;
        internal int Tur;
        internal bool SaltOkunur, Kirli;
        public bool Visible { get; set; }
        internal readonly List<string> Konfigler = new List<string>();
        internal string Etkin;
        internal string Malzeme = "";
        internal double Yogunluk = 7850;
        internal readonly Dictionary<string, Ozellikler> OzellikDizini = new Dictionary<string, Ozellikler>(StringComparer.OrdinalIgnoreCase);
        internal readonly List<Govde> Govdeler = new List<Govde>();
        internal SacVerisi Sac;
        internal List<double[]> Acinim;
        internal readonly List<double[]> Delikler = new List<double[]>();
        internal readonly List<Unsur> Unsurlar = new List<Unsur>();
        internal readonly List<BilesenKaydi> Kayitlar = new List<BilesenKaydi>();
        internal string Model, Standart;
        internal readonly List<string[]> Sutunlar = new List<string[]>();
        private readonly List<string> ham = new List<string>();    // olduğu gibi geri yazılan satırlar
        internal Yuz Secim;
        internal Unsur SeciliUnsur;
        internal Cizim Cizim;
        private readonly Dictionary<string, Belge> yuklu = new Dictionary<string, Belge>(StringComparer.OrdinalIgnoreCase);

        internal string Dizin { get { return Yol.Length > 0 ? Path.GetDirectoryName(Yol) : Directory.GetCurrentDirectory(); } }

        internal static string Tam(string dizin, string yol) { return Path.GetFullPath(Path.Combine(dizin, yol.Trim().Replace('\\', '/'))); }

        internal static string Goreli(string dizin, string yol)
        {
            yol = Path.GetFullPath(yol);
            return string.Equals(Path.GetDirectoryName(yol), dizin, StringComparison.OrdinalIgnoreCase) ? Path.GetFileName(yol) : yol;
        }

        internal static int TurBul(string yol)
        {
            switch (Path.GetExtension(yol).ToLowerInvariant())
            {
                case ".sldasm": case ".asmdot": return 2;
                case ".slddrw": case ".drwdot": return 3;
                default: return 1;
            }
        }

        private static double[] Sayilar(string s)
        {
            return s.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries).Select(x => double.Parse(x.Replace(',', '.'), Inv)).ToArray();
        }

        internal static Belge Oku(string yol)
        {
            yol = Path.GetFullPath(yol);
            var b = new Belge { Yol = yol, Tur = TurBul(yol) };
            b.SaltOkunur = (File.GetAttributes(yol) & FileAttributes.ReadOnly) != 0;
            foreach (string satir in File.ReadAllLines(yol, Encoding.UTF8))
            {
                string s = satir.Trim();
                int k = s.IndexOf('=');
                if (s.StartsWith("#") || k <= 0) { if (s.Length > 0) b.ham.Add(satir); continue; }
                string a = s.Substring(0, k).Trim(), d = s.Substring(k + 1).Trim();
                if (a == "konfig") { b.Konfigler.Add(d); continue; }
                if (a == "sac") { double[] n = Sayilar(d); b.Sac = new SacVerisi { Thickness = n[0] / 1000, BendRadius = n[1] / 1000, KFactor = n[2] }; continue; }
                if (a == "standart") { b.Standart = d; continue; }
                if (a == "bilesen") { b.Kayitlar.Add(BilesenKaydi.Oku(d, b.Dizin)); continue; }
                if (a.StartsWith("ozellik")) { b.OzellikOku(a.Substring(7), d); continue; }
                b.ham.Add(satir);
                double[] v;
                switch (a)
                {
                    case "malzeme": b.Malzeme = d; break;
                    case "yogunluk": b.Yogunluk = Sayilar(d)[0]; break;
                    case "kutu": v = Sayilar(d); b.Govdeler.Add(Govde.KutuGovde(b, new[] { v[0], v[1], v[2] }.Select(x => x / 1000).ToArray(), new[] { v[3], v[4], v[5] }.Select(x => x / 1000).ToArray())); break;
                    case "silindir":
                        v = Sayilar(d);
                        b.Govdeler.Add(Govde.Silindir(b, new[] { v[0], v[1], v[2] }.Select(x => x / 1000).ToArray(), new[] { v[3], v[4], v[5] },
                            v[6] / 2000, v.Length > 8 ? v[7] / 2000 : 0, v[v.Length - 1] / 1000));
                        break;
                    case "acinim": b.Acinim = new List<double[]>(); v = Sayilar(d); for (int i = 0; i + 1 < v.Length; i += 2) b.Acinim.Add(new[] { v[i], v[i + 1] }); break;
                    case "delik": b.Delikler.Add(Sayilar(d)); break;
                    case "unsur": b.Unsurlar.Add(new Unsur(b, d + (b.Unsurlar.Count + 1), d)); break;
                    case "model": b.Model = Tam(b.Dizin, d); break;
                    case "sutun": b.Sutunlar.Add(d.Split('|')); break;
                }
            }
            if (b.Tur != 3 && b.Konfigler.Count == 0) b.Konfigler.Add("Varsayılan");
            b.Etkin = b.Konfigler.FirstOrDefault();
            var ilk = new List<Unsur> { new Unsur(b, "Ön Düzlem", "RefPlane"), new Unsur(b, "Üst Düzlem", "RefPlane"), new Unsur(b, "Sağ Düzlem", "RefPlane") };
            if (b.Sac != null) { ilk.Add(new Unsur(b, "Sac-Levha1", "SheetMetal")); ilk.Add(new Unsur(b, "Düz-Desen1", "FlatPattern")); }
            b.Unsurlar.InsertRange(0, ilk);
            return b;
        }

        // ozellik.Ad[:tip]=değer ya da ozellik[Konfig].Ad[:tip]=değer
        private void OzellikOku(string a, string deger)
        {
            string kapsam = "";
            if (a.StartsWith("[")) { int k = a.IndexOf(']'); kapsam = a.Substring(1, k - 1); a = a.Substring(k + 1); }
            a = a.TrimStart('.');
            int tip = 30, i = a.LastIndexOf(':');
            if (i > 0 && int.TryParse(a.Substring(i + 1), out tip)) a = a.Substring(0, i); else tip = 30;
            OzellikYoneticisi(kapsam).Ekle(a, tip, deger, true);
        }

        internal Ozellikler OzellikYoneticisi(string kapsam)
        {
            kapsam = kapsam ?? "";
            Ozellikler o;
            if (!OzellikDizini.TryGetValue(kapsam, out o)) OzellikDizini[kapsam] = o = new Ozellikler(this);
            return o;
        }

        internal void YeniBelge(string ad)
        {
            Yol = ""; baslik = ad; Tur = 1; SaltOkunur = false; Visible = true;
            Cizim = new Cizim(this);
        }

        internal void Yaz()
        {
            var s = new List<string>();
            if (Tur != 3) { s.Add("konfig=" + Etkin); s.AddRange(Konfigler.Where(k => k != Etkin).Select(k => "konfig=" + k)); }
            foreach (var kv in OzellikDizini.OrderBy(k => k.Key.Length == 0 ? 0 : 1))
                foreach (var p in kv.Value.Liste)
                    s.Add("ozellik" + (kv.Key.Length > 0 ? "[" + kv.Key + "]" : "") + "." + p.Ad + (p.Tip != 30 ? ":" + p.Tip : "") + "=" + p.Deger.Replace("\r", " ").Replace("\n", " "));
            if (Sac != null) s.Add("sac=" + (Sac.Thickness * 1000).ToString("R", Inv) + " " + (Sac.BendRadius * 1000).ToString("R", Inv) + " " + Sac.KFactor.ToString("R", Inv));
            s.AddRange(Kayitlar.Select(k => "bilesen=" + k.Satir()));
            if (Standart != null) s.Add("standart=" + Standart);
            s.AddRange(ham);
            File.WriteAllLines(Yol, s, new UTF8Encoding(false));
        }

        /// <summary>Montajın bileşen belgesi: açıksa açık olan, değilse dosyadan (gizli) yüklenen.</summary>
        internal Belge Yukle(string yol)
        {
            Belge b = SldWorks.Bul(yol);
            if (b != null) return b;
            if (!yuklu.TryGetValue(yol, out b))
            {
                try { b = Oku(yol); } catch { b = null; }
                yuklu[yol] = b;
            }
            return b;
        }

        internal object[] Cocuklar(Belge ust)
        {
            return Kayitlar.Select(k => (object)new Bilesen(ust, this, k)).ToArray();
        }

        /// <summary>Kütle (kg) ve hacim (m³): parçada gövdelerden, montajda bileşenlerden.</summary>
        internal double[] KutleHacim()
        {
            if (Tur == 1) { double h = Govdeler.Sum(g => g.Hacim); return new[] { h * Yogunluk, h }; }
            double m = 0, v = 0;
            foreach (var k in Kayitlar)
            {
                if (k.Bastirilmis || k.Zarf) continue;
                Belge c = Yukle(k.Yol);
                if (c == null || c.Tur == 3) continue;
                double[] kv = c.KutleHacim();
                m += kv[0]; v += kv[1];
            }
            return new[] { m, v };
        }

        /// <summary>Kutu (m): parçada gövdelerin, montajda bileşenlerin (hepsi kendi yerinde), resimde modelin.</summary>
        internal double[] Kutusu()
        {
            var k = new[] { double.MaxValue, double.MaxValue, double.MaxValue, double.MinValue, double.MinValue, double.MinValue };
            Action<double[]> kat = x => { for (int i = 0; i < 3; i++) { k[i] = Math.Min(k[i], x[i]); k[i + 3] = Math.Max(k[i + 3], x[i + 3]); } };
            if (Tur == 1) foreach (var g in Govdeler) kat(g.Kutu());
            else if (Tur == 2) foreach (var r in Kayitlar) { var c = r.Bastirilmis ? null : Yukle(r.Yol); if (c != null && c.Tur != 3) kat(c.Kutusu()); }
            else if (Model != null) { var c = Yukle(Model); if (c != null && c.Tur != 3) kat(c.Kutusu()); }
            return k[0] > k[3] ? new double[6] : k;
        }

        internal bool AcinimVar { get { return Unsurlar.Any(u => u.Tip == "FlatPattern"); } }

        // ---------------- ModelDoc2
        public new int GetType() { return Tur; }
        public string GetTitle() { return baslik ?? Path.GetFileName(Yol); }
        public string GetPathName() { return Yol; }
        public ModelDocExtension Extension { get { return new Uzanti(this); } }
        public FeatureManager FeatureManager { get { return new UnsurYoneticisi(this); } }
        public SketchManager SketchManager { get { return Cizim ?? (Cizim = new Cizim(this)); } }
        public object ActiveView { get { return new Gorunum(); } }
        public object FirstFeature() { return Unsurlar.FirstOrDefault(); }
        public object GetActiveConfiguration() { return Tur == 3 ? null : new Konfig(this, Etkin); }
        public object GetConfigurationNames() { return Tur == 3 ? null : Konfigler.ToArray(); }
        public object GetActiveSketch2() { return Cizim != null && Cizim.Acik ? Cizim : null; }

        public bool ShowConfiguration2(string configurationName)
        {
            string k = Konfigler.FirstOrDefault(x => string.Equals(x, configurationName, StringComparison.OrdinalIgnoreCase));
            if (k == null) return false;
            if (k != Etkin) { Etkin = k; Kirli = true; }
            return true;
        }

        public void ClearSelection2(bool all) { Secim = null; SeciliUnsur = null; }
        /// <summary>
        /// Rebuilds nothing and always reports success.
        /// </summary>
        public bool ForceRebuild3(bool topOnly) { return true; }
        public bool GetSaveFlag() { return Kirli; }
        public void SetSaveFlag() { Kirli = true; }
        public bool IsOpenedReadOnly() { return SaltOkunur; }

        public bool Save3(int options, ref int errors, ref int warnings)
        {
            warnings = 0;
            // Yeni (kaydedilmemiş) belge yolsuzdur; salt okunur açılan ya da salt okunur dosya yazılmaz.
            if (Yol.Length == 0 || SaltOkunur || (File.Exists(Yol) && (File.GetAttributes(Yol) & FileAttributes.ReadOnly) != 0)) { errors = 1; return false; }
            Yaz();
            Kirli = false;
            errors = 0;
            return true;
        }

        public bool SaveBMP(string fileName, int width, int height) { return Ciktilar.Bmp(this, fileName, width, height); }
        /// <summary>
        /// These three view calls do nothing in this stub, while SolidWorks changes the view, zooms
        /// to fit and redraws the graphics.
        /// </summary>
        public void ShowNamedView2(string viewName, int viewId) { }
        public void ViewZoomtofit2() { }
        public void GraphicsRedraw2() { }

        // ---------------- PartDoc
        public object GetBodies2(int bodyType, bool visibleOnly) { return Govdeler.Cast<object>().ToArray(); }
        /// <summary>
        /// The inModelUnits argument is ignored, so the box is always in meters, whereas SolidWorks
        /// can give it in the document's units.
        /// </summary>
        public object GetPartBox(bool inModelUnits) { return Govdeler.Count == 0 ? null : Kutusu(); }
        /// <summary>
        /// The configuration argument is ignored here, so every configuration reports the same
        /// material.
        /// </summary>
        public string GetMaterialPropertyName2(string configuration, out string database) { database = Malzeme.Length > 0 ? "DALSARIO" : ""; return Malzeme; }

        /// <summary>
        /// The modelName, exportToSingleFile, both flip flags, sheetMetalOptions and views
        /// arguments are not passed on here, unlike in SolidWorks, where they shape the export.
        /// </summary>
        public bool ExportToDWG2(string filePath, string modelName, int action, bool exportToSingleFile, object alignment,
            bool isXDirFlipped, bool isYDirFlipped, int sheetMetalOptions, object views)
        {
            return Ciktilar.Acinim(this, filePath, action, alignment as double[]);
        }

        // ---------------- AssemblyDoc
        public int ResolveAllLightWeightComponents(bool warnUser) { return 0; }
    }
}

/*
 * Connects to SolidWorks, opens parts and assemblies silently and read-only, and reads sheet-metal
 * settings, material, mass, bounding box and custom properties from a part model. Oturum takes a
 * source that is a folder of .sldprt files, a single part or an assembly. It builds Agac, the
 * component tree in traversal order, and Parcalar, one entry per distinct part file and
 * configuration with its total quantity multiplied through nested subassemblies. Models are opened
 * lazily through Model. Birak and Dispose close only documents this code opened itself, so
 * documents the user already had visible stay open.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Web.Script.Serialization;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace Dalsario.Cekirdek
{
    // -----------------------------------------------------------
    //  Sw  -  SolidWorks baglantisi
    //
    //  Calisan SolidWorks'e baglanilir (GetActiveObject); yoksa baslatilir.
    // -----------------------------------------------------------
    public class Bilesen
    {
        /// <summary>
        /// Full path of the component file; Ad is derived from it without the extension.
        /// </summary>
        public string Yol;
        public string Konfig;
        /// <summary>
        /// Nesting depth, 1 for direct children of the root assembly; folder and single-part
        /// entries keep 0.
        /// </summary>
        public int Seviye;
        public bool Montaj;
        public ModelDoc2 Model;
        /// <summary>
        /// Set by Oturum.Model when the document was not already open and visible; Birak closes the
        /// document only when this is true.
        /// </summary>
        internal bool BizActik;
        public string Ad { get { return Path.GetFileNameWithoutExtension(Yol); } }
        /// <summary>
        /// In Agac, the count of identical siblings under one parent. In a Parcalar entry, the
        /// total count across the whole tree, including multipliers from parent assemblies.
        /// </summary>
        public int Adet = 1;
    }

    /// <summary>
    /// Result of Sw.Oku; any value whose read fails keeps the default set here.
    /// </summary>
    public class ParcaBilgi
    {
        /// <summary>
        /// True only when the part has at least one SheetMetal feature and also a FlatPattern
        /// feature.
        /// </summary>
        public bool Sac;
        public int SacGovde;
        /// <summary>
        /// Thickness and bend radius in millimetres, converted from the metres SolidWorks reports.
        /// </summary>
        public double Kalinlik, Radyus;
        public double Kutle, Hacim;
        /// <summary>
        /// Remains NaN unless the bend allowance type is K-factor.
        /// </summary>
        public double KFaktor = double.NaN;
        public string BukumTuru = "", Malzeme = "";
        /// <summary>
        /// Bounding box edge lengths in millimetres, largest first; stays all zero if the box
        /// cannot be read.
        /// </summary>
        public double[] Kutu = new double[3];
        /// <summary>
        /// Keys are case-insensitive, so "malzeme" and "Malzeme" share one slot.
        /// </summary>
        public Dictionary<string, string> Ozellik = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }

    public static class Sw
    {
        /// <summary>
        /// Turkish culture, used by Mm so numbers are shown with a decimal comma.
        /// </summary>
        public static readonly CultureInfo Tr = new CultureInfo("tr-TR");

        // -------------------------------------------------------
        public static ISldWorks Baglan(Action<string> log)
        {
            // Tries the running instance first. A COMException means none is registered, so
            // control falls through to start a new one; a NotImplementedException returns a new
            // SldWorks object instead.
            try
            {
                ISldWorks c = (ISldWorks)Marshal.GetActiveObject("SldWorks.Application");
                if (log != null) log("Çalışan SolidWorks'e bağlanıldı.");
                return c;
            }
            catch (COMException) { }
            catch (NotImplementedException) { return new SldWorks(); }

            // A null type means the ProgID is not registered on this machine. A newly started
            // instance is made visible.
            Type t = Type.GetTypeFromProgID("SldWorks.Application");
            if (t == null) throw new Exception("SolidWorks bu bilgisayarda kurulu görünmüyor.");
            if (log != null) log("SolidWorks başlatılıyor...");
            ISldWorks yeni = (ISldWorks)Activator.CreateInstance(t);
            yeni.Visible = true;
            return yeni;
        }

        /// <summary>
        /// Never starts SolidWorks. Returns null when no instance is running, no document is
        /// active, the active document has no saved path, or any call fails.
        /// </summary>
        public static string EtkinBelge()
        {
            try
            {
                ISldWorks s = (ISldWorks)Marshal.GetActiveObject("SldWorks.Application");
                ModelDoc2 m = s.ActiveDoc as ModelDoc2;
                string yol = m == null ? null : m.GetPathName();
                return string.IsNullOrEmpty(yol) ? null : yol;
            }
            catch { return null; }
        }

        /// <summary>
        /// Decided by extension alone and case-insensitively, so "A.SLDASM" is an assembly and any
        /// unknown extension is treated as a part.
        /// </summary>
        public static swDocumentTypes_e Tur(string path)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".sldasm": return swDocumentTypes_e.swDocASSEMBLY;
                case ".slddrw": return swDocumentTypes_e.swDocDRAWING;
                default: return swDocumentTypes_e.swDocPART;
            }
        }

        /// <summary>
        /// acikti is true only when the document is already loaded and visible; it is then returned
        /// unchanged. A loaded but hidden document, such as one held as an assembly reference, goes
        /// through OpenDoc6 and reports acikti false, so the caller may close it later. Throws with
        /// the error code when OpenDoc6 returns null.
        /// </summary>
        public static ModelDoc2 Ac(ISldWorks sw, string path, out bool acikti)
        {
            ModelDoc2 m = sw.GetOpenDocumentByName(path) as ModelDoc2;
            acikti = m != null && m.Visible;
            if (acikti) return m;          // calisan dosya icin Close cagrilmaz, yanlislikla kapatilirdi
            int hata = 0, uyari = 0;
            m = (ModelDoc2)sw.OpenDoc6(path, (int)Tur(path), (int)(swOpenDocOptions_e.swOpenDocOptions_Silent | swOpenDocOptions_e.swOpenDocOptions_ReadOnly), "", ref hata, ref uyari);
            if (m == null) throw new Exception("dosya açılamadı, hata kodu " + hata);
            return m;
        }

        /// <summary>
        /// Activates by window title without rebuilding; the returned error code is ignored.
        /// </summary>
        public static void Etkinlestir(ISldWorks sw, ModelDoc2 model)
        {
            int hata = 0;
            sw.ActivateDoc3(model.GetTitle(), false, (int)swRebuildOnActivation_e.swDontRebuildActiveDoc, ref hata);
        }

        // -------------------------------------------------------
        public static string Mm(double v) { return v.ToString("0.##", Tr); }

        /// <summary>
        /// A comma is turned into a dot before invariant parsing, so "2,5" and " 2.5 " both give
        /// 2.5. Null becomes empty and throws.
        /// </summary>
        public static double Sayi(string s)
        {
            double v;
            if (!double.TryParse((s ?? "").Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out v))
                throw new Exception("Sayı okunamadı: \"" + s + "\"");
            return v;
        }

        /// <summary>
        /// Walks the top-level features and one level of their sub-features, collecting SheetMetal
        /// features in tree order; deeper sub-features are not visited.
        /// </summary>
        public static List<Feature> SacUnsurlari(ModelDoc2 model)
        {
            var liste = new List<Feature>();
            Feature f = model.FirstFeature() as Feature;
            while (f != null)
            {
                if (f.GetTypeName2() == "SheetMetal")
                    liste.Add(f);
                Feature g = f.GetFirstSubFeature() as Feature;
                while (g != null) { if (g.GetTypeName2() == "SheetMetal") liste.Add(g); g = g.GetNextSubFeature() as Feature; }
                f = f.GetNextFeature() as Feature;
            }
            return liste;
        }

        /// <summary>
        /// Uses the same two-level walk and returns true at the first FlatPattern feature.
        /// </summary>
        public static bool AcinimVar(ModelDoc2 model)
        {
            Feature f = model.FirstFeature() as Feature;
            while (f != null)
            {
                if (f.GetTypeName2() == "FlatPattern") return true;
                for (Feature g = f.GetFirstSubFeature() as Feature; g != null; g = g.GetNextSubFeature() as Feature)
                    if (g.GetTypeName2() == "FlatPattern") return true;
                f = f.GetNextFeature() as Feature;
            }
            return false;
        }

        public static ParcaBilgi Oku(ModelDoc2 model, string konfig)
        {
            ParcaBilgi p = new ParcaBilgi();
            // For assemblies only mass, volume and custom properties are read. In the
            // mass-property array, index 3 is volume and index 5 is mass, hence the length check
            // above 5.
            if (model.GetType() != (int)swDocumentTypes_e.swDocPART)
            {
                try
                {
                    int e = 0;
                    double[] kt = model.Extension.GetMassProperties2(1, out e, true) as double[];
                    if (kt != null && kt.Length > 5) { p.Kutle = kt[5]; p.Hacim = kt[3]; }
                }
                catch { }
                OzellikOku(model, konfig, p);
                return p;
            }

            List<Feature> bukumler = SacUnsurlari(model);
            // SacGovde counts sheet-metal features, but only the first one supplies thickness,
            // radius and allowance.
            p.SacGovde = bukumler.Count;
            p.Sac = bukumler.Count > 0 && AcinimVar(model);

            if (bukumler.Count > 0)
            {
                try
                {
                    SheetMetalFeatureData sd = bukumler[0].GetDefinition() as SheetMetalFeatureData;
                    p.Kalinlik = sd.Thickness * 1000.0;
                    p.Radyus = sd.BendRadius * 1000.0;
                    CustomBendAllowance cba = sd.GetCustomBendAllowance();
                    // A custom bend allowance, when present, overrides the feature's own type and
                    // K-factor.
                    int tur = cba != null ? cba.Type : sd.BendAllowanceType;
                    switch (tur)
                    {
                        // KFaktor is filled only in this branch; the other types just set a label.
                        case (int)swBendAllowanceTypes_e.swBendAllowanceKFactor: p.KFaktor = cba != null ? cba.KFactor : sd.KFactor; p.BukumTuru = "K faktörü"; break;
                        case (int)swBendAllowanceTypes_e.swBendAllowanceBendTable: p.BukumTuru = "Büküm tablosu"; break;
                        case (int)swBendAllowanceTypes_e.swBendAllowanceDirect: p.BukumTuru = "Büküm payı"; break;
                        case (int)swBendAllowanceTypes_e.swBendAllowanceDeduction: p.BukumTuru = "Büküm kesintisi"; break;
                        default: p.BukumTuru = "Diğer"; break;
                    }
                }
                catch { }
            }

            try
            {
                string kaynak;
                // Material name for the given configuration, or the active one when konfig is
                // null; a null result becomes empty.
                p.Malzeme = ((PartDoc)model).GetMaterialPropertyName2(konfig ?? "", out kaynak) ?? "";
            }
            catch { }

            try
            {
                int e = 0;
                double[] kt = model.Extension.GetMassProperties2(1, out e, true) as double[];
                if (kt != null && kt.Length > 5) { p.Kutle = kt[5]; p.Hacim = kt[3]; }
            }
            catch { }

            try
            {
                // The box array holds the minimum corner at indices 0 to 2 and the maximum at 3 to
                // 5. For example, corners (0,0,0) and (0.1,0.02,0.3) give 100, 20 and 300 mm,
                // sorted to 300, 100 and 20.
                double[] kb = ((PartDoc)model).GetPartBox(true) as double[];
                if (kb != null)
                {
                    double[] dim = { Math.Abs(kb[3] - kb[0]) * 1000.0, Math.Abs(kb[4] - kb[1]) * 1000.0, Math.Abs(kb[5] - kb[2]) * 1000.0 };
                    Array.Sort(dim); Array.Reverse(dim);
                    p.Kutu = dim;
                }
            }
            catch { }

            OzellikOku(model, konfig, p);
            // The custom property "Malzeme" is used only when the material name came back empty.
            if (p.Malzeme.Length == 0 && p.Ozellik.ContainsKey("Malzeme")) p.Malzeme = p.Ozellik["Malzeme"];
            return p;
        }

        /// <summary>
        /// Reads file-level properties (scope "") first, then configuration-specific ones. A later
        /// non-empty resolved value overwrites an earlier one, but an empty value is stored only if
        /// the name is not yet present. For example, file Malzeme="S235" and configuration
        /// Malzeme="" keeps S235.
        /// </summary>
        private static void OzellikOku(ModelDoc2 model, string konfig, ParcaBilgi b)
        {
            string[] kapsam = string.IsNullOrEmpty(konfig) ? new[] { "" } : new[] { "", konfig };
            foreach (string k in kapsam)
            {
                try
                {
                    CustomPropertyManager m = model.Extension.CustomPropertyManager[k];
                    string[] adlar = m.GetNames() as string[];
                    if (adlar == null) continue;
                    foreach (string ad in adlar)
                    {
                        string ham, cozulmus; bool cozuldu, bagli;
                        m.Get6(ad, false, out ham, out cozulmus, out cozuldu, out bagli);
                        if (!string.IsNullOrEmpty(cozulmus) || !b.Ozellik.ContainsKey(ad)) b.Ozellik[ad] = cozulmus ?? "";
                    }
                }
                catch { }
            }
        }
    }

    // -----------------------------------------------------------
    //  Oturum
    //
    //  Kaynak: bir .SLDPRT, bir montaj veya klasor.
    //  Montajda ic ice montajlar gezilir; ayni dosyadan 25 adet varsa 25 kez acilmaz,
    //  adet olarak sayilir.
    // -----------------------------------------------------------
    public class Oturum : IDisposable
    {
        /// <summary>
        /// Agac and Parcalar share Bilesen objects only in folder and single-part mode; assembly
        /// traversal puts separate merged copies into Parcalar.
        /// </summary>
        public ISldWorks App;
        public string Kaynak;
        public bool KaynakMontaj;
        public ModelDoc2 Kok;
        public List<Bilesen> Parcalar = new List<Bilesen>();
        public List<Bilesen> Agac = new List<Bilesen>();
        /// <summary>
        /// Descriptions of components skipped because they could not be read or had no path.
        /// </summary>
        public List<string> Atlanan = new List<string>();
        private bool kokuBizActik;
        private Action<string> log;

        /// <summary>
        /// Throws on an empty source, a missing path, a drawing, or an assembly or folder without
        /// parts. SolidWorks is connected before the source type is checked.
        /// </summary>
        public Oturum(string kaynak, bool altKlasor, Action<string> log)
        {
            this.log = log;
            if (string.IsNullOrEmpty(kaynak)) throw new Exception("Kaynak verilmedi.");
            Kaynak = Path.GetFullPath(kaynak);
            App = Sw.Baglan(log);

            if (Directory.Exists(Kaynak))
            {
                var dosyalar = new List<string>();
                // Files starting with "~$" are excluded; the rest are sorted case-insensitively.
                // Their models stay null until Model opens them.
                foreach (string f in Directory.GetFiles(Kaynak, "*.sldprt", altKlasor ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
                    if (!Path.GetFileName(f).StartsWith("~$")) dosyalar.Add(f);
                dosyalar.Sort(StringComparer.OrdinalIgnoreCase);
                if (dosyalar.Count == 0) throw new Exception("Klasörde parça dosyası (.SLDPRT) yok:\n" + Kaynak);
                foreach (string p in dosyalar)
                {
                    Bilesen b = new Bilesen { Yol = p };
                    Parcalar.Add(b); Agac.Add(b);
                }
                return;
            }

            if (!File.Exists(Kaynak)) throw new Exception("Kaynak bulunamadı:\n" + Kaynak);
            swDocumentTypes_e tur = Sw.Tur(Kaynak);
            if (tur == swDocumentTypes_e.swDocDRAWING) throw new Exception("Kaynak bir montaj, parça ya da klasör olmalı.");

            bool acikti;
            Kok = Sw.Ac(App, Kaynak, out acikti);
            // Remembered so Dispose closes the root only if this session opened it.
            kokuBizActik = !acikti;

            if (tur == swDocumentTypes_e.swDocPART)
            {
                Bilesen b = new Bilesen { Yol = Kaynak, Model = Kok };
                try { b.Konfig = ((Configuration)Kok.GetActiveConfiguration()).Name; } catch { }
                Parcalar.Add(b); Agac.Add(b); return;
            }

            KaynakMontaj = true;
            // Any failure while reading the assembly runs Dispose before rethrowing, so a root
            // opened here is closed again.
            try
            {
                AssemblyDoc ad = (AssemblyDoc)Kok;
                // Resolving lightweight components lets GetModelDoc2 return models; a failure here
                // is ignored and those models are opened later by Model.
                try { ad.ResolveAllLightWeightComponents(false); } catch { }
                Configuration cfg = Kok.GetActiveConfiguration() as Configuration;
                Component2 kok = cfg == null ? null : cfg.GetRootComponent3(true) as Component2;
                if (kok == null) throw new Exception("Montajın bileşenleri okunamadı.");
                var tekil = new Dictionary<string, Bilesen>(StringComparer.OrdinalIgnoreCase);
                Gez(kok, 1, 1, tekil);
                if (log != null) foreach (string a in Atlanan) log("UYARI: okunamayan bileşen listeye girmedi: " + a);
                if (Parcalar.Count == 0) throw new Exception("Montajda parça bulunamadı.");
            }
            catch { Dispose(); throw; }
        }

        // Lightweight bilesenlerin GetModelDoc2'si null doner
        private void Gez(Component2 ust, int seviye, int carpan, Dictionary<string, Bilesen> tekil)
        {
            // The first pass skips suppressed, BOM-excluded and envelope components and merges
            // siblings with the same path and referenced configuration into one entry with a
            // count. The second pass adds each entry to Agac, recurses into subassemblies with the
            // multiplier times the count, and merges parts into tekil across the whole tree. For
            // example, two copies of S holding three P, plus one P at the root, gives P a total of
            // 3*2+1=7.
            object[] cocuklar = ust.GetChildren() as object[];
            if (cocuklar == null) return;

            var ilkGecis = new Dictionary<string, Bilesen>(StringComparer.OrdinalIgnoreCase);
            var liste = new List<KeyValuePair<Bilesen, Component2>>();
            foreach (object o in cocuklar)
            {
                Component2 c = (Component2)o;
                bool ele;
                try { ele = c.IsSuppressed() || c.ExcludeFromBOM || c.IsEnvelope(); }
                catch (Exception e) { Atlanan.Add("bir bileşen (" + e.Message + ")"); continue; }
                if (ele) continue;
                string yol = c.GetPathName();
                if (string.IsNullOrEmpty(yol))
                {
                    try { Atlanan.Add(c.Name2 + " (dosya yolu yok)"); }
                    catch { Atlanan.Add("bir bileşen (dosya yolu yok)"); }
                    continue;
                }
                string anahtar = yol + "|" + c.ReferencedConfiguration;
                Bilesen b;
                if (ilkGecis.TryGetValue(anahtar, out b)) { b.Adet++; continue; }
                b = new Bilesen { Yol = yol, Konfig = c.ReferencedConfiguration, Seviye = seviye, Model = c.GetModelDoc2() as ModelDoc2 };
                b.Montaj = yol.EndsWith(".sldasm", StringComparison.OrdinalIgnoreCase);
                ilkGecis[anahtar] = b;
                liste.Add(new KeyValuePair<Bilesen, Component2>(b, c));
            }

            foreach (KeyValuePair<Bilesen, Component2> kv in liste)
            {
                Bilesen b = kv.Key;
                Agac.Add(b);
                if (b.Montaj)
                {
                    Gez(kv.Value, seviye + 1, carpan * b.Adet, tekil);
                    continue;
                }
                string tek = b.Yol + "|" + b.Konfig;
                Bilesen onceden;
                if (tekil.TryGetValue(tek, out onceden)) { onceden.Adet += b.Adet * carpan; continue; }
                onceden = new Bilesen { Yol = b.Yol, Konfig = b.Konfig, Model = b.Model, Adet = b.Adet * carpan };
                tekil[tek] = onceden;
                Parcalar.Add(onceden);
            }
        }

        /// <summary>
        /// Opens the document on first use and caches it in the entry. Konfig is taken from the
        /// active configuration only when it is still null, as in folder mode.
        /// </summary>
        public ModelDoc2 Model(Bilesen b)
        {
            if (b.Model != null) return b.Model;
            if (!File.Exists(b.Yol)) throw new Exception("dosya yok");
            bool acikti;
            b.Model = Sw.Ac(App, b.Yol, out acikti);
            b.BizActik = !acikti;
            if (b.Konfig == null) { try { b.Konfig = ((Configuration)b.Model.GetActiveConfiguration()).Name; } catch { } }
            return b.Model;
        }

        /// <summary>
        /// Clearing Model after closing means the next Model call reopens the document.
        /// </summary>
        public void Birak(Bilesen b)
        {
            if (b.BizActik && b.Model != null)
            {
                try { App.CloseDoc(b.Model.GetTitle()); } catch { }
                b.Model = null; b.BizActik = false;
            }
        }

        /// <summary>
        /// Releases every Parcalar entry, then closes the root only when this session opened it;
        /// Kok is cleared either way.
        /// </summary>
        public void Dispose()
        {
            foreach (Bilesen b in Parcalar) Birak(b);
            if (kokuBizActik && Kok != null) { try { App.CloseDoc(Kok.GetTitle()); } catch { } }
            Kok = null;
        }
    }
}

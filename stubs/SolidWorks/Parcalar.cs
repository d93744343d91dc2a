// SolidWorks stand-in: features, sheet metal data, configurations, components, custom properties,
// the document extension and the BOM table. Not SolidWorks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SolidWorks.Interop.sldworks
{
    /// <summary>
    /// Always null here, unlike SolidWorks, which returns a feature's first sub-feature when it has
    /// one, so a walk over sub-features finds nothing in this stub.
    /// </summary>
    internal class Unsur : Feature
    {
        private readonly Belge belge;
        public string Name { get; private set; }
        internal readonly string Tip;

        public Unsur(Belge b, string ad, string tip) { belge = b; Name = ad; Tip = tip; }

        public string GetTypeName2() { return Tip; }
        public object GetNextFeature() { int i = belge.Unsurlar.IndexOf(this); return i >= 0 && i + 1 < belge.Unsurlar.Count ? belge.Unsurlar[i + 1] : null; }
        public object GetFirstSubFeature() { return null; }
        public object GetNextSubFeature() { return null; }
        /// <summary>
        /// Always false in this stub, whereas SolidWorks reports the feature's actual suppression
        /// state.
        /// </summary>
        public bool IsSuppressed() { return false; }
        public bool Select2(bool append, int mark) { belge.SeciliUnsur = this; belge.Secim = null; return true; }

        public object GetDefinition()
        {
            if (Tip != "SheetMetal" || belge.Sac == null) return null;
            var s = belge.Sac;
            return new SacVerisi { Thickness = s.Thickness, BendRadius = s.BendRadius, KFactor = s.KFactor, BendAllowanceType = s.BendAllowanceType };
        }

        public bool ModifyDefinition(object definition, object topDoc, object component)
        {
            var d = definition as SacVerisi;
            if (d == null || Tip != "SheetMetal" || belge.Sac == null) return false;
            belge.Sac = new SacVerisi { Thickness = d.Thickness, BendRadius = d.BendRadius, KFactor = d.KFactor, BendAllowanceType = d.BendAllowanceType };
            belge.Kirli = true;
            return true;
        }
    }

    /// <summary>Sac unsurunun verisi, metre cinsinden; büküm payı türü K faktörü (2).</summary>
    internal class SacVerisi : SheetMetalFeatureData
    {
        public double Thickness { get; set; }
        public double BendRadius { get; set; }
        public double KFactor { get; set; }
        public int BendAllowanceType { get; set; } = 2;

        public CustomBendAllowance GetCustomBendAllowance() { return new BukumPayi { Type = BendAllowanceType, KFactor = KFactor }; }
        public void SetCustomBendAllowance(CustomBendAllowance b) { BendAllowanceType = b.Type; KFactor = b.KFactor; }
        /// <summary>
        /// Both override setters are empty here, while SolidWorks records whether the feature
        /// overrides the default sheet metal parameters.
        /// </summary>
        public void SetOverrideDefaultParameter(bool overrideDefault) { }
        public void SetOverrideDefaultParameter2(int parameter, bool overrideDefault) { }
    }

    internal class BukumPayi : CustomBendAllowance
    {
        public int Type { get; set; } = 2;
        public double KFactor { get; set; } = 0.5;
    }

    internal class Konfig : Configuration
    {
        private readonly Belge belge;
        public string Name { get; private set; }
        public Konfig(Belge b, string ad) { belge = b; Name = ad; }
        /// <summary>
        /// SolidWorks returns the configuration's alternate name; here it is always empty, and the
        /// flag below is always false.
        /// </summary>
        public string AlternateName { get { return ""; } }
        public bool UseAlternateNameInBOM { get { return false; } }
        public object GetRootComponent3(bool resolve) { return belge.Tur == 2 ? new Bilesen(belge, null, null) : null; }
    }

    /// <summary>Montajdaki bir bileşen satırı: yol|konfig[|bastirilmis][|bomdisi][|zarf].</summary>
    internal class BilesenKaydi
    {
        public string Ham, Yol, Konfig;
        public bool Bastirilmis, BomDisi, Zarf;

        public static BilesenKaydi Oku(string satir, string dizin)
        {
            string[] p = satir.Split('|');
            var k = new BilesenKaydi { Ham = p[0].Trim(), Yol = Belge.Tam(dizin, p[0]), Konfig = p.Length > 1 && p[1].Trim().Length > 0 ? p[1].Trim() : null };
            foreach (string b in p.Skip(2).Select(x => x.Trim()))
            {
                if (b == "bastirilmis") k.Bastirilmis = true;
                else if (b == "bomdisi") k.BomDisi = true;
                else if (b == "zarf") k.Zarf = true;
            }
            return k;
        }

        public string Satir()
        {
            return Ham + "|" + (Konfig ?? "") + (Bastirilmis ? "|bastirilmis" : "") + (BomDisi ? "|bomdisi" : "") + (Zarf ? "|zarf" : "");
        }
    }

    /// <summary>Bileşen: kayıt null ise montajın kök bileşeni.</summary>
    internal class Bilesen : Component2
    {
        private readonly Belge kok, ust;
        private readonly BilesenKaydi k;

        public Bilesen(Belge kok, Belge ust, BilesenKaydi k) { this.kok = kok; this.ust = ust; this.k = k; }

        private Belge Model { get { return k == null ? kok : kok.Yukle(k.Yol); } }
        public string Name2 { get { return k == null ? kok.GetTitle() : Path.GetFileNameWithoutExtension(k.Yol) + "-" + (ust.Kayitlar.IndexOf(k) + 1); } }

        public string ReferencedConfiguration
        {
            get
            {
                if (k == null) return kok.Etkin;
                var m = Model;
                return k.Konfig ?? (m != null ? m.Etkin : null);
            }
            set { if (k != null) { k.Konfig = value; ust.Kirli = true; } }
        }

        public bool ExcludeFromBOM { get { return k != null && k.BomDisi; } }
        public bool IsSuppressed() { return k != null && k.Bastirilmis; }
        public bool IsEnvelope() { return k != null && k.Zarf; }
        public string GetPathName() { return k == null ? kok.Yol : k.Yol; }
        public object GetModelDoc2() { return IsSuppressed() ? null : Model; }

        public object GetChildren()
        {
            var m = IsSuppressed() ? null : Model;
            return m == null || m.Tur != 2 ? new object[0] : m.Cocuklar(kok);
        }
    }

    internal class Ozellik
    {
        public string Ad, Deger;
        public int Tip;
    }

    internal class Ozellikler : CustomPropertyManager
    {
        private readonly Belge belge;
        internal readonly List<Ozellik> Liste = new List<Ozellik>();

        public Ozellikler(Belge b) { belge = b; }

        private Ozellik Bul(string ad) { return Liste.FirstOrDefault(p => string.Equals(p.Ad, ad, StringComparison.OrdinalIgnoreCase)); }

        internal void Ekle(string ad, int tip, string deger, bool degistir)
        {
            var p = Bul(ad);
            if (p == null) Liste.Add(new Ozellik { Ad = ad, Tip = tip, Deger = deger ?? "" });
            else if (degistir) { p.Deger = deger ?? ""; p.Tip = tip; }
        }

        public object GetNames() { return Liste.Count == 0 ? null : Liste.Select(p => p.Ad).ToArray(); }

        public int Get6(string fieldName, bool useCached, out string valOut, out string resolvedValOut, out bool wasResolved, out bool linkToProperty)
        {
            var p = Bul(fieldName);
            linkToProperty = false;
            valOut = p == null ? "" : p.Deger;
            resolvedValOut = p == null ? "" : Coz(p.Deger);
            wasResolved = p != null && resolvedValOut != valOut;
            return p == null ? 2 : wasResolved ? 1 : 0;
        }

        // "SW-Mass@..." ve "SW-Material@..." gibi bağlantılar belgenin değeriyle çözülür; başka değer olduğu gibi kalır.
        private string Coz(string v)
        {
            string t = v.Trim().Trim('"');
            if (!v.Contains("@") || !t.StartsWith("SW-")) return v;
            string ad = t.Substring(3, t.IndexOf('@') - 3);
            if (ad.StartsWith("Mass")) return belge.KutleHacim()[0].ToString("0.###", Belge.Inv);
            if (ad.StartsWith("Material")) return belge.Malzeme;
            if (ad.StartsWith("File Name")) return Path.GetFileNameWithoutExtension(belge.Yol);
            // Any other SW- link, which SolidWorks would resolve, stays unresolved here.
            return v;
        }

        public int GetType2(string fieldName) { var p = Bul(fieldName); return p == null ? 0 : p.Tip; }

        public int Add3(string fieldName, int fieldType, string fieldValue, int overwriteExisting)
        {
            if (Bul(fieldName) != null && overwriteExisting == 0) return 1;
            Ekle(fieldName, fieldType, fieldValue, true);
            belge.Kirli = true;
            return 0;
        }
    }

    internal class Uzanti : ModelDocExtension, CustomPropertyManagers
    {
        private readonly Belge b;
        public Uzanti(Belge b) { this.b = b; }

        public CustomPropertyManagers CustomPropertyManager { get { return this; } }
        public CustomPropertyManager this[string configuration] { get { return b.OzellikYoneticisi(configuration); } }
        public CustomPropertyManager get_CustomPropertyManager(string configuration) { return b.OzellikYoneticisi(configuration); }

        public object GetMassProperties2(int accuracy, out int status, bool useSelected)
        {
            status = 0;
            double[] kv = b.KutleHacim(), k = b.Kutusu();
            // SolidWorks fills the first three slots with the center of mass, index 4 with surface
            // area and indexes 6 to 11 with moments of inertia; this stub uses the bounding-box
            // center instead and leaves the others at zero.
            return new[] { (k[0] + k[3]) / 2, (k[1] + k[4]) / 2, (k[2] + k[5]) / 2, kv[1], 0, kv[0], 0, 0, 0, 0, 0, 0, 0 };
        }

        public bool LoadDraftingStandard(string fileName)
        {
            if (!File.Exists(fileName)) return false;
            b.Standart = Path.GetFileName(fileName);
            b.Kirli = true;
            return true;
        }

        /// <summary>
        /// Version, options and exportData are ignored here.
        /// </summary>
        public bool SaveAs(string name, int version, int options, object exportData, ref int errors, ref int warnings)
        {
            warnings = 0;
            try { Ciktilar.Disari(b, name); errors = 0; return true; }
            catch { errors = 1; return false; }
        }

        /// <summary>
        /// Position, configuration, visibility, numbering and cut-list arguments are ignored here;
        /// only a bomType of 3 changes the table, making it indented.
        /// </summary>
        public BomTableAnnotation InsertBomTable3(string templateName, double x, double y, int bomType, string configuration,
            bool hidden, int indentedNumbering, bool detailedCutList)
        {
            if (!File.Exists(templateName) || b.Tur == 3) return null;
            return new Tablo(b, Belge.Oku(templateName).Sutunlar, bomType == 3);
        }

        /// <summary>
        /// Deletes nothing and reports success, where SolidWorks removes the selected items.
        /// </summary>
        public bool DeleteSelection2(int options) { return true; }
    }

    /// <summary>Malzeme listesi tablosu: şablonun sütunları, montaj ağacının satırları (madde no 1, 1.1…).</summary>
    internal class Tablo : BomTableAnnotation, TableAnnotation, BomFeature
    {
        private readonly List<string[]> sutun;
        private readonly List<string[]> satir = new List<string[]>();
        private readonly List<string> yol = new List<string>();

        public Tablo(Belge b, List<string[]> sutunlar, bool girintili)
        {
            sutun = sutunlar;
            if (b.Tur == 2) Ekle(b, b, "", girintili);
        }

        private void Ekle(Belge kok, Belge ust, string onek, bool girintili)
        {
            // Aynı üst altında aynı dosya ve konfigürasyon tek satır; adet sayılır.
            var gruplar = new List<KeyValuePair<BilesenKaydi, int>>();
            foreach (var k in ust.Kayitlar)
            {
                if (k.Bastirilmis || k.BomDisi || k.Zarf) continue;
                int i = gruplar.FindIndex(g => string.Equals(g.Key.Yol, k.Yol, StringComparison.OrdinalIgnoreCase) && g.Key.Konfig == k.Konfig);
                if (i >= 0) gruplar[i] = new KeyValuePair<BilesenKaydi, int>(gruplar[i].Key, gruplar[i].Value + 1);
                else gruplar.Add(new KeyValuePair<BilesenKaydi, int>(k, 1));
            }
            int no = 0;
            foreach (var g in gruplar)
            {
                string madde = onek + (++no);
                Belge m = kok.Yukle(g.Key.Yol);
                string konfig = g.Key.Konfig ?? (m != null ? m.Etkin : "");
                var r = new string[sutun.Count];
                for (int c = 0; c < sutun.Count; c++)
                {
                    int tip = Tip(c);
                    if (tip == 201) r[c] = Path.GetFileNameWithoutExtension(g.Key.Yol);
                    else if (tip == 202) r[c] = madde;
                    else if (tip == 203) r[c] = g.Value.ToString();
                    else r[c] = m == null ? "" : OzellikDegeri(m, konfig, sutun[c].Length > 2 ? sutun[c][2] : "");
                }
                satir.Add(r);
                yol.Add(g.Key.Yol);
                if (girintili && m != null && m.Tur == 2) Ekle(kok, m, madde + ".", true);
            }
        }

        private static string OzellikDegeri(Belge m, string konfig, string ad)
        {
            if (ad.Length == 0) return "";
            foreach (string k in new[] { konfig ?? "", "" })
            {
                string v, c; bool r, l;
                if (m.OzellikYoneticisi(k).Get6(ad, false, out v, out c, out r, out l) != 2 && c.Length > 0) return c;
            }
            return "";
        }

        private int Tip(int c) { int t; return sutun[c].Length > 1 && int.TryParse(sutun[c][1], out t) ? t : 0; }

        public BomFeature BomFeature { get { return this; } }
        public Feature GetFeature() { return new Unsur(new Belge(), "Malzeme Listesi1", "BomFeat"); }
        public string GetColumnCustomProperty(int column) { return sutun[column].Length > 2 ? sutun[column][2] : ""; }

        public object GetModelPathNames(int row, out string itemNumber, out string partNumber)
        {
            itemNumber = partNumber = "";
            if (row < 1 || row > satir.Count) return null;
            partNumber = Path.GetFileNameWithoutExtension(yol[row - 1]);
            int i = Enumerable.Range(0, sutun.Count).FirstOrDefault(c => Tip(c) == 202);
            itemNumber = Tip(i) == 202 ? satir[row - 1][i] : "";
            return new[] { yol[row - 1] };
        }

        public int RowCount { get { return satir.Count + 1; } }
        public int ColumnCount { get { return sutun.Count; } }
        public string GetColumnTitle(int column) { return sutun[column][0]; }
        public int GetColumnType(int column) { return Tip(column); }
        public int GetHeaderCount() { return 1; }
        public int GetHeaderStyle() { return 1; }
        public string get_Text(int row, int column) { return row == 0 ? sutun[column][0] : satir[row - 1][column]; }
    }

    internal class PdfVerisi : ExportPdfData
    {
        public bool ViewPdfAfterSaving { get; set; }
        /// <summary>
        /// Ignores both arguments and returns true; in SolidWorks they choose which drawing sheets
        /// go into the PDF.
        /// </summary>
        public bool SetSheets(int which, object sheets) { return true; }
    }

    /// <summary>Görev bölmesi: verilen denetimi kendi penceresinde gösterir.</summary>
    internal class GorevPaneli : TaskpaneView
    {
        private readonly string baslik;
        private System.Windows.Forms.Form pencere;

        public GorevPaneli(string baslik) { this.baslik = baslik; }

        public bool DisplayWindowFromHandlex64(long handle)
        {
            var c = System.Windows.Forms.Control.FromHandle(new IntPtr(handle));
            if (c == null) return false;
            pencere = new System.Windows.Forms.Form { Text = baslik, Width = 320, Height = 860 };
            c.Dock = System.Windows.Forms.DockStyle.Fill;
            pencere.Controls.Add(c);
            pencere.Show();
            return true;
        }

        public bool DeleteView()
        {
            if (pencere != null) { pencere.Controls.Clear(); pencere.Close(); pencere = null; }
            return true;
        }
    }

    internal class Gorunum : ModelView
    {
        /// <summary>
        /// Fixed sizes here, where SolidWorks reports the current size of the view's frame.
        /// </summary>
        public int FrameWidth { get { return 1200; } }
        public int FrameHeight { get { return 900; } }
    }
}

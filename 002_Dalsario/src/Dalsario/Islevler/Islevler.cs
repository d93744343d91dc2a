/*
 * Builds a sheet-metal parts list workbook from a CAD source, and separately reads rows of an xlsx
 * file. SacListesi.Calistir parses the flags and opens a session. SacTopla.Topla then keeps
 * sheet-metal parts, and optionally plates found by a measured face thickness, and exports their
 * flat patterns as DXF files into a temporary folder to read their extents. The parts are sorted
 * by material, thickness and name, optional model images are taken, and the temporary folder is
 * deleted. Two sheets are then written: one row per part with a totals row, and a summary per
 * material and thickness. XlsxOkuyucu reads the first worksheet straight from the xlsx zip
 * package, resolving shared strings by index.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Xml;
using System.Text;
using Dalsario.Cekirdek;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace Dalsario.Islevler {
// ----- sac listesi: sac parcaların tanımı ------------------------------

public class SacParca {
    /// <summary>
    /// Its Ad, Yol, Konfig and Adet feed the file names, the image lookup and the list columns.
    /// </summary>
    public Bilesen Component;
    public ParcaBilgi Bilgi;            // özelliklerden: sac kalınlığı, büküm tablosu, ağırlık
    /// <summary>
    /// The placeholder text is used for sorting and for the summary key, so parts without a
    /// material group together; the list column itself writes Bilgi.Malzeme as it is.
    /// </summary>
    public string Malzeme { get { return Bilgi.Malzeme.Length > 0 ? Bilgi.Malzeme : "Malzeme tanımsız"; } }
    /// <summary>
    /// Millimetres, rounded to three decimals; it is the second sort key and part of the summary
    /// key.
    /// </summary>
    public double Kalinlik;             // plaka icin olculen, sac icin ozellik
    public string Tur = "Sac";      // Sac | Plaka
    /// <summary>
    /// Points into the temporary DXF folder, which Calistir deletes after collection, so the path
    /// is stale once the workbook is being written.
    /// </summary>
    public string Dxf;                  // açınım DXF'i
    /// <summary>
    /// Ends up in the last ("Not") column of the list.
    /// </summary>
    public string Uyari;
    /// <summary>
    /// Stays null when flat patterns are off, the export failed or the drawing had no items; the
    /// flat-size columns are then left blank.
    /// </summary>
    public DxfCizim Cizim;
}

// ----- ortak yardimcilar -------------------------------------------------

public static class Ortak {
    // log alanina zaman damgali satir basar
    public static Action<string> Saatli(Action<string> log) {
        // The null check runs on each call, so a null sink makes every message a no-op instead of
        // throwing.
        return delegate (string m) {
            if (log != null) log(DateTime.Now.ToString("HH:mm:ss") + "  " + m);
        };
    }

    public static string KaynakAdi(string kaynak) {
        // Trailing separators are stripped first so that a folder given as "C:\parca\kutu\" still
        // yields "kutu"; for a file such as "kutu.SLDASM" the extension is dropped.
        string k = kaynak.TrimEnd('\\', '/');
        return Directory.Exists(k) ? Path.GetFileName(k) : Path.GetFileNameWithoutExtension(k);
    }

    public static string Klasor(string outDir) {
        if (string.IsNullOrEmpty(outDir))
            throw new Exception("Kayıt klasörü verilmedi.");
        // A relative folder is resolved against the current directory; CreateDirectory does
        // nothing when the folder already exists.
        outDir = Path.GetFullPath(outDir);
        Directory.CreateDirectory(outDir);
        return outDir;
    }

    // Dosya adini degistirmez: parca adi oldugu gibi kalir.
    // Yalniz Windows'un dosya adinda yasak tuttugu karakterler alt cizgiye duser.
    public static string GuvenliAd(string s) {
        // For example "Kapak:1/2" becomes "Kapak_1_2"; a name made only of spaces ends up empty
        // after the trim.
        char[] yasak = Path.GetInvalidFileNameChars();
        foreach (char y in yasak)
            s = s.Replace(y, '_');
        return s.Trim();
    }

    // ayni adi iki kez kullanma: _2, _3...
    public static string Tekil(HashSet<string> kullanilan, string ad) {
        string k = ad;
        int i = 2;
        // HashSet.Add returns false for a name already taken, so suffixes are tried until one is
        // new: with "Kapak" used, the next call returns "Kapak_2", the one after "Kapak_3". Each
        // returned name is recorded. Case handling follows the set's comparer.
        while (!kullanilan.Add(k)) {
            k = ad + "_" + i;
            i++;
        }
        return k;
    }
}

// ----- sac parcalarini topla ---------------------------------------------

public static class SacTopla {
    // plaka sayılır: kalınlık <= 40 mm ve kalınlığın üç katı kutu ölçüsünü geçmez
    static bool PlakaMi(ModelDoc2 m, ParcaBilgi pb, out double kalinlik) {
        kalinlik = 0;
        try {
            double[] n; string secUyari;
            // A non-null result or warning from the face selection means the part is not treated
            // as a plate.
            string fark = SacCikti.SacIslem.SelectPlateFace(m, out n, out secUyari, false);
            if (fark != null || secUyari != null) return false;
            // Reads static state left by the preceding SelectPlateFace call, so the two calls must
            // stay in this order; e.g. 0.012 gives 12 mm, which passes only if pb.Kutu[1] is at
            // least 36.
            kalinlik = Math.Round(SacCikti.SacIslem.SonPlakaKalinligi * 1000.0, 3);
            return kalinlik > 0 && kalinlik <= 40 && kalinlik * 3.0 <= pb.Kutu[1];
        } catch {
            return false;
        }
    }

    /// <summary>
    /// Fills the list in two passes: first reading every part and deciding sheet, plate or skip,
    /// then exporting flat patterns for the kept ones. Read failures go to hata and the part is
    /// left out; export failures keep the part but set Uyari.
    /// </summary>
    public static List<SacParca> Topla(Oturum o, bool plaka, bool acinim,
        string dxfDir, Action<string> log, List<string> hata) {

        List<SacParca> sacParcalar = new List<SacParca>();
        int sayac = 0;
        foreach (Bilesen b in o.Parcalar) {
            sayac++;
            // sac ya da plaka olmayan parca hemen birakilir, digerleri is sonunda
            try {
                ModelDoc2 m = o.Model(b);
                ParcaBilgi pb = Sw.Oku(m, b.Konfig);
                SacParca sp = new SacParca();
                sp.Component = b;
                sp.Bilgi = pb;
                // Sheet metal takes its thickness from the part properties; only other parts go
                // through the plate measurement.
                if (pb.Sac) {
                    sp.Kalinlik = Math.Round(pb.Kalinlik, 3);
                } else {
                    double k;
                    // A non-sheet part is released right away and skipped when plates are off,
                    // when SacGovde is positive or when the plate test fails; k is only used after
                    // a passing test.
                    if (!plaka || pb.SacGovde > 0 || !PlakaMi(m, pb, out k)) { o.Birak(b); continue; }
                    sp.Tur = "Plaka";
                    sp.Kalinlik = k;
                }
                log("[" + sayac + "/" + o.Parcalar.Count + "] " + b.Ad + "  (" + sp.Tur.ToLowerInvariant()
                    + ", " + Sw.Mm(sp.Kalinlik) + " mm)");
                sacParcalar.Add(sp);
            } catch (Exception ex) {
                // The failing part is neither added nor released here; the release loop at the end
                // covers it.
                hata.Add(b.Ad + " (" + ex.Message + ")");
                log("[" + sayac + "/" + o.Parcalar.Count + "] " + b.Ad + "  okunamadı: " + ex.Message);
            }
        }

        // açınım DXF'leri
        if (acinim) {
            Directory.CreateDirectory(dxfDir);
            // Case-insensitive so that two parts whose names differ only in letter case do not
            // write to the same DXF file on Windows.
            HashSet<string> dosyalar = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            for (int j = 0; j < sacParcalar.Count; j++) {
                SacParca sp = sacParcalar[j];
                log("Açınım [" + (j + 1) + "/" + sacParcalar.Count + "] " + sp.Component.Ad);
                try {
                    // The safe name is made unique before ".dxf" is added, so repeated part names
                    // become "Ad_2.dxf" and so on.
                    string dosya = Path.Combine(dxfDir, Ortak.Tekil(dosyalar, Ortak.GuvenliAd(sp.Component.Ad)) + ".dxf");
                    string n, uyari;
                    // alinamazsa bir kez daha dene
                    string h = SacCikti.SacIslem.ExportFlat(o.App, sp.Component.Yol, dosya, out n, out uyari);
                    if (h != null) h = SacCikti.SacIslem.ExportFlat(o.App, sp.Component.Yol, dosya, out n, out uyari);
                    if (h != null) {
                        sp.Uyari = "açınım alınamadı: " + h;
                        hata.Add(sp.Component.Ad + " (" + sp.Uyari + ")");
                        log("   " + sp.Uyari);
                        continue;
                    }
                    sp.Dxf = dosya;
                    sp.Cizim = DxfCizim.Oku(dosya);
                    // An empty drawing counts as a problem part, and the drawing is dropped so the
                    // size columns stay blank.
                    if (sp.Cizim.Ogeler.Count == 0) {
                        sp.Cizim = null;
                        sp.Uyari = "açınım çizimi boş";
                        hata.Add(sp.Component.Ad + " (" + sp.Uyari + ")");
                    } else if (uyari != null) {
                        sp.Uyari = uyari;
                    }
                } catch (Exception ex) {
                    sp.Uyari = "açınım alınamadı: " + ex.Message;
                    hata.Add(sp.Component.Ad + " (" + ex.Message + ")");
                    log("   " + sp.Uyari);
                }
            }
        }
        // tum parcalar birakilir
        foreach (Bilesen b in o.Parcalar) o.Birak(b);
        return sacParcalar;
    }

    /// <summary>
    /// Orders by material, then thickness, then name; e.g. two "S235" parts of 3 mm and 2 mm put
    /// the 2 mm one first.
    /// </summary>
    public static int Sirala(SacParca a, SacParca b) {
        int s = string.Compare(a.Malzeme, b.Malzeme, StringComparison.CurrentCultureIgnoreCase);
        if (s != 0) return s;
        s = a.Kalinlik.CompareTo(b.Kalinlik);
        return s != 0 ? s : string.Compare(a.Component.Ad, b.Component.Ad, StringComparison.CurrentCultureIgnoreCase);
    }
}

// ----- sac listesi motoru ------------------------------------------------

public static class SacListesi {
    // Sac listesi: her parcanin acinim olculeri (DXF boyutlari)
    public static int Calistir(string[] args, Action<string> logSink, out string summary) {
        // Set first so the out parameter has a value on every path.
        summary = "";
        Action<string> log = Ortak.Saatli(logSink);
        try {
            string kaynak = null, outDir = null;
            bool alt = false, plakaDahil = true, gorsel = true, acinim = true;
            // Unknown flags are ignored, only the first non-flag argument becomes the source, and
            // "--out" as the last argument has no value, so Klasor throws and the run returns 1.
            for (int i = 0; i < args.Length; i++) {
                string a = args[i];
                if      (a == "--alt")      alt = true;
                else if (a == "--plakasiz") plakaDahil = false;
                else if (a == "--gorselsiz") gorsel = false;
                else if (a == "--acinimsiz") acinim = false;
                else if (a == "--out" && i + 1 < args.Length) outDir = args[++i];
                else if (!a.StartsWith("--") && kaynak == null) kaynak = a;
            }
            outDir = Ortak.Klasor(outDir);

            // A fresh folder per run, so DXF files of different runs cannot mix.
            string dxfDir = Path.Combine(Path.GetTempPath(), "dalsario_acinim_" + Guid.NewGuid().ToString("N"));
            List<string> sorunlu = new List<string>();
            Dictionary<string, string> gorseller = new Dictionary<string, string>();

            string kokAd;
            List<SacParca> parcalar;
            // The images use o.App, so they are taken before the session is disposed.
            using (Oturum o = new Oturum(kaynak, alt, log)) {
                kokAd = Ortak.KaynakAdi(o.Kaynak);
                parcalar = SacTopla.Topla(o, plakaDahil, acinim, dxfDir, log, sorunlu);
                // Thrown inside the outer try, so the run ends with return code 1 and the message
                // in summary.
                if (parcalar.Count == 0) throw new Exception("Kaynakta sac parça bulunamadı.");
                parcalar.Sort(SacTopla.Sirala);

                // Image names are made unique separately from the DXF names.
                HashSet<string> kullanilan = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                if (gorsel) {
                    for (int i = 0; i < parcalar.Count; i++) {
                        // Images are keyed by model path, so a model appearing in several rows is
                        // rendered once and the same picture is reused.
                        if (gorseller.ContainsKey(parcalar[i].Component.Yol)) continue;
                        log("Görsel [" + (i + 1) + "/" + parcalar.Count + "] " + parcalar[i].Component.Ad);
                        try {
                            gorseller[parcalar[i].Component.Yol] = ErpRecete.Gorsel.Model(o.App, parcalar[i].Component.Yol,
                                Path.Combine(outDir, "gorseller"), Ortak.Tekil(kullanilan, parcalar[i].Component.Ad));
                        } catch (Exception ex) {
                            log("   görsel alınamadı: " + ex.Message);
                        }
                    }
                }
            }
            // Cleanup errors are swallowed so a locked file cannot fail an otherwise finished run.
            try { if (Directory.Exists(dxfDir)) Directory.Delete(dxfDir, true); } catch { }

            // --- xlsx -------------------------------------------------------
            XlsxYazici x = new XlsxYazici();
            XlsxYazici.Sayfa s = x.Ekle("Sac Listesi");
            s.Yaz(0, 0, "Sac Listesi — " + kokAd, 4);
            s.Yukseklik(0, 28);
            s.Yaz(1, 0, DateTime.Now.ToString("dd.MM.yyyy HH:mm") + "  ·  " + parcalar.Count + " çeşit parça", 6);

            string[] bas = { "Sıra", "Görsel", "Parça adı", "Tür", "Malzeme", "Kalınlık (mm)", "Açınım boy (mm)", "Açınım en (mm)",
                             "Adet", "K faktörü", "Büküm radyüsü (mm)", "Birim ağırlık (kg)", "Toplam ağırlık (kg)",
                             "Konfigürasyon", "Not" };
            // Widths line up with the headers by index; the image column shrinks to 3 when images
            // are off.
            double[] gen = { 6, GorselGenisligi(gorsel, 19), 46, 8, 22, 10, 12, 12, 7, 9, 11, 11, 12, 16, 34 };
            // Headers go on row 3 (zero-based) and rows above 4 are frozen, so the title, date and
            // header rows stay visible.
            for (int i = 0; i < bas.Length; i++) { s.Yaz(3, i, bas[i], 1); s.Genislik(i, gen[i]); }
            s.Yukseklik(3, 32);
            s.BasligiDondur(4);

            int r = 4;
            int toplamAdet = 0;
            double toplamKg = 0;
            SortedDictionary<string, double[]> ozet = new SortedDictionary<string, double[]>(StringComparer.CurrentCultureIgnoreCase);

            foreach (SacParca sp in parcalar) {
                double en = 0, boy = 0;
                // The longer extent goes into the "boy" column: a 300 x 1200 drawing shows 1200
                // under "Açınım boy" and 300 under "Açınım en".
                if (sp.Cizim != null) { en = Math.Max(sp.Cizim.En, sp.Cizim.Boy); boy = Math.Min(sp.Cizim.En, sp.Cizim.Boy); }
                // Data starts at row 4, so the first part gets sequence number 1.
                s.Yaz(r, 0, r - 3, 3);
                // The cell is written empty; the image, when present, is placed over it.
                s.Yaz(r, 1, "", 2);
                s.Yaz(r, 2, sp.Component.Ad, 5);
                s.Yaz(r, 3, sp.Tur, 3);
                s.Yaz(r, 4, sp.Bilgi.Malzeme, 2);
                s.Yaz(r, 5, sp.Kalinlik, 3);
                s.Yaz(r, 6, sp.Cizim != null ? (object)Math.Round(en, 1) : "", 3);
                s.Yaz(r, 7, sp.Cizim != null ? (object)Math.Round(boy, 1) : "", 3);
                s.Yaz(r, 8, sp.Component.Adet, 3);
                // For sheet parts the K factor is shown to four decimals, or the bend type text
                // when the K factor is NaN; plates leave the column blank.
                s.Yaz(r, 9, sp.Tur == "Sac" ? (double.IsNaN(sp.Bilgi.KFaktor) ? (object)sp.Bilgi.BukumTuru : Math.Round(sp.Bilgi.KFaktor, 4)) : "", 3);
                s.Yaz(r, 10, sp.Tur == "Sac" ? (object)Math.Round(sp.Bilgi.Radyus, 3) : "", 3);
                s.Yaz(r, 11, Math.Round(sp.Bilgi.Kutle, 3), 3);
                s.Yaz(r, 12, Math.Round(sp.Bilgi.Kutle * sp.Component.Adet, 3), 3);
                s.Yaz(r, 13, sp.Component.Konfig ?? "", 2);
                s.Yaz(r, 14, sp.Uyari ?? "", 2);
                string gp;
                // Rows without an image get height 20 instead.
                if (gorsel && gorseller.TryGetValue(sp.Component.Yol, out gp)) s.Resim(r, 1, gp, 124, 86);
                else s.Yukseklik(r, 20);

                toplamAdet += sp.Component.Adet;
                toplamKg += sp.Bilgi.Kutle * sp.Component.Adet;
                // Zero padding makes thicknesses of one material sort in numeric order as strings:
                // 2.5 becomes "002.500", placed before 10 as "010.000".
                string anah = sp.Malzeme + "\t" + sp.Kalinlik.ToString("000.000");
                double[] og;
                // Slots are: part rows, total quantity, total weight in kg, net area in m².
                if (!ozet.TryGetValue(anah, out og)) ozet[anah] = og = new double[] { 0, 0, 0, 0 };
                og[0] += 1;
                og[1] += sp.Component.Adet;
                og[2] += sp.Bilgi.Kutle * sp.Component.Adet;
                // Volume divided by thickness in metres gives one face area: 0.0006 / 0.003 = 0.2
                // m², times 5 pieces adds 1.0. Zero thickness is skipped to avoid dividing by
                // zero.
                if (sp.Kalinlik > 0) og[3] += (sp.Bilgi.Hacim / (sp.Kalinlik / 1000.0)) * sp.Component.Adet;
                r++;
            }

            // The totals row sits directly under the last part row.
            s.Yaz(r, 2, "TOPLAM", 5);
            s.Yaz(r, 8, toplamAdet, 3);
            s.Yaz(r, 12, Math.Round(toplamKg, 2), 3);

            // --- özet sayfası ------------------------------------------------
            XlsxYazici.Sayfa os = x.Ekle("Özet");
            os.Yaz(0, 0, "Malzeme ve kalınlığa göre özet — " + kokAd, 4);
            os.Yukseklik(0, 28);
            string[] ozetBas = { "Malzeme", "Kalınlık (mm)", "Parça çeşidi", "Toplam adet", "Toplam ağırlık (kg)", "Net alan (m²)" };
            double[] ozetGen = { 30, 12, 12, 12, 16, 14 };
            for (int i = 0; i < ozetBas.Length; i++) { os.Yaz(2, i, ozetBas[i], 1); os.Genislik(i, ozetGen[i]); }
            int or = 3;
            foreach (KeyValuePair<string, double[]> kv in ozet) {
                // Splits the key back into material and padded thickness text.
                string[] p = kv.Key.Split('\t');
                os.Yaz(or, 0, p[0], 2);
                os.Yaz(or, 1, Sw.Sayi(p[1]), 3);
                os.Yaz(or, 2, kv.Value[0], 3);
                os.Yaz(or, 3, kv.Value[1], 3);
                os.Yaz(or, 4, Math.Round(kv.Value[2], 2), 3);
                os.Yaz(or, 5, Math.Round(kv.Value[3], 3), 3);
                or++;
            }

            string yol = Path.Combine(outDir, "SAC_LISTESI_" + Ortak.GuvenliAd(kokAd) + ".xlsx");
            // The path returned by Kaydet is the one reported in the summary.
            yol = x.Kaydet(yol);

            StringBuilder ozetSb = new StringBuilder();
            ozetSb.AppendLine("Sac parça : " + parcalar.Count + " çeşit, " + toplamAdet + " adet, "
                + toplamKg.ToString("0.##", Sw.Tr) + " kg");
            ozetSb.Append("Dosya     : " + Path.GetFileName(yol));
            SacDegisken.Liste(ozetSb, "Sorunlu parçalar", sorunlu);
            ozetSb.Append("\n\nKlasör: " + outDir);
            summary = ozetSb.ToString();
            // 0 means success; 1 is returned with "HATA: " and the message for any exception.
            return 0;
        }
        catch (Exception ex) {
            summary = "HATA: " + ex.Message;
            return 1;
        }
    }
    static double GorselGenisligi(bool gorsel, double goster) { return gorsel ? goster : 3; }
}
}  // namespace Dalsario.Islevler

namespace ErpRecete {

// ---------------------------------------------------------------------------
// xlsx okuyucu: ilk sayfanin satirlarini dondurur
internal static class XlsxOkuyucu {
    public static List<object[]> Read(string path)
    {
        // FileShare.ReadWrite lets a workbook still open in Excel be read.
        using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
            using (ZipArchive zip = new ZipArchive(fs, ZipArchiveMode.Read)) {
                // Shared strings are read first because sheet cells refer to them by index.
                List<string> shared = ReadShared(zip);
                ZipArchiveEntry e = zip.GetEntry(FirstSheetPath(zip));
                if (e == null) throw new Exception("Excel dosyasında sayfa bulunamadı.");
                using (Stream s = e.Open()) return ReadSheet(s, shared);
            }
        }
    }

    static XmlReader Xml(Stream s)
    {
        XmlReaderSettings st = new XmlReaderSettings();
        st.DtdProcessing = DtdProcessing.Prohibit;     // guvenlik: DTD/entity kapali
        st.IgnoreWhitespace = false;                    // t icindeki bosluklar korunsun
        return XmlReader.Create(s, st);
    }

    static string FirstSheetPath(ZipArchive zip)
    {
        // Takes the relationship id of the first sheet element in workbook.xml and looks it up in
        // the workbook relationships.
        string rId = null;
        ZipArchiveEntry wb = zip.GetEntry("xl/workbook.xml");
        if (wb != null) {
            using (Stream s = wb.Open()) using (XmlReader r = Xml(s)) {
                while (r.Read()) {
                    if (r.NodeType == XmlNodeType.Element && r.LocalName == "sheet") {
                        // The id attribute lives in the relationships namespace, so a plain "id"
                        // lookup would miss it.
                        rId = r.GetAttribute("id", "http://schemas.openxmlformats.org/officeDocument/2006/relationships");
                        break;
                    }
                }
            }
        }
        ZipArchiveEntry rels = zip.GetEntry("xl/_rels/workbook.xml.rels");
        if (rId != null && rels != null) {
            using (Stream s = rels.Open()) using (XmlReader r = Xml(s)) {
                while (r.Read()) {
                    if (r.NodeType == XmlNodeType.Element && r.LocalName == "Relationship" && r.GetAttribute("Id") == rId) {
                        string t = r.GetAttribute("Target");
                        // A "/xl/worksheets/sheet2.xml" target becomes "xl/worksheets/sheet2.xml";
                        // a relative "worksheets/sheet2.xml" becomes the same.
                        return t.StartsWith("/") ? t.TrimStart('/') : "xl/" + t;
                    }
                }
            }
        }
        // Used when the workbook, the relationships or a matching id is missing.
        return "xl/worksheets/sheet1.xml";
    }

    // Fonetik kilavuz (rPh) metni atlanir: sadece ana t
    static List<string> ReadShared(ZipArchive zip)
    {
        List<string> list = new List<string>();
        ZipArchiveEntry e = zip.GetEntry("xl/sharedStrings.xml");
        // Without the shared-strings part the list is empty, so any cell of type "s" later throws.
        if (e == null) return list;
        using (Stream s = e.Open())
        using (XmlReader r = Xml(s)) {
            // cur collects the current item, rPhDepth counts open phonetic runs, and inT marks
            // text inside t; several rich-text runs of one item are appended together.
            StringBuilder cur = null;
            int rPhDepth = 0; bool inT = false;
            while (r.Read()) {
                if (r.NodeType == XmlNodeType.Element) {
                    if (r.LocalName == "si") {
                        cur = new StringBuilder();
                        // An empty item has no end element, so it is added here to keep the
                        // indexes of later items aligned.
                        if (r.IsEmptyElement) { list.Add(""); cur = null; }
                    }
                    else if (r.LocalName == "rPh" && !r.IsEmptyElement) rPhDepth++;
                    else if (r.LocalName == "t" && !r.IsEmptyElement) inT = true;
                }
                else if (r.NodeType == XmlNodeType.EndElement) {
                    if (r.LocalName == "rPh") rPhDepth--;
                    else if (r.LocalName == "t") inT = false;
                    else if (r.LocalName == "si" && cur != null) { list.Add(cur.ToString()); cur = null; }
                }
                else if (inT && cur != null && rPhDepth == 0) {
                    // Whitespace nodes are kept because the reader was created with
                    // IgnoreWhitespace off.
                    if (r.NodeType == XmlNodeType.Text || r.NodeType == XmlNodeType.CDATA
                        || r.NodeType == XmlNodeType.Whitespace || r.NodeType == XmlNodeType.SignificantWhitespace)
                        cur.Append(r.Value);
                }
            }
        }
        return list;
    }

    /// <summary>
    /// Rows are returned in document order; the row number attribute is not read, so skipped rows
    /// do not leave gaps in the list.
    /// </summary>
    static List<object[]> ReadSheet(Stream stream, List<string> shared)
    {
        List<object[]> rows = new List<object[]>();
        using (XmlReader r = Xml(stream)) {
            List<object> row = null;
            int colPos = 0;                                  // satir icindeki son dolu sutun + 1
            while (r.Read()) {
                if (r.NodeType == XmlNodeType.Element && r.LocalName == "row") {
                    row = new List<object>(); colPos = 0;
                    // An empty row element still yields an empty row, keeping the row count.
                    if (r.IsEmptyElement) { rows.Add(row.ToArray()); row = null; }
                }
                else if (r.NodeType == XmlNodeType.EndElement && r.LocalName == "row") {
                    if (row != null) rows.Add(row.ToArray());
                    row = null;
                }
                else if (r.NodeType == XmlNodeType.Element && r.LocalName == "c" && row != null) {
                    string cellRef = r.GetAttribute("r");
                    string t = r.GetAttribute("t");
                    // A cell without a reference takes the column after the previous cell.
                    int col = cellRef != null ? ColIndex(cellRef) : colPos;
                    colPos = col + 1;
                    object val = null;
                    if (!r.IsEmptyElement) {
                        string vText = null, inlineText = null;
                        using (XmlReader sr = r.ReadSubtree()) {   // bu hucrenin altagaci
                            sr.Read();                              // <c> yine en ustu
                            while (sr.Read()) {
                                if (sr.NodeType != XmlNodeType.Element) continue;
                                // Inline rich text may have several t elements, which are
                                // concatenated.
                                if (sr.LocalName == "v") vText = sr.ReadElementContentAsString();
                                else if (sr.LocalName == "t") inlineText = (inlineText ?? "") + sr.ReadElementContentAsString();
                            }
                        }
                        val = Value(t, vText, inlineText, shared);
                    }
                    while (row.Count < col) row.Add(null);
                    row.Add(val);
                }
            }
        }
        return rows;
    }

    /// <summary>
    /// Turns a cell into a double, a string or null by its type attribute: "s" looks up shared text
    /// by index, "b" gives 1.0 or 0.0, errors give null. Untyped cells parse as invariant doubles,
    /// so "12.5" gives 12.5; styles are not read, so dates come back as their stored numbers.
    /// </summary>
    static object Value(string t, string v, string inline, List<string> shared)
    {
        string s;
        if (t == "inlineStr") s = inline;
        else {
            if (v == null) return null;
            if (t == "s") {
                int si = int.Parse(v, System.Globalization.CultureInfo.InvariantCulture);
                if (si < 0 || si >= shared.Count) throw new Exception("Excel dosyasında paylaşılan metin bulunamadı.");
                s = shared[si];
            }
            else if (t == "str") s = v;
            else if (t == "e") return null;
            else if (t == "b") return v == "1" ? (object)1.0 : (object)0.0;
            else {
                double d;
                if (double.TryParse(v, System.Globalization.NumberStyles.Float,
                                    System.Globalization.CultureInfo.InvariantCulture, out d)) return d;
                s = v;
            }
        }
        // Empty values and text accepted by Py.IsNA become null.
        if (s == null || Py.IsNA(s)) return null;
        return s;
    }

    // xlsx biciminin en genis sutunu: XFD
    const int MaxCol = 16384;

    // hucre referansindan (orn. "AB12") sifir tabanli sutun no
    static int ColIndex(string cellRef)
    {
        // Letters are read as base 26 until the first other character: "AB12" gives 1, then 1*26+2
        // = 28, and returns 27. Lower-case letters count the same, and the check after each letter
        // stops values beyond the widest column.
        int n = 0;
        foreach (char ch in cellRef) {
            if (ch >= 'A' && ch <= 'Z') n = n * 26 + (ch - 'A' + 1);
            else if (ch >= 'a' && ch <= 'z') n = n * 26 + (ch - 'a' + 1);
            else break;
            if (n > MaxCol) throw new Exception("Excel dosyasında geçersiz hücre referansı.");
        }
        return n - 1;
    }
}
}

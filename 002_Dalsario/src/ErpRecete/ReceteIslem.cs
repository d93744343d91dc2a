/*
 * Builds an ERP recipe from a SolidWorks assembly or part, or from a table saved earlier as JSON,
 * and can also export PNG images. Calistir parses the arguments. It then either reads rows from
 * JSON or calls ReadBom, which inserts a temporary indented BOM table into the document, reads its
 * cells and model paths, and removes it again. The rows go to Donusum.Calistir. With --gorsel, the
 * collected file paths go to Gorsel.Kaydet. BomResult holds the table as read and serialises it to
 * JSON. Log lines collect in a static buffer and sink that Calistir resets on each run, and the
 * buffer is written to disk only when the run fails.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.CSharp.RuntimeBinder;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

using Dalsario;
using Dalsario.Islevler;

namespace ErpRecete {
  // SolidWorks montaj/parça dosyasından malzeme listesini okur ve ERP reçetesine dönüştürür.
  public static class ReceteIslem {
    /// <summary>
    /// Becomes the title of an extra first column that Prepend adds to the header; every data row
    /// gets an empty string in that column.
    /// </summary>
    const string PreviewHeader = "BELGE ÖNİZLEME";
    // Tablo sütun tipleri (TableAnnotation.GetColumnType)
    const int SutunParcaNo = 201, SutunOgeNo = 202, SutunAdet = 203;

    /// <summary>
    /// Optional callback that receives each timestamped line as it is logged. Calistir replaces it
    /// on every run, and Log tolerates null.
    /// </summary>
    static Action<string> sink;
    /// <summary>
    /// Text of the current run only. Calistir replaces it at the start of each call and saves it as
    /// son_calisma.log only when the run ends with code 1.
    /// </summary>
    static StringBuilder log = new StringBuilder();

    static void Log(string msg) {
      // Produces lines such as "14:05:09  Dosya zaten açıktı..." using local time and two spaces
      // before the message.
      string line = DateTime.Now.ToString("HH:mm:ss") + "  " + msg;
      log.AppendLine(line);
      if (sink != null) sink(line);
    }

    /// <summary>
    /// Returns 0 on success and 1 on any exception. Every path assigns summary, either the full
    /// report or "HATA: " plus the message, so callers can show it in both cases.
    /// </summary>
    public static int Calistir(string[] args, Action<string> logSink, out string summary) {
      sink = logSink;
      log = new StringBuilder();
      string input = null, outDir = null, veriDir = null, fromJson = null, template = null;
      bool jsonOnly = false, gorsel = false;
      List<string> paths = null;
      // A flag that takes a value consumes the next argument only if one exists. Otherwise the
      // flag itself, like any other unmatched text, becomes the input path when none is set yet,
      // and later unmatched tokens are ignored.
      for (int i = 0; i < args.Length; i++) {
        string arg = args[i];
        // Accepted and skipped so it can never be taken as the input path.
        if (arg == "--quiet") continue;
        if (arg == "--gorsel") gorsel = true;
        else if (arg == "--json-only") jsonOnly = true;
        else if (arg == "--from-json" && i + 1 < args.Length) fromJson = args[++i];
        else if (arg == "--out" && i + 1 < args.Length) outDir = args[++i];
        else if (arg == "--veri" && i + 1 < args.Length) veriDir = args[++i];
        else if (arg == "--template" && i + 1 < args.Length) template = args[++i];
        else if (input == null) input = arg;
      }
      // Missing overrides fall back to the configured Yollar locations.
      if (veriDir == null) veriDir = Yollar.ReceteVeri;
      if (outDir == null) outDir = Yollar.ReceteCikti;
      if (template == null) template = Yollar.BomSablonu;
      int code = 0;
      // Stays null when a failure happens before the output name is known; the error log then goes
      // to outDir instead.
      string folder = null;
      try {
        string name;
        List<string[]> rows;
        if (fromJson != null) {
          // Strips the suffix that --json-only writes, so "kasa_malzeme_listesi.json" and
          // "kasa.json" both give "kasa" and map to the same output folder as the original run.
          name = Path.GetFileName(fromJson).Replace("_malzeme_listesi.json", "").Replace(".json", "");
          rows = RowsFromJson(fromJson);
          folder = Path.Combine(outDir, name);
          summary = "Malzeme listesi dosyadan okundu: " + rows.Count + " satır.";
        } else {
          if (input == null) throw new Exception("Montaj ya da parça dosyasının yolu verilmedi.");
          input = Path.GetFullPath(input);
          if (!File.Exists(input)) throw new Exception("Dosya bulunamadı (yerel önbellekte olmayabilir):\n" + input);
          bool isPart = input.EndsWith(".sldprt", StringComparison.OrdinalIgnoreCase);
          if (!isPart && !input.EndsWith(".sldasm", StringComparison.OrdinalIgnoreCase))
            throw new Exception("Bu buton yalnızca montaj (.SLDASM) ve parça (.SLDPRT) dosyalarında çalışır.");
          // An unset template is checked before File.Exists so that it gets its own settings hint.
          if (template.Length == 0)
            throw new Exception("Malzeme listesi tablo şablonu seçilmemiş.\nAyarlar sayfasından şablonu (.sldbomtbt) seçin.");
          if (!File.Exists(template))
            throw new Exception("Tablo şablonu bulunamadı:\n" + template + "\nAyarlar sayfasından düzeltin.");
          if (!Directory.Exists(veriDir))
            throw new Exception("Reçete veri klasörü bulunamadı:\n" + veriDir + "\nAyarlar sayfasından düzeltin.");
          name = Path.GetFileNameWithoutExtension(input);
          folder = Path.Combine(outDir, name);
          // Paths are filled only on this branch, which is why images can only be made from a
          // document and not from JSON input.
          BomResult bom = ReadBom(input, template, isPart);
          rows = bom.Rows;
          paths = bom.Paths;
          // For an assembly, ReadBom adds one synthetic row for the assembly itself, so 12 rows
          // are reported as "11 alt satır + ana montaj".
          summary = isPart
            ? "Parçanın malzeme listesi alındı: " + bom.Rows.Count + " satır."
            : "Malzeme listesi alındı: " + (bom.Rows.Count - 1) + " alt satır + ana montaj.";
          // Header includes the extra preview column from Prepend, so 51 means 50 table columns. A
          // mismatch only adds a warning and does not stop the run.
          if (bom.Header.Length != 51)
            summary = summary + "\nUYARI: tablo " + bom.Header.Length + " sütun, 51 bekleniyordu — şablon değişmiş olabilir.";
          // Writes UTF-8 without a byte order mark. Because the later blocks check !jsonOnly, this
          // mode stops after saving the table.
          if (jsonOnly) {
            Directory.CreateDirectory(folder);
            string jsonPath = Path.Combine(folder, name + "_malzeme_listesi.json");
            File.WriteAllText(jsonPath, bom.ToJson(), new UTF8Encoding(false));
            Log("Tablo yazıldı: " + jsonPath);
          }
        }
        if (!jsonOnly) {
          // The rows, data folder, output folder and base name are passed on, and the result
          // fields are formatted into the aligned report below. A null ERP list is shown as
          // "duplicate check not done".
          DonusumSonucu sonuc = Donusum.Calistir(rows, veriDir, folder, name);
          var sb = new StringBuilder();
          sb.AppendLine("ERP listesi : " + (sonuc.ErpListesi ?? "YOK (mükerrer kontrolü yapılmadı)"));
          sb.AppendLine("Reçete kodu : " + sonuc.ReceteKodu);
          sb.AppendLine("Stok kartı  : " + sonuc.Eklenen + " yeni | " + sonuc.Atlanan + " zaten var");
          sb.AppendLine("Reçete      : " + sonuc.ReceteSatir + " satır");
          sb.Append("Dosyalar    : " + Path.GetFileName(sonuc.RecetePath) + ", " + Path.GetFileName(sonuc.StokPath));
          foreach (string not in sonuc.Notlar) sb.Append("\n" + not);
          Log("Dönüştürme tamamlandı.");
          summary = summary + "\n\n" + sb;
        }
        // Connect is called a second time here to get the SolidWorks instance used for capturing
        // images.
        if (gorsel && paths != null && !jsonOnly)
          summary = summary + "\n" + Gorsel.Kaydet(Connect(), paths, Path.Combine(folder, "gorseller"), Log);
        summary = summary + "\n\nKlasör: " + folder;
      } catch (Exception ex) {
        code = 1;
        summary = "HATA: " + ex.Message;
        Log(ex.ToString());
      }
      if (code != 0) {
        // Writing the log is best-effort; if it fails, the return code and summary are not
        // affected.
        try {
          string dir = folder ?? outDir;
          Directory.CreateDirectory(dir);
          File.WriteAllText(Path.Combine(dir, "son_calisma.log"), log.ToString(), new UTF8Encoding(false));
        } catch { }
      }
      return code;
    }

    /// <summary>
    /// Expects a JSON object whose "rows" entry is an array of arrays, as BomResult.ToJson writes.
    /// Null cells become "", and other values are formatted with the invariant culture, so 2.5
    /// stays "2.5" on any locale.
    /// </summary>
    static List<string[]> RowsFromJson(string path) {
      var root = (Dictionary<string, object>)Json.Read(path);
      var rows = new List<string[]>();
      foreach (object[] row in Json.Arr(root["rows"])) {
        rows.Add(Array.ConvertAll(row, delegate(object o) {
          return o == null ? "" : Convert.ToString(o, CultureInfo.InvariantCulture);
        }));
      }
      return rows;
    }

    /// <summary>
    /// Prefers a SolidWorks instance that is already running. A COMException falls through to
    /// starting a new, visible instance through its ProgID, while a NotImplementedException returns
    /// a directly constructed SldWorks instead.
    /// </summary>
    static ISldWorks Connect() {
      try {
        var running = (ISldWorks)Marshal.GetActiveObject("SldWorks.Application");
        Log("Çalışan SolidWorks'e bağlanıldı.");
        return running;
      } catch (COMException) { } catch (NotImplementedException) { return new SldWorks(); }
      Type t = Type.GetTypeFromProgID("SldWorks.Application");
      if (t == null) throw new Exception("SolidWorks bu bilgisayarda kurulu görünmüyor.");
      Log("SolidWorks başlatılıyor...");
      var app = (ISldWorks)Activator.CreateInstance(t);
      app.Visible = true;
      return app;
    }

    // Belgeye geçici bir malzeme listesi tablosu ekler, okur ve tabloyu geri kaldırır.
    // Dosya önceden açık değilse salt okunur açılır ve kaydedilmeden kapatılır.
    static BomResult ReadBom(string asmPath, string template, bool isPart) {
      ISldWorks sw = Connect();
      // Remembered so the user's previously active document can be reactivated during cleanup.
      var onceki = sw.ActiveDoc as ModelDoc2;
      var doc = sw.GetOpenDocumentByName(asmPath) as ModelDoc2;
      // Decides the cleanup. A document opened here is closed without saving, which also discards
      // the inserted table. A document that was already open stays open, and only the table is
      // deleted.
      bool zatenAcik = doc != null;
      BomTableAnnotation bom = null;
      try {
        if (!zatenAcik) {
          int err = 0, warn = 0;
          doc = sw.OpenDoc6(asmPath, isPart ? (int)swDocumentTypes_e.swDocPART : (int)swDocumentTypes_e.swDocASSEMBLY,
            (int)swOpenDocOptions_e.swOpenDocOptions_ReadOnly | (int)swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref err, ref warn);
          if (doc == null) throw new Exception("Dosya açılamadı (SolidWorks hata kodu " + err + ").");
          Log("Dosya salt okunur açıldı (uyarı kodu " + warn + ").");
        } else {
          Log("Dosya zaten açıktı; açık olan kullanılacak.");
        }
        int actErr = 0;
        // Makes the target document active without triggering a rebuild.
        sw.ActivateDoc3(doc.GetTitle(), false, (int)swRebuildOnActivation_e.swDontRebuildActiveDoc, ref actErr);
        // Fully loads lightweight components before the table is built from them.
        if (!isPart) ((AssemblyDoc)doc).ResolveAllLightWeightComponents(false);
        Configuration cfg = (Configuration)doc.GetActiveConfiguration();
        string cfgName = cfg.Name;
        Log("Konfigürasyon: " + cfgName);
        // Inserts an indented table for the active configuration. For a part that rejects this,
        // one retry uses a top-level-only table; an assembly that fails here goes straight to the
        // exception.
        bom = doc.Extension.InsertBomTable3(template, 0, 0, (int)swBomType_e.swBomType_Indented, cfgName, false, 1, false);
        if (bom == null && isPart) {
          Log("Girintili tablo eklenemedi; parça için yalnızca üst seviye deneniyor.");
          bom = doc.Extension.InsertBomTable3(template, 0, 0, (int)swBomType_e.swBomType_TopLevelOnly, cfgName, false, 0, false);
        }
        if (bom == null) throw new Exception("Malzeme listesi eklenemedi (şablon ya da konfigürasyon sorunu).");
        var table = (TableAnnotation)bom;
        int rowCount = table.RowCount, colCount = table.ColumnCount;
        // The header count and header position decide which table rows are body rows and in what
        // order they are read.
        int headerCount = table.GetHeaderCount(), headerStyle = table.GetHeaderStyle();
        Log("Tablo: " + rowCount + " satır x " + colCount + " sütun, başlık satırı " + headerCount + ", başlık konumu " + headerStyle);
        var result = new BomResult();
        result.Assembly = asmPath;
        result.Configuration = cfgName;
        var titles = new string[colCount];
        var types = new int[colCount];
        var props = new string[colCount];
        for (int c = 0; c < colCount; c++) {
          titles[c] = table.GetColumnTitle(c) ?? "";
          types[c] = table.GetColumnType(c);
          props[c] = bom.GetColumnCustomProperty(c) ?? "";
        }
        result.ColumnTypes = types;
        result.ColumnProps = props;
        // Başlık altta ise gövde satırları ters sırada gelir.
        bool altBaslik = headerStyle == (int)swTableHeaderPosition_e.swTableHeader_Bottom;
        // With rowCount 10 and headerCount 1, a top header gives body rows 1 to 9. A bottom header
        // gives rows 0 to 8, which are then reversed so both layouts produce the same order.
        int first = altBaslik ? 0 : headerCount;
        int last = altBaslik ? rowCount - headerCount : rowCount;
        var body = new List<string[]>();
        for (int r = first; r < last; r++) {
          var row = new string[colCount];
          for (int c = 0; c < colCount; c++) row[c] = table.get_Text(r, c) ?? "";
          body.Add(row);
        }
        // Only the text rows are reversed. The path loop below reads by table index, and Paths is
        // later only iterated, never matched to rows.
        if (altBaslik) body.Reverse();
        // The document itself comes first, so Gorsel handles it before its components.
        result.Paths.Add(asmPath);
        for (int r = first; r < last; r++) {
          try {
            string itemNo, partNo;
            var names = bom.GetModelPathNames(r, out itemNo, out partNo) as string[];
            if (names == null) continue;
            foreach (string p in names) {
              // Duplicates are found without regard to case, so "C:\A\b.SLDPRT" and
              // "c:\a\B.sldprt" are collected once.
              if (!string.IsNullOrEmpty(p) && !result.Paths.Exists(x => string.Equals(x, p, StringComparison.OrdinalIgnoreCase)))
                result.Paths.Add(p);
            }
          } catch { }
        }
        // Belgenin kendisi için üst satır
        var top = new string[colCount];
        // Item number and quantity are set to "1" and the part number to the configuration's BOM
        // name. Property-linked columns are filled from custom properties, and all other columns
        // are left empty.
        for (int c = 0; c < colCount; c++) {
          if (types[c] == SutunOgeNo) top[c] = "1";
          else if (types[c] == SutunAdet) top[c] = "1";
          else if (types[c] == SutunParcaNo) top[c] = PartNumber(doc, cfg);
          else if (props[c].Length > 0) top[c] = ReadProperty(doc, cfgName, props[c]);
          else top[c] = "";
        }
        // Gives -1 when the template has no item-number column; both renumbering steps below check
        // for this.
        int itemCol = Array.IndexOf(types, SutunOgeNo);
        result.Header = Prepend(PreviewHeader, titles);
        // A part gets no synthetic top row unless its table body is empty. Its first row's blank
        // item number becomes "1", and no "1." prefix is added.
        if (isPart) {
          if (body.Count == 0) {
            Log("Tablo gövdesi boş; satır parçanın özelliklerinden üretildi.");
            body.Add(top);
          } else if (body.Count > 1) {
            Log("UYARI: parça tablosu " + body.Count + " satır verdi (çok gövdeli / kesim listeli parça olabilir).");
          }
          if (itemCol >= 0 && body[0][itemCol].Trim().Length == 0) body[0][itemCol] = "1";
          foreach (string[] row in body) result.Rows.Add(Prepend("", row));
          return result;
        }
        // Nests assembly rows under the top row. For example, "3" becomes "1.3" and "3.2" becomes
        // "1.3.2"; blank item numbers stay blank.
        if (itemCol >= 0) {
          foreach (string[] row in body) {
            if (row[itemCol].Trim().Length > 0) row[itemCol] = "1." + row[itemCol].Trim();
          }
        }
        result.Rows.Add(Prepend("", top));
        foreach (string[] row in body) result.Rows.Add(Prepend("", row));
        return result;
      } finally {
        try {
          if (doc != null && !zatenAcik) {
            sw.CloseDoc(doc.GetTitle());
            Log("Dosya kaydedilmeden kapatıldı.");
          } else if (doc != null && bom != null) {
            Feature feat = bom.BomFeature.GetFeature();
            doc.ClearSelection2(true);
            if (feat.Select2(false, 0)) doc.Extension.DeleteSelection2(0);
            Log("Eklenen tablo silindi (dosya açık bırakıldı, kaydedilmedi).");
            if (onceki != null && !ReferenceEquals(onceki, doc)) {
              int geriErr = 0;
              sw.ActivateDoc3(onceki.GetTitle(), false, (int)swRebuildOnActivation_e.swDontRebuildActiveDoc, ref geriErr);
            }
          }
        } catch (Exception ex) {
          Log("Temizlik uyarısı: " + ex.Message);
        }
      }
    }

    // Önce konfigürasyona özel, sonra belge geneli özellik okunur.
    static string ReadProperty(ModelDoc2 model, string cfgName, string prop) {
      // The empty name selects the document-level property manager. An empty value at
      // configuration level falls through to the document level.
      foreach (string cfg in new string[] { cfgName, "" }) {
        CustomPropertyManager mgr = model.Extension.get_CustomPropertyManager(cfg);
        if (mgr == null) continue;
        string val, resolved;
        bool wasResolved, linked;
        int res = mgr.Get6(prop, false, out val, out resolved, out wasResolved, out linked);
        // Returns the resolved (evaluated) value rather than the raw text. A property that is
        // missing or resolves to empty counts as absent, and "" is returned when both levels give
        // nothing.
        if (res != (int)swCustomInfoGetResult_e.swCustomInfoGetResult_NotPresent && !string.IsNullOrEmpty(resolved)) return resolved;
      }
      return "";
    }

    static string PartNumber(ModelDoc2 model, Configuration cfg) {
      // The alternate name is used only when the configuration is set to show it in the BOM and it
      // is not empty. Otherwise "C:\x\Govde.SLDASM" gives "Govde".
      if (cfg.UseAlternateNameInBOM && !string.IsNullOrEmpty(cfg.AlternateName)) return cfg.AlternateName;
      return Path.GetFileNameWithoutExtension(model.GetPathName());
    }

    static string[] Prepend(string first, string[] rest) {
      // Prepend("", ["a","b"]) gives ["", "a", "b"]; the input array is left unchanged.
      var all = new string[rest.Length + 1];
      all[0] = first;
      Array.Copy(rest, 0, all, 1, rest.Length);
      return all;
    }
  }

  // Malzeme listesi tablosunun okunan hali. Excel dosyası YAZILMAZ; JSON olarak
  // kaydedilir ve tüm hesap (reçete kuralları, ERP ile ayıklama) ondan sonra yapılır.
  //
  // Paths: belgenin kendisi ve her satır için GetModelPathNames ile bulunan dosyaların yolları.
  class BomResult {
    public string Assembly;
    public string Configuration;
    public string[] Header;
    public List<string[]> Rows = new List<string[]>();
    public string[] ColumnProps;     // sütunun bağlı olduğu özel özellik adı (yoksa "")
    /// <summary>
    /// Raw codes from GetColumnType, compared with SutunParcaNo, SutunOgeNo and SutunAdet.
    /// </summary>
    public int[]    ColumnTypes;
    public List<string> Paths = new List<string>();

    /// <summary>
    /// Header, ColumnProps and ColumnTypes must be set before this is called, as ReadBom does. Keys
    /// are written in a fixed order with one row per line and no trailing comma, and RowsFromJson
    /// reads back only "rows".
    /// </summary>
    public string ToJson() {
      var sb = new StringBuilder();
      sb.Append("{\n");
      sb.Append("  \"assembly\": ").Append(Str(Assembly)).Append(",\n");
      sb.Append("  \"configuration\": ").Append(Str(Configuration)).Append(",\n");
      sb.Append("  \"header\": ").Append(Arr(Header)).Append(",\n");
      sb.Append("  \"columnProps\": ").Append(Arr(ColumnProps)).Append(",\n");
      sb.Append("  \"columnTypes\": [").Append(string.Join(", ", Array.ConvertAll(ColumnTypes,
        delegate(int i) { return i.ToString(); }))).Append("],\n");
      sb.Append("  \"rows\": [\n");
      for (int r = 0; r < Rows.Count; r++) {
        sb.Append("    ").Append(Arr(Rows[r])).Append(r < Rows.Count - 1 ? ",\n" : "\n");
      }
      sb.Append("  ]\n}\n");
      return sb.ToString();
    }
    static string Arr(string[] a) {
      return "[" + string.Join(", ", Array.ConvertAll(a, Str)) + "]";
    }
    static string Str(string s) {
      if (s == null) return "\"\"";
      var sb = new StringBuilder("\"");
      foreach (char c in s) {
        if (c == '"') sb.Append("\\\"");
        else if (c == '\\') sb.Append("\\\\");
        else if (c == '\n') sb.Append("\\n");
        else if (c == '\r') sb.Append("\\r");
        else if (c == '\t') sb.Append("\\t");
        else if (c < 32) sb.Append("\\u").Append(((int)c).ToString("x4"));
        else sb.Append(c);
      }
      return sb.Append('"').ToString();
    }
  }

  // Parça/montaj ve yanındaki .SLDDRW teknik resimlerinden PNG görseller üretir.
  static class Gorsel {
    const int ModelW = 1000, ModelH = 750;   // parça/montajlar (alternatif fotosu gibi)
    const int ResimW = 2400, ResimH = 1697;  // teknik resimler (A3 yatay)

    // Her dosya için izometrik model görseli ve varsa aynı adlı .SLDDRW'den teknik resim görseli.
    // Kaynak dosyadan yeni olan görseller yeniden üretilmez.
    public static string Kaydet(ISldWorks sw, List<string> paths, string dir, Action<string> log) {
      Directory.CreateDirectory(dir);
      // mdl and drw count newly captured images, and mevcut counts images skipped because they
      // were already current.
      int mdl = 0, drw = 0, mevcut = 0;
      var fail = new List<string>();
      for (int i = 0; i < paths.Count; i++) {
        string asmPath = paths[i], nm = Path.GetFileNameWithoutExtension(asmPath);
        // A path that no longer exists is recorded as a failure, and no capture is attempted for
        // it.
        if (!File.Exists(asmPath)) { fail.Add(nm + " (dosya yok)"); continue; }
        log("Görsel [" + (i + 1) + "/" + paths.Count + "] " + nm);
        bool asm = asmPath.EndsWith(".sldasm", StringComparison.OrdinalIgnoreCase);
        // Parça / montaj görseli — alternatif / orijinal parça fotosu gibi (izometrik)
        try {
          string m = Path.Combine(dir, nm + ".png");
          if (Guncel(m, asmPath)) { mevcut++; }
          else { Yakala(sw, asmPath, asm ? swDocumentTypes_e.swDocASSEMBLY : swDocumentTypes_e.swDocPART, m, ModelW, ModelH, true); mdl++; }
        } catch (Exception e1) { fail.Add(nm + " (" + e1.Message + ")"); log("   görsel alınamadı: " + e1.Message); }
        // Teknik resim: yanında aynı adlı .SLDDRW varsa
        string drwPath = Path.ChangeExtension(asmPath, ".SLDDRW");
        if (File.Exists(drwPath)) {
          try {
            string t = Path.Combine(dir, nm + "_teknik_resim.png");
            if (Guncel(t, drwPath)) { mevcut++; }
            else { Yakala(sw, drwPath, swDocumentTypes_e.swDocDRAWING, t, ResimW, ResimH, false); drw++; }
          } catch (Exception e2) { fail.Add(nm + " teknik resim (" + e2.Message + ")"); log("   teknik resim görseli alınamadı: " + e2.Message); }
        }
      }
      string r = "Görseller   : " + mdl + " model, " + drw + " teknik resim"
               + (mevcut > 0 ? " (" + mevcut + " tanesi zaten günceldi)" : "");
      if (fail.Count > 0) {
        r += "\nGörseli alınamayan: " + fail.Count;
        // The report lists at most the first 8 failures, while the count above gives the total.
        for (int i = 0; i < fail.Count && i < 8; i++) r += "\n  " + fail[i];
      }
      return r;
    }

    // Verilen adla tek bir model görseli (ör. alternatif parça fotosu).
    public static string Model(ISldWorks sw, string path, string dir, string ad) {
      Directory.CreateDirectory(dir);
      string png = Path.Combine(dir, ad + ".png");
      // Reuses the existing PNG when it is at least as new as the source and skips opening
      // SolidWorks.
      if (Guncel(png, path)) return png;
      Yakala(sw, path, path.EndsWith(".sldasm", StringComparison.OrdinalIgnoreCase)
        ? swDocumentTypes_e.swDocASSEMBLY : swDocumentTypes_e.swDocPART, png, ModelW, ModelH, true);
      return png;
    }

    // Tek dosyanın görselini her durumda yeniden üretir.
    public static void Dosya(ISldWorks sw, string path, string png) {
      if (path.EndsWith(".slddrw", StringComparison.OrdinalIgnoreCase)) {
        Yakala(sw, path, swDocumentTypes_e.swDocDRAWING, png, ResimW, ResimH, false);
        return;
      }
      bool asm = path.EndsWith(".sldasm", StringComparison.OrdinalIgnoreCase);
      // The height given here is only a starting value; Yakala recalculates it from the view's
      // aspect ratio when the frame size is known.
      Yakala(sw, path, asm ? swDocumentTypes_e.swDocASSEMBLY : swDocumentTypes_e.swDocPART, png, 1600, 1200, true);
    }

    // Görsel, kaynak dosyadan daha yeni mi?
    static bool Guncel(string png, string kaynak) {
      // An equal timestamp counts as current, and a missing PNG never does.
      return File.Exists(png) && File.GetLastWriteTimeUtc(png) >= File.GetLastWriteTimeUtc(kaynak);
    }

    // Arka plan rengindeki kenarları kırpar; içeriğin çevresinde `pay` piksel boşluk bırakır.
    static Bitmap KenarKirp(Bitmap src, int pay) {
      int w = src.Width, h = src.Height;
      var all = new Rectangle(0, 0, w, h);
      // Locks the bitmap as 24bpp, so each pixel is 3 bytes. d holds one stride-wide row at a
      // time.
      var bd = src.LockBits(all, System.Drawing.Imaging.ImageLockMode.ReadOnly,
                            System.Drawing.Imaging.PixelFormat.Format24bppRgb);
      int x1 = w, y1 = h, x2 = -1, y2 = -1;
      try {
        var d = new byte[bd.Stride];
        System.Runtime.InteropServices.Marshal.Copy(bd.Scan0, d, 0, bd.Stride);
        byte br = d[0], bgc = d[1], bb = d[2];          // sol-üst piksel ARKA PLAN kabul edilir
        for (int y = 0; y < h; y++) {
          System.Runtime.InteropServices.Marshal.Copy(new IntPtr(bd.Scan0.ToInt64() + (long)y * bd.Stride), d, 0, bd.Stride);
          for (int x = 0; x < w; x++) {
            int p = x * 3;
            // The summed channel difference from the corner colour decides what is background.
            // Against white, (250,250,250) differs by 15 and counts as background, while
            // (240,240,240) differs by 45 and counts as content.
            if (Math.Abs(d[p] - br) + Math.Abs(d[p + 1] - bgc) + Math.Abs(d[p + 2] - bb) <= 24) continue;
            if (x < x1) x1 = x;
            if (x > x2) x2 = x;
            if (y < y1) y1 = y;
            if (y > y2) y2 = y;
          }
        }
      } finally { src.UnlockBits(bd); }
      // No content pixel was found, so an uncropped copy is returned.
      if (x2 < 0) return (Bitmap)src.Clone();           // boş çerçeve — olduğu gibi
      // The margin is clamped to the image. With content in columns 100 to 899, pay 12 and width
      // 2400, the crop runs from 88 up to 912 (exclusive).
      var r = Rectangle.FromLTRB(Math.Max(0, x1 - pay), Math.Max(0, y1 - pay), Math.Min(w, x2 + 1 + pay), Math.Min(h, y2 + 1 + pay));
      return src.Clone(r, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
    }

    // Belgeyi salt okunur açar, gerekirse izometrik görünüme getirir ve BMP olarak kaydedip PNG'ye çevirir.
    // Yükseklik, görünüm penceresinin en-boy oranından hesaplanır; teknik resimlerde kenarlar kırpılır.
    static void Yakala(ISldWorks sw, string path, swDocumentTypes_e type, string png, int w, int h, bool izometrik) {
      var acik = sw.GetOpenDocumentByName(path) as ModelDoc2;   // zaten açıksa olduğu gibi bırakılır
      // Only a document that was already open and visible stays open; every other document opened
      // here is closed in finally.
      bool prev = acik != null && acik.Visible;
      int err = 0, warn = 0;
      ModelDoc2 md = sw.OpenDoc6(path, (int)type, (int)swOpenDocOptions_e.swOpenDocOptions_ReadOnly | (int)swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref err, ref warn);
      if (md == null) throw new Exception("dosya açılamadı, hata kodu " + err);
      // A unique temporary name keeps captures from overwriting each other's BMP.
      string tmp = Path.Combine(Path.GetTempPath(), "dalsario_" + Guid.NewGuid().ToString("N") + ".bmp");
      try {
        int e = 0;
        sw.ActivateDoc3(md.GetTitle(), false, (int)swRebuildOnActivation_e.swDontRebuildActiveDoc, ref e);
        if (izometrik) md.ShowNamedView2("*Isometric", (int)swStandardViews_e.swIsometricView);
        md.ViewZoomtofit2();
        md.GraphicsRedraw2();
        var mv = md.ActiveView as ModelView;
        // Example: with w 1000 and a 1200x800 frame, h becomes 667.
        if (mv != null && mv.FrameWidth > 0 && mv.FrameHeight > 0) h = (int)Math.Round((double)w * mv.FrameHeight / mv.FrameWidth);
        // Success is checked both through the return value and by the file actually existing.
        if (!md.SaveBMP(tmp, w, h) || !File.Exists(tmp)) throw new Exception("görüntü kaydedilemedi");
        using (var src = new Bitmap(tmp)) {
          // Model images are saved uncropped, while drawings are trimmed to their content with a
          // 12-pixel margin.
          if (izometrik) src.Save(png, System.Drawing.Imaging.ImageFormat.Png);
          else { using (var k = KenarKirp(src, 12)) k.Save(png, System.Drawing.Imaging.ImageFormat.Png); }
        }
      } finally {
        // The temporary BMP is removed whether or not the capture succeeded, and a failed delete
        // is ignored.
        try { if (File.Exists(tmp)) File.Delete(tmp); } catch { }
        if (!prev) sw.CloseDoc(md.GetTitle());
      }
    }
  }
}

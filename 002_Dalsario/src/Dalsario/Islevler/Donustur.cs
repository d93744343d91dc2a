/*
 * Converts SolidWorks part, assembly and drawing files into export formats. Calistir reads
 * command-line style arguments (--alt, --parcalar, --resimler, --out, --format and bare source
 * paths) and builds a list of .sldprt/.sldasm/.slddrw files with duplicates removed, optionally
 * adding an assembly's components and same-named drawings. It then connects to SolidWorks and
 * saves each file in every selected format that Uzanti allows for its document type. A failed
 * format or file is recorded and the run goes on. The summary holds per-format counts, elapsed
 * time, failures and the output folder; the method returns 1 only when an exception escapes, such
 * as a bad argument.
 */
using System;
using System.Collections.Generic; using System.Diagnostics; using System.IO; using System.Text; using Dalsario.Cekirdek;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
namespace Dalsario.Islevler {
  public static class Donustur {
    /// <summary>
    /// Parallel arrays: index i names the same format in both, and sayilar in Calistir uses the
    /// same index, so a new format must go at the same position in each.
    /// </summary>
    public static readonly string[] Bicimler = { "step", "iges", "parasolid", "stl", "pdf", "dxf", "dwg", "png", "edrawings" };
    public static readonly string[] BicimAdlari = { "STEP", "IGES", "Parasolid", "STL", "PDF", "DXF", "DWG", "PNG", "eDrawings" };

    /// <summary>
    /// Returns the output extension, or null when the format does not fit the document type; null
    /// makes Calistir skip that format for the file. For example, "pdf" on a part gives null, and
    /// "edrawings" on an assembly gives ".easm". Unknown names also give null.
    /// </summary>
    static string Uzanti(string bicim, swDocumentTypes_e tur) {
      bool cizim = tur == swDocumentTypes_e.swDocDRAWING;
      switch (bicim) {
        case "step": return cizim ? null : ".step";
        case "iges": return cizim ? null : ".igs";
        case "parasolid": return cizim ? null : ".x_t";
        case "stl": return cizim ? null : ".stl";
        case "pdf": return cizim ? ".pdf" : null;
        case "dxf": return cizim ? ".dxf" : null;
        case "dwg": return cizim ? ".dwg" : null;
        case "png": return ".png";
        case "edrawings": return cizim ? ".edrw" : (tur == swDocumentTypes_e.swDocASSEMBLY) ? ".easm" : ".eprt";
      }
      return null;
    }

    /// <summary>
    /// The extension check ignores case, and names starting with "~$" are rejected even when their
    /// extension matches.
    /// </summary>
    static bool SwDosyasi(string f) {
      string e = Path.GetExtension(f).ToLowerInvariant();
      return (e == ".sldprt" || e == ".sldasm" || e == ".slddrw") && !Path.GetFileName(f).StartsWith("~$");
    }

    // Sonuç: 0 = tamam, 1 = hata
    public static int Calistir(string[] args, Action<string> logSink, out string summary) {
      summary = "";
      Action<string> log = Ortak.Saatli(logSink);
      try {
        var kaynaklar = new List<string>();
        var cikarilanBicimler = new List<string>();
        string cikti = null; bool altKlasor = false; bool parcalar = false; bool resimler = false;

        // Unrecognised "--" options are ignored, as are "--out" and "--format" when they are the
        // last argument and have no value.
        for (int i = 0; i < args.Length; i++) {
          string a = args[i];
          if (a == "--alt")
            altKlasor = true;
          else if (a == "--parcalar")
            parcalar = true;
          else if (a == "--resimler")
            resimler = true;
          else if (a == "--out" && i + 1 < args.Length)
            cikti = args[++i];
          else if (a == "--format" && i + 1 < args.Length) {
            // One value may list several formats separated by commas, semicolons or spaces, and
            // repeated --format options add to the list. Aliases are mapped first; empty pieces
            // from doubled separators are then skipped.
            foreach (var b in args[++i].ToLowerInvariant().Split(new[] { ',', ';', ' ' })) {
              string m = b.Trim();
              if (m == "stp") m = "step";
              else if (m == "igs") m = "iges";
              else if (m == "x_t" || m == "xt") m = "parasolid";
              else if (m == "edrw" || m == "edrawing") m = "edrawings";
              if (m.Length == 0) continue;
              // An unknown name ends the whole run before any file is opened, through the outer
              // catch that returns 1.
              if (Array.IndexOf(Bicimler, m) < 0) throw new Exception("Bilinmeyen biçim: " + m + "\nGeçerli biçimler: " + string.Join(", ", Bicimler));
              if (!cikarilanBicimler.Contains(m)) cikarilanBicimler.Add(m);
            }
          }
          else if (!a.StartsWith("--")) kaynaklar.Add(a);
        }

        if (kaynaklar.Count == 0) throw new Exception("Kaynak dosya ya da klasör verilmedi.");
        if (cikarilanBicimler.Count == 0) throw new Exception("En az bir hedef biçim seçin.");
        cikti = Ortak.Klasor(cikti);

        var dosyalar = new List<string>();
        // gor compares paths ignoring case, so a file reached from several sources is converted
        // once. ekle also drops paths that do not exist, which is how absent drawings from
        // --resimler are skipped.
        var gor = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        Action<string> ekle = delegate(string f) { if (File.Exists(f) && !gor.ContainsKey(f)) { gor[f] = true; dosyalar.Add(f); } };

        foreach (var kaynak in kaynaklar) {
          string tam = Path.GetFullPath(kaynak);
          if (Directory.Exists(tam)) {
            // The "*.sld*" pattern is broad; SwDosyasi narrows it. Sorting keeps the processing
            // order stable from run to run.
            var bulunan = new List<string>(Directory.GetFiles(tam, "*.sld*", altKlasor ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly));
            bulunan.Sort(StringComparer.OrdinalIgnoreCase);
            foreach (var f in bulunan) if (SwDosyasi(f)) ekle(f);
          }
          else if (File.Exists(tam) && SwDosyasi(tam)) {
            ekle(tam);
            // Components are read only for an assembly given directly as a file, not for one found
            // by a folder scan.
            if (parcalar && Sw.Tur(tam) == swDocumentTypes_e.swDocASSEMBLY) {
              log("Montajın bileşenleri okunuyor: " + Path.GetFileName(tam));
              using (var s = new Oturum(tam, false, null)) foreach (var b in s.Agac) ekle(b.Yol);
            }
          }
          else throw new Exception("Kaynak bulunamadı ya da SolidWorks dosyası değil:\n" + tam);
        }
        // The loop runs over a snapshot because ekle appends to dosyalar. The drawing is looked
        // for beside the model, e.g. C:\p\Mil.SLDPRT → C:\p\Mil.SLDDRW.
        if (resimler)
          foreach (var f in dosyalar.ToArray())
            if (Sw.Tur(f) != swDocumentTypes_e.swDocDRAWING) ekle(Path.ChangeExtension(f, ".SLDDRW"));
        if (dosyalar.Count == 0) throw new Exception("Çevrilecek SolidWorks dosyası bulunamadı.");

        // SolidWorks is contacted only after all argument and file checks have passed.
        ISldWorks sw = Sw.Baglan(log);
        var sureOlcer = Stopwatch.StartNew();
        var sayilar = new int[Bicimler.Length];
        int atlanan = 0;
        var hatalar = new List<string>();
        var kullanilan = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var kullanilanResimler = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        for (int k = 0; k < dosyalar.Count; k++) {
          string f = dosyalar[k];
          swDocumentTypes_e tur = Sw.Tur(f);
          var isleme = new List<string>();
          foreach (var bicim in cikarilanBicimler) if (Uzanti(bicim, tur) != null) isleme.Add(bicim);
          // A file with no applicable format is counted in atlanan and never opened.
          if (isleme.Count == 0) { atlanan++; continue; }

          log("[" + (k + 1) + "/" + dosyalar.Count + "] " + Path.GetFileName(f));
          // zatenAcikti lets finally close only documents that this loop opened.
          ModelDoc2 m = null; bool zatenAcikti = false;
          try {
            m = Sw.Ac(sw, f, out zatenAcikti);
            Sw.Etkinlestir(sw, m);
            // Drawings and models draw names from separate sets, so Mil.SLDPRT and Mil.SLDDRW can
            // get the same base name.
            string ana = Ortak.Tekil(tur == swDocumentTypes_e.swDocDRAWING ? kullanilanResimler : kullanilan, Ortak.GuvenliAd(Path.GetFileNameWithoutExtension(f)));

            foreach (var bicim in isleme) {
              // The suffix keeps a drawing's PNG from overwriting its model's: Mil.SLDPRT →
              // Mil.png, Mil.SLDDRW → Mil_teknik_resim.png.
              string cikisAdi = ana + (bicim == "png" && tur == swDocumentTypes_e.swDocDRAWING ? "_teknik_resim" : "") + Uzanti(bicim, tur);
              string hedef = Path.Combine(cikti, cikisAdi);
              try {
                // Deleting first means the later File.Exists check proves that this run wrote the
                // file.
                if (File.Exists(hedef)) File.Delete(hedef);

                object veri = null;
                // PDF export data asks for all sheets and no viewer; the other formats pass null
                // to SaveAs.
                if (bicim == "pdf") { ExportPdfData pd = (ExportPdfData)sw.GetExportFileData((int)swExportDataFileType_e.swExportPdfData); pd.SetSheets((int)swExportDataSheetsToExport_e.swExportData_ExportAllSheets, null); pd.ViewPdfAfterSaving = false; veri = pd; }

                // PNG bypasses SaveAs and is judged only by whether the file exists; continue
                // skips the SaveAs path.
                if (bicim == "png") {
                  ErpRecete.Gorsel.Dosya(sw, f, hedef);
                  if (File.Exists(hedef)) sayilar[Array.IndexOf(Bicimler, bicim)]++;
                  else hatalar.Add(Path.GetFileName(f) + " → png");
                  continue;
                }

                int hata = 0, uyari = 0;
                // Active-document SaveAs picks PDF/eDrawings by output extension; save every selected format
                // independently and report exactly which one produced no file.
                bool ok = m.Extension.SaveAs(hedef, (int)swSaveAsVersion_e.swSaveAsCurrentVersion, (int)swSaveAsOptions_e.swSaveAsOptions_Silent, veri, ref hata, ref uyari);

                // A save counts only if SaveAs returns true and the file exists; otherwise the
                // error code is recorded and the next format is tried.
                if (ok && File.Exists(hedef)) sayilar[Array.IndexOf(Bicimler, bicim)]++;
                else { hatalar.Add(Path.GetFileName(f) + " → " + bicim + " (hata kodu " + hata + ")"); log("   " + bicim + " alınamadı, hata kodu " + hata); }
              }
              catch (Exception ex) { hatalar.Add(Path.GetFileName(f) + " → " + bicim + " (" + ex.Message + ")"); log("   " + bicim + " hatası: " + ex.Message); }
            }
          }
          catch (Exception ex) { hatalar.Add(Path.GetFileName(f) + " (" + ex.Message + ")"); log("   HATA: " + ex.Message); }
          finally {
            if (m != null && !zatenAcikti) {
              // Close errors are swallowed so the remaining files still get processed.
              try { sw.CloseDoc(m.GetTitle()); } catch { }
            }
          }
        }

        // The file count excludes skipped files. Format lines follow Bicimler order, not the order
        // given, and PadRight(9) fits "eDrawings", the longest name.
        var sb = new StringBuilder("Dosya : " + (dosyalar.Count - atlanan) + (atlanan > 0 ? " (" + atlanan + " dosya seçilen biçimlere uygun değil, atlandı)" : ""));
        for (int i = 0; i < Bicimler.Length; i++)
          if (cikarilanBicimler.Contains(Bicimler[i])) sb.Append("\n" + BicimAdlari[i].PadRight(9) + ": " + sayilar[i]);
        sb.Append("\nSüre  : " + (int)sureOlcer.Elapsed.TotalSeconds + " sn");
        SacDegisken.Liste(sb, "Çevrilemeyenler", hatalar);
        sb.Append("\n\nKlasör: " + cikti);
        summary = sb.ToString();
        // Returns 0 even when some conversions failed; those appear only in the summary.
        return 0;
      }
      catch (Exception ex) { summary = "HATA: " + ex.Message; return 1; }
    }
  }
}

/*
 * Fills SolidWorks parts, assemblies and drawings with custom properties copied from template
 * files. Calistir parses the arguments and expands folders into a sorted file list. Run then
 * connects to SolidWorks, reads each document type's template once, and calls Apply per file.
 * Apply adds the missing properties (and replaces differing ones when overwriting), rewriting
 * "@file" and "@@configuration@" links for the target, and loads a drafting standard into
 * drawings. The static log sink is set at the start of each Calistir call and is used by every
 * later Log call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using SolidWorks.Interop.swconst;
using SWObj = SolidWorks.Interop.sldworks;

namespace OzellikYukle {

    /// Bir özelliğin tüm bilgisi: ad, SolidWorks tipi, ham formül ve çözülmüş değer.
    internal class Prop {
        public string Name;
        /// <summary>
        /// Raw text as returned by Get6, so links and formulas are kept and can be retargeted
        /// before being written back.
        /// </summary>
        public string Value;      // formül olduğu gibi
        public string Resolved;   // ekranda gözüken çözülmüş hali
        /// <summary>
        /// Read with GetType2 and passed unchanged to Add3, so the target property gets the
        /// template's type.
        /// </summary>
        public int Type;          // 30 metin, 3 sayı, 11 evet/hayır, 64 tarih, 5 ondalık
    }

    internal class Sablon {
        public string Path;
        public string FileName;
        public string Config;                   // şablonda seçili konfigürasyon
        public List<Prop> Custom = new List<Prop>();         // Özel sekmesi
        public List<Prop> ConfigProps = new List<Prop>();    // konfigürasyona özel
    }

    /// Solidworks özellik şablonlarını okur, seçilen dosyalara aktarır.
    /// Şablonlara @dosyaadı bağlantıları kullanılıyor; aktarırken dosya
    /// adı hedefe göre değiştiriliyor ve konfigürasyona özel olanlar da taşınıyor.
    public static class OzellikIslem {

        /// <summary>
        /// File names looked up inside the template folder; Run picks one by document type, and the
        /// standard is applied only to drawings.
        /// </summary>
        private const string PartTpl = "Parça.PRTDOT";
        private const string AsmTpl = "Montaj.ASMDOT";
        private const string DrwTpl = "Teknik Resim.DRWDOT";
        private const string Standard = "ISO-DEGISTIRILMIS.sldstd";

        /// <summary>
        /// Static and shared by every method here; when it is null, log messages are dropped.
        /// </summary>
        private static Action<string> sink;

        /// <summary>
        /// Prefixes each message with the local time as HH:mm:ss.
        /// </summary>
        private static void Log(string msg) {
            if (sink != null) sink(DateTime.Now.ToString("HH:mm:ss") + "  " + msg);
        }

        // --------------------------------------------------------------
        public static int Calistir(string[] args, Action<string> logSink, out string summary) {
            // Returns 0 on success, or 1 after any exception, putting "HATA: " plus the message
            // into summary and the full exception text into the log.
            sink = logSink;
            summary = "";
            var files = new List<string>();
            string tplDir = Dalsario.Islevler.Yollar.OzellikSablonlari;
            bool overwrite = false, deep = false, list = false, printed = false;

            try {
                for (int i = 0; i < args.Length; i++) {
                    string arg = args[i];
                    // Accepted and ignored here, so it is never mistaken for a file path.
                    if (arg == "--quiet") continue;
                    if (arg == "--uzerine-yaz") overwrite = true;
                    else if (arg == "--alt") deep = true;
                    else if (arg == "--listele") list = true;
                    else if (arg == "--sablon" && i + 1 < args.Length) tplDir = args[++i];
                    else if (arg == "--oku" && i + 1 < args.Length) {
                        // The template is read and printed during parsing itself, with its own
                        // connection; once any --oku is seen, no files are processed.
                        Print(ReadTemplate(Connect(), args[++i]));
                        printed = true;
                    }
                    else files.Add(arg);
                }
                if (printed) return 0;

                // The template folder comes from settings unless --sablon overrides it; it is
                // checked only after the --oku early return.
                if (string.IsNullOrEmpty(tplDir))
                    throw new Exception("Özel özellik şablonlarının klasörü seçilmemiş.\n"
                                        + "Ayarlar sayfasından klasörü seçin.");
                if (!Directory.Exists(tplDir))
                    throw new Exception("Şablon klasörü bulunamadı:\n" + tplDir);

                // Prints all three templates and exits without touching any target file.
                if (list) {
                    var sw = Connect();
                    foreach (string n in new[] { PartTpl, AsmTpl, DrwTpl })
                        Print(ReadTemplate(sw, Path.Combine(tplDir, n)));
                    return 0;
                }
                if (files.Count == 0) throw new Exception("Dosya verilmedi.");

                var targets = new List<string>();
                foreach (string f in files) {
                    // Relative arguments are resolved against the process's current directory.
                    string p = Path.GetFullPath(f);
                    if (Directory.Exists(p)) {
                        // The "*.sld*" pattern is broad, so DocType filters to the three model
                        // extensions; names starting with "~$" are skipped. --alt makes the search
                        // recursive.
                        foreach (string x in Directory.GetFiles(p, "*.sld*", deep ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
                            if (DocType(x) > 0 && !Path.GetFileName(x).StartsWith("~$")) targets.Add(x);
                    } else if (File.Exists(p)) {
                        // Unlike folder contents, which are filtered silently, an explicit file
                        // with the wrong extension stops the whole run.
                        if (DocType(p) == 0)
                            throw new Exception("SolidWorks parça, montaj ya da teknik resim değil:\n" + p);
                        targets.Add(p);
                    } else {
                        throw new Exception("Dosya bulunamadı:\n" + p);
                    }
                }
                // Sorted case-insensitively for a stable processing order; a file reached twice
                // (given directly and via its folder) stays in the list twice.
                targets.Sort(StringComparer.OrdinalIgnoreCase);
                if (targets.Count == 0) throw new Exception("İşlenecek dosya yok.");

                summary = Run(targets, tplDir, overwrite);
                return 0;
            } catch (Exception ex) {
                summary = "HATA: " + ex.Message;
                Log(ex.ToString());
                return 1;
            }
        }

        /// <summary>
        /// Maps the extension, case-insensitively, to 1 part, 2 assembly or 3 drawing; these values
        /// are also passed to OpenDoc6 and used as template cache keys. For example, "A.SLDASM"
        /// gives 2, and ".txt" gives 0.
        /// </summary>
        private static int DocType(string path) {
            string e = Path.GetExtension(path).ToLowerInvariant();
            if (e == ".sldprt") return 1;
            if (e == ".sldasm") return 2;
            if (e == ".slddrw") return 3;
            return 0;
        }

        // --------------------------------------------------------------
        private static string Run(List<string> files, string tplDir, bool overwrite) {
            // One SolidWorks connection is reused for all files.
            SWObj.ISldWorks sw = Connect();

            // Templates are read lazily, the first time each document type appears, so ten parts
            // cause one part-template read.
            var templates = new Dictionary<int, Sablon>();
            string std = Path.Combine(tplDir, Standard);

            int done = 0, addedAll = 0, changedAll = 0, same = 0;
            var readOnly = new List<string>();
            var errors = new List<string>();
            var openWarn = new List<string>();

            for (int i = 0; i < files.Count; i++) {
                string file = files[i];
                string name = Path.GetFileName(file);
                Log("[" + (i + 1) + "/" + files.Count + "] " + name);

                // Read-only files are skipped before opening; they are reported in their own list
                // and counted neither as done nor as errors.
                if ((File.GetAttributes(file) & FileAttributes.ReadOnly) != 0) {
                    readOnly.Add(name);
                    Log("   salt okunur (kasadan alınmamış), atlandı");
                    continue;
                }

                // Each file's exceptions are caught so the rest still run. If reading a template
                // fails, nothing is cached, so the next file of that type tries again.
                try {
                    int t = DocType(file);
                    if (!templates.ContainsKey(t)) {
                        // 2 selects the assembly template, 1 the part template, anything else the
                        // drawing template.
                        string tpl = t == 2 ? AsmTpl : (t == 1 ? PartTpl : DrwTpl);
                        templates[t] = ReadTemplate(sw, Path.Combine(tplDir, tpl));
                        Log("   şablon okundu: " + tpl + " (" + templates[t].Custom.Count
                            + " özel, " + templates[t].ConfigProps.Count + " konfigürasyona özel)");
                    }

                    int added; int chg; bool openLocked;
                    // Only drawings receive the drafting-standard path; for other types null skips
                    // that step.
                    Apply(sw, file, t, templates[t], t == 3 ? std : null, overwrite,
                          out added, out chg, out openLocked);

                    done++;
                    addedAll += added;
                    changedAll += chg;
                    // Counts files where nothing was added or changed, which is reported as
                    // already complete.
                    if (added + chg == 0) same++;
                    if (openLocked) openWarn.Add(name);

                    // Drawings always report "saved", because the standard load forces a save even
                    // when no property changed.
                    Log("   " + added + " özellik eklendi" + (chg > 0 ? ", " + chg + " değiştirildi" : "")
                        + (openLocked ? " (dosya açıktı, kaydedilmedi)" : (added + chg > 0 || t == 3 ? ", kaydedildi" : ", dosyaya dokunulmadı")));
                } catch (Exception ex) {
                    errors.Add(name + " (" + ex.Message + ")");
                    Log("   HATA: " + ex.Message);
                }
            }

            var sb = new StringBuilder();
            sb.AppendLine("İşlenen dosya     : " + done + " / " + files.Count)
              .AppendLine("Eklenen özellik   : " + addedAll);
            // The changed count is shown only in overwrite mode, since without it nothing is ever
            // replaced.
            if (overwrite) sb.AppendLine("Değiştirilen      : " + changedAll);
            sb.Append("Zaten tam olan    : " + same);
            AppendList(sb, "Salt okunur, atlandı (önce kasadan alın)", readOnly);
            AppendList(sb, "Açıktı, özellikler eklendi ama KAYDEDİLMEDİ", openWarn);
            AppendList(sb, "Hata", errors);
            return sb.ToString();
        }

        /// <summary>
        /// Skips empty lists and shows at most 12 entries; for example, 15 errors give 12 names
        /// plus "... ve 3 tane daha".
        /// </summary>
        private static void AppendList(StringBuilder sb, string title, List<string> items) {
            if (items.Count == 0) return;
            sb.Append("\n\n" + title + ": " + items.Count);
            for (int i = 0; i < items.Count && i < 12; i++) sb.Append("\n  " + items[i]);
            if (items.Count > 12) sb.Append("\n  ... ve " + (items.Count - 12) + " tane daha");
        }

        // --------------------------------------------------------------
        private static SWObj.ISldWorks Connect() {
            // Attaches to a running instance through GetActiveObject. A COMException there leads
            // to starting a new, visible instance from the ProgID, and if that ProgID is not
            // registered the user is told SolidWorks is not installed.
            try {
                var sw = (SWObj.ISldWorks)Marshal.GetActiveObject("SldWorks.Application");
                Log("Çalışan SolidWorks'e bağlanıldı.");
                return sw;
            } catch (NotImplementedException) { return new SWObj.SldWorks();
            } catch (COMException) {
                Type t = Type.GetTypeFromProgID("SldWorks.Application");
                if (t == null) throw new Exception("SolidWorks bu bilgisayarda kurulu görünmüyor.");
                Log("SolidWorks başlatılıyor...");
                var sw = (SWObj.ISldWorks)Activator.CreateInstance(t);
                sw.Visible = true;
                return sw;
            }
        }

        /// <summary>
        /// Document type for OpenDoc6 from template or model extensions; anything else, .drwdot
        /// included, is treated as a drawing (3).
        /// </summary>
        private static int TemplateType(string path) {
            string e = Path.GetExtension(path).ToLowerInvariant();
            if (e == ".prtdot" || e == ".sldprt") return 1;
            if (e == ".asmdot" || e == ".sldasm") return 2;
            return 3;
        }

        // ==============================================================
        #region Şablon okuma

        private static Sablon ReadTemplate(SWObj.ISldWorks sw, string path) {
            if (!File.Exists(path)) throw new Exception("Şablon bulunamadı: " + path);

            // hazır açık ise 2. kopya açmaktan kaçın
            var doc = sw.GetOpenDocumentByName(path) as SWObj.ModelDoc2;
            // A template the user already has open is read in place and left open; only a copy
            // opened here is closed afterwards.
            bool preOpen = doc != null;

            if (!preOpen) {
                int err = 0, warn = 0;
                // Opened silently and read-only so reading can never modify the template.
                doc = sw.OpenDoc6(path, TemplateType(path), (int)(SWObj.swOpenDocOptions_e.swOpenDocOptions_Silent               // 1
                                     | SWObj.swOpenDocOptions_e.swOpenDocOptions_ReadOnly),           // 2
                                     "", ref err, ref warn);
                if (doc == null) throw new Exception("Şablon açılamadı (hata kodu " + err + "): " + path);
            }

            try {
                var s = new Sablon();
                s.Path = path;
                s.FileName = Path.GetFileName(doc.GetPathName());
                s.Custom = ReadProps(doc.Extension.CustomPropertyManager[""]);
                // Drawings have no configurations, so only their document-level properties are
                // read.
                if ((SWObj.swDocumentTypes_e)doc.GetType() != SWObj.swDocumentTypes_e.swDocDRAWING) {
                    // Only the active configuration's properties are taken; other configurations
                    // in the template are ignored.
                    SWObj.Configuration cfg = (SWObj.Configuration)doc.GetActiveConfiguration();
                    if (cfg != null) {
                        s.Config = cfg.Name;
                        s.ConfigProps = ReadProps(doc.Extension.CustomPropertyManager[cfg.Name]);
                    }
                }
                return s;
            } finally {
                // Runs even if reading throws, so a template opened here is not left open.
                if (!preOpen) sw.CloseDoc(doc.GetTitle());
            }
        }

        /// <summary>
        /// Returns an empty list when the manager or its name array is null, so callers can iterate
        /// without checks.
        /// </summary>
        private static List<Prop> ReadProps(SWObj.CustomPropertyManager mgr) {
            var list = new List<Prop>();
            if (mgr == null) return list;

            string[] names = mgr.GetNames() as string[];
            if (names == null) return list;

            foreach (string n in names) {
                var p = new Prop();
                p.Name = n;
                bool wasResolved, linked;
                mgr.Get6(n, false, out p.Value, out p.Resolved, out wasResolved, out linked);
                p.Type = mgr.GetType2(n);
                list.Add(p);
            }
            return list;
        }

        private static void Print(Sablon s) {
            Console.WriteLine("=== " + Path.GetFileName(s.Path) + "   (konfigürasyon: " + (s.Config ?? "-") + ")");
            Console.WriteLine("  Özel sekmesi: " + s.Custom.Count);
            foreach (Prop p in s.Custom)
                Console.WriteLine("    [" + p.Type + "] " + p.Name + " = " + p.Value
                                  + (p.Resolved != p.Value ? "   ->  " + p.Resolved : ""));
            Console.WriteLine("  Konfigürasyona özel: " + s.ConfigProps.Count);
            foreach (Prop p in s.ConfigProps)
                Console.WriteLine("    [" + p.Type + "] " + p.Name + " = " + p.Value
                                  + (p.Resolved != p.Value ? "   ->  " + p.Resolved : ""));
        }

        #endregion

        // ==============================================================
        #region Uygulama

        private static void Apply(SWObj.ISldWorks sw, string file, int type,
                                  Sablon tpl, string stdPath, bool overwrite,
                                  out int added, out int changed, out bool wasOpen) {
            added = 0;
            changed = 0;

            // A target already open in SolidWorks is edited in memory and not saved; wasOpen tells
            // the caller so it can warn.
            var doc = sw.GetOpenDocumentByName(file) as SWObj.ModelDoc2;
            wasOpen = doc != null;
            if (!wasOpen) {
                int err = 0, warn = 0;
                doc = sw.OpenDoc6(file, type, (int)SWObj.swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref err, ref warn);
                if (doc == null) throw new Exception("dosya açılamadı, hata kodu " + err);
            }

            try {
                // A document SolidWorks opened read-only, for example one locked elsewhere, fails
                // here before any property is written.
                if (doc.IsOpenedReadOnly()) throw new Exception("salt okunur açıldı, yazılamıyor");

                string fileName = Path.GetFileName(file);
                // Active configuration name, used when retargeting "@@configuration@" links in
                // document-level properties; it stays null for drawings.
                string cfg = null;
                if (type != 3) {
                    SWObj.Configuration c = (SWObj.Configuration)doc.GetActiveConfiguration();
                    if (c != null) cfg = c.Name;
                }

                // 1) dosyadaki özel özellikler
                ApplyProps(doc.Extension.CustomPropertyManager[""], tpl.Custom,
                           tpl, fileName, cfg, overwrite, ref added, ref changed);

                // 2) konfigürasyona özel olanlar (yalnız parça/montaj)
                if (type != 3 && tpl.ConfigProps.Count > 0) {
                    // Every configuration of the target receives the template's configuration
                    // properties, each retargeted with its own name.
                    var names = doc.GetConfigurationNames() as string[];
                    if (names != null)
                        foreach (string cn in names) {
                            // ApplyProps şablondaki konfigürasyon adını bu konfigürasyonun adıyla değiştiriyor
                            ApplyProps(doc.Extension.CustomPropertyManager[cn], tpl.ConfigProps,
                                       tpl, fileName, cn, overwrite, ref added, ref changed);
                        }
                }

                // 3) çizim standardı
                if (stdPath != null) {
                    // Checked per drawing, so a missing standard file fails each drawing
                    // separately.
                    if (!File.Exists(stdPath)) throw new Exception("çizim standardı bulunamadı: " + stdPath);
                    if (!doc.Extension.LoadDraftingStandard(stdPath)) throw new Exception("çizim standardı yüklenemedi");
                }

                // For a document the user has open, it is only marked modified, leaving the save
                // to the user.
                if (wasOpen) {
                    if (added + changed > 0 || stdPath != null)
                        doc.SetSaveFlag();
                    return;
                }

                // Saved only when something changed or a drawing standard was loaded; otherwise
                // the file's timestamp is left untouched.
                if (added + changed > 0 || stdPath != null) {
                    int e = 0, w = 0;
                    if (!doc.Save3((int)swSaveAsOptions_e.swSaveAsOptions_Silent, ref e, ref w))
                        throw new Exception("kaydedilemedi, hata kodu " + e);
                }
            } finally {
                // If an exception is thrown earlier, the document is closed without saving, so
                // that file's additions are discarded.
                if (!wasOpen) sw.CloseDoc(doc.GetTitle());
            }
        }

        /// <summary>
        /// Adds properties not present by name, case-insensitively, and counts them. When
        /// overwriting, it also replaces existing ones whose raw text differs from the retargeted
        /// value. The existing names are read once, before the loop.
        /// </summary>
        private static void ApplyProps(SWObj.CustomPropertyManager mgr, List<Prop> props,
                                       Sablon tpl, string fileName, string cfg,
                                       bool overwrite, ref int added, ref int changed) {
            if (mgr == null) return;

            var existing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            string[] names = mgr.GetNames() as string[];
            if (names != null) foreach (string n in names) existing.Add(n);

            foreach (Prop p in props) {
                // @bağlantısı şablonda şablonun dosya adıyla duruyor
                // Hedef dosyaya göre ADI DEĞİŞTİR
                string v = Retarget(p.Value, tpl, fileName, cfg);

                // Added with OnlyIfNew; any result other than AddedOrChanged throws and abandons
                // the whole file.
                if (!existing.Contains(p.Name)) {
                    int rc = mgr.Add3(p.Name, p.Type, v,
                               (int)SWObj.swCustomPropertyAddOption_e.swCustomPropertyOnlyIfNew);
                    if (rc == (int)SWObj.swCustomInfoAddResult_e.swCustomInfoAddResult_AddedOrChanged) added++;
                    else throw new Exception("'" + p.Name + "' eklenemedi (kod " + rc + ")");
                } else if (overwrite) {
                    // Only the raw value is compared; a differing type alone does not cause a
                    // replacement.
                    string oldVal, resolved;
                    bool wasResolved, linked;
                    mgr.Get6(p.Name, false, out oldVal, out resolved, out wasResolved, out linked);
                    if (oldVal != v) {
                        mgr.Add3(p.Name, p.Type, v,
                                 (int)SWObj.swCustomPropertyAddOption_e.swCustomPropertyReplaceValue);
                        changed++;
                    }
                }
            }
        }

        /// @bağlantısının hedef dosya adını günceller.
        private static string Retarget(string value, Sablon tpl, string fileName, string cfg) {
            // Plain values without '@' are returned unchanged.
            if (string.IsNullOrEmpty(value) || value.IndexOf('@') < 0) return value;   // metin, sabit
            string v = value;
            v = Regex.Replace(v,
                    "@(?!@)[^@\"]+\\.(SLDPRT|SLDASM|SLDDRW|PRTDOT|ASMDOT|DRWDOT)(?=\")",
                    "@" + fileName.Replace("$", "$$"),
                    RegexOptions.IgnoreCase);

            // @@Konfigürasyon adı@dosyaadı diğer dosyalarda farklı olabilir
            if (cfg != null && tpl.Config != null)
                v = v.Replace("@@" + tpl.Config + "@", "@@" + cfg + "@");
            return v;
        }

        #endregion
    }
}

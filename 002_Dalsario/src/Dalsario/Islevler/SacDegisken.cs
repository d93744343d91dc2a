/*
 * Lists the sheet-metal parts reached from a part or assembly and applies thickness, bend radius,
 * K-factor, configuration and name changes to them through a SolidWorks session. Listele walks the
 * session's parts and turns each one that has a sheet-metal body into a SacSatir row. Uygula takes
 * those rows back and works in phases. First it refuses rows whose part or assembly has unsaved
 * edits, then it changes sheet-metal values with Ayarla, and last it applies configuration and
 * name changes, either per file with TekBasina or grouped per assembly. A row's Sonuc stays empty
 * while it is on track, and any text there keeps it out of later phases and out of the updated
 * count. Calistir drives the same steps from command-line arguments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using Dalsario.Cekirdek;

namespace Dalsario.Islevler
{
    /// <summary>Montaj ağacındaki sac parçaların büküm değerlerini toplu değiştirir.</summary>
    public static partial class SacDegisken
    {
        /// <summary>
        /// A path counts as writable only when the file exists and has no read-only attribute. A
        /// missing file, or any error while reading attributes, gives false, so callers treat such
        /// a file as read-only.
        /// </summary>
        public static bool Yazilabilir(string path)
        {
            try
            {
                return File.Exists(path) &&
                       (File.GetAttributes(path) & FileAttributes.ReadOnly) == 0;
            }
            catch { return false; }
        }

        public static List<SacSatir> Listele(string kaynak, bool alt, Action<string> log)
        {
            var liste = new List<SacSatir>();
            using (var o = new Oturum(kaynak, alt, log))
            {
                int say = 0;
                foreach (var b in o.Parcalar)
                {
                    say++;
                    try
                    {
                        var m = o.Model(b);
                        ParcaBilgi bi = Dalsario.Cekirdek.Sw.Oku(m, b.Konfig);
                        // Only parts whose read data report at least one sheet-metal body become
                        // rows; other parts are dropped without a log line.
                        if (bi.SacGovde > 0)
                        {
                            var s = new SacSatir();
                            s.Yol = b.Yol; s.Konfig = b.Konfig ?? "";
                            s.Adet = b.Adet; s.Govde = bi.SacGovde;
                            s.Kalinlik = bi.Kalinlik; s.Radyus = bi.Radyus;
                            s.KFaktor = bi.KFaktor; s.Malzeme = bi.Malzeme;
                            s.BukumTuru = bi.BukumTuru;
                            s.SaltOkunur = !Yazilabilir(b.Yol);
                            // Montaj is set to the source path only when the session started from
                            // an assembly. Uygula later uses it to route configuration and name
                            // changes through that assembly.
                            s.Montaj = o.KaynakMontaj ? o.Kaynak : null;
                            // If the configuration names cannot be read, Konfigler stays empty but
                            // the row is still kept.
                            try
                            {
                                var names = m.GetConfigurationNames() as string[];
                                if (names != null) s.Konfigler.AddRange(names);
                            }
                            catch { }
                            liste.Add(s);
                            if (log != null) log(string.Format("[{0}/{1}] {2}  {3} mm",
                                                                say, o.Parcalar.Count, b.Ad, Dalsario.Cekirdek.Sw.Mm(s.Kalinlik)));
                        }
                    }
                    catch (Exception e)
                    {
                        if (log != null) log(string.Format("[{0}/{1}] {2}  okunamadı: {3}",
                                                            say, o.Parcalar.Count, b.Ad, e.Message));
                    }
                    // The part is released after every iteration, whether it was read or threw,
                    // because the catch above keeps the loop going.
                    o.Birak(b);
                }
            }
            return liste;
        }

        public static string Uygula(List<SacSatir> satirlar, Action<string> log)
        {
            var sw = Dalsario.Cekirdek.Sw.Baglan(log);
            var salt = new List<string>();
            var hata = new List<string>();
            // Replacing a null log with a no-op lets the later steps call log without checks;
            // Baglan above still received the original value.
            if (log == null) log = m => { };
            // This first pass runs before anything is written, so a dirty assembly blocks all of
            // its rows. Paths match ignoring case.
            var acikDeg = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var s in satirlar)
                if (s.Degisti)
                    foreach (var yol in new[] { s.Yol, s.Montaj })
                    {
                        // Only non-null paths are looked up, so a row without an assembly checks
                        // just its part.
                        var d = yol == null ? null : sw.GetOpenDocumentByName(yol) as ModelDoc2;
                        if (d != null && d.GetSaveFlag()) acikDeg.Add(yol);
                    }

            foreach (var s in satirlar)
            {
                if (!s.Degisti) continue;
                s.Sonuc = "";
                string ad = Path.GetFileNameWithoutExtension(s.Yol);
                if (acikDeg.Contains(s.Yol) || (s.Montaj != null && acikDeg.Contains(s.Montaj)))
                {
                    // When both the part and the assembly are dirty, the message names the part.
                    s.Sonuc = (acikDeg.Contains(s.Yol) ? "parçada" : "montajda") +
                        " SolidWorks'te kaydedilmemiş değişiklik var; önce kaydedin ya da kapatın";
                    hata.Add(ad + " (" + s.Sonuc + ")");
                    log(ad + ": " + s.Sonuc);
                    continue;
                }
                // montajdan is true when the row changes only its configuration through an
                // assembly (no sheet-metal edit, no rename). In that case the part file is not
                // written here, so its read-only state is not checked. Example: Montaj set,
                // SacDegisti false, YeniAd null gives true.
                bool montajdan = s.Montaj != null && !s.SacDegisti && s.YeniAd == null;
                if (!montajdan && !Yazilabilir(s.Yol))
                {
                    s.Sonuc = "salt okunur";
                    salt.Add(ad);
                    log(ad + ": salt okunur (kasadan alınmamış), atlandı");
                    continue;
                }
                // Only sheet-metal edits run in this phase. Configuration and name changes wait
                // for the next phase, which skips any row whose Sonuc got text here.
                if (s.SacDegisti)
                    try
                    {
                        string sorun = Ayarla(sw, s);
                        if (sorun != null) { s.Sonuc = sorun; hata.Add(ad + " (" + sorun + ")"); log(ad + ": " + sorun); }
                        else log(ad + ": sac değişkenleri güncellendi ve kaydedildi");
                    }
                    catch (Exception e)
                    {
                        s.Sonuc = e.Message; hata.Add(ad + " (" + e.Message + ")");
                        log(ad + ": HATA " + e.Message);
                    }
            }
            // konfigürasyon ve ad: aynı montajdaki bütün değişiklikler tek açılışta teslim alınır
            {
                // Grouping ignores case in the assembly path, so differently cased paths to the
                // same assembly still share one MontajdaUygula call.
                var montajlar = new Dictionary<string, List<SacSatir>>(StringComparer.OrdinalIgnoreCase);
                foreach (var s in satirlar)
                {
                    // Rows that failed or were skipped earlier carry text in Sonuc and are left
                    // out here.
                    if (s.Sonuc != "") continue;
                    if (s.YeniKonfig == null && s.YeniAd == null) continue;
                    string ad = Path.GetFileNameWithoutExtension(s.Yol);
                    try
                    {
                        // AdDenetle throws on an unusable name, and the catch below turns that
                        // into this row's error.
                        if (s.YeniAd != null) AdDenetle(s);
                        if (s.Montaj != null)
                        {
                            List<SacSatir> liste;
                            if (!montajlar.TryGetValue(s.Montaj, out liste))
                                montajlar[s.Montaj] = liste = new List<SacSatir>();
                            liste.Add(s);
                        }
                        else
                        {
                            string sorun = TekBasina(sw, s);
                            if (sorun != null) { s.Sonuc = sorun; hata.Add(ad + " (" + sorun + ")"); log(ad + ": " + sorun); }
                            else log(ad + ": " + (s.YeniAd != null ? "adı \"" + s.YeniAd + "\" yapıldı" : "konfigürasyon \"" + s.YeniKonfig + "\" yapıldı") + (s.Not != null ? " — " + s.Not : ""));
                        }
                    }
                    catch (Exception e) { s.Sonuc = e.Message; hata.Add(ad + " (" + e.Message + ")"); log(ad + ": " + e.Message); }
                }
                foreach (var kv in montajlar)
                {
                    // If MontajdaUygula throws, its message goes to every row of that assembly
                    // that has no result yet. Afterwards any row with result text, whether set
                    // here or by MontajdaUygula, is reported as failed.
                    try { MontajdaUygula(sw, kv.Key, kv.Value, log); }
                    catch (Exception e) { foreach (var s in kv.Value) if (s.Sonuc == "") s.Sonuc = e.Message; }
                    foreach (var s in kv.Value)
                        if (s.Sonuc != "") { hata.Add(Path.GetFileNameWithoutExtension(s.Yol) + " (" + s.Sonuc + ")"); log(Path.GetFileNameWithoutExtension(s.Yol) + ": " + s.Sonuc); }
                }
            }

            int say = 0;
            // Only changed rows whose Sonuc stayed empty through all phases count as updated.
            foreach (var s in satirlar) if (s.Degisti && s.Sonuc == "") say++;
            var not = new List<string>();
            // A renamed row's note is labelled with its new file name.
            foreach (var s in satirlar) if (s.Not != null) not.Add(Path.GetFileNameWithoutExtension(s.YeniYol ?? s.Yol) + ": " + s.Not);
            var sb = new StringBuilder("Güncellenen parça : " + say);
            Liste(sb, "Salt okunur olduğu için atlandı", salt);
            Liste(sb, "Güncellenemedi", hata);
            Liste(sb, "Notlar", not);
            return sb.ToString();
        }

        /// <summary>
        /// Trims the requested name and rejects it if it is empty, holds invalid file-name
        /// characters, or names a file that already exists. It stores the trimmed name and the new
        /// path in the same folder with the same extension. Example: Yol C:\p\A.SLDPRT with YeniAd
        /// " B " gives YeniAd B and YeniYol C:\p\B.SLDPRT.
        /// </summary>
        static void AdDenetle(SacSatir s)
        {
            string ad = (s.YeniAd ?? "").Trim();
            if (ad.Length == 0) throw new Exception("Yeni ad boş olamaz.");
            if (ad.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                throw new Exception("Yeni adda dosya adında kullanılamayan karakter var.");
            s.YeniAd = ad;
            s.YeniYol = Path.Combine(Path.GetDirectoryName(s.Yol), ad + Path.GetExtension(s.Yol));
            if (File.Exists(s.YeniYol))
                throw new Exception("Bu adda bir dosya zaten var: " + Path.GetFileName(s.YeniYol));
        }

        /// <summary>Parçanın teknik resmi aynı ada taşınır; resmin içindeki başvuru SolidWorks
        /// ile güncellenir.</summary>
        static string ResimGuncelle(ISldWorks sw, string eski, string yeni)
        {
            // The drawing is looked for beside the part, with the same base name and .SLDDRW; if
            // there is none, the result is null and no drawing note is added.
            string d = Path.ChangeExtension(eski, ".SLDDRW");
            if (!File.Exists(d)) return null;
            if (!Yazilabilir(d)) return "teknik resim salt okunur olduğu için eski adla kaldı ve eski parçayı arıyor";
            if (sw.GetOpenDocumentByName(d) != null) return "teknik resim SolidWorks'te açık olduğu için eski adla kaldı";
            string hedef = Path.ChangeExtension(yeni, Path.GetExtension(d));
            if (File.Exists(hedef)) return "yeni adda bir teknik resim zaten var; eski teknik resme dokunulmadı";
            // The file is moved before the reference is replaced. So when the replace returns
            // false, the drawing already has its new name but still points at the old part path.
            File.Move(d, hedef);
            bool guncellendi = sw.ReplaceReferencedDocument(hedef, eski, yeni);
            return guncellendi ? "teknik resim de yeni ada taşındı"
                        : "teknik resim yeni ada taşındı ama parça başvurusu güncellenemedi";
        }

        /// <summary>Dosyanın kendisini açar, konfigürasyonu değiştirir, kaydeder, kapatır.</summary>
        static string TekBasina(ISldWorks sw, SacSatir s)
        {
            if (s.YeniKonfig != null)
            {
                // An already open document is reused and left open. A document opened here,
                // silently and as a part, is closed in the finally block whichever way the step
                // ends.
                var o = sw.GetOpenDocumentByName(s.Yol) as ModelDoc2;
                bool acikti = o != null;
                if (!acikti)
                {
                    int h = 0, uy = 0;
                    o = sw.OpenDoc6(s.Yol, (int)swDocumentTypes_e.swDocPART,
                        (int)swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref h, ref uy);
                    if (o == null) return "dosya açılamadı, hata kodu " + h;
                }
                try
                {
                    if (o.IsOpenedReadOnly()) return "SolidWorks'te salt okunur açık; kapatıp yeniden deneyin";
                    if (!o.ShowConfiguration2(s.YeniKonfig))
                        return "konfigürasyon etkinleştirilemedi: " + s.YeniKonfig;
                    int h = 0, uy = 0;
                    if (!o.Save3((int)swSaveAsOptions_e.swSaveAsOptions_Silent, ref h, ref uy))
                        return "kaydedilemedi, hata kodu " + h;
                }
                finally { if (!acikti) sw.CloseDoc(o.GetTitle()); }
            }
            // The rename runs only after any configuration change succeeded, since each failure
            // above returns first.
            if (s.YeniAd == null) return null;
            // The rename is a plain file move, so the part must not be open. A part that was
            // already open for the configuration step above is still open here and gets this
            // message.
            if (sw.GetOpenDocumentByName(s.Yol) != null)
                return "parça SolidWorks'te açık; adını değiştirmek için önce kapatın";
            File.Move(s.Yol, s.YeniYol);
            string resimNotu;
            try { resimNotu = ResimGuncelle(sw, s.Yol, s.YeniYol); }
            catch (Exception e) { resimNotu = "teknik resim güncellenemedi: " + e.Message; }
            // Every rename leaves a note, because only the drawing is updated and assemblies keep
            // the old file name.
            s.Not = (resimNotu != null ? resimNotu + "; " : "") + "bu parçayı kullanan montajlar eski adı arar";
            return null;
        }

        /// <summary>
        /// Example: 15 items append the heading with 15, the first 12 items, and "... ve 3 tane
        /// daha"; an empty list appends nothing.
        /// </summary>
        internal static void Liste(StringBuilder sb, string baslik, List<string> items)
        {
            if (items.Count == 0) return;
            sb.Append("\n\n" + baslik + ": " + items.Count);
            for (int i = 0; i < items.Count && i < 12; i++) sb.Append("\n  " + items[i]);
            if (items.Count > 12) sb.Append("\n  ... ve " + (items.Count - 12) + " tane daha");
        }

        static string Ayarla(ISldWorks sw, SacSatir s)
        {
            // Uses the same open-or-reuse pattern as TekBasina; every early return below still
            // passes through the finally that closes a document opened here.
            var o = sw.GetOpenDocumentByName(s.Yol) as ModelDoc2;
            bool acikti = o != null;
            if (!acikti)
            {
                int h = 0, uy = 0;
                o = sw.OpenDoc6(s.Yol, (int)swDocumentTypes_e.swDocPART,
                    (int)swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref h, ref uy);
                if (o == null) return "dosya açılamadı, hata kodu " + h;
            }
            try
            {
                if (o.IsOpenedReadOnly()) return "SolidWorks'te salt okunur açık; kapatıp yeniden deneyin";
                string eskiKonfig = null;
                // If the row names a configuration other than the active one (ignoring case), that
                // configuration is activated for the edit. The old one is remembered so it can be
                // restored before saving.
                if (!string.IsNullOrEmpty(s.Konfig))
                {
                    string etkin = ((Configuration)o.GetActiveConfiguration()).Name;
                    if (!string.Equals(etkin, s.Konfig, StringComparison.OrdinalIgnoreCase))
                    {
                        if (!o.ShowConfiguration2(s.Konfig)) return "konfigürasyon etkinleştirilemedi: " + s.Konfig;
                        eskiKonfig = etkin;
                    }
                }
                var fs = Dalsario.Cekirdek.Sw.SacUnsurlari(o);
                if (fs.Count == 0) return "sac unsuru yok";
                foreach (var f in fs)
                {
                    var d = (SheetMetalFeatureData)f.GetDefinition();
                    // The override flag is switched on before thickness or radius is set. The
                    // two-argument call is tried first, and the one-argument call is used if it
                    // throws.
                    if (!double.IsNaN(s.YeniKalinlik) || !double.IsNaN(s.YeniRadyus))
                        try { d.SetOverrideDefaultParameter2(0, true); }
                        catch { try { d.SetOverrideDefaultParameter(true); } catch { } }
                    // Rows hold millimetres and the feature takes metres, so 2 mm becomes 0.002.
                    if (!double.IsNaN(s.YeniKalinlik)) d.Thickness = s.YeniKalinlik / 1000.0;
                    if (!double.IsNaN(s.YeniRadyus)) d.BendRadius = s.YeniRadyus / 1000.0;
                    if (!f.ModifyDefinition(d, o, null))
                        return "\"" + f.Name + "\" unsuru değiştirilemedi";
                    // The K-factor is tried up to three ways, and the loop stops as soon as the
                    // value read back is within 0.00005. Attempt 0 edits the feature's existing
                    // custom bend allowance, and is skipped when it has none. Attempt 1 sets the
                    // type and K-factor on the feature itself. Attempt 2 builds a new custom bend
                    // allowance. Each attempt re-reads the definition after the previous
                    // ModifyDefinition.
                    for (int deneme = 0; deneme < 3 && !double.IsNaN(s.YeniK); deneme++)
                    {
                        d = (SheetMetalFeatureData)f.GetDefinition();
                        var cba = d.GetCustomBendAllowance();
                        // A K-factor custom allowance has its own K-factor compared;
                        // otherwise the feature's own KFactor is.
                        double okunan = cba != null && cba.Type == (int)swBendAllowanceTypes_e.swBendAllowanceKFactor ? cba.KFactor : d.KFactor;
                        if (Math.Abs(okunan - s.YeniK) < 0.00005) break;
                        if (deneme == 0 && cba == null) continue;
                        // The override flag at index 1 is set before each K-factor attempt; a
                        // throw here is ignored.
                        try { d.SetOverrideDefaultParameter2(1, true); }
                        catch { }
                        if (deneme == 0 || deneme == 2)
                        {
                            var cb = deneme == 0 ? d.GetCustomBendAllowance()
                                                 : o.FeatureManager.CreateCustomBendAllowance();
                            cb.Type = (int)swBendAllowanceTypes_e.swBendAllowanceKFactor;
                            cb.KFactor = s.YeniK;
                            d.SetCustomBendAllowance(cb);
                        }
                        else
                        {
                            d.BendAllowanceType = (int)swBendAllowanceTypes_e.swBendAllowanceKFactor;
                            d.KFactor = s.YeniK;
                        }
                        // This ModifyDefinition result is not checked. The next attempt's
                        // read-back, or the comparison after the rebuild, decides whether the
                        // value took.
                        f.ModifyDefinition(d, o, null);
                    }
                }
                // After the rebuild the part is read again in the row's configuration, and each
                // requested value is compared with what the model reports: 0.0005 for thickness
                // and radius, 0.00005 for K.
                o.ForceRebuild3(false);

                var sonuc = Dalsario.Cekirdek.Sw.Oku(o, s.Konfig);
                var uyari = new List<string>();
                if (!double.IsNaN(s.YeniKalinlik) && Math.Abs(sonuc.Kalinlik - s.YeniKalinlik) > 0.0005)
                    uyari.Add("kalınlık " + Dalsario.Cekirdek.Sw.Mm(sonuc.Kalinlik));
                if (!double.IsNaN(s.YeniRadyus) && Math.Abs(sonuc.Radyus - s.YeniRadyus) > 0.0005)
                    uyari.Add("radyus " + Dalsario.Cekirdek.Sw.Mm(sonuc.Radyus));
                // Because the comparison is negated, a NaN K-factor read back also counts as not
                // applied.
                if (!double.IsNaN(s.YeniK) && !(Math.Abs(sonuc.KFaktor - s.YeniK) < 0.00005))
                    uyari.Add("K faktörü " + sonuc.KFaktor.ToString("0.###", Dalsario.Cekirdek.Sw.Tr)
                              + " — bu parçada K faktörü program üzerinden değiştirilemiyor");
                // The original active configuration is restored before the result is decided, so a
                // saved file keeps its previous active configuration. Early returns above skip
                // this restore.
                if (eskiKonfig != null) o.ShowConfiguration2(eskiKonfig);
                // Any mismatch returns without saving. A document opened here is then closed in
                // finally, while one that was already open keeps the edits in memory, unsaved.
                if (uyari.Count > 0) return "değer uygulanmadı (modelde: " + string.Join(", ", uyari.ToArray()) + "); dosya kaydedilmedi";

                int h = 0, uy = 0;
                if (!o.Save3((int)swSaveAsOptions_e.swSaveAsOptions_Silent, ref h, ref uy))
                    return "kaydedilemedi, hata kodu " + h;
                return null;
            }
            finally { if (!acikti) sw.CloseDoc(o.GetTitle()); }
        }

        /// <summary>Komut satırı: kaynak.sldasm|sldprt [--alt] | --konfigler dosya
        /// | --ayarla parca.sldprt [--konfig K] [--kalinlik mm] [--radyus mm] [--k f] [--montaj M] [--yeni-konfig K] [--yeni-ad A]</summary>
        public static int Calistir(string[] args, Action<string> log, out string summary)
        {
            summary = "";
            try
            {
                string kaynak = null, ayarla = null;
                bool alt = false;
                var satir = new SacSatir();
                // An option that needs a value but comes last is ignored. The first argument that
                // does not start with -- becomes the source, and later ones are ignored.
                for (int i = 0; i < args.Length; i++)
                {
                    string a = args[i];
                    if (a == "--alt") alt = true;
                    else if (a == "--ayarla" && i + 1 < args.Length) ayarla = args[++i];
                    else if (a == "--konfigler" && i + 1 < args.Length)
                    {
                        // --konfigler is handled as soon as it is met. It reports the active
                        // configuration and all configuration names, closes the file only if it
                        // was opened here, and returns 0 without reading the remaining arguments.
                        var sw = Dalsario.Cekirdek.Sw.Baglan(null);
                        bool acikti;
                        var m = Dalsario.Cekirdek.Sw.Ac(sw, Path.GetFullPath(args[++i]), out acikti);
                        var names = m.GetConfigurationNames() as string[];
                        summary = "Etkin: " + ((Configuration)m.GetActiveConfiguration()).Name
                                  + "\nKonfigürasyonlar: " + string.Join(" | ", names ?? new string[0]);
                        if (!acikti) sw.CloseDoc(m.GetTitle());
                        return 0;
                    }
                    else if (a == "--kalinlik" && i + 1 < args.Length) satir.YeniKalinlik = Dalsario.Cekirdek.Sw.Sayi(args[++i]);
                    else if (a == "--radyus" && i + 1 < args.Length) satir.YeniRadyus = Dalsario.Cekirdek.Sw.Sayi(args[++i]);
                    else if (a == "--k" && i + 1 < args.Length) satir.YeniK = Dalsario.Cekirdek.Sw.Sayi(args[++i]);
                    else if (a == "--konfig" && i + 1 < args.Length) satir.Konfig = args[++i];
                    else if (a == "--montaj" && i + 1 < args.Length) satir.Montaj = Path.GetFullPath(args[++i]);
                    else if (a == "--yeni-konfig" && i + 1 < args.Length) satir.YeniKonfig = args[++i];
                    else if (a == "--yeni-ad" && i + 1 < args.Length) satir.YeniAd = args[++i];
                    else if (!a.StartsWith("--") && kaynak == null) kaynak = a;
                }
                // Log lines get an HH:mm:ss prefix; with a null log they are dropped.
                Action<string> l = m => { if (log != null) log(DateTime.Now.ToString("HH:mm:ss") + "  " + m); };
                if (ayarla != null)
                {
                    satir.Yol = Path.GetFullPath(ayarla);
                    // Range checks run before any file is opened; a bad value throws into the
                    // catch below and gives exit code 1.
                    Denetle(satir);
                    summary = Uygula(new List<SacSatir> { satir }, l);
                    // Success is read from the summary text: with a single row, the exit code is 0
                    // only when that row was counted as updated.
                    return summary.StartsWith("Güncellenen parça : 1") ? 0 : 1;
                }
                // Without --ayarla the tool only lists parts. A NaN K-factor makes the line show
                // the bend type instead of K.
                var liste = Listele(kaynak, alt, l);
                var sb = new StringBuilder("Sac parça : " + liste.Count + "\n");
                foreach (var s in liste)
                    sb.Append("\n" + Path.GetFileNameWithoutExtension(s.Yol) + " | " + s.Konfig + " | adet " + s.Adet
                              + " | " + Dalsario.Cekirdek.Sw.Mm(s.Kalinlik) + " mm | R " + Dalsario.Cekirdek.Sw.Mm(s.Radyus)
                              + " | " + (double.IsNaN(s.KFaktor) ? s.BukumTuru : "K " + s.KFaktor.ToString("0.###", Dalsario.Cekirdek.Sw.Tr))
                              + " | " + s.Malzeme + " | konfigürasyonlar: " + string.Join(", ", s.Konfigler.ToArray())
                              + (s.SaltOkunur ? " | salt okunur" : " | yazılabilir"));
                summary = sb.ToString();
                return 0;
            }
            catch (Exception e)
            {
                summary = "HATA: " + e.Message;
                return 1;
            }
        }

        /// <summary>
        /// A NaN value means that value is not being changed, and its check is skipped. Thickness
        /// must be in (0, 50] mm, radius in [0, 500] mm with zero allowed, and K in (0, 1]. For
        /// example, K 0.5 passes and K 0 throws.
        /// </summary>
        public static void Denetle(SacSatir s)
        {
            if (!double.IsNaN(s.YeniKalinlik) && (s.YeniKalinlik <= 0 || s.YeniKalinlik > 50))
                throw new Exception("Kalınlık 0 ile 50 mm arasında olmalı.");
            if (!double.IsNaN(s.YeniRadyus) && (s.YeniRadyus < 0 || s.YeniRadyus > 500))
                throw new Exception("Büküm radyüsü 0 ile 500 mm arasında olmalı.");
            if (!double.IsNaN(s.YeniK) && (s.YeniK <= 0 || s.YeniK > 1))
                throw new Exception("K faktörü 0 ile 1 arasında olmalı.");
        }
    }
}

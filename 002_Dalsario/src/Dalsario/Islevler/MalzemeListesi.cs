/*
 * Builds a bill-of-materials workbook for an assembly or a single part and returns a text summary
 * with an exit code. Arguments are parsed into a list type, a column list and an output folder. A
 * session on the document then yields the components: all parts, top-level entries or the whole
 * tree. Each distinct path and configuration is read once, and a picture per file path is captured
 * while the session is still open. After the session closes, one worksheet row is written per
 * component and the workbook is saved. Any exception ends the run with code 1 and an "HATA:"
 * summary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Dalsario.Cekirdek;

namespace Dalsario.Islevler
{
    /// <summary>Montajın (veya tek parçanın) malzeme listesi — özellik, kütle ve
    /// görsel ayrı sütunlar olarak. Parametreler:
    /// [belge] [--alt] [--gorselsiz] [--tur parca|ust|agac]
    /// [--sutun "Adet, Parça Adı, ..."] [--out klasör].
    ///
    /// Sütun listesinin her elemanı bir sütun adı ya da özellik adıdır:
    ///   Sıra, Görsel, Parça Adı, Konfigürasyon, Adet, Malzeme, Ağırlık,
    ///   Toplam Ağırlık, Ölçü, Kalınlık (sac parçalarda),
    ///   Tür, Seviye, Dosya Yolu — ya da herhangi bir özel özellik adı.</summary>
    public static class MalzemeListesi
    {
        /// <summary>
        /// Column list used when no --sutun argument is given.
        /// </summary>
        public const string VarsayilanSutun = "Sıra, Görsel, Parça Adı, Adet, Malzeme, Ölçü, Ağırlık, Toplam Ağırlık";

        /// <summary>
        /// One output row: the component, its read data (the same object is shared by every row
        /// with the same path and configuration) and a type label.
        /// </summary>
        private class Satir
        {
            public Bilesen B;
            public ParcaBilgi Bilgi;
            public string Tur;
        }

        /// <summary>
        /// Maps a normalized column code to a column width. Every unrecognized code, including
        /// custom property names, falls to 22; the missing-property check at the end uses this to
        /// find custom columns.
        /// </summary>
        private static double Genislik(string kod)
        {
            switch (kod)
            {
                case "SIRA": case "SEVIYE": return 7;
                case "GORSEL": return 19;
                case "PARCA ADI": return 48;
                case "ADET": case "KALINLIK": return 9;
                case "AGIRLIK": case "TOPLAM AGIRLIK": return 12;
                case "OLCU": return 24;
                case "DOSYA YOLU": return 70;
                case "TUR": return 10;
                default: return 22;
            }
        }

        public static int Calistir(string[] args, Action<string> logSink, out string summary)
        {
            summary = "";
            Action<string> log = Ortak.Saatli(logSink);
            try
            {
                string kaynak = null, hedef = null;
                string tur = "parca", sutunSpec = VarsayilanSutun;
                bool alt = false, gorsel = true;
                // Options that take a value consume the next argument only if one exists;
                // otherwise they are ignored. The first argument that is not an option becomes the
                // source, and later ones are dropped. kaynak stays null if none is given.
                for (int i = 0; i < args.Length; i++)
                {
                    string a = args[i];
                    if (a == "--alt") alt = true;
                    else if (a == "--gorselsiz") gorsel = false;
                    else if (a == "--out" && i + 1 < args.Length) hedef = args[++i];
                    else if (a == "--tur" && i + 1 < args.Length) tur = args[++i].ToLowerInvariant();
                    else if (a == "--sutun" && i + 1 < args.Length) sutunSpec = args[++i];
                    else if (!a.StartsWith("--") && kaynak == null) kaynak = a;
                }
                // tur was lower-cased while parsing, so "AGAC" is accepted as well.
                if (tur != "parca" && tur != "ust" && tur != "agac")
                    throw new Exception("Liste türü parca, ust ya da agac olmalı.");

                // Sütunlar: belirteç (öz ya da özellik adı) + görünen başlık.
                List<string> sutunlar = new List<string>(), kodlar = new List<string>();
                // Entries may be separated by commas or semicolons. Each entry keeps its typed
                // text as the header and as the property name, while its Profil.Sade form becomes
                // the code that the switches below compare against, after the aliases are mapped.
                foreach (string p in sutunSpec.Split(new[] { ',', ';' }))
                {
                    string s = p.Trim();
                    if (s.Length == 0) continue;
                    string ad = Profil.Sade(s);
                    if (ad == "DOSYA ADI" || ad == "PARCA" || ad == "AD") ad = "PARCA ADI";
                    if (ad == "RESIM" || ad == "FOTOGRAF") ad = "GORSEL";
                    // With --gorselsiz the picture column is removed, not left empty.
                    if (ad == "GORSEL" && !gorsel) continue;
                    sutunlar.Add(s);
                    kodlar.Add(ad);
                }
                if (sutunlar.Count == 0) throw new Exception("En az bir sütun girin.");
                // Pictures are captured only if a picture column survived, so a column list
                // without Görsel skips image capture even without --gorselsiz.
                gorsel = kodlar.Contains("GORSEL");
                hedef = Ortak.Klasor(hedef);

                // ---------------- bileşenler

                List<Satir> satirlar = new List<Satir>();
                Dictionary<string, string> gorseller = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                List<string> hatalar = new List<string>();
                string kokAd;
                // The session is disposed at the end of this block, so model reads and picture
                // capture must both happen inside it.
                using (Oturum o = new Oturum(kaynak, alt, log))
                {
                    kokAd = Ortak.KaynakAdi(o.Kaynak);
                    List<Bilesen> liste = new List<Bilesen>();
                    // The flat parts list is used for "parca" and whenever the source is not an
                    // assembly. Otherwise tree entries are used: all of them for "agac", only
                    // level 1 for "ust".
                    if (tur == "parca" || !o.KaynakMontaj)
                        liste.AddRange(o.Parcalar);
                    else
                        foreach (Bilesen b in o.Agac)
                            if (tur == "agac" || b.Seviye == 1) liste.Add(b);

                    // Cache keyed by "path|configuration", so repeated components are read once. A
                    // failed read is not cached, so the next row with the same key is tried and
                    // logged again.
                    Dictionary<string, ParcaBilgi> okunan = new Dictionary<string, ParcaBilgi>(StringComparer.OrdinalIgnoreCase);
                    for (int i = 0; i < liste.Count; i++)
                    {
                        Bilesen b = liste[i];
                        Satir s = new Satir { B = b };

                        string anahtar = b.Yol + "|" + b.Konfig;
                        try
                        {
                            if (!okunan.TryGetValue(anahtar, out s.Bilgi))
                            {
                                // Progress is logged only when a model is actually read, not on
                                // cache hits.
                                log("[" + (i + 1) + "/" + liste.Count + "] " + b.Ad);
                                SolidWorks.Interop.sldworks.ModelDoc2 m = o.Model(b);
                                if (m == null) throw new Exception("bileşen yüklü değil");
                                okunan[anahtar] = s.Bilgi = Sw.Oku(m, b.Konfig);
                            }
                        }
                        catch (Exception z)
                        {
                            // A failed read still produces a row, with empty data, and its reason
                            // is listed in the summary.
                            s.Bilgi = new ParcaBilgi();
                            hatalar.Add(b.Ad + " (" + z.Message + ")");
                        }
                        s.Tur = b.Montaj ? "Montaj" : (s.Bilgi.Sac ? "Sac" : "Parça");
                        satirlar.Add(s);
                    }

                    // Kütlesi okunamayan montajlara doğrudan alt bileşenlerinin toplam kütlesi yazılır.
                    if (tur == "agac")
                        for (int i = satirlar.Count - 1; i >= 0; i--)
                            if (satirlar[i].B.Montaj && !(satirlar[i].Bilgi.Kutle > 0))
                            {
                                // The scan runs bottom-up, so a nested sub-assembly already holds
                                // its summed mass before its parent adds it. Descendants are the
                                // rows after i that are deeper than i, and only direct children
                                // (level + 1) count, as mass × quantity. Example: children of 2 kg
                                // × 3 and 1 kg × 1 give 7 kg.
                                double toplam = 0;
                                for (int j = i + 1; j < satirlar.Count && satirlar[j].B.Seviye > satirlar[i].B.Seviye; j++)
                                    if (satirlar[j].B.Seviye == satirlar[i].B.Seviye + 1)
                                        toplam += satirlar[j].Bilgi.Kutle * satirlar[j].B.Adet;
                                // A fresh object is used because Bilgi may be the cached instance
                                // shared with other rows. Only the custom properties are carried
                                // over; every other field starts at its default.
                                ParcaBilgi z = new ParcaBilgi();
                                z.Ozellik = satirlar[i].Bilgi.Ozellik;
                                z.Kutle = toplam;
                                satirlar[i].Bilgi = z;
                            }

                    // Parça listesi ada göre sıralanır.
                    if (tur == "parca" || !o.KaynakMontaj)
                        satirlar.Sort(delegate(Satir a, Satir b) { return string.Compare(a.B.Ad, b.B.Ad, StringComparison.CurrentCultureIgnoreCase); });

                    // Görseller oturum açıkken alınır.
                    if (gorsel)
                    {
                        // Counts every row, including the ones skipped below, so the logged number
                        // matches the row's position.
                        int say = 0;
                        // Names already used are passed with each part name to Ortak.Tekil to
                        // choose the picture file name.
                        HashSet<string> kullan = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                        foreach (Satir s in satirlar)
                        {
                            say++;
                            // Pictures are keyed by file path only, not by configuration. A failed
                            // capture is stored as null, so it is not retried and the row gets a
                            // plain height.
                            if (gorseller.ContainsKey(s.B.Yol)) continue;
                            log("Görsel [" + say + "/" + satirlar.Count + "] " + s.B.Ad);
                            try { gorseller[s.B.Yol] = ErpRecete.Gorsel.Model(o.App, s.B.Yol, Path.Combine(hedef, "gorseller"), Ortak.Tekil(kullan, s.B.Ad)); }
                            catch (Exception z) { gorseller[s.B.Yol] = null; log("   görsel alınamadı: " + z.Message); }
                        }
                    }
                }

                // ---------------- çalışma kitabı

                XlsxYazici x = new XlsxYazici();
                // Layout: the title is in row 0 and the date plus list type in row 1. Headers are
                // in row 3, data starts at row 4, and rows above 4 stay frozen.
                XlsxYazici.Sayfa k = x.Ekle("Malzeme Listesi");
                k.Yaz(0, 0, "Malzeme Listesi — " + kokAd, 4);
                k.Yukseklik(0, 28);
                k.Yaz(1, 0, DateTime.Now.ToString("dd.MM.yyyy HH:mm") + "  ·  " + (tur == "parca" ? "yalnızca parçalar (toplam adet)" : tur == "ust" ? "üst seviye bileşenler" : "tüm seviyeler (girintili)"), 6);
                for (int j = 0; j < sutunlar.Count; j++)
                {
                    // Unit suffixes are added only to the displayed header; the custom-property
                    // lookup still uses the header text without them.
                    k.Yaz(3, j, kodlar[j] == "AGIRLIK" || kodlar[j] == "TOPLAM AGIRLIK" ? sutunlar[j] + " (kg)"
                        : kodlar[j] == "OLCU" ? sutunlar[j] + " (mm)" : sutunlar[j], 1);
                    k.Genislik(j, Genislik(kodlar[j]));
                }
                k.Yukseklik(3, 32);
                k.BasligiDondur(4);

                // satir is the worksheet row index; Sıra is satir − 3, so the first data row
                // (index 4) is numbered 1.
                int satir = 4, adet = 0;
                double toplamKg = 0;
                foreach (Satir s in satirlar)
                {
                    ParcaBilgi bilgi = s.Bilgi;
                    for (int j = 0; j < kodlar.Count; j++)
                    {
                        // Style index passed to Yaz: 3 by default, 2 for text columns, 5 for
                        // assembly names and 2 for part names.
                        int tip = 3;
                        object deger;
                        switch (kodlar[j])
                        {
                            case "SIRA": deger = satir - 3; break;
                            case "GORSEL": deger = ""; break;
                            // In tree mode the name is indented four spaces per level below 1, so
                            // a level-3 entry gets 8 spaces.
                            case "PARCA ADI": deger = (tur == "agac" ? new string(' ', 4 * Math.Max(0, s.B.Seviye - 1)) : "") + s.B.Ad; tip = s.B.Montaj ? 5 : 2; break;
                            case "KONFIGURASYON": deger = s.B.Konfig ?? ""; tip = 2; break;
                            case "ADET": deger = s.B.Adet; break;
                            case "MALZEME": deger = bilgi.Malzeme; tip = 2; break;
                            // A zero or missing mass leaves the cell blank rather than writing 0.
                            case "AGIRLIK": deger = bilgi.Kutle > 0 ? (object)Math.Round(bilgi.Kutle, 3) : ""; break;
                            case "TOPLAM AGIRLIK": deger = bilgi.Kutle > 0 ? (object)Math.Round(bilgi.Kutle * s.B.Adet, 3) : ""; break;
                            // Size is shown only when the first box dimension is positive; each
                            // value is rounded to 0.1 before Sw.Mm formats it.
                            case "OLCU": deger = bilgi.Kutu[0] > 0 ? Sw.Mm(Math.Round(bilgi.Kutu[0], 1)) + " × " + Sw.Mm(Math.Round(bilgi.Kutu[1], 1)) + " × " + Sw.Mm(Math.Round(bilgi.Kutu[2], 1)) : ""; break;
                            // Thickness is written only when SacGovde is positive.
                            case "KALINLIK": deger = bilgi.SacGovde > 0 ? (object)Math.Round(bilgi.Kalinlik, 3) : ""; break;
                            case "TUR": deger = s.Tur; break;
                            case "SEVIYE": deger = s.B.Seviye > 0 ? (object)s.B.Seviye : ""; break;
                            case "DOSYA YOLU": deger = s.B.Yol; tip = 2; break;
                            default:
                                string v;
                                // A custom column looks up the property by the header text as
                                // typed and trimmed, not by its normalized code.
                                deger = bilgi.Ozellik.TryGetValue(sutunlar[j], out v) ? (object)v : "";
                                tip = 2;
                                break;
                        }
                        k.Yaz(satir, j, deger, tip);
                    }
                    string p;
                    if (gorsel && gorseller.TryGetValue(s.B.Yol, out p) && p != null)
                    {
                        // The picture goes into this row at the picture column's index; rows
                        // without a picture get a height of 20 instead.
                        k.Resim(satir, kodlar.IndexOf("GORSEL"), p, 124, 86);
                    }
                    else k.Yukseklik(satir, 20);
                    // In tree mode these totals would count an assembly and its children together,
                    // so the summary omits them for "agac".
                    adet += s.B.Adet;
                    toplamKg += bilgi.Kutle * s.B.Adet;
                    satir++;
                }

                string dosya = Path.Combine(hedef, "MALZEME_LISTESI_" + Ortak.GuvenliAd(kokAd) + ".xlsx");
                // Kaydet returns the path actually written, and that path is the one reported.
                dosya = x.Kaydet(dosya);

                // Hiçbir parçada bulunmayan özel özellik sütunları (yazım hatası olabilir).
                List<string> yok = new List<string>();
                // A custom column is reported when no row has a non-empty value for it. MALZEME
                // and KONFIGURASYON share width 22 but are built-in columns, so they are excluded.
                for (int j = 0; j < kodlar.Count; j++)
                    if (Genislik(kodlar[j]) == 22 && kodlar[j] != "MALZEME" && kodlar[j] != "KONFIGURASYON")
                    {
                        string ozAd = sutunlar[j];
                        if (!satirlar.Exists(delegate(Satir s) { string v; return s.Bilgi.Ozellik.TryGetValue(ozAd, out v) && v.Length > 0; }))
                            yok.Add(ozAd);
                    }

                StringBuilder ozet = new StringBuilder();
                // The kilogram total is shown only when positive and is formatted with Sw.Tr.
                ozet.AppendLine("Satır  : " + satirlar.Count + (tur != "agac" ? ", toplam " + adet + " adet" + (toplamKg > 0 ? ", " + toplamKg.ToString("0.##", Sw.Tr) + " kg" : "") : ""));
                ozet.Append("Dosya  : " + Path.GetFileName(dosya));
                SacDegisken.Liste(ozet, "Hiçbir bileşende bulunmayan özel özellik sütunu", yok);
                SacDegisken.Liste(ozet, "Okunamayan bileşenler", hatalar);
                ozet.Append("\n\nKlasör: " + hedef);
                summary = ozet.ToString();
                return 0;
            }
            catch (Exception e)
            {
                // Argument errors, session failures and save failures all land here and return 1.
                summary = "HATA: " + e.Message;
                return 1;
            }
        }
    }
}

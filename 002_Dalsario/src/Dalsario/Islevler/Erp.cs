/*
 * Implements the ERP stock check: it stores an access key encrypted for the current Windows user,
 * builds HTTPS request addresses from the settings and sends read-only GET requests that carry the
 * key in a configurable header. Calistir is the single entry point; it parses the arguments and
 * either saves the key, tests the connection, or runs the full check. The full check reads a stock
 * code from every part in one SolidWorks session, queries each distinct code once, and searches
 * each JSON reply for a matching field. It then writes an xlsx report and a text summary. Every
 * request passes through Adres, so a wrong address or a non-HTTPS scheme fails before anything
 * goes over the network.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;
using Dalsario.Cekirdek;
using SolidWorks.Interop.sldworks;

namespace Dalsario.Islevler
{
    // ERP'yi yalnız GET ile sorguluyoruz, hiçbir alanı değiştirmiyoruz.
    public static class Erp
    {
        // ayar anahtarları
        public const string AdresAnahtar  = "erp.adres";    // ERP sunucusu
        public const string BaslikAnahtar = "erp.baslik";   // anahtarın gönderileceği HTTP başlığı
        public const string OnekAnahtar   = "erp.onek";     // başlık değerinden önceki önek
        public const string SinaAnahtar   = "erp.sina";     // bağlantı denetimi sorgu yolu
        /// <summary>
        /// Example: with the path "stok/{kod}" and the code "AB 1", Calistir requests
        /// "stok/AB%201", because the code is escaped before it is substituted.
        /// </summary>
        public const string StokAnahtar   = "erp.stok";     // stok kartı sorgu yolu; {kod} yerine stok kodu konur
        public const string AlanAnahtar   = "erp.alan";     // yanıtta stok kodunu taşıyan alan adı
        public const string OzellikAnahtar = "erp.ozellik"; // stok kodunun parçanın hangi özelliğinde olduğu
        public const string GizliAnahtar   = "erp.anahtar"; // erişim anahtarı — şifreli, ayarlar dosyasında düz metin SAKLANMAZ

        /// <summary>
        /// Karar returns this text when the reply is not JSON; it begins with "Hata", so Calistir
        /// counts it as an error, and the report puts "Hata" in the result column and the text
        /// after "Hata: " in the note.
        /// </summary>
        public const string JsonDegil = "Hata: yanıt beklenen biçimde (JSON) değil; erişim anahtarının süresi dolmuş ya da adres yanlış olabilir";

        // erişim anahtarı ayarlar dosyasında BU KULLANICIYA özel şifreli tutulur (DPAPI).
        private static readonly byte[] Tuz = Encoding.UTF8.GetBytes("DALSARIO.erp");

        /// <summary>
        /// Only checks that the ciphertext stored in the settings is not empty; it does not check
        /// that this user can decrypt it.
        /// </summary>
        public static bool AnahtarVar { get { return Ayar.Al(GizliAnahtar, "").Length > 0; } }

        public static void AnahtarKaydet(string duz)
        {
            // Null or whitespace-only input is saved as an empty string, which deletes the key.
            // Other input is encrypted under the CurrentUser scope with Tuz as extra entropy, then
            // stored as Base64 text, so decryption needs both the same user and the same Tuz.
            duz = (duz ?? "").Trim();
            Ayar.Yaz(GizliAnahtar, duz.Length == 0
                ? ""
                : Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(duz), Tuz, DataProtectionScope.CurrentUser)));
        }

        private static string Anahtar()
        {
            string sifreli = Ayar.Al(GizliAnahtar, "");
            // No stored key means the request is sent without the authorization header; it is not
            // treated as an error.
            if (sifreli.Length == 0) return "";
            // A Base64 or decryption failure is replaced by one message asking the user to
            // re-enter the key; because Istek calls this for every request, that exception stops
            // the whole command.
            try { return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(sifreli), Tuz, DataProtectionScope.CurrentUser)); }
            catch { throw new Exception("Kayıtlı erişim anahtarı okunamadı (başka bir kullanıcı ya da bilgisayarda kaydedilmiş olabilir). Anahtarı yeniden girin."); }
        }
        // adres + sorgu yolu; yalnızca https'e izin verilir (yerel makinede http de olur)
        private static Uri Adres(string yol)
        {
            string taban = Ayar.Al(AdresAnahtar, "").Trim();
            if (taban.Length == 0) throw new Exception("Sunucu adresi girilmemiş.");
            if (!taban.Contains("://")) taban = "https://" + taban;
            string kok = taban.TrimEnd('/');
            Uri u;
            if (!Uri.TryCreate(kok + "/" + (yol ?? "").Trim().TrimStart('/'), UriKind.Absolute, out u))
                throw new Exception("Sunucu adresi geçersiz: " + taban);
            bool yerel = u.IsLoopback;
            // Plain http is accepted only when the host is a loopback address; any other scheme,
            // or http to a remote host, throws.
            if (u.Scheme != "https" && !(u.Scheme == "http" && yerel))
                throw new Exception("Sunucu adresi https ile başlamalı; erişim anahtarı şifresiz bağlantıdan gönderilmez.");
            return u;
        }

        // yanıt gövdesiyle birlikte döndürür; hata yanıtlarında da gövde alınır (ERP nedeni oraya yazar)
        private static string Istek(string yol, out int durum, out long ms)
        {
            // Any address error is thrown here, before a connection is opened or the key is
            // decrypted.
            Uri u = Adres(yol);
            // A runtime without TLS 1.3 refuses the combined assignment, so it can throw; the
            // fallback then adds TLS 1.2 alone, and any failure there is ignored so the request
            // still goes out with the existing protocols.
            try { ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13; }
            catch { try { ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12; } catch { } }
            HttpWebRequest r = (HttpWebRequest)WebRequest.Create(u);
            r.Method = "GET"; r.Accept = "application/json"; r.UserAgent = "DALSARIO";
            // Redirects are not followed, so a 3xx comes back as its status code, and
            // DurumAciklama turns it into an "check the address" message. Both timeouts are 20
            // seconds.
            r.Timeout = 20000; r.ReadWriteTimeout = 20000; r.AllowAutoRedirect = false;
            string anahtar = Anahtar();
            if (anahtar.Length > 0)
            {
                string baslik = Ayar.Al(BaslikAnahtar, "Authorization").Trim(), onek = Ayar.Al(OnekAnahtar, "Bearer").Trim();
                if (baslik.Length == 0) baslik = "Authorization";
                // With the default settings the header is "Authorization: Bearer <key>". An empty
                // header setting falls back to Authorization, and an empty prefix sends the key on
                // its own.
                r.Headers[baslik] = (onek.Length > 0 ? onek + " " : "") + anahtar;
            }
            // The timer starts after the request is built, so the reported milliseconds cover only
            // waiting for the reply and reading its body.
            Stopwatch sw = Stopwatch.StartNew();
            try
            {
                using (HttpWebResponse y = (HttpWebResponse)r.GetResponse())
                using (StreamReader s = new StreamReader(y.GetResponseStream(), Encoding.UTF8))
                {
                    durum = (int)y.StatusCode;
                    string govde = s.ReadToEnd();
                    ms = sw.ElapsedMilliseconds;
                    return govde;
                }
            }
            catch (WebException ex)
            {
                ms = sw.ElapsedMilliseconds;
                HttpWebResponse y = ex.Response as HttpWebResponse;
                // No response at all, as with a DNS failure, a timeout or a TLS failure, gives
                // status 0 and the exception message as the body; every caller treats 0 as "server
                // unreachable".
                if (y == null) { durum = 0; return ex.Message; }
                durum = (int)y.StatusCode;
                // For an HTTP error status the error body is still read, so the caller can log the
                // server's reason. If that read fails the exception message is returned instead,
                // and the finally block closes the response on both paths.
                try { using (StreamReader s = new StreamReader(y.GetResponseStream(), Encoding.UTF8)) return s.ReadToEnd(); }
                catch { return ex.Message; }
                finally { y.Close(); }
            }
        }

        private static string DurumAciklama(int durum)
        {
            // Status 0 is checked first, since it is this code's own marker for no response. Codes
            // without a case, such as 400, are returned as the bare number.
            if (durum == 0)   return "sunucuya ulaşılamadı";
            if (durum == 401) return "401: erişim anahtarı kabul edilmedi (yanlış ya da süresi dolmuş)";
            if (durum == 403) return "403: bu anahtarın bu sorguya yetkisi yok";
            if (durum == 404) return "404: adres ya da sorgu yolu bulunamadı";
            if (durum == 429) return "429: istek sınırı aşıldı, biraz bekleyip yeniden deneyin";
            if (durum >= 500) return durum + ": sunucu hatası";
            if (durum >= 300 && durum < 400) return durum + ": sunucu başka bir adrese yönlendiriyor; adresi denetleyin";
            return durum.ToString();
        }

        // yanıtta, verilen alanın değeri stok koduna eşit olan bir kayıt her seviyede aranır
        public static string Karar(string body, string alan, string kod)
        {
            // An empty or whitespace-only body counts as "Yok" rather than a JSON error, so a
            // successful reply with no content means "not in the ERP".
            if (string.IsNullOrEmpty(body) || body.Trim().Length == 0) return "Yok";
            object kok;
            // The length limit is raised to int.MaxValue because the serializer's default limit
            // would reject large stock lists as invalid.
            try { kok = new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.DeserializeObject(body); }
            catch { return JsonDegil; }
            return Ara(kok, alan, kod, 0) ? "Var" : "Yok";
        }

        /// <summary>
        /// Searches depth-first through the parsed JSON: objects arrive as string-keyed
        /// dictionaries and arrays as enumerables. Example: {"data":[{"StokKodu":"ab-1 "}]} with
        /// the field "stokkodu" and the code "AB-1" matches at depth 2, because the key comparison
        /// and the trimmed value comparison both ignore case. Nesting deeper than 12 levels is
        /// treated as no match.
        /// </summary>
        private static bool Ara(object o, string alan, string kod, int derinlik)
        {
            if (o == null || derinlik > 12) return false;
            IDictionary<string, object> sozluk = o as IDictionary<string, object>;
            if (sozluk != null)
            {
                foreach (KeyValuePair<string, object> kv in sozluk)
                {
                    if (string.Equals(kv.Key, alan, StringComparison.OrdinalIgnoreCase)
                        && kv.Value != null
                        && string.Equals(Convert.ToString(kv.Value).Trim(), kod, StringComparison.OrdinalIgnoreCase)) return true;
                    if (Ara(kv.Value, alan, kod, derinlik + 1)) return true;
                }
                return false;
            }
            // Strings are enumerable, so they must be stopped here; otherwise their characters
            // would be walked as list items.
            if (o is string) return false;
            IEnumerable dizi = o as IEnumerable;
            if (dizi != null)
                foreach (object x in dizi) if (Ara(x, alan, kod, derinlik + 1)) return true;
            return false;
        }

        // tek satırda görünsün diye
        private static string Kisalt(string s, int n)
        {
            // Example: for n = 300, a 500-character body becomes its first 300 characters plus
            // "…", with line breaks turned into spaces.
            s = (s ?? "").Replace("\r", " ").Replace("\n", " ").Trim();
            return s.Length <= n ? s : s.Substring(0, n) + "…";
        }

        // args: komut ("anahtar" | "sina" | "denetle"), sonra kaynak ya da anahtar ve isteğe bağlı --alt --out
        public static int Calistir(string[] args, Action<string> logSink, out string summary)
        {
            // The summary is always set, and every exception is caught at the end and turned into
            // "HATA: …" with return code 1.
            summary = "";
            Action<string> log = Ortak.Saatli(logSink);
            try
            {
                string komut = null, kaynak = null, cikti = null, anahtar = null;
                bool alt = false;
                for (int i = 0; i < args.Length; i++)
                {
                    string a = args[i];
                    if (a == "--alt") alt = true;
                    else if (a == "--out" && i + 1 < args.Length) cikti = args[++i];
                    else if (!a.StartsWith("--"))
                    {
                        // The first argument that is not a flag becomes the command. The second
                        // serves both as the source and as the key, and later ones are ignored;
                        // "--out" given as the last argument has no value and is dropped.
                        if (komut == null) komut = a.ToLowerInvariant();
                        else if (kaynak == null) { kaynak = a; anahtar = a; }
                    }
                }

                if (komut == "anahtar")
                {
                    // "anahtar" with no second argument saves an empty key, which deletes it.
                    AnahtarKaydet(anahtar);
                    summary = string.IsNullOrEmpty(anahtar) ? "Erişim anahtarı silindi." : "Erişim anahtarı şifrelenerek kaydedildi.";
                    return 0;
                }

                if (komut == "sina")
                {
                    string yol = Ayar.Al(SinaAnahtar, "").Trim();
                    Uri u = Adres(yol);
                    // GetLeftPart(Path) leaves the query string out of the log line.
                    log("İstek: GET " + u.GetLeftPart(UriPartial.Path) + (AnahtarVar ? "  (erişim anahtarıyla)" : "  (anahtarsız)"));
                    int durum; long ms;
                    string govde = Istek(yol, out durum, out ms);
                    log("Yanıt: " + DurumAciklama(durum) + ", " + ms + " ms");
                    // An unreachable server is thrown rather than returned, so the catch below
                    // reports it as "HATA".
                    if (durum == 0) throw new Exception("Sunucuya ulaşılamadı: " + govde);
                    if (govde.Length > 0) log("İçerik: " + Kisalt(govde, 300));
                    // The body is logged before a non-2xx result, so the server's own explanation
                    // stays visible.
                    if (durum < 200 || durum >= 300) { summary = "Bağlantı kurulamadı — " + DurumAciklama(durum); return 1; }
                    summary = "Bağlantı başarılı (" + durum + ", " + ms + " ms)";
                    return 0;
                }

                // Anything other than the three commands, including a missing command, throws
                // here.
                if (komut != "denetle") throw new Exception("ERP komutu sina ya da denetle olmalı.");

                string stokYolu = Ayar.Al(StokAnahtar, "").Trim(); // sorgu yolu; {kod} yerine stok kodu konur
                string kodAlan = Ayar.Al(AlanAnahtar, "").Trim();   // yanıtta stok kodunu taşıyan alan
                string kodOzelligi = Ayar.Al(OzellikAnahtar, "").Trim(); // boşsa parçanın adı kullanılır

                if (stokYolu.Length == 0) throw new Exception("Stok sorgu yolu girilmemiş.");
                if (!stokYolu.Contains("{kod}")) throw new Exception("Stok sorgu yolunda stok kodunun yerini gösteren {kod} bulunmalı.");
                if (kodAlan.Length == 0) throw new Exception("Yanıtta stok kodunu taşıyan alanın adı girilmemiş (örnek: StokKodu).");
                // The settings and the base address are checked before opening SolidWorks, so
                // configuration errors fail before the slow reading of parts.
                Adres(stokYolu); // yolu baştan doğrula

                cikti = Ortak.Klasor(cikti);

                // tek SolidWorks oturumu — her parçadan stok kodunu okur
                List<string[]> parcalar = new List<string[]>();
                string ad;
                // The session is disposed before any ERP request, so all SolidWorks reading
                // finishes first. Each row is [stock code, part name, count, read error].
                using (Oturum oturum = new Oturum(kaynak, alt, log))
                {
                    ad = Ortak.KaynakAdi(oturum.Kaynak);
                    foreach (Bilesen b in oturum.Parcalar)
                    {
                        string sk = b.Ad, okuma = "";
                        // With no property setting the part name is the stock code. A configured
                        // but missing property gives an empty code, counted as "kodsuz"; a read
                        // failure also gives an empty code but stores the message, counted as
                        // "okunamayan".
                        if (kodOzelligi.Length > 0)
                        {
                            try
                            {
                                ModelDoc2 md = oturum.Model(b);
                                ParcaBilgi bilgi = Sw.Oku(md, b.Konfig);
                                string deger; sk = bilgi.Ozellik.TryGetValue(kodOzelligi, out deger) ? deger.Trim() : "";
                            }
                            catch (Exception ex) { sk = ""; okuma = "parça okunamadı: " + ex.Message; }
                            // Called outside the try, so each part is released even when reading
                            // it failed.
                            oturum.Birak(b);
                        }
                        parcalar.Add(new string[] { sk, b.Ad, b.Adet.ToString(), okuma });
                    }
                }

                // stok kodu başına tek sorgu
                Dictionary<string, string> sonuc = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                int var = 0, yok = 0, hata = 0, kodsuz = 0, okunamayan = 0, bulunamadi = 0;
                int sira = 0;
                foreach (string[] p in parcalar)
                {
                    sira++; string sk = p[0];
                    if (sk.Length == 0) { if (p[3].Length > 0) okunamayan++; else kodsuz++; continue; }
                    // A repeated code skips both the request and the log line, but sira has
                    // already advanced, so the logged numbers can skip values.
                    if (sonuc.ContainsKey(sk)) continue;

                    int durum; long ms;
                    // The code is escaped so that spaces or slashes in it cannot change the
                    // request path.
                    string govde = Istek(stokYolu.Replace("{kod}", Uri.EscapeDataString(sk)), out durum, out ms);
                    if (durum == 0) throw new Exception("Sunucuya ulaşılamadı: " + govde);
                    string kar;
                    // A 404 means "not in the ERP", and bulunamadi also counts it, for the all-404
                    // check below.
                    if (durum == 404) { kar = "Yok"; bulunamadi++; }
                    // 401/403/429 parçaya özel bir bulgu değil, sorguyu sürdürmek anlamsız —
                    // bu anahtarla tüm parçalar aynı engeliyle karşılaşır.
                    else if (durum == 401 || durum == 403 || durum == 429) throw new Exception("ERP sorguyu reddetti — " + DurumAciklama(durum));
                    else if (durum >= 200 && durum < 300) kar = Karar(govde, kodAlan, sk);
                    else kar = "Hata: " + DurumAciklama(durum);
                    sonuc[sk] = kar;
                    // "Hata: …" results and JsonDegil both land in the else branch and count as
                    // errors.
                    if (kar == "Var") var++; else if (kar == "Yok") yok++; else hata++;
                    log("[" + sira + "/" + parcalar.Count + "] " + sk + "  →  " + kar);
                }

                string uyari = null;
                // Warnings appear only when at least one code was queried and none was found.
                if (var == 0 && sonuc.Count > 0)
                {
                    if (bulunamadi == sonuc.Count)
                    {
                        uyari = "Sunucu bütün sorgulara 404 (bulunamadı) döndü. Stok sorgu"
                              + " yolu büyük olasılıkla yanlış; rapordaki satırlar \"Hata\""
                              + " olarak işaretlendi.";
                        // The keys are copied first, because assigning dictionary values while
                        // enumerating its Keys throws. Example: three codes that all return 404
                        // give yok 3; after this they are three errors with yok set to 0.
                        foreach (string sk in new List<string>(sonuc.Keys))
                            sonuc[sk] = "Hata: " + DurumAciklama(404);
                        hata += yok; yok = 0;
                    }
                    else if (hata == sonuc.Count)
                        uyari = "Hiçbir stok kodu sorgulanamadı. Adresi, sorgu yolunu ve erişim"
                              + " anahtarını denetleyin.";
                    else
                        uyari = "Hiçbir stok kodu ERP'de bulunamadı. Parçaların hepsi yeni değilse "
                              + "stok sorgu yolunu ve yanıttaki alan adını (\"" + kodAlan + "\") denetleyin.";
                }

                XlsxYazici xls = new XlsxYazici();
                XlsxYazici.Sayfa s = xls.Ekle("ERP Stok Denetimi");
                s.Yaz(0, 0, "ERP Stok Denetimi — " + ad, 4);
                s.Yukseklik(0, 28);
                s.Yaz(1, 0, DateTime.Now.ToString("dd.MM.yyyy HH:mm") + "  ·  " + Adres("").Host + "  ·  stok kodu: " + (kodOzelligi.Length > 0 ? "\"" + kodOzelligi + "\" özelliği" : "dosya adı"), 6);
                if (uyari != null) s.Yaz(2, 0, "UYARI: " + uyari, 5);
                string[] basliklar = { "Sıra", "Stok kodu", "Parça adı", "Adet", "ERP'de", "Not" };
                double[] gen = { 6, 34, 50, 8, 12, 40 };
                for (int c = 0; c < basliklar.Length; c++) { s.Yaz(3, c, basliklar[c], 1); s.Genislik(c, gen[c]); }
                // Rows 0 to 2 hold the title, the time and host line, and the optional warning;
                // row 3 holds the headers, and rows from 4 onward are frozen below them.
                s.BasligiDondur(4);

                // Rows found in the ERP sort last; rows with empty codes, "Yok" or errors come
                // first, and each group is ordered by part name. Each non-empty code is guaranteed
                // to be a key in sonuc, because it was either queried or skipped as a duplicate of
                // one already queried.
                parcalar.Sort(delegate (string[] x, string[] y) {
                    int ox = x[0].Length > 0 && sonuc[x[0]] == "Var" ? 1 : 0;
                    int oy = y[0].Length > 0 && sonuc[y[0]] == "Var" ? 1 : 0;
                    if (ox != oy) return ox.CompareTo(oy); // yok/boş/hata üstte, iş orada
                    return string.Compare(x[1], y[1], StringComparison.CurrentCultureIgnoreCase); });
                int satir = 4, siraNo = 1;
                foreach (string[] p in parcalar)
                {
                    string kar = p[0].Length == 0 ? "" : sonuc[p[0]];
                    s.Yaz(satir, 0, siraNo++, 3); s.Yaz(satir, 1, p[0], 5); s.Yaz(satir, 2, p[1], 2);
                    // The count went into the row as a string and is parsed back so the cell holds
                    // a number.
                    s.Yaz(satir, 3, int.Parse(p[2]), 3);
                    s.Yaz(satir, 4, kar.StartsWith("Hata") ? "Hata" : kar, 3);
                    // The note shows, in order of priority: the read error, the empty-code
                    // message, and the error text after the 6-character "Hata: " prefix.
                    s.Yaz(satir, 5, p[3].Length > 0 ? p[3] : (p[0].Length == 0 ? "stok kodu özelliği boş" : (kar.StartsWith("Hata") ? kar.Substring(6) : "")), 2);
                    satir++;
                }

                string dosyaYolu = Path.Combine(cikti, "ERP_STOK_DENETIMI_" + Ortak.GuvenliAd(ad) + ".xlsx");
                // The path that Kaydet returns is the one used from here on, including in the
                // summary.
                dosyaYolu = xls.Kaydet(dosyaYolu);
                StringBuilder rapor = new StringBuilder();
                if (uyari != null) rapor.AppendLine("UYARI: " + uyari + "\n");
                // Error, empty-code and unreadable counts appear only when they are non-zero.
                rapor.AppendLine("ERP'de var : " + var + "   ·   yok : " + yok + (hata > 0 ? "   ·   sorgulanamayan : " + hata : "") + (kodsuz > 0 ? "   ·   stok kodu boş : " + kodsuz : "") + (okunamayan > 0 ? "   ·   okunamayan parça : " + okunamayan : ""));
                rapor.Append("Dosya      : " + Path.GetFileName(dosyaYolu));
                rapor.Append("\n\nKlasör: " + cikti);
                summary = rapor.ToString();
                // Returns 1 when there is a warning and no "yok" result, as in the all-404 case or
                // when every query failed; a warning alongside real "not found" results still
                // returns 0.
                return (uyari != null && yok == 0) ? 1 : 0;
            }
            catch (Exception ex) { summary = "HATA: " + ex.Message; return 1; }
        }
    }
}

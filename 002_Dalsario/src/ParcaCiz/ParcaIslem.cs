/*
 * Builds a SolidWorks part from a shape code and millimetre measurements passed as command-line
 * style arguments. Calistir parses the arguments, finds the shape in the Sekiller table and runs
 * that shape's Denetle check. It then opens a new part, draws the shape's sketch on the template's
 * first reference plane with Ciz, turns it into a solid through Katila, and finally runs the
 * optional Sonra step that adds holes or a keyway. All measurements travel in one dictionary keyed
 * by field code in mm, and each drawing method divides by 1000 because the model works in metres.
 * Any failure becomes an exception, which Calistir turns into an "HATA:" summary and exit code 1.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Dalsario.Islevler;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace ParcaCiz
{
    /// <summary>
    /// Birinci sekme "Parça çiz": çizim işi programla yapılır, kullanıcı yalnızca ölçüyü ve
    /// numuneyi/şekli söyler. Katı, şekillere göre üç yoldan oluşturulur:
    ///   - Ekstrüde (plaka, L plaka, halka...): düz bir düzlemin üzerine çizim çekilip
    ///     derinlik kadar yukarı çıkartılır.
    ///   - Döndürülmüş (mil): yarım profil çizilip eksen çizgisi etrafında döndürülür.
    ///   - Sac: açık çizgi profilden temel flanş oluşturulur.
    /// Model metreyle oluşturulur; ölçüler dışarıdan mm girilir.
    /// </summary>
    public static class ParcaIslem
    {
        /// <summary>Sac kalınlığının çizime göre hangi yöne verileceği.</summary>
        private const bool SacKalinlikYonu = true;

        /// <summary>Büküm pay (K-faktor) hesabı SolidWorks'e bırakılır; varsayılan 0,5.</summary>
        private const double VarsayilanKFaktor = 0.5;

        /// <summary>
        /// Receives log lines. Each Calistir call sets it, and every static method here shares it;
        /// Log does nothing while it is null.
        /// </summary>
        private static Action<string> sink;

        /// <summary>
        /// Prefixes the message with the local clock time as hours, minutes and seconds, separated
        /// from the text by two spaces.
        /// </summary>
        private static void Log(string msg)
        {
            if (sink != null)
                sink(DateTime.Now.ToString("HH:mm:ss") + "  " + msg);
        }

        /// <summary>
        /// Komut satırı biçimindeki argümanlarla parçayı oluşturur; sonucu summary'ye yazar,
        /// başarıda 0, hatada 1 döner.
        /// </summary>
        public static int Calistir(string[] args, Action<string> logSink, out string summary)
        {
            // The sink is replaced on every call, so log lines from later helpers go to whichever
            // caller ran Calistir last.
            sink = logSink;
            summary = "";
            // One outer try covers everything from argument parsing to the SolidWorks calls and
            // turns any exception into the error summary and return value 1.
            try
            {
                string kod = null;
                // The template path starts from the configured value; if it is empty, SolidWorks'
                // own default part template is used later.
                string sablon = Yollar.ParcaSablonu;
                string gorsel = null;
                bool kapat = false;
                Dictionary<string, double> o = new Dictionary<string, double>();

                // Scans the arguments left to right. --kapat and --quiet are flags, --sablon and
                // --gorsel take a path, and any other "--name value" pair is parsed as a number
                // and stored under that name. The first bare word becomes the shape code in lower
                // case, and later bare words are ignored. A repeated option keeps its last value.
                // For example, "plaka --en 100 --boy 60 --kalinlik 5" gives kod "plaka" and three
                // dictionary entries.
                for (int i = 0; i < args.Length; i++)
                {
                    string a = args[i];
                    if (a == "--quiet") continue;
                    if (a == "--kapat") kapat = true;
                    else if (a == "--sablon" && i + 1 < args.Length) sablon = args[++i];
                    else if (a == "--gorsel" && i + 1 < args.Length) gorsel = args[++i];
                    else if (a.StartsWith("--") && i + 1 < args.Length)
                        o[a.Substring(2)] = Sayi(a, args[++i]);
                    else if (kod == null) kod = a.ToLowerInvariant();
                }

                // "liste" needs no SolidWorks: it returns each shape code padded to 9 columns with
                // its name, then each of its fields as "--code label" indented by four spaces.
                if (kod == "liste")
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (Sekil s in Sekiller)
                    {
                        sb.Append(s.Kod.PadRight(9) + s.Ad + "\n");
                        foreach (Alan al in s.Alanlar)
                            sb.Append("    --" + al.Kod.PadRight(10) + al.Etiket + "\n");
                    }
                    summary = sb.ToString();
                    return 0;
                }

                // Exact, case-sensitive match against the lowered code; every Kod in the table is
                // lower case, so it matches the input.
                Sekil sekil = Array.Find(Sekiller, delegate(Sekil x) { return x.Kod == kod; });
                if (sekil == null)
                    throw new Exception("Şekil verilmedi ya da tanınmıyor. Şekiller için: parca liste");
                // Every given option must be a field of the chosen shape, so typos are caught
                // before anything is drawn. Fields that are left out are handled later by Gerekli
                // or Al.
                foreach (string k in o.Keys)
                    if (!Array.Exists(sekil.Alanlar, delegate(Alan al) { return al.Kod == k; }))
                        throw new Exception("'" + sekil.Ad + "' şeklinde --" + k + " diye bir ölçü yok.");

                // The template file check and Denetle both run before Connect, so bad input fails
                // without starting or touching SolidWorks.
                bool varsayilanSablon = string.IsNullOrEmpty(sablon);
                if (!varsayilanSablon && !File.Exists(sablon))
                    throw new Exception("Parça şablonu bulunamadı:\n" + sablon +
                                        "\nAyarlar sayfasından düzeltin ya da boş bırakın.");

                // Denetle validates, throwing with a message meant for the user, and also returns
                // the description line that goes into the summary.
                string denetim = sekil.Denetle(o);

                ISldWorks sw = Connect();
                if (varsayilanSablon)
                {
                    // With no template given, the part template from SolidWorks' own options is
                    // used; it must name an existing file.
                    sablon = sw.GetUserPreferenceStringValue((int)swUserPreferenceStringValue_e.swDefaultTemplatePart);
                    if (string.IsNullOrEmpty(sablon) || !File.Exists(sablon))
                        throw new Exception("Parça şablonu seçilmemiş ve SolidWorks'ün varsayılan parça şablonu bulunamadı.\n" +
                                            "Ayarlar sayfasından bir parça şablonu (.prtdot) seçin.");
                }
                ModelDoc2 model = sw.NewDocument(sablon, 0, 0, 0) as ModelDoc2;
                if (model == null) throw new Exception("Şablondan yeni parça oluşturulamadı.");
                // The title is the handle that CloseDoc uses in the finally block, so it is read
                // right after the document is created.
                string baslik = model.GetTitle();
                Log("Yeni parça oluşturuldu: " + baslik);

                // tamam stays false until the solid and its view are done. While it is false, the
                // finally block closes the unsaved part, so a failed build leaves no half-made
                // document open.
                bool tamam = false;
                try
                {
                    SketchManager sm = model.SketchManager;
                    // The sketch plane is the first reference plane in the template's feature
                    // tree, and every Ciz method draws its X-Y coordinates in that plane.
                    Feature ref1 = IlkDuzlem(model);

                    // Çizimi hazırla
                    model.ClearSelection2(true);
                    if (!ref1.Select2(false, 0)) throw new Exception("Çizim düzlemi seçilemedi.");
                    sm.InsertSketch(true);
                    // AddToDB puts sketch entities straight in at the exact coordinates, without
                    // snapping to nearby geometry. The finally block turns it off again even when
                    // Ciz throws.
                    sm.AddToDB = true;
                    try { sekil.Ciz(sm, o); }
                    finally { sm.AddToDB = false; }

                    // The sketch is still open here; Katila uses it as the profile for the
                    // extrude, revolve or base flange.
                    Feature kati = Katila(model, sekil, o);
                    // A null feature means SolidWorks did not accept the profile, for example
                    // because contours overlap.
                    if (kati == null) throw new Exception("Katı oluşturulamadı (ölçüler birbiriyle çakışıyor olabilir).");

                    // Clearing the selection lets the Sonra step start with nothing selected;
                    // MilSonra and SacDelik select their own plane or face.
                    model.ClearSelection2(true);
                    if (sekil.Sonra != null) sekil.Sonra(sw, model, o);

                    // Görünümü düzelt ve ölçüyü oku
                    model.ClearSelection2(true);
                    model.ShowNamedView2("*Isometric", (int)swStandardViews_e.swIsometricView);
                    model.ViewZoomtofit2();
                    // Set before measuring and saving the picture. A failure in Olc or Goruntu
                    // still reaches the catch and returns 1, but the finished part stays open.
                    tamam = true;

                    string boyut = Olc(model);
                    Log("Katı oluşturuldu. " + boyut);
                    if (gorsel != null) Goruntu(model, gorsel);

                    summary = "Parça oluşturuldu: " + baslik + "\n" + denetim + "\n" + boyut +
                              (kapat ? "" : "\n\nParça SolidWorks'te açık ve kaydedilmemiş durumda; adını ve yerini siz belirleyin.");
                }
                finally
                {
                    // Closes the part by its title when --kapat was given or the build did not
                    // finish; otherwise the new part stays open and unsaved for the user.
                    if (kapat || !tamam) sw.CloseDoc(baslik);
                }
                return 0;
            }
            catch (Exception ex)
            {
                // Only the message text is reported, and the same text goes to the log.
                summary = "HATA: " + ex.Message;
                Log(ex.Message);
                return 1;
            }
        }

        /// <summary>Şekli ekstrüde, döndürülmüş ya da sac katıya çevirir, oluşan özelliği döner.</summary>
        private static Feature Katila(ModelDoc2 model, Sekil s, Dictionary<string, double> o)
        {
            // Every length passed to these calls is converted from mm to metres, and the sketch
            // must already be open as the active profile.
            FeatureManager fm = model.FeatureManager;
            // Ekstrude makes a blind extrusion in one direction from the sketch plane. Its depth
            // comes from the field named by the shape's DerinlikAlani; for example, kalinlik 5
            // gives 0.005 m.
            if (s.Tur == Katilama.Ekstrude)
                return fm.FeatureExtrusion3(true, false, false,
                    (int)swEndConditions_e.swEndCondBlind, 0, o[s.DerinlikAlani] / 1000.0, 0,
                    false, false, false, false, 0, 0, false, false, false, false,
                    true, true, true,
                    (int)swStartConditions_e.swStartSketchPlane, 0, false);
            // Dondur makes a blind revolve through 2π radians, a full turn about the centerline
            // that MilCiz adds to the sketch.
            if (s.Tur == Katilama.Dondur)
                return fm.FeatureRevolve2(true, true, false, false, false, false,
                    (int)swEndConditions_e.swEndCondBlind, 0, 2.0 * Math.PI, 0,
                    false, false, 0, 0, 0, 0, 0, true, true, true);

            // Sac: açık çizgi profilden temel flanş; kenar delikleri sonra açılır (Sonra).
            double t = o["kalinlik"] / 1000.0;
            // The bend radius defaults to the sheet thickness; for kalinlik 2 and no radyus, both
            // t and radyus are 0.002 m. SacOrtak applies the same default when it checks the
            // values.
            double radyus = Al(o, "radyus", o["kalinlik"]) / 1000.0;
            // The bend allowance object comes from this document's FeatureManager; only its K
            // factor is set before it is passed to the base flange.
            CustomBendAllowance bukumPayi = fm.CreateCustomBendAllowance();
            bukumPayi.KFactor = Al(o, "kfaktor", VarsayilanKFaktor);
            // Every sheet shape in the table names genislik as its depth field, so the flange
            // extends the open profile by the sheet width; 0.010 m is used when a shape names
            // none.
            double flansDerinligi = s.DerinlikAlani != null ? o[s.DerinlikAlani] / 1000.0 : 0.010;

            // The open profile drawn by the shape's Ciz is thickened by t to the side set by
            // SacKalinlikYonu and extended by flansDerinligi.
            return fm.InsertSheetMetalBaseFlange2(t, SacKalinlikYonu, radyus, flansDerinligi,
                0.0, false,
                0, 0,
                1,
                bukumPayi, false,
                0, 0.0001, 0.0001,
                0.5, true, false, true, true);
        }

        // ==================================================================
        // EKSTRÜDE
        // ==================================================================

        // ---------- Dikdörtgen plaka ----------

        private static string PlakaDenetle(Dictionary<string, double> o)
        {
            // Gerekli throws for a missing or non-positive size. Optional features read through Al
            // default to 0, which turns them off.
            double en = Gerekli(o, "en"), boy = Gerekli(o, "boy"), kal = Gerekli(o, "kalinlik");
            double delik = Al(o, "delik", 0), kenar = Al(o, "kenar", 0), r = Al(o, "radyus", 0);
            string sonuc = "Dikdörtgen plaka " + S(en) + " x " + S(boy) + " x " + S(kal) + " mm";

            // Rounded corners need 2r below the short side, or the arcs of neighbouring corners
            // would meet; for a 100 x 60 plate, any r of 30 or more is refused.
            if (r > 0)
            {
                if (2 * r >= Math.Min(en, boy)) throw new Exception("Köşe radyusu fazla büyük: kısa kenarın yarısından küçük olmalı.");
                sonuc += ", köşeler R" + S(r);
            }
            // A corner hole's distance from the edge must exceed its radius, and two holes plus
            // the gap between them must fit across the short side: 2·kenar + delik ≤ min(en, boy).
            if (delik > 0)
            {
                if (kenar <= 0) throw new Exception("Delik için kenara uzaklık verilmeli.");
                if (kenar <= delik / 2) throw new Exception("Kenara uzaklık delik yarıçapından büyük olmalı; yoksa delik kenarı keser.");
                if (2 * kenar + delik > Math.Min(en, boy)) throw new Exception("Delikler plakaya sığmıyor: kenara uzaklık ya da çap fazla büyük.");
                // Along the corner diagonal, the hole's nearest point is kenar·√2 − delik/2 from
                // the sharp corner, while the rounding removes material up to r·(√2 − 1) from that
                // corner; the hole must stay beyond it. Example with r 10, kenar 8, delik 6: 8.31
                // > 4.14, so it is accepted.
                if (r > 0 && kenar * Math.Sqrt(2) - delik / 2 <= r * (Math.Sqrt(2) - 1))
                    throw new Exception("Köşe deliği yuvarlatılmış köşeyi kesiyor: radyusu küçültün ya da deliği içeri alın.");
                sonuc += ", 4 köşede Ø" + S(delik) + " delik (kenardan " + S(kenar) + " mm)";
            }
            double ortaDelik = Al(o, "ortadelik", 0);
            if (ortaDelik > 0)
            {
                if (ortaDelik >= Math.Min(en, boy)) throw new Exception("Orta delik plakaya sığmıyor.");
                // The centre hole must not reach a corner hole: the distance from the plate centre
                // to a corner hole centre must exceed the sum of both radii.
                if (delik > 0 && Math.Sqrt(Math.Pow(en / 2 - kenar, 2) + Math.Pow(boy / 2 - kenar, 2)) <= (ortaDelik + delik) / 2)
                    throw new Exception("Orta delik köşe delikleriyle çakışıyor.");
                sonuc += ", ortada Ø" + S(ortaDelik) + " delik";
            }
            return sonuc;
        }

        private static void PlakaCiz(SketchManager sm, Dictionary<string, double> o)
        {
            // Reads the same fields as PlakaDenetle, now in metres; the plate spans from the
            // origin to (en, boy).
            double en = o["en"] / 1000, boy = o["boy"] / 1000, r = Al(o, "radyus", 0) / 1000, delik = Al(o, "delik", 0) / 1000, kenar = Al(o, "kenar", 0) / 1000;
            Dikdortgen(sm, 0, 0, en, boy, r);
            if (delik > 0)
            {
                // Corner hole centres sit kenar in from both edges, listed counter-clockwise from
                // the origin corner.
                double[][] koseler = new double[][] { new double[] { kenar, kenar }, new double[] { en - kenar, kenar }, new double[] { en - kenar, boy - kenar }, new double[] { kenar, boy - kenar } };
                foreach (double[] kose in koseler) sm.CreateCircleByRadius(kose[0], kose[1], 0, delik / 2);
            }
            double ortaDelik = Al(o, "ortadelik", 0) / 1000;
            if (ortaDelik > 0) sm.CreateCircleByRadius(en / 2, boy / 2, 0, ortaDelik / 2);
        }

        // ---------- L plaka (köşe plakası) ----------

        private static string LPlakaDenetle(Dictionary<string, double> o)
        {
            double a = Gerekli(o, "a"), b = Gerekli(o, "b"), kol = Gerekli(o, "kol"), kal = Gerekli(o, "kalinlik");
            // The arm width must stay below both arm lengths so the inner corner point lies inside
            // the outline.
            if (kol >= Math.Min(a, b)) throw new Exception("Kol genişliği kol boylarından küçük olmalı.");
            return "L plaka " + S(a) + " x " + S(b) + ", kol genişliği " + S(kol) + ", kalınlık " + S(kal) + " mm";
        }

        private static void LPlakaCiz(SketchManager sm, Dictionary<string, double> o)
        {
            double a = o["a"] / 1000, b = o["b"] / 1000, kol = o["kol"] / 1000;
            // Six-point L outline with its outer corner at the origin. It runs along the A arm, up
            // by the arm width, across to the inner corner, up the B arm and back.
            Cokgen(sm, Noktalar(0, 0, a, 0, a, kol, kol, kol, kol, b, 0, b), true);
        }

        // ---------- Bağlantı laması (iki delikli, yuvarlak uçlu) ----------

        private static string BaglantiDenetle(Dictionary<string, double> o)
        {
            double merkez = Gerekli(o, "merkez"), gen = Gerekli(o, "genislik"), kal = Gerekli(o, "kalinlik"), delik = Gerekli(o, "delik");
            // These checks keep the hole inside the width and the two holes apart. The overall
            // length is merkez + genislik because each rounded end adds half the width.
            if (delik >= gen) throw new Exception("Delik çapı genişlikten küçük olmalı.");
            if (merkez <= delik) throw new Exception("Delik merkezleri arası delik çapından büyük olmalı.");
            return "Bağlantı laması, merkezler arası " + S(merkez) + ", genişlik " + S(gen) + ", kalınlık " + S(kal) +
                   " mm, 2 adet Ø" + S(delik) + " delik (toplam boy " + S(merkez + gen) + ")";
        }

        private static void BaglantiCiz(SketchManager sm, Dictionary<string, double> o)
        {
            // yari is half the width in metres (mm / 2000); the two hole centres are the origin
            // and (merkez, 0).
            double merkez = o["merkez"] / 1000, yari = o["genislik"] / 2000, delik = o["delik"] / 1000;
            // Drawn as the bottom line, a counter-clockwise half circle around the right hole
            // centre, the top line back, and a counter-clockwise half circle around the origin,
            // which closes the slot shape.
            sm.CreateLine(0, -yari, 0, merkez, -yari, 0);
            sm.CreateArc(merkez, 0, 0, merkez, -yari, 0, merkez, yari, 0, 1);
            sm.CreateLine(merkez, yari, 0, 0, yari, 0);
            sm.CreateArc(0, 0, 0, 0, yari, 0, 0, -yari, 0, 1);
            sm.CreateCircleByRadius(0, 0, 0, delik / 2);
            sm.CreateCircleByRadius(merkez, 0, 0, delik / 2);
        }

        // ---------- Altıgen parça ----------

        private static string AltigenDenetle(Dictionary<string, double> o)
        {
            double aa = Gerekli(o, "aa"), boy = Gerekli(o, "boy"), delik = Al(o, "delik", 0);
            // Only the hole is checked here; delik defaults to 0, which gives a solid hexagon.
            if (delik >= aa) throw new Exception("Merkez delik anahtar ağzından küçük olmalı.");
            return "Altıgen, anahtar ağzı " + S(aa) + ", boy " + S(boy) + " mm" + (delik > 0 ? ", merkezde Ø" + S(delik) + " delik" : "");
        }

        private static void AltigenCiz(SketchManager sm, Dictionary<string, double> o)
        {
            // The across-flats size aa equals √3 times the corner radius, so r = aa/√3; for aa 17
            // mm, r is about 9.815 mm. Corners start on the +X axis and repeat every 60°, so two
            // flats are parallel to X.
            double r = o["aa"] / 1000 / Math.Sqrt(3), delik = Al(o, "delik", 0) / 1000;
            List<double[]> noktalar = new List<double[]>();
            for (int i = 0; i < 6; i++) noktalar.Add(new double[] { r * Math.Cos(i * Math.PI / 3), r * Math.Sin(i * Math.PI / 3) });
            Cokgen(sm, noktalar, true);
            if (delik > 0) sm.CreateCircleByRadius(0, 0, 0, delik / 2);
        }

        // ---------- Köşebent kesimi ----------

        private static string KosebentDenetle(Dictionary<string, double> o)
        {
            double a = Gerekli(o, "a"), b = Gerekli(o, "b"), t = Gerekli(o, "et"), boy = Gerekli(o, "boy");
            // The wall must be thinner than both legs; the cut length boy is used only as the
            // extrusion depth.
            if (t >= Math.Min(a, b)) throw new Exception("Et kalınlığı kollardan küçük olmalı.");
            return "Köşebent " + S(a) + " x " + S(b) + " x " + S(t) + ", boy " + S(boy) + " mm";
        }

        private static void KosebentCiz(SketchManager sm, Dictionary<string, double> o)
        {
            double a = o["a"] / 1000, b = o["b"] / 1000, t = o["et"] / 1000;
            // Uses the same six-point L outline as LPlakaCiz, with the wall thickness as the arm
            // width.
            Cokgen(sm, Noktalar(0, 0, a, 0, a, t, t, t, t, b, 0, b), true);
        }

        // ---------- Kutu profil kesimi ----------

        private static string KutuProfilDenetle(Dictionary<string, double> o)
        {
            double en = Gerekli(o, "en"), yuk = Gerekli(o, "yukseklik"), et = Gerekli(o, "et"), boy = Gerekli(o, "boy"), r = Al(o, "radyus", 0);
            // The hollow needs 2·et below the smaller side, and a corner radius must stay below
            // half the smaller side.
            if (2 * et >= Math.Min(en, yuk)) throw new Exception("Et kalınlığı fazla büyük: içi boş kalmıyor.");
            if (r > 0 && 2 * r >= Math.Min(en, yuk)) throw new Exception("Köşe radyusu fazla büyük.");
            return "Kutu profil " + S(en) + " x " + S(yuk) + " x " + S(et) + ", boy " + S(boy) + " mm" + (r > 0 ? ", dış köşe R" + S(r) : "");
        }

        private static void KutuProfilCiz(SketchManager sm, Dictionary<string, double> o)
        {
            double en = o["en"] / 1000, yuk = o["yukseklik"] / 1000, et = o["et"] / 1000, r = Al(o, "radyus", 0) / 1000;
            Dikdortgen(sm, 0, 0, en, yuk, r);
            // The inner rectangle is offset by the wall on every side. Its corner radius is the
            // outer radius minus the wall, clamped at 0: r 5 with et 2 gives an inner R3, while r
            // 2 with et 3 gives sharp inner corners.
            Dikdortgen(sm, et, et, en - et, yuk - et, Math.Max(0, r - et));
        }

        // ---------- U profil kesimi ----------

        private static string UProfilDenetle(Dictionary<string, double> o)
        {
            double en = Gerekli(o, "en"), yuk = Gerekli(o, "yukseklik"), et = Gerekli(o, "et"), boy = Gerekli(o, "boy");
            // The two side walls need 2·et < en, and the base needs et < yukseklik.
            if (2 * et >= en || et >= yuk) throw new Exception("Et kalınlığı profile göre fazla büyük.");
            return "U profil " + S(en) + " x " + S(yuk) + " x " + S(et) + ", boy " + S(boy) + " mm";
        }

        private static void UProfilCiz(SketchManager sm, Dictionary<string, double> o)
        {
            double en = o["en"] / 1000, yuk = o["yukseklik"] / 1000, et = o["et"] / 1000;
            // Eight-point U outline that opens towards +Y. It runs along the outer base, up the
            // right wall, across its top, down the inside to the base, across, up the left wall
            // and back down the outside.
            Cokgen(sm, Noktalar(0, 0, en, 0, en, yuk, en - et, yuk, en - et, et, et, et, et, yuk, 0, yuk), true);
        }

        /// <summary>
        /// Groups a flat x, y, x, y list into points; a trailing odd value is dropped.
        /// </summary>
        private static List<double[]> Noktalar(params double[] xy)
        {
            List<double[]> n = new List<double[]>();
            for (int i = 0; i + 1 < xy.Length; i += 2) n.Add(new double[] { xy[i], xy[i + 1] });
            return n;
        }

        // ---------- Delikli plaka ----------

        private static string DelikliDenetle(Dictionary<string, double> o)
        {
            double en = Gerekli(o, "en"), boy = Gerekli(o, "boy"), kal = Gerekli(o, "kalinlik"), delik = Gerekli(o, "delik");
            // Hole counts must be whole numbers of at least one, as Tam requires.
            double kenar = Gerekli(o, "kenar"); int xad = Tam(o, "xadet"), yad = Tam(o, "yadet");
            if (kenar <= delik / 2) throw new Exception("Kenara uzaklık delik yarıçapından büyük olmalı.");
            if (2 * kenar > en || 2 * kenar > boy) throw new Exception("Kenara uzaklık plakaya göre fazla büyük.");
            // The pitch spreads the holes from kenar to kenar on the opposite side: en 200, kenar
            // 20 and xadet 5 give (200 − 40)/4 = 40 mm. A count of 1 gives pitch 0 and a centred
            // hole, so no pitch check applies.
            double adimEn = xad > 1 ? (en - 2 * kenar) / (xad - 1) : 0, adimBoy = yad > 1 ? (boy - 2 * kenar) / (yad - 1) : 0;
            // Neighbouring holes touch once the pitch is not larger than the diameter.
            if (xad > 1 && adimEn <= delik) throw new Exception("En boyunca delikler birbirine değiyor: adet ya da çap fazla.");
            if (yad > 1 && adimBoy <= delik) throw new Exception("Boy boyunca delikler birbirine değiyor: adet ya da çap fazla.");
            return "Delikli plaka " + S(en) + " x " + S(boy) + " x " + S(kal) + " mm, " + xad + " x " + yad + " = " + (xad * yad) +
                   " adet Ø" + S(delik) + " delik" + (xad > 1 ? ", en adımı " + S(adimEn) : "") + (yad > 1 ? ", boy adımı " + S(adimBoy) : "");
        }

        private static void DelikliCiz(SketchManager sm, Dictionary<string, double> o)
        {
            double en = o["en"] / 1000, boy = o["boy"] / 1000, delik = o["delik"] / 1000, kenar = o["kenar"] / 1000;
            int xad = (int)o["xadet"], yad = (int)o["yadet"];
            Dikdortgen(sm, 0, 0, en, boy, 0);
            // Draws a grid of xadet by yadet circles with the same pitch formula as
            // DelikliDenetle. When the count along an axis is 1, that single row sits at the plate
            // centre on that axis.
            for (int i = 0; i < xad; i++)
                for (int j = 0; j < yad; j++)
                {
                    double x = xad > 1 ? kenar + i * (en - 2 * kenar) / (xad - 1) : en / 2;
                    double y = yad > 1 ? kenar + j * (boy - 2 * kenar) / (yad - 1) : boy / 2;
                    sm.CreateCircleByRadius(x, y, 0, delik / 2);
                }
        }

        // ---------- Çerçeve (dört kenar profili) ----------

        private static string CerceveDenetle(Dictionary<string, double> o)
        {
            double en = Gerekli(o, "en"), boy = Gerekli(o, "boy"), kal = Gerekli(o, "kalinlik"), g = Gerekli(o, "genislik");
            // An inner opening remains only while two edge widths are below the smaller outer
            // size; the summary reports the opening as en − 2g by boy − 2g.
            if (2 * g >= Math.Min(en, boy)) throw new Exception("Kenar genişliği fazla büyük: iç boşluk kalmıyor.");
            return "Çerçeve dış " + S(en) + " x " + S(boy) + ", iç " + S(en - 2 * g) + " x " + S(boy - 2 * g) + ", kalınlık " + S(kal) + " mm";
        }

        private static void CerceveCiz(SketchManager sm, Dictionary<string, double> o)
        {
            double en = o["en"] / 1000, boy = o["boy"] / 1000, g = o["genislik"] / 1000;
            Dikdortgen(sm, 0, 0, en, boy, 0);
            // The inner rectangle nested inside the outer one makes the extrusion a ring-shaped
            // plate.
            Dikdortgen(sm, g, g, en - g, boy - g, 0);
        }

        // ---------- Kanallı lama (ortasında ayar yeri) ----------

        private static string KanalliDenetle(Dictionary<string, double> o)
        {
            double en = Gerekli(o, "en"), boy = Gerekli(o, "boy"), kal = Gerekli(o, "kalinlik"), k = Gerekli(o, "kanal"), kb = Gerekli(o, "kanalboy");
            // A slot as long as it is wide would be a round hole, and the slot must fit inside the
            // plate in both directions.
            if (kb <= k) throw new Exception("Kanal boyu kanal genişliğinden büyük olmalı (eşitse bu bir deliktir).");
            if (kb >= en) throw new Exception("Kanal boyu plakanın eninden kısa olmalı.");
            if (k >= boy) throw new Exception("Kanal genişliği plakanın boyundan küçük olmalı.");
            return "Kanallı lama " + S(en) + " x " + S(boy) + " x " + S(kal) + " mm, ortada " + S(k) + " x " + S(kb) + " mm kanal";
        }

        private static void KanalliCiz(SketchManager sm, Dictionary<string, double> o)
        {
            double en = o["en"] / 1000, boy = o["boy"] / 1000, k = o["kanal"] / 1000, kb = o["kanalboy"] / 1000;
            Dikdortgen(sm, 0, 0, en, boy, 0);
            // x1 and x2 are the centres of the two end arcs, each kb/2 − k/2 from the plate
            // centre. Example with en 100, kanalboy 40, kanal 10: the arc centres are at 35 and 65
            // mm, so the slot runs from 30 to 70 mm.
            double yari = k / 2, orta = boy / 2, x1 = en / 2 - (kb / 2 - yari), x2 = en / 2 + (kb / 2 - yari);
            // Closed slot: bottom line, counter-clockwise half circle at x2, top line back,
            // counter-clockwise half circle at x1.
            sm.CreateLine(x1, orta - yari, 0, x2, orta - yari, 0);
            sm.CreateArc(x2, orta, 0, x2, orta - yari, 0, x2, orta + yari, 0, 1);
            sm.CreateLine(x2, orta + yari, 0, x1, orta + yari, 0);
            sm.CreateArc(x1, orta, 0, x1, orta + yari, 0, x1, orta - yari, 0, 1);
        }

        // ---------- Üçgen takviye (dik üçgen) ----------

        private static string UcgenDenetle(Dictionary<string, double> o)
        {
            double a = Gerekli(o, "a"), b = Gerekli(o, "b"), kal = Gerekli(o, "kalinlik"), pah = Al(o, "pah", 0);
            // The corner cut must be shorter than both legs so the four-point outline stays valid.
            if (pah >= Math.Min(a, b)) throw new Exception("Köşe kesimi kenarlardan kısa olmalı.");
            return "Üçgen takviye " + S(a) + " x " + S(b) + " x " + S(kal) + " mm" + (pah > 0 ? ", dik köşede " + S(pah) + " mm kesim" : "");
        }

        private static void UcgenCiz(SketchManager sm, Dictionary<string, double> o)
        {
            double a = o["a"] / 1000, b = o["b"] / 1000, pah = Al(o, "pah", 0) / 1000;
            List<double[]> n = new List<double[]>();
            // With pah, the right-angle corner at the origin is cut straight from (pah, 0) to (0,
            // pah), which gives four points; without it, the outline is the three triangle
            // corners.
            if (pah > 0) { n.Add(new double[] { pah, 0 }); n.Add(new double[] { a, 0 }); n.Add(new double[] { 0, b }); n.Add(new double[] { 0, pah }); }
            else { n.Add(new double[] { 0, 0 }); n.Add(new double[] { a, 0 }); n.Add(new double[] { 0, b }); }
            Cokgen(sm, n, true);
        }

        // ---------- Flanş / disk ----------

        private static string FlansDenetle(Dictionary<string, double> o)
        {
            double dis = Gerekli(o, "dis"), kal = Gerekli(o, "kalinlik");
            double ic = Al(o, "ic", 0), delik = Al(o, "delik", 0), daire = Al(o, "daire", 0);
            // An inner diameter of 0, or none at all, gives a solid disc, which also changes the
            // summary wording.
            if (ic >= dis) throw new Exception("İç çap dış çaptan küçük olmalı.");
            string sonuc = (ic > 0 ? "Flanş Ø" + S(dis) + " / Ø" + S(ic) : "Disk Ø" + S(dis)) + " x " + S(kal) + " mm";
            if (delik > 0)
            {
                int adet = Tam(o, "adet");
                // Bolt holes need a pitch circle. Its radius plus a hole radius must stay inside
                // the outer edge, and, with a bore, its radius minus a hole radius must stay
                // outside the bore.
                if (daire <= 0) throw new Exception("Deliklerin dizileceği çember çapı verilmeli.");
                if ((daire + delik) >= dis) throw new Exception("Delikler dış kenarı kesiyor: çember çapı + delik çapı dış çaptan küçük olmalı.");
                if (ic > 0 && (daire - delik) <= ic) throw new Exception("Delikler iç deliği kesiyor: çember çapı - delik çapı iç çaptan büyük olmalı.");
                // Neighbouring hole centres are a chord of daire·sin(π/adet) apart; for daire 100
                // and 6 holes that is 50 mm, so delik must be below 50.
                if (adet > 1 && (daire * Math.Sin(Math.PI / adet)) <= delik) throw new Exception("Delikler birbirine değiyor: adet ya da çap fazla.");
                sonuc += ", Ø" + S(daire) + " çember üzerinde " + adet + " adet Ø" + S(delik) + " delik";
            }
            return sonuc;
        }

        private static void FlansCiz(SketchManager sm, Dictionary<string, double> o)
        {
            double dis = o["dis"] / 1000, ic = Al(o, "ic", 0) / 1000, delik = Al(o, "delik", 0) / 1000, daire = Al(o, "daire", 0) / 1000;
            // adet defaults to 0, but FlansDenetle has already required it whenever delik is
            // given.
            int adet = (int)Al(o, "adet", 0);
            sm.CreateCircleByRadius(0, 0, 0, dis / 2);
            if (ic > 0) sm.CreateCircleByRadius(0, 0, 0, ic / 2);
            if (delik > 0)
                for (int i = 0; i < adet; i++)
                {
                    // The first hole sits at 90°, the top of the disc, and the rest follow in
                    // equal steps of 360°/adet counter-clockwise around the pitch circle.
                    double aci = Math.PI / 2 + 2 * Math.PI * i / adet;
                    sm.CreateCircleByRadius(daire / 2 * Math.Cos(aci), daire / 2 * Math.Sin(aci), 0, delik / 2);
                }
        }

        // ---------- Burç / boru parçası ----------

        private static string BurcDenetle(Dictionary<string, double> o)
        {
            double dis = Gerekli(o, "dis"), ic = Gerekli(o, "ic"), boy = Gerekli(o, "boy");
            // The summary shows the wall thickness as half the diameter difference: Ø40 / Ø30
            // gives 5.
            if (ic >= dis) throw new Exception("İç çap dış çaptan küçük olmalı.");
            return "Burç Ø" + S(dis) + " / Ø" + S(ic) + " x " + S(boy) + " mm (et kalınlığı " + S((dis - ic) / 2) + ")";
        }

        private static void BurcCiz(SketchManager sm, Dictionary<string, double> o)
        {
            // Two concentric circles; extruding them leaves the ring between them, with the inner
            // circle as the bore.
            sm.CreateCircleByRadius(0, 0, 0, o["dis"] / 2000.0);
            sm.CreateCircleByRadius(0, 0, 0, o["ic"] / 2000.0);
        }

        // ==================================================================
        // DÖNDÜRÜLMÜŞ KATI (mil)
        // ==================================================================
        // Mil profili X ekseni boyunca, eksenin üst tarafına yarım kesit olarak çizilir; X ekseni
        // üzerine bir eksen çizgisi konur ve Döndür profili bu eksen etrafında tam tur döndürür.
        // Merkez delik varsa profil eksenden delik yarıçapı kadar yukarıda başlar.

        /// <summary>Mil kademelerini (çap, boy) sırayla döner; 2. ve 3. kademe isteğe bağlıdır.</summary>
        private static List<double[]> MilKademeleri(Dictionary<string, double> o)
        {
            // Returns steps in mm as {diameter, length} pairs in drawing order; step 1 is
            // required.
            List<double[]> kademeler = new List<double[]>();
            kademeler.Add(new double[] { Gerekli(o, "cap1"), Gerekli(o, "boy1") });
            for (int i = 2; i <= 3; i++)
            {
                double cap = Al(o, "cap" + i, 0), boy = Al(o, "boy" + i, 0);
                // A step with both values missing or zero is skipped; giving one value without the
                // other is an error.
                if (cap <= 0 && boy <= 0) continue;
                if (cap <= 0 || boy <= 0) throw new Exception(i + ". kademe için hem çap hem boy verilmeli.");
                // Step 3 is accepted only after step 2, so the steps never leave a gap.
                if (i == 3 && kademeler.Count == 1) throw new Exception("3. kademe için önce 2. kademe verilmeli.");
                kademeler.Add(new double[] { cap, boy });
            }
            return kademeler;
        }

        private static string MilDenetle(Dictionary<string, double> o)
        {
            List<double[]> kademeler = MilKademeleri(o);
            double toplamBoy = 0; List<string> liste = new List<string>(); double enKucuk = double.MaxValue;
            // Collects the total length, the text list and the smallest diameter. The bore is
            // checked against the smallest diameter because it runs the full length.
            foreach (double[] k in kademeler) { toplamBoy += k[1]; liste.Add("Ø" + S(k[0]) + " x " + S(k[1])); enKucuk = Math.Min(enKucuk, k[0]); }
            string sonuc = "Mil " + string.Join(" + ", liste.ToArray()) + " mm, toplam boy " + S(toplamBoy) + " mm";
            double delik = Al(o, "delik", 0), pah = Al(o, "pah", 0);
            if (delik > 0)
            {
                if (delik >= enKucuk) throw new Exception("Merkez delik en küçük çaptan küçük olmalı.");
                sonuc += ", boydan boya Ø" + S(delik) + " merkez delik";
            }
            if (pah > 0)
            {
                // The chamfer is cut at both shaft ends. It must fit within the wall of the first
                // and last step, (diameter − bore)/2, and be shorter than both end step lengths.
                double ustCap = kademeler[0][0], altCap = kademeler[kademeler.Count - 1][0];
                if (pah >= (Math.Min(ustCap, altCap) - delik) / 2) throw new Exception("Uç pahı fazla büyük.");
                if (pah >= Math.Min(kademeler[0][1], kademeler[kademeler.Count - 1][1])) throw new Exception("Uç pahı kademe boyundan kısa olmalı.");
                sonuc += ", uçlarda " + S(pah) + " x 45° pah";
            }
            double kg = Al(o, "kamagen", 0), kd = Al(o, "kamader", 0), kb = Al(o, "kamaboy", 0);
            // Keyway fields go together: giving any one of width, depth or length requires all
            // three.
            if (kg > 0 || kd > 0 || kb > 0)
            {
                if (kg <= 0 || kd <= 0 || kb <= 0) throw new Exception("Kama kanalı için genişlik, derinlik ve boy birlikte verilmeli.");
                if (kg >= kademeler[0][0]) throw new Exception("Kama kanalı genişliği 1. çaptan küçük olmalı.");
                // The keyway depth must stay inside the first step's wall between the outside and
                // the bore; the width must be below the first diameter and the length within the
                // first step.
                if (kd >= (kademeler[0][0] - delik) / 2) throw new Exception("Kama kanalı derinliği fazla büyük.");
                if (kb > kademeler[0][1]) throw new Exception("Kama kanalı boyu 1. kademenin boyunu geçemez.");
                sonuc += ", 1. kademede " + S(kg) + " x " + S(kd) + " x " + S(kb) + " mm kama kanalı";
            }
            return sonuc;
        }

        // ---------- Mil: kama kanalı (mil parçasının üzerine açılır) ----------

        /// <summary>
        /// 1. kademenin üst kenarına, milin ucundan kama boyu kadar uzanan dikdörtgen kesitle kama
        /// kanalı açar; kesim çizim düzleminin iki yanına toplam kanal genişliği kadar uzanır.
        /// </summary>
        private static void MilSonra(ISldWorks sw, ModelDoc2 model, Dictionary<string, double> o)
        {
            double kg = Al(o, "kamagen", 0) / 1000, kd = Al(o, "kamader", 0) / 1000, kb = Al(o, "kamaboy", 0) / 1000;
            // A keyway exists only when a width is given; MilDenetle has already made sure the
            // depth and length come with it.
            if (kg <= 0) return;

            // Radius of the first step in metres; the first step starts at X = 0.
            double yari1 = o["cap1"] / 2000.0;
            SketchManager sm = model.SketchManager;

            model.ClearSelection2(true);
            // Sketches again on the same first plane as the revolve profile, which contains the
            // shaft axis.
            IlkDuzlem(model).Select2(false, 0);
            sm.InsertSketch(true);
            sm.AddToDB = true;
            try
            {
                // Draws a rectangle from the shaft end at X = 0 to X = kamaboy, reaching from
                // kamader below the surface to 1 mm above it so the cut opens fully at the
                // surface.
                sm.CreateCornerRectangle(0, yari1 - kd, 0, kb, yari1 + 0.001, 0);
            }
            finally { sm.AddToDB = false; }

            // A mid-plane cut with total depth kg spreads kg/2 to each side of the sketch plane,
            // which gives the keyway its width.
            Feature kesim = Kes(model, (int)swEndConditions_e.swEndCondMidPlane, kg);
            if (kesim == null) throw new Exception("Kama kanalı açılamadı.");
        }

        /// <summary>
        /// Etkin çizimle kesim yapar: önce normal yönde, olmazsa ters yönde dener; oluşan özelliği
        /// ya da null döner.
        /// </summary>
        private static Feature Kes(ModelDoc2 model, int kosul, double derinlik)
        {
            // Tries the cut in the given direction first, then flipped, and returns the first
            // feature SolidWorks creates.
            foreach (bool ters in new bool[] { false, true })
            {
                Feature kes = model.FeatureManager.FeatureCut4(true, ters, false, kosul, 0, derinlik, 0,
                    false, false, false, false,
                    0, 0,
                    false, false, false, false,
                    false,
                    true, true, true, true,
                    false,
                    0, 0,
                    false, false);
                if (kes != null) return kes;
            }
            return null;
        }

        private static void MilCiz(SketchManager sm, Dictionary<string, double> o)
        {
            List<double[]> kademeler = MilKademeleri(o);
            // delik here is already the bore radius in metres (mm / 2000), and pah is the chamfer
            // in metres.
            double delik = Al(o, "delik", 0) / 2000.0, pah = Al(o, "pah", 0) / 1000;

            // Profil X=0'da delik yarıçapından başlar, kademeleri sırayla dış çaplarında izler,
            // son uçta yine delik yarıçapına iner; çokgen kapatılır.
            List<double[]> n = new List<double[]>();
            // Example with cap1 40, boy1 50, cap2 30, boy2 30, delik 10, pah 2 (mm): the points
            // are (0,5), (0,18), (2,20), (50,20), (50,15), (78,15), (80,13), (80,5), closed back
            // to (0,5).
            double x = 0;
            n.Add(new double[] { 0, delik });
            for (int i = 0; i < kademeler.Count; i++)
            {
                double yari = kademeler[i][0] / 2000.0, yeniX = x + kademeler[i][1] / 1000.0;
                // For the first step, a chamfer replaces the outer corner at X = 0 with two points
                // at 45°; without one, the step starts at its full radius.
                if (i == 0 && pah > 0) { n.Add(new double[] { 0, yari - pah }); n.Add(new double[] { pah, yari }); }
                else n.Add(new double[] { x, yari });
                // The last step gets the same chamfer treatment at the far end. Between steps, the
                // vertical shoulder comes from the next step's first point at the same X.
                if (i == kademeler.Count - 1 && pah > 0) { n.Add(new double[] { yeniX - pah, yari }); n.Add(new double[] { yeniX, yari - pah }); }
                else n.Add(new double[] { yeniX, yari });
                x = yeniX;
            }
            n.Add(new double[] { x, delik });
            Cokgen(sm, n, true);
            // The centerline on the X axis runs 5 mm past both ends and is the revolve axis for
            // Katila; with no bore, the profile's bottom edge lies on it.
            sm.CreateCenterLine(-0.005, 0, 0, x + 0.005, 0, 0);
        }

        // ==================================================================
        // SAC
        // ==================================================================

        private static string SacOrtak(Dictionary<string, double> o, double enKisaKenar, bool genislikVar)
        {
            // genislik is only checked for presence here; the callers and Katila use its value.
            double kal = Gerekli(o, "kalinlik"); if (genislikVar) Gerekli(o, "genislik");
            // Uses the same defaults as Katila: the radius equals the thickness, and the K factor
            // is 0.5.
            double r = Al(o, "radyus", kal), kf = Al(o, "kfaktor", VarsayilanKFaktor);
            if (r <= 0) throw new Exception("Büküm iç radyusu sıfırdan büyük olmalı.");
            if (kf <= 0 || kf >= 1) throw new Exception("K faktörü 0 ile 1 arasında olmalı (çoğunlukla 0,3 - 0,5).");
            // Each leg must be longer than the thickness plus the inner radius to leave a straight
            // part after the bend; with kal 2 and the default radius, legs over 4 mm pass.
            if (enKisaKenar <= kal + r) throw new Exception("Kenarlar büküm için fazla kısa: her kenar kalınlık + radyustan (" + S(kal + r) + " mm) uzun olmalı.");
            // Returns only the shared suffix; each sheet check puts its own shape text in front of
            // it.
            return (genislikVar ? ", genişlik " + S(o["genislik"]) : "") + ", kalınlık " + S(kal) + ", iç radyus " + S(r) + " mm, K faktörü " + S(kf);
        }

        private static string SacDelikDenetle(Dictionary<string, double> o, double enKisaKenar)
        {
            double delik = Al(o, "delik", 0);
            // Edge holes are optional; without a diameter, no count is read.
            if (delik <= 0) return "";
            int n = Tam(o, "deliksayisi");
            double kal = o["kalinlik"], r = Al(o, "radyus", o["kalinlik"]);
            // Straight length of the shortest leg after the bend zone; the hole diameter must be
            // smaller than this.
            double duz = enKisaKenar - kal - r;
            if (delik >= duz) throw new Exception("Delik kenarın düz kısmına sığmıyor (düz kısım " + S(duz) + " mm).");
            // genislik / count is the space each hole gets across the width: for 100 mm and 3
            // holes that is 33.3 mm, so the diameter must be below it.
            if (o["genislik"] / n <= delik) throw new Exception("Delikler genişliğe sığmıyor: adet ya da çap fazla.");
            return ", her kenarda " + n + " adet Ø" + S(delik) + " delik";
        }

        private static string LSacDenetle(Dictionary<string, double> o)
        {
            double a = Gerekli(o, "a"), b = Gerekli(o, "b");
            // Both legs are measured from outside, so the shorter one limits the bends and the
            // holes.
            return "L sac " + S(a) + " x " + S(b) + " (dıştan)" + SacOrtak(o, Math.Min(a, b), true) + SacDelikDenetle(o, Math.Min(a, b));
        }

        /// <summary>
        /// Delik istenmişse iki kenarın dış yüzeyine, her birinin düz kısmının ortasına delik sırası açar.
        /// </summary>
        private static void LSacSonra(ISldWorks sw, ModelDoc2 model, Dictionary<string, double> o)
        {
            if (Al(o, "delik", 0) <= 0) return;
            // Each leg's hole row is centred on its straight part, between kalinlik + radyus and
            // the leg end; for a 50 mm leg with kal 2 and r 2, that is 27 mm from the corner.
            double a = o["a"] / 1000, b = o["b"] / 1000, kal = o["kalinlik"] / 1000, r = Al(o, "radyus", o["kalinlik"]) / 1000;
            // Leg A lies along X at y = 0 with its outer face pointing −Y; leg B lies along Y at x
            // = 0 with its outer face pointing −X, matching LSacCiz.
            SacDelik(sw, model, o, new double[] { (kal + r + a) / 2, 0 }, new double[] { 0, -1, 0 });
            SacDelik(sw, model, o, new double[] { 0, (kal + r + b) / 2 }, new double[] { -1, 0, 0 });
        }

        /// <summary>
        /// Verilen normale bakan ve xy noktasından geçen en büyük düz yüzeyi bulur; üzerine, genişlik
        /// boyunca eşit aralıklı delik dairelerini çizip keser.
        /// </summary>
        private static void SacDelik(ISldWorks sw, ModelDoc2 model, Dictionary<string, double> o, double[] xy, double[] n)
        {
            // Hole diameter and thickness in metres; the hole count has already been checked to be
            // a whole number.
            double cap = o["delik"] / 1000, kal = o["kalinlik"] / 1000; int adet = (int)o["deliksayisi"];

            // Uses the first solid body of the part, which after the base flange is the whole
            // sheet.
            Body2 govde = (Body2)((object[])((PartDoc)model).GetBodies2((int)swBodyType_e.swSolidBody, true))[0];
            double[] box = (double[])govde.GetBodyBox();

            // The body's Z extent runs along the sketch normal, the direction in which the flange
            // was extended by the width.
            double zmin = box[2], zmax = box[5]; Face2 yuzey = null; double alan = 0;
            foreach (Face2 f in (object[])govde.GetFaces())
            {
                // Candidate faces are planar, have a normal within about 2.6° of n (dot product of
                // at least 0.999), and have a box centre within 1e-6 m of the point xy along n, so
                // they lie on the wanted outer plane. Among these, the largest area wins.
                if (((Surface)f.GetSurface()).IsPlane())
                {
                    double[] nrm = (double[])f.Normal;
                    if (nrm[0] * n[0] + nrm[1] * n[1] + nrm[2] * n[2] >= 0.999)
                    {
                        double[] fbox = (double[])f.GetBox();
                        double uzaklik = ((fbox[0] + fbox[3]) / 2 - xy[0]) * n[0] + ((fbox[1] + fbox[4]) / 2 - xy[1]) * n[1];
                        if (Math.Abs(uzaklik) <= 0.000001)
                        {
                            double a = f.GetArea();
                            if (a > alan) { alan = a; yuzey = f; }
                        }
                    }
                }
            }
            if (yuzey == null) throw new Exception("Delik açılacak yüzey bulunamadı.");

            SketchManager sm = model.SketchManager;
            model.ClearSelection2(true);
            // Selecting the face and then inserting a sketch makes that face the sketch plane.
            if (!((Entity)yuzey).Select4(false, null)) throw new Exception("Delik yüzeyi seçilemedi.");
            sm.InsertSketch(true);
            Sketch akt = (Sketch)model.GetActiveSketch2();
            // The face has its own sketch axes, so the active sketch's model-to-sketch transform
            // is used to map each 3D point on the face into sketch coordinates.
            MathTransform donusum = akt.ModelToSketchTransform;
            MathUtility math = (MathUtility)sw.GetMathUtility();
            sm.AddToDB = true;
            try
            {
                for (int i = 0; i < adet; i++)
                {
                    // The holes are spread evenly along the body's Z extent, which is the sheet
                    // width: zmin/zmax hold box[2]/box[5]. For example, adet = 2 puts holes at
                    // 25 % and 75 % of the width.
                    double z = zmin + (zmax - zmin) * (i + 0.5) / adet;
                    MathPoint mp = (MathPoint)math.CreatePoint(new double[] { xy[0], xy[1], z });
                    // Only X and Y of the transformed point are used as the circle centre in the
                    // face sketch.
                    double[] xyz = (double[])((MathPoint)mp.MultiplyTransform(donusum)).ArrayData;
                    sm.CreateCircleByRadius(xyz[0], xyz[1], 0, cap / 2);
                }
            }
            finally { sm.AddToDB = false; }

            // A cut depth of 1.5 thicknesses goes past the sheet, and Kes retries in the opposite
            // direction if the first try gives no feature.
            if (Kes(model, (int)swEndConditions_e.swEndCondBlind, kal * 1.5) == null)
                throw new Exception("Kenar delikleri açılamadı.");
            model.ClearSelection2(true);
        }

        private static void LSacCiz(SketchManager sm, Dictionary<string, double> o)
        {
            double a = o["a"] / 1000, b = o["b"] / 1000;
            // Open two-line profile with the corner at the origin: leg B runs down the Y axis and
            // leg A along X; Katila thickens and widens it.
            sm.CreateLine(0, b, 0, 0, 0, 0);
            sm.CreateLine(0, 0, 0, a, 0, 0);
        }

        private static string USacDenetle(Dictionary<string, double> o)
        {
            // b is optional; leaving it out or giving 0 makes both sides equal to a.
            double taban = Gerekli(o, "taban"), a = Gerekli(o, "a"), b = Al(o, "b", a); if (b <= 0) b = a;
            double kal = Gerekli(o, "kalinlik"), r = Al(o, "radyus", kal);
            string s = SacOrtak(o, Math.Min(a, b), true);
            // The base holds two bends, so it must exceed 2·(kalinlik + radyus): 8 mm for kal 2
            // with the default radius.
            if (taban <= 2 * (kal + r)) throw new Exception("Taban iki büküm için fazla dar: 2 x (kalınlık + radyus) = " + S(2 * (kal + r)) + " mm'den geniş olmalı.");
            return "U sac taban " + S(taban) + ", kenarlar " + S(a) + " / " + S(b) + " (dıştan)" + s + SacDelikDenetle(o, Math.Min(a, b));
        }

        /// <summary>Delik istenmişse iki yan kenarın dış yüzeyine delik sırası açar.</summary>
        private static void USacSonra(ISldWorks sw, ModelDoc2 model, Dictionary<string, double> o)
        {
            if (Al(o, "delik", 0) <= 0) return;
            // Uses the same b fallback as USacDenetle and USacCiz, so all three agree on the right
            // side height.
            double t = o["taban"] / 1000, a = o["a"] / 1000, b = Al(o, "b", o["a"]) / 1000; if (b <= 0) b = a;
            double kal = o["kalinlik"] / 1000, r = Al(o, "radyus", o["kalinlik"]) / 1000;
            // The left side lies along x = 0 with its outer face to −X, and the right side along x
            // = taban with its outer face to +X; each row is centred on that side's straight part.
            SacDelik(sw, model, o, new double[] { 0, (kal + r + a) / 2 }, new double[] { -1, 0, 0 });
            SacDelik(sw, model, o, new double[] { t, (kal + r + b) / 2 }, new double[] { 1, 0, 0 });
        }

        private static string ZSacDenetle(Dictionary<string, double> o)
        {
            double a = Gerekli(o, "a"), h = Gerekli(o, "h"), b = Gerekli(o, "b"), kal = Gerekli(o, "kalinlik"), r = Al(o, "radyus", kal);
            string s = SacOrtak(o, Math.Min(a, b), true);
            // The Z height must hold two bends, like the U base.
            if (h <= 2 * (kal + r)) throw new Exception("Yükseklik iki büküm için fazla az: 2 x (kalınlık + radyus) = " + S(2 * (kal + r)) + " mm'den büyük olmalı.");
            return "Z sac alt kenar " + S(a) + ", yükseklik " + S(h) + " (dıştan), üst kenar " + S(b) + s;
        }

        private static string SapkaDenetle(Dictionary<string, double> o)
        {
            double f = Gerekli(o, "f"), w = Gerekli(o, "w"), h = Gerekli(o, "h"), kal = Gerekli(o, "kalinlik"), r = Al(o, "radyus", kal);
            // The flange leg's outer length is f + kalinlik, and that is what is checked as the
            // shortest leg.
            string s = SacOrtak(o, f + kal, true);
            if (w <= 2 * (kal + r)) throw new Exception("Üst genişlik iki büküm için fazla dar.");
            if (h <= 2 * (kal + r)) throw new Exception("Yükseklik iki büküm için fazla az.");
            return "Şapka profil, flanş " + S(f) + ", üst genişlik " + S(w) + ", yükseklik " + S(h) + " (dıştan), toplam en " + S(2 * f + w) + s;
        }

        private static void USacCiz(SketchManager sm, Dictionary<string, double> o)
        {
            double t = o["taban"] / 1000, a = o["a"] / 1000, b = Al(o, "b", o["a"]) / 1000; if (b <= 0) b = a;
            // Three-line open U: the left side runs down, the base along X and the right side up,
            // with corners at (0,0) and (taban,0).
            sm.CreateLine(0, a, 0, 0, 0, 0);
            sm.CreateLine(0, 0, 0, t, 0, 0);
            sm.CreateLine(t, 0, 0, t, b, 0);
        }

        private static void ZSacCiz(SketchManager sm, Dictionary<string, double> o)
        {
            double a = o["a"] / 1000, h = o["h"] / 1000, b = o["b"] / 1000, kal = o["kalinlik"] / 1000;
            // Open polyline: the bottom flange, a rise to h − kalinlik, then the top flange to the
            // right by b. Example with a 30, h 40, b 20, kal 2: (0,0), (30,0), (30,38), (50,38).
            Cokgen(sm, Noktalar(0, 0, a, 0, a, h - kal, a + b, h - kal), false);
        }

        private static void SapkaCiz(SketchManager sm, Dictionary<string, double> o)
        {
            double f = o["f"] / 1000, w = o["w"] / 1000, h = o["h"] / 1000, kal = o["kalinlik"] / 1000;
            // Open hat profile of six points. Example with f 20, w 40, h 30, kal 2: X at 0, 22,
            // 22, 58, 58, 80 and the top at 28; the total width is 2f + w = 80.
            Cokgen(sm, Noktalar(0, 0, f + kal, 0, f + kal, h - kal, f + w - kal, h - kal, f + w - kal, 0, 2 * f + w, 0), false);
        }

        // ==================================================================
        // YARDIMCILAR
        // ==================================================================

        /// <summary>Ortak dikdörtgen; r sıfırdan büyükse köşeler yuvarlatılır.</summary>
        private static void Dikdortgen(SketchManager sm, double x1, double y1, double x2, double y2, double r)
        {
            // Each arc runs counter-clockwise (direction 1) from the end of one straight side to
            // the start of the next, so the outline stays closed.
            short yon = 1;
            if (r <= 0)
            {
                // With no radius, a plain corner rectangle replaces the eight entities.
                sm.CreateCornerRectangle(x1, y1, 0, x2, y2, 0);
                return;
            }
            sm.CreateLine(x1 + r, y1, 0, x2 - r, y1, 0);
            sm.CreateArc(x2 - r, y1 + r, 0, x2 - r, y1, 0, x2, y1 + r, 0, yon);
            sm.CreateLine(x2, y1 + r, 0, x2, y2 - r, 0);
            sm.CreateArc(x2 - r, y2 - r, 0, x2, y2 - r, 0, x2 - r, y2, 0, yon);
            sm.CreateLine(x2 - r, y2, 0, x1 + r, y2, 0);
            sm.CreateArc(x1 + r, y2 - r, 0, x1 + r, y2, 0, x1, y2 - r, 0, yon);
            sm.CreateLine(x1, y2 - r, 0, x1, y1 + r, 0);
            sm.CreateArc(x1 + r, y1 + r, 0, x1, y1 + r, 0, x1 + r, y1, 0, yon);
        }

        /// <summary>Noktaları sırayla çizgiyle birleştirir; kapalıysa ilkine döner.</summary>
        private static void Cokgen(SketchManager sm, List<double[]> pts, bool kapali)
        {
            int n = pts.Count;
            // A closed outline draws n lines, including the one from the last point back to the
            // first; an open one draws n − 1.
            for (int i = 0; i < (kapali ? n : n - 1); i++)
            {
                double[] a = pts[i], b = pts[(i + 1) % n];
                // Points closer than 1e-9 m count as equal, and their zero-length line is skipped;
                // for example, two shaft steps of equal diameter put two points at the same place.
                if (Math.Abs(a[0] - b[0]) < 1e-9 && Math.Abs(a[1] - b[1]) < 1e-9) continue;
                sm.CreateLine(a[0], a[1], 0, b[0], b[1], 0);
            }
        }

        private static double Sayi(string ad, string s)
        {
            double d;
            // Turns a decimal comma into a point before parsing with the invariant culture, so
            // "2,5" reads as 2.5. Negative values are refused, but zero is allowed.
            if (!double.TryParse(s.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out d) || d < 0)
                throw new Exception(ad + " için geçerli bir sayı verilmeli: " + s);
            return d;
        }

        private static double Gerekli(Dictionary<string, double> o, string k)
        {
            double d;
            // A missing value and a zero both fail, and the message uses the field's label from
            // Etiket.
            if (!o.TryGetValue(k, out d) || d <= 0)
                throw new Exception("\"" + Etiket(k) + "\" ölçüsü verilmeli ve sıfırdan büyük olmalı.");
            return d;
        }

        private static int Tam(Dictionary<string, double> o, string k)
        {
            double d = Gerekli(o, k);
            // Fractions such as 2.5 are refused; any value that reaches the cast is already a
            // positive whole number.
            if (d != Math.Floor(d)) throw new Exception("\"" + Etiket(k) + "\" tam sayı olmalı.");
            return (int)d;
        }

        private static string Etiket(string kod)
        {
            // Searches the labels of all shapes, so the first shape that defines a code supplies
            // its label; an unknown code is shown as it is.
            foreach (Sekil s in Sekiller) foreach (Alan al in s.Alanlar) if (al.Kod == kod) return al.Etiket;
            return kod;
        }

        private static double Al(Dictionary<string, double> o, string k, double d)
        {
            // A given 0 is returned as 0, not as the default; callers that want a fallback for 0
            // check for it themselves.
            double v; return o.TryGetValue(k, out v) ? v : d;
        }

        private static string S(double v)
        {
            // Shows at most three decimals, drops trailing zeros and uses the Turkish decimal
            // comma: 2.5 becomes "2,5".
            return v.ToString("0.###", System.Globalization.CultureInfo.GetCultureInfo("tr-TR"));
        }

        private static Feature IlkDuzlem(ModelDoc2 model)
        {
            // Walks the feature tree from the first feature and returns the first one whose type
            // name is RefPlane.
            Feature f = (Feature)model.FirstFeature();
            while (f != null)
            {
                if (f.GetTypeName2() == "RefPlane") return f;
                f = (Feature)f.GetNextFeature();
            }
            throw new Exception("Şablonda referans düzlemi bulunamadı.");
        }

        private static string Olc(ModelDoc2 model)
        {
            // Measures only the first solid body.
            object[] govdeler = ((PartDoc)model).GetBodies2((int)swBodyType_e.swSolidBody, true) as object[];
            if (govdeler == null || govdeler.Length == 0) return "Katı gövde yok!";
            Body2 body = (Body2)govdeler[0];
            double[] box = (double[])body.GetBodyBox();
            double[] mp = (double[])body.GetMassProperties(1);
            // The box extents are in metres and shown in mm; entry 3 of the mass properties array
            // is the volume in m³, multiplied by 1e9 to give mm³.
            return "Ölçülen: " + S((box[3] - box[0]) * 1000) + " x " + S((box[4] - box[1]) * 1000) + " x " + S((box[5] - box[2]) * 1000) +
                   " mm, hacim " + (mp[3] * 1e9).ToString("0.#", CultureInfo.GetCultureInfo("tr-TR")) + " mm³, " + body.GetFaceCount() + " yüzey";
        }

        private static void Goruntu(ModelDoc2 model, string png)
        {
            // Writes a temporary BMP with a unique name in the temp folder, converts it to the
            // requested PNG, and always deletes it, ignoring any delete error.
            string bmp = Path.Combine(Path.GetTempPath(), "dalsario_" + Guid.NewGuid().ToString("N") + ".bmp");
            try
            {
                // The width is fixed at 1000 pixels and the height follows the view frame's aspect
                // ratio; a 1200 x 800 frame, for example, gives 667. Without a usable view, the
                // height is 750.
                int en = 1000, boy = 750;
                ModelView view = model.ActiveView as ModelView;
                if (view != null && view.FrameWidth > 0 && view.FrameHeight > 0)
                    boy = (int)Math.Round(en * (double)view.FrameHeight / view.FrameWidth);
                model.GraphicsRedraw2();
                if (model.SaveBMP(bmp, en, boy))
                    using (System.Drawing.Bitmap b = new System.Drawing.Bitmap(bmp)) b.Save(png, System.Drawing.Imaging.ImageFormat.Png);
            }
            finally
            {
                try { File.Delete(bmp); } catch { }
            }
        }

        private static ISldWorks Connect()
        {
            // First tries to attach to a running SolidWorks. If that fails with a COMException, it
            // falls through to start a new instance from its ProgID and makes it visible.
            try { return (ISldWorks)Marshal.GetActiveObject("SldWorks.Application"); }
            catch (COMException) { }
            catch (NotImplementedException) { return new SldWorks(); }
            Type t = Type.GetTypeFromProgID("SldWorks.Application");
            if (t == null) throw new Exception("SolidWorks bu bilgisayarda kurulu görünmüyor.");
            Log("SolidWorks başlatılıyor...");
            ISldWorks sw = (ISldWorks)Activator.CreateInstance(t);
            sw.Visible = true;
            return sw;
        }

        /// <summary>
        /// Field definitions shared by all four sheet shapes; their labels state the defaults that
        /// SacOrtak and Katila apply.
        /// </summary>
        private static readonly Alan AlanKFaktor = new Alan("kfaktor", "K faktörü (boş = 0,5)");
        private static readonly Alan AlanRadyus = new Alan("radyus", "Büküm iç radyusu (boş = kalınlık)");

        /// <summary>
        /// The shape table. Its order sets the order of the "liste" output, Calistir finds entries
        /// by Kod, and Etiket reads labels from it. Each entry names its solid type, the field used
        /// as the extrusion or flange depth, and its check, drawing and optional follow-up methods.
        /// </summary>
        public static readonly Sekil[] Sekiller = new Sekil[]
        {
            // ---- Ekstrüde: düz parçalar ----
            new Sekil { Kod = "plaka", Ad = "Dikdörtgen plaka", Tur = Katilama.Ekstrude, DerinlikAlani = "kalinlik", Alanlar = new Alan[] {
                new Alan("en","En (mm)"), new Alan("boy","Boy (mm)"), new Alan("kalinlik","Kalınlık (mm)"),
                new Alan("radyus","Köşe radyusu (isteğe bağlı)"), new Alan("delik","Köşe deliği çapı (isteğe bağlı)"),
                new Alan("kenar","Deliğin kenara uzaklığı"), new Alan("ortadelik","Orta delik çapı (isteğe bağlı)") },
                Denetle = PlakaDenetle, Ciz = PlakaCiz },

            new Sekil { Kod = "lplaka", Ad = "L plaka (köşe plakası)", Tur = Katilama.Ekstrude, DerinlikAlani = "kalinlik", Alanlar = new Alan[] {
                new Alan("a","Yatay kol boyu A (mm)"), new Alan("b","Dikey kol boyu B (mm)"),
                new Alan("kol","Kol genişliği"), new Alan("kalinlik","Kalınlık (mm)") },
                Denetle = LPlakaDenetle, Ciz = LPlakaCiz },

            new Sekil { Kod = "baglanti", Ad = "Bağlantı laması (iki delikli, yuvarlak uçlu)", Tur = Katilama.Ekstrude, DerinlikAlani = "kalinlik", Alanlar = new Alan[] {
                new Alan("merkez","Delik merkezleri arası (mm)"), new Alan("genislik","Genişlik (mm)"),
                new Alan("kalinlik","Kalınlık (mm)"), new Alan("delik","Delik çapı") },
                Denetle = BaglantiDenetle, Ciz = BaglantiCiz },

            new Sekil { Kod = "altigen", Ad = "Altıgen parça", Tur = Katilama.Ekstrude, DerinlikAlani = "boy", Alanlar = new Alan[] {
                new Alan("aa","Anahtar ağzı (mm)"), new Alan("boy","Boy / kalınlık (mm)"),
                new Alan("delik","Merkez delik çapı (isteğe bağlı)") },
                Denetle = AltigenDenetle, Ciz = AltigenCiz },

            new Sekil { Kod = "kosebent", Ad = "Köşebent kesimi", Tur = Katilama.Ekstrude, DerinlikAlani = "boy", Alanlar = new Alan[] {
                new Alan("a","Kol A (mm)"), new Alan("b","Kol B (mm)"), new Alan("et","Et kalınlığı"), new Alan("boy","Kesim boyu (mm)") },
                Denetle = KosebentDenetle, Ciz = KosebentCiz },

            new Sekil { Kod = "kutuprofil", Ad = "Kutu profil kesimi", Tur = Katilama.Ekstrude, DerinlikAlani = "boy", Alanlar = new Alan[] {
                new Alan("en","En (mm)"), new Alan("yukseklik","Yükseklik (mm)"), new Alan("et","Et kalınlığı"), new Alan("boy","Kesim boyu (mm)"),
                new Alan("radyus","Dış köşe radyusu (isteğe bağlı)") },
                Denetle = KutuProfilDenetle, Ciz = KutuProfilCiz },

            new Sekil { Kod = "uprofil", Ad = "U profil kesimi", Tur = Katilama.Ekstrude, DerinlikAlani = "boy", Alanlar = new Alan[] {
                new Alan("en","Taban eni (mm)"), new Alan("yukseklik","Yükseklik (mm)"), new Alan("et","Et kalınlığı"), new Alan("boy","Kesim boyu (mm)") },
                Denetle = UProfilDenetle, Ciz = UProfilCiz },

            new Sekil { Kod = "delikli", Ad = "Delikli plaka (sıra sıra delik)", Tur = Katilama.Ekstrude, DerinlikAlani = "kalinlik", Alanlar = new Alan[] {
                new Alan("en","En (mm)"), new Alan("boy","Boy (mm)"), new Alan("kalinlik","Kalınlık (mm)"), new Alan("delik","Delik çapı"),
                new Alan("xadet","En boyunca delik adedi"), new Alan("yadet","Boy boyunca delik adedi"), new Alan("kenar","İlk deliğin kenara uzaklığı") },
                Denetle = DelikliDenetle, Ciz = DelikliCiz },

            new Sekil { Kod = "cerceve", Ad = "Çerçeve (içi boş plaka)", Tur = Katilama.Ekstrude, DerinlikAlani = "kalinlik", Alanlar = new Alan[] {
                new Alan("en","Dış en (mm)"), new Alan("boy","Dış boy (mm)"), new Alan("kalinlik","Kalınlık (mm)"), new Alan("genislik","Çerçeve kenar genişliği") },
                Denetle = CerceveDenetle, Ciz = CerceveCiz },

            new Sekil { Kod = "kanalli", Ad = "Kanallı lama (ayar kanalı)", Tur = Katilama.Ekstrude, DerinlikAlani = "kalinlik", Alanlar = new Alan[] {
                new Alan("en","En (mm)"), new Alan("boy","Boy (mm)"), new Alan("kalinlik","Kalınlık (mm)"),
                new Alan("kanal","Kanal genişliği"), new Alan("kanalboy","Kanal boyu (uçtan uca)") },
                Denetle = KanalliDenetle, Ciz = KanalliCiz },

            new Sekil { Kod = "ucgen", Ad = "Üçgen takviye (dik üçgen)", Tur = Katilama.Ekstrude, DerinlikAlani = "kalinlik", Alanlar = new Alan[] {
                new Alan("a","Yatay kenar A (mm)"), new Alan("b","Dikey kenar B (mm)"), new Alan("kalinlik","Kalınlık (mm)"),
                new Alan("pah","Dik köşe kesimi (isteğe bağlı)") },
                Denetle = UcgenDenetle, Ciz = UcgenCiz },

            new Sekil { Kod = "flans", Ad = "Flanş / disk", Tur = Katilama.Ekstrude, DerinlikAlani = "kalinlik", Alanlar = new Alan[] {
                new Alan("dis","Dış çap (mm)"), new Alan("ic","İç çap (0 = dolu disk)"), new Alan("kalinlik","Kalınlık (mm)"),
                new Alan("delik","Delik çapı (isteğe bağlı)"), new Alan("adet","Delik adedi"), new Alan("daire","Delik çemberi çapı") },
                Denetle = FlansDenetle, Ciz = FlansCiz },

            new Sekil { Kod = "burc", Ad = "Burç / boru parçası", Tur = Katilama.Ekstrude, DerinlikAlani = "boy", Alanlar = new Alan[] {
                new Alan("dis","Dış çap (mm)"), new Alan("ic","İç çap (mm)"), new Alan("boy","Boy (mm)") },
                Denetle = BurcDenetle, Ciz = BurcCiz },

            // ---- Döndürülmüş ----
            new Sekil { Kod = "mil", Ad = "Mil (3 kademeye kadar)", Tur = Katilama.Dondur, Alanlar = new Alan[] {
                new Alan("cap1","1. çap (mm)"), new Alan("boy1","1. boy (mm)"),
                new Alan("cap2","2. çap (isteğe bağlı)"), new Alan("boy2","2. boy"),
                new Alan("cap3","3. çap (isteğe bağlı)"), new Alan("boy3","3. boy"),
                new Alan("delik","Merkez delik çapı (boydan boya)"), new Alan("pah","Uç pahı (isteğe bağlı)"),
                new Alan("kamagen","Kama kanalı genişliği"), new Alan("kamader","Kama kanalı derinliği"), new Alan("kamaboy","Kama kanalı boyu (1. uçtan)") },
                Denetle = MilDenetle, Ciz = MilCiz, Sonra = MilSonra },

            // ---- Sac ----
            new Sekil { Kod = "lsac", Ad = "L sac (tek büküm)", Tur = Katilama.Sac, DerinlikAlani = "genislik", Alanlar = new Alan[] {
                new Alan("a","Kenar A, dıştan (mm)"), new Alan("b","Kenar B, dıştan (mm)"), new Alan("genislik","Genişlik (mm)"),
                new Alan("kalinlik","Sac kalınlığı (mm)"), AlanRadyus, AlanKFaktor,
                new Alan("delik","Kenar deliği çapı (isteğe bağlı)"), new Alan("deliksayisi","Her kenarda delik adedi") },
                Denetle = LSacDenetle, Ciz = LSacCiz, Sonra = LSacSonra },

            new Sekil { Kod = "usac", Ad = "U sac (iki büküm)", Tur = Katilama.Sac, DerinlikAlani = "genislik", Alanlar = new Alan[] {
                new Alan("taban","Taban, dıştan (mm)"), new Alan("a","Sol kenar yüksekliği, dıştan"), new Alan("b","Sağ kenar yüksekliği (boş = sol ile aynı)"),
                new Alan("genislik","Genişlik (mm)"), new Alan("kalinlik","Sac kalınlığı (mm)"), AlanRadyus, AlanKFaktor,
                new Alan("delik","Yan kenar deliği çapı (isteğe bağlı)"), new Alan("deliksayisi","Her yan kenarda delik adedi") },
                Denetle = USacDenetle, Ciz = USacCiz, Sonra = USacSonra },

            new Sekil { Kod = "zsac", Ad = "Z sac (iki ters büküm)", Tur = Katilama.Sac, DerinlikAlani = "genislik", Alanlar = new Alan[] {
                new Alan("a","Alt kenar A (mm)"), new Alan("h","Toplam yükseklik, dıştan"), new Alan("b","Üst kenar B (mm)"),
                new Alan("genislik","Genişlik (mm)"), new Alan("kalinlik","Sac kalınlığı (mm)"), AlanRadyus, AlanKFaktor },
                Denetle = ZSacDenetle, Ciz = ZSacCiz },

            new Sekil { Kod = "sapka", Ad = "Şapka profil sac (dört büküm)", Tur = Katilama.Sac, DerinlikAlani = "genislik", Alanlar = new Alan[] {
                new Alan("f","Yan flanş boyu (mm)"), new Alan("w","Üst genişlik, dıştan"), new Alan("h","Toplam yükseklik, dıştan"),
                new Alan("genislik","Genişlik (mm)"), new Alan("kalinlik","Sac kalınlığı (mm)"), AlanRadyus, AlanKFaktor },
                Denetle = SapkaDenetle, Ciz = SapkaCiz },
        };
    }
}

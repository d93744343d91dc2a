using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Security;
using System.Text;

namespace Dalsario.Islevler
{
    /// <summary>Resimli, biçimli .xlsx çalışma kitabı (Office Open XML, zip içinde).
    /// Stiller: 1 sütun başlığı, 2 metin, 3 sayı ya da ortalı değer, 4 sayfa başlığı, 5 kalın metin, 6 not.</summary>
    public class XlsxYazici
    {
        private readonly List<Sayfa> sayfalar = new List<Sayfa>();

        public class Sayfa
        {
            internal readonly string Ad;
            internal readonly SortedDictionary<int, SortedDictionary<int, KeyValuePair<object, int>>> Hucreler = new SortedDictionary<int, SortedDictionary<int, KeyValuePair<object, int>>>();
            internal readonly Dictionary<int, double> Yukseklikler = new Dictionary<int, double>();
            internal readonly SortedDictionary<int, double> Genislikler = new SortedDictionary<int, double>();
            internal readonly List<object[]> Resimler = new List<object[]>();   // satır, sütun, png baytları, en, boy (piksel)
            internal int Donuk;

            internal Sayfa(string ad) { Ad = ad; }

            public void Yaz(int satir, int sutun, object deger, int stil)
            {
                SortedDictionary<int, KeyValuePair<object, int>> s;
                if (!Hucreler.TryGetValue(satir, out s)) Hucreler[satir] = s = new SortedDictionary<int, KeyValuePair<object, int>>();
                s[sutun] = new KeyValuePair<object, int>(deger, stil);
            }

            /// <summary>Bir satırın değerleri ilk sütundan başlayarak, hepsi aynı stille (tek çağıran: sütun başlıkları, stil 1).</summary>
            public void Satir(int satir, int stil, object[] degerler)
            {
                for (int i = 0; i < degerler.Length; i++) Yaz(satir, i, degerler[i], stil);
            }

            public void Yukseklik(int satir, double pt) { Yukseklikler[satir] = pt; }

            public void Genislik(int sutun, double karakter) { Genislikler[sutun] = karakter; }

            public void BasligiDondur(int satir) { Donuk = satir; }

            public void Resim(int satir, int sutun, string pngYolu, int en, int boy)
            {
                using (var b = new Bitmap(pngYolu)) Resim(satir, sutun, b, en, boy);
            }

            public void Resim(int satir, int sutun, Bitmap resim, int enEnFazla, int boyEnFazla)
            {
                // Oran korunarak sığdırılır; satır resmin yüksekliğine (piksel × 0,75 pt) ve birkaç punto paya göre açılır.
                double k = Math.Min((double)enEnFazla / resim.Width, (double)boyEnFazla / resim.Height);
                int en = Math.Max(1, (int)Math.Round(resim.Width * k)), boy = Math.Max(1, (int)Math.Round(resim.Height * k));
                using (var m = new MemoryStream())
                {
                    resim.Save(m, ImageFormat.Png);
                    Resimler.Add(new object[] { satir, sutun, m.ToArray(), en, boy });
                }
                Yukseklik(satir, boy * 0.75 + 6);
            }
        }

        public Sayfa Ekle(string ad)
        {
            var s = new Sayfa(ad);
            sayfalar.Add(s);
            return s;
        }

        /// <summary>Kaydeder ve kaydettiği yolu döndürür: dosyanın üzerine yazılamıyorsa (Excel'de açık)
        /// yanına sıradaki boş adla (_2, _3…) yazar.</summary>
        public string Kaydet(string yol)
        {
            byte[] veri = Olustur();
            string kok = Path.Combine(Path.GetDirectoryName(yol), Path.GetFileNameWithoutExtension(yol)), uzanti = Path.GetExtension(yol);
            for (int i = 2; ; i++)
            {
                try { File.WriteAllBytes(yol, veri); return yol; }
                catch (Exception e) when (i < 100 && (e is IOException || e is UnauthorizedAccessException)) { }
                while (File.Exists(kok + "_" + i + uzanti) || Directory.Exists(kok + "_" + i + uzanti)) i++;
                yol = kok + "_" + i + uzanti;
            }
        }

        private byte[] Olustur()
        {
            var metinler = new List<string>();
            var metinNo = new Dictionary<string, int>();
            var m = new MemoryStream();
            using (var z = new ZipArchive(m, ZipArchiveMode.Create, true))
            {
                var tur = new StringBuilder("<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">" +
                    "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/>" +
                    "<Default Extension=\"xml\" ContentType=\"application/xml\"/><Default Extension=\"png\" ContentType=\"image/png\"/>" +
                    "<Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/>" +
                    "<Override PartName=\"/xl/styles.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.styles+xml\"/>" +
                    "<Override PartName=\"/xl/sharedStrings.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sharedStrings+xml\"/>");
                var kitap = new StringBuilder("<workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"" + R + "\"><sheets>");
                var kitapIliski = new StringBuilder();
                int resimNo = 0;
                for (int n = 1; n <= sayfalar.Count; n++)
                {
                    Sayfa s = sayfalar[n - 1];
                    tur.Append("<Override PartName=\"/xl/worksheets/sheet" + n + ".xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/>");
                    kitap.Append("<sheet name=\"" + Kacis(SayfaAdi(s.Ad, n)) + "\" sheetId=\"" + n + "\" r:id=\"rId" + n + "\"/>");
                    kitapIliski.Append(Iliski("rId" + n, "worksheet", "worksheets/sheet" + n + ".xml"));
                    Yaz(z, "xl/worksheets/sheet" + n + ".xml", SayfaXml(s, metinler, metinNo));
                    if (s.Resimler.Count == 0) continue;
                    tur.Append("<Override PartName=\"/xl/drawings/drawing" + n + ".xml\" ContentType=\"application/vnd.openxmlformats-officedocument.drawing+xml\"/>");
                    Yaz(z, "xl/worksheets/_rels/sheet" + n + ".xml.rels", Iliskiler(Iliski("rId1", "drawing", "../drawings/drawing" + n + ".xml")));
                    var cizim = new StringBuilder("<xdr:wsDr xmlns:xdr=\"http://schemas.openxmlformats.org/drawingml/2006/spreadsheetDrawing\" xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" xmlns:r=\"" + R + "\">");
                    var cizimIliski = new StringBuilder();
                    for (int i = 0; i < s.Resimler.Count; i++)
                    {
                        object[] r = s.Resimler[i];
                        resimNo++;
                        var dosya = z.CreateEntry("xl/media/image" + resimNo + ".png");
                        using (var a = dosya.Open()) a.Write((byte[])r[2], 0, ((byte[])r[2]).Length);
                        cizimIliski.Append(Iliski("rId" + (i + 1), "image", "../media/image" + resimNo + ".png"));
                        cizim.Append("<xdr:oneCellAnchor><xdr:from><xdr:col>" + r[1] + "</xdr:col><xdr:colOff>38100</xdr:colOff><xdr:row>" + r[0] +
                            "</xdr:row><xdr:rowOff>38100</xdr:rowOff></xdr:from><xdr:ext cx=\"" + (int)r[3] * 9525L + "\" cy=\"" + (int)r[4] * 9525L + "\"/>" +
                            "<xdr:pic><xdr:nvPicPr><xdr:cNvPr id=\"" + (i + 2) + "\" name=\"Resim " + (i + 1) + "\"/><xdr:cNvPicPr/></xdr:nvPicPr>" +
                            "<xdr:blipFill><a:blip r:embed=\"rId" + (i + 1) + "\"/><a:stretch><a:fillRect/></a:stretch></xdr:blipFill>" +
                            "<xdr:spPr><a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom></xdr:spPr></xdr:pic><xdr:clientData/></xdr:oneCellAnchor>");
                    }
                    Yaz(z, "xl/drawings/drawing" + n + ".xml", cizim.Append("</xdr:wsDr>").ToString());
                    Yaz(z, "xl/drawings/_rels/drawing" + n + ".xml.rels", Iliskiler(cizimIliski.ToString()));
                }
                var paylasilan = new StringBuilder("<sst xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" count=\"" + metinler.Count + "\" uniqueCount=\"" + metinler.Count + "\">");
                foreach (string t in metinler) paylasilan.Append("<si><t xml:space=\"preserve\">" + Kacis(t) + "</t></si>");
                kitapIliski.Append(Iliski("rIdS", "styles", "styles.xml")).Append(Iliski("rIdT", "sharedStrings", "sharedStrings.xml"));
                Yaz(z, "[Content_Types].xml", tur.Append("</Types>").ToString());
                Yaz(z, "_rels/.rels", Iliskiler(Iliski("rId1", "officeDocument", "xl/workbook.xml")));
                Yaz(z, "xl/workbook.xml", kitap.Append("</sheets></workbook>").ToString());
                Yaz(z, "xl/_rels/workbook.xml.rels", Iliskiler(kitapIliski.ToString()));
                Yaz(z, "xl/sharedStrings.xml", paylasilan.Append("</sst>").ToString());
                Yaz(z, "xl/styles.xml", Stiller);
            }
            return m.ToArray();
        }

        private const string R = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";

        // 0 varsayılan; 1 başlık (koyu zemin, beyaz kalın, ortalı); 2 metin; 3 ortalı; 4 büyük kalın başlık; 5 kalın metin; 6 gri eğik not
        private const string Stiller = "<styleSheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\">" +
            "<fonts count=\"5\"><font><sz val=\"10\"/><name val=\"Calibri\"/></font><font><b/><sz val=\"10\"/><color rgb=\"FFFFFFFF\"/><name val=\"Calibri\"/></font>" +
            "<font><b/><sz val=\"14\"/><color rgb=\"FF0F172A\"/><name val=\"Calibri\"/></font><font><b/><sz val=\"10\"/><name val=\"Calibri\"/></font>" +
            "<font><i/><sz val=\"9\"/><color rgb=\"FF64748B\"/><name val=\"Calibri\"/></font></fonts>" +
            "<fills count=\"3\"><fill><patternFill patternType=\"none\"/></fill><fill><patternFill patternType=\"gray125\"/></fill>" +
            "<fill><patternFill patternType=\"solid\"><fgColor rgb=\"FF1C3A5E\"/><bgColor indexed=\"64\"/></patternFill></fill></fills>" +
            "<borders count=\"2\"><border><left/><right/><top/><bottom/><diagonal/></border>" +
            "<border><left style=\"thin\"><color rgb=\"FFCBD5E1\"/></left><right style=\"thin\"><color rgb=\"FFCBD5E1\"/></right><top style=\"thin\"><color rgb=\"FFCBD5E1\"/></top><bottom style=\"thin\"><color rgb=\"FFCBD5E1\"/></bottom><diagonal/></border></borders>" +
            "<cellStyleXfs count=\"1\"><xf numFmtId=\"0\" fontId=\"0\" fillId=\"0\" borderId=\"0\"/></cellStyleXfs><cellXfs count=\"7\">" +
            "<xf numFmtId=\"0\" fontId=\"0\" fillId=\"0\" borderId=\"0\" xfId=\"0\"/>" +
            "<xf numFmtId=\"0\" fontId=\"1\" fillId=\"2\" borderId=\"1\" xfId=\"0\" applyFont=\"1\" applyFill=\"1\" applyBorder=\"1\" applyAlignment=\"1\"><alignment horizontal=\"center\" vertical=\"center\" wrapText=\"1\"/></xf>" +
            "<xf numFmtId=\"0\" fontId=\"0\" fillId=\"0\" borderId=\"1\" xfId=\"0\" applyBorder=\"1\" applyAlignment=\"1\"><alignment vertical=\"center\" wrapText=\"1\"/></xf>" +
            "<xf numFmtId=\"0\" fontId=\"0\" fillId=\"0\" borderId=\"1\" xfId=\"0\" applyBorder=\"1\" applyAlignment=\"1\"><alignment horizontal=\"center\" vertical=\"center\"/></xf>" +
            "<xf numFmtId=\"0\" fontId=\"2\" fillId=\"0\" borderId=\"0\" xfId=\"0\" applyFont=\"1\" applyAlignment=\"1\"><alignment vertical=\"center\"/></xf>" +
            "<xf numFmtId=\"0\" fontId=\"3\" fillId=\"0\" borderId=\"1\" xfId=\"0\" applyFont=\"1\" applyBorder=\"1\" applyAlignment=\"1\"><alignment vertical=\"center\" wrapText=\"1\"/></xf>" +
            "<xf numFmtId=\"0\" fontId=\"4\" fillId=\"0\" borderId=\"0\" xfId=\"0\" applyFont=\"1\"/></cellXfs>" +
            "<cellStyles count=\"1\"><cellStyle name=\"Normal\" xfId=\"0\" builtinId=\"0\"/></cellStyles></styleSheet>";

        private static string SayfaXml(Sayfa s, List<string> metinler, Dictionary<string, int> metinNo)
        {
            var x = new StringBuilder("<worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"" + R + "\">");
            if (s.Donuk > 0)
                x.Append("<sheetViews><sheetView workbookViewId=\"0\"><pane ySplit=\"" + s.Donuk + "\" topLeftCell=\"A" + (s.Donuk + 1) +
                    "\" activePane=\"bottomLeft\" state=\"frozen\"/></sheetView></sheetViews>");
            if (s.Genislikler.Count > 0)
            {
                x.Append("<cols>");
                foreach (var g in s.Genislikler)
                    x.Append("<col min=\"" + (g.Key + 1) + "\" max=\"" + (g.Key + 1) + "\" width=\"" + Sayi(g.Value) + "\" customWidth=\"1\"/>");
                x.Append("</cols>");
            }
            x.Append("<sheetData>");
            var satirlar = new SortedSet<int>(s.Hucreler.Keys);
            satirlar.UnionWith(s.Yukseklikler.Keys);
            foreach (int r in satirlar)
            {
                double ht;
                x.Append("<row r=\"" + (r + 1) + "\"" + (s.Yukseklikler.TryGetValue(r, out ht) ? " ht=\"" + Sayi(ht) + "\" customHeight=\"1\"" : "") + ">");
                SortedDictionary<int, KeyValuePair<object, int>> hucreler;
                if (s.Hucreler.TryGetValue(r, out hucreler))
                    foreach (var h in hucreler)
                    {
                        string adres = Sutun(h.Key) + (r + 1);
                        object v = h.Value.Key;
                        string stil = " s=\"" + h.Value.Value + "\"";
                        if (v == null || v as string == "") x.Append("<c r=\"" + adres + "\"" + stil + "/>");
                        else if (v is string || v is char || v is bool)
                        {
                            string t = Convert.ToString(v, CultureInfo.InvariantCulture);
                            int no;
                            if (!metinNo.TryGetValue(t, out no)) { metinNo[t] = no = metinler.Count; metinler.Add(t); }
                            x.Append("<c r=\"" + adres + "\"" + stil + " t=\"s\"><v>" + no + "</v></c>");
                        }
                        else x.Append("<c r=\"" + adres + "\"" + stil + "><v>" + Sayi(Convert.ToDouble(v, CultureInfo.InvariantCulture)) + "</v></c>");
                    }
                x.Append("</row>");
            }
            x.Append("</sheetData>");
            if (s.Resimler.Count > 0) x.Append("<drawing r:id=\"rId1\"/>");
            return x.Append("</worksheet>").ToString();
        }

        private static string SayfaAdi(string ad, int n)
        {
            // Excel sayfa adı: en çok 31 karakter, []:*?/\ olmadan.
            foreach (char c in "[]:*?/\\") ad = ad.Replace(c, '_');
            ad = ad.Trim();
            if (ad.Length == 0) ad = "Sayfa" + n;
            return ad.Length > 31 ? ad.Substring(0, 31) : ad;
        }

        private static string Sutun(int c)
        {
            string s = "";
            for (c++; c > 0; c = (c - 1) / 26) s = (char)('A' + (c - 1) % 26) + s;
            return s;
        }

        private static string Sayi(double v) { return v.ToString("R", CultureInfo.InvariantCulture); }

        private static string Kacis(string s)
        {
            var b = new StringBuilder();
            // XML'de yer almayan denetim karakterleri atılır.
            foreach (char c in s) if (c >= 0x20 || c == '\t' || c == '\n' || c == '\r') b.Append(c);
            return SecurityElement.Escape(b.ToString());
        }

        private static string Iliski(string id, string tur, string hedef)
        {
            return "<Relationship Id=\"" + id + "\" Type=\"" + R + "/" + tur + "\" Target=\"" + hedef + "\"/>";
        }

        private static string Iliskiler(string icerik)
        {
            return "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" + icerik + "</Relationships>";
        }

        private static void Yaz(ZipArchive z, string ad, string xml)
        {
            using (var w = new StreamWriter(z.CreateEntry(ad).Open(), new UTF8Encoding(false)))
                w.Write("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\n" + xml);
        }
    }
}

/*
 * Loads a JSON rules file into typed tables: three ordered label-to-code lists, per-code arrays of
 * group codes, two key-to-text maps and a label-to-number table. Load reads the file once through
 * Json.Read, then hands each section to Sira, Metinler or a loop, all of which fetch it through
 * Nesne. Because Nesne turns a missing or null section into an empty table, an absent key gives an
 * empty collection rather than an error. Text values pass through Json.Cell and Py.Str before
 * storage.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ErpRecete
{
    // veri/kurallar.json: etiket → kod tabloları, hammadde grup kodları, KDV ve muhasebe kırılımı, yoğunluklar.
    internal class Kurallar
    {
        public List<KeyValuePair<string, string>> Kod2, Kod3, Kod4;          // etiket → kod, dosyadaki sırayla
        public Dictionary<string, string[]> HammaddeKod;                      // kod → dört grup kodu
        public Dictionary<string, string> KdvPrefix, Muhasebe;                // kod öneki → KDV kodu / muhasebe grubu
        public Dictionary<string, double> Density;                            // malzeme etiketi → g/cm³

        public static Kurallar Load(string path)
        {
            // A missing file fails here with a plain Exception naming the path; a root that is not
            // a Dictionary<string, object> fails at the cast on the next line.
            if (!File.Exists(path)) throw new Exception("Kural dosyası bulunamadı: " + path);
            var kok = (Dictionary<string, object>)Json.Read(path);
            var k = new Kurallar();
            k.Kod2 = Sira(kok, "Kod2"); k.Kod3 = Sira(kok, "Kod3"); k.Kod4 = Sira(kok, "Kod4");
            // The ordinal comparer makes keys case-sensitive and culture-independent, so "ab" and
            // "AB" stay separate entries.
            k.HammaddeKod = new Dictionary<string, string[]>(StringComparer.Ordinal);
            foreach (var kv in Nesne(kok, "HammaddeKod"))
                k.HammaddeKod[kv.Key] = Array.ConvertAll((object[])kv.Value, o => o == null ? null : Py.Str(Json.Cell(o)));
            k.KdvPrefix = Metinler(kok, "KdvPrefix");
            k.Muhasebe = Metinler(kok, "Muhasebe");
            k.Density = new Dictionary<string, double>(StringComparer.Ordinal);
            foreach (var kv in Nesne(kok, "Density")) k.Density[kv.Key] = Py.Float(kv.Value);
            return k;
        }

        static Dictionary<string, object> Nesne(Dictionary<string, object> kok, string ad)
        {
            object o;
            // A missing key and an explicit null both give a new empty dictionary; a present value
            // of another type throws at the cast.
            return kok.TryGetValue(ad, out o) && o != null ? (Dictionary<string, object>)o : new Dictionary<string, object>();
        }

        static List<KeyValuePair<string, string>> Sira(Dictionary<string, object> kok, string ad)
        {
            var l = new List<KeyValuePair<string, string>>();
            foreach (var kv in Nesne(kok, ad)) l.Add(new KeyValuePair<string, string>(kv.Key, Py.Str(Json.Cell(kv.Value))));
            return l;
        }

        static Dictionary<string, string> Metinler(Dictionary<string, object> kok, string ad)
        {
            var d = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (var kv in Nesne(kok, ad)) d[kv.Key] = Py.Str(Json.Cell(kv.Value));
            return d;
        }
    }
}

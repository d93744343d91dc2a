/*
 * Mimics pandas-style cell handling, with JSON file I/O and small data holders. Py turns raw text
 * cells into null, double or string (blank and NA markers become null), renders values back the
 * way pandas str() does, and folds Turkish letters to ASCII for key matching. Json reads and
 * writes UTF-8 JSON with JavaScriptSerializer and turns deserialised numbers into double, so they
 * match Py.Cell's output. DonusumSonucu and Satir only hold data.
 */
namespace ErpRecete {

using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using Dalsario.Cekirdek;

// ---------------------------------------------------------------------------------------
class DonusumSonucu
{
    public string ReceteKodu;
    public string ErpListesi;
    public string RecetePath;
    public string StokPath;
    public int Eklenen;
    public int Atlanan;
    public int ReceteSatir;
    public List<string> Notlar = new List<string>();
}

static class Py
{
    public static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    /// <summary>
    /// Matches only plain decimals with an optional leading minus: "1e5", "+3", ".5" and "1,5" stay
    /// text.
    /// </summary>
    static readonly Regex Num = new Regex(@"^-?[0-9]+(\.[0-9]+)?$");
    // pandas.na_values + '' varsayılanı
    static readonly HashSet<string> NA = new HashSet<string>(StringComparer.Ordinal)
    { "", "#N/A", "#N/A N/A", "#NA", "-1.#IND", "-1.#QNAN", "-NaN", "-nan", "1.#IND", "1.#QNAN",
      "<NA>", "N/A", "NA", "NULL", "NaN", "None", "n/a", "nan", "null" };
    public static bool IsNA(string s) { return NA.Contains(s); }
    // değerin pandas'taki str() hali
    public static string Str(object o)
    {
        if (o == null) return "nan";
        string s = o as string;
        if (s != null) return s;
        double d = Convert.ToDouble(o, Inv);
        // Whole numbers below 1e15 print without a fraction (3.0 → "3"); others use round-trip
        // format (2.5 → "2.5").
        if (d == Math.Floor(d) && Math.Abs(d) < 1e15) return ((long)d).ToString(Inv);
        return d.ToString("R", Inv);
    }
    // None, boş dizge ve 0 falsy'dir
    public static bool Truthy(object o)
    {
        if (o == null) return false;
        string s = o as string;
        if (s != null) return s.Length > 0;
        // Non-strings are true when nonzero, so 0.0 is false but "0" is true, because it is a
        // non-empty string.
        return Convert.ToDouble(o, Inv) != 0.0;
    }
    /// <summary>
    /// The numeric test uses trimmed text, but the NA test and the returned string use the original
    /// value: " 12 " → 12.0, "NA" → null, " NA " → " NA ". With keepText, numbers stay strings.
    /// </summary>
    public static object Cell(string value, bool keepText)
    {
        if (value == null) return null;
        string t = value.Trim();
        if (t.Length == 0) return null;     // pandas ''→NaN
        if (!keepText && Num.IsMatch(t))
            return double.Parse(t, Inv);
        if (IsNA(value)) return null;
        return value;
    }
    public static string Norm(string s)
    {
        // "ı" is mapped to "I" before upper-casing, and the switch then folds the remaining
        // Turkish capitals, so "çiğ" → "CIG".
        s = s.Replace('ı', 'I').ToUpperInvariant();
        var sb = new StringBuilder(s.Length);
        foreach (char c in s)
        {
            switch (c)
            {
                case 'Ç': sb.Append('C'); break;
                case 'Ğ': sb.Append('G'); break;
                case 'İ': sb.Append('I'); break;
                case 'Ö': sb.Append('O'); break;
                case 'Ş': sb.Append('S'); break;
                case 'Ü': sb.Append('U'); break;
                default: sb.Append(c); break;
            }
        }
        return sb.ToString();
    }
    /// <summary>
    /// Also collapses whitespace runs: "  şişe   kapak " → "SISE KAPAK".
    /// </summary>
    public static string NormKey(string s) { return Regex.Replace(Norm(s).Trim(), @"\s+", " "); }
    public static double Float(object o) { return Convert.ToDouble(o, Inv); }
}

static class Json
{
    /// <summary>
    /// MaxJsonLength is raised so that large files are not refused by the serializer's default
    /// limit.
    /// </summary>
    static JavaScriptSerializer New() { return new JavaScriptSerializer { MaxJsonLength = int.MaxValue }; }
    public static object Read(string path)
    {
        return New().DeserializeObject(File.ReadAllText(path, Encoding.UTF8));
    }
    public static void Write(string path, object value)
    {
        // UTF8Encoding(false) writes the file without a byte-order mark.
        File.WriteAllText(path, New().Serialize(value), new UTF8Encoding(false));
    }
    public static IEnumerable<object[]> Arr(object o)
    {
        // Expects an array whose elements are arrays, as the serializer yields for a JSON array of
        // arrays.
        foreach (object[] r in (object[])o) yield return r;
    }
    public static object Cell(object o)
    {
        if (o == null || o is string) return o;
        // Any numeric type the serializer produced becomes double, so the values compare like
        // Py.Cell output.
        return Convert.ToDouble(o, CultureInfo.InvariantCulture);
    }
}

// ---------------------------------------------------------------------------------------
class Satir
{
    public string Code;
    public object[] V;
    public Satir(string code, object[] v) { Code = code; V = v; }
}
}

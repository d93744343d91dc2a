/*
 * Helpers shared by the tests. Each Klasor call makes a new GUID-named temp folder, Yaz writes
 * text files, and Calistir runs a named command through Program.IslevBul. Montaj writes a nested
 * assembly with configurations and components. The assembly-level attribute turns off parallel
 * test runs, so every test in the assembly runs one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dalsario.Tests
{
    /// <summary>Geçici klasörde stand-in belgeleri yazar ve işlevleri programın kendi girişinden çalıştırır.</summary>
    internal static class Yardimci
    {
        public static string Klasor()
        {
            string k = Path.Combine(Path.GetTempPath(), "dalsario_test_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(k);
            return k;
        }

        public static string Yaz(string klasor, string ad, string icerik)
        {
            string yol = Path.Combine(klasor, ad);
            // Removing CR leaves \n-only line endings, and UTF8Encoding(false) writes no
            // byte-order mark.
            File.WriteAllText(yol, icerik.Replace("\r", ""), new UTF8Encoding(false));
            return yol;
        }

        public static int Calistir(string komut, out string ozet, params string[] args)
        {
            var log = new List<string>();
            // The command's log lines are collected into a list that is then discarded; only the
            // return code and the summary reach the test.
            return Program.IslevBul(komut)(args, log.Add, out ozet);
        }

        /// <summary>Örnek montaj: ana = 2 × alt (kapak + 3 vida) + kapak (Uzun) + bastırılmış ve BOM dışı gövde + vida.</summary>
        public static string Montaj(string k)
        {
            // Two configurations are declared, and the [Uzun] property applies only to the Uzun
            // configuration, which ana.sldasm picks through its pipe-separated field.
            Yaz(k, "kapak.sldprt", "konfig=Varsayılan\nkonfig=Uzun\nmalzeme=S235JR\nsac=2 2 0.44\nkutu=0 0 0 300 200 2\ndelik=50 50 10\n" +
                "ozellik.Tanim=Kapak\nozellik.Stok_Kodu=151.0001\nozellik[Uzun].Tanim=Uzun kapak\n");
            Yaz(k, "govde.sldprt", "malzeme=AISI 304\nyogunluk=8000\nkutu=0 0 0 100 50 20\n");
            Yaz(k, "vida.sldprt", "malzeme=8.8\nsilindir=0 0 0 0 0 1 8 30\nozellik.Tanim=M8 vida\n");
            Yaz(k, "alt.sldasm", "bilesen=kapak.sldprt|Varsayılan\nbilesen=vida.sldprt\nbilesen=vida.sldprt\nbilesen=vida.sldprt\n");
            return Yaz(k, "ana.sldasm", "bilesen=alt.sldasm\nbilesen=alt.sldasm\nbilesen=kapak.sldprt|Uzun\nbilesen=govde.sldprt||bastirilmis\n" +
                "bilesen=govde.sldprt||bomdisi\nbilesen=vida.sldprt\n");
        }
    }
}

/*
 * Holds plain data for profile items and for bars made of cut lengths, and gives each bar a text
 * signature of its cut sequence.
 */
using System.Collections.Generic;
using System.Text;

namespace Dalsario.Islevler
{
    public class ProfilKalem
    {
        public string Ad;
        public string Kesit;
        public string Malzeme;
        public double Uzunluk;
        public int Adet;
        public double Kutle;
        /// <summary>
        /// Joins section and material with a separator, so items that share both get the same text.
        /// </summary>
        public string Grup { get { return Kesit + "  ·  " + Malzeme; } }
        public string Not = "";
    }

    public class Cubuk
    {
        public List<double> Kesim = new List<double>();
        public double Dolu;
        /// <summary>
        /// Starts at 1, so a new bar counts once.
        /// </summary>
        public int Tekrar = 1;

        // parçaların sırasıyla birlikte kesim dizilimini tek bir metne çevirir
        public string Imza
        {
            get
            {
                StringBuilder s = new StringBuilder();
                // Each length is rounded to one decimal and followed by a bar, so cuts 1200 and
                // 350.4 give "1200|350.4|".
                foreach (double k in Kesim) s.Append(k.ToString("0.#") + "|");
                return s.ToString();
            }
        }
    }
}

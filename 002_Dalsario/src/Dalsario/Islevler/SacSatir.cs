/*
 * Holds one row of plain public fields that pairs current values with pending Yeni values, where
 * NaN or null marks that no change is requested.
 */
using System.Collections.Generic;

namespace Dalsario.Islevler
{
    public class SacSatir
    {
        public string Yol;
        public string Konfig;
        public string Malzeme;
        public string BukumTuru;
        public int Adet;
        public int Govde;
        public bool SaltOkunur;
        public double Kalinlik, Radyus, KFaktor;
        public string Montaj;
        /// <summary>
        /// NaN means no new value, so SacDegisti checks these with double.IsNaN, because NaN never
        /// compares equal to itself.
        /// </summary>
        public double YeniKalinlik = double.NaN;
        public double YeniRadyus = double.NaN;
        public double YeniK = double.NaN;
        public string YeniKonfig;
        public string YeniAd;
        public List<string> Konfigler = new List<string>();
        public bool SacDegisti { get { return !double.IsNaN(YeniKalinlik) || !double.IsNaN(YeniRadyus) || !double.IsNaN(YeniK); } }
        /// <summary>
        /// YeniYol, Not and Sonuc do not count toward this flag.
        /// </summary>
        public bool Degisti { get { return SacDegisti || YeniKonfig != null || YeniAd != null; } }
        public string YeniYol;
        public string Not;
        public string Sonuc;
    }
}

/*
 * Describes a parametric shape: its code, name and input fields (Alan), how the body is built, and
 * delegates that check the values, draw the sketch and run a later step on the model.
 */
using System;
using System.Collections.Generic;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using Dalsario.Cekirdek;

namespace ParcaCiz
{
    /// <summary>Parçanın gövdesinin nasıl oluşturulduğu.</summary>
    internal enum Katilama { Ekstrude, Dondur, Sac }

    public class Alan
    {
        public string Kod, Etiket;
        public Alan(string kod, string etiket) { Kod = kod; Etiket = etiket; }
    }

    public class Sekil
    {
        public string Kod, Ad;
        public Alan[] Alanlar;
        internal Katilama Tur;
        internal string DerinlikAlani;
        internal Func<Dictionary<string, double>, string> Denetle;
        internal Action<SketchManager, Dictionary<string, double>> Ciz;
        internal Action<ISldWorks, ModelDoc2, Dictionary<string, double>> Sonra;
    }
}

using System.Collections.Generic;

namespace Dalsario.Cekirdek
{
    /// <summary>DXF geometri öğesi.</summary>
    public class DxfOge
    {
        /// <summary>
        /// Only 'L', 'C' and 'P' are used; fields of other kinds are left unset.
        /// </summary>
        public char Tur;                 // 'L' çizgi | 'C' çember | 'P' polyline
        public double X1, Y1, X2, Y2, R; // L ve C için
        public double A1, A2;            // çember açıları
        public List<double> Nokta;       // P için [x1,y1,x2,y2,...]
        public bool Kapali;              // P polyline kapalı
        public string Katman = "0";
        /// <summary>
        /// Colour 256 follows the layer and 0 follows the block.
        /// </summary>
        public int Renk = 256;           // 256=BYLAYER, 0=BYBLOCK
    }
}

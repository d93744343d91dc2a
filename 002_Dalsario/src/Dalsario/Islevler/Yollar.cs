/*
 * Resolves the folders and template settings the program reads and writes. Each configured value
 * comes from Ayar.Al with an empty default and is trimmed, so a blank or whitespace setting counts
 * as unset. The data and output folders then fall back to locations derived from the executable's
 * folder or the user's documents folder.
 */
using System;
using System.IO;
using System.Reflection;

namespace Dalsario.Islevler {
  // DALSARIO'in kullandığı yollar — şablonlar, veri klasörü, çıktı kökü.
  public static class Yollar {
    public const string BomAnahtar = "sablon.bom";
    public const string ParcaAnahtar = "sablon.parca";
    public const string OzellikAnahtar = "sablon.ozellik";
    public const string VeriAnahtar = "recete.veri";
    public const string CiktiAnahtar = "recete.cikti";

    /// <summary>
    /// Folder that holds the running assembly file. It is the base for the default data folder.
    /// </summary>
    static String ExeDir {
      get { return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); }
    }

    // Belgeler altındaki DALSARIO klasörü.
    public static String Belgeler {
      get {
        return Path.Combine(Environment.GetFolderPath(
          Environment.SpecialFolder.Personal), "DALSARIO");
      }
    }

    public static String BomSablonu {
      get { return Ayar.Al(BomAnahtar, "").Trim(); }
    }
    public static String ParcaSablonu {
      get { return Ayar.Al(ParcaAnahtar, "").Trim(); }
    }
    public static String OzellikSablonlari {
      get { return Ayar.Al(OzellikAnahtar, "").Trim(); }
    }

    // Ayarlı değilse EXE dizinindeki, yoksa bir üst dizindeki "veri" klasörü.
    public static String ReceteVeri {
      get {
        String t = Ayar.Al(VeriAnahtar, "").Trim();
        // A setting made only of spaces is trimmed to length 0, so it falls through to the
        // defaults below.
        if (t.Length > 0) return t;
        String local = Path.Combine(ExeDir, "veri");
        // The parent folder is used without checking that it exists. For C:\app\bin, a missing
        // C:\app\bin\veri gives C:\app\veri. If the executable folder is a root, GetDirectoryName
        // returns null and ExeDir itself is used.
        if (!Directory.Exists(local)) local = Path.Combine(Path.GetDirectoryName(ExeDir) ?? ExeDir, "veri");
        return local;
      }
    }
    // Ayarlı değilse Belgeler/DALSARIO/Recete.
    public static String ReceteCikti {
      get {
        String t = Ayar.Al(CiktiAnahtar, "").Trim();
        return t.Length > 0 ? t : Path.Combine(Belgeler, "Recete");
      }
    }
  }
}

// Example host: plays SolidWorks' part for the DALSARIO add-in with the stand-in (not SolidWorks).
// SolidWorksOrnek.exe [belge | şablon.prtdot]: the document is opened and made active (a template
// gives a new, unsaved part), the add-in is loaded through ConnectToSW and its task pane is shown.
using System;
using System.IO;
using System.Windows.Forms;
using SolidWorks.Interop.sldworks;

internal static class Program
{
    [STAThread]
    private static void Main(string[] args)
    {
        Application.EnableVisualStyles();
        var sw = new SldWorks { Visible = true };
        int hata = 0, uyari = 0;
        if (args.Length > 0 && args[0].EndsWith(".prtdot", StringComparison.OrdinalIgnoreCase)) sw.NewDocument(Path.GetFullPath(args[0]), 0, 0, 0);
        else if (args.Length > 0 && sw.OpenDoc6(Path.GetFullPath(args[0]), 0, 0, "", ref hata, ref uyari) == null)
            Console.Error.WriteLine("Belge açılamadı (hata kodu " + hata + "): " + args[0]);
        var eklenti = new Dalsario.Eklenti.Eklenti();
        if (!eklenti.ConnectToSW(sw, 1)) { Console.Error.WriteLine("Eklenti bağlanamadı."); return; }
        Application.Run(Application.OpenForms[0]);
        eklenti.DisconnectFromSW();
    }
}

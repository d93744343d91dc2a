using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swpublished;

namespace Dalsario.Eklenti
{
    /// <summary>SolidWorks'ün yüklediği eklenti: bağlanınca görev bölmesinde Panel'i gösterir, ayrılınca kaldırır.</summary>
    [ComVisible(true)]
    [Guid("6F3C2A71-9D4E-4B8A-A5C1-3E7D2B90F415")]
    public class Eklenti : SwAddin
    {
        private TaskpaneView bolme;
        private Panel panel;

        public bool ConnectToSW(object ThisSW, int Cookie)
        {
            var sw = (ISldWorks)ThisSW;
            bolme = sw.CreateTaskpaneView2(Path.Combine(Path.GetDirectoryName(typeof(Eklenti).Assembly.Location), "dalsario.bmp"), "DALSARIO Tech");
            panel = new Panel(sw);
            return bolme != null && bolme.DisplayWindowFromHandlex64(panel.Handle.ToInt64());
        }

        public bool DisconnectFromSW()
        {
            if (bolme != null) bolme.DeleteView();
            if (panel != null) panel.Dispose();
            bolme = null; panel = null;
            return true;
        }

        // SolidWorks eklentileri kayıt defterinden bulur: regasm /codebase bu iki işlevi çağırır.
        [ComRegisterFunction]
        public static void Kaydet(Type t)
        {
            using (var k = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\SolidWorks\Addins\{" + t.GUID + "}"))
            {
                k.SetValue(null, 0);
                k.SetValue("Description", "SolidWorks üretim araçları");
                k.SetValue("Title", "DALSARIO Tech");
            }
            using (var k = Registry.CurrentUser.CreateSubKey(@"Software\SolidWorks\AddInsStartup\{" + t.GUID + "}")) k.SetValue(null, 1);
        }

        [ComUnregisterFunction]
        public static void Sil(Type t)
        {
            Registry.LocalMachine.DeleteSubKey(@"SOFTWARE\SolidWorks\Addins\{" + t.GUID + "}", false);
            Registry.CurrentUser.DeleteSubKey(@"Software\SolidWorks\AddInsStartup\{" + t.GUID + "}", false);
        }
    }
}

/*
 * Loads the add-in class under an extern alias. It checks that connecting places the panel on a
 * form and disconnecting removes it, and that panel commands refuse unsuitable documents with
 * message boxes. Uyari makes those modal boxes testable: a timer fires inside the box's own
 * message loop, reads the text and closes the box, so Komut can return.
 */
extern alias eklenti;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SolidWorks.Interop.sldworks;
using Xunit;
using Panel = eklenti::Dalsario.Eklenti.Panel;

namespace Dalsario.Tests
{
    public class EklentiTestleri
    {
        [Fact]
        public void Baglaninca_panel_gorev_bolmesinde_ayrilinca_kalkar()
        {
            var e = new eklenti::Dalsario.Eklenti.Eklenti();
            Assert.True(e.ConnectToSW(new SldWorks(), 1));
            // Single requires exactly one open form to host the panel.
            var bolme = Application.OpenForms.Cast<Form>().Single(f => f.Controls.OfType<Panel>().Any());
            Assert.Equal("DALSARIO Tech", bolme.Text);
            // Subtracting one leaves the 11 cards beside the heading control.
            Assert.Equal(11, bolme.Controls.OfType<Panel>().Single().Controls.Count - 1);   // kartlar ve başlık
            Assert.True(e.DisconnectFromSW());
            Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f.Controls.OfType<Panel>().Any());
        }

        /// <summary>Kartı tıklatır; açılan uyarıyı okuyup kapatır ve metnini döndürür.</summary>
        static string Uyari(Panel p, int kart)
        {
            var metin = new List<string>();
            // A Windows Forms timer raises Tick on the UI thread. It still fires while Komut is
            // blocked, because the modal box pumps messages.
            using (var t = new Timer { Interval = 100 })
            {
                t.Tick += delegate
                {
                    // ToList copies the collection first, since closing a form changes
                    // Application.OpenForms during the loop.
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    {
                        // A message box is recognised by a non-public instance field named
                        // msgbox_text; forms without that field are skipped.
                        var alan = f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                        if (alan == null) continue;
                        metin.Add((string)alan.GetValue(f));
                        f.Close();
                    }
                };
                t.Start();
                p.Komut(kart);
            }
            return string.Join("\n", metin);
        }

        [Fact]
        public void Panel_belgesizi_kaydedilmemisi_ve_teknik_resmi_reddeder()
        {
            string k = Yardimci.Klasor();
            var sw = new SldWorks();
            // Forms left over from earlier tests are closed, so none of them can be picked up by
            // Uyari's scan.
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) f.Close();
            string resim = Yardimci.Yaz(k, "a.SLDDRW", "model=a.sldprt\n"), sablon = Yardimci.Yaz(k, "p.prtdot", "");
            while (sw.ActiveDoc != null) sw.CloseDoc(((ModelDoc2)sw.ActiveDoc).GetTitle());
            using (var p = new Panel(sw))
            {
                Assert.Equal("Açık bir belge yok.", Uyari(p, 1));
                // A document made from a template has no path yet, which is the unsaved case.
                var yeni = (ModelDoc2)sw.NewDocument(sablon, 0, 0, 0);
                Assert.Equal("Belge henüz kaydedilmemiş. Önce kaydedin.", Uyari(p, 10));
                sw.CloseDoc(yeni.GetTitle());
                int h = 0, u = 0;
                // A drawing is opened to trigger the document-type check.
                var r = sw.OpenDoc6(resim, 3, 2, "", ref h, ref u);
                Assert.Equal("Bu işlev montaj ve parçada çalışır; teknik resimde çalışmaz.", Uyari(p, 2));
                sw.CloseDoc(r.GetTitle());
            }
        }
    }
}

/*
 * Exercises the main window without user input. Hepsi walks every nested control, Tikla raises
 * Click through the protected OnClick, and AcikSayfa finds the shown page by its single visible
 * label in the header font. The tests check that every menu row opens its page, and that
 * command-line arguments choose the start page and fill its inputs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Dalsario;
using Xunit;

namespace Dalsario.Tests
{
    public class PencereTestleri
    {
        static IEnumerable<Control> Hepsi(Control c)
        {
            // Depth-first: each control is followed by all of its descendants.
            foreach (Control a in c.Controls) { yield return a; foreach (var b in Hepsi(a)) yield return b; }
        }

        /// <summary>
        /// OnClick is protected, so it is invoked through reflection.
        /// </summary>
        static void Tikla(Control c) { typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { EventArgs.Empty }); }

        // Görünen sayfanın başlığı: kalın büyük yazılı etiket.
        static string AcikSayfa(Form f)
        {
            // Single fails if no page header is visible, or if more than one is.
            return Hepsi(f).OfType<Label>().Where(l => l.Visible && l.Font.Equals(Tema.Baslik)).Select(l => l.Text).Single();
        }

        [Fact]
        public void Pencere_menudeki_her_sayfayi_acar()
        {
            using (var f = new AnaForm(null, new string[0]))
            {
                f.Show();
                var menu = Hepsi(f).OfType<MenuSatiri>().ToList();
                Assert.Equal(13, menu.Count);
                // Without a command, the window opens on ERP Reçete.
                Assert.Equal("ERP Reçete", AcikSayfa(f));
                Assert.NotNull(Hepsi(f).OfType<RichTextBox>().Single());
                foreach (var m in menu)
                {
                    Tikla(m);
                    // The clicked row becomes selected, and its text matches the shown page's
                    // title.
                    Assert.True(m.Secili);
                    Assert.Equal(m.Text, AcikSayfa(f));
                }
            }
        }

        [Fact]
        public void Komutla_acilis_sayfasini_secer_ve_dosyayi_doldurur()
        {
            string yol = Path.Combine(Path.GetTempPath(), "montaj1.sldasm");
            // The command name picks the page, and the remaining arguments fill its inputs.
            using (var f = new AnaForm("malzeme", new[] { yol, "--out", "/tmp/cikti" }))
            {
                f.Show();
                Assert.Equal("Malzeme Listesi", AcikSayfa(f));
                // Only visible inputs belong to the page being shown.
                var girdiler = Hepsi(f).OfType<Girdi>().Where(g => g.Visible).Select(g => g.Deger).ToList();
                Assert.Contains(yol, girdiler);
                Assert.Contains("/tmp/cikti", girdiler);
            }
        }
    }
}

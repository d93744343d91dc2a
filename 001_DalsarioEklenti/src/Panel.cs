/*
 * Builds a scrolling panel of action buttons for SolidWorks and runs DALSARIO.exe from the
 * add-in's own folder with a command word for each button. Each button calls Komut with a number,
 * and Komut maps it to the command text. Most commands also pass the quoted path of the active
 * saved document, which EtkinYol checks first. When a check fails or the program cannot start, a
 * message box is shown and nothing is launched.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace Dalsario.Eklenti
{
    internal class Panel : UserControl
    {
        private readonly ISldWorks sw;
        private readonly string exe;

        public Panel(ISldWorks sw)
        {
            this.sw = sw;
            // The executable is expected next to the add-in assembly; its existence is only
            // checked when a command runs.
            exe = Path.Combine(Path.GetDirectoryName(typeof(Panel).Assembly.Location), "DALSARIO.exe");
            Font = Tema.Govde;
            ForeColor = Tema.Yazi;
            BackColor = Tema.Zemin;
            AutoScroll = true;

            // Every row is docked to the top, so the row added last appears highest; on screen the
            // order is the reverse of these calls, with "Uygulamayı aç" at the bottom.
            Islem("Uygulamayı aç", "Bütün işlevlerin bulunduğu pencere.", false, delegate { Komut(0); });
            Islem("Parça çiz…", "Ölçü girerek yeni parça oluşturur.", false, delegate { Komut(9); });
            Islem("Özel özellik yükle", "Etkin belgeye şablondaki eksik özellikleri ekler; kaydetmek size kalır.", true, delegate { Komut(8); });
            Islem("Sac DWG / PDF al…", "Etkin belgenin klasörü kaynak olarak gelir.", true, delegate { Komut(7); });
            Islem("Dönüştür…", "Etkin belgeyi STEP, PDF, DXF gibi biçimlere çevirir.", false, delegate { Komut(6); });
            Islem("Profil kesim…", "Kesim listesi ve en az fireli diziliş.", false, delegate { Komut(5); });
            Islem("Nesting…", "Sac açınımlarını plakalara yerleştirir.", false, delegate { Komut(4); });
            Islem("Sac değişkenleri", "Kalınlık, radyus ve K faktörünü listeler, değiştirir.", true, delegate { Komut(3); });
            Islem("Sac listesi…", "Sac parçaların resimli Excel listesi.", false, delegate { Komut(2); });
            Islem("Malzeme listesi…", "Seçtiğiniz sütunlarla resimli Excel listesi.", false, delegate { Komut(1); });
            Islem("ERP reçete oluştur", "Etkin montaj ya da parçanın reçete ve stok kartı Excel'i.", true, delegate { Komut(10); });

            System.Windows.Forms.Panel baslik = new System.Windows.Forms.Panel();
            baslik.Dock = DockStyle.Top;
            baslik.Height = 64;
            baslik.BackColor = Tema.MenuZemin;
            Label baslikYazi = new Label();
            baslikYazi.Text = "DALSARIO Tech";
            baslikYazi.Font = new Font("Segoe UI", 16, FontStyle.Bold);
            baslikYazi.ForeColor = Color.White;
            baslikYazi.SetBounds(14, 8, 200, 32);
            Label altYazi = new Label();
            altYazi.Text = "SolidWorks üretim araçları";
            altYazi.Font = Tema.Kucuk;
            altYazi.ForeColor = Tema.MenuSoluk;
            altYazi.SetBounds(16, 38, 240, 18);
            baslik.Controls.Add(baslikYazi);
            baslik.Controls.Add(altYazi);
            // Added after all rows so that, being top-docked too, the header sits above them.
            Controls.Add(baslik);
        }

        /// <summary>
        /// Creates one 70-pixel row holding a button and its hint text, and attaches the click
        /// handler to the button; birincil is handed to Dugme unchanged.
        /// </summary>
        private void Islem(string text, string hint, bool birincil, EventHandler click)
        {
            System.Windows.Forms.Panel dis = new System.Windows.Forms.Panel();
            dis.Dock = DockStyle.Top;
            dis.Height = 70;
            dis.BackColor = Tema.Zemin;
            dis.Padding = new Padding(14, 10, 14, 0);

            Label ipucu = new Label();
            ipucu.Text = hint;
            ipucu.Dock = DockStyle.Top;
            ipucu.Height = 24;
            ipucu.AutoEllipsis = true;
            ipucu.Font = Tema.Kucuk;
            ipucu.ForeColor = Tema.Soluk;
            ipucu.Padding = new Padding(1, 4, 0, 0);
            dis.Controls.Add(ipucu);

            // Added after the hint, so top docking places the button above the hint line.
            Dugme dugme = new Dugme(text, birincil);
            dugme.Dock = DockStyle.Top;
            dugme.Click += click;
            dis.Controls.Add(dugme);

            Controls.Add(dis);
        }

        /// <summary>
        /// Numbers outside 0–10 do nothing. For example, 6 on a saved part at C:\a\b.sldprt
        /// launches with: donustur "C:\a\b.sldprt".
        /// </summary>
        internal void Komut(int no)
        {
            switch (no)
            {
                case 0: Calistir(""); break;
                case 1: EtkinBelgeyle("malzeme", false); break;
                case 2: EtkinBelgeyle("saclistesi", false); break;
                case 3: EtkinBelgeyle("sacdeg", false); break;
                case 4: EtkinBelgeyle("nesting", false); break;
                case 5: EtkinBelgeyle("profil", false); break;
                case 6: EtkinBelgeyle("donustur", true); break;
                case 7: Sac(); break;
                case 8: EtkinBelgeyle("ozellik", true); break;
                case 9: Calistir("parca"); break;
                case 10: EtkinBelgeyle("recete", false); break;
            }
        }

        /// <summary>
        /// Returns null after warning the user when there is no active document, when it has never
        /// been saved (empty path), or when it is a drawing and teknikResimOlur is false.
        /// </summary>
        private string EtkinYol(bool teknikResimOlur)
        {
            ModelDoc2 doc = sw.ActiveDoc as ModelDoc2;
            if (doc == null) { Uyar("Açık bir belge yok."); return null; }
            string yol = doc.GetPathName();
            if (string.IsNullOrEmpty(yol)) { Uyar("Belge henüz kaydedilmemiş. Önce kaydedin."); return null; }
            // In Komut, only "donustur" and "ozellik" accept drawings.
            if (!teknikResimOlur && doc.GetType() == (int)swDocumentTypes_e.swDocDRAWING)
            {
                Uyar("Bu işlev montaj ve parçada çalışır; teknik resimde çalışmaz.");
                return null;
            }
            return yol;
        }

        private void EtkinBelgeyle(string komut, bool teknikResimOlur)
        {
            string yol = EtkinYol(teknikResimOlur);
            if (yol != null) Calistir(komut + " \"" + yol + "\"");
        }

        /// <summary>
        /// Unlike EtkinBelgeyle, this does not warn: with no document or an unsaved one it launches
        /// plain "sac". Drawings are accepted, and the argument is the document's folder rather
        /// than the file.
        /// </summary>
        private void Sac()
        {
            ModelDoc2 doc = sw.ActiveDoc as ModelDoc2;
            string yol = doc != null ? doc.GetPathName() : null;
            if (string.IsNullOrEmpty(yol)) { Calistir("sac"); return; }
            string klasor = Path.GetDirectoryName(yol);
            // A drive root ends with a backslash, which is doubled so that it does not escape the
            // closing quote.
            Calistir("sac \"" + klasor + (klasor.EndsWith("\\") ? "\\" : "") + "\"");
        }

        /// <summary>
        /// Launches the process directly rather than through the shell. The handle is disposed at
        /// once and the code does not wait for the process to exit.
        /// </summary>
        private void Calistir(string args)
        {
            try
            {
                if (!File.Exists(exe)) { Uyar("Uygulama bulunamadı:\n" + exe); return; }
                ProcessStartInfo bilgi = new ProcessStartInfo(exe, args);
                bilgi.UseShellExecute = false;
                using (Process.Start(bilgi)) { }
            }
            catch (Exception e) { Uyar("Uygulama başlatılamadı:\n" + e.Message); }
        }

        /// <summary>
        /// Shared by every check and failure path to report problems with an OK-only information
        /// box.
        /// </summary>
        private static void Uyar(string msg) { MessageBox.Show(msg, "DALSARIO Tech", MessageBoxButtons.OK, MessageBoxIcon.Information); }
    }
}

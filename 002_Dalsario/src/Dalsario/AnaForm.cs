/*
 * Builds the main window: a left menu switches between thirteen pages, each page collects the
 * inputs for one or more commands, and a bottom area shows a status line, a progress strip and a
 * log. A run button calls Baslat, which checks the licence, turns the page's fields into an
 * argument list through Argumanlar (or through SdDegisiklikler for the sheet table edits) and
 * saves the remembered settings. It then disables every run button and starts the chosen Islev on
 * a background STA thread. Log lines and the final code and summary come back to the UI thread
 * through BeginInvoke, into Satir and Bitti. Shared state ties these steps together: running
 * blocks a second run, sonra and sonraHer carry a follow-up action into Bitti, and sdSatirlar and
 * sdIstek carry the sheet-variable rows through list, edit and apply. When a command comes from
 * the command line, Onayarla fills the fields and may set autoKomut, which the Shown handler
 * starts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace Dalsario
{
    /// <summary>Sol menülü ana pencere. İşlevler ayrı iş parçacığında; tüm arayüz ana iş parçacığında.</summary>
    internal class AnaForm : Form
    {
        /// <summary>
        /// The order of these keys is the page order: the index of a key is the index used for
        /// sayfalar, menu and the kaynaklar and hedefler arrays in Onayarla, so all of them must
        /// change together.
        /// </summary>
        private static readonly string[] Komutlar =
            { "recete", "malzeme", "sac", "saclistesi", "sacdeg", "nesting", "profil", "donustur", "ozellik", "parca", "erp", "ayarlar", "hakkinda" };

        /// <summary>
        /// Filter used by the Özellik page's file dialog; it accepts parts, assemblies and drawings
        /// together.
        /// </summary>
        private const string SwFilter = "SolidWorks dosyaları|*.sldprt;*.sldasm;*.slddrw";
        /// <summary>
        /// SayfaEn and SayfaBoy size each page before docking stretches it, and card widths are
        /// computed from SayfaEn. Kenar is both the left margin and the default x of Calistir,
        /// where it selects the primary button style. PcAlan is the number of measure fields on the
        /// Parça page, and N is the page and menu count, which must equal Komutlar.Length.
        /// </summary>
        private const int SayfaEn = 790, SayfaBoy = 544, Kenar = 28, PcAlan = 12, N = 13;

        /// <summary>
        /// Hosts all pages stacked on top of each other; SayfaSec decides which one is visible.
        /// </summary>
        private readonly Panel sayfaAlani = new Panel();
        /// <summary>
        /// Filled in the constructor in Komutlar order, index 0 to 12.
        /// </summary>
        private readonly Panel[] sayfalar = new Panel[N];
        /// <summary>
        /// Menu rows built by YanMenu; row i selects page i.
        /// </summary>
        private readonly MenuSatiri[] menu = new MenuSatiri[N];
        /// <summary>
        /// Every button made by Calistir is added here, so Baslat can disable all of them during a
        /// run and Bitti can enable them again.
        /// </summary>
        private readonly List<Dugme> calistirDugmeleri = new List<Dugme>();

        /// <summary>
        /// Read-only log that Satir appends to from the worker's posted messages and that Bitti
        /// appends the summary to.
        /// </summary>
        private readonly RichTextBox log = new RichTextBox();
        private readonly Label durum = new Label();
        private readonly Panel durumNoktasi = new Panel();
        /// <summary>
        /// Progress strip; Baslat sets Calisiyor to true and Bitti sets it back to false.
        /// </summary>
        private readonly IlerlemeSeridi serit = new IlerlemeSeridi();
        /// <summary>
        /// Stays hidden until Bitti finds an existing folder named in a run's summary.
        /// </summary>
        private readonly Dugme klasorAc = new Dugme("Çıktı klasörünü aç", false);
        /// <summary>
        /// Folder opened by klasorAc; Baslat clears it at the start of each run.
        /// </summary>
        private string sonKlasor;

        // ReceteSayfasi
        private readonly Girdi recDosya = new Girdi();
        /// <summary>
        /// Adds the --gorsel argument for the recete command when checked.
        /// </summary>
        private readonly CheckBox recGorsel = new CheckBox();
        // Sac
        private readonly Girdi sacKaynak = new Girdi(), sacHedef = new Girdi();
        /// <summary>
        /// Besides the Sac page, these boxes are also set by the --no-pdf, --dxf and --alt
        /// command-line options.
        /// </summary>
        private readonly CheckBox sacPdf = new CheckBox(), sacDxf = new CheckBox(), sacAlt = new CheckBox();
        // Özellik
        private readonly ListBox ozDosyalar = new ListBox();
        /// <summary>
        /// Also set by the --uzerine-yaz and --alt command-line options.
        /// </summary>
        private readonly CheckBox ozUzerine = new CheckBox(), ozAlt = new CheckBox();
        // Parça
        private readonly ComboBox pcSekil = new ComboBox();
        /// <summary>
        /// Labels and boxes for the measure fields. The shape's field list decides how many of them
        /// are visible and what each label says.
        /// </summary>
        private readonly Label[] pcEtiket = new Label[PcAlan];
        private readonly Girdi[] pcKutu = new Girdi[PcAlan];
        /// <summary>
        /// The preview PictureBox and the "Önizleme yok" label share the same bounds, and only one
        /// of them is visible at a time.
        /// </summary>
        private readonly PictureBox pcOnizleme = new PictureBox();
        private readonly Label pcOnizlemeYok = new Label();
        // Malzeme
        private readonly Girdi mlKaynak = new Girdi(), mlHedef = new Girdi(), mlSutun = new Girdi();
        /// <summary>
        /// The selected index (0 to 2) picks the --tur value in Argumanlar and is saved under the
        /// malzeme.tur key.
        /// </summary>
        private readonly ComboBox mlTur = new ComboBox();
        // SacListesi
        private readonly Girdi slKaynak = new Girdi(), slHedef = new Girdi();
        /// <summary>
        /// Each unchecked box in this group adds a negative option (--plakasiz, --gorselsiz), while
        /// slAlt adds --alt when checked.
        /// </summary>
        private readonly CheckBox slPlaka = new CheckBox(), slGorsel = new CheckBox(), slAlt = new CheckBox();
        // SacDegisken
        private readonly Girdi sdKaynak = new Girdi();
        /// <summary>
        /// Editable table of sheet parts. Each row's Tag holds its Islevler.SacSatir, and the cell
        /// values are compared with that object to find edits.
        /// </summary>
        private readonly DataGridView sdTablo = new DataGridView();
        /// <summary>
        /// Rows from the last listing. The worker thread replaces this list in SdListeleIslev, and
        /// SdUygulandi updates the same objects in place after an apply.
        /// </summary>
        private List<Islevler.SacSatir> sdSatirlar = new List<Islevler.SacSatir>();
        /// <summary>
        /// Change requests built by SdDegisiklikler just before an apply. The worker reads them in
        /// SdUygulaIslev, and the UI thread reads them again in SdUygulandi.
        /// </summary>
        private List<Islevler.SacSatir> sdIstek;
        /// <summary>
        /// Position i in the array from SdIlk is written to table column SdSutun[i]. For example,
        /// ilk[2] (thickness) goes to column 4 and ilk[4] (K factor) goes to column 6.
        /// </summary>
        private static readonly int[] SdSutun = { 0, 1, 4, 5, 6 };   // ad, konfig, kalınlık, radyus, K
        // Nesting
        private readonly Girdi nsKaynak = new Girdi(), nsHedef = new Girdi();
        /// <summary>
        /// These fields stay null until NestingSayfasi assigns them through Kucuk, and Argumanlar
        /// reads them.
        /// </summary>
        private Girdi nsBoy, nsEn, nsBosluk, nsKenar, nsTakim;
        private readonly CheckBox nsDon = new CheckBox(), nsPlaka = new CheckBox(), nsAlt = new CheckBox();
        // Profil
        private readonly Girdi prKaynak = new Girdi(), prHedef = new Girdi();
        /// <summary>
        /// Assigned through Kucuk in ProfilSayfasi; prBoy, prTestere and prUc are read only for the
        /// profilopt command.
        /// </summary>
        private Girdi prAnahtar, prBoy, prTestere, prUc;
        // Donustur
        private readonly Girdi dnKaynak = new Girdi(), dnHedef = new Girdi();
        /// <summary>
        /// One checkbox per entry of Islevler.Donustur.Bicimler, matched by index with BicimAdlari
        /// for the caption.
        /// </summary>
        private readonly CheckBox[] dnBicim = new CheckBox[Islevler.Donustur.Bicimler.Length];
        private readonly CheckBox dnParca = new CheckBox(), dnResim = new CheckBox(), dnAlt = new CheckBox();
        // Erp
        private readonly Girdi erKaynak = new Girdi(), erHedef = new Girdi();
        /// <summary>
        /// Built by hand in ErpSayfasi and not registered in ayarli, so its text is never written
        /// by AyarlariKaydet.
        /// </summary>
        private Girdi erAnahtar;

        /// <summary>
        /// Maps each remembered input box to its settings key; AyarlariKaydet writes the trimmed
        /// text of every entry.
        /// </summary>
        private readonly Dictionary<Girdi, string> ayarli = new Dictionary<Girdi, string>();

        private Action sonra;                 // başarılı bitişte çağrılır
        private bool sonraHer;                // evetse başarısızlıkta da
        private string autoKomut;             // açılışta argümanla gelen komut
        /// <summary>
        /// Set to true in Baslat and to false in Bitti. It guards Baslat against a second run,
        /// makes FormClosing ask for confirmation, and limits Satir's status updates to an active
        /// run.
        /// </summary>
        private bool running;

        /// <summary>
        /// komut and args are the command-line request; when komut is null, Onayarla leaves the
        /// form in its default state.
        /// </summary>
        public AnaForm(string komut, string[] args)
        {
            Text = "DALSARIO Tech";
            Font = Tema.Govde;
            ForeColor = Tema.Yazi;
            BackColor = Tema.Zemin;
            ClientSize = new Size(1000, 758);
            MinimumSize = new Size(920, 720);
            StartPosition = FormStartPosition.CenterScreen;
            // If the icon cannot be taken from the executable, the error is swallowed and the
            // default form icon stays.
            try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }

            var ic = new Panel { Dock = DockStyle.Fill, BackColor = Tema.Zemin };
            sayfaAlani.Dock = DockStyle.Fill;
            sayfaAlani.BackColor = Tema.Zemin;

            // Every page builder must run before SayfaSec and Onayarla, because both of those
            // touch the page controls.
            sayfalar[0] = ReceteSayfasi();
            sayfalar[1] = MalzemeSayfasi();
            sayfalar[2] = SacSayfasi();
            sayfalar[3] = SacListesiSayfasi();
            sayfalar[4] = SacDegiskenSayfasi();
            sayfalar[5] = NestingSayfasi();
            sayfalar[6] = ProfilSayfasi();
            sayfalar[7] = DonusturSayfasi();
            sayfalar[8] = OzellikSayfasi();
            sayfalar[9] = ParcaSayfasi();
            sayfalar[10] = ErpSayfasi();
            sayfalar[11] = AyarlarSayfasi();
            sayfalar[12] = HakkindaSayfasi();
            // Pages are docked on top of each other and all start hidden; SayfaSec(0) shows the
            // first one.
            foreach (var sayfa in sayfalar) { sayfa.Dock = DockStyle.Fill; sayfa.Visible = false; sayfaAlani.Controls.Add(sayfa); }

            // WinForms docks controls from the back of the z-order forward. BringToFront therefore
            // makes the fill panels dock last and take whatever space the bottom log area and the
            // left menu leave.
            ic.Controls.Add(sayfaAlani);
            ic.Controls.Add(GunlukAlani());
            sayfaAlani.BringToFront();
            Controls.Add(ic);
            Controls.Add(YanMenu());
            ic.BringToFront();

            // Shows the ERP Reçete page unless Onayarla later picks another page.
            SayfaSec(0);
            // Must come after the pages are built, because it writes into their fields and may
            // switch the page.
            Onayarla(komut, args);

            // The automatic start waits for Shown, so the window exists and BeginInvoke has a
            // handle before the worker thread posts back.
            Shown += delegate { if (autoKomut != null) Baslat(autoKomut); };
            // Settings are saved before the confirmation question, so they are written even if the
            // user then cancels the close.
            FormClosing += delegate(object s, FormClosingEventArgs e) {
                AyarlariKaydet();
                if (running && MessageBox.Show(this, "İşlem sürüyor. Yine de kapatılsın mı?", "DALSARIO Tech",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                    e.Cancel = true;
            };
        }

        // ---------------------------------------------------------------
        // Yan menü
        // ---------------------------------------------------------------
        private Panel YanMenu()
        {
            // Left menu, 210 px wide, holding the brand labels, the thirteen menu rows and the
            // version label.
            var yan = new Panel { Dock = DockStyle.Left, Width = 210, BackColor = Tema.MenuZemin };

            var marka = new Label { Text = "DALSARIO Tech", Font = Tema.Logo, ForeColor = Color.White };
            marka.SetBounds(20, 22, 170, 40);
            var altMarka = new Label { Text = "SolidWorks üretim araçları", Font = Tema.Kucuk, ForeColor = Tema.MenuSoluk };
            altMarka.SetBounds(22, 62, 180, 18);
            yan.Controls.Add(marka);
            yan.Controls.Add(altMarka);

            // glif and ad run in parallel with the page indices: entry i becomes menu row i.
            string[] glif = { "\uE8FD", "\uE8A9", "\uE8B7", "\uEA37", "\uE9E9", "\uF0E2", "\uE8C6", "\uE8AB", "\uE8EC", "\uE70F", "\uE774", "\uE713", "\uE946" };
            string[] ad = { "ERP Reçete", "Malzeme Listesi", "Sac DWG / PDF", "Sac Listesi", "Sac Değişkenleri", "Nesting", "Profil Kesim", "Dönüştür", "Özel Özellik", "Parça Çiz", "ERP Bağlantı", "Ayarlar", "Hakkında" };
            for (int i = 0; i < N; i++)
            {
                int idx = i;
                menu[i] = new MenuSatiri(glif[i], ad[i]);
                // Rows 0 to 10 stack from y = 98 in 40 px steps, so row 10 sits at 498. Rows 11
                // and 12 get 0 here and are placed from the bottom in the Resize handler.
                menu[i].SetBounds(0, i < 11 ? 98 + i * 40 : 0, 210, 38);
                menu[i].Click += delegate { SayfaSec(idx); };
                yan.Controls.Add(menu[i]);
            }
            // Bottom anchoring keeps the Ayarlar and Hakkında rows pinned to the lower edge.
            menu[12].Anchor = menu[11].Anchor = AnchorStyles.Bottom | AnchorStyles.Left;

            var surum = new Label { Text = "sürüm " + Program.Surum, Font = Tema.Kucuk, ForeColor = Tema.MenuSoluk };
            surum.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            yan.Controls.Add(surum);
            // Places the last two rows and the version label from the panel height. At a height of
            // 758, row 12 sits at 680, row 11 at 640 and the version label at 726.
            yan.Resize += delegate
            {
                menu[12].Top = yan.Height - 78;
                menu[11].Top = yan.Height - 118;
                surum.SetBounds(22, yan.Height - 32, 180, 18);
            };
            return yan;
        }

        // ---------------------------------------------------------------
        // Günlük alanı (alt tarafta)
        // ---------------------------------------------------------------
        private Panel GunlukAlani()
        {
            // Bottom area, 214 px high, holding the status band, the progress strip and the log.
            var g = new Panel { Dock = DockStyle.Bottom, Height = 214, BackColor = Tema.GunlukZemin };

            // Not: Dock=Top öğeleri tersten eklenmeli — en son eklenen en üsttedir.
            var durumBant = new Panel { Dock = DockStyle.Top, Height = 44, BackColor = Tema.Kart };
            // Small dot whose colour is its ForeColor, which Durum sets; the Paint handler draws
            // it as a 9 px circle.
            durumNoktasi.SetBounds(Kenar, 17, 10, 10);
            durumNoktasi.Paint += delegate(object s, PaintEventArgs e)
            {
                e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                // The brush is made per paint from the current ForeColor and disposed right away.
                using (var f = new SolidBrush(durumNoktasi.ForeColor))
                    e.Graphics.FillEllipse(f, 0, 0, 9, 9);
            };
            durum.SetBounds(46, 0, 500, 44);
            durum.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            durum.TextAlign = ContentAlignment.MiddleLeft;
            durum.Font = Tema.Etiket;
            durum.AutoEllipsis = true;
            klasorAc.SetBounds(602, 6, 160, 32);
            klasorAc.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            klasorAc.Visible = false;
            klasorAc.Click += delegate
            {
                // Explorer is started only if the remembered folder still exists; any failure to
                // start it is ignored.
                try { if (sonKlasor != null && Directory.Exists(sonKlasor)) Process.Start("explorer.exe", "\"" + sonKlasor + "\""); }
                catch { }
            };
            durumBant.Size = new Size(SayfaEn, 44);
            durumBant.Controls.Add(durumNoktasi);
            durumBant.Controls.Add(durum);
            durumBant.Controls.Add(klasorAc);
            // Keeps the button above the status label, whose bounds can reach under it.
            klasorAc.BringToFront();

            serit.Dock = DockStyle.Top;

            var gunluk = new Panel { Dock = DockStyle.Fill, BackColor = Tema.GunlukZemin, Padding = new Padding(24, 10, 6, 8) };
            log.Dock = DockStyle.Fill;
            log.ReadOnly = true;
            log.BorderStyle = BorderStyle.None;
            log.ScrollBars = RichTextBoxScrollBars.Vertical;
            log.DetectUrls = false;
            log.Text = "İşlem günlüğü burada görünür.";
            log.Font = Tema.Konsol;
            log.BackColor = Tema.GunlukZemin;
            log.ForeColor = Tema.GunlukYazi;
            log.TabStop = false;
            gunluk.Controls.Add(log);

            // Following the note above, durumBant is added after serit so it ends up at the very
            // top. gunluk is then brought to front so its Fill docking takes the rest.
            g.Controls.Add(gunluk);
            g.Controls.Add(serit);
            g.Controls.Add(durumBant);
            gunluk.BringToFront();

            // Initial neutral status, shown before any run.
            Durum("Hazır", Tema.Soluk);
            return g;
        }

        /// <summary>
        /// Shows only page i and highlights only menu row i. An index outside 0 to N-1 would hide
        /// every page.
        /// </summary>
        private void SayfaSec(int i)
        {
            for (int k = 0; k < N; k++) { sayfalar[k].Visible = (k == i); menu[k].Secili = (k == i); }
        }

        private void Durum(string text, Color renk)
        {
            durum.Text = text;
            // Tema.Soluk counts as the neutral state: the text keeps the normal Yazi colour and
            // only the dot turns Soluk. Any other colour is applied to both.
            durum.ForeColor = (renk == Tema.Soluk) ? Tema.Yazi : renk;
            durumNoktasi.ForeColor = renk;
            // The dot is painted by hand, so it must be invalidated to show the new colour.
            durumNoktasi.Invalidate();
        }

        // ---------------------------------------------------------------
        // Sayfa yardımcıları
        // ---------------------------------------------------------------
        private Kart Sayfa(out Panel sayfa, string baslik, string aciklama, int kartBoy)
        {
            sayfa = new Panel { Size = new Size(SayfaEn, SayfaBoy), BackColor = Tema.Zemin };
            var t = new Label { Text = baslik, Font = Tema.Baslik, ForeColor = Tema.Yazi };
            t.SetBounds(Kenar - 3, 20, 734, 36);
            var a = new Label { Text = aciklama, Font = Tema.Govde, ForeColor = Tema.Soluk };
            a.SetBounds(Kenar, 56, 734, 20);
            a.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            a.AutoEllipsis = true;
            var kart = new Kart();
            kart.SetBounds(Kenar, 90, 734, kartBoy);
            kart.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            sayfa.Controls.Add(t); sayfa.Controls.Add(a); sayfa.Controls.Add(kart);
            return kart;
        }

        /// <summary>
        /// The run button's y of 258 is the card's top (90) plus its height (150) plus an 18 px
        /// gap. The other pages follow the same rule.
        /// </summary>
        private Panel ReceteSayfasi()
        {
            Panel sayfa;
            var kart = Sayfa(out sayfa, "ERP Reçete", "Montaj ya da parçanın malzeme listesinden ERP stok kartı ve reçete Excel'i üretir.", 150);
            Etiket(kart, "Montaj ya da parça", 20, 18);
            Yol(kart, recDosya, 42, delegate { DosyaSec(recDosya, "Montaj ve parça|*.sldasm;*.sldprt"); });
            // Only the first dropped path is used.
            Surukle(recDosya.Kutu, delegate(string[] f) { recDosya.Deger = f[0]; });
            Onay(kart, recGorsel, "Parçaların (izometrik) ve teknik resimlerin görsellerini de kaydet", 20, 92, true);
            Ipucu(kart, "Dosya salt okunur açılır, kaydedilmez. Dosyayı kutuya sürükleyip bırakabilirsiniz.", 20, 118);
            Calistir(sayfa, "Reçete Oluştur", 258, "recete");
            return sayfa;
        }

        /// <summary>
        /// The source may be a folder or a single part, and the target folder is required by
        /// Argumanlar.
        /// </summary>
        private Panel SacSayfasi()
        {
            Panel sayfa;
            var kart = Sayfa(out sayfa, "Sac DWG / PDF", "Klasördeki sac parçaların açınım çizimlerini ve teknik resim PDF'lerini toplu alır.", 218);
            Etiket(kart, "Sac parçaların klasörü (ya da tek bir parça)", 20, 18);
            Yol(kart, sacKaynak, 42, delegate { KlasorSec(sacKaynak, "Sac parçaların bulunduğu klasörü seçin"); });
            Surukle(sacKaynak.Kutu, delegate(string[] f) { sacKaynak.Deger = f[0]; });
            Etiket(kart, "Kayıt klasörü", 20, 88);
            Yol(kart, sacHedef, 112, delegate { KlasorSec(sacHedef, "DWG ve PDF dosyalarının kaydedileceği klasörü seçin"); });
            Surukle(sacHedef.Kutu, delegate(string[] f) { sacHedef.Deger = f[0]; });
            Onay(kart, sacPdf, "Teknik resim PDF'lerini de al", 20, 164, true);
            Onay(kart, sacDxf, "DWG yerine DXF üret", 250, 164, false);
            Onay(kart, sacAlt, "Alt klasörleri de işle", 440, 164, false);
            Ipucu(kart, "Sac özelliği olmayan düz plakalarda en büyük yüzeyin dış hattı alınır.", 20, 190);
            Calistir(sayfa, "DWG / PDF Al", 326, "sac");
            return sayfa;
        }

        /// <summary>
        /// Builds the file list, with add, add-folder and remove buttons to its right and the two
        /// option boxes below it.
        /// </summary>
        private Panel OzellikSayfasi()
        {
            Panel sayfa;
            var kart = Sayfa(out sayfa, "Özel Özellik", "Şablondaki eksik özel özellikleri kasadan alınmış dosyalara ekler; var olan değerlere dokunmaz.", 252);
            Etiket(kart, "Dosyalar ve klasörler", 20, 18);
            var liste = new Panel { BackColor = Tema.GirdiCizgi, Padding = new Padding(1) };
            // List width is 734 − 40 − 142 = 552, which leaves room for the 134 px side buttons
            // that YanDugme aligns to the right edge.
            liste.SetBounds(20, 42, kart.Width - 40 - 142, 150);
            liste.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            ozDosyalar.Dock = DockStyle.Fill;
            ozDosyalar.BorderStyle = BorderStyle.None;
            ozDosyalar.IntegralHeight = false;
            ozDosyalar.HorizontalScrollbar = true;
            ozDosyalar.SelectionMode = SelectionMode.MultiExtended;
            ozDosyalar.Font = Tema.Govde;
            liste.Controls.Add(ozDosyalar);
            kart.Controls.Add(liste);
            // Every dropped path is added, and OzEkle skips any that are already listed.
            Surukle(ozDosyalar, delegate(string[] f) { foreach (var s in f) OzEkle(s); });

            YanDugme(kart, "Dosya ekle…", 42, delegate
            {
                using (var d = new OpenFileDialog())
                {
                    d.Filter = SwFilter; d.Multiselect = true;
                    if (d.ShowDialog(this) == DialogResult.OK) foreach (var f in d.FileNames) OzEkle(f);
                }
            });
            YanDugme(kart, "Klasör ekle…", 80, delegate
            {
                using (var d = new FolderBrowserDialog())
                    if (d.ShowDialog(this) == DialogResult.OK) OzEkle(d.SelectedPath);
            });
            YanDugme(kart, "Seçileni çıkar", 118, delegate
            {
                // Goes from the last selected entry to the first, so removing one item does not
                // shift the positions of the entries still to be removed.
                for (int i = ozDosyalar.SelectedIndices.Count - 1; i >= 0; i--) ozDosyalar.Items.RemoveAt(ozDosyalar.SelectedIndices[i]);
            });

            Onay(kart, ozUzerine, "Var olan değerleri de şablondakiyle değiştir", 20, 204, false);
            Onay(kart, ozAlt, "Alt klasörleri de işle", 360, 204, false);
            Ipucu(kart, "Salt okunur (kasadan alınmamış) dosyalar atlanır. Dosyaları listeye sürükleyip bırakabilirsiniz.", 20, 226);
            Calistir(sayfa, "Özellikleri Yükle", 360, "ozellik");
            return sayfa;
        }

        /// <summary>
        /// Builds the shape picker, a grid of measure fields, and a preview column on the right.
        /// </summary>
        private Panel ParcaSayfasi()
        {
            Panel sayfa;
            var kart = Sayfa(out sayfa, "Parça Çiz", "Şekli seçin, ölçüleri milimetre olarak girin. Parça şablondan oluşturulur ve SolidWorks'te açık bırakılır.", 380);

            Etiket(kart, "Şekil", 20, 18);
            pcSekil.DropDownStyle = ComboBoxStyle.DropDownList;
            pcSekil.FlatStyle = FlatStyle.System;
            pcSekil.Font = Tema.Govde;
            // Items are added in ParcaIslem.Sekiller order, so SelectedIndex can index that array
            // directly here and in Argumanlar.
            foreach (var s in ParcaCiz.ParcaIslem.Sekiller) pcSekil.Items.Add(s.Ad);
            pcSekil.SetBounds(20, 42, 444, 28);
            pcSekil.MaxDropDownItems = 18;
            kart.Controls.Add(pcSekil);

            for (int i = 0; i < PcAlan; i++)
            {
                // Two columns and six rows: i % 2 picks x = 20 or 248, and i / 2 picks the row.
                // Field 11, for example, lands at x = 248 and y = 82 + 5 × 48 = 322, with its box
                // 17 px below the label.
                int kx = 20 + (i % 2) * 228, ky = 82 + (i / 2) * 48;
                pcEtiket[i] = new Label();
                pcEtiket[i].SetBounds(kx, ky, 216, 17);
                pcEtiket[i].Font = Tema.Kucuk;
                pcEtiket[i].ForeColor = Tema.Soluk;
                pcEtiket[i].AutoEllipsis = true;
                pcKutu[i] = new Girdi();
                pcKutu[i].SetBounds(kx, ky + 17, 216, 28);
                pcKutu[i].Padding = new Padding(9, 5, 9, 0);
                kart.Controls.Add(pcEtiket[i]);
                kart.Controls.Add(pcKutu[i]);
            }

            // Önizleme sağ sütunda — ölçü alanlarıyla hiç çakışmıyor.
            const int onX = 482;
            // On a 734 px card this gives 734 − 482 − 20 = 232 px for the preview.
            int onGen = kart.Width - onX - 20;
            pcOnizleme.SetBounds(onX, 42, onGen, 150);
            pcOnizleme.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            pcOnizleme.SizeMode = PictureBoxSizeMode.Zoom;
            pcOnizleme.BackColor = Color.FromArgb(241, 245, 249);
            pcOnizlemeYok.SetBounds(onX, 42, onGen, 150);
            pcOnizlemeYok.Anchor = pcOnizleme.Anchor;
            pcOnizlemeYok.Text = "Önizleme yok";
            pcOnizlemeYok.ForeColor = Tema.Soluk;
            pcOnizlemeYok.BackColor = Color.FromArgb(241, 245, 249);
            pcOnizlemeYok.TextAlign = ContentAlignment.MiddleCenter;
            kart.Controls.Add(pcOnizleme);
            kart.Controls.Add(pcOnizlemeYok);
            var notu = new Label
            {
                Text = "Önizleme örnek ölçülerle çizilmiştir.\r\n\r\nBoş bırakılan isteğe bağlı ölçüler uygulanmaz. " +
                       "Ölçüler çizimden önce denetlenir; sığmayan delik ya da fazla büyük radyus gibi durumlarda parça çizilmez ve nedeni bildirilir.",
                Font = Tema.Kucuk, ForeColor = Tema.Soluk
            };
            notu.SetBounds(onX, 200, onGen, 150);
            notu.Anchor = pcOnizleme.Anchor;
            kart.Controls.Add(notu);

            // Shows as many fields as the shape defines and relabels them, clears every box
            // including the hidden ones, then loads that shape's preview.
            pcSekil.SelectedIndexChanged += delegate
            {
                var m = ParcaCiz.ParcaIslem.Sekiller[pcSekil.SelectedIndex];
                for (int i = 0; i < PcAlan; i++)
                {
                    bool vis = i < m.Alanlar.Length;
                    pcEtiket[i].Visible = pcKutu[i].Visible = vis;
                    if (vis) pcEtiket[i].Text = m.Alanlar[i].Etiket;
                    pcKutu[i].Deger = "";
                }
                OnizlemeYukle(m.Kod);
            };
            // Setting the index fires the handler above, so the first shape's labels and preview
            // exist from the start. This requires Sekiller to be non-empty.
            pcSekil.SelectedIndex = 0;
            Calistir(sayfa, "Parçayı Çiz", 488, "parca");
            return sayfa;
        }

        /// <summary>
        /// Source, target, list type and a free column list, where the column order the user types
        /// is kept.
        /// </summary>
        private Panel MalzemeSayfasi()
        {
            Panel sayfa;
            var kart = Sayfa(out sayfa, "Malzeme Listesi", "Malzeme listesini seçtiğiniz sütunlarla ve görsellerle Excel'e yazar.", 300);
            Etiket(kart, "Montaj, parça ya da klasör", 20, 18);
            Kaynak(kart, mlKaynak, 42);
            Etiket(kart, "Kayıt klasörü", 20, 88);
            Hedef(kart, mlHedef, 112, "malzeme.hedef");

            Etiket(kart, "Liste türü", 20, 158);
            mlTur.DropDownStyle = ComboBoxStyle.DropDownList;
            mlTur.FlatStyle = FlatStyle.System;
            mlTur.Font = Tema.Govde;
            mlTur.Items.AddRange(new object[] { "Yalnızca parçalar (toplam adet)", "Üst seviye bileşenler", "Tüm seviyeler (girintili)" });
            mlTur.SetBounds(20, 182, 236, 28);
            // The saved type is restored only if it parses as an integer from 0 to 2; anything
            // else falls back to 0.
            int tur; mlTur.SelectedIndex = int.TryParse(Islevler.Ayar.Al("malzeme.tur", "0"), out tur) && tur >= 0 && tur < 3 ? tur : 0;
            kart.Controls.Add(mlTur);
            Etiket(kart, "Sütunlar (virgülle ayırın; yazdığınız sırayla)", 270, 158);
            // The column list is remembered under malzeme.sutun, and the given text is used when
            // no saved value exists.
            Ayarli(mlSutun, "malzeme.sutun", "Sıra, Görsel, Parça Adı, Adet, Malzeme, Ölçü, Ağırlık, Toplam Ağırlık");
            mlSutun.SetBounds(270, 180, kart.Width - 290, 32);
            mlSutun.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            kart.Controls.Add(mlSutun);
            Ipucu(kart, "Hazır sütunlar: Sıra, Görsel, Parça Adı, Konfigürasyon, Adet, Malzeme, Ağırlık, Toplam Ağırlık, Ölçü, Kalınlık, Tür, Seviye, Dosya Yolu", 20, 226);
            Ipucu(kart, "Bunların dışında yazdığınız her ad özel özellik sayılır (örnek: Urun_Kodu). Görsel istemiyorsanız \"Görsel\" sütununu silin.", 20, 246);
            Ipucu(kart, "Dosyalar salt okunur açılır, kaydedilmez.", 20, 270);
            Calistir(sayfa, "Listeyi Oluştur", 408, "malzeme");
            return sayfa;
        }

        /// <summary>
        /// Each box in this group controls one option: the negative options are added when a box is
        /// unchecked, and --alt when slAlt is checked.
        /// </summary>
        private Panel SacListesiSayfasi()
        {
            Panel sayfa;
            var kart = Sayfa(out sayfa, "Sac Listesi", "Sac parçaları kalınlık, malzeme, açınım ölçüsü, adet ve görselleriyle Excel'e listeler.", 218);
            Etiket(kart, "Montaj, parça ya da klasör", 20, 18);
            Kaynak(kart, slKaynak, 42);
            Etiket(kart, "Kayıt klasörü", 20, 88);
            Hedef(kart, slHedef, 112, "saclistesi.hedef");
            Onay(kart, slPlaka, "Sac özelliği olmayan düz plakaları da al", 20, 164, true);
            Onay(kart, slGorsel, "Görselleri ekle", 300, 164, true);
            Onay(kart, slAlt, "Alt klasörleri de işle", 440, 164, false);
            Ipucu(kart, "Açınım ölçüsü için her parçanın açınımı alınır; parça başına birkaç saniye sürer. İkinci sayfada malzeme-kalınlık özeti bulunur.", 20, 190);
            Calistir(sayfa, "Listeyi Oluştur", 326, "saclistesi");
            return sayfa;
        }

        // ---- Sac Değişkenlerini Göster/Değiştir ----------------------------
        private Panel SacDegiskenSayfasi()
        {
            Panel sayfa;
            var kart = Sayfa(out sayfa, "Sac Değişkenleri", "Sac parçaları listeler; ad, konfigürasyon, kalınlık, büküm radyüsü ve K faktörünü tablodan değiştirirsiniz.", 372);
            Etiket(kart, "Montaj, parça ya da klasör", 20, 18);
            Kaynak(kart, sdKaynak, 42);

            var cerceve = new Panel { BackColor = Tema.GirdiCizgi, Padding = new Padding(1) };
            cerceve.SetBounds(20, 86, kart.Width - 40, 242);
            cerceve.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            var t = sdTablo;
            t.Dock = DockStyle.Fill;
            t.BorderStyle = BorderStyle.None;
            t.BackgroundColor = Color.White;
            t.GridColor = Tema.Cizgi;
            t.Font = Tema.Govde;
            t.RowHeadersVisible = false;
            t.AllowUserToAddRows = t.AllowUserToDeleteRows = t.AllowUserToResizeRows = false;
            t.SelectionMode = DataGridViewSelectionMode.CellSelect;
            t.CellBorderStyle = DataGridViewCellBorderStyle.SingleHorizontal;
            t.EnableHeadersVisualStyles = false;
            t.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
            t.ColumnHeadersDefaultCellStyle.BackColor = Color.FromArgb(241, 245, 249);
            t.ColumnHeadersDefaultCellStyle.ForeColor = Tema.Yazi;
            t.ColumnHeadersDefaultCellStyle.Font = Tema.Etiket;
            t.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            t.ColumnHeadersHeight = 32;
            t.RowTemplate.Height = 28;
            t.DefaultCellStyle.SelectionBackColor = Color.FromArgb(219, 234, 254);
            t.DefaultCellStyle.SelectionForeColor = Tema.Yazi;
            string[] adlar = { "Parça", "Konfigürasyon", "Adet", "Malzeme", "Kalınlık", "Radyus", "K faktörü", "Durum" };
            // A width of 0 means the column fills the remaining space, which only the Parça column
            // does.
            int[] gen = { 0, 92, 44, 96, 72, 66, 72, 88 };
            for (int i = 0; i < adlar.Length; i++)
            {
                DataGridViewColumn c;
                // Column 1 holds configurations as a drop-down; its button is drawn only in the
                // current cell.
                if (i == 1) c = new DataGridViewComboBoxColumn { FlatStyle = FlatStyle.Flat, DisplayStyle = DataGridViewComboBoxDisplayStyle.DropDownButton, DisplayStyleForCurrentCellOnly = true };
                else c = new DataGridViewTextBoxColumn();
                c.HeaderText = adlar[i];
                c.SortMode = DataGridViewColumnSortMode.NotSortable;
                // Adet, Malzeme and Durum are display-only; every other column can be edited
                // unless SdDoldur locks the row.
                c.ReadOnly = (i == 2 || i == 3 || i == 7);
                if (gen[i] > 0) c.Width = gen[i]; else c.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                if (i == 2 || i >= 4 && i <= 6) c.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                t.Columns.Add(c);
            }
            // Grid data errors, such as a combo value that is not in its item list, are suppressed
            // instead of raising a dialog.
            t.DataError += delegate(object o, DataGridViewDataErrorEventArgs e) { e.ThrowException = false; };
            t.EditMode = DataGridViewEditMode.EditOnKeystrokeOrF2;
            // A double-click on a data row starts editing; header clicks have RowIndex −1 and are
            // skipped.
            t.CellDoubleClick += delegate(object o, DataGridViewCellEventArgs e) { if (e.RowIndex >= 0) t.BeginEdit(true); };
            // Once an edit is committed, the row is recoloured to mark cells that now differ from
            // the listed values.
            t.CellEndEdit += delegate(object o, DataGridViewCellEventArgs e) { SdBoya(e.RowIndex); };
            cerceve.Controls.Add(t);
            kart.Controls.Add(cerceve);

            Ipucu(kart, "Ölçüler mm. Değiştirmek için hücreye çift tıklayın. Kaynak montajsa ad ve konfigürasyon montajda değişir. Yalnızca yazılabilir (kasadan alınmış) dosyalar değiştirilir ve kaydedilir; diğerleri atlanır.", 20, 340);
            Calistir(sayfa, "Listele", 480, "sacdeg");
            // Both buttons sit at y = 480, and x = 230 gives the second one the non-primary style.
            Calistir(sayfa, "Değişiklikleri Uygula", 480, "sacdeg-uygula", 230);
            return sayfa;
        }

        /// <summary>
        /// NaN means no value and gives an empty string; other values are formatted with the
        /// culture in Cekirdek.Sw.Tr. With "0.###", 2.0 gives "2" and 1.23456 gives 1.235 with that
        /// culture's decimal separator.
        /// </summary>
        private static string SdYaz(double v, string bicim)
        {
            return double.IsNaN(v) ? "" : v.ToString(bicim, Cekirdek.Sw.Tr);
        }

        /// <summary>
        /// Returns the five listed values in SdSutun order: name, configuration, thickness, radius
        /// and K. When KFaktor is NaN, the K slot shows the BukumTuru text. SdBoya and
        /// SdDegisiklikler both use this array as the baseline for spotting edits.
        /// </summary>
        private static string[] SdIlk(Islevler.SacSatir r)
        {
            return new[] { Path.GetFileNameWithoutExtension(r.Yol), r.Konfig ?? "", SdYaz(r.Kalinlik, "0.###"),
                SdYaz(r.Radyus, "0.###"), double.IsNaN(r.KFaktor) ? r.BukumTuru : SdYaz(r.KFaktor, "0.####") };
        }

        /// <summary>
        /// Runs on the UI thread from Bitti after a successful listing, and rebuilds every row from
        /// sdSatirlar.
        /// </summary>
        private void SdDoldur()
        {
            sdTablo.Rows.Clear();
            foreach (var r in sdSatirlar)
            {
                int i = sdTablo.Rows.Add();
                var row = sdTablo.Rows[i];
                // The Tag keeps the row linked to its SacSatir for later comparison and updates.
                row.Tag = r;
                SdSatirYaz(row);
                if (r.SaltOkunur)
                {
                    // In read-only rows every cell is locked, except the configuration cell when
                    // the row has a Montaj; that cell stays editable and keeps the normal text
                    // colour.
                    for (int k = 0; k < row.Cells.Count; k++) row.Cells[k].ReadOnly = !(k == 1 && r.Montaj != null);
                    row.DefaultCellStyle.ForeColor = Tema.Soluk;
                    if (r.Montaj != null) row.Cells[1].Style.ForeColor = Tema.Yazi;
                }
                else row.Cells[7].Style.ForeColor = Tema.Basari;
            }
        }

        /// <summary>
        /// Writes a row's cells from its Tag's current values, so it serves both the first fill and
        /// the refresh after an apply.
        /// </summary>
        private void SdSatirYaz(DataGridViewRow row)
        {
            var r = (Islevler.SacSatir)row.Tag;
            var ilk = SdIlk(r);
            var c = (DataGridViewComboBoxCell)row.Cells[1];
            // The drop-down is rebuilt from Konfigler, and the current value is added if it is
            // missing, so the cell value is always one of the items.
            c.Items.Clear();
            foreach (var k in r.Konfigler) c.Items.Add(k);
            if (!c.Items.Contains(ilk[1])) c.Items.Add(ilk[1]);
            for (int i = 0; i < SdSutun.Length; i++) row.Cells[SdSutun[i]].Value = ilk[i];
            row.Cells[2].Value = r.Adet;
            row.Cells[3].Value = r.Malzeme;
            row.Cells[7].Value = r.SaltOkunur ? "Salt okunur" : "Yazılabilir";
        }

        /// <summary>
        /// Ignores indexes outside the table and rows with no SacSatir Tag, so it can be called for
        /// any row index.
        /// </summary>
        private void SdBoya(int ri)
        {
            if (ri < 0 || ri >= sdTablo.Rows.Count) return;
            var row = sdTablo.Rows[ri];
            if (!(row.Tag is Islevler.SacSatir r)) return;
            var ilk = SdIlk(r);
            for (int i = 0; i < SdSutun.Length; i++)
            {
                var cell = row.Cells[SdSutun[i]];
                // Cells are compared as trimmed text against the baseline. With a baseline of "2",
                // " 2 " is not a change, while "2.5" turns the cell yellow and bold.
                bool d = (Convert.ToString(cell.Value) ?? "").Trim() != ilk[i];
                cell.Style.BackColor = d ? Color.FromArgb(254, 249, 195) : Color.Empty;
                cell.Style.Font = d ? Tema.Etiket : null;
            }
        }

        /// <summary>
        /// Builds one change request per edited row and throws at the first invalid cell; Baslat
        /// shows that message in the status line.
        /// </summary>
        private List<Islevler.SacSatir> SdDegisiklikler()
        {
            // Commits a cell still being edited, so its text is counted.
            sdTablo.EndEdit();
            var sonuc = new List<Islevler.SacSatir>();
            foreach (System.Windows.Forms.DataGridViewRow row in sdTablo.Rows)
            {
                var r = row.Tag as Islevler.SacSatir;
                if (r == null) continue;
                // The request copies only the identity fields (Yol, Konfig and Montaj);
                // SdUygulandi later uses Yol and Konfig to match it back to the listed row.
                var d = new Islevler.SacSatir { Yol = r.Yol, Konfig = r.Konfig, Montaj = r.Montaj };
                string ad = Path.GetFileNameWithoutExtension(r.Yol);
                var ilk = SdIlk(r);
                for (int i = 0; i < SdSutun.Length; i++)
                {
                    string y = (Convert.ToString(row.Cells[SdSutun[i]].Value) ?? "").Trim();
                    if (y == ilk[i]) continue;
                    // Here i counts positions in SdSutun: 0 is the name, 1 the configuration, and
                    // 2, 3 and 4 the thickness, radius and K values parsed below.
                    if (i == 0)
                    {
                        // A cleared name is rejected; any other changed text becomes the new name.
                        if (y.Length == 0) throw new Exception(ad + ": ad boş olamaz.");
                        d.YeniAd = y;
                    }
                    else if (i == 1) d.YeniKonfig = y;
                    else
                    {
                        double v;
                        try { v = Cekirdek.Sw.Sayi(y); }
                        catch { throw new Exception(ad + ": \"" + y + "\" sayı değil."); }
                        if (i == 2) d.YeniKalinlik = v; else if (i == 3) d.YeniRadyus = v; else d.YeniK = v;
                    }
                }
                // Only rows that d.Degisti reports as changed are checked by Denetle and added; a
                // check failure is rethrown with the part name as prefix.
                if (d.Degisti)
                {
                    try { Islevler.SacDegisken.Denetle(d); }
                    catch (Exception ex) { throw new Exception(ad + ": " + ex.Message); }
                    sonuc.Add(d);
                }
            }
            return sonuc;
        }

        /// <summary>
        /// Runs on the worker thread. It only stores the list in sdSatirlar; SdDoldur puts it into
        /// the table later, from Bitti. For 10 rows with 7 writable, the summary reads "Sac parça :
        /// 10 (7 yazılabilir, 3 salt okunur)". It always returns 0.
        /// </summary>
        private int SdListeleIslev(string[] a, Action<string> log, out string summary)
        {
            var liste = Islevler.SacDegisken.Listele(a[0], false, Islevler.Ortak.Saatli(log));
            sdSatirlar = liste;
            int yaz = liste.FindAll(x => !x.SaltOkunur).Count;
            summary = "Sac parça : " + liste.Count + " (" + yaz + " yazılabilir, " + (liste.Count - yaz) + " salt okunur)";
            return 0;
        }

        /// <summary>
        /// Runs on the worker thread. The summary comes from Uygula, and the exit code is 1 when
        /// any request has a non-empty Sonuc.
        /// </summary>
        private int SdUygulaIslev(string[] a, Action<string> log, out string summary)
        {
            summary = Islevler.SacDegisken.Uygula(sdIstek, Islevler.Ortak.Saatli(log));
            return sdIstek.Exists(x => !string.IsNullOrEmpty(x.Sonuc)) ? 1 : 0;
        }

        /// <summary>
        /// Runs on the UI thread after the apply, whether it succeeded or failed, because Baslat
        /// sets sonrakiHer.
        /// </summary>
        private void SdUygulandi()
        {
            foreach (var i in sdIstek)
            {
                var s = sdSatirlar.Find(x => x.Yol == i.Yol && x.Konfig == i.Konfig);
                // Requests with no matching row, or whose Sonuc is not an empty string, leave the
                // listed data unchanged.
                if (s == null || i.Sonuc != "") continue;
                if (!double.IsNaN(i.YeniKalinlik)) s.Kalinlik = i.YeniKalinlik;
                if (!double.IsNaN(i.YeniRadyus)) s.Radyus = i.YeniRadyus;
                if (!double.IsNaN(i.YeniK)) s.KFaktor = i.YeniK;
                if (i.YeniKonfig != null) s.Konfig = i.YeniKonfig;
                // The stored path changes only when a name change was requested and a new path was
                // reported.
                if (i.YeniAd != null && i.YeniYol != null) s.Yol = i.YeniYol;
            }
            // Every tagged row is rewritten from its SacSatir and then recoloured. Edits that were
            // not applied are therefore put back to the listed values, and all highlights clear.
            for (int i = 0; i < sdTablo.Rows.Count; i++)
            {
                if (sdTablo.Rows[i].Tag is Islevler.SacSatir) SdSatirYaz(sdTablo.Rows[i]);
                SdBoya(i);
            }
        }

        /// <summary>
        /// Plate size, gap, edge margin and set count are remembered, except the set count, which
        /// has a null key.
        /// </summary>
        private Panel NestingSayfasi()
        {
            Panel sayfa;
            var kart = Sayfa(out sayfa, "Nesting", "Sac parçaların açınımlarını malzeme ve kalınlığa göre gruplayıp plakalara yerleştirir.", 300);
            Etiket(kart, "Montaj, parça ya da klasör", 20, 18);
            Kaynak(kart, nsKaynak, 42);
            Etiket(kart, "Kayıt klasörü", 20, 88);
            Hedef(kart, nsHedef, 112, "nesting.hedef");

            nsBoy = Kucuk(kart, "Plaka boyu (mm)", 20, 158, 126, "nesting.boy", "3000");
            nsEn = Kucuk(kart, "Plaka eni (mm)", 158, 158, 126, "nesting.en", "1500");
            nsBosluk = Kucuk(kart, "Parça arası boşluk (mm)", 296, 158, 140, "nesting.bosluk", "10");
            nsKenar = Kucuk(kart, "Kenar payı (mm)", 448, 158, 126, "nesting.kenar", "10");
            // The null key means the set count always starts at 1 and is never saved.
            nsTakim = Kucuk(kart, "Takım adedi", 586, 158, 126, null, "1");
            Onay(kart, nsDon, "Parçalar 90° döndürülebilir", 20, 222, true);
            Onay(kart, nsPlaka, "Sac özelliği olmayan düz plakaları da al", 230, 222, true);
            Onay(kart, nsAlt, "Alt klasörleri de işle", 520, 222, false);
            Ipucu(kart, "Çıktı: her plaka için DXF, yerleşim resimli Excel raporu ve tek tek açınım DXF'leri.", 20, 250);
            Ipucu(kart, "Yerleşim, açınımı çevreleyen dikdörtgene göre yapılır; parçalar birbirinin girintisine yerleştirilmez.", 20, 270);
            Calistir(sayfa, "Yerleştir", 408, "nesting");
            return sayfa;
        }

        /// <summary>
        /// Kesim Listesi Al sends profil; Optimizasyon Yap sends profilopt, which adds --optimize
        /// and the stock, saw and end values.
        /// </summary>
        private Panel ProfilSayfasi()
        {
            Panel sayfa;
            var kart = Sayfa(out sayfa, "Profil Kesim", "Profil ve boruların kesim listesini çıkarır; stok boyuna en az fire verecek dizilişi hesaplar.", 280);
            Etiket(kart, "Montaj, parça ya da klasör", 20, 18);
            Kaynak(kart, prKaynak, 42);
            Etiket(kart, "Kayıt klasörü", 20, 88);
            Hedef(kart, prHedef, 112, "profil.hedef");

            prAnahtar = Kucuk(kart, "Profil sayılacak ad sözcükleri (montaj için)", 20, 158, 300, "profil.anahtar", "PROFİL,BORU,LAMA,KÖŞEBENT,NPU,NPI,IPE,HEA,HEB");
            prBoy = Kucuk(kart, "Stok boyu (mm)", 332, 158, 120, "profil.boy", "6000");
            prTestere = Kucuk(kart, "Testere payı (mm)", 464, 158, 120, "profil.testere", "3");
            prUc = Kucuk(kart, "Uç payı (mm)", 596, 158, 116, "profil.uc", "0");
            Ipucu(kart, "Klasör verirseniz içindeki tüm parçalar profil sayılır ve adet dosya adındaki \"2 ADET\" yazımından alınır.", 20, 226);
            Ipucu(kart, "Uzunluk modelden ölçülür; kesit dosya adındaki \"40x40x2\" yazımından, yoksa modelden alınır. Açılı kesimler düz boy sayılır.", 20, 246);
            Calistir(sayfa, "Kesim Listesi Al", 388, "profil");
            Calistir(sayfa, "Optimizasyon Yap", 388, "profilopt", 230);
            return sayfa;
        }

        private Panel DonusturSayfasi()
        {
            Panel sayfa;
            var kart = Sayfa(out sayfa, "Dönüştür", "Parça, montaj ve teknik resimleri toplu olarak başka dosya biçimlerine çevirir.", 290);
            Etiket(kart, "Dosya ya da klasör", 20, 18);
            Kaynak(kart, dnKaynak, 42);
            Etiket(kart, "Kayıt klasörü", 20, 88);
            Hedef(kart, dnHedef, 112, "donustur.hedef");
            Etiket(kart, "Hedef biçimler", 20, 158);
            // Comma-separated list of saved format keys.
            string kayitli = Islevler.Ayar.Al("donustur.bicim", "step,pdf");
            int x = 20;
            for (int i = 0; i < dnBicim.Length; i++)
            {
                dnBicim[i] = new CheckBox();
                Onay(kart, dnBicim[i], Islevler.Donustur.BicimAdlari[i], x, 182,
                    ("," + kayitli + ",").Contains("," + Islevler.Donustur.Bicimler[i] + ","));
                // The third checkbox (i == 2) gets 98 px before the next one; the others get 72
                // px.
                x += i == 2 ? 98 : 72;
            }
            Onay(kart, dnParca, "Montajın parça ve alt montajlarını da çevir", 20, 216, false);
            Onay(kart, dnResim, "Aynı adlı teknik resimleri de ekle", 330, 216, false);
            Onay(kart, dnAlt, "Alt klasörleri de işle", 570, 216, false);
            Ipucu(kart, "STEP, IGES, Parasolid ve STL parça ve montajlara; PDF, DXF ve DWG teknik resimlere; PNG ve eDrawings hepsine uygulanır.", 20, 246);
            Ipucu(kart, "Dosyalar salt okunur açılır, kaydedilmez.", 20, 264);
            Calistir(sayfa, "Dönüştür", 398, "donustur");
            return sayfa;
        }

        // ---------------------------------------------------------------
        // Girdi yardımcıları
        // ---------------------------------------------------------------
        private void Kaynak(Control k, Girdi g, int y)
        {
            int dgn = 84, org = 108;
            int toplam = 2 * dgn + org + 3 * 6;
            int gen = k.Width - 40 - toplam;
            g.SetBounds(20, y, gen, 32);
            g.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            k.Controls.Add(g);
            // Also accepts a dropped file or folder, using only the first path.
            Surukle(g.Kutu, delegate(string[] f) { g.Deger = f[0]; });
            string[] ad = { "Dosya…", "Klasör…", "Etkin belge" };
            int sx = k.Width - 20 - toplam + 6;
            for (int i = 0; i < 3; i++)
            {
                int tur = i;
                var d = new Dugme(ad[i], false);
                d.SetBounds(sx, y, i == 2 ? org : dgn, 32);
                d.Anchor = AnchorStyles.Top | AnchorStyles.Right;
                d.Click += delegate
                {
                    if (tur == 0) DosyaSec(g, "SolidWorks dosyaları|*.sldasm;*.sldprt;*.slddrw");
                    else if (tur == 1) KlasorSec(g, "Parçaların bulunduğu klasörü seçin");
                    else
                    {
                        // Reads the active document's path; null is reported in the status line
                        // and leaves the box unchanged.
                        string e = Cekirdek.Sw.EtkinBelge();
                        if (e == null) Durum("SolidWorks'te kaydedilmiş açık bir belge bulunamadı.", Tema.Hata);
                        else { g.Deger = e; Durum("Etkin belge alındı: " + Path.GetFileName(e), Tema.Soluk); }
                    }
                };
                k.Controls.Add(d);
                // Moves to the next button position: its width plus a 6 px gap.
                sx += (i == 2 ? org : dgn) + 6;
            }
        }

        /// <summary>
        /// Target folder box; its value is remembered under the given key and defaults to
        /// Islevler.Yollar.Belgeler.
        /// </summary>
        private void Hedef(Control k, Girdi g, int y, string ayar)
        {
            Ayarli(g, ayar, Islevler.Yollar.Belgeler);
            Yol(k, g, y, delegate { KlasorSec(g, "Çıktıların kaydedileceği klasörü seçin"); });
            Surukle(g.Kutu, delegate(string[] f) { g.Deger = f[0]; });
        }

        /// <summary>
        /// With a key, the box loads the saved value (or the default) and is registered for saving.
        /// With a null key, it only gets the default.
        /// </summary>
        private void Ayarli(Girdi g, string ayar, string varsayilan)
        {
            g.Deger = ayar != null ? Islevler.Ayar.Al(ayar, varsayilan) : varsayilan;
            if (ayar != null) ayarli[g] = ayar;
        }

        /// <summary>
        /// Small label with its box 19 px below it. The box is returned and, when a key is given,
        /// remembered through Ayarli.
        /// </summary>
        private Girdi Kucuk(Control k, string etiket, int x, int y, int w, string ayar, string varsayilan)
        {
            var l = new Label { Text = etiket, Font = Tema.Kucuk, ForeColor = Tema.Soluk, BackColor = Color.Transparent, AutoEllipsis = true };
            l.SetBounds(x, y, w + 8, 17);
            var g = new Girdi();
            g.SetBounds(x, y + 19, w, 30);
            g.Padding = new Padding(9, 6, 9, 0);
            Ayarli(g, ayar, varsayilan);
            k.Controls.Add(l);
            k.Controls.Add(g);
            return g;
        }

        /// <summary>
        /// Returns the trimmed text, or throws with the given message when the box is empty or only
        /// spaces; Baslat shows the message in the status line.
        /// </summary>
        private static string Dolu(Girdi g, string hata)
        {
            string v = g.Deger.Trim();
            if (v.Length == 0) throw new Exception(hata);
            return v;
        }

        private void OnizlemeYukle(string kod)
        {
            // The old image is detached and disposed before any new one is loaded.
            var eski = pcOnizleme.Image;
            pcOnizleme.Image = null;
            if (eski != null) eski.Dispose();
            try
            {
                string yol = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "sekiller", kod + ".png");
                if (File.Exists(yol))
                {
                    // Image.FromStream needs its stream for the image's lifetime, so the image is
                    // copied into a new Bitmap. This lets the stream and the file close at once.
                    using (var fs = new FileStream(yol, FileMode.Open, FileAccess.Read))
                    using (var img = Image.FromStream(fs))
                        pcOnizleme.Image = new Bitmap(img);
                }
            }
            catch { }
            // A missing or unreadable file leaves no image, so the "Önizleme yok" label shows
            // instead.
            pcOnizleme.Visible = pcOnizleme.Image != null;
            pcOnizlemeYok.Visible = pcOnizleme.Image == null;
        }

        /// <summary>
        /// The connection settings are remembered through Kucuk keys. The access key is kept apart:
        /// it is not saved with the other settings, and Baslat stores it through
        /// Islevler.Erp.AnahtarKaydet.
        /// </summary>
        private Panel ErpSayfasi()
        {
            Panel sayfa;
            var kart = Sayfa(out sayfa, "ERP Bağlantı", "ERP'nizin web servisine bağlanır ve parçaların stok kodlarını ERP'de arar. Yalnızca okur; ERP'ye kayıt yazmaz.", 396);
            // The returned box is not kept, because the value only needs its settings key
            // registered in ayarli.
            Kucuk(kart, "Sunucu adresi (https://…)", 20, 14, 330, "erp.adres", "");
            var anahtarEt = new Label
            {
                Text = Islevler.Erp.AnahtarVar ? "Erişim anahtarı (kayıtlı; değiştirmek için yazın)" : "Erişim anahtarı",
                Font = Tema.Kucuk, ForeColor = Tema.Soluk, BackColor = Color.Transparent, AutoEllipsis = true
            };
            anahtarEt.SetBounds(362, 14, 240, 17);
            erAnahtar = new Girdi();
            erAnahtar.SetBounds(362, 33, 240, 30);
            erAnahtar.Padding = new Padding(9, 6, 9, 0);
            erAnahtar.Kutu.UseSystemPasswordChar = true;
            kart.Controls.Add(anahtarEt);
            kart.Controls.Add(erAnahtar);
            var sil = new Dugme("Anahtarı sil", false);
            sil.SetBounds(610, 32, 104, 32);
            // Saving an empty string clears the stored key, and the label loses its "kayıtlı"
            // note.
            sil.Click += delegate { Islevler.Erp.AnahtarKaydet(""); erAnahtar.Deger = ""; anahtarEt.Text = "Erişim anahtarı"; Durum("Kayıtlı erişim anahtarı silindi.", Tema.Soluk); };
            kart.Controls.Add(sil);

            Kucuk(kart, "Kimlik başlığı", 20, 72, 160, "erp.baslik", "Authorization");
            Kucuk(kart, "Anahtar öneki", 192, 72, 158, "erp.onek", "Bearer");
            Kucuk(kart, "Bağlantı sınama yolu", 362, 72, 352, "erp.sina", "");
            Kucuk(kart, "Stok sorgu yolu ({kod} yerine stok kodu konur)", 20, 130, 330, "erp.stok", "");
            Kucuk(kart, "Yanıtta stok kodunun alan adı", 362, 130, 170, "erp.alan", "");
            Kucuk(kart, "Parçadaki stok kodu özelliği", 544, 130, 170, "erp.ozellik", "");
            Ipucu(kart, "Alan adı, yanıtta stok kodunu taşıyan alandır (örnek: StokKodu). Stok kodu özelliği boşsa parçanın dosya adı stok kodu sayılır.", 20, 186);
            Etiket(kart, "Stok kodları denetlenecek montaj, parça ya da klasör", 20, 212);
            Kaynak(kart, erKaynak, 236);
            Etiket(kart, "Kayıt klasörü", 20, 280);
            Hedef(kart, erHedef, 304, "erp.hedef");
            Ipucu(kart, "Erişim anahtarı bu bilgisayarda şifrelenerek saklanır ve yalnızca yukarıdaki adrese, https üzerinden gönderilir.", 20, 350);
            Ipucu(kart, "Yollar ERP'nizin servis belgesinden alınır. Örnek: /api/Stok?StokKodu={kod}", 20, 370);
            Calistir(sayfa, "Bağlantıyı Sına", 504, "erp-sina");
            Calistir(sayfa, "Stok Kodlarını Denetle", 504, "erp-denetle", 230);
            return sayfa;
        }

        /// <summary>
        /// Writes the trimmed text of every registered box under its key. It runs on close, when an
        /// Ayarlar box loses focus, and in Baslat before each run.
        /// </summary>
        private void AyarlariKaydet()
        {
            foreach (var kv in ayarli) Islevler.Ayar.Yaz(kv.Value, kv.Key.Deger.Trim());
        }

        /// <summary>
        /// Five template and folder rows, defined by parallel arrays: caption, key, default and
        /// filter.
        /// </summary>
        private Panel AyarlarSayfasi()
        {
            Panel sayfa;
            var kart = Sayfa(out sayfa, "Ayarlar", "Şablon ve klasör yolları. Değerler bu bilgisayarda, kullanıcıya özel saklanır.", 410);
            string[] etk = { "Malzeme listesi tablo şablonu (.sldbomtbt)  —  ERP Reçete", "Reçete veri klasörü (kurallar, stok ana verisi)  —  ERP Reçete", "Reçete çıktı klasörü  —  ERP Reçete", "Özel özellik şablonlarının klasörü (Parça.PRTDOT, Montaj.ASMDOT, Teknik Resim.DRWDOT)  —  Özel Özellik", "Parça şablonu (.prtdot); boşsa SolidWorks'ün varsayılanı  —  Parça Çiz" };
            string[] ay = { "sablon.bom", "recete.veri", "recete.cikti", "sablon.ozellik", "sablon.parca" };
            string[] ilk = { "", Islevler.Yollar.ReceteVeri, Islevler.Yollar.ReceteCikti, "", "" };
            string[] fltr = { "Tablo şablonu|*.sldbomtbt", null, null, null, "Parça şablonu|*.prtdot" };
            for (int i = 0; i < etk.Length; i++)
            {
                // Rows are 70 px apart (18, 88, 158, 228, 298), with the path box 24 px below each
                // caption.
                int k = 18 + i * 70;
                Etiket(kart, etk[i], 20, k);
                var g = new Girdi();
                Ayarli(g, ay[i], ilk[i]);
                string f = fltr[i];
                // A null filter means the row is a folder, so the folder picker opens instead of
                // the file dialog.
                Yol(kart, g, k + 24, delegate { if (f != null) DosyaSec(g, f); else KlasorSec(g, "Klasörü seçin"); });
                Surukle(g.Kutu, delegate(string[] d) { g.Deger = d[0]; });
                // Leaving any of these boxes saves every remembered setting at once, not just this
                // one.
                g.Kutu.Leave += delegate { AyarlariKaydet(); };
            }
            Ipucu(kart, "Değişiklikler kutudan çıkınca ve işlem başlatılınca kaydedilir. Diğer sayfalardaki kayıt klasörleri ve sayısal değerler de hatırlanır.", 20, 374);
            return sayfa;
        }

        private Panel HakkindaSayfasi()
        {
            Panel sayfa;
            // Shows version text, licence status, the machine code and a licence file loader.
            var kart = Sayfa(out sayfa, "Hakkında", "Sürüm ve lisans bilgileri.", 290);
            Etiket(kart, "Ürün", 20, 18);
            Deger(kart, "DALSARIO Tech  ·  sürüm " + Program.Surum + "  ·  © 2026 Deniz Yıldırım", 20, 38, Tema.Yazi);

            Etiket(kart, "Lisans", 20, 72);
            var durumL = new Label { Font = Tema.Govde, BackColor = Color.Transparent };
            var dosyaL = new Label { Font = Tema.Govde, BackColor = Color.Transparent, ForeColor = Tema.Soluk };
            durumL.SetBounds(20, 92, kart.Width - 40, 20);
            dosyaL.SetBounds(20, 214, kart.Width - 40, 20);
            durumL.Anchor = dosyaL.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            durumL.AutoEllipsis = dosyaL.AutoEllipsis = true;
            kart.Controls.Add(durumL);
            kart.Controls.Add(dosyaL);

            // Rereads the licence and refreshes both labels; it runs once here and again after
            // each load attempt.
            Action goster = delegate
            {
                var b = Lisanslama.Lisans.Oku();
                bool gecerli = b.Durum == Lisanslama.LisansDurumu.Gecerli;
                durumL.Text = b.Aciklama + (Lisanslama.Lisans.Zorunlu ? "" : "  ·  geliştirme sürümü, lisans denetimi kapalı");
                // Green when valid; otherwise red if a licence is required (Lisans.Zorunlu), or
                // normal text if it is not.
                durumL.ForeColor = gecerli ? Tema.Basari : (Lisanslama.Lisans.Zorunlu ? Tema.Hata : Tema.Yazi);
                dosyaL.Text = Lisanslama.Lisans.DosyaYolu;
            };
            goster();

            Etiket(kart, "Makine kodu (lisans bu koda göre düzenlenir)", 20, 126);
            var kod = new Girdi();
            kod.Deger = Lisanslama.Lisans.MakineKodu();
            kod.SaltOkunur = true;
            kod.Kutu.Font = Tema.Konsol;
            kod.SetBounds(20, 148, 230, 32);
            kart.Controls.Add(kod);
            var kopya = new Dugme("Kopyala", false);
            kopya.SetBounds(258, 148, 100, 32);
            // A clipboard failure is ignored; after a success the button keeps the "Kopyalandı"
            // caption.
            kopya.Click += delegate { try { Clipboard.SetText(kod.Deger); kopya.Text = "Kopyalandı"; } catch { } };
            kart.Controls.Add(kopya);

            Etiket(kart, "Lisans dosyası", 20, 194);
            var yukle = new Dugme("Lisans dosyası yükle…", false);
            yukle.SetBounds(20, 244, 190, 32);
            yukle.Click += delegate
            {
                using (var d = new OpenFileDialog())
                {
                    d.Filter = "DALSARIO lisans dosyası|*.dalsario|Tüm dosyalar|*.*";
                    if (d.ShowDialog(this) != DialogResult.OK) return;
                    try
                    {
                        // Invalid results and exceptions are both reported in the status line, and
                        // the labels are refreshed either way.
                        var b = Lisanslama.Lisans.Yukle(d.FileName);
                        if (b.Durum == Lisanslama.LisansDurumu.Gecerli) Durum("Lisans yüklendi: " + b.Aciklama, Tema.Basari);
                        else Durum("Lisans yüklenmedi: " + b.Aciklama, Tema.Hata);
                    }
                    catch (Exception ex) { Durum("Lisans yüklenemedi: " + ex.Message, Tema.Hata); }
                    goster();
                }
            };
            kart.Controls.Add(yukle);
            return sayfa;
        }

        /// <summary>
        /// Skips a path that is already listed with exactly the same text.
        /// </summary>
        private void OzEkle(string path) { if (!ozDosyalar.Items.Contains(path)) ozDosyalar.Items.Add(path); }

        private void Etiket(Control k, string text, int x, int y)
        {
            var l = new Label { Text = text, AutoSize = true, Location = new Point(x, y), Font = Tema.Etiket, ForeColor = Tema.Yazi, BackColor = Color.Transparent };
            k.Controls.Add(l);
        }

        private void Deger(Control k, string text, int x, int y, Color renk)
        {
            var l = new Label { Text = text };
            // The label reaches 20 px from the container's right edge and shortens long text with
            // an ellipsis.
            l.SetBounds(x, y, k.Width - x - 20, 20);
            l.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            l.AutoEllipsis = true;
            l.Font = Tema.Govde; l.ForeColor = renk; l.BackColor = Color.Transparent;
            k.Controls.Add(l);
        }

        private void Ipucu(Control k, string text, int x, int y)
        {
            var l = new Label { Text = text };
            l.SetBounds(x, y, k.Width - x - 20, 18);
            l.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            l.AutoEllipsis = true;
            l.Font = Tema.Kucuk; l.ForeColor = Tema.Soluk; l.BackColor = Color.Transparent;
            k.Controls.Add(l);
        }

        /// <summary>
        /// Path box plus a Gözat button at the right. On a 734 px card the box is 734 − 40 − 104 −
        /// 8 = 582 px wide and the button starts at 610.
        /// </summary>
        private void Yol(Control k, Girdi g, int y, EventHandler gozat)
        {
            int dgn = 104;
            g.SetBounds(20, y, k.Width - 40 - dgn - 8, 32);
            g.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            k.Controls.Add(g);
            var d = new Dugme("Gözat…", false);
            d.SetBounds(k.Width - 20 - dgn, y, dgn, 32);
            d.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            d.Click += gozat;
            k.Controls.Add(d);
        }

        /// <summary>
        /// 134 px button aligned 20 px from the container's right edge; on the Özellik card it
        /// starts at x = 580.
        /// </summary>
        private void YanDugme(Control k, string text, int y, EventHandler click)
        {
            int gen = 134;
            var d = new Dugme(text, false);
            d.SetBounds(k.Width - 20 - gen, y, gen, 32);
            d.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            d.Click += click;
            k.Controls.Add(d);
        }

        private void Onay(Control k, CheckBox c, string text, int x, int y, bool isChecked)
        {
            c.Text = text; c.AutoSize = true; c.Location = new Point(x, y); c.Checked = isChecked;
            c.Font = Tema.Govde; c.ForeColor = Tema.Yazi; c.BackColor = Color.Transparent;
            c.FlatStyle = FlatStyle.System;
            k.Controls.Add(c);
        }

        /// <summary>
        /// Only buttons at the default x of Kenar get the primary style. Each one starts its
        /// command through Baslat and is registered for enabling and disabling.
        /// </summary>
        private void Calistir(Panel sayfa, string text, int y, string komut, int x = Kenar)
        {
            var d = new Dugme(text, x == Kenar);
            d.SetBounds(x, y, 190, 38);
            d.Click += delegate { Baslat(komut); };
            sayfa.Controls.Add(d);
            calistirDugmeleri.Add(d);
        }

        /// <summary>
        /// Lets the control accept dropped files. Other drag data gets no effect, and the callback
        /// runs only for a non-empty file list.
        /// </summary>
        private void Surukle(Control c, Action<string[]> birakildi)
        {
            c.AllowDrop = true;
            c.DragEnter += delegate(object s, DragEventArgs e)
            {
                if (e.Data.GetDataPresent(DataFormats.FileDrop)) e.Effect = DragDropEffects.Copy;
            };
            c.DragDrop += delegate(object s, DragEventArgs e)
            {
                var f = e.Data.GetData(DataFormats.FileDrop) as string[];
                if (f != null && f.Length > 0) birakildi(f);
            };
        }

        private void DosyaSec(Girdi box, string filter)
        {
            using (var d = new OpenFileDialog())
            {
                d.Filter = filter;
                // The dialog opens in the folder of the current file, if that file exists.
                if (File.Exists(box.Deger)) d.InitialDirectory = Path.GetDirectoryName(box.Deger);
                if (d.ShowDialog(this) == DialogResult.OK) box.Deger = d.FileName;
            }
        }

        private void KlasorSec(Girdi box, string title)
        {
            using (var d = new FolderBrowserDialog())
            {
                d.Description = title;
                d.ShowNewFolderButton = true;
                // The picker starts at the current folder, if it exists.
                if (Directory.Exists(box.Deger)) d.SelectedPath = box.Deger;
                if (d.ShowDialog(this) == DialogResult.OK) box.Deger = d.SelectedPath;
            }
        }

        // ---------------------------------------------------------------
        // Komut satırından gelen isteği alanlara yaz + otomatik başlat
        // ---------------------------------------------------------------
        private void Onayarla(string komut, string[] args)
        {
            if (komut == null) return;
            var acik = new List<string>();
            string cikti = null;
            for (int i = 0; i < args.Length; i++)
            {
                string a = args[i];
                // --out takes the next argument, when there is one, as the output folder. Other
                // arguments starting with "--" that are not listed are ignored.
                if (a == "--out" && i + 1 < args.Length) cikti = args[++i];
                else if (a == "--no-pdf") sacPdf.Checked = false;
                else if (a == "--dxf") sacDxf.Checked = true;
                else if (a == "--alt") { sacAlt.Checked = true; ozAlt.Checked = true; }
                else if (a == "--uzerine-yaz") ozUzerine.Checked = true;
                else if (!a.StartsWith("--")) acik.Add(a);
            }

            // An unknown command gives −1 and leaves the current page selected.
            int sekme = Array.IndexOf(Komutlar, komut);
            if (sekme >= 0) SayfaSec(sekme);

            // Parallel to Komutlar: null marks pages that have no Kaynak-style source box or no
            // target box.
            var kaynaklar = new[] { null, mlKaynak, null, slKaynak, sdKaynak, nsKaynak, prKaynak, dnKaynak, null, null, erKaynak, null, null };
            var hedefler = new[] { null, mlHedef, null, slHedef, null, nsHedef, prHedef, dnHedef, null, null, erHedef, null, null };

            // Pages with a source box are filled and then stop here; of these, only sacdeg starts
            // by itself, and only when a path was given.
            if (sekme >= 0 && kaynaklar[sekme] != null)
            {
                if (acik.Count > 0) kaynaklar[sekme].Deger = acik[0];
                if (cikti != null && hedefler[sekme] != null) hedefler[sekme].Deger = cikti;
                if (komut == "sacdeg" && acik.Count > 0) autoKomut = komut;
                return;
            }
            // Reçete starts by itself once a file is given.
            if (komut == "recete" && acik.Count > 0) { recDosya.Deger = acik[0]; autoKomut = komut; return; }
            if (komut == "sac")
            {
                if (acik.Count > 0) sacKaynak.Deger = acik[0];
                if (cikti != null) sacHedef.Deger = cikti;
                // Sac starts by itself only when both a source and an output folder came in.
                if (acik.Count > 0 && cikti != null) autoKomut = komut;
                return;
            }
            if (komut == "ozellik")
            {
                foreach (var a in acik) OzEkle(a);
                // Every plain argument is added to the list, and one or more of them start the
                // run.
                if (acik.Count > 0) autoKomut = komut;
            }
        }

        // ---------------------------------------------------------------
        // Çalıştırma
        // ---------------------------------------------------------------
        private string[] Argumanlar(string komut)
        {
            var args = new List<string>();

            if (komut == "recete")
            {
                if (recDosya.Deger.Trim().Length == 0) throw new Exception("Önce montaj ya da parça dosyasını seçin.");
                args.Add(recDosya.Deger.Trim());
                if (recGorsel.Checked) args.Add("--gorsel");
            }
            else if (komut == "sac")
            {
                if (sacKaynak.Deger.Trim().Length == 0) throw new Exception("Önce sac parçaların klasörünü seçin.");
                if (sacHedef.Deger.Trim().Length == 0) throw new Exception("Önce kayıt klasörünü seçin.");
                args.Add(sacKaynak.Deger.Trim());
                args.Add("--out"); args.Add(sacHedef.Deger.Trim());
                if (!sacPdf.Checked) args.Add("--no-pdf");
                if (sacDxf.Checked) args.Add("--dxf");
                if (sacAlt.Checked) args.Add("--alt");
            }
            else
            {
                if (komut == "malzeme")
                {
                    args.Add(Dolu(mlKaynak, "Önce montaj, parça ya da klasör seçin."));
                    args.Add("--out"); args.Add(Dolu(mlHedef, "Önce kayıt klasörünü seçin."));
                    // The selected list type maps by index: 0 to parca, 1 to ust, 2 to agac.
                    args.Add("--tur"); args.Add(new[] { "parca", "ust", "agac" }[mlTur.SelectedIndex]);
                    args.Add("--sutun"); args.Add(Dolu(mlSutun, "En az bir sütun girin."));
                    Islevler.Ayar.Yaz("malzeme.tur", mlTur.SelectedIndex.ToString());
                }
                else if (komut == "saclistesi")
                {
                    args.Add(Dolu(slKaynak, "Önce montaj, parça ya da klasör seçin."));
                    args.Add("--out"); args.Add(Dolu(slHedef, "Önce kayıt klasörünü seçin."));
                    if (!slPlaka.Checked) args.Add("--plakasiz");
                    if (!slGorsel.Checked) args.Add("--gorselsiz");
                    if (slAlt.Checked) args.Add("--alt");
                }
                else if (komut == "sacdeg")
                {
                    args.Add(Dolu(sdKaynak, "Önce montaj, parça ya da klasör seçin."));
                }
                else if (komut == "nesting")
                {
                    args.Add(Dolu(nsKaynak, "Önce montaj, parça ya da klasör seçin."));
                    args.Add("--out"); args.Add(Dolu(nsHedef, "Önce kayıt klasörünü seçin."));
                    args.Add("--plaka-boy"); args.Add(Dolu(nsBoy, "Plaka boyunu girin."));
                    args.Add("--plaka-en"); args.Add(Dolu(nsEn, "Plaka enini girin."));
                    args.Add("--bosluk"); args.Add(Dolu(nsBosluk, "Parça arası boşluğu girin."));
                    args.Add("--kenar"); args.Add(Dolu(nsKenar, "Kenar payını girin."));
                    args.Add("--takim"); args.Add(Dolu(nsTakim, "Takım adedini girin."));
                    if (!nsDon.Checked) args.Add("--dondurme");
                    if (!nsPlaka.Checked) args.Add("--plakasiz");
                    if (nsAlt.Checked) args.Add("--alt");
                }
                else if (komut == "profil" || komut == "profilopt")
                {
                    args.Add(Dolu(prKaynak, "Önce montaj, parça ya da klasör seçin."));
                    args.Add("--out"); args.Add(Dolu(prHedef, "Önce kayıt klasörünü seçin."));
                    // The keyword list is passed only when it is not blank.
                    if (prAnahtar.Deger.Trim().Length > 0) { args.Add("--anahtar"); args.Add(prAnahtar.Deger.Trim()); }
                    if (komut == "profilopt")
                    {
                        args.Add("--optimize");
                        args.Add("--boy"); args.Add(Dolu(prBoy, "Stok boyunu girin."));
                        args.Add("--testere"); args.Add(Dolu(prTestere, "Testere payını girin."));
                        args.Add("--uc"); args.Add(Dolu(prUc, "Uç payını girin (yoksa 0)."));
                    }
                }
                else if (komut == "donustur")
                {
                    args.Add(Dolu(dnKaynak, "Önce dosya ya da klasör seçin."));
                    args.Add("--out"); args.Add(Dolu(dnHedef, "Önce kayıt klasörünü seçin."));
                    var seciliBicim = new List<string>();
                    for (int i = 0; i < dnBicim.Length; i++) if (dnBicim[i].Checked) seciliBicim.Add(Islevler.Donustur.Bicimler[i]);
                    // At least one format is required. The chosen keys are sent joined by commas
                    // and saved for the next start.
                    if (seciliBicim.Count == 0) throw new Exception("En az bir hedef biçim işaretleyin.");
                    args.Add("--format"); args.Add(string.Join(",", seciliBicim.ToArray()));
                    Islevler.Ayar.Yaz("donustur.bicim", string.Join(",", seciliBicim.ToArray()));
                    if (dnParca.Checked) args.Add("--parcalar");
                    if (dnResim.Checked) args.Add("--resimler");
                    if (dnAlt.Checked) args.Add("--alt");
                }
                else if (komut == "erp-sina") args.Add("sina");
                else if (komut == "erp-denetle")
                {
                    args.Add("denetle");
                    args.Add(Dolu(erKaynak, "Önce montaj, parça ya da klasör seçin."));
                    args.Add("--out"); args.Add(Dolu(erHedef, "Önce kayıt klasörünü seçin."));
                }
                else if (komut == "parca")
                {
                    // Sends the shape code, then --code value pairs only for fields that have
                    // text. Blank optional measures are left out.
                    var m = ParcaCiz.ParcaIslem.Sekiller[pcSekil.SelectedIndex];
                    args.Add(m.Kod);
                    for (int i = 0; i < m.Alanlar.Length; i++)
                        if (pcKutu[i].Deger.Trim().Length > 0) { args.Add("--" + m.Alanlar[i].Kod); args.Add(pcKutu[i].Deger.Trim()); }
                }
                else
                {
                    // The remaining command from the shown buttons is ozellik: every listed path
                    // is passed in list order.
                    if (ozDosyalar.Items.Count == 0) throw new Exception("Önce dosya ya da klasör ekleyin.");
                    foreach (var d in ozDosyalar.Items) args.Add((string)d);
                    if (ozUzerine.Checked) args.Add("--uzerine-yaz");
                    if (ozAlt.Checked) args.Add("--alt");
                }
            }
            return args.ToArray();
        }

        private void Baslat(string komut)
        {
            // A second request while a run is active is ignored.
            if (running) return;
            string lisansNeden;
            // The licence is checked before any input is read; a refusal shows its reason and
            // starts nothing.
            if (!Lisanslama.Lisans.Izinli(out lisansNeden))
            {
                MessageBox.Show(this, lisansNeden, "DALSARIO Tech — lisans", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            string[] args;
            Islev islev;
            Action sonraki = null;
            bool sonrakiHer = false;
            try
            {
                if (komut == "sacdeg-uygula")
                {
                    // The table edits become the request list. An empty list stops here with a
                    // status hint, and the user must confirm before files are saved.
                    sdIstek = SdDegisiklikler();
                    if (sdIstek.Count == 0)
                    {
                        Durum("Tabloda değişiklik yok. Önce listeleyin, sonra hücreleri değiştirin.", Tema.Hata);
                        return;
                    }
                    if (MessageBox.Show(this, sdIstek.Count + " parça değiştirilecek ve dosyalar KAYDEDİLECEK." +
                        (sdIstek.Exists(q => q.YeniAd != null) ? "\n\nAd değişikliği dosyanın adını değiştirir. Kasadaki dosyalarda PDM eski adı tanımaya devam eder; bu parçayı kullanan başka montajlar eski adı arar." : "") +
                        "\n\nDevam edilsin mi?", "DALSARIO Tech", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
                    // The apply run takes no arguments. SdUygulandi is set to run after it even
                    // when it fails, so rows that did apply still refresh.
                    args = new string[0]; islev = SdUygulaIslev; sonraki = SdUygulandi; sonrakiHer = true;
                }
                else
                {
                    args = Argumanlar(komut);
                    // A listing fills the table through SdDoldur, and only after success.
                    if (komut == "sacdeg") { islev = SdListeleIslev; sonraki = SdDoldur; }
                    else islev = Program.IslevBul(komut == "profilopt" ? "profil" : (komut.StartsWith("erp-") ? "erp" : komut));
                    if (komut.StartsWith("erp-") && erAnahtar.Deger.Trim().Length > 0)
                    {
                        // A newly typed access key is stored before the run and the box is
                        // cleared, so the key text does not stay on screen.
                        Islevler.Erp.AnahtarKaydet(erAnahtar.Deger);
                        erAnahtar.Deger = "";
                    }
                }
                // Remembered settings are saved only after the inputs were accepted.
                AyarlariKaydet();
            }
            catch (Exception ex) { Durum(ex.Message, Tema.Hata); return; }

            // The follow-up fields are set only after every check has passed, so a rejected start
            // does not change them.
            sonra = sonraki; sonraHer = sonrakiHer;
            running = true;
            foreach (var b in calistirDugmeleri) b.Enabled = false;
            log.Clear();
            klasorAc.Visible = false;
            sonKlasor = null;
            serit.Calisiyor = true;
            Durum("Çalışıyor…", Tema.Vurgu);

            // The worker calls the function with a log callback that posts to Satir. An exception
            // counts as code 1 with a HATA summary.
            var th = new Thread(delegate()
            {
                string summary;
                int code;
                try { code = islev(args, delegate(string l) { Satir(l); }, out summary); }
                catch (Exception ex) { code = 1; summary = "HATA: " + ex.Message; }
                // If posting fails, for example because the form's handle is gone, the failure is
                // ignored.
                try { BeginInvoke(new Action<int, string>(Bitti), code, summary); } catch { }
            });
            // The worker runs in a single-threaded apartment, and as a background thread it does
            // not keep the process alive once the window closes.
            th.SetApartmentState(ApartmentState.STA);
            th.IsBackground = true;
            th.Start();
        }

        /// <summary>
        /// Called from the worker thread; it only posts the line to the UI thread, where it is
        /// appended to the log.
        /// </summary>
        private void Satir(string line)
        {
            try
            {
                BeginInvoke(new Action<string>(delegate(string l)
                {
                    log.AppendText(l + "\n");
                    log.ScrollToCaret();
                    // During a run the status shows the line without its first ten characters,
                    // once the line is longer than ten. A 25-character line, for example, shows
                    // characters 11 to 25, trimmed.
                    if (running) Durum(l.Length > 10 ? l.Substring(10).Trim() : l, Tema.Vurgu);
                }), line);
            }
            catch { }
        }

        /// <summary>
        /// Runs on the UI thread once the worker finishes. It resets the run state, appends the
        /// summary, offers the output folder, runs any follow-up and reports the result.
        /// </summary>
        private void Bitti(int code, string summary)
        {
            running = false;
            serit.Calisiyor = false;
            foreach (var b in calistirDugmeleri) b.Enabled = true;

            summary = summary ?? "";
            // A null summary is treated as empty, and CRLF pairs become single newlines in the
            // log.
            log.AppendText("\n" + summary.Replace("\r\n", "\n") + "\n");
            log.ScrollToCaret();

            // The first summary line becomes the status text.
            string ilk = summary.Split('\n')[0].Trim();
            // Multiline lets the pattern find a "Klasör:" line anywhere in the summary. Trimming
            // the capture also drops a trailing carriage return before the folder is checked for
            // existence.
            var m = System.Text.RegularExpressions.Regex.Match(summary, @"^Klasör:\s*(.+)$", System.Text.RegularExpressions.RegexOptions.Multiline);
            if (m.Success && Directory.Exists(m.Groups[1].Value.Trim()))
            {
                sonKlasor = m.Groups[1].Value.Trim();
                klasorAc.Visible = true;
            }
            // The follow-up is cleared before it is called, so it runs once. It runs on success,
            // or on failure when sonraHer is set, and its exceptions are swallowed.
            var s = sonra; sonra = null;
            if (s != null && (code == 0 || sonraHer)) { try { s(); } catch { } }

            if (code == 0) Durum("Tamamlandı  ·  " + ilk, Tema.Basari);
            else Durum(ilk.Length > 0 ? ilk : "Hata oluştu", Tema.Hata);

            // The window is restored and activated so the user sees the result. A non-zero code
            // also shows the full summary in an error box.
            if (WindowState == FormWindowState.Minimized) WindowState = FormWindowState.Normal;
            Activate();
            if (code != 0)
                MessageBox.Show(this, summary, "DALSARIO Tech", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}

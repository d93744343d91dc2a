/*
 * First checks Erp.Karar's matching rules on raw response bodies. Then it runs the erp commands
 * against a local ErpSunucu.Sunucu. A wrong key must fail with 401; the right key must be stored
 * without its plain text and must allow ping and stock checks; a wrong endpoint must be reported
 * as all-404. Settings are written through Ayar between stages, so the stages rely on running in
 * this order.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Dalsario.Islevler;
using Xunit;

namespace Dalsario.Tests
{
    public class ErpTestleri
    {
        [Fact]
        public void Karar_ic_ice_kayitta_sayiyla_ve_json_olmayan_govdede()
        {
            // The field name matches regardless of case and the value matches after trimming, even
            // several objects deep.
            Assert.Equal("Var", Erp.Karar("{\"Data\":{\"Liste\":[{\"Stok\":{\"StokKodu\":\" ABC-1 \"}}]}}", "stokkodu", "abc-1"));
            // The number 12345 matches the text 12345.
            Assert.Equal("Var", Erp.Karar("[{\"StokKodu\":12345}]", "StokKodu", "12345"));
            // Neither a longer code nor the same value under another field counts as a match.
            Assert.Equal("Yok", Erp.Karar("[{\"StokKodu\":\"12345-B\"},{\"Kod\":\"12345\"}]", "StokKodu", "12345"));
            // A blank body is read as no match rather than as non-JSON.
            Assert.Equal("Yok", Erp.Karar("  ", "StokKodu", "X"));
            Assert.Equal(Erp.JsonDegil, Erp.Karar("<html>oturum süresi doldu</html>", "StokKodu", "X"));
        }

        [Fact]
        public void Sina_ve_denetle_yerine_gecen_sunucuya_karsi()
        {
            string k = Yardimci.Klasor(), c = Path.Combine(k, "cikti");
            // Binding to port 0 lets the system pick a free port. The listener is stopped at once
            // so the stub server can bind that port.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            string kartlar = Yardimci.Yaz(k, "kartlar.json", "[{\"StokKodu\":\"kapak\"},{\"StokKodu\":\"151.0001\"}]");
            // The server accepts the key passed here and serves the two stock cards from
            // kartlar.json.
            using (new ErpSunucu.Sunucu(port, "gizli", kartlar))
            {
                Ayar.Yaz(Erp.AdresAnahtar, "http://127.0.0.1:" + port);
                Ayar.Yaz(Erp.SinaAnahtar, "/api/ping");
                Ayar.Yaz(Erp.StokAnahtar, "/api/Stok?StokKodu={kod}");
                Ayar.Yaz(Erp.AlanAnahtar, "StokKodu");
                // An empty property setting makes the part name serve as the stock code, which is
                // why kapak matches a card.
                Ayar.Yaz(Erp.OzellikAnahtar, "");
                string ana = Yardimci.Montaj(k), ozet;

                // Setting a key exits 0 even when the key is wrong; the failure only shows on
                // ping.
                Assert.Equal(0, Yardimci.Calistir("erp", out ozet, "anahtar", "yanlis"));
                Assert.Equal(1, Yardimci.Calistir("erp", out ozet, "sina"));
                Assert.Contains("401", ozet);
                Assert.Equal(1, Yardimci.Calistir("erp", out ozet, "denetle", ana, "--out", c));
                Assert.Contains("ERP sorguyu reddetti — 401", ozet);

                Assert.Equal(0, Yardimci.Calistir("erp", out ozet, "anahtar", "gizli"));
                // The stored setting must not contain the key in plain form.
                Assert.DoesNotContain("gizli", Ayar.Al(Erp.GizliAnahtar, ""));
                Assert.Equal(0, Yardimci.Calistir("erp", out ozet, "sina"));
                Assert.StartsWith("Bağlantı başarılı (200", ozet);

                Assert.Equal(0, Yardimci.Calistir("erp", out ozet, "denetle", ana, "--out", c));
                var s = ErpRecete.XlsxOkuyucu.Read(Path.Combine(c, "ERP_STOK_DENETIMI_ana.xlsx"));
                // Distinct collapses repeated rows of the same part; only kapak is among the
                // server's cards.
                Assert.Equal(new[] { "vida|Yok", "kapak|Var" }, s.Skip(3).Select(r => r[1] + "|" + r[4]).Distinct());

                Ayar.Yaz(Erp.OzellikAnahtar, "Stok_Kodu");   // stok kodu parçanın özelliğinden
                Assert.Equal(0, Yardimci.Calistir("erp", out ozet, "denetle", ana, "--out", c));
                Assert.Contains("ERP'de var : 1   ·   yok : 0   ·   stok kodu boş : 1", ozet);

                Ayar.Yaz(Erp.StokAnahtar, "/api/Yanlis?StokKodu={kod}");
                // An unknown endpoint makes every query return 404, and the run exits 1.
                Assert.Equal(1, Yardimci.Calistir("erp", out ozet, "denetle", ana, "--out", c));
                Assert.Contains("Sunucu bütün sorgulara 404 (bulunamadı) döndü", ozet);
            }
        }
    }
}

// ERP service stand-in: a small working replacement for the user's ERP web service, for tries and
// tests on this machine. Not an ERP. It serves stock cards from a JSON file on a loopback port:
//   ErpSunucu.exe <port> <anahtar> <kartlar.json>
// GET /api/ping                 → 200 {"durum":"hazir"}
// GET /api/Stok?StokKodu=X      → 200 {"Data":[cards whose StokKodu field is X]} (every query field is matched)
// a wrong or missing "Authorization: Bearer <anahtar>" → 401; any other path → 404.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace ErpSunucu
{
    public class Sunucu : IDisposable
    {
        private readonly HttpListener dinleyici = new HttpListener();
        private readonly string anahtar;
        private readonly List<Dictionary<string, object>> kartlar;

        public Sunucu(int port, string anahtar, string kartDosyasi)
        {
            this.anahtar = anahtar;
            kartlar = ((object[])new JavaScriptSerializer().DeserializeObject(File.ReadAllText(kartDosyasi, Encoding.UTF8)))
                .Cast<Dictionary<string, object>>().ToList();
            dinleyici.Prefixes.Add("http://127.0.0.1:" + port + "/");
            dinleyici.Start();
            new Thread(Dinle) { IsBackground = true }.Start();
        }

        private void Dinle()
        {
            while (dinleyici.IsListening)
            {
                HttpListenerContext c;
                try { c = dinleyici.GetContext(); } catch { return; }
                int durum; string govde;
                Yanitla(c.Request, out durum, out govde);
                byte[] b = Encoding.UTF8.GetBytes(govde);
                c.Response.StatusCode = durum;
                c.Response.ContentType = "application/json; charset=utf-8";
                c.Response.OutputStream.Write(b, 0, b.Length);
                c.Response.Close();
            }
        }

        private void Yanitla(HttpListenerRequest r, out int durum, out string govde)
        {
            durum = 200;
            if (r.Headers["Authorization"] != "Bearer " + anahtar) { durum = 401; govde = "{\"hata\":\"yetkisiz\"}"; return; }
            string yol = r.Url.AbsolutePath.TrimEnd('/');
            if (yol.Equals("/api/ping", StringComparison.OrdinalIgnoreCase)) { govde = "{\"durum\":\"hazir\"}"; return; }
            if (!yol.Equals("/api/Stok", StringComparison.OrdinalIgnoreCase)) { durum = 404; govde = "{\"hata\":\"bulunamadi\"}"; return; }
            var bulunan = kartlar.Where(k => r.QueryString.AllKeys.Where(a => a != null).All(a =>
                k.Any(kv => string.Equals(kv.Key, a, StringComparison.OrdinalIgnoreCase) && string.Equals(Convert.ToString(kv.Value), r.QueryString[a], StringComparison.OrdinalIgnoreCase))));
            govde = new JavaScriptSerializer().Serialize(new Dictionary<string, object> { { "Data", bulunan.ToArray() } });
        }

        public void Dispose() { dinleyici.Close(); }

        private static void Main(string[] args)
        {
            using (new Sunucu(int.Parse(args[0]), args[1], args[2]))
            {
                Console.WriteLine("ERP stand-in: http://127.0.0.1:" + args[0] + "/  (Ctrl+C ile durur)");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}

/*
 * Checks that Lisans.Oku sorts missing and malformed license files into the Yok and Gecersiz
 * states. It also checks that Yukle refuses an invalid file without creating the user's license
 * file, and that Izinli denies use and quotes this machine's code. Dosya writes the given text to
 * a fresh temp file.
 */
using System.IO;
using Dalsario.Lisanslama;
using Xunit;

namespace Dalsario.Tests
{
    public class LisansTestleri
    {
        static string Dosya(string icerik)
        {
            string yol = Path.GetTempFileName();
            File.WriteAllText(yol, icerik);
            return yol;
        }

        [Fact]
        public void Dosya_yoksa_durum_Yok()
        {
            var b = Lisans.Oku(Path.Combine(Path.GetTempPath(), "olmayan_lisans.dalsario"));
            Assert.Equal(LisansDurumu.Yok, b.Durum);
            Assert.Equal("Lisans dosyası yok", b.Aciklama);
        }

        [Fact]
        public void Imzasi_tutmayan_ya_da_alani_eksik_ya_da_lisans_olmayan_dosya_gecersiz()
        {
            string makine = Lisans.MakineKodu();
            // All fields are present and bound to this machine, but the signature is made up.
            string imzasiz = Dosya("musteri=Deneme\nmakine=" + makine + "\nbitis=suresiz\nimza=" + System.Convert.ToBase64String(new byte[256]) + "\n");
            // bitis is missing and the signature is too short.
            string eksik = Dosya("musteri=Deneme\nmakine=" + makine + "\nimza=AAAA\n");
            string baska = Dosya("bu bir lisans değil");
            foreach (var yol in new[] { imzasiz, eksik, baska })
                Assert.Equal(LisansDurumu.Gecersiz, Lisans.Oku(yol).Durum);
            Assert.Equal(LisansDurumu.Gecersiz, Lisans.Yukle(baska).Durum);
            // A failed Yukle must not put anything in place of the user's license.
            Assert.False(File.Exists(Lisans.KullaniciDosyasi));
        }

        [Fact]
        public void Lisans_yoksa_isleve_izin_verilmez_ve_makine_kodu_soylenir()
        {
            string neden;
            // This expects no license to be installed where the tests run.
            Assert.False(Lisans.Izinli(out neden));
            Assert.Contains("Makine kodu: " + Lisans.MakineKodu(), neden);
        }
    }
}

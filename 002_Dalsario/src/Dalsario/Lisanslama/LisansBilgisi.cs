/*
 * Turns a license state and the customer and end-date fields read from a license file into a
 * one-line status message for the user. Aciklama is rebuilt on every read, so it always matches
 * the current field values.
 */
using System.Security.Cryptography;

namespace Dalsario.Lisanslama
{
  // Lisans dosyasının okunan durumu ve kullanıcıya gösterilen açıklaması.
  public class LisansBilgisi
  {
    public LisansDurumu Durum;
    public string Musteri = "";
    public string Makine = "";
    public string Bitis = "";

    public string Aciklama
    {
      get
      {
        switch (Durum)
        {
          case LisansDurumu.Gecerli:
            // Only a Bitis of exactly "suresiz" prints as unlimited; any other value, including
            // empty, is shown as the end date in parentheses.
            return "Geçerli — " + Musteri + (Bitis == "suresiz" ? " (süresiz)" : " (bitiş: " + Bitis + ")");
          case LisansDurumu.SuresiDolmus:
            return "Süresi dolmuş — " + Musteri + " (bitiş: " + Bitis + ")";
          case LisansDurumu.BaskaMakine:
            return "Bu lisans başka bir bilgisayar için düzenlenmiş";
          case LisansDurumu.Gecersiz:
            return "Lisans dosyası geçersiz (bozuk ya da imzası tutmuyor)";
          // Any state not listed above, not just a missing file, falls through to the no-license
          // message.
          default:
            return "Lisans dosyası yok";
        }
      }
    }
  }
}

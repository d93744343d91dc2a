namespace Dalsario.Lisanslama
{
    // Lisans dosyasının okunan durumu; Yok varsayılandır.
    public enum LisansDurumu { Yok, Gecerli, SuresiDolmus, BaskaMakine, Gecersiz }
}

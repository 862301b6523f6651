// Stand-in for the YG (Yandex Games plugin) ad and sign-in SDK: not rebuilt; the game only has `using YG;`.
namespace YG
{
    /// <summary>Empty marker that keeps the YG namespace; nothing of the SDK is called.</summary>
    internal static class YandexGamesSdk { }
}

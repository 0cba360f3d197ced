using System.Security.Cryptography;
using System.Text;

namespace Syvivik.Tests;

/// <summary>
/// The trial licence's start date as the control stores it in Syvivik_Discussions_Configure.Started:
/// "yyyy-MM-dd", TripleDES/ECB/PKCS7 with the MD5 of "justAPassword" as key, base64
/// (Discussions.cs LicenseDaysLeft, Discussions.DUserAndUtils.cs Utils).
/// </summary>
public static class Trial
{
    static TripleDES Des()
    {
        var des = TripleDES.Create();
        var k = MD5.HashData(Encoding.UTF8.GetBytes("justAPassword"));
        des.Key = [.. k, .. k[..8]]; // the 16-byte (two-key) key as OpenSSL wants it: K1 K2 K1
        // ECB takes no IV, so Encrypt and Decrypt agree on the key alone.
        des.Mode = CipherMode.ECB;
        des.Padding = PaddingMode.PKCS7;
        return des;
    }

    public static string Decrypt(string started)
    {
        using var des = Des();
        // DecryptEcb throws when the padding does not check out.
        return Encoding.UTF8.GetString(des.DecryptEcb(Convert.FromBase64String(started), PaddingMode.PKCS7));
    }

    public static string Encrypt(DateTime start)
    {
        using var des = Des();
        // Only the date is stored; the time of day is dropped.
        return Convert.ToBase64String(des.EncryptEcb(Encoding.UTF8.GetBytes(start.ToString("yyyy-MM-dd")), PaddingMode.PKCS7));
    }
}

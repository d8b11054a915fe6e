using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// DES in CBC mode, with the key and the IV taken from the MD5 of the password; the stored text is
/// the cipher text in Base64.
/// </summary>
public class DESEncryption
{
    public string Encrypt(string value, string password)
    {
        using (DES des = Create(password))
        {
            return Convert.ToBase64String(des.EncryptCbc(Encoding.UTF8.GetBytes(value), des.IV));
        }
    }

    /// <summary>
    /// False, with an empty result, when the value is not Base64 or does not decrypt.
    /// </summary>
    public bool TryDecrypt(string value, string password, out string result)
    {
        result = string.Empty;
        try
        {
            using (DES des = Create(password))
            {
                result = Encoding.UTF8.GetString(des.DecryptCbc(Convert.FromBase64String(value), des.IV));
            }
            return true;
        }
        catch (Exception e) when (e is FormatException || e is CryptographicException)
        {
            return false;
        }
    }

    private static DES Create(string password)
    {
        byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(password));
        DES des = DES.Create();
        des.Key = hash[..8];
        des.IV = hash[8..];
        return des;
    }
}

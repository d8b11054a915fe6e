/*
 * Keeps PlayerPrefs string values encrypted with a caller-supplied password through DESEncryption,
 * and can replace each key with its MD5 hex digest. Every public method derives the stored key the
 * same way, so a later read, check or delete finds an entry only when given the same key-hashing
 * flag used to write it.
 */
using UnityEngine;
using System.Security.Cryptography;

public static class SecurePlayerPrefs {

    public static void DeleteKey(string key, string password, bool encryptKey = true)
    {
        var scheme = new DESEncryption();
        // Passing a different flag than SetString used targets a different PlayerPrefs entry.
        var encryptedKey = encryptKey ? GenerateMD5(key) : key;
        PlayerPrefs.DeleteKey(encryptedKey);
    }

    public static void SetString(string key, string value, string password, bool encryptKey = true)
    {
        var scheme = new DESEncryption();
        var newKey = key;
        if (encryptKey) newKey = GenerateMD5 (key);

        var outString = scheme.Encrypt (value, password);
        PlayerPrefs.SetString (newKey, outString);
    }
    
    public static string GetString(string key, string password, bool decryptKey = true)
    {
        var encryptedKey = decryptKey ? GenerateMD5(key) : key;
        if(PlayerPrefs.HasKey(encryptedKey))
        {
            var scheme = new DESEncryption();
            var inString = PlayerPrefs.GetString (encryptedKey);
            string decryptString;
            scheme.TryDecrypt(inString, password, out decryptString);
            return decryptString;
        }
        // An absent key returns an empty string rather than null.
        return string.Empty;
    }
    public static string GetString(string key, string defaultValue, string password, bool decryptKey = true)
    {
        // HasKey hashes with the same flag, so the default is used only when the stored entry is
        // missing.
        if (HasKey(key, decryptKey))
            return GetString(key, password, decryptKey);
        return defaultValue;
    }

    public static bool HasKey(string key, bool decryptKey = true)
    {
        var encryptedKey = decryptKey ? GenerateMD5(key) : key;
        return PlayerPrefs.HasKey(encryptedKey);
    }

    private static string GenerateMD5(string text)
    {
        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
        byte[] data = System.Text.Encoding.UTF8.GetBytes(text);
        data = md5.ComputeHash(data);
        System.Text.StringBuilder resultData = new System.Text.StringBuilder();
        for (int i = 0; i < data.Length; i++)
        {
            // "X2" writes two uppercase hex digits per byte, e.g. 10 becomes "0A", so the 16-byte
            // digest becomes a 32-character key.
            resultData.Append(data[i].ToString("X2"));
        }
        return resultData.ToString();
    }
}

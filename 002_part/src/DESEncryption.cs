using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// DES in CBC mode. The key, the IV and a MAC key come from the password and a random salt
/// (PBKDF2); the stored text is Base64 of salt, cipher text and the HMAC-SHA256 of the cipher text,
/// so a wrong password is always told apart from a right one.
/// </summary>
public class DESEncryption
{
	private const int SaltSize = 8;
	private const int MacSize = 32;

	public string Encrypt(string value, string password)
	{
		byte[] salt = RandomNumberGenerator.GetBytes(SaltSize);
		byte[] keys = DeriveKeys(password, salt);
		using (DES des = DES.Create())
		{
			des.Key = keys[..8];
			byte[] cipher = des.EncryptCbc(Encoding.UTF8.GetBytes(value), keys[8..16]);
			byte[] mac = HMACSHA256.HashData(keys[16..], cipher);
			byte[] output = new byte[SaltSize + cipher.Length + MacSize];
			salt.CopyTo(output, 0);
			cipher.CopyTo(output, SaltSize);
			mac.CopyTo(output, SaltSize + cipher.Length);
			return Convert.ToBase64String(output);
		}
	}

	/// <summary>
	/// False, with an empty result, when the value is not Base64, too short, or was not encrypted
	/// with this password.
	/// </summary>
	public bool TryDecrypt(string value, string password, out string result)
	{
		result = string.Empty;
		byte[] input;
		try
		{
			input = Convert.FromBase64String(value);
		}
		catch (FormatException)
		{
			return false;
		}
		if (input.Length < SaltSize + 8 + MacSize)
			return false;

		byte[] keys = DeriveKeys(password, input[..SaltSize]);
		byte[] cipher = input[SaltSize..^MacSize];
		if (!CryptographicOperations.FixedTimeEquals(HMACSHA256.HashData(keys[16..], cipher), input[^MacSize..]))
			return false;

		using (DES des = DES.Create())
		{
			des.Key = keys[..8];
			result = Encoding.UTF8.GetString(des.DecryptCbc(cipher, keys[8..16]));
		}
		return true;
	}

	// 8 bytes of DES key, 8 of IV, 32 of MAC key.
	private static byte[] DeriveKeys(string password, byte[] salt)
	{
		return Rfc2898DeriveBytes.Pbkdf2(password, salt, 10000, HashAlgorithmName.SHA256, 48);
	}
}

using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// DES in CBC mode with the key and IV derived from the password and a random salt; the salt goes
/// in front of the cipher text and the whole is Base64.
/// </summary>
public class DESEncryption
{
	private const int SaltSize = 8;

	public string Encrypt(string value, string password)
	{
		byte[] salt = RandomNumberGenerator.GetBytes(SaltSize);
		using (DES des = Create(password, salt))
		{
			byte[] cipher = des.EncryptCbc(Encoding.UTF8.GetBytes(value), des.IV);
			byte[] output = new byte[SaltSize + cipher.Length];
			salt.CopyTo(output, 0);
			cipher.CopyTo(output, SaltSize);
			return Convert.ToBase64String(output);
		}
	}

	/// <summary>
	/// False, with an empty result, when the value is not Base64, too short, or does not decrypt
	/// with this password (its padding comes out wrong).
	/// </summary>
	public bool TryDecrypt(string value, string password, out string result)
	{
		result = string.Empty;
		try
		{
			byte[] input = Convert.FromBase64String(value);
			if (input.Length <= SaltSize)
				return false;

			byte[] salt = new byte[SaltSize];
			Array.Copy(input, salt, SaltSize);
			using (DES des = Create(password, salt))
				result = Encoding.UTF8.GetString(des.DecryptCbc(new ReadOnlySpan<byte>(input, SaltSize, input.Length - SaltSize), des.IV));
			return true;
		}
		catch (FormatException)
		{
			return false;
		}
		catch (CryptographicException)
		{
			return false;
		}
	}

	private static DES Create(string password, byte[] salt)
	{
		byte[] keyAndIV = Rfc2898DeriveBytes.Pbkdf2(password, salt, 10000, HashAlgorithmName.SHA256, 16);
		DES des = DES.Create();
		des.Key = keyAndIV[..8];
		des.IV = keyAndIV[8..];
		return des;
	}
}

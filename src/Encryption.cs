using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Symmetric encryption of short texts kept in PlayerPrefs (alias, password): AES with a key
/// hashed from the key string and a random IV put in front, as Base64. A blank value stays blank
/// both ways, because Save compares the stored text with its blank value.
/// </summary>
public static class Encryption
{
	// Encryption:Encrypt()
	public static string Encrypt( string value, string key )
	{
		if( string.IsNullOrEmpty( value ) ) return string.Empty;

		using( Aes aes = Create( key ) )
		{
			byte[] iv = aes.IV;
			byte[] cipher = aes.EncryptCbc( Encoding.UTF8.GetBytes( value ), iv );
			byte[] message = new byte[ iv.Length + cipher.Length ];
			iv.CopyTo( message, 0 );
			cipher.CopyTo( message, iv.Length );
			return Convert.ToBase64String( message );
		}
	}

	// Encryption:Decrypt()
	public static string Decrypt( string value, string key )
	{
		if( string.IsNullOrEmpty( value ) ) return string.Empty;

		byte[] message = Convert.FromBase64String( value );
		using( Aes aes = Create( key ) )
		{
			int ivSize = aes.BlockSize / 8;
			return Encoding.UTF8.GetString( aes.DecryptCbc( new ReadOnlySpan<byte>( message, ivSize, message.Length - ivSize ), new ReadOnlySpan<byte>( message, 0, ivSize ) ) );
		}
	}

	// Encryption:an AES with its key hashed from the key string and a new random IV
	private static Aes Create( string key )
	{
		Aes aes = Aes.Create();
		aes.Key = SHA256.HashData( Encoding.UTF8.GetBytes( key ) );
		return aes;
	}
}

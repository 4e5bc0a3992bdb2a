using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Symmetric encryption of short texts kept in PlayerPrefs (alias, password).
/// AES-256-CBC with a random IV, authenticated with HMAC-SHA256 (encrypt-then-MAC); both keys are
/// derived from the key string through SHA-256. The text out is Base64 of IV + ciphertext + tag.
/// A blank value stays blank both ways, because Save compares the stored text with its blank value
/// to tell whether credentials are kept; text that is not valid ciphertext for the key decrypts
/// to the blank value.
/// </summary>
public static class Encryption
{
	private const int ivSize = 16;
	private const int tagSize = 32;

	// Encryption:Encrypt()
	public static string Encrypt( string value, string key )
	{
		if( string.IsNullOrEmpty( value ) ) return string.Empty;

		byte[] encryptionKey, authenticationKey;
		DeriveKeys( key, out encryptionKey, out authenticationKey );

		using( Aes aes = Aes.Create() )
		{
			aes.Key = encryptionKey;
			aes.Mode = CipherMode.CBC;
			aes.Padding = PaddingMode.PKCS7;
			aes.GenerateIV();
			byte[] plain = Encoding.UTF8.GetBytes( value );
			byte[] cipher;
			using( ICryptoTransform encryptor = aes.CreateEncryptor() )
				cipher = encryptor.TransformFinalBlock( plain, 0, plain.Length );

			byte[] message = new byte[ ivSize + cipher.Length + tagSize ];
			Buffer.BlockCopy( aes.IV, 0, message, 0, ivSize );
			Buffer.BlockCopy( cipher, 0, message, ivSize, cipher.Length );
			byte[] tag = Hmac( authenticationKey, message, ivSize + cipher.Length );
			Buffer.BlockCopy( tag, 0, message, ivSize + cipher.Length, tagSize );

			return Convert.ToBase64String( message );
		}
	}

	// Encryption:Decrypt()
	public static string Decrypt( string value, string key )
	{
		if( string.IsNullOrEmpty( value ) ) return string.Empty;

		byte[] message;
		try { message = Convert.FromBase64String( value ); }
		catch( FormatException ) { return string.Empty; }

		// At least the IV, one AES block and the tag.
		if( message.Length < ivSize + 16 + tagSize || ( message.Length - ivSize - tagSize ) % 16 != 0 )
			return string.Empty;

		byte[] encryptionKey, authenticationKey;
		DeriveKeys( key, out encryptionKey, out authenticationKey );

		int cipherLength = message.Length - ivSize - tagSize;
		byte[] tag = Hmac( authenticationKey, message, ivSize + cipherLength );
		if( ! CryptographicOperations.FixedTimeEquals( tag, new ReadOnlySpan<byte>( message, ivSize + cipherLength, tagSize ) ) )
			return string.Empty;

		using( Aes aes = Aes.Create() )
		{
			aes.Key = encryptionKey;
			aes.Mode = CipherMode.CBC;
			aes.Padding = PaddingMode.PKCS7;
			byte[] iv = new byte[ ivSize ];
			Buffer.BlockCopy( message, 0, iv, 0, ivSize );
			aes.IV = iv;
			try
			{
				using( ICryptoTransform decryptor = aes.CreateDecryptor() )
					return Encoding.UTF8.GetString( decryptor.TransformFinalBlock( message, ivSize, cipherLength ) );
			}
			catch( CryptographicException ) { return string.Empty; }
		}
	}

	// Encryption:one master key from the key string, then one key for each purpose
	private static void DeriveKeys( string key, out byte[] encryptionKey, out byte[] authenticationKey )
	{
		byte[] master;
		using( SHA256 sha = SHA256.Create() )
			master = sha.ComputeHash( Encoding.UTF8.GetBytes( key ?? string.Empty ) );
		byte[] encryptionLabel = Encoding.UTF8.GetBytes( "encryption" );
		byte[] authenticationLabel = Encoding.UTF8.GetBytes( "authentication" );
		encryptionKey = Hmac( master, encryptionLabel, encryptionLabel.Length );
		authenticationKey = Hmac( master, authenticationLabel, authenticationLabel.Length );
	}

	private static byte[] Hmac( byte[] key, byte[] data, int count )
	{
		using( HMACSHA256 hmac = new HMACSHA256( key ) )
			return hmac.ComputeHash( data, 0, count );
	}
}

/*
 * Encrypts and decrypts strings with 128-bit Rijndael in CBC mode with PKCS7 padding, reading text
 * as UTF-8 and passing ciphertext as Base64. Both directions build their cipher through
 * CreateCipher, so they share one key and initialization vector and undo each other.
 */
using System;
using System.Security.Cryptography;
using System.Text;

public static class MD5
{
    private static string key = "ENCRYPTION_KEY_PLACEHOLDER";

    public static string Encriptar(string data)
    {
        using (RijndaelManaged cipher = CreateCipher())
        using (ICryptoTransform encryptor = cipher.CreateEncryptor())
        {
            byte[] plain = Encoding.UTF8.GetBytes(data);
            return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
        }
    }

    public static string Desencriptar(string data)
    {
        // Input that is not valid Base64 throws a FormatException here, before any cipher is
        // created.
        byte[] encrypted = Convert.FromBase64String(data);
        using (RijndaelManaged cipher = CreateCipher())
        using (ICryptoTransform decryptor = cipher.CreateDecryptor())
        {
            byte[] plain = decryptor.TransformFinalBlock(encrypted, 0, encrypted.Length);
            return Encoding.UTF8.GetString(plain);
        }
    }

    private static RijndaelManaged CreateCipher()
    {
        RijndaelManaged cipher = new RijndaelManaged();
        cipher.Mode = CipherMode.CBC;
        cipher.Padding = PaddingMode.PKCS7;
        cipher.KeySize = 128;
        cipher.BlockSize = 128;

        byte[] keySource = Encoding.UTF8.GetBytes(key);
        byte[] keyBytes = new byte[16];
        // The key text is cut or padded with zeros to exactly 16 bytes: a 10-byte key fills the
        // first 10 bytes and leaves the last 6 at zero.
        int length = Math.Min(keySource.Length, keyBytes.Length);
        Array.Copy(keySource, keyBytes, length);

        cipher.Key = keyBytes;
        cipher.IV = keyBytes;
        return cipher;
    }
}

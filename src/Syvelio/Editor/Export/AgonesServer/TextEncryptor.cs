/*
 * AES helpers that turn a string into Base64 text and back with a key the caller supplies. Encrypt
 * writes a fresh random IV ahead of the ciphertext, and Decrypt splits the first 16 bytes off as
 * that IV. The two methods therefore only work on each other's output and with the same key.
 */
using Godot;
using Syvelio.Foundation.Debug;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace Syvelio.Editor.Export.AgonesServer;

public static class TextEncryptor
{
    public static string Encrypt(string plainText, byte[] key)
    {
        using Aes aes = Aes.Create();
        // The key must be 16, 24 or 32 bytes long, or this setter throws.
        aes.Key = key;
        aes.GenerateIV();

        ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);
        using MemoryStream memoryStream = new();
        // The IV is written first, unencrypted. A new IV on every call means the same text gives
        // different output each time.
        memoryStream.Write(aes.IV, 0, aes.IV.Length);
        using (CryptoStream cryptoStream = new(memoryStream, encryptor, CryptoStreamMode.Write))
        using (StreamWriter streamWriter = new(cryptoStream))
        {
            streamWriter.Write(plainText);
        }

        byte[] cipherTextBytes = memoryStream.ToArray();
        return Convert.ToBase64String(cipherTextBytes);
    }

    public static string Decrypt(string cipherText, byte[] key)
    {
        byte[] cipherTextBytes = Convert.FromBase64String(cipherText);

        // 16 bytes is the AES block size and so the IV length; input shorter than that makes
        // BlockCopy throw.
        byte[] iv = new byte[16];
        Buffer.BlockCopy(cipherTextBytes, 0, iv, 0, iv.Length);

        byte[] encryptedBytes = new byte[cipherTextBytes.Length - iv.Length];
        Buffer.BlockCopy(cipherTextBytes, iv.Length, encryptedBytes, 0, encryptedBytes.Length);

        using Aes aes = Aes.Create();
        aes.Key = key;
        aes.IV = iv;

        ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);
        using MemoryStream memoryStream = new(encryptedBytes);
        using CryptoStream cryptoStream = new(memoryStream, decryptor, CryptoStreamMode.Read);
        using StreamReader streamReader = new(cryptoStream);
        return streamReader.ReadToEnd();
    }
}

/*
 * Encrypts text with AES and returns the ciphertext either as raw bytes or as Base64, using a
 * built-in key or one the caller passes. The string overloads pass their input on to
 * AesEncryptToBytes. Only the default-key overload catches errors; it logs them and returns an
 * empty string.
 */
using System;
using log4net;
using System.IO;
using System.Security.Cryptography;

namespace lansaTor.IData;

public class AesUtil
{
    private const string KEY = "PLACEHOLDER_KEY1";
    private static readonly ILog Log = LogManager.GetLogger(typeof(AesUtil));

    /// <summary>
    ///     内容AES加密 默认密钥
    /// </summary>
    public static string AesEncrypt(string content)
    {
        try
        {
            return AesEncrypt(content, KEY);
        }
        catch (Exception e)
        {
            Log.Error(e.Message, e);
            // Callers of the default-key overload get an empty string in place of an exception
            // when encryption fails.
            return "";
        }
    }

    /// <summary>
    ///     内容AES加密 自定义密钥
    /// </summary>
    public static string AesEncrypt(string content, string encryptKey)
    {
        var encryptedData = AesEncryptToBytes(content, encryptKey);
        return Convert.ToBase64String(encryptedData);
    }

    /// <summary>
    ///     内容AES加密 自定义密钥 返回 bytes
    /// </summary>
    public static byte[] AesEncryptToBytes(string content, string encryptKey)
    {
        var aes = Aes.Create();
        aes.KeySize = 128;
        aes.BlockSize = 128;
        aes.Mode = CipherMode.ECB;
        aes.Padding = PaddingMode.PKCS7;
        // The key string's UTF-8 bytes become the key, so it must encode to 16, 24 or 32 bytes.
        // The same bytes are passed as the IV, which ECB mode does not use.
        var encryptor = aes.CreateEncryptor(System.Text.Encoding.UTF8.GetBytes(encryptKey),
            System.Text.Encoding.UTF8.GetBytes(encryptKey));
        using var memoryStream = new MemoryStream();
        using var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);
        // Disposing the writer also disposes the CryptoStream, which writes the final PKCS7-padded
        // block. ToArray still works afterwards on the closed MemoryStream.
        using (var streamWriter = new StreamWriter(cryptoStream))
        {
            streamWriter.Write(content);
        }

        return memoryStream.ToArray();
    }
}

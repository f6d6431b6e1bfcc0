using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Security.Cryptography;
using System.Threading;
using Microsoft.Win32;
using System.Management;
using System.Net;

namespace PrintScoutClient
{
    /// <summary>
    /// Defines useful static functions.
    /// </summary>
    public static class Utilities
    {
        /// Used to compute verification codes.
        private static MD5CryptoServiceProvider md5Generator;

        /// Utilized to encrypt and decrypt code.
        private static RijndaelManaged rijndael;

        /// Initialization vector used in the encryption algorithm
        private static byte[] iv = new byte[] { 10, 125, 63, 9, 230, 1, 54, 123, 5, 4, 47, 12, 201, 203, 199, 87 };
        private static object syncRoot;

        static Utilities()
        {
            md5Generator = new MD5CryptoServiceProvider();
            rijndael = new RijndaelManaged();
            syncRoot = new Object();
        }

        /// <summary>
        /// Returns a MD5 secure data for a given information.
        /// </summary>
        /// <param name="data">Data to encode</param>
        /// <returns>Encoded data</returns>
        public static string GetMD5(string data)
        {
            // The buffer has one byte per character because ToUTF8 keeps only the low byte of each
            // UTF-16 code unit. Characters above U+00FF therefore lose their high byte before
            // hashing. For example, "AB" encodes as 41 00 42 00 and is hashed as 41 42.
            byte[] buffer = new byte[data.Length];

            byte[] bytes = Encoding.Unicode.GetBytes(data);

            ToUTF8(bytes, 0, bytes.Length, buffer, 0);

            return GetMD5(buffer);
        }

        /// <summary>
        /// Returns the IP Address from the local machine.
        /// </summary>
        /// <returns>The first IPv4 address of the local machine.</returns>
        public static string GetMachineIpAddress()
        {
            string name = Dns.GetHostName();
            IPAddress[] addresses = Dns.GetHostAddresses(name);
            foreach (var address in addresses)
            {
                if (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    if (!address.ToString().Contains(":"))
                        return address.ToString();
                }
            }
            throw new NotImplementedException("No IPv4 address was found");
        }

        private static string GetMD5(byte[] data)
        {
            byte[] hashCode;

            // The MD5 instance is shared by every caller, so its ComputeHash calls are serialised
            // here.
            lock (syncRoot)
            {

                hashCode = md5Generator.ComputeHash(data);

            }

            return ToHexString(hashCode);
        }

        private static string ToHexString(byte[] data)
        {
            // Each input byte becomes two UTF-16LE characters of two bytes each. A 16-byte MD5
            // hash therefore yields a 32-character string.
            byte[] buffer = new byte[data.Length * 4];

            int offset = 0;

            for (int i = 0; i < data.Length; i++)
            {
                // A byte such as 0xAF splits into 10 and 15, which are written as the uppercase
                // characters 'A' and 'F'.
                byte highByte = (byte)(data[i] / 16);
                byte lowByte = (byte)(data[i] % 16);

                if (highByte >= 0 && highByte <= 9)
                {
                    buffer[offset++] = (byte)(highByte + 0x30);
                }
                else
                {
                    buffer[offset++] = (byte)(highByte - 10 + 0x41);
                }
                // This zero is the high byte of the UTF-16LE code unit, so Encoding.Unicode can
                // decode the buffer.
                buffer[offset++] = 0;

                if (lowByte >= 0 && lowByte <= 9)
                {
                    buffer[offset++] = (byte)(lowByte + 0x30);
                }
                else
                {
                    buffer[offset++] = (byte)(lowByte - 10 + 0x41);
                }
                buffer[offset++] = 0;
            }

            return Encoding.Unicode.GetString(buffer);
        }

        private static void ToUTF8(byte[] inputBuffer, int inputOffset, int inputCount,
                   byte[] outputBuffer, int outputOffset)
        {
            // The loop copies every second input byte and stops early once the output buffer is
            // full. A short output therefore receives only a prefix.
            for (int i = 0; i < inputCount && outputOffset < outputBuffer.Length; i += 2)
            {
                outputBuffer[outputOffset++] = inputBuffer[inputOffset];
                inputOffset += 2;
            }
        }

        /// <summary>
        /// Generates a Password Verification Code.
        /// 
        /// Code orientated towards this sort of application only.
        /// </summary>
        public static string GetPasswordCode(int length)
        {
            return GetPasswordCode("", length);
        }


        /// <summary>
        /// Makes a password to validate towards a given password code.
        /// </summary>
        /// <param name="code">Password code</param>
        /// <param name="length">Key length</param>
        /// <returns>Password to validate towards a given code</returns>
        public static string MakePassword(string code, int length)
        {

            string constant = "SAF* 0ASFAS     $    <><><";

            // The date is part of the input, so a generated password only matches on the same
            // local calendar day.
            string buffer = DateTime.Today.ToString("ddMMyyyy") + constant + code.ToUpper();

            buffer = GetMD5(buffer);

            // The MD5 hex string is 32 characters long, so length may be at most 32.
            if (length > buffer.Length)
            {
                throw new ArgumentException("length deve ser no máximo " + buffer.Length.ToString());
            }

            buffer = buffer.Substring(0, length);

            return buffer;
        }


        /// <summary>
        /// Validates a given password code
        /// </summary>
        public static bool ValidatePassword(string password, string code)
        {
            // makes the password to validate towards the given code

            string pass = MakePassword(code, password.Length);

            // compares the given password to the one generated; an empty password is never valid

            return password.Length > 0 && password.ToUpper() == pass.ToUpper();
        }


        /// <summary>
        /// Recursive method that computes password code
        /// </summary>
        /// <param name="code">Output</param>
        private static string GetPasswordCode(string code, int length)
        {
            /* Gives the random generator some time to gather entropy */
            Thread.Sleep(100);

            string buffer = "QWERTYUPADFGHJKLZXCVBNM";

            /* Reverses order */
            char[] characters = buffer.ToCharArray();
            Array.Reverse(characters);

            // The letter at each position is picked by index, so the reversal does not change
            // which letters can appear.
            Random random = new Random();

            // Recursion adds one character per call, so the call depth equals length.
            if (code.Length < length)
            {
                // Even positions receive a letter and odd positions receive a digit from 1 to 9.
                // For example, length 4 gives a pattern like "K3B7".
                if (code.Length % 2 == 0)
                {
                    int index = random.Next(characters.Length);
                    return GetPasswordCode(code + characters[index], length);
                }
                else
                {
                    int index = random.Next(1, 10);
                    return GetPasswordCode(code + index.ToString(), length);
                }
            }

            return code;
        }


        /// <summary>
        /// Internal function that encrypts a data
        /// </summary>
        public static byte[] Encrypt(byte[] data, string key)
        {
            /* Computes MD5 processing of the encryption key */
            key = GetMD5(key);
            byte[] bytes = Encoding.Unicode.GetBytes(key);

            // With the default 128-bit block size the key buffer holds 16 bytes. Only the first 16
            // hex characters of the key's MD5 become the AES key.
            byte[] buffer = new byte[rijndael.BlockSize / 8];
            ToUTF8(bytes, 0, bytes.Length, buffer, 0);

            ICryptoTransform encryptor = rijndael.CreateEncryptor(buffer, iv);

            return encryptor.TransformFinalBlock(data, 0, data.Length);
        }

        /// <summary>
        /// Decrypts data utilizing a given key via string.
        /// </summary>
        /// <param name="data">Data to be decrypted</param>
        /// <param name="key">Key to use as algorithm</param>
        /// <returns>Decrypted string data</returns>
        public static byte[] Decrypt(byte[] data, string key)
        {
            /* Computes MD5 processing of the encryption key */
            key = GetMD5(key);
            byte[] bytes = Encoding.Unicode.GetBytes(key);

            // Decrypt derives the key the same way as Encrypt, so both must change together.
            byte[] buffer = new byte[rijndael.BlockSize / 8];
            ToUTF8(bytes, 0, bytes.Length, buffer, 0);

            ICryptoTransform decryptor = rijndael.CreateDecryptor(buffer, iv);

            return decryptor.TransformFinalBlock(data, 0, data.Length);
        }

        /// <summary>
        /// Decrypts Base64 encoded data and returns it as UTF-8 text
        /// </summary>
        public static string Decrypt(string data, string key)
        {
            // The input must be Base64, and the decrypted bytes are read as UTF-8.
            return Encoding.UTF8.GetString(Decrypt(Convert.FromBase64String(data), key));
        }

        public static bool CheckIp(string ip)
        {
            // Only the ":8082" suffix is removed, along with anything after it. Any other port
            // makes the match fail.
            if (ip.Contains(":8082"))
            {
                int i = ip.IndexOf(":8082");
                ip = ip.Remove(i);
            }
            return System.Text.RegularExpressions.Regex.IsMatch(
              ip,
              @"^[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}$"
            );
        }
    }
}

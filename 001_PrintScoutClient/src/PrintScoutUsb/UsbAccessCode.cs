using System;
using System.Security.Cryptography;
using System.Text;

namespace PrintScoutUsb
{
    /// <summary>
    /// Access code of the PrintScout USB agent: the agent shows a code on its page and answers
    /// only pages that carry "?accesscode=" with the password made from that code today. The
    /// agent and the client share this class.
    /// </summary>
    public static class UsbAccessCode
    {
        /// <summary>
        /// Length of the password taken from the MD5 text.
        /// </summary>
        private const int PasswordLength = 8;

        /// <summary>
        /// The password of the day for the code, made as Utilities.MakePassword makes its own:
        /// date + constant + code in capitals, MD5 in hex capitals, first characters.
        /// </summary>
        public static string MakePassword(string code)
        {
            string constant = "SAF* 0ASFAS     $    <><><";

            string buffer = DateTime.Today.ToString("ddMMyyyy") + constant + code.ToUpper();

            byte[] hash;
            using (MD5 md5 = MD5.Create())
            {
                hash = md5.ComputeHash(Encoding.ASCII.GetBytes(buffer));
            }

            return BitConverter.ToString(hash).Replace("-", "").Substring(0, PasswordLength);
        }
    }
}

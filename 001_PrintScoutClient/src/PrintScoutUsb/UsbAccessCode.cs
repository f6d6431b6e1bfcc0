using System;
using PrintScoutClient;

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
        /// Length of the password.
        /// </summary>
        private const int PasswordLength = 8;

        /// <summary>
        /// The password of the day for the code, made by Utilities.MakePassword.
        /// </summary>
        public static string MakePassword(string code)
        {
            return Utilities.MakePassword(code, PasswordLength);
        }
    }
}

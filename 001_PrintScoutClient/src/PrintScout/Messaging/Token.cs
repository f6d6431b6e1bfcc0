using System;

namespace PrintScout.Messaging
{
    /// <summary>
    /// Token de acesso do cliente, no formato "site-chave": o número antes do primeiro '-' é o
    /// site do cliente.
    /// </summary>
    [Serializable]
    public class Token
    {
        private string text;

        public Token(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// Id do site do cliente; 0 quando o token não começa por um número.
        /// </summary>
        public int SiteId
        {
            get
            {
                int siteId;
                string site = text == null ? "" : text.Split('-')[0];
                return int.TryParse(site, out siteId) ? siteId : 0;
            }
        }

        public override string ToString()
        {
            return text;
        }
    }
}

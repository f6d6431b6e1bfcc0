/*
 * Wraps the framework ping in a yes/no reachability check. It sends one echo request and disposes
 * the pinger before the reply is inspected. It returns true only for a Success status. Any
 * exception, such as a host name that cannot be resolved, yields false instead of propagating.
 */
using System.Net.NetworkInformation;


namespace PrintScoutClient
{
    class Ping
    {
        public static bool Do(string address)
        {
            return Do(address, 0);
        }
        /// <summary>
        /// Retorna verdadeiro caso receba resposta do host
        /// caso timeout == 0 utiliza o timeout padrão do windows
        /// </summary>
        public static bool Do(string address, int timeout)
        {
            try
            {
                PingReply pingResponse;
                using (System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping())
                {
                    // Zero picks the overload without a timeout; any other value is passed through
                    // as milliseconds.
                    if (timeout == 0)
                    {
                        pingResponse = ping.Send(address);
                    }
                    else
                    {
                        pingResponse = ping.Send(address, timeout);
                    }
                }

                return pingResponse.Status == IPStatus.Success ? true : false;
            }
            catch
            {
                return false;
            }
        }
    }
}

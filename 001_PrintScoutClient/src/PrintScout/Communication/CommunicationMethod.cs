/*
 * Lists two communication channels, e-mail and web service, numbered from 1 rather than 0.
 */
namespace PrintScout.Communication
{
    public enum CommunicationMethod
    {
        EMail = 1,

        WebService = 2
    }
}

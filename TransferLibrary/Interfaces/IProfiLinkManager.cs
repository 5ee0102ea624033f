/*
 * Declares checks on links and parsing of URLs into server keys; EnsureProfiLink can replace the
 * caller's url string.
 */
using TransferLibrary.Managers;

namespace TransferLibrary.Interfaces
{
    public interface IProfiLinkManager
    {
        ServerFileKey EnsureProfiLink(ref string url);

        bool IsCZShareLink(string url);

        ServerFileKey ParseUrlBasic(string url);

        ServerFileKey ParseUrlProfi(string url);
    }
}

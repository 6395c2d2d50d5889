/*
 * Holds two path strings, one for scan and one for ble.
 */
namespace Dratatra.websock
{
    class RoUri
    {
        public static readonly string UriScan = "/dratatra/scan";
        public static readonly string UriBle = "/dratatra/ble";
    }
}

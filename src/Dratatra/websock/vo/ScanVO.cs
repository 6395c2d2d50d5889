/*
 * Scan message: Device is set only in founded pushes.
 */
using ElsaNor;

namespace Dratatra.websock.vo
{
    public class ScanVO : BaseVO
    {
        public DeviceInfo Device;
    }
}

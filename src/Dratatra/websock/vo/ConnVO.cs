/*
 * Connect message: carries the device and, in status pushes, a connstatus value.
 */
using ElsaNor;

namespace Dratatra.websock.vo
{
    class ConnVO : BaseVO
    {
        public string ConnStatus;
        public DeviceInfo Device;
    }
}

/*
 * Envelope fields common to every message. Handlers first read incoming text as this type to route
 * it by ServiceType.
 */
using System;

namespace Dratatra.websock.vo
{
    public class BaseVO
    {
        public string Origin;
        public string Direction;
        public string ServiceType;
        public string Action;
        public int Result;
        public string Message;
    }
}

/*
 * Defines the scanner's started and stopped states and the callback that reports them.
 */
using Windows.Devices.Enumeration;

namespace ElsaNor
{
    public enum ScannerStatus
    {
        Started,
        Stoped
    }

    public delegate void ScannerStatusChanged(ScannerStatus status);
}

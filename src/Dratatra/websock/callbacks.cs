/*
 * Declares callback signatures that carry JSON text for messages received and sent.
 */
namespace Dratatra.websock
{
    public delegate void OnMessage(string jsonData);
    public delegate void OnSend(string jsonData);
}

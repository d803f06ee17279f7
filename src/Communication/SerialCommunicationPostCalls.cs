/*
 * Callbacks SerialCommunication makes to report connect state, sent and received bytes and log
 * text; registered through SetPostCallInterface.
 */
using System.IO.Ports;
using System.Windows;

namespace I3CHub.Communication
{
    public interface SerialCommunicationPostCalls
    {
        void UpdateConnectState(bool connectState);
        void UpdateAsyncCommand(byte[] buffer, int len);
        void UpdateCommandAnswer(byte[] buffer, int len);
        void UpdateCommandAnswer(string buffer);
        void UpdateCommandAnswer(string buffer, int len);

    }
}

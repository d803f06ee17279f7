using System;
using System.Collections.Generic;
using EvkBoard;
using I3CHub.Communication;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace I3CHub.Tests
{
    /// <summary>
    /// The program's serial, protocol and bus objects joined as the main window joins them, on a
    /// stand-in board; it records what the serial layer reports.
    /// </summary>
    class BoardRig : SerialCommunicationPostCalls, IDisposable
    {
        public Board Board;
        public SerialCommunication SC = new SerialCommunication();
        public EVKProtocol EVK = new EVKProtocol();
        public I2C I2CStat = new I2C();
        public I3C I3CStat = new I3C();
        public List<byte[]> Pushed = new List<byte[]>();

        public BoardRig(params byte[] _targets)
        {
            Board = new Board(_targets);
            Board.Start();
            SerialCommunication.SerialConfiguration.PortName = Board.PortName;
            SerialCommunication.SerialConfiguration.DtrEnable = false;
            SerialCommunication.SerialConfiguration.RtsEnable = false;
            SC.SetPostCallInterface(this);
            SC.InitPort();
        }

        /// <summary>
        /// Closes the port, whose reading loop would otherwise keep running.
        /// </summary>
        public void Dispose()
        {
            SC.Disconnect();
        }

        public void UpdateAsyncCommand(byte[] buffer, int len)
        {
            Pushed.Add(buffer[..len]);
        }

        public void UpdateConnectState(bool connectState) { }
        public void UpdateCommandAnswer(byte[] buffer, int len) { }
        public void UpdateCommandAnswer(string buffer) { }
        public void UpdateCommandAnswer(string buffer, int len) { }
    }
}

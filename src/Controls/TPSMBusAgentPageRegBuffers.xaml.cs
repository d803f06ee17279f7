/*
 * Shows the four SMBus buffer register pages of one target port, one tab each, and keeps the view
 * model's page pointer on the page of the open tab. The page numbers come from the target port id.
 * A port change through TPSelectionUpdated therefore first recomputes all four page indices and
 * then rereads the selected tab. The lists are bound either to an explicit device or to the one
 * from App.getDevice().
 */
using System;
using System.Windows;
using System.Windows.Controls;
using I3CHub.Communication;
using I3CHub.ModelView;
using I3CHub.Devices;

namespace I3CHub.Controls
{
    /// <summary>
    /// Interaction logic for the SMBus agent page buffers of a target port
    /// </summary>
    public partial class TPSMBusAgentPageRegBuffers : UserControl, SMBUFPageTpUpdate
	{
		public I2C I2CStat;  // I2C Status 
        public I3C I3CStat;  // I3C Status 
        public SerialCommunication SC;
		internal EVKProtocol EVK;    
		public SensorDevice sensor;

        private TPSMBusAgentPageBuffersModelView DMV;

        public TPSMBusAgentPageRegBuffers()
		{
            DMV = new TPSMBusAgentPageBuffersModelView(this);
            this.DataContext = DMV;
            InitializeComponent();
			reglistTransmitBuffers.SetRegisterSet(RegisterSet.SMBUF_TX);
			reglistTransmitBuffers.SetDevice(App.getDevice());
            reglistDevList.SetRegisterSet(RegisterSet.SMBUF_DEVLIST);
            reglistDevList.SetDevice(App.getDevice());
            reglistRecvBuffer0.SetRegisterSet(RegisterSet.SMBUF_RX0);
            reglistRecvBuffer0.SetDevice(App.getDevice());
            reglistRecvBuffer1.SetRegisterSet(RegisterSet.SMBUF_RX1);
            reglistRecvBuffer1.SetDevice(App.getDevice());
            // The page indices must be set before UpdatePageIndexBySel reads them.
            UpdatePageIndexbyTP();
            UpdatePageIndexBySel();
            // If no tab is selected yet, UpdatePageIndexBySel returns early. This line makes the
            // transmit page the starting pointer either way.
            DMV.PageRegistersPointer = (byte)reglistTransmitBuffers.PageIndex;

        }

        /// <summary>
        /// Binds all four lists to the given device, whereas refreshDevice fetches App.getDevice()
        /// again for each list.
        /// </summary>
        public void setDevice(SensorDevice device)
		{
			reglistTransmitBuffers.SetDevice(device);
			reglistDevList.SetDevice(device);
			reglistRecvBuffer0.SetDevice(device);
			reglistRecvBuffer1.SetDevice(device);
		}

		public void refreshDevice()
		{
			reglistTransmitBuffers.SetDevice(App.getDevice());
            reglistDevList.SetDevice(App.getDevice());
            reglistRecvBuffer0.SetDevice(App.getDevice());
            reglistRecvBuffer1.SetDevice(App.getDevice());
        }

		private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            UpdatePageIndexBySel();
        }

        internal void UpdatePageIndexBySel() {
            // Tabs are matched by their Name, so a tab with any other name leaves the pointer
            // unchanged.
            TabItem sel = tabControl.SelectedItem as TabItem;
            if(sel == null) return;
            if (sel.Name.Equals("transmitBufferTab")) {
                DMV.PageRegistersPointer = (byte)reglistTransmitBuffers.PageIndex;
            }
            if (sel.Name.Equals("devicesAddressListTab")) {
                DMV.PageRegistersPointer = (byte)reglistDevList.PageIndex;
            }
            if (sel.Name.Equals("receiveBuffer0Tab")) {
                DMV.PageRegistersPointer = (byte)reglistRecvBuffer0.PageIndex;
            }
            if (sel.Name.Equals("receiveBuffer1Tab")) {
                DMV.PageRegistersPointer = (byte)reglistRecvBuffer1.PageIndex;
            }
        }

        internal void UpdatePageIndexbyTP()
        {
            // Each target port owns four consecutive pages starting at 16: TpId 0 gives pages 16
            // to 19, and TpId 2 gives pages 24 to 27.
            reglistTransmitBuffers.PageIndex = 16 + DMV.TpId*4;
            reglistDevList.PageIndex = 17 + DMV.TpId*4;
            reglistRecvBuffer0.PageIndex = 18 + DMV.TpId*4;
            reglistRecvBuffer1.PageIndex = 19 + DMV.TpId*4;
        }

        void SMBUFPageTpUpdate.TPSelectionUpdated(int tp)
        {
            // Order matters, because the pointer is read from the indices recomputed here, and
            // those come from DMV.TpId.
            UpdatePageIndexbyTP();
            UpdatePageIndexBySel();
        }
	}
}

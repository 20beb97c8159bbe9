using System;

using QualaNo.Data;
using QualaNo.Messaging;
using ChannelsNet.Mtp;
using CommonNet.Interop;

namespace QualaNo.Channels.Mtp
{
    /// <summary>
    /// Talks to a device through the MTP client passed to the constructor, which it owns and
    /// disposes. The connection info is the client's device id.
    /// </summary>
    public class DeviceMtpChannel : IDeviceMtpChannel, IDisposable
    {
        private enum MTPCommandID : uint
        {
            CMD_GET_DEVICE_INFO = 0x00009005,
        }

        protected IMTPChannel Client { get; }

        public DeviceMtpChannel(IMTPChannel mtpClient)
        {
            Client = mtpClient;
        }

        public string ConnectionInfo
        {
            get { return Client.ConnectionInfo; }
            set { Client.ConnectionInfo = value; }
        }

        public void Connect()
        {
            Client.Connect();
        }

        public void Disconnect()
        {
            Client.Disconnect();
        }

        /// <summary>
        /// The device answers with the DeviceInfo layout. Both the call result and the device
        /// response code must succeed, or MTPChannelException is thrown.
        /// </summary>
        public DeviceInfo RetrieveDeviceInfo()
        {
            byte[] payload;
            var result = Client.RetrieveObject((uint)MTPCommandID.CMD_GET_DEVICE_INFO, 0, out payload);
            var resp = default(MTPResponseCode);
            if (result != HResult.S_OK || (resp = Client.GetLastResponseCode()) != MTPResponseCode.MTP_RESPONSE_OK)
            {
                throw new MTPChannelException(result, resp, "Failed to retrieve device info!");
            }
            return MessageSerializer.Default.Deserialize<DeviceInfo>(new Message(MessageID.GetDeviceInfoResp, payload));
        }

        public void Dispose()
        {
            Client.Dispose();
        }
    }
}

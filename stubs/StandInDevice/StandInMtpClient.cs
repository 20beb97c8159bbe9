// Stand-in for the MTP client (MTPChannel), which needs Windows and its native library. It talks
// to stand-in devices known by id instead of USB devices: the device-info command (0x9005) is
// answered with the device's identity in the DeviceInfo layout, get-version (0x9006) with its
// five version words, any other command with MTP_RESPONSE_OPERATION_NOT_SUPPORTED, and every
// command while no device is connected with MTP_RESPONSE_SESSION_NOT_OPEN. The file operations,
// which no project code calls, throw NotSupportedException.
using System;
using System.Collections.Generic;
using System.Linq;

using ChannelsNet.Mtp;
using CommonNet.Interop;

namespace QualaNo.StandIns
{
    public class StandInMtpClient : IMTPChannel
    {
        private const uint GetDeviceInfo = 0x9005;
        private const uint GetVersion = 0x9006;
        private const int DeviceInfoLength = 57;

        private readonly IDictionary<string, StandInDevice> devices;
        private StandInDevice connected;
        private string connectionInfo = string.Empty;
        private MTPResponseCode lastResponseCode;

        /// <summary>
        /// devices maps an MTP device id to the stand-in device behind it; it is read on each call.
        /// </summary>
        public StandInMtpClient(IDictionary<string, StandInDevice> devices)
        {
            this.devices = devices;
        }

        public bool IsConnected => connected != null;

        public string ConnectionInfo
        {
            get { return connectionInfo; }
            set
            {
                if (connectionInfo == value) return;
                Disconnect();
                connectionInfo = value;
            }
        }

        public void Connect()
        {
            if (string.IsNullOrEmpty(connectionInfo)) throw new NullReferenceException("ConnectionInfo must not be null or empty!");
            if (!devices.TryGetValue(connectionInfo, out connected))
                throw new MTPChannelException(HResult.E_Fail, MTPResponseCode.NULL, "Failed to connect to device!");
        }

        public void Disconnect()
        {
            connected = null;
            connectionInfo = string.Empty;
        }

        public string[] GetDeviceIds()
        {
            return devices.Keys.ToArray();
        }

        public HResult RetrieveObject(uint command, uint object_id, out byte[] object_buffer)
        {
            object_buffer = new byte[] { };
            lastResponseCode = MTPResponseCode.MTP_RESPONSE_OK;
            if (connected == null)
                lastResponseCode = MTPResponseCode.MTP_RESPONSE_SESSION_NOT_OPEN;
            else if (command == GetDeviceInfo)
                object_buffer = connected.DeviceAlivePayload().Take(DeviceInfoLength).ToArray();
            else if (command == GetVersion)
                object_buffer = connected.VersionPayload();
            else
                lastResponseCode = MTPResponseCode.MTP_RESPONSE_OPERATION_NOT_SUPPORTED;
            return HResult.S_OK;
        }

        public MTPResponseCode GetLastResponseCode()
        {
            return lastResponseCode;
        }

        public HResult SendObject(uint command, uint object_id, byte[] object_buffer) => throw new NotSupportedException();
        public HResult SendData(Guid content, Guid format, byte[] data, string filename) => throw new NotSupportedException();
        public HResult RetrieveData(string filename, out byte[] data) => throw new NotSupportedException();
        public HResult DeleteContent(string filename) => throw new NotSupportedException();
        public HResult ContentExists(string filename, out bool found) => throw new NotSupportedException();

        public void Dispose()
        {
            Disconnect();
        }
    }
}

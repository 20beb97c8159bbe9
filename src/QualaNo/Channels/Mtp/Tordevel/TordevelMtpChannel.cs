/*
 * Reads a device's version record over MTP by sending a vendor command through the base channel's
 * Client and unpacking the returned payload into five 32-bit fields. The call fails with an
 * exception if either the HResult or the device response code is not OK.
 */
using System;

using QualaNo.Messaging;
using ChannelsNet.Mtp;
using CommonNet.Interop;
using QualaNo.Data.Tordevel;

namespace QualaNo.Channels.Mtp.Tordevel
{
    public class TordevelMtpChannel : DeviceMtpChannel
    {
        private enum MTPCommandID : uint
        {
            CMD_GET_VERSION = 0x00009006,
        }

        public TordevelMtpChannel(IMTPChannel mtpClient) : base(mtpClient)
        {

        }

        public TordevelVersionData RetrieveVersionData()
        {
            byte[] payload;
            var result = Client.RetrieveObject((uint)MTPCommandID.CMD_GET_VERSION, 0, out payload);
            var resp = default(MTPResponseCode);
            // Because of short-circuiting, the response code is queried only when RetrieveObject
            // succeeded; otherwise the exception carries the default code.
            if (result != HResult.S_OK || (resp = Client.GetLastResponseCode()) != MTPResponseCode.MTP_RESPONSE_OK)
            {
                throw new MTPChannelException(result, resp, "Failed to retrieve version data!");
            }
            // The payload must hold at least 20 bytes, read in host byte order; a shorter one
            // makes BitConverter throw.
            return new TordevelVersionData
            {
                TivaFirmwareVersion = BitConverter.ToUInt32(payload, 0),
                TivaBuildNumber = BitConverter.ToUInt32(payload, 4),
                DSPVersion = BitConverter.ToUInt32(payload, 8),
                RadioFirmwareVersion = BitConverter.ToUInt32(payload, 12),
                Unused = BitConverter.ToUInt32(payload, 16),
            };
        }
    }
}

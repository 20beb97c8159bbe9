/*
 * Reads a device's version information over MTP by issuing a vendor command and unpacking the
 * returned bytes into a GchVersionData record.
 */
using System;
using ChannelsNet.Mtp;
using CommonNet.Interop;
using QualaNo.Data.Gch;

namespace QualaNo.Channels.Mtp.Gch
{
    public class GchMtpChannel
        : DeviceMtpChannel
    {
        public GchMtpChannel(IMTPChannel mtpClient)
            : base(mtpClient)
        {

        }

        public GchVersionData RetrieveVersionData()
        {
            HResult hres = Client.RetrieveObject(
                (uint)HawkMTPCommandID.CMD_GET_VERSION,
                object_id: 0u,
                out byte[] versionData
                );
            MTPResponseCode responseCode = 0;
            // The response code is read only when the HResult is S_OK, so an HResult failure
            // reaches the exception with a response code of 0.
            if (hres != HResult.S_OK || (responseCode = Client.GetLastResponseCode()) != MTPResponseCode.MTP_RESPONSE_OK)
            {
                throw new MTPChannelException(hres, responseCode, "Failed to retrieve version data!");
            }

            // Five 32-bit values at offsets 0, 4, 8, 12 and 16, in host byte order; a reply
            // shorter than 20 bytes makes BitConverter throw.
            return new GchVersionData
            {
                TivaFirmwareVersion = BitConverter.ToUInt32(versionData, 0),
                TivaBuildNumber = BitConverter.ToUInt32(versionData, 4),
                DspFirmwareVersion = BitConverter.ToUInt32(versionData, 8),
                RadioFirmwareVersion = BitConverter.ToUInt32(versionData, 12),
                FpgaFirmwareVersion = BitConverter.ToUInt32(versionData, 16),
            };
        }

        private enum HawkMTPCommandID : uint
        {
            CMD_GET_VERSION = 0x00009006,
        }
    }
}

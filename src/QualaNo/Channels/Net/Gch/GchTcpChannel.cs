/*
 * Sends calibration start and stop commands and queries version data over a TCP device channel.
 * Each request is a Message with a numeric code and an empty payload. The version reply is decoded
 * with the same 20-byte layout as the MTP path.
 */
using System;
using System.Threading.Tasks;
using QualaNo.Channels.Net;
using QualaNo.Channels.Net.Tordevel;
using QualaNo.Data.Gch;
using QualaNo.Messaging;

namespace QualaNo.Channels.Net.Gch
{
    public class GchTcpChannel
        : DeviceTcpChannel
    {
        public Task StartCalibration()
        {
            // Only the send is awaited here; unlike GetVersionData, no reply is matched.
            return SendAsync(new Message(559, new byte[0]));
        }

        public Task StopCalibration()
        {
            return SendAsync(new Message(560, new byte[0]));
        }

        /// <summary>
        /// Waits up to timeout_ms for an MI_GET_VERSION_ACK reply; the payload is read as five
        /// consecutive 32-bit unsigned values.
        /// </summary>
        public async Task<GchVersionData> GetVersionData(double timeout_ms = 500)
        {
            // The continuation does not resume on the caller's captured context because of
            // ConfigureAwait(false).
            var response = await SendReceiveAsync(
                new Message((ushort)MIControlCode.CTRL_GET_VERSION, new byte[0]),
                expectedResponse: (ushort)MIHeaderCode.MI_GET_VERSION_ACK,
                timeout_ms
                ).ConfigureAwait(false);

            byte[] payload = response.Message.Payload;
            // A payload shorter than 20 bytes makes BitConverter throw.
            return new GchVersionData
            {
                TivaFirmwareVersion = BitConverter.ToUInt32(payload, 0),
                TivaBuildNumber = BitConverter.ToUInt32(payload, 4),
                DspFirmwareVersion = BitConverter.ToUInt32(payload, 8),
                RadioFirmwareVersion = BitConverter.ToUInt32(payload, 12),
                FpgaFirmwareVersion = BitConverter.ToUInt32(payload, 16),
            };
        }
    }
}

using System;
using System.Threading.Tasks;
using QualaNo.Channels.Net;
using QualaNo.Data.Gch;
using QualaNo.Messaging;

namespace QualaNo.Channels.Net.Gch
{
    /// <summary>
    /// Network channel for the device: calibration control and version readout over TCP, on top of
    /// the base channel's send and receive.
    /// </summary>
    public class GchTcpChannel
        : DeviceTcpChannel
    {
        public Task StartCalibration()
        {
            var message = new Message(559, new byte[0]);
            return SendAsync(message);
        }

        public Task StopCalibration()
        {
            var message = new Message(560, new byte[0]);
            return SendAsync(message);
        }

        /// <summary>
        /// Waits up to timeout_ms for a reply with ID 4611; the payload is read as five consecutive
        /// 32-bit unsigned values.
        /// </summary>
        public async Task<GchVersionData> GetVersionData(double timeout_ms = 500)
        {
            var message = new Message(515, new byte[0]);
            var response = await SendReceiveAsync(
                message,
                expectedResponse: 4611,
                timeout_ms
                ).ConfigureAwait(false);

            // Payload must hold at least 20 bytes; BitConverter uses the host byte order, so
            // offsets 0, 4, 8, 12 and 16 map to the five fields.
            byte[] payload = response.Message.Payload;
            GchVersionData result = new GchVersionData
            {
                TivaFirmwareVersion = BitConverter.ToUInt32(payload, 0),
                TivaBuildNumber = BitConverter.ToUInt32(payload, 4),
                DspFirmwareVersion = BitConverter.ToUInt32(payload, 8),
                RadioFirmwareVersion = BitConverter.ToUInt32(payload, 12),
                FpgaFirmwareVersion = BitConverter.ToUInt32(payload, 16),
            };
            return result;
        }
    }
}

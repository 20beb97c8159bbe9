/*
 * Requests version data over TCP by sending a get-version control message with an empty payload,
 * waiting for the matching acknowledgement header, and decoding the same five-field layout as the
 * MTP path.
 */
using System;
using System.Net.Sockets;

using QualaNo.Messaging;
using QualaNo.Data.Tordevel;

namespace QualaNo.Channels.Net.Tordevel
{
    public class TordevelTcpChannel : DeviceTcpChannel
    {
        public async System.Threading.Tasks.Task<TordevelVersionData> GetVersionData(double timeout_ms = 500.0)
        {
            // The timeout goes straight to SendReceiveAsync, and ConfigureAwait(false) resumes
            // without the captured context.
            var resp = await SendReceiveAsync(new Message((ushort)MIControlCode.CTRL_GET_VERSION, Array.Empty<byte>()), (ushort)MIHeaderCode.MI_GET_VERSION_ACK, timeout_ms).ConfigureAwait(false);
            var payload = resp.Message.Payload;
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

/*
 * Round-trips each message data type through MessageSerializer.Default, checking the message ID
 * chosen for each type and that every field survives. It also covers reading a DeviceAlive message
 * as a plain DeviceInfo, rejecting payloads that are too short, and refusing a type that has no
 * formatter.
 */
using System;
using QualaNo.Data;
using QualaNo.Messaging;
using Xunit;

namespace QualaNo.Tests
{
    public class MessagingTests
    {
        /// <summary>
        /// Serializes, checks the message ID picked for the type, then deserializes back to the
        /// same type.
        /// </summary>
        private static T RoundTrip<T>(T data, ushort expectedId)
        {
            var message = MessageSerializer.Default.Serialize(data);
            Assert.Equal(expectedId, message.ID);
            return MessageSerializer.Default.Deserialize<T>(message);
        }

        [Fact]
        public void DeviceAliveRoundTripsAndDecodesAsDeviceInfo()
        {
            var data = new DeviceAliveMessageData { ProductName = "GC-Quad", SerialNumber = "Q0000001", ModelNumber = "TORDEVEL100", DateOfManufacture = "2020-01-0", HWVersion = "A1", ChannelType = 0, PortCount = 1 };
            data.PortsAvailable[0] = 5123;
            // Slot 15 is set even though PortCount is 1, to show that every slot is carried
            // regardless of the count.
            data.PortsAvailable[15] = 0xBEEF;
            var message = MessageSerializer.Default.Serialize(data);
            // With these values the payload is 91 bytes long.
            Assert.Equal(91, message.Payload.Length);

            var back = RoundTrip(data, MessageID.DeviceAlive);
            Assert.Equal(("GC-Quad", "Q0000001", "TORDEVEL100", "2020-01-0", "A1", (byte)1), (back.ProductName, back.SerialNumber, back.ModelNumber, back.DateOfManufacture, back.HWVersion, back.PortCount));
            Assert.Equal(new ushort[] { 5123, 0xBEEF }, new[] { back.PortsAvailable[0], back.PortsAvailable[15] });

            // A DeviceAlive message can be decoded straight into a DeviceInfo.
            var info = MessageSerializer.Default.Deserialize<DeviceInfo>(message);
            Assert.Equal(("GC-Quad", "Q0000001", "TORDEVEL100"), (info.ProductName, info.SerialNumber, info.ModelNumber));
            // DeviceInfo is decode-only, so serializing it throws NotSupportedException.
            Assert.Throws<NotSupportedException>(() => MessageSerializer.Default.Serialize(info));
        }

        [Fact]
        public void HostAliveRoundTrips()
        {
            var back = RoundTrip(new HostAliveMessageData { ProductName = "Host", TargetName = "GCHawk", SerialNumber = "H0000002", GroupNumber = 7 }, MessageID.HostAlive);
            Assert.Equal(("Host", "GCHawk", "H0000002", (byte)7), (back.ProductName, back.TargetName, back.SerialNumber, back.GroupNumber));
        }

        [Fact]
        public void PingMessagesRoundTrip()
        {
            var ping = RoundTrip(new PingData(PingType.Ping, 0x12345678), MessageID.Ping);
            Assert.Equal((PingType.Ping, 0x12345678u), (ping.PingType, ping.TestData));

            var response = RoundTrip(new PingResponseData(PingResult.Success, 0xEDCBA987), MessageID.PingResponse);
            Assert.Equal((PingResult.Success, 0xEDCBA987u), (response.Result, response.TestDataInverse));

            // The same PingHostData type gets PingHost or PingHostResponse depending on
            // IsResponse.
            var request = RoundTrip(new PingHostData(false, 42), MessageID.PingHost);
            Assert.Equal((false, 42u), (request.IsResponse, request.TestWord));
            var reply = RoundTrip(new PingHostData(true, 43), MessageID.PingHostResponse);
            Assert.Equal((true, 43u), (reply.IsResponse, reply.TestWord));
        }

        [Fact]
        public void ErrorMessagesRoundTrip()
        {
            var error = RoundTrip(new ErrorMessageData { TransactionID = 9, ErrorCode = 305, Severity = ErrorSeverity.Assert }, MessageID.Error);
            Assert.Equal((9u, 305u, ErrorSeverity.Assert), (error.TransactionID, error.ErrorCode, error.Severity));

            var ack = RoundTrip(new ErrorMessageAckData(9), MessageID.ErrorAck);
            Assert.Equal(9u, ack.TransactionID);
        }

        [Fact]
        public void ShortPayloadIsRejected()
        {
            // 56 bytes is too short for DeviceAlive, so both decoders throw ArgumentException
            // instead of reading past the end.
            var shortMessage = new Message(MessageID.DeviceAlive, new byte[56]);
            Assert.Throws<ArgumentException>(() => MessageSerializer.Default.Deserialize<DeviceInfo>(shortMessage));
            Assert.Throws<ArgumentException>(() => MessageSerializer.Default.Deserialize<DeviceAliveMessageData>(shortMessage));
            // 8 bytes is too short for an Error message.
            Assert.Throws<ArgumentException>(() => MessageSerializer.Default.Deserialize<ErrorMessageData>(new Message(MessageID.Error, new byte[8])));
        }

        [Fact]
        public void TypeWithoutFormatterIsRejected()
        {
            // A type with no formatter throws InvalidOperationException, unlike the
            // NotSupportedException thrown for a type that is known but decode-only.
            Assert.Throws<InvalidOperationException>(() => MessageSerializer.Default.Serialize("text"));
        }
    }
}

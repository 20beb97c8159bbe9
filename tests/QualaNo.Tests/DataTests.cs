/*
 * Checks the data types shared by the channels and devices. These are the mapping of product and
 * model text to enums and back, DeviceInfo equality, null checks in DeviceConnectionInfo, Tordevel
 * version text parsing and comparison, and how error codes print and survive formatter
 * serialization. Every test builds its values directly, with no device or network.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using ChannelsNet.Mtp;
using CommonNet.Interop;
using QualaNo.Data;
using QualaNo.Data.Tordevel;
using QualaNo.Devices;
using QualaNo.Channels.Net;
using Xunit;

namespace QualaNo.Tests
{
    public class DataTests
    {
        /// <summary>
        /// Each row must map both ways; "TORDEVEL-Beta" keeps its hyphen as text, while its enum
        /// value is TORDEVELBeta.
        /// </summary>
        [Theory]
        [InlineData("GC-Quad", "TORDEVEL100", DeviceProductType.GCQuad, DeviceModelType.TORDEVEL100)]
        [InlineData("GCHawk", "GCH100", DeviceProductType.GCHawk, DeviceModelType.GCH100)]
        [InlineData("GC-Quad", "TORDEVEL-Beta", DeviceProductType.GCQuad, DeviceModelType.TORDEVELBeta)]
        public void ProductAndModelTypesMapBothWays(string product, string model, DeviceProductType productType, DeviceModelType modelType)
        {
            var info = new DeviceInfo { ProductName = product, ModelNumber = model };
            Assert.Equal((productType, modelType), (info.GetDeviceProductType(), info.GetDeviceModelType()));
            // The text produced from each enum must equal the input text exactly, so the mapping
            // round-trips.
            Assert.Equal((product, model), (productType.GetProductName(), modelType.GetModelNumber()));
        }

        [Fact]
        public void UnknownTextGivesUnknown()
        {
            // Matching is exact: lowercase "gc-quad" and "TORDEVELBeta" without the hyphen both
            // give Unknown.
            var info = new DeviceInfo { ProductName = "gc-quad", ModelNumber = "TORDEVELBeta" };
            Assert.Equal((DeviceProductType.Unknown, DeviceModelType.Unknown), (info.GetDeviceProductType(), info.GetDeviceModelType()));
            // Whatever text Unknown prints must itself map back to Unknown.
            var placeholder = new DeviceInfo { ProductName = DeviceProductType.Unknown.GetProductName(), ModelNumber = DeviceModelType.Unknown.GetModelNumber() };
            Assert.Equal((DeviceProductType.Unknown, DeviceModelType.Unknown), (placeholder.GetDeviceProductType(), placeholder.GetDeviceModelType()));
        }

        [Fact]
        public void ComparerMatchesProductSerialAndModelOnly()
        {
            // a and b differ only in HWVersion, which the comparer ignores.
            var a = new DeviceInfo { ProductName = "GCHawk", SerialNumber = "H1", ModelNumber = "GCH100", HWVersion = "A" };
            var b = new DeviceInfo { ProductName = "GCHawk", SerialNumber = "H1", ModelNumber = "GCH100", HWVersion = "B" };
            var comparer = DeviceInfoEqualityComparer.Default;
            Assert.True(comparer.Equals(a, b));
            // The hash codes must agree whenever Equals is true, or the comparer would break
            // hashed collections.
            Assert.Equal(comparer.GetHashCode(a), comparer.GetHashCode(b));
            // Serial comparison is case-sensitive, so "h1" does not match "H1".
            Assert.False(comparer.Equals(a, new DeviceInfo { ProductName = "GCHawk", SerialNumber = "h1", ModelNumber = "GCH100" }));
            Assert.False(comparer.Equals(a, new DeviceInfo { ProductName = "GC-Quad", SerialNumber = "H1", ModelNumber = "GCH100" }));
            // A null paired with a non-null is unequal, while two nulls are equal.
            Assert.False(comparer.Equals(a, null));
            Assert.True(comparer.Equals(null, null));
        }

        [Fact]
        public void ConnectionInfoNeedsDeviceInfoAndReferenceConnectionInfo()
        {
            // Both arguments are checked, and a null DeviceInfo is rejected.
            Assert.Throws<ArgumentNullException>(() => new DeviceConnectionInfo<string>(null, "id"));
            // A null reference-type connection info, here a string, is rejected too.
            Assert.Throws<ArgumentNullException>(() => new DeviceConnectionInfo<string>(new DeviceInfo(), null));
            // A value-type connection info is never null, so its default is accepted.
            Assert.Null(new DeviceConnectionInfo<NetworkConnectionInfo>(new DeviceInfo(), default(NetworkConnectionInfo)).ConnectionInfo.RemoteEndPoint);
        }

        [Fact]
        public void VersionStringsParseAndPrint()
        {
            var version = new TordevelVersionData { TivaVersion = "1.2.3.4", RadioVersion = "5.6.7" };
            Assert.Equal((0x01020003u, 4u, 0x05060007u), (version.TivaFirmwareVersion, version.TivaBuildNumber, version.RadioFirmwareVersion));
            // Printing the packed values gives the original text back.
            Assert.Equal(("1.2.3.4", "5.6.7"), (version.TivaVersion, version.RadioVersion));

            version.TivaVersion = "3.1";
            Assert.Equal("3.1.0.0", version.TivaVersion);
            version.TivaVersion = "1..2";
            Assert.Equal("1.2.0.0", version.TivaVersion);
        }

        [Fact]
        public void VersionComparisonsFollowFieldOrder()
        {
            var version = new TordevelVersionData { TivaVersion = "2.1.0.9", RadioVersion = "1.2.3" };
            // Fields are compared in order, so major 2 against 1 decides the result before the
            // larger later fields count.
            Assert.True(version.TivaVersionCompareTo(new TordevelVersionData { TivaVersion = "1.9.9.99" }) > 0);
            // The third field, 0 against 1, decides before the build number is looked at.
            Assert.True(version.TivaVersionCompareTo(2, 1, 1, 0) < 0);
            // The build is compared as a number, so 9 is less than 10.
            Assert.True(version.TivaVersionCompareTo(2, 1, 0, 10) < 0);
            Assert.Equal(0, version.TivaVersionCompareTo(2, 1, 0, 9));
            Assert.True(version.RadioVersionCompareTo(new TordevelVersionData { RadioVersion = "1.1.9" }) > 0);
            // Radio 1.2.3 against 1.2.4 is decided by the third field.
            Assert.True(version.RadioVersionCompareTo(1, 2, 4) < 0);
        }

        [Fact]
        public void ErrorReportsPrintTheirCodes()
        {
            // Shown by example: 305 prints as "C5" and 115 as "A15".
            Assert.Equal("C5", new ErrorMessageData { ErrorCode = 305 }.ErrorString);
            Assert.Equal("A15", new ErrorMessageData { ErrorCode = 115 }.ErrorString);

            // ToString shows the HResult both as hex and by name, and the response code as hex.
            var text = new MTPChannelException(HResult.E_Fail, MTPResponseCode.MTP_RESPONSE_OK, "failed").ToString();
            Assert.Contains("HResult: 0x80004005 E_Fail", text);
            Assert.Contains("ResponseCode: 0x2001", text);

            // Formatter-based serialization, as across a remoting boundary, keeps both codes.
#pragma warning disable SYSLIB0050, SYSLIB0051
            var info = new SerializationInfo(typeof(MTPChannelException), new FormatterConverter());
            // GetObjectData writes both codes and the message into info.
            new MTPChannelException(HResult.E_Fail, MTPResponseCode.MTP_RESPONSE_SESSION_NOT_OPEN, "refused").GetObjectData(info, new StreamingContext());
#pragma warning restore SYSLIB0050, SYSLIB0051
            // The deserialization constructor is not public, so it is found through reflection.
            var constructor = typeof(MTPChannelException).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(SerializationInfo), typeof(StreamingContext) }, null);
            var restored = (MTPChannelException)constructor.Invoke(new object[] { info, new StreamingContext() });
            // The restored exception carries both codes and the message.
            Assert.Equal((HResult.E_Fail, MTPResponseCode.MTP_RESPONSE_SESSION_NOT_OPEN, "refused"), (restored.HRes, restored.ResponseCode, restored.Message));
        }
    }
}

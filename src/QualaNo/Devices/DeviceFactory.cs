/*
 * Picks the IDevice class for a DeviceInfo by its model type. Each new device gets its own MTP
 * client, made by a factory that can be replaced before first use.
 */
using System;
using ChannelsNet.Mtp;
using QualaNo.Data;

namespace QualaNo.Devices
{
    public static class DeviceFactory
    {
        private static Func<IMTPChannel> registeredMtpClientFactory;
        /// <summary>
        /// The Lazy fixes the client factory at the first CreateDevice call. A factory registered
        /// after that is ignored, and if none was registered every device gets a new MTPChannel.
        /// </summary>
        private static Lazy<Func<IMTPChannel>> mtpClientFactoryLazy = new Lazy<Func<IMTPChannel>>(() =>
        {
            if (registeredMtpClientFactory == null)
                return () => new MTPChannel();
            else
                return registeredMtpClientFactory;
        }, true);

        public static void RegisterMtpClientFactory(Func<IMTPChannel> mtpClientFactory)
        {
            registeredMtpClientFactory = mtpClientFactory;
        }

        public static IDevice CreateDevice(DeviceInfo deviceInfo)
        {
            var productType = deviceInfo.GetDeviceProductType();
            var modelType = deviceInfo.GetDeviceModelType();

            switch (modelType)
            {
                case DeviceModelType.TORDEVELBeta:
                case DeviceModelType.TORDEVEL100:
                    return new GCQuad(deviceInfo, productType, modelType, mtpClientFactoryLazy.Value());
                case DeviceModelType.GCH100:
                    return new GCHawk(deviceInfo, productType, modelType, mtpClientFactoryLazy.Value());
                default:
                    return new Device(deviceInfo, productType, modelType, mtpClientFactoryLazy.Value());
            }
        }
    }
}

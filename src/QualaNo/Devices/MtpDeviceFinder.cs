/*
 * Finds MTP devices whose id contains a given vendor/product substring and reads each one's
 * DeviceInfo by briefly connecting to it. Each FindDevices call replaces the previous results. The
 * getter returns a copy taken under the same lock.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ChannelsNet.Mtp;
using QualaNo.Channels.Mtp;

namespace QualaNo.Devices
{
    public class MtpDeviceFinder : IMtpDeviceFinder
    {
        public const string TordevelVidPid = "vid_2c79&pid_0120";
        public const string GchVidPid = "vid_2c79&pid_0130";
        private readonly List<DeviceConnectionInfo<string>> deviceConnectionInfos;

        public ReadOnlyCollection<DeviceConnectionInfo<string>> DeviceConnectionInfos
        {
            get
            {
                lock (devConInfosLock)
                {
                    return new List<DeviceConnectionInfo<string>>(deviceConnectionInfos).AsReadOnly();
                }
            }
        }

        private string VidPid { get; }
        private readonly object devConInfosLock = new object();

        public MtpDeviceFinder(string vidPid)
        {
            deviceConnectionInfos = new List<DeviceConnectionInfo<string>>();
            VidPid = vidPid;
            client = new MTPChannel();
        }

        public void FindDevices()
        {
            // Ids come from the long-lived client, and the match is a case-sensitive substring
            // test. This runs outside the lock, so enumeration does not block readers.
            var deviceIds = client.GetDeviceIds().Where(x => x.Contains(VidPid)).ToList();

            lock (devConInfosLock)
            {
                // The list is cleared first, so devices that are gone or that fail below drop out.
                // The lock is held across every connect, so DeviceConnectionInfos waits until the
                // scan ends.
                deviceConnectionInfos.Clear();
                foreach (var id in deviceIds)
                {
                    try
                    {
                        QualaNo.Data.DeviceInfo devInfo;
                        // A throwaway channel per id is connected only to read its identity, and
                        // it is disposed before the entry is added. Any failure skips only that
                        // id.
                        using (var tempClient = new MTPChannel())
                        using (var dev = new DeviceMtpChannel(tempClient))
                        {
                            dev.ConnectionInfo = id;
                            dev.Connect();
                            devInfo = dev.RetrieveDeviceInfo();
                        }
                        deviceConnectionInfos.Add(new DeviceConnectionInfo<string>(devInfo, id));
                    }
                    catch (Exception) { }
                }
            }
        }

        #region IDisposable Support

        private readonly MTPChannel client;
        
        private bool _disposed;

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    client.Dispose();
                }

                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}

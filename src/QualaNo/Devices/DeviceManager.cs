/*
 * Keeps the set of known devices in line with what the finders report. Refresh asks the network
 * finder to broadcast, has each MTP finder rescan and merges its results, then merges the network
 * results. Each merge matches entries to existing devices by DeviceInfoEqualityComparer, creates
 * unknown ones through DeviceFactory, and reconnects them. The device list is shared with the
 * Devices getter and is only touched under devicesLock.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using QualaNo.Data;
using QualaNo.Channels.Mtp;
using QualaNo.Channels.Net;

namespace QualaNo.Devices
{
    public class DeviceManager : IDisposable
    {
        private readonly List<IDevice> devices;
        public ReadOnlyCollection<IDevice> Devices
        {
            get
            {
                lock (devicesLock)
                {
                    // Returns a copy, so callers can enumerate it while a Refresh adds devices.
                    return new List<IDevice>(devices).AsReadOnly();
                }
            }
        }
        private readonly object devicesLock = new object();

        public DeviceManager(IEnumerable<IMtpDeviceFinder> mtpDeviceFinders, INetDeviceFinder netDeviceFinder)
        {
            this.mtpDeviceFinders = mtpDeviceFinders;
            this.netDeviceFinder = netDeviceFinder;
            devices = new List<IDevice>();
        }

        public void Refresh()
        {
            // This call only sends the broadcast, and replies arrive asynchronously. The network
            // results merged below therefore hold the replies received so far, possibly from
            // earlier refreshes.
            netDeviceFinder.FindDevices();

            foreach (var mtpDeviceFinder in mtpDeviceFinders)
            {
                mtpDeviceFinder.FindDevices();
                RefreshMtp(mtpDeviceFinder.DeviceConnectionInfos);
            }
            RefreshNet(netDeviceFinder.DeviceConnectionInfos);
        }

        private void RefreshMtp(ReadOnlyCollection<DeviceConnectionInfo<string>> mtpDevInfos)
        {
            lock (devicesLock)
            {
                // A lazy query over the live list, re-run on each FirstOrDefault. A device added
                // earlier in this loop is therefore matched if the same identity appears again.
                var mtpDevices = devices.Where(x => x.Mtp != null);

                foreach (var devInfo in mtpDevInfos)
                {
                    try
                    {
                        var matchingDevice = mtpDevices.FirstOrDefault(x => DeviceInfoEqualityComparer.Default.Equals(x.DeviceInfo, devInfo.DeviceInfo));

                        if (matchingDevice == null)
                        {
                            matchingDevice = DeviceFactory.CreateDevice(devInfo.DeviceInfo);
                            // A device without an MTP channel is not tracked for this transport.
                            if (matchingDevice.Mtp == null)
                                continue;

                            devices.Add(matchingDevice);
                        }

                        // Runs for found and new devices alike, so a known device is pointed at
                        // its current id and reconnected on every refresh. A failure here leaves a
                        // newly added device in the list and skips only this entry.
                        matchingDevice.Mtp.ConnectionInfo = devInfo.ConnectionInfo;
                        matchingDevice.Mtp.Connect();
                    }
                    catch (Exception) { }
                }
            }
        }

        private void RefreshNet(ReadOnlyCollection<DeviceConnectionInfo<NetworkConnectionInfo>> netDevInfos)
        {
            lock (devicesLock)
            {
                var netDevices = devices.Where(x => x.Tcp != null);

                foreach (var devInfo in netDevInfos)
                {
                    try
                    {
                        var matchingDevice = netDevices.FirstOrDefault(x => DeviceInfoEqualityComparer.Default.Equals(x.DeviceInfo, devInfo.DeviceInfo));

                        if (matchingDevice == null)
                        {
                            matchingDevice = DeviceFactory.CreateDevice(devInfo.DeviceInfo);
                            if (matchingDevice.Tcp == null || matchingDevice.Udp == null)
                                continue;

                            devices.Add(matchingDevice);
                        }

                        // UDP and TCP get the same local/remote endpoint pair. UDP is connected
                        // first, and a throw from either skips the rest of this entry.
                        matchingDevice.Udp.ConnectionInfo = devInfo.ConnectionInfo;
                        matchingDevice.Udp.Connect();
                        matchingDevice.Tcp.ConnectionInfo = devInfo.ConnectionInfo;
                        matchingDevice.Tcp.Connect();
                    }
                    catch (Exception) { }
                }
            }
        }

        #region IDisposable Support

        private readonly IEnumerable<IMtpDeviceFinder> mtpDeviceFinders;
        private readonly INetDeviceFinder netDeviceFinder;

        private bool _disposed;

        /// <summary>
        /// Takes ownership of the finders passed to the constructor: each is disposed if it
        /// implements IDisposable. Then every device is disposed under the lock.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    (netDeviceFinder as IDisposable)?.Dispose();
                    foreach (var mtpDeviceFinder in mtpDeviceFinders)
                        (mtpDeviceFinder as IDisposable)?.Dispose();
                    lock (devicesLock)
                        foreach (var device in devices)
                            device.Dispose();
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

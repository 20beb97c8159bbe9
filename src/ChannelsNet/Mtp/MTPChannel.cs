/*
 * Wraps a native device handle from a DLL through P/Invoke so .NET code can connect to a WPD/MTP
 * portable device, send, fetch and delete files, exchange raw MTP objects, and react to device
 * events. The constructor creates the native handle and registers a managed event callback.
 * ConnectionInfo must be set before Connect, and the data methods all pass that same handle to the
 * native exports. Connect, Disconnect, the data methods and Dispose serialize through commLock and
 * throw ObjectDisposedException once disposed. Retrieval methods copy native buffers into managed
 * arrays and hand the pointers back to MTPDevice_ReleaseObject, while removal or reset events for
 * the connected device queue a Disconnect on the thread pool.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using CommonNet;
using CommonNet.Interop;
using PortableDeviceApiLib;
using HResult = CommonNet.Interop.HResult;

namespace ChannelsNet.Mtp
{
    /// <summary>
    /// This is a channel wrapper for the <see cref="IPortableDevice"/> class.
    /// </summary>
    public class MTPChannel : IMTPChannel
    {
        /// <summary>
        /// All imports below load their exports from this relative path.
        /// </summary>
        private const string DLLName = @"build\native\Device.dll";

        /// <summary>
        /// Gets whether <see cref="MTPChannel"/> is supported on this platform.
        /// </summary>
        public static readonly bool IsPlatformSupported = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) &&
                                                         RuntimeInformation.OSArchitecture == Architecture.X64 &&
                                                         Environment.Is64BitProcess;

        /// <summary>
        /// Native code invokes this with the cdecl convention; the constructor wraps the instance
        /// method EventCallback in it and turns it into a function pointer.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
        public delegate void MTPEventCallback([In] IPortableDeviceValues eventParameters);

        [DllImport(DLLName, EntryPoint = "MTPDevice_Create")]
        private static extern IntPtr MTPDevice_Create();

        [DllImport(DLLName, EntryPoint = "MTPDevice_Delete")]
        private static extern void MTPDevice_Delete([In] IntPtr device);

        [DllImport(DLLName, EntryPoint = "MTPDevice_Connect")]
        private static extern bool MTPDevice_Connect([In] IntPtr device, [In, MarshalAs(UnmanagedType.LPWStr)] string deviceID);

        [DllImport(DLLName, EntryPoint = "MTPDevice_SetEventCallback")]
        private static extern void MTPDevice_SetEventCallback([In] IntPtr device, [In] IntPtr callbackPtr);

        [DllImport(DLLName, EntryPoint = "MTPDevice_Disconnect")]
        private static extern void MTPDevice_Disconnect([In] IntPtr device);

        /// <summary>
        /// The byte count is passed separately because the native side receives only a pointer to
        /// the array contents.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "MTPDevice_SendData")]
        private static extern HResult MTPDevice_SendData([In] IntPtr device,
                                                         [In] Guid content,
                                                         [In] Guid format,
                                                         [In] byte[] data,
                                                         [In] uint size,
                                                         [In, MarshalAs(UnmanagedType.LPWStr)] string targetname);

        /// <summary>
        /// On success the native side sets data to a buffer pointer and size to its byte count;
        /// callers copy it out and then pass the pointer to MTPDevice_ReleaseObject.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "MTPDevice_RetrieveData")]
        private static extern HResult MTPDevice_RetrieveData([In] IntPtr device,
                                                             [In, MarshalAs(UnmanagedType.LPWStr)] string objectName,
                                                             [In, Out] ref IntPtr data,
                                                             ref uint size);

        [DllImport(DLLName, EntryPoint = "MTPDevice_DeleteContent")]
        private static extern HResult MTPDevice_DeleteContent([In] IntPtr device,
                                                              [In, MarshalAs(UnmanagedType.LPWStr)] string objectName);

        /// <summary>
        /// found is passed by reference so the native side can write the lookup result into it.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "MTPDevice_ContentExists")]
        private static extern HResult MTPDevice_ContentExists([In] IntPtr device,
                                                              [In, MarshalAs(UnmanagedType.LPWStr)] string objectName,
                                                              ref bool found);

        [DllImport(DLLName, EntryPoint = "MTPDevice_SendObject")]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern HResult MTPDevice_SendObject([In] IntPtr device,
                                                          [In] uint command,
                                                          [In] uint object_id,
                                                          [In, MarshalAs(UnmanagedType.LPWStr)] string filename);

        [DllImport(DLLName, EntryPoint = "MTPDevice_RetrieveObject")]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern HResult MTPDevice_RetrieveObject([In] IntPtr device,
                                                              [In] uint command,
                                                              [In] uint object_id,
                                                              [In, MarshalAs(UnmanagedType.LPWStr)] string filename);

        [DllImport(DLLName, EntryPoint = "MTPDevice_SendObject2")]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern HResult MTPDevice_SendObject2([In] IntPtr device,
                                                           [In] uint command,
                                                           [In] uint object_id,
                                                           [In] byte[] object_buffer,
                                                           [In] uint object_size);

        [DllImport(DLLName, EntryPoint = "MTPDevice_RetrieveObject2")]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern HResult MTPDevice_RetrieveObject2([In] IntPtr device,
                                                              [In] uint command,
                                                              [In] uint object_id,
                                                              [In, Out] ref IntPtr object_buffer,
                                                              ref uint object_size);

        [DllImport(DLLName, EntryPoint = "MTPDevice_ReleaseObject")]
        private static extern void MTPDevice_ReleaseObject([In] IntPtr device,
                                                              [In, Out] ref IntPtr object_buffer);

        /// <summary>
        /// The native return value is marshalled as an unsigned 32-bit integer straight into the
        /// MTPResponseCode enum.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "MTPDevice_GetLastResponseCode")]
        [return: MarshalAs(UnmanagedType.U4)]
        private static extern MTPResponseCode MTPDevice_GetLastResponseCode(IntPtr device);

        /// <summary>
        /// Gets whether this <see cref="MTPChannel"/> is connected to the device or not.
        /// </summary>
        public bool IsConnected { get; protected set; }

        /// <summary>
        /// Gets or sets the device ID of the device this <see cref="MTPChannel"/> is connected to.
        /// </summary>
        public string ConnectionInfo
        {
            get
            {
                // Reading under the lock keeps the value from being read halfway through a setter
                // or Disconnect, which both change it.
                lock (commLock) return connectionInfo;
            }
            set
            {
                lock (commLock)
                {
                    if (disposed) throw new ObjectDisposedException("MTPChannel");
                    // Assigning the current ID again is a no-op, so an open connection stays open.
                    if (connectionInfo == value) return;
                    // A new ID always drops the current connection first; Disconnect empties
                    // connectionInfo, which is then overwritten with the new value. Monitor locks
                    // are reentrant, so calling Disconnect while holding commLock does not
                    // deadlock. Callers must call Connect again afterwards.
                    Disconnect();
                    connectionInfo = value;
                }
            }
        }


        /// <summary>
        /// Guards the native handle, connectionInfo and the disposed flag, so these methods never
        /// use the handle from two threads at once.
        /// </summary>
        private readonly object commLock = new object();
        /// <summary>
        /// Holding the delegate for the channel's lifetime keeps the GC from collecting it while
        /// native code still holds the function pointer made from it.
        /// </summary>
        private readonly MTPEventCallback callback;
        private IntPtr callbackPtr;
        /// <summary>
        /// Native device handle; it becomes IntPtr.Zero after Dispose.
        /// </summary>
        private IntPtr mtpDevice;
        private string connectionInfo;
        private bool disposed;

        /// <summary>
        /// Creates new <see cref="MTPChannel"/>.
        /// </summary>
        public MTPChannel()
        {
            // The check runs before any native call, so the DLL is not loaded on an unsupported
            // platform.
            if (!IsPlatformSupported) throw new PlatformNotSupportedException("MTPChannel is not supported on this platform.");
            mtpDevice = MTPDevice_Create();
            callback = EventCallback;
            callbackPtr = Marshal.GetFunctionPointerForDelegate(callback);
            // The callback is registered before any connection, so events arriving once connected
            // are routed to EventCallback.
            MTPDevice_SetEventCallback(mtpDevice, callbackPtr);
            // An empty string means no device is chosen; Connect rejects it.
            connectionInfo = string.Empty;
        }

        public string[] GetDeviceIds()
        {
            return GetAllDevices();
        }

        /// <summary>
        /// Uses the WPD device manager directly, with no native handle, so it works without a
        /// channel instance.
        /// </summary>
        public static string[] GetAllDevices()
        {
            var devMgr = new PortableDeviceApiLib.PortableDeviceManagerClass();
            devMgr.RefreshDeviceList();

            // Two-call pattern: the first GetDevices with a null array only reports the count in
            // pcWPDIDs, and the second fills an array of that size. With three devices pcWPDIDs
            // becomes 3 and a three-element array is filled; with none an empty array comes back.
            var pcWPDIDs = 1u;
            devMgr.GetDevices(null, ref pcWPDIDs);
            var allDevices = new string[pcWPDIDs];
            devMgr.GetDevices(allDevices, ref pcWPDIDs);
            return allDevices;
        }

        /// <summary>
        /// Connects to the <see cref="ConnectionInfo"/> device.
        /// </summary>
        public void Connect()
        {
            lock (commLock)
            {
                if (disposed) throw new ObjectDisposedException("MTPChannel");
                // An unset ID raises NullReferenceException here, before the native connect is
                // tried.
                if (string.IsNullOrEmpty(connectionInfo)) throw new NullReferenceException("ConnectionInfo must not be null or empty!");

                // The native connect returns only a bool, so a failure is reported with E_Fail and
                // MTPResponseCode.NULL, and IsConnected keeps its previous value.
                if (MTPDevice_Connect(mtpDevice, connectionInfo))
                {
                    IsConnected = true;
                }
                else
                {
                    throw new MTPChannelException(HResult.E_Fail, MTPResponseCode.NULL, "Failed to connect to device!");
                }
            }
        }

        /// <summary>
        /// Disconnects from the device.
        /// </summary>
        public void Disconnect()
        {
            lock (commLock)
            {
                if (disposed) throw new ObjectDisposedException("MTPChannel");

                // The native disconnect is called whether or not IsConnected is true, and the
                // device ID is forgotten too, so ConnectionInfo must be set again before the next
                // Connect.
                MTPDevice_Disconnect(mtpDevice);
                connectionInfo = string.Empty;
                IsConnected = false;
            }
        }

        /// <summary>
        /// Convert low-level WPD event callback into high-level event invocation.
        /// </summary>
        /// <param name="eventParameters"></param>
        private void EventCallback(IPortableDeviceValues eventParameters)
        {
            // Runs on whatever thread the native side calls from; any exception, such as a missing
            // parameter, is discarded so none escapes into the native caller.
            try
            {
                // The keys are passed by reference because the COM interface requires it.
                var key = MTPConstants.WPD_EVENT_PARAMETER_PNP_DEVICE_ID;
                eventParameters.GetStringValue(ref key, out string deviceID);
                key = MTPConstants.WPD_EVENT_PARAMETER_EVENT_ID;
                eventParameters.GetGuidValue(ref key, out Guid eventID);
                // Guid values cannot be constant case labels, so guard clauses compare them;
                // events other than removal and reset fall through with no action.
                switch (eventID)
                {
                    // Only events for the device the channel currently targets lead to a
                    // disconnect; events from other devices are ignored.
                    case var _ when eventID.Equals(MTPConstants.WPD_EVENT_DEVICE_REMOVED) ||
                                    eventID.Equals(MTPConstants.WPD_EVENT_DEVICE_RESET):
                        if (deviceID.Equals(connectionInfo))
                        {
                            // Disconnect is queued to the thread pool so the callback returns
                            // without waiting on commLock. By the time it runs the channel may be
                            // disposed or set to another device, which is then left alone.
                            ThreadPool.QueueUserWorkItem(_ =>
                            {
                                lock (commLock)
                                    if (!disposed && deviceID.Equals(connectionInfo)) Disconnect();
                            });
                        }
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sends data to the device.
        /// </summary>
        /// <param name="format">The format of the data.</param>
        /// <param name="data">The data to send.</param>
        /// <param name="filename">The name of the file on the device.</param>
        public HResult SendData(Guid content, Guid format, byte[] data, string filename)
        {
            lock (commLock)
            {
                if (disposed) throw new ObjectDisposedException("MTPChannel");
                // The length comes from the array, so a null data array throws
                // NullReferenceException before the native call.
                return MTPDevice_SendData(mtpDevice, content, format, data, (uint)data.Length, filename);
            }
        }

        /// <summary>
        /// Retrieves data from the device.
        /// </summary>
        /// <param name="filename">The name of the file to retrieve.</param>
        /// <returns>The data of the file retrieved from the device.</returns>
        public HResult RetrieveData(string filename, out byte[] data)
        {
            lock(commLock)
            {
                if (disposed) throw new ObjectDisposedException("MTPChannel");
                var result = HResult.S_OK;
                // The pointer starts as IntPtr.Zero and the size as zero, so the finally block
                // releases IntPtr.Zero if the native call never assigns them.
                var object_buffer = IntPtr.Zero;
                var object_size = 0u;

                try
                {
                    // A result other than S_OK returns an empty array, but the finally block still
                    // runs the release call.
                    if ((result = MTPDevice_RetrieveData(mtpDevice,
                                                         filename,
                                                         ref object_buffer,
                                                         ref object_size)) != HResult.S_OK)
                    {
                        data = new byte[] { };
                        return result;
                    }

                    // Memory is copied only for a positive size. For example, a size of 512 gives
                    // a 512-byte array copied from the native buffer, while a size of 0 gives an
                    // empty array without reading the pointer.
                    if (object_size > 0)
                    {
                        data = new byte[object_size];
                        Marshal.Copy(object_buffer, data, 0, (int)object_size);
                    }
                    else
                    {
                        data = new byte[] { };
                    }
                    return result;
                }
                finally
                {
                    // Runs on every exit path, including the early return and an exception from
                    // Marshal.Copy, so the native buffer is handed back once per call.
                    MTPDevice_ReleaseObject(mtpDevice, ref object_buffer);
                }
            }
        }

        /// <summary>
        /// Deletes a file from the device.
        /// </summary>
        /// <param name="filename">The name of the file to delete.</param>
        public HResult DeleteContent(string filename)
        {
            lock (commLock)
            {
                if (disposed) throw new ObjectDisposedException("MTPChannel");
                return MTPDevice_DeleteContent(mtpDevice, filename);
            }
        }

        /// <summary>
        /// Checks if a file exists on the device.
        /// </summary>
        /// <param name="filename">The name of the file to check.</param>
        /// <param name="found">True, if file was found.</param>
        public HResult ContentExists(string filename, out bool found)
        {
            lock (commLock)
            {
                if (disposed) throw new ObjectDisposedException("MTPChannel");
                // An out parameter must be assigned before it can be passed by reference; false
                // stays the answer if the native side leaves it unchanged.
                found = false;
                return MTPDevice_ContentExists(mtpDevice, filename, ref found);
            }
        }

        public HResult SendObject(uint command, uint object_id, byte[] object_buffer)
        {
            lock (commLock)
            {
                if (disposed) throw new ObjectDisposedException("MTPChannel");
                // Sends a raw MTP command with its object ID and data phase; as in SendData, the
                // length is taken from the array.
                return MTPDevice_SendObject2(mtpDevice, command, object_id, object_buffer, (uint)object_buffer.Length);
            }
        }

        public HResult RetrieveObject(uint command, uint object_id, out byte[] object_buffer)
        {
            lock (commLock)
            {
                if (disposed) throw new ObjectDisposedException("MTPChannel");
                var result = HResult.S_OK;
                var ptr_buffer = IntPtr.Zero;
                var buffer_size = 0u;

                try
                {
                    // Same pattern as RetrieveData, keyed by command and object ID: copy on S_OK
                    // and a positive size, then release in finally.
                    if ((result = MTPDevice_RetrieveObject2(mtpDevice, command, object_id, ref ptr_buffer, ref buffer_size))
                         != HResult.S_OK)
                    {
                        object_buffer = new byte[] { };
                        return result;
                    }

                    if (buffer_size > 0)
                    {
                        object_buffer = new byte[buffer_size];
                        Marshal.Copy(ptr_buffer, object_buffer, 0, (int)buffer_size);
                    }
                    else
                    {
                        object_buffer = new byte[] { };
                    }
                    return result;
                }
                finally
                {
                    MTPDevice_ReleaseObject(mtpDevice, ref ptr_buffer);
                }
            }
        }

        public MTPResponseCode GetLastResponseCode()
        {
            lock (commLock)
            {
                if (disposed) throw new ObjectDisposedException("MTPChannel");
                return MTPDevice_GetLastResponseCode(mtpDevice);
            }
        }

        /// <summary>
        /// The finalizer runs the same cleanup, so the native handle is deleted even if Dispose is
        /// never called.
        /// </summary>
        ~MTPChannel()
        {
            Dispose(false);
        }

        /// <summary>
        /// Disconnects the channel and releases all allocated resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // After an explicit Dispose the finalizer has nothing left to do, so it is suppressed.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The disposing flag is not consulted, so the explicit and finalizer paths do the same
            // work.
            lock (commLock)
            {
                // Repeated calls return here, which makes Dispose idempotent.
                if (disposed) return;

                if (mtpDevice != IntPtr.Zero)
                {
                    // Disconnect has to run before disposed is set, because it throws
                    // ObjectDisposedException once the flag is true.
                    Disconnect();
                    MTPDevice_Delete(mtpDevice);
                    mtpDevice = IntPtr.Zero;
                    // The delegate field keeps its value; only the stored pointer is cleared.
                    callbackPtr = IntPtr.Zero;
                }
                // The flag is set even when the handle was already IntPtr.Zero, so every later
                // member call throws.
                disposed = true;
            }
        }
    }
}

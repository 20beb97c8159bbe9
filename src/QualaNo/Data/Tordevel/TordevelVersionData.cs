/*
 * Holds firmware version numbers as packed 32-bit words and converts them to and from dotted
 * strings. Each packed word keeps the major number in the top byte, the minor number in the next
 * byte and the release number in the low 16 bits. The Tiva build number sits in its own field. The
 * string setters pack the parts, the byte and ushort getters unpack them, and the compare methods
 * order two versions by those unpacked parts.
 */
using System;

namespace QualaNo.Data.Tordevel
{
    public class TordevelVersionData
    {
        /// <summary>
        /// Packed Tiva major, minor and release numbers; for example, 2.5.300 is stored as
        /// 0x0205012C.
        /// </summary>
        public uint TivaFirmwareVersion { get; set; }
        public uint TivaBuildNumber { get; set; }
        public uint DSPVersion { get; set; }
        public uint RadioFirmwareVersion { get; set; }
        public uint Unused { get; set; }

        public String TivaVersion
        {
            get { return TivaMajorVersion.ToString() + "." + TivaMinorVersion.ToString() + "." + TivaReleaseVersion.ToString() + "." + TivaBuildNumber.ToString(); }
            // The fields are cleared first, so missing trailing parts read as zero: "3" gives
            // 3.0.0.0. Empty parts are dropped by the split, so "1..2" gives 1.2.0.0. A part that
            // is not a number makes Convert.ToUInt32 throw.
            set
            {
                String[] fvArray = value.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                TivaFirmwareVersion = 0;
                TivaBuildNumber = 0;

                if (fvArray.Length >= 1)
                    TivaFirmwareVersion = (Convert.ToUInt32(fvArray[0]) << 24);
                if (fvArray.Length >= 2)
                    TivaFirmwareVersion |= ((Convert.ToUInt32(fvArray[1]) & 0x00FF) << 16);
                if (fvArray.Length >= 3)
                    TivaFirmwareVersion |= (Convert.ToUInt32(fvArray[2]) & 0xFFFF);
                if (fvArray.Length >= 4)
                    TivaBuildNumber = Convert.ToUInt32(fvArray[3]);
            }
        }

        public String RadioVersion
        {
            get { return RadioMajorVersion.ToString() + "." + RadioMinorVersion.ToString() + "." + RadioReleaseVersion.ToString(); }
            set
            {
                String[] fvArray = value.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                RadioFirmwareVersion = 0;

                if (fvArray.Length >= 1)
                    RadioFirmwareVersion = (Convert.ToUInt32(fvArray[0]) << 24);
                if (fvArray.Length >= 2)
                    RadioFirmwareVersion |= ((Convert.ToUInt32(fvArray[1]) & 0x00FF) << 16);
                if (fvArray.Length >= 3)
                    RadioFirmwareVersion |= (Convert.ToUInt32(fvArray[2]) & 0xFFFF);
            }
        }

        public byte TivaMajorVersion
        {
            get { return (byte)(TivaFirmwareVersion >> 24); }
        }
        public byte TivaMinorVersion
        {
            get { return (byte)((TivaFirmwareVersion >> 16) & 0x00FF); }
        }
        public ushort TivaReleaseVersion
        {
            get { return (ushort)(TivaFirmwareVersion & 0xFFFF); }
        }
        public byte RadioMajorVersion
        {
            get { return (byte)(RadioFirmwareVersion >> 24); }
        }
        public byte RadioMinorVersion
        {
            get { return (byte)((RadioFirmwareVersion >> 16) & 0x00FF); }
        }
        public ushort RadioReleaseVersion
        {
            get { return (ushort)(RadioFirmwareVersion & 0xFFFF); }
        }

        public TordevelVersionData() { }

        public int TivaVersionCompareTo(TordevelVersionData verData)
        {
            return TivaVersionCompareTo(verData.TivaMajorVersion, verData.TivaMinorVersion, verData.TivaReleaseVersion, verData.TivaBuildNumber);
        }
        /// <summary>
        /// Compares major, then minor, then release, then build, and returns the first nonzero
        /// result. Callers should test only its sign, because numeric CompareTo results are not
        /// limited to -1 and 1.
        /// </summary>
        public int TivaVersionCompareTo(byte majorVersion, byte minorVersion, ushort releaseVersion, uint buildNumber)
        {
            int tmp = TivaMajorVersion.CompareTo(majorVersion);
            if (tmp != 0) return tmp;

            tmp = TivaMinorVersion.CompareTo(minorVersion);
            if (tmp != 0) return tmp;

            tmp = TivaReleaseVersion.CompareTo(releaseVersion);
            if (tmp != 0) return tmp;

            tmp = TivaBuildNumber.CompareTo(buildNumber);
            return tmp;
        }

        public int RadioVersionCompareTo(TordevelVersionData verData)
        {
            return RadioVersionCompareTo(verData.RadioMajorVersion, verData.RadioMinorVersion, verData.RadioReleaseVersion);
        }
        /// <summary>
        /// Uses the same ordering as the Tiva comparison but has no build number to break ties.
        /// </summary>
        public int RadioVersionCompareTo(byte majorVersion, byte minorVersion, ushort releaseVersion)
        {
            int tmp = RadioMajorVersion.CompareTo(majorVersion);
            if (tmp != 0) return tmp;

            tmp = RadioMinorVersion.CompareTo(minorVersion);
            if (tmp != 0) return tmp;

            tmp = RadioReleaseVersion.CompareTo(releaseVersion);
            return tmp;
        }
    }
}

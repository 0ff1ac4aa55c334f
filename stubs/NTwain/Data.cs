// Stand-in for the TWAIN library NTwain, which is not served here; the device is a pages folder
// (see TwainSession.cs). The NTwain.Data types the app uses.
using System;
using System.Globalization;
using System.Reflection;

namespace NTwain.Data
{
    [Flags]
    public enum DataGroups { Control = 1, Image = 2, Audio = 4 }

    public enum ReturnCode { Success, Failure, CheckStatus, Cancel, DSEvent, NotDSEvent, XferDone, EndOfList, InfoNotSupported, DataNotAvailable, Busy, ScannerLocked }

    public enum BoolType { False = 0, True = 1 }

    public enum PixelType { BlackWhite, Gray, RGB, Palette, CMY, CMYK, YUV, YUVK, CieXYZ, Lab, SRGB, SCRGB, Infrared }

    public enum Duplex { None, OnePass, TwoPass }

    public enum TWExtendedImageInfo { NumOfPagesInDoc, DocumentNumber, PageNumber, PageSide }

    /// <summary>
    /// The application's identity, built from the assembly's name and version.
    /// </summary>
    public class TWIdentity
    {
        public DataGroups DataGroups { get; private set; }
        public string ProductName { get; private set; }
        public string Version { get; private set; }

        public static TWIdentity CreateFromAssembly(DataGroups groups, Assembly assembly)
        {
            // The entry assembly is null under some test hosts.
            AssemblyName name = assembly == null ? null : assembly.GetName();
            return new TWIdentity
            {
                DataGroups = groups,
                ProductName = name == null ? "Unknown" : name.Name,
                Version = name == null || name.Version == null ? "0.0" : name.Version.ToString()
            };
        }

        public override string ToString() { return ProductName + " " + Version; }
    }

    /// <summary>
    /// A TWAIN fixed-point number: Whole plus Frac / 65536. A whole value prints as "300".
    /// </summary>
    public struct TWFix32 : IEquatable<TWFix32>
    {
        public short Whole { get; set; }
        public ushort Frac { get; set; }

        public static implicit operator float(TWFix32 value) { return value.Whole + value.Frac / 65536f; }

        public static implicit operator TWFix32(float value)
        {
            int scaled = (int)Math.Round(value * 65536.0);
            return new TWFix32 { Whole = (short)(scaled >> 16), Frac = (ushort)(scaled & 0xFFFF) };
        }

        public bool Equals(TWFix32 other) { return Whole == other.Whole && Frac == other.Frac; }
        public override bool Equals(object obj) { return obj is TWFix32 && Equals((TWFix32)obj); }
        public override int GetHashCode() { return (Whole << 16) ^ Frac; }
        public static bool operator ==(TWFix32 a, TWFix32 b) { return a.Equals(b); }
        public static bool operator !=(TWFix32 a, TWFix32 b) { return !a.Equals(b); }

        public override string ToString()
        {
            return Frac == 0 ? Whole.ToString(CultureInfo.InvariantCulture) : ((float)this).ToString(CultureInfo.InvariantCulture);
        }
    }
}

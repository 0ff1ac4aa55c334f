// Stand-in for the TWAIN library NTwain, which is not served here; the device is a pages folder
// (see TwainSession.cs). The capabilities of a source, with fixed stand-in values.
using System.Collections.Generic;
using NTwain.Data;

namespace NTwain
{
    public interface ICapWrapper<T>
    {
        bool IsSupported { get; }
        IList<T> GetValues();
        T GetCurrent();
        /// <summary>The driver's label for the capability, or null.</summary>
        string GetLabel();
        ReturnCode SetValue(T value);
    }

    /// <summary>
    /// A capability holding its supported values and a current value.
    /// </summary>
    public class CapWrapper<T> : ICapWrapper<T>
    {
        readonly List<T> values;
        readonly string label;
        T current;

        public CapWrapper(bool supported, IEnumerable<T> values, T current, string label = null)
        {
            IsSupported = supported;
            this.values = new List<T>(values);
            this.current = current;
            this.label = label;
        }

        public bool IsSupported { get; private set; }

        public IList<T> GetValues() { return new List<T>(values); }

        public T GetCurrent() { return current; }

        public string GetLabel() { return label; }

        /// <summary>
        /// Any value is accepted, even one outside GetValues, and is only kept in memory; in NTwain
        /// the value is sent to the source's driver, which can refuse it.
        /// </summary>
        public ReturnCode SetValue(T value)
        {
            if (!IsSupported) return ReturnCode.Failure;
            current = value;
            return ReturnCode.Success;
        }
    }

    /// <summary>
    /// The capabilities the app reads and sets. Each source has its own instance.
    /// </summary>
    public class Capabilities
    {
        static readonly BoolType[] Bools = { BoolType.False, BoolType.True };
        static readonly float[] Resolutions = { 75, 100, 150, 200, 300, 600 };

        /// <summary>
        /// Supported values and current values are fixed here; in NTwain they are read from the
        /// driver of the open source.
        /// </summary>
        public Capabilities()
        {
            CapFeederEnabled = new CapWrapper<BoolType>(true, Bools, BoolType.False);
            CapDuplexEnabled = new CapWrapper<BoolType>(true, Bools, BoolType.False);
            CapIndicators = new CapWrapper<BoolType>(true, Bools, BoolType.False);
            CapUIControllable = new CapWrapper<BoolType>(true, Bools, BoolType.True);
            CapEnableDSUIOnly = new CapWrapper<BoolType>(true, Bools, BoolType.True);
            CapAutoFeed = new CapWrapper<BoolType>(true, Bools, BoolType.False);
            CapDuplex = new CapWrapper<Duplex>(true, new[] { Duplex.OnePass }, Duplex.OnePass);
            ICapPixelType = new CapWrapper<PixelType>(true, new[] { PixelType.BlackWhite, PixelType.Gray, PixelType.RGB }, PixelType.RGB);
            var dpi = new List<TWFix32>();
            foreach (float r in Resolutions) dpi.Add(r);
            ICapXResolution = new CapWrapper<TWFix32>(true, dpi, 200f);
            ICapYResolution = new CapWrapper<TWFix32>(true, dpi, 200f);
        }

        public ICapWrapper<BoolType> CapFeederEnabled { get; private set; }
        public ICapWrapper<BoolType> CapDuplexEnabled { get; private set; }
        public ICapWrapper<BoolType> CapIndicators { get; private set; }
        public ICapWrapper<BoolType> CapUIControllable { get; private set; }
        public ICapWrapper<BoolType> CapEnableDSUIOnly { get; private set; }
        public ICapWrapper<BoolType> CapAutoFeed { get; private set; }
        public ICapWrapper<Duplex> CapDuplex { get; private set; }
        public ICapWrapper<PixelType> ICapPixelType { get; private set; }
        public ICapWrapper<TWFix32> ICapXResolution { get; private set; }
        public ICapWrapper<TWFix32> ICapYResolution { get; private set; }
    }
}

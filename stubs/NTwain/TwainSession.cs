// Stand-in for the TWAIN library NTwain, which is not served here; the device is a pages folder.
// SCANNER_PAGES_DIR names a folder whose subfolders are the sources (in name order). Enabling a
// source transfers its image files, in name order, as pages; an optional documenti.txt (e.g.
// "3|2") is reported as NumOfPagesInDoc with the first page. The events are posted to the
// session's SynchronizationContext (a pool thread when it is null), after Enable returns.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using NTwain.Data;

namespace NTwain
{
    public enum SourceEnableMode { NoUI, ShowUI, ShowUIOnly }

    public class TwainException : Exception
    {
        public TwainException(string message) : base(message) { }
        public TwainException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// Unlike NTwain's TransferReadyEventArgs, which has CancelCurrent and CancelAll properties,
    /// this class has no members, so a TransferReady handler here cannot skip or stop pages.
    /// </summary>
    public class TransferReadyEventArgs : EventArgs { }

    public class TransferErrorEventArgs : EventArgs
    {
        public TransferErrorEventArgs(Exception exception) { Exception = exception; }
        public Exception Exception { get; private set; }
    }

    public class DeviceEventArgs : EventArgs { }

    public class DataTransferredEventArgs : EventArgs
    {
        readonly byte[] data;

        public DataTransferredEventArgs(byte[] data, Dictionary<TWExtendedImageInfo, string> info)
        {
            this.data = data;
            Info = info ?? new Dictionary<TWExtendedImageInfo, string>();
        }

        public Dictionary<TWExtendedImageInfo, string> Info { get; private set; }

        /// <summary>A new read-only stream over the page's file bytes on every call.</summary>
        public Stream GetNativeImageStream() { return new MemoryStream(data, false); }
    }

    public interface ILog { void Info(string message); }

    public class PlatformInfo
    {
        class TraceLog : ILog
        {
            public void Info(string message) { Trace.WriteLine(message, "NTwain"); }
        }

        static readonly PlatformInfo current = new PlatformInfo();

        public static PlatformInfo Current { get { return current; } }
        /// <summary>
        /// Nothing in this stub reads PreferNewDSM; in NTwain it chooses whether the newer data
        /// source manager library is loaded.
        /// </summary>
        public bool PreferNewDSM { get; set; }
        public ILog Log { get; set; } = new TraceLog();
    }

    /// <summary>
    /// A source: one subfolder of the pages folder.
    /// </summary>
    public class DataSource
    {
        readonly TwainSession session;

        internal DataSource(TwainSession session, string folder)
        {
            this.session = session;
            Folder = folder;
            Name = Path.GetFileName(folder);
            Capabilities = new Capabilities();
        }

        public string Name { get; private set; }
        public string Folder { get; private set; }
        public Capabilities Capabilities { get; private set; }

        public ReturnCode Open() { return session.OpenSource(this); }
        public ReturnCode Close() { return session.CloseSource(this); }

        /// <summary>modal and windowHandle are not used: the stand-in shows no window.</summary>
        public ReturnCode Enable(SourceEnableMode mode, bool modal, IntPtr windowHandle) { return session.EnableSource(this, mode); }

        public override string ToString() { return Name; }
    }

    /// <summary>
    /// The TWAIN session. States: 2 manager closed, 3 manager open, 4 source open, 5 source
    /// enabled, 6 transfer ready, 7 transferring.
    /// </summary>
    public class TwainSession : IEnumerable<DataSource>, INotifyPropertyChanged
    {
        public const string PagesDirVariable = "SCANNER_PAGES_DIR";
        static readonly string[] PageExtensions = { ".bmp", ".png", ".jpg", ".jpeg", ".tif", ".tiff", ".gif" };

        readonly List<DataSource> sources = new List<DataSource>();
        int state = 2;
        // Bumped by every Enable and source Close: a posted acquisition stops when it changes.
        int run;

        public TwainSession(TWIdentity appId) { AppId = appId; }

        public event EventHandler SourceChanged;
        public event EventHandler<TransferReadyEventArgs> TransferReady;
        public event EventHandler<TransferErrorEventArgs> TransferError;
        public event EventHandler<DataTransferredEventArgs> DataTransferred;
        public event EventHandler SourceDisabled;
        public event EventHandler StateChanged;
#pragma warning disable CS0067 // The stand-in device sends no device events.
        public event EventHandler<DeviceEventArgs> DeviceEvent;
#pragma warning restore CS0067
        public event PropertyChangedEventHandler PropertyChanged;

        public TWIdentity AppId { get; private set; }
        public DataSource CurrentSource { get; private set; }
        public SynchronizationContext SynchronizationContext { get; set; }

        public int State
        {
            get { return state; }
            private set
            {
                if (state == value) return;
                state = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("State"));
                StateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>Opens the manager and lists the sources, the subfolders of SCANNER_PAGES_DIR.</summary>
        public ReturnCode Open()
        {
            if (state != 2) return ReturnCode.Failure;
            sources.Clear();
            string dir = Environment.GetEnvironmentVariable(PagesDirVariable);
            if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir))
            {
                foreach (string folder in Directory.GetDirectories(dir).OrderBy(Path.GetFileName, StringComparer.Ordinal))
                    sources.Add(new DataSource(this, folder));
            }
            State = 3;
            return ReturnCode.Success;
        }

        /// <summary>Closes the current source, if any, then the manager.</summary>
        public ReturnCode Close()
        {
            if (state < 3) return ReturnCode.Failure;
            if (CurrentSource != null) CurrentSource.Close();
            sources.Clear();
            State = 2;
            return ReturnCode.Success;
        }

        public IEnumerator<DataSource> GetEnumerator() { return sources.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        internal ReturnCode OpenSource(DataSource source)
        {
            if (state != 3 || !sources.Contains(source)) return ReturnCode.Failure;
            CurrentSource = source;
            State = 4;
            SourceChanged?.Invoke(this, EventArgs.Empty);
            return ReturnCode.Success;
        }

        internal ReturnCode CloseSource(DataSource source)
        {
            if (state < 4 || CurrentSource != source) return ReturnCode.Failure;
            run++;
            CurrentSource = null;
            State = 3;
            SourceChanged?.Invoke(this, EventArgs.Empty);
            return ReturnCode.Success;
        }

        internal ReturnCode EnableSource(DataSource source, SourceEnableMode mode)
        {
            if (state != 4 || CurrentSource != source) return ReturnCode.Failure;
            int id = ++run;
            State = 5;
            if (mode == SourceEnableMode.ShowUIOnly)
            {
                // Settings dialog only: it is "closed" at once and nothing is transferred.
                Post(() => Disable(id));
                return ReturnCode.Success;
            }
            List<string> pages = ListPages(source.Folder);
            string documents = Path.Combine(source.Folder, "documenti.txt");
            string numOfPagesInDoc = File.Exists(documents) ? File.ReadAllText(documents).Trim() : null;
            Post(() => Acquire(id, pages, numOfPagesInDoc));
            return ReturnCode.Success;
        }

        static List<string> ListPages(string folder)
        {
            if (!Directory.Exists(folder)) return new List<string>();
            return Directory.GetFiles(folder)
                .Where(f => PageExtensions.Contains(Path.GetExtension(f), StringComparer.OrdinalIgnoreCase))
                .OrderBy(Path.GetFileName, StringComparer.Ordinal)
                .ToList();
        }

        void Post(Action action)
        {
            SynchronizationContext context = SynchronizationContext;
            if (context != null) context.Post(_ => action(), null);
            else ThreadPool.QueueUserWorkItem(_ => action());
        }

        void Acquire(int id, List<string> pages, string numOfPagesInDoc)
        {
            for (int i = 0; i < pages.Count; i++)
            {
                if (id != run) return;
                State = 6;
                TransferReady?.Invoke(this, new TransferReadyEventArgs());
                if (id != run) return;
                State = 7;
                byte[] data;
                try
                {
                    data = File.ReadAllBytes(pages[i]);
                }
                catch (Exception ex)
                {
                    TransferError?.Invoke(this, new TransferErrorEventArgs(new TwainException("Page not read: " + pages[i], ex)));
                    continue;
                }
                var info = new Dictionary<TWExtendedImageInfo, string>();
                if (i == 0 && numOfPagesInDoc != null) info[TWExtendedImageInfo.NumOfPagesInDoc] = numOfPagesInDoc;
                DataTransferred?.Invoke(this, new DataTransferredEventArgs(data, info));
            }
            Disable(id);
        }

        void Disable(int id)
        {
            if (id != run) return;
            State = 5;
            State = 4;
            SourceDisabled?.Invoke(this, EventArgs.Empty);
        }
    }
}

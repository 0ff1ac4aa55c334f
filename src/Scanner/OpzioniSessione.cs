/*
 * Keeps one process-wide set of scan options in static fields, so every part of the program reads
 * and writes the same values through the static properties. Constructing an instance overwrites
 * every option except Scanner with the arguments, and the instance itself holds no state. Scanner
 * can only be set through its static property. Until something assigns them, the string options
 * are null and the boolean ones are false.
 */
namespace UrbiUpComponent.Scanner
{
    class OpzioniSessione
    {
        private static string scanner;
        private static string risoluzione;
        private static string colore;
        private static bool useAdf;
        private static bool useDuplex;
        private static bool showInProgress;
        private static string formato;
        private static string qualita;

        /// <summary>
        /// Used only for its side effect: it replaces the shared static values, so a later
        /// construction discards the earlier settings.
        /// </summary>
        public OpzioniSessione(string risoluzione, string colore, bool useAdf, bool useDuplex, bool showInProgress, string formato, string qualita)
        {
            OpzioniSessione.risoluzione = risoluzione;
            OpzioniSessione.colore = colore;
            OpzioniSessione.useAdf = useAdf;
            OpzioniSessione.useDuplex = useDuplex;
            OpzioniSessione.showInProgress = showInProgress;
            OpzioniSessione.formato = formato;
            OpzioniSessione.qualita = qualita;
        }

        public static string Risoluzione
        {
            get { return OpzioniSessione.risoluzione; }
            set { OpzioniSessione.risoluzione = value; }
        }
        public static string Colore
        {
            get { return OpzioniSessione.colore; }
            set { OpzioniSessione.colore = value; }
        }
        public static bool UseAdf
        {
            get { return OpzioniSessione.useAdf; }
            set { OpzioniSessione.useAdf = value; }
        }
        public static bool UseDuplex
        {
            get { return OpzioniSessione.useDuplex; }
            set { OpzioniSessione.useDuplex = value; }
        }
        public static bool ShowInProgress
        {
            get { return OpzioniSessione.showInProgress; }
            set { OpzioniSessione.showInProgress = value; }
        }
        public static string Formato
        {
            get { return OpzioniSessione.formato; }
            set { OpzioniSessione.formato = value; }
        }
        public static string Qualita
        {
            get { return OpzioniSessione.qualita; }
            set { OpzioniSessione.qualita = value; }
        }
        /// <summary>
        /// Not touched by the constructor, so it keeps whatever value was last assigned, even after
        /// a new OpzioniSessione replaces the other options.
        /// </summary>
        public static string Scanner
        {
            get { return OpzioniSessione.scanner; }
            set { OpzioniSessione.scanner = value; }
        }
    }
}

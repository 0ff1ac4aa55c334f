namespace UrbiUpComponent
{
    /// <summary>
    /// Classe che rappresenta un barcode a cui è associato un valore
    /// </summary>
    class BarCode
    {
        /// <summary>
        /// Barcode rilevato
        /// </summary>
        private string barCode;

        /// <summary>
        /// Tipo del barcode rilevato
        /// </summary>
        private string tipoBarCode;

        /// <summary>
        /// Definisce a cosa si riferisce la pagina della scansione
        /// </summary>
        private string tipoPagina;

        /// <summary>
        /// Protocollo
        /// </summary>
        private string protocollo;

        /// <summary>
        /// The properties only wrap the private fields. The class enforces no relation between
        /// barcode, type, page type and protocol.
        /// </summary>
        public string Protocollo
        {
            get
            {
                return protocollo;
            }
            set
            {
                protocollo = value;
            }
        }

        public string TipoPagina
        {
            get
            {
                return tipoPagina;
            }
            set
            {
                tipoPagina = value;
            }
        }

        public string TipoBarCode
        {
            get
            {
                return tipoBarCode;
            }
            set
            {
                tipoBarCode = value;
            }
        }

        /// <summary>
        /// CodiceABarre reads and writes the barCode field. No setter validates, so any value, null
        /// included, is stored as given.
        /// </summary>
        public string CodiceABarre
        {
            get
            {
                return barCode;
            }
            set
            {
                barCode = value;
            }
        }
    }
}

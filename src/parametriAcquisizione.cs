/*
 * Holds acquisition settings as strings, either left empty by the default constructor or filled by
 * the second constructor from the ParameterCollection of an HTTP query. Each field keeps its
 * empty-string default unless the matching query parameter is read without an exception.
 */
namespace UrbiUpComponent
{
    using System;
    using Griffin.Net.Protocols.Http.Messages;

    /// <summary>
    /// Parametri di acquisizione.
    /// </summary>
    class parametriAcquisizione
    {
        /// <summary>
        /// The empty-string defaults are what remain when a lookup below throws, so callers should
        /// treat an empty value as not supplied.
        /// </summary>
        public string idFonte = "";
        public string Fonte = "";
        public string tipologia = "";
        public string serverFolder = "";
        public string serverHost = "";
        public string serverPort = "";
        public string serverUser = "";
        public string serverPassword = "";
        public string login = "";
        public string callback = "";
        public string host = "";
        /// <summary>
        /// Costruttore predefinito
        /// </summary>
        public parametriAcquisizione()
        { }


        /// <summary>
        /// Costruttore per inizializzare l'oggetto da Query di HTTP
        /// </summary>
        /// <param name="pc"></param>
        public parametriAcquisizione(ParameterCollection pc)
        {
            // Each field is read in its own try block under the same name as the field. An
            // exception from one lookup is swallowed and leaves only that field at its default,
            // while the later fields are still read.
            try
            {
                this.idFonte = pc.Get("idFonte").Value;
            }
            catch (Exception)
            { }
            try
            {
                this.Fonte = pc.Get("Fonte").Value;
            }
            catch (Exception)
            { }
            try
            {
                this.tipologia = pc.Get("tipologia").Value;
            }
            catch (Exception)
            { }
            try
            {
                this.serverFolder = pc.Get("serverFolder").Value;
            }
            catch (Exception)
            { }
            try
            {
                this.serverHost = pc.Get("serverHost").Value;
            }
            catch (Exception)
            { }
            try
            {
                this.serverPort = pc.Get("serverPort").Value;
            }
            catch (Exception)
            { }
            try
            {
                this.serverUser = pc.Get("serverUser").Value;
            }
            catch (Exception)
            { }
            try
            {
                this.serverPassword = pc.Get("serverPassword").Value;
            }
            catch (Exception)
            { }
            try
            {
                this.login = pc.Get("login").Value;
            }
            catch (Exception)
            { }
            try
            {
                this.callback = pc.Get("callback").Value;
            }
            catch (Exception)
            { }
            try
            {
                // This is the last lookup; the reads can go in any order because no field depends
                // on another.
                this.host = pc.Get("host").Value;
            }
            catch (Exception)
            { }
        }
    }
}

namespace UrbiUpComponent.FontiEsterne
{
    /// <summary>
    /// Tipologie di fonte esterna, numerate come il parametro tipologia della richiesta.
    /// </summary>
    enum tipoFonteEsterna_e
    {
        pop3 = 1,
        pop3ssl,
        imap,
        imapssl,
        fax,
        samba,
        nfs,
        ftp,
        cartella_locale,
        scanner_client_server,
        scanner_remoto,
        multifunzione,
        pec
    }
}

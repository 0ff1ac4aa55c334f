namespace UrbiUpComponent.Scanner
{
    /// <summary>
    /// Modalità operative della scansione senza interfaccia (parametro operative_mode).
    /// </summary>
    public enum OperativeMode
    {
        C,
        K,
        Q
    }
}

using System;

namespace UrbiUpComponent.utilComponenteLibero
{
    public static class Estensioni
    {
        /// <summary>
        /// Testo del valore; null diventa "".
        /// </summary>
        public static string ConvertToString(this object valore)
        {
            return Convert.ToString(valore);
        }
    }
}

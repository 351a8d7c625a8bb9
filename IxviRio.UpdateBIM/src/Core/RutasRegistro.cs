namespace IxviRio.UpdateBIM.Core
{
    /// <summary>
    /// Rutas del registro (HKCU) donde el plugin guarda su configuración.
    /// </summary>
    public static class RutasRegistro
    {
        public const string PathRegistro = @"SOFTWARE\IXVIRIO\UpdateBIM";
    }
}

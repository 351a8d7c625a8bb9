namespace IxviRio.UpdateBIM.Core.Actualizaciones
{
    /// <summary>
    /// Última versión publicada del add-in. AppCore.ExistsNuevaVersion no busca versiones, así
    /// que ultimaVersion queda como una versión no obligatoria.
    /// </summary>
    public static class UpdateApp
    {
        public static VersionApp ultimaVersion = new VersionApp();
    }

    public class VersionApp
    {
        /// <summary>
        /// Si es true, los comandos no se abren hasta actualizar.
        /// </summary>
        public bool IsMandatory { get; set; }
    }
}

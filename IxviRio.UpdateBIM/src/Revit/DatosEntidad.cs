//Gestiona datos de entidad mostrada en el explorador de materiales

namespace IxviRio.UpdateBIM.Revit
{
    public class DatosEntidad
    {
        public string Id { get; set; }
        /// <summary>
        /// Uses the same TipoFila codes as DatosMaterial. For rows of this class the code is "2".
        /// </summary>
        public string TipoFila { get; set; } //1 = Material | 2 = Entidad (en planta) | 3 = Tipo de entidad
        public string Nombre { get; set; }
        public string Tipo { get; set; }
        public string Planta { get; set; }
        public double Superficie { get; set; }
        /// <summary>
        /// Exterior and Interior are two separate flags, so both or neither may be set.
        /// </summary>
        public bool Exterior { get; set; }
        public bool Interior { get; set; }
    }
}

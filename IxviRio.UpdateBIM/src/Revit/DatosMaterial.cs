//Gestiona datos de material mostrado en el explorador de Materiales

using System.Collections.Generic;

namespace IxviRio.UpdateBIM.Revit
{
    /// <summary>
    /// A Material row. Its child lists may be null until filled.
    /// </summary>
    public class DatosMaterial
    {
        //Datos fila
        public string Id { get; set; }
        /// <summary>
        /// TipoFila is text, so a number compared without quotes will not match.
        /// </summary>
        public string TipoFila { get; set; } //1 = Material | 2 = Entidad (en planta) | 3 = Tipo de entidad

        //Datos generales
        public string Nombre { get; set; }
        public System.Drawing.Image Imagen { get; set; }
        public string Fabricante { get; set; }
        /// <summary>
        /// Entidades is set separately, so it is not kept equal to ListaEntidades.Count.
        /// </summary>
        public int Entidades { get; set; }
        public double Superficie { get; set; }

        public List<DatosEntidad> ListaEntidades { get; set; }
        public List<DatosTipoEntidad> ListaTiposEntidades { get; set; }
    }
}

/*
 * Holds one entity-type row for the materials explorer: its name, image, type, entity count and
 * area, plus the list of individual entities that belong to it.
 */
using System.Collections.Generic;

namespace IxviRio.UpdateBIM.Revit
{
    public class DatosTipoEntidad
    {
        public string Id { get; set; }
        public string TipoFila { get; set; } //1 = Material | 2 = Entidad (en planta) | 3 = Tipo de entidad
        public string Nombre { get; set; }
        public System.Drawing.Image Imagen { get; set; }
        public string Tipo { get; set; }
        public int Entidades { get; set; }
        public double Superficie { get; set; }

        public List<DatosEntidad> ListaEntidades { get; set; }
    }
}

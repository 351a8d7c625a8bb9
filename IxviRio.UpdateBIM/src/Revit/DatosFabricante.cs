//Gestiona datos de fabricante con el que está asociado un material

namespace IxviRio.UpdateBIM.Revit
{
    /// <summary>
    /// A manufacturer with its display image. Id is text, not numeric.
    /// </summary>
    public class DatosFabricante
    {
        public string Id { get; set; }
        public string Nombre { get; set; }
        public System.Drawing.Image Imagen { get; set; }
    }
}

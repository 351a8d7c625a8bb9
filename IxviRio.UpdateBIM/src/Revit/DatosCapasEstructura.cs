//Gestiona datos de capas de estructura de cada material

namespace IxviRio.UpdateBIM.Revit
{
    /// <summary>
    /// One layer of a structure. Grosor is stored as a double.
    /// </summary>
    public class DatosCapasEstructura
    {
        public int Id { get; set; }
        public string Funcion { get; set; }
        public string Material { get; set; }
        public double Grosor { get; set; }
        public string AplVerFile { get; set; }
    }
}

/*
 * Plain data record for one item that Traducir reads: database IdItem, placed element UniqueId,
 * Tipo name and the FamiliaSistema flag.
 */
namespace IxviRio.UpdateBIM.Revit.VersionParameter
{
    public class ModeloDatosTraduccion
    {
        public string Familia { get; set; }
        public string Tipo { get; set; }
        public string Idioma { get; set; }
        public string Fabricante { get; set; }
        public string IdItem { get; set; }
        public string UniqueId { get; set; }
        public bool FamiliaSistema { get; set; }
    }
}

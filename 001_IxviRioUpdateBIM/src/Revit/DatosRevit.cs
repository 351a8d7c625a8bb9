/*
 * Plain data records with auto-properties and no logic. A material and an entity type each hold a
 * count, a surface total and a list of entity records, so the same entity can be reached through
 * either grouping. Nothing here keeps those counts or totals in step with the lists.
 */
using System;
using System.Collections.Generic;
using System.Drawing;


namespace IxviRio.UpdateBIM.Revit
{
    /// <summary>
    /// Its Id is an int, while the other records use string or Guid Ids, so these records cannot be
    /// matched against them by Id directly.
    /// </summary>
    public class DatosCapasEstructura

    {
        public int Id { get; set; }
        public string Funcion { get; set; }
        public string Material { get; set; }
        public double Grosor { get; set; }
        public string AplVerFile { get; set; }
    }
    public class DatosMaterial
    {
        public string Id { get; set; }
        public string TipoFila {get; set;}
        public string Nombre { get; set; }
        public Image Imagen {get; set;}
        public string Fabricante { get; set; }
        /// <summary>
        /// This count is set on its own and is not worked out from ListaEntidades here.
        /// </summary>
        public int Entidades {get; set;}
        public double Superficie { get; set; }
        /// <summary>
        /// Both lists start as null because they have no initializer, so callers must check for
        /// null before they iterate.
        /// </summary>
        public List<DatosEntidad> ListaEntidades {get; set;}
        public List<DatosTipoEntidad> ListaTiposEntidades {get; set;}
    }
    public class DatosFabricante
    {
        public string Id { get; set; }
        public string Nombre { get; set; }
        public Image Imagen {get; set;}
    }
    public class DatosEntidad

    {
        public string Id { get; set; }
        public string TipoFila {get; set;}
        public string Nombre { get; set; }
        public string Tipo { get; set; }
        public string Planta { get; set; }
        public double Superficie { get; set; }
        /// <summary>
        /// Exterior and Interior are separate flags, so an entity can have both or neither.
        /// </summary>
        public bool Exterior { get; set; }
        public bool Interior { get; set; }
    }
       public class DatosTipoEntidad
    {
        public string Id { get; set; }
        public string TipoFila {get; set;}
        public string Nombre { get; set; }
        public Image Imagen {get; set;}
        public string Tipo { get; set; }
        public int Entidades {get; set;}
        public double Superficie { get; set; }
        public List<DatosEntidad> ListaEntidades {get; set;}
    }
    #region CLASES DE DATOS
    public class DatosParametro
    {
        public Guid Id { get; set; }
        public string Nombre { get; set; }
        public string Valor { get; set; }
    }
    #endregion

}

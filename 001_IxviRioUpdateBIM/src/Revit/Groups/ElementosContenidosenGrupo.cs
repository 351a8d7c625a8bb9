/*
 * A plain record of a family and type name with an element count.
 */
using System;

namespace IxviRio.UpdateBIM.Revit.Groups
{
    public class ElementosContenidosenGrupo
    {
        public string nombreFamilia { get; set; }
        public string nombreTipo { get; set; }
        public Int32 numeroElementos { get; set; }
    }
}

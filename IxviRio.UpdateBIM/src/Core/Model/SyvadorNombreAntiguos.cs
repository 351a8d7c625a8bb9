/*
 * Pairs a new family and type name with an optional family item id and an MD5 hash.
 */
using System;

namespace IxviRio.UpdateBIM.Core.Model
{
    public class SyvadorNombreAntiguos
    {
        public string FamiliaNueva { get; set; }
        public string TipoNuevo { get; set; }

        public Guid? IdFamilyItem { get; set; }
        public string MD5 { get; set; }
    }
}

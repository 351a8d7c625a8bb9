/*
 * A type record: id, current and original names, a Revit UniqueId, and optional ids for an image
 * and a bump-image document.
 */
using System;

namespace IxviRio.UpdateBIM.Core.Model.Tipos
{
    public class Tipo
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public Guid? IdImageDocument {  get; set; }

        public string UniqueId { get; set; }

        public string OriginalName { get; set; }

        public Guid? IdImageBumpDocument { get; set; }
    }
}

/*
 * Sums up a family item within a group: its name, item and manufacturer ids, an optional type id
 * and name, a count and an MD5 hash.
 */
using System;

namespace IxviRio.UpdateBIM.Core.Model
{
    public class FamilyItemGroupObject
    {
        public string FamilyItemName { get; set; }
        public Guid IdFamilyItemObject { get; set; }
        public Guid IdManufacturerObject { get; set; }
        public Guid? IdTypeObject { get; set; }
        public string TypeName { get; set; }
        public int Count { get; set; }
        public string MD5 { get; set; }

    }
}

/*
 * Describes a document attached to a family item: its ids, name, MD5 hash, size kept as text and
 * manufacturer id.
 */
using System;

namespace IxviRio.UpdateBIM.Core.Model
{
    public class DocumentAttachment
    {
        public Guid Id { get; set; }
        public Guid IdFamilyItem { get; set; }
        public Guid IdData { get; set; }
        public string Name { get; set; }
        public string MD5 { get; set; }
        public string Size { get; set; }
        public Guid IdManufacturer { get; set; }
    }
}

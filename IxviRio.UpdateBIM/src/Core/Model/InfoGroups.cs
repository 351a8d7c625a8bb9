/*
 * Models for listing groups and what they contain. InfoGroups names a group and holds its
 * ObjectGroup entries. Each entry names a family and type with manufacturer, item and type ids, an
 * MD5 hash, a count and two flags. ObjectGroupBIM describes a stored file by manufacturer, folder,
 * file name, MD5 and ids.
 */
using System;
using System.Collections.Generic;

namespace IxviRio.UpdateBIM.Core.Model
{
    public class InfoGroups
    {
        public string NameGroup { get; set; }

        public List<ObjectGroup> ObjectsGroup { get; set; }

    }

    public class ObjectGroup
    {
        public Guid Id { get; set; }
        public string FamilyName { get; set; }

        public string TypeName { get; set; }

        public Guid IdManufacturer { get; set; }
        public Guid IdItem { get; set; }
        public string MD5 { get; set; }
        public string ManufacturerName { get; set; }
        public bool existeEnUpdateBIM { get; set; }
        public bool hayQueActualizar { get; set; }
        public Guid IdTipos { get; set; }

        public int Count { get; set; }
    }

    public class ObjectGroupBIM
    {
        public string Fabricante { get; set; }

        public string Directorio { get; set; }
        public string FileName { get; set; }

        public string MD5 { get; set; }
        public Guid IdData { get; set; }
        public Guid IdManufacturer { get; set; }
        public Guid idItem { get; set; }
    }
}

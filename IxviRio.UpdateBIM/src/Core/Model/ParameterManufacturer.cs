/*
 * Defines a parameter for a manufacturer: its type, parameter-file guid, name, data category and
 * type, group, visibility, description and whether users may edit it. Erased fields sit beside
 * creation data. Valor, Compartido, NombreBuiltInParameter and IsInstance hold its value and how
 * it maps onto Revit.
 */
using System;

namespace IxviRio.UpdateBIM.Core.Model
{
    public class ParameterManufacturer
    {
        public Guid Id { get; set; }
        public Guid IdManufacturer { get; set; }
        public Guid IdParameterType { get; set; }
        public string ParameterType { get; set; }
        public Guid guidParameterFile { get; set; }
        public string Name { get; set; }
        public string DataCategory { get; set; }
        public string DataType { get; set; }
        public string Grupo { get; set; }
        public bool Visible { get; set; }
        public string Description { get; set; }
        public bool UserModificable { get; set; }
        public bool? Erased { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime? ErasedDate { get; set; }
        public Guid? CreateUser { get; set; }
        public Guid? ErasedUser { get; set; }
        public string Valor { get; set; }
        public bool Compartido { get; set; }
        public string NombreBuiltInParameter { get; set; }
        public bool? IsInstance { get; set; }
    }
}

using System;

namespace IxviRio.UpdateBIM.Manage.Model
{
    /// <summary>
    /// Parámetro de un tipo de familia leído del documento (o de su txt), con su valor, tal como
    /// se guarda en Parameter_Manufacturer / Parameter_Tipos.
    /// </summary>
    public class ParameterInType : ICloneable
    {
        public string parameter_name { get; set; }
        public string parameter_value { get; set; }
        public string id_parameter { get; set; }
        public string ParameterGroup { get; set; }
        public string ParameterType { get; set; }
        public string UnitType { get; set; }
        public string StorageType { get; set; }
        public string IdCategoryParameter { get; set; }
        public string InternalNameParameter { get; set; }
        public bool IsDeterminedByFormula { get; set; }
        public bool IsInstance { get; set; }
        public bool IsReadOnly { get; set; }
        public bool IsReporting { get; set; }
        public bool IsShared { get; set; }
        public bool UserModifiable { get; set; }
        /// <summary>
        /// El valor viene del txt de tipos de la familia.
        /// </summary>
        public bool Usetxt { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}

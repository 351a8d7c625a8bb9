/*
 * One subcategory setting held as three strings: a type, a parameter and a value.
 */
using IxviRio.UpdateBIM.Revit;

namespace IxviRio.UpdateBIM.Core.Model
{
    public class ManageSubCategoryFamily
    {
        public string Type { get; set; }
        public string Parameter { get; set; }
        public string Value { get; set; }
    }
}

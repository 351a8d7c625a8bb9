/*
 * Holds one classification: a file extension paired with a Revit category, host, element type and
 * placement type, plus a list of subcategory parameter entries.
 */
using System.Collections.Generic;

namespace IxviRio.UpdateBIM.Core.Model
{
    public class Clasificacion
    {
        public string File_Extension { get; set; }
        public string Revit_Category { get; set; }
        public string Host { get; set; }
        public string Element_Type { get; set; }
        public string Placement_Type { get; set; }

        public List<ManageSubCategoryFamily> SubCategoryFamily { get; set; }
    }
}

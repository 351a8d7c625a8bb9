/*
 * Links a category name to a numeric Revit category id.
 */
using System;


namespace IxviRio.UpdateBIM.Core.Model
{
    public class ParameterCategory
    {
        public Guid Id { get; set; }
        public string Category { get; set; }
        public int IdRevitCategory { get; set; }
    }
}

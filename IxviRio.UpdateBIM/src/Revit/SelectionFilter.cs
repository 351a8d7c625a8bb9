/*
 * Restricts interactive picking in Revit to walls, roofs, floors and elements in three specific
 * categories, and accepts references only when they point to a surface or a cut edge.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace IxviRio.UpdateBIM.Revit
{
    public class SelectionFilter : ISelectionFilter
    {
        public bool AllowElement(Element elem)
        {
            if (elem is Wall)
            {
                return true;
            }

            if (elem is RoofBase)
            {
                return true;
            }

            if (elem is Floor)
            {
                return true;
            }

            // Some elements have no category, so it is checked before its id is read; such
            // elements are rejected unless they matched a type above.
            if (elem.Category != null)
            {
                if (elem.Category.Id.IntegerValue == -2000586)
                {
                    return true;
                }

                if (elem.Category.Id.IntegerValue == -2000581)
                {
                    return true;
                }

                if (elem.Category.Id.IntegerValue == -2000582)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Used when Revit picks references rather than whole elements; every reference type other
        /// than these two is refused.
        /// </summary>
        public bool AllowReference(Reference refer, XYZ pos)
        {
            if (refer.ElementReferenceType == ElementReferenceType.REFERENCE_TYPE_SURFACE)
            {
                return true;
            }

            if (refer.ElementReferenceType == ElementReferenceType.REFERENCE_TYPE_CUT_EDGE)
            {
                return true;
            }

            return false;
        }
    }
}

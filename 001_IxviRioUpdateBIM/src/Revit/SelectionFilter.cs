/*
 * Limits interactive picking in Revit. AllowElement accepts walls, roofs and floors by type,
 * accepts three more categories by raw category id, and rejects everything else. AllowReference
 * accepts only surface and cut-edge references, and Revit calls it to test each candidate
 * reference during a pick.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.Creation;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace IxviRio.UpdateBIM.Revit
{
    public class SelectionFilter : ISelectionFilter
    {
        public bool AllowElement(Element elem)
        {
            // Paredes
            if (elem is Wall)
                return true;

            // si quieres cubierta
            if (elem is RoofBase)
                return true;

            // suelos
            if (elem is Floor)
                return true;

            // Elements without a category skip these checks, because reading Category.Id on a null
            // category would throw.
            if (elem.Category != null)
            {
                if (elem.Category.Id.IntegerValue == -2000586)
                    return true;

                if (elem.Category.Id.IntegerValue == -2000581)
                    return true;

                if (elem.Category.Id.IntegerValue == -2000582)
                    return true;
                
            }
            return false;
        }
        public bool AllowReference(Reference refer, XYZ pos)
        {
            // caras (por si haces selección por cara en algún caso)
            if (refer.ElementReferenceType == ElementReferenceType.REFERENCE_TYPE_SURFACE)
                return true;

            // aristas
            if (refer.ElementReferenceType == ElementReferenceType.REFERENCE_TYPE_CUT_EDGE)
                return true;
            
            // The pick position pos is never read, so the result depends only on the reference
            // type.
            return false;
        }
    }
}

using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;

using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB.Electrical;
using RVT=Autodesk.Revit.DB;
namespace IxviRio.UpdateBIM.Revit.Groups

{
    /// <summary>

    /// Class used to create work groups( <see cref="GroupClass"/> <see cref="GroupClass"/>  )

    /// </summary>

    public class GroupClass

    {
        /// <summary>
        /// Label of the group; has no default value, so it is null until set.
        /// </summary>
        internal string Name { get; set; }

        /// <summary>
        /// Members handled together as one unit; null until assigned, since no constructor creates
        /// the list.
        /// </summary>
        internal List<Element> elements { get; set; }
    }
}

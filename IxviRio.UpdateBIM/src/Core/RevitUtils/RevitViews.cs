/*
 * Static helpers for the active Revit document. One re-sets the active view and closes another
 * open plan view. One finds the room a family instance stands in. Two collect family instances or
 * other model elements.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using IxviRio.UpdateBIM.Revit;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxviRio.UpdateBIM.Core.RevitUtils
{
    public class RevitViews
    {

        public static void SetRevitFocus(UIApplication uiapp)
        {
            View initView = uiapp.ActiveUIDocument.ActiveView;
            // Picks the first plan view whose id differs from the starting view; if there is no
            // other plan view, nothing happens.
            View view = new FilteredElementCollector(uiapp.ActiveUIDocument.Document).OfClass(typeof(ViewPlan)).WhereElementIsNotElementType().FirstOrDefault((Element v) => v.Id != initView.Id) as View;
            if (view != null && initView != null)
            {
                try
                {
                    // Re-assigns the view that is already active, then closes any open window that
                    // shows the other plan view; a failure to close one window is swallowed so the
                    // loop goes on.
                    uiapp.ActiveUIDocument.ActiveView = initView;
                    foreach (UIView uiView in uiapp.ActiveUIDocument.GetOpenUIViews())
                    {
                        if (uiView.ViewId == view.Id)
                        {
                            try { uiView.Close(); } catch (Exception) { }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure other than the temporarily-disabled message falls back to making
                    // the other plan view active.
                    if (ex.Message != "Setting active view is temporarily disabled.")
                        uiapp.ActiveUIDocument.ActiveView = view;
                }
            }
        }

        public static Room DetermineRoom(Element el)
        {
            // Only family instances can report a room; any other element returns null.
            if (!(el is FamilyInstance elem))
            {
                return null;
            }

            try
            {
                // A throw from Room is swallowed, and the lookup by phase below runs instead.
                if (elem.Room != null) { return elem.Room; }
            }
            catch (Exception) { }


            Room r = null;
            // Tries each phase in document order and returns the first room found; a phase that
            // throws is skipped, and null is returned when no phase gives a room.
            foreach (Autodesk.Revit.DB.Phase phase in el.Document.Phases)
            {
                try
                {
                    if (elem.IsValidObject && !elem.IsTransient)
                    {
                        elem.GetPhaseStatus(phase.Id);
                        r = elem.get_Room(phase);
                        if (r != null)
                        {
                            return r;
                        }
                    }
                }
                catch (Exception)
                {

                }
            }
            return null;

        }

        public static List<FamilyInstance> SelectionFamilyInstance(Document document)
        {
            return new FilteredElementCollector(document)
                .OfClass(typeof(FamilyInstance))
                .Cast<FamilyInstance>()
                .ToList();
        }

        public static List<Element> SelectionSystemElements(Document document)
        {
            // Reads App.Document. It keeps non-type elements whose type id is not -1
            // (InvalidElementId), whose category is a model category and whose runtime type is not
            // FamilyInstance, so walls or floors pass and family instances do not.
            return new FilteredElementCollector(App.Document)
                .WhereElementIsNotElementType()
                .ToElements()
                .Where(e => e.GetTypeId() != null && e.GetTypeId().IntegerValue != -1 && e.Category != null && e.Category.CategoryType == CategoryType.Model && e.GetType() != typeof(FamilyInstance))
                .ToList();
        }

    }
}

/*
 * Two Revit external commands control the same dockable pane. Each builds the pane id from
 * PaneIdentifiers.GetManagerPaneIdentifier, looks the pane up through the UI application, and then
 * hides or shows it. GetPath gives each command's full class name as a string.
 */
using IxviRio.UpdateBIM.Revit.Documentos;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace IxviRio.UpdateBIM.Revit.Pannel
{
    /// <summary>
    /// Manual transaction mode means Revit opens no transaction for this command. None is needed,
    /// since only the pane's visibility changes.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class HideFamilyManagerCommand : IExternalCommand
    {
        #region Miembros de IExternalCommand

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            DockablePaneId dpId = new DockablePaneId(PaneIdentifiers.GetManagerPaneIdentifier());
            DockablePane managerPane = commandData.Application.GetDockablePane(dpId);
            // When the lookup yields null, the command does nothing but still reports success.
            if (managerPane != null)
            {
                managerPane.Hide();
            }
            return Result.Succeeded;
        }

        #endregion

        #region Miembros estáticos

        /// <summary>
        /// Namespace plus a hard-coded class name, e.g.
        /// "IxviRio.UpdateBIM.Revit.Pannel.HideFamilyManagerCommand"; renaming the class needs
        /// this literal changed too.
        /// </summary>
        public static string GetPath()
        {
            return typeof(HideFamilyManagerCommand).Namespace + ".HideFamilyManagerCommand";
        }

        #endregion 
    }

    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ShowFamilyManagerCommand : IExternalCommand
    {
        #region Miembros de IExternalCommand

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Both commands must build the same identifier so that they act on one pane.
            DockablePaneId dpId = new DockablePaneId(PaneIdentifiers.GetManagerPaneIdentifier());
            DockablePane managerPane = commandData.Application.GetDockablePane(dpId);
            if (managerPane != null)
            {
                managerPane.Show();
                Documentos.MainWindow mainWindow = new MainWindow();
            }
            return Result.Succeeded;
        }

        #endregion

        #region Miembros estáticos

        /// <summary>
        /// Yields "IxviRio.UpdateBIM.Revit.Pannel.ShowFamilyManagerCommand"; renaming the class
        /// needs the literal changed too.
        /// </summary>
        public static string GetPath()
        {
            return typeof(ShowFamilyManagerCommand).Namespace + ".ShowFamilyManagerCommand";
        }

        #endregion 
    }
}

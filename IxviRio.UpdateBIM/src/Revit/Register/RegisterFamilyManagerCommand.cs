/*
 * Registers a dockable pane, docked on the right, that hosts a MainWindow, and hooks the
 * application's Idling event so that work the window asks for runs from Revit's idle loop. The
 * command entry point only passes its UIApplication to the second Execute overload. The static
 * m_MyDockableWindow links registration and the idling handler, so Execute must run before the
 * handler can do anything.
 */
using IxviRio.UpdateBIM.Revit.Documentos;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using System;
using System.Linq;

using Application = Autodesk.Revit.ApplicationServices.Application;
namespace IxviRio.UpdateBIM.Revit.Register
{
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    [Autodesk.Revit.Attributes.Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]
    public class RegisterFamilyManagerCommand : IExternalCommand
    {
        public Result Execute(
         ExternalCommandData commandData,
         ref string message,
         ElementSet elements)
        {
            Autodesk.Revit.UI.UIApplication uiapp = commandData.Application;
            return Execute(uiapp);
        }

        static UIApplication _uiapp;
        static bool _subscribed = false;
        internal static MainWindow m_MyDockableWindow;
        public Result Execute(Autodesk.Revit.UI.UIApplication uIApplication)
        {
            UIApplication uiapp = uIApplication;
            DockablePaneProviderData dockablePaneProviderData = new DockablePaneProviderData();
            m_MyDockableWindow = new MainWindow();

            DockablePaneState dockablePaneState = new DockablePaneState();
            dockablePaneState.DockPosition = DockPosition.Right;

            // Revit looks up a registered pane by its DockablePaneId, so any code that later shows
            // this pane must build the id from the same PaneIdentifiers value.
            DockablePaneId iD_dockablePane_EditZone = new DockablePaneId(PaneIdentifiers.GetManagerPaneIdentifier());
            uiapp.RegisterDockablePane(iD_dockablePane_EditZone, "IxviRio UpdateBIM", m_MyDockableWindow);


            foreach (Autodesk.Windows.RibbonTab Tab in Autodesk.Windows.ComponentManager.Ribbon.Tabs)
            {
                if (Tab.Id == "Modify")
                {
                    break;
                }
            }

            uiapp.Idling += IdlingPanelLateralInformacionTipo;

            return Result.Succeeded;
        }

        private void IdlingPanelLateralInformacionTipo(object sender, IdlingEventArgs e)
        {
            try
            {
                // Until the window has loaded, the handler returns before reading any request.
                if (!m_MyDockableWindow.IsLoaded)
                    return;

                // The result of Request.Take picks the handler to run, and ids with no matching
                // case are ignored.
                switch (m_MyDockableWindow.Request.Take())
                {
                    case RequestId.LimpiarParametrosTyposDuplicados:
                        RequestHandler.BorrarParametrosTyposDuplicados();
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        private void PanelEvent(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Title":
                    break;

                default:
                    break;
            }
        }
    }
}

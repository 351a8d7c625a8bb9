/*
 * Sets up a dockable side panel and answers its requests. Execute creates a MainWindow, stores it
 * in the static m_MyDockableWindow, registers it as a pane docked on the right, and subscribes a
 * handler to Revit's Idling event. On each idle call, once the window is loaded, the handler takes
 * one request from the window and runs it: only the duplicate type-parameter cleanup is acted on.
 * Execute must run before the handler is useful, because the handler reads the window through the
 * shared static field.
 */
using System;
using Autodesk.Windows;
using Autodesk.Revit.Attributes;
using IxviRio.UpdateBIM.Revit.Documentos;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using IxviRio.UpdateBIM.Revit.VersionParameter;

namespace IxviRio.UpdateBIM.Revit.Register
{
    /// <summary>
    /// ExternalCommand
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class RegisterFamilyManagerCommand : IExternalCommand
    {
        private static UIApplication _uiapp = null;
        private static bool _subscribed = false;
        /// <summary>
        /// Set only by Execute and read by the idle handler; while it is still null the handler's
        /// access throws and its empty catch swallows the error.
        /// </summary>
        internal static MainWindow m_MyDockableWindow = null;
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            return this.Execute(commandData.Application);
        }

        public Result Execute(UIApplication uIApplication)
        {
            DockablePaneProviderData data = new DockablePaneProviderData();
            MainWindow mainWindow = new MainWindow();
            m_MyDockableWindow = mainWindow;

            DockablePaneState dockPaneState = new DockablePaneState();
            dockPaneState.DockPosition = Autodesk.Revit.UI.DockPosition.Right;

            DockablePaneId paneId = new DockablePaneId(PaneIdentifiers.GetManagerPaneIdentifier());
            uIApplication.RegisterDockablePane(paneId, "IxviRio UpdateBIM", m_MyDockableWindow);

            foreach (RibbonTab tab in ComponentManager.Ribbon.Tabs)
            {
                if (tab.Id == "Modify")
                {
                    break;
                }
            }

            // Each call to Execute adds another handler to Idling, so the handler runs once per
            // call on every idle cycle.
            uIApplication.Idling += new EventHandler<IdlingEventArgs>(this.IdlingPanelLateralInformacionTipo);


            return Result.Succeeded;
        }

        private void IdlingPanelLateralInformacionTipo(object sender, IdlingEventArgs e)
        {
            // Any exception here is swallowed, so a failing request never escapes into Revit's
            // idle loop.
            try
            {
                UIApplication uiapp = sender as UIApplication;
                if (m_MyDockableWindow.IsLoaded == false)
                {
                    return;
                }

                RequestId request = m_MyDockableWindow.Request.Take();

                switch (request)
                {
                    case RequestId.LimpiarParametrosTyposDuplicados:
                        RequestHandler.BorrarParametrosTyposDuplicados();
                        break;
                    // Other request ids are taken from the window but have no effect.
                    default:
                        break;
                }

            }
            catch (Exception)
            {
            }
        }

        private void PanelEvent(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Title")
            {
            }
        }
    }
}

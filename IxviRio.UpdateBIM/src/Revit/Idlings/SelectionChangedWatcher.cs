using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;

namespace IxviRio.UpdateBIM.Revit.Idlings
{
    /// <summary>
    /// Revit no tiene evento de cambio de selección: en cada Idling se compara la selección del
    /// documento activo con la anterior y, si cambia (o cambia el documento), se lanza
    /// SelectionChanged.
    /// </summary>
    public class SelectionChangedWatcher
    {
        public event EventHandler SelectionChanged;

        private string documentoAnterior = string.Empty;
        private List<int> seleccionAnterior = new List<int>();

        public SelectionChangedWatcher(UIControlledApplication application)
        {
            application.Idling += OnIdling;
        }

        private void OnIdling(object sender, IdlingEventArgs e)
        {
            // El emisor del Idling es la UIApplication.
            UIApplication uiapp = sender as UIApplication;
            UIDocument uidoc = uiapp?.ActiveUIDocument;

            string documento = string.Empty;
            List<int> seleccion = new List<int>();
            if (uidoc != null)
            {
                documento = uidoc.Document.PathName + "|" + uidoc.Document.Title;
                seleccion = uidoc.Selection.GetElementIds().Select(id => id.IntegerValue).OrderBy(id => id).ToList();
            }

            if (documento != documentoAnterior || !seleccion.SequenceEqual(seleccionAnterior))
            {
                documentoAnterior = documento;
                seleccionAnterior = seleccion;
                SelectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}

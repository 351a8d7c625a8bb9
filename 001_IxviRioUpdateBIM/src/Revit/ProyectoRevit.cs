#region Instrucciones using

using System;
using System.Windows;
using System.Windows.Interop;
using System.IO;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.ApplicationServices;
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Revit.User;
using Autodesk.Revit.UI.Selection;

#endregion

namespace IxviRio.UpdateBIM.Revit
{
    /// <summary>
    /// Wraps the Revit application from one external command; the last instance built is exposed
    /// through Actual.
    /// </summary>
    internal class ProyectoRevit
    {
        private static ProyectoRevit _proyActual; // Proyecto actual de Revit
        public static ProyectoRevit Actual { get => _proyActual; }

        private readonly UIApplication _app = null;
        public Autodesk.Revit.ApplicationServices.Application RevitApp { get => _app.Application; } // Revit App
        /// <summary>
        /// Selection, RevitDoc and Nombre read the active document on every call, so they follow
        /// whichever document is active at that moment.
        /// </summary>
        public Selection Selection { get => _app.ActiveUIDocument.Selection; } // Emento seleccionado
        public Document RevitDoc { get => _app.ActiveUIDocument.Document; } // Documento Revit
        public string Nombre { get => Path.GetFileNameWithoutExtension(RevitDoc.PathName); } // Nombre del archivo Revit

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="commandData">ExternalCommandData de la acción que se ejecutará</param>
        public ProyectoRevit(ExternalCommandData commandData)
        {
            _app = commandData.Application;
            // Each new instance replaces the previous one as Actual, so only the latest command's
            // wrapper is reachable here.
            _proyActual = this;
        }

        /// <summary>
        /// Destructor 
        /// </summary>
        ~ProyectoRevit()
        {
            // Clears Actual only if no newer instance has replaced this one, so finalizing an
            // older wrapper leaves the current one in place.
            if (_proyActual == this)
                _proyActual = null;
        }

        /// <summary>
        /// Devuelve una nueva instancia de opciones 
        /// </summary>
        /// <returns>Opciones</returns>
        public Options NewGeometryOptions()
        {
            var Opc = RevitApp.Create.NewGeometryOptions();
            Opc.DetailLevel = ViewDetailLevel.Coarse;
            Opc.ComputeReferences = true;

            return Opc;

        }

        /// <summary>
        /// Función para guardar con otro nombre 
        /// </summary>
        /// <param name="sRuta">Ruta del proyecto a guardar</param>
        /// <returns>Si ha guardado correctamente</returns>
        public bool Guardar(string sRuta)
        {
            bool bRet = false;
            try
            {
                // An existing file at sRuta is overwritten without asking.
                var opt = new SaveAsOptions() { OverwriteExistingFile = true };

                RevitDoc.SaveAs(sRuta, opt);
                bRet = true;
            }
            catch (Exception ex)
            {
                // Errors are shown to the user and reported as false rather than thrown.
                Mensajes.MostrarError(ex.Message + "\n" + ex.StackTrace);
            }

            return bRet;
        }
    }
}

/*
 * Wraps the Revit UIApplication passed to an external command and gives access to the active
 * document, its selection and a save helper. The static Actual points at the most recently
 * constructed instance, and the finalizer clears it only while it still points at that same
 * instance.
 */
using IxviRio.UpdateBIM.Core;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.IO;

namespace IxviRio.UpdateBIM.Revit
{
    internal class ProyectoRevit
    {
        private static ProyectoRevit _proyActual;
        public static ProyectoRevit Actual
        {
            get { return _proyActual; }
        }

        private readonly UIApplication _app;

        public Application RevitApp
        {
            get { return _app.Application; }
        }

        /// <summary>
        /// These are read through ActiveUIDocument on each access, so they follow whichever
        /// document is active at that moment.
        /// </summary>
        public Selection Selection
        {
            get { return _app.ActiveUIDocument.Selection; }
        }

        public Document RevitDoc
        {
            get { return _app.ActiveUIDocument.Document; }
        }

        public string Nombre
        {
            get { return Path.GetFileNameWithoutExtension(this.RevitDoc.PathName); }
        }

        public ProyectoRevit(ExternalCommandData commandData)
        {
            this._app = commandData.Application;
            _proyActual = this;
        }

        ~ProyectoRevit()
        {
            if (_proyActual == this) _proyActual = null;
        }

        public Options NewGeometryOptions()
        {
            // Uses coarse detail with ComputeReferences on, so the returned geometry carries
            // references.
            var opciones = RevitApp.Create.NewGeometryOptions();
            opciones.DetailLevel = ViewDetailLevel.Coarse;
            opciones.ComputeReferences = true;
            return opciones;
        }

        /// <summary>
        /// Saves to sRuta, overwriting any existing file there, and returns true on success; on
        /// failure it shows the exception message and stack trace and returns false.
        /// </summary>
        public bool Guardar(string sRuta)
        {
            bool bRetorno = false;
            try
            {
                var opciones = new SaveAsOptions { OverwriteExistingFile = true };
                RevitDoc.SaveAs(sRuta, opciones);
                bRetorno = true;
            }
            catch (Exception ex)
            {
                Mensajes.MostrarError(ex.Message + "\n" + ex.StackTrace);
            }
            return bRetorno;
        }
    }
}

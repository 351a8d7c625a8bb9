/*
 * Holds the working state for one Revit document: versions to update, obsolete entries, the
 * current items, groups and a record of entries already processed. BorrarDatos replaces the lists
 * with new empty ones and rebuilds yaProcesadas only when reset is true.
 */
#region Usings

using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Core.Model;
using IxviRio.UpdateBIM.Revit.Groups;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.Generic;

#endregion

namespace IxviRio.UpdateBIM.Revit.DatosDibujo
{
    internal class Datos
    {
        internal Document document;
        internal List<string> versionActualizar;
        internal List<string> obsoletos;
        public List<ManageItems> datosActuales = new List<ManageItems>();
        internal List<GroupUpdate> groups;
        /// <summary>
        /// Together with versionActualizar, obsoletos and groups, stays null until BorrarDatos
        /// first runs; a call with reset false keeps the entries already recorded.
        /// </summary>
        internal Dictionary<string, bool> yaProcesadas;

        public string ProyectoActual = string.Empty;        

        public Datos(Document doc)
        {
            this.document = doc;
        }

        internal void BorrarDatos(bool reset)
        {
            this.datosActuales = new List<ManageItems>();

            this.versionActualizar = new List<string>();
            this.obsoletos = new List<string>();
            this.groups = new List<GroupUpdate>();

            if (reset)
                this.yaProcesadas = new Dictionary<string, bool>();
        }
    }
}

/*
 * Handles an external event that loads one catalogue family type asked for through a file named
 * updateURL.ubim in the family folder. It clears the shared collections in Variables, reads the
 * file's last line and parses its second slash-separated part as a type Guid. It then looks up
 * that type and its family item, builds the item's local document path and hands both to
 * RequestHandler.Execute2 as a LoadFamilia request. After that the request file is deleted,
 * whether or not the lookups found anything.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using IxviRio.UpdateBIM.Manage.Model;
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Revit.Utils;
using IxviRio.UpdateBIM.Revit.LoadFamily;
using IxviRio.UpdateBIM.Manage.Model.Repositories;
using IxviRio.UpdateBIM.Manage.Controls;
using System.IO;

namespace IxviRio.UpdateBIM.Revit.Comands
{
    /// <summary>
    /// Clase encargada de gestionar la carga de tipos de webs externas mediante un fichero ubim
    /// </summary>
    public class CmdInsertTypeWeb : IExternalEventHandler
    {
        /// <summary>
        /// Ejecución del evento de carga
        /// </summary>
        public void Execute(UIApplication app)
        {
            // These collections are cleared before the file check, so they are left empty even
            // when there is no request file.
            Variables.texturesNamebyObject.Clear();
            Variables.versionFileInProcess.Clear();
            Variables.listTypesInProject.Clear();

            if (!File.Exists($"{Conexiones.FamilyFolder}\\updateURL.ubim"))
            {
                return;
            }

            // Only the last line is used. For a line such as "x/<guid>", Split('/')[1] is the guid
            // text. Guid.Parse throws if that part is not a Guid.
            string typeInfo = File.ReadLines($"{Conexiones.FamilyFolder}//updateURL.ubim").Last();

            if (App.UIApplication is not null)
            {
                ManageFamilyItem infoProyecto = new();
                ManageFamilyClass clase = new();

                // Both lookups must succeed before anything is loaded; if either fails, the method
                // goes on to the delete step.
                if (cManageFamilyItem.getTipoById(out ManageFamilyTypes tipos, Guid.Parse(typeInfo.Split('/')[1])))
                {
                    if (cManageFamilyItem.SelectById(out infoProyecto, tipos.IdItem))
                    {
                        infoProyecto.DocumentRuta = $"{Conexiones.FamilyFolder}\\{infoProyecto.IdManufacturer}\\{infoProyecto.DocumentName}";
                        // EndsWith here is case-sensitive, so a name ending in ".RVT" leaves IsRVT
                        // unset.
                        if (infoProyecto.DocumentName.EndsWith(".rvt"))
                        {
                            infoProyecto.IsRVT = true;
                        }

                        // The key has the form IdManufacturer_IdItem_MD5 and maps to the type
                        // name. QueryDB later splits such a version string on '_' and reads the
                        // second part as the family item Id.
                        if (Variables.versionFileInProcess.Count == 0)
                        {
                            Variables.versionFileInProcess.Add(infoProyecto.IdManufacturer.ToString() + "_" + infoProyecto.IdItem + "_" + infoProyecto.MD5, tipos.TiposName);
                        }

                        RequestHandler.Execute2(app, RequestId.LoadFamilia, infoProyecto, tipos, clase, false);
                    }
                }
            }

            // The request file is removed once processing returns, so the same request is not
            // loaded a second time.
            File.Delete($"{Conexiones.FamilyFolder}//updateURL.ubim");

        }
        /// <summary>
        /// Name that Revit shows for this external event handler.
        /// </summary>
        public string GetName()
        {
            return "CmdInsertTypeWeb";
        }
    }
}

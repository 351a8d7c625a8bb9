/*
 * Turns a pending web insert request, left as a file in the family folder, into a catalog load in
 * Revit. When Revit raises the external event, Execute reads the type id from the file, fetches
 * that type and its family item, builds the local document path, and passes both to
 * RequestHandler.Execute2 as a LoadFamilia request, which loads the object and starts placement.
 * The shared Variables collections are reset first so state from an earlier load does not leak in.
 */
using System;
using System.Linq;
using Autodesk.Revit.UI;
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Manage.Model;
using static IxviRio.UpdateBIM.Core.AppCore;
using IxviRio.UpdateBIM.Manage.Model.Repositories;

namespace IxviRio.UpdateBIM.Revit.Comands
{
    public class CmdInsertTypeWeb : IExternalEventHandler
    {
        public void Execute(UIApplication app)
        {
            Variables.texturesNamebyObject.Clear();
            Variables.versionFileInProcess.Clear();
            Variables.listTypesInProject.Clear();
            if (System.IO.File.Exists(Conexiones.FamilyFolder + "\\updateURL.ubim"))
            {
                // Only the last line counts, and its text after the first '/' must parse as a
                // Guid, or Guid.Parse throws.
                string id = System.IO.File.ReadLines(Conexiones.FamilyFolder + "//updateURL.ubim").Last();
                if (App.UIApplication != null)
                {
                    ManageFamilyItem manageFamilyItem = new ManageFamilyItem();
                    ManageFamilyTypes manageFamilyTypes = new ManageFamilyTypes();
                    ManageFamilyClass classe = new ManageFamilyClass();
                    ManageFamilyTypes tipoItem;
                    manageFamilyTypes.IdTipos = Guid.Parse(id.Split('/')[1]);
                    if (cManageFamilyItem.getTipoById(out tipoItem, Guid.Parse(id.Split('/')[1])) &&
                        cManageFamilyItem.SelectById(out manageFamilyItem, tipoItem.IdItem))
                    {
                        // The family file is expected at
                        // FamilyFolder\<IdManufacturer>\<DocumentName>.
                        manageFamilyItem.DocumentRuta = Conexiones.FamilyFolder + "\\" + manageFamilyItem.IdManufacturer.ToString() + "\\" + manageFamilyItem.DocumentName;
                        if (manageFamilyItem.DocumentName.EndsWith(".rvt"))
                        {
                            manageFamilyItem.IsRVT = true;
                        }
                        if (Variables.versionFileInProcess.Count == 0)
                        {
                            // The key has the form manufacturer_item_MD5, the same version layout
                            // CargarObjeto builds and that QueryDB reads by splitting on '_'.
                            Variables.versionFileInProcess.Add(manageFamilyItem.IdManufacturer.ToString() + "_" + manageFamilyItem.IdItem.ToString() + "_" + manageFamilyItem.MD5, tipoItem.TiposName);
                        }

                        RequestHandler.Execute2(app, RequestId.LoadFamilia, manageFamilyItem, tipoItem, classe, false);
                    }
                }
                // The request file is deleted whether or not the lookup succeeded, so one request
                // is handled at most once.
                System.IO.File.Delete(Conexiones.FamilyFolder + "//updateURL.ubim");
            }
            else
            {
                return;
            }
        }

        public string GetName()
        {
            return "CmdInsertTypeWeb";
        }
    }

}

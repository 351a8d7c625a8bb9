using IxviRio.UpdateBIM.Manage.Model;
using IxviRio.UpdateBIM.Manage.Model.Repositories;
using System;
using System.Collections.Generic;

namespace IxviRio.UpdateBIM.Core.Model.Groups
{
    /// <summary>
    /// Lookups of the groups (FamilyItem rows with IsGroup) stored for a manufacturer.
    /// </summary>
    public class GroupController
    {
        /// <summary>
        /// True when the manufacturer already has a group of this name with a stored document, the
        /// same test AltaNuevoGrupoTemporal makes before registering a name again.
        /// </summary>
        public static bool ExistsGroup(string nameGroup, string idManufacturer)
        {
            var existe = false;
            string consulta = "SELECT FamilyItem.Id FROM FamilyItem INNER JOIN FamilyItem_Document ON FamilyItem_Document.IdFamilyItem = FamilyItem.Id INNER JOIN Document ON Document.Id = FamilyItem_Document.IdDocument WHERE FamilyItem.Name = @Name AND FamilyItem.IdManufacturer = @IdManufacturer AND FamilyItem.IsGroup = @IsGroup AND Document.IdData IS NOT NULL";
            Dictionary<string, object> pars = new Dictionary<string, object>
            {
                { "@Name", nameGroup ?? "" },
                { "@IdManufacturer", idManufacturer ?? "" },
                { "@IsGroup", true }
            };

            try
            {
                using (var reader = AppCore.BdMelvilia.EjecutarConsulta(consulta, pars))
                {
                    existe = reader != null && reader.HasRows;
                }
            }
            catch (Exception ex)
            {
                Mensajes.MostrarError(ex);
            }
            return existe;
        }

        /// <summary>
        /// The stored file of the group item for this Revit version, with where it is kept
        /// locally: FamilyFolder\Fabricante\Directorio\FileName, Directorio being the path of its
        /// class in the manufacturer's tree. False, and null, when the item is not found.
        /// </summary>
        public static bool GetGroupById(out ObjectGroupBIM objectGroup, Guid idItem)
        {
            objectGroup = null;
            if (!cManageFamilyItem.SelectById(out ManageFamilyItem item, idItem) || item.IdItem == Guid.Empty)
            {
                return false;
            }

            cManageManufacturer.SelectNameById(out string fabricante, item.IdManufacturer);

            List<string> clases = new List<string>();
            if (cManageFamilyClass.Select(out List<ManageFamilyClass> lstClases, item.IdManufacturer, true))
            {
                // From the item's class up to the root, whose parent is Guid.Empty.
                ManageFamilyClass clase = lstClases.Find(c => c.Id == item.IdClase);
                while (clase != null)
                {
                    clases.Insert(0, clase.Name);
                    clase = clase.IdSubNivel == Guid.Empty ? null : lstClases.Find(c => c.Id == clase.IdSubNivel);
                }
            }

            objectGroup = new ObjectGroupBIM
            {
                Fabricante = fabricante,
                Directorio = string.Join("\\", clases),
                FileName = item.DocumentName,
                MD5 = item.MD5,
                IdData = item.IdData,
                IdManufacturer = item.IdManufacturer,
                idItem = item.IdItem
            };
            return true;
        }
    }
}

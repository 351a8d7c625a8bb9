/*
 * Compares the Revit model groups of the active document with a database catalogue of group files,
 * and loads, tags and places updated versions of them. GroupList gathers the named group instances
 * with their member elements, and AnalizarGrupos turns that list into per-group tallies of member
 * types. The tallies are flagged from a version value read off each member's type and from SQL
 * lookups. On the update side, ActualizarGrupoYaInsertado makes sure the group file on disk
 * matches the catalogue, stores the version string in Variables and posts Revit's Load as Group
 * command. PonerGroupVersion must run after that load: it writes Variables.GroupVersionFile into a
 * shared parameter on the group type through insertGroupVersion, places a new instance with
 * ColocarGrupo and deletes the old instance. AltaNuevoGrupoTemporal, ActualizaNuevoGrupoTemporal
 * and EditGroup register placeholder group items and replace them with real files chosen by the
 * user.
 */
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Core.Model;
using IxviRio.UpdateBIM.Core.Model.Groups;
using IxviRio.UpdateBIM.Manage.Model;
using IxviRio.UpdateBIM.Manage.Model.Repositories;
using Autodesk.Revit.Creation;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using Document = Autodesk.Revit.DB.Document;
using Group = Autodesk.Revit.DB.Group;
using Parameter = Autodesk.Revit.DB.Parameter;
using View = Autodesk.Revit.DB.View;
using ViewType = Autodesk.Revit.DB.ViewType;


namespace IxviRio.UpdateBIM.Revit.Groups
{
    /// <summary>
    /// Only static helpers: nothing is kept per instance, and the state shared between steps lives
    /// in the static App and Variables members.
    /// </summary>
    public class GroupManagement
    {

        /// <summary>
        /// Returns one GroupClass per distinct instance name, holding the member elements of the
        /// first instance with that name that has a non-empty name and at least one resolvable
        /// member. Every group type of App.Document is scanned, then each placed instance of that
        /// type. An instance that fails the name or member test is not added, so a later instance
        /// with the same name still gets its chance. Two types that place instances with the same
        /// name yield only the first one met.
        /// </summary>
        public static List<GroupClass> GroupList() {
            List<GroupType> groupsTypes  =  new FilteredElementCollector(App.Document).OfClass(typeof(GroupType)).Cast<GroupType>().ToList();
            List<GroupClass> groups = new List<GroupClass>();
            foreach (GroupType group in groupsTypes) {
                // GroupType.Groups holds the placed instances of this type, so an unplaced type
                // adds nothing.
                foreach (Group item in group.Groups) {
                    var ids = item.GetMemberIds();
                    List<Element> fi = new List<Element>();
                    
                    string nameGroup = item.Name;
                    // The match is ordinal and case-sensitive, and it scans the whole result list
                    // for each instance.
                    if (groups.Where(x => x.Name.Equals(nameGroup)).Count() == 0)
                    {
                        
                        foreach (var element in ids)
                        {
                            // Ids are resolved against the type's own document; ids that resolve
                            // to null are skipped rather than added as null entries.
                            var temp = group.Document.GetElement(element);
                            if (temp != null)
                            { 
                                fi.Add(temp);
                            }
                            
                        }

                        // Groups with an empty name or with no resolved members are left out of
                        // the result.
                        if (!String.IsNullOrEmpty(nameGroup) && fi.Count>0)
                        {
                            GroupClass groupclass = new GroupClass() { Name = nameGroup, elements = fi };
                            groups.Add(groupclass);
                        }
                    }
                }
            }

            return groups;

        }


        /// <summary>
        /// Builds one InfoGroups per input group, in input order, even when none of its members
        /// qualify. Each member is processed as follows. Its version value is read from its type
        /// and split into manufacturer id, item id and MD5. Two queries then set the flags:
        /// hayQueActualizar and existeEnUpdateBIM. The manufacturer name is then looked up. Members
        /// are merged by type, manufacturer and family name, and Count holds how many members share
        /// that key.
        /// </summary>
        public static List<InfoGroups> AnalizarGrupos(List<GroupClass> groups, string IdManufacturer)
        {
            List<InfoGroups> list = new List<InfoGroups>();


            // Cache from the manufacturer Guid string to its name, shared by all groups in one
            // call, so each manufacturer found by name is queried once. An id whose lookup finds
            // no single non-empty name is never cached and is queried again each time it appears.
            Dictionary<string, string> dicManufacturers = new Dictionary<string, string>();
            // These are declared outside the loops and reset for each member, so a member without
            // a version value has empty ids and MD5.
            Guid IdManufacturerxFile = Guid.Empty;
            Guid IdItem = Guid.Empty;
            string md5 = string.Empty;
            string FamilyName = string.Empty;
            string versionFile = string.Empty;
            string query;
            foreach (GroupClass group in groups)
            {
                var pp = group.Name;
                List<Element> elements = new List<Element>();
                var infoGroup = new InfoGroups();
                infoGroup.NameGroup = pp;
                infoGroup.ObjectsGroup = new List<ObjectGroup>();
                foreach (var element in group.elements)
                {

                    // Skips members that were deleted or otherwise invalidated after GroupList
                    // collected them.
                    if (element.IsValidObject) {

                        var infoObjectGroup = new ObjectGroup();
                        IdManufacturerxFile = Guid.Empty;
                        IdItem = Guid.Empty;
                        md5 = string.Empty;
                        // Family instances read the version value from their Symbol. All other
                        // elements take their type from GetTypeId in the else branch, where
                        // elements without a type end up with no version value.
                        if (element is FamilyInstance tempElement && tempElement.IsValidObject) {
                            versionFile = ParametroCompartido.ObtenerValorComoString(tempElement.Symbol, NombreParametroCompartido.IxviRioVersionFile.ToString());

                            if (!String.IsNullOrEmpty(versionFile)) {
                                // Fills the manufacturer id, item id and MD5 out variables from
                                // the version string, overwriting the values reset above.
                                AppCore.GetVersionData(versionFile, out IdManufacturerxFile, out IdItem, out md5);
                                // Set to true first, then cleared below when the type lookup finds
                                // no row or returns nothing.
                                infoObjectGroup.existeEnUpdateBIM = true;
                                // A row means the catalogue already holds a document with this
                                // exact MD5 for this manufacturer and family name. In that case
                                // the member is current, and hayQueActualizar is cleared below.
                                query = "SELECT FamilyItem.Id FROM FamilyItem INNER JOIN Manufacturer ON FamilyItem.IdManufacturer = Manufacturer.Id INNER JOIN FamilyItem_Document ON FamilyItem.Id = FamilyItem_Document.IdFamilyItem INNER JOIN Document ON FamilyItem_Document.IdDocument = Document.Id WHERE Manufacturer.Id = @IdManufacturer AND Document.MD5 = @MD5 AND FamilyItem.Name = @FamilyName";
                                var dicVersion = new Dictionary<string, object>
                                {
                                    { "@IdManufacturer", IdManufacturerxFile },
                                    { "@MD5", (object)md5 ?? string.Empty },
                                    { "@FamilyName", (object)tempElement.Symbol.FamilyName ?? string.Empty }
                                };
                                // Defaults to needing an update: if the query returns no rows,
                                // returns null or throws, the flag stays true.
                                infoObjectGroup.hayQueActualizar = true;
                                try
                                {
                                    using (var reader = AppCore.BdMelvilia.EjecutarConsulta(query, dicVersion, false))
                                    {
                                        if (reader != null && reader.HasRows)
                                        {
                                            infoObjectGroup.hayQueActualizar = false;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {

                                }
                                // Finds the catalogue type row for this item id, type name and
                                // family name. When several rows match, the loop keeps the Id of
                                // the last row read. When none match, the member is marked as
                                // absent from the catalogue.
                                query = "SELECT Tipos.Id FROM Tipos INNER JOIN FamilyItem_Tipos ON Tipos.Id = FamilyItem_Tipos.IdTipos INNER JOIN FamilyItem ON FamilyItem_Tipos.IdFamilyItem = FamilyItem.Id WHERE FamilyItem.Id = @idItem AND Tipos.Name = @Name AND FamilyItem.Name = @Familyname";
                                var dic = new Dictionary<string, object>
                                {
                                    { "@Name" , tempElement.Symbol.Name },
                                    { "@IdItem" , IdItem },
                                    { "@Familyname", tempElement.Symbol.FamilyName}
                                };
                                try
                                {
                                    using (var reader = AppCore.BdMelvilia.EjecutarConsulta(query, dic, false))
                                {
                                        if (reader != null && reader.HasRows)
                                        {
                                            while (reader.Read()) {
                                                infoObjectGroup.IdTipos = (Guid)reader["Id"];
                                            }
                                        }
                                        else {
                                            infoObjectGroup.existeEnUpdateBIM = false;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    
                                }
                                   
                            }
                            else
                            {
                                // With no version value, the ids and MD5 keep the empty values set
                                // at the start of this member, and no database query is made.
                                infoObjectGroup.existeEnUpdateBIM = false;
                            }

                            string FamilyGroupName = tempElement.Symbol.FamilyName;
                            string Name = tempElement.Symbol.Name;
                            
                            //buscar nombre fabricante a partir del idmanufacturer

                            
                            infoObjectGroup.TypeName = Name;
                            infoObjectGroup.FamilyName = FamilyGroupName;
                            infoObjectGroup.MD5 = md5;
                            infoObjectGroup.IdItem = IdItem;
                            infoObjectGroup.IdManufacturer = IdManufacturerxFile;
                            // Members without a version value all carry Guid.Empty, so they share
                            // one cache key. Their name lookup runs at most until it succeeds.
                            if (!dicManufacturers.ContainsKey(IdManufacturerxFile.ToString()))
                            {
                                string queryManufacturer = "SELECT Name from Manufacturer where Id = '"+ IdManufacturerxFile.ToString() + "'";
                                DataTable getManufacturer;
                                getManufacturer = new DataTable();
                                getManufacturer = Conexiones.ConsultaSql(queryManufacturer);
                                // Only a result of exactly one row with a non-empty first column
                                // is cached. Zero rows, several rows or a null table leave the
                                // cache unchanged.
                                if (getManufacturer != null && getManufacturer.Rows.Count == 1 && !String.IsNullOrEmpty(getManufacturer.Rows[0].ItemArray[0].ToString())) {
                                    dicManufacturers.Add(IdManufacturerxFile.ToString(), getManufacturer.Rows[0].ItemArray[0].ToString());
                                }
                            }
                            string ManufacturerName = string.Empty;
                            // When the id is not cached, TryGetValue sets ManufacturerName to
                            // null. The member is then dropped by the tally below, which needs a
                            // non-empty manufacturer name.
                            dicManufacturers.TryGetValue(IdManufacturerxFile.ToString(), out ManufacturerName);
                            infoObjectGroup.ManufacturerName = ManufacturerName;
                        }
                        else
                        {
                            // Reset here because the variable is shared across members. Without
                            // it, an element that has no type could reuse the previous member's
                            // version value.
                            versionFile = string.Empty;
                            // GetElement returns null for an invalid type id, and the as cast
                            // gives null for a non-type element. In both cases the version value
                            // stays empty.
                            var elementTypes = App.Document.GetElement(element.GetTypeId()) as ElementType;
                            if (elementTypes != null)
                            {
                                versionFile = ParametroCompartido.ObtenerValorComoString(elementTypes, NombreParametroCompartido.IxviRioVersionFile.ToString());
                            }

                            // A non-empty versionFile here implies elementTypes is not null,
                            // because versionFile is only filled inside the null check above. The
                            // queries below rely on that.
                            if (!String.IsNullOrEmpty(versionFile))
                            {
                                AppCore.GetVersionData(versionFile, out IdManufacturerxFile, out IdItem, out md5);
                                infoObjectGroup.existeEnUpdateBIM = true;
                                // Same currency check as for family instances, but matched only on
                                // manufacturer and MD5, without the family name.
                                query = "SELECT FamilyItem.Id FROM FamilyItem INNER JOIN Manufacturer ON FamilyItem.IdManufacturer = Manufacturer.Id INNER JOIN FamilyItem_Document ON FamilyItem.Id = FamilyItem_Document.IdFamilyItem INNER JOIN Document ON FamilyItem_Document.IdDocument = Document.Id WHERE Manufacturer.Id = @IdManufacturer AND Document.MD5 = @MD5";
                                var dicVersion = new Dictionary<string, object>
                                {
                                    { "@IdManufacturer", IdManufacturerxFile },
                                    { "@MD5", (object)md5 ?? string.Empty }
                                };
                                infoObjectGroup.hayQueActualizar = true;
                                try
                                {
                                    using (var reader = AppCore.BdMelvilia.EjecutarConsulta(query, dicVersion, false))
                                    {
                                        if (reader != null && reader.HasRows)
                                        {
                                            infoObjectGroup.hayQueActualizar = false;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {

                                }
                                // Type lookup by item id and type name only. The last matching row
                                // wins, and no row marks the member as absent from the catalogue.
                                query = "SELECT Tipos.Id FROM Tipos INNER JOIN FamilyItem_Tipos ON Tipos.Id = FamilyItem_Tipos.IdTipos INNER JOIN FamilyItem ON FamilyItem_Tipos.IdFamilyItem = FamilyItem.Id WHERE FamilyItem.Id = @idItem AND Tipos.Name = @Name";
                                var dic = new Dictionary<string, object>
                                {
                                    { "@Name" , elementTypes.Name },
                                    { "@IdItem" , IdItem }
                                };
                                try
                                {
                                    using (var reader = AppCore.BdMelvilia.EjecutarConsulta(query, dic, false))
                                    {
                                        if (reader != null && reader.HasRows)
                                        {
                                            while (reader.Read())
                                            {
                                                infoObjectGroup.IdTipos = (Guid)reader["Id"];
                                            }
                                        }
                                        else
                                        {
                                            infoObjectGroup.existeEnUpdateBIM = false;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                 
                                }
                            }
                            else
                            {
                                infoObjectGroup.existeEnUpdateBIM = false;
                            }


                            // Without a type element, TypeName and ManufacturerName stay unset.
                            // The tally below then skips this member.
                            if (elementTypes != null)
                            {
                                string FamilyGroupName = elementTypes.FamilyName;
                                string Name = elementTypes.Name;
                                //buscar nombre fabricante a partir del idmanufacturer
                                infoObjectGroup.TypeName = Name;
                                infoObjectGroup.FamilyName = FamilyGroupName;
                                infoObjectGroup.MD5 = md5;
                                infoObjectGroup.IdItem = IdItem;
                                infoObjectGroup.IdManufacturer = IdManufacturerxFile;

                                if (!dicManufacturers.ContainsKey(IdManufacturerxFile.ToString()))
                                {
                                    string queryManufacturer = "SELECT Name from Manufacturer where Id = '" + IdManufacturerxFile.ToString() + "'";
                                    DataTable getManufacturer;
                                    getManufacturer = new DataTable();
                                    getManufacturer = Conexiones.ConsultaSql(queryManufacturer);
                                    if (getManufacturer != null && getManufacturer.Rows.Count == 1 && !String.IsNullOrEmpty(getManufacturer.Rows[0].ItemArray[0].ToString()))
                                    {
                                        dicManufacturers.Add(IdManufacturerxFile.ToString(), getManufacturer.Rows[0].ItemArray[0].ToString());
                                    }
                                }
                                string ManufacturerName = string.Empty;
                                dicManufacturers.TryGetValue(IdManufacturerxFile.ToString(), out ManufacturerName);
                                infoObjectGroup.ManufacturerName = ManufacturerName;
                            }
                        }
                        // The tally key is (TypeName, ManufacturerName, FamilyName). The first
                        // member with a key is stored with Count 1, provided its manufacturer and
                        // type names are non-empty. Later members with the same key only raise
                        // that stored entry's Count, and their own flags are discarded. Example:
                        // three instances of one type from one manufacturer give a single entry
                        // with Count 3, carrying the first instance's flags.
                        if (infoGroup.ObjectsGroup.Where(x => x.TypeName == infoObjectGroup.TypeName && x.ManufacturerName == infoObjectGroup.ManufacturerName && x.FamilyName == infoObjectGroup.FamilyName).Count() == 0)
                        {
                            if (!String.IsNullOrEmpty(infoObjectGroup.ManufacturerName) && !String.IsNullOrEmpty(infoObjectGroup.TypeName)) {
                                infoObjectGroup.Count = 1;
                                infoGroup.ObjectsGroup.Add(infoObjectGroup);
                            }
                        }
                        else if(!String.IsNullOrEmpty(infoObjectGroup.ManufacturerName) && !String.IsNullOrEmpty(infoObjectGroup.TypeName))
                        {
                            // The local variable now points at the stored entry, so the increment
                            // applies to it. Removing and re-adding moves that entry to the end of
                            // the list.
                            infoObjectGroup = infoGroup.ObjectsGroup.Where(x => x.TypeName == infoObjectGroup.TypeName && x.ManufacturerName == infoObjectGroup.ManufacturerName && x.FamilyName == infoObjectGroup.FamilyName).FirstOrDefault();
                            infoGroup.ObjectsGroup.Remove(infoObjectGroup);
                            infoObjectGroup.Count = infoObjectGroup.Count + 1;
                            infoGroup.ObjectsGroup.Add(infoObjectGroup);
                        }

                        
                    }
                }
                // Added even when no member qualified, so every input group has a matching
                // InfoGroups.
                list.Add(infoGroup);

            }
            return list;
        }

        /// <summary>
        /// Returns true only when both ids are non-empty, the catalogue has at least one document
        /// for idItem, and the first returned row's MD5 differs from md5. Example: stored "abc" and
        /// local "abd" give true. No rows, or either id empty, give false.
        /// </summary>
        internal static bool ComprobarGrupo(string version, Guid IdFabricante, Guid idItem, string md5)
        {
            DataTable dt;

            bool hayQueActualizar = false;
            if (IdFabricante != System.Guid.Empty && idItem != System.Guid.Empty) {
                string query;
                query = "SELECT MD5 from Document INNER JOIN FamilyItem_Document ON Document.Id = FamilyItem_Document.IdDocument where IdFamilyItem = '" + idItem.ToString() + "'";
                dt = new DataTable();
                dt = Conexiones.ConsultaSql(query);
                if (dt != null && dt.Rows.Count > 0)
                {
                    // Only the first row is compared, and the comparison is ordinal and
                    // case-sensitive, so hashes that differ only in letter case count as
                    // different.
                    if (dt.Rows[0].ItemArray[0].ToString() != md5)
                    {
                        hayQueActualizar = true;
                    }
                }
            }


            return hayQueActualizar;
        }

        /// <summary>
        /// Prepares and starts the Load as Group command for catalogue item idItem. First it makes
        /// sure the file at FamilyFolder\Fabricante\Directorio\FileName matches the catalogue MD5,
        /// writing the stored DocumentData bytes there when the file is missing or differs. Then it
        /// stores the version string and the element in Variables for the steps that run after
        /// loading. Returns true once the command is posted. Returns false when the command id
        /// cannot be found or the group record is not returned.
        /// </summary>
        internal static bool ActualizarGrupoYaInsertado(Guid idItem, Element element)
        {
            bool isOK = false;
            // The command is posted rather than run, so Revit executes it only after the current
            // external command returns. Any work that depends on the loaded group therefore has to
            // happen later.
            RevitCommandId postableCommandC = RevitCommandId.LookupPostableCommandId(PostableCommand.LoadAsGroup);

            if (postableCommandC != null)
            {
                try
                {
                    ObjectGroupBIM ObjectGroup;
                    if (GroupController.GetGroupById(out ObjectGroup, idItem) && ObjectGroup != null)
                    {
                        string RutaFamilias = Conexiones.FamilyFolder;
                        string FilePathOK = RutaFamilias + "\\" + ObjectGroup.Fabricante + "\\" + ObjectGroup.Directorio + "\\" + ObjectGroup.FileName;
                        if (File.Exists(FilePathOK))
                        {
                            // A local file whose hash matches the catalogue is kept as it is; only
                            // a mismatch triggers the download.
                            if (AppCore.CalculateMD5(FilePathOK) != ObjectGroup.MD5)
                            {
                                string sqlGetBinary = "SELECT Data FROM DocumentData WHERE Id = '" + ObjectGroup.IdData.ToString() + "'";
                                byte[] binaryData = null;
                                using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(sqlGetBinary))
                                {
                                    // If no DocumentData row exists, binaryData stays null and
                                    // File.WriteAllBytes throws. The catch below passes that
                                    // exception on to the caller.
                                    if (reader.Read())
                                    {
                                        binaryData = (byte[])reader["Data"];
                                    }
                                }

                                // The directory check is a no-op here because the file already
                                // exists, so its folder does too.
                                var directoryPath = Path.GetDirectoryName(FilePathOK);
                                if (!Directory.Exists(directoryPath))
                                {
                                    Directory.CreateDirectory(directoryPath);
                                }
                                // The existing file is removed before the new bytes are written.
                                File.Delete(FilePathOK);
                                File.WriteAllBytes(FilePathOK, binaryData);
                            }

                        }
                        else
                        {
                            string sqlGetBinary = "SELECT Data FROM DocumentData WHERE Id = '" + ObjectGroup.IdData.ToString() + "'";
                            byte[] binaryData = null;
                            using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(sqlGetBinary))
                            {
                                if (reader.Read())
                                {
                                    binaryData = (byte[])reader["Data"];
                                }
                            }

                            // Creates the manufacturer and directory folders on first download, so
                            // the write below has a place to go.
                            var directoryPath = Path.GetDirectoryName(FilePathOK);
                            if (!Directory.Exists(directoryPath))
                            {
                                Directory.CreateDirectory(directoryPath);
                            }
                            File.WriteAllBytes(FilePathOK, binaryData);
                        }
                        

                        // The format is manufacturer id, item id and MD5 joined by underscores.
                        // ColocarGrupo later splits this string on '_' and parses index 1 as the
                        // item Guid. Example: "m_i_h" yields "i". Guid.ToString uses hyphens, not
                        // underscores, so the ids do not add extra pieces.
                        Variables.GroupVersionFile = ObjectGroup.IdManufacturer.ToString() + "_" + ObjectGroup.idItem.ToString() + "_" + ObjectGroup.MD5;
                        // These static values carry the pending update from this call to the code
                        // that runs once the posted command has loaded the group.
                        Variables.IsUpdateGroup = true;
                        Variables.IsUpdatedGroup = true;
                        Variables.IdGroupElement = element;

                        UIApplication uiapp = new UIApplication(App.Document.Application);
                        uiapp.PostCommand(postableCommandC);
                        // The file path is on the clipboard when the posted command's file dialog
                        // opens.
                        System.Windows.Clipboard.SetText(FilePathOK);
                        isOK = true;
                    }

                }
                catch (System.Exception ex)
                {
                    // The exception is passed on unchanged, so callers see both download failures
                    // and Revit API errors.
                    throw;
                }
            }

            return isOK;
        }

        /// <summary>
        /// Returns a list holding at most one item, which is left empty when no usable file
        /// results. The catalogue file is first replaced through ActualizaNuevoGrupoTemporal when
        /// one of two things holds. Either the item still carries the placeholder MD5 written by
        /// AltaNuevoGrupoTemporal, or no document exists for the running Revit version; in both
        /// cases the user then picks a file. Otherwise, if the file at DocumentRuta has a different
        /// hash, that file is sent instead. The resulting file is then opened in the background,
        /// and its group objects and the Revit version are copied onto the item.
        /// </summary>
        internal static List<ManageFamilyItem> EditGroup(UIApplication uiapp, ManageFamilyItem manageFamilyItem)
        {
            List<ManageFamilyItem> manageFamilyItems = new List<ManageFamilyItem>();
            Autodesk.Revit.DB.OpenOptions openOptions = new Autodesk.Revit.DB.OpenOptions();
            Document doc = null;

            // ExistsDocumentVersion is only called when the MD5 is not the placeholder. Its return
            // value must be true (the check ran) and existsDocumentVersion false (no document for
            // this version) to trigger a replacement.
            if (manageFamilyItem.MD5 == "ARCHIVOPLANTILLA" || (IxviRio.UpdateBIM.Core.Model.DocumentVersions.DocumentVersionsController.ExistsDocumentVersion(out bool existsDocumentVersion, manageFamilyItem.IdItem, App.Application.VersionNumber) && !existsDocumentVersion))
            {
                manageFamilyItem = ActualizaNuevoGrupoTemporal(manageFamilyItem, uiapp, "");
            }
            else if (AppCore.CalculateMD5(manageFamilyItem.DocumentRuta) != manageFamilyItem.MD5)
            {
                manageFamilyItem = ActualizaNuevoGrupoTemporal(manageFamilyItem, uiapp, manageFamilyItem.DocumentRuta);
            }

            // ActualizaNuevoGrupoTemporal returns null in three cases: the user cancels the
            // dialog, the file matches the catalogue, or the upload fails. In each case nothing is
            // opened and the list is empty.
            if (manageFamilyItem == null)
            {
                return manageFamilyItems;
            }

            ModelPath path = ModelPathUtils.ConvertUserVisiblePathToModelPath(manageFamilyItem.DocumentRuta);
            openOptions.DetachFromCentralOption = DetachFromCentralOption.DetachAndDiscardWorksets;
            // Versions 2022 to 2025 open the file by its path string with default options. Any
            // other version number opens it through a ModelPath with DetachAndDiscardWorksets.
            if (uiapp.Application.VersionNumber == "2022" || uiapp.Application.VersionNumber == "2023" || uiapp.Application.VersionNumber == "2024" || uiapp.Application.VersionNumber == "2025")
            {
                doc = uiapp.Application.OpenDocumentFile(manageFamilyItem.DocumentRuta);
            }
            else
            {
                doc = uiapp.Application.OpenDocumentFile(path, openOptions);
            }

            if (doc != null && doc.IsValidObject) {
                var groupObjects = FamilyInteractions.GetRVTObjetosGrupo(doc);
                if (groupObjects!= null && groupObjects.Count > 0)
                {
                    // GroupObjects keeps its previous value when the opened document yields no
                    // group objects.
                    manageFamilyItem.GroupObjects = groupObjects;
                }
                manageFamilyItem.VersionRevit = App.Application.VersionNumber;
                // Closed without saving, so reading the group objects leaves the file on disk
                // unchanged.
                doc.Close(false);
            }

            // Added even when the document could not be opened, in which case GroupObjects and
            // VersionRevit are left unchanged.
            manageFamilyItems.Add(manageFamilyItem);
            
            return manageFamilyItems;

        }

        /// <summary>
        /// Binds the IxviRioGroupFile shared parameter to the model group category as a type
        /// parameter under PG_CONSTRUCTION. The definition comes from the Version group of the
        /// shared parameter file created by FicheroParametros. After the binding transaction
        /// commits, groupVersionFile is written into elem's parameter. PonerGroupVersion passes a
        /// GroupType as elem, so the value lands on the group type.
        /// </summary>
        internal static void insertGroupVersion(Element elem, string groupVersionFile, Document doc)
        {
            UIApplication uiapp = new UIApplication(doc.Application);
            using (Transaction transaction = new Transaction(doc, "Create Shared Parameter"))
            {

                transaction.Start();
                Autodesk.Revit.ApplicationServices.Application app = doc.Application;
                Autodesk.Revit.Creation.Application creApp = app.Create;
                string sharedParameterGroupName = NombreParametroCompartido.IxviRioGroupFile.ToString();
                string groupName = NombreGrupoParametroCompartido.Version.ToString();
                Category category;


                // The category is taken from an existing model group instance, so the active
                // document must already contain at least one group for a category to be found.
                category = GetCategory(doc, BuiltInCategory.OST_IOSModelGroups);

                CategorySet categories = creApp.NewCategorySet();
                categories.Insert(category);
                FicheroParametros parameterFile = new FicheroParametros();

                // Binding is only tried when parameterFile.Crear() returns true; otherwise the
                // transaction commits with no change.
                if (parameterFile.Crear())
                {
                    try
                    {
                        if (parameterFile.Ruta != app.SharedParametersFilename)
                        {
                            var x = app.SharedParametersFilename;
                        }
                        // The application's shared parameter file is switched to
                        // parameterFile.Ruta and stays that way after this method returns.
                        app.SharedParametersFilename = parameterFile.Ruta;
                        DefinitionFile definitionFile = app.OpenSharedParameterFile();
                        DefinitionGroup definitionGroup = null;
                        Definition parameterDefinition = null;

                        if (definitionFile != null)
                        {
                            // get_Item returns null for a missing group or definition, and the
                            // binding is then skipped without error.
                            definitionGroup = definitionFile.Groups.get_Item(groupName);
                            if (definitionGroup != null)
                            {
                                parameterDefinition = definitionGroup.Definitions.get_Item(sharedParameterGroupName);
                            }
                        }

                        bool AllowsBinding = category.AllowsBoundParameters;

                        if (definitionFile != null && definitionGroup != null && parameterDefinition != null)
                        {
                            try
                            {
                                TypeBinding binding = app.Create.NewTypeBinding(categories);
                                // Insert returns false when the definition is already bound.
                                // ReInsert then replaces the existing binding with this type
                                // binding on the model group category.
                                if (!doc.ParameterBindings.Insert(parameterDefinition, binding, BuiltInParameterGroup.PG_CONSTRUCTION))
                                {
                                    doc.ParameterBindings.ReInsert(parameterDefinition, binding, BuiltInParameterGroup.PG_CONSTRUCTION);
                                }
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
                // Commits whether or not the binding succeeded, because failures inside the try
                // blocks are swallowed.
                transaction.Commit();
            }
            // Runs after the commit, so the parameter is already bound when its value is set.
            ParametroCompartido.EstablecerValor(elem, NombreParametroCompartido.IxviRioGroupFile.ToString(), groupVersionFile, uiapp, uiapp.ActiveUIDocument);
        }

        /// <summary>
        /// Returns the category of the first model group instance found in doc, or null when the
        /// document has no model group instance.
        /// </summary>
        private static Category GetCategory(Document doc, Autodesk.Revit.DB.BuiltInCategory oST_IOSModelGroups)
        {
            Category cat = null;

            if (BuiltInCategory.OST_IOSModelGroups.Equals(BuiltInCategory.OST_IOSModelGroups))
            {
                //get from a group cat
                IList<Element> elements = GetElementsOfType(doc, typeof(Group), BuiltInCategory.OST_IOSModelGroups).ToElements();
                if (elements.Count == 0)
                {
                    return cat;
                }
                cat = elements[0].Category;
            }
            else
            {
                try
                {
                    cat = doc.Settings.Categories.get_Item(BuiltInCategory.OST_IOSModelGroups);
                }
                catch (Exception ex)
                {
                    return cat;
                }

            }

            return cat;
        }
        /// <summary>
        /// OfCategory and OfClass combine as an AND filter. The collector is returned without being
        /// run, so each ToElements or enumeration runs the query anew.
        /// </summary>
        public static FilteredElementCollector GetElementsOfType(Document doc, System.Type type, BuiltInCategory bic)
        {
            FilteredElementCollector collector
                = new FilteredElementCollector(doc);

            collector.OfCategory(bic);
            collector.OfClass(type);

            return collector;
        }

        /// <summary>
        /// Produces an updated item from a user-chosen or given .rvt file. With an empty filepath,
        /// a file dialog asks for one. When the file's hash differs from manageFamilyItem.MD5, the
        /// file is uploaded with InsertDocumentGroup, then opened to copy its group objects onto
        /// the result. Returns null when no file is chosen, when the hashes match (an info message
        /// is shown) or when the upload returns null. DocumentRuta on the passed item is
        /// overwritten with the chosen path even in those cases.
        /// </summary>
        private static ManageFamilyItem ActualizaNuevoGrupoTemporal(ManageFamilyItem manageFamilyItem, UIApplication uiapp, string filepath)
        {
            Document doc = uiapp.ActiveUIDocument.Document;
            Document document = null;
            ManageFamilyItem resultUpdate = null;
            string RevitYear = String.Empty;
            string currEmail = AppCore.getUser();

            if (string.IsNullOrEmpty(currEmail)) {
                currEmail = IxviRio.UpdateBIM.Core.AppCore.getUser();
            }
            
            ManageUsers cUsers = new ManageUsers();
            string query = "SELECT u.Id, u.Usuario, u.Email, u.Nombre, u.IdWordpress, u.IsAdmin, u.NumberManufacturerPermited, u.IsAuthorized FROM Users u";
            query += " WHERE u.Email = @Email";
            var dicUser = new Dictionary<string, object>
            {
                { "@Email", (object)currEmail ?? string.Empty }
            };

            string userId;
            try
            {
                // A query failure is shown to the user, and execution continues with the file
                // selection.
                using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(query, dicUser, false))
                {
                    if (reader != null && reader.Read())
                    {
                        userId = IxviRio.UpdateBIM.Core.Model.Repositories.cManageUsers.NewUser(reader).Id.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                Mensajes.MostrarError(ex);
            }

            if (String.IsNullOrEmpty(filepath))
            {
                OpenFileDialog od = new OpenFileDialog();
                od.Filter = "Revit project files (*.rvt)|*.rvt";
                // The dialog opens in the last folder stored in the registry, falling back to the
                // family folder when no value is stored.
                string lastfilepath = AppCore.GetValorRegistroString(@"SOFTWARE\IXVIRIO\UpdateBIM", "ultimaRutaArchivo");

                // Created first so the family folder exists when it is used as the dialog's
                // initial directory.
                if (!Directory.Exists(Conexiones.FamilyFolder.ToString()))
                {
                    Directory.CreateDirectory(Conexiones.FamilyFolder.ToString());
                }


                if (!String.IsNullOrEmpty(Conexiones.FamilyFolder.ToString()))
                {
                    od.InitialDirectory = String.IsNullOrEmpty(lastfilepath) ? Conexiones.FamilyFolder.ToString() : lastfilepath; ;
                    od.Multiselect = false;
                    if (od.ShowDialog() == DialogResult.OK)
                    {
                        lastfilepath = Path.GetDirectoryName(od.FileName);
                        // The chosen folder is saved before the file count is checked, so the next
                        // dialog opens there.
                        AppCore.SetValorRegistroString(@"SOFTWARE\IXVIRIO\UpdateBIM", "ultimaRutaArchivo", lastfilepath);
                        // Multiselect is off, so a confirmed dialog always returns exactly one
                        // file name.
                        if (od.FileNames.Length == 1)
                        {
                            filepath = od.FileName.ToString();
                        }
                    }
                }
            }

            if (String.IsNullOrEmpty(filepath) == false) {
                manageFamilyItem.DocumentRuta = filepath;
                // Hashes the chosen file and compares it with the catalogue MD5. Only a different
                // hash leads to an upload.
                if (AppCore.CalculateMD5(manageFamilyItem.DocumentRuta) != manageFamilyItem.MD5) {

                    // Sends the file to the catalogue. A null result skips reading the file and
                    // makes the method return null.
                    resultUpdate = cManageFamilyItem.InsertDocumentGroup(manageFamilyItem, false);
                    if (resultUpdate != null) {
                        Autodesk.Revit.DB.OpenOptions openOptions = new Autodesk.Revit.DB.OpenOptions();
                        ModelPath path = ModelPathUtils.ConvertUserVisiblePathToModelPath(filepath);
                        openOptions.DetachFromCentralOption = DetachFromCentralOption.DetachAndDiscardWorksets;
                        // Same version switch as in EditGroup: 2022 to 2025 open by path string,
                        // other versions through a ModelPath with detach options.
                        if (uiapp.Application.VersionNumber == "2022" || uiapp.Application.VersionNumber == "2023" || uiapp.Application.VersionNumber == "2024" || uiapp.Application.VersionNumber == "2025")
                        {
                            document = uiapp.Application.OpenDocumentFile(filepath);
                        }
                        else
                        {
                            document = uiapp.Application.OpenDocumentFile(path, openOptions);
                        }

                        if (document != null && document.IsValidObject)
                        {
                            var groupObjects = FamilyInteractions.GetRVTObjetosGrupo(document);
                            if (groupObjects != null && groupObjects.Count > 0)
                            {
                                resultUpdate.GroupObjects = groupObjects;
                            }
                            // Closed without saving after its group objects have been copied.
                            document.Close(false);
                        }
                    }

                }
                else 
                {
                    Mensajes.MostrarInfo(Conversion.Idioma("El grupo seleccionado es identico al existente en UpdateBIM. \nNo es necesario actualizar."));
                }

            }

            return resultUpdate;
        }

        /// <summary>
        /// Registers a new group name for a manufacturer with a placeholder document, so a real
        /// file can be uploaded later; returns true only when the item-document link and its row
        /// for this Revit version are inserted.
        /// </summary>
        internal static bool AltaNuevoGrupoTemporal(string item, string idManufacturer, ManageFamilyClass manageFamilyClass)
        {
            
            bool isOk = false;
            Guid idFamilyItemVerMax = Guid.Empty;
            // Looks for an existing item with this name and manufacturer, reading only the first
            // matching row. A non-group item blocks the new name. A group item blocks it too
            // unless grupoBorrado finds no document with stored data for it, in which case that
            // item's Id is reused below.
            string query  = "SELECT Id, IsGroup from FamilyItem WHERE Name = @Name AND IdManufacturer = @IdManufacturer";
            var dic = new Dictionary<string, object>
                                {
                                    { "@Name" , item },
                                    { "@IdManufacturer" , idManufacturer }
                                };

            try
            {
                using (System.Data.SqlClient.SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(query, dic, false))
                {
                    if (reader != null && reader.HasRows && reader.Read())
                    {
                        idFamilyItemVerMax = (Guid)reader["Id"];

                        // The as cast turns a database NULL into a null bool, which is treated the
                        // same as false.
                        var isGroup = reader["IsGroup"] as bool?;
                        if (!isGroup.HasValue || isGroup == false) {
                            Mensajes.MostrarError(Conversion.Idioma("Ya existe una familia con ese nombre y no es un grupo."));    
                            return false;
                        }
                        else if(!grupoBorrado(item, idManufacturer))
                        {
                            Mensajes.MostrarError(Conversion.Idioma("Ya existe un Grupo con ese nombre."));
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Mensajes.MostrarError(ex);
            }

            // The placeholder file is stored in the database first; its data id is used for the
            // Document row written further down.
            Guid idData = GenerarArchivoFicticio();
            Guid idFamilyItem = Guid.Empty;
            Guid idDocument = Guid.Empty;
            string UsuarioAlta = String.Empty;
            
            string currEmail = AppCore.getUser();

            if (string.IsNullOrEmpty(currEmail))
            {
                currEmail = IxviRio.UpdateBIM.Core.AppCore.getUser();
            }

            ManageUsers cUsers = new ManageUsers();
            query = "SELECT u.Id, u.Usuario, u.Email, u.Nombre, u.IdWordpress, u.IsAdmin, u.NumberManufacturerPermited, u.IsAuthorized FROM Users u";
            query += " WHERE u.Email = @Email";
            var dicUser = new Dictionary<string, object>
            {
                { "@Email", (object)currEmail ?? string.Empty }
            };

            try
            {
                using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(query, dicUser, false))
                {
                    if (reader != null && reader.Read())
                    {
                        UsuarioAlta = IxviRio.UpdateBIM.Core.Model.Repositories.cManageUsers.NewUser(reader).Id.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                Mensajes.MostrarError(ex);
            }

            // Without a user id, nothing further is written and the method returns false.
            if (!String.IsNullOrEmpty(UsuarioAlta)) {
                
                    // A reused item is reset to not obsolete and not published. A new item is
                    // inserted as a group, and the OUTPUT clause returns its new Id through the
                    // reader.
                    if (idFamilyItemVerMax != Guid.Empty)
                    {
                        query = "UPDATE FamilyItem SET "
                                + "   Name = @Name "
                                + "   ,IdManufacturer = @IdManufacturer "
                                + "   ,Obsoleto = @Obsoleto "
                                + "   ,IsPublished = @IsPublished "
                                + "WHERE Id = '" + idFamilyItemVerMax + "'";
                    }
                    else
                    {
                        query = "INSERT INTO FamilyItem (Name, IdManufacturer, Obsoleto, IsPublished, IsMaterial, IsGroup) " +
                         "OUTPUT inserted.Id " +
                         "VALUES (@Name, @IdManufacturer, @Obsoleto, @IsPublished, @IsMaterial, @IsGroup)";
                    }

                    dic = new Dictionary<string, object>
                    {
                        { "@Name", item },
                        { "@IdManufacturer", idManufacturer },
                        { "@Obsoleto", false },
                        { "@IsPublished", false },
                        { "@IsMaterial", false },
                        { "@IsGroup", true }
                    };

                try
                {
                    using (System.Data.SqlClient.SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(query, dic, false))
                    {
                        if (reader != null)
                        {
                            // An UPDATE returns no rows, so a reused item keeps its known id
                            // instead of reading one.
                            if (idFamilyItemVerMax != Guid.Empty)
                            {
                                idFamilyItem = idFamilyItemVerMax;
                            }
                            else if (reader.Read())
                            {
                                idFamilyItem = (Guid)reader["Id"];
                            }
                            reader.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Mensajes.MostrarError(ex);
                }
                // When the item could not be written, or its id could not be read, the method
                // stops here and returns false.
                if (idFamilyItem != Guid.Empty)
                {


                    // Links the item to manageFamilyClass. Failures are shown but do not stop the
                    // document step.
                    query = "INSERT INTO FamilyClass_FamilyItem (IdFamilyClass, IdFamilyItem) " +
                    "VALUES (@IdFamilyClass, @IdFamilyItem)";

                    dic = new Dictionary<string, object>
                        {
                            { "@IdFamilyClass", manageFamilyClass.Id },
                            { "@IdFamilyItem", idFamilyItem }
                        };


                    try
                    {
                        using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(query, dic, false))
                        {

                            if (reader != null && reader.RecordsAffected > 0)
                            {
                                reader.Close();

                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Mensajes.MostrarError(ex);
                    }

                    var result = Guid.Empty;
                    // For a reused item that already has a document for the running Revit version,
                    // that document is reset to the placeholder MD5 and pointed at the new
                    // placeholder data. In every other case a new non-insertable Document row
                    // named item + ".RVT" is inserted, and its id is read from OUTPUT.
                    if (idFamilyItemVerMax != Guid.Empty && cManageFamilyItem.GetIdDocumentFromFamily(out result, idFamilyItemVerMax, App.Application.VersionNumber))
                    {
                        query = "UPDATE Document SET MD5 = 'ARCHIVOPLANTILLA', IdData = @IdData WHERE Id = @IdDocument";
                        dic = new Dictionary<string, object>
                        {
                            { "@IdData", idData },
                            { "@IdDocument", result }
                        };
                    }
                    else
                    {
                        query = "INSERT INTO Document (Name, MD5, IdData, VersionRevit, IsInsertable) " +
                    "OUTPUT inserted.Id " +
                    "VALUES (@Name, @MD5, @IdData, @VersionRevit, @IsInsertable)";

                        dic = new Dictionary<string, object>
                        {
                            { "@Name", item + ".RVT" },
                            { "@MD5", "ARCHIVOPLANTILLA" },
                            { "@IdData", idData },
                            { "@VersionRevit", App.Application.VersionNumber },
                            { "@IsInsertable", false }
                        };
                    }


                        

                        try
                        {
                            using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(query, dic, false))
                            {
                                if (reader != null)
                                {
                                // In the update case the reader has no rows, so the known document
                                // id is used.
                                if (result != Guid.Empty)
                                {
                                    idDocument = result;
                                }
                                else if (reader.Read())
                                    {
                                        idDocument = (Guid)reader["Id"];
                                    }
                                }
                                else
                                {
                                    Mensajes.MostrarError("Se ha producido un error y no se ha insertado el registro.");
                                    return false;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Mensajes.MostrarError(ex);
                        }

                    // The item-document link and its version row are only written for a newly
                    // inserted document; the update case skips both.
                    if (result == Guid.Empty && idDocument != Guid.Empty)
                    {
                        isOk = false;
                        query = "INSERT INTO FamilyItem_Document (IdFamilyItem, IdDocument, FechaAlta, UsuarioAlta) " +
                        "VALUES (@IdFamilyItem, @IdDocument, GETDATE(), @UsuarioAlta)";
                        dic = new Dictionary<string, object>
                            {
                                { "@IdFamilyItem", idFamilyItem },
                                { "@IdDocument", idDocument },
                                { "@UsuarioAlta", UsuarioAlta }
                            };

                        try
                        {
                            using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(query, dic, false))
                            {
                                if (reader != null && reader.RecordsAffected > 0)
                                {
                                    isOk = true;
                                }

                            }
                        }
                        catch (Exception ex)
                        {
                            Mensajes.MostrarError(ex);
                        }
                        // The catalogue lists an item through its document of this Revit version.
                        if (isOk)
                        {
                            // The same dictionary is reused, so the version row gets the same
                            // item, document and user values plus the running Revit version
                            // number.
                            dic["@VersionRevit"] = App.Application.VersionNumber;
                            isOk = AppCore.BdMelvilia.EjecutarComando("INSERT INTO FamilyItem_Document_Version (IdFamilyItem, IdDocument, VersionRevit, FechaAlta, UsuarioAlta, Estado) " +
                                "VALUES (@IdFamilyItem, @IdDocument, @VersionRevit, GETDATE(), @UsuarioAlta, 1)", dic, false);
                        }
                    }
                }
            }
                
                return isOk;
        }

        /// <summary>
        /// Creates a group from the given elements in one transaction and names its type nameGroup.
        /// Returns the new group on success. On any exception the transaction is rolled back and
        /// the message is shown in a TaskDialog. A rename failure, for example when another group
        /// type already uses that name, therefore also removes the newly created group.
        /// </summary>
        internal static Group CrearGrupo(List<Element> elementEnGrupo, UIApplication uiapp, string nameGroup)
        {
            Group elementElmentGroup = null;
            Document document = uiapp.ActiveUIDocument.Document;
            using (Transaction transaction = new Transaction(document, "Create Group"))
            {
                transaction.Start();
                try
                {
                    
                    List<ElementId> elementIdEnGrupo = new List<ElementId>();
                    foreach (Element element in elementEnGrupo) {
                        elementIdEnGrupo.Add(element.Id);
                    }

                    elementElmentGroup = document.Create.NewGroup(elementIdEnGrupo);
                    elementElmentGroup.GroupType.Name = nameGroup;
                    transaction.Commit();
                    return elementElmentGroup;
                }
                catch (Exception ex)
                {
                    transaction.RollBack();
                    TaskDialog.Show("Error", ex.Message);
                    return elementElmentGroup;
                }
            }

        }

        /// <summary>
        /// Looks for instances named nameGroup under each group type. For each valid match it tags
        /// the type with Variables.GroupVersionFile, places a new instance through ColocarGrupo and
        /// deletes the matched instance once placement has added one. Variables.GroupVersionFile
        /// must already be set, as ActualizarGrupoYaInsertado does.
        /// </summary>
        internal static void PonerGroupVersion(UIApplication uiapp, string nameGroup)
        {
            Document doc = App.Document;
            List<GroupType> groupsTypes = new FilteredElementCollector(doc).OfClass(typeof(GroupType)).Cast<GroupType>().ToList();
            List<GroupClass> groups = new List<GroupClass>();
            foreach (GroupType group in groupsTypes)
            {
                foreach (Group item in group.Groups)
                {
                    if (item.Name == nameGroup)
                    {
                        var element = doc.GetElement(item.Id);
                        if (element != null && element.IsValidObject)
                        {
                            //colocar grupo en RVT
                            insertGroupVersion(group, Variables.GroupVersionFile, doc);
                            // The old instance's id is kept so it can still be deleted after the
                            // new instance is placed.
                            var delitem = item.Id;
                            // ColocarGrupo swallows its own errors, so the instance count of the
                            // type is the only sign that a new instance was placed.
                            int instancesBefore = group.Groups.Size;
                            ColocarGrupo(group, uiapp);
                            if (group.Groups.Size > instancesBefore)
                            {
                                using (Transaction transaction = new Transaction(doc, "Create Group"))
                                {
                                    transaction.Start();
                                    // Deleting the old instance only after a successful placement
                                    // means the model never loses this group.
                                    doc.Delete(delitem);
                                    transaction.Commit();
                                }
                            }
                        }
                        // Stops scanning this type's instances after the first name match.
                        // Instances of other group types are still checked.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Places one instance of groupType at the centre of the visible area of the active view,
        /// which must be a floor plan. It then sets the instance's level to the view's level,
        /// selects it and records an insertion metric when Variables.GroupVersionFile is set. Each
        /// step has its own transaction and swallows its own errors, so a later step still runs,
        /// but skips its work, when an earlier one left element null.
        /// </summary>
        public static void ColocarGrupo(GroupType groupType, UIApplication uiapp)
        {
            if (groupType != null && groupType.IsValidObject == true)
            {
                try
                {
                    View activeView = uiapp.ActiveUIDocument.Document.ActiveView;
                    if (activeView != null && activeView.ViewType != ViewType.FloorPlan)
                    {
                        Mensajes.MostrarError("There is no Group that can be placed in the current view.");
                        return;
                    }

                    // Get the geometry of the active view
                    UIDocument uidoc = uiapp.ActiveUIDocument;
                    UIView ViewReturn = null;

                    // Finds the open UI view that shows the active view. If none matches,
                    // ViewReturn stays null and the next call throws into the outer catch, so
                    // nothing is placed.
                    foreach (UIView view in uidoc.GetOpenUIViews())
                    {
                        if (view.ViewId != activeView.Id)
                            continue;
                        else
                        {
                            ViewReturn = view;
                            break;
                        }
                    }

                    Rectangle rectangle = ViewReturn.GetWindowRectangle();

                    // Zoom corners are the two opposite corners of the visible area in model
                    // coordinates. Their midpoint is the centre of the window. Example: corners
                    // (0,0,0) and (10,20,0) give (5,10,0).
                    IList<XYZ> zoomCorners = ViewReturn.GetZoomCorners();
                    XYZ p0 = zoomCorners[0];
                    XYZ p1 = zoomCorners[1];
                    XYZ v = p1 - p0;

                    XYZ middle = p0 + 0.5 * v;

                    Group element = null;
                    try
                    {
                        using (Transaction transaction = new Transaction(uiapp.ActiveUIDocument.Document, "place goup"))
                        {
                            transaction.Start();
                            element = uiapp.ActiveUIDocument.Document.Create.PlaceGroup(middle, groupType);
                            transaction.Commit();
                        }
                    }
                    catch (Exception ex)
                    {
                    }

                    try
                    {
                        using (Transaction transaction = new Transaction(uiapp.ActiveUIDocument.Document, "move level"))
                        {
                            transaction.Start();
                            if (element != null && element.IsValidObject == true)
                            {
                                
                                // GenLevel is the level the plan is drawn from. A view without one
                                // leaves the group's level unchanged.
                                Level level = uiapp.ActiveUIDocument.Document.ActiveView.GenLevel;
                                if (level != null)
                                {
                                    ElementId levelId = level.Id;
                                    Parameter para = element.get_Parameter(BuiltInParameter.GROUP_LEVEL);
                                    if (para != null)
                                    {
                                        para.Set(levelId);
                                        // Regenerating applies the level change to the model
                                        // before the transaction commits.
                                        uiapp.ActiveUIDocument.Document.Regenerate();
                                    }
                                }
                            }
                            transaction.Commit();
                        }
                    }
                    catch (Exception ex)
                    {

                    }
                    try
                    {
                        using (Transaction transaction = new Transaction(uiapp.ActiveUIDocument.Document, "move goup"))
                        {

                            transaction.Start();

                            Selection sel = uiapp.ActiveUIDocument.Selection;
                            if (sel != null && element != null && element.IsValidObject == true)
                            {
                                ICollection<ElementId> selection = new List<ElementId>() { element.Id };
                                // Selects the new instance so it is the current selection in the
                                // UI.
                                sel.SetElementIds(selection);
                            }
                            transaction.Commit();
                        }
                        if (Variables.GroupVersionFile != null)
                        {
                            // Index 1 of the version string is the item id, as built in
                            // ActualizarGrupoYaInsertado. A string without a valid Guid there
                            // throws, and the catch discards the error, so no metric is recorded.
                            IxviRio.UpdateBIM.Core.Consultas.InsertMetricaInsercionGrupo(Variables.GroupVersionFile, 1, Auth.Wordpress.User.id, new Guid(Variables.GroupVersionFile.Split('_')[1]));
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                    
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Returns false when a group item with this name and manufacturer has a linked document
        /// whose IdData is not null. Returns true when no such document is found, and also when the
        /// query fails after showing the error. AltaNuevoGrupoTemporal reuses an existing group
        /// item only when this returns true.
        /// </summary>
        private static bool grupoBorrado(string item, string idManufacturer)
        {
            string query = "SELECT FamilyItem.Id from FamilyItem INNER JOIN FamilyItem_Document ON FamilyItem_Document.IdFamilyItem = FamilyItem.Id INNER JOIN Document ON Document.Id = FamilyItem_Document.IdDocument WHERE FamilyItem.Name = @Name AND IdManufacturer = @IdManufacturer AND IsGroup = @IsGroup AND Document.IdData IS NOT NULL";
            var dic = new Dictionary<string, object>
                                {
                                    { "@Name" , item },
                                    { "@IdManufacturer" , idManufacturer },
                                    { "@IsGroup" , true }
                                };

            try
            {
                using (System.Data.SqlClient.SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(query, dic, false))
                {
                    if (reader != null && reader.HasRows)
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Mensajes.MostrarError(ex);
            }

            return true;
        }

        /// <summary>
        /// Stores a small fixed text file from the temp folder as a document in the database and
        /// returns the id produced by Consultas.InsertDocument. The file is written only when it
        /// does not already exist, so later calls upload the same file again. If writing fails, an
        /// error is shown and the upload is still attempted with that path.
        /// </summary>
        private static Guid GenerarArchivoFicticio()
        {
            Guid idData = Guid.Empty;
            string tempPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "updatebimfiletemp.txt");
            if (!File.Exists(tempPath))
            {
                // Create a file to write to.
                try
                {
                    using (FileStream fs = System.IO.File.Create(tempPath))
                    {
                        byte[] info = new System.Text.UTF8Encoding(true).GetBytes("template file to updatebim group");
                        fs.Write(info, 0, info.Length);
                    }
                }
                catch (Exception ex)
                {
                    Mensajes.MostrarError(Conversion.Idioma("Problema con el proceso del grupo"));
                }

            }

            idData = Consultas.InsertDocument(tempPath,ref idData);

            return idData;
        }

        /// <summary>
        /// Replaces the stored group objects of IdItem with the given list: the existing rows are
        /// deleted first, then the new ones are inserted. An empty list leaves the item with no
        /// group objects.
        /// </summary>
        internal static void ActualizarBD(List<FamilyItemGroupObject> familyItemGroupObject, Guid IdItem)
        {

            IxviRio.UpdateBIM.Core.Model.Repositories.cFamilyItemGroupObject.DeleteGroup_byFamilyItem(IdItem);
            IxviRio.UpdateBIM.Core.Model.Repositories.cFamilyItemGroupObject.InsertGroupObjects(familyItemGroupObject, IdItem);
        }

        internal static bool ActualizarGrupos(List<GroupUpdate> groupstoUpdate)
        {
            // Only entries that have a version value and are marked actualizar are passed to the
            // form.
            groupstoUpdate = groupstoUpdate.Where(x => !String.IsNullOrEmpty(x.version) && x.actualizar).ToList();
            using (var form = new FrmActualizarGrupos(groupstoUpdate))
            {
                // Modal: the method blocks until the form closes, then returns whether the form
                // reports a group as updated.
                form.ShowDialog();
                return form.GrupoActualizado;
            }
        }
    }
}

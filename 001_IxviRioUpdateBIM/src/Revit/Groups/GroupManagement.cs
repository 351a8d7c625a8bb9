/*
 * Reads the Revit model groups of the active document, checks their members against the catalogue
 * database, and drives replacing, registering and editing group files. GroupList collects each
 * distinct named group instance with its members, and AnalizarGrupos turns that into per-group
 * counts of family, type and manufacturer, flagging members whose stored version is missing or
 * outdated. The update path goes ActualizarGrupoYaInsertado, which downloads the file and posts
 * Revit's reload command, then PonerGroupVersion and ColocarGrupo, which tag the group type and
 * place a fresh instance. AltaNuevoGrupoTemporal, EditGroup and ActualizaNuevoGrupoTemporal write
 * the FamilyItem, Document and link rows for a group. Shared static Variables carry the version
 * string and flags from before the posted command to the later placement, and most queries run
 * through AppCore.BdMelvilia.EjecutarConsulta with parameter dictionaries.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.UI.Selection;
using Wpf = System.Windows;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Media.Effects;
using Autodesk.Revit.UI;
using IxviRio.UpdateBIM.Core;
using WinForms = System.Windows.Forms;
using IxviRio.UpdateBIM.Core.Model;
using IxviRio.UpdateBIM.Manage;
using Autodesk.Revit.Attributes;
using IxviRio.UpdateBIM.Manage.Model;
using IxviRio.UpdateBIM.Manage.Model.Repositories;
using IxviRio.UpdateBIM.Core.Model.Groups;
using IxviRio.UpdateBIM.Core.Model.Repositories;
using Autodesk.Revit.Exceptions;
using Microsoft.Win32;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Visual;
using Microsoft.VisualBasic.ApplicationServices;
using Autodesk.Revit.DB.Mechanical;
using RestSharp;
using System.IO;
using RestSharp.Extensions;
using Autodesk.Revit.Creation;
using System.Runtime.Remoting;
using IxviRio.UpdateBIM.Core.Model.DocumentVersions;
using System.Windows.Documents;
using Infragistics.Controls.Menus.Primitives;
using CoreDefParam = IxviRio.UpdateBIM.Core.DefinicionParametrosProyecto;
using IxviRio.UpdateBIM.Core.Model.FamilyItems;

namespace IxviRio.UpdateBIM.Revit.Groups
{
    /// <summary>
    /// Holds only static methods and no fields of its own; state that must survive between calls
    /// sits in Variables and App.
    /// </summary>
    public class GroupManagement
    {
        /// <summary>
        /// Walks every GroupType in the active document and each placed instance of it, and returns
        /// one GroupClass per distinct instance name with the elements that instance contains. When
        /// two copies named "Bath A" are placed, only the first one met is expanded and the second
        /// is skipped without reading its members. An entry is kept only when its name is non-empty
        /// and at least one member id still resolves to an element.
        /// </summary>
        public static List<GroupClass> GroupList()
        {
            // The document is taken from App.Document rather than a parameter, so App must already
            // point at the document whose groups are wanted.
            Autodesk.Revit.DB.Document doc = App.Document;
            List<Autodesk.Revit.DB.GroupType> groups = new FilteredElementCollector(doc)
                .OfClass(typeof(Autodesk.Revit.DB.GroupType))
                .Cast<Autodesk.Revit.DB.GroupType>()
                .ToList();

            List<GroupClass> gruposInfo = new List<GroupClass>();

            foreach (var grupo in groups)
            {
                foreach (var groupInstance in grupo.Groups)
                {
                    IList<ElementId> memberIds = groupInstance.GetMemberIds();
                    List<Element> elementsInGroup = new List<Element>();

                    // Ahora iteramos sobre los elementos dentro del grupo y los añadimos a la lista
                    string nameGroup = groupInstance.Name;
                    // A linear scan of the results so far. A name already present skips the whole
                    // instance, so the result holds at most one entry per name.
                    if (gruposInfo.Where(x => x.Name.Equals(nameGroup)).Count() == 0)
                    {
                        foreach (ElementId elementId in memberIds)
                        {
                            // Member ids are resolved through the instance's own document. Ids
                            // that no longer resolve return null and are left out of the member
                            // list.
                            Element element = groupInstance.Document.GetElement(elementId);
                            if (element != null)
                            {
                                elementsInGroup.Add(element);
                            }
                        }

                        // Añadimos la información del grupo a la lista de grupos
                        if (!string.IsNullOrEmpty(nameGroup) && elementsInGroup.Count > 0)       //como los grupos vacios no se pueden guardar (el create group no deja) no se guardan
                        {
                            GroupClass groupClass = new GroupClass
                            {
                                Name = nameGroup,
                                elements = elementsInGroup
                            };


                            gruposInfo.Add(groupClass);
                        }
                    }
                }
            }

            return gruposInfo;
        }

        /// <summary>
        /// Builds one InfoGroups per GroupClass, each listing distinct (TypeName, ManufacturerName,
        /// FamilyName) triples with a Count of members sharing that triple. A family instance reads
        /// the version parameter from its Symbol, and any other element reads it from its type
        /// element. AppCore.GetVersionData splits that string into manufacturer id, item id and
        /// MD5. Two queries then set hayQueActualizar when no stored document matches the MD5, and
        /// fill IdTipos or clear existeEnUpdateBIM when the type name is not linked to the item.
        /// </summary>
        public static List<InfoGroups> AnalizarGrupos(List<GroupClass> groups, string IdManufacturer)
        {
            List<InfoGroups> InfoGroup = new List<InfoGroups>();
            // Cache from manufacturer id string to manufacturer name. It is shared by all groups
            // in one call, so a manufacturer whose name was found is queried only once. An id
            // whose lookup returned no usable row is queried again each time it appears.
            Dictionary<string, string> fabricantes = new Dictionary<string, string>();
            // These values are declared outside the loops and reset for each element, so a part
            // without version data has empty ids and MD5.
            Guid IdManufacturerElement = Guid.Empty;
            Guid IdItem = Guid.Empty;
            string md5 = string.Empty;
            // versionFile and nombreFamilia are not reset per element. Each branch below
            // overwrites them before reading them.
            string versionFile = string.Empty;
            string nombreFamilia = string.Empty;

            foreach (var grupo in groups)
            {
                string nameGroup = grupo.Name;
                List<Element> elementsInGroup = new List<Element>();
                InfoGroups infogroups = new InfoGroups();
                infogroups.NameGroup = nameGroup;
                infogroups.ObjectsGroup = new List<UpdateBIM.Core.Model.ObjectGroup>();
                foreach (var element in grupo.elements)
                {
                    // Elements deleted since GroupList gathered them fail IsValidObject and are
                    // skipped without an entry.
                    if (element.IsValidObject)
                    {
                        ObjectGroup objectGroup = new ObjectGroup();
                        IdManufacturerElement = Guid.Empty;
                        IdItem = Guid.Empty;
                        md5 = string.Empty;

                        // Family instances go through the first branch and read their data from
                        // the Symbol. Anything else, such as system-family elements, goes through
                        // the second branch, which looks up the type element.
                        FamilyInstance fi = element as FamilyInstance;
                        if (fi != null && fi.IsValidObject)
                        {
                            // The version string sits on the type, so every instance of one Symbol
                            // yields the same ids and MD5.
                            versionFile = ParametroCompartido.ObtenerValorComoString(fi.Symbol, NombreParametroCompartido.IxviRioVersionFile.ToString());
                            if (!string.IsNullOrEmpty(versionFile))
                            {
                                // existeEnUpdateBIM is set true before the checks so that the type
                                // lookup below can clear it when the type is not registered.
                                AppCore.GetVersionData(versionFile, out IdManufacturerElement, out IdItem, out md5);
                                objectGroup.existeEnUpdateBIM = true;

                                // A row exists when some FamilyItem of the same manufacturer and
                                // family name is linked to a Document with exactly this MD5. That
                                // means the placed version is one the catalogue knows.
                                string consulta = "SELECT FamilyItem.Id FROM FamilyItem INNER JOIN Manufacturer ON FamilyItem.IdManufacturer = Manufacturer.Id INNER JOIN FamilyItem_Document ON FamilyItem.Id = FamilyItem_Document.IdFamilyItem INNER JOIN Document ON FamilyItem_Document.IdDocument = Document.Id WHERE Manufacturer.Id = @IdManufacturer AND Document.MD5 = @MD5 AND FamilyItem.Name = @FamilyName";
                                Dictionary<string, object> parametros = new Dictionary<string, object>
                                {
                                    { "@IdManufacturer", IdManufacturerElement },
                                    { "@MD5", md5 ?? string.Empty },
                                    { "@FamilyName", ((ElementType)fi.Symbol).FamilyName }
                                };
                                // Starts false, so a query that throws leaves the member marked as
                                // needing an update.
                                bool versionEncontrada = false;
                                try
                                {
                                    using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(consulta, parametros, false))
                                    {
                                        // Only HasRows is used; no row is read.
                                        versionEncontrada = reader != null && reader.HasRows;
                                    }
                                }
                                catch (Exception)
                                {
                                }
                                objectGroup.hayQueActualizar = !versionEncontrada;

                                // Looks up the catalogue type id for the Symbol's type name within
                                // this item and family. When several rows come back, the last one
                                // read wins. No rows means the type is not registered, and
                                // existeEnUpdateBIM is cleared even though a version string was
                                // found.
                                consulta = "SELECT Tipos.Id FROM Tipos INNER JOIN FamilyItem_Tipos ON Tipos.Id = FamilyItem_Tipos.IdTipos INNER JOIN FamilyItem ON FamilyItem_Tipos.IdFamilyItem = FamilyItem.Id WHERE FamilyItem.Id = @idItem AND Tipos.Name = @Name AND FamilyItem.Name = @Familyname";
                                parametros = new Dictionary<string, object>
                                {
                                    { "@Name", ((Element)fi.Symbol).Name },
                                    { "@IdItem", IdItem },
                                    { "@Familyname", ((ElementType)fi.Symbol).FamilyName }
                                };
                                try
                                {
                                    using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(consulta, parametros, false))
                                    {
                                        if (reader != null && reader.HasRows)
                                        {
                                            while (reader.Read())
                                            {
                                                // The cast expects the Id column to hold a Guid.
                                                objectGroup.IdTipos = (Guid)reader["Id"];
                                            }
                                        }
                                        else
                                        {
                                            objectGroup.existeEnUpdateBIM = false;
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                            else
                            {
                                // No version parameter on the type means the member is treated as
                                // not being in the catalogue, and neither query runs.
                                objectGroup.existeEnUpdateBIM = false;
                            }

                            // Family and type names come from the Symbol whether or not version
                            // data was found, so members without version data still get names for
                            // grouping below.
                            nombreFamilia = ((ElementType)fi.Symbol).FamilyName;
                            string tipo = ((Element)fi.Symbol).Name;

                            objectGroup.TypeName = tipo;
                            objectGroup.FamilyName = nombreFamilia;
                            objectGroup.MD5 = md5;
                            objectGroup.IdItem = IdItem;
                            objectGroup.IdManufacturer = IdManufacturerElement;

                            // Keyed by the manufacturer id string. For members without version
                            // data this is the id left by the reset above.
                            if (!fabricantes.ContainsKey(IdManufacturerElement.ToString()))
                            {
                                // This lookup goes through Conexiones.ConsultaSql and returns a
                                // DataTable, unlike the reader-based queries above.
                                string consultaFabricante = "SELECT Name from Manufacturer where Id = '" + IdManufacturerElement.ToString() + "'";
                                DataTable dtFabricante = Conexiones.ConsultaSql(consultaFabricante);
                                // Only a single-row result with a non-empty name is cached. Zero
                                // rows, several rows or an empty name leave the cache without an
                                // entry.
                                if (dtFabricante != null && dtFabricante.Rows.Count == 1)
                                {
                                    if (!string.IsNullOrEmpty(dtFabricante.Rows[0].ItemArray[0].ToString()))
                                    {
                                        fabricantes.Add(IdManufacturerElement.ToString(), dtFabricante.Rows[0].ItemArray[0].ToString());
                                    }
                                }
                            }

                            string nombreFabricante = string.Empty;
                            // On a miss TryGetValue sets nombreFabricante to null, replacing the
                            // empty string. The member then fails the name check further down and
                            // is not listed.
                            fabricantes.TryGetValue(IdManufacturerElement.ToString(), out nombreFabricante);
                            objectGroup.ManufacturerName = nombreFabricante;
                        }
                        else
                        {
                            // The non-family branch resets versionFile first, so an element whose
                            // type lookup fails cannot carry a value over from the previous
                            // member.
                            versionFile = string.Empty;
                            // The type is fetched from App.Document, so the elements are expected
                            // to belong to the active document.
                            Element elementoTipo = App.Document.GetElement(element.GetTypeId());
                            ElementType tipoElemento = elementoTipo as ElementType;
                            if (tipoElemento != null)
                            {
                                // Only an ElementType can hold the version parameter. Without one,
                                // versionFile stays empty and the not-found branch runs.
                                versionFile = ParametroCompartido.ObtenerValorComoString(tipoElemento, NombreParametroCompartido.IxviRioVersionFile.ToString());
                            }

                            if (!string.IsNullOrEmpty(versionFile))
                            {
                                AppCore.GetVersionData(versionFile, out IdManufacturerElement, out IdItem, out md5);
                                objectGroup.existeEnUpdateBIM = true;

                                // Same MD5 check as for family instances but without the
                                // family-name condition, so any item of that manufacturer linked
                                // to a document with this MD5 counts as current.
                                string consulta = "SELECT FamilyItem.Id FROM FamilyItem INNER JOIN Manufacturer ON FamilyItem.IdManufacturer = Manufacturer.Id INNER JOIN FamilyItem_Document ON FamilyItem.Id = FamilyItem_Document.IdFamilyItem INNER JOIN Document ON FamilyItem_Document.IdDocument = Document.Id WHERE Manufacturer.Id = @IdManufacturer AND Document.MD5 = @MD5";
                                Dictionary<string, object> parametros = new Dictionary<string, object>
                                {
                                    { "@IdManufacturer", IdManufacturerElement },
                                    { "@MD5", md5 ?? string.Empty }
                                };
                                bool versionEncontrada = false;
                                try
                                {
                                    using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(consulta, parametros, false))
                                    {
                                        versionEncontrada = reader != null && reader.HasRows;
                                    }
                                }
                                catch (Exception)
                                {
                                }
                                objectGroup.hayQueActualizar = !versionEncontrada;

                                // Type lookup without the family-name condition. As above, the
                                // last row read sets IdTipos and an empty result clears
                                // existeEnUpdateBIM.
                                consulta = "SELECT Tipos.Id FROM Tipos INNER JOIN FamilyItem_Tipos ON Tipos.Id = FamilyItem_Tipos.IdTipos INNER JOIN FamilyItem ON FamilyItem_Tipos.IdFamilyItem = FamilyItem.Id WHERE FamilyItem.Id = @idItem AND Tipos.Name = @Name";
                                parametros = new Dictionary<string, object>
                                {
                                    { "@Name", tipoElemento.Name },
                                    { "@IdItem", IdItem }
                                };
                                try
                                {
                                    using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(consulta, parametros, false))
                                    {
                                        if (reader != null && reader.HasRows)
                                        {
                                            while (reader.Read())
                                            {
                                                objectGroup.IdTipos = (Guid)reader["Id"];
                                            }
                                        }
                                        else
                                        {
                                            objectGroup.existeEnUpdateBIM = false;
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                            else
                            {
                                objectGroup.existeEnUpdateBIM = false;
                            }

                            // Names, ids and manufacturer are filled in only when a type element
                            // exists. An element without one gets no names and is not listed by
                            // the checks below.
                            if (tipoElemento != null)
                            {
                                nombreFamilia = tipoElemento.FamilyName;
                                string tipo = tipoElemento.Name;

                                objectGroup.TypeName = tipo;
                                objectGroup.FamilyName = nombreFamilia;
                                objectGroup.MD5 = md5;
                                objectGroup.IdItem = IdItem;
                                objectGroup.IdManufacturer = IdManufacturerElement;

                                if (!fabricantes.ContainsKey(IdManufacturerElement.ToString()))
                                {
                                    string consultaFabricante = "SELECT Name from Manufacturer where Id = '" + IdManufacturerElement.ToString() + "'";
                                    DataTable dtFabricante = Conexiones.ConsultaSql(consultaFabricante);
                                    if (dtFabricante != null && dtFabricante.Rows.Count == 1)
                                    {
                                        if (!string.IsNullOrEmpty(dtFabricante.Rows[0].ItemArray[0].ToString()))
                                        {
                                            fabricantes.Add(IdManufacturerElement.ToString(), dtFabricante.Rows[0].ItemArray[0].ToString());
                                        }
                                    }
                                }

                                string nombreFabricante = string.Empty;
                                fabricantes.TryGetValue(IdManufacturerElement.ToString(), out nombreFabricante);
                                objectGroup.ManufacturerName = nombreFabricante;
                            }
                        }

                        // Two members are merged when type, manufacturer and family names are all
                        // equal.
                        int coincidencias = infogroups.ObjectsGroup.Where(x => x.TypeName == objectGroup.TypeName && x.ManufacturerName == objectGroup.ManufacturerName && x.FamilyName == objectGroup.FamilyName).Count();
                        if (coincidencias == 0)
                        {
                            // Members missing a manufacturer name or a type name are dropped even
                            // though their version checks ran. With no manufacturer row, a whole
                            // family is left out of the summary.
                            if (!string.IsNullOrEmpty(objectGroup.ManufacturerName) && !string.IsNullOrEmpty(objectGroup.TypeName))
                            {
                                objectGroup.Count = 1;
                                infogroups.ObjectsGroup.Add(objectGroup);
                            }
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(objectGroup.ManufacturerName) && !string.IsNullOrEmpty(objectGroup.TypeName))
                            {
                                // The stored entry is taken out, its Count raised and put back at
                                // the end of the list. The new objectGroup and its flags are
                                // discarded, so the first member seen for a triple decides
                                // hayQueActualizar and existeEnUpdateBIM. Three members of one
                                // type from one manufacturer end as a single entry with Count 3.
                                objectGroup = infogroups.ObjectsGroup.Where(x => x.TypeName == objectGroup.TypeName && x.ManufacturerName == objectGroup.ManufacturerName && x.FamilyName == objectGroup.FamilyName).FirstOrDefault();
                                infogroups.ObjectsGroup.Remove(objectGroup);
                                objectGroup.Count = objectGroup.Count + 1;
                                infogroups.ObjectsGroup.Add(objectGroup);
                            }
                        }
                    }
                }

                // Every input group gets an entry, even when none of its members survived the
                // filters and ObjectsGroup is empty.
                InfoGroup.Add(infogroups);
            }

            return InfoGroup;
        }

        /// <summary>
        /// Returns true when the catalogue's stored MD5 for idItem differs from md5. When either id
        /// is empty, the result is false without a query. With no document rows it is also false.
        /// The query has no ORDER BY, so when the item links several documents, whichever row the
        /// server returns first is the one compared.
        /// </summary>
        internal static bool ComprobarGrupo(string version, Guid IdFabricante, Guid idItem, string md5)
        {
            bool update = false;

            if (IdFabricante != Guid.Empty && idItem != Guid.Empty)
            {
                string consulta = "SELECT MD5 from Document INNER JOIN FamilyItem_Document ON Document.Id = FamilyItem_Document.IdDocument where IdFamilyItem = '" + idItem.ToString() + "'";
                DataTable dtDatos = new DataTable();

                dtDatos = Conexiones.ConsultaSql(consulta);


                if (dtDatos != null && dtDatos.Rows.Count > 0)
                {
                    if (dtDatos.Rows[0].ItemArray[0].ToString() != md5)
                    {
                        update = true;
                    }
                }
            }

            return update;
        }

        /// <summary>
        /// Makes the local copy of a group's file match the catalogue record, then posts Revit's
        /// ReloadLatest command with the follow-up data stored in Variables. The file lives at
        /// FamilyFolder\Fabricante\Directorio\FileName. An existing file whose MD5 differs from
        /// item.MD5 is replaced with the DocumentData bytes, and a missing file is written fresh.
        /// Returns true once the command is posted. It returns false when the command id is
        /// unavailable or GetGroupById finds nothing, and exceptions propagate to the caller.
        /// </summary>
        internal static bool ActualizarGrupoYaInsertado(Guid idItem, Element element)
        {
            bool changeGroup = false;
            // Without a postable ReloadLatest id the method does nothing and returns false.
            RevitCommandId id = RevitCommandId.LookupPostableCommandId(PostableCommand.ReloadLatest);

            if (id != null)
            {
                try
                {
                    if (GroupController.GetGroupById(out ObjectGroupBIM item, idItem))
                    {
                        if (item != null)
                        {
                            string newpath = Conexiones.FamilyFolder;
                            // With Fabricante "M", Directorio "Groups" and FileName "g.rvt", the
                            // path becomes FamilyFolder + "\M\Groups\g.rvt".
                            string filepath = newpath + @"\" + item.Fabricante + @"\" + item.Directorio + @"\" + item.FileName;

                            if (File.Exists(filepath))
                            {
                                // When the local file already has the catalogue MD5 it is left as
                                // is, and only the command below is posted.
                                string md5txt = AppCore.CalculateMD5(filepath);
                                if (md5txt != item.MD5)
                                {
                                    string consulta = "SELECT Data FROM DocumentData WHERE Id = '" + item.IdData.ToString() + "'";
                                    byte[] DataDB = null;

                                    //Consultas.
                                    using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(consulta, null, false))
                                    {
                                        // Only the first row is read. With no matching row DataDB
                                        // stays null, File.WriteAllBytes then throws, and the
                                        // exception is rethrown by the catch further down.
                                        if (reader.Read())
                                        {
                                            DataDB = (byte[])reader["Data"];
                                        }
                                    }

                                    string directoryPath = Path.GetDirectoryName(filepath);

                                    if (!Directory.Exists(directoryPath))      //Si no existe el fichero lo creo siguiendo las carpetas del registro
                                    {
                                        // CreateDirectory builds every missing folder in the path,
                                        // so a new manufacturer or directory works on first
                                        // download.
                                        Directory.CreateDirectory(directoryPath);
                                    }

                                    File.Delete(filepath);
                                    File.WriteAllBytes(filepath, DataDB);
                                }



                            }
                            else
                            {
                                // Missing-file branch. The download is the same as above, but
                                // there is nothing to delete first.
                                string consulta = "SELECT Data FROM DocumentData WHERE Id = '" + item.IdData.ToString() + "'";
                                byte[] DataDB = null;

                                //Consultas.
                                using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(consulta, null, false))
                                {
                                    if (reader.Read())
                                    {
                                        DataDB = (byte[])reader["Data"];
                                    }
                                }

                                string directoryPath = Path.GetDirectoryName(filepath);

                                if (!Directory.Exists(directoryPath))      //Si no existe el fichero lo creo siguiendo las carpetas del registro
                                {
                                    Directory.CreateDirectory(directoryPath);
                                }

                                File.WriteAllBytes(filepath, DataDB);
                            }

                            //Guardado del directorio con el postCommand
                            Variables.GroupVersionFile = item.IdManufacturer.ToString() + "_" + item.idItem.ToString() + "_" + item.MD5;
                            Variables.IsUpdateGroup = true;
                            Variables.IsUpdatedGroup = true;
                            // The element is kept in Variables.IdGroupElement for the code that
                            // runs after the posted command.
                            Variables.IdGroupElement = element;
                            Autodesk.Revit.DB.Document doc = App.Document;
                            UIApplication uiapp = new UIApplication(doc.Application);
                            // PostCommand only queues the command. Revit runs the reload after the
                            // current API call returns, so it has not happened yet when this
                            // method returns.
                            uiapp.PostCommand(id);
                            // The downloaded file's full path is placed on the Windows clipboard.
                            Wpf.Clipboard.SetText(filepath);
                            changeGroup = true;

                        }
                    }


                }
                catch (Exception)
                {
                    // The exception is rethrown unchanged, so callers see file, database and Revit
                    // errors directly.
                    throw;
                }
            }


            return changeGroup;
        }

        /// <summary>
        /// Works out which file represents the group's new version, opens it detached, reads its
        /// group objects, and returns a one-item list. It returns an empty list when no new version
        /// is chosen. When the record's MD5 matches the local file at DocumentRuta, the record is
        /// used as it is and the file is still opened to refresh GroupObjects.
        /// </summary>
        internal static List<ManageFamilyItem> EditGroup(UIApplication uiapp, ManageFamilyItem manageFamilyItem)
        {
            List<ManageFamilyItem> manageFamilyItems = new List<ManageFamilyItem>();

            OpenOptions openoptions = new OpenOptions();
            Autodesk.Revit.DB.Document document = null;

            // The user is asked for a file when the record carries the marker MD5 written by
            // AltaNuevoGrupoTemporal, or when the catalogue has no document version for the
            // running Revit version. Thanks to ||, ExistsDocumentVersion runs only when the MD5 is
            // not the marker.
            if (manageFamilyItem.MD5 == "ARCHIVOPLANTILLA" || (DocumentVersionsController.ExistsDocumentVersion(out bool docVersionExists, manageFamilyItem.IdItem, App.Application.VersionNumber) && !docVersionExists))
            {

                // ActualizaNuevoGrupoTemporal returns null when no file is picked or the MD5 is
                // unchanged; nothing is edited then.
                manageFamilyItem = ActualizaNuevoGrupoTemporal(manageFamilyItem, uiapp, string.Empty);
            }
            else
            {
                // Here the stored document exists, so its local path is hashed. A different MD5
                // means the local file was changed and is registered as the new version without a
                // dialog.
                string md5 = AppCore.CalculateMD5(manageFamilyItem.DocumentRuta);
                if (md5 != manageFamilyItem.MD5)
                {
                    manageFamilyItem = ActualizaNuevoGrupoTemporal(manageFamilyItem, uiapp, manageFamilyItem.DocumentRuta);
                }
            }

            // From the second branch, null comes back when InsertDocumentGroup returns null.
            if (manageFamilyItem == null)
            {
                return manageFamilyItems;
            }

            ModelPath file = ModelPathUtils.ConvertUserVisiblePathToModelPath(manageFamilyItem.DocumentRuta);
            openoptions.DetachFromCentralOption = DetachFromCentralOption.DetachAndDiscardWorksets;

            // Revit 2022 to 2025 open the file by plain path. Any other version goes through
            // ModelPath with DetachAndDiscardWorksets, so openoptions only affects that case.
            if (uiapp.Application.VersionNumber == "2022" || uiapp.Application.VersionNumber == "2023" || uiapp.Application.VersionNumber == "2024" || uiapp.Application.VersionNumber == "2025")
                document = uiapp.Application.OpenDocumentFile(@manageFamilyItem.DocumentRuta);
            else
                document = uiapp.Application.OpenDocumentFile(file, openoptions);

            if (document != null && document.IsValidObject)
            {
                // GroupObjects is replaced only when the opened file yields at least one object;
                // otherwise the value already on the item is kept.
                var groupList = FamilyInteractions.GetRVTObjetosGrupo(document, false);

                if (groupList != null && groupList.Count > 0)
                {
                    manageFamilyItem.GroupObjects = groupList;
                }

                // VersionRevit is stamped with the running Revit version only when the file
                // actually opened.
                manageFamilyItem.VersionRevit = App.Application.VersionNumber;
                // Close(false) discards any change to the opened file.
                document.Close(false);
            }


            manageFamilyItems.Add(manageFamilyItem);

            return manageFamilyItems;
        }

        /// <summary>
        /// Binds the group-file shared parameter as a type parameter on the model-groups category,
        /// then writes groupVersionFile into elem. The steps are: create or locate the program's
        /// shared parameter file, point the application at it, find the definition in the Version
        /// group, and Insert the binding, or ReInsert it when Insert reports false. Binding
        /// failures are swallowed and the transaction commits anyway. The value is set afterwards,
        /// outside this transaction.
        /// </summary>
        internal static void insertGroupVersion(Element elem, string groupVersionFile, Autodesk.Revit.DB.Document doc)
        {
            UIApplication uiApp = new UIApplication(doc.Application);

            using (Transaction transaction = new Transaction(doc, "Create Shared Parameter"))
            {
                transaction.Start();

                Autodesk.Revit.DB.Document _Doc = doc;
                Autodesk.Revit.ApplicationServices.Application _App = _Doc.Application;
                Autodesk.Revit.Creation.Application _CreatApp = _App.Create;

                string _ParameterName = NombreParametroCompartido.IxviRioGroupFile.ToString();//your parameter name
                string _GroupParameterName = NombreGrupoParametroCompartido.Version.ToString();//your group parameter name

                // The category is taken from a model group already in the document; see
                // GetCategory.
                Category _category = GetCategory(doc, BuiltInCategory.OST_IOSModelGroups);

                Autodesk.Revit.DB.CategorySet _CategorySet = _CreatApp.NewCategorySet();
                _CategorySet.Insert(_category);

                FicheroParametros shareParamFile = new FicheroParametros();

                if (shareParamFile.Crear())
                {
                    try
                    {
                        string anterior = "";
                        anterior = shareParamFile.Ruta != _App.SharedParametersFilename ? _App.SharedParametersFilename : "";
                        // SharedParametersFilename is an application-wide setting, so later
                        // shared-parameter reads in this session use this file.
                        _App.SharedParametersFilename = shareParamFile.Ruta;
                        DefinitionFile _myParameters = _App.OpenSharedParameterFile();
                        DefinitionGroup _myParametersGroup = null;
                        Definition _myParametersDefinition = null;

                        if (_myParameters != null)
                        {
                            // Groups[...] and Definitions[...] return null for an unknown name, so
                            // a missing group or definition skips the binding without an error.
                            _myParametersGroup = _myParameters.Groups[_GroupParameterName];

                            if (_myParametersGroup != null)
                            {
                                _myParametersDefinition = _myParametersGroup.Definitions[_ParameterName];
                            }
                        }

                        var isAllowedCat = _category.AllowsBoundParameters;


                        if (_myParameters != null && _myParametersGroup != null && _myParametersDefinition != null)
                        {
                            try
                            {
                                // A type binding stores the value per group type, which is why
                                // PonerGroupVersion passes the GroupType rather than a placed
                                // instance.
                                Autodesk.Revit.DB.TypeBinding _TypeBinding = _App.Create.NewTypeBinding(_CategorySet);

                                // Insert returns false when the definition is already bound.
                                // ReInsert then replaces the existing binding with this category
                                // set.
                                bool validRoom = doc.ParameterBindings.Insert(_myParametersDefinition, _TypeBinding, GroupTypeId.Data);

                                if (!validRoom)
                                {
                                    validRoom = doc.ParameterBindings.ReInsert(_myParametersDefinition, _TypeBinding, GroupTypeId.Data);
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                transaction.Commit();
            }
            // Runs after the commit, so the binding created above is in place before the value is
            // written.
            ParametroCompartido.EstablecerValor(elem, NombreParametroCompartido.IxviRioGroupFile.ToString(), groupVersionFile, uiApp, uiApp.ActiveUIDocument);
        }

        /// <summary>
        /// Returns the category of model groups as read from the first model group instance the
        /// collector finds. When the document holds no model group instance, the result is null.
        /// </summary>
        private static Category GetCategory(Autodesk.Revit.DB.Document doc, BuiltInCategory oST_IOSModelGroups)
        {
            Category cat = null;
            if (BuiltInCategory.OST_IOSModelGroups.Equals(BuiltInCategory.OST_IOSModelGroups))
            {
                FilteredElementCollector collector = GetElementsOfType(doc, typeof(Autodesk.Revit.DB.Group), BuiltInCategory.OST_IOSModelGroups);

                IList<Element> elements = collector.ToElements();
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
                    cat = doc.Settings.Categories[oST_IOSModelGroups];

                }
                catch (Exception)
                {
                    return cat;
                }
            }

            return cat;
        }

        /// <summary>
        /// Returns a collector that has not run yet; it holds elements of both the class and the
        /// category. The elements are gathered only when the caller enumerates it, as GetCategory
        /// does with ToElements.
        /// </summary>
        public static FilteredElementCollector GetElementsOfType(Autodesk.Revit.DB.Document doc, System.Type type, BuiltInCategory bic)
        {
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            collector.OfCategory(bic);
            collector.OfClass(type);

            return collector;
        }

        //hay que crear un doc temporal del grupo que voy a insertar como update 
        //al compartir el proyecto me actualizaria el grupo viejo y no me interesaria. es por eso que esta este codigo.
        private static ManageFamilyItem ActualizaNuevoGrupoTemporal(ManageFamilyItem manageFamilyItem, UIApplication uiapp, string filepath)
        {
            // Picks a group file, from the filepath argument or, when that is empty, an open-file
            // dialog. If the file's MD5 differs from the record, it registers the file through
            // InsertDocumentGroup, opens it detached and copies its group objects onto the
            // returned item. An identical MD5 shows an information message and returns null. A
            // cancelled dialog returns null without a message. The current user's row is looked up
            // first, and lookup errors are shown before the method continues.
            UIDocument activeDoc = uiapp.ActiveUIDocument;
            Autodesk.Revit.DB.Document doc = activeDoc.Document;
            Autodesk.Revit.DB.Document updatedDoc = null;

            ManageFamilyItem itemReturn = null;

            string userId = string.Empty;

            #region User Id
            string strUser = AppCore.getUser();
            if (String.IsNullOrEmpty(strUser))
            {
                // A second call is made when the first returns empty. If that is also empty, the
                // query runs with an empty email and finds no user.
                strUser = AppCore.getUser();
            }

            ManageUsers user = new ManageUsers();

            //Definimos la consulta a realizar.
            string consulta = "SELECT u.Id, u.Usuario, u.Email, u.Nombre, u.IdWordpress, u.IsAdmin, u.NumberManufacturerPermited, u.IsAuthorized FROM Users u";
            consulta += " WHERE u.Email = @Email";
            Dictionary<string, object> parametrosUsuario = new Dictionary<string, object>
            {
                { "@Email", strUser ?? string.Empty }
            };
            try
            {
                //Consultas.
                using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(consulta, parametrosUsuario, false))
                {
                    // Only the first matching user row is read, and a missing row leaves userId
                    // empty.
                    if (reader != null)
                    {
                        if (reader.Read())
                        {
                            user = cManageUsers.NewUser(reader);
                            userId = user.Id.ToString();
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Mensajes.MostrarError(exception);
            }
            #endregion


            // The dialog is shown only when no path was passed in, which is the first branch of
            // EditGroup.
            if (string.IsNullOrEmpty(filepath))
            {
                var openFileDialog1 = new WinForms.OpenFileDialog
                {
                    Filter = "Revit project files (*.rvt)|*.rvt"
                };

                // The last folder used is kept in the registry. When it is empty, the dialog
                // starts in FamilyFolder instead.
                string value = AppCore.GetValorRegistroString(@"SOFTWARE\IXVIRIO\UpdateBIM", "ultimaRutaArchivo");

                // FamilyFolder is created if missing, so the dialog's fallback start folder
                // exists.
                if (!Directory.Exists(Conexiones.FamilyFolder.ToString()))
                {
                    Directory.CreateDirectory(Conexiones.FamilyFolder.ToString());
                }


                if (!string.IsNullOrEmpty(Conexiones.FamilyFolder.ToString()))
                {
                    openFileDialog1.InitialDirectory = string.IsNullOrEmpty(value) ? Conexiones.FamilyFolder.ToString() : value;
                    openFileDialog1.Multiselect = false;

                    if (openFileDialog1.ShowDialog() == WinForms.DialogResult.OK)
                    {
                        value = Path.GetDirectoryName(openFileDialog1.FileName);
                        // The chosen folder is written back to the registry for the next dialog.
                        AppCore.SetValorRegistroString(@"SOFTWARE\IXVIRIO\UpdateBIM", "ultimaRutaArchivo", value);

                        if (openFileDialog1.FileNames.Length == 1)
                        {
                            filepath = openFileDialog1.FileName.ToString();
                        }

                    }
                }
            }

            if (!string.IsNullOrEmpty(filepath))
            {
                // The input object's DocumentRuta is overwritten before the MD5 check. The
                // caller's object therefore carries the new path even when this method returns
                // null.
                manageFamilyItem.DocumentRuta = filepath;
                string md5 = AppCore.CalculateMD5(manageFamilyItem.DocumentRuta);

                if (md5 != manageFamilyItem.MD5)
                {
                    //doc variants
                    itemReturn = cManageFamilyItem.InsertDocumentGroup(manageFamilyItem, false);

                    if (itemReturn != null)
                    {
                        OpenOptions openoptions = new OpenOptions();
                        ModelPath file = ModelPathUtils.ConvertUserVisiblePathToModelPath(filepath);
                        openoptions.DetachFromCentralOption = DetachFromCentralOption.DetachAndDiscardWorksets;

                        // Same version split as in EditGroup: 2022 to 2025 open by path, other
                        // versions detach and discard worksets.
                        if (uiapp.Application.VersionNumber == "2022" || uiapp.Application.VersionNumber == "2023" || uiapp.Application.VersionNumber == "2024" || uiapp.Application.VersionNumber == "2025")
                            updatedDoc = uiapp.Application.OpenDocumentFile(@filepath);
                        else
                            updatedDoc = uiapp.Application.OpenDocumentFile(file, openoptions);



                        if (updatedDoc != null && updatedDoc.IsValidObject)
                        {
                            var groupList = FamilyInteractions.GetRVTObjetosGrupo(updatedDoc, false);

                            if (groupList != null && groupList.Count > 0)
                            {
                                itemReturn.GroupObjects = groupList;
                            }

                            // The file is closed without saving once its group objects are read.
                            updatedDoc.Close(false);
                        }
                    }
                }
                else
                {
                    // Equal MD5 means the picked file is the version already stored, so nothing is
                    // registered and null is returned.
                    Mensajes.MostrarInfo(Conversion.Idioma("El grupo seleccionado es identico al existente en UpdateBIM. \nNo es necesario actualizar."));
                }
            }

            return itemReturn;
        }

        /// <summary>
        /// Registers a group name for a manufacturer with a generated text file as its data. An
        /// existing FamilyItem with that name is reused, unless it is not a group or it is a group
        /// with a stored document. The generated file is uploaded, then FamilyItem is inserted or
        /// updated and linked to manageFamilyClass. The current Revit version's Document row is
        /// either repointed to the new data or created and linked. Returns true only when a new
        /// FamilyItem_Document row was inserted; when an existing document is updated instead, the
        /// result stays false.
        /// </summary>
        internal static bool AltaNuevoGrupoTemporal(string item, string idManufacturer, ManageFamilyClass manageFamilyClass)
        {
            bool isInserted = false;
            Guid idItem = Guid.Empty;

            //Getting the id of the IdItem
            string sqlElement = "SELECT Id, IsGroup from FamilyItem WHERE Name = @Name AND IdManufacturer = @IdManufacturer";
            Dictionary<string, object> parametersElement = new Dictionary<string, object>
                {
                    { "@Name", item },
                    { "@IdManufacturer", idManufacturer },
                };
            try
            {
                using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(sqlElement, parametersElement, false))
                {
                    if (reader != null && reader.HasRows)
                    {
                        if (reader.Read())
                        {
                            idItem = (Guid)reader["Id"];
                            // The local is true when the stored IsGroup is NULL or false, and
                            // false when it is true. Tracing: NULL gives true, true gives !true =
                            // false, and false gives true. So the refusal below fires when the
                            // existing item is not flagged as a group.
                            bool isGroup = ((reader["IsGroup"] as bool?) == null ? true : (!(reader["IsGroup"] as bool?)).Value);
                            if (isGroup)
                            {
                                Mensajes.MostrarError(Conversion.Idioma("Ya existe una familia con ese nombre y no es un grupo."));
                                return false;
                            }
                            else if (!grupoBorrado(item, idManufacturer)) //no puede haber dos grupos con el mismo nombre
                            {
                                Mensajes.MostrarError(Conversion.Idioma("Ya existe un Grupo con ese nombre."));
                                return false;
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Mensajes.MostrarError(exception);
            }

            // The generated document is uploaded here, before the user check, so it is stored even
            // when no user id is found later.
            Guid idDocument = GenerarArchivoFicticio();


            Guid idItemInserted = Guid.Empty;
            Guid idDocumentInserted = Guid.Empty;
            string userId = string.Empty;

            #region User Id
            string strUser = AppCore.getUser();
            if (String.IsNullOrEmpty(strUser))
            {
                strUser = AppCore.getUser();
            }

            ManageUsers user = new ManageUsers();

            //Definimos la consulta a realizar.
            string consulta = "SELECT u.Id, u.Usuario, u.Email, u.Nombre, u.IdWordpress, u.IsAdmin, u.NumberManufacturerPermited, u.IsAuthorized FROM Users u";
            consulta += " WHERE u.Email = @Email";
            Dictionary<string, object> parametrosUsuario = new Dictionary<string, object>
            {
                { "@Email", strUser ?? string.Empty }
            };
            try
            {
                //Consultas.
                using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(consulta, parametrosUsuario, false))
                {
                    if (reader != null)
                    {
                        if (reader.Read())
                        {
                            user = cManageUsers.NewUser(reader);
                            userId = user.Id.ToString();
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Mensajes.MostrarError(exception);
            }
            #endregion

            // Without a user id nothing is written to FamilyItem or Document, and the method
            // returns false.
            if (!string.IsNullOrEmpty(userId))
            {
                if (idItem != Guid.Empty)
                {
                    // An existing item keeps its id. Its name and manufacturer are rewritten and
                    // Obsoleto and IsPublished are set to false.
                    sqlElement = "UPDATE FamilyItem SET    Name = @Name   ,IdManufacturer = @IdManufacturer   ,Obsoleto = @Obsoleto   ,IsPublished = @IsPublished WHERE Id = '" + idItem.ToString() + "'";
                }
                else
                {
                    // OUTPUT inserted.Id makes the INSERT return the new row's Guid through the
                    // reader.
                    sqlElement = "INSERT INTO FamilyItem (Name, IdManufacturer, Obsoleto, IsPublished, IsMaterial, IsGroup) OUTPUT inserted.Id VALUES (@Name, @IdManufacturer, @Obsoleto, @IsPublished, @IsMaterial, @IsGroup)";
                }


                parametersElement = new Dictionary<string, object>
                {
                    { "@Name", item },
                    { "@IdManufacturer", idManufacturer },
                    { "@Obsoleto", false },
                    { "@IsPublished", false },
                    { "@IsMaterial", false },
                    { "@IsGroup", true },
                };
                try
                {
                    using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(sqlElement, parametersElement, false))
                    {
                        if (reader != null)
                        {
                            // For the UPDATE path the known id is reused; there is no row to read.
                            if (idItem != Guid.Empty)
                            {
                                idItemInserted = idItem;
                            }
                            else if (reader.Read())
                            {
                                idItemInserted = (Guid)reader["Id"];
                            }
                            reader.Close();
                        }
                    }
                }
                catch (Exception exception)
                {
                    Mensajes.MostrarError(exception);
                }


                if (idItemInserted != Guid.Empty)
                {
                    // Links the item to the chosen family class; the result of this insert is not
                    // checked.
                    sqlElement = "INSERT INTO FamilyClass_FamilyItem (IdFamilyClass, IdFamilyItem) VALUES (@IdFamilyClass, @IdFamilyItem)";
                    parametersElement = new Dictionary<string, object>
                    {
                        { "@IdFamilyClass", manageFamilyClass.Id },
                        { "@IdFamilyItem",  idItemInserted}
                    };

                    try
                    {
                        using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(sqlElement, parametersElement, false))
                        {
                            if (reader != null)
                            {
                                if (reader.RecordsAffected > 0)
                                {
                                    reader.Close();
                                }
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        Mensajes.MostrarError(exception);
                    }


                    Guid idDocumentReady = Guid.Empty;

                    // Thanks to &&, only an existing item looks up its document for the running
                    // Revit version. A found id switches to the update path.
                    if (idItem != Guid.Empty && cManageFamilyItem.GetIdDocumentFromFamily(out idDocumentReady, idItem, App.Application.VersionNumber, false))
                    {
                        // The existing document row is pointed at the generated data and given the
                        // marker MD5 that EditGroup checks to decide whether to ask the user for a
                        // file.
                        sqlElement = "UPDATE Document SET MD5 = 'ARCHIVOPLANTILLA', IdData = @IdData WHERE Id = @IdDocument";
                        parametersElement = new Dictionary<string, object>
                        {
                            { "@IdData", idDocument},
                            { "@IdDocument", idDocumentReady },
                        };
                    }
                    else
                    {
                        //Creation of document version
                        sqlElement = "INSERT INTO Document (Name, MD5, IdData, VersionRevit, IsInsertable) OUTPUT inserted.Id VALUES (@Name, @MD5, @IdData, @VersionRevit, @IsInsertable)";
                        parametersElement = new Dictionary<string, object>
                        {
                            { "@Name", item + ".RVT" },
                            { "@MD5", "ARCHIVOPLANTILLA" },
                            { "@IdData", idDocument },
                            { "@VersionRevit", App.Application.VersionNumber },
                            { "@IsInsertable", false }
                        };
                    }

                    try
                    {
                        using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(sqlElement, parametersElement, false))
                        {
                            if (reader != null)
                            {
                                // A non-empty idDocumentReady means the update path ran, so its id
                                // is reused instead of reading OUTPUT.
                                if (idDocumentReady != Guid.Empty)
                                {
                                    idDocumentInserted = idDocumentReady;
                                }
                                else if (reader.Read())
                                {
                                    idDocumentInserted = (Guid)reader["Id"];
                                }
                            }
                            else
                            {
                                // A null reader is treated as a failed write and ends the method
                                // with false, for both the insert and the update path.
                                Mensajes.MostrarError(("Se ha producido un error y no se ha insertado el registro."));
                                return false;
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        Mensajes.MostrarError(exception);
                    }




                    // The link row is added only for a newly inserted document. An updated
                    // document is already linked to the item.
                    if (idDocumentReady == Guid.Empty && idDocumentInserted != Guid.Empty)
                    {
                        isInserted = false;

                        //Recording relation FamilyItem - Document with its UserId
                        sqlElement = "INSERT INTO FamilyItem_Document (IdFamilyItem, IdDocument, FechaAlta, UsuarioAlta) VALUES (@IdFamilyItem, @IdDocument, GETDATE(), @UsuarioAlta)";
                        parametersElement = new Dictionary<string, object>
                    {
                        { "@IdFamilyItem", idItemInserted },
                        { "@IdDocument", idDocumentInserted },
                        { "@UsuarioAlta", userId }
                    };
                        try
                        {
                            using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(sqlElement, parametersElement, false))
                            {
                                if (reader != null && reader.RecordsAffected > 0)
                                {

                                    isInserted = true;
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            Mensajes.MostrarError(exception);
                        }
                    }
                }
            }

            return isInserted;
        }

        /// <summary>
        /// Groups the given elements of the active document into a new model group and renames its
        /// type to nameGroup, in one transaction. On any exception the transaction is rolled back
        /// and the message shown in a TaskDialog. The returned value is whatever group was assigned
        /// before the failure, or null when NewGroup itself failed.
        /// </summary>
        internal static Group CrearGrupo(List<Element> elementEnGrupo, UIApplication uiapp, string nameGroup)
        {
            Group group = null;
            UIDocument activeDoc = uiapp.ActiveUIDocument;
            Autodesk.Revit.DB.Document doc = activeDoc.Document;

            using (Transaction trans = new Transaction(doc, "Create Group"))
            {
                trans.Start();
                try
                {
                    List<ElementId> idsToSelect = new List<ElementId>();
                    foreach (Element currentGroup in elementEnGrupo)
                    {
                        idsToSelect.Add(currentGroup.Id);
                    }

                    // NewGroup takes element ids, so the elements are reduced to their ids first.
                    // Duplicate elements give duplicate ids in the list.
                    group = doc.Create.NewGroup(idsToSelect);

                    GroupType gt = group.GroupType;


                    // A name already used by another group type makes the setter throw, which
                    // lands in the catch below.
                    gt.Name = nameGroup;



                    trans.Commit();

                    return group;
                }
                catch (Exception e)
                {
                    trans.RollBack();
                    TaskDialog.Show("Error", e.Message);
                }
            }
            return group;
        }
        /// <summary>
        /// For each group type, takes the first placed instance named nameGroup. It writes
        /// Variables.GroupVersionFile into the type's parameter, places a fresh instance of the
        /// same type through ColocarGrupo, and deletes the old instance once the new one is placed.
        /// The break only leaves the inner loop, so matching instances of other group types are
        /// processed too.
        /// </summary>
        internal static void PonerGroupVersion(UIApplication uiapp, string nameGroup)
        {
            Autodesk.Revit.DB.Document doc = App.Document;
            List<Autodesk.Revit.DB.GroupType> groups = new FilteredElementCollector(doc)
                .OfClass(typeof(Autodesk.Revit.DB.GroupType))
                .Cast<Autodesk.Revit.DB.GroupType>()
                .ToList();

            List<GroupClass> gruposInfo = new List<GroupClass>();

            foreach (var grupo in groups)
            {
                foreach (var groupInstance in grupo.Groups)
                {
                    if (groupInstance.Name == nameGroup)  //encontrado
                    {
                        // The instance is re-read from the document to confirm it still exists
                        // before anything is changed.
                        Element element = doc.GetElement(groupInstance.Id);
                        {
                            if (element != null && element.IsValidObject)
                            {
                                // The GroupType is passed rather than the instance because the
                                // parameter is bound as a type parameter.
                                insertGroupVersion(grupo, Variables.GroupVersionFile, doc);

                                ElementId elementId = groupInstance.Id;
                                // The new instance is placed before the old one is deleted, so the
                                // group type still has an instance while it is being placed. The old
                                // one is deleted only when a new one was placed.
                                int instanciasAntes = grupo.Groups.Size;
                                ColocarGrupo(grupo, uiapp);
                                // With one instance before placement and two after, the old one is
                                // deleted. When placement is refused, for example in a non-plan
                                // view, the count is unchanged and the old instance stays.
                                if (grupo.Groups.Size > instanciasAntes)
                                {
                                // Deletion runs in its own transaction, after the ones
                                // ColocarGrupo opened and committed.
                                using (Transaction trans = new Transaction(doc, "Create Group"))
                                {
                                    trans.Start();
                                    doc.Delete(elementId);
                                    trans.Commit();
                                }
                                }
                            }
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Places an instance of groupType at the centre of the active view's visible area, moves
        /// it to the view's level, selects it, and records an insertion metric. Only floor plans
        /// are accepted; other views get an error message and nothing is placed. Placing, levelling
        /// and selecting each run in their own transaction, and their exceptions are swallowed. A
        /// failed placement therefore leaves grp null, and the later steps skip their work.
        /// </summary>
        public static void ColocarGrupo(Autodesk.Revit.DB.GroupType groupType, UIApplication uiapp)
        {
            if (groupType != null && groupType.IsValidObject)
            {
                try
                {
                    View actView = uiapp.ActiveUIDocument.Document.ActiveView;
                    if (actView != null && actView.ViewType != ViewType.FloorPlan)
                    {
                        Mensajes.MostrarError("There is no Group that can be placed in the current view.");
                    }
                    else
                    {

                        UIDocument uidoc = uiapp.ActiveUIDocument;
                        UIView uiview = null;
                        IList<UIView> uiviews = uidoc.GetOpenUIViews();
                        // The open UI views are searched for the one showing the active view,
                        // since zoom corners are only available through UIView.
                        foreach (UIView uiv in uiviews)
                        {
                            if (uiv.ViewId.Equals(actView.Id))
                            {
                                uiview = uiv;
                                break;
                            }
                        }
                        Autodesk.Revit.DB.Rectangle rec = uiview.GetWindowRectangle();
                        IList<XYZ> cornersViewCoordinates = uiview.GetZoomCorners();
                        XYZ p1 = cornersViewCoordinates[0];
                        XYZ p2 = cornersViewCoordinates[1];
                        XYZ v = p2 - p1;
                        // The midpoint of the two zoom corners: corners (0,0,0) and (10,6,0) give
                        // v = (10,6,0) and midView = (5,3,0).
                        XYZ midView = p1 + 0.5 * v;

                        Group grp = null;

                        try
                        {
                            using (Transaction trans = new Transaction(uiapp.ActiveUIDocument.Document, "place goup"))
                            {
                                trans.Start();
                                // PlaceGroup needs an open transaction; if it throws, grp stays
                                // null.
                                grp = uiapp.ActiveUIDocument.Document.Create.PlaceGroup(midView, groupType);
                                trans.Commit();
                            }
                        }
                        catch (Exception ex)
                        {

                        }



                        try
                        {
                            using (Transaction trans = new Transaction(uiapp.ActiveUIDocument.Document, "move level"))
                            {
                                trans.Start();
                                if (grp != null && grp.IsValidObject)
                                {
                                    Autodesk.Revit.DB.Document doc = uiapp.ActiveUIDocument.Document;
                                    View v2 = doc.ActiveView;
                                    // GenLevel is null for views not tied to a level, and then the
                                    // level step is skipped.
                                    Level level = v2.GenLevel;

                                    // Get the level element id to move the group to
                                    ElementId levelElementId;
                                    if (level != null)
                                    {
                                        levelElementId = level.Id;

                                        // The group's base level is set through
                                        // SCHEDULE_BASE_LEVEL_PARAM. Regenerate then updates the
                                        // model before the transaction commits.
                                        Autodesk.Revit.DB.Parameter offsetParameter = grp.get_Parameter(BuiltInParameter.SCHEDULE_BASE_LEVEL_PARAM);
                                        if (offsetParameter != null)
                                        {
                                            offsetParameter.Set(levelElementId);
                                            uiapp.ActiveUIDocument.Document.Regenerate();
                                        }
                                    }
                                }
                                trans.Commit();
                            }
                        }
                        catch (Exception exception)
                        { }

                        try
                        {
                            using (Transaction trans = new Transaction(uiapp.ActiveUIDocument.Document, "move goup"))
                            {
                                trans.Start();
                                Selection sel = uiapp.ActiveUIDocument.Selection;
                                if (sel != null && grp != null && grp.IsValidObject)
                                {
                                    ICollection<ElementId> idsToSelect = new List<ElementId> { grp.Id };
                                    // The new group is made the current selection so the user sees
                                    // which instance was placed.
                                    sel.SetElementIds(idsToSelect);
                                }
                                trans.Commit();
                            }

                            if (Variables.GroupVersionFile != null)
                            {
                                // Records one insertion for the version string. Index 1 of the '_'
                                // split is the item id, as written by ActualizarGrupoYaInsertado.
                                // A string that does not parse makes Guid.Parse throw, which the
                                // surrounding catch swallows.
                                Consultas.InsertMetricaInsercionGrupo(Variables.GroupVersionFile, 1, IxviRio.UpdateBIM.Auth.Wordpress.User.id, Guid.Parse(Variables.GroupVersionFile.Split('_')[1]));
                            }

                        }
                        catch (Exception exception)
                        { }
                    }

                }
                catch (Exception exception)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Returns false when at least one group row with this name and manufacturer links to a
        /// document whose IdData is not null, meaning the group has stored data. Returns true
        /// otherwise, including when the query throws, after the error is shown.
        /// </summary>
        private static bool grupoBorrado(string item, string idManufacturer)
        {
            string consulta = "SELECT FamilyItem.Id from FamilyItem INNER JOIN FamilyItem_Document ON FamilyItem_Document.IdFamilyItem = FamilyItem.Id INNER JOIN Document ON Document.Id = FamilyItem_Document.IdDocument WHERE FamilyItem.Name = @Name AND IdManufacturer = @IdManufacturer AND IsGroup = @IsGroup AND Document.IdData IS NOT NULL";
            Dictionary<string, object> parameters = new Dictionary<string, object>
            {
                { "@Name", item },
                { "@IdManufacturer", idManufacturer},
                { "@IsGroup", true }
            };

            try
            {
                using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(consulta, parameters, false))
                {
                    if (reader != null && reader.HasRows)
                    {
                        return false;
                    }
                }
            }
            catch (Exception exception)
            {
                Mensajes.MostrarError(exception);
            }

            return true;
        }

        /// <summary>
        /// Writes a small fixed text file to the temp folder the first time, and reuses it on later
        /// calls. It then uploads the file through Consultas.InsertDocument, whose returned id
        /// becomes Document.IdData for a newly registered group. If writing the file fails, a
        /// message is shown and the upload is still attempted with the same path.
        /// </summary>
        private static Guid GenerarArchivoFicticio()
        {
            Guid guid = Guid.Empty;

            string tempPath = Path.GetTempPath();
            string filePath = Path.Combine(tempPath, "updatebimfiletemp.txt");
            if (!File.Exists(filePath))
            {
                try
                {
                    using (FileStream fs = File.Create(filePath))
                    {
                        //Content to place on file
                        byte[] info = new UTF8Encoding(true).GetBytes("template file to updatebim group");

                        fs.Write(info, 0, info.Length);
                    }
                }
                catch (Exception e)
                {
                    Mensajes.MostrarError(Conversion.Idioma("Problema con el proceso del grupo"));
                }
            }


            // guid is passed by ref starting empty, and the returned value is the one kept.
            guid = Consultas.InsertDocument(filePath, ref guid);

            return guid;
        }

        /// <summary>
        /// Replaces an item's stored group objects: all rows for IdItem are deleted first, then the
        /// new list is inserted. Reversing the two calls would delete the rows just inserted.
        /// </summary>
        internal static void ActualizarBD(List<UpdateBIM.Core.Model.FamilyItemGroupObject> familyItemGroupObject, Guid IdItem)
        {
            cFamilyItemGroupObject.DeleteGroup_byFamilyItem(IdItem);
            cFamilyItemGroupObject.InsertGroupObjects(familyItemGroupObject, IdItem);
        }

        /// <summary>
        /// Keeps only entries that have a version string and are marked actualizar, then shows the
        /// update form modally with them and returns its GrupoActualizado. Reassigning the
        /// parameter does not change the caller's list, and the form is shown even when the
        /// filtered list is empty.
        /// </summary>
        internal static bool ActualizarGrupos(List<GroupUpdate> groupstoUpdate)
        {
            groupstoUpdate = groupstoUpdate.Where(x => !string.IsNullOrEmpty(x.version) && x.actualizar).ToList();

            using (FrmActualizarGrupos element = new FrmActualizarGrupos(groupstoUpdate))
            {
                element.ShowDialog();
                return element.GrupoActualizado;
            }
        }
    }
}

/*
 * Turns a set of Revit element ids into document records for elements whose type carries a
 * version-file value, or, for groups, whose group type carries a group-file value. It also looks
 * up and downloads the attachments tied to such a value. Analizar reads each element's type
 * parameter, checks the value with ExisteTypoEnUpdateBIM, and queues elements with unknown values
 * for parameter cleanup through the window's request. BuscarDocumentos and DownloadTexturas both
 * split a value of the form familyGuid_buildGuid and query attachments by family. DownloadTexturas
 * takes that value from the shared Variables.versionFileInProcess map.
 */
using IxviRio.UpdateBIM.Core;
using Autodesk.Revit.DB;
using IxviRio.UpdateBIM.Core.Model;
using IxviRio.UpdateBIM.Core.Model.Repositories;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IxviRio.UpdateBIM.Revit.Documentos
{
    internal class AnalizarDocumentosEnObjetos
    {
        public static string vFile = string.Empty;
        public static string typeN = string.Empty;

        //Comprobar el valor del parámetro version file para comprobar si el elemento es UpdateBim y si lo es, mostrar los documentos
        public static List<Model_Document> Analizar(ICollection<ElementId> ids, MainWindow window)
        {
            // Set when the current element's tag has no matching type in the catalogue; that
            // element is then not added to the result.
            bool typo = false;
            List<Model_Document> models = new List<Model_Document>();
            // Holds keys of the form version_typeName so that each type is checked only once. A
            // later instance of the same type skips the check but keeps its value and is still
            // added to the result.
            List<string> values = new List<string>();

            foreach (ElementId id in ids)
            {
                // An exception for one element is swallowed so the remaining ids are still
                // processed.
                try
                {
                    string graphiclevelcontent = string.Empty;
                    // The flag is declared outside the loop, so it must be reset for each element.
                    typo = false;
                    Element element = App.Document.GetElement(id) as Element;
                    //Primero miro si el elemento es uno cualquiera (para cuando son todos los elementos de una categoría) y el elemento tiene dentro un tipo, ese tipo es el que tiene como lvl un graphic level
                    if (element != null && element.IsValidObject)
                    {
                        ElementType type = App.Document.GetElement(element.GetTypeId()) as ElementType;
                        if (type != null && type.IsValidObject)
                        {
                            graphiclevelcontent = type.ObtenerValorComoString(NombreParametroCompartido.IxviRioVersionFile.ToString());
                            // For example, the value "F_B" on type "Wall 200" gives the key
                            // "F_B_Wall 200".
                            if (!string.IsNullOrEmpty(graphiclevelcontent) && !values.Contains(graphiclevelcontent + "_" + type.Name))
                            {
                                // On an unknown value the element is queued and a cleanup request
                                // is raised, once for every such element. The cleared value still
                                // lets the group fallback below run, but the flag keeps the
                                // element out of the result.
                                if (!element.ExisteTypoEnUpdateBIM(graphiclevelcontent))
                                {
                                    typo = true;
                                    graphiclevelcontent = "";
                                    Variables.ElementosParaEliminarParametrosMDN.Add(element);
                                    window.Request.Make(RequestId.LimpiarParametrosTyposDuplicados); //con esto lanzo la eliminación de estos parámetros!
                                }
                                // Only known values are recorded, so every instance of an unknown
                                // type is checked and queued again.
                                if (!string.IsNullOrEmpty(graphiclevelcontent) && type != null && type.IsValidObject)
                                {
                                    values.Add(graphiclevelcontent + "_" + type.Name);
                                }
                            }
                        }

                        //Si no contiene un valor en un tipo, compruebo que sea un grupo, que si será uno si o si
                        if (string.IsNullOrEmpty(graphiclevelcontent))
                        {
                            // Groups have no version value on their type, so the group-file
                            // parameter of the group type is read instead.
                            Group elementGroup = element as Group;
                            if (elementGroup != null)
                            {
                                graphiclevelcontent = (App.Document.GetElement(elementGroup.GetTypeId()) as GroupType).ObtenerValorComoString(NombreParametroCompartido.IxviRioGroupFile.ToString());
                            }
                        }
                    }

                    //Compruebo que los elementos no están vacíos e inválidos y con datos de version file, además de comprobar que no es un elemento tipo
                    if (element != null && element.IsValidObject && !string.IsNullOrEmpty(graphiclevelcontent) && !typo)
                    {
                        Model_Document model = new Model_Document();

                        //Esto es para obtener el tipo de familia de la categoria y el tipo de familia que se pueden usar
                        FamilyInstance familyInstance = element as FamilyInstance;
                        // Family instances take the family name from their symbol; other elements
                        // fall back to the category name as the family name.
                        if (familyInstance != null && familyInstance.IsValidObject)
                        {
                            model.NameType = element.Name;
                            model.NameFamily = familyInstance.Symbol.FamilyName;
                        }
                        else if(!string.IsNullOrEmpty(element.Name))
                        {
                            model.NameType = element.Name;
                            if(element.Category != null && !string.IsNullOrEmpty(element.Category.Name))
                            {
                                model.NameFamily = element.Category.Name;
                            }
                        }
                        if (element.Category != null)
                        {
                            model.Category = element.Category;
                        }
                        model.Element = element;
                        model.Version = graphiclevelcontent;
                        // Whichever branch ran above, NameType ends up as the element name.
                        model.NameType = element.Name;
                        values.Add(model.Version);

                        models.Add(model);
                    }
                }
                catch (Exception) { }
            }

            return models;
        }

        /// <summary>
        /// Splits the value on '_': "F_B" gives the family id F and the build id B. A null or empty
        /// value, or a failed query, returns an empty list. A value without '_' or with a part that
        /// is not a GUID throws here, since nothing catches it.
        /// </summary>
        internal static List<DocumentAttachment> BuscarDocumentos(string version, string nameType)
        {
            if (!string.IsNullOrEmpty(version))
            {
                string[] values = version.Split('_');
                Guid idBuild = new Guid(values[1].ToString());
                Guid idFamily = new Guid(values[0].ToString());

                // Empty GUIDs skip the query and fall through to the empty list.
                if (idBuild != Guid.Empty && idFamily != Guid.Empty)
                {
                    if (cDocumentAttachment.SelectDocumentAttachments_ByFamily(out List<DocumentAttachment> retorno, idBuild, idFamily, nameType))
                    {
                        return retorno;
                    }
                }
            }
            return new List<DocumentAttachment>();
        }

        /// <summary>
        /// Finds the attachment named like textura among those of the version file in process and
        /// stores its data in the manufacturer's folder. Any error is swallowed.
        /// </summary>
        internal static void DownloadTexturas(string textura)
        {
            try
            {
                if (Variables.versionFileInProcess.Count > 0 && !string.IsNullOrEmpty(textura))
                {
                    string key = string.Empty;
                    string nameType = string.Empty;
                    // Only the last pair enumerated is kept, so with several entries in process
                    // only one is used.
                    foreach (KeyValuePair<string, string> item in Variables.versionFileInProcess)
                    {
                        key = item.Key;
                        nameType = item.Value;
                    }
                    string[] values = key.Split('_');
                    Guid idBuild = new Guid(values[1].ToString());
                    Guid idFamily = new Guid(values[0].ToString());

                    if (idBuild != Guid.Empty && idFamily != Guid.Empty)
                    {
                        if (cDocumentAttachment.SelectDocumentAttachments_ByFamily(out List<DocumentAttachment> retorno, idBuild, idFamily, nameType))
                        {
                            foreach (var item in retorno)
                            {
                                // Names are compared without regard to case.
                                if (item.Name.ToUpper() == textura.ToUpper())
                                {
                                    IxviRio.UpdateBIM.Manage.Model.Repositories.cManageManufacturer.SelectNameById(out string nameManufacturer, item.IdManufacturer);
                                    // For example, FamilyFolder plus manufacturer "M" and
                                    // attachment "wood.png" gives FamilyFolder\M\wood.png.
                                    string path = Path.Combine(Conexiones.FamilyFolder, nameManufacturer, item.Name);

                                    // A local copy whose MD5 differs from the stored hash is
                                    // deleted before saving. A matching copy is left in place, and
                                    // the save below still runs.
                                    if (File.Exists(path) && AppCore.CalculateMD5(path) != item.MD5)
                                    {
                                        File.Delete(path);
                                    }

                                    // Only attachments with a data id are saved. The file name
                                    // comes from the textura argument rather than from the
                                    // attachment's own name.
                                    if (item.IdData != Guid.Empty)
                                    {
                                        Consultas.SaveDocument(item.IdData, Path.GetDirectoryName(path), Path.GetFileName(textura), "Data", "DocumentData", "Id");
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            { }
        }
    }
}

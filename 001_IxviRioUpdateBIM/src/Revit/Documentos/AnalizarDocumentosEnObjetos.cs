/*
 * Builds document records for Revit elements that carry an update-tracking file version, and
 * fetches attachments and texture files for those versions. Analizar reads each element's type
 * parameter, or its group type's parameter as a fallback, and drops elements whose type is no
 * longer known to UpdateBIM, queuing them for parameter cleanup. The version string holds two
 * GUIDs joined by an underscore, file first and family second. BuscarDocumentos and
 * DownloadTexturas split that string to query attachments by family; DownloadTexturas takes it
 * from the shared Variables.versionFileInProcess.
 */
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Core.Model;
using IxviRio.UpdateBIM.Core.Model.Repositories;
using IxviRio.UpdateBIM.Manage.Model.Repositories;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.IO;

namespace IxviRio.UpdateBIM.Revit.Documentos
{
    internal class AnalizarDocumentosEnObjetos
    {
        public static string vFile = string.Empty;
        public static string typeN = string.Empty;

        /// <summary>
        /// Returns one Model_Document for each element in ids that is still valid, has a non-empty
        /// version and was not flagged. Any exception on one element is swallowed, so that element
        /// is skipped and the loop goes on.
        /// </summary>
        public static List<Model_Document> Analizar(ICollection<ElementId> ids, MainWindow window)
        {
            Boolean fueEliminado = false;
            // Holds "version_typeName" keys so that the ExisteTypoEnUpdateBIM lookup runs once per
            // type. Later elements of a type already seen keep their version without being checked
            // again.
            List<String> fileVersionAlreadyInProcess = new List<String>();

            List<Model_Document> lst = new List<Model_Document>();
            foreach (ElementId item in ids)
            {
                try
                {
                    String vFile = string.Empty;
                    fueEliminado = false;
                    Autodesk.Revit.DB.Element itm = App.Document.GetElement(item);
                    if (itm != null && itm.IsValidObject)
                    {


                        Element v = App.Document.GetElement(itm.GetTypeId());
                        if (v is Autodesk.Revit.DB.ElementType v2 && v2.IsValidObject)
                        {
                            vFile = ParametroCompartido.ObtenerValorComoString(v2, NombreParametroCompartido.IxviRioVersionFile.ToString());
                            if (!string.IsNullOrEmpty(vFile) && !fileVersionAlreadyInProcess.Contains(vFile + "_" + v2.Name))
                            {
                                // A type missing from UpdateBIM clears vFile and sets the flag.
                                // The group fallback below may still fill vFile, but the flag
                                // keeps the element out of the result.
                                if (!ParametroCompartido.ExisteTypoEnUpdateBIM(itm, vFile)) //BIM360 elimina parámetro "MDN_Version_Tipo" del Typo, así que lo borro todo
                                {  
                                    // This flag keeps the current element out of the result.
                                    fueEliminado = true;
                                    vFile = "";
                                    Variables.ElementosParaEliminarParametrosMDN.Add(itm);
                                    // Cleanup is deferred. The element is queued in Variables and
                                    // a request is raised through the window rather than being
                                    // handled inline.
                                    window.Request.Make(RequestId.LimpiarParametrosTyposDuplicados);
                                }

                                // The key is recorded only when the type passed the existence
                                // check, so a failing type is checked again for each of its
                                // elements.
                                if (!string.IsNullOrEmpty(vFile) && v is Autodesk.Revit.DB.ElementType v3 && v3.IsValidObject)
                                {
                                    fileVersionAlreadyInProcess.Add(vFile + "_" + v2.Name);
                                }
                            }
                        }

                        if (string.IsNullOrEmpty(vFile))
                        { 
                            // Fallback used only when the element type gave no version, or it was
                            // cleared above. Groups read the version from their GroupType
                            // parameter instead.
                            if (itm is Autodesk.Revit.DB.Group group)
                            {
                                var v4 = App.Document.GetElement(group.GetTypeId()) as GroupType;
                                vFile = ParametroCompartido.ObtenerValorComoString(v4, NombreParametroCompartido.IxviRioGroupFile.ToString());
                            }
                        }
                    }

                    // Only tagged elements are kept. An element whose type was flagged above is
                    // excluded.
                    if (itm != null && itm.IsValidObject && !string.IsNullOrEmpty(vFile) && !fueEliminado)
                    {
                        Model_Document modelDocument = new Model_Document();
                        // Family instances take the family name from their symbol; other elements
                        // use the category name, when present, as the family name.
                        if (itm is FamilyInstance fi && fi.IsValidObject)
                        {
                            modelDocument.NameType = itm.Name;
                            modelDocument.NameFamily = (fi.Symbol as ElementType).FamilyName;
                        }
                        else
                        {
                            if(!string.IsNullOrEmpty(itm.Name))
                            {
                                modelDocument.NameType = itm.Name;

                                if (itm.Category != null) { 
                                    if (!string.IsNullOrEmpty(itm.Category.Name))
                                    {
                                        modelDocument.NameFamily = itm.Category.Name;
                                    }
                                }
                            }
                        }

                        if(itm.Category != null)
                        {
                            modelDocument.Category = itm.Category;
                        }

                        modelDocument.Element = itm;
                        modelDocument.Version = vFile;

                        // NameType ends up as the element name in every branch, since this
                        // assignment runs for every kept element.
                        modelDocument.NameType = itm.Name;
                        
                        fileVersionAlreadyInProcess.Add(modelDocument.Version);
                        lst.Add(modelDocument);
                    }
                }
                catch (Exception)
                {
                }
            }

            return lst;
        }

        /// <summary>
        /// For a version "A_B", idFile is A and idFam is B. The string must split into at least two
        /// parts that parse as GUIDs, otherwise this throws to the caller. It returns an empty list
        /// when the version is empty, either GUID is empty, or the lookup reports failure.
        /// </summary>
        internal static List<DocumentAttachment> BuscarDocumentos(string version, string nameType)
        {

            if (!string.IsNullOrEmpty(version))
            {
                string[] parts = version.Split('_');

                Guid idFam = new Guid(parts[1].ToString());
                Guid idFile = new Guid(parts[0].ToString());

                if (idFam != Guid.Empty && idFile != Guid.Empty)
                {
                    List<DocumentAttachment> Doc = new List<DocumentAttachment>();
                    if (cDocumentAttachment.SelectDocumentAttachments_ByFamily(out Doc, idFam, idFile, nameType))
                    {
                        return Doc;
                    }
                }
            }
            return new List<DocumentAttachment>();
        }

        /// <summary>
        /// Exceptions are swallowed, so a failed download ends silently.
        /// </summary>
        internal static void DownloadTexturas(string textura) 
        {
            try
            {
                if (Variables.versionFileInProcess.Count > 0)
                {
                    if (!string.IsNullOrEmpty(textura))
                    {
                        string idType = string.Empty;
                        string typeName = string.Empty;
                        // Only the last entry of versionFileInProcess is kept, so the texture is
                        // searched under that single version and type name.
                        foreach (var item in Variables.versionFileInProcess)
                        {
                            idType = item.Key;
                            typeName = item.Value;
                        }

                        string[] parts = idType.Split('_');

                        Guid idFam = new Guid(parts[1].ToString());
                        Guid idFile = new Guid(parts[0].ToString());

                        if (idFam != Guid.Empty && idFile != Guid.Empty)
                        {                            
                            List<DocumentAttachment> Doc = new List<DocumentAttachment>();
                            if (cDocumentAttachment.SelectDocumentAttachments_ByFamily(out Doc, idFam, idFile, typeName)) 
                            {
                                foreach (var item in Doc)
                                {
                                    // Names are compared case-insensitively by uppercasing both
                                    // sides.
                                    if (item.Name.ToUpper() == textura.ToUpper())
                                    {
                                        string nameFabricante = string.Empty;
                                        cManageManufacturer.SelectNameById(out nameFabricante, item.IdManufacturer);

                                        string pathLocal = System.IO.Path.Combine(Core.Conexiones.FamilyFolder, nameFabricante, item.Name);

                                        // An existing local copy is kept only when its MD5 matches
                                        // the attachment's; a stale copy is deleted before it is
                                        // saved again.
                                        if (File.Exists(pathLocal))
                                        {
                                            var md5 = AppCore.CalculateMD5(pathLocal);
                                            if (md5 != item.MD5)
                                            {
                                                File.Delete(pathLocal);
                                            }
                                        }

                                        if (item.IdData != Guid.Empty)
                                        {
                                            // The file is saved next to pathLocal, but under the
                                            // file name taken from textura rather than the
                                            // attachment name.
                                            Core.Consultas.SaveDocument(item.IdData, Path.GetDirectoryName(pathLocal), Path.GetFileName(textura), "Data", "DocumentData", "Id");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                return;
            }
        }
    }
}

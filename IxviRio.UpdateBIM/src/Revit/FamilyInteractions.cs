/*
 * Moves catalogue content between a repository and Revit documents, in both directions. For
 * insertion, GetRfaFromBD keeps a local copy of each file in step with the stored MD5.
 * LoadFamilia, LoadProject and LoadProjectMaterial then compare the incoming version string with
 * the stamp already stored in IxviRioVersionFile or IxviRioVersionFile2, and either keep the
 * project's copy, reload it, copy it in or restamp it. ActivateFamilySymbol, InsertFamilySymbol
 * and InsertElementType place the result and log it through Consultas.InsertRegistro. For upload,
 * AnalizarCarpeta walks a folder tree and AnalizarDocumento opens each .rfa or .rvt; the Get*
 * helpers gather types, parameters, .txt type catalogues, classification and preview images into a
 * ManageFamilyItem that the repository classes insert or update. Version strings have three
 * underscore-separated segments (manufacturer, item and checksum), and most decisions compare one
 * of those segments.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Xml.Linq;
using IxviRio.UpdateBIM.Manage.Model.Repositories;
using System.IO;
using System.Windows.Media.Imaging;
using IxviRio.UpdateBIM.Manage.Model;
using System.Runtime;
using IxviRio.UpdateBIM.Core;
using System.Net.Configuration;
using System.Data;
using IxviRio.UpdateBIM.Revit.VersionParameter;
using System.Configuration;
using Microsoft.VisualBasic.FileIO;
using System.Drawing;
using System.Drawing.Imaging;
using IxviRio.UpdateBIM.Revit.ContentManager;
using 
    IxviRio.UpdateBIM.Auth.Wordpress;
using IxviRio.UpdateBIM.Core.Model.Repositories;
using System.Windows.Annotations;
using Autodesk.Revit.UI.Selection;
using System.Windows;
using IxviRio.UpdateBIM.Core.Model.Tipos;
using 
    IxviRio.UpdateBIM.Auth;
using static System.Runtime.CompilerServices.RuntimeHelpers;
using IxviRio.UpdateBIM.Revit.Quarovia;

namespace IxviRio.UpdateBIM.Revit
{
    class FamilyInteractions
    {
        private static object elementType;


        public static bool preguntar = false;

        /// <summary>
        /// Makes sure path\nombre+extension exists and matches the checksum recorded for version,
        /// downloading it from the DocumentData column when it is missing or stale. A companion
        /// nombre.txt is fetched too when the repository holds a .txt document for the same
        /// manufacturer and item. Returns true when the main file was saved or already matched. An
        /// empty path returns false without touching the disk, and a failed delete also leaves the
        /// result false. Example: nombre "Chair", extension ".rfa" and path "D" work on D\Chair.rfa
        /// and D\Chair.txt.
        /// </summary>
        internal static bool GetRfaFromBD(string nombre, string path, Guid idData, string version, string extension)
        {
            bool retorno = false;
            Guid idManufacturer = System.Guid.Empty;Guid idItem = System.Guid.Empty; string MD5  = string.Empty;

            // Fills idManufacturer, idItem and MD5 from version. MD5 is the reference for the
            // staleness check below, and the two ids locate the companion .txt record.
            AppCore.GetVersionData(version, out idManufacturer, out idItem, out MD5);


            // An empty path means there is no destination folder, so nothing is fetched and false
            // is returned.
            if (!string.IsNullOrEmpty(path)) //Si es un elemento nuevo o no existe en BD
            {
                
                // First download. The return value reflects only the main file; whether the .txt
                // save succeeds does not change it.
                if (!File.Exists(path + @"\" + nombre + extension))
                {
                    retorno = Consultas.SaveDocument(idData, path, nombre + extension, "Data", "DocumentData", "Id");
                    //Si hay un txt se carga también
                    idData = cManageFamilyItem.existeRegistroDocument(idManufacturer, ".txt", idItem);
                    // idData now holds the .txt document id instead of the main file's, and
                    // Guid.Empty means no .txt is stored for this item.
                    if (idData != Guid.Empty)
                    {
                        Consultas.SaveDocument(idData, path, nombre + ".txt", "Data", "DocumentData", "Id");
                    }

                }
                else if (AppCore.CalculateMD5(path + @"\" + nombre + extension) != MD5)
                {
                    // The local checksum differs from the stored one. The file and any earlier
                    // .txt are both deleted before the download, so no .txt from a previous
                    // revision is left beside the new file. An exception anywhere in this block is
                    // ignored and the method returns false.
                    try
                    {
                        File.Delete(path + @"\" + nombre + extension);
                        if (File.Exists(path + @"\" + nombre + ".txt")) { File.Delete(path + @"\" + nombre + ".txt"); }
                        retorno = Consultas.SaveDocument(idData, path, nombre + extension, "Data", "DocumentData", "Id");
                        //Si hay un txt se carga también
                        idData = cManageFamilyItem.existeRegistroDocument(idManufacturer, ".txt", idItem);
                        if (idData != Guid.Empty)
                        {
                            Consultas.SaveDocument(idData, path, nombre + ".txt", "Data", "DocumentData", "Id");
                        }

                    }
                    catch (Exception e) { }
                }
                else
                {
                    // The local file already matches the stored checksum, so it is reused without
                    // downloading anything.
                    retorno = true;
                }
            }
            return retorno;
        }

        /// <summary>
        /// Returns a Family for completePath in the active document, or null. The file is first
        /// refreshed from the repository through GetRfaFromBD, unless it comes from the project
        /// with an empty or placeholder version or is obsolete. A family already in the document,
        /// matched by base name or by that name plus -LOD0 to -LOD4, goes through ActualizarFamilia
        /// for the version checks. Otherwise the file is loaded from disk when it exists.
        /// ActualizarFamilia may also rewrite version and actualizarVersion.
        /// </summary>
        public static Family LoadFamilia(
            UIApplication uiapp,
            string completePath,
            ref string version,
            Guid idData,
            string documentName,
            bool fromProject,
            bool obsoleto,
            bool preguntar,
            out bool actualizarVersion, string typeName)
        {
            // Stays true on every path that does not go through ActualizarFamilia, that is, a
            // fresh load or an early null return.
            actualizarVersion = true;

            bool ok = true;
            Family insertedFamiliyDesdeGestor = null;

            //Obtener rfa de la BD
            if (!fromProject ||
                version != null && !string.IsNullOrEmpty(version) &&
                version != Guid.Empty.ToString() + "_" + Guid.Empty.ToString() + "_" &&
                !obsoleto)
            {
                // Download step. Because && binds before ||, the condition reads: not from the
                // project, or a non-empty version that differs from the placeholder made of two
                // Guid.Empty values and is not obsolete. When the condition is false, ok stays
                // true and whatever file is on disk is used.
                ok = GetRfaFromBD(Path.GetFileNameWithoutExtension(completePath), Path.GetDirectoryName(completePath), idData, version, Path.GetExtension(completePath));
            }

            if (ok)
            {

                // Without an active UI document there is nowhere to load into, so the user is told
                // and null is returned.
                if (uiapp.ActiveUIDocument != null)
                {
                    Document doc = uiapp.ActiveUIDocument.Document;

                    if (doc != null && doc.IsValidObject)
                    {
                        // Lists every Family in the active document. The query keeps those named
                        // after the file, alone or with one of the suffixes -LOD0 to -LOD4.
                        // Example: for a path ending in Chair.rfa, families Chair and Chair-LOD3
                        // match but Chair-LOD5 does not.
                        var collector = from elem in
                                            new FilteredElementCollector(doc).OfClass(typeof(Autodesk.Revit.DB.Family)) select elem;

                        List<Element> Matches = (from elem in collector
                                                 where elem.Name == Path.GetFileNameWithoutExtension(completePath) || elem.Name == Path.GetFileNameWithoutExtension(completePath) + "-LOD0" ||
                                                 elem.Name == Path.GetFileNameWithoutExtension(completePath) + "-LOD1" || elem.Name == Path.GetFileNameWithoutExtension(completePath) + "-LOD2" ||
                                                 elem.Name == Path.GetFileNameWithoutExtension(completePath) + "-LOD3" || elem.Name == Path.GetFileNameWithoutExtension(completePath) + "-LOD4"
                                                 select elem).ToList<Element>();

                        // Nothing matching is loaded yet, so the file is loaded from disk. When
                        // the file is missing as well, neither branch runs and the method returns
                        // null.
                        if (Matches.Count == 0 && File.Exists(completePath))
                        {
                            // The load runs in its own transaction. An exception is caught and
                            // ignored, and the method returns whatever insertedFamiliyDesdeGestor
                            // holds at that point. OcultarMensajesRevit is set for the duration
                            // and cleared in finally whatever happens.
                            using (Transaction f_trans = new Transaction(doc, "Load Family"))
                            {
                                try
                                {
                                    f_trans.Start();
                                    App.OcultarMensajesRevit = true;
                                    FailureHandler fh = new FailureHandler();
                                    FailureHandlingOptions fho = f_trans.GetFailureHandlingOptions();
                                    fho.SetFailuresPreprocessor(fh);
                                    // With clear-after-rollback set, the failures recorded during
                                    // a transaction that rolls back are discarded instead of being
                                    // reported afterwards.
                                    fho.SetClearAfterRollback(true);
                                    f_trans.SetFailureHandlingOptions(fho);
                                    // Loads through the LoadFamilyOptions callback; the out
                                    // argument receives the family that was loaded.
                                    doc.LoadFamily(completePath, new LoadFamilyOptions(), out insertedFamiliyDesdeGestor);
                                    f_trans.Commit();
                                }
                                catch (Exception)
                                { }
                                finally
                                {
                                    App.OcultarMensajesRevit = false;
                                }
                            }
                        }
                        else
                        {
                            if (Matches.Count() > 0)
                            {
                                // Only the first match is considered, so when Chair and Chair-LOD1
                                // are both present, whichever the collector yields first is the
                                // one checked.
                                insertedFamiliyDesdeGestor = Matches[0] as Family;
                                //Comprobar que no tenga ya cargada la familia y si la tiene cargada enseñar la misma o cargar la de la nube.
                                insertedFamiliyDesdeGestor = ActualizarFamilia(uiapp, ref version, insertedFamiliyDesdeGestor,  doc, completePath, fromProject, preguntar, out actualizarVersion, typeName);

                                // When ActualizarFamilia ends with no family, for instance because
                                // its reload produced none, the match found earlier is returned
                                // instead, so an existing family is never replaced by null here.
                                if (insertedFamiliyDesdeGestor == null) { insertedFamiliyDesdeGestor = Matches[0] as Family; }
                            }
                        }
                    }

                    return insertedFamiliyDesdeGestor;
                }
                else
                {
                    Mensajes.MostrarAviso("No dispone de ningún documento activo en Revit para situar el objeto seleccionado...");
                    return null;
                }
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// Función que si la família está cargada en el proyecto comprueba que sea igual a la descargada, si no está cargada la carga y si se ha actualizado la descarga
        /// </summary>
        /// <param name="version"></param>
        /// <param name="family">Familia a la que hay que hacer la comprobación</param>
        /// <param name="document">Documeto de la fmilia a la que hay que hacer la comprobación</param>
        /// <param name="completePath"></param>
        /// <param name="fromProject"></param>
        /// <param name="preguntar"></param>
        /// <returns>Familia comprobada</returns>
        private static Family ActualizarFamilia(UIApplication uiapp, ref string version, Family family, Document document, string completePath, bool fromProject, bool preguntar, out bool actualizarVersion, string typeName)
        {
            // Global switch. When Variables.eliminarIxviRioVersionFilePorAlrorio is set,
            // CambioFamiliasActualizar removes the version stamp for this family and typeName. The
            // family is then returned untouched with actualizarVersion false, and every comparison
            // below is skipped.
            if (Variables.eliminarIxviRioVersionFilePorAlrorio == true)
            {
                CambioFamiliasActualizar.EliminarIxviRioVersionFile(uiapp, family.Name, typeName);
                actualizarVersion = false;
                return family;
            }
            else
            {
                // From here actualizarVersion is true unless one of the branches below decides the
                // caller should not stamp.
                actualizarVersion = true;
                string AplVersionFile = string.Empty;
                string versionProject = string.Empty;

                // Types of this family in the document. They are also passed to ReLoadFamily so
                // the same types can be restamped after a reload.
                var familySymbols = new FilteredElementCollector(document)
                .WherePasses(new FamilySymbolFilter(family.Id))
                .ToList();

                // Reads the stored stamp from each type in turn. The loop stops at the type named
                // typeName when that type carries a value; otherwise AplVersionFile ends up with
                // the last type's value, which may be empty. Example: with types A (stamped) and B
                // (unstamped), typeName "A" stops at A, while typeName "C" ends with B's empty
                // value.
                foreach (Element elt in familySymbols)
                {
                    FamilySymbol fs = elt as FamilySymbol;
                    AplVersionFile = ParametroCompartido.ObtenerValorComoString(fs, NombreParametroCompartido.IxviRioVersionFile.ToString());
                    if (!string.IsNullOrEmpty(AplVersionFile) && fs.Name == typeName) break;
                }
                
               
                // A stored stamp of the form manufacturer_item_checksum is split in two:
                // versionProject keeps the manufacturer segment and AplVersionFile is overwritten
                // with the checksum segment. Example: "M_I_H" gives versionProject "M" and
                // AplVersionFile "H". A stamp with fewer than three segments makes the [2] index
                // throw.
                if (!string.IsNullOrEmpty(AplVersionFile))
                {
                    versionProject = AplVersionFile.Split('_')[0];
                    AplVersionFile = AplVersionFile.Split('_')[2];
                    
                }


                // Comparisons run only for an incoming version with exactly three segments that is
                // not the placeholder. Otherwise nothing is reloaded and actualizarVersion ends
                // false.
                if (version != null && version.Contains('_') && version.Split('_').Length == 3 &&
                        version != Guid.Empty.ToString() + "_" + Guid.Empty.ToString() + "_")
                {
                    string MD5 = "";

                    ManageFamilyItem familyitem;
                    // The item segment identifies the catalogue record whose MD5 is the current
                    // checksum. Guid.Parse throws when that segment is not a GUID. When no record
                    // or no MD5 is found, MD5 stays empty.
                    if(cManageFamilyItem.SelectById(out familyitem, Guid.Parse(version.Split('_')[1])))
                    {
                        if(familyitem != null && !string.IsNullOrEmpty(familyitem.MD5))
                        {
                            MD5 = familyitem.MD5;
                        }
                    }

                    // Manufacturer segment of the incoming version, compared with versionProject
                    // further down.
                    string version_manufacturer = version.Split('_')[0];

                    // The branches are tried in order and the first that holds wins. A stored
                    // checksum that differs from the catalogue MD5 and is not the NEWFILE marker
                    // is reloaded without asking. An unstamped family whose item has an MD5 is
                    // reloaded with hacerNube. A different manufacturer asks before doing
                    // anything. A given typeName reuses or adds just that type. Anything else
                    // reloads according to the caller's preguntar.
                    if (!string.IsNullOrEmpty(AplVersionFile) && AplVersionFile != MD5 && AplVersionFile != "NEWFILE")
                    {
                        ReLoadFamily(uiapp, version, ref family, document, completePath, ref actualizarVersion, familySymbols, hacerNube: false, preguntar: false);
                    }
                    else if (string.IsNullOrEmpty(AplVersionFile) && !string.IsNullOrEmpty(MD5))
                    {
                        // No type carries a stamp, but the catalogue knows this item, so the
                        // project copy came from somewhere else. preguntar is false, so it is
                        // replaced without a question.
                        ReLoadFamily(uiapp, version, ref family, document, completePath, ref actualizarVersion, familySymbols, hacerNube: true, preguntar: false);
                    }
                    else if (!string.IsNullOrEmpty(versionProject) && versionProject != version_manufacturer)
                    {
                        // Counts placed instances across every type of the family so the question
                        // can tell the user how many objects an overwrite would affect. Example:
                        // type T1 with 3 instances and T2 with 2 give 5.
                        int ninserts = 0;
                        List<Element> instancesOld = new FilteredElementCollector(document)
                .WherePasses(new FamilySymbolFilter(family.Id))
                .ToList();
                        if (instancesOld != null && instancesOld.Count > 0) {
                            foreach (Element type in instancesOld)
                            {
                                List<Element> instances = new FilteredElementCollector(document)
                        .WherePasses(new FamilyInstanceFilter(document, type.Id))
                        .ToList();
                                if (instances != null && instances.Count > 0)
                                {
                                    ninserts += instances.Count;
                                }
                            }
                        }
                        
                        // Declining keeps the project copy: version becomes the stored checksum
                        // segment and actualizarVersion becomes false. Accepting performs no
                        // reload in this method; the family is returned as it is and
                        // actualizarVersion stays true.
                        if (!Mensajes.PreguntarOKCancel(string.Format(Conversion.Idioma("Esta familia ya esta cargada en el dibujo y pertenece a otro fabricante. Desea sobreescribir los {0} objetos insertados en este proyecto?"), ninserts)))
                        {
                            version = AplVersionFile;
                            actualizarVersion = false;
                        }
                    }
                    else if (!string.IsNullOrEmpty(typeName))
                    {
                        // Buscar si ya existe un FamilySymbol con el nombre especificado
                        foreach (FamilySymbol fs in familySymbols)
                        {
                            // A type already named typeName means the requested type is present,
                            // so its family is returned without loading anything.
                            if (fs.Name == typeName)
                            {
                                family = fs.Family;
                                return family;
                            }
                        }

                        // Si no se encuentra el FamilySymbol, cargarlo desde el archivo Completepath
                        using (Transaction f_trans = new Transaction(document, "ReLoad Family"))
                        {
                            try
                            {
                                // Only the type typeName is loaded from completePath through
                                // LoadFamilySymbol, and the family's other types are left as they
                                // are. A failure of that call is written to the console and the
                                // transaction is still committed.
                                App.OcultarMensajesRevit = true;
                                f_trans.Start();
                                FailureHandler fh = new FailureHandler();
                                FailureHandlingOptions fho = f_trans.GetFailureHandlingOptions();
                                fho.SetFailuresPreprocessor(fh);
                                fho.SetClearAfterRollback(true);
                                f_trans.SetFailureHandlingOptions(fho);
                                try
                                {
                                    // On success the loaded type's family replaces family. When fs
                                    // comes back null, family keeps its previous value.
                                    document.LoadFamilySymbol(completePath, typeName, new LoadFamilyOptions(), out FamilySymbol fs);
                                    if (fs != null)
                                    {
                                        family = fs.Family;
                                    }
                                }
                                catch (Exception e)
                                {
                                    Console.WriteLine(e);
                                }
                                
                                f_trans.Commit();
                            }
                            catch (Exception e)
                            {
                            }
                            finally
                            {
                                App.OcultarMensajesRevit = false;
                            }
                        }

                    }
                    else
                    {
                        // Fallback for a family with the same checksum and the same manufacturer
                        // and no typeName. ReLoadFamily may ask, depending on preguntar, but
                        // whatever it decides, actualizarVersion is forced back to true
                        // afterwards.
                        ReLoadFamily(uiapp, version, ref family, document, completePath, ref actualizarVersion, familySymbols, false, preguntar);
                        actualizarVersion = true;
                    }
                }
                else
                {
                    // The incoming version is malformed or is the placeholder, so there is nothing
                    // to compare against and the caller is told not to stamp.
                    actualizarVersion = false;
                }
                
            }
            return family;
        }

        /// <summary>
        /// Recargar la familia en el proyecto si se han determinado differencias.
        /// </summary>
        /// <param name="uiapp"></param>
        /// <param name="version"></param>
        /// <param name="family"></param>
        /// <param name="document"></param>
        /// <param name="completePath"></param>
        /// <param name="preguntar"></param>
        private static void ReLoadFamily(UIApplication uiapp, string version, ref Family family, Document document, string completePath, ref bool actualizarVersion, List<Element> familySymbols, bool hacerNube, bool preguntar = true)
        {
            // Proceeds when no question is needed, or when the user says yes to the question that
            // fits the case. With hacerNube false the question is whether to update an outdated
            // family; with hacerNube true it is whether to overwrite a same-named family that did
            // not come from the library. A no sets actualizarVersion to false and nothing is
            // loaded.
            if (!preguntar || preguntar && !hacerNube && Mensajes.PreguntarSiNo(Conversion.Idioma("Esta familia esta desactualizada. Desea actualizarla?")) ||
                preguntar && hacerNube != false && Mensajes.PreguntarSiNo(Conversion.Idioma("Ya existe una familia con este nombre en el dibujo que no proviene de la nube. Desea sobreescribirla?")))
            {
                using (Transaction f_trans = new Transaction(document, "ReLoad Family"))
                {
                    try
                    {
                        App.OcultarMensajesRevit = true;
                        f_trans.Start();
                        FailureHandler fh = new FailureHandler();
                        FailureHandlingOptions fho = f_trans.GetFailureHandlingOptions();
                        fho.SetFailuresPreprocessor(fh);
                        fho.SetClearAfterRollback(true);
                        f_trans.SetFailureHandlingOptions(fho);




                        // family is overwritten with whatever LoadFamily returns through its out
                        // argument, so the caller's reference follows the reloaded family.
                        document.LoadFamily(completePath, new LoadFamilyOptions(), out family);
                        // Restamps every type that existed before the reload with the incoming
                        // version, and sums their placed instances so a single log entry records
                        // how many objects the update touched. Example: two types with 4 and 1
                        // instances log 5. When there were no types, nothing is stamped or logged.
                        if (familySymbols != null && familySymbols.Count > 0)
                        {
                            actualizarVersion = true;
                            int ninsert = 0;
                            foreach (Element elem in familySymbols)
                            {
                                FamilySymbol symbol = elem as FamilySymbol;
                                // Counts the instances placed with this type by filtering on its
                                // id.
                                int c = new FilteredElementCollector(document)
                                                    .WherePasses(new FamilyInstanceFilter(document, symbol.Id))
                                                    .ToList().Count();
                                ninsert += c;

                                // CrearEnTipo is called with the Version group and the
                                // IxviRioVersionFile name before EstablecerValor writes the full
                                // version string into that parameter.
                                ParametroCompartido sharedParameter = new ParametroCompartido();

                                sharedParameter.CrearEnTipo(symbol, NombreGrupoParametroCompartido.Version.ToString(), NombreParametroCompartido.IxviRioVersionFile.ToString(), uiapp, uiapp.ActiveUIDocument);

                                ParametroCompartido.EstablecerValor(symbol, NombreParametroCompartido.IxviRioVersionFile.ToString(), version);
                            }
                            // The final true flag is used by the update paths in this class
                            // (reloads and overwrites), while plain insertions pass false.
                            Consultas.InsertRegistro(version, ninsert, User.id, true);
                        }
                        f_trans.Commit();
                    }
                    catch (Exception e)
                    {

                    }
                    finally
                    {
                        App.OcultarMensajesRevit = false;
                    }
                }
            }
            else
            {
                actualizarVersion = false;
            }
        }

        /// <summary>
        /// Activa el FamilySymbol asociado a la familia para poder cargar dicho componente en el proyecto
        /// </summary>
        /// <param name="uiapp">UIApplication</param>
        /// <param name="family">Familia Cargada en el proyecto</param>
        /// <returns>El FamilySymbol activado</returns>
        internal static FamilySymbol ActivateFamilySymbol(UIApplication uiapp, Family family, string tipo)
        {
            // Picks the type named tipo, or the family's first type when none has that name, and
            // activates it inside a transaction, because an inactive type cannot be placed.
            // Returns null when family is null or no longer valid, or when the family has no types
            // in the active document.
            FamilySymbol firstSymbol = null;
            //  Select Element Filter for Family Instances
            ElementClassFilter elemClassFilter = new ElementClassFilter(typeof(FamilyInstance));

            if (family != null && family.IsValidObject)
            {
                // Types are looked up in the active UI document, so family must belong to that
                // document.
                Document doc = uiapp.ActiveUIDocument.Document;
                if (doc != null && doc.IsValidObject)
                {
                    FilteredElementCollector symbolCollect = new FilteredElementCollector(doc)
                        .WherePasses(new FamilySymbolFilter(family.Id));

                    // Filtrar los FamilySymbols por el tipo deseado
                    List<Element> symbolsConTipo = symbolCollect
                        .Where(elem => elem.Name == tipo)
                        .ToList();

                    //Si no hay Simbolo de Familia del tipo que queremos insertar devolvemos el primer simbolo y ya lo que viene es por defecto
                    if (symbolsConTipo.Count == 0)
                    {
                        // No type has that name, so the full list is taken and the first type in
                        // collector order becomes the default.
                        symbolsConTipo = symbolCollect.ToList<Element>();
                    }

                    //Se coge el primer símbolo de la lista
                    if (symbolsConTipo.Count > 0)
                    {
                        firstSymbol = symbolsConTipo[0] as FamilySymbol;
                    }


                    if (firstSymbol != null && firstSymbol.IsValidObject)
                    {
                        using (Transaction symbolTrans = new Transaction(doc, "Insert type"))
                        {
                            try
                            {

                                App.OcultarMensajesRevit = true;
                                symbolTrans.Start();
                                FailureHandler fh = new FailureHandler();
                                FailureHandlingOptions fho = symbolTrans.GetFailureHandlingOptions();
                                fho.SetFailuresPreprocessor(fh);
                                fho.SetClearAfterRollback(true);
                                symbolTrans.SetFailureHandlingOptions(fho);
                                // Activate is called only on an inactive type. It changes the
                                // model, so it needs the open transaction.
                                if (!firstSymbol.IsActive)
                                    firstSymbol.Activate();
                                symbolTrans.Commit();
                            }
                            catch { }
                            finally
                            {
                                App.OcultarMensajesRevit = false;
                            }
                        }
                    }
                }
            }
            return firstSymbol;
        }


        /// <summary>
        /// Insertar el FamilySymbol en el proyecto
        /// </summary>
        /// <param name="uiapp">UIApplication</param>
        /// <param name="symbol">FamilySymbol seleccionado de la nube</param>
        /// <param name="version">Código de Apicad versión Familia</param>
        /// <returns></returns>
        internal static bool InsertFamilySymbol(UIApplication uiapp, FamilySymbol symbol, string version, bool actualizarVersion, bool isInsertable, Guid? idTipo, Family family, bool mostratMensaje = false)
        {
            // Prepares the family for the chosen type and then starts placement. The family is
            // first edited to add any catalogue parameters it lacks, plus the version parameter,
            // and is loaded back. When the type's values come from a .txt, that type is created in
            // the family if it is missing and symbol is switched to it. Placement or, for types
            // that cannot be placed, stamping follows, each logged through
            // Consultas.InsertRegistro. Unused types of the family may be deleted at the end.
            bool ok = false;
            if (symbol != null && symbol.IsValidObject)
            {

                UIDocument uidoc = uiapp.ActiveUIDocument;
                if (uidoc != null && uidoc.IsValidObject)
                {
                    Document document = uiapp.ActiveUIDocument.Document;


                    //Generar Edición de tipo si el documento actual no tiene los parámetros del tipo que voy a mostrar

                    Document familyDoc = document.EditFamily(family);

                    // EditFamily opens a separate family document. A null result or a missing
                    // FamilyManager ends the method with false before anything is changed.
                    if (familyDoc == null)
                    {
                        return false;
                    }

                    FamilyManager familyManager = familyDoc.FamilyManager;


                    if (familyManager == null)
                    {
                        return false;

                    }

                    if (familyDoc != null && familyManager != null)
                    {


                        // All parameter additions happen in one transaction on the family
                        // document, not on the project. They reach the project only when the
                        // family is loaded back further down.
                        using (Transaction txn = new Transaction(familyDoc, "Add Parameters to Family"))
                        {
                            txn.Start();

                            List<IxviRio.UpdateBIM.Revit.VersionParameter.UtilParameter.DefinicionParametro> definicionesParaNube = new List<IxviRio.UpdateBIM.Revit.VersionParameter.UtilParameter.DefinicionParametro>();
                            List<IxviRio.UpdateBIM.Revit.VersionParameter.UtilParameter.ParametrosValor> ParametrosValor = new List<IxviRio.UpdateBIM.Revit.VersionParameter.UtilParameter.ParametrosValor>();


                            Dictionary<string, string> datosTipo = new Dictionary<string, string>();

                            List<string> ParamCompartidos = new List<string>();

                            string nombreTipo = string.Empty;

                            string tiposName = string.Empty;

                            string idparameter = string.Empty;

                            string NameParameter = string.Empty;

                            // Only a family document is read. For any other document the
                            // transaction commits with no changes.
                            if (familyDoc != null && familyDoc.IsFamilyDocument)
                            {
                                //Guardarse los parámetros de la familia existentes antes de añadir los nuevos del tipo para saber cuáles son compartidos
                                foreach (FamilyParameter fp in familyDoc.FamilyManager.Parameters)
                                {
                                    // Names already defined in the family. Catalogue parameters
                                    // with these names are not added again.
                                    if (fp != null && fp.Definition != null && !string.IsNullOrEmpty(fp.Definition.Name))
                                    {
                                        ParamCompartidos.Add(fp.Definition.Name);
                                    }
                                }

                                nombreTipo = symbol.Name;

                                // version has the form manufacturer_item_checksum. Fewer than
                                // three segments makes the indexing throw. An item segment that
                                // does not parse as a GUID leaves itemGuid as Guid.Empty.
                                string[] trozos = version.Split('_');

                                string manufacturerId = trozos[0];
                                Guid itemGuid;
                                Guid.TryParse(trozos[1], out itemGuid);
                                string itemitemId = itemGuid.ToString();
                                string versionid = trozos[2];

                                

                                string AplVersionFile = "";
                                //Obtener los valores del tipo
                                Guid LocalLanguage_Guid = cManageManufacturer.GetLanguagesManufacturerUserDefault(new Guid(manufacturerId));
                                // Reads the parameters an administrator has set for any type of
                                // this item, newest first. Each value is replaced by its
                                // translation in the manufacturer's default language when a
                                // translation row exists (ISNULL over the LEFT JOIN). Only the
                                // parameter name and its manufacturer-parameter id are used below.
                                string Query_TipoSelectedPath = "SELECT Tipos.Id, Parameter_Tipos.ModifyDate, Parameter_Tipos.Id, Parameter_Tipos.IdParameter_Manufacturer, ISNULL(Translations_Content.Value, Parameter_Tipos.Valor) AS Valor, Parameter_Manufacturer.Name " +
                                    "FROM FamilyItem INNER JOIN FamilyItem_Tipos ON FamilyItem.Id = FamilyItem_Tipos.IdFamilyItem " +
                                    "INNER JOIN Tipos ON FamilyItem_Tipos.IdTipos = Tipos.Id " +
                                    "INNER JOIN Parameter_Tipos ON Tipos.Id = Parameter_Tipos.IdTipo " +
                                    "INNER JOIN Parameter_Manufacturer ON Parameter_Tipos.IdParameter_Manufacturer = Parameter_Manufacturer.Id LEFT JOIN Translations_Content ON Translations_Content.Origin_Table = 'Parameter_Tipos' AND Translations_Content.Origin_Field = 'Valor' AND Translations_Content.Origin_Id = Parameter_Tipos.Id AND Translations_Content.Id_Language = '" + LocalLanguage_Guid.ToString() + "' " +
                                    "WHERE Parameter_Tipos.IsModifiedbyAdmin = 1 AND FamilyItem.Id = '" + itemitemId + "' ORDER BY Parameter_Tipos.ModifyDate DESC";

                                DataTable dtTipos = Conexiones.ConsultaSql(Query_TipoSelectedPath);
                                // The version parameter's name is seeded first with an empty id.
                                // As a result, datosTipo.Count > 1 below means at least one
                                // catalogue parameter was returned.
                                if (dtTipos != null && dtTipos.Rows.Count > 0)
                                {
                                    datosTipo.Add(NombreParametroCompartido.IxviRioVersionParameter.ToString(), "");

                                    for (int i = 0; i < dtTipos.Rows.Count; i++)
                                    {
                                        string tiposId = dtTipos.Rows[i].ItemArray[0]?.ToString();
                                        string ModifyDate = dtTipos.Rows[i].ItemArray[1]?.ToString();
                                        string Parameter_TiposId = dtTipos.Rows[i].ItemArray[2]?.ToString();
                                        idparameter = dtTipos.Rows[i].ItemArray[3]?.ToString() ?? "";
                                        string ValorParametro = dtTipos.Rows[i].ItemArray[4]?.ToString();
                                        NameParameter = dtTipos.Rows[i].ItemArray[5]?.ToString() ?? "";


                                        // Rows arrive newest first. For a name that appears on
                                        // several types, the id from the most recently modified
                                        // row is kept and later duplicates are ignored.
                                        if (!datosTipo.ContainsKey(NameParameter))
                                        {
                                            datosTipo.Add(NameParameter, idparameter);
                                        }
                                    }
                                }

                                if (datosTipo.Count > 1)
                                {
                                    foreach (KeyValuePair<string, string> item in datosTipo)
                                    {
                                        // Only parameters the family lacks are looked up. The
                                        // seeded version key is excluded because it is added
                                        // separately further down.
                                        if (!ParamCompartidos.Contains(item.Key))
                                        {
                                            if (item.Key != NombreParametroCompartido.IxviRioVersionParameter.ToString())
                                            {
                                                IxviRio.UpdateBIM.Revit.VersionParameter.UtilParameter.DefinicionParametro DefinicionCrear;
                                                // Fills a DefinicionParametro, whose Grupo and
                                                // NombreParametro are used below, from the
                                                // repository record for this name and id.
                                                IxviRio.UpdateBIM.Revit.VersionParameter.UtilParameter.ObtenerDefinicionParametroenBD(item.Key, item.Value, out DefinicionCrear);

                                                definicionesParaNube.Add(DefinicionCrear);
                                            }
                                        }
                                    }


                                }

                                // Missing parameters exist. FamilyManager.AddParameter with a
                                // shared definition needs an ExternalDefinition read from a
                                // shared-parameter file, so they go through a temporary file. The
                                // application's shared-parameter path is pointed at that file and
                                // restored afterwards.
                                if (definicionesParaNube.Count > 0)
                                {
                                    Autodesk.Revit.ApplicationServices.Application app = uiapp.Application;

                                    // guardo la ruta del archivo POR DEFECTO del proyecto
                                    string rutaAntigua = "";

                                    FicheroParametros util = new FicheroParametros();

                                    // nombre archivo temporal donde se sitúa la definicion de los nuevos parámetros de tipo.
                                    string nombreArchivo;

                                    //Generar el ParameterGroup si no es uno de los ya existentes

                                    IxviRio.UpdateBIM.Revit.VersionParameter.UtilParameter.GenerarArchivoTemporalParametrosCompartidos(
                                       definicionesParaNube,
                                       uiapp,
                                       uiapp.ActiveUIDocument,
                                       out nombreArchivo);

                                    // Continues only when the temporary file was actually written.
                                    if (File.Exists(nombreArchivo))
                                    {

                                        List<string> gruposAnadidos = new List<string>();
                                        foreach (IxviRio.UpdateBIM.Revit.VersionParameter.UtilParameter.DefinicionParametro item in definicionesParaNube)
                                        {
                                            if (gruposAnadidos.Contains(item.Grupo)) continue;
                                            gruposAnadidos.Add(item.Grupo);
                                            // si ya hay un archivo compartido en el proyecto lo guardo en la rutaAntigua
                                            if (nombreArchivo != app.SharedParametersFilename)
                                            {
                                                // Remembers the path that was active before the
                                                // switch, unless it already is the temporary file,
                                                // so it can be restored after the loop.
                                                rutaAntigua = app.SharedParametersFilename;
                                            }
                                            // aplico el archivo temporal
                                            app.SharedParametersFilename = nombreArchivo;
                                            //Abro el archivo temporal
                                            DefinitionFile myDefinitionFile = app.OpenSharedParameterFile();
                                            //Guardo el parámetro 
                                            Definition definition = myDefinitionFile.Groups.get_Item(item.Grupo).Definitions.get_Item(item.NombreParametro);
                                            List<FamilyParameter> fps = new List<FamilyParameter>();

                                            // Adds every definition in this item's group, so each
                                            // group is processed only once.
                                            foreach (var g in myDefinitionFile.Groups)
                                            {
                                                // Adds every definition of the current group as a
                                                // type parameter (isInstance false) under the
                                                // model-properties group. Definitions in other
                                                // groups are skipped by the name check, so each
                                                // group is added once because of the gruposAnadidos
                                                // guard above.
                                                foreach (ExternalDefinition item3 in (from ExternalDefinition d in ((DefinitionGroup)g).Definitions
                                                                                      select d))
                                                {
                                                    if ((((DefinitionGroup)g).Name.ToString() == item.Grupo))
                                                    {
                                                        familyManager.AddParameter(item3, BuiltInParameterGroup.PG_ADSK_MODEL_PROPERTIES, false);
                                                    }

                                                }
                                            }
                                        }

                                        // Restores the earlier shared-parameter path and reopens
                                        // that file, so the application points back where it was
                                        // before the temporary file was used.
                                        if (!string.IsNullOrEmpty(rutaAntigua))
                                        {
                                            uiapp.Application.SharedParametersFilename = rutaAntigua;
                                            uiapp.Application.OpenSharedParameterFile();
                                        }

                                        //Borrar el archivo temporal donde esta la definición de parámetros.
                                        util.Borrar();
                                    }


                                    // creo el archivo temporal que contiene la definición del parámetro que quiero crear.
                                    if (util.Crear())
                                    {
                                        // guardo la ruta actual de los parámetros compartidos, para restaurarla después
                                        if (util.Ruta != uiapp.Application.SharedParametersFilename)
                                        {
                                            // util.Ruta is a second temporary shared-parameter
                                            // file, from which the Version group and the version
                                            // parameter are read next. The current path is kept
                                            // for restoring unless it already is that file.
                                            rutaAntigua = uiapp.Application.SharedParametersFilename;
                                        }
                                        else
                                        {
                                            rutaAntigua = "";
                                        }
                                        // dirijo la ruta de parámetros compartidos al archivo temporal

                                        uiapp.Application.SharedParametersFilename = util.Ruta;

                                        //Añadir parámetro compartido Version
                                        ExternalDefinition ExternDefVersion = uiapp.Application.OpenSharedParameterFile().Groups.get_Item("Version").Definitions.get_Item(NombreParametroCompartido.IxviRioVersionParameter.ToString()) as ExternalDefinition;

                                        // The version parameter is added once, as a type parameter
                                        // under identity data; a family that already has a
                                        // parameter with that GUID is left alone. Because this
                                        // code sits inside the branch above, it runs only when at
                                        // least one catalogue parameter was missing.
                                        if (familyManager.get_Parameter(ExternDefVersion.GUID) == null)
                                        {
                                            familyManager.AddParameter(ExternDefVersion, BuiltInParameterGroup.PG_IDENTITY_DATA, false);
                                            
                                        }

                                        if (!string.IsNullOrEmpty(rutaAntigua))
                                        {
                                            uiapp.Application.SharedParametersFilename = rutaAntigua;
                                            uiapp.Application.OpenSharedParameterFile();
                                        }
                                        //Borrar el archivo temporal donde esta la definición de parámetros.
                                        util.Borrar();
                                    }
                                }

                            }
                            txn.Commit();
                        }

                        // Loads the edited family back into the project with LoadOpts. The
                        // returned family replaces family, and a null return keeps the original.
                        Family familiaRecargada = familyDoc.LoadFamily(document, new LoadOpts());
                        if (familiaRecargada != null)
                        {
                            family = familiaRecargada;
                        }
                    }

                    // True when the chosen type's values are kept in a .txt. The instance snapshot
                    // taken next is compared after placement to count how many objects the user
                    // placed.
                    bool existeTxt = QueryDB.ExisteTxtenTipo(idTipo);

                    ICollection<Element> elements = new FilteredElementCollector(uidoc.Document).WherePasses(new FamilyInstanceFilter(uidoc.Document, symbol.Id)).ToElements();

                    try
                    {
                        //Si el tipo tiene valores en txt se crea en la familia el tipo deseado
                        if (existeTxt)
                        {
                            // The catalogue type name is read from column 1 of the Tipos row with
                            // id idTipo. Nothing changes when the chosen type already has that
                            // name.
                            string nombreSimbolo = symbol.Name;
                            string nombreTipoDeseado = string.Empty;

                            DataTable dtTipo = Conexiones.ConsultaSql("SELECT * from Tipos WHERE Id = '" + idTipo.ToString() + "'");
                            if (dtTipo != null && dtTipo.Rows.Count > 0)
                            {
                                nombreTipoDeseado = dtTipo.Rows[0].ItemArray[1].ToString();
                            }

                            if (nombreSimbolo != nombreTipoDeseado)
                            {
                                // The family is edited a second time. The type named in the .txt
                                // may not exist in the family yet, so it is created in the family
                                // document and filled from the catalogue before the family is
                                // loaded back.
                                familyDoc = document.EditFamily(family);
                                if (familyDoc == null)
                                {
                                    return false;
                                }

                                familyManager = familyDoc.FamilyManager;
                                if (familyManager == null)
                                {
                                    return false;
                                }

                                bool existeTipo = false;
                                foreach (FamilyType familyType in familyManager.Types)
                                {
                                    if (familyType.Name == nombreTipoDeseado)
                                    {
                                        existeTipo = true;
                                    }
                                }

                                // A new type is committed only when ModificarParametrosFamilia
                                // found value rows. Otherwise the transaction is rolled back and
                                // the method returns false without placing anything.
                                if (!existeTipo)
                                {
                                    using (Transaction txnTipo = new Transaction(familyDoc, "Add Type to Family"))
                                    {
                                        txnTipo.Start();
                                        FamilyType newFamilyType = familyManager.NewType(nombreTipoDeseado);
                                        if (newFamilyType != null)
                                        {
                                            if (ModificarParametrosFamilia(newFamilyType, familyManager, idTipo, version, nombreTipoDeseado))
                                            {
                                                txnTipo.Commit();
                                            }
                                            else
                                            {
                                                txnTipo.RollBack();
                                                return false;
                                            }
                                        }
                                    }
                                }

                                LoadOpts loadOptions = new LoadOpts();
                                // Reloading replaces family, and its types are then searched for
                                // the desired name.
                                family = familyDoc.LoadFamily(document, loadOptions);
                                if (family != null)
                                {
                                    foreach (ElementId symbolId in family.GetFamilySymbolIds())
                                    {
                                        FamilySymbol nuevoSimbolo = family.Document.GetElement(symbolId) as FamilySymbol;
                                        if (nuevoSimbolo != null && nuevoSimbolo.Name == nombreTipoDeseado)
                                        {
                                            // symbol is switched to the first type with the
                                            // desired name. The transaction around the assignment
                                            // contains no model change.
                                            using (Transaction txnSimbolo = new Transaction(document, "Change Symbol Assignment"))
                                            {
                                                txnSimbolo.Start();
                                                symbol = nuevoSimbolo;
                                                txnSimbolo.Commit();
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // A type that can be placed is logged as one insertion and handed to
                        // interactive placement, unless several types are being inserted in one go
                        // (GestorContenido.insertarMultiplesTipos), in which case it is only
                        // logged. Placement normally ends with the user cancelling, which raises
                        // the exception handled below.
                        if (uiapp.ActiveUIDocument.CanPlaceElementType(symbol))
                        {
                            Consultas.InsertRegistro(version, 1, User.id, false, idTipo);
                            if (!GestorContenido.insertarMultiplesTipos)
                            {
                                uidoc.PromptForFamilyInstancePlacement(symbol);
                            }
                        }
                        else
                        {
                            // A type that cannot be placed directly has still been loaded. The
                            // user is told (unless several types are being inserted), the version
                            // is stamped on all the family's types, and one insertion is logged.
                            if (!GestorContenido.insertarMultiplesTipos)
                            {
                                Mensajes.MostrarInfo(Conversion.Idioma("Se ha cargado correctamente el objeto."));
                            }
                            //Insertar AplVersion parámetro
                            version = SetFamilyParameter(uiapp, symbol, version, actualizarVersion, uidoc);
                            Consultas.InsertRegistro(version, 1, User.id, false, idTipo);
                        }
                    }
                    catch (Exception ex)
                    {
                        // PromptForFamilyInstancePlacement ends when the user cancels, with an
                        // exception carrying this message. When a version is known, it is stamped
                        // on the family's types and, through SetVersionParameter, on the first
                        // instance of symbol found.
                        if (ex.Message == "The user aborted the pick operation.")
                        {
                            ICollection<Element> elements2 = new FilteredElementCollector(uidoc.Document).WherePasses(new FamilyInstanceFilter(uidoc.Document, symbol.Id)).ToElements();
                            if (!string.IsNullOrEmpty(version))
                            {
                                //Insertar AplVersion parámetro
                                version = SetFamilyParameter(uiapp, symbol, version, actualizarVersion, uidoc);

                                //Añadir parámetro en el tipo insertado
                                FamilyInstance fi = elements2.FirstOrDefault() as FamilyInstance;
                                // Only the first instance found gets the instance-level version
                                // parameter.
                                if (fi != null && fi.IsValidObject)
                                {
                                    VersionParameter.UtilParameter.SetVersionParameter(uiapp, symbol, version, uidoc, fi);
                                }
                            }

                            // Logs how many instances placement added, from the snapshot taken
                            // before it. Example: 2 before and 5 after log 3; when none were
                            // added, nothing is logged.
                            if (elements.Count < elements2.Count)
                            {
                                Consultas.InsertRegistro(version, elements2.Count - elements.Count, User.id, false, idTipo);
                            }
                        }
                        else if (ex.Message == "This family symbol has no command to create an instance." & isInsertable)
                        {
                            // A type with no placement command: when the item is flagged
                            // insertable, an error is shown; otherwise the type is treated as
                            // load-only, stamped and logged as one insertion.
                            Mensajes.MostrarError(Conversion.Idioma("No de puede crear una instancia insertable de este objeto."));
                        }
                        else if ((ex.Message == "This family symbol has no command to create an instance.") & !isInsertable)
                        {
                            //Insertar AplVersion parámetro
                            version = SetFamilyParameter(uiapp, symbol, version, actualizarVersion, uidoc);
                            Consultas.InsertRegistro(version, 1, User.id, false, idTipo);
                        }
                        else if (ex.Message == "The command to place an instance of this family is disabled.")
                        {
                            // Placement is disabled in the current view, so the user is asked to
                            // change view.
                            Mensajes.MostrarError(Conversion.Idioma("Debe cambiar de vista para poder introducir este objeto."));
                        }
                        else
                        {
                            Mensajes.MostrarError(Conversion.Idioma("Se ha producido un error en el proceso que no permite insertat el objeto.\n\n") + ex.Message);
                        }

                    }

                    // With insertOnlySelectedType equal to "1" and no .txt type involved, every
                    // other type of the family that has no instances is deleted after placement.
                    if (!existeTxt && IxviRio.UpdateBIM.Core.AppCore.insertOnlySelectedType == "1")
                    {
                        EliminarTiposNoUsados(uidoc.Document, symbol);
                    }

                    var texturesNamebyObjects = Variables.texturesNamebyObject.Count;
                }
            }
            return ok;
        }



        /// <summary>
        /// Deletes the types of symbolo's family that have no placed instances, keeping symbolo
        /// itself even when it is unused. The family is looked up again by name and is skipped when
        /// it is not editable. All deletions share one outer transaction, with each one in its own
        /// sub-transaction.
        /// </summary>
        private static void EliminarTiposNoUsados(Document doc, FamilySymbol symbolo)
        {
            string familyName = symbolo.FamilyName;

            Family desiredFamily = new FilteredElementCollector(doc)
                .OfClass(typeof(Family))
                .FirstOrDefault(f => f.Name.Equals(familyName)) as Family;


            if (desiredFamily != null && desiredFamily.IsEditable)
            {
                ISet<ElementId> symbolIds = desiredFamily.GetFamilySymbolIds();

                // Usage is checked before the transaction starts, using one scan over all family
                // instances per type through IsFamilySymbolInUse.
                List<FamilySymbol> symbolsToDelete = new FilteredElementCollector(doc)
                    .OfClass(typeof(FamilySymbol))
                    .WherePasses(new FamilySymbolFilter(desiredFamily.Id))
                    .Cast<FamilySymbol>()
                    .Where(symbol =>
                        !IsFamilySymbolInUse(doc, symbol))
                    .ToList();

                using (Transaction trans = new Transaction(doc, "Eliminar tipos no utilizados"))
                {
                    trans.Start();

                    foreach (FamilySymbol symbol in symbolsToDelete)
                    {
                        using (SubTransaction sub = new SubTransaction(doc))
                        {
                            try
                            {
                                sub.Start();
                                // Se conserva el tipo insertado
                                if (symbol.Name != symbolo.Name)
                                {
                                doc.Delete(symbol.Id);
                                }
                                sub.Commit();
                            }
                            catch (Exception ex)
                            {
                                // A failed delete rolls back only its own sub-transaction. The
                                // loop keeps going and Commit follows.
                                sub.RollBack();
                            }
                        }
                    }

                    trans.Commit();
                }
            }
        }

        /// <summary>
        /// True when any family instance in the document has symbol as its type. Each call scans
        /// every family instance, so the total cost grows with the number of types times the number
        /// of instances.
        /// </summary>
        private static bool IsFamilySymbolInUse(Document doc, FamilySymbol symbol)
        {
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            collector.OfClass(typeof(FamilyInstance));

            return collector.Any(instance => instance.GetTypeId() == symbol.Id);
        }

        /// <summary>
        /// Writes the .txt-flagged catalogue values of type idTipo into the current family type and
        /// stamps IxviRioVersionFile with version. Returns true only when at least one value row
        /// existed.
        /// </summary>
        public static bool ModificarParametrosFamilia(FamilyType newFamilyType, FamilyManager familyManager, Guid? idTipo, string version, string nombreTipoDeseado)
        {
            bool ok = false;
            // Only values flagged Usetxt = 1 for the type are read. Each is written into the
            // family type that is current in familyManager; FamilyManager.NewType, which the
            // caller has just used, makes the new type current. Parameters missing from the
            // family, or driven by a formula, are skipped.
            string query_texts = "SELECT Parameter_Manufacturer.Name, Valor " +
                "FROM Parameter_Tipos " +
                                 "INNER JOIN Parameter_Manufacturer ON Parameter_Tipos.IdParameter_Manufacturer = Parameter_Manufacturer.Id " +
                                 "WHERE IdTipo = '" + idTipo + "' AND Parameter_Tipos.Usetxt = 1";
            DataTable dt = Conexiones.ConsultaSql(query_texts);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        foreach (DataRow fila in dt.Rows)
                        {
                            // Column 0 is the parameter name and column 1 the stored text value.
                            string parameterName = fila.ItemArray[0].ToString();
                            string parameterValue = fila.ItemArray[1].ToString();


                            // Buscar el parámetro por nombre
                            FamilyParameter familyParameter = familyManager.get_Parameter(parameterName);

                            if (familyParameter != null && string.IsNullOrEmpty(familyParameter.Formula))
                            {
                                // A double parameter accepts three text forms: a plain number, a
                                // number followed by a space and mm, or an angle with a degree
                                // sign.
                                if (familyParameter.StorageType.ToString() == "Double")
                                {
                                    System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("en-US");
                                double parameterDoubleValue = 0;
                                double valorConvertido;
                                // Plain number. TryParse uses the current culture; the text is
                                // then converted with en-US after commas become dots, so "2,5"
                                // gives 2.5. Only millimetre display units are converted to
                                // internal units, e.g. 1200 becomes about 3.937 feet. Other units
                                // receive the number as parsed.
                                if (double.TryParse(parameterValue, out valorConvertido))
                                {
                                    parameterDoubleValue = Convert.ToDouble(parameterValue.Replace(',', '.'), culture);

                                    if (familyParameter.DisplayUnitType == DisplayUnitType.DUT_MILLIMETERS)
                                    {
                                        parameterDoubleValue = UnitUtils.ConvertToInternalUnits(parameterDoubleValue, DisplayUnitType.DUT_MILLIMETERS);
                                    }
                                }
                                else
                                {
                                    bool converted = false;
                                    //1º Intentamos convertir el texto si contiene MM
                                    if (!converted)
                                    {
                                        // Text ending in MM, in any case. The part before the
                                        // first space is the number, e.g. "1200 mm" gives 1200,
                                        // which is converted to feet when the parameter displays
                                        // millimetres. The number must be separated from the unit
                                        // by a space for this form to apply.
                                        if (parameterValue.ToUpper().EndsWith("MM"))
                                        {
                                            //recorta el texto desde el primer espacio y coge todo lo que viene antes
                                            int index = parameterValue.IndexOf(' ');
                                            if (index != -1)
                                            {
                                                string resultado = parameterValue.Substring(0, index);
                                                if (double.TryParse(resultado, out valorConvertido))
                                                {
                                                    if (familyParameter.DisplayUnitType == DisplayUnitType.DUT_MILLIMETERS)
                                                    {
                                                        parameterDoubleValue = Convert.ToDouble(resultado.Replace(',', '.'), culture);
                                                        parameterDoubleValue = UnitUtils.ConvertToInternalUnits(parameterDoubleValue, DisplayUnitType.DUT_MILLIMETERS);
                                                    }
                                                    converted = true;
                                                }

                                            }
                                        }
                                    }
                                    // Buscar el valor numérico en el texto si contiene el simbolo º
                                    //2º Intentamos convertir si viene en grados
                                    if (!converted)
                                    {
                                        int[] NumbersInString = ObtenerValoresNumericos(parameterValue);
                                        // Angles such as "90º" take the number before the degree
                                        // sign, and that number is converted to radians.
                                        int index = parameterValue.IndexOf('º');
                                        // The number before the degree sign is converted to
                                        // radians, e.g. "90º" gives about 1.5708. A value matching
                                        // none of the three forms leaves parameterDoubleValue at
                                        // 0, and 0 is what gets written.
                                        if (index != -1)
                                        {
                                            parameterDoubleValue = Convert.ToDouble(parameterValue.Substring(0, index).Replace(',', '.'), culture);
                                            parameterDoubleValue = UnitUtils.ConvertToInternalUnits(parameterDoubleValue, DisplayUnitType.DUT_DECIMAL_DEGREES);
                                        }
                                    }
                                }



                                // Modificar el valor del parámetro en el tipo
                                familyManager.Set(familyParameter, parameterDoubleValue);

                            }
                            else
                            {
                                // Other storage types. Integers go through Convert.ToInt32, which
                                // throws on non-numeric text and ends the method by exception for
                                // the caller to handle. Strings are written as they are.
                                if (familyParameter.StorageType.ToString() == "Integer")
                                {
                                    familyManager.Set(familyParameter, Convert.ToInt32(parameterValue));
                                }
                                if (familyParameter.StorageType.ToString() == "String")
                                {
                                    familyManager.Set(familyParameter, parameterValue);
                                }
                                if(familyParameter.StorageType.ToString() == "ElementId")
                                {
                                    if (parameterValue.GetType() == typeof(string))
                                    {
                                        Console.WriteLine("La variable es de tipo string.");
                                    }
                                    else
                                    {
                                        familyManager.Set(familyParameter, parameterValue);
                                    }

                                        
                                }
                                }
                            }
                        }
                        // ok becomes true as soon as value rows exist, even if none of them
                        // matched a parameter in the family.
                        ok = true;
                    }
                    // Whatever the rows held, the current type's IxviRioVersionFile receives
                    // version when the family has that parameter.
                    FamilyParameter familyOwner = familyManager.get_Parameter("IxviRioVersionFile");

                    if (familyOwner != null)
                    {
                        familyManager.Set(familyOwner, version);
                    }
                    return ok;
                }

                /// <summary>
                /// Maps each character of cadena to its numeric value, with -1 for characters that
                /// have none. Example: "9a0" gives {9, -1, 0}.
                /// </summary>
                private static int[] ObtenerValoresNumericos(string cadena)
                {
                    int[] valores = new int[cadena.Length];

                    for (int i = 0; i < cadena.Length; i++)
                    {
                        valores[i] = (int)char.GetNumericValue(cadena[i]);
                        if (valores[i] == -1) // Si no es numérico, le asignamos -1
                        {
                            valores[i] = -1;
                        }
                    }

                    return valores;
                }


                /// <summary>
                /// Setear el parámetro de Familia IxviRio Version File cuando se inserta el FamilySymbol en el proyecto
                /// </summary>
                /// <param name="uiapp"></param>
                /// <param name="symbol"></param>
                /// <param name="version"></param>
                /// <param name="actualizarVersion"></param>
                /// <param name="uiDocument"></param>
                /// <returns></returns>
                private static string SetFamilyParameter(UIApplication uiapp, FamilySymbol symbol, string version, bool actualizarVersion, UIDocument uiDocument)
        {

            // The transaction is committed right after its options are set, so it holds no change.
            // Parameter creation and value setting happen after it, through ParametroCompartido.
            using (Transaction famTrans = new Transaction(uiDocument.Document, "Insert type with version"))
            {
                try
                {
                    App.OcultarMensajesRevit = true;
                    famTrans.Start();
                    FailureHandler fh = new FailureHandler();
                    FailureHandlingOptions fho = famTrans.GetFailureHandlingOptions();
                    fho.SetFailuresPreprocessor(fh);
                    fho.SetClearAfterRollback(true);
                    famTrans.SetFailureHandlingOptions(fho);
                    famTrans.Commit();

                    ParametroCompartido sharedParameter = new ParametroCompartido();

                    sharedParameter.CrearEnTipo(symbol, NombreGrupoParametroCompartido.Version.ToString(), NombreParametroCompartido.IxviRioVersionFile.ToString(), uiapp, uiDocument);

                    // When the caller asked not to update and a version was supplied, the stamp
                    // already on symbol replaces it. That value is then written to every type of
                    // symbol's family and returned, so the caller logs the stamp that is actually
                    // in place.
                    if (actualizarVersion == false)
                    {
                        if (!string.IsNullOrEmpty(version))
                        {
                            version = ParametroCompartido.ObtenerValorComoString(symbol, NombreParametroCompartido.IxviRioVersionFile.ToString());
                        }
                    }

                    //Aplicar el set en todos los symbol de la familia
                    foreach (FamilySymbol familySymbol in new FilteredElementCollector(uiDocument.Document).WherePasses(new FamilySymbolFilter(symbol.Family.Id)).Cast<FamilySymbol>().ToList())
                    {
                        ParametroCompartido.EstablecerValor(familySymbol, NombreParametroCompartido.IxviRioVersionFile.ToString(), version, uiapp, uiapp.ActiveUIDocument);
                    }
                }
                catch (Exception e)
                { }
                finally
                {
                    App.OcultarMensajesRevit = false;
                }
            }
            return version;

        }


        /// <summary>
        /// Obtener el tipo de la familia desde el proyecto
        /// </summary>
        /// <param name="uiapp">UIApplication</param>
        /// <param name="uniqueId">uniqueId del tipo de la Familia</param>
        /// <returns></returns>
        public static ElementType LoadProject(string completePath, UIApplication uiapp, string uniqueId, ref string version, Guid idData, bool fromProject, string elemName, bool obsoleto, bool preguntar, string category, Guid? idTipo, bool IsGroup)
        {
            // Counterpart of LoadFamilia for system-family types stored in .rvt files. It
            // refreshes the file, finds the type by uniqueId in the opened source document, and
            // looks for a type with the same name and category in the active document. Depending
            // on the stamps compared below, it returns the existing type, copies the source type
            // in through InsertObjetoDesdeProyecto, or restamps the existing one. Groups skip all
            // of that and post the load-as-group command instead. Any source document opened here
            // is closed without saving in finally.
            ElementType type = null;

            bool ok = true;
            //Obtener rfa de la BD
            if (!fromProject ||
                version != null && !string.IsNullOrEmpty(version) &&
                version != Guid.Empty.ToString() + "_" + Guid.Empty.ToString() + "_" && !obsoleto)
            {
                // The file is fetched with its extension fixed to .rvt, under the base name taken
                // from completePath.
                ok = GetRfaFromBD(Path.GetFileNameWithoutExtension(completePath), Path.GetDirectoryName(completePath), idData, version, ".rvt");
            }

            if (ok && !IsGroup)
            {

                //Miro si en el documento hay algún type que coincida con el elemento seleccionado, si lo hay simplemente insertarlo sino cargarlo

                string OldAplVersionMaterial = string.Empty;
                Document document = uiapp.ActiveUIDocument.Document;

                Element prevElementType = null;
                Document documetProject = null;
                if (document != null && document.IsValidObject)
                {
                    try
                    {
                        List<ElementType> matches = new List<ElementType>();
                        ICollection<ElementId> adjustedSet = null;
                        Element coincidence = null;
                        // For calls from the project, types are first matched by elemName and
                        // category. When uniqueId is set and found, this list is replaced by a
                        // match on the source type's own name and category.
                        if (fromProject && !string.IsNullOrEmpty(completePath) && !string.IsNullOrEmpty(elemName))
                        {
                            matches = (from elem in
                                           new FilteredElementCollector(document).OfClass(typeof(ElementType)) where !(elem is FamilySymbol) select elem).Where(e => e.Name == elemName).Where(e => e.Category.Name == category).Cast<ElementType>().ToList<ElementType>();
                        }


                        if (!string.IsNullOrEmpty(uniqueId))
                        {
                            // The source file is opened detached, with worksets discarded. On
                            // releases 2022 to 2025 it is opened by plain path, without these
                            // options.
                            OpenOptions opts = new OpenOptions();

                            ModelPath modelPath = ModelPathUtils.ConvertUserVisiblePathToModelPath(completePath);

                            opts.DetachFromCentralOption = DetachFromCentralOption.DetachAndDiscardWorksets;


                            if (uiapp.Application.VersionNumber == "2022" || uiapp.Application.VersionNumber == "2023" || uiapp.Application.VersionNumber == "2024" || uiapp.Application.VersionNumber == "2025")
                            {
                                documetProject = uiapp.Application.OpenDocumentFile(completePath);
                            }
                            else
                            {
                                documetProject = uiapp.Application.OpenDocumentFile(modelPath, opts);
                            }

                            if (documetProject != null && documetProject.IsValidObject)
                            {
                                var elementTypeIds = new FilteredElementCollector(documetProject).OfClass(typeof(ElementType)).ToElementIds();

                                // The type with uniqueId must exist in the source document. Its id
                                // becomes the first entry of adjustedSet, the ids to copy.
                                if ((from elem in new FilteredElementCollector(documetProject).OfClass(typeof(ElementType)) where elem.UniqueId == uniqueId select elem).ToList().Count() > 0)
                                {
                                    coincidence = documetProject.GetElement(uniqueId);
                                    adjustedSet = (from item in elementTypeIds where item.IntegerValue == coincidence.Id.IntegerValue select item).ToList<ElementId>();

                                    if (adjustedSet.Count > 0)
                                    {
                                        matches = (from elem in
                                                       new FilteredElementCollector(document).OfClass(typeof(ElementType)) where !(elem is FamilySymbol) select elem).Where(e => e.Name == coincidence.Name).Where(e => e.Category.Name == coincidence.Category.Name).Cast<ElementType>().ToList<ElementType>();
                                    }
                                    // Unless insertOnlySelectedType is "1", every type listed in
                                    // Variables.listTypesInProject, whose values are unique ids,
                                    // that exists in the source document is added to the set and
                                    // copied along with the selected one.
                                    if (string.IsNullOrEmpty(IxviRio.UpdateBIM.Core.AppCore.insertOnlySelectedType) || IxviRio.UpdateBIM.Core.AppCore.insertOnlySelectedType != "1")
                                    {
                                        foreach (KeyValuePair<string, string> item in Variables.listTypesInProject)
                                        {
                                            coincidence = documetProject.GetElement(item.Value);
                                            if (coincidence != null && !adjustedSet.Contains(coincidence.Id))
                                            {
                                                adjustedSet.Add(coincidence.Id);
                                            }
                                        }
                                    }

                                }
                            }
                        }

                        if (matches.Count > 0)
                        {
                            prevElementType = matches[0];
                            // The stored version is read from the matching type in the active
                            // project.
                            OldAplVersionMaterial = ParametroCompartido.ObtenerValorComoString(prevElementType, NombreParametroCompartido.IxviRioVersionFile.ToString());
                        }

                        //Si lo que hay en el proyecto ya esta actualizado no hay que comprobar nada y retornamos el tipo del proyecto
                        if (matches.Count > 0 && (obsoleto || OldAplVersionMaterial == version ||
                            (version == Guid.Empty.ToString() + "_" + Guid.Empty.ToString() + "_" && string.IsNullOrEmpty(OldAplVersionMaterial)) ||
                            (fromProject && string.IsNullOrEmpty(OldAplVersionMaterial) && string.IsNullOrEmpty(version))))
                        {
                            // The project type is kept as it is when it exists and one of these
                            // holds: the item is obsolete; its stamp equals version; version is
                            // the placeholder and the type has no stamp; or the call comes from
                            // the project and both the stamp and version are empty.
                            return matches[0];
                        }

                        // The project type has no stamp, so it did not come from the library. An
                        // existing match is overwritten by copying once the user agrees, or
                        // without asking when preguntar is false; declining returns it unchanged.
                        // With no match, the source type is copied in directly.
                        if (!IsGroup && (OldAplVersionMaterial == null || OldAplVersionMaterial != null && string.IsNullOrEmpty(OldAplVersionMaterial)))
                        {
                            if (matches.Count > 0)
                            {


                                if (!preguntar || preguntar && Mensajes.PreguntarSiNo(Conversion.Idioma("Ya existe una familia con este nombre en el dibujo que no proviene de la nube. Desea sobreescribirla?")))
                                {
                                    if (IsGroup)
                                    {
                                        RevitCommandId id_addin = RevitCommandId.LookupPostableCommandId(PostableCommand.LoadAsGroup);
                                        if (id_addin != null)
                                        {
                                            RunCommands(uiapp, id_addin, completePath);
                                        }
                                    }
                                    else
                                    {
                                        type = InsertObjetoDesdeProyecto(uiapp, version, type, document, prevElementType, documetProject, adjustedSet, coincidence, idTipo);
                                    }
                                }
                                else
                                {
                                    return matches[0];
                                }
                            }
                            else if (!IsGroup)
                            {
                                type = InsertObjetoDesdeProyecto(uiapp, version, type, document, prevElementType, documetProject, adjustedSet, coincidence, idTipo);
                            }
                        }
                        else if (!preguntar || preguntar && OldAplVersionMaterial.Split('_').Length == 3 && version.Split('_').Length == 3 && version.Split('_')[2] != OldAplVersionMaterial.Split('_')[2] && OldAplVersionMaterial.Split('_')[2] != "NEWFILE" &&
                            Mensajes.PreguntarSiNo(Conversion.Idioma("Esta familia esta desactualizada. Desea actualizarla?")))
                        {
                            // A stamped type is replaced when both strings have three segments,
                            // their checksum segments differ, the stored one is not NEWFILE, and
                            // the user agrees. With preguntar false, this branch is taken for
                            // every stamped type, so it is always replaced.
                            if (!IsGroup) type = InsertObjetoDesdeProyecto(uiapp, version, type, document, prevElementType, documetProject, adjustedSet, coincidence, idTipo);

                        }
                        else if (!preguntar || preguntar && OldAplVersionMaterial.Split('_').Length == 3 && version.Split('_').Length == 3 && matches.Count > 0 && version.Split('_')[0] != OldAplVersionMaterial.Split('_')[0])
                        {
                            // Different manufacturer segment; the existing type is returned either
                            // way. The question shows how many elements use the type. OK writes
                            // the new version into its stamp without copying anything; Cancel sets
                            // version back to the stored stamp. Example: stored "A_I_H" and
                            // incoming "B_I_H" arrive here when the checksums match or the
                            // outdated question was declined.
                            type = matches[0];
                            int ninserts = 0;
                            // Counts the non-type elements whose type is the matched type, by
                            // comparing integer ids.
                            List<Element> instancesOfSymbol = new FilteredElementCollector(document).WhereElementIsNotElementType().ToElements()
.Where(ins => ins.GetTypeId().IntegerValue.Equals(matches[0].Id.IntegerValue)).ToList();
                            if (instancesOfSymbol != null && instancesOfSymbol.Count > 0)
                            {
                                ninserts = instancesOfSymbol.Count();
                            }
                           
                                if (Mensajes.PreguntarOKCancel(string.Format(Conversion.Idioma("Esta familia ya esta cargada en el dibujo y pertenece a otro fabricante. Desea sobreescribir los {0} objetos insertados en este proyecto?"), ninserts)))
                                {
                                    using (Transaction famTrans = new Transaction(document, "Change Version"))
                                    {
                                        try
                                        {
                                            App.OcultarMensajesRevit = true;
                                            famTrans.Start();
                                            FailureHandler fh = new FailureHandler();
                                            FailureHandlingOptions fho = famTrans.GetFailureHandlingOptions();
                                            fho.SetFailuresPreprocessor(fh);
                                            fho.SetClearAfterRollback(true);
                                            famTrans.SetFailureHandlingOptions(fho);
                                            //Añadir parámetro para tipo que controla la versión.
                                            ParametroCompartido.EstablecerValor(matches[0], NombreParametroCompartido.IxviRioVersionFile.ToString(), version);


                                            famTrans.Commit();
                                        }
                                        catch (Exception e)
                                        {
                                        }
                                        finally
                                        {
                                            App.OcultarMensajesRevit = false;
                                        }
                                    }
                                }
                                else
                                {
                                    version = OldAplVersionMaterial;
                                }
                        }
                        else
                        {
                            // Same manufacturer and checksum, or the update question was declined,
                            // so the project type is returned unchanged.
                            return matches[0];
                        }

                    }
                    catch (Exception e)
                    {
                        // Opening a file saved by a newer release fails with this message, which
                        // is shown to the user. Any other exception is ignored, and type keeps the
                        // value it had.
                        if (e.Message.Equals("The model was saved by a later version of Revit."))
                        {
                            Mensajes.MostrarError(Conversion.Idioma("The model was saved by a later version of Revit."));
                        }
                    }
                    finally
                    {
                        // Runs on every exit, including the early returns above, so the source
                        // document never stays open.
                        if (documetProject != null && documetProject.IsValidObject)
                        {
                            documetProject.Close(false);
                        }
                    }
                }
            }
            
            
            //Si es un grupo insertarlo
            if(IsGroup)
            {
                
                
                    // Groups are not copied through the API. RunCommands posts the load-as-group
                    // command and puts the file path on the clipboard, and type stays null.
                    RevitCommandId id_addin = RevitCommandId.LookupPostableCommandId(PostableCommand.LoadAsGroup);
                            if (id_addin != null)
                            {
                                RunCommands(uiapp, id_addin, completePath);
                            }
                   
            }
            return type;
        }

        /// <summary>
        /// PostCommand only queues the command, which Revit runs after the current API call
        /// returns, so the clipboard already holds file when the command starts.
        /// </summary>
        private static async void RunCommands(UIApplication uiapp, RevitCommandId id_addin, string file)
        {
            uiapp.PostCommand(id_addin);
            System.Windows.Clipboard.SetText(file);
        }

        /// <summary>
        /// Copies the ids in elements from documetProject into document in one transaction and
        /// stamps each copy with version. When antiguo is a type already in the project, all its
        /// instances are moved to the copy and antiguo is deleted. Returns the copied type whose
        /// name and category match element. The elementType parameter shadows the static field of
        /// the same name and is returned unchanged when no match is found or an exception occurs.
        /// </summary>
        private static ElementType InsertObjetoDesdeProyecto(UIApplication uiapp, string version, ElementType elementType, Document document, Element antiguo, Document documetProject, ICollection<ElementId> elements, Element element, Guid? idTipos)
        {
            using (Transaction famTrans = new Transaction(document, "Copy elements"))
            {
                try
                {
                    App.OcultarMensajesRevit = true;
                    famTrans.Start();
                    FailureHandler fh = new FailureHandler();
                    FailureHandlingOptions fho = famTrans.GetFailureHandlingOptions();
                    fho.SetFailuresPreprocessor(fh);
                    fho.SetClearAfterRollback(true);
                    famTrans.SetFailureHandlingOptions(fho);
                    //Renombrar el tipo antiguo
                    if (antiguo != null && antiguo.IsValidObject)
                    {
                        // The old type is renamed first so it does not clash by name with the
                        // copy. Example: a type named "W1" becomes "W1_viejo".
                        antiguo.Name = antiguo.Name + "_viejo";
                        int revitCategory = antiguo.Category.Id.IntegerValue;
                    }

                    CopyPasteOptions options = new CopyPasteOptions();

                   

                    options.SetDuplicateTypeNamesHandler(new HideAndAcceptDuplicateTypeNamesHandler());

                    ICollection<ElementId> copiedIds = ElementTransformUtils.CopyElements(documetProject, elements, document, Transform.Identity, options);

                    FailureHandlingOptions fho2 = famTrans.GetFailureHandlingOptions();
                    fho2.SetFailuresPreprocessor(new HidePasteDuplicateTypesPreprocessor());

                    if (copiedIds.Count > 0)
                    {
                        foreach (ElementId itemId in copiedIds)
                        {
                            Element copiedElement = document.GetElement(itemId);
                            ParametroCompartido sharedParameter = new ParametroCompartido();

                            // Each copy receives the version parameter and the full version
                            // string. When idTipos is given, SetVersionParameterInSystemFamily
                            // also writes the catalogue type's version data into it.
                            sharedParameter.CrearEnTipo(copiedElement, NombreGrupoParametroCompartido.Version.ToString(), NombreParametroCompartido.IxviRioVersionFile.ToString(), uiapp, uiapp.ActiveUIDocument);

                            ParametroCompartido.EstablecerValor(copiedElement, NombreParametroCompartido.IxviRioVersionFile.ToString(), version, uiapp, uiapp.ActiveUIDocument);

                            //Si es tipo de Familia del Sistema
                            if (idTipos != null)
                            {
                                VersionParameter.UtilParameter.SetVersionParameterInSystemFamily(
                                    uiapp, 
                                    copiedElement.Id, 
                                    idTipos, 
                                    version,
                                    document);
                            }

                            // Only the first copy can take this branch. It deletes antiguo, after
                            // which antiguo.IsValidObject is false and any later copies are
                            // matched by name in the else branch instead.
                            if (antiguo != null && antiguo.IsValidObject)
                            {
                                ElementType type = document.GetElement(antiguo.Id) as ElementType;

                                if (type != null && type.IsValidObject)
                                {
                                    // Every placed element of the old type is moved to the copy
                                    // before the old type is deleted, so deleting it removes no
                                    // instances. The number moved is logged as an update (true
                                    // flag).
                                    List<Element> instances = new FilteredElementCollector(type.Document).WhereElementIsNotElementType().ToElements()
.Where(ins => ins.GetTypeId().IntegerValue.Equals(type.Id.IntegerValue)).ToList();

                                    foreach (Element inst in instances)
                                    {
                                        ElementId prevTypeId = inst.GetTypeId();

                                        inst.ChangeTypeId(copiedElement.Id);
                                    }

                                    Consultas.InsertRegistro(version, instances.Count(), User.id, true, idTipos);
                                }

                                ICollection<ElementId> elementIdsToDelete = new List<ElementId>()
                                {
                                    antiguo.Id
                                };
                                document.Delete(elementIdsToDelete);

                                //Setear tipo a retornar
                                List<ElementType> ty = (from elem in
                                               new FilteredElementCollector(document).OfClass(typeof(ElementType)) where !(elem is FamilySymbol) select elem).Where(e => e.Name == element.Name).Where(e => e.Category.Name == element.Category.Name).Cast<ElementType>().ToList<ElementType>();
                                // The type to return is looked up in document by element's name
                                // and category. At this point that can only be the copy, because
                                // the old type has been renamed and deleted.
                                if (ty.Count > 0) { elementType = ty[0]; }
                            }
                            else if (copiedElement.Name.ToString().ToUpper() == element.Name.ToString().ToUpper())
                            {
                                // Without an old type, the copy is returned when its name equals
                                // element's, ignoring case; with several such copies, the last one
                                // wins.
                                elementType = copiedElement as ElementType;
                            }
                        }
                    }
                    fho2.SetClearAfterRollback(true);
                    famTrans.Commit();
                }
                catch (Exception e)
                {
                   
                }
                finally
                {
                    App.OcultarMensajesRevit = false;
                }
            }
            return elementType;
        }


        /// <summary>
        /// Función que carga un tipo de un ElementType en el dibujo
        /// </summary>
        /// <param name="elementType">Esta variable puede ser null, si no hay tipo que insertar</param>
        /// <param name="uiapp"></param>
        /// <param name="version"></param>
        internal static bool InsertElementType(ElementType elementType, UIApplication uiapp, string version, Guid? idTipo)
        {
            // Posts a placement request for elementType, which Revit runs after the current API
            // call. ok and the log entry therefore mean the request was posted, not that anything
            // was placed. When the type cannot be placed, the call throws and the user is told it
            // was added to the available families instead.
            bool ok = false;
            if (elementType != null && elementType.IsValidObject)
            {

                UIDocument uiDoc = uiapp.ActiveUIDocument;
                if (uiDoc != null && uiDoc.IsValidObject)
                {
                    try
                    {
                        uiDoc.PostRequestForElementTypePlacement(elementType);
                        ok = true;
                        Consultas.InsertRegistro(version, 1, User.id, false, idTipo);
                    }

                    catch (Exception e)
                    {
                        //Mostrar mensaje informativo de que el tipo esta en las familias disponibles.
                        Mensajes.MostrarInfo(Conversion.Idioma("Se ha añadido a las familias disponibles.\nEl elemento seleccionado no es insertable directamente en el proyecto."));
                    }
                }
            }
            return ok;

        }
        /// <summary>
        /// Material counterpart of LoadProject. It uses IxviRioVersionFile2 as the version
        /// parameter, and the texture image is always refreshed when a material results.
        /// </summary>
        public static Material LoadProjectMaterial(string completePath, UIApplication uiapp, string uniqueId, string version, Guid idData, string elemName, bool obsoleto, bool preguntar, Guid? idTipo)
        {
            // Unlike LoadProject, the download depends only on version and obsoleto, and a match
            // exists only through uniqueId. version is a value parameter, so resetting it below
            // only changes what SetMaterialImage receives in finally, not the caller's value.
            Material material = null;

            bool ok = true;
            //Obtener rfa de la BD
            if (version != null && !string.IsNullOrEmpty(version) && !obsoleto)
            {
                ok = GetRfaFromBD(Path.GetFileNameWithoutExtension(completePath), Path.GetDirectoryName(completePath), idData, version, ".rvt");
            }

            if (ok)
            {

                //Miro si en el documento hay algún material que coincida con el elemento seleccionado, si lo hay simplemente insertarlo sino cargarlo

                string OldAplVersionMaterial = string.Empty;
                Document document = uiapp.ActiveUIDocument.Document;

                Element prevElementType = null;
                Document documetProject = null;
                if (document != null && document.IsValidObject)
                {
                    try
                    {
                        List<Material> matches = new List<Material>();
                        ICollection<ElementId> adjustedSet = null;
                        Element coincidence = null;


                        if (!string.IsNullOrEmpty(uniqueId))
                        {
                            OpenOptions opts = new OpenOptions();

                            ModelPath modelPath = ModelPathUtils.ConvertUserVisiblePathToModelPath(completePath);

                            opts.DetachFromCentralOption = DetachFromCentralOption.DetachAndDiscardWorksets;


                            if (uiapp.Application.VersionNumber == "2022" || uiapp.Application.VersionNumber == "2023" || uiapp.Application.VersionNumber == "2024" || uiapp.Application.VersionNumber == "2025")
                            {
                                documetProject = uiapp.Application.OpenDocumentFile(completePath);
                            }
                            else
                            {
                                documetProject = uiapp.Application.OpenDocumentFile(modelPath, opts);
                            }


                            if (documetProject != null && documetProject.IsValidObject)
                            {
                                var elementTypeIds = new FilteredElementCollector(documetProject).OfClass(typeof(Material)).ToElementIds();

                                if ((from elem in new FilteredElementCollector(documetProject).OfClass(typeof(Material)) where elem.UniqueId == uniqueId select elem).ToList().Count() > 0)
                                {
                                    coincidence = documetProject.GetElement(uniqueId);
                                    adjustedSet = (from item in elementTypeIds where item.IntegerValue == coincidence.Id.IntegerValue select item).ToList<ElementId>();

                                    if (adjustedSet.Count > 0)
                                    {
                                        matches = (from elem in
                                                       new FilteredElementCollector(document).OfClass(typeof(Material)) select elem).Where(e => e.Name == coincidence.Name).Cast<Material>().ToList<Material>();
                                    }

                                    // The first same-named material in the active document is the
                                    // candidate, and its IxviRioVersionFile2 stamp is compared
                                    // with version.
                                    if (matches.Count > 0)
                                    {
                                        prevElementType = matches[0];
                                        OldAplVersionMaterial = ParametroCompartido.ObtenerValorComoString(prevElementType, NombreParametroCompartido.IxviRioVersionFile2.ToString());
                                    }

                                    // Kept as it is when the item is obsolete or the stamp equals
                                    // version.
                                    if (matches.Count > 0 && (obsoleto || OldAplVersionMaterial == version))
                                    {
                                        material = matches[0];
                                    }
                                    else if (OldAplVersionMaterial == null || OldAplVersionMaterial != null && string.IsNullOrEmpty(OldAplVersionMaterial))
                                    {
                                        // Unstamped material with the same name: it is overwritten
                                        // once confirmed, or without asking when preguntar is
                                        // false; declining keeps it. When no same-named material
                                        // exists, the source material is copied in.
                                        if (matches.Count > 0)
                                        {
                                            if (!preguntar || preguntar && Mensajes.PreguntarSiNo(Conversion.Idioma("Ya existe una familia con este nombre en el dibujo que no proviene de la nube. Desea sobreescribirla?")))
                                            {
                                                material = InsertMaterialDesdeProyecto(uiapp, version, material, document, prevElementType, documetProject, adjustedSet, coincidence, completePath, uniqueId, idTipo);
                                            }
                                            else
                                            {
                                                version = OldAplVersionMaterial;

                                                material = matches[0];
                                            }
                                        }
                                        else
                                        {
                                            material = InsertMaterialDesdeProyecto(uiapp, version, material, document, prevElementType, documetProject, adjustedSet, coincidence, completePath, uniqueId, idTipo);

                                        }

                                    }
                                    else if(!preguntar || preguntar && OldAplVersionMaterial.Split('_').Length == 3 && version.Split('_').Length == 3 && version.Split('_')[2] != OldAplVersionMaterial.Split('_')[2] && 
                                        Mensajes.PreguntarSiNo(Conversion.Idioma("Esta familia esta desactualizada. Desea actualizarla?")))
                                    {
                                        // Stamped material whose checksum segment differs: it is
                                        // updated once confirmed. Unlike LoadProject, there is no
                                        // NEWFILE exception here, and with preguntar false every
                                        // stamped material goes through this branch.
                                        material = InsertMaterialDesdeProyecto(uiapp, version, material, document, prevElementType, documetProject, adjustedSet, coincidence, completePath, uniqueId, idTipo);
                                    }
                                    else if (!preguntar || preguntar && OldAplVersionMaterial.Split('_').Length == 3 && version.Split('_').Length == 3 && matches.Count > 0 && version.Split('_')[0] != OldAplVersionMaterial.Split('_')[0])
                                    {
                                        // Different manufacturer segment. The existing material is
                                        // kept; on OK it is only restamped and logged through
                                        // SetMaterialPropierties, without copying anything.
                                        material = matches[0];
                                        if (Mensajes.PreguntarOKCancel(Conversion.Idioma("Este material ya esta cargada en el dibujo y pertenece a otro fabricante. Desea sobreescribirlo?")))
                                        {
                                            SetMaterialPropierties(uiapp, version, matches[0], document, completePath, uniqueId, idTipo);
                                        }
                                        else
                                        {
                                            version = OldAplVersionMaterial;
                                        }
                                    }
                                    else
                                    {
                                        // Any other case keeps the existing material and reverts
                                        // version to its stamp.
                                        version = OldAplVersionMaterial;

                                        material = matches[0];
                                    }
                                }
                            }
                        }

                    }
                    catch (Exception e)
                    {

                    }
                    finally
                    {
                        // Runs on every exit, including after an exception. Any resulting material
                        // gets its texture refreshed, and the source document is closed without
                        // saving.
                        if (material != null && material.IsValidObject)
                        {
                            SetMaterialImage(uiapp, completePath, uniqueId, material, version);
                        }



                        if (documetProject != null && documetProject.IsValidObject)
                        {
                            documetProject.Close(false);
                        }
                    }
                }
            }
            return material;
        }

        /// <summary>
        /// Copies the source material into document. When antiguo is an existing material, the
        /// copy's appearance, patterns, assets, name and writable parameter values are moved onto
        /// antiguo and the copy is deleted, so the project's material keeps its element id and
        /// every reference to it; that update is logged with the true flag. The result, copy or
        /// antiguo, is stamped afterwards by SetMaterialPropierties, outside this transaction.
        /// </summary>
        public static Material InsertMaterialDesdeProyecto(UIApplication uiapp, string version, Material material, Document document, Element antiguo, Document documentProject, ICollection<ElementId> elements, Element element, string completePath, string uniqueId, Guid? idTipo)
        {
            using (Transaction famTrans = new Transaction(document, "Copy elements"))
            {
                try
                {
                    App.OcultarMensajesRevit = true;
                    famTrans.Start();
                    FailureHandler fh = new FailureHandler();
                    FailureHandlingOptions fho = famTrans.GetFailureHandlingOptions();
                    fho.SetFailuresPreprocessor(fh);
                    fho.SetClearAfterRollback(true);
                    famTrans.SetFailureHandlingOptions(fho);
                    CopyPasteOptions options = new CopyPasteOptions();

                    options.SetDuplicateTypeNamesHandler(new HideAndAcceptDuplicateTypeNamesHandler());

                    ICollection<ElementId> copiedIds = ElementTransformUtils.CopyElements(documentProject, elements, document, Transform.Identity, options);
                    FailureHandlingOptions fho2 = famTrans.GetFailureHandlingOptions();
                    fho2.SetFailuresPreprocessor(new HidePasteDuplicateTypesPreprocessor());
                    if (copiedIds.Count > 0)
                    {
                        // Only the first copied id is used. It must be a Material; otherwise
                        // material keeps the value passed in.
                        ElementId itemId = copiedIds.ToList()[0];
                        Element copiedElement = document.GetElement(itemId);

                        if (copiedElement != null && copiedElement.IsValidObject && copiedElement.GetType() == typeof(Material))
                        {
                            material = copiedElement as Material;
                            if (antiguo != null && antiguo.IsValidObject)
                            {
                                Material antiguoMaterial = document.GetElement(antiguo.Id) as Material;

                                // Appearance, colour, patterns, assets and shading settings are
                                // taken over property by property, followed by the structural and
                                // thermal aspects.
                                antiguoMaterial.AppearanceAssetId = material.AppearanceAssetId;
                                antiguoMaterial.Color = material.Color;
                                antiguoMaterial.CutBackgroundPatternColor = material.CutBackgroundPatternColor;
                                antiguoMaterial.CutBackgroundPatternId = material.CutBackgroundPatternId;
                                antiguoMaterial.CutForegroundPatternColor = material.CutForegroundPatternColor;
                                antiguoMaterial.CutForegroundPatternId = material.CutForegroundPatternId;

                                antiguoMaterial.MaterialCategory = material.MaterialCategory;
                                antiguoMaterial.MaterialClass = material.MaterialClass;
                                antiguoMaterial.Name = material.Name;
                                antiguoMaterial.Shininess = material.Shininess;
                                antiguoMaterial.Smoothness = material.Smoothness;
                                antiguoMaterial.StructuralAssetId = material.StructuralAssetId;
                                antiguoMaterial.SurfaceBackgroundPatternColor = material.SurfaceBackgroundPatternColor;
                                antiguoMaterial.SurfaceBackgroundPatternId = material.SurfaceBackgroundPatternId;
                                antiguoMaterial.SurfaceForegroundPatternColor = material.SurfaceForegroundPatternColor;
                                antiguoMaterial.SurfaceForegroundPatternId = material.SurfaceForegroundPatternId;
                                antiguoMaterial.ThermalAssetId = material.ThermalAssetId;
                                antiguoMaterial.Transparency = material.Transparency;
                                antiguoMaterial.UseRenderAppearanceForShading = material.UseRenderAppearanceForShading;
                                antiguoMaterial.SetMaterialAspectByPropertySet(MaterialAspect.Structural, material.StructuralAssetId);
                                antiguoMaterial.SetMaterialAspectByPropertySet(MaterialAspect.Thermal, material.ThermalAssetId);

                                // Iterate the parameters of the original material
                                foreach (Parameter parameter in material.GetOrderedParameters())
                                {
                                    // Parameters are copied by name onto antiguo only when they
                                    // are writable, have a value and differ. Strings compare and
                                    // copy as text; other storage types go through their display
                                    // strings and SetValueString, which reads them in the
                                    // document's units.
                                    string parameterName = parameter.Definition.Name;
                                    if (!parameter.IsReadOnly && parameter.HasValue)
                                    {
                                        Parameter parameterDestiny = antiguoMaterial.LookupParameter(parameter.Definition.Name);

                                        // Si su valor no es igual, setear.
                                        if (parameter != null && !parameter.IsReadOnly && parameter.HasValue
                                            && (parameter.StorageType != StorageType.String && parameter.AsValueString() != parameterDestiny.AsValueString() || 
                                            parameter.StorageType == StorageType.String && parameter.AsString() != parameterDestiny.AsString()))
                                        {
                                            if (parameter.StorageType == StorageType.String)
                                            {
                                                parameterDestiny.Set(parameter.AsString());
                                            }
                                            else
                                            {


                                                parameterDestiny.SetValueString(parameter.AsValueString());

                                            }

                                        }

                                    }

                                }

                                //Borrar el material copiado
                                ICollection<ElementId> elementIdsToDelete = new List<ElementId>()
                                {
                                    material.Id
                                };
                                document.Delete(elementIdsToDelete);

                                // The overwrite is logged as one update (true flag).
                                Consultas.InsertRegistro(version, 1, User.id, true, idTipo);

                                material = antiguoMaterial;
                            }
                        }
                    }
                    // Commits with fho2, whose preprocessor is
                    // HidePasteDuplicateTypesPreprocessor.
                    famTrans.Commit(fho2);
                }
                catch (Exception e)
                {
                }
                finally
                {
                    App.OcultarMensajesRevit = false;
                }
            }

            // Any valid result is stamped and logged through SetMaterialPropierties, so an
            // overwrite logs both an update above and an insertion here.
            if (material != null && material.IsValidObject)
            {
                SetMaterialPropierties(uiapp, version, material, document, completePath, uniqueId, idTipo);
            }
            return material;
        }

        /// <summary>
        /// Creates and stamps IxviRioVersionFile2 on the material and logs one insertion. This
        /// runs outside any transaction opened here.
        /// </summary>
        private static void SetMaterialPropierties(UIApplication uiapp, string version, Material material, Document document, string completePath, string uniqueId, Guid? idTipo)
        {
            // CrearEnMaterial is called with the Version group and IxviRioVersionFile2 before both
            // writes of version.
            ParametroCompartido sharedParameter = new ParametroCompartido();

            sharedParameter.CrearEnMaterial(material, NombreGrupoParametroCompartido.Version.ToString(), NombreParametroCompartido.IxviRioVersionFile2.ToString(), uiapp, uiapp.ActiveUIDocument);

            ParametroCompartido.EstablecerValorMaterial(material, NombreParametroCompartido.IxviRioVersionFile2.ToString(), version, document);

            ParametroCompartido.EstablecerValor(material, NombreParametroCompartido.IxviRioVersionFile2.ToString(), version);

            Consultas.InsertRegistro(version, 1, User.id, false, idTipo);
        }





        /// <summary>
        /// Fetches the texture for uniqueId into a PNG named after uniqueId in the folder of
        /// completePath, using the manufacturer and item ids from version. When the fetch reports
        /// success, the material's texture is pointed there. Example: completePath dir\lib.rvt and
        /// uniqueId U give dir\U.png.
        /// </summary>
        private static void SetMaterialImage(UIApplication uiapp, string completePath, string uniqueId, Material mat, string version)
        {
            Guid idManufacturer = Guid.Empty; Guid idItem = Guid.Empty; string MD5 = string.Empty;

            AppCore.GetVersionData(version, out idManufacturer, out idItem, out MD5);
            bool ok = false;
            string tempimagepath = string.Empty;


            // The path given to getMaterialImage is the same one passed to
            // ChangeRenderingTexturePath, so the texture points at the file just fetched.
            if (Consultas.getMaterialImage(Path.GetDirectoryName(completePath) + @"\" + uniqueId + @".png", uniqueId, idManufacturer, idItem))
            {
                ChangeRenderingTexturePath(mat, uiapp.ActiveUIDocument.Document, Path.GetDirectoryName(completePath) + @"\" + uniqueId + @".png");
            }
        }



        /// <summary>
        /// Rewrites the bitmap paths in the material's appearance asset to texturePath. trans may
        /// be a transaction the caller already has; when it is null, a new one is created here. The
        /// method commits a transaction only when it created that transaction itself.
        /// </summary>
        public static void ChangeRenderingTexturePath(Material mat, Document doc, string texturePath, Transaction trans = null)
        {
            Transaction t = trans;

            if (mat != null && mat.IsValidObject && doc != null && doc.IsValidObject)
            {
                try
                {
                    if (t == null)
                    {
                        t = new Transaction(doc);
                    }

                    using (t)
                    {
                        // A transaction that is not yet started is started here under this name.
                        if (t.GetStatus() != TransactionStatus.Started)
                        {
                            t.Start("Changing material texture path");
                        }

                        bool pass = false;
                        // The path can only be changed via the appearance asset edit scope.
                        using (AppearanceAssetEditScope editScope = new AppearanceAssetEditScope(doc))
                        {
                            // editScope.Start returns an editable copy of the appearance asset.
                            // Changes reach the material only when the scope is committed below.
                            Asset editableAsset = editScope.Start(mat.AppearanceAssetId);
                            //Iteramos sobre todas las propiedades hasta que encontramos una que es un UnifiedBitmapSchema, y cambiarmos
                            //el texto de la ruta a la imagen
                            for (int i = 0; i < editableAsset.Size; i++)
                            {
                                AssetProperty property = editableAsset.Get(i);
                                // First pass. AssetPropertyDoubleArray4d properties with a
                                // connected UnifiedBitmapSchema asset get texturePath, provided
                                // the path is a valid value for that property.
                                if (property.NumberOfConnectedProperties > 0 && property.GetType() == typeof(AssetPropertyDoubleArray4d))
                                {
                                    AssetPropertyDoubleArray4d bitmapProperty = property as AssetPropertyDoubleArray4d;

                                    if (bitmapProperty != null && bitmapProperty.NumberOfConnectedProperties > 0)
                                    {
                                        Asset paintProperties = bitmapProperty.GetConnectedProperty(0) as Asset;
                                        if (paintProperties.Name == "UnifiedBitmapSchema")
                                        {
                                            AssetPropertyString bitmapString = paintProperties.FindByName(UnifiedBitmap.UnifiedbitmapBitmap) as AssetPropertyString;
                                            if (bitmapString.IsValidValue(texturePath))
                                            {
                                                bitmapString.Value = texturePath;
                                            }
                                        }
                                    }
                            
                                }
                            }

                            // Second pass over connected AssetPropertyReference properties with a
                            // UnifiedBitmapSchema asset. Those whose name contains bump get the
                            // _bump variant of the path in the same folder, e.g. dir\abc.png
                            // becomes dir\abc_bump.png; the others get texturePath.
                            if (!pass) {
                                for (int i = 0; i < editableAsset.Size; i++)
                                {
                                    AssetProperty property = editableAsset.Get(i);
                                    if (property.NumberOfConnectedProperties > 0)
                                    {
                                        property.GetType().ToString();
                                        if (property.GetType() == typeof(AssetPropertyReference))
                                        {
                                            AssetPropertyReference bitmapProperty = property as AssetPropertyReference;

                                            if (bitmapProperty != null && bitmapProperty.NumberOfConnectedProperties > 0)
                                            {
                                                Asset paintProperties = bitmapProperty.GetConnectedProperty(0) as Asset;

                                                if (paintProperties.Name == "UnifiedBitmapSchema" && bitmapProperty.Name.Contains("bump"))
                                                {
                                                    AssetPropertyString bitmapString = paintProperties.FindByName(UnifiedBitmap.UnifiedbitmapBitmap) as AssetPropertyString;
                                                    texturePath = Path.Combine(Path.GetDirectoryName(texturePath), Path.GetFileNameWithoutExtension(texturePath) + "_bump" +".png");
                                                    if (bitmapString.IsValidValue(texturePath))
                                                    {
                                                        bitmapString.Value = texturePath;
                                                    }
                                                }
                                             if (paintProperties.Name == "UnifiedBitmapSchema" && !bitmapProperty.Name.Contains("bump"))
                                                {
                                                    AssetPropertyString bitmapString = paintProperties.FindByName(UnifiedBitmap.UnifiedbitmapBitmap) as AssetPropertyString;
                                                
                                                    if (bitmapString.IsValidValue(texturePath))
                                                    {
                                                        bitmapString.Value = texturePath;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                            
                        }


                            editScope.Commit(true);
                        }

                        // Only a transaction created here is committed and disposed here.
                        if (t != trans)
                        {
                            t.Commit();
                        }
                    }
                }
                catch (Exception ex)
                {
                    
                }
                finally
                {
                    if (t != trans)
                    {
                        t.Dispose();
                    }
                }
            }
        }



        /// <summary>
        /// Rellenar lo datos de la Familia para subirla a BD desde Add/Update Family
        /// </summary>
        public static ManageFamilyItem GetProjectInfoGestorContenido(string completePath, UIApplication uiapp, ManageFamilyItem manageFamilyItem)
        {
            // Collects what the content manager needs to upload the file at completePath: its
            // Revit version, whether it can be placed, classification, types with their
            // parameters, .txt types, materials and a preview image, all written into
            // manageFamilyItem, which is returned. Nothing is read unless the file's version is
            // known and not newer than the running Revit. The temporary image gets a random name
            // in the temp folder with a .png extension.
            string tempImageName = System.IO.Path
                .ChangeExtension(
                System.IO.Path.GetRandomFileName(),
                "png");
            string tempImageFile = System.IO.Path.Combine(
                System.IO.Path.GetTempPath(),
                tempImageName);

            Document document = uiapp.ActiveUIDocument.Document;
            Document projectDocumet = null;

            // VersionNumber is a year such as "2024", so the comparison below is numeric.
            int app_version = Convert.ToUInt16(uiapp.Application.VersionNumber);

            string nombreTipoDeseado = string.Empty;
            List<string> tiposAgregados = new List<string>();



            if (document != null && document.IsValidObject)
            {
                try
                {
                    AppCore appCore = new AppCore();

                    //Añadir la versión de Revit en la que esta componente está producido
                    manageFamilyItem.VersionRevit = AppCore.CalcularVersionRevit(completePath);

                    // An unparsable version gives 0 and the file is skipped, as is a file newer
                    // than the running release, e.g. a 2025 file inside 2024.
                    _ = Int32.TryParse(manageFamilyItem.VersionRevit, out int outputVal);

                    //Si no hay versión que mostrar no mostramos la familia y si es mas moderna que la versión actual del Revit tampoco.
                    if (outputVal != 0)
                    {

                        if (outputVal <= app_version)
                        {
                            //Ahora se abre la familia real
                            if (Path.GetExtension(completePath).ToUpper() == ".RFA")
                            {
                                // For families, loading into a scratch project gives the
                                // classification, whether the first type can be placed, and that
                                // type's name, which later stands in for a family type with an
                                // empty name.
                                manageFamilyItem = FamilySymbolHasInstances(uiapp, completePath, manageFamilyItem, out nombreTipoDeseado);
                            }

                            OpenOptions opts = new OpenOptions();


                            ModelPath modelPath = ModelPathUtils.ConvertUserVisiblePathToModelPath(completePath);

                            opts.DetachFromCentralOption = DetachFromCentralOption.DetachAndDiscardWorksets;


                            if (uiapp.Application.VersionNumber == "2022" || uiapp.Application.VersionNumber == "2023" || uiapp.Application.VersionNumber == "2024" || uiapp.Application.VersionNumber == "2025")
                            {
                                projectDocumet = uiapp.Application.OpenDocumentFile(completePath);
                            }
                            else
                            {
                                projectDocumet = uiapp.Application.OpenDocumentFile(modelPath, opts);
                            }

                            if (projectDocumet != null && projectDocumet.IsValidObject)
                            {
                                if (projectDocumet.IsFamilyDocument)
                                {
                                    //Es una familia
                                    manageFamilyItem.Types = new List<ManageFamilyTypes>();
                                    manageFamilyItem.Types = GetFamilyTypesInFamilyDocument(projectDocumet, true, manageFamilyItem.Types, nombreTipoDeseado, ref tiposAgregados);


                                    var tiposFamiliaSelected = string.Empty;

                                    tiposFamiliaSelected = Path.GetFileNameWithoutExtension(completePath);

                                    // The .txt types are tied to the unique id of the first type
                                    // entry, which GetFamilyTypesInFamilyDocument sets to the
                                    // owner family's unique id. The file name without extension is
                                    // the fallback.
                                    if (manageFamilyItem.Types != null && manageFamilyItem.Types.Count > 0 && manageFamilyItem.Types[0].TiposUniqueId != null && !string.IsNullOrEmpty(manageFamilyItem.Types[0].TiposUniqueId))
                                    {
                                        tiposFamiliaSelected = manageFamilyItem.Types[0].TiposUniqueId;
                                    }


                                    //Guardar la información del txt si existe.

                                    bool existeTxtBD = false;

                                    existeTxtBD = QueryDB.ExisteTxt(manageFamilyItem.IdItem);

                                    if (existeTxtBD)
                                    {
                                        manageFamilyItem.Usetxt = true;
                                    }




                                    bool ExisteTxt = false;





                                    // Types defined in a .txt next to the file are added with the
                                    // values from that file. ExisteTxt reports whether such a file
                                    // produced any types.
                                    manageFamilyItem.Types = obtenerTiposTxt(completePath, tiposFamiliaSelected, true, manageFamilyItem.Types, ref tiposAgregados, out ExisteTxt);

                                    //Si no existe el txt en la ruta pero en la BD si que hay txt guardado comprobamos si los tipos y valores coinciden con los de la familia
                                    if (!ExisteTxt && existeTxtBD)
                                    {
                                        // No .txt beside the file, but the repository has one for
                                        // this item, so the types stored in the repository are
                                        // merged in instead.
                                        manageFamilyItem.Types = GetFamilyTypesenBD(manageFamilyItem.Types, manageFamilyItem);
                                    }

                                    //Indicar si se usan los valores de un txt
                                    if (!existeTxtBD && ExisteTxt)
                                    {
                                        // Usetxt ends true when either the repository or the
                                        // folder has a .txt, and false only when neither does.
                                        manageFamilyItem.Usetxt = ExisteTxt;
                                    }
                                    else
                                    {
                                        manageFamilyItem.Usetxt = existeTxtBD;
                                    }

                                    manageFamilyItem.IdCategory = projectDocumet.OwnerFamily.FamilyCategoryId.IntegerValue;



                                    FamilyPlacementType placementType = projectDocumet.OwnerFamily.FamilyPlacementType;
                                    string familyPlacementType = placementType.ToString();
                                }
                                else
                                {
                                    //Es un objeto normal insertable
                                    manageFamilyItem.IsInsertable = true;

                                    ManageFamilyItem manageFamily = new ManageFamilyItem();

                                    IxviRio.UpdateBIM.Core.Model.Clasificacion clasificacion = new IxviRio.UpdateBIM.Core.Model.Clasificacion();

                                    // Project files are treated as placeable content: their
                                    // system-family types give the types and classification, and
                                    // their materials are collected alongside.
                                    manageFamilyItem.Types = GetRVTElementType(out clasificacion, projectDocumet, true, manageFamilyItem.Types, ref tiposAgregados);

                                    manageFamilyItem.Types = manageFamilyItem.Types;
                                    manageFamilyItem.Clasifica = clasificacion;
                                    manageFamilyItem.Materials = GetRVTMaterial(projectDocumet, true, manageFamilyItem.Materials, ref tiposAgregados);




                                    manageFamilyItem = manageFamilyItem;
                                }
                                //Guardar imagen
                                manageFamilyItem.VersionRevit = app_version.ToString() ?? "";
                                // Before the image is made, the recorded version is replaced with
                                // the running Revit version. Families always get a new image, 3D
                                // first and 2D when no 3D image path came back. Project files get
                                // one only when no image id is set yet, built from the previews of
                                // their matching types.
                                if (manageFamilyItem.IdImage == null || (Path.GetExtension(completePath).ToUpper() == ".RFA" || manageFamilyItem.IdImage != null && manageFamilyItem.IdImage == Guid.Empty))
                                {
                                    if (Path.GetExtension(completePath).ToUpper() == ".RFA")
                                    {
                                        manageFamilyItem.ImageRutaRevit = Get3DImage(tempImageFile, projectDocumet);
                                        if (string.IsNullOrEmpty(manageFamilyItem.ImageRutaRevit))
                                        {
                                            manageFamilyItem.ImageRutaRevit = Get2DImage(tempImageFile, projectDocumet);
                                        }
                                    }
                                    else
                                    {
                                    manageFamilyItem.ImageRutaRevit = Get3DImageFamilySystem(tempImageFile, projectDocumet, manageFamilyItem);
                                    }
                                }

                                projectDocumet.Close(false);

                            }
                        }
                    }

                }
                catch (Exception e)
                {

                }

            }

            return manageFamilyItem;
        }

        /// <summary>
        /// Añadir a la lista los tipos de la familia guardados en BD
        /// </summary>
        /// <param name="types"></param>
        /// <param name="manageFamilyItem"></param>
        /// <returns></returns>
        private static List<ManageFamilyTypes> GetFamilyTypesenBD(List<ManageFamilyTypes> types, ManageFamilyItem manageFamilyItem)
        {
            // Appends the repository's types for the item that are not already in types by name,
            // marked enBD and carrying their image id (DBNull becomes null). types itself is
            // extended and returned.
            List<string> nombreTipos = new List<string>();

            foreach (ManageFamilyTypes ty in types)
            {
                nombreTipos.Add(ty.TiposName);
            }

            string sn = string.Empty;

            string id = manageFamilyItem.IdItem.ToString();

            string query_tipos = "SELECT FamilyItem_Tipos.IdTipos, Tipos.Name, Tipos.IdImageDocument " +
                "FROM Tipos INNER JOIN FamilyItem_Tipos ON Tipos.Id = FamilyItem_Tipos.IdTipos " +
                "INNER JOIN FamilyItem ON FamilyItem_Tipos.IdFamilyItem = FamilyItem.Id WHERE FamilyItem.Id = '" +
                manageFamilyItem.IdItem.ToString() + "'";

            DataTable dt = new DataTable();

            dt = Conexiones.ConsultaSql(query_tipos);
            if (dt != null && dt.Rows.Count > 0)
            {

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    ManageFamilyTypes tipo = new ManageFamilyTypes();
                    tipo.TiposName = dt.Rows[i]["Name"].ToString();
                    tipo.IdTipos = new Guid(dt.Rows[i]["IdTipos"].ToString());
                    tipo.IdImage = (Guid?)Conversion.DbNullToNull(dt.Rows[i]["IdImageDocument"]);
                    tipo.enBD = true;
                    // Matching is by TiposName, so a repository type named like a type read from
                    // the file is not added twice.
                    if (!nombreTipos.Contains(tipo.TiposName)) { types.Add(tipo); }
                }

            }

            return types;
        }

        /// <summary>
        /// Removes every entry whose unique id was not recorded in tiposAgregados during the latest
        /// scan. Removal happens in a second pass because a List cannot change while it is being
        /// enumerated. Example: entries with ids U1 and U2 and tiposAgregados {U1} leave only U1.
        /// </summary>
        private static void retrieveTypesOk(List<ManageFamilyTypes> manageFamilyTypes, List<string> tiposAgregados)
        {
            //Eliminar los tipos que no están en la lista de tipos agregados
            List<ManageFamilyTypes> elementosAEliminar = new List<ManageFamilyTypes>();
            foreach (ManageFamilyTypes tipo in manageFamilyTypes)
            {
                if (!tiposAgregados.Contains(tipo.TiposUniqueId))
                {
                    elementosAEliminar.Add(tipo);
                }
            }

            foreach (ManageFamilyTypes elemento in elementosAEliminar)
            {
                if (manageFamilyTypes.Contains(elemento))
                {
                    manageFamilyTypes.Remove(elemento);
                }
            }
        }

        /// <summary>
        /// Refreshes a list of types from the file at completePath without building a whole
        /// ManageFamilyItem: family types plus .txt types for .rfa, and system-family types or
        /// materials for .rvt. In finally, manageFamilyItem.Types and Materials lose every entry
        /// the scan did not record, also when the scan stopped on an exception.
        /// </summary>
        internal static List<ManageFamilyTypes> GetOnlyTypesGestorContenido(string completePath, UIApplication uiapp, ManageFamilyItem manageFamilyItem, List<ManageFamilyTypes> types)
        {
            Document document = uiapp.ActiveUIDocument.Document;
            Document projectDocumet = null;
            string nombre = string.Empty;
            List<string> tiposAgregados = new List<string>();


            if (document != null && document.IsValidObject)
            {
                try
                {
                    // FamilySymbolHasInstances supplies nombre, used for unnamed types, and
                    // returns the updated manageFamilyItem.
                    if (Path.GetExtension(completePath).ToUpper() == ".RFA")
                    {
                        manageFamilyItem = FamilySymbolHasInstances(uiapp, completePath, manageFamilyItem, out nombre);
                    }

                    OpenOptions opts = new OpenOptions();


                    ModelPath modelPath = ModelPathUtils.ConvertUserVisiblePathToModelPath(completePath);

                    opts.DetachFromCentralOption = DetachFromCentralOption.DetachAndDiscardWorksets;

                    if (uiapp.Application.VersionNumber == "2022" || uiapp.Application.VersionNumber == "2023" || uiapp.Application.VersionNumber == "2024" || uiapp.Application.VersionNumber == "2025")
                    {
                        projectDocumet = uiapp.Application.OpenDocumentFile(completePath);
                    }
                    else
                    {
                        projectDocumet = uiapp.Application.OpenDocumentFile(modelPath, opts);
                    }

                    if (projectDocumet != null && projectDocumet.IsValidObject)
                    {
                        if (projectDocumet.IsFamilyDocument)
                        {
                            //Es una familia
                            types = GetFamilyTypesInFamilyDocument(projectDocumet, false, types, nombre, ref tiposAgregados);

                            var tiposFamiliaSelected = string.Empty;

                            tiposFamiliaSelected = Path.GetFileNameWithoutExtension(completePath);

                            if (types != null && types.Count > 0 && types[0].TiposUniqueId != null && !string.IsNullOrEmpty(types[0].TiposUniqueId))
                            {
                                tiposFamiliaSelected = types[0].TiposUniqueId;
                            }


                            //Guardar la información del txt si existe.

                            bool ExisteTxt = false;

                            types = obtenerTiposTxt(completePath, tiposFamiliaSelected, false, types, ref tiposAgregados, out ExisteTxt);




                        }
                        else
                        {
                            //Comprobar si es un grupo o un sistema de familias
                            if (!manageFamilyItem.IsMaterial)
                            {
                                //Es un objeto normal insertable

                                IxviRio.UpdateBIM.Core.Model.Clasificacion clasificacion = new IxviRio.UpdateBIM.Core.Model.Clasificacion();

                                if (!manageFamilyItem.IsGroup)
                                {
                                    types = GetRVTElementType(out clasificacion, projectDocumet, false, types, ref tiposAgregados);
                                }
                                else
                                {
                                    GetRVTObjetosGrupo(projectDocumet, false);
                                }
                            }
                            else
                            {
                                types = GetRVTMaterial(projectDocumet, false, types, ref tiposAgregados);
                            }
                        }

                        projectDocumet.Close(false);

                    }
                }
                catch (Exception e)
                {
                    if (projectDocumet != null && projectDocumet.IsValidObject)
                    {
                        try
                        {
                            projectDocumet.Close(false);
                        }
                        catch (Exception es)
                        {

                        }
                    }
                }
                finally
                {
                    //Eliminar los tipos no encontrados
                    retrieveTypesOk(manageFamilyItem.Types, tiposAgregados);
                    // Materials are pruned against the same tiposAgregados list, since types and
                    // materials record their unique ids in one list.
                    retrieveTypesOk(manageFamilyItem.Materials, tiposAgregados);
                }

            }

            return types;


        }

        /// <summary>
        /// Solo extraer los grupos de una familia grupo
        /// </summary>
        /// <param name="completePath"></param>
        /// <param name="uiapp"></param>
        /// <param name="manageFamilyItem"></param>
        /// <returns></returns>
        internal static ManageFamilyItem GetOnlyObjectGroupGestorContenido(string completePath, UIApplication uiapp, ManageFamilyItem manageFamilyItem)
        {
            // Opens the file, fills GroupObjects with the library items used inside it (see
            // GetRVTObjetosGrupo), and closes it. On failure, the file is closed and
            // manageFamilyItem is returned as it was.
            Document document = uiapp.ActiveUIDocument.Document;
            Document projectDocumet = null;
            string nombre = string.Empty;



            if (document != null && document.IsValidObject)
            {
                try
                {

                    OpenOptions opts = new OpenOptions();


                    ModelPath modelPath = ModelPathUtils.ConvertUserVisiblePathToModelPath(completePath);

                    opts.DetachFromCentralOption = DetachFromCentralOption.DetachAndDiscardWorksets;

                    if (uiapp.Application.VersionNumber == "2022" || uiapp.Application.VersionNumber == "2023" || uiapp.Application.VersionNumber == "2024" || uiapp.Application.VersionNumber == "2025")
                    {
                        projectDocumet = uiapp.Application.OpenDocumentFile(completePath);
                    }
                    else
                    {
                        projectDocumet = uiapp.Application.OpenDocumentFile(modelPath, opts);
                    }

                    if (projectDocumet != null && projectDocumet.IsValidObject)
                    {
                        manageFamilyItem.GroupObjects = GetRVTObjetosGrupo(projectDocumet, false);

                        projectDocumet.Close(false);


                    }
                }
                catch (Exception e)
                {
                    if (projectDocumet != null && projectDocumet.IsValidObject)
                    {
                        try
                        {
                            projectDocumet.Close(false);
                        }
                        catch (Exception es)
                        {

                        }
                    }
                }

            }

            return manageFamilyItem;


        }

        /// <summary>
        /// Cargar la familia en un proyecto temporal para obtener su clasificación, si es insertable y el nombre de su primer tipo
        /// </summary>
        /// <param name="completePath"></param>
        /// <param name="uiapp"></param>
        /// <param name="manageFamilyItem"></param>
        /// <returns></returns>
        private static ManageFamilyItem FamilySymbolHasInstances(UIApplication uiapp, string completePath, ManageFamilyItem manageFamilyItem, out string nombre)
        {
            // Uses a new, empty imperial project as a scratch document. The family is loaded into
            // it, its classification is recorded, and the first type is activated and checked with
            // CanPlaceElementType, whose answer sets IsInsertable. The scratch document is then
            // closed without saving. nombre receives the first type's name and stays empty when
            // anything fails.
            Family family = null;

            nombre = string.Empty;

            // A separate document keeps the user's active project untouched by this test load.
            Document document = uiapp.Application.NewProjectDocument(UnitSystem.Imperial);
            if (document != null && document.IsValidObject)
            {

                using (Transaction f_trans = new Transaction(document, "Load Family"))
                {

                    try
                    {
                        App.OcultarMensajesRevit = true;
                        f_trans.Start();
                        FailureHandler fh = new FailureHandler();
                        FailureHandlingOptions fho = f_trans.GetFailureHandlingOptions();
                        fho.SetFailuresPreprocessor(fh);
                        fho.SetClearAfterRollback(true);
                        f_trans.SetFailureHandlingOptions(fho);
                        document.LoadFamily(completePath, out family);

                        IxviRio.UpdateBIM.Core.Model.Clasificacion clasifica = new IxviRio.UpdateBIM.Core.Model.Clasificacion();


                        if (family != null)
                        {
                            SaveInternalParameters(family, manageFamilyItem, clasifica);

                            manageFamilyItem.Clasifica = clasifica;
                        }

                        List<Element> familySymbols = Enumerable.ToList(Enumerable.Cast<Element>(new FilteredElementCollector(document)
                              .WherePasses(new FamilySymbolFilter(family.Id))));


                        if (familySymbols.Count > 0)
                        {

                            FamilySymbol symbol = familySymbols[0] as FamilySymbol;

                            if (symbol != null && symbol.IsValidObject)
                            {
                                if (!symbol.IsActive) symbol.Activate();

                                // nombre is only set when a first type exists and is valid.
                                manageFamilyItem.IsInsertable = uiapp.ActiveUIDocument.CanPlaceElementType(symbol);
                                nombre = symbol.Name;



                            }


                        }

                        f_trans.Commit();
                    }
                    catch (Exception e)
                    {

                    }
                    finally
                    {
                        App.OcultarMensajesRevit = false;
                    }
                }

                document.Close(false);
            }

            return manageFamilyItem;
        }

        /// <summary>
        /// Records the family's built-in category name, the file kind for .rfa document names, the
        /// placement type and the subcategories. Category and subcategory names come from
        /// Enum.GetName over BuiltInCategory, which returns null for ids that are not built-in, so
        /// such subcategories, user-defined ones included, are left out. Example: a family in the
        /// doors category records "OST_Doors".
        /// </summary>
        private static void SaveInternalParameters(Family family, ManageFamilyItem manageFamilyItem, IxviRio.UpdateBIM.Core.Model.Clasificacion clasificacion)
        {
            string familyCategory = System.Enum.GetName(typeof(BuiltInCategory), family.FamilyCategoryId.IntegerValue);

            if (!string.IsNullOrEmpty(familyCategory))
            {
                clasificacion.Revit_Category = familyCategory;
            }

            if (!string.IsNullOrEmpty(manageFamilyItem.DocumentName))
            {
                if (Path.GetExtension(manageFamilyItem.DocumentName).ToString().ToUpper() == ".RFA")
                {
                    clasificacion.File_Extension = ".RFA";
                    clasificacion.Element_Type = "FAMILY";
                }
            }

            string placementType = family.FamilyPlacementType.ToString();

            if (!string.IsNullOrEmpty(placementType))
            {
                clasificacion.Placement_Type = family.FamilyPlacementType.ToString();
            }

            //Sacar todas las subcategorias y guardarlas en la clasificacion para posibles futuros filtrados
            clasificacion.SubCategoryFamily = new List<IxviRio.UpdateBIM.Core.Model.ManageSubCategoryFamily>();

            if (family.FamilyCategory.SubCategories != null)
            {
                CategoryNameMapIterator categoryNameMapIterator = family.FamilyCategory.SubCategories.ForwardIterator();
                while (categoryNameMapIterator.MoveNext())
                {
                    Category subCat = categoryNameMapIterator.Current as Category;

                    string type = System.Enum.GetName(typeof(BuiltInCategory), subCat.Id.IntegerValue);
                    string value = subCat.Name.ToString();

                    if (type != null && value != null && !string.IsNullOrEmpty(type) && !string.IsNullOrEmpty(value))
                    {
                        //Se añade la categoría de Revit de la subcategoría y su nombre
                        IxviRio.UpdateBIM.Core.Model.ManageSubCategoryFamily manageSubCategoryFamily = new IxviRio.UpdateBIM.Core.Model.ManageSubCategoryFamily();
                        manageSubCategoryFamily.Parameter = type;
                        manageSubCategoryFamily.Value = value;
                        clasificacion.SubCategoryFamily.Add(manageSubCategoryFamily);
                    }
                }
            }


        }

        /// <summary>
        /// Classification for system-family types from project files: the category comes from the
        /// element, the extension is fixed to .RVT and the element type to FAMILY SYSTEM. Each
        /// built-in subcategory also records the category in its Type field, or an empty string
        /// when the category had no built-in name.
        /// </summary>
        private static void SaveInternalParametersRVT(Element family, List<ManageFamilyTypes> systemFamilies, IxviRio.UpdateBIM.Core.Model.Clasificacion clasificacion)
        {
            if (!string.IsNullOrEmpty(family.Category.Name))
            {
                clasificacion.Revit_Category = System.Enum.GetName(typeof(BuiltInCategory), family.Category.Id.IntegerValue);
            }

            clasificacion.File_Extension = ".RVT";
            clasificacion.Element_Type = "FAMILY SYSTEM";



            //Sacar todas las subcategorias y guardarlas en la clasificacion para posibles futuros filtrados
            clasificacion.SubCategoryFamily = new List<IxviRio.UpdateBIM.Core.Model.ManageSubCategoryFamily>();
            if (family.Category.SubCategories != null)
            {
                CategoryNameMapIterator categoryNameMapIterator = family.Category.SubCategories.ForwardIterator();
                    while (categoryNameMapIterator.MoveNext())
                    {
                        Category subCat = categoryNameMapIterator.Current as Category;

                        string type = System.Enum.GetName(typeof(BuiltInCategory), subCat.Id.IntegerValue);
                        string value = subCat.Name.ToString();

                        if (type != null && value != null && !string.IsNullOrEmpty(type) && !string.IsNullOrEmpty(value))
                        {
                            IxviRio.UpdateBIM.Core.Model.ManageSubCategoryFamily manageSubCategoryFamily = new IxviRio.UpdateBIM.Core.Model.ManageSubCategoryFamily();
                            if (clasificacion.Revit_Category != null)
                            {
                                manageSubCategoryFamily.Type = clasificacion.Revit_Category;
                            }
                            else
                            {
                                manageSubCategoryFamily.Type = string.Empty;
                            }
                            manageSubCategoryFamily.Parameter = type;
                            manageSubCategoryFamily.Value = value;
                            clasificacion.SubCategoryFamily.Add(manageSubCategoryFamily);


                        }


                    }
                }
        }

        /// <summary>
        /// Exports a 150 dpi PNG of a new isometric view of the family document, on a white
        /// background with the scale capped at 10, and returns the path built for it. An exception
        /// gives an empty string.
        /// </summary>
        internal static string Get3DImage(string tempImageFile, Document documetProject)
        {
            using (Transaction f_trans = new Transaction(documetProject, "Get Image"))
            {
                try
                {
                    App.OcultarMensajesRevit = true;
                    f_trans.Start();
                    FailureHandler fh = new FailureHandler();
                    FailureHandlingOptions fho = f_trans.GetFailureHandlingOptions();
                    fho.SetFailuresPreprocessor(fh);
                    fho.SetClearAfterRollback(true);
                    f_trans.SetFailureHandlingOptions(fho);



                    View3D view = null;

                    
                    FilteredElementCollector viewCollector =
                        new FilteredElementCollector( documetProject );

                    IEnumerable<View3D> rq = from v in viewCollector.OfClass( typeof( View3D ) ).Cast<View3D>()
                                             where !v.IsTemplate
                                             select v;

                    // Existe vista 3d? (no template)
                    if( rq.Any() )
                    {
                        // Seleccionar una cualquiera
                        view = rq.First();
                    }

                    if (view != null)
                    {
                        // Select the first 3D View Type
                        IEnumerable<ViewFamilyType> ieViewFamilyType
                                                             = from vt
                                                               in new FilteredElementCollector(documetProject)
                                                                       .OfClass(typeof(ViewFamilyType))
                                                                       .Cast<ViewFamilyType>()
                                                               where vt.ViewFamily == ViewFamily.ThreeDimensional
                                                               select vt;

                        ViewFamilyType viewFamilyType
                          = ieViewFamilyType.FirstOrDefault<ViewFamilyType>();

                       // A new isometric view is created from the first 3D view family type. The
                       // non-template 3D view found above is not exported; only its presence is
                       // checked.
                       view = View3D.CreateIsometric(documetProject, viewFamilyType.Id);

                        Parameter param = view.get_Parameter(BuiltInParameter.VIEW_DISPLAY_MODEL);
                        if (param != null)
                        {
                            param.Set(6);
                        }

                        // Scale values above 10 are lowered to 10; smaller ones are kept.
                        if (view.Scale > 10) view.Scale = 10;
                        
                        Autodesk.Revit.DB.Color white = new Autodesk.Revit.DB.Color( 255, 255, 255 );

                        view.SetBackground( ViewDisplayBackground.CreateGradient( white, white, white ) );


                        ImageExportOptions options = new ImageExportOptions();

                        options.FilePath = tempImageFile;
                        options.FitDirection = FitDirectionType.Horizontal;
                        options.HLRandWFViewsFileType = ImageFileType.PNG;
                        options.ImageResolution = ImageResolution.DPI_150;

                        options.ShouldCreateWebSite = false;
                        options.SetViewsAndSheets(new List<ElementId>() { view.Id });

                        options.ExportRange = ExportRange.SetOfViews;
                        options.ZoomType = ZoomFitType.FitToPage;

                        ElementId viewId = view.Id;

                        if (ImageExportOptions.IsValidFileName(tempImageFile))
                        {

                            // The returned path replaces the last four characters, the .png
                            // extension, with the name ImageExportOptions.GetFileName gives the
                            // view, plus .jpg. Example: tmp\x.png and a name part N give
                            // tmp\xN.jpg.
                            tempImageFile = tempImageFile.Remove(tempImageFile.Length - 4, 4) + ImageExportOptions.GetFileName(documetProject, viewId) + ".jpg";
                            documetProject.ExportImage(options);
                        }

                    }

                    f_trans.Commit();
                }
                catch (Exception e)
                {

                    tempImageFile = string.Empty;


                }
                finally
                {
                    App.OcultarMensajesRevit = false;
                }
            }

            return tempImageFile;
        }

        /// <summary>
        /// Makes one 400 by 400 preview for each entry of manageFamilyItem.Types that has a
        /// same-named type in the document. Each preview is saved as a PNG in the temp folder,
        /// uploaded through InsertDataImage, and the returned id is recorded on the entry. The
        /// first image written also becomes ImageRutaRevit, and the path of the last one is
        /// returned.
        /// </summary>
        internal static string Get3DImageFamilySystem(string tempImageFile, Document documetProject, ManageFamilyItem manageFamilyItem)
        {
            string ImageFileName = string.Empty;

            using (Transaction f_trans = new Transaction(documetProject, "Get Image"))
            {
                try
                {
                    App.OcultarMensajesRevit = true;
                    f_trans.Start();
                    FailureHandler fh = new FailureHandler();
                    FailureHandlingOptions fho = f_trans.GetFailureHandlingOptions();
                    fho.SetFailuresPreprocessor(fh);
                    fho.SetClearAfterRollback(true);
                    f_trans.SetFailureHandlingOptions(fho);



                    ImageConverter converter = new ImageConverter();


                    AppCore appCore = new AppCore();

                    List<ElementType> coincidenceType = Enumerable.ToList(Enumerable.Cast<ElementType>(new FilteredElementCollector(documetProject).OfClass(typeof(ElementType)).ToElements()
                        .Where(e => e is ElementType && !(e is FamilySymbol))));

                    bool esPrimeraImagen = false;
                    foreach (ElementType item in coincidenceType)
                    {
                        foreach (var types in manageFamilyItem.Types)
                        {
                            if (item.Name == types.TiposName)
                            {
                                // GetPreviewImage returns a Bitmap, which ImageConverter turns
                                // into bytes and ByteArrayToBitmapImage2 turns into a BitmapImage
                                // before PNG encoding.
                                manageFamilyItem.Image = appCore.ByteArrayToBitmapImage2((byte[])converter.ConvertTo(item.GetPreviewImage(new System.Drawing.Size(400, 400)), typeof(byte[])), string.Empty);

                                //Comprobar que la imagen no esta vacia y añadir a gestor contenido para subirla a internet

                                if (manageFamilyItem.Image != null)
                                {

                                    //Convert BitmapImage to Byte[]

                                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                                    encoder.Frames.Add(BitmapFrame.Create(manageFamilyItem.Image));

                                    byte[] result;
                                    using (var stream = new System.IO.MemoryStream())
                                    {
                                        encoder.Save(stream);
                                        result = stream.ToArray();
                                    }

                                    //Guardar la imagen en la ruta temporal para poder subirla al servidor.
                                    ImageFileName = System.IO.Path.GetTempFileName();

                                    // GetTempFileName yields a unique name, and only its extension
                                    // is changed for the PNG.
                                    ImageFileName = Path.ChangeExtension(ImageFileName, ".png");

                                    File.WriteAllBytes(ImageFileName, result);

                                    if (!esPrimeraImagen)
                                    {
                                        manageFamilyItem.ImageRutaRevit = ImageFileName;
                                    }
                                    esPrimeraImagen = true;

                                    Guid idImageparaTipo = IxviRio.UpdateBIM.Core.Consultas.InsertDataImage(ImageFileName);

                                    // An empty id from the upload leaves the type's IdImage as it
                                    // was.
                                    if (idImageparaTipo != Guid.Empty)
                                    {
                                        types.IdImage = idImageparaTipo;
                                    }


                                }
                            }
                        }
                    }

                    f_trans.Commit();
                }
                catch (Exception e)
                {

                    tempImageFile = string.Empty;


                }
                finally
                {
                    App.OcultarMensajesRevit = false;
                }
            }

            return ImageFileName;
        }

        /// <summary>
        /// Fallback when no 3D image path came back. Exports the first view of any kind in the
        /// document as a 150 dpi PNG and returns the path built for it, as Get3DImage does. Returns
        /// empty when the document has no view or the export throws.
        /// </summary>
        internal static string Get2DImage(string tempImageFile, Document documetProject)
        {
            using (Transaction f_trans = new Transaction(documetProject, "Get 2D Image"))
            {
                try
                {
                    App.OcultarMensajesRevit = true;
                    f_trans.Start();
                    FailureHandler fh = new FailureHandler();
                    FailureHandlingOptions fho = f_trans.GetFailureHandlingOptions();
                    fho.SetFailuresPreprocessor(fh);
                    fho.SetClearAfterRollback(true);
                    f_trans.SetFailureHandlingOptions(fho);

                    // The first view in collector order is used, whatever its kind.
                    List<Autodesk.Revit.DB.View> ParamsSetViews = Enumerable.ToList(Enumerable.Cast<Autodesk.Revit.DB.View>(new FilteredElementCollector(documetProject).OfClass(typeof(Autodesk.Revit.DB.View)).ToElements()));
                    if (ParamsSetViews.Count > 0 && ParamsSetViews[0] != null && ParamsSetViews[0].IsValidObject)
                    {
                        Autodesk.Revit.DB.View ParamsSetView = ParamsSetViews[0];

                        IList<ElementId> views = new List<ElementId>();

                        views.Add(ParamsSetView.Id);

                        Parameter parameter = ParamsSetView.get_Parameter(BuiltInParameter.VIEW_DISPLAY_MODEL);
                        if (parameter != null)
                        {
                            parameter.Set(6);
                        }


                        ImageExportOptions options = new ImageExportOptions();

                        options.FilePath = tempImageFile;
                        options.FitDirection = FitDirectionType.Horizontal;
                        options.HLRandWFViewsFileType = ImageFileType.PNG;
                        options.ImageResolution = ImageResolution.DPI_150;

                        options.ShouldCreateWebSite = false;
                        options.SetViewsAndSheets(views);

                        options.ExportRange = ExportRange.SetOfViews;

                        if (ImageExportOptions.IsValidFileName(tempImageFile))
                        {
                            tempImageFile = tempImageFile.Remove(tempImageFile.Length - 4, 4) + ImageExportOptions.GetFileName(documetProject, views[0]) + ".jpg";
                            documetProject.ExportImage(options);
                        }


                    }
                    else
                    {

                        tempImageFile = string.Empty;

                    }
                    f_trans.Commit();
                }
                catch (Exception e)
                {

                    tempImageFile = string.Empty;


                }
                finally
                {
                    App.OcultarMensajesRevit = false;
                }
            }

            return tempImageFile;
        }

        /// <summary>
        /// Adds or updates one entry per family type through InsertTypeInList, all tied to the
        /// owner family's unique id. Each entry gets a snapshot of every family parameter and its
        /// value in that type. An empty type name falls back to the family's name and then to
        /// nombre.
        /// </summary>
        internal static List<ManageFamilyTypes> GetFamilyTypesInFamilyDocument(Document familyDoc, bool enBD, List<ManageFamilyTypes> types, string nombre, ref List<string> tiposAgregados)
        {
            AppCore appCore = new AppCore();
            BitmapImage imagen = appCore.ByteArrayToBitmapImage2(null, string.Empty);
            if (familyDoc != null && familyDoc.IsValidObject && familyDoc.IsFamilyDocument)
            {
                FamilyManager manager = familyDoc.FamilyManager;

                // Get the family types in this family document
                FamilyTypeSetIterator fsi = manager.Types.ForwardIterator();
                fsi.Reset();
                // Iterate over the family types
                while (fsi.MoveNext())
                {
                    FamilyType fType = fsi.Current as FamilyType;

                    string typeName = fType.Name;
                    
                    // Whitespace-only names count as empty for the first fallback.
                    if(string.IsNullOrWhiteSpace( typeName))
                    {
                        typeName = familyDoc.OwnerFamily.Name;
                    }
                    if (string.IsNullOrEmpty(typeName))
                    {
                        typeName = nombre;
                    }



                    if (!string.IsNullOrWhiteSpace(typeName))
                    {



                        types = InsertTypeInList(enBD, imagen, types, typeName, familyDoc.OwnerFamily.UniqueId, ref tiposAgregados);

                        // The entry is found again by original name to attach its parameters;
                        // InsertTypeInList has just added or updated it, so it exists.
                        ManageFamilyTypes ty = types.Find(x => x.TiposNameOriginal == typeName);


                        //Añadir parámetros de tipos asociados al tipo de la familia

                        IList<FamilyParameter> parameters = manager.GetParameters();
                        ty.parametros = new List<ParameterInType>();


                        foreach (FamilyParameter parameter in parameters)
                        {
                        // The value is taken from the display text when there is any; otherwise
                        // the raw double, in internal units, is turned into text.
                        string iParamValue = fType.AsValueString(parameter);
                            if (string.IsNullOrEmpty(iParamValue)) iParamValue = fType.AsDouble(parameter).ToString() ?? "";
                            if (string.IsNullOrEmpty(iParamValue)) iParamValue = fType.AsInteger(parameter).ToString() ?? "";
                            if (string.IsNullOrEmpty(iParamValue)) iParamValue = fType.AsString(parameter) ?? "";

                        string idParameter = string.Empty;
                        // Only shared parameters have a GUID to store; the others keep an empty
                        // id.
                        if (parameter.IsShared)
                        {
                            if (!string.IsNullOrEmpty(parameter.GUID.ToString()))
                            {
                                idParameter = parameter.GUID.ToString();
                            }
                        }


                        // Built-in parameters have ids that map to BuiltInParameter names. For the
                        // others Enum.GetName returns null, which is replaced by an empty string.
                        string nombreParametroInterno = System.Enum.GetName(typeof(BuiltInParameter), parameter.Id.IntegerValue);
                        if (string.IsNullOrEmpty(nombreParametroInterno))
                        {
                            nombreParametroInterno = string.Empty;
                        }


                        ty.parametros.Add(new IxviRio.UpdateBIM.Manage.Model.ParameterInType()
                        {
                            parameter_name = parameter.Definition.Name,
                            parameter_value = iParamValue,
                            ParameterGroup = parameter.Definition.ParameterGroup.ToString(),
                            ParameterType = parameter.Definition.ParameterType.ToString(),
                            UnitType = parameter.Definition.GetType().ToString(),
                            IsDeterminedByFormula = parameter.IsDeterminedByFormula,
                            IsInstance = parameter.IsInstance,
                            IsReadOnly = parameter.IsReadOnly,
                            IsReporting = parameter.IsReporting,
                            IsShared = parameter.IsShared,
                            StorageType = parameter.StorageType.ToString(),
                            UserModifiable = parameter.UserModifiable,
                            IdCategoryParameter = parameter.Id.IntegerValue.ToString() ?? "",
                            id_parameter = idParameter,
                            InternalNameParameter = nombreParametroInterno
                        });
                        }








                    }

                }
            }

            return types;

        }


        /// <summary>
        /// Scans a project file for system-family content. Every non-type element of a model
        /// category that is not a FamilyInstance is examined once per type. Types used outside
        /// detail components and found in the super-component map are added to systemFamilies, the
        /// classification is recorded, and texture names of the element's materials are noted. Each
        /// type's parameters are then stored on the entry named like the element. The
        /// classification is returned through clasificacion and also set on the first entry.
        /// </summary>
        internal static List<ManageFamilyTypes> GetRVTElementType(out IxviRio.UpdateBIM.Core.Model.Clasificacion clasificacion, Document documetProject, bool enBD, List<ManageFamilyTypes> systemFamilies, ref List<string> tiposAgregados)
        {
            AppCore appCore = new AppCore();

            IxviRio.UpdateBIM.Core.Model.Clasificacion systemFamily = new IxviRio.UpdateBIM.Core.Model.Clasificacion();




            //Tipos ya procesados
            List<ElementId> firstPassCodesbook = new List<ElementId>();

            // Types whose elements are in the detail components category are never added.
            List<ElementId> categoriesToAvoid = new List<ElementId>();

            categoriesToAvoid.AddRange(new ElementId[]
            {
                documetProject.Settings.Categories.get_Item(BuiltInCategory.OST_DetailComponents).Id
            });


            //Imagen general del objeto
            BitmapImage imagen = appCore.ByteArrayToBitmapImage2(null, string.Empty);


            // An IntegerValue of -1 marks an invalid type id, so elements without a type are left
            // out.
            List<Element> elements = Enumerable.ToList(Enumerable.Where<Element>(new FilteredElementCollector(documetProject).WhereElementIsNotElementType().ToElements(),
                e => e.GetTypeId() != null && e.GetTypeId().IntegerValue != -1 && e.Category != null && e.Category.CategoryType == CategoryType.Model && e.GetType() != typeof(FamilyInstance)));
            
            if (elements.Count > 0)
            {
                foreach (Element element in elements)
                {
                    Element elt = documetProject.GetElement(element.GetTypeId());
                    ElementType elementType = elt as ElementType;
                    // firstPassCodesbook records handled type ids, so each type is processed once
                    // however many elements use it.
                    if (firstPassCodesbook.Contains(elementType.Id) == false && elementType.Category != null && elementType.Category.CategoryType == CategoryType.Model)
                    {
                        List<Element> familiesOfGivenType = new FilteredElementCollector(element.Document).WhereElementIsNotElementType().ToElements()
                        .Where(ins => ins.GetTypeId().IntegerValue.Equals(elementType.Id.IntegerValue)).ToList();

                        if (familiesOfGivenType.Count > 0 && element.Category != null && element.Category.CategoryType == CategoryType.Model && !categoriesToAvoid.Contains(element.Category.Id))
                        {
                            string typeName = string.Empty;

                            // GetSystemFamilySuperComponent groups the type's elements under keys
                            // of the form category_name. Only the key built from the first
                            // element's category and name is used, e.g. "Walls_W1", and its first
                            // element must be valid and the element must not be model text.
                            foreach (KeyValuePair<string, List<Element>> familyNameAndSiste in IxviRio.UpdateBIM.Core.Model.Repositories.cManageItems.GetSystemFamilySuperComponent(elementType, familiesOfGivenType))
                            {
                                if (familyNameAndSiste.Key == familiesOfGivenType[0].Category.Name + '_' + familiesOfGivenType[0].Name)
                                {
                                    Element superComponent = familyNameAndSiste.Value[0];
                                    if (superComponent != null && superComponent.IsValidObject && element.GetType() != typeof(ModelText) && element.GetType() != typeof(ModelTextType))
                                    {
                                        systemFamilies = InsertTypeInList(enBD, imagen, systemFamilies, elementType.Name, elementType.UniqueId, ref tiposAgregados);

                                        SaveInternalParametersRVT(familiesOfGivenType[0], systemFamilies, systemFamily);

                                        systemFamilies[0].clasifica = systemFamily;

                                        foreach (ElementId matId in element.GetMaterialIds(false))
                                        {
                                            try
                                            {
                                                Material mat = documetProject.GetElement(matId) as Material;
                                                var ele = (documetProject.GetElement(mat.AppearanceAssetId) as AppearanceAssetElement).GetRenderingAsset();

                                                for (int i = 0; i < ele.Size; i++)
                                                {
                                                    AssetProperty ap = ele.Get(i);

                                                    if (ap.NumberOfConnectedProperties >= 1)
                                                    {
                                                        Asset asset = ap.GetConnectedProperty(0) as Asset;

                                                        if (asset.Name == "UnifiedBitmapSchema")
                                                        {
                                                            AssetPropertyString pString = asset.FindByName(UnifiedBitmap.UnifiedbitmapBitmap) as AssetPropertyString;

                                                            if (!string.IsNullOrEmpty(pString.Value))
                                                            {
                                                                ManageFamilyTypes managefamilytypes = systemFamilies.Where(e => e.TiposNameOriginal == element.Name).FirstOrDefault();

                                                                // Only an entry that already has an ImageName
                                                                // receives the texture's file name, e.g. a path
                                                                // ending in brick.png gives brick.png.
                                                                if (managefamilytypes != null && !string.IsNullOrEmpty(managefamilytypes.ImageName))
                                                                {
                                                                    managefamilytypes.ImageName = Path.GetFileName(pString.Value);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            catch (Exception e)
                                            {

                                            }
                                        }
                                    }
                                }
                            }






                            firstPassCodesbook.Add(elementType.Id);
                        }


                        if (elementType != null && elementType.Category != null && elementType.Category.CategoryType == CategoryType.Model)
                        {
                            // Parameters go to the entry whose original name equals element.Name.
                            // When no entry has that name, none are recorded.
                            ManageFamilyTypes ty1 = systemFamilies.Where(e => e.TiposNameOriginal == element.Name).FirstOrDefault();
                            if (ty1 != null)
                            {
                                //Añadir parámetros de tipos asociados al tipo de la familia
                                ty1.parametros = new List<ParameterInType>();

                                foreach (Parameter par in elementType.Parameters)
                                {
                                    if (par.HasValue)
                                    {
                                        // Display text first, then the string, double and integer
                                        // readings as fallbacks.
                                        string parCurrValue = par.AsValueString();

                                        if (string.IsNullOrEmpty(parCurrValue))
                                        {
                                            parCurrValue = par.AsString() ?? "";
                                        }

                                        if (string.IsNullOrEmpty(parCurrValue))
                                        {
                                            parCurrValue = par.AsDouble().ToString() ?? "";
                                        }

                                        if (string.IsNullOrEmpty(parCurrValue))
                                        {
                                            parCurrValue = par.AsInteger().ToString() ?? "";
                                        }




                                        string idParameter = string.Empty;
                                        if (par.IsShared)
                                        {
                                            if (!string.IsNullOrEmpty(par.GUID.ToString()))
                                            {
                                                idParameter = par.GUID.ToString();
                                            }
                                        }



                                        ty1.parametros.Add(new IxviRio.UpdateBIM.Manage.Model.ParameterInType()
                                        {
                                            parameter_name = par.Definition.Name,
                                            parameter_value = parCurrValue,
                                            ParameterGroup = par.Definition.ParameterGroup.ToString(),
                                            ParameterType = par.Definition.ParameterType.ToString(),
                                            UnitType = par.Definition.GetType().ToString(),
                                            IsReadOnly = par.IsReadOnly, 
                                            IsShared = par.IsShared,
                                            StorageType = par.StorageType.ToString(),
                                            UserModifiable = par.UserModifiable,
                                            IdCategoryParameter = par.Id.IntegerValue.ToString() ?? "",
                                            id_parameter = idParameter
                                        });

                                    }
                                }
                            }


                        }
                    }
                }
            }

            if (systemFamilies[0] != null)
            {
                systemFamilies[0].clasifica = systemFamily;
            }


            clasificacion = systemFamily;


            return systemFamilies;

        }


        /// <summary>
        /// Lists the content used inside a group file. Each distinct pair of family name and type
        /// name, from family instances and then from the system elements returned by
        /// Funciones.SelectionSystemElements, becomes one entry with its number of occurrences and
        /// the manufacturer, item and checksum from the type's IxviRioVersionFile stamp. A stamped
        /// type must resolve to a catalogue type by name; otherwise an error is shown and null is
        /// returned. Example: three instances of type T1 of family F give one entry F/T1 with Count
        /// 3.
        /// </summary>
        internal static List<IxviRio.UpdateBIM.Core.Model.FamilyItemGroupObject> GetRVTObjetosGrupo(Document documetProject, bool enBD = false)
        {
            List<IxviRio.UpdateBIM.Core.Model.FamilyItemGroupObject> listaFamiliasGrupo = new List<IxviRio.UpdateBIM.Core.Model.FamilyItemGroupObject>();

            using (var enumerator = new FilteredElementCollector(documetProject).OfClass(typeof(FamilyInstance)).GetEnumerator())
            {
                

                while (enumerator.MoveNext())
                {
                    FamilyInstance item = (FamilyInstance)enumerator.Current;

                    //Guardar la versión del tipo en uso

                    Guid idManufacturer = Guid.Empty; Guid idItem = Guid.Empty; string MD5 = string.Empty;

                    string versionTipoenProyecto = ParametroCompartido.ObtenerValorComoString(item.Symbol, NombreParametroCompartido.IxviRioVersionFile.ToString());

                    if(!string.IsNullOrEmpty(versionTipoenProyecto))
                    {
                        AppCore.GetVersionData(versionTipoenProyecto, out idManufacturer, out idItem, out MD5);
                    }

                    // idItem stays empty when the type has no stamp.
                    if (idItem != Guid.Empty)
                    {
                        IxviRio.UpdateBIM.Core.Model.FamilyItemGroupObject fIGO = listaFamiliasGrupo.FirstOrDefault(item2 => item2.FamilyItemName == item.Symbol.FamilyName && item2.TypeName == item.Name);

                        if (fIGO == null)
                        {
                            fIGO = new IxviRio.UpdateBIM.Core.Model.FamilyItemGroupObject();
                            fIGO.FamilyItemName = item.Symbol.FamilyName;
                            fIGO.TypeName = item.Name;
                            fIGO.Count = 0;
                            fIGO.IdFamilyItemObject = idItem;
                            fIGO.IdManufacturerObject = idManufacturer;
                            fIGO.MD5 = MD5;



                            //Obtener el IdTipo según el nombre del tipo
                            IxviRio.UpdateBIM.Core.Model.Tipos.Tipo tipo;
                            // The catalogue type is looked up by the instance's name within the
                            // stamped item.
                            if (IxviRio.UpdateBIM.Core.Model.Tipos.TiposController.GetTipeFromName(out tipo, item.Name, idItem))
                            {
                                fIGO.IdTypeObject = tipo.Id;

                            }
                            else
                            {

                                Mensajes.MostrarError("Una de las familias del grupo no existe en UpdateBIM");
                                return null;
                            }

                            listaFamiliasGrupo.Add(fIGO);
                        }

                        fIGO.Count += 1;
                    }
                    else
                    {
                        IxviRio.UpdateBIM.Core.Model.FamilyItemGroupObject fIGO = listaFamiliasGrupo.FirstOrDefault(item2 => item2.FamilyItemName == item.Symbol.FamilyName && item2.TypeName == item.Name);

                        if (fIGO == null)
                        {
                            fIGO = new IxviRio.UpdateBIM.Core.Model.FamilyItemGroupObject();
                            fIGO.FamilyItemName = item.Symbol.FamilyName;
                            fIGO.TypeName = item.Name;
                            fIGO.Count = 0;
                            fIGO.IdFamilyItemObject = idItem;
                            fIGO.IdManufacturerObject = idManufacturer;
                            fIGO.MD5 = MD5;



                            //Obtener el IdTipo según el nombre del tipo
                            IxviRio.UpdateBIM.Core.Model.Tipos.Tipo tipo;
                            if (IxviRio.UpdateBIM.Core.Model.Tipos.TiposController.GetTipeFromName(out tipo, item.Name, idItem))
                            {
                                fIGO.IdTypeObject = tipo.Id;
                            }

                            listaFamiliasGrupo.Add(fIGO);
                        }

                        fIGO.Count += 1;
                    }

                }

            }

            // System-family elements are counted by their type's family name and type name in the
            // same way as family instances.
            List<Element> systemFamilies = new List<Element>();
            systemFamilies = Funciones.SelectionSystemElements(documetProject);
                foreach (Element element in systemFamilies)
                {
                    if (element != null && element.Category != null)
                    {
                            Element elt = documetProject.GetElement(element.GetTypeId());
                            ElementType elementType = elt as ElementType;

                    //Guardar la versión del tipo en uso

                    Guid idManufacturer = Guid.Empty; Guid idItem = Guid.Empty; string MD5 = string.Empty;

                    string versionTipoenProyecto = ParametroCompartido.ObtenerValorComoString(elementType, NombreParametroCompartido.IxviRioVersionFile.ToString());
                    if(!string.IsNullOrEmpty(versionTipoenProyecto))
                    {
                        AppCore.GetVersionData(versionTipoenProyecto, out idManufacturer, out idItem, out MD5);
                    }

                    if (idItem != Guid.Empty)
                    {
                        IxviRio.UpdateBIM.Core.Model.FamilyItemGroupObject fIGO = listaFamiliasGrupo.FirstOrDefault(item2 => item2.FamilyItemName == elementType.FamilyName && item2.TypeName == elementType.Name);

                        if (fIGO == null)
                        {
                            fIGO = new IxviRio.UpdateBIM.Core.Model.FamilyItemGroupObject();
                            fIGO.FamilyItemName = elementType.FamilyName;
                            fIGO.TypeName = elementType.Name;
                            fIGO.Count = 0;
                            fIGO.IdFamilyItemObject = idItem;
                            fIGO.IdManufacturerObject = idManufacturer;
                            fIGO.MD5 = MD5;



                            //Obtener el IdTipo según el nombre del tipo
                            IxviRio.UpdateBIM.Core.Model.Tipos.Tipo tipo;
                            if (IxviRio.UpdateBIM.Core.Model.Tipos.TiposController.GetTipeFromName(out tipo, elementType.Name, idItem))
                            {
                                fIGO.IdTypeObject = tipo.Id;

                            }
                            else
                            {

                                Mensajes.MostrarError("Una de las familias del grupo no existe en UpdateBIM");
                                return null;
                            }

                            listaFamiliasGrupo.Add(fIGO);
                        }

                        fIGO.Count += 1;
                    }
                    else
                    {
                        // Unstamped system types are listed only when they have a category, and
                        // get a type id only when the lookup by name succeeds.
                        if (elementType.Category != null)
                        { 
                            IxviRio.UpdateBIM.Core.Model.FamilyItemGroupObject fIGO = listaFamiliasGrupo.FirstOrDefault(item2 => item2.FamilyItemName == elementType.FamilyName && item2.TypeName == elementType.Name);

                            if (fIGO == null && elementType.Category != null)
                            {
                                fIGO = new IxviRio.UpdateBIM.Core.Model.FamilyItemGroupObject();
                                fIGO.FamilyItemName = elementType.FamilyName;
                                fIGO.TypeName = elementType.Name;
                                fIGO.Count = 0;
                                fIGO.IdFamilyItemObject = idItem;
                                fIGO.IdManufacturerObject = idManufacturer;
                                fIGO.MD5 = MD5;



                                //Obtener el IdTipo según el nombre del tipo
                                IxviRio.UpdateBIM.Core.Model.Tipos.Tipo tipo;
                                if (IxviRio.UpdateBIM.Core.Model.Tipos.TiposController.GetTipeFromName(out tipo, elementType.Name, idItem))
                                {
                                    fIGO.IdTypeObject = tipo.Id;
                                }

                                listaFamiliasGrupo.Add(fIGO);
                            }

                            fIGO.Count += 1;
                        }
                    }
                }
                }



            return listaFamiliasGrupo;

        }



        /// <summary>
        /// Adds every material of the document, sorted by name, through InsertTypeInList, and
        /// records the file names of its texture bitmaps. A path containing bump goes to
        /// ImageBumpName and any other path to ImageName; paths with invalid characters are
        /// skipped. Example: brick_bump.png sets ImageBumpName and brick.png sets ImageName.
        /// </summary>
        internal static List<ManageFamilyTypes> GetRVTMaterial(Document documetProject, bool enBD, List<ManageFamilyTypes> material, ref List<string> tiposAgregados)
        {
            AppCore appCore = new AppCore();

            //Imagen general del objeto
            BitmapImage imagen = appCore.ByteArrayToBitmapImage2(null, string.Empty);

            List<Element> materials = Enumerable.ToList(
                Enumerable.OrderBy(
                Enumerable.Cast<Element>(new FilteredElementCollector(documetProject).OfClass(typeof(Material))),
                f => f.Name));

            if (materials.Count > 0)
            {
                foreach (Element element in materials)
                {
                    //Tengo un material
                    Material mat = (Material)element;

                    material = InsertTypeInList(enBD, imagen, material, element.Name, element.UniqueId, ref tiposAgregados);


                    AppearanceAssetElement appearanceAsset = documetProject.GetElement(mat.AppearanceAssetId) as AppearanceAssetElement;
                    if (appearanceAsset != null)
                    {
                        var ele = appearanceAsset.GetRenderingAsset();


                        for (int i = 0; i < ele.Size; i++)
                        {
                            AssetProperty ap = ele.Get(i);

                            if (ap.NumberOfConnectedProperties >= 1)
                            {
                                Asset asset = ap.GetConnectedProperty(0) as Asset;

                                if (asset.Name == "UnifiedBitmapSchema")
                                {
                                    AssetPropertyString pString = asset.FindByName(UnifiedBitmap.UnifiedbitmapBitmap) as AssetPropertyString;

                                    if (!string.IsNullOrEmpty(pString.Value))
                                    {
                                        ManageFamilyTypes ManageFamilyTypes = material.Where(e => e.TiposNameOriginal == element.Name).FirstOrDefault();

                                        if (ManageFamilyTypes != null)
                                        {

                                            // Carácteres inválidos en la ruta de archivos
                                            char[] invalidFileNameChars = System.IO.Path.GetInvalidPathChars();

                                            // Comprobar si el nombre del archivo contiene caracteres inválidos
                                            if (pString.Value.Contains("bump") && pString.Value.IndexOfAny(invalidFileNameChars) < 0)
                                            {
                                                ManageFamilyTypes.ImageBumpName = Path.GetFileName(pString.Value);
                                            }
                                            else if (pString.Value.IndexOfAny(invalidFileNameChars) < 0)
                                            {
                                                ManageFamilyTypes.ImageName = Path.GetFileName(pString.Value);
                                            }
 
                                        }
                                        else 
                                        {
                                            ManageFamilyTypes.ImageName = Path.GetFileName(pString.Value);
                                        }
                                    }
                                }
                            }
                        }
                    }


                }
            }
            return material;
        }

        /// <summary>
        /// Adds or refreshes the entry for name. When entries with that original name exist, each
        /// gets uniqueId; otherwise a new entry is appended with TiposName and TiposNameOriginal
        /// set to name, enBD and the given image. In both cases uniqueId is recorded once in
        /// tiposAgregados, so retrieveTypesOk keeps it. Example: a list holding T1 and a call for
        /// T2 appends T2; a second call for T1 only updates its unique id.
        /// </summary>
        internal static List<ManageFamilyTypes> InsertTypeInList(bool enBD, BitmapImage imagen, List<ManageFamilyTypes> types, string name, string uniqueId, ref List<string> tiposAgregados)
        {
            if ((types.Count > 0 && types.Where(e => e.TiposNameOriginal == name).ToList().Count() > 0))
            {
                foreach (ManageFamilyTypes item in types)
                {
                    if (item.TiposNameOriginal == name)
                    {
                        item.TiposUniqueId = uniqueId;
                        if (!tiposAgregados.Contains(uniqueId)) { tiposAgregados.Add(uniqueId); }
                    }
                }
            }
            else if (types.Count == 0 || types.Count > 0 && types.Where(e => e.TiposNameOriginal == name && e.TiposUniqueId == uniqueId).ToList().Count() == 0)
            {

                // Reached only when no entry has this name, so the condition holds here and a new
                // entry is appended.
                types.Add(new ManageFamilyTypes() { TiposName = name, TiposNameOriginal = name, TiposUniqueId = uniqueId, enBD = enBD, Image = imagen });
                if (!tiposAgregados.Contains(uniqueId)) { tiposAgregados.Add(uniqueId); }

            }

            return types;
        }


        /// <summary>
        /// Añadir los tipos asociados a un fichero txt existente
        /// </summary>
        /// <param name="enBD">si es un tipo que esta en la base de datos o no</param>
        /// <param name="imagen">imagen por defecto del objeto</param>
        /// <param name="types">lista</param>
        /// <param name="valoresTipo">tipos y valores de parámetro de cada tipo</param>
        /// <returns></returns>
        internal static List<ManageFamilyTypes> InsertTypeTxtInList(bool enBD, BitmapImage imagen, List<ManageFamilyTypes> types, Dictionary<string, string> valoresTipo, string uniqueId, ref List<string> tiposAgregados)
        {

            // Sets uniqueId on every entry whose original name is a key of valoresTipo. A new
            // entry named after that key is appended only while uniqueId is not yet in
            // tiposAgregados, so with one uniqueId at most one entry is appended per call. New
            // entries are added after the loop because types cannot change while it is being
            // enumerated.
            if ((types.Count > 0))
            {
                List<ManageFamilyTypes> nuevosTipos = new List<ManageFamilyTypes>();
                foreach (ManageFamilyTypes item in types)
                {
                    string nametype = item.TiposNameOriginal;



                    foreach (KeyValuePair<string, string> val in valoresTipo)
                    {

                        if (nametype == val.Key)
                        {
                            item.TiposUniqueId = uniqueId;

                            if (!tiposAgregados.Contains(uniqueId))
                            {
                                //Lo agrego a la lista que siempre va a estar actualizada con cada tipo que agrego que existe en txt para futuras comparaciones para retornar los solo correctos
                                tiposAgregados.Add(uniqueId);

                                nuevosTipos.Add(new ManageFamilyTypes() { TiposName = val.Key, TiposNameOriginal = val.Key, TiposUniqueId = uniqueId, enBD = enBD, Image = imagen });
                            }
                        }

                    }





                }

                types.AddRange(nuevosTipos);
            }

            return types;
        }



        /// <summary>
        /// Walks projectPath recursively. Each subfolder becomes a class level in the repository,
        /// nested under its parent's level, and the .rfa and .rvt files of a folder are analysed
        /// and saved under that folder's class. Files of the folder passed in are processed only
        /// when manageFamilyClass has an id. frmProcess advances once per analysed file, and each
        /// analysis returns the manageFamilyItem used for the next file.
        /// </summary>
        internal static void AnalizarCarpeta(UIApplication uiapp, string projectPath, ManageFamilyItem manageFamilyItem, ManageFamilyClass manageFamilyClass, FrmProcessDialog frmProcess)
        {
            //Analizar documentos
            string[] files = Directory.GetFiles(projectPath);

            if (files.Length > 0)
            {
                if (manageFamilyClass != null && manageFamilyClass.Id != Guid.Empty)
                {
                    foreach (string fileName in files)
                    {
                        string fName = System.IO.Path.GetFileNameWithoutExtension(fileName);
                        string fExtension = System.IO.Path.GetExtension(fileName);
                        string dirname = System.IO.Path.GetDirectoryName(fileName);
                        bool esBlanckFamily = false;
                        // A file name with a dot followed by exactly four characters gives
                        // esBlanckFamily true, and that .rfa is skipped; e.g. "Door.0001" has its
                        // dot at index 4, and 9 - 4 - 1 = 4. Because && binds before ||, the check
                        // applies only to .rfa files, and every .rvt file is analysed.
                        if (fName.Contains('.'))
                        {
                            int countIndexTocut = fName.IndexOf('.');
                            if(fName.Length - countIndexTocut -1 == 4)
                            {
                                esBlanckFamily = true;
                            }
                        }
						if (esBlanckFamily == false && fExtension.ToUpper() == ".RFA" || fExtension.ToUpper() == ".RVT")
						{
							manageFamilyItem = AnalizarDocumento(uiapp, manageFamilyItem, manageFamilyClass, fileName, true);
							frmProcess.Incrementar();
						}
                    }
                }
            }

            //Analizar subdirectorios
            string[] directories = Directory.GetDirectories(projectPath);

            if (directories.Length > 0)
            {
                foreach (string dir in directories)
                {


                    //Creamos un nivel de la familia en BD

                    ManageFamilyClass manageFamilyClassLevel = new ManageFamilyClass() { Name = Path.GetFileName(dir), IdManufacturer = manageFamilyItem.IdManufacturer , IdNivel = 1, IdSubNivel = Guid.Empty};
                    // Top-level folders start at level 1 with no parent. A folder under a known
                    // class takes the parent's level plus one and the parent's id; e.g. a folder
                    // inside a level-2 class becomes level 3.
                    if (manageFamilyClass != null && manageFamilyClass.Id != Guid.Empty)
                    {
                        manageFamilyClassLevel.IdNivel = manageFamilyClass.IdNivel + 1;
                        manageFamilyClassLevel.IdSubNivel = manageFamilyClass.Id;
                    }
                    //Insertar o actualizar Clase para el nivel




                    Guid resultado = cManageFamilyClass.Insertar(manageFamilyClassLevel, true);

                    // The id returned by cManageFamilyClass.Insertar becomes this level's id,
                    // under which the files and subfolders below are saved.
                    manageFamilyClassLevel.Id = resultado;






                    AnalizarCarpeta(uiapp, dir, manageFamilyItem, manageFamilyClassLevel, frmProcess);
                }


            }

        }



        /// <summary>
        /// Uses the file's checksum to decide whether the document at manageFamilyItem.DocumentRuta
        /// is already known for this manufacturer. A known document is reloaded from the
        /// repository, completed from the file when not in a folder scan, and updated in a folder
        /// scan. An unknown document is read fully through GetProjectInfoGestorContenido and then
        /// inserted or updated, depending on whether its name and record already exist. The
        /// returned object replaces the caller's manageFamilyItem.
        /// </summary>
        internal static ManageFamilyItem AnalizarDocumento(UIApplication uiapp, ManageFamilyItem manageFamilyItem, ManageFamilyClass manageFamilyClass, string nombre, bool cargaDirecta)
        {
            List<ManageFamilyItem> manageFamiliyItemList = new List<ManageFamilyItem>();
            List<ManageFamilyTypes> form_type_s = new List<ManageFamilyTypes>();

            if (cargaDirecta)
            {
                // cargaDirecta marks a folder scan: the given path is used, there is no document
                // id yet, and the type list starts empty.
                manageFamilyItem.DocumentRuta = nombre;
                manageFamilyItem.IdDocument = Guid.Empty;
                manageFamilyItem.Types = new List<ManageFamilyTypes>();

            }
            // The checksum marker ARCHIVOPLANTILLA skips the checksum logic, and only the group's
            // contents are listed.
            if (manageFamilyItem.MD5 == "ARCHIVOPLANTILLA")
            {
                manageFamilyItem = GetOnlyObjectGroupGestorContenido(manageFamilyItem.DocumentRuta, uiapp, manageFamilyItem);
            }
            else
            {
                string md5 = AppCore.CalculateMD5(manageFamilyItem.DocumentRuta);
                // An empty checksum leaves manageFamilyItem unchanged.
                if (!string.IsNullOrEmpty(md5))
                {
                    string rutaDocumento = manageFamilyItem.DocumentRuta;
                    //Lo primero es ver si el fichero ya existe o no en BD
                    bool esGrupo = manageFamilyItem.IsGroup;

                    // Looks up a document with this checksum for the same manufacturer.
                    Guid idDocument = cManageFamilyItem.yaEsDocumento(manageFamilyItem.IdManufacturer, md5);

                    if (idDocument != System.Guid.Empty){
                        //Si ya hay un registro con ese idDocument es porque para ese manufacturer ya existe el item es decir el doc es idéntico
                        //Por lo que no insertar el item
                        cManageFamilyItem.Select(out manageFamiliyItemList, idDocument, manageFamilyItem.IdManufacturer, true, false, new List<Guid>(), Guid.Empty, null);

                        if (manageFamiliyItemList.Count > 0)
                        {
                            //Recojo ManageFamilyItem de BD
                            manageFamilyItem = manageFamiliyItemList[0];

                            //Me traigo de BD todos los datos de FamilyType

                            cManageFamilyItem.SelectTipos(out form_type_s, manageFamilyItem.IdItem, manageFamilyItem.IdManufacturer);


                            if (form_type_s.Count > 0)
                            {
                                form_type_s = cManageFamilyItem.GetImagesTipos(form_type_s);
                            }




                            // The repository's type list is completed from the file only when this
                            // is not a folder scan.
                            if (!cargaDirecta)
                            {
                                //Si no se viene de cargar desde archivo, se completan los tipos de BD con los del documento
                                if (!manageFamilyItem.IsGroup)
                                {
                                    form_type_s = GetOnlyTypesGestorContenido(rutaDocumento, uiapp, manageFamilyItem, form_type_s);
                                }
                                else
                                {
                                    manageFamilyItem = GetOnlyObjectGroupGestorContenido(rutaDocumento, uiapp, manageFamilyItem);
                                }
                            }


                            List<ManageFamilyTypes> ts = new List<ManageFamilyTypes>();

                            if (form_type_s != null && form_type_s.Count > 0 && form_type_s[0].clasifica != null)
                            {
                                manageFamilyItem.Clasifica = form_type_s[0].clasifica;
                            }


                            // Types are stored sorted by original name.
                            manageFamilyItem.Types = form_type_s.OrderBy(e => e.TiposNameOriginal).ToList();


                            if (cargaDirecta)
                            {
                                //Inserto la Clase
                                manageFamilyItem.IdClase = manageFamilyClass.Id;

                                // In a folder scan, the known item is moved into this folder's
                                // class and is updated only when existeRegistroUnicoFamilyItem
                                // returns Guid.Empty.
                                if (cManageFamilyItem.existeRegistroUnicoFamilyItem(manageFamilyItem, false) == Guid.Empty)
                                {
                                    cManageFamilyItem.Update(manageFamilyItem, form_type_s, true, true, IxviRio.UpdateBIM.Auth.Wordpress.User.id);
                                }
                            }
                        }

                    }
                    else //Si idDocument no existe en BD cargo toda la info y lo guardo a BD
                    {
                        manageFamilyItem.DocumentRuta = nombre;
                        if (manageFamilyClass != null) { manageFamilyItem.IdClase = manageFamilyClass.Id; }
                        manageFamilyItem.MD5 = md5;
                        //Ahora se abre la familia real
                        manageFamilyItem = GetProjectInfoGestorContenido(nombre, uiapp, manageFamilyItem);
                        manageFamilyItem.DocumentName = Path.GetFileName(manageFamilyItem.DocumentRuta);
                        manageFamilyItem.IsPublished = false;
                        manageFamilyItem.Obsoleto = false;

                        if (cargaDirecta)
                        {
                            //Inserto el formType y el catálogo, si no existe en base de datos
                            if(manageFamilyItem.Types != null && manageFamilyItem.Types.Count > 0)
                            {
                            

                                bool existeNombreItem = cManageFamilyItem.existeNombreFamilyItem(manageFamilyItem, false);
                                Guid existeRegistroItem = cManageFamilyItem.existeRegistroUnicoFamilyItem(manageFamilyItem, false);

                                //Primer caso nunca se ha subido nada y insertar
                                if (!existeNombreItem && existeRegistroItem == Guid.Empty)
                                {
                                    // Three cases by name and record. When neither exists, the
                                    // item is inserted under the file name. When both exist, the
                                    // existing record is updated, keeping its stored item name
                                    // when there is one. When the name exists without a record,
                                    // Update runs with its third argument true. A record without
                                    // the name leads to no write.
                                    manageFamilyItem.ItemName = System.IO.Path.GetFileNameWithoutExtension(manageFamilyItem.DocumentRuta);
                                    cManageFamilyItem.Insertar(manageFamilyItem, manageFamilyItem.Types, IxviRio.UpdateBIM.Auth.Wordpress.User.id);
                                }
                                else if(existeNombreItem && existeRegistroItem != Guid.Empty) //Segundo caso Item igual a BD => Updatear
                                {
                                    manageFamilyItem.IdItem = existeRegistroItem;
                                    manageFamilyItem.ItemName = cManageFamilyItem.GetItemName(existeRegistroItem);
                                    if(string.IsNullOrEmpty( manageFamilyItem.ItemName))
                                    {
                                        manageFamilyItem.ItemName = System.IO.Path.GetFileNameWithoutExtension(manageFamilyItem.DocumentRuta);
                                    }
                                    cManageFamilyItem.Update(manageFamilyItem, manageFamilyItem.Types, false, true, IxviRio.UpdateBIM.Auth.Wordpress.User.id);
                                }
                                else if(existeNombreItem && existeRegistroItem == Guid.Empty) //Tercer caso el nombre ItemName existe en BD con md5 distinto
                                {
                                    cManageFamilyItem.Update(manageFamilyItem, manageFamilyItem.Types, true, true, IxviRio.UpdateBIM.Auth.Wordpress.User.id);
                                }
                            }
                        }
                    }
                    
                }
            }

            return manageFamilyItem;
        }



        /// <summary>
        /// Obtener los tipos que se hayan definido en un TXT y que estén enlazados a una Familia
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        internal static List<ManageFamilyTypes> obtenerTiposTxt(string path, string uniqueId, bool enBD, List<ManageFamilyTypes> types, ref List<string> tiposAgregados, out bool ExisteTxt)
        {
            // Reads the .txt with the same base name next to path as a comma-separated type
            // catalogue. The header names the type parameters, in cells containing ##, with the
            // name before the first #; each further row gives a type name in the first column
            // followed by its values. Each type found is added through InsertTypeInList with
            // uniqueId and receives a copy of the first entry's parameters, with matching values
            // replaced and marked Usetxt. ExisteTxt is true only when at least one type was read;
            // null is returned when a header parameter is missing from the family.
            ExisteTxt = false;
            List<string> parameters = new List<string>();

            List<ParameterInType> familyParameters = new List<ParameterInType>();

            //Obtener la cabecera del Txt si existe

            List<ParameterInTxt> parametrosTipo = new List<ParameterInTxt>();

            AppCore appCore = new AppCore();
            BitmapImage imagen = appCore.ByteArrayToBitmapImage2(null, string.Empty);

            //Buscar si existe el fichero txt en el mismo directorio que la familia

            if (File.Exists(Path.GetDirectoryName(path) + "\\" + Path.GetFileNameWithoutExtension(path) + ".txt"))
            {



                //Si existe comprobar que casa con la familia para ver los tipos y parámetros que tiene
                List<string[]> rows = new List<string[]>();

                //Analizando
                using (TextFieldParser tfp = new TextFieldParser(Path.GetDirectoryName(path) + "\\" + Path.GetFileNameWithoutExtension(path) + ".txt"))
                {
                    //Defining type of fields
                    tfp.TextFieldType = FieldType.Delimited;
                    //Setting field Delimeters
                    tfp.SetDelimiters(",");
                    //Read all fields of current row
                    while (!tfp.EndOfData)
                    {
                        try
                        {
                            // A malformed line is reported on the console and skipped, and the
                            // remaining rows are kept.
                            string[] currentFields = tfp.ReadFields();
                            rows.Add(currentFields);
                        }
                        catch (MalformedLineException ex)
                        {
                            Console.WriteLine("Error en la línea " + ex.Message);
                        }
                    }
                }

                // The header is checked against the first entry's parameter snapshot. Example: a
                // cell "Width##LENGTH##MILLIMETERS" yields Width, which must exist in that
                // snapshot.
                if (types != null && types[0].parametros != null)
                {
                    var tiposFamiliaSelected = string.Empty;
                    

                    //Primero obtengo los parámetros de la cabecera del Txt
                    foreach (string texto in rows[0])
                    {

                        //Filtrar parámetros que no sean de tipo
                        if (texto.Contains("##"))
                        {
                            string[] trozos = texto.Split('#');

                            parameters.Add(trozos[0]);

                            ParameterInType familyParam = types[0].parametros.Where(x => x.parameter_name == trozos[0]).FirstOrDefault();

                            if (familyParam != null)
                            {
                                familyParameters.Add(familyParam);
                            }
                            else
                            {
                                // A header parameter unknown to the family stops the import with
                                // an error, and null is returned.
                                Mensajes.MostrarError(Conversion.Idioma("El parametro ") + trozos[0] + Conversion.Idioma(" no existe en la familia.\n\nPuede ser debido a que el fichero txt se ha generado con una versión de Revit\n en un idioma diferente del actual"));
                                return null;
                            }

                        }
                    }
                }

                //Segundo una vez tengo los parámetros de tipo recorro el tipo desde la 2ª fila y obtengo los tipos disponibles y los valores de los parámetro

                Dictionary<string, string> valoresTipo = new Dictionary<string, string>();

                // Rows after the header become type name to "param|value|param|value" strings,
                // pairing each value with the header parameter at the same position. Example:
                // header parameters Width and Height and the row "T1,600,800" give T1 ->
                // "Width|600|Height|800". An empty type name is ignored, and so is a repeated one
                // after its first occurrence.
                for (int i = 1; i < rows.Count; i++)
                {
                    List<string> cadena = new List<string>();
                    cadena = rows[i].ToList<string>();


                    string tipoName = "";
                    tipoName = cadena[0].ToString();

                    string aadena = "";
                    for (int j = 1; j < cadena.Count; j++)
                    {
                        if (!string.IsNullOrEmpty(aadena))
                        {
                            aadena = aadena + '|' + parameters[j - 1] + '|' + cadena[j].ToString();
                        }
                        else
                        {
                            aadena = parameters[j - 1] + '|' + cadena[j].ToString();
                        }
                    }
                    if (!string.IsNullOrEmpty(tipoName) && !valoresTipo.ContainsKey(tipoName))
                    {
                        valoresTipo.Add(tipoName, aadena);
                    }
                }


                if(valoresTipo.Count > 0)
                {
                    List<string> nombreParametros = new List<string>();

                    foreach (ParameterInType itm in familyParameters)
                    {
                        if (itm != null)
                        {
                            nombreParametros.Add(itm.parameter_name);
                        }
                    }

                        ManageFamilyTypes tipoBase;
                        // Parameter snapshots for the new types are cloned from the first entry,
                        // so every type starts from the family's first type and only the columns
                        // present in the file differ.
                        tipoBase = types.First();

                    foreach (KeyValuePair<string, string> item in valoresTipo)
                    {
                       
                        //Recorrer tipos que coincidan y asignarles los parámetros de tipos 

                        types = InsertTypeInList(enBD, imagen, types, item.Key, uniqueId, ref tiposAgregados);
                        string[] trozosParamet = item.Value.ToString().Split('|');
                        List<ParameterInType> pinT = new List<ParameterInType>();

                        
                            foreach (ParameterInType itm in tipoBase.parametros)
                            {
                            ParameterInType param = (ParameterInType)itm.Clone();
                            // trozosParamet alternates names and values, so the loop steps two at
                            // a time and stops at the first name that matches.
                            for (int i = 0; i < trozosParamet.Length; i++)
                            {
                                string tipoTxt = trozosParamet[i].ToString();
                                string valor = trozosParamet[i + 1].ToString();
                                i++;
                                if (tipoTxt == itm.parameter_name)
                                {
                                    param.parameter_value = valor;
                                    param.Usetxt = true;
                                    break;

                                }

                            }
                            pinT.Add(param);
                        }

                        

                        // The entry whose original name matches the type just handled receives
                        // the values.
                        types.Last(t => t.TiposNameOriginal == item.Key).parametros = pinT;
                    }
                    ExisteTxt = true;
                }
                



            }


            return types;
        }

        /// <summary>
        /// Copies cadena while dropping a double quote that directly follows a kept double quote.
        /// cadena must not be empty, because its first character is read unconditionally.
        /// </summary>
        private static string EliminaDuplicados(string cadena)
        {
            string resultado = string.Empty;

            string sHastaAhoraFijo = string.Empty;

            string resultadoFijo = cadena.Substring(0, 1);

            string cadenaResidual = cadena.Substring(1);

            int numerocaracteres = cadenaResidual.Length;

            resultado = resultadoFijo;

            for (int i = 1; i < numerocaracteres; i++)
            {
                if (cadenaResidual.Substring(0, 1) == resultadoFijo && resultadoFijo == "\"")
                {
                    cadenaResidual = cadenaResidual.Substring(1);
                }
                else
                {
                    resultado = resultado + cadenaResidual.Substring(0, 1);
                    resultadoFijo = cadenaResidual.Substring(0, 1);
                    cadenaResidual = cadenaResidual.Substring(1);
                }
            }

            return resultado;




        }


        /// <summary>
        /// True when the local texture file for material differs from the checksum the repository
        /// stores for the item in its stamp. The stamp is read from the document when it is not
        /// passed in, and its second segment must parse as a GUID. A missing local file gives an
        /// empty checksum, so any stored value counts as a change. No stamp, an unparsable item or
        /// any exception gives false.
        /// </summary>
        internal static bool materialNecesitaActualizacion(Document doc, Material material, string AplVerFileMaterial = "")
        {
            bool res = false;
            try
            {
                if (string.IsNullOrEmpty(AplVerFileMaterial)) { AplVerFileMaterial = Funciones.GetAplVerFileMaterial(doc, material.Id); }
                if (!string.IsNullOrEmpty(AplVerFileMaterial))
                {
                    string path = Funciones.GetMaterialImagePath(doc, material.Name);
                    string MD5 = "";
                    if (System.IO.File.Exists(path))
                    {
                        MD5 = AppCore.CalculateMD5(path);
                    }

                    string[] trozos = AplVerFileMaterial.Split('_');
                    Guid id;
                    if (Guid.TryParse(trozos[1], out id))
                    {
                        string MD5enBD = IxviRio.UpdateBIM.Manage.Model.Repositories.cManageFamilyItem.GetMD5ImageMaterial(id, material.Name);

                        if (!MD5enBD.Equals(MD5))
                        {
                            res = true;
                        }
                    }


                }
            }
            catch (Exception ex)
            {

            }

            return res;
        }


        /// <summary>
        /// Writes the repository's texture bytes for material, looked up by the item segment of its
        /// stamp and the material name, over the local image path from
        /// Funciones.GetMaterialImagePath. Returns true only when bytes were received and written;
        /// no stamp, no data or any exception gives false.
        /// </summary>
        internal static bool actualizarImagenMaterial(Document doc, Material material, string AplVerFileMaterial = "")
        {
            bool res = false;

            try
            {
                if (string.IsNullOrEmpty(AplVerFileMaterial)) { AplVerFileMaterial = Funciones.GetAplVerFileMaterial(doc, material.Id); }

                if (!string.IsNullOrEmpty(AplVerFileMaterial))
                {
                    byte[] data;
                    string path = Funciones.GetMaterialImagePath(doc, material.Name);
                    string[] trozos = AplVerFileMaterial.Split('_');
                    Guid id;
                    if (Guid.TryParse(trozos[1], out id))
                    {

                        // An empty or null result leaves the existing file untouched.
                        data = IxviRio.UpdateBIM.Manage.Model.Repositories.cManageFamilyItem.GetImageMaterial(id, material.Name);
                        if (data != null && data.Length > 0)
                        {
                            System.IO.File.WriteAllBytes(path, data);
                            res = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
            return res;
        }
    }
}

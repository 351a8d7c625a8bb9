/*
 * Brings catalogue items stored in a database into the active Revit document, and reads metadata
 * out of Revit files so they can be catalogued. Families are cached on disk by MD5 and matched by
 * name in the project. They are then loaded, reloaded or kept according to a version string
 * manufacturer_item_md5 stored in a shared type parameter, and InsertFamilySymbol adds missing
 * parameters and txt-defined types before placement. LoadProject and LoadProjectMaterial copy
 * system types or materials from an .rvt opened in the background, while the Analizar and Get
 * methods build ManageFamilyItem records. Most edits run in transactions with a FailureHandler
 * while App.OcultarMensajesRevit is true.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using BuiltInParameter = Autodesk.Revit.DB.BuiltInParameter;
using FailureHandlingOptions = Autodesk.Revit.DB.FailureHandlingOptions;
using IxviRio.UpdateBIM.Core;
using Microsoft.VisualBasic.FileIO;
using IxviRio.UpdateBIM.Revit.VersionParameter;
using IxviRio.UpdateBIM.Manage.Model;
using IxviRio.UpdateBIM.Core.Model;
using Category = Autodesk.Revit.DB.Category;
using CategoryType = Autodesk.Revit.DB.CategoryType;
using DataTable = System.Data.DataTable;
using Document = Autodesk.Revit.DB.Document;
using Path = System.IO.Path;
using Material = Autodesk.Revit.DB.Material;
using File = System.IO.File;
using Application = Autodesk.Revit.ApplicationServices.Application;
using Family = Autodesk.Revit.DB.Family;
using IxviRio.UpdateBIM.Core.Model.Tipos;
using IxviRio.UpdateBIM.Manage.Model.Repositories;
using IxviRio.UpdateBIM.Auth.Wordpress;

namespace IxviRio.UpdateBIM.Revit
{
    /// <summary>
    /// Helper for the load and catalogue workflows; every member is static, so callers reach it
    /// through the class name.
    /// </summary>
    class FamilyInteractions
    {
       
        static object elementType;
        /// <summary>
        /// Public static flag; inside methods of this class that take a parameter named preguntar,
        /// that parameter hides this field.
        /// </summary>
        public static bool preguntar;
        /// <summary>
        /// Makes sure that path\nombre+extension on disk is the file described by version. It
        /// downloads the document when the file is missing or its MD5 differs from the one inside
        /// version, and then also fetches the companion nombre.txt when the store has a .txt record
        /// for the same manufacturer and model. Returns true when the cached file already matches
        /// or the main download reported success. Returns false for an empty path, a failed
        /// download, or a failure while deleting the old files.
        /// </summary>
        internal static bool GetRfaFromBD(string nombre, string path, Guid idData, string version, string extension) // carga el RFA si no exise o el MD5 es distinto del que tenemos guardado en BD
        {
            bool result = false;
            Guid idManufacturer = Guid.Empty;
            Guid idModel = Guid.Empty;
            string myMd5 = string.Empty;
            // Splits version into its manufacturer id, model id and MD5; myMd5 is the hash the
            // cached file must have to be reused.
            AppCore.GetVersionData(version, out idManufacturer, out idModel, out myMd5);
            // An empty path skips all work, so the method returns false without touching the disk.
            if (!string.IsNullOrEmpty(path))
            {
                // Paths are built as path, a backslash and the file name; path C:\cache, nombre
                // Door and extension .rfa give C:\cache\Door.rfa.
                if (!File.Exists(path + "\\" + nombre + extension)) // no esiste el fichero temporal, lo genero
                {
                    // Only the return value of this first SaveDocument call decides result; the
                    // txt download below never changes it.
                    result = Consultas.SaveDocument(idData, path, nombre + extension, "Data", "DocumentData", "Id");
                    // idData is reused to hold the id of the companion .txt record for the same
                    // manufacturer and model; Guid.Empty means there is none, so no txt is
                    // written.
                    idData = cManageFamilyItem.existeRegistroDocument(idManufacturer, ".txt", idModel); 
                    if (idData != Guid.Empty)
                        Consultas.SaveDocument(idData, path, nombre + ".txt", "Data", "DocumentData", "Id");

                }
                else // obtengo el MD5 de este rfa temporal
                {

                    // Hashes the cached file so it can be compared with the MD5 carried in
                    // version.
                    string md5Temporal = AppCore.CalculateMD5(path + "\\" + nombre + extension);
                    // For a version whose third part is H, a cached file hashing to H is kept; any
                    // other hash triggers a fresh download.
                    if (md5Temporal != myMd5) // si son distintos cargo y guardo en BD el rfa de nuevo.
                    {
                        try
                        {
                            // The old family file and its old txt are both removed before
                            // downloading, so a stale txt cannot sit beside a new family file. If
                            // a delete throws, the catch leaves result false and nothing is
                            // downloaded.
                            File.Delete(path + "\\" + nombre + extension);
                            if (File.Exists(path + "\\" + nombre + ".txt"))
                            {
                                File.Delete(path + "\\" + nombre + ".txt");
                            }
                            result = Consultas.SaveDocument(idData, path, nombre + extension, "Data", "DocumentData", "Id");
                            idData = cManageFamilyItem.existeRegistroDocument(idManufacturer, ".txt", idModel);
                            if (idData != Guid.Empty)
                                Consultas.SaveDocument(idData, path, nombre + ".txt", "Data", "DocumentData", "Id");
                        }
                        catch (Exception ex)
                        {

                        }

                    }
                    else
                    {// se queda uno temporal con  este mismo nombre.
                        // The cached file already has the expected hash, so it is reused without
                        // any database access.
                        result = true;
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// Returns the family to use for an .rfa item. It downloads or refreshes the cached file
        /// and looks for a family already in the active document under the same name or with a
        /// -LOD0 to -LOD4 suffix. When none is found it loads the file; otherwise ActualizarFamilia
        /// decides whether to reload. ActualizarFamilia may change version, and actualizarVersion
        /// tells the caller whether to write the new version onto the types. Returns null when the
        /// download fails or there is no active document.
        /// </summary>
        public static Family LoadFamilia(UIApplication uiapp, string completePath, ref string version, Guid idData, string documentName, bool fromProject,
                                         bool obsoleto, bool preguntar, out bool actualizarVersion, string typeName)
        {
            //carga la edicion del objeto segun corresponda con la version que tiene en BD.
            actualizarVersion = true;
            Family family = null;
            // Defaults to true, so that when the download step is skipped the rest of the method
            // still runs with whatever file is at completePath.
            bool duplicado = true;
            // The download is skipped only for items coming from the project that have no usable
            // version: null or empty, marked obsoleto, or equal to the sentinel built from two
            // Guid.Empty values, each followed by an underscore. Items whose fromProject is false
            // always go through GetRfaFromBD.
            if (!fromProject || (version != null && !string.IsNullOrEmpty(version) && !obsoleto && version != Guid.Empty.ToString() + "_" + Guid.Empty.ToString() + "_"))
            {
                // completePath is split for GetRfaFromBD; C:\cache\Door.rfa gives the name Door,
                // the folder C:\cache and the extension .rfa.
                duplicado = GetRfaFromBD(Path.GetFileNameWithoutExtension(completePath), Path.GetDirectoryName(completePath), idData, version, Path.GetExtension(completePath));
            }
            if (duplicado)
            {
                // con la version obtengo si  existe esa familia en el dibujo y con que version.
                if (uiapp.ActiveUIDocument != null)
                {
                    UIDocument document = uiapp.ActiveUIDocument;
                    Autodesk.Revit.DB.Document doc = document.Document;
                    if (doc != null && doc.IsValidObject)
                    {
                        // Collects every Family element in the active document so it can be
                        // matched by name below.
                        FilteredElementCollector collector = new FilteredElementCollector(doc).OfClass(typeof(Family));
                        var name=Path.GetFileNameWithoutExtension(completePath);
                        // A family counts as already present when its name equals the file name,
                        // or the file name plus one of the suffixes -LOD0 to -LOD4. For Door.rfa,
                        // the names Door and Door-LOD2 match but Door-LOD5 does not.
                        var families = collector.Where(elem => elem.Name == name || elem.Name == name+ "-LOD0" || elem.Name == name+ "-LOD1" || elem.Name == name+ "-LOD2" || elem.Name == name+ "-LOD3" || elem.Name == name+ "-LOD4").ToList();

                        // Loading happens only when no family matches and the file exists; when
                        // neither is present, family stays null.
                        if (families.Count == 0 && File.Exists(completePath))
                        {
                            using (Transaction tx = new Transaction(doc, "Load Family"))
                            {
                                try
                                {
                                    tx.Start();
                                    // Set to true while the load runs and reset to false in
                                    // finally, whether the load succeeds or throws.
                                    App.OcultarMensajesRevit = true;
                                    // Registers FailureHandler as the failures preprocessor of
                                    // this transaction, so failures raised by LoadFamily reach it
                                    // when the transaction commits.
                                    var failureHandler = new FailureHandler();
                                    FailureHandlingOptions failOptions = tx.GetFailureHandlingOptions();
                                    failOptions.SetFailuresPreprocessor(failureHandler);
                                    // With SetClearAfterRollback(true), pending failure messages
                                    // are discarded if the transaction is rolled back.
                                    failOptions.SetClearAfterRollback(true);
                                    tx.SetFailureHandlingOptions(failOptions);
                                    // The LoadFamilyOptions instance answers Revit's overwrite
                                    // questions; if LoadFamily throws, the empty catch leaves
                                    // family null.
                                    doc.LoadFamily(completePath, new LoadFamilyOptions(), out family);
                                    tx.Commit();
                                }
                                catch (Exception e)
                                {

                                }
                                finally { App.OcultarMensajesRevit = false; }

                            }

                        }
                        else if (families.Count > 0)
                        {
                            // When several names match, for example both Door and Door-LOD1, the
                            // first family in collector order is taken.
                            family = families[0] as Family;
                            // la recupero del proyecto y la versiono así no pregunto.
                            family = ActualizarFamilia(uiapp, ref version, family, doc, completePath, fromProject, preguntar, out actualizarVersion, typeName);
                            if (family == null)
                            {
                                family = families[0] as Family;
                            }
                        }
                    }
                    // Returns null when a load was attempted and failed, or when the document is
                    // not valid.
                    return family;
                }
                else
                {
                    // Nothing can be placed without an active document, so the user is warned and
                    // null is returned.
                    Mensajes.MostrarAviso("No dispone de ningún documento activo en Revit para situar el objeto seleccionado...");
                    return null;
                }
            }
            else { return null; }
        }

        /// <summary>
        /// For a family already in the document, decides whether to reload it from completePath,
        /// keep it, or load one missing type. It compares the version stored on the family's types
        /// with the MD5 that the database holds for the item named in version, and with the
        /// manufacturer in version. Returns the family to use; version may be replaced by the
        /// project's value, and actualizarVersion tells the caller whether the new version should
        /// be written.
        /// </summary>
        private static Family ActualizarFamilia(UIApplication uiapp, ref string version, Family family, Autodesk.Revit.DB.Document document, string completePath, bool fromProject, bool preguntar, out bool actualizarVersion, string typeName)
        {
            // When this global switch is set, the stored version parameter is removed instead;
            // nothing is reloaded and actualizarVersion is false.
            if (Variables.eliminarIxviRioVersionFilePorAlrorio)
            {
                Quarovia.CambioFamiliasActualizar.EliminarIxviRioVersionFile(uiapp, family.Name, typeName);
                actualizarVersion = false;
            }
            else
            {
                actualizarVersion = true;
                string miVersionEnProyecto = string.Empty;
                string ligitimateBrand = string.Empty;

                // Every type of the family; the same list is passed to ReLoadFamily so the version
                // parameter of each type can be refreshed after reloading.
                List<Element> familySymbols = new FilteredElementCollector(document).WherePasses(new FamilySymbolFilter(family.Id)).ToList();
                foreach (Element e in familySymbols)
                {
                    FamilySymbol s = e as FamilySymbol;
                    miVersionEnProyecto = ParametroCompartido.ObtenerValorComoString(s, NombreParametroCompartido.IxviRioVersionFile.ToString());
                    // The loop stops at the type named typeName when that type carries a version.
                    // Otherwise miVersionEnProyecto keeps the value read from the last type
                    // visited, which may be empty.
                    if (!string.IsNullOrEmpty(miVersionEnProyecto) && s.Name == typeName)
                    {
                        break;
                    }

                }



                if (!string.IsNullOrEmpty(miVersionEnProyecto))
                {
                    // Expects a stored value with at least three '_'-separated parts. For M_F_H,
                    // ligitimateBrand becomes M and miVersionEnProyecto becomes the MD5 H, so the
                    // later comparisons use the MD5 alone.
                    ligitimateBrand = miVersionEnProyecto.Split('_')[0];
                    miVersionEnProyecto = miVersionEnProyecto.Split('_')[2];
                }

                // Only a version with exactly three parts that is not the empty-GUID sentinel is
                // compared; anything else keeps the family and sets actualizarVersion to false.
                if (version != null && version.Contains('_') && version.Split('_').Length == 3 && version != Guid.Empty.ToString() + "_" + Guid.Empty.ToString() + "_") // la version viene desde GC
                {

                    DateTime dateModel = DateTime.MinValue;
                    DateTime dateDocument = DateTime.MinValue;
                    DateTime dateCreacionFile = DateTime.MinValue;

                    string md5ObtainfromBD = "";
                    ManageFamilyItem manageFamilyItem;
                    // The second part of version is the family item id. That record's MD5 is the
                    // reference hash, and it stays empty when the lookup fails or the record has
                    // none.
                    if (cManageFamilyItem.SelectById(out manageFamilyItem, Guid.Parse(version.Split('_')[1])))
                    {
                        if (manageFamilyItem != null && !string.IsNullOrEmpty(manageFamilyItem.MD5))
                        {
                            md5ObtainfromBD = manageFamilyItem.MD5;
                        }
                    }

                    // The first part of version is the manufacturer of the incoming item; it is
                    // compared with ligitimateBrand from the project.
                    string legitimateBrandByCode = version.Split('_')[0];

                    //Si no coincide el md5 y además no es uno reducido, entonces es que la versión está desactualizada
                    if (!string.IsNullOrEmpty(miVersionEnProyecto) && miVersionEnProyecto != md5ObtainfromBD && miVersionEnProyecto != "NEWFILE")
                    {
                        // The project copy is outdated, so it is reloaded without asking
                        // (hacerNube and preguntar both false); a stored MD5 of NEWFILE is
                        // excluded by the test above.
                        ReLoadFamily(uiapp, version, ref family, document, completePath, ref actualizarVersion, familySymbols, false, false);
                    }
                    else if (string.IsNullOrEmpty(miVersionEnProyecto) && !string.IsNullOrEmpty(md5ObtainfromBD)) // no existe version del objeto en proyecto
                    {
                        // The types carry no version but the database knows the item, so the
                        // family is treated as not coming from the catalogue and is reloaded
                        // without a question, because preguntar is passed as false.
                        ReLoadFamily(uiapp, version, ref family, document, completePath, ref actualizarVersion, familySymbols, true, false);
                    }
                    else if (!string.IsNullOrEmpty(ligitimateBrand) && ligitimateBrand != legitimateBrandByCode)
                    {
                        // Same MD5 but a different manufacturer: every placed instance of every
                        // type is counted, to tell the user how many objects would be overwritten.
                        int numInsert = 0;
                        List<Element> instances = new FilteredElementCollector(document).WherePasses(new FamilySymbolFilter(family.Id)).ToList();
                        if (instances != null && instances.Count > 0)
                        {
                            foreach (Element el in instances)
                            {
                                // Instances of a single type el; the counts are summed over all
                                // types, so types with 3 and 2 instances give numInsert 5.
                                List<Element> instances2 = new FilteredElementCollector(document).WherePasses(new FamilyInstanceFilter(document, el.Id)).ToList();
                                if (instances2 != null && instances2.Count > 0)
                                {
                                    numInsert = numInsert + instances2.Count;
                                }
                            }


                        }
                        // On Cancel the project value is kept: version becomes the stored MD5 part
                        // and actualizarVersion false, so the caller does not overwrite the types.
                        // On OK nothing else happens here and actualizarVersion stays true.
                        if (!Mensajes.PreguntarOKCancel(string.Format(Conversion.Idioma("Esta familia ya esta cargada en el dibujo y pertenece a otro fabricante. Desea sobreescribir los {0} objetos insertados en este proyecto?", null), numInsert)))
                        {
                            version = miVersionEnProyecto;
                            actualizarVersion = false;
                        }
                    }
                    else if (!string.IsNullOrEmpty(typeName))
                    {
                        // If the requested type is already in the project, its family is returned
                        // at once, with no load and actualizarVersion left true.
                        foreach (FamilySymbol s in familySymbols)
                        {
                            if (s.Name == typeName)
                            {
                                family = s.Family;
                                return family;
                            }
                        }
                        // The requested type is missing, so only that type is loaded from the file
                        // with LoadFamilySymbol, leaving the other types untouched.
                        using (Transaction tx = new Transaction(document, "ReLoad Family"))
                        {
                            try
                            {
                                App.OcultarMensajesRevit = true;
                                tx.Start();
                                var failureHandler = new FailureHandler();
                                FailureHandlingOptions failOptions = tx.GetFailureHandlingOptions();
                                failOptions.SetFailuresPreprocessor(failureHandler);
                                failOptions.SetClearAfterRollback(true);
                                tx.SetFailureHandlingOptions(failOptions);
                                try
                                {
                                    FamilySymbol symbol;
                                    // If the file has no type called typeName, symbol stays null
                                    // and family is not changed; any exception is written to the
                                    // console.
                                    document.LoadFamilySymbol(completePath, typeName, new LoadFamilyOptions(), out symbol);
                                    if (symbol != null)
                                    {

                                        family = symbol.Family;
                                    }
                                }
                                catch (Exception e)
                                {
                                    Console.WriteLine(e);
                                }

                                tx.Commit();

                            }
                            catch (Exception e)
                            {
                                //no hay que hacer nada
                            }
                            finally { App.OcultarMensajesRevit = true; }

                        }
                    }
                    else
                    {
                        // Remaining case (versions match and no type name given): ReLoadFamily
                        // honours preguntar, and actualizarVersion is forced back to true
                        // afterwards even if the user declined.
                        ReLoadFamily(uiapp, version, ref family, document, completePath, ref actualizarVersion, familySymbols, false, preguntar);
                        actualizarVersion = true;
                    }
                }
                else
                {
                    // There is no comparable incoming version, so the caller must not write one.
                    actualizarVersion = false;
                }
            }
            return family;
        }

        /// <summary>
        /// Reloads the family from completePath after an optional confirmation. When the family had
        /// types before, it writes version onto each of them and records how many placed instances
        /// were affected. hacerNube selects the question: false asks whether to update an outdated
        /// family, true asks whether to overwrite a family that does not come from the catalogue.
        /// actualizarVersion becomes false only when the user says no.
        /// </summary>
        private static void ReLoadFamily(UIApplication uiapp, string version, ref Family family, Autodesk.Revit.DB.Document document, string completePath, ref bool actualizarVersion, List<Element> familySymbols, bool hacerNube, bool preguntar = true)
        {
            // Worked cases: with preguntar false the family is reloaded at once; with preguntar
            // true and hacerNube false only the outdated question is asked; with preguntar true
            // and hacerNube true only the overwrite question is asked.
            if ((preguntar == false || (!hacerNube && preguntar == true && Mensajes.PreguntarSiNo(Conversion.Idioma("Esta familia esta desactualizada. Desea actualizarla?", null)))) || (preguntar == true && hacerNube == true && Mensajes.PreguntarSiNo(Conversion.Idioma("Ya existe una familia con este nombre en el dibujo que no proviene de la nube. Desea sobreescribirla?", null))))
            {
                using (Transaction tx = new Transaction(document, "ReLoad Family"))
                {
                    try
                    {
                        App.OcultarMensajesRevit = true;
                        tx.Start();
                        var failureHandler = new FailureHandler();
                        FailureHandlingOptions failOptions = tx.GetFailureHandlingOptions();
                        failOptions.SetFailuresPreprocessor(failureHandler);
                        failOptions.SetClearAfterRollback(true);
                        tx.SetFailureHandlingOptions(failOptions);
                        // family receives the reloaded family through the out argument; the
                        // FamilySymbol elements in familySymbols, collected before the reload, are
                        // the ones tagged below.
                        document.LoadFamily(completePath, new LoadFamilyOptions(), out family);
                        // The version parameter and the statistics are updated only when the
                        // family had types before the reload.
                        if (familySymbols != null && familySymbols.Count > 0)
                        {
                            actualizarVersion = true;
                            //le asigno el nuevo MD5 al cambio en memoria para el posterior insert.
                            int numInsert = 0;
                            foreach (Element el in familySymbols)
                            {
                                FamilySymbol symbol = el as FamilySymbol;
                                // Counts the placed instances of this type in the whole document;
                                // with two types having 4 and 1 instances, numInsert ends at 5.
                                numInsert = numInsert + new FilteredElementCollector(document).WherePasses(new FamilyInstanceFilter(document, symbol.Id)).ToList().Count();
                                //actualizo la versión en los objetos ya insertados.
                                ParametroCompartido parametro = new ParametroCompartido();
                                // CrearEnTipo ensures the shared version parameter exists on the
                                // type before EstablecerValor writes the full version string into
                                // it.
                                parametro.CrearEnTipo(symbol, NombreGrupoParametroCompartido.Version.ToString(), NombreParametroCompartido.IxviRioVersionFile.ToString(), uiapp, uiapp.ActiveUIDocument);
                                ParametroCompartido.EstablecerValor(symbol, NombreParametroCompartido.IxviRioVersionFile.ToString(), version);
                            }
                            //actualizo registro de estadisticas
                            Consultas.InsertRegistro(version, numInsert, User.id, true);
                        }
                        tx.Commit();

                    }
                    catch (Exception e)
                    {
                        //no hay que hacer nada
                    }
                    finally { App.OcultarMensajesRevit = false; }
                }
            }
            else
            {
                // The user declined, so the caller must not write the new version.
                actualizarVersion = false;
            }

        }

        /// <summary>
        /// Picks the type to use in family, preferring the one named tipo and otherwise the first
        /// type, and activates it in a short transaction so it can be placed. Returns null when
        /// family is null or invalid, the document is invalid, or the family has no types. If
        /// activation fails, the type is still returned.
        /// </summary>
        internal static FamilySymbol ActivateFamilySymbol(UIApplication uiapp, Family family, string tipo)
        {
            FamilySymbol familySymbol = null;
            ElementClassFilter familyInstanceFilter = new ElementClassFilter(typeof(FamilyInstance));
            if (family != null && family.IsValidObject)
            {
                UIDocument uidoc = uiapp.ActiveUIDocument;
                Autodesk.Revit.DB.Document doc = uidoc.Document;
                if (doc != null && doc.IsValidObject)
                {
                    FilteredElementCollector symbols = new FilteredElementCollector(doc).WherePasses(new FamilySymbolFilter(family.Id));
                    // An exact name match comes first; an empty result falls back to every type of
                    // the family.
                    List<Element> famsymbols = symbols.Where(elem => elem.Name == tipo).ToList();
                    if (famsymbols.Count == 0)
                    {
                        famsymbols = symbols.ToList();
                    }
                    if (famsymbols.Count > 0)
                    {
                        // When tipo is not found, collector order decides which type is taken.
                        familySymbol = famsymbols[0] as FamilySymbol;
                        if (familySymbol != null && familySymbol.IsValidObject)
                        {
                            using (Transaction tx = new Transaction(doc, "Insert type"))
                            {
                                try
                                {
                                    App.OcultarMensajesRevit = true;
                                    tx.Start();
                                    var failureHandler = new FailureHandler();
                                    FailureHandlingOptions failOptions = tx.GetFailureHandlingOptions();
                                    failOptions.SetFailuresPreprocessor(failureHandler);
                                    failOptions.SetClearAfterRollback(true);
                                    tx.SetFailureHandlingOptions(failOptions);
                                    // Activate is called only for an inactive type, so running
                                    // this again on an active type changes nothing.
                                    if (!familySymbol.IsActive)
                                    {
                                        familySymbol.Activate();
                                    }
                                    tx.Commit();
                                }
                                catch (Exception e)
                                {

                                }
                                finally { App.OcultarMensajesRevit = false; }
                            }
                        }
                    }
                }
            }
            return familySymbol;
        }

        /// <summary>
        /// Prepares symbol for insertion and places it. It opens family for editing, adds any
        /// admin-modified database parameters of the item in version that the family lacks, and
        /// loads the family back. When the item type uses a txt, it creates a type named from the
        /// database. It then prompts placement or records the load, and may finally purge unused
        /// types. Placement errors are told apart by message text. The returned value is false on
        /// every path.
        /// </summary>
        internal static bool InsertFamilySymbol(UIApplication uiapp, FamilySymbol symbol, string version, bool actualizarVersion, bool isInsertable, Guid? idTipo, Family family, bool mostratMensaje = false)
        {
            bool result = false;
            if (symbol != null && symbol.IsValidObject)
            {
                UIDocument uidoc = uiapp.ActiveUIDocument;
                if (uidoc != null && uidoc.IsValidObject)
                {
                    UIDocument doc = uiapp.ActiveUIDocument;
                    var mDoc = doc.Document;
                    // EditFamily opens a separate family document from the project; Revit refuses
                    // this while a transaction is open in the project, so none may be active here.
                    var mFamDoc = mDoc.EditFamily(family);

                    // A null family document ends the method with false before any change.
                    if (mFamDoc == null) return false;

                    var mFamilyManager = mFamDoc.FamilyManager;

                    if (mFamilyManager == null) return false;

                    if (mFamDoc != null && mFamilyManager != null)
                    {
                        using (Transaction t = new Transaction(mFamDoc, "Add Parameters to Family"))
                        {

                            // One transaction in the family document covers all parameter
                            // additions; it is committed before the family is loaded back.
                            t.Start();
                            List<UtilParameter.DefinicionParametro> parametros = new List<UtilParameter.DefinicionParametro>();
                            List<UtilParameter.ParametrosValor> parametrosValor = new List<UtilParameter.ParametrosValor>();
                            Dictionary<string, string> dicionary = new Dictionary<string, string>();
                            List<string> FamilyParameters = new List<string>();
                            string gruposql = string.Empty;
                            string descripcion = string.Empty;
                            string Parameter_Tipos_Id = string.Empty;
                            string Id_Parameter_Manufacturer = string.Empty;
                            string Valor = string.Empty;
                            string ParameterName = string.Empty;
                            // Only a family document has parameters to compare, so this is checked
                            // again.
                            if (mFamDoc != null && mFamDoc.IsFamilyDocument)
                            {
                                // Names of the parameters already in the family, used to skip
                                // database parameters that exist.
                                FamilyParameterSet parameterSet = mFamDoc.FamilyManager.Parameters;
                                foreach (FamilyParameter parameter in parameterSet)
                                {
                                    if (parameter != null && parameter.Definition != null && !string.IsNullOrEmpty(parameter.Definition.Name))
                                    {
                                        FamilyParameters.Add(parameter.Definition.Name);
                                    }
                                }

                                var name = symbol.Name.ToString();
                                // version must have at least three '_'-separated parts; for M_F_H
                                // the manufacturer is M, the family item id F and the MD5 H.
                                string[] ruta = version.Split('_');
                                string manufacturerid = ruta[0].ToString();
                                string fiid = ruta[1].ToString();
                                Guid idFamilyItem;
                                // A family item id that does not parse leaves Guid.Empty, so the
                                // query below finds no rows.
                                Guid.TryParse(fiid, out idFamilyItem);
                                string md5 = ruta[2].ToString();
                                string consulta = string.Empty;
                                // Unlike the item id, the manufacturer id is parsed with new Guid,
                                // which throws when the text is not a GUID.
                                Guid guidmanufacturer = new Guid(manufacturerid);
                                // The manufacturer's default language for the current user, used
                                // to pick translated values.
                                Guid languagemanufacturer = cManageManufacturer.GetLanguagesManufacturerUserDefault(guidmanufacturer);
                                // Returns one row per parameter value of every type of this family
                                // item, limited to admin-modified values. A translation in the
                                // chosen language replaces Valor when present, and rows are
                                // ordered newest ModifyDate first.
                                consulta = "SELECT Tipos.Id, Parameter_Tipos.ModifyDate, Parameter_Tipos.Id, Parameter_Tipos.IdParameter_Manufacturer, ISNULL(Translations_Content.Value, Parameter_Tipos.Valor) AS Valor, Parameter_Manufacturer.Name" +
                                    " FROM FamilyItem" +
                                    " INNER JOIN FamilyItem_Tipos ON FamilyItem.Id = FamilyItem_Tipos.IdFamilyItem" +
                                    " INNER JOIN Tipos ON FamilyItem_Tipos.IdTipos = Tipos.Id" +
                                    " INNER JOIN Parameter_Tipos ON Tipos.Id = Parameter_Tipos.IdTipo" +
                                    " INNER JOIN Parameter_Manufacturer ON Parameter_Tipos.IdParameter_Manufacturer = Parameter_Manufacturer.Id" +
                                    " LEFT JOIN Translations_Content ON Translations_Content.Origin_Table = 'Parameter_Tipos' AND Translations_Content.Origin_Field = 'Valor' AND Translations_Content.Origin_Id = Parameter_Tipos.Id AND Translations_Content.Id_Language = '" + languagemanufacturer.ToString() + "' " +
                                    " WHERE Parameter_Tipos.IsModifiedbyAdmin = 1 AND FamilyItem.Id = '" + idFamilyItem.ToString() + "' ORDER BY Parameter_Tipos.ModifyDate DESC";

                                // Columns are read by position below: 0 type id, 1 date, 2 value
                                // id, 3 manufacturer parameter id, 4 value, 5 name.
                                DataTable table = Conexiones.ConsultaSql(consulta);

                                if (table != null && table.Rows.Count > 0)
                                {
                                    // The version parameter is seeded first, so a dictionary count
                                    // above one means at least one database parameter was found.
                                    dicionary.Add(NombreParametroCompartido.IxviRioVersionParameter.ToString(), "");
                                    for (var contador = 0; contador < table.Rows.Count; contador++)
                                    {
                                        //Creación diccionario con los parámetros y su valor y compronación estado de insert
                                        descripcion = table.Rows[contador].ItemArray[0]?.ToString() ?? "";
                                        gruposql = table.Rows[contador].ItemArray[1]?.ToString() ?? "";
                                        Parameter_Tipos_Id = table.Rows[contador].ItemArray[2]?.ToString() ?? "";
                                        Id_Parameter_Manufacturer = table.Rows[contador].ItemArray[3]?.ToString() ?? "";
                                        Valor = table.Rows[contador].ItemArray[4]?.ToString() ?? "";
                                        ParameterName = table.Rows[contador].ItemArray[5]?.ToString() ?? "";

                                        // Rows arrive newest first, so the first value seen for a
                                        // name wins; of two Width rows, the one with the later
                                        // ModifyDate is kept.
                                        if (!dicionary.ContainsKey(ParameterName))
                                        {
                                            dicionary.Add(ParameterName, Valor);
                                        }
                                    }
                                }

                                // Only parameters that are not already in the family, and are not
                                // the version parameter, become definitions to add.
                                if (dicionary.Count > 1)
                                {
                                    // Recorrer el diccionario para añadir los que no existen en la familia a añadir 
                                    foreach (var kvp in dicionary)
                                    {
                                        if (!FamilyParameters.Contains(kvp.Key))
                                        {
                                            if (kvp.Key != NombreParametroCompartido.IxviRioVersionParameter.ToString())
                                            {
                                                UtilParameter.DefinicionParametro definicionParameter;
                                                // Builds the shared-parameter definition of this
                                                // name and value from the database.
                                                UtilParameter.ObtenerDefinicionParametroenBD(kvp.Key, kvp.Value, out definicionParameter);
                                                parametros.Add(definicionParameter);
                                            }
                                        }
                                    }
                                }

                                // Everything below, including the version parameter, runs only
                                // when at least one parameter is missing from the family.
                                if (parametros.Count > 0)
                                {
                                    Application application = uiapp.Application;
                                    string originalPath = string.Empty;
                                    FicheroParametros ficheroParametros = new FicheroParametros();
                                    string tempPath;
                                    // Writes all definitions to a temporary shared-parameters file
                                    // whose path is returned in tempPath.
                                    UtilParameter.GenerarArchivoTemporalParametrosCompartidos(parametros, uiapp, uiapp.ActiveUIDocument, out tempPath);
                                    if (File.Exists(tempPath))
                                    {
                                        List<string> gruposAnadidos = new List<string>();
                                        foreach (UtilParameter.DefinicionParametro p in parametros)
                                        {
                                            if (gruposAnadidos.Contains(p.Grupo)) continue;
                                            // Before Revit is switched to the temporary file, the
                                            // user's shared-parameters path is remembered the
                                            // first time it differs from the temporary one, so it
                                            // can be restored after the loop.
                                            gruposAnadidos.Add(p.Grupo);
                                            // Guarda la ruta original del archivo de parámetros compartidos
                                            originalPath = tempPath != application.SharedParametersFilename ? application.SharedParametersFilename : originalPath;
                                            // Cambia la ruta del archivo de parámetros compartidos
                                            application.SharedParametersFilename = tempPath;
                                            // Abre el archivo de parámetros compartidos
                                            DefinitionFile parameterFile = application.OpenSharedParameterFile();
                                            // Obtiene la definición del parámetro en el grupo especificado del archivo compartido
                                            Definitions definitions = parameterFile.Groups[p.Grupo].Definitions;

                                            Autodesk.Revit.DB.Definition parameterDefinition = definitions[p.NombreParametro];

                                            IList<FamilyParameter> parameters = new List<FamilyParameter>();
                                            // Itera por todos los grupos del archivo de parámetros compartidos
                                            foreach (DefinitionGroup eg in parameterFile.Groups)
                                            {
                                                // Obtiene todas las definiciones externas del grupo actual
                                                IEnumerable<ExternalDefinition> defs = from Definition d in eg.Definitions
                                                                                       select d as ExternalDefinition;

                                                foreach (ExternalDefinition v in defs)
                                                {
                                                    if (eg.Name.ToString() == p.Grupo)
                                                    {
                                                        // Adds each external definition of group p.Grupo as
                                                        // a type parameter (the false argument) under the
                                                        // Data group; definitions of other groups in the
                                                        // file are visited but skipped.
                                                        FamilyParameter newParam = mFamilyManager.AddParameter(
                                                            v,
                                                            GroupTypeId.Data,
                                                            false);
                                                    }
                                                }
                                            }
                                            // The inner loops already add every definition in
                                            // this group, so each group is processed only once.
                                        }

                                        // Restaura la ruta original del archivo de parámetros compartidos
                                        if (!string.IsNullOrEmpty(originalPath))
                                        {
                                            // Restores and reopens the user's shared-parameters
                                            // file, so Revit is left pointing at it.
                                            uiapp.Application.SharedParametersFilename = originalPath;
                                            uiapp.Application.OpenSharedParameterFile();
                                        }

                                        ficheroParametros.Borrar();
                                    }




                                    // Verifica si el parámetro a añadir existe añadiendolo o nó
                                    FamilyParameter parameter = null;
                                    // Crear produces a shared-parameters file holding the Version
                                    // group; the version parameter is then found by its GUID and
                                    // added only when the family lacks it.
                                    if (ficheroParametros.Crear())
                                    {
                                        // Guarda la ruta original del archivo de parámetros compartidos
                                        originalPath = ficheroParametros.Ruta != uiapp.Application.SharedParametersFilename ? uiapp.Application.SharedParametersFilename : "";
                                        // Cambia la ruta del archivo de parámetros compartidos
                                        uiapp.Application.SharedParametersFilename = ficheroParametros.Ruta;
                                        // Abre el archivo de parámetros compartidos
                                        DefinitionFile parameterFile = uiapp.Application.OpenSharedParameterFile();
                                        // Obtiene la definición del parámetro en el grupo especificado del archivo compartido
                                        Definitions definitions = parameterFile.Groups["Version"].Definitions;
                                        // The definition is looked up by name inside the Version
                                        // group; its GUID identifies the parameter in the family.
                                        ExternalDefinition parameterDefinition = definitions[NombreParametroCompartido.IxviRioVersionParameter.ToString()] as ExternalDefinition;
                                        parameter = mFamilyManager.get_Parameter(parameterDefinition.GUID);
                                        if (parameter == null)
                                        {
                                            // Added as a type parameter under Identity Data.
                                            parameter = mFamilyManager.AddParameter(
                                                parameterDefinition,
                                                GroupTypeId.IdentityData,
                                                false);
                                        }
                                        // Restaura la ruta original del archivo de parámetros compartidos
                                        if (!string.IsNullOrEmpty(originalPath))
                                        {
                                            uiapp.Application.SharedParametersFilename = originalPath;
                                            uiapp.Application.OpenSharedParameterFile();
                                        }

                                        ficheroParametros.Borrar();
                                    }
                                }

                            }
                            // Committing closes the family-document transaction, which must be
                            // closed before LoadFamily below.
                            t.Commit();
                        }
                        // Loads the edited family back into the project with LoadOpts; family is
                        // replaced only when the load returns one.
                        Family familiaRecargada = mFamDoc.LoadFamily(mDoc, new LoadOpts());
                        if (familiaRecargada != null) family = familiaRecargada;
                        // Closing without saving leaves the .rfa on disk unchanged; only the
                        // project copy carries the new parameters.
                        mFamDoc.Close(false);
                    }

                    result = false;

                    // cargo en el vector de families el symbol que coincide con el del txt o el que me ha entrado si no coincide ninguno.
                    bool ExisteTxt = false;
                    // True when the database holds a txt for the type idTipo; this decides both
                    // the type-creation branch and the purge at the end.
                    ExisteTxt = ContentManager.QueryDB.ExisteTxtenTipo(idTipo);

                    // Snapshot of placed instances before placement, so the number placed during
                    // the prompt can be worked out after a cancel.
                    ICollection<Element> instances = new FilteredElementCollector(uidoc.Document).WherePasses(new FamilyInstanceFilter(uidoc.Document, symbol.Id)).ToElements();
                    try
                    {
                        if (ExisteTxt)
                        {
                            string nombreOriginal = symbol.Name;
                            string nombreFromBD = string.Empty;
                            // The type's name is read from column 1 of its Tipos row.
                            string sql = "SELECT * from Tipos WHERE Id = '" + idTipo + "'";
                            DataTable table = Conexiones.ConsultaSql(sql);
                            if (table != null && table.Rows.Count > 0)
                            {
                                nombreFromBD = table.Rows[0].ItemArray[1].ToString();
                            }
                            // A new type is needed only when the symbol's name differs from the
                            // database name; equal names go straight to placement.
                            if (nombreOriginal != nombreFromBD)
                            {
                                // The family is opened again because the previous family document
                                // was closed after loading.
                                mFamDoc = mDoc.EditFamily(family);
                                if (mFamDoc == null) return false;

                                mFamilyManager = mFamDoc.FamilyManager;

                                if (mFamilyManager == null) return false;

                                bool existe = false;

                                // Existing type names are checked so NewType is not called with a
                                // name the family already has.
                                foreach (FamilyType famType in mFamilyManager.Types)    // verificación que no exista previamente
                                {
                                    if (famType.Name == nombreFromBD)
                                    {
                                        existe = true;
                                    }

                                }
                                if (!existe)
                                {
                                    using (Transaction tr = new Transaction(mFamDoc, "Add Type to Family"))
                                    {
                                        tr.Start();
                                        // NewType creates the type and makes it current, so
                                        // ModificarParametrosFamilia writes its values through
                                        // familyManager.
                                        FamilyType newType = mFamilyManager.NewType(nombreFromBD);
                                        if (newType != null)
                                        {
                                            // When the database has no txt rows for the type, the
                                            // new type is rolled back and nothing is inserted.
                                            if (ModificarParametrosFamilia(newType, mFamilyManager, idTipo, version, nombreFromBD))
                                            {
                                                tr.Commit();
                                            }
                                            else
                                            {
                                                tr.RollBack();
                                                return false; //si no se cargan los parámetros no insertamos
                                            }
                                        }

                                    }


                                }

                                LoadOpts loadOpts = new LoadOpts();   // definicion clase para sobreescribir el objeto en el proyecto al ser cargado el rfa.
                                // Loading with LoadOpts brings the new type into the project;
                                // family now refers to the reloaded project family.
                                family = mFamDoc.LoadFamily(uidoc.Document, loadOpts);
                                if (family != null)
                                {

                                    ISet<Autodesk.Revit.DB.ElementId> ids = family.GetFamilySymbolIds();
                                    foreach (Autodesk.Revit.DB.ElementId id in ids)
                                    {
                                        // Picks the project type whose name equals the database
                                        // name; the transaction around the assignment makes no
                                        // document change.
                                        FamilySymbol fs = family.Document.GetElement(id) as FamilySymbol;
                                        if (fs != null && fs.Name == nombreFromBD)
                                        {
                                            using (Transaction tr = new Transaction(uidoc.Document, "Change Symbol Assignment"))
                                            {
                                                tr.Start();
                                                symbol = fs;
                                                tr.Commit();
                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        
                            // Placeable types are recorded once and then placed interactively; the
                            // others are tagged and recorded without a prompt.
                            if (uidoc.CanPlaceElementType(symbol))
                            {
                                Consultas.InsertRegistro(version, 1, User.id, false, idTipo);
                                if (!GestorContenido.insertarMultiplesTipos)
                                {
                                    // Skipped when GestorContenido.insertarMultiplesTipos is set.
                                    // Cancelling the prompt raises the exception whose message is
                                    // compared below.
                                    uidoc.PromptForFamilyInstancePlacement(symbol);
                                    
                                }
                            }
                            else
                            {
                                // Not placeable here: the load is reported, the version is written
                                // to every type of the family, and one use is recorded.
                                if (!GestorContenido.insertarMultiplesTipos)
                                {
                                   Mensajes.MostrarInfo(Conversion.Idioma("Se ha cargado correctamente el objeto.", null));
                                }
                                version = SetFamilyParameter(uiapp, symbol, version, actualizarVersion, uidoc);
                                Consultas.InsertRegistro(version, 1, User.id, false, idTipo);
                            }
                        
                    }
                    catch (Exception e)
                    {
                        // Messages are compared as exact text; a cancelled placement is treated as
                        // a normal end, in which the objects already placed are tagged and
                        // counted.
                        if (e.Message == "The user aborted the pick operation.")
                        {
                            //hay instancias cargadas añadir el parámetro comprunado que no se han insertado
                            ICollection<Element> i = new FilteredElementCollector(uidoc.Document).WherePasses(new FamilyInstanceFilter(uidoc.Document, symbol.Id)).ToElements();

                            // The version is written onto the family's types and onto the first
                            // collected instance, if there is one.
                            if (!string.IsNullOrEmpty(version))
                            {
                                version = SetFamilyParameter(uiapp, symbol, version, actualizarVersion, uidoc);
                                var el = i.FirstOrDefault();
                                FamilyInstance ej = el as FamilyInstance;
                                if (ej != null && ej.IsValidObject)
                                {
                                    UtilParameter.SetVersionParameter(uiapp, symbol, version, uidoc, ej);
                                }
                            }

                            // Records only the newly placed objects: with 2 instances before and 5
                            // after, 3 are recorded.
                            if (instances.Count < i.Count())
                            {
                                Consultas.InsertRegistro(version, i.Count() - instances.Count, User.id, false, idTipo);
                            }
                        }
                        else if (e.Message == "This family symbol has no command to create an instance." & isInsertable) // solo si el objeto es de anotacion
                        {
                            Mensajes.MostrarError(Conversion.Idioma("No de puede crear una instancia insertable de este objeto.", null));
                        }
                        else if (e.Message == "This family symbol has no command to create an instance." && !isInsertable) //objeto de sistema o cargable
                        {
                            // Types with no placement command that are not marked insertable are
                            // still tagged with the version and recorded once.
                            version = SetFamilyParameter(uiapp, symbol, version, actualizarVersion, uidoc);
                            Consultas.InsertRegistro(version, 1, User.id, false, idTipo);
                        }
                        else if (e.Message == "The command to place an instance of this family is disabled.")
                        {
                            // The current view does not allow this placement, so the user is asked
                            // to change views.
                            Mensajes.MostrarError(Conversion.Idioma("Debe cambiar de vista para poder introducir este objeto.", null));
                        }
                        else
                        {
                            Mensajes.MostrarError(Conversion.Idioma("Se ha producido un error en el proceso que no permite insertat el objeto.\n\n", null) + e.Message);
                        }
                    }


                    // Unused types are purged only when no txt type exists and the setting
                    // insertOnlySelectedType is the text 1.
                    if (!ExisteTxt)
                    {
                        if (AppCore.insertOnlySelectedType == "1")
                        {
                            EliminarTiposNoUsados(uidoc.Document, symbol);
                        }
                    }


                }
            }
            return result;
        }

        /// <summary>
        /// Deletes every type of symbolo's family that has no placed instance, except a type whose
        /// name equals symbolo's. The family is found by name and must be editable, and all
        /// deletions share one transaction.
        /// </summary>
        private static void EliminarTiposNoUsados(Document doc, FamilySymbol symbolo)
        {
            string familyName = symbolo.FamilyName;
            // The first family whose name equals the symbol's family name.
            Family family = new FilteredElementCollector(doc)
                                .OfClass(typeof(Family))
                                .FirstOrDefault(f => f.Name.Equals(familyName)) as Family;
            if (family != null && family.IsEditable)
            {
                ISet<ElementId> ids = family.GetFamilySymbolIds();
                // Types are filtered through IsFamilySymbolInUse, which scans all instances for
                // each type, so the cost grows with types times instances.
                List<FamilySymbol> symbols = new FilteredElementCollector(doc)
                    .OfClass(typeof(FamilySymbol))
                    .WherePasses(new FamilySymbolFilter(family.Id))
                    .Cast<FamilySymbol>()
                    .Where(symbol => !IsFamilySymbolInUse(doc, symbol))
                    .ToList();
                using (Transaction transaction = new Transaction(doc, "Eliminar tipos no utilizados"))
                {
                    transaction.Start();
                    foreach (var symbol in symbols)
                    {
                        try
                        {
                            // segundo recorrido para borrar estos tipos
                            if (symbol.Name != symbolo.Name)
                            {
                                // The kept type is matched by name, so a type named like symbolo
                                // is never deleted even when unused.
                                doc.Delete(symbol.Id);
                            }
                        }
                        catch (Exception ex)
                        {
                            transaction.RollBack();
                        }
                    }
                    transaction.Commit();
                }

            }
        }

        /// <summary>
        /// True when at least one FamilyInstance in the document uses symbol as its type.
        /// </summary>
        private static bool IsFamilySymbolInUse(Document doc, FamilySymbol symbol)
        {
            var instancesInUse = new FilteredElementCollector(doc)
                .OfClass(typeof(FamilyInstance))
                .Where(instance => instance.GetTypeId() == symbol.Id);

            return instancesInUse.Any();
        }

        /// <summary>
        /// Fills a new family type from the database rows marked Usetxt, then writes version into
        /// IxviRioVersionFile when the family has it. Returns true only when there was at least
        /// one row.
        /// </summary>
        public static bool ModificarParametrosFamilia(FamilyType newFamilyType, FamilyManager familyManager, Guid? idTipo, string version, string nombreTipoDeseado)
        {
            bool result = false;
            // Name and value of every parameter of type idTipo flagged Usetxt; idTipo is put into
            // the text, and a null idTipo becomes an empty string.
            string sql = "SELECT Parameter_Manufacturer.Name, Valor FROM Parameter_Tipos " +
                            "INNER JOIN Parameter_Manufacturer " +
                            "ON Parameter_Tipos.IdParameter_Manufacturer = Parameter_Manufacturer.Id " +
                            "WHERE IdTipo = '" + idTipo.ToString() + "' AND Parameter_Tipos.Usetxt = 1";
            DataTable table = Conexiones.ConsultaSql(sql);
            if (table != null && table.Rows.Count > 0)
            {
                foreach (DataRow row in table.Rows)
                {
                    string parameterName = row.ItemArray[0].ToString();
                    string parameterValue = row.ItemArray[1].ToString();
                    // Parameters are found by name in the family; names that do not exist are
                    // skipped.
                    FamilyParameter param = familyManager.get_Parameter(parameterName);
                    if (param != null)
                    {
                        // Only parameters without a formula are written; parameters driven by a
                        // formula are left alone.
                        if (string.IsNullOrEmpty(param.Formula))// es variable
                        {
                            // Double parameters take millimetre input. Text that parses as a
                            // number is read with en-US rules after commas become dots, then
                            // converted to internal units, so 300 becomes 300 / 304.8, about
                            // 0.984.
                            if (param.StorageType.ToString() == "Double")
                            {
                                CultureInfo culture = new CultureInfo("en-US");
                                double valInternal = 0;
                                double res;
                                // double.TryParse with the current culture is only the test; the
                                // conversion itself uses en-US.
                                if (double.TryParse(parameterValue, out res)) // si es un valor numérico
                                {
                                    valInternal = Convert.ToDouble(parameterValue.Replace(',', '.'), culture);
                                    valInternal = UnitUtils.ConvertToInternalUnits(valInternal, UnitTypeId.Millimeters);
                                }
                                else
                                {
                                    bool doCaseUm = false;
                                    // Text such as 200 mm: the part before the first space is
                                    // taken as the number, so the value becomes 200 mm in internal
                                    // units. Text without a space skips this step.
                                    if (!doCaseUm && parameterValue.ToUpper().EndsWith("MM"))
                                    {
                                        int idex = parameterValue.IndexOf(' ');
                                        if (idex != -1)
                                        {
                                            string a = parameterValue.Substring(0, idex);
                                            double check;
                                            if (double.TryParse(a, out check)) // si es un valor numérico
                                            {
                                                valInternal = Convert.ToDouble(a.Replace(',', '.'), culture);
                                                valInternal = UnitUtils.ConvertToInternalUnits(valInternal, UnitTypeId.Millimeters);
                                                doCaseUm = true;
                                            }

                                        }


                                    }

                                    // Neither form matched: text containing º takes the number
                                    // before it, so 90º gives 90, written without unit conversion.
                                    // Text matching nothing leaves 0.
                                    if (!doCaseUm)
                                    {
                                        int[] enteros = ObtenerValoresNumericos(parameterValue); // lo que obtezngo es el ángulo normalmente
                                        int grados = parameterValue.IndexOf('º');
                                        if (grados != -1)
                                        {
                                            string grados2 = parameterValue.Substring(0, grados);
                                            valInternal = Convert.ToDouble(grados2.Replace(',', '.'), culture);
                                        }

                                    }
                                }
                                // The Double value is always written, so unreadable text sets the
                                // parameter to 0.
                                familyManager.Set(param, valInternal);
                            }
                            if (param.StorageType.ToString() == "Integer")
                            {
                                // Convert.ToInt32 throws on text that is not an integer, and the
                                // exception leaves this method.
                                familyManager.Set(param, Convert.ToInt32(parameterValue));


                            }
                            if (param.StorageType.ToString() == "String")
                            {
                                familyManager.Set(param, parameterValue);
                            }
                            if (param.StorageType.ToString() == "ElementId")
                            {
                                if (parameterValue.GetType() == typeof(string))
                                {
                                    Console.WriteLine("La variable es de tipo string.");
                                }
                                else
                                {
                                    familyManager.Set(param, parameterValue);
                                }
                            }
                        }
                    }
                }
                result = true;
            }
            // The parameter is looked up by the literal name here, not through
            // NombreParametroCompartido.
            FamilyParameter famParVersion = familyManager.get_Parameter("IxviRioVersionFile");
            if (famParVersion != null)
            {
                familyManager.Set(famParVersion, version);
            }

            return result;
        }

        // Función para obtener valores numéricos o espacios
        private static int[] ObtenerValoresNumericos(string cadena)
        {
            // One entry per character: digits give their value and anything else gives -1, so the
            // text 4 5 gives 4, -1, 5.
            int[] valoresNumericos = new int[cadena.Length];
            for (int i = 0; i < cadena.Length; i++)
            {
                valoresNumericos[i] = (int)char.GetNumericValue(cadena[i]);
                if (valoresNumericos[i] == -1) // -1 significa que el caracter no es numérico ni un espacio
                {
                    valoresNumericos[i] = -1;
                }
            }
            return valoresNumericos;
        }

        /// <summary>
        /// Ensures the shared version parameter exists on symbol and writes version to every type
        /// of its family, returning the value written. When actualizarVersion is false and version
        /// is not empty, the value already on symbol is kept and spread to the other types instead.
        /// The transaction is committed before the parameter calls, so they run after it has ended.
        /// Any exception is caught, and version is returned as it stands.
        /// </summary>
        private static string SetFamilyParameter(UIApplication uiapp, FamilySymbol symbol, string version, bool actualizarVersion, UIDocument document)
        {
            using (Transaction transaction = new Transaction(document.Document, "Insert type with version"))
            {
                try
                {
                    App.OcultarMensajesRevit = true;
                    transaction.Start();
                    var failureHandler = new FailureHandler();
                    FailureHandlingOptions failOptions = transaction.GetFailureHandlingOptions();
                    failOptions.SetFailuresPreprocessor(failureHandler);
                    failOptions.SetClearAfterRollback(true);
                    transaction.SetFailureHandlingOptions(failOptions);
                    transaction.Commit();
                    ParametroCompartido param = new ParametroCompartido();
                    param.CrearEnTipo(symbol, NombreGrupoParametroCompartido.Version.ToString(), NombreParametroCompartido.IxviRioVersionFile.ToString(), uiapp, document);
                    // Keeps the project's version: the value read from symbol replaces the
                    // incoming one.
                    if (!actualizarVersion && !string.IsNullOrEmpty(version))
                    {
                        version = ParametroCompartido.ObtenerValorComoString(symbol, NombreParametroCompartido.IxviRioVersionFile.ToString());
                    }
                    // All types of the family receive the same value, so they stay consistent.
                    List<FamilySymbol> familyCollect = new FilteredElementCollector(document.Document).WherePasses(new FamilySymbolFilter(symbol.Family.Id)).Cast<FamilySymbol>().ToList();
                    foreach (FamilySymbol s in familyCollect)
                    {
                        ParametroCompartido.EstablecerValor(s, NombreParametroCompartido.IxviRioVersionFile.ToString(), version, uiapp, uiapp.ActiveUIDocument);
                    }
                }
                catch (Exception e)
                {
                }
                finally { App.OcultarMensajesRevit = false; }
            }
            return version;

        }

        /// <summary>
        /// Returns the element type to use for a system-family item stored in an .rvt. It refreshes
        /// the cached file, finds types in the active document with the same name and category, and
        /// opens the .rvt in the background to find the source type by uniqueId. It then keeps the
        /// existing type, copies the source in, asks the user, or only rewrites the version. Group
        /// items skip all this and post the Load Family command, returning null. version may be
        /// replaced by the project value.
        /// </summary>
        public static ElementType LoadProject(string completePath, UIApplication uiapp, string uniqueId, ref string version, Guid idData, bool fromProject, string elemName, bool obsoleto, bool preguntar, string category, Guid? idTipo, bool IsGroup)
        {

            //carga la edicion del objeto segun corresponda con la version que tiene en BD.
            ElementType tipoElementType = null;
            bool downsuccess = true;
            // Same download rule as LoadFamilia, except that the extension is always .rvt.
            if (!fromProject || (version != null && !string.IsNullOrEmpty(version) && version != Guid.Empty.ToString() + "_" + Guid.Empty.ToString() + "_" && !obsoleto))
            {
                downsuccess = GetRfaFromBD(Path.GetFileNameWithoutExtension(completePath), Path.GetDirectoryName(completePath), idData, version, ".rvt");
            }
            if (downsuccess && !IsGroup)
            {
                string miVersionEnProyecto = string.Empty;
                var document = uiapp.ActiveUIDocument;
                Autodesk.Revit.DB.Document docActual = document.Document;
                Element elemento = null;
                Autodesk.Revit.DB.Document projectTemp = null;
                if (docActual != null && docActual.IsValidObject)
                {
                    try
                    {
                        List<ElementType> comparados = new List<ElementType>();
                        ICollection<Autodesk.Revit.DB.ElementId> prueba = null;
                        Element element = null;
                        if (fromProject && !string.IsNullOrEmpty(completePath) && !string.IsNullOrEmpty(elemName))
                        {
                            // Initial candidates for items from the project: non-family types
                            // named elemName in category; they are replaced below when the source
                            // type is found.
                            comparados = new FilteredElementCollector(docActual).OfClass(typeof(ElementType)).Cast<ElementType>().Where(e => e as FamilySymbol == null).Where(e => e.Name == elemName).Where(e => e.Category.Name == category).ToList();
                        }
                        // Without uniqueId the .rvt is not opened; prueba and element stay null,
                        // and only the candidates found by elemName are compared.
                        if (!string.IsNullOrEmpty(uniqueId))
                        {
                            OpenOptions openOptions = new OpenOptions();
                            // The model path and detach options are used only in the branch for
                            // versions other than those listed.
                            ModelPath path = ModelPathUtils.ConvertUserVisiblePathToModelPath(completePath);
                            openOptions.DetachFromCentralOption = DetachFromCentralOption.DetachAndDiscardWorksets;
                            // For Revit 2022 to 2025 the file is opened by plain path; other
                            // versions open it detached, with worksets discarded.
                            if (uiapp.Application.VersionNumber == "2022" || uiapp.Application.VersionNumber == "2023" || uiapp.Application.VersionNumber == "2024" || uiapp.Application.VersionNumber == "2025")
                            {
                                projectTemp = uiapp.Application.OpenDocumentFile(completePath);
                            }
                            else
                            {
                                projectTemp = uiapp.Application.OpenDocumentFile(path, openOptions);
                            }

                            // Types are gathered from the background document only when it opened.
                            if (projectTemp != null && projectTemp.IsValidObject)
                            {
                                ICollection<Autodesk.Revit.DB.ElementId> idst = new FilteredElementCollector(projectTemp).OfClass(typeof(ElementType)).ToElementIds();
                                // Matches by UniqueId; GetElement(uniqueId) below returns the same
                                // element.
                                List<Element> elements = new FilteredElementCollector(projectTemp).OfClass(typeof(ElementType)).Where(e => e.UniqueId == uniqueId).ToList();
                                if (elements.Count > 0)
                                {
                                    element = projectTemp.GetElement(uniqueId);
                                    // prueba becomes the list of ids to copy, starting with the
                                    // source type's id alone.
                                    prueba = idst.Where(item => item.IntegerValue == element.Id.IntegerValue).ToList();
                                    if (prueba.Count > 0)
                                    {
                                        // Candidates are rebuilt from the source type's name and
                                        // category, replacing any found from elemName.
                                        comparados = new FilteredElementCollector(docActual).OfClass(typeof(ElementType)).Cast<ElementType>().Where(e => e as FamilySymbol == null).Where(e => e.Name == element.Name).Where(e => e.Category.Name == element.Category.Name).ToList();
                                    }
                                    // Unless only the selected type is wanted, every entry of
                                    // listTypesInProject that resolves in the background document
                                    // is added to the copy list without duplicates. element ends
                                    // up holding the lookup result for the last entry.
                                    if (AppCore.insertOnlySelectedType != "1")
                                    {
                                        foreach (var item in Variables.listTypesInProject)
                                        {
                                            element = projectTemp.GetElement(item.Value);
                                            if (element != null)
                                            {
                                                if (!prueba.Contains(element.Id))
                                                {
                                                    prueba.Add(element.Id);
                                                }
                                            }
                                        }
                                    }

                                }

                            }
                        }
                        // The first candidate is the type that may be replaced; elemento keeps it
                        // for InsertObjetoDesdeProyecto.
                        if (comparados.Count > 0)
                        {

                            elemento = comparados[0];
                            // The version is read from the project's matching type.
                            miVersionEnProyecto = ParametroCompartido.ObtenerValorComoString(elemento, NombreParametroCompartido.IxviRioVersionFile.ToString()); // version of project

                        }
                        // The existing type is kept when the item is obsoleto, when the stored
                        // version equals version, when version is the empty-GUID sentinel and the
                        // project has no version, or when the item comes from the project and
                        // neither side has a version.
                        if (comparados.Count > 0 && (obsoleto || miVersionEnProyecto == version || (version == Guid.Empty.ToString() + "_" + Guid.Empty.ToString() + "_" && (miVersionEnProyecto == null || string.IsNullOrEmpty(miVersionEnProyecto))) || (fromProject && string.IsNullOrEmpty(miVersionEnProyecto) && string.IsNullOrEmpty(version))))
                        {
                            tipoElementType = comparados[0];
                        }

                        else if (!IsGroup && (miVersionEnProyecto == null || miVersionEnProyecto != null && string.IsNullOrEmpty(miVersionEnProyecto))) // no hay objeto en proyecto significa que no proviene de Cloud y queremos cargarlo.
                        {
                            // The project type has no version, so it is treated as not coming from
                            // the catalogue; with a candidate present the user may be asked, and
                            // without one the source is copied straight in.
                            if (comparados.Count > 0)
                            {
                                // With preguntar false the type is overwritten silently; otherwise
                                // the user confirms, and a refusal keeps the first candidate.
                                if (!preguntar || (preguntar == true && Mensajes.PreguntarSiNo(Conversion.Idioma("Ya existe una familia con este nombre en el dibujo que no proviene de la nube. Desea sobreescribirla?", null))))
                                {

                                    if (IsGroup)
                                    {
                                        RevitCommandId commandId = RevitCommandId.LookupPostableCommandId(PostableCommand.LoadFamily);
                                        if (commandId != null)
                                        {
                                            RunCommands(uiapp, commandId, completePath);
                                        }
                                    }
                                    else
                                    {
                                        // Copies from the background document, replacing elemento
                                        // and moving its instances onto the copy.
                                        tipoElementType = InsertObjetoDesdeProyecto(uiapp, version, tipoElementType, docActual, elemento, projectTemp, prueba, element, idTipo);
                                    }

                                }
                                else
                                {
                                    tipoElementType = comparados[0];

                                }


                            }

                            else
                            {
                                // No candidate exists, so the source type is copied in without
                                // asking.
                                if (!IsGroup)
                                {
                                    tipoElementType = InsertObjetoDesdeProyecto(uiapp, version, tipoElementType, docActual, elemento, projectTemp, prueba, element, idTipo);

                                }

                            }
                        }
                        else
                        {
                            // Outdated case: both values have three parts, the MD5 parts differ,
                            // and the project MD5 is not NEWFILE. With project M_F_H1 and incoming
                            // M_F_H2 the question appears; with preguntar false the copy runs at
                            // once.
                            if (!preguntar || (preguntar && miVersionEnProyecto.Split('_').Length == 3 && version.Split('_').Length == 3 && version.Split('_')[2] != miVersionEnProyecto.Split('_')[2] && miVersionEnProyecto.Split('_')[2] != "NEWFILE" && Mensajes.PreguntarSiNo(Conversion.Idioma("Esta familia esta desactualizada. Desea actualizarla?", null)))) // numero de versión diferente
                            {
                                if (!IsGroup)
                                {
                                    tipoElementType = InsertObjetoDesdeProyecto(uiapp, version, tipoElementType, docActual, elemento, projectTemp, prueba, element, idTipo);

                                }
                            }
                            else if ((!preguntar || (preguntar && miVersionEnProyecto.Split('_').Length == 3 && version.Split('_').Length == 3 && comparados.Count > 0 && version.Split('_')[0] != miVersionEnProyecto.Split('_')[0])))
                            {
                                // Otherwise, when the manufacturer parts differ, the user chooses
                                // between retagging the existing type with the new version and
                                // keeping the project version; the type itself is not copied.
                                tipoElementType = comparados[0];
                                int numInsert = 0;
                                // Counts every non-type element in the document whose type id
                                // equals the first candidate's id.
                                List<Element> instances = new FilteredElementCollector(docActual).WhereElementIsNotElementType().ToElements().Where(ins => ins.GetTypeId().IntegerValue.Equals(comparados[0].Id.IntegerValue)).ToList();
                                if (instances != null && instances.Count > 0)
                                {
                                    numInsert = instances.Count;

                                }
                                if (Mensajes.PreguntarOKCancel(string.Format(Conversion.Idioma("Esta familia ya esta cargada en el dibujo y pertenece a otro fabricante. Desea sobreescribir los {0} objetos insertados en este proyecto?", null), numInsert)))
                                {
                                    using (Transaction tx = new Transaction(docActual, "Change Version"))
                                    {
                                        try
                                        {
                                            App.OcultarMensajesRevit = true;
                                            tx.Start();
                                            var failureHandler = new FailureHandler();
                                            FailureHandlingOptions failOptions = tx.GetFailureHandlingOptions();
                                            failOptions.SetFailuresPreprocessor(failureHandler);
                                            failOptions.SetClearAfterRollback(true);
                                            tx.SetFailureHandlingOptions(failOptions);
                                            // Writes the incoming version onto the existing type
                                            // only; its other parameters stay as they are.
                                            ParametroCompartido.EstablecerValor(comparados[0], NombreParametroCompartido.IxviRioVersionFile.ToString(), version, null, null);
                                            tx.Commit();
                                        }
                                        catch (Exception e)
                                        {
                                        }
                                        finally { App.OcultarMensajesRevit = false; }
                                    }
                                }
                                else
                                {
                                    // Refused: the caller continues with the project's version.
                                    version = miVersionEnProyecto;
                                }

                            }
                            else
                            {

                                // No other rule applies, so the existing type is used unchanged.
                                tipoElementType = comparados[0];
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        // Only the newer-Revit error is reported; other exceptions leave
                        // tipoElementType as set so far.
                        if (ex.Message.Equals("The model was saved by a later version of Revit."))
                        {
                            Mensajes.MostrarError(Conversion.Idioma("The model was saved by a later version of Revit.", null));
                        }
                    }
                    finally
                    {
                        // The background document is closed without saving on every path through
                        // the try.
                        if (projectTemp != null && projectTemp.IsValidObject)
                        {
                            projectTemp.Close(false);
                        }
                    }
                }

            }
            // Group items are loaded by posting Revit's Load Family command, with the path placed
            // on the clipboard for the user to paste.
            if (IsGroup)
            {
                RevitCommandId commandId = RevitCommandId.LookupPostableCommandId(PostableCommand.LoadFamily);
                if (commandId != null)
                {
                    RunCommands(uiapp, commandId, completePath);
                }
            }
            return tipoElementType;
        }

        /// <summary>
        /// Posts id_addin and puts file on the clipboard. PostCommand only queues the command to
        /// run after the current API call returns, so the clipboard is already set when it runs.
        /// </summary>
        private static async void RunCommands(UIApplication uiapp, RevitCommandId id_addin, string file)
        {
            uiapp.PostCommand(id_addin);
            System.Windows.Clipboard.SetText(file);

        }

        /// <summary>
        /// Copies the ids in elements from documetProject into document in one transaction and
        /// returns the type to use. When an old type antiguo exists, it is renamed first, its
        /// instances are moved to the copied type, it is deleted, and the result is looked up again
        /// by element's name and category. Otherwise the copied type whose name equals element's,
        /// ignoring case, is returned. Any exception leaves elementType as passed in.
        /// </summary>
        private static ElementType InsertObjetoDesdeProyecto(UIApplication uiapp, string version, ElementType elementType, Document document, Element antiguo, Document documetProject, ICollection<ElementId> elements, Element element, Guid? idTipos)
        {
            using (Transaction t = new Transaction(document, "Copy elements"))
            {
                try
                {
                    App.OcultarMensajesRevit = true;
                    t.Start();
                    var failureHandler = new FailureHandler();
                    FailureHandlingOptions failOptions = t.GetFailureHandlingOptions();
                    failOptions.SetFailuresPreprocessor(failureHandler);
                    failOptions.SetClearAfterRollback(true);
                    t.SetFailureHandlingOptions(failOptions);

                    if (antiguo != null && antiguo.IsValidObject)
                    {
                        // Frees the name for the copy: a type called Wall 200 becomes Wall
                        // 200_viejo before pasting.
                        antiguo.Name = antiguo.Name + "_viejo";
                    }

                    // The duplicate-names handler is set on the copy options so that name clashes
                    // during the paste do not stop it.
                    var optsCopy = new CopyPasteOptions();
                    //set the DuplicateTypeNamesHandler for the options
                    optsCopy.SetDuplicateTypeNamesHandler(new HideAndAcceptDuplicateTypeNamesHandler());
                    // Copies with the identity transform; the returned ids are the new elements in
                    // document.
                    ICollection<ElementId> idst = ElementTransformUtils.CopyElements(documetProject, elements, document, Autodesk.Revit.DB.Transform.Identity, optsCopy);
                    FailureHandlingOptions failOpts = t.GetFailureHandlingOptions();
                    failOpts.SetFailuresPreprocessor(new HidePasteDuplicateTypesPreprocessor());
                    if (idst.Count > 0)
                    {
                        foreach (Autodesk.Revit.DB.ElementId id in idst)
                        {

                            Element famcopied = document.GetElement(id);
                            ParametroCompartido parametro = new ParametroCompartido();
                            // CrearEnTipo adds the shared version parameter to the copied element,
                            // then EstablecerValor writes version; the system-family version is
                            // also set when idTipos is given.
                            parametro.CrearEnTipo(famcopied, NombreGrupoParametroCompartido.Version.ToString(), NombreParametroCompartido.IxviRioVersionFile.ToString(), uiapp, uiapp.ActiveUIDocument);
                            ParametroCompartido.EstablecerValor(famcopied, NombreParametroCompartido.IxviRioVersionFile.ToString(), version, uiapp, uiapp.ActiveUIDocument);
                            if(idTipos != null)
                            {
                                UtilParameter.SetVersionParameterInSystemFamily(uiapp, famcopied.Id, idTipos, version, document);
                            }
                            // Once antiguo has been deleted in the first pass it is no longer
                            // valid, so later copied ids go to the name-matching branch.
                            if (antiguo != null && antiguo.IsValidObject) // actualizamos los objetos actuales en el proyecto.
                            {
                                ElementType type = document.GetElement(antiguo.Id) as ElementType;
                                if (type != null && type.IsValidObject)
                                {
                                    // Every non-type element whose type is the old one; each is
                                    // switched to the copied type in turn.
                                    List<Element> coneec = new FilteredElementCollector(type.Document).WhereElementIsNotElementType().ToElements().Where(instance => instance.GetTypeId().IntegerValue.Equals(type.Id.IntegerValue)).ToList();
                                    ElementId elem;
                                    foreach (Element item in coneec)
                                    {
                                        elem = item.GetTypeId();
                                        item.ChangeTypeId(famcopied.Id);
                                    }
                                    // Records how many placed objects were moved to the new type,
                                    // with the reload flag true.
                                    Consultas.InsertRegistro(version, coneec.Count, User.id, true, idTipos);
                                }
                                List<ElementId> eliminados = new List<ElementId> { antiguo.Id };
                                // The old type is deleted only after all of its instances have a
                                // new type.
                                document.Delete(eliminados);

                                // The copied type is found again by the source element's name and
                                // category.
                                List<ElementType> comparadoss = new FilteredElementCollector(document).OfClass(typeof(ElementType)).Cast<ElementType>().Where(e => e as FamilySymbol == null).Where(e => e.Name == element.Name).Where(e => e.Category.Name == element.Category.Name).ToList();
                                if (comparadoss.Count > 0)
                                {
                                    elementType = comparadoss[0];

                                }

                            }
                            else
                            {
                                // A case-insensitive name match against the source element picks
                                // which copied id is returned.
                                if (famcopied.Name.ToString().ToUpper() == element.Name.ToString().ToUpper())
                                {
                                    elementType = famcopied as ElementType;
                                }
                            }
                        }
                    }
                    failOpts.SetClearAfterRollback(true);
                    t.Commit();
                }
                catch (Exception ex)
                {
                }
                finally { App.OcultarMensajesRevit = false; }
            }
            return elementType;

        }

        /// <summary>
        /// Queues interactive placement of elementType and records one use. A type that cannot be
        /// placed directly raises an exception, which is reported as added to the available
        /// families and leaves the result false.
        /// </summary>
        internal static bool InsertElementType(ElementType elementType, UIApplication uiapp, string version, Guid? idTipo)
        {
            bool result = false;
            if (elementType != null && elementType.IsValidObject)
            {
                UIDocument uidoc = uiapp.ActiveUIDocument;
                if (uidoc != null && uidoc.IsValidObject)
                {
                    try
                    {
                        uidoc.PostRequestForElementTypePlacement(elementType);
                        result = true;
                        Consultas.InsertRegistro(version, 1, User.id, false, idTipo);
                    }
                    catch (Exception e)
                    {
                        Mensajes.MostrarInfo(Conversion.Idioma("Se ha añadido a las familias disponibles.\nEl elemento seleccionado no es insertable directamente en el proyecto.", null));
                    }
                }
            }
            return result;
        }


        /// <summary>
        /// Returns the material to use for a material item stored in an .rvt, following the same
        /// rules as LoadProject but reading the version from a material-specific parameter. It
        /// refreshes the cached file and opens it in the background. It then finds the source
        /// material by uniqueId and same-named materials in the project, and keeps, copies in, or
        /// retags. The finally block points the material's texture at a downloaded image and closes
        /// the background document.
        /// </summary>
        public static Material LoadProjectMaterial(string completePath, UIApplication uiapp, string uniqueId, string version, Guid idData, string elemName, bool obsoleto, bool preguntar, Guid? idTipo)
        {

            //carga la edicion del objeto segun corresponda con la version que tiene en BD.
            Material resultElement = null;
            bool downsuccess = true;
            // There is no fromProject test here: only a non-empty version that is not obsoleto
            // triggers the download.
            if (version != null && !string.IsNullOrEmpty(version) && !obsoleto)
            {
                downsuccess = GetRfaFromBD(Path.GetFileNameWithoutExtension(completePath), Path.GetDirectoryName(completePath), idData, version, ".rvt");
            }
            if (downsuccess)
            {
                string miVersionEnProyecto = string.Empty;
                var document = uiapp.ActiveUIDocument;
                Autodesk.Revit.DB.Document docActual = document.Document;
                Element elemento = null;
                Autodesk.Revit.DB.Document projectTemp = null;
                if (docActual != null && docActual.IsValidObject)
                {
                    try
                    {
                        List<Material> comparados = new List<Material>();
                        ICollection<Autodesk.Revit.DB.ElementId> prueba = null;
                        Element element = null;
                        // Without uniqueId nothing is opened and null is returned.
                        if (!string.IsNullOrEmpty(uniqueId))
                        {
                            OpenOptions openOptions = new OpenOptions();
                            ModelPath path = ModelPathUtils.ConvertUserVisiblePathToModelPath(completePath);
                            openOptions.DetachFromCentralOption = DetachFromCentralOption.DetachAndDiscardWorksets;
                            if (uiapp.Application.VersionNumber == "2022" || uiapp.Application.VersionNumber == "2023" || uiapp.Application.VersionNumber == "2024" || uiapp.Application.VersionNumber == "2025")
                            {
                                projectTemp = uiapp.Application.OpenDocumentFile(completePath);
                            }
                            else
                            {
                                projectTemp = uiapp.Application.OpenDocumentFile(path, openOptions);
                            }

                            if (projectTemp != null && projectTemp.IsValidObject)
                            {
                                ICollection<Autodesk.Revit.DB.ElementId> idst = new FilteredElementCollector(projectTemp).OfClass(typeof(Material)).ToElementIds();
                                List<Element> elements = new FilteredElementCollector(projectTemp).OfClass(typeof(Material)).Where(e => e.UniqueId == uniqueId).ToList();
                                if (elements.Count > 0)
                                {
                                    element = projectTemp.GetElement(uniqueId);
                                    // prueba holds only the source material's id, which is the set
                                    // copied by InsertMaterialDesdeProyecto.
                                    prueba = idst.Where(item => item.IntegerValue == element.Id.IntegerValue).ToList();
                                    if (prueba.Count > 0)
                                    {
                                        // Project materials with the same name as the source
                                        // material.
                                        comparados = new FilteredElementCollector(docActual).OfClass(typeof(Material)).Cast<Material>().Where(e => e.Name == element.Name).ToList();
                                    }
                                    if (comparados.Count > 0)
                                    {
                                        elemento = comparados[0];
                                        // Materials keep their version in IxviRioVersionFile2
                                        // rather than IxviRioVersionFile.
                                        miVersionEnProyecto = ParametroCompartido.ObtenerValorComoString(elemento, NombreParametroCompartido.IxviRioVersionFile2.ToString());
                                    }

                                    // The material is kept as it is when obsoleto, or when the
                                    // stored version equals version.
                                    if (comparados.Count > 0 && (obsoleto || miVersionEnProyecto == version))
                                    {
                                        resultElement = comparados[0];

                                    }

                                    else if (miVersionEnProyecto == null || (miVersionEnProyecto != null && string.IsNullOrEmpty(miVersionEnProyecto))) // no hay objeto en proyecto significa que no proviene de Cloud y queremos cargarlo.
                                    {
                                        // The existing material has no version, so overwriting
                                        // needs confirmation unless preguntar is false; refusing
                                        // keeps it and takes its empty value as version.
                                        if (comparados.Count > 0)
                                        {
                                            if (!preguntar || (preguntar && Mensajes.PreguntarSiNo(Conversion.Idioma("Ya existe una familia con este nombre en el dibujo que no proviene de la nube. Desea sobreescribirla?", null))))
                                            {
                                                resultElement = InsertMaterialDesdeProyecto(uiapp, version, resultElement, docActual, elemento, projectTemp, prueba, element, completePath, uniqueId, idTipo);
                                            }
                                            else
                                            {
                                                version = miVersionEnProyecto;
                                                resultElement = comparados[0];

                                            }
                                        }

                                        else
                                        {
                                            resultElement = InsertMaterialDesdeProyecto(uiapp, version, resultElement, docActual, elemento, projectTemp, prueba, element, completePath, uniqueId, idTipo);
                                        }
                                    }
                                    else
                                    {
                                        // Outdated when both values have three parts and the MD5
                                        // parts differ: the user confirms the update, or it runs
                                        // at once when preguntar is false.
                                        if (!preguntar || (preguntar && miVersionEnProyecto.Split('_').Length == 3 && version.Split('_').Length == 3 && version.Split('_')[2] != miVersionEnProyecto.Split('_')[2] && Mensajes.PreguntarSiNo(Conversion.Idioma("Esta familia esta desactualizada. Desea actualizarla?", null)))) // numero de versión diferente
                                        {
                                            resultElement = InsertMaterialDesdeProyecto(uiapp, version, resultElement, docActual, elemento, projectTemp, prueba, element, completePath, uniqueId, idTipo);
                                        }
                                        else if ((!preguntar || (preguntar && miVersionEnProyecto.Split('_').Length == 3 && version.Split('_').Length == 3 && comparados.Count > 0 && version.Split('_')[0] != miVersionEnProyecto.Split('_')[0])))
                                        {
                                            resultElement = comparados[0];
                                            // Different manufacturer: OK retags the existing
                                            // material without copying, and Cancel keeps the
                                            // project version.
                                            if (Mensajes.PreguntarOKCancel(Conversion.Idioma("Este material ya esta cargada en el dibujo y pertenece a otro fabricante. Desea sobreescribirlo?", null)))
                                            {
                                                SetMaterialPropierties(uiapp, version, resultElement, docActual, completePath, uniqueId, idTipo);
                                            }
                                            else
                                            {
                                                version = miVersionEnProyecto;
                                            }

                                        }
                                        else
                                        {
                                            // No rule applied, so the project material and its
                                            // version are used.
                                            version = miVersionEnProyecto;
                                            resultElement = comparados[0];

                                        }
                                    }
                                }

                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        //no hay que hacer nada
                    }
                    finally
                    {
                        // Runs even after an exception, with version possibly replaced by the
                        // project value, so the image follows the version finally in use.
                        if (resultElement != null && resultElement.IsValidObject)
                        {
                            SetMaterialImage(uiapp, completePath, uniqueId, resultElement, version);
                        }

                        if (projectTemp != null && projectTemp.IsValidObject)
                        {
                            projectTemp.Close(false);
                        }
                    }
                }

            }
            return resultElement;
        }

        /// <summary>
        /// Copies the first element of elements from documentProject into document. When an old
        /// material antiguo is present, the copy's appearance, patterns, assets, flags and
        /// differing writable parameter values are moved onto antiguo. The copy is then deleted and
        /// antiguo returned, so references to it stay valid. Without antiguo, the copy itself is
        /// returned. Afterwards SetMaterialPropierties tags the result and records a use.
        /// </summary>
        public static Material InsertMaterialDesdeProyecto(UIApplication uiapp, string version, Material material, Document document, Element antiguo, Document documentProject, ICollection<Autodesk.Revit.DB.ElementId> elements, Element element, string completePath, string uniqueId, Guid? idTipo)
        {
            using (Transaction t = new Transaction(document, "Copy elements"))
            {
                try
                {
                    App.OcultarMensajesRevit = true;
                    t.Start();
                    var failureHandler = new FailureHandler();
                    FailureHandlingOptions failOptions = t.GetFailureHandlingOptions();
                    failOptions.SetFailuresPreprocessor(failureHandler);
                    failOptions.SetClearAfterRollback(true);
                    t.SetFailureHandlingOptions(failOptions);

                    var optsCopy = new CopyPasteOptions();
                    //set the DuplicateTypeNamesHandler for the options

                    optsCopy.SetDuplicateTypeNamesHandler(new HideAndAcceptDuplicateTypeNamesHandler());
                    ICollection<Autodesk.Revit.DB.ElementId> idst = ElementTransformUtils.CopyElements(documentProject, elements, document, Autodesk.Revit.DB.Transform.Identity, optsCopy);
                    FailureHandlingOptions failOpts = t.GetFailureHandlingOptions();
                    failOpts.SetFailuresPreprocessor(new HidePasteDuplicateTypesPreprocessor());
                    if (idst.Count > 0)
                    {
                        // Only the first copied id is used.
                        ElementId id = idst.ToList()[0];

                        Element famcopied = document.GetElement(id);
                        // The copied element must be exactly a Material; otherwise material stays
                        // as passed in.
                        if (famcopied != null && famcopied.IsValidObject && famcopied.GetType() == typeof(Material))
                        {
                            material = famcopied as Material;
                            if (antiguo != null && antiguo.IsValidObject) // actualizamos los objetos actuales en el proyecto.
                            {
                                Material type = document.GetElement(antiguo.Id) as Material;
                                // Properties are transferred one by one, so antiguo keeps its
                                // element id while taking on the copy's look.
                                type.AppearanceAssetId = material.AppearanceAssetId;
                                type.Color = material.Color;
                                type.CutBackgroundPatternColor = material.CutBackgroundPatternColor;
                                type.CutBackgroundPatternId = material.CutBackgroundPatternId;
                                type.CutForegroundPatternColor = material.CutForegroundPatternColor;
                                type.CutForegroundPatternId = material.CutForegroundPatternId;
                                type.MaterialCategory = material.MaterialCategory;
                                type.MaterialClass = material.MaterialClass;
                                type.Name = material.Name;
                                type.Shininess = material.Shininess;
                                type.Smoothness = material.Smoothness;
                                type.StructuralAssetId = material.StructuralAssetId;
                                type.SurfaceBackgroundPatternColor = material.SurfaceBackgroundPatternColor;
                                type.SurfaceBackgroundPatternId = material.SurfaceBackgroundPatternId;
                                type.SurfaceForegroundPatternColor = material.SurfaceForegroundPatternColor;
                                type.SurfaceForegroundPatternId = material.SurfaceForegroundPatternId;
                                type.ThermalAssetId = material.ThermalAssetId;
                                type.Transparency = material.Transparency;
                                type.UseRenderAppearanceForShading = material.UseRenderAppearanceForShading;
                                type.SetMaterialAspectByPropertySet(MaterialAspect.Structural, material.StructuralAssetId);
                                type.SetMaterialAspectByPropertySet(MaterialAspect.Thermal, material.ThermalAssetId);
                                // Next, every writable parameter with a value whose text differs
                                // on antiguo is copied: strings through Set, others through
                                // SetValueString, so values pass as display text.
                                IList<Autodesk.Revit.DB.Parameter> atribsOC = material.GetOrderedParameters();
                                foreach (Autodesk.Revit.DB.Parameter a in atribsOC)
                                {
                                    string name = a.Definition.Name;
                                    if (!a.IsReadOnly && a.HasValue)
                                    {
                                        Autodesk.Revit.DB.Parameter p = type.LookupParameter(a.Definition.Name);
                                        // p is looked up by name on antiguo and compared as text;
                                        // for example, a Comments value Red on the copy and Blue
                                        // on antiguo leaves antiguo with Red.
                                        if (a != null && !a.IsReadOnly && a.HasValue && (a.StorageType != StorageType.String && a.AsValueString() != p.AsValueString() || a.StorageType == StorageType.String && a.AsString() != p.AsString()))
                                        {
                                            if (a.StorageType == StorageType.String)
                                            {
                                                p.Set(a.AsString());
                                            }
                                            else
                                            {
                                                p.SetValueString(a.AsValueString());
                                            }
                                        }
                                    }
                                }
                                // The copy is removed; antiguo now carries its properties.
                                List<ElementId> eliminados = new List<ElementId> { material.Id };
                                document.Delete(eliminados);
                                material = type;
                                Consultas.InsertRegistro(version, 1, User.id, true, idTipo);


                            }
                        }
                    }
                    // Committed with failOpts, whose preprocessor is
                    // HidePasteDuplicateTypesPreprocessor.
                    t.Commit(failOpts);
                }
                catch (Exception ex)
                {
                }
                finally { App.OcultarMensajesRevit = false; }
            }
            // Tagging runs after the transaction, on the copied or updated material.
            if (material != null && material.IsValidObject)
            {
                SetMaterialPropierties(uiapp, version, material, document, completePath, uniqueId, idTipo);
            }
            return material;
        }

        /// <summary>
        /// Ensures the IxviRioVersionFile2 shared parameter exists on material, writes version into
        /// it through two setter methods, and records one use.
        /// </summary>
        private static void SetMaterialPropierties(UIApplication uiapp, string version, Material material, Document document, string completePath, string uniqueId, Guid? idTipo)
        {
            ParametroCompartido parametro = new ParametroCompartido();
            parametro.CrearEnMaterial(material, NombreGrupoParametroCompartido.Version.ToString(), NombreParametroCompartido.IxviRioVersionFile2.ToString(), uiapp, uiapp.ActiveUIDocument);
            ParametroCompartido.EstablecerValorMaterial(material, NombreParametroCompartido.IxviRioVersionFile2.ToString(), version, document);
            ParametroCompartido.EstablecerValor(material, NombreParametroCompartido.IxviRioVersionFile2.ToString(), version, null, null);

            // Recorded with the reload flag false; after an overwrite, InsertMaterialDesdeProyecto
            // has already recorded one use with the flag true.
            Consultas.InsertRegistro(version, 1, User.id, false, idTipo);
        }

        /// <summary>
        /// Downloads the material's image for the manufacturer and model in version, and when that
        /// succeeds points the material's texture at it.
        /// </summary>
        private static void SetMaterialImage(UIApplication uiapp, string completePath, string uniqueId, Material mat, string version)
        {
            Guid idmanufacturer = Guid.Empty;
            Guid idmodel = Guid.Empty;
            string myMd5 = string.Empty;
            AppCore.GetVersionData(version, out idmanufacturer, out idmodel, out myMd5);
            string filename= string.Empty;
            // The image goes next to the cached file under the unique id: completePath
            // C:\cache\Mat.rvt and uniqueId abc give C:\cache\abc.png.
            bool ok = Consultas.getMaterialImage(Path.GetDirectoryName(completePath) + "\\" + uniqueId + ".png", uniqueId, idmanufacturer, idmodel);
            if (ok)
            {

                // No transaction is passed, so ChangeRenderingTexturePath opens and commits its
                // own.
                ChangeRenderingTexturePath(mat, uiapp.ActiveUIDocument.Document, Path.GetDirectoryName(completePath) + "\\" + uniqueId + ".png", null);
            }
        }

        /// <summary>
        /// Points the bitmaps used by mat's appearance asset at texturePath, and bump bitmaps at a
        /// sibling file ending in _bump.png. It works inside trans when one is given, otherwise in
        /// a new transaction that it commits itself. Exceptions are caught.
        /// </summary>
        public static void ChangeRenderingTexturePath(Material mat, Document doc, string texturePath, Autodesk.Revit.DB.Transaction trans = null)
        {
            Autodesk.Revit.DB.Transaction myTransaction = trans;
            if (mat != null && mat.IsValidObject && doc != null && doc.IsValidObject)
            {
                try
                {

                    if (myTransaction == null) myTransaction = new Autodesk.Revit.DB.Transaction(doc);
                    using (myTransaction)
                    {
                        // A supplied transaction that has already started is used as it is;
                        // otherwise it is started here.
                        if (myTransaction.GetStatus() != Autodesk.Revit.DB.TransactionStatus.Started) myTransaction.Start("Changing material texture path");
                        bool changedPath = false;
                        // Appearance assets can only be edited inside an AppearanceAssetEditScope,
                        // which is committed at the end.
                        using (Autodesk.Revit.DB.Visual.AppearanceAssetEditScope editScope = new Autodesk.Revit.DB.Visual.AppearanceAssetEditScope(doc))
                        {
                            Autodesk.Revit.DB.Visual.Asset editableAsset = editScope.Start(mat.AppearanceAssetId);
                            for (int i = 0; i < editableAsset.Size; i++)
                            {
                                Autodesk.Revit.DB.Visual.AssetProperty property = editableAsset.Get(i);
                                if (property.NumberOfConnectedProperties > 0)
                                {
                                    // First pass: colour properties connected to a bitmap get
                                    // texturePath.
                                    if (property.GetType() == typeof(Autodesk.Revit.DB.Visual.AssetPropertyDoubleArray4d))
                                    {
                                        Autodesk.Revit.DB.Visual.AssetPropertyDoubleArray4d color = property as Autodesk.Revit.DB.Visual.AssetPropertyDoubleArray4d;
                                        if (color != null && color.NumberOfConnectedProperties > 0)
                                        {
                                            Autodesk.Revit.DB.Visual.Asset connectedAsset = color.GetConnectedProperty(0) as Autodesk.Revit.DB.Visual.Asset;
                                            if (connectedAsset.Name == "UnifiedBitmapSchema")
                                            {
                                                Autodesk.Revit.DB.Visual.AssetPropertyString path = connectedAsset.FindByName(Autodesk.Revit.DB.Visual.UnifiedBitmap.UnifiedbitmapBitmap) as Autodesk.Revit.DB.Visual.AssetPropertyString;
                                                if (path.IsValidValue(texturePath))
                                                {
                                                    path.Value = texturePath;
                                                }
                                            }

                                        }
                                    }
                                }
                            }
                            // Second pass, which runs because changedPath is still false.
                            if (!changedPath)
                            {
                                for (int i = 0; i < editableAsset.Size; i++)
                                {
                                    Autodesk.Revit.DB.Visual.AssetProperty property = editableAsset.Get(i);
                                    if (property.NumberOfConnectedProperties > 0)
                                    {
                                        string sti = property.GetType().ToString();
                                        // Reference properties connected to a bitmap: names
                                        // containing bump get the bump file, and all others get
                                        // texturePath.
                                        if (property.GetType() == typeof(Autodesk.Revit.DB.Visual.AssetPropertyReference))
                                        {
                                            Autodesk.Revit.DB.Visual.AssetPropertyReference reference = property as Autodesk.Revit.DB.Visual.AssetPropertyReference;
                                            if (reference != null && reference.NumberOfConnectedProperties > 0)
                                            {
                                                Autodesk.Revit.DB.Visual.Asset connectedAsset = reference.GetConnectedProperty(0) as Autodesk.Revit.DB.Visual.Asset;
                                                if (connectedAsset.Name == "UnifiedBitmapSchema" && reference.Name.Contains("bump"))
                                                {
                                                    Autodesk.Revit.DB.Visual.AssetPropertyString path = connectedAsset.FindByName(Autodesk.Revit.DB.Visual.UnifiedBitmap.UnifiedbitmapBitmap) as Autodesk.Revit.DB.Visual.AssetPropertyString;
                                                    // For C:\cache\abc.png the bump file is
                                                    // C:\cache\abc_bump.png.
                                                    string newtexturepath = Path.Combine(Path.GetDirectoryName(texturePath), Path.GetFileNameWithoutExtension(texturePath) + "_bump.png");
                                                    if (path.IsValidValue(newtexturepath))
                                                    {
                                                        path.Value = newtexturepath;
                                                    }
                                                }
                                                if (connectedAsset.Name == "UnifiedBitmapSchema" && !reference.Name.Contains("bump"))
                                                {
                                                    Autodesk.Revit.DB.Visual.AssetPropertyString path = connectedAsset.FindByName(Autodesk.Revit.DB.Visual.UnifiedBitmap.UnifiedbitmapBitmap) as Autodesk.Revit.DB.Visual.AssetPropertyString;
                                                    if (path.IsValidValue(texturePath))
                                                    {
                                                        path.Value = texturePath;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                }
                            }
                            editScope.Commit(true);
                        }
                        // Only a transaction created here is committed and disposed; a caller's
                        // transaction is left for the caller to commit.
                        if (myTransaction != trans) myTransaction.Commit();
                    }
                }
                catch (Exception ex)
                {
                }
                finally
                {
                    if (myTransaction != trans) myTransaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Fills manageFamilyItem with what can be read from the file at completePath so it can be
        /// catalogued. For families that is insertability, classification, a preview image, the
        /// types with their parameters (txt types included), the txt flag and the category. For
        /// projects it is the system types, classification and materials. Files saved by a newer
        /// Revit than the running one, or of unknown version, are left untouched.
        /// </summary>
        public static Manage.Model.ManageFamilyItem GetProjectInfoGestorContenido(string completePath, UIApplication uiapp, Manage.Model.ManageFamilyItem manageFamilyItem)
        {
            var tempImageName = Path.ChangeExtension(Path.GetRandomFileName(), "png");
            var tempImageFile = Path.Combine(Path.GetTempPath(), tempImageName);
            var document = uiapp.ActiveUIDocument;
            Document documetProject = document.Document;
            Document projectTemp = null;
            // The running Revit version as a number, for example 2024.
            int appVersion = Convert.ToUInt16(uiapp.Application.VersionNumber);
            string FailedName = string.Empty;
            List<string> tiposAgregados = new List<string>();
            if (documetProject != null && documetProject.IsValidObject)
            {
                try
                {
                    Core.AppCore appCore = new Core.AppCore();
                    manageFamilyItem.VersionRevit = AppCore.CalcularVersionRevit(completePath);
                    int prueba;
                    // Proceeds for file versions up to the running one: a 2022 file in Revit 2024
                    // is read, but a 2025 file in Revit 2024 is not.
                    if (int.TryParse(manageFamilyItem.VersionRevit, out prueba))
                    {
                        if (prueba != 0 && (prueba == appVersion || appVersion > prueba))
                        {
                            // For families, a scratch project tells whether the first type can be
                            // placed, and yields its name in FailedName.
                            if(Path.GetExtension(completePath).ToUpper() == ".RFA")
                            {
                                manageFamilyItem = FamilySymbolHasInstances(uiapp, completePath, manageFamilyItem, out FailedName);
                            }
                            
                            OpenOptions openOptions = new OpenOptions();
                            ModelPath modelPath = ModelPathUtils.ConvertUserVisiblePathToModelPath(completePath);
                            openOptions.DetachFromCentralOption = DetachFromCentralOption.DetachAndDiscardWorksets;
                            if (uiapp.Application.VersionNumber == "2022" || uiapp.Application.VersionNumber == "2023" || uiapp.Application.VersionNumber == "2024" || uiapp.Application.VersionNumber == "2025")
                            {
                                projectTemp = uiapp.Application.OpenDocumentFile(completePath);
                            }
                            else
                            {
                                projectTemp = uiapp.Application.OpenDocumentFile(modelPath, openOptions);
                            }
                            if (projectTemp != null && projectTemp.IsValidObject)
                            {
                                // An image is made for every family; for projects, ImageRutaRevit
                                // is emptied when the item has no image id.
                                if (manageFamilyItem.IdImage == null || manageFamilyItem.IdImage == Guid.Empty || Path.GetExtension(completePath).ToUpper() == ".RFA")// si no tenemos imagen problema....
                                {
                                    if (Path.GetExtension(completePath).ToUpper() == ".RFA")
                                    {
                                        manageFamilyItem.ImageRutaRevit = Get3DImage(tempImageFile, projectTemp);
                                        if (string.IsNullOrEmpty(manageFamilyItem.ImageRutaRevit))
                                        {
                                            manageFamilyItem.ImageRutaRevit = Get2DImage(tempImageFile, projectTemp);
                                        }
                                    }
                                    else
                                    {
                                        manageFamilyItem.ImageRutaRevit = string.Empty;
                                    }
                                }
                                if (projectTemp.IsFamilyDocument)
                                {
                                    manageFamilyItem.Types = new List<ManageFamilyTypes>();
                                    manageFamilyItem.Types = GetFamilyTypesInFamilyDocument(projectTemp, true, manageFamilyItem.Types, FailedName, ref tiposAgregados);
                                    // The id used for txt types defaults to the file name and is
                                    // replaced by the first type's unique id, which for families
                                    // is the owner family's unique id.
                                    string uniqueId = Path.GetFileNameWithoutExtension(completePath);
                                    if (manageFamilyItem.Types != null && manageFamilyItem.Types.Count > 0 && manageFamilyItem.Types[0].TiposUniqueId != null && !string.IsNullOrEmpty(manageFamilyItem.Types[0].TiposUniqueId))
                                    {
                                        uniqueId = manageFamilyItem.Types[0].TiposUniqueId;
                                    }
                                    // Set from the database to tell whether it holds a txt for
                                    // this item.
                                    bool ExisteTxt = false;
                                    ////Comprobamos siexiste txt en BD
                                    ExisteTxt = ContentManager.QueryDB.ExisteTxt(manageFamilyItem.IdItem);
                                    if (ExisteTxt)
                                    {
                                        manageFamilyItem.Usetxt = true;
                                    }
                                    bool existeEnTxt;

                                    // Types defined in the txt next to the file are merged into
                                    // the list; existeEnTxt reports whether any rows were read.
                                    manageFamilyItem.Types = obtenerTiposTxt(completePath, uniqueId, true, manageFamilyItem.Types, ref tiposAgregados, out existeEnTxt);

                                    // A txt exists in the database but not beside the file, so the
                                    // database types are appended instead.
                                    if (!existeEnTxt && ExisteTxt)
                                    {
                                        //se modifican por los valores en BD
                                        manageFamilyItem.Types = GetFamilyTypesenBD(manageFamilyItem.Types, manageFamilyItem);
                                    }

                                    // Usetxt ends true when either the database or the file has a
                                    // txt.
                                    if (!ExisteTxt && existeEnTxt)
                                    {
                                        manageFamilyItem.Usetxt = existeEnTxt;
                                    }
                                    else
                                    {
                                        manageFamilyItem.Usetxt = ExisteTxt;
                                    }

                                    // The category is recorded as the integer id of the owner
                                    // family's category.
                                    manageFamilyItem.IdCategory = projectTemp.OwnerFamily.FamilyCategoryId.IntegerValue;
                                    string categoryType = projectTemp.OwnerFamily.FamilyPlacementType.ToString();
                                }
                                else
                                {
                                    // Project files are taken as insertable and read for system
                                    // types, classification and materials.
                                    manageFamilyItem.IsInsertable = true;
                                    ManageFamilyItem item = new ManageFamilyItem();
                                    Clasificacion clasificacion = new Clasificacion();
                                    manageFamilyItem.Types = GetRVTElementType(out clasificacion, projectTemp, true, manageFamilyItem.Types, ref tiposAgregados);
                                    item = manageFamilyItem;
                                    item.Types = manageFamilyItem.Types;
                                    item.Clasifica = clasificacion;
                                    item.Materials = GetRVTMaterial(projectTemp, true, manageFamilyItem.Materials, ref tiposAgregados);
                                    manageFamilyItem = item;
                                }
                                // VersionRevit ends as the running version, not the file's.
                                manageFamilyItem.VersionRevit = appVersion.ToString() ?? "";
                                projectTemp.Close(false);
                            }

                        }
                    }
                }
                catch (Exception e)
                {
                    // On error the background document is closed if still open; manageFamilyItem
                    // keeps whatever was filled before the error.
                    if (projectTemp != null && projectTemp.IsValidObject)
                    {
                        try
                        {
                            List<Document> drs = new List<Document>();
                            foreach (Document doc in uiapp.Application.Documents)
                            {
                                drs.Add(doc);
                            }
                            projectTemp.Close(false);
                        }
                        catch (Exception exs)
                        {
                        }
                    }

                }
            }

            return manageFamilyItem;
        }

        /// <summary>
        /// Appends to types every type of the item recorded in the database whose name is not
        /// already there, marked enBD and carrying its image id.
        /// </summary>
        private static List<ManageFamilyTypes> GetFamilyTypesenBD(List<ManageFamilyTypes> types, ManageFamilyItem manageFamilyItem)
        {
            List<string> tiposAgregados = new List<string>();
            foreach (ManageFamilyTypes item in types)
            {
                tiposAgregados.Add(item.TiposName);
            }
            string name = string.Empty;
            string consulta;
            DataTable tablename;
            name = manageFamilyItem.IdItem.ToString();
            consulta = "SELECT FamilyItem_Tipos.IdTipos, Tipos.Name, Tipos.IdImageDocument FROM Tipos INNER JOIN FamilyItem_Tipos " +
                    "ON Tipos.Id = FamilyItem_Tipos.IdTipos INNER JOIN FamilyItem ON FamilyItem_Tipos.IdFamilyItem = FamilyItem.Id WHERE FamilyItem.Id = '" + manageFamilyItem.IdItem.ToString() + "'";

            tablename = new DataTable();
            tablename = Conexiones.ConsultaSql(consulta);

            if (tablename != null && tablename.Rows.Count > 0)
            {
                for (int x = 0; x < tablename.Rows.Count; x++)
                {
                    ManageFamilyTypes row = new ManageFamilyTypes();
                    row.TiposName = tablename.Rows[x]["Name"].ToString();
                    row.IdTipos = new Guid(tablename.Rows[x]["IdTipos"].ToString());
                    // DBNull becomes null, so a type without an image gets a null IdImage.
                    row.IdImage = (Guid?)Conversion.DbNullToNull(tablename.Rows[x]["IdImageDocument"]);
                    row.enBD = true;
                    // Names already read from the file win; with database types A and B and A
                    // already in the list, only B is added.
                    if (!tiposAgregados.Contains(row.TiposName))
                    {
                        types.Add(row);
                    }
                    
                }
            }
            return types;
        }

        /// <summary>
        /// Removes from manageFamilyTypes every entry whose TiposUniqueId is not in tiposAgregados.
        /// Entries are gathered first and removed afterwards, so the list is not changed while it
        /// is enumerated.
        /// </summary>
        private static void retrieveTypesOk(List<ManageFamilyTypes> manageFamilyTypes, List<string> tiposAgregados)
        {
            List<ManageFamilyTypes> borrarTipos = new List<ManageFamilyTypes>();
            foreach (ManageFamilyTypes item in manageFamilyTypes)
            {
                if (!tiposAgregados.Contains(item.TiposUniqueId))
                {
                    borrarTipos.Add(item);
                }
            }

            foreach (ManageFamilyTypes item in borrarTipos)
            {
                if (manageFamilyTypes.Contains(item))
                {
                    manageFamilyTypes.Remove(item);
                }
            }
        }

        /// <summary>
        /// Re-reads the types of an existing catalogue item from its file at completePath and
        /// returns them merged into types: family types and txt types for families, system types or
        /// materials for projects. The finally block prunes the item's own Types and Materials
        /// lists to the unique ids seen while reading, so both lists must be set.
        /// </summary>
        internal static List<ManageFamilyTypes> GetOnlyTypesGestorContenido(string completePath, UIApplication uiapp, Manage.Model.ManageFamilyItem manageFamilyItem, List<ManageFamilyTypes> types)
        {
            var document = uiapp.ActiveUIDocument;
            Document documetProject = document.Document;
            Document projectTemp = null;
            string FailedName = string.Empty;
            List<string> tiposAgregados = new List<string>();
            if (documetProject != null && documetProject.IsValidObject)
            {
                try
                {
                    // FailedName receives the first type name from a scratch load; it serves as a
                    // fallback type name.
                    if (Path.GetExtension(completePath).ToUpper() == ".RFA")
                    {
                        manageFamilyItem = FamilySymbolHasInstances(uiapp, completePath, manageFamilyItem, out FailedName);
                    }
                    OpenOptions openOptions = new OpenOptions();
                    ModelPath path = ModelPathUtils.ConvertUserVisiblePathToModelPath(completePath);
                    openOptions.DetachFromCentralOption = DetachFromCentralOption.DetachAndDiscardWorksets;
                    if (uiapp.Application.VersionNumber == "2022" || uiapp.Application.VersionNumber == "2023" || uiapp.Application.VersionNumber == "2024" || uiapp.Application.VersionNumber == "2025")
                    {
                        projectTemp = uiapp.Application.OpenDocumentFile(completePath);
                    }
                    else
                    {
                        projectTemp = uiapp.Application.OpenDocumentFile(path, openOptions);
                    }
                    if (projectTemp != null && projectTemp.IsValidObject)
                    {
                        if (projectTemp.IsFamilyDocument)
                        {
                            types = GetFamilyTypesInFamilyDocument(projectTemp, false, types, FailedName, ref tiposAgregados);
                            string uniqueId = Path.GetFileNameWithoutExtension(completePath);
                            if (types != null && types.Count > 0 && types[0].TiposUniqueId != null && !string.IsNullOrEmpty(types[0].TiposUniqueId))
                            {
                                uniqueId = types[0].TiposUniqueId;
                            }

                            bool existeEnTxt;

                            // Types defined in a txt beside the file are merged into the list.
                            types = obtenerTiposTxt(completePath, uniqueId, false, types, ref tiposAgregados, out existeEnTxt);
                        }
                        else
                        {
                            // Material items read materials; other project items read system
                            // types, unless the item is a group.
                            if (!manageFamilyItem.IsMaterial)
                            {
                                Clasificacion clasificacion = new Clasificacion();
                                if (!manageFamilyItem.IsGroup)
                                {
                                    types = GetRVTElementType(out clasificacion, projectTemp, false, types, ref tiposAgregados);
                                }
                                else
                                {
                                    List<FamilyItemGroupObject> groupObjects = GetRVTObjetosGrupo(projectTemp, false);
                                }

                            }
                            else
                            {
                                types = GetRVTMaterial(projectTemp, false, types, ref tiposAgregados);
                            }
                        }
                        projectTemp.Close(false);
                    }
                }
                catch (Exception e)
                {
                    if (projectTemp != null && projectTemp.IsValidObject)
                    {
                        try
                        {
                            projectTemp.Close(false);
                        }
                        catch (Exception es)
                        {
                        }
                    }
                }
                finally
                {
                    // Runs even after an error, so types not seen during this read are dropped
                    // from manageFamilyItem.Types and Materials.
                    retrieveTypesOk(manageFamilyItem.Types, tiposAgregados);
                    retrieveTypesOk(manageFamilyItem.Materials, tiposAgregados);
                }
            }

            return types;
        }


        /// <summary>
        /// Opens the file at completePath in the background and fills GroupObjects with the counted
        /// family instances and system elements it contains.
        /// </summary>
        internal static ManageFamilyItem GetOnlyObjectGroupGestorContenido(string completePath, UIApplication uiapp, Manage.Model.ManageFamilyItem manageFamilyItem)
        {
            var document = uiapp.ActiveUIDocument;
            Document documetProject = document.Document;
            Document projectTemp = null;
            string FailedName = string.Empty;
            if (documetProject != null && documetProject.IsValidObject)
            {
                try
                {
                    OpenOptions openOptions = new OpenOptions();
                    ModelPath path = ModelPathUtils.ConvertUserVisiblePathToModelPath(completePath);
                    openOptions.DetachFromCentralOption = DetachFromCentralOption.DetachAndDiscardWorksets;
                    if (uiapp.Application.VersionNumber == "2022" || uiapp.Application.VersionNumber == "2023" || uiapp.Application.VersionNumber == "2024" || uiapp.Application.VersionNumber == "2025")
                    {
                        projectTemp = uiapp.Application.OpenDocumentFile(completePath);
                    }
                    else
                    {
                        projectTemp = uiapp.Application.OpenDocumentFile(path, openOptions);
                    }
                    if (projectTemp != null && projectTemp.IsValidObject)
                    {
                        // GetRVTObjetosGrupo returns null when a catalogue object of the group has
                        // no matching type, so GroupObjects can end up null.
                        manageFamilyItem.GroupObjects = GetRVTObjetosGrupo(projectTemp, false);
                    }
                    projectTemp.Close(false);
                }
                catch (Exception e)
                {
                    if (projectTemp != null && projectTemp.IsValidObject)
                    {
                        try
                        {
                            projectTemp.Close(false);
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
        /// Loads the family at completePath into a new scratch project to read its classification,
        /// and asks whether the active document can place its first type, whose name is returned in
        /// nombre. The scratch project is closed without saving, and errors are caught.
        /// </summary>
        private static ManageFamilyItem FamilySymbolHasInstances(UIApplication uiapp, string completePath, ManageFamilyItem manageFamilyItem, out string nombre)
        {
            Family family = null;
            nombre = string.Empty;
            // The scratch project uses imperial units and exists only for this check.
            Document projectTemp = uiapp.Application.NewProjectDocument(UnitSystem.Imperial);

            if (projectTemp != null && projectTemp.IsValidObject)
            {
                using (Transaction t = new Transaction(projectTemp, "Load Family"))
                {
                    try
                    {
                        App.OcultarMensajesRevit = true;
                        TransactionStatus transactionStatus = t.Start();
                        var failureHandler = new FailureHandler();
                        FailureHandlingOptions failOptions = t.GetFailureHandlingOptions();
                        failOptions.SetFailuresPreprocessor(failureHandler);
                        failOptions.SetClearAfterRollback(true);
                        t.SetFailureHandlingOptions(failOptions);
                        // The family is loaded into the scratch project, not into the user's
                        // document.
                        projectTemp.LoadFamily(completePath, out family);

                        Clasificacion clasificacion = new Clasificacion();

                        if (family != null)
                        {
                            // Classification is filled from the loaded family and attached to the
                            // item.
                            SaveInternalParameters(family, manageFamilyItem, clasificacion);
                            manageFamilyItem.Clasifica = clasificacion;
                        }
                       
                        FilteredElementCollector collector = new FilteredElementCollector(projectTemp).WherePasses(new FamilySymbolFilter(family.Id));
                        List<Element> symbolss = collector.ToList();
                        if (symbolss.Count > 0)
                        {
                            // The first type is activated before the placement check, so the check
                            // sees an active type.
                            FamilySymbol symbol = symbolss[0] as FamilySymbol;
                            if (symbol != null && symbol.IsValidObject)
                            {
                                if (!symbol.IsActive)
                                {
                                    symbol.Activate();
                                }
                                // CanPlaceElementType is asked of the user's active document, not
                                // of the scratch project.
                                manageFamilyItem.IsInsertable = uiapp.ActiveUIDocument.CanPlaceElementType(symbol);
                                nombre = symbol.Name;
                            }
                        }
                        t.Commit();

                    }
                    catch (Exception e)
                    {
                        //no hay que hacer nada
                    }
                    finally { App.OcultarMensajesRevit = false; }
                }

                projectTemp.Close(false);
            }
            return manageFamilyItem;
        }

        /// <summary>
        /// Fills clasificacion from family: the BuiltInCategory name of its category, and .RFA and
        /// FAMILY when the item's document name ends in .rfa. It also sets the placement type and
        /// lists every subcategory whose id is a BuiltInCategory value, with that name and the
        /// subcategory's display name.
        /// </summary>
        private static void SaveInternalParameters(Family family, Manage.Model.ManageFamilyItem manageFamilyItem, Clasificacion clasificacion)
        {

            // Enum.GetName turns the integer category id into a name such as OST_Doors, or null
            // when the id is not a built-in value.
            string val = Enum.GetName(typeof(BuiltInCategory), family.FamilyCategoryId.IntegerValue);
            if (!string.IsNullOrEmpty(val))
            {
                clasificacion.Revit_Category = val;
            }

            // The extension test ignores case, so Door.RFA and Door.rfa both qualify.
            if (!string.IsNullOrEmpty(manageFamilyItem.DocumentName) && Path.GetExtension(manageFamilyItem.DocumentName).ToString().ToUpper() == ".RFA")
            {
                clasificacion.File_Extension = ".RFA";
                clasificacion.Element_Type = "FAMILY";
            }

            if (!string.IsNullOrEmpty(family.FamilyPlacementType.ToString()))
            {
                clasificacion.Placement_Type = family.FamilyPlacementType.ToString();
            }
            clasificacion.SubCategoryFamily = new List<ManageSubCategoryFamily>();
            if(family.FamilyCategory.SubCategories != null)
            {
                CategoryNameMapIterator it = family.FamilyCategory.SubCategories.ForwardIterator();
                while (it.MoveNext())
                {
                    Category cat = it.Current as Category;
                    // Subcategories whose ids are not built-in values give null here and are
                    // skipped.
                    string param = Enum.GetName(typeof(BuiltInCategory), cat.Id.IntegerValue);
                    string value = cat.Name.ToString();
                    if (param != null && value != null && !string.IsNullOrEmpty(param) && !string.IsNullOrEmpty(value))
                    {
                        ManageSubCategoryFamily manageSubCategoryFamily = new ManageSubCategoryFamily();
                        manageSubCategoryFamily.Parameter = param;
                        manageSubCategoryFamily.Value = value;
                        clasificacion.SubCategoryFamily.Add(manageSubCategoryFamily);
                    }
                }
            }
            
        }

        /// <summary>
        /// System-family counterpart of SaveInternalParameters for an element: it sets the category
        /// name, .RVT and FAMILY SYSTEM, and lists built-in subcategories with the category name as
        /// their Type.
        /// </summary>
        private static void SaveInternalParametersRVT(Element family, List<ManageFamilyTypes> systemFamilies, Clasificacion clasificacion)
        {
            var val = family.Category.Name;
            if (!string.IsNullOrEmpty(val))
            {
                // The category's display name is only checked for emptiness; the stored value is
                // the BuiltInCategory name of its id.
                clasificacion.Revit_Category = Enum.GetName(typeof(BuiltInCategory), family.Category.Id.IntegerValue);
            }

            clasificacion.File_Extension = ".RVT";
            clasificacion.Element_Type = "FAMILY SYSTEM";
            clasificacion.SubCategoryFamily = new List<ManageSubCategoryFamily>();
            if(family.Category.SubCategories != null)
            {
                CategoryNameMapIterator it = family.Category.SubCategories.ForwardIterator();
                while (it.MoveNext())
                {
                    Category cat = it.Current as Category;
                    string param = Enum.GetName(typeof(BuiltInCategory), cat.Id.IntegerValue);
                    string value = cat.Name.ToString();
                    if (param != null && value != null && !string.IsNullOrEmpty(param) && !string.IsNullOrEmpty(value))
                    {
                        ManageSubCategoryFamily manageSubCategoryFamily = new ManageSubCategoryFamily();
                        // Each subcategory carries the parent category name, or an empty string
                        // when none was found.
                        if (clasificacion.Revit_Category != null)
                        {
                            manageSubCategoryFamily.Type = clasificacion.Revit_Category;
                        }
                        else
                        {
                            manageSubCategoryFamily.Type = string.Empty;
                        }
                        manageSubCategoryFamily.Parameter = param;
                        manageSubCategoryFamily.Value = value;
                        clasificacion.SubCategoryFamily.Add(manageSubCategoryFamily);
                    }

                }

               
            }
        }

        /// <summary>
        /// Exports a preview of documetProject and returns the path string built for it, or an
        /// empty string on error. It uses the first non-template 3D view, replaced by a new
        /// isometric view for .rfa files. It sets a fine detail level, a scale of at most 10 and a
        /// white background, then exports a PNG at 150 DPI fitted to the page. The changes are
        /// committed to documetProject, which callers close without saving.
        /// </summary>
        internal static string Get3DImage(string tempImageFile, Document documetProject)
        {
            using (Transaction t = new Transaction(documetProject, "Get Image"))
            {
                try
                {
                    App.OcultarMensajesRevit = true;
                    t.Start();
                    var failureHandler = new FailureHandler();
                    FailureHandlingOptions failOptions = t.GetFailureHandlingOptions();
                    failOptions.SetFailuresPreprocessor(failureHandler);
                    failOptions.SetClearAfterRollback(true);
                    t.SetFailureHandlingOptions(failOptions);

                    View3D view3d = null;
                    FilteredElementCollector collector = new FilteredElementCollector(documetProject);
                    // A document without a non-template 3D view exports nothing and returns
                    // tempImageFile unchanged.
                    IEnumerable<View3D> views = collector.OfClass(typeof(View3D)).Cast<View3D>().Where(v => !v.IsTemplate);
                    if (views.Any()) view3d = views.First();
                    if (view3d != null)
                    {
                        // For families, a new isometric view is created from the first 3D view
                        // family type.
                        if (Path.GetExtension(documetProject.PathName).ToUpper() == ".RFA")
                        {
                            ViewFamilyType type = new FilteredElementCollector(documetProject).OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>().FirstOrDefault(x => x.ViewFamily == ViewFamily.ThreeDimensional);

                            view3d = View3D.CreateIsometric(documetProject, type.Id);
                        }

                        Parameter paramDetailLevel = view3d.get_Parameter(BuiltInParameter.VIEW_DETAIL_LEVEL);
                        if (paramDetailLevel != null)
                        {
                            paramDetailLevel.Set(6); // fine
                        }

                        // Keeps the scale value at 10 or below; for example, 50 becomes 10.
                        if (view3d.Scale > 10)
                        {
                            view3d.Scale = 10;
                        }

                        // White is used for all three gradient colours, so the background is
                        // plain.
                        Autodesk.Revit.DB.Color backgroundColor = new Autodesk.Revit.DB.Color((byte)255, (byte)255, (byte)255);
                        view3d.SetBackground(ViewDisplayBackground.CreateGradient(backgroundColor, backgroundColor, backgroundColor));
                       

                        ImageExportOptions image = new ImageExportOptions
                        {
                            FilePath = tempImageFile,
                            FitDirection = FitDirectionType.Horizontal,
                            HLRandWFViewsFileType = ImageFileType.PNG,
                            ImageResolution = ImageResolution.DPI_150,
                            ZoomType = ZoomFitType.FitToPage,
                            ShouldCreateWebSite = false
                        };
                        image.SetViewsAndSheets(new List<ElementId> { view3d.Id });
                        image.ExportRange = ExportRange.SetOfViews;
                        image.ZoomType = ZoomFitType.FitToPage;
                        var pase = view3d.Id;
                        // The returned path drops the last four characters of tempImageFile, its
                        // .png extension, and appends the name Revit gives the exported view plus
                        // .jpg. For example, C:\tmp\ab12.png becomes C:\tmp\ab12 followed by that
                        // name and .jpg.
                        if (ImageExportOptions.IsValidFileName(tempImageFile))
                        {
                            tempImageFile = tempImageFile.Remove(tempImageFile.Length - 4, 4) + ImageExportOptions.GetFileName(documetProject, pase) + ".jpg";
                            documetProject.ExportImage(image);
                        }
                    }
                    t.Commit();
                }
                catch (Exception ex)
                {
                    // An empty result makes GetProjectInfoGestorContenido fall back to Get2DImage.
                    tempImageFile = string.Empty;
                }
                finally { App.OcultarMensajesRevit = false; }
            }
            return tempImageFile;
        }

        /// <summary>
        /// Exports the first view of any kind in documetProject, with the same settings and naming
        /// as Get3DImage but without the scale and background changes. Returns an empty string when
        /// there is no valid view, or on error.
        /// </summary>
        internal static string Get2DImage(string tempImageFile, Document documetProject)
        {

            using (Transaction t = new Transaction(documetProject, "Get 2D Image"))
            {
                try
                {
                    App.OcultarMensajesRevit = true;
                    t.Start();
                    var failureHandler = new FailureHandler();
                    FailureHandlingOptions failOptions = t.GetFailureHandlingOptions();
                    failOptions.SetFailuresPreprocessor(failureHandler);
                    failOptions.SetClearAfterRollback(true);
                    t.SetFailureHandlingOptions(failOptions);

                    List<View> views = new FilteredElementCollector(documetProject).OfClass(typeof(View)).ToElements().Cast<View>().ToList();
                    // The first view in collector order is used, whatever its type.
                    if (views.Count > 0 && views[0] != null && views[0].IsValidObject)
                    {
                        View view = views[0];
                        IList<Autodesk.Revit.DB.ElementId> elementIds = new List<Autodesk.Revit.DB.ElementId>() { view.Id };
                        Parameter paramDetailLevel = view.get_Parameter(BuiltInParameter.VIEW_DETAIL_LEVEL);
                        if (paramDetailLevel != null)
                        {
                            paramDetailLevel.Set(6); // fine
                        }
                        ImageExportOptions image = new ImageExportOptions
                        {
                            FilePath = tempImageFile,
                            FitDirection = FitDirectionType.Horizontal,
                            HLRandWFViewsFileType = ImageFileType.PNG,
                            ImageResolution = ImageResolution.DPI_150,
                            ShouldCreateWebSite = false
                        };
                        image.SetViewsAndSheets(elementIds);
                        image.ExportRange = ExportRange.SetOfViews;
                        if (ImageExportOptions.IsValidFileName(tempImageFile))
                        {
                            tempImageFile = tempImageFile.Remove(tempImageFile.Length - 4, 4) + ImageExportOptions.GetFileName(documetProject, elementIds[0]) + ".jpg";
                            documetProject.ExportImage(image);
                        }
                    }
                    else
                    {
                        tempImageFile = string.Empty;
                    }
                 
                    t.Commit();
                }
                catch (Exception ex)
                {
                    tempImageFile = string.Empty;
                }
                finally { App.OcultarMensajesRevit = false; }
            }
            return tempImageFile;
        }

        /// <summary>
        /// Adds every type of familyDoc to types through InsertTypeInList and attaches a snapshot
        /// of all family parameters with their value for that type. An empty type name falls back
        /// to the owner family's name and then to nombre, and types whose name is still blank are
        /// skipped. tiposAgregados collects the unique ids seen.
        /// </summary>
        internal static List<ManageFamilyTypes> GetFamilyTypesInFamilyDocument(Document familyDoc, bool enBD, List<ManageFamilyTypes> types, string nombre, ref List<string> tiposAgregados)
        {
            Core.AppCore appCore = new Core.AppCore();
            // Default image for new entries, made from no data.
            BitmapImage bitmapImage = appCore.ByteArrayToBitmapImage2(null, string.Empty);
            if (familyDoc != null && familyDoc.IsValidObject && familyDoc.IsFamilyDocument)
            {
                FamilyManager familyManager = familyDoc.FamilyManager;

                FamilyTypeSet familyTypeSet = familyManager.Types;

                FamilyTypeSetIterator iterator = familyTypeSet.ForwardIterator();

                iterator.Reset();
                while (iterator.MoveNext())
                {
                    FamilyType familyType = iterator.Current as FamilyType;

                    // Obtiene el nombre del tipo de familia actual
                    string typeName = familyType.Name;

                    if (string.IsNullOrWhiteSpace(typeName))
                    {
                        typeName = familyDoc.OwnerFamily.Name;
                    }
                    // Ajuste cuando el typeName está vacío...
                    if (string.IsNullOrEmpty(typeName))
                    {
                        // Reached only when both the type name and the family name are empty;
                        // nombre is the type name from the scratch load.
                        typeName = nombre;
                    }

                    if (!string.IsNullOrWhiteSpace(typeName))
                    {
                        // All types of the family share the owner family's unique id.
                        types = InsertTypeInList(enBD, bitmapImage, types, typeName, familyDoc.OwnerFamily.UniqueId, ref tiposAgregados);
                        // The entry just inserted or updated, found by its original name; its
                        // parameter list is rebuilt on each visit.
                        ManageFamilyTypes mType = types.Find(x => x.TiposNameOriginal == typeName);

                        IList<FamilyParameter> parms = familyManager.GetParameters();
                        mType.parametros = new List<ParameterInType>();
                        foreach (FamilyParameter p in parms)
                        {
                            // The value is taken as display text first; when that is empty, the
                            // double, integer and string readings are tried in turn.
                            string val = familyType.AsValueString(p);
                            if (string.IsNullOrEmpty(val))
                            {
                                val = familyType.AsDouble(p).ToString() ?? "";
                            }
                            if (string.IsNullOrEmpty(val))
                            {
                                val = familyType.AsInteger(p).ToString() ?? "";
                            }
                            if (string.IsNullOrEmpty(val))
                            {
                                val = familyType.AsString(p) ?? "";
                            }

                            string idParameter = string.Empty;

                            // Shared parameters are identified by their GUID; the others keep an
                            // empty id.
                            if (p.IsShared && !string.IsNullOrEmpty(p.GUID.ToString()))
                            {
                                idParameter = p.GUID.ToString();
                            }
                            // Built-in parameters have ids that map to BuiltInParameter names;
                            // other ids give an empty name.
                            string internalNameParameter = Enum.GetName(typeof(BuiltInParameter), p.Id.IntegerValue);
                            if (string.IsNullOrEmpty(internalNameParameter))
                            {
                                internalNameParameter = string.Empty;
                            }
                            mType.parametros.Add(new ParameterInType
                            {
                                parameter_name = p.Definition.Name,
                                parameter_value = val,
                                ParameterGroup = p.Definition.GetGroupTypeId().ToString(),
                                ParameterType = p.Definition.GetDataType().ToString(),
                                UnitType = p.Definition.GetType().ToString(),
                                IsDeterminedByFormula = p.IsDeterminedByFormula,
                                IsInstance = p.IsInstance,
                                IsReadOnly = p.IsReadOnly,
                                IsReporting = p.IsReporting,
                                IsShared = p.IsShared,
                                StorageType = p.StorageType.ToString(),
                                UserModifiable = p.UserModifiable,
                                id_parameter = idParameter,
                                IdCategoryParameter = p.Id.IntegerValue.ToString() ?? "",
                                InternalNameParameter = internalNameParameter
                            });
                        }
                    }

                }
            }
            return types;
        }

        /// <summary>
        /// Lists the system-family types used by model elements in documetProject. For each
        /// distinct type that has instances outside the detail-components category, the type is
        /// kept when GetSystemFamilySuperComponent returns a group keyed by the first instance's
        /// category and name. Kept types are added through InsertTypeInList, and classification,
        /// texture names and parameters are then recorded. The same Clasificacion object is
        /// attached to the first list entry and returned in clasificacion.
        /// </summary>
        internal static List<ManageFamilyTypes> GetRVTElementType(out Clasificacion clasificacion, Document documetProject, bool enBD, List<ManageFamilyTypes> systemFamilies, ref List<string> tiposAgregados)
        {
            Core.AppCore appCore = new Core.AppCore();
            Clasificacion clasificacion1 = new Clasificacion();
            List<Autodesk.Revit.DB.ElementId> typelist = new List<ElementId>();
            List<Autodesk.Revit.DB.ElementId> Catlist = new List<ElementId>();
            // Categorías excluidas
            Catlist.AddRange(new ElementId[]
            {
                (ElementId)documetProject.Settings.Categories[BuiltInCategory.OST_DetailComponents].Id
            });

            BitmapImage bitmapImage = appCore.ByteArrayToBitmapImage2(null, string.Empty);
            // Elements that have a type, a model category and a class other than FamilyInstance.
            List<Element> cats = new FilteredElementCollector(documetProject).WhereElementIsNotElementType().ToElements().Where(e => e.GetTypeId() != null && e.GetTypeId().IntegerValue != (-1) && e.Category != null && e.Category.CategoryType == CategoryType.Model && e.GetType() != typeof(Autodesk.Revit.DB.FamilyInstance)).ToList();
            if (cats.Count > 0)
            {
                foreach (Element element in cats)
                {
                    Element elementType = documetProject.GetElement(element.GetTypeId());
                    if (elementType is ElementType)
                    {
                        ElementType type = elementType as ElementType;
                        // typelist stops a type from being processed twice when several elements
                        // share it.
                        if (!typelist.Contains(type.Id))
                        {
                            // Comprobamos si hay elementos de su tipo. Obtenemos el primero
                            if (type.Category == null || type.Category.CategoryType != CategoryType.Model) continue;

                            // All instances of this type in the document, collected again for each
                            // distinct type.
                            List<Element> items = new FilteredElementCollector(element.Document).WhereElementIsNotElementType().ToElements().Where(instance => instance.GetTypeId().IntegerValue.Equals(type.Id.IntegerValue)).ToList();
                            // Guardamos elementos de sistemas en el diccionario según su tipo
                            if (items.Count > 0 && element.Category != null && element.Category.CategoryType == CategoryType.Model && !Catlist.Contains(element.Category.Id))
                            {
                                // Groups the instances; only the group whose key is the category
                                // name, an underscore and the first instance's name is used, for
                                // example Walls_Generic 200.
                                Dictionary<string, List<Element>> sel = IxviRio.UpdateBIM.Core.Model.Repositories.cManageItems.GetSystemFamilySuperComponent(type, items);

                                foreach (var item in sel)
                                {
                                    if (item.Key == items[0].Category.Name + "_" + items[0].Name)
                                    {
                                        Element t = item.Value[0];
                                        if (t != null && t.IsValidObject)
                                        {
                                            // Model text elements and types are left out of the
                                            // list.
                                            if (element.GetType() != typeof(Autodesk.Revit.DB.ModelText) && element.GetType() != typeof(ModelTextType))
                                            {
                                                systemFamilies = InsertTypeInList(enBD, bitmapImage, systemFamilies, type.Name, type.UniqueId, ref tiposAgregados);
                                                SaveInternalParametersRVT(items[0], systemFamilies, clasificacion1);
                                                // Classification is written onto the first entry,
                                                // whichever type that entry belongs to.
                                                systemFamilies[0].clasifica = clasificacion1;


                                                // Texture names come from bitmaps linked to each
                                                // material of the element; errors on one material
                                                // are ignored.
                                                foreach (ElementId mid in element.GetMaterialIds(false))

                                                {
                                                    try
                                                    {
                                                        Material material = documetProject.GetElement(mid) as Material;
                                                        AppearanceAssetElement appearanceElem = documetProject.GetElement(material.AppearanceAssetId) as AppearanceAssetElement;
                                                        Autodesk.Revit.DB.Visual.Asset asset = appearanceElem.GetRenderingAsset();
                                                        for (int i = 0; i < asset.Size; i++)
                                                        {
                                                            Autodesk.Revit.DB.Visual.AssetProperty prop = asset.Get(i);
                                                            if (prop.NumberOfConnectedProperties < 1) continue;

                                                            // We expect to be able to find a bitmap here...
                                                            Autodesk.Revit.DB.Visual.Asset connectedAsset = prop.GetConnectedProperty(0) as Autodesk.Revit.DB.Visual.Asset;
                                                            if (connectedAsset.Name == "UnifiedBitmapSchema")
                                                            {

                                                                // This property holds the file path for the image...
                                                                Autodesk.Revit.DB.Visual.AssetPropertyString path = connectedAsset.FindByName(Autodesk.Revit.DB.Visual.UnifiedBitmap.UnifiedbitmapBitmap) as Autodesk.Revit.DB.Visual.AssetPropertyString;

                                                                if (!string.IsNullOrEmpty(path.Value))
                                                                {
                                                                    ManageFamilyTypes tipoImage = systemFamilies.Where(e => e.TiposNameOriginal == element.Name).FirstOrDefault();
                                                                    if (tipoImage != null)
                                                                    {
                                                                        // ImageName is overwritten only when it already has
                                                                        // a value.
                                                                        if (!String.IsNullOrEmpty(tipoImage.ImageName))
                                                                        {
                                                                            tipoImage.ImageName = Path.GetFileName(path.Value);
                                                                        }
                                                                    }


                                                                }
                                                            }
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {

                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                // Marks the type as processed, even when it had no instances.
                                typelist.Add(type.Id);
                            }
                            #region text
                            // Parameters are read for the entry whose original name equals the
                            // element's Name, on every visit of such an element.
                            if (type != null && type.Category != null && type.Category.CategoryType == CategoryType.Model)
                            {
                                ManageFamilyTypes tipoText = systemFamilies.Where(e => e.TiposNameOriginal == element.Name).FirstOrDefault();
                                if (tipoText != null)
                                {
                                    tipoText.parametros = new List<ParameterInType>();

                                    foreach (Parameter p in type.Parameters)
                                    {
                                        if (p.HasValue)
                                        {
                                            // Display text first, then the string, double and
                                            // integer readings in turn.
                                            string val = p.AsValueString();
                                            if (string.IsNullOrEmpty(val))
                                            {
                                                val = p.AsString() ?? "";
                                            }
                                            if (string.IsNullOrEmpty(val))
                                            {
                                                val = p.AsDouble().ToString() ?? "";
                                            }
                                            if (string.IsNullOrEmpty(val))
                                            {
                                                int valId;
                                                valId = p.AsInteger();
                                                val = valId.ToString() ?? "";
                                            }


                                            string idParameter = string.Empty;

                                            if (p.IsShared && !string.IsNullOrEmpty(p.GUID.ToString()))
                                            {
                                                idParameter = p.GUID.ToString();
                                            }


                                            tipoText.parametros.Add(new ParameterInType
                                            {
                                                parameter_name = p.Definition.Name,
                                                parameter_value = val,
                                                ParameterGroup = p.Definition.GetGroupTypeId().ToString(),
                                                ParameterType = p.Definition.GetDataType().ToString(),
                                                UnitType = p.Definition.GetType().ToString(),
                                                IsReadOnly = p.IsReadOnly,
                                                IsShared = p.IsShared,
                                                StorageType = p.StorageType.ToString(),
                                                UserModifiable = p.UserModifiable,
                                                id_parameter = idParameter,
                                                IdCategoryParameter = p.Id.IntegerValue.ToString() ?? ""
                                            });
                                        }

                                    }
                                }
                            }
                            #endregion
                        }
                    }
                }
            }
            // The classification object is attached to the first entry once more; the list must
            // hold at least one entry at this point.
            if (systemFamilies[0] != null)
            {
                systemFamilies[0].clasifica = clasificacion1;
            }
            clasificacion = clasificacion1;
            return systemFamilies;
        }

        /// <summary>
        /// Summarises the objects of documetProject for a group item: family instances first, then
        /// system elements, each counted per family name and type name. Items whose type carries a
        /// version string take the manufacturer, model and MD5 from it and must map to a catalogue
        /// type of that name; a missing one shows an error and returns null. Items without a
        /// version are counted with empty ids, and get a type id only when one is found.
        /// </summary>
        internal static List<FamilyItemGroupObject> GetRVTObjetosGrupo(Document documetProject, bool enBD)
        {
            List<FamilyItemGroupObject> returnValue = new List<FamilyItemGroupObject>();

            FilteredElementCollector collector = new FilteredElementCollector(documetProject).OfClass(typeof(FamilyInstance));

            using (IEnumerator<Element> iterator = collector.GetEnumerator())
            {
                while (iterator.MoveNext())
                {
                    Autodesk.Revit.DB.FamilyInstance item = (Autodesk.Revit.DB.FamilyInstance)iterator.Current;


                    Guid idManufacturer = Guid.Empty;
                    Guid idModel = Guid.Empty;
                    string myMd5 = string.Empty;
                    // Version string stored on the instance's type; empty when the type has none.
                    string md5 = ParametroCompartido.ObtenerValorComoString(item.Symbol, NombreParametroCompartido.IxviRioVersionFile.ToString());
                    if (!string.IsNullOrEmpty(md5))
                    {
                        // A value M_F_H gives manufacturer M, model F and MD5 H.
                        AppCore.GetVersionData(md5, out idManufacturer, out idModel, out myMd5);
                    }
                    if (idModel != Guid.Empty)
                    {
                        // Three instances of type 900 of family Door give one entry with Count 3.
                        FamilyItemGroupObject exist = returnValue.FirstOrDefault(x => x.FamilyItemName == item.Symbol.FamilyName && x.TypeName == item.Name);
                        if (exist == null)
                        {
                            exist = new FamilyItemGroupObject();
                            exist.FamilyItemName = item.Symbol.FamilyName;
                            exist.TypeName = item.Name;
                            exist.Count = 0;
                            exist.IdFamilyItemObject = idModel;
                            exist.IdManufacturerObject = idManufacturer;
                            exist.MD5 = myMd5;
                            Tipo tipo;
                            if (TiposController.GetTipeFromName(out tipo, item.Name, idModel))
                            {
                                exist.IdTypeObject = tipo.Id;
                            }
                            else
                            {
                                Mensajes.MostrarError("Una de las familias del grupo no existe en UpdateBIM");
                                return null;
                            }
                            returnValue.Add(exist);
                        }
                        // Counted for every instance, including the one that created the entry.
                        exist.Count += 1;
                    }
                    else
                    {
                        FamilyItemGroupObject exist = returnValue.FirstOrDefault(x => x.FamilyItemName == item.Symbol.FamilyName && x.TypeName == item.Name);
                        if (exist == null)
                        {
                            exist = new FamilyItemGroupObject();
                            exist.FamilyItemName = item.Symbol.FamilyName;
                            exist.TypeName = item.Name;
                            exist.Count = 0;
                            exist.IdFamilyItemObject = idModel;
                            exist.IdManufacturerObject = idManufacturer;
                            exist.MD5 = myMd5;
                            Tipo tipo;
                            if (TiposController.GetTipeFromName(out tipo, item.Name, idModel))
                            {
                                exist.IdTypeObject = tipo.Id;
                            }
                            returnValue.Add(exist);
                        }
                        exist.Count += 1;
                    }
                }
            }
            List<Element> sistemas = new List<Element>();
            // The system elements to count, as chosen by SelectionSystemElements.
            sistemas = Funciones.SelectionSystemElements(documetProject);
            #region recorrido sistema
            foreach (Element item in sistemas)
            {
                if (item != null && item.Category != null)
                {
                    Element recuperaType = documetProject.GetElement(item.GetTypeId());
                    ElementType elementType = recuperaType as ElementType;
                    Guid idManufacturer = Guid.Empty;
                    Guid idModel = Guid.Empty;
                    string myMd5 = string.Empty;
                    string md5 = ParametroCompartido.ObtenerValorComoString(elementType, NombreParametroCompartido.IxviRioVersionFile.ToString());
                    if (!string.IsNullOrEmpty(md5))
                    {
                        AppCore.GetVersionData(md5, out idManufacturer, out idModel, out myMd5);
                    }
                    if (idModel != Guid.Empty)
                    {
                        FamilyItemGroupObject exist = returnValue.FirstOrDefault(x => x.FamilyItemName == elementType.FamilyName && x.TypeName == elementType.Name);
                        if (exist == null)
                        {
                            exist = new FamilyItemGroupObject();
                            exist.FamilyItemName = elementType.FamilyName;
                            exist.TypeName = elementType.Name;
                            exist.Count = 0;
                            exist.IdFamilyItemObject = idModel;
                            exist.IdManufacturerObject = idManufacturer;
                            exist.MD5 = myMd5;
                            Tipo tipo;
                            if (TiposController.GetTipeFromName(out tipo, elementType.Name, idModel))
                            {
                                exist.IdTypeObject = tipo.Id;
                            }
                            else
                            {
                                Mensajes.MostrarError("Una de las familias del grupo no existe en UpdateBIM");
                                return null;
                            }
                            returnValue.Add(exist);
                        }
                        exist.Count += 1;
                    }
                    else
                    {
                        // Untracked system elements are counted only when their type has a
                        // category.
                        if (elementType.Category != null)
                        {
                            FamilyItemGroupObject exist = returnValue.FirstOrDefault(x => x.FamilyItemName == elementType.FamilyName && x.TypeName == elementType.Name);
                            if (exist == null)
                            {
                                if (elementType.Category != null)
                                {
                                    exist = new FamilyItemGroupObject();
                                    exist.FamilyItemName = elementType.FamilyName;
                                    exist.TypeName = elementType.Name;
                                    exist.Count = 0;
                                    exist.IdFamilyItemObject = idModel;
                                    exist.IdManufacturerObject = idManufacturer;

                                    exist.MD5 = myMd5;
                                    Tipo tipo;
                                    if (TiposController.GetTipeFromName(out tipo, elementType.Name, idModel))
                                    {
                                        exist.IdTypeObject = tipo.Id;
                                    }
                                    returnValue.Add(exist);
                                }
                            }
                            exist.Count += 1;
                        }      
                    }
                }
            }
            #endregion
            // Entries keep insertion order: family instances first, then system elements.
            return returnValue;
        }


        /// <summary>
        /// Adds every material of documetProject, sorted by name, through InsertTypeInList, and
        /// records texture file names from their appearance assets. Paths containing bump go to
        /// ImageBumpName and others to ImageName, provided the path has no invalid characters.
        /// </summary>
        internal static List<ManageFamilyTypes> GetRVTMaterial(Document documetProject, bool enBD, List<ManageFamilyTypes> material, ref List<string> tiposAgregados)
        {
            Core.AppCore appCore = new Core.AppCore();

            BitmapImage bitmapImage = appCore.ByteArrayToBitmapImage2(null, string.Empty);
            List<Element> materiales = new FilteredElementCollector(documetProject).OfClass(typeof(Material)).OrderBy(f => f.Name).ToList();
            if (materiales.Count > 0)
            {
                foreach (Element element in materiales)
                {
                    Material mat = (Material)element;
                    // Each material becomes its own entry, identified by its unique id.
                    material = InsertTypeInList(enBD, bitmapImage, material, element.Name, element.UniqueId, ref tiposAgregados);
                    // Materials without an appearance asset element get no image names.
                    AppearanceAssetElement appearanceElem = documetProject.GetElement(mat.AppearanceAssetId) as AppearanceAssetElement;

                    if (appearanceElem != null)
                    {
                        Autodesk.Revit.DB.Visual.Asset asset = appearanceElem.GetRenderingAsset();
                        for (int i = 0; i < asset.Size; i++)
                        {
                            Autodesk.Revit.DB.Visual.AssetProperty prop = asset.Get(i);
                            if (prop.NumberOfConnectedProperties < 1) continue;

                            // We expect to be able to find a bitmap here...
                            Autodesk.Revit.DB.Visual.Asset connectedAsset = prop.GetConnectedProperty(0) as Autodesk.Revit.DB.Visual.Asset;
                            if (connectedAsset.Name == "UnifiedBitmapSchema")
                            {

                                // This property holds the file path for the image...
                                Autodesk.Revit.DB.Visual.AssetPropertyString path = connectedAsset.FindByName(Autodesk.Revit.DB.Visual.UnifiedBitmap.UnifiedbitmapBitmap) as Autodesk.Revit.DB.Visual.AssetPropertyString;

                                // Only the file name of the bitmap path is stored; C:\tex\oak.png
                                // gives oak.png.
                                if (!string.IsNullOrEmpty(path.Value))
                                {
                                    var tipoImage = material.Where(e => e.TiposNameOriginal == element.Name).FirstOrDefault();
                                    char[] invlains = Path.GetInvalidPathChars();
                                    if (tipoImage != null)
                                    {
                                        // A later bitmap of the same kind overwrites an earlier
                                        // one, so the last match in asset order wins.
                                        if (path.Value.Contains("bump") && path.Value.IndexOfAny(invlains) < 0)
                                        {
                                            tipoImage.ImageBumpName = Path.GetFileName(path.Value);
                                        }
                                        else if (path.Value.IndexOfAny(invlains) < 0)
                                        {
                                            tipoImage.ImageName = Path.GetFileName(path.Value);
                                        }
                                    }
                                    else
                                    {
                                        tipoImage.ImageName = Path.GetFileName(path.Value);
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
        /// Adds or updates the entry for a type name in types. When entries already have name as
        /// their original name, each gets uniqueId; otherwise a new entry with name, uniqueId, enBD
        /// and imagen is appended. In both cases uniqueId is added once to tiposAgregados. With an
        /// entry A in the list, inserting A updates it and inserting B appends a new entry.
        /// </summary>
        internal static List<ManageFamilyTypes> InsertTypeInList(bool enBD, BitmapImage imagen, List<ManageFamilyTypes> types, string name, string uniqueId, ref List<string> tiposAgregados)
        {
            if (types.Count > 0 && types.Where(e => e.TiposNameOriginal == name).ToList().Count() > 0)
            {
                foreach (ManageFamilyTypes item in types)
                {
                    if (item.TiposNameOriginal == name)
                    {
                        item.TiposUniqueId = uniqueId;
                        if (!tiposAgregados.Contains(uniqueId))
                        {
                            tiposAgregados.Add(uniqueId);
                        }
                    }
                }
            }
            else if (types.Count == 0 || (types.Count > 0 && types.Where(e => e.TiposNameOriginal == name && e.TiposUniqueId == uniqueId).ToList().Count() == 0))
            {
                types.Add(new ManageFamilyTypes
                {
                    TiposName = name,
                    TiposNameOriginal = name,
                    TiposUniqueId = uniqueId,
                    enBD = enBD,
                    Image = imagen
                });
                if (!tiposAgregados.Contains(uniqueId))
                {
                    tiposAgregados.Add(uniqueId);
                }
            }
            return types;
        }

        /// <summary>
        /// For each entry whose original name is a key of valoresTipo, sets uniqueId on it; the
        /// first time uniqueId is recorded in tiposAgregados, an entry for that key is also
        /// appended.
        /// </summary>
        internal static List<ManageFamilyTypes> InsertTypeTxtInList(bool enBD, BitmapImage imagen, List<ManageFamilyTypes> types, Dictionary<string, string> valoresTipo, string uniqueId, ref List<string> tiposAgregados)
        {
            if (types.Count > 0)
            {
                foreach (var mType in types)
                {
                    string nombreTipo = mType.TiposNameOriginal;
                    foreach (var kvp in valoresTipo)
                    {
                        if (nombreTipo == kvp.Key)
                        {
                            mType.TiposUniqueId = uniqueId;
                            if (!tiposAgregados.Contains(uniqueId))
                            {
                                tiposAgregados.Add(uniqueId);
                                types.Add(new ManageFamilyTypes
                                {
                                    TiposName = kvp.Key,
                                    TiposNameOriginal = kvp.Key,
                                    TiposUniqueId = uniqueId,
                                    enBD = enBD,
                                    Image = imagen
                                });
                            }
                           
                        }
                    }
                }
            }
            return types;
        }


        #region Nuevo Cargar Tipo

        /// <summary>
        /// Catalogues a folder recursively. Each .rfa or .rvt file is analysed into the class
        /// manageFamilyClass when that class exists. Each subfolder becomes a child class, inserted
        /// in the database before it is processed the same way. frmProcess advances once per
        /// analysed file.
        /// </summary>
        internal static void AnalizarCarpeta(UIApplication uiapp, string projectPath, ManageFamilyItem manageFamilyItem, ManageFamilyClass manageFamilyClass, Core.FrmProcessDialog frmProcess)
        {
            // Only the files directly in projectPath; subfolders are handled below.
            string[] files = Directory.GetFiles(projectPath);
            if (files.Length > 0)
            {
                // Files at a level without a saved class are not analysed, but their subfolders
                // still are.
                if (manageFamilyClass != null && manageFamilyClass.Id != Guid.Empty)
                {
                    foreach (string item in files)
                    {
                        var fileNameSimple = Path.GetFileNameWithoutExtension(item);
                        var extensionFile = Path.GetExtension(item);
                        string path = Path.GetDirectoryName(item);
                        var flagSeguridad = false;
                        // A file name with exactly four characters after its first dot is flagged;
                        // Door.0003.rfa gives Door.0003 and sets the flag.
                        if (fileNameSimple.Contains('.'))
                        {
                            int posPunto = fileNameSimple.IndexOf('.');
                            if (fileNameSimple.Length - posPunto - 1 == 4)
                            {
                                flagSeguridad = true;
                            }
                        }
                        if (!flagSeguridad && extensionFile.ToUpper() == ".RFA" || extensionFile.ToUpper() == ".RVT")
                        {
                            // manageFamilyItem is passed along and replaced by each result, so
                            // each file starts from the previous file's item.
                            manageFamilyItem = AnalizarDocumento(uiapp, manageFamilyItem, manageFamilyClass, item, true);
                            frmProcess.Incrementar();
                        }
                    }
                }
            }
            string[] folders = Directory.GetDirectories(projectPath);
            if (folders.Length > 0)
            {
                foreach (string item in folders)
                {
                    // The class is named after the last path segment, so C:\lib\Doors gives Doors;
                    // at the root it is level 1 with no parent.
                    ManageFamilyClass newClase = new ManageFamilyClass
                    {
                        Name = item.Split('\\')[item.Split('\\').Length - 1],
                        IdManufacturer = manageFamilyItem.IdManufacturer,
                        IdNivel = 1,
                        IdSubNivel = Guid.Empty
                    };
                    // Below a saved class, the child level is the parent's plus one and the
                    // parent's id is recorded.
                    if (manageFamilyClass != null && manageFamilyClass.Id != Guid.Empty)
                    {
                        newClase.IdNivel = manageFamilyClass.IdNivel + 1;
                        newClase.IdSubNivel = manageFamilyClass.Id;
                    }
                    // The insert returns the new class id, which the recursion needs for the files
                    // inside.
                    Guid idClase = Manage.Model.Repositories.cManageFamilyClass.Insertar(newClase, true);
                    newClase.Id = idClase;
                    AnalizarCarpeta(uiapp, item, manageFamilyItem, newClase, frmProcess);
                }
            }
        }

        /// <summary>
        /// Catalogues one file. With cargaDirecta the item is reset to the file nombre, and an MD5
        /// of ARCHIVOPLANTILLA only refreshes the group objects. Otherwise the file's MD5 is looked
        /// up for the manufacturer. A known document loads the stored item and its types, refreshes
        /// them from the file when not direct, and on direct loads updates the store when no unique
        /// record exists. An unknown document is read with GetProjectInfoGestorContenido and, on
        /// direct loads, inserted or updated. Returns the resulting item.
        /// </summary>
        internal static ManageFamilyItem AnalizarDocumento(UIApplication uiapp, ManageFamilyItem manageFamilyItem, ManageFamilyClass manageFamilyClass, string nombre, bool cargaDirecta)
        {
            List<ManageFamilyItem> manageFamilyItems = new List<ManageFamilyItem>();
            List<ManageFamilyTypes> types = new List<ManageFamilyTypes>();
            if (cargaDirecta)
            {
                manageFamilyItem.DocumentRuta = nombre;
                manageFamilyItem.IdDocument = Guid.Empty;
                manageFamilyItem.Types = new List<ManageFamilyTypes>();
            }

            // This MD5 marker means only the group objects are read again from DocumentRuta.
            if(manageFamilyItem.MD5 == "ARCHIVOPLANTILLA")
            {
                manageFamilyItem = GetOnlyObjectGroupGestorContenido(manageFamilyItem.DocumentRuta, uiapp, manageFamilyItem);
            }
            else
            {
                string md5 = AppCore.CalculateMD5(manageFamilyItem.DocumentRuta);
                if (!string.IsNullOrEmpty(md5))
                {
                    string filesoloruta = manageFamilyItem.DocumentRuta;
                    bool isGrupo = manageFamilyItem.IsGroup;
                    // Guid.Empty means this manufacturer has no document with the same content.
                    Guid existeDocument = Manage.Model.Repositories.cManageFamilyItem.yaEsDocumento(manageFamilyItem.IdManufacturer, md5);
                    if (existeDocument != Guid.Empty)
                    {
                        // The stored item for that document replaces the one passed in.
                        Manage.Model.Repositories.cManageFamilyItem.Select(out manageFamilyItems, existeDocument, manageFamilyItem.IdManufacturer, true, false, new List<Guid>(), Guid.Empty, null);
                        if (manageFamilyItems.Count > 0)
                        {
                            manageFamilyItem = manageFamilyItems[0];
                            Manage.Model.Repositories.cManageFamilyItem.SelectTipos(out types, manageFamilyItem.IdItem, manageFamilyItem.IdManufacturer);
                            if (types.Count > 0)
                            {
                                // Images are fetched only when the item has types.
                                types = Manage.Model.Repositories.cManageFamilyItem.GetImagesTipos(types);
                            }
                            // Outside direct loads the types are refreshed from the file, or the
                            // group objects for groups.
                            if (!cargaDirecta)
                            {
                                if (!manageFamilyItem.IsGroup)
                                {
                                    types = GetOnlyTypesGestorContenido(filesoloruta, uiapp, manageFamilyItem, types);
                                }
                                else
                                {
                                    manageFamilyItem = GetOnlyObjectGroupGestorContenido(filesoloruta, uiapp, manageFamilyItem);
                                }

                            }
                            List<ManageFamilyTypes> types1 = new List<ManageFamilyTypes>(); // copia de los tipos para reordenarlos con la carga de los archivos de txt
                            // Classification is taken from the first type, since it is shared by
                            // all types.
                            if (types != null && types.Count > 0 && types[0].clasifica != null)
                            {
                                manageFamilyItem.Clasifica = types[0].clasifica; // como clasifica es superparametro y cambia para todos los tipos cogenos el primero solo....
                            }
                            // Types are sorted by their original name.
                            manageFamilyItem.Types = types.OrderBy(e => e.TiposNameOriginal).ToList();
                            // On direct loads the item is placed in the folder's class, and
                            // updated only when existeRegistroUnicoFamilyItem finds no record.
                            if (cargaDirecta)
                            {
                                manageFamilyItem.IdClase = manageFamilyClass.Id;
                                Guid existeRegistro = Manage.Model.Repositories.cManageFamilyItem.existeRegistroUnicoFamilyItem(manageFamilyItem, false);
                                if (existeRegistro == Guid.Empty)
                                {
                                    Manage.Model.Repositories.cManageFamilyItem.Update(manageFamilyItem, types, true, true, IxviRio.UpdateBIM.Auth.Wordpress.User.id);
                                }
                            }
                        }
                    }
                    else
                    {
                        manageFamilyItem.DocumentRuta = nombre;
                        if (manageFamilyClass != null)
                        {
                            manageFamilyItem.IdClase = manageFamilyClass.Id;
                        }

                        manageFamilyItem.MD5 = md5;
                        // Reads the types, images and classification from the file into the item.
                        manageFamilyItem = GetProjectInfoGestorContenido(nombre, uiapp, manageFamilyItem);
                        manageFamilyItem.DocumentName = Path.GetFileName(manageFamilyItem.DocumentRuta);
                        
                        manageFamilyItem.IsPublished = false;
                        manageFamilyItem.Obsoleto = false;

                        // Direct loads store the item only when at least one type was read.
                        if (cargaDirecta && manageFamilyItem.Types != null && manageFamilyItem.Types.Count > 0)
                        {
                            bool modificarTipo = Manage.Model.Repositories.cManageFamilyItem.existeNombreFamilyItem(manageFamilyItem, false);
                            Guid existeRegistro = Manage.Model.Repositories.cManageFamilyItem.existeRegistroUnicoFamilyItem(manageFamilyItem, false);
                            // With no item of this name and no unique record, the item is inserted
                            // with the file name as its name. When both exist, that record is
                            // updated, keeping its stored name if it has one. A name without a
                            // record is updated with the first flag true, and a record without a
                            // name leads to no write.
                            if (!modificarTipo && existeRegistro == Guid.Empty)
                            {
                                manageFamilyItem.ItemName = Path.GetFileNameWithoutExtension(manageFamilyItem.DocumentRuta);
                                Manage.Model.Repositories.cManageFamilyItem.Insertar(manageFamilyItem, manageFamilyItem.Types, IxviRio.UpdateBIM.Auth.Wordpress.User.id);
                            }
                            else if(modificarTipo && existeRegistro != Guid.Empty)
                            {
                                manageFamilyItem.IdItem = existeRegistro;
                                manageFamilyItem.ItemName = Manage.Model.Repositories.cManageFamilyItem.GetItemName(existeRegistro);
                                if (string.IsNullOrEmpty(manageFamilyItem.ItemName))
                                {
                                    manageFamilyItem.ItemName = Path.GetFileNameWithoutExtension(manageFamilyItem.DocumentRuta);
                                }
                                Manage.Model.Repositories.cManageFamilyItem.Update(manageFamilyItem, manageFamilyItem.Types, false, true, IxviRio.UpdateBIM.Auth.Wordpress.User.id);
                            }
                            else if (modificarTipo && existeRegistro == Guid.Empty)
                            {
                                Manage.Model.Repositories.cManageFamilyItem.Update(manageFamilyItem, manageFamilyItem.Types, true, true, IxviRio.UpdateBIM.Auth.Wordpress.User.id);
                            }
                            
                        }
                        
                    }

                }
            }
            return manageFamilyItem;
        }


        /// <summary>
        /// Reads the type catalogue txt beside path (same folder and name, .txt) and merges its
        /// types into types. Header fields containing ## name parameters by the text before the
        /// first #, and each must exist in types[0].parametros or an error is shown and null
        /// returned. Every later row is a type name followed by values in header order, which
        /// overwrite matching parameters cloned from types[0]. ExisteTxt is true only when at least
        /// one row was read.
        /// </summary>
        internal static List<ManageFamilyTypes> obtenerTiposTxt(string path, string uniqueId, bool enBD, List<ManageFamilyTypes> types, ref List<string> tiposAgregados, out bool ExisteTxt)
        {
            ExisteTxt = false;
            List<string> cabecera = new List<string>();
            List<ParameterInType> parameterInTypes = new List<ParameterInType> ();
            //inicializar lista de datos de talla y parametros de talla
            List<ParameterInTxt> parameterInTxts = new List<ParameterInTxt>();
            
            Core.AppCore appCore = new Core.AppCore();
            BitmapImage bitmapImage = appCore.ByteArrayToBitmapImage2(null, string.Empty);
            // Comprobar si existe fichero txt junto al documento
            if(File.Exists(Path.GetDirectoryName(path) + "\\" + Path.GetFileNameWithoutExtension(path) + ".txt"))
            {
                List<string[]> filesplit = new List<string[]>();
                // For C:\cache\Door.rfa the file read is C:\cache\Door.txt.
                using (TextFieldParser parser = new TextFieldParser(Path.GetDirectoryName(path) + "\\" + Path.GetFileNameWithoutExtension(path) + ".txt"))
                {
                    parser.TextFieldType = FieldType.Delimited;
                    // Comma-delimited fields; TextFieldParser also handles quoted fields.
                    parser.SetDelimiters(",");
                    while (!parser.EndOfData)
                    {

                        //Process row
                        try
                        {
                            string[] fields = parser.ReadFields();
                            filesplit.Add(fields);
                        }
                        catch (MalformedLineException ex)
                        {
                            // A malformed line is logged and skipped, so the row indices below
                            // count only the parsed lines.
                            Console.WriteLine("Error en la línea " + ex.Message);
                        }

                    }
                }
                // The first entry's parameter list is the reference that every header name is
                // checked against, so types must hold at least one entry.
                if(types != null &&  types[0].parametros != null)
                {
                    string nameInFile = string.Empty;
                    foreach (string dato in filesplit[0])
                    {
                        if (dato.Contains("##"))
                        {
                            // A field such as Width##abc gives the parameter name Width.
                            string[] trozos = dato.Split('#');
                            cabecera.Add(trozos[0]);
                            ParameterInType paramInType = types[0].parametros.Where(x => x.parameter_name == trozos[0]).FirstOrDefault();
                            if (paramInType != null)
                            {
                                parameterInTypes.Add(paramInType);
                            }
                            else
                            {
                                Mensajes.MostrarError(Conversion.Idioma("El parametro ", null) + trozos[0] + Conversion.Idioma(" no existe en la familia.\n\nPuede ser debido a que el fichero txt se ha generado con una versión de Revit\n en un idioma diferente del actual", null));
                                return null;
                            }
                        }
                        

                    }
                }

                Dictionary<string, string> dicionariovalores = new Dictionary<string, string>();
                // Row 0 is the header, so data rows start at 1.
                for (int i = 1; i < filesplit.Count; i++)
                {
                    List<string> trozos = new List<string>();
                    trozos = filesplit[i].ToList<string>();
                    string nombreTipo = string.Empty;
                    nombreTipo = trozos[0].ToString();

                    string nuevosvalores = string.Empty;
                    // Fields are paired with header names by position, assuming the first header
                    // field has no ##. With header names Width and Height, the row T1,600,2100
                    // gives Width|600|Height|2100.
                    for (int x = 1; x < trozos.Count; x++)
                    {
                        if (!string.IsNullOrEmpty(nuevosvalores))
                        {
                            nuevosvalores = nuevosvalores + "|" + cabecera[x - 1] + "|" + trozos[x].ToString();
                        }
                        else
                        {
                            nuevosvalores = cabecera[x - 1] + "|" + trozos[x].ToString();
                        }
                    }
                    // Empty type names are ignored, and a repeated name keeps its first row.
                    if (!string.IsNullOrEmpty(nombreTipo) && !dicionariovalores.ContainsKey(nombreTipo))
                    {
                        dicionariovalores.Add(nombreTipo, nuevosvalores);
                    }
                }

                if (dicionariovalores.Count > 0)
                {
                    //recupero la lista de nombres de los parámetros presentes en el txt
                    List<string> FamilyParamsInTxt = new List<string>();
                    foreach (ParameterInType param in parameterInTypes)
                    {
                        if(param != null)
                        {
                            FamilyParamsInTxt.Add(param.parameter_name);
                        }

                    }
                    // The first entry's parameters are the template copied for every txt type.
                    ManageFamilyTypes familyType = types.First();
                    foreach (var kvp in dicionariovalores)
                    {
                        // Creates the entry for the txt type, or sets uniqueId on the existing
                        // one.
                        types = FamilyInteractions.InsertTypeInList(enBD, bitmapImage, types, kvp.Key, uniqueId, ref tiposAgregados);

                        // Alternating names and values, such as Width, 600, Height, 2100.
                        string[] orderedValues = kvp.Value.ToString().Split('|');
                        List<ParameterInType> ordenedItems = new List<ParameterInType>();
                        foreach (ParameterInType param in familyType.parametros)
                        {
                            // Each parameter is cloned, so txt types do not share objects with the
                            // template.
                            ParameterInType item = (ParameterInType)param.Clone();
                            // Steps through the name and value pairs two items at a time; the
                            // first pair whose name matches sets the value.
                            for (int i = 0; i < orderedValues.Length; i++)
                            {
                                var prueba = orderedValues[i].ToString();
                                var valloas = orderedValues[i + 1].ToString();
                                i++;
                                if (prueba == param.parameter_name)
                                {
                                    item.parameter_value = valloas;
                                    item.Usetxt = true;
                                    break;
                                }
                            }
                            ordenedItems.Add(item);
                        }

                        // The parsed values are attached to the entry with this type name,
                        // whether InsertTypeInList appended it or it already existed.
                        types.Find(x => x.TiposNameOriginal == kvp.Key).parametros = ordenedItems;
                    }
                    ExisteTxt = true;

                }

            }
            return types;
        }



        private static string EliminaDuplicados(string cadena)
        {
            string resultado = string.Empty;
            string anterior = string.Empty;

            string primerCaracter = cadena.Substring(0, 1);
            string cadenaSinPrimerCaracter = cadena.Substring(1);

            int longitud = cadenaSinPrimerCaracter.Length;
            anterior = primerCaracter;

            for (int i = 1; i < longitud; i++)
            {

                if (cadenaSinPrimerCaracter.Substring(0, 1) == primerCaracter && primerCaracter == "\"") /*devorando doble caracter*/
                {
                    cadenaSinPrimerCaracter = cadenaSinPrimerCaracter.Substring(1);
                }
                else
                {
                    anterior = anterior + cadenaSinPrimerCaracter.Substring(0, 1);
                    primerCaracter = cadenaSinPrimerCaracter.Substring(0, 1);
                    cadenaSinPrimerCaracter = cadenaSinPrimerCaracter.Substring(1);
                }

            }
            return anterior;
        }

        #endregion

        /// <summary>
        /// Tells whether a material's image differs from the catalogue's. It reads the material's
        /// version string when none is given and hashes the image file on disk, using an empty hash
        /// when the file is missing. It compares that with the MD5 the store holds for the
        /// version's model and the material's name. Returns true when the two differ, including a
        /// missing file against a stored hash; any exception gives false.
        /// </summary>
        internal static bool materialNecesitaActualizacion(Document doc, Material material, string AplVerFileMaterial = "")
        {
            bool result = false;
            try
            {
                if (string.IsNullOrEmpty(AplVerFileMaterial))
                {
                    AplVerFileMaterial = Funciones.GetAplVerFileMaterial(doc, material.Id);
                }
                
                if (!string.IsNullOrEmpty(AplVerFileMaterial))
                {
                    string filepath = Funciones.GetMaterialImagePath(doc, material.Name);
                    var md5ImagePath = "";
                    if (File.Exists(filepath))
                    {
                        md5ImagePath = AppCore.CalculateMD5(filepath);
                    }
                    // The model id is the second '_' part of the version, F in M_F_H.
                    string[] idsVerFile = AplVerFileMaterial.Split('_');
                    Guid idmodel = Guid.Empty;
                    if (Guid.TryParse(idsVerFile[1], out idmodel))
                    {
                        var md5ImageFromBD = Manage.Model.Repositories.cManageFamilyItem.GetMD5ImageMaterial(idmodel, material.Name);
                        if (!md5ImageFromBD.Equals(md5ImagePath))
                        {
                            result = true;
                        }
                    }
                }

            }
            catch (Exception e)
            {

            }
            return result;
        }

        /// <summary>
        /// Writes the catalogue image of the material, found by the version's model id and the
        /// material's name, to the path from Funciones.GetMaterialImagePath, replacing any file
        /// there. Returns true only when non-empty image data was written; any exception gives
        /// false.
        /// </summary>
        internal static bool actualizarImagenMaterial(Document doc, Material material, string AplVerFileMaterial = "")
        {
            bool result = false;
            try
            {
                if (string.IsNullOrEmpty(AplVerFileMaterial))
                {
                    AplVerFileMaterial = Funciones.GetAplVerFileMaterial(doc, material.Id);
                }

                if (!string.IsNullOrEmpty(AplVerFileMaterial))
                {
                    string filepath = Funciones.GetMaterialImagePath(doc, material.Name);
                    //Guardo la imagen en disco
                    string[] idsVerFile = AplVerFileMaterial.Split('_');
                    Guid idmodel = Guid.Empty;
                    if (Guid.TryParse(idsVerFile[1], out idmodel))
                    {
                        byte[] data = Manage.Model.Repositories.cManageFamilyItem.GetImageMaterial(idmodel, material.Name);
                        if (data != null && data.Length != 0)
                        {
                            System.IO.File.WriteAllBytes(filepath, data);
                            result = true;
                        }
                    }
                }

            }
            catch (Exception e)
            {

            }
            return result;
        }
    }
}

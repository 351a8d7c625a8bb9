/*
 * Reads and writes Revit family records in a SQL database and, while uploading, opens family files
 * in Revit to stamp them before storing them. The read methods build SQL from the constant SELECT
 * strings plus appended joins and filters. They map each row through NuevoFamilyItem or
 * NuevoFamilyItemTypes and, where one document name has rows for several Revit versions, keep the
 * version that best fits the running Revit. Insertar and Update drive the write path: duplicate
 * checks, the FamilyItem row, InsertDocument (which opens the file, writes a version parameter and
 * saves a temp copy), the document and version links, types, images, parameters and
 * classification. Most helpers catch their own exceptions and report failure as false, Guid.Empty
 * or an empty result, so callers go by return values rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media.Imaging;
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Core.Model;
using IxviRio.UpdateBIM.Core.Model.DocumentVersions;
using IxviRio.UpdateBIM.Core.Model.Repositories;
using IxviRio.UpdateBIM.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;

namespace IxviRio.UpdateBIM.Manage.Model.Repositories
{
    /// <summary>
    /// All members are static and the class keeps no state of its own. The ManageFamilyItem passed
    /// in is the shared working object: many helpers write back into it (DocumentName, IdItem,
    /// ItemName, IdImage, IdImageRevit, DocumentRutaAlternativa, VersionRevit), and later steps
    /// read those values, so the order of calls in Insertar and Update matters.
    /// </summary>
    public class cManageFamilyItem
    {
        /// <summary>
        /// Untranslated item query with no WHERE clause; callers append joins and then a WHERE. Two
        /// aliased FamilyItem_Image joins split an item's images: PorDefecto 'True' rows lead
        /// through Image and DocumentData b to IdImageRevit, and 'False' rows lead through
        /// imagenNoRevitdata and c to IdImage. The CASE expressions return an id only when the
        /// matching join found a row, so a missing link gives NULL. FechaAlta prefers
        /// Document.FechaModificacion and falls back to the version row's FechaAlta. The Users
        /// joins exist so callers can filter on Users.Id.
        /// </summary>
        public const string _SELECT = "SELECT distinct FamilyItem.Id AS IdItem, FamilyClass.Id AS IdClase, FamilyItem.IdManufacturer AS IdManufacturer, Document.Id AS IdDocument, " +
                                      " a.Id AS IdData, CASE WHEN COALESCE(imagenNoRevit.PorDefecto, 'True') = 'False' THEN c.Id ELSE NULL END AS IdImage, CASE WHEN COALESCE(FamilyItem_Image.PorDefecto, 'True') = 'True' THEN b.Id ELSE NULL END AS IdImageRevit, " +
                                      " FamilyItem.Name AS ItemName, Document.Name AS DocumentName, Document.MD5, FamilyItem_Document_Version.VersionRevit, Obsoleto, IsPublished, IsMaterial, IsInsertable, FamilyItem_Image.PorDefecto, ISNULL(Document.FechaModificacion, FamilyItem_Document_Version.FechaAlta) AS FechaAlta, " +
                                      " FamilyItem.Description AS Description, FamilyItem.IsGroup, FamilyItem.Usetxt " +
                                      "FROM FamilyItem " +
                                      "INNER JOIN FamilyClass_FamilyItem ON FamilyItem.Id = FamilyClass_FamilyItem.IdFamilyItem " +
                                      "INNER JOIN FamilyClass ON FamilyClass_FamilyItem.IdFamilyClass = FamilyClass.Id " +
                                      "INNER JOIN FamilyItem_Document_Version ON FamilyItem.Id = FamilyItem_Document_Version.IdFamilyItem " +
                                      "INNER JOIN Document ON FamilyItem_Document_Version.IdDocument = Document.Id " +
                                      "INNER JOIN DocumentData a ON Document.IdData = a.Id " +
                                      "LEFT JOIN FamilyItem_Image ON FamilyItem.Id = FamilyItem_Image.IdFamilyItem AND FamilyItem_Image.PorDefecto = 'True' " +
                                      "LEFT JOIN FamilyItem_Image imagenNoRevit ON FamilyItem.Id = imagenNoRevit.IdFamilyItem AND imagenNoRevit.PorDefecto = 'False' " +
                                      "LEFT JOIN Image ON FamilyItem_Image.IdImage = Image.Id " +
                                      "LEFT JOIN DocumentData b ON Image.IdData = b.Id " +
                                      "LEFT JOIN Image imagenNoRevitdata ON imagenNoRevit.IdImage = imagenNoRevitdata.Id " +
                                      "LEFT JOIN DocumentData c ON imagenNoRevitdata.IdData = c.Id " +
                                      " left JOIN Users_FamilyItem ON FamilyItem.Id = Users_FamilyItem.IdFamilyItem " +
                                      "LEFT JOIN Users ON Users_FamilyItem.IdUser = Users.Id ";

        /// <summary>
        /// Same column list and joins as _SELECT, except that ItemName and Description come from
        /// the Translations_Content and Description_Content aliases with a fallback to the base
        /// columns. This string does not join those aliases itself, so a caller must append both
        /// LEFT JOINs before adding any WHERE, or the query names tables that are not in scope.
        /// </summary>
        public const string _SELECT_IDIOMA = "SELECT distinct FamilyItem.Id AS IdItem, FamilyClass.Id AS IdClase, FamilyItem.IdManufacturer AS IdManufacturer, Document.Id AS IdDocument, " +
                                             " a.Id AS IdData, CASE WHEN COALESCE(imagenNoRevit.PorDefecto, 'True') = 'False' THEN c.Id ELSE NULL END AS IdImage, CASE WHEN COALESCE(FamilyItem_Image.PorDefecto, 'True') = 'True' THEN b.Id ELSE NULL END AS IdImageRevit, " +
                                             "ISNULL(Translations_Content.Value, FamilyItem.Name) AS ItemName, Document.Name AS DocumentName, Document.MD5, FamilyItem_Document_Version.VersionRevit, Obsoleto, IsPublished, IsMaterial, IsInsertable, FamilyItem_Image.PorDefecto, ISNULL(Document.FechaModificacion, FamilyItem_Document_Version.FechaAlta) AS FechaAlta, " +
                                             "ISNULL(Description_Content.Value, FamilyItem.Description) AS Description, FamilyItem.IsGroup, FamilyItem.Usetxt " +
                                             "FROM FamilyItem " +
                                             "INNER JOIN FamilyClass_FamilyItem ON FamilyItem.Id = FamilyClass_FamilyItem.IdFamilyItem " +
                                             "INNER JOIN FamilyClass ON FamilyClass_FamilyItem.IdFamilyClass = FamilyClass.Id " +
                                             "INNER JOIN FamilyItem_Document_Version ON FamilyItem.Id = FamilyItem_Document_Version.IdFamilyItem " +
                                             "INNER JOIN Document ON FamilyItem_Document_Version.IdDocument = Document.Id " +
                                             "INNER JOIN DocumentData a ON Document.IdData = a.Id " +
                                             "LEFT JOIN FamilyItem_Image ON FamilyItem.Id = FamilyItem_Image.IdFamilyItem AND FamilyItem_Image.PorDefecto = 'True' " +
                                             "LEFT JOIN FamilyItem_Image imagenNoRevit ON FamilyItem.Id = imagenNoRevit.IdFamilyItem AND imagenNoRevit.PorDefecto = 'False' " +
                                             "LEFT JOIN Image ON FamilyItem_Image.IdImage = Image.Id " +
                                             "LEFT JOIN DocumentData b ON Image.IdData = b.Id " +
                                             "LEFT JOIN Image imagenNoRevitdata ON imagenNoRevit.IdImage = imagenNoRevitdata.Id " +
                                             "LEFT JOIN DocumentData c ON imagenNoRevitdata.IdData = c.Id " +
                                             " left JOIN Users_FamilyItem ON FamilyItem.Id = Users_FamilyItem.IdFamilyItem " +
                                             "LEFT JOIN Users ON Users_FamilyItem.IdUser = Users.Id ";

        /// <summary>
        /// Type query that reads Description from a Description_Content alias it does not join;
        /// SelectTipos appends that join. IsGroup and Usetxt are selected, but NuevoFamilyItemTypes
        /// does not read them.
        /// </summary>
        public const string _SELECT_TIPOS = "SELECT FamilyItem.Id AS IdItem, Tipos.Id AS IdTipos, Tipos.IdImageDocument AS IdImage, Tipos.Name AS TiposName, Tipos.UniqueId AS TiposUniqueId, OriginalName, ISNULL(Description_Content.Value, Tipos.Description) AS Description, IsGroup, Usetxt " +
                                            "FROM FamilyItem " +
                                            "INNER JOIN FamilyItem_Tipos ON FamilyItem.Id = FamilyItem_Tipos.IdFamilyItem " +
                                            "INNER JOIN Tipos ON FamilyItem_Tipos.IdTipos = Tipos.Id ";

        /// <summary>
        /// select a ManageFamilyItem by id
        /// </summary>
        /// <param name="item">the id to find</param>
        /// <param name="idFamilyItem">the id family item</param>
        /// <returns></returns>
        public static bool SelectById(out ManageFamilyItem item, Guid? idFamilyItem)
        {
            // The out item must be assigned on every path, so an empty ManageFamilyItem is
            // returned whenever nothing is found, the id is null or the query fails.
            var select = false;
            item = new ManageFamilyItem();

            if (!idFamilyItem.HasValue)
            {
                return select;
            }

            // This starting value is always replaced by one of the two branches below.
            var query = _SELECT_IDIOMA;

            // A Guid.Empty language means there is no translation to join, so the plain _SELECT is
            // used instead.
            var language = cLanguage.getIdioma(item.IdManufacturer);

            if (language != Guid.Empty)
            {
                // Appends the two translation joins that _SELECT_IDIOMA expects: one for the Name
                // field and one for the Description field, both filtered to the chosen language
                // id.
                query = _SELECT_IDIOMA + "LEFT JOIN Translations_Content ON Translations_Content.Origin_Table = 'FamilyItem' AND Translations_Content.Origin_Field = 'Name' AND Translations_Content.Origin_Id = FamilyItem.Id AND Translations_Content.Id_Language = '" + language + "' LEFT JOIN Translations_Content Description_Content ON Description_Content.Origin_Table = 'FamilyItem' AND Description_Content.Origin_Field = 'Description' AND Description_Content.Origin_Id = FamilyItem.Id AND Description_Content.Id_Language = '" + language + "' ";
            }
            else
            {
                query = _SELECT;
            }

            // Only version links with Estado = 1 count. Every active version row of every document
            // of the item yields one row, which is why the loop below has to pick between Revit
            // versions.
            query += " WHERE FamilyItem.Id = '" + idFamilyItem + "' AND FamilyItem_Document_Version.Estado = 1";
            try
            {
                using (var reader = AppCore.BdMelvilia.EjecutarConsulta(query))
                {
                    // The result is true whenever a reader came back, even with zero rows. In that
                    // case item stays the empty object created above.
                    if (reader != null)
                    {
                        var newItem = new ManageFamilyItem();
                        var itemsDict = new Dictionary<string, ManageFamilyItem>();
                        // Revit's version string is compared as an integer. A non-numeric value
                        // makes Convert.ToInt32 throw, which the catch below turns into an error
                        // message with select still false.
                        var currentVersion = Convert.ToInt32(App.Application.VersionNumber);
                        // itemsDict holds the row kept so far for each document name. item ends as
                        // the last row that the rules below accepted, so with several documents
                        // the last one read wins.
                        while (reader.Read())
                        {
                            newItem = NuevoFamilyItem(reader);
                            // Only .rfa and .rvt documents are considered, compared in lower case
                            // so ".RFA" also counts. Rows for .txt companion documents are
                            // skipped.
                            if (Path.GetExtension(newItem.DocumentName).ToLower() == ".rfa" || Path.GetExtension(newItem.DocumentName).ToLower() == ".rvt")
                            {
                                // A repeated document name with the same VersionRevit string does
                                // not enter this branch. It falls to the else branch, where the
                                // later row becomes item but the dictionary keeps the first.
                                if (itemsDict.ContainsKey(newItem.DocumentName) && itemsDict[newItem.DocumentName].VersionRevit != newItem.VersionRevit) //Hay 2 o mas versiones de revit 
                                {
                                    //Comprobar versiones y mostrar la que cumpla criterios
                                    var newItemVersion = Convert.ToInt32(newItem.VersionRevit);

                                    // Selection rules: an exact match with the running Revit
                                    // always wins. Otherwise an older version replaces the kept
                                    // one only if it is newer than the kept one or the kept one is
                                    // newer than the running Revit. A newer version
                                    // replaces the kept one only if it is older than the kept one.
                                    // Example: running 2023 with rows 2021, 2022 and 2025 keeps
                                    // 2022. Once 2023 is kept, neither branch can replace it.
                                    if (newItemVersion == currentVersion)
                                    {
                                        item = newItem;
                                        itemsDict[newItem.DocumentName] = item;//Increment new item --> keep just the item of the current revit version.
                                    }
                                    else if (newItemVersion < currentVersion && (newItemVersion > Convert.ToInt32(itemsDict[newItem.DocumentName].VersionRevit) || Convert.ToInt32(itemsDict[newItem.DocumentName].VersionRevit) > currentVersion))
                                    {
                                        item = newItem;
                                        itemsDict[newItem.DocumentName] = item;
                                    }
                                    else if (newItemVersion > currentVersion && newItemVersion < Convert.ToInt32(itemsDict[newItem.DocumentName].VersionRevit))
                                    {
                                        item = newItem;
                                        itemsDict[newItem.DocumentName] = item;
                                    }
                                }
                                else
                                {
                                    // The first row for a name registers it; a later row for the
                                    // same name and version leaves the dictionary entry unchanged.
                                    if (!itemsDict.ContainsKey(newItem.DocumentName))
                                    {
                                        itemsDict.Add(newItem.DocumentName, newItem);
                                    }

                                    item = newItem;
                                }
                            }
                        }

                        select = true;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, including an invalid cast in NuevoFamilyItem on an unexpected
                // NULL, ends the loop. The error is shown to the user and false is returned, with
                // item holding whatever was assigned before the failure.
                Mensajes.MostrarError(e);
            }

            return select;
        }

        /// <summary>
        /// Select all the FamilyItem
        /// </summary>
        /// <param name="lstSistemas"></param>
        /// <param name="guid">family class id</param>
        /// <param name="fabricante">manufacturer id</param>
        /// <param name="gestor">is the gestor component</param>
        /// <param name="familyClass">if we filter by manufacturer and a family class we will do a different query</param>
        /// <param name="favouriteFamilies">the user favourite families</param>
        /// <param name="idUser"></param>
        /// <param name="listTags"></param>
        /// <returns></returns>
        public static bool Select(out List<ManageFamilyItem> lstSistemas, Guid guid, Guid fabricante, bool gestor, bool familyClass, List<Guid> favouriteFamilies, Guid idUser, List<ManageTag> listTags = null)
        {
            // Fills lstSistemas with one entry per document name where versions compete, flags
            // favourites for the UI and returns true only when the query produced at least one
            // row.
            var select = false;
            lstSistemas = new List<ManageFamilyItem>();
            var query = _SELECT_IDIOMA;

            // The language is looked up from the manufacturer id, so with fabricante empty the
            // translation joins depend on what getIdioma returns for Guid.Empty.
            var language = cLanguage.getIdioma(fabricante);

            if (language != Guid.Empty)
            {
                query = _SELECT_IDIOMA + "LEFT JOIN Translations_Content ON Translations_Content.Origin_Table = 'FamilyItem' AND Translations_Content.Origin_Field = 'Name' AND Translations_Content.Origin_Id = FamilyItem.Id AND Translations_Content.Id_Language = '" + language + "' LEFT JOIN Translations_Content Description_Content ON Description_Content.Origin_Table = 'FamilyItem' AND Description_Content.Origin_Field = 'Description' AND Description_Content.Origin_Id = FamilyItem.Id AND Description_Content.Id_Language = '" + language + "' ";
            }
            else
            {
                query = _SELECT;
            }

            // Each tag adds its own INNER JOIN with a numbered alias, so an item must carry every
            // tag in the list to survive. Example: two tags create FT1 and FT2, and an item tagged
            // only with the first is dropped.
            if (listTags != null && listTags.Count > 0)
            {
                int i = 1;
                foreach (var tag in listTags)
                {
                    query += " INNER JOIN FamilyItem_Tags FT" + i + " ON FT" + i + ".IdFamilyItem = FamilyItem.Id AND FT" + i + ".IdTags = '" + tag.Id + "' ";
                    i++;
                }
            }

            // The Manufacturer join goes after the tag joins because all joins must come before
            // the WHERE that this line opens. A version link counts as active when FechaBaja is
            // NULL or an empty string.
            query += " LEFT JOIN Manufacturer ON FamilyItem.IdManufacturer = Manufacturer.Id WHERE(FamilyItem_Document_Version.FechaBaja IS NULL OR FamilyItem_Document_Version.FechaBaja = '') ";

            // guid has two meanings. With familyClass false it is an item id. With familyClass
            // true it is a class id, and it is then applied only inside the manufacturer branch
            // below.
            if (!guid.Equals(Guid.Empty) && !familyClass)
            {
                query += " AND FamilyItem.Id = '" + guid + "'";
            }

            if (fabricante != Guid.Empty)
            {
                // Filtering by manufacturer also limits documents to .rfa and .rvt names.
                query += " AND FamilyItem.IdManufacturer = '" + fabricante + "'  AND (Document.Name LIKE '%.rfa' OR Document.Name LIKE '%.rvt') ";
                if (!gestor)
                {
                    // Outside the manager view (gestor false), only items that are not obsolete
                    // and are published are listed.
                    query += " AND FamilyItem.Obsoleto = 'False' AND IsPublished = 'true'";
                }

                if (!guid.Equals(Guid.Empty) & familyClass)
                {
                    query += " AND FamilyClass.Id = '" + guid + "'";
                }
            }
            else if (fabricante == Guid.Empty && idUser != Guid.Empty)
            {
                // Favourites mode: with no manufacturer but a user id, the Users join keeps only
                // items linked to that user. When App._esAutorizado is false, the items must also
                // belong to a manufacturer with IsPublic = 1.
                if (App._esAutorizado)
                {
                    query += " AND Users.Id = '" + idUser + "'";
                }
                else
                {
                    query += " AND Users.Id = '" + idUser + "' AND Manufacturer.IsPublic = 1";
                }
            }

            query += "  AND FamilyItem_Document_Version.Estado = 1";
            try
            {
                var itemsDict = new Dictionary<string, ManageFamilyItem>();

                int currentVersion = Convert.ToInt32(App.Application.VersionNumber);

                // ItemName in ORDER BY is the SELECT alias, so with a language it sorts by the
                // translated name.
                using (var reader = AppCore.BdMelvilia.EjecutarConsulta(query + "  ORDER BY ItemName"))
                {
                    // Unlike SelectById, this also requires HasRows, so an empty result returns
                    // false.
                    if (reader != null && reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            var newItem = NuevoFamilyItem(reader);

                            #region add properties VisibilityFavourite and VisibilityNonFavouriate

                            // In favourites mode every row is shown as a favourite. Outside gestor
                            // mode, membership in favouriteFamilies decides. In gestor mode with a
                            // manufacturer, neither branch runs and both flags stay Collapsed as
                            // NuevoFamilyItem set them. favouriteFamilies must not be null when
                            // gestor is false; a null list throws here and ends in the catch.
                            if ((!gestor && favouriteFamilies.Contains(newItem.IdItem)) || (fabricante == Guid.Empty && idUser != Guid.Empty))
                            {
                                newItem.VisibilityFavourite = Visibility.Visible;
                                newItem.VisibilityNonFavourite = Visibility.Collapsed;
                            }
                            else if (!gestor && !favouriteFamilies.Contains(newItem.IdItem))
                            {
                                newItem.VisibilityFavourite = Visibility.Collapsed;
                                newItem.VisibilityNonFavourite = Visibility.Visible;
                            }

                            #endregion

                            // Same version-choice rules as in SelectById, but the list is updated
                            // too: the replaced entry is removed and the winner appended. Example:
                            // rows Silla.rfa 2022, then Mesa.rfa, then Silla.rfa 2023 while
                            // running 2023 leave the list as Mesa, Silla, so replaced entries no
                            // longer follow the ORDER BY.
                            if (itemsDict.ContainsKey(newItem.DocumentName) && itemsDict[newItem.DocumentName].VersionRevit != newItem.VersionRevit) //Hay 2 o mas versiones de revit 
                            {
                                //Comprobar versiones y mostrar la que cumpla criterios
                                var newItemVersion = Convert.ToInt32(newItem.VersionRevit);

                                if (newItemVersion == currentVersion)
                                {
                                    lstSistemas.Remove(itemsDict[newItem.DocumentName]);
                                    lstSistemas.Add(newItem);//Increment new item --> keep just the item of the current revit version.
                                    itemsDict[newItem.DocumentName] = newItem;
                                }
                                else if (newItemVersion < currentVersion && (newItemVersion > Convert.ToInt32(itemsDict[newItem.DocumentName].VersionRevit) || Convert.ToInt32(itemsDict[newItem.DocumentName].VersionRevit) > currentVersion))
                                {
                                    lstSistemas.Remove(itemsDict[newItem.DocumentName]);
                                    lstSistemas.Add(newItem);
                                    itemsDict[newItem.DocumentName] = newItem;
                                }
                                else if (newItemVersion > currentVersion && newItemVersion < Convert.ToInt32(itemsDict[newItem.DocumentName].VersionRevit))
                                {
                                    lstSistemas.Remove(itemsDict[newItem.DocumentName]);
                                    lstSistemas.Add(newItem);
                                    itemsDict[newItem.DocumentName] = newItem;
                                }
                            }
                            else
                            {
                                // A row whose name and version match an entry already kept is
                                // still appended. For example, the same item under two classes,
                                // which DISTINCT keeps apart through IdClase, appears twice.
                                if (!itemsDict.ContainsKey(newItem.DocumentName))
                                {
                                    itemsDict.Add(newItem.DocumentName, newItem);
                                }

                                lstSistemas.Add(newItem);
                            }
                        }

                        select = true;
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are shown to the user. Rows read before the failure stay in lstSistemas
                // while the method returns false.
                Mensajes.MostrarError(e);
            }

            return select;
        }

        /// <summary>
        /// Get Tipo by family name
        /// </summary>
        /// <param name="idManufacturer">id manufacturer</param>
        /// <param name="nombreFamilia">nombreFamilia</param>
        /// <param name="nombreTipo">tipo name</param>
        /// <returns></returns>
        public static ManageFamilyTypes GetTypeByFamilyName(Guid idManufacturer, string nombreFamilia, string nombreTipo)
        {
            ManageFamilyTypes tipos = new ManageFamilyTypes();
            // Finds one type by type name, manufacturer and family document name. The document
            // comes through FamilyItem_Document (the item's current document), so nombreFamilia
            // must equal the stored Document.Name, extension included. The type description is
            // translated through a Tipos-level Description_Content join.
            var querry = "SELECT FamilyItem.Id AS IdItem, Tipos.Id AS IdTipos, Tipos.IdImageDocument AS IdImage, Tipos.Name AS TiposName, Tipos.UniqueId AS TiposUniqueId, OriginalName, ISNULL(Description_Content.Value, Tipos.Description) AS Description, IsGroup, Usetxt " +
                         "FROM FamilyItem " +
                         "INNER JOIN FamilyItem_Tipos ON FamilyItem.Id = FamilyItem_Tipos.IdFamilyItem " +
                         "INNER JOIN Tipos ON FamilyItem_Tipos.IdTipos = Tipos.Id " +
                         " LEFT JOIN Translations_Content Description_Content ON Description_Content.Origin_Table = 'Tipos' AND Description_Content.Origin_Field = 'Description' AND Description_Content.Origin_Id = Tipos.Id AND Description_Content.Id_Language = '" + cLanguage.getIdioma(idManufacturer) + "'   " +
                         "INNER JOIN FamilyItem_Document fid ON FamilyItem.Id = fid.IdFamilyItem  " +
                         "INNER JOIN Document d ON fid.IdDocument = d.Id";
            querry += " WHERE tipos.Name = @Name AND IdManufacturer = @IdManufacturer AND d.Name = @FamilyName";
            var parameters = new Dictionary<string, object>
            {
                { "@Name", nombreTipo },
                { "@IdManufacturer", idManufacturer },
                { "@FamilyName", nombreFamilia }
            };

            try
            {
                using (var reader = AppCore.BdMelvilia.EjecutarConsulta(querry, parameters))
                {
                    if (reader != null)
                    {
                        // When several rows match, the last one read wins. With no match, the
                        // empty ManageFamilyTypes created above is returned, not null.
                        while (reader.Read())
                        {
                            tipos = NuevoFamilyItemTypes(reader);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Mensajes.MostrarError(e);
            }

            return tipos;
        }

        /// <summary>
        /// Get the all images for a manageFamilyItem
        /// </summary>
        /// <param name="item">the manage family item</param>
        private static void GetImages(ManageFamilyItem item)
        {
            // Reads every image link of the item and sorts it by flag: PorDefecto true goes to
            // IdImageRevit, and false or NULL goes to IdImage. With several links of one kind, the
            // last row read wins.
            string query = "SELECT IdImage, PorDefecto FROM FamilyItem_Image WHERE idFamilyItem = '" + item.IdItem + "'";
            try
            {
                using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(query)) // Se ha comprobado que se libera
                {
                    if (reader != null)
                    {
                        while (reader.Read())
                        {
                            if ((bool?)Conversion.DbNullToNull(reader["PorDefecto"]) == true)
                            {
                                // A NULL IdImage makes this cast throw; the catch below only shows
                                // the error, so links read earlier stay assigned.
                                item.IdImageRevit = (Guid?)reader["IdImage"];
                            }
                            else
                            {
                                item.IdImage = (Guid?)reader["IdImage"];
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Mensajes.MostrarError(e);
            }
        }

        /// <summary>
        /// Open and read the all properties in a SqlDataReader and set the properties in the object
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        private static ManageFamilyItem NuevoFamilyItem(SqlDataReader reader)
        {
            // The direct casts for the ids, names, MD5, VersionRevit, flags and FechaAlta throw
            // InvalidCastException on a NULL column, so they depend on the query's inner joins and
            // its ISNULL for FechaAlta. The nullable image ids and PorDefecto go through
            // DbNullToNull instead.
            return new ManageFamilyItem
            {
                IdItem = (Guid)reader["IdItem"],
                IdClase = (Guid)reader["IdClase"],
                IdManufacturer = (Guid)reader["IdManufacturer"],
                IdDocument = (Guid)reader["IdDocument"],
                IdData = (Guid)reader["IdData"],
                IdImage = (Guid?)Conversion.DbNullToNull(reader["IdImage"]),
                IdImageRevit = (Guid?)Conversion.DbNullToNull(reader["IdImageRevit"]),
                ItemName = (string)reader["ItemName"],
                DocumentName = (string)reader["DocumentName"],
                ItemNameNormalized = RemoveDiacritics((string)reader["ItemName"]) + " " + Path.GetFileNameWithoutExtension(RemoveDiacritics((string)reader["DocumentName"])),
                DocumentNameNormalized = RemoveDiacritics((string)reader["DocumentName"]),
                MD5 = (string)reader["MD5"],
                VersionRevit = (string)reader["VersionRevit"],
                Obsoleto = (bool)reader["Obsoleto"],
                IsPublished = (bool)reader["IsPublished"],
                IsMaterial = (bool)reader["IsMaterial"],
                IsInsertable = (bool)reader["IsInsertable"],
                PorDefecto = (bool?)Conversion.DbNullToNull(reader["PorDefecto"]),
                Image = new BitmapImage(),
                Types = new List<ManageFamilyTypes>(),
                Materials = new List<ManageFamilyTypes>(),
                InsertedElements = new List<Element>(),
                IsRVT = false,
                IsObsoleto = false,
                VisibilityFavourite = Visibility.Collapsed,
                VisibilityNonFavourite = Visibility.Collapsed,
                Fecha = (DateTime?)reader["FechaAlta"],
                Description = reader["Description"]?.ToString() ?? "",
                IsGroup = bool.TryParse(reader["IsGroup"]?.ToString() ?? "", out bool isgroup) ? (bool)reader["IsGroup"] : false,
                Usetxt = bool.TryParse(reader["Usetxt"]?.ToString() ?? "", out bool usetxt) ? (bool)reader["Usetxt"] : false,
            };
        }

        /// <summary>
        /// When search for a item the text will be normalized to improve the search
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string RemoveDiacritics(string text)
        {
            // Canonical decomposition (FormD) splits an accented letter into its base letter plus
            // combining marks, for example "é" into "e" and U+0301. Dropping the NonSpacingMark
            // characters and recomposing with FormC then gives "Cañón" as "Canon". Letters with no
            // decomposition, such as "ø", are kept. A null text throws NullReferenceException.
            string normalizedString = text.Normalize(NormalizationForm.FormD);
            StringBuilder stringBuilder = new StringBuilder();

            foreach (char c in normalizedString)
            {
                if (System.Globalization.CharUnicodeInfo.GetUnicodeCategory(c) != System.Globalization.UnicodeCategory.NonSpacingMark)
                {
                    stringBuilder.Append(c);
                }
            }

            return stringBuilder.ToString().Normalize(NormalizationForm.FormC);
        }

        /// <summary>
        /// Select all the family types
        /// </summary>
        /// <param name="lstSistemas">List where the values are created</param>
        /// <param name="guid">The guid of the family</param>
        /// <param name="idManufacturer">the manufacturer id</param>
        /// <returns></returns>
        public static bool SelectTipos(out List<ManageFamilyTypes> lstSistemas, Guid guid, Guid idManufacturer)
        {
            bool select = false;
            lstSistemas = new List<ManageFamilyTypes>();

            // Without a manufacturer the method returns false with an empty list and runs no
            // query.
            if (idManufacturer.Equals(Guid.Empty))
            {
                return select;
            }

            // Supplies the Description_Content join that _SELECT_TIPOS reads, for the
            // manufacturer's language.
            var query = _SELECT_TIPOS + " LEFT JOIN Translations_Content Description_Content ON Description_Content.Origin_Table = 'Tipos' AND Description_Content.Origin_Field = 'Description' AND Description_Content.Origin_Id = Tipos.Id AND Description_Content.Id_Language = '" + cLanguage.getIdioma(idManufacturer) + "' ";

            // An empty guid adds no WHERE, so every type linked to any item is returned.
            if (!guid.Equals(Guid.Empty))
            {
                query += " WHERE FamilyItem.Id = '" + guid + "'";
            }

            try
            {
                using (var reader = AppCore.BdMelvilia.EjecutarConsulta(query + "  ORDER BY Tipos.Name"))
                {
                    if (reader != null)
                    {
                        while (reader.Read())
                        {
                            lstSistemas.Add(NuevoFamilyItemTypes(reader));
                        }

                        // True whenever a reader came back, even with no rows.
                        select = true;
                    }
                }
            }
            catch (Exception e)
            {
                Mensajes.MostrarError(e);
            }

            return select;
        }

        /// <summary>
        /// Open and read the all properties in a SqlDataReader and set the properties in the object
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        private static ManageFamilyTypes NuevoFamilyItemTypes(SqlDataReader reader)
        {
            // enBD = true marks a type as loaded from the database; insertTipos only writes back
            // types whose flag is true. ImagePath starts empty, so a reloaded type keeps its
            // stored IdImage unless a new path is set.
            return new ManageFamilyTypes
            {
                IdItem = (Guid)reader["IdItem"],
                IdTipos = (Guid)reader["IdTipos"],
                IdImage = (Guid?)Conversion.DbNullToNull(reader["IdImage"]),
                TiposName = (string)reader["TiposName"],
                TiposUniqueId = (string)reader["TiposUniqueId"],
                ImagePath = string.Empty,
                enBD = true,
                TiposNameOriginal = (string)reader["OriginalName"],
                Image = new BitmapImage(),
                Description = reader["Description"]?.ToString() ?? "",
            };
        }

        /// <summary>
        /// see if already exist in the database a ManageFamilyItem
        /// </summary>
        /// <param name="manageFamilyItem"></param>
        /// <param name="modificar"></param>
        /// <returns></returns>
        public static Guid existeRegistroUnicoFamilyItem(ManageFamilyItem manageFamilyItem, bool modificar)
        {
            // Returns the id of an item other than the caller's that has the same document name,
            // manufacturer and class, or Guid.Empty when there is none. The document is matched
            // through FamilyItem_Document, the current-document link, not through the version
            // table.
            Guid idFamilyItem = Guid.Empty;
            string nombre = "SELECT FamilyItem.Id FROM FamilyItem " +
                            "INNER JOIN FamilyClass_FamilyItem ON FamilyItem.Id = FamilyClass_FamilyItem.IdFamilyItem " +
                            "INNER JOIN FamilyClass ON FamilyClass_FamilyItem.IdFamilyClass = FamilyClass.Id " +
                            "INNER JOIN FamilyItem_Document ON FamilyItem_Document.IdFamilyItem = FamilyItem.Id " +
                            "INNER JOIN Document ON FamilyItem_Document.IdDocument = Document.Id " +
                            " WHERE Document.Name = @ItemName AND FamilyItem.IdManufacturer = @IdManufacturer AND FamilyClass.Id = @IdFamilyClass";

            // When the caller gave no DocumentName, it is filled in from the file name of
            // DocumentRuta; this writes into the caller's object.
            if (string.IsNullOrEmpty(manageFamilyItem.DocumentName))
            {
                manageFamilyItem.DocumentName = Path.GetFileName(manageFamilyItem.DocumentRuta);
            }

            var parameters = new Dictionary<string, object>
            {
                { "@ItemName", manageFamilyItem.DocumentName },
                { "@IdManufacturer", manageFamilyItem.IdManufacturer },
                { "@IdFamilyClass", manageFamilyItem.IdClase }
            };

            if (modificar)
            {
                // When editing, the item itself is excluded so that it does not count as its own
                // duplicate.
                nombre += " AND FamilyItem.Id != @IdItem";
                parameters.Add("@IdItem", manageFamilyItem.IdItem);
            }

            try
            {
                using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(nombre, parameters))
                {
                    if (reader != null && reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            // With several matches, the last one read is returned.
                            idFamilyItem = (Guid)reader["Id"];
                        }

                        reader.Close();
                    }
                }
            }
            catch (Exception)
            {
                // A failed query returns Guid.Empty, which callers read as "no duplicate".
                return Guid.Empty;
            }

            return idFamilyItem;
        }

        /// <summary>
        /// see if a family already exist
        /// </summary>
        /// <param name="manageFamilyItem"></param>
        /// <param name="modificar"></param>
        /// <returns></returns>
        public static bool existeNombreFamilyItem(ManageFamilyItem manageFamilyItem, bool modificar)
        {
            bool existeFamily = false;
            // Same name and manufacturer match as existeRegistroUnicoFamilyItem but without the
            // class condition, so it finds the file under any class.
            string nombre = "SELECT FamilyItem.Id, FamilyItem.Name FROM FamilyItem INNER JOIN FamilyItem_Document ON FamilyItem_Document.IdFamilyItem = FamilyItem.Id INNER JOIN Document ON FamilyItem_Document.IdDocument = Document.Id WHERE Document.Name = @ItemName AND FamilyItem.IdManufacturer = @IdManufacturer";

            if (string.IsNullOrEmpty(manageFamilyItem.DocumentName))
            {
                manageFamilyItem.DocumentName = Path.GetFileName(manageFamilyItem.DocumentRuta);
            }

            var parameters = new Dictionary<string, object>
            {
                { "@ItemName", manageFamilyItem.DocumentName },
                { "@IdManufacturer", manageFamilyItem.IdManufacturer }
            };

            if (modificar)
            {
                nombre += " AND FamilyItem.Id != @IdItem";
                parameters.Add("@IdItem", manageFamilyItem.IdItem);
            }

            try
            {
                using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(nombre, parameters))
                {
                    if (reader != null && reader.HasRows)
                    {
                        if (reader.Read())
                        {
                            // On a match the found item's Name and Id are copied into the caller's
                            // object, replacing its ItemName and IdItem.
                            manageFamilyItem.ItemName = reader["Name"]?.ToString() ?? "";
                            manageFamilyItem.IdItem = (Guid)reader["Id"];
                            existeFamily = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return existeFamily;
        }

        /// <summary>
        /// get the preexisting family id to check if the family is not corrupted
        /// </summary>
        /// <param name="manageFamilyItem"></param>
        /// <returns></returns>
        public static bool existeNombreFamilyItemIdData(ManageFamilyItem manageFamilyItem)
        {
            bool existeFamily = false;
            // True only when the first matching current document has a non-NULL IdData. DBNull
            // prints as an empty string, so a missing data row gives false.
            string nombre = "SELECT Document.IdData FROM FamilyItem INNER JOIN FamilyItem_Document ON FamilyItem_Document.IdFamilyItem = FamilyItem.Id INNER JOIN Document ON FamilyItem_Document.IdDocument = Document.Id WHERE Document.Name = @ItemName AND FamilyItem.IdManufacturer = @IdManufacturer";

            if (string.IsNullOrEmpty(manageFamilyItem.DocumentName))
            {
                manageFamilyItem.DocumentName = Path.GetFileName(manageFamilyItem.DocumentRuta);
            }

            var parameters = new Dictionary<string, object>
            {
                { "@ItemName", manageFamilyItem.DocumentName },
                { "@IdManufacturer", manageFamilyItem.IdManufacturer }
            };

            try
            {
                using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(nombre, parameters))
                {
                    if (reader != null && reader.HasRows)
                    {
                        if (reader.Read())
                        {
                            if (string.IsNullOrEmpty(reader["IdData"]?.ToString() ?? ""))
                            {
                                existeFamily = false;
                            }
                            else
                            {
                                existeFamily = true;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return existeFamily;
        }

        /// <summary>
        /// get the id for a document version
        /// </summary>
        /// <param name="IdDocument">returns the idDocument for the family revit</param>
        /// <param name="idFamilyItem">the family id</param>
        /// <param name="version">the revit version</param>
        /// <param name="txt">select a document that is txt</param>
        /// <returns></returns>
        public static bool GetIdDocumentFromFamily(out Guid IdDocument, Guid idFamilyItem, string version, bool txt = false)
        {
            bool guid = false;
            IdDocument = Guid.Empty;
            string nombre = "";
            if (txt)
            {
                // The txt flag switches between the item's .txt companion document and its
                // non-.txt document. Both match on Document.VersionRevit rather than on the link
                // table's version. InsertDocument relies on this lookup to choose between updating
                // and inserting.
                nombre = "SELECT IdDocument FROM FamilyItem_Document_Version INNER JOIN Document ON FamilyItem_Document_Version.IdDocument = Document.Id WHERE IdFamilyItem = @IdFamilyItem AND Document.Name like '%.txt' AND Document.VersionRevit = @Version";
            }
            else
            {
                nombre = "SELECT IdDocument FROM FamilyItem_Document_Version INNER JOIN Document ON FamilyItem_Document_Version.IdDocument = Document.Id WHERE IdFamilyItem = @IdFamilyItem AND Document.Name not like '%.txt' AND Document.VersionRevit = @Version";
            }

            var parameters = new Dictionary<string, object>
            {
                { "@IdFamilyItem", idFamilyItem },
                { "@Version", version },
            };
            try
            {
                using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(nombre, parameters))
                {
                    if (reader != null && reader.HasRows)
                    {
                        if (reader.Read())
                        {
                            // Only the first row is used, and IdDocument stays Guid.Empty when
                            // nothing matches.
                            guid = true;
                            IdDocument = (Guid)reader["IdDocument"];
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return guid;
        }

        /// <summary>
        /// see if the md5 of the document already exist
        /// </summary>
        /// <param name="manageFamilyItem"></param>
        /// <param name="modificar"></param>
        /// <returns></returns>
        private static Guid existeRegistroUnicoDocumentMD5(ManageFamilyItem manageFamilyItem, bool modificar, bool txt)
        {
            Guid idDocument = Guid.Empty;

            var query = "SELECT Id FROM Document WHERE Document.MD5 = @MD5";
            string md5 = manageFamilyItem.MD5;
            if (txt)
            {
                // For the txt variant the hash is taken from the .txt next to the family file.
                // Example: dir\Silla.rfa becomes dir\Silla.txt.
                md5 = AppCore.CalculateMD5(Path.GetDirectoryName(manageFamilyItem.DocumentRuta) + "\\" + Path.GetFileNameWithoutExtension(manageFamilyItem.DocumentRuta) + ".txt");
            }

            var parameters = new Dictionary<string, object>
            {
                { "@MD5", md5 },
            };

            if (modificar)
            {
                // When editing, the item's own document is excluded from the match.
                query += " AND Document.Id != @IdDocument";
                parameters.Add("@IdDocument", manageFamilyItem.IdDocument);
            }

            try
            {
                using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(query, parameters))
                {
                    if (reader != null && reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            // With several documents sharing the hash, the last one read is
                            // returned.
                            idDocument = (Guid)reader["Id"];
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return idDocument;
        }

        /// <summary>
        /// Insert the relation between the FamilyClass and the FamilyItem
        /// </summary>
        /// <param name="manageFamilyItem"></param>
        /// <returns></returns>
        private static void InsertRelacionItemClass(ManageFamilyItem manageFamilyItem)
        {
            // Checks for an existing class link first and returns early, so that a repeated call
            // does not add a second identical FamilyClass_FamilyItem row.
            var query = "SELECT IdFamilyClass, IdFamilyItem FROM FamilyClass_FamilyItem WHERE IdFamilyClass = @IdFamilyClass AND IdFamilyItem = @IdFamilyItem";

            var parameters = new Dictionary<string, object>
            {
                { "@IdFamilyClass", manageFamilyItem.IdClase },
                { "@IdFamilyItem", manageFamilyItem.IdItem }
            };

            try
            {
                using (var reader = AppCore.BdMelvilia.EjecutarConsulta(query, parameters))
                {
                    if (reader != null && reader.HasRows)
                    {
                        return;
                    }
                }
            }
            catch (Exception)
            {
            }

            // Also reached when the existence check threw, so the insert is attempted anyway; any
            // error it raises is swallowed.
            query = "INSERT INTO FamilyClass_FamilyItem (IdFamilyClass, IdFamilyItem) VALUES (@IdFamilyClass, @IdFamilyItem)";
            parameters = new Dictionary<string, object>
            {
                { "@IdFamilyClass", manageFamilyItem.IdClase },
                { "@IdFamilyItem", manageFamilyItem.IdItem }
            };

            try
            {
                using (var reader = AppCore.BdMelvilia.EjecutarConsulta(query, parameters))
                {
                    if (reader != null)
                    {
                        // Realizar las comprobaciones de cambios
                        int filasAfectadas = reader.RecordsAffected;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Insert the data in the table FamilyItem_Image
        /// </summary>
        /// <param name="manageFamilyItem"></param>
        /// <returns></returns>
        private static bool insertRelacionItemImagen(ManageFamilyItem manageFamilyItem)
        {
            // Handles two independent links: the 3D image (PorDefecto true) and the plain image
            // (PorDefecto false or NULL). The returned value comes from the last of these steps
            // that ran; the material bump step below does not affect it.
            var insert = false;
            try
            {
                // The 3D link is only touched when both ImageRutaRevit and a non-empty
                // IdImageRevit are set.
                if (!string.IsNullOrEmpty(manageFamilyItem.ImageRutaRevit))
                {
                    if (manageFamilyItem.IdImageRevit != null && manageFamilyItem.IdImageRevit != Guid.Empty)
                    {
                        string query = "SELECT IdImage FROM FamilyItem_Image WHERE IdFamilyItem = @IdFamilyItem AND PorDefecto = 'True'";
                        var parameters = new Dictionary<string, object>
                        {
                            { "@idFamilyItem", manageFamilyItem.IdItem }
                        };

                        using (var reader = AppCore.BdMelvilia.EjecutarConsulta(query, parameters))
                        {
                            if (reader != null && reader.HasRows)
                            {
                                // The reader is closed before the update or insert helper issues
                                // its own command.
                                reader.Close();
                                insert = updateRegistroImagenRevit(manageFamilyItem);
                            }
                            else
                            {
                                reader.Close();
                                insert = insertarRegistroImagenRevit(manageFamilyItem);
                            }
                        }
                    }
                }

                // The plain image is written only when it has both a path and an id. The check
                // counts NULL PorDefecto rows as plain through COALESCE.
                if (!string.IsNullOrEmpty(manageFamilyItem.ImageRuta) && manageFamilyItem.IdImage != null && manageFamilyItem.IdImage != Guid.Empty)
                {
                    string query = "SELECT IdImage FROM FamilyItem_Image WHERE IdFamilyItem = @IdFamilyItem AND COALESCE(PorDefecto, 'False') = 'False'";
                    var parameters = new Dictionary<string, object>
                    {
                        { "@idFamilyItem", manageFamilyItem.IdItem },
                        { "@IdImage", manageFamilyItem.IdImage }
                    };

                    using (var reader = AppCore.BdMelvilia.EjecutarConsulta(query, parameters))
                    {
                        if (reader != null && reader.HasRows)
                        {
                            reader.Close();
                            insert = updateRegistroImagen(manageFamilyItem);
                        }
                        else
                        {
                            reader.Close();
                            insert = insertarRegistroImagen(manageFamilyItem);
                        }
                    }
                }
                else
                {
                    // With no plain image path and no plain image id, any existing plain links are
                    // removed. With no path but an id still set, the plain link is left as it is.
                    if (manageFamilyItem.IdImage == null || manageFamilyItem.IdImage == Guid.Empty)
                    {
                        string query = "Delete FROM FamilyItem_Image WHERE IdFamilyItem = @IdFamilyItem AND COALESCE(PorDefecto, 'False') = 'False'";
                        var parameters = new Dictionary<string, object>
                        {
                            { "@idFamilyItem", manageFamilyItem.IdItem }
                        };

                        using (var reader = AppCore.BdMelvilia.EjecutarConsulta(query, parameters))
                        {
                            if (reader != null)
                            {
                                // Realizar las comprobaciones de cambios
                                int filasAfectadas = reader.RecordsAffected;
                            }
                        }
                    }
                }

                // For materials, every bump image found next to a type image is uploaded and
                // applied to the item's type of that material.
                if (manageFamilyItem.IsMaterial)
                {
                    foreach (var item1 in manageFamilyItem.Materials)
                    {
                        if (!string.IsNullOrEmpty(item1.ImageBumpName) && !string.IsNullOrEmpty(item1.ImagePath))
                        {
                            // The bump file must sit in the same folder as the type's own image.
                            // Example: ImagePath tex\Madera.jpg with ImageBumpName Madera_bump.jpg
                            // gives tex\Madera_bump.jpg.
                            string path = Path.Combine(Path.GetDirectoryName(item1.ImagePath), item1.ImageBumpName);
                            if (File.Exists(path))
                            {
                                Guid newFileId = Consultas.InsertDataImage(path);
                                if (newFileId != Guid.Empty)
                                {
                                    // IdImageBump is overwritten for each material, and
                                    // insertarRegistroImagenBump reads the value set just before
                                    // it is called.
                                    manageFamilyItem.IdImageBump = newFileId;
                                    insertarRegistroImagenBump(manageFamilyItem, item1.TiposNameOriginal);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception ends the method with false; link rows written before the failure
                // remain.
                insert = false;
            }

            return insert;
        }

        /// <summary>
        /// Update the image for the 3d image
        /// </summary>
        /// <param name="manageFamilyItem"></param>
        /// <returns></returns>
        private static bool updateRegistroImagenRevit(ManageFamilyItem manageFamilyItem)
        {
            var insert = true;
            // Repoints every 3D link of the item to IdImageRevit; if several PorDefecto true rows
            // exist, they all end up pointing to the same image.
            var query = "UPDATE FamilyItem_Image set IdImage = @IdImage  WHERE IdFamilyItem = @IdFamilyItem AND PorDefecto = @PorDefecto";
            var parameters = new Dictionary<string, object>
            {
                { "@IdFamilyItem", manageFamilyItem.IdItem },
                { "@IdImage", manageFamilyItem.IdImageRevit },
                { "@PorDefecto", true}
            };
            try
            {
                // The result is whatever EjecutarComando reports; an exception counts as false.
                insert = AppCore.BdMelvilia.EjecutarComando(query, parameters);
            }
            catch (Exception)
            {
                insert = false;
            }

            return insert;
        }

        /// <summary>
        /// Insert the image for the 3d image
        /// </summary>
        /// <param name="manageFamilyItem"></param>
        /// <returns></returns>
        private static bool insertarRegistroImagenRevit(ManageFamilyItem manageFamilyItem)
        {
            var insert = false;
            var query = "INSERT INTO FamilyItem_Image (IdFamilyItem, IdImage, PorDefecto) VALUES (@IdFamilyItem, @IdImage, @PorDefecto)";
            var parameters = new Dictionary<string, object>
            {
                { "@IdFamilyItem", manageFamilyItem.IdItem },
                { "@IdImage", manageFamilyItem.IdImageRevit },
                { "@PorDefecto", true}
            };

            try
            {
                // Success is judged by RecordsAffected on the reader returned for the INSERT.
                using (var reader = AppCore.BdMelvilia.EjecutarConsulta(query, parameters))
                {
                    if (reader != null && reader.RecordsAffected > 0)
                    {
                        insert = true;
                    }
                }
            }
            catch (Exception)
            {
            }

            return insert;
        }

        /// <summary>
        /// Update the image that represent the family item
        /// </summary>
        /// <param name="manageFamilyItem"></param>
        /// <returns></returns>
        private static bool updateRegistroImagen(ManageFamilyItem manageFamilyItem)
        {
            var insert = true;
            // Plain-image counterpart of updateRegistroImagenRevit; it matches rows whose
            // PorDefecto equals false.
            var query = "UPDATE FamilyItem_Image set IdImage = @IdImage  WHERE IdFamilyItem = @IdFamilyItem AND PorDefecto = @PorDefecto";
            var parameters = new Dictionary<string, object>
            {
                { "@IdFamilyItem", manageFamilyItem.IdItem },
                { "@IdImage", manageFamilyItem.IdImage },
                { "@PorDefecto", false }
            };
            try
            {
                insert = AppCore.BdMelvilia.EjecutarComando(query, parameters);
            }
            catch (Exception)
            {
                insert = false;
            }

            return insert;
        }

        /// <summary>
        /// Insert the image that represent the family item
        /// </summary>
        /// <param name="manageFamilyItem"></param>
        /// <returns></returns>
        private static bool insertarRegistroImagen(ManageFamilyItem manageFamilyItem)
        {
            var insert = false;
            // Plain-image counterpart of insertarRegistroImagenRevit, stored with PorDefecto
            // false.
            var query = "INSERT INTO FamilyItem_Image (IdFamilyItem, IdImage, PorDefecto) VALUES (@IdFamilyItem, @IdImage, @PorDefecto)";
            var parameters = new Dictionary<string, object>
            {
                { "@IdFamilyItem", manageFamilyItem.IdItem },
                { "@IdImage", manageFamilyItem.IdImage },
                { "@PorDefecto", false }
            };

            try
            {
                using (var reader = AppCore.BdMelvilia.EjecutarConsulta(query, parameters))
                {
                    if (reader != null && reader.RecordsAffected > 0)
                    {
                        insert = true;
                    }
                }
            }
            catch (Exception)
            {
            }

            return insert;
        }

        /// <summary>
        /// insert the bump image in the Tipos table
        /// </summary>
        /// <param name="manageFamilyItem"></param>
        /// <returns></returns>
        private static bool insertarRegistroImagenBump(ManageFamilyItem manageFamilyItem, string nombreMaterial)
        {
            bool insert = false;
            string idTypes = string.Empty;

            foreach (ManageFamilyTypes item in manageFamilyItem.Types)
            {
                idTypes = item.IdTipos.ToString();
                // Every item type whose TiposNameOriginal equals the material name gets the bump
                // image, so two types with that original name are both updated.
                if (!string.IsNullOrEmpty(idTypes) && item.TiposNameOriginal == nombreMaterial)
                {
                    try
                    {
                        Conexiones.ConsultaSql("Update Tipos set IdImageBumpDocument = '" + manageFamilyItem.IdImageBump.ToString() + "' WHERE Id = '" + idTypes + "'");
                        // Becomes true once any UPDATE returns without an exception; a failing
                        // UPDATE for another type does not reset it.
                        insert = true;
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return insert;
        }

        /// <summary>
        /// clear the fecha baja to reactivate the document of the manage family item
        /// </summary>
        /// <param name="manageFamilyItem"></param>
        /// <param name="userId">id user</param>
        /// <returns></returns>
        private static bool reactivarRegistro(ManageFamilyItem manageFamilyItem, Guid userId)
        {
            var delete = true;
            // Reactivates exactly one item–document link: it clears FechaBaja and UsuarioBaja and
            // stamps a new FechaAlta and UsuarioAlta.
            var query = "UPDATE FamilyItem_Document set FechaBaja = NULL, FechaAlta = GETDATE(), UsuarioAlta = @UsuarioAlta, UsuarioBaja = NULL WHERE IdFamilyItem = @IdFamilyItem AND IdDocument = @IdDocument";
            var parameters = new Dictionary<string, object>
            {
                { "@IdFamilyItem", manageFamilyItem.IdItem },
                { "@IdDocument", manageFamilyItem.IdDocument },
                { "@UsuarioAlta", userId },
            };
            try
            {
                delete = AppCore.BdMelvilia.EjecutarComando(query, parameters);
            }
            catch (Exception)
            {
                delete = false;
            }

            return delete;
        }

        /// <summary>
        /// update the fecha alta if already exist in order to reactive the family to be visible
        /// </summary>
        /// <param name="manageFamilyItem"></param>
        /// <param name="userId">id user</param>
        /// <returns></returns>
        internal static bool insertarFamilyItem_Document(ManageFamilyItem manageFamilyItem, Guid userId)
        {
            var insert = false;
            // Int32.MaxValue in versionInferior means it has not been looked up yet. When the
            // lookup finds a value, the item is also marked as having more than one version.
            if (manageFamilyItem.versionInferior.Equals(Int32.MaxValue) && DocumentVersionsController.SelectDocumentVersionInferior(out int idToVersion, manageFamilyItem.IdItem))
            {
                manageFamilyItem.versionInferior = idToVersion;
                manageFamilyItem.isUnicaVersion = false;
            }

            // The current-document link is rewritten only for a single-version item or when
            // versionInferior is at least the running Revit version. Example: running 2023 with
            // versionInferior 2024 rewrites it; with 2021 only the version row below is written.
            // This int.Parse sits outside any try, so a non-numeric version number throws to the
            // caller.
            if (manageFamilyItem.isUnicaVersion || manageFamilyItem.versionInferior >= int.Parse(App.Application.VersionNumber))
            {
                var parameters = new Dictionary<string, object>
                {
                    { "@IdFamilyItem", manageFamilyItem.IdItem },
                    { "@IdDocument", manageFamilyItem.IdDocument },
                    { "@UsuarioAlta", userId }
                };

                var query = "SELECT * FROM FamilyItem_Document WHERE IdFamilyItem = @IdFamilyItem AND IdDocument = @IdDocument";

                #region It deletes older revit versions of the same document - Esto cambia porque ya no es 1 a 1
                // If a link for this exact item–document pair exists, it is deleted together with
                // any version row for the same pair and the running version, so both are recreated
                // below with fresh dates and user.
                using (var reader = AppCore.BdMelvilia.EjecutarConsulta(query, parameters))
                {
                    if (reader != null && reader.HasRows)
                    {
                        query = "DELETE FROM FamilyItem_Document WHERE IdFamilyItem = @IdFamilyItem AND IdDocument = @IdDocument";
                        AppCore.BdMelvilia.EjecutarComando(query, parameters, true);

                        var parameters2 = new Dictionary<string, object>
                        {
                            { "@IdFamilyItem", manageFamilyItem.IdItem },
                            { "@IdDocument", manageFamilyItem.IdDocument },
                            { "@UsuarioAlta", userId },
                            { "@VersionRevit", App.Application.VersionNumber }
                        };

                        query = "SELECT * FROM FamilyItem_Document_Version WHERE IdFamilyItem = @IdFamilyItem AND IdDocument = @IdDocument AND VersionRevit = @VersionRevit";
                        AppCore.BdMelvilia.EjecutarComando(query, parameters2, true);

                        using (var reader2 = AppCore.BdMelvilia.EjecutarConsulta(query, parameters2))
                        {
                            if (reader2 != null && reader2.HasRows)
                            {
                                query = "DELETE FROM FamilyItem_Document_Version WHERE IdFamilyItem = @IdFamilyItem AND IdDocument = @IdDocument AND VersionRevit = @VersionRevit";
                                AppCore.BdMelvilia.EjecutarComando(query, parameters2, true);
                            }
                        }
                    }
                }
                #endregion

                #region Preparar insert FamilyItem_Document
                // Keeps at most one FamilyItem_Document row per item: with none it inserts one,
                // otherwise it repoints the existing row to the new document with a new FechaAlta
                // and user.
                query = "IF NOT EXISTS (SELECT * FROM FamilyItem_Document WHERE IdFamilyItem = @IdFamilyItem) " +
                        "BEGIN INSERT INTO FamilyItem_Document (IdFamilyItem, IdDocument, FechaAlta, UsuarioAlta) " +
                        "VALUES (@IdFamilyItem, @IdDocument, GETDATE(), @UsuarioAlta) END ELSE " +
                        "UPDATE FamilyItem_Document SET IdDocument = @IdDocument, FechaAlta = GETDATE(), UsuarioAlta = @UsuarioAlta WHERE IdFamilyItem = @IdFamilyItem";

                #endregion
                try
                {
                    using (var reader = AppCore.BdMelvilia.EjecutarConsulta(query, parameters))
                    {
                        // Verificar si la consulta fue exitosa
                        if (reader != null && reader.RecordsAffected > 0)
                        {
                            insert = true;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            // The version row is written on every call, whichever branch ran above. Its success
            // alone makes the result true, even if the document link was skipped or failed.
            if (insertarFamilyItem_Document_Version(manageFamilyItem, userId))
            {
                insert = true;
            }

            return insert;
        }

        /// <summary>
        /// update the fecha alta if already exist in order to reactive the family to be visible
        /// </summary>
        /// <param name="manageFamilyItem"></param>
        /// <param name="userId">id user</param>
        /// <returns></returns>
        private static bool insertarFamilyItem_Document_Version(ManageFamilyItem manageFamilyItem, Guid userId)
        {
            bool insert = false;
            var parameters = new Dictionary<string, object>
            {
                { "@IdFamilyItem", manageFamilyItem.IdItem },
                { "@IdDocument", manageFamilyItem.IdDocument },
                { "@UsuarioAlta", userId },
                { "@version", App.Application.VersionNumber }
            };

            #region Preparar insert FamilyItem_Document_Version
            // Upsert keyed on item and running Revit version that also sets estado to 1. Example:
            // an item with rows for 2022 and 2024 running under 2024 has its 2024 row repointed to
            // the new document; under 2023 a new row is added.
            string version1 = @"IF EXISTS (SELECT fidv.IdDocument FROM FamilyItem_Document_Version fidv WHERE fidv.VersionRevit = @version AND IdFamilyItem = @IdFamilyItem) " +
                                                $@"BEGIN UPDATE FamilyItem_Document_Version SET IdDocument = @IdDocument, VersionRevit = @version, FechaAlta = GETDATE(), UsuarioAlta = @UsuarioAlta, estado = 1" +
                                                     @" WHERE IdFamilyItem = @IdFamilyItem AND VersionRevit = @version; END ELSE " +

                                  @" INSERT FamilyItem_Document_Version (IdFamilyItem, IdDocument, VersionRevit, FechaAlta, UsuarioAlta, estado)" +
                                  @"   VALUES (@IdFamilyItem, @IdDocument, @version, GETDATE(), @UsuarioAlta, 1); ";
            #endregion
            try
            {
                using (var reader = AppCore.BdMelvilia.EjecutarConsulta(version1, parameters))
                {
                    // Verificar si la consulta fue exitosa
                    if (reader != null && reader.RecordsAffected > 0)
                    {
                        insert = true;
                    }
                }
            }
            catch (Exception)
            {
            }

            return insert;
        }

        /// <summary>
        /// udpate the fechaBaja to delete from the users an item
        /// </summary>
        /// <param name="manageFamilyItem"></param>
        /// <param name="userId">id user</param>
        /// <returns></returns>
        private static bool darBajaRegistroDocumento(ManageFamilyItem manageFamilyItem, Guid userId)
        {
            var insert = true;
            var idDocument = Guid.Empty;
            // Finds the item's active .rfa or .rvt link. With several, the last one read is the
            // one retired.
            var query = "SELECT IdDocument FROM FamilyItem_Document " +
                        "INNER JOIN Document on FamilyItem_Document.IdDocument = Document.Id " +
                        "WHERE IdFamilyItem = @IdItem AND (FechaBaja IS NULL OR FechaBaja = '') AND " +
                        "(Document.Name LIKE '%.rfa' OR Document.Name LIKE '%.rvt')";

            var parameters = new Dictionary<string, object>
            {
                { "@IdItem", manageFamilyItem.IdItem },
            };

            try
            {
                using (var reader = AppCore.BdMelvilia.EjecutarConsulta(query, parameters))
                {
                    if (reader != null && reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            idDocument = (Guid)reader["IdDocument"];
                        }

                        reader.Close();
                    }
                }

                // With no active link nothing is written, and the method returns its starting
                // value of true.
                if (idDocument != Guid.Empty)
                {
                    query = "UPDATE FamilyItem_Document SET FechaBaja = GETDATE(), UsuarioBaja = @UsuarioBaja where IdFamilyItem = @IdItem AND IdDocument = @IdDocument";

                    parameters = new Dictionary<string, object>
                    {
                        { "@UsuarioBaja", userId },
                        { "@IdItem", manageFamilyItem.IdItem },
                        { "@IdDocument", idDocument },
                    };

                    try
                    {
                        insert = AppCore.BdMelvilia.EjecutarComando(query, parameters, true);
                    }
                    catch (Exception)
                    {
                        insert = false;
                    }
                }
            }
            catch (Exception)
            {
                insert = false;
            }

            return insert;

        }

        /// <summary>
        /// create the FamilyItem
        /// </summary>
        /// <param name="manageFamilyItem"></param>
        /// <returns></returns>
        private static Guid InsertFamilyItem(ManageFamilyItem manageFamilyItem)
        {
            // TxtFile is cleared first so that an item without Usetxt, or without a .txt file,
            // stores an empty string. Example: dir\Silla.rfa is read from dir\Silla.txt.
            manageFamilyItem.TxtFile = "";
            if (manageFamilyItem.Usetxt)
            {
                string rutaFichero = Path.ChangeExtension(manageFamilyItem.DocumentRuta, "txt");
                if (File.Exists(rutaFichero))
                {
                    try
                    {
                        string fileContent = "";
                        using (StreamReader reader = new StreamReader(rutaFichero))
                        {
                            fileContent = reader.ReadToEnd();
                        }
                        manageFamilyItem.TxtFile = fileContent;
                    }
                    catch (Exception)
                    {
                        // Read errors are rethrown, so unlike the rest of this class a bad .txt
                        // file raises an exception to the caller instead of returning Guid.Empty.
                        throw;
                    }
                }
            }

            Guid insert = Guid.Empty;
            // OUTPUT inserted.Id returns the new id as a result row, which the reader below reads.
            var query = "INSERT INTO FamilyItem (Name, IdManufacturer, Obsoleto, IsPublished, IsMaterial, Usetxt, TxtFile) OUTPUT inserted.Id VALUES (@Name, @IdManufacturer, @Obsoleto, @IsPublished, @IsMaterial, @Usetxt, @TxtFile)";
            var parameters = new Dictionary<string, object>
            {
                { "@Name", manageFamilyItem.ItemName },
                { "@IdManufacturer", manageFamilyItem.IdManufacturer },
                { "@Obsoleto", manageFamilyItem.Obsoleto },
                { "@IsPublished", manageFamilyItem.IsPublished },
                { "@IsMaterial", manageFamilyItem.IsMaterial },
                { "@Usetxt", manageFamilyItem.Usetxt },
                { "@TxtFile", manageFamilyItem.TxtFile }
            };
            try
            {
                using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(query, parameters))
                {
                    if (reader != null && reader.Read())
                    {
                        insert = (Guid)reader["Id"];
                        reader.Close();

                        // IdItem must hold the new id before InsertRelacionItemClass, which links
                        // that id to IdClase.
                        manageFamilyItem.IdItem = insert;

                        InsertRelacionItemClass(manageFamilyItem);
                    }
                }
            }
            catch (Exception) { }

            return insert;
        }

        /// <summary>
        /// update the family item
        /// </summary>
        /// <param name="manageFamilyItem"></param>
        /// <param name="insertRelacion">it inserts the class</param>
        /// <returns></returns>
        public static bool UpdateFamilyItem(ManageFamilyItem manageFamilyItem, bool insertRelacion)
        {
            // Same .txt loading as InsertFamilyItem, so an update also refreshes or clears the
            // stored text.
            manageFamilyItem.TxtFile = "";
            if (manageFamilyItem.Usetxt)
            {
                string rutaFichero = Path.ChangeExtension(manageFamilyItem.DocumentRuta, "txt");
                if (File.Exists(rutaFichero))
                {
                    try
                    {
                        string fileContent = "";
                        using (StreamReader reader = new StreamReader(rutaFichero))
                        {
                            fileContent = reader.ReadToEnd();
                        }
                        manageFamilyItem.TxtFile = fileContent;
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
            }

            var inserted = true;
            var query = "UPDATE FamilyItem set Name = @Name, IdManufacturer = @IdManufacturer, Obsoleto = @Obsoleto, IsPublished = @IsPublished, IsMaterial = @IsMaterial, IsGroup = @IsGroup, Usetxt = @Usetxt, TxtFile = @TxtFile WHERE Id = @Id";
            var parameters = new Dictionary<string, object>
            {
                { "@Name", manageFamilyItem.ItemName },
                { "@IdManufacturer", manageFamilyItem.IdManufacturer },
                { "@Obsoleto", manageFamilyItem.Obsoleto },
                { "@IsPublished", manageFamilyItem.IsPublished },
                { "@IsMaterial", manageFamilyItem.IsMaterial },
                { "@Id", manageFamilyItem.IdItem },
                { "@IsGroup", manageFamilyItem.IsGroup },
                { "@Usetxt", manageFamilyItem.Usetxt },
                { "@TxtFile", manageFamilyItem.TxtFile }
            };
            try
            {
                inserted = AppCore.BdMelvilia.EjecutarComando(query, parameters);
                // The class link is added only after the row update succeeds and only when the
                // caller asks for it.
                if (inserted && insertRelacion)
                {
                    InsertRelacionItemClass(manageFamilyItem);
                }
            }
            catch (Exception)
            {
                inserted = false;
            }

            return inserted;
        }

        /// <summary>
        /// create the document
        /// if idData do not exist insert a document, if exists update document
        /// </summary>
        /// <param name="manageFamilyItem"></param>
        /// <param name="txt"></param>
        /// <returns></returns>
        public static Guid InsertDocument(ManageFamilyItem manageFamilyItem, bool txt)
        {
            // Returns the Document id for the item and version, or Guid.Empty when stamping,
            // hashing or upload fails. Non-.txt, non-material, non-group files first go through
            // ActualizaArchivoConVersionFile, which saves a stamped copy and sets
            // DocumentRutaAlternativa; that copy, when present, is the file hashed and uploaded.
            Guid idDocument = Guid.Empty;
            Guid idData = Guid.Empty;

            string ruta = manageFamilyItem.DocumentRuta;
            string docName = manageFamilyItem.DocumentName;

            var md5 = manageFamilyItem.MD5;
            var actualizaArchivoCorrecto = true;

            if (txt)
            {
                // Derives the .txt path and name from the family file. Example: dir\Silla.rfa
                // gives ruta dir\Silla.txt and docName Silla.txt.
                ruta = Path.GetDirectoryName(manageFamilyItem.DocumentRuta) + "\\" + Path.GetFileNameWithoutExtension(manageFamilyItem.DocumentRuta) + ".txt";
                md5 = AppCore.CalculateMD5(ruta);
                docName = Path.GetFileNameWithoutExtension(manageFamilyItem.DocumentRuta) + ".txt";
            }
            else
            {
                if (!manageFamilyItem.IsMaterial && !manageFamilyItem.IsGroup)
                {
                    // Materials and groups are uploaded as they are, without being opened in
                    // Revit.
                    actualizaArchivoCorrecto = ActualizaArchivoConVersionFile(AppCore.UIApplication, ruta, manageFamilyItem.IdManufacturer, manageFamilyItem.IdItem, manageFamilyItem);
                }

                if (!string.IsNullOrEmpty(manageFamilyItem.DocumentRutaAlternativa))
                {
                    md5 = AppCore.CalculateMD5(manageFamilyItem.DocumentRutaAlternativa);
                }
                else
                {
                    md5 = AppCore.CalculateMD5(manageFamilyItem.DocumentRuta);
                }
            }

            // A failed stamp or an empty hash skips all database work, and Guid.Empty is returned.
            // The cleanup at the end of the method still runs.
            if (actualizaArchivoCorrecto && !String.IsNullOrEmpty(md5))
            {
                if (!string.IsNullOrEmpty(manageFamilyItem.DocumentRutaAlternativa) && !txt)
                {
                    // Consultas.InsertDocument returns the id of the stored file data, which the
                    // Document row then points to.
                    idData = Consultas.InsertDocument(manageFamilyItem.DocumentRutaAlternativa, ref idData);
                }
                else
                {
                    idData = Consultas.InsertDocument(ruta, ref idData);
                }

                if (idData != Guid.Empty)
                {
                    var parameters = new Dictionary<string, object>
                    {
                        { "@Name", docName },
                        { "@MD5", md5 },
                        { "@IdData", idData },
                        { "@VersionRevit", manageFamilyItem.VersionRevit },
                        { "@IsInsertable", manageFamilyItem.IsInsertable }
                    };
                    var query = "";
                    // If the item already has a document of this kind for its VersionRevit, that
                    // row is updated in place and keeps its id; otherwise a new Document row is
                    // inserted and its id read from OUTPUT.
                    if (GetIdDocumentFromFamily(out Guid idDocumentGetted, manageFamilyItem.IdItem, manageFamilyItem.VersionRevit, txt) && idDocumentGetted != Guid.Empty)
                    {
                        query = "UPDATE Document SET IdData = @IdData, VersionRevit = @VersionRevit, MD5 = @MD5, Name = @Name, IsInsertable = @IsInsertable, FechaModificacion = GETDATE() WHERE Id = @Id";
                        parameters.Add("Id", idDocumentGetted);
                    }
                    else if (idData != Guid.Empty)
                    {
                        query = "INSERT INTO Document (Name, MD5, IdData, VersionRevit, IsInsertable) OUTPUT inserted.Id VALUES (@Name, @MD5, @IdData, @VersionRevit, @IsInsertable)";
                    }

                    try
                    {
                        using (var sqlDataReader = AppCore.BdMelvilia.EjecutarConsulta(query, parameters))
                        {
                            if (sqlDataReader != null)
                            {
                                // idDocumentGetted is Guid.Empty when the lookup found nothing,
                                // which is how the insert path is told apart from the update path.
                                if (idDocumentGetted != Guid.Empty)
                                {
                                    idDocument = idDocumentGetted;
                                }
                                else if (sqlDataReader.Read())
                                {
                                    idDocument = (Guid)sqlDataReader["Id"];
                                }
                            }
                            else
                            {
                                // A null reader is reported with a fixed message and idDocument
                                // stays Guid.Empty.
                                Mensajes.MostrarError("Se ha producido un error y no se ha insertado el registro.");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Mensajes.MostrarError(ex);
                    }
                }
            }

            // The temp copy is removed after upload for everyone except users for whom
            // isUserAdminOfQuarovia returns true. For those users the copy stays in the temp
            // folder.
            if (!string.IsNullOrEmpty(manageFamilyItem.DocumentRutaAlternativa) && File.Exists(manageFamilyItem.DocumentRutaAlternativa) && !cManageUsers.isUserAdminOfQuarovia())
            {
                File.Delete(manageFamilyItem.DocumentRutaAlternativa);
            }

            return idDocument;
        }

        /// <summary>
        /// Opens the file in Revit, writes "&lt;manufacturer id&gt;_&lt;item id&gt;_NEWFILE" into a
        /// shared version parameter on every type, and in the finally block saves a copy to the
        /// temp folder, recording its path and the running version on manageFamilyItem. The
        /// returned flag only tells whether the parameter write is considered done; the copy is
        /// attempted either way.
        /// </summary>
        private static bool ActualizaArchivoConVersionFile(UIApplication uiapp, string ruta, Guid idManufacturer, Guid idItem, ManageFamilyItem manageFamilyItem)
        {
            bool escritura = false;
            string version = idManufacturer.ToString() + '_' + idItem.ToString() + "_" + "NEWFILE";

            FamilyParameter versionFileParam = null;

            Autodesk.Revit.DB.Document doc = null;
            if (!string.IsNullOrEmpty(version))
            {
                try
                {
                    List<ElementType> availableFamilyTypes = new List<ElementType>();
                    OpenOptions openOptions = new OpenOptions();
                    ModelPath modelPath = ModelPathUtils.ConvertUserVisiblePathToModelPath(ruta);

                    // These detach options are only used by the model-path overload in the else
                    // branch below.
                    openOptions.DetachFromCentralOption = DetachFromCentralOption.DetachAndDiscardWorksets;

                    // For the four listed version numbers the file is opened by path with default
                    // options; any other version opens through the ModelPath overload with
                    // worksets detached and discarded.
                    if (uiapp.Application.VersionNumber == "2022" || uiapp.Application.VersionNumber == "2023" || uiapp.Application.VersionNumber == "2024" || uiapp.Application.VersionNumber == "2025")
                    {
                        doc = uiapp.Application.OpenDocumentFile(ruta);
                    }
                    else
                    {
                        doc = uiapp.Application.OpenDocumentFile(modelPath, openOptions);
                    }
                    if (doc != null && doc.IsValidObject)
                    {
                        try
                        {
                            if (doc.IsFamilyDocument)
                            {
                                FamilyManager familyMgr = doc.FamilyManager;

                                #region crear parametros

                                try
                                {
                                    IxviRio.UpdateBIM.Core.FicheroParametros fp = new IxviRio.UpdateBIM.Core.FicheroParametros();
                                    // fp.Crear writes a temporary shared-parameter file at
                                    // fp.Ruta. The application's current shared-parameter file is
                                    // remembered, unless it already is fp.Ruta, and restored after
                                    // the transaction.
                                    if (fp.Crear())
                                    {
                                        var sharedparamfile = uiapp.Application.SharedParametersFilename != fp.Ruta ? uiapp.Application.SharedParametersFilename : "";
                                        uiapp.Application.SharedParametersFilename = fp.Ruta;
                                        var custGroup = uiapp.Application.OpenSharedParameterFile().Groups["Version"];
                                        var parametros = custGroup.Definitions;
                                        using (Transaction trans = new Transaction(doc))
                                        {
                                            trans.Start("Create parameters");

                                            ExternalDefinition versionColumnDef = parametros[IxviRio.UpdateBIM.Core.NombreParametroCompartido.IxviRioVersionFile.ToString()] as ExternalDefinition;
                                            // An existing family parameter with the definition's
                                            // GUID is reused; only when none exists is it added,
                                            // in PG_GENERAL as an instance parameter.
                                            versionFileParam = familyMgr.get_Parameter(versionColumnDef.GUID);
                                            if (versionFileParam == null)
                                            {
                                                versionFileParam = familyMgr.AddParameter(versionColumnDef, BuiltInParameterGroup.PG_GENERAL, true);
                                            }

                                            trans.Commit();
                                        }

                                        if (!string.IsNullOrEmpty(sharedparamfile))
                                        {
                                            uiapp.Application.SharedParametersFilename = sharedparamfile;
                                            uiapp.Application.OpenSharedParameterFile();
                                        }

                                        // Errors anywhere in this region are swallowed, so a
                                        // failure to create the parameter shows up only later,
                                        // when setting values.
                                        fp.Borrar();

                                    }
                                }
                                catch (Exception)
                                {

                                }
                                #endregion


                                #region set value

                                try
                                {
                                    // Types come back deduplicated by name and sorted, and each
                                    // one in turn is made current so that Set writes the value for
                                    // that type.
                                    var allFamilyTypes = GetFamilyTypesInFamily(doc);
                                    using (Transaction containerTypeTransaction = new Transaction(doc))
                                    {
                                        containerTypeTransaction.Start("Set parameters");

                                        foreach (FamilyType item in allFamilyTypes)
                                        {
                                            familyMgr.CurrentType = item;
                                            // versionFileParam is still null if creating the
                                            // parameter failed above. In that case MakeType throws
                                            // and the catch sets escritura to false.
                                            familyMgr.MakeType(versionFileParam);
                                            familyMgr.Set(versionFileParam, version);
                                        }

                                        // escritura becomes true only after this commit; any
                                        // exception in the set-value block leaves it false.
                                        if (containerTypeTransaction.IsValidObject)
                                        {
                                            containerTypeTransaction.Commit();
                                            escritura = true;
                                        }
                                    }

                                }
                                catch (Exception)
                                {
                                    escritura = false;
                                }
                                #endregion

                                // For family documents the result is the outcome of the set-value
                                // block. The saved copy is still produced in the finally block.

                            }
                            else
                            {
                                List<string> typesInActual = new List<string>();
                                foreach (var item in manageFamilyItem.Types)
                                {
                                    typesInActual.Add(item.TiposName.ToString());
                                }

                                #region create the parameters
                                try
                                {
                                    IxviRio.UpdateBIM.Core.FicheroParametros fp = new IxviRio.UpdateBIM.Core.FicheroParametros();
                                    if (fp.Crear())
                                    {
                                        var sharedparamfile = uiapp.Application.SharedParametersFilename != fp.Ruta ? uiapp.Application.SharedParametersFilename : "";
                                        uiapp.Application.SharedParametersFilename = fp.Ruta;
                                        var custGroup = uiapp.Application.OpenSharedParameterFile().Groups["Version"];
                                        var parametros = custGroup.Definitions;
                                        using (Transaction containerTypeTransaction2 = new Transaction(doc))
                                        {
                                            containerTypeTransaction2.Start("Create parameters");
                                            // The category set collects every category of the
                                            // project's element types that allows bound
                                            // parameters. The shared definition is bound to those
                                            // categories as a type parameter.
                                            CategorySet catSet1 = uiapp.Application.Create.NewCategorySet();

                                            foreach (Element elem in new FilteredElementCollector(doc).WhereElementIsElementType())
                                            {
                                                if (elem.Category != null && elem.Category.AllowsBoundParameters)
                                                {
                                                    catSet1.Insert(elem.Category);
                                                }
                                            }

                                            TypeBinding paramBinding = uiapp.Application.Create.NewTypeBinding(catSet1);
                                            doc.ParameterBindings.Insert(parametros[IxviRio.UpdateBIM.Core.NombreParametroCompartido.IxviRioVersionFile.ToString()], paramBinding, BuiltInParameterGroup.PG_GENERAL);
                                            containerTypeTransaction2.Commit();

                                            string cat = string.Empty;
                                            foreach (Category ctg in catSet1)
                                            {
                                                cat += "\n" + ctg.Id.IntegerValue + ":" + ctg.Name.ToString();
                                            }
                                        }

                                        // Restores the user's shared-parameter file, then removes
                                        // the temporary one through fp.Borrar.
                                        if (!string.IsNullOrEmpty(sharedparamfile))
                                        {
                                            uiapp.Application.SharedParametersFilename = sharedparamfile;
                                            uiapp.Application.OpenSharedParameterFile();
                                        }

                                        fp.Borrar();

                                    }
                                }
                                catch (Exception)
                                {

                                }
                                #endregion

                                #region set values
                                // Writes the version value into every writable parameter carrying
                                // the shared definition's name on every element type of a bindable
                                // category. Errors are swallowed.
                                try
                                {
                                    using (Transaction containerTypeTransaction = new Transaction(doc))
                                    {
                                        containerTypeTransaction.Start("Set parameters");

                                        var a = new FilteredElementCollector(doc).WhereElementIsElementType();
                                        foreach (Element elem in a)
                                        {
                                            if (elem.Category != null && elem.Category.AllowsBoundParameters)
                                            {
                                                foreach (Parameter param in elem.Parameters)
                                                {
                                                    if (param.Definition.Name.Equals(IxviRio.UpdateBIM.Core.NombreParametroCompartido.IxviRioVersionFile.ToString()) && !param.IsReadOnly)
                                                    {
                                                        param.Set(version);
                                                    }
                                                }
                                            }
                                        }
                                        containerTypeTransaction.Commit();
                                    }
                                }
                                catch (Exception)
                                {
                                }
                                #endregion
                            }

                            // For project files both inner regions catch their own errors, so the
                            // result is true whenever this outer block completes, even if binding
                            // or setting did nothing.
                            if (!doc.IsFamilyDocument)
                            {
                                escritura = true;
                            }
                        }
                        catch (Exception)
                        {
                        }
                        finally
                        {
                            // The copy keeps the original file name inside the system temp folder.
                            // Example: dir\Silla.rfa becomes <temp>\Silla.rfa.
                            // DocumentRutaAlternativa is set before saving, so it holds this path
                            // even if SaveAs fails.
                            String tempFilePath = Path.Combine(Path.GetTempPath(), Path.GetFileName(manageFamilyItem.DocumentRuta));
                            manageFamilyItem.DocumentRutaAlternativa = tempFilePath;

                            #region save the document in another directory
                            try
                            {
                                if (File.Exists(tempFilePath))
                                {
                                    File.Delete(tempFilePath);
                                }

                                SaveAsOptions op = new SaveAsOptions();
                                op.OverwriteExistingFile = true;
                                doc.SaveAs(tempFilePath, op);
                                // VersionRevit changes to the running Revit version only after a
                                // successful SaveAs, since the saved copy is in that version's
                                // format.
                                manageFamilyItem.VersionRevit = uiapp.Application.VersionNumber;
                            }
                            catch (Exception)
                            {
                            }
                            #endregion

                            #region close the document
                            try
                            {
                                // Closing without saving leaves the original file on disk
                                // unchanged; the stamped content exists only in the temp copy.
                                doc.Close(false);
                            }
                            catch (Exception)
                            {
                                // If Close throws, Revit's Close command is posted instead, so it
                                // runs after the current API call returns.
                                RevitCommandId commandId = RevitCommandId.LookupPostableCommandId(PostableCommand.Close);
                                uiapp.PostCommand(commandId);
                            }
                            #endregion
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            return escritura;
        }

        /// <summary>
        /// Keeps calling Close on the closing document as long as the document object is still
        /// valid.
        /// </summary>
        private static void OnDocumentClosing(object sender, DocumentClosingEventArgs e)
        {
            Autodesk.Revit.DB.Document doc = e.Document;

            if (doc != null)
            {
                while (doc.IsValidObject)
                {
                    doc.Close();
                }
            }
        }

        public static List<FamilyType> GetFamilyTypesInFamily(Autodesk.Revit.DB.Document familyDoc)
        {
            // Goes through the FamilyManager's types, keeps the first type for each name, and
            // sorts the result by name. A non-family document gives an empty list. An exception
            // returns the types collected so far, unsorted.
            List<FamilyType> family = new List<FamilyType>();

            try
            {
                if (familyDoc.IsFamilyDocument)
                {
                    FamilyTypeSetIterator familyTypeIt = familyDoc.FamilyManager.Types.ForwardIterator();
                    familyTypeIt.Reset();
                    while (familyTypeIt.MoveNext())
                    {
                        FamilyType familyType = familyTypeIt.Current as FamilyType;
                        if (family.Find(x => x.Name.Equals(familyType.Name)) == null)
                        {
                            family.Add(familyType);
                        }
                    }
                    family = family.OrderBy(o => o.Name).ToList();
                }
            }
            catch (Exception)
            {

            }

            return family;
        }

        /// <summary>
        /// get all the project elements
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static List<Element> GetAllProjectElements(Autodesk.Revit.DB.Document doc)
        {
            // The union of element-type and non-type collectors covers every element in the
            // document. Any() and ToList() each run the collector; an error gives an empty list.
            FilteredElementCollector collector1 = new FilteredElementCollector(doc).WhereElementIsElementType();
            FilteredElementCollector collector2 = new FilteredElementCollector(doc).WhereElementIsNotElementType();
            FilteredElementCollector collector = collector1.UnionWith(collector2);
            try
            {
                return !collector.Any() ? new List<Element>() : collector.ToList();

            }
            catch (Exception)
            {
                return new List<Element>();
            }
        }

        public static ManageFamilyItem InsertDocumentGroup(ManageFamilyItem manageFamilyItem, bool txt)
        {
            // manageFamilyItem1 refers to the same object as the parameter, so the method always
            // returns the object it received, changed or not.
            ManageFamilyItem manageFamilyItem1 = manageFamilyItem;
            Guid idData = Guid.Empty;
            string ruta = manageFamilyItem.DocumentRuta;
            var md5 = manageFamilyItem.MD5;
            if (txt)
            {
                // The txt variant switches to the .txt next to the family file and hashes it.
                ruta = Path.GetDirectoryName(manageFamilyItem.DocumentRuta) + "\\" + Path.GetFileNameWithoutExtension(manageFamilyItem.DocumentRuta) + ".txt";
                md5 = AppCore.CalculateMD5(ruta);
            }

            if (!string.IsNullOrEmpty(ruta))
            {
                // For groups the file is hashed again. An unchanged hash returns at once with no
                // upload and no database write; a changed hash is stored on the item.
                if (manageFamilyItem.IsGroup)
                {
                    md5 = AppCore.CalculateMD5(ruta);
                    if (md5 == manageFamilyItem.MD5)
                    {
                        return manageFamilyItem;
                    }
                    else
                    {
                        manageFamilyItem.MD5 = md5;
                    }
                }
            }

            // The file data is uploaded before the Document row is known, and its id becomes
            // IdData.
            idData = Consultas.InsertDocument(ruta, ref idData);
            if (idData != Guid.Empty)
            {
                Guid guidActualizar = Guid.Empty;
                manageFamilyItem.IdData = idData;
                #region Preparar la query de insert en Document
                // An existing group document for this name, manufacturer and running Revit version
                // gets the new MD5 and IdData in place; otherwise
                // DocumentVersionsController.InsertNewVersionGroup creates the version.
                if (GetIdGroupDocumentVersion(manageFamilyItem, ref guidActualizar) && guidActualizar != Guid.Empty)
                {
                    string queryUpdate = "UPDATE Document SET MD5 = @MD5, IdData = @IdData where Id = @Id";

                    var parametersUpdate = new Dictionary<string, object>
                        {
                            { "@Id", guidActualizar },
                            { "@MD5", manageFamilyItem.MD5 },
                            { "@IdData", manageFamilyItem.IdData },
                        };

                    try
                    {
                        using (var sqlDataReader = AppCore.BdMelvilia.EjecutarConsulta(queryUpdate, parametersUpdate))
                        {
                            // No affected row is reported with a fixed message; the item object is
                            // returned either way.
                            if (sqlDataReader != null && sqlDataReader.RecordsAffected > 0)
                            {
                                manageFamilyItem1 = manageFamilyItem;
                            }
                            else
                            {
                                Mensajes.MostrarError("Se ha producido un error y no se ha insertado el registro.");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Mensajes.MostrarError(ex);
                    }
                }
                else if (DocumentVersionsController.InsertNewVersionGroup(manageFamilyItem))
                {
                    manageFamilyItem1 = manageFamilyItem;
                }
                #endregion
            }

            return manageFamilyItem1;
        }

        /// <summary>
        /// Gets the id for a group
        /// </summary>
        /// <param name="manageFamilyItem"></param>
        /// <param name="guidActualizar"></param>
        /// <returns></returns>
        private static bool GetIdGroupDocumentVersion(ManageFamilyItem manageFamilyItem, ref Guid guidActualizar)
        {
            bool OutIdDocumentGetted = false;
            // Matches the document by name, manufacturer and running Revit version through the
            // version table, and uses the first row found.
            string query = "SELECT Document.Id FROM Document INNER JOIN FamilyItem_Document_Version ON Document.Id = FamilyItem_Document_Version.IdDocument INNER JOIN FamilyItem ON FamilyItem_Document_Version.IdFamilyItem = FamilyItem.Id where Document.NAME = @Name AND FamilyItem.IdManufacturer = @IdManufacturer AND FamilyItem_Document_Version.VersionRevit = @VersionRevit";

            var parameters = new Dictionary<string, object>
                            {
                                { "@Name", manageFamilyItem.DocumentName },
                                { "@IdManufacturer", manageFamilyItem.IdManufacturer },
                                { "@VersionRevit", App.Application.VersionNumber ?? "" }
                            };
            try
            {
                using (var sqlDataReader = AppCore.BdMelvilia.EjecutarConsulta(query, parameters))
                {
                    if (sqlDataReader != null && sqlDataReader.HasRows && sqlDataReader.Read())
                    {
                        guidActualizar = (Guid)sqlDataReader["Id"];
                        OutIdDocumentGetted = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Mensajes.MostrarError(ex);

            }

            return OutIdDocumentGetted;
        }

        #region Types

        /// <summary>
        /// get ManageFamilyTypes from id
        /// </summary>
        /// <param name="type">ManageFamilyTypes</param>
        /// <param name="idTipo">id Types</param>
        /// <returns></returns>
        public static bool getTipoById(out ManageFamilyTypes type, Guid idTipo)
        {
            var exist = false;
            // type stays null when nothing is found or the query fails.
            type = null;
            // Same query as GetTypeByFamilyName, but the language comes from
            // getIdioma(Guid.Empty). The INNER JOIN on FamilyItem_Document means a type is only
            // found while its item has a current-document link.
            var query = "SELECT FamilyItem.Id AS IdItem, Tipos.Id AS IdTipos, Tipos.IdImageDocument AS IdImage, Tipos.Name AS TiposName, Tipos.UniqueId AS TiposUniqueId, OriginalName, ISNULL(Description_Content.Value, Tipos.Description) AS Description, IsGroup, Usetxt " +
                         "FROM FamilyItem " +
                         "INNER JOIN FamilyItem_Tipos ON FamilyItem.Id = FamilyItem_Tipos.IdFamilyItem " +
                         "INNER JOIN Tipos ON FamilyItem_Tipos.IdTipos = Tipos.Id " +
                         " LEFT JOIN Translations_Content Description_Content ON Description_Content.Origin_Table = 'Tipos' AND Description_Content.Origin_Field = 'Description' AND Description_Content.Origin_Id = Tipos.Id AND Description_Content.Id_Language = '" + cLanguage.getIdioma(Guid.Empty) + "'   " +
                         "INNER JOIN FamilyItem_Document fid ON FamilyItem.Id = fid.IdFamilyItem  " +
                         "INNER JOIN Document d ON fid.IdDocument = d.Id";
            query += " WHERE Tipos.Id = @Id";

            var parameters = new Dictionary<string, object>
            {
                { "@Id", idTipo },
            };

            try
            {
                using (var reader = AppCore.BdMelvilia.EjecutarConsulta(query, parameters))
                {
                    if (reader != null && reader.HasRows)
                    {
                        if (reader.Read())
                        {
                            exist = true;
                            type = NuevoFamilyItemTypes(reader);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Mensajes.MostrarError(e);
            }

            return exist;
        }

        /// <summary>
        /// Insert a type in FamilyItem_Tipos
        /// </summary>
        /// <param name="types"></param>
        /// <returns></returns>
        private static Guid insertType(ManageFamilyTypes types)
        {
            string description = string.Empty;
            // The description is taken from the first parameter whose IdCategoryParameter equals
            // this fixed string; without one it stays empty.
            if (types != null && types.parametros != null)
            {
                foreach (var parameter in types.parametros)
                {
                    if (parameter.IdCategoryParameter == "-1010103")
                    {
                        description = parameter.parameter_value;
                        break;
                    }
                }
            }
            var insert = Guid.Empty;
            // Upsert on IdTipos. On update, a non-empty stored Description is kept, and only a
            // NULL or empty one takes the new text. Example: stored "" with new "Roble" becomes
            // "Roble"; stored "Pino" stays "Pino".
            var query = " IF EXISTS (SELECT id FROM Tipos WHERE Id = @IdTipos) " +
                " BEGIN" +
                " UPDATE Tipos SET " +
                " Name = @Name ," +
                "IdImageDocument = @IdImageDocument ," +
                "UniqueId = @UniqueId ," +
                "OriginalName = @OriginalName ," +
                "Description = COALESCE(NULLIF(Description, ''), @Description, Description)" +
                " WHERE Id = @IdTipos;" +
                " END ELSE" +
                " BEGIN" +
                " INSERT INTO Tipos (Name, IdImageDocument, UniqueId, OriginalName, Description)" +
                " VALUES (@Name, @IdImageDocument, @UniqueId, @OriginalName, @Description)" +
                " END";
            // The dictionary is built outside the try, so a null types argument throws to the
            // caller here.
            var parameters = new Dictionary<string, object>
            {
                { "@IdTipos", types.IdTipos },
                { "@Name", types.TiposName },
                { "@IdImageDocument", (types.IdImage != null ? (object)types.IdImage : DBNull.Value) },
                { "@UniqueId", types.TiposUniqueId },
                { "@OriginalName", types.TiposNameOriginal },
                { "@Description", description }
            };
            try
            {
                using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(query, parameters))
                {
                    if (reader != null && reader.RecordsAffected > 0)
                    {
                        reader.Close();

                        // Reads back the id by Name and UniqueId among types not yet linked to any
                        // item. insertTipos removes this item's links beforehand, so both an
                        // updated row and a new row qualify. The loop stops at the caller's own
                        // IdTipos if it is present, otherwise the last row wins.
                        query = "SELECT Id FROM Tipos WHERE Name = @Name AND UniqueId = @UniqueId AND Id NOT IN (SELECT IdTipos FROM FamilyItem_Tipos)";

                        using (var reader2 = AppCore.BdMelvilia.EjecutarConsulta(query, parameters))
                        {
                            if (reader2 != null && reader2.HasRows)
                            {
                                while (reader2.Read())
                                {
                                    insert = (Guid)reader2["Id"];
                                    if (types.IdTipos != Guid.Empty && insert == types.IdTipos)
                                    {
                                        break;
                                    }
                                }

                                reader2.Close();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Mensajes.MostrarError(ex);
            }

            return insert;
        }

        /// <summary>
        /// Insert in the table FamilyItem_Tipos
        /// </summary>
        /// <param name="types">row to relation</param>
        /// <param name="manageFamilyItem">item to relation</param>
        /// <returns></returns>
        private static bool insertRelacionItemTypes(ManageFamilyTypes types, ManageFamilyItem manageFamilyItem)
        {
            var insert = false;
            // Adds one item–type link with no existence check, so the caller decides whether it
            // already exists.
            var query = "INSERT INTO FamilyItem_Tipos (IdFamilyItem, IdTipos) VALUES (@IdFamilyItem, @IdTipos)";
            var parameters = new Dictionary<string, object>
            {
                { "@IdFamilyItem", manageFamilyItem.IdItem },
                { "@IdTipos", types.IdTipos },
            };

            try
            {
                using (var reader = AppCore.BdMelvilia.EjecutarConsulta(query, parameters))
                {
                    if (reader != null && reader.RecordsAffected > 0)
                    {
                        insert = true;
                    }

                    reader.Close();
                }
            }
            catch (Exception)
            {
            }

            return insert;

        }

        /// <summary>
        /// compare the actual tipos with the new tipo if it's a new tipo then we add it if not we replace the info in the tipo
        /// </summary>
        /// <param name="manageFamilyItem"></param>
        /// <param name="manageFamilyTypes"></param>
        /// <returns></returns>
        private static bool insertTipos(ManageFamilyItem manageFamilyItem, List<ManageFamilyTypes> manageFamilyTypes)
        {
            bool insert = false;
            if (manageFamilyTypes != null)
            {
                List<ManageFamilyTypes> manageFamilyTypes1 = new List<ManageFamilyTypes>();
                // Loads the types currently linked to the item, before their links are removed, so
                // that their ids and images can be matched by original name.
                SelectTipos(out manageFamilyTypes1, manageFamilyItem.IdItem, manageFamilyItem.IdManufacturer);

                // The result of the Borrar call on FamilyItem_Tipos decides whether any type is
                // written back. When it is false, the method returns false after the cleanup loop.
                insert = Consultas.Borrar(manageFamilyItem.IdItem, "FamilyItem_Tipos", "IdFamilyItem", false);

                foreach (var actualtypes in manageFamilyTypes1)
                {
                    bool delete = false;
                    foreach (var othertypes in manageFamilyTypes)
                    {
                        // A matching incoming type takes over the stored IdTipos, so the upsert
                        // updates that row instead of adding a new one. It also inherits the
                        // stored image when it brings neither a new path nor an image id.
                        if (othertypes.TiposNameOriginal == actualtypes.TiposNameOriginal)
                        {
                            delete = true;
                            if (string.IsNullOrEmpty(othertypes.ImagePath) && (othertypes.IdImage == null || othertypes.IdImage == Guid.Empty) && actualtypes.IdImage != null && actualtypes.IdImage != Guid.Empty)
                            {
                                othertypes.IdImage = actualtypes.IdImage;
                            }

                            othertypes.IdTipos = actualtypes.IdTipos;
                        }
                    }

                    // A stored type with no incoming match is removed, together with its image.
                    // Example: stored A and B with incoming A and C keep A's id, drop B, and write
                    // C as new.
                    if (!delete)
                    {
                        Consultas.Borrar(actualtypes.IdTipos, "Tipos", "Id", false);
                        if (actualtypes.IdImage != null)
                        {
                            // The data id and thumbnail bytes are read first. If removing the
                            // Image row then fails, the thumbnail is put back from the saved
                            // bytes; if it succeeds, the image's DocumentData is removed as well.
                            var guid = Consultas.GetIdDataFromIdImage(actualtypes.IdImage.Value);
                            var thumb = Consultas.getThumbnailByte(actualtypes.IdImage.Value);
                            Consultas.Borrar(actualtypes.IdImage.Value, "Image_Thumbnail", "IdImage", false);
                            var result = Consultas.Borrar(actualtypes.IdImage.Value, "Image", "Id", false);
                            if (result)
                            {
                                Consultas.Borrar(guid, "DocumentData", "Id", false);
                            }

                            if (!result)
                            {
                                Consultas.InsertThumbnailFromData(thumb, actualtypes.IdImage.Value);
                            }
                        }
                    }
                }

                if (insert)
                {
                    foreach (ManageFamilyTypes types in manageFamilyTypes)
                    {
                        // Only types flagged enBD are written. Each first uploads its ImagePath,
                        // and a non-empty returned id replaces its IdImage.
                        if (types.enBD)
                        {
                            Guid imagen = Consultas.InsertDataImage(types.ImagePath);

                            if (imagen != Guid.Empty)
                            {
                                types.IdImage = imagen;
                            }

                            Guid idTipos = insertType(types);

                            if (idTipos != Guid.Empty)
                            {
                                types.IdTipos = idTipos;
                                // insert ends up as the outcome of the last link written. Example:
                                // with three types, a failure on the third gives false even though
                                // the first two were linked.
                                insert = insertRelacionItemTypes(types, manageFamilyItem);
                            }
                        }
                    }
                }
            }

            return insert;
        }
        #endregion

        /// <summary>
        /// Insert a manage family item
        /// </summary>
        /// <param name="manageFamilyItem"></param>
        /// <param name="manageFamilyTypes"></param>
        /// <param name="userId">id user</param>
        /// <returns></returns>
        public static bool Insertar(ManageFamilyItem manageFamilyItem, List<ManageFamilyTypes> manageFamilyTypes, Guid userId)
        {
            var insert = false;
            Guid guid = Guid.Empty;

            // A name match fills the caller's ItemName and IdItem with the existing item before
            // the warning is shown.
            if (!existeNombreFamilyItem(manageFamilyItem, false))
            {
                if (existeRegistroUnicoFamilyItem(manageFamilyItem, false).Equals(Guid.Empty))
                {
                    guid = InsertFamilyItem(manageFamilyItem);
                    if (guid != Guid.Empty)
                    {
                        manageFamilyItem.IdItem = guid;
                        // From here guid holds the new Document id, not the item id.
                        guid = InsertDocument(manageFamilyItem, false);
                        if (guid != Guid.Empty)
                        {
                            // These Borrar calls use the IdDocument and IdData that the incoming
                            // object already carried, and they run before IdDocument is replaced
                            // with the new document id below.
                            if (manageFamilyItem.IdDocument != Guid.Empty)
                            {
                                Consultas.Borrar(manageFamilyItem.IdItem, "FamilyItem_Document", "IdFamilyItem", false);
                                Consultas.Borrar(manageFamilyItem.IdDocument, "Document", "Id", false);
                                Consultas.Borrar(manageFamilyItem.IdData, "DocumentData", "Id", false);
                            }

                            // Only when IsUnicaVersion returns false while its out value is true
                            // is the item marked multi-version and versionInferior loaded for
                            // insertarFamilyItem_Document.
                            if (!DocumentVersionsController.IsUnicaVersion(out bool unicaVersion, manageFamilyItem.IdItem, manageFamilyItem.VersionRevit) && unicaVersion)
                            {
                                manageFamilyItem.isUnicaVersion = false;

                                if (DocumentVersionsController.SelectDocumentVersionInferior(out int idToVersion, manageFamilyItem.IdItem))
                                {
                                    manageFamilyItem.versionInferior = idToVersion;
                                }
                            }

                            manageFamilyItem.IdDocument = guid;
                            // This result is overwritten on the next line, so only the types
                            // result decides whether images, parameters and classification are
                            // written.
                            insert = insertarFamilyItem_Document(manageFamilyItem, userId);
                            insert = insertTipos(manageFamilyItem, manageFamilyTypes);
                            if (insert)
                            {
                                if (!string.IsNullOrEmpty(manageFamilyItem.ImageRuta))
                                {
                                    // Images are uploaded first so that insertRelacionItemImagen
                                    // has the ids it needs to create the links.
                                    Guid idImage = Consultas.InsertDataImage(manageFamilyItem.ImageRuta);

                                    if (idImage != Guid.Empty)
                                    {
                                        manageFamilyItem.IdImage = idImage;
                                    }
                                }

                                if (!string.IsNullOrEmpty(manageFamilyItem.ImageRutaRevit))
                                {
                                    Guid idImageRevit = Consultas.InsertDataImage(manageFamilyItem.ImageRutaRevit);

                                    if (idImageRevit != Guid.Empty)
                                    {
                                        manageFamilyItem.IdImageRevit = idImageRevit;
                                    }
                                }

                                insertRelacionItemImagen(manageFamilyItem);
                                // Without a 3D image path, only the item's 3D image link is
                                // deleted; the one just linked through ImageRuta stays.
                                if (string.IsNullOrEmpty(manageFamilyItem.ImageRutaRevit))
                                {
                                    string query = "Delete FROM FamilyItem_Image WHERE IdFamilyItem = @IdFamilyItem AND PorDefecto = 'True'";
                                    var parameters = new Dictionary<string, object>
                                    {
                                        { "@idFamilyItem", manageFamilyItem.IdItem }
                                    };

                                    using (var reader = AppCore.BdMelvilia.EjecutarConsulta(query, parameters))
                                    {
                                        if (reader != null)
                                        {
                                            // Realizar las comprobaciones de cambios
                                            int filasAfectadas = reader.RecordsAffected;
                                        }
                                    }
                                }

                                // Manufacturer parameters and classification are written only
                                // after the types succeed.
                                cParameterManufacturer.InsertParametersFamilyItem(manageFamilyItem);
                                cClasificacion.InsertClasificacionDocument(manageFamilyItem);
                            }
                        }
                    }

                    // The content-manager log entry is written whenever the class duplicate check
                    // passed, even if a later step failed.
                    Consultas.InsertRegistroGestorContenido(userId, true, manageFamilyItem.IdItem, manageFamilyItem.MD5, manageFamilyItem.ItemName);
                }
                else
                {
                    Mensajes.MostrarAviso(Conversion.Idioma("Ya existe este objeto para este directorio y fabricante."));
                }
            }
            else
            {
                Mensajes.MostrarAviso(Conversion.Idioma("Ya existe un objeto con este nombre."));
                insert = false;
            }
            return insert;
        }

        /// <summary>
        /// Update a manage family item
        /// </summary>
        /// <param name="manageFamilyItem"></param>
        /// <param name="manageFamilyTypes"></param>
        /// <param name="nuevaRelacionItemClass">this field is to not create a new relation due a condition</param>
        /// <param name="actualizarDocumento">doesnt allow create a new document</param>
        /// <param name="userId">id user</param>
        /// <returns></returns>
        public static bool Update(ManageFamilyItem manageFamilyItem, List<ManageFamilyTypes> manageFamilyTypes, bool nuevaRelacionItemClass, bool actualizarDocumento, Guid userId)
        {
            var update = false;
            Guid idData = Guid.Empty;

            // se comprueba que lo que queremos modificar no exista ya en base de datos.
            if ((idData = existeRegistroUnicoFamilyItem(manageFamilyItem, true)).Equals(Guid.Empty))
            {
                update = UpdateFamilyItem(manageFamilyItem, nuevaRelacionItemClass);

                if (update && actualizarDocumento)
                {
                    idData = InsertDocument(manageFamilyItem, false);
                    if (idData != Guid.Empty)
                    {
                        // An object without IdDocument is reloaded through Select in manager mode,
                        // and the first row supplies IdDocument and IdData. IdDocument is replaced
                        // by the new document id a few lines later; IdData keeps the reloaded
                        // value.
                        if (manageFamilyItem.IdDocument == Guid.Empty)
                        {
                            List<ManageFamilyItem> manageFamilyItem1 = new List<ManageFamilyItem>();
                            Select(out manageFamilyItem1, manageFamilyItem.IdItem, manageFamilyItem.IdManufacturer, true, false, new List<Guid> { }, Guid.Empty);
                            if (manageFamilyItem1.Count > 0)
                            {
                                manageFamilyItem.IdDocument = manageFamilyItem1[0].IdDocument;
                                manageFamilyItem.IdData = manageFamilyItem1[0].IdData;
                            }
                        }

                        // Here the item is marked multi-version when IsUnicaVersion returns true
                        // with a false out value.
                        if (DocumentVersionsController.IsUnicaVersion(out bool unicaVersion, manageFamilyItem.IdItem, manageFamilyItem.VersionRevit) && !unicaVersion)
                        {
                            manageFamilyItem.isUnicaVersion = false;
                        }

                        if (DocumentVersionsController.SelectDocumentVersionInferior(out int idToVersion, manageFamilyItem.IdItem))
                        {
                            manageFamilyItem.versionInferior = idToVersion;
                        }

                        manageFamilyItem.IdDocument = idData;

                        if (update)
                        {
                            update = insertarFamilyItem_Document(manageFamilyItem, userId);
                        }
                    }
                }

                if (update)
                {
                    // From here update depends on IsGroup, unless types were passed, in which case
                    // the insertTipos result replaces it. Example: a non-group item with an empty
                    // type list reaches the image step with update false.
                    update = manageFamilyItem.IsGroup;

                    if (manageFamilyTypes != null && manageFamilyTypes.Count > 0)
                    {
                        update = insertTipos(manageFamilyItem, manageFamilyTypes);
                    }

                    // A plain image needs update true and an existing file. An existing 3D image
                    // file enters this branch whatever update holds.
                    if ((update && !string.IsNullOrEmpty(manageFamilyItem.ImageRuta) && File.Exists(manageFamilyItem.ImageRuta)) || (!string.IsNullOrEmpty(manageFamilyItem.ImageRutaRevit) && File.Exists(manageFamilyItem.ImageRutaRevit)))
                    {
                        // All of the item's image links are removed before the images are uploaded
                        // again and relinked.
                        Consultas.Borrar(manageFamilyItem.IdItem, "FamilyItem_Image", "IdFamilyItem", false);

                        #region borra la imagen anterior si se va a cargar una nueva imagen
                        if (manageFamilyItem.IdImage != null)
                        {
                            // The previous plain image is resolved through GetIdImageFromIdData on
                            // IdImage. Its thumbnail is saved and put back if removing the Image
                            // row fails.
                            var guid = Consultas.GetIdImageFromIdData(manageFamilyItem.IdImage.Value);
                            var thumb = Consultas.getThumbnailByte(guid);
                            Consultas.Borrar(guid, "Image_Thumbnail", "IdImage", false);
                            var result = Consultas.Borrar(guid, "Image", "Id", false);
                            if (!result)
                            {
                                Consultas.InsertThumbnailFromData(thumb, guid);
                            }
                        }
                        #endregion

                        if (manageFamilyItem.ImageRuta != null && !string.IsNullOrEmpty(manageFamilyItem.ImageRuta))
                        {
                            Guid idImage = Consultas.InsertDataImage(manageFamilyItem.ImageRuta);

                            if (idImage != Guid.Empty)
                            {
                                manageFamilyItem.IdImage = idImage;
                            }
                        }

                        if (!string.IsNullOrEmpty(manageFamilyItem.ImageRutaRevit))
                        {
                            Guid idImageRevit = Consultas.InsertDataImage(manageFamilyItem.ImageRutaRevit);

                            if (idImageRevit != Guid.Empty)
                            {
                                manageFamilyItem.IdImageRevit = idImageRevit;
                            }
                        }

                        update = insertRelacionItemImagen(manageFamilyItem);
                    }
                    else
                    {
                        // The flag starts false, so this block always runs. It opens the family in
                        // Revit, renders a 3D image through Get3DImageFamilySystem, uploads it and
                        // links it. Exceptions from opening the document are not caught here and
                        // reach the caller.
                        bool SeHaCreadoLaMiniatura = false;

                        #region Necesita calcular la imagen
                        if (!SeHaCreadoLaMiniatura)
                        {
                            string tempThunmbailFilePath = Path.GetTempFileName();
                            Autodesk.Revit.DB.Document doc = null;
                            // Only the string is changed to .jpg, giving the renderer a unique
                            // target path.
                            tempThunmbailFilePath = Path.ChangeExtension(tempThunmbailFilePath, ".jpg");


                            OpenOptions openOptions = new OpenOptions();
                            ModelPath modelPath = ModelPathUtils.ConvertUserVisiblePathToModelPath(manageFamilyItem.DocumentRuta);

                            openOptions.DetachFromCentralOption = DetachFromCentralOption.DetachAndDiscardWorksets;

                            if (AppCore.UIApplication.Application.VersionNumber == "2022" || AppCore.UIApplication.Application.VersionNumber == "2023" || AppCore.UIApplication.Application.VersionNumber == "2024" || AppCore.UIApplication.Application.VersionNumber == "2025")
                            {
                                doc = AppCore.UIApplication.Application.OpenDocumentFile(manageFamilyItem.DocumentRuta);
                            }
                            else
                            {
                                doc = AppCore.UIApplication.Application.OpenDocumentFile(modelPath, openOptions);
                            }
                            if (doc != null && doc.IsValidObject)
                            {
                                manageFamilyItem.ImageRutaRevit = FamilyInteractions.Get3DImageFamilySystem(tempThunmbailFilePath, doc, manageFamilyItem);
                                if (!string.IsNullOrEmpty(manageFamilyItem.ImageRutaRevit))
                                {
                                    Guid idImageRevit = Consultas.InsertDataImage(manageFamilyItem.ImageRutaRevit);
                                    if (idImageRevit != Guid.Empty)
                                    {
                                        manageFamilyItem.IdImageRevit = idImageRevit;
                                    }

                                }

                                update = insertRelacionItemImagen(manageFamilyItem);
                                if (update)
                                {
                                    SeHaCreadoLaMiniatura = true;
                                }

                                // The document is closed without saving because it was opened only
                                // to render the image.
                                doc.Close(false);
                            }


                        }
                        #endregion

                        // When no image could be linked, every image link of the item is removed.
                        if (!SeHaCreadoLaMiniatura)
                        {
                            string query = "Delete FROM FamilyItem_Image WHERE IdFamilyItem = @IdFamilyItem";
                            var parameters = new Dictionary<string, object>
                            {
                                { "@idFamilyItem", manageFamilyItem.IdItem }
                            };

                            using (var reader = AppCore.BdMelvilia.EjecutarConsulta(query, parameters))
                            {
                                if (reader != null)
                                {
                                    // Realizar las comprobaciones de cambios
                                    int filasAfectadas = reader.RecordsAffected;
                                }
                            }

                        }
                    }

                    // Parameters and classification are written whenever the update reached this
                    // block, whatever the types and image steps returned.
                    cParameterManufacturer.InsertParametersFamilyItem(manageFamilyItem);
                    cClasificacion.InsertClasificacionDocument(manageFamilyItem);
                }

                Consultas.InsertRegistroGestorContenido(userId, true, manageFamilyItem.IdItem, manageFamilyItem.MD5, manageFamilyItem.ItemName);
            }
            else
            {
                Mensajes.MostrarAviso(Conversion.Idioma("Ya existe este objeto para este directorio y fabricante."));
            }

            // Removes the temp copy produced by InsertDocument, with the same admin-user exception
            // as there.
            if (!string.IsNullOrEmpty(manageFamilyItem.DocumentRutaAlternativa) && File.Exists(manageFamilyItem.DocumentRutaAlternativa) && !cManageUsers.isUserAdminOfQuarovia())
            {
                File.Delete(manageFamilyItem.DocumentRutaAlternativa);
            }

            return update;
        }

        /// <summary>
        /// checks if the image is one channel or 3 channels and inserts the data and create the relation in the correct format
        /// </summary>
        /// <param name="fullName">image path</param>
        /// <param name="manageFamilyItem">id item</param>
        /// <returns></returns>
        private static bool ProcesarImagen(string fullName, ManageFamilyItem manageFamilyItem)
        {
            bool us1;
            // Removes all of the item's image links, uploads the file and sets IdImageRevit.
            // insertRelacionItemImagen writes the 3D link only when ImageRutaRevit is already set
            // on the item. The result reports the upload, not the link.
            Consultas.Borrar(manageFamilyItem.IdItem, "FamilyItem_Image", "IdFamilyItem", false);
            Guid idImageRevit = Consultas.InsertDataImage(fullName);
            if (idImageRevit != Guid.Empty)
            {
                manageFamilyItem.IdImageRevit = idImageRevit;
                insertRelacionItemImagen(manageFamilyItem);
                us1 = true;
            }
            else
            {
                us1 = false;
            }

            return us1;
        }

        private static Autodesk.Revit.DB.View FindSuitableView(Autodesk.Revit.DB.Document doc)
        {
            return FindExportableView(doc);
        }

        private static Autodesk.Revit.DB.View FindExportableView(Autodesk.Revit.DB.Document doc)
        {
            // Returns the first non-template, printable 3D view returned by the collector, or null
            // when the document has none.
            return new FilteredElementCollector(doc)
                .OfClass(typeof(Autodesk.Revit.DB.View))
                .Cast<Autodesk.Revit.DB.View>()
                .Where(v => !v.IsTemplate && v.ViewType == ViewType.ThreeD && v.CanBePrinted)
                .FirstOrDefault();
        }

        /// <summary>
        /// udpate the fechaBaja to delete from the users an item
        /// </summary>
        /// <param name="idItem">manage family id item</param>
        /// <param name="idManufacturer">id manufacturer</param>
        /// <param name="idClase">manage family class id</param>
        /// <param name="userId">id user</param>
        /// <returns></returns>
        public static bool Eliminar(Guid idItem, Guid idManufacturer, Guid idClase, Guid userId)
        {
            var delete = false;
            var families = new List<ManageFamilyItem>();
            // Loads the item in manager mode without filters; every class link and every kept
            // version row contributes to the count.
            Select(out families, idItem, idManufacturer, true, false, new List<Guid> { }, Guid.Empty);
            if (families != null && families.Count == 1)
            {
                // With exactly one row, all of the item's class links are removed and a log entry
                // is written with a null item id. Zero rows return false.
                delete = Consultas.Borrar(idItem, "FamilyClass_FamilyItem", "IdFamilyItem", false);
                if (delete)
                {
                    Consultas.InsertRegistroGestorContenido(userId, false, null, families[0].MD5, families[0].ItemName);
                }
            }
            else
            {
                List<ManageFamilyItem> manage = families;
                if (manage != null && manage.Count > 1)
                {
                    // With several rows, only the link to idClase is removed, and no log entry is
                    // written. Example: an item under classes X and Y called with X keeps its Y
                    // link.
                    families = manage.Where(e => e.IdClase == idClase).ToList();
                    if (families.Count > 0)
                    {
                        delete = Consultas.BorrarClaveDoble(idItem, idClase, "FamilyClass_FamilyItem", "IdFamilyItem", "IdFamilyClass", false);
                    }
                }
            }

            return delete;
        }

        /// <summary>
        /// Publicar familia
        /// </summary>
        /// <param name="idItem"></param>
        /// <returns></returns>
        public static bool Publicar(Guid idItem)
        {
            var eliminado = false;
            var query = "UPDATE FamilyItem set IsPublished = 'true' WHERE Id = @IdFamilyItem";
            var parameters = new Dictionary<string, object>
            {
                { "@IdFamilyItem", idItem }
            };
            try
            {
                eliminado = AppCore.BdMelvilia.EjecutarComando(query, parameters);
            }
            catch (Exception)
            {
                eliminado = false;
            }

            return eliminado;
        }

        /// <summary>
        /// published Massive
        /// </summary>
        /// <param name="idFabricante"></param>
        /// <returns></returns>
        public static bool PublicarMasivo(Guid idFabricante)
        {
            var eliminado = false;
            // Publishes every item of the manufacturer in one statement; the result is whatever
            // EjecutarComando reports.
            var query = "UPDATE FamilyItem set IsPublished = 'true' WHERE IdManufacturer = @IdManufacturer";
            var parameters = new Dictionary<string, object>
            {
                { "@IdManufacturer", idFabricante }
            };
            try
            {
                eliminado = AppCore.BdMelvilia.EjecutarComando(query, parameters);
            }
            catch (Exception)
            {
                eliminado = false;
            }

            return eliminado;
        }

        /// <summary>
        /// see if exist a family in the database
        /// </summary>
        /// <param name="idFabricante"></param>
        /// <param name="md5"></param>
        /// <returns></returns>
        public static Guid yaEsDocumento(Guid idFabricante, string md5)
        {
            Guid guid = Guid.Empty;
            // Finds an item of the manufacturer whose active current document has this MD5, a name
            // ending in rvt or rfa and a non-NULL IdData. With several, the last one read is
            // returned.
            string query = "SELECT FamilyItem.Id FROM FamilyItem " +
                           "INNER JOIN FamilyItem_Document ON FamilyItem.Id = FamilyItem_Document.IdFamilyItem " +
                           "INNER JOIN Document ON FamilyItem_Document.IdDocument = Document.Id INNER JOIN DocumentData ON Document.IdData = DocumentData.Id WHERE(FechaBaja = '' OR FechaBaja IS NULL) AND MD5 = @MD5 AND IdManufacturer = @IdManufacturer AND(Document.Name LIKE '%rvt' OR Document.Name like'%rfa') AND IdData IS NOT NULL";

            var parameters = new Dictionary<string, object>
            {
                { "@IdManufacturer", idFabricante },
                { "@MD5", md5 }
            };
            try
            {
                using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(query, parameters))
                {
                    if (reader != null && reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            guid = (Guid)reader["Id"];
                        }
                    }
                }
            }
            catch (Exception)
            {
                guid = Guid.Empty;
            }

            return guid;
        }

        /// <summary>
        /// existe registro en la base de datos para la extension
        /// </summary>
        /// <param name="idFabricante"></param>
        /// <param name="extension"></param>
        /// <param name="idItem"></param>
        /// <returns></returns>
        public static Guid existeRegistroDocument(Guid idFabricante, string extension, Guid idItem)
        {
            Guid guid = Guid.Empty;
            // Returns the Document.IdData of the item's active document whose name ends with
            // extension, not an item id. Example: ".txt" becomes the pattern "%.txt". With
            // several, the last one read wins.
            string query = "SELECT Document.IdData FROM FamilyItem " +
                           "INNER JOIN FamilyItem_Document ON FamilyItem.Id = FamilyItem_Document.IdFamilyItem " +
                           "INNER JOIN Document ON FamilyItem_Document.IdDocument = Document.Id " +
                           "WHERE FamilyItem.IdManufacturer = @IdManufacturer AND (FechaBaja IS NULL OR FechaBaja = '') " +
                           "AND Document.Name LIKE @Extension AND FamilyItem.Id = @IdItem";

            var parameters = new Dictionary<string, object>
            {
                { "@IdManufacturer", idFabricante },
                { "@Extension", "%" + extension },
                { "@IdItem", idItem }
            };
            try
            {
                using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(query, parameters))
                {
                    if (reader != null && reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            guid = (Guid)reader["IdData"];
                        }
                    }
                }
            }
            catch (Exception)
            {
                guid = Guid.Empty;
            }

            return guid;
        }

        /// <summary>
        /// get a list with the images for the types
        /// </summary>
        /// <param name="familyTypes"></param>
        /// <returns></returns>
        public static List<ManageFamilyTypes> GetImagesTipos(List<ManageFamilyTypes> familyTypes)
        {
            var where = string.Empty;
            var app = new AppCore();

            // Every type first receives the same empty bitmap instance, so types without a stored
            // thumbnail still show an image.
            var emptyBitMap = app.ByteArrayToBitmapImage2(null, string.Empty);

            foreach (var item in familyTypes)
            {
                if (item.IdImage != null)
                {
                    if (item.IdImage.HasValue)
                    {
                        where += "OR IdImage = '" + item.IdImage.ToString() + "' ";
                    }
                }

                item.Image = emptyBitMap;
            }

            if (!string.IsNullOrEmpty(where))
            {
                System.Data.DataTable dT = Conexiones.ConsultaSql("SELECT DISTINCT Thumbnail, IdImage FROM Image_Thumbnail WHERE (" + where.Remove(0, 2) + ")");
                if (dT != null && dT.Rows.Count > 0)
                {
                    // Each thumbnail row is applied to every type that shares its IdImage. Column
                    // positions follow the SELECT: 0 is Thumbnail and 1 is IdImage.
                    foreach (System.Data.DataRow row in dT.Rows)
                    {
                        foreach (var item in familyTypes)
                        {
                            if (item.IdImage != null)
                            {
                                if (item.IdImage.HasValue)
                                {
                                    if ((Guid)row.ItemArray[1] == item.IdImage.Value)
                                    {
                                        var bitmap = app.ByteArrayToBitmapImage2((byte[])row.ItemArray[0], string.Empty);
                                        // A bitmap that cannot be built leaves the empty
                                        // placeholder in place. The list passed in is changed and
                                        // returned.
                                        if (bitmap != null)
                                        {
                                            item.Image = bitmap;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return familyTypes;
        }

        /// <summary>
        /// get the favourite items
        /// </summary>
        /// <param name="idManufacturer">manufacturer id</param>
        /// <param name="idUser">id user that will ber filter</param>
        /// <returns></returns>
        public static List<Guid> GetFavouriteItemId(Guid idManufacturer, Guid idUser)
        {
            List<Guid> idsSource = new List<Guid>();
            // Returns the ids of items the user has linked in Users_FamilyItem for this
            // manufacturer, or an empty list when there are none.
            System.Data.DataTable dT = Conexiones.ConsultaSql("SELECT FamilyItem.Id FROM " +
                                                              "FamilyItem INNER JOIN Users_FamilyItem ON FamilyItem.Id = Users_FamilyItem.IdFamilyItem INNER JOIN Users ON Users_FamilyItem.IdUser = Users.Id " +
                                                              "WHERE Users.Id = '" + idUser + "' AND IdManufacturer = '" + idManufacturer + "'");
            if (dT != null && dT.Rows.Count > 0)
            {
                idsSource = dT.AsEnumerable()
                     .Select(row => row)
                     .Select(dr => dr.Field<Guid>("Id"))
                     .ToList();
            }

            return idsSource;
        }

        public static bool insertFavouriteItem(Guid idUser, Guid idItem)
        {
            bool insert = false;
            // Unlike InsertRelacionItemClass, no existence check precedes this insert.
            var query = "INSERT INTO Users_FamilyItem (IdUser, IdFamilyItem) VALUES (@IdUser, @IdFamilyItem)";
            var parameters = new Dictionary<string, object>
            {
                { "@IdUser", idUser },
                { "@IdFamilyItem", idItem }
            };

            try
            {
                using (var reader = AppCore.BdMelvilia.EjecutarConsulta(query, parameters))
                {
                    // Verificar si la consulta fue exitosa
                    if (reader != null && reader.RecordsAffected > 0)
                    {
                        insert = true;
                    }
                }
            }
            catch (Exception)
            {
            }

            return insert;
        }

        /// <summary>
        /// get the md5 bump image
        /// </summary>
        /// <param name="idItem"></param>
        /// <param name="nameMaterial"></param>
        /// <returns></returns>
        public static string GetMD5ImageMaterial(Guid idItem, string nameMaterial)
        {
            var md5 = "";
            // Reads the MD5 of the image referenced by Tipos.IdImageDocument for the item's type
            // with this name, using the first row; an empty string means none was found.
            var query = "SELECT Image.MD5 FROM Tipos " +
                "INNER JOIN Image ON Tipos.IdImageDocument = Image.Id " +
                "INNER JOIN FamilyItem_Tipos ON Tipos.Id = FamilyItem_Tipos.IdTipos WHERE " +
                "IdFamilyItem = @IdFamilyItem AND Tipos.Name = @Name";
            var parameters = new Dictionary<string, object>
            {
                { "@IdFamilyItem", idItem },
                { "@Name", nameMaterial }
            };

            try
            {
                using (var reader = AppCore.BdMelvilia.EjecutarConsulta(query, parameters))
                {
                    if (reader != null && reader.HasRows)
                    {
                        if (reader.Read())
                        {
                            md5 = reader["MD5"]?.ToString() ?? "";
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return md5;
        }

        /// <summary>
        /// get the binary of the image
        /// </summary>
        /// <param name="idItem"></param>
        /// <param name="nameMaterial"></param>
        /// <returns></returns>
        public static byte[] GetImageMaterial(Guid idItem, string nameMaterial)
        {
            byte[] bfile = null;
            // Same join as GetMD5ImageMaterial, extended to DocumentData, returning the raw bytes,
            // or null when nothing matches.
            var query = "SELECT Data FROM Tipos " +
                "INNER JOIN Image ON Tipos.IdImageDocument = Image.Id " +
                "INNER JOIN DocumentData ON Image.IdData = DocumentData.Id " +
                "INNER JOIN FamilyItem_Tipos ON Tipos.Id = FamilyItem_Tipos.IdTipos WHERE " +
                "IdFamilyItem = @IdFamilyItem AND Tipos.Name = @Name";
            var parameters = new Dictionary<string, object>
            {
                { "@IdFamilyItem", idItem },
                { "@Name", nameMaterial }
            };

            try
            {
                using (var reader = AppCore.BdMelvilia.EjecutarConsulta(query, parameters))
                {
                    if (reader != null && reader.HasRows)
                    {
                        if (reader.Read())
                        {
                            bfile = (byte[])reader["Data"];
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return bfile;
        }

        /// <summary>
        /// get the item Name
        /// </summary>
        /// <param name="idItem"></param>
        /// <returns></returns>
        public static string GetItemName(Guid idItem)
        {
            var nameItem = "";
            // Returns the stored Name without translation.
            var query = "SELECT FamilyItem.Name FROM FamilyItem WHERE Id = @IdFamilyItem";
            var parameters = new Dictionary<string, object>
            {
                { "@IdFamilyItem", idItem }
            };

            try
            {
                using (var reader = AppCore.BdMelvilia.EjecutarConsulta(query, parameters))
                {
                    if (reader != null && reader.HasRows)
                    {
                        if (reader.Read())
                        {
                            nameItem = reader["Name"]?.ToString() ?? "";
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return nameItem;
        }

        /// <summary>
        /// Deactivates all the versions of the item in the table FamilyItem_Document_Version (Estado = 0)
        /// </summary>
        /// <param name="manageFamilyItem1"></param>
        /// <returns></returns>
        internal static bool DesactivateAllVersions(ManageFamilyItem manageFamilyItem1)
        {
            var insert = false;
            // Sets Estado to 0 on every version row of the item, which hides it from Select and
            // SelectById until insertarFamilyItem_Document_Version sets estado back to 1 for a
            // version.
            string query = @"UPDATE FamilyItem_Document_Version SET Estado = 0 WHERE IdFamilyItem = @IdFamilyItem";
            var parameters = new Dictionary<string, object>
            {
                { "@IdFamilyItem", manageFamilyItem1.IdItem },
            };

            try
            {
                using (var reader = AppCore.BdMelvilia.EjecutarConsulta(query, parameters))
                {
                    if (reader != null && reader.RecordsAffected > 0)
                    {
                        insert = true;
                    }
                }
            }
            catch (Exception)
            {
            }

            return insert;
        }

        /// <summary>
        /// Check if in the database exist a family already added
        /// </summary>
        /// <param name="manageFamilyItem"></param>
        /// <returns></returns>
        internal static bool existeNombreFamilyItemYesgrupo(ManageFamilyItem manageFamilyItem)
        {
            var existeFamily = false;
            // True only when the first matching current document belongs to an item flagged
            // IsGroup. A NULL IsGroup makes the cast throw, which is caught and returns false.
            string nombre = "SELECT FamilyItem.IsGroup FROM FamilyItem INNER JOIN FamilyItem_Document ON FamilyItem_Document.IdFamilyItem = FamilyItem.Id INNER JOIN Document ON FamilyItem_Document.IdDocument = Document.Id WHERE Document.Name = @ItemName AND FamilyItem.IdManufacturer = @IdManufacturer";

            if (string.IsNullOrEmpty(manageFamilyItem.DocumentName))
            {
                // As in the other existence checks, an empty DocumentName is filled in from
                // DocumentRuta on the caller's object.
                manageFamilyItem.DocumentName = Path.GetFileName(manageFamilyItem.DocumentRuta);
            }

            var parameters = new Dictionary<string, object>
            {
                { "@ItemName", manageFamilyItem.DocumentName },
                { "@IdManufacturer", manageFamilyItem.IdManufacturer }
            };


            try
            {
                using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(nombre, parameters))
                {
                    if (reader != null && reader.HasRows)
                    {
                        if (reader.Read() && (bool)reader["IsGroup"])
                        {
                            existeFamily = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return existeFamily;
        }
    }
}

/*
 * Lists, opens, downloads and deletes the files attached to a family item.
 * SelectDocumentAttachments_ByFamily resolves the manufacturer's language through
 * cLanguage.getIdioma and runs a three-part UNION query. It turns each row into a
 * DocumentAttachment through NewAttachment, which also formats the size.
 * VisualiceDocumentAttachment and DownloadOnFolderDocumentAttachment use EstaDentro to check that
 * the target path stays inside its folder, ask Consultas.SaveDocument to write the stored data
 * there and then hand the file or folder to the shell. BorrarDocumento unlinks a family item from
 * its attachments and removes Attachment and DocumentData rows only for attachments that no other
 * family item still uses.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows.Forms;

namespace IxviRio.UpdateBIM.Core.Model.Repositories
{
    public class cDocumentAttachment
    {
        internal const string _SELECT = "SELECT FamilyItem_Attachment.Id, IdFamilyItem, Name, MD5, Size, Attachment.IdData FROM FamilyItem_Attachment " +
            "INNER JOIN Attachment ON FamilyItem_Attachment.IdAttachment = Attachment.Id ";

        public static Guid idManufacturer;

        /// <summary>
        /// Returns true whenever the query yields a reader, even with no rows. On an exception the
        /// error is shown, the method returns false and attachments holds whatever rows were read
        /// before the failure. The language filter comes from idManufacturer, while nameType only
        /// narrows the typed attachments.
        /// </summary>
        public static bool SelectDocumentAttachments_ByFamily(out List<DocumentAttachment> attachments, Guid idFamilyItem, Guid idManufacturer, string nameType = "")
        {
            bool ret = false;
            attachments = new List<DocumentAttachment>();

            string sSql = _SELECT;
            sSql += " WHERE IdFamilyItem = '" + idFamilyItem.ToString() + "'";

            // Guid.Empty is possible here when the manufacturer has neither a user default nor a
            // primary language; the language-matching branch then finds no row.
            Guid idIdioma = cLanguage.getIdioma(idManufacturer);

            Dictionary<string, object> parametros = null;
            if (String.IsNullOrEmpty(nameType))
            {
                // Three branches joined by UNION. The first takes attachments with a language row
                // for idIdioma that are not tied to any type. The second takes attachments with no
                // language row at all, found through the LEFT JOIN and the IS NULL test. The third
                // takes attachments tied to a type through Tipos_Attachment. UNION also drops
                // identical rows, which the join on FamilyItem_Tipos can repeat once per type of
                // the family item. The ORDER BY sorts the combined result by name.
                sSql = "SELECT FamilyItem_Attachment.Id, FamilyItem_Attachment.IdFamilyItem, FamilyItem_Attachment.Name, Attachment.MD5, Attachment.Size, Attachment.IdData, fi.IdManufacturer " +
                            "FROM FamilyItem_Attachment " +
                            "INNER JOIN Attachment ON Attachment.Id = FamilyItem_Attachment.IdAttachment " +
                            "INNER JOIN FamilyItem fi ON FamilyItem_Attachment.IdFamilyItem = fi.Id " +
                            "INNER JOIN FamilyItem_Attachment_Languages ON FamilyItem_Attachment_Languages.IdFamilyItem_Attachment = FamilyItem_Attachment.Id " +
                            "WHERE FamilyItem_Attachment.IdFamilyItem = '" + idFamilyItem.ToString() + "' AND " +
                            "FamilyItem_Attachment_Languages.IdLanguage = '" + idIdioma.ToString() + "' " +
                            "AND FamilyItem_Attachment.Id not IN(SELECT ta.IdFamilyItem_Attachment FROM Tipos_Attachment ta) " +
                            " UNION " +
                            "SELECT FamilyItem_Attachment.Id, FamilyItem_Attachment.IdFamilyItem, FamilyItem_Attachment.Name, Attachment.MD5, Attachment.Size, Attachment.IdData, fi2.IdManufacturer " +
                            "FROM FamilyItem_Attachment " +
                            "INNER JOIN Attachment ON Attachment.Id = FamilyItem_Attachment.IdAttachment " +
                            "INNER JOIN FamilyItem fi2 ON FamilyItem_Attachment.IdFamilyItem = fi2.Id " +
                            "LEFT JOIN FamilyItem_Attachment_Languages ON FamilyItem_Attachment_Languages.IdFamilyItem_Attachment = FamilyItem_Attachment.Id " +
                            "WHERE FamilyItem_Attachment.IdFamilyItem = '" + idFamilyItem.ToString() + "'  " +
                            "AND FamilyItem_Attachment_Languages.IdLanguage IS NULL " +
                            "AND FamilyItem_Attachment.Id not IN (SELECT ta.IdFamilyItem_Attachment FROM Tipos_Attachment ta) " +
                            " UNION " +
                            "SELECT FamilyItem_Attachment.Id, FamilyItem_Attachment.IdFamilyItem, FamilyItem_Attachment.Name, Attachment.MD5, Attachment.Size, Attachment.IdData, fi2.IdManufacturer " +
                                "FROM FamilyItem_Attachment " +
                                "INNER JOIN Attachment ON Attachment.Id = FamilyItem_Attachment.IdAttachment " +
                                "INNER JOIN FamilyItem fi2 ON FamilyItem_Attachment.IdFamilyItem = fi2.Id " +
                                "INNER JOIN Tipos_Attachment ta ON FamilyItem_Attachment.Id = ta.IdFamilyItem_Attachment " +
                                "INNER JOIN FamilyItem_Tipos fit ON fi2.Id = fit.IdFamilyItem " +
                                "INNER JOIN Tipos t ON ta.IdTipo = t.Id WHERE FamilyItem_Attachment.IdFamilyItem = '" + idFamilyItem.ToString() + "'" +
                            " ORDER BY FamilyItem_Attachment.Name ASC";

            } else
            {
                // Same three branches, except that the typed part keeps only attachments whose
                // type is named nameType; the untyped parts are returned whatever nameType is.
                sSql = "SELECT FamilyItem_Attachment.Id, FamilyItem_Attachment.IdFamilyItem, FamilyItem_Attachment.Name, Attachment.MD5, Attachment.Size, " +
                            "Attachment.IdData, fi.IdManufacturer FROM FamilyItem_Attachment " +
                            "INNER JOIN Attachment ON Attachment.Id = FamilyItem_Attachment.IdAttachment " +
                            "INNER JOIN FamilyItem fi ON FamilyItem_Attachment.IdFamilyItem = fi.Id " +
                            "INNER JOIN FamilyItem_Attachment_Languages ON FamilyItem_Attachment_Languages.IdFamilyItem_Attachment = FamilyItem_Attachment.Id " +
                            "WHERE FamilyItem_Attachment.IdFamilyItem = '" + idFamilyItem.ToString() + "' AND " +
                            "FamilyItem_Attachment_Languages.IdLanguage = '" + idIdioma.ToString() + "' " +
                            "AND FamilyItem_Attachment.Id not IN(SELECT ta.IdFamilyItem_Attachment FROM Tipos_Attachment ta) " +
                            " UNION " +
                            "SELECT FamilyItem_Attachment.Id, FamilyItem_Attachment.IdFamilyItem, FamilyItem_Attachment.Name, Attachment.MD5, Attachment.Size, " +
                            "Attachment.IdData, fi2.IdManufacturer FROM FamilyItem_Attachment " +
                            "INNER JOIN Attachment ON Attachment.Id = FamilyItem_Attachment.IdAttachment " +
                            "INNER JOIN FamilyItem fi2 ON FamilyItem_Attachment.IdFamilyItem = fi2.Id " +
                            "LEFT JOIN FamilyItem_Attachment_Languages ON FamilyItem_Attachment_Languages.IdFamilyItem_Attachment = FamilyItem_Attachment.Id " +
                            "WHERE FamilyItem_Attachment.IdFamilyItem = '" + idFamilyItem.ToString() + "'  " +
                            "AND FamilyItem_Attachment_Languages.IdLanguage IS NULL " +
                            "AND FamilyItem_Attachment.Id not IN (SELECT ta.IdFamilyItem_Attachment FROM Tipos_Attachment ta) " +
                            " UNION " +
                            "SELECT FamilyItem_Attachment.Id, FamilyItem_Attachment.IdFamilyItem, FamilyItem_Attachment.Name, Attachment.MD5, Attachment.Size, " +
                                "Attachment.IdData, fi2.IdManufacturer FROM FamilyItem_Attachment " +
                            "INNER JOIN Attachment ON Attachment.Id = FamilyItem_Attachment.IdAttachment " +
                                "INNER JOIN FamilyItem fi2 ON FamilyItem_Attachment.IdFamilyItem = fi2.Id " +
                                "INNER JOIN Tipos_Attachment ta ON FamilyItem_Attachment.Id = ta.IdFamilyItem_Attachment " +
                                "INNER JOIN FamilyItem_Tipos fit ON fi2.Id = fit.IdFamilyItem " +
                                "INNER JOIN Tipos t ON ta.IdTipo = t.Id WHERE FamilyItem_Attachment.IdFamilyItem = '" + idFamilyItem.ToString() + "'" +
                            " AND t.Name = @NameType ORDER BY FamilyItem_Attachment.Name ASC";
                // Only this branch has a placeholder, so parametros stays null when nameType is
                // empty.
                parametros = new Dictionary<string, object>
                {
                    { "@NameType", nameType }
                };
            }

            try
            {
                using(SqlDataReader dr = AppCore.BdMelvilia.EjecutarConsulta(sSql, parametros, false))
                {
                    if (dr != null)
                    {
                        while (dr.Read())
                        {
                            attachments.Add(NewAttachment(dr));
                        }
                        ret = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Mensajes.MostrarError(ex);
            }
            return ret;
        }

        private static DocumentAttachment NewAttachment(SqlDataReader reader)
        {
            // Size is formatted with decimal units and integer division: 2500 gives "2 KB" and
            // 3400000 gives "3 MB". The bounds are strict, so values up to 1000, exactly 1000000,
            // and from 1000000000 up fall to the last branch; for example, 1000000 gives "1000000
            // Bytes".
            int sizeBytes = (int)Conversion.DbNullToNull(reader["Size"]);
            string size = "";
            if (sizeBytes > 1000 && sizeBytes < 1000000)
            {
                size = (sizeBytes / 1000).ToString() + " KB";
            }
            else if (sizeBytes > 1000000 && sizeBytes < 1000000000)
            {
                size = (sizeBytes / 1000000).ToString() + " MB";
            }
            else
            {
                size = sizeBytes.ToString() + " Bytes";
            }
            
            return new DocumentAttachment
            {
                Id = (Guid)Conversion.DbNullToNull(reader["Id"]),
                IdFamilyItem = (Guid)Conversion.DbNullToNull(reader["IdFamilyItem"]),
                MD5 = (string)Conversion.DbNullToNull(reader["MD5"]),
                Name = (string)Conversion.DbNullToNull(reader["Name"]),
                Size = size,
                IdData = (Guid)Conversion.DbNullToNull(reader["IdData"]),
                IdManufacturer = (Guid)Conversion.DbNullToNull(reader["IdManufacturer"])
            };
        }


        /// <summary>
        /// Saves the attachment into the family folder and opens it with the program the system
        /// associates with its extension. The file goes into a subfolder named after the
        /// manufacturer when that name is known. Nothing is opened when the save fails or no file
        /// appears at the expected path.
        /// </summary>
        public static void VisualiceDocumentAttachment(Guid idData, string nombreArchivo, Guid idManufacturer)
        {
            //Download file on local temp folder
            string tempLocation = Conexiones.FamilyFolder + "\\";
            // Kept as the outer bound for the check below, because tempLocation may be extended
            // with the manufacturer name.
            string baseLocation = tempLocation;

            List<Manage.Model.ManageManufacturer> lst;
            if(Manage.Model.Repositories.cManageManufacturer.Select(out lst, idManufacturer, false, true))
            {
                if (lst.Count > 0)
                {
                    if (!String.IsNullOrEmpty(lst[0].Name))
                    {
                        tempLocation = System.IO.Path.Combine(tempLocation, lst[0].Name);
                    }
                }
            }

            // Both the manufacturer subfolder and the file name must resolve inside their parent.
            // A name such as "..\x.pdf" resolves to the folder above, fails the test and ends the
            // method with an error message before anything is written.
            if (!EstaDentro(baseLocation, tempLocation) ||
                (!String.IsNullOrEmpty(nombreArchivo) && !EstaDentro(tempLocation, System.IO.Path.Combine(tempLocation, nombreArchivo))))
            {
                Mensajes.MostrarError(Conversion.Idioma("Error al abrir el archivo: ") + nombreArchivo);
                return;
            }
            
            // Writes the stored data for idData to tempLocation under nombreArchivo; the file is
            // opened only when this reports success.
            if (Consultas.SaveDocument(idData, tempLocation, nombreArchivo, "Data", "DocumentData", "Id"))
            {
                if (!String.IsNullOrEmpty(tempLocation) && !String.IsNullOrEmpty(nombreArchivo))
                {
                    string fullPath = System.IO.Path.Combine(tempLocation, nombreArchivo);

                    if (System.IO.File.Exists(fullPath))
                    {
                        // UseShellExecute makes the system open the file with its associated
                        // application rather than start it as an executable.
                        ProcessStartInfo pi = new ProcessStartInfo
                        {
                            FileName = fullPath,
                            UseShellExecute = true
                        };

                        try
                        {
                            Process.Start(pi);
                        }
                        catch (Exception)
                        {
                            Mensajes.MostrarError(Conversion.Idioma("Error al abrir el archivo: ") + fullPath);
                        }                      
                    }
                }
            }
        }

        /// <summary>
        /// Lets the user pick a folder, saves the attachment there and opens the folder in the
        /// system file browser. Cancelling the dialog or getting an empty path ends the method
        /// without writing anything.
        /// </summary>
        public static void DownloadOnFolderDocumentAttachment(Guid idData, string nombreArchivo, Guid idManufacturer)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                DialogResult result = dialog.ShowDialog();
                if (result == DialogResult.OK && !String.IsNullOrEmpty(dialog.SelectedPath))
                {
                    string downLoadFolder = dialog.SelectedPath;
                    // An empty file name skips the containment check, as it does in
                    // VisualiceDocumentAttachment.
                    if (!String.IsNullOrEmpty(nombreArchivo) && !EstaDentro(downLoadFolder, System.IO.Path.Combine(downLoadFolder, nombreArchivo)))
                    {
                        Mensajes.MostrarError(Conversion.Idioma("Error al abrir el archivo: ") + nombreArchivo);
                        return;
                    }
                    if (Consultas.SaveDocument(idData, downLoadFolder, nombreArchivo, "Data", "DocumentData", "Id"))
                    {
                        try
                        {
                            // With UseShellExecute and the "open" verb, a folder path is shown in
                            // the system's file browser.
                            ProcessStartInfo startInfo = new ProcessStartInfo
                            {
                                FileName = downLoadFolder,
                                UseShellExecute = true,
                                Verb = "open"
                            };

                            Process.Start(startInfo);
                        }
                        catch (Exception)
                        {
                            Mensajes.MostrarError(Conversion.Idioma("Could not open the folder: ") + downLoadFolder);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns true when ruta, once resolved, is carpeta itself or lies beneath it. GetFullPath
        /// resolves relative parts such as "..". Both paths end with exactly one backslash before
        /// the prefix test, so a sibling that shares a prefix is rejected: carpeta "C:\A" and ruta
        /// "C:\AB\f" become "C:\A\" and "C:\AB\f\", which do not match. The comparison ignores
        /// case.
        /// </summary>
        private static bool EstaDentro(string carpeta, string ruta)
        {
            string raiz = System.IO.Path.GetFullPath(carpeta).TrimEnd('\\', '/') + "\\";
            string destino = System.IO.Path.GetFullPath(ruta).TrimEnd('\\', '/') + "\\";
            return destino.StartsWith(raiz, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Removes every attachment link of idItem and deletes the attachment and its stored data
        /// only where this item was the sole user. For example, an attachment linked to items X and
        /// Y survives when X is deleted and loses only X's link, while one linked to X alone is
        /// removed entirely. An error is shown to the user and stops the remaining steps.
        /// </summary>
        internal static void BorrarDocumento(Guid idItem)
        {
            string sql = "Select IdAttachment FROM FamilyItem_Attachment WHERE IdFamilyItem = '" + idItem.ToString() + "'";

            List<Guid> idsAttachment = new List<Guid>();
            try
            {
                using (SqlDataReader dr = AppCore.BdMelvilia.EjecutarConsulta(sql))
                {
                    if (dr != null)
                    {
                        while (dr.Read())
                        {
                            idsAttachment.Add((Guid)Conversion.DbNullToNull(dr["IdAttachment"]));
                        }
                    }
                }

                // Reference counts are taken before the links are deleted; afterwards an
                // attachment used only by idItem would count 0, and this test for exactly 1 would
                // miss it.
                List<Guid> idselimnar = new List<Guid>();
                foreach (Guid item in idsAttachment)
                {
                    sql = "Select Count(*) AS ids FROM FamilyItem_Attachment WHERE IdAttachment = '" + item.ToString() + "'";
                    using (SqlDataReader dr = AppCore.BdMelvilia.EjecutarConsulta(sql))
                    {
                        if (dr != null)
                        {
                            if (dr.HasRows)
                            {
                                dr.Read();
                                if ((Int32)dr["ids"] == 1)
                                {
                                    idselimnar.Add(item);
                                }
                            }
                        }
                    }
                }
                // Unlinks idItem from all its attachments, including those still shared with other
                // items.
                Consultas.Borrar(idItem, "FamilyItem_Attachment", "IdFamilyItem");
                foreach (Guid item in idselimnar)
                {
                    // IdData is read before the Attachment row is deleted, because that row is
                    // where the data id is found. When no row is returned, idData stays Guid.Empty
                    // and that value is passed to Borrar.
                    sql = "Select IdData FROM Attachment WHERE Id = '" + item.ToString() + "'";
                    Guid idData = Guid.Empty;
                    using (SqlDataReader dr = AppCore.BdMelvilia.EjecutarConsulta(sql))
                    {
                        if (dr != null)
                        {
                            if (dr.HasRows)
                            {
                                if (dr.Read())
                                {
                                    idData = (Guid)Conversion.DbNullToNull(dr["IdData"]);
                                }
                            }
                        }
                    }
                    Consultas.Borrar(idData, "DocumentData", "Id");
                    Consultas.Borrar(item, "Attachment", "Id");
                }
            }
            catch (Exception ex)
            {
                Mensajes.MostrarError(ex);
            }
        }
    }
}

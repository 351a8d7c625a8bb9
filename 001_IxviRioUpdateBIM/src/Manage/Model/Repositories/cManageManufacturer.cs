/*
 * Loads and saves manufacturer records for the manage screens, along with their members, storage
 * and user-count rate tiers, images and language settings. Select builds its query from the
 * caller's mode and the current user's authorization, and NuevoManufacturer maps each row.
 * NuevoManufacturer leaves usage totals at zero and the image empty; GetMB, GetUsers and
 * GetImagesManufacturer fill those in afterwards. Name, slug, image and per-manufacturer
 * default-language lookups are kept in static dictionaries that this class never empties. Insertar
 * and Update first check that the name is unique and may store a new image before they write the
 * row.
 */
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Core.Model;
using IxviRio.UpdateBIM.Core.Model.Repositories;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Windows.Media.Imaging;

namespace IxviRio.UpdateBIM.Manage.Model.Repositories
{
    public class cManageManufacturer
    {             
        /// <summary>
        /// Query for the manager view. For a public manufacturer, IsAdmin and IsOwner both come
        /// from the global Users.IsAdmin flag of the joined user. IsFreeRateMB and IsFreeRateUsers
        /// are the strings 'true' or 'false', set from whether the tier's Price is 0. The WHERE
        /// clause is appended by Select, so the string ends with a space.
        /// </summary>
        public const string _SELECT_GESTOR = "SELECT DISTINCT Manufacturer.Id, Manufacturer.Name, Manufacturer.IsPublic, CASE WHEN Manufacturer.IsPublic = 'true' THEN Users.IsAdmin ELSE UsersManufacturer.IsAdmin END AS IsAdmin, CASE WHEN Manufacturer.IsPublic = 'true' THEN Users.IsAdmin ELSE UsersManufacturer.IsOwner END AS IsOwner, Manufacturer.IdImage, CASE WHEN RateMB.Price = 0  THEN 'true' ELSE 'false' END IsFreeRateMB, RateMB.MBMin, RateMB.MBMax, RateMB.Name AS RateMBName, CASE WHEN RateUsers.Price = 0  THEN 'true' ELSE 'false' END IsFreeRateUsers ,RateUsers.UsersMin, RateUsers.UsersMax, RateUsers.Name AS RateUsersName, Manufacturer.Slug FROM Manufacturer INNER JOIN UsersManufacturer ON Manufacturer.Id = UsersManufacturer.IdManufacturer INNER JOIN Users ON UsersManufacturer.IdUser = Users.Id INNER JOIN RateMB ON Manufacturer.IdRateMB = RateMB.Id INNER JOIN RateUsers ON Manufacturer.IdRateUsers = RateUsers.Id ";
        /// <summary>
        /// General query. It matches _SELECT_GESTOR except that a public manufacturer always
        /// reports IsAdmin and IsOwner as 'false', whatever the joined user's flags are. DISTINCT
        /// collapses the rows that repeat because of the one-row-per-member UsersManufacturer join.
        /// </summary>
        public const string _SELECT = "  SELECT DISTINCT Manufacturer.Id, Manufacturer.Name, Manufacturer.IsPublic, CASE WHEN Manufacturer.IsPublic = 'true' THEN 'false' ELSE UsersManufacturer.IsAdmin END AS IsAdmin, CASE WHEN Manufacturer.IsPublic = 'true' THEN 'false' ELSE UsersManufacturer.IsOwner END AS IsOwner, Manufacturer.IdImage, CASE WHEN RateMB.Price = 0  THEN 'true' ELSE 'false' END IsFreeRateMB, RateMB.MBMin, RateMB.MBMax, RateMB.Name AS RateMBName, CASE WHEN RateUsers.Price = 0  THEN 'true' ELSE 'false' END IsFreeRateUsers,RateUsers.UsersMin, RateUsers.UsersMax, RateUsers.Name AS RateUsersName, Manufacturer.Slug FROM Manufacturer INNER JOIN UsersManufacturer ON Manufacturer.Id = UsersManufacturer.IdManufacturer INNER JOIN Users ON UsersManufacturer.IdUser = Users.Id INNER JOIN RateMB ON Manufacturer.IdRateMB = RateMB.Id INNER JOIN RateUsers ON Manufacturer.IdRateUsers = RateUsers.Id  ";
        public static bool Select(out List<ManageManufacturer> lstSistemas, Guid guid, bool gestor, bool todos)
        {
            bool res = false;
            string sql = _SELECT;
            lstSistemas = new List<ManageManufacturer>();

            // The manager mode needs an authorized user. Without one, the method returns false at
            // once and the out list stays empty.
            if (gestor && !todos)
            {
                sql = _SELECT_GESTOR;
                if (Revit.App._esAutorizado)
                {
                    sql = sql + "WHERE (Manufacturer.IsPublic = 'false' AND Users.Id = '" + Revit.App._idUser.ToString() + "' AND UsersManufacturer.IsAdmin = 'true')";
                }
                else
                {
                    return false;
                }
            }
            else if (!gestor && !todos)
            {
                // An unauthorized user in normal mode sees only the public manufacturers.
                if (Revit.App._esAutorizado)
                {
                    sql = sql + "WHERE((Manufacturer.IsPublic = 'false' AND Users.Id = '" + Revit.App._idUser.ToString() + "') OR(Manufacturer.IsPublic = 'true'))";
                }
                else
                {
                    sql += "WHERE Manufacturer.IsPublic = 'true'";
                }
            }

            // A default (empty) Guid means "no id filter". Any other value narrows the result to
            // that one manufacturer.
            if (!guid.Equals(default(Guid)))
            {
                sql = sql + " AND Manufacturer.Id = '" + guid.ToString() + "' ";
            }

            try
            {
                using (SqlDataReader readerf = AppCore.BdMelvilia.EjecutarConsulta(sql, null))
                {
                    if (readerf != null)
                    {
                        // Each row becomes one ManageManufacturer. A cast error in
                        // NuevoManufacturer lands in the catch, which leaves res false and keeps
                        // only the rows added before the failure.
                        while (readerf.Read())
                        {
                            lstSistemas.Add(NuevoManufacturer(readerf));
                        }

                        res = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Mensajes.MostrarError(ex);
            }

            return res;
        }

        /// <summary>
        /// Holds names only after a successful read. An id that is not found is queried again on
        /// every call.
        /// </summary>
        private static Dictionary<Guid, string> nameManufacturerById = new Dictionary<Guid, string>();
        /// <summary>
        /// Returns the cached name when there is one. Otherwise it reads the Name column, caches it
        /// and returns true; on no row or an error, name is "" and the result is false.
        /// </summary>
        public static bool SelectNameById(out string name, Guid guid)
        {
            bool res = false;
            if (nameManufacturerById.ContainsKey(guid))
            {
                name = nameManufacturerById[guid];
                return true;
            }
            name = "";
            string sql = "SELECT Name FROM Manufacturer WHERE Id = @Id";

            Dictionary<string, object> dict = new Dictionary<string, object>()
            {
                { "@Id", guid },
            };

            try
            {
                using (SqlDataReader readerf = AppCore.BdMelvilia.EjecutarConsulta(sql, dict))
                {
                    if (readerf != null && readerf.HasRows && readerf.Read())
                    {
                        // A null column value falls back to "", so the cache never holds null.
                        name = readerf["Name"]?.ToString() ?? "";
                        res = true;

                        nameManufacturerById[guid] = name;
                    }
                }
            }
            catch (Exception ex)
            {
                Mensajes.MostrarError(ex);
            }

            return res;
        }

        /// <summary>
        /// Slug counterpart of nameManufacturerById, filled the same way by SelectSlugById.
        /// </summary>
        private static Dictionary<Guid, string> slugManufacturerById = new Dictionary<Guid, string>();
        /// <summary>
        /// Same flow as SelectNameById, applied to the Slug column.
        /// </summary>
        public static bool SelectSlugById(out string slug, Guid guid)
        {
            bool res = false;
            if (slugManufacturerById.ContainsKey(guid))
            {
                slug = slugManufacturerById[guid];
                return true;
            }

            slug = "";
            string sql = "SELECT Slug FROM Manufacturer WHERE Id = @Id";

            Dictionary<string, object> dict = new Dictionary<string, object>()
            {
                { "@Id", guid },
            };

            try
            {
                using (SqlDataReader readerf = AppCore.BdMelvilia.EjecutarConsulta(sql, dict))
                {
                    if (readerf != null && readerf.HasRows && readerf.Read())
                    {
                        slug = readerf["Slug"]?.ToString() ?? "";
                        res = true;

                        slugManufacturerById[guid] = slug;
                    }
                }
            }
            catch (Exception ex)
            {
                Mensajes.MostrarError(ex);
            }

            return res;
        }

        /// <summary>
        /// Caches decoded BitmapImage objects. Later calls get the same instance back, not a fresh
        /// decode.
        /// </summary>
        private static Dictionary<Guid, BitmapImage> imageManufacturerById = new Dictionary<Guid, BitmapImage>();
        /// <summary>
        /// Follows the manufacturer's IdImage through Image to DocumentData and decodes the stored
        /// bytes. On no row or an error, image is an empty BitmapImage and the result is false, and
        /// nothing is cached.
        /// </summary>
        public static bool SelectImageByIdManufacturer(out BitmapImage image, Guid guid)
        {
            bool res = false;
            if (imageManufacturerById.ContainsKey(guid))
            {
                image = imageManufacturerById[guid];
                return true;
            }

            image = new BitmapImage();
            string sql = "SELECT data FROM DocumentData INNER JOIN Image ON DocumentData.Id = Image.IdData INNER JOIN Manufacturer ON Image.Id = Manufacturer.IdImage WHERE Manufacturer.Id = @Id";

            Dictionary<string, object> dict = new Dictionary<string, object>()
            {
                { "@Id", guid },
            };

            try
            {
                using (SqlDataReader readerf = AppCore.BdMelvilia.EjecutarConsulta(sql, dict))
                {
                    if (readerf != null && readerf.HasRows && readerf.Read())
                    {
                        // ByteArrayToBitmapImage2 is an instance method, so a throwaway AppCore is
                        // created just to call it.
                        AppCore cAppCore = new AppCore();
                        image = cAppCore.ByteArrayToBitmapImage2((byte[])readerf["data"], string.Empty);
                        res = true;

                        imageManufacturerById[guid] = image;
                    }
                }
            }
            catch (Exception ex)
            {
                Mensajes.MostrarError(ex);
            }

            return res;
        }

        /// <summary>
        /// Runs the manager-mode Select, which already limits rows to private manufacturers the
        /// user administers. It then returns the first of those where the user is also owner. If
        /// none match, manufacturerId stays Guid.Empty and the result is false.
        /// </summary>
        public static bool SelectMyManufacturer(out Guid manufacturerId)
        {
            bool res = false;
            manufacturerId = Guid.Empty;

            if (Select(out var lstSistemas, Guid.Empty, true, false))
            {
                foreach (var item in lstSistemas)
                {
                    // IsOwner is a bool?, whose ToString gives "True", "False" or "" for null.
                    // TryParse turns that back into a bool, and the empty case is skipped.
                    if (bool.TryParse(item.IsOwner.ToString() ?? "", out var admin))
                    {
                        if (admin && !item.IsPublic)
                        {
                            manufacturerId = item.Id;
                            return true;
                        }
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Collects the email of each UsersManufacturer member of the manufacturer. A null email
        /// becomes "". Returns true when a reader came back, even if the list is empty.
        /// </summary>
        public static bool SelectUsersInManufacturer(out List<string> emailsUsuarios, Guid guid)
        {
            bool res = false;
            emailsUsuarios = new List<string>();
            string sql = "SELECT email from Users INNER JOIN UsersManufacturer ON Users.Id = UsersManufacturer.IdUser WHERE IdManufacturer = '" + guid.ToString() + "'";

            try
            {
                using (SqlDataReader readerf = AppCore.BdMelvilia.EjecutarConsulta(sql, null))
                {
                    if (readerf != null)
                    {
                        while (readerf.Read())
                        {
                            emailsUsuarios.Add(readerf["email"]?.ToString() ?? "");
                        }

                        res = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Mensajes.MostrarError(ex);
            }

            return res;
        }

        /// <summary>
        /// Maps one reader row. The non-nullable casts throw on a DB null, so Id, Name, IsPublic,
        /// the rate columns and Slug must be present. IsAdmin, IsOwner and IdImage go through
        /// Conversion.DbNullToNull before their nullable casts.
        /// </summary>
        private static ManageManufacturer NuevoManufacturer(SqlDataReader reader)
        {
            // MB and Users start at 0, and ImagePath and Image start empty. GetMB, GetUsers and
            // GetImagesManufacturer fill them in later. The IsFree fields stay strings, which
            // those methods compare case-insensitively to "FALSE".
            return new ManageManufacturer()
            {
                Id = (Guid)reader["Id"],
                Name = (string)reader["Name"],
                IsPublic = (bool)reader["IsPublic"],
                IsAdmin = (bool?)Conversion.DbNullToNull(reader["IsAdmin"]),
                IsOwner = (bool?)Conversion.DbNullToNull(reader["IsOwner"]),
                IdImage = (Guid?)Conversion.DbNullToNull(reader["IdImage"]),
                ImagePath = string.Empty,
                Image = new BitmapImage(),
                MB = 0,
                Users = 0,
                MBMin = (int)reader["MBMin"],
                MBMax = (int)reader["MBMax"],
                RateMBName = (string)reader["RateMBName"],
                IsFreeRateMB = (string)reader["IsFreeRateMB"],
                UsersMin = (int)reader["UsersMin"],
                UsersMax = (int)reader["UsersMax"],
                RateUsersName = (string)reader["RateUsersName"],
                IsFreeRateUsers = (string)reader["IsFreeRateUsers"],
                Slug = (string)reader["Slug"]
            };
        }

        /// <summary>
        /// Writes Name, IsPublic and IdImage for the row with this Id. It writes only when
        /// Consultas.claveUnica accepts the name with the record's own Id passed in. A rejected
        /// name returns false without writing.
        /// </summary>
        public static bool Update(ref ManageManufacturer manageManufacturer)
        {
            bool res = Consultas.claveUnica("Manufacturer", "Name", manageManufacturer.Name, true, manageManufacturer.Id);
            if (res)
            {
                // A non-empty ImagePath stores a new image first. If InsertDataImage returns
                // Guid.Empty, the existing IdImage is kept and written back unchanged.
                if (manageManufacturer.ImagePath != null && !string.IsNullOrEmpty(manageManufacturer.ImagePath))
                {
                    Guid idimage = Consultas.InsertDataImage(manageManufacturer.ImagePath);
                    if (!idimage.Equals(Guid.Empty))
                    {
                        manageManufacturer.IdImage = idimage;
                    }
                }

                string sql;
                Dictionary<string, object> dict;
                sql = "UPDATE Manufacturer set Name = @Name, IsPublic = @IsPublic, IdImage = @IdImage WHERE Id = @Id";
                // A null IdImage must be sent as DBNull.Value so the parameter clears the column
                // instead of being left unset.
                dict = new Dictionary<string, object>()
                {
                    { "@Id", manageManufacturer.Id },
                    { "@Name", manageManufacturer.Name },
                    { "@IsPublic", manageManufacturer.IsPublic },
                    { "@IdImage", manageManufacturer.IdImage==null?DBNull.Value: manageManufacturer.IdImage }
                };

                try
                {
                    res = AppCore.BdMelvilia.EjecutarComando(sql, dict, true);
                }
                catch (Exception)
                {
                    Mensajes.MostrarError(Conversion.Idioma("Se ha producido un error y no se ha podido actualizar el registro."));
                    res = false;
                }
            }

            return res;
        }

        /// <summary>
        /// An empty or null email falls back to AppCore.getUser(). If several rows match, the last
        /// row read decides. Errors are swallowed and give false.
        /// </summary>
        public static bool IsUserAdmin(string email = "")
        {
            if (string.IsNullOrEmpty(email))
                email = AppCore.getUser();
            bool res = false;
            string sql = "SELECT IsAdmin FROM Users where email = @email ";

            Dictionary<string, object> dict = new Dictionary<string, object>()
            {
                { "@email", email ?? "" },
            };

            try
            {
                using (SqlDataReader readerf = AppCore.BdMelvilia.EjecutarConsulta(sql, dict))
                {
                    if (readerf != null)
                    {
                        while (readerf.Read())
                        {
                            res = (bool)readerf["IsAdmin"];
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return res;
        }

        /// <summary>
        /// Looks up the user's id from the email, then reads the IsAdmin flag of that user's
        /// membership row. With no membership row or an error, the result is false.
        /// </summary>
        public static bool IsUserAdminManufacturer(Guid id, string email)
        {
            bool res = false;
            string sql = "SELECT IsAdmin FROM UsersManufacturer where IdManufacturer = '" + id.ToString() + "' AND IdUser = '" + cManageUsers.GetIdUserByEmail(email).ToString() + "'";

            try
            {
                using (SqlDataReader readerf = AppCore.BdMelvilia.EjecutarConsulta(sql, null))
                {
                    if (readerf != null)
                    {
                        while (readerf.Read())
                        {
                            res = (bool)readerf["IsAdmin"];
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return res;
        }

        /// <summary>
        /// Same uniqueness check and image upload as Update, but claveUnica gets false and
        /// Guid.Empty because there is no existing row to exclude. Id is not part of the INSERT
        /// column list.
        /// </summary>
        public static bool Insertar(ManageManufacturer manageManufacturer)
        {
            bool res = Consultas.claveUnica("Manufacturer", "Name", manageManufacturer.Name, false, Guid.Empty);
            if (res)
            {
                if (manageManufacturer.ImagePath != null && !string.IsNullOrEmpty(manageManufacturer.ImagePath))
                {
                    Guid idimage = Consultas.InsertDataImage(manageManufacturer.ImagePath);
                    if (!idimage.Equals(Guid.Empty))
                    {
                        manageManufacturer.IdImage = idimage;
                    }
                }

                string sql;
                Dictionary<string, object> dict;
                sql = "INSERT INTO Manufacturer (Name, IsPublic, IdImage) VALUES (@Name, @IsPublic, @IdImage)";
                dict = new Dictionary<string, object>()
                {
                    { "@Name", manageManufacturer.Name },
                    { "@IsPublic", manageManufacturer.IsPublic },
                    { "@IdImage", manageManufacturer.IdImage  == null ? DBNull.Value : manageManufacturer.IdImage }
                };

                try
                {
                    using (SqlDataReader readerf = AppCore.BdMelvilia.EjecutarConsulta(sql, dict))
                    {
                        // Success is judged by RecordsAffected on the reader. If no row is
                        // inserted, the user sees the localized error and the method returns
                        // false.
                        if (readerf != null && readerf.RecordsAffected > 0)
                        {
                            res = true;
                        }
                        else
                        {
                            Mensajes.MostrarError(Conversion.Idioma("Se ha producido un error y no se ha podido insertar el registro correctamente."));
                            res = false;
                        }
                    }
                }
                catch (Exception)
                {
                    Mensajes.MostrarError(Conversion.Idioma("Se ha producido un error y no se ha podido insertar el registro correctamente."));
                    res = false;
                }
            }

            return res;
        }

        /// <summary>
        /// Gives every manufacturer the same shared placeholder image, then replaces it with a
        /// square thumbnail when Image_Thumbnail has one for its IdImage. The list is changed in
        /// place and also returned.
        /// </summary>
        public static List<ManageManufacturer> GetImagesManufacturer(List<ManageManufacturer> manageManufacturers)
        {
            string where = string.Empty;
            AppCore cAppCore = new AppCore();
            BitmapImage emptyimage = cAppCore.ByteArrayToBitmapImage2(null, string.Empty);
            foreach (ManageManufacturer item in manageManufacturers)
            {
                // Builds a chain such as "OR IdImage = 'a' OR IdImage = 'b' ". The later Remove(0,
                // 2) strips the leading "OR" to give " IdImage = 'a' OR IdImage = 'b' ".
                if (item.IdImage != null)
                {
                    where = where + "OR IdImage = '" + item.IdImage.ToString() + "' ";
                }

                // The placeholder is assigned before any lookup, so manufacturers with no IdImage
                // or no thumbnail row keep it.
                item.Image = emptyimage;
            }

            // When no manufacturer has an IdImage, the query is skipped entirely.
            if (!string.IsNullOrEmpty(where))
            {
                string sql = "SELECT DISTINCT Thumbnail, IdImage FROM Image_Thumbnail WHERE (" + where.Remove(0, 2) + ")";
                var consulta = Conexiones.ConsultaSql(sql);

                if (consulta != null && consulta.Rows.Count > 0)
                {
                    foreach (DataRow row in consulta.Rows)
                    {
                        foreach (ManageManufacturer manageManufacturer in manageManufacturers)
                        {
                            // Column 1 is IdImage and column 0 is the thumbnail bytes, in the
                            // SELECT order. Every manufacturer that shares the same IdImage gets
                            // the image.
                            if (manageManufacturer.IdImage != null && manageManufacturer.IdImage != null && (Guid)row.ItemArray[1] == manageManufacturer.IdImage)
                            {
                                var img = cAppCore.ByteArrayToBitmapSquareImage2((byte[])row.ItemArray[0]);

                                // A null conversion result leaves the placeholder in place.
                                if (img != null)
                                {
                                    manageManufacturer.Image = img;
                                }
                            }
                        }
                    }
                }
            }

            return manageManufacturers;
        }

        /// <summary>
        /// Removes the user's membership row. Only if a row was actually deleted does it count the
        /// members left and pass that count to cManageUsers.ActualizaNumeroUsuarios. Errors during
        /// the delete are swallowed and give false.
        /// </summary>
        public static bool DeleteUserManufacturer(Guid id, string email, ManageManufacturer manageManufacturer)
        {
            bool res = false;
            string sql = "DELETE FROM UsersManufacturer where IdManufacturer = '" + id.ToString() + "' AND IdUser = '" + cManageUsers.GetIdUserByEmail(email).ToString() + "'";

            try
            {
                using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(sql, null))
                {
                    if (reader != null)
                    {
                        if (reader != null && reader.RecordsAffected > 0)
                        {
                            res = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            if (res)
            {
                sql = "SELECT DISTINCT IdUser FROM UsersManufacturer INNER JOIN Users ON UsersManufacturer.IdUser = Users.Id INNER JOIN Manufacturer ON UsersManufacturer.IdManufacturer = Manufacturer.Id where UsersManufacturer.IdManufacturer = '" + id.ToString() + "'";
                // num starts at -1 and goes up once per remaining member. For example, three
                // remaining members pass 2, and none pass -1.
                int num = -1;

                try
                {
                    using (SqlDataReader readerff = AppCore.BdMelvilia.EjecutarConsulta(sql, null))
                    {
                        if (readerff != null)
                        {
                            while (readerff.Read())
                            {
                                num++;
                            }
                        }
                    }

                    cManageUsers.ActualizaNumeroUsuarios(email, manageManufacturer, num);
                }
                catch (Exception ex)
                {
                    Mensajes.MostrarError(ex);
                }
            }

            return res;
        }

        /// <summary>
        /// Fills MB with the manufacturer's stored data in whole megabytes. If the storage rate is
        /// not free, it then replaces MBMin, MBMax and RateMBName with the tier whose range
        /// contains that MB. All errors are swallowed, leaving earlier values in place.
        /// </summary>
        public static void GetMB(ManageManufacturer manageManufacturer)
        {
            // The inner UNION sums DATALENGTH over four sources: current document versions
            // (FechaBaja null or ''), attachments, item images, and type images or bump images.
            // Each part divides by 1048576 with integer division, so 3,000,000 bytes counts as 2,
            // and an empty part counts as 0. The outer SUM adds the parts.
            string sq = "SELECT SUM(MB) AS MB FROM ( SELECT CASE WHEN SUM(DATALENGTH(data)) / 1048576 IS NULL THEN 0 ELSE SUM(DATALENGTH(data)) / 1048576 END AS MB FROM Manufacturer INNER JOIN FamilyItem ON Manufacturer.Id = FamilyItem.IdManufacturer INNER JOIN FamilyItem_Document_Version ON FamilyItem.Id = FamilyItem_Document_Version.IdFamilyItem INNER JOIN Document ON FamilyItem_Document_Version.IdDocument = Document.Id INNER JOIN DocumentData ON Document.IdData = DocumentData.Id WHERE Manufacturer.Id = '" + manageManufacturer.Id.ToString() + "' AND(FamilyItem_Document_Version.FechaBaja IS NULL OR FamilyItem_Document_Version.FechaBaja = '') UNION SELECT CASE WHEN SUM(DATALENGTH(data)) / 1048576 IS NULL THEN 0 ELSE SUM(DATALENGTH(data)) / 1048576 END AS MB FROM Manufacturer INNER JOIN FamilyItem ON Manufacturer.Id = FamilyItem.IdManufacturer INNER JOIN FamilyItem_Attachment ON FamilyItem.Id = FamilyItem_Attachment.IdFamilyItem INNER JOIN Attachment ON FamilyItem_Attachment.IdAttachment = Attachment.Id INNER JOIN DocumentData ON Attachment.IdData = DocumentData.Id WHERE Manufacturer.Id = '" + manageManufacturer.Id.ToString() + "' UNION SELECT CASE WHEN SUM(DATALENGTH(data)) / 1048576 IS NULL THEN 0 ELSE SUM(DATALENGTH(data)) / 1048576 END AS MB FROM Manufacturer INNER JOIN FamilyItem ON Manufacturer.Id = FamilyItem.IdManufacturer INNER JOIN FamilyItem_Image ON FamilyItem.Id = FamilyItem_Image.IdFamilyItem INNER JOIN Image ON FamilyItem_Image.IdImage = Image.Id INNER JOIN DocumentData ON Image.IdData = DocumentData.Id WHERE Manufacturer.Id = '" + manageManufacturer.Id.ToString() + "' UNION SELECT CASE WHEN SUM(DATALENGTH(data)) / 1048576 IS NULL THEN 0 ELSE SUM(DATALENGTH(data)) / 1048576 END AS MB FROM Manufacturer INNER JOIN FamilyItem ON Manufacturer.Id = FamilyItem.IdManufacturer INNER JOIN FamilyItem_Tipos ON FamilyItem.Id = FamilyItem_Tipos.IdFamilyItem INNER JOIN Tipos ON FamilyItem_Tipos.IdTipos = Tipos.Id INNER JOIN Image ON Tipos.IdImageDocument = Image.Id OR Tipos.IdImageBumpDocument = Image.Id INNER JOIN DocumentData ON Image.IdData = DocumentData.Id WHERE Manufacturer.Id = '" + manageManufacturer.Id.ToString() + "' ) megas";

            try
            {
                using (SqlDataReader readerf = AppCore.BdMelvilia.EjecutarConsulta(sq, null))
                {
                    if (readerf != null && readerf.HasRows)
                    {
                        // The reader is closed inside the loop, so only the first row's value is
                        // kept.
                        while (!readerf.IsClosed && readerf.Read())
                        {
                            manageManufacturer.MB = (long?)Conversion.DbNullToNull(readerf["MB"]);
                            readerf.Close();
                        }
                    }
                }

                // IsFreeRateMB holds the 'true' or 'false' string from the select query. ToUpper
                // makes the comparison ignore case. A null value throws here and the catch
                // swallows it.
                if (manageManufacturer.IsFreeRateMB.ToUpper() == "FALSE")
                {
                    // Picks the tier whose range holds MB. For example, MB 150 with tiers 0–100
                    // and 101–500 selects 101–500. With no matching tier, the values from
                    // NuevoManufacturer stay.
                    sq = "SELECT RateMB.MBMin, RateMB.MBMax, RateMB.Name AS RateMBName FROM RateMB WHERE RateMB.MBMin <= " + manageManufacturer.MB.ToString() + " AND RateMB.MBMax >= " + manageManufacturer.MB.ToString();

                    using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(sq, null))
                    {
                        if (reader != null && reader.HasRows)
                        {
                            while (!reader.IsClosed && reader.Read())
                            {
                                manageManufacturer.MBMin = (int)reader["MBMin"];
                                manageManufacturer.MBMax = (int)reader["MBMax"];
                                manageManufacturer.RateMBName = (string)reader["RateMBName"];
                                reader.Close();
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sets Users to the number of member emails. When the users rate is not free, it then
        /// replaces UsersMin, UsersMax and RateUsersName with the tier whose range contains that
        /// count, the same way GetMB does for storage.
        /// </summary>
        public static void GetUsers(ManageManufacturer manageManufacturer)
        {
            SelectUsersInManufacturer(out var emailsUsuarios, manageManufacturer.Id);

            // SelectUsersInManufacturer always assigns a new list, so this check passes even after
            // a failed query, and Users then becomes 0.
            if (emailsUsuarios != null)
            {
                try
                {
                    manageManufacturer.Users = emailsUsuarios.Count;

                    if (manageManufacturer.IsFreeRateUsers.ToUpper() == "FALSE")
                    {
                        string sq = "SELECT RateUsers.UsersMin, RateUsers.UsersMax, RateUsers.Name AS RateUsersName FROM RateUsers WHERE RateUsers.UsersMin <= " + manageManufacturer.Users.ToString() + " AND RateUsers.UsersMax >= " + manageManufacturer.Users.ToString();

                        using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(sq, null))
                        {
                            if (reader != null && reader.HasRows)
                            {
                                while (!reader.IsClosed && reader.Read())
                                {
                                    manageManufacturer.UsersMin = (int)reader["UsersMin"];
                                    manageManufacturer.UsersMax = (int)reader["UsersMax"];
                                    manageManufacturer.RateUsersName = (string)reader["RateUsersName"];
                                    reader.Close();
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Builds a Favourites entry that is not backed by a row: Guid.Empty for Id and IdImage, a
        /// localized name and an embedded resource image.
        /// </summary>
        public static ManageManufacturer createManufacturerFavourite()
        {
            BitmapImage image = AppCore.LoadBitmapImageResource("Images.Favourite_Manufacturer.png");

            ManageManufacturer manageManufacturer = new ManageManufacturer();
            manageManufacturer.Id = Guid.Empty;
            manageManufacturer.IdImage = Guid.Empty;
            manageManufacturer.Name = Conversion.Idioma("Favoritos");
            manageManufacturer.Image = image;
            return manageManufacturer;
        }

        /// <summary>
        /// Same kind of row-less entry for "all manufacturers". Image is left as the
        /// ManageManufacturer default.
        /// </summary>
        public static ManageManufacturer createManufacturerViewAll()
        {
            ManageManufacturer manageManufacturer = new ManageManufacturer();
            manageManufacturer.Id = Guid.Empty;
            manageManufacturer.IdImage = Guid.Empty;
            manageManufacturer.Name = Conversion.Idioma("Todos los fabricantes");
            return manageManufacturer;
        }

        /// <summary>
        /// Lists the languages linked to a manufacturer, with their IsPrimary flags. No rows or an
        /// error give an empty list, never null.
        /// </summary>
        public static List<Language> GetLanguagesManufacturer(Guid idManufacturer)
        {
            List<Language> languages = new List<Language>();
            
            string sql = "SELECT Languages.Id, Languages.Name, Languages.ISO, Manufacturer_Language.IsPrimary FROM Languages INNER JOIN Manufacturer_Language ON Languages.Id = Manufacturer_Language.Id_Language WHERE Manufacturer_Language.Id_Manufacturer = '" + idManufacturer.ToString() + "'";

            try
            {
                using (SqlDataReader readerf = AppCore.BdMelvilia.EjecutarConsulta(sql, null))
                {
                    if (readerf != null && readerf.HasRows)
                    {
                        while (readerf.Read())
                        {
                            languages.Add(NuevoLanguage(readerf));
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return languages;
        }

        private static Language NuevoLanguage(SqlDataReader reader)
        {
            return new Language()
            {
                Id = (Guid)reader["Id"],
                Name = (string)reader["Name"],
                ISO = (string)reader["ISO"],
                IsPrimary = (bool)reader["IsPrimary"]
            };
        }

        /// <summary>
        /// Default language per manufacturer for the user that getUserByEmail returns for an empty
        /// email. It is keyed only by manufacturer id, and Guid.Empty is stored when the user has
        /// no row.
        /// </summary>
        internal static Dictionary<Guid, Guid> languagesUser = new Dictionary<Guid, Guid>();
        /// <summary>
        /// Answers from languagesUser when possible. Otherwise it queries and caches the result,
        /// including Guid.Empty when there is no row, so a missing setting is not queried again. An
        /// error returns Guid.Empty without caching it.
        /// </summary>
        public static Guid GetLanguagesManufacturerUserDefault(Guid idManufacturer)
        {
            Guid idLanguage = Guid.Empty;
            if (languagesUser.ContainsKey(idManufacturer))
            {
                return languagesUser[idManufacturer];
            }
            else
            {
                string sql = "SELECT IdLanguage FROM UsersManufacturer_Language WHERE IdManufacturer = '" + idManufacturer.ToString() + "' AND IdUser = '" + cManageUsers.getUserByEmail("").Id.ToString() + "'";

                try
                {
                    using (SqlDataReader readerf = AppCore.BdMelvilia.EjecutarConsulta(sql, null))
                    {
                        if (readerf != null && readerf.HasRows)
                        {
                            if (readerf.Read())
                            {
                                // A DB null IdLanguage is stored as Guid.Empty, the same as a
                                // missing row.
                                idLanguage = (readerf["IdLanguage"] == DBNull.Value) ? Guid.Empty : (Guid)readerf["IdLanguage"];
                            }
                        }

                        languagesUser[idManufacturer] = idLanguage;
                    }
                }
                catch (Exception)
                {
                }

                return idLanguage;
            }
        }

        /// <summary>
        /// Inserts or updates the user's language row for the manufacturer in a single IF NOT
        /// EXISTS batch. The cache is updated only when rows were affected, so
        /// GetLanguagesManufacturerUserDefault returns the new value without querying again.
        /// </summary>
        public static bool SetLanguagesManufacturerUserDefault(Guid idManufacturer, Guid idLanguage)
        {
            ManageUsers user = cManageUsers.getUserByEmail("");
            string sql = "IF NOT EXISTS (SELECT 1 FROM UsersManufacturer_Language WHERE IdUser = '" + user.Id.ToString() + "' AND IdManufacturer = '" + idManufacturer.ToString() + "') " +
                 "BEGIN " +
                 "INSERT INTO UsersManufacturer_Language (IdUser,IdManufacturer,IdLanguage) VALUES ('" + user.Id.ToString() + "','" + idManufacturer.ToString() + "','" + idLanguage.ToString() + "') " +
                 "END " +
                 "ELSE " +
                 "UPDATE UsersManufacturer_Language SET IdLanguage = '" + idLanguage.ToString() + "' WHERE IdUser = '" + user.Id.ToString() + "' AND IdManufacturer = '" + idManufacturer.ToString() + "' ";

            try
            {
                using (SqlDataReader readerf = AppCore.BdMelvilia.EjecutarConsulta(sql, null))
                {
                    // RecordsAffected covers whichever branch ran, INSERT or UPDATE. A zero count
                    // or an error returns false and leaves the cache as it was.
                    if (readerf != null && readerf.RecordsAffected > 0)
                    {
                        languagesUser[idManufacturer] = idLanguage;
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }
    }
}

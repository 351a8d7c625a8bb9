/*
 * Reads and writes manufacturer records in the Melvilia database for the manage screens: listings
 * filtered by the current user's rights, single-field lookups, images, storage and user counts,
 * rate bands, membership removal and per-user default language. Every query goes through
 * AppCore.BdMelvilia with named parameters in a dictionary, except the thumbnail lookup, which
 * goes through Conexiones.ConsultaSql. The lookups by Id for name, slug and image, and the user's
 * default language per manufacturer, keep results in static dictionaries, so later calls return
 * without a query. List loading is staged: Select builds ManageManufacturer objects with MB and
 * Users at zero and a blank image, then GetMB, GetUsers and GetImagesManufacturer fill those in on
 * the same objects. Most methods report success as a bool and show errors through Mensajes rather
 * than throwing.
 */
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Core.Model.Repositories;
using IxviRio.UpdateBIM.Revit;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Media.Imaging;

namespace IxviRio.UpdateBIM.Manage.Model.Repositories
{
    /// <summary>
    /// All members are static, and the cache dictionaries are shared by every caller in the
    /// process.
    /// </summary>
    public class cManageManufacturer
    {
        #region Manufacturer
        /// <summary>
        /// Manager variant of the listing query: for a public manufacturer IsAdmin and IsOwner come
        /// from the user's global Users.IsAdmin flag, otherwise from the membership row. The rate
        /// flags come back as the strings 'true' or 'false', with 'true' when the band price is 0.
        /// It ends in a space so that a WHERE clause can be appended directly.
        /// </summary>
        public const string _SELECT_GESTOR = @"SELECT DISTINCT Manufacturer.Id, Manufacturer.Name, Manufacturer.IsPublic, CASE WHEN Manufacturer.IsPublic = 'true' THEN Users.IsAdmin ELSE UsersManufacturer.IsAdmin END AS IsAdmin, CASE WHEN Manufacturer.IsPublic = 'true' THEN Users.IsAdmin ELSE UsersManufacturer.IsOwner END AS IsOwner, Manufacturer.IdImage, CASE WHEN RateMB.Price = 0  THEN 'true' ELSE 'false' END IsFreeRateMB, RateMB.MBMin, RateMB.MBMax, RateMB.Name AS RateMBName, CASE WHEN RateUsers.Price = 0  THEN 'true' ELSE 'false' END IsFreeRateUsers ,RateUsers.UsersMin, RateUsers.UsersMax, RateUsers.Name AS RateUsersName, Manufacturer.Slug FROM Manufacturer INNER JOIN UsersManufacturer ON Manufacturer.Id = UsersManufacturer.IdManufacturer INNER JOIN Users ON UsersManufacturer.IdUser = Users.Id INNER JOIN RateMB ON Manufacturer.IdRateMB = RateMB.Id INNER JOIN RateUsers ON Manufacturer.IdRateUsers = RateUsers.Id ";
        /// <summary>
        /// General listing query: for a public manufacturer IsAdmin and IsOwner are always 'false',
        /// so only membership rows grant rights on private ones. The result columns are the same as
        /// in _SELECT_GESTOR, so NuevoManufacturer can read either one.
        /// </summary>
        public const string _SELECT = @"  SELECT DISTINCT Manufacturer.Id, Manufacturer.Name, Manufacturer.IsPublic, CASE WHEN Manufacturer.IsPublic = 'true' THEN 'false' ELSE UsersManufacturer.IsAdmin END AS IsAdmin, CASE WHEN Manufacturer.IsPublic = 'true' THEN 'false' ELSE UsersManufacturer.IsOwner END AS IsOwner, Manufacturer.IdImage, CASE WHEN RateMB.Price = 0  THEN 'true' ELSE 'false' END IsFreeRateMB, RateMB.MBMin, RateMB.MBMax, RateMB.Name AS RateMBName, CASE WHEN RateUsers.Price = 0  THEN 'true' ELSE 'false' END IsFreeRateUsers,RateUsers.UsersMin, RateUsers.UsersMax, RateUsers.Name AS RateUsersName, Manufacturer.Slug FROM Manufacturer INNER JOIN UsersManufacturer ON Manufacturer.Id = UsersManufacturer.IdManufacturer INNER JOIN Users ON UsersManufacturer.IdUser = Users.Id INNER JOIN RateMB ON Manufacturer.IdRateMB = RateMB.Id INNER JOIN RateUsers ON Manufacturer.IdRateUsers = RateUsers.Id  ";

        public static bool Select(out List<ManageManufacturer> lstSistemas, Guid guid = default(Guid), bool gestor = false, bool todos = false)
        {
            var resultado = false;
            string consulta = _SELECT;
            Dictionary<string, object> pars = new Dictionary<string, object>();
            lstSistemas = new List<ManageManufacturer>();

            if (gestor && !todos)
            {
                consulta = _SELECT_GESTOR;
                // App._esAutorizado and App._idUser must already be set before this runs. The user
                // id is passed as a parameter, not concatenated into the SQL.
                if (App._esAutorizado)
                {
                    consulta += "WHERE (Manufacturer.IsPublic = 'false' AND Users.Id = @IdUser AND UsersManufacturer.IsAdmin = 'true')";
                    pars["@IdUser"] = App._idUser;
                }
                else
                {
                    // Without authorization, manager mode returns false with an empty list and
                    // never touches the database.
                    return resultado;
                }
            }
            else if(!gestor && !todos)
            {
                // An authorized user sees the private manufacturers they belong to plus all public
                // ones.
                if (App._esAutorizado)
                {
                    consulta += "WHERE ((Manufacturer.IsPublic = 'false' AND Users.Id = @IdUser) OR(Manufacturer.IsPublic = 'true'))";
                    pars["@IdUser"] = App._idUser;
                }
                else
                {
                    // An anonymous user sees public manufacturers only, so no @IdUser parameter is
                    // needed.
                    consulta += "WHERE Manufacturer.IsPublic = 'true'";
                }
            }
          
            // A non-empty guid narrows the result to that one manufacturer by appending an AND
            // condition. Guid.Empty, the default, means no Id filter.
            if (!guid.Equals(Guid.Empty))
            {
                consulta += " AND Manufacturer.Id = @Id ";
                pars["@Id"] = guid;
            }

            try
            {
                // The reader is disposed by the using block after all rows have been read into the
                // list.
                using (var reader = AppCore.BdMelvilia.EjecutarConsulta(consulta, pars))
                {
                    if (reader != null)
                    {
                        while (reader.Read())
                        {
                            lstSistemas.Add(NuevoManufacturer(reader));
                        }
                        // Success is set only after every row was mapped, so a failed cast in
                        // NuevoManufacturer leaves it false and the list partly filled.
                        resultado = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are shown to the user and swallowed, so callers only see the false
                // return.
                Mensajes.MostrarError(ex);
            }
            return resultado;
        }

        /// <summary>
        /// Returns the manufacturer name for an Id, querying only on the first request and caching
        /// the result afterwards. When no row matches, name is "" and the result is false, and
        /// nothing is cached, so the next call queries again.
        /// </summary>
        public static bool SelectNameById(out string name, Guid guid)
        {
            var resultado = false;

            // A cache hit returns true without checking the database, so a rename made later in
            // this process is not reflected here.
            if (nameManufacturerById.ContainsKey(guid))
            {
                name = nameManufacturerById[guid];
                return true;
            }

            // The out parameter must be assigned before the try, because every path after this
            // point can return.
            name = "";
            string consulta = "SELECT Name FROM Manufacturer WHERE Id = @Id";
            Dictionary<string, object> pars = new Dictionary<string, object> { { "@Id", guid } };

            try
            {
                using (var reader = AppCore.BdMelvilia.EjecutarConsulta(consulta, pars))
                {
                    // Only the first row is used. HasRows guards against an empty result before
                    // Read is called.
                    if (reader != null && reader.HasRows && reader.Read())
                    {
                        name = reader["Name"]?.ToString() ?? "";
                        resultado = true;
                        // Only successful lookups are stored. Entries are never removed by this
                        // class.
                        nameManufacturerById[guid] = name;
                    }
                }
            }
            catch (Exception ex)
            {
                Mensajes.MostrarError(ex);
            }
            return resultado;
        }


        /// <summary>
        /// Works the same way as SelectNameById but for the Slug column, with its own cache in
        /// slugManufacturerById.
        /// </summary>
        public static bool SelectSlugById(out string slug, Guid guid)
        {
            var resultado = false;

            if (slugManufacturerById.ContainsKey(guid))
            {
                slug = slugManufacturerById[guid];
                return true;
            }

            slug = "";
            string consulta = "SELECT Slug FROM Manufacturer WHERE Id = @Id";
            Dictionary<string, object> pars = new Dictionary<string, object> { { "@Id", guid } };

            try
            {
                using (var reader = AppCore.BdMelvilia.EjecutarConsulta(consulta, pars))
                {
                    if (reader != null && reader.HasRows && reader.Read())
                    {
                        slug = reader["Slug"]?.ToString() ?? "";
                        resultado = true;
                        // As with names, only found slugs are cached, and they stay for the life
                        // of the process.
                        slugManufacturerById[guid] = slug;
                    }
                }
            }
            catch (Exception ex)
            {
                Mensajes.MostrarError(ex);
            }
            return resultado;
        }

        /// <summary>
        /// Loads the full-size image linked through Manufacturer.IdImage, then Image.IdData, then
        /// DocumentData, and caches the decoded BitmapImage by manufacturer Id. When there is no
        /// image or an error occurs, image is an empty BitmapImage and the result is false.
        /// </summary>
        public static bool SelectImageByIdManufacturer(out BitmapImage image, Guid guid)
        {
            var resultado = false;

            if (imageManufacturerById.ContainsKey(guid))
            {
                image = imageManufacturerById[guid];
                return true;
            }

            // A blank BitmapImage is used instead of null, so callers can bind the out value even
            // on failure.
            image = new BitmapImage();
            string consulta = "SELECT data FROM DocumentData INNER JOIN Image ON DocumentData.Id = Image.IdData INNER JOIN Manufacturer ON Image.Id = Manufacturer.IdImage WHERE Manufacturer.Id = @Id";
            Dictionary<string, object> pars = new Dictionary<string, object> { { "@Id", guid } };

            try
            {
                using (var reader = AppCore.BdMelvilia.EjecutarConsulta(consulta, pars))
                {
                    if (reader != null && reader.HasRows && reader.Read())
                    {
                        AppCore core = new AppCore();
                        // The raw bytes go to ByteArrayToBitmapImage2 with an empty second
                        // argument. A DBNull in data would fail this cast and end in the catch.
                        image = core.ByteArrayToBitmapImage2((byte[])reader["data"], string.Empty);
                        resultado = true;
                        imageManufacturerById[guid] = image;
                    }
                }
            }
            catch (Exception ex)
            {
                Mensajes.MostrarError(ex);
            }
            return resultado;
        }

        /// <summary>
        /// Finds the private manufacturer the current user owns. It reuses Select in manager mode,
        /// which already limits rows to private manufacturers where the user is an admin member,
        /// then returns the first one flagged as owner. Without authorization, Select returns false
        /// and this returns false with Guid.Empty.
        /// </summary>
        public static bool SelectMyManufacturer(out Guid manufacturerId)
        {
            var resultado = false;
            manufacturerId = Guid.Empty;

            List<ManageManufacturer> lstManufacturers;
            // Guid.Empty means no Id filter, and the flags true/false select manager mode.
            if(Select(out lstManufacturers, Guid.Empty, true, false))
            {
                foreach(ManageManufacturer man in lstManufacturers)
                {
                    bool isOwner = false;
                    // IsOwner is a bool?. A value gives "True" or "False", which bool.TryParse
                    // accepts. A null gives "", which fails to parse, so that row is skipped.
                    if (bool.TryParse(man.IsOwner.ToString() ?? "", out isOwner))
                    {
                        // IsPublic is checked again even though the manager query already filters
                        // on it. The first matching row wins, in whatever order the database
                        // returned.
                        if (isOwner && !man.IsPublic)
                        {
                            manufacturerId = man.Id;
                            return true;
                        }
                    }
                }
            }
            return resultado;
        }

        /// <summary>
        /// Collects the email of every member of a manufacturer. GetUsers uses the count of this
        /// list as the manufacturer's user total. The list is always assigned, and the result is
        /// true when the query ran, even with no members.
        /// </summary>
        public static bool SelectUsersInManufacturer(out List<string> emailsUsuarios, Guid guid)
        {
            var resultado = false;
            emailsUsuarios = new List<string>();
            string consulta = "SELECT email from Users INNER JOIN UsersManufacturer ON Users.Id = UsersManufacturer.IdUser WHERE IdManufacturer = @IdManufacturer";
            Dictionary<string, object> pars = new Dictionary<string, object> { { "@IdManufacturer", guid } };

            try
            {
                using (var reader = AppCore.BdMelvilia.EjecutarConsulta(consulta, pars))
                {
                    if (reader != null)
                    {
                        while (reader.Read())
                        {
                            emailsUsuarios.Add(reader["email"].ToString());
                        }
                        // As in Select, true means the reader was read to the end, not that any
                        // row was found.
                        resultado = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Mensajes.MostrarError(ex);
            }
            return resultado;
        }

        /// <summary>
        /// Maps one row of _SELECT or _SELECT_GESTOR. The direct casts require non-null Id, Name,
        /// IsPublic, rate bounds, rate names and Slug, or an InvalidCastException is thrown. Only
        /// IsAdmin, IsOwner and IdImage go through DbNullToNull. MB, Users and Image start empty so
        /// that GetMB, GetUsers and GetImagesManufacturer can fill them later.
        /// </summary>
        private static ManageManufacturer NuevoManufacturer(SqlDataReader reader)
        {
            return new ManageManufacturer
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
                Slug = (string)reader["Slug"],
            };
        }
        /// <summary>
        /// Saves the name, visibility and image of an existing manufacturer. The object is passed
        /// by ref so the caller keeps any new IdImage set during the call. It returns false when
        /// the name check fails or the command fails.
        /// </summary>
        public static bool Update(ref ManageManufacturer manageManufacturer)
        {
            // Consultas.claveUnica is called with the Id and true here, and with false and
            // Guid.Empty in Insertar. Nothing is written unless it returns true.
            var resultado = Consultas.claveUnica("Manufacturer", "Name", manageManufacturer.Name, true, manageManufacturer.Id);

            if (resultado)
            {
                // A non-empty ImagePath means a new image file to upload first. If the upload
                // returns Guid.Empty, the existing IdImage is kept and still written.
                if (manageManufacturer.ImagePath != null && !string.IsNullOrEmpty(manageManufacturer.ImagePath))
                {
                    var idImage = Consultas.InsertDataImage(manageManufacturer.ImagePath);
                    // IdImage is only replaced after the upload succeeded, so the UPDATE never
                    // links to an image row that does not exist.
                    if (idImage != Guid.Empty)
                    {
                        manageManufacturer.IdImage = idImage;
                    }
                }

                // Only Name, IsPublic and IdImage are updated. Rate bands and slug are left as
                // they are.
                string consulta = "UPDATE Manufacturer set Name = @Name, IsPublic = @IsPublic, IdImage = @IdImage WHERE Id = @Id";
                Dictionary<string, object> pars = new Dictionary<string, object>
                {
                    { "@Id", manageManufacturer.Id },
                    { "@Name", manageManufacturer.Name },
                    { "@IsPublic", manageManufacturer.IsPublic },
                    { "@IdImage", manageManufacturer.IdImage.HasValue ? (object)manageManufacturer.IdImage : DBNull.Value }
                };
                try
                {
                    // The result of EjecutarComando becomes the method result. A thrown error
                    // shows a localized message and returns false.
                    resultado = AppCore.BdMelvilia.EjecutarComando(consulta, pars);
                }
                catch (Exception)
                {
                    Mensajes.MostrarError(Conversion.Idioma("Se ha producido un error y no se ha podido actualizar el registro."));
                    resultado = false;
                }
            }

            return resultado;
        }

        /// <summary>
        /// Returns the global admin flag of a user, defaulting to the logged-in user when no email
        /// is given. Query errors are swallowed and give false.
        /// </summary>
        public static bool IsUserAdmin(string email = "")
        {
            // An empty or null email is replaced by AppCore.getUser(), so the no-argument call
            // checks the current user.
            if(string.IsNullOrEmpty(email))
            {
                email = AppCore.getUser();
            }
            var resultado = false;
            string consulta = "SELECT IsAdmin FROM Users where email = @Email ";
            Dictionary<string, object> pars = new Dictionary<string, object> { { "@Email", (object)email ?? DBNull.Value } };
            try
            {
                using (var reader = AppCore.BdMelvilia.EjecutarConsulta(consulta, pars))
                {
                    if (reader != null)
                    {
                        // If several rows match the email, the last row read decides the result.
                        // With no rows the result stays false.
                        while (reader.Read())
                        {
                            resultado = (bool)reader["IsAdmin"];
                        }
                    }
                }
            }
            catch(Exception ex)
            {
               
            }
            return resultado;
        }
        /// <summary>
        /// Returns the admin flag of a user's membership in one manufacturer. The email is first
        /// turned into a user id by cManageUsers.GetIdUserByEmail. No membership row, or any error,
        /// gives false.
        /// </summary>
        public static bool IsUserAdminManufacturer(Guid id, string email)
        {
            var resultado = false;
            string consulta = "SELECT IsAdmin FROM UsersManufacturer where IdManufacturer = @IdManufacturer AND IdUser = @IdUser";
            Dictionary<string, object> pars = new Dictionary<string, object>
            {
                { "@IdManufacturer", id },
                { "@IdUser", Core.Model.Repositories.cManageUsers.GetIdUserByEmail(email) }
            };
            try
            {
                using (var reader = AppCore.BdMelvilia.EjecutarConsulta(consulta, pars))
                {
                    if (reader != null)
                    {
                        // As in IsUserAdmin, the last row read wins if more than one membership
                        // row matches.
                        while (reader.Read())
                        {
                            resultado = (bool)reader["IsAdmin"];
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
            return resultado;
        }

        /// <summary>
        /// Creates a manufacturer with name, visibility and optional image, after the same name
        /// check and image upload as Update. It returns true only when the insert reported affected
        /// rows. The new row's Id is not read back into the object.
        /// </summary>
        public static bool Insertar(ManageManufacturer manageManufacturer)
        {
            // Guid.Empty is passed to claveUnica here because the record has no Id yet.
            var resultado = Consultas.claveUnica("Manufacturer", "Name", manageManufacturer.Name, false, Guid.Empty);
            if (resultado)
            {
                if (manageManufacturer.ImagePath != null && !string.IsNullOrEmpty(manageManufacturer.ImagePath))
                {
                    var idImage = Consultas.InsertDataImage(manageManufacturer.ImagePath);
                    if (idImage != Guid.Empty)
                    {
                        manageManufacturer.IdImage = idImage;
                    }
                }

                string consulta = "INSERT INTO Manufacturer (Name, IsPublic, IdImage) VALUES (@Name, @IsPublic, @IdImage)";
                Dictionary<string, object> pars = new Dictionary<string, object>
                {
                    { "@Name", manageManufacturer.Name },
                    { "@IsPublic", manageManufacturer.IsPublic },
                    { "@IdImage", manageManufacturer.IdImage.HasValue ? (object)manageManufacturer.IdImage : DBNull.Value }
                };
                try
                {
                    // The INSERT is run through EjecutarConsulta, so success is judged from
                    // RecordsAffected on the reader and not from a command result.
                    using (var reader = AppCore.BdMelvilia.EjecutarConsulta(consulta, pars))
                    {
                        // A null reader or zero affected rows shows the same localized error as an
                        // exception and returns false.
                        if (reader != null && reader.RecordsAffected > 0)
                        {
                            resultado = true;
                        }
                        else
                        {
                            Mensajes.MostrarError(Conversion.Idioma("Se ha producido un error y no se ha podido insertar el registro correctamente."));
                            resultado = false;
                        }
                    }
                }
                catch (Exception)
                {
                    Mensajes.MostrarError(Conversion.Idioma("Se ha producido un error y no se ha podido insertar el registro correctamente."));
                    resultado = false;
                }
            }
            return resultado;
        }


        /// <summary>
        /// Puts a thumbnail on each manufacturer in the list, in place, and returns the same list.
        /// Every entry first gets a shared default image. Then one query fetches the thumbnails for
        /// all IdImage values, and each row is matched back to every manufacturer that uses that
        /// image.
        /// </summary>
        public static List<ManageManufacturer> GetImagesManufacturer(List<ManageManufacturer> manageManufacturers)
        {
            string whereGuids = string.Empty;
            AppCore core = new AppCore();
            // Passing null bytes to ByteArrayToBitmapImage2 produces the default image. That one
            // instance is assigned to every manufacturer without a thumbnail.
            var imageDefault = core.ByteArrayToBitmapImage2(null, string.Empty);
            foreach (ManageManufacturer man in manageManufacturers)
            {
                if (man.IdImage != null && man.IdImage != null)
                {
                    if (man.IdImage != null)
                    {
                        // Builds a chain of OR conditions, one per manufacturer with an image.
                        // Example: two images give "OR IdImage = 'a' OR IdImage = 'b' ".
                        whereGuids += "OR IdImage = '" + man.IdImage.ToString() + "' ";
                    }
                }
                man.Image = imageDefault;
            }
            if(!string.IsNullOrEmpty(whereGuids))
            { 
                // Remove(0, 2) strips the leading "OR", so the example becomes " IdImage = 'a' OR
                // IdImage = 'b' " inside the parentheses. The query is skipped entirely when no
                // manufacturer has an image.
                System.Data.DataTable dtImagenes = Conexiones.ConsultaSql("SELECT DISTINCT Thumbnail, IdImage FROM Image_Thumbnail WHERE (" + whereGuids.Remove(0, 2) + ")");
                if (dtImagenes != null && dtImagenes.Rows.Count > 0)
                {
                    foreach (System.Data.DataRow fila in dtImagenes.Rows)
                    {
                        foreach (ManageManufacturer man in manageManufacturers)
                        {
                            if (man.IdImage != null && man.IdImage != null)
                            {
                                if (man.IdImage != null)
                                {
                                    // Column 1 is IdImage and column 0 is Thumbnail, following the
                                    // SELECT order. Manufacturers that share an image all receive
                                    // the same thumbnail.
                                    if ((System.Guid)fila.ItemArray[1] == man.IdImage.Value)
                                    {
                                        BitmapImage bitmapSquare = core.ByteArrayToBitmapSquareImage2((byte[])fila.ItemArray[0]);
                                        // If the square conversion returns null, the default image
                                        // set earlier stays in place.
                                        if (bitmapSquare != null)
                                        {
                                            man.Image = bitmapSquare;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return manageManufacturers;
        }

        /// <summary>
        /// Removes one user's membership from a manufacturer, then recounts the remaining members
        /// and passes that figure to cManageUsers.ActualizaNumeroUsuarios together with the email
        /// and manufacturer. Errors from the delete are swallowed and give false. The recount only
        /// runs when the delete removed at least one row.
        /// </summary>
        public static bool DeleteUserManufacturer(Guid id, string email, ManageManufacturer manageManufacturer)
        {
            var resultado = false;
            string consulta = "DELETE FROM UsersManufacturer where IdManufacturer = @IdManufacturer AND IdUser = @IdUser";
            Dictionary<string, object> pars = new Dictionary<string, object>
            {
                { "@IdManufacturer", id },
                { "@IdUser", Core.Model.Repositories.cManageUsers.GetIdUserByEmail(email) }
            };
            try
            {
                using (var reader = AppCore.BdMelvilia.EjecutarConsulta(consulta, pars))
                {
                    // RecordsAffected tells whether a membership row was actually deleted. A user
                    // who was not a member gives false.
                    if (reader != null && reader != null && reader.RecordsAffected > 0)
                    {
                        resultado = true;
                    }
                }
            }
            catch (Exception ex)
            {

            }

            // Skipping the recount on a failed delete avoids updating the user total when nothing
            // changed.
            if(resultado)
            {
                consulta = "SELECT DISTINCT IdUser FROM UsersManufacturer INNER JOIN Users ON UsersManufacturer.IdUser = Users.Id INNER JOIN Manufacturer ON UsersManufacturer.IdManufacturer = Manufacturer.Id where UsersManufacturer.IdManufacturer = @IdManufacturer";
                pars = new Dictionary<string, object> { { "@IdManufacturer", id } };
                // The counter starts at -1 and is incremented once per row, so the value passed on
                // is one less than the number of distinct members read. Example: 3 remaining
                // members gives 2, and no members leaves -1.
                var users = -1;
            
                try
                {
                    using (var reader = AppCore.BdMelvilia.EjecutarConsulta(consulta, pars))
                    {
                        if (reader != null)
                        {
                            while (reader.Read())
                            {
                                // Only the number of rows matters here; the IdUser values are not
                                // read.
                                users++; 
                            }                           
                        }
                    }
                    // This call happens inside the try, so a failure there is shown through
                    // Mensajes like a query error.
                    Core.Model.Repositories.cManageUsers.ActualizaNumeroUsuarios(email, manageManufacturer, users);
                }
                catch (Exception ex)
                {
                    Mensajes.MostrarError(ex);
                }

            }
            return resultado;
        }
        /// <summary>
        /// Computes the manufacturer's stored data in whole megabytes, then, for a paid MB rate,
        /// looks up the rate band that contains that size. Results are written onto the object
        /// passed in. Errors are swallowed and leave the earlier values.
        /// </summary>
        public static void GetMB( ManageManufacturer manageManufacturer)
        {
            
            // Four branches add up DATALENGTH of the binary data for active document versions,
            // attachments, item images, and type images or bump images. Each is divided by 1048576
            // with integer division, so 3,000,000 bytes gives 2. A branch with no rows gives 0
            // instead of NULL, and the outer SUM adds the four. Only document versions filter on
            // FechaBaja.
            string consulta = @"SELECT SUM(MB) AS MB
                                FROM (
                                    SELECT CASE WHEN SUM(DATALENGTH(data)) / 1048576 IS NULL THEN 0 ELSE SUM(DATALENGTH(data)) / 1048576 END AS MB FROM Manufacturer INNER JOIN FamilyItem ON Manufacturer.Id = FamilyItem.IdManufacturer INNER JOIN FamilyItem_Document_Version ON FamilyItem.Id = FamilyItem_Document_Version.IdFamilyItem INNER JOIN Document ON FamilyItem_Document_Version.IdDocument = Document.Id INNER JOIN DocumentData ON Document.IdData = DocumentData.Id WHERE Manufacturer.Id = @Id AND(FamilyItem_Document_Version.FechaBaja IS NULL OR FamilyItem_Document_Version.FechaBaja = '')
                                    UNION ALL
                                    SELECT CASE WHEN SUM(DATALENGTH(data)) / 1048576 IS NULL THEN 0 ELSE SUM(DATALENGTH(data)) / 1048576 END AS MB FROM Manufacturer INNER JOIN FamilyItem ON Manufacturer.Id = FamilyItem.IdManufacturer INNER JOIN FamilyItem_Attachment ON FamilyItem.Id = FamilyItem_Attachment.IdFamilyItem INNER JOIN Attachment ON FamilyItem_Attachment.IdAttachment = Attachment.Id INNER JOIN DocumentData ON Attachment.IdData = DocumentData.Id WHERE Manufacturer.Id = @Id
                                    UNION ALL
                                    SELECT CASE WHEN SUM(DATALENGTH(data)) / 1048576 IS NULL THEN 0 ELSE SUM(DATALENGTH(data)) / 1048576 END AS MB FROM Manufacturer INNER JOIN FamilyItem ON Manufacturer.Id = FamilyItem.IdManufacturer INNER JOIN FamilyItem_Image ON FamilyItem.Id = FamilyItem_Image.IdFamilyItem INNER JOIN Image ON FamilyItem_Image.IdImage = Image.Id INNER JOIN DocumentData ON Image.IdData = DocumentData.Id WHERE Manufacturer.Id = @Id
                                    UNION ALL
                                    SELECT CASE WHEN SUM(DATALENGTH(data)) / 1048576 IS NULL THEN 0 ELSE SUM(DATALENGTH(data)) / 1048576 END AS MB FROM Manufacturer INNER JOIN FamilyItem ON Manufacturer.Id = FamilyItem.IdManufacturer INNER JOIN FamilyItem_Tipos ON FamilyItem.Id = FamilyItem_Tipos.IdFamilyItem INNER JOIN Tipos ON FamilyItem_Tipos.IdTipos = Tipos.Id INNER JOIN Image ON Tipos.IdImageDocument = Image.Id OR Tipos.IdImageBumpDocument = Image.Id INNER JOIN DocumentData ON Image.IdData = DocumentData.Id WHERE Manufacturer.Id = @Id
                                    ) megas";
            Dictionary<string, object> pars = new Dictionary<string, object> { { "@Id", manageManufacturer.Id } };
            
            try
            {   using(var reader = AppCore.BdMelvilia.EjecutarConsulta(consulta, pars))
                {
                    if (reader != null && reader.HasRows)
                    {
                        // The reader is closed after the first row, which ends the loop once MB
                        // has been read.
                        while (!reader.IsClosed && reader.Read())
                        {
                            // MB is stored as a nullable long. A DBNull would give null, which the
                            // rate query then passes as DBNull.
                            manageManufacturer.MB = (long?)Conversion.DbNullToNull(reader["MB"]);
                            reader.Close();
                        }
                    }
                }
                // The comparison is case-insensitive through ToUpper. Free rates ("true") keep the
                // band loaded by Select. A null IsFreeRateMB, as on the objects built by
                // createManufacturerFavourite, throws here and is swallowed by the catch.
                if(manageManufacturer.IsFreeRateMB.ToUpper() == "FALSE")
                {
                    // Picks the band whose range includes MB at both ends. If ranges overlap, only
                    // the first row returned is used, because the reader is closed after it.
                    consulta = @"SELECT RateMB.MBMin, RateMB.MBMax, RateMB.Name AS RateMBName FROM RateMB WHERE RateMB.MBMin <= @MB AND RateMB.MBMax >= @MB";
                    pars = new Dictionary<string, object> { { "@MB", (object)manageManufacturer.MB ?? DBNull.Value } };
                
                    using (var reader = AppCore.BdMelvilia.EjecutarConsulta(consulta, pars))
                    {
                        if (reader != null && reader.HasRows)
                        {
                            // MBMin, MBMax and RateMBName are overwritten only when a band
                            // matches. Otherwise the values loaded with the manufacturer stay.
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
            catch (Exception ex)
            {
                
            }                       
        }

        /// <summary>
        /// Sets the manufacturer's member count, then, for a paid user rate, replaces the user band
        /// with the one that contains that count. Errors are swallowed.
        /// </summary>
        public static void GetUsers(ManageManufacturer manageManufacturer)
        {
            List<string> emailsUsuarios = new List<string>();
            // The out parameter always receives a new list, so the null check below passes even
            // when the query fails. In that case the count is 0.
            SelectUsersInManufacturer(out emailsUsuarios, manageManufacturer.Id);

            if (emailsUsuarios != null)
            {                
                
                try
                {
                    // The count is the number of membership rows returned by
                    // SelectUsersInManufacturer.
                    manageManufacturer.Users = emailsUsuarios.Count;
                
                    // As in GetMB, a case-insensitive "FALSE" marks a paid rate that needs the
                    // band recalculated.
                    if (manageManufacturer.IsFreeRateUsers.ToUpper() == "FALSE")
                    {
                        
                        // Example: 7 users matches a band with UsersMin 5 and UsersMax 10.
                        // Overlapping bands resolve to the first row read.
                        string consulta = @"SELECT RateUsers.UsersMin, RateUsers.UsersMax, RateUsers.Name AS RateUsersName FROM RateUsers WHERE RateUsers.UsersMin <= @Users AND RateUsers.UsersMax >= @Users";
                        Dictionary<string, object> pars = new Dictionary<string, object> { { "@Users", (object)manageManufacturer.Users ?? DBNull.Value } };

                        using (var reader = AppCore.BdMelvilia.EjecutarConsulta(consulta, pars))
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
                }catch(Exception ex)
                {

                }
            }
        }

        /// <summary>
        /// Builds the "Favoritos" entry shown next to real manufacturers: Id and IdImage are
        /// Guid.Empty, the name is localized and the icon is loaded from an embedded resource. No
        /// rate fields are set.
        /// </summary>
        public static ManageManufacturer createManufacturerFavourite()
        {
            BitmapImage bitmapSquare = AppCore.LoadBitmapImageResource("Images.Favourite_Manufacturer.png");
            return new ManageManufacturer
            {
                Id = Guid.Empty,
                IdImage = Guid.Empty,
                Name = Conversion.Idioma("Favoritos"),
                Image = bitmapSquare
            };
        }

        public static ManageManufacturer createManufacturerViewAll()
        {
            return new ManageManufacturer
            {
                Id = Guid.Empty,
                IdImage = Guid.Empty,
                Name = Conversion.Idioma("Todos los fabricantes")
            };
        }


        /// <summary>
        /// Lists the languages enabled for a manufacturer, with the IsPrimary flag taken from the
        /// link table. Errors are swallowed and give an empty or partial list.
        /// </summary>
        public static List<Core.Model.Language> GetLanguagesManufacturer(Guid idManufacturer)
        {
            List<Core.Model.Language> languages = new List<Core.Model.Language>();
            string consulta = @"SELECT Languages.Id, Languages.Name, Languages.ISO, Manufacturer_Language.IsPrimary FROM Languages INNER JOIN Manufacturer_Language ON Languages.Id = Manufacturer_Language.Id_Language WHERE Manufacturer_Language.Id_Manufacturer = @IdManufacturer";
            Dictionary<string, object> pars = new Dictionary<string, object> { { "@IdManufacturer", idManufacturer } };
            try
            {
                using (var reader = AppCore.BdMelvilia.EjecutarConsulta(consulta, pars))
                {
                    if (reader != null && reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            languages.Add(NuevoLanguage(reader));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return languages;
        }

        /// <summary>
        /// Maps one language row. All four columns are cast directly and must be non-null.
        /// </summary>
        private static Core.Model.Language NuevoLanguage(SqlDataReader reader)
        {
            return new Core.Model.Language
            {
                Id = (Guid)reader["Id"],
                Name = (string)reader["Name"],
                ISO = (string)reader["ISO"],
                IsPrimary = (bool)reader["IsPrimary"],
            };
        }

        /// <summary>
        /// Caches the logged-in user's default language per manufacturer Id. The key does not
        /// include the user, so the cached value belongs to whoever was logged in when it was
        /// stored. GetLanguagesManufacturerUserDefault and SetLanguagesManufacturerUserDefault both
        /// keep it up to date.
        /// </summary>
        internal static Dictionary<Guid, Guid> languagesUser = new Dictionary<Guid, Guid>();

        /// <summary>
        /// Returns the current user's chosen language for a manufacturer, or Guid.Empty when none
        /// is set. The first successful query is cached, including an empty result, so later calls
        /// never hit the database for that manufacturer.
        /// </summary>
        public static Guid GetLanguagesManufacturerUserDefault(Guid idManufacturer)
        {
            Guid primaryLanguage = Guid.Empty;
            // A cached Guid.Empty also counts as a hit, so a choice stored outside this process is
            // not picked up.
            if (languagesUser.ContainsKey(idManufacturer))
            {
                return languagesUser[idManufacturer];
            }
            string consulta = @"SELECT IdLanguage FROM UsersManufacturer_Language WHERE IdManufacturer = @IdManufacturer AND IdUser = @IdUser";
            Dictionary<string, object> pars = new Dictionary<string, object>
            {
                { "@IdManufacturer", idManufacturer },
                { "@IdUser", Core.Model.Repositories.cManageUsers.getUserByEmail().Id }
            };
            try
            {
                using (var reader = AppCore.BdMelvilia.EjecutarConsulta(consulta, pars))
                {
                    if (reader != null && reader.HasRows && reader.Read())
                    {
                        // A DBNull IdLanguage is treated the same as a missing row and gives
                        // Guid.Empty.
                        primaryLanguage = reader["IdLanguage"] == DBNull.Value ? Guid.Empty : (Guid)reader["IdLanguage"];                        
                    }
                    // The value is cached even when no row was found. If the query throws, nothing
                    // is cached and the next call tries again.
                    languagesUser[idManufacturer] = primaryLanguage;
                }
            }
            catch (Exception ex)
            {
            }
            return primaryLanguage;
        }

        /// <summary>
        /// Stores the user's default language for a manufacturer, inserting a row the first time
        /// and updating it afterwards, all in one batch. On success the cache is updated so Get
        /// returns the new value at once. It returns false on failure, with errors swallowed.
        /// </summary>
        public static bool SetLanguagesManufacturerUserDefault(Guid idManufacturer, Guid idLanguage)
        {
            var user = Core.Model.Repositories.cManageUsers.getUserByEmail();
            // IF NOT EXISTS chooses between INSERT and UPDATE on the server, so there is only one
            // round trip and the caller does not need to know whether a row exists.
            string consulta = @"IF NOT EXISTS (SELECT 1 FROM UsersManufacturer_Language WHERE IdUser = @IdUser AND IdManufacturer = @IdManufacturer) BEGIN INSERT INTO UsersManufacturer_Language (IdUser,IdManufacturer,IdLanguage) VALUES (@IdUser,@IdManufacturer,@IdLanguage) END ELSE UPDATE UsersManufacturer_Language SET IdLanguage = @IdLanguage WHERE IdUser = @IdUser AND IdManufacturer = @IdManufacturer ";
            Dictionary<string, object> pars = new Dictionary<string, object>
            {
                { "@IdUser", user.Id },
                { "@IdManufacturer", idManufacturer },
                { "@IdLanguage", idLanguage }
            };
            try
            {
                using (var reader = AppCore.BdMelvilia.EjecutarConsulta(consulta, pars))
                {
                    // The cache changes only when the database reported affected rows, so a failed
                    // write leaves the old cached value.
                    if (reader != null && reader.RecordsAffected > 0)
                    {
                        languagesUser[idManufacturer] = idLanguage;
                        return true; 
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return false;
        }


        #endregion Manufacturer

        /// <summary>
        /// Caches for SelectNameById and SelectSlugById, keyed by manufacturer Id. Only found
        /// values are added, and this class never removes them.
        /// </summary>
        private static Dictionary<Guid, string> nameManufacturerById = new Dictionary<Guid, string>();
        private static Dictionary<Guid, string> slugManufacturerById = new Dictionary<Guid, string>();
        /// <summary>
        /// Decoded full-size images from SelectImageByIdManufacturer. They are kept as shared
        /// BitmapImage instances, so every caller gets the same object.
        /// </summary>
        private static Dictionary<Guid, BitmapImage> imageManufacturerById = new Dictionary<Guid, BitmapImage>();
    }
}

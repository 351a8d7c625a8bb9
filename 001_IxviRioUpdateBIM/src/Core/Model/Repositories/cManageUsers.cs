/*
 * Reads and writes user records: lookups by id or email, creating a user from an email, linking a
 * user to a manufacturer with a billing record of the user count, and membership checks for the
 * current user. Email lookups go through the static users dictionary, which caches every user
 * found by getUserByEmail. GetIdUserByEmail, IsUserAuthorized and NewUserInManufacturer all
 * resolve users through that cache. When no email is given, the current user's email comes from
 * AppCore.getUser, and every query runs through the query helper on AppCore with named parameters.
 */
using IxviRio.UpdateBIM.Manage.Model;
using IxviRio.UpdateBIM.Manage.Model.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxviRio.UpdateBIM.Core.Model.Repositories
{
    public class cManageUsers
    {
        public const string _SELECT = "SELECT u.Id, u.Usuario, u.Email, u.Nombre, u.IdWordpress, u.IsAdmin, u.NumberManufacturerPermited, u.IsAuthorized FROM Users u";

        public static bool SelectUser(out ManageUsers manageUsers, Guid guid)
        {
            // Returns true whenever the query ran, even if no row matched, in which case
            // manageUsers is a new empty ManageUsers; with several rows, the last one wins.
            bool resultado = false;

            manageUsers = new ManageUsers();
            string select = _SELECT;

            select += " WHERE u.Id = @Id";

            Dictionary<string, object> vals = new Dictionary<string, object>
            {
                { "@Id", guid }
            };

            try
            {
                
                using (var reader = AppCore.BdMelvilia.EjecutarConsulta(select, vals))
                {
                    if (reader != null)
                    {
                        while (reader.Read())
                        {
                            manageUsers = NewUser(reader);
                        }

                        resultado = true;
                    }
                }
            }
            catch (Exception e)
            {
                Mensajes.MostrarError(e);
            }

            return resultado;
        }

        /// <summary>
        /// Caches users by the exact email string used for the lookup; keys compare
        /// case-sensitively. Only found users are stored, so a missing email queries the database
        /// on every call, and entries are never removed or refreshed.
        /// </summary>
        internal static Dictionary<string, ManageUsers> users = new Dictionary<string, ManageUsers>();

        internal static ManageUsers getUserByEmail(string email = "")
        {
            if (string.IsNullOrEmpty(email))
                email = AppCore.getUser();

            if(users.ContainsKey(email))
            {
                return users[email];
            }
            else
            {
                ManageUsers manageUsers = new ManageUsers();
                string query = _SELECT;

                query += " WHERE u.Email = @Email";

                Dictionary<string, object> vals = new Dictionary<string, object>
                {
                    { "@Email", email }
                };

                try
                {
                    using (var reader = AppCore.BdMelvilia.EjecutarConsulta(query, vals))
                    {
                        if (reader != null)
                        {
                            if (reader.Read())
                            {
                                manageUsers = NewUser(reader);
                                // A user is cached only after a row was read.
                                users[email] = manageUsers;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Mensajes.MostrarError(e);
                }

                // When no row matches or the query fails, a new ManageUsers with default values is
                // returned instead of null.
                return manageUsers;
            }
            
        }

        public static bool IsUserAuthorized(string email)
        {
            // For an unknown email this returns the IsAuthorized value of a default ManageUsers.
            return getUserByEmail(email).IsAuthorized;
        }

        public static Guid NewUserWithEmail(string email)
        {
            Guid lastInsert = Guid.Empty;
            // OUTPUT INSERTED.id returns the key generated for the new row in the statement's own
            // result set.
            string query = "INSERT INTO Users (Email) OUTPUT INSERTED.id VALUES (@Email)";

            Dictionary<string, object> vals = new Dictionary<string, object>
            {
                { "@Email", email }
            };

            try
            {
                using (var reader = AppCore.BdMelvilia.EjecutarConsulta(query, vals))
                {
                    if (reader.Read())
                    {
                        lastInsert = (Guid)reader["Id"];
                    }
                }
            }
            catch (Exception)
            {
                // Any failure, including a null reader, yields Guid.Empty; the new user is not
                // added to the users cache either way.
                return lastInsert;
            }
            return lastInsert;
        }

        public static ManageUsers NewUser(System.Data.SqlClient.SqlDataReader reader)
        {
            // IsAuthorized is cast directly, so a NULL in that column throws; the other columns go
            // through Conversion.DbNullToNull first.
            return new ManageUsers()
            {
                Id = (Guid)Conversion.DbNullToNull(reader["Id"]),
                Usuario = (string)Conversion.DbNullToNull(reader["Usuario"]),
                Email = (string)Conversion.DbNullToNull(reader["Email"]),
                Nombre = (string)Conversion.DbNullToNull(reader["Nombre"]),
                IdWordpress = (int?)Conversion.DbNullToNull(reader["IdWordpress"]),
                IsAdmin = (Boolean?)Conversion.DbNullToNull(reader["IsAdmin"]),
                NumberManufacturerPermited = (int?)Conversion.DbNullToNull(reader["NumberManufacturerPermited"]),
                IsAuthorized = (Boolean)reader["IsAuthorized"],
            };
        }

        public static bool NewUserInManufacturer(string email, ManageManufacturer manageManufacturer, int numeroActual)
        {
            bool result = false;
            string query = "INSERT INTO UsersManufacturer (IdUser, IdManufacturer) VALUES (@IdUser, @IdManufacturer)";
            
            // The user's id comes through the users cache; for an unknown email it is the Id of a
            // default ManageUsers.
            Dictionary<string, object> vals = new Dictionary<string, object>
            {
                { "@IdUser", GetIdUserByEmail(email)},
                { "@IdManufacturer", manageManufacturer.Id }
            };

            try
            {
                using (var reader = AppCore.BdMelvilia.EjecutarConsulta(query, vals))
                {
                    // Success means RecordsAffected reported at least one inserted link row.
                    if (reader != null && reader.RecordsAffected > 0)
                    {
                        result = true;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            // The billing row is written only after a successful link insert. Its errors are
            // rethrown and, since this call sits outside the try, reach the caller of
            // NewUserInManufacturer; its return value is ignored.
            if (result)
            {
                ActualizaNumeroUsuarios(email, manageManufacturer, numeroActual);
            }

            return result;
        }

        public static bool ActualizaNumeroUsuarios(string email, ManageManufacturer manageManufacturer, int numeroActual)
        {
            bool result = false;
            // Writes one row per change with the server time from GETDATE(), the count passed as
            // numeroActual and the manufacturer's UsersMax; nothing here compares numeroActual
            // with UsersMax.
            string query = "INSERT INTO FacturacionUsuarios (IdManufacturer, Fecha, UsersActual, UsersMax, IdUsers) VALUES (@IdManufacturer, GETDATE(), @UsersActual, @UsersMax, @IdUsers)";

            Dictionary<string, object> vals = new Dictionary<string, object>
            {
                { "@IdManufacturer", manageManufacturer.Id },
                { "@UsersActual", numeroActual },
                { "@UsersMax", manageManufacturer.UsersMax },
                { "@IdUsers", GetIdUserByEmail(email)}
            };

            try
            {
                using (var reader = AppCore.BdMelvilia.EjecutarConsulta(query, vals))
                {
                    if (reader != null && reader.RecordsAffected > 0)
                    {
                        result = true;
                    }
                }
            }
            catch (Exception)
            {
                // Rethrows with the original stack trace, leaving insert errors to the caller.
                throw;
            }

            return result;
        }

        public static Guid GetIdUserByEmail(string email)
        {
            Guid idUser = Guid.Empty;

            // Resolves through getUserByEmail, so an empty email means the current user and an
            // unknown email gives the Id of a default ManageUsers.
            ManageUsers manageUsers = getUserByEmail(email);

            idUser = manageUsers.Id;

            return idUser;
        }

        public static bool ExistUsusario(string email)
        {
            bool result = false;
            // Queries the database directly instead of the users cache, so it sees users created
            // after the cache was filled; the result is true when at least one row matches.
            string query = _SELECT;

            query += " WHERE u.Email = @Email";

            Dictionary<string, object> vals = new Dictionary<string, object>
            {
                { "@Email", email }
            };

            try
            {

                using (var reader = AppCore.BdMelvilia.EjecutarConsulta(query, vals))
                {
                    if (reader != null)
                    {
                        if(reader.Read())
                        {
                            result = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Mensajes.MostrarError(e);
            }

            return result;
        }

        /// <summary>
        /// Función para comprobar si el usuario tiene el idFabricante de Quarovia
        /// </summary>
        /// <returns></returns>
        public static bool isUserFromQuarovia()
        {
            bool result = false;

            // Checks whether the current user has a UsersManufacturer link to the manufacturer
            // whose Name equals the literal in the subquery. Errors are swallowed and read as
            // false, including the error raised when several manufacturers share that name and the
            // scalar subquery returns more than one row.
            string email = AppCore.getUser();

            string query = "SELECT IdUser from UsersManufacturer " +
                "INNER JOIN Users ON Users.Id = UsersManufacturer.IdUser " +
                "WHERE UsersManufacturer.IdManufacturer = (SELECT id  FROM Manufacturer  WHERE Name = 'Quarovia') " +
                "AND Users.Email = @Email";

            Dictionary<string, object> vals = new Dictionary<string, object>
            {
                { "@Email", email }
            };

            try
            {
                using (var reader = AppCore.BdMelvilia.EjecutarConsulta(query, vals))
                {
                    if (reader != null && reader.HasRows)
                    {
                        result = true;
                    }
                }
            }
            catch (Exception)
            {

            }

            return result;
        }

        /// <summary>
        /// Función para comprobar si el usuario tiene el idFabricante de Quarovia y es admin
        /// </summary>
        /// <returns></returns>
        public static bool isUserAdminOfQuarovia()
        {
            bool result = false;

            // Same membership check against a fixed manufacturer id, but it also requires IsAdmin
            // = 1 on the UsersManufacturer link row rather than on the Users row; errors give
            // false.
            string email = AppCore.getUser();

            string query = "SELECT IdUser from UsersManufacturer " +
                "INNER JOIN Users ON Users.Id = UsersManufacturer.IdUser " +
                "WHERE UsersManufacturer.IdManufacturer = 'ed6e9beb-f0e6-45a9-b394-812094b23dd2' " +
                "AND Users.Email = @Email AND UsersManufacturer.IsAdmin = 1";

            Dictionary<string, object> vals = new Dictionary<string, object>
            {
                { "@Email", email }
            };

            try
            {
                using (var reader = AppCore.BdMelvilia.EjecutarConsulta(query, vals))
                {
                    if (reader != null && reader.HasRows)
                    {
                        result = true;
                    }
                }
            }
            catch (Exception)
            {

            }

            return result;
        }
    }
}

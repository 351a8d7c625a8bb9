using IxviRio.UpdateBIM.Manage.Model;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace IxviRio.UpdateBIM.Core.Model.Repositories
{
    /// <summary>
    /// Controlador de la clase ManageUsers
    /// </summary>
    public class cManageUsers
    {
        #region Atributos

        public const string _SELECT = "SELECT u.Id, u.Usuario, u.Email, u.Nombre, u.IdWordpress, u.IsAdmin, u.NumberManufacturerPermited, u.IsAuthorized " +
            "FROM Users u";

        internal static Dictionary<string, ManageUsers> users = new Dictionary<string, ManageUsers>();

        #endregion Atributos

        #region Métodos

        /// <summary>
        /// Selecciona el usuario que contenga el id pasado por parámetro
        /// </summary>
        /// <param name="manageUsers">Usuario de retorno</param>
        /// <param name="guid">Guid del usuario a seleccionar</param>
        /// <returns></returns>
        public static bool SelectUser(out ManageUsers manageUsers, Guid guid)
        {
            bool exito = false;
            manageUsers = new ManageUsers();

            string consulta = _SELECT;
            consulta += " WHERE u.Id = @Id";
            Dictionary<string, object> parametros = new Dictionary<string, object> { { "@Id", guid } };

            try
            {
                using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(consulta, parametros, false))
                {
                    if (reader != null)
                    {
                        while (reader.Read())
                        {
                            // If several rows match, the last one wins. With no rows, success is
                            // still true and an empty ManageUsers is returned.
                            manageUsers = NewUser(reader);
                        }
                        exito = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Mensajes.MostrarError(ex);
            }
            return exito;
        }

        /// <summary>
        /// Si devuelve un documento es porque el usuario está autorizado
        /// </summary>
        /// <param name="email"></param>
        /// <returns></returns>
        internal static ManageUsers getUserByEmail(string email = "")
        {
            // An empty email means the current add-in user.
            if (string.IsNullOrEmpty(email))
            {
                email = AppCore.getUser();
            }

            // Results are cached per email for the process lifetime. Later changes such as
            // authorisation in the database are not seen until restart, and misses are not cached.
            if (users.ContainsKey(email))
            {
                return users[email];
            }

            ManageUsers manageUsers = new ManageUsers();

            string consulta = _SELECT;
            consulta += " WHERE u.Email = @Email";
            Dictionary<string, object> parametros = new Dictionary<string, object> { { "@Email", email } };

            try
            {
                using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(consulta, parametros, false))
                {
                    // Only the first matching row is used.
                    if (reader != null && reader.Read())
                    {
                        manageUsers = NewUser(reader);
                        users[email] = manageUsers;
                    }
                }
            }
            catch (Exception ex)
            {
                Mensajes.MostrarError(ex);
            }
            return manageUsers;
        }

        /// <summary>
        /// Si devuelve un documento es porque el usuario está autorizado
        /// </summary>
        /// <param name="email"></param>
        /// <returns></returns>
        public static bool IsUserAuthorized(string email)
        {
            ManageUsers manageUsers = getUserByEmail(email);
            // An unknown email returns a default ManageUsers, so the result is its default
            // IsAuthorized value.
            return manageUsers.IsAuthorized;
        }
        
        /// <summary>
        /// Método para insertar un nuevo usuario en la base de datos, por defecto viene desautorizado "IsAuthorized = 0"
        /// </summary>
        /// <param name="email">Email para la inserción</param>
        /// <returns>Id del usuario creado o vacío si fallo la creación</returns>
        public static Guid NewUserWithEmail(string email)
        {
            Guid usuario = Guid.Empty;

            // OUTPUT INSERTED.id returns the generated key in the same round trip. Any failure
            // yields Guid.Empty.
            String insert = "INSERT INTO Users (Email) OUTPUT INSERTED.id VALUES (@Email)";

            Dictionary<string, object> parametros = new Dictionary<string, object> { { "@Email", email } };

            try
            {
                using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(insert, parametros, false))
                {
                    // A null reader throws here and ends in the catch, returning Guid.Empty.
                    if (reader.Read())
                    {
                        usuario = (Guid)reader["Id"];
                    }
                }
            }
            catch (Exception)
            {
                return usuario;
            }

            return usuario;
        }

        /// <summary>
        /// Añade la información de los datos de feedBack
        /// </summary>
        /// <param name="reader">Lector conectado a la base de datos</param>
        /// <returns>El elemento instanciado con los datos</returns>
        public static ManageUsers NewUser(SqlDataReader reader)
        {
            return new ManageUsers
            {
                Id = (Guid)Extensions.Conversion.DbNullToNull(reader["Id"]),
                Usuario = (string)Extensions.Conversion.DbNullToNull(reader["Usuario"]),
                Email = (string)Extensions.Conversion.DbNullToNull(reader["Email"]),
                Nombre = (string)Extensions.Conversion.DbNullToNull(reader["Nombre"]),
                IdWordpress = (int?)Extensions.Conversion.DbNullToNull(reader["IdWordpress"]),
                IsAdmin = (bool?)Extensions.Conversion.DbNullToNull(reader["IsAdmin"]),
                NumberManufacturerPermited = (int?)Extensions.Conversion.DbNullToNull(reader["NumberManufacturerPermited"]),
                IsAuthorized = (bool)reader["IsAuthorized"],
            };
        }


        /// <summary>
        /// Nueva inserción en UsersManufacturer para autorizar al usuario a usar ese proyecto
        /// </summary>
        /// <param name="email">Email asociado</param>
        /// <param name="manageManufacturer">Fabricante</param>
        /// <param name="numeroActual">Número de usarios actuales en el fabricante</param>
        /// <returns></returns>
        public static bool NewUserInManufacturer(string email, ManageManufacturer manageManufacturer, int numeroActual)
        {
            bool isAutorizado = false;

            String insert = "INSERT INTO UsersManufacturer (IdUser, IdManufacturer) VALUES (@IdUser, @IdManufacturer)";
            // The user id comes from the cached lookup. An email with no user record gives the
            // default id of an empty ManageUsers.
            Dictionary<string, object> parametros = new Dictionary<string, object> { { "@IdUser", GetIdUserByEmail(email) }, { "@IdManufacturer", manageManufacturer.Id } };
            
            try
            {
                using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(insert, parametros, false))
                {
                    if (reader != null && reader.RecordsAffected > 0)
                    {
                        isAutorizado = true;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            // The billing row is written only after the link insert succeeds. An exception from it
            // propagates to the caller instead of returning false.
            if (isAutorizado)
            {
                ActualizaNumeroUsuarios(email, manageManufacturer, numeroActual);
            }

            return isAutorizado;
        }

        /// <summary>
        /// Crear registro en FacturacionUsuarios
        /// </summary>
        /// <param name="email"></param>
        /// <param name="manageManufacturer"></param>
        /// <param name="numeroActual"></param>
        /// <returns></returns>
        public static bool ActualizaNumeroUsuarios(string email, ManageManufacturer manageManufacturer, int numeroActual)
        {
            bool isAutorizado = false;

            // Each authorisation appends a billing snapshot stamped with the server time via
            // GETDATE(), holding the current and maximum user counts.
            String insertFac = "INSERT INTO FacturacionUsuarios (IdManufacturer, Fecha, UsersActual, UsersMax, IdUsers) " +
                "VALUES (@IdManufacturer, GETDATE(), @UsersActual, @UsersMax, @IdUsers)";

            Dictionary<string, object> parametros = new Dictionary<string, object>{
                { "@IdManufacturer", manageManufacturer.Id },
                { "@UsersActual", numeroActual },
                { "@UsersMax", manageManufacturer.UsersMax },
                { "@IdUsers", GetIdUserByEmail(email) }
                };

            try
            {
                using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(insertFac, parametros, false))
                {
                    if (reader != null && reader.RecordsAffected > 0)
                    {
                        isAutorizado = true;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

            return isAutorizado;
        }

        /// <summary>
        /// Obtener el el GUID de un usuario con su email
        /// </summary>
        /// <param name="email"></param>
        /// <returns></returns>
        public static Guid GetIdUserByEmail(string email)
        {
            return getUserByEmail(email).Id;
        }

        /// <summary>
        /// Comprueba si esta autorizado el email
        /// </summary>
        /// <param name="email"></param>
        /// <returns></returns>
        public static bool ExistUsusario(string email)
        {
            bool isUsuario = false;
            string consulta = _SELECT;
            consulta += " WHERE u.Email = @Email";
            Dictionary<string, object> parametros = new Dictionary<string, object> { { "@Email", email } };

            try
            {
                using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(consulta, parametros, false))
                {
                    if (reader != null && reader.Read())
                    {
                        isUsuario = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Mensajes.MostrarError(ex);
            }
            return isUsuario;
        }

        /// <summary>
        /// Comprueba si el usuario pertenece al fabricante cliente
        /// </summary>
        /// <returns>Exito de la operación/returns>
        public static bool isUserFromQuarovia()
        {
            bool exito = false;
            string user = AppCore.getUser();
            string query = "SELECT IdUser from UsersManufacturer INNER JOIN Users ON Users.Id = UsersManufacturer.IdUser WHERE UsersManufacturer.IdManufacturer = (SELECT id " +
                "FROM Manufacturer " +
                "WHERE Name = 'Quarovia') " +
                "AND Users.Email = @Email";
            Dictionary<string, object> parametros = new Dictionary<string, object> { { "@Email", user } };
            try
            {
                using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(query, parametros, false))
                {
                    if (reader != null)
                    {
                        // HasRows is enough here; any membership row for the email counts, and
                        // database errors count as not a member.
                        if (reader.HasRows)
                        {
                            exito = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return exito;
        }

        /// <summary>
        /// Comprueba si el usuario es admin del fabricante cliente
        /// </summary>
        /// <returns>exito</returns>
        public static bool isUserAdminOfQuarovia()
        {
            bool exito = false;
            string user = AppCore.getUser();
            // The manufacturer is fixed by id here, not by name as in isUserFromQuarovia, and the
            // query also requires the membership-level IsAdmin flag.
            string query = "SELECT IdUser from UsersManufacturer INNER JOIN Users ON Users.Id = UsersManufacturer.IdUser " +
                "WHERE UsersManufacturer.IdManufacturer = 'ed6e9beb-f0e6-45a9-b394-812094b23dd2' AND Users.Email = @Email AND UsersManufacturer.IsAdmin = 1";
            Dictionary<string, object> parametros = new Dictionary<string, object> { { "@Email", user } };
            try
            {
                using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(query, parametros, false))
                {
                    if (reader != null)
                    {
                        if (reader.HasRows)
                        {
                            exito = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return exito;
        }
        #endregion Métodos
    }
}

/*
 * Reads and writes the manufacturer parameter tables. Read methods build SQL for one manufacturer,
 * optionally restricted to shared parameters when the Manufacturer row's
 * ShowOnlyParametrosCompartidos flag is set, and use the translated value when cLanguage.getIdioma
 * yields a language; NewParameter* helpers map the rows. InsertParametersFamilyItem hands a
 * family's types to InsertParametersType, which clears non-admin Parameter_Tipos rows, resolves or
 * creates each Parameter_Manufacturer row, and writes type values in batched IF
 * EXISTS/UPDATE/INSERT statements. Resolved rows are kept in the static parameters cache, which
 * lookups skip while Revit.Variables.ActualizandoFamilia is set.
 */
using IxviRio.UpdateBIM.Manage.Model;
using IxviRio.UpdateBIM.Revit;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace IxviRio.UpdateBIM.Core.Model.Repositories
{
    public class cParameterManufacturer
    {
        #region Atributos

        #endregion Atributos

        #region Queries

        public const string _SELECT = "SELECT Id, IdManufacturer, IdParameterType, guidParameterFile, Name, DataCategory, Grupo, Visible, Description, UserModificable, Erased, CreateDate, ErasedDate, CreateUser, ErasedUser, InternalNameParameter  " +
                                      "FROM Parameter_Manufacturer";
        /// <summary>
        /// Ends inside an open literal after "Id_Language = '", so a caller must append the
        /// language guid and the closing quote before any WHERE. Because of the LEFT JOIN, ISNULL
        /// returns the translation when one exists and otherwise falls back to
        /// Parameter_Tipos.Valor.
        /// </summary>
        public const string _SELECT2_IDIOMA = "SELECT Parameter_Manufacturer.Id, IdManufacturer, IdParameterType, ParameterType.type AS TipoParametro, guidParameterFile, Name, DataCategory, Grupo, Visible, Description, UserModificable, Erased, CreateDate, ErasedDate, CreateUser, ErasedUser, " +
                                      "ISNULL(Translations_Content.Value, Parameter_tipos.Valor) AS Valor, Parameter_Tipos.Usetxt " +
                                      "FROM Parameter_Manufacturer INNER JOIN ParameterType ON Parameter_Manufacturer.IdParameterType = ParameterType.Id INNER JOIN Parameter_Tipos ON Parameter_Manufacturer.Id = Parameter_Tipos.IdParameter_Manufacturer " +
                                      "LEFT JOIN Translations_Content ON Translations_Content.Origin_Table = 'Parameter_Tipos' AND Translations_Content.Origin_Field = 'Valor'" +
                                      "AND Translations_Content.Origin_Id = Parameter_Tipos.Id AND Translations_Content.Id_Language = '";

        /// <summary>
        /// Untranslated form used when no language is configured. The trailing space lets a WHERE
        /// clause be appended directly.
        /// </summary>
        public const string _SELECT2 = "SELECT Parameter_Manufacturer.Id, IdManufacturer, IdParameterType, ParameterType.type AS TipoParametro, guidParameterFile, Name, DataCategory, Grupo, Visible, Description, UserModificable, Erased, CreateDate, ErasedDate, CreateUser, ErasedUser, Parameter_tipos.Valor AS Valor, Parameter_Tipos.Usetxt " +
                                      "FROM Parameter_Manufacturer INNER JOIN ParameterType ON Parameter_Manufacturer.IdParameterType = ParameterType.Id INNER JOIN Parameter_Tipos ON Parameter_Manufacturer.Id = Parameter_Tipos.IdParameter_Manufacturer ";
        /// <summary>
        /// Ends with an opening quote after "IdManufacturer = ", so SelectParameter appends the
        /// manufacturer id and the closing quote. It has no Parameter_Tipos join and no Valor
        /// column, which matches what NewParameter reads.
        /// </summary>
        public const string _SELECT3 = "SELECT Parameter_Manufacturer.Id, IdManufacturer, IdParameterType, ParameterType.type AS TipoParametro, guidParameterFile, Name, DataCategory, Grupo, Visible, Description, UserModificable, Erased, CreateDate, ErasedDate, CreateUser, ErasedUser " +
                                      "FROM Parameter_Manufacturer INNER JOIN ParameterType ON Parameter_Manufacturer.IdParameterType = ParameterType.Id WHERE IdManufacturer = '";
        #endregion Queries

        #region Metodos SELECT

        /// <summary>
        /// Returns every Parameter_Manufacturer row of one manufacturer. When the manufacturer's
        /// flag asks for it, only rows with Compartido = 'True' are returned.
        /// </summary>
        public static Boolean SelectParameter(out List<ParameterManufacturer> lstParametrosManufacturer, Guid idManufacturer)
        {
            var resultado = false;
            lstParametrosManufacturer = new List<ParameterManufacturer>();
            string consulta = _SELECT3 + idManufacturer.ToString() + "' ";

            // showOnlyParametrosCompartidos runs its own query before the main one. The extra AND
            // clause has to follow the closed quote of the manufacturer id.
            if (showOnlyParametrosCompartidos(idManufacturer))
            {
                consulta += " AND Parameter_Manufacturer.Compartido = 'True' ";
            }

            try
            {
                using (var lector = AppCore.BdMelvilia.EjecutarConsulta(consulta))
                {
                    if (lector != null)
                    {
                        while (lector.Read())
                            lstParametrosManufacturer.Add(NewParameter(lector));

                        // True whenever a reader was obtained, including when there are zero rows.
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
        /// Reads Manufacturer.ShowOnlyParametrosCompartidos for one id. It returns false when no
        /// row exists, the reader is null, or the cast fails, for example on a DBNull value. A
        /// failed cast throws InvalidCastException, which is caught and shown.
        /// </summary>
        private static bool showOnlyParametrosCompartidos(Guid idManufacturer)
        {
            bool result = false;

            string consulta = "SELECT ShowOnlyParametrosCompartidos FROM Manufacturer WHERE id = @idManufacturer";
            var parametros = new Dictionary<string, object>
            {
                {"@idManufacturer", idManufacturer },
            };

            try
            {
                using (var lector = AppCore.BdMelvilia.EjecutarConsulta(consulta, parametros))
                {
                    if (lector != null && lector.Read())
                    {

                        result = (bool)lector["ShowOnlyParametrosCompartidos"];
                    }
                }
            }
            catch (Exception ex)
            {
                Mensajes.MostrarError(ex);
            }

            return result;
        }

        /// <summary>
        /// Loads a type's parameter values. Unlike SelectParameterTipo, it applies no shared filter
        /// and no ordering, and it may substitute an interior guid and name for each row.
        /// </summary>
        public static Boolean SelectParameterTipoInterior(out List<ParameterManufacturer> lstParametrosTipoInterior, Guid idManufacturer, Guid idTipo)
        {
            var resultado = false;
            lstParametrosTipoInterior = new List<ParameterManufacturer>();
            string consulta = _SELECT2_IDIOMA;
            Guid idioma = cLanguage.getIdioma(idManufacturer);
            // Guid.Empty from getIdioma means no language is set. The code then switches entirely
            // to _SELECT2 rather than completing the translated query.
            if (idioma != Guid.Empty)
            {
                consulta = consulta + idioma.ToString() + "'";
            }
            else
            {
                consulta = _SELECT2;
            }
            // Appended after the language literal is closed, or after _SELECT2's trailing space.
            // IdTipo belongs to Parameter_Tipos through the join.
            consulta = consulta + " WHERE IdManufacturer = '" + idManufacturer.ToString() + "' AND IdTipo = '" + idTipo.ToString() + "'";
            try
            {
                using (var lector = AppCore.BdMelvilia.EjecutarConsulta(consulta))
                {
                    if (lector != null)
                    {
                        // Each row read triggers one further query inside
                        // NewParameterTipoInterior.
                        while (lector.Read())
                            lstParametrosTipoInterior.Add(NewParameterTipoInterior(lector));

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
        /// Loads a type's parameter values for one manufacturer, translated when a language is set.
        /// The result is restricted to shared parameters when the manufacturer flag is set and is
        /// sorted by name.
        /// </summary>
        public static Boolean SelectParameterTipo(out List<ParameterManufacturer> lstParametrosTipos, Guid idManufacturer, Guid idTipo)
        {
            var resultado = false;
            lstParametrosTipos = new List<ParameterManufacturer>();
            string consulta = _SELECT2_IDIOMA;
            Guid idioma = cLanguage.getIdioma(idManufacturer);
            if (idioma != Guid.Empty)
            {
                consulta = consulta + idioma.ToString() + "'";
            }
            else
            {
                consulta = _SELECT2;
            }
            consulta = consulta + " WHERE IdManufacturer = '" + idManufacturer.ToString() + "' AND IdTipo = '" + idTipo.ToString() + "'";

            // Must come after the WHERE clause built above and before ORDER BY.
            if (showOnlyParametrosCompartidos(idManufacturer))
            {
                consulta += " AND Parameter_Manufacturer.Compartido = 'True' ";
            }

            // ORDER BY is added last because no condition may follow it.
            consulta += " ORDER BY Parameter_Manufacturer.Name ";

            try
            {
                using (var lector = AppCore.BdMelvilia.EjecutarConsulta(consulta))
                {
                    if (lector != null)
                    {
                        while (lector.Read())
                            lstParametrosTipos.Add(NewParameterTipo(lector));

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

        #endregion Metodos SELECT

        #region Metodos Privados

        private static Dictionary<string, ParameterManufacturer> parameters = new Dictionary<string, ParameterManufacturer>();

        /// <summary>
        /// Maps a row shaped like _SELECT3, which requires the TipoParametro alias. Valor is left
        /// unset.
        /// </summary>
        private static ParameterManufacturer NewParameter(SqlDataReader reader)
        {
            return new ParameterManufacturer
            {
                Id = (Guid)reader["Id"].DbNullToNull(),
                IdManufacturer = (Guid)reader["IdManufacturer"].DbNullToNull(),
                IdParameterType = (Guid)reader["IdParameterType"].DbNullToNull(),
                ParameterType = (String)reader["TipoParametro"].DbNullToNull(),
                guidParameterFile = (Guid)reader["guidParameterFile"].DbNullToNull(),
                Name = (String)reader["Name"].DbNullToNull(),
                DataCategory = (String)reader["DataCategory"].DbNullToNull(),
                Grupo = (String)reader["Grupo"].DbNullToNull(),
                Visible = (Boolean)reader["Visible"].DbNullToNull(),
                Description = (String)reader["Description"].DbNullToNull(),
                UserModificable = (Boolean)reader["UserModificable"].DbNullToNull(),
                Erased = (Boolean)reader["Erased"].DbNullToNull(),
                CreateDate = (DateTime)reader["CreateDate"].DbNullToNull(),
                ErasedDate = (DateTime?)reader["ErasedDate"].DbNullToNull(),
                CreateUser = (Guid?)reader["CreateUser"].DbNullToNull(),
                ErasedUser = (Guid?)reader["ErasedUser"].DbNullToNull()
            };
        }

        /// <summary>
        /// Same mapping as NewParameter plus Valor, which both _SELECT2 and _SELECT2_IDIOMA supply.
        /// </summary>
        private static ParameterManufacturer NewParameterTipo(SqlDataReader reader)
        {
            return new ParameterManufacturer
            {
                Id = (Guid)reader["Id"].DbNullToNull(),
                IdManufacturer = (Guid)reader["IdManufacturer"].DbNullToNull(),
                IdParameterType = (Guid)reader["IdParameterType"].DbNullToNull(),
                ParameterType = (String)reader["TipoParametro"].DbNullToNull(),
                guidParameterFile = (Guid)reader["guidParameterFile"].DbNullToNull(),
                Name = (String)reader["Name"].DbNullToNull(),
                DataCategory = (String)reader["DataCategory"].DbNullToNull(),
                Grupo = (String)reader["Grupo"].DbNullToNull(),
                Visible = (Boolean)reader["Visible"].DbNullToNull(),
                Description = (String)reader["Description"].DbNullToNull(),
                UserModificable = (Boolean)reader["UserModificable"].DbNullToNull(),
                Erased = (Boolean)reader["Erased"].DbNullToNull(),
                CreateDate = (DateTime)reader["CreateDate"].DbNullToNull(),
                ErasedDate = (DateTime?)reader["ErasedDate"].DbNullToNull(),
                CreateUser = (Guid?)reader["CreateUser"].DbNullToNull(),
                ErasedUser = (Guid?)reader["ErasedUser"].DbNullToNull(),
                Valor = (String)reader["Valor"].DbNullToNull()
            };
        }

        /// <summary>
        /// Maps a row like NewParameterTipo, but first looks up Parameter_Manufacturer_MuroInterior
        /// by this row's guidParameterFile. If a match exists, the first matching row's guid and
        /// name replace the reader's own values; otherwise the reader's values are kept.
        /// </summary>
        private static ParameterManufacturer NewParameterTipoInterior(SqlDataReader reader)
        {
            Guid guid;
            string name = string.Empty;
            guid = (Guid)reader["guidParameterFile"].DbNullToNull();
            name = (String)reader["Name"].DbNullToNull();
            DataTable dt = Conexiones.ConsultaSql("SELECT guidParameterFile, Name FROM Parameter_Manufacturer_MuroInterior WHERE guidParameterFile_Parameter = '" + guid.ToString() + "'");
            if (dt != null && dt.Rows.Count > 0)
            {
                guid = (Guid)dt.Rows[0].ItemArray[0].DbNullToNull();
                // ToString turns a DBNull name into an empty string instead of throwing.
                name = dt.Rows[0].ItemArray[1].ToString();
            }
            return new ParameterManufacturer
            {
                Id = (Guid)reader["Id"].DbNullToNull(),
                IdManufacturer = (Guid)reader["IdManufacturer"].DbNullToNull(),
                IdParameterType = (Guid)reader["IdParameterType"].DbNullToNull(),
                ParameterType = (String)reader["TipoParametro"].DbNullToNull(),
                guidParameterFile = guid,
                Name = name,
                DataCategory = (String)reader["DataCategory"].DbNullToNull(),
                Grupo = (String)reader["Grupo"].DbNullToNull(),
                Visible = (Boolean)reader["Visible"].DbNullToNull(),
                Description = (String)reader["Description"].DbNullToNull(),
                UserModificable = (Boolean)reader["UserModificable"].DbNullToNull(),
                Erased = (Boolean)reader["Erased"].DbNullToNull(),
                CreateDate = (DateTime)reader["CreateDate"].DbNullToNull(),
                ErasedDate = (DateTime?)reader["ErasedDate"].DbNullToNull(),
                CreateUser = (Guid?)reader["CreateUser"].DbNullToNull(),
                ErasedUser = (Guid?)reader["ErasedUser"].DbNullToNull(),
                Valor = (String)reader["Valor"].DbNullToNull()
            };
        }

        #endregion Metodos Privados

        #region Metodos Insert

        /// <summary>
        /// Entry point for saving a family's types. Any exception from InsertParametersType,
        /// including the ones it rethrows from batch execution, is swallowed, and the method
        /// returns false.
        /// </summary>
        public static bool InsertParametersFamilyItem(ManageFamilyItem familia)
        {
            bool resultado = false;

            try
            {
                resultado = InsertParametersType(familia, familia.IdManufacturer, familia.Types);
            }
            catch (Exception)
            {
            }

            return resultado;
        }

        /// <summary>
        /// Writes the value of every parameter of every type. First it deletes the type's
        /// Parameter_Tipos rows that an administrator has not modified. Next it derives usetxt from
        /// FamilyItem. Then it resolves each parameter's Parameter_Manufacturer row and queues an
        /// upsert for it. Returns true only if at least one executed batch reports affected
        /// records.
        /// </summary>
        public static bool InsertParametersType(ManageFamilyItem familia, Guid idManufacturer, List<ManageFamilyTypes> types)
        {
            string query = string.Empty;

            foreach (var type in types)
            {// Si el tipo es reemplazado entonces se buscan los parámetros que sean editables (para no eliminar los ya modificados)
                try
                {
                    // Rows with IsModifiedbyAdmin = 'True' survive this delete, and the UPDATE
                    // below skips them too, so admin edits are never overwritten. A failure for
                    // one type is ignored, and the loop continues with the next type.
                    query = "DELETE FROM Parameter_Tipos WHERE Id IN(SELECT Parameter_Tipos.Id FROM Parameter_Tipos INNER JOIN Parameter_Manufacturer pm ON Parameter_Tipos.IdParameter_Manufacturer = pm.Id WHERE Parameter_Tipos.IsModifiedbyAdmin <> 'True' AND IdTipo = '" + type.IdTipos.ToString() + "')";
                    Conexiones.ConsultaSql(query);
                }
                catch (Exception) { }
            }

            // usetxt is 1 only when the FamilyItem row exists with Usetxt = 1. A null result or an
            // empty result gives 0.
            query = "SELECT * FROM FamilyItem WHERE Id = '" + familia.IdItem.ToString() + "' AND Usetxt = 1";

            int usetxt = 1;
            var result = Conexiones.ConsultaSql(query);
            if (result != null && result.Rows.Count > 0)
            {
                usetxt = 1;
            }
            else
            { // Usetxt == 0 : Significa que el parámetro es de actualizada y por tanto no utiliza para la edición y revisión de los parámetros txt
                usetxt = 0;
            }


            // Stays false unless some batch actually changes rows.
            bool ret = false;
            query = "";
            // i is both the suffix for SQL parameter names and the batch counter. It grows for
            // every parameter, including reserved names that are skipped, so suffixes inside a
            // batch can have gaps.
            int i = 0;
            Dictionary<string, object> paramsBD = new Dictionary<string, object>();

            // A type with a null parameter list is skipped.
            foreach (var type in types)
            {
                if (type.parametros == null)
                {
                    continue;
                }
                ParameterManufacturer parameter_manufacturer = new ParameterManufacturer();
                foreach (var parameter in type.parametros)
                {
                    // These four reserved names, compared in upper case, are neither resolved nor
                    // written.
                    if (parameter.parameter_name.ToUpper() != "IXVIRIOVERSIONFILE" && parameter.parameter_name.ToUpper() != "IXVIRIOVERSIONPARAMETER" && parameter.parameter_name.ToUpper() != "IXVIRIOGROUPFILE" && parameter.parameter_name.ToUpper() != "IXVIRIOVERSIONFILE2")
                    {
                        var exist = false;

                        // Uses the cache or database lookup first and creates the
                        // Parameter_Manufacturer row only when none is found. Exceptions from the
                        // lookup are not caught here.
                        if (GetParameterByNameAndGuid(out parameter_manufacturer, idManufacturer, parameter))
                        {
                            exist = true;
                        }
                        else
                        {
                            parameter_manufacturer = CreateNewParametersFamily(idManufacturer, type, parameter);

                            // A created parameter counts only if it came back with a non-empty Id.
                            // CreateNewParametersFamily returns an empty instance when it cannot
                            // create one.
                            if (parameter_manufacturer != null && parameter_manufacturer.Id != null)
                                if (parameter_manufacturer.Id != Guid.Empty)
                                {
                                    exist = true;
                                }
                        }

                        // The batch is flushed before the current parameter is queued. Trace:
                        // statements with suffixes 0 to 99 accumulate, then when i reaches 100
                        // they execute, i resets, and the current parameter is queued with suffix
                        // 0. An empty query never triggers a flush, so i keeps growing.
                        if (i >= 100 && !string.IsNullOrEmpty(query))
                        {
                            try
                            {
                                if (!string.IsNullOrEmpty(query))
                                {
                                    // The batch runs through a reader. RecordsAffected reports
                                    // rows changed by the whole batch.
                                    using (var lector = AppCore.BdMelvilia.EjecutarConsulta(query, paramsBD))
                                    {
                                        if (lector != null)
                                        {
                                            if (lector.RecordsAffected > 0)
                                            {
                                                ret = true;
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception) { throw; }


                            // The reset must happen after execution. A fresh dictionary is
                            // required because the suffixes restart at 0, and Dictionary.Add
                            // throws on the duplicate names "@IdTipo0" and so on.
                            i = 0;
                            query = "";
                            paramsBD = new Dictionary<string, object>();
                        }


                        if (exist)
                        {// Ya tenemos los datos del parámetro y si existía lo hemos actualizado

                            // One statement per parameter. It updates the existing type/parameter
                            // row unless an admin modified it, and otherwise inserts one.
                            // ModifyDate is set server-side only on the UPDATE path.
                            query += " IF EXISTS (SELECT Id FROM Parameter_Tipos WHERE IdTipo = @IdTipo" + i.ToString() + " AND IdParameter_Manufacturer = @IdParameter_Manufacturer" + i.ToString() + " ) BEGIN " +
                                        "UPDATE Parameter_Tipos SET Usetxt = @Usetxt" + i.ToString() + ", Valor = @Valor" + i.ToString() + ", ModifyUser = @ModifyUser" + i.ToString() + ", IsInstance = @IsInstance" + i.ToString() + ", ModifyDate = GETDATE() WHERE IdTipo = @IdTipo" + i.ToString() + " AND IdParameter_Manufacturer = @IdParameter_Manufacturer" + i.ToString() + " AND IsModifiedbyAdmin <> 'True' " +
                                    "END ELSE " +
                                        "INSERT INTO Parameter_Tipos (IdTipo, IdParameter_Manufacturer, Valor, ModifyUser, Usetxt, IsInstance) " +
                                        "VALUES (@IdTipo" + i.ToString() + ", @IdParameter_Manufacturer" + i.ToString() + ", @Valor" + i.ToString() + ", @ModifyUser" + i.ToString() + ", @Usetxt" + i.ToString() + ", @IsInstance" + i.ToString() + ")";

                            Guid id_revit_user = Revit.App._idUser;
                            Guid idParameter = parameter_manufacturer.Id;

                            // Values are bound only when the resolved Id is non-empty.
                            if (parameter_manufacturer.Id != Guid.Empty)
                            {
                                paramsBD.Add("@IdTipo" + i.ToString(), type.IdTipos);
                                paramsBD.Add("@IdParameter_Manufacturer" + i.ToString(), parameter_manufacturer.Id);
                                paramsBD.Add("@Valor" + i.ToString(), parameter.parameter_value);
                                paramsBD.Add("@ModifyUser" + i.ToString(), Revit.App._idUser);
                                paramsBD.Add("@Usetxt" + i.ToString(), usetxt);
                                paramsBD.Add("@IsInstance" + i.ToString(), parameter.IsInstance);
                            }
                        }
                    }
                    // Incremented outside the name filter, so every parameter counts toward the
                    // batch of 100.
                    i++;
                }
            }
            // Ultimos datos
            try
            {
                // Sends whatever remains after the loop, i.e. the last partial batch.
                if (!string.IsNullOrEmpty(query))
                {
                    using (var lector = AppCore.BdMelvilia.EjecutarConsulta(query, paramsBD))
                    {
                        if (lector != null)
                        {
                            if (lector.RecordsAffected > 0)
                            {
                                ret = true;
                            }
                        }
                    }
                }
            }
            catch (Exception) { throw; }

            // Reaching this line clears the update flag. The rethrows above skip it.
            Variables.ActualizandoFamilia = false;

            return ret;
        }

        /// <summary>
        /// Finds the Parameter_Manufacturer row by manufacturer, name and file guid. The result
        /// comes from the static cache when allowed, otherwise from the database. When
        /// Revit.Variables.ActualizandoFamilia is set, the cache is bypassed and the stored
        /// InternalNameParameter and IsInstance are refreshed. Returns false, with an empty
        /// instance, when no row matches. Database exceptions propagate to the caller.
        /// </summary>
        private static bool GetParameterByNameAndGuid(out ParameterManufacturer parameter_manufacturer, Guid idManufacturer, ParameterInType parameter)
        {
            Guid id_d = Guid.Empty;
            string id_parameter = id_d.ToString();
            // A null or empty id_parameter is treated as Guid.Empty text, which selects the
            // name-only query below.
            if (!string.IsNullOrEmpty(parameter.id_parameter))
            {
                id_parameter = parameter.id_parameter;
            }

            bool result = false;
            // While a family is being updated, the cache is skipped so the row is always reread
            // and the UPDATE below runs.
            if (!Revit.Variables.ActualizandoFamilia)
            {
                if (parameters.ContainsKey(idManufacturer.ToString() + parameter.parameter_name + id_parameter))
                {
                    parameter_manufacturer = parameters[idManufacturer.ToString() + parameter.parameter_name + id_parameter];
                    return true;
                }
            }

            string consulta = string.Empty;
            Dictionary<string, object> parametros = new Dictionary<string, object>();

            if (id_parameter == "00000000-0000-0000-0000-000000000000")
            {
                consulta = "SELECT Id, IdManufacturer, IdParameterType, guidParameterFile, Name, DataCategory, Grupo, Visible, Description, UserModificable, Erased, CreateDate, ErasedDate, CreateUser, ErasedUser, InternalNameParameter  " +
                                      "FROM Parameter_Manufacturer WHERE name = @name AND IdManufacturer = @IdManufacturer ";
                // The out value gets an empty instance before the query, so callers receive that
                // instance when nothing matches.
                parameter_manufacturer = new ParameterManufacturer();
                parametros = new Dictionary<string, object>()
                {
                    {"@IdManufacturer", idManufacturer},
                    {"@name", parameter.parameter_name}
                };
            }
            else
            {
                consulta = "SELECT Id, IdManufacturer, IdParameterType, guidParameterFile, Name, DataCategory, Grupo, Visible, Description, UserModificable, Erased, CreateDate, ErasedDate, CreateUser, ErasedUser, InternalNameParameter  " +
                                      "FROM Parameter_Manufacturer WHERE name = @name AND IdManufacturer = @IdManufacturer AND guidParameterFile = @guidParameterFile";
                parameter_manufacturer = new ParameterManufacturer();
                parametros = new Dictionary<string, object>()
                {
                    {"@IdManufacturer", idManufacturer},
                    {"@name", parameter.parameter_name},
                    {"@guidParameterFile", id_parameter}
                };
            }
            using (var lector = AppCore.BdMelvilia.EjecutarConsulta(consulta, parametros))
            {
                if (lector != null)
                {
                    if (lector.HasRows)
                    {
                        // Only the first matching row is used.
                        if (lector.Read())
                        {
                            if (Revit.Variables.ActualizandoFamilia)
                            {// Si el parámetro se ha actualizado tenemos que actualizar el campo que lo indica
                                // Matches on guidParameterFile even in the name-only case. There
                                // id_parameter is Guid.Empty text, so only rows stored with that
                                // guid are updated.
                                var consultaUpdate = "UPDATE Parameter_Manufacturer SET InternalNameParameter = @InternalNameParameter, IsInstance = @IsInstance WHERE name = @name AND IdManufacturer = @IdManufacturer AND guidParameterFile = @guidParameterFile";
                                var parametrosUpdate = new Dictionary<string, object>()
                                {
                                    {"@IdManufacturer", idManufacturer},
                                    {"@name", parameter.parameter_name},
                                    {"@guidParameterFile", id_parameter},
                                    {"@InternalNameParameter", (object)parameter.InternalNameParameter ?? DBNull.Value },
                                    {"@IsInstance", parameter.IsInstance }
                                };
                                // The empty block only runs the UPDATE and disposes its reader.
                                using (var lectorUpdate = AppCore.BdMelvilia.EjecutarConsulta(consultaUpdate, parametrosUpdate))
                                {
                                }
                            }

                            // NombreBuiltInParameter and IsInstance are taken from the incoming
                            // parameter, not from the database row.
                            parameter_manufacturer = new ParameterManufacturer
                            {
                                Id = (Guid)lector["Id"].DbNullToNull(),
                                IdManufacturer = (Guid)lector["IdManufacturer"].DbNullToNull(),
                                IdParameterType = (Guid)lector["IdParameterType"].DbNullToNull(),
                                guidParameterFile = (Guid)lector["guidParameterFile"].DbNullToNull(),
                                Name = (String)lector["Name"].DbNullToNull(),
                                DataCategory = (String)lector["DataCategory"].DbNullToNull(),
                                Grupo = (String)lector["Grupo"].DbNullToNull(),
                                Visible = (Boolean)lector["Visible"].DbNullToNull(),
                                Description = (String)lector["Description"].DbNullToNull(),
                                UserModificable = (Boolean)lector["UserModificable"].DbNullToNull(),
                                Erased = (Boolean)lector["Erased"].DbNullToNull(),
                                CreateDate = (DateTime)lector["CreateDate"].DbNullToNull(),
                                ErasedDate = (DateTime?)lector["ErasedDate"].DbNullToNull(),
                                CreateUser = (Guid?)lector["CreateUser"].DbNullToNull(),
                                ErasedUser = (Guid?)lector["ErasedUser"].DbNullToNull(),
                                NombreBuiltInParameter = (string)parameter.InternalNameParameter.DbNullToNull(),
                                IsInstance = (Boolean)parameter.IsInstance.DbNullToNull()
                            };
                            // Written through the indexer, so an existing entry is replaced rather
                            // than causing a duplicate-key error. Lookups done while updating also
                            // refresh the cache this way.
                            parameters[idManufacturer.ToString() + parameter.parameter_name + id_parameter] = parameter_manufacturer;
                            result = true;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Creates the Parameter_Manufacturer row for a parameter not found by lookup. Returns an
        /// empty instance when the parameter has no type or the type id cannot be resolved.
        /// </summary>
        private static ParameterManufacturer CreateNewParametersFamily(Guid idManufacturer, ManageFamilyTypes type, ParameterInType parameter)
        {
            Guid idParameterType;
            ParameterManufacturer parameter_manufacturer = new ParameterManufacturer();
            if (parameter.ParameterType != null)
            {
                // The type name is upper-cased before lookup or insert, so ParameterType matching
                // uses the upper-case form.
                string tipoParameter = parameter.ParameterType.ToUpper();

                if (GetParameterType(out idParameterType, tipoParameter))
                {
                    parameter_manufacturer = InsertParameterManufacturer(idManufacturer, parameter, idParameterType);
                }
            }
            return parameter_manufacturer;
        }

        /// <summary>
        /// Inserts the row and then reloads it through GetParameterByNameAndGuid, which returns the
        /// full object and fills the cache. An empty name or a reserved name returns an empty
        /// instance without touching the database.
        /// </summary>
        private static ParameterManufacturer InsertParameterManufacturer(Guid idManufacturer, ParameterInType parameter, Guid idParameterType)
        {
            ParameterManufacturer parameter_manufacturer = new ParameterManufacturer();
            if (!string.IsNullOrEmpty(parameter.parameter_name))
            {
                if (parameter.parameter_name.ToUpper() != "IXVIRIOVERSIONFILE" && parameter.parameter_name.ToUpper() != "IXVIRIOVERSIONFILE2" && parameter.parameter_name.ToUpper() != "IXVIRIOVERSIONPARAMETER" && parameter.parameter_name.ToUpper() != "IXVIRIOGROUPFILE")
                {
                    string consulta = @"insert INTO Parameter_Manufacturer (IdManufacturer, IdParameterType, guidParameterFile, Name, Grupo, Visible, UserModificable, Compartido, CreateUser, InternalNameParameter) OUTPUT INSERTED.Id  " +
                        " VALUES(@IdManufacturer, @IdParameterType, @guidParameterFile, @Name, @Grupo, @Visible, @UserModificable, @Compartido, @CreateUser, @InternalNameParameter); ";
                    var parametros = new Dictionary<string, object>
                    {
                        { "@IdManufacturer", idManufacturer },
                        { "@IdParameterType", idParameterType },
                        { "@guidParameterFile", parameter.id_parameter == "" ? Guid.Empty.ToString() : parameter.id_parameter },
                        { "@Name", parameter.parameter_name },
                        { "@Grupo", parameter.ParameterGroup },
                        { "@Visible", true},
                        { "@UserModificable", parameter.UserModifiable},
                        { "@Compartido", false },
                        { "@CreateUser", Revit.App._idUser },
                        { "@InternalNameParameter", (object)parameter.InternalNameParameter ?? DBNull.Value }
                    };

                    try
                    {
                        using (var lector = AppCore.BdMelvilia.EjecutarConsulta(consulta, parametros))
                        {
                            if (lector != null)
                            {
                                if (lector.Read())
                                {
                                    // OUTPUT INSERTED.Id confirms a row was inserted. The returned
                                    // object comes from the reload below, not from this id.
                                    Guid idParameterManufacturer = (Guid)lector["Id"];
                                    GetParameterByNameAndGuid(out parameter_manufacturer, idManufacturer, parameter);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Mensajes.MostrarError(ex);
                    }
                }
            }
            return parameter_manufacturer;
        }

        /// <summary>
        /// Gets or creates a ParameterType id in one round trip. Both branches of the IF return a
        /// single Id column.
        /// </summary>
        private static Boolean GetParameterType(out Guid idParameterType, string parameterType)
        {
            var resultado = false;
            idParameterType = Guid.Empty;

            string consulta = @"IF EXISTS (SELECT Id FROM ParameterType WHERE Type = @parameter) BEGIN SELECT Id FROM ParameterType WHERE Type = @parameter END ELSE INSERT INTO ParameterType(Type) OUTPUT INSERTED.Id VALUES (@parameter)";
            var parametros = new Dictionary<string, object>
            {
                { "@parameter", parameterType }
            };
            try
            {
                using (var lector = AppCore.BdMelvilia.EjecutarConsulta(consulta, parametros))
                {
                    if (lector != null)
                    {
                        if (lector.Read())
                        {
                            idParameterType = (Guid)lector["Id"];
                        }
                        // True whenever a reader exists, even if no row was read. In that case
                        // idParameterType stays Guid.Empty and is still used for the insert.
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

        #endregion
    }
}

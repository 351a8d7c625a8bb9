/*
 * Reads and writes manufacturer parameter definitions (Parameter_Manufacturer) and their values
 * per type (Parameter_Tipos) through AppCore.BdMelvilia and Conexiones. The Select methods build a
 * query from the constant prefixes. They join a translated value when the manufacturer has a
 * language, and keep only shared rows when the manufacturer's ShowOnlyParametrosCompartidos flag
 * is set. Each row is then mapped by one of the New* helpers. InsertParametersType is the write
 * path: it clears non-admin values for the family's types, resolves or creates each parameter
 * definition through GetParameterByNameAndGuid and CreateNewParametersFamily, and sends upserts in
 * batches. A static cache of resolved definitions is shared by these calls and is bypassed while
 * Variables.ActualizandoFamilia is true.
 */
using IxviRio.UpdateBIM.Manage.Model;
using IxviRio.UpdateBIM.Model;
using IxviRio.UpdateBIM.Revit;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace IxviRio.UpdateBIM.Core.Model.Repositories
{
    /// <summary>
    /// Static-only helper whose one piece of state is the parameters cache, so lookups made in
    /// earlier calls carry over to later ones.
    /// </summary>
    public class cParameterManufacturer
    {
        /// <summary>
        /// Cache of definitions found by GetParameterByNameAndGuid. The key is the manufacturer id,
        /// parameter name and file guid joined as strings, e.g. the manufacturer Guid text followed
        /// directly by "Width" and then the guid text. Entries are added or overwritten only after
        /// a successful database read.
        /// </summary>
        private static Dictionary<string,ParameterManufacturer> parameters = new Dictionary<string,ParameterManufacturer>();

        #region FillFromDataBase

        /// <summary>
        /// Column list of Parameter_Manufacturer without joins; it matches the columns that
        /// GetParameterByNameAndGuid selects inline.
        /// </summary>
        public const string _SELECT = "SELECT Id, IdManufacturer, IdParameterType, guidParameterFile, Name, DataCategory, " +
            "Grupo, Visible, Description, UserModificable, Erased, CreateDate, ErasedDate, CreateUser, ErasedUser, " +
            "InternalNameParameter " +
            "FROM Parameter_Manufacturer";

        /// <summary>
        /// Ends inside an open string literal, so callers must append a language Guid and a closing
        /// quote before adding a WHERE clause. The LEFT JOIN keeps rows that have no translation,
        /// and ISNULL then falls back to the untranslated Parameter_Tipos.Valor.
        /// </summary>
        public const string _SELECT2_IDIOMA = "SELECT Parameter_Manufacturer.Id, IdManufacturer, IdParameterType, "+
            "ParameterType.type AS TipoParametro, guidParameterFile, Name, DataCategory, Grupo, Visible, " +
            "Description, UserModificable, Erased, CreateDate, ErasedDate, CreateUser, ErasedUser, " +
            "ISNULL(Translations_Content.Value, Parameter_tipos.Valor) AS Valor, Parameter_Tipos.Usetxt " +
            "FROM Parameter_Manufacturer " +
            "INNER JOIN ParameterType ON Parameter_Manufacturer.IdParameterType = ParameterType.Id " +
            "INNER JOIN Parameter_Tipos ON Parameter_Manufacturer.Id = Parameter_Tipos.IdParameter_Manufacturer " +
            "LEFT JOIN Translations_Content ON Translations_Content.Origin_Table = 'Parameter_Tipos' " +
            "AND Translations_Content.Origin_Field = 'Valor'" +
            "AND Translations_Content.Origin_Id = Parameter_Tipos.Id " +
            "AND Translations_Content.Id_Language = '";

        /// <summary>
        /// Same columns and joins as the language variant but without the translation join. It is
        /// used when the manufacturer has no language, and the trailing space lets callers append a
        /// WHERE clause directly.
        /// </summary>
        public const string _SELECT2 = "SELECT Parameter_Manufacturer.Id, IdManufacturer, IdParameterType, " +
            "ParameterType.type AS TipoParametro, guidParameterFile, Name, DataCategory, Grupo, Visible, " +
            "Description, UserModificable, Erased, CreateDate, ErasedDate, CreateUser, ErasedUser, " +
            "Parameter_tipos.Valor AS Valor, Parameter_Tipos.Usetxt " +
            "FROM Parameter_Manufacturer " +
            "INNER JOIN ParameterType ON Parameter_Manufacturer.IdParameterType = ParameterType.Id " +
            "INNER JOIN Parameter_Tipos ON Parameter_Manufacturer.Id = Parameter_Tipos.IdParameter_Manufacturer ";

        /// <summary>
        /// Ends with an open quote after IdManufacturer =, so the caller appends the manufacturer
        /// Guid and the closing quote. It has no Parameter_Tipos join, so its rows carry no Valor.
        /// </summary>
        public const string _SELECT3 = "SELECT Parameter_Manufacturer.Id, IdManufacturer, IdParameterType, " +
            "ParameterType.type AS TipoParametro, guidParameterFile, Name, DataCategory, Grupo, Visible, " +
            "Description, UserModificable, Erased, CreateDate, ErasedDate, CreateUser, ErasedUser " +
            "FROM Parameter_Manufacturer " +
            "INNER JOIN ParameterType ON Parameter_Manufacturer.IdParameterType = ParameterType.Id " +
            "WHERE IdManufacturer = '";

        /// <summary>
        /// Loads all definitions of one manufacturer into the out list, restricted to Compartido
        /// rows when the manufacturer's flag asks for it. The list is created before the query, so
        /// callers get an empty list on failure. The result is true whenever a reader came back,
        /// including with zero rows, and false on a null reader or an exception, which is passed to
        /// Mensajes.MostrarError.
        /// </summary>
        public static bool SelectParameter(out List<ParameterManufacturer> lstParametrosManufacturer, Guid idManufacturer)
        {
            bool blnRdo = false;

            lstParametrosManufacturer = new List<ParameterManufacturer>();
            string strConsulta = _SELECT3;

            strConsulta += idManufacturer.ToString() + "' ";

            // The flag is read in its own query first; its result only adds the Compartido
            // condition after the manufacturer filter.
            if (ShowOnlyParametrosCompartidos(idManufacturer))
            {
                strConsulta += " AND Parameter_Manufacturer.Compartido = 'True' ";
            }

            try
            {
                using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(strConsulta, null, false))
                {
                    if (reader != null)
                    {

                        while (reader.Read())
                        {
                            // NewParameter reads TipoParametro, which _SELECT3 provides through
                            // its ParameterType join.
                            lstParametrosManufacturer.Add(NewParameter(reader));
                        }


                        blnRdo = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Mensajes.MostrarError(ex);
            }

            return blnRdo;
        }

        /// <summary>
        /// Returns the manufacturer's ShowOnlyParametrosCompartidos column, or false when no row
        /// matches, the reader is null or the read throws. A NULL column makes the bool cast throw;
        /// that lands in the catch and also yields false.
        /// </summary>
        private static bool ShowOnlyParametrosCompartidos(Guid idManufacturer)
        {
            bool showOnlyParametrosCompartidos = false;

            string strQuery = "SELECT ShowOnlyParametrosCompartidos FROM Manufacturer WHERE id = @idManufacturer";
            Dictionary<string, object> dicParametros = new Dictionary<string, object>()
            {
                { "@idManufacturer",idManufacturer}
            };

            try
            {

                using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(strQuery, dicParametros, false))
                {

                    if (reader != null && reader.Read())
                    {
                        showOnlyParametrosCompartidos = (bool)reader["ShowOnlyParametrosCompartidos"];
                    }
                }
            }
            catch (Exception ex)
            {
                Mensajes.MostrarError(ex);
            }

            return showOnlyParametrosCompartidos;
        }

        /// <summary>
        /// Like SelectParameterTipo but without the Compartido filter or the ordering. Each row
        /// goes through NewParameterTipoInterior, which may swap the guid and name for those of a
        /// linked Parameter_Manufacturer_MuroInterior row.
        /// </summary>
        public static bool SelectParameterTipoInterior(out List<ParameterManufacturer> lstParametrosTipoInterior, Guid idManufacturer, Guid idTipo)
        {
            bool blnRdo = false;

            lstParametrosTipoInterior = new List<ParameterManufacturer>();
            string strConsulta = _SELECT2_IDIOMA;

            // A Guid.Empty result means no language, and the query falls back to _SELECT2 instead
            // of closing the open literal.
            Guid idioma = cLanguage.getIdioma(idManufacturer);

            if (idioma != Guid.Empty)
            {
                strConsulta += idioma.ToString() + "'";
            }
            else
            {
                strConsulta = _SELECT2;
            }

            // Appended after either prefix; with the language variant it follows the closing quote
            // of the Id_Language condition, so the WHERE applies to the whole joined result.
            strConsulta += " WHERE IdManufacturer = '" + idManufacturer.ToString() + "' AND IdTipo = '" + idTipo.ToString() + "'";

            try
            {
                using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(strConsulta, null, false))
                {
                    if (reader != null)
                    {

                        while (reader.Read())
                        {
                            lstParametrosTipoInterior.Add(NewParameterTipoInterior(reader));
                        }

                        blnRdo = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Mensajes.MostrarError(ex);
            }

            return blnRdo;
        }



        /// <summary>
        /// Lists one manufacturer's parameters together with their values for one type. Because of
        /// the inner join on Parameter_Tipos, definitions with no value for idTipo do not appear.
        /// Values are translated when the manufacturer has a language, the shared-only filter
        /// follows the manufacturer flag, and rows come back sorted by name. The return value and
        /// the out list follow the same rules as in SelectParameter.
        /// </summary>
        public static bool SelectParameterTipo(out List<ParameterManufacturer> lstParametrosTipos, Guid idManufacturer, Guid idTipo)
        {
            bool blnRdo = false;

            lstParametrosTipos = new List<ParameterManufacturer>();
            string strConsulta = _SELECT2_IDIOMA;

            Guid idioma = cLanguage.getIdioma(idManufacturer);

            if (idioma != Guid.Empty)
            {
                strConsulta += idioma.ToString() + "'";
            }
            else
            {
                strConsulta = _SELECT2;
            }

            strConsulta += " WHERE IdManufacturer = '" + idManufacturer.ToString() + "' AND IdTipo = '" + idTipo.ToString() + "'";

            // The condition has to come after the WHERE clause built above and before ORDER BY,
            // which fixes the order of these appends.
            if (ShowOnlyParametrosCompartidos(idManufacturer))
            {
                strConsulta += " AND Parameter_Manufacturer.Compartido = 'True' ";
            }   

            strConsulta += " ORDER BY Parameter_Manufacturer.Name ";

            try
            {
                using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(strConsulta, null, false))
                {
                    if (reader != null)
                    {

                        while (reader.Read())
                        {
                            lstParametrosTipos.Add(NewParameterTipo(reader));
                        }

                        blnRdo = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Mensajes.MostrarError(ex);
            }

            return blnRdo;
        }

        /// <summary>
        /// Wraps InsertParametersType for a whole family item. Any exception, including a failed
        /// batch rethrown there, is caught here and reported as false.
        /// </summary>
        public static bool InsertParametersFamilyItem(IxviRio.UpdateBIM.Manage.Model.ManageFamilyItem familia)
        {
            bool rdo = false;
            try
            {
                rdo = cParameterManufacturer.InsertParametersType(familia, familia.IdManufacturer, familia.Types);

            }
            catch (Exception) { }
            return rdo;
        }

        /// <summary>
        /// Replaces the stored parameter values of each type in types, and returns true only if at
        /// least one batch reported affected rows. The steps run in a fixed order: old values are
        /// deleted, the Usetxt flag of the family item is read once, and each parameter is resolved
        /// to a Parameter_Manufacturer row and queued as an upsert.
        /// </summary>
        public static bool InsertParametersType(IxviRio.UpdateBIM.Manage.Model.ManageFamilyItem familia, Guid idManufacturer, List<ManageFamilyTypes> types)
        {

            string strConsulta = string.Empty;
            int paramenter_manufacturer = 0;
            DataTable dt;
            bool modify = false;

            // Deletes each type's values except those flagged IsModifiedbyAdmin, so admin-edited
            // values survive; the UPDATE condition below protects them as well. A failed delete
            // for one type is ignored and the loop moves on.
            foreach (ManageFamilyTypes type in types)
            {
                try
                {
                    strConsulta = "DELETE FROM Parameter_Tipos WHERE Id IN" +
                   "(SELECT Parameter_Tipos.Id FROM Parameter_Tipos INNER JOIN Parameter_Manufacturer pm ON Parameter_Tipos.IdParameter_Manufacturer = pm.Id " +
                   "WHERE Parameter_Tipos.IsModifiedbyAdmin <> 'True' AND IdTipo = '" + type.IdTipos + "')";
                    Conexiones.ConsultaSql(strConsulta);

                }
                catch (Exception)
                {

                }
            }
            // The Usetxt value written for every queued row is 1 when the family item row has
            // Usetxt = 1 and 0 otherwise; it is computed once, not per type.
            strConsulta = "SELECT * FROM FamilyItem WHERE Id = '" + familia.IdItem + "' AND Usetxt = 1";
            paramenter_manufacturer = 1;
            dt = Conexiones.ConsultaSql(strConsulta);

            if (dt != null && dt.Rows.Count > 0)
            {
                paramenter_manufacturer = 1;
            }
            else
            {
                paramenter_manufacturer = 0;
            }
            strConsulta = string.Empty;
            int count = 0;
            // count numbers the statements of the current batch and dic holds their parameters.
            // Both are reset together after each flush, so the suffixes stay unique within a
            // batch. count is not reset between types, so one batch can span several types.
            Dictionary<string, object> dic = new Dictionary<string, object>();
            foreach (ManageFamilyTypes type in types)
            {

                // A type without parameters is skipped; the other types are still processed.
                if (type.parametros == null)
                {
                    continue;
                }
                var param = new ParameterManufacturer();
                foreach (ParameterInType parameter in type.parametros)
                {


                    // Values for these reserved names are not queued; InsertParameterManufacturer
                    // repeats the same check before creating a definition.
                    if (parameter.parameter_name.ToUpper() != "IXVIRIOVERSIONFILE" &&
                        parameter.parameter_name.ToUpper() != "IXVIRIOVERSIONPARAMETER" &&
                        parameter.parameter_name.ToUpper() != "IXVIRIOGROUPFILE" &&
                        parameter.parameter_name.ToUpper() != "IXVIRIOVERSIONFILE2")
                    {

                        bool bol_param = false;
                        ParameterManufacturer dr;

                        // The cache or the database is tried first. Only if that fails is a new
                        // definition created, and it counts as resolved only when it comes back
                        // with a non-empty Id.
                        if (GetParameterByNameAndGuid(out dr, idManufacturer, parameter))
                        {
                            bol_param = true;
                        }
                        else
                        {
                            param = CreateNewParametersFamily(idManufacturer, type, parameter);
                            
                            if (param!=null && param.Id!=Guid.Empty)
                            {
                                bol_param = true;
                                dr=param;
                            }
                        }


                        // The flush happens before the current statement is appended. Example:
                        // statements with suffixes 0 to 99 are queued, and the next resolvable
                        // parameter arrives with count 100. Those 100 statements run, count resets
                        // to 0, and this parameter is queued as suffix 0.
                        if (count >= 100 && !string.IsNullOrEmpty(strConsulta))
                        {

                            try
                            {
                                if (!string.IsNullOrEmpty(strConsulta))
                                {
                                    using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(strConsulta, dic, false))
                                    {
                                        if (reader != null && reader.RecordsAffected > 0)
                                        {
                                            modify = true;
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {

                                // The rethrow leaves this method at once, skipping the remaining
                                // parameters and the final flush; InsertParametersFamilyItem turns
                                // it into false.
                                throw;
                            }

                            count = 0;
                            strConsulta = string.Empty;
                            dic = new Dictionary<string, object>();
                        }


                        if (bol_param)
                        {

                            // Each statement updates the stored value unless an admin changed it,
                            // or inserts it when missing. The count suffix ties the statement to
                            // its own set of entries in dic. Values removed by the delete step
                            // above are inserted again here.
                            strConsulta += " IF EXISTS (SELECT Id FROM Parameter_Tipos WHERE IdTipo = @IdTipo" + count + " AND IdParameter_Manufacturer = @IdParameter_Manufacturer" + count + " ) " +
                                       "BEGIN " +
                                       "UPDATE Parameter_Tipos SET Usetxt = @Usetxt" + count + ", Valor = @Valor" + count + ", ModifyUser = @ModifyUser" + count + ", IsInstance = @IsInstance" + count + ", ModifyDate = GETDATE() " +
                                       "WHERE IdTipo = @IdTipo" + count + " AND IdParameter_Manufacturer = @IdParameter_Manufacturer" + count + " AND IsModifiedbyAdmin <> 'True' " +
                                       "END " +
                                       "ELSE INSERT INTO Parameter_Tipos (IdTipo, IdParameter_Manufacturer, Valor, ModifyUser, Usetxt, IsInstance) " +
                                       "VALUES (@IdTipo" + count + ", @IdParameter_Manufacturer" + count + ", @Valor" + count + ", @ModifyUser" + count + ", @Usetxt" + count + ", @IsInstance" + count + ")";


                            // Entries are added only for a resolved Id. ModifyUser comes from
                            // App._idUser and Usetxt from the family item flag read above.
                            if (dr.Id != Guid.Empty)
                            {
                                dic.Add("@IdTipo" + count, type.IdTipos);
                                dic.Add("@IdParameter_Manufacturer" + count, dr.Id);
                                dic.Add("@Valor" + count, parameter.parameter_value);
                                dic.Add("@ModifyUser" + count, App._idUser);
                                dic.Add("@Usetxt" + count, paramenter_manufacturer);
                                dic.Add("@IsInstance" + count, parameter.IsInstance);

                            }
                        }
                    }
                    // Incremented for every parameter, including skipped reserved names and
                    // unresolved ones, so suffixes can have gaps; the batch check above therefore
                    // flushes once count has reached or passed 100.
                    count++;
                }
            }




            // Final flush for whatever is left after the loops, which can be fewer than 100
            // statements; an empty batch is not sent.
            try
            {
                if (!string.IsNullOrEmpty(strConsulta))
                {
                    using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(strConsulta, dic, false))
                    {
                        if (reader != null && reader.RecordsAffected > 0)
                        {
                            modify = true;
                        }
                    }
                }
            }
            catch (Exception)
            {

                throw;
            }

            
            // Clears the flag that makes GetParameterByNameAndGuid bypass the cache and rewrite
            // InternalNameParameter and IsInstance, so later lookups use the cache again.
            Variables.ActualizandoFamilia = false;
            return modify;
        }

        /// <summary>
        /// Finds the Parameter_Manufacturer row for one parameter of a manufacturer and caches it.
        /// On a match it returns true with the filled row; otherwise it returns false with an empty
        /// ParameterManufacturer. With Variables.ActualizandoFamilia false, a cached entry is
        /// returned without any query. With it true, the database is always read, and the row's
        /// InternalNameParameter and IsInstance are updated from the incoming parameter.
        /// </summary>
        private static bool GetParameterByNameAndGuid(out ParameterManufacturer parameter_manufacturer, Guid idManufacturer, ParameterInType parameter)
        {

            // A null or empty id_parameter falls back to the Guid.Empty text, which then also
            // becomes part of the cache key.
            string guid = Guid.Empty.ToString();
            if (!string.IsNullOrEmpty(parameter.id_parameter))
            {
                guid = parameter.id_parameter;
            }

            bool param = false;
            if (!Variables.ActualizandoFamilia)
            {
                if (parameters.ContainsKey(idManufacturer + parameter.parameter_name + guid)) { parameter_manufacturer = parameters[idManufacturer + parameter.parameter_name + guid ]; return true; }

            }

            string strConsulta = string.Empty;
            Dictionary<string, object> dicParametros = new Dictionary<string, object>();
            // Guid.Empty.ToString() produces exactly this text, so a parameter without
            // id_parameter is matched on name and manufacturer alone, ignoring guidParameterFile.
            if (guid == "00000000-0000-0000-0000-000000000000")
            {
                strConsulta = "SELECT Id, IdManufacturer, IdParameterType, guidParameterFile, Name, DataCategory, " +
                       "Grupo, Visible, Description, UserModificable, Erased, CreateDate, ErasedDate, CreateUser, ErasedUser, " +
                       "InternalNameParameter " +
                       "FROM Parameter_Manufacturer " +
                       "WHERE name = @name AND IdManufacturer = @IdManufacturer ";
                parameter_manufacturer = new ParameterManufacturer();

                dicParametros = new Dictionary<string, object>()
            {

                { "@IdManufacturer",idManufacturer},
                { "@name",parameter.parameter_name},
            };
            }
            else
            {
                strConsulta = "SELECT Id, IdManufacturer, IdParameterType, guidParameterFile, Name, DataCategory, " +
                       "Grupo, Visible, Description, UserModificable, Erased, CreateDate, ErasedDate, CreateUser, ErasedUser, " +
                       "InternalNameParameter " +
                       "FROM Parameter_Manufacturer " +
                       "WHERE name = @name AND IdManufacturer = @IdManufacturer AND guidParameterFile = @guidParameterFile";

                parameter_manufacturer = new ParameterManufacturer();

                dicParametros = new Dictionary<string, object>()
            {

                { "@IdManufacturer",idManufacturer},
                { "@name",parameter.parameter_name},
                { "@guidParameterFile",guid },
            };
            }


            using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(strConsulta, dicParametros, false))
            {

                if (reader != null && reader.HasRows && reader.Read())
                {
                    //actualizar si cambia el inglés del parámetro

                    if (Variables.ActualizandoFamilia)
                    {
                        // The update filters on guidParameterFile too, using the same guid text as
                        // the lookup; its reader is opened and disposed only to run the statement.
                        string strConsulta2 = "UPDATE Parameter_Manufacturer SET InternalNameParameter = @InternalNameParameter, IsInstance = @IsInstance " +
                                "WHERE name = @name AND IdManufacturer = @IdManufacturer AND guidParameterFile = @guidParameterFile";

                        Dictionary<string, object> dicParametros2 = new Dictionary<string, object>()
                    {

                        { "@IdManufacturer",idManufacturer},
                        { "@name",parameter.parameter_name},
                        { "@guidParameterFile",guid },
                        {"@InternalNameParameter", parameter.InternalNameParameter ?? (object)DBNull.Value},
                        {"@IsInstance", parameter.IsInstance},
                    };

                        using (SqlDataReader reader2 = AppCore.BdMelvilia.EjecutarConsulta(strConsulta2, dicParametros2, false))
                        {
                        }
                    }

                    // NombreBuiltInParameter and IsInstance come from the incoming parameter, not
                    // from the row, so the cached object holds the caller's latest values.
                    parameter_manufacturer = new ParameterManufacturer()
                    {
                        Id = (Guid)Conversion.DbNullToNull(reader["Id"]),
                        IdManufacturer = (Guid)Conversion.DbNullToNull(reader["IdManufacturer"]),
                        IdParameterType = (Guid)Conversion.DbNullToNull(reader["IdParameterType"]),
                        guidParameterFile = (Guid)Conversion.DbNullToNull(reader["guidParameterFile"]),
                        Name = (string)Conversion.DbNullToNull(reader["Name"]),
                        DataCategory = (string)Conversion.DbNullToNull(reader["DataCategory"]),
                        Grupo = (string)Conversion.DbNullToNull(reader["Grupo"]),
                        Visible = (bool)Conversion.DbNullToNull(reader["Visible"]),
                        Description = (string)Conversion.DbNullToNull(reader["Description"]),
                        UserModificable = (bool)Conversion.DbNullToNull(reader["UserModificable"]),
                        Erased = (bool)Conversion.DbNullToNull(reader["Erased"]),
                        CreateDate = (DateTime)Conversion.DbNullToNull(reader["CreateDate"]),
                        ErasedDate = (DateTime?)Conversion.DbNullToNull(reader["ErasedDate"]),
                        CreateUser = (Guid?)Conversion.DbNullToNull(reader["CreateUser"]),
                        ErasedUser = (Guid?)Conversion.DbNullToNull(reader["ErasedUser"]),
                        NombreBuiltInParameter = (string)Conversion.DbNullToNull(parameter.InternalNameParameter),
                        IsInstance = (bool)Conversion.DbNullToNull(parameter.IsInstance)
                    };

                    // Stored with the same key format as the check above, replacing any earlier
                    // entry.
                    parameters[idManufacturer + parameter.parameter_name + guid] = parameter_manufacturer;
                    param = true;

                }
            }




            return param;
        }

        /// <summary>
        /// Maps a row that has the TipoParametro alias but no Valor, as _SELECT3 returns.
        /// </summary>
        private static ParameterManufacturer NewParameter(SqlDataReader reader)
        {
            return new ParameterManufacturer()
            {
                Id = (Guid)Conversion.DbNullToNull(reader["Id"]),
                IdManufacturer = (Guid)Conversion.DbNullToNull(reader["IdManufacturer"]),
                IdParameterType = (Guid)Conversion.DbNullToNull(reader["IdParameterType"]),
                ParameterType = (string)Conversion.DbNullToNull(reader["TipoParametro"]),
                guidParameterFile = (Guid)Conversion.DbNullToNull(reader["guidParameterFile"]),
                Name = (string)Conversion.DbNullToNull(reader["Name"]),
                DataCategory = (string)Conversion.DbNullToNull(reader["DataCategory"]),
                Grupo = (string)Conversion.DbNullToNull(reader["Grupo"]),
                Visible = (bool)Conversion.DbNullToNull(reader["Visible"]),
                Description = (string)Conversion.DbNullToNull(reader["Description"]),
                UserModificable = (bool)Conversion.DbNullToNull(reader["UserModificable"]),
                Erased = (bool)Conversion.DbNullToNull(reader["Erased"]),
                CreateDate = (DateTime)Conversion.DbNullToNull(reader["CreateDate"]),
                ErasedDate = (DateTime?)Conversion.DbNullToNull(reader["ErasedDate"]),
                CreateUser = (Guid?)Conversion.DbNullToNull(reader["CreateUser"]),
                ErasedUser = (Guid?)Conversion.DbNullToNull(reader["ErasedUser"])
            };
        }

        /// <summary>
        /// Same mapping as NewParameter plus Valor, which holds the translated value when the
        /// language join was used.
        /// </summary>
        private static ParameterManufacturer NewParameterTipo(SqlDataReader reader)
        {
            return new ParameterManufacturer()
            {
                Id = (Guid)Conversion.DbNullToNull(reader["Id"]),
                IdManufacturer = (Guid)Conversion.DbNullToNull(reader["IdManufacturer"]),
                IdParameterType = (Guid)Conversion.DbNullToNull(reader["IdParameterType"]),
                ParameterType = (string)Conversion.DbNullToNull(reader["TipoParametro"]),
                guidParameterFile = (Guid)Conversion.DbNullToNull(reader["guidParameterFile"]),
                Name = (string)Conversion.DbNullToNull(reader["Name"]),
                DataCategory = (string)Conversion.DbNullToNull(reader["DataCategory"]),
                Grupo = (string)Conversion.DbNullToNull(reader["Grupo"]),
                Visible = (bool)Conversion.DbNullToNull(reader["Visible"]),
                Description = (string)Conversion.DbNullToNull(reader["Description"]),
                UserModificable = (bool)Conversion.DbNullToNull(reader["UserModificable"]),
                Erased = (bool)Conversion.DbNullToNull(reader["Erased"]),
                CreateDate = (DateTime)Conversion.DbNullToNull(reader["CreateDate"]),
                ErasedDate = (DateTime?)Conversion.DbNullToNull(reader["ErasedDate"]),
                CreateUser = (Guid?)Conversion.DbNullToNull(reader["CreateUser"]),
                ErasedUser = (Guid?)Conversion.DbNullToNull(reader["ErasedUser"]),
                Valor = (string)Conversion.DbNullToNull(reader["Valor"])
            };
        }

        /// <summary>
        /// Starts from the row's guidParameterFile and Name, then looks for
        /// Parameter_Manufacturer_MuroInterior rows whose guidParameterFile_Parameter equals that
        /// guid. If any exist, the first row's guid and name go into the result; every other field
        /// still comes from the main reader. This extra query runs once for each row read.
        /// </summary>
        private static ParameterManufacturer NewParameterTipoInterior(SqlDataReader reader)
        {
            Guid id = (Guid)Conversion.DbNullToNull(reader["guidParameterFile"]);
            string name = (string)Conversion.DbNullToNull(reader["Name"]);
            string selectInterior = "SELECT guidParameterFile, Name FROM Parameter_Manufacturer_MuroInterior " +
                                    "WHERE guidParameterFile_Parameter = '" + id.ToString() + "'";
            DataTable dataInterior = Conexiones.ConsultaSql(selectInterior);

            if (dataInterior != null && dataInterior.Rows.Count > 0)
            {
                // ItemArray[0] and [1] follow the column order of selectInterior:
                // guidParameterFile, then Name.
                id = (Guid)Conversion.DbNullToNull(dataInterior.Rows[0].ItemArray[0]);
                name = dataInterior.Rows[0].ItemArray[1].ToString();
            }

            return new ParameterManufacturer()
            {
                Id = (Guid)Conversion.DbNullToNull(reader["Id"]),
                IdManufacturer = (Guid)Conversion.DbNullToNull(reader["IdManufacturer"]),
                IdParameterType = (Guid)Conversion.DbNullToNull(reader["IdParameterType"]),
                ParameterType = (string)Conversion.DbNullToNull(reader["TipoParametro"]),
                guidParameterFile = id,
                Name = name,
                DataCategory = (string)Conversion.DbNullToNull(reader["DataCategory"]),
                Grupo = (string)Conversion.DbNullToNull(reader["Grupo"]),
                Visible = (bool)Conversion.DbNullToNull(reader["Visible"]),
                Description = (string)Conversion.DbNullToNull(reader["Description"]),
                UserModificable = (bool)Conversion.DbNullToNull(reader["UserModificable"]),
                Erased = (bool)Conversion.DbNullToNull(reader["Erased"]),
                CreateDate = (DateTime)Conversion.DbNullToNull(reader["CreateDate"]),
                ErasedDate = (DateTime?)Conversion.DbNullToNull(reader["ErasedDate"]),
                CreateUser = (Guid?)Conversion.DbNullToNull(reader["CreateUser"]),
                ErasedUser = (Guid?)Conversion.DbNullToNull(reader["ErasedUser"]),
                Valor = (string)Conversion.DbNullToNull(reader["Valor"])
            };
        }

        #endregion

        #region DatabaseUpdate

        /// <summary>
        /// Creates a definition for a parameter that GetParameterByNameAndGuid did not find. It
        /// returns an empty ParameterManufacturer, whose Id is Guid.Empty, when ParameterType is
        /// null or the type lookup fails, and the caller treats that as unresolved.
        /// </summary>
        private static ParameterManufacturer CreateNewParametersFamily(Guid idManufacturer, ManageFamilyTypes type, ParameterInType parameter)
        {
            //Nuevo parámetro
            var prm = new ParameterManufacturer();
            if (parameter.ParameterType != null)
            {
                //1. Creo el tipo de parámetro
                string strType = parameter.ParameterType.ToUpper();

                // strType is the uppercased name, so ParameterType rows are matched and created in
                // upper case.
                Guid idParameterType;
                if (GetParameterType(out idParameterType, strType))
                {
                    //2. Insertar en Parameter_Manufacturer
                    prm = InsertParameterManufacturer(idManufacturer, parameter, idParameterType);
                }
            }

            return prm;
        }


        /// <summary>
        /// Inserts a new definition, then reloads it through GetParameterByNameAndGuid, which fills
        /// the result and adds it to the cache. Empty and reserved names are not inserted and give
        /// an empty result. Visible is stored as true and Compartido as false, so the new row is
        /// left out while a manufacturer shows only shared parameters.
        /// </summary>
        private static ParameterManufacturer InsertParameterManufacturer(Guid idManufacturer, ParameterInType parameter, Guid idParameterType)
        {
            ParameterManufacturer prm = new ParameterManufacturer();
            if (!string.IsNullOrEmpty(parameter.parameter_name) &&
                parameter.parameter_name.ToUpper() != "IXVIRIOVERSIONFILE" &&
                parameter.parameter_name.ToUpper() != "IXVIRIOVERSIONFILE2" &&
                parameter.parameter_name.ToUpper() != "IXVIRIOVERSIONPARAMETER" &&
                parameter.parameter_name.ToUpper() != "IXVIRIOGROUPFILE")
            {
                string strInsert = "insert INTO Parameter_Manufacturer (IdManufacturer, IdParameterType, guidParameterFile, Name, Grupo, Visible, UserModificable, Compartido, CreateUser, InternalNameParameter) OUTPUT INSERTED.Id " +
                    "  VALUES(@IdManufacturer, @IdParameterType, @guidParameterFile, @Name, @Grupo, @Visible, @UserModificable, @Compartido, @CreateUser, @InternalNameParameter); ";
                // An empty id_parameter is stored as the Guid.Empty text, which matches the guid
                // GetParameterByNameAndGuid uses for the reload.
                Dictionary<string, object> dicParametros = new Dictionary<string, object>()
                {
                    { "@IdManufacturer",idManufacturer},
                    { "@IdParameterType",idParameterType},
                    { "@guidParameterFile",parameter.id_parameter== ""? Guid.Empty.ToString(): parameter.id_parameter},
                    { "@Name",parameter.parameter_name},
                    { "@Grupo",parameter.ParameterGroup},
                    { "@Visible",true},
                    { "@UserModificable",parameter.UserModifiable},
                    { "@Compartido",false},
                    { "@CreateUser",App._idUser},
                    { "@InternalNameParameter",parameter.InternalNameParameter ?? (object)DBNull.Value}
                };



                try
                {
                    using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(strInsert, dicParametros, false))
                    {
                        if (reader != null)
                        {
                            if (reader.Read())
                            {
                                // OUTPUT INSERTED.Id returns the new key as a result row; the
                                // reload below fetches the full row by name and guid rather than
                                // by this Id.
                                Guid id = (Guid)reader["Id"];
                                
                                GetParameterByNameAndGuid(out prm, idManufacturer, parameter);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Mensajes.MostrarError(ex);
                }


            }
            return prm;
        }

        /// <summary>
        /// Returns the Id of the ParameterType row with exactly this Type text, inserting that row
        /// first when none exists; both branches of the batch return a single Id column. The result
        /// is true whenever a reader came back, even if no row was read, in which case
        /// idParameterType stays Guid.Empty; it is false on an exception.
        /// </summary>
        private static bool GetParameterType(out Guid idParameterType, string parameterType)
        {
            bool blnRdo = false;
            idParameterType = Guid.Empty;

            string strConsulta = "IF EXISTS (SELECT Id FROM ParameterType WHERE Type = @parameter) BEGIN SELECT Id FROM ParameterType WHERE Type = @parameter END " +
                "ELSE INSERT INTO ParameterType(Type) OUTPUT INSERTED.Id VALUES (@parameter)";
            Dictionary<string, object> dicParametros = new Dictionary<string, object>()
            {
                { "@parameter",parameterType}
            };

            try
            {
                using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(strConsulta, dicParametros, false))
                {
                    if (reader != null)
                    {
                        if (reader.Read())
                        {
                            idParameterType = (Guid)reader["Id"];
                        }

                        blnRdo = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Mensajes.MostrarError(ex);
            }

            return blnRdo;
        }

        #endregion

    }
}

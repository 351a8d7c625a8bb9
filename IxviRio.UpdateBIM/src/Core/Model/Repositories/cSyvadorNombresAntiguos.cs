/*
 * Finds the new family, type, family item and MD5 that match an old type identifier.
 * SelectNombreNuevoFromAntiguo runs one query that goes from a manufacturer parameter through
 * types and family items to their documents, and NewNombreAntiguo turns the row it reads into a
 * SyvadorNombreAntiguos. The result comes back through the out parameter, with a bool telling
 * whether any row matched.
 */
using IxviRio.UpdateBIM.Manage.Model;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace IxviRio.UpdateBIM.Core.Model.Repositories
{
    /// <summary>
    ///  cSyvadorNombresAntiguos
    /// </summary>
    public class cSyvadorNombresAntiguos
    {
        #region Atributos

        public const string _SELECT = "SELECT mna.FamiliaAntigua, mna.TipoAntiguo, mna.FamiliaNueva, mna.TipoNuevo, mna.FamilyItem, mna.idTipo FROM SyvadorNombresAntiguos mna";

        #endregion Atributos

        #region Métodos

        public static bool SelectNombreNuevoFromAntiguo(out SyvadorNombreAntiguos syvadorNombreAntiguo, string idTipo, string extension)
        {
            bool exito = false;
            syvadorNombreAntiguo = new SyvadorNombreAntiguos();

            // Rows are limited to one parameter and one manufacturer, both fixed by name, whose
            // value equals @Valor, with a non-empty MD5 and a document name whose last three
            // characters, lower-cased, equal @Extension: "Puerta.RFA" matches "rfa" but not
            // ".rfa".
            string consulta = "SELECT " +
    "  Document.Name AS FamiliaNueva, " +
    "  tipos.Name AS TipoNuevo, " +
    "  fi.Id AS IdFamilyItem, " +
    "  Document.MD5 AS MD5 " +
    "FROM Parameter_Manufacturer " +
    "INNER JOIN Parameter_Tipos ON Parameter_Manufacturer.Id = Parameter_Tipos.IdParameter_Manufacturer " +
    "INNER JOIN Tipos ON Parameter_Tipos.IdTipo = Tipos.Id " +
    "INNER JOIN FamilyItem_Tipos fit ON Tipos.Id = fit.IdTipos " +
    "INNER JOIN FamilyItem fi ON fit.IdFamilyItem = fi.Id " +
    "INNER JOIN FamilyItem_Document ON fi.Id = FamilyItem_Document.IdFamilyItem " +
    "INNER JOIN Document ON FamilyItem_Document.IdDocument = Document.Id " +
    "WHERE Parameter_Manufacturer.Name = 'MDN_IDE_DonaNombresTipoID' " +
    "AND Parameter_Manufacturer.IdManufacturer = (SELECT id " +
    "FROM Manufacturer " +
    "WHERE Name = 'Quarovia') " +
    "AND Valor = @Valor " +
    "AND MD5 <> '' " +
    "AND (LOWER(RIGHT(Document.Name, 3)) = @Extension)";

            // Null arguments are sent as empty strings.
            Dictionary<string, object> parametros = new Dictionary<string, object> { { "@Valor", idTipo ?? string.Empty }, { "@Extension", extension ?? string.Empty } };

            try
            {
                using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(consulta, parametros, false))
                {
                    if (reader != null)
                    {
                        if (reader.HasRows)
                        {
                            // With several matches each row overwrites the last, and the query has
                            // no ORDER BY, so which row is kept is not fixed.
                            while (reader.Read())
                            {
                                syvadorNombreAntiguo = NewNombreAntiguo(reader);
                            }
                            // True only when at least one row matched; otherwise the out value
                            // stays a new empty object.
                            exito = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Mensajes.MostrarError(ex);
            }

            return exito;
        }

        private static SyvadorNombreAntiguos NewNombreAntiguo(SqlDataReader reader)
        {
            // Reads the columns by the aliases given in the query.
            return new SyvadorNombreAntiguos
            {
                FamiliaNueva = (string)Extensions.Conversion.DbNullToNull(reader["FamiliaNueva"]),
                TipoNuevo = (string)Extensions.Conversion.DbNullToNull(reader["TipoNuevo"]),
                IdFamilyItem = (Guid?)Extensions.Conversion.DbNullToNull(reader["IdFamilyItem"]),
                MD5 = (string)Extensions.Conversion.DbNullToNull(reader["MD5"])
            };
        }

        #endregion Métodos
    }
}

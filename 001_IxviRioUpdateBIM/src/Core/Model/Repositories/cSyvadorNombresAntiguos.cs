/*
 * Finds the new family and type names for an old type id. SelectNombreNuevoFromAntiguo looks for
 * types whose 'MDN_IDE_DonaNombresTipoID' parameter, from the 'Quarovia' manufacturer, holds that
 * id. It follows those types through FamilyItem to their Document and maps a matching row with
 * NewNombreAntiguo. Only the document name, type name, family item id and MD5 are filled, and the
 * result is returned through an out parameter together with a success flag.
 */
using IxviRio.UpdateBIM.Core.Model.Repositories;
using System;

namespace IxviRio.UpdateBIM.Core.Model.Repositories
{
    public class cSyvadorNombresAntiguos
    {
        public const String _SELECT = "SELECT mna.FamiliaAntigua, mna.TipoAntiguo, mna.FamiliaNueva, mna.TipoNuevo, mna.FamilyItem, mna.idTipo FROM SyvadorNombresAntiguos mna";

        /// <summary>
        /// Selecciona el nombre nuevo de la familia y el tipo según el nombre antiguo o los parametros donantes del tipo
        /// </summary>
        public static bool SelectNombreNuevoFromAntiguo(out SyvadorNombreAntiguos syvadorNombreAntiguo, String idTipo, String extension)
        {
            bool r = false;
            syvadorNombreAntiguo = new SyvadorNombreAntiguos();

            // Single quotes in idTipo and extension are doubled for the SQL literals, and a null
            // argument concatenates as an empty string. The extension is compared with the
            // lowercased last three characters of Document.Name, so it must be given lowercase
            // without a dot: 'rfa' matches 'Door.RFA'.
            string query = "SELECT " +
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
                           "AND Parameter_Manufacturer.IdManufacturer = (SELECT id  FROM Manufacturer  WHERE Name = 'Quarovia') " +
                           "AND Valor = '" + idTipo?.Replace("'", "''") + "' " +
                           "AND MD5 <> '' " +
                           "AND (LOWER(RIGHT(Document.Name, 3)) = '" + extension?.Replace("'", "''") + "')";

            try
            {
                using (var reader = AppCore.BdMelvilia.EjecutarConsulta(query, null, false))
                {
                    if (reader != null && reader.HasRows)
                    {
                        // Each row overwrites the previous one, so when several documents match,
                        // the last row read wins.
                        while (reader.Read())
                        {
                            syvadorNombreAntiguo = NewNombreAntiguo(reader);
                        }
                        // With no rows, r stays false and the out value is the empty object
                        // created above.
                        r = true;
                    }
                }
            }
            catch(Exception ex)
            {
                Mensajes.MostrarError(ex);
            }

            return r;
        }

        /// <summary>
        /// Reads columns by the query's aliases; IdFamilyItem is a nullable Guid, so a NULL id maps
        /// to null.
        /// </summary>
        private static SyvadorNombreAntiguos NewNombreAntiguo(System.Data.SqlClient.SqlDataReader reader)
        {
            return new SyvadorNombreAntiguos()
            {
                FamiliaNueva = (string)Conversion.DbNullToNull(reader["FamiliaNueva"]),
                TipoNuevo = (string)Conversion.DbNullToNull(reader["TipoNuevo"]),
                IdFamilyItem = (Guid?)Conversion.DbNullToNull(reader["IdFamilyItem"]),
                MD5 = (string)Conversion.DbNullToNull(reader["MD5"])
            };
        }
    }
}

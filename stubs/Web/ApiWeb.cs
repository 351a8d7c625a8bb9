// Stands in for the product's web API that the add-in calls (ParametroBusqueda, GestorContenido,
// Documentos/MainWindow): the parameter search and the upload and delete of a family item's
// attachments, done on the UpdateBIM database (PostgreSQL, through Npgsql). Every call must carry a
// token handed out by the sign-in stand-in (Cuentas), else 401.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;
using Npgsql;

namespace UpdateBIM.Web
{
    internal class ApiWeb
    {
        private readonly string cadena;
        private readonly Cuentas cuentas;

        internal ApiWeb(string cadena, Cuentas cuentas)
        {
            this.cadena = cadena;
            this.cuentas = cuentas;
        }

        /// <summary>
        /// GET parameters/list_parameters_values: los valores distintos del parámetro en los tipos
        /// de los items del fabricante (solo publicados si type=1; de la clase id_class y sus
        /// subclases si se da), traducidos al idioma pedido cuando hay traducción.
        /// </summary>
        internal (int, JToken) ListarValores(NameValueCollection q)
        {
            if (cuentas.EmailDeToken(q["accessToken"]) == null) return (401, Cuentas.Error("AUTH.INVALID_TOKEN"));
            if (!Guid.TryParse(q["id_parameter"], out Guid idParametro) || !Guid.TryParse(q["id_manufacturer"], out Guid idFabricante))
                return (400, Cuentas.Error("ERROR.INVALID_PARAMETERS"));
            Guid.TryParse(q["id_class"], out Guid idClase);

            using (var con = Abrir())
            {
                Guid idioma = Idioma(con, q.GetValues("language"));
                string sql =
                    "WITH RECURSIVE clases AS (SELECT Id FROM FamilyClass WHERE Id = @clase " +
                    "UNION SELECT FamilyClass.Id FROM FamilyClass INNER JOIN clases ON FamilyClass.IdSubNivel = clases.Id) " +
                    "SELECT DISTINCT COALESCE(Translations_Content.Value, Parameter_Tipos.Valor) AS Valor FROM Parameter_Tipos " +
                    "INNER JOIN FamilyItem_Tipos ON FamilyItem_Tipos.IdTipos = Parameter_Tipos.IdTipo " +
                    "INNER JOIN FamilyItem ON FamilyItem.Id = FamilyItem_Tipos.IdFamilyItem " +
                    "LEFT JOIN Translations_Content ON Translations_Content.Origin_Table = 'Parameter_Tipos' AND Translations_Content.Origin_Field = 'Valor' " +
                    "AND Translations_Content.Origin_Id = Parameter_Tipos.Id AND Translations_Content.Id_Language = @idioma " +
                    "WHERE Parameter_Tipos.IdParameter_Manufacturer = @parametro AND FamilyItem.IdManufacturer = @fabricante " +
                    (q["type"] == "1" ? "AND FamilyItem.IsPublished = true " : "") +
                    (idClase != Guid.Empty ? "AND FamilyItem.Id IN (SELECT IdFamilyItem FROM FamilyClass_FamilyItem WHERE IdFamilyClass IN (SELECT Id FROM clases)) " : "");
                var valores = new JArray();
                using (var cmd = new NpgsqlCommand(sql, con))
                {
                    cmd.Parameters.AddWithValue("clase", idClase);
                    cmd.Parameters.AddWithValue("idioma", idioma);
                    cmd.Parameters.AddWithValue("parametro", idParametro);
                    cmd.Parameters.AddWithValue("fabricante", idFabricante);
                    using (var dr = cmd.ExecuteReader())
                        while (dr.Read())
                            if (!dr.IsDBNull(0) && dr.GetString(0) != "") valores.Add(dr.GetString(0));
                }
                return (200, valores);
            }
        }

        /// <summary>
        /// POST parameters/list_familyitem con el cuerpo Parameters: los Id de los items del
        /// fabricante que tienen un tipo cuyo valor (o una traducción de él) está entre los pedidos
        /// para cada parámetro. Los parámetros sin valores no filtran.
        /// </summary>
        internal (int, JToken) ListarItems(JObject cuerpo)
        {
            if (cuentas.EmailDeToken((string)cuerpo?["accessToken"]) == null) return (401, Cuentas.Error("AUTH.INVALID_TOKEN"));
            if (!Guid.TryParse((string)cuerpo["id_manufacturer"], out Guid idFabricante)) return (400, Cuentas.Error("ERROR.INVALID_PARAMETERS"));

            using (var con = Abrir())
            using (var cmd = new NpgsqlCommand())
            {
                cmd.Connection = con;
                cmd.Parameters.AddWithValue("fabricante", idFabricante);
                string sql = "SELECT DISTINCT FamilyItem.Id FROM FamilyItem LEFT JOIN FamilyItem_Tipos ON FamilyItem_Tipos.IdFamilyItem = FamilyItem.Id " +
                    "WHERE FamilyItem.IdManufacturer = @fabricante";
                int i = 0;
                foreach (JToken p in (cuerpo["parameters"] as JArray) ?? new JArray())
                {
                    string[] valores = (p["valores"] as JArray)?.Select(v => (string)v).ToArray() ?? new string[0];
                    if (valores.Length == 0) continue;
                    if (!Guid.TryParse((string)p["parametro"]?["Id"], out Guid idParametro)) return (400, Cuentas.Error("ERROR.INVALID_PARAMETERS"));
                    sql += " AND EXISTS (SELECT 1 FROM Parameter_Tipos LEFT JOIN Translations_Content ON Translations_Content.Origin_Table = 'Parameter_Tipos' " +
                        "AND Translations_Content.Origin_Field = 'Valor' AND Translations_Content.Origin_Id = Parameter_Tipos.Id " +
                        "WHERE Parameter_Tipos.IdTipo = FamilyItem_Tipos.IdTipos AND Parameter_Tipos.IdParameter_Manufacturer = @p" + i +
                        " AND (Parameter_Tipos.Valor = ANY(@v" + i + ") OR Translations_Content.Value = ANY(@v" + i + ")))";
                    cmd.Parameters.AddWithValue("p" + i, idParametro);
                    cmd.Parameters.AddWithValue("v" + i, valores);
                    i++;
                }
                cmd.CommandText = sql;
                var ids = new JArray();
                using (var dr = cmd.ExecuteReader())
                    while (dr.Read()) ids.Add(dr.GetGuid(0).ToString());
                return (200, ids);
            }
        }

        /// <summary>
        /// POST FamilyItems/upload_document {name, document (data URI en base64), file_length,
        /// token, itemId, file_name}: guarda el fichero (DocumentData, Attachment) y lo une al item
        /// (FamilyItem_Attachment, sin idioma), como lo lee cDocumentAttachment.
        /// </summary>
        internal (int, JToken) SubirDocumento(JObject cuerpo)
        {
            if (cuentas.EmailDeToken((string)cuerpo?["token"]) == null) return (401, Cuentas.Error("AUTH.INVALID_TOKEN"));
            string documento = (string)cuerpo["document"] ?? "";
            string nombre = string.IsNullOrEmpty((string)cuerpo["name"]) ? (string)cuerpo["file_name"] : (string)cuerpo["name"];
            if (!Guid.TryParse((string)cuerpo["itemId"], out Guid idItem) || string.IsNullOrEmpty(nombre) || !documento.Contains("base64,"))
                return (400, Cuentas.Error("ERROR.INVALID_PARAMETERS"));
            byte[] datos = Convert.FromBase64String(documento.Substring(documento.IndexOf("base64,") + 7));
            string md5;
            using (var h = MD5.Create()) md5 = BitConverter.ToString(h.ComputeHash(datos)).Replace("-", "").ToLowerInvariant();

            using (var con = Abrir())
            using (var tr = con.BeginTransaction())
            {
                if (Ejecutar(con, "SELECT COUNT(*) FROM FamilyItem WHERE Id = @item", new Dictionary<string, object> { ["item"] = idItem }) == 0)
                    return (404, Cuentas.Error("ITEM.NOT_FOUND"));
                Guid idData = Guid.NewGuid(), idAttachment = Guid.NewGuid(), id = Guid.NewGuid();
                Ejecutar(con, "INSERT INTO DocumentData (Id, Data) VALUES (@id, @data)", new Dictionary<string, object> { ["id"] = idData, ["data"] = datos });
                Ejecutar(con, "INSERT INTO Attachment (Id, IdData, MD5, Size) VALUES (@id, @data, @md5, @size)",
                    new Dictionary<string, object> { ["id"] = idAttachment, ["data"] = idData, ["md5"] = md5, ["size"] = datos.Length });
                Ejecutar(con, "INSERT INTO FamilyItem_Attachment (Id, IdFamilyItem, IdAttachment, Name) VALUES (@id, @item, @attachment, @name)",
                    new Dictionary<string, object> { ["id"] = id, ["item"] = idItem, ["attachment"] = idAttachment, ["name"] = nombre });
                tr.Commit();
                return (200, new JObject { ["id"] = id.ToString() });
            }
        }

        /// <summary>
        /// POST FamilyItems/delete_document {attachmentId, token, itemId}: quita el adjunto del
        /// item, y el fichero cuando ningún otro item lo usa.
        /// </summary>
        internal (int, JToken) BorrarDocumento(JObject cuerpo)
        {
            if (cuentas.EmailDeToken((string)cuerpo?["token"]) == null) return (401, Cuentas.Error("AUTH.INVALID_TOKEN"));
            if (!Guid.TryParse((string)cuerpo["attachmentId"], out Guid id) || !Guid.TryParse((string)cuerpo["itemId"], out Guid idItem))
                return (400, Cuentas.Error("ERROR.INVALID_PARAMETERS"));

            using (var con = Abrir())
            using (var tr = con.BeginTransaction())
            {
                var p = new Dictionary<string, object> { ["id"] = id, ["item"] = idItem };
                Guid idAttachment;
                using (var cmd = Comando(con, "SELECT IdAttachment FROM FamilyItem_Attachment WHERE Id = @id AND IdFamilyItem = @item", p))
                {
                    object o = cmd.ExecuteScalar();
                    if (o == null) return (404, Cuentas.Error("ATTACHMENT.NOT_FOUND"));
                    idAttachment = (Guid)o;
                }
                Ejecutar(con, "DELETE FROM FamilyItem_Attachment_Languages WHERE IdFamilyItem_Attachment = @id", p);
                Ejecutar(con, "DELETE FROM Tipos_Attachment WHERE IdFamilyItem_Attachment = @id", p);
                Ejecutar(con, "DELETE FROM FamilyItem_Attachment WHERE Id = @id", p);
                var a = new Dictionary<string, object> { ["attachment"] = idAttachment };
                if (Ejecutar(con, "SELECT COUNT(*) FROM FamilyItem_Attachment WHERE IdAttachment = @attachment", a) == 0)
                {
                    Ejecutar(con, "DELETE FROM DocumentData WHERE Id IN (SELECT IdData FROM Attachment WHERE Id = @attachment)", a);
                    Ejecutar(con, "DELETE FROM Attachment WHERE Id = @attachment", a);
                }
                tr.Commit();
                return (200, new JObject { ["id"] = id.ToString() });
            }
        }

        private NpgsqlConnection Abrir()
        {
            var con = new NpgsqlConnection(cadena);
            con.Open();
            return con;
        }

        private static NpgsqlCommand Comando(NpgsqlConnection con, string sql, Dictionary<string, object> parametros)
        {
            var cmd = new NpgsqlCommand(sql, con);
            foreach (var p in parametros) cmd.Parameters.AddWithValue(p.Key, p.Value);
            return cmd;
        }

        /// <summary>
        /// Ejecuta la orden: un SELECT COUNT da la cuenta; las demás, las filas afectadas.
        /// </summary>
        private static long Ejecutar(NpgsqlConnection con, string sql, Dictionary<string, object> parametros)
        {
            using (var cmd = Comando(con, sql, parametros))
                return sql.StartsWith("SELECT COUNT") ? (long)cmd.ExecuteScalar() : cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// El idioma de las traducciones: un Guid de Languages si se manda, si no el del código ISO
        /// ("es-es" vale por "es-es" o por "es"); Guid.Empty si no hay ninguno.
        /// </summary>
        private static Guid Idioma(NpgsqlConnection con, string[] idiomas)
        {
            Guid idioma = Guid.Empty;
            foreach (string texto in idiomas ?? new string[0])
            {
                if (Guid.TryParse(texto, out Guid g)) return g;
                if (idioma != Guid.Empty) continue;
                using (var cmd = Comando(con, "SELECT Id FROM Languages WHERE lower(ISO) = lower(@iso) OR lower(ISO) = lower(split_part(@iso, '-', 1)) ORDER BY length(ISO) DESC LIMIT 1",
                    new Dictionary<string, object> { ["iso"] = texto }))
                    if (cmd.ExecuteScalar() is Guid encontrado) idioma = encontrado;
            }
            return idioma;
        }
    }
}

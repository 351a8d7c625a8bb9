/*
 * Reads and writes a SQL Server database for the add-in: it logs usage rows in MetricsData,
 * deletes and looks up rows by key, and stores files as blobs in DocumentData. Images are linked
 * through Image (name, MD5, IdData) and Image_Thumbnail rows. Storing an image runs
 * InsertDataImage, then existDataMD5 to reuse a row with the same hash, then a DocumentData
 * insert, InsertImage and InsertThumbnail. Reads return a blob as bytes, a WPF BitmapImage, a
 * System.Drawing.Image or a file on disk. The static thumnaisById dictionary is shared state that
 * InsertThumbnail and getThumbnail both fill. Most methods catch exceptions and return false,
 * Guid.Empty, null or a fallback image instead of throwing.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Windows.Media.Imaging;
using System.Collections.Generic;
using System.Linq;

namespace IxviRio.UpdateBIM.Core
{
    /// <summary>
    /// Every member is static. Methods that send a blob as a typed VarBinary parameter open their
    /// own SqlConnection from Conexiones.cadenaConexion. Most other queries go through
    /// AppCore.BdMelvilia with a dictionary of parameter names and values.
    /// </summary>
    public class Consultas
    {
        /// <summary>
        /// Bitmap cache keyed by Guid. InsertThumbnail adds the full image file under the new Image
        /// id, and getThumbnail adds decoded thumbnails under the id it was asked for. Nothing in
        /// this class removes entries, so they last as long as the static field.
        /// </summary>
        internal static Dictionary<Guid, System.Windows.Media.Imaging.BitmapImage> thumnaisById = new Dictionary<Guid, BitmapImage>();
        public static Autodesk.Revit.DB.Document document;
        /// <summary>
        /// Writes one MetricsData row for a usage event and returns whether BdMelvilia reported the
        /// command as executed. It returns false on any exception.
        /// </summary>
        public static bool InsertRegistro(string version, int cant, Guid userId, bool actualizacion, Guid? idTipo = null)
        {
            bool procesado = false;
            // The metric id picks the event kind. One fixed GUID is used for a first insertion,
            // and another replaces it when actualizacion is true.
            string idMet = "376bc7f5-faf9-4c0b-9c61-8bab7a70f6cc";
            if (actualizacion)
                idMet = "a0c3d9a3-ba70-4310-993b-1185c3b41d67";
            Guid IdMue = Guid.Empty;
            Guid IdMav = Guid.Empty;
            string gh = string.Empty;
            // GetVersionData resolves the version string into three outputs. Only IdMav is written
            // to the row, as Value4.
            AppCore.GetVersionData(version, out IdMue, out IdMav, out gh);

            // The Date column is filled by the server's GETDATE(), not by the client clock. All
            // three metric methods use this same column list.
            string sql = "INSERT INTO " +
                               "MetricsData " +
                                    "(IdMetric, Value1, Value2, Value3, Value4, Value5, Value6, Date, IdUser, programVersion) " +
                               "VALUES " +
                                "(@IdMetric, @Value1, @Value2, @Value3, @Value4, @Value5, @Value6, GETDATE(), @IdUser, @programVersion)";
            // Value1 to Value3 identify who logged the event, using AppCore's user, machine and
            // IP. Value5 is the count. Value6 is sent as DBNull when no idTipo is given, so the
            // column gets SQL NULL rather than an empty Guid. programVersion is a fixed literal
            // string.
            Dictionary<string, object> parametros = new Dictionary<string, object> {
                {"@IdMetric", idMet}
                ,{"@Value1", AppCore.Usuario}
                ,{"@Value2", AppCore.Maquina}
                ,{"@Value3", AppCore.Ip}
                ,{"@Value4", IdMav}
                ,{"@Value5", cant}
                ,{"@Value6", idTipo.HasValue ? (object)idTipo : DBNull.Value}
                ,{"@IdUser", userId}
                ,{"@programVersion", "2025022400"}
            };

            // A failed insert is not reported. The exception is swallowed, procesado stays false,
            // and the caller's work goes on.
            try
            {
                procesado = AppCore.BdMelvilia.EjecutarComando(sql, parametros, false);
            }
            catch (Exception)
            {
            }
            return procesado;
        }
        /// <summary>
        /// Same MetricsData shape as InsertRegistro, but with a single fixed metric id and no
        /// update variant. Value6 carries the group id, or NULL when idGrupo has no value.
        /// </summary>
        public static bool InsertMetricaInsercionGrupo(string version, int cant, Guid userId, Guid? idGrupo)
        {
            bool procesado = false;
            string idMet = "c5af0ac4-fd28-4d93-a2e1-7dbc8503d3e4";
            Guid IdMue = Guid.Empty;
            Guid IdMav = Guid.Empty;
            string gh = string.Empty;
            AppCore.GetVersionData(version, out IdMue, out IdMav, out gh);

            string sql = "INSERT INTO " +
                               "MetricsData " +
                                    "(IdMetric, Value1, Value2, Value3, Value4, Value5, Value6, Date, IdUser, programVersion) " +
                               "VALUES " +
                                "(@IdMetric, @Value1, @Value2, @Value3, @Value4, @Value5, @Value6, GETDATE(), @IdUser, @programVersion)";

            Dictionary<string, object> parametros = new Dictionary<string, object> {
                {"@IdMetric", idMet}
                ,{"@Value1", AppCore.Usuario}
                ,{"@Value2", AppCore.Maquina}
                ,{"@Value3", AppCore.Ip}
                ,{"@Value4", IdMav}
                ,{"@Value5", cant}
                ,{"@Value6", idGrupo.HasValue ? (object)idGrupo : DBNull.Value}
                ,{"@IdUser", userId}
                ,{"@programVersion", "2025022400"}
            };

            try
            {
                procesado = AppCore.BdMelvilia.EjecutarComando(sql, parametros, false);
            }
            catch (Exception)
            {
            }
            return procesado;
        }
        /// <summary>
        /// Logs a content-manager event. Unlike the other metric writers, it does not call
        /// GetVersionData. Value4 holds the item id (NULL when absent), Value5 the MD5 string and
        /// Value6 the name, and actualizacion switches between two fixed metric ids.
        /// </summary>
        public static bool InsertRegistroGestorContenido(Guid userId, bool actualizacion, Guid? idItem, string MD5, string nombre)
        {
            bool procesado = false;
            string idMet = "a826bf68-1915-4880-849f-d77e803c19dc";
            if (actualizacion)
                idMet = "64734ec0-f328-4760-ba3a-8a6414be3650";

            string sql = "INSERT INTO " +
                               "MetricsData " +
                                    "(IdMetric, Value1, Value2, Value3, Value4, Value5, Value6, Date, IdUser, programVersion) " +
                               "VALUES " +
                                "(@IdMetric, @Value1, @Value2, @Value3, @Value4, @Value5, @Value6, GETDATE(), @IdUser, @programVersion)";
            Dictionary<string, object> parametros = new Dictionary<string, object> {
                {"@IdMetric", idMet}
                ,{"@Value1", AppCore.Usuario}
                ,{"@Value2", AppCore.Maquina}
                ,{"@Value3", AppCore.Ip}
                ,{"@Value4", idItem.HasValue ? (object)idItem : DBNull.Value }
                ,{"@Value5", MD5}
                ,{"@Value6", nombre}
                ,{"@IdUser", userId}
                ,{"@programVersion", "2025022400"}
            };

            try
            {
                procesado = AppCore.BdMelvilia.EjecutarComando(sql, parametros, false);
            }
            catch (Exception)
            {
            }
            return procesado;
        }
        /// <summary>
        /// Deletes every row of tabla whose campo equals id, and returns the executor's result. The
        /// table and column names are pasted into the SQL text as given, and only the id is a
        /// parameter. Callers must therefore pass real identifiers.
        /// </summary>
        public static bool Borrar(Guid id, string tabla, string campo, bool mensaje = false)
        {
            bool Borrado = false;
            string sql = "DELETE " + tabla + " WHERE " + campo + " = @Id";
            Dictionary<string, object> parametros = new Dictionary<string, object> { { "@Id", id } };
            try
            {
                Borrado = AppCore.BdMelvilia.EjecutarComando(sql, parametros, false);
            }
            catch (Exception ex)
            {
                // The error box appears only when mensaje is true. Both branches show the same
                // translated text, so a foreign-key conflict and any other failure look alike to
                // the user. With mensaje false, a failure only shows up as a false return.
                if (mensaje)
                    if (ex.Message.Contains("Instrucción DELETE en conflicto con la restricción REFERENCE"))
                    {
                        Core.Mensajes.MostrarError(Conversion.Idioma("No se ha podido eliminar el resistro seleccionado."));
                    }
                    else
                    {
                        Core.Mensajes.MostrarError(Conversion.Idioma("No se ha podido eliminar el resistro seleccionado."));
                    }
            }
            return Borrado;
        }
        /// <summary>
        /// Deletes rows matched on a two-column key, with both values passed as parameters. As in
        /// Borrar, the table and column names are concatenated into the SQL text.
        /// </summary>
        public static bool BorrarClaveDoble(Guid id1, Guid id2, string tabla, string campo1, string campo2, bool mensaje = false)
        {
            bool Borrado = false;
            string sql = "DELETE " + tabla + " WHERE " + campo1 + " = @Id1 AND " + campo2 + " = @Id2";
            Dictionary<string, object> parametros = new Dictionary<string, object> { { "@Id1", id1 }, { "@Id2", id2 } };
            try
            {
                Borrado = AppCore.BdMelvilia.EjecutarComando(sql, parametros, false);
            }
            catch (Exception ex)
            {
                // The message check decides when the user sees an error. A foreign-key (REFERENCE)
                // conflict is shown only when mensaje is true. Any other exception is shown
                // whatever mensaje is. The method returns false in both cases.
                if (ex.Message.Contains("Instrucción DELETE en conflicto con la restricción REFERENCE"))
                {
                    if (mensaje)
                    {
                        string[] tablas = ex.Message.ToString().Split(',');
                        Core.Mensajes.MostrarError(Conversion.Idioma("No se ha podido eliminar el resistro seleccionado."));
                    }
                }
                else
                {
                    Core.Mensajes.MostrarError(Conversion.Idioma("No se ha podido eliminar el resistro seleccionado."));
                }
            }
            return Borrado;
        }
        /// <summary>
        /// Returns the Id of a row in tabla whose campo equals valor. It returns Guid.Empty when
        /// nothing matches or the query throws, and the result table must have a column named Id.
        /// </summary>
        internal static Guid CompruebaSiExisteId(string tabla, string campo, string valor)
        {
            Guid Id = Guid.Empty;
            try
            {
                string sql = "SELECT Id FROM " + tabla + " WHERE " + campo + " = @Valor";
                // A null valor is sent as DBNull. Under normal SQL comparison, "= NULL" matches no
                // row, so a null search yields Guid.Empty.
                Dictionary<string, object> parametros = new Dictionary<string, object> { { "@Valor", (object)valor ?? DBNull.Value } };

                using (SqlDataReader Reader = AppCore.BdMelvilia.EjecutarConsulta(sql, parametros, false))
                {
                    // The loop keeps overwriting Id, so when several rows match, the last one the
                    // reader returns wins.
                    if (Reader != null)
                        if (Reader.HasRows)
                            while (Reader.Read())
                                Id = (Guid)Reader["Id"];
                }
            }
            catch (Exception) { return Guid.Empty; }
            return Id;
        }
        /// <summary>
        /// Returns true when no row in tabla has campo equal to valor. If the query throws, the
        /// error is shown and false is returned, so a failure reads as "not unique".
        /// </summary>
        internal static bool claveUnica(string tabla, string campo, string valor, bool modificar, Guid id)
        {
            bool Unico = false;
            string sql = "SELECT Id FROM " + tabla + " WHERE " + campo + " = @Campo";
            Dictionary<string, object> parametros = new Dictionary<string, object> { { "@Campo", valor } };
            // When editing, the existing record is excluded by its id so it does not clash with
            // itself. The filter names Manufacturer.Id literally and embeds id as a quoted string.
            if (modificar) sql = sql + " AND Manufacturer.Id != '" + id + "'";
            try
            {
                using (SqlDataReader Reader = AppCore.BdMelvilia.EjecutarConsulta(sql, parametros, false))
                {
                    // Only the presence of rows matters here. A null reader would throw, and the
                    // catch block then reports that error.
                    if (!Reader.HasRows)
                        Unico = true;
                }
            }
            catch (Exception ex)
            {
                Core.Mensajes.MostrarError(ex);
            }
            return Unico;
        }
        /// <summary>
        /// Stores an image file and returns its Image row id, or Guid.Empty on any failure. Files
        /// with the same MD5 share one stored blob. A thumbnail is ensured for the result whether
        /// the image was newly stored or already present.
        /// </summary>
        public static Guid InsertDataImage(string FilePath)
        {
            Guid insertado = Guid.Empty;
            if (!string.IsNullOrEmpty(FilePath))
            {
                // An empty path or an empty MD5 result skips everything, and the method returns
                // Guid.Empty.
                string valorMD5 = AppCore.CalculateMD5(FilePath);
                if (!string.IsNullOrEmpty(valorMD5))
                {
                    byte[] fileByes;
                    // The whole file is read into memory before the duplicate check. This read is
                    // outside any try, so an I/O error here reaches the caller.
                    using (FileStream fs = new FileStream(FilePath, FileMode.Open, FileAccess.Read))
                    {
                        using (BinaryReader br = new BinaryReader(fs))
                        {
                            fileByes = br.ReadBytes((Int32)fs.Length);
                        }
                    }
                    // If an Image row with the same MD5 exists, its id is reused and no new
                    // DocumentData row is written.
                    insertado = existDataMD5(valorMD5);
                    if (insertado == Guid.Empty)
                    {
                        using (SqlConnection connection = new SqlConnection(Conexiones.cadenaConexion))
                        {
                            // OUTPUT INSERTED.[Id] INTO a table variable captures the
                            // uniqueidentifier the server generates for the new DocumentData row.
                            // The final SELECT then returns it as a one-row result.
                            string sql = "DECLARE @MyTableVar table([Id] [uniqueidentifier]) Insert [DocumentData] ([Data]) OUTPUT INSERTED.[Id] INTO @MyTableVar VALUES (@Data); SELECT[Id] FROM @MyTableVar";
                            using (SqlCommand command = new SqlCommand()
                            {
                                Connection = connection,
                                CommandText = sql
                            })
                            {
                                // The parameter is typed VarBinary with the exact byte count, so
                                // the blob is sent as binary data.
                                command.Parameters.Add("@Data", SqlDbType.VarBinary, fileByes.Length).Value = fileByes;

                                try
                                {
                                    connection.Open();
                                    using (SqlDataReader Reader = command.ExecuteReader())
                                    {
                                        if (Reader != null)
                                            if (Reader.HasRows)
                                                while (!Reader.IsClosed && Reader.Read())
                                                {
                                                    Guid IdData = (Guid)Reader[0];
                                                    // Closing the reader makes the `!Reader.IsClosed`
                                                    // check stop the loop, so only the first returned
                                                    // DocumentData id is used and `InsertImage` runs
                                                    // once. `InsertImage` goes through
                                                    // `AppCore.BdMelvilia`, not through this connection.
                                                    Reader.Close();
                                                    insertado = InsertImage(valorMD5, FilePath, IdData);
                                                }
                                    }
                                    connection.Close();
                                }
                                catch (Exception ex) { return Guid.Empty; }
                            }
                        }
                    }
                    // This runs for both a reused and a new Image id. InsertThumbnail itself skips
                    // images that already have a thumbnail row.
                    if (insertado != Guid.Empty)
                    {
                        InsertThumbnail(FilePath, insertado);
                    }
                }
            }
            return insertado;
        }
        /// <summary>
        /// Adds the Image row that links a name and MD5 to an existing DocumentData id. It returns
        /// the Image id, or Guid.Empty if no row was inserted or an error occurred.
        /// </summary>
        private static Guid InsertImage(string valorMD5, string filePath, Guid imageData)
        {
            Guid insertado = Guid.Empty;
            string sql = "INSERT INTO Image (Name, MD5, IdData) VALUES (@Name, @MD5, @IdData)";
            Dictionary<string, object> parametros = new Dictionary<string, object>
                    { { "@Name", Path.GetFileName(filePath) }
                    , { "@MD5", valorMD5 }
                    , { "@IdData", imageData}
                    };
            try
            {
                using (SqlDataReader Reader = AppCore.BdMelvilia.EjecutarConsulta(sql, parametros, false))
                {
                    if (Reader != null)
                        if (Reader.RecordsAffected > 0)
                        {
                            Reader.Close();
                            // The INSERT does not return the new id, so it is looked up again by
                            // MD5. If several Image rows share this hash, existDataMD5 returns the
                            // last one read.
                            insertado = existDataMD5(valorMD5);
                        }
                }
            }
            catch (Exception ex) { return Guid.Empty; }
            return insertado;
        }
        /// <summary>
        /// Finds an Image row by MD5 hash and returns its id. It returns Guid.Empty when there is
        /// no match, when the MD5 is null (NULL never matches) or when the query throws.
        /// </summary>
        private static Guid existDataMD5(string valorMD5)
        {
            Guid idImage = Guid.Empty;
            string sql = "Select Id FROM Image WHERE MD5 = @MD5";
            Dictionary<string, object> parametros = new Dictionary<string, object> { { "@MD5", (object)valorMD5 ?? DBNull.Value } };
            try
            {
                using (SqlDataReader Reader = AppCore.BdMelvilia.EjecutarConsulta(sql, parametros, false))
                {
                    if (Reader != null)
                        if (Reader.HasRows)
                        {
                            while (Reader.Read())
                                idImage = (Guid)Reader["Id"];
                            Reader.Close();
                        }
                }
            }
            catch (Exception ex) { return Guid.Empty; }
            return idImage;
        }
        /// <summary>
        /// Adds a thumbnail row for an Image id unless one exists, then caches the image for later
        /// getThumbnail calls. It fails silently: there is no return value, and exceptions end the
        /// method.
        /// </summary>
        private static void InsertThumbnail(string FilePath, Guid insertado)
        {
            // Existence is checked through CompruebaSiExisteId. That method selects an Id column,
            // so Image_Thumbnail is queried by IdImage and must expose an Id.
            var existe = CompruebaSiExisteId("Image_Thumbnail", "IdImage", insertado.ToString());
            if (existe == Guid.Empty)
            {
                AppCore app = new AppCore();
                // The thumbnail bytes come from AppCore.GetThumb. A null or empty array means no
                // row is written and nothing is cached.
                byte[] thumb = app.GetThumb(FilePath);
                if (thumb != null && thumb.Length > 0)
                {

                    using (SqlConnection connection = new SqlConnection(Conexiones.cadenaConexion))
                    {
                        // The scope_identity value from ExecuteScalar is not read. Only the insert
                        // itself matters.
                        string sql = "INSERT INTO Image_Thumbnail (Thumbnail, IdImage) VALUES (@Thumbnail, @IdImage); SELECT CAST(scope_identity() AS int);";
                        using (SqlCommand command = new SqlCommand
                        {
                            Connection = connection,
                            CommandText = sql
                        })
                        {
                            command.Parameters.Add("@Thumbnail", SqlDbType.VarBinary, thumb.Length).Value = thumb;
                            command.Parameters.AddWithValue("@IdImage", insertado);
                            try
                            {
                                connection.Open();

                                command.ExecuteScalar();
                                // The cached bitmap is built from the original file path, not from
                                // the thumbnail bytes just stored. It is keyed by the Image id.
                                var bitmap = new BitmapImage();
                                bitmap.BeginInit();
                                bitmap.UriSource = new Uri(FilePath);
                                bitmap.EndInit();

                                thumnaisById[insertado] = bitmap;
                            }
                            catch (Exception ex) { return; }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Same insert-if-missing logic as InsertThumbnail, but the caller supplies the thumbnail
        /// bytes. The cache is not updated.
        /// </summary>
        internal static void InsertThumbnailFromData(byte[] thumb, Guid insertado)
        {
            var existe = CompruebaSiExisteId("Image_Thumbnail", "IdImage", insertado.ToString());
            if (existe == Guid.Empty)
            {
                if (thumb != null && thumb.Length > 0)
                {

                    using (SqlConnection connection = new SqlConnection(Conexiones.cadenaConexion))
                    {
                        string sql = "INSERT INTO Image_Thumbnail (Thumbnail, IdImage) VALUES (@Thumbnail, @IdImage); SELECT CAST(scope_identity() AS int);";

                        using (SqlCommand command = new SqlCommand
                        {
                            Connection = connection,
                            CommandText = sql
                        })
                        {
                            command.Parameters.Add("@Thumbnail", SqlDbType.VarBinary, thumb.Length).Value = thumb;
                            command.Parameters.AddWithValue("@IdImage", insertado);
                            try
                            {
                                connection.Open();

                                command.ExecuteScalar();
                            }
                            catch (Exception ex) { return; }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Finds a DocumentData row whose Data equals these bytes exactly. It returns the last
        /// matching id, or Guid.Empty when nothing matches or the query throws.
        /// </summary>
        internal static Guid existData(byte[] fileByes)
        {
            Guid insertado = Guid.Empty;
            // Only the first result set is read, so the trailing scope_identity SELECT has no
            // effect on the result.
            string sql = "SELECT Id FROM DocumentData WHERE Data = @Data; SELECT CAST(scope_identity() AS int);";
            Dictionary<string, object> parametros = new Dictionary<string, object> { { "@Data", fileByes } };
            try
            {
                using (SqlDataReader Reader = AppCore.BdMelvilia.EjecutarConsulta(sql, parametros, false))
                {
                    if (Reader != null)
                        if (Reader.HasRows)
                            while (Reader.Read())
                                insertado = (Guid)Reader["Id"];
                }
            }
            catch (Exception ex) { return Guid.Empty; }
            return insertado;
        }
        /// <summary>
        /// Exports a material's images for one manufacturer, family item and type UniqueId. The
        /// main image goes to savePath, and the bump image goes to a sibling file. It returns true
        /// if either file was written.
        /// </summary>
        public static bool getMaterialImage(string savePath, string uniqueId, Guid idFabricant, Guid idItem)
        {
            bool existe = false;
            string sql = "SELECT Data " +
                            "FROM DocumentData " +
                            "INNER JOIN Image ON DocumentData.Id = Image.IdData " +
                            "INNER JOIN Tipos ON Image.Id = Tipos.IdImageDocument " +
                            "INNER JOIN FamilyItem_Tipos ON Tipos.Id = FamilyItem_Tipos.IdTipos " +
                            "INNER JOIN FamilyItem ON FamilyItem_Tipos.IdFamilyItem = FamilyItem.Id " +
                            "WHERE IdManufacturer = @IdManufacturer " +
                            "AND FamilyItem.Id = @IdItem " +
                            "AND Tipos.UniqueId = @UniqueId; " +
                            "SELECT CAST(scope_identity() AS int);";
            Dictionary<string, object> parametros = new Dictionary<string, object>
            {
                { "@IdManufacturer", idFabricant },
                { "@IdItem", idItem },
                { "@UniqueId", uniqueId }
            };

            try
            {
                using (SqlDataReader Reader = AppCore.BdMelvilia.EjecutarConsulta(sql, parametros, false))
                {
                    if (Reader != null)
                        if (Reader.HasRows)
                            while (Reader.Read())
                            {
                                // Each matching row overwrites savePath, so with several matches
                                // the last row's bytes remain. A throw in this first query returns
                                // at once, and the bump query never runs.
                                File.WriteAllBytes(savePath, (byte[])Reader["Data"]);
                                existe = true;
                            }
                }
            }
            catch (Exception) { return existe; }



            // Same joins as the first query, but through Tipos.IdImageBumpDocument. This picks the
            // bump map linked to the same type.
            sql = "SELECT Data " +
                    "FROM DocumentData " +
                    "INNER JOIN Image ON DocumentData.Id = Image.IdData " +
                    "INNER JOIN Tipos ON Image.Id = Tipos.IdImageBumpDocument " +
                    "INNER JOIN FamilyItem_Tipos ON Tipos.Id = FamilyItem_Tipos.IdTipos " +
                    "INNER JOIN FamilyItem ON FamilyItem_Tipos.IdFamilyItem = FamilyItem.Id " +
                    "WHERE IdManufacturer = @IdManufacturer " +
                    "AND FamilyItem.Id = @IdItem " +
                    "AND Tipos.UniqueId = @UniqueId; " +
                    "SELECT CAST(scope_identity() AS int);";
            parametros = new Dictionary<string, object>
            {
                { "@IdManufacturer", idFabricant },
                { "@IdItem", idItem },
                { "@UniqueId", uniqueId }
            };

            try
            {
                using (SqlDataReader Reader = AppCore.BdMelvilia.EjecutarConsulta(sql, parametros, false))
                {
                    if (Reader != null)
                        if (Reader.HasRows)
                            while (Reader.Read())
                            {
                                // The bump file name is derived from savePath. For example,
                                // C:\tex\wood.jpg becomes C:\tex\wood_bump.png, always with a .png
                                // extension.
                                File.WriteAllBytes(Path.Combine(Path.GetDirectoryName(savePath), Path.GetFileNameWithoutExtension(savePath) + "_bump.png"), (byte[])Reader["Data"]);
                                existe = true;
                            }
                }
            }
            catch (Exception) { return existe; }
            return existe;
        }
        /// <summary>
        /// Returns the thumbnail for an id, trying the static cache first and then the database. If
        /// neither has one, it returns the fallback that ByteArrayToBitmapImage2 builds from null
        /// bytes.
        /// </summary>
        public static BitmapImage getThumbnail(Guid idImage)
        {
            AppCore app = new AppCore();
            if (thumnaisById.ContainsKey(idImage))
            {
                return thumnaisById[idImage];
            }
            // The fallback is built before the query, so every miss or error path returns it.
            BitmapImage thumbnail = app.ByteArrayToBitmapImage2(null, string.Empty);
            // The filter compares the argument to DocumentData.Id, so here idImage is matched as a
            // DocumentData id, not an Image id.
            string sql = "SELECT DISTINCT Image_Thumbnail.Thumbnail, Image_Thumbnail.IdImage " +
                            "FROM Image_Thumbnail " +
                            "INNER JOIN Image ON Image_Thumbnail.IdImage = Image.Id " +
                            "INNER JOIN DocumentData ON Image.IdData = DocumentData.Id " +
                            "WHERE DocumentData.Id = @IdImage";
            Dictionary<string, object> parametros = new Dictionary<string, object> { { "@IdImage", idImage } };

            try
            {
                using (SqlDataReader Reader = AppCore.BdMelvilia.EjecutarConsulta(sql, parametros, false))
                {
                    if (Reader != null)
                        if (Reader.HasRows)
                            while (Reader.Read())
                            {
                                thumbnail = app.ByteArrayToBitmapImage2((byte[])Reader["Thumbnail"], string.Empty);
                                // Only a hit is cached. A miss is not stored, so the same id
                                // queries the database again on its next call.
                                thumnaisById[idImage] = thumbnail;
                            }
                }
            }
            catch (Exception) { return thumbnail; }
            return thumbnail;
        }
        /// <summary>
        /// Loads the full stored image for an Image id as a System.Drawing.Image. It returns null
        /// when nothing matches or an error occurs.
        /// </summary>
        public static System.Drawing.Image getImage(Guid idImage)
        {
            AppCore app = new AppCore();
            System.Drawing.Image thumbnail = null;
            string sql = "SELECT Data " +
                            "FROM DocumentData " +
                            "INNER JOIN Image ON DocumentData.Id = Image.IdData " +
                            "WHERE Image.Id = @IdImage";
            Dictionary<string, object> parametros = new Dictionary<string, object> { { "@IdImage", idImage } };

            try
            {
                using (SqlDataReader Reader = AppCore.BdMelvilia.EjecutarConsulta(sql, parametros, false))
                {
                    if (Reader != null)
                        if (Reader.HasRows)
                            while (Reader.Read())
                                thumbnail = app.ByteArrayToImage((byte[])Reader["Data"]);
                }
            }
            catch (Exception) { return thumbnail; }
            return thumbnail;
        }
        /// <summary>
        /// Returns the raw thumbnail bytes stored for an Image id, or null when none exist or the
        /// query throws. If several rows come back, the last one read wins.
        /// </summary>
        public static byte[] getThumbnailByte(Guid idImage)
        {
            byte[] thumbnail = null;
            string sql = "SELECT DISTINCT Thumbnail, IdImage " +
                                        "FROM Image_Thumbnail " +
                                        "WHERE IdImage = @IdImage";
            Dictionary<string, object> parametros = new Dictionary<string, object> { { "@IdImage", idImage } };

            try
            {
                using (SqlDataReader Reader = AppCore.BdMelvilia.EjecutarConsulta(sql, parametros, false))
                {
                    if (Reader != null)
                        if (Reader.HasRows)
                            while (Reader.Read())
                            {
                                thumbnail = (byte[])Reader["Thumbnail"];
                            }
                }
            }
            catch (Exception) { return thumbnail; }
            return thumbnail;
        }
        /// <summary>
        /// Loads the full stored image as a BitmapImage, returning the same null-bytes fallback as
        /// getThumbnail when nothing is found or an error occurs.
        /// </summary>
        public static BitmapImage getMainImage(Guid idImage, bool fromIdData)
        {
            AppCore app = new AppCore();
            BitmapImage image = app.ByteArrayToBitmapImage2(null, string.Empty);
            string sql = "SELECT Data " +
                            "FROM DocumentData " +
                            "INNER JOIN Image ON DocumentData.Id = Image.IdData " +
                            "WHERE Image.Id = @IdImage";
            // fromIdData changes which column idImage is compared to, so callers holding either a
            // DocumentData id or an Image id can use one method.
            if (fromIdData)
            {
                sql = "SELECT Data " +
                            "FROM DocumentData " +
                            "INNER JOIN Image ON DocumentData.Id = Image.IdData " +
                            "WHERE Image.IdData = @IdImage";
            }
            Dictionary<string, object> parametros = new Dictionary<string, object> { { "@IdImage", idImage } };

            try
            {
                using (SqlDataReader Reader = AppCore.BdMelvilia.EjecutarConsulta(sql, parametros, false))
                {
                    if (Reader != null)
                        if (Reader.HasRows)
                            while (Reader.Read())
                                image = app.ByteArrayToBitmapImage2((byte[])Reader["Data"], string.Empty);
                }
            }
            catch (Exception) { return image; }
            return image;
        }
        /// <summary>
        /// Stores a file as a new DocumentData blob and writes the generated id into NewIdentifier.
        /// A missing file returns Guid.Empty and leaves NewIdentifier untouched.
        /// </summary>
        public static Guid InsertDocument(string FilePath, ref Guid NewIdentifier)
        {
            if (File.Exists(FilePath))
            {
                byte[] fileByes;
                using (FileStream fs = new FileStream(FilePath, FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader br = new BinaryReader(fs))
                    {
                        fileByes = br.ReadBytes((Int32)fs.Length);
                    }
                }
                using (SqlConnection connection = new SqlConnection(Conexiones.cadenaConexion))
                {
                    string sql = "DECLARE @MyTableVar table([Id] [uniqueidentifier]) Insert [DocumentData] ([Data]) OUTPUT INSERTED.[Id] INTO @MyTableVar VALUES (@Data); SELECT[Id] FROM @MyTableVar";
                    using (SqlCommand command = new SqlCommand
                    {
                        Connection = connection,
                        CommandText = sql
                    })
                    {
                        command.Parameters.Add("@Data", SqlDbType.VarBinary, fileByes.Length).Value = fileByes;

                        try
                        {
                            connection.Open();
                            using (SqlDataReader Reader = command.ExecuteReader())
                            {
                                if (Reader != null)
                                    if (Reader.HasRows)
                                        while (Reader.Read())
                                            NewIdentifier = (Guid)Reader[0];
                            }
                            connection.Close();
                            // This returns NewIdentifier, not a local value. If the insert yields
                            // no row, the caller gets back whatever value it passed in. An
                            // exception instead returns Guid.Empty and leaves NewIdentifier as it
                            // was.
                            return NewIdentifier;
                        }
                        catch (Exception ex) { return Guid.Empty; }
                    }
                }
            }
            return Guid.Empty;
        }
        /// <summary>
        /// Writes a stored blob to disk as path\nombre. It returns true only when the lookup finds
        /// exactly one row.
        /// </summary>
        public static bool SaveDocument(Guid idData, string path, string nombre, string campo, string tabla, string identificador)
        {
            bool completado = false;
            // Directory creation happens outside the try, so a failure to create the folder throws
            // to the caller instead of returning false.
            if (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            try
            {
                // The column, table and key-column names, and the id as a quoted string, are all
                // concatenated into the SQL text.
                DataTable dt = Core.Conexiones.ConsultaSql("SELECT " + campo + " FROM " + tabla + " WHERE " + identificador + " = '" + idData + "'");
                // Zero rows or more than one row both leave completado false. A NULL value in the
                // column fails the byte[] cast inside the try, which also returns false.
                if (dt != null && dt.Rows.Count == 1)
                {
                    var fileBytes = (byte[])dt.Rows[0].ItemArray[0];
                    // With an empty path, Path.Combine returns nombre alone, so the file lands in
                    // the process's current directory.
                    File.WriteAllBytes(Path.Combine(path, nombre), fileBytes);
                    completado = true;
                }
            }
            catch (Exception ex)
            {
                completado = false;
            }
            return completado;
        }
        /// <summary>
        /// Same steps and results as SaveDocument: one-row lookup, byte write and a false return on
        /// any error.
        /// </summary>
        public static bool SaveTextura(Guid idData, string path, string nombre, string campo, string tabla, string identificador)
        {
            bool completado = false;
            if (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            try
            {
                DataTable dt = Core.Conexiones.ConsultaSql("SELECT " + campo + " FROM " + tabla + " WHERE " + identificador + " = '" + idData + "'");
                if (dt != null && dt.Rows.Count == 1)
                {
                    var fileBytes = (byte[])dt.Rows[0].ItemArray[0];
                    File.WriteAllBytes(Path.Combine(path, nombre), fileBytes);
                    completado = true;
                }
            }
            catch (Exception ex)
            {
                completado = false;
            }
            return completado;
        }
        /// <summary>
        /// Maps an Image id to its DocumentData id, returning Guid.Empty when there is no row.
        /// There is no try here, so database errors reach the caller.
        /// </summary>
        internal static Guid GetIdDataFromIdImage(Guid idImage)
        {
            Guid id = Guid.Empty;
            // The Guid is put into the SQL text as a quoted literal in its default hyphenated
            // form, and no parameter dictionary is passed.
            string sql = "select IdData from Image where Id = '" + idImage + "'";
            using (SqlDataReader Reader = AppCore.BdMelvilia.EjecutarConsulta(sql, null, false))
            {
                if (Reader != null)
                    if (Reader.HasRows)
                    {
                        while (Reader.Read())
                            id = (Guid)Reader["IdData"];
                        Reader.Close();
                    }
            }
            return id;
        }
        /// <summary>
        /// The reverse of GetIdDataFromIdImage. If several Image rows share one DocumentData id,
        /// the last one read is returned, and errors are not caught.
        /// </summary>
        internal static Guid GetIdImageFromIdData(Guid idData)
        {
            Guid id = Guid.Empty;
            string sql = "select Id from Image where IdData = '" + idData + "'";
            using (SqlDataReader Reader = AppCore.BdMelvilia.EjecutarConsulta(sql, null, false))
            {
                if (Reader != null)
                    if (Reader.HasRows)
                    {
                        while (Reader.Read())
                            id = (Guid)Reader["Id"];
                        Reader.Close();
                    }
            }
            return id;
        }
    }
}

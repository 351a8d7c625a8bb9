/*
 * Writes usage metrics, deletes and looks up rows by column, and stores and reads image and
 * document blobs in a SQL Server database. Most calls go through the AppCore.BdMelvilia helper
 * with a parameter dictionary, while blob inserts open their own SqlConnection from
 * Conexiones.CadenaConexion. An image upload runs InsertDataImage, then existDataMD5 to reuse an
 * image with the same hash, then a DocumentData insert, then InsertImage, then InsertThumbnail.
 * The static thumnaisById cache is filled by InsertThumbnail and getThumbnail. Most methods catch
 * exceptions and return false, null, a placeholder image or Guid.Empty instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Windows.Media.Imaging;

namespace IxviRio.UpdateBIM.Core
{
    /// <summary>
    /// Every member is static, so the class holds no per-instance state; the Revit document field
    /// and the thumbnail cache are shared by all callers.
    /// </summary>
    public class Consultas
    {
        #region "Metricas"

        /// <summary>
        /// Adds one MetricsData row describing the current user, machine and IP. Only IdVersion
        /// from GetVersionData is stored. The return value is whatever EjecutarComando reports, or
        /// false if it throws.
        /// </summary>
        public static bool InsertRegistro(string version, int cant, Guid userId, bool actualizacion, Guid? idTipo)
        {
            bool descargado = false;
            // Default metric id, replaced below when actualizacion is true; the two ids let update
            // events be told apart from first-time events in MetricsData.
            string IdMetric = "376bc7f5-faf9-4c0b-9c61-8bab7a70f6cc";
            if (actualizacion)
            {
                IdMetric = "a0c3d9a3-ba70-4310-993b-1185c3b41d67";
            }
            Guid IdPrograma = Guid.Empty;
            Guid IdVersion = Guid.Empty;
            string detallesVersion = string.Empty;
            // IdPrograma and detallesVersion are received only because the signature needs out
            // arguments; they are not written to the row.
            AppCore.GetVersionData(version, out IdPrograma, out IdVersion, out detallesVersion);
            // The Date column is set by GETDATE() on the server, so the timestamp follows the
            // database clock rather than the client's.
            string query1 = "INSERT INTO MetricsData (IdMetric, Value1, Value2, Value3, Value4, Value5, Value6, Date, IdUser, programVersion) VALUES (@IdMetric, @Value1, @Value2, @Value3, @Value4, @Value5, @Value6, GETDATE(), @IdUser, @programVersion)";
            // The (object) cast gives the conditional a common type with DBNull.Value; a missing
            // idTipo is sent as DBNull.Value, so Value6 is stored as SQL NULL.
            var dict = new Dictionary<string, dynamic?>()
            {
                { "@IdMetric", IdMetric },
                { "@Value1",AppCore.Usuario },
                { "@Value2", AppCore.Maquina },
                { "@Value3", AppCore.Ip },
                { "@Value4", IdVersion },
                { "@Value5", cant},
                { "@Value6", idTipo.HasValue ? (object)idTipo : DBNull.Value},
                { "@IdUser",userId},
                { "@programVersion","2025022400"}
            };
            // Any database error is swallowed and descargado stays false, so callers cannot tell a
            // failed insert from a command that reported no success.
            try
            {
                descargado = AppCore.BdMelvilia.EjecutarComando(query1, dict);
            }
            catch (Exception ex)
            {

            }
            return descargado;
        }

        /// <summary>
        /// Same row layout as InsertRegistro but with one fixed metric id and no update variant;
        /// Value6 carries the group id or SQL NULL.
        /// </summary>
        public static bool InsertMetricaInsercionGrupo(string version, int cant, Guid userId, Guid? idGrupo)
        {
            bool descargado = false;
            string IdMetric = "c5af0ac4-fd28-4d93-a2e1-7dbc8503d3e4";
            Guid IdPrograma = Guid.Empty;
            Guid IdVersion = Guid.Empty;
            string detallesVersion = string.Empty;
            AppCore.GetVersionData(version, out IdPrograma, out IdVersion, out detallesVersion);
            string query1 = "INSERT INTO MetricsData (IdMetric, Value1, Value2, Value3, Value4, Value5, Value6, Date, IdUser, programVersion) VALUES (@IdMetric, @Value1, @Value2, @Value3, @Value4, @Value5, @Value6, GETDATE(), @IdUser, @programVersion)";
            var dict = new Dictionary<string, dynamic?>()
            {
                { "@IdMetric", IdMetric },
                { "@Value1", AppCore.Usuario },
                { "@Value2", AppCore.Maquina },
                { "@Value3", AppCore.Ip },
                { "@Value4", IdVersion },
                { "@Value5", cant},
                { "@Value6", idGrupo.HasValue ? (object)idGrupo : DBNull.Value},
                { "@IdUser", userId},
                { "@programVersion","2025022400"}
            };
            try
            {
                descargado = AppCore.BdMelvilia.EjecutarComando(query1, dict);
            }
            catch (Exception ex)
            {

            }
            return descargado;
        }

        /// <summary>
        /// Content-manager metric: unlike the two methods above it takes no version, so Value4
        /// holds the item id (or SQL NULL), Value5 the MD5 text and Value6 the name.
        /// </summary>
        public static bool InsertRegistroGestorContenido(Guid userId, bool actualizacion, Guid? idItem, string MD5, string nombre)
        {
            bool descargado = false;
            string IdMetric = "a826bf68-1915-4880-849f-d77e803c19dc";
            if (actualizacion)
            {
                IdMetric = "64734ec0-f328-4760-ba3a-8a6414be3650";
            }
            string query1 = "INSERT INTO MetricsData (IdMetric, Value1, Value2, Value3, Value4, Value5, Value6, Date, IdUser, programVersion) VALUES (@IdMetric, @Value1, @Value2, @Value3, @Value4, @Value5, @Value6, GETDATE(), @IdUser, @programVersion)";
            var dict = new Dictionary<string, dynamic?>()
            {
                { "@IdMetric", IdMetric },
                { "@Value1",AppCore.Usuario },
                { "@Value2", AppCore.Maquina },
                { "@Value3", AppCore.Ip },
                { "@Value4", idItem.HasValue ? (object)idItem : DBNull.Value },
                { "@Value5", MD5},
                { "@Value6", nombre},
                { "@IdUser",userId},
                { "@programVersion","2025022400"}
            };
            try
            {
                descargado = AppCore.BdMelvilia.EjecutarComando(query1, dict);
            }
            catch (Exception ex)
            {

            }
            return descargado;
        }
        #endregion
        public static Autodesk.Revit.DB.Document document;

        /// <summary>
        /// Table and column names are concatenated into the SQL text and only the id is a
        /// parameter, so tabla and campo must be plain identifiers chosen by code. Returns false on
        /// any exception.
        /// </summary>
        public static bool Borrar(Guid id, string tabla, string campo, bool mensaje = false)
        {
            bool borrado = false;

            // T-SQL accepts DELETE without FROM; Borrar(id, "Image", "Id") produces "DELETE Image
            // WHERE Id = @Id".
            string query1 = "DELETE " + tabla + " WHERE " + campo + " = @Id";

            var dict = new Dictionary<string, dynamic> { { "@Id", id } };
            try
            {
                borrado = AppCore.BdMelvilia.EjecutarComando(query1, dict);
            }
            catch (Exception e)
            {
                // Errors are shown only when mensaje is true. Otherwise the failure is reported to
                // the caller only through the false return.
                if (mensaje)
                {
                    // The test matches the Spanish wording of SQL Server's foreign-key conflict
                    // message. Both branches currently show the same text.
                    if (e.Message.Contains("Instrucción DELETE en conflicto con la restricción REFERENCE"))
                    {
                        string[] errorForKeys = e.Message.ToString().Split(',');
                        Mensajes.MostrarError(Conversion.Idioma("No se ha podido eliminar el resistro seleccionado."));
                    }
                    else
                    {
                        Mensajes.MostrarError(Conversion.Idioma("No se ha podido eliminar el resistro seleccionado."));
                    }
                }
            }
            return borrado;
        }

        public static bool BorrarClaveDoble(Guid id1, Guid id2, string tabla, string campo1, string campo2, bool mensaje = false)
        {
            bool borrado = false;

            string query1 = "DELETE " + tabla + " WHERE " + campo1 + " = @Id1 AND " + campo2 + " = @Id2";

            var dict = new Dictionary<string, dynamic> { { "@Id1", id1 }, { "@Id2", id2 } };
            try
            {
                borrado = AppCore.BdMelvilia.EjecutarComando(query1, dict);
            }
            catch (Exception e)
            {
                // A reference-constraint failure shows the message only when mensaje is true; any
                // other failure shows it whatever mensaje is.
                if (e.Message.Contains("Instrucción DELETE en conflicto con la restricción REFERENCE"))
                {
                    if (mensaje)
                    {
                        string[] errorForKeys = e.Message.ToString().Split(',');
                        Mensajes.MostrarError(Conversion.Idioma("No se ha podido eliminar el resistro seleccionado."));
                    }
                }
                else
                {
                    Mensajes.MostrarError(Conversion.Idioma("No se ha podido eliminar el resistro seleccionado."));
                }
            }

            return borrado;
        }

        /// <summary>
        /// Returns the Id of a row whose campo equals valor, or Guid.Empty when nothing matches or
        /// the query throws. valor is sent as a string, so callers pass Guid.ToString() when the
        /// column holds a uniqueidentifier, as InsertThumbnail does.
        /// </summary>
        internal static Guid CompruebaSiExisteId(string tabla, string campo, string valor)
        {
            Guid insertado = Guid.Empty;
            try
            {
                string query2 = "SELECT Id FROM " + tabla + " WHERE " + campo + " = @Valor";
                var dict = new Dictionary<string, dynamic?>()
                {
                    { "@Valor", valor },
                };

                using (SqlDataReader myReader = AppCore.BdMelvilia.EjecutarConsulta(query2, dict))
                {

                    if (myReader != null && myReader.HasRows)
                    {
                        // If several rows match, each read overwrites insertado, so the last row
                        // returned wins.
                        while (myReader.Read())
                        {
                            insertado = (Guid)myReader["Id"];
                        }
                    }
                }
            }
            catch (Exception e)
            {
                return Guid.Empty;
            }
            return insertado;
        }

        /// <summary>
        /// True only when no row has campo equal to valor. A failed query shows the error and
        /// returns false, so the value counts as not unique.
        /// </summary>
        internal static bool claveUnica(string tabla, string campo, string valor, bool modificar, Guid id)
        {
            bool unico = false;
            string query2 = "SELECT Id FROM " + tabla + " WHERE " + campo + " = @Campo";
            var dict = new Dictionary<string, dynamic?>()
            {
                { "@Campo", valor },
            };

            // In edit mode the condition on Manufacturer.Id keeps the record being edited (id)
            // from counting against itself.
            if (modificar)
            {
                query2 = query2 + " AND Manufacturer.Id != @Id";
                dict.Add("@Id", id);
            }

            try
            {
                using (SqlDataReader myReader = AppCore.BdMelvilia.EjecutarConsulta(query2, dict))
                {
                    if (myReader.HasRows == false)
                    {
                        unico = true;
                    }
                }
            }
            catch (Exception e)
            {
                Mensajes.MostrarError(e);
            }
            return unico;
        }
        #region BBDD - Document
        /// <summary>
        /// Uploads an image file once per distinct MD5 and returns the Image.Id, whether new or
        /// already stored. Null or empty path, an empty hash, or a failed insert give Guid.Empty.
        /// </summary>
        public static Guid InsertDataImage(string FilePath)
        {
            Guid insertado = Guid.Empty;
            if (!String.IsNullOrEmpty(FilePath))
            {
                string valorMD5 = AppCore.CalculateMD5(FilePath);
                if (!String.IsNullOrEmpty(valorMD5))
                {
                    byte[] fileByes;
                    using (FileStream fs = new FileStream(FilePath, FileMode.Open, FileAccess.Read))
                    {
                        using (BinaryReader br = new BinaryReader(fs))
                        {
                            // The stream length is cast to Int32, so only files shorter than
                            // Int32.MaxValue bytes are read whole.
                            fileByes = br.ReadBytes((Int32)fs.Length);
                        }
                    }
                    // A stored Image with the same MD5 is reused, so identical files share one
                    // DocumentData blob and skip the insert below.
                    insertado = existDataMD5(valorMD5);
                    if (insertado == Guid.Empty)
                    {
                        SqlConnection connection = new SqlConnection();

                        connection.ConnectionString = Conexiones.CadenaConexion;
                        using (connection)
                        {
                            // OUTPUT INSERTED.[Id] captures the uniqueidentifier the server
                            // generates for the new DocumentData row, and the final SELECT returns
                            // it as the reader's only row.
                            string queryString = "DECLARE @MyTableVar table([Id] [uniqueidentifier]) Insert [DocumentData] ([Data]) OUTPUT INSERTED.[Id] INTO @MyTableVar VALUES (@Data); SELECT[Id] FROM @MyTableVar";
                            SqlCommand command = new SqlCommand();
                            command.Connection = connection;
                            command.CommandText = queryString;

                            using (command)
                            {
                                // The VarBinary size is set to the exact byte count so the whole
                                // file is sent.
                                command.Parameters.Add("@Data", SqlDbType.VarBinary, fileByes.Length).Value = fileByes;//fichero
                                try
                                {
                                    connection.Open();
                                    using (SqlDataReader dr = command.ExecuteReader())
                                    {
                                        if (dr != null && dr.HasRows)
                                        {
                                            // The reader is closed inside the loop before
                                            // InsertImage runs. The !dr.IsClosed test then stops
                                            // the loop, so the body runs at most once.
                                            while (!dr.IsClosed && (dr.Read() == true))
                                            {
                                                Guid nuevoId = (Guid)dr[0];
                                                dr.Close();
                                                insertado = InsertImage(valorMD5, FilePath, nuevoId);
                                            }
                                        }
                                    }
                                    connection.Close();
                                }
                                catch (Exception e)
                                {
                                    // On any failure the method returns before the thumbnail step,
                                    // so no thumbnail is made for a half-finished upload.
                                    return Guid.Empty;
                                }
                            }
                        }
                    }
                    // Runs for reused images too; InsertThumbnail itself skips images that already
                    // have a thumbnail row.
                    if (insertado != Guid.Empty)
                    {
                        InsertThumbnail(FilePath, insertado);
                    }
                }
            }
            return insertado;
        }

        /// <summary>
        /// Guarda los datos de la imagen en la BBDD
        /// </summary>
        /// <param name="valorMD5"></param>
        /// <param name="filePath"></param>
        /// <param name="imageData"></param>
        private static Guid InsertImage(string valorMD5, string filePath, Guid imageData)
        {
            // imageData is the DocumentData Id, stored as IdData. The INSERT returns no id, so
            // success is judged by RecordsAffected and the new Image.Id is then looked up again by
            // MD5.
            Guid insertado = Guid.Empty;

            string query1 = "INSERT INTO Image (Name, MD5, IdData) VALUES (@Name, @MD5, @IdData)";
            var dict = new Dictionary<string, dynamic?>()
            {
                {"@Name", Path.GetFileName(filePath) },
                {"@MD5", valorMD5 },
                {"@IdData", imageData }
            };

            try
            { 
                using (SqlDataReader myReader = AppCore.BdMelvilia.EjecutarConsulta(query1, dict))
                {
                    //obtenemos el identificador de la imagen insertada
                    if (myReader != null && myReader.RecordsAffected > 0)
                    {
                        // The reader is closed before existDataMD5 issues its own query.
                        myReader.Close();
                        insertado = existDataMD5(valorMD5);
                    }
                }
            }
            catch (Exception e)
            {
                return Guid.Empty;
            }
            return insertado;
        }
        /// <summary>
        /// Returns the Image.Id whose MD5 column equals valorMD5, or Guid.Empty when there is no
        /// match or the query fails. With duplicate hashes the last row read wins.
        /// </summary>
        private static Guid existDataMD5(string valorMD5)
        {
            Guid insertado = Guid.Empty;

            string query1 = "Select Id FROM Image WHERE MD5 = @MD5";
            var dict = new Dictionary<string, dynamic?>()
            {
                {"@MD5", valorMD5 },
            };
            try
            {
                using (SqlDataReader myReader = AppCore.BdMelvilia.EjecutarConsulta(query1, dict))
                {
                    if (myReader != null && myReader.HasRows)
                    {
                        while (myReader.Read())
                        {
                            insertado = (Guid)myReader["Id"];
                        }
                        myReader.Close();
                    }
                    else
                    {
                        return Guid.Empty;
                    }
                }
            }
            catch (Exception e)
            {
                return Guid.Empty;
            }
            return insertado;
        }

        /// <summary>
        /// Adds an Image_Thumbnail row for Image id insertado unless one exists, using bytes from
        /// AppCore.GetThumb. A null or empty thumbnail adds nothing. Errors are swallowed.
        /// </summary>
        private static void InsertThumbnail(string FilePath, Guid insertado)
        {
            // The Guid is passed as a string and compared with IdImage by CompruebaSiExisteId.
            Guid idThumbnail = CompruebaSiExisteId("Image_Thumbnail", "IdImage", insertado.ToString());
            if(idThumbnail == Guid.Empty)
            {
                AppCore adWizard = new AppCore();
                byte[] thumb = adWizard.GetThumb(FilePath);
                if (thumb != null && thumb.Length > 0)
                {
                    SqlConnection connection2 = new SqlConnection();

                    connection2.ConnectionString = Conexiones.CadenaConexion;
                    using (connection2)
                    {
                        string queryString = "INSERT INTO Image_Thumbnail (Thumbnail, IdImage) VALUES (@Thumbnail, @IdImage); SELECT CAST(scope_identity() AS int);";
                        SqlCommand command = new SqlCommand();
                        command.Connection = connection2;
                        command.CommandText = queryString;
                        using (command)
                        {
                            command.Parameters.Add("@Thumbnail", SqlDbType.VarBinary, thumb.Length).Value = thumb;
                            command.Parameters.AddWithValue("@IdImage", insertado);
                            try
                            {
                                connection2.Open();
                                command.ExecuteScalar();
                                //Vincular la imagen al identificador desde la ruta
                                BitmapImage myBitmapImage = new BitmapImage();
                                // The cached BitmapImage is built from the original file path, not
                                // from the thumbnail bytes. The Uri constructor needs an absolute
                                // path; a relative one throws after the row is inserted, and the
                                // catch then leaves the cache unchanged.
                                myBitmapImage.BeginInit();
                                myBitmapImage.UriSource = new Uri(FilePath);
                                myBitmapImage.EndInit();
                                // Entries here are keyed by Image.Id, overwriting any earlier
                                // entry for the same id.
                                thumnaisById[insertado] = myBitmapImage;
                            }
                            catch (Exception e)
                            {

                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same duplicate check and insert as InsertThumbnail, but from ready-made bytes and
        /// without touching the thumbnail cache.
        /// </summary>
        internal static void InsertThumbnailFromData(byte[] thumb, Guid insertado)
        {
            Guid idThumbnail = CompruebaSiExisteId("Image_Thumbnail", "IdImage", insertado.ToString());
            if (idThumbnail == Guid.Empty)
            {
                if (thumb != null && thumb.Length > 0)
                {
                    SqlConnection connection2 = new SqlConnection();

                    connection2.ConnectionString = Conexiones.CadenaConexion;
                    using (connection2)
                    {
                        string queryString = "INSERT INTO Image_Thumbnail (Thumbnail, IdImage) VALUES (@Thumbnail, @IdImage); SELECT CAST(scope_identity() AS int);";
                        SqlCommand command = new SqlCommand();
                        command.Connection = connection2;
                        command.CommandText = queryString;
                        using (command)
                        {
                            command.Parameters.Add("@Thumbnail", SqlDbType.VarBinary, thumb.Length).Value = thumb;
                            command.Parameters.AddWithValue("@IdImage", insertado);
                            try
                            {
                                connection2.Open();
                                command.ExecuteScalar();
                            }
                            catch (Exception e)
                            {

                            }
                        }
                    }
                }
            }
        }


        

        /// <summary>
        /// Looks up a DocumentData row by comparing the whole blob with fileByes. Returns the last
        /// matching Id, or Guid.Empty when none match or the query fails.
        /// </summary>
        internal static Guid existData(byte[] fileByes)
        {
            Guid insertado = Guid.Empty;

            string query1 = "SELECT Id FROM DocumentData WHERE Data = @Data; SELECT CAST(scope_identity() AS int);";
            var dict = new Dictionary<string, dynamic?>()
            {
                {"@Data", fileByes },
            };

            try
            {
                using (SqlDataReader myReader = AppCore.BdMelvilia.EjecutarConsulta(query1, dict))
                {
                    if (myReader != null && myReader.HasRows)
                    {
                        while (myReader.Read())
                        {
                            insertado = (Guid)myReader["Id"];
                        }
                    }
                }
            }
            catch (Exception e)
            {
                return Guid.Empty;
            }
            return insertado;
        }
        #region Poner textura material

        /// <summary>
        /// Writes a material's textures for one manufacturer, item and Tipos.UniqueId. The main
        /// image comes from Tipos.IdImageDocument and goes to savePath; the bump image comes from
        /// IdImageBumpDocument and goes beside it. Returns true if either file was written.
        /// </summary>
        public static bool getMaterialImage(string savePath, string uniqueId, Guid idFabricant, Guid idItem)
        {
            //PBR - Bump
            bool result = false;
            string query1 = "SELECT Data FROM DocumentData INNER JOIN Image ON DocumentData.Id = Image.IdData INNER JOIN Tipos ON Image.Id = Tipos.IdImageDocument INNER JOIN FamilyItem_Tipos ON Tipos.Id = FamilyItem_Tipos.IdTipos INNER JOIN FamilyItem ON FamilyItem_Tipos.IdFamilyItem = FamilyItem.Id WHERE IdManufacturer = @IdManufacturer AND FamilyItem.Id = @IdItem AND Tipos.UniqueId = @UniqueId; SELECT CAST(scope_identity() AS int);";
            var dict = new Dictionary<string, dynamic?>()
            {
                {"@IdManufacturer", idFabricant },
                {"@IdItem", idItem },
                {"@UniqueId", uniqueId },
            };

            try
            {
                using (SqlDataReader myReader = AppCore.BdMelvilia.EjecutarConsulta(query1, dict))
                {
                    if (myReader != null && myReader.HasRows)
                    {
                        // Each matching row overwrites the same file, so with several matches the
                        // last row's data is kept.
                        while (myReader.Read())
                        {
                            File.WriteAllBytes(savePath, (byte[])myReader["Data"]);
                            result = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A failure in the first query returns at once, so the bump image is not
                // attempted.
                return result;
            }

            //Imagen Bump
            query1 = "SELECT Data FROM DocumentData INNER JOIN Image ON DocumentData.Id = Image.IdData INNER JOIN Tipos ON Image.Id = Tipos.IdImageBumpDocument INNER JOIN FamilyItem_Tipos ON Tipos.Id = FamilyItem_Tipos.IdTipos INNER JOIN FamilyItem ON FamilyItem_Tipos.IdFamilyItem = FamilyItem.Id WHERE IdManufacturer = @IdManufacturer AND FamilyItem.Id = @IdItem AND Tipos.UniqueId = @UniqueId; SELECT CAST(scope_identity() AS int);";
            // The dictionary is rebuilt with the same three values because the second query uses
            // the same parameter names.
            dict = new Dictionary<string, dynamic?>()
            {
                {"@IdManufacturer", idFabricant },
                {"@IdItem", idItem },
                {"@UniqueId", uniqueId },
            };

            try
            {
                using (SqlDataReader myReader = AppCore.BdMelvilia.EjecutarConsulta(query1, dict))
                {
                    if (myReader != null && myReader.HasRows)
                    {
                        while (myReader.Read())
                        {
                            // The bump name is derived from savePath: C:\tex\wood.jpg gives
                            // C:\tex\wood_bump.png, whatever the original extension.
                            File.WriteAllBytes(Path.Combine(Path.GetDirectoryName(savePath), Path.GetFileNameWithoutExtension(savePath) + "_bump.png"), (byte[])myReader["Data"]);
                            result = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                return result;
            }
            return result;
        }
        /// <summary>
        /// Serves a thumbnail from thumnaisById when present. Otherwise it queries the database and
        /// caches the result. With no row or an error, it returns the placeholder built from null
        /// bytes without caching it, so the next call queries again.
        /// </summary>
        public static BitmapImage getThumbnail(Guid idImage)
        {
            AppCore adWizard = new AppCore();

            if (thumnaisById.ContainsKey(idImage))
            {
                return thumnaisById[idImage];
            }
            else
            {
                BitmapImage thumb = adWizard.ByteArrayToBitmapImage2(null, string.Empty);
                // The query filters on DocumentData.Id, so idImage here is matched against the
                // data id even though the join reaches Image_Thumbnail through Image.
                string query1 = "SELECT DISTINCT Image_Thumbnail.Thumbnail, Image_Thumbnail.IdImage FROM Image_Thumbnail INNER JOIN Image ON Image_Thumbnail.IdImage = Image.Id INNER JOIN DocumentData ON Image.IdData = DocumentData.Id WHERE DocumentData.Id = @IdImage";
                var dict = new Dictionary<string, dynamic?>()
                {
                    {"@IdImage", idImage},
                };

                try
                {
                    using (SqlDataReader myReader = AppCore.BdMelvilia.EjecutarConsulta(query1, dict))
                    {

                        if (myReader != null && myReader.HasRows)
                        {
                            while (myReader.Read())
                            {
                                thumb = adWizard.ByteArrayToBitmapImage2((byte[])myReader["Thumbnail"], string.Empty);
                                thumnaisById[idImage] = thumb;
                            }
                        }//fin del if
                    }
                }
                catch (Exception e)
                {
                    return thumb;
                }
                return thumb;
            }


        }
        /// <summary>
        /// Returns the full stored image for an Image.Id as a System.Drawing.Image, or null when no
        /// row is found or the query throws.
        /// </summary>
        public static System.Drawing.Image getImage(Guid idImage)
        {
            AppCore adWizard = new AppCore();

            System.Drawing.Image thumb = null;
            string query1 = "SELECT Data FROM DocumentData INNER JOIN Image ON DocumentData.Id = Image.IdData WHERE Image.Id = @IdImage";
            var dict = new Dictionary<string, dynamic?>()
            {
                {"@IdImage", idImage},
            };

            try
            {
                using (SqlDataReader myReader = AppCore.BdMelvilia.EjecutarConsulta(query1, dict))
                {

                    if (myReader != null && myReader.HasRows)
                    {
                        while (myReader.Read())
                        {
                            thumb = adWizard.ByteArrayToImage((byte[])myReader["Data"]);
                        }
                    }//fin del if
                }
            }
            catch (Exception e)
            {
                return thumb;
            }

            return thumb;
        }
        #endregion

        /// <summary>
        /// Returns raw thumbnail bytes for an Image.Id, or null when no Image_Thumbnail row exists
        /// or the query throws; no cache is used.
        /// </summary>
        public static byte[] getThumbnailByte(Guid idImage)
        {
            byte[] thumb = default;
            string query1 = "SELECT DISTINCT Thumbnail, IdImage FROM Image_Thumbnail WHERE IdImage = @IdImage";
            var dict = new Dictionary<string, dynamic?>()
            {
                {"@IdImage", idImage},
            };

            try
            {
                using (SqlDataReader myReader = AppCore.BdMelvilia.EjecutarConsulta(query1, dict))
                {

                    if (myReader != null && myReader.HasRows)
                    {
                        while (myReader.Read())
                        {
                            thumb = (byte[])myReader["Thumbnail"];
                        }
                    }//fin del if
                }
            }
            catch (Exception e)
            {
                return thumb;
            }

            return thumb;
        }

        /// <summary>
        /// fromIdData chooses how idImage is read: false matches Image.Id, true matches
        /// Image.IdData (the DocumentData id). With no row or on error the placeholder image is
        /// returned.
        /// </summary>
        public static BitmapImage getMainImage(Guid idImage, bool fromIdData)
        {
            AppCore adWizard = new AppCore();

            BitmapImage image = adWizard.ByteArrayToBitmapImage2(null, string.Empty);
            string query1 = "SELECT Data FROM DocumentData INNER JOIN Image ON DocumentData.Id = Image.IdData WHERE Image.Id = @IdImage";
            if (fromIdData)
            {
                query1 = "SELECT Data FROM DocumentData INNER JOIN Image ON DocumentData.Id = Image.IdData WHERE Image.IdData = @IdImage";
            }
            var dict = new Dictionary<string, dynamic?>()
            {
                {"@IdImage", idImage},
            };

            try
            {
                using (SqlDataReader myReader = AppCore.BdMelvilia.EjecutarConsulta(query1, dict))
                {

                    if (myReader != null && myReader.HasRows)
                    {
                        while (myReader.Read())
                        {
                            image = adWizard.ByteArrayToBitmapImage2((byte[])myReader["Data"], string.Empty);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                return image;
            }

            return image;
        }

        /// <summary>
        /// Inserta un imagen en la BBDD
        /// </summary>
        /// <param name="FilePath">Ruta donde se encuentra el fichero</param>
        /// <param name="newIdentifier">Identificador del documento</param>
        /// <returns></returns>
        public static Guid InsertDocument(string FilePath, ref Guid NewIdentifier)
        {
            // Stores the file as a new DocumentData row with no MD5 check and returns the new Id,
            // also writing it to NewIdentifier. A missing file returns Guid.Empty and leaves
            // NewIdentifier unchanged.
            if (System.IO.File.Exists(FilePath))
            {
                byte[] fileByes;
                using (FileStream fs = new FileStream(FilePath, FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader br = new BinaryReader(fs))
                    {
                        // Same Int32 length cast as InsertDataImage, so the file must fit in
                        // Int32.MaxValue bytes.
                        fileByes = br.ReadBytes((Int32)fs.Length);
                    }
                }

                SqlConnection connection = new SqlConnection();

                connection.ConnectionString = Conexiones.CadenaConexion;
                using (connection)
                {
                    string queryString = "DECLARE @MyTableVar table([Id] [uniqueidentifier]) Insert [DocumentData] ([Data]) OUTPUT INSERTED.[Id] INTO @MyTableVar VALUES (@Data); SELECT[Id] FROM @MyTableVar";
                    SqlCommand command = new SqlCommand();
                    command.Connection = connection;
                    command.CommandText = queryString;
                    using (command)
                    {
                        command.Parameters.Add("@Data", SqlDbType.VarBinary, fileByes.Length).Value = fileByes;//fichero

                        try
                        {
                            connection.Open();
                            using (SqlDataReader myReader = command.ExecuteReader())
                            {
                                if (myReader != null && myReader.HasRows)
                                {
                                    while (myReader.Read())
                                    {
                                       NewIdentifier = (Guid)myReader[0];
                                    }
                                }

                            }
                            connection.Close();
                            // Returns NewIdentifier itself, so if the insert yields no row the
                            // caller's incoming value is returned. If an exception follows the
                            // assignment, the ref keeps the new Id even though Guid.Empty is
                            // returned.
                            return NewIdentifier;
                        }
                        catch (Exception e)
                        {
                            return Guid.Empty;
                        }
                    }
                }
            }
            return Guid.Empty;
        }
        /// <summary>
        /// Writes one blob column to path\nombre, creating the folder first. It succeeds only when
        /// exactly one row matches; zero or several rows give false, as does a failed cast or
        /// write.
        /// </summary>
        public static bool SaveDocument(Guid idData, string path, string nombre, string campo, string tabla, string identificador)
        {
            bool res = false;
            // With an empty path no folder is created and Path.Combine yields just nombre, so the
            // file lands in the current working directory.
            if (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            try
            {
                // idData is embedded as a quoted literal; Guid.ToString() yields only hex digits
                // and hyphens. campo "Data", tabla "DocumentData", identificador "Id" give SELECT
                // Data FROM DocumentData WHERE Id = '<guid>'.
                string query2 = "SELECT " + campo + " FROM " + tabla + " WHERE " + identificador + " = '" + idData.ToString() + "'";
                DataTable dt2 = Conexiones.ConsultaSql(query2);
                if (dt2 != null && dt2.Rows.Count == 1)
                {
                    byte[] fileOut = (byte[])(dt2.Rows[0].ItemArray[0]);
                    System.IO.File.WriteAllBytes(Path.Combine(path, nombre), fileOut);
                    res = true;
                }
            }
            catch (Exception e)
            {
                res = false;
            }

            return res;
        }
        /// <summary>
        /// Same steps and outcomes as SaveDocument: the blob is written to path\nombre only when
        /// exactly one row matches.
        /// </summary>
        public static bool SaveTextura(Guid idData, string path, string nombre, string campo, string tabla, string identificador)
        {
            bool res = false;
            if (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            try
            {
                string query2 = "SELECT " + campo + " FROM " + tabla + " WHERE " + identificador + " = '" + idData.ToString() + "'";
                DataTable dt2 = Conexiones.ConsultaSql(query2);
                if (dt2 != null && dt2.Rows.Count == 1)
                {
                    byte[] fileOut = (byte[])(dt2.Rows[0].ItemArray[0]);
                    System.IO.File.WriteAllBytes(Path.Combine(path, nombre), fileOut);
                    res = true;
                }
            }
            catch (Exception e)
            {
                res = false;
            }

            return res;
        }
        #endregion

        /// <summary>
        /// Maps an Image.Id to its DocumentData id, or Guid.Empty if none. There is no try/catch
        /// here, so database exceptions reach the caller.
        /// </summary>
        internal static Guid GetIdDataFromIdImage(Guid idImage)
        {
            Guid newId = Guid.Empty;
            string query2 = "select IdData from Image where Id = @Id";
            var dict = new Dictionary<string, dynamic?>()
            {
                {"@Id", idImage},
            };
            using (SqlDataReader myReader = AppCore.BdMelvilia.EjecutarConsulta(query2, dict))
            {
                if (myReader != null && myReader.HasRows)
                {
                    while (myReader.Read())
                    {
                        newId = (Guid)myReader["IdData"];
                    }

                    myReader.Close();
                }
            }

            return newId;
        }
        /// <summary>
        /// Reverse of GetIdDataFromIdImage. If several images point at the same data, the last one
        /// read is returned; exceptions also propagate.
        /// </summary>
        internal static Guid GetIdImageFromIdData(Guid idData)
        {
            Guid newId = Guid.Empty;
            string query2 = "select Id from Image where IdData = @IdData";
            var dict = new Dictionary<string, dynamic?>()
            {
                {"@IdData", idData},
            };
            using (SqlDataReader myReader = AppCore.BdMelvilia.EjecutarConsulta(query2, dict))
            {

                if (myReader != null && myReader.HasRows)
                {
                    while (myReader.Read())
                    {
                        newId = (Guid)myReader["Id"];
                    }

                    myReader.Close();
                }
            }

            return newId;
        }

        /// <summary>
        /// Cache of images by id, shared by every caller. It is a plain Dictionary, and nothing in
        /// this class removes entries.
        /// </summary>
        internal static Dictionary<Guid, BitmapImage> thumnaisById = new Dictionary<Guid, BitmapImage>();
    }
}

using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Core.Model;
using IxviRio.UpdateBIM.Core.Model.Repositories;
using System;
using System.Collections.Generic;
using System.IO;

namespace IxviRio.UpdateBIM.Revit.Parameters
{
    class Parameters_Manufacturer_Fichero
    {
        private readonly string _sRuta;
        private List<ParameterManufacturer> lst = null;

        public Parameters_Manufacturer_Fichero(Guid idTipo)
        {
            string sAux = string.Empty;
            string sql = "SELECT IdManufacturer FROM FamilyItem INNER JOIN FamilyItem_Tipos ON FamilyItem.Id = FamilyItem_Tipos.IdFamilyItem WHERE IdTipos = '";
            System.Data.DataTable dt = Conexiones.ConsultaSql(sql + idTipo + "'");
            if (dt != null && dt.Rows.Count == 1)
            {
                sAux = dt.Rows[0].ItemArray[0].ToString();
            }
            if (!string.IsNullOrEmpty(sAux))
            {
                _sRuta = Path.Combine(Path.GetTempPath(), @"IxviRio UpdateBIM\" + sAux + ".txt");
            }
        }

        public string Ruta
        {
            get { return _sRuta; }
        }

        public string Crear(int caraMaterial)
        {
            string ok = string.Empty;
            try
            {
                if (!Directory.Exists(Path.GetDirectoryName(_sRuta)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(_sRuta));
                }
                if (!File.Exists(_sRuta) || caraMaterial == 0)
                {
                    if (CrearArchivoParametros(_sRuta, caraMaterial) == true)
                    {
                        ok = _sRuta;
                    }
                }
                else
                {
                    ok = _sRuta;
                }
            }
            catch (Exception)
            {
                ok = "";
            }
            return ok;
        }

        public bool BorrarArchivoParametros()
        {
            bool resultadoCorrecto = false;

            try
            {
                if (File.Exists(_sRuta))
                {
                    File.Delete(_sRuta);
                }
            }
            catch (Exception)
            {}
            return resultadoCorrecto;
        }

        private bool CrearArchivoParametros(string sRuta, int caraMaterial)
        {
            bool resultadoCorrecto = false;

            try
            {
                string sAux = Path.GetFileNameWithoutExtension(sRuta);
                string sufijoInterior = string.Empty;
                System.Data.DataTable dt = Conexiones.ConsultaSql("SELECT SufijoParametroInterior FROM Manufacturer where Id = '" + Guid.Parse(sAux) + "'");
                if (dt != null && dt.Rows.Count > 0)
                {
                    sufijoInterior = dt.Rows[0].ItemArray[0].ToString();
                }

                cParameterManufacturer.SelectParameter(out lst, Guid.Parse(sAux));
                ParameterManufacturer pm = new ParameterManufacturer();
                Dictionary<string, int> dctGrupos = new Dictionary<string, int>();

                foreach (var param in lst)
                {
                    if (!dctGrupos.ContainsKey(param.Grupo))
                    {
                        dctGrupos.Add(param.Grupo, dctGrupos.Count + 1);
                    }
                }
                var varAuxVisible = string.Empty;
                var varAuxUserMod = string.Empty;
                if (lst.Count > 0)
                {
                    using (StreamWriter sw = File.CreateText(sRuta))
                    {
                        sw.WriteLine("# This is a Revit shared parameter file.");
                        sw.WriteLine("# Do not edit manually.");
                        sw.WriteLine("*META\tVERSION\tMINVERSION");
                        sw.WriteLine("META\t2\t1");
                        sw.WriteLine("*GROUP\tID\tNAME");
                        foreach (var item in dctGrupos.Keys)
                        {
                            sw.WriteLine("GROUP\t" + dctGrupos[item] + "\t" + item);
                        }
                        sw.WriteLine("*PARAM" + "\t" + "GUID" + "\t" + "NAME" + "\t" + "DATATYPE" + "\t" + "DATACATEGORY" + "\t" + "GROUP" + "\t" + "VISIBLE" + "\t" + "DESCRIPTION" + "\t" + "USERMODIFIABLE");
                        foreach (var paramList in lst)
                        {
                            if (paramList.Visible == true)
                            {
                                varAuxVisible = "1";
                            }
                            else
                            {
                                varAuxVisible = "0";
                            }
                            if (paramList.UserModificable == true)
                            {
                                varAuxUserMod = "1";
                            }
                            else
                            {
                                varAuxUserMod = "0";
                            }
                            if (caraMaterial == 0)
                            {
                                string guidinteror = string.Empty;
                                string nameInterior = string.Empty;
                                sw.WriteLine("PARAM" + "\t" + paramList.guidParameterFile.ToString() + "\t" + paramList.Name + "\t" + paramList.ParameterType + "\t" + paramList.DataCategory + "\t" + dctGrupos[paramList.Grupo].ToString() + "\t" + varAuxVisible + "\t" + paramList.Description + "\t" + varAuxUserMod);
                                ObtenerParametroMaterialInterior(out guidinteror, out nameInterior, paramList.guidParameterFile.ToString(), paramList.Name, sufijoInterior);
                                sw.WriteLine("PARAM" + "\t" + guidinteror + "\t" + nameInterior + "\t" + paramList.ParameterType + "\t" + paramList.DataCategory + "\t" + dctGrupos[paramList.Grupo].ToString() + "\t" + varAuxVisible + "\t" + paramList.Description + "\t" + varAuxUserMod);
                            }
                            else
                            {
                                sw.WriteLine("PARAM" + "\t" + paramList.guidParameterFile.ToString() + "\t" + paramList.Name + "\t" + paramList.ParameterType + "\t" + paramList.DataCategory + "\t" + dctGrupos[paramList.Grupo].ToString() + "\t" + varAuxVisible + "\t" + paramList.Description + "\t" + varAuxUserMod);
                            }
                        }
                    }
                    resultadoCorrecto = true;
                }
            }
            catch (Exception)
            {
                resultadoCorrecto = false;
            }
            return resultadoCorrecto;
        }

        private void ObtenerParametroMaterialInterior(out string guidinterior, out string nameInterior, string guidParameterFile, string name, string sufijoInterior)
        {
            guidinterior = string.Empty;
            nameInterior = string.Empty;

            // Si no hay sufijo, se establece uno por datecto.
            if (string.IsNullOrEmpty(sufijoInterior))
            {
                sufijoInterior = "_INT";
            }

            // Primero se mira si el parámetro exite.
            System.Data.DataTable dt = Conexiones.ConsultaSql("SELECT guidParameterFile, Name from Parameter_Manufacturer_MuroInterior where guidParameterFile_Parameter = '" + guidParameterFile + "'");
            if (dt != null && dt.Rows.Count > 0)
            {
                // El registro ya exite.
                guidinterior = dt.Rows[0].ItemArray[0].ToString();
                nameInterior = dt.Rows[0].ItemArray[1].ToString();
            }
            else
            {
                // El registro no exite. Hay que crearlo.
                string query = "INSERT INTO Parameter_Manufacturer_MuroInterior (guidParameterFile_Parameter, Name) OUTPUT inserted.guidParameterFile VALUES (@guidParameterFile_Parameter, @Name)";
                System.Collections.Generic.Dictionary<string, object> lstParametros = new System.Collections.Generic.Dictionary<string, object>
                {
                    { "@guidParameterFile_Parameter", guidParameterFile },
                    { "@Name", name + sufijoInterior }
                };
                try
                {
                    using (System.Data.SqlClient.SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(query, lstParametros, false))
                    {
                        if (reader != null && reader.Read())
                        {
                            //Obtengo el Id del registro insertado y lo pongo como resultado.
                            Guid guid = (Guid)reader["guidParameterFile"];
                            guidinterior = guid.ToString();
                            nameInterior = name + sufijoInterior;
                        }
                        else
                        {
                            Mensajes.MostrarError("Se ha producido un error y no se ha insertado el registro.");
                        }
                    }
                }
                catch (Exception exc)
                {
                    Mensajes.MostrarError(exc);
                }
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using IxviRio.UpdateBIM.Core;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

namespace IxviRio.UpdateBIM.Revit.VersionParameter
{
    internal class UtilParameter
    {
        public string idParameterManufacturer;
        public List<DefinicionParametro> definicionParametroList;

        internal static void SetVersionParameter(UIApplication uiapp, FamilySymbol symbol, string version, UIDocument document, FamilyInstance familyInstance)
        {
            List<UtilParameter.DefinicionParametro> definicionParametroList = new List<DefinicionParametro>();
            List<UtilParameter.ParametrosValor> listaTipos = new List<ParametrosValor>();

            string Id = string.Empty;
            string ModifyDate = string.Empty;
            string Id_Parameter_Tipo = string.Empty;
            string idParameterManufacturer = string.Empty;
            string sValor = string.Empty;
            string sNombreParametroIxviRio = string.Empty;
            string sValor2 = string.Empty;

            // Update Symbol
            if (symbol != null && !String.IsNullOrEmpty(version))
            {
                bool bAutodeskVersionParameter = false;

                string sName = symbol.Name;    // Nombre del Tipo        

                string[] sPartesVersion = version.Split('_');
                string idManufacturer = sPartesVersion[0];
                string idFamilyItem = sPartesVersion[1];
                string sVersion = sPartesVersion[2];

                string sIxviRioVersionParameter = string.Empty;

                Guid sRegionalConfiguration = new Guid(idManufacturer);
                Guid languages = Manage.Model.Repositories.cManageManufacturer.GetLanguagesManufacturerUserDefault(sRegionalConfiguration);
                string sqlParameter_Tipos = "SELECT Tipos.Id, Parameter_Tipos.ModifyDate, Parameter_Tipos.Id, Parameter_Tipos.IdParameter_Manufacturer, ISNULL(Translations_Content.Value, Parameter_Tipos.Valor) AS Valor, Parameter_Manufacturer.Name FROM FamilyItem INNER JOIN FamilyItem_Tipos ON FamilyItem.Id = FamilyItem_Tipos.IdFamilyItem INNER JOIN Tipos ON FamilyItem_Tipos.IdTipos = Tipos.Id INNER JOIN Parameter_Tipos ON Tipos.Id = Parameter_Tipos.IdTipo INNER JOIN Parameter_Manufacturer ON Parameter_Tipos.IdParameter_Manufacturer = Parameter_Manufacturer.Id LEFT JOIN Translations_Content ON Translations_Content.Origin_Table = 'Parameter_Tipos' AND Translations_Content.Origin_Field = 'Valor' AND Translations_Content.Origin_Id = Parameter_Tipos.Id AND Translations_Content.Id_Language = '" + languages + "' WHERE Parameter_Tipos.IsModifiedbyAdmin = 1 AND FamilyItem.Id = '" + idFamilyItem.Replace("'", "''") + "' AND Tipos.Name = N'" + sName.Replace("'", "''") + "' ORDER BY Parameter_Tipos.ModifyDate DESC";
                DataTable dt = IxviRio.UpdateBIM.Core.Conexiones.ConsultaSql(sqlParameter_Tipos);

                if (dt != null && dt.Rows.Count > 0)
                {
                    // Añadir el parámetro IxviRioVersionParameter al tipo

                    Parameter parametro = symbol.LookupParameter(NombreParametroCompartido.IxviRioVersionParameter.ToString());
                    if (parametro == null)
                    {
                        ParametroCompartido pc = new ParametroCompartido();
                        pc.CrearEnTipo(symbol, NombreGrupoParametroCompartido.Version.ToString(), NombreParametroCompartido.IxviRioVersionParameter.ToString(), uiapp, uiapp.ActiveUIDocument);
                        bAutodeskVersionParameter = true;
                    }
                    else
                    {
                        bAutodeskVersionParameter = true;
                    }

                    // Generar lista de parámetros que no existen in Autodesk y hay que cargar
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        Id = dt.Rows[i].ItemArray[0] != null ? dt.Rows[i].ItemArray[0].ToString() : "";
                        ModifyDate = dt.Rows[i].ItemArray[1] != null ? dt.Rows[i].ItemArray[1].ToString() : "";
                        Id_Parameter_Tipo = dt.Rows[i].ItemArray[2] != null ? dt.Rows[i].ItemArray[2].ToString() : "";
                        idParameterManufacturer = dt.Rows[i].ItemArray[3] != null ? dt.Rows[i].ItemArray[3].ToString() : "";
                        sValor = dt.Rows[i].ItemArray[4] != null ? dt.Rows[i].ItemArray[4].ToString() : "";
                        sNombreParametroIxviRio = dt.Rows[i].ItemArray[5] != null ? dt.Rows[i].ItemArray[5].ToString() : "";
                        sValor2 = sValor.ToString();

                        if (bAutodeskVersionParameter == true && i == 0)
                        {
                            sIxviRioVersionParameter = ((DateTime)dt.Rows[i].ItemArray[1]).Ticks.ToString();

                            parametro = symbol.LookupParameter(NombreParametroCompartido.IxviRioVersionParameter.ToString());
                            if (parametro != null)
                            {
                                ParametroCompartido.EstablecerValor(symbol, NombreParametroCompartido.IxviRioVersionParameter.ToString(), sIxviRioVersionParameter, uiapp, uiapp.ActiveUIDocument);
                                bAutodeskVersionParameter = true;
                            }
                        }

                        // Compruebo si la definición del parámetro existe
                        Parameter parametroDefinicion = symbol.LookupParameter(sNombreParametroIxviRio);
                        if (parametroDefinicion == null)  // no existe
                        {
                            UtilParameter.DefinicionParametro defParam_tmp;
                            ObtenerDefinicionParametroenBD(sNombreParametroIxviRio, idParameterManufacturer, out defParam_tmp);
                            definicionParametroList.Add(defParam_tmp);
                        }
                        else
                        {
                            if (parametroDefinicion.IsReadOnly && parametroDefinicion.IsShared && parametroDefinicion.GUID != Guid.Empty)
                            {
                                UtilParameter.DefinicionParametro defParam_tmp;
                                ObtenerDefinicionParametroenBD(sNombreParametroIxviRio, idParameterManufacturer, out defParam_tmp);
                                definicionParametroList.Add(defParam_tmp);
                            }
                        }
                    }

                    // Cargar los parámetros compartidos
                    if (definicionParametroList.Count > 0)
                    {
                        // Generar el archivo de parámetros compartidos temporal
                        string fullPath = string.Empty;
                        GenerarArchivoTemporalParametrosCompartidos(definicionParametroList, uiapp, uiapp.ActiveUIDocument, out fullPath);
                        if (File.Exists(fullPath))
                        {
                            // Cargar cada uno de los parámetros no existentes al Symbol
                            foreach (DefinicionParametro item in definicionParametroList)
                            {
                                ParametroCompartido pc2 = new ParametroCompartido();
                                CrearParametroEnTipo(symbol, item.Grupo, item.NombreParametro, uiapp, uiapp.ActiveUIDocument, fullPath, item.TipodeDato);
                            }
                        }
                    }

                    // Establecer el valor en los parámetros el tipo
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        bAutodeskVersionParameter = false;

                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            Id = dt.Rows[i].ItemArray[0] != null ? dt.Rows[i].ItemArray[0].ToString() : "";
                            ModifyDate = dt.Rows[i].ItemArray[1] != null ? dt.Rows[i].ItemArray[1].ToString() : "";
                            Id_Parameter_Tipo = dt.Rows[i].ItemArray[2] != null ? dt.Rows[i].ItemArray[2].ToString() : "";
                            idParameterManufacturer = dt.Rows[i].ItemArray[3] != null ? dt.Rows[i].ItemArray[3].ToString() : "";
                            sValor = dt.Rows[i].ItemArray[4] != null ? dt.Rows[i].ItemArray[4].ToString() : "";
                            sNombreParametroIxviRio = dt.Rows[i].ItemArray[5] != null ? dt.Rows[i].ItemArray[5].ToString() : "";
                            sValor2 = sValor.ToString();

                            Parameter parametro2 = symbol.LookupParameter(sNombreParametroIxviRio);
                            if (parametro2 != null)
                            {
                                if (parametro2.StorageType.ToString() == "Double")
                                {
                                    CultureInfo provider = new CultureInfo("en-US");
                                    double valor = 0;

                                    if (!string.IsNullOrEmpty(sValor2))
                                    {
                                        valor = Convert.ToDouble(sValor2.Replace(",", "."), provider);
                                    }

                                    if (parametro2.Definition.GetDataType() == SpecTypeId.Length)
                                    {
                                        valor = UnitUtils.ConvertToInternalUnits(valor, parametro2.GetUnitTypeId());
                                    }

                                    ParametroCompartido.EstablecerValor(symbol, sNombreParametroIxviRio, valor, uiapp, uiapp.ActiveUIDocument);
                                }
                                else
                                {
                                    ParametroCompartido.EstablecerValor(symbol, sNombreParametroIxviRio, sValor2, uiapp, uiapp.ActiveUIDocument);
                                }
                            }
                        }
                    }
                }
            }
        }




        public static void GenerarArchivoTemporalParametrosCompartidos(List<DefinicionParametro> definicionParametroList, UIApplication uiapp, UIDocument activeUIDocument, out string fullPath)
        {
            fullPath = Path.GetTempFileName();
            fullPath = fullPath.Replace(".tmp", ".txt");
            try
            {
                if (File.Exists(fullPath))
                    File.Delete(fullPath);

                using (StreamWriter sw = new StreamWriter(fullPath, true))
                {
                    sw.WriteLine("# This is a Revit shared parameter file.");
                    sw.WriteLine("# Do not edit manually.");
                    sw.WriteLine("*META\tVERSION\tMINVERSION");
                    sw.WriteLine("META\t2\t1");
                    sw.WriteLine("*GROUP\tID\tNAME");
                    int i = 1;
                    Dictionary<string, int> dictionaryGroupId = new Dictionary<string, int>();
                    foreach (DefinicionParametro item in definicionParametroList)
                    {
                        if (!dictionaryGroupId.ContainsKey(item.Grupo))
                        {
                            dictionaryGroupId.Add(item.Grupo, i);
                            item.IdGrupo = i;
                            i++;
                        }
                        else
                        {
                            int Id = 0;
                            dictionaryGroupId.TryGetValue(item.Grupo, out Id);
                            item.IdGrupo = Id;
                        }
                    }
                    List<string> litsGruposprocesados = new List<string>();
                    foreach (DefinicionParametro item in definicionParametroList)
                    {
                        if (!litsGruposprocesados.Contains(item.Grupo))
                        {
                            litsGruposprocesados.Add(item.Grupo);
                            sw.WriteLine("GROUP\t" + item.IdGrupo + "\t" + item.Grupo);
                        }
                    }
                    sw.WriteLine("*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\tVISIBLE\tDESCRIPTION\tUSERMODIFIABLE");
                    foreach (DefinicionParametro item in definicionParametroList)
                    {
                        String vis = "1"; String edi = "1";
                        if (!item.Editable) { edi = "0"; }
                        if (!item.Visible) { vis = "0"; }
                        sw.WriteLine("PARAM\t" + "" + item.guidParameterFile + "" + "\t" + item.NombreParametro + "\t" + item.TipodeDato + "\t" + item.Categoria + "\t" + item.IdGrupo +
                           "\t" + vis + "\t" + item.Descripcion + "\t" + edi);
                    }
                }

            }
            catch (Exception ex)
            {
                throw;
            }
        }

        public static void ObtenerDefinicionParametroenBD(string nombreParametro, string idParameterManufacturer, out DefinicionParametro definicionParametro)
        {
            definicionParametro = new DefinicionParametro();
            String sqlConsultaparamID = "SELECT guidParameterFile, Name, Grupo, Visible, Description, UserModificable, Compartido, ParameterType.Type, IdGrupo FROM Parameter_Manufacturer INNER JOIN ParameterType ON Parameter_Manufacturer.IdParameterType = ParameterType.Id AND Parameter_Manufacturer.Id = '" + (idParameterManufacturer ?? "").Replace("'", "''") + "'";
            DataTable dtC = IxviRio.UpdateBIM.Core.Conexiones.ConsultaSql(sqlConsultaparamID);
            if (dtC != null && dtC.Rows.Count > 0)
            {
                for (int y = 0; y < dtC.Rows.Count; y++)
                {
                    definicionParametro.guidParameterFile = dtC.Rows[y].ItemArray[0] != null ? dtC.Rows[y].ItemArray[0].ToString() : "";
                    definicionParametro.NombreParametro = dtC.Rows[y].ItemArray[1] != null ? dtC.Rows[y].ItemArray[1].ToString() : "";
                    definicionParametro.Categoria = "";
                    definicionParametro.Visible = Convert.ToBoolean(dtC.Rows[y].ItemArray[3]);
                    definicionParametro.Descripcion = dtC.Rows[y].ItemArray[4] != null ? dtC.Rows[y].ItemArray[4].ToString() : "";
                    definicionParametro.Editable = Convert.ToBoolean(dtC.Rows[y].ItemArray[5]);
                    definicionParametro.Compartido = Convert.ToBoolean(dtC.Rows[y].ItemArray[6]);
                    definicionParametro.TipodeDato = dtC.Rows[y].ItemArray[7] != null ? dtC.Rows[y].ItemArray[7].ToString() : "";
                    definicionParametro.Grupo = dtC.Rows[y].ItemArray[2] != null ? dtC.Rows[y].ItemArray[2].ToString() : "";
                    if (!String.IsNullOrEmpty(dtC.Rows[y].ItemArray[8] != null ? dtC.Rows[y].ItemArray[8].ToString() : ""))
                    {
                        definicionParametro.IdGrupo = Convert.ToInt32(dtC.Rows[y].ItemArray[8]);
                    }
                }
            }
        }

        public class DefinicionParametro
        {
            public string NombreParametro { get; set; }
            public string Descripcion { get; set; }
            public string Categoria { get; set; }
            public string TipodeDato { get; set; }
            public int IdGrupo { get; set; }
            public string Grupo { get; set; }
            public bool Visible { get; set; }
            public bool Editable { get; set; }
            public bool Compartido { get; set; }
            public string guidParameterFile { get; set; }
        }

        public class ParametrosValor
        {
            public string NombreParametro { get; set; }
            public string NombreGrupo { get; set; }
            public string TipodeDato { get; set; }
            public string Valor { get; set; }
        }

        public static Parameter CrearParametroEnTipo(Element element, string sNombreGrupo, string sNombreParam, UIApplication uiapp, UIDocument uidoc, string fullPath, string tipoDato)
        {
            /*------------------- Para crear los parámetros compartidos y asignarlos a las prefamilias ------------------*/

            string oldpath = string.Empty;

            Parameter bracketParam = ParametroCompartido.Existe(element, sNombreParam);

            if (bracketParam == null)
            {
                try
                {
                    Autodesk.Revit.ApplicationServices.Application app = uiapp.Application;
                    Document doc = uidoc.Document;

                    if (fullPath != app.SharedParametersFilename)
                    {
                        oldpath = app.SharedParametersFilename;
                        app.SharedParametersFilename = fullPath;    // Establecer el archivo de parámetros compartidos al archivo temporal
                    }
                    DefinitionFile myDefinitionFile = app.OpenSharedParameterFile();    // Abrir el archivo de parámetros compartidos temporal

                    DefinitionGroup defGroup = myDefinitionFile.Groups[sNombreGrupo]; // Buscar por nombre el grupo del parámetro
                    Definitions defGroupDef = defGroup.Definitions;      // Buscar la definición del parámetro en el grupo del parámetro
                    Definition paramDef = defGroupDef[sNombreParam];    // Buscar el parámetro por nombre

                    if (paramDef == null)
                    {
                        ExternalDefinitionCreationOptions defOptions = new ExternalDefinitionCreationOptions(sNombreParam, SpecTypeId.String.Text);    // Crear el parámetro con tipo de dato SpecTypeId.String.Text
                        paramDef = defGroupDef.Create(defOptions);      // Añadir el parámetro con tipo de dato SpecTypeId.String.Text a la definición del parámetro en el grupo del parámetro
                    }

                    // Obtener la categoría del elemento
                    Category cat = element.Category;

                    CategorySet catSet = uiapp.Application.Create.NewCategorySet();
                    catSet.Insert(cat);

                    bool bAdded = false;

                    TypeBinding typeBinding = uiapp.Application.Create.NewTypeBinding(catSet);                    ;
                    BindingMap map = uiapp.ActiveUIDocument.Document.ParameterBindings;

                    // Comprobar si la transaccion esta iniciada 
                    if (!uidoc.Document.IsModifiable)
                    {
                        // Start a new transaction 
                        using (Transaction t = new Transaction(uidoc.Document))
                        {
                            // Verifying if started or not 
                            t.Start("New Transaction cause no transaction was open");

                            // Carga el parámetro de tipo en el grupo -5000100.
                            bAdded = map.Insert(paramDef, typeBinding, (BuiltInParameterGroup)(-5000100));
                            if (bAdded)
                            {    // First time: the second time this returns False because it has been loaded.            
                                t.Commit();
                            }
                            else  // First time was not bAdded, so try agan with ReInsert 
                            {
                                bAdded = map.ReInsert(paramDef, typeBinding, (BuiltInParameterGroup)(-5000100));
                                if (bAdded) { t.Commit(); }
                            }
                        }
                    }
                    else
                    {
                        // Carga el parámetro de tipo en el grupo -5000100.
                        bAdded = map.Insert(paramDef, typeBinding, (BuiltInParameterGroup)(-5000100));
                    }
                }
                catch (Exception)
                {
                }
            }

            if (!String.IsNullOrEmpty(oldpath))
            {
                // Es preciso re-establecer el fichero de parámetros compartidos con el original.
                uiapp.Application.SharedParametersFilename = oldpath;
                uiapp.Application.OpenSharedParameterFile();
            }

            /*-----------------------------------------------------------------------------------------------------------*/

            bracketParam = ParametroCompartido.Existe(element, sNombreParam);
            return bracketParam;
        }


        internal static void SetVersionParameterInSystemFamily(UIApplication uiapp, ElementId elemen, Guid? idTipos, string version, Document document)
        {
            List<UtilParameter.DefinicionParametro> definicionParametroList = new List<DefinicionParametro>();
            List<UtilParameter.ParametrosValor> listaTipos = new List<ParametrosValor>();

            Element element2 = document.GetElement(elemen);
            Element element1 = document.GetElement(element2.GetTypeId());
            ElementType symbol = element1 as ElementType;
            if (symbol == null) symbol = element2 as ElementType;

            string Id = string.Empty;
            string ModifyDate = string.Empty;
            string Id_Parameter_Tipo = string.Empty;
            string idParameterManufacturer = string.Empty;
            string sValor = string.Empty;
            string sNombreParametroIxviRio = string.Empty;
            string sIxviRioVersionParameter = string.Empty;
            string sValor2 = string.Empty;

            // Update Symbol
            if (symbol != null)
            {
                string sName = symbol.Name;    // Nombre del Tipo        

                string[] sPartesVersion = version.Split('_');
                string idManufacturer = sPartesVersion[0];
                string idFamilyItem = sPartesVersion[1];
                string sVersion = sPartesVersion[2];

                Guid sRegionalConfiguration = new Guid(idManufacturer);
                Guid languages = Manage.Model.Repositories.cManageManufacturer.GetLanguagesManufacturerUserDefault(sRegionalConfiguration);
                string sqlParameter_Tipos = "SELECT Tipos.Id, Parameter_Tipos.ModifyDate, Parameter_Tipos.Id, Parameter_Tipos.IdParameter_Manufacturer, ISNULL(Translations_Content.Value, Parameter_Tipos.Valor) AS Valor, Parameter_Manufacturer.Name FROM FamilyItem INNER JOIN FamilyItem_Tipos ON FamilyItem.Id = FamilyItem_Tipos.IdFamilyItem INNER JOIN Tipos ON FamilyItem_Tipos.IdTipos = Tipos.Id INNER JOIN Parameter_Tipos ON Tipos.Id = Parameter_Tipos.IdTipo INNER JOIN Parameter_Manufacturer ON Parameter_Tipos.IdParameter_Manufacturer = Parameter_Manufacturer.Id LEFT JOIN Translations_Content ON Translations_Content.Origin_Table = 'Parameter_Tipos' AND Translations_Content.Origin_Field = 'Valor' AND Translations_Content.Origin_Id = Parameter_Tipos.Id AND Translations_Content.Id_Language = '" + languages + "' WHERE Parameter_Tipos.IsModifiedbyAdmin = 1 AND FamilyItem.Id = '" + idFamilyItem.Replace("'", "''") + "' AND Tipos.Name = N'" + sName.Replace("'", "''") + "' ORDER BY Parameter_Tipos.ModifyDate DESC";
                DataTable dt = IxviRio.UpdateBIM.Core.Conexiones.ConsultaSql(sqlParameter_Tipos);

                if (dt != null && dt.Rows.Count > 0)
                {
                    // Generar lista de parámetros que no existen in Autodesk y hay que cargar
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        Id = dt.Rows[i].ItemArray[0] != null ? dt.Rows[i].ItemArray[0].ToString() : "";
                        ModifyDate = dt.Rows[i].ItemArray[1] != null ? dt.Rows[i].ItemArray[1].ToString() : "";
                        Id_Parameter_Tipo = dt.Rows[i].ItemArray[2] != null ? dt.Rows[i].ItemArray[2].ToString() : "";
                        idParameterManufacturer = dt.Rows[i].ItemArray[3] != null ? dt.Rows[i].ItemArray[3].ToString() : "";
                        sValor = dt.Rows[i].ItemArray[4] != null ? dt.Rows[i].ItemArray[4].ToString() : "";
                        sNombreParametroIxviRio = dt.Rows[i].ItemArray[5] != null ? dt.Rows[i].ItemArray[5].ToString() : "";
                        sValor2 = sValor.ToString();

                        if (i == 0)
                        {
                            sIxviRioVersionParameter = ((DateTime)dt.Rows[i].ItemArray[1]).Ticks.ToString();

                            Parameter parametro = symbol.LookupParameter(NombreParametroCompartido.IxviRioVersionParameter.ToString());
                            if (parametro != null)
                                ParametroCompartido.EstablecerValor(symbol, NombreParametroCompartido.IxviRioVersionParameter.ToString(), sIxviRioVersionParameter, uiapp, uiapp.ActiveUIDocument);
                            else
                            {
                                ParametroCompartido pc = new ParametroCompartido();
                                pc.CrearEnTipo(symbol, NombreGrupoParametroCompartido.Version.ToString(), NombreParametroCompartido.IxviRioVersionParameter.ToString(), uiapp, uiapp.ActiveUIDocument);
                                ParametroCompartido.EstablecerValor(symbol, NombreParametroCompartido.IxviRioVersionParameter.ToString(), sIxviRioVersionParameter, uiapp, uiapp.ActiveUIDocument);
                            }
                        }

                        Parameter parametroDefinicion = symbol.LookupParameter(sNombreParametroIxviRio);
                        if (parametroDefinicion == null)  // no existe
                        {
                            UtilParameter.DefinicionParametro defParam_tmp;
                            ObtenerDefinicionParametroenBD(sNombreParametroIxviRio, idParameterManufacturer, out defParam_tmp);
                            definicionParametroList.Add(defParam_tmp);
                        }
                    }

                    // Cargar los parámetros compartidos
                    if (definicionParametroList.Count > 0)
                    {
                        // Generar el archivo de parámetros compartidos temporal
                        string fullPath = string.Empty;
                        GenerarArchivoTemporalParametrosCompartidos(definicionParametroList, uiapp, uiapp.ActiveUIDocument, out fullPath);

                        if (File.Exists(fullPath))
                        {
                            // Cargar cada uno de los parámetros no existentes al Symbol
                            foreach (DefinicionParametro item in definicionParametroList)
                            {
                                // Se carga con el método correcto como el resto de parámetros.
                                ParametroCompartido pc2 = new ParametroCompartido();
                                CrearParametroEnTipo(symbol, item.Grupo, item.NombreParametro, uiapp, uiapp.ActiveUIDocument, fullPath, item.TipodeDato);
                            }
                        }
                    }

                    // Establecer el valor en los parámetros el tipo
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            Id = dt.Rows[i].ItemArray[0] != null ? dt.Rows[i].ItemArray[0].ToString() : "";
                            ModifyDate = dt.Rows[i].ItemArray[1] != null ? dt.Rows[i].ItemArray[1].ToString() : "";
                            Id_Parameter_Tipo = dt.Rows[i].ItemArray[2] != null ? dt.Rows[i].ItemArray[2].ToString() : "";
                            idParameterManufacturer = dt.Rows[i].ItemArray[3] != null ? dt.Rows[i].ItemArray[3].ToString() : "";
                            sValor = dt.Rows[i].ItemArray[4] != null ? dt.Rows[i].ItemArray[4].ToString() : "";
                            sNombreParametroIxviRio = dt.Rows[i].ItemArray[5] != null ? dt.Rows[i].ItemArray[5].ToString() : "";
                            sValor2 = sValor.ToString();

                            Parameter parametro2 = symbol.LookupParameter(sNombreParametroIxviRio);
                            if (parametro2 != null)
                            {
                                if (parametro2.StorageType.ToString() == "Double")
                                {
                                    CultureInfo provider = new CultureInfo("en-US");
                                    double valor = 0;

                                    if (!string.IsNullOrEmpty(sValor2))
                                    {
                                        valor = Convert.ToDouble(sValor2.Replace(",", "."), provider);
                                    }

                                    if (parametro2.Definition.GetDataType() == SpecTypeId.Length)
                                    {
                                        valor = UnitUtils.ConvertToInternalUnits(valor, parametro2.GetUnitTypeId());
                                    }

                                    ParametroCompartido.EstablecerValor(symbol, sNombreParametroIxviRio, valor, uiapp, uiapp.ActiveUIDocument);
                                }
                                else
                                {
                                    ParametroCompartido.EstablecerValor(symbol, sNombreParametroIxviRio, sValor2, uiapp, uiapp.ActiveUIDocument);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}

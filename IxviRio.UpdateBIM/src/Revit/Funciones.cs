/*
 * Edits the layered structures of Revit wall, floor and roof types and keeps the manufacturer
 * parameters on those types matched to the materials they use. Layer edits follow one path. A
 * Check* and Get* name lookup finds the type, then AddStructureLayer or ChangeStructureLayer
 * rebuilds a CompoundStructure and tests it with IsValid, and the caller writes it back inside its
 * own Transaction. After a material swap, QuitarParametros empties the old manufacturer's values
 * and PonerParametros writes the new ones; both read names and values from SQL tables through
 * Core.Conexiones and pick a wall face from the layer position. Other members load layer lists for
 * display, build material summaries with areas and manufacturers, duplicate types for picked
 * elements, bind shared parameters from a temporary file and select elements in the view. Most
 * methods catch their own exceptions and report through Core.Mensajes or a false or empty result.
 */
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Core.Model;
using IxviRio.UpdateBIM.Core.Model.Repositories;
using IxviRio.UpdateBIM.Core.RevitUtils;
using IxviRio.UpdateBIM.Revit.VersionParameter;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Linq;

namespace IxviRio.UpdateBIM.Revit
{
    /// <summary>
    /// Holds a little instance state (layers and a request) next to a large set of static helpers.
    /// The static helpers read no fields of the class and take everything they need through
    /// parameters, so they can be called without an instance and in any order, except where a
    /// method notes a transaction or call order.
    /// </summary>
    class Funciones
    {
        #region Propiedades
        /// <summary>
        /// Backing field for Layers. The property stores and returns the same list reference, so a
        /// caller that changes the returned list changes the one held here.
        /// </summary>
        private IList<DatosCapasEstructura> layers;
        public IList<DatosCapasEstructura> Layers
        {
            get
            {
                return this.layers;
            }

            set
            {
                layers = value;
            }
        }

        /// <summary>
        /// Static, so every instance and every static caller shares one value. Inside
        /// CambiarParametrosCambioIdioma a parameter with the same name hides this property, and
        /// that method uses the parameter.
        /// </summary>
        public static string idManufacturer { get; set; }

        public static string idIdioma { get; set; }

        /// <summary>
        /// Static list shared process-wide; assigning it from one place replaces it for all
        /// readers.
        /// </summary>
        public static System.Collections.Generic.List<ModeloDatosTraduccion> instanciasACambiar { get; set; }

        /// <summary>
        /// Backing field for Request; the setter is private, so only code in this class can replace
        /// the request object.
        /// </summary>
        private Request m_request;
        public Request Request
        {
            get { return m_request; }
            private set { m_request = value; }
        }

        /// <summary>
        /// Static flag shared by every instance. Its setter is private, so only this class changes
        /// it, and MakeRequest is where it becomes false.
        /// </summary>
        public static bool IsEnabled { get; private set; }

        /// <summary>
        /// Passes the id to Request.Make first and only then clears IsEnabled; if Make throws, the
        /// flag keeps its previous value.
        /// </summary>
        public void MakeRequest(RequestId request)
        {
            Request.Make(request);
            IsEnabled = false;
        }
        #endregion

        /// <summary>
        /// duplicar comillas simples de un valor que se inserta como literal en una consulta SQL
        /// </summary>
        /// <param name="valor">valor a insertar</param>
        /// <returns>valor seguro para el literal</returns>
        private static string EscaparSql(string valor)
        {
            // Doubles every single quote so that the value stays inside one quoted SQL literal;
            // for example it's becomes it''s. Null is returned as null, and string concatenation
            // then inserts nothing, so a null name ends up compared against an empty literal. Only
            // values passed through here are escaped. Guid values joined into queries elsewhere
            // are formatted directly.
            return valor == null ? null : valor.Replace("'", "''");
        }

        #region Funciones capas estructura

        /// <summary>
        /// Rebuilds a compound structure through the ref parameter and returns true only if the
        /// result passes IsValid. It never writes to a type: AddWallLayers and its siblings call
        /// SetCompoundStructure afterwards, and the Valid* methods only test. tipo selects the
        /// edit. "Insertar" adds a new layer, and "Sustituir" replaces material and width of the
        /// layer at index Capa. Any other text keeps the layers as they are but still applies the
        /// shell count change. Problems are appended to error rather than thrown.
        /// </summary>
        private static bool AddStructureLayer(Document doc, string tipo, string NombreMaterial, string Funcion, double Grosor, int Capa, int EscaladoNucleo, ref CompoundStructure structure, ref string error)
        {
            // booleano para devolver resultado
            bool res = false;

            try
            {
                // comprobar si la estructura no es nula
                if (structure != null)
                {
                    // Two lists are taken. This one is cleared and refilled in the new order,
                    // while current_layers is iterated as the source, so the loop never reads the
                    // list it is rebuilding.
                    IList<CompoundStructureLayer> layers = structure.GetLayers();
                    // current_layers keeps the original order and the original layer objects. In
                    // the Sustituir branch the object at index Capa is edited in place before
                    // being added to the rebuilt list.
                    IList<CompoundStructureLayer> current_layers = structure.GetLayers();

                    // descubrir número de capas núcleo antes de añadir o modificar estructura
                    // (capas envolventes)
                    int newNumberOfCoreEndLayers = structure.GetNumberOfShellLayers(ShellLayerType.Exterior);
                    // Shell counts are read before any change, because SetLayers below replaces
                    // the layer list. They are written back afterwards with any increment from
                    // EscaladoNucleo.
                    int newNumberOfCoreStartLayers = structure.GetNumberOfShellLayers(ShellLayerType.Interior);

                    // si el servicio solicta capa núcleo escalada, añadimos la capa núcleo escalada asegurando que
                    // la cuenta de las capas de núcleo es manejada por el servicio y subidas a 1
                    if (EscaladoNucleo == 1)
                    {
                        // EscaladoNucleo 1 widens the exterior shell count by one, and -1 widens
                        // the interior count; 0 or any other value leaves both counts. Example: 4
                        // layers with 1 exterior and 1 interior shell layer, insert at -1 with
                        // EscaladoNucleo 1. The new layer goes first and the exterior count
                        // becomes 2, so the exterior shell covers one more layer.
                        newNumberOfCoreEndLayers = newNumberOfCoreEndLayers + 1;
                    }
                    if (EscaladoNucleo == -1)
                    {
                        newNumberOfCoreStartLayers = newNumberOfCoreStartLayers + 1;
                    }

                    // validar estructura
                    IDictionary<int, CompoundStructureError> m_firstInvalid;
                    // Out targets filled by IsValid. In the branches below, Capa is a zero-based
                    // index into the current layers. With Insertar the new layer is placed after
                    // that index. With Sustituir that one layer gets the new material and width
                    // and the others are copied unchanged. A Capa past the last index matches
                    // nothing, so the layers come out as they were and only the shell counts
                    // change.
                    IDictionary<int, int> m_firstNonStruct;

                    // tipo de operación a realizar
                    if (tipo == "Insertar")
                    {

                        // limpiar capas
                        layers.Clear();

                        // comprobar capa seleccionada
                        if (Capa == -1)
                        {
                            // Capa -1 adds the new layer to the empty list before the loop copies
                            // the existing ones, so it lands at index 0; the loop index never
                            // equals -1, so no second copy is added. With Capa 2 instead, the loop
                            // copies layers 0, 1 and 2 and then inserts the new one as index 3. If
                            // InsertarCapas reports an error, the existing layers are not copied
                            // back at all.
                            InsertarCapas(doc, ref error, NombreMaterial, Funcion, Grosor, layers);
                        }

                        // controlar que no haya error
                        if (error == "")
                        {
                            // acumulador
                            int i = 0;

                            // añadir capas actuales
                            foreach (CompoundStructureLayer l in current_layers)
                            {
                                // añadir capa actual iterada
                                layers.Add(l);

                                // comprobar capa seleccionada
                                if (i == Capa)
                                {
                                    // añadir capa a modificar
                                    InsertarCapas(doc, ref error, NombreMaterial, Funcion, Grosor, layers);
                                }

                                // sumar acumulador
                                i++;
                            }
                        }
                    }
                    else if (tipo == "Sustituir")
                    {
                        // limpiar capas a crear nuevas
                        layers.Clear();

                        // declarar acumulador para localizar capa n
                        int i = 0;

                        // iterar capas actuales
                        foreach (CompoundStructureLayer l in current_layers)
                        {
                            // si contador a capa seleccionada
                            // modificar capa recibida
                            if (i == Capa)
                            {
                                // material para buscar
                                l.MaterialId = GetMaterialId(doc, NombreMaterial);

                                // obtener el formato de unidades en uso de grosor de capa
                                // seleccionado en nuestro proyecto
                                Autodesk.Revit.DB.DisplayUnitType dut = doc.GetUnits().GetFormatOptions(UnitType.UT_Length).DisplayUnits;

                                // transmutar grosor recibido en parámetros a las unidades de nuestro proyecto
                                l.Width = UnitUtils.ConvertToInternalUnits(Grosor, dut);
                            }

                            // añadir capas para modificar
                            // decisión grosor de capa
                            // debería ser en todo caso capa seleccionada,
                            // pero no descartanos segunda decisión en vez de error
                            layers.Add(l);

                            // sumamos 1 a la n de la capa que procesada
                            i = i + 1;
                        }
                    }

                    // añadimos o modificamos número de capas núcleo
                    structure.SetLayers(layers);

                    // sumar número de capas núcleo al prerrequisito de la solución constructiva definida
                    structure.SetNumberOfShellLayers(ShellLayerType.Exterior,
                        newNumberOfCoreEndLayers);

                    // sumar número de capas núcleo al prerrequisito de la solución constructiva definida
                    structure.SetNumberOfShellLayers(ShellLayerType.Interior,
                        newNumberOfCoreStartLayers);

                    // autenticar resultados
                    if (structure.IsValid(doc, out m_firstInvalid, out m_firstNonStruct) == true)
                    {
                        // Only a structure that passes IsValid reports success. Callers in this
                        // file write the edited structure to the type only when this returns true,
                        // so a failed structure is discarded.
                        res = true;
                    }
                    else
                    {
                        // A structure that fails validation and a null structure produce the same
                        // translated message, so the text alone does not tell the two cases apart.
                        error += Core.Conversion.Idioma("Se ha producido un error al crear la estructura de capas.") + "\n";
                    }
                }
                else
                {
                    error += Core.Conversion.Idioma("Se ha producido un error al crear la estructura de capas.") + "\n";
                }
            }
            catch (Exception ex)
            {
                // An exception from Revit, or one rethrown by InsertarCapas, ends up as its
                // message in error and the method returns false, so callers treat it as an
                // ordinary failure.
                error += "\n" + ex.Message + "\n\n";
            }

            // respuesta
            return res;
        }

        /// <summary>
        /// Cambiar parámetros de tipos de elementos para un cambio de idioma. Se busca en la fila el fabricante cargado y si tiene un ID de
        /// un item del catálogo indicado del tipo de elemento y coincidiendo idioma recibido por parámetro: se cambiará los parámetros.
        /// </summary>
        /// <param name="id">ID de idioma</param>
        /// <param name="idManufacturer">ID de fabricante</param>
        /// <param name="uiapp">Información de aplicación de Revit</param>
        public void CambiarParametrosCambioIdioma(string id, string idManufacturer, UIApplication uiapp)
        {
            // documento en activo 
            Document doc = uiapp.ActiveUIDocument.Document;

            //selección de elementos
            List<FamilyInstance> fams = new List<FamilyInstance>();
            // Gathers every family instance through RevitViews and, below, every other model
            // element. An element is kept only if its type's version-file parameter names the
            // manufacturer idManufacturer. The kept entries are sent to
            // TraducirParametros.Traducir in one call.
            fams = RevitViews.SelectionFamilyInstance(doc);
            List<Element> elementos = new List<Element>();
            elementos = RevitViews.SelectionSystemElements(doc);

            // Holds one entry per distinct combination of family, type, language, manufacturer and
            // item id. The first instance met keeps its UniqueId, and later instances of the same
            // type add nothing.
            List<ModeloDatosTraduccion> ListaElementosCambiar = new List<ModeloDatosTraduccion>();
            //Cargar solo familias
            foreach (FamilyInstance fi in fams)
            {
                ModeloDatosTraduccion objeto = new ModeloDatosTraduccion();
                FamilySymbol ft = fi.Symbol;
                // The parameter is read from the family symbol, not the instance, so every
                // instance of one type yields the same reference text.
                string txtReferencia = IxviRio.UpdateBIM.Core.ParametroCompartido.ObtenerValorComoString(ft, IxviRio.UpdateBIM.Core.NombreParametroCompartido.IxviRioVersionFile.ToString());
                if (!string.IsNullOrEmpty(txtReferencia))
                {
                    // The text is split on underscores. Part 0 must equal idManufacturer and part
                    // 1 becomes IdItem; any further parts are ignored. Text with no underscore
                    // gives a single part and the element is skipped.
                    string[] referencia = txtReferencia.Split('_');
                    if (referencia.Length > 1)
                    {
                        if (referencia[0].ToString() == idManufacturer.ToString())
                        {
                            objeto.Familia = fi.Symbol.FamilyName;
                            objeto.Tipo = fi.Symbol.Name;
                            objeto.Idioma = id.ToString();
                            objeto.Fabricante = idManufacturer.ToString();
                            objeto.IdItem = referencia[1].ToString();
                            objeto.UniqueId = fi.UniqueId;
                            // False marks entries from the FamilyInstance loop; the second loop
                            // sets true for its elements, so the flag records which collection an
                            // entry came from.
                            objeto.FamiliaSistema = false;

                            //comprobar si existe ya en la lista, si no añadir
                            bool existe = false;
                            // Linear duplicate scan over the list built so far. The comparison
                            // leaves out UniqueId, which differs for every instance, so instances
                            // of one type collapse into a single entry.
                            foreach (ModeloDatosTraduccion o in ListaElementosCambiar)
                            {
                                if (o.Familia == objeto.Familia && o.Tipo == objeto.Tipo && o.Idioma == objeto.Idioma && o.Fabricante == objeto.Fabricante && o.IdItem == objeto.IdItem)
                                {
                                    existe = true;
                                    break;
                                }
                            }
                            if (!existe)
                            {
                                ListaElementosCambiar.Add(objeto);
                            }
                        }
                    }
                }
            }


            //Cargar solo sistema
            foreach (Element el in elementos)
            {
                ModeloDatosTraduccion objeto = new ModeloDatosTraduccion();
                // For these elements the parameter is read from the type fetched through
                // GetTypeId. An element whose type id gives no ElementType produces null and is
                // skipped.
                ElementType et = doc.GetElement(el.GetTypeId()) as ElementType;
                if (et != null)
                {
                    string txtReferencia = IxviRio.UpdateBIM.Core.ParametroCompartido.ObtenerValorComoString(et, IxviRio.UpdateBIM.Core.NombreParametroCompartido.IxviRioVersionFile.ToString());

                    if (!string.IsNullOrEmpty(txtReferencia))
                    {
                        string[] referencia = txtReferencia.Split('_');
                        if (referencia.Length > 1)
                        {
                            if (referencia[0].ToString() == idManufacturer.ToString())
                            {
                                objeto.Familia = et.FamilyName;
                                objeto.Tipo = et.Name;
                                objeto.Idioma = id.ToString();
                                objeto.Fabricante = idManufacturer.ToString();
                                objeto.IdItem = referencia[1].ToString();
                                // The instance's UniqueId is stored even though the parameter
                                // value came from its type.
                                objeto.UniqueId = el.UniqueId;
                                objeto.FamiliaSistema = true;

                                //comprobar si existe ya en la lista, si no añadir
                                bool existe = false;
                                foreach (ModeloDatosTraduccion o in ListaElementosCambiar)
                                {
                                    if (o.Familia == objeto.Familia && o.Tipo == objeto.Tipo && o.Idioma == objeto.Idioma && o.Fabricante == objeto.Fabricante && o.IdItem == objeto.IdItem)
                                    {
                                        existe = true;
                                        break;
                                    }
                                }
                                if (!existe)
                                {
                                    ListaElementosCambiar.Add(objeto);
                                }
                            }
                        }
                    }
                }
            }
            // Traducir is only called when at least one element matched, so a document without
            // this manufacturer's elements is left untouched.
            if (ListaElementosCambiar.Count > 0)
            {
                TraducirParametros.Traducir(ListaElementosCambiar, idManufacturer.ToString(), id != null ? id : "", uiapp);
            }

        }

        /// <summary>
        /// Swaps material and width on each layer whose material is NombreMaterialAnterior, and
        /// returns "position|total". Position is the 1-based index of the last matching layer and
        /// total counts all layers. Example: 5 layers with the old material at the second gives
        /// "2|5". If no layer matches, it still returns "0|5" once IsValid passes. An empty string
        /// means the structure was null, failed validation or raised an exception, and callers
        /// treat empty as failure. The edited structure comes back through the ref parameter.
        /// </summary>
        private static string ChangeStructureLayer(Document doc, string NombreMaterialAnterior, string NombreMaterial, double Grosor, ref CompoundStructure structure, ref string error)
        {
            string txtPosicion = string.Empty;

            // acumulador de capas
            int iAcumulador = 0;

            // nº de capa sustituida
            int iLayerPos = 0;

            // número de capas total;
            int iLayerTotal = 0;

            try
            {
                // comprobar si la estructura no es nula
                if (structure != null)
                {
                    // As in AddStructureLayer, one list is cleared and refilled while the second
                    // is read as the source.
                    IList<CompoundStructureLayer> layers = structure.GetLayers();
                    IList<CompoundStructureLayer> current_layers = structure.GetLayers();

                    // nº capas en la solución constructiva
                    iLayerTotal = current_layers.Count;

                    // limpiamos la estructura actual
                    layers.Clear();

                    // validar estructura
                    IDictionary<int, CompoundStructureError> m_firstInvalid;
                    IDictionary<int, int> m_firstNonStruct;

                    // The old material's id is looked up again on every pass, which scans all
                    // materials in the document each time. A name that no material has yields null
                    // from GetMaterialId.
                    foreach (CompoundStructureLayer l in current_layers)
                    {
                        // Counting starts at 1 here, unlike the zero-based Capa index in
                        // AddStructureLayer. Every matching layer overwrites iLayerPos, so the
                        // last match is reported.
                        iAcumulador = iAcumulador + 1;

                        // comprobar si este es el material a reemplazar en la capa actual
                        // calcular código para material actual en la iteración
                        if (l.MaterialId == GetMaterialId(doc, NombreMaterialAnterior))
                        {
                            // número de capa reemplazada
                            iLayerPos = iAcumulador;

                            // Reemplazar material en la capa actual en la interación.
                            l.MaterialId = GetMaterialId(doc, NombreMaterial);

                            // obtener el formato de unidades en uso de grosor de capa
                            // seleccionado en nuestro proyecto
                            Autodesk.Revit.DB.DisplayUnitType dut = doc.GetUnits().GetFormatOptions(UnitType.UT_Length).DisplayUnits;

                            // transmutar grosor recibido en parámetros a las unidades de nuestro proyecto
                            l.Width = UnitUtils.ConvertToInternalUnits(Grosor, dut);
                        }

                        // añadir capas para modificar
                        // decisión grosor de capa
                        // debería ser en todo caso capa seleccionada,
                        // pero no descartanos segunda decisión en vez de error
                        layers.Add(l);
                    }

                    // añadimos o modificamos número de capas núcleo
                    structure.SetLayers(layers);

                    // Unlike AddStructureLayer, shell counts are not touched, so replacing a layer
                    // keeps the structure's shell boundaries where they were.
                    if (structure.IsValid(doc, out m_firstInvalid, out m_firstNonStruct) == true)
                    {
                        // The position string is the only success signal. ChangeWallLayers splits
                        // it on | and hands both numbers to QuitarParametros to choose a wall
                        // face.
                        txtPosicion = iLayerPos.ToString() + "|" + iLayerTotal.ToString();
                    }
                    else
                    {
                        error += Core.Conversion.Idioma("Se ha producido un error al crear la estructura de capas.") + "\n";
                    }
                }
                else
                {
                    error += Core.Conversion.Idioma("Se ha producido un error al crear la estructura de capas.") + "\n";
                }
            }
            catch (Exception ex)
            {
                error += "\n" + ex.Message + "\n\n";
            }

            // respuesta
            return txtPosicion;
        }
        #endregion

        #region Muros

        /// <summary>
        /// Finds the wall type by name, lets AddStructureLayer edit its structure, then writes it
        /// back in its own transaction. The optional values Capa -1 and EscaladoNucleo 0 mean
        /// "insert first, keep shell counts". Collected errors are shown once through Core.Mensajes
        /// and the method returns false. A failure inside the transaction is rolled back without
        /// adding to error, so that case still returns true.
        /// </summary>
        internal static bool AddWallLayers(Document doc, string tipo, string NombreMaterial, string Name,
            string Funcion, double Grosor, int Capa = -1, int EscaladoNucleo = 0)
        {
            // booleano para devolver resultado
            bool res = false;

            // Both the exact-name check and the case-insensitive lookup below must succeed; either
            // one failing gives the same "not found" message.
            try
            {
                // acumulador de errores
                string error = "";

                    // comprobar si existe solución constructiva
                    if (Funciones.CheckWallType(doc, Name))
                    {
                        // seleccionar solución constructiva
                        WallType wt =
                            GetWallType(doc, Name);

                        // comprobar si la solución constructiva existe 
                        if (wt != null)
                        {
                            // estructura de capas base a modificar
                            CompoundStructure structure = wt.GetCompoundStructure();

                            // añadir capa a tipo de elemento
                            if (Funciones.AddStructureLayer(doc, tipo, NombreMaterial, Funcion, Grosor, Capa, EscaladoNucleo, ref structure, ref error) == true)
                            {
				    // modificar estructura de capas de la solución constructiva
				    // encapsulamos en transaccion 
				    using(Transaction t = new Transaction(doc))
					{
					    // The transaction wraps only SetCompoundStructure. AddStructureLayer
					    // edited the structure object before this point and never the document, so
					    // the document changes only here.
					    t.Start("AddWallLayers");
					    try
						{
						    wt.SetCompoundStructure(structure);
						    t.Commit();
						}
						catch(Exception)
						  {
						    //en caso de error revertir la transacción
						    t.RollBack();
						  }
					}
                            }
                            else
                            {
                                // Reached when AddStructureLayer returns false. Its own message,
                                // if any, is already in error, so both lines appear in the dialog.
                                error += Core.Conversion.Idioma("Se ha producido un error al modificar la estructura.") + "\n";
                            }
                        }
                        else
                        {
                            error += Core.Conversion.Idioma("No se ha podido encontrar la solución constructiva porque no existe en el documento actual.") + "\n";
                        }
                    }
                    else
                    {
                        // Reached when no wall type has exactly this name; the caller gets false
                        // after the message is shown.
                        error += Core.Conversion.Idioma("No se ha podido encontrar la solución constructiva porque no existe en el documento actual.") + "\n";
                    }

                // si no hay error : true
                if (error == "")
                {
                    res = true;
                }
                else
                {
                    // All collected messages are shown together in one error dialog, and res stays
                    // false.
                    Core.Mensajes.MostrarError(error);
                }
            }
            catch (Exception ex)
            {
                Core.Mensajes.MostrarError(ex.Message);
            }

            // respuesta
            return res;
        }

        #endregion

        #region Suelos
        /// <summary>
        /// Floor counterpart of AddWallLayers with the same steps and the same result rules: exact
        /// and case-insensitive name checks, AddStructureLayer, then SetCompoundStructure inside a
        /// transaction. A failure there is rolled back without making the result false.
        /// </summary>
        public static bool AddFloorLayers(Document doc, string tipo, string NombreMaterial, string Name,
            string Funcion, double Grosor, int Capa = -1, int EscaladoNucleo = 0)
        {
            // booleano para devolver resultado
            bool res = false;

            try
            {
                // acumulador de errores
                string error = "";

                    // comprobar si existe solución constructiva
                    if (CheckFloorType(doc, Name))
                    {
                        // seleccionar solución constructiva
                        FloorType ft =
                            GetFloorType(doc, Name);

                        // comprobar si la solución constructiva existe 
                        if (ft != null)
                        {
                            // estructura de capas base a modificar 
                            CompoundStructure structure = ft.GetCompoundStructure();

                            // añadir capa a tipo de elemento
                            if (AddStructureLayer(doc, tipo, NombreMaterial, Funcion, Grosor, Capa, EscaladoNucleo, ref structure, ref error) == true)
                            {
  				// modificar estructura de capas de la solución constructiva dentro de una transacción
				using(Transaction t = new Transaction(doc))
				  {
				    t.Start("AddFloorLayers");
				    try
						{
						    // The floor type is changed only here; if SetCompoundStructure throws,
						    // the catch rolls back and nothing is reported.
						    ft.SetCompoundStructure(structure);
						    t.Commit();

						}
						catch(Exception)
						{
						    //en caso de error revertir la transacción
						    t.RollBack();

						}
				   }
                            }
                            else
                            {
                                error += Core.Conversion.Idioma("Se ha producido un error al modificar la estructura.") + "\n";
                            }
                        }
                        else
                        {
                            error += Core.Conversion.Idioma("No se ha podido encontrar la solución constructiva porque no existe en el documento actual.") + "\n";
                        }
                    }
                    else
                    {
                        error += Core.Conversion.Idioma("No se ha podido encontrar la solución constructiva porque no existe en el documento actual.") + "\n";
                    }

                // si no hay error : true
                if (error == "")
                {
                    res = true;
                }
                else
                {
                    Core.Mensajes.MostrarError(error);
                }
            }
            catch (Exception ex)
            {
                Core.Mensajes.MostrarError(ex.Message);
            }

            // respuesta
            return res;
        }
        #endregion

        #region Cubiertas
        /// <summary>
        /// Roof counterpart of AddWallLayers: the roof type is found by name, the structure is
        /// edited by AddStructureLayer, and it is written back in a transaction named
        /// AddRoofLayers. Errors collected before the write are shown, and a rollback inside the
        /// write is silent.
        /// </summary>
        public static bool AddRoofLayers(Document doc, string tipo, string NombreMaterial, string Name,
            string Funcion, double Grosor, int Capa = -1, int EscaladoNucleo = 0)
        {
            // booleano para devolver resultado
            bool res = false;

            try
            {
                // acumulador de errores
                string error = "";

                    // comprobar si existe solución constructiva
                    if (CheckRoofType(doc, Name))
                    {
                        // seleccionar solución constructiva
                        RoofType wt =
                            GetRoofType(doc, Name);

                        // comprobar si la solución constructiva existe 
                        if (wt != null)
                        {
                            // estructura de capas base a modificar
                            CompoundStructure structure = wt.GetCompoundStructure();

                            // añadir capa a tipo de elemento
                            if (AddStructureLayer(doc, tipo, NombreMaterial, Funcion, Grosor, Capa, EscaladoNucleo, ref structure, ref error) == true)
                            {
				    // modificar estructura de capas de la solución constructiva
				    using(Transaction t = new Transaction(doc))
					{
					    t.Start("AddRoofLayers");
					    try
						{
						    // The local named wt holds a RoofType here; only this call changes the
						    // document in this method.
						    wt.SetCompoundStructure(structure);
						    t.Commit();
						}
					   catch(Exception)
						{
						    //revertir transacción en caso de error
						    t.RollBack();
						}
					}
                            }
                            else
                            {
                                error += Core.Conversion.Idioma("Se ha producido un error al modificar la estructura.") + "\n";
                            }
                        }
                        else
                        {
                            error += Core.Conversion.Idioma("No se ha podido encontrar la solución constructiva porque no existe en el documento actual.") + "\n";
                        }
                    }
                    else
                    {
                        error += Core.Conversion.Idioma("No se ha podido encontrar la solución constructiva porque no existe en el documento actual.") + "\n";
                    }

                // si no hay error : true
                if (error == "")
                {
                    res = true;
                }
                else
                {
                    Core.Mensajes.MostrarError(error);
                }
            }
            catch (Exception ex)
            {
                Core.Mensajes.MostrarError(ex.Message);
            }

            // respuesta
            return res;
        }
        #endregion

        #region Muros
        /// <summary>
        /// Replaces a material in the named wall type through ChangeStructureLayer and writes the
        /// structure back. It then moves manufacturer parameters: QuitarParametros empties the old
        /// manufacturer's values on the face implied by the replaced layer's position, and
        /// PonerParametros writes the new manufacturer's values. Both parameter steps run only when
        /// the layer change produced no error message.
        /// </summary>
        public static bool ChangeWallLayers(Document doc, string NombreMaterialAnterior, string NombreMaterial, string Name, double Grosor, string idTipo, string nombreFabricanteInicial, string nombreFabricanteFinal)
        {
            string txtPosicion = string.Empty;
            

            // booleano para devolver resultado
            bool res = false;
            // "Muro" is the key QuitarParametros and PonerParametros use to pick the wall category
            // and the wall-only face logic; the floor and roof versions pass "Suelo" and
            // "Cubierta".
            string tipoSolucionConstructiva = "Muro";

            try
            {
                // acumulador de errores
                string error = "";

                // comprobar si esxiste solución constructiva
                if (CheckWallType(doc, Name))
                {
                    // seleccionar solución constructiva
                    WallType wt =
                        GetWallType(doc, Name);

                    // comprobar si la solución constructiva existe 
                    if (wt != null)
                    {
                        // estructura de capas base a modificar
                        CompoundStructure cs = wt.GetCompoundStructure();

                        // añadir capa a tipo de elemento
                        txtPosicion = ChangeStructureLayer(doc, NombreMaterialAnterior, NombreMaterial, Grosor, ref cs, ref error);

                        // validar posición.
                        if (string.IsNullOrEmpty(txtPosicion) == false)
                        {
				// modificar estructura de capas de la solución constructiva
				using(Transaction t = new Transaction(doc))
				{
				    // This transaction is closed before QuitarParametros and PonerParametros run,
				    // because each of them starts its own transaction.
				    t.Start("ChangeWallLayers");
				    try
					{
					    wt.SetCompoundStructure(cs);
					    t.Commit();
					}
					catch(Exception)
					    {
						//revertir transacción en caso de error
						t.RollBack();
					    }
				}
                        }
                        else
                        {
                            // An empty position string means ChangeStructureLayer failed; its own
                            // message is already in error, and this adds the general one.
                            error += Core.Conversion.Idioma("Se ha producido un error al modificar la estructura.") + "\n";
                        }
                    }
                    else
                    {
                        error += Core.Conversion.Idioma("No se ha podido encontrar la solución constructiva porque no existe en el documento actual.") + "\n";
                    }
                }
                else
                {
                    error += Core.Conversion.Idioma("No se ha podido encontrar la solución constructiva porque no existe en el documento actual.") + "\n";
                }

                // si no hay error : true
                if (error == "")
                {
                    res = true;
                }
                else
                {
                    Core.Mensajes.MostrarError(error);
                }
            }
            catch (Exception ex)
            {
                Core.Mensajes.MostrarError(ex.Message);
            }

            // respuesta
            //aplicar parámetros
            if (res)
            {
                // txtPosicion is non-empty whenever res is true here, since an empty one already
                // added an error; the check only guards the split.
                if (string.IsNullOrEmpty(txtPosicion) == false)
                {
                    string[] texto = txtPosicion.Split('|');
                    // Example: "2|5" reaches QuitarParametros as layer 2 of 5, and with 2 <= 5/2 =
                    // 2 in integer division the plain parameter names are emptied. A position such
                    // as "4|5" gives 4 > 2, and the suffixed names are emptied instead.
                    QuitarParametros(NombreMaterialAnterior, nombreFabricanteInicial, idTipo, Name, doc, tipoSolucionConstructiva, Convert.ToInt32(texto[0]), Convert.ToInt32(texto[1]));
                }
                // PonerParametros runs even if QuitarParametros found nothing to empty. It reloads
                // the wall layers and searches for the new material by name to choose the faces.
                PonerParametros(NombreMaterial, NombreMaterialAnterior, nombreFabricanteFinal, idTipo, Name, doc, tipoSolucionConstructiva);
            }
            return res;
        }

        // A partir del id del tipo usado para un material, conocer el fabricante y tipo de solución constructiva al que pertenece,
        // y poner los parámetros en el elemento cuya solución constructiva coincida.
        private static bool PonerParametros(string nombreMaterial, string nombreMaterialAnterior, string nombreFabricanteFinal, string idTipo, string name, Document doc, string tipoSolucionConstructiva)
        {
            // Starts false and becomes true only after every query and transaction ran without an
            // exception. Any failure is swallowed by the empty catch, so the caller only sees
            // false.
            bool respuesta = false;
            // Face flags for walls, set by the layer scan inside the loop below and read when rows
            // tagged Exterior or Interior are written.
            bool existeInterior = false;
            bool existeExterior = false;

            try
            {
                List<Element> uvIds = new List<Element>();
                // The key string chooses the category collected. A key other than the three leaves
                // the list empty, and then no element receives a value, although the transactions
                // below still open and commit.
                if (tipoSolucionConstructiva == "Suelo")
                {
                    uvIds = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Floors).WhereElementIsNotElementType().ToList();
                }

                if (tipoSolucionConstructiva == "Muro")
                {
                    uvIds = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Walls).WhereElementIsNotElementType().ToList();
                }

                if (tipoSolucionConstructiva == "Cubierta")
                {
                    uvIds = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Roofs).WhereElementIsNotElementType().ToList();
                }

                foreach (Element uv in uvIds)
                {
                    // This loop finds the first element with the given name, but the id it reads
                    // is not used afterwards; the values below go to the elements of that name.
                    if (uv.Name == name)
                    {
                        string idStandardType =  uv.Id.IntegerValue.ToString();
                        break;
                    }
                }

                //obtenemos el código fabricante
                string strId = string.Empty; 
                // The manufacturer id is looked up by its name. With no match strId stays empty,
                // Guid.Parse below throws, and the catch ends the method with false before
                // anything is written.
                DataTable dt = Core.Conexiones.ConsultaSql("SELECT Id from Manufacturer where Name = '" + EscaparSql(nombreFabricanteFinal) + "'");
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        strId = dt.Rows[0].ItemArray[0].ToString();
                    }


                //obtenemos los parámetros de los fabricantes que corresponden
                string queryParametersInteriorExterior = "SELECT Name FROM Parameter_Manufacturer WHERE IdManufacturer = '" + EscaparSql(strId) + "' UNION SELECT pmmi.Name FROM Parameter_Manufacturer_MuroInterior pmmi INNER JOIN Parameter_Manufacturer ON pmmi.guidParameterFile_Parameter = Parameter_Manufacturer.guidParameterFile WHERE IdManufacturer = '" + EscaparSql(strId) + "'";
                // Collects each parameter name once, in query order. The UNION also brings in the
                // interior-wall parameter names linked through guidParameterFile.
                List<string> parametersDistintos = new List<string>();
                dt = Core.Conexiones.ConsultaSql(queryParametersInteriorExterior);

                if (dt != null && dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        if (!parametersDistintos.Contains(dt.Rows[i].ItemArray[0].ToString()))
                        {
                            parametersDistintos.Add(dt.Rows[i].ItemArray[0].ToString());
                        }
                    }

                }

                //obtenemos los parámetros con su valor correspondiente que se aplicará en la solución constructiva
                Dictionary<string, string> parametrosValoresExternos = new Dictionary<string, string>();
                // The language comes from the manufacturer id. Each value is taken from
                // Translations_Content for that language when a row exists, and from
                // Parameter_Tipos.Valor otherwise.
                Guid idioma = Core.Model.Repositories.cLanguage.getIdioma(Guid.Parse(strId));
                // Each row is name, value and a literal face tag: rows from Parameter_Manufacturer
                // are tagged Exterior, and rows from the interior-wall table are tagged Interior.
                // Only values for idTipo, the tipo of the new material, are returned.
                string query = "SELECT Name, ISNULL(Translations_Content.Value, Parameter_Tipos.Valor) AS Valor, 'Exterior' AS Cara FROM Parameter_Manufacturer INNER JOIN ParameterType ON Parameter_Manufacturer.IdParameterType = ParameterType.Id INNER JOIN Parameter_Tipos ON Parameter_Manufacturer.Id = Parameter_Tipos.IdParameter_Manufacturer LEFT JOIN Translations_Content ON Translations_Content.Origin_Table = 'Parameter_Tipos' AND Translations_Content.Origin_Field = 'Valor' AND Translations_Content.Origin_Id = Parameter_Tipos.Id AND Translations_Content.Id_Language = '" + idioma + "' WHERE IdManufacturer = '" + EscaparSql(strId) + "' AND IdTipo = '" + EscaparSql(idTipo) + "' UNION SELECT pmmi.Name, ISNULL(Translations_Content.Value, Parameter_Tipos.Valor) AS Valor, 'Interior' AS Cara FROM Parameter_Manufacturer_MuroInterior pmmi INNER JOIN Parameter_Manufacturer ON pmmi.guidParameterFile_Parameter = Parameter_Manufacturer.guidParameterFile INNER JOIN ParameterType ON Parameter_Manufacturer.IdParameterType = ParameterType.Id INNER JOIN Parameter_Tipos ON Parameter_Manufacturer.Id = Parameter_Tipos.IdParameter_Manufacturer LEFT JOIN Translations_Content ON Translations_Content.Origin_Table = 'Parameter_Tipos' AND Translations_Content.Origin_Field = 'Valor' AND Translations_Content.Origin_Id = Parameter_Tipos.Id AND Translations_Content.Id_Language = '" + idioma + "' WHERE IdManufacturer = '" + EscaparSql(strId) + "' AND IdTipo = '" + EscaparSql(idTipo) + "'";

                dt = Core.Conexiones.ConsultaSql(query);
                if (dt != null && dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // The key is the parameter name and the value is "value|face"; for example
                        // a row (P, 12, Exterior) becomes P -> "12|Exterior". Add throws on a name
                        // seen twice, which sends the method to its catch and returns false with
                        // nothing written.
                        parametrosValoresExternos.Add(dt.Rows[i].ItemArray[0].ToString(), dt.Rows[i].ItemArray[1].ToString() + "|" + dt.Rows[i].ItemArray[2].ToString());
                    }
                }


                // Nothing is written unless at least one parameter name exists for the
                // manufacturer.
                if (parametersDistintos.Count > 0)
                {
                    dt = Core.Conexiones.ConsultaSql("SELECT PrefijoParametro, SufijoParametroInterior from Manufacturer where Id = '" + EscaparSql(strId) + "'");
                    string txtPrefijo = string.Empty;
                    string txtSuffijoInterior = string.Empty;
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        txtPrefijo = dt.Rows[0].ItemArray[0].ToString();
                        txtSuffijoInterior = dt.Rows[0].ItemArray[1].ToString();
                    }

                    foreach (string nombreParametro in parametersDistintos)
                    {
                        if (tipoSolucionConstructiva == "Muro")
                        {
                            IList<DatosCapasEstructura> layers = null;
                            // For walls, the layer rows are rebuilt for every parameter name,
                            // including the core-boundary rows that LoadWallLayers inserts. Rows
                            // whose material text equals the new material are collected by
                            // position. LoadWallLayers opens its own transaction, which is why
                            // this runs before the using block below.
                            LoadWallLayers(doc, name, out layers, null);
                            List<int> sustituidoEn = new List<int>();
                            for (int i = 0; i < layers.Count; i++)
                            {
                                if (layers[i].Material != null)
                                {
                                    if (layers[i].Material.ToString() == nombreMaterial)
                                    {
                                        sustituidoEn.Add(i);
                                    }
                                }
                            }
                            // Two layers with the new material mark both faces, one layer
                            // marks the face by its half. Example: with 6 rows, index 2 is below
                            // 6/2 = 3 and counts as exterior. The flags are never reset, so a face
                            // flagged once stays flagged for the following names.
                            if (sustituidoEn.Count == 2)
                            {
                                existeInterior = true;
                                existeExterior = true;
                            }
                            if (sustituidoEn.Count == 1)
                            {
                                if (sustituidoEn[0] < layers.Count / 2)
                                {
                                    existeExterior = true;
                                }
                                else
                                {
                                    existeInterior = true;
                                }
                            }
                        }
                        // One transaction per parameter name, started after the wall scan, so the
                        // LoadWallLayers transaction is already closed by then.
                        using (Transaction t = new Transaction(doc))
                        {
                            t.Start("Create parameters");
                            if (uvIds.Count > 0)
                            {
                                foreach (Element uv in uvIds.Where(x => x.Name == name))
                                {
                                    //Aplicamos los valores de los parámetros definidos para la capa q se sustituyoó en los tipos de Muros existentes en BBDD
                                    if (tipoSolucionConstructiva == "Muro")
                                    {
                                        // Names that are in the name list but have no value for
                                        // this idTipo are skipped.
                                        if (parametrosValoresExternos.ContainsKey(nombreParametro))
                                        {
                                            string txtValorColumna = string.Empty;
                                            parametrosValoresExternos.TryGetValue(nombreParametro, out txtValorColumna);
                                            // Splitting on | gives the value at index 0 and the
                                            // face tag at index 1.
                                            string[] texto = txtValorColumna.Split('|');

                                            Element TryParam = doc.GetElement(uv.Id); 
                                            // The value is written to the wall's type, so it
                                            // reaches every wall of that type. Exterior rows also
                                            // need the exterior flag from the layer scan. The
                                            // category id is the one the code pairs with the Wall
                                            // cast.
                                            if ((texto[1].ToString() == "Exterior") & existeExterior && TryParam.Category.Id.IntegerValue == -2000011) //Exterior
                                            {
                                                // cargamos el parámetro compartido
                                                Parameter p = (((Wall)TryParam).WallType).LookupParameter(nombreParametro);
                                                if (p != null)
                                                {
                                                    // y establecemos su valor
                                                    IxviRio.UpdateBIM.Core.ParametroCompartido.EstablecerValorParametro(p, TryParam, texto[0].ToString());
                                                }
                                            }
                                            // Interior rows need the interior flag. With two
                                            // matching layers both flags are set, but the
                                            // dictionary holds one row per name, so each name
                                            // still gets a single value.
                                            if ((texto[1].ToString() == "Interior") & existeInterior && TryParam.Category.Id.IntegerValue == -2000011) //Interior
                                            {

                                                // cargamos el parámetro compartido
                                                Parameter p = (((Wall)TryParam).WallType).LookupParameter(nombreParametro);
                                                if (p != null)
                                                {
                                                    // y establecemos su valor
                                                    IxviRio.UpdateBIM.Core.ParametroCompartido.EstablecerValorParametro(p, TryParam, texto[0].ToString());
                                                }
                                            }
                                        }
                                    }

                                    //Aplicamos los valores de los parámetors definidos para la capa q se sustituyo en los tipos de Suelos existentes en BBDD
                                    if (tipoSolucionConstructiva == "Suelo" )
                                    {
                                        // Floors and roofs ignore the face tag: the single value
                                        // stored for this name is written whatever its tag says.
                                        if (parametrosValoresExternos.ContainsKey(nombreParametro))
                                        {
                                            string txtValorColumna = string.Empty;
                                            parametrosValoresExternos.TryGetValue(nombreParametro, out txtValorColumna);
                                            string[] texto = txtValorColumna.Split('|');

                                            Element TryParam = doc.GetElement(uv.Id); 
                                            // The category id here is the one the code pairs with
                                            // the Floor cast; an element of another category is
                                            // skipped.
                                            if(TryParam.Category.Id.IntegerValue == -2000032)
                                            {
                                                Parameter p = (((Floor)TryParam).FloorType).LookupParameter(nombreParametro);
                                                if (p != null)
                                                {
                                                    // y establecemos su valor
                                                    IxviRio.UpdateBIM.Core.ParametroCompartido.EstablecerValorParametro(p, TryParam, texto[0].ToString());
                                                }

                                            }
                                        }
                                    }

                                    //Aplicamos los valores de los parámetros definidos para la capa q se sustituyó en los tipos de Cubiertas existentes en BBDD
                                    if (tipoSolucionConstructiva == "Cubierta" )
                                    {
                                        if (parametrosValoresExternos.ContainsKey(nombreParametro))
                                        {
                                            string txtValorColumna = string.Empty;
                                            parametrosValoresExternos.TryGetValue(nombreParametro, out txtValorColumna);
                                            string[] texto = txtValorColumna.Split('|');


                                            Element TryParam = doc.GetElement(uv.Id);
                                            if (TryParam.Category.Id.IntegerValue == -2000035)
                                            {
                                                    Parameter p = (((RoofBase)TryParam).RoofType).LookupParameter(nombreParametro);//   Acedemos a parámtreos compartidos 
                                                    if (p != null)
                                                    {
                                                        // y establecemos su valor
                                                        IxviRio.UpdateBIM.Core.ParametroCompartido.EstablecerValorParametro(p, TryParam, texto[0].ToString());
                                                    }
                                            }
                                        }
                                    }

                                }
                            }

                            // Committed even when nothing matched, which leaves the document as it
                            // was.
                            t.Commit();
                        }
                    }
                }
                respuesta = true;
            }
            catch (Exception)
            {

            }
            return respuesta;
        }
        #endregion

        #region Suelos
        /// <summary>
        /// Floor version of ChangeWallLayers. The position string from ChangeStructureLayer is only
        /// tested for emptiness, and QuitarParametros gets 0 and 0 because floors have no face
        /// choice there.
        /// </summary>
        public static bool ChangeFloorLayers(Document doc, string NombreMaterialAnterior, string NombreMaterial, string Name, double Grosor, string idTipo, string nombreFabricanteInicial, string nombreFabricanteFinal)
        {
            // booleano para devolver resultado
            bool res = false;
            string tipoSolucionConstructiva = "Suelo";

            try
            {
                // acumulador de errores
                string error = "";

                // comprobar si esxiste solución constructiva
                if (CheckFloorType(doc, Name))
                {
                    // seleccionar solución constructiva
                    FloorType ft =
                        GetFloorType(doc, Name);

                    // comprobar si la solución constructiva existe 
                    if (ft != null)
                    {
                        // estructura de capas base a modificar
                        CompoundStructure cs = ft.GetCompoundStructure();

                        // añadir capa a tipo de elemento
                        if (!string.IsNullOrEmpty(ChangeStructureLayer(doc, NombreMaterialAnterior, NombreMaterial, Grosor, ref cs, ref error)))
                        {
			    // modificar estructura de capas de la solución constructiva
			     using(Transaction t = new Transaction(doc))
				{
				    t.Start("ChangeFloorLayers");
				    try
					{
					    ft.SetCompoundStructure(cs);
					    t.Commit();
					}
					catch(Exception)
					{
					    //revertir en caso de error
					    t.RollBack();
					}
				}

                        }
                        else
                        {
                            error += Core.Conversion.Idioma("Se ha producido un error al modificar la estructura.") + "\n";
                        }
                    }
                    else
                    {
                        error += Core.Conversion.Idioma("No se ha podido encontrar la solución constructiva porque no existe en el documento actual.") + "\n";
                    }
                }
                else
                {
                    error += Core.Conversion.Idioma("No se ha podido encontrar la solución constructiva porque no existe en el documento actual.") + "\n";
                }

                // si no hay error : true
                if (error == "")
                {
                    res = true;
                }
                else
                {
                    Core.Mensajes.MostrarError(error);
                }
            }
            catch (Exception ex)
            {
                Core.Mensajes.MostrarError(ex.Message);
            }
            if (res)
            {
                // Emptying runs before writing, so a parameter name shared by both manufacturers
                // ends with the new value rather than empty.
                QuitarParametros(NombreMaterialAnterior, nombreFabricanteInicial, idTipo, Name, doc, tipoSolucionConstructiva, 0, 0);
                PonerParametros(NombreMaterial, NombreMaterialAnterior, nombreFabricanteFinal, idTipo, Name, doc, tipoSolucionConstructiva);
            }
            // respuesta
            return res;
        }

        // A partir del id del tipo usado para un material, conocer el fabricante y tipo de solución constructiva al que pertenece,
        // y quitar los parámetros en el elemento cuya solución constructiva coincida.
        private static bool QuitarParametros(string nombreMaterialAnterior, string nombreFabricanteInicial, string idTipo, string nombreSolucionConstructiva, Document doc, string tipoSolucionConstructiva, int numeroKapa, int numeroKapasTotales)
        {
            bool respuesta = false;
            try
            {

                // Collects instances of the category chosen by the key. An unknown key leaves the
                // list empty, and the id lookup below then finds no element.
                List<Element> uvIds = new List<Element>();
                if (tipoSolucionConstructiva == "Suelo")
                {
                    uvIds = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Floors).WhereElementIsNotElementType().ToList();
                }

                if (tipoSolucionConstructiva == "Muro")
                {
                    uvIds = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Walls).WhereElementIsNotElementType().ToList();
                }

                if (tipoSolucionConstructiva == "Cubierta")
                {
                    uvIds = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Roofs).WhereElementIsNotElementType().ToList();
                }
                // idStandardType will hold, as text, the id of the first instance whose Name
                // equals the type name, found by the loop below. All parameters are then emptied
                // through that one element's type.
                string idStandardType = string.Empty;
                string txtSufijoInterior = string.Empty;

                foreach (Element uv in uvIds)   // De estos tipos de elementos, buscamos el nombre pasado
                {
                    if (uv.Name == nombreSolucionConstructiva)   
                    {
                        idStandardType = uv.Id.IntegerValue.ToString();  // Id del tipo pasado
                        break;
                    }
                }

                //obtenemos el código fabricante
                string strId = string.Empty;
                // Unlike PonerParametros, a missing manufacturer is tolerated: strId stays empty,
                // nothing is emptied, and the method still returns true.
                DataTable dt = Core.Conexiones.ConsultaSql("SELECT Id from Manufacturer where Name = '" + EscaparSql(nombreFabricanteInicial) + "'");
                if (dt != null && dt.Rows.Count > 0)  // Obtener id fabricante
                {
                    strId = dt.Rows[0].ItemArray[0].ToString();
                }

                if (!string.IsNullOrEmpty(strId))
                {
                    //obtenemos el sufijo interior
                    dt = Core.Conexiones.ConsultaSql("SELECT SufijoParametroInterior from Manufacturer where Id = '" + EscaparSql(strId) + "'");
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        txtSufijoInterior = dt.Rows[0].ItemArray[0].ToString();
                    }

                    //obtenemos los parámetros de los fabricantes que corresponden
                    dt = Core.Conexiones.ConsultaSql("SELECT distinct Parameter_Manufacturer.Name, ParameterType.Type FROM Parameter_Manufacturer INNER JOIN Parameter_Tipos ON Parameter_Manufacturer.Id = Parameter_Tipos.IdParameter_Manufacturer INNER JOIN ParameterType ON Parameter_Manufacturer.IdParameterType = ParameterType.Id WHERE Parameter_Manufacturer.IdManufacturer = '" + EscaparSql(strId) + "'");
                    // Names come from Parameter_Manufacturer rows joined to Parameter_Tipos, so a
                    // name without type values is not emptied. Interior-wall names are reached
                    // only by appending the suffix.
                    if (dt != null && dt.Rows.Count > 0)  // Buscamos parámetros del Manufacturer
                    {
                        // One transaction covers every name. An exception inside, such as an empty
                        // idStandardType failing Convert.ToInt32, leaves the using block without
                        // Commit and ends in the outer catch with false.
                        using (Transaction t = new Transaction(doc))
                        {
                            t.Start("Update parameters");

                            for (int i = 0; i < dt.Rows.Count; i++)
                            {
                                string nombreParametro = dt.Rows[i].ItemArray[0].ToString();

                                //Eliminamos los valores de los parámetros los muros, suelos y cubiertas
                                ElementId idBuscar = new ElementId(Convert.ToInt32(idStandardType));
                                // The same element is fetched again for every name. All values are
                                // emptied on its type, so every instance of that type loses them.
                                Element m = doc.GetElement(idBuscar);


                                //eliminar parámetros en los suelos con nombre idStandardType
                                if (m != null && m.Category.Id.IntegerValue == -2000032) // el Id de Category para Floors es -2000032
                                {
                                    FloorType ft = (m as Floor).FloorType;
                                    Parameter p = ft.LookupParameter(nombreParametro);
                                    if (p != null)
                                    {
                                        // The plain name is given an empty value first, and the
                                        // suffixed variant follows when the manufacturer defines a
                                        // suffix.
                                        IxviRio.UpdateBIM.Core.ParametroCompartido.EstablecerValorParametro(p, m, "");
                                        if (!string.IsNullOrEmpty(txtSufijoInterior))
                                        {
                                            // The suffix is appended to the loop variable itself.
                                            // Each row reads the name afresh at the top of the
                                            // loop, so the suffix does not carry over to the next
                                            // row.
                                            nombreParametro += txtSufijoInterior;
                                            Parameter ps = ft.LookupParameter(nombreParametro);
                                            if (ps != null)
                                            {
                                                IxviRio.UpdateBIM.Core.ParametroCompartido.EstablecerValorParametro(ps, m, "");
                                            }
                                        }

                                    }
                                }

                                //eliminar parámetros en las cubiertas con nombre idStandardType
                                if (m != null && m.Category.Id.IntegerValue == -2000035) // el Id de Category para RoofBase es -2000035
                                {
                                    RoofType rt = (m as RoofBase).RoofType;

                                    Parameter p = rt.LookupParameter(nombreParametro);
                                    if (p != null)
                                    {
                                        IxviRio.UpdateBIM.Core.ParametroCompartido.EstablecerValorParametro(p, m, "");
                                        if (!string.IsNullOrEmpty(txtSufijoInterior))
                                        {
                                            nombreParametro += txtSufijoInterior;
                                            Parameter ps = rt.LookupParameter(nombreParametro);
                                            if (ps != null)
                                            {
                                                IxviRio.UpdateBIM.Core.ParametroCompartido.EstablecerValorParametro(ps, m, "");
                                            }
                                        }

                                    }
                                }
                                // For walls, the face is chosen from the replaced layer's 1-based
                                // position against half the total, using integer division.
                                // Example: 2 of 5 gives 2 <= 2 and empties the plain name; 3 of 5
                                // gives 3 > 2 and empties the name plus suffix. The floor and roof
                                // callers pass 0 and 0 but collect only floors or roofs, so they
                                // never reach this branch.
                                if (m != null && m.Category.Id.IntegerValue == -2000011)
                                {
                                    bool exterior = false;
                                    bool interior = false;
                                    // A key other than "Muro" leaves both flags false, so no wall
                                    // value is emptied.
                                    if (tipoSolucionConstructiva == "Muro")
                                    {
                                        if (numeroKapa <= (numeroKapasTotales / 2))
                                        {
                                            interior = true;
                                        }
                                        else
                                        {
                                            exterior = true;
                                        }


                                    }

                                    //eliminar parámetros en los muros con nombre idStandardType
                                    WallType wt = (m as Wall).WallType;
                                    if (interior)
                                    {
                                        Parameter p = wt.LookupParameter(nombreParametro);
                                        if (p != null)
                                        {
                                            IxviRio.UpdateBIM.Core.ParametroCompartido.EstablecerValorParametro(p, m, "");
                                        }
                                    }
                                    // The suffixed name is tried only when the manufacturer
                                    // defines a suffix; with no suffix, a wall replacement in the
                                    // second half empties nothing.
                                    if (exterior)
                                    {
                                        if (!string.IsNullOrEmpty(txtSufijoInterior))
                                        {
                                            nombreParametro += txtSufijoInterior;
                                            Parameter ps = wt.LookupParameter(nombreParametro);
                                            if (ps != null)
                                            {
                                                IxviRio.UpdateBIM.Core.ParametroCompartido.EstablecerValorParametro(ps, m, "");
                                            }
                                        }
                                    }
                                }
                            }

                            t.Commit();
                        }
                    }
                }
                // Also reached when no manufacturer or no parameter names were found, so true does
                // not mean that anything was emptied.
                respuesta = true;
            }
            catch (Exception)
            {

            }
            return respuesta;
        }
        #endregion

        #region Parámetros
        /// <summary>
        /// Empties the manufacturer's parameters on the type of one element. The manufacturer id is
        /// the first of exactly three underscore-separated parts of materialASustituir; text with
        /// any other number of parts does nothing. For walls tipoPosicion picks the face: 0 empties
        /// the plain names and any other value the suffixed names. Floors and roofs get both
        /// emptied.
        /// </summary>
        internal static void BuscarFabricanteAPartirAplVersion(string materialASustituir, ElementId entidad, UIDocument docui, int tipoPosicion)
        {
            string txtId = string.Empty;
            string txtSufficix = string.Empty;
            string txtNombreParametro = string.Empty;
            string[] valores = materialASustituir.Split('_');
            if (valores.Count() == 3)
            {
                txtId = valores[0].ToString();
            }

            if (!string.IsNullOrEmpty(txtId))
            {
                // The suffix read once here is appended per row for the suffixed lookups below.
                DataTable dt = Core.Conexiones.ConsultaSql("SELECT SufijoParametroInterior from Manufacturer where Id = '" + EscaparSql(txtId) + "'");
                if (dt != null && dt.Rows.Count > 0)
                {
                    txtSufficix = dt.Rows[0].ItemArray[0].ToString();
                }

                dt = Core.Conexiones.ConsultaSql("SELECT Name from Parameter_Manufacturer where IdManufacturer = '" + EscaparSql(txtId) + "'");
                if (dt != null && dt.Rows.Count > 0)
                {
                    // All names are handled in one transaction with no catch in this method, so an
                    // exception leaves the using block without Commit and reaches the caller.
                    using (Transaction t = new Transaction(docui.Document))
                    {
                        t.Start("Update parameters");
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            txtNombreParametro = dt.Rows[i].ItemArray[0].ToString();
                            // The element is looked up inside the loop, once per name.
                            Element uv = docui.Document.GetElement(entidad);
                            if (uv != null && uv.Category.Id.IntegerValue == -2000032) // el Id de Category para Floors es -2000032
                            {

                                FloorType ft = (uv as Floor).FloorType;
                                Parameter p = ft.LookupParameter(txtNombreParametro);
                                if (p != null)
                                {
                                    IxviRio.UpdateBIM.Core.ParametroCompartido.EstablecerValorParametro(p, uv, "");
                                    if (!string.IsNullOrEmpty(txtSufficix))
                                    {
                                        // The appended suffix stays on txtNombreParametro only
                                        // until the next row reassigns it.
                                        txtNombreParametro += txtSufficix;
                                        Parameter ps = ft.LookupParameter(txtNombreParametro);
                                        if (ps != null)
                                        {
                                            IxviRio.UpdateBIM.Core.ParametroCompartido.EstablecerValorParametro(ps, uv, "");
                                        }
                                    }

                                }

                            }

                            if (uv != null && uv.Category.Id.IntegerValue == -2000035) // el Id de Category para RoofBase es -2000035
                            {

                                RoofType rt = (uv as RoofBase).RoofType;

                                Parameter p = rt.LookupParameter(txtNombreParametro);
                                if (p != null)
                                {
                                    IxviRio.UpdateBIM.Core.ParametroCompartido.EstablecerValorParametro(p, uv, "");
                                    if (!string.IsNullOrEmpty(txtSufficix))
                                    {
                                        txtNombreParametro += txtSufficix;
                                        Parameter ps = rt.LookupParameter(txtNombreParametro);
                                        if (ps != null)
                                        {
                                            IxviRio.UpdateBIM.Core.ParametroCompartido.EstablecerValorParametro(ps, uv, "");
                                        }
                                    }

                                }

                            }

                            if (uv != null && uv.Category.Id.IntegerValue == -2000011) // el Id de Category para Wall es -2000011
                            {
                                WallType wt = (uv as Wall).WallType;
                                Parameter p = wt.LookupParameter(txtNombreParametro);
                                // tipoPosicion 0 only empties the plain name; the suffixed branch
                                // needs a non-zero value and a suffix, so each call handles one
                                // face of the wall type.
                                if (p != null && tipoPosicion == 0)
                                {
                                    IxviRio.UpdateBIM.Core.ParametroCompartido.EstablecerValorParametro(p, uv, "");
                                }
                                if (!string.IsNullOrEmpty(txtSufficix) && tipoPosicion != 0)
                                {
                                    txtNombreParametro += txtSufficix;
                                    Parameter ps = wt.LookupParameter(txtNombreParametro);
                                    if (ps != null)
                                    {
                                        IxviRio.UpdateBIM.Core.ParametroCompartido.EstablecerValorParametro(ps, uv, "");
                                    }
                                }
                            }
                        }
                        t.Commit();
                    }
                }
            }
        }

        internal static void PonerParametrosMateriales(Guid idTipo, ElementId elemento, UIDocument activeUIDocument)
        {
            string txtId = string.Empty;
            DataTable dt = Core.Conexiones.ConsultaSql("SELECT Tipos.Id from tipos inner JOIN FamilyItem_Tipos fit ON Tipos.Id = fit.IdTipos WHERE id IN(SELECT IdTipos FROM FamilyItem_Tipos WHERE IdFamilyItem = '" + idTipo + "')");
            if (dt != null && dt.Rows.Count > 0)
            {
                txtId = dt.Rows[0].ItemArray[0].ToString();
            }
        }

        #endregion
        #region SuelosCabiertasMuros
        /// <summary>
        /// Roof version of ChangeWallLayers. Like the floor version it passes 0 and 0 as the layer
        /// position, and both parameter steps run only when res is true.
        /// </summary>
        public static bool ChangeRoofLayers(Document doc, string NombreMaterialAnterior, string NombreMaterial, string Name, double Grosor, string idTipo, string nombreFabricanteInicial, string nombreFabricanteFinal)
        {
            // booleano para devolver resultado
            bool res = false;
            string tipoSolucionConstructiva = "Cubierta";

            try
            {
                // acumulador de errores
                string error = "";

                // comprobar si esxiste solución constructiva
                if (CheckRoofType(doc, Name))
                {
                    // seleccionar solución constructiva
                    RoofType ft =
                        GetRoofType(doc, Name);

                    // comprobar si la solución constructiva existe 
                    if (ft != null)
                    {
                        // estructura de capas base a modificar
                        CompoundStructure cs = ft.GetCompoundStructure();

                        // añadir capa a tipo de elemento
                        if (!string.IsNullOrEmpty(ChangeStructureLayer(doc, NombreMaterialAnterior, NombreMaterial, Grosor, ref cs, ref error)))
                        {
			    using(Transaction t = new Transaction(doc))
				{
				    t.Start("ChangeRoofLayers");
				    try
					{
					    ft.SetCompoundStructure(cs);
					    t.Commit();
					}
				   catch(Exception)
					{
					    //revertir transacción en caso de error
					    t.RollBack();
					}
				}
                           
                        }
                        else
                        {
                            error += Core.Conversion.Idioma("Se ha producido un error al modificar la estructura.") + "\n";
                        }
                    }
                    else
                    {
                        error += Core.Conversion.Idioma("No se ha podido encontrar la solución constructiva porque no existe en el documento actual.") + "\n";
                    }
                }
                else
                {
                    error += Core.Conversion.Idioma("No se ha podido encontrar la solución constructiva porque no existe en el documento actual.") + "\n";
                }

                // si no hay error : true
                if (error == "")
                {
                    res = true;
                }
                else
                {
                    Core.Mensajes.MostrarError(error);
                }
            }
            catch (Exception ex)
            {
                Core.Mensajes.MostrarError(ex.Message);
            }

            if (res)
            {
                QuitarParametros(NombreMaterialAnterior, nombreFabricanteInicial, idTipo, Name, doc, tipoSolucionConstructiva, 0, 0);
                PonerParametros(NombreMaterial, NombreMaterialAnterior, nombreFabricanteFinal, idTipo, Name, doc, tipoSolucionConstructiva);
            }
            // respuesta
            return res;
        }

        #endregion

        #region Comprobaciones
        // comprobaciones de capacidades de la solución constructiva
        public static bool ValidWallLayers(Document doc, string tipo, string NombreMaterial, string Name,
                string Funcion, double Grosor, int Capa = -1, int EscaladoNucleo = 0)
        {
            // booleano para devolver resultado
            bool res = false;

            // Runs AddStructureLayer on the wall type's structure with no SetCompoundStructure
            // call and no transaction, so only the IsValid result comes back. Error text and
            // exceptions are dropped, and a missing type gives false.
            try
            {
                // acumulador de errores
                string error = "";
                if (CheckWallType(doc, Name))
                {
                    // seleccionar solución constructiva
                    WallType wt =
                        GetWallType(doc, Name);

                    // comprobar si la solución constructiva existe 
                    if (wt != null)
                    {
                        // estructura de capas base a modificar
                        CompoundStructure structure = wt.GetCompoundStructure();

                        // añadir capa a tipo de elemento
                        res = AddStructureLayer(doc, tipo, NombreMaterial, Funcion, Grosor, Capa, EscaladoNucleo, ref structure, ref error);
                    }
                }
            }
            catch
            {
            }

            // respuesta
            return res;
        }

        /// <summary>
        /// Floor test counterpart of ValidWallLayers: the same edit is built and validated but
        /// never set on the type.
        /// </summary>
        public static bool ValidFloorLayers(Document doc, string tipo, string NombreMaterial, string Name,
            string Funcion, double Grosor, int Capa = -1, int EscaladoNucleo = 0)
        {
            // booleano para devolver resultado
            bool res = false;

            try
            {
                // acumulador de errores
                string error = "";
                if (Funciones.CheckFloorType(doc, Name))
                {
                    // seleccionar solución constructiva
                    FloorType wt =
                        Funciones.GetFloorType(doc, Name);

                    // comprobar si la solución constructiva existe 
                    if (wt != null)
                    {
                        // estructura de capas base a modificar
                        CompoundStructure structure = wt.GetCompoundStructure();

                        // añadir capa a tipo de elemento
                        res = AddStructureLayer(doc, tipo, NombreMaterial, Funcion, Grosor, Capa, EscaladoNucleo, ref structure, ref error);
                    }
                }
            }
            catch
            {
            }

            // respuesta
            return res;
        }

        /// <summary>
        /// Roof test counterpart: the edited roof structure only feeds the returned IsValid result.
        /// </summary>
        public static bool ValidRoofLayers(Document doc, string tipo, string NombreMaterial, string Name,
                    string Funcion, double Grosor, int Capa = -1, int EscaladoNucleo = 0)
        {
            // booleano para devolver resultado
            bool res = false;

            try
            {
                // acumulador de errores
                string error = "";

                if (Funciones.CheckRoofType(doc, Name))
                {
                    // seleccionar solución constructiva
                    RoofType wt =
                        Funciones.GetRoofType(doc, Name);

                    // comprobar si la solución constructiva existe 
                    if (wt != null)
                    {
                        // estructura de capas base a modificar
                        CompoundStructure structure = wt.GetCompoundStructure();

                        // añadir capa a tipo de elemento
                        res = AddStructureLayer(doc, tipo, NombreMaterial, Funcion, Grosor, Capa, EscaladoNucleo, ref structure, ref error);
                    }
                }
            }
            catch
            {
            }

            // respuesta
            return res;
        }
        #endregion

        #region Check tipo solución constructiva 
        /// <summary>
        /// validar si un tipo de muro existe
        /// </summary>
        /// <param name="doc">documento</param>
        /// <param name="WallTypeName">nombre del tipo de muro</param>
        /// <returns></returns>
        public static bool CheckWallType(Document doc, string WallTypeName)
        {
            // booleano para devolver resultado
            bool res = false;

            // Compares names exactly, case included, while GetWallType ignores case. Callers that
            // run this check first therefore go on only when the exact name exists. Any exception
            // gives false.
            try
            {
                // comprobar si existe tipo de muro con nombre recibido
                foreach (WallType a in GetAllWallsTypes(doc))
                {
                    // comprobar si el nombre coincide
                    if (a.Name == WallTypeName)
                    {
                        res = true;
                        break;
                    }
                }
            }
            catch
            {
            }

            // respuesta
            return res;
        }

        /// <summary>
        /// validar si un tipo de suelo existe
        /// </summary>
        /// <param name="doc">documento</param>
        /// <param name="FloorTypeName">nombre del tipo de suelo</param>
        /// <returns></returns>
        public static bool CheckFloorType(Document doc, string FloorTypeName)
        {
            // booleano para devolver resultado
            bool res = false;

            // Exact, case-sensitive match over every floor type; false on no match or on any
            // exception.
            try
            {
                // comprobar si existe tipo de suelo con nombre recibido
                foreach (FloorType a in GetAllFloorsTypes(doc))
                {
                    // comprobar si el nombre coincide
                    if (a.Name == FloorTypeName)
                    {
                        res = true;
                        break;
                    }
                }
            }
            catch
            {
            }

            // respuesta
            return res;
        }

        /// <summary>
        /// validar si un tipo de cubierta existe
        /// </summary>
        /// <param name="doc">documento</param>
        /// <param name="RoofTypeName">nombre del tipo de cubierta</param>
        /// <returns></returns>
        public static bool CheckRoofType(Document doc, string RoofTypeName)
        {
            // booleano para devolver resultado
            bool res = false;

            // Exact, case-sensitive match over every roof type; false on no match or on any
            // exception.
            try
            {
                // comprobar si existe tipo de cubierta con nombre recibido
                foreach (RoofType a in GetAllRoofsTypes(doc))
                {
                    // comprobar si el nombre coincide
                    if (a.Name == RoofTypeName)
                    {
                        res = true;
                        break;
                    }
                }
            }
            catch
            {
            }

            // respuesta
            return res;
        }
        #endregion

        #region Get tipo solución constructiva
        /// <summary>
        /// seleccionar todos los tipos de muros disponibles en el documento
        /// </summary>
        /// <param name="doc">documento</param>
        /// <returns>lista de objetos de tipo WallType</returns>
        private static List<WallType> GetAllWallsTypes(Document doc)
        {
            // Returns an empty list rather than null if the collector throws, so callers can
            // iterate it without a null check.
            List<WallType> Lista = new List<WallType>();
            try
            {
                // OfClass(typeof(WallType)) returns only wall types, so every item casts to
                // WallType.
                foreach (WallType f in new FilteredElementCollector(doc).OfClass(typeof(WallType)).ToList<Element>())
                {
                    Lista.Add(f);
                }
            }
            catch
            {
            }
            return Lista;
        }

        /// <summary>
        /// seleccionar todos los tipos de suelo disponibles en el documento
        /// </summary>
        /// <param name="doc">documento</param>
        /// <returns>lista de objetos de tipo FloorType</returns>
        private static List<FloorType> GetAllFloorsTypes(Document doc)
        {
            List<FloorType> Lista = new List<FloorType>();
            try
            {
                foreach (FloorType f in new FilteredElementCollector(doc).OfClass(typeof(FloorType)).ToList<Element>())
                {
                    Lista.Add(f);
                }
            }
            catch
            {
            }
            return Lista;
        }

        /// <summary>
        /// seleccionar todos los tipos de cubierta disponibles en el documento
        /// </summary>
        /// <param name="doc">documento</param>
        /// <returns>lista de objetos de tipo RoofType</returns>
        private static List<RoofType> GetAllRoofsTypes(Document doc)
        {
            List<RoofType> Lista = new List<RoofType>();
            try
            {
                foreach (RoofType f in new FilteredElementCollector(doc).OfClass(typeof(RoofType)).ToList<Element>())
                {
                    Lista.Add(f);
                }
            }
            catch
            {
            }
            return Lista;
        }

        /// <summary>
        /// seleccionar un tipo de muro por su nombre
        /// </summary>
        /// <param name="doc">documento</param>
        /// <param name="Name">nombre del tipo de muro</param>
        /// <returns>objeto de tipo WallType</returns>
        internal static WallType GetWallType(Document doc, string Name)
        {
            // Linear search that returns the first type whose name matches when both sides are
            // lowered with ToLower. It gives null when none matches, when Name is null (ToLower
            // throws and the catch absorbs it), or on any other exception.
            try
            {
                // buscar tipo de muro con nombre recibido
                foreach (WallType wt in GetAllWallsTypes(doc))
                {
                    // comprobar si el nombre coincide sin diferenciar mayúsculas de minúsculas
                    if (wt.Name.ToLower() == Name.ToLower())
                    {
                        return wt;
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// seleccionar un tipo de suelo por su nombre
        /// </summary>
        /// <param name="doc">documento</param>
        /// <param name="Name">nombre del tipo de suelo</param>
        /// <returns>objeto de tipo FloorType</returns>
        private static FloorType GetFloorType(Document doc, string Name)
        {
            // Same case-insensitive first-match search as GetWallType, over floor types.
            try
            {
                // buscar tipo de suelo con nombre recibido
                foreach (FloorType ft in GetAllFloorsTypes(doc))
                {
                    // comprobar si el nombre coincide sin diferenciar mayúsculas de minúsculas
                    if (ft.Name.ToLower() == Name.ToLower())
                    {
                        return ft;
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// seleccionar un tipo de cubierta por su nombre
        /// </summary>
        /// <param name="doc">documento</param>
        /// <param name="Name">nombre del tipo de cubierta</param>
        /// <returns>objeto de tipo RoofType</returns>
        private static RoofType GetRoofType(Document doc, string Name)
        {
            // Same case-insensitive first-match search as GetWallType, over roof types.
            try
            {
                // buscar tipo de cubierta con nombre recibido
                foreach (RoofType rt in GetAllRoofsTypes(doc))
                {
                    // comprobar si el nombre coincide sin diferenciar mayúsculas de minúsculas
                    if (rt.Name.ToLower() == Name.ToLower())
                    {
                        return rt;
                    }
                }
            }
            catch
            {
            }
            return null;
        }
        #endregion

        #region Crear capa

        /// <summary>
        /// crear nueva capa en la estructura de capas
        /// </summary>
        /// <param name="doc">documento</param>
        /// <param name="error">string con posible error</param>
        /// <param name="NombreMaterial">material a añadir</param>
        /// <param name="FuncionMaterial">función del material a añadir</param>
        /// <param name="GrosorMaterial">grosor del material a añadir</param>
        /// <param name="layers">capas de la estructura</param>
        private static void InsertarCapas(Document doc, ref string error, string NombreMaterial, string FuncionMaterial, double GrosorMaterial, IList<CompoundStructureLayer> layers)
        {
            // Appends one new layer to the list passed in. The material is found by name, the
            // thickness is read as a value in the project's length display unit and converted to
            // internal units, and the layer is built by CrearCompoundStructureLayer. Example: in a
            // millimetre project, 15 becomes about 0.0492 feet, Revit's internal length unit. A
            // missing material or a failed layer adds a message to error and leaves the list
            // unchanged.
            try
            {
                //obtener ElementId del material
                ElementId matId = GetMaterialId(doc, NombreMaterial);

                // comprobar si se ha conseguido el ElementId
                if (matId != null)
                {
                    // obtener el formato de unidades en uso de grosor de capa seleccionado en nuestro proyecto
                    Autodesk.Revit.DB.DisplayUnitType dut = doc.GetUnits().GetFormatOptions(UnitType.UT_Length).DisplayUnits;

                    // transmutar grosor recibido en parámetros a las unidades de nuestro proyecto
                    double Width = UnitUtils.ConvertToInternalUnits(GrosorMaterial, dut);

                    // crear capa
                    CompoundStructureLayer csl = CrearCompoundStructureLayer(FuncionMaterial, Width, matId);

                    // comprobar que no ha habido error
                    if (csl != null)
                    {
                        //aplicar capa
                        layers.Add(csl);
                    }
                    else
                    {
                        // Reached when CrearCompoundStructureLayer returned null, for example when
                        // Revit rejected the width or material id.
                        error += string.Format(Core.Conversion.Idioma("No se ha podido crear la capas {0} de {1}"), FuncionMaterial, NombreMaterial) + "\n";
                    }
                }
                else
                {
                    error += string.Format(Core.Conversion.Idioma("No se ha podido crear la capas {0} de {1}"), FuncionMaterial, NombreMaterial) + "\n";
                }
            }
            catch(Exception ex)
            {
                // Exceptions go back to AddStructureLayer, which turns them into error text.
                throw ex;
            }
        }

        /// <summary>
        /// obtener todos los materiales del documento
        /// </summary>
        /// <param name="doc">documento</param>
        /// <returns>lista de elementos de tipo Element</returns>
        private static List<Element> GetMaterials(Document doc)
        {
            try
            {
                // Collects every element of the materials category. The result is null only if the
                // collector throws, and callers iterate it inside try blocks that absorb that
                // case.
                return new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Materials).ToList();
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Obtener el ElementId de un material a partir de su nombre
        /// </summary>
        /// <param name="doc">documento</param>
        /// <param name="Name">nombre del material</param>
        /// <returns>ElementId del material</returns>
        private static ElementId GetMaterialId(Document doc, string Name)
        {
            // The first material whose name matches ignoring case wins; null means none matched or
            // the scan failed. Each call walks all materials again, so callers inside loops repeat
            // the scan.
            try
            {
                // comprobar si existe material con nombre recibido
                foreach (Element e in GetMaterials(doc))
                {
                    // comprobar si el nombre coincide sin diferenciar mayúsculas de minúsculas
                    if (e.Name.ToLower() == Name.ToLower())
                    {
                        return e.Id;
                    }
                }
            }
            catch
            {
            }
            return null;

        }

        /// <summary>
        /// Obtener el nombre de un material a partir de su ElementId
        /// </summary>
        /// <param name="doc">documento</param>
        /// <param name="Id">ElementId del material</param>
        /// <returns>nombre del material</returns>
        private static string GetMaterialName(Document doc, ElementId Id)
        {
            // Reverse lookup by scanning all materials for the id; an id with no material, such as
            // that of a layer without a material, returns null.
            try
            {
                // buscar material con el ElementId recibido
                foreach (Element e in GetMaterials(doc))
                {
                    // comprobar si el ElementId coincide
                    if (e.Id == Id)
                    {
                        return e.Name;
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// generar objeto tipo CompoundStructureLayer
        /// </summary>
        /// <param name="funcion">función de la capa en forma de string de la constante MaterialFunctionAssignment</param>
        /// <param name="grosor">grosor de la capa</param>
        /// <param name="materialId">Id del material de esta capa</param>
        /// <returns>objeto tipo CompoundStructureLayer</returns>
        private static CompoundStructureLayer CrearCompoundStructureLayer(string funcion, double grosor, ElementId materialId)
        {
            // Maps the function text to MaterialFunctionAssignment by exact, case-sensitive name.
            // Any other text, including empty, gives None. Returns null if the constructor rejects
            // the values, which InsertarCapas reports as an error.
            CompoundStructureLayer res = null;

            try
            {
                // sacar objeto de tipo MaterialFunctionAssignment a partir del string con el nombre
                MaterialFunctionAssignment mfa = MaterialFunctionAssignment.None;
                switch (funcion)
                {
                    case "Structure":
                        mfa = MaterialFunctionAssignment.Structure;
                        break;
                    case "Substrate":
                        mfa = MaterialFunctionAssignment.Substrate;
                        break;
                    case "Insulation":
                        mfa = MaterialFunctionAssignment.Insulation;
                        break;
                    case "Finish1":
                        mfa = MaterialFunctionAssignment.Finish1;
                        break;
                    case "Finish2":
                        mfa = MaterialFunctionAssignment.Finish2;
                        break;
                    case "Membrane":
                        mfa = MaterialFunctionAssignment.Membrane;
                        break;
                    case "StructuralDeck":
                        mfa = MaterialFunctionAssignment.StructuralDeck;
                        break;
                }
                // generar nueva capa
                res = new CompoundStructureLayer(grosor, mfa, materialId);
            }
            catch
            {
            }

            // retornar nuevo objeto de tipo CompoundStructureLayer
            return res;
        }
        #endregion

        #region Cargar capas
        /// <summary>
        /// obtener datos de estructuras del muro buscado
        /// </summary>
        /// <param name="doc">documento</param>
        /// <param name="Name">nombre del tipo de elemento</param>
        /// <param name="layers">capas del elemento ya procesadas</param>
        /// <returns></returns>
        public static bool LoadWallLayers(Document doc, string Name, out IList<DatosCapasEstructura> layers, Transaction t)
        {
            // When the caller passes a transaction it is used as is, and Commit, RollBack and the
            // finally block's Dispose are skipped for it because t equals t2. With null, a
            // transaction named LoadWallLayers is started here and closed by this method.
            Transaction t2 = null;
            if (t != null)
            {
                t2 = t;
            }


            // booleano para devolver resultado
            bool res = false;

            // acumulador de errores
            string error = "";


            // objeto donde almacenar las capas
            layers = new List<DatosCapasEstructura>();

            try
            {
                //buscar el tipo de elemento por su nombre
                if (CheckWallType(doc, Name))
                {
                    // obtener el objeto tipo WallType con el nombre buscado
                    WallType wt = GetWallType(doc, Name);

                    // comprobar si existe
                    if (wt != null)
                    {
                        // The transaction is opened only after the type was found, so a missing
                        // name never starts one.
                        if (t2 == null)
                        {
                            t2 = new Transaction(doc);
                            t2.Start("LoadWallLayers");
                        }

                        try
                        {
                            // using disposes t2 when the block ends, including a transaction that
                            // the caller passed in.
                            using (t2)
                            {
                                // obtener estructura de capas
                                CompoundStructure structure = wt.GetCompoundStructure();

                                // inicializar estructura de capas
                                if (structure != null)
                                {
                                    // obtener capas de la estructura
                                    IList<CompoundStructureLayer> cslayers = structure.GetLayers();

                                    // Shell counts decide where the boundary rows go. Example: 5
                                    // layers with 1 exterior and 1 interior shell layer produce
                                    // L0, boundary -2, L1, L2, L3, boundary -3, L4, seven rows in
                                    // all. With 0 exterior shell layers the -2 row comes before L0
                                    // instead.
                                    int newNumberOfCoreEndLayers = structure.GetNumberOfShellLayers(ShellLayerType.Exterior);
                                    int newNumberOfCoreStartLayers = structure.GetNumberOfShellLayers(ShellLayerType.Interior);

                                    // número apuntador de la capa iterada
                                    int n = 0;

                                    // iterar capas de la estructura
                                    //comprobar si corresponde a envolente, iterar las capas envolventes para añadirlas
                                    //al objeto layers que retornamos

                                    foreach (CompoundStructureLayer l in cslayers)
                                    {
                                        //preparar nueva capa
                                        DatosCapasEstructura dce = new DatosCapasEstructura();

                                        //añadir contorno de núcleo primero si es envolvente inicial
                                        if (newNumberOfCoreEndLayers + n == 0)
                                        {
                                            // crear dato de capa por defecto si es envolvente núcleo
                                            dce = new DatosCapasEstructura()
                                            {
                                                Id = -2,
                                                Material = Core.Conversion.Idioma("Contorno del Nucleo"),
                                                Funcion = Core.Conversion.Idioma("Capas envolventes del Nucleo por arriba"),
                                                Grosor = 0
                                            };

                                            // añadir nueva capa
                                            layers.Add(dce);
                                        }

                                        // preparar datos visibles y con prioridad de 
                                        // grosor de capa en nuestro proyecto
                                        dce = new DatosCapasEstructura()
                                        {
                                            Id = n,
                                            Material = Funciones.GetMaterialName(doc, l.MaterialId),
                                            AplVerFile = Funciones.GetAplVerFileMaterial(doc, l.MaterialId),
                                            Funcion = (l.Function).ToString()
                                        };

                                        // cargar y convertir el grosor de la capa
                                        // según el formato de nuestro proyecto
                                        Autodesk.Revit.DB.DisplayUnitType dut = doc.GetUnits().GetFormatOptions(UnitType.UT_Length).DisplayUnits;
                                        // Width is converted from internal units back to the
                                        // project's length display unit, the reverse of the
                                        // conversion used when layers are written, so a 15 mm
                                        // layer shows as 15 in a millimetre project. Material
                                        // holds the name from GetMaterialName and is null for a
                                        // layer without a material.
                                        dce.Grosor = UnitUtils.ConvertFromInternalUnits(l.Width, dut);

                                        // añadir nueva capa
                                        layers.Add(dce);

                                        // comprobación de envolventes
                                        // sumar capa interna núcleo, ya que la capa está añadida
                                        n = n + 1;

                                        //añadir contorno de núcleo primero si es envolvente inicial,
                                        // luego añadir capa de núcleo primera

                                        if (n == newNumberOfCoreEndLayers)
                                        {
                                            // crear dato de capa por defecto si es envolvente núcleo
                                            dce = new DatosCapasEstructura()
                                            {
                                                Id = -2,
                                                Material = Core.Conversion.Idioma("Contorno del Nucleo"),
                                                Funcion = Core.Conversion.Idioma("Capas envolventes del Nucleo por arriba"),
                                                Grosor = 0
                                            };

                                            // añadir nueva capa
                                            layers.Add(dce);
                                        }

                                        // Compares against the layer count minus the interior
                                        // shell, so the -3 row follows the last core layer. Id -2
                                        // and -3 mark these boundary rows, apart from the
                                        // zero-based Id of real layers. Code that counts rows,
                                        // such as the face tests in PonerParametros and
                                        // CargarMateriales, includes them.
                                        if (n == cslayers.Count - newNumberOfCoreStartLayers)
                                        {
                                            // crear dato de capa por defecto si es envolvente núcleo
                                            dce = new DatosCapasEstructura()
                                            {
                                                Id = -3,
                                                Material = Core.Conversion.Idioma("Contorno del Nucleo"),
                                                Funcion = Core.Conversion.Idioma("Capas envolventes del Nucleo por abajo"),
                                                Grosor = 0
                                            };

                                            // añadir nueva capa
                                            layers.Add(dce);
                                        }
                                    }

                                }
                                else
                                {
                                    error += Core.Conversion.Idioma("Se ha producido un error al crear la estructura de capas.") + "\n";
                                }

                                if (error == "")
                                {
                                    // Commit and RollBack apply only when t2 was opened by this
                                    // method.
                                    if (t != t2)
                                    {
                                        t2.Commit();
                                    }
                                }
                                else
                                {
                                    if (t != t2)
                                    {
                                        t2.RollBack();
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // An exception while reading layers becomes error text, so the method
                            // shows it and returns false with whatever rows were added so far.
                            error += "\n" + ex.Message + "\n\n";
                            if (t != t2)
                            {
                                t2.RollBack();
                            }
                        }
                    }
                    else
                    {
                        error += Core.Conversion.Idioma("No se ha podido encontrar la solución constructiva porque no existe en el documento actual.") + "\n";
                    }
                }
                else
                {
                    error += Core.Conversion.Idioma("No se ha podido encontrar la solución constructiva porque no existe en el documento actual.") + "\n";
                }

                // si no hay error : true
                if (error == "")
                {
                    res = true;
                }
                else
                {
                    Core.Mensajes.MostrarError(error);
                }
            }
            catch (Exception ex)
            {
                Core.Mensajes.MostrarError(ex.Message);
            }
            finally
            {
                // Disposes only a transaction this method created. When t was passed in, or no
                // transaction was ever opened, the two references are equal and nothing happens
                // here.
                if (t != t2)
                {
                    t2.Dispose();
                }

            }

            // respuesta
            return res;
        }

        /// <summary>
        /// obtener datos de estructuras del suelo buscado
        /// </summary>
        /// <param name="doc">documento</param>
        /// <param name="Name">nombre del tipo de elemento</param>
        /// <param name="layers">capas del elemento ya procesadas</param>
        /// <returns></returns>
        public static bool LoadFloorLayers(Document doc, string Name, out IList<DatosCapasEstructura> layers)
        {
            // transacción
            Transaction t = null;

            // booleano para devolver resultado
            bool res = false;

            // acumulador de errores
            string error = "";

            // objeto donde almacenar las capas
            layers = new List<DatosCapasEstructura>();

            try
            {
                //buscar el tipo de elemento por su nombre
                if (CheckFloorType(doc, Name))
                {
                    // obtener el objeto tipo FloorType con el nombre buscado
                    FloorType wt = GetFloorType(doc, Name);

                    // comprobar si existe
                    if (wt != null)
                    {

                        // Unlike LoadWallLayers there is no transaction parameter. One is always
                        // opened here when the type exists; it is committed when no error was
                        // collected and rolled back otherwise.
                        t = new Transaction(doc);
                        t.Start("LoadFloorLayers");

                        try
                        {
                            using (t)
                            {
                                // obtener estructura de capas
                                CompoundStructure structure = wt.GetCompoundStructure();

                                // inicializar estructura de capas
                                if (structure != null)
                                {
                                    // obtener capas de la estructura
                                    IList<CompoundStructureLayer> cslayers = structure.GetLayers();

                                    int newNumberOfCoreEndLayers = structure.GetNumberOfShellLayers(ShellLayerType.Exterior);
                                    int newNumberOfCoreStartLayers = structure.GetNumberOfShellLayers(ShellLayerType.Interior);

                                    // número apuntador de la capa iterada
                                    int n = 0;

                                    // iterar capas de la estructura
                                    foreach (CompoundStructureLayer l in cslayers)
                                    {
                                        //preparar nueva capa
                                        DatosCapasEstructura dce = new DatosCapasEstructura();

                                        //añadir contorno de núcleo primero si es envolvente inicial
                                        if (newNumberOfCoreEndLayers + n == 0)
                                        {
                                            // crear dato de capa por defecto si es envolvente núcleo
                                            dce = new DatosCapasEstructura()
                                            {
                                                Id = -2,
                                                Material = Core.Conversion.Idioma("Contorno del Nucleo"),
                                                Funcion = Core.Conversion.Idioma("Capas envolventes del Nucleo por arriba"),
                                                Grosor = 0
                                            };

                                            // añadir nueva capa
                                            layers.Add(dce);
                                        }

                                        // preparar datos visibles y con prioridad de 
                                        // grosor de capa en nuestro proyecto
                                        dce = new DatosCapasEstructura()
                                        {
                                            Id = n,
                                            Material = Funciones.GetMaterialName(doc, l.MaterialId),
                                            AplVerFile = Funciones.GetAplVerFileMaterial(doc, l.MaterialId),
                                            Funcion = (l.Function).ToString()
                                        };

                                        // cargar y convertir el grosor de la capa
                                        // según el formato de nuestro proyecto
                                        Autodesk.Revit.DB.DisplayUnitType dut = doc.GetUnits().GetFormatOptions(UnitType.UT_Length).DisplayUnits;
                                        dce.Grosor = UnitUtils.ConvertFromInternalUnits(l.Width, dut);

                                        // añadir nueva capa
                                        layers.Add(dce);

                                        // comprobación de envolventes
                                        // sumar capa interna núcleo, ya que la capa está añadida
                                        n = n + 1;

                                        //añadir contorno de núcleo primero si es envolvente inicial,
                                        // luego añadir capa de núcleo primera
                                        if (n == newNumberOfCoreEndLayers)
                                        {
                                            // crear dato de capa por defecto si es envolvente núcleo
                                            dce = new DatosCapasEstructura()
                                            {
                                                Id = -2,
                                                Material = Core.Conversion.Idioma("Contorno del Nucleo"),
                                                Funcion = Core.Conversion.Idioma("Capas envolventes del Nucleo por arriba"),
                                                Grosor = 0
                                            };

                                            // añadir nueva capa
                                            layers.Add(dce);
                                        }

                                        if (n == cslayers.Count - newNumberOfCoreStartLayers)
                                        {
                                            // crear dato de capa por defecto si es envolvente núcleo
                                            dce = new DatosCapasEstructura()
                                            {
                                                Id = -3,
                                                Material = Core.Conversion.Idioma("Contorno del Nucleo"),
                                                Funcion = Core.Conversion.Idioma("Capas envolventes del Nucleo por abajo"),
                                                Grosor = 0
                                            };

                                            // añadir nueva capa
                                            layers.Add(dce);
                                        }
                                    }

                                }
                                else
                                {
                                    error += Core.Conversion.Idioma("Se ha producido un error al crear la estructura de capas.") + "\n";
                                }

                                if (error == "")
                                {
                                    t.Commit();
                                }
                                else
                                {
                                    t.RollBack();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            error += "\n" + ex.Message + "\n\n";
                            t.RollBack();
                        }
                    }
                    else
                    {
                        error += Core.Conversion.Idioma("No se ha podido encontrar la solución constructiva porque no existe en el documento actual.") + "\n";
                    }
                }
                else
                {
                    error += Core.Conversion.Idioma("No se ha podido encontrar la solución constructiva porque no existe en el documento actual.") + "\n";
                }

                // si no hay error : true
                if (error == "")
                {
                    res = true;
                }
                else
                {
                    Core.Mensajes.MostrarError(error);
                }
            }
            catch (Exception ex)
            {
                Core.Mensajes.MostrarError(ex.Message);
            }
            finally
            {
                // t stays null when the type was not found, hence the null check before Dispose.
                if (t != null)
                {
                    t.Dispose();
                }
            }

            // respuesta
            return res;
        }

        /// <summary>
        /// obtener datos de estructuras de la cubierta buscada
        /// </summary>
        /// <param name="doc">documento</param>
        /// <param name="Name">nombre del tipo de elemento</param>
        /// <param name="layers">capas del elemento ya procesadas</param>
        /// <returns></returns>
        public static bool LoadRoofLayers(Document doc, string Name, out IList<DatosCapasEstructura> layers)
        {
            // transacción
            Transaction t = null;

            // booleano para devolver resultado
            bool res = false;

            // acumulador de errores
            string error = "";

            // objeto donde almacenar las capas
            layers = new List<DatosCapasEstructura>();

            try
            {
                //buscar el tipo de elemento por su nombre
                if (CheckRoofType(doc, Name))
                {
                    // obtener el objeto tipo RoofType con el nombre buscado
                    RoofType wt = GetRoofType(doc, Name);

                    // comprobar si existe
                    if (wt != null)
                    {

                        // Roof counterpart of LoadFloorLayers; it produces the same row layout,
                        // with -2 and -3 boundary rows around the core.
                        t = new Transaction(doc);
                        t.Start("LoadRoofLayers");

                        try
                        {
                            using (t)
                            {
                                // obtener estructura de capas
                                CompoundStructure structure = wt.GetCompoundStructure();

                                // inicializar estructura de capas
                                if (structure != null)
                                {
                                    // obtener capas de la estructura
                                    IList<CompoundStructureLayer> cslayers = structure.GetLayers();

                                    int newNumberOfCoreEndLayers = structure.GetNumberOfShellLayers(ShellLayerType.Exterior);
                                    int newNumberOfCoreStartLayers = structure.GetNumberOfShellLayers(ShellLayerType.Interior);

                                    // número apuntador de la capa iterada
                                    int n = 0;

                                    // iterar capas de la estructura
                                    foreach (CompoundStructureLayer l in cslayers)
                                    {
                                        //preparar nueva capa
                                        DatosCapasEstructura dce = new DatosCapasEstructura();

                                        //añadir contorno de núcleo primero si es envolvente inicial
                                        if (newNumberOfCoreEndLayers + n == 0)
                                        {
                                            // crear dato de capa por defecto si es envolvente núcleo
                                            dce = new DatosCapasEstructura()
                                            {
                                                Id = -2,
                                                Material = Core.Conversion.Idioma("Contorno del Nucleo"),
                                                Funcion = Core.Conversion.Idioma("Capas envolventes del Nucleo por arriba"),
                                                Grosor = 0
                                            };

                                            // añadir nueva capa
                                            layers.Add(dce);
                                        }

                                        // preparar datos visibles y con prioridad de 
                                        // grosor de capa en nuestro proyecto
                                        dce = new DatosCapasEstructura()
                                        {
                                            Id = n,
                                            Material = Funciones.GetMaterialName(doc, l.MaterialId),
                                            AplVerFile = Funciones.GetAplVerFileMaterial(doc, l.MaterialId),
                                            Funcion = (l.Function).ToString()
                                        };

                                        // cargar y convertir el grosor de la capa
                                        // según el formato de nuestro proyecto
                                        Autodesk.Revit.DB.DisplayUnitType dut = doc.GetUnits().GetFormatOptions(UnitType.UT_Length).DisplayUnits;
                                        dce.Grosor = UnitUtils.ConvertFromInternalUnits(l.Width, dut);

                                        // añadir nueva capa
                                        layers.Add(dce);

                                        // comprobación de envolventes
                                        // sumar capa interna núcleo, ya que la capa está añadida
                                        n = n + 1;

                                        //añadir contorno de núcleo primero si es envolvente inicial,
                                        // luego añadir capa de núcleo primera
                                        if (n == newNumberOfCoreEndLayers)
                                        {
                                            // crear dato de capa por defecto si es envolvente núcleo
                                            dce = new DatosCapasEstructura()
                                            {
                                                Id = -2,
                                                Material = Core.Conversion.Idioma("Contorno del Nucleo"),
                                                Funcion = Core.Conversion.Idioma("Capas envolventes del Nucleo por arriba"),
                                                Grosor = 0
                                            };

                                            // añadir nueva capa
                                            layers.Add(dce);
                                        }

                                        if (n == cslayers.Count - newNumberOfCoreStartLayers)
                                        {
                                            // crear dato de capa por defecto si es envolvente núcleo
                                            dce = new DatosCapasEstructura()
                                            {
                                                Id = -3,
                                                Material = Core.Conversion.Idioma("Contorno del Nucleo"),
                                                Funcion = Core.Conversion.Idioma("Capas envolventes del Nucleo por abajo"),
                                                Grosor = 0
                                            };

                                            // añadir nueva capa
                                            layers.Add(dce);
                                        }
                                    }

                                }
                                else
                                {
                                    error += Core.Conversion.Idioma("Se ha producido un error al crear la estructura de capas.") + "\n";
                                }

                                if (error == "")
                                {
                                    t.Commit();
                                }
                                else
                                {
                                    t.RollBack();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            error += "\n" + ex.Message + "\n\n";
                            t.RollBack();
                        }
                    }
                    else
                    {
                        error += Core.Conversion.Idioma("No se ha podido encontrar la solución constructiva porque no existe en el documento actual.") + "\n";
                    }
                }
                else
                {
                    error += Core.Conversion.Idioma("No se ha podido encontrar la solución constructiva porque no existe en el documento actual.") + "\n";
                }

                // si no hay error : true
                if (error == "")
                {
                    res = true;
                }
                else
                {
                    Core.Mensajes.MostrarError(error);
                }
            }
            catch (Exception ex)
            {
                Core.Mensajes.MostrarError(ex.Message);
            }
            finally
            {
                if (t != null)
                {
                    t.Dispose();
                }
            }

            // respuesta
            return res;
        }
        #endregion

        #region Parámetros materiales
        /// <summary>
        /// Reads the second version-file shared parameter of a material. An id of -1, Revit's
        /// invalid id, which a layer without material carries, returns an empty string without
        /// touching the document.
        /// </summary>
        internal static string GetAplVerFileMaterial(Document doc, ElementId materialId)
        {
            string res = "";
            if (materialId.IntegerValue != -1)
            {
                Element ele = doc.GetElement(materialId);
                res = IxviRio.UpdateBIM.Core.ParametroCompartido.ObtenerValorComoString(ele, IxviRio.UpdateBIM.Core.NombreParametroCompartido.IxviRioVersionFile2.ToString());
            }
            return res;
        }

        /// <summary>
        /// Tipo del catálogo de un material del documento: el tipo de ese nombre en el objeto que
        /// indica su versión (fabricante_objeto_md5). Guid.Empty si no lo tiene.
        /// </summary>
        internal static Guid GetIdTipoMaterial(Document doc, string nombreMaterial)
        {
            // Guid.Empty is returned for an unknown material name, for a reference with fewer than
            // two parts, or when part 1 is not a Guid.
            Guid idTipo = Guid.Empty;
            ElementId materialId = GetMaterialId(doc, nombreMaterial);
            // A missing material gives an empty array, and a null parameter value is turned into
            // an empty string before splitting, so neither case throws here.
            string[] referencia = materialId == null ? new string[0] : (GetAplVerFileMaterial(doc, materialId) ?? "").Split('_');
            if (referencia.Length > 1 && Guid.TryParse(referencia[1], out Guid idItem))
            {
                // Unlike the string-built queries elsewhere in the class, this one passes the item
                // id and the material name as SQL parameters through BdMelvilia.
                string consulta = "SELECT Tipos.Id FROM Tipos INNER JOIN FamilyItem_Tipos ON Tipos.Id = FamilyItem_Tipos.IdTipos WHERE FamilyItem_Tipos.IdFamilyItem = @IdFamilyItem AND Tipos.Name = @Name";
                Dictionary<string, object> pars = new Dictionary<string, object> { { "@IdFamilyItem", idItem }, { "@Name", nombreMaterial } };
                // The reader is disposed by using. Only the first row is read, so if several tipos
                // share the name under one item, the first one returned wins.
                using (SqlDataReader reader = Core.AppCore.BdMelvilia.EjecutarConsulta(consulta, pars))
                {
                    if (reader != null && reader.Read())
                    {
                        idTipo = (Guid)reader["Id"];
                    }
                }
            }
            return idTipo;
        }
        #endregion

        #region Nuevo Tipos
        /// <summary>
        /// Duplicates the type of the chosen walls once under nombreNuevo and moves those walls
        /// onto it. It must run inside an open transaction, because Duplicate and the WallType
        /// assignment change the document. tipoEntidad limits the change to walls of that type
        /// name, and empty means any type. The returned list holds the one type created, or nothing
        /// if nombreNuevo was already taken before the call.
        /// </summary>
        public static void CreateNewWallTypes(Document doc, List<ElementId> ids, string nombreNuevo, out List<WallType> ListWallType, string tipoEntidad = "")
        {
            try
            {
                ListWallType = new List<WallType>();
                // typeBoth records old type names already handled, and newType maps nombreNuevo to
                // the created type, so later walls of a recorded type reuse it instead of
                // duplicating again.
                List<string> typeBoth = new List<string>();
                Dictionary<string, WallType> newType = new Dictionary<string, WallType>();
                foreach (ElementId id in ids)
                {
                    Wall w = doc.GetElement(id) as Wall;
                    if (w != null)
                    {
                        //si es el tipo de muro seleccionado comprobar si ya esta creado el tipo, si no crear nuevo tipo.
                        if ((tipoEntidad == "" || tipoEntidad == w.WallType.Name))
                        {
                            if (!typeBoth.Contains(w.WallType.Name))
                            {
                                WallType NewWallType = null;
                                // Duplicate runs only when no wall type has that exact name yet.
                                // Example with walls A1 and A2 of type A, B1 of type B and empty
                                // tipoEntidad: A1 creates the new type, A2 reuses it, and B1 finds
                                // the name taken, gets a null type and keeps B.
                                if (!CheckWallType(doc, nombreNuevo))
                                {
                                    //clonar tipo de solucion constructiva
                                    NewWallType = w.WallType.Duplicate(nombreNuevo) as WallType;
                                    ListWallType.Add(NewWallType);
                                }
                                if (NewWallType != null)
                                {
                                    //aplicar tipo de solucion constructiva
                                    newType.Add(nombreNuevo, NewWallType);
                                    // The old name is recorded before the assignment on the next
                                    // line, because afterwards w.WallType returns the new type.
                                    typeBoth.Add(w.WallType.Name);
                                    w.WallType = NewWallType;
                                }
                            }
                            else
                            {
                                WallType found;
                                // Only walls whose old type name was recorded reach here, and they
                                // take the single new type stored under nombreNuevo.
                                if (newType.TryGetValue(nombreNuevo, out found))
                                {
                                    w.WallType = found;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Floor counterpart of CreateNewWallTypes with the same rules: one duplicate named
        /// nombreNuevo, reused for later floors of a recorded type, and no change when the name
        /// already exists. It also needs an open transaction.
        /// </summary>
        public static void CreateNewFloorTypes(Document doc, List<ElementId> ids, string nombreNuevo, out List<FloorType> ListFloorType, string tipoEntidad = "")
        {
            try
            {
                ListFloorType = new List<FloorType>();
                List<string> typeBoth = new List<string>();
                Dictionary<string, FloorType> newType = new Dictionary<string, FloorType>();
                foreach (ElementId id in ids)
                {
                    Floor f = doc.GetElement(id) as Floor;
                    if (f != null)
                    {
                        //si es el tipo de suelo seleccionado comprobar si ya esta creado el tipo, si no crear nuevo tipo.
                        if ((tipoEntidad == "" || tipoEntidad == f.FloorType.Name))
                        {
                            if (!typeBoth.Contains(f.FloorType.Name))
                            {
                                FloorType NewFloorType = null;
                                if (!CheckFloorType(doc, nombreNuevo))
                                {
                                    //clonar tipo de solucion constructiva
                                    NewFloorType = f.FloorType.Duplicate(nombreNuevo) as FloorType;
                                    ListFloorType.Add(NewFloorType);
                                }
                                if (NewFloorType != null)
                                {
                                    //aplicar tipo de solucion constructiva
                                    newType.Add(nombreNuevo, NewFloorType);
                                    typeBoth.Add(f.FloorType.Name);
                                    f.FloorType = NewFloorType;
                                }
                            }
                            else
                            {
                                FloorType found;
                                if (newType.TryGetValue(nombreNuevo, out found))
                                {
                                    f.FloorType = found;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Roof counterpart of CreateNewWallTypes, working on RoofBase elements and their RoofType,
        /// inside the caller's open transaction.
        /// </summary>
        public static void CreateNewRoofTypes(Document doc, List<ElementId> ids, string nombreNuevo, out List<RoofType> ListRoofType, string tipoEntidad = "")
        {
            try
            {
                ListRoofType = new List<RoofType>();
                List<string> typeBoth = new List<string>();
                Dictionary<string, RoofType> newType = new Dictionary<string, RoofType>();
                foreach (ElementId id in ids)
                {
                    RoofBase r = doc.GetElement(id) as RoofBase;
                    if (r != null)
                    {
                        //si es el tipo de cubierta seleccionado comprobar si ya esta creado el tipo, si no crear nuevo tipo.
                        if ((tipoEntidad == "" || tipoEntidad == r.RoofType.Name))
                        {
                            if (!typeBoth.Contains(r.RoofType.Name))
                            {
                                RoofType NewRoofType = null;
                                if (!CheckRoofType(doc, nombreNuevo))
                                {
                                    //clonar tipo de solucion constructiva
                                    NewRoofType = r.RoofType.Duplicate(nombreNuevo) as RoofType;
                                    ListRoofType.Add(NewRoofType);
                                }
                                if (NewRoofType != null)
                                {
                                    //aplicar tipo de solucion constructiva
                                    newType.Add(nombreNuevo, NewRoofType);
                                    typeBoth.Add(r.RoofType.Name);
                                    r.RoofType = NewRoofType;
                                }
                            }
                            else
                            {
                                RoofType found;
                                if (newType.TryGetValue(nombreNuevo, out found))
                                {
                                    r.RoofType = found;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Single-element form: duplicates the wall's type as name and assigns it, inside the
        /// caller's transaction. If a wall type called name already exists, or the element is not a
        /// wall, NewWallType stays null and the wall keeps its type.
        /// </summary>
        public static void CreateNewWallType(Document doc, ElementId id, string name, out WallType NewWallType)
        {
            try
            {
                NewWallType = null;
                Wall w = doc.GetElement(id) as Wall;
                if (w != null)
                {
                    if (!CheckWallType(doc, name))
                    {
                        //clonar tipo de solucion constructiva
                        NewWallType = w.WallType.Duplicate(name) as WallType;
                    }
                    if (NewWallType != null)
                    {
                        //aplicar tipo de solucion constructiva
                        w.WallType = NewWallType;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Floor form of CreateNewWallType; a taken name or a non-floor element leaves NewFloorType
        /// null and the floor unchanged.
        /// </summary>
        public static void CreateNewFloorType(Document doc, ElementId id, string name, out FloorType NewFloorType)
        {
            try
            {
                NewFloorType = null;
                Floor f = doc.GetElement(id) as Floor;
                if (f != null)
                {
                    if (!CheckFloorType(doc, name))
                    {
                        //clonar tipo de solucion constructiva
                        NewFloorType = f.FloorType.Duplicate(name) as FloorType;
                    }
                    if (NewFloorType != null)
                    {
                        //aplicar tipo de solucion constructiva
                        f.FloorType = NewFloorType;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Roof form of CreateNewWallType; a taken name or a non-roof element leaves NewRoofType
        /// null and the roof unchanged.
        /// </summary>
        public static void CreateNewRoofType(Document doc, ElementId id, string name, out RoofType NewRoofType)
        {
            try
            {
                NewRoofType = null;
                RoofBase r = doc.GetElement(id) as RoofBase;
                if (r != null)
                {
                    if (!CheckRoofType(doc, name))
                    {
                        //clonar tipo de solucion constructiva
                        NewRoofType = r.RoofType.Duplicate(name) as RoofType;
                    }
                    if (NewRoofType != null)
                    {
                        //aplicar tipo de solucion constructiva
                        r.RoofType = NewRoofType;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        /// <summary>
        /// Follows name, then material id, then Material, then its appearance asset, and returns
        /// the bitmap path found there. Every step that finds nothing leaves an empty string.
        /// </summary>
        public static string GetMaterialImagePath(Document doc, string Name)
        {
            string path = string.Empty;
            try
            {
                // comprobar si existe material con nombre recibido
                ElementId id = GetMaterialId(doc, Name);

                // comprobar si se ha conseguido el ElementId
                if (id != null)
                {
                    path = GetMaterialImagePath(doc, id);
                }
            }
            catch
            {
            }
            return path;
        }
        private static string GetMaterialImagePath(Document doc, ElementId elem)
        {
            string path = string.Empty;
            try
            {
                Material material = doc.GetElement(elem) as Material;
                if (material != null)
                {
                    path = GetMaterialImagePath(doc, material);
                }
            }
            catch
            {
            }

            return path;
        }
        private static string GetMaterialImagePath(Document doc, Material mat)
        {
            string path = string.Empty;
            try
            {
                AppearanceAssetElement appearanceAsset = doc.GetElement(mat.AppearanceAssetId) as AppearanceAssetElement;
                if (appearanceAsset != null)
                {
                    Autodesk.Revit.DB.Visual.Asset renderingAsset = appearanceAsset.GetRenderingAsset();
                    // Each top-level property of the rendering asset is checked, and one with a
                    // connected UnifiedBitmapSchema asset supplies its bitmap path. The loop does
                    // not stop at a match, so when several properties carry a bitmap the last one
                    // wins.
                    for (int i = 0; i < renderingAsset.Size; i++)
                    {

                        Autodesk.Revit.DB.Visual.AssetProperty prop = renderingAsset.Get(i);
                        if (prop.NumberOfConnectedProperties >= 1)
                        {
                            Autodesk.Revit.DB.Visual.Asset fileProp = prop.GetConnectedProperty(0) as Autodesk.Revit.DB.Visual.Asset;
                            // fileProp is null when the connected property is not an Asset;
                            // reading its Name then throws, and the catch returns whatever path
                            // was found so far.
                            if (fileProp.Name == "UnifiedBitmapSchema")
                            {
                                Autodesk.Revit.DB.Visual.AssetPropertyString bps = fileProp.FindByName(Autodesk.Revit.DB.Visual.UnifiedBitmap.UnifiedbitmapBitmap) as Autodesk.Revit.DB.Visual.AssetPropertyString;
                                if (!string.IsNullOrEmpty(bps.Value))
                                {
                                    path = bps.Value;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return path;
        }

        /// <summary>
        /// Counts instances of the plural category key whose type name equals tipoEntidad, for
        /// example "Muros" and a wall type name. The transaction is rolled back at the end of its
        /// block, so counting leaves the document as it was. An unknown key gives 0.
        /// </summary>
        public static int ContarTodosElementos(Document doc, string entidad, string tipoEntidad)
        {
            Transaction t = null;
            int contador = 0;
            try
            {

                List<ElementId> uvIds = new List<ElementId>();
                try
                {
                    switch (entidad)
                    {
                        case "Cubiertas":
                            uvIds = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Roofs).WhereElementIsNotElementType().ToElements().Cast<Element>().Select(r => r.Id).ToList();
                            break;
                        case "Suelos":
                            uvIds = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Floors).WhereElementIsNotElementType().ToElements().Cast<Element>().Select(r => r.Id).ToList();
                            break;
                        case "Muros":
                            uvIds = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Walls).WhereElementIsNotElementType().ToElements().Cast<Element>().Select(r => r.Id).ToList();
                            break;
                    }
                }
                catch
                {

                }

                using (t = new Transaction(doc))
                {
                    t.Start("ContarTodosElementos");
                    // An unknown key left the list empty, so no switch branch runs and the count
                    // stays 0.
                    if (uvIds != null && uvIds.Count > 0)
                    {
                        switch (entidad)
                        {
                            case "Suelos":

                                foreach (ElementId uv in uvIds)
                                {
                                    Floor f = doc.GetElement(uv) as Floor;
                                    // Matching uses the exact type name, so types that differ only
                                    // in case are counted separately.
                                    if (f != null && tipoEntidad == f.FloorType.Name)
                                    {
                                        contador++;
                                    }
                                }
                                break;
                            case "Cubiertas":
                                foreach (ElementId uv in uvIds)
                                {
                                    RoofBase r = doc.GetElement(uv) as RoofBase;
                                    if (r != null && tipoEntidad == r.RoofType.Name)
                                    {
                                        contador++;
                                    }
                                }
                                break;
                            case "Muros":
                                foreach (ElementId uv in uvIds)
                                {
                                    Wall w = doc.GetElement(uv) as Wall;
                                    if (w != null && tipoEntidad == w.WallType.Name)
                                    {
                                        contador++;
                                    }
                                }
                                break;
                        }


                    }
                    t.RollBack();
                }
            }
            catch
            {
            }
            finally
            {
                t.Dispose();
            }
            return contador;
        }
        /// <summary>
        /// Scans every material that carries a second version-file value, finds the walls, floors
        /// and roofs that use it, and rewrites that manufacturer's parameters on them through
        /// ActualizarParametrosFabricante. Walls go to exterior and interior lists by where the
        /// material sits in the layer order. Finally, manufacturers that appear on materials but on
        /// no element have their bindings removed by BorrarParametrosFabricante. Exceptions are
        /// rethrown to the caller.
        /// </summary>
        public static bool BuscarSolucionesConVersionFile2(UIDocument docui)
        {
            bool respuesta = false;
            Document doc = docui.Document;
            string txtid = string.Empty;
            string nombreMaterial = string.Empty;
            try
            {
                List<Element> listaMateriales = GetMaterials(doc);
                // The first list collects manufacturers seen on any material and the second only
                // those whose material is used by at least one element; the difference drives the
                // removal at the end.
                List<string> fabricantesAPartirAplVersionUlt = new List<string>();
                List<string> fabricantesAPartirAplVersion = new List<string>();
                foreach (Element m in listaMateriales)
                {
                    string txtAplVersionFile2 = GetAplVerFileMaterial(doc, m.Id);
                    if (!string.IsNullOrEmpty(txtAplVersionFile2))
                    {
                        List<Element> ListWallTypesActualizarParametroExterior = new List<Element>();
                        List<Element> ListWallTypesActualizarParametroInterior = new List<Element>();
                        List<Element> ListFloorTypesActualizarParametro = new List<Element>();
                        List<Element> ListRoofTypesActualizarParametro = new List<Element>();
                        string idManufacturer = string.Empty;
                        string idTipoUsado = string.Empty;
                        nombreMaterial = m.Name;
                        if ((doc.GetElement(m.Id)) is Material)
                        {
                            // The value is split on underscores: part 0 is the manufacturer id and
                            // part 1 the item id used in the query. A value without an underscore
                            // makes the part 1 read fail, and the exception is rethrown.
                            string[] referencia = txtAplVersionFile2.Split('_');
                            idManufacturer = referencia[0].ToString();
                            idTipoUsado = referencia[1].ToString();
                            if (!fabricantesAPartirAplVersionUlt.Contains(idManufacturer))
                            {
                                fabricantesAPartirAplVersionUlt.Add(idManufacturer);
                            }

                            //obtenemos el id del tipo utilizado para llenar los parámetros
                            DataTable dt = Core.Conexiones.ConsultaSql("SELECT Tipos.Id from tipos inner JOIN FamilyItem_Tipos fit ON Tipos.Id = fit.IdTipos WHERE Name = '" + EscaparSql(m.Name) + "' and id IN(SELECT IdTipos FROM FamilyItem_Tipos WHERE IdFamilyItem = '" + EscaparSql(idTipoUsado) + "')");
                            // txtid is declared outside the material loop, so when this query
                            // finds no row it keeps the id found for an earlier material.
                            if (dt != null && dt.Rows.Count > 0)
                            {
                                txtid = dt.Rows[0].ItemArray[0].ToString();
                            }
                        }
                        List<Element> uvIdsMuros = new List<Element>();
                        List<Element> uvIdsSuelos = new List<Element>();
                        List<Element> uvIdsCubiertas = new List<Element>();
                        //Buscar Muros que contengan el material a modificar
                        uvIdsMuros = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Walls).WhereElementIsNotElementType().ToList();

                        //Buscar Suelos que contengan el material a modificar
                        uvIdsSuelos = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Floors).WhereElementIsNotElementType().ToList();

                        //Buscar Cubiertas que contengan el material a modificar
                        uvIdsCubiertas = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Roofs).WhereElementIsNotElementType().ToList();

                        foreach (Element e in uvIdsMuros)
                        {
                            bool isInsideFirstHalf = false;
                            bool isInsideSecondHalf = false;
                            // A non-zero area means the material appears in the element; false
                            // asks for the area as a layer material rather than as paint.
                            if (e.GetMaterialArea(m.Id, false) != 0)
                            {
                                if (!fabricantesAPartirAplVersion.Contains(idManufacturer))
                                {
                                    fabricantesAPartirAplVersion.Add(idManufacturer);
                                }
                                // The wall type is found by the wall element's Name; if that name
                                // matches no wall type, the wall goes into neither list.
                                WallType wt = GetWallType(doc, e.Name);
                                string error = "";
                                IList<DatosCapasEstructura> layers = new List<DatosCapasEstructura>();
                                if (wt != null)
                                {
                                    // This transaction only reads the structure and is committed
                                    // or rolled back right away; the parameter writes happen later
                                    // in their own transactions.
                                    Transaction t = new Transaction(doc);
                                    t.Start("LoadWallLayers");

                                    try
                                    {
                                        using (t)
                                        {
                                            // obtener estructura de capas
                                            CompoundStructure structure = wt.GetCompoundStructure();

                                            // inicializar estructura de capas
                                            if (structure != null)
                                            {
                                                // obtener capas de la estructura
                                                IList<CompoundStructureLayer> cslayers = structure.GetLayers();

                                                // número apuntador de la capa iterada
                                                int n = 0;
                                                // Zero-based positions of layers using this
                                                // material, counted on the raw layer list without
                                                // the boundary rows that LoadWallLayers adds.
                                                // Example: 4 layers with the material at index 1
                                                // gives 1 < 4/2 = 2, the first half, so the wall
                                                // goes to the exterior list. At index 2 it goes to
                                                // the interior list. Two matches put it on both
                                                // lists, and three or more on neither.
                                                List<int> sustituidoEn = new List<int>();
                                                foreach (CompoundStructureLayer l in cslayers)
                                                {
                                                    if (l.MaterialId == m.Id)
                                                    {
                                                        sustituidoEn.Add(n);
                                                    }
                                                    n = n + 1;
                                                }

                                                
                                                if (sustituidoEn.Count == 2)
                                                {
                                                    isInsideFirstHalf = true;
                                                    isInsideSecondHalf = true;
                                                }
                                                if (sustituidoEn.Count == 1)
                                                {
                                                    if (sustituidoEn[0] < cslayers.Count / 2)
                                                    {
                                                        isInsideFirstHalf = true;
                                                    }
                                                    else
                                                    {
                                                        isInsideSecondHalf = true;
                                                    }
                                                }


                                            }
                                            else
                                            {
                                                error += "error";
                                            }

                                            if (error == "")
                                            {
                                                t.Commit();
                                            }
                                            else
                                            {
                                                t.RollBack();
                                            }
                                        }
                                        if (isInsideFirstHalf)
                                        {
                                            ListWallTypesActualizarParametroExterior.Add(e);
                                        }

                                        if (isInsideSecondHalf)
                                        {
                                            ListWallTypesActualizarParametroInterior.Add(e);
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }

                        // Floors and roofs need no face choice: any non-zero area adds the element
                        // to its list.
                        foreach (Element s in uvIdsSuelos)
                        {
                            if (s.GetMaterialArea(m.Id, false) != 0)
                            {
                                if (!fabricantesAPartirAplVersion.Contains(idManufacturer))
                                {
                                    fabricantesAPartirAplVersion.Add(idManufacturer);
                                }
                                ListFloorTypesActualizarParametro.Add(s);
                            }
                        }

                        foreach (Element c in uvIdsCubiertas)
                        {
                            if (c.GetMaterialArea(m.Id, false) != 0)
                            {
                                if (!fabricantesAPartirAplVersion.Contains(idManufacturer))
                                {
                                    fabricantesAPartirAplVersion.Add(idManufacturer);
                                }
                                ListRoofTypesActualizarParametro.Add(c);
                            }
                        }

                        // The manufacturer update runs only when some element uses the material,
                        // and it runs once per material, so a manufacturer with several used
                        // materials is processed several times.
                        if (ListWallTypesActualizarParametroExterior.Count > 0 || ListWallTypesActualizarParametroInterior.Count > 0 || ListRoofTypesActualizarParametro.Count > 0 || ListFloorTypesActualizarParametro.Count > 0)
                        {
                            ActualizarParametrosFabricante(docui, idManufacturer, txtid, nombreMaterial, ListWallTypesActualizarParametroExterior, ListWallTypesActualizarParametroInterior, ListFloorTypesActualizarParametro, ListRoofTypesActualizarParametro);
                        }
                    }
                }
                // Removal runs only when some manufacturer seen on materials has no element using
                // its materials; each such manufacturer's bindings are removed.
                if (fabricantesAPartirAplVersionUlt.Count() > fabricantesAPartirAplVersion.Count())
                {
                    for (int i = 0; i < fabricantesAPartirAplVersionUlt.Count; i++)
                    {
                        string txtFabricanteAnterior = fabricantesAPartirAplVersionUlt[i].ToString();
                        if (!fabricantesAPartirAplVersion.Contains(fabricantesAPartirAplVersionUlt[i]))
                        {
                            BorrarParametrosFabricante(docui, txtFabricanteAnterior);
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
            return respuesta;
        }

        /// <summary>
        /// Writes the values of idTipoUsado's catalogue parameters onto the types of the given
        /// walls, floors and roofs, with exterior rows for the exterior wall list and interior rows
        /// for the interior list. When the manufacturer has no parameter names at all, it instead
        /// empties parameters recognised by the manufacturer's prefix and interior suffix through
        /// EliminarParametros. No catch here, so failures reach BuscarSolucionesConVersionFile2.
        /// </summary>
        private static void ActualizarParametrosFabricante(UIDocument docui, string idFabricante, string idTipoUsado, string nombreMaterial, List<Element> listWallTypesActualizarParametroExterior, List<Element> listWallTypesActualizarParametroInterior, List<Element> listFloorTypesActualizarParametro, List<Element> listRoofTypesActualizarParametro)
        {
            // Same name query as in PonerParametros: manufacturer parameter names plus the
            // interior-wall names linked through guidParameterFile, each kept once.
            string queryParametersInteriorExterior = "SELECT Name FROM Parameter_Manufacturer WHERE IdManufacturer = '" + EscaparSql(idFabricante) + "' UNION SELECT pmmi.Name FROM Parameter_Manufacturer_MuroInterior pmmi INNER JOIN Parameter_Manufacturer ON pmmi.guidParameterFile_Parameter = Parameter_Manufacturer.guidParameterFile WHERE IdManufacturer = '" + EscaparSql(idFabricante) + "'";
            List<string> parametersDistintos = new List<string>();
            DataTable dt = new DataTable();
            dt = Core.Conexiones.ConsultaSql(queryParametersInteriorExterior);
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    if (!parametersDistintos.Contains(dt.Rows[i].ItemArray[0].ToString()))
                    {
                        parametersDistintos.Add(dt.Rows[i].ItemArray[0].ToString());
                    }
                }

            }
            Dictionary<string, string> parametrosValoresExternos = new Dictionary<string, string>();
            // Guid.Parse throws for an idFabricante that is not a Guid, and the exception goes up
            // to BuscarSolucionesConVersionFile2, which rethrows it.
            Guid idioma = Core.Model.Repositories.cLanguage.getIdioma(Guid.Parse(idFabricante));
            string query = "SELECT Name, ISNULL(Translations_Content.Value, Parameter_Tipos.Valor) AS Valor, 'Exterior' AS Cara FROM Parameter_Manufacturer INNER JOIN ParameterType ON Parameter_Manufacturer.IdParameterType = ParameterType.Id INNER JOIN Parameter_Tipos ON Parameter_Manufacturer.Id = Parameter_Tipos.IdParameter_Manufacturer LEFT JOIN Translations_Content ON Translations_Content.Origin_Table = 'Parameter_Tipos' AND Translations_Content.Origin_Field = 'Valor' AND Translations_Content.Origin_Id = Parameter_Tipos.Id AND Translations_Content.Id_Language = '" + idioma + "' WHERE IdManufacturer = '" + EscaparSql(idFabricante) + "' AND IdTipo = '" + EscaparSql(idTipoUsado) + "' UNION SELECT pmmi.Name, ISNULL(Translations_Content.Value, Parameter_Tipos.Valor) AS Valor, 'Interior' AS Cara FROM Parameter_Manufacturer_MuroInterior pmmi INNER JOIN Parameter_Manufacturer ON pmmi.guidParameterFile_Parameter = Parameter_Manufacturer.guidParameterFile INNER JOIN ParameterType ON Parameter_Manufacturer.IdParameterType = ParameterType.Id INNER JOIN Parameter_Tipos ON Parameter_Manufacturer.Id = Parameter_Tipos.IdParameter_Manufacturer LEFT JOIN Translations_Content ON Translations_Content.Origin_Table = 'Parameter_Tipos' AND Translations_Content.Origin_Field = 'Valor' AND Translations_Content.Origin_Id = Parameter_Tipos.Id AND Translations_Content.Id_Language = '" + idioma + "' WHERE IdManufacturer = '" + EscaparSql(idFabricante) + "' AND IdTipo = '" + EscaparSql(idTipoUsado) + "'";

            dt = Core.Conexiones.ConsultaSql(query);
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Keyed by name with "value|face"; a name returned twice makes Add throw, and
                    // that exception also propagates.
                    parametrosValoresExternos.Add(dt.Rows[i].ItemArray[0].ToString(), dt.Rows[i].ItemArray[1].ToString() + "|" + dt.Rows[i].ItemArray[2].ToString());
                }
            }
            // This emptying branch runs only when no names came back, and then the write loop
            // below has nothing to do.
            if (parametersDistintos.Count == 0)
            {
                //obtenemos el sufijo interior igual que el exterior y el prefijo
                dt = Core.Conexiones.ConsultaSql("SELECT PrefijoParametro, SufijoParametroInterior from Manufacturer where Id = '" + EscaparSql(idFabricante) + "'");
                string txtPrefijo = string.Empty;
                string txtSuffijoInterior = string.Empty;
                if (dt != null && dt.Rows.Count > 0)
                {
                    txtPrefijo = dt.Rows[0].ItemArray[0].ToString();
                    txtSuffijoInterior = dt.Rows[0].ItemArray[1].ToString();
                }
                // Both prefix and suffix are needed here. EliminarParametros with inicio true
                // empties names that start with the prefix and lack the suffix; with false it
                // empties names ending in the suffix, which it does only for walls.
                if (!string.IsNullOrEmpty(txtSuffijoInterior) && !string.IsNullOrEmpty(txtPrefijo))
                {
                    if (listWallTypesActualizarParametroExterior.Count > 0)
                    {
                        foreach (Element item in listWallTypesActualizarParametroExterior)
                        {
                            //eliminar parámetros en los muros con nombre idStandardType
                            EliminarParametros(docui, item, txtSuffijoInterior, txtPrefijo, true, true);

                        }
                    }
                    if (listWallTypesActualizarParametroInterior.Count > 0)
                    {
                        foreach (Element item in listWallTypesActualizarParametroInterior)
                        {
                            //eliminar parámetros en los muros con nombre idStandardType
                            EliminarParametros(docui, item, txtSuffijoInterior, txtPrefijo, false, true);

                        }
                    }
                    if (listRoofTypesActualizarParametro.Count > 0)
                    {
                        foreach (Element item in listRoofTypesActualizarParametro)
                        {
                            //eliminar parámetros en las cubiertas con nombre idStandardType
                            EliminarParametros(docui, item, txtSuffijoInterior, txtPrefijo, true, true);

                        }
                    }
                    if (listFloorTypesActualizarParametro.Count > 0)
                    {
                        foreach (Element item in listFloorTypesActualizarParametro)
                        {
                            //eliminar parámetros en los suelos con nombre idStandardType
                            EliminarParametros(docui, item, txtSuffijoInterior, txtPrefijo, true, true);

                        }
                    }
                }
                else
                {
                    if (listFloorTypesActualizarParametro.Count > 0)
                    {
                        foreach (Element item in listFloorTypesActualizarParametro)
                        {
                            //eliminar parámetros en los suelos con nombre idStandardType
                            EliminarParametros(docui, item, txtSuffijoInterior, txtPrefijo, false, true);

                        }
                    }
                }

            }
            // One transaction per parameter name, each covering every listed element of all four
            // lists.
            foreach (string nombreParametro in parametersDistintos)
            {
                using (Transaction t = new Transaction(docui.Document))
                {
                    t.Start("Create parameters");
                    if (listWallTypesActualizarParametroExterior.Count > 0)
                    {
                        foreach (Element item in listWallTypesActualizarParametroExterior)
                        {
                            //Aplicamos los valores de los parámetros definidos para la capa q se sustituyoó en los tipos de Muros existentes en BBDD
                            if (parametrosValoresExternos.ContainsKey(nombreParametro))
                            {
                                string txtValorColumna = string.Empty;
                                parametrosValoresExternos.TryGetValue(nombreParametro, out txtValorColumna);
                                string[] texto = txtValorColumna.Split('|');

                                Element TryParam = docui.Document.GetElement(item.Id);
                                // Elements in the exterior wall list take only rows tagged
                                // Exterior. The value goes on the wall type, so every wall of that
                                // type receives it.
                                if ((texto[1].ToString() == "Exterior") && TryParam.Category.Id.IntegerValue == -2000011) //Exterior
                                {
                                    // cargamos el parámetro compartido

                                    Parameter p = (((Wall)TryParam).WallType).LookupParameter(nombreParametro);
                                    if (p != null)
                                    {
                                        // y establecemos su valor
                                        IxviRio.UpdateBIM.Core.ParametroCompartido.EstablecerValorParametro(p, TryParam, texto[0].ToString());
                                    }
                                }
                            }
                        }
                    }
                    if (listWallTypesActualizarParametroInterior.Count > 0)
                    {
                        foreach (Element item in listWallTypesActualizarParametroInterior)
                        {
                            //Aplicamos los valores de los parámetros definidos para la capa q se sustituyoó en los tipos de Muros existentes en BBDD
                            if (parametrosValoresExternos.ContainsKey(nombreParametro))
                            {
                                string txtValorColumna = string.Empty;
                                parametrosValoresExternos.TryGetValue(nombreParametro, out txtValorColumna);
                                string[] texto = txtValorColumna.Split('|');
                                Element TryParam = docui.Document.GetElement(item.Id);
                                // Elements in the interior wall list take only rows tagged
                                // Interior; a wall on both lists can therefore receive either kind
                                // of row.
                                if ((texto[1].ToString() == "Interior") && TryParam.Category.Id.IntegerValue == -2000011) //Interior
                                {

                                    // cargamos el parámetro compartido
                                    Parameter p = (((Wall)TryParam).WallType).LookupParameter(nombreParametro);
                                    if (p != null)
                                    {
                                        // y establecemos su valor
                                        IxviRio.UpdateBIM.Core.ParametroCompartido.EstablecerValorParametro(p, TryParam, texto[0].ToString());
                                    }
                                }
                            }


                        }
                    }
                    if (listFloorTypesActualizarParametro.Count > 0)
                    {
                        foreach (Element item in listFloorTypesActualizarParametro)
                        {
                            //Aplicamos los valores de los parámetors definidos para la capa q se sustituyo en los tipos de Suelos existentes en BBDD
                            if (parametrosValoresExternos.ContainsKey(nombreParametro))
                            {
                                string txtValorColumna = string.Empty;
                                parametrosValoresExternos.TryGetValue(nombreParametro, out txtValorColumna);
                                string[] texto = txtValorColumna.Split('|');
                                Element TryParam = docui.Document.GetElement(item.Id);
                                // Floors and roofs take the stored value whatever its face tag,
                                // checked by the category id the code pairs with the Floor or
                                // RoofBase cast.
                                if (TryParam.Category.Id.IntegerValue == -2000032)
                                {
                                    Parameter p = (((Floor)TryParam).FloorType).LookupParameter(nombreParametro);
                                    if (p != null)
                                    {
                                        // y establecemos su valor
                                        IxviRio.UpdateBIM.Core.ParametroCompartido.EstablecerValorParametro(p, TryParam, texto[0].ToString());
                                    }
                                }
                            }


                        }
                    }
                    if (listRoofTypesActualizarParametro.Count > 0)
                    {
                        foreach (Element item in listRoofTypesActualizarParametro)
                        {
                            //Aplicamos los valores de los parámetros definidos para la capa q se sustituyó en los tipos de Cubiertas existentes en BBDD
                            if (parametrosValoresExternos.ContainsKey(nombreParametro))
                            {

                                string txtValorColumna = string.Empty;
                                parametrosValoresExternos.TryGetValue(nombreParametro, out txtValorColumna);
                                string[] texto = txtValorColumna.Split('|');
                                Element TryParam = docui.Document.GetElement(item.Id);
                                if (TryParam.Category.Id.IntegerValue == -2000035)
                                {
                                    Parameter p = (((RoofBase)TryParam).RoofType).LookupParameter(nombreParametro);
                                    if (p != null)
                                    {
                                        // y establecemos su valor
                                        IxviRio.UpdateBIM.Core.ParametroCompartido.EstablecerValorParametro(p, TryParam, texto[0].ToString());
                                    }
                                }
                            }

                        }
                    }


                    t.Commit();
                }
            }

        }

        /// <summary>
        /// Empties parameters on the type of one wall, floor or roof by matching names against the
        /// manufacturer's interior suffix (txtinterior) and prefix (txtexterior). For walls, inicio
        /// false empties names ending with the suffix, and inicio true empties names starting with
        /// the prefix that do not contain the suffix. Floors and roofs have only the inicio true
        /// branch, and existe must be true for anything to happen.
        /// </summary>
        private static void EliminarParametros(UIDocument docui, Element item2, string txtinterior, string txtexterior, bool inicio, bool existe)
        {
            using (Transaction t = new Transaction(docui.Document))
            {
                t.Start("Create parameters");
                Element uv = docui.Document.GetElement(item2.Id);
                if (uv.Category.Id.IntegerValue == -2000011)
                {

                    WallType wt = (uv as Wall).WallType;
                    foreach (Parameter par in wt.Parameters)
                    {
                        string name = par.Definition.Name;
                        // Contains is checked before Substring, which guarantees the name is at
                        // least as long as the suffix. With a suffix S, a name ending in S passes,
                        // and one with S only in the middle fails the end test.
                        if (name.Contains(txtinterior) && !inicio && existe && name.Substring(name.Length - txtinterior.Length, txtinterior.Length) == txtinterior)
                        {
                            Parameter p = wt.LookupParameter(name);
                            if (p != null)
                            {
                                IxviRio.UpdateBIM.Core.ParametroCompartido.EstablecerValorParametro(p, uv, "");
                            }
                        }

                        // The prefix test reads from the start of the name, after Contains has
                        // guaranteed it is long enough.
                        if (name.Contains(txtexterior) && !name.Contains(txtinterior) && inicio && existe && name.Substring(0, txtexterior.Length) == txtexterior)
                        {
                            Parameter p = wt.LookupParameter(name);
                            if (p != null)
                            {
                                IxviRio.UpdateBIM.Core.ParametroCompartido.EstablecerValorParametro(p, uv, "");
                            }
                        }
                    }
                }
                if (uv.Category.Id.IntegerValue == -2000032)
                {

                    FloorType ft = (uv as Floor).FloorType;
                    foreach (Parameter par in ft.Parameters)
                    {
                        string name = par.Definition.Name;

                        // Floors use only the prefix rule, so with inicio false nothing is emptied
                        // on a floor type.
                        if (name.Contains(txtexterior) && !name.Contains(txtinterior) && inicio && existe && name.Substring(0, txtexterior.Length) == txtexterior)
                        {
                            Parameter p = ft.LookupParameter(name);
                            if (p != null)
                            {
                                IxviRio.UpdateBIM.Core.ParametroCompartido.EstablecerValorParametro(p, uv, "");
                            }
                        }
                    }
                }
                if (uv.Category.Id.IntegerValue == -2000035)
                {

                    RoofType rt = (uv as RoofBase).RoofType;
                    foreach (Parameter par in rt.Parameters)
                    {
                        string name = par.Definition.Name;
                        if (name.Contains(txtexterior) && !name.Contains(txtinterior) && inicio && existe && name.Substring(0, txtexterior.Length) == txtexterior)
                        {
                            Parameter p = rt.LookupParameter(name);
                            if (p != null)
                            {
                                IxviRio.UpdateBIM.Core.ParametroCompartido.EstablecerValorParametro(p, uv, "");
                            }
                        }
                    }
                }

                t.Commit();
            }
        }

        public static bool CargarMateriales(UIDocument docui, bool agruparxTipo, out List<DatosMaterial> ListMateriales, out List<DatosFabricante> ListFabricantes)
        {
            Document doc = docui.Document;
            bool res = false;
            // Preview images are requested at 100 by 100 and then scaled to a height of 100 by
            // EscalarImagen.
            System.Drawing.Size sizeImg = new System.Drawing.Size(100, 100);
            ListMateriales = new List<DatosMaterial>();
            ListFabricantes = new List<DatosFabricante>();
            try
            {
                List<Element> materials = GetMaterials(doc);
                // Areas are converted with the project's area display unit. GetMaterialArea
                // reports square feet, so 10.7639 becomes 1.00 in a square-metre project after
                // rounding to two decimals.
                FormatOptions fo = doc.GetUnits().GetFormatOptions(UnitType.UT_Area);
                DisplayUnitType dut = fo.DisplayUnits;

                DatosFabricante datosTodosFabricantes = new DatosFabricante() { Nombre = Core.Conversion.Idioma("Ver todos") };
                if (ListFabricantes.Find(a => a.Nombre == datosTodosFabricantes.Nombre) == null)
                {
                    ListFabricantes.Add(datosTodosFabricantes);
                }
                foreach (Element e in materials)
                {
                    // Only materials carrying the value read by GetAplVerFileMaterial are listed;
                    // all others are skipped.
                    string valor = GetAplVerFileMaterial(doc, e.Id);

                    if (!string.IsNullOrEmpty(valor))
                    {
                        // cargar material
                        Material mat = doc.GetElement(e.Id) as Material;

                        if (mat != null)
                        {
                            // The stored image is refreshed before the row is built when
                            // FamilyInteractions decides the material needs it.
                            if (FamilyInteractions.materialNecesitaActualizacion(doc, mat, valor))
                            {
                                FamilyInteractions.actualizarImagenMaterial(doc, mat, valor);
                            }

                            // Split on underscores; only part 0, the manufacturer id, is used in
                            // this method.
                            string[] datosValor = valor.Split('_');
                            DatosMaterial datosMaterial = new DatosMaterial();

                            // y a cargar valores del material                               
                            double entidadesArea = 0;
                            // areaUtilizada is reused for each element, while entidadesArea and
                            // numEntidades add up the rounded areas and counts over walls, roofs
                            // and floors for this material.
                            double areaUtilizada = 0;
                            int numEntidades = 0;

                            List<DatosEntidad> listaEntidades = new List<DatosEntidad>();
                            List<DatosTipoEntidad> lstTipoElemento = new List<DatosTipoEntidad>();

                            //Muros

                            FilteredElementCollector filtroMuros = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Walls);
                            List<Element> lstmuros = filtroMuros.ToList();
                            foreach (Element el in lstmuros)
                            {
                                // The wall collector is not limited to instances, so the Wall
                                // check below keeps only wall instances that use the material.
                                areaUtilizada = el.GetMaterialArea(e.Id, false);
                                if (areaUtilizada != 0 && el is Wall)
                                {
                                    // Grouped mode: the first wall of each type creates the type
                                    // row with count 1 and its area, and later walls of that type
                                    // add to it.
                                    if (agruparxTipo)
                                    {
                                        //muros por tipos
                                        WallType wall = doc.GetElement(el.GetTypeId()) as WallType;
                                        if (wall != null)
                                        {
                                            // Type rows are looked up by the type's integer id as
                                            // text; one list holds wall, roof and floor types,
                                            // whose ids are distinct within a document.
                                            DatosTipoEntidad objEntidad = lstTipoElemento.Find(a => a.Id == wall.Id.IntegerValue.ToString());
                                            if (objEntidad == null)
                                            {
                                                objEntidad = new DatosTipoEntidad()
                                                {
                                                    Id = wall.Id.IntegerValue.ToString(),
                                                    Tipo = Core.Conversion.Idioma("Muro"),
                                                    TipoFila = "TipoElemento",
                                                    Nombre = wall.Name,
                                                };
                                                // GetPreviewImage may return null, in which case the
                                                // type row has no image.
                                                System.Drawing.Image imgEntidad = wall.GetPreviewImage(sizeImg);
                                                if (imgEntidad != null)
                                                {
                                                    objEntidad.Imagen = EscalarImagen(imgEntidad, 100);
                                                }
                                                objEntidad.Entidades = 0;
                                                objEntidad.Superficie = 0;

                                                objEntidad.ListaEntidades = new List<DatosEntidad>();

                                                // objetos tipo muro
                                                DatosEntidad objSubEntidadEntidad = new DatosEntidad()
                                                {
                                                    Id = el.Id.IntegerValue.ToString(),
                                                    Tipo = Core.Conversion.Idioma("Muro"),
                                                    TipoFila = "Elemento",
                                                    Nombre = el.Name
                                                };
                                                Autodesk.Revit.DB.Level level = doc.GetElement(el.LevelId) as Level;
                                                if (level != null)
                                                {
                                                    objSubEntidadEntidad.Planta = level.Name;
                                                }
                                                objSubEntidadEntidad.Superficie = Math.Round(Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(areaUtilizada, dut), 2);
                                                if (objEntidad.ListaEntidades.Find(a => a.Id == objSubEntidadEntidad.Id) == null)
                                                {

                                                    IList<DatosCapasEstructura> cslayers;
                                                    // Face flags are worked out only for the wall that
                                                    // creates the type row, using LoadWallLayers with
                                                    // the wall's name and no transaction, so
                                                    // LoadWallLayers opens one itself. Later walls of
                                                    // the same type get no flags set.
                                                    LoadWallLayers(doc, objSubEntidadEntidad.Nombre, out cslayers, null);

                                                    List<int> layerOnMaterial = new List<int>();
                                                    // Rows are matched by material name and include the
                                                    // boundary rows, so the halves are counted on the
                                                    // row list. Example: 7 rows with the material at row
                                                    // 2 gives 2 < 7/2 = 3 and marks exterior only.
                                                    for (int i = 0; i < cslayers.Count; i++)
                                                    {
                                                        if (e.Name == cslayers[i].Material)
                                                        {
                                                            layerOnMaterial.Add(i);
                                                        }
                                                    }
                                                    // Two matching rows mark both faces and none marks
                                                    // neither; three or more leave the flags at their
                                                    // defaults.
                                                    if (layerOnMaterial.Count == 2)
                                                    {
                                                        objSubEntidadEntidad.Exterior = true;
                                                        objSubEntidadEntidad.Interior = true;
                                                    }
                                                    if (layerOnMaterial.Count == 0)
                                                    {
                                                        objSubEntidadEntidad.Exterior = false;
                                                        objSubEntidadEntidad.Interior = false;
                                                    }
                                                    if (layerOnMaterial.Count == 1)
                                                    {
                                                        if (layerOnMaterial[0] < cslayers.Count / 2)
                                                        {

                                                            objSubEntidadEntidad.Exterior = true;
                                                            objSubEntidadEntidad.Interior = false;
                                                        }
                                                        else
                                                        {
                                                            objSubEntidadEntidad.Exterior = false;
                                                            objSubEntidadEntidad.Interior = true;
                                                        }
                                                    }
                                                    objEntidad.ListaEntidades.Add(objSubEntidadEntidad);
                                                    // A new type row starts with this wall's count and
                                                    // area, replacing the zeros set above.
                                                    objEntidad.Entidades = 1;
                                                    objEntidad.Superficie = objSubEntidadEntidad.Superficie;
                                                    entidadesArea += objSubEntidadEntidad.Superficie;
                                                    numEntidades += 1;

                                                }
                                                if (lstTipoElemento.Find(a => a.Id == objEntidad.Id) == null)
                                                {
                                                    lstTipoElemento.Add(objEntidad);
                                                }

                                            }
                                            else
                                            {
                                                // An existing type row: the wall is added only if
                                                // its id is not listed yet, and then count and area
                                                // grow.
                                                DatosEntidad objSubEntidadEntidad = new DatosEntidad()
                                                {
                                                    Id = el.Id.IntegerValue.ToString(),
                                                    Tipo = Core.Conversion.Idioma("Muro"),
                                                    TipoFila = "Elemento",
                                                    Nombre = el.Name
                                                };

                                                Autodesk.Revit.DB.Level level = doc.GetElement(el.LevelId) as Level;
                                                if (level != null)
                                                {
                                                    objSubEntidadEntidad.Planta = level.Name;
                                                }
                                                objSubEntidadEntidad.Superficie = Math.Round(Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(areaUtilizada, dut), 2);
                                                if (objEntidad.ListaEntidades.Find(a => a.Id == objSubEntidadEntidad.Id) == null)
                                                {
                                                    objEntidad.Entidades += 1;
                                                    objEntidad.ListaEntidades.Add(objSubEntidadEntidad);
                                                    objEntidad.Superficie += objSubEntidadEntidad.Superficie;
                                                    entidadesArea += objSubEntidadEntidad.Superficie;
                                                    numEntidades += 1;
                                                }
                                            }


                                        }
                                    }
                                    else
                                    {
                                        //muros sin agrupar
                                        DatosEntidad objSubEntidadEntidad = new DatosEntidad()
                                        {
                                            Id = el.Id.IntegerValue.ToString(),
                                            Tipo = Core.Conversion.Idioma("Muro"),
                                            TipoFila = "Elemento",
                                            Nombre = el.Name
                                        };

                                        Autodesk.Revit.DB.Level level = doc.GetElement(el.LevelId) as Level;
                                        if (level != null)
                                        {
                                            objSubEntidadEntidad.Planta = level.Name;
                                        }
                                        objSubEntidadEntidad.Superficie = Math.Round(Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(areaUtilizada, dut), 2);
                                        // Flat mode lists each element once by id across walls,
                                        // roofs and floors.
                                        if (listaEntidades.Find(a => a.Id == objSubEntidadEntidad.Id) == null)
                                        {
                                            listaEntidades.Add(objSubEntidadEntidad);
                                            entidadesArea += objSubEntidadEntidad.Superficie;
                                            numEntidades += 1;
                                        }
                                    }
                                }
                            }


                            //Cubiertas

                            filtroMuros = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Roofs);
                            // Roofs reuse the wall collector variables and follow the same grouped
                            // or flat rules, but get no face flags.
                            lstmuros = filtroMuros.ToList();
                            foreach (Element el in lstmuros)
                            {
                                areaUtilizada = el.GetMaterialArea(e.Id, false);
                                if (areaUtilizada != 0 && el is RoofBase)
                                {
                                    if (agruparxTipo)
                                    {
                                        //cubiertas por tipos
                                        RoofType wall = doc.GetElement(el.GetTypeId()) as RoofType;
                                        if (wall != null)
                                        {
                                            DatosTipoEntidad objEntidad = lstTipoElemento.Find(a => a.Id == wall.Id.IntegerValue.ToString());
                                            if (objEntidad == null)
                                            {
                                                objEntidad = new DatosTipoEntidad()
                                                {
                                                    Id = wall.Id.IntegerValue.ToString(),
                                                    Tipo = Core.Conversion.Idioma("Cubierta"),
                                                    TipoFila = "TipoElemento",
                                                    Nombre = wall.Name,
                                                };
                                                System.Drawing.Image imgEntidad = wall.GetPreviewImage(sizeImg);
                                                if (imgEntidad != null)
                                                {
                                                    objEntidad.Imagen = EscalarImagen(imgEntidad, 100);
                                                }
                                                objEntidad.Entidades = 0;
                                                objEntidad.Superficie = 0;

                                                objEntidad.ListaEntidades = new List<DatosEntidad>();

                                                // objetos tipo cubierta
                                                DatosEntidad objSubEntidadEntidad = new DatosEntidad()
                                                {
                                                    Id = el.Id.IntegerValue.ToString(),
                                                    Tipo = Core.Conversion.Idioma("Cubierta"),

                                                    TipoFila = "Elemento",
                                                    Nombre = el.Name
                                                };

                                                Autodesk.Revit.DB.Level level = doc.GetElement(el.LevelId) as Level;
                                                if (level != null)
                                                {
                                                    objSubEntidadEntidad.Planta = level.Name;
                                                }
                                                objSubEntidadEntidad.Superficie = Math.Round(Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(areaUtilizada, dut), 2);
                                                if (objEntidad.ListaEntidades.Find(a => a.Id == objSubEntidadEntidad.Id) == null)
                                                {
                                                    objEntidad.ListaEntidades.Add(objSubEntidadEntidad);
                                                    objEntidad.Entidades = 1;
                                                    objEntidad.Superficie = objSubEntidadEntidad.Superficie;
                                                    entidadesArea += objSubEntidadEntidad.Superficie;
                                                    numEntidades += 1;
                                                }
                                                if (lstTipoElemento.Find(a => a.Id == objEntidad.Id) == null)
                                                {
                                                    lstTipoElemento.Add(objEntidad);
                                                }

                                            }
                                            else
                                            {
                                                DatosEntidad objSubEntidadEntidad = new DatosEntidad()
                                                {
                                                    Id = el.Id.IntegerValue.ToString(),
                                                    Tipo = Core.Conversion.Idioma("Cubierta"),

                                                    TipoFila = "Elemento",
                                                    Nombre = el.Name
                                                };

                                                Autodesk.Revit.DB.Level level = doc.GetElement(el.LevelId) as Level;
                                                if (level != null)
                                                {
                                                    objSubEntidadEntidad.Planta = level.Name;
                                                }
                                                objSubEntidadEntidad.Superficie = Math.Round(Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(areaUtilizada, dut), 2);
                                                if (objEntidad.ListaEntidades.Find(a => a.Id == objSubEntidadEntidad.Id) == null)
                                                {
                                                    objEntidad.Entidades += 1;
                                                    objEntidad.ListaEntidades.Add(objSubEntidadEntidad);
                                                    objEntidad.Superficie += objSubEntidadEntidad.Superficie;
                                                    entidadesArea += objSubEntidadEntidad.Superficie;
                                                    numEntidades += 1;
                                                }
                                            }


                                        }
                                    }
                                    else
                                    {
                                        //cubiertas sin agrupar
                                        DatosEntidad objSubEntidadEntidad = new DatosEntidad()
                                        {
                                            Id = el.Id.IntegerValue.ToString(),
                                            Tipo = Core.Conversion.Idioma("Cubierta"),
                                             TipoFila = "Elemento",
                                            Nombre = el.Name
                                        };

                                        Autodesk.Revit.DB.Level level = doc.GetElement(el.LevelId) as Level;
                                        if (level != null)
                                        {
                                            objSubEntidadEntidad.Planta = level.Name;
                                        }
                                        objSubEntidadEntidad.Superficie = Math.Round(Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(areaUtilizada, dut), 2);
                                        if (listaEntidades.Find(a => a.Id == objSubEntidadEntidad.Id) == null)
                                        {
                                            listaEntidades.Add(objSubEntidadEntidad);
                                            entidadesArea += objSubEntidadEntidad.Superficie;
                                            numEntidades += 1;
                                        }
                                    }
                                }
                            }

                            //Suelos

                            filtroMuros = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Floors);
                            // Floors follow the same steps as roofs, with "Suelo" as the
                            // translated kind.
                            lstmuros = filtroMuros.ToList();
                            foreach (Element el in lstmuros)
                            {
                                areaUtilizada = el.GetMaterialArea(e.Id, false);
                                if (areaUtilizada != 0 && el is Floor)
                                {
                                    if (agruparxTipo)
                                    {
                                        //suelos por tipos
                                        FloorType wall = doc.GetElement(el.GetTypeId()) as FloorType;
                                        if (wall != null)
                                        {
                                            DatosTipoEntidad objEntidad = lstTipoElemento.Find(a => a.Id == wall.Id.IntegerValue.ToString());
                                            if (objEntidad == null)
                                            {
                                                objEntidad = new DatosTipoEntidad()
                                                {
                                                    Id = wall.Id.IntegerValue.ToString(),
                                                    Tipo = Core.Conversion.Idioma("Suelo"),

                                                    TipoFila = "TipoElemento",
                                                    Nombre = wall.Name,
                                                };
                                                System.Drawing.Image imgEntidad = wall.GetPreviewImage(sizeImg);
                                                if (imgEntidad != null)
                                                {
                                                    objEntidad.Imagen = EscalarImagen(imgEntidad, 100);
                                                }
                                                objEntidad.Entidades = 0;
                                                objEntidad.Superficie = 0;

                                                objEntidad.ListaEntidades = new List<DatosEntidad>();

                                                // objetos tipo suelo
                                                DatosEntidad objSubEntidadEntidad = new DatosEntidad()
                                                {
                                                    Id = el.Id.IntegerValue.ToString(),
                                                    Tipo = Core.Conversion.Idioma("Suelo"),

                                                    TipoFila = "Elemento",
                                                    Nombre = el.Name
                                                };
                                                Autodesk.Revit.DB.Level level = doc.GetElement(el.LevelId) as Level;
                                                if (level != null)
                                                {
                                                    objSubEntidadEntidad.Planta = level.Name;
                                                }
                                                objSubEntidadEntidad.Superficie = Math.Round(Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(areaUtilizada, dut), 2);
                                                if (objEntidad.ListaEntidades.Find(a => a.Id == objSubEntidadEntidad.Id) == null)
                                                {
                                                    objEntidad.ListaEntidades.Add(objSubEntidadEntidad);
                                                    objEntidad.Entidades = 1;
                                                    objEntidad.Superficie = objSubEntidadEntidad.Superficie;
                                                    entidadesArea += objSubEntidadEntidad.Superficie;
                                                    numEntidades += 1;
                                                }
                                                if (lstTipoElemento.Find(a => a.Id == objEntidad.Id) == null)
                                                {
                                                    lstTipoElemento.Add(objEntidad);
                                                }

                                            }
                                            else
                                            {
                                                DatosEntidad objSubEntidadEntidad = new DatosEntidad()
                                                {
                                                    Id = el.Id.IntegerValue.ToString(),
                                                    Tipo = Core.Conversion.Idioma("Suelo"),

                                                    TipoFila = "Elemento",
                                                    Nombre = el.Name
                                                };

                                                Autodesk.Revit.DB.Level level = doc.GetElement(el.LevelId) as Level;
                                                if (level != null)
                                                {
                                                    objSubEntidadEntidad.Planta = level.Name;
                                                }
                                                objSubEntidadEntidad.Superficie = Math.Round(Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(areaUtilizada, dut), 2);
                                                if (objEntidad.ListaEntidades.Find(a => a.Id == objSubEntidadEntidad.Id) == null)
                                                {
                                                    objEntidad.Entidades += 1;
                                                    objEntidad.ListaEntidades.Add(objSubEntidadEntidad);
                                                    objEntidad.Superficie += objSubEntidadEntidad.Superficie;
                                                    entidadesArea += objSubEntidadEntidad.Superficie;
                                                    numEntidades += 1;
                                                }
                                            }


                                        }
                                    }
                                    else
                                    {
                                        //suelos sin agrupar
                                        DatosEntidad objSubEntidadEntidad = new DatosEntidad()
                                        {
                                            Id = el.Id.IntegerValue.ToString(),
                                            Tipo = Core.Conversion.Idioma("Suelo"),

                                            TipoFila = "Elemento",
                                            Nombre = el.Name
                                        };

                                        Autodesk.Revit.DB.Level level = doc.GetElement(el.LevelId) as Level;
                                        if (level != null)
                                        {
                                            objSubEntidadEntidad.Planta = level.Name;
                                        }
                                        objSubEntidadEntidad.Superficie = Math.Round(Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(areaUtilizada, dut), 2);
                                        if (listaEntidades.Find(a => a.Id == objSubEntidadEntidad.Id) == null)
                                        {
                                            listaEntidades.Add(objSubEntidadEntidad);
                                            entidadesArea += objSubEntidadEntidad.Superficie;
                                            numEntidades += 1;
                                        }
                                    }
                                }
                            }

                            //Cargar materiales
                            string imgPath = GetMaterialImagePath(doc, e.Name);

                            // The image is loaded only when the path exists on disk; a missing or
                            // unreachable path leaves the material without an image.
                            if (imgPath != "" && File.Exists(imgPath))
                            {
                                System.Drawing.Image imgMaterial = System.Drawing.Image.FromFile(imgPath);
                                datosMaterial.Imagen = EscalarImagen(imgMaterial, 100);
                            }
                            datosMaterial.Nombre = e.Name;
                            datosMaterial.Id = e.Id.ToString();
                            datosMaterial.TipoFila = "Material";
                            datosMaterial.Entidades = numEntidades;
                            datosMaterial.Superficie = entidadesArea;
                            if (datosValor.Length > 0)
                            {
                                //relacionamos tod0 con el fabricante
                                string query = "SELECT Name, IdImage FROM Manufacturer WHERE Id = '" + EscaparSql(datosValor[0].ToString()) + "'";
                                // Part 0 names the manufacturer row read here; the reader is
                                // disposed by using.
                                using (SqlDataReader readerParametro = Core.AppCore.BdMelvilia.EjecutarConsulta(query))
                                {
                                    // Se recorren todos los resultados de la consulta
                                    if (readerParametro != null)
                                    {
                                        while (readerParametro.Read())
                                        {
                                            DatosFabricante objFabricante = new DatosFabricante()
                                            {
                                                Id = datosValor[0].ToString(),
                                                Nombre = (string)readerParametro["Name"]
                                            };
                                            object idImage = readerParametro["IdImage"];
                                            Guid value;
                                            // IdImage may be DBNull, empty or not a Guid; only a
                                            // parsable Guid loads the image through
                                            // Core.Consultas.getImage.
                                            if (idImage != null && idImage.ToString() != "" && Guid.TryParse(idImage.ToString(), out value))
                                            {
                                                objFabricante.Imagen = IxviRio.UpdateBIM.Core.Consultas.getImage(value);
                                            }


                                            // If the query returns several rows, the material
                                            // keeps the last manufacturer name.
                                            datosMaterial.Fabricante = objFabricante.Nombre;
                                            if (ListFabricantes.Find(a => a.Nombre == objFabricante.Nombre) == null)
                                            {
                                                ListFabricantes.Add(objFabricante);
                                            }
                                        }
                                    }
                                }
                            }

                            datosMaterial.ListaEntidades = listaEntidades;
                            datosMaterial.ListaTiposEntidades = lstTipoElemento;
                            // Materials are keyed by element id text, so each appears once.
                            if (ListMateriales.Find(a => a.Id == datosMaterial.Id) == null)
                            {
                                ListMateriales.Add(datosMaterial);
                            }

                        }
                    }
                }
                // res is set before the view refresh, so if RefreshActiveView throws, the catch
                // still returns true.
                res = true;
                //RefreshActiveView
                docui.RefreshActiveView();
            }
            catch (Exception)
            {
            }
            return res;
        }

        public static void SelectElement(UIDocument activeUIDoc, string Id)
        {
            try
            {
                // Parses the text as an integer element id; non-numeric text or an unknown id is
                // swallowed and nothing is selected.
                ElementId id = new ElementId(Convert.ToInt32(Id));
                SelectElement(activeUIDoc, (activeUIDoc.Document.GetElement(id)));
            }
            catch(Exception)
            {
            }
        }

        public static void SelectElement(UIDocument activeUIDoc, ElementId elemId)
        {
            try
            {
                // Resolves the id to an element and hands it to the overload that sets the
                // selection; a failed lookup is swallowed.
                SelectElement(activeUIDoc, (activeUIDoc.Document.GetElement(elemId)));
            }
            catch
            {
            }
        }

        /// <summary>
        /// For each manufacturer parameter name, finds the first shared parameter element of that
        /// name and removes its binding from the document, one transaction per name. Only bindings
        /// are removed; the shared parameter elements stay in the document.
        /// </summary>
        public static bool BorrarParametrosFabricante(UIDocument docui, string idFabricante)
        {
            bool respuesta = false;
            Document doc = docui.Document;
            // Same name query as PonerParametros, so interior-wall parameter names are unbound
            // too.
            string queryParametersInteriorExterior = "SELECT Name FROM Parameter_Manufacturer WHERE IdManufacturer = '" + EscaparSql(idFabricante) + "' UNION SELECT pmmi.Name FROM Parameter_Manufacturer_MuroInterior pmmi INNER JOIN Parameter_Manufacturer ON pmmi.guidParameterFile_Parameter = Parameter_Manufacturer.guidParameterFile WHERE IdManufacturer = '" + EscaparSql(idFabricante) + "'";
            DataTable dt = new DataTable();
            dt = Core.Conexiones.ConsultaSql(queryParametersInteriorExterior);
            if (dt != null && dt.Rows.Count > 0)
            {

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    string nombreParametroDistinto = dt.Rows[i].ItemArray[0].ToString();

                    //limpieza de elementos
                    List<ElementId> elemsToDelete = new List<ElementId>();
                    using (Transaction t = new Transaction(doc))
                    {
                        t.Start("Delete parameters");
                        FilteredElementCollector collector =
                        new FilteredElementCollector(doc).WhereElementIsNotElementType();
                        // OfClass narrows the collector in place, so the foreach below sees shared
                        // parameter elements only.
                        collector.OfClass(typeof(SharedParameterElement));

                        List<Definition> lstDefinition = new List<Definition>();
                        foreach (Element element in collector)
                        {
                            // Prevent duplicates
                            if (element.Name == nombreParametroDistinto)
                            {
                                SharedParameterElement sharedParameterElement = element as SharedParameterElement;
                                Definition definition = sharedParameterElement.GetDefinition();
                                if (!lstDefinition.Contains(definition))
                                {
                                    lstDefinition.Add(definition);
                                    elemsToDelete.Add(sharedParameterElement.Id);
                                    break;
                                }
                            }
                        }
                        foreach (Definition definition in lstDefinition)
                        {
                            // Each removal runs inside the transaction opened for this name and is
                            // committed with it.
                            doc.ParameterBindings.Remove(definition);
                        }
                        t.Commit();
                    }
                }
            }

            return respuesta;
        }

        /// <summary>
        /// Seleccionar elemento en el dibujo
        /// </summary>
        /// <param name="activeUIDoc">documento activo</param>
        /// <param name="elem">elemento a seleccionar</param>
        public static void SelectElement(UIDocument activeUIDoc, Element elem)
        {
            try
            {
                ICollection<ElementId> ids = new List<ElementId>() { elem.Id };

                // Sets the selection, brings it into view and refreshes. A null element throws on
                // elem.Id, which is swallowed, leaving the selection as it was.
                activeUIDoc.Selection.SetElementIds(ids);
                activeUIDoc.ShowElements(ids);
                activeUIDoc.RefreshActiveView();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Asks the user to pick one wall, floor or roof, shows FrmCargarAcabado for it, applies
        /// the chosen layer change, and then binds and fills the catalogue parameters of idTipo on
        /// the picked element. The thickness comes from the manufacturer's thickness parameter in
        /// SQL and defaults to 10 when none is found. Exceptions are rethrown.
        /// </summary>
        public static void AplicarASolucionConstructiva(UIApplication uiapp, string Name, Guid idTipo)
        {
            try
            {
                //obtenemos el valor del grosor desde la BBDD como string (Ej: "0 cm")
                double txtValorGrosor = 10;
                // Reads the value of the parameter whose name the manufacturer lists as
                // Thickness_Parameter for this tipo.
                DataTable dt = Core.Conexiones.ConsultaSql("SELECT Parameter_Tipos.Valor FROM Tipos INNER JOIN Parameter_Tipos ON Tipos.Id = Parameter_Tipos.IdTipo LEFT JOIN Parameter_Manufacturer ON Parameter_Tipos.IdParameter_Manufacturer = Parameter_Manufacturer.Id LEFT JOIN Manufacturer ON Parameter_Manufacturer.IdManufacturer = Manufacturer.Id WHERE Manufacturer.Thickness_Parameter = Parameter_Manufacturer.Name AND Tipos.Id = '" + idTipo + "'");
                if (dt != null && dt.Rows.Count > 0)
                {

                    string grosor = dt.Rows[0].ItemArray[0].ToString();
                    // Only the text before the first space is parsed, so "15 mm" gives 15. A value
                    // without a space, or one that starts with a space, keeps the default 10.
                    int index = grosor.IndexOf(' ');
                    if (index > 0)
                    {
                        grosor = grosor.Substring(0, index);
                        txtValorGrosor = Convert.ToDouble(grosor);
                    }
                }

                //obtenemos el valor de Función
                string txtFuncion = "Finish2";
                FormatOptions en = uiapp.ActiveUIDocument.Document.GetUnits().GetFormatOptions(UnitType.UT_Length);
                // The divisors read the database figure as millimetres and turn it into the
                // display unit: 15 gives 0.015 in metres, 1.5 in centimetres, about 0.049 in feet
                // and about 0.59 in inches. Any other display unit, such as millimetres, leaves it
                // at 15. AddStructureLayer later converts from the display unit to internal units.
                if (en.DisplayUnits == (DisplayUnitType.DUT_METERS))
                {
                    txtValorGrosor /= 1000;
                }
                else if (en.DisplayUnits == (DisplayUnitType.DUT_CENTIMETERS))
                {
                    txtValorGrosor /= 10;
                }
                else if ((int)en.DisplayUnits == 236)
                {
                    // A display unit recognised only by its integer value is scaled like
                    // centimetres.
                    txtValorGrosor /= 10;
                }
                else if (en.DisplayUnits == (DisplayUnitType.DUT_DECIMAL_FEET))
                {
                    txtValorGrosor /= 304.8;
                }
                else if (en.DisplayUnits == (DisplayUnitType.DUT_DECIMAL_INCHES))
                {
                    txtValorGrosor /= 25.4;
                }
                ElementId selectedElementId = null;

                string tipoSeleccionado = "";
                string tipoEntidad = "";
                int idCategory = 0;
                SelectionFilter objSelectionFilter = new SelectionFilter();
                Reference refer = null;
                // PickObject throws when the user cancels; the empty catch leaves a null
                // reference, which ends in the warning below.
                try
                {
                    refer = uiapp.ActiveUIDocument.Selection.PickObject(ObjectType.Element, objSelectionFilter, Core.Conversion.Idioma("Selecciona una solución constructiva de tipo Muro, Suelo o Cubierta para usar el nuevo material añadido."));
                }
                catch
                {
                }

                if (refer != null)
                {
                    selectedElementId = refer.ElementId;
                    if (selectedElementId != null)
                    {
                        //validadores de solución
                        Wall Validarwt = uiapp.ActiveUIDocument.Document.GetElement(selectedElementId) as Wall;
                        // Checks wall, then floor, then roof; tipoSeleccionado uses the plural
                        // keys that AplicarCambioTipoElementoFormulario and the Create* helpers
                        // expect.
                        if (Validarwt != null)
                        {
                            tipoSeleccionado = "Muros";
                            tipoEntidad = Validarwt.WallType.Name;
                            idCategory = Validarwt.Category.Id.IntegerValue;
                        }
                        else
                        {
                            Floor Validarft = uiapp.ActiveUIDocument.Document.GetElement(selectedElementId) as Floor;
                            if (Validarft != null)
                            {
                                tipoSeleccionado = "Suelos";
                                tipoEntidad = Validarft.FloorType.Name;
                                idCategory = Validarft.Category.Id.IntegerValue;
                            }
                            else
                            {
                                RoofBase Validarrt = uiapp.ActiveUIDocument.Document.GetElement(selectedElementId) as RoofBase;
                                if (Validarrt != null)
                                {
                                    tipoSeleccionado = "Cubiertas";
                                    tipoEntidad = Validarrt.RoofType.Name;
                                    idCategory = Validarrt.Category.Id.IntegerValue;
                                }
                            }
                        }
                    }
                }

                // The form supplies the action, layer, core scaling and new type name; only an OK
                // result goes on to change anything.
                if (!string.IsNullOrEmpty(tipoSeleccionado))
                {
                    // crearmos el formulario, obteniendo el Id de la solución constructiva a modificar.
                    // el formulario cargará los datos necesarios.
                    using (FrmCargarAcabado ventana = new FrmCargarAcabado(uiapp, tipoSeleccionado, Name, tipoEntidad, txtFuncion, txtValorGrosor, selectedElementId, idTipo))
                    {
                        // mostramos ventana como modal para usuario.
                        System.Windows.Forms.DialogResult result = ventana.ShowDialog();

                        // validar que el usuario haya hecho click en aceptar
                        if (result == System.Windows.Forms.DialogResult.OK)
                        {
                            //procesar los datos elegidos en la ventana
                            if (AplicarCambioTipoElementoFormulario(uiapp, tipoSeleccionado, ventana.Tipo, Name, ventana.Accion, int.Parse(ventana.Capa), ventana.EscaladoNucleo, txtFuncion, txtValorGrosor, tipoEntidad, selectedElementId, ventana.NombreNuevo))
                            {
                                int caraMaterial = 1;
                                // && binds tighter than ||, so a layer index above 0 gives the
                                // interior face for any category, while EscaladoNucleo -1 does so
                                // only for walls.
                                if (tipoSeleccionado == "Muros" && ventana.EscaladoNucleo == -1 || Int32.Parse(ventana.Capa) > 0) //Escalado nucleo es Interior o material no es primero (en ambos el material es interior)
                                { caraMaterial = 0; } //material Interior                                                                                                                                   

                                // Parameters go on the originally picked element; when the action
                                // duplicated its type, that element already uses the new type.
                                AplicarParametrosSolucionConstructiva(selectedElementId, idTipo, uiapp, caraMaterial, idCategory);
                            }
                        }
                    }
                }
                else
                {
                    Core.Mensajes.MostrarAviso(Core.Conversion.Idioma("No ha seleccionado ninguna solución constructiva para aplicar el nuevo material importado al dibujo."));
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Writes idTipo's catalogue parameters to one element. A temporary shared parameter file
        /// is built for the chosen face and the application's shared parameter file is switched to
        /// it. Each parameter is bound as a type parameter in one transaction and values are set in
        /// a second. Then the previous shared parameter file is restored and the temporary file
        /// deleted. caraMaterial 0 selects the interior parameter set, any other value the regular
        /// one.
        /// </summary>
        private static void AplicarParametrosSolucionConstructiva(ElementId obj, Guid idTipo, UIApplication uiapp, int caraMaterial, int idCategory)
        {
			List<ParameterManufacturer> listaParametrosManufacturer;
            //crear ruta parámetros compartidos
            Parameters.Parameters_Manufacturer_Fichero pmf = new Parameters.Parameters_Manufacturer_Fichero(idTipo);
            try
            {
				// The returned path's file name is parsed as a Guid, the parameter file id used in
				// the selection below; an empty path skips the whole method.
				string ruta = pmf.Crear(caraMaterial);
                    string sharedParameterFileName = string.Empty;
                if(!string.IsNullOrEmpty(ruta))
                {
					if (caraMaterial == 0)
					{
						cParameterManufacturer.SelectParameterTipoInterior(out listaParametrosManufacturer, Guid.Parse(Path.GetFileNameWithoutExtension(ruta)), idTipo);
					}
					else
					{
						cParameterManufacturer.SelectParameterTipo(out listaParametrosManufacturer, Guid.Parse(Path.GetFileNameWithoutExtension(ruta)), idTipo);
					}

                    if (listaParametrosManufacturer.Count > 0)
                    { 
                        // The current file name is saved only when it differs from the temporary
                        // one, and only a saved name is restored later.
                        if(pmf.Ruta != uiapp.Application.SharedParametersFilename)
                    {
                        sharedParameterFileName = uiapp.Application.SharedParametersFilename;
                    }
				    // OpenSharedParameterFile reads whatever file SharedParametersFilename points
				    // to, so the switch has to come first.
				    uiapp.Application.SharedParametersFilename = pmf.Ruta;
				    DefinitionFile spfile = uiapp.Application.OpenSharedParameterFile();
					// añadir parámetros en el documento..
				    using (Transaction trans = new Transaction(uiapp.ActiveUIDocument.Document))
				    {
                        // iniciar la capa de transacciones para escribir un documento de revit
						trans.Start("Create parameters");

                        // iterar parámetros
						foreach (ParameterManufacturer pm in listaParametrosManufacturer)
						{
                            // cargar las categorias del item
                            List<ParameterCategory> listPC;
                            // Catalogue categories for the parameter decide the binding; with
                            // none, the category of the picked element, passed as idCategory, is
                            // used.
                            cParameterCategory.SelectCategory(out listPC, pm.Id);

                            // cargar parámetro
                            Definitions definitions = spfile.Groups[pm.Grupo].Definitions;
						  
						   // bind. las categorias revit para el parámetro compartido
						   CategorySet catSet = uiapp.Application.Create.NewCategorySet();

						   // encontrar los tipos de almacen de la categoria buscada                          
						   FilteredElementCollector collector = new FilteredElementCollector(uiapp.ActiveUIDocument.Document).WhereElementIsElementType();

                            // buscar todas las categorias que se darán de alta, iterar las instancias de tipos de elemento
                            foreach (Element e in collector)
                            {
                                // si hemos categorias seleccionadas, seteamos un flag fuera del foreach :)
                                if (listPC.Count > 0)
                                    {
                                        // With catalogue categories, the categories of the element
                                        // types that match are added.
                                        foreach (ParameterCategory PC in listPC)
                                        {
                                            // Every element type in the document is visited, and
                                            // its category is inserted when it matches a catalogue
                                            // category id.
                                            if (e.Category != null && PC.IdRevitCategory == e.Category.Id.IntegerValue)
                                            {
                                                catSet.Insert(e.Category);
                                            }
                                        }
                                    }
									else
									{
                                        if (e.Category != null && e.Category.Id.IntegerValue == idCategory)
                                        {
                                            catSet.Insert(e.Category);
                                            // Without catalogue categories the first matching type
                                            // is enough, since only its category is needed.
                                            break;
                                        }
                                     }
								
							}

                            // generar bidding
                            TypeBinding typeBinding = uiapp.ActiveUIDocument.Document.Application.Create.NewTypeBinding(catSet);
							// The existing map is read here, so the insert and rebinding below
							// work on the document's current bindings.
							BindingMap map = uiapp.ActiveUIDocument.Document.ParameterBindings;

                            // alta de la bidding
                            bool inserted = map.Insert(definitions[pm.Name], typeBinding, BuiltInParameterGroup.PG_DATA);
							Definition existingParam = definitions[pm.Name];
                            // si no se insertó ya que el parámetro existe
                            if (!inserted)
                                {
                                    // iteramos los bindings del documento actual
                                    foreach (var map2 in map)
                                    {
                                        // si el bind contiene el parámetro a buscar
                                        if (map.Contains(existingParam))
                                        {
                                            // cargamos el binding para ese parámetro
                                            Binding binding = map[existingParam];
                                            // Only an existing type binding is rebuilt; an
                                            // instance binding found for the definition is left as
                                            // it is.
                                            if (binding != null && binding.GetType() == typeof(TypeBinding))
                                            {
                                                // cargamos las categorias a las que se hizo bind previamente
                                                CategorySet existingCats = ((TypeBinding)binding).Categories;

                                                // iteramos los elementos que pueden soportar bind de parámetros
                                                foreach (Element e in collector)
                                                {
                                                    // si hemos categorias seleccionadas, seteamos un flag fuera del foreach :)
                                                    if (listPC.Count > 0)
                                                        {
                                                            foreach (ParameterCategory PC in listPC)
                                                            {
                                                                if (e.Category != null && PC.IdRevitCategory == e.Category.Id.IntegerValue)
                                                                {
                                                                    catSet.Insert(e.Category);
                                                                }
                                                            }
                                                           // With catalogue categories, continue skips the
                                                           // AllowsBoundParameters branch, so only matching
                                                           // categories are added; without them, every category
                                                           // that allows bound parameters is added.
                                                           continue;
                                                        }
										if (e.Category != null && e.Category.AllowsBoundParameters) 			//validar que la categoria soporte bind de parámetros.
                                        {
                                            catSet.Insert(e.Category);
                                        }
                                    }
                                                // The old binding is removed and the definition
                                                // bound again with the enlarged category set; the
                                                // outer loop stops once the new insert succeeds.
                                                map.Remove(existingParam);
                                                typeBinding = uiapp.Application.Create.NewTypeBinding(catSet);
                                                if (map.Insert(existingParam, typeBinding, BuiltInParameterGroup.PG_DATA))
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
						}
						// Bindings are committed before values are written, so the second
						// transaction can find the parameters on the element or its type.
						trans.Commit();
					}
					
					// Cargar los datos de la instancia para escribir
					// parámetros compartidos..
					ElementId idRevit = new ElementId(obj.IntegerValue);
					// The element id is copied into a new ElementId with the same integer value
					// before the lookup.
					Element m = uiapp.ActiveUIDocument.Document.GetElement(idRevit);
					using (Transaction trans = new Transaction(uiapp.ActiveUIDocument.Document))
                    {
                        // iniciar capa de transacción para escribir datos
						trans.Start("Create parameters");
                        // iterar listado de parámetros de fabricante
						foreach (ParameterManufacturer pm in listaParametrosManufacturer)
						    {
                                // encontrar parámetro compartido por nombre
                                    Parameter existingPar = m.LookupParameter(pm.Name);
                                // si se ha encontrado con éxito
                                if (existingPar != null)
                                {
                                    // A parameter found on the element itself is set there;
                                    // otherwise the type of a floor, wall or roof is tried, chosen
                                    // by category id.
                                    ParametroCompartido.EstablecerValorParametro(existingPar, m, pm.Valor);
                                }
                                else
                                {
                                    // no se encuentra con el primero de familia,
                                    // probamos a cargarlo desde el tipo
                                    if (m.Category.Id.IntegerValue == -2000032)// el Id de Category para Floors es -2000032
                                    {
                                        existingPar = (m as Floor).FloorType.LookupParameter(pm.Name);
                                        // si se ha encontrado con éxito
                                        if (existingPar != null)
                                        {
                                            // asignar valor
                                            ParametroCompartido.EstablecerValorParametro(existingPar, m, pm.Valor);
                                        }

                                    }
                                    if (m.Category.Id.IntegerValue == -2000011) // el Id de Category para Wall es -2000011
                                    {
                                        existingPar = (m as Wall).WallType.LookupParameter(pm.Name);
                                        // si se ha encontrado con éxito
                                        if (existingPar != null)
                                        {
                                            // asignar valor
                                            ParametroCompartido.EstablecerValorParametro(existingPar, m, pm.Valor);
                                        }
                                    }
                                    if (m.Category.Id.IntegerValue == -2000035) // el Id de Category para RoofBase es -2000035  
                                    {
                                        existingPar = (m as RoofBase).RoofType.LookupParameter(pm.Name);
                                        // si se ha encontrado con éxito
                                        if (existingPar != null)
                                        {
                                            // asignar valor
                                            ParametroCompartido.EstablecerValorParametro(existingPar, m, pm.Valor);
                                        }
                                    }
                                }
						}
						trans.Commit();
					}
                    }


					// recuperar uri de fichero de parámetros compartidos
					if (string.IsNullOrEmpty(sharedParameterFileName) == false)
					{
						// Restoring and reopening the previous file happen before the temporary
						// file is deleted, and they are skipped when no file name was saved above.
						uiapp.Application.SharedParametersFilename = sharedParameterFileName;
						uiapp.Application.OpenSharedParameterFile();
					}

					// retirada del fichero parámetros compartidos temporal
					pmf.BorrarArchivoParametros();
                }
			}
            catch (Exception ex)
			{
                // Errors are shown through Core.Mensajes and not rethrown.
                Core.Mensajes.MostrarError(ex);
			}
        }

        /// <summary>
        /// Replaces MaterialAnterior with MaterialSeleccionado in the type named
        /// SolucionConstructiva, for the singular key in Entidad, using the new manufacturer's
        /// thickness. The tipo id found from the new material and manufacturer names goes on to the
        /// parameter steps. Exceptions are swallowed.
        /// </summary>
        public static void CambiarSolucionConstructiva(UIApplication uiapp, string MaterialAnterior, string MaterialSeleccionado, string SolucionConstructiva, string Entidad, string NombreFabricanteInicial, string NombreFabricanteFinal)
        {
            try
            {
                //obtenemos el valor del grosor desde la BBDD como string (Ej: "0 cm")
                double txtValorGrosor = 10;
                string idTipoUsado = string.Empty;
                // Without a material name or a final manufacturer name, the thickness stays 10 and
                // idTipoUsado stays empty.
                if (!string.IsNullOrEmpty(MaterialSeleccionado) && !string.IsNullOrEmpty(NombreFabricanteFinal))
                {
                    //Obtener idTipo del material sustituido para colocarlo posteriormente en un string de concatenación para los parámetros
                    DataTable dt = Core.Conexiones.ConsultaSql("SELECT Tipos.Id FROM Tipos INNER JOIN FamilyItem_Tipos ON Tipos.Id = FamilyItem_Tipos.IdTipos INNER JOIN FamilyItem ON FamilyItem_Tipos.IdFamilyItem = FamilyItem.Id INNER JOIN Manufacturer ON FamilyItem.IdManufacturer = Manufacturer.Id WHERE Tipos.name = N'" + EscaparSql(MaterialSeleccionado) + "' AND Manufacturer.Name = N'" + EscaparSql(NombreFabricanteFinal) + "'");
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        // When several tipos match the name and manufacturer, the first row
                        // returned is used.
                        idTipoUsado = dt.Rows[0].ItemArray[0].ToString();
                    }
                    if (!string.IsNullOrEmpty(idTipoUsado))
                    {
                        // Same thickness query as AplicarASolucionConstructiva, but keyed by the
                        // tipo id found above.
                        dt = Core.Conexiones.ConsultaSql("SELECT Parameter_Tipos.Valor FROM Tipos INNER JOIN Parameter_Tipos ON Tipos.Id = Parameter_Tipos.IdTipo LEFT JOIN Parameter_Manufacturer ON Parameter_Tipos.IdParameter_Manufacturer = Parameter_Manufacturer.Id LEFT JOIN Manufacturer ON Parameter_Manufacturer.IdManufacturer = Manufacturer.Id WHERE Manufacturer.Thickness_Parameter = Parameter_Manufacturer.Name AND Tipos.Id = '" + EscaparSql(idTipoUsado) + "'");
                        if (dt != null && dt.Rows.Count > 0)
                        {

                            string grosor = dt.Rows[0].ItemArray[0].ToString();
                            int index = grosor.IndexOf(' ');
                            if (index > 0)
                            {
                                grosor = grosor.Substring(0, index);
                                txtValorGrosor = Convert.ToDouble(grosor);
                            }
                        }
                    }
                }

                ElementId txtIdNuevo = GetMaterialId(uiapp.ActiveUIDocument.Document, MaterialSeleccionado);

                FormatOptions en = uiapp.ActiveUIDocument.Document.GetUnits().GetFormatOptions(UnitType.UT_Length);
                if (en.DisplayUnits == (DisplayUnitType.DUT_METERS))
                {
                    txtValorGrosor /= 1000;
                }
                else if (en.DisplayUnits == (DisplayUnitType.DUT_CENTIMETERS))
                {
                    txtValorGrosor /= 10;
                }
                else if ((int)en.DisplayUnits == 236)
                {
                    txtValorGrosor /= 10;
                }
                else if (en.DisplayUnits == (DisplayUnitType.DUT_DECIMAL_FEET))
                {
                    txtValorGrosor /= 304.8;
                }
                else if (en.DisplayUnits == (DisplayUnitType.DUT_DECIMAL_INCHES))
                {
                    txtValorGrosor /= 25.4;
                }
                // The thickness has gone through the same millimetre-based scaling as in
                // AplicarASolucionConstructiva before it is passed on.
                AplicarCambioTipoTodosElementos2(uiapp.ActiveUIDocument.Document, Entidad, MaterialAnterior, MaterialSeleccionado, SolucionConstructiva, txtValorGrosor, idTipoUsado, NombreFabricanteInicial, NombreFabricanteFinal);

            }
            catch
            {
            }
        }

        private static bool AplicarCambioTipoElementoFormulario(UIApplication uiapp, string entidad, string tipo, string nameAcabado, string Accion, int Capa, int EscaladoNucleo, string funcionAcabado, double grosorAcabado, string tipoEntidad, ElementId id, string nombreNuevo)
        {
            bool res = false;

            try
            {
                switch (Accion)
                {
                    case "Elemento":
                        if (AplicarCambioTipoElemento(uiapp.ActiveUIDocument.Document, entidad, tipo, nameAcabado, id, Capa, EscaladoNucleo, funcionAcabado, grosorAcabado, nombreNuevo))
                        {
                            res = true;
                        }
                        break;
                    case "Seleccionar":
                        if (SeleccionarElementos(uiapp, entidad, tipo, nameAcabado, tipoEntidad, Capa, EscaladoNucleo, funcionAcabado, grosorAcabado, nombreNuevo))
                        {
                            res = true;
                        }
                        break;
                    case "Todos":
                        if (AplicarCambioTipoTodosElementos(uiapp.ActiveUIDocument.Document, entidad, tipo, nameAcabado, tipoEntidad, Capa, EscaladoNucleo, funcionAcabado, grosorAcabado))
                        {
                            res = true;
                        }
                        break;
                }
            }
            catch
            {
                res = false;
            }

            return res;
        }

        /// <summary>
        /// Two stages: the type is duplicated and assigned in one committed transaction, then the
        /// layer edit runs through Add*Layers, which open their own. If nombreNuevo is already a
        /// type name, the first stage commits without a new type and the second stage reports the
        /// import error.
        /// </summary>
        private static bool AplicarCambioTipoElemento(Document doc, string entidad, string tipo, string nameAcabado, ElementId id, int Capa, int EscaladoNucleo, string funcionAcabado, double grosorAcabado, string nombreNuevo)
        {
            bool res = false;

            // transacción
			// encapsular en el using las transaciones que usan el modelo desde
			// una ventana externa a revit
			Transaction t = null;
            try
            {
                bool creado = false;
                RoofType newRoofType = null;
                FloorType newFloorType = null;
                WallType newWallType = null;

                using (t = new Transaction(doc))
                {
                    t.Start("CommandAplicarCambioTipoElemento");

                    // A null id skips the whole first stage, leaving creado false, so the method
                    // returns false without a message.
                    if (id != null)
                    {
                        switch (entidad)
                        {
                            case "Cubiertas":
                                CreateNewRoofType(doc, id, nombreNuevo, out newRoofType);
                                creado = true;
                                break;
                            case "Suelos":
                                CreateNewFloorType(doc, id, nombreNuevo, out newFloorType);
                                creado = true;
                                break;
                            case "Muros":
                                CreateNewWallType(doc, id, nombreNuevo, out newWallType);
                                creado = true;
                                break;
                        }

                        // si todo ha ido bien : confirmar
                        if (creado)
                        {
                            t.Commit();
                            res = true;
                        }
                        else
                        {
                            t.RollBack();
                        }
                    }
                }

                // si todo ha ido bien, continuar con solución constructiva
                if (creado)
                {
                    creado = false;
                    switch (entidad)
                    {
                        case "Cubiertas":
                            if (newRoofType != null)
                            {
                                // Add*Layers show their own errors and their result is not
                                // checked, so creado only records that a new type existed.
                                AddRoofLayers(doc, tipo, nameAcabado, newRoofType.Name, funcionAcabado, grosorAcabado, Capa, EscaladoNucleo);
                                creado = true;
                            }
                            break;
                        case "Suelos":
                            if (newFloorType != null)
                            {
                                AddFloorLayers(doc, tipo, nameAcabado, newFloorType.Name, funcionAcabado, grosorAcabado, Capa, EscaladoNucleo);
                                creado = true;
                            }
                            break;
                        case "Muros":
                            if (newWallType != null)
                            {
                                AddWallLayers(doc, tipo, nameAcabado, newWallType.Name, funcionAcabado, grosorAcabado, Capa, EscaladoNucleo);
                                creado = true;
                            }
                            break;
                    }
                    if (creado)
                    {
                        res = true;
                    }
                    else
                    {
                        Core.Mensajes.MostrarError(Core.Conversion.Idioma("Se ha producido un error al importar el acabado a la solución constructiva."));
                        res = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Core.Mensajes.MostrarError(ex.ToString());
                res = false;
            }
            finally
            {
                t.Dispose();
            }
            return res;
        }

        /// <summary>
        /// Lets the user pick several elements, duplicates their type under nombreNuevo in one
        /// transaction, and adds the layer to each created type. A cancelled pick or an empty pick
        /// rolls back and returns false.
        /// </summary>
        private static bool SeleccionarElementos(UIApplication uiapp, string entidad, string tipo, string nameAcabado, string tipoEntidad, int Capa, int EscaladoNucleo, string funcionAcabado, double grosorAcabado, string nombreNuevo)
        {
            bool res = false;

            // transacción
			// encapsular en el using las transaciones que usan el modelo desde
			// una ventana externa a revit
			Transaction t = null;
            try
            {
                List<ElementId> ids = new List<ElementId>();
                try
                {
                    // crear filtro para solo seleccionar soluciones constructivas
                    ISelectionFilter objSelectionFilter = new SelectionFilter();
                    // Cancelling PickObjects throws, and the catch leaves ids empty.
                    ids = uiapp.ActiveUIDocument.Selection.PickObjects(ObjectType.Element, objSelectionFilter, Core.Conversion.Idioma("Selecciona elementos del mismo tipo de solución constructiva para aplicar los cambios.")).Cast<Reference>().Select(r => r.ElementId).ToList();
                }
                catch
                {

                }

                bool creado = false;
                List<RoofType> listRoofType = new List<RoofType>();
                List<FloorType> listFloorType = new List<FloorType>();
                List<WallType> listWallType = new List<WallType>();

                using (t = new Transaction(uiapp.ActiveUIDocument.Document))
                {
                    t.Start("CommandSeleccionarElementos");
                    if (ids != null && ids.Count > 0)
                    {
                        switch (entidad)
                        {
                            case "Cubiertas":
                                CreateNewRoofTypes(uiapp.ActiveUIDocument.Document, ids, nombreNuevo, out listRoofType, tipoEntidad);
                                creado = true;
                                break;
                            case "Suelos":
                                CreateNewFloorTypes(uiapp.ActiveUIDocument.Document, ids, nombreNuevo, out listFloorType, tipoEntidad);
                                creado = true;
                                break;
                            case "Muros":
                                CreateNewWallTypes(uiapp.ActiveUIDocument.Document, ids, nombreNuevo, out listWallType, tipoEntidad);
                                creado = true;
                                break;
                        }
                    }

                    // si todo ha ido bien : confirmar
                    if (creado)
                    {
                        t.Commit();
                        res = true;
                    }
                    else
                    {
                        t.RollBack();
                    }
                }


                // si todo ha ido bien, continuar con solución constructiva
                if (creado)
                {
                    creado = false;
                    switch (entidad)
                    {
                        case "Cubiertas":
                            if (listRoofType.Count > 0)
                            {
                                foreach (RoofType r in listRoofType)
                                {
                                    AddRoofLayers(uiapp.ActiveUIDocument.Document, tipo, nameAcabado, r.Name, funcionAcabado, grosorAcabado, Capa, EscaladoNucleo);
                                }
                            }
                            // creado is set even when no type was created, so an empty list still
                            // reports success.
                            creado = true;
                            break;
                        case "Suelos":
                            if (listFloorType.Count > 0)
                            {
                                foreach (FloorType f in listFloorType)
                                {
                                    AddFloorLayers(uiapp.ActiveUIDocument.Document, tipo, nameAcabado, f.Name, funcionAcabado, grosorAcabado, Capa, EscaladoNucleo);
                                }
                            }
                            creado = true;
                            break;
                        case "Muros":
                            if (listWallType.Count > 0)
                            {
                                foreach (WallType w in listWallType)
                                {
                                    AddWallLayers(uiapp.ActiveUIDocument.Document, tipo, nameAcabado, w.Name, funcionAcabado, grosorAcabado, Capa, EscaladoNucleo);
                                }
                            }
                            creado = true;
                            break;
                    }
                    if (creado)
                    {
                        res = true;
                    }
                    else
                    {
                        Core.Mensajes.MostrarError(Core.Conversion.Idioma("Se ha producido un error al importar el acabado a la solución constructiva."));
                        res = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Core.Mensajes.MostrarError(ex.ToString());
                res = false;
            }
            finally
            {
                t.Dispose();
            }
            return res;
        }

        /// <summary>
        /// Edits the existing type named tipoEntidad directly, so every element of that type
        /// changes. No duplicate is made and no transaction is opened here, because Add*Layers open
        /// their own.
        /// </summary>
        private static bool AplicarCambioTipoTodosElementos(Document doc, string entidad, string tipo, string nameAcabado, string tipoEntidad, int Capa, int EscaladoNucleo, string funcionAcabado, double grosorAcabado)
        {
            bool res = false;

            try
            {
                bool creado = false;

                switch (entidad)
                {
                    case "Cubiertas":
                        if (!string.IsNullOrEmpty(tipoEntidad))
                        {
                            AddRoofLayers(doc, tipo, nameAcabado, tipoEntidad, funcionAcabado, grosorAcabado, Capa, EscaladoNucleo);
                            creado = true;
                        }
                        break;
                    case "Suelos":
                        if (!string.IsNullOrEmpty(tipoEntidad))
                        {
                            AddFloorLayers(doc, tipo, nameAcabado, tipoEntidad, funcionAcabado, grosorAcabado, Capa, EscaladoNucleo);
                            creado = true;
                        }
                        break;
                    case "Muros":
                        if (!string.IsNullOrEmpty(tipoEntidad))
                        {
                            AddWallLayers(doc, tipo, nameAcabado, tipoEntidad, funcionAcabado, grosorAcabado, Capa, EscaladoNucleo);
                            creado = true;
                        }
                        break;
                }

                if (creado)
                {
                    res = true;
                }
                else
                {
                    Core.Mensajes.MostrarError(Core.Conversion.Idioma("Se ha producido un error al importar el acabado a la solución constructiva."));
                }
            }
            catch (Exception ex)
            {
                Core.Mensajes.MostrarError(ex.ToString());
                res = false;
            }

            return res;
        }

        private static void AplicarCambioTipoTodosElementos2(Document doc, string entidad, string nameAcabadoAnterior, string nameAcabado, string tipoEntidad, double grosorAcabado, string idTipo, string nombreFabricanteInicial, string nombreFabricanteFinal)
        {
            try
            {
                bool creado = false;

                // Singular keys here ("Cubierta", "Suelo", "Muro") select the Change*Layers
                // methods; a plural key matches no case and shows the import error.
                switch (entidad)
                {
                    case "Cubierta":
                        if (string.IsNullOrEmpty(tipoEntidad) == false && ChangeRoofLayers(doc, nameAcabadoAnterior, nameAcabado, tipoEntidad, grosorAcabado, idTipo, nombreFabricanteInicial, nombreFabricanteFinal))
                        {
                            creado = true;
                        }
                        break;
                    case "Suelo":
                        if (string.IsNullOrEmpty(tipoEntidad) == false && ChangeFloorLayers(doc, nameAcabadoAnterior, nameAcabado, tipoEntidad, grosorAcabado, idTipo, nombreFabricanteInicial, nombreFabricanteFinal))
                        {
                            creado = true;
                        }
                        break;
                    case "Muro":
                        if (string.IsNullOrEmpty(tipoEntidad) == false && ChangeWallLayers(doc, nameAcabadoAnterior, nameAcabado, tipoEntidad, grosorAcabado, idTipo, nombreFabricanteInicial, nombreFabricanteFinal))
                        {
                            creado = true;
                        }
                        break;
                }

                if (!creado)
                {
                    Core.Mensajes.MostrarError(Core.Conversion.Idioma("Se ha producido un error al importar el acabado a la solución constructiva."));
                }
            }
            catch (Exception ex)
            {
                Core.Mensajes.MostrarError(ex.ToString());
            }
        }

        /// <summary>
        /// Función para escalar imágenes según la altura recibida sin afectar a la anchura
        /// </summary>
        /// <param name="image">Image Bytes</param>
        /// <param name="height">Altura deseada</param>
        /// <returns>Image Bytes</returns>
        public static System.Drawing.Image EscalarImagen(System.Drawing.Image image, int height)
        {
            // Scales both sides by the same ratio so the height becomes the requested value.
            // Example: 50x25 with height 100 gives ratio 4 and 200x100, and 400x200 gives ratio
            // 0.5 and 200x100. Any exception returns the input image unchanged.
            System.Drawing.Image res = image;

            try
            {
                // realizar proporción entre altura original y altura deseada
                double ratio = (double)height / (double)image.Height;

                // cálculo final de las proporciones a manejar
                int newWidth = (int)(image.Width * ratio);
                // Casting to int truncates, so a size that works out to 66.7 pixels becomes 66.
                int newHeight = (int)(image.Height * ratio);

                // crear nuevo lienzo para trabajar
                // con el bitmap y la imagen que recibimos
                System.Drawing.Image newImage = new System.Drawing.Bitmap(newWidth, newHeight);

                // trasladar imagen al lienzo
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(newImage))
                {
                    g.DrawImage(image, 0, 0, newWidth, newHeight);
                }

                // retornar imagen según nuestro lienzo
                res = newImage;
            }
            catch
            {
                res = image;
            }

            // respuesta
            return res;
        }

        /// <summary>
        /// Lists the catalogue parameters of the tipo named nombreTipo under the item id taken from
        /// part 1 of the element's version-file value. Returns true once the reader opens, even
        /// with no rows. A value without an underscore, or an empty one, returns false with an
        /// empty list.
        /// </summary>
        public static bool CargarAtributosTipo(Document doc, ElementId elementId, string nombreTipo, out List<DatosParametro> ListaAtributos)
        {
            bool res = false;
            ListaAtributos = new List<DatosParametro>();
            try
            {
                string valor = GetAplVerFileMaterial(doc, elementId);

                if (!string.IsNullOrEmpty(valor))
                {
                    // cargar material y a cargar valores del material                               
                    string[] datosValor = valor.Split('_');
                    if (datosValor.Length > 0)
                    {
                        //relacionamos tod0 con el fabricante
                        string query = "SELECT Parameters.Id, Parameters.Name, Parameters.Value FROM Parameters INNER JOIN Tipos_Parameters ON Parameters.Id = Tipos_Parameters.idParameter INNER JOIN FamilyItem_Tipos ON Tipos_Parameters.idTipo = FamilyItem_Tipos.IdTipos INNER JOIN Tipos ON Tipos.Id = Tipos_Parameters.idTipo WHERE FamilyItem_Tipos.IdFamilyItem = '" + EscaparSql(datosValor[1].ToString()) + "' AND Tipos.Name = '" + EscaparSql(nombreTipo) + "'";
                        using (SqlDataReader readerParametro = Core.AppCore.BdMelvilia.EjecutarConsulta(query))
                        {
                            // Se recorren todos los resultados de la consulta
                            if (readerParametro != null)
                            {
                                while (readerParametro.Read())
                                {
                                    DatosParametro objAtributo = new DatosParametro()
                                    {
                                        Id = (Guid)readerParametro["Id"],
                                        Nombre = (string)readerParametro["Name"],
                                        Valor = (string)readerParametro["Value"]
                                    };
                                    // Parameters are kept once per Id; the casts expect non-null
                                    // Id, Name and Value columns, and a DBNull ends the method
                                    // through the catch.
                                    if (ListaAtributos.Find(a => a.Id == objAtributo.Id) == null)
                                    {
                                        ListaAtributos.Add(objAtributo);
                                    }
                                }

                                res = true;
                            }
                        }
                    }
                }
            }
            catch
            {

            }
            return res;
        }

        public static string ValorAtributoTipo(Document doc, ElementId elementId, string nombreTipo, string nombreAtributo)
        {
            string res = "";
            try
            {
                List<DatosParametro> ListaAtributos;
                if (CargarAtributosTipo(doc, elementId, nombreTipo, out ListaAtributos))
                {
                    // The first attribute whose name matches exactly; an empty string is returned
                    // when none matches or loading failed.
                    DatosParametro atributo = ListaAtributos.Find(a => a.Nombre == nombreAtributo);
                    if (atributo != null)
                    {
                        res = atributo.Valor;
                    }
                }
            }
            catch
            {

            }
            return res;
        }

        public static List<Element> SelectionSystemElements(Document document)
        {
            List<Element> elementos = new List<Element>();
            // Every non-type element with a valid type id (-1 is Revit's invalid id) and a model
            // category, except those whose runtime type is exactly FamilyInstance.
            return elementos = new FilteredElementCollector(document).WhereElementIsNotElementType().ToElements().Where(e => e.GetTypeId() != null && e.GetTypeId().IntegerValue != -1 && e.Category != null && e.Category.CategoryType == CategoryType.Model && e.GetType() != typeof(FamilyInstance)).ToList();
        }
        public static List<FamilyInstance> SelectionFamilyInstance(Document document)
        {
            List<FamilyInstance> Fams = new List<FamilyInstance>();
            // Every FamilyInstance in the document; OfClass on the instance class leaves type
            // elements out.
            return Fams = new FilteredElementCollector(document).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().ToList();
        }
    }

    /// <summary>
    /// Permite llamar sobre el documento a las funciones de capas y tipos de Funciones (doc.CheckWallType(...)).
    /// </summary>
    static class FuncionesExtensiones
    {
        /// <summary>
        /// Each member forwards to the Funciones method of the same name with the document as first
        /// argument, adding no logic of its own.
        /// </summary>
        public static int ContarTodosElementos(this Document doc, string entidad, string tipoEntidad) => Funciones.ContarTodosElementos(doc, entidad, tipoEntidad);
        public static bool LoadFloorLayers(this Document doc, string Name, out IList<DatosCapasEstructura> layers) => Funciones.LoadFloorLayers(doc, Name, out layers);
        public static bool LoadRoofLayers(this Document doc, string Name, out IList<DatosCapasEstructura> layers) => Funciones.LoadRoofLayers(doc, Name, out layers);
        public static string GetMaterialImagePath(this Document doc, string Name) => Funciones.GetMaterialImagePath(doc, Name);
        public static bool CheckWallType(this Document doc, string WallTypeName) => Funciones.CheckWallType(doc, WallTypeName);
        public static bool CheckFloorType(this Document doc, string FloorTypeName) => Funciones.CheckFloorType(doc, FloorTypeName);
        public static bool CheckRoofType(this Document doc, string RoofTypeName) => Funciones.CheckRoofType(doc, RoofTypeName);
        public static bool ValidWallLayers(this Document doc, string tipo, string NombreMaterial, string Name, string Funcion, double Grosor, int Capa = -1, int EscaladoNucleo = 0) => Funciones.ValidWallLayers(doc, tipo, NombreMaterial, Name, Funcion, Grosor, Capa, EscaladoNucleo);
        public static bool ValidFloorLayers(this Document doc, string tipo, string NombreMaterial, string Name, string Funcion, double Grosor, int Capa = -1, int EscaladoNucleo = 0) => Funciones.ValidFloorLayers(doc, tipo, NombreMaterial, Name, Funcion, Grosor, Capa, EscaladoNucleo);
        public static bool ValidRoofLayers(this Document doc, string tipo, string NombreMaterial, string Name, string Funcion, double Grosor, int Capa = -1, int EscaladoNucleo = 0) => Funciones.ValidRoofLayers(doc, tipo, NombreMaterial, Name, Funcion, Grosor, Capa, EscaladoNucleo);
    }
}

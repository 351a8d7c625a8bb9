using Autodesk.Revit.DB;
using System;
using System.Text.RegularExpressions;

namespace IxviRio.UpdateBIM.Revit.Quarovia
{
    /// <summary>
    /// Esta clase implementa los métodos necesarios para modificar los parámetros Quarovia antes de
    /// exportar el GLB. Si hay una modificación de Nombre, se borran los parámetros Quarovia, ya que no
    /// están correctos.
    /// </summary>
    internal class ParametrosQuarovia
    {
        /// <summary>
        /// Esta función comprueba todos los parámetros de Quarovia para saber si son correctos antes de exportar 
        /// el fichero .GLB.
        /// </summary>
        /// <param name="elemType">Lo primero que hay que hacer es obtener el tipo del elemento que es del tipo
        /// ElementType</param>
        public static void ComprobarParametrosQuarovia(ElementType elemType)
        {
            // Nombre sin LOD
            string sNombre = ObtenerNombreSinLod(elemType.FamilyName);

            // Aquí se comprueban dos cosas:
            // 
            // 1.- El parámetro Nombre Quarovia no debe ser vacío.
            // 2.- El parámetro Nombre Quarovia debe coincidir con el nombre del objeto.
            string sNombreQuarovia = ObtenerValorComoStringPorGuid(elemType, Variables.Guid_Quarovia_DonaNombresNombre);
            if (string.IsNullOrEmpty(sNombreQuarovia))
            {
                // Si el valor está vacío, puede ser por dos motivos:
                //
                // 1.- No tiene valor.
                // 2.- Es un objeto que se ha creado con versiones anteriores de UpdateBIM y tiene un parámetro
                // compartido con el mismo nombre pero Guid distinto.
                //
                // Hay que comprobar primero el caso 1). Si no, hay que buscar si hay un parámetro compartido
                // valor en el parámetro que tenga el mismo nombre pero Guids son distintos.
                sNombreQuarovia = ObtenerValorComoStringDistintoGuid(elemType, Variables.Guid_Quarovia_DonaNombresNombre, "MDN_IDE_DonaNombresNombre");
            }
            // A stored name is cleared only when it is non-empty and differs from the expected
            // name, so an empty value never triggers clearing. For family "Caja-LOD2" and type
            // "Blanco" the expected name is "Caja-Blanco". A family name without a dash gives an
            // empty base, and the expected name becomes the type name with any "-LODn-" collapsed.
            if (!string.IsNullOrEmpty(sNombreQuarovia) && ((!string.IsNullOrEmpty(sNombre) && sNombreQuarovia != (sNombre + "-" + ((Autodesk.Revit.DB.Element)elemType).Name))
                || (string.IsNullOrEmpty(sNombre) && sNombreQuarovia != QuitarLOD(((Autodesk.Revit.DB.Element)elemType).Name))))
            {
                // The three values are blanked together on any mismatch. Setting a parameter
                // requires an open transaction on the element's document.
                EstablecerValorPorGuid(elemType, "MDN_IDE_DonaNombresID", "", Variables.Guid_Quarovia_DonaNombresId);
                EstablecerValorPorGuid(elemType, "MDN_IDE_DonaNombresNombre", "", Variables.Guid_Quarovia_DonaNombresNombre);
                EstablecerValorPorGuid(elemType, "MDN_IDE_DonaNombresTipoID", "", Variables.Guid_Quarovia_DonaNombresTipo);
            }
        }

        /// <summary>
        /// Only a LOD token between two dashes is replaced, so "A-LOD2-B" becomes "A-B" while a
        /// trailing "A-LOD2" stays as it is.
        /// </summary>
        public static string QuitarLOD(string name)
        {
            string sPatron = "-LOD\\d+-";
            string sResultado = Regex.Replace(name, sPatron, "-");

            return sResultado;
        }

        /// <summary>
        /// Función que obtiene el valor de un parámetro dependiendo de su Guid.
        /// </summary>
        /// <param name="element">Elemento del que se quiere obtener el valor de un parámetro.</param>
        /// <param name="guid">Variable Guid del parámetro.</param>
        /// <returns>Devuelve el valor del parámetro en string.</returns>
        public static string ObtenerValorComoStringPorGuid(Element element, Guid guid)
        {
            string sValue = null;
            foreach (Parameter param in element.Parameters)
            {
                try
                {
                    // Reading GUID throws for parameters that are not shared, and the empty catch
                    // skips them.
                    if (param != null && param.GUID.Equals(guid))
                    {
                        if (param.HasValue)
                        {
                            sValue = param.AsString();
                        }

                        // The search stops at the first Guid match even when it has no value, so
                        // later parameters are never consulted.
                        break;
                    }
                }
                catch (Exception)
                {
                }
            }
            // Null when no parameter has the Guid or the match holds no value.
            return sValue;
        }

        /// <summary>
        /// Función que comprueba si el parámetro que estamos buscando con nombre sNombre tiene el valor en el
        /// parámetro que estamos buscando y no en el parámetro con Guid Guid. Esta función se llama en caso
        /// que estemos buscando en un elemento con parámetros compartidos de versiones anteriores.
        /// Ellos siempre tienen Guids distintos.
        /// </summary>
        /// <param name="element">Elemento en el que buscamos.</param>
        /// <param name="guid">Guid del ya buscado y no encontrado.</param>
        /// <param name="nombreParam">Nombre del parámetro que estamos buscando.</param>
        /// <returns>Devuelve el valor del parámetro en string.</returns>
        public static string ObtenerValorComoStringDistintoGuid(Element element, Guid guid, string nombreParam)
        {
            string sValue = null;
            foreach (Parameter param in element.Parameters)
            {
                try
                {
                    // Unlike the Guid lookup, a same-named match without a value does not stop the
                    // search. The first one that has a value wins.
                    if (param != null && param.Definition.Name.Equals(nombreParam) && !param.GUID.Equals(guid))
                    {
                        if (param.HasValue)
                        {
                            sValue = param.AsString();
                            break;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            return sValue;
        }

        /// <summary>
        /// Función que establece el valor de un parámetro con el valor indicado, dependiendo de 
        /// su nombre.
        /// </summary>
        /// <param name="element">Elemento dónde está el parámetro que queremos cambiar.</param>
        /// <param name="sNombre">Nombre del parámetro</param>
        /// <param name="sValor">Valor a establecer al parámetro.</param>
        /// <param name="guid">Guid del parámetro.</param>
        public static void EstablecerValorPorGuid(Element element, string sNombre, string sValor, Guid guid)
        {
            // The match is by definition name alone, so every parameter with this name is set,
            // including legacy copies with another Guid.
            foreach (Parameter param in element.Parameters)
            {
                if (param.Definition.Name == sNombre)
                {
                    param.Set(sValor);
                }
            }
        }

        /// <summary>
        /// Esta función es la que se encarga de eliminar el LOD de un elemento. El nombre es con guiones.
        /// </summary>
        /// <param name="nombre">Nombre del elemento.</param>
        /// <returns>Nombre sin LOD.</returns>
        internal static string ObtenerNombreSinLodFamiliaSistema(string nombre)
        {
            string sPatron = "-LOD\\d+-";
            string sResultado = Regex.Replace(nombre, sPatron, "-");

            return sResultado;
        }

        /// <summary>
        /// Drops everything after the last dash, so "Caja-Mod-LOD3" gives "Caja-Mod". A name
        /// without a dash gives an empty string, and a null name throws.
        /// </summary>
        public static string ObtenerNombreSinLod(string texto)
        {
            char delimitador = '-'; // Delimitador, en este caso, el guión

            string[] partes = texto.Split(delimitador);

            // Eliminamos el último elemento del arreglo
            int longitudSinUltimoElemento = partes.Length - 1;

            // With no dash the array has one part, so zero parts are joined and the result is
            // empty.
            string textoSinUltimaParte = string.Join(delimitador.ToString(), partes, 0, longitudSinUltimoElemento);

            return textoSinUltimaParte;
        }
    }
}

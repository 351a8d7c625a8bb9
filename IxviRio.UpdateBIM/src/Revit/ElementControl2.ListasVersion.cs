/*
 * Shares three static string lists through the window class, visible to every instance, and
 * defines a generic wrapper holding one settable value.
 */
using System.Collections.Generic;
using System.Windows;


namespace IxviRio.UpdateBIM.Revit
{
    /// <summary>
    /// Lógica de interacción para ElementControl2.xaml
    /// </summary>
    public partial class ElementControl2 : Window
    {
        /// <summary>
        /// Static, so the contents outlive any single window instance.
        /// </summary>
        public static List<string> versionActualizar = new List<string>();
        public static List<string> versionActualizarParametros = new List<string>();
        public static List<string> versionActualizarMD5 = new List<string>();
    }
    public class Contenedor<T>
    {
        public Contenedor(T valor)
        {
            Valor = valor;
        }
        public T Valor { get; set; }
    }
}

/*
 * Reads the type names from the text file beside a family document, one per line, as the first
 * comma-separated column.
 */
using IxviRio.UpdateBIM.Manage.Model;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace IxviRio.UpdateBIM.Revit.ContentManager
{
    internal class UtilsCM
    {
        /// <summary>
        /// For DocumentRuta "C:\f\a.rfa" the file read is "C:\f\a.txt", and a line "TypeA,10,20"
        /// contributes "TypeA". A missing file or a null path gives an empty list; read errors are
        /// rethrown. A header line with a non-empty first column is included too.
        /// </summary>
        internal static List<string> ObtenerTiposdeTxt(ManageFamilyItem infoProyecto)

        {
            List<string> listTipos = new List<string>();

            string txtPath = System.IO.Path.ChangeExtension(infoProyecto.DocumentRuta, "txt");
            if (System.IO.File.Exists(txtPath))
            {
                try
                {
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(txtPath))
                    {
                        string line;
                        while ((line = sr.ReadLine()) != null)
                        {
                            // Dividir cada línea por comas para obtener las columnas
                            string[] columns = line.Split(',');
                            if (columns.Length > 0 && !string.IsNullOrEmpty(columns[0]))
                            {
                                listTipos.Add(columns[0]); // La primera columna
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    throw;
                }

            }
            return listTipos;

        }
    }

}

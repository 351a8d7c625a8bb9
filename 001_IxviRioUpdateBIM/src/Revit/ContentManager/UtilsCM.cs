/*
 * Reads a family's type names from a comma-separated text file kept beside its document, at the
 * same path with a .txt extension. The first field of each line becomes one type name. A missing
 * file gives an empty list, and read errors are passed on to the caller.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using System;
using System.Collections.Generic;
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Manage.Model;
using Utils = IxviRio.UpdateBIM.Revit.Utils.Utils;
using IO = System.IO;
namespace IxviRio.UpdateBIM.Revit.ContentManager
{
    internal class UtilsCM
    {
        internal static List<string> ObtenerTiposdeTxt(ManageFamilyItem infoProyecto) 
        {
            var listTiposTxt = new List<string>();

            // Example: "C:\Fam\12\silla.rfa" becomes "C:\Fam\12\silla.txt".
            var rutaTxt = IO.Path.ChangeExtension(infoProyecto.DocumentRuta, "txt");

            if (IO.File.Exists(rutaTxt)) 
            {
                try
                {
                    using (var archivo = new IO.StreamReader(rutaTxt))
                    {
                        string linea;
                        while ((linea = archivo.ReadLine()) != null)
                        {
                            var item = linea.Split(',');
                            if (item.Length > 0)
                            {
                                var tiponombre = item[0];
                                // Empty lines and lines that start with a comma give an empty
                                // first field and are skipped.
                                if (!string.IsNullOrEmpty(tiponombre))
                                {
                                    listTiposTxt.Add(tiponombre);
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }

            return listTiposTxt;
        }


    }
}

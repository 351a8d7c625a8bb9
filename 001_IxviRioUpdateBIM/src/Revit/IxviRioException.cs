/*
 * Exception that carries a message together with the Revit elements it concerns. The message is
 * kept only in Mensaje and is not passed to the base Exception, so Message keeps its default text.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System;
using Win = System.Windows.Controls;

namespace IxviRio.UpdateBIM.Revit
{
    internal class IxviRioException : Exception
    {
        private readonly string _mensaje;
        private readonly List<Element> _elementos;

        public string Mensaje => _mensaje;
        public List<Element> Elementos => _elementos;

        public IxviRioException(string mensaje, List<Element> elementos)
        {
            this._mensaje = mensaje;
            this._elementos = elementos;
        }
    }
}

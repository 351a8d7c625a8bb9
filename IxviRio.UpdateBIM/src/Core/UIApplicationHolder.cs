/*
 * Keeps one shared Revit UIApplication in a static field. Initialize must run first, or
 * GetUIApplication throws InvalidOperationException; a later Initialize replaces the stored value.
 */
using System;
using Autodesk.Revit.UI;

namespace IxviRio.UpdateBIM.Core
{
    public static class UIApplicationHolder
    {
        private static UIApplication _uiApp;

        public static void Initialize(UIApplication uiApp)
        {
            _uiApp = uiApp;
        }

        public static UIApplication GetUIApplication()
        {
            if (_uiApp == null)
                throw new InvalidOperationException("UIApplication no está inicializado.");
            return _uiApp;
        }
    }
}

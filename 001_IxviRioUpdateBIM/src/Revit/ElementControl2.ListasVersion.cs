/*
 * Holds three static string lists on the ElementControl2 window, each created empty when the class
 * is first used.
 */
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using IxviRio.UpdateBIM.Services.Service;
using Autodesk.Revit.DB;
using IxviRio.UpdateBIM.Services.Constants;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using IxviRio.UpdateBIM.Manage.Model;
using IxviRio.UpdateBIM.Core.Constants;

using IxviRio.UpdateBIM.Core.Model;
using IxviRio.UpdateBIM.Services.Update;
using IxviRio.UpdateBIM.WPF.Update.ManageParameters;
using Infragistics;
using Infragistics.Controls;
using IxviRio.UpdateBIM.WPF.Update;
using IxviRio.UpdateBIM.Manage.Services;

namespace IxviRio.UpdateBIM.Revit
{
    /// <summary>
    /// Lógica de interacción para ElementControl2.xaml
    /// </summary>
    public partial class ElementControl2 : Window
    {
        /// <summary>
        /// Being static, this list is shared by every ElementControl2 window and keeps its contents
        /// after a window closes; it starts empty rather than null.
        /// </summary>
        public static List<string> versionActualizar =new List<string>();
        /// <summary>
        /// A separate list from versionActualizar, so entries added here never appear there.
        /// </summary>
        public static List<string> versionActualizarParametros = new List<string>();
        /// <summary>
        /// The field is public and not readonly, so any code can replace the list as well as change
        /// its contents.
        /// </summary>
        public static List<string> versionActualizarMD5 = new List<string>();
    }

}

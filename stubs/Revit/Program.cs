// Stands in for Revit, the host program: loads the add-in as Revit does, and no more.
//   Revit.exe [DOCUMENT] [--addin PATH] [--select NAME]... [--run BUTTON] [--close-forms-after N]
// It reads the .addin manifest (default: IxviRio.UpdateBIM.addin beside Revit.exe), creates each
// application class it names and calls OnStartup with the Revit API stand-in's
// UIControlledApplication; raises ApplicationInitialized; opens DOCUMENT (a file in the stand-in's
// text format, stubs/RevitAPI/DB.Document.cs) or a new empty project, whose view activation raises
// ViewActivated; and raises Idling from a timer (DocumentChanged comes from the stand-in's
// transactions). A window shows the tabs, panels and buttons the add-in created (labels and
// tooltips); a click, or --run with a button's name, label or class name, runs the button's command
// class with its ExternalCommandData and prints the Result (--run then exits, with 0 if Succeeded).
// Below the ribbon, the active document's elements, one line each (category, family and type or
// name, id, class), as Revit's project browser lists them, refreshed when they change; selecting
// lines selects those elements, as a click in Revit's view does. --select NAME (repeatable: the name
// of elements placed in the model, or an element's id) selects before --run.
// --close-forms-after N closes every other form N seconds after it opened (2 by default under --run).
// Under Mono, start it through revit.sh, so that its process goes by the name Revit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitApplication = Autodesk.Revit.ApplicationServices.Application;

namespace RevitHost
{
  internal static class Program
  {
    private static UIApplication uiapp;
    private static bool enComando;
    private static readonly HashSet<string> avisados = new HashSet<string>();

    [STAThread]
    private static int Main(string[] args)
    {
      string addin = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IxviRio.UpdateBIM.addin"), documento = null, ejecutar = null;
      var seleccionar = new List<string>();
      double cerrarTras = -1;
      for (int i = 0; i < args.Length; i++)
      {
        if (args[i] == "--addin" && i + 1 < args.Length) addin = args[++i];
        else if (args[i] == "--run" && i + 1 < args.Length) ejecutar = args[++i];
        else if (args[i] == "--select" && i + 1 < args.Length) seleccionar.Add(args[++i]);
        else if (args[i] == "--close-forms-after" && i + 1 < args.Length) cerrarTras = double.Parse(args[++i], CultureInfo.InvariantCulture);
        else documento = args[i];
      }
      if (cerrarTras < 0 && ejecutar != null) cerrarTras = 2;
      System.Windows.Forms.Application.EnableVisualStyles();

      // The other forms (message boxes at start-up too): named when they open, closed after cerrarTras
      // seconds. Once started, Idling is raised on the same timer, except while a command runs.
      Form ventana = null;
      bool iniciado = false, terminado = false;
      var refrescar = new List<Action>();
      var abiertos = new Dictionary<Form, DateTime>();
      var reloj = new Timer { Interval = 250 };
      reloj.Tick += (s, e) =>
      {
        if (iniciado && !enComando) Lanzar("Idling", () => uiapp.RaiseIdling(), true);
        refrescar.ForEach(a => a());
        var formularios = System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f != ventana).ToList();
        foreach (Form f in formularios)
        {
          if (!abiertos.ContainsKey(f)) { abiertos[f] = DateTime.Now; Console.WriteLine("Formulario abierto: " + f.GetType().FullName + " «" + f.Text + "»"); }
          else if (cerrarTras >= 0 && (DateTime.Now - abiertos[f]).TotalSeconds >= cerrarTras) { Console.WriteLine("Cerrando " + f.GetType().FullName); f.Close(); }
        }
        if (terminado && formularios.Count == 0) ventana.Close();
      };
      reloj.Start();

      // Start-up: the add-ins of the manifest, then ApplicationInitialized, then the document.
      var app = new RevitApplication();
      var uictl = new UIControlledApplication(app);
      uiapp = new UIApplication(app);
      var aplicaciones = new List<IExternalApplication>();
      var manifiesto = new XmlDocument();
      manifiesto.Load(addin);
      foreach (XmlElement e in manifiesto.SelectNodes("/RevitAddIns/AddIn[@Type='Application']"))
      {
        string ensamblado = e["Assembly"].InnerText.Trim(), clase = e["FullClassName"].InnerText.Trim();
        if (!Path.IsPathRooted(ensamblado)) ensamblado = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(addin)), ensamblado);
        Console.WriteLine("Cargando " + e["Name"]?.InnerText + ": " + clase + " (" + ensamblado + ")");
        try
        {
          var externa = (IExternalApplication)Activator.CreateInstance(Assembly.LoadFrom(ensamblado).GetType(clase, true));
          aplicaciones.Add(externa);
          Console.WriteLine("OnStartup: " + externa.OnStartup(uictl));
        }
        catch (Exception ex) { Informar("OnStartup", ex); }
      }
      Lanzar("ApplicationInitialized", () => app.ControlledApplication.RaiseApplicationInitialized());
      Document doc = documento != null ? app.OpenDocumentFile(Path.GetFullPath(documento)) : app.NewProjectDocument(UnitSystem.Metric);
      Console.WriteLine("Documento: " + doc.Title + " (" + doc.Elements.Count() + " elementos)");
      Lanzar("ViewActivated", () => uiapp.ActivateDocument(doc));
      if (seleccionar.Count > 0)
      {
        var ids = doc.Elements.Where(e => seleccionar.Any(n => e.Id.IntegerValue.ToString() == n || (e.Name == n && !(e is ElementType)))).Select(e => e.Id).ToList();
        uiapp.ActiveUIDocument.Selection.SetElementIds(ids);
        Console.WriteLine("Seleccionados: " + string.Join(", ", ids.Select(id => doc.GetElement(id).Name + " (" + id.IntegerValue + ")")));
      }

      // The ribbon window.
      ventana = new Form { Text = "Revit - " + doc.Title, Width = 1000, Height = 600 };
      var pestanas = new TabControl { Dock = DockStyle.Top, Height = 150 };
      var ayuda = new ToolTip { ShowAlways = true };
      var botones = new List<PushButton>();
      foreach (string tab in uictl.RibbonTabNames)
      {
        var pagina = new TabPage(tab);
        var fila = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false, AutoScroll = true };
        foreach (RibbonPanel panel in uictl.GetRibbonPanels(tab))
        {
          var grupo = new GroupBox { Text = panel.Title, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
          var contenido = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Location = new System.Drawing.Point(6, 18) };
          foreach (RibbonItem item in panel.Contents)
          {
            if (item is PushButton pb)
            {
              var b = new Button { Height = 64, AutoSize = true };
              b.Click += (s, e) => Ejecutar(pb);
              refrescar.Add(() =>
              {
                if (b.Text != pb.ItemText) b.Text = pb.ItemText;
                if (b.Enabled != pb.Enabled) b.Enabled = pb.Enabled;
                if (ayuda.GetToolTip(b) != (pb.ToolTip ?? "")) ayuda.SetToolTip(b, pb.ToolTip);
              });
              contenido.Controls.Add(b);
              botones.Add(pb);
            }
            else contenido.Controls.Add(new Label { Width = 2, Height = 64, BorderStyle = BorderStyle.Fixed3D });
          }
          refrescar.Add(() => { if (grupo.Text != panel.Title) grupo.Text = panel.Title; if (grupo.Enabled != panel.Enabled) grupo.Enabled = panel.Enabled; });
          Console.WriteLine("Cinta «" + tab + "», panel «" + panel.Title + "»: " + string.Join(", ", panel.Contents.Select(i => i is PushButton ? i.Name : "|")));
          grupo.Controls.Add(contenido);
          fila.Controls.Add(grupo);
        }
        pagina.Controls.Add(fila);
        pestanas.TabPages.Add(pagina);
      }
      var lista = new ListView { Dock = DockStyle.Fill, View = System.Windows.Forms.View.Details, FullRowSelect = true, HideSelection = false };
      foreach (string columna in new[] { "Categoría", "Familia y tipo, o nombre", "Id", "Clase" }) lista.Columns.Add(columna, 200);
      string filasMostradas = null;
      bool poniendo = false;
      refrescar.Add(() =>
      {
        UIDocument uidoc = uiapp.ActiveUIDocument;
        if (uidoc == null) return;
        poniendo = true;
        var filas = uidoc.Document.Elements.Select(e => new[] { e.Category?.Name ?? "", Descripcion(e), e.Id.IntegerValue.ToString(), e.GetType().Name }).ToList();
        string texto = string.Join("\n", filas.Select(f => string.Join("|", f)));
        if (texto != filasMostradas)
        {
          filasMostradas = texto;
          ventana.Text = "Revit - " + uidoc.Document.Title;
          lista.BeginUpdate();
          lista.Items.Clear();
          lista.Items.AddRange(filas.Select(f => new ListViewItem(f)).ToArray());
          lista.EndUpdate();
        }
        var seleccion = new HashSet<string>(uidoc.Selection.GetElementIds().Select(id => id.IntegerValue.ToString()));
        foreach (ListViewItem item in lista.Items)
          if (item.Selected != seleccion.Contains(item.SubItems[2].Text)) item.Selected = !item.Selected;
        poniendo = false;
      });
      lista.SelectedIndexChanged += (s, e) =>
      {
        if (!poniendo && uiapp.ActiveUIDocument != null)
          uiapp.ActiveUIDocument.Selection.SetElementIds(lista.SelectedItems.Cast<ListViewItem>().Select(i => new ElementId(int.Parse(i.SubItems[2].Text))).ToList());
      };
      ventana.Controls.Add(lista);
      ventana.Controls.Add(pestanas);
      refrescar.ForEach(a => a());

      int codigo = 0;
      iniciado = true;
      if (ejecutar != null)
        ventana.Shown += (s, e) => ventana.BeginInvoke((Action)(() =>
        {
          PushButton boton = botones.FirstOrDefault(b => new[] { b.Name, b.ItemText, b.ClassName.Split('.').Last() }.Any(n => string.Equals(n, ejecutar, StringComparison.OrdinalIgnoreCase)));
          if (boton == null) { Console.WriteLine("No hay ningún botón " + ejecutar); codigo = 2; }
          else codigo = Ejecutar(boton) == Result.Succeeded ? 0 : 1;
          terminado = true;
        }));
      System.Windows.Forms.Application.Run(ventana);
      reloj.Stop();

      foreach (IExternalApplication externa in aplicaciones)
        try { Console.WriteLine("OnShutdown: " + externa.OnShutdown(uictl)); }
        catch (Exception ex) { Informar("OnShutdown", ex); }
      Environment.Exit(codigo);
      return codigo;
    }

    /// <summary>Runs a button's command as Revit does: a new instance of its class, Execute, the Result.</summary>
    private static Result? Ejecutar(PushButton boton)
    {
      Console.WriteLine("Botón " + boton.Name + " «" + boton.ItemText + "»: " + boton.ClassName);
      enComando = true;
      try
      {
        var comando = (IExternalCommand)Activator.CreateInstance(Assembly.LoadFrom(boton.AssemblyName).GetType(boton.ClassName, true));
        string mensaje = "";
        Result r = comando.Execute(new ExternalCommandData(uiapp), ref mensaje, new ElementSet());
        Console.WriteLine(boton.ClassName + ": " + r + (string.IsNullOrEmpty(mensaje) ? "" : " (" + mensaje + ")"));
        return r;
      }
      catch (Exception ex) { Informar(boton.ClassName, ex); return null; }
      finally { enComando = false; }
    }

    /// <summary>What Revit's project browser shows of an element: its family and type, or its name.</summary>
    private static string Descripcion(Element e)
    {
      ElementType tipo = e as ElementType ?? e.Document.GetElement(e.GetTypeId()) as ElementType;
      return tipo == null ? e.Name : tipo.FamilyName + " : " + tipo.Name;
    }

    /// <summary>Raises an event of the add-in; what it throws is said (once, for Idling) and the host goes on.</summary>
    private static void Lanzar(string evento, Action lanzar, bool unaVez = false)
    {
      if (!unaVez) Console.WriteLine("Evento " + evento);
      try { lanzar(); }
      catch (Exception ex) { Informar(evento, ex, unaVez); }
    }

    private static void Informar(string donde, Exception ex, bool unaVez = false)
    {
      while (ex is TargetInvocationException && ex.InnerException != null) ex = ex.InnerException;
      bool wpf = false;
      for (Exception e = ex; e != null; e = e.InnerException)
        wpf |= Regex.IsMatch(e.Message, @"WPF|Presentation(Core|Framework)|WindowsBase|System\.Xaml|System\.Windows\.(?!Forms)");
      string texto = wpf ? donde + ": WPF no está disponible aquí: " + ex.Message : donde + ": " + ex.GetType().FullName + ": " + ex.Message;
      if (!unaVez || avisados.Add(texto)) Console.WriteLine(texto);
    }
  }
}

/*
 * Checks the materials window against a live local catalog and an in-memory Revit document. Each
 * Revit test first writes its own catalog rows, then builds a document whose materials carry a
 * reference of the form manufacturer_item_md5 that ties them back to those rows. Then it opens
 * FrmMateriales through CmdMateriales and drives its private grid and handlers by reflection. The
 * form and the document are linked through statics on App. Pending work runs only when the test
 * raises Idling. That is why every test clears App.m_FrmMateriales and raises Idling once more on
 * the way out.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Infragistics.Win.UltraWinGrid;
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Revit;
using Xunit;

namespace IxviRio.UpdateBIM.Tests
{
  /// <summary>
  /// The xUnit collection named App keeps these tests from running in parallel with the other tests
  /// in that collection, which share App's static form and application fields.
  /// </summary>
  [Collection("App")]
  public class MaterialesTests
  {
    /// <summary>
    /// Revit keeps lengths in feet, so millimetre values are multiplied by this factor (1 mm =
    /// 1/304.8 ft) before they reach a layer width.
    /// </summary>
    const double PiesPorMm = 1 / 304.8;

    /// <summary>Catálogo propio: un fabricante con un objeto de materiales (Ladrillo y Hormigón); el Hormigón tiene espesor 200 mm y un valor de acabado.</summary>
    static (string fabricante, string referencia) CrearCatalogo()
    {
      // Fresh GUIDs on each call keep repeated runs from colliding with rows already in the shared
      // database.
      Guid fabricante = Guid.NewGuid(), objeto = Guid.NewGuid(), ladrillo = Guid.NewGuid(), hormigon = Guid.NewGuid();
      Guid tipoParametro = Guid.NewGuid(), espesor = Guid.NewGuid(), acabado = Guid.NewGuid();
      // The GUID in the name makes the manufacturer name unique, so later queries can find it by
      // name alone.
      string nombre = "Fabricante materiales " + fabricante;
      var bd = new BdSql();
      Assert.True(bd.Conectar(Conexiones.cadenaConexion));
      try
      {
        // Binds each value to @p0, @p1, ... in argument order, so a placeholder's number must
        // match the value's position after the SQL string.
        void Ejecutar(string sql, params object[] valores) =>
          bd.EjecutarComando(sql, valores.Select((v, i) => new KeyValuePair<string, object>("@p" + i, v)).ToDictionary(p => p.Key, p => p.Value), false);
        // The Thickness_Parameter column names which catalog parameter holds a layer thickness,
        // here the Espesor parameter added below.
        Ejecutar("INSERT INTO Manufacturer (Id, Name, Thickness_Parameter) VALUES (@p0, @p1, 'Espesor')", fabricante, nombre);
        Ejecutar("INSERT INTO FamilyItem (Id, Name, IdManufacturer) VALUES (@p0, 'Materiales', @p1)", objeto, fabricante);
        Ejecutar("INSERT INTO Tipos (Id, Name) VALUES (@p0, 'Ladrillo'), (@p1, 'Hormigón')", ladrillo, hormigon);
        Ejecutar("INSERT INTO FamilyItem_Tipos (IdFamilyItem, IdTipos) VALUES (@p0, @p1), (@p0, @p2)", objeto, ladrillo, hormigon);
        Ejecutar("INSERT INTO ParameterType (Id, Type) VALUES (@p0, 'Text')", tipoParametro);
        Ejecutar("INSERT INTO Parameter_Manufacturer (Id, IdManufacturer, IdParameterType, Name) VALUES (@p0, @p2, @p3, 'Espesor'), (@p1, @p2, @p3, 'Acabado')", espesor, acabado, fabricante, tipoParametro);
        // Only Hormigón gets parameter values, so the later layer change can only take its 200 mm
        // thickness and finish from this row.
        Ejecutar("INSERT INTO Parameter_Tipos (IdTipo, IdParameter_Manufacturer, Valor) VALUES (@p0, @p1, '200 mm'), (@p0, @p2, 'Hormigón visto')", hormigon, espesor, acabado);
      }
      finally
      {
        // Runs even when an insert fails, so the connection is never left open.
        bd.Desconectar();
      }
      // The reference joins the manufacturer and item GUIDs with underscores and appends "_md5",
      // the same shape the other tests stamp on their elements.
      return (nombre, fabricante + "_" + objeto + "_md5");
    }

    /// <summary>Documento activo, en centímetros, con Muro A (ladrillo, yeso) y Muro B (ladrillo, hormigón), un muro de 10 m² de cada tipo.</summary>
    static UIApplication CrearDocumento(string referencia)
    {
      var app = new Autodesk.Revit.ApplicationServices.Application();
      var uiapp = new UIApplication(app);
      var doc = new Document(app, "Materiales");
      // Centimetres are set as the display length unit, so the window shows project units rather
      // than feet.
      doc.GetUnits().SetFormatOptions(UnitType.UT_Length, new FormatOptions(DisplayUnitType.DUT_CENTIMETERS));
      uiapp.ActivateDocument(doc);
      Material Material(string nombre)
      {
        var m = new Material(nombre);
        doc.AddElement(m);
        // Yeso gets no reference, so it has no match in the catalog and the materials grid should
        // not list it.
        if (nombre != "Yeso") m.AddParameter(new Parameter(new InternalDefinition("IxviRioVersionFile2", ParameterType.Text), referencia));
        return m;
      }
      Material yeso = Material("Yeso"), ladrillo = Material("Ladrillo"), hormigon = Material("Hormigón");
      // A layer width in millimetres is stored in feet, for example 240 mm becomes 240/304.8 ≈
      // 0.787 ft.
      CompoundStructureLayer Capa(double mm, MaterialFunctionAssignment funcion, Material m) => new CompoundStructureLayer(mm * PiesPorMm, funcion, m.Id);
      foreach (WallType tipo in new[]
      {
        new WallType("Muro A", Capa(240, MaterialFunctionAssignment.Structure, ladrillo), Capa(15, MaterialFunctionAssignment.Finish2, yeso)),
        new WallType("Muro B", Capa(240, MaterialFunctionAssignment.Structure, ladrillo), Capa(100, MaterialFunctionAssignment.Finish2, hormigon)),
      })
      {
        doc.AddElement(tipo);
        // Each wall type starts with an empty Acabado parameter, which the layer change is
        // expected to fill from the catalog.
        tipo.AddParameter(new Parameter(new InternalDefinition("Acabado", ParameterType.Text)));
        var muro = new Wall(tipo);
        doc.AddElement(muro);
        // 10 m² expressed in square feet (1 ft² = 0.09290304 m²), so the window reports 10 m² for
        // each wall.
        muro.SetArea(10 / 0.09290304);
        // The wall goes on the document's first level.
        muro.SetLevelId(doc.Elements.OfType<Level>().First().Id);
      }
      return uiapp;
    }

    /// <summary>El botón Materiales de la cinta: CmdMateriales abre FrmMateriales.</summary>
    static FrmMateriales AbrirMateriales(UIApplication uiapp)
    {
      // The command relies on the App singleton, which a test host has not created, so it is built
      // only when absent.
      if (App.thisApp == null) App.thisApp = new App();
      string mensaje = "";
      // Running the command is expected to succeed and to leave the opened form in
      // App.m_FrmMateriales.
      Assert.Equal(Result.Succeeded, new CmdMateriales().Execute(new ExternalCommandData(uiapp), ref mensaje, new ElementSet()));
      return App.m_FrmMateriales;
    }

    /// <summary>
    /// Reads a private instance field by reflection; a wrong name makes GetField return null and
    /// the call throw.
    /// </summary>
    static T Campo<T>(object o, string nombre) => (T)o.GetType().GetField(nombre, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);

    /// <summary>
    /// Keys each grid row's bound DatosMaterial by name; two rows with the same name would make
    /// ToDictionary throw.
    /// </summary>
    static Dictionary<string, DatosMaterial> Materiales(UltraGrid grid) => grid.Rows.Select(r => (DatosMaterial)r.ListObject).ToDictionary(m => m.Nombre);

    [Fact]
    public void MaterialesListaLosTiposDeMuroDeCadaMaterialYElCambioSustituyeLaCapaEnElDocumento()
    {
      var (fabricante, referencia) = CrearCatalogo();
      UIApplication uiapp = CrearDocumento(referencia);
      Document doc = uiapp.ActiveUIDocument.Document;
      FrmMateriales form = AbrirMateriales(uiapp);
      try
      {
        // The grid is private to the form, so reflection is the only way to reach it.
        var grid = Campo<UltraGrid>(form, "ultraGridMateriales");
        // Análisis: cada material del catálogo con los tipos de muro que lo usan y la cara de cada muro.
        var materiales = Materiales(grid);
        // Yeso is missing because it has no reference, and the keys are sorted because grid order
        // is not asserted.
        Assert.Equal(new[] { "Hormigón", "Ladrillo" }, materiales.Keys.OrderBy(k => k));
        Assert.Equal(fabricante, materiales["Ladrillo"].Fabricante);
        // Ladrillo is in one wall of each type at 10 m², so 10 + 10 = 20.
        Assert.Equal(20, materiales["Ladrillo"].Superficie, 2);
        Assert.Equal(new[] { "Muro A", "Muro B" }, materiales["Ladrillo"].ListaTiposEntidades.Select(t => t.Nombre).OrderBy(n => n));
        DatosEntidad ladrilloEnB = materiales["Ladrillo"].ListaTiposEntidades.Single(t => t.Nombre == "Muro B").ListaEntidades.Single();
        Assert.True(ladrilloEnB.Exterior && !ladrilloEnB.Interior);
        Assert.Equal(new[] { "Muro B" }, materiales["Hormigón"].ListaTiposEntidades.Select(t => t.Nombre));

        // Cambio: el usuario despliega Ladrillo, activa Muro A, pulsa Acción y elige el Hormigón en FrmCambioMateriales.
        foreach (UltraGridRow r in grid.Rows) r.ExpandAll();
        // The grid's inner DataGridView rows carry their UltraGridRow in Tag, which lets the test
        // find the Muro A row under the Ladrillo parent and activate it, as a click would.
        grid.Controls.OfType<DataGridView>().Single().Rows.Cast<DataGridViewRow>().Select(f => (UltraGridRow)f.Tag)
          .Single(r => (string)r.Cells["TipoFila"].Value == "TipoElemento" && (string)r.Cells["Nombre"].Value == "Muro A" && (string)r.ParentRow.Cells["Nombre"].Value == "Ladrillo")
          .Activate();
        // The Acción click shows FrmCambioMateriales, so the form has to be answered from a timer
        // that ticks while that click is still running.
        using (var reloj = new Timer { Interval = 50 })
        {
          reloj.Tick += (s, e) =>
          {
            FrmCambioMateriales cambio = System.Windows.Forms.Application.OpenForms.OfType<FrmCambioMateriales>().FirstOrDefault(f => f.Visible);
            // The change form may not be open yet on an early tick, so the timer keeps polling.
            if (cambio == null) return;
            // Stopping before answering ensures the form is handled only once.
            reloj.Stop();
            var gridCambio = Campo<UltraGrid>(cambio, "ultraGridMateriales");
            UltraGridRow hormigon = gridCambio.Rows.FirstOrDefault(r => (string)r.Cells["Nombre"].Value == "Hormigón");
            // If Hormigón is listed, its row is double-clicked through the private handler, as a
            // user would choose it.
            if (hormigon != null)
              cambio.GetType().GetMethod("ultraGridMateriales_DoubleClickRow", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(cambio, new object[] { gridCambio, new DoubleClickRowEventArgs(hormigon) });
            // Closes the form if the handler left it open, so the Acción click can return even
            // when Hormigón was not found.
            if (cambio.Visible) cambio.Close();
          };
          reloj.Start();
          Campo<Button>(form, "ultraButtonAccion").PerformClick();
        }
        // Revit atiende la petición en el Idling (App.IdlingMateriales).
        uiapp.RaiseIdling();

        // Muro A's Ladrillo layer should now be Hormigón, the Yeso finish should stay, and the new
        // width should be the catalog's 200 mm rather than Ladrillo's 240 mm.
        WallType muroA = doc.Elements.OfType<WallType>().Single(t => t.Name == "Muro A");
        IList<CompoundStructureLayer> capas = muroA.GetCompoundStructure().GetLayers();
        Assert.Equal(new[] { "Hormigón", "Yeso" }, capas.Select(c => doc.GetElement(c.MaterialId).Name));
        Assert.Equal(200 * PiesPorMm, capas[0].Width, 6);
        // The finish value comes from the catalog row for Hormigón.
        Assert.Equal("Hormigón visto", muroA.LookupParameter("Acabado").AsString());
        // Muro B was not activated, so its Acabado stays empty.
        Assert.True(string.IsNullOrEmpty(doc.Elements.OfType<WallType>().Single(t => t.Name == "Muro B").LookupParameter("Acabado").AsString()));
        // After the change the grid reloads, so Ladrillo now lists only Muro B.
        Assert.Equal(new[] { "Muro B" }, Materiales(grid)["Ladrillo"].ListaTiposEntidades.Select(t => t.Nombre));
      }
      finally
      {
        // Clearing the static and raising Idling after closing leaves nothing pending for the next
        // test, whose command then opens a new form.
        form.Close();
        App.m_FrmMateriales = null;
        uiapp.RaiseIdling();
      }
    }

    [Fact]
    public void CargarMaterialPoneLaCapaEnElMuroElegidoYEnlazaLosParametrosALasCategoriasDelCatalogo()
    {
      var (fabricante, referencia) = CrearCatalogo();
      // Los parámetros del catálogo llevan su guid y grupo del archivo de parámetros compartidos; el Acabado es de los muros (OST_Walls).
      Guid categoria = Guid.NewGuid();
      // Gives both catalog parameters a shared-parameter GUID and group, which loading them as
      // project parameters needs.
      foreach (string nombre in new[] { "Espesor", "Acabado" })
        Catalogo.Ejecutar("UPDATE Parameter_Manufacturer SET guidParameterFile = @p0, Grupo = 'Acabados', DataCategory = '' WHERE Name = @p1 AND IdManufacturer = (SELECT Id FROM Manufacturer WHERE Name = @p2)", Guid.NewGuid(), nombre, fabricante);
      // A catalog category named Muros, tied to a Revit category id.
      Catalogo.Ejecutar("INSERT INTO ParameterCategory (Id, Category, IdRevitCategory) VALUES (@p0, 'Muros', -2000011)", categoria);
      // Only Acabado is linked to that category, which is why the binding check below expects
      // Muros alone.
      Catalogo.Ejecutar("INSERT INTO ParameterManufacturer_ParameterCategory (IdParameterManufacturer, IdParameterCategory) SELECT Parameter_Manufacturer.Id, @p0 FROM Parameter_Manufacturer INNER JOIN Manufacturer ON Parameter_Manufacturer.IdManufacturer = Manufacturer.Id WHERE Parameter_Manufacturer.Name = 'Acabado' AND Manufacturer.Name = @p1", categoria, fabricante);
      UIApplication uiapp = CrearDocumento(referencia);
      Document doc = uiapp.ActiveUIDocument.Document;
      FrmMateriales form = AbrirMateriales(uiapp);
      try
      {
        // El usuario elige el muro de Muro A, hace doble clic en el Hormigón y aplica la capa a todos sus muros.
        uiapp.ActiveUIDocument.Selection.SetElementIds(new[] { doc.Elements.OfType<Wall>().Single(w => w.WallType.Name == "Muro A").Id });
        var grid = Campo<UltraGrid>(form, "ultraGridMateriales");
        // Invokes the private double-click handler on the Hormigón row, as a user double-click
        // would.
        form.GetType().GetMethod("ultraGridMateriales_DoubleClickRow", BindingFlags.Instance | BindingFlags.NonPublic)
          .Invoke(form, new object[] { grid, new DoubleClickRowEventArgs(grid.Rows.Single(r => (string)r.Cells["Nombre"].Value == "Hormigón")) });
        // Raises Idling while answering forms. FrmMateriales is only reported as handled.
        // FrmCargarAcabado first gets "apply to all" pressed. Any other form is reported as not
        // handled. The test expects the returned list to be empty.
        List<string> vistas = Ventanas.Cerrando(uiapp.RaiseIdling, f =>
        {
          if (f is FrmMateriales) return true;
          if (!(f is FrmCargarAcabado)) return false;
          Campo<Infragistics.Win.Misc.UltraButton>(f, "ultraButtonAplicarTodos").PerformClick();
          return true;
        });
        Assert.Empty(vistas);

        WallType muroA = doc.Elements.OfType<WallType>().Single(t => t.Name == "Muro A");
        // The Hormigón layer is added in front of the existing layers rather than replacing one,
        // so Muro A goes from two layers to three.
        Assert.Equal(new[] { "Hormigón", "Ladrillo", "Yeso" }, muroA.GetCompoundStructure().GetLayers().Select(c => doc.GetElement(c.MaterialId).Name));
        // El Acabado queda enlazado a los muros, aunque el primer tipo del documento sea de otra categoría.
        var categorias = new List<string>();
        // Walks every parameter binding in the document and collects the category names bound to
        // Acabado.
        DefinitionBindingMapIterator it = doc.ParameterBindings.ForwardIterator();
        while (it.MoveNext())
          if (it.Key.Name == "Acabado")
            foreach (Category c in ((ElementBinding)it.Current).Categories) categorias.Add(c.Name);
        Assert.Equal(new[] { "Muros" }, categorias);
      }
      finally
      {
        form.Close();
        App.m_FrmMateriales = null;
        uiapp.RaiseIdling();
      }
    }

    [Fact]
    public void AlAbrirseMaterialesVaciaLosParametrosConPrefijoDeLosSuelosDeUnFabricanteSinParametrosListados()
    {
      // FrmMateriales_Load → ActualizarDibujo: the manufacturer lists no parameters, so its values
      // are cleared by the prefix in the types of the floors that use its material.
      Guid fabricante = Guid.NewGuid();
      // The manufacturer has a parameter prefix and an interior suffix but no parameter rows, so
      // nothing in the catalog names which parameters to keep.
      Catalogo.Ejecutar("INSERT INTO Manufacturer (Id, Name, PrefijoParametro, SufijoParametroInterior) VALUES (@p0, @p1, 'MDN_', '_INT')", fabricante, "Fabricante suelos " + fabricante);
      var app = new Autodesk.Revit.ApplicationServices.Application();
      var uiapp = new UIApplication(app);
      var doc = new Document(app, "Suelos");
      uiapp.ActivateDocument(doc);
      var baldosa = new Material("Baldosa");
      doc.AddElement(baldosa);
      // The material's reference begins with the manufacturer's GUID, which links the floor's
      // material to this manufacturer.
      baldosa.AddParameter(new Parameter(new InternalDefinition("IxviRioVersionFile2", ParameterType.Text), fabricante + "_" + Guid.NewGuid() + "_md5"));
      var tipo = new FloorType("Suelo A", new CompoundStructureLayer(20 * PiesPorMm, MaterialFunctionAssignment.Finish1, baldosa.Id));
      doc.AddElement(tipo);
      // The value carries the manufacturer's prefix, so it should be cleared.
      tipo.AddParameter(new Parameter(new InternalDefinition("MDN_Acabado", ParameterType.Text), "Pulido"));
      var suelo = new Floor(tipo);
      doc.AddElement(suelo);
      suelo.SetArea(10 / 0.09290304);

      // Calls the routine directly instead of opening the form.
      Funciones.BuscarSolucionesConVersionFile2(uiapp.ActiveUIDocument);

      Assert.True(string.IsNullOrEmpty(tipo.LookupParameter("MDN_Acabado").AsString()));
    }

    [Fact]
    public void LoadWallLayersMarcaElContornoDelNucleoYDaLosGrosoresEnLasUnidadesDelProyecto()
    {
      var app = new Autodesk.Revit.ApplicationServices.Application();
      var doc = new Document(app, "Capas");
      var yeso = new Material("Yeso");
      var ladrillo = new Material("Ladrillo");
      doc.AddElement(yeso);
      doc.AddElement(ladrillo);
      var tipo = new WallType("Muro capas", new CompoundStructureLayer(15 * PiesPorMm, MaterialFunctionAssignment.Finish1, yeso.Id),
        new CompoundStructureLayer(240 * PiesPorMm, MaterialFunctionAssignment.Structure, ladrillo.Id), new CompoundStructureLayer(10 * PiesPorMm, MaterialFunctionAssignment.Finish2, yeso.Id));
      doc.AddElement(tipo);
      // Shell layers can only be changed inside a transaction.
      using (var t = new Transaction(doc, "Capas de acabado"))
      {
        t.Start();
        CompoundStructure cs = tipo.GetCompoundStructure();
        // One exterior and one interior shell layer leave Ladrillo alone in the core.
        cs.SetNumberOfShellLayers(ShellLayerType.Exterior, 1);
        cs.SetNumberOfShellLayers(ShellLayerType.Interior, 1);
        tipo.SetCompoundStructure(cs);
        t.Commit();
      }

      // The last argument is passed as null.
      Assert.True(Funciones.LoadWallLayers(doc, "Muro capas", out IList<DatosCapasEstructura> capas, null));

      // The three layers keep ids 0, 1 and 2. A marker with id -2 after the exterior shell and one
      // with id -3 before the interior shell mark the core boundary.
      Assert.Equal(new[] { 0, -2, 1, -3, 2 }, capas.Select(c => c.Id));
      Assert.Equal(new[] { "Yeso", "Ladrillo", "Yeso" }, capas.Where(c => c.Id >= 0).Select(c => c.Material));
      // Widths stored in feet come back as 15, 240 and 10, the millimetre values they were built
      // from, and each boundary marker has a width of 0.
      Assert.Equal(new[] { 15.0, 0, 240, 0, 10 }, capas.Select(c => Math.Round(c.Grosor, 6)));
    }

    [Fact]
    public void UltraGridUtilsSeleccionaLaFilaDelIdEnUnaTablaYLaDejaActivaYSeleccionada()
    {
      var tabla = new DataTable();
      tabla.Columns.Add("Id", typeof(Guid));
      tabla.Columns.Add("Nombre", typeof(string));
      Guid buscado = Guid.NewGuid();
      tabla.Rows.Add(Guid.NewGuid(), "Ladrillo");
      tabla.Rows.Add(buscado, "Hormigón");
      tabla.Rows.Add(Guid.NewGuid(), "Yeso");
      using (var form = new Form())
      {
        var grid = new UltraGrid { Dock = DockStyle.Fill };
        form.Controls.Add(grid);
        // The grid is placed on a shown form and bound to the table before Init runs.
        form.Show();
        grid.DataSource = tabla;
        UltraGridUtils.Init(grid);

        // The search is by the Id column's value, and the call returns true when a matching row
        // exists.
        Assert.True(UltraGridUtils.SeleccionarFilaPorId(grid, "Id", buscado));

        Assert.Equal("Hormigón", grid.ActiveRow.Cells["Nombre"].Value);
        Assert.Equal(new[] { "Hormigón" }, grid.Selected.Rows.Select(r => r.Cells["Nombre"].Value));
        // Hormigón is the second of the three rows, so its index is 1.
        Assert.Equal(1, UltraGridUtils.IndiceFilaSeleccionada(grid));
      }
    }
  }
}

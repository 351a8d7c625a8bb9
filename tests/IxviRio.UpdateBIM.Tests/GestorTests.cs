using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using IxviRio.UpdateBIM.Auth.Wordpress;
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Core.Model;
using IxviRio.UpdateBIM.Core.Model.Repositories;
using IxviRio.UpdateBIM.Manage.Model;
using IxviRio.UpdateBIM.Manage.Model.Repositories;
using IxviRio.UpdateBIM.Revit;
using Npgsql;
using Xunit;

namespace IxviRio.UpdateBIM.Tests
{
  /// <summary>
  /// The content manager of a manufacturer of the test's own. GestorContenido and
  /// DetalleGestor are WPF and can't open under Mono: each test calls the repository, request and
  /// document code that their handlers call, as they call it, behind the paid-account and storage
  /// checks.
  /// </summary>
  [Collection("App")]
  public class GestorTests : IDisposable
  {
    private readonly string carpeta = Path.Combine(Path.GetTempPath(), "gestor-" + Guid.NewGuid().ToString("N"));
    private readonly string sufijo = Guid.NewGuid().ToString("N").Substring(0, 8);
    private readonly Guid fabricante = Guid.NewGuid();
    private readonly UIApplication uiapp = new UIApplication(new Application());

    public GestorTests()
    {
      Directory.CreateDirectory(carpeta);
      Sql("INSERT INTO Manufacturer (Id, Name, IsPublic) VALUES (@p0, @p1, false)", fabricante, "Fabricante " + sufijo);
      uiapp.OpenAndActivateDocument(Proyecto());
      App.UIApplication = uiapp;
    }

    public void Dispose()
    {
      Directory.Delete(carpeta, true);
    }

    [Fact]
    public void UnaClaseSeCreaSeRenombraYSeBorraConSuSubclaseComoEnElArbol()
    {
      // treeNiveles_NodeExitedEditMode: a new root node and a node under it (GetClassFromTree).
      Guid raiz = cManageFamilyClass.Insertar(new ManageFamilyClass { Name = "Puertas " + sufijo, IdNivel = 1, IdSubNivel = Guid.Empty, IdManufacturer = fabricante }, false);
      Guid hija = cManageFamilyClass.Insertar(new ManageFamilyClass { Name = "Correderas", IdNivel = 2, IdSubNivel = raiz, IdManufacturer = fabricante }, false);
      Assert.Equal(new[] { "Puertas " + sufijo, "Correderas" }, Clases().Select(c => c.Name));

      // guardarNivel: a rename of the existing node.
      Assert.True(cManageFamilyClass.UpdateName(new ManageFamilyClass { Id = raiz, Name = "Puertas de paso", IdNivel = 1, IdSubNivel = Guid.Empty, IdManufacturer = fabricante }));
      Assert.Equal(new[] { "Puertas de paso", "Correderas" }, Clases().Select(c => c.Name));

      // btnDeleteClase_Click on the root: the class with its subclasses, then each one deleted.
      cManageFamilyClass.Select(out List<ManageFamilyClass> activa, raiz, false, false);
      // (DetalleGestor is a WPF window, which this project doesn't compile against.)
      var subclases = (Dictionary<int, List<ManageFamilyClass>>)typeof(DetalleGestor).GetMethod("GetSubClasses", BindingFlags.NonPublic | BindingFlags.Static)
        .Invoke(null, new object[] { activa.Single(), new Dictionary<int, List<ManageFamilyClass>>() });
      Assert.Equal(new[] { raiz, hija }, subclases.SelectMany(n => n.Value).Select(c => c.Id));
      foreach (ManageFamilyClass clase in subclases.SelectMany(n => n.Value))
        Assert.True(cManageFamilyClass.Eliminar(clase.Id));

      Assert.Empty(Clases());
      Assert.Equal(0L, Sql("SELECT COUNT(*) FROM FamilyClass WHERE Id IN (@p0, @p1)", raiz, hija));
    }

    [Fact]
    public void UnItemSeSubeConSuArchivoYTiposSeLeeYAlBorrarloSaleDeSuClase()
    {
      string familia = Path.Combine(carpeta, "Silla_" + sufijo + ".rfa");
      File.WriteAllLines(familia, new[] { "VERSION 2021", "FAMILY Silla_" + sufijo + "|OST_Furniture", "PARAM Ancho|Length|Type", "TYPE Tipo A|Ancho=0.5", "TYPE Tipo B|Ancho=0.6" });
      var clase = new ManageFamilyClass { Name = "Sillas " + sufijo, IdNivel = 1, IdSubNivel = Guid.Empty, IdManufacturer = fabricante };
      clase.Id = cManageFamilyClass.Insertar(clase, false);

      // btnNuevoItem_Click, behind the storage check: the chosen file and the active class; then
      // the request that IdlingGestorContenido hands on, and what Reload gives DetalleGestor.
      var nuevo = new ManageFamilyItem { Types = new List<ManageFamilyTypes>(), Materials = new List<ManageFamilyTypes>(), IdManufacturer = fabricante, DocumentRuta = familia, DocumentName = Path.GetFileName(familia) };
      ManageFamilyItem item = Assert.Single(RequestHandler.Execute2(uiapp, RequestId.GetProjectInfo, nuevo, null, clase, false));
      Assert.Equal(uiapp.Application.VersionNumber, item.VersionRevit);
      Assert.Equal(new[] { "Tipo A", "Tipo B" }, item.Types.Select(t => t.TiposName).OrderBy(n => n));

      // DetalleGestor.btnAceptar_Click → FamilyItem(): the name shown, every type ticked, the class;
      // saved by the signed-in user.
      item.ItemName = Path.GetFileNameWithoutExtension(item.DocumentName);
      item.Obsoleto = item.IsPublished = item.IsMaterial = false;
      item.IdClase = clase.Id;
      item.Types = item.Types.Select(t => new ManageFamilyTypes { enBD = true, TiposName = t.TiposName, TiposNameOriginal = t.TiposNameOriginal ?? "", TiposUniqueId = t.TiposUniqueId ?? "", IdItem = item.IdItem, parametros = t.parametros }).ToList();
      PropertyInfo idUsuario = typeof(User).GetProperty("_id", BindingFlags.NonPublic | BindingFlags.Static);
      object anterior = idUsuario.GetValue(null);
      idUsuario.SetValue(null, Guid.NewGuid());
      try
      {
        Assert.True(cManageFamilyItem.Insertar(item, item.Types, User.id));

        // cargarItems in manager mode; the types with their parameters and the file, as an edit
        // reads them (controlDocumentVersionTiposParametros, btnEditarItem_Click).
        ManageFamilyItem guardado = Assert.Single(Items());
        Assert.Equal("Silla_" + sufijo, guardado.ItemName);
        cManageFamilyItem.SelectTipos(out List<ManageFamilyTypes> tipos, guardado.IdItem, fabricante);
        Assert.Equal(new[] { "Tipo A", "Tipo B" }, tipos.Select(t => t.TiposName).OrderBy(n => n));
        Guid tipoA = tipos.First(t => t.TiposName == "Tipo A").IdTipos;
        cParameterManufacturer.SelectParameterTipo(out List<ParameterManufacturer> parametros, fabricante, tipoA);
        Assert.Contains(parametros, p => p.Name == "Ancho");
        // A new version of the file whose types lack Ancho: controlDocumentVersionTiposParametros
        // asks before going on, and a no stops the upload.
        var gestor = (GestorContenido)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(GestorContenido));
        var version = new ManageFamilyItem { IdItem = guardado.IdItem, IdManufacturer = fabricante, Types = tipos.Select(t => new ManageFamilyTypes { IdTipos = t.IdTipos, TiposName = t.TiposName, parametros = new List<ParameterInType>() }).ToList() };
        MethodInfo control = typeof(GestorContenido).GetMethod("controlDocumentVersionTiposParametros", BindingFlags.Instance | BindingFlags.NonPublic);
        Assert.Single(Ventanas.Cerrando(() => Assert.False((bool)control.Invoke(gestor, new object[] { version, null }))));
        // The value an administrator modified survives the parameters that an update writes again.
        Sql("UPDATE Parameter_Tipos SET Valor = 'admin', IsModifiedbyAdmin = true WHERE IdTipo = @p0", tipoA);
        tipos.ForEach(t => t.parametros = item.Types.First(i => i.TiposName == t.TiposName).parametros);
        Assert.True(cParameterManufacturer.InsertParametersType(item, fabricante, tipos));
        Assert.Equal("admin", Sql("SELECT Valor FROM Parameter_Tipos WHERE IdTipo = @p0", tipoA));
        // CargarParametros skips a file of the folder upload that the catalogue already holds.
        Assert.Equal(guardado.IdItem, cManageFamilyItem.yaEsDocumento(fabricante, guardado.MD5));
        string copia = Path.Combine(carpeta, "copia") + Path.DirectorySeparatorChar;
        Directory.CreateDirectory(copia);
        Assert.True(FamilyInteractions.GetRfaFromBD(guardado.ItemName, copia, guardado.IdData, fabricante + "_" + guardado.IdItem + "_" + guardado.MD5, ".rfa"));
        Document leido = uiapp.Application.OpenDocumentFile(Path.Combine(copia, guardado.DocumentName));
        Assert.Equal(new[] { "Tipo A", "Tipo B" }, leido.FamilyManager.Types.Cast<FamilyType>().Select(t => t.Name).OrderBy(n => n));
        leido.Close(false);

        // btnBorrarItem_Click: the item leaves its class, so the manager no longer lists it.
        Assert.True(cManageFamilyItem.Eliminar(guardado.IdItem, guardado.IdManufacturer, guardado.IdClase, User.id));
        Assert.Empty(Items());
        Assert.Equal(0L, Sql("SELECT COUNT(*) FROM FamilyClass_FamilyItem WHERE IdFamilyItem = @p0", guardado.IdItem));
      }
      finally
      {
        idUsuario.SetValue(null, anterior);
      }
    }

    [Fact]
    public void CadaImagenDeRelieveDeUnMaterialVaASuTipo()
    {
      // Insertar → insertRelacionItemImagen for a material item: each material's bump image,
      // found beside its image, goes to the type of that material.
      Guid item = Guid.NewGuid(), madera = Guid.NewGuid(), piedra = Guid.NewGuid();
      Sql("INSERT INTO FamilyItem (Id, Name, IdManufacturer, IsMaterial) VALUES (@p0, 'Acabados', @p1, true)", item, fabricante);
      Sql("INSERT INTO Tipos (Id, Name, OriginalName) VALUES (@p0, 'Madera', 'Madera'), (@p1, 'Piedra', 'Piedra')", madera, piedra);
      var materiales = new List<ManageFamilyTypes>();
      foreach (var (nombre, lado) in new[] { ("Madera", 2), ("Piedra", 3) })
      {
        foreach (string fichero in new[] { nombre + ".png", nombre + "_bump.png" })
          using (var imagen = new System.Drawing.Bitmap(lado, fichero.Length))
            imagen.Save(Path.Combine(carpeta, fichero), System.Drawing.Imaging.ImageFormat.Png);
        materiales.Add(new ManageFamilyTypes { TiposNameOriginal = nombre, ImagePath = Path.Combine(carpeta, nombre + ".png"), ImageBumpName = nombre + "_bump.png" });
      }
      var material = new ManageFamilyItem
      {
        IdItem = item, IdManufacturer = fabricante, IsMaterial = true, Materials = materiales,
        Types = new List<ManageFamilyTypes> { new ManageFamilyTypes { IdTipos = madera, TiposNameOriginal = "Madera" }, new ManageFamilyTypes { IdTipos = piedra, TiposNameOriginal = "Piedra" } },
      };

      typeof(cManageFamilyItem).GetMethod("insertRelacionItemImagen", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { material });

      foreach (var (tipo, nombre) in new[] { (madera, "Madera"), (piedra, "Piedra") })
        Assert.Equal(AppCore.CalculateMD5(Path.Combine(carpeta, nombre + "_bump.png")),
          Sql("SELECT Image.MD5 FROM Tipos INNER JOIN Image ON Image.Id = Tipos.IdImageBumpDocument WHERE Tipos.Id = @p0", tipo));
    }

    [Fact]
    public void ElEspacioOcupadoCuentaElArchivoYLaImagenDelItem()
    {
      // An item whose file and image take 1.5 MB each: 1 MB apiece as GetMB rounds them.
      Guid item = Guid.NewGuid(), documento = Guid.NewGuid(), imagen = Guid.NewGuid(), datosDocumento = Guid.NewGuid(), datosImagen = Guid.NewGuid();
      byte[] megaYMedio = new byte[3 << 19];
      Sql("INSERT INTO DocumentData (Id, Data) VALUES (@p0, @p1), (@p2, @p1)", datosDocumento, megaYMedio, datosImagen);
      Sql("INSERT INTO Document (Id, Name, IdData) VALUES (@p0, 'Silla.rfa', @p1)", documento, datosDocumento);
      Sql("INSERT INTO Image (Id, IdData) VALUES (@p0, @p1)", imagen, datosImagen);
      Sql("INSERT INTO FamilyItem (Id, Name, IdManufacturer) VALUES (@p0, 'Silla', @p1)", item, fabricante);
      Sql("INSERT INTO FamilyItem_Document_Version (IdFamilyItem, IdDocument, VersionRevit, Estado) VALUES (@p0, @p1, '2021', 1)", item, documento);
      Sql("INSERT INTO FamilyItem_Image (IdFamilyItem, IdImage, PorDefecto) VALUES (@p0, @p1, true)", item, imagen);

      // EditCantidadMB for a manufacturer on a free plan, as the manager's combo holds it.
      var manufacturer = new ManageManufacturer { Id = fabricante, IsFreeRateMB = "true" };
      cManageManufacturer.GetMB(manufacturer);

      Assert.Equal(2L, manufacturer.MB);
    }

    private List<ManageFamilyClass> Clases()
    {
      cManageFamilyClass.Select(out List<ManageFamilyClass> clases, fabricante, true);
      return clases;
    }

    private List<ManageFamilyItem> Items()
    {
      cManageFamilyItem.Select(out List<ManageFamilyItem> items, Guid.Empty, fabricante, true, false, new List<Guid>(), Guid.Empty, new List<ManageTag>());
      return items;
    }

    private string Proyecto()
    {
      string ruta = Path.Combine(carpeta, "Proyecto.rvt");
      File.WriteAllLines(ruta, new[] { "PROJECT Gestor", "LEVEL Nivel 1|0" });
      return ruta;
    }

    private static object Sql(string sql, params object[] valores)
    {
      using (var con = new NpgsqlConnection(WebStandIn.Db))
      using (var cmd = new NpgsqlCommand(sql, con))
      {
        con.Open();
        for (int i = 0; i < valores.Length; i++)
          cmd.Parameters.AddWithValue("p" + i, valores[i]);
        return cmd.ExecuteScalar();
      }
    }
  }
}

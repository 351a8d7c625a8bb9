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
using IxviRio.UpdateBIM.Core.Model.Repositories;
using IxviRio.UpdateBIM.Manage.Model;
using IxviRio.UpdateBIM.Manage.Model.Repositories;
using IxviRio.UpdateBIM.Revit;
using IxviRio.UpdateBIM.Revit.Groups;
using Xunit;

namespace IxviRio.UpdateBIM.Tests
{
  /// <summary>
  /// "Analizar Proyecto" on a stand-in project with two catalogue families: A is current,
  /// B was inserted from an older file of its item. The window (WPF) can't open under Mono, so each
  /// test calls the non-WPF code that the window calls, as it calls it.
  /// </summary>
  [Collection("App")]
  public class AnalisisTests : IDisposable
  {
    private const string VersionFile = "IxviRioVersionFile";
    private readonly string carpeta = Path.Combine(Path.GetTempPath(), "analisis-" + Guid.NewGuid().ToString("N"));
    private readonly string sufijo = Guid.NewGuid().ToString("N").Substring(0, 8);
    private readonly Guid fabricante = Guid.NewGuid();
    private readonly Guid clase = Guid.NewGuid();
    private readonly UIApplication uiapp = new UIApplication(new Application());
    private readonly Document doc;
    private readonly string versionA, versionB, versionBNueva;
    private readonly Guid itemB;

    public AnalisisTests()
    {
      Directory.CreateDirectory(carpeta);
      Catalogo.Ejecutar("INSERT INTO Manufacturer (Id, Name, Slug, IsPublic) VALUES (@p0, @p1, @p1, @p2)", fabricante, "Fabricante " + sufijo, true);
      Catalogo.Ejecutar("INSERT INTO FamilyClass (Id, Name) VALUES (@p0, @p1)", clase, "Puertas " + sufijo);
      Catalogo.Ejecutar("INSERT INTO Manufacturer_FamilyClass (idManufacturer, idFamilyClass) VALUES (@p0, @p1)", fabricante, clase);

      // B's project copy comes from the file the catalogue held before it was replaced.
      string familiaB = Familia("PuertaB_" + sufijo, "0.9");
      versionA = fabricante + "_" + Item("PuertaA_" + sufijo, Familia("PuertaA_" + sufijo, "0.8"), out string md5A) + "_" + md5A;
      itemB = Item("PuertaB_" + sufijo, Familia("PuertaB_" + sufijo, "1.2"), out string md5BNuevo);
      versionB = fabricante + "_" + itemB + "_" + AppCore.CalculateMD5(familiaB);
      versionBNueva = fabricante + "_" + itemB + "_" + md5BNuevo;

      string proyecto = Path.Combine(carpeta, "Analisis.rvt");
      File.WriteAllLines(proyecto, new[]
      {
        "PROJECT Analisis",
        "LEVEL Nivel 1|0",
        "BINDING " + VersionFile + "|Type|Text|9ebe2bd5-2f60-433b-9057-70fea4100f24|PG_DATA|OST_Furniture",
        "FAMILY PuertaA_" + sufijo + "|OST_Furniture", "PARAM Ancho|Length|Type", "TYPE Tipo 1|Ancho=0.8",
        "FAMILY PuertaB_" + sufijo + "|OST_Furniture", "PARAM Ancho|Length|Type", "TYPE Tipo 1|Ancho=0.9",
        "SYMBOL PuertaA_" + sufijo + "|Tipo 1", "VALUE " + VersionFile + "|Text|" + versionA,
        "SYMBOL PuertaB_" + sufijo + "|Tipo 1", "VALUE " + VersionFile + "|Text|" + versionB,
        "INSTANCE PuertaA_" + sufijo + "|Tipo 1|Nivel 1",
        "INSTANCE PuertaB_" + sufijo + "|Tipo 1|Nivel 1",
      });
      doc = uiapp.OpenAndActivateDocument(proyecto).Document;
      App.UIApplication = uiapp;
    }

    public void Dispose()
    {
      Directory.Delete(carpeta, true);
    }

    [Fact]
    public void ElAnalisisClasificaLaFamiliaActualYLaDesactualizada()
    {
      var obsoletos = new List<string>();
      var versionActualizar = new List<string>();
      foreach (FamilyInstance fi in new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>())
      {
        // EsperaControl: the version of the type, and whether the catalogue knows the type (a
        // copy it doesn't know would lose its version instead).
        string version = ParametroCompartido.ObtenerValorComoString(fi.Symbol, VersionFile);
        Assert.True(ParametroCompartido.ExisteTypoEnUpdateBIM(fi, version));
        // The row as the window builds it, checked against the catalogue.
        cManageItems.setFamilyItem(fi.Symbol.FamilyName, fi.Symbol.Name, fi.Symbol.Id, 1, false, null, new List<Element> { fi },
          fi.Symbol, fi.Symbol.FamilyName + "_" + fi.Symbol.Name, ref obsoletos, ref versionActualizar);
      }

      Assert.Equal(new[] { versionB }, versionActualizar);
      Assert.Empty(obsoletos);
    }

    [Fact]
    public void ActualizarFamiliasCargaElArchivoNuevoYSuVersionEnElTipo()
    {
      // btnActualizar_Click, behind App._esAutorizado: the item as GetObjectsToUpdate reads it (a
      // folder of the test stands for GetFilePath's), then the request that IdlingElementControl hands on.
      cManageFamilyItem.Select(out List<ManageFamilyItem> items, itemB, fabricante, false, false, new List<Guid>(), Guid.Empty, null);
      ManageFamilyItem item = Assert.Single(items);
      item.DocumentRuta = Path.Combine(carpeta, "Familias", item.DocumentName);
      item.ActualizarMD5 = true;

      // The signed-in user that the update's metric row names.
      PropertyInfo idUsuario = typeof(User).GetProperty("_id", BindingFlags.NonPublic | BindingFlags.Static);
      object anterior = idUsuario.GetValue(null);
      idUsuario.SetValue(null, Guid.NewGuid());
      try
      {
        RequestHandler.Execute(uiapp, RequestId.ActualizarFamilias, item, null, new List<ManageFamilyItem> { item });
      }
      finally
      {
        idUsuario.SetValue(null, anterior);
      }

      FamilySymbol[] tipos = new FilteredElementCollector(doc).OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>().OrderBy(s => s.FamilyName).ToArray();
      Assert.Equal(versionA, ParametroCompartido.ObtenerValorComoString(tipos[0], VersionFile));
      Assert.Equal(versionBNueva, ParametroCompartido.ObtenerValorComoString(tipos[1], VersionFile));
      Assert.Equal(1.2, tipos[1].LookupParameter("Ancho").AsDouble(), 6);
    }

    [Fact]
    public void ActualizarUnaFamiliaCargadaConOtroNombreEnlazaSusInstanciasALaDelCatalogo()
    {
      // btnActualizar_Click on a row of "PuertaB copia", a copy of B's family under another name:
      // CambiarNombreFamilia moves its instances onto the loaded family of the catalogue's name.
      var familia = new Family("PuertaB copia", BuiltInCategory.OST_Furniture);
      doc.AddElement(familia);
      var tipo = new FamilySymbol(familia, "Tipo 1");
      doc.AddElement(tipo);
      var puerta = new FamilyInstance(tipo);
      doc.AddElement(puerta);
      var ventana = (ElementControl2)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(ElementControl2));
      ventana.document = doc;

      object idItem = typeof(ElementControl2).GetMethod("CambiarNombreFamilia", BindingFlags.Instance | BindingFlags.NonPublic)
        .Invoke(ventana, new object[] { itemB, fabricante, "PuertaB copia", "Tipo 1" });

      Assert.Equal(itemB, idItem);
      Assert.Equal("PuertaB_" + sufijo, puerta.Symbol.FamilyName);
    }

    [Fact]
    public void ActualizarGruposAbreElFormularioConLosGruposDesactualizados()
    {
      Guid grupo = Item("Grupo_" + sufijo, Familia("Grupo_" + sufijo, "1"), out string md5Grupo);
      var grupos = new List<GroupUpdate>();
      foreach (string md5 in new[] { md5Grupo, "0123456789abcdef0123456789abcdef" })
      {
        // EsperaControl.BuscarGrupos: a group is outdated when its file's MD5 is not the catalogue's.
        string version = fabricante + "_" + grupo + "_" + md5;
        grupos.Add(new GroupUpdate
        {
          NameGroup = "Grupo " + md5.Substring(0, 4), IdItem = grupo.ToString(), version = version, items = new List<Core.Model.ManageItemsSub>(),
          actualizar = GroupManagement.ComprobarGrupo(version, fabricante, grupo, md5),
        });
      }

      string[] listados = null;
      var reloj = new System.Windows.Forms.Timer { Interval = 200 };
      reloj.Tick += (s, e) =>
      {
        var form = System.Windows.Forms.Application.OpenForms.OfType<FrmActualizarGrupos>().FirstOrDefault();
        if (form == null) return;
        reloj.Stop();
        var grid = (Infragistics.Win.UltraWinGrid.UltraGrid)form.Controls.Find("grdActualizarGrupos", true)[0];
        listados = grid.Rows.Select(r => r.Cells["NameGroup"].Value.ToString()).ToArray();
        form.Close();
      };
      reloj.Start();
      bool actualizado = GroupManagement.ActualizarGrupos(grupos);
      reloj.Dispose();

      Assert.False(actualizado);
      Assert.Equal(new[] { "Grupo 0123" }, listados);
    }

    /// <summary>A family file of the stand-in's format with one type.</summary>
    private string Familia(string nombre, string ancho)
    {
      string ruta = Path.Combine(carpeta, "catalogo-" + ancho, nombre + ".rfa");
      Directory.CreateDirectory(Path.GetDirectoryName(ruta));
      File.WriteAllLines(ruta, new[] { "FAMILY " + nombre + "|OST_Furniture", "PARAM Ancho|Length|Type", "TYPE Tipo 1|Ancho=" + ancho });
      return ruta;
    }

    /// <summary>A published catalogue item of the manufacturer whose current file is archivo, with its type "Tipo 1".</summary>
    private Guid Item(string nombre, string archivo, out string md5)
    {
      Guid item = Guid.NewGuid(), documento = Guid.NewGuid(), datos = Guid.NewGuid(), tipo = Guid.NewGuid();
      md5 = AppCore.CalculateMD5(archivo);
      Catalogo.Ejecutar("INSERT INTO DocumentData (Id, Data) VALUES (@p0, @p1)", datos, File.ReadAllBytes(archivo));
      Catalogo.Ejecutar("INSERT INTO Document (Id, Name, MD5, IdData, VersionRevit) VALUES (@p0, @p1, @p2, @p3, @p4)", documento, nombre + ".rfa", md5, datos, "2021");
      Catalogo.Ejecutar("INSERT INTO FamilyItem (Id, Name, IdManufacturer, Obsoleto, IsPublished) VALUES (@p0, @p1, @p2, @p3, @p4)", item, nombre, fabricante, false, true);
      Catalogo.Ejecutar("INSERT INTO FamilyClass_FamilyItem (IdFamilyClass, IdFamilyItem) VALUES (@p0, @p1)", clase, item);
      Catalogo.Ejecutar("INSERT INTO FamilyItem_Document (IdFamilyItem, IdDocument, FechaAlta) VALUES (@p0, @p1, @p2)", item, documento, DateTime.Now);
      Catalogo.Ejecutar("INSERT INTO FamilyItem_Document_Version (IdFamilyItem, IdDocument, VersionRevit, FechaAlta, Estado) VALUES (@p0, @p1, @p2, @p3, @p4)", item, documento, "2021", DateTime.Now, 1);
      Catalogo.Ejecutar("INSERT INTO Tipos (Id, Name, UniqueId, OriginalName) VALUES (@p0, @p1, @p2, @p3)", tipo, "Tipo 1", "", "Tipo 1");
      Catalogo.Ejecutar("INSERT INTO FamilyItem_Tipos (IdFamilyItem, IdTipos) VALUES (@p0, @p1)", item, tipo);
      return item;
    }
  }
}

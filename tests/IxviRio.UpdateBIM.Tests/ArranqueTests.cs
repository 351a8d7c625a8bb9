/*
 * Checks that the add-in's start-up builds its ribbon and translates it. The expected ribbon has
 * one tab and one panel, with the items in a fixed order, and each push button bound to a command
 * class of the add-in. The first button's text must come from the Translations table, in the
 * language stored in the registry. The test adds its own translation row and sets Italiano as the
 * language, then restores the registry value and AppCore.language and deletes the row, whether or
 * not the assertions pass.
 */
using System;
using System.Linq;
using Autodesk.Revit.UI;
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Revit;
using Xunit;

namespace IxviRio.UpdateBIM.Tests
{
  public class ArranqueTests
  {
    [Fact]
    public void OnStartupCreaLaPestanaElPanelYLosSieteBotonesConSusTextosTraducidos()
    {
      Guid fila = Guid.NewGuid();
      // The eight characters taken from the row's Guid make the expected text unique, so the
      // assertion can only pass if the button text was read from this row.
      string texto = "Nube " + fila.ToString("N").Substring(0, 8);
      string idiomaAnterior = AppCore.GetValorRegistroString(RutasRegistro.PathRegistro, "Idioma");
      string languageAnterior = AppCore.language;
      try
      {
        // The row is marked IsPrimary and has only Español and Italiano filled, under the same key
        // the first button uses.
        Catalogo.Ejecutar("INSERT INTO Translations (Id, Clave, IsPrimary, Español, Italiano) VALUES (@p0, 'Acceso Nube', 1, 'Acceso Nube', @p1)", fila, texto);
        AppCore.SetValorRegistroString(RutasRegistro.PathRegistro, "Idioma", "Italiano");
        var uictl = new UIControlledApplication(new Autodesk.Revit.ApplicationServices.Application());

        // OnStartup is wrapped in Catalogo.Arrancar and Ventanas.Cerrando, as every add-in
        // start-up in these tests is, and must return Succeeded.
        Catalogo.Arrancar(() => Ventanas.Cerrando(() => Assert.Equal(Result.Succeeded, new App().OnStartup(uictl))));

        Assert.Contains("IxviRio UpdateBIM", uictl.RibbonTabNames);
        var contenido = uictl.GetRibbonPanels("IxviRio UpdateBIM").Single().Contents;
        // The family-manager button is identified by its command's full type name rather than a
        // short name, and two items in the expected order have an empty name.
        Assert.Equal(new[] { "CmdBaseDatos", "CmdAnalizarProyecto", "CmdGestorContenido", "", "CmdMateriales", "", typeof(Revit.Pannel.ShowFamilyManagerCommand).FullName, "CmdConfiguracion", "CmdAyuda" },
          contenido.Select(i => i.Name).ToArray());
        foreach (PushButton boton in contenido.OfType<PushButton>())
          Assert.True(typeof(IExternalCommand).IsAssignableFrom(typeof(App).Assembly.GetType(boton.ClassName, true)), boton.ClassName);
        Assert.Equal(texto, ((PushButton)contenido[0]).ItemText);
      }
      finally
      {
        AppCore.SetValorRegistroString(RutasRegistro.PathRegistro, "Idioma", idiomaAnterior);
        AppCore.language = languageAnterior;
        Catalogo.Ejecutar("DELETE FROM Translations WHERE Id = @p0", fila);
      }
    }
  }
}

/*
 * Follows a language change end to end. The add-in starts in Español with two test translation
 * rows, and the settings command is then run. English is chosen in its form and accepted, and the
 * test checks the registry language and the ribbon button texts. The web and session helpers are
 * scoped with using. finally restores the registry language, AppCore.language and
 * AppCore.translations, and deletes the two rows.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Revit;
using Xunit;

namespace IxviRio.UpdateBIM.Tests
{
  public class ConfiguracionTests
  {
    [Fact]
    public void ElegirOtroIdiomaYAceptarGuardaElIdiomaYTraduceLaCinta()
    {
      // The eight-character marker makes the English texts unique to this run.
      string marca = Guid.NewGuid().ToString("N").Substring(0, 8);
      Guid[] filas = { Guid.NewGuid(), Guid.NewGuid() };
      string idiomaAnterior = AppCore.GetValorRegistroString(RutasRegistro.PathRegistro, "Idioma");
      string languageAnterior = AppCore.language;
      var traduccionesAnteriores = AppCore.translations;
      using (var web = new WebStandIn())
      using (var sesion = new SignInTests.SesionGuardada())
      {
        try
        {
          string email = "config." + marca + "@example.com";
          web.AddUser(email, "Clave-1");
          sesion.Usuario(email, "Clave-1", null);
          // Only Español and English are filled, under the keys the Configuración and About
          // buttons use.
          Catalogo.Ejecutar("INSERT INTO Translations (Id, Clave, Español, English) VALUES (@p0, 'Configuración', 'Configuración', @p2), (@p1, 'About', 'About', @p3)",
            filas[0], filas[1], "Settings " + marca, "About " + marca);
          AppCore.SetValorRegistroString(RutasRegistro.PathRegistro, "Idioma", "Español");

          // Revit starts the add-in; its background worker loads the translations.
          var revit = new Autodesk.Revit.ApplicationServices.Application();
          var uictl = new UIControlledApplication(revit);
          Catalogo.Arrancar(() => Ventanas.Cerrando(() => Assert.Equal(Result.Succeeded, new App().OnStartup(uictl))));
          PushButton Boton(string nombre) => uictl.GetRibbonPanels("IxviRio UpdateBIM").SelectMany(p => p.Contents).OfType<PushButton>().Single(b => b.Name == nombre);
          // Before the change, the Spanish text equals the key.
          Assert.Equal("Configuración", Boton("CmdConfiguracion").ItemText);

          // The user clicks "Configuración", picks English and accepts.
          string mensaje = null;
          // The callback sees each form that opens and returns false for any form other than
          // FrmConfiguracion. On that form it selects English in cmbIdiomas and clicks btnAceptar.
          Ventanas.Cerrando(() => new CmdConfiguracion().Execute(new ExternalCommandData(new UIApplication(revit)), ref mensaje, new ElementSet()), f =>
          {
            if (!(f is FrmConfiguracion)) return false;
            ((ComboBox)f.Controls["cmbIdiomas"]).SelectedItem = "English";
            ((Button)f.Controls["btnAceptar"]).PerformClick();
            return true;
          });

          // The first row of a key gives its text: ours, unless an older row of that key came first.
          string Ingles(string clave) => AppCore.translations.First(t => t.Key == clave).English;
          // Accepting must both store English in the registry and retranslate the existing
          // buttons, with no second start-up.
          Assert.Equal("English", AppCore.GetValorRegistroString(RutasRegistro.PathRegistro, "Idioma"));
          Assert.Equal(Ingles("Configuración"), Boton("CmdConfiguracion").ItemText);
          Assert.Equal(Ingles("About"), Boton("CmdAyuda").ItemText);
        }
        finally
        {
          AppCore.SetValorRegistroString(RutasRegistro.PathRegistro, "Idioma", idiomaAnterior);
          AppCore.language = languageAnterior;
          AppCore.translations = traduccionesAnteriores;
          Catalogo.Ejecutar("DELETE FROM Translations WHERE Id IN (@p0, @p1)", filas[0], filas[1]);
        }
      }
    }
  }
}

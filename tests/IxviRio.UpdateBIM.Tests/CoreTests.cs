/*
 * Unit tests for two Conversion helpers. Idioma returns the text for the current AppCore.language
 * from a translation list and turns the two characters backslash and n into a line break. aDoble
 * reads Spanish-style numbers whatever the thread culture. Each test restores the global it
 * changes in finally.
 */
using System.Collections.Generic;
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Core.Model;
using Xunit;

namespace IxviRio.UpdateBIM.Tests
{
  public class CoreTests
  {
    [Fact]
    public void IdiomaDevuelveElTextoDelIdiomaActualYSaltosDeLinea()
    {
      var traducciones = new List<ManageTranslations>
      {
        new ManageTranslations { Key = "Acceso Nube", Español = "Acceso Nube", English = "Cloud\\nAccess", Italiano = "Accesso Cloud" },
      };
      string anterior = AppCore.language;
      try
      {
        AppCore.language = "English";
        // The stored English text holds a literal backslash followed by n; the result has a real
        // newline there.
        Assert.Equal("Cloud\nAccess", Conversion.Idioma("Acceso Nube", traducciones));
        AppCore.language = "Italiano";
        Assert.Equal("Accesso Cloud", Conversion.Idioma("Acceso Nube", traducciones));
      }
      finally
      {
        AppCore.language = anterior;
      }
    }

    [Fact]
    public void ADobleLeeLaComaDecimalEnUnaMaquinaDePuntoDecimal()
    {
      System.Globalization.CultureInfo anterior = System.Threading.Thread.CurrentThread.CurrentCulture;
      try
      {
        System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
        // Under the invariant culture, "1,5" gives 1.5 and "1.234,5" gives 1234.5: the dot is read
        // as a thousands separator and the comma as the decimal point.
        Assert.Equal(1.5, Conversion.aDoble("1,5"));
        Assert.Equal(1234.5, Conversion.aDoble("1.234,5"));
      }
      finally
      {
        System.Threading.Thread.CurrentThread.CurrentCulture = anterior;
      }
    }
  }
}

using System;
using System.Collections.Generic;

namespace IxviRio.UpdateBIM.Core.Model.Repositories
{
    /// <summary>
    /// JSON body of the parameter search (parameters/list_familyitem): the user's access token,
    /// the manufacturer, the language of the values and the values chosen per parameter.
    /// </summary>
    public class Parameters
    {
        public string accessToken { get; set; }
        public Guid id_manufacturer { get; set; }
        public string language { get; set; }
        public List<ParameterValues> parameters { get; set; }
    }

    /// <summary>
    /// A parameter of the search with the values it must take.
    /// </summary>
    public class ParameterValues
    {
        public ParameterManufacturer parametro { get; set; }
        public List<string> valores { get; set; }
    }
}

/*
 * Holds demo-mode settings that are serialized with Newtonsoft.Json. Every property includes its
 * default value, so false and zero are still written to the JSON instead of being left out.
 */
namespace GleamTech.FileVista
{
    public class DemoMode
    {
        [Newtonsoft.Json.JsonProperty(DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Include)]
        public bool Enabled { get; set; }

        [Newtonsoft.Json.JsonProperty(DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Include)]
        public int AdministratorId { get; set; }

        /// <summary>
        /// A null name is also written, as a JSON null.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Include)]
        public string AdministratorName { get; set; }

        [Newtonsoft.Json.JsonProperty(DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Include)]
        public int FeatureTestsId { get; set; }

        [Newtonsoft.Json.JsonProperty(DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Include)]
        public bool FeatureTestsEdit { get; set; }
    }
}

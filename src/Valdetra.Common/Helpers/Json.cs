// Turns objects into Json text and back with Newtonsoft.Json, also through private parameterless constructors.
namespace Valdetra.Common.Helpers
{
    using Newtonsoft.Json;

    public static class Json
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor
        };

        public static string Stringify(object value)
        {
            return JsonConvert.SerializeObject(value, Settings);
        }

        public static T Parse<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, Settings);
        }
    }
}

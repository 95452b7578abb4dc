// Stand-in for the parts of the Mapbox Maps SDK for Unity that the app names: Mapbox.Json.JsonConvert (the
// SDK's copy of Newtonsoft.Json, handed on to the real Newtonsoft.Json) and the namespaces that only using
// directives name.
namespace Mapbox.Json
{
    public static class JsonConvert
    {
        public static T DeserializeObject<T>(string value)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(value);
        }

        public static string SerializeObject(object value)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(value);
        }
    }
}

namespace Mapbox.Unity
{
    internal static class NamespaceMarker
    {
    }
}

namespace Mapbox.Scripts.ObjectData
{
    internal static class NamespaceMarker
    {
    }
}

namespace Mapbox.Scripts.MapMarkers
{
    internal static class NamespaceMarker
    {
    }
}

// Namespaces that src names only in using directives; none of them holds a type.
namespace AppScenes.ARExperience.Scripts
{
}

namespace AppScenes.Maps
{
}

namespace AppScenes.PostAndThreads.Scripts
{
}

namespace AppScenes.ScanCodeScreen.Scripts.Seek.ScanCodeScreen.Scripts
{
}

namespace Utils.GeoLocation
{
}

namespace Assets.Scripts.Input
{
}

namespace Assets.Scripts.Animations
{
}

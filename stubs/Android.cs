// Stand-in for the Android namespaces the game's files import (Android.App, .Content, .OS, .Runtime,
// .Views, .Widget, .Media) and for Android.Graphics.Color, which two stations name by a using alias.
// The game calls nothing in them; each namespace holds one empty marker so that it exists.

namespace Android.App { internal static class Namespace { } }
namespace Android.Content { internal static class Namespace { } }
namespace Android.OS { internal static class Namespace { } }
namespace Android.Runtime { internal static class Namespace { } }
namespace Android.Views { internal static class Namespace { } }
namespace Android.Widget { internal static class Namespace { } }
namespace Android.Media { internal static class Namespace { } }
namespace Android.Graphics { public struct Color { } }
namespace Millipede.Core.Data { internal static class Namespace { } }
namespace TK421.Drawing { internal static class Namespace { } }

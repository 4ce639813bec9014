// Namespaces ChatManager and ChatObject import; nothing in them is used.
namespace Meltavio.HOS { internal class Placeholder { } }
namespace Meltavio.Cardbreaking { internal class Placeholder { } }

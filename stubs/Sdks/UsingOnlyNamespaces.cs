// Stands in for SDK namespaces the game names only in `using` lines (SimpleJson, Security, Parse SDK);
// each holds one empty type so the namespace exists.
namespace SimpleJson { internal class Placeholder { } }
namespace Security { internal class Placeholder { } }
namespace Parse { internal class Placeholder { } }

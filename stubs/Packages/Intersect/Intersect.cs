// Stand-in for the Intersect package: only its namespace, which PPEffectApplier.cs names without using anything from it.
namespace Intersect { static class Namespace { } }

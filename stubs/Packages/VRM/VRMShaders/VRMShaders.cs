// Stand-in for VRMShaders (part of the VRM package): the key that names an imported resource.
using System;

namespace VRMShaders
{
    public readonly partial struct SubAssetKey : IEquatable<SubAssetKey>
    {
        public readonly Type Type;
        public readonly string Name;
        public SubAssetKey(Type type, string name) { Type = type; Name = name; }
        public bool Equals(SubAssetKey other) { return Type == other.Type && Name == other.Name; }
        public override bool Equals(object obj) { return obj is SubAssetKey k && Equals(k); }
        public override int GetHashCode() { return (Name ?? "").GetHashCode(); }
        public override string ToString() { return Type?.Name + ":" + Name; }
    }
}

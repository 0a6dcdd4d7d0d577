// Stand-in for UnityEngine's LayerMask (layer bit masks and layer names from the project settings).
namespace UnityEngine
{
    /// <summary>Bit mask of layers; converts to and from int.</summary>
    public struct LayerMask
    {
        private int _mask;

        public static implicit operator int(LayerMask mask) => mask._mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { _mask = intVal };

        /// <summary>The index of the named layer, or -1 when no layer has that name.</summary>
        public static int NameToLayer(string layerName) => ProjectSettings.NameToLayer(layerName);

        /// <summary>The name of the layer, or "" when it has none.</summary>
        public static string LayerToName(int layer) => ProjectSettings.LayerToName(layer);
    }
}

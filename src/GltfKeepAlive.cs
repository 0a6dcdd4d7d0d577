using UnityEngine;

/// <summary>Keeps glTFast import alive while clips animate the hierarchy.</summary>
public class GltfKeepAlive : MonoBehaviour
{
    /// <summary>
    /// Not serialized, because this is an importer instance that is only valid at runtime.
    /// </summary>
    [System.NonSerialized]
    public object ImportObject;

    /// <summary>
    /// Dispose is found by name, so the glTFast type is not referenced at compile time; clearing
    /// the field prevents a second dispose.
    /// </summary>
    void OnDestroy()
    {
        if (ImportObject == null) return;
        var dispose = ImportObject.GetType().GetMethod("Dispose");
        dispose?.Invoke(ImportObject, null);
        ImportObject = null;
    }
}

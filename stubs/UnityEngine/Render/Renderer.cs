// Stand-in for UnityEngine's Renderer family, MeshFilter and LODGroup: holders of materials and draw settings.
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>Base of everything drawn: materials, shadow settings and world bounds.</summary>
    public class Renderer : Component
    {
        Material[] _materials = new Material[0];

        public bool enabled { get; set; } = true;

        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        public bool receiveShadows { get; set; } = true;

        public Matrix4x4 localToWorldMatrix => transform.localToWorldMatrix;

        /// <summary>The first material slot, shared with whatever else uses it.</summary>
        public Material sharedMaterial
        {
            get => _materials.Length > 0 ? _materials[0] : null;
            set
            {
                if (_materials.Length == 0)
                    _materials = new Material[1];
                _materials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])_materials.Clone();
            set => _materials = value == null ? new Material[0] : (Material[])value.Clone();
        }

        /// <summary>The first material slot as this renderer's own instance, copied from the shared one on first read.</summary>
        public Material material
        {
            get => _materials.Length > 0 ? OwnInstance(0) : null;
            set
            {
                sharedMaterial = value;
                if (value != null)
                    value.owner = this;
            }
        }

        /// <summary>Every slot as this renderer's own instance.</summary>
        public Material[] materials
        {
            get
            {
                for (int i = 0; i < _materials.Length; i++)
                    OwnInstance(i);
                return (Material[])_materials.Clone();
            }
            set
            {
                sharedMaterials = value;
                foreach (Material m in _materials)
                {
                    if (m != null)
                        m.owner = this;
                }
            }
        }

        /// <summary>World-space box around the mesh (a unit box when there is none).</summary>
        public Bounds bounds
        {
            get
            {
                Mesh mesh = BoundsMesh;
                Bounds local = mesh != null ? mesh.bounds : new Bounds(Vector3.zero, Vector3.one);
                Matrix4x4 m = localToWorldMatrix;
                Vector3 c = local.center, e = local.extents;
                var world = new Bounds(m.MultiplyPoint3x4(c - e), Vector3.zero);
                for (int i = 1; i < 8; i++)
                {
                    var corner = new Vector3(
                        (i & 1) != 0 ? c.x + e.x : c.x - e.x,
                        (i & 2) != 0 ? c.y + e.y : c.y - e.y,
                        (i & 4) != 0 ? c.z + e.z : c.z - e.z);
                    world.Encapsulate(m.MultiplyPoint3x4(corner));
                }
                return world;
            }
        }

        /// <summary>The mesh whose bounds this renderer reports.</summary>
        internal virtual Mesh BoundsMesh => null;

        Material OwnInstance(int index)
        {
            Material m = _materials[index];
            if (m != null && m.owner != this)
            {
                m = new Material(m) { name = m.name + " (Instance)", owner = this };
                _materials[index] = m;
            }
            return m;
        }

        internal override void OnComponentAdded()
        {
            // A copied renderer must not share its slot array with the original.
            _materials = (Material[])_materials.Clone();
        }
    }

    /// <summary>Draws the mesh of the MeshFilter beside it; starts with the default material, as primitives do.</summary>
    public class MeshRenderer : Renderer
    {
        static Material s_defaultMaterial;

        public MeshRenderer()
        {
            if (s_defaultMaterial == null)
                s_defaultMaterial = new Material(Shader.Find("Standard")) { name = "Default-Material" };
            sharedMaterial = s_defaultMaterial;
        }

        internal override Mesh BoundsMesh
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                return filter != null ? filter.sharedMesh : null;
            }
        }
    }

    /// <summary>A mesh deformed by bones; holds its mesh and root bone.</summary>
    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }

        public Transform rootBone { get; set; }

        public bool updateWhenOffscreen { get; set; }

        public bool forceMatrixRecalculationPerRender { get; set; }

        internal override Mesh BoundsMesh => sharedMesh;

        /// <summary>Copies the mesh's vertices as they are (no bones move here).</summary>
        public void BakeMesh(Mesh mesh, bool useScale)
        {
            mesh.vertices = sharedMesh != null ? sharedMesh.vertices : new Vector3[0];
        }
    }

    /// <summary>Holds the mesh a MeshRenderer draws.</summary>
    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        public Mesh mesh
        {
            get => sharedMesh;
            set => sharedMesh = value;
        }
    }

    /// <summary>A line through points; holds its points and width settings.</summary>
    public class LineRenderer : Renderer
    {
        Vector3[] _positions = new Vector3[0];

        public bool useWorldSpace { get; set; } = true;

        public bool loop { get; set; }

        public float widthMultiplier { get; set; } = 1f;

        public int numCapVertices { get; set; }

        public int numCornerVertices { get; set; }

        public int positionCount
        {
            get => _positions.Length;
            set => System.Array.Resize(ref _positions, value);
        }

        public void SetPosition(int index, Vector3 position) => _positions[index] = position;

        internal override void OnComponentAdded()
        {
            base.OnComponentAdded();
            _positions = (Vector3[])_positions.Clone();
        }
    }

    /// <summary>A fading trail behind a moving object; holds its settings.</summary>
    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;

        public float startWidth { get; set; } = 1f;

        public float endWidth { get; set; } = 1f;

        public Color startColor { get; set; } = Color.white;

        public Color endColor { get; set; } = Color.white;

        public int numCapVertices { get; set; }
    }

    /// <summary>One level of detail: the renderers drawn at that level.</summary>
    public struct LOD
    {
        public Renderer[] renderers;
    }

    /// <summary>Holds the levels of detail of a model (none are made here: no models load).</summary>
    public class LODGroup : Component
    {
        public LOD[] GetLODs() => new LOD[0];
    }
}

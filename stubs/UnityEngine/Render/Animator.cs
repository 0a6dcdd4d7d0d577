// Stand-in for UnityEngine's Animator and RuntimeAnimatorController: holders of animation settings and the requested state.
namespace UnityEngine
{
    /// <summary>When an Animator keeps animating off screen.</summary>
    public enum AnimatorCullingMode
    {
        AlwaysAnimate = 0
    }

    /// <summary>Bones of a humanoid rig.</summary>
    public enum HumanBodyBones
    {
        Hips = 0,
        Spine = 7,
        Chest = 8,
        RightHand = 18,
        RightIndexProximal = 39,
        UpperChest = 54
    }

    /// <summary>An animation controller asset: the clips it uses.</summary>
    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    /// <summary>Holds the controller, speed and root-motion settings and the last state asked for; poses nothing.</summary>
    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public bool applyRootMotion { get; set; }

        public AnimatorCullingMode cullingMode { get; set; }

        public float speed { get; set; } = 1f;

        /// <summary>No avatar is ever set up here, so no rig is humanoid.</summary>
        public bool isHuman => false;

        /// <summary>Hash of the state last played, and its layer and normalized time.</summary>
        internal int playedStateHash;
        internal int playedLayer;
        internal float playedNormalizedTime;

        /// <summary>A stable hash of a state or parameter name.</summary>
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint hash = 2166136261;
                foreach (char c in name)
                    hash = (hash ^ c) * 16777619;
                return (int)hash;
            }
        }

        /// <summary>Bones are found only on humanoid rigs.</summary>
        public Transform GetBoneTransform(HumanBodyBones humanBoneId) => null;

        /// <summary>True when the controller has a clip whose name hashes to the given state hash.</summary>
        public bool HasState(int layerIndex, int stateID)
        {
            if (runtimeAnimatorController == null)
                return false;
            foreach (AnimationClip clip in runtimeAnimatorController.animationClips)
            {
                if (clip != null && StringToHash(clip.name) == stateID)
                    return true;
            }
            return false;
        }

        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            playedStateHash = stateNameHash;
            playedLayer = layer;
            playedNormalizedTime = normalizedTime;
        }

        public void Play(string stateName, int layer, float normalizedTime) =>
            Play(StringToHash(stateName), layer, normalizedTime);

        public void Rebind()
        {
        }

        /// <summary>Nothing to evaluate: no pose is computed here.</summary>
        public void Update(float deltaTime)
        {
        }
    }
}

// Stand-in for UnityEngine.Animator (Unity engine): keeps its parameters and the state last played
// or cross-faded to on each layer. No clips are sampled, so a cross-fade switches at once and no
// layer is ever in a transition.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private const string BaseLayerName = "Base Layer";

        [SerializeField] private RuntimeAnimatorController controller;
        [SerializeField] private float speedValue = 1f;

        private readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        private readonly HashSet<int> triggers = new HashSet<int>();
        private readonly Dictionary<int, AnimatorStateInfo> layerStates = new Dictionary<int, AnimatorStateInfo>();

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => controller;
            set => controller = value;
        }

        public float speed
        {
            get => speedValue;
            set => speedValue = value;
        }

        // The engine hashes names with CRC-32.
        public static int StringToHash(string name)
        {
            var crc = 0xFFFFFFFFu;
            foreach (var b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (var bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
                }
            }
            return unchecked((int)~crc);
        }

        public void SetFloat(string name, float value) => floats[StringToHash(name)] = value;

        public float GetFloat(string name) => floats.TryGetValue(StringToHash(name), out var value) ? value : 0f;

        public void SetTrigger(string name) => triggers.Add(StringToHash(name));

        public void ResetTrigger(string name) => triggers.Remove(StringToHash(name));

        // Only the base layer is known without the controller's graph.
        public int GetLayerIndex(string layerName) => layerName == BaseLayerName ? 0 : -1;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return layerStates.TryGetValue(layerIndex, out var state) ? state : default;
        }

        // No transition is ever under way, so there is no next state.
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => default;

        public bool IsInTransition(int layerIndex) => false;

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Enter(stateName, layer, float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime);
        }

        public void PlayInFixedTime(string stateName, int layer = -1, float fixedTime = float.NegativeInfinity)
        {
            Enter(stateName, layer, 0f);
        }

        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity)
        {
            Enter(stateName, layer, float.IsNegativeInfinity(normalizedTimeOffset) ? 0f : normalizedTimeOffset);
        }

        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f)
        {
            Enter(stateName, layer, 0f);
        }

        // Evaluating the graph by hand: there are no clips to sample.
        public void Update(float deltaTime)
        {
        }

        private void Enter(string stateName, int layer, float normalizedTime)
        {
            var shortNameHash = StringToHash(stateName);
            var index = layer < 0 ? 0 : layer;
            var fullPathHash = stateName.Contains(".") ? shortNameHash : StringToHash(BaseLayerName + "." + stateName);
            layerStates[index] = new AnimatorStateInfo(fullPathHash, shortNameHash, normalizedTime, speedValue);
        }
    }
}

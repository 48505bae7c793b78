// Stand-in for UnityEngine.Animations.PositionConstraint and ConstraintSource (Unity engine): while
// active, each frame after Update it moves its transform to the weighted mean of its sources'
// positions plus the translation offset.
using System.Collections.Generic;

namespace UnityEngine.Animations
{
    [System.Serializable]
    public struct ConstraintSource
    {
        [SerializeField] private Transform sourceTransformValue;
        [SerializeField] private float weightValue;

        public Transform sourceTransform
        {
            get => sourceTransformValue;
            set => sourceTransformValue = value;
        }

        public float weight
        {
            get => weightValue;
            set => weightValue = value;
        }
    }

    public sealed class PositionConstraint : Behaviour
    {
        private static readonly List<PositionConstraint> Enabled = new List<PositionConstraint>();
        private static bool hooked;

        [SerializeField] private List<ConstraintSource> sources = new List<ConstraintSource>();
        [SerializeField] private bool lockedValue;
        [SerializeField] private bool constraintActiveValue;
        [SerializeField] private Vector3 translationOffsetValue;

        public bool locked
        {
            get => lockedValue;
            set => lockedValue = value;
        }

        public bool constraintActive
        {
            get => constraintActiveValue;
            set => constraintActiveValue = value;
        }

        public Vector3 translationOffset
        {
            get => translationOffsetValue;
            set => translationOffsetValue = value;
        }

        public int AddSource(ConstraintSource source)
        {
            sources.Add(source);
            return sources.Count - 1;
        }

        internal override void OnBecameEnabled()
        {
            if (!hooked)
            {
                hooked = true;
                EngineLoop.EngineUpdate += ApplyAll;
            }
            Enabled.Add(this);
        }

        internal override void OnBecameDisabled() => Enabled.Remove(this);

        private static void ApplyAll()
        {
            foreach (var constraint in Enabled.ToArray())
            {
                if (constraint != null && constraint.constraintActiveValue)
                {
                    constraint.Apply();
                }
            }
        }

        /// <summary>
        /// Only the weighted mean of the sources plus the offset is set; Unity's PositionConstraint
        /// also blends from its position at rest by the constraint's own weight and can freeze
        /// single axes, which this stub does not do.
        /// </summary>
        private void Apply()
        {
            var sum = Vector3.zero;
            var totalWeight = 0f;
            foreach (var source in sources)
            {
                if (source.sourceTransform != null && source.weight > 0f)
                {
                    sum += source.sourceTransform.position * source.weight;
                    totalWeight += source.weight;
                }
            }
            if (totalWeight > 0f)
            {
                transform.position = sum / totalWeight + translationOffsetValue;
            }
        }
    }
}

// Stand-in for DG.Tweening.Core.DOTweenComponent (DOTween): the hidden behaviour, made with the
// first tween and kept across scene loads, that advances the tweens in the frame loop: normal
// tweens in Update, late tweens in LateUpdate.
using UnityEngine;

namespace DG.Tweening.Core
{
    internal sealed class DOTweenComponent : MonoBehaviour
    {
        private void Update() => TweenManager.Update(UpdateType.Normal);

        private void LateUpdate() => TweenManager.Update(UpdateType.Late);

        private void OnDestroy() => TweenManager.ComponentDestroyed(this);
    }
}

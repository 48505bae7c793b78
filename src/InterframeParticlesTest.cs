/*
 * Fires the Start trigger on each assigned Animator, either from a play-mode inspector button or,
 * while auto is set, once every second through a coroutine started in Start.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class InterframeParticlesTest : MonoBehaviour {
    [SerializeField]
    private Animator[] animators;
    [SerializeField]
    private bool auto;

    private void Start() {
        StartCoroutine(AutoTestCoro());
    }

    [NaughtyAttributes.Button("Test move", NaughtyAttributes.EButtonEnableMode.Playmode)]
    public void TestMove() {
        animators.ToList().ForEach(x => x.SetTrigger("Start"));
    }

    private IEnumerator AutoTestCoro() {
        while (true) {
            yield return new WaitForSeconds(1);
            if (auto) {
                TestMove();
            }
        }
    }
}

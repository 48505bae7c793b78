using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Utility;
using MibeNo.Utility;

#if UNITY_EDITOR
using UnityEditor.SceneManagement;
using UnityEditor;
#endif

public class DancersSetup : MonoBehaviour
{
    [SerializeField] private Transform templateModelsParent;
    [SerializeField] private Transform dancersPlaceholders;

    [Space]
    [SerializeField] private RuntimeAnimatorController animatorController;
    [SerializeField] private string[] danceAnimations;

    [SerializeField, HideInInspector] private List<GameObject> createdDancers;

    public int callbackOrder => 0;

    private void Start()
    {
        foreach (var dancer in createdDancers)
        {
            dancer.GetComponent<Animator>().Play(danceAnimations.RandomElement(), 0, Random.value);
        }
    }

    public void Setup_Editor()
    {
        var models = templateModelsParent.GetComponentsInChildren<Animator>(true).Select(x => x.gameObject).ToArray();
        var positions = dancersPlaceholders.GetComponentsInChildren<Animator>(true);

        createdDancers.Clear();
        foreach (var position in positions)
        {
            var rotation = Quaternion.Euler(0, Random.Range(0f, 360f), 0);
            var offset = SpaceUtils.TopDown2DTo3D(Random.insideUnitCircle * 0.1f);
            var dancer = Instantiate(models.RandomElement(), position.transform.position + offset, rotation, position.transform.parent);

            var dancerAnimator = dancer.GetComponent<Animator>();
            dancerAnimator.runtimeAnimatorController = animatorController;

            createdDancers.Add(dancer);

            DestroyImmediate(position.gameObject);
        }

        foreach (var model in models)
        {
            DestroyImmediate(model.gameObject);
        }
    }
}

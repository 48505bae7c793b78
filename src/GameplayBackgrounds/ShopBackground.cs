/*
 * Background with no moving content. Showing and hiding only fade its fog and set the vignette to
 * the serialized intensity and smoothness, either over 0.5 s or at once.
 */
using DG.Tweening;
using UnityEngine;

namespace GameplayBackgrounds
{
    public class ShopBackground : MonoBehaviourBackground
    {
        [SerializeField]
        private float vignetteIntensity = 0.4f;
        [SerializeField]  
        private float vignetteSmothness = 0.3f;
        [SerializeField]
        private FogController fogController;
        
        private PostProcessingController postProcessingController;
        
        private void Awake()
        {
            postProcessingController = Camera.main.GetComponent<PostProcessingController>();
        }
        
        public override void Hide(BackgroundSwitchContext switchContext)
        {
            postProcessingController.ChangeVignette(0, 0, 0.5f);
            // The fog object is switched off only after the fade to zero finishes.
            fogController.Fade(0f, 0.5f, Ease.OutCirc, () => fogController.gameObject.SetActive(false));
        }

        public override void Show(BackgroundSwitchContext switchContext)
        {
            postProcessingController.ChangeVignette(vignetteIntensity, vignetteSmothness, 0.5f);
            // Activates the fog before fading it in, since hiding leaves it inactive.
            fogController.gameObject.SetActive(true);
            fogController.Fade(1f, 0.5f, Ease.OutCirc);
        }

        public override void ShowInstant(BackgroundSwitchContext switchContext)
        {
            postProcessingController.ChangeVignetteInstant(vignetteIntensity, vignetteSmothness);
            fogController.gameObject.SetActive(true);
            fogController.FadeInstant(1f);
        }

        public override void HideInstant(BackgroundSwitchContext switchContext)
        {
            // The switch direction is ignored here and in the other show and hide methods.
            postProcessingController.ChangeVignetteInstant(0f, 0f);
            fogController.FadeInstant(0f);
            fogController.gameObject.SetActive(false);
        }
    }
}

/*
 * Background made of a buildings object and a fog. On a switch they fade and slide along the
 * switch direction while the camera vignette changes. An animated show places the buildings off to
 * one side and tweens them back to their stored rest position. An animated hide slides them
 * further along the direction and deactivates the content when the tween ends. The instant
 * variants set the end states directly.
 */
using Cinemachine;
using DG.Tweening;
using MibeNo.Utility;
using UnityEngine;

namespace GameplayBackgrounds
{
	public class CityBackground : MonoBehaviourBackground 
	{
		[SerializeField] 
		private FogController fogController;
		[SerializeField] 
		private GameObject buildings;

		/// <summary>
		/// Rest position captured at Awake. Every show returns the buildings here.
		/// </summary>
		private Vector3 originalBuildingsPos;
		private CinemachineBrain cinemachineBrain;
		private PostProcessingController postProcessingController;

		private void Awake()
		{
			originalBuildingsPos = buildings.transform.localPosition;

			Camera camera = Camera.main;
			cinemachineBrain = camera.GetComponent<CinemachineBrain>();
			postProcessingController = camera.GetComponent<PostProcessingController>();
		}

		public override void Hide(BackgroundSwitchContext switchContext)
		{
			fogController.Fade(0, 0.5f, Ease.OutCirc);
			postProcessingController.ChangeVignette(0, 0, 0.5f);

			// A zero direction falls back to right, so the hide tween still has a distance to
			// cover.
			Vector2 direction = switchContext.Direction == Vector2.zero ? Vector2.right : switchContext.Direction;
			// The target is 70 units along the direction, converted into the buildings' local
			// space. The content is switched off only after the 0.3 s tween completes.
			buildings.transform.DOLocalMove(
					buildings.transform.localPosition + buildings.transform.worldToLocalMatrix.MultiplyVector(SpaceUtils.TopDown2DTo3D(direction)) * 70,
					0.3f)
				.SetEase(cinemachineBrain.m_DefaultBlend.BlendCurve)
				.OnComplete(() => ContentSetActive(false));
		}

		public override void Show(BackgroundSwitchContext switchContext)
		{
			// Kills any running hide tween first, so its OnComplete cannot deactivate the content
			// that was just shown.
			buildings.transform.DOKill();
			ContentSetActive(true);
			
			// With a zero direction, the fade and vignette have zero duration and there is no
			// slide.
			if (switchContext.Direction == Vector2.zero)
			{
				fogController.Fade(1f, 0, Ease.OutCirc);
				postProcessingController.ChangeVignette(0.4f, 0.08f, 0f);
				buildings.transform.localPosition = originalBuildingsPos;
			}
			else
			{
				fogController.Fade(1f, 0.5f, Ease.OutCirc);
				postProcessingController.ChangeVignette(0.4f, 0.08f, 0.5f);
				// Starts at the hidden offset for the given direction and slides back over 0.3 s
				// along the camera's default blend curve.
				buildings.transform.localPosition = originalBuildingsPos + CalculateBuildingsHiddenOffset(switchContext.Direction);
				buildings.transform.DOLocalMove(originalBuildingsPos, 0.3f).SetEase(cinemachineBrain.m_DefaultBlend.BlendCurve);
			}
		}

		private Vector3 CalculateBuildingsHiddenOffset(Vector2 direction)
		{
			return buildings.transform.worldToLocalMatrix.MultiplyVector(SpaceUtils.TopDown2DTo3D(direction)) * 70;
		}

		public override void ShowInstant(BackgroundSwitchContext switchContext)
		{
			buildings.transform.DOKill();
			ContentSetActive(true);

			fogController.FadeInstant(1f);
			postProcessingController.ChangeVignetteInstant(0.4f, 0.08f);
			buildings.transform.localPosition = originalBuildingsPos;
		}

		public override void HideInstant(BackgroundSwitchContext switchContext)
		{
			fogController.FadeInstant(0f);
			postProcessingController.ChangeVignetteInstant(0f, 0f);
			// Parks the buildings at the offset for the opposite direction. Both shows reset this
			// position.
			buildings.transform.localPosition = CalculateBuildingsHiddenOffset(-switchContext.Direction);

			ContentSetActive(false);
		}

		private void ContentSetActive(bool active)
		{
			buildings.SetActive(active);
			fogController.gameObject.SetActive(active);
		}
	}
}

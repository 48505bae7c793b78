/*
 * Scrolling background whose content holds a buildings template plus a copy made at Awake, placed
 * one buildingsLength to the right so the row can wrap. SetDistance scrolls the content from a
 * travelled distance. Show and hide fade the fog and vignette and slide the content in or out
 * along the switch direction. The hide tween is kept so that scrolling can wait for it and later
 * shows can stop it.
 */
using Cinemachine;
using DG.Tweening;
using MibeNo.Utility;
using UnityEngine;

namespace GameplayBackgrounds
{
	public class ParalaxBackground : MonoBehaviourBackground
	{
		/// <summary>
		/// Repeat length of the buildings row. The scroll position wraps at this length.
		/// </summary>
		[SerializeField] 
		private float buildingsLength = 30f;
		/// <summary>
		/// Scale from travelled distance to scroll offset, both along and across.
		/// </summary>
		[SerializeField] 
		private float speedModifier = 0.5f;
		[SerializeField] 
		private Transform content;
		[SerializeField] 
		private FogController fogController;
		[SerializeField] 
		private GameObject buildingsTemplate;

		private PostProcessingController postProcessingController;
		private CinemachineBrain cinemachineBrain;
		private GameObject buildingsCopy;
		/// <summary>
		/// Only the hide slide is kept, because SetDistance must pause while it runs and every show
		/// or instant hide must stop it.
		/// </summary>
		private Tween hideTween;
		
		private void Awake()
		{
			postProcessingController = Camera.main.GetComponent<PostProcessingController>();

			Camera camera = Camera.main;
			cinemachineBrain = camera.GetComponent<CinemachineBrain>();

			buildingsCopy = Instantiate(buildingsTemplate, content);
			buildingsCopy.transform.localPosition = buildingsTemplate.transform.localPosition + buildingsTemplate.transform.InverseTransformDirection(Vector3.right) * buildingsLength;
			
			// The content starts inactive until a show call activates it.
			content.gameObject.SetActive(false);
		}

		public void SetDistance(float distance, float crossDistance = 0)
		{
			// Leaves the content alone while the hide slide is moving it.
			if (hideTween.IsActive())
			{
				return;
			}

			// The along-track offset wraps by remainder. With buildingsLength 30 and speedModifier
			// 0.5, a distance of 100 gives 50 % 30 = 20 toward the parent's left. A distance of
			// -100 gives -20, which is 20 to the right, because the remainder keeps the dividend's
			// sign. The cross term does not wrap.
			content.transform.localPosition =
				content.parent.InverseTransformDirection(-Vector3.right) * ((distance * speedModifier) % buildingsLength) +
				content.parent.InverseTransformDirection(Vector3.forward) * crossDistance * speedModifier;
			
			buildingsCopy.transform.localPosition = buildingsTemplate.transform.localPosition + buildingsTemplate.transform.InverseTransformDirection(Vector3.right) * buildingsLength;
		}

		public override void Hide(BackgroundSwitchContext switchContext)
		{
			postProcessingController.ChangeVignette(0, 0, 0.5f);
			fogController.Fade(0, 0.2f, Ease.OutCirc, () => fogController.gameObject.SetActive(false));

			Vector2 direction = switchContext.Direction == Vector2.zero ? Vector2.right : switchContext.Direction;
			// Slides out toward the opposite of the switch direction by 1.5 × buildingsLength (45
			// units at 30), then deactivates the content.
			hideTween = content.transform.DOLocalMove(content.transform.localPosition + CalculateContentHiddenPosOffset(-direction), 0.3f)
			                    .SetEase(cinemachineBrain.m_DefaultBlend.BlendCurve)
			                    .OnComplete(() => content.gameObject.SetActive(false));
		}

		private Vector3 CalculateContentHiddenPosOffset(Vector2 direction)
		{
			return content.transform.worldToLocalMatrix.MultiplyVector(SpaceUtils.TopDown2DTo3D(direction)) * buildingsLength * 1.5f;
		}

		public override void Show(BackgroundSwitchContext switchContext)
		{
			// Stops a running hide slide, so its OnComplete cannot switch the content off after
			// this show.
			if (hideTween.IsActive())
			{
				hideTween.Kill();
			}
			
			content.gameObject.SetActive(true);

			// With a zero direction there is no slide, and the content snaps to its origin.
			if (switchContext.Direction == Vector2.zero)
			{
				fogController.gameObject.SetActive(true);
				fogController.Fade(1f, 0, Ease.OutCirc);
				postProcessingController.ChangeVignette(0.4f, 0.08f, 0f);
				content.transform.localPosition = Vector3.zero;
			}
			else
			{
				fogController.gameObject.SetActive(true);
				fogController.Fade(1f, 0.5f, Ease.OutCirc);
				postProcessingController.ChangeVignette(0.4f, 0.08f, 0.5f);
				// Starts at the offset on the switch direction's side and slides to the origin
				// over 0.3 s.
				content.transform.localPosition = CalculateContentHiddenPosOffset(switchContext.Direction);
				content.transform.DOLocalMove(Vector3.zero, 0.3f).SetEase(cinemachineBrain.m_DefaultBlend.BlendCurve);
			}
		}

		public override void ShowInstant(BackgroundSwitchContext switchContext)
		{
			if (hideTween.IsActive())
			{
				hideTween.Kill();
			}
			
			content.gameObject.SetActive(true);
			fogController.gameObject.SetActive(true);
			fogController.FadeInstant(1f);
			postProcessingController.ChangeVignetteInstant(0.4f, 0.08f);
			content.transform.localPosition = Vector3.zero;
		}

		public override void HideInstant(BackgroundSwitchContext switchContext)
		{
			if (hideTween.IsActive())
			{
				hideTween.Kill();
			}
			
			content.gameObject.SetActive(false);
			fogController.gameObject.SetActive(false);
			fogController.FadeInstant(0f);
			postProcessingController.ChangeVignetteInstant(0f, 0f);
			content.transform.localPosition = CalculateContentHiddenPosOffset(switchContext.Direction);
		}
	}
}

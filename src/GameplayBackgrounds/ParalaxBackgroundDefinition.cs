/*
 * Definition asset for a parallax background. It fetches its background from the controller's
 * parallax table, shows it through the same path as plain backgrounds and returns it to the
 * caller.
 */
using UnityEngine;

namespace GameplayBackgrounds
{
	[CreateAssetMenu(fileName = "Paralax background", menuName = "Gameplay backgrounds/Paralax background definition")]
	public class ParalaxBackgroundDefinition : ScriptableObject
	{
		public ParalaxBackground Show(BackgroundController backgroundController, BackgroundSwitchContext switchContext)
		{
			ParalaxBackground paralaxBackground = backgroundController.GetParalaxBackground(this);
			// A parallax background becomes the controller's current background like any other.
			backgroundController.ShowSimpleBackground(paralaxBackground, switchContext);
			return paralaxBackground;
		}

		public ParalaxBackground ShowInstant(BackgroundController backgroundController, BackgroundSwitchContext switchContext)
		{
			ParalaxBackground paralaxBackground = backgroundController.GetParalaxBackground(this);
			backgroundController.ShowSimpleBackgroundInstant(paralaxBackground, switchContext);
			return paralaxBackground;
		}
	}
}

/*
 * Definition asset for a plain background. It looks itself up in the controller's simple table and
 * hands the result to the controller's simple show path.
 */
using UnityEngine;

namespace GameplayBackgrounds
{
	[CreateAssetMenu(fileName = "MonoBehaviour background", menuName = "Gameplay backgrounds/MonoBehaviour background definition")]
	public class MonoBehaviourBackgroundDefinition : BackgroundDefinition 
	{
		public override void Show(BackgroundController backgroundController, BackgroundSwitchContext switchContext)
		{
			// The controller chooses between show, hide and transition based on its current
			// background.
			backgroundController.ShowSimpleBackground(backgroundController.GetSimpleBackground(this), switchContext);
		}
		
		public override void ShowInstant(BackgroundController backgroundController, BackgroundSwitchContext switchContext)
		{
			backgroundController.ShowSimpleBackgroundInstant(backgroundController.GetSimpleBackground(this), switchContext);
		}
	}
}

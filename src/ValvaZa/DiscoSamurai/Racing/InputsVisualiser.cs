/*
 * Shows on road indicators the sprite of the input bound to each racing action and keeps them
 * current. Activate draws them once and subscribes to the InputManager's mode, scheme, rebind and
 * layer events, each of which redraws all six. SetMode shows or hides the jump and shooting
 * indicators, while the three lane indicators are left as they are. OnDisable and OnDestroy drop
 * the subscriptions, so after re-enabling, Activate has to be called again for updates to resume.
 */
namespace ValvaZa.DiscoSamurai.Racing
{
    using UnityEngine;
    using TMPro;
    using InputActionsSystem.UnitySteamHybrid;
    using MibeNo;

    public class InputsVisualiser : MonoBehaviour
    {
        [SerializeField]
        private RoadInputIndicator leftLaneInput = default;
        [SerializeField]
        private RoadInputIndicator middleLaneInput = default;
        [SerializeField]
        private RoadInputIndicator rightLaneInput = default;
        [SerializeField]
        private RoadInputIndicator shootLeftInput = default;
        [SerializeField]
        private RoadInputIndicator jumpInput = default;
        [SerializeField]
        private RoadInputIndicator shootRightInput = default;

        public void Activate()
        {
            UpdateIndicators();
            // Removing the handlers first keeps a second Activate call from subscribing them
            // twice; removing a handler that is not attached has no effect.
            Singleton<InputManager>.GetInstance().OnActiveModeChanged -= InputsVisualiser_OnActiveModeChanged;
            Singleton<InputManager>.GetInstance().OnSchemeChanged -= InputsVisualiser_OnSchemeChanged;
            Singleton<InputManager>.GetInstance().OnRebind -= InputsVisualiser_OnRebind;
            Singleton<InputManager>.GetInstance().ActionsHandler.OnLayersChanged -= ActionsHandler_OnLayersChanged;
            Singleton<InputManager>.GetInstance().OnActiveModeChanged += InputsVisualiser_OnActiveModeChanged;
            Singleton<InputManager>.GetInstance().OnSchemeChanged += InputsVisualiser_OnSchemeChanged;
            Singleton<InputManager>.GetInstance().OnRebind += InputsVisualiser_OnRebind;
            Singleton<InputManager>.GetInstance().ActionsHandler.OnLayersChanged += ActionsHandler_OnLayersChanged;
        }

        private void OnDisable()
        {
            Singleton<InputManager>.GetInstance().OnActiveModeChanged -= InputsVisualiser_OnActiveModeChanged;
            Singleton<InputManager>.GetInstance().OnSchemeChanged -= InputsVisualiser_OnSchemeChanged;
            Singleton<InputManager>.GetInstance().OnRebind -= InputsVisualiser_OnRebind;
            Singleton<InputManager>.GetInstance().ActionsHandler.OnLayersChanged -= ActionsHandler_OnLayersChanged;
        }

        private void OnDestroy()
        {
            // Repeats the removal done in OnDisable; doing it again is harmless because removing
            // an absent handler changes nothing.
            Singleton<InputManager>.GetInstance().OnActiveModeChanged -= InputsVisualiser_OnActiveModeChanged;
            Singleton<InputManager>.GetInstance().OnSchemeChanged -= InputsVisualiser_OnSchemeChanged;
            Singleton<InputManager>.GetInstance().OnRebind -= InputsVisualiser_OnRebind;
            Singleton<InputManager>.GetInstance().ActionsHandler.OnLayersChanged -= ActionsHandler_OnLayersChanged;
        }

        /// <summary>
        /// The four handlers ignore their event arguments; any change redraws every indicator.
        /// </summary>
        private void InputsVisualiser_OnActiveModeChanged(InputSystemType obj)
        {
            UpdateIndicators();
        }

        private void ActionsHandler_OnLayersChanged()
        {
            UpdateIndicators();
        }

        private void InputsVisualiser_OnSchemeChanged(InputManager.SchemeChangeData data)
        {
            UpdateIndicators();
        }

        private void InputsVisualiser_OnRebind()
        {
            UpdateIndicators();
        }

        /// <summary>
        /// Each indicator takes the sprite of its action's current binding: the left and right
        /// shoot indicators show Attack and Block, and the jump indicator shows Dash.
        /// </summary>
        private void UpdateIndicators()
        {
            leftLaneInput.SetSprite(Singleton<InputManager>.GetInstance().ActionsHandler.InGame_Motor_Left.GetSprite());
            middleLaneInput.SetSprite(Singleton<InputManager>.GetInstance().ActionsHandler.InGame_Motor_Middle.GetSprite());
            rightLaneInput.SetSprite(Singleton<InputManager>.GetInstance().ActionsHandler.InGame_Motor_Right.GetSprite());
            shootLeftInput.SetSprite(Singleton<InputManager>.GetInstance().ActionsHandler.InGame_Attack.GetSprite());
            jumpInput.SetSprite(Singleton<InputManager>.GetInstance().ActionsHandler.InGame_Dash.GetSprite());
            shootRightInput.SetSprite(Singleton<InputManager>.GetInstance().ActionsHandler.InGame_Block.GetSprite());
        }

        /// <summary>
        /// Each flag only toggles the indicator objects; their sprites are refreshed separately by
        /// UpdateIndicators.
        /// </summary>
        public void SetMode(bool showJumpInputs, bool showShootingInputs)
        {
            jumpInput.gameObject.SetActive(showJumpInputs);
            shootLeftInput.gameObject.SetActive(showShootingInputs);
            shootRightInput.gameObject.SetActive(showShootingInputs);
        }
    }
}

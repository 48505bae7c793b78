/*
 * A clickable keychain tile in a grid that shows the keychain's icon, tints it when selected and
 * covers it when locked. It reacts to button states sent through ShowState by toggling a hover
 * outline and an input prompt. The hover sound and OnHoverStart/OnHoverEnd fire only when the
 * hovered flag actually changes, and clicks are ignored while locked. SetKeychain resets selection
 * and lock, so callers set those after it. The unlock animation ignores time scale, so it also
 * plays while time scale is zero.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using MibeNo;
using MibeNo.Audio;
using DG.Tweening;

public class KeychainItem : MonoBehaviour, IButton
{
	[SerializeField] private GameObject hoveredOutline;
	
	[SerializeField] private Image keychainIcon;
	[SerializeField] private Image keychainSelectedBackground;
	[SerializeField] private Color keychainSelectedIconColor;
	[SerializeField, HideInInspector] private Color nonSelectedIconColor;
	
	[SerializeField] private GameObject lockedBackground;
	
	[SerializeField] private AdaptiveInputActionIcon inputIcon;
	
	[SerializeField] private Image unlockImage;
	
	[SerializeField] private SoundEffect hoverSound;
	[SerializeField] private SoundEffect clickSound;
	
	private Keychain keychain;
	private bool hovered;
	private bool locked;
	
	/// <summary>
	/// Serialized together with the color above so that an instantiated copy keeps the first
	/// captured color instead of recapturing the icon's current, possibly tinted, color.
	/// </summary>
	[HideInInspector, SerializeField] private bool initialized;
	
	public bool Interactable
	{ get => true; }
	
	public Keychain Keychain
	{ get => keychain; }

	public PointerEvents PointerEvents { get; private set; }
	public bool Locked { get => locked; }
	
	public event Action OnClicked;
	public event Action OnHoverStart;
	public event Action OnHoverEnd;
	
	public bool Hovered => hovered;
	
	
	private void Awake()
	{
		if (!initialized)
		{
			initialized = true;
			nonSelectedIconColor = keychainIcon.color;
		}
		
		PointerEvents = gameObject.AddComponent<PointerEvents>();
		
		// The unlock overlay stays fully transparent until ShowUnlockAnimation runs.
		unlockImage.color = unlockImage.color.WithA(0);
	}
	
	private void Start()
	{
		inputIcon.SetAction(Singleton<InputManager>.GetInstance().ActionsHandler.UI_Select);
	}
	
	public void SetKeychain(Keychain keychain)
	{
		this.keychain = keychain;
		keychainIcon.sprite = keychain.Icon;
		
		SetKeychainSelected(false);
		SetLocked(false);
	}
	
	public void SetKeychainSelected(bool selected)
	{
		keychainSelectedBackground.gameObject.SetActive(selected);
		keychainIcon.color = selected ? keychainSelectedIconColor : nonSelectedIconColor;
	}
	
	public void SetLocked(bool locked)
	{
		this.locked = locked;
		lockedBackground.gameObject.SetActive(locked);
	}

	public void NotifyClicked()
	{
		if (!locked)
		{
			clickSound.Play();
			OnClicked?.Invoke();
		}
	}
	
	private void SetHoveredState()
	{
		ShowHovered(true);
	}
	
	private void SetRegularState()
	{
		ShowHovered(false);
	}
	
	private void ShowHovered(bool hovered)
	{
		bool wasHovered = this.hovered;
		this.hovered = hovered;
		hoveredOutline.SetActive(hovered);
		
		// The select prompt is hidden on locked tiles, matching NotifyClicked ignoring them.
		inputIcon.gameObject.SetActive(hovered && !locked);
		
		if (hovered != wasHovered)
		{
			if (hovered)
			{
				hoverSound.Play();
				OnHoverStart?.Invoke();
			}
			else
			{
				OnHoverEnd?.Invoke();
			}
		}
	}
	
	/// <summary>
	/// Pressed counts as hovered, while Selected and NotSelected fall back to the plain look; the
	/// selection tint is handled by SetKeychainSelected instead.
	/// </summary>
	public void ShowState(IButton.State state)
	{
		switch (state)
		{
			case IButton.State.Regular:
				SetRegularState();
				break;
			
			case IButton.State.Hovered:
				SetHoveredState();
				break;
			
			case IButton.State.NotHovered:
				SetRegularState();
				break;
			
			case IButton.State.Pressed:
				SetHoveredState();
				break;
			
			case IButton.State.Selected:
				SetRegularState();
				break;
			
			case IButton.State.NotSelected:
				SetRegularState();
				break;
		}
	}

	public void ShowUnlockAnimation()
	{
		unlockImage.transform.localScale = Vector3.one;
		unlockImage.color = unlockImage.color.WithA(1);

		unlockImage.transform.DOScale(2f, 1f)
			.SetEase(Ease.OutSine)
			.SetUpdate(true);
		unlockImage.DOFade(0f, 1f)
			.SetUpdate(true);
	}
}

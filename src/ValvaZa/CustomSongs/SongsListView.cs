/*
 * Builds a navigable song list and turns row interactions into song events. Buttons are ordered as
 * the default row, the built-in rows found under this object at Start, the visible pooled custom
 * rows, and then the add-new row. A null CustomSongData in OnSongSelected or OnSongChosen stands
 * for the default row. SetSongs, AddCustomSong and RemoveSong edit customSongs and call Rebuild,
 * which rebinds pooled rows, registers the buttons again and enables navigation, left disabled by
 * Start until then. Selection changes scroll the list so the chosen row stays a margin away from
 * the viewport edges.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using MibeNo.Utility;
using Utility;
using UnityEngine.UI;

namespace ValvaZa.CustomSongs
{
    public class SongsListView : MonoBehaviour
    {
		[SerializeField] private FieldPool<CustomSongRow> customSongRowsPool;
		[SerializeField] private ActionRow defaultSongRow;
		[SerializeField] private ActionRow addNewSongRow;

		[SerializeField] private UniversalButtonsNavigation buttonsNavigation;
		[SerializeField] private UniversalButtonsController buttonsController;
		private InputsDispatcher inputsDispatcher;
        private object inputsContextOwner;

		private List<CustomSongData> customSongs = new List<CustomSongData>();
        private List<BuiltInSongRow> builtInSongRows = new List<BuiltInSongRow>();

		private HashSet<CustomSongRow> initializedRows = new HashSet<CustomSongRow>();

		public IReadOnlyList<CustomSongData> Songs => customSongs;

        public event Action<CustomSongData> OnSongSelected;
		public event Action<CustomSongData> OnSongChosen;
		
		public event Action<SegmentedSong> OnBuiltInSongSelected;
		public event Action<SegmentedSong> OnBuiltInSongChosen;

		public event Action<CustomSongData> OnSongEditRequested;
		public event Action AddNewSongChosen;

		public bool AddNewSongSelected => buttonsController.SelectedButton == addNewSongRow;

		private Coroutine animationCoroutine;
        [SerializeField] private ScrollRect targetScrollRect;

		private void Start()
		{
			buttonsNavigation.Disable();

			defaultSongRow.OnClicked += (() => 
			{ 
				OnSongChosen?.Invoke(null);
			});

			defaultSongRow.OnSelected += (() =>
			{
				OnSongSelected?.Invoke(null);
			});

			addNewSongRow.OnClicked += (() => 
			{ 
				AddNewSongChosen?.Invoke();
			});

			// Selecting the add-new row reports no song, the same as the default row.
			addNewSongRow.OnSelected += (() =>
			{
				OnSongSelected?.Invoke(null);
			});

			// Only active built-in rows are gathered here, while FindDefinedBuiltInSongs also
			// includes inactive ones.
			builtInSongRows.AddRange(GetComponentsInChildren<BuiltInSongRow>());
			foreach (BuiltInSongRow builtInSongRow in builtInSongRows)
			{
				builtInSongRow.OnClicked += (() => 
				{ 
					OnBuiltInSongChosen?.Invoke(builtInSongRow.Song);
				});

				builtInSongRow.OnSelected += (() =>
				{
					OnBuiltInSongSelected(builtInSongRow.Song);
				});
			}

			buttonsController.OnSelectedButtonChanged += OnSelectedButtonChanged;
		}

		/// <summary>
		/// Songs of all built-in rows, inactive included, skipping rows with no song assigned.
		/// </summary>
		public SegmentedSong[] FindDefinedBuiltInSongs() => GetComponentsInChildren<BuiltInSongRow>(true)
			.Select(x => x.Song)
			.Where(x => x != null)
			.ToArray();

		public void InitInputs(InputsDispatcher inputsDispatcher, object inputsContextOwner)
		{
            this.inputsDispatcher = inputsDispatcher;
            this.inputsContextOwner = inputsContextOwner;
            buttonsNavigation.InitInputs(inputsDispatcher, inputsContextOwner, false);
        }

		public void SetSongs(IEnumerable<CustomSongData> customSongs)
		{
			// Copied into a new list, so later changes to the caller's sequence do not reach the
			// rows.
			this.customSongs = customSongs.ToList();
			Rebuild();
		}
		
		public void AddCustomSong(CustomSongData song)
		{
			customSongs.Add(song);
			Rebuild();
		}

		public void RemoveSong(CustomSongData songToRemove)
		{
            // The row to reselect is chosen before Rebuild rebinds rows; if the removed song's row
            // is selected, the previous button takes over, or the default row when there is none.
            IButton entityToReselect = null;
			var buttonAsRow = buttonsController.SelectedButton as CustomSongRow;
			if (buttonAsRow != null && buttonAsRow.Song == songToRemove) // person selected song to remove
			{
                entityToReselect = buttonsController.Buttons.GetPreviousItem(buttonAsRow) ?? defaultSongRow;
            }
			else
			{
                entityToReselect = buttonsController.SelectedButton; // select the currently selected entity
            }

            customSongs.Remove(songToRemove);
			Rebuild();

            buttonsNavigation.SelectButton(entityToReselect);
        }

		public void SelectCustomSong(CustomSongData customSong)
		{
			SelectSong(Song.CreateCustom(customSong));
		}
		
		public void SelectBuiltInSong(SegmentedSong builtInSong)
		{
			SelectSong(Song.CreateBuiltIn(builtInSong));
		}

		public void SelectSong(Song song)
		{
			buttonsNavigation.SelectButton(null);
			// A null song selects the default row.
			if (song == null)
			{
				buttonsNavigation.SelectButton(defaultSongRow);
				return;
			}

			IButton entityToSelect = null;
			if (entityToSelect == null)
			{
				// Only visible pooled rows count, because hidden rows keep whatever song they were
				// last bound to.
				entityToSelect = customSongRowsPool.Instances
					.FirstOrDefault(x => x.gameObject.activeInHierarchy && x.Song == song.CustomSong);
			}

			if (entityToSelect == null)
			{
				entityToSelect = builtInSongRows.FirstOrDefault(x => x.Song == song.BuiltInSong);
			}

            // Falls back to the default row when no row matches.
            if (entityToSelect == null)
            {
                buttonsNavigation.SelectButton(defaultSongRow);
				return;
            }

            buttonsNavigation.SelectButton(entityToSelect);
		}
			
		public void SelectEditCurrent()
		{
			// Only custom rows have edit and delete; other selections are ignored.
			if (buttonsController.SelectedButton is CustomSongRow row)
				row.SelectEdit();
		}

		public void SelectDeleteCurrent()
		{
			if (buttonsController.SelectedButton is CustomSongRow row)
				row.SelectDelete();
		}

		public void Pause()
		{
			buttonsNavigation.Pause();
		}
		public void Unpause()
		{
			buttonsNavigation.Unpause();
		}

		private void Rebuild()
		{
			// The loop below indexes one pool row per song, so the pool must hold at least
			// customSongs.Count rows after this call.
			customSongRowsPool.PrepareInstances(customSongs.Count);

			//Show / hide songs appropriately
			for (int i = 0; i < customSongRowsPool.Instances.Count; i++)
			{
				customSongRowsPool.Instances[i].gameObject.SetActive(i < customSongs.Count);
			}

			for (int i = 0; i < customSongs.Count; i++)
			{
				CustomSongRow row = customSongRowsPool.Instances[i];
				row.BindCustomSong(customSongs[i]);
				// The handlers read row.Song when raised, so a reused row needs wiring only once;
				// the set keeps rebinds from adding duplicate handlers.
				if (!initializedRows.Contains(row))
				{
					row.OnClicked += (() =>
					{
						OnSongChosen?.Invoke(row.Song);
					});

					row.OnSelected += (() =>
					{
						OnSongSelected?.Invoke(row.Song);
					});

					row.OnDeleteRequested += (() =>
					{
                        RemoveSong(row.Song);
					});

					row.OnEditRequested += (() =>
					{
                        OnSongEditRequested?.Invoke(row.Song);
                    });

                    initializedRows.Add(row);
				}
			}

			// Keeps the default row at the top and the add-new row at the bottom of the hierarchy.
			defaultSongRow.transform.SetAsFirstSibling();
			addNewSongRow.transform.SetAsLastSibling();

			// Navigation order: default, built-in rows, visible custom rows, add-new.
			IEnumerable<IButton> buttons = builtInSongRows
				.Concat<IButton>(customSongRowsPool.Instances.Where(x => x.gameObject.activeInHierarchy));
			buttons = buttons.Prepend(defaultSongRow);
			buttons = buttons.Append(addNewSongRow);

			// The controller receives the array before navigation looks up its buttons again;
			// navigation is then enabled, having stayed disabled from Start until the first
			// Rebuild.
			buttonsController.SetButtons(buttons.ToArray());
			buttonsController.Restart();
			buttonsNavigation.FindButtons();
			buttonsNavigation.Restart();
			buttonsNavigation.Enable();
		}

		private void OnSelectedButtonChanged()
		{
			IButton newButton = buttonsController.SelectedButton;
			if (newButton == null) return;

			// Every button is cast to MonoBehaviour, which throws for any other type.
			RectTransform buttonRect = ((MonoBehaviour)newButton).gameObject.GetComponent<RectTransform>();

			RectTransform viewportRect = targetScrollRect.content;
			RectTransform contentRect = targetScrollRect.viewport;
			float viewportHeight = targetScrollRect.viewport.rect.height;
			float buttonHeight = buttonRect.rect.height;

			// The selection is kept at least one button height away from the viewport edges.
			float selectionMargin = buttonHeight;

			// Button position relative to the viewport top; with content y = 250 and button y =
			// -300 it is -50.
			float selectionBottom = buttonRect.anchoredPosition.y + viewportRect.anchoredPosition.y;
			if (selectionBottom > -selectionMargin) // elements's bottom is above scroll's top + margin
			{
				// With height 100 and margin 100: 300 - 50 - 100 = 150 for content y, which leaves
				// the button at -150; clamped between 0 and content height minus viewport height.
				float selectedBottom = -buttonRect.anchoredPosition.y - buttonHeight / 2 - selectionMargin;
				selectedBottom = Mathf.Clamp(selectedBottom, 0, viewportRect.rect.height - viewportHeight);
				viewportRect.SetAnchoredPositionY(selectedBottom);
			}
            if (selectionBottom < -viewportHeight + selectionMargin) // elements's top is bellow scroll's bottom - margin
            {
                // Mirror case: content y is chosen so the button sits a margin above the viewport
                // bottom, with the same clamp.
                float selectedBottom = -buttonRect.anchoredPosition.y - viewportHeight + buttonHeight / 2 + selectionMargin;
                selectedBottom = Mathf.Clamp(selectedBottom, 0, viewportRect.rect.height - viewportHeight);
                viewportRect.SetAnchoredPositionY(selectedBottom);
            }
        }

		public (CustomSongData customSong, SegmentedSong builtInSong) GetSelectedSong()
		{
			// Both values are null for the default or add-new row, or when nothing is selected.
			if (buttonsController.SelectedButton is CustomSongRow customSongRow)
			{
				return (customSongRow.Song, null);
			}
			
			if (buttonsController.SelectedButton is BuiltInSongRow builtInSongRow)
			{
				return (null, builtInSongRow.Song);
			}

			return (null, null);
		}

		/// <summary>
		/// Scaled in ScrollToPosition by screen height in inches.
		/// </summary>
		private float ScrollSpeed => 50f;

		private void ScrollToSelection(GameObject selection)
		{
			if (selection == null)
				return;

			RectTransform viewportRect = targetScrollRect.content;
			RectTransform selectionRect = selection.GetComponent<RectTransform>();

			Vector3[] viewportCorners = new Vector3[4];
			Vector3[] selectionCorners = new Vector3[4];
			targetScrollRect.viewport.GetWorldCorners(viewportCorners);
			selectionRect.GetWorldCorners(selectionCorners);

			Vector2 diffBetweenCenters = Vector2.zero;
			// GetWorldCorners gives bottom-left, top-left, top-right, bottom-right; each axis sums
			// how far the selection sticks out past the viewport on either side, zero when inside.
			diffBetweenCenters.x = (selectionCorners[0].x < viewportCorners[0].x ? selectionCorners[0].x - viewportCorners[0].x : 0) +
				(selectionCorners[2].x > viewportCorners[2].x ? selectionCorners[2].x - viewportCorners[2].x : 0);
			diffBetweenCenters.y = (selectionCorners[0].y < viewportCorners[0].y ? selectionCorners[0].y - viewportCorners[0].y : 0) +
				(selectionCorners[1].y > viewportCorners[1].y ? selectionCorners[1].y - viewportCorners[1].y : 0);

			// Moving content back by the overflow brings the selection just inside the viewport.
			Vector2 targetPosition = (Vector2)targetScrollRect.content.localPosition - diffBetweenCenters;

			// Stops any running scroll so two coroutines never move the content at once.
			if (animationCoroutine != null)
				StopCoroutine(animationCoroutine);
			animationCoroutine = StartCoroutine(ScrollToPosition(targetPosition, ScrollSpeed));
		}

		private IEnumerator ScrollToPosition(Vector2 targetPosition, float speed)
		{
			RectTransform scrollRectContentTransform = targetScrollRect.content;

			Vector3 localPosition = scrollRectContentTransform.localPosition;
			targetPosition.x = localPosition.x; // position cannot be changed horizontally
			Vector2 currentPosition2D = localPosition;
			
			// Units per second: 50 times the screen height in inches, e.g. 1080 px at 108 dpi
			// gives 500.
			float verticalSpeed = (float)Screen.height / Screen.dpi * speed;
			
			while (currentPosition2D != targetPosition)
			{
				// Unscaled delta keeps scrolling when time scale is zero; MoveTowards lands
				// exactly on the target, which ends the loop.
				currentPosition2D.y = Mathf.MoveTowards(currentPosition2D.y, targetPosition.y, verticalSpeed * Time.unscaledDeltaTime);
				scrollRectContentTransform.localPosition = currentPosition2D;
				yield return null;
			}
			scrollRectContentTransform.localPosition = currentPosition2D;
		}
	}
}

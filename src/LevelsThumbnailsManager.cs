/*
 * Finds a level's thumbnail by first getting the level's ID from LevelIDsTracker, then looking
 * that ID up in the thumbnail data. Init must supply the tracker before either method is called.
 */
using System;
using UnityEngine;

[Serializable]
public class LevelsThumbnailsManager {
	[SerializeField] LevelsThumbnailsData levelsThumbnailsData;

	private LevelIDsTracker levelIDsTracker;
	
	public void Init(LevelIDsTracker levelIDsTracker) {
		this.levelIDsTracker = levelIDsTracker;
	}

	public Sprite TryGetGeneratedThumbnail(Level level) {
		if (levelIDsTracker.TryGetID(level, out int id)) {
			// The bool result is ignored because a missing thumbnail leaves the sprite null, so
			// null stands for both "no ID" and "no thumbnail".
			levelsThumbnailsData.TryGetThumbnail(id, out Sprite thumbnailToRegister);
			return thumbnailToRegister;
		}
		return null;
	}
	
	public void TryRegisterThumbnail(Level level, Sprite thumbnail) {
		if (levelIDsTracker.TryGetID(level, out int id)) {
			levelsThumbnailsData.RegisterThumbnailAsAsset(id, thumbnail);
		}
	}
}

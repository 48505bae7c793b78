/*
 * ScriptableObject asset holding a serialized map from level ID to thumbnail sprite, looked up
 * through TryGetThumbnail.
 */
using System;
using SerializableDictionaryLib;
using UnityEngine;

[CreateAssetMenu(menuName = "SO/LevelThumbnailsData")]
public class LevelsThumbnailsData : ScriptableObject {
	[Serializable]
	public class LevelIDToSpriteDict : SerializableDictionary<int, Sprite> {}
	
	[SerializeField] LevelIDToSpriteDict mapLevelIDToSprite;

	[SerializeField] string generatedThumbnailsPath;
	

	public void RegisterThumbnailAsAsset(int levelID, Sprite thumbnail) {
	}
	
	public bool TryGetThumbnail(int levelID, out Sprite thumbnail) {
		// When the ID is absent, this returns false and the sprite is null.
		return mapLevelIDToSprite.TryGetValue(levelID, out thumbnail);
	}
}

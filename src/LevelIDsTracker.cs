/*
 * Gives each level a random ID that is serialized with the tracker. Levels that already have an ID
 * keep it, and the used-ID list stops two levels sharing one.
 */
using System;
using System.Collections.Generic;
using SerializableDictionaryLib;
using UnityEngine;

[Serializable]
public class LevelIDsTracker {

	[Serializable]
	private class LevelsIDsDict : SerializableDictionary<Level, int> {}

	[SerializeField] private LevelsIDsDict mapLevelToID = new();

	[SerializeField] List<int> usedIds = new();
	
	public void GenerateIDs(IEnumerable<Level> levels) {
		foreach (var level in levels) {
			if (!mapLevelToID.ContainsKey(level)) {
				AssignUniqueID(level);
			}
		}
	}

	public bool TryGetID(Level level, out int id) {
		return mapLevelToID.TryGetValue(level, out id);
	}

	private void AssignUniqueID(Level level) {
		int id;
		do {
			// Integer Random.Range excludes its maximum, so IDs fall in 1..99999. The loop redraws
			// until it finds an ID not in the list.
			id = UnityEngine.Random.Range(1, 100000);
		} while (usedIds.Contains(id));

		usedIds.Add(id);

		mapLevelToID[level] = id;
	}
}

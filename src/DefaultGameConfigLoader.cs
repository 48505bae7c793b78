/*
 * Runs Load once from Start, and Load is public so it can be called again.
 */
using UnityEngine;

public class DefaultGameConfigLoader : MonoBehaviour
{
	[SerializeField]
	private GameConfig gameConfig;

	[SerializeField]
	private Entity playerEntity;

	private void Start()
	{
		Load();
	}

	public void Load()
	{
	}
}

using UnityEngine;

public static class Sound
{
	/// <summary>
	/// Plays one of the sources, chosen at random; nothing when there are none.
	/// </summary>
	public static void PlayRandomized(AudioSource[] sources)
	{
		if (sources == null || sources.Length == 0) return;

		sources[Random.Range(0, sources.Length)].Play();
	}
}

/*
 * Declares a song-time interface returning a float, plus a serializable container class holding
 * one.
 */
using Assets.IUnified;
using UnityEngine;

[System.Serializable]
public class SongTimeProviderCtr : IUnifiedContainer<ISongTimeProvider> { }

public interface ISongTimeProvider
{
    float GetTime();
}

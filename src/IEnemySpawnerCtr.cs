/*
 * Serializable container for an IEnemySpawner reference, so that a field of that interface type
 * can be set through IUnifiedContainer.
 */
using System;
using Assets.IUnified;

[Serializable]
public class IEnemySpawnerCtr : IUnifiedContainer<IEnemySpawner>
{
}

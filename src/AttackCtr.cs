/*
 * Non-generic, serializable subclasses of IUnifiedContainer, one per attack interface, so Unity
 * can serialize fields holding these interfaces.
 */
using System;
using UnityEngine;
using Assets.IUnified;

[Serializable]
public class AttackBaseCtr: IUnifiedContainer<IAttackBase>
{
}

[Serializable]
public class AttackCtr : IUnifiedContainer<IAttack>
{
}

[Serializable]
public class DirectionalAttackCtr: IUnifiedContainer<IDirectionalAttack>
{

}

/*
 * Editor-created asset exposing a ground layer mask and two NavMesh area indices as read-only
 * properties; the indices are picked with the NavMeshArea field attribute.
 */
using UnityEngine;
using SaintsField;
using SaintsField.AiNavigation;

[CreateAssetMenu(menuName = "SO/Default levels data")]
public class DefaultLevelsData : ScriptableObject
{
  [SerializeField] private LayerMask groundLayer;
  [SerializeField, NavMeshArea] private int closeToWallAreaIndex;
  [SerializeField, NavMeshArea] private int reallyCloseToWallAreaIndex;

  public LayerMask GroundLayer => groundLayer;
  public int CloseToWallAreaIndex => closeToWallAreaIndex;

  public int ReallyCloseToWallAreaIndex => reallyCloseToWallAreaIndex;
}

/*
 * Spawns random customer templates onto a random share of the bar's seats and keeps them in a
 * serialized list, so the next GenerateCustomers call can destroy them first. GetSeatPosition
 * turns each seat's local offset into a world point, which both the gizmo drawing and customer
 * placement use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Utility;
using Random = System.Random;

public class BarCustomersGenerator : MonoBehaviour
{
    [Range(0, 1)]
    [SerializeField]
    private float population = 0.5f;

    [SerializeField]
    private RuntimeAnimatorController animatorController;
    [SerializeField]
    private Transform generatedCustomersParent;

    [SerializeField]
    private Transform customerTemplatesParent;

    [SerializeField]
    private Vector3 characterOffset;
    
    [SerializeField]
    private string[] animationNames;

    [SerializeField] private SeatDefinition[] seatsDefinitions;

    [SerializeField] private List<CustomerInstance> generatedCustomers;

    private void Awake()
    {
        // Hides the template objects while the game runs, so that only spawned copies show.
        customerTemplatesParent.gameObject.SetActive(false);
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.white;
        foreach(SeatDefinition seatDefinition in seatsDefinitions)
        {
            if(seatDefinition.seat == null)
                continue;
            
            Gizmos.matrix = seatDefinition.seat.localToWorldMatrix;
            // The gizmo matrix puts drawing in seat-local space, so the world seat point is
            // converted back into local coordinates before it is drawn.
            Vector3 pos = seatDefinition.seat.InverseTransformPoint(
                GetSeatPosition(seatDefinition));
            DebugExtension.DrawPoint(pos, Gizmos.color, 0.1f);
            DebugExtension.DrawCone(pos, Vector3.back * 0.1f, Gizmos.color, 45);
        }
    }

    private Vector3 GetSeatPosition(SeatDefinition seatDefinition)
    {
        // TransformVector applies the seat's rotation and scale to the offset. For example, an
        // offset of (0, 0.5, 0) on a seat scaled by 2 lands 1 unit along the seat's up axis.
        return seatDefinition.seat.transform.position +
               seatDefinition.seat.transform.TransformVector(seatDefinition.seatPositionOffset);
    }

    public void GenerateCustomers()
    {
        // Customers that were already destroyed compare equal to null under Unity's object
        // equality, so they are skipped.
        foreach (var generatedCustomer in generatedCustomers.Where(x => x != null))
        {
            DestroyImmediate(generatedCustomer.gameObject);
        }
        generatedCustomers.Clear();

        var customerTemplates = customerTemplatesParent.GetComponentsInChildren<CustomerTemplate>();
        if (customerTemplates == null || customerTemplates.Length == 0)
            return;

        // Example: 8 seats at population 0.3 give 2.4, which rounds to 2 customers, while
        // population 1 fills every seat.
        int customersCount = Mathf.RoundToInt(seatsDefinitions.Length * population);
        
        // Ordering by a per-seat random value shuffles the seats, so Take picks a random subset. A
        // seat with no transform still takes one of those slots and is skipped below.
        foreach (SeatDefinition seatDefinition in seatsDefinitions
                     .OrderBy(x => UnityEngine.Random.value)
                     .Take(customersCount).ToArray())
        {
            if(seatDefinition.seat == null)
                continue;
            
            CustomerInstance newCustomer =
                customerTemplates.RandomElement().Spawn(animatorController, animationNames.RandomElement());
            newCustomer.transform.parent = generatedCustomersParent;
            // characterOffset is applied in the seat's local axes on top of the seat point.
            newCustomer.transform.position = GetSeatPosition(seatDefinition) + seatDefinition.seat.TransformVector(characterOffset);
            newCustomer.transform.rotation = seatDefinition.seat.transform.rotation;
            generatedCustomers.Add(newCustomer);
        }
    }
    
    [Serializable]
    private class SeatDefinition
    {
        [SerializeField]
        public Transform seat;
        [SerializeField]
        public Vector3 seatPositionOffset;
    }
}

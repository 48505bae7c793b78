/*
 * Keeps a pooled row of keychain slots sized on demand and decides which slot a toggled keychain
 * goes into.
 */
using System.Collections.Generic;
using System.Linq;
using MibeNo.Utility;
using UnityEngine;

public class KeychainsSlots : MonoBehaviour
{
    [SerializeField] FieldPool<KeychainSlotItem> slotsPool;

    public IReadOnlyList<KeychainSlotItem> Slots { get; private set; }

    public void SetSlotsCount(int slotsCount)
    {
        // Pool entries beyond the count are deactivated instead of removed, and they are left out
        // of Slots.
        slotsPool.PrepareInstances(slotsCount);

        for (int i = 0; i < slotsPool.Instances.Count; i++)
        {
            slotsPool.Instances[i].gameObject.SetActive(i < slotsCount);
        }

        Slots = slotsPool.Instances.Take(slotsCount).ToArray();
    }

    public void ToggleKeychain(Keychain keychain)
    {
        // A keychain already in a slot is removed; otherwise it goes into the first empty unlocked
        // slot, or replaces the last unlocked slot when all are full, e.g. [A, B, C] plus D gives
        // [A, B, D]. Last throws when no slot is unlocked.
        KeychainSlotItem slotItemContainingKeychain = Slots.FirstOrDefault(x => x.Keychain == keychain);
        if (slotItemContainingKeychain != null)
        {
            slotItemContainingKeychain.SetKeychain(null);
            return;
        }

        KeychainSlotItem firstEmpty = Slots.FirstOrDefault(x => x.Keychain == null && !x.Locked);
        KeychainSlotItem slotToPutKeychainInto = firstEmpty != null ? firstEmpty : Slots.Last(x => !x.Locked);
        slotToPutKeychainInto.SetKeychain(keychain);
    }
}

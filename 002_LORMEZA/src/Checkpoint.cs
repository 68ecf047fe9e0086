/*
 * A persistent switch that, when switched during play, can replace the party with the configured
 * profiles and then records a checkpoint at the named door. Restores on scene load do nothing.
 */
using System.Linq;
using LORMEZA;
using UnityEngine;

public class Checkpoint : PersistentSwitch
{
    public string doorName;
    public bool resetParty = false;
    public CharacterProfile[] party;

    public override void SetToSwitched(bool sceneLoad)
    {
        if (!sceneLoad)
        {
            // The party is replaced only when resetParty is set.
            if (resetParty)
                GameManager.instance.inParty = party.ToList();
            GameManager.Checkpoint(doorName);
        }
    }
}

/*
 * Serializable save record holding typed variable arrays, play time, player appearance, inventory,
 * party, quest log and unlocked bios; play time lives in a tick count that the TimeSpan property
 * converts both ways.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace LORMEZA
{
    [System.Serializable]
    public class DataStorage
    {
        public FloatVar[] floats;
        public BoolVar[] bools;
        public StringVar[] strings;

        // JsonUtility skips TimeSpan, so the play time is stored as ticks.
        public long totalTicksPlayed;
        /// <summary>
        /// Reading builds a TimeSpan from the ticks and writing stores value.Ticks, so 90 seconds
        /// round-trips as 900,000,000 ticks.
        /// </summary>
        public System.TimeSpan totalTimePlayed { get => new System.TimeSpan(totalTicksPlayed); set => totalTicksPlayed = value.Ticks; }

        public CharacterCreator.SerializeableChosenOptions playerAppearance;
        public List<ItemInstance> inventory;
        public List<string> partyMembers;
        public List<QuestProgress> questLog;
        public List<string> biosUnlocked;
    }
}

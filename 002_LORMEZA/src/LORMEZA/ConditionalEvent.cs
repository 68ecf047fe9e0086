/*
 * Fires one of two UnityEvents once per component lifetime, after checking every enabled condition
 * against game state. The conditions are a regex on the player name, a seeded chance roll, quest
 * progress, Yarn boolean variables and character presence. The check runs in Start, or, when
 * waitForTrigger is set, the first time the player's object enters this trigger. All conditions
 * must pass for conditionMetEvent; otherwise conditionNotMetEvent fires.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;

namespace LORMEZA
{
    public class ConditionalEvent : MonoBehaviour
    {
        public bool waitForTrigger;
        
        public bool nameConditional;
        public string nameCondition;
    
        public bool chanceConditional;
        public float chance = 0.5f;

        public VariableConditional[] variableConditions;
        
        public CharaConditional[] charaConditions;
        
        public QuestState[] questConditions;
        
        public int eventId;

        public UnityEvent conditionMetEvent;
        public UnityEvent conditionNotMetEvent;

        private bool triggered;
        
        private void Start()
        {
            if (!triggered && !waitForTrigger)
            {
                triggered = true;
                CheckConditions();
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            if (waitForTrigger && !triggered && other.gameObject == GameManager.instance.playerInst.gameObject)
            {
                // Setting the flag before checking stops any second run, even if the player
                // re-enters.
                triggered = true;
                CheckConditions();
            }
        }

        private void CheckConditions()
        {
            // Regex.IsMatch finds the pattern anywhere in the name unless the pattern is anchored
            // with ^ and $.
            bool nameCondResult = !nameConditional || Regex.IsMatch(GameManager.instance.playerName, nameCondition);
            
            bool chanceCondResult = true;

            if (chanceConditional)
            {
                // The seed comes from eventId plus the name number, so the same player name and
                // event always roll the same result. This also reseeds Unity's shared Random
                // state.
                Random.InitState(eventId + GetNameNum(GameManager.instance.playerName));

                chanceCondResult = Random.value <= chance;
            }

            bool questCondResult = true;

            if (questConditions is not null)
            {
                foreach (var quest in questConditions)
                {
                    // Looks up the string id whose quest value is this condition's quest; First
                    // throws if the shared quest table has no such entry.
                    var pair = GameManager.instance.sharedData.quests.First(x => x.Value == quest.quest);
                    string id = pair.Key;

                    var questData = GameManager.instance.playerData.questLog.FirstOrDefault(x => x.questId == id);
                    
                    // With under set, the quest must not yet be at the objective. For objective 3,
                    // a missing log entry or currentObjective 0 to 2 passes, and 3 or more fails.
                    if (quest.under)
                    {
                       if (questData is not null && questData.currentObjective >= quest.objective)
                       {
                           questCondResult = false;
                           break;
                       }
                    }

                    // Without under, the quest must be in the log and have reached the objective,
                    // so objective 3 passes at 3 or higher.
                    if (!quest.under)
                    {
                        if (questData is null || questData.currentObjective < quest.objective)
                        {
                            questCondResult = false;
                            break;
                        }
                    }
                }

            }

            bool variableCondResult = true;

            if (variableConditions is not null)
            {
                foreach (var condition in variableConditions)
                {
                    // Yarn variable names carry a leading $, which is added here when the
                    // configured name lacks it.
                    string varName = condition.variableName[0] ==  '$' ? condition.variableName : "$" + condition.variableName;

                    if (GameManager.instance.dialogueRunner.VariableStorage.TryGetValue(varName, out bool flag))
                    {
                        if (flag != condition.isTrue)
                        {
                            variableCondResult = false;
                            break;
                        }
                    }
                    else
                    {
                        // A variable missing from storage counts as false, so it fails only a
                        // condition that expects true.
                        if (condition.isTrue)
                        {
                            variableCondResult = false;
                            break;
                        }
                    }
                }
            }

            bool charaCondResult = true;

            if (charaConditions is not null)
            {
                foreach (var condition in charaConditions)
                {
                    // Because && binds tighter than ||, the whole test fails as soon as any one
                    // rule's presence check is false for its profile.
                    if (condition.rule == CharacterPresence.InParty && !GameManager.instance.InParty(condition.profile)
                        || (condition.rule == CharacterPresence.Present &&
                            !GameManager.instance.PresentOutsideParty(condition.profile)
                            || (condition.rule == CharacterPresence.Absent &&
                                !GameManager.instance.Absent(condition.profile))))
                    {
                        charaCondResult = false;
                        break;
                    }
                }
            }

            if (nameCondResult && chanceCondResult && variableCondResult && charaCondResult && questCondResult)
            {
                conditionMetEvent.Invoke();
            }
            else
            {
                conditionNotMetEvent.Invoke();
            }
        }

        private int GetNameNum(string name)
        {
            int output = 0;

            foreach (char c in name)
            {
                // 'A' counts as 0, so "AB" gives 0*26+1 = 1. Other characters give offsets outside
                // 0 to 25, and long names wrap around in unchecked int arithmetic.
                output = output * 26 + (c - 'A');
            }

            return output;
        }
        
    }
}

/*
 * One row of the quest log. Set looks up the quest definition by questProgress.questId to get the
 * label. OnSelect fills the QuestLog's shared details panel with either the completion message or
 * the current objective and its counter.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace LORMEZA
{
    public class QuestListItem : MonoBehaviour, ISelectHandler
    {
        public TextMeshProUGUI label;
        [HideInInspector] public QuestProgress questProgress;
        public Selectable selectable;
        private QuestLog questLog;

        public void Set(QuestProgress questProgress, QuestLog questLog)
        {
            var q = GameManager.instance.sharedData.quests[questProgress.questId];

            this.label.SetText(q.title);
            this.questProgress = questProgress;
            this.questLog = questLog;
        }

        public void OnSelect(BaseEventData eventData)
        {
            var q = GameManager.instance.sharedData.quests[questProgress.questId];

            questLog.detailsGroup.SetActive(true);
            // A completed quest shows no objective and hides the counter.
            if (questProgress.complete)
            {
                questLog.itemNameDisplay.SetText("COMPLETE");
                questLog.detailsDisplay.SetText(q.completeMessage);
                questLog.numberDisplay.gameObject.SetActive(false);
            }
            else
            {
                // currentObjective indexes q.objectives, so it must stay in range while the quest
                // is incomplete.
                var objective = q.objectives[questProgress.currentObjective];
                questLog.itemNameDisplay.SetText(objective.title);
                questLog.detailsDisplay.SetText(objective.details);
                // The counter appears only for objectives with a target, so progress 3 of 5 reads
                // "3/5"; a target of zero or less hides it.
                if (objective.quantity > 0)
                {
                    questLog.numberDisplay.SetText(questProgress.quantity + "/" + objective.quantity);
                    questLog.numberDisplay.gameObject.SetActive(true);
                }
                else
                    questLog.numberDisplay.gameObject.SetActive(false);
            }
        }
    }
}

/*
 * Lets scene events unlock the configured achievement through the global achievement manager.
 */
using LORMEZA;
using UnityEngine;

public class AchievementEvent : MonoBehaviour
{
    public AchievementType achievement;
    public void Achieve()
    {
        GameManager.instance.achievementManager.TryUnlock(achievement);
    }
}
